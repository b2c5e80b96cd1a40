/*
 * View model for a receipt-printing settings mask that edits a clone of the stored module for the
 * form's DBKey through four bound checkboxes. LoadData creates the clone from Original(), and
 * DisplayData copies its bon-print flags into the checkboxes. UpdateData writes the checkboxes
 * back into the clone, and both DataChanged and SaveData call it first, so comparison and saving
 * see the current UI state. After saving, when more than one module exists, the user is asked
 * whether to copy the settings to other modules.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public partial class UcBonPrintViewModel : MaskeViewModel
    {
        //==================== Felder ====================
        private readonly ModuleCtl moduleCtl;
        /// <summary>
        /// Working copy edited by the mask. It stays null until LoadData runs, and DisplayData,
        /// DataChanged and SaveData dereference it with !.
        /// </summary>
        private Module? cloneModule;
        //==================== Properties ====================
        // CheckBox
        [ObservableProperty]
        private bool _chkbxBonPrintEnabled;
        [ObservableProperty]
        private bool _chkbxBonPrintCut;
        [ObservableProperty]
        private bool _chkbxBonPrintProlonged;
        [ObservableProperty]
        private bool _chkbxBonPrintDuplicate;

        /// <summary>
        /// Stays false until a clone is loaded, because the null-conditional chain falls back to
        /// false.
        /// </summary>
        public bool ProlongedUndDuplicateSichtbar => cloneModule?.ModuleBonPrint.SupportsProlongedAndDuplicate ?? false;

        /// <summary>
        /// The sub-options follow the enabled checkbox, and its change notification is raised in
        /// OnChkbxBonPrintEnabledChanged.
        /// </summary>
        public bool UnterOptionenAktiv => ChkbxBonPrintEnabled;

        // Ausgabetexte
        public string TextBonPrintOn => Ausgabetexte.BonPrint_On;
        public string TextBonPrintCut => Ausgabetexte.BonPrint_Cut;
        public string TextBonPrintProlonged => Ausgabetexte.BonPrint_Prolonged;
        public string TextBonPrintDuplicate => Ausgabetexte.BonPrint_Duplicate;
        public string TextApplyToModuls => Ausgabetexte.ApplyToModuls;

        // Button
        [ObservableProperty]
        private bool _btnApplyToModulsEnabled = true;

        //==================== Konstruktor ====================
        public UcBonPrintViewModel()
        {
            moduleCtl = GetDataLoader().GetModuleCtl();

            // A label counts as changed when its checkbox differs from the stored value. If
            // Original() returns null, comparing a bool with null gives true, so the label is
            // marked.
            FeldVerfolgen("lblBonPrintEnabled", () => ChkbxBonPrintEnabled != Original()?.ModuleBonPrint.Enabled);
            FeldVerfolgen("lblBonPrintCut", () => ChkbxBonPrintCut != Original()?.ModuleBonPrint.Cut);
            FeldVerfolgen("lblBonPrintProlonged", () => ChkbxBonPrintProlonged != Original()?.ModuleBonPrint.Prolonged);
            FeldVerfolgen("lblBonPrintDuplicate", () => ChkbxBonPrintDuplicate != Original()?.ModuleBonPrint.Duplicate);
        }

        //==================== Methoden ====================
        private Module? Original() => moduleCtl.GetReservoir().GetSmartProduct(FormConnector!.DBKey, true);

        public override bool SaveData()
        {
            UpdateData();
            // The clone is persisted under its own DBKey. ResetData runs only on success; on
            // failure the edits stay and false is returned.
            if (moduleCtl.Update(cloneModule!, cloneModule!.DBKey))
            {
                ResetData();
                return true;
            }
            else return false;
        }
        protected override async Task NachSpeichernAsync()
        {
            // With a single module there is nothing else to apply the settings to, so no question
            // is asked.
            if (DataLoaderFactory.Instance.GetModuls().Count > 1)
            {
                DialogErgebnis? ergebnis = await Dialog.ZeigeAsync(Ausgabetexte.AskApplyToOtherModuls, Ausgabetexte.Question, DialogKnoepfe.JaNein);
                if (ergebnis == DialogErgebnis.Ja)
                    await BtnApplyToModulsAsync();
            }
        }
        public override bool DataChanged()
        {
            UpdateData();
            // The clone is compared with a fresh read of the stored module. While changes are
            // unsaved the apply button is disabled, so only saved settings can be copied to other
            // modules.
            bool changed = !cloneModule!.Equals(Original());
            BtnApplyToModulsEnabled = !changed;
            return changed;
        }
        protected override SmartProduct? LoadData()
        {
            cloneModule = Module.Clone(Original());
            // Visibility depends on the newly cloned module, so bindings are refreshed after
            // replacing it.
            OnPropertyChanged(nameof(ProlongedUndDuplicateSichtbar));
            return cloneModule;
        }
        protected override void DisplayData()
        {
            ChkbxBonPrintEnabled = cloneModule!.ModuleBonPrint.Enabled;
            ChkbxBonPrintCut = cloneModule!.ModuleBonPrint.Cut;
            ChkbxBonPrintProlonged = cloneModule!.ModuleBonPrint.Prolonged;
            ChkbxBonPrintDuplicate = cloneModule!.ModuleBonPrint.Duplicate;
        }
        protected override void UpdateData()
        {
            if (cloneModule == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "Update auf cloneModule == null wurde versucht.");
                return;
            }
            cloneModule.ModuleBonPrint.Enabled = ChkbxBonPrintEnabled;
            cloneModule.ModuleBonPrint.Cut = ChkbxBonPrintCut;
            cloneModule.ModuleBonPrint.Duplicate = ChkbxBonPrintDuplicate;
            cloneModule.ModuleBonPrint.Prolonged = ChkbxBonPrintProlonged;
            // The combined flags field is rebuilt only after all four booleans are set, so it
            // matches the checkboxes.
            cloneModule._ModuleBonPrintFlags = cloneModule.ModuleBonPrint.GetBonPrintFlags();
        }
        //==================== Button-Methoden ====================
        public Task BtnApplyToModulsAsync() => FrmDuplicate.ZeigeAsync(FormConnector?.FormConnectorEnum);

        //==================== OnChanged ====================
        partial void OnChkbxBonPrintEnabledChanged(bool value)
        {
            // Lets bindings on UnterOptionenAktiv update whenever the enabled checkbox changes.
            OnPropertyChanged(nameof(UnterOptionenAktiv));
        }
    }
}
