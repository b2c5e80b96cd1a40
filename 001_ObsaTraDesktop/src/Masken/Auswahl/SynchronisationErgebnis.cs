namespace ObsaTra.Desktop.Masken.Auswahl;

/// <summary>
/// Ergebnis des Synchronisations-Assistenten.
/// </summary>
public enum SynchronisationErgebnis
{
    /// <summary>
    /// Abbruch is 0, so an unset result means neither download nor upload.
    /// </summary>
    Abbruch,
    Download,
    Upload
}
