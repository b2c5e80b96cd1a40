/*
 * Edits one tap start venting entry: LoadData builds a working copy (a default entry in new-entry
 * mode, otherwise a clone of the stored one), fills the three selection lists and records the
 * other modules that share the empty indicator's domain. DisplayData pushes the copy into the
 * bound text and selection properties, and UpdateData reads them back through range-checked value
 * holders, converting the time fields to and from milliseconds. A second clone, kept as original,
 * lets the field trackers registered in the constructor flag each input that differs from its
 * loaded state. SaveData validates the copy, makes sure the chosen indicator and valves exist in
 * the duplicate modules, then inserts or updates it and refreshes the tile. The add buttons open
 * popups to create an indicator or valve, refill the matching list and select the new element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;

using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Domain;
using ObsaTra.Model.InitData;
using Range = ObsaTra.Model.Range;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcTapStartVentingViewModel : MaskeViewModel
    {
        #region Initialisierung

        /// <summary>
        /// Captions for the view; each getter reads its text from Ausgabetexte on every access.
        /// </summary>
        public string LblDescription => Ausgabetexte.Description;
        public string LblEmptyIndicator => Ausgabetexte.EmptyIndicator;
        public string LblVentingValve => Ausgabetexte.VentingValve;
        public string LblWaterFlushingValve => Ausgabetexte.WaterFlushingValve;
        public string LblVentingMaxNumber => Ausgabetexte.VentingMaxNumber;
        public string LblVentingTimeMsec => Ausgabetexte.VentingTimeMsec;
        public string LblVentingPauseMsec => Ausgabetexte.VentingPauseMsec;
        public string LblPostVentingNumber => Ausgabetexte.PostVentingNumber;
        public string LblPostVentingTimeMsec => Ausgabetexte.PostVentingTimeMsec;
        public string LblPostVentingPauseMsec => Ausgabetexte.PostVentingPauseMsec;
        public string LblWaterFlushingTimeMsec => Ausgabetexte.WaterFlushingTimeMsec;
        public string LblWaterFlushingDelayMsec => Ausgabetexte.WaterFlushingDelayMsec;

        /// <summary>
        /// Range hints come from the value holders below, so they follow whatever range SysParams
        /// supplied for each key.
        /// </summary>
        public string LblVentingTimeMsecMe => VentingTimeMsec.GetNumericRangeText();
        public string LblVentingPauseMsecMe => VentingPauseMsec.GetNumericRangeText();
        public string LblPostVentingNumberMe => PostVentingNumber.GetNumericRangeText();
        public string LblPostVentingTimeMsecMe => PostVentingTimeMsec.GetNumericRangeText();
        public string LblPostVentingPauseMsecMe => PostVentingPauseMsec.GetNumericRangeText();
        public string LblWaterFlushingTimeMsecMe => WaterFlushingTimeMsec.GetNumericRangeText();
        public string LblWaterFlushingDelayMsecMe => WaterFlushingDelayMsec.GetNumericRangeText();

        // numeric entries:
        private readonly RangeValue VentingMaxNumber = new(SysParams.GetRange<Range>("VentingMaxNumber"));
        /// <summary>
        /// Each holder is built from the range SysParams returns under its key, and DisplayData and
        /// UpdateData both pass values through SetValue, so display and write-back use the same
        /// range. Time holders work in the base unit, while the entry stores milliseconds.
        /// </summary>
        private readonly DoubleRangeValue VentingTimeMsec = new(SysParams.GetRange<DoubleRange>("VentingTimeMsec"));
        private readonly DoubleRangeValue VentingPauseMsec = new(SysParams.GetRange<DoubleRange>("VentingPauseMsec"));
        private readonly RangeValue PostVentingNumber = new(SysParams.GetRange<Range>("PostVentingNumber"));
        private readonly DoubleRangeValue PostVentingTimeMsec = new(SysParams.GetRange<DoubleRange>("PostVentingTimeMsec"));
        private readonly DoubleRangeValue PostVentingPauseMsec = new(SysParams.GetRange<DoubleRange>("PostVentingPauseMsec"));
        private readonly DoubleRangeValue WaterFlushingTimeMsec = new(SysParams.GetRange<DoubleRange>("WaterFlushingTimeMsec"));
        private readonly DoubleRangeValue WaterFlushingDelayMsec = new(SysParams.GetRange<DoubleRange>("WaterFlushingDelayMsec"));

        /// <summary>
        /// Item sources for the three selection boxes; they are get-only and are refilled in place
        /// through Fill, so bindings keep the same collection instance.
        /// </summary>
        public ObservableCollection<EmptyIndicator> EmptyIndicators { get; } = [];
        public ObservableCollection<Valve> VentingValves { get; } = [];
        public ObservableCollection<Valve> WaterFlushingValves { get; } = [];

        /// <summary>
        /// Turned off when no stored entry is selected, or after a delete whose tile could not be
        /// removed; DisplayData turns it back on.
        /// </summary>
        [ObservableProperty]
        private bool _tlpGlobalVisible = true;

        /// <summary>
        /// Control objects from the data loader, used for lookups, candidate lists, domain
        /// duplicates and persistence.
        /// </summary>
        private readonly TapStartVentingCtl tapStartVentingCtl;
        private readonly EmptyIndicatorCtl emptyIndicatorCtl;
        private readonly ValveCtl valveCtl;
        /// <summary>
        /// Working copy that the inputs are written into; null when nothing is loaded, after a
        /// delete, after a new entry was saved, or after the domain dialog ended the request.
        /// </summary>
        private TapStartVenting? cloneTapStartVenting;
        /// <summary>
        /// Snapshot taken at the end of LoadData, after the placeholders are set, so the field
        /// trackers compare against the loaded state.
        /// </summary>
        private TapStartVenting? original;
        /// <summary>
        /// Placeholder elements named as not assigned for the module that is active at
        /// construction; both valve placeholders carry id -1, the same value the trackers use for a
        /// missing reference.
        /// </summary>
        private readonly EmptyIndicator NoEmptyIndicator;
        private readonly Valve NoVenting;
        private readonly Valve NoWaterFlushing;
        /// <summary>
        /// Modules other than the active one that share the empty indicator's domain; rebuilt in
        /// LoadData and passed to EnsureElementDuplicatesInDomain on save and after a new element
        /// is added.
        /// </summary>
        private readonly List<short> duplicateModules = [];

        public UcTapStartVentingViewModel()
        {
            tapStartVentingCtl = GetDataLoader().GetTapStartVentingCtl();
            emptyIndicatorCtl = GetDataLoader().GetEmptyIndicatorCtl();
            valveCtl = GetDataLoader().GetValveCtl();
            NoEmptyIndicator = new EmptyIndicator(GetActModuleNr())
            {
                Name = Ausgabetexte.NotAssigned
            };
            NoVenting = new Valve(GetActModuleNr(), -1)
            {
                Type = ValveTypeEnum.VENTING,
                Name = Ausgabetexte.NotAssigned
            };
            NoWaterFlushing = new Valve(GetActModuleNr(), -1)
            {
                Type = ValveTypeEnum.WATER_FLUSHING,
                Name = Ausgabetexte.NotAssigned
            };

            // Each registration pairs a label and an input with a predicate that reports a change
            // against original. References are compared by id, with -1 standing for none, so
            // swapping in a different instance with the same id is not a change.
            FeldVerfolgen("lblDescription", "edtDescription", () => cloneTapStartVenting?.Description != original?.Description);
            FeldVerfolgen("lblVentingValve", "cmbxVentingValve", () => (cloneTapStartVenting?.VentingValve?.Id ?? -1) != (original?.VentingValve?.Id ?? -1));
            FeldVerfolgen("lblWaterFlushingValve", "cmbxWaterFlushingValve", () => (cloneTapStartVenting?.WaterFlushingValve?.Id ?? -1) != (original?.WaterFlushingValve?.Id ?? -1));
            FeldVerfolgen("lblEmptyIndicator", "cmbxEmptyIndicator", () => (cloneTapStartVenting?.EmptyIndicator?.Id ?? -1) != (original?.EmptyIndicator?.Id ?? -1));

            // Numeric fields are compared on the copy's stored values, so a typed number only
            // counts as changed once UpdateData has written it back.
            FeldVerfolgen("lblVentingMaxNumber", "nmVentingMaxNumber", () => cloneTapStartVenting?.VentingMaxNumber != original?.VentingMaxNumber);
            FeldVerfolgen("lblVentingTimeMsec", "nmVentingTimeMsec", () => cloneTapStartVenting?.VentingTimeMsec != original?.VentingTimeMsec);
            FeldVerfolgen("lblVentingPauseMsec", "nmVentingPauseMsec", () => cloneTapStartVenting?.VentingPauseMsec != original?.VentingPauseMsec);

            FeldVerfolgen("lblPostVentingNumber", "nmPostVentingNumber", () => cloneTapStartVenting?.PostVentingNumber != original?.PostVentingNumber);
            FeldVerfolgen("lblPostVentingTimeMsec", "nmPostVentingTimeMsec", () => cloneTapStartVenting?.PostVentingTimeMsec != original?.PostVentingTimeMsec);
            FeldVerfolgen("lblPostVentingPauseMsec", "nmPostVentingPauseMsec", () => cloneTapStartVenting?.PostVentingPauseMsec != original?.PostVentingPauseMsec);

            FeldVerfolgen("lblWaterFlushingTimeMsec", "nmWaterFlushingTimeMsec", () => cloneTapStartVenting?.WaterFlushingTimeMsec != original?.WaterFlushingTimeMsec);
            FeldVerfolgen("lblWaterFlushingDelayMsec", "nmWaterFlushingDelayMsec", () => cloneTapStartVenting?.WaterFlushingDelayMsec != original?.WaterFlushingDelayMsec);
        }

        /// <summary>
        /// The footer offers save, cancel and delete.
        /// </summary>
        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        #endregion

        [ObservableProperty]
        private string edtDescription;

        [ObservableProperty]
        private EmptyIndicator cmbxEmptyIndicator;

        /// <summary>
        /// A selection is written to the working copy at once, so the reference trackers see it
        /// without waiting for UpdateData; a null selection leaves the copy unchanged.
        /// </summary>
        partial void OnCmbxEmptyIndicatorChanged(EmptyIndicator value)
        {
            if (value is not null)
            {
                cloneTapStartVenting?.SetEmptyIndicator(value);
            }
        }

        [ObservableProperty]
        private Valve cmbxVentingValve;

        /// <summary>
        /// Same write-through as the empty indicator box, for the venting valve.
        /// </summary>
        partial void OnCmbxVentingValveChanged(Valve value)
        {
            if (value is not null)
            {
                cloneTapStartVenting?.SetVentingValve(value);
            }
        }

        [ObservableProperty]
        private Valve cmbxWaterFlushingValve;

        /// <summary>
        /// Same write-through, for the water flushing valve.
        /// </summary>
        partial void OnCmbxWaterFlushingValveChanged(Valve value)
        {
            if (value is not null)
            {
                cloneTapStartVenting?.SetWaterFlushingValve(value);
            }
        }

        /// <summary>
        /// Numeric inputs are bound as text; UpdateData parses them through the range holders.
        /// </summary>
        [ObservableProperty]
        private string nmVentingMaxNumber;

        [ObservableProperty]
        private string nmVentingTimeMsec;

        [ObservableProperty]
        private string nmVentingPauseMsec;

        [ObservableProperty]
        private string nmPostVentingNumber;

        [ObservableProperty]
        private string nmPostVentingTimeMsec;

        [ObservableProperty]
        private string nmPostVentingPauseMsec;

        [ObservableProperty]
        private string nmWaterFlushingTimeMsec;

        [ObservableProperty]
        private string nmWaterFlushingDelayMsec;

        /// <summary>
        /// Domain state text for the chosen empty indicator, set in DisplayData.
        /// </summary>
        [ObservableProperty]
        private string lblModulNumbers;

        /// <summary>
        /// Returns the prepared working copy, or null when no stored entry is selected or the clone
        /// yields nothing.
        /// </summary>
        protected override SmartProduct? LoadData()
        {
            if (NeuAnlageModus)
            {
                cloneTapStartVenting = new(GetActModuleNr());
                // The call fills the new entry with its defaults.
                InitDataManager.Instance.InitSmartProduct(cloneTapStartVenting);
            }
            else
            {
                // With no selected key the whole panel is hidden, deletion is disabled and no copy
                // is kept.
                if (FormConnector.DBKeyIsEmpty())
                {
                    TlpGlobalVisible = false;
                    LoeschenSichtbar = false;
                    cloneTapStartVenting = null;
                    return null;
                }
                // Edits go to the object returned by Clone; DataChanged later compares it with the
                // reservoir entry under the same key.
                cloneTapStartVenting = TapStartVenting.Clone(tapStartVentingCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
            }

            if (cloneTapStartVenting is null)
            {
                return null;
            }

            // Missing references are replaced by the placeholders before original is taken, so an
            // entry without an indicator or valves still compares equal to its loaded state and
            // each box has a value to show.
            if (cloneTapStartVenting.EmptyIndicator is null)
            {
                cloneTapStartVenting.SetEmptyIndicator(NoEmptyIndicator);
            }
            if (cloneTapStartVenting.VentingValve is null)
            {
                cloneTapStartVenting.SetVentingValve(NoVenting);
            }
            if (cloneTapStartVenting.WaterFlushingValve is null)
            {
                cloneTapStartVenting.SetWaterFlushingValve(NoWaterFlushing);
            }

            // Lists are built after the placeholders are set, so GetValveList receives the venting
            // placeholder when no venting valve is assigned.
            Fill(VentingValves, GetValveList(ValveTypeEnum.VENTING));
            Fill(WaterFlushingValves, GetValveList(ValveTypeEnum.WATER_FLUSHING));
            Fill(EmptyIndicators, GetEmptyIndicatorList());
            // Only the water flushing list gets its placeholder, appended after the module's
            // valves so it is the last choice.
            WaterFlushingValves.Add(NoWaterFlushing);

            // Cleared so modules recorded for a previously loaded entry do not carry over.
            duplicateModules.Clear();
            // Example: if the indicator's domain spans modules 1, 2 and 3 and module 2 is active,
            // duplicateModules becomes [1, 3].
            foreach (short modul in GetDataLoader().GetDomainManager().GetModulesOf(cloneTapStartVenting.EmptyIndicator))
            {
                if (modul != GetActModuleNr())
                {
                    duplicateModules.Add(modul);
                }
            }

            // Taken last so the snapshot includes the placeholders and matches what DisplayData
            // will show.
            original = TapStartVenting.Clone(cloneTapStartVenting);
            SetHeaderInfos(cloneTapStartVenting);
            HighlightInvalidControls(TaltanorMessageContainer);
            return cloneTapStartVenting;
        }

        /// <summary>
        /// Replaces the contents in place rather than assigning a new collection, because the
        /// target properties are get-only; the source is enumerated once.
        /// </summary>
        private static void Fill<T>(ObservableCollection<T> ziel, IEnumerable<T> quelle)
        {
            ziel.Clear();
            foreach (T item in quelle)
            {
                ziel.Add(item);
            }
        }

        /// <summary>
        /// Needs a loaded working copy. Venting valves come from the control object, which is also
        /// given the currently held venting valve; any other type is every valve of the module with
        /// that type, whether used or not.
        /// </summary>
        private List<Valve> GetValveList(ValveTypeEnum valveTypeEnum)
        {
            return valveTypeEnum == ValveTypeEnum.VENTING
                ? tapStartVentingCtl.GetVentingValvesAvailableToUse(cloneTapStartVenting!.ModuleNr, cloneTapStartVenting.VentingValve)
                : valveCtl.GetReservoir().GetSmartProducts(cloneTapStartVenting!.ModuleNr).Where(valve => valve.Type == valveTypeEnum).ToList();
        }

        /// <summary>
        /// Needs a loaded working copy; collects the module's empty indicators, skipping those
        /// excluded by the two checks below.
        /// </summary>
        private List<EmptyIndicator> GetEmptyIndicatorList()
        {
            List<EmptyIndicator> list = [];
            IEnumerable<EmptyIndicator> emptyIndicatorList = emptyIndicatorCtl.GetReservoir().GetSmartProducts(cloneTapStartVenting!.ModuleNr, true);

            foreach (EmptyIndicator item in emptyIndicatorList)
            {
                // Sensor number 1 on a signal module is never offered as an empty-line sensor.
                if (item.CanNode is not null
                    && item.CanNode.Type == CanNodeTypeEnum.SIGNAL_MODULE
                    && item.Number == 1)
                {
                    continue;
                }
                // An indicator is offered when no tap start venting uses it yet or when it is the
                // one this entry already holds, so each indicator stays with at most one entry.
                if (tapStartVentingCtl.GetTapStartVenting(item) is null || cloneTapStartVenting.EmptyIndicator?.Id == item.Id)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Selections are looked up by id in the freshly filled lists, so each box receives an
        /// instance from its own item source; an id missing from the list gives null, which the
        /// change handlers ignore.
        /// </summary>
        protected override void DisplayData()
        {
            if (cloneTapStartVenting is null)
            {
                return;
            }

            EdtDescription = cloneTapStartVenting.Description;
            CmbxEmptyIndicator = cloneTapStartVenting.EmptyIndicator is not null
                ? EmptyIndicators.FirstOrDefault(x => x.Id == cloneTapStartVenting.EmptyIndicator.Id)
                : NoEmptyIndicator;
            CmbxVentingValve = cloneTapStartVenting.VentingValve is not null
                ? VentingValves.FirstOrDefault(x => x.Id == cloneTapStartVenting.VentingValve.Id)
                : NoVenting;
            // Uses HasWaterFlushingValve rather than a null check to decide whether the
            // placeholder is shown.
            CmbxWaterFlushingValve = !cloneTapStartVenting.HasWaterFlushingValve()
                ? NoWaterFlushing
                : WaterFlushingValves.FirstOrDefault(x => x.Id == cloneTapStartVenting.WaterFlushingValve.Id);

            // Each value passes through its range holder and the holder's result is shown; times
            // are converted from stored milliseconds to the base unit first.
            NmVentingMaxNumber = VentingMaxNumber.SetValue(cloneTapStartVenting.VentingMaxNumber).ToString();
            NmVentingTimeMsec = VentingTimeMsec.SetValue(cloneTapStartVenting.VentingTimeMsec.MilliToBaseUnit()).ToString();
            NmVentingPauseMsec = VentingPauseMsec.SetValue(cloneTapStartVenting.VentingPauseMsec.MilliToBaseUnit()).ToString();
            NmPostVentingNumber = PostVentingNumber.SetValue(cloneTapStartVenting.PostVentingNumber).ToString();
            NmPostVentingTimeMsec = PostVentingTimeMsec.SetValue(cloneTapStartVenting.PostVentingTimeMsec.MilliToBaseUnit()).ToString();
            NmPostVentingPauseMsec = PostVentingPauseMsec.SetValue(cloneTapStartVenting.PostVentingPauseMsec.MilliToBaseUnit()).ToString();
            NmWaterFlushingTimeMsec = WaterFlushingTimeMsec.SetValue(cloneTapStartVenting.WaterFlushingTimeMsec.MilliToBaseUnit()).ToString();
            NmWaterFlushingDelayMsec = WaterFlushingDelayMsec.SetValue(cloneTapStartVenting.WaterFlushingDelayMsec.MilliToBaseUnit()).ToString();
            LblModulNumbers = GetDataLoader().GetDomainManager().GetDomainStateDescription(cloneTapStartVenting.EmptyIndicator);

            TlpGlobalVisible = true;
            // The footer is enabled for a loaded copy and reflects whether the mask is in
            // new-entry mode.
            SetButtonFooter(cloneTapStartVenting is not null, NeuAnlageModus);
        }

        /// <summary>
        /// Reverse of DisplayData: description, selections and numbers flow from the inputs back
        /// into the working copy.
        /// </summary>
        protected override void UpdateData()
        {
            if (cloneTapStartVenting is null)
            {
                return;
            }

            // Text receives the current description together with the input.
            cloneTapStartVenting.Description = Text(EdtDescription, cloneTapStartVenting.Description);
            cloneTapStartVenting.SetEmptyIndicator(CmbxEmptyIndicator);
            cloneTapStartVenting.SetVentingValve(CmbxVentingValve);
            cloneTapStartVenting.SetWaterFlushingValve(CmbxWaterFlushingValve);

            // SetValue parses the input against the holder's range; time values are converted back
            // to milliseconds before they are stored.
            cloneTapStartVenting.VentingMaxNumber = VentingMaxNumber.SetValue(NmVentingMaxNumber);
            cloneTapStartVenting.VentingTimeMsec = VentingTimeMsec.SetValue(NmVentingTimeMsec).BaseUnitToMilli();
            cloneTapStartVenting.VentingPauseMsec = VentingPauseMsec.SetValue(NmVentingPauseMsec).BaseUnitToMilli();
            cloneTapStartVenting.PostVentingNumber = PostVentingNumber.SetValue(NmPostVentingNumber);
            cloneTapStartVenting.PostVentingTimeMsec = PostVentingTimeMsec.SetValue(NmPostVentingTimeMsec).BaseUnitToMilli();
            cloneTapStartVenting.PostVentingPauseMsec = PostVentingPauseMsec.SetValue(NmPostVentingPauseMsec).BaseUnitToMilli();
            cloneTapStartVenting.WaterFlushingTimeMsec = WaterFlushingTimeMsec.SetValue(NmWaterFlushingTimeMsec).BaseUnitToMilli();
            cloneTapStartVenting.WaterFlushingDelayMsec = WaterFlushingDelayMsec.SetValue(NmWaterFlushingDelayMsec).BaseUnitToMilli();
        }

        /// <summary>
        /// Returns true only after a successful insert or update; invalid data, duplicate errors or
        /// a failed write return false and keep the working copy for further editing.
        /// </summary>
        public override bool SaveData()
        {
            bool result = false;
            // Inputs are written first so validation and the duplicate checks see the current
            // values.
            UpdateData();

            if (cloneTapStartVenting is not null && DataValid())
            {
                // Wenn sich die Domain auf mehrere Module erstreckt,
                // sicherstellen, dass die Elemente in den Domain-Modulen vorhanden sind.
                tapStartVentingCtl.EnsureElementDuplicatesInDomain(cloneTapStartVenting.EmptyIndicator, duplicateModules, TaltanorMessageContainer);
                tapStartVentingCtl.EnsureElementDuplicatesInDomain(cloneTapStartVenting.VentingValve, duplicateModules, TaltanorMessageContainer);
                tapStartVentingCtl.EnsureElementDuplicatesInDomain(cloneTapStartVenting.WaterFlushingValve, duplicateModules, TaltanorMessageContainer);

                // An error from any of the three duplicate checks stops the save before anything
                // is written, and the messages are shown in the header.
                if (TaltanorMessageContainer.HasError())
                {
                    SetHeaderInfo(TaltanorMessageContainer, cloneTapStartVenting);
                    return false;
                }

                if (NeuAnlageModus)
                {
                    result = tapStartVentingCtl.Insert(cloneTapStartVenting);
                }
                else if (tapStartVentingCtl.Update(cloneTapStartVenting, cloneTapStartVenting.DBKey))
                {
                    result = true;
                }

                if (!result)
                {
                    return false;
                }

                // The entry is read back from the reservoir by key, and that instance is handed to
                // the form connector and the tile.
                SmartProduct smartProduct = tapStartVentingCtl.GetReservoir().GetSmartProduct(cloneTapStartVenting.DBKey, true);
                FormConnector.SetSmartProductPreset(smartProduct);

                // A new entry drops the working copy, leaves new-entry mode and gets its own tile;
                // an existing entry updates the tile it already has.
                if (NeuAnlageModus)
                {
                    cloneTapStartVenting = null;
                    SetNewEditMode(false);
                    Menue?.NeueKachel(smartProduct);
                }
                else
                {
                    FormConnector.Update(smartProduct);
                }

                // Reloads the mask from the stored state after a successful save.
                ResetData();
            }
            return result;
        }

        /// <summary>
        /// A null working copy counts as valid, so an empty mask never blocks; otherwise the base
        /// check runs with both flags false.
        /// </summary>
        protected override bool DataValid()
        {
            return cloneTapStartVenting is null || DataValid(cloneTapStartVenting, false, false);
        }

        /// <summary>
        /// Reports no change without a form connector or copy. UpdateData runs first, so this check
        /// also writes the current inputs into the copy before comparing it with the stored entry
        /// by Equals.
        /// </summary>
        public override bool DataChanged()
        {
            if (FormConnector is null || cloneTapStartVenting is null)
            {
                return false;
            }
            UpdateData();
            return !cloneTapStartVenting.Equals(tapStartVentingCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
        }

        /// <summary>
        /// When the domain dialog has handled the request, nothing more happens here; otherwise the
        /// mask switches to new-entry mode and loads a default entry.
        /// </summary>
        protected override async Task AddNewEntryAsync()
        {
            if (await AskNewTapStartVentingAsync())
            {
                return;
            }
            SetNewEditMode(true);
            SetEditable(LoadData());
            DisplayData();
        }

        // Neue Entnahmestelle holen
        private async Task<bool> AskNewTapStartVentingAsync()
        {
            // Created on demand so the duplicate call below always has a container.
            TaltanorMessageContainer ??= new("UcTapStartVenting");

            // Returns true when the request was handled here (duplicate created, duplication
            // failed, or dialog cancelled) and false when a blank entry should follow: no domain
            // for the module, nothing on offer, or Ok without a selection.
            if (!GetDataLoader().GetDomainManager().UseDomain(GetActModuleNr()))
            {
                return false;
            }

            List<TapStartVenting> providetEntnahmestelle = GetDataLoader().GetDomainManager().GetProvidetDomainTapStartVentings(GetActModuleNr());
            if (providetEntnahmestelle.Count == 0)
            {
                return false;
            }
            (DialogErgebnis dialogErgebnis, TapStartVenting? selectedTapStartVenting) = await FrmAskNewDomainElement.TapStartVentingAsync(providetEntnahmestelle);

            if (dialogErgebnis == DialogErgebnis.Ok
                && selectedTapStartVenting is not null)
            {
                // The chosen entry is duplicated into the active module; if that fails, the
                // working copy is dropped and the messages stay in the container.
                TapStartVenting? dupl = DuplicateManager.Instance.CreateDuplicate(selectedTapStartVenting, GetActModuleNr(), TaltanorMessageContainer);
                if (dupl is null)
                {
                    cloneTapStartVenting = null;
                    return true;
                }
                Menue?.NeueKachel(dupl);
                DatenGespeichertMelden();
                return true;
            }
            // Any result other than Ok clears the copy and reloads the mask.
            if (dialogErgebnis != DialogErgebnis.Ok)
            {
                cloneTapStartVenting = null;
                ResetData();
                return true;
            }
            return false;
        }

        protected override async Task DeleteDataAsync()
        {
            if (cloneTapStartVenting is null)
            {
                return;
            }

            // The && short-circuits, so Delete runs only after the user confirms, and the block
            // runs only if it succeeds.
            if (await FormUtils.AskDeleteAsync(FormConnectorEnum.TAP_START_VENTING.EnumTranslate(), tapStartVentingCtl, cloneTapStartVenting)
                && tapStartVentingCtl.Delete(cloneTapStartVenting, null)
            )
            {
                cloneTapStartVenting = null;

                // If there is no menu or the tile cannot be removed, the panel is hidden and the
                // footer disabled instead.
                if (Menue is null || !Menue.EntferneKachel(FormConnector))
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                }
                DatenGespeichertMelden();
            }
        }

        public override void SetNewEditMode(bool state)
        {
            base.SetNewEditMode(state);
            // The footer is refreshed here because the base call changes the mode but not the
            // buttons.
            SetButtonFooter(cloneTapStartVenting is not null, state);
        }

        public async Task BtnAddEmptyIndicatorAsync()
        {
            if (cloneTapStartVenting is null)
            {
                return;
            }

            // A temporary beverage line for the entry's module gives the indicator popup a parent;
            // the new indicator starts from defaults derived from the current description text.
            BeverageLine beverageLine = new(cloneTapStartVenting.ModuleNr);
            EmptyIndicator newEmptyIndicator = InitDataManager.Instance.InitTapStartVentingEmptyIndicator(beverageLine, EdtDescription);
            beverageLine.EmptyIndicator = newEmptyIndicator;
            UcEmptyIndicatorViewModel ucEmptyIndicator = new(beverageLine, true);
            if (await TaltanorPopupFenster.ZeigeAsync(ucEmptyIndicator, Ausgabetexte.EmptyIndicator))
            {
                newEmptyIndicator = (EmptyIndicator)ucEmptyIndicator.PopupErgebnis;
                // Inputs are saved into the copy first, because DisplayData below overwrites every
                // input from the copy and would otherwise discard unsaved typing.
                UpdateData();
                tapStartVentingCtl.EnsureElementDuplicatesInDomain(newEmptyIndicator, duplicateModules, TaltanorMessageContainer);
                // The refill offers the new indicator, since no tap start venting uses it yet.
                Fill(EmptyIndicators, GetEmptyIndicatorList());
                DisplayData();
                // Selecting it writes it into the working copy through the change handler.
                CmbxEmptyIndicator = EmptyIndicators.FirstOrDefault(x => x.Id == newEmptyIndicator.Id);
            }
        }

        public Task BtnAddVentingValveAsync() => NeuesVentilAsync(ValveTypeEnum.VENTING);

        public Task BtnAddWaterFlushingValveAsync() => NeuesVentilAsync(ValveTypeEnum.WATER_FLUSHING);

        /// <summary>
        /// Shared by both valve buttons; does nothing without a loaded copy, and the popup starts
        /// from the next default valve of the given type for the module.
        /// </summary>
        private async Task NeuesVentilAsync(ValveTypeEnum typ)
        {
            if (cloneTapStartVenting is null)
            {
                return;
            }

            Valve newValve = InitDataManager.Instance.InitNextTapStartVentingValve(cloneTapStartVenting.ModuleNr, typ, EdtDescription);
            UcValvesViewModel ucValve = new(newValve, true);
            if (await TaltanorPopupFenster.ZeigeAsync(ucValve, Ausgabetexte.Valve))
            {
                newValve = (Valve)ucValve.PopupErgebnis;
                // As with a new indicator, inputs go into the copy before DisplayData rewrites
                // them.
                UpdateData();
                tapStartVentingCtl.EnsureElementDuplicatesInDomain(newValve, duplicateModules, TaltanorMessageContainer);

                if (typ == ValveTypeEnum.VENTING)
                {
                    Fill(VentingValves, GetValveList(ValveTypeEnum.VENTING));
                    DisplayData();
                    CmbxVentingValve = VentingValves.FirstOrDefault(x => x.Id == newValve.Id);
                }
                else
                {
                    Fill(WaterFlushingValves, GetValveList(ValveTypeEnum.WATER_FLUSHING));
                    // Fill cleared the list, so the placeholder is appended again, keeping it the
                    // last choice.
                    WaterFlushingValves.Add(NoWaterFlushing);
                    DisplayData();
                    CmbxWaterFlushingValve = WaterFlushingValves.FirstOrDefault(x => x.Id == newValve.Id);
                }
            }
        }
    }
}
