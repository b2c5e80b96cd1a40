/*
 * A settings form's view model that edits five minute values of one global settings record.
 * LoadData fetches the record and clones it twice, giving a working copy and a baseline, and
 * copies the minutes into RangeValue holders. DisplayData turns those holders into the bound text
 * and info labels. Each text edit rebuilds the labels, UpdateData writes the text back into the
 * working copy, and DataChanged and SaveData both call UpdateData before comparing or storing. The
 * constructor registers each label and input pair with FeldVerfolgen, together with a predicate
 * comparing the working copy to the baseline.
 */
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using System;
using Range = ObsaTra.Model.Range;
namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcGlobalSettingsCreditViewModel : MaskeViewModel
    {
        /// <summary>
        /// Set once in the constructor; used both to fetch the record in LoadData and to store it
        /// in SaveData.
        /// </summary>
        private readonly GlobalSettingsCtl globalSettingsCtl;
        /// <summary>
        /// Working copy that UpdateData overwrites from the text boxes; null until LoadData runs,
        /// so UpdateData, DataChanged and DataValid guard against null.
        /// </summary>
        private GlobalSettings? cloneGlobalSettings;
        /// <summary>
        /// Baseline clone that is never written after loading; DataChanged and the tracking
        /// predicates compare the working copy against it.
        /// </summary>
        private GlobalSettings? SmartProductCompare;
        // TextBoxen
        [ObservableProperty]
        private string _nmCreditDeleteMinutes;
        [ObservableProperty]
        private string _nmHeelDeleteMinutes;
        [ObservableProperty]
        private string _nmLowerDeleteMinutes;
        [ObservableProperty]
        private string _nmPoolDebitConversionMinutes;
        [ObservableProperty]
        private string _nmMinusCreditDeleteMinutes;
        // CheckBox
        [ObservableProperty]
        private bool _chkMinusCreditDeleteMinutes = false;
        // Label
        [ObservableProperty]
        private string _lblCreditDeleteMinutesInfo;
        [ObservableProperty]
        private string _lblHeelDeleteMinutesInfo;
        [ObservableProperty]
        private string _lblLowerDeleteMinutesInfo;
        [ObservableProperty]
        private string _lblPoolDebitConversionMinutesInfo;
        [ObservableProperty]
        private string _lblMinusCreditDeleteMinutesInfo;
        public string LblCreditDeleteMinutes
        {
            get { return CreditDeleteMinutes.Description; }
        }
        public string LblHeelDeleteMinutes
        {
            get { return HeelDeleteMinutes.Description; }
        }
        public string LblLowerDeleteMinutes
        {
            get { return LowerDeleteMinutes.Description; }
        }
        public string LblChkMinusCreditDeleteMinutes
        {
            get { return Ausgabetexte.MinusCreditDeleteChk; }
        }
        public string LblMinusCreditDeleteMinutes
        {
            get { return MinusCreditDeleteMinutes.Description; }
        }
        public string LblPoolDebitConversionMinutes
        {
            get { return PoolDebitConversionMinutes.Description; }
        }
        /// <summary>
        /// Unlike the other four holders, this one gets two extra arguments of -1, the same value
        /// UpdateData stores when the checkbox is cleared.
        /// </summary>
        private readonly RangeValue MinusCreditDeleteMinutes = new RangeValue(SysParams.GetRange<Range>("MinusCreditDeleteMinutes"),
                                                                              -1,
                                                                              -1);
        private readonly RangeValue PoolDebitConversionMinutes = new RangeValue(SysParams.GetRange<Range>("PoolDebitConversionMinutes"));
        private readonly RangeValue CreditDeleteMinutes = new RangeValue(SysParams.GetRange<Range>("CreditDeleteMinutes"));
        private readonly RangeValue HeelDeleteMinutes = new RangeValue(SysParams.GetRange<Range>("HeelDeleteMinutes"));
        private readonly RangeValue LowerDeleteMinutes = new RangeValue(SysParams.GetRange<Range>("LowerDeleteMinutes"));
        public UcGlobalSettingsCreditViewModel()
        {
            globalSettingsCtl = GetDataLoader().GetGlobalSettingsCtl();
            // The predicates dereference both copies with !, so they assume LoadData has already
            // run.
            FeldVerfolgen("lblCreditDeleteMinutes", "nmCreditDeleteMinutes",
                          () => cloneGlobalSettings!.CreditDeleteMinutes != SmartProductCompare!.CreditDeleteMinutes);
            FeldVerfolgen("lblHeelDeleteMinutes", "nmHeelDeleteMinutes",
                          () => cloneGlobalSettings!.HeelDeleteMinutes != SmartProductCompare!.HeelDeleteMinutes);
            FeldVerfolgen("lblLowerDeleteMinutes", "nmLowerDeleteMinutes",
                          () => cloneGlobalSettings!.LowerDeleteMinutes != SmartProductCompare!.LowerDeleteMinutes);
            // The checkbox and the numeric field below are tracked against the same property, so a
            // difference in that property applies to both pairs.
            FeldVerfolgen("lblChkMinusCreditDeleteMinutes", "chkMinusCreditDeleteMinutes",
                          () => cloneGlobalSettings!.MinusCreditDeleteMinutes != SmartProductCompare!.MinusCreditDeleteMinutes);
            FeldVerfolgen("lblMinusCreditDeleteMinutes", "nmMinusCreditDeleteMinutes",
                          () => cloneGlobalSettings!.MinusCreditDeleteMinutes != SmartProductCompare!.MinusCreditDeleteMinutes);
            FeldVerfolgen("lblPoolDebitConversionMinutes", "nmPoolDebitConversionMinutes",
                          () => cloneGlobalSettings!.PoolDebitConversionMinutes != SmartProductCompare!.PoolDebitConversionMinutes);
        }
        protected override SmartProduct LoadData()
        {
            // The record is fetched and cloned twice: edits go into the first clone, and the
            // second stays as the reference for change detection.
            cloneGlobalSettings = GlobalSettings.Clone(globalSettingsCtl.GetReservoir().GetSmartProduct(FormConnector!.DBKey!, true));
            SmartProductCompare = GlobalSettings.Clone(globalSettingsCtl.GetReservoir().GetSmartProduct(FormConnector!.DBKey!, true));
            PoolDebitConversionMinutes.Value = cloneGlobalSettings!.PoolDebitConversionMinutes;
            CreditDeleteMinutes.Value = cloneGlobalSettings!.CreditDeleteMinutes;
            HeelDeleteMinutes.Value = cloneGlobalSettings!.HeelDeleteMinutes;
            LowerDeleteMinutes.Value = cloneGlobalSettings!.LowerDeleteMinutes;
            MinusCreditDeleteMinutes.Value = cloneGlobalSettings!.MinusCreditDeleteMinutes;
            return cloneGlobalSettings;
        }
        protected override void DisplayData()
        {
            NmPoolDebitConversionMinutes = PoolDebitConversionMinutes.ToString();
            NmCreditDeleteMinutes = CreditDeleteMinutes.ToString();
            NmHeelDeleteMinutes = HeelDeleteMinutes.ToString();
            NmLowerDeleteMinutes = LowerDeleteMinutes.ToString();
            NmMinusCreditDeleteMinutes = MinusCreditDeleteMinutes.ToString();
            // The checkbox has no stored value of its own; it is derived from the loaded minutes,
            // and UpdateData maps an unchecked box back to -1.
            ChkMinusCreditDeleteMinutes = MuxMinusCreditDelete.IsGlobalActive(MinusCreditDeleteMinutes.Value);
            // The assignments above fire the change hooks only when a value actually differs, so
            // this explicit call makes sure the labels are built even if none changed.
            SetLblMinutes();
        }
        private void SetLblMinutes()
        {
            // Zero has a different meaning for the three delete fields depending on the major
            // version: at 64 or above it shows Immediately, and below that it shows NoDelete. The
            // two remaining fields always show Immediately for zero.
            var stringIfZero = DataLoaderFactory.Instance.GetMajorVersion() >= 64 ? Ausgabetexte.Immediately : Ausgabetexte.NoDelete;
            LblCreditDeleteMinutesInfo = GetLblText(CreditDeleteMinutes, NmCreditDeleteMinutes, stringIfZero);
            LblHeelDeleteMinutesInfo = GetLblText(HeelDeleteMinutes, NmHeelDeleteMinutes, stringIfZero);
            LblLowerDeleteMinutesInfo = GetLblText(LowerDeleteMinutes, NmLowerDeleteMinutes, stringIfZero);
            LblPoolDebitConversionMinutesInfo = GetLblText(PoolDebitConversionMinutes, NmPoolDebitConversionMinutes, Ausgabetexte.Immediately);
            LblMinusCreditDeleteMinutesInfo = GetLblText(MinusCreditDeleteMinutes, NmMinusCreditDeleteMinutes, Ausgabetexte.Immediately);
        }
        private static string GetLblText(RangeValue range, string inputValue, string stringIfZero)
        {
            // The typed text only picks the branch. For example, "0" yields stringIfZero, while
            // "15" yields the range description of the holder with the Minutes unit. That
            // description does not contain the typed number.
            return inputValue.ToIntOrDefault() == 0 ? stringIfZero : FormUtils.GetNumericRangeText(range, Ausgabetexte.Minutes);
        }
        protected override void UpdateData()
        {
            // Before LoadData there is no working copy, so text edits are not written anywhere.
            if (cloneGlobalSettings == null)
            {
                return;
            }
            cloneGlobalSettings.PoolDebitConversionMinutes = PoolDebitConversionMinutes.SetValue(NmPoolDebitConversionMinutes);
            cloneGlobalSettings.CreditDeleteMinutes = CreditDeleteMinutes.SetValue(NmCreditDeleteMinutes);
            cloneGlobalSettings.HeelDeleteMinutes = HeelDeleteMinutes.SetValue(NmHeelDeleteMinutes);
            cloneGlobalSettings.LowerDeleteMinutes = LowerDeleteMinutes.SetValue(NmLowerDeleteMinutes);
            // When the checkbox is cleared, any typed minutes are discarded and -1 is stored.
            cloneGlobalSettings.MinusCreditDeleteMinutes = ChkMinusCreditDeleteMinutes ?
                                MinusCreditDeleteMinutes.SetValue(NmMinusCreditDeleteMinutes) : -1;
        }
        public override bool DataChanged()
        {
            // With no key or no loaded record, this reports no change. Otherwise it calls
            // UpdateData, which overwrites the working copy with the current text as a side
            // effect, and then compares by Equals.
            if (FormConnector?.DBKey == null || cloneGlobalSettings == null)
            {
                return false;
            }
            UpdateData();
            return !cloneGlobalSettings.Equals(SmartProductCompare);
        }
        protected override bool DataValid()
        {
            // Fails if nothing has been loaded; otherwise it calls the base overload with both
            // flags false.
            return cloneGlobalSettings != null && DataValid(cloneGlobalSettings, false, false);
        }
        public override bool SaveData()
        {
            // Text is pushed into the working copy first so that validation sees the current
            // input. If validation fails, the method returns false without storing, and the
            // working copy keeps the edits.
            UpdateData();
            if (!DataValid())
            {
                return false;
            }
            var result = globalSettingsCtl.Update(cloneGlobalSettings!, cloneGlobalSettings!.DBKey);
            // Reset happens after every Update call, whether or not it succeeded, and the
            // controller's result is passed through unchanged.
            ResetData();
            return result;
        }
        /// <summary>
        /// Each of the five text hooks rebuilds all five info labels, because SetLblMinutes always
        /// sets them together.
        /// </summary>
        partial void OnNmCreditDeleteMinutesChanged(string value)
        {
            SetLblMinutes();
        }
        partial void OnNmHeelDeleteMinutesChanged(string value)
        {
            SetLblMinutes();
        }
        partial void OnNmLowerDeleteMinutesChanged(string value)
        {
            SetLblMinutes();
        }
        partial void OnNmPoolDebitConversionMinutesChanged(string value)
        {
            SetLblMinutes();
        }
        partial void OnNmMinusCreditDeleteMinutesChanged(string value)
        {
            SetLblMinutes();
        }
    }
}
