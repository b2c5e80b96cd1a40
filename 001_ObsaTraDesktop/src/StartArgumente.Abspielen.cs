using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Model;
using ObsaTra.Model.Template;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop
{
    internal static partial class StartArgumente
    {
        /// <summary>
        /// Spielt eine Testsequenz in der UcTemplatePlay-Maske ab.
        /// Befehle (durch Komma getrennt):
        ///   zustand         - schreibt den Ventil-Status auf stdout
        ///   vorlage n       - wählt die Vorlage mit SelectedIndex n
        ///   foto datei.png  - speichert die Abbildung als Datei
        ///   starten         - führt "Starten" aus
        ///   beenden         - schließt das Fenster
        /// </summary>
        internal static async Task VorlageAbspielenAsync(UcTemplatePlay f, string[] vp)
        {
            // Short wait so the mask has finished loading and its lists are filled before the
            // first step touches them.
            await Task.Delay(300);
            foreach (string schritt in vp)
            {
                // Splitting into at most two parts keeps everything after the first space as one
                // argument, so a file name containing spaces stays intact. A command that needs an
                // argument but has none makes t[1] throw IndexOutOfRangeException.
                string[] t = schritt.Split(' ', 2);
                switch (t[0])
                {
                    case "zustand":
                        Console.WriteLine($"  [vorlage-abspielen] {f.TestZustand()}");
                        break;
                    case "vorlage":
                        // int.Parse throws on a non-numeric argument and aborts the rest of the
                        // sequence; an out-of-range index is handled by the ComboBox itself.
                        f.CmbxTemplates.SelectedIndex = int.Parse(t[1]);
                        break;
                    case "foto":
                        // The extra wait lets bindings and layout settle after a selection change
                        // before the capture is queued.
                        await Task.Delay(400);
                        // Running at Background priority queues the capture behind pending layout
                        // and render work, so the file shows the state after the previous steps.
                        await Dispatcher.UIThread.InvokeAsync(
                            () => SpeichereFoto(f.Fenster, t[1]),
                            DispatcherPriority.Background);
                        break;
                    case "starten":
                        // Awaited so the product list printed next already reflects this run.
                        await f.AusfuehrenAsync();
                        Console.WriteLine(
                            $"  [vorlage-abspielen] neu: {f.NewSmartProducts.Count} " +
                            $"[{string.Join(", ", f.NewSmartProducts.Select(p => p.ToString()))}]");
                        break;
                    case "beenden":
                        // Raising the click event runs the same handlers as a real button press,
                        // so closing goes through the mask's normal exit path.
                        f.BtnExit.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                    default:
                        Console.WriteLine($"  [vorlage-abspielen] unbekannt: {schritt}");
                        break;
                }
            }
        }

        /// <summary>
        /// Spielt eine Testsequenz in der UcTemplatePlayTapLayout-Maske ab.
        /// Befehle (durch Komma getrennt):
        ///   zustand         - schreibt den Zustand auf stdout
        ///   typ n           - wählt den Typ mit SelectedIndex n
        ///   vorlage n       - wählt die Beschreibung mit SelectedIndex n
        ///   wiederholung x  - setzt die Anzahl der Ausführungen
        ///   ventilgruppe n  - setzt die Ventilgruppe
        ///   foto datei.png  - speichert die Abbildung als Datei
        ///   ausfuehren      - führt "Ausführen" aus
        ///   abbrechen       - bricht den Dialog ab
        /// </summary>
        internal static async Task VorlageLeitungAbspielenAsync(UcTemplatePlayTapLayout f, string[] vl)
        {
            await Task.Delay(300);
            foreach (string schritt in vl)
            {
                string[] t = schritt.Split(' ', 2);
                switch (t[0])
                {
                    case "zustand":
                        Console.WriteLine($"  [vorlage-leitung] {f.TestZustand()}");
                        break;
                    case "typ":
                        f.CmbxTemplatesType.SelectedIndex = int.Parse(t[1]);
                        break;
                    case "vorlage":
                        f.CmbxTemplatesDescription.SelectedIndex = int.Parse(t[1]);
                        break;
                    case "wiederholung":
                        // EdtRepeat.Value is set directly, with no range check here; any limits
                        // come from the control.
                        f.EdtRepeat.Value = int.Parse(t[1]);
                        break;
                    case "ventilgruppe":
                        f.EdtValveGroup.Value = int.Parse(t[1]);
                        break;
                    case "foto":
                        await Task.Delay(400);
                        await Dispatcher.UIThread.InvokeAsync(
                            () => SpeichereFoto(f.Fenster, t[1]),
                            DispatcherPriority.Background);
                        break;
                    case "ausfuehren":
                        await f.AusfuehrenAsync();
                        // Dialog.LetzterText may be null when no dialog was shown; line breaks are
                        // replaced so the output stays on one console line.
                        Console.WriteLine($"  [vorlage-leitung] ausgeführt={f.Ausgefuehrt} " +
                            $"Dialog='{Masken.Dialog.LetzterText?.Replace("\n", " | ")}'");
                        break;
                    case "abbrechen":
                        f.BtnCancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                    default:
                        Console.WriteLine($"  [vorlage-leitung] unbekannt: {schritt}");
                        break;
                }
            }
        }

        /// <summary>
        /// Meldet sich auf der Bestätigungs-Seite mit der gewünschten Zugriffsstufe an,
        /// ohne über die Testumgebung anmelden zu müssen (Test "stufe").
        /// Befehle (durch Komma getrennt):
        ///   zustand         - schreibt Auswahl und Einträge auf stdout
        ///   stufe text      - wählt den Eintrag mit diesem Text
        ///   foto datei.png  - speichert die Abbildung als Datei
        ///   speichern       - führt "Speichern" aus
        ///   abbrechen       - bricht den Dialog ab
        /// </summary>
        internal static async Task LoginAbspielenAsync(Window fenster, ComboBox cmbx, Button speichern, Button abbrechen, string[] ls)
        {
            // Unlike the other sequences there is no initial wait and no default branch, so
            // unknown commands are ignored without any output.
            foreach (string schritt in ls)
            {
                string[] t = schritt.Split(' ', 2);
                switch (t[0])
                {
                    case "zustand":
                        // ItemsSource is assumed to be non-null and to hold only SelectorItem
                        // entries; Cast throws on any other type.
                        Console.WriteLine($"  [login] Auswahl '{(cmbx.SelectedItem as SelectorItem)?.Text}' " +
                            $"[{string.Join(", ", cmbx.ItemsSource.Cast<SelectorItem>().Select(s => s.Text))}]");
                        break;
                    case "stufe":
                        // Matching is by exact, case-sensitive text; if no entry matches,
                        // FirstOrDefault yields null and the selection is cleared rather than left
                        // unchanged.
                        cmbx.SelectedItem = cmbx.ItemsSource.Cast<SelectorItem>().FirstOrDefault(s => s.Text == t[1]);
                        // Gives the selection change time to take effect before a following
                        // "speichern" or "foto" step reads the dialog.
                        await Task.Delay(300);
                        break;
                    case "foto":
                        await Task.Delay(300);
                        await Dispatcher.UIThread.InvokeAsync(
                            () => SpeichereFoto(fenster, t[1]),
                            DispatcherPriority.Background);
                        break;
                    case "speichern":
                        speichern.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                    case "abbrechen":
                        abbrechen.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                }
            }
        }

        /// <summary>
        /// Spielt eine Testsequenz in der UcTemplateDispencer-Maske ab.
        /// Befehle (durch Komma getrennt):
        ///   zustand              - schreibt den Zustand auf stdout
        ///   typ n                - wählt den Typ mit SelectedIndex n
        ///   vorlage n            - wählt die Beschreibung mit SelectedIndex n
        ///   foto datei.png       - speichert die Abbildung als Datei
        ///   kopfneu              - führt "Kopf neu" aus
        ///   kopfbearbeiten       - führt "Kopf bearbeiten" aus
        ///   zeileneu             - führt "Zeile neu" aus
        ///   zeile n              - führt "Zeile bearbeiten" für Zeile n aus
        ///   zeileloeschen n      - führt "Zeile löschen" für Zeile n aus
        ///   vorlageloeschen      - führt "Vorlage löschen" aus
        ///   schliessen           - schließt das Fenster
        /// </summary>
        internal static async Task VorlageVerwaltungAbspielenAsync(UcTemplateDispencer f, string[] vv)
        {
            await Task.Delay(300);
            foreach (string schritt in vv)
            {
                string[] t = schritt.Split(' ', 2);
                // The row list is rebuilt on every step, so "zeile n" and "zeileloeschen n" index
                // the table as it stands after earlier steps such as a deletion or a new row; an
                // index past the end throws ArgumentOutOfRangeException.
                var daten = f.Tabelle.ItemsSource.Cast<TemplateDispencerData>().ToList();
                switch (t[0])
                {
                    case "zustand":
                        Console.WriteLine($"  [vorlagenverwaltung] {f.TestZustand()}");
                        break;
                    case "typ":
                        f.CmbxType.SelectedIndex = int.Parse(t[1]);
                        break;
                    case "vorlage":
                        f.CmbxDescription.SelectedIndex = int.Parse(t[1]);
                        break;
                    case "foto":
                        await Task.Delay(400);
                        await Dispatcher.UIThread.InvokeAsync(
                            () => SpeichereFoto(f.Fenster, t[1]),
                            DispatcherPriority.Background);
                        break;
                    case "kopfneu":
                        await f.KopfNeuAsync();
                        break;
                    case "kopfbearbeiten":
                        await f.KopfBearbeitenAsync();
                        break;
                    case "zeileneu":
                        await f.ZeileNeuAsync();
                        break;
                    case "zeile":
                        // The index is taken from the snapshot made at the start of this step, not
                        // from the current selection in the table.
                        await f.ZeileBearbeitenAsync(daten[int.Parse(t[1])]);
                        break;
                    case "zeileloeschen":
                        // Later steps see the shortened list, because the snapshot is taken again
                        // on the next iteration.
                        await f.ZeileLoeschenAsync(daten[int.Parse(t[1])]);
                        break;
                    case "vorlageloeschen":
                        await f.VorlageLoeschenAsync();
                        break;
                    case "schliessen":
                        f.BtnClose.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                    default:
                        Console.WriteLine($"  [vorlagenverwaltung] unbekannt: {schritt}");
                        break;
                }
            }
        }
    }
}
