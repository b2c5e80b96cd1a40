/*
 * Edits one stored email account's SMTP settings: host, port, authentication, user, password and
 * sender. LoadData supplies a working account (a clone of the stored record, or a freshly
 * initialized one in new-entry mode) and a separate comparison copy. DisplayData copies the
 * working account into the observable edit fields, and UpdateData writes the fields back into it.
 * DataChanged compares the working account with the comparison copy. SaveData passes it to
 * emailAccountCtl.Alter and then either adds a tile (new entry) or refreshes the form connector
 * (existing record).
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.InitData;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcMailAccountsViewModel : MaskeViewModel
    {
        private readonly EmailAccountCtl emailAccountCtl;
        /// <summary>
        /// Working account that the mask edits; null when no record is selected, after a new entry
        /// is saved, or after deletion.
        /// </summary>
        private EmailAccount? cloneEmailAccount;
        /// <summary>
        /// Snapshot taken in DisplayData; the field trackers compare the working account against
        /// it.
        /// </summary>
        private EmailAccount? trackerStart;
        /// <summary>
        /// Re-read from the reservoir in LoadData; DataChanged compares the edited account against
        /// this object.
        /// </summary>
        private EmailAccount? SmartProductCompare;

        [ObservableProperty]
        private string edtHost;

        [ObservableProperty]
        private decimal? edtPort;

        [ObservableProperty]
        private string edtAuth;

        [ObservableProperty]
        private string edtUser;

        [ObservableProperty]
        private string edtPassword;

        [ObservableProperty]
        private string edtSender;

        [ObservableProperty]
        private bool gesperrt;

        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        public string LblHost => Ausgabetexte.SmtpServer;

        public string LblPort => Ausgabetexte.SmtpPort;

        public string LblAuth => Ausgabetexte.Authentifizierung;

        public string LblUser => Ausgabetexte.UserName;

        public string LblPassword => Ausgabetexte.Password;

        public string LblSender => Ausgabetexte.EmailKontoinhaber;

        [ObservableProperty]
        private bool tlpGlobalVisible = true;

        public UcMailAccountsViewModel()
        {
            emailAccountCtl = GetDataLoader().GetEmailAccountCtl();

            // Each predicate is evaluated later and reads both the working account and the
            // DisplayData snapshot, flagging its label/edit pair when the two values differ.
            FeldVerfolgen("lblHost", "edtHost", () => cloneEmailAccount.Host != trackerStart.Host);
            FeldVerfolgen("lblPort", "edtPort", () => cloneEmailAccount.Port != trackerStart.Port);
            FeldVerfolgen("lblAuth", "edtAuth", () => cloneEmailAccount.Auth != trackerStart.Auth);
            FeldVerfolgen("lblUser", "edtUser", () => cloneEmailAccount.User != trackerStart.User);
            FeldVerfolgen("lblPassword", "edtPassword", () => cloneEmailAccount.Password != trackerStart.Password);
            FeldVerfolgen("lblSender", "edtSender", () => cloneEmailAccount.Sender != trackerStart.Sender);
        }

        public override void ResetData()
        {
            // New-entry mode is cleared first, and the footer buttons are enabled only if a
            // working account exists.
            SetNewEditMode(false);

            base.ResetData();

            SetButtonFooter(cloneEmailAccount != null, NeuAnlageModus);
        }

        protected override Task AddNewEntryAsync()
        {
            // Must be set before LoadData; otherwise LoadData would clone the stored record
            // instead of creating and initializing a new account.
            SetNewEditMode(true);
            TlpGlobalVisible = true;

            SetEditable(LoadData());
            DisplayData();

            return Task.CompletedTask;
        }

        protected override SmartProduct LoadData()
        {
            if (NeuAnlageModus)
            {
                cloneEmailAccount = new EmailAccount();

                InitDataManager.Instance.InitSmartProduct(cloneEmailAccount);
            }
            else
            {
                // With no record key, the panel is hidden and null is returned, so DisplayData
                // shows nothing and DataChanged reports false.
                if (FormConnector.DBKeyIsEmpty())
                {
                    cloneEmailAccount = null;
                    TlpGlobalVisible = false;

                    return null;
                };

                cloneEmailAccount = EmailAccount.Clone(emailAccountCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
            }

            SmartProductCompare = emailAccountCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);

            return cloneEmailAccount;
        }

        protected override void DisplayData()
        {
            // Assigned before the null return, so a missing account also clears the snapshot.
            trackerStart = cloneEmailAccount == null ? null : EmailAccount.Clone(cloneEmailAccount);

            if (cloneEmailAccount == null)
            {
                return;
            }

            TlpGlobalVisible = true;

            EdtAuth = cloneEmailAccount.Auth;
            EdtSender = cloneEmailAccount.Sender;
            EdtHost = cloneEmailAccount.Host;
            EdtPassword = cloneEmailAccount.Password;
            EdtPort = cloneEmailAccount.Port;
            EdtUser = cloneEmailAccount.User;

            if (!NeuAnlageModus)
            {
                var smc = new TaltanorMessageContainer("Mail");
                FormConnector.Validate(cloneEmailAccount, smc);
                SetHeaderInfo(smc, cloneEmailAccount);
            }

            // Only an existing account that reports IsDefaultAccount is locked; new entries never
            // are.
            Gesperrt = !NeuAnlageModus && cloneEmailAccount.IsDefaultAccount();

            SetButtonFooter(cloneEmailAccount != null, NeuAnlageModus);
        }

        protected override void UpdateData()
        {
            if (cloneEmailAccount == null)
            {
                return;
            }

            cloneEmailAccount.Auth = Text(EdtAuth, cloneEmailAccount.Auth);
            cloneEmailAccount.Sender = Text(EdtSender, cloneEmailAccount.Sender);
            cloneEmailAccount.Host = Text(EdtHost, cloneEmailAccount.Host);
            // The password goes through SetPassword instead of Text, and an empty edit is passed
            // as "". A null port becomes 0, and the cast drops any fraction (25.7 becomes 25).
            cloneEmailAccount.SetPassword(EdtPassword ?? "", true);
            cloneEmailAccount.Port = (int)EdtPort.GetValueOrDefault();
            cloneEmailAccount.User = Text(EdtUser, cloneEmailAccount.User);

            Gesperrt = !NeuAnlageModus && cloneEmailAccount.IsDefaultAccount();
        }

        public override bool DataChanged()
        {
            // Reports no change when nothing is bound, no account is loaded, or an existing-record
            // view has no key.
            if (FormConnector == null || cloneEmailAccount == null || (FormConnector.DBKey == null && !NeuAnlageModus))
            {
                return false;
            }

            // Pulls the current edits into the account first, so the comparison sees what the user
            // typed.
            UpdateData();

            return !cloneEmailAccount.Equals(SmartProductCompare);
        }

        protected override bool DataValid()
        {
            // With no account loaded, there is nothing to check, so the data counts as valid.
            return cloneEmailAccount == null || DataValid(cloneEmailAccount);
        }

        public override bool SaveData()
        {
            UpdateData();

            if (!DataValid())
            {
                return false;
            }

            // Alter handles both new and existing accounts. The stored version is then read back
            // by the working account's key.
            var iResult = emailAccountCtl.Alter(cloneEmailAccount, cloneEmailAccount.DBKey);
            var smartProduct = emailAccountCtl.GetReservoir().GetSmartProduct(cloneEmailAccount.DBKey, true);

            if (NeuAnlageModus)
            {
                // On failure the mask stays in new-entry mode and keeps the working account, so
                // the input is not lost.
                if (!iResult)
                {
                    return false;
                }

                // Leaves new-entry mode and adds a tile for the stored account.
                cloneEmailAccount = null;
                SetNewEditMode(false);

                Menue?.NeueKachel(smartProduct);
            }
            else
            {
                // For an existing record the connector receives the stored version and the mask
                // reloads. The Alter result is returned either way.
                FormConnector.Update(smartProduct);
                ResetData();
            }

            return iResult;
        }

        protected override async Task DeleteDataAsync()
        {
            if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneEmailAccount == null)
            {
                return;
            }

            // Deletion happens only if the user confirms and Delete succeeds.
            var iResult = await FormUtils.AskDeleteAsync(Ausgabetexte.Device, emailAccountCtl, cloneEmailAccount);
            if (iResult && emailAccountCtl.Delete(cloneEmailAccount))
            {
                cloneEmailAccount = null;

                // If no menu is present or the tile cannot be removed, the panel is hidden and all
                // footer buttons are disabled.
                if (Menue == null || !Menue.EntferneKachel(FormConnector))
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                }

                DatenGespeichertMelden();
            }
        }
    }
}
