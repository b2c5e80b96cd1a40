/*
 * Lists the kinds of component. Members have no explicit values, so each one's number is its
 * position, from Modul at 0 to Schloss at 23.
 */
namespace ObsaTra.Desktop.Export;

/// <summary>
/// Bauteilarten.
/// </summary>
public enum BauteilArt
{
    /// <summary>
    /// Modul is 0, so it is also the value of an unset BauteilArt.
    /// </summary>
    Modul,
    /// <summary>CAN-Kommunikationsteilnehmer.</summary>
    CanTeilnehmer,
    Display,
    Leermelder,
    Zaehler,
    Ventil,
    Zapfstelle,
    Taste,
    /// <summary>Waage.</summary>
    Waage,
    WaagenTuer,
    TuerSensor,
    Behaelter,
    Sensor,
    Stoereingang,
    Druckregler,
    Entlueftung,
    Kippstation,
    SideUp,
    Fassumschalter,
    Grundlast,
    MaxCleaner,
    /// <summary>Auto-Cleaner.</summary>
    AutoCleaner,
    Geraet,
    Schloss,
}
