/*
 * Version 47 loader whose two getters build self-service controllers on first call and keep them
 * in inherited fields. Each reservoir is given the keys of the module connections, and
 * DatenEinlesen fills it from every module connection. The self-service point getter also links
 * the remote point and scanner reservoirs, so calling it loads those controllers too.
 */
using System.Linq;
using ObsaTra.Model;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.DataManager
{
    public class DataLoader47 : DataLoader46
    {
        public DataLoader47() : base()
        {
            SetDbVersion("47.0.0");
        }

        public override SelfserviceRemotePointCtl GetSelfserviceRemotePointCtl()
        {
            if (selfserviceRemotePointCtl == null)
            {
                SelfserviceRemotePointFactory factory = new SelfserviceRemotePointFactory();
                selfserviceRemotePointCtl = new SelfserviceRemotePointCtl(factory, new SelfserviceRemotePointReservoir(GetModuleConnections().Select(x => x.Key).ToList()));
                DatenEinlesen(factory, selfserviceRemotePointCtl, GetModuleConnections());
            }
            return selfserviceRemotePointCtl;
        }

        public override SelfservicePointCtl GetSelfservicePointCtl()
        {
            if (selfservicePointCtl == null)
            {
                SelfservicePointFactory factory = dataFactory.CrtSelfservicePointFactory();
                selfservicePointCtl = new SelfservicePointCtl(factory, new SelfservicePointReservoir(GetModuleConnections().Select(x => x.Key).ToList()));
                DatenEinlesen(factory, selfservicePointCtl, GetModuleConnections());
                // Linking runs only after this controller's own data has been read. It calls the
                // other getters, so the remote point and scanner controllers are loaded here if
                // they are not cached yet.
                selfservicePointCtl.SetSelfserviceRemotePoint(GetSelfserviceRemotePointCtl().GetReservoir());
                selfservicePointCtl.SetScanner(GetScannerCtl().GetReservoir());
            }
            return selfservicePointCtl;
        }
    }
}
