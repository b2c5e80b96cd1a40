/*
 * Edits one waiter lock (its default user, partner lock, announce IP and inverted-display flag)
 * and, in new-entry mode, lets the user pick one of the locks not created yet. LoadData fetches
 * the stored lock, or fills the list of free locks, and works on clones while recording start
 * values that the FeldVerfolgen predicates compare against. DisplayData then fills the drop-down
 * collections and bound properties; the anzeigen flag keeps OnDrpLockChanged from replacing
 * cloneLock meanwhile. The property-change handlers write edits straight into cloneLock and
 * clonePartner, DataChanged compares them with the stored lock, and SaveData passes lock, partner
 * and default user to LockCtl in one call.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Stammdaten;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    /// <summary>
    /// Maske für ein Kellnerschloss: Standardbenutzer, Partnerschloss, Ziel-IP und invertierte Anzeige
    /// sowie Neuanlage noch nicht angelegter Schlösser.
    /// </summary>
    public partial class UcWaiterLockButtonViewModel : MaskeViewModel
    {

        #region Felder

        /// <summary>
        /// Loads, saves and deletes locks and resolves a lock's partner, default user and partner
        /// candidates.
        /// </summary>
        private readonly LockCtl lockCtl;

        private readonly UserCtl userCtl;

        private readonly UserGroupCtl userGroupCtl;

        /// <summary>
        /// May be null; then ZeitModus stays false and the user count text falls back to 0.
        /// </summary>
        private readonly DefaultUserCtl? defaultUserCtl;

        /// <summary>
        /// Placeholder for "no default user", always the first entry of UserItems.
        /// </summary>
        private readonly User noUser;

        /// <summary>
        /// Placeholder lock built with the Unallocated text; first entry of PartnerItems and the
        /// fallback whenever a lock has no partner.
        /// </summary>
        private readonly Lock noPartner;

        /// <summary>
        /// Working copy that the bound properties edit; in new-entry mode it is the selected
        /// LockItems entry itself rather than a clone.
        /// </summary>
        private Lock? cloneLock;

        private Lock? clonePartner;

        private User? cloneDefaultUser;

        /// <summary>
        /// The stored lock as loaded in edit mode; DataChanged compares cloneLock against it, and
        /// it is null in new-entry mode and after a delete.
        /// </summary>
        private Lock? SmartProductCompare;

        /// <summary>
        /// Lock number to preselect when NeuAnlageFuellen runs; only NeuPopup sets it.
        /// </summary>
        private int? popupAdresse;

        /// <summary>
        /// Set once the free-lock list is filled, so later LoadData calls in new-entry mode keep
        /// the current choice; cleared when new-entry mode ends.
        /// </summary>
        private bool neuGefuellt;

        /// <summary>
        /// True while the code itself sets DrpLock, so OnDrpLockChanged ignores that change.
        /// </summary>
        private bool anzeigen;

        /// <summary>
        /// Start values captured in LoadData; the change-tracking predicates from the constructor
        /// compare the current values against them.
        /// </summary>
        private string startUser;

        private string startPartner;

        private string startIp;

        private bool startInverted;

        #endregion

        #region Felder für die Felder des View-Models

        [ObservableProperty]
        private Lock? _drpLock;

        [ObservableProperty]
        private User? _drpDefaultUser;

        [ObservableProperty]
        private Lock? _drpPartnerschloss;

        [ObservableProperty]
        private string? _edtAnnounceToIp;

        [ObservableProperty]
        private bool _chkShowInverted;

        [ObservableProperty]
        private string? _lblKelnerschlossIndex;

        [ObservableProperty]
        private string? _btnManageDefaultUserText;

        /// <summary>
        /// Its change handler raises the four visibility properties that depend on it.
        /// </summary>
        [ObservableProperty]
        private bool _zeitModus;

        [ObservableProperty]
        private bool _btnAddDisplaySichtbar;

        [ObservableProperty]
        private bool _tlpGlobalVisible = true;

        /// <summary>
        /// Mirrors new-entry mode; SetNewEditMode raises BestandZeile alongside it because that
        /// value is computed from this one.
        /// </summary>
        [ObservableProperty]
        private bool _neuZeile;

        #endregion Felder für die Felder des View-Models

        #region Properties

        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        public override string PopupKopfText => FormConnectorEnum.WAITER_LOCKS.EnumTranslate();

        public override (int, int) PopupGroesse => (724, 199);

        public string LblKelnerschloss => Ausgabetexte.Kellnerschloss;

        public string LblDefaultUser => Ausgabetexte.DefaultUser;

        public string LblPartnerschloss => Ausgabetexte.Partnerschloss;

        public string LblAnnounceToIp => Ausgabetexte.ZielIp;

        public string LblShowInverted => Ausgabetexte.DisplayInvertiert;

        /// <summary>Beschriftung des Buttons für die Zeitbegrenzung der Benutzer.</summary>
        public string BtnSetTime => Ausgabetexte.User + " " + Ausgabetexte.Timelimit;

        /// <summary>Die Standardbenutzer-Auswahl ist nur außerhalb des Zeitmodus sichtbar.</summary>
        public bool DrpDefaultUserSichtbar => defaultUserCtl == null || !ZeitModus;

        /// <summary>
        /// The manage button replaces the default-user choice only when time control is on.
        /// </summary>
        public bool BtnManageSichtbar => defaultUserCtl != null && ZeitModus;

        /// <summary>„+ Benutzer" ist nur außerhalb des Zeitmodus sichtbar.</summary>
        public bool BtnAddUserSichtbar => defaultUserCtl == null || !ZeitModus;

        /// <summary>Zeitbegrenzung setzen ist nur außerhalb des Zeitmodus sichtbar.</summary>
        public bool BtnSetTimeSichtbar => defaultUserCtl != null && !ZeitModus;

        /// <summary>Bestehend-Zeile (Edit-Modus): im Anlagemodus steht stattdessen die Anlage-Zeile.</summary>
        public bool BestandZeile => !NeuZeile;

        public ObservableCollection<Lock> LockItems { get; } = new ObservableCollection<Lock>();

        public ObservableCollection<User> UserItems { get; } = new ObservableCollection<User>();

        public ObservableCollection<Lock> PartnerItems { get; } = new ObservableCollection<Lock>();

        #endregion Properties

        #region Konstruktoren

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public UcWaiterLockButtonViewModel()
        {
            // The controllers must be fetched first, because noUser and noPartner are built from
            // them.
            lockCtl = GetDataLoader().GetLockCtl();
            userCtl = GetDataLoader().GetUserCtl();
            defaultUserCtl = GetDataLoader().GetDefaultUserCtl();
            userGroupCtl = GetDataLoader().GetUserGroupCtl();
            noUser = userCtl.GetNoUserUsed();
            noPartner = lockCtl.GetNullLocks(GetActModuleNr(), Ausgabetexte.Unallocated);

            // Each registration links a label and control to a predicate; the predicate reports a
            // change when the current value differs from the start value stored by LoadData.
            FeldVerfolgen("lblDefaultUser", "drpDefaultUser",
                () => (DrpDefaultUser?.DisplayMember ?? "") != startUser);
            FeldVerfolgen("lblPartnerschloss", "drpPartnerschloss",
                () => Util.ToTechStringOrEmpty(clonePartner) != startPartner);
            FeldVerfolgen("lblAnnounceToIp", "edtAnnounceToIp",
                () => (cloneLock.AnnounceToIp ?? "") != startIp);
            FeldVerfolgen("lblShowInverted", "chkShowInverted",
                () => cloneLock.ShowInverted != startInverted);
        }

        /// <summary>
        /// Neuanlage als Popup: das Schloss mit der übergebenen Adresse wird vorausgewählt,
        /// sonst das erste noch nicht angelegte Schloss.
        /// </summary>
        public static UcWaiterLockButtonViewModel NeuPopup(int defaultAddress)
        {
            // popupAdresse has to be in place before LoadData calls NeuAnlageFuellen, which reads
            // it to choose the preselected lock.
            UcWaiterLockButtonViewModel vm = new UcWaiterLockButtonViewModel()
            {
                PopupMode = true,
                popupAdresse = defaultAddress
            };
            vm.PopupKnoten = new MenueKnoten(FormConnectorEnum.WAITER_LOCKS,
                new DBKey(vm.GetActModuleNr(), int.MinValue));
            vm.SetNewEditMode(true);
            return vm;
        }

        #endregion Konstruktoren

        #region Methoden

        /// <summary>
        /// Clearing neuGefuellt when leaving new-entry mode makes the next new entry refill the
        /// free locks instead of reusing the old list.
        /// </summary>
        public override void SetNewEditMode(bool newEntryMode)
        {
            base.SetNewEditMode(newEntryMode);
            if (!newEntryMode)
            {
                neuGefuellt = false;
            }
            NeuZeile = newEntryMode;
            OnPropertyChanged(nameof(BestandZeile));
            FussSetzen();
        }

        /// <summary>
        /// The footer is active only when there is a lock; delete is then hidden again for main
        /// locks, for a missing lock and in new-entry mode, overriding SetButtonFooter.
        /// </summary>
        private void FussSetzen()
        {
            SetButtonFooter(cloneLock != null, NeuAnlageModus);
            if (cloneLock == null || cloneLock.IsMainLock() || NeuAnlageModus)
            {
                LoeschenSichtbar = false; // Hauptschlösser nie, neue noch nicht
            }
        }

        /// <summary>
        /// Füllt die Schloss-Drop-Down-Liste mit allen noch nicht angelegten Schlössern und wählt
        /// das zur Popup-Adresse passende bzw. das erste.
        /// </summary>
        private void NeuAnlageFuellen()
        {
            // Marked filled first, so a LoadData call during the refill does not start it again.
            neuGefuellt = true;
            clonePartner = Lock.Clone(noPartner);
            anzeigen = true;
            LockItems.Clear();
            foreach (Lock l in lockCtl.GetLocksNotCreatedYet(GetActModuleNr()))
            {
                LockItems.Add(l);
            }
            // Example: popupAdresse 5 with free locks numbered 3 and 5 selects lock 5; if no free
            // lock has number 5, lock 3 is taken; an empty list gives null.
            cloneLock = popupAdresse != null
                ? LockItems.FirstOrDefault(l => l.GetLockNumber() == popupAdresse) ?? LockItems.FirstOrDefault()
                : LockItems.FirstOrDefault();
            DrpLock = cloneLock;
            anzeigen = false;
        }

        /// <summary>
        /// New-entry mode is set before LoadData, so LoadData takes the free-lock path and
        /// SetEditable receives the chosen lock or null.
        /// </summary>
        protected override Task AddNewEntryAsync()
        {
            SetNewEditMode(true);
            TlpGlobalVisible = true;
            SetEditable(LoadData());
            DisplayData();
            FussSetzen();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Edit mode loads the stored lock by FormConnector.DBKey and clones it; new-entry mode
        /// fills the free-lock list only once.
        /// </summary>
        protected override SmartProduct? LoadData()
        {
            if (NeuAnlageModus)
            {
                if (!neuGefuellt)
                {
                    NeuAnlageFuellen();
                }
            }
            else
            {
                SmartProductCompare = lockCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, false);
                cloneLock = Lock.Clone(SmartProductCompare);
            }

            // Without a lock the grid stays visible only in new-entry mode, so an empty free-lock
            // list still shows the form.
            if (cloneLock == null)
            {
                TlpGlobalVisible = NeuAnlageModus;
                return null;
            }
            TlpGlobalVisible = true;
            clonePartner = Lock.Clone(lockCtl.GetPartnerLock(cloneLock) ?? noPartner);
            cloneDefaultUser = User.Clone(lockCtl.GetDefaultUser(cloneLock));
            // Empty when there is no default user, matching the "" fallback in the tracking
            // predicate.
            startUser = lockCtl.GetDefaultUser(cloneLock)?.DisplayMember ?? "";
            startPartner = Util.ToTechStringOrEmpty(clonePartner);
            startIp = cloneLock.AnnounceToIp ?? "";
            startInverted = cloneLock.ShowInverted;
            return cloneLock;
        }

        /// <summary>
        /// The try/finally resets anzeigen even if a controller call throws.
        /// </summary>
        protected override void DisplayData()
        {
            if (cloneLock == null)
            {
                FussSetzen();
                return;
            }
            anzeigen = true;
            try
            {
                ZeitModusSetzen();
                FillDrpUser();
                // Finde gives null when the stored default user is not in the list, while the
                // partner falls back to noPartner.
                DrpDefaultUser = Finde(UserItems, lockCtl.GetDefaultUser(cloneLock));
                PartnerItems.Clear();
                PartnerItems.Add(noPartner);
                foreach (Lock partner in lockCtl.GetPartnerCandidates(cloneLock, GetActModuleNr()))
                {
                    PartnerItems.Add(partner);
                }
                DrpPartnerschloss = Finde(PartnerItems, lockCtl.GetPartnerLock(cloneLock)) ?? noPartner;
                EdtAnnounceToIp = cloneLock.AnnounceToIp;
                ChkShowInverted = cloneLock.ShowInverted;
                LblKelnerschlossIndex = cloneLock.IsMainLock()
                    ? cloneLock.DisplayMember
                    : cloneLock.DisplayMember + " (" + cloneLock.Type.EnumTranslate() + ")";
            }
            finally
            {
                anzeigen = false;
            }
            // Adding a display is offered only for saved locks that LockCtl reports as a display
            // lock without a CAN display.
            BtnAddDisplaySichtbar = !NeuAnlageModus && lockCtl.IsDisplayLockWithoutCanDisplay(cloneLock);
            // Header validation runs only in the embedded form, not in the popup.
            if (!PopupMode)
            {
                TaltanorMessageContainer messages = new TaltanorMessageContainer("Waiter Locks");
                FormConnector.Validate(cloneLock, messages);
                SetHeaderInfo(messages, cloneLock);
            }
            FussSetzen();
        }

        /// <summary>
        /// Matches by Equals so the selection is the instance held in the list; a null value
        /// returns null without searching.
        /// </summary>
        private static T? Finde<T>(System.Collections.Generic.IEnumerable<T> liste, T? wert) where T : class
        {
            return wert == null ? null : liste.FirstOrDefault(x => x.Equals(wert));
        }

        /// <summary>
        /// Refills the list with noUser first, followed by the users UserGroupCtl offers for locks.
        /// </summary>
        private void FillDrpUser()
        {
            UserItems.Clear();
            UserItems.Add(noUser);
            foreach (User user in userGroupCtl.GetUserAvailableForLock())
            {
                UserItems.Add(user);
            }
        }

        /// <summary>
        /// The count text reads "0" plus the user label when there is no DefaultUserCtl; both
        /// callers check cloneLock for null before calling.
        /// </summary>
        private void ZeitModusSetzen()
        {
            BtnManageDefaultUserText = (defaultUserCtl?.CountDefaultUsers(GetActModuleNr(), cloneLock!) ?? 0)
                + " " + Ausgabetexte.User;
            ZeitModus = defaultUserCtl != null && defaultUserCtl.IsTimeControlled(GetActModuleNr(), cloneLock!);
        }

        /// <summary>
        /// Only selections made by the user replace cloneLock, and null selections are ignored.
        /// </summary>
        partial void OnDrpLockChanged(Lock? value)
        {
            if (!anzeigen && value != null)
            {
                cloneLock = value;
            }
        }

        /// <summary>
        /// A null selection keeps the previous clonePartner.
        /// </summary>
        partial void OnDrpPartnerschlossChanged(Lock? value)
        {
            if (value != null)
            {
                clonePartner = Lock.Clone(value);
            }
        }

        /// <summary>
        /// Empty text is stored as null, which matches the "" fallback used for startIp.
        /// </summary>
        partial void OnEdtAnnounceToIpChanged(string? value)
        {
            if (cloneLock != null)
            {
                cloneLock.AnnounceToIp = string.IsNullOrEmpty(value) ? null : value;
            }
        }

        partial void OnChkShowInvertedChanged(bool value)
        {
            if (cloneLock != null)
            {
                cloneLock.ShowInverted = value;
            }
        }

        partial void OnZeitModusChanged(bool value)
        {
            OnPropertyChanged(nameof(DrpDefaultUserSichtbar));
            OnPropertyChanged(nameof(BtnManageSichtbar));
            OnPropertyChanged(nameof(BtnAddUserSichtbar));
            OnPropertyChanged(nameof(BtnSetTimeSichtbar));
        }

        protected override void UpdateData()
        {
        }

        /// <summary>
        /// New-entry mode always counts as changed. Edit mode compares the lock, the partner
        /// (stored partner or noPartner) and the default user against the loaded clone.
        /// </summary>
        public override bool DataChanged()
        {
            if (NeuAnlageModus)
            {
                return true;
            }
            if (SmartProductCompare == null || cloneLock == null)
            {
                return false;
            }
            Lock partner = lockCtl.GetPartnerLock(SmartProductCompare) ?? noPartner;
            // A missing cloneDefaultUser matches an empty selection.
            return !SmartProductCompare.Equals(cloneLock) || !clonePartner!.Equals(partner)
                || !object.Equals(cloneDefaultUser, DrpDefaultUser);
        }

        /// <summary>
        /// A missing lock counts as valid; otherwise the base check runs on cloneLock.
        /// </summary>
        protected override bool DataValid()
        {
            return cloneLock == null || DataValid(cloneLock, false, false);
        }

        /// <summary>
        /// Three paths. A new entry outside the popup reloads the saved lock, makes it the preset,
        /// switches to edit mode and adds a tile, returning true without ResetData. A popup entry
        /// ends the popup with the reloaded lock and returns false. An edit saves with the last
        /// flag false and updates FormConnector.
        /// </summary>
        public override bool SaveData()
        {
            UpdateData();
            if (!DataValid())
            {
                return false;
            }
            bool saved = false;
            // May be the noUser placeholder; it is passed on as selected.
            User? defaultUser = DrpDefaultUser;
            if (NeuAnlageModus && !PopupMode)
            {
                if (cloneLock != null && lockCtl.SaveLockWithDefaultUserAndPartner(cloneLock, clonePartner!, defaultUser, true))
                {
                    Lock saved1 = lockCtl.GetReservoir().GetSmartProduct(cloneLock.DBKey, true)!;
                    FormConnector.SetSmartProductPreset(saved1);
                    SetNewEditMode(false);
                    Menue?.NeueKachel(saved1);
                    return true;
                }
            }
            else if (NeuAnlageModus && PopupMode)
            {
                if (cloneLock != null && lockCtl.SaveLockWithDefaultUserAndPartner(cloneLock, clonePartner!, defaultUser, true))
                {
                    PopupBeenden(lockCtl.GetReservoir().GetSmartProduct(cloneLock.DBKey, true)!);
                    return false;
                }
            }
            else
            {
                if (cloneLock != null && lockCtl.SaveLockWithDefaultUserAndPartner(cloneLock, clonePartner!, defaultUser, false))
                {
                    saved = true;
                    FormConnector.Update(lockCtl.GetReservoir().GetSmartProduct(cloneLock.DBKey, true)!);
                }
            }
            ResetData();
            return saved;
        }

        /// <summary>
        /// Returns early unless delete is visible and a connector and lock exist. After deletion
        /// both references are cleared, so DataChanged reports false.
        /// </summary>
        protected override async Task DeleteDataAsync()
        {
            if (!LoeschenSichtbar || FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneLock == null)
            {
                return;
            }
            if (await FormUtils.AskDeleteAsync(Ausgabetexte.Kellnerschloss, lockCtl, cloneLock))
            {
                if (lockCtl.Delete(cloneLock, null))
                {
                    cloneLock = null;
                    SmartProductCompare = null;
                    // If there is no menu or the tile cannot be removed, the form hides itself and
                    // disables the footer instead.
                    if (Menue == null || !Menue.EntferneKachel(FormConnector))
                    {
                        TlpGlobalVisible = false;
                        SetButtonFooter(false, false);
                    }
                    DatenGespeichertMelden();
                }
            }
        }

        [RelayCommand]
        private async Task BenutzerNeuAsync()
        {
            // The selection is kept before FillDrpUser clears the list and is matched again
            // afterwards by equality.
            UcUserViewModel popup = new UcUserViewModel(userGroupCtl.GetUserGroupAvailableForLock());
            if (await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.User))
            {
                User? selected = DrpDefaultUser;
                FillDrpUser();
                // Below major version 63 the user returned by the popup is selected; otherwise the
                // earlier selection is restored.
                DrpDefaultUser = GetDataLoader().GetMajorVersion() < 63 && popup.PopupErgebnis is User ergebnis
                    ? Finde(UserItems, ergebnis)
                    : Finde(UserItems, selected);
                DataChangedPruefen();
            }
        }

        [RelayCommand]
        private async Task DisplayNeuAsync()
        {
            if (cloneLock == null)
            {
                return;
            }
            // PopupAsync can return null, and then no window opens; after a confirmed popup the
            // reload updates BtnAddDisplaySichtbar.
            UcCanNodeViewModel? popup = await UcCanNodeViewModel.PopupAsync(CircuitBoardEnum.DISPLAY_MODULE, cloneLock.LockIndex);
            if (popup != null && await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.Display))
            {
                ResetData(); // Display angelegt → Neuladen
            }
        }

        [RelayCommand]
        private async Task StandardbenutzerVerwaltenAsync()
        {
            if (cloneLock == null)
            {
                return;
            }
            // After managing default users, time mode and the count text are recomputed, and the
            // user list is refilled while keeping the selection.
            await Masken.Auswahl.FrmDefaultUsers.ZeigeAsync(cloneLock);
            ZeitModusSetzen();
            User? selected = DrpDefaultUser;
            FillDrpUser();
            DrpDefaultUser = Finde(UserItems, selected);
            DataChangedPruefen();
        }

        #endregion Methoden

        #region Sonstiges

        #region Tests

        /// <summary>Testzugang: den Popup-Aufruf ausführen.</summary>
        public Task TestBenutzerNeu() => BenutzerNeuAsync();
        /// <summary>Testzugang: den Popup-Aufruf ausführen.</summary>
        public Task TestDisplayNeu() => DisplayNeuAsync();
        /// <summary>Testzugang: den Popup-Aufruf ausführen.</summary>
        public Task TestZeitbegrenzung() => StandardbenutzerVerwaltenAsync();

        /// <summary>Testzugang: eine Zusammenfassung der Felder als String.</summary>
        public string TestZustand()
        {
            // The lock shown is the selected free lock in new-entry mode and the index label
            // otherwise; the free-lock names are appended only in new-entry mode.
            return $"Schloss '{(NeuAnlageModus ? DrpLock?.DisplayMember : LblKelnerschlossIndex)}', Benutzer '{DrpDefaultUser?.DisplayMember}'"
                + $" ({UserItems.Count}), Partner '{DrpPartnerschloss?.DisplayMember}' ({PartnerItems.Count}), IP '{EdtAnnounceToIp}', invertiert {ChkShowInverted},"
                + $" Zeitmodus {ZeitModus} '{BtnManageDefaultUserText}', Display+ {BtnAddDisplaySichtbar}, Löschen {LoeschenSichtbar}"
                + (NeuAnlageModus ? ", frei [" + string.Join(", ", LockItems.Select(l => l.DisplayMember)) + "]" : "");
        }

        #endregion Tests

        #endregion Sonstiges
    }
}
