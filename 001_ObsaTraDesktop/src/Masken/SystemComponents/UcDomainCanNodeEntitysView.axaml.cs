/*
 * Code-behind for an Avalonia view that forwards tap and double-tap gestures on tiles to its view
 * model, passing the tile bound as the tapped control's DataContext.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcDomainCanNodeEntitysView : MaskeView
    {
        //==============================================================================
        public UcDomainCanNodeEntitysView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null if DataContext is unset or of another type, so both handlers then do nothing.
        /// </summary>
        private UcDomainCanNodeEntitysViewModel? Vm => DataContext as UcDomainCanNodeEntitysViewModel;

        //==============================================================================
        private void Kachel_Tapped(object? sender, TappedEventArgs e)
        {
            // A sender whose DataContext is not a DomaenenKachel passes null.
            Vm?.KachelKlick((sender as Control)?.DataContext as DomaenenKachel);
        }

        //==============================================================================
        private void Kachel_DoubleTapped(object? sender, TappedEventArgs e)
        {
            Vm?.KachelDoppelklick((sender as Control)?.DataContext as DomaenenKachel);
        }
    }
}
