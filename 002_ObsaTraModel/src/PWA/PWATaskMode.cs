/*
 * Defines five task modes with values zero to four; EXECUTE_NOW is the default.
 */
using ObsaTra.Model.PWA;

namespace ObsaTra.Model.PWA
{
    public enum PwaTaskMode
    {
        EXECUTE_NOW = 0,
        DEFAULT_EXECUTE_NOW = 1,
        ASK_EXECUTE_TIME = 2,
        DELETE_TASK = 3,
        ASK_PORT = 4,
    }
}
