using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Core;
using ObsaTra.Model.Mails;
using ObsaTra.Model.Organisationen;
using ObsaTra.Model.Personen;
using ObsaTra.Model.Veranstaltungen;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcMailRecipientView : MaskeView
    {
        public UcMailRecipientView()
        {
            InitializeComponent();
        }
    }
}
