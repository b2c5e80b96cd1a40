/*
 * Opens an editing window for a list of keys and a key filter, and reports whether the edit was
 * saved. BearbeitenAsync builds the window and its view model, shows it over the active window or
 * on its own, waits until it closes, then returns the result flag. Only a successful save sets
 * that flag; cancelling or closing leaves it false.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using ObsaTra.Model.Data;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Stammdaten.Tasten;

public partial class FrmEditKeys : Window
{
    public static Func<FrmEditKeys, Task>? Automatik { get; set; }

    public FrmEditKeysViewModel Vm => (FrmEditKeysViewModel)DataContext!;

    private bool ergebnis;

    public FrmEditKeys()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public static async Task<bool> BearbeitenAsync(List<Key> keys, KeyFilter keyFilter)
    {
        var fenster = new FrmEditKeys
        {
            DataContext = new FrmEditKeysViewModel(keys,keyFilter)
        };
        if( Automatik is { } auto )
        {
            // Cleared before the window opens, so each callback drives only one dialog.
            Automatik = null;
            fenster.Opened += async (_, _) =>
            {
                await auto(fenster);
                // A callback that leaves the window open would leave the caller waiting forever,
                // so the window is closed here.
                if( fenster.IsVisible )
                {
                    fenster.Close(); // in diesem Fall wurde der Dialog wohl nicht mit betrachtet :-(
                }
            };
        }
        Window besitzer = Auswahl.ConfirmationForm.AktivesFenster();
        if( besitzer != null )
        {
            await fenster.ShowDialog(besitzer);
        }
        else
        {
            // Without an owner the window is shown and awaited until it closes, as the dialogs do.
            TaskCompletionSource zu = new TaskCompletionSource();
            fenster.Closed += (_, _) => zu.TrySetResult();
            fenster.Show();
            await zu.Task;
        }
        return fenster.ergebnis;
    }

    public async Task SpeichernAsync()
    {
        // If saving fails, the window stays open and the result stays false.
        if( await Vm.SaveDataAsync() )
        {
            ergebnis = true;
            Close();
        }
    }

    private async void Speichern_Click(object? sender, RoutedEventArgs e)
    {
        await SpeichernAsync();
    }

    private void Abbrechen_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    public void WeitereFilterUmschalten()
    {
        Vm.WeitereFilterUmschalten();
        var btn = this.FindControl<Button>(nameof(btnAdditionalFilter))!;
        // With extra filters visible the button sits in column 5, right-aligned; otherwise it sits
        // in column 4, left-aligned.
        Grid.SetColumn(btn,Vm.WeitereFilterSichtbar ? 5 : 4);
        btn.HorizontalAlignment = Vm.WeitereFilterSichtbar ? Avalonia.Layout.HorizontalAlignment.Right
                                                           : Avalonia.Layout.HorizontalAlignment.Left;
    }

    private void WeitereFilter_Click(object? sender, RoutedEventArgs e)
    {
        WeitereFilterUmschalten();
    }
}
