namespace ObsaTra.Model.Client
{
    /// <summary>
    /// Answer of a unit to the version request: whether it could be asked at all and its main
    /// version. GetTransferError tells whether a module file of a given main version may be
    /// transferred to or from it.
    /// </summary>
    public class TaltanorDeviceVersion
    {
        internal TaltanorDeviceReachability Reachability { get; private set; }

        /// <summary>
        /// Main version of the unit; int.MinValue where it is not known.
        /// </summary>
        public int MajorVersion { get; private set; }

        public bool IsReachable
        {
            get { return Reachability == TaltanorDeviceReachability.REACHABLE; }
        }

        private TaltanorDeviceVersion(TaltanorDeviceReachability reachability, int majorVersion)
        {
            Reachability = reachability;
            MajorVersion = majorVersion;
        }

        internal static TaltanorDeviceVersion ConfiguratorOffline
        {
            get { return new TaltanorDeviceVersion(TaltanorDeviceReachability.CONFIGURATOR_OFFLINE, int.MinValue); }
        }

        internal static TaltanorDeviceVersion NotReachable
        {
            get { return new TaltanorDeviceVersion(TaltanorDeviceReachability.NOT_REACHABLE, int.MinValue); }
        }

        internal static TaltanorDeviceVersion Reachable(int majorVersion)
        {
            return new TaltanorDeviceVersion(TaltanorDeviceReachability.REACHABLE, majorVersion);
        }

        /// <summary>
        /// Null where the transfer may go on; else the message for the user. A file version of
        /// int.MinValue (none known) checks the reachability alone.
        /// </summary>
        internal string GetTransferError(string ip, int fileMajorVersion)
        {
            switch (Reachability)
            {
                case TaltanorDeviceReachability.CONFIGURATOR_OFFLINE:
                    return Ausgabetexte.ConfiguratorIsOffline;
                case TaltanorDeviceReachability.NOT_REACHABLE:
                    return Ausgabetexte.NoConnectionTo.Replace("{0}", ip);
            }
            if (fileMajorVersion != int.MinValue && MajorVersion != fileMajorVersion)
            {
                return Ausgabetexte.SourceVersionNotEqTargetVersion.Replace("{0}", fileMajorVersion.ToString()).Replace("{1}", MajorVersion.ToString());
            }
            return null;
        }
    }
}
