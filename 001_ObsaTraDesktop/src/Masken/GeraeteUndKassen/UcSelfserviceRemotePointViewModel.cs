/*
 * A view model for a form that edits one self-service remote point record. LoadData takes a
 * working copy of the stored record, or builds a new one in new-entry mode, and DisplayData then
 * fills the billing-model and type dropdowns, shows the fields the chosen type supports, and
 * copies parameter values into bound string properties through a form-data object. The `anzeigen`
 * flag is raised whenever the view model writes properties itself, so change handlers ignore those
 * writes; `dataChanged` and the snapshot in `start` drive change detection. SaveData validates the
 * input, writes the controls back into the copy, stamps the master serial number and calls the
 * controller's Alter, then closes the popup, adds a tile or refreshes the connector.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Desktop;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen
{
    public partial class UcSelfserviceRemotePointViewModel : MaskeViewModel
    {
        /// <summary>
        /// Data controller used for reservoir lookups, Alter and Delete; obtained once in the
        /// constructor from the data loader.
        /// </summary>
        private readonly SelfserviceRemotePointCtl ctl;
        /// <summary>
        /// Working copy being edited; null when no record is loaded or after a delete, and most
        /// methods return early in that case.
        /// </summary>
        private SelfserviceRemotePoint? clone;
        /// <summary>
        /// Set only by NeuPopup; passed to GetCreatableTypes so the billing and type lists offer
        /// only types that fit this point type.
        /// </summary>
        private ServicePointType? requiredPointType;
        /// <summary>
        /// True while the view model writes properties itself; OnPropertyChanged, both dropdown
        /// handlers and UpdateData do nothing while it is set.
        /// </summary>
        private bool anzeigen;
        /// <summary>
        /// Set by user edits, new-entry mode, type changes and CrtPluList; cleared by LoadData and
        /// set to the negation of Alter's result after a save.
        /// </summary>
        private bool dataChanged;
        /// <summary>
        /// Text shown by NachSpeichernAsync once the save flow ends; filled on a PLU list error or
        /// an unsupported service type.
        /// </summary>
        private string? meldungNachSpeichern;

        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;
        public override string PopupKopfText => Util.EnumTranslate(FormConnectorEnum.SELFSERVICE_REMOTE_POINT);

        public string LblBillingModel => Ausgabetexte.BillingModel;
        public string LblType => Ausgabetexte.Typ;
        public string LblBearerUser => Ausgabetexte.UserName;
        public string LblBearerPassword => Ausgabetexte.Password;
        public string LblBearerPassword2 => Ausgabetexte.Repeat + " " + Ausgabetexte.Password;
        public string LblDescription => Ausgabetexte.Description;
        public string LblPlu => Ausgabetexte.Plu;
        public string LblApiKey => V2Texte.MK_ApiKey;
        public string LblClientKey => V2Texte.MK_ClientKey;
        public string LblSystemKey => V2Texte.MK_SystemKey;
        public string LblServerPort => V2Texte.MK_ServerPort;
        public string LblTimeoutCommunication => Ausgabetexte.Timeout;
        public string LblTiposSysNo => V2Texte.MK_TiposKassennummer;
        public string LblTiposPers => V2Texte.MK_Personalnummer;
        public string LblTiposTable => V2Texte.MK_Tischnummer;
        public string LblPaymentAskZvt => V2Texte.MK_Bezahltaste;
        public string LblLocationUuid => "UUID";
        public string LblServiceMapId => V2Texte.MK_ServiceMapId;
        public string LblOnlyCheckedIn => Ausgabetexte.OnlyCheckedIn;
        public string ChkShowPWText => Ausgabetexte.ShowPassword;

        /// <summary>
        /// Index order is the mapping used by ApplyFormDataToControls and DreiWert: 0 ("auto") is
        /// null, 1 is false, 2 is true, so the entries must not be reordered.
        /// </summary>
        public List<string> PaymentAskZvtItems { get; } = new List<string> { "auto", V2Texte.MK_Nie, V2Texte.MK_Immer };
        public List<string> OnlyCheckedInItems { get; } = new List<string> { "auto", Ausgabetexte.No, Ausgabetexte.Yes };

        [ObservableProperty]
        private bool _tlpGlobalVisible = true;
        [ObservableProperty]
        private List<SelectorItem> _billingItems = new List<SelectorItem>();
        [ObservableProperty]
        private List<SelectorItem> _typItems = new List<SelectorItem>();
        [ObservableProperty]
        private SelectorItem _drpBillingModel;
        [ObservableProperty]
        private SelectorItem _drpType;
        [ObservableProperty]
        private bool _drpBillingModelEnabled;
        [ObservableProperty]
        private bool _drpTypeEnabled;
        [ObservableProperty]
        private string _edtDescription;
        [ObservableProperty]
        private string _lblApiUrl = Ausgabetexte.Url;
        [ObservableProperty]
        private string _edtApiUrl;
        [ObservableProperty]
        private string _edtBearerUser;
        [ObservableProperty]
        private string _edtBearerPassword;
        [ObservableProperty]
        private string _edtBearerPassword2;
        [ObservableProperty]
        private string _edtApiKey;
        [ObservableProperty]
        private string _edtClientKey;
        [ObservableProperty]
        private string _edtSystemKey;
        [ObservableProperty]
        private string _edtPlu;
        [ObservableProperty]
        private string _edtServerPort;
        [ObservableProperty]
        private string _edtTimeoutCommunication;
        [ObservableProperty]
        private string _edtTiposSysNo;
        [ObservableProperty]
        private string _edtTiposPers;
        [ObservableProperty]
        private string _edtTiposTable;
        [ObservableProperty]
        private string _edtLocationUuid;
        [ObservableProperty]
        private string _edtServiceMapId;
        [ObservableProperty]
        private string _drpPaymentAskZvt;
        [ObservableProperty]
        private string _drpOnlyCheckedIn;
        [ObservableProperty]
        private bool _chkShowPW;

        [ObservableProperty]
        private bool _descriptionSichtbar;
        /// <summary>
        /// Width of the API URL field; SetFieldsVisible switches it between 479 and 230 when the
        /// type takes an IP address.
        /// </summary>
        [ObservableProperty]
        private int _apiUrlBreite = 479;

        [ObservableProperty]
        private bool _apiUrlSichtbar;
        [ObservableProperty]
        private bool _loginSichtbar;
        [ObservableProperty]
        private bool _passwordSichtbar;
        [ObservableProperty]
        private bool _loginEnabled;
        [ObservableProperty]
        private bool _passwordEnabled;
        [ObservableProperty]
        private bool _showPwSichtbar;
        [ObservableProperty]
        private bool _apiKeySichtbar;
        [ObservableProperty]
        private bool _clientKeySichtbar;
        [ObservableProperty]
        private bool _systemKeySichtbar;
        [ObservableProperty]
        private bool _pluSichtbar;
        [ObservableProperty]
        private bool _serverPortSichtbar;
        [ObservableProperty]
        private bool _timeoutSichtbar;
        [ObservableProperty]
        private bool _tiposSichtbar;
        [ObservableProperty]
        private bool _paymentAskZvtSichtbar;
        [ObservableProperty]
        private bool _locationUuidSichtbar;
        [ObservableProperty]
        private bool _serviceMapIdSichtbar;
        [ObservableProperty]
        private bool _onlyCheckedInSichtbar;

        /// <summary>
        /// The code casts each selector item's Id to these enums, so an Id is the enum member's
        /// integer value.
        /// </summary>
        private readonly Selector selType = new Selector(typeof(SelfserviceRemotePointEnum));
        private readonly Selector selBillingModel = new Selector(typeof(SelfserviceBillingModelEnum));
        /// <summary>
        /// Parameter string captured in LoadData; passed to ChangeServiceType on every type switch,
        /// so switches start from the loaded parameters.
        /// </summary>
        private string initParameterStr = string.Empty;
        /// <summary>
        /// Names last warned about, so reloading a record with the same unknown parameters does not
        /// repeat the warning.
        /// </summary>
        private string reportedUnknownParameters = string.Empty;
        /// <summary>
        /// Snapshot from TrackerStart, keyed by "type" and by property names; the constructor's
        /// tracking predicates compare against it.
        /// </summary>
        private readonly Dictionary<string, string> start = new Dictionary<string, string>();
        /// <summary>
        /// Triples of label name, control name and property name. They register field tracking,
        /// decide in OnPropertyChanged which properties count as user edits, and drive
        /// TrackerStart; each property here must also be handled in Wert, or its value reads as
        /// null.
        /// </summary>
        private static readonly (string lbl, string edt, string prop)[] Felder =
        {
            ("lblDescription", "edtDescription", nameof(EdtDescription)),
            ("lblApiUrl", "edtApiUrl", nameof(EdtApiUrl)),
            ("lblBearerUser", "edtBearerUser", nameof(EdtBearerUser)),
            ("lblBearerPassword", "edtBearerPassword", nameof(EdtBearerPassword)),
            ("lblBearerPassword2", "edtBearerPassword2", nameof(EdtBearerPassword2)),
            ("lblApiKey", "edtApiKey", nameof(EdtApiKey)),
            ("lblClientKey", "edtClientKey", nameof(EdtClientKey)),
            ("lblSystemKey", "edtSystemKey", nameof(EdtSystemKey)),
            ("lblPlu", "edtPlu", nameof(EdtPlu)),
            ("lblServiceMapId", "edtServiceMapId", nameof(EdtServiceMapId)),
            ("lblServerPort", "edtServerPort", nameof(EdtServerPort)),
            ("lblTimeoutCommunication", "edtTimeoutCommunication", nameof(EdtTimeoutCommunication)),
            ("lblTiposSysNo", "edtTiposSysNo", nameof(EdtTiposSysNo)),
            ("lblTiposPers", "edtTiposPers", nameof(EdtTiposPers)),
            ("lblTiposTable", "edtTiposTable", nameof(EdtTiposTable)),
            ("lblLocationUuid", "edtLocationUuid", nameof(EdtLocationUuid)),
            ("lblPaymentAskZvt", "drpPaymentAskZvt", nameof(DrpPaymentAskZvt)),
            ("lblOnlyCheckedIn", "drpOnlyCheckedIn", nameof(DrpOnlyCheckedIn)),
        };

        /// <summary>
        /// Registers one tracking predicate for the type dropdown and one per Felder entry. A
        /// predicate reports a change when a snapshot value exists and differs from the current
        /// value; until TrackerStart has run, `start` is empty and nothing reports as changed.
        /// </summary>
        public UcSelfserviceRemotePointViewModel()
            : base()
        {
            ctl = GetDataLoader().GetSelfserviceRemotePointCtl();
            FeldVerfolgen("lblType", "drpType", () =>
                start.TryGetValue("type", out string t) && t != (DrpType?.Id.ToString() ?? ""));
            foreach ((var lbl, var edt, var prop) in Felder)
            {
                FeldVerfolgen(lbl, edt, () => start.TryGetValue(prop, out string v) && v != (Wert(prop) ?? ""));
            }
        }

        /// <summary>
        /// Builds a popup that opens directly in new-entry mode; the menu node key pairs the owner
        /// module number with int.MinValue.
        /// </summary>
        public static UcSelfserviceRemotePointViewModel NeuPopup(ServicePointType? pointType = null)
        {
            UcSelfserviceRemotePointViewModel vm = new UcSelfserviceRemotePointViewModel
            {
                PopupMode = true,
                requiredPointType = pointType,
            };
            vm.PopupKnoten = new MenueKnoten(FormConnectorEnum.SELFSERVICE_REMOTE_POINT, new DBKey(vm.OwnerModuleNr(), int.MinValue));
            vm.SetNewEditMode(true);
            return vm;
        }

        /// <summary>
        /// The owning module number depends on both the database major version and the active
        /// module, so every key lookup here overwrites the key's module with it.
        /// </summary>
        private short OwnerModuleNr()
        {
            return SelfserviceRemotePointCtl.GetOwnerModuleNr(DataLoaderFactory.Instance.GetMajorVersion(), GetActModuleNr());
        }

        /// <summary>
        /// Maps a property name from Felder to its current value; names it does not list give null,
        /// which callers treat as "".
        /// </summary>
        private string? Wert(string prop) => prop switch
        {
            nameof(EdtDescription) => EdtDescription,
            nameof(EdtApiUrl) => EdtApiUrl,
            nameof(EdtBearerUser) => EdtBearerUser,
            nameof(EdtBearerPassword) => EdtBearerPassword,
            nameof(EdtBearerPassword2) => EdtBearerPassword2,
            nameof(EdtApiKey) => EdtApiKey,
            nameof(EdtClientKey) => EdtClientKey,
            nameof(EdtSystemKey) => EdtSystemKey,
            nameof(EdtPlu) => EdtPlu,
            nameof(EdtServiceMapId) => EdtServiceMapId,
            nameof(EdtServerPort) => EdtServerPort,
            nameof(EdtTimeoutCommunication) => EdtTimeoutCommunication,
            nameof(EdtTiposSysNo) => EdtTiposSysNo,
            nameof(EdtTiposPers) => EdtTiposPers,
            nameof(EdtTiposTable) => EdtTiposTable,
            nameof(EdtLocationUuid) => EdtLocationUuid,
            nameof(DrpPaymentAskZvt) => DrpPaymentAskZvt,
            nameof(DrpOnlyCheckedIn) => DrpOnlyCheckedIn,
            _ => null,
        };

        /// <summary>
        /// Only properties listed in Felder mark the record dirty, and only outside `anzeigen` with
        /// a record loaded; billing model and type are handled by their own change handlers.
        /// </summary>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs? e)
        {
            base.OnPropertyChanged(e);
            if (!anzeigen && clone != null && e?.PropertyName != null
                && Felder.Any(f => f.prop == e.PropertyName))
            {
                dataChanged = true;
            }
        }

        /// <summary>
        /// The billing model can be chosen only in new-entry mode, and a new entry counts as
        /// changed from the start, so leaving it is treated as unsaved work.
        /// </summary>
        public override void SetNewEditMode(bool newEntryMode)
        {
            base.SetNewEditMode(newEntryMode);
            SetButtonFooter(clone != null, newEntryMode);
            DrpBillingModelEnabled = newEntryMode;
            UpdateTypeEnabled();
            if (newEntryMode)
            {
                dataChanged = true;
            }
        }

        private void UpdateTypeEnabled()
        {
            // Needs both new-entry mode and at least one offered type; FillType calls it after
            // every refill.
            DrpTypeEnabled = NeuAnlageModus && TypItems.Count > 0;
        }

        /// <summary>
        /// The mode is set first so LoadData builds a fresh record instead of reading the
        /// connector's key; DisplayData then fills the controls.
        /// </summary>
        protected override Task AddNewEntryAsync()
        {
            this.SetNewEditMode(true);
            this.SetEditable(this.LoadData());
            this.DisplayData();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Delete is offered only for a visible, loaded record outside new-entry mode. Description
        /// visibility changes only when showing: major version 62 hides it, 63 shows it, and hiding
        /// leaves the last value.
        /// </summary>
        private void SetMyComponentVisible(bool visible)
        {
            TlpGlobalVisible = visible;
            LoeschenSichtbar = visible && clone != null && !NeuAnlageModus;
            if (visible)
            {
                DescriptionSichtbar = DataLoaderFactory.Instance.GetMajorVersion() > 62;
            }
        }

        /// <summary>
        /// Raises `anzeigen` and leaves it raised on success; DisplayData clears it in its finally
        /// block, so a successful LoadData must be followed by DisplayData. The two null-return
        /// paths clear it themselves.
        /// </summary>
        protected override SmartProduct? LoadData()
        {
            anzeigen = true;
            dataChanged = false;
            if (this.NeuAnlageModus)
            {
                clone = new SelfserviceRemotePoint(OwnerModuleNr());
            }
            else
            {
                if (FormConnector.DBKeyIsEmpty())
                {
                    clone = null;
                    SetMyComponentVisible(false);
                    SetButtonFooter(false, false);
                    anzeigen = false;
                    return null;
                }
                // The owner module number replaces the module of the looked-up key rather than
                // that of the connector's key.
                DBKey dbKey = DBKey.Clone(FormConnector.DBKey!);
                dbKey.ModuleNr = OwnerModuleNr();

                clone = SelfserviceRemotePoint.Clone(this.ctl.GetReservoir().GetSmartProduct(dbKey, true)!);
                if (clone == null)
                {
                    SetMyComponentVisible(false);
                    SetButtonFooter(false, false);
                    anzeigen = false;
                    return null;
                }
            }

            // Written while `anzeigen` is true, so this assignment does not mark the record dirty.
            EdtDescription = clone.Description;

            SetMyComponentVisible(true);
            initParameterStr = clone.GetParameter();
            this.ReportUnknownParameters();
            var key = DBKey.Clone(clone.DBKey);
            key.ModuleNr = OwnerModuleNr();
            // The footer state depends on whether the record's key can already be found in the
            // reservoir, checked with the owner module number.
            this.SetButtonFooter(this.ctl.GetReservoir().GetSmartProduct(key, true) != null, this.NeuAnlageModus);
            LoeschenSichtbar = LoeschenSichtbar && clone != null;
            LblApiUrl = MuxSelfServiceRemotePoint.GetApiUrlLabel(clone.ServiceType);
            return clone;
        }

        /// <summary>
        /// The billing model is filled and selected before FillType, which reads DrpBillingModel.
        /// In new-entry mode DrpBillingModel is null, so FillType sees no creatable types and no
        /// stored type, TypItems stays empty and the type dropdown is disabled until a billing
        /// model is picked.
        /// </summary>
        protected override void DisplayData()
        {
            anzeigen = true;
            try
            {
                FillBillingModel();
                // The selection does not trigger OnDrpBillingModelChanged's refill because
                // `anzeigen` is set.
                DrpBillingModel = NeuAnlageModus || clone == null ? null : BillingItems.FirstOrDefault(x => x.Id == (int)clone.BillingModel);
                FillType();
                if (clone == null) { return; }
                DrpType = TypItems.FirstOrDefault(x => x.Id == (int)clone.ServiceType);
                ApplyServiceTypeToView(clone.ServiceType);
                // Header validation runs only for an existing record shown outside a popup with a
                // connector.
                if (!this.NeuAnlageModus && !this.PopupMode && FormConnector != null)
                {
                    TaltanorMessageContainer cont = new TaltanorMessageContainer("Selfservice");
                    FormConnector.TaltanorValidator?.Validate(clone, cont);
                    this.SetHeaderInfo(cont, this.clone);
                }
                // The snapshot is taken after all controls are filled, so tracking compares
                // against what the user first saw.
                TrackerStart();
                // A type this build cannot edit is still shown, but read-only.
                if (!SelfserviceRemotePoint.IsServiceTypeSupported(clone.ServiceType))
                {
                    SetEditable(false);
                }
            }
            finally
            {
                anzeigen = false;
            }
        }

        /// <summary>
        /// Stores the type as its integer string to match the "type" predicate, then each Felder
        /// value; the description is then overwritten with the stored description instead of the
        /// edit field's value.
        /// </summary>
        private void TrackerStart()
        {
            start.Clear();
            start["type"] = ((int)clone!.ServiceType).ToString();
            foreach ((_, _, var prop) in Felder)
            {
                start[prop] = Wert(prop) ?? "";
            }
            start[nameof(EdtDescription)] = clone.Description ?? "";
        }

        /// <summary>
        /// Outside new-entry mode every billing model is listed; in new-entry mode only models with
        /// at least one creatable type for `requiredPointType`.
        /// </summary>
        private void FillBillingModel()
        {
            BillingItems = selBillingModel.GetSelectors()
                .Where(i => !NeuAnlageModus
                    || MuxSelfServiceRemotePoint.GetCreatableTypes((SelfserviceBillingModelEnum)i.Id, requiredPointType).Length > 0)
                .ToList();
        }

        /// <summary>
        /// Offers the types creatable for the chosen billing model plus, when editing, the record's
        /// stored type, so an existing record keeps its type in the list even if that type can no
        /// longer be created. With no billing model, only the stored type (if any) remains.
        /// </summary>
        private void FillType()
        {
            SelfserviceRemotePointEnum? stored = NeuAnlageModus ? null : clone?.ServiceType;
            SelfserviceRemotePointEnum[] creatable = DrpBillingModel != null
                ? MuxSelfServiceRemotePoint.GetCreatableTypes((SelfserviceBillingModelEnum)DrpBillingModel.Id, requiredPointType)
                : Array.Empty<SelfserviceRemotePointEnum>();
            TypItems = selType.GetSelectors()
                .Where(i => Array.IndexOf(creatable, (SelfserviceRemotePointEnum)i.Id) >= 0 || (stored.HasValue && i.Id == (int)stored.Value))
                .ToList();
            UpdateTypeEnabled();
        }

        /// <summary>
        /// Reacts only to user picks in new-entry mode: refills the types and selects the first, or
        /// null when none. Setting DrpType runs OnDrpTypeChanged, which switches the record's
        /// service type.
        /// </summary>
        partial void OnDrpBillingModelChanged(SelectorItem? value)
        {
            if (anzeigen || clone == null || !NeuAnlageModus) { return; }
            FillType();
            DrpType = TypItems.FirstOrDefault();
        }

        /// <summary>
        /// For an unsupported type a warning is shown and the selection is reset to the record's
        /// current type under `anzeigen`, so this handler does not run again for the reset.
        /// </summary>
        partial void OnDrpTypeChanged(SelectorItem? value)
        {
            if (anzeigen || clone == null || value == null) { return; }
            var neu = (SelfserviceRemotePointEnum)value.Id;
            if (!SelfserviceRemotePoint.IsServiceTypeSupported(neu))
            {
                Dialog.ZeigeAsync(MuxSelfServiceRemotePoint.GetUnsupportedServiceTypeMessage(neu), Ausgabetexte.Warning, DialogKnoepfe.Ok);
                anzeigen = true;
                DrpType = TypItems.FirstOrDefault(x => x.Id == (int)clone.ServiceType);
                anzeigen = false;
                return;
            }
            // The switch rebuilds the parameters from `initParameterStr`, and the view is
            // refreshed under `anzeigen` so the new values are not counted as separate edits.
            dataChanged = true;
            clone.ChangeServiceType(neu, initParameterStr);
            anzeigen = true;
            try
            {
                ApplyServiceTypeToView(neu);
            }
            finally
            {
                anzeigen = false;
            }
        }

        /// <summary>
        /// Needs `clone` to be set; callers check it first. Sets visibility first, then loads the
        /// parameters into a form object and copies them into the controls.
        /// </summary>
        private void ApplyServiceTypeToView(SelfserviceRemotePointEnum type)
        {
            SetFieldsVisible(type);
            // Show-password is offered only to the DEVELOPMENT login level, and only for types that
            // hold a password or an API key.
            ShowPwSichtbar = (MuxSelfServiceRemotePoint.SupportPassword(type)
                || MuxSelfServiceRemotePoint.SupportApiKey(type))
                && ObsaTraConfig.Instance.GetLoginLevel() == TaltanorUserLevel.DEVELOPMENT;
            SelfserviceRemotePointFormData form = new SelfserviceRemotePointFormData();
            clone!.SelfserviceRemotePointParameter.FillFormData(form);
            ApplyFormDataToControls(form);
            LblApiUrl = MuxSelfServiceRemotePoint.GetApiUrlLabel(type);
        }

        /// <summary>
        /// Login and password visibility depend on the type, but the fields are editable only when
        /// the master serial number is not empty.
        /// </summary>
        private void SetFieldsVisible(SelfserviceRemotePointEnum type)
        {
            ApiUrlSichtbar = MuxSelfServiceRemotePoint.SupportApiUrl(type);
            ApiUrlBreite = MuxSelfServiceRemotePoint.ApiUrlIsIpAddress(type) ? 230 : 479;
            LoginSichtbar = MuxSelfServiceRemotePoint.SupportLogin(type);
            PasswordSichtbar = MuxSelfServiceRemotePoint.SupportPassword(type);
            bool masterOK = !string.IsNullOrEmpty(GetDataLoader().GetKeyValueStoreCtl().GetSerialNumberMaster());
            LoginEnabled = LoginSichtbar & masterOK;
            PasswordEnabled = PasswordSichtbar & masterOK;
            ApiKeySichtbar = MuxSelfServiceRemotePoint.SupportApiKey(type);
            ClientKeySichtbar = MuxSelfServiceRemotePoint.SupportClientKey(type);
            SystemKeySichtbar = MuxSelfServiceRemotePoint.SupportSystemKey(type);
            PluSichtbar = MuxSelfServiceRemotePoint.SupportPlu(type);
            ServerPortSichtbar = MuxSelfServiceRemotePoint.SupportServerPort(type);
            TimeoutSichtbar = MuxSelfServiceRemotePoint.SupportTimeoutCommunication(type);
            TiposSichtbar = MuxSelfServiceRemotePoint.SupportTiposFields(type);
            PaymentAskZvtSichtbar = MuxSelfServiceRemotePoint.SupportPaymentZvt(type);
            LocationUuidSichtbar = MuxSelfServiceRemotePoint.SupportLocationUuid(type);
            ServiceMapIdSichtbar = MuxSelfServiceRemotePoint.SupportServiceMapId(type);
            OnlyCheckedInSichtbar = MuxSelfServiceRemotePoint.SupportOnlyCheckedIn(type);
        }

        /// <summary>
        /// The password goes into both password fields, so the repeat check passes until the user
        /// edits one. A null ServiceMapId shows as empty text, and each three-value setting picks
        /// index 0, 1 or 2 for null, false or true.
        /// </summary>
        private void ApplyFormDataToControls(SelfserviceRemotePointFormData f)
        {
            EdtApiUrl = f.ApiUrl;
            EdtApiKey = f.ApiKey;
            EdtClientKey = f.ClientKey;
            EdtSystemKey = f.SystemKey;
            EdtBearerUser = f.BearerUser;
            EdtBearerPassword = f.BearerPassword;
            EdtBearerPassword2 = f.BearerPassword;
            EdtLocationUuid = f.LocationUuid;
            EdtPlu = f.PluList;
            EdtServerPort = f.ServerPort.ToString();
            EdtTimeoutCommunication = f.TimeoutCommunication.ToString();
            EdtTiposSysNo = f.TiposSysNo.ToString();
            EdtTiposPers = f.TiposPers.ToString();
            EdtTiposTable = f.TiposTable.ToString();
            EdtServiceMapId = f.ServiceMapId?.ToString() ?? string.Empty;
            DrpPaymentAskZvt = PaymentAskZvtItems[f.PaymentAskZvt == null ? 0 : (f.PaymentAskZvt == false ? 1 : 2)];
            DrpOnlyCheckedIn = OnlyCheckedInItems[f.OnlyCheckedIn == null ? 0 : (f.OnlyCheckedIn == false ? 1 : 2)];
        }

        /// <summary>
        /// Reverse of the dropdown mapping: "auto", null or any text not in the list gives index 0
        /// or -1 and so null.
        /// </summary>
        private static bool? DreiWert(List<string> items, string? wert) => items.IndexOf(wert) switch
        {
            2 => true,
            1 => false,
            _ => null,
        };

        /// <summary>
        /// Null texts become "", and the numeric fields go through Util.ToIntOrDefault with 0 as
        /// the default.
        /// </summary>
        private SelfserviceRemotePointFormData CollectFormData()
        {
            SelfserviceRemotePointFormData f = new SelfserviceRemotePointFormData
            {
                ApiUrl = EdtApiUrl ?? "",
                ApiKey = EdtApiKey ?? "",
                ClientKey = EdtClientKey ?? "",
                SystemKey = EdtSystemKey ?? "",
                BearerUser = EdtBearerUser ?? "",
                BearerPassword = EdtBearerPassword ?? "",
                LocationUuid = EdtLocationUuid ?? "",
                PluList = EdtPlu ?? "",
                ServerPort = Util.ToIntOrDefault(EdtServerPort, 0),
                TimeoutCommunication = Util.ToIntOrDefault(EdtTimeoutCommunication, 0),
                TiposSysNo = Util.ToIntOrDefault(EdtTiposSysNo, 0),
                TiposPers = Util.ToIntOrDefault(EdtTiposPers, 0),
                TiposTable = Util.ToIntOrDefault(EdtTiposTable, 0),
                PaymentAskZvt = DreiWert(PaymentAskZvtItems, DrpPaymentAskZvt),
            };
            // Surrounding spaces are ignored: " 12 " becomes 12, while "" or non-numeric text
            // becomes null rather than 0.
            f.ServiceMapId = int.TryParse((EdtServiceMapId ?? "").Trim(), out int smId) ? smId : null;
            f.OnlyCheckedIn = DreiWert(OnlyCheckedInItems, DrpOnlyCheckedIn);
            return f;
        }

        /// <summary>
        /// Warns once per distinct set of unknown parameter names; an empty set resets the memory
        /// without a warning, so a later non-empty set warns again.
        /// </summary>
        private void ReportUnknownParameters()
        {
            string names = ObsaTra.Model.Tools.JsonUnknownParameters.GetNames(clone!.SelfserviceRemotePointParameter.UnknownParameters);
            if (names == reportedUnknownParameters) { return; }
            reportedUnknownParameters = names;
            if (names.Length > 0)
            {
                LogWriter.Instance.LogUserNotification(MessageType.WARNING,
                    ObsaTra.Model.Tools.JsonUnknownParameters.GetMessage(Util.EnumTranslate(FormConnectorEnum.SELFSERVICE_REMOTE_POINT), names));
            }
        }

        protected override void UpdateData()
        {
            if (clone == null || anzeigen) { return; }
            if (EdtApiUrl != null && EdtApiUrl.EndsWith("/")) { EdtApiUrl = EdtApiUrl.TrimEnd('/'); }
            clone.SelfserviceRemotePointParameter.ApplyFormData(CollectFormData());
            clone.Description = Text(EdtDescription, clone.Description);
        }

        /// <summary>
        /// Without a connector, a loaded record or, outside new-entry mode, a key, nothing counts
        /// as changed; otherwise a differing description or the dirty flag does.
        /// </summary>
        public override bool DataChanged()
        {
            if (this.FormConnector == null || clone == null || (FormConnector.DBKey == null && !NeuAnlageModus)) { return false; }
            return (EdtDescription ?? "") != (clone.Description ?? "")
                || dataChanged;
        }

        /// <summary>
        /// Collects every error into the message container instead of stopping at the first; the
        /// PLU error is also kept for the dialog after saving. Null passwords compare as "".
        /// </summary>
        private bool InputValid()
        {
            if (clone == null) { return true; }
            if (NeuAnlageModus)
            {
                if (DrpBillingModel == null || DrpType == null)
                {
                    this.TaltanorMessageContainer.Add(new TaltanorMessage(MessageType.ERROR, Ausgabetexte.PleaseSelect + ": " + Ausgabetexte.BillingModel + " / " + Ausgabetexte.Typ));
                }
            }
            if (PluSichtbar)
            {
                if (!SelfserviceRemotePointFormData.IsValidPluList(EdtPlu ?? "", out string pluFehler))
                {
                    this.TaltanorMessageContainer.Add(new TaltanorMessage(MessageType.ERROR, pluFehler));
                    meldungNachSpeichern = pluFehler;
                }
            }
            if ((EdtBearerPassword ?? "") != (EdtBearerPassword2 ?? ""))
            {
                this.TaltanorMessageContainer.Add(new TaltanorMessage(MessageType.ERROR, Ausgabetexte.Password + " " + Ausgabetexte.ErrorInput));
            }
            this.CollectFormData().ValidateSpecialCharacters(this.TaltanorMessageContainer);
            if (!this.PopupMode)
            {
                this.SetHeaderInfo(this.TaltanorMessageContainer, this.clone);
                this.HighlightInvalidControls(this.TaltanorMessageContainer);
            }
            return !this.TaltanorMessageContainer.HasError();
        }

        /// <summary>
        /// With no record loaded this reports valid; otherwise it defers to the base check with
        /// fixed flags.
        /// </summary>
        protected override bool DataValid() => clone == null || DataValid(clone, true, false);

        /// <summary>
        /// The steps must run in this order: type check, clear and validate the input, copy the
        /// controls into the record, stamp the serial number, base validation, then Alter. Any
        /// failing step returns false without storing anything.
        /// </summary>
        public override bool SaveData()
        {
            meldungNachSpeichern = null;
            if (clone == null) { return false; }
            if (!SelfserviceRemotePoint.IsServiceTypeSupported(clone.ServiceType))
            {
                meldungNachSpeichern = MuxSelfServiceRemotePoint.GetUnsupportedServiceTypeMessage(clone.ServiceType);
                return false;
            }
            TaltanorMessageContainer ??= new TaltanorMessageContainer("Selfservice");
            this.TaltanorMessageContainer.Clear();
            if (!this.InputValid()) { return false; }
            this.UpdateData();
            string seriennummer = GetDataLoader().GetKeyValueStoreCtl().GetSerialNumberMaster();
            // The master serial number is written both as a property and through SetSerialNumber.
            clone.SelfserviceRemotePointParameter.Serial = seriennummer;
            clone.SelfserviceRemotePointParameter.SetSerialNumber(seriennummer);
            if (!this.DataValid()) { return false; }
            bool changed = this.ctl.Alter(clone, clone.DBKey);
            // If Alter fails, the record stays marked as dirty and the edits stay on screen.
            dataChanged = !changed;
            if (!changed) { return false; }
            var key = DBKey.Clone(clone.DBKey);
            key.ModuleNr = OwnerModuleNr();
            // The saved record is read back from the reservoir with the owner module number; this
            // is what the popup, tile or connector receives.
            var smart = ctl.GetReservoir().GetSmartProduct(key, true)!;
            if (PopupMode)
            {
                this.PopupBeenden(smart);
                return changed;
            }

            // After a new entry is saved, the copy is dropped and the form leaves new-entry mode
            // before the menu adds a tile; an edited record refreshes the connector and resets the
            // form.
            if (this.NeuAnlageModus)
            {
                this.clone = null;
                SetNewEditMode(false);
                this.Menue?.NeueKachel(smart);
            }
            else
            {
                this.FormConnector.Update(smart);
                this.ResetData();
            }
            return changed;
        }

        /// <summary>
        /// Shows a pending message at most once, clearing it before the dialog is awaited.
        /// </summary>
        protected override async Task NachSpeichernAsync()
        {
            if (meldungNachSpeichern != null)
            {
                string meldung = meldungNachSpeichern;
                meldungNachSpeichern = null;
                await Dialog.ZeigeAsync(meldung, Ausgabetexte.Warning, DialogKnoepfe.Ok);
            }
        }

        /// <summary>
        /// Works only when a record is loaded and its type supports PLUs. The list is built from
        /// the known drink articles inside the parameters and read back through FillFormData, so
        /// the field shows the formatted result.
        /// </summary>
        [RelayCommand]
        public void CrtPluList()
        {
            var parameter = clone?.SelfserviceRemotePointParameter;
            if (parameter == null || !MuxSelfServiceRemotePoint.SupportPlu(clone!.ServiceType)) { return; }
            parameter.FillPluListFromArticles(GetDataLoader().GetDrinkArticleCtl().GetDrinkArticlesKnown());
            SelfserviceRemotePointFormData form = new SelfserviceRemotePointFormData();
            parameter.FillFormData(form);
            EdtPlu = form.PluList;
            dataChanged = true;
        }

        protected override async Task DeleteDataAsync()
        {
            // Nothing is deleted from an UNKNOWN connector, or when no record is loaded.
            if (this.FormConnector == null || (FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN) || clone == null) { return; }
            // After a confirmed, successful delete the copy is cleared; if no tile can be removed,
            // the form is hidden and its footer disabled instead.
            if (await FormUtils.AskDeleteAsync(Ausgabetexte.Device, this.ctl, this.clone))
            {
                if (this.ctl.Delete(clone, null))
                {
                    clone = null;
                    if (this.Menue == null || !this.Menue.EntferneKachel(this.FormConnector))
                    {
                        this.SetMyComponentVisible(false);
                        this.SetButtonFooter(false, false);
                    }
                    this.DatenGespeichertMelden();
                }
            }
        }

        /// <summary>
        /// Returns a one-line German summary of the form's visible state: hidden fields are left
        /// out and passwords are given only as character counts.
        /// </summary>
        public string TestZustand() =>
            $"Abrechnung '{DrpBillingModel?.Text}' [{string.Join(", ", BillingItems.Select(x => x.Text))}] {(DrpBillingModelEnabled ? "frei" : "gesperrt")} " +
            $"Typ '{DrpType?.Text}' [{string.Join(", ", TypItems.Select(x => x.Text))}] {(DrpTypeEnabled ? "frei" : "gesperrt")} '{EdtDescription}'" +
            (ApiUrlSichtbar ? $" {LblApiUrl}({ApiUrlBreite}) '{EdtApiUrl}'" : "") +
            (LoginSichtbar ? $" Benutzer '{EdtBearerUser}'" + (LoginEnabled ? "" : " gesperrt") : "") +
            (PasswordSichtbar ? $" Passwort {(EdtBearerPassword ?? "").Length}/{(EdtBearerPassword2 ?? "").Length} Zeichen" + (ShowPwSichtbar ? " +anzeigen" : "") : "") +
            (ApiKeySichtbar ? $" ApiKey '{EdtApiKey}'" : "") +
            (ClientKeySichtbar ? $" ClientKey '{EdtClientKey}'" : "") +
            (SystemKeySichtbar ? $" SystemKey '{EdtSystemKey}'" : "") +
            (PluSichtbar ? $" PLU '{EdtPlu}'" : "") +
            (ServerPortSichtbar ? $" Port {EdtServerPort}" : "") +
            (TimeoutSichtbar ? $" Timeout {EdtTimeoutCommunication}" : "") +
            (TiposSichtbar ? $" Tipos {EdtTiposSysNo}/{EdtTiposPers}/{EdtTiposTable}" : "") +
            (PaymentAskZvtSichtbar ? $" Bezahltaste '{DrpPaymentAskZvt}'" : "") +
            (LocationUuidSichtbar ? $" UUID '{EdtLocationUuid}'" : "") +
            (ServiceMapIdSichtbar ? $" ServiceMap '{EdtServiceMapId}'" : "") +
            (OnlyCheckedInSichtbar ? $" eingecheckt '{DrpOnlyCheckedIn}'" : "") +
            $" editierbar {Editierbar}";
    }
}
