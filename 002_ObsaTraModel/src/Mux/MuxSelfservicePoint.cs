/*
 * Service point type rules: BRIDGE is the only type for which the Unipos branch code counts, and
 * IsUniposBranchcodeRelevant delegates to IsBridge.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Mux
{
    static class MuxSelfservicePoint
    {
        internal static bool IsBridge(ServicePointType pointType)
        {
            return pointType == ServicePointType.BRIDGE;
        }

        internal static bool IsUniposBranchcodeRelevant(ServicePointType pointType)
        {
            return IsBridge(pointType);
        }
    }
}
