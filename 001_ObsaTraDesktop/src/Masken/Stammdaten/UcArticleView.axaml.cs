/*
 * Code-behind for an Avalonia article view that forwards clicks to async methods of the view model
 * in DataContext, doing nothing when DataContext holds another type. Key buttons pass their own
 * DataContext as the key, and size radio buttons turn their Tag into an image size.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcArticleView : MaskeView
    {
        public UcArticleView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Re-read on every access, so a later DataContext change is picked up.
        /// </summary>
        private UcArticleViewModel? Vm => DataContext as UcArticleViewModel;

        private async void Warengruppe_Click(object sender, RoutedEventArgs e)
        {
            if (Vm is not null)
                await Vm.AddProductGroupAsync();
        }

        private async void Getraenkegruppe_Click(object sender, RoutedEventArgs e)
        {
            if (Vm is not null)
                await Vm.AddBeverageGroupAsync();
        }

        private async void BildLaden_Click(object sender, RoutedEventArgs e)
        {
            if (Vm is not null)
                await Vm.BtnLoadNewImageAsync();
        }

        private async void Taste_Click(object sender, RoutedEventArgs e)
        {
            if (Vm is not null)
            {
                var btn = sender as Control;
                // The key is null when the sender's DataContext is not a GridKey, and it is passed
                // on unchecked.
                var key = btn?.DataContext as Model.Data.GridKey;
                await Vm.TasteBearbeitenAsync(key);
            }
        }

        private void Groesse_Changed(object sender, RoutedEventArgs e)
        {
            // Only the radio button that just became checked applies, so unchecking events are
            // ignored; for example, Tag "2" sets BildGroesse to 2, while a non-numeric Tag changes
            // nothing.
            if (sender is RadioButton rb && rb.IsChecked == true && rb.Tag is string tagStr)
            {
                if (int.TryParse(tagStr, out int size))
                {
                    if (Vm is not null)
                        Vm.BildGroesse = size;
                }
            }
        }
    }
}
