/*
 * Copies a CAN node's circuit board into an editable working copy and pushes its values into the
 * mask's bound properties, then keeps dropdowns, visibility and enablement in step when the user
 * picks another board. LoadData picks the working copy: a pending template, a newly created board,
 * or a clone of the stored one. DisplayData fills the fields from it, and a board change runs
 * through PlatineGewaehltAsync, SetCircuitBoard, FillAddresses and NachPlatinenwechsel. Most fill
 * helpers save the shared _anzeigen flag, set it while they write properties and restore the saved
 * value, so a nested call never clears it early. Every method reads cloneCircuitBoard, so LoadData
 * must have set it first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ObsaTra.Model;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Validater;

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer
{
    public partial class UcCanNodeViewModel : MaskeViewModel
    {
        /// <summary>
        /// Footer buttons depend on whether a working copy exists and on new-entry mode. Delete
        /// visibility is recomputed only for an existing board, from the delete mode the controller
        /// reports; in the other cases LoeschenSichtbar keeps its previous value.
        /// </summary>
        private void SetBottons()
        {
            SetButtonFooter(cloneCircuitBoard != null, NeuAnlageModus);

            if (cloneCircuitBoard != null && !NeuAnlageModus)
            {
                LoeschenSichtbar = MuxCanNode.IsDeletable(circuitBoardCtl.GetDeleteMode(cloneCircuitBoard));
            }
        }

        /// <summary>
        /// Resets the per-load flags. In new-entry mode the source is chosen in this order: a
        /// pending template, the first valid type, a display board in display mode, else an UNKNOWN
        /// board. Otherwise it loads the node behind FormConnector.DBKey and returns null when the
        /// key is empty or no node is found.
        /// </summary>
        protected override SmartProduct? LoadData()
        {
            // A null FormConnector gives false, so display mode needs the CAN_NODE_ONLY_DISPLAY
            // connector.
            DisplayMode = FormConnector?.FormConnectorEnum == FormConnectorEnum.CAN_NODE_ONLY_DISPLAY;
            cloneCircuitBoard = null;
            crtDuplicat = false;
            circuitBoardChanged = false;
            DuplicateMode = false;

            if (NeuAnlageModus)
            {
                if (_domaenenVorlage != null)
                {
                    cloneCircuitBoard = _domaenenVorlage;
                    // The template is cleared so that the next load does not duplicate it again.
                    _domaenenVorlage = null;
                    DuplicateMode = true;
                    crtDuplicat = true;
                }
                else if (HasValidTypes())
                {
                    cloneCircuitBoard = circuitBoardCtl.CreateNew(validTypes![0], GetActModuleNr());
                }
                else if (DisplayMode)
                {
                    cloneCircuitBoard = circuitBoardCtl.CreateNewDisplay(GetActModuleNr(), lastBusId);
                    SetCircuitBoard(CircuitBoardEnum.DISPLAY_MODULE);
                }
                else
                {
                    cloneCircuitBoard = circuitBoardCtl.CreateNew(CircuitBoardEnum.UNKNOWN, GetActModuleNr());
                    // FillAddresses returns before listing addresses for UNKNOWN boards, so this
                    // int.MinValue bus id stays until a real board is chosen.
                    cloneCircuitBoard.CanNode.BusId = int.MinValue;
                }

                // A new board never shows the product code warning, which SetVisible derives from
                // this flag, and has no old board to compare with.
                orgProductCodeValid = true;
                oldCircuitBoard = null;
            }
            else
            {
                // Without a key the whole layout and the delete button are hidden and nothing is
                // loaded.
                if (FormConnector.DBKeyIsEmpty())
                {
                    TlpGlobalVisible = false;
                    LoeschenSichtbar = false;
                    return null;
                }

                CanNode? node = canNodeCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey);
                if (node == null)
                {
                    LogWriter.Instance.Log(MessageType.ERROR, "Für den FormConnector konnte kein CanNode erstellt werden! " + FormConnector.DBKey);
                    return null;
                }

                // Edits go to the clone; oldCircuitBoard is fetched again below as a separate
                // reference.
                cloneCircuitBoard = circuitBoardCtl.GetCircuitBoard(node, true).Clone();
                // Product code validity is judged once, against the stored node, and SetVisible
                // later shows it as ProductCodeWarnung.
                orgProductCodeValid = new CircuitBoardValidator().CheckProductCode(node.ProductCode, cloneCircuitBoard);
                oldCircuitBoard = circuitBoardCtl.GetCircuitBoard(node, true);
            }

            _anzeigen = true;
            FwDisplayData(cloneCircuitBoard);
            _anzeigen = false;

            ApplyAutoCleaningRule();
            // The tracker snapshot is taken after ApplyAutoCleaningRule, so a forced
            // AutoCleaning=false is already part of the starting state.
            trackerStart = TrackerStand(cloneCircuitBoard);
            return cloneCircuitBoard;
        }

        /// <summary>
        /// Writes every field of the working copy into the mask. The try/finally resets _anzeigen
        /// even if a fill step throws; the fixed bus id and DataValid run after that block with the
        /// flag false.
        /// </summary>
        protected override void DisplayData()
        {
            if (cloneCircuitBoard?.CanNode == null)
                return;

            _anzeigen = true;

            int? fix;

            try
            {
                TlpGlobalVisible = true;
                var cb = cloneCircuitBoard.CanNode;
                DisplaySettingsVisible = cloneCircuitBoard.IsDisplay();

                EdtZeile1 = cloneCircuitBoard.CanDisplay?.GetText(0) ?? "";
                EdtZeile2 = cloneCircuitBoard.CanDisplay?.GetText(1) ?? "";
                EdtZeile3 = cloneCircuitBoard.CanDisplay?.GetText(2) ?? "";
                // Without a CanDisplay key mode 0 is looked up; if no item has that Id the
                // selection is null.
                DrpKeyMode = KeyModeItems.FirstOrDefault(x => x.Id == (cloneCircuitBoard.CanDisplay?.KeyMode ?? 0));

                MaxCleanerDisplayData(cloneCircuitBoard);

                EdtDescription = cb.Description;
                ChkAutoCleaning = cb.AutoCleaning;
                ApplyAutoCleaningRule();
                ChkNodeActive = !cb.NodeInactive;

                ChkIsTerminated = circuitBoardCtl.IsTerminated(cloneCircuitBoard);
                // The planning text appears only when the board is terminated and the module
                // allows planning.
                ChkIsTerminatedText = (ChkIsTerminated && canNodeCtl.PlanningPossible(GetActModuleNr())) ? Ausgabetexte.InPlanning : string.Empty;

                LblDisplaysAndMainLocks = Ausgabetexte.Assignment;
                FillDrpLocks();

                if (!NeuAnlageModus)
                {
                    // Only existing nodes are validated to fill the header; new entries skip it.
                    var cont = new TaltanorMessageContainer("CanNode");
                    new CircuitBoardValidator().Validate(cloneCircuitBoard, cont);
                    SetHeaderInfo(cont, cloneCircuitBoard);
                }

                FillDrpCircuitBoardType();
                FillDrpCircuitBoard(NeuAnlageModus);
                FillAddresses(cloneCircuitBoard);
                SetVisible();

                // The pool id is reset on every display and set again only for a Holzfass board
                // whose tap layout has a pool.
                tapPoolId = int.MinValue;
                TapPoolItems.Clear();
                if (cloneCircuitBoard.IsHolzfass())
                {
                    TapLayout? tl = GetDataLoader().GetTapLayoutCtl().GetOrCreateHolzfassTapLayout(cb);
                    FillDrpTapPool(tl);
                    if (tl?.TapPool != null)
                    {
                        tapPoolId = tl.TapPool.Id;
                    }
                }

                // A coprocessor node's address can only be picked when the node is created. Any node
                // marked DoNotTouch is never addressable here.
                DrpAddressEnabled = (NeuAnlageModus || cb.Type != CanNodeTypeEnum.COPROCESSOR) && !cb.DoNotTouch;

                DisplayParameter();
                FillParameterKnz(cloneCircuitBoard);

                CircuitBoardTypeVisible = !DisplayMode;
                // The type dropdown is editable only for a fresh new entry that is neither a
                // duplicate nor in display mode.
                DrpCircuitBoardTypeEnabled = !DisplayMode && NeuAnlageModus && !DuplicateMode;
            }
            finally
            {
                _anzeigen = false;
            }

            // With a fixed bus id in popup mode the id overrides the address. Example: fix 5 sets
            // BusId=5, selects address item 5 and the last display lock whose display index is 5,
            // then locks the address dropdown.
            fix = festeBusId;
            if (fix.HasValue)
            {
                if (PopupMode)
                {
                    cloneCircuitBoard.CanNode.BusId = fix.GetValueOrDefault();
                    DrpAddress = AddressItems.FirstOrDefault(x => x.Id == fix);
                    // LastOrDefault means the last of several matching locks wins; with no match
                    // the lock chosen by FillDrpLocks stays.
                    LockDisplayLock? la = LockItems.LastOrDefault(l => l.IsDisplayLock() && l.GetDisplayIndex().Equals(fix.Value));
                    if (la != null)
                    {
                        DrpDisplaysAndMainLocks = la;
                    }

                    DrpAddressEnabled = false;
                }
            }

            if (!NeuAnlageModus)
            {
                DataValid();
            }
        }

        /// <summary>
        /// Derives visibility and editability from the current working copy; it is called after
        /// each board change, so it must not assume the board type stays the same.
        /// </summary>
        private void SetVisible()
        {
            var cn = cloneCircuitBoard.CanNode;
            DisplaySettingsVisible = cloneCircuitBoard.IsDisplay();
            LocksVisible = cloneCircuitBoard.HasLock;
            ProductCodeWarnung = !orgProductCodeValid;
            TapPoolVisible = cloneCircuitBoard.IsHolzfass();
            MaxCleanerVisible = IsMaxCleanerWithCtl(cloneCircuitBoard);
            FwLineVisible = cloneCircuitBoard.IsBarrelSwitcher();

            // Each call below runs with _anzeigen set and then gets back whatever value the caller
            // had.
            bool oldMode = _anzeigen;

            _anzeigen = true;

            FwSetEditable(cloneCircuitBoard, NeuAnlageModus);

            _anzeigen = oldMode;

            oldMode = _anzeigen;

            _anzeigen = true;

            BaseLoadDisplayData(cloneCircuitBoard);

            _anzeigen = oldMode;

            // A DoNotTouch node makes the whole mask read-only.
            Bearbeitbar = !cn.DoNotTouch;

            ApplyAutoCleaningRule();
            ChkIsTerminatedEnabled = circuitBoardCtl.IsTerminationEditable(cloneCircuitBoard);

            UpdateAdditionalParamsButton();

            var dm = GetDataLoader().GetDomainManager();

            // For a DoNotTouch node in a module that uses domains, a button shows which module
            // holds the node. Example: mn=3 gives button text "03" and a tooltip with "{0}"
            // replaced by "3".
            if (cn.DoNotTouch && dm.UseDomain(GetActModuleNr()))
            {
                LblModulNumbers = "";
                LblModulNumbersVisible = false;
                int mn = dm.WhoHasTheTouch(cloneCircuitBoard.ModuleNr, cn.BusId);
                BtnModulNrTooltip = Ausgabetexte.CanNodeEditModule.Replace("{0}", mn.ToString());
                BtnModulNrText = mn.ToString("D2");
                PnlModulNrVisible = true;
            }
            else
            {
                LblModulNumbers = dm.GetDomainStateDescription(cn);
                // The label is shown only when the description has more than one character.
                LblModulNumbersVisible = LblModulNumbers.Length > 1;
                PnlModulNrVisible = cn.DoNotTouch;
            }

            SwitcherVisible = MuxCanNode.SupportsDip1Dip2(cloneCircuitBoard.CircuitBoardEnum);
        }

        /// <summary>
        /// Boards that do not support auto-cleaning get it switched off in both the model and the
        /// checkbox. Because it runs again after each load and board change, switching to an
        /// unsupported board clears a previously set flag. The checkbox is editable only when
        /// supported and the node is not DoNotTouch.
        /// </summary>
        private void ApplyAutoCleaningRule()
        {
            if (cloneCircuitBoard == null)
                return;

            bool supported = MuxCanNode.SupportsAutoCleaning(cloneCircuitBoard.CircuitBoardEnum);
            if (!supported)
            {
                cloneCircuitBoard.CanNode.AutoCleaning = false;
                ChkAutoCleaning = false;
            }

            AutoCleaningVisible = supported;
            AutoCleaningEnabled = supported && !cloneCircuitBoard.CanNode.DoNotTouch;
        }

        /// <summary>
        /// The button is visible only to a technician login with an object controller available,
        /// and enabled only for an existing, editable node.
        /// </summary>
        private void UpdateAdditionalParamsButton()
        {
            var coCtl = GetDataLoader().GetCanNodeObjectCtl();
            bool hasNode = cloneCircuitBoard?.CanNode != null;

            BtnAdditionalParamsVisible = ObsaTraConfig.Instance.GetLoginLevel() == TaltanorUserLevel.TECHNICIAN && coCtl != null;
            BtnAdditionalParamsEnabled = !NeuAnlageModus && hasNode && !cloneCircuitBoard!.CanNode.DoNotTouch;

            // Both values stay at their defaults for new entries. Example: 4 objects give the text
            // "AdditionalParams (4)"; the tooltip appears only when manual objects exist.
            int count = 0;
            bool hasRows = false;
            if (coCtl != null && !NeuAnlageModus && hasNode)
            {
                count = coCtl.GetCanNodeObjects(cloneCircuitBoard!.CanNode).Count;
                hasRows = coCtl.GetManualCanNodeObjects(cloneCircuitBoard).Count > 0;
            }

            BtnAdditionalParamsText = count > 0 ? $"{Ausgabetexte.AdditionalParams} ({count})" : Ausgabetexte.AdditionalParams;
            BtnAdditionalParamsTooltip = hasRows ? Ausgabetexte.AdditionalCanNodeObjectsFound : null;
        }

        private void FillDrpLocks()
        {
            // A display node gets a lock list without the display controller. Both trailing flags
            // follow the same display test.
            bool dspCtl = cloneCircuitBoard.CanNode.Type == CanNodeTypeEnum.DISPLAY_MODULE;
            DrpDisplaysAndMainLocks = null;
            DrpDisplaysAndMainLocks = DropDownUtils.FillDrpDisplaysAndMainLocks(
                cloneCircuitBoard.ModuleNr,
                LockItems,
                cloneCircuitBoard.CanNode.LockDisplayLock,
                GetDataLoader().GetLockCtl(),
                dspCtl ? null : canDisplayCtl,
                dspCtl,
                dspCtl);
        }

        /// <summary>
        /// Builds the type list: a "Select" placeholder with Id -1, then each listed type, filtered
        /// to types with at least one selectable board when valid types are restricted. The
        /// selection matches the working copy's type, else null.
        /// </summary>
        private void FillDrpCircuitBoardType()
        {
            bool oldMode = _anzeigen;
            _anzeigen = true;

            DrpCircuitBoardType = null;
            CircuitBoardTypeItems.Clear();
            CircuitBoardTypeItems.Add(new SelectorItem(Ausgabetexte.Select, -1));

            var selectableTypes = new[]
            {
                CircuitBoardTypeEnum.TASTEN, CircuitBoardTypeEnum.ZÄHLER_SENSOREN, CircuitBoardTypeEnum.KOMBIBOARD_16,
                CircuitBoardTypeEnum.KOMBIBOARD_8, CircuitBoardTypeEnum.VENTILBOARD, CircuitBoardTypeEnum.SENSORBOARD,
                CircuitBoardTypeEnum.WIEGETECHNIK, CircuitBoardTypeEnum.GERÄTE_AUTOMATEN, CircuitBoardTypeEnum.UMSCHALTER,
                CircuitBoardTypeEnum.REINIGUNG, CircuitBoardTypeEnum.GETRÄNKETECHNIK, CircuitBoardTypeEnum.KOMPRESSORMANAGEMENT
            };

            foreach (CircuitBoardTypeEnum e in selectableTypes)
            {
                if (!HasValidTypes() || GetSelectableCircuitBoards(e).Any())
                {
                    CircuitBoardTypeItems.Add(new SelectorItem(e.EnumTranslate(), (int)e));
                }
            }

            DrpCircuitBoardType = CircuitBoardTypeItems.FirstOrDefault(x => x.Id == (int)cloneCircuitBoard.CircuitBoardTypeEnum);

            _anzeigen = oldMode;
        }

        /// <summary>
        /// The board list comes from one of three sources: the creatable boards in display mode,
        /// the boards of the selected type in new-entry mode (-1 when no type is selected), or a
        /// single entry for the board the controller resolves for an existing node.
        /// </summary>
        private void FillDrpCircuitBoard(bool newEntryMode)
        {
            IEnumerable<SelectorItem> items;
            if (DisplayMode)
            {
                items = circuitBoardCtl.GetCreateableCircuitBoardEnums(FormConnector!.FormConnectorEnum == FormConnectorEnum.CAN_NODE_ONLY_DISPLAY)
                    .Select(x => new SelectorItem(x.EnumTranslate(), (int)x));
            }
            else if (newEntryMode)
            {
                CircuitBoardTypeEnum type = (CircuitBoardTypeEnum)(DrpCircuitBoardType?.Id ?? -1);
                items = GetSelectableCircuitBoards(type).Select(x => new SelectorItem(x.EnumTranslate(), (int)x));
            }
            else
            {
                var cib = circuitBoardCtl.GetCircuitBoard(cloneCircuitBoard!.CanNode, true).CircuitBoardEnum;
                items = new[] { new SelectorItem(cib.EnumTranslate(), (int)cib) };
            }

            SetzeCircuitBoardListe(items);
            DrpCircuitBoardEnabled = newEntryMode && !DuplicateMode;
            DrpCircuitBoardTypeEnabled = !DisplayMode && newEntryMode && !DuplicateMode;
        }

        /// <summary>
        /// Replaces the list and selects the entry whose Id equals the working copy's board enum,
        /// or null when none matches.
        /// </summary>
        private void SetzeCircuitBoardListe(IEnumerable<SelectorItem> items)
        {
            bool oldMode = _anzeigen;

            _anzeigen = true;

            DrpCircuitBoard = null;
            CircuitBoardItems.Clear();

            foreach (var c in items)
            {
                CircuitBoardItems.Add(c);
            }

            DrpCircuitBoard = CircuitBoardItems.FirstOrDefault(x => x.Id == (int)cloneCircuitBoard!.CircuitBoardEnum);

            _anzeigen = oldMode;
        }

        /// <summary>
        /// An Id that is no CircuitBoardEnum, such as the -1 placeholder, only empties the address
        /// list. Changing the board of an existing node needs a "Ja" answer; any other answer
        /// rebuilds the list so the current board is selected again.
        /// </summary>
        private async Task PlatineGewaehltAsync(SelectorItem value)
        {
            if (!Enum.IsDefined(typeof(CircuitBoardEnum), value.Id))
            {
                AddressItems.Clear();
                return;
            }

            var circuitBoardEnum = (CircuitBoardEnum)value.Id;

            if (cloneCircuitBoard!.CircuitBoardEnum != circuitBoardEnum && !NeuAnlageModus)
            {
                if (await Dialog.ZeigeAsync(Ausgabetexte.AskChangeProductCode, Ausgabetexte.Warning, DialogKnoepfe.JaNeinAbbrechen) != DialogErgebnis.Ja)
                {
                    FillDrpCircuitBoard(NeuAnlageModus);
                    return;
                }
            }

            // Order matters: the board must be replaced before addresses are listed for it and
            // before the dependent fields are refreshed.
            SetCircuitBoard(circuitBoardEnum);
            FillAddresses(cloneCircuitBoard);
            NachPlatinenwechsel();

            DrpCircuitBoardEnabled = NeuAnlageModus;
            DrpCircuitBoardTypeEnabled = !DisplayMode && NeuAnlageModus;

            // Change detection runs last so it sees the replaced board.
            DataChangedPruefen();
        }

        /// <summary>
        /// Refreshes everything that depends on the board type after SetCircuitBoard.
        /// </summary>
        private void NachPlatinenwechsel()
        {
            ApplyAutoCleaningRule();
            SetVisible();
            DisplayParameter();
            FillParameterKnz(cloneCircuitBoard!);
        }

        /// <summary>
        /// Opens board selection on demand. Unlike FillDrpCircuitBoard, an existing node is offered
        /// every board valid at its bus address, both dropdowns are enabled unconditionally, and
        /// the view's AufklappenCircuitBoard callback is invoked if set.
        /// </summary>
        public void BtnEditCircuitBoard()
        {
            if (cloneCircuitBoard == null)
                return;

            IEnumerable<SelectorItem> items;
            if (DisplayMode)
            {
                items = circuitBoardCtl.GetCreateableCircuitBoardEnums(FormConnector!.FormConnectorEnum == FormConnectorEnum.CAN_NODE_ONLY_DISPLAY)
                    .Select(x => new SelectorItem(x.EnumTranslate(), (int)x));
            }
            else if (NeuAnlageModus)
            {
                CircuitBoardTypeEnum type = (CircuitBoardTypeEnum)(DrpCircuitBoardType?.Id ?? -1);
                items = GetSelectableCircuitBoards(type).Select(x => new SelectorItem(x.EnumTranslate(), (int)x));
            }
            else
            {
                items = circuitBoardFactory.GetCircuitBoardsByAddress(cloneCircuitBoard.CanNode.BusId)
                    .Select(x => new SelectorItem(x.EnumTranslate(), (int)x));
            }

            SetzeCircuitBoardListe(items);
            DrpCircuitBoardEnabled = true;
            DrpCircuitBoardTypeEnabled = true;
            AufklappenCircuitBoard?.Invoke();
        }

        public Action? AufklappenCircuitBoard { get; set; }

        /// <summary>
        /// A new board is built only when the enum differs or in new-entry mode, so a new entry
        /// always gets a factory-made board. The text fields are refreshed either way.
        /// </summary>
        private void SetCircuitBoard(CircuitBoardEnum circuitBoardEnum)
        {
            if (cloneCircuitBoard!.CircuitBoardEnum != circuitBoardEnum || NeuAnlageModus)
            {
                cloneCircuitBoard.SetCanNodeType(circuitBoardCtl.GetCanNodeTypeEnum(circuitBoardEnum));
                // The factory builds the board around the current CanNode; the node type is set
                // before the call and again after it.
                cloneCircuitBoard = circuitBoardFactory.CreateCircuitBoard(circuitBoardEnum, cloneCircuitBoard.CanNode);
                cloneCircuitBoard.CanNode.SetProductCode(cloneCircuitBoard.GetProductCodeFromPrefix());
                cloneCircuitBoard.CanNode.Type = circuitBoardCtl.GetCanNodeTypeEnum(circuitBoardEnum);
                circuitBoardChanged = true;
            }

            EdtProductCode = cloneCircuitBoard.CanNode.ProductCode.StringValue;
            EdtSerialNumber = cloneCircuitBoard.CanNode.SerialNumber.StringValue;
            EdtRevisionNumber = cloneCircuitBoard.CanNode.RevisionNumber.StringValue;

            // A new board with a lock takes the lock of a display preset when FormConnector offers
            // one; otherwise it gets an unknown lock with index 0 for its module.
            if (NeuAnlageModus && cloneCircuitBoard.HasLock)
            {
                cloneCircuitBoard.CanNode.LockDisplayLock = FormConnector?.GetSmartProductPreset() is CircuitBoard preset && preset.IsDisplay()
                    ? preset.CanNode.LockDisplayLock
                    : new LockDisplayLock(cloneCircuitBoard.ModuleNr, LockTypeEnum.LOCK_TYPE_UNKNOWN, 0);
            }
        }

        /// <summary>
        /// Rebuilds the address list from the free addresses; UNKNOWN boards end with an empty
        /// list. Existing nodes and duplicates only select their current BusId, which gives null
        /// when it is not in the free list.
        /// </summary>
        private void FillAddresses(CircuitBoard circuitBoard)
        {
            bool oldMode = _anzeigen;

            _anzeigen = true;

            DrpAddress = null;
            AddressItems.Clear();

            _anzeigen = oldMode;

            if (circuitBoard.CircuitBoardEnum == CircuitBoardEnum.UNKNOWN)
            {
                return;
            }

            foreach (int addr in circuitBoardCtl.GetAddressArrayFreeToUse(circuitBoard))
            {
                AddressItems.Add(new SelectorItem(addr.ToString(), addr));
            }

            _anzeigen = true;

            // A fresh new entry gets defaults and an address. Example: free addresses {12, 14} and
            // BusId 13 give 12, which is then written back as BusId; InitSmartProduct runs again
            // with that address before the description is read.
            if (NeuAnlageModus && !DuplicateMode)
            {
                InitDataManager.Instance.InitSmartProduct(circuitBoard);
                EdtDescription = circuitBoard.CanNode.Description;

                if (AddressItems.Count != 0)
                {
                    if (circuitBoard.IsHolzfass())
                    {
                        FillDrpTapPool(GetDataLoader().GetTapLayoutCtl().GetOrCreateHolzfassTapLayout(circuitBoard.CanNode));
                        // Holzfass boards prefer address 30 when it is free, else the first free
                        // one.
                        DrpAddress = AddressItems.FirstOrDefault(x => x.Id == 30) ?? AddressItems[0];
                    }
                    else
                    {
                        DrpAddress = AddressItems.FirstOrDefault(x => x.Id == circuitBoard.CanNode.BusId) ?? AddressItems[0];
                    }
                    circuitBoard.CanNode.BusId = DrpAddress.Id;

                    InitDataManager.Instance.InitSmartProduct(circuitBoard);
                    EdtDescription = circuitBoard.CanNode.Description;
                }
                else
                {
                    // With no free address only a warning is logged; DrpAddress stays null and
                    // BusId is unchanged.
                    LogWriter.Instance.Log(MessageType.WARNING, Ausgabetexte.None + " " + Ausgabetexte.CanAddress + " " + Ausgabetexte.Available);
                }

                _anzeigen = oldMode;

                SetVisible();
            }
            else
            {
                DrpAddress = AddressItems.FirstOrDefault(x => x.Id == circuitBoard.CanNode.BusId);
                _anzeigen = oldMode;
            }
        }

        /// <summary>
        /// The list starts with a NOT_ASSIGNED entry with Id int.MinValue, followed by the pools of
        /// the layout's module, or the board's module without a layout. Without a pool the
        /// placeholder is selected; a pool not in the list gives null.
        /// </summary>
        private void FillDrpTapPool(TapLayout? tapLayout)
        {
            bool oldMode = _anzeigen;
            _anzeigen = true;

            DrpTapPool = null;
            TapPoolItems.Clear();
            TapPoolItems.Add(new SelectorItem(FlowCounterModeEnum.NOT_ASSIGNED.EnumTranslate(), int.MinValue));

            var tapCtl = GetDataLoader().GetTapPoolCtl();

            foreach (TapPool tp in tapCtl.GetReservoir().GetSmartProducts(tapLayout?.ModuleNr ?? cloneCircuitBoard!.ModuleNr))
            {
                TapPoolItems.Add(new SelectorItem(tp.DrinkArticle.Name, tp.Id));
            }

            DrpTapPool = (tapLayout?.TapPool == null) ?
                TapPoolItems.FirstOrDefault() :
                TapPoolItems.FirstOrDefault(x => x.Id == tapLayout.TapPool.Id);

            _anzeigen = oldMode;
        }

        /// <summary>
        /// Refreshes the revision, product code and serial number fields from the working copy's
        /// CanNode.
        /// </summary>
        private void DisplayParameter()
        {
            var cn = cloneCircuitBoard!.CanNode;
            EdtRevisionNumber = cn.RevisionNumber.ToString();
            EdtProductCode = cn.ProductCode.StringValue;
            EdtSerialNumber = cn.SerialNumber.ToString();
        }

        /// <summary>
        /// Zero gives an empty string, any other count its digits, for example 7 gives "7".
        /// </summary>
        private static string Anzahl(int n) => (n == 0) ? "" : n.ToString();
    }
}
