/*
 * Runs scripted command lines against open desktop windows and prints what it finds to the
 * console. Each runner method takes an array of lines and handles them one at a time. It takes the
 * first word as the command and the rest as its argument, then switches on the command to change
 * selections, click buttons, or save window pictures through SpeichereFoto. Fixed delays before
 * pictures and after clicks give the UI time to settle, so the order of lines in the array is the
 * order of effects. FensterPositionPruefen instead opens its own window and reports its position
 * and size before and after a move.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using ObsaTra.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop
{
    internal static partial class StartArgumente
    {
        #region Weges

        /// <summary>Arbeitet die Befehle für das Journal-Fenster ab.</summary>
        static async Task Test(string[] js, Avalonia.Controls.Window fenster, DataGrid? gruppen, DataGrid? ereignisse, DataGrid? log)
        {
            foreach (string zeile in js)
            {
                // Splitting into at most two parts keeps spaces inside the argument, so "foto a
                // b.png" gives the command "foto" and the argument "a b.png"; command words that
                // match no case are skipped silently.
                string[] t = zeile.Split(' ', 2);
                switch (t[0])
                {
                    case "zustand":
                        Console.WriteLine($"  [journal] Titel '{fenster.Title}' {fenster.Tag}");
                        // Pairs each label with its grid; grids passed as null, as TestZeilen does
                        // for two of them, are skipped below.
                        var listen = new[] { ("Arten", gruppen), ("Ereignisse", ereignisse), ("Zeilen", log) };
                        foreach ((string art, DataGrid? liste) in listen)
                        {
                            if (liste is null) continue;
                            // A grid with no ItemsSource is reported as having 0 rows. Only the
                            // first 6 rows are printed, using each item's ToString.
                            List<object?> zeilen = (liste.ItemsSource)?.Cast<object?>().ToList() ?? new();
                            Console.WriteLine($"  [journal] {art}: {zeilen.Count}, gewählt {liste.SelectedIndex}");
                            foreach (var d in zeilen.Take(6))
                                Console.WriteLine($"    {d}");
                        }
                        break;
                    // The argument must be an integer string, or int.Parse throws and the
                    // remaining lines are not run.
                    case "gruppe": gruppen!.SelectedIndex = int.Parse(t[1]); break;
                    case "ereignis": ereignisse!.SelectedIndex = int.Parse(t[1]); break;
                    case "foto":
                        // The wait lets the effects of earlier commands reach the screen before
                        // the picture is taken.
                        await Task.Delay(400);
                        // The picture is queued on the UI thread at background priority, so
                        // pending dispatcher work of higher priority is handled before it.
                        await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(fenster, t[1]), DispatcherPriority.Background);
                        break;
                    case "schliessen": fenster.Close(); break;
                }
            }
        }

        /// <summary>Wie 'Test', aber nur mit der Zeilenliste.</summary>
        static Task TestZeilen(string[] js, Avalonia.Controls.Window fenster, DataGrid log) => Test(js, fenster, null, null, log);

        /// <summary>Arbeitet die Befehle für ein Feld-Verwaltungsfenster und die vorderste Maske ab.</summary>
        static async Task MaskenAblauf(string[] befehle, Avalonia.Controls.Window fenster, DataGrid grid, ComboBox stufe)
        {
            foreach (string zeile in befehle)
            {
                string[] t = zeile.Split(' ', 2);
                // Read again for every line, so it always refers to whichever mask is frontmost at
                // that moment; it may be null.
                Masken.MaskeView? maske = Masken.MaskeView.Aktuelle;

                switch (t[0])
                {
                    case "zustand":
                        List<object?> liste = grid.ItemsSource?.Cast<object?>().ToList() ?? new();
                        // Lists the Name of every Button below the window in the logical tree;
                        // buttons without a name show as empty entries.
                        var knöpfe = fenster.GetLogicalDescendants().OfType<Button>().Select(b => b.Name);
                        Console.WriteLine($"  [feld] '{fenster.Title}' Stufe '{(stufe.SelectedItem as SelectorItem)?.Text}' {liste.Count} Felder [{string.Join(", ", liste)}] Knöpfe [{string.Join(" ", knöpfe)}]");
                        if (maske is not null)
                        {
                            // A control counts as marked when its first class starting with "red"
                            // (any case) has a number after those three letters. For example,
                            // "red2.5" leaves "2.5", which parses, while "redX" fails. A control
                            // with no such class gives null, which TryParse rejects. Each match is
                            // printed as TextBox text and NumericUpDown value, so other control
                            // types print just "/".
                            var rot = maske.GetLogicalDescendants().OfType<Control>()
                                .Where(a => double.TryParse(a.Classes.FirstOrDefault(k => k.StartsWith("red", StringComparison.OrdinalIgnoreCase))?[3..], NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                                .Select(a => $"{(a as TextBox)?.Text}/{(a as NumericUpDown)?.Value}");
                            Console.WriteLine($"  [feld] rot markiert: [{string.Join(", ", rot)}]");
                        }
                        break;
                    case "stufe":
                        stufe.SelectedIndex = int.Parse(t[1]);
                        break;
                    case "klick":
                        // Passes the frontmost mask and its view model, both possibly null,
                        // together with the whole argument as the field to click.
                        Masken.Auswahl.FrmAdminFields.FeldGeklickt(maske?.DataContext as Masken.MaskeViewModel, maske, t[1]);
                        break;
                    case "alle":
                    case "abbrechen":
                        // Both commands share one path and differ only in the caption to look for:
                        // "alle" looks for the literal "btnSetAll", while "abbrechen" uses the
                        // Cancel output text.
                        string name = t[0] == "alle" ? "btnSetAll" : Ausgabetexte.Cancel;
                        // A button matches when its content is a Grid whose first TextBlock has
                        // that caption. First throws when no button matches.
                        var formular = fenster.GetLogicalDescendants().OfType<Button>().First(b => (b.Content as Grid)?.Children.OfType<TextBlock>().FirstOrDefault()?.Text == name);
                        // Raising ClickEvent runs the button's Click handlers without a pointer;
                        // the following wait gives them time to finish.
                        formular.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        await Task.Delay(300);
                        break;
                    case "foto":
                        await Task.Delay(400);
                        await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(fenster, t[1]), DispatcherPriority.Background);
                        break;
                    case "hauptfoto":
                        await Task.Delay(400);
                        // Takes the main window from the classic desktop lifetime; it is null when
                        // the application runs under another lifetime.
                        Avalonia.Controls.Window? haupt = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                        await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(haupt!, t[1]), DispatcherPriority.Background);
                        break;
                    case "beenden": fenster.Close(); break;
                }
            }
        }

        /// <summary>Öffnet ein Probefenster mit gemerkter Position und meldet Lage und Größe vorher und nachher.</summary>
        static async Task<string> FensterPositionPruefen(Avalonia.Controls.Window haupt, bool verschieben, bool groesseAenderbar)
        {
            // The probe window starts at 400×300 and is centered on its owner unless the position
            // binding below places it elsewhere.
            var w = new Avalonia.Controls.Window
            {
                Width = 400,
                Height = 300,
                CanResize = groesseAenderbar,
                Title = "Positionstest",
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // Attaches the remembered position handling before Show, so it is in place before the
            // window first appears.
            Masken.FensterPosition.Anbinden(w, -4711, true);
            w.Show(haupt);
            // The wait lets the window open and take on its final position before the first
            // reading.
            await Task.Delay(500);
            string vorher = $"Pos {w.Position} Größe {w.Width}×{w.Height} Rahmen {w.FrameSize}";
            if (verschieben)
            {
                // The move is in pixels, while the size is in Width/Height units. For example, Pos
                // (100, 200) becomes (223, 245) with size 520×333.
                w.Position = new PixelPoint(w.Position.X + 123, w.Position.Y + 45);
                w.Width = 520;
                w.Height = 333;
                await Task.Delay(300);
            }
            string nachher = $"Pos {w.Position} Größe {w.Width}×{w.Height}";
            w.Close();
            // The wait after Close gives the position handling time to react before the report
            // string is returned.
            await Task.Delay(300);
            return vorher + " → " + nachher;
        }

        /// <summary>Arbeitet die Befehle für den Dialog der CAN-Objekte ab.</summary>
        static async Task CanObjekteAblauf(string[] befehle, Masken.Auswahl.FrmCanNodeObjectsParams f)
        {
            // This wait runs once, before the first line, so the dialog is shown before any
            // command touches it.
            await Task.Delay(400);
            foreach (string zeile in befehle)
            {
                // Unlike the other runners, this splits at every space. "haken 3 an" checks row 3,
                // and any third word other than "an" unchecks it; "wert 2 x" passes "x" as the
                // value.
                string[] t = zeile.Split(' ');
                switch (t[0])
                {
                    case "zustand":
                        Console.WriteLine("  [canobjekte] " + f.TestZustand());
                        break;
                    case "objekte":
                        Console.WriteLine("  [canobjekte] Objekte " + f.TestObjekte());
                        break;
                    case "haken":
                        f.TestHaken(int.Parse(t[1]), t[2] == "an");
                        break;
                    case "wert":
                        f.TestWert(int.Parse(t[1]), t[2]);
                        break;
                    case "foto":
                        await Task.Delay(300);
                        await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(f.Fenster, t[1]), DispatcherPriority.Background);
                        break;
                    case "speichern":
                        f.Speichern();
                        break;
                    case "abbrechen":
                        f.Fenster.Close();
                        break;
                }
            }
        }

        /// <summary>Sendet alle mitgegebenen Zeilen an einen 'UcTemplateEdit'-Dialog.</summary>
        static async Task VorlageAufzeichnen(string[] befehle, Masken.Auswahl.UcTemplateEdit f)
        {
            // A single start-up wait, as in CanObjekteAblauf, before any line is handled.
            await Task.Delay(300);
            foreach (string zeile in befehle)
            {
                string[] t = zeile.Split(' ', 2);
                switch (t[0])
                {
                    case "zustand":
                        Console.WriteLine("  [vorlage-aufzeichnen] " + f.TestZustand());
                        break;
                    case "neu":
                        f.RdbtnNewTemplate.IsChecked = true;
                        break;
                    case "anhaengen":
                        f.RdbtnAddStep.IsChecked = true;
                        break;
                    case "vorlage":
                        f.CmbxTemplates.SelectedIndex = int.Parse(t[1]);
                        break;
                    case "beschreibung":
                        f.EdtDescription.Text = t[1];
                        break;
                    case "bild":
                        // The argument is stored as the only entry in ArtikelBilder.FesteDateien
                        // before the load button is clicked, so the load click works with that
                        // path.
                        Masken.ArtikelBilder.FesteDateien = new[] { t[1] };
                        f.BtnLoadImage.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        await Task.Delay(300);
                        break;
                    case "foto":
                        await Task.Delay(400);
                        await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(f.Fenster, t[1]), DispatcherPriority.Background);
                        break;
                    case "speichern":
                        // Saving is awaited, and only then is the dialog's visibility read, along
                        // with the last dialog text. Newlines in that text are replaced so the
                        // report stays on one console line.
                        await f.SpeichernAsync();
                        Console.WriteLine($"  [vorlage-aufzeichnen] gespeichert, offen={f.Fenster.IsVisible} Dialog='{Masken.Dialog.LetzterText?.Replace("\n", " | ")}'");
                        break;
                    case "abbrechen":
                        f.BtnCancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        Console.WriteLine($"  [vorlage-aufzeichnen] abgebrochen, offen={f.Fenster.IsVisible}");
                        break;
                    default:
                        // This runner is the only one that reports command words it does not know,
                        // printing the whole line.
                        Console.WriteLine("  [vorlage-aufzeichnen] unbekannt: " + zeile);
                        break;
                }
            }
        }

        #endregion
    }
}
