/*
 * Edits a single scale door: a working copy is either created new or cloned from the reservoir,
 * shown through dropdowns, a user list and a grid of scales, and written back and saved through
 * the scale door controller. LoadData builds the working copy (cloneScaleDoor) and DisplayData
 * fills the controls from it, in that order. UpdateData copies the control values back into the
 * copy, and SaveData, DataChanged and validation all rely on it. Three ScaleDoor references are
 * kept side by side: the edited copy, a snapshot taken at display time for per-field change
 * tracking, and the stored reservoir version used by DataChanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Validater;
using System.Collections.ObjectModel;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    /// <summary>
    /// Waage Maske
    /// </summary>
    public partial class UcScaleDoorViewModel : MaskeViewModel
    {
        #region private

        // Controllers
        private readonly ScaleDoorCtl scaleDoorCtl;
        private readonly LockCtl lockCtl;
        private readonly CanDisplayCtl canDisplayCtl;
        private readonly ValveCtl valveCtl;
        private readonly ScaleDoorSensorCtl scaleDoorSensorCtl;
        private readonly ScaleCtl scaleCtl;
        /// <summary>
        /// Nullable; when the data loader returns no user controller, UserVisible is false, no
        /// users are loaded and FillScaleDoorUser does nothing.
        /// </summary>
        private readonly ScaleDoorUserCtl? scaleDoorUserCtl;
        /// <summary>
        /// Working copy bound to the controls; null means nothing is loaded or the door was
        /// deleted, and most methods return early in that case.
        /// </summary>
        private ScaleDoor? cloneScaleDoor = null;
        /// <summary>
        /// Snapshot cloned in DisplayData; the change-tracking lambdas compare the working copy
        /// against it.
        /// </summary>
        private ScaleDoor? trackerStart = null;
        /// <summary>
        /// Stored version read from the reservoir in LoadData; DataChanged compares against it, and
        /// OnDrpValveChanged checks its sensor.
        /// </summary>
        private ScaleDoor? oldScaleDoor = null;

        /// <summary>
        /// Waage
        /// </summary>
        private Scale ActScale { get; set; }

        /// <summary>
        /// Auf/Zu (Einschränkung an Benutzer) durch Kundenbezogenheit verbergen.
        /// </summary>
        public bool UserVisible { get => scaleDoorUserCtl != null; }

        /// <summary>
        /// Read from the basic settings on every access, so a settings change applies without
        /// rebuilding the view model.
        /// </summary>
        public int EdtDescriptionMaxLength { get => DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength; }
        #endregion

        #region Properties
        /// <summary>
        /// UpdateData passes this through Text() with the current description as the second
        /// argument before storing it.
        /// </summary>
        [ObservableProperty]
        private string _edtDescription;

        /// <summary>
        /// Anzeigen und Haupt-Schloss.
        /// </summary>
        [ObservableProperty]
        private LockDisplayLock _drpDisplaysAndMainLocks;

        /// <summary>
        /// Ventil
        /// </summary>
        [ObservableProperty]
        private SelectorItem _drpValve;

        /// <summary>
        /// Sensor
        /// </summary>
        [ObservableProperty]
        private SelectorItem _drpSensor;

        /// <summary>
        /// Betriebsmodus
        /// </summary>
        [ObservableProperty]
        private SelectorItem _drpWorkMode;

        /// <summary>
        /// Benutzer-Liste
        /// </summary>
        [ObservableProperty]
        private ScaleDoorUser _lstbxUser;

        /// <summary>
        /// Holds every user mapping, including those flagged DeleteMeFlag, so that removals still
        /// reach SaveWithSensorAndUsers; only the unflagged ones are shown.
        /// </summary>
        private readonly List<ScaleDoorUser> scaleDoorUsers = new();
        /// <summary>
        /// Set by adding or removing a user and reset in LoadData; it feeds DataChanged and the
        /// tracking of the user field, because the list has no per-field comparison.
        /// </summary>
        private bool dataChanged_ScaleDoorUser = false;

        /// <summary>
        /// Set by SetVisibleScaleDoorUser; it needs a user controller and a work mode that supports
        /// user mapping.
        /// </summary>
        [ObservableProperty]
        private bool _userEnabled;

        #endregion

        #region allLabels

        public string LblDescription => Ausgabetexte.Description;
        public string LblDisplaysAndMainLocks => Ausgabetexte.Assignment;
        public string LblWorkMode => Ausgabetexte.WorkingMode;
        public string LblSensor => Ausgabetexte.Sensor;
        public string LblUser => Ausgabetexte.User;
        public string LblValve => Ausgabetexte.Valve;

        #endregion

        #region grid headers

        public string HdrCanNode => Ausgabetexte.CanNode;
        public string HdrName => Ausgabetexte.Name;
        public string HdrOperatingMode => Ausgabetexte.OperatingMode;

        #endregion

        #region Lesender Zugriff

        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        #endregion

        #region ObservableProperty

        /// <summary>
        /// Set to false when no record can be loaded, or after a delete whose tile could not be
        /// removed.
        /// </summary>
        [ObservableProperty]
        private bool _tlpGlobalVisible = true;

        #endregion

        #region Objektlisten

        /// <summary>
        /// These collections are cleared and refilled, never replaced, so the bound controls keep
        /// the same instances.
        /// </summary>
        public ObservableCollection<LockDisplayLock> DisplaysAndMainLocks { get; } = new ObservableCollection<LockDisplayLock>();
        public ObservableCollection<SelectorItem> ValveItems { get; } = new ObservableCollection<SelectorItem>();
        public ObservableCollection<SelectorItem> SensorItems { get; } = new ObservableCollection<SelectorItem>();
        public ObservableCollection<SelectorItem> WorkModes { get; } = new ObservableCollection<SelectorItem>();
        public ObservableCollection<ScaleDoorUser> UserItems { get; } = new ObservableCollection<ScaleDoorUser>();

        #endregion

        #region Waagen

        public ObservableCollection<WaagenZeile> Scales { get; } = new ObservableCollection<WaagenZeile>();

        #endregion

        #region Initialisierung

        /// <summary>
        /// The tracking lambdas dereference cloneScaleDoor and trackerStart with '!', so they may
        /// be evaluated only after LoadData and DisplayData have set both.
        /// </summary>
        public UcScaleDoorViewModel()
        {
            scaleCtl = GetDataLoader().GetScaleCtl();
            scaleDoorCtl = GetDataLoader().GetScaleDoorCtl();
            lockCtl = GetDataLoader().GetLockCtl();
            canDisplayCtl = GetDataLoader().GetCanDisplayCtl();
            valveCtl = GetDataLoader().GetValveCtl();
            scaleDoorSensorCtl = GetDataLoader().GetScaleDoorSensorCtl();
            scaleDoorUserCtl = GetDataLoader().GetScaleDoorUserCtl();

            /*
             * Änderungsverfolgung
             */
            FeldVerfolgen("lblWorkMode", "drpWorkMode", () => cloneScaleDoor!.Mode != trackerStart!.Mode);
            // References are compared through their Util.ToTechStringOrEmpty strings rather than
            // by reference equality, because trackerStart is a separate clone of the working copy.
            FeldVerfolgen("lblSensor", "drpSensor", () => Util.ToTechStringOrEmpty(cloneScaleDoor!.ScaleDoorSensor) != Util.ToTechStringOrEmpty(trackerStart!.ScaleDoorSensor));
            FeldVerfolgen("lblValve", "drpValve", () => Util.ToTechStringOrEmpty(cloneScaleDoor!.Valve) != Util.ToTechStringOrEmpty(trackerStart!.Valve));
            FeldVerfolgen("lblDisplaysAndMainLocks", "drpDisplaysAndMainLocks", () => Util.ToTechStringOrEmpty(cloneScaleDoor!.LockDisplayLock) != Util.ToTechStringOrEmpty(trackerStart!.LockDisplayLock));
            FeldVerfolgen("lblDescription", "edtDescription", () => cloneScaleDoor!.Description != trackerStart!.Description);
            // The user list has no value to compare, so the flag set by BenutzerHinzufuegenAsync
            // and BenutzerEntfernen is tracked instead.
            FeldVerfolgen("lblUser", "btnRemoveScaleDoorUser", () => dataChanged_ScaleDoorUser);
        }
        /// <summary>
        /// A null scaleDoor switches to new-entry mode. The popup key then uses the scale's module
        /// number with int.MinValue as its id; otherwise the key comes from a clone of the given
        /// door.
        /// </summary>
        public UcScaleDoorViewModel(Scale scale, ScaleDoor scaleDoor) : this()
        {
            ActScale = scale;

            NeuAnlageModus = scaleDoor == null;

            DBKey dBKey = (scaleDoor == null) ? new ScaleDoor(scale.ModuleNr, int.MinValue).DBKey : ScaleDoor.Clone(scaleDoor).DBKey;

            PopupKnoten = new ObsaTra.Desktop.Menue.MenueKnoten(FormConnectorEnum.SCALE_DOORS, dBKey, new ScaleDoorValidator());
        }
        #endregion

        #region MaskeViewModel

        public override (int, int) PopupGroesse => (691, 476);

        /// <summary>
        /// The order matters: new mode must be set before LoadData so that it initialises a fresh
        /// door, and DisplayData needs the copy that LoadData produced.
        /// </summary>
        protected override Task AddNewEntryAsync()
        {
            SetNewEditMode(true);

            SetEditable(LoadData());
            DisplayData();

            SetFooter();

            return Task.CompletedTask;
        }
        /// <summary>
        /// The footer is refreshed after the base call, because its buttons depend on
        /// NeuAnlageModus.
        /// </summary>
        public override void SetNewEditMode(bool state)
        {
            base.SetNewEditMode(state);
            SetFooter();
        }

        /// <summary>
        /// The first argument is true only while a working copy exists, so delete and save are tied
        /// to a loaded door.
        /// </summary>
        private void SetFooter()
        {
            SetButtonFooter(cloneScaleDoor != null, NeuAnlageModus);
        }

        /// <summary>
        /// Daten aus der Maske holen und dann versuchen zu Speichern und 
        /// </summary>
        /// <returns>true, Speichern hat geklappt.</returns>
        public override bool SaveData()
        {
            bool result = false;

            // Copies the current control values into the working copy, so that validation and
            // saving see what is on screen.
            UpdateData();

            if (DataValid())
            {
                // Saves the door together with its sensor and the full user list, including
                // flagged removals; on failure the method returns false without resetting
                // anything.
                result = scaleDoorCtl.SaveWithSensorAndUsers(cloneScaleDoor, scaleDoorUsers, GetActModuleNr(), NeuAnlageModus);

                if (!result) return result;

                // Reads the stored door back from the reservoir, so the popup result, the new tile
                // or the connector update uses the saved state and not the working copy.
                ScaleDoor? storedItem = scaleDoorCtl.GetReservoir().GetSmartProduct(cloneScaleDoor!.DBKey, true);

                // In popup mode the stored item is handed back to the caller and the mask closes,
                // skipping the tile handling and ResetData.
                if (PopupMode)
                {
                    PopupBeenden(storedItem);

                    return result;
                }

                if (NeuAnlageModus)
                {
                    // The copy is cleared before leaving new mode, so SetFooter inside
                    // SetNewEditMode hides the buttons that need a loaded door.
                    cloneScaleDoor = null;
                    SetNewEditMode(false);

                    Menue?.NeueKachel(storedItem);
                }
                else
                {
                    FormConnector.Update(storedItem);
                }

                ResetData();
            }

            // Stays false when DataValid fails, and nothing is saved in that case.
            return result;
        }
        /// <summary>
        /// Without a working copy there is nothing to write into.
        /// </summary>
        protected override void UpdateData()
        {
            if (cloneScaleDoor == null) return;

            cloneScaleDoor.Description = Text(EdtDescription, cloneScaleDoor.Description);

            if (DrpDisplaysAndMainLocks != null)
            {
                cloneScaleDoor.SetLockDisplayLock(DrpDisplaysAndMainLocks);
            }

            if (DrpValve != null)
            {
                // The "not assigned" entry has the id int.MinValue and clears the valve. Any other
                // id is looked up under the active module number; for example, Id 7 becomes
                // DBKey(activeModule, 7).
                cloneScaleDoor.SetValve(DrpValve.Id != int.MinValue 
                                           ? valveCtl.GetReservoir().GetSmartProduct(new DBKey(DataLoaderFactory.Instance.GetActiveModuleNr(), DrpValve.Id) ,true)
                                           : null);
            }


            if (DrpSensor != null)
            {
                // The sensor object stored as the entry's Tag in FillScaleDooreSensor is passed
                // back to the controller together with the id and both module numbers, and the
                // controller settles the final sensor.
                cloneScaleDoor.SetScaleDoorSensor(scaleDoorSensorCtl.ResolveForModule(
                    DrpSensor.Id,
                    (ScaleDoorSensor?)DrpSensor.Tag,
                    DataLoaderFactory.Instance.GetActiveModuleNr(),
                    cloneScaleDoor.ModuleNr));
            }

            // int.MinValue is passed to GetDrpValue as its fallback argument.
            cloneScaleDoor.Mode = (ScaleDoorWorkModeEnum)FormUtils.GetDrpValue(DrpWorkMode, int.MinValue);
        }
        /// <summary>
        /// Besides answering the question, this calls UpdateData and so overwrites the working copy
        /// with the current control values.
        /// </summary>
        public override bool DataChanged()
        {
            if (FormConnector == null) return false;
            if (FormConnector.DBKey == null && !NeuAnlageModus) return false;
            if (cloneScaleDoor == null) return false;

            UpdateData();
            // A change to the user list counts even when the door itself equals the stored
            // version.
            return (dataChanged_ScaleDoorUser || !cloneScaleDoor.Equals(oldScaleDoor));
        }
        protected override SmartProduct? LoadData()
        {
            if (NeuAnlageModus)
            {
                // In new-entry mode the door is initialised for the active module and the current
                // scale, and any users left over from a previous entry are dropped.
                cloneScaleDoor = InitDataManager.Instance.InitScaleDoor(GetActModuleNr(), ActScale);
                scaleDoorUsers.Clear();
            }
            else
            {
                // An edit mask with an empty key shows nothing: the layout and the delete button
                // are hidden and no copy is kept.
                if (FormConnector.DBKeyIsEmpty())
                {
                    TlpGlobalVisible = false;
                    LoeschenSichtbar = false;
                    cloneScaleDoor = null;
                    return null;
                }

                cloneScaleDoor = ScaleDoor.Clone(scaleDoorCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));

                // Users are reloaded only when a user controller exists; otherwise the list keeps
                // its previous contents.
                if (scaleDoorUserCtl != null)
                {
                    scaleDoorUsers.Clear();
                    scaleDoorUsers.AddRange(scaleDoorUserCtl.GetScaleDoorUsers(cloneScaleDoor));
                }
            }

            // Reset in both branches, so freshly loaded data never counts as changed users.
            dataChanged_ScaleDoorUser = false;

            if (cloneScaleDoor == null) return null;

            SetHeaderInfos(cloneScaleDoor);
            HighlightInvalidControls(TaltanorMessageContainer);

            // Taken directly from the reservoir without Clone, as the comparison base for
            // DataChanged.
            oldScaleDoor = scaleDoorCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true)!;

            SetFooter();

            return cloneScaleDoor;
        }

        protected override void DisplayData()
        {
            // The snapshot is taken before the controls are filled, so the trackers compare
            // against the state at display time; it becomes null together with the copy.
            trackerStart = cloneScaleDoor == null ? null : ScaleDoor.Clone(cloneScaleDoor);

            if (cloneScaleDoor == null) return;

            // Filling the lock and display dropdown also returns the entry to select for the
            // door's current LockDisplayLock.
            DrpDisplaysAndMainLocks = DropDownUtils.FillDrpDisplaysAndMainLocks(cloneScaleDoor.ModuleNr,
                                                                                DisplaysAndMainLocks,
                                                                                cloneScaleDoor.LockDisplayLock,
                                                                                lockCtl,
                                                                                canDisplayCtl, false, false);

            FillValves();
            FillScaleDooreSensor();
            FillMode();
            FillGridScales();
            FillScaleDoorUser(cloneScaleDoor.Mode);

            EdtDescription = cloneScaleDoor.Description;

            TlpGlobalVisible = true;

            SetVisibleScaleDoorUser(cloneScaleDoor.Mode);

            // Validation messages are collected only for existing doors: first from the connector,
            // then from its validator if there is one, and the header shows them.
            if (!NeuAnlageModus)
            {
                TaltanorMessageContainer messages = new("Scale Door");
                FormConnector.Validate(cloneScaleDoor, messages);
                FormConnector.TaltanorValidator?.Validate(cloneScaleDoor, messages);
                SetHeaderInfo(messages, cloneScaleDoor);
            }
        }
        /// <summary>
        /// Lists the power-locked valves available for the door's module; the current valve is
        /// passed in so that the controller can take it into account.
        /// </summary>
        private void FillValves()
        {
            Selector selector = new();

            foreach (Valve v in scaleDoorCtl.GetPowerLockedValvesAvailableToUse(cloneScaleDoor!.ModuleNr, cloneScaleDoor.Valve))
            {
                selector.Add(new SelectorItem(GetValveDescription(v), v.Id));
            }

            // Adds the "not assigned" entry with id int.MinValue, which UpdateData maps back to no
            // valve.
            selector.Add(new SelectorItem(GetValveDescription(null), int.MinValue));

            ValveItems.Clear();
            foreach (var item in selector.GetSelectors())
            {
                ValveItems.Add(item);
            }

            // Selects the current valve by its id and falls back to "not assigned" when there is
            // no valve or no matching entry. Setting DrpValve runs OnDrpValveChanged.
            DrpValve = cloneScaleDoor.Valve != null ? selector.GetSelectorItem(cloneScaleDoor.Valve.Id) : null;
            DrpValve ??= selector.GetSelectorItem(int.MinValue);
        }
        private static string GetValveDescription(Valve? valve)
        {
            return valve != null ? valve.DisplayMember : Ausgabetexte.NotAssigned;
        }
        /// <summary>
        /// In die Listbox sollen nur die nicht gelöschten Benutzer.
        /// </summary>
        /// <param name="mode"></param>
        private void FillScaleDoorUser(ScaleDoorWorkModeEnum mode)
        {
            if (scaleDoorUserCtl == null) return;

            UserItems.Clear();

            if (MuxScaleDoor.SupportsUserMapping(mode))
            {
                foreach (var item in scaleDoorUsers.Where(x => x.DeleteMeFlag == false))
                {
                    UserItems.Add(item);
                }
            }
        }
        /// <summary>
        /// Each sensor object is stored as its entry's Tag, which UpdateData reads back; "not used"
        /// has id int.MinValue and is the fallback selection.
        /// </summary>
        private void FillScaleDooreSensor()
        {
            Selector selector = new();
            SelectorItem? notUsed;

            /*
             * Fuer den Selector werden die aktuell verfuegbaren Sensoren genutzt
             */
            foreach (var sensor in GetDataLoader().GetCircuitBoardCtl().GetScaleDoorSensorsAvailableToUse(cloneScaleDoor!.ModuleNr, cloneScaleDoor.ScaleDoorSensor))
            {
                selector.Add(new SelectorItem(GetSensorDescription(sensor), sensor.Id, sensor));
            }

            notUsed = new SelectorItem(Ausgabetexte.NotUsed, int.MinValue);
            selector.Add(notUsed);

            SensorItems.Clear();

            foreach (var item in selector.GetSelectors())
            {
                SensorItems.Add(item);
            }

            DrpSensor = cloneScaleDoor.ScaleDoorSensor != null ? selector.GetSelectorItem(cloneScaleDoor.ScaleDoorSensor.Id) : null;
            DrpSensor ??= notUsed;
        }
        /// <summary>
        /// Builds the label "BusId.Number", so BusId 3 and Number 2 give "3.2". A sensor without a
        /// CanNode is logged as an error and given a marked "not used" label, and a null sensor
        /// gives the plain "not used" text.
        /// </summary>
        private static string GetSensorDescription(ScaleDoorSensor s)
        {
            if (s != null && s.CanNode == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "ScaleDoorSensor hat keinen gültigen CanNode: ", s);
                return "Error CanNode -> " + Ausgabetexte.NotUsed;
            }

            return s != null ? (s.BusId.ToString() + "." + s.Number.ToString()) : Ausgabetexte.NotUsed;
        }
        /// <summary>
        /// The first two modes are always offered; USER_MAPPING is added only when GetMajorVersion
        /// returns 51 or more.
        /// </summary>
        private void FillMode()
        {
            Selector selector = new();

            /*
             * Selector für WorkModes vorbereiten
             */

            /*
             * Normale Anlagen
             */
            selector.Add(new SelectorItem(ScaleDoorWorkModeEnum.AUTHORIZATION.EnumTranslate(), (int)ScaleDoorWorkModeEnum.AUTHORIZATION));
            selector.Add(new SelectorItem(ScaleDoorWorkModeEnum.IMMEDIATELY.EnumTranslate(), (int)ScaleDoorWorkModeEnum.IMMEDIATELY));

            /*
             * NLE-Anlagen
             */
            if (DataLoaderFactory.Instance.GetMajorVersion() >= 51)
            {
                selector.Add(new SelectorItem(ScaleDoorWorkModeEnum.USER_MAPPING.EnumTranslate(), (int)ScaleDoorWorkModeEnum.USER_MAPPING));
            }

            WorkModes.Clear();
            foreach (var item in selector.GetSelectors())
            {
                WorkModes.Add(item);
            }

            DrpWorkMode = selector.GetSelectorItem((int)cloneScaleDoor!.Mode);
        }
        /// <summary>
        /// Rebuilds the grid from the scales that scaleCtl returns for this door, labelled
        /// "BusId.Number" like the sensors, with their translated mode.
        /// </summary>
        private void FillGridScales()
        {
            Scales.Clear();
            foreach (var scale in scaleCtl.GetScales(cloneScaleDoor))
            {
                Scales.Add(new WaagenZeile { CanTeilnehmer = scale.BusId.ToString() + "." + scale.Number.ToString(),
                                               Bezeichnung = scale.Name,
                                               Betriebsmodus = scale.Mode.EnumTranslate() });
            }
        }
        private void SetVisibleScaleDoorUser(ScaleDoorWorkModeEnum mode)
        {
            UserEnabled = scaleDoorUserCtl != null && MuxScaleDoor.SupportsUserMapping(mode);
        }

        /// <summary>
        /// Deletes only after confirmation and a successful controller delete. If there is no menu
        /// or its tile cannot be removed, the mask is hidden and its footer buttons are turned off
        /// instead.
        /// </summary>
        protected override async Task DeleteDataAsync()
        {
            if (cloneScaleDoor == null) return;

            if (await FormUtils.AskDeleteAsync(Ausgabetexte.ScaleDoor, scaleDoorCtl, cloneScaleDoor) &&
                scaleDoorCtl.Delete(cloneScaleDoor))
            {
                cloneScaleDoor = null;

                if (Menue == null || !Menue.EntferneKachel(FormConnector))
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                }

                DatenGespeichertMelden();
            }
        }
        /// <summary>
        /// True when there is no working copy, because there is nothing to validate.
        /// </summary>
        protected override bool DataValid()
        {
            return cloneScaleDoor == null || DataValid(cloneScaleDoor, false, PopupMode);
        }
        #endregion

        #region Benutzer

        /// <summary>
        /// Offers only the editable users for which GetScaleDoorUser finds no entry in the current
        /// list. A chosen user becomes a new mapping under the door's module, and the list is
        /// redrawn even when the selection is cancelled.
        /// </summary>
        public async Task BenutzerHinzufuegenAsync()
        {
            List<SmartProduct> users = GetDataLoader().GetUserCtl().GetUserToEdit()
                .Where(item => scaleDoorUserCtl!.GetScaleDoorUser(cloneScaleDoor, item, scaleDoorUsers) == null)
                .Cast<SmartProduct>()
                .ToList();

            User? user = await FrmSelectSmartProduct.AuswaehlenAsync(users, Ausgabetexte.User) as User;

            if (user != null)
            {
                ScaleDoorUser scaleDoorUser = new(cloneScaleDoor!.ModuleNr);
                scaleDoorUser.SetScaleDoor(cloneScaleDoor);
                scaleDoorUser.SetUser(user);

                scaleDoorUsers.Add(scaleDoorUser);
                
                dataChanged_ScaleDoorUser = true;
            }

            FillScaleDoorUser((ScaleDoorWorkModeEnum)FormUtils.GetDrpValue(DrpWorkMode, int.MinValue));
        }
        /// <summary>
        /// Flags the matching entry instead of removing it, so FillScaleDoorUser hides it while the
        /// save still receives it. The selection is cleared afterwards.
        /// </summary>
        public void BenutzerEntfernen()
        {
            if (LstbxUser == null) return;

            ScaleDoorUser? scaleDoorUser = scaleDoorUserCtl!.GetScaleDoorUser(LstbxUser.ScaleDoor, LstbxUser.User, scaleDoorUsers);

            if (scaleDoorUser != null)
            {
                scaleDoorUser.DeleteMeFlag = true;
                dataChanged_ScaleDoorUser = true;
            }

            LstbxUser = null;

            FillScaleDoorUser((ScaleDoorWorkModeEnum)FormUtils.GetDrpValue(DrpWorkMode, int.MinValue));
        }

        /// <summary>
        /// Joins the DisplayUser texts of the visible users, so two users shown as X and Y give "X,
        /// Y".
        /// </summary>
        public string BenutzerListe
        {
            get => string.Join(", ", UserItems.Select(u => u.DisplayUser));
        }

        #endregion

        #region Ventil erzeugen

        /// <summary>
        /// Seeds a new valve from the door's module, the current scale and the typed description,
        /// and edits it in a popup. A returned valve is assigned, and the sensor list is refreshed
        /// when EnsureForValve returns a sensor for it.
        /// </summary>
        public async Task CmdNewVentilAsync()
        {
            if (cloneScaleDoor == null) return;

            Valve? newValve = InitDataManager.Instance.InitNextDoorValve(cloneScaleDoor.ModuleNr, ActScale, EdtDescription);

            UcValvesViewModel ucValve = new UcValvesViewModel(newValve, true);

            if (await TaltanorPopupFenster.ZeigeAsync(ucValve, Ausgabetexte.Valve))
            {
                if (ucValve.PopupErgebnis is Valve v)
                {
                    cloneScaleDoor.SetValve(v);

                    ScaleDoorSensor? sensor = scaleDoorSensorCtl.EnsureForValve(v);
                    if (sensor != null)
                    {
                        cloneScaleDoor.SetScaleDoorSensor(sensor);
                        FillScaleDooreSensor();
                    }
                }

                FillValves();
            }
        }

        /// <summary>
        /// A sensor created in the popup is assigned directly, and the sensor dropdown is rebuilt
        /// whenever the popup is confirmed.
        /// </summary>
        public async Task CmdNewScaleDoorSensorAsync()
        {
            if (cloneScaleDoor == null) return;

            UcScaleDoorSensorViewModel popup = new(true);

            if (await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.Valve))
            {
                if (popup.PopupErgebnis is ScaleDoorSensor s)
                {
                    cloneScaleDoor.SetScaleDoorSensor(s);
                }

                FillScaleDooreSensor();
            }
        }

        /// <summary>
        /// Lets the user pick a CAN node limited to display modules. If the selection is made and
        /// the popup confirmed, a new LockDisplayLock is created from that node and assigned; the
        /// dropdown is refilled in every case.
        /// </summary>
        public async Task CmdAddKellnerschlossAsync()
        {
            if (cloneScaleDoor == null) return;

            UcCanNodeViewModel? popup = await UcCanNodeViewModel.PopupAsync(new List<CircuitBoardEnum>() { CircuitBoardEnum.DISPLAY_MODULE });
            bool done = popup != null;

            if (done)
            {
                done = await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.Display);
            }

            if (done)
            {
                cloneScaleDoor.SetLockDisplayLock(GetDataLoader()
                                                    .GetLockDisplayLockCtl()
                                                    .CreateLockDisplayLock(popup!.PopupErgebnis as CanNode));
            }

            DrpDisplaysAndMainLocks = DropDownUtils.FillDrpDisplaysAndMainLocks(cloneScaleDoor.ModuleNr,
                                                                                DisplaysAndMainLocks,
                                                                                cloneScaleDoor.LockDisplayLock,
                                                                                lockCtl,
                                                                                canDisplayCtl, false, false);
        }

        #endregion

        #region RelayCommands

        /// <summary>
        /// Runs every time DrpValve is set, including from FillValves. A sensor is picked
        /// automatically only when the stored door has no sensor yet; it is found from the valve's
        /// CanNode and Number, and the current sensor is kept when SensorItems has no matching
        /// entry.
        /// </summary>
        partial void OnDrpValveChanged(SelectorItem? value)
        {
            /*
            * jedes Ventil hat einen eigenen Sensor, der AutoSync-Verhalten soll aber nur 
            * angestoßen werden, wenn es noch keine alte Referenz gab.
            */
            if (value == null) return;
            if (oldScaleDoor == null) return;
            if (oldScaleDoor.ScaleDoorSensor != null) return;

            Valve valve = (Valve)valveCtl.GetReservoir().GetSmartProduct(new DBKey(DataLoaderFactory.Instance.GetActiveModuleNr(), value.Id), true)!;

            if (valve?.CanNode != null)
            {
                ScaleDoorSensor? newScaleDoorSensor = scaleDoorSensorCtl.GetScaleDoorSensor(valve.CanNode, valve.Number);

                if (newScaleDoorSensor != null)
                {
                    DrpSensor = SensorItems.FirstOrDefault(s => s.Id == newScaleDoorSensor.Id) ?? DrpSensor;
                }
            }
        }

        /// <summary>
        /// Changing the work mode re-evaluates whether users are enabled and rebuilds the visible
        /// user list for the new mode.
        /// </summary>
        partial void OnDrpWorkModeChanged(SelectorItem? value)
        {
            if (value == null) return;

            ScaleDoorWorkModeEnum mode = (ScaleDoorWorkModeEnum)value.Id;

            SetVisibleScaleDoorUser(mode);
            FillScaleDoorUser(mode);
        }
        #endregion
    }
}
