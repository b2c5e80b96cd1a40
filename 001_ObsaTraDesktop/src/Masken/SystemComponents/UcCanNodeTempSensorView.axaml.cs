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
using ObsaTra.Desktop.Masken.CloudSynchronisation;
using ObsaTra.Desktop.Masken.NotDocked;
using ObsaTra.Desktop.Masken.NotDocked.CanNodeView;
using ObsaTra.Desktop.Masken.SmartRemoteController;
using ObsaTra.Desktop.Masken.SmartRemoteController.Enums;
using ObsaTra.Desktop.Masken.SystemComponents.SmartPannel;
using ObsaTra.Desktop.Masken.WindowSchrank.Einstellungen;
using ObsaTra.Desktop.Masken.WindowSchrank.Enums;
using ObsaTra.Desktop.Masken.WindowSchrank.Overlays;
using ObsaTra.Desktop.Model.GlobalModel.Enums;
using ObsaTra.Desktop.Model.GlobalModel.Hardware;
using ObsaTra.Desktop.Model.GlobalModel.Hardware.ANode.SensorFelder;
using ObsaTra.Desktop.Model.GlobalModel.Hardware.Enumerationen;
using ObsaTra.Desktop.Model.GlobalModel.Hardware.GlobalC;
using ObsaTra.Desktop.Model.GlobalModel.Hardware.ProtokollStandardschnipsel;
using ObsaTra.Desktop.Model.GlobalModel.Hardware.SenderEmpfaenger;
using ObsaTra.Desktop.Model.GlobalModel.Hardware.SPI;
using ObsaTra.Desktop.Model.GlobalModel.Hardware.Тemperatur;
using ObsaTra.Model.Einstellungen;
using System.Net.Http;
using System.Security.Principal;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcCanNodeTempSensorView : MaskeView
    {
        public UcCanNodeTempSensorView()
        {
            AvaloniaXamlLoader.Load(this);
        }

    }
}
