/*
 * Code-behind for an Avalonia view that passes button clicks to its view model, which it reads
 * from the DataContext as UcTapPoolViewModel; each handler awaits the matching async command only
 * when that view model is present.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcTapPoolView : MaskeView
    {
        public UcTapPoolView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is evaluated on every access, so it follows DataContext changes; it is null when
        /// the DataContext is unset or of another type, and clicks then do nothing.
        /// </summary>
        private UcTapPoolViewModel? Vm => DataContext as UcTapPoolViewModel;

        /// <summary>
        /// The async void signature is what the event handler needs; an exception from the awaited
        /// call has no caller to receive it.
        /// </summary>
        private async void NeueArtikelId_Click(object sender, RoutedEventArgs e)
        {
            if (Vm is not null)
                await Vm.BtnNewDrinkarticleIdAsync();
        }

        private async void Getraenkegruppe_Click(object sender, RoutedEventArgs e)
        {
            if (Vm is not null)
                await Vm.CmdEdtBeverageGroupAsync();
        }

        private async void Kellnerschloss_Click(object sender, RoutedEventArgs e)
        {
            if (Vm is not null)
                await Vm.CmdAddKellnerschlossAsync();
        }

        private async void Bild_Click(object sender, RoutedEventArgs e)
        {
            if (Vm is not null)
                await Vm.BtnSetImageAsync();
        }

        private void Zoom_Click(object sender, RoutedEventArgs e)
        {
            // For example, a Tag of "2" gives level 2, while a non-numeric or missing Tag, or a
            // sender that is not a Button, skips the call.
            if (sender is Button btn && btn.Tag is string tagStr && int.TryParse(tagStr, out int level))
                Vm?.ZoomUmschalten(level);
        }
    }
}
