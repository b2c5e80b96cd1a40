/*
 * Holds the reactive state of a bon-print settings panel. It has checkbox values for printing on,
 * cut, prolonged and duplicate, and flags named for sub-option activity and visibility. It also
 * has captions and the apply-to-modules button state. Most captions are looked up by their own
 * property name, while the apply caption uses a fixed master-data key.
 */
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public partial class UcBonPrintViewModel
    {
        public UcBonPrintViewModel()
        {
            
        }

        #region Properties

        [Reactive]
        public bool ChkbxBonPrintEnabled { get; set; }

        /// <summary>
        /// Localize receives the property name as its key, for example "TextBonPrintOn", so
        /// renaming the property changes which text is looked up.
        /// </summary>
        [Reactive]
        public string TextBonPrintOn { get; set; } = Localize(nameof(TextBonPrintOn));

        [Reactive]
        public bool ChkbxBonPrintCut {  get; set; }

        [Reactive]
        public bool UnterOptionenAktiv { get; set; }

        [Reactive]
        public string TextBonPrintCut { get; set; } = Localize(nameof(TextBonPrintCut));

        [Reactive]
        public bool ChkbxBonPrintProlonged { get; set; }

        [Reactive]
        public bool ProlongedUndDuplicateSichtbar { get; set; }

        [Reactive]
        public string TextBonPrintProlonged { get; set; } = Localize(nameof(TextBonPrintProlonged));

        [Reactive]
        public bool ChkbxBonPrintDuplicate { get; set; }

        [Reactive]
        public string TextBonPrintDuplicate { get; set; } = Localize(nameof(TextBonPrintDuplicate));

        [Reactive]
        public bool BtnApplyToModulsEnabled { get; set; } = true;

        [Reactive]
        public string TextApplyToModuls { get; set; } = TaltanorMasterData.GetText("txtApplyToModuls");
        #endregion Properties
    }
}
