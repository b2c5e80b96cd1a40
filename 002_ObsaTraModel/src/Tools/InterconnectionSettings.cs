/*
 * Holds the Mode enum with the three interconnection modes that RescuePin accepts.
 */
using ObsaTra;

namespace ObsaTra.Model.Tools
{
    public class InterconnectionSettings
    {
        public enum Mode
        {
            ModeMaster,
            ModeSlave,
            ModeAlone

        }
    }
}
