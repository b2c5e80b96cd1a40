/*
 * Avalonia view that builds its control tree from its companion XAML when constructed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public partial class UcWaiterLockButtonView : MaskeView
    {
        public UcWaiterLockButtonView()
        {
            // Without this call the view would stay empty.
            AvaloniaXamlLoader.Load(this);
        }
    }
}
