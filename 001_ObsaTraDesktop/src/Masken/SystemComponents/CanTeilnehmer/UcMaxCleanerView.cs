/*
 * An Avalonia control built on MaskeView whose constructor only loads its XAML layout.
 */
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer
{
    public partial class UcMaxCleanerView : MaskeView
    {
        public UcMaxCleanerView()
        {
            // Builds the child controls from the markup, so named controls exist only after this
            // call.
            InitializeComponent();
        }
    }
}
