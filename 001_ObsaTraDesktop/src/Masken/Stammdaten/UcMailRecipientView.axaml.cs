/*
 * Avalonia view deriving from MaskeView whose constructor only builds its markup-defined controls
 * through InitializeComponent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Core;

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
