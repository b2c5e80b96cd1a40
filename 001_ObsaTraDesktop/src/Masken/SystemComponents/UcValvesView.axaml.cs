/*
 * Code-behind for a valves view that loads its XAML layout and forwards the add and edit button
 * clicks to async view-model methods.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using ObsaTra.Desktop.Masken.SystemComponents;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcValvesView : MaskeView
    {
        public UcValvesView()
        {
            AvaloniaXamlLoader.Load(this);
        }
        /// <summary>
        /// Read again on each access, so it follows DataContext changes; null when DataContext is
        /// unset or another type.
        /// </summary>
        private UcValvesViewModel? Vm => DataContext as UcValvesViewModel;
        #region Events
        private async void BtnAddSwitching_Click(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored while no matching view model is bound.
            if (Vm is not null)
                await Vm.BtnAddSwitchingAsync();
        }
        private async void BtnEditSwitching_Click(object? sender, RoutedEventArgs e)
        {
            if (Vm is not null)
                await Vm.BtnEditSwitchingAsync();
        }
        #endregion Zugeordnete Events
    }
}
