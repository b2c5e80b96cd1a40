/*
 * Runs scripted command lists against two dialogs: TestZiel drives an FrmPwaCrtTask and
 * TestArtikelWahl drives an FrmSelectArticle. Each command string is split at its first space into
 * a keyword and an optional argument. A switch then maps the keyword to a call on the dialog or to
 * a console line. Steps run strictly in list order, each awaited before the next. SpeichereFoto is
 * marshalled to the UI thread at background priority after a short delay, and TestArtikelWahl
 * hands unknown keywords on to StarteEinzelneAsync.
 */
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Stammdaten.ProductKey;
using System;
using System.Threading.Tasks;

namespace ObsaTra.Desktop;

internal static partial class StartArgumente
{
    static async Task TestZiel(string[] args, FrmPwaCrtTask f)
    {
        // The 300 ms pause happens once, before the first step.
        await Task.Delay(300);
        foreach (string skript in args)
        {
            // Splitting with a count of 2 keeps any further spaces inside the argument, so "foto a
            // b" gives keyword "foto" and argument "a b".
            var tk = skript.Split(' ', 2);
            // Keywords not listed here match no case and are skipped without output.
            switch (tk[0])
            {
            case "zustand":
                {
                    Console.WriteLine("  [aufgabe] " + f.Zustand());
                }
                break;
            case "foto":
                {
                    await Task.Delay(400);
                    // Background priority lets pending UI work run before SpeichereFoto is called.
                    await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(f.Fenster, tk[1]), DispatcherPriority.Background);
                }
                break;
            case "ausfuehren":
                {
                    f.BtnSave_Click();
                }
                break;
            case "loeschen":
                {
                    f.BtnDelete.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                break;
            case "abbrechen":
                {
                    f.BtnCancel_Click();
                }
                break;
            case "knopf":
                {
                    (tk[1] switch
                    {
                        "vnc" => f.BtnOpenVNC,
                        "slave" => f.BtnOpenSlaveVNC,
                        "port" => f.BtnOpenCustomPort,
                        _ => f.BtnOpenWebInterface,
                    }
                   ).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                break;
            }
        }
    }
    static async Task TestArtikelWahl(string[] awSchritte, ViewModels.HauptfensterViewModel vm, FrmSelectArticle f)
    {
        Console.WriteLine("artikelwahl: '" + f.Title + "' " + f.TestZustand());

        foreach (string line in awSchritte)
        {
            var tk = line.Split(' ', 2);
            // A step without an argument gets an empty string, so a bare "unbenutzt" passes false.
            string w = tk.Length > 1 ? tk[1] : "";
            switch (tk[0])
            {
            case "foto":
                {
                    await Task.Delay(500);
                    await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(f, w), DispatcherPriority.Background);
                }
                break;
            case "filter":
                {
                    f.TestFilter(w);
                }
                break;
            case "unbenutzt":
                {
                    f.TestUnbenutzt(w == "ja");
                }
                break;
            case "reiter":
                {
                    // int.Parse throws FormatException on a non-numeric argument, which ends the
                    // run.
                    f.TestReiter(int.Parse(w));
                }
                break;
            case "zeile":
                {
                    f.TestZeile(int.Parse(w));
                }
                break;
            case "zustand":
                {
                    Console.WriteLine("  [artikelwahl] " + f.TestZustand());
                }
                break;
            case "besitzer":
                {
                    Console.WriteLine("  [artikelwahl] Besitzer '" + (f.Owner as Window)?.Title + "'");
                }
                break;
            case "auswaehlen":
                {
                    f.TestAuswaehlen();
                    Console.WriteLine("  [artikelwahl] auswaehlen: Ergebnis '" + f.TestErgebnis + "'");
                }
                break;
            case "speichern":
                {
                    // Awaiting here means the visibility and dialog text printed next are read
                    // only after SpeichernAsync completes.
                    await f.SpeichernAsync();
                    Console.WriteLine($"  [artikelwahl] speichern: offen={f.IsVisible} Dialog='{Masken.Dialog.LetzterText}'");
                }
                break;
            case "abbrechen":
                {
                    f.Close();
                }
                break;
            // Keywords not matched above go to StarteEinzelneAsync with the article control. The
            // prefix is written first, without a newline, so that call's output continues the same
            // console line.
            default:
                Console.Write("  [artikelwahl] ");
                await StarteEinzelneAsync(vm, f.UcArtikel, tk[0], w);
                break;
            }
        }
    }
}
