namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Art des Fuss-Bereichs einer Bildschirmmaske.
/// </summary>
public enum FussArt
{
    /// <summary>
    /// Keine is 0, so an unset footer kind shows no footer.
    /// </summary>
    Keine,
    SpeichernAbbrechen,
    SpeichernAbbrechenLoeschen
}
