/*
 * Code-behind for a scales view that turns button clicks into view-model changes. A key button
 * looks up its label through GlobalMemory, opens a key selection dialog and stores the chosen id
 * on the view model. A delete button passes its row's article to the view model for removal.
 */
using System;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Interactivity;
using ObsaTra.Desktop.Core;
using ObsaTra.Desktop.Data;
using ObsaTra.Desktop.Dialog;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcScalesView : MaskeView
    {
        public UcScalesView()
        {
            InitializeComponent();
        }

        private async void Knopf_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is UcScalesViewModel vm && sender is Button)
            {
                (byte IndexSubkeyUnit, byte IndexKeyUnit, long? ButtonAssignmentId) = GlobalMemory.SqlQueryKeyUnits.SchankanlageseinstellungenKlemmplanbezeichnung_Vorhanden((sender as Button)!.Content as string)
                    ?? (0, 0, null);

                // A null id can come from the lookup itself or from the (0, 0, null) fallback when
                // the lookup returns null, and then only a warning is shown.
                if (ButtonAssignmentId is not null)
                {
                    // For example, key unit 2 and subkey unit 5 give the title argument "SCALE
                    // 2-5".
                    KeySelectionDialog dlg = new(GlobalMemory.UserData.Id)
                    {
                        Title = Lang.Translate("TableNames.KeySelection", $"SCALE {IndexKeyUnit}-{IndexSubkeyUnit}")
                    };
                    await dlg.ShowDialog(WindowBehavior.WindowWrapper);
                    // A null result leaves the current ButtonAssignmentId unchanged.
                    if (dlg.DialogResult is not null)
                        vm.ButtonAssignmentId = dlg.DialogResult.Value;
                }
                else
                    GlobalMemory.ShowWarning(Lang.Translate("Tab.Scales", "NoKeyAvailable"));
            }
        }

        private void ArtikelLoeschen_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the clicked button's own DataContext is a row article.
            if (DataContext is UcScalesViewModel ucSteuerungViewModel
                && sender is Button button
                && button.DataContext is GridAdditionalValidArticle gridAdditionalValidArticle)
            {
                ucSteuerungViewModel.DeleteAdditionalArticle(gridAdditionalValidArticle);
            }
        }
    }
}
