/*
 * Maps a ShareMode to its localized display text; LOCAL, SUBSCRIBE and PUBLISH each have one, and
 * any other value throws NotSupportedException.
 */
#nullable disable
using System;

namespace ObsaTra.Model.Mux;

internal static class MuxShare
{
    internal static string GetDisplayText(ShareMode mode)
    {
        return mode switch
        {
            ShareMode.LOCAL       => Ausgabetexte.ShareNoShare,
            ShareMode.SUBSCRIBE   => Ausgabetexte.Share_S,
            ShareMode.PUBLISH     => Ausgabetexte.Share_P,
            _                     => throw new NotSupportedException(mode.ToString()),
        };
    }
}
