/*
 * Edits one pressure controller record, and in pair mode a second "operation" controller that is
 * saved together with it. LoadData builds working clones, either fresh defaults or copies from the
 * reservoir plus the pair partner, fills the selection lists and takes tracker snapshots for
 * changed-field marking. DisplayData pushes the clone into the bound string and selection
 * properties while suppressEvents blocks the change hooks. UpdateData reads those properties back,
 * converting base units to milli units. SaveData runs UpdateData, validates, inserts or updates a
 * single controller or a pair, and reloads the stored record. The popup buttons, the CO2 choice
 * and the type chooser all write back through UpdateData before they redisplay.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.DataManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Range = ObsaTra.Model.Range;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcPressureControllerViewModel : MaskeViewModel
    {
        /// <summary>
        /// Data-layer control fetched once in the constructor. It serves reservoir lookups, the
        /// selection lists, valve handling and insert, update and delete.
        /// </summary>
        private readonly PressureControllerCtl pressureControllerCtl;
        /// <summary>
        /// Working copy that the form edits. It is null when no record is loaded: empty DB key,
        /// after a delete, or after a new record was saved. Almost every method returns early on
        /// null.
        /// </summary>
        private PressureController clonePressureController;
        /// <summary>Zweite Betriebs-Armatur bei gepaarten Druckreglern (Clone für UI + Persistenz).</summary>
        private PressureController clonePressureControllerOperation;
        /// <summary>
        /// Snapshot taken at the end of LoadData. The FeldVerfolgen predicates compare the clone
        /// against it, and most of them dereference it without a null check, so they only make
        /// sense once LoadData has produced a record.
        /// </summary>
        private PressureController trackerStart;
        /// <summary>
        /// Snapshot of the operation clone. It is null when the controller is not paired; the
        /// predicate for the operation sensor uses ?. on both sides, so null is accepted.
        /// </summary>
        private PressureController trackerStartOperation;
        /// <summary>
        /// Read once per instance from the data loader's major version. It decides whether the type
        /// chooser is shown, hides the keg empty indicator and start flow, and changes how new
        /// empty indicator descriptions are built.
        /// </summary>
        private readonly bool isV66Plus =
            DataLoaderFactory.Instance.GetMajorVersion() >= 66;

        /// <summary>
        /// Position of the free-input entry, which FillCmbxCo2 always adds first. CalcPressure
        /// treats this entry as CO2 value 0, and DisplayData falls back to it when no CO2 value
        /// matches.
        /// </summary>
        private const int CO2_FREE_INPUT_INDEX = 0;
        /// <summary>
        /// Stays true until the first ResetData, so the two label defaults are set only once;
        /// afterwards UpdatePressureControllerTypeUi controls those labels.
        /// </summary>
        private bool konstruktorLauf = true;
        private readonly InitPressureController initPressureController = new InitPressureController();

        /// <summary>Unterdrückt Änderungs-Ereignisse während DisplayData.</summary>
        private bool suppressEvents;
        /// <summary>
        /// Set only by a drink temperature edit made outside DisplayData, and cleared in ResetData.
        /// UpdateData writes the drink temperature back only while it is set.
        /// </summary>
        private bool drinkTemperatureDegreesChanged;

        /// <summary>
        /// Each range helper gets its limits from SysParams under its own field name via nameof, so
        /// renaming a field changes the lookup key. SetValue both takes the input and holds the
        /// current value. The Value of the saturation helpers is read again by the CO2 lookup in
        /// DisplayData and CalcPressure.
        /// </summary>
        private readonly RangeValue SaturationPress1Degrees = new RangeValue(SysParams.GetRange<Range>(nameof(SaturationPress1Degrees)));
        /// <summary>
        /// Unlike the others, the mbar saturation helpers get two extra constructor arguments.
        /// DisplayData shows these fields as empty text whenever the stored value is negative.
        /// </summary>
        private readonly DoubleRangeValue SaturationPress1Mbar = new DoubleRangeValue(SysParams.GetRange<DoubleRange>(nameof(SaturationPress1Mbar)), 0, -1);
        private readonly RangeValue SaturationPress2Degrees = new RangeValue(SysParams.GetRange<Range>(nameof(SaturationPress2Degrees)));
        private readonly DoubleRangeValue SaturationPress2Mbar = new DoubleRangeValue(SysParams.GetRange<DoubleRange>(nameof(SaturationPress2Mbar)), 0, -1);
        private readonly DoubleRangeValue OverPressStandbyMbar = new DoubleRangeValue(SysParams.GetRange<DoubleRange>(nameof(OverPressStandbyMbar)));
        private readonly DoubleRangeValue OverPressIdleMbar = new DoubleRangeValue(SysParams.GetRange<DoubleRange>(nameof(OverPressIdleMbar)));
        private readonly DoubleRangeValue OverPressLowMbar = new DoubleRangeValue(SysParams.GetRange<DoubleRange>(nameof(OverPressLowMbar)));
        private readonly DoubleRangeValue OverPressHighMbar = new DoubleRangeValue(SysParams.GetRange<DoubleRange>(nameof(OverPressHighMbar)));
        private readonly DoubleRangeValue StartFlowMl = new DoubleRangeValue(SysParams.GetRange<DoubleRange>(nameof(StartFlowMl)));
        private readonly DoubleRangeValue HighFlowMl = new DoubleRangeValue(SysParams.GetRange<DoubleRange>(nameof(HighFlowMl)));
        private readonly DoubleRangeValue RunTimePressIncrMbar = new DoubleRangeValue(SysParams.GetRange<DoubleRange>(nameof(RunTimePressIncrMbar)));
        private readonly DoubleRangeValue RunTimePressMaxMbar = new DoubleRangeValue(SysParams.GetRange<DoubleRange>(nameof(RunTimePressMaxMbar)));
        private readonly DoubleRangeValue DrinkTemperatureDegrees = new DoubleRangeValue(SysParams.GetRange<DoubleRange>(nameof(DrinkTemperatureDegrees)));

        /// <summary>
        /// Filled lazily with exactly two entries: index 0 for a single controller, index 1 for the
        /// paired one. OnCmbxPressureControllerTypeChanged relies on that order.
        /// </summary>
        public ObservableCollection<string> TypeItems { get; } = new ObservableCollection<string>();
        /// <summary>
        /// The list collections are refilled in place through Fill, so bound combo boxes keep the
        /// same collection instance.
        /// </summary>
        public ObservableCollection<SmartProduct> PressureSensorItems { get; } = new ObservableCollection<SmartProduct>();
        public ObservableCollection<SmartProduct> PressureSensorOperationItems { get; } = new ObservableCollection<SmartProduct>();
        public ObservableCollection<SmartProduct> TemperatureSensorItems { get; } = new ObservableCollection<SmartProduct>();
        public ObservableCollection<SmartProduct> EmptyIndicatorKegItems { get; } = new ObservableCollection<SmartProduct>();
        public ObservableCollection<SmartProduct> EmptyIndicatorTapItems { get; } = new ObservableCollection<SmartProduct>();
        /// <summary>
        /// Entry 0 is the free-input text and the rest are CO2 values as strings; see FillCmbxCo2.
        /// </summary>
        public ObservableCollection<string> Co2Items { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Registers each label and control pair with a predicate that reports whether the field
        /// differs from the snapshot. Sensor and indicator fields are compared by faw key, not by
        /// reference, so a different instance with the same key counts as unchanged.
        /// </summary>
        public UcPressureControllerViewModel()
        {
            // Fetched before the predicates are registered; LoadData and every list refill depend
            // on it.
            pressureControllerCtl = GetDataLoader().GetPressureControllerCtl();

            FeldVerfolgen("lblDescription", "edtDescription", () => clonePressureController.Description != trackerStart.Description);
            FeldVerfolgen("lblPressureSensor", "cmbxPressureSensor", () => faw(clonePressureController.PressureSensor) != faw(trackerStart.PressureSensor));
            // When neither side has an operation controller, both sides give int.MinValue and the
            // field shows as unchanged.
            FeldVerfolgen("lblPressureSensorOperation", "cmbxPressureSensorOperation", () => faw(clonePressureControllerOperation?.PressureSensor) != faw(trackerStartOperation?.PressureSensor));
            FeldVerfolgen("lblTemperatureSensor", "cmbxTemperatureSensor", () => faw(clonePressureController.TemperatureSensor) != faw(trackerStart.TemperatureSensor));
            FeldVerfolgen("lblEmptyIndicatorKeg", "cmbxEmptyIndicatorKeg", () => faw(clonePressureController.EmptyIndicatorKeg) != faw(trackerStart.EmptyIndicatorKeg));
            FeldVerfolgen("lblEmptyIndicatorTap", "cmbxEmptyIndicatorTap", () => faw(clonePressureController.EmptyIndicatorTap) != faw(trackerStart.EmptyIndicatorTap));
            FeldVerfolgen("lblSaturationPress1Degrees", "nmSaturationPress1Degrees", () => clonePressureController.SaturationPress1Degrees != trackerStart.SaturationPress1Degrees);
            FeldVerfolgen("lblSaturationPress1Mbar", "nmSaturationPress1Mbar", () => clonePressureController.SaturationPress1Mbar != trackerStart.SaturationPress1Mbar);
            FeldVerfolgen("lblSaturationPress2Degrees", "nmSaturationPress2Degrees", () => clonePressureController.SaturationPress2Degrees != trackerStart.SaturationPress2Degrees);
            FeldVerfolgen("lblSaturationPress2Mbar", "nmSaturationPress2Mbar", () => clonePressureController.SaturationPress2Mbar != trackerStart.SaturationPress2Mbar);
            FeldVerfolgen("lblOverPressStandbyMbar", "nmOverPressStandbyMbar", () => clonePressureController.OverPressStandbyMbar != trackerStart.OverPressStandbyMbar);
            FeldVerfolgen("lblOverPressIdleMbar", "nmOverPressIdleMbar", () => clonePressureController.OverPressIdleMbar != trackerStart.OverPressIdleMbar);
            FeldVerfolgen("lblOverPressLowMbar", "nmOverPressLowMbar", () => clonePressureController.OverPressLowMbar != trackerStart.OverPressLowMbar);
            FeldVerfolgen("lblOverPressHighMbar", "nmOverPressHighMbar", () => clonePressureController.OverPressHighMbar != trackerStart.OverPressHighMbar);
            FeldVerfolgen("lblStartFlowMl", "nmStartFlowMl", () => clonePressureController.StartFlowMl != trackerStart.StartFlowMl);
            FeldVerfolgen("lblHighFlowMl", "nmHighFlowMl", () => clonePressureController.HighFlowMl != trackerStart.HighFlowMl);
            FeldVerfolgen("lblRunTimePressIncrMbar", "nmRunTimePressIncrMbar", () => clonePressureController.RunTimePressIncrMbar != trackerStart.RunTimePressIncrMbar);
            FeldVerfolgen("lblRunTimePressMaxMbar", "nmRunTimePressMaxMbar", () => clonePressureController.RunTimePressMaxMbar != trackerStart.RunTimePressMaxMbar);
            FeldVerfolgen("lblDrinkTemperatureDegrees", "nmDrinkTemperatureDegrees", () => clonePressureController.DrinkTemperatureDegrees != trackerStart.DrinkTemperatureDegrees);
        }

        /// <summary>
        /// Clears the manual drink temperature flag on every reset. Only on the first call does it
        /// also set the default texts for the tap indicator and pressure sensor labels.
        /// </summary>
        public override void ResetData()
        {
            base.ResetData();
            drinkTemperatureDegreesChanged = false;
            if (konstruktorLauf)
            {
                konstruktorLauf = false;
                LblEmptyIndicatorTap = Ausgabetexte.EmptyIndicatorTap;
                LblPressureSensor = Ausgabetexte.PressureSensor;
            }
        }

        /// <summary>
        /// Returns the clone to edit, or null when nothing can be shown. The order matters: clone
        /// first, then valve handling, then the lists that depend on the clone, then validation,
        /// and the snapshot last.
        /// </summary>
        protected override SmartProduct LoadData()
        {
            // Cleared first so a pair partner from a previously loaded record cannot carry over to
            // a single controller or a new one.
            clonePressureControllerOperation = null;

            if (NeuAnlageModus)
            {
                // New record: a fresh controller for the current module, filled with defaults. The
                // two mbar saturation helpers are seeded straight from those defaults.
                clonePressureController = new PressureController(GetActModuleNr());
                InitDataManager.Instance.InitSmartProduct(clonePressureController);
                SaturationPress1Mbar.Value = clonePressureController.SaturationPress1Mbar;
                SaturationPress2Mbar.Value = clonePressureController.SaturationPress2Mbar;
            }
            else
            {
                // No record selected: hide the form and the delete button, drop the clone and
                // stop.
                if (FormConnector.DBKeyIsEmpty())
                {
                    TlpGlobalVisible = false;
                    LoeschenSichtbar = false;
                    clonePressureController = null;
                    return null;
                }

                // Clones the stored controller. Only a paired type also loads and clones its pair
                // partner; a single type leaves the operation clone null.
                PressureController actor = pressureControllerCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);
                clonePressureController = PressureController.Clone(actor);
                if (actor != null && MuxPressureController.IsPaired(actor.Type))
                {
                    clonePressureControllerOperation = PressureController.Clone(pressureControllerCtl.GetPairPartner(actor));
                }
            }

            // Reached when the reservoir gave no usable clone. Returning null here skips the lists
            // and the snapshot.
            if (clonePressureController == null)
            {
                return null;
            }

            // Runs on each clone before the lists are built and before the snapshot, so whatever
            // it changes is not counted as a user edit.
            pressureControllerCtl.ManageValve(clonePressureController);
            if (clonePressureControllerOperation != null)
            {
                pressureControllerCtl.ManageValve(clonePressureControllerOperation);
            }

            LblPressureValveInfo = Ausgabetexte.PressureValveDependsOnSensor;
            LblPressureValveInfo2 = Ausgabetexte.PressureValveDependsOnSensor;

            // Every list is built for the current clone. The operation list is refilled only in
            // pair mode; otherwise it keeps its previous content, which nothing displays.
            Fill(PressureSensorItems, pressureControllerCtl.GetPressureSensorList(clonePressureController));
            Fill(TemperatureSensorItems, pressureControllerCtl.GetTemperatureSensorList(clonePressureController));
            Fill(EmptyIndicatorKegItems, pressureControllerCtl.GetEmptyIndicatorList(clonePressureController, true));
            Fill(EmptyIndicatorTapItems, pressureControllerCtl.GetEmptyIndicatorList(clonePressureController, false));
            if (clonePressureControllerOperation != null)
            {
                Fill(PressureSensorOperationItems, pressureControllerCtl.GetPressureSensorList(clonePressureControllerOperation));
            }

            FillCmbxCo2();

            // Existing records are validated at once, so HighlightInvalidControls can mark bad
            // fields on open. New records skip this until they are saved.
            if (!NeuAnlageModus)
            {
                DataValid();
            }

            SetHeaderInfos(clonePressureController);
            HighlightInvalidControls(TaltanorMessageContainer);

            // The snapshot comes last so that ManageValve and the defaults count as the starting
            // state.
            trackerStart = PressureController.Clone(clonePressureController);
            trackerStartOperation = clonePressureControllerOperation == null ? null : PressureController.Clone(clonePressureControllerOperation);
            return clonePressureController;
        }

        /// <summary>
        /// Empties the target and copies the source in order, keeping the bound collection
        /// instance.
        /// </summary>
        private void Fill(ObservableCollection<SmartProduct> ziel, List<SmartProduct> quelle)
        {
            ziel.Clear();
            foreach (SmartProduct i in quelle)
            {
                ziel.Add(i);
            }
        }

        /// <summary>
        /// Maps a model reference to the equal instance in the list, so the combo box selection is
        /// an actual list item. Returns null when p is null or has no match, which clears the
        /// selection.
        /// </summary>
        private static SmartProduct Finde(System.Collections.Generic.IEnumerable<SmartProduct> liste, SmartProduct p)
        {
            if (p == null)
            {
                return null;
            }
            return liste.FirstOrDefault(x => x.Equals(p));
        }

        private void FillCmbxCo2()
        {
            Co2Items.Clear();
            Co2Items.Add(Ausgabetexte.FreeInput);
            foreach (double co2 in initPressureController.GetCo2Values())
            {
                Co2Items.Add(co2.ToString());
            }
        }

        /// <summary>
        /// Copies the clone into the bound properties. suppressEvents stays set for the whole pass,
        /// so the setters do not start CalcPressure, the pair toggle, the keg-to-tap copy or the
        /// drink temperature flag. The finally block clears it even if a step throws.
        /// </summary>
        protected override void DisplayData()
        {
            if (clonePressureController == null)
            {
                return;
            }

            suppressEvents = true;
            try
            {
                // The first valve label gets the translated type only in pair mode. The second
                // label is always built, with an empty suffix when there is no operation
                // controller.
                LblPressureValve = clonePressureControllerOperation != null
                    ? Ausgabetexte.Valve + " " + (Util.EnumTranslate(clonePressureController.Type) ?? "")
                    : Ausgabetexte.Valve;
                LblPressureValve2 = Ausgabetexte.Valve + " " + (Util.EnumTranslate(clonePressureControllerOperation?.Type) ?? "");

                // New records show the placeholder text; existing ones show each controller's
                // valve display text, or null when there is none.
                if (NeuAnlageModus)
                {
                    LblPressureValveInfo = Ausgabetexte.PressureValveDependsOnSensor;
                    LblPressureValveInfo2 = Ausgabetexte.PressureValveDependsOnSensor;
                }
                else
                {
                    LblPressureValveInfo = clonePressureController.PressureValve?.DisplayMember;
                    LblPressureValveInfo2 = clonePressureControllerOperation?.PressureValve?.DisplayMember;
                }

                // Normalizes the fixed fields before reading them, so the form shows normalized
                // values.
                clonePressureController.NormalizeFixedFields();

                EdtDescription = clonePressureController.Description;
                // Selections are mapped through Finde onto the freshly filled lists. A sensor
                // missing from its list leaves the combo box empty.
                CmbxPressureSensor = Finde(PressureSensorItems, clonePressureController.PressureSensor);
                CmbxTemperatureSensor = Finde(TemperatureSensorItems, clonePressureController.TemperatureSensor);
                CmbxEmptyIndicatorKeg = Finde(EmptyIndicatorKegItems, clonePressureController.EmptyIndicatorKeg);
                CmbxEmptyIndicatorTap = Finde(EmptyIndicatorTapItems, clonePressureController.EmptyIndicatorTap);
                if (clonePressureControllerOperation != null)
                {
                    CmbxPressureSensorOperation = Finde(PressureSensorOperationItems, clonePressureControllerOperation.PressureSensor);
                }

                // Every numeric value goes through its range helper before it is formatted. That
                // stores the value in the helper as well, which the CO2 lookup below reads.
                NmSaturationPress1Degrees = SaturationPress1Degrees.SetValue(clonePressureController.SaturationPress1Degrees).ToString();
                // A negative stored saturation pressure is shown as an empty field and bypasses
                // SetValue, so the helper keeps its previous Value for the CO2 lookup.
                NmSaturationPress1Mbar = clonePressureController.SaturationPress1Mbar < 0
                    ? ""
                    : SaturationPress1Mbar.SetValue(Util.MilliToBaseUnit(clonePressureController.SaturationPress1Mbar)).ToString("F2");
                NmSaturationPress2Degrees = SaturationPress2Degrees.SetValue(clonePressureController.SaturationPress2Degrees).ToString();
                NmSaturationPress2Mbar = clonePressureController.SaturationPress2Mbar < 0
                    ? ""
                    : SaturationPress2Mbar.SetValue(Util.MilliToBaseUnit(clonePressureController.SaturationPress2Mbar)).ToString("F2");
                // Pressures and flows are stored in milli units and shown in base units with two
                // decimals.
                NmOverPressStandbyMbar = OverPressStandbyMbar.SetValue(Util.MilliToBaseUnit(clonePressureController.OverPressStandbyMbar)).ToString("F2");
                NmOverPressIdleMbar = OverPressIdleMbar.SetValue(Util.MilliToBaseUnit(clonePressureController.OverPressIdleMbar)).ToString("F2");
                NmOverPressLowMbar = OverPressLowMbar.SetValue(Util.MilliToBaseUnit(clonePressureController.OverPressLowMbar)).ToString("F2");
                NmOverPressHighMbar = OverPressHighMbar.SetValue(Util.MilliToBaseUnit(clonePressureController.OverPressHighMbar)).ToString("F2");
                NmStartFlowMl = StartFlowMl.SetValue(Util.MilliToBaseUnit(clonePressureController.StartFlowMl)).ToString("F2");
                NmHighFlowMl = HighFlowMl.SetValue(Util.MilliToBaseUnit(clonePressureController.HighFlowMl)).ToString("F2");
                // The runtime increase is shown through the controller's own per-day getter
                // instead of MilliToBaseUnit. UpdateData writes it back with
                // SetRunTimePressIncrFromBarPerDay.
                NmRunTimePressIncrMbar = RunTimePressIncrMbar.SetValue(clonePressureController.GetRunTimePressIncrBarPerDay()).ToString("F2");
                NmRunTimePressMaxMbar = RunTimePressMaxMbar.SetValue(Util.MilliToBaseUnit(clonePressureController.RunTimePressMaxMbar)).ToString("F2");
                // Shown with one decimal; UpdateData writes it back only after a manual edit.
                NmDrinkTemperatureDegrees = DrinkTemperatureDegrees.SetValue(clonePressureController.DrinkTemperatureDegrees).ToString("F1");

                // A CO2 entry is chosen only when both saturation points convert to a CO2 value.
                // The entry is then picked by an exact string match with the second result, p2. If
                // p2's text is not in the list, the free-input entry stays selected.
                string passenderCo2 = null;
                if (initPressureController.TryGetCo2FromPressure(SaturationPress1Degrees.Value, SaturationPress1Mbar.Value,
                        out double p1)
                    && initPressureController.TryGetCo2FromPressure(SaturationPress2Degrees.Value, SaturationPress2Mbar.Value,
                        out double p2))
                {
                    passenderCo2 = Co2Items.FirstOrDefault(x => x == p2.ToString());
                }

                // When a CO2 value matched, the mbar fields are locked because they follow from
                // that value. Free input leaves them editable.
                CmbxCO2 = passenderCo2 ?? Co2Items[CO2_FREE_INPUT_INDEX];
                SaturationMbarEnabled = passenderCo2 == null;

                // Runs after the values are set. Setting the type selection inside it does not
                // toggle the pair, because suppressEvents is still true here.
                UpdatePressureControllerTypeUi();

                TlpGlobalVisible = true;
                SetButtonFooter(true, NeuAnlageModus);
            }
            finally
            {
                suppressEvents = false;
            }
        }

        /// <summary>
        /// Derives the pair state from the clone's type and sets visibility, enabled flags and
        /// labels to match.
        /// </summary>
        private void UpdatePressureControllerTypeUi()
        {
            bool paired = clonePressureController != null && MuxPressureController.IsPaired(clonePressureController.Type);
            TypeVisible = isV66Plus;
            if (isV66Plus)
            {
                // Filled once in a fixed order, since the change handler reads the index: 0 means
                // single, 1 means paired.
                if (TypeItems.Count == 0)
                {
                    TypeItems.Add(Ausgabetexte.PressureControllerTypeChooserEinzelfass);
                    TypeItems.Add(Ausgabetexte.PressureControllerTypeChooserFasswechsler);
                }
                // The type can only be chosen while a new record is being created. Existing
                // records just show their type.
                TypeEnabled = NeuAnlageModus;
                CmbxPressureControllerType = TypeItems[paired ? 1 : 0];
            }

            PairedVisible = paired;
            LblPressureSensor = paired ? Ausgabetexte.PressureSensorStandBy : Ausgabetexte.PressureSensor;
            // With no clone, both fields stay enabled. Otherwise they are locked when the type
            // marks them as fixed, and UpdateData then skips writing them.
            OverPressStandbyEnabled = clonePressureController == null ||
                                      !MuxPressureController.IsOverPressStandbyMbarFixed(clonePressureController.Type);
            RunTimePressEnabled = clonePressureController == null ||
                                  !MuxPressureController.IsRunTimePressFixed(clonePressureController.Type);
            // From version 66 on, the keg indicator and the start flow are hidden, and the tap
            // indicator uses the general empty indicator label.
            EmptyIndicatorKegVisible = !isV66Plus;
            LblEmptyIndicatorTap = isV66Plus ? Ausgabetexte.EmptyIndicator : Ausgabetexte.EmptyIndicatorTap;
            StartFlowVisible = !isV66Plus;
        }

        /// <summary>
        /// Writes the bound values into the clone. Selections are cast with as, so an item of
        /// another product type becomes null. Text values pass through their range helper, and
        /// pressures and flows are converted back to milli units.
        /// </summary>
        protected override void UpdateData()
        {
            if (clonePressureController == null)
            {
                return;
            }

            clonePressureController.Description = Text(EdtDescription, clonePressureController.Description);
            clonePressureController.PressureSensor = CmbxPressureSensor as CanSensor;
            clonePressureController.TemperatureSensor = CmbxTemperatureSensor as CanSensor;
            clonePressureController.EmptyIndicatorKeg = CmbxEmptyIndicatorKeg as EmptyIndicator;
            clonePressureController.EmptyIndicatorTap = CmbxEmptyIndicatorTap as EmptyIndicator;

            // Degree values are stored as they come from the range helper; only pressures and
            // flows go through BaseUnitToMilli.
            clonePressureController.SaturationPress1Degrees = SaturationPress1Degrees.SetValue(NmSaturationPress1Degrees);
            clonePressureController.SaturationPress1Mbar = Util.BaseUnitToMilli(SaturationPress1Mbar.SetValue(NmSaturationPress1Mbar));
            clonePressureController.SaturationPress2Degrees = SaturationPress2Degrees.SetValue(NmSaturationPress2Degrees);
            clonePressureController.SaturationPress2Mbar = Util.BaseUnitToMilli(SaturationPress2Mbar.SetValue(NmSaturationPress2Mbar));
            clonePressureController.OverPressHighMbar = Util.BaseUnitToMilli(OverPressHighMbar.SetValue(NmOverPressHighMbar));
            clonePressureController.OverPressIdleMbar = Util.BaseUnitToMilli(OverPressIdleMbar.SetValue(NmOverPressIdleMbar));
            clonePressureController.OverPressLowMbar = Util.BaseUnitToMilli(OverPressLowMbar.SetValue(NmOverPressLowMbar));

            // Fixed fields are not overwritten from the form and keep the clone's value.
            // NormalizeFixedFields below sets them again afterwards.
            if (!MuxPressureController.IsOverPressStandbyMbarFixed(clonePressureController.Type))
            {
                clonePressureController.OverPressStandbyMbar = Util.BaseUnitToMilli(OverPressStandbyMbar.SetValue(NmOverPressStandbyMbar));
            }

            clonePressureController.StartFlowMl = Util.BaseUnitToMilli(StartFlowMl.SetValue(NmStartFlowMl));
            clonePressureController.HighFlowMl = Util.BaseUnitToMilli(HighFlowMl.SetValue(NmHighFlowMl));
            // The runtime increase and maximum are written back only when the type does not fix
            // them.
            if (!MuxPressureController.IsRunTimePressFixed(clonePressureController.Type))
            {
                clonePressureController.SetRunTimePressIncrFromBarPerDay(RunTimePressIncrMbar.SetValue(NmRunTimePressIncrMbar));
                clonePressureController.RunTimePressMaxMbar = Util.BaseUnitToMilli(RunTimePressMaxMbar.SetValue(NmRunTimePressMaxMbar));
            }

            clonePressureController.NormalizeFixedFields();

            if (drinkTemperatureDegreesChanged)
            {
                // Drinktemperatur nur bei manueller Eingabe überschreiben.
                clonePressureController.DrinkTemperatureDegrees = DrinkTemperatureDegrees.SetValue(NmDrinkTemperatureDegrees);
            }

            // Pair mode: the shared parameters are copied to the operation controller first. Its
            // pressure sensor is set afterwards, so it always ends up as the operation combo box
            // selection.
            if (clonePressureControllerOperation != null)
            {
                clonePressureController.CopyPairParametersTo(clonePressureControllerOperation);
                clonePressureControllerOperation.PressureSensor = CmbxPressureSensorOperation as CanSensor;
            }
        }

        /// <summary>
        /// Returns false when nothing is loaded, when validation fails or when an insert fails.
        /// After an update it returns the data layer's result, and after a successful insert it
        /// returns true.
        /// </summary>
        public override bool SaveData()
        {
            if (clonePressureController == null)
            {
                return false;
            }

            bool result = false;
            // The form is written into the clone first, so validation and storage see the current
            // input.
            UpdateData();
            // On invalid data nothing is stored and result stays false.
            if (DataValid())
            {
                if (NeuAnlageModus)
                {
                    // A pair is inserted with one call, so both controllers are created together.
                    if (clonePressureControllerOperation != null)
                    {
                        result = pressureControllerCtl.InsertPair(clonePressureController, clonePressureControllerOperation);
                    }
                    else
                    {
                        result = pressureControllerCtl.Insert(clonePressureController);
                    }

                    // A failed insert stops before the reload, leaving the form in new-record mode
                    // with its data.
                    if (!result)
                    {
                        return false;
                    }
                }
                else
                {
                    // The update path sets result from the data layer. The insert path stops
                    // above if Insert or InsertPair fails.
                    result = clonePressureControllerOperation != null
                        ? pressureControllerCtl.UpdatePair(clonePressureController, clonePressureControllerOperation)
                        : pressureControllerCtl.Update(clonePressureController, clonePressureController.DBKey);
                }

                // Reads the stored record back by the clone's DBKey and hands it to the form
                // connector as the preset.
                SmartProduct aktualisiert = pressureControllerCtl.GetReservoir()
                    .GetSmartProduct(clonePressureController.DBKey, true);
                FormConnector.SetSmartProductPreset(aktualisiert);

                // After an insert the clones are dropped, new-record mode is left and a tile is
                // added for the new record.
                if (NeuAnlageModus)
                {
                    clonePressureController = null;
                    clonePressureControllerOperation = null;
                    SetNewEditMode(false);
                    Menue?.NeueKachel(aktualisiert);
                    return true;
                }

                // After an update the connector gets the refreshed record and the field tracking
                // is reset.
                FormConnector.Update(aktualisiert);
                ResetData();
            }

            return result;
        }

        /// <summary>
        /// With nothing loaded the data counts as valid. Otherwise the base check runs on the main
        /// clone.
        /// </summary>
        protected override bool DataValid()
        {
            return clonePressureController == null || DataValid(clonePressureController, false, false);
        }

        /// <summary>
        /// Has a side effect: UpdateData copies the form into the clone first. It then reports a
        /// change when the clone differs from the stored record, when either clone has no pressure
        /// valve, or when the operation clone differs from the stored pair partner.
        /// </summary>
        public override bool DataChanged()
        {
            if (FormConnector == null || clonePressureController == null)
            {
                return false;
            }

            UpdateData();
            PressureController actor = pressureControllerCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, false);
            if (!clonePressureController.Equals(actor))
            {
                return true;
            }

            // A missing pressure valve counts as a change even with identical data.
            if (pressureControllerCtl.IsPressureValveMissing(clonePressureController)
                || pressureControllerCtl.IsPressureValveMissing(clonePressureControllerOperation))
            {
                return true;
            }

            return clonePressureControllerOperation != null
                && (!clonePressureControllerOperation.Equals(pressureControllerCtl.GetPairPartner(actor)));
        }

        /// <summary>
        /// The mode is set before LoadData, so LoadData takes the new-record branch. Its result
        /// goes to SetEditable and is then displayed.
        /// </summary>
        protected override Task AddNewEntryAsync()
        {
            SetNewEditMode(true);
            SetEditable(LoadData());
            DisplayData();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The footer buttons show a loaded state only while a clone exists.
        /// </summary>
        public override void SetNewEditMode(bool state)
        {
            base.SetNewEditMode(state);
            SetButtonFooter(clonePressureController != null, state);
        }

        /// <summary>
        /// Asks for confirmation first and deletes the main controller. On success the clone is
        /// dropped. If there is no menu, or its tile could not be removed, the form and footer are
        /// hidden here. Either way the save message is shown.
        /// </summary>
        protected override async Task DeleteDataAsync()
        {
            if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN
                || clonePressureController == null)
            {
                return;
            }

            if (await FormUtils.AskDeleteAsync(Util.EnumTranslate(FormConnectorEnum.PRESSURE_CONTROLLER),
                    pressureControllerCtl, clonePressureController))
            {
                if (pressureControllerCtl.Delete(clonePressureController, null))
                {
                    clonePressureController = null;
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
        /// The toolkit generates a public property for each such field and the partial On...Changed
        /// hooks used further down.
        /// </summary>
        [ObservableProperty]
        private string _edtDescription;

        [ObservableProperty]
        private string _cmbxPressureControllerType;
        [ObservableProperty]
        private SmartProduct _cmbxPressureSensor;
        [ObservableProperty]
        private SmartProduct _cmbxPressureSensorOperation;
        [ObservableProperty]
        private SmartProduct _cmbxTemperatureSensor;
        [ObservableProperty]
        private SmartProduct _cmbxEmptyIndicatorKeg;
        [ObservableProperty]
        private SmartProduct _cmbxEmptyIndicatorTap;
        [ObservableProperty]
        private string _cmbxCO2;

        [ObservableProperty]
        private string _nmSaturationPress1Degrees;
        [ObservableProperty]
        private string _nmSaturationPress1Mbar;
        [ObservableProperty]
        private string _nmSaturationPress2Degrees;
        [ObservableProperty]
        private string _nmSaturationPress2Mbar;
        [ObservableProperty]
        private string _nmOverPressStandbyMbar;
        [ObservableProperty]
        private string _nmOverPressIdleMbar;
        [ObservableProperty]
        private string _nmOverPressLowMbar;
        [ObservableProperty]
        private string _nmOverPressHighMbar;
        [ObservableProperty]
        private string _nmStartFlowMl;
        [ObservableProperty]
        private string _nmHighFlowMl;
        [ObservableProperty]
        private string _nmRunTimePressIncrMbar;
        [ObservableProperty]
        private string _nmRunTimePressMaxMbar;
        [ObservableProperty]
        private string _nmDrinkTemperatureDegrees;

        /// <summary>
        /// Fixed label texts read from the text resources on each access.
        /// </summary>
        public string LblDescription => Ausgabetexte.Description;
        public string LblEmptyIndicatorKeg => Ausgabetexte.EmptyIndicatorKeg;
        public string LblPressureSensorOperation => Ausgabetexte.PressureSensorOperation;
        public string LblTemperatureSensor => Ausgabetexte.TemperatureSensor;
        public string LblPressureControllerType => Ausgabetexte.PressureControllerType;
        public string LblSaturationPress1Degrees => Ausgabetexte.SaturationPress1Degrees;
        public string LblSaturationPress1Mbar => Ausgabetexte.SaturationPress1Mbar;
        public string LblSaturationPress2Degrees => Ausgabetexte.SaturationPress2Degrees;
        public string LblSaturationPress2Mbar => Ausgabetexte.SaturationPress2Mbar;
        public string LblOverPressStandbyMbar => Ausgabetexte.OverPressStandbyMbar;
        public string LblOverPressIdleMbar => Ausgabetexte.OverPressIdleMbar;
        public string LblOverPressLowMbar => Ausgabetexte.OverPressLowMbar;
        public string LblOverPressHighMbar => Ausgabetexte.OverPressHighMbar;
        public string LblStartFlowMl => Ausgabetexte.StartFlowMl;
        public string LblHighFlowMl => Ausgabetexte.HighFlowMl;
        public string LblRunTimePressIncrMbar => Ausgabetexte.RunTimePressIncrMbar;
        public string LblRunTimePressMaxMbar => Ausgabetexte.RunTimePressMaxMbar;
        public string LblDrinkTemperatureDegrees => Ausgabetexte.Average + " " + Ausgabetexte.DrinkTemperature;
        public string LblCo2 => V2Texte.MK_Co2Gehalt;
        /// <summary>
        /// The "Me" labels show each range helper's allowed range as text.
        /// </summary>
        public string LblSaturationPress1DegreesMe => SaturationPress1Degrees.GetNumericRangeText();
        public string LblSaturationPress1MbarMe => SaturationPress1Mbar.GetNumericRangeText();
        public string LblSaturationPress2DegreesMe => SaturationPress2Degrees.GetNumericRangeText();
        public string LblSaturationPress2MbarMe => SaturationPress2Mbar.GetNumericRangeText();
        public string LblOverPressStandbyMbarMe => OverPressStandbyMbar.GetNumericRangeText();
        public string LblOverPressIdleMbarMe => OverPressIdleMbar.GetNumericRangeText();
        public string LblOverPressLowMbarMe => OverPressLowMbar.GetNumericRangeText();
        public string LblOverPressHighMbarMe => OverPressHighMbar.GetNumericRangeText();
        public string LblStartFlowMlMe => StartFlowMl.GetNumericRangeText();
        public string LblHighFlowMlMe => HighFlowMl.GetNumericRangeText();
        public string LblRunTimePressIncrMbarMe => RunTimePressIncrMbar.GetNumericRangeText();
        public string LblRunTimePressMaxMbarMe => RunTimePressMaxMbar.GetNumericRangeText();
        public string LblDrinkTemperatureDegreesMe => DrinkTemperatureDegrees.GetNumericRangeText();

        /// <summary>
        /// Labels that DisplayData, ResetData and UpdatePressureControllerTypeUi change at run
        /// time.
        /// </summary>
        [ObservableProperty]
        private string _lblPressureValve;
        [ObservableProperty]
        private string _lblPressureValve2;
        [ObservableProperty]
        private string _lblPressureValveInfo;
        [ObservableProperty]
        private string _lblPressureValveInfo2;
        [ObservableProperty]
        private string _lblPressureSensor;
        [ObservableProperty]
        private string _lblEmptyIndicatorTap;

        /// <summary>
        /// Visibility of the whole form. It is set false when no record is selected or after a
        /// delete, and true in DisplayData.
        /// </summary>
        [ObservableProperty]
        private bool _tlpGlobalVisible;
        [ObservableProperty]
        private bool _typeVisible;
        [ObservableProperty]
        private bool _typeEnabled;
        [ObservableProperty]
        private bool _pairedVisible;
        [ObservableProperty]
        private bool _emptyIndicatorKegVisible;
        [ObservableProperty]
        private bool _startFlowVisible;

        /// <summary>
        /// Default to enabled until UpdatePressureControllerTypeUi or CalcPressure sets them.
        /// </summary>
        [ObservableProperty]
        private bool _overPressStandbyEnabled = true;
        [ObservableProperty]
        private bool _runTimePressEnabled = true;
        [ObservableProperty]
        private bool _saturationMbarEnabled = true;

        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        /// <summary>
        /// Toggles pair mode. Index 1 sets the main controller to STAND_BY, creates an OPERATION
        /// controller for the module and fills its sensor list; any other entry returns to STANDARD
        /// and drops the partner. UpdateData runs before DisplayData so that edits in other fields
        /// reach the clone and are not overwritten by the redisplay.
        /// </summary>
        partial void OnCmbxPressureControllerTypeChanged(string value)
        {
            if (suppressEvents || clonePressureController == null || value == null)
            {
                return;
            }

            if (TypeItems.IndexOf(value) == 1)
            {
                clonePressureController.Type = PressureControllerTypeEnum.STAND_BY;
                clonePressureControllerOperation = new PressureController(GetActModuleNr())
                {
                    Type = PressureControllerTypeEnum.OPERATION,
                };
                Fill(PressureSensorOperationItems, pressureControllerCtl.GetPressureSensorList(clonePressureControllerOperation));
            }
            else
            {
                clonePressureController.Type = PressureControllerTypeEnum.STANDARD;
                clonePressureControllerOperation = null;
            }
            UpdateData();
            DisplayData();
        }

        /// <summary>
        /// In new-record mode, a keg indicator chosen by the user is also selected as the tap
        /// indicator, unless IsFwLineNumber is true for its number. If the tap list has no equal
        /// item, Finde returns null and the tap selection is cleared.
        /// </summary>
        partial void OnCmbxEmptyIndicatorKegChanged(SmartProduct value)
        {
            if (value is EmptyIndicator am
                && NeuAnlageModus
                && !suppressEvents
                && !MuxEmptyIndicator.IsFwLineNumber(am.Number))
            {
                CmbxEmptyIndicatorTap = Finde(EmptyIndicatorTapItems, am);
            }
        }

        /// <summary>
        /// A new CO2 choice and each edit of a saturation temperature trigger CalcPressure.
        /// </summary>
        partial void OnCmbxCO2Changed(string value)
        {
            if (!suppressEvents)
            {
                CalcPressure();
            }
        }

        partial void OnNmSaturationPress1DegreesChanged(string value)
        {
            if (!suppressEvents)
            {
                CalcPressure();
            }
        }

        partial void OnNmSaturationPress2DegreesChanged(string value)
        {
            if (!suppressEvents)
            {
                CalcPressure();
            }
        }

        /// <summary>
        /// Marks the drink temperature as edited by hand, so UpdateData writes it back.
        /// </summary>
        partial void OnNmDrinkTemperatureDegreesChanged(string value)
        {
            if (!suppressEvents)
            {
                drinkTemperatureDegreesChanged = true;
            }
        }

        private void CalcPressure()
        {
            bool sperre = false;
            if (CmbxCO2 != null && clonePressureController != null)
            {
                UpdateData();
                double co2 = Co2Items.IndexOf(CmbxCO2) == CO2_FREE_INPUT_INDEX ? 0 : FormUtils.ToDouble(CmbxCO2, 0);
                if (co2 != 0)
                {
                    SaturationPress1Mbar.SetValue(initPressureController.GetPressureBar(SaturationPress1Degrees.Value, co2));
                    SaturationPress2Mbar.SetValue(initPressureController.GetPressureBar(SaturationPress2Degrees.Value, co2));
                    // Blocks the change hooks while the computed text is written into the bound
                    // mbar fields.
                    suppressEvents = true;
                    try
                    {
                        NmSaturationPress1Mbar = SaturationPress1Mbar.Value.ToString("F2");
                        NmSaturationPress2Mbar = SaturationPress2Mbar.Value.ToString("F2");
                    }
                    finally
                    {
                        suppressEvents = false;
                    }

                    sperre = true;
                }
            }

            // Also reached with no CO2 selection or no clone, which leaves the mbar fields
            // enabled.
            SaturationMbarEnabled = !sperre;
        }

        /// <summary>
        /// Comparison key: the integer key of the product's DBKey. Any null along the chain gives
        /// int.MinValue, so "no selection" and a product without a key compare equal.
        /// </summary>
        internal static int faw(SmartProduct p)
        {
            return p?.DBKey?.Key1?.KeyInt32 ?? int.MinValue;
        }

        /// <summary>
        /// The pressure buttons pass a pressure sensor type with the keg subtype; the third flag
        /// marks a pressure sensor and the fourth the operation controller.
        /// </summary>
        public async Task BtnAddPressureSensorAsync()
        {
            await AddSensorAsync(clonePressureController, SensorTypeEnum.PRESSURE_HU_505_4, SensorSubType.DruckGetränkefass, true, false);
        }

        public async Task BtnAddPressureSensorOperationAsync()
        {
            await AddSensorAsync(clonePressureControllerOperation, SensorTypeEnum.PRESSURE_HU_505_4, SensorSubType.DruckGetränkefass, true, true);
        }

        public async Task BtnAddTemperatureSensorAsync()
        {
            await AddSensorAsync(clonePressureController, SensorTypeEnum.TEMPERATURE_KTY_81, SensorSubType.TemperaturSonstiges, false, false);
        }

        /// <summary>
        /// Opens the sensor popup for a new sensor linked to the given controller. The controller
        /// is null for the operation buttons outside pair mode, and then nothing happens. The
        /// operation flag takes precedence over the pressure flag when choosing which list to
        /// refill and select in.
        /// </summary>
        private async Task AddSensorAsync(PressureController regler, SensorTypeEnum typ, SensorSubType subTyp, bool druck, bool betrieb)
        {
            if (regler == null)
            {
                return;
            }

            // UpdateData runs first so the popup and the later redisplay see the current input.
            // The raw description text is then copied onto the controller.
            UpdateData();
            regler.Description = EdtDescription;
            UcCanSensorViewModel uc = new UcCanSensorViewModel(typ, subTyp, regler);
            if (await TaltanorPopupFenster.ZeigeAsync(uc, Ausgabetexte.Sensor))
            {
                SmartProduct produkt = uc.PopupErgebnis;
                if (produkt is CanSensor sensor)
                {
                    if (betrieb)
                    {
                        Fill(PressureSensorOperationItems, pressureControllerCtl.GetPressureSensorList(clonePressureControllerOperation));
                    }
                    else if (druck)
                    {
                        Fill(PressureSensorItems, pressureControllerCtl.GetPressureSensorList(clonePressureController));
                    }
                    else
                    {
                        Fill(TemperatureSensorItems, pressureControllerCtl.GetTemperatureSensorList(clonePressureController));
                    }

                    // DisplayData resets every combo box to the clone's values, so the new sensor
                    // is selected afterwards. It is matched by comparing the list items' integer
                    // key with the sensor's Id.
                    DisplayData();
                    SmartProduct auswahl = (betrieb ? PressureSensorOperationItems : druck ? PressureSensorItems : TemperatureSensorItems)
                        .FirstOrDefault(x => x.DBKey.Key1.KeyInt32 == sensor.Id);
                    if (betrieb)
                    {
                        CmbxPressureSensorOperation = auswahl;
                    }
                    else if (druck)
                    {
                        CmbxPressureSensor = auswahl;
                    }
                    else
                    {
                        CmbxTemperatureSensor = auswahl;
                    }
                }
            }
        }

        /// <summary>
        /// Each edit button passes its current selection; no selection, or an item that is not a
        /// CanSensor, does nothing.
        /// </summary>
        public Task BtnEditPressureSensorAsync()
        {
            return EditSensorAsync(CmbxPressureSensor as CanSensor, clonePressureController, true, false);
        }

        public Task BtnEditPressureSensorOperationAsync()
        {
            return EditSensorAsync(CmbxPressureSensorOperation as CanSensor, clonePressureControllerOperation, true, true);
        }

        public Task BtnEditTemperatureSensorAsync()
        {
            return EditSensorAsync(CmbxTemperatureSensor as CanSensor, clonePressureController, false, false);
        }

        /// <summary>
        /// Opens the popup for an existing sensor. After it is confirmed, a pressure sensor edit on
        /// a stored record also calls PersistPressureValve for that controller. The matching list
        /// is then refilled, and DisplayData restores the selections that UpdateData put into the
        /// clone before the popup.
        /// </summary>
        private async Task EditSensorAsync(CanSensor canSensor, PressureController regler, bool druck, bool betrieb)
        {
            if (canSensor == null || regler == null)
            {
                return;
            }

            UpdateData();
            UcCanSensorViewModel uc = new UcCanSensorViewModel(canSensor);
            if (await TaltanorPopupFenster.ZeigeAsync(uc, Ausgabetexte.Sensor))
            {
                if (druck && !NeuAnlageModus)
                {
                    pressureControllerCtl.PersistPressureValve(regler);
                }

                if (betrieb)
                {
                    Fill(PressureSensorOperationItems, pressureControllerCtl.GetPressureSensorList(clonePressureControllerOperation));
                }
                else if (druck)
                {
                    Fill(PressureSensorItems, pressureControllerCtl.GetPressureSensorList(clonePressureController));
                }
                else
                {
                    Fill(TemperatureSensorItems, pressureControllerCtl.GetTemperatureSensorList(clonePressureController));
                }

                DisplayData();
            }
        }

        /// <summary>
        /// The flag passed below means keg when true and tap when false.
        /// </summary>
        public Task BtnAddEmptyIndicatorKegAsync()
        {
            return AddEmptyIndicatorAsync(true);
        }

        public Task BtnAddEmptyIndicatorTapAsync()
        {
            return AddEmptyIndicatorAsync(false);
        }

        /// <summary>
        /// Creates a new empty indicator in a popup and selects it in the keg or tap combo box.
        /// Both lists are refilled after creation, because the same indicator can appear in both.
        /// </summary>
        private async Task AddEmptyIndicatorAsync(bool keg)
        {
            if (clonePressureController == null)
            {
                return;
            }

            UpdateData();
            // A blank description gives null. From version 66 on, the trimmed description is used
            // as is; before that the keg or tap text is appended, so "Line A " for a keg becomes
            // "Line A" plus a space and the keg text.
            string desc = string.IsNullOrWhiteSpace(EdtDescription)
                ? null
                : isV66Plus
                    ? EdtDescription.Trim()
                    : EdtDescription.Trim() + " " + (keg ? Ausgabetexte.Keg : Ausgabetexte.Tap);
            // A new beverage line for the module carries the indicator; the indicator is created
            // for that line and then stored on it.
            BeverageLine beverageLine = new BeverageLine(clonePressureController.ModuleNr);
            EmptyIndicator emptyIndicator = InitDataManager.Instance.InitEmptyIndicator(clonePressureController.ModuleNr, beverageLine, desc);
            beverageLine.EmptyIndicator = emptyIndicator;

            UcEmptyIndicatorViewModel uc = new UcEmptyIndicatorViewModel(beverageLine, true);
            if (await TaltanorPopupFenster.ZeigeAsync(uc, Ausgabetexte.EmptyIndicator))
            {
                SmartProduct produkt = uc.PopupErgebnis;
                if (produkt is EmptyIndicator neu)
                {
                    Fill(EmptyIndicatorKegItems, pressureControllerCtl.GetEmptyIndicatorList(clonePressureController, true));
                    Fill(EmptyIndicatorTapItems, pressureControllerCtl.GetEmptyIndicatorList(clonePressureController, false));
                    DisplayData();
                    // Selected after DisplayData, which would otherwise reset the selection; the
                    // new indicator is matched by its Id.
                    SmartProduct auswahl = (keg ? EmptyIndicatorKegItems : EmptyIndicatorTapItems)
                        .FirstOrDefault(x => x.DBKey.Key1.KeyInt32 == neu.Id);
                    if (keg)
                    {
                        CmbxEmptyIndicatorKeg = auswahl;
                    }
                    else
                    {
                        CmbxEmptyIndicatorTap = auswahl;
                    }
                }
            }
        }

        public Task BtnEditEmptyIndicatorKegAsync()
        {
            return EditEmptyIndicatorAsync(CmbxEmptyIndicatorKeg as EmptyIndicator);
        }

        public Task BtnEditEmptyIndicatorTapAsync()
        {
            return EditEmptyIndicatorAsync(CmbxEmptyIndicatorTap as EmptyIndicator);
        }

        /// <summary>
        /// Opens an existing empty indicator in edit mode. It uses the first tap layout found for
        /// the indicator, or wraps it in a new beverage line for its module when there is none. On
        /// confirm, both indicator lists are refilled and the form is redisplayed from the clone.
        /// </summary>
        private async Task EditEmptyIndicatorAsync(EmptyIndicator emptyIndicator)
        {
            if (emptyIndicator == null)
            {
                return;
            }

            UpdateData();
            TapLayout belegung = GetDataLoader().GetTapLayoutCtl().GetTapLayouts(emptyIndicator).FirstOrDefault();
            BeverageLine beverageLine = belegung == null
                ? new BeverageLine(emptyIndicator.ModuleNr) { EmptyIndicator = emptyIndicator }
                : new BeverageLine(belegung);
            UcEmptyIndicatorViewModel uc = new UcEmptyIndicatorViewModel(beverageLine, false);
            if (await TaltanorPopupFenster.ZeigeAsync(uc, Ausgabetexte.Sensor))
            {
                Fill(EmptyIndicatorKegItems, pressureControllerCtl.GetEmptyIndicatorList(clonePressureController, true));
                Fill(EmptyIndicatorTapItems, pressureControllerCtl.GetEmptyIndicatorList(clonePressureController, false));
                DisplayData();
            }
        }
    }
}
