/*
 * Edits a single scale door sensor: the CAN node board it sits on and a number on that board, then
 * inserts, updates or deletes it through the scale door sensor control object. LoadData builds a
 * working copy, which is fresh init data in new-entry mode and otherwise a clone of the reservoir
 * entry. DisplayData fills the drop-down lists from that copy, and UpdateData writes the
 * selections back before DataChanged, DataValid and SaveData use it. Choosing a board runs
 * OnDrpScaleDoorSensorCanNodeChanged, which moves that board's CanNode onto the copy and refills
 * the numbers offered for it. In popup mode, saving hands the stored sensor back to the caller
 * instead of updating tiles.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.InitData;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcScaleDoorSensorViewModel : MaskeViewModel
    {
        private readonly ScaleDoorSensorCtl scaleDoorSensorCtl;
        private readonly CircuitBoardCtl circuitBoardCtl;
        /// <summary>
        /// Working copy edited by the form; null when nothing is loaded, which makes almost every
        /// method return early.
        /// </summary>
        private ScaleDoorSensor cloneScaleDoorSensor;
        /// <summary>
        /// Reservoir entry read in edit mode; DataChanged compares the working copy against it, and
        /// DisplayData uses it to choose the footer buttons.
        /// </summary>
        private ScaleDoorSensor SmartProductCompare;
        /// <summary>
        /// Second clone taken right after loading, used as the baseline by the field checks
        /// registered in the constructor.
        /// </summary>
        private ScaleDoorSensor trackerStart;
        /// <summary>
        /// Raised while a drop-down list is being refilled; the number fill saves and restores the
        /// previous value, so a fill nested inside another leaves it raised.
        /// </summary>
        private bool _anzeigen;

        [ObservableProperty]
        private bool _tlpGlobalVisible;

        [ObservableProperty]
        private CircuitBoard _drpScaleDoorSensorCanNode;

        [ObservableProperty]
        private SelectorItem _drpScaleDoorSensorCanNodeNumber;

        [ObservableProperty]
        private string _lblModulNumbers;

        [ObservableProperty]
        private bool _pnlModulNumbersVisible;

        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        public string LblScaleDoorSensorCanNode => Ausgabetexte.CanNode;

        public string LblScaleDoorSensorCanNodeNumber => Ausgabetexte.Number;
        public ObservableCollection<CircuitBoard> CanNodes { get; } = new();
        public ObservableCollection<SelectorItem> NumberItems { get; } = new();

        public UcScaleDoorSensorViewModel()
        {
            circuitBoardCtl = GetDataLoader().GetCircuitBoardCtl();
            scaleDoorSensorCtl = GetDataLoader().GetScaleDoorSensorCtl();

            // Each check compares the working copy with trackerStart; CAN nodes are compared
            // through their Util.ToTechStringOrEmpty text, numbers directly.
            FeldVerfolgen("lblScaleDoorSensorCanNode", "drpScaleDoorSensorCanNode", () => Util.ToTechStringOrEmpty(cloneScaleDoorSensor.CanNode) != Util.ToTechStringOrEmpty(trackerStart.CanNode));
            FeldVerfolgen("lblScaleDoorSensorCanNodeNumber", "drpScaleDoorSensorCanNodeNumber", () => cloneScaleDoorSensor.Number != trackerStart.Number);
        }

        public UcScaleDoorSensorViewModel(bool popup) : this()
        {
            PopupMode = popup;
            // The popup's menu node points at the sensor list of the active module, and the popup
            // always opens in new-entry mode.
            PopupKnoten = new Desktop.Menue.MenueKnoten(FormConnectorEnum.SCALE_DOOR_SENSORS, new ScaleDoor(GetActModuleNr()).DBKey);
            SetNewEditMode(true);
        }

        public override void SetNewEditMode(bool newEntryMode)
        {
            base.SetNewEditMode(newEntryMode);
            // Duplication is offered only outside popups, only for new entries, and only when a
            // CAN domain name control exists and the active module uses domains.
            DuplikatSichtbar = !PopupMode && newEntryMode && GetDataLoader().GetCanDomainNameCtl() != null && GetDataLoader().GetDomainManager().UseDomain(GetActModuleNr());
        }

        protected override Task DuplicateAsync()
        {
            return Task.CompletedTask;
        }

        public override void ResetData()
        {
            SetNewEditMode(false);
            SetEditable(LoadData());
            DisplayData();
        }

        protected override Task AddNewEntryAsync()
        {
            SetNewEditMode(true);
            SetEditable(LoadData());
            DisplayData();
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// In new-entry mode the copy comes from init data for the active module; otherwise it is
        /// cloned from the reservoir entry with the connector's key.
        /// </summary>
        protected override SmartProduct LoadData()
        {
            if (NeuAnlageModus)
            {
                cloneScaleDoorSensor = InitDataManager.Instance.InitScaleDoorSensor(GetActModuleNr());
            }
            else
            {
                // With no key there is nothing to edit, so the main area and footer buttons are
                // hidden and null is returned.
                if (FormConnector.DBKeyIsEmpty())
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                    cloneScaleDoorSensor = null;
                    return null;
                }
                SmartProductCompare = scaleDoorSensorCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey);
                cloneScaleDoorSensor = ScaleDoorSensor.Clone(SmartProductCompare);
            }

            if (cloneScaleDoorSensor == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "Keinen ScaleDoorSensor gefunden für " + FormConnector);
                return null;
            }

            // Taken after either branch, so the field checks always start from the state just
            // loaded, including fresh init data.
            trackerStart = ScaleDoorSensor.Clone(cloneScaleDoorSensor);
            return cloneScaleDoorSensor;
        }

        /*-----------------------------------------------------------------------
        CAN-Knoten
        -----------------------------------------------------------------------*/
        private void FillScaleDoorSensorCanNode()
        {
            if (cloneScaleDoorSensor == null)
            {
                return;
            }

            _anzeigen = true;
            // Clearing the selection fires the change handler with null, which returns at once, so
            // the copy's CAN node is not overwritten while the list is rebuilt.
            DrpScaleDoorSensorCanNode = null;
            CanNodes.Clear();
            // only show ScaleDoorSensor CircuitBoards
            foreach (CircuitBoard circuitBoard in circuitBoardCtl.GetScaleDoorSensorCircuitBoards(cloneScaleDoorSensor.ModuleNr))
            {
                CanNodes.Add(circuitBoard);
            }

            _anzeigen = false;
        }

        /*-----------------------------------------------------------------------
        Platine auswählen
        -----------------------------------------------------------------------*/
        private void SetScaleDoorSensorCanNode(CanNode canNode)
        {
            CircuitBoard circuitBoard = circuitBoardCtl.GetCircuitBoard(canNode, false);
            // The board is looked up again in CanNodes so that the selection is an item of the
            // bound list; if the board is missing there, the selection becomes null.
            DrpScaleDoorSensorCanNode = circuitBoard == null ? null : CanNodes.FirstOrDefault(x => x.Equals(circuitBoard));
        }

        /*-----------------------------------------------------------------------
        Adresse anzeigen in ComboBox
        -----------------------------------------------------------------------*/
        private void FillScaleDoorSensorCanNodeNumber(CircuitBoard circuitBoard)
        {
            if (circuitBoard == null)
            {
                return;
            }

            bool anz = _anzeigen;
            _anzeigen = true;

            // The selection is dropped before the list is cleared so it never refers to a removed
            // item.
            DrpScaleDoorSensorCanNodeNumber = null;

            NumberItems.Clear();
            // The board supplies the numbers available for the working copy; afterwards the copy's
            // current number is selected if it is among them, otherwise nothing is selected.
            Selector numbers = new Selector(circuitBoard.GetScaleDoorSensorCanNodeNumbersAvailable(cloneScaleDoorSensor));
            foreach (SelectorItem item in numbers.GetSelectors())
            {
                NumberItems.Add(item);
            }

            DrpScaleDoorSensorCanNodeNumber = NumberItems.FirstOrDefault(x => x.Id == cloneScaleDoorSensor.Number);
            
            _anzeigen = anz;
        }

        protected override void DisplayData()
        {
            if (cloneScaleDoorSensor == null)
            {
                return;
            }

            FillScaleDoorSensorCanNode();

            TlpGlobalVisible = true; // jetzt den Hauptbereich sichtbar
            SetButtonFooter(SmartProductCompare != null, NeuAnlageModus);

            if (!NeuAnlageModus)
            {
                TaltanorMessageContainer messageContainer = new TaltanorMessageContainer("Scale Door Sensor");
                FormConnector.Validate(cloneScaleDoorSensor, messageContainer);
                SetHeaderInfo(messageContainer, cloneScaleDoorSensor);
            }

            // The module-number panel is shown only when the data loader's major version is above
            // 51, e.g. 52 shows it and 51 hides it.
            PnlModulNumbersVisible = DataLoaderFactory.Instance.GetMajorVersion() > 51;
            if (PnlModulNumbersVisible)
            {
                LblModulNumbers = GetDataLoader().GetDomainManager().GetDomainStateDescription(cloneScaleDoorSensor);
            }

            // Selecting the board fires the change handler, which copies its CanNode onto the copy
            // and fills numbers; the next line fills the number list for that board directly.
            SetScaleDoorSensorCanNode(cloneScaleDoorSensor.CanNode);
            FillScaleDoorSensorCanNodeNumber(circuitBoardCtl.GetCircuitBoard(cloneScaleDoorSensor.CanNode, false));

            SetButtonFooter(cloneScaleDoorSensor != null, NeuAnlageModus);
            if (!NeuAnlageModus)
            {
                DataValid(cloneScaleDoorSensor);
            }
        }

        /*-----------------------------------------------------------------------
        Daten zusammensetzen
        -----------------------------------------------------------------------*/
        protected override void UpdateData()
        {
            if (cloneScaleDoorSensor == null)
            {
                return;
            }

            // With no board selected the copy gets an empty CanNode for its module, and with no
            // number selected Number becomes int.MinValue.
            cloneScaleDoorSensor.SetCanNode(DrpScaleDoorSensorCanNode != null ? DrpScaleDoorSensorCanNode.CanNode : new CanNode(cloneScaleDoorSensor.ModuleNr));
            cloneScaleDoorSensor.Number = DrpScaleDoorSensorCanNodeNumber?.Id ?? int.MinValue;
        }

        public override bool DataChanged()
        {
            if (cloneScaleDoorSensor == null)
            {
                return false;
            }

            UpdateData();
            // UpdateData runs first so the comparison sees what the form currently shows, not what
            // was last loaded.
            return !cloneScaleDoorSensor.Equals(SmartProductCompare);
        }

        protected override bool DataValid()
        {
            // A missing copy counts as valid, so nothing blocks closing when nothing is loaded.
            if ((cloneScaleDoorSensor == null) || (DataValid(cloneScaleDoorSensor)))
            {
                return true;
            }

            // The message text fills its {0} placeholder with the scale door sensor label.
            Dialog.ZeigeAsync(TaltanorMessageContainer.GetMessageErrorWarning(), Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.ScaleDoorSensor), DialogKnoepfe.Ok);
            return false;
        }

        /*-----------------------------------------------------------------------
        Daten speichern
        -----------------------------------------------------------------------*/
        public override bool SaveData()
        {
            if (cloneScaleDoorSensor == null)
            {
                return false;
            }

            UpdateData();
            if (!DataValid())
            {
                return false;
            }

            // Insert in new-entry mode, otherwise update under the copy's existing key; a failed
            // write returns false and leaves the form as it is.
            bool erg = NeuAnlageModus ? scaleDoorSensorCtl.Insert(cloneScaleDoorSensor) : scaleDoorSensorCtl.Update(cloneScaleDoorSensor, cloneScaleDoorSensor.DBKey);
            if (!erg)
            {
                return false;
            }

            // The stored entry is read back from the reservoir, so the connector preset, the popup
            // result and the new tile use that object rather than the working copy.
            ScaleDoorSensor smartProduct = scaleDoorSensorCtl.GetReservoir().GetSmartProduct(cloneScaleDoorSensor.DBKey);
            FormConnector.SetSmartProductPreset(smartProduct);
            if (PopupMode)
            {
                PopupBeenden(smartProduct);
                return erg;
            }

            if (NeuAnlageModus)
            {
                // The copy is dropped and edit mode reset before the new tile is added to the
                // menu.
                cloneScaleDoorSensor = null;
                SetNewEditMode(false);
                Menue?.NeueKachel(smartProduct);
                return erg;
            }

            // Edit mode refreshes the connector and then reloads the form from the reservoir
            // through ResetData.
            FormConnector.Update(smartProduct);

            ResetData();
            return erg;
        }

        /*-----------------------------------------------------------------------
        Scaledoorsensor löschen
        -----------------------------------------------------------------------*/
        protected override async Task DeleteDataAsync()
        {
            // Deletion needs a known connector type and a loaded copy; otherwise it silently does
            // nothing.
            if ((FormConnector == null) || (FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN) || (cloneScaleDoorSensor == null))
            {
                return;
            }

            if (await FormUtils.AskDeleteAsync(Ausgabetexte.ScaleDoorSensor, scaleDoorSensorCtl, cloneScaleDoorSensor))
            {
                if (scaleDoorSensorCtl.Delete(cloneScaleDoorSensor, null))
                {
                    cloneScaleDoorSensor = null;
                    // If the menu removes the tile, the form is left to it; with no menu or no
                    // tile the main area and buttons are hidden here.
                    if ((Menue == null) || (!Menue.EntferneKachel(FormConnector)))
                    {
                        TlpGlobalVisible = false; // Wenn es keine Kachel gab, dann den Hauptbereich unsichtbar machen
                        SetButtonFooter(false, false);
                    }

                    DatenGespeichertMelden();
                }
            }
        }

        public async Task CmdNewCanTeilnehmerAsync()
        {
            if (cloneScaleDoorSensor == null)
            {
                return;
            }

            // The CAN node popup is offered only boards that the circuit board factory lists as
            // available for scale door sensors.
            UcCanNodeViewModel popup = await UcCanNodeViewModel.PopupAsync((circuitBoardCtl.GetFactory() as CircuitBoardFactory).GetCircuitBoardAvailableScaleDoorSensors());
            bool ok = popup != null;
            if (ok)
            {
                // The chain stops if the popup could not be created or the window was not
                // confirmed.
                ok = await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.CanNode);
            }

            if (ok)
            {
                // Only a CanNode result is stored; either way, the board list is rebuilt and the
                // copy's node reselected so a newly created board appears and is chosen.
                if (popup.PopupErgebnis is CanNode kn)
                {
                    cloneScaleDoorSensor.SetCanNode(kn);
                }

                FillScaleDoorSensorCanNode();
                SetScaleDoorSensorCanNode(cloneScaleDoorSensor.CanNode);
            }
        }

        /// <summary>
        /// Null arrives while lists are cleared and is ignored; a real board becomes the copy's CAN
        /// node and its free numbers are loaded.
        /// </summary>
        partial void OnDrpScaleDoorSensorCanNodeChanged(CircuitBoard value)
        {
            if ((value == null) || cloneScaleDoorSensor == null)
            {
                return;
            }

            cloneScaleDoorSensor.SetCanNode(value.CanNode);
            FillScaleDoorSensorCanNodeNumber(value);
        }
    }
}
