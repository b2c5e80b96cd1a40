using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ObsaTra.Desktop.Masken.Misc;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public partial class UcWaiterLockButtonView : MaskeView
    {
        public UcWaiterLockButtonView()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
