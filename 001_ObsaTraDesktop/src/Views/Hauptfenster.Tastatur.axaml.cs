/*
 * Handles clicks and keys for the main window's navigation tree and tile menu. A tile button click
 * selects its tile, using the Ctrl and Shift state kept in _kachelModifier. Both key handlers
 * first pass the event to NeuAusBaumOderKachelAsync and stop if it returns true. Otherwise the
 * tree handler opens a wiki page or moves focus to a tile or the mask. The tile handler moves
 * between visible tiles with the arrow keys and opens the focused tile with Enter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using ObsaTra.Desktop.Menue;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Views
{
  public partial class Hauptfenster : Window
  {
    #region Menüstruktur (Menü)

    /// <summary>
    /// Wählt die Navigationskachel des auslösenden Knopfs aus. Strg und Umschalt werden
    /// aus den zuletzt gemerkten Zusatztasten übernommen, die danach zurückgesetzt werden.
    /// </summary>
    public async void SymbolSchaltenAsync(object? sender, RoutedEventArgs e)
    {
      if (sender is not Button { DataContext: ButtonKachel kachel } || Menue is null)
        return;
      // The modifiers are copied and cleared before the await, so a remembered Ctrl or Shift
      // applies to this click only and not to a later one.
      var modifier = _kachelModifier;
      _kachelModifier = KeyModifiers.None;
      await Menue.AuswaehlenAsync(kachel, strg: modifier.HasFlag(KeyModifiers.Control),
                                  umschalt: modifier.HasFlag(KeyModifiers.Shift));
    }
    #endregion

    #region Tastaturbedienung

    /// <summary>
    /// Tastenbedienung im Navigationsbaum.
    /// </summary>
    /// <remarks>
    /// Nicht anderweitig verarbeitete Tasten ohne Zusatztasten öffnen per Wiki-Tastenkürzel die
    /// Hilfeseite des ausgewählten Knotens. Enter auf einem ausgewählten Knoten setzt den Fokus auf die
    /// aktive bzw. erste sichtbare Navigationskachel oder, ohne Kachelmenü, auf die Maske.
    /// </remarks>
    private async void NavigationBaumOderKachelAsync(object? sender, KeyEventArgs e)
    {
      if (await NeuAusBaumOderKachelAsync(e))
        return;

      if (e.KeyModifiers != KeyModifiers.None)
        return;

      if (Masken.Tastenkuerzel.Passt(e, Masken.TastenAktion.Wiki))
      {
        e.Handled = true;
        if (Vm?.AusgewaehlterKnoten is { } knoten)
          Masken.Tastatur.WikiOeffnen(knoten.WikiPage);
      }
      else if (e.Key == Key.Enter && Vm?.AusgewaehlterKnoten is not null)
      {
        e.Handled = true;
        // Yielding lets the key event finish before focus moves to another control.
        await Task.Yield();
        if (Menue is not null)
        {
          // With no active tile and three visible tiles, focus goes to the first visible tile.
          // With no visible tiles, KachelKnopf gets null.
          var kachel = Menue.AktiveKachel ?? (Menue.Sichtbare.Count > 0 ? Menue.Sichtbare[0] : null);
          KachelKnopf(kachel)?.Focus();
        }
        else
          MaskeFokussieren();
      }
    }

    /// <summary>
    /// Tastenbedienung im Kachelmenü: Pfeiltasten wechseln die Kachel, Enter öffnet die fokussierte Kachel.
    /// </summary>
    private async void NeuAusBaumOderKachelTasteAsync(object? sender, KeyEventArgs e)
    {
      if (await NeuAusBaumOderKachelAsync(e))
        return;

      // Shift is still allowed here, because arrow-key selection passes it on as umschalt.
      if (Menue is null || (e.KeyModifiers & (KeyModifiers.Alt | KeyModifiers.Control)) != 0)
        return;

      var sichtbar = Menue.Sichtbare;
      var fokussiert = this.FocusManager?.GetFocusedElement() as Visual;
      // A tile counts as focused when its button is the focused element or contains it.
      var knopfKachel = sichtbar.FirstOrDefault(kachel => KachelKnopf(kachel) is { } knopf
                                                          && fokussiert is not null
                                                          && (knopf == fokussiert || knopf.IsVisualAncestorOf(fokussiert)));

      switch (e.Key)
      {
        case Key.Left or Key.Up:
        case Key.Right or Key.Down:
          e.Handled = true;
          var vorwaerts = e.Key is Key.Right or Key.Down;
          knopfKachel ??= Menue.AktiveKachel;
          // With four visible tiles and no focused or active tile, Up gives index 3. From the tile
          // at index 0, Up gives -1, which the range check then ignores.
          var index = knopfKachel is null
            ? (vorwaerts ? 0 : sichtbar.Count - 1)
            : sichtbar.IndexOf(knopfKachel) + (vorwaerts ? 1 : -1);
          if (index < 0 || index >= sichtbar.Count)
            return;
          var kachel = sichtbar[index];
          KachelKnopf(kachel)?.BringIntoView();
          KachelKnopf(kachel)?.Focus();
          // Focus moves first. If selecting the new tile fails, focus goes back to the active
          // tile's button.
          if (kachel != Menue.AktiveKachel
              && !await Menue.AuswaehlenAsync(kachel, umschalt: e.KeyModifiers.HasFlag(KeyModifiers.Shift)))
            KachelKnopf(Menue.AktiveKachel)?.Focus();
          return;

        case Key.Enter:
          if (knopfKachel is null)
            return;
          e.Handled = true;
          // Enter on the tile that is already active reloads the mask's data. This is skipped when
          // there is no mask or when the unsaved-data check cancels.
          if (knopfKachel == Menue.AktiveKachel)
          {
            if (Vm?.Maske is null || await Vm.Maske.AbbruchWegenUngespeicherterDatenAsync())
              return;
            Vm?.Maske?.ResetData();
            Vm?.Maske?.DataChangedPruefen();
          }
          else if (!await Menue.AuswaehlenAsync(knopfKachel))
            return;
          MaskeFokussieren();
          return;
      }
    }
    #endregion
  }
}
