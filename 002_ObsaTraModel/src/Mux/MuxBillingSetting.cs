/*
 * The shift transition is off only at zero minutes; any other value, negatives included, counts as
 * active. The default is three minutes.
 */
namespace ObsaTra.Model.Mux
{
    static class MuxBillingSetting
    {
        internal const int DisabledShiftTransitionMinutes = 0;
        internal const int DefaultShiftTransitionMinutes = 3;

        internal static bool IsShiftTransitionActive(int shiftTransitionMinutes)
        {
            return shiftTransitionMinutes != DisabledShiftTransitionMinutes;
        }
    }
}
