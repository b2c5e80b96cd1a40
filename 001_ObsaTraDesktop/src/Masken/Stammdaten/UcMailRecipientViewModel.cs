/*
 * Drives the edit mask for one email recipient: its address, an action taken from EmailActionEnum
 * and an email account. LoadData either builds a new recipient or clones the stored one, and all
 * edits go to that clone. DisplayData copies the clone into the bound properties and dropdown
 * lists, and UpdateData writes the control values back. DataChanged compares the clone with a
 * separately fetched reservoir entry, while per-field trackers compare it with a snapshot taken on
 * display. SaveData persists through EmailRecipientCtl.Alter and then either opens a tile for a
 * new entry or updates the form connector.
 */
namespace ObsaTra.Desktop.Masken.Stammdaten
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using CommunityToolkit.Mvvm.ComponentModel;
    using ObsaTra.Model;
    using ObsaTra.Model.Data;
    using ObsaTra.Model.DataCtl;
    using static ObsaTra.Model.Util;

    public partial class UcMailRecipientViewModel : MaskeViewModel
    {
        // Controllers
        private readonly EmailRecipientCtl emailRecipientCtl;

        private readonly EmailAccountCtl emailAccountCtl;

        // Variablen
        private EmailRecipient? cloneEmailRecipient;

        /// <summary>
        /// Snapshot taken in DisplayData; the field trackers compare the clone against it to flag
        /// changed fields.
        /// </summary>
        private EmailRecipient? trackerStart;

        /// <summary>
        /// Baseline fetched from the reservoir in LoadData; DataChanged compares the edited clone
        /// against it rather than against trackerStart.
        /// </summary>
        private EmailRecipient? SmartProductCompare;


        [ObservableProperty]
        private bool _tlpGlobalVisible = true;

        [ObservableProperty]
        private string _edtEmail = default!;

        [ObservableProperty]
        private SelectorItem _drpEmailAction = default!;

        [ObservableProperty]
        private EmailAccount _drpEmailAccount = default!;


        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        public string LblEmail => Ausgabetexte.RecipientEmail;

        public string LblEmailAction => Ausgabetexte.Action;

        public string LblEmailAccount => Ausgabetexte.RecipientEmailAccount;


        public ObservableCollection<SelectorItem> EmailActionItems { get; } = new ObservableCollection<SelectorItem>();

        public ObservableCollection<EmailAccount> EmailAccounts { get; } = new ObservableCollection<EmailAccount>();


        public UcMailRecipientViewModel()
        {
            emailRecipientCtl = GetDataLoader().GetEmailRecipientCtl();

            emailAccountCtl = GetDataLoader().GetEmailAccountCtl();

            // Event-Handler
            FeldVerfolgen("lblEmail", "edtEmail", () => cloneEmailRecipient!.Email != trackerStart!.Email);

            // Each tracker links a label and control name to a predicate that dereferences both
            // clone and snapshot, so it relies on DisplayData having set them.
            FeldVerfolgen("lblEmailAction", "drpEmailAction", () => cloneEmailRecipient!.EmailAction != trackerStart!.EmailAction);

            // Accounts are compared through Util.ToTechStringOrEmpty of each side instead of by
            // reference.
            FeldVerfolgen("lblEmailAccount", "drpEmailAccount", () => Util.ToTechStringOrEmpty(cloneEmailRecipient!.EmailAccount) != Util.ToTechStringOrEmpty(trackerStart!.EmailAccount));
        }

        public override void SetNewEditMode(bool newEntryMode)
        {
            base.SetNewEditMode(newEntryMode);

            SetButtonFooter(cloneEmailRecipient != null, newEntryMode);
        }

        protected override Task AddNewEntryAsync()
        {
            // The mode must be set before LoadData, which branches on NeuAnlageModus.
            SetNewEditMode(true);

            TlpGlobalVisible = true;

            SetEditable(LoadData());

            DisplayData();

            return Task.CompletedTask;
        }

        protected override SmartProduct? LoadData()
        {
            if (NeuAnlageModus)
            {
                // Neue Mail erstellen
                cloneEmailRecipient = new EmailRecipient();

                // A new recipient starts with the default account if one exists; otherwise it has
                // no account.
                EmailAccount? mailAccount = emailAccountCtl.GetDefaultEmailAccount();
                if (mailAccount != null)
                {
                    cloneEmailRecipient.SetEmailAccount(mailAccount);
                }
            }
            else
            {
                // With no key in edit mode, the panel is hidden and the footer disabled, and null
                // is returned, so DisplayData later exits early.
                if (FormConnector.DBKeyIsEmpty())
                {
                    cloneEmailRecipient = null;
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                    return null;
                }

                // Vorhandene Mail laden
                cloneEmailRecipient = EmailRecipient.Clone(emailRecipientCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
            }

            // The key is read from FormConnector in both modes, even for a new entry.
            SmartProductCompare = emailRecipientCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);

            return cloneEmailRecipient;
        }

        protected override void DisplayData()
        {
            // The snapshot is taken before the controls are filled, so every tracker starts out
            // unchanged; it is null when nothing is loaded.
            trackerStart = cloneEmailRecipient == null ? null : EmailRecipient.Clone(cloneEmailRecipient);

            if (cloneEmailRecipient == null)
            {
                return;
            }

            TlpGlobalVisible = true;

            EdtEmail = cloneEmailRecipient!.Email;

            DrpEmailAction = null;

            EmailActionItems.Clear();

            Selector emailActionSelector = new Selector(typeof(EmailActionEnum));

            foreach (var selector in emailActionSelector.GetSelectors())
            {
                EmailActionItems.Add(selector);
            }

            // Matches by Id; if the stored action is not among the selectors, the first entry is
            // chosen instead.
            DrpEmailAction = EmailActionItems.FirstOrDefault(x => x.Id == cloneEmailRecipient.EmailAction) ?? EmailActionItems.FirstOrDefault();


            DrpEmailAccount = null;

            EmailAccounts.Clear();
            foreach (var EmailAccount in emailAccountCtl.GetReservoir().GetSmartProducts())
            {
                EmailAccounts.Add(EmailAccount);
            }
            // Matched with Equals against the freshly loaded list; a null account or no match
            // leaves the dropdown empty.
            DrpEmailAccount = cloneEmailRecipient.EmailAccount == null ? null : EmailAccounts.FirstOrDefault(x => x.Equals(cloneEmailRecipient.EmailAccount));


            // Kopfleiste und Knopfleiste aktualisieren
            if (!NeuAnlageModus)
            {
                // Validation and header info are shown only for existing entries.
                TaltanorMessageContainer messageContainer = new TaltanorMessageContainer("Mail");

                FormConnector.Validate(cloneEmailRecipient, messageContainer);

                SetHeaderInfo(messageContainer, cloneEmailRecipient);
            }

            SetButtonFooter(cloneEmailRecipient != null, NeuAnlageModus);
        }

        protected override void UpdateData()
        {
            if (cloneEmailRecipient == null)
            {
                return;
            }

            cloneEmailRecipient.Email = Text(EdtEmail, cloneEmailRecipient.Email);

            // A null selection keeps the previous value, so clearing a dropdown does not remove
            // the action or account.
            if (DrpEmailAction != null)
            {
                cloneEmailRecipient.EmailAction = DrpEmailAction.Id;
            }

            if (DrpEmailAccount != null)
            {
                cloneEmailRecipient.SetEmailAccount(DrpEmailAccount);
            }
        }

        public override bool DataChanged()
        {
            // Without a loaded recipient, or without a key outside new mode, there is nothing to
            // compare.
            if (FormConnector == null || cloneEmailRecipient == null || (FormConnector.DBKey == null && !NeuAnlageModus))
            {
                return false;
            }

            // Pulls the control values into the clone first, so this check also changes the clone.
            UpdateData();

            return !cloneEmailRecipient.Equals(SmartProductCompare);
        }

        protected override bool DataValid()
        {
            // No loaded recipient counts as valid.
            return cloneEmailRecipient == null || DataValid(cloneEmailRecipient);
        }

        public override bool SaveData()
        {
            UpdateData();

            if (!DataValid())
            {
                return false;
            }

            // The same Alter call serves both modes; its result ends a new entry early, but in
            // edit mode it is only returned at the end.
            bool istgueltig = emailRecipientCtl.Alter(cloneEmailRecipient!, cloneEmailRecipient!.DBKey);

            if (NeuAnlageModus)
            {
                if (!istgueltig)
                {
                    return false;
                }

                // The stored entry is looked up by the clone's DBKey, then the clone is dropped
                // and the mask leaves new mode before the tile opens.
                var neuanlage = emailRecipientCtl.GetReservoir().GetSmartProduct(cloneEmailRecipient!.DBKey!, true);

                cloneEmailRecipient = null;

                SetNewEditMode(false);

                Menue?.NeueKachel(neuanlage!);

                return true;
            }

            // In edit mode, the connector update and ResetData run even when Alter returned false.
            FormConnector.Update(cloneEmailRecipient);

            ResetData();

            return istgueltig;
        }

        protected override async Task DeleteDataAsync()
        {
            if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneEmailRecipient == null)
            {
                return;
            }

            // Short-circuit evaluation means Delete runs only after the user confirms.
            if (await FormUtils.AskDeleteAsync(Ausgabetexte.MailRecipient, emailRecipientCtl, cloneEmailRecipient)
                && emailRecipientCtl.Delete(cloneEmailRecipient))
            {
                cloneEmailRecipient = null;

                // If there is no menu or its tile cannot be removed, the mask hides itself and
                // disables the footer instead.
                if (Menue == null || !Menue!.EntferneKachel(FormConnector))
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                }

                DatenGespeichertMelden();
            }
        }
    }
}
