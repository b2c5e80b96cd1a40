namespace ObsaTra.Desktop.Masken.Auswahl;

/// <summary>
/// Ergebnis der Meldung Bitte warten.
/// </summary>
public enum BitteWartenErgebnis
{
    /// <summary>
    /// Abbruch is 0, so an unset result reads as aborted.
    /// </summary>
    Abbruch,
    Ok,
    Fehler
}
