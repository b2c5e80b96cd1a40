/*
 * Passes a clicked button's string Tag to the view model's NeuAsync so the view model handles the
 * click.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;

namespace ObsaTra.Desktop.Masken.SystemComponents {
    public partial class UcSideUpStationView : MaskeView {
        private async void NeuAsync(object sender, RoutedEventArgs e) {
            // The click is ignored unless the data context, sender and Tag all match these types.
            if (DataContext is UcSideUpStationViewModel vm &&
                sender is Button btn &&
                btn.Tag is string tag) {
                await vm.NeuAsync(tag);
            }
        }
    }
}
