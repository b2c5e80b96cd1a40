/*
 * Avalonia control deriving from MaskeView whose whole layout comes from its companion XAML
 * markup; the code-behind adds no behaviour.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Newtonsoft.Json;
using System.Net.Http;
using System.Security.Principal;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcCanNodeTempSensorView : MaskeView
    {
        public UcCanNodeTempSensorView()
        {
            // Builds the visual content from the matching markup; without this call the control
            // would render empty.
            AvaloniaXamlLoader.Load(this);
        }

    }
}
