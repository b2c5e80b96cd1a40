/*
 * Drives an open ProductKey form through a scripted list of steps and prints its state to the
 * console as it goes. Each step is a command word, optionally followed by a space and an argument.
 * It acts on the form, its view model, or the editor the view model currently shows. Steps run
 * strictly in order, and fixed delays give bindings and layout time to update before the next step
 * reads them. Many steps call Takt before printing TestZustand or DataChanged. No exception is
 * caught, so a bad argument ends the whole run.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

namespace ObsaTra.Desktop
{
  internal static partial class StartArgumente
  {
    /// <summary>
    /// Führt die Schritte des tasteneditor-Tests nacheinander auf der Maske aus
    /// und protokolliert den jeweiligen Zustand.
    /// </summary>
    public static async Task TkAusfuehren(Masken.Stammdaten.ProductKey.FrmProductKey f, string[] tkSchritte)
    {
      // The opening wait lets the freshly shown form settle before its first state line is
      // printed.
      await Task.Delay(300);
      Console.WriteLine($"tasteneditor: {f.Vm.TestZustand()}");
      foreach (string s in tkSchritte)
      {
        // A split count of 2 keeps everything after the first space as one argument, so "setze
        // Name=A B" gives the command "setze" and the argument "Name=A B". A step without a space
        // gets an empty argument.
        string[] p = s.Split(' ', 2);
        string befehl = p[0], arg = p.Length > 1 ? p[1] : "";
        switch (befehl)
        {
          case "foto":
            // The 500 ms pause comes on top of the dispatcher wait below, so bound values have
            // time to appear in the picture.
            await Task.Delay(500);
            // At Background priority the dispatcher first runs all queued work of higher
            // priority, such as layout and rendering, before the picture is taken.
            await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(f, arg), DispatcherPriority.Background);
            break;

          case "abbrechen":
            f.Close();
            break;

          case "zustand":
            f.Vm.Takt();
            Console.WriteLine($"  [tasteneditor] {f.Vm.TestZustand()}");
            break;

          case "hoehe":
            // Invariant culture makes "612.5" parse the same on any system locale. Text that is
            // not a number throws.
            f.Height = double.Parse(arg, CultureInfo.InvariantCulture);
            await Task.Delay(400);
            break;

          case "rollen":
            await Task.Delay(300);
            // Only scroll viewers whose content is larger than their viewport in at least one
            // direction are reported. With the argument "ende", each of them is also scrolled to
            // its end first.
            foreach (var svv in f.GetVisualDescendants().OfType<ScrollViewer>())
            {
              // The half-pixel tolerance absorbs layout rounding. For example, an extent of 300.3
              // against a viewport of 300 counts as fitting and is skipped.
              if (svv.Extent.Height <= svv.Viewport.Height + 0.5 &&
                  svv.Extent.Width <= svv.Viewport.Width + 0.5)
              {
                continue;
              }
              if (arg == "ende")
              {
                svv.ScrollToEnd();
              }
              Console.WriteLine($"  [tasteneditor] rollen: {svv.Name ?? "?"} in {(svv.Parent as Control)?.Name ?? svv.Parent?.GetType().Name} " +
                $"Inhalt {svv.Extent} Sichtfeld {svv.Viewport} Offset {svv.Offset}");
            }
            // Either control may be missing. The null-conditional reads then print empty values,
            // or "keine Unterliste", instead of throwing.
            var fl = f.FindControl<ObsaTra.Desktop.Masken.SichtfeldFueller>("editorFueller");
            var ul = f.GetVisualDescendants().OfType<UserControl>()
              .FirstOrDefault(u => u.GetType().Name.StartsWith("UcList") || u.GetType().Name.StartsWith("ZusatzArtikel"));
            Console.WriteLine($"  [tasteneditor] masse: Sichtfeld {fl?.Sichtfeld} Füller {fl?.Bounds.Height} gewünscht {fl?.Child?.DesiredSize.Height}" +
              (ul != null ? $" | {ul.GetType().Name} Höhe {ul.Bounds.Height} gewünscht {ul.DesiredSize.Height} MinHeight {(ul.Content as Control)?.MinHeight}" : " | keine Unterliste"));
            break;

          case "setze":
            // The text is split only at the first '=', so the value may itself contain '='. The
            // part before it must be a public property name on the current editor.
            string[] z = arg.Split('=', 2);
            var ziel = f.Vm.Editor;
            var prop = ziel?.GetType().GetProperty(z[0]);
            if (prop == null)
            {
              Console.WriteLine($"  [tasteneditor] Eigenschaft nicht gefunden: {z[0]}");
              break;
            }
            // Convert.ChangeType cannot target Nullable<T>, so the underlying type is used. For
            // example, "5" for an int? property becomes int 5 and is assigned as such.
            prop.SetValue(ziel, Convert.ChangeType(z[1], Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType, CultureInfo.InvariantCulture));
            f.Vm.Takt();
            Console.WriteLine($"  [tasteneditor] setze {arg}: geändert={f.Vm.DataChanged()}");
            break;

          case "typ":
            // The first type whose name starts with the argument, ignoring case, is selected.
            // First throws if no type matches.
            f.Vm.Typen.First(t => t.Typ.ToString().StartsWith(arg, StringComparison.OrdinalIgnoreCase)).Gewaehlt = true;
            await Task.Delay(100);
            Console.WriteLine($"  [tasteneditor] typ {arg}: {f.Vm.TestZustand()}");
            break;

          case "typfrei":
            f.Vm.TypWechselUmschalten();
            break;

          case "filter":
            // Setting the filter text takes effect asynchronously, hence the 400 ms wait. The last
            // dialog text is printed as well, in case the filter raised one.
            f.Vm.Baum.TbFilterKeys = arg;
            await Task.Delay(400);
            Console.WriteLine($"  [tasteneditor] filter '{arg}': {f.Vm.TestZustand()} Dialog='{Masken.Dialog.LetzterText}'");
            break;

          case "rezept":
            // Recipe steps only work while the editor is the tap editor. Row numbers in the
            // sub-commands are zero-based indexes into Zeilen.
            var rz = (f.Vm.Editor as UcProductKeyTapViewModel)?.Rezeptur;
            if (rz == null)
            {
              Console.WriteLine($"  [tasteneditor] keine Rezeptur");
              break;
            }
            var rp = arg.Split(' ');
            switch (rp[0])
            {
              case "loeschen": rz.LoeschenCommand.Execute(rz.Zeilen[int.Parse(rp[1])]); break;
              case "waehle": rz.WaehlenCommand.Execute(rz.Zeilen[int.Parse(rp[1])]); break;
              case "alle": rz.ChkSelectionAll = !rz.ChkSelectionAll; break;
              // The row at the first index is moved relative to the row at the second index.
              case "verschieben": rz.Verschieben(rz.Zeilen[int.Parse(rp[1])], rz.Zeilen[int.Parse(rp[2])]); break;
              case "detail":
                var d = rz.Details;
                if (rp.Length > 1)
                {
                  // The remaining words are joined again so that a value containing spaces
                  // survives the earlier split on ' '. An unknown property name leaves pr null, so
                  // nothing is set, but Verlassen still runs.
                  string[] w = string.Join(' ', rp.Skip(1)).Split('=', 2);
                  var pr = d.GetType().GetProperty(w[0]);
                  pr?.SetValue(d, Convert.ChangeType(w[1], pr.PropertyType, CultureInfo.InvariantCulture));
                  d.Verlassen();
                }
                // Lists each property starting with "Zeige" whose value is true, with the
                // five-letter prefix cut off. For example, ZeigeMenge = true prints "Menge".
                string zeige = $"  [tasteneditor] details: " + string.Join(", ", d.GetType().GetProperties()
                  .Where(x => x.Name.StartsWith("Zeige") && (bool)x.GetValue(d)!).Select(x => x.Name.Substring(5)));
                Console.WriteLine(zeige + $" | Kopf '{d.Kopf1}/{d.Kopf2}/{d.Kopf3}' Typ '{d.DrpMixSequenceType?.Text}' Menge {d.NmStepAmount} Verhältnis {d.NmAdditionRatio} Puls {d.NmValvePulsingAmount} Meldung '{d.LblTaltanorMessageText}'");
                break;
              // An unrecognised sub-command changes nothing, but the list and change flag below
              // are still printed.
              case "kachel": await rz.Hotkey(int.Parse(rp[1])); break;
            }
            f.Vm.Takt();
            Console.WriteLine($"  [tasteneditor] rezept {arg}: {rz.TestListe()} geändert={f.Vm.DataChanged()}");
            break;

          case "pool":
            // Pool steps only work while the editor is the tap-pool editor. Unlike the recipe's
            // kachel, Hotkey here is not awaited.
            var pl = (f.Vm.Editor as UcProductKeyTapPoolViewModel)?.Liste;
            if (pl == null)
            {
              Console.WriteLine($"  [tasteneditor] kein Zapfpool-Editor");
              break;
            }
            var pp = arg.Split(' ');

            switch (pp[0])
            {
              case "kachel": pl.Hotkey(int.Parse(pp[1])); break;

              case "menge":
                // The quantity is assigned as the raw text, without parsing.
                pl.Zeilen[int.Parse(pp[1])].Menge = pp[2];
                break;

              case "loeschen":
                pl.LoeschenCommand.Execute(pl.Zeilen[int.Parse(pp[1])]);
                break;

              case "alleschloesser":
                pl.ChkAllLocks = !pl.ChkAllLocks;
                break;
            }
            f.Vm.Takt();
            Console.WriteLine($"  [tasteneditor] pool {arg}: {pl.TestListe()} geändert={f.Vm.DataChanged()}");
            break;

          case "knopf":
            // Presses the shown button bound to the editor's command of that name (e.g.
            // FolgekreditNeuCommand) and waits until its command is done.
            var knopf = f.GetVisualDescendants().OfType<Button>().First(b => b.IsEffectivelyVisible && b.Command != null
              && b.Command == b.DataContext?.GetType().GetProperty(arg)?.GetValue(b.DataContext));
            // The automation peer presses it as a click does, command included.
            ((Avalonia.Automation.Provider.IInvokeProvider)Avalonia.Automation.Peers.ControlAutomationPeer.CreatePeerForElement(knopf)).Invoke();
            // Only an async relay command reports IsRunning. It is polled every 100 ms until it
            // finishes; other commands skip the loop.
            while (knopf.Command is CommunityToolkit.Mvvm.Input.IAsyncRelayCommand { IsRunning: true })
            {
              await Task.Delay(100);
            }
            f.Vm.Takt();
            Console.WriteLine($"  [tasteneditor] knopf {arg}: {f.Vm.TestZustand()}");
            break;

          case "vor":
            // Navigation updates the view after the call, so the state is read after a short wait.
            f.Vm.Vor();
            await Task.Delay(200);
            Console.WriteLine($"  [tasteneditor] vor: {f.Vm.TestZustand()}");
            break;

          case "zurueck":
            f.Vm.Zurueck();
            await Task.Delay(200);
            Console.WriteLine($"  [tasteneditor] zurueck: {f.Vm.TestZustand()}");
            break;

          // Wählt einen Baumknoten als Aktiv (flache Nummerierung: Knoten, dann Kinder.)
          case "knoten":
            // The numbering is one level deep. With roots A (children A1, A2) and B, index 0 is A,
            // 1 is A1, 2 is A2 and 3 is B.
            var alle = f.Vm.Baum.Knoten.SelectMany(k => new[] { k }.Concat(k.Kinder)).ToList();
            f.Vm.Baum.Ausgewaehlt = alle[int.Parse(arg)];
            await Task.Delay(200);
            Console.WriteLine($"  [tasteneditor] knoten {arg}: {f.Vm.TestZustand()}");
            break;

          case "speichern":
            // The boolean result of the save and any dialog text it produced are both printed.
            bool erfolg = await f.Vm.SaveDataAsync();
            Console.WriteLine($"  [tasteneditor] speichern: {erfolg} Dialog='{Masken.Dialog.LetzterText}'");
            break;

          case "speichernexit":
            await f.Vm.SpeichernUndExitCommand.ExecuteAsync(null);
            // IsVisible shows whether the form actually closed after saving.
            Console.WriteLine($"  [tasteneditor] speichernexit: offen={f.IsVisible} Dialog='{Masken.Dialog.LetzterText}'");
            break;

          case "exit":
            await f.Vm.ExitAsync();
            Console.WriteLine($"  [tasteneditor] exit: offen={f.IsVisible}");
            break;

          case "neu":
            await f.Vm.NeuAsync();
            Console.WriteLine($"  [tasteneditor] neu: {f.Vm.TestZustand()}");
            break;

          case "loeschen":
            await f.Vm.LoeschenCommand.ExecuteAsync(null);
            Console.WriteLine($"  [tasteneditor] loeschen: offen={f.IsVisible}");
            break;

          default:
            // The whole step is echoed and the run continues with the next one.
            Console.WriteLine($"  [tasteneditor] unbekannt: {s}");
            break;
        }
      }
    }
  }
}
