using ObsaTra;
using ObsaTra.Language;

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
