namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// Pure rules for the "minus credit delete" settings.
    /// -1 stands for "off" and <see cref="PoolOff"/> (lowest Int32) for "this pool is off".
    /// </summary>
    internal static class MuxMinusCreditDelete
    {
        internal const int GlobalOff = -1;
        internal const int PoolOff = int.MinValue;
        internal const int TapPoolDefault = 30;
        internal const int ContainerScalePoolDefault = 60;

        internal static bool IsGlobalActive(int minusCreditDeleteMinutes)
        {
            // PoolOff counts as off globally as well, so both sentinels disable the global
            // setting.
            return minusCreditDeleteMinutes != GlobalOff && minusCreditDeleteMinutes != PoolOff;
        }

        internal static bool IsPoolActive(int minusCreditDeleteMinutes)
        {
            // Only PoolOff disables a pool; -1 is still treated as a pool value.
            return minusCreditDeleteMinutes != PoolOff;
        }

        /// <summary>Value shown in the tap-pool input.</summary>
        internal static int GetTapPoolInputMinutes(int minusCreditDeleteMinutes, int globalMinusCreditDeleteMinutes)
        {
            if (IsPoolActive(minusCreditDeleteMinutes))
            {
                return minusCreditDeleteMinutes;
            }
            // A disabled pool shows the global value if that is active, otherwise 30, so a global
            // of 45 shows 45 and a global of -1 shows 30.
            return IsGlobalActive(globalMinusCreditDeleteMinutes) ? globalMinusCreditDeleteMinutes : TapPoolDefault;
        }

        /// <summary>Value shown in the container/scale-pool input.</summary>
        internal static int GetContainerScalePoolInputMinutes(int minusCreditDeleteMinutes)
        {
            // Unlike the tap pool, the global value is ignored here and 60 is shown when the pool
            // is off.
            return IsPoolActive(minusCreditDeleteMinutes) ? minusCreditDeleteMinutes : ContainerScalePoolDefault;
        }
    }
}
