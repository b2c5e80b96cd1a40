/*
 * Maps a scale mode to two opposite capabilities: GENERAL_CARGO uses a key, OPEN_CARGO uses the
 * container scale pool, and any other mode uses neither, because both default branches return
 * false.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Mux
{
    static class MuxScale
    {
        internal static bool UsesKey(ScaleModeEnum mode)
        {
            switch (mode)
            {
                case ScaleModeEnum.OPEN_CARGO:
                    return false;

                case ScaleModeEnum.GENERAL_CARGO:
                    return true;

                default:
                    return false;
            }
        }

        internal static bool UsesContainerScalePool(ScaleModeEnum mode)
        {
            switch (mode)
            {
                case ScaleModeEnum.OPEN_CARGO:
                    return true;

                case ScaleModeEnum.GENERAL_CARGO:
                    return false;

                default:
                    return false;
            }
        }
    }
}
