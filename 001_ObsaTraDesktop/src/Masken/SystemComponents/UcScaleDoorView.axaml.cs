/*
 * Forwards button clicks from this view to its view model's commands. Each handler reads the data
 * context as the view model and does nothing when it is missing or of another type; async handlers
 * await the view model's task.
 */
using System;
using Avalonia.Input;
using Avalonia.Interactivity;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.SystemComponents;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcScaleDoorView : MaskeView
    {
        public UcScaleDoorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Re-evaluated on every access, so a changed data context is picked up.
        /// </summary>
        private UcScaleDoorViewModel? Vm => DataContext as UcScaleDoorViewModel;

        private async void Plus_Click(object? sender, RoutedEventArgs e)
        {
            if (Vm != null && sender is Avalonia.Controls.Button btn)
            {
                // A Tag of "Sensor" creates a sensor; any other Tag, or none, adds a
                // Kellnerschloss.
                if (btn.Tag as string == "Sensor")
                    await Vm.CmdNewScaleDoorSensorAsync();
                else
                    await Vm.CmdAddKellnerschlossAsync();
            }
        }

        private async void CmdNewVentil_Click(object? sender, RoutedEventArgs e)
        {
            if (Vm != null)
                await Vm.CmdNewVentilAsync();
        }

        private async void BenutzerHinzu_Click(object? sender, RoutedEventArgs e)
        {
            if (Vm != null)
                await Vm.BenutzerHinzufuegenAsync();
        }

        private void BenutzerWeg_Click(object? sender, RoutedEventArgs e)
        {
            // Synchronous call, skipped when no view model is set.
            Vm?.BenutzerEntfernen();
        }
    }
}
