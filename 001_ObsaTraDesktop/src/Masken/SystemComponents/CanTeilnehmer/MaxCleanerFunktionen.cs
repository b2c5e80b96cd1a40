namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;

/// <summary>
/// Choices for MaxCleaner.Co2SurgeCleaningFunction (range 0 to 2): the system default, or the CO2
/// surge with water or with soda.
/// </summary>
public enum Co2CleaningEnum
{
    SystemDefault = 0,
    Wasser = 1,
    Limo = 2
}

/// <summary>
/// Choices for MaxCleaner.LyeCleaningFunction (range 0 to 2): the system default, option 1 or
/// option 2.
/// </summary>
public enum LyeCleaningEnum
{
    SystemDefault = 0,
    Regular = 1,
    Powder = 2
}
