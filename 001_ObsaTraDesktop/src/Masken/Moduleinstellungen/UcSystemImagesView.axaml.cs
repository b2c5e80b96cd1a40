/*
 * Code-behind for a view that loads its XAML layout and forwards presses on preview controls to
 * the view model, passing the image slot stored in the pressed control's Tag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.Menue;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen {
    /// <summary>Oberfläche für die Systembild-Verwaltung</summary>
    public partial class UcSystemImagesView : MaskeView {

        public UcSystemImagesView() {
            // Loads the matching XAML markup into this instance so the controls it declares exist.
            AvaloniaXamlLoader.Load(this);
        }

        private void Vorschau_PointerPressed(object sender, PointerPressedEventArgs e) {
            // The press is silently ignored unless the sender is a control tagged with a BildSlot
            // and the DataContext is the expected view model.
            if (sender is Control kontrolle
            && kontrolle.Tag is BildSlot slot
            && DataContext is UcSystemImagesViewModel viewModel) {
                viewModel.BildSetzenCommand.Execute(slot);
            }
        }

    }

}
