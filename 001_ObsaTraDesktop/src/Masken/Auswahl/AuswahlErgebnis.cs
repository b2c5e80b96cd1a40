namespace ObsaTra.Desktop.Masken.Auswahl;

/// <summary>
/// Ergebnis des Auswahl-Assistenten.
/// </summary>
public enum AuswahlErgebnis
{
    /// <summary>
    /// Abbrechen is 0, so an unset result counts as cancelled.
    /// </summary>
    Abbrechen,
    Ok,
    Neu
}
