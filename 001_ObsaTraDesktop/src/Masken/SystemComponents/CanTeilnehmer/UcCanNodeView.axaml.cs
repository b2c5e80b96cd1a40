/*
 * Avalonia view for a CAN node mask. It loads its XAML and, whenever the DataContext becomes a
 * UcCanNodeViewModel, gives that view model a callback that opens the circuit-board drop-down.
 * Button clicks are forwarded to view-model methods through Vm, and do nothing when no such view
 * model is set.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using ObsaTra.Desktop.Masken;

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer
{
    public partial class UcCanNodeView : MaskeView
    {
        public UcCanNodeView()
        {
            AvaloniaXamlLoader.Load(this);

            // Runs only from the DataContextChanged handler below. Each run overwrites
            // AufklappenCircuitBoard on the new view model, and any earlier view model keeps its
            // old callback.
            void ConnectViewModel()
            {
                if (this.DataContext is UcCanNodeViewModel vm)
                {
                    vm.AufklappenCircuitBoard = () =>
                    {
                        // Post queues the work on the UI thread, so the view model may call the
                        // callback from any thread. The drop-down then opens later, not before the
                        // callback returns.
                        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                        {
                            var drp = this.FindControl<ComboBox>("drpCircuitBoard");
                            // FindControl yields null when no control with this name is in the
                            // loaded XAML, and then the call does nothing.
                            if (drp != null)
                                drp.IsDropDownOpen = true;
                        });
                    };
                }
            }

            // Falls die Zuweisung später passiert
            this.DataContextChanged += (_, __) => ConnectViewModel();
        }

        /// <summary>
        /// Evaluated on each access, so it always reflects the current DataContext.
        /// </summary>
        private UcCanNodeViewModel? Vm => this.DataContext as UcCanNodeViewModel;

        private void BtnEditCircuitBoard_Click(object sender, RoutedEventArgs e)
        {
            // Die Arbeit übernimmt das Model – die View bleibt schlank
            Vm?.BtnEditCircuitBoard();
        }

        /// <summary>
        /// These handlers are async void, so their caller cannot await them or see when the
        /// view-model work finishes.
        /// </summary>
        private async void CmdAddKellnerschloss_Click(object? sender, RoutedEventArgs e)
        {
            if (Vm != null)
                await Vm.CmdAddKellnerschlossAsync();
        }

        private async void CmdNewTapPool_Click(object sender, RoutedEventArgs e)
        {
            if (Vm != null)
                await Vm.CmdNewTapPoolAsync();
        }

        private async void BtnAdditionalParams_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (Vm != null)
                await Vm.BtnAdditionalParamsAsync();
        }

        private async void BtnEdtMaxCleaner_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (Vm != null)
                await Vm.BtnEdtMaxCleanerAsync();
        }

        private async void BtnPressureThreshold_Click(object? sender, RoutedEventArgs e)
        {
            if (Vm != null)
                await Vm.BtnPressureThresholdAsync();
        }

        private async void BtnEdtKegSwitch_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (Vm != null)
                await Vm.BtnEdtKegSwitchAsync();
        }

        private async void BtnEdtUmschaltdruck_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (Vm != null)
                await Vm.BtnEdtUmschaltdruckAsync();
        }

        private async void BtnModulNr_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (Vm != null)
                await Vm.BtnModulNrAsync();
        }
    }
}
