/*
 * Avalonia view for billing settings whose delete handler removes a shift time from the view
 * model's list by its position.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using ObsaTra.Model;
using System;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcBillingSettingsView : MaskeView
    {
        public UcBillingSettingsView()
        {
            PopulateLayout(null, this);
        }

        private async void Loeschen_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is UcBillingSettingsViewModel vm)
            {
                // The clicked control's DataContext is the row's SchichtZeit; any other sender or
                // data context is ignored.
                if ((sender as Control)?.DataContext is SchichtZeit schichtzeit)
                {
                    // The row item is turned into its index in ShiftDayTimes before the delete
                    // call.
                    await vm.SchichtzeitLoeschenAsync(vm.ShiftDayTimes.IndexOf(schichtzeit));
                }
            }
        }
    }
}
