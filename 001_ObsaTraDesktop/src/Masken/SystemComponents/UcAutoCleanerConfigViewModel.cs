/*
 * Edits the single auto-cleaner configuration allowed for each module, holding it as a working
 * copy that the form fields are copied into and out of. LoadData gets either a new record for the
 * active module or a clone of the stored one, DisplayData turns it into text and dropdown values,
 * and UpdateData parses the fields back before DataChanged, SaveData or the flow-counter popup use
 * it. Three copies are kept: the working copy, the stored record for change detection, and a start
 * snapshot for field highlighting. ResetData and AddNewEntryAsync drive the load, show and footer
 * steps in that order, and the dropdown change hooks keep the copy in step between them.
 */
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Tools;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    /// <summary>
    /// Maske für <see cref="AutoCleanerConfig"/>; je Modul höchstens eine Konfiguration.
    /// </summary>
    public partial class UcAutoCleanerConfigViewModel : MaskeViewModel
    {
        private readonly AutoCleanerConfigCtl autoCleanerConfigCtl;
        private readonly FlowCounterCtl flowCounterCtl;
        /// <summary>
        /// Working copy that the fields are written into; null when no record is shown or after an
        /// insert or delete.
        /// </summary>
        private AutoCleanerConfig? cloneConfig;
        /// <summary>
        /// Record as stored, compared with the working copy in DataChanged; null in new-entry mode
        /// because nothing is stored yet.
        /// </summary>
        private AutoCleanerConfig? SmartProductCompare;
        /// <summary>
        /// Second clone taken at load time; the constructor's FeldVerfolgen lambdas compare the
        /// working copy against it to mark edited fields.
        /// </summary>
        private AutoCleanerConfig? trackerStart;
        /// <summary>
        /// True only while DisplayData fills the controls, so OnDrpCanNodeChanged ignores the
        /// values set during filling.
        /// </summary>
        private bool _anzeigen;

        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        /// <summary>
        /// Item lists behind the three dropdowns; CanNodes and FlowCounters are rebuilt on every
        /// display, LyeTypeItems only once in the constructor.
        /// </summary>
        public ObservableCollection<CanNode> CanNodes { get; } = new();
        public ObservableCollection<FlowCounter> FlowCounters { get; } = new();
        public ObservableCollection<SelectorItem> LyeTypeItems { get; } = new();

        /// <summary>
        /// The toolkit generates a public property from each of these fields, such as DrpCanNode,
        /// and the partial OnDrpCanNodeChanged and OnDrpLyeTypeChanged hooks further down.
        /// </summary>
        [ObservableProperty]
        private CanNode? _drpCanNode;
        [ObservableProperty]
        private FlowCounter? _drpFlowCounter;
        [ObservableProperty]
        private SelectorItem? _drpLyeType;
        [ObservableProperty]
        private string? _edtMaxWaterFlowMlPerSec;
        [ObservableProperty]
        private string? _edtMaxSodaFlowMlPerSec;
        [ObservableProperty]
        private string? _edtMaxLyeFlowMlPerSec;
        [ObservableProperty]
        private string? _edtLyeContainerVolumeMl;
        [ObservableProperty]
        private string? _edtSupplyAmountMl;
        [ObservableProperty]
        private string? _edtAquastopAmountWaterL;
        [ObservableProperty]
        private string? _edtAquastopAmountSodaL;
        [ObservableProperty]
        private string? _edtInflowRateL10;
        [ObservableProperty]
        private bool _tlpGlobalVisible;
        [ObservableProperty]
        private bool _drpCanNodeEnabled;
        /// <summary>
        /// Starts enabled; ApplyLyeTypeState sets it from the lye type once a record is shown.
        /// </summary>
        [ObservableProperty]
        private bool _lyeContainerFieldsEnabled = true;

        public string LblCanNode => Ausgabetexte.CanNode;
        public string LblFlowCounter => Ausgabetexte.FlowCounter;
        public string LblLyeType => Ausgabetexte.LyeType;
        public string LblMaxWaterFlowMlPerSec => Ausgabetexte.MaxWaterFlowMlPerSec;
        public string LblMaxSodaFlowMlPerSec => Ausgabetexte.MaxSodaFlowMlPerSec;
        public string LblMaxLyeFlowMlPerSec => Ausgabetexte.MaxLyeFlowMlPerSec;
        public string LblLyeContainerVolumeMl => Ausgabetexte.LyeContainerVolumeMl;
        public string LblSupplyAmountMl => Ausgabetexte.SupplyAmountMl;
        public string LblAquastopAmountWaterL => Ausgabetexte.AquastopAmountWaterL;
        public string LblAquastopAmountSodaL => Ausgabetexte.AquastopAmountSodaL;
        public string LblInflowRateL10 => Ausgabetexte.InflowRateL10;

        /// <summary>
        /// Fills the lye-type choices from the enum and registers one change check per tracked
        /// field, pairing a label name with a control name. The CAN node has no check. The lambdas
        /// run later, so they read whichever working copy and snapshot are current at that time.
        /// </summary>
        public UcAutoCleanerConfigViewModel()
        {
            autoCleanerConfigCtl = GetDataLoader().GetAutoCleanerConfigCtl();
            flowCounterCtl = GetDataLoader().GetFlowCounterCtl();
            foreach (SelectorItem item in new Selector(typeof(LyeTypeEnum)).GetSelectors())
            {
                LyeTypeItems.Add(item);
            }
            // Feldmarkierung bei Änderung
            FeldVerfolgen("lblFlowCounter", "drpFlowCounter", () =>
                cloneConfig!.FlowCounter.ToTechStringOrEmpty() != trackerStart!.FlowCounter.ToTechStringOrEmpty());
            FeldVerfolgen("lblLyeType", "drpLyeType", () => cloneConfig!.LyeType != trackerStart!.LyeType);
            FeldVerfolgen("lblMaxWaterFlowMlPerSec", "edtMaxWaterFlowMlPerSec",
                () => cloneConfig!.MaxWaterFlowMlPerSec != trackerStart!.MaxWaterFlowMlPerSec);
            FeldVerfolgen("lblMaxSodaFlowMlPerSec", "edtMaxSodaFlowMlPerSec",
                () => cloneConfig!.MaxSodaFlowMlPerSec != trackerStart!.MaxSodaFlowMlPerSec);
            FeldVerfolgen("lblMaxLyeFlowMlPerSec", "edtMaxLyeFlowMlPerSec",
                () => cloneConfig!.MaxLyeFlowMlPerSec != trackerStart!.MaxLyeFlowMlPerSec);
            FeldVerfolgen("lblLyeContainerVolumeMl", "edtLyeContainerVolumeMl",
                () => cloneConfig!.LyeContainerVolumeMl != trackerStart!.LyeContainerVolumeMl);
            FeldVerfolgen("lblSupplyAmountMl", "edtSupplyAmountMl", () => cloneConfig!.SupplyAmountMl != trackerStart!.SupplyAmountMl);
            FeldVerfolgen("lblAquastopAmountWaterL", "edtAquastopAmountWaterL",
                () => cloneConfig!.AquastopAmountWaterL != trackerStart!.AquastopAmountWaterL);
            FeldVerfolgen("lblAquastopAmountSodaL", "edtAquastopAmountSodaL",
                () => cloneConfig!.AquastopAmountSodaL != trackerStart!.AquastopAmountSodaL);
            FeldVerfolgen("lblInflowRateL10", "edtInflowRateL10", () => cloneConfig!.InflowRateL10 != trackerStart!.InflowRateL10);
        }

        /// <summary>Datensatz gehört einem anderen Modul als dem aktiven.</summary>
        private bool IsForeignModuleData() => !NeuAnlageModus && cloneConfig != null && cloneConfig.ModuleNr != GetActModuleNr();

        /// <summary>
        /// The New button is offered only while the active module has no configuration, and Delete
        /// is hidden for a record of another module.
        /// </summary>
        private void SetFooterButton()
        {
            SetButtonFooter(cloneConfig != null, NeuAnlageModus);
            if (!NeuAnlageModus)
            {
                NeuSichtbar = !autoCleanerConfigCtl.ModuleHasConfig(GetActModuleNr());
                if (IsForeignModuleData())
                    LoeschenSichtbar = false;
            }
        }

        /// <summary>
        /// Leaves new-entry mode before loading so LoadData reads the stored record by key. The
        /// footer is set last because it depends on both the loaded copy and the mode.
        /// </summary>
        public override void ResetData()
        {
            SetNewEditMode(false);
            SetEditable(LoadData());
            DisplayData();
            SetFooterButton();
        }

        /// <summary>
        /// Warns and returns without changing the mode when the module already has a configuration.
        /// Otherwise it shows the panel and runs the same load, show and footer steps as ResetData
        /// in new-entry mode.
        /// </summary>
        protected override async Task AddNewEntryAsync()
        {
            if (autoCleanerConfigCtl.ModuleHasConfig(GetActModuleNr()))
            {
                await Dialog.ZeigeAsync(Ausgabetexte.AutoCleanerConfigOnlyOnePerModule, Ausgabetexte.Warning, DialogKnoepfe.Ok);
                return;
            }
            SetNewEditMode(true);
            TlpGlobalVisible = true;
            SetEditable(LoadData());
            DisplayData();
            SetFooterButton();
        }

        /// <summary>
        /// In edit mode the working copy is a clone, so field edits never touch the reservoir's
        /// object until SaveData. An empty key hides the panel and yields no record.
        /// </summary>
        protected override SmartProduct? LoadData()
        {
            if (NeuAnlageModus)
            {
                cloneConfig = autoCleanerConfigCtl.InitNewSmartProduct(GetActModuleNr());
                SmartProductCompare = null;
            }
            else
            {
                if (FormConnector!.DBKeyIsEmpty())
                {
                    cloneConfig = null;
                    TlpGlobalVisible = false;
                    return null;
                }
                SmartProductCompare = autoCleanerConfigCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true)!;
                cloneConfig = AutoCleanerConfig.Clone(SmartProductCompare);
            }
            // The snapshot is a separate clone, so later edits to the working copy do not move the
            // highlight baseline.
            trackerStart = cloneConfig == null ? null : AutoCleanerConfig.Clone(cloneConfig);
            return cloneConfig;
        }

        protected override void DisplayData()
        {
            if (cloneConfig == null)
            {
                TlpGlobalVisible = false;
                return;
            }
            _anzeigen = true;
            try
            {
                TlpGlobalVisible = true;
                FillDrpCanNode();
                FillDrpFlowCounter();
                // An enum value with no matching item falls back to the item with Id 0.
                DrpLyeType = LyeTypeItems.FirstOrDefault(x => x.Id == (int)cloneConfig.LyeType)
                             ?? LyeTypeItems.FirstOrDefault(x => x.Id == 0)!;
                ApplyLyeTypeState();
                // Values are converted by the named helpers and formatted with one decimal, for
                // example 2.34 is shown as "2.3". The two aquastop amounts are shown as plain
                // integers without conversion.
                EdtMaxWaterFlowMlPerSec = cloneConfig.MaxWaterFlowMlPerSec.MlPerSecToLitersPerMinute().ToString("0.0");
                EdtMaxSodaFlowMlPerSec = cloneConfig.MaxSodaFlowMlPerSec.MlPerSecToLitersPerMinute().ToString("0.0");
                EdtMaxLyeFlowMlPerSec = cloneConfig.MaxLyeFlowMlPerSec.MlPerSecToLitersPerMinute().ToString("0.0");
                EdtLyeContainerVolumeMl = cloneConfig.LyeContainerVolumeMl.MlToLiters().ToString("0.0");
                EdtSupplyAmountMl = cloneConfig.SupplyAmountMl.MlToLiters().ToString("0.0");
                EdtAquastopAmountWaterL = cloneConfig.AquastopAmountWaterL.ToString();
                EdtAquastopAmountSodaL = cloneConfig.AquastopAmountSodaL.ToString();
                EdtInflowRateL10 = cloneConfig.InflowRateL10.L10ToLiters().ToString("0.0");
                // Validation and header information are only produced for existing records, not
                // during new entry.
                if (!NeuAnlageModus)
                {
                    TaltanorMessageContainer container = new TaltanorMessageContainer("AutoCleanerConfig");
                    FormConnector!.Validate(cloneConfig, container);
                    SetHeaderInfo(container, cloneConfig);
                }
            }
            finally
            {
                // Reset in finally so an exception while filling cannot leave the CAN-node hook
                // disabled.
                _anzeigen = false;
            }
        }

        /// <summary>
        /// In new-entry mode it offers the nodes still available for the module and preselects the
        /// first. Because _anzeigen suppresses the change hook during display, the node is written
        /// into the copy directly here. With no available node the copy keeps none, and SaveData
        /// then warns.
        /// </summary>
        private void FillDrpCanNode()
        {
            DrpCanNode = null;
            CanNodes.Clear();

            if (NeuAnlageModus)
            {
                foreach (CanNode canNode in autoCleanerConfigCtl.GetCanNodesAvailableToUse(GetActModuleNr()))
                {
                    CanNodes.Add(canNode);
                }
                DrpCanNodeEnabled = true;
                DrpCanNode = CanNodes.FirstOrDefault();
                if (DrpCanNode != null)
                    cloneConfig!.SetCanNode(DrpCanNode);
            }
            else
            {
                // Existing records show only their own node and the dropdown is disabled, so the
                // node cannot be changed after creation.
                if (cloneConfig!.CanNode != null)
                {
                    CanNodes.Add(cloneConfig.CanNode);
                    DrpCanNode = cloneConfig.CanNode;
                }
                DrpCanNodeEnabled = false;
            }
        }

        /// <summary>
        /// Lists the counters of the record's module and selects the one with the record's counter
        /// Id, else the first, else none. The choice reaches the copy only in UpdateData.
        /// </summary>
        private void FillDrpFlowCounter()
        {
            DrpFlowCounter = null;
            FlowCounters.Clear();
            foreach (FlowCounter counter in flowCounterCtl.GetReservoir().GetSmartProducts(cloneConfig!.ModuleNr))
            {
                FlowCounters.Add(counter);
            }
            FlowCounter? selected = cloneConfig!.FlowCounter == null
                ? null
                : FlowCounters.FirstOrDefault(x => x.Id == cloneConfig.FlowCounter.Id);
            selected ??= FlowCounters.FirstOrDefault();
            DrpFlowCounter = selected;
        }

        private void ApplyLyeTypeState()
        {
            // Uses the dropdown value when set, else the record's value, else a lye doser, so the
            // container fields get a defined state before any selection exists.
            LyeTypeEnum lyeType = DrpLyeType?.Id != null
                ? (LyeTypeEnum)DrpLyeType.Id
                : cloneConfig?.LyeType ?? LyeTypeEnum.DOSATRON_LYE_DOSER;
            // Runs from DisplayData and from every lye-type change, including those made during
            // display, because OnDrpLyeTypeChanged is not gated by _anzeigen.
            LyeContainerFieldsEnabled = MuxAutoCleaning.LyeContainerFieldsEnabled(lyeType);
        }

        /// <summary>
        /// Without a dropdown selection the copy keeps its flow counter and lye type. Aquastop text
        /// that is not an integer becomes 0, so "7" gives 7 and "7.5" or an empty field give 0. The
        /// CAN node is not copied here; it is set while filling or in OnDrpCanNodeChanged.
        /// </summary>
        protected override void UpdateData()
        {
            if (cloneConfig == null)
                return;

            if (DrpFlowCounter != null)
                cloneConfig.SetFlowCounter(DrpFlowCounter);

            cloneConfig.LyeType = DrpLyeType != null ? (LyeTypeEnum)DrpLyeType.Id : cloneConfig.LyeType;
            cloneConfig.MaxWaterFlowMlPerSec = EdtMaxWaterFlowMlPerSec.ParseLitersPerMinuteToMlPerSec();
            cloneConfig.MaxSodaFlowMlPerSec = EdtMaxSodaFlowMlPerSec.ParseLitersPerMinuteToMlPerSec();
            cloneConfig.MaxLyeFlowMlPerSec = EdtMaxLyeFlowMlPerSec.ParseLitersPerMinuteToMlPerSec();
            cloneConfig.LyeContainerVolumeMl = EdtLyeContainerVolumeMl.ParseLitersToMl();
            cloneConfig.SupplyAmountMl = EdtSupplyAmountMl.ParseLitersToMl();
            cloneConfig.AquastopAmountWaterL = int.TryParse(EdtAquastopAmountWaterL, out int w) ? w : 0;
            cloneConfig.AquastopAmountSodaL = int.TryParse(EdtAquastopAmountSodaL, out int s) ? s : 0;
            cloneConfig.InflowRateL10 = EdtInflowRateL10.ParseLitersToL10();
        }

        /// <summary>
        /// Reports no change when there is no connector or copy, when an existing record has no
        /// key, or for another module's record. UpdateData runs first, so calling it also refreshes
        /// the copy from the fields.
        /// </summary>
        public override bool DataChanged()
        {
            if (FormConnector == null || cloneConfig == null || (FormConnector.DBKey == null && !NeuAnlageModus))
                return false;
            if (IsForeignModuleData())
                return false;
            UpdateData();
            return !cloneConfig.Equals(SmartProductCompare);
        }

        /// <summary>
        /// Neither a missing CAN node nor an Id of int.MinValue gets past here; both show the same
        /// missing-CAN-node warning. The dialog is not awaited, so false is returned while it is
        /// still open. Invalid data returns false here with no further message.
        /// </summary>
        public override bool SaveData()
        {
            if (cloneConfig == null || IsForeignModuleData())
                return false;
            UpdateData();
            if (cloneConfig.CanNode == null || cloneConfig.Id == int.MinValue)
            {
                Dialog.ZeigeAsync(Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.CanNode), Ausgabetexte.Warning, DialogKnoepfe.Ok);
                return false;
            }
            bool erfolg = false;
            if (DataValid())
            {
                erfolg = NeuAnlageModus
                    ? autoCleanerConfigCtl.Insert(cloneConfig)
                    : autoCleanerConfigCtl.Update(cloneConfig, cloneConfig.DBKey);
                if (!erfolg && NeuAnlageModus)
                    return false;
                // Reloads the stored record by DBKey even when Update returned false, so
                // the preset and tile reflect what the reservoir actually holds.
                SmartProduct smartProduct = autoCleanerConfigCtl.GetReservoir().GetSmartProduct(cloneConfig.DBKey, true)!;
                FormConnector!.SetSmartProductPreset(smartProduct);
                RefreshAutoCleaningProgramTreeIcon();
                // After an insert the copy is dropped, new-entry mode ends and a tile is added for
                // the stored record. After an update the connector gets the stored record and the
                // form reloads through ResetData.
                if (NeuAnlageModus)
                {
                    cloneConfig = null;
                    SetNewEditMode(false);
                    Menue?.NeueKachel(smartProduct);
                    return erfolg;
                }
                else
                {
                    FormConnector.Update(smartProduct);
                    ResetData();
                }
            }
            return erfolg;
        }

        /// <summary>
        /// Takes the connector's grandparent node, or its parent when there is no grandparent, and
        /// revalidates its AUTOCLEANING_PROGRAM child so that tree node reflects the changed
        /// configuration.
        /// </summary>
        private void RefreshAutoCleaningProgramTreeIcon()
        {
            MenueKnoten? autoCleaningNode = FormConnector!.GetParent()?.GetParent() ?? FormConnector.GetParent();
            MenueKnoten? programNode = autoCleaningNode?.TreeChilds?.FirstOrDefault(x => x.FormConnectorEnum == FormConnectorEnum.AUTOCLEANING_PROGRAM);
            programNode?.ValidateTreeNode();
        }

        /// <summary>
        /// No record counts as valid; otherwise the base overload checks the copy.
        /// </summary>
        protected override bool DataValid()
        {
            return cloneConfig == null || DataValid(cloneConfig);
        }

        /// <summary>
        /// Deletes only after the user confirms and the delete succeeds. If no tile can be removed,
        /// the panel and footer buttons are hidden instead.
        /// </summary>
        protected override async Task DeleteDataAsync()
        {
            if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneConfig == null)
                return;
            if (IsForeignModuleData())
                return;
            if (await FormUtils.AskDeleteAsync(FormConnectorEnum.AUTOCLEANING_CONFIG.EnumTranslate(), autoCleanerConfigCtl, cloneConfig)
                && autoCleanerConfigCtl.Delete(cloneConfig))
            {
                cloneConfig = null;
                if (Menue == null || !Menue.EntferneKachel(this.FormConnector))
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                }
                RefreshAutoCleaningProgramTreeIcon();
                DatenGespeichertMelden();
            }
        }

        /// <summary>
        /// Copies the fields into the copy first, because the new counter is set up from it for a
        /// temporary line of the module. Nothing is stored if the popup is cancelled. On confirm
        /// the counter is stored, attached to the copy and the list is rebuilt, which selects it by
        /// Id.
        /// </summary>
        public async Task BtnAddFlowCounterAsync()
        {
            if (cloneConfig == null)
                return;
            UpdateData();
            BeverageLine beverageLine = new BeverageLine(cloneConfig.ModuleNr);
            beverageLine.FlowCounter = InitDataManager.Instance.InitAutoCleanerFlowCounter(cloneConfig, beverageLine);
            if (await TaltanorPopupFenster.ZeigeAsync(new UcFlowCounterViewModel(beverageLine, true), Ausgabetexte.FlowCounter))
            {
                flowCounterCtl.Alter(beverageLine.FlowCounter);
                cloneConfig.SetFlowCounter(beverageLine.FlowCounter);
                FillDrpFlowCounter();
            }
        }

        /// <summary>
        /// Ignores empty selections, a missing copy and values set while DisplayData runs; a user
        /// choice sets the node on the copy and rebuilds the flow-counter list.
        /// </summary>
        partial void OnDrpCanNodeChanged(CanNode? value)
        {
            if (value == null || cloneConfig == null || _anzeigen)
                return;
            cloneConfig.SetCanNode(value);
            FillDrpFlowCounter();
        }

        partial void OnDrpLyeTypeChanged(SelectorItem? value)
        {
            ApplyLyeTypeState();
        }
    }
}
