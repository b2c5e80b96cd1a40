/*
 * Lets a user edit the parameters of one keg switcher record in a form. The constructor gets the
 * data controller, builds the popup node and registers per-field change tracking. LoadData takes
 * two separate copies of the stored record: an editable clone and a baseline snapshot. DisplayData
 * moves the clone's values into the text properties through the RangeValue fields, and UpdateData
 * moves them back. DataChanged compares the clone with the snapshot, and SaveData hands the clone
 * to the controller's Alter. The pressure threshold has its own change handler, which can force
 * the value and the text to 0.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Validater;
using Range = ObsaTra.Model.Range;

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer
{
    /// <summary>
    /// Ansicht und Datenverarbeitung des Fassumschalters
    /// </summary>
    public partial class UcKegSwitchViewModel : MaskeViewModel
    {
        /// <summary>
        /// Taken from the data loader in the constructor. It is passed to the popup node, supplies
        /// the reservoir that LoadData reads from, and performs the Alter call in SaveData.
        /// </summary>
        private readonly KegSwitcherCtl kegSwitcherCtl; // Datenverarbeitung
        /// <summary>
        /// Editable copy of the stored record, null when the form key is empty or cloning yields
        /// null. Every data method here checks it for null first, so a null clone turns them into
        /// no-ops or false results.
        /// </summary>
        private KegSwitcher? cloneKegSwitcher = null;
        /// <summary>
        /// Baseline copy taken at load time. UpdateData never writes to it, so comparing it with
        /// the clone shows which fields the user has edited since the last LoadData.
        /// </summary>
        private KegSwitcher? trackerStart;

        #region Observable Properties

        /// <summary>
        /// Each annotated field gets a generated public Nm… property that raises change
        /// notifications. The values are kept as strings so the raw input text is held unchanged
        /// until UpdateData converts it through the matching RangeValue.
        /// </summary>
        [ObservableProperty]
        private string? nmFeedLines;
        [ObservableProperty]
        private string? nmMaxAllowedActiveKegs;
        [ObservableProperty]
        private string? nmPressureSensorSwitchingThreshold;
        [ObservableProperty]
        private string? nmPressureBuildUpMaxWaitTimeSeconds10;
        [ObservableProperty]
        private string? nmWaitAfterEmptySeconds10;
        [ObservableProperty]
        private string? nmMaxVentAttempts;
        [ObservableProperty]
        private string? nmMaxVentTimeSeconds10;
        [ObservableProperty]
        private string? nmVentAttemptPauseSeconds10;
        [ObservableProperty]
        private string? nmVentTimeReductionSecondsPerHour;
        [ObservableProperty]
        private string? nmAutomaticPostVents;
        [ObservableProperty]
        private string? nmPostVentTimeSeconds10;
        [ObservableProperty]
        private string? nmPostVentPauseSeconds10;
        [ObservableProperty]
        private string? nmWaterRinseDurationSeconds;
        [ObservableProperty]
        private string? nmWaterRinseWaitTimeSeconds;
        [ObservableProperty]
        private string? nmAdditionalValvesFunction;
        /// <summary>
        /// Unlike the other …Me labels, this one is stored and observable rather than computed. The
        /// threshold change handler switches it between the not-configured text and the numeric
        /// range text.
        /// </summary>
        [ObservableProperty]
        private string? lblPressureSensorSwitchingThresholdMe; // Sichtbarer Sondertext

        #endregion


        #region Labels/Rückgaben

        // Statische Feldeigenschaften
        private readonly RangeValue FeedLines = new(SysParams.GetRange<Range>(nameof(FeedLines)));
        /// <summary>
        /// Each RangeValue is built from a range looked up in SysParams by nameof of its own field.
        /// Renaming a field therefore changes the lookup key. The same instance is reused for
        /// display, conversion back, and the label texts below.
        /// </summary>
        private readonly RangeValue MaxAllowedActiveKegs = new(SysParams.GetRange<Range>(nameof(MaxAllowedActiveKegs)));
        private readonly RangeValue PressureSensorSwitchingThreshold = new(SysParams.GetRange<Range>(nameof(PressureSensorSwitchingThreshold)));
        private readonly RangeValue PressureBuildUpMaxWaitTimeSeconds10 = new(SysParams.GetRange<Range>(nameof(PressureBuildUpMaxWaitTimeSeconds10)));
        private readonly RangeValue WaitAfterEmptySeconds10 = new(SysParams.GetRange<Range>(nameof(WaitAfterEmptySeconds10)));
        private readonly RangeValue MaxVentAttempts = new(SysParams.GetRange<Range>(nameof(MaxVentAttempts)));
        private readonly RangeValue MaxVentTimeSeconds10 = new(SysParams.GetRange<Range>(nameof(MaxVentTimeSeconds10)));
        private readonly RangeValue VentAttemptPauseSeconds10 = new(SysParams.GetRange<Range>(nameof(VentAttemptPauseSeconds10)));
        private readonly RangeValue VentTimeReductionSecondsPerHour = new(SysParams.GetRange<Range>(nameof(VentTimeReductionSecondsPerHour)));
        private readonly RangeValue AutomaticPostVents = new(SysParams.GetRange<Range>(nameof(AutomaticPostVents)));
        private readonly RangeValue PostVentTimeSeconds10 = new(SysParams.GetRange<Range>(nameof(PostVentTimeSeconds10)));
        private readonly RangeValue PostVentPauseSeconds10 = new(SysParams.GetRange<Range>(nameof(PostVentPauseSeconds10)));
        private readonly RangeValue WaterRinseDurationSeconds = new(SysParams.GetRange<Range>(nameof(WaterRinseDurationSeconds)));
        private readonly RangeValue WaterRinseWaitTimeSeconds = new(SysParams.GetRange<Range>(nameof(WaterRinseWaitTimeSeconds)));
        private readonly RangeValue AdditionalValvesFunction = new(SysParams.GetRange<Range>(nameof(AdditionalValvesFunction)));

        // Beschriftungen
        public string LblFeedLines => FeedLines.Description;
        /// <summary>
        /// Caption texts come straight from the Description of the matching range and are read-only
        /// pass-throughs.
        /// </summary>
        public string LblMaxAllowedActiveKegs => MaxAllowedActiveKegs.Description;
        public string LblPressureSensorSwitchingThreshold => PressureSensorSwitchingThreshold.Description;
        public string LblPressureBuildUpMaxWaitTimeSeconds10 => PressureBuildUpMaxWaitTimeSeconds10.Description;
        public string LblWaitAfterEmptySeconds10 => WaitAfterEmptySeconds10.Description;
        public string LblMaxVentAttempts => MaxVentAttempts.Description;
        public string LblMaxVentTimeSeconds10 => MaxVentTimeSeconds10.Description;
        public string LblVentAttemptPauseSeconds10 => VentAttemptPauseSeconds10.Description;
        public string LblVentTimeReductionSecondsPerHour => VentTimeReductionSecondsPerHour.Description;
        public string LblAutomaticPostVents => AutomaticPostVents.Description;
        public string LblPostVentTimeSeconds10 => PostVentTimeSeconds10.Description;
        public string LblPostVentPauseSeconds10 => PostVentPauseSeconds10.Description;
        public string LblWaterRinseDurationSeconds => WaterRinseDurationSeconds.Description;
        public string LblWaterRinseWaitTimeSeconds => WaterRinseWaitTimeSeconds.Description;
        public string LblAdditionalValvesFunction => AdditionalValvesFunction.Description;

        // Beschriftungen mit genereller Min-Max-Angabe
        public string LblFeedLinesMe => FeedLines.GetNumericRangeText();
        /// <summary>
        /// Captions with the min/max text of each range. The pressure threshold has no computed
        /// entry here, because its text can change at runtime and lives in an observable field
        /// instead.
        /// </summary>
        public string LblMaxAllowedActiveKegsMe => MaxAllowedActiveKegs.GetNumericRangeText();
        public string LblPressureBuildUpMaxWaitTimeSeconds10Me => PressureBuildUpMaxWaitTimeSeconds10.GetNumericRangeText();
        public string LblWaitAfterEmptySeconds10Me => WaitAfterEmptySeconds10.GetNumericRangeText();
        public string LblMaxVentAttemptsMe => MaxVentAttempts.GetNumericRangeText();
        public string LblMaxVentTimeSeconds10Me => MaxVentTimeSeconds10.GetNumericRangeText();
        public string LblVentAttemptPauseSeconds10Me => VentAttemptPauseSeconds10.GetNumericRangeText();
        public string LblVentTimeReductionSecondsPerHourMe => VentTimeReductionSecondsPerHour.GetNumericRangeText();
        public string LblAutomaticPostVentsMe => AutomaticPostVents.GetNumericRangeText();
        public string LblPostVentTimeSeconds10Me => PostVentTimeSeconds10.GetNumericRangeText();
        public string LblPostVentPauseSeconds10Me => PostVentPauseSeconds10.GetNumericRangeText();
        public string LblWaterRinseDurationSecondsMe => WaterRinseDurationSeconds.GetNumericRangeText();
        public string LblWaterRinseWaitTimeSecondsMe => WaterRinseWaitTimeSeconds.GetNumericRangeText();
        public string LblAdditionalValvesFunctionMe => AdditionalValvesFunction.GetNumericRangeText();

        #endregion

        #region Events/Abfertigung

        /// <summary>
        /// Returns the fixed pair (0, 0) for every instance of this view model.
        /// </summary>
        public override (int, int) PopupGroesse
        {
            get { return (0, 0); }
        }

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Stimmt die Daten der Ansicht mit dem übergebenen Fassumschalter ab.
        /// </summary>
        /// <param name="kegSwitcher"></param>
        public UcKegSwitchViewModel(KegSwitcher kegSwitcher)
        {
            // Datenverarbeitung in der Maske
            kegSwitcherCtl = GetDataLoader().GetKegSwitcherCtl();
            // Only the key of the passed keg switcher is used. It goes into the popup node
            // together with the validator and the controller, and the object itself is not stored.
            PopupKnoten = new MenueKnoten(FormConnectorEnum.KEG_SWITCH, kegSwitcher.DBKey, new KegSwitchValidator(), kegSwitcherCtl);
            // Each call pairs a label name and an input name with a changed-check lambda. The
            // lambdas read the fields when invoked, not now, while both are still null. Invoking
            // one before LoadData has set both copies throws a NullReferenceException because of
            // the null-forgiving operators.
            FeldVerfolgen("lblFeedLines", "nmFeedLines", () => cloneKegSwitcher!.FeedLines != trackerStart!.FeedLines);
            FeldVerfolgen("lblMaxAllowedActiveKegs", "nmMaxAllowedActiveKegs", () => cloneKegSwitcher!.MaxAllowedActiveKegs != trackerStart!.MaxAllowedActiveKegs);
            FeldVerfolgen("lblPressureSensorSwitchingThreshold", "nmPressureSensorSwitchingThreshold", () => cloneKegSwitcher!.PressureSensorSwitchingThreshold != trackerStart!.PressureSensorSwitchingThreshold);
            FeldVerfolgen("lblPressureBuildUpMaxWaitTimeSeconds10", "nmPressureBuildUpMaxWaitTimeSeconds10", () => cloneKegSwitcher!.PressureBuildUpMaxWaitTimeSeconds10 != trackerStart!.PressureBuildUpMaxWaitTimeSeconds10);
            FeldVerfolgen("lblWaitAfterEmptySeconds10", "nmWaitAfterEmptySeconds10", () => cloneKegSwitcher!.WaitAfterEmptySeconds10 != trackerStart!.WaitAfterEmptySeconds10);
            FeldVerfolgen("lblMaxVentAttempts", "nmMaxVentAttempts", () => cloneKegSwitcher!.MaxVentAttempts != trackerStart!.MaxVentAttempts);
            FeldVerfolgen("lblMaxVentTimeSeconds10", "nmMaxVentTimeSeconds10", () => cloneKegSwitcher!.MaxVentTimeSeconds10 != trackerStart!.MaxVentTimeSeconds10);
            FeldVerfolgen("lblVentAttemptPauseSeconds10", "nmVentAttemptPauseSeconds10", () => cloneKegSwitcher!.VentAttemptPauseSeconds10 != trackerStart!.VentAttemptPauseSeconds10);
            FeldVerfolgen("lblVentTimeReductionSecondsPerHour", "nmVentTimeReductionSecondsPerHour", () => cloneKegSwitcher!.VentTimeReductionSecondsPerHour != trackerStart!.VentTimeReductionSecondsPerHour);
            FeldVerfolgen("lblAutomaticPostVents", "nmAutomaticPostVents", () => cloneKegSwitcher!.AutomaticPostVents != trackerStart!.AutomaticPostVents);
            FeldVerfolgen("lblPostVentTimeSeconds10", "nmPostVentTimeSeconds10", () => cloneKegSwitcher!.PostVentTimeSeconds10 != trackerStart!.PostVentTimeSeconds10);
            FeldVerfolgen("lblPostVentPauseSeconds10", "nmPostVentPauseSeconds10", () => cloneKegSwitcher!.PostVentPauseSeconds10 != trackerStart!.PostVentPauseSeconds10);
            FeldVerfolgen("lblWaterRinseDurationSeconds", "nmWaterRinseDurationSeconds", () => cloneKegSwitcher!.WaterRinseDurationSeconds != trackerStart!.WaterRinseDurationSeconds);
            FeldVerfolgen("lblWaterRinseWaitTimeSeconds", "nmWaterRinseWaitTimeSeconds", () => cloneKegSwitcher!.WaterRinseWaitTimeSeconds != trackerStart!.WaterRinseWaitTimeSeconds);
            FeldVerfolgen("lblAdditionalValvesFunction", "nmAdditionalValvesFunction", () => cloneKegSwitcher!.AdditionalValvesFunction != trackerStart!.AdditionalValvesFunction);
        }

        #endregion

        #region Daten

        /// <summary>
        /// Die mit einer aktiven Tabelle verknüpften Daten holen
        /// </summary>
        /// <returns></returns>
        protected override SmartProduct? LoadData()
        {
            // With no key there is no record to edit. Clearing the clone makes DisplayData,
            // UpdateData and DataChanged do nothing and makes SaveData return false. trackerStart
            // keeps whatever it held before.
            if (FormConnector.DBKeyIsEmpty())
            {
                cloneKegSwitcher = null;
                return null;
            }

            // Entkoppelte Kopie
            cloneKegSwitcher = KegSwitcher.Clone(kegSwitcherCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
            // The baseline is cloned from the fresh clone, not from the reservoir, so both copies
            // start with equal values. If the clone is null, the baseline is set to null as well.
            trackerStart = cloneKegSwitcher == null ? null : KegSwitcher.Clone(cloneKegSwitcher);
            return cloneKegSwitcher;
        }

        /// <summary>
        /// Die zur aktiven Tabelle gehörenden (editierbaren) Daten in den Eingabefeldern anzeigen.
        /// </summary>
        protected override void DisplayData()
        {
            // Nothing was loaded, so the input texts are left as they are.
            if (cloneKegSwitcher == null)
                return;

            // Each stored value is first given to its RangeValue via SetValue, and the result is
            // turned into the input text. This keeps the RangeValue and the text in step with the
            // clone.
            NmFeedLines = FeedLines.SetValue(cloneKegSwitcher.FeedLines).ToString();
            NmMaxAllowedActiveKegs = MaxAllowedActiveKegs.SetValue(cloneKegSwitcher.MaxAllowedActiveKegs).ToString();
            NmPressureSensorSwitchingThreshold = PressureSensorSwitchingThreshold.SetValue(cloneKegSwitcher.PressureSensorSwitchingThreshold).ToString();
            NmPressureBuildUpMaxWaitTimeSeconds10 = PressureBuildUpMaxWaitTimeSeconds10.SetValue(cloneKegSwitcher.PressureBuildUpMaxWaitTimeSeconds10).ToString();
            NmWaitAfterEmptySeconds10 = WaitAfterEmptySeconds10.SetValue(cloneKegSwitcher.WaitAfterEmptySeconds10).ToString();
            NmMaxVentAttempts = MaxVentAttempts.SetValue(cloneKegSwitcher.MaxVentAttempts).ToString();
            NmMaxVentTimeSeconds10 = MaxVentTimeSeconds10.SetValue(cloneKegSwitcher.MaxVentTimeSeconds10).ToString();
            NmVentAttemptPauseSeconds10 = VentAttemptPauseSeconds10.SetValue(cloneKegSwitcher.VentAttemptPauseSeconds10).ToString();
            NmVentTimeReductionSecondsPerHour = VentTimeReductionSecondsPerHour.SetValue(cloneKegSwitcher.VentTimeReductionSecondsPerHour).ToString();
            NmAutomaticPostVents = AutomaticPostVents.SetValue(cloneKegSwitcher.AutomaticPostVents).ToString();
            NmPostVentTimeSeconds10 = PostVentTimeSeconds10.SetValue(cloneKegSwitcher.PostVentTimeSeconds10).ToString();
            NmPostVentPauseSeconds10 = PostVentPauseSeconds10.SetValue(cloneKegSwitcher.PostVentPauseSeconds10).ToString();
            NmWaterRinseDurationSeconds = WaterRinseDurationSeconds.SetValue(cloneKegSwitcher.WaterRinseDurationSeconds).ToString();
            NmWaterRinseWaitTimeSeconds = WaterRinseWaitTimeSeconds.SetValue(cloneKegSwitcher.WaterRinseWaitTimeSeconds).ToString();
            NmAdditionalValvesFunction = AdditionalValvesFunction.SetValue(cloneKegSwitcher.AdditionalValvesFunction).ToString();

            // Runs the quiet validation on the freshly loaded clone right after all texts are
            // filled.
            DataValid();
        }

        /// <summary>
        /// Die in den Eingabefeldern befindlichen Daten in die editierbare Tabelle übernehmen
        /// </summary>
        protected override void UpdateData()
        {
            // Without a clone there is nowhere to write the texts to.
            if (cloneKegSwitcher == null)
                return;

            // Each text goes through the SetValue(string) overload of its RangeValue, and the
            // result overwrites the clone's field. All fifteen fields are rewritten on every call,
            // whether edited or not.
            cloneKegSwitcher.FeedLines = FeedLines.SetValue(NmFeedLines);
            cloneKegSwitcher.MaxAllowedActiveKegs = MaxAllowedActiveKegs.SetValue(NmMaxAllowedActiveKegs);
            cloneKegSwitcher.PressureSensorSwitchingThreshold = PressureSensorSwitchingThreshold.SetValue(NmPressureSensorSwitchingThreshold);
            cloneKegSwitcher.PressureBuildUpMaxWaitTimeSeconds10 = PressureBuildUpMaxWaitTimeSeconds10.SetValue(NmPressureBuildUpMaxWaitTimeSeconds10);
            cloneKegSwitcher.WaitAfterEmptySeconds10 = WaitAfterEmptySeconds10.SetValue(NmWaitAfterEmptySeconds10);
            cloneKegSwitcher.MaxVentAttempts = MaxVentAttempts.SetValue(NmMaxVentAttempts);
            cloneKegSwitcher.MaxVentTimeSeconds10 = MaxVentTimeSeconds10.SetValue(NmMaxVentTimeSeconds10);
            cloneKegSwitcher.VentAttemptPauseSeconds10 = VentAttemptPauseSeconds10.SetValue(NmVentAttemptPauseSeconds10);
            cloneKegSwitcher.VentTimeReductionSecondsPerHour = VentTimeReductionSecondsPerHour.SetValue(NmVentTimeReductionSecondsPerHour);
            cloneKegSwitcher.AutomaticPostVents = AutomaticPostVents.SetValue(NmAutomaticPostVents);
            cloneKegSwitcher.PostVentTimeSeconds10 = PostVentTimeSeconds10.SetValue(NmPostVentTimeSeconds10);
            cloneKegSwitcher.PostVentPauseSeconds10 = PostVentPauseSeconds10.SetValue(NmPostVentPauseSeconds10);
            cloneKegSwitcher.WaterRinseDurationSeconds = WaterRinseDurationSeconds.SetValue(NmWaterRinseDurationSeconds);
            cloneKegSwitcher.WaterRinseWaitTimeSeconds = WaterRinseWaitTimeSeconds.SetValue(NmWaterRinseWaitTimeSeconds);
            cloneKegSwitcher.AdditionalValvesFunction = AdditionalValvesFunction.SetValue(NmAdditionalValvesFunction);
        }

        /// <summary>
        /// Returns false when there is no form connector or no clone; otherwise it copies the
        /// field texts into the clone and compares them with the tracker start.
        /// </summary>
        public override bool DataChanged()
        {
            // A form without connector or clone counts as unchanged, so no save prompt is raised
            // for it.
            if (FormConnector == null || cloneKegSwitcher == null)
                return false;

            // Pending text is committed first, so typed but not yet applied input counts as a
            // change. As a side effect, merely asking modifies the clone.
            UpdateData();

            // Any one of the fifteen fields differing from the baseline makes the result true. The
            // null-forgiving operator relies on LoadData having set trackerStart whenever it set
            // the clone.
            return cloneKegSwitcher.FeedLines != trackerStart!.FeedLines
                || cloneKegSwitcher.MaxAllowedActiveKegs != trackerStart.MaxAllowedActiveKegs
                || cloneKegSwitcher.PressureSensorSwitchingThreshold != trackerStart.PressureSensorSwitchingThreshold
                || cloneKegSwitcher.PressureBuildUpMaxWaitTimeSeconds10 != trackerStart.PressureBuildUpMaxWaitTimeSeconds10
                || cloneKegSwitcher.WaitAfterEmptySeconds10 != trackerStart.WaitAfterEmptySeconds10
                || cloneKegSwitcher.MaxVentAttempts != trackerStart.MaxVentAttempts
                || cloneKegSwitcher.MaxVentTimeSeconds10 != trackerStart.MaxVentTimeSeconds10
                || cloneKegSwitcher.VentAttemptPauseSeconds10 != trackerStart.VentAttemptPauseSeconds10
                || cloneKegSwitcher.VentTimeReductionSecondsPerHour != trackerStart.VentTimeReductionSecondsPerHour
                || cloneKegSwitcher.AutomaticPostVents != trackerStart.AutomaticPostVents
                || cloneKegSwitcher.PostVentTimeSeconds10 != trackerStart.PostVentTimeSeconds10
                || cloneKegSwitcher.PostVentPauseSeconds10 != trackerStart.PostVentPauseSeconds10
                || cloneKegSwitcher.WaterRinseDurationSeconds != trackerStart.WaterRinseDurationSeconds
                || cloneKegSwitcher.WaterRinseWaitTimeSeconds != trackerStart.WaterRinseWaitTimeSeconds
                || cloneKegSwitcher.AdditionalValvesFunction != trackerStart.AdditionalValvesFunction;
        }

        /// <summary>
        /// Handelt es sich um einen zulässigen Datensatz?
        /// Validiert ohne <c>errorPopup</c> und ohne <c>messagePopup</c>.
        /// </summary>
        /// <returns></returns>
        protected override bool DataValid()
        {
            // Properties: Prüfung auf Wertebereiche per Validater
            return cloneKegSwitcher == null || DataValid(cloneKegSwitcher, false, true);
        }

        /// <summary>
        /// Speichert die editierte Tabelle in den Container.
        /// </summary>
        /// <returns></returns>
        public override bool SaveData()
        {
            // Texts are committed before validation, so the validator checks the values the user
            // actually typed and not the ones loaded.
            UpdateData();

            // DataValid returns true for a null clone, so a missing clone is refused here first.
            if (cloneKegSwitcher == null || !DataValid())
                return false;

            // The controller receives the clone and the clone's own key. The null-forgiving
            // operators are redundant after the check above.
            var retFlag = kegSwitcherCtl.Alter(cloneKegSwitcher!, cloneKegSwitcher!.DBKey);
            if (retFlag)
            {
                // On success the popup is finished with the saved clone, and true is returned.
                PopupBeenden(cloneKegSwitcher!);
                return retFlag;
            }

            // If Alter returns false, ResetData is called and false is returned.
            ResetData();
            return retFlag;
        }

        #endregion

        /// <summary>
        /// Generated hook that runs after the threshold text changes to a different value. Example:
        /// the user types "7". If IsViaPoti returns true for the converted value, the clone gets 0,
        /// the label shows NotConfigured, and the text is set to "0". That assignment re-enters
        /// this handler with "0", and the first pass then returns at once.
        /// </summary>
        partial void OnNmPressureSensorSwitchingThresholdChanged(string? value)
        {
            // The handler can fire while DisplayData fills the texts or before any load. Without a
            // clone there is nothing to adjust.
            if (cloneKegSwitcher == null)
                return;

            if (MuxPressureSensorThreshold.IsViaPoti(PressureSensorSwitchingThreshold.SetValue(value)))
            {
                // Writes the clone directly rather than waiting for UpdateData, so the clone
                // already holds 0 before the text is corrected.
                cloneKegSwitcher.PressureSensorSwitchingThreshold = 0;
                LblPressureSensorSwitchingThresholdMe = Ausgabetexte.NotConfigured;
                // The check on "0" ends the re-entry. When the text is already "0", it is not set
                // again, and the generated setter would not call this hook again for an unchanged
                // value anyway.
                if (value != "0")
                {
                    NmPressureSensorSwitchingThreshold = "0";
                    return;
                }
            }
            else
            {
                // For any threshold not judged via poti, the label shows the normal numeric range
                // text again, undoing an earlier NotConfigured text.
                LblPressureSensorSwitchingThresholdMe = PressureSensorSwitchingThreshold.GetNumericRangeText();
            }
        }
    }
}
