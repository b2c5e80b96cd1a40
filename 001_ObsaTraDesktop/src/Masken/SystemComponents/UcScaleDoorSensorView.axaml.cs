/*
 * Avalonia code-behind for a view that loads its markup and passes a button click to the view
 * model's async command, but only when the DataContext is the matching view model type.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcScaleDoorSensorView : MaskeView
        {
                public UcScaleDoorSensorView()
                                                {
                                                                // Builds the control tree from the paired XAML
                                                                // markup, so it must run before the view is shown.
                                                                AvaloniaXamlLoader.Load(this);
                                                }

                /// <summary>
                /// Event handlers must return void, so the awaited work finishes after the handler
                /// has already returned to the event source.
                /// </summary>
                private async void CmdNewCanTeilnehmer_Click(object sender, RoutedEventArgs e)
                                                {
                                                                // When DataContext is null or of another type, the
                                                                // click does nothing.
                                                                if (this.DataContext is UcScaleDoorSensorViewModel vm)
                                                                                                {
                                                                                                                await vm.CmdNewCanTeilnehmerAsync();
                                                                                                }
                                                }
        }
