/*
 * Backs a dialog whose title and header text are looked up in frmMarken by key on each read. It
 * also holds a working-mode text, settable only inside the class, and an observable checkbox state
 * ChkbxWorkingMode for binding.
 */
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObsaTra.Desktop.Als2000;
using ObsaTra.Desktop.Als2000.TseScheinDruck;
using ObsaTra.Desktop.AlsService;
using ObsaTra.Desktop.Masken.TicketKunden;
using System.Xml.Serialization;
using static ObsaTra.Desktop.Masken.Moduleinstellungen.UcDuplicateModulinstallation;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen;

public partial class FrmDuplicateViewModel : BaseInterfaceMask
{
    public string Titel => frmMarken["controlname.label.header.newname"];
    public string LblHeaderText => frmMarken["controlname.label.header.text"];
    
    public string TxtWorkingMode { get; private set; }
    
    [ObservableProperty]
    private bool _ChkbxWorkingMode;
}
