namespace ObsaTra.Desktop.Export;

/// <summary>
/// Art einer Verbindung.
/// </summary>
public enum VerbindungsArt
{
    /// <summary>
    /// Numbers follow declaration order, so new kinds belong at the end.
    /// </summary>
    Postmix,
    Hilfsventil,
    Signal,
}
