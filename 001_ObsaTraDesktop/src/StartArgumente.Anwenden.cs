/*
 * Applies command-line options to the main window. Arguments are parsed once up front, and the
 * actions run later in the window's Opened handler against the view model. That handler works in a
 * fixed order: it opens the start file or a given file, switches module, clicks a ribbon tile,
 * selects a tree node, picks a menu entry and runs scripted steps. It then optionally takes a
 * screenshot and shuts down. A separate step runner drives the special-functions form through text
 * commands. A failed lookup of a tile, node or entry is written to standard error and does not
 * stop the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Desktop.Views;
using ObsaTra.Model;

namespace ObsaTra.Desktop;

/// <summary>
/// Startargumente für Smoke- und Paritätstests.
/// Verwendung: ObsaTra.Desktop [--domaene] [--datei X] [--modul N] [--kachel Eintrag]
///             [--knoten Baumpfad] [--eintrag Eintrag] [--schritt ...] [--foto out.png]
/// </summary>
internal static partial class StartArgumente
{
    /// <summary>Bedienschritte für die Sonderfunktionen-Maske: 'zustand' | 'foto' | 'restart' |
    /// 'loesch &lt;i&gt;' | 'wahl &lt;n&gt;' | 'ausfuehren' | 'abbrechen'.</summary>
    private static Func<FrmPwaCrtTaskDeleteAndReset, Task> SonderfunktionSchritte(string[] sf) => async f =>
    {
        await Task.Delay(300);
        foreach (string schritt in sf)
        {
            // Each command is split at its first space into a name and an argument, e.g. 'loesch
            // 2' gives index 2.
            string[] nt = schritt.Split(' ', 2);
            // Names not listed here fall through the switch and are skipped without effect.
            switch (nt[0])
            {
                case "zustand":
                    System.Console.WriteLine("  [sonderfunktionen] " + f.Zustand());
                    break;
                case "foto":
                    await Task.Delay(400);
                    // After a 400 ms wait, saving the photo is queued on the UI thread at
                    // Background priority, so it runs after higher-priority dispatcher work.
                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => f.SpeichereFotoPublik(nt[1]), Avalonia.Threading.DispatcherPriority.Background);
                    break;
                case "restart":
                    await f.BtnRestartObsatra_ClickAsync();
                    break;
                case "loesch":
                    // Clicks the delete button at the given index by raising its Click event; an
                    // index outside LoeschKnoepfe throws. The next command starts 1500 ms later.
                    f.LoeschKnoepfe[int.Parse(nt[1])].RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Avalonia.Controls.Button.ClickEvent));
                    await Task.Delay(1500);
                    break;
                case "wahl":
                    // Only stores the number in Dialog.FesteAuswahl; no control is clicked here.
                    Dialog.FesteAuswahl = int.Parse(nt[1]);
                    break;
                case "ausfuehren":
                    f.BtnSave.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Avalonia.Controls.Button.ClickEvent));
                    break;
                case "abbrechen":
                    f.BtnCancel.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Avalonia.Controls.Button.ClickEvent));
                    break;
            }
        }
    };

    internal static void Anwenden(string[] args, Hauptfenster fenster, HauptfensterViewModel vm, IClassicDesktopStyleApplicationLifetime desktop)
    {
        // --domaene is a flag without a value and may appear anywhere in args; when it is absent
        // the value stays null and the domain setting is left unchanged.
        bool? domaene = args.Contains("--domaene") ? true : null;
        string? datei = null; short? modul = null; string? kachel = null,
            knoten = null, eintrag = null; List<(string, string)> schritte = new();
        string? foto = null;
        // Because the loop stops at i + 1 < args.Length, an option given as the last argument has
        // no value and is ignored; unknown arguments are skipped one at a time.
        for (int i = 0; i + 1 < args.Length; i++)
            switch (args[i])
            {
                case "--datei": datei = args[++i]; break;
                case "--modul": modul = short.Parse(args[++i]); break;
                case "--kachel": kachel = args[++i]; break;
                case "--knoten": knoten = args[++i]; break;
                case "--eintrag": eintrag = args[++i]; break;
                case "--schritt":
                    // The step value is split at its first space, e.g. "a b c" becomes ("a", "b
                    // c"), and the two parts are later passed to StarteEinzelneAsync.
                    string w = args[++i]; int p = w.IndexOf(' ');
                    schritte.Add((w[..p], w[(p + 1)..]));
                    break;
                case "--foto": foto = args[++i]; break;
            }
        // Every action waits until the window has opened and runs in the order below, so a module
        // switch follows any file that is opened.
        fenster.Opened += async (_, _) =>
        {
            // The start file is opened only when neither a file nor a module was given.
            if (modul == null && datei == null)
                await vm.StartdateiOeffnenAsync();
            if (domaene.HasValue)
                ObsaTraConfig.Instance.SetShowElementsOfDomain(domaene.Value);
            if (datei != null)
                await vm.OeffneAsync(System.IO.Path.GetFullPath(datei), short.MinValue, true);
            if (modul != null)
                await vm.WechsleModulCommand.ExecuteAsync(modul.Value);
            if (kachel != null)
            {
                RibbonElement? k = vm.Ribbon.Elemente.FirstOrDefault(x => x.Eintrag == kachel);
                if (k == null) Console.Error.WriteLine("Kachel nicht im Ribbon: " + kachel);
                else vm.Ribbon.AktivierenCommand.Execute(k);
                // Reports the selected node's tree path, plus the view model's message when one is
                // set.
                Console.WriteLine("Nach Kachelklick: " + vm.AusgewaehlterKnoten?.Baumpfad + (vm.HatMeldung ? " | Meldung: " + vm.Meldung : ""));
            }
            if (knoten != null && !vm.SelectBaumpfad(knoten))
                Console.Error.WriteLine("Knoten nicht gefunden: " + knoten + " – ähnlich: " + vm.AehnlicheBaumpfade(knoten));
            if (eintrag != null && !await vm.MenueAuswahlAsync(eintrag))
                Console.Error.WriteLine("Kachel nicht gefunden: " + eintrag);
            foreach (var sf in schritte)
            {
                // Tasks already in _nebenlauf are copied before each step starts and awaited after
                // it. A step may therefore overlap the previous step's background work, while
                // tasks added by the current step stay in the list for the next round.
                var vorher = _nebenlauf.ToList();
                await StarteEinzelneAsync(vm, null, sf.Item1, sf.Item2);
                foreach (var tcsVorher in vorher)
                {
                    _nebenlauf.Remove(tcsVorher);
                    await tcsVorher.Task;
                }
            }
            if (foto != null)
            {
                // After 500 ms the screenshot is taken at Background priority. Shutdown follows
                // only when a photo was requested; otherwise the application keeps running.
                await Task.Delay(500);
                await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(fenster, foto!),
                    Avalonia.Threading.DispatcherPriority.Background);
                desktop.Shutdown();
            }
        };
    }

    /// <summary>Misst nach kurzer Wartezeit die Texte, die den Fenstertitel enthalten.</summary>
    private static Func<Task> TitelMessen(Window w) => async () =>
    {
        await Task.Delay(700);
        // The title is wrapped in single quotes before measuring, e.g. a title Abc becomes 'Abc'.
        // The measurement runs on the UI thread at ApplicationIdle priority.
        await Dispatcher.UIThread.InvokeAsync(() => TexteMessen(w, "'" + w.Title + "'"),
            Avalonia.Threading.DispatcherPriority.ApplicationIdle);
    };
}
