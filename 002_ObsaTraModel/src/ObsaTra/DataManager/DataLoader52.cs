/*
 * Version 52 loader with five getters that share one pattern. On the first call each creates a
 * factory and a controller over a new reservoir, reads the data through DatenEinlesen and stores
 * the controller in an inherited field, so later calls return it without reading again. All of
 * them read from the global configuration connection except smart images, which come from the
 * images connection. Update is empty, so no schema change runs here.
 */
using ObsaTra.Model;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.DataManager
{
    public class DataLoader52 : DataLoader51
    {
        public DataLoader52() : base()
        {
            SetDbVersion("52.0.0");
        }

        public override void Update()
        {

        }

        /// <summary>
        /// The null check makes loading happen once; if the field were set back to null, the next
        /// call would read the data again.
        /// </summary>
        public override CanDomainCtl GetCanDomainCtl()
        {
            if (canDomainCtl == null)
            {
                CanDomainFactory factory = new CanDomainFactory();
                canDomainCtl = new CanDomainCtl(factory, new CanDomainReservoir());
                DatenEinlesen(factory, canDomainCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
            }
            return canDomainCtl;
        }

        public override CanDomainNameCtl GetCanDomainNameCtl()
        {
            if (canDomainNameCtl == null)
            {
                CanDomainNameFactory factory = new CanDomainNameFactory();
                canDomainNameCtl = new CanDomainNameCtl(factory, new CanDomainNameReservoir());
                DatenEinlesen(factory, canDomainNameCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
            }
            return canDomainNameCtl;
        }

        public override SmartImageCtl GetSmartImageCtl()
        {
            if (smartImageCtl == null)
            {
                // Smart images use the general ImageFactory rather than a factory of their own.
                ImageFactory factory = new ImageFactory();
                smartImageCtl = new SmartImageCtl(factory, new SmartImageReservoir());
                // Reads from CONFIG_IMAGES rather than CONFIG_GLOBAL, unlike the other four
                // getters.
                DatenEinlesen(factory, smartImageCtl, GetGlobalConnection(DbId.CONFIG_IMAGES));
            }
            return smartImageCtl;
        }

        public override GlobalLockCtl GetGlobalLockCtl()
        {
            if (globalLockCtl == null)
            {
                GlobalLockFactory factory = new GlobalLockFactory();
                globalLockCtl = new GlobalLockCtl(factory, new GlobalLockReservoir());
                DatenEinlesen(factory, globalLockCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
            }
            return globalLockCtl;
        }

        public override LockGroupCtl GetLockGroupCtl()
        {
            if (lockGroupCtl == null)
            {
                LockGroupFactory factory = new LockGroupFactory();
                lockGroupCtl = new LockGroupCtl(factory, new LockGroupReservoir());
                DatenEinlesen(factory, lockGroupCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
            }
            return lockGroupCtl;
        }
    }
}
