/*
 * Decides whether a scale door work mode supports user mapping; only USER_MAPPING does.
 */
using System;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Mux
{
    static class MuxScaleDoor
    {
        internal static bool SupportsUserMapping(ScaleDoorWorkModeEnum mode)
        {
            switch (mode)
            {
                case ScaleDoorWorkModeEnum.AUTHORIZATION:
                    return false;

                case ScaleDoorWorkModeEnum.IMMEDIATELY:
                    return false;

                case ScaleDoorWorkModeEnum.USER_MAPPING:
                    return true;

                default:
                    // An unlisted mode throws NotSupportedException carrying the mode name instead
                    // of defaulting to false.
                    throw new NotSupportedException(mode.ToString());
            }
        }
    }
}
