/*
 * Avalonia code-behind for the system-admin PIN mask: the constructor loads this control's XAML
 * markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.DateiMenue
{
    /// <summary>
    /// PIN eingeben für Systemadmin
    /// </summary>
    public partial class UcPinSystemadminView : MaskeView
    {
        public UcPinSystemadminView()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
