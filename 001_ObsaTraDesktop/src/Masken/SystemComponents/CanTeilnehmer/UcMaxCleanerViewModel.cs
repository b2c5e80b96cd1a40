/*
 * View model for a popup form that edits one MaxCleaner record, with text fields for its timing
 * and impulse values and two dropdowns for its cleaning functions. The constructor builds a
 * RangeValue from a SysParams range for each field, fills the dropdown lists and registers change
 * tracking. LoadData clones the stored record twice: one copy is edited and the other is the
 * baseline for tracking. DisplayData copies the edited clone into the bound properties, and
 * UpdateData writes them back through the same RangeValue objects. SaveData runs UpdateData,
 * validation and the controller's Alter in that order.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Validater;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Range = ObsaTra.Model.Range;

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer
{
    public partial class UcMaxCleanerViewModel : MaskeViewModel
    {
        /// <summary>
        /// Controller used to reach the reservoir of stored records, to look up the fill flow
        /// counter and to save changes with Alter.
        /// </summary>
        private readonly MaxCleanerCtl maxCleanerCtl;
        /// <summary>
        /// Null when no fill flow counter is found for the record's CAN node; this choice decides
        /// if the fill container field is shown and entered as impulses or as liters.
        /// </summary>
        private readonly FlowCounter? fillFlowCounter;
        /// <summary>
        /// Working copy that UpdateData overwrites from the form; SaveData passes it to Alter, and
        /// DataChanged compares it with the stored record.
        /// </summary>
        private MaxCleaner? cloneMaxCleaner;
        /// <summary>
        /// Baseline copy taken at load time and never written by the form, so the tracking
        /// predicates can tell which fields differ from what was loaded.
        /// </summary>
        private MaxCleaner? trackerStart;

        /// <summary>
        /// Each RangeValue wraps the SysParams range of the same name; it supplies the label text,
        /// the range text shown beside the field, and the SetValue conversion used when values are
        /// loaded and when they are read back.
        /// </summary>
        private readonly RangeValue WaterSafetyTimeMinutes;
        private readonly RangeValue SodaSafetyTimeMinutes;
        private readonly RangeValue LyeSafetyTimeMinutes;
        private readonly RangeValue Co2SurgeSafetyTimeMinutes;
        private readonly RangeValue Co2SurgeValveActiveTimeSeconds10;
        private readonly RangeValue Co2SurgeValvePauseIntervalSeconds10;
        private readonly RangeValue RinseActiveTimeSeconds;
        private readonly RangeValue RinseImpulses;
        private readonly RangeValue RinsePauseIntervalMinutes;
        private readonly RangeValue FillContainerImpulses;
        private readonly RangeValue Co2SurgeCleaningFunction;
        private readonly RangeValue LyeCleaningFunction;

        public override (int Breite, int Hoehe) PopupGroesse => (0, 0);

        /// <summary>
        /// Dropdown options whose Id is the enum value as an int, so DisplayData can find the
        /// stored value by comparing Ids.
        /// </summary>
        public ObservableCollection<SelectorItem> Co2Items { get; }
        public ObservableCollection<SelectorItem> LyeItems { get; }

        #region LabelMaxEintribend
        public string LblWaterSafetyTimeMinutes => 
            WaterSafetyTimeMinutes.Description;

        public string LblWaterSafetyTimeMinutesMe => 
            WaterSafetyTimeMinutes.GetNumericRangeText();

        public string LblSodaSafetyTimeMinutes => 
            SodaSafetyTimeMinutes.Description;

        public string LblSodaSafetyTimeMinutesMe => 
            SodaSafetyTimeMinutes.GetNumericRangeText();

        public string LblLyeSafetyTimeMinutes => 
            LyeSafetyTimeMinutes.Description;

        public string LblLyeSafetyTimeMinutesMe => 
            LyeSafetyTimeMinutes.GetNumericRangeText();

        public string LblCo2SurgeSafetyTimeMinutes => 
            Co2SurgeSafetyTimeMinutes.Description;

        public string LblCo2SurgeSafetyTimeMinutesMe => 
            Co2SurgeSafetyTimeMinutes.GetNumericRangeText();

        public string LblCo2SurgeValveActiveTimeSeconds10 => 
            Co2SurgeValveActiveTimeSeconds10.Description;

        public string LblCo2SurgeValveActiveTimeSeconds10Me => 
            Co2SurgeValveActiveTimeSeconds10.GetNumericRangeText();

        public string LblCo2SurgeValvePauseIntervalSeconds10 => 
            Co2SurgeValvePauseIntervalSeconds10.Description;

        public string LblCo2SurgeValvePauseIntervalSeconds10Me => 
            Co2SurgeValvePauseIntervalSeconds10.GetNumericRangeText();

        public string LblRinseActiveTimeSeconds => 
            RinseActiveTimeSeconds.Description;

        public string LblRinseActiveTimeSecondsMe => 
            RinseActiveTimeSeconds.GetNumericRangeText();

        public string LblRinseImpulses => 
            RinseImpulses.Description;

        public string LblRinseImpulsesMe => 
            RinseImpulses.GetNumericRangeText();

        public string LblRinsePauseIntervalMinutes => 
            RinsePauseIntervalMinutes.Description;

        public string LblRinsePauseIntervalMinutesMe => 
            RinsePauseIntervalMinutes.GetNumericRangeText();

        /// <summary>
        /// Text beside the fill container field; it is recomputed each time NmFillContainer
        /// changes.
        /// </summary>
        [ObservableProperty]
        private string _lblFillContainerMe;

        /// <summary>
        /// Called by the toolkit-generated setter when NmFillContainer changes. With a flow
        /// counter, the entered text is read as liters and shown as its impulse count, and text
        /// that does not parse counts as 0 liters, so "abc" shows the impulses for 0 liters.
        /// Without a counter, the allowed impulse range is shown instead.
        /// </summary>
        partial void OnNmFillContainerChanged(string value)
        {
            LblFillContainerMe = fillFlowCounter == null
                ? FillContainerImpulses.GetNumericRangeText()
                : "= " + fillFlowCounter.LitersToImpulses(Util.ToDoubleOrDefault(value, 0)) + " " + Ausgabetexte.Impulses;
        }

        public string LblCo2SurgeCleaningFunction => 
            Co2SurgeCleaningFunction.Description;

        public string LblLyeCleaningFunction => 
            LyeCleaningFunction.Description;

        /// <summary>
        /// Label names the unit the field expects: impulses without a flow counter, liters with
        /// one.
        /// </summary>
        public string LblFillContainer => fillFlowCounter == null
            ? Ausgabetexte.FillContainerImpulses
            : Ausgabetexte.FillContainerLiters + " (" + Ausgabetexte.Liter + ")";

        #endregion

        #region Controlls
        [ObservableProperty]
        private string _nmWaterSafetyTimeMinutes;

        [ObservableProperty]
        private string _nmSodaSafetyTimeMinutes;

        [ObservableProperty]
        private string _nmLyeSafetyTimeMinutes;

        [ObservableProperty]
        private string _nmCo2SurgeSafetyTimeMinutes;

        [ObservableProperty]
        private string _nmCo2SurgeValveActiveTimeSeconds10;

        [ObservableProperty]
        private string _nmCo2SurgeValvePauseIntervalSeconds10;

        [ObservableProperty]
        private string _nmRinseActiveTimeSeconds;

        [ObservableProperty]
        private string _nmRinseImpulses;

        [ObservableProperty]
        private string _nmRinsePauseIntervalMinutes;

        [ObservableProperty]
        private string _nmFillContainer;

        [ObservableProperty]
        private SelectorItem? _drpCo2SurgeCleaningFunction;

        [ObservableProperty]
        private SelectorItem? _drpLyeCleaningFunction;

        #endregion

        /// <summary>
        /// The range fields are assigned first because the label properties and DisplayData read
        /// them; the record's DBKey and CanNode are read only here, and the data itself is loaded
        /// later through LoadData.
        /// </summary>
        public UcMaxCleanerViewModel(MaxCleaner maxCleaner)
        {
            WaterSafetyTimeMinutes               = new RangeValue(SysParams.GetRange<Range>("WaterSafetyTimeMinutes"));
            SodaSafetyTimeMinutes                = new RangeValue(SysParams.GetRange<Range>("SodaSafetyTimeMinutes"));
            LyeSafetyTimeMinutes                 = new RangeValue(SysParams.GetRange<Range>("LyeSafetyTimeMinutes"));
            Co2SurgeSafetyTimeMinutes            = new RangeValue(SysParams.GetRange<Range>("Co2SurgeSafetyTimeMinutes"));
            Co2SurgeValveActiveTimeSeconds10     = new RangeValue(SysParams.GetRange<Range>("Co2SurgeValveActiveTimeSeconds10"));
            Co2SurgeValvePauseIntervalSeconds10  = new RangeValue(SysParams.GetRange<Range>("Co2SurgeValvePauseIntervalSeconds10"));
            RinseActiveTimeSeconds               = new RangeValue(SysParams.GetRange<Range>("RinseActiveTimeSeconds"));
            RinseImpulses                        = new RangeValue(SysParams.GetRange<Range>("RinseImpulses"));
            RinsePauseIntervalMinutes            = new RangeValue(SysParams.GetRange<Range>("RinsePauseIntervalMinutes"));
            FillContainerImpulses                = new RangeValue(SysParams.GetRange<Range>("FillContainerImpulses"));
            Co2SurgeCleaningFunction             = new RangeValue(SysParams.GetRange<Range>("Co2SurgeCleaningFunction"));
            LyeCleaningFunction                  = new RangeValue(SysParams.GetRange<Range>("LyeCleaningFunction"));
            Co2Items = [];
            LyeItems = [];

            maxCleanerCtl = GetDataLoader().GetMaxCleanerCtl();
            // The flow counter is looked up by the record's CAN node; if the controller is null
            // the conditional access leaves the counter null.
            fillFlowCounter = maxCleanerCtl?.GetFillFlowCounter(maxCleaner?.CanNode);
            // Ties the popup to the MAX_CLEANER form, the record key, a MaxCleanerValidator and
            // the controller.
            PopupKnoten = new MenueKnoten(FormConnectorEnum.MAX_CLEANER, maxCleaner.DBKey, new MaxCleanerValidator(), maxCleanerCtl);

            Co2Items.Add(new SelectorItem(Ausgabetexte.SystemDefaultDip, (int)Co2CleaningEnum.SystemDefault));
            Co2Items.Add(new SelectorItem(Ausgabetexte.WithWater, (int)Co2CleaningEnum.Wasser));
            Co2Items.Add(new SelectorItem(Ausgabetexte.WithSoda, (int)Co2CleaningEnum.Limo));
            LyeItems.Add(new SelectorItem(Ausgabetexte.SystemDefaultDip, (int)LyeCleaningEnum.SystemDefault));
            LyeItems.Add(new SelectorItem(Ausgabetexte.Option + " 1", (int)LyeCleaningEnum.Regular));
            LyeItems.Add(new SelectorItem(Ausgabetexte.Option + " 2", (int)LyeCleaningEnum.Powder));

            // Each call links a label name and a control name to a predicate comparing the edited
            // clone with the baseline. The lambdas read the fields only when evaluated, so they
            // see whatever LoadData last assigned.
            FeldVerfolgen("lblWaterSafetyTimeMinutes", "nmWaterSafetyTimeMinutes", () => cloneMaxCleaner.WaterSafetyTimeMinutes != trackerStart.WaterSafetyTimeMinutes);
            FeldVerfolgen("lblSodaSafetyTimeMinutes", "nmSodaSafetyTimeMinutes", () => cloneMaxCleaner.SodaSafetyTimeMinutes != trackerStart.SodaSafetyTimeMinutes);
            FeldVerfolgen("lblLyeSafetyTimeMinutes", "nmLyeSafetyTimeMinutes", () => cloneMaxCleaner.LyeSafetyTimeMinutes != trackerStart.LyeSafetyTimeMinutes);
            FeldVerfolgen("lblCo2SurgeSafetyTimeMinutes", "nmCo2SurgeSafetyTimeMinutes", () => cloneMaxCleaner.Co2SurgeSafetyTimeMinutes != trackerStart.Co2SurgeSafetyTimeMinutes);
            FeldVerfolgen("lblCo2SurgeValveActiveTimeSeconds10", "nmCo2SurgeValveActiveTimeSeconds10", () => cloneMaxCleaner.Co2SurgeValveActiveTimeSeconds10 != trackerStart.Co2SurgeValveActiveTimeSeconds10);
            FeldVerfolgen("lblCo2SurgeValvePauseIntervalSeconds10", "nmCo2SurgeValvePauseIntervalSeconds10", () => cloneMaxCleaner.Co2SurgeValvePauseIntervalSeconds10 != trackerStart.Co2SurgeValvePauseIntervalSeconds10);
            FeldVerfolgen("lblRinseActiveTimeSeconds", "nmRinseActiveTimeSeconds", () => cloneMaxCleaner.RinseActiveTimeSeconds != trackerStart.RinseActiveTimeSeconds);
            FeldVerfolgen("lblRinseImpulses", "nmRinseImpulses", () => cloneMaxCleaner.RinseImpulses != trackerStart.RinseImpulses);
            FeldVerfolgen("lblRinsePauseIntervalMinutes", "nmRinsePauseIntervalMinutes", () => cloneMaxCleaner.RinsePauseIntervalMinutes != trackerStart.RinsePauseIntervalMinutes);
            FeldVerfolgen("lblCo2SurgeCleaningFunction", "drpCo2SurgeCleaningFunction", () => cloneMaxCleaner.Co2SurgeCleaningFunction != trackerStart.Co2SurgeCleaningFunction);
            FeldVerfolgen("lblLyeCleaningFunction", "drpLyeCleaningFunction", () => cloneMaxCleaner.LyeCleaningFunction != trackerStart.LyeCleaningFunction);
        }

        /// <summary>
        /// With an empty key there is nothing to edit and the working copy becomes null;
        /// trackerStart is left unchanged in that case. Otherwise the stored record is fetched and
        /// cloned, and a second Clone of that copy becomes the baseline.
        /// </summary>
        protected override SmartProduct? LoadData()
        {
            if (FormConnector.DBKeyIsEmpty())
            {
                cloneMaxCleaner = null;
            }
            else
            {
                cloneMaxCleaner = MaxCleaner.Clone(maxCleanerCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
                trackerStart = cloneMaxCleaner == null ? null : MaxCleaner.Clone(cloneMaxCleaner);
            }
            return cloneMaxCleaner;
        }

        /// <summary>
        /// Without a loaded record the fields keep their current text.
        /// </summary>
        protected override void DisplayData()
        {
            if (cloneMaxCleaner == null)
            {
                return;
            }

            // The value returned by SetValue, not the raw stored value, is what the text field
            // shows.
            NmWaterSafetyTimeMinutes = WaterSafetyTimeMinutes.SetValue(cloneMaxCleaner.WaterSafetyTimeMinutes).ToString();
            NmSodaSafetyTimeMinutes = SodaSafetyTimeMinutes.SetValue(cloneMaxCleaner.SodaSafetyTimeMinutes).ToString();
            NmLyeSafetyTimeMinutes = LyeSafetyTimeMinutes.SetValue(cloneMaxCleaner.LyeSafetyTimeMinutes).ToString();
            NmCo2SurgeSafetyTimeMinutes = Co2SurgeSafetyTimeMinutes.SetValue(cloneMaxCleaner.Co2SurgeSafetyTimeMinutes).ToString();
            NmCo2SurgeValveActiveTimeSeconds10 = Co2SurgeValveActiveTimeSeconds10.SetValue(cloneMaxCleaner.Co2SurgeValveActiveTimeSeconds10).ToString();
            NmCo2SurgeValvePauseIntervalSeconds10 = Co2SurgeValvePauseIntervalSeconds10.SetValue(cloneMaxCleaner.Co2SurgeValvePauseIntervalSeconds10).ToString();
            NmRinseActiveTimeSeconds = RinseActiveTimeSeconds.SetValue(cloneMaxCleaner.RinseActiveTimeSeconds).ToString();
            NmRinseImpulses = RinseImpulses.SetValue(cloneMaxCleaner.RinseImpulses).ToString();
            NmRinsePauseIntervalMinutes = RinsePauseIntervalMinutes.SetValue(cloneMaxCleaner.RinsePauseIntervalMinutes).ToString();
            // Selects the option whose Id matches the stored value after SetValue; if no option
            // matches, FirstOrDefault leaves the dropdown empty.
            DrpCo2SurgeCleaningFunction = Co2Items.FirstOrDefault(x => x.Id == Co2SurgeCleaningFunction.SetValue(cloneMaxCleaner.Co2SurgeCleaningFunction));
            DrpLyeCleaningFunction = LyeItems.FirstOrDefault(x => x.Id == LyeCleaningFunction.SetValue(cloneMaxCleaner.LyeCleaningFunction));


            // The return value is not used; the call loads the stored impulse count into the range
            // object.
            FillContainerImpulses.SetValue(cloneMaxCleaner.FillContainerImpulses);
            // Without a counter the raw impulse count is shown. With one it is converted to liters
            // and formatted with at most two decimals, so 12.5 shows as "12.5" and 3.0 shows as
            // "3".
            NmFillContainer = (fillFlowCounter == null) ? cloneMaxCleaner.FillContainerImpulses.ToString() : fillFlowCounter.ImpulsesToLiters(cloneMaxCleaner.FillContainerImpulses).ToString("0.##");

            // Runs validation once the form holds the loaded values.
            DataValid();
        }

        /// <summary>
        /// Reverse of DisplayData: each text is passed through its RangeValue and stored in the
        /// working copy.
        /// </summary>
        protected override void UpdateData()
        {
            if (cloneMaxCleaner == null)
            {
                return;
            }
            cloneMaxCleaner.WaterSafetyTimeMinutes = WaterSafetyTimeMinutes.SetValue(NmWaterSafetyTimeMinutes);
            cloneMaxCleaner.SodaSafetyTimeMinutes = SodaSafetyTimeMinutes.SetValue(NmSodaSafetyTimeMinutes);
            cloneMaxCleaner.LyeSafetyTimeMinutes = LyeSafetyTimeMinutes.SetValue(NmLyeSafetyTimeMinutes);
            cloneMaxCleaner.Co2SurgeSafetyTimeMinutes = Co2SurgeSafetyTimeMinutes.SetValue(NmCo2SurgeSafetyTimeMinutes);
            cloneMaxCleaner.Co2SurgeValveActiveTimeSeconds10 = Co2SurgeValveActiveTimeSeconds10.SetValue(NmCo2SurgeValveActiveTimeSeconds10);
            cloneMaxCleaner.Co2SurgeValvePauseIntervalSeconds10 = Co2SurgeValvePauseIntervalSeconds10.SetValue(NmCo2SurgeValvePauseIntervalSeconds10);
            cloneMaxCleaner.RinseActiveTimeSeconds = RinseActiveTimeSeconds.SetValue(NmRinseActiveTimeSeconds);
            cloneMaxCleaner.RinseImpulses = RinseImpulses.SetValue(NmRinseImpulses);
            cloneMaxCleaner.RinsePauseIntervalMinutes = RinsePauseIntervalMinutes.SetValue(NmRinsePauseIntervalMinutes);
            // With a flow counter the text is read as liters and converted to impulses. Text that
            // does not parse falls back to the current impulse count converted to liters, so the
            // value round-trips through liters instead of becoming 0.
            cloneMaxCleaner.FillContainerImpulses = fillFlowCounter == null
                ? FillContainerImpulses.SetValue(NmFillContainer)
                : FillContainerImpulses.SetValue(fillFlowCounter.LitersToImpulses(Util.ToDoubleOrDefault(NmFillContainer, fillFlowCounter.ImpulsesToLiters(cloneMaxCleaner.FillContainerImpulses))));

            // An empty dropdown selection keeps the value already in the working copy.
            cloneMaxCleaner.Co2SurgeCleaningFunction = Co2SurgeCleaningFunction.SetValue(DrpCo2SurgeCleaningFunction?.Id ?? cloneMaxCleaner.Co2SurgeCleaningFunction);
            cloneMaxCleaner.LyeCleaningFunction = LyeCleaningFunction.SetValue(DrpLyeCleaningFunction?.Id ?? cloneMaxCleaner.LyeCleaningFunction);
        }

        /// <summary>
        /// UpdateData runs first so the comparison sees the current form values; as a side effect
        /// the working copy is updated. The record is fetched from the reservoir again and compared
        /// with Equals.
        /// </summary>
        public override bool DataChanged()
        {
            if (FormConnector == null || cloneMaxCleaner == null)
            {
                return false;
            }

            UpdateData();
            return !cloneMaxCleaner.Equals(maxCleanerCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
        }

        /// <summary>
        /// With no record loaded, validation reports success.
        /// </summary>
        protected override bool DataValid()
        {
            if (cloneMaxCleaner == null)
            {
                return true;
            }

            return DataValid(cloneMaxCleaner, false, true);
        }

        /// <summary>
        /// UpdateData must run before validation so the checks see what the user entered. A failed
        /// Alter triggers ResetData, and success closes the popup with the saved copy.
        /// </summary>
        public override bool SaveData()
        {
            UpdateData();
            if (cloneMaxCleaner == null || !DataValid())
            {
                return false;
            }

            bool dataOk = maxCleanerCtl.Alter(cloneMaxCleaner, cloneMaxCleaner.DBKey);
            if (dataOk)
            {
                PopupBeenden(cloneMaxCleaner);
            }
            else
            {
                ResetData();
            }

            return dataOk;
        }
    }
}
