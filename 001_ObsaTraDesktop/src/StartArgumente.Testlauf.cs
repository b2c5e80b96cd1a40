using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Model;

namespace ObsaTra.Desktop;

internal static partial class StartArgumente
{
    /// <summary>
    /// Testlauf (<c>--testlauf</c>): ein Startskript steuert das Programm; nichts geht an
    /// Server oder Geräte, und die Einstellungen bleiben unberührt.
    /// </summary>
    internal static bool TestLauf { get; set; }

    /// <summary>
    /// Wertet die Startparameter vor dem Aufbau des Hauptfensters aus. True, wenn der Start
    /// zuerst den Login verlangt: ohne gespeicherte Anmeldung oder nach 30 Tagen ohne Login,
    /// auch im Testlauf. Im Testlauf ist die Anmeldung am Server gesperrt;
    /// <c>--anmeldung "schritt;schritt"</c> bedient das Login-Fenster.
    /// </summary>
    internal static bool VorDemStart(string[] args)
    {
        TestLauf = args.Contains("--testlauf");
        FrmLogin.ServerGesperrt = TestLauf;
        int a = Array.IndexOf(args, "--anmeldung");
        if (a >= 0 && a + 1 < args.Length)
        {
            string[] schritte = args[a + 1].Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            FrmLogin.Automatik = f => AnmeldungAsync(f, schritte);
        }
        return UserLogin.Instance.LoginNessesery();
    }

    /// <summary>
    /// Bedient das Login-Fenster wie ein Benutzer. Befehle (durch Semikolon getrennt):
    ///   zustand          - schreibt den Zustand des Fensters auf stdout
    ///   benutzer text    - füllt das Feld Benutzer
    ///   passwort text    - füllt das Feld Passwort
    ///   wahl n           - Antwort (Index) der nächsten Auswahl, z. B. 0 = Offline bei der alternativen Anmeldung
    ///   antwort Ergebnis - Antwort der Meldungen (Dialog.FesteAntwort)
    ///   anmelden         - drückt Login und wartet, bis die Anmeldung entschieden ist
    ///   abbrechen        - drückt Abbrechen
    /// </summary>
    internal static async Task AnmeldungAsync(FrmLogin f, string[] schritte)
    {
        foreach (string schritt in schritte)
        {
            string[] t = schritt.Split(' ', 2);
            switch (t[0])
            {
                case "zustand": Console.WriteLine("  [anmeldung] " + f.Zustand()); break;
                case "benutzer": f.EdtMail.Text = t[1]; break;
                case "passwort": f.EdtPasword.Text = t[1]; break;
                case "wahl": Dialog.FesteAuswahl = int.Parse(t[1]); break;
                case "antwort": Dialog.FesteAntwort = Enum.Parse<DialogErgebnis>(t[1]); break;
                case "anmelden": await f.BtnLogin_ClickAsync(); break;
                case "abbrechen": f.BtnCancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); break;
                default: Console.WriteLine("  [anmeldung] unbekannt: " + schritt); break;
            }
        }
    }
}
