/*
 * Edits one lock group record in a form or popup by working on a copy of it. LoadData builds that
 * copy: in new-entry mode it is a fresh LockGroup with the next free id, and otherwise it is a
 * clone of the stored entry for the form key. LoadData also keeps a second clone as a baseline for
 * field tracking and keeps the stored entry for DataChanged. DisplayData copies the record into
 * the bound properties and UpdateData writes them back. SaveData validates, inserts or updates,
 * then passes the stored entry to the popup caller or the form. Deleting depends on
 * LoeschenSichtbar, which DisplayData clears for protected groups.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
	public partial class UcLockGroupViewModel : MaskeViewModel
	{
        /// <summary>
        /// Supplies the highest id, reservoir lookups, insert, update, delete and the
        /// delete-protection check.
        /// </summary>
        private readonly LockGroupCtl lockGroupCtl;
        /// <summary>
        /// Working copy being edited; null means nothing is shown, and most methods return early on
        /// null.
        /// </summary>
        private LockGroup cloneLockGroup;
        /// <summary>
        /// Stored reservoir entry for the form key, the reference that DataChanged compares
        /// against.
        /// </summary>
        private LockGroup SmartProductCompare;
        /// <summary>
        /// Snapshot of the working copy as loaded, used by the field-tracking lambdas registered in
        /// the constructor.
        /// </summary>
        private LockGroup trackerStart;


        /// <summary>
        /// Nullable decimal; UpdateData casts it to int and keeps the old id when it is null.
        /// </summary>
        [ObservableProperty]
        private decimal? _nmLockGroupId;

        /// <summary>
        /// True only in new-entry mode, so an existing record's id cannot be edited here.
        /// </summary>
        [ObservableProperty]
        private bool _nmLockGroupIdEnabled;

        [ObservableProperty]
        private string _edtName;

        [ObservableProperty]
        private string _edtDescription;


        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;
 		public override string PopupKopfText => FormConnectorEnum.LOCK_GROUP.EnumTranslate();
        public override (int Breite, int Hoehe) PopupGroesse => (467, 130);
 
        public string LblId => Ausgabetexte.Identifier;
        public string LblName => Ausgabetexte.Name;
        public string LblDescription => Ausgabetexte.Description;

        [ObservableProperty]
        private bool _tlpGlobalVisible = true;


        public UcLockGroupViewModel() : base()
        {
            lockGroupCtl = GetDataLoader()
                .GetLockGroupCtl();

            // Each lambda compares the current copy with the load-time snapshot when it is
            // evaluated.
            FeldVerfolgen("lblId", "nmLockGroupId", () => cloneLockGroup.LockGroupId != trackerStart.LockGroupId);
            FeldVerfolgen("lblName", "edtName", () => cloneLockGroup.Name != trackerStart.Name);
            FeldVerfolgen("lblDescription", "edtDescription", () => cloneLockGroup.Description != trackerStart.Description);
        }

        /// <summary>
        /// Builds a popup instance that starts directly in new-entry mode.
        /// </summary>
        public static UcLockGroupViewModel NeuPopup()
 		{
 			var ucLockGroupViewModel = new UcLockGroupViewModel() 
 			{
 				PopupMode = true,
 				PopupKnoten = new MenueKnoten(FormConnectorEnum.LOCK_GROUP, null)
 			};
 			ucLockGroupViewModel.SetNewEditMode(true);

 			return ucLockGroupViewModel;
 		}

        public override void SetNewEditMode(bool newEntryMode)
        {
            base.SetNewEditMode(newEntryMode);
            SetButtonFooter(cloneLockGroup != null, newEntryMode);
        }

        /// <summary>
        /// The mode is set before LoadData because LoadData branches on NeuAnlageModus.
        /// </summary>
        protected override Task AddNewEntryAsync()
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
                // If GetMaxLockGroup returns 7, the proposed id is 8, and the user can still
                // change it.
                this.cloneLockGroup = new LockGroup
                {
                    LockGroupId = lockGroupCtl.GetMaxLockGroup() + 1
                };
                NmLockGroupIdEnabled = true;
            }
            else
            {
                // With no key there is nothing to edit, so the panel and footer buttons are hidden
                // and null is returned.
                if (FormConnector.DBKeyIsEmpty())
                {
                    cloneLockGroup = null;

                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);

                    return null;
                }
                cloneLockGroup = LockGroup.Clone(lockGroupCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey));
                NmLockGroupIdEnabled = false;
            }
            SmartProductCompare = lockGroupCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey);
            // A separate clone, so edits to cloneLockGroup do not move the baseline.
            trackerStart = cloneLockGroup is null ? null : LockGroup.Clone(cloneLockGroup);

            return cloneLockGroup;
 		}

        protected override void DisplayData()
 		{
            if (cloneLockGroup == null)
            {
                return;
            }

            TlpGlobalVisible = true;
            NmLockGroupId = cloneLockGroup.LockGroupId;
            EdtName = cloneLockGroup.Name;
            EdtDescription = cloneLockGroup.Description;

            // The validation header is only built for existing records shown outside a popup.
            if (!NeuAnlageModus &&
                !PopupMode)
            {
                TaltanorMessageContainer messageContainer = new TaltanorMessageContainer("LockGroup");
                FormConnector.Validate(cloneLockGroup, messageContainer);
                SetHeaderInfo(messageContainer, cloneLockGroup);
            }

            SetButtonFooter(cloneLockGroup != null, NeuAnlageModus);
            // The &= can only hide the delete button, never show it.
            LoeschenSichtbar &= !lockGroupCtl.IsProtectedFromDelete(cloneLockGroup);
 		}

        protected override void UpdateData()
 		{
            if (cloneLockGroup == null)
            {
                return;
            }

            // For example, 12.0 becomes 12; a null field keeps the current id.
            cloneLockGroup.LockGroupId = (int)(NmLockGroupId ?? cloneLockGroup.LockGroupId);
            cloneLockGroup.Name = Text(EdtName, cloneLockGroup.Name);
            cloneLockGroup.Description = Text(EdtDescription, cloneLockGroup.Description);
 		}

        public override bool DataChanged()
        {
            // With no form, no record, or no key outside new-entry mode, no change is reported and
            // UpdateData is skipped.
            if (FormConnector == null ||
                cloneLockGroup == null ||
               (FormConnector.DBKey == null && !NeuAnlageModus))
            {
                return false;
            }

            // Pending field edits are copied first so the comparison sees them.
            UpdateData();
            return !cloneLockGroup.Equals(SmartProductCompare);
        }

        /// <summary>
        /// Holds the duplicate-id message from DataValid until NachSpeichernAsync shows and clears
        /// it.
        /// </summary>
        string kennungVergeben;

        protected override bool DataValid()
        {
            kennungVergeben = null;

            if(cloneLockGroup == null)
            {
                return true;
            }

            if (NeuAnlageModus)
            {
                // In new-entry mode, an entry already stored under the copy's key means the id is
                // taken; the message is filled with the id and the type name.
                if (lockGroupCtl.GetReservoir().GetSmartProduct(cloneLockGroup.DBKey) != null)
                {
                    kennungVergeben = Ausgabetexte.ValueAlredyExistsFor
                                    .Replace("{0}", cloneLockGroup.LockGroupId.ToString())
                                    .Replace("{1}", Ausgabetexte.LockGroup);
                    return false;
                }
            }

            return DataValid(cloneLockGroup);
        }

        protected override async Task NachSpeichernAsync()
        {
            if(kennungVergeben != null)
            {
                await FormUtils.ShowErrorAsync(kennungVergeben);
                kennungVergeben = null;
            }
        }

        /// <summary>
        /// The fields are written back before validation, so validation checks what the user
        /// entered.
        /// </summary>
        public override bool SaveData()
 		{
            UpdateData();

            if (!DataValid())
            {
                return false; // Speichern wurde nicht durchgeführt
            }

            bool datenGespeichert = false;
            if (NeuAnlageModus)
            {
                datenGespeichert = lockGroupCtl.Insert(cloneLockGroup);
            }
            else
            {
                if (lockGroupCtl.Update(cloneLockGroup, cloneLockGroup.DBKey))
                {
                    datenGespeichert = true;
                }
            }

            // Read after the insert or update, so the stored version is passed on whether or not
            // the save succeeded.
            var reservoirSmartProduct = lockGroupCtl.GetReservoir().GetSmartProduct(cloneLockGroup.DBKey);

            if (PopupMode)
            {
                // A popup returns the stored entry to its caller and skips the form updates below.
                PopupBeenden(reservoirSmartProduct);
                return datenGespeichert; // Speichern wurde durchgeführt
            }

            FormConnector.SetSmartProductPreset(reservoirSmartProduct);
            if (NeuAnlageModus)
            {
                // After a new record is saved, the copy is dropped, new-entry mode ends and a tile
                // is opened for the stored entry.
                cloneLockGroup = null;
                SetNewEditMode(false);
                Menue?.NeueKachel(reservoirSmartProduct);
                return datenGespeichert; // Speichern wurde durchgeführt
            }

            // An existing record updates the form and then reloads through ResetData.
            FormConnector.Update(reservoirSmartProduct);

            ResetData();
            return datenGespeichert; // Speichern wurde durchgeführt
 		}

        protected override async Task DeleteDataAsync()
 		{
            // Deletion needs a known form type, a loaded record and a visible delete button.
            if (FormConnector == null ||
               FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN ||
               cloneLockGroup == null || !LoeschenSichtbar)
            {
                return;
            }

            bool loeschen = await FormUtils.AskDeleteAsync(Ausgabetexte.LockGroup, lockGroupCtl, cloneLockGroup);
            if (loeschen)
            {
                if (lockGroupCtl.Delete(cloneLockGroup))
                {
                    cloneLockGroup = null;

                    // If there is no menu or the tile cannot be removed, the panel and footer are
                    // hidden instead.
                    if (Menue == null ||
                       !Menue.EntferneKachel(FormConnector))
                    {
                        TlpGlobalVisible = false;
                        SetButtonFooter(false, false);
                    }

                    DatenGespeichertMelden();
                }

            }
        }
	}
}
