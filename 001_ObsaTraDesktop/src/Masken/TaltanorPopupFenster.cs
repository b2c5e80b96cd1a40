/*
 * Shows a mask view model's popup node in an Avalonia window and returns the mask's result as a
 * bool. ZeigeAsync builds the window view model and starts the mask as a popup. It sets the mask's
 * PopupSchliessen callback to store the result in _ergebnis and close the window, then waits for
 * the close, modally via ShowDialog when an owner exists or through a TaskCompletionSource
 * otherwise. While the window is open, a dispatcher timer asks the mask to check for data changes.
 * Key presses are mapped to the mask's new, save, delete, cancel and wiki actions.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;

namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Ein Masken-Popup als modales Fenster. Die Maske wird als Popup gestartet,
/// ihr Inhalt im Fenster angezeigt, und das Fenster liefert beim Schliessen
/// das Ergebnis der Maske zurueck.
/// </summary>
public partial class TaltanorPopupFenster : Window
{
    /// <summary>
    /// Rueckruf beim Oeffnen des Fensters.
    /// </summary>
    public static Func<TaltanorPopupFenster, MaskeViewModel, Task>? Automatik { get; set; }

    /// <summary>
    /// The constructor only creates this timer; ZeigeAsync starts it and the Closed handler stops
    /// it.
    /// </summary>
    private readonly Avalonia.Threading.DispatcherTimer _tmrDataChanged;
    /// <summary>
    /// Stays false when the window closes without PopupSchliessen being called, for example through
    /// the title bar or after Automatik, so those closes count as not ok.
    /// </summary>
    private bool _ergebnis;

    public TaltanorPopupFenster()
    {
        InitializeComponent();
        _tmrDataChanged = new Avalonia.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(MaskeViewModel.DataChangedIntervallMs),
        };
        _tmrDataChanged.Tick += (_, _) => Vm?.Maske?.DataChangedPruefen();
        Closed += (_, _) => _tmrDataChanged.Stop();
    }

    private TaltanorPopupFensterViewModel? Vm => DataContext as TaltanorPopupFensterViewModel;

    /// <summary>
    /// Zeigt den Popup-Knoten des Masken-Viewmodels modal an und kehrt mit dem
    /// Ergebnis des Popup zurueck.
    /// </summary>
    public static async Task<bool> ZeigeAsync(MaskeViewModel maske, string titel,
        FormConnectorEnum? positionId = null)
    {
        MenueKnoten knoten = maske.PopupKnoten
            ?? throw new ArgumentException("Maske ohne Popup-Konstruktor", nameof(maske));
        var vm = new TaltanorPopupFensterViewModel
        {
            Maske = maske,
            KopfText = maske.PopupKopfText ?? knoten.GetTreeNodeText(),
        };
        // Passes header info raised by the mask on to the window's view model.
        maske.KopfInfo += (c, _) => vm.SetHeaderInfo(c);
        maske.StartenAlsPopup(knoten);

        var fenster = new TaltanorPopupFenster { DataContext = vm, Title = titel };
        if (positionId is { } pos)
            FensterPosition.Anbinden(fenster, pos, true);
        maske.PopupSchliessen = ok =>
        {
            fenster._ergebnis = ok;          // vor dem Schliessen — Closed feuert synchron
            fenster.Close();
        };

        // Die Groesse folgt der Maske, nicht dem zur Laufzeit gemessenen Inhalt.
        (int breite, int innen) = maske.PopupGroesse;
        // Example: PopupGroesse (400, 300) gives a 400 x 349 window with header and footer (300 +
        // 44 + 5) and 400 x 305 without. If either value is zero or negative, the window sizes to
        // its content instead.
        if (breite > 0 && innen > 0)
        {
            fenster.Width = breite;
            fenster.Height = innen + (maske.PopupMitKopfUndFuss ? 44 : 0) + 5;
        }
        else
            fenster.SizeToContent = SizeToContent.WidthAndHeight;

        Window? besitzer = DialogBesitzer.Fenster();
        fenster.Icon = DialogBesitzer.Icon();
        fenster._tmrDataChanged.Start();   // staendige Pruefung auf Aenderungen
        // Runs the callback once the window is open. If the window is still visible afterwards, it
        // is closed, and the result stays false unless the callback called PopupSchliessen.
        if (Automatik is { } auto)
            fenster.Opened += async (_, _) =>
            {
                await auto(fenster, maske);
                if (fenster.IsVisible) fenster.Close();
            };
        if (besitzer is not null)
            await fenster.ShowDialog(besitzer);
        else
        {
            // With no owner the window opens non-modal, and this task keeps the method waiting
            // until Closed fires.
            var tcs = new TaskCompletionSource();
            fenster.Closed += (_, _) => tcs.TrySetResult();
            fenster.Show();
            await tcs.Task;
        }

        // Cleared so the mask no longer points at this closed window.
        maske.PopupSchliessen = null;
        return fenster._ergebnis;
    }

    private async void TaltanorPopupForm_KeyDown(object? sender, KeyEventArgs e)
    {
        MaskeViewModel? maske = Vm?.Maske;
        if (maske is null) return;
        if (Tastenkuerzel.Passt(e, TastenAktion.Neu))
        {
            // Handled is set before the await because this async void handler hands control back
            // to event routing at its first incomplete await, and a flag set afterwards would come
            // too late.
            e.Handled = true;
            await maske.NeuCommand.ExecuteAsync(null);
        }
        else if (Tastenkuerzel.Passt(e, TastenAktion.Speichern))
        {
            e.Handled = true;
            await maske.SpeichernCommand.ExecuteAsync(null);
        }
        else if (Tastenkuerzel.Passt(e, TastenAktion.Loeschen))
        {
            e.Handled = true;
            await maske.LoeschenCommand.ExecuteAsync(null);
        }
        else if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen))
        {
            e.Handled = true;
            await maske.BeendenAsync();
        }
        else if (Tastenkuerzel.Passt(e, TastenAktion.Wiki))
        {
            e.Handled = true;
            Tastatur.WikiOeffnen(maske.WikiPage,
                Tastatur.AktivesSteuerelement(this.FindControl<ContentControl>("maskenPlatz"), this));
        }
    }
}
