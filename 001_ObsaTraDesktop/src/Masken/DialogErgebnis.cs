namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Ergebnis der Hilfsmaske Antwort.
/// </summary>
public enum DialogErgebnis
{
    /// <summary>
    /// The default value 0 is Ja, not Ok or Abbrechen.
    /// </summary>
    Ja,
    Nein,
    Abbrechen,
    Ok
}
