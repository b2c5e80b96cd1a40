namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// Pure classification helpers for wizard-managed locks.
    /// </summary>
    internal static class MuxLock
    {
        /// <summary>
        /// A lock is the main lock when it is the main group (type 0, index 0).
        /// </summary>
        internal static bool IsMainLock(LockTypeEnum type, int index)
        {
            // Other indices of the main group type are not main locks.
            return type == LockTypeEnum.LOCK_TYPE_ONBOARD && index == 0;
        }
    }
}
