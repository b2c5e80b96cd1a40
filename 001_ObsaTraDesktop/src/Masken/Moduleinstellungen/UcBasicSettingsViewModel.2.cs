/*
 * View model for an apply-to-modules button, with two reactive properties: whether the button is
 * enabled, which starts as true, and its caption, read from master data under the txtApplyToModuls
 * key.
 */
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public partial class UcBasicSettingsViewModel : ViewModelBase
    {
        public UcBasicSettingsViewModel()
        {
            
        }

        #region Properties

        [Reactive]
        public bool BtnApplyToModulsEnabled { get; set; } = true;

        [Reactive]
        public string TextApplyToModuls { get; set; } = TaltanorMasterData.GetText("txtApplyToModuls");
        #endregion Properties
    }
}
