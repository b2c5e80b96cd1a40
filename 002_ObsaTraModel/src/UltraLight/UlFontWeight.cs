/*
 * Defines two font weights; Normal is zero and therefore the default.
 */
using ObsaTra.Model.UltraLight;

namespace ObsaTra.Model.UltraLight
{
    public enum UlFontWeight
    {
        Normal = 0,
        Bold = 1,
    }
}
