namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// Availability of the <see cref="WorkingModeEnum">working modes</see>.
    /// </summary>
    internal static class MuxWorkingMode
    {
        /// <summary>
        /// The easy-control mode is only supported from software version 62 on.
        /// </summary>
        internal static bool IsAvailable(WorkingModeEnum mode, int majorVersion)
        {
            // Only EASY_CONTROLLING depends on the version. It needs major version 62 or higher,
            // and every other mode is always available.
            return majorVersion >= 62 || mode != WorkingModeEnum.EASY_CONTROLLING;
        }
    }
}
