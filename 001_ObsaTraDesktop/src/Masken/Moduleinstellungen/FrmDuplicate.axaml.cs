/*
 * Shows a modal window for duplicating module data: ZeigeAsync builds it, gives its view model a
 * way to close it and shows it over the active window, while the buttons forward to the view
 * model.
 */
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ObsaTra.Model;
using System.Threading.Tasks;
using Avalonia.Interactivity;
using ObsaTra.Desktop.Masken.Auswahl;



namespace ObsaTra.Desktop.Masken.Moduleinstellungen;

public partial class FrmDuplicate : Window
{
    #region Felder

    /// <summary>
    /// One-shot hook, run once the next window opened by ZeigeAsync has opened.
    /// </summary>
    public static Func<FrmDuplicate, Task>? Automatik { get; set; }
    public FrmDuplicateViewModel Vm => (FrmDuplicateViewModel)DataContext!;

    #endregion


    #region Konstruktor

    public FrmDuplicate()
    {
        AvaloniaXamlLoader.Load(this);
    }

    #endregion


    #region öffentliche Methoden.

    public static async Task ZeigeAsync(FormConnectorEnum? calledBy)
    {
        var fenster = new FrmDuplicate();

        var vm = new FrmDuplicateViewModel(calledBy);
        vm.Schliessen = fenster.Close;
        fenster.DataContext = vm;

        Tastatur.F1Anbinden(fenster, "Moduldaten duplizieren");
        if (Automatik != null)
        {
            var auto = Automatik;
            // Cleared before the window opens so a later window does not run the same hook again.
            Automatik = null;
            fenster.Opened += async (_, _) => await auto(fenster);
        }
        // Without an active window the dialog is never shown and the method returns at once.
        if (ConfirmationForm.AktivesFenster() is { } mutter)
            await fenster.ShowDialog(mutter);
    }

    #endregion

    #region Events

    private async void Uebertragen_Click(object? sender, RoutedEventArgs e) => 
        await Vm.UebertragenAsync();

    private void Unterschiede_Click(object? sender, RoutedEventArgs e) => Vm.UnterschiedeSuchen();

    private void Abbrechen_Click(object? sender, RoutedEventArgs e) => Close();

    #endregion
}
