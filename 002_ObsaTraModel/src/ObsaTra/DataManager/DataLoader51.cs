/*
 * Version 51 loader that builds the scale door user controller once. It reads the data from every
 * module connection, then links the controller to the scale door and user reservoirs module by
 * module.
 */
using ObsaTra.Model;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.DataManager
{
    public class DataLoader51 : DataLoader50
    {
        public DataLoader51() : base()
        {
            SetDbVersion("51.0.0");
        }

        public override void Update()
        {

        }

        public override ScaleDoorUserCtl GetScaleDoorUserCtl()
        {
            if (scaleDoorUserCtl == null)
            {
                ScaleDoorUserFactory factory = new ScaleDoorUserFactory();
                scaleDoorUserCtl = new ScaleDoorUserCtl(factory, new ScaleDoorUserReservoir(GetModuleNumbers()));
                DatenEinlesen(factory, scaleDoorUserCtl, GetModuleConnections());
                // Each module number gets both links, and with no modules nothing is linked. The
                // first pass loads the scale door and user controllers if they are not cached yet.
                foreach (short modulNummer in GetModuleNumbers())
                {
                    scaleDoorUserCtl.SetScaleDoor(modulNummer, GetScaleDoorCtl().GetReservoir());
                    scaleDoorUserCtl.SetUser(modulNummer, GetUserCtl().GetReservoir());
                }
            }
            return scaleDoorUserCtl;
        }
    }
}
