/*
 * Drives already open dialogs from lists of text actions, such as automatic screenshot runs, with
 * each action being a command word followed by space-separated arguments. Each method works
 * through its actions strictly in order and awaits every step before reading the next. Screenshots
 * first wait a short delay and are then queued on the UI thread at background priority, so pending
 * layout and rendering can finish before the image is taken. Buttons are triggered by raising
 * their click event rather than by calling handlers directly. Unknown command words are silently
 * skipped, and state is printed to the console for comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop;

/// <summary>
/// Fernsteuerung der Masken über Aktionsfolgen, etwa für automatische Bildschirmfotos.
/// </summary>
internal static partial class StartArgumente
{
    /// <summary>Wartet 1,5 s, gibt den Testzustand aus und macht nach 0,3 s ein
    /// Wartefoto (nur wenn ein Name übergeben wurde). Danach wird der Fertig-Knopf geklickt.</summary>
    internal static async Task WartefotoUndKnopf(PleaseWaitForm f, string? wartefoto)
    {
        // Gives the waiting dialog time to reach a stable state before its test state is read.
        await Task.Delay(1500);
        Console.WriteLine("  [uebertragung] Bitte warten: " + f.TestZustand());
        await Task.Delay(300);
        if (wartefoto != null)
            SpeichereFoto(f.Fenster, wartefoto);
        // Raising the ClickEvent runs the button's click handlers the same way a user click would.
        f.BtnDone.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(
            Button.ClickEvent));
    }

    /// <summary>Führt eine Folge von Aktionen des Stopuhr-Assistenten aus.</summary>
    internal static async Task AssistentAnwenden(FrmAssitence f, string[] aktionen)
    {
        foreach (string a in aktionen)
        {
            // The limit of three parts keeps free text intact, so "antwort 2 ja bitte" splits into
            // "antwort", "2" and "ja bitte".
            string[] t = a.Split(' ', 3);
            switch (t[0])
            {
                case "zustand": Console.WriteLine("  [assistent] " + f.TestZustand()); break;
                // If the text is missing, an empty answer is used. A missing or non-numeric index
                // throws instead.
                case "antwort": f.TestAntwort(int.Parse(t[1]), t.Length > 2 ? t[2] : ""); break;
                case "weiter": await f.Weiter(); break;
                case "zurueck": f.Zurueck(); break;
                case "knopf": f.TestKnopf(int.Parse(t[1])); break;
                // The short pause gives the newly selected tab time to appear before the next
                // action runs.
                case "reiter": f.Reiter(int.Parse(t[1])); await Task.Delay(200); break;
                case "speichern": await f.Speichern(); break;
                // The 400 ms delay plus the background-priority dispatch lets work already queued
                // on the UI thread run before the snapshot is taken.
                case "foto": await Task.Delay(400); await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(f, t[1]), DispatcherPriority.Background); break;
                case "schliessen": f.Close(); break;
            }
        }
    }

    /// <summary>Führt eine Folge von Aktionen im Admintree-Gitter aus: Zeilen ausgeben, Foto, Abbrechen.</summary>
    internal static async Task MehrfachBaumAnwenden(Window fenster, DataGrid grid, Button speichern, Button abbrechen, string[] aktionen)
    {
        foreach (string a in aktionen)
        {
            // Only two parts are split off, so a screenshot file name may contain spaces.
            string[] t = a.Split(' ', 2);
            if (t[0] == "zustand")
            {
                // Every row must be a BaumBerechtigung, or the cast throws while the list is
                // built.
                System.Collections.Generic.List<BaumBerechtigung> zeilen = grid.ItemsSource.Cast<BaumBerechtigung>().ToList();
                Console.WriteLine($"admintree: {zeilen.Count} Zeilen, Spalten {string.Join("|", grid.Columns.Select(c => c.Header))}");
                foreach (BaumBerechtigung z in zeilen)
                    Console.WriteLine($"  [{z.MenueEntry}] {z.Stufe.Value} {(z.ShowAnyway ? "x" : "-")}");
            }
            else if (t[0] == "foto")
            {
                await Task.Delay(400);
                await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(fenster, t[1]), DispatcherPriority.Background);
            }
            else if (t[0] == "abbrechen")
                abbrechen.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
        }
    }

    /// <summary>Führt eine Folge von Aktionen in der CAN-Knoten-Maske aus: Module und die ersten
    /// Objekte ausgeben, Modul wählen, Foto, Beenden.</summary>
    internal static async Task CanKnotenAnwenden(Window fenster, ComboBox module, DataGrid grid, Button beenden, string[] aktionen)
    {
        foreach (string a in aktionen)
        {
            string[] t = a.Split(' ', 2);
            if (t[0] == "zustand")
            {
                List<CanNodeObject> objekte = grid.ItemsSource.Cast<CanNodeObject>().ToList();
                Console.WriteLine($"cannode: Module {string.Join(",", module.Items.Cast<object>())} gewählt '{module.SelectedItem}', {objekte.Count} Objekte");
                // Only the first eight objects are printed, which keeps the console output short
                // for large modules.
                foreach (CanNodeObject o in objekte.Take(8))
                    Console.WriteLine($"  {o.CanNodeId} {o.ObjectIndex}/{o.SubIndex} {o.ObjectIndexHex} {o.ValueHex} {o.Value} {o.Length} '{o.Comment}'");
            }
            else if (t[0] == "modul")
                module.SelectedIndex = int.Parse(t[1]);
            else if (t[0] == "foto")
            {
                await Task.Delay(400);
                await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(fenster, t[1]), DispatcherPriority.Background);
            }
            else if (t[0] == "beenden")
                beenden.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
        }
    }

    /// <summary>Führt eine Folge von Aktionen an einem beliebigen Fenster aus: Foto, Schließen.</summary>
    internal static async Task FensterAnwenden(Window fenster, string[] aktionen)
    {
        foreach (string a in aktionen)
        {
            string[] t = a.Split(' ', 2);
            if (t[0] == "foto")
            {
                await Task.Delay(400);
                await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(fenster, t[1]), DispatcherPriority.Background);
            }
            else if (t[0] == "schliessen")
                fenster.Close();
        }
    }

    /// <summary>Führt eine Folge von Aktionen in der Sicherungsmaske aus: Zustand ausgeben, Dateiname
    /// setzen, Haken an/aus, Foto, Speichern, Abbrechen.</summary>
    internal static async Task SicherungAnwenden(Window fenster, TextBox name, List<CheckBox> haken, Button speichern, Button abbrechen, string[] aktionen)
    {
        foreach (string a in aktionen)
        {
            // Three parts are needed for "haken <index> <an|aus>". The "name" action instead reads
            // the raw line.
            string[] t = a.Split(' ', 3);
            switch (t[0])
            {
                case "zustand":
                    // Each checkbox is listed by its Tag text, and checked boxes are marked with
                    // ✓.
                    Console.WriteLine($"  [sicherung] Titel '{fenster.Title}' Name '{name.Text}' Dateien [{string.Join(", ", haken.Select(h => h.Tag?.ToString() + (h.IsChecked == true ? " ✓" : "")))}]");
                    break;
                // Substring(5) takes everything after "name ", spaces included, which t[1] alone
                // would cut off at the next space. "name" on its own clears the field.
                case "name": name.Text = t.Length > 1 ? a.Substring(5) : ""; break;
                // For example, "haken 2 an" checks the third box. Any word other than "an"
                // unchecks it, and a missing third part throws.
                case "haken": haken[int.Parse(t[1])].IsChecked = t[2] == "an"; break;
                case "foto": await Task.Delay(300); await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(fenster, t[1]), DispatcherPriority.Background); break;
                case "speichern": speichern.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent)); break;
                case "abbrechen": abbrechen.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent)); break;
            }
        }
    }
}
