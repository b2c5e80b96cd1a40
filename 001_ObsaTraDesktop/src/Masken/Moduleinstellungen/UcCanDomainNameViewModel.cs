/*
 * Edits one CAN domain name record in a form or a popup, keeping a working clone separate from the
 * stored record it is compared with. LoadData builds the clone: a new record with the next bus
 * domain in new-entry mode, or a clone of the stored product otherwise. DisplayData copies the
 * clone into the bound properties, and UpdateData writes them back. DataChanged and SaveData both
 * call UpdateData first, so the clone matches the screen before it is compared, validated or
 * stored.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public partial class UcCanDomainNameViewModel : MaskeViewModel
    {
        private readonly CanDomainNameCtl canDomainNameCtl;
        /// <summary>
        /// Working copy edited by the mask; null means nothing is loaded, and DisplayData,
        /// UpdateData and DataChanged then return early.
        /// </summary>
        private CanDomainName cloneCanDomainName;
        /// <summary>
        /// Stored record as loaded, used by DataChanged as the comparison base; LoadData sets it to
        /// null in new-entry mode.
        /// </summary>
        private CanDomainName SmartProductCompare;
        /// <summary>
        /// Snapshot of the clone taken at load time, the baseline the field trackers compare the
        /// clone against.
        /// </summary>
        private CanDomainName trackerStart;


        [ObservableProperty]
        private decimal? nmCanDomainNameId;

        [ObservableProperty]
        private string edtName;

        [ObservableProperty]
        private string edtDescription;

        [ObservableProperty]
        private bool tlpGlobalVisible = true;


        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;
        public override string PopupKopfText => Util.EnumTranslate(FormConnectorEnum.CAN_DOMAIN_NAME);
        public override (int Breite, int Hoehe) PopupGroesse => (471, 130);


        public string LblId => Ausgabetexte.Identifier;
        public string LblName => Ausgabetexte.Name;
        public string LblDescription => Ausgabetexte.Description;


        public UcCanDomainNameViewModel()
        {
            canDomainNameCtl = GetDataLoader().GetCanDomainNameCtl();

            // The lambdas read cloneCanDomainName and trackerStart only when they are evaluated,
            // so they use whatever LoadData last assigned.
            FeldVerfolgen("lblName", "edtName",
                () => cloneCanDomainName.Name != trackerStart.Name);
            FeldVerfolgen("lblDescription", "edtDescription",
                () => cloneCanDomainName.Description != trackerStart.Description);
        }


        public static UcCanDomainNameViewModel NeuPopup()
        {
            UcCanDomainNameViewModel ucCanDomainName = new()
            {
                PopupMode = true,
                PopupKnoten = new(FormConnectorEnum.CAN_DOMAIN_NAME, null)
            };
            ucCanDomainName.SetNewEditMode(true);
            return ucCanDomainName;
        }

        public override void SetNewEditMode(bool newEntryMode)
        {
            base.SetNewEditMode(newEntryMode);
            FussSetzen();
        }

        private void FussSetzen()
        {
            // First argument tells whether a record is loaded, second whether this is a new entry;
            // the delete button is hidden afterwards in every case.
            SetButtonFooter(cloneCanDomainName != null, NeuAnlageModus);
            LoeschenSichtbar = false;
        }



        // ========= Abstract - Functions ==========
        protected override Task AddNewEntryAsync()        // Neuanlage
        {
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
                cloneCanDomainName = new CanDomainName
                {
                    BusDomain = canDomainNameCtl.GetNextBusDomain()
                };
                SmartProductCompare = null;
            }
            else
            {
                // With no key selected the mask is hidden, the footer is disabled and null is
                // returned before trackerStart is reassigned, so it keeps its previous snapshot.
                if (FormConnector.DBKeyIsEmpty())
                {
                    cloneCanDomainName = null;
                    TlpGlobalVisible = false;

                    SetButtonFooter(false, false);
                    LoeschenSichtbar = false;

                    return null;
                }

                // The stored product stays the comparison base while edits go to the clone.
                SmartProductCompare = canDomainNameCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);
                cloneCanDomainName = CanDomainName.Clone(SmartProductCompare);
            }

            trackerStart = cloneCanDomainName == null ? null :
                CanDomainName.Clone(cloneCanDomainName);
            return cloneCanDomainName;
        }


        protected override void DisplayData()
        {
            if (cloneCanDomainName == null)
            {
                return;
            }

            TlpGlobalVisible = true;

            NmCanDomainNameId = cloneCanDomainName.BusDomain;
            EdtName = cloneCanDomainName.Name;
            EdtDescription = cloneCanDomainName.Description;

            // Validation messages in the header are built only for existing records shown in the
            // form, not for new entries or in popups.
            if (!NeuAnlageModus && !PopupMode)
            {
                TaltanorMessageContainer smc = new("Domain");
                FormConnector.Validate(cloneCanDomainName, smc);
                SetHeaderInfo(smc, cloneCanDomainName);
            }

            FussSetzen();
        }


        protected override void UpdateData()
        {
            if (cloneCanDomainName == null)
            {
                return;
            }
            // An empty numeric field keeps the current bus domain, so null with BusDomain 7 stays
            // 7; the decimal-to-int cast truncates, so 12.9 becomes 12.
            cloneCanDomainName.BusDomain = (int)(NmCanDomainNameId ?? cloneCanDomainName.BusDomain);
            cloneCanDomainName.Name = Text(EdtName, cloneCanDomainName.Name);
            cloneCanDomainName.Description = Text(EdtDescription, cloneCanDomainName.Description);
        }


        public override bool DataChanged()
        {
            // Reports no change when there is no connector, nothing is loaded, or an existing
            // record has no key.
            if (FormConnector == null || cloneCanDomainName == null ||
                (FormConnector.DBKey == null && !NeuAnlageModus))
            {
                return false;
            }

            UpdateData();
            return !cloneCanDomainName.Equals(SmartProductCompare);
        }


        protected override bool DataValid()
        {
            // An unloaded mask counts as valid, so saving is not blocked by it.
            return cloneCanDomainName == null || DataValid(cloneCanDomainName, false, false);
        }


        public override bool SaveData()
        {
            UpdateData();

            if (!DataValid())
            {
                return false;
            }

            bool editSaveHighlight = false;
            // editSaveHighlight is true only when the insert of a new entry or the update of an
            // existing one reports success.
            if (NeuAnlageModus)
            {
                editSaveHighlight = canDomainNameCtl.Insert(cloneCanDomainName);
            }
            else
            {
                if (canDomainNameCtl.Update(cloneCanDomainName, cloneCanDomainName.DBKey))
                {
                    editSaveHighlight = true;
                }
            }

            // The record is re-read by the clone's key whether or not the insert or update
            // reported success.
            CanDomainName newCanDomainName = canDomainNameCtl.GetReservoir().GetSmartProduct(cloneCanDomainName.DBKey, true);

            if (PopupMode)
            {
                // In popup mode the re-read record is handed back when the popup closes, and the
                // form connector is left untouched.
                PopupBeenden(newCanDomainName);
                return editSaveHighlight;
            }

            FormConnector.SetSmartProductPreset(newCanDomainName);
            if (NeuAnlageModus)
            {
                // The clone is cleared before leaving new-entry mode, so the FussSetzen call
                // inside SetNewEditMode sets the footer as if no record were loaded.
                cloneCanDomainName = null;
                SetNewEditMode(false);
                Menue?.NeueKachel(newCanDomainName);
            }
            else
            {
                FormConnector.Update(newCanDomainName);
                ResetData();
            }
            return editSaveHighlight;
        }
    }
}
