/*
 * Backs the edit form for a pouring device: it works on a clone of the stored PouringDevice, its
 * Device and the three PouringDefaults for 20, 40 and 100 ml. It shows them as strings and
 * selector items, and writes edits back into those clones. LoadData must run before DisplayData,
 * because DisplayData and the tracked-field predicates read the clones and start values that
 * LoadData sets. The anzeigen flag marks filling done by the view model itself, so change handlers
 * and UpdateData do not treat it as user input. SaveData copies the form into the clones,
 * validates them and passes device, pouring device and defaults to PouringDeviceCtl.SaveComplete
 * in one call. DeleteDataAsync removes the record and its menu tile.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Range = ObsaTra.Model.Range;

#nullable enable

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen
{
    public partial class UcPouringDeviceViewModel : MaskeViewModel
    {
        /// <summary>
        /// Controllers are fetched once in the constructor. Their reservoirs supply both the
        /// records to edit and the stored entries that DataChanged compares against.
        /// </summary>
        private readonly PouringDefaultsCtl pouringDefaultCtl;
        private readonly DeviceCtl deviceCtl;
        private readonly PouringDeviceCtl pouringDeviceCtl;
        private readonly LockCtl lockCtl;
        private readonly CanDisplayCtl canDisplayCtl;
        private readonly SerialInterfaceCtl serialInterfaceCtl;
        /// <summary>
        /// Editable defaults for 20, 40 and 100 ml of the current module, filled by
        /// InitPouringDefaults and saved together with the device.
        /// </summary>
        private PouringDefault clonePouringDefault20;
        private PouringDefault clonePouringDefault40;
        private PouringDefault clonePouringDefault100;
        /// <summary>
        /// Record being edited. It is null when no key is selected, after a delete and after a
        /// new-entry save, and most methods then return early.
        /// </summary>
        private PouringDevice? clonePouringDevice;
        /// <summary>
        /// Taken from clonePouringDevice.Device in LoadData. Description, protocol, lock assignment
        /// and serial interface edits are written here.
        /// </summary>
        private Device? cloneDevice;
        /// <summary>
        /// True while the view model fills controls itself. The protocol and interface change
        /// handlers and UpdateData skip their work while it is set, so filling the form is not read
        /// back as an edit.
        /// </summary>
        private bool anzeigen;

        // für benutzerdefinierte Prüfung in DataValid() 
        private string? fehlerMeldung;
        /// <summary>
        /// Title that NachSpeichernAsync shows with fehlerMeldung after a failed validation.
        /// </summary>
        private string? fehlerTitel;
        /// <summary>
        /// Values captured by LoadData. The constructor's tracked-field predicates compare the
        /// clones against them to mark changed fields. Interface and lock are kept as strings from
        /// Util.ToTechStringOrEmpty so they can be compared by value.
        /// </summary>
        private string startDescription;
        private string startInterface;
        private string startLock;
        private int startPause;
        private int startDelay;
        private int startHeel;
        private int start20;
        private int start40;
        private int start100;
        private int startProtocol;
        private bool startAeration;

        // Formularelemente
        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;
        public int EdtDescriptionMaxLength => DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;
        public string LblDescription => Ausgabetexte.Description;
        [ObservableProperty] private string _edtDescription;

        // Drop-down Funktaven
        public string LblProtocol => Ausgabetexte.Protocoll;
        /// <summary>
        /// Rebuilt by DisplayData from DropDownUtils.ProtocolAuswahl, together with the item to
        /// select.
        /// </summary>
        [ObservableProperty] private List<SelectorItem> _protocolItems = new List<SelectorItem>();
        [ObservableProperty] private SelectorItem _drpProtocol;

        public string LblDisplaysAndMainLocks => Ausgabetexte.Assignment;
        /// <summary>
        /// Filled in place by DropDownUtils.FillDrpDisplaysAndMainLocks, which also returns the
        /// entry to select.
        /// </summary>
        public ObservableCollection<LockDisplayLock> DisplaysAndMainLocks { get; } = new ObservableCollection<LockDisplayLock>();
        [ObservableProperty] private LockDisplayLock _drpDisplaysAndMainLocks;

        public string LblSerialInterface => Ausgabetexte.Interface;
        /// <summary>
        /// An item with Id -1 means no serial interface. SchnittstelleUebernehmen then clears the
        /// interface and hides the serial fields.
        /// </summary>
        [ObservableProperty] private List<SelectorItem> _interfaceItems = new List<SelectorItem>();
        [ObservableProperty] private SelectorItem _drpSerialInterface;

        public string LblBaudrate => Ausgabetexte.Baudrate;
        /// <summary>
        /// Fixed selector lists. SetSerialInterfaceFields picks entries by Id, or by IdString for
        /// parity, and sets the selection to null when no entry matches.
        /// </summary>
        public List<SelectorItem> BaudItems { get; } = (new SelectorBaudrate()).GetSelectors().ToList();
        [ObservableProperty] private SelectorItem _drpBaudrate;

        public string LblParity => Ausgabetexte.Parität;
        public List<SelectorItem> DatabitsItems { get; } = (new SelectorDatabits()).GetSelectors().ToList();
        [ObservableProperty] private SelectorItem _drpDatenbits;

        public string LblDatenbits => Ausgabetexte.Databits;
        public List<SelectorItem> ParityItems { get; } = (new SelectorParity()).GetSelectors().ToList();
        [ObservableProperty] private SelectorItem _drpParity;

        public List<SelectorItem> StopbitsItems { get; } = (new SelectorStopBits()).GetSelectors().ToList();
        public string LblStopBits => Ausgabetexte.Stoppbits;
        [ObservableProperty] private SelectorItem _drpStopBits;

        /// <summary>
        /// Set to false when there is no record to show, and set back to true by DisplayData.
        /// </summary>
        [ObservableProperty] private bool _tlpGlobalVisible = true;
        /// <summary>
        /// Shows the baud, parity, data bit and stop bit selectors only while a serial interface is
        /// selected.
        /// </summary>
        [ObservableProperty] private bool _seriellSichtbar;

        // Device
        public string LblDeviceParams => Ausgabetexte.DeviceParams;
        public string LblStartDelayMs => Ausgabetexte.StartDelay;
        /// <summary>
        /// Numeric inputs are held as text. Their change handlers strip non-digits, and UpdateData
        /// turns the text back into numbers through the matching RangeValue.
        /// </summary>
        [ObservableProperty] private string _nmStartDelayMs;
        public string LblPauseMs => Ausgabetexte.Pause;
        [ObservableProperty] private string _nmPauseMs;
        public string LblAeration => Ausgabetexte.Aeration;
        [ObservableProperty] private bool _chkAeration;
        /// <summary>
        /// Cleared by SetChkAeration when the chosen protocol has no aeration support.
        /// </summary>
        [ObservableProperty] private bool _chkAerationEnabled = true;
        public string LblHeelCorrectionMs => Ausgabetexte.HeelCorrection;
        [ObservableProperty] private string _nmHeelCorrectionMs;

        /// <summary>
        /// Range hints for the unit labels, built from the RangeValue fields declared further down.
        /// </summary>
        public string LblStartDelayMsMe => StartDelayMs.GetNumericRangeText(Ausgabetexte.msek);
        public string LblPauseMsMe => PauseMs.GetNumericRangeText(Ausgabetexte.msek);
        public string LblHeelCorrectionMsMe => HeelCorrectionMs.GetNumericRangeText(Ausgabetexte.msek);

        // Portioniervorgaben
        public string LblPortioniervorgabeDescription => Ausgabetexte.Portioniervorgaben;

        /// <summary>
        /// Each RangeValue holds the allowed range for one setting, read from SysParams, plus its
        /// current value. It formats the value for the form, parses the text back in UpdateData and
        /// reports range errors in DataValid.
        /// </summary>
        private readonly RangeValue PouringDefault20 = new RangeValue(SysParams.GetRange<Range>("Pouring.Default20"));
        [ObservableProperty] private string _nmPouringDefault20;
        /// <summary>
        /// Puts the volume into the {0} placeholder, giving the text 20 followed by the ml unit.
        /// </summary>
        public string LblPouringDefault20 => Ausgabetexte.PouringDefaultX.Replace("{0}", "20 "+Ausgabetexte.ml);
        public string LblPouringDefault20Me => PouringDefault20.GetNumericRangeText(Ausgabetexte.msek);

        private readonly RangeValue PouringDefault40 = new RangeValue(SysParams.GetRange<Range>("Pouring.Default40"));
        [ObservableProperty] private string _nmPouringDefault40;
        public string LblPouringDefault40 => Ausgabetexte.PouringDefaultX.Replace("{0}", "40 " + Ausgabetexte.ml);
        public string LblPouringDefault40Me => PouringDefault40.GetNumericRangeText(Ausgabetexte.msek);

        private readonly RangeValue PouringDefault100 = new RangeValue(SysParams.GetRange<Range>("Pouring.Default100"));
        [ObservableProperty] private string _nmPouringDefault100;
        public string LblPouringDefault100 => Ausgabetexte.PouringDefaultX.Replace("{0}", "100 " + Ausgabetexte.ml);
        public string LblPouringDefault100Me => PouringDefault100.GetNumericRangeText(Ausgabetexte.msek);

        private readonly RangeValue StartDelayMs = new RangeValue(SysParams.GetRange<Range>("Pouring.StartDelayMs"));
        private readonly RangeValue HeelCorrectionMs = new RangeValue(SysParams.GetRange<Range>("Pouring.HeelCorrectionMs"));
        private readonly RangeValue PauseMs = new RangeValue(SysParams.GetRange<Range>("Pouring.PauseMs"));

        /// <summary>
        /// Fetches the controllers, then registers each label and control pair with a predicate
        /// that reports whether the clone now differs from its start value. The predicates use the
        /// null-forgiving operator on cloneDevice and clonePouringDevice, so they rely on LoadData
        /// having set both before they are evaluated.
        /// </summary>
        public UcPouringDeviceViewModel()
        {
            pouringDefaultCtl = GetDataLoader().GetPouringDefaultsCtl();
            pouringDeviceCtl = GetDataLoader().GetPouringDeviceCtl();
            deviceCtl = GetDataLoader().GetDeviceCtl();
            canDisplayCtl = GetDataLoader().GetCanDisplayCtl();
            lockCtl = GetDataLoader().GetLockCtl();
            serialInterfaceCtl = GetDataLoader().GetSerialInterfaceCtl();

            // Formularelemente verfolgen
            FeldVerfolgen("lblDescription", "edtDescription", () => (cloneDevice!.Description ?? "") != startDescription);
            FeldVerfolgen("lblPauseMs", "nmPauseMs", () => !(clonePouringDevice!.PauseMs == startPause));
            FeldVerfolgen("lblStartDelayMs", "nmStartDelayMs", () => !(clonePouringDevice!.StartDelayMs == startDelay));
            FeldVerfolgen("lblAeration", "chkAeration", () => !(clonePouringDevice!.Aeration == startAeration));
            FeldVerfolgen("lblHeelCorrectionMs", "nmHeelCorrectionMs", () => !(clonePouringDevice!.HeelCorrectionMs == startHeel));
            FeldVerfolgen("lblPouringDefault20", "nmPouringDefault20", () => !(clonePouringDefault20.Milliseconds == start20));
            FeldVerfolgen("lblPouringDefault40", "nmPouringDefault40", () => !(clonePouringDefault40.Milliseconds == start40));
            FeldVerfolgen("lblPouringDefault100", "nmPouringDefault100", () => !(clonePouringDefault100.Milliseconds == start100));
            FeldVerfolgen("lblProtocol", "drpProtocol", () => !((int)cloneDevice!.Protocol == startProtocol));
            // Interface and lock are compared in their string form, matching how LoadData stored
            // the start values.
            FeldVerfolgen("lblSerialInterface", "drpSerialInterface", () => (Util.ToTechStringOrEmpty(cloneDevice!.SerialInterface)) != startInterface);
            FeldVerfolgen("lblDisplaysAndMainLocks", "drpDisplaysAndMainLocks", () => (Util.ToTechStringOrEmpty(cloneDevice!.LockDisplayLock)) != startLock);
        }

        /// <summary>
        /// Besides the base mode switch, the footer is set up according to whether a record is
        /// loaded.
        /// </summary>
        public override void SetNewEditMode(bool newEntryMode)
        {
            base.SetNewEditMode(newEntryMode);
            SetButtonFooter(clonePouringDevice != null, newEntryMode);
        }

        /// <summary>
        /// Switches to new-entry mode first, so that LoadData builds a fresh PouringDevice instead
        /// of reading the selected key, then shows it.
        /// </summary>
        protected override Task AddNewEntryAsync()
        {
            SetNewEditMode(true);
            SetEditable(LoadData());
            DisplayData();
            return Task.CompletedTask;
        }

        // In diesem Formular sind bereits in der DB alle PouringDefaults da.
        // Es konnen mal ausnahmsweise nicht da sein, wenn für diesen Device beim Einspielen der DB ein 
        // früher Stand von SmartControl verwendet wurde. Dann brauchen wir Defaults.
        private void InitPouringDefaults(short moduleNr)
        {
            // The RangeValues are seeded from the loaded milliseconds so that DisplayData can show
            // them and DataValid can check them.
            clonePouringDefault20 = pouringDefaultCtl.GetOrCreateDefault(moduleNr, 20);
            clonePouringDefault40 = pouringDefaultCtl.GetOrCreateDefault(moduleNr, 40);
            clonePouringDefault100 = pouringDefaultCtl.GetOrCreateDefault(moduleNr, 100);
            PouringDefault20.Value = clonePouringDefault20.Milliseconds;
            PouringDefault40.Value = clonePouringDefault40.Milliseconds;
            PouringDefault100.Value = clonePouringDefault100.Milliseconds;
        }

        /// <summary>
        /// In new-entry mode it builds a PouringDevice for the active module and applies defaults.
        /// Otherwise it clones the stored record for FormConnector.DBKey, or hides the form and
        /// returns null when no key is set. For a record it then loads the defaults, records every
        /// start value and seeds the RangeValues. The defaults must be loaded first, because
        /// start20, start40 and start100 are read from the objects InitPouringDefaults sets.
        /// </summary>
        protected override SmartProduct? LoadData()
        {
            if (NeuAnlageModus)
            {
                clonePouringDevice = new PouringDevice(GetActModuleNr());
                InitDataManager.Instance.InitSmartProduct(clonePouringDevice);    // Defaultvorgaben
            }
            else
            {
                if (FormConnector.DBKeyIsEmpty())
                {
                    // No selection: hide the form contents and turn the footer off.
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                    clonePouringDevice = null;
                    return null;
                }
                // The form edits the result of PouringDevice.Clone, and DataChanged later compares
                // it with the reservoir entry for the same key.
                clonePouringDevice = PouringDevice.Clone(pouringDeviceCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
            }
            // Covers a null result from the reservoir lookup or from Clone.
            if (clonePouringDevice == null)
            {
                return null;
            }
            InitPouringDefaults(clonePouringDevice.ModuleNr);
            SetButtonFooter(true, NeuAnlageModus);
            SetHeaderInfos(clonePouringDevice);
            HighlightInvalidControls(TaltanorMessageContainer);
            cloneDevice = clonePouringDevice.Device;
            startDescription = cloneDevice.Description ?? "";
            startPause = clonePouringDevice.PauseMs;
            startDelay = clonePouringDevice.StartDelayMs;
            startAeration = clonePouringDevice.Aeration;
            startHeel = clonePouringDevice.HeelCorrectionMs;
            start20 = clonePouringDefault20.Milliseconds;
            start40 = clonePouringDefault40.Milliseconds;
            start100 = clonePouringDefault100.Milliseconds;
            startProtocol = (int)cloneDevice.Protocol;
            startInterface = Util.ToTechStringOrEmpty(cloneDevice.SerialInterface);
            startLock = Util.ToTechStringOrEmpty(cloneDevice.LockDisplayLock);
            StartDelayMs.Value = clonePouringDevice.StartDelayMs;
            HeelCorrectionMs.Value = clonePouringDevice.HeelCorrectionMs;
            PauseMs.Value = clonePouringDevice.PauseMs;
            return clonePouringDevice; 
        }

        /// <summary>
        /// Fills every control from the clones and RangeValues with anzeigen set, so the generated
        /// change handlers neither apply the interface nor recompute aeration mid-fill. The finally
        /// block clears the flag even if a fill throws. Afterwards the selected interface and the
        /// aeration rule are applied once. For stored records the current data is validated and the
        /// messages are shown in the header.
        /// </summary>
        protected override void DisplayData()
        {
            if(clonePouringDevice == null)
            {
                return;
            }
            anzeigen = true;
            try
            {
                (ProtocolItems, DrpProtocol) = DropDownUtils.ProtocolAuswahl(cloneDevice!, deviceCtl, FormConnector.FormConnectorEnum);
                (InterfaceItems, DrpSerialInterface) = DropDownUtils.SerialInterfaceAuswahl(cloneDevice!);
                DrpDisplaysAndMainLocks = DropDownUtils.FillDrpDisplaysAndMainLocks
                    (
                        cloneDevice!.ModuleNr, 
                        DisplaysAndMainLocks, 
                        cloneDevice!.LockDisplayLock, 
                        lockCtl, 
                        canDisplayCtl, 
                        false, 
                        false 
                    );
                // Selects baud, data bits, parity and stop bits to match the existing interface.
                // Nothing changes when the device has no interface.
                SetSerialInterfaceFields(cloneDevice!.SerialInterface);
                EdtDescription = cloneDevice!.Description;
                NmPouringDefault20 = PouringDefault20.ToString(); 
                NmPouringDefault40 = PouringDefault40.ToString(); 
                NmPouringDefault100 = PouringDefault100.ToString();
                NmStartDelayMs = StartDelayMs.ToString();
                NmHeelCorrectionMs = HeelCorrectionMs.ToString();
                NmPauseMs = PauseMs.ToString();
                ChkAeration = clonePouringDevice.Aeration; 
            }
            finally 
            {
                anzeigen = false;
            }
            // Runs after the flag is cleared. It sets SeriellSichtbar and attaches an interface
            // for the selected port, or none for Id -1.
            SchnittstelleUebernehmen(DrpSerialInterface);
            TlpGlobalVisible = true;
            SetChkAeration();
            if (!NeuAnlageModus)
            {
                TaltanorMessageContainer messungen = new TaltanorMessageContainer("Pouring");
                FormConnector.Validate(clonePouringDevice, messungen);
                SetHeaderInfo(messungen, clonePouringDevice);
            }
        }

        /// <summary>
        /// A missing protocol selection becomes -1 cast to the enum. If MuxDevice reports no
        /// aeration support, the box is unchecked and locked. Otherwise it is unlocked and, only in
        /// new-entry mode, checked, so a stored record keeps its own value.
        /// </summary>
        private void SetChkAeration()
        {
            DeviceProtocolEnum protokoll = (DeviceProtocolEnum)(DrpProtocol?.Id ?? -1);
            if (cloneDevice != null && !MuxDevice.SupportsAeration(protokoll))
            {
                ChkAeration = false;
                ChkAerationEnabled = false;
                return;
            }
            if (NeuAnlageModus)
            {
                ChkAeration = true;
            }
            ChkAerationEnabled = true;
        }

        /// <summary>
        /// Id -1 means no serial interface: the fields are hidden and the device's interface is
        /// cleared. Any other Id attaches an interface for that port and shows its settings.
        /// </summary>
        private void SchnittstelleUebernehmen(SelectorItem value)
        {
            if (cloneDevice == null || value == null)
            {
                return;
            }
            if (value.Id == -1)
            {
                SeriellSichtbar = false;
                cloneDevice.SetSerialInterface(null);
            }
            else
            {
                SeriellSichtbar = true;
                cloneDevice.SetSerialInterface(NewSerialInterface(value.Id));
                // Keeps anzeigen set while the selectors are filled, then restores the value it
                // had before.
                var savedAnzeigen = anzeigen;
                anzeigen = true;
                SetSerialInterfaceFields(cloneDevice.SerialInterface);
                anzeigen = savedAnzeigen;
            }

        }

        /// <summary>
        /// Prefers a clone of the device's current interface, so baud, parity and the other
        /// settings carry over when only the port changes. Only when there is none does it get or
        /// create the module default for the port's base type. The port and type on a cloned
        /// interface are updated later by UpdateData through SetTypeAndPort.
        /// </summary>
        private SerialInterface NewSerialInterface(int port)
        {
            InterfaceBaseTypeEnum typ = MuxDevice.GetSerialInterfaceBaseType((SerialInterfacePortEnum)port);  
            return SerialInterface.Clone(cloneDevice?.SerialInterface) ?? serialInterfaceCtl.GetOrCreateDefault(cloneDevice!.ModuleNr, typ, port);
        }

        private void SetSerialInterfaceFields(SerialInterface? s)
        {
            if (s != null)
            {
                DrpBaudrate = BaudItems.FirstOrDefault(x => x.Id == s.Baud);
                DrpDatenbits = DatabitsItems.FirstOrDefault(x => x.Id == s.Bits);
                DrpParity = ParityItems.FirstOrDefault(x => x.IdString == s.Parity);
                DrpStopBits = StopbitsItems.FirstOrDefault(x => x.Id == s.Stop);
            }
        }

        /// <summary>
        /// Keeps only digit characters, so "1a2 3" becomes "123", and null is passed through
        /// unchanged. char.IsDigit also accepts Unicode decimal digits from other scripts.
        /// </summary>
        private static string NurZiffern(string? s) => 
            s == null ? s! : new string (s.Where(char.IsDigit).ToArray<char>());

        /// <summary>
        /// Generated property hook. It re-evaluates aeration only for user changes; during
        /// DisplayData, SetChkAeration runs once at the end instead.
        /// </summary>
        partial void OnDrpProtocolChanged(SelectorItem value)
        {
            if (!anzeigen)
            {
                SetChkAeration();
            }
        }

        /// <summary>
        /// Applies a newly chosen interface only when the user changed it, not while the form is
        /// being filled.
        /// </summary>
        partial void OnDrpSerialInterfaceChanged(SelectorItem value)
        {
            if (!anzeigen)
            {
                SchnittstelleUebernehmen(value);
            }
        }

        /// <summary>
        /// Writes back the text with non-digits removed. That assignment calls this handler again,
        /// but the text is then already clean, so it stops after one round: "25ms" becomes "25".
        /// </summary>
        partial void OnNmStartDelayMsChanged(string value)
        {
            var cleanedValue = NurZiffern(value);
            if (cleanedValue != value)
            {
                NmStartDelayMs = cleanedValue;
            }
        }

        /// <summary>
        /// Same digit filter as for the start delay.
        /// </summary>
        partial void OnNmPauseMsChanged(string value)
        {
            var cleanedValue = NurZiffern(value);
            if (cleanedValue != value)
            {
                NmPauseMs = cleanedValue;
            }
        }

        partial void OnNmHeelCorrectionMsChanged(string value)
        {
            var cleanedValue = NurZiffern(value);
            if (cleanedValue != value)
            {
                NmHeelCorrectionMs = cleanedValue;
            }
        }

        /// <summary>
        /// Same digit filter, applied to the 20 ml default. The 40 and 100 ml handlers below work
        /// the same way.
        /// </summary>
        partial void OnNmPouringDefault20Changed(string value)
        {
            var cleanedValue = NurZiffern(value);
            if (cleanedValue != value)
            {
                NmPouringDefault20 = cleanedValue!;
            }
        }

        partial void OnNmPouringDefault40Changed(string value)
        {
            var cleanedValue = NurZiffern(value);
            if (cleanedValue != value)
            {
                NmPouringDefault40 = cleanedValue!;
            }
        }

        partial void OnNmPouringDefault100Changed(string value)
        {
            var cleanedValue = NurZiffern(value);
            if (cleanedValue != value)
            {
                NmPouringDefault100 = cleanedValue!;
            }
        }

        /// <summary>
        /// Copies every control back into the clones. It is skipped while nothing is loaded or
        /// while the form is being filled. Each numeric text goes through its RangeValue's
        /// SetValue, and the result is written to the model. A missing protocol selection is stored
        /// as 0.
        /// </summary>
        protected override void UpdateData()
        {
            if (clonePouringDevice == null || anzeigen)
            {
                return;
            }
            cloneDevice!.Description = Text(EdtDescription, cloneDevice!.Description);
            cloneDevice.Protocol = (DeviceProtocolEnum)(DrpProtocol?.Id ?? 0);
            clonePouringDefault20.Milliseconds = PouringDefault20.SetValue(NmPouringDefault20);
            clonePouringDefault40.Milliseconds = PouringDefault40.SetValue(NmPouringDefault40);
            clonePouringDefault100.Milliseconds = PouringDefault100.SetValue(NmPouringDefault100);
            clonePouringDevice.StartDelayMs = StartDelayMs.SetValue(NmStartDelayMs);
            clonePouringDevice.HeelCorrectionMs = HeelCorrectionMs.SetValue(NmHeelCorrectionMs);
            clonePouringDevice.PauseMs = PauseMs.SetValue(NmPauseMs);
            clonePouringDevice.Aeration = ChkAeration;
            // A null lock selection leaves the previous assignment untouched.
            if (DrpDisplaysAndMainLocks != null)
            {
                cloneDevice!.SetLockDisplayLock(DrpDisplaysAndMainLocks);
            }
            // Serial settings are written only when an interface is attached. For any selector
            // left null, the ?? fallbacks keep the stored value.
            if (cloneDevice!.SerialInterface != null)
            {
                // With no interface selected, the port becomes -1.
                int muxPort = DrpSerialInterface?.Id ?? -1;
                cloneDevice.SerialInterface.SetTypeAndPort(MuxDevice.GetSerialInterfaceBaseType((SerialInterfacePortEnum)muxPort), muxPort);
                cloneDevice.SerialInterface.Baud = DrpBaudrate?.Id ?? cloneDevice.SerialInterface.Baud;
                cloneDevice.SerialInterface.Parity = DrpParity?.IdString ?? cloneDevice.SerialInterface.Parity;
                cloneDevice.SerialInterface.Bits = DrpDatenbits?.Id ?? cloneDevice.SerialInterface.Bits;
                cloneDevice.SerialInterface.Stop = DrpStopBits?.Id ?? cloneDevice.SerialInterface.Stop;
            }
        }

        /// <summary>
        /// Refreshes the clones from the controls first. It then reports a change if the pouring
        /// device, any of the three defaults or the device differs from the reservoir entries.
        /// Defaults are looked up by module number and volume.
        /// </summary>
        public override bool DataChanged()
        {
            if(clonePouringDevice == null)
            {
                return false;
            }
            UpdateData();


            PouringDevice originalPouringDevice = pouringDeviceCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);

            return !(clonePouringDevice.EqualsDeep(originalPouringDevice) 
                && clonePouringDefault20.Equals(pouringDefaultCtl.GetReservoir().GetSmartProduct(new DBKey(clonePouringDevice.ModuleNr, 20), true))
                && clonePouringDefault40.Equals(pouringDefaultCtl.GetReservoir().GetSmartProduct(new DBKey(clonePouringDevice.ModuleNr, 40), true))
                && clonePouringDefault100.Equals(pouringDefaultCtl.GetReservoir().GetSmartProduct(new DBKey(clonePouringDevice.ModuleNr, 100), true))
                && cloneDevice!.Equals(originalPouringDevice.Device));
        }

        /// <summary>
        /// Returns true when nothing is loaded. fehlerMeldung is reset first so that an earlier
        /// message is not shown again. A missing device or lock sets a message for
        /// NachSpeichernAsync and fails. Otherwise the six RangeValues are checked against their
        /// ranges, the results go to the header, and any ERROR fails the check.
        /// </summary>
        protected override bool DataValid()
        {
            fehlerMeldung = null;
            if(clonePouringDevice == null)
            {
                return true;
            }
            if(cloneDevice == null)
            {
                fehlerMeldung = Ausgabetexte.Device;
                fehlerTitel = Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.Device);
                return false;
            }
            // A lock whose Type casts to -1 counts as no selection.
            if(cloneDevice.LockDisplayLock == null || (int)cloneDevice.LockDisplayLock.Type == -1)
            {
                fehlerMeldung = Ausgabetexte.NoLockSelected;
                fehlerTitel = Ausgabetexte.Error;
                return false;
            }
            var taltanor = new TaltanorMessageContainer("Pouring");
            PouringDefault20.Validate(taltanor, Ausgabetexte.PouringDefaultX.Replace("{0}", "20"), MessageType.ERROR);
            PouringDefault40.Validate(taltanor, Ausgabetexte.PouringDefaultX.Replace("{0}", "40"), MessageType.ERROR);
            PouringDefault100.Validate(taltanor, Ausgabetexte.PouringDefaultX.Replace("{0}", "100"), MessageType.ERROR);
            StartDelayMs.Validate(taltanor, Ausgabetexte.StartDelay, MessageType.ERROR);
            HeelCorrectionMs.Validate(taltanor, Ausgabetexte.HeelCorrection, MessageType.ERROR);
            PauseMs.Validate(taltanor, Ausgabetexte.Pause, MessageType.ERROR);
            SetHeaderInfo(taltanor, cloneDevice);
            
            return !taltanor.HasError();
        }

        /// <summary>
        /// UpdateData must run first so that validation sees the current inputs. Device, pouring
        /// device and all three defaults are then handed to a single SaveComplete call.
        /// </summary>
        public override bool SaveData()
        {
            UpdateData();
            if (!DataValid())
            {
                return false;
            }
            bool saved = pouringDeviceCtl.SaveComplete(cloneDevice!, clonePouringDevice!, new List<PouringDefault>(){
                clonePouringDefault20, clonePouringDefault40, clonePouringDefault100 }, NeuAnlageModus);
            // After a new device is saved, the form leaves new-entry mode and a tile for the
            // stored copy is added to the menu. A failed save of a new device returns false.
            if (NeuAnlageModus)
            {
                if (!saved)
                {
                    return false;
                }
                // The reservoir entry for the new key is fetched before the clone is dropped, and
                // the new menu tile is built from that entry.
                PouringDevice cloned = pouringDeviceCtl.GetReservoir().GetSmartProduct(clonePouringDevice!.DBKey, true)!;
                clonePouringDevice = null;
                SetNewEditMode(false);
                Menue?.NeueKachel(cloned);
                return true;
            }
            // A failed save of an existing device keeps the edits instead of reloading them.
            if (!saved)
            {
                return false;
            }
            // For a stored device, the saved clone is passed to the connector and the form state
            // is reset.
            FormConnector.Update(clonePouringDevice!);
            ResetData();
            return saved;
        }

        /// <summary>
        /// Shows a pending message from DataValid once. It is cleared before the await so that it
        /// cannot be shown twice.
        /// </summary>
        protected override async Task NachSpeichernAsync() 
        {
            if(fehlerMeldung != null)
            {
                string meldung = fehlerMeldung;
                fehlerMeldung = null;
                await Dialog.ZeigeAsync(meldung, fehlerTitel, DialogKnoepfe.Ok);
            }
        }

        /// <summary>
        /// Needs a known connector and a loaded record. AskDeleteAsync asks for confirmation, and
        /// the clone is dropped only after the user confirms and Delete succeeds. If there is no
        /// menu, or the menu cannot remove the tile, the form hides itself instead.
        /// </summary>
        protected override async Task DeleteDataAsync()
        {
            if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || clonePouringDevice == null)
            {
                return;
            }
            bool deleted = await FormUtils.AskDeleteAsync(Ausgabetexte.Device, pouringDeviceCtl, clonePouringDevice);
            if(deleted && pouringDeviceCtl.Delete(clonePouringDevice, null))
            {
                clonePouringDevice = null;
                if (Menue == null || !Menue.EntferneKachel(FormConnector))
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                }
                DatenGespeichertMelden();
            }
        }

        /// <summary>
        /// Generated command. It writes the current inputs into the clones and lets the user pick a
        /// display-module CAN node in a popup. On confirmation, it attaches a new LockDisplayLock
        /// built from that node. The assignment list is then refilled and DataChangedPruefen runs.
        /// </summary>
        [RelayCommand]
        private async Task KellnerschlossNeuAsync()
        {
            if(cloneDevice == null)
            {
                return;
            }
            UpdateData();
            var popup = await UcCanNodeViewModel.PopupAsync(new List<CircuitBoardEnum> { CircuitBoardEnum.DISPLAY_MODULE });
            // A null popup skips the window, and only a positive window result counts.
            bool berechtigt = popup != null && await TaltanorPopupFenster.ZeigeAsync(popup!, Ausgabetexte.Display);
            if (berechtigt)
            {
                cloneDevice!.SetLockDisplayLock(GetDataLoader().GetLockDisplayLockCtl().CreateLockDisplayLock(popup!.PopupErgebnis as CanNode)); 
            }
            // Refilling sets DrpDisplaysAndMainLocks from code, so anzeigen is set around it.
            anzeigen = true;
            DrpDisplaysAndMainLocks = DropDownUtils.FillDrpDisplaysAndMainLocks(
                cloneDevice!.ModuleNr, DisplaysAndMainLocks, cloneDevice!.LockDisplayLock, lockCtl, canDisplayCtl, false, false);
            anzeigen = false;
            DataChangedPruefen();
        }

        /// <summary>
        /// Builds one line of text from the visible form state: description, protocol with its
        /// choices, assignment, interface with its choices, and serial settings only while they are
        /// shown. It ends with the timings, aeration (marked gesperrt when disabled), correction
        /// and the three defaults, for example "Vorgaben 100/200/500".
        /// </summary>
        public string TestZustand()
        {
            string s = $"'{EdtDescription}' " +
                $"Protokoll '{DrpProtocol?.Text}' [{string.Join(", ", ProtocolItems.Select(x => x.Text))}]" +
                $" Zuordnung '{DrpDisplaysAndMainLocks?.DrpDisplayMember}' " +
                $"Schnittstelle '{DrpSerialInterface?.Text}' [{string.Join(", ", InterfaceItems.Select(x => x.Text))}]";
            if (SeriellSichtbar)
            {
                s += $" Seriell {DrpBaudrate?.Text} {DrpParity?.Text} {DrpDatenbits?.Text} {DrpStopBits?.Text}";
            }
            s += $" Start {NmStartDelayMs} Pause {NmPauseMs} Belüftung {ChkAeration}{ (ChkAerationEnabled ? "" : " gesperrt") } "
                +$"Korrektur {NmHeelCorrectionMs}";
            s += $" Vorgaben {NmPouringDefault20}/{NmPouringDefault40}/{NmPouringDefault100}";
            return s; 
        }
    }
}
