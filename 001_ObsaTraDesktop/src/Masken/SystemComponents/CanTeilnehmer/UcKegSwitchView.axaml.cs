using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.Controls;
using ObsaTra.Desktop.Masken.Source.MessageBox;
using ObsaTra.Desktop.OrderDesk;
using ObsaTra.Desktop.OrderDesk.Feeding;
using ObsaTra.Model.Feeding;
using ObsaTra.Desktop.Cans.Routines;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer
{
    public partial class UcKegSwitchView : MaskeView
    {
        public UcKegSwitchView()
        {
            InitializeComponent();
        }
    }
}
