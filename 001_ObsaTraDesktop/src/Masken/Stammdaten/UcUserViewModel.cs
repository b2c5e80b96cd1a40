/*
 * Backs the user master-data form: it loads a user, edits a working copy of it and its access
 * codes, validates them and saves or deletes them through the user and access-code controllers.
 * LoadData fills cloneUser, trackerStart, cloneAccessCodes and filterUserGroup according to the
 * current new/edit mode, and DisplayData then copies that state into the bound properties and the
 * code grid. UpdateData writes the bound values back into cloneUser before DataChanged, DataValid
 * and SaveData compare, check or persist it. Each CodeEintrag row reports its edits back to the
 * view model, which keeps one blank row at the end of the grid for entering further codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.DataManager;
using Avalonia.Controls;
using Range = ObsaTra.Model.Range;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    /// <summary>
    /// ViewModel für die Stammdaten-Maske der Benutzer (UcUser).
    /// </summary>
    public partial class UcUserViewModel : MaskeViewModel
    {
        /// <summary>
        /// Controllers are taken once in the constructor and drive all loading, validation and
        /// persistence.
        /// </summary>
        private readonly UserCtl userCtl;
        private readonly AccessCodeCtl accessCodeCtl;
        /// <summary>
        /// Working copy the form edits; it is null when no user is shown or after a new user has
        /// been saved or deleted.
        /// </summary>
        private User? cloneUser;
        /// <summary>
        /// Stored user the working copy was cloned from; in new-entry mode it is cleared after its
        /// Id is used as the start point for the next free Id.
        /// </summary>
        private User? SmartProductCompare;
        /// <summary>
        /// Snapshot of cloneUser taken at the end of LoadData, so the field trackers compare
        /// against the state after defaults such as the user group have been applied.
        /// </summary>
        private User? trackerStart;
        /// <summary>
        /// Codes as loaded, kept to detect grid changes and passed to PersistForUser as the
        /// previous state.
        /// </summary>
        private List<AccessCode>? cloneAccessCodes;
        private List<UserGroup>? filterUserGroup;

        [ObservableProperty] private UserGroup? _drpUserGroup;
        [ObservableProperty] private decimal? _nmId;
        [ObservableProperty] private bool _nmIdEnabled;
        [ObservableProperty] private string _nmTeam;
        [ObservableProperty] private string _nmBillingGroup;
        [ObservableProperty] private string _lblBillingGroupDescription;
        [ObservableProperty] private int _drpPriceGroupIndex;

        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        // Version-based visibility
        private static int Major => DataLoaderFactory.Instance.GetMajorVersion();

        /// <summary>
        /// Major 49 shows both the billing group and its description, 50 to 64 shows neither
        /// billing nor price group, and 65 and above shows only the price group.
        /// </summary>
        public bool BillingGroupVisible => Major < 50;
        public bool BillingGroupDescriptionVisible => Major == 49;
        public bool PriceGroupVisible => Major >= 65;

        // Static labels
        public string LblUserGroup => Ausgabetexte.UserGroup;
        public string LblId => Ausgabetexte.Number;
        public string LblAccessCode => Ausgabetexte.KeyCodes;
        public string LblTeam => Ausgabetexte.Team;
        public string LblBillingGroup => Ausgabetexte.Abrechnungsgruppe;
        public string LblPriceGroup => Ausgabetexte.PriceGroup;

        public ObservableCollection<UserGroup> UserGroups { get; } = new();
        public ObservableCollection<CodeEintrag> AccessCodes { get; } = new();
        /// <summary>
        /// Index 0 is the not-used entry and indexes 1 to 4 show their own number, so the dropdown
        /// index equals the stored PriceGroup value, e.g. PriceGroup 3 selects "3".
        /// </summary>
        public List<string> PriceGroupItems { get; } = new[] { Ausgabetexte.NotUsed }
            .Concat(Enumerable.Range(1, 4).Select(i => i.ToString()))
            .ToList();

        /// <summary>
        /// Both numeric fields share a range of 0 to 9999; the text boxes are filled from ToString
        /// and parsed back through SetValue.
        /// </summary>
        private readonly RangeValue BillingGroup = new(new Range(0, 9999, "nmBillingGroup", V2Texte.MK_RangeAbrechnungsgruppe));
        private readonly RangeValue Team = new(new Range(0, 9999, "nmTeam", V2Texte.MK_RangeTeam));

        /// <summary>
        /// Skips the trailing blank row, e.g. codes 123 and 456 give "123, 456".
        /// </summary>
        public string CodesText => string.Join(", ", AccessCodes.Where(c => !c.IstNeuzeile).Select(c => c.Code));

        [ObservableProperty] private bool _tlpGlobalVisible = true;
        [ObservableProperty] private bool _tlpGlobalEnabled = true;
        [ObservableProperty] private bool _codesEnabled = true;


        public UcUserViewModel()
        {
            userCtl = GetDataLoader().GetUserCtl();
            accessCodeCtl = GetDataLoader().GetAccessCodeCtl();
            // Each tracker pairs a label and a control name with a predicate that compares the
            // working copy against trackerStart, so the predicates need LoadData to have set both
            // fields.
            FeldVerfolgen("lblUserGroup", "drpUserGroup", () => (Util.ToTechStringOrEmpty(cloneUser!.UserGroup)) != (Util.ToTechStringOrEmpty(trackerStart!.UserGroup)));
            FeldVerfolgen("lblId", "nmId", () => !cloneUser!.Id.Equals(trackerStart!.Id));
            FeldVerfolgen("lblTeam", "nmTeam", () => !cloneUser!.Team.Equals(trackerStart!.Team));
            FeldVerfolgen("lblBillingGroup", "nmBillingGroup", () => !cloneUser!.BillingGroup.Equals(trackerStart!.BillingGroup));
            FeldVerfolgen("lblPriceGroup", "drpPriceGroup", () => !cloneUser!.PriceGroup.Equals(trackerStart!.PriceGroup));
            // The code grid is compared as a whole list rebuilt from the rows rather than field by
            // field.
            FeldVerfolgen("lblAccessCode", "dgvAccessCode", () => !Util.ListEquals(cloneAccessCodes!, GetGridAccessCodes()));
        }

        /// <summary>
        /// Popup variant opens directly in new-entry mode for the given user groups.
        /// </summary>
        public UcUserViewModel(List<UserGroup> filterUserGroup) : this()
        {
            PopupMode = true;
            this.filterUserGroup = filterUserGroup;
            this.PopupKnoten = new ObsaTra.Desktop.Menue.MenueKnoten(FormConnectorEnum.USER, null);
            SetNewEditMode(true);
        }

        /// <summary>
        /// Mode must be set before LoadData because LoadData branches on NeuAnlageModus, and
        /// DisplayData runs after it because it reads the state LoadData fills.
        /// </summary>
        public override void ResetData()
        {
            SetNewEditMode(false);
            SetEditable(LoadData());
            DisplayData();
            DataValid();
        }

        /// <summary>
        /// Same sequence as ResetData but in new-entry mode, producing a blank user with the next
        /// free Id.
        /// </summary>
        protected override Task AddNewEntryAsync()
        {
            SetNewEditMode(true);
            SetEditable(LoadData());
            DisplayData();
            DataValid();
            return Task.CompletedTask;
        }

        protected override SmartProduct? LoadData()
        {
            if (NeuAnlageModus)
            {
                cloneUser = new User();
                InitDataManager.Instance.InitSmartProduct(cloneUser);
                // The Id search starts at the previously shown user's Id, or at 1 when none was
                // shown.
                cloneUser.Id = userCtl.GetNextFreeId(SmartProductCompare == null ? 1 : SmartProductCompare.Id);
                SmartProductCompare = null;
            }
            else
            {
                // With no key selected in edit mode there is nothing to show, so the panel and
                // footer buttons are hidden and no user is returned.
                if (FormConnector!.DBKeyIsEmpty())
                {
                    cloneUser = null;
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                    return null;
                }
                SmartProductCompare = userCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey!, true);
                cloneUser = User.Clone(SmartProductCompare!);
            }

            if (cloneUser == null) return null;

            // Editable users choose among the displayable groups, while read-only users get every
            // group from the reservoir.
            filterUserGroup = GetEditable() 
                ? GetDataLoader().GetUserGroupCtl().GetUserGroupDisplayable() 
                : GetDataLoader().GetUserGroupCtl().GetReservoir().GetSmartProducts();

            // A user without a group gets the default group before the snapshot is taken, so this
            // assignment does not count as a change.
            if (cloneUser!.UserGroup == null)
                cloneUser.SetUserGroup(GetDataLoader().GetUserGroupCtl().GetDefaultUserGroup());

            BillingGroup.Value = cloneUser.BillingGroup;
            Team.Value = cloneUser.Team;

            cloneAccessCodes = accessCodeCtl.CloneList(cloneUser);

            SetButtonFooter(true, NeuAnlageModus);
            LoeschenSichtbar = !NeuAnlageModus && cloneUser.IsDeletable;

            DrpPriceGroupIndex = cloneUser.PriceGroup;

            trackerStart = User.Clone(cloneUser);
            return cloneUser;
        }

        /// <summary>
        /// A user counts as editable in new-entry mode or when it is in the controller's list of
        /// users to edit; the result also enables or disables the whole form.
        /// </summary>
        private bool GetEditable()
        {
            return cloneUser != null && (NeuAnlageModus || userCtl.GetUserToEdit().Contains(cloneUser));
        }

        /// <summary>Überträgt den Benutzer (cloneUser) in die Felder der Maske</summary>
        protected override void DisplayData()
        {
            if (cloneUser == null) return;

            TlpGlobalVisible = true;

            NmBillingGroup = BillingGroup.ToString();
            NmTeam = Team.ToString();
            NmId = cloneUser.Id;

            // Each stored code becomes a row bound to its original, and one blank row follows for
            // entering a further code.
            AccessCodes.Clear();
            foreach (var z in cloneAccessCodes!)
            {
                AccessCodes.Add(new CodeEintrag(this, z));
            }
            AccessCodes.Add(new CodeEintrag(this)); // Leerzeile für neue Codes
            OnPropertyChanged(nameof(CodesText));

            // The selection is cleared before the list is rebuilt and then set to the matching
            // entry, so it never points at an item that is no longer listed.
            DrpUserGroup = null;
            UserGroups.Clear();
            foreach (var z in filterUserGroup!)
            {
                // Nicht löschbare Benutzer behalten ihre Benutzergruppe
                if (cloneUser.Deletable == 1 || cloneUser.UserGroup == null || cloneUser.UserGroup.Id == z.Id)
                {
                    UserGroups.Add(z);
                }
            }
            // If the user's group is not in the filtered list, the selection stays null.
            DrpUserGroup = cloneUser.UserGroup == null ? null : UserGroups.FirstOrDefault(x => x.Equals(cloneUser.UserGroup));

            NmIdEnabled = NeuAnlageModus;
            CodesEnabled = !cloneUser.HideUserCode();
            TlpGlobalEnabled = GetEditable();
        }

        /// <summary>
        /// Called by a row whose code changed; when the last row has just received a code it is no
        /// longer the blank row, so a fresh blank row is appended, e.g. typing "7" into the final
        /// empty row adds a new empty row below it.
        /// </summary>
        internal void CodesGeaendert(CodeEintrag z)
        {
            if (AccessCodes.Count > 0)
            {
                var lastZ = AccessCodes[^1];
                if (ReferenceEquals(lastZ, z) && lastZ.IstNeuzeile == false)
                {
                    AccessCodes.Add(new CodeEintrag(this));
                }
            }
            OnPropertyChanged(nameof(CodesText));
            DataChangedPruefen();
        }

        /// <summary>
        /// Ignores out-of-range indexes, the blank row and read-only states.
        /// </summary>
        public void CodeLoeschen(int zeile)
        {
            if (zeile < 0 || zeile >= AccessCodes.Count || AccessCodes[zeile].IstNeuzeile || !CodesEnabled || !TlpGlobalEnabled) return;
            var z = AccessCodes[zeile];

            // Bestehenden Code zum Löschen markieren
            if (z.Original != null && !z.Original.Id.Equals(int.MinValue))
            {
                z.Original.DeleteMeFlag = true;
            }
            AccessCodes.RemoveAt(zeile);
            OnPropertyChanged(nameof(CodesText));
            DataChangedPruefen();
        }

        public void CodeSetzen(int zeile, string code)
        {
            AccessCodes[zeile].Code = code;
        }


        /// <summary>Liefert die Zugangscodes aus der Tabelle</summary>
        private List<AccessCode> GetGridAccessCodes()
        {
            // Rebuilds code objects from the grid rows, skipping rows with no code.
            List<AccessCode> result = new List<AccessCode>();
            foreach (var z in AccessCodes)
            {
                if (!string.IsNullOrEmpty(z.Code))
                {
                    AccessCode ac = new AccessCode { Code = z.Code, Id = z.Original?.Id ?? int.MinValue };
                    // New rows and Id 0 both end up as int.MinValue, e.g. a typed row with no
                    // original gets Id int.MinValue.
                    if (ac.Id == 0) ac.Id = int.MinValue;

                    // Each code is linked to the stored user with the working copy's key, looked
                    // up again for every row.
                    ac.SetUser(userCtl.GetReservoir().GetSmartProduct(cloneUser!.DBKey, true));
                    result.Add(ac);
                }
            }
            return result;
        }

        /// <summary>
        /// Copies the form fields into the working copy; DataChanged, SaveData and the
        /// billing-group handler all rely on this before they read cloneUser.
        /// </summary>
        protected override void UpdateData()
        {
            if (cloneUser == null) return;
            cloneUser.BillingGroup = BillingGroup.SetValue(NmBillingGroup!);
            cloneUser.Team = Team.SetValue(NmTeam!);
            // Keeps the current Id when the field is empty.
            cloneUser.Id = (int)(NmId ?? cloneUser.Id);
            cloneUser.SetUserGroup(DrpUserGroup!);
            cloneUser.PriceGroup = DrpPriceGroupIndex;
        }

        /// <summary>
        /// No change is reported when nothing is loaded or when edit mode has no key; otherwise the
        /// form values are first written into the working copy as a side effect.
        /// </summary>
        public override bool DataChanged()
        {
            if (FormConnector == null || cloneUser == null || (FormConnector.DBKey == null && !NeuAnlageModus)) return false;
            UpdateData();
            return !cloneUser.Equals(SmartProductCompare) || !Util.ListEquals(cloneAccessCodes!, GetGridAccessCodes());
        }

        /// <summary>Prüft die Eingaben und markiert fehlerhafte Felder</summary>
        protected override bool DataValid()
        {
            var errCtr = new TaltanorMessageContainer("User");
            if (cloneUser == null)
            {
                errCtr.Add(MessageType.ERROR, Ausgabetexte.UnexpectedError + " no User");
                SetHeaderInfo(errCtr, null);
                return false;
            }

            // In new-entry mode a reserved Id or an Id already held by a stored user is an error,
            // while an Id above 9999 only yields an info message.
            if (NeuAnlageModus)
            {
                if (MuxUser.IsReservedId(cloneUser.Id))
                {
                    errCtr.Add(MessageType.ERROR, Ausgabetexte.InvalidThing.Replace("{0}", cloneUser.Id.ToString()) + " " + V2Texte.MK_IdReserviert);
                }
                else if (userCtl.GetReservoir().GetSmartProduct(cloneUser.DBKey, true) != null)
                {
                    errCtr.Add(MessageType.ERROR, Ausgabetexte.User + " " + cloneUser.Id + " " + Ausgabetexte.IsAlreadyUsed);
                }
                if (cloneUser.Id > 9999)
                {
                    errCtr.Add(MessageType.INFO, Ausgabetexte.User + " Id " + Ausgabetexte.HastToBeSmalerAs + " " + 9999);
                }
            }
            // Range violations for team and billing group are added as info messages, so they are
            // shown but do not block saving on their own.
            Team.Validate(errCtr, MessageType.INFO);
            BillingGroup.Validate(errCtr, MessageType.INFO);

            HighlightInvalidControls(errCtr);

            // Only errors decide the result, and the access-code check also publishes the
            // collected messages to the header.
            return DataValidAccessCodes(errCtr);
        }

        /// <summary>
        /// Stores the container on the view model and shows it in the header before returning, so
        /// callers see the messages even when the result is true.
        /// </summary>
        private bool DataValidAccessCodes(TaltanorMessageContainer c)
        {
            accessCodeCtl.ValidateCodesForUser(GetGridAccessCodes(), cloneUser!, c);
            this.TaltanorMessageContainer = c;
            SetHeaderInfo(c, cloneUser);
            return !c.HasError();
        }

        public override bool SaveData()
        {
            UpdateData();
            if (!DataValid()) return false;

            // An update passes the key of the stored user, which identifies the record being
            // replaced.
            bool ctlOk = NeuAnlageModus ? userCtl.Insert(cloneUser!) : userCtl.Update(cloneUser!, SmartProductCompare!.DBKey);
            if (ctlOk)
            {
                // Codes are checked again with a fresh container after the user has been written
                // and before they are persisted.
                if (!DataValidAccessCodes(new TaltanorMessageContainer("User"))) return false;

                var errCtr = new TaltanorMessageContainer("User");
                // Persisting compares the grid codes against the codes originally loaded; a
                // failure turns the returned result false.
                ctlOk &= accessCodeCtl.PersistForUser(GetGridAccessCodes(), cloneAccessCodes!, errCtr);

                if (errCtr.HasErrorOrWarning())
                {
                    // The message dialog is started without being awaited, so saving continues
                    // while it is open.
                    _ = Dialog.ZeigeAsync(errCtr.GetMessageErrorWarning(false, 5), "", DialogKnoepfe.Ok);
                }
            }
            else
            {
                return false;
            }

            // The saved user is read back from the reservoir so the popup, a new tile or the
            // connector receives the stored object.
            var savedUser = userCtl.GetReservoir().GetSmartProduct(cloneUser!.DBKey, true);
            if (PopupMode)
            {
                PopupBeenden(savedUser!);
                return ctlOk;
            }
            else if (NeuAnlageModus)
            {
                // After a new user is saved the form leaves new-entry mode and the user is handed
                // to the menu as a new tile.
                cloneUser = null;
                SetNewEditMode(false);
                Menue?.NeueKachel(savedUser!);
                return ctlOk;
            }
            else
            {
                // In edit mode the connector is pointed at the saved user's key and the form
                // reloads from it.
                FormConnector!.Update(savedUser!);
                FormConnector.DBKey = savedUser!.DBKey;
                ResetData();
                return ctlOk;
            }
        }

        protected override async Task DeleteDataAsync()
        {
            // Users with Deletable 0 are never deleted here.
            if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneUser == null || cloneUser.Deletable == 0) return;
            
            if (await FormUtils.AskDeleteAsync(Ausgabetexte.User, userCtl, cloneUser))
            {
                if (userCtl.Delete(cloneUser, null))
                {
                    cloneUser = null;
                    // When the menu cannot remove the tile for this connector, the panel and
                    // footer are hidden instead.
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
        /// Only runs when the billing-group description is shown, i.e. on major version 49.
        /// </summary>
        partial void OnNmBillingGroupChanged(string? value)
        {
            if (cloneUser == null || !BillingGroupDescriptionVisible) return;

            cloneUser.BillingGroup = BillingGroup.SetValue(value!);
            // Values defined in the enum show their translated name; any other value clears the
            // description.
            LblBillingGroupDescription = Enum.IsDefined(typeof(BillingGrouEnum), BillingGroup.Value) 
                ? Util.EnumTranslate((BillingGrouEnum)BillingGroup.Value) 
                : "";
        }
    }

    // Zeile der Zugangscode-Tabelle
    public partial class CodeEintrag : ObservableObject
    {
        private readonly UcUserViewModel _vm;
        private string? _code;

        public CodeEintrag(UcUserViewModel vm, AccessCode? original = null)
        {
            _vm = vm;
            Original = original;
            _code = original?.Code;
        }

        public AccessCode? Original { get; }
        /// <summary>
        /// A row counts as the blank entry row only while it has no code and no original.
        /// </summary>
        public bool IstNeuzeile => string.IsNullOrEmpty(_code) && Original == null;
        public string Marker => IstNeuzeile ? "*" : "";

        public string? Code
        {
            get => _code;
            set
            {
                // Nur Ziffern übernehmen
                string? clean = value == null ? null : new string(value.Where(char.IsDigit).ToArray());
                // Property notifications and the view-model callback fire only when the cleaned
                // value actually differs from the current one.
                if (SetProperty(ref _code, clean))
                {
                    OnPropertyChanged(nameof(IstNeuzeile));
                    OnPropertyChanged(nameof(Marker));
                    _vm.CodesGeaendert(this);
                }
            }
        }
    }
}
