/*
 * Opens and runs the product-key editor window. OeffnenAsync builds the view model for a key and
 * wires its change events and close callback to the caller's actions. It then shows the window
 * modally over the active window, or as a plain window it waits on, and returns the view model's
 * result once the window has closed. While the window is open, a dispatcher timer passes ticks to
 * the view model, and every close is held back until the view model agrees. Key handlers send
 * paging, saving and Ctrl+digit hotkeys to the view model or its editor. An optional one-shot
 * Automatik callback runs when the window opens and closes it afterwards if it is still visible.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using System;
using System.Threading.Tasks;
using Key = Avalonia.Input.Key;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
  public partial class FrmProductKey : Window
  {
    /// <summary>
    /// Started on Opened and stopped on Closed, so ticks reach the view model only while the window
    /// is shown.
    /// </summary>
    private readonly DispatcherTimer takt;

    /// <summary>
    /// Set before every Close that the code issues itself, so Schliesst lets that close through
    /// instead of asking the view model again.
    /// </summary>
    private bool darfZu;

    public UcProductKeyViewModel Vm
    {
      get => (UcProductKeyViewModel) base.DataContext;
    }

    /// <summary>
    /// Arrow paging is allowed only when nothing has focus or focus is on a control that doesn't
    /// edit text; in a TextBox the arrows keep moving the caret.
    /// </summary>
    private static bool DarfBlaettern(IInputElement fokus)
    {
      return fokus == null || fokus is Window || fokus is TreeView || fokus is TreeViewItem || fokus is Button || fokus is TextBlock;
    }

    public static Func<FrmProductKey, Task> Automatik { get; set; }

    public static async Task<bool> OeffnenAsync(ObsaTra.Model.Data.Key key, bool singleEditMode, Action<KeyChangedEventArgs> geaendert = null, Action<KeyChangedEventArgs> vorgabe = null)
    {
      UcProductKeyViewModel vm = new UcProductKeyViewModel(key, singleEditMode);
      FrmProductKey fenster = new FrmProductKey()
      {
        DataContext = vm
      };
      FensterPosition.Anbinden(fenster, FormConnectorEnum.PRODUCT_KEY, !singleEditMode);
      vm.KeyChanged += (_, e) => geaendert?.Invoke(e);
      vm.KeyChangedForecast += (_, e) => vorgabe?.Invoke(e);
      vm.Schliessen = _ =>
      {
        fenster.darfZu = true;
        fenster.Close();
      };
      // The callback is read and then cleared, so it applies to this one window and later calls
      // open normally.
      Func<FrmProductKey, Task> function = FrmProductKey.Automatik;
      if (function != null)
      {
        FrmProductKey.Automatik = null;
        fenster.Opened += async (_, __) =>
        {
          await function(fenster);
          // If the callback already closed the window, no second Close is issued.
          if (!fenster.IsVisible)
            return;
          fenster.darfZu = true;
          fenster.Close();
        };
      }
      Window besitzer = ConfirmationForm.AktivesFenster();
      if (besitzer != null)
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
      return vm.Ergebnis;
    }

    public FrmProductKey()
    {
      this.InitializeComponent();
      // The clock passes the editor's input on to the key, as the main window's data-changed timer does.
      this.takt = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(MaskeViewModel.DataChangedIntervallMs) };
      this.takt.Tick += this.Takt;
      this.Opened += this.Geoeffnet;
      this.Closed += this.Geschlossen;
      this.Closing += this.Schliesst;
      this.KeyDown += this.TasteGedrueckt;
      // Left and right page through the keys before the tree takes them.
      this.AddHandler(KeyDownEvent, this.BlaetternTaste, RoutingStrategies.Tunnel);
    }

    private void Typbereich_DoubleTapped(object sender, TappedEventArgs e)
    {
      this.Vm.TypWechselUmschalten();
    }

    private void Takt(object a, EventArgs b)
    {
      // The null-conditional skips the tick while no view model is set as DataContext.
      this.Vm?.Takt();
    }

    private async void Geoeffnet(object a, EventArgs b)
    {
      this.takt.Start();
      await this.Vm.GeoeffnetAsync();
    }

    private void Geschlossen(object a, EventArgs b)
    {
      this.takt.Stop();
    }

    /// <summary>
    /// Every close not flagged by darfZu is cancelled first, and the handler waits for the view
    /// model's consent. It then closes again with the flag set, and that second Close re-enters
    /// here and returns at once.
    /// </summary>
    private async void Schliesst(object a, WindowClosingEventArgs e)
    {
      if (this.darfZu)
        return;
      e.Cancel = true;
      if (!await this.Vm.DarfSchliessenAsync())
        return;
      this.darfZu = true;
      this.Close();
    }

    private void BlaetternTaste(object a, KeyEventArgs e)
    {
      // Only plain Left or Right presses qualify; any modifier, such as Shift+Right, passes the
      // key through unchanged.
      if (e.Key != Key.Left && e.Key != Key.Right || e.KeyModifiers != KeyModifiers.None)
        return;
      if (this.Vm.Baum == null || !FrmProductKey.DarfBlaettern(this.FocusManager?.GetFocusedElement()))
        return;
      if (e.Key == Key.Right)
        this.Vm.Vor();
      else
        this.Vm.Zurueck();
      // Marking the key handled in the tunnel phase keeps the tree from also moving its selection.
      e.Handled = true;
    }

    private async void TasteGedrueckt(object a, KeyEventArgs e)
    {
      if (Tastenkuerzel.Passt(e, TastenAktion.TasteBeenden))
      {
        await this.Vm.ExitAsync();
      }
      else if (Tastenkuerzel.Passt(e, TastenAktion.Speichern))
      {
        // The save shortcut acts only when its button is visible and KeineTaste is false;
        // otherwise the key does nothing.
        if (this.Vm.SaveSichtbar && !this.Vm.KeineTaste)
          await this.Vm.SaveDataAsync();
      }
      else if (Tastenkuerzel.Passt(e, TastenAktion.TasteSpeichernUndNeu))
      {
        if (this.Vm.SaveAndNewSichtbar && !this.Vm.KeineTaste)
          await this.Vm.SpeichernUndNeuCommand.ExecuteAsync(null);
      }
      else if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
      {
        switch (e.Key)
        {
          case Key.D1:
          case Key.D2:
          case Key.D3:
          case Key.D4:
          case Key.D5:
          case Key.D6:
          case Key.D7:
          case Key.D8:
          case Key.D9:
            // The pool editor is tried first, then the tap editor's Rezeptur. While a TextBox has
            // focus, digits stay text input.
            UcProductKeyTapPoolViewModel editor1 = this.Vm.Editor as UcProductKeyTapPoolViewModel;
            if (editor1 != null && !(this.FocusManager?.GetFocusedElement() is TextBox))
            {
              // D1 to D9 are consecutive key values, so subtracting D0 gives 1 to 9; for example,
              // Ctrl+3 passes 3.
              editor1.Liste.Hotkey((int) e.Key - (int) Key.D0);
              e.Handled = true;
              break;
            }
            UcProductKeyTapViewModel editor2 = this.Vm.Editor as UcProductKeyTapViewModel;
            if (editor2 != null && editor2.Rezeptur != null && !(this.FocusManager?.GetFocusedElement() is TextBox))
            {
              await editor2.Rezeptur.Hotkey((int) e.Key - (int) Key.D0);
              e.Handled = true;
              break;
            }
            break;
        }
      }
    }
  }
}
