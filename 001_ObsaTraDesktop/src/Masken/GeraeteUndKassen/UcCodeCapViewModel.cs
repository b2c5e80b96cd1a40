/*
 * Edits one CodeCap device in a form, with a scanner, a valve, a display/lock assignment, a
 * description and on/off intervals. LoadData either creates a new default device or fetches the
 * stored one. It then hands the result of CodeCapDevice.Clone to the form as the working copy,
 * keeping the fetched object as the comparison baseline. DisplayData copies the working copy into
 * bindable properties and drop-down lists, and UpdateData copies them back. The anzeigen flag
 * keeps those two directions apart while the screen is filled. Popup commands create a scanner,
 * valve or CAN node assignment, put it on the working copy and rebuild the matching drop-down.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.SystemComponents;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.InitData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen
{
    public partial class UcCodeCapViewModel : MaskeViewModel
    {
        /// <summary>
        /// Controllers are fetched once in the constructor; their reservoirs resolve drop-down
        /// selections back to stored objects by DBKey.
        /// </summary>
        private readonly ScannerCtl scannerCtl;
        private readonly CodeCapDeviceCtl codeCapDeviceCtl;
        private readonly ValveCtl valveCtl;
        private readonly LockCtl lockCtl;
        private readonly CanDisplayCtl canDisplayCtl;
        /// <summary>
        /// Working copy edited by the form; null before loading, when the connector has no key, and
        /// after a successful insert or delete.
        /// </summary>
        private CodeCapDevice? cloneCodeCapDevice;
        /// <summary>
        /// Baseline compared with the working copy in DataChanged; null in new-entry mode and when
        /// nothing is loaded.
        /// </summary>
        private CodeCapDevice? SmartProductCompare;
        /// <summary>
        /// True while code writes into bound properties; UpdateData returns immediately then, so
        /// half-filled controls are not copied into the working copy.
        /// </summary>
        private Boolean anzeigen = false;
        /// <summary>
        /// Values captured in LoadData; the FeldVerfolgen predicates compare the working copy with
        /// these to mark changed fields.
        /// </summary>
        private String? startLock;
        private String? startDescription;
        private String? startScanner;
        private String? startValve;
        private Int32 startOff;
        private Int32 startOn;
        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;
        public Int32 EdtDescriptionMaxLength => DataManager.DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;
        public String LblDescription => Ausgabetexte.Description;
        public String LblScanner => Ausgabetexte.Scanner;
        public String LblValve => Ausgabetexte.Valve;
        public String LblDisplaysAndMainLocks => Ausgabetexte.Assignment;
        public String LblOnIntervalMs => OnIntervalMs.Description;
        public String LblOffIntervalMs => OffIntervalMs.Description;
        /// <summary>
        /// Hint text built from the configured minimum and maximum of the on interval.
        /// </summary>
        public String LblOnIntervalMsInfo => FormUtils.GetNumericRangeText(OnIntervalMs.Min, OnIntervalMs.Max, Ausgabetexte.ml);
        public String LblOffIntervalMsInfo => FormUtils.GetNumericRangeText(OffIntervalMs.Min, OffIntervalMs.Max, Ausgabetexte.ml);
        /// <summary>
        /// Range holders built from the system parameters "OnIntervalMs" and "OffIntervalMs"; they
        /// format the value for the text fields and turn text back into a number via SetValue.
        /// </summary>
        readonly RangeValue OnIntervalMs = new RangeValue(SysParams.GetRange<Model.Range>("OnIntervalMs"));
        readonly RangeValue OffIntervalMs = new RangeValue(SysParams.GetRange<Model.Range>("OffIntervalMs"));
        /// <summary>
        /// Items behind the drop-downs; cleared and refilled on each fill rather than updated in
        /// place.
        /// </summary>
        public ObservableCollection<Scanner> ScannerItems { get; } = [];
        public ObservableCollection<Valve> ValveItems { get; } = [];
        public ObservableCollection<LockDisplayLock> DisplaysAndMainLocks { get; } = [];

        /***********************************/

        [ObservableProperty]
        private Boolean _tlpGlobalVisible = true;

        // Textfelder
        [ObservableProperty]
        private String? _edtDescription;

        // Eingabefelder
        [ObservableProperty]
        private Scanner? _drpScanner;

        [ObservableProperty]
        private Valve? _drpValve;

        [ObservableProperty]
        private LockDisplayLock? _drpDisplaysAndMainLocks;

        // Intervalle
        [ObservableProperty]
        private String? _nmOnIntervalMs;

        [ObservableProperty]
        private String? _nmOffIntervalMs;

        /***********************************/

        public UcCodeCapViewModel()
        {
            scannerCtl = GetDataLoader().GetScannerCtl();
            codeCapDeviceCtl = GetDataLoader().GetCodeCapDeviceCtl();
            valveCtl = GetDataLoader().GetValveCtl();
            lockCtl = GetDataLoader().GetLockCtl();
            canDisplayCtl = GetDataLoader().GetCanDisplayCtl();
            // Each call links a label and a control name with a predicate telling whether that
            // field differs from its start value. The predicates dereference the working copy with
            // !, so they only make sense while a device is loaded. References go through
            // ToTechStringOrEmpty, matching how LoadData stored the start values, so both sides
            // use the same string form.
            FeldVerfolgen("lblDisplaysAndMainLocks", "drpDisplaysAndMainLocks", () => !Util.ToTechStringOrEmpty(cloneCodeCapDevice!.LockDisplayLock).Equals(startLock));
            // A null description was stored as "", so clearing the text field back to empty still
            // counts as unchanged.
            FeldVerfolgen("lblDescription", "edtDescription", () => !(cloneCodeCapDevice!.Description ?? "").Equals(startDescription));
            FeldVerfolgen("lblScanner", "drpScanner", () => !Util.ToTechStringOrEmpty(cloneCodeCapDevice!.Scanner).Equals(startScanner));
            FeldVerfolgen("lblValve", "drpValve", () => !Util.ToTechStringOrEmpty(cloneCodeCapDevice!.Valve).Equals(startValve));
            // The intervals are compared as integers against the values captured at load.
            FeldVerfolgen("lblOffIntervalMs", "nmOffIntervalMs", () => cloneCodeCapDevice!.OffIntervalMs != startOff);
            FeldVerfolgen("lblOnIntervalMs", "nmOnIntervalMs", () => cloneCodeCapDevice!.OnIntervalMs != startOn);
        }

        /// <summary>
        /// The footer enables the existing-data buttons only while a working copy exists.
        /// </summary>
        public override void SetNewEditMode(Boolean newEntryMode)
        {
            base.SetNewEditMode(newEntryMode);
            SetButtonFooter(cloneCodeCapDevice != null, newEntryMode);
        }

        /// <summary>
        /// New-entry mode is set first so LoadData takes the branch that creates a fresh device;
        /// DisplayData then fills the empty form.
        /// </summary>
        protected override Task AddNewEntryAsync()
        {
            SetNewEditMode(true);
            SetEditable(LoadData());
            DisplayData();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the working copy and captures the start values; DisplayData relies on this having
        /// run first.
        /// </summary>
        protected override SmartProduct? LoadData()
        {
            if (NeuAnlageModus)
            {
                // A new device for the current module, filled with defaults; no baseline exists
                // yet.
                cloneCodeCapDevice = new CodeCapDevice(GetActModuleNr());
                InitDataManager.Instance.InitSmartProduct(cloneCodeCapDevice);
                SmartProductCompare = null;
            }
            else
            {
                // Without a key there is nothing to edit: the form is hidden, the footer disabled,
                // and both copies cleared.
                if (FormConnector!.DBKeyIsEmpty())
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                    cloneCodeCapDevice = null;
                    SmartProductCompare = null;
                    return null;
                }
                // The fetched object stays untouched as the baseline; edits go to the object
                // returned by Clone.
                SmartProductCompare = codeCapDeviceCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);
                cloneCodeCapDevice = CodeCapDevice.Clone(SmartProductCompare);
            }
            SetButtonFooter(SmartProductCompare != null, NeuAnlageModus);
            // Clone may yield null, for example when no device matched the key; the start values
            // are then left as they were.
            if (cloneCodeCapDevice == null) return null;
            SetHeaderInfos(cloneCodeCapDevice);
            HighlightInvalidControls(TaltanorMessageContainer);
            // Start values are taken before any control is filled, so the change predicates
            // measure against the loaded state.
            startLock = Util.ToTechStringOrEmpty(cloneCodeCapDevice.LockDisplayLock);
            startDescription = cloneCodeCapDevice.Description ?? "";
            startScanner = Util.ToTechStringOrEmpty(cloneCodeCapDevice.Scanner);
            startValve = Util.ToTechStringOrEmpty(cloneCodeCapDevice.Valve);
            startOff = cloneCodeCapDevice.OffIntervalMs;
            startOn = cloneCodeCapDevice.OnIntervalMs;
            TlpGlobalVisible = true;
            // The range holders are seeded here so DisplayData can format them for the text
            // fields.
            OnIntervalMs.Value = cloneCodeCapDevice.OnIntervalMs;
            OffIntervalMs.Value = cloneCodeCapDevice.OffIntervalMs;
            // The result is not used here; the call only refreshes validation state.
            DataValid();
            return cloneCodeCapDevice;
        }

        protected override void DisplayData()
        {
            if (cloneCodeCapDevice == null) return;
            // The finally block clears the flag even if a fill step throws, so UpdateData is not
            // left disabled.
            anzeigen = true;
            try
            {
                EdtDescription = cloneCodeCapDevice.Description;
                NmOnIntervalMs = OnIntervalMs.ToString();
                NmOffIntervalMs = OffIntervalMs.ToString();
                FillScanners();
                FillValves();
                // Rebuilds the display/lock list for the device's module and returns the entry
                // matching the current assignment as the selection.
                DrpDisplaysAndMainLocks = DropDownUtils.FillDrpDisplaysAndMainLocks(cloneCodeCapDevice.ModuleNr
                                                                                  , DisplaysAndMainLocks
                                                                                  , cloneCodeCapDevice.LockDisplayLock
                                                                                  , lockCtl
                                                                                  , canDisplayCtl
                                                                                  , false
                                                                                  , false);
            }
            finally
            {
                anzeigen = false;
            }
            // Existing devices are validated on every display and the header shows the messages;
            // new entries skip this.
            if (!NeuAnlageModus)
            {
                var msg = new TaltanorMessageContainer("CodeCap");
                FormConnector.Validate(cloneCodeCapDevice, msg);
                SetHeaderInfo(msg, cloneCodeCapDevice);
            }
        }

        /// <summary>
        /// Saves and restores anzeigen instead of clearing it, because it runs both inside
        /// DisplayData, where the flag is already set, and from ScannerNeuAsync. The selection is
        /// matched by DBKey. A null or empty key, or a scanner not in the available list, leaves
        /// nothing selected.
        /// </summary>
        private void FillScanners()
        {
            var an = anzeigen;
            anzeigen = true;
            ScannerItems.Clear();
            foreach (var h in codeCapDeviceCtl.GetScannersAvailableToUse(cloneCodeCapDevice!))
            {
                ScannerItems.Add(h);
            }
            var sel = cloneCodeCapDevice!.Scanner;
            DrpScanner = sel == null || DBUtilities.IsNullOrEmpty(sel.DBKey) ? null : ScannerItems.FirstOrDefault(x => x.DBKey != null && x.DBKey.Equals(sel.DBKey));
            anzeigen = an;
        }

        /// <summary>
        /// Like FillScanners, but the selection is found with Equals on the valve instead of by
        /// DBKey.
        /// </summary>
        private void FillValves()
        {
            var an = anzeigen;
            anzeigen = true;
            ValveItems.Clear();
            foreach (var h in codeCapDeviceCtl.GetValvesAvailableToUse(cloneCodeCapDevice!))
            {
                ValveItems.Add(h);
            }
            var sel = cloneCodeCapDevice!.Valve;
            DrpValve = sel == null ? null : ValveItems.FirstOrDefault(x => x.Equals(sel));
            anzeigen = an;
        }

        /// <summary>
        /// Keeps only digit characters and passes null through; "12a5" becomes "125" and "-5"
        /// becomes "5".
        /// </summary>
        private static string? NurZiffern(string? s)
        {
            if (s == null) return s;
            return new string(s.Where(char.IsDigit).ToArray());
        }

        /// <summary>
        /// Copies the controls into the working copy. A null drop-down leaves the existing
        /// reference alone, so clearing a selection does not remove an assignment. Scanner and
        /// valve are fetched again from their reservoirs by DBKey instead of storing the list item.
        /// </summary>
        protected override void UpdateData()
        {
            if (cloneCodeCapDevice == null || anzeigen) return;
            cloneCodeCapDevice.Description = Text(EdtDescription, cloneCodeCapDevice.Description);
            // SetValue turns the text into the stored integer, and its result becomes the device's
            // interval.
            cloneCodeCapDevice.OffIntervalMs = OffIntervalMs.SetValue(NmOffIntervalMs);
            cloneCodeCapDevice.OnIntervalMs = OnIntervalMs.SetValue(NmOnIntervalMs);
            if (DrpDisplaysAndMainLocks != null) cloneCodeCapDevice.SetLockDisplayLock(DrpDisplaysAndMainLocks);
            if (DrpValve != null) cloneCodeCapDevice.SetValve(valveCtl.GetReservoir().GetSmartProduct(DrpValve.DBKey, true));
            if (DrpScanner != null) cloneCodeCapDevice.SetScanner(scannerCtl.GetReservoir().GetSmartProduct(DrpScanner.DBKey, true));
        }

        /// <summary>
        /// Returns false when there is nothing to compare: no connector, no working copy, or an
        /// existing record without a key. UpdateData runs first so the comparison sees the latest
        /// edits.
        /// </summary>
        public override Boolean DataChanged()
        {
            if (FormConnector == null || cloneCodeCapDevice == null || (FormConnector.DBKey == null && !NeuAnlageModus)) return false;
            UpdateData();
            return !cloneCodeCapDevice.Equals(SmartProductCompare);
        }

        protected override Boolean DataValid()
        {
            // Having no device counts as valid, so the base logic is not blocked when the form is
            // empty.
            return cloneCodeCapDevice == null || DataValid(cloneCodeCapDevice, false, false);
        }

        public override Boolean SaveData()
        {
            UpdateData();
            if (!DataValid()) return false;
            Boolean result = false;
            if (NeuAnlageModus)
            {
                // After a successful insert the saved device is read back by key for the new tile.
                // The working copy is cleared before leaving new-entry mode, so the footer is set
                // as if no data were loaded.
                if (!codeCapDeviceCtl.Insert(cloneCodeCapDevice!)) return false;
                var newGeraet = codeCapDeviceCtl.GetReservoir().GetSmartProduct(cloneCodeCapDevice!.DBKey, true);
                cloneCodeCapDevice = null;
                SetNewEditMode(false);
                Menue?.NeueKachel(newGeraet!);
                return true;
            }
            // The form connector and the reset run only when Update succeeds; a failed save keeps
            // the edits on screen.
            if (codeCapDeviceCtl.Update(cloneCodeCapDevice!, cloneCodeCapDevice!.DBKey))
            {
                result = true;
            }
            if (!result) return false;
            // The connector receives the saved working copy, and ResetData returns the form to an
            // unchanged state.
            FormConnector!.Update(cloneCodeCapDevice);
            ResetData();
            return result;
        }

        protected override async Task DeleteDataAsync()
        {
            // Deletion needs a known connector type and a loaded device; otherwise nothing
            // happens.
            if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneCodeCapDevice == null) return;

            if (await FormUtils.AskDeleteAsync(Ausgabetexte.Device, codeCapDeviceCtl, cloneCodeCapDevice))
            {
                if (codeCapDeviceCtl.Delete(cloneCodeCapDevice, null))
                {
                    cloneCodeCapDevice = null;
                    // If no menu exists or the tile cannot be removed, the form hides itself and
                    // disables the footer instead.
                    if (Menue == null || !Menue.EntferneKachel(FormConnector))
                    {
                        TlpGlobalVisible = false;
                        SetButtonFooter(false, false);
                    }
                    DatenGespeichertMelden();
                }
            }
        }

        /// <summary>
        /// Pending edits are written to the working copy first, because FillScanners rebuilds the
        /// selection from it. Only a Scanner result is assigned, and a cancelled popup skips the
        /// refill.
        /// </summary>
        [RelayCommand] // automatisch als ScannerNeuCommand
        private async Task ScannerNeuAsync()
        {
            if (cloneCodeCapDevice == null) return;
            UpdateData();
            var popup = UcScannerViewModel.NeuPopup(null);
            if (await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.Scanner))
            {
                if (popup.PopupErgebnis is Scanner t)
                {
                    cloneCodeCapDevice.SetScanner(scannerCtl.GetReservoir().GetSmartProduct(t.DBKey, true));
                }
                FillScanners();
                DataChangedPruefen();
            }
        }

        [RelayCommand] // automatisch als VentilNeuCommand
        private async Task VentilNeuAsync()
        {
            if (cloneCodeCapDevice == null) return;
            UpdateData();
            // The new valve is prefilled for this module with type CODE_CAP and the description
            // currently in the text field.
            Valve v = InitDataManager.Instance.InitNextValve(cloneCodeCapDevice.ModuleNr, ValveTypeEnum.CODE_CAP, EdtDescription);
            var popup = new UcValvesViewModel(v, true);
            if (await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.DrinkArticleTypeEnum_CODECAP))
            {
                if (popup.PopupErgebnis != null)
                {
                    cloneCodeCapDevice.SetValve(valveCtl.GetReservoir().GetSmartProduct(popup.PopupErgebnis.DBKey, true));
                }
                FillValves();
                DataChangedPruefen();
            }
        }

        [RelayCommand] // automatisch als KellnerschlossNeuCommand
        private async Task KellnerschlossNeuAsync()
        {
            if (cloneCodeCapDevice == null) return;
            UpdateData();
            // Only CAN nodes on display circuit boards are offered. If the popup is cancelled, the
            // drop-down is still rebuilt from the current assignment.
            var popup = await UcCanNodeViewModel.PopupAsync(new List<CircuitBoardEnum> { CircuitBoardEnum.DISPLAY_MODULE });
            if (popup != null)
                if (await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.Display))
                {
                    cloneCodeCapDevice.SetLockDisplayLock(GetDataLoader().GetLockDisplayLockCtl().CreateLockDisplayLock(popup.PopupErgebnis as CanNode));
                }
            // The flag is set by hand around the rebuild so the new selection is not written back
            // by UpdateData.
            anzeigen = true;
            DrpDisplaysAndMainLocks = DropDownUtils.FillDrpDisplaysAndMainLocks(cloneCodeCapDevice.ModuleNr
                                                                              , DisplaysAndMainLocks
                                                                              , cloneCodeCapDevice.LockDisplayLock
                                                                              , lockCtl
                                                                              , canDisplayCtl
                                                                              , false
                                                                              , false);
            anzeigen = false;
            // Rechecks the changed state after the new assignment.
            DataChangedPruefen();
        }

        /// <summary>
        /// Test entry points for the private command methods.
        /// </summary>
        public Task TestScannerNeu()
        {
            return ScannerNeuAsync();
        }

        public Task TestVentilNeu()
        {
            return VentilNeuAsync();
        }

        /// <summary>
        /// Builds a readable snapshot of the visible state (selections, list sizes and interval
        /// texts) for tests to compare.
        /// </summary>
        public String TestZustand()
        {
            return $"'{EdtDescription}' Scanner '{DrpScanner?.DisplayMember}' [{String.Join(", ", ScannerItems.Select(x => x.DisplayMember))}]" +
                $" Ventil '{DrpValve?.DisplayMember}' ({ValveItems.Count}) Zuordnung '{DrpDisplaysAndMainLocks?.DrpDisplayMember}' ({DisplaysAndMainLocks.Count})" +
                $" Aktiv {NmOnIntervalMs} Inaktiv {NmOffIntervalMs}";
        }

        /// <summary>
        /// Generated change hook that strips non-digits from the field. Assigning the cleaned text
        /// fires the hook again, but that value has no non-digits, so the second pass changes
        /// nothing; "1a0" becomes "10".
        /// </summary>
        partial void OnNmOnIntervalMsChanged(String? value)
        {
            var t = NurZiffern(value);
            if (t != value) { NmOnIntervalMs = t; }
        }

        /// <summary>
        /// Same digit filter for the off interval.
        /// </summary>
        partial void OnNmOffIntervalMsChanged(String? value)
        {
            var t = NurZiffern(value);
            if (t != value) { NmOffIntervalMs = t; }
        }
    }
}
