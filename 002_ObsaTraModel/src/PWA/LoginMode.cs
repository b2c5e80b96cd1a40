/*
 * Defines three login modes with fixed integer values starting at zero.
 */
using ObsaTra.Model.PWA;

namespace ObsaTra.Model.PWA
{
    public enum LoginMode
    {
        WEB_APP = 0,
        SECURETY_PIN = 1,
        OFFLINE = 2,
    }
}
