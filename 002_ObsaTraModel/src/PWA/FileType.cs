using ObsaTra.Model.PWA;

namespace ObsaTra.Model.PWA
{
    /// <summary>
    /// Values above 100 are local temporary files that are never sent to PWA, so shared kinds must
    /// stay at or below 100.
    /// </summary>
    public enum FileType
    {
        INACTIVE = 0,
        CONFIGURATION_BACKUP = 1,

        // entries newer than 100 means not send to PWA
        TEMP_SSA_CONF = 101,
        //temp ssa configuration file
        TEMP_TALTANOR_CONF = 102,
        //temp taltanor configuration file
        TEMP_SSA_LOGS = 103,
        //temp ssa logs (including portable taltanor log file)
    }
}
