namespace ObsaTra.Desktop.ViewModels;

/// <summary>
/// Art eines Ribbon-Eintrags.
/// </summary>
public enum RibbonElementArt
{
    /// <summary>
    /// Kachel is 0, the default for an unset entry kind.
    /// </summary>
    Kachel,
    Trenner,
    Platzhalter
}
