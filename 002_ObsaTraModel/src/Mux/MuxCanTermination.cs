using ObsaTra.Model.Components;

namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// Decides when missing or extra bus terminations on the CAN bus raise a warning.
    /// </summary>
    internal static class MuxCanTermination
    {
        /// <summary>
        /// A CAN bus needs exactly two terminated ends.
        /// </summary>
        internal const int RequiredTerminations = 2;

        internal static CanTerminationState GetState(
            bool nodeInactive, bool isTerminated, bool stateReported)
        {
            // An inactive node is ignored whatever its termination reports.
            if (nodeInactive)
            {
                return CanTerminationState.IGNORED;
            }
            if (isTerminated)
            {
                return CanTerminationState.TERMINATED;
            }
            // UNKNOWN means no termination state has been reported yet.
            return stateReported
                ? CanTerminationState.NOT_TERMINATED
                : CanTerminationState.UNKNOWN;
        }

        /// <summary>
        /// Whether at least one board reported its termination and the number
        /// of terminated boards is other than <see cref="RequiredTerminations"/>.
        /// </summary>
        internal static bool ShouldWarn(int countTermination, int countKnown)
        {
            // No warning while no board has reported yet, avoiding false alarms.
            if (countKnown == 0)
            {
                return false;
            }
            return countTermination != RequiredTerminations;
        }
    }
}
