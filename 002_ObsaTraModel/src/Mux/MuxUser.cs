using ObsaTra.Model.Data;

namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// Pure rule helpers for the user model.
    /// </summary>
    internal static class MuxUser
    {
        /// <summary>
        /// Ids that are reserved and must not be handed out to a user.
        /// </summary>
        internal static bool IsReservedId(int id)
        {
            // Reserved ids are -1, 980 to 999, 8999, 9000, 9998, 9999 and everything above 9999.
            // The ids 9001 to 9997 stay free, as do all other negative ids.
            return id == -1
                || id == 8999
                || id >= 980 && id <= 999
                || id == 9000
                || id == 9998
                || id == 9999
                || id > 9999;
        }
    }
}
