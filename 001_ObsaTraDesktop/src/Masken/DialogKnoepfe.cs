namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Vorgabe der Buttons der Hilfsmaske Antwort.
/// </summary>
public enum DialogKnoepfe
{
    /// <summary>
    /// Ok is 0, the default when no buttons are chosen.
    /// </summary>
    Ok,
    JaNein,
    JaNeinAbbrechen,
    OkAbbrechen
}
