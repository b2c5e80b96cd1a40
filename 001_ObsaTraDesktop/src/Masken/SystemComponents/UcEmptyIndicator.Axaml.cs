/*
 * Edits one empty-indicator record as a bindable view model. LoadData reads the stored record into
 * cloneEmptyIndicator, keeps the stored copy in SmartProductCompare for change detection, and
 * snapshots trackerStart for the per-field trackers registered in InitForm. DisplayData fills the
 * selector lists and pushes the record's values into the observable properties, with _anzeigen set
 * so the share text handlers do not write back. SaveData runs UpdateData, validation and
 * DoSaveData in that order, while DataChanged compares the updated clone with the stored copy. The
 * share dropdown switches the record between its own CAN address and subscribing to a source,
 * which changes which controls are enabled.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Domain;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Validater;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcEmptyIndicatorViewModel : MaskeViewModel
    {
        /// <summary>
        /// Working record the form edits and saves, and null whenever no record is shown. In
        /// new-entry mode with a beverage line, it is the line's own EmptyIndicator object rather
        /// than a clone of it.
        /// </summary>
        private EmptyIndicator? cloneEmptyIndicator;
        /// <summary>
        /// Record as read from the reservoir, which DataChanged compares the clone against. It is
        /// null in new-entry mode and after the form is emptied.
        /// </summary>
        private EmptyIndicator? SmartProductCompare;
        /// <summary>
        /// Copy taken at the end of LoadData that the field-tracker predicates compare against.
        /// Unlike SmartProductCompare, it also exists for new entries.
        /// </summary>
        private EmptyIndicator? trackerStart;

        private readonly EmptyIndicatorCtl emptyIndicatorCtl;
        private readonly CircuitBoardCtl circuitBoardCtl;
        /// <summary>
        /// Set only by the two-argument constructor. When set, a new entry starts from the line's
        /// EmptyIndicator, and a successful save is handed back through
        /// ApplyEmptyIndicatorAndPersist.
        /// </summary>
        private readonly BeverageLine? actBeverageLine;
        /// <summary>
        /// Item sources for the dropdowns and the tap-layout grid. The fill methods Clear and
        /// re-Add into these same instances, so the bindings stay attached.
        /// </summary>
        public ObservableCollection<CircuitBoard> CanNodes { get; } = new ObservableCollection<CircuitBoard>();
        public ObservableCollection<SelectorItem> CanNodeNumbers { get; } = new ObservableCollection<SelectorItem>();
        public ObservableCollection<SelectorItem> ShareItems { get; } = new ObservableCollection<SelectorItem>();
        public ObservableCollection<SelectorItem> TypeItems { get; } = new ObservableCollection<SelectorItem>();
        public ObservableCollection<SelectorItem> ModeItems { get; } = new ObservableCollection<SelectorItem>();
        public ObservableCollection<Valve> ValveItems { get; } = new ObservableCollection<Valve>();
        public ObservableCollection<LeermelderZeile> Taplayout { get; } = new ObservableCollection<LeermelderZeile>();

        /// <summary>
        /// CAN node seen on the previous call of MachWasBeiWechselCanNode, used to notice a switch
        /// to a different node.
        /// </summary>
        private CanNode? lastSelectedCanNode;
        /// <summary>
        /// True only while DisplayData is pushing values into the properties. The share text
        /// handlers check it so loading the boxes does not write back into the clone.
        /// </summary>
        private bool _anzeigen;
        /// <summary>
        /// Created on the first call of DataValid and reused afterwards.
        /// </summary>
        private CanNodeValidator canNodeValidator;

        /// <summary>
        /// Range read from SysParams under the key "MinAmountMl". It supplies the label, the range
        /// hint text and, in UpdateData, the conversion of the text box into the stored amount.
        /// </summary>
        private readonly RangeValue MinAmountMl = new RangeValue(SysParams.GetRange<Model.Range>("MinAmountMl"));

        #region Const

        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        public override (int, int) PopupGroesse => (684, 534);

        /// <summary>
        /// The name box limit comes from the basic settings, not from a constant.
        /// </summary>
        public int EdtNameMaxLength => DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;

        public string LblName => Ausgabetexte.Description;
        public string LblEmptyIndicatorCanNode => Ausgabetexte.CanNode;
        public string LblShare => Ausgabetexte.Share;
        public string LblShareModuleNr => Ausgabetexte.Modul;
        /// <summary>
        /// Appends the literal " (Bus)" to the translated member text.
        /// </summary>
        public string LblShareBus => Ausgabetexte.CanMember + " (Bus)";
        public string LblShareNumber => Ausgabetexte.Number;
        public string LblType => Ausgabetexte.Typ;
        public string LblMode => Ausgabetexte.Mode;
        public string LblMinAmountMl => MinAmountMl.Description;
        public string LblMinAmountMlInfo => FormUtils.GetNumericRangeText(MinAmountMl, Ausgabetexte.ml);
        public string LblState => Ausgabetexte.Active;



        public string LblValve => Ausgabetexte.ValveTypeEnum_SIGNALING_OUTPUT;
        public string HdrTyp => Ausgabetexte.Typ;
        public string HdrValve => Ausgabetexte.Valve;
        public string HdrFlowCounter => Ausgabetexte.FlowCounter;

        #endregion

        #region Properties
        /// <summary>
        /// Starts visible and is hidden only by SetBeverageLineVisible. Nothing in this class sets
        /// it back to true.
        /// </summary>
        [ObservableProperty]
        private bool _pnlGridVisible = true;
        [ObservableProperty]
        private bool _typeModeVisible = true;
        /// <summary>
        /// Set once in InitForm from the major version. When it is false, GetSelectedValve keeps
        /// the clone's existing valve and ignores the dropdown.
        /// </summary>
        [ObservableProperty]
        private bool _valveVisible = true;

        [ObservableProperty]
        private string _edtName;

        [ObservableProperty]
        private CircuitBoard _drpEmptyIndicatorCanNode;

        [ObservableProperty]
        private SelectorItem _drpEmptyIndicatorCanNodeNumber;

        [ObservableProperty]
        private SelectorItem _drpShare;

        [ObservableProperty]
        private string _edtShareModuleNr;

        [ObservableProperty]
        private string _edtShareBusId;

        [ObservableProperty]
        private string _edtShareNumber;

        [ObservableProperty]
        private SelectorItem _drpType;

        [ObservableProperty]
        private SelectorItem _drpMode;

        [ObservableProperty]
        private string _nmMinAmountMl;

        [ObservableProperty]
        private bool _chkbxState;

        [ObservableProperty]
        private Valve _drpValve;

        [ObservableProperty]
        private string _lblShareInfo;

        [ObservableProperty]
        private string _lblModulNumbers;

        [ObservableProperty]
        private bool _tlpGlobalVisible;

        [ObservableProperty]
        private bool _pnlModulNumbersVisible;

        [ObservableProperty]
        private bool _cmdSetDefaultTextVisible;

        [ObservableProperty]
        private bool _shareVisible;

        [ObservableProperty]
        private bool _drpShareVisible;

        [ObservableProperty]
        private bool _subscribeFieldsVisible;

        /// <summary>
        /// These enable flags start true. SetFWLineLayout, ApplyShareState, SetEnableCanNode and
        /// OnDrpTypeChanged lower or restore them as the record's share mode, type and number
        /// require.
        /// </summary>
        [ObservableProperty]
        private bool _edtNameEnabled = true;

        [ObservableProperty]
        private bool _canNodeEnabled = true;

        [ObservableProperty]
        private bool _cmdNewCanTeilnehmerEnabled = true;

        [ObservableProperty]
        private bool _drpTypeEnabled = true;

        [ObservableProperty]
        private bool _nmMinAmountMlEnabled = true;

        [ObservableProperty]
        private bool _modeAndStateEnabled = true;
        #endregion

        /// <summary>
        /// Gets both controllers and registers the field trackers. No record is loaded here, so the
        /// properties stay empty until LoadData and DisplayData run.
        /// </summary>
        public UcEmptyIndicatorViewModel()
        {
            emptyIndicatorCtl = GetDataLoader().GetEmptyIndicatorCtl();
            circuitBoardCtl = GetDataLoader().GetCircuitBoardCtl();

            InitForm();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the controllers and trackers exist first.
        /// When newEntryMode is false, the node is built from beverageLine.EmptyIndicator.DBKey, so
        /// the line must already carry an indicator.
        /// </summary>
        public UcEmptyIndicatorViewModel(BeverageLine beverageLine, bool newEntryMode) : this()
        {
            actBeverageLine = beverageLine;

            NeuAnlageModus = newEntryMode;

            PopupKnoten = newEntryMode ? new MenueKnoten(FormConnectorEnum.EMPTY_INDICATOR, null) : new MenueKnoten(FormConnectorEnum.EMPTY_INDICATOR, actBeverageLine.EmptyIndicator.DBKey);
        }

        private void InitForm()
        {
            // The valve selector appears only from this major version on. Below it, the clone's
            // signaling valve passes through unchanged.
            ValveVisible = DataLoaderFactory.Instance.GetMajorVersion() >= 65;
            FillDrpShare();

            // Each tracker pairs a label and a control name with a change predicate. All
            // predicates except the name one compare the clone with trackerStart, so they see
            // edits only after UpdateData has copied the form values into the clone. The name
            // predicate reads EdtName directly.
            FeldVerfolgen("lblName", "edtName", () =>
            {
                return EdtName != trackerStart?.Name;
            });
            // The CAN node tracker compares node and number together as one address string, so
            // changing either one flags the node field.
            FeldVerfolgen("lblEmptyIndicatorCanNode", "drpEmptyIndicatorCanNode", () =>
            {
                return IsShareAddressChanged();
            });
            FeldVerfolgen("lblMinAmountMl", "nmMinAmountMl", () =>
            {
                return cloneEmptyIndicator?.MinAmountMl != trackerStart?.MinAmountMl;
            });
            FeldVerfolgen("lblType", "drpType", () =>
            {
                return cloneEmptyIndicator?.Type != trackerStart?.Type;
            });
            FeldVerfolgen("lblMode", "drpMode", () =>
            {
                return cloneEmptyIndicator?.Mode != trackerStart?.Mode;
            });
            FeldVerfolgen("lblState", "chkbxState", () =>
            {
                return cloneEmptyIndicator?.State != trackerStart?.State;
            });
            FeldVerfolgen("lblShare", "drpShare", () =>
            {
                return cloneEmptyIndicator?.ShareMode != trackerStart?.ShareMode;
            });
            FeldVerfolgen("lblShareModuleNr", "edtShareModuleNr", () =>
            {
                return cloneEmptyIndicator?.SourceModuleNr != trackerStart?.SourceModuleNr;
            });
            // Compared through the helpers: a non-subscriber yields -1 and a null record 0, so
            // records that are not subscribers never count as changed here.
            FeldVerfolgen("lblShareBus", "edtShareBusId", () =>
            {
                return GetShareBusId(cloneEmptyIndicator) != GetShareBusId(trackerStart);
            });
            FeldVerfolgen("lblShareNumber", "edtShareNumber", () =>
            {
                return GetShareNumber(cloneEmptyIndicator) != GetShareNumber(trackerStart);
            });
        }

        /// <summary>
        /// Joins the node's tech string with the number text. A null record gives an empty node
        /// part, and the lifted null int? prints as an empty string. With no record on either side,
        /// both strings are "" and no change is reported.
        /// </summary>
        private bool IsShareAddressChanged()
        {
            string actAddress = (cloneEmptyIndicator?.CanNode.ToTechStringOrEmpty() ?? "") + (cloneEmptyIndicator?.Number).ToString();
            string actTraker = (trackerStart?.CanNode.ToTechStringOrEmpty() ?? "") + (trackerStart?.Number).ToString();
            return actAddress != actTraker;
        }

        private void FillDrpShare()
        {
            // One item for each ShareMode value in enum order, with the enum's integer as Id.
            // UpdateCanAddress and OnDrpShareChanged cast that Id back to ShareMode.
            ShareItems.Clear();
            foreach (ShareMode enumItem in Enum.GetValues(typeof(ShareMode)))
            {
                ShareItems.Add(new SelectorItem(MuxShare.GetDisplayText(enumItem), (int)enumItem));
            }
        }

        /// <summary>
        /// Does nothing while a multiselection is active. If the domain prompt handled the request
        /// by adopting a source or cancelling, no empty record is started. Otherwise the form
        /// enters the new-entry edit state and loads and shows a fresh record.
        /// </summary>
        protected override async Task AddNewEntryAsync()
        {
            if (IsMultiselectActive()) return;

            if (await AskUseDomainEmptyIndicatorAsync()) return;

            SetNewEditMode(true);
            SetEditable(LoadData());
            DisplayData();
        }

        /// <summary>
        /// Returns true when the caller should stop and false when normal creation should go ahead.
        /// It returns false without asking in popup mode, when sharing is unsupported, when the
        /// active module does not use domains, or when there are no candidates. A "yes" without a
        /// chosen source falls through to the cancel check and therefore returns false.
        /// </summary>
        private async Task<bool> AskUseDomainEmptyIndicatorAsync()
        {
            if (PopupMode || !SmartCanAddress.IsShareSupported() || !GetDataLoader().GetDomainManager().UseDomain(GetActModuleNr()))
                return false;
            var candidates = emptyIndicatorCtl.GetDomainShareSourcesForModule(GetActModuleNr());
            if (candidates.Count == 0)
                return false;
            var (ergebnis, quelle) = await FrmAskNewDomainElement.EmptyIndicatorAsync(candidates);
            if (ergebnis == DialogErgebnis.Ja && quelle != null)
            {
                var taltanorMessageContainer = new TaltanorMessageContainer("Leermelder aus Domäne verwenden");
                // Errors collected during creation are shown, but a subscriber that was still
                // returned is opened as a new tile as well.
                var subscriber = DuplicateManager.Instance.CreateEmptyIndicator(quelle, GetActModuleNr(), taltanorMessageContainer);
                if (taltanorMessageContainer.HasError())
                    await Dialog.ZeigeAsync(taltanorMessageContainer.GetMessageStringAllType(), Ausgabetexte.Error, DialogKnoepfe.Ok);
                if (subscriber != null)
                {
                    var neuerLm = emptyIndicatorCtl.GetReservoir().GetSmartProduct(subscriber.DBKey, true);
                    // The adopted record is shown through the new tile and the form connector
                    // preset, so this form keeps no working record.
                    cloneEmptyIndicator = null;
                    Menue?.NeueKachel(neuerLm);
                    FormConnector?.SetSmartProductPreset(neuerLm);
                    DatenGespeichertMelden();
                }
                // Returns true even when creation produced no subscriber, so no blank record is
                // started after a "yes".
                return true;
            }

            return ergebnis == DialogErgebnis.Abbrechen;
        }

        /// <summary>
        /// Passes the footer whether a working record exists, together with the new-edit state.
        /// </summary>
        public override void SetNewEditMode(bool state)
        {
            base.SetNewEditMode(state);
            SetButtonFooter(cloneEmptyIndicator != null, state);
        }

        public override bool SaveData()
        {
            bool success = false;

            // Without a loaded record there is nothing to save, and the method reports failure.
            if (cloneEmptyIndicator == null)
                return false;

            // Form values go into the clone first, so both validation and the write see the edited
            // state.
            UpdateData();
            if (DataValid())
            {
                success = DoSaveData(cloneEmptyIndicator);
                // FormConnector.Update and the beverage-line update run only when DoSaveData
                // succeeded.
                if (success)
                {
                    FormConnector.Update(cloneEmptyIndicator);
                    // In new non-popup mode, DoSaveData has already replaced cloneEmptyIndicator
                    // with a clone of the re-read record. The connector and the beverage line
                    // therefore receive that object, not the one that was inserted.
                    actBeverageLine?.ApplyEmptyIndicatorAndPersist(cloneEmptyIndicator);
                    ResetData();
                }
            }

            return success;
        }

        /// <summary>
        /// Inserts in new-entry mode and otherwise updates under the clone's own key. The returned
        /// flag only reports that write.
        /// </summary>
        private bool DoSaveData(EmptyIndicator clone)
        {
            bool success = false;
            success = NeuAnlageModus ? emptyIndicatorCtl.Insert(clone) : emptyIndicatorCtl.Update(clone, clone.DBKey);

            if (PopupMode)
            {
                // In popup mode, the record re-read under the clone's key becomes the popup result
                // and the popup is closed.
                SmartProductCompare = emptyIndicatorCtl.GetReservoir().GetSmartProduct(clone.DBKey, true);
                PopupBeenden(SmartProductCompare);
            }
            else if (success)
            {
                if (NeuAnlageModus)
                {
                    // After an insert, the stored record is re-read as the new comparison base,
                    // and the working record becomes EmptyIndicator.Clone of it. The form then
                    // leaves new-entry mode and gets a tile for the record.
                    SmartProductCompare = emptyIndicatorCtl.GetReservoir().GetSmartProduct(clone.DBKey, true);
                    cloneEmptyIndicator = EmptyIndicator.Clone(SmartProductCompare);
                    SetNewEditMode(false);
                    Menue?.NeueKachel(SmartProductCompare);
                }
                else
                {
                    FormConnector.Update(clone);
                }
            }

            return success;
        }

        public override bool DataChanged()
        {
            // No loaded record counts as unchanged. Otherwise UpdateData runs first, so edits
            // still held only in the bound properties are included in the comparison.
            if (cloneEmptyIndicator == null) return false;
            UpdateData();
            return !cloneEmptyIndicator.Equals(SmartProductCompare);
        }

        /// <summary>
        /// Copies every bound property into the clone. Each dropdown read passes the clone's
        /// current value as its fallback, while the CAN node number passes int.MinValue, the same
        /// marker UpdateCanAddress stores when no node is chosen.
        /// </summary>
        protected override void UpdateData()
        {
            if (cloneEmptyIndicator == null) return;

            UpdateCanAddress(FormUtils.GetDrpValue(DrpEmptyIndicatorCanNodeNumber, int.MinValue));
            cloneEmptyIndicator.Name = Text(EdtName, cloneEmptyIndicator.Name);
            cloneEmptyIndicator.Mode = (EmptyIndicatorMode)FormUtils.GetDrpValue(DrpMode, (int)cloneEmptyIndicator.Mode);
            cloneEmptyIndicator.Type = (EmptyIndicatorType)FormUtils.GetDrpValue(DrpType, (int)cloneEmptyIndicator.Type);
            // The text box value goes through the range object, which also keeps it as
            // MinAmountMl.Value.
            cloneEmptyIndicator.MinAmountMl = MinAmountMl.SetValue(NmMinAmountMl);
            // The checkbox is stored as an integer: Convert.ToInt32 gives 1 for checked and 0 for
            // unchecked, and DisplayData converts it back with Convert.ToBoolean.
            cloneEmptyIndicator.State = Convert.ToInt32(ChkbxState);
            cloneEmptyIndicator.SetSignalingValve(GetSelectedValve());
        }

        /// <summary>
        /// For SUBSCRIBE, the source module, bus and number are parsed from the three text boxes
        /// with -1 as fallback, and the own node is left as it is. For any other mode, the mode is
        /// set and the node and number come from the dropdowns. With no node selected, the clone
        /// gets a node built from its own module number and the number int.MinValue.
        /// </summary>
        private void UpdateCanAddress(int number)
        {
            var shareMode = (ShareMode)FormUtils.GetDrpValue(DrpShare, (int)cloneEmptyIndicator.ShareMode);
            if (shareMode == ShareMode.SUBSCRIBE)
            {
                cloneEmptyIndicator.SubscribeTo(
                    Util.ToInt16OrDefault(EdtShareModuleNr, -1),
                    Util.ToIntOrDefault(EdtShareBusId, -1),
                    Util.ToIntOrDefault(EdtShareNumber, -1));
                return;
            }

            cloneEmptyIndicator.SetShareMode(shareMode);
            if (DrpEmptyIndicatorCanNode == null)
            {
                cloneEmptyIndicator.SetCanNode(new CanNode(cloneEmptyIndicator.ModuleNr));
                cloneEmptyIndicator.Number = int.MinValue;
            }
            else
            {
                cloneEmptyIndicator.SetCanNode(DrpEmptyIndicatorCanNode.CanNode);
                cloneEmptyIndicator.Number = number;
            }
        }

        protected override SmartProduct? LoadData()
        {
            if (NeuAnlageModus)
            {
                if (actBeverageLine != null)
                {
                    // Edits the line's indicator object in place and gives it the line's default
                    // element name before anything is shown.
                    cloneEmptyIndicator = actBeverageLine.EmptyIndicator;
                    cloneEmptyIndicator.Name = actBeverageLine.GetDefaultElementName();
                }
                else cloneEmptyIndicator = InitDataManager.Instance.InitEmptyIndicator(GetActModuleNr(), null);
                SmartProductCompare = null;
            }
            else
            {
                // An empty key means there is nothing to show: the form is hidden, the footer is
                // reset, both records are cleared and null is returned.
                if (FormConnector.DBKeyIsEmpty())
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                    cloneEmptyIndicator = null;
                    SmartProductCompare = null;
                    return null;
                }
                SmartProductCompare = emptyIndicatorCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);
                cloneEmptyIndicator = EmptyIndicator.Clone(SmartProductCompare);
            }
            // Covers a null result from either the initializer or the clone.
            if (cloneEmptyIndicator == null) return null;

            SetHeaderInfos(cloneEmptyIndicator);
            HighlightInvalidControls(TaltanorMessageContainer);
            // Seeds the range object so that DisplayData can show the amount as text.
            MinAmountMl.Value = cloneEmptyIndicator.MinAmountMl;
            // A number that counts as an FW line locks both the node selection and the type
            // selection.
            SetFWLineLayout(MuxEmptyIndicator.IsFwLineNumber(cloneEmptyIndicator.Number));

            FillDrpValve();

            // The tracker snapshot is taken last, after the header setup and the valve list, so it
            // reflects the record exactly as loaded.
            trackerStart = EmptyIndicator.Clone(cloneEmptyIndicator);

            return cloneEmptyIndicator;
        }

        private void SetFWLineLayout(bool isFwLine)
        {
            CanNodeEnabled = !isFwLine;
            DrpTypeEnabled = !isFwLine;
        }

        /// <summary>
        /// Fills each list before selecting in it, because the node numbers depend on the selected
        /// board. _anzeigen is cleared in finally so the share handlers work again even if
        /// something throws.
        /// </summary>
        protected override void DisplayData()
        {
            if (cloneEmptyIndicator == null) return;

            _anzeigen = true;
            try
            {
                TlpGlobalVisible = true;
                SetButtonFooter(SmartProductCompare != null, NeuAnlageModus);

                CircuitBoard? circuitBoard = circuitBoardCtl.GetCircuitBoard(cloneEmptyIndicator.CanNode, true);
                FillEmptyIndicatorCanNode();
                // When the board differs from the current selection, this assignment fires
                // OnDrpEmptyIndicatorCanNodeChanged, which also sets the node and refills and
                // selects the numbers. The next two calls then repeat that work for the same
                // board.
                DrpEmptyIndicatorCanNode = circuitBoard;
                FillEmptyIndicatorCanNodeNumber(circuitBoard);
                // If the record's number is not among the available numbers, the selection becomes
                // null.
                SelectEmptyIndicatorCanNodeNumber(cloneEmptyIndicator.Number);
                FillType();
                DrpType = TypeItems.FirstOrDefault(x => x.Id == (int)cloneEmptyIndicator.Type);
                FillMode();
                DrpMode = ModeItems.FirstOrDefault(x => x.Id == (int)cloneEmptyIndicator.Mode);
                ChkbxState = Convert.ToBoolean(cloneEmptyIndicator.State);
                EdtName = cloneEmptyIndicator.Name;
                NmMinAmountMl = MinAmountMl.Value.ToString();
                // For a record whose Id is int.MinValue, this can preselect the first available
                // number when none matched.
                MachWasBeiWechselCanNode(circuitBoard);

                if (!NeuAnlageModus)
                {
                    var taltanorMessageContainer = new TaltanorMessageContainer("EmptyIndicator");
                    // Validation feeds the header only for stored records. New entries are not
                    // validated until they are saved.
                    FormConnector.Validate(cloneEmptyIndicator, taltanorMessageContainer);
                    SetHeaderInfo(taltanorMessageContainer, cloneEmptyIndicator);
                }

                FillGrid(cloneEmptyIndicator);

                // ResetName(..., false) is used here only to get the default name. The button
                // appears when that name exists and differs from the current one, and it never
                // appears for new entries.
                string? changeDescription = NeuAnlageModus ? null : emptyIndicatorCtl.ResetName(cloneEmptyIndicator, false);
                CmdSetDefaultTextVisible = (changeDescription != null && !changeDescription.Equals(cloneEmptyIndicator.Name));

                // The domain description panel depends on this major version threshold.
                if (DataLoaderFactory.Instance.GetMajorVersion() > 51)
                {
                    PnlModulNumbersVisible = true;
                    LblModulNumbers = GetDataLoader().GetDomainManager().GetDomainStateDescription(cloneEmptyIndicator);
                }
                else
                {
                    PnlModulNumbersVisible = false;
                }

                // Setting DrpShare fires OnDrpShareChanged, which _anzeigen does not suppress. For
                // a subscriber it clears the node selection and the clone's node. The three text
                // assignments, by contrast, are suppressed.
                SetShare(cloneEmptyIndicator);
                // Also writes the resolved valve back into the clone, so a null valve becomes the
                // placeholder.
                SetDrpValve(cloneEmptyIndicator.SignalingValve);
                SetVisible();
                ApplyShareState(cloneEmptyIndicator);
            }
            finally
            {
                _anzeigen = false;
            }
        }

        /// <summary>
        /// Gives 0 for no record, -1 for a record that is not a subscriber, and the subscribed bus
        /// id otherwise. For example, a publisher shows "-1" in the bus box.
        /// </summary>
        private static int GetShareBusId(SmartCanAddress? item)
        {
            if (item == null) return 0;
            return item.IsSubscriber ? item.BusId : -1;
        }

        private static int GetShareNumber(SmartCanAddress? item)
        {
            if (item == null) return 0;
            return item.IsSubscriber ? item.Number : -1;
        }

        /// <summary>
        /// The share dropdown is matched by the enum integer. If no item matches, DrpShare becomes
        /// null and its handler returns early.
        /// </summary>
        private void SetShare(SmartCanAddress item)
        {
            DrpShare = ShareItems.FirstOrDefault(x => x.Id == (int)item.ShareMode);
            EdtShareModuleNr = item.SourceModuleNr.ToString();
            EdtShareBusId = GetShareBusId(item).ToString();
            EdtShareNumber = GetShareNumber(item).ToString();
        }

        private void SetVisible()
        {
            // Type and mode are shown only from this major version threshold on.
            TypeModeVisible = GetDataLoader().GetMajorVersion() >= 63;
            SetShareVisible(cloneEmptyIndicator);
            SetBeverageLineVisible();
        }

        /// <summary>
        /// The share section shows whenever sharing is supported. Editing it also requires the
        /// login level to permit manual share editing, and the subscribe fields additionally
        /// require the record to be a subscriber.
        /// </summary>
        private void SetShareVisible(SmartCanAddress item)
        {
            bool supported = SmartCanAddress.IsShareSupported();
            bool editorVisible = supported && MuxTaltanorUser.MayEditShareManually(ObsaTraConfig.Instance.GetLoginLevel());
            ShareVisible = supported;
            DrpShareVisible = editorVisible;
            SubscribeFieldsVisible = editorVisible && item.IsSubscriber;
        }

        private void SetBeverageLineVisible()
        {
            if (actBeverageLine == null)
                return;
            // The grid is hidden only when a beverage line is set and a new entry is being made.
            if (!NeuAnlageModus) return;
            PnlGridVisible = false;
        }

        /// <summary>
        /// Lists every tap layout of the record's module whose empty indicator has this record's
        /// key. A missing valve or flow counter is shown as empty text.
        /// </summary>
        private void FillGrid(EmptyIndicator emptyIndicator)
        {
            Taplayout.Clear();
            foreach (TapLayout taplayout in GetDataLoader().GetTapLayoutCtl().GetReservoir().GetSmartProducts(emptyIndicator.ModuleNr))
            {
                if (taplayout.EmptyIndicator != null && taplayout.EmptyIndicator.DBKey.Equals(emptyIndicator.DBKey))
                {
                    Taplayout.Add(new LeermelderZeile(Util.EnumTranslate(taplayout.Type), taplayout.Valve?.DisplayMember ?? "", taplayout.FlowCounter?.DisplayMember ?? ""));
                }
            }
        }

        private void FillEmptyIndicatorCanNode()
        {
            CanNodes.Clear();
            // Offers the module's empty-indicator boards except those for which IsHolzfass() is
            // true.
            foreach (CircuitBoard circuitBoard in circuitBoardCtl.GetEmptyIndicatorsCircuitBoards(cloneEmptyIndicator.ModuleNr).Where(x => !x.IsHolzfass()))
            {
                CanNodes.Add(circuitBoard);
            }
        }

        /// <summary>
        /// Fixed list of three types, with each enum's integer as Id so DisplayData and UpdateData
        /// can map both ways.
        /// </summary>
        private void FillType()
        {
            TypeItems.Clear();
            TypeItems.Add(new SelectorItem(Util.EnumTranslate(EmptyIndicatorType.STANDARD), (int)EmptyIndicatorType.STANDARD));
            TypeItems.Add(new SelectorItem(Util.EnumTranslate(EmptyIndicatorType.FWLINE), (int)EmptyIndicatorType.FWLINE));
            TypeItems.Add(new SelectorItem(Util.EnumTranslate(EmptyIndicatorType.INPUT), (int)EmptyIndicatorType.INPUT));
        }

        private void FillMode()
        {
            ModeItems.Clear();
            ModeItems.Add(new SelectorItem(Util.EnumTranslate(EmptyIndicatorMode.STANDARD), (int)EmptyIndicatorMode.STANDARD));
            ModeItems.Add(new SelectorItem(Util.EnumTranslate(EmptyIndicatorMode.BLOCK), (int)EmptyIndicatorMode.BLOCK));
            ModeItems.Add(new SelectorItem(Util.EnumTranslate(EmptyIndicatorMode.INFO), (int)EmptyIndicatorMode.INFO));
        }

        private void FillEmptyIndicatorCanNodeNumber(CircuitBoard circuitBoard)
        {
            CanNodeNumbers.Clear();
            // The list is cleared first, so a null board leaves the number dropdown empty.
            if (circuitBoard == null) return;
            // On a barrel-switcher board with a barrel switch line, only the current number is
            // offered, so the number cannot change. Any other case asks the board which numbers
            // are available for this record and beverage line.
            Selector selc = circuitBoard.IsBarrelSwitcher() && MuxEmptyIndicator.IsBarrelSwitchLine(cloneEmptyIndicator)
                                    ? new Selector(new List<int>() { cloneEmptyIndicator.Number })
                                    : new Selector(circuitBoard.GetEmptyIndicatorCanNodeNumbersAvailable(cloneEmptyIndicator, actBeverageLine));
            foreach (SelectorItem selci in selc.GetSelectors())
            {
                CanNodeNumbers.Add(selci);
            }
        }

        private void SelectEmptyIndicatorCanNodeNumber(int number)
        {
            DrpEmptyIndicatorCanNodeNumber = CanNodeNumbers.FirstOrDefault(item => item.Id == number);
        }

        /// <summary>
        /// Acts only for records whose Id is int.MinValue. It picks the first available number when
        /// none is selected or when the board differs from the one last seen. Example: a number
        /// chosen on node A is replaced by node B's first number after switching to B. The
        /// last-seen node is updated on every non-null call.
        /// </summary>
        private void MachWasBeiWechselCanNode(CircuitBoard circuitBoard)
        {
            if (circuitBoard == null) return;
            if ((DrpEmptyIndicatorCanNodeNumber == null && cloneEmptyIndicator.Id == int.MinValue) ||
                (cloneEmptyIndicator.Id == int.MinValue && lastSelectedCanNode != null &&
                lastSelectedCanNode.Id != circuitBoard.CanNode.Id))
            {
                DrpEmptyIndicatorCanNodeNumber = CanNodeNumbers.FirstOrDefault();
            }
            lastSelectedCanNode = circuitBoard.CanNode;
        }

        protected override async Task DeleteDataAsync()
        {
            // Without a usable form connector there is nothing to delete.
            if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN)
                return;

            if (IsMultiselectActive())
            {
                await DeleteMultiselectEmptyIndicatorsAsync();
                return;
            }

            if (cloneEmptyIndicator == null)
                return;

            // A non-null reason blocks deletion and is shown to the user instead.
            string? loeschBlockiert = emptyIndicatorCtl.GetDeleteBlockedReason(cloneEmptyIndicator);
            if (loeschBlockiert != null)
            {
                await FormUtils.ShowDeleteBlockedAsync(Ausgabetexte.EmptyIndicator, cloneEmptyIndicator.DisplayMember, loeschBlockiert);
                return;
            }

            // Delete runs only after the user confirms, because && short-circuits.
            if (await FormUtils.AskDeleteAsync(Ausgabetexte.EmptyIndicator, emptyIndicatorCtl, cloneEmptyIndicator) &&
                emptyIndicatorCtl.Delete(cloneEmptyIndicator))
            {
                cloneEmptyIndicator = null;

                // If no menu exists or its tile cannot be removed, the form is emptied here
                // instead.
                if (Menue == null || !Menue.EntferneKachel(FormConnector))
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                }

                DatenGespeichertMelden();
            }
        }

        protected override bool MehrfachauswahlErlaubt => true;

        /// <summary>
        /// Builds one entry for each selected button, including each record's delete-blocked
        /// reason, so blocked records can be shown as not deletable.
        /// </summary>
        private List<MultiselectDeleteEntry> GetMultiselectDeleteEntries()
        {
            return GetMultiselectButtons<EmptyIndicator>()
                .Select(k => new MultiselectDeleteEntry(k, emptyIndicatorCtl, (EmptyIndicator)k.Produkt, emptyIndicatorCtl.GetDeleteBlockedReason((EmptyIndicator)k.Produkt)))
                .ToList();
        }

        private async Task DeleteMultiselectEmptyIndicatorsAsync()
        {
            var eintraege = GetMultiselectDeleteEntries();
            // The current key is captured before deleting so that SelectAfterMultiselectDelete can
            // try to restore a selection. A null result means the dialog produced no deletion.
            var alterKey = FormConnector?.DBKey;
            var ergebnis = await DeleteMultiselectAsync(Ausgabetexte.EmptyIndicator + " - " + string.Format(Ausgabetexte.EntriesSelected, eintraege.Count), eintraege);

            if (ergebnis == null)
                return;

            cloneEmptyIndicator = null;
            if (!SelectAfterMultiselectDelete(alterKey))
            {
                TlpGlobalVisible = false;
                SetButtonFooter(false, false);
                SetHeaderInfo(null, null);
                ApplyMultiselectState();
            }
        }

        protected override void ApplyMultiselectState()
        {
            // The lock is applied only while a multiselection is active and at least one selected
            // entry can be deleted.
            ApplyMultiselectLock(IsMultiselectActive() && GetMultiselectDeleteEntries().Any(x => x.IsDeletable));
        }

        protected override bool DataValid()
        {
            // With no loaded record, validation passes.
            if (cloneEmptyIndicator == null) return true;

            TaltanorMessageContainer ??= new TaltanorMessageContainer("EmptyIndicator");
            // The shared message container is reused but cleared, so messages from an earlier run
            // do not carry over. CAN address messages are added before the base overload runs with
            // (true, false).
            TaltanorMessageContainer.Clear();
            if (canNodeValidator == null)
            {
                canNodeValidator = new CanNodeValidator();
            }

            canNodeValidator.ValidateSmartCanAddress(cloneEmptyIndicator, TaltanorMessageContainer);
            return DataValid(cloneEmptyIndicator, true, false);
        }

        /// <summary>
        /// A subscriber record makes name, type, minimum amount, and mode and state read-only. Type
        /// is also locked on FW line numbers, and mode and state additionally need a type that
        /// supports them. This recomputes DrpTypeEnabled after SetFWLineLayout.
        /// </summary>
        private void ApplyShareState(SmartCanAddress item)
        {
            bool editable = !item.IsSubscriber;
            bool fwLine = MuxEmptyIndicator.IsFwLineNumber(cloneEmptyIndicator.Number);
            EdtNameEnabled = editable;
            DrpTypeEnabled = editable && !fwLine;
            NmMinAmountMlEnabled = editable;
            ModeAndStateEnabled = editable && MuxEmptyIndicator.SupportsModeAndState(cloneEmptyIndicator.Type);
            SetShareInfo(item);
        }

        private void SetShareInfo(SmartCanAddress item)
        {
            if (item.IsSubscriber)
            {
                // For a subscriber, the label names its source if one is found. Otherwise it shows
                // this indicator's address together with the expected source module.
                var source = emptyIndicatorCtl.GetShareSource(cloneEmptyIndicator);
                LblShareInfo = (source == null)
                    ? string.Format(Ausgabetexte.ShareSourceNotFound, Ausgabetexte.EmptyIndicator + " " + cloneEmptyIndicator.GetAddress(), item.SourceModuleNr)
                    : string.Format(Ausgabetexte.ShareSubscribeInfo, source.Name, source.BusId, source.Number, source.ModuleNr);
            }
            else if (item.IsPublisher)
            {
                LblShareInfo = Ausgabetexte.SharePublishInfo;
            }
            else
            {
                LblShareInfo = "";
            }
        }

        /// <summary>
        /// Switching to subscriber disables the node controls and clears both dropdowns and the
        /// clone's node. Clearing DrpEmptyIndicatorCanNode to null reaches its change handler,
        /// which returns early on null.
        /// </summary>
        private void SetEnableCanNode(SmartCanAddress item)
        {
            CanNodeEnabled = !item.IsSubscriber;
            CmdNewCanTeilnehmerEnabled = !item.IsSubscriber;
            if (item.IsSubscriber)
            {
                DrpEmptyIndicatorCanNode = null;
                DrpEmptyIndicatorCanNodeNumber = null;
                cloneEmptyIndicator.ClearCanNode();
            }
        }

        private void FillDrpValve()
        {
            ValveItems.Clear();
            // The placeholder is always first, so SetDrpValve can match a null valve and
            // GetSelectedValve has a "no output" value.
            ValveItems.Add(SysPlaceholder.NoSignalOutput);
            // Only signaling valves of the record's module are offered.
            foreach (Valve ventil in GetDataLoader()
                .GetValveCtl()
                .GetReservoir()
                .GetSmartProducts(cloneEmptyIndicator.ModuleNr)
                .Where(MuxValve.IsSignaling))
            {
                ValveItems.Add(ventil);
            }
        }

        /// <summary>
        /// <para>Wählt das passende Ventil aus <see cref="ValveItems"/> in <see cref="DrpValve"/> aus.
        /// Wenn <paramref name="valve"/> null ist, wird der Platzhalter für keinen Signalausgang gewählt.
        /// </para>
        /// </summary>
        /// <param name="valve">ist das Signalisierungsventil, das ausgewählt werden soll</param>
        private void SetDrpValve(Valve? valve)
        {
            var valveId = (valve ?? SysPlaceholder.NoSignalOutput).DBKey.Key1.KeyInt32;//Take SysPlaceholder if valve is null

            // Matches by the first key part as an integer. A valve that is not in the list leaves
            // DrpValve null, and GetSelectedValve then yields the placeholder.
            DrpValve = ValveItems.FirstOrDefault(v => v.DBKey.Key1.KeyInt32 == valveId);
            cloneEmptyIndicator.SetSignalingValve(GetSelectedValve());
        }

        private Valve GetSelectedValve()
        {
            // With the selector hidden, the clone's current valve is returned unchanged, so saving
            // keeps it.
            if (!ValveVisible)
            {
                return cloneEmptyIndicator.SignalingValve;
            }

            return DrpValve ?? SysPlaceholder.NoSignalOutput;
        }

        #region Commads

        public async Task CmdSetDefaultTextAsync()
        {
            // Only records used by at least one tap layout get a default name.
            if (cloneEmptyIndicator == null || GetDataLoader().GetTapLayoutCtl().GetTapLayouts(cloneEmptyIndicator).Count == 0)
                return;

            string? newText = emptyIndicatorCtl.ResetName(cloneEmptyIndicator, false);
            // The default name is put into the question by replacing "{0}". Either Ja or Ok
            // accepts it, but only EdtName changes, and the clone follows on the next UpdateData.
            DialogErgebnis result =
                await Dialog.ZeigeAsync(Ausgabetexte.UseDescription.Replace("{0}", newText), Ausgabetexte.Question,
                DialogKnoepfe.JaNein);
            if (result == DialogErgebnis.Ja || result == DialogErgebnis.Ok)
            {
                EdtName = newText;
            }
        }

        public async Task CmdAddValveAsync()
        {
            if (cloneEmptyIndicator == null)
                return;

            // The new signaling-output valve is pre-initialized for the record's module and given
            // the current name text.
            Valve newItem = InitDataManager.Instance.InitNextValve(cloneEmptyIndicator.ModuleNr, ValveTypeEnum.SIGNALING_OUTPUT, EdtName);
            var ucValve = new UcValvesViewModel(newItem, true);
            bool istOk = await TaltanorPopupFenster.ZeigeAsync(ucValve, Ausgabetexte.Valve);
            if (istOk)
            {
                if (ucValve.PopupErgebnis != null)
                {
                    // The saved valve is re-read by the popup's key and set on the clone. The list
                    // is refilled before selecting, so the new valve can be matched.
                    var newValve = GetDataLoader().GetValveCtl().GetReservoir().GetSmartProduct(ucValve.PopupErgebnis.DBKey, true);
                    cloneEmptyIndicator.SetSignalingValve(newValve);
                    FillDrpValve();
                    SetDrpValve(newValve);
                }
            }
        }

        public async Task CmdNewCanTeilnehmerAsync()
        {
            if (cloneEmptyIndicator == null)
                return;

            // Offers only the board types that can be created for empty indicators. A null result
            // means no popup is shown.
            UcCanNodeViewModel? popup = await UcCanNodeViewModel.PopupAsync(circuitBoardCtl.GetCreateableEmptyIndicatorCircuitBoardEnums());
            if (popup != null)
            {
                if (await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.CanNode))
                {
                    if (popup.PopupErgebnis is CanNode cn)
                    {
                        cloneEmptyIndicator.SetCanNode(cn);
                        FillEmptyIndicatorCanNode();
                        CircuitBoard? cb = circuitBoardCtl.GetCircuitBoard(cn, true);
                        // Selects the instance from CanNodes that equals the new board, so the
                        // selected item belongs to the list. Its change handler then fills the
                        // numbers.
                        DrpEmptyIndicatorCanNode = cb == null ? null : CanNodes.FirstOrDefault(x => x.Equals(cb));
                    }
                }
            }
        }

        #endregion

        #region PropertyChanged

        partial void OnDrpEmptyIndicatorCanNodeChanged(CircuitBoard value)
        {
            // A null board, such as when SetEnableCanNode clears the selection, or a missing
            // record leaves the clone untouched.
            if (value == null || cloneEmptyIndicator == null) return;

            cloneEmptyIndicator.SetCanNode(value.CanNode);
            FillEmptyIndicatorCanNodeNumber(value);
            SelectEmptyIndicatorCanNodeNumber(cloneEmptyIndicator.Number);
            MachWasBeiWechselCanNode(value);
        }

        partial void OnDrpShareChanged(SelectorItem value)
        {
            // Applies the new mode to the clone and then updates visibility, node clearing and
            // enable flags. SetEnableCanNode runs before ApplyShareState. _anzeigen does not block
            // this handler, so it also runs during DisplayData.
            if (value == null || cloneEmptyIndicator == null) return;

            cloneEmptyIndicator.SetShareMode((ShareMode)value.Id);
            SetShareVisible(cloneEmptyIndicator);
            SetEnableCanNode(cloneEmptyIndicator);
            ApplyShareState(cloneEmptyIndicator);
        }

        partial void OnEdtShareModuleNrChanged(string value)
        {
            if (cloneEmptyIndicator != null && !_anzeigen)
            {
                // Unparsable text becomes -1. While DisplayData runs, these text handlers leave
                // the clone alone.
                cloneEmptyIndicator.SetSourceModuleNr(Util.ToInt16OrDefault(value, -1));
            }
        }

        partial void OnEdtShareBusIdChanged(string value)
        {
            if (cloneEmptyIndicator != null && !_anzeigen)
            {
                cloneEmptyIndicator.SetSubscribedBusId(Util.ToIntOrDefault(value, -1));
            }
        }

        partial void OnEdtShareNumberChanged(string value)
        {
            // Writes the number only for subscribers, because otherwise Number belongs to the own
            // CAN address and comes from the number dropdown.
            if (cloneEmptyIndicator != null && !_anzeigen && cloneEmptyIndicator.IsSubscriber)
            {
                cloneEmptyIndicator.Number = Util.ToIntOrDefault(value, -1);
            }
        }

        partial void OnDrpTypeChanged(SelectorItem value)
        {
            if (value == null || cloneEmptyIndicator == null) return;

            // Only the mode and state enable is recomputed here. The clone's Type itself is
            // written in UpdateData.
            ModeAndStateEnabled = MuxEmptyIndicator.SupportsModeAndState((EmptyIndicatorType)value.Id);
        }

        #endregion
    }
}
