/*
 * Declares a user-settings view that derives from MaskeView and builds its visual content by
 * loading its Avalonia XAML markup when constructed.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Timers;
using System.Xml.Serialization;
using Avalonia.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObsaTra.Desktop;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.ViewModels;
using static System.Collections.Specialized.BitVector32;
using static System.Net.WebRequestMethods;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcUserSettingsView : MaskeView
{
    public UcUserSettingsView()
    {
        // Loads the markup paired with this type into this instance; without this call, none of
        // the controls declared in the markup would be created.
        AvaloniaXamlLoader.Load(this);
    }
}
