using ObsaTra.Model.Components;

namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// TCP port of the VNC server for a certain module.
    /// </summary>
    internal static class MuxVnc
    {
        internal const int PortMaster = 5900;
        private const int PortSlaveBase = 55900;

        internal static int GetPort(TaltanorModule module)
        {
            // A null module or any non-slave module uses the master port 5900.
            if (module == null || module.NetworkState != TaltanorCompositeNetworkState.SLAVE)
            {
                return PortMaster;
            }

            // Slave ports are the base plus the module id; for example module 3 gets 55903. Module
            // ids above 9635 would exceed 65535.
            return PortSlaveBase + module.ModuleId;
        }
    }
}
