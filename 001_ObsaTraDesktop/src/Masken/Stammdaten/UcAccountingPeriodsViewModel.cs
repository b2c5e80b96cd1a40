/*
 * Edits three settle times in minutes (pool, valve, article) on the global settings record.
 * LoadData fetches the record twice: one copy is cloned and edited, the other is kept as the
 * baseline. Values pass from the clone into RangeValue holders, then into the text properties
 * bound to the view. Each text change rebuilds all three unit labels. UpdateData writes the texts
 * back into the clone, and DataChanged and SaveData call it first so they see the current input.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using Range = ObsaTra.Model.Range;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcAccountingPeriodsViewModel : MaskeViewModel
    {
        private readonly GlobalSettingsCtl globalSettingsCtl;
        /// <summary>
        /// Edited copy; null until LoadData runs.
        /// </summary>
        private GlobalSettings? cloneGlobalSettings;
        /// <summary>
        /// Baseline record for change detection; this class never writes to it.
        /// </summary>
        private GlobalSettings? SmartProductCompare;

        [ObservableProperty]
        string _nmPoolSettleMinutes = null!;
        [ObservableProperty]
        string _nmValveSettleMinutes = null!;
        [ObservableProperty]
        string _nmArticleSettleMinutes = null!;


        public string LblPoolSettleMinutes { get { return Ausgabetexte.PoolSettleTime; } }
        public string LblValveSettleMinutes { get { return Ausgabetexte.ValveSettleTime; } }

        public string LblArticleSettleMinutes { get { return Ausgabetexte.ArticleSettleTime; } }

        /// <summary>
        /// Each RangeValue is built from the system parameter range under its key and holds the
        /// current value that GetLblText and SetValue work with.
        /// </summary>
        private readonly RangeValue ArticleSettleMinutes = new(SysParams.GetRange<Range>("ArticleSettleMinutes"));
        private readonly RangeValue ValveSettleMinutes = new(SysParams.GetRange<Range>("ValveSettleMinutes"));
        private readonly RangeValue PoolSettleMinutes = new(SysParams.GetRange<Range>("PoolSettleMinutes"));

        [ObservableProperty]
        string _lblPoolSettleMinutesMe = null!;

        [ObservableProperty]
        string _lblValveSettleMinutesMe = null!;

        [ObservableProperty]
        string _lblArticleSettleMinutesMe = null!;

        public UcAccountingPeriodsViewModel()
        {
            globalSettingsCtl = GetDataLoader().GetGlobalSettingsCtl();
            // These predicates dereference both records with !, so they must not be evaluated
            // before LoadData has set them.
            FeldVerfolgen("lblArticleSettleMinutes", "nmArticleSettleMinutes", () => cloneGlobalSettings!.ArticleSettleMinutes != SmartProductCompare!.ArticleSettleMinutes);
            FeldVerfolgen("lblPoolSettleMinutes", "nmPoolSettleMinutes", () => cloneGlobalSettings!.PoolSettleMinutes != SmartProductCompare!.PoolSettleMinutes);
            FeldVerfolgen("lblValveSettleMinutes", "nmValveSettleMinutes", () => cloneGlobalSettings!.ValveSettleMinutes != SmartProductCompare!.ValveSettleMinutes);
        }

        /// <summary>
        /// Daten laden
        /// </summary>
        /// <returns></returns>
        protected override SmartProduct LoadData()
        {
            // The clone is the instance UpdateData edits; the separate fetch on the next line is
            // the baseline that DataChanged and the field predicates compare it against.
            cloneGlobalSettings = GlobalSettings.Clone(globalSettingsCtl.GetReservoir().GetSmartProduct(FormConnector!.DBKey, true));
            SmartProductCompare = globalSettingsCtl.GetReservoir().GetSmartProduct(FormConnector!.DBKey, true);
            PoolSettleMinutes.Value = cloneGlobalSettings.PoolSettleMinutes;
            ValveSettleMinutes.Value = cloneGlobalSettings.ValveSettleMinutes;
            ArticleSettleMinutes.Value = cloneGlobalSettings.ArticleSettleMinutes;
            return cloneGlobalSettings;
        }


        /// <summary>
        /// Daten anzeigen
        /// </summary>
        protected override void DisplayData()
        {
            NmPoolSettleMinutes = PoolSettleMinutes.Value.ToString();
            NmValveSettleMinutes = ValveSettleMinutes.Value.ToString();
            NmArticleSettleMinutes = ArticleSettleMinutes.Value.ToString();
            // Called explicitly because the property setters raise no change callback when the new
            // text equals the old one, so the labels would otherwise stay stale.
            SetLblMinutes();
        }

        /// <summary>
        /// A change to any one field rebuilds all three labels.
        /// </summary>
        partial void OnNmPoolSettleMinutesChanged(string value)
        {
            SetLblMinutes();
        }

        partial void OnNmValveSettleMinutesChanged(string value)
        {
            SetLblMinutes();
        }

        partial void OnNmArticleSettleMinutesChanged(string value)
        {
            SetLblMinutes();
        }

        private void SetLblMinutes()
        {
            LblPoolSettleMinutesMe = GetLblText(PoolSettleMinutes, NmPoolSettleMinutes);
            LblValveSettleMinutesMe = GetLblText(ValveSettleMinutes, NmValveSettleMinutes);
            LblArticleSettleMinutesMe = GetLblText(ArticleSettleMinutes, NmArticleSettleMinutes);
        }

        private static string GetLblText(RangeValue range, string input)
        {
            // Input that parses to 0, or falls back to the default 0 (for example "" or "0"),
            // gives the Immediately text; "15" gives the range text with the minutes unit.
            if (Util.ToIntOrDefault(input, 0) != 0)
            {
                return FormUtils.GetNumericRangeText(range, Ausgabetexte.Minutes);
            }
            return Ausgabetexte.Immediately;
        }

        /// <summary>
        /// Daten übernehmen
        /// </summary>
        protected override void UpdateData()
        {
            // Nothing to write into before LoadData has run.
            if (cloneGlobalSettings == null) return;
            // SetValue takes the raw text, and its return value replaces the clone's field.
            cloneGlobalSettings.PoolSettleMinutes = PoolSettleMinutes.SetValue(NmPoolSettleMinutes);
            cloneGlobalSettings.ValveSettleMinutes = ValveSettleMinutes.SetValue(NmValveSettleMinutes);
            cloneGlobalSettings.ArticleSettleMinutes = ArticleSettleMinutes.SetValue(NmArticleSettleMinutes);
        }

        //true wenn die Daten geändert wurden
        public override bool DataChanged()
        {
            if (FormConnector?.DBKey == null || cloneGlobalSettings == null) return false;
            // This copies the current input into the clone, so the check changes the clone as a
            // side effect.
            UpdateData();
            // Any difference from the baseline counts as a change.
            return cloneGlobalSettings.Equals(SmartProductCompare) == false;
        }

        //true wenn die Daten valid sind
        protected override bool DataValid()
        {
            // A null clone counts as invalid; otherwise the base check runs with both flags false.
            return cloneGlobalSettings != null && DataValid(cloneGlobalSettings, false, false);
        }

        /// <summary>
        /// Daten speichern
        /// </summary>
        /// <returns></returns>
        public override bool SaveData()
        {
            UpdateData();
            if (!DataValid())
            {
                return false;
            }
            // The clone is non-null here, because DataValid returns false when it is null.
            bool retValue = globalSettingsCtl.Update(cloneGlobalSettings!, cloneGlobalSettings!.DBKey);
            // Reset runs whether or not the update succeeded; the update's result is still
            // returned.
            ResetData();
            return retValue;
        }
    }
}
