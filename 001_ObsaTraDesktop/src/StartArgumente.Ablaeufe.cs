/*
 * Turns lists of text commands into async scripts that drive several dialogs step by step: key
 * editing, default users, an info window, transfer between devices, and article and user imports.
 * Each script reads its commands in order and dispatches on the first word. The rest of the
 * command gives the arguments. Depending on the command, a script sets view-model values, raises
 * button clicks, prints state to the console or saves a screenshot on the UI thread. Preset
 * answers are static: `Dialog.FesteAntwort` and the `FrmImportDrinkArticle.FesteAuswahl` queue.
 * They must be set by an earlier command than the one that triggers the question.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Moduleinstellungen;
using ObsaTra.Desktop.Masken.Stammdaten.ProductKey;
using ObsaTra.Desktop.Masken.Stammdaten.Tasten;

namespace ObsaTra.Desktop
{
    internal static partial class StartArgumente
    {
        /// <summary>
        /// Only wraps the call, so no screenshot is taken until the returned action is invoked.
        /// </summary>
        private static Action FotoAktion(FrmProductKey f, string w) => () => SpeichereFoto(f, w);

        /// <summary>
        /// The match is an exact, case-sensitive comparison of the type's text with `w`.
        /// </summary>
        private static Func<TypWahl, bool> TypPasst(string w) => x => x.Typ.ToString() == w;

        /// <summary>
        /// Picks properties whose name starts with "Zeige" and whose current value on `d` is true.
        /// The cast means each such property must be a `bool`.
        /// </summary>
        private static Func<PropertyInfo, bool> ZeigeEigenschaftAktiv(MixSequenceDetailsViewModel d) =>
            x => x.Name.StartsWith("Zeige") && (bool)x.GetValue(d);

        private static Func<FrmEditKeys, Task> TastenEditAblauf(string[] teSchritte) => async f =>
        {
            Console.WriteLine("tastenedit: '" + f.Title + "' " + f.Vm.TestZustand());
            foreach (string c in teSchritte)
            {
                // Splitting into at most two parts keeps the argument whole, so "foto a b.png"
                // gives the file name "a b.png".
                string[] d = c.Split(' ', 2);
                // A command without an argument gets an empty string rather than an index error.
                string w = d.Length > 1 ? d[1] : "";
                switch (d[0])
                {
                    case "foto":
                        // Gives the window 500 ms before the capture.
                        await Task.Delay(500);
                        // The capture runs on the UI thread at Background priority, so it is
                        // queued behind higher-priority dispatcher work.
                        await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(f, w), DispatcherPriority.Background);
                        break;
                    case "zustand":
                        Console.WriteLine("  [tastenedit] " + f.Vm.TestZustand());
                        break;
                    case "setze":
                        // "setze Name ja 5" calls `TestSetze("Name", true, "5")`. Any word other
                        // than "ja" means false, and the third part is optional, but at least two
                        // words are required.
                        string[] h = w.Split(' ', 3);
                        Console.WriteLine("  [tastenedit] setze " + w + ": " + f.Vm.TestSetze(h[0], h[1] == "ja", h.Length > 2 ? h[2] : ""));
                        break;
                    case "pause":
                        // `decimal.Parse` uses the current culture, so whether "1,5" or "1.5" is
                        // accepted depends on the machine.
                        f.Vm.NmDebitPermanent = decimal.Parse(w);
                        break;
                    case "weitere":
                        f.WeitereFilterUmschalten();
                        break;
                    case "modul":
                        string[] i = w.Split(' ');
                        // "modul 2 an" checks filter entry 2, and any other word unchecks it. The
                        // printed key count then shows the effect of the filter.
                        f.Vm.FilterCanNode.Eintraege[int.Parse(i[0])].Checked = i[1] == "an";
                        Console.WriteLine("  [tastenedit] " + f.Vm.LblCountKeys);
                        break;
                    case "speichern":
                        await f.SpeichernAsync();
                        // Reports whether the window is still open after saving. Line breaks in
                        // the last dialog text are flattened, so "A\r\nB" prints as "A | B".
                        Console.WriteLine($"  [tastenedit] speichern: offen={f.IsVisible} Dialog='{Dialog.LetzterText?.Replace("\n", " | ").Replace("\r", "")}'");
                        break;
                    case "abbrechen":
                        f.Close();
                        break;
                    default:
                        Console.WriteLine("  [tastenedit] unbekannt: " + c);
                        break;
                }
            }
        };

        /// <summary>
        /// The window is passed separately from the data object so that screenshots and closing act
        /// on the window while edits act on the data.
        /// </summary>
        private static Func<Window, FrmDefaultUsersDaten, Task> StandardbenutzerAblauf(string[] sbSchritte) => async (f, d) =>
        {
            Console.WriteLine("standardbenutzer: '" + f.Title + "' " + d.TestZustand());
            foreach (string c in sbSchritte)
            {
                // An unlimited split means arguments cannot contain spaces. "zeit 0 08:30" sets
                // row 0's time to "08:30".
                string[] t = c.Split(' ');
                switch (t[0])
                {
                    case "foto":
                        await Task.Delay(500);
                        await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(f, t[1]), DispatcherPriority.Background);
                        break;
                    case "zustand":
                        Console.WriteLine("  [standardbenutzer] " + d.TestZustand());
                        break;
                    case "neu":
                        d.Hinzufuegen();
                        break;
                    case "benutzer":
                        // "benutzer 1 3" assigns the fourth entry of the user list to the second
                        // row.
                        d.Zeilen[int.Parse(t[1])].Benutzer = d.Benutzer[int.Parse(t[2])];
                        break;
                    case "zeit":
                        d.Zeilen[int.Parse(t[1])].Zeit = t[2];
                        break;
                    case "loeschen":
                        // Removing a row shifts the later rows down, so later commands must use
                        // the updated positions.
                        d.Zeilen.RemoveAt(int.Parse(t[1]));
                        break;
                    case "speichern":
                        // Prints the return value of `Speichern` followed by the state after
                        // saving.
                        Console.WriteLine($"  [standardbenutzer] speichern: {d.Speichern()} {d.TestZustand()}");
                        break;
                    case "abbrechen":
                        f.Close();
                        break;
                    default:
                        Console.WriteLine("  [standardbenutzer] unbekannt: " + c);
                        break;
                }
            }
        };

        /// <summary>
        /// Drives the window only through its controls. There is no default branch, so unknown
        /// commands are skipped silently.
        /// </summary>
        private static Func<Window, TextBox, Button, Button, Task> InfoAblauf(string[] ins) => async (fenster, text, speichern, beenden) =>
        {
            foreach (string c in ins)
            {
                string[] t = c.Split(' ', 2);
                switch (t[0])
                {
                    case "zeilen":
                        // Null text is treated as empty, which still counts as one line.
                        string[] d = (text.Text ?? "").Split(Environment.NewLine);
                        // Shows the total number of lines but lists only the first six.
                        Console.WriteLine($"  [info] Titel '{fenster.Title}' {d.Length} Zeilen: " + string.Join(" / ", d.Take(6)));
                        break;
                    case "foto":
                        await Task.Delay(300);
                        await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(fenster, t[1]), DispatcherPriority.Background);
                        break;
                    case "speichern":
                        // Raises the Click event directly, without pointer input, so handlers
                        // attached to Click run.
                        speichern.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                    case "beenden":
                        beenden.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                }
            }
        };

        private static Func<FrmDuplicate, Task> UebertragenAblauf(string[] dSchritte) => async f =>
        {
            Console.WriteLine("uebertragen: '" + f.Title + "' " + f.Vm.TestZustand());
            foreach (string c in dSchritte)
            {
                string[] t = c.Split(' ');
                switch (t[0])
                {
                    case "foto":
                        await Task.Delay(500);
                        await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(f, t[1]), DispatcherPriority.Background);
                        break;
                    case "zustand":
                        Console.WriteLine("  [uebertragen] " + f.Vm.TestZustand());
                        break;
                    case "haken":
                        // "haken Name an" sets a property by name through reflection. The property
                        // must exist on the view model and accept a bool.
                        f.Vm.GetType().GetProperty(t[1]).SetValue(f.Vm, t[2] == "an");
                        break;
                    case "modul":
                        // "modul 1 an" checks module 1, and any other word unchecks it.
                        f.Vm.Module[int.Parse(t[1])].Checked = t[2] == "an";
                        break;
                    case "unterschiede":
                        f.Vm.UnterschiedeSuchen();
                        Console.WriteLine("  [uebertragen] unterschiede: " + f.Vm.TestZustand());
                        break;
                    case "uebertragen":
                        bool ergebnis = await f.Vm.UebertragenAsync();
                        // Prints the transfer result, the last dialog text and whether the window
                        // stayed open.
                        Console.WriteLine($"  [uebertragen] uebertragen: {ergebnis} Dialog='{Dialog.LetzterText?.Replace("\n", " | ").Replace("\r", "")}' offen={f.IsVisible}");
                        break;
                    case "antwort":
                        // The name must match a `DialogErgebnis` member exactly, because
                        // `Enum.Parse` here is case-sensitive. It only affects dialogs that come
                        // after this step.
                        Dialog.FesteAntwort = Enum.Parse<DialogErgebnis>(t[1]);
                        break;
                    case "abbrechen":
                        f.Close();
                        break;
                    default:
                        Console.WriteLine("  [uebertragen] unbekannt: " + c);
                        break;
                }
            }
        };

        private static Func<FrmImportDrinkArticle, Task> ArtikelImportAblauf(string[] ai) => async f =>
        {
            foreach (string c in ai)
            {
                string[] t = c.Split(' ', 3);
                switch (t[0])
                {
                    case "datei":
                        // "datei " is six characters long, so the whole remaining text, spaces
                        // included, is used as the path.
                        await f.DateiLadenAsync(c.Substring(6));
                        break;
                    case "zuordnung":
                        // "zuordnung 2 5" passes the two numbers on to the form's mapping helper.
                        f.TestZuordnung(int.Parse(t[1]), int.Parse(t[2]));
                        break;
                    case "frage":
                        // Queued answers are used first in, first out, so "frage" steps must
                        // appear in the order the questions will be asked.
                        FrmImportDrinkArticle.FesteAuswahl.Enqueue(int.Parse(t[1]));
                        break;
                    case "zustand":
                        Console.WriteLine("  [artikelimport] " + f.TestZustand());
                        break;
                    case "foto":
                        await Task.Delay(400);
                        await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(f.Fenster, t[1]), DispatcherPriority.Background);
                        break;
                    case "import":
                        f.BtnImport.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        // Gives the work started by the click 300 ms before the next command runs.
                        await Task.Delay(300);
                        break;
                    case "abbrechen":
                        f.BtnCancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                }
            }
        };

        private static Func<FrmImportUserAndKey, Task> BenutzerImportAblauf(string[] bi) => async f =>
        {
            foreach (string c in bi)
            {
                // A split into two parts keeps file paths with spaces whole.
                string[] t = c.Split(' ', 2);
                switch (t[0])
                {
                    case "datei":
                        await f.DateiLadenAsync(t[1]);
                        break;
                    case "ersetzen":
                        // This command can only turn replacing on, never off.
                        f.ChkReplace.IsChecked = true;
                        break;
                    case "codes":
                        f.ChkAddCodes.IsChecked = t[1] == "an";
                        break;
                    case "zustand":
                        // A preview without an items source counts as zero rows.
                        int zeilen = f.Vorschau.ItemsSource?.Cast<object>().Count() ?? 0;
                        Console.WriteLine($"  [benutzerimport] Zeilen {zeilen} Spalten {f.Vorschau.Columns.Count} Import {(f.BtnImport.IsEnabled ? "frei" : "gesperrt")} Codes {f.ChkAddCodes.IsChecked}/{(f.ChkAddCodes.IsEnabled ? "frei" : "gesperrt")} Ersetzen {f.ChkReplace.IsChecked}");
                        break;
                    case "foto":
                        await Task.Delay(400);
                        await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(f.Fenster, t[1]), DispatcherPriority.Background);
                        break;
                    case "import":
                        f.BtnImport.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        await Task.Delay(300);
                        break;
                    case "abbrechen":
                        f.BtnCancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                }
            }
        };
    }
}
