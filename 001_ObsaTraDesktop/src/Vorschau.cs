using Avalonia.Controls;

namespace ObsaTra.Desktop;

/// <summary>
/// Erkennt die Vorschau des XAML-Designers: dort läuft nur der Aufbau der Oberfläche,
/// nicht der Programmstart.
/// </summary>
public static class Vorschau
{
    /// <summary>True, wenn die App in der Designer-Vorschau läuft.</summary>
    public static bool Aktiv { get; private set; }

    /// <summary>
    /// Hält die Vorschau zurück: merkt sich, ob der Designer die App aufbaut, damit der Start
    /// danach die Schritte auslässt, die nur im laufenden Programm gelten.
    /// </summary>
    public static void Abschirmen()
    {
        Aktiv = Design.IsDesignMode;
    }
}
