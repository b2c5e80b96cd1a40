/*
 * Edits one stored billing setting. LoadData reads it twice: one copy is cloned for editing and
 * the other is kept as a baseline. DisplayData copies the working copy into the bindable
 * properties, selector lists and shift-time grid. UpdateData writes the UI state back into the
 * working copy, and DataChanged compares that copy against the baseline. SaveData persists through
 * the billing setting controller. Several fields are shown or written only from a given major
 * version onward, so DisplayData and UpdateData must keep the same version gates.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcBillingSettingsViewModel : MaskeViewModel
    {
        /// <summary>
        /// Obtained once in the constructor; used for both reservoir reads in LoadData and for the
        /// Update call in SaveData.
        /// </summary>
        private readonly BillingSettingCtl billingSettingCtl;
        /// <summary>
        /// Working copy that UpdateData writes into; it stays null until LoadData runs, and the
        /// null checks in UpdateData, DataChanged and DataValid cover that case.
        /// </summary>
        private BillingSetting? cloneBillingSetting;
        /// <summary>
        /// Baseline read separately from the reservoir and never written here; DataChanged and
        /// every tracking predicate compare the working copy against it.
        /// </summary>
        private BillingSetting? SmartProductCompare;
        /// <summary>
        /// True only while DisplayData runs, so that OnChkShiftTransitionMinutesChanged leaves the
        /// values just loaded alone.
        /// </summary>
        private bool _anzeigen = false;

        /// <summary>
        /// Evaluated on every access, so each version check calls the data loader factory again.
        /// </summary>
        private static int Major => DataLoaderFactory.Instance.GetMajorVersion();

        /// <summary>
        /// Shown only for majors 49 and 50; with major 51 this group is hidden while
        /// ShiftTransitionVisible stays true.
        /// </summary>
        public bool AutomaticBillingGroupVisible => Major >= 49 && Major <= 50;
        public bool ShiftTransitionVisible => Major >= 49;
        public string LblAutoBilling => Ausgabetexte.AutoBilling;
        public string LblUserStartDisabled => Ausgabetexte.AllowedForUsers;
        public string LblListCredits => Ausgabetexte.Credits;
        public string LblListPools => Ausgabetexte.TapPoolsSeparate;
        public string LblPoolsDetailed => Ausgabetexte.TapPoolsDetailed;
        public string LblListModeUnauthDrawings => Ausgabetexte.UnauthorizedDrawing;
        public string LblListModeUnauthTapActivities => Ausgabetexte.UnauthorizedTapActivity;
        public string LblListModeUnusedCredits => Ausgabetexte.UnusedCredits;
        public string LblListErrors => Ausgabetexte.Error;
        public string LblListLogEvents => Ausgabetexte.LogEvents;
        public string LblListFlowCounterValues => Ausgabetexte.FlowCounterValues;
        public string LblItemized => Ausgabetexte.Itemized;
        public string LblExportFile => Ausgabetexte.ExportdatePerMailSenden;
        public string LblEmailSettings => Ausgabetexte.EmailVersand;
        public string LblSummarizedUserView => Ausgabetexte.SummarizeUser;
        public string LblShiftReport => Ausgabetexte.ShiftReport;
        public string LblShiftDayTimes => Ausgabetexte.ShiftTimes;
        public string LblAutomaticBillingGroup => Ausgabetexte.AutomaticBillingGroup;
        public string LblShiftTransitionMinutes => Ausgabetexte.ShiftTransitionMinutes;
        public string LblShiftTransitionMinutesNotActive => Ausgabetexte.ShiftTransitionMinutesNotActive;
        public string HdrTime => Ausgabetexte.Time + " (hh:mm)";
        public string TxtDelete => Ausgabetexte.Delete;

        /// <summary>
        /// Joins the non-empty times in grid order, for example "06:00, 14:00, 22:00"; the trailing
        /// input row adds nothing. This is a computed property, so each place that changes the grid
        /// raises its change notification by hand.
        /// </summary>
        public string ShiftDayTimesText =>
            string.Join(", ", ShiftDayTimes.Where(z => !string.IsNullOrEmpty(z.Zeit)).Select(z => z.Zeit));


        /// <summary>
        /// Built from the system parameter range of the same name; UpdateData turns the text field
        /// into the stored number through SetValue.
        /// </summary>
        private readonly RangeValue AutomaticBillingGroup = new(SysParams.GetRange<ObsaTra.Model.Range>("AutomaticBillingGroup"));
        private readonly RangeValue ShiftTransitionMinutes = new(SysParams.GetRange<ObsaTra.Model.Range>("ShiftTransitionMinutes"));
        /// <summary>
        /// Refilled from a Selector on every DisplayData call, so they always match the current
        /// enum options.
        /// </summary>
        public ObservableCollection<SelectorItem> ListCreditsItems { get; } = [];
        public ObservableCollection<SelectorItem> UnauthDrawingsItems { get; } = [];
        public ObservableCollection<SelectorItem> UnauthTapActivitiesItems { get; } = [];
        public ObservableCollection<SelectorItem> UnusedCreditsItems { get; } = [];
        public ObservableCollection<SelectorItem> EmailSettingsItems { get; } = [];

        public ObservableCollection<SelectorItem> SummarizedUserViewItems { get; } = [];

        /// <summary>
        /// One row per stored shift time, plus one trailing empty row used for input.
        /// </summary>
        public ObservableCollection<SchichtZeit> ShiftDayTimes { get; } = [];


        /// <summary>
        /// The CommunityToolkit generator turns each of these fields into a public property with
        /// change notification, named without the underscore and capitalised, together with a
        /// partial On…Changed hook.
        /// </summary>
        [ObservableProperty] private bool _chkAutoBilling;
        /// <summary>
        /// Holds the inverse of the stored UserStartDisabled flag: checked means users may start.
        /// </summary>
        [ObservableProperty] private bool _chkUserStartDisabled;
        [ObservableProperty] private SelectorItem _drpListCredits;

        [ObservableProperty] private bool _chkListPools;
        [ObservableProperty] private bool _chkPoolsDetailed;
        [ObservableProperty] private SelectorItem _drpListModeUnauthDrawings;
        [ObservableProperty] private SelectorItem _drpListModeUnauthTapActivities;
        [ObservableProperty] private SelectorItem _drpListModeUnusedCredits;

        [ObservableProperty] private bool _chkListErrors;
        [ObservableProperty] private bool _chkListLogEvents;
        [ObservableProperty] private bool _chkListFlowCounterValues;

        [ObservableProperty] private bool _chkExportFile;
        [ObservableProperty] private SelectorItem _drpEmailSettings;

        [ObservableProperty] private SelectorItem _drpSummarizedUserView;

        [ObservableProperty] private bool _chkShiftReport;

        /// <summary>
        /// Kept as text for the input field; it is parsed through the matching RangeValue only in
        /// UpdateData.
        /// </summary>
        [ObservableProperty] private string _nmAutomaticBillingGroup;
        [ObservableProperty] private string _nmShiftTransitionMinutes;
        /// <summary>
        /// When unchecked, UpdateData stores 0 minutes whatever the text field holds.
        /// </summary>
        [ObservableProperty] private bool _chkShiftTransitionMinutes;


        public UcBillingSettingsViewModel()
        {
            billingSettingCtl = GetDataLoader().GetBillingSettingCtl();
            // Each call pairs a label and a control with a predicate that reports a difference
            // between working copy and baseline. The predicates dereference both copies without a
            // null check, so they assume LoadData has already run.
            FeldVerfolgen("lblAutoBilling", "chkAutoBilling", () => !Equals(cloneBillingSetting!.AutoBilling, SmartProductCompare!.AutoBilling));
            FeldVerfolgen("lblUserStartDisabled", "chkUserStartDisabled", () => !Equals(cloneBillingSetting!.UserStartDisabled, SmartProductCompare!.UserStartDisabled));
            FeldVerfolgen("lblExportFile", "chkExportFile", () => !Equals(cloneBillingSetting!.ExportFile, SmartProductCompare!.ExportFile));
            FeldVerfolgen("lblListPools", "chkListPools", () => !Equals(cloneBillingSetting!.ListPools, SmartProductCompare!.ListPools));
            FeldVerfolgen("lblListErrors", "chkListErrors", () => !Equals(cloneBillingSetting!.ListErrors, SmartProductCompare!.ListErrors));
            FeldVerfolgen("lblListLogEvents", "chkListLogEvents", () => !Equals(cloneBillingSetting!.ListLogEvents, SmartProductCompare!.ListLogEvents));
            FeldVerfolgen("lblListFlowCounterValues", "chkListFlowCounterValues", () => !Equals(cloneBillingSetting!.ListFlowCounterValues, SmartProductCompare!.ListFlowCounterValues));
            FeldVerfolgen("lblPoolsDetailed", "chkPoolsDetailed", () => !Equals(cloneBillingSetting!.PoolsDetailed, SmartProductCompare!.PoolsDetailed));
            FeldVerfolgen("lblListCredits", "drpListCredits", () => !Equals(cloneBillingSetting!.ListCredits, SmartProductCompare!.ListCredits));
            FeldVerfolgen("lblListModeUnauthDrawings", "drpListModeUnauthDrawings", () => !Equals(cloneBillingSetting!.ListModeUnauthDrawings, SmartProductCompare!.ListModeUnauthDrawings));
            FeldVerfolgen("lblListModeUnauthTapActivities", "drpListModeUnauthTapActivities", () => !Equals(cloneBillingSetting!.ListModeUnauthTapActivities, SmartProductCompare!.ListModeUnauthTapActivities));
            FeldVerfolgen("lblListModeUnusedCredits", "drpListModeUnusedCredits", () => !Equals(cloneBillingSetting!.ListModeUnusedCredits, SmartProductCompare!.ListModeUnusedCredits));
            FeldVerfolgen("lblEmailSettings", "drpEmailSettings", () => !Equals(cloneBillingSetting!.EmailSettings, SmartProductCompare!.EmailSettings));
            FeldVerfolgen("lblSummarizedUserView", "drpSummarizedUserView", () => !Equals(cloneBillingSetting!.SummarizedUserView, SmartProductCompare!.SummarizedUserView));
            FeldVerfolgen("lblShiftReport", "chkShiftReport", () => !Equals(cloneBillingSetting!.ShiftReport, SmartProductCompare!.ShiftReport));
            FeldVerfolgen("lblShiftDayTimes", "dgvShiftDayTimes", () => !Equals(cloneBillingSetting!.ShiftDayTimes, SmartProductCompare!.ShiftDayTimes));
            FeldVerfolgen("lblShiftTransitionMinutes", "nmShiftTransitionMinutes", () => !Equals(cloneBillingSetting!.ShiftTransitionMinutes, SmartProductCompare!.ShiftTransitionMinutes));
            FeldVerfolgen("lblAutomaticBillingGroup", "nmAutomaticBillingGroup", () => !Equals(cloneBillingSetting!.AutomaticBillingGroup, SmartProductCompare!.AutomaticBillingGroup));
            // Sets the range value that OnChkShiftTransitionMinutesChanged tests before it fills
            // in a default.
            ShiftTransitionMinutes.Value = 3;
        }


        /// <summary>
        /// Two separate reservoir reads: only the editing copy passes through BillingSetting.Clone,
        /// and the baseline is kept as returned. The method returns null instead of a product.
        /// </summary>
        protected override SmartProduct? LoadData()
        {
            cloneBillingSetting = BillingSetting.Clone(billingSettingCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
            SmartProductCompare = billingSettingCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);
            return null;
        }


        /// <summary>
        /// Clears the target before copying the selector's items in order, so repeated DisplayData
        /// calls do not add duplicates.
        /// </summary>
        private static void Fuelle(ObservableCollection<SelectorItem> ziel, Selector selector)
        {
            ziel.Clear();
            foreach (var c in selector.GetSelectors())
            {
                ziel.Add(c);
            }
        }


        protected override void DisplayData()
        {
            _anzeigen = true;
            ChkAutoBilling = cloneBillingSetting!.AutoBilling;
            // Inverted on purpose to match the checkbox meaning; UpdateData inverts it back.
            ChkUserStartDisabled = !cloneBillingSetting.UserStartDisabled;

            Fuelle(ListCreditsItems, new Selector(typeof(ListCreditsEnum)));
            // If the stored id has no matching item, the selection is null. The ! only silences
            // the compiler, and UpdateData then keeps the stored value through its ?? fallback.
            DrpListCredits = ListCreditsItems.FirstOrDefault(x => x.Id == (int)cloneBillingSetting.ListCredits)!;
            ChkListPools = cloneBillingSetting.ListPools;
            ChkPoolsDetailed = cloneBillingSetting.PoolsDetailed;
            // Below major 49 these three properties keep whatever they held before; UpdateData
            // skips them under the same condition.
            if (Major >= 49)
            {
                NmAutomaticBillingGroup = cloneBillingSetting.AutomaticBillingGroup.ToString();
                NmShiftTransitionMinutes = cloneBillingSetting.ShiftTransitionMinutes.ToString();
                // The checkbox is derived from the stored minutes; because _anzeigen is set, the
                // change hook does not react to this assignment.
                ChkShiftTransitionMinutes = MuxBillingSetting.IsShiftTransitionActive(cloneBillingSetting.ShiftTransitionMinutes);
            }
            Fuelle(UnauthDrawingsItems, new Selector(typeof(UnauthDrawingsEnum)));
            DrpListModeUnauthDrawings = UnauthDrawingsItems.FirstOrDefault(x => x.Id == (int)cloneBillingSetting.ListModeUnauthDrawings)!;

            Fuelle(UnauthTapActivitiesItems, new Selector(typeof(UnauthDrawingsEnum)));
            // Compared without an enum cast, and UpdateData also assigns it without one, so the
            // stored property holds a plain id.
            DrpListModeUnauthTapActivities = UnauthTapActivitiesItems.FirstOrDefault(x => x.Id == cloneBillingSetting.ListModeUnauthTapActivities)!;

            Fuelle(UnusedCreditsItems, new Selector(typeof(UnauthDrawingsEnum)));
            DrpListModeUnusedCredits = UnusedCreditsItems.FirstOrDefault(x => x.Id == cloneBillingSetting.ListModeUnusedCredits)!;

            ChkListErrors = cloneBillingSetting.ListErrors;
            ChkListLogEvents = cloneBillingSetting.ListLogEvents;
            ChkListFlowCounterValues = cloneBillingSetting.ListFlowCounterValues;

            ChkExportFile = cloneBillingSetting.ExportFile;
            Fuelle(EmailSettingsItems, new Selector(typeof(EmailSettingsEnum)));
            DrpEmailSettings = EmailSettingsItems.FirstOrDefault(x => x.Id == (int)cloneBillingSetting.EmailSettings)!;

            // Built separately so that one option can be removed before the list is filled.
            var selector = new Selector(typeof(SummarizedUserViewEnum));
            if (Major >= 50)
            {
                // From major version 50 the IN_GROUP option is no longer offered.
                // A stored value of that kind then finds no item and is kept unchanged on save.
                selector.Remove(selector.GetSelectorItem((int)SummarizedUserViewEnum.IN_GROUP));
            }
            Fuelle(SummarizedUserViewItems, selector);
            DrpSummarizedUserView = SummarizedUserViewItems.FirstOrDefault(x => x.Id == (int)cloneBillingSetting.SummarizedUserView)!;

            ChkShiftReport = cloneBillingSetting.ShiftReport;
            ShiftDayTimes.Clear();
            // Each stored second count becomes the text of one row, in the order
            // GetShiftDayTimeSeconds returns them.
            foreach (var i in cloneBillingSetting.GetShiftDayTimeSeconds())
            {
                ShiftDayTimes.Add(new SchichtZeit(this, Util.SecondsToTimeStamp(i)));
            }

            // The grid always ends with one empty row that serves as the input row. ZeileGeaendert
            // appends a new one once this row gets a time, and UpdateData skips empty rows.
            ShiftDayTimes.Add(new SchichtZeit(this, null));
            OnPropertyChanged(nameof(ShiftDayTimesText));

            // Cleared at the end so that later user edits reach OnChkShiftTransitionMinutesChanged
            // again.
            _anzeigen = false;
        }


        /// <summary>
        /// Appends a new empty input row only when the changed row is, by reference, the current
        /// last row and now holds a time. Editing an earlier row therefore never grows the grid,
        /// and typing 22:00 into the input row adds exactly one new empty row. The summary text and
        /// the change check are refreshed in every case.
        /// </summary>
        internal void ZeileGeaendert(SchichtZeit z)
        {
            if (ShiftDayTimes.Count > 0 &&
                ShiftDayTimes[^1] is SchichtZeit letzteZeile &&
                ReferenceEquals(letzteZeile, z) &&
                !string.IsNullOrEmpty(z.Zeit))
            {
                ShiftDayTimes.Add(new SchichtZeit(this, null));
            }
            OnPropertyChanged(nameof(ShiftDayTimesText));
            DataChangedPruefen();
        }


        public async Task SchichtzeitLoeschenAsync(int zeile)
        {
            // Out-of-range indexes and the input row are ignored, so the trailing empty row can
            // never be deleted.
            if (zeile < 0 || zeile >= ShiftDayTimes.Count || ShiftDayTimes[zeile].IstNeuzeile) return;

            // The question text is made by replacing the {0} placeholder with the shift-times
            // label; any answer other than Yes leaves the grid unchanged.
            var r = await Dialog.ZeigeAsync(
                Ausgabetexte.ReallyDeleteItem.Replace("{0}", Ausgabetexte.ShiftTimes),
                Ausgabetexte.Question, DialogKnoepfe.JaNein);

            if (r == DialogErgebnis.Ja)
            {
                ShiftDayTimes.RemoveAt(zeile);
                OnPropertyChanged(nameof(ShiftDayTimesText));
                DataChangedPruefen();
            }
        }


        /// <summary>
        /// Writes the text straight into the row at that index; zeile must already be a valid row
        /// index.
        /// </summary>
        public void SchichtzeitSetzen(int zeile, string? text)
        {
            ShiftDayTimes[zeile].Zeit = text;
        }


        /// <summary>
        /// Copies the whole UI state into the working copy. Both DataChanged and SaveData call it
        /// first, so even a change check overwrites the copy with the current input.
        /// </summary>
        protected override void UpdateData()
        {
            if (cloneBillingSetting == null) return;
            if (Major >= 49)
            {
                // Gated like DisplayData, so versions below 49 keep the loaded value.
                cloneBillingSetting.AutomaticBillingGroup = AutomaticBillingGroup.SetValue(NmAutomaticBillingGroup);
            }

            cloneBillingSetting.AutoBilling = ChkAutoBilling;
            cloneBillingSetting.UserStartDisabled = !ChkUserStartDisabled;

            // A null selection, for example a stored id without a matching item, keeps the current
            // value instead of writing 0. The other dropdowns below follow the same pattern.
            cloneBillingSetting.ListCredits = (ListCreditsEnum)(DrpListCredits?.Id ?? (int)cloneBillingSetting.ListCredits);
            cloneBillingSetting.ListPools = ChkListPools;
            cloneBillingSetting.PoolsDetailed = ChkPoolsDetailed;

            cloneBillingSetting.ListModeUnauthDrawings = (UnauthDrawingsEnum)(DrpListModeUnauthDrawings?.Id ?? (int)cloneBillingSetting.ListModeUnauthDrawings);
            cloneBillingSetting.ListModeUnauthTapActivities = DrpListModeUnauthTapActivities?.Id ?? cloneBillingSetting.ListModeUnauthTapActivities;
            cloneBillingSetting.ListModeUnusedCredits = DrpListModeUnusedCredits?.Id ?? cloneBillingSetting.ListModeUnusedCredits;

            cloneBillingSetting.ListErrors = ChkListErrors;
            cloneBillingSetting.ListLogEvents = ChkListLogEvents;
            cloneBillingSetting.ListFlowCounterValues = ChkListFlowCounterValues;

            cloneBillingSetting.ExportFile = ChkExportFile;
            cloneBillingSetting.EmailSettings = (EmailSettingsEnum)(DrpEmailSettings?.Id ?? (int)cloneBillingSetting.EmailSettings);

            cloneBillingSetting.SummarizedUserView = (SummarizedUserViewEnum)(DrpSummarizedUserView?.Id ?? (int)cloneBillingSetting.SummarizedUserView);

            cloneBillingSetting.ShiftReport = ChkShiftReport;
            // Collects the seconds for every non-empty row.
            var list = new List<int>();
            foreach (var i in ShiftDayTimes)
            {
                // Empty times, including the trailing input row, are skipped, so entries after a
                // cleared row are still saved.
                if (string.IsNullOrEmpty(i.Zeit)) continue;
                // Times are converted back to seconds in row order.
                list.Add(Util.TimeStampToSeconds(i.Zeit!));
            }
            // The collected list replaces the stored shift times as a whole; deleted rows simply
            // no longer appear in it.
            cloneBillingSetting.SetShiftDayTimes(list);
            if (Major >= 49)
            {
                // Unchecked stores 0. Checked converts the text through the range value, for
                // example "5" when the checkbox is ticked.
                cloneBillingSetting.ShiftTransitionMinutes = ChkShiftTransitionMinutes ? ShiftTransitionMinutes.SetValue(NmShiftTransitionMinutes) : 0;
            }
        }


        /// <summary>
        /// Returns false before LoadData; otherwise it refreshes the working copy from the UI and
        /// compares it with the baseline by value.
        /// </summary>
        public override bool DataChanged()
        {
            if (cloneBillingSetting == null) return false;
            UpdateData();
            return !cloneBillingSetting.Equals(SmartProductCompare);
        }

        /// <summary>
        /// Counts as valid while nothing is loaded; otherwise the base check runs on the working
        /// copy with both flags false.
        /// </summary>
        protected override bool DataValid()
            => cloneBillingSetting == null || DataValid(cloneBillingSetting, false, false);

        /// <summary>
        /// The order is update, validate, persist, reset. Invalid data returns false before
        /// anything is written, and ResetData runs whatever Update returns, whose result is then
        /// passed back.
        /// </summary>
        public override bool SaveData()
        {
            UpdateData();
            if (!DataValid()) return false;
            var r = billingSettingCtl.Update(cloneBillingSetting!, cloneBillingSetting!.DBKey);
            ResetData();
            return r;
        }

        /// <summary>
        /// Generated hook for the shift-transition checkbox, ignored while DisplayData runs. When
        /// the user ticks it and the range value is not considered active, the text field is set to
        /// "3".
        /// </summary>
        partial void OnChkShiftTransitionMinutesChanged(bool value)
        {
            if (!_anzeigen)
            {
                if (value && !MuxBillingSetting.IsShiftTransitionActive(ShiftTransitionMinutes.Value)) NmShiftTransitionMinutes = "3";
            }
        }
    }
}
