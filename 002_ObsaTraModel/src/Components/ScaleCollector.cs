/*
 * Groups a module's scale doors by their lock display lock. The constructor collects the distinct,
 * non-null locks once. GetScaleDoors and GetScales query the domain manager again on each call and
 * filter with Equals, so they reflect the current domain data rather than the snapshot.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.Domain;
using System.Collections.Generic;

namespace ObsaTra.Model.Components
{
    internal class ScaleCollector
    {
        private readonly List<LockDisplayLock> lockDisplayLocks;

        public ScaleCollector(short moduleNr) 
        {
            lockDisplayLocks = new List<LockDisplayLock>();
            List<ScaleDoor> scaleDoors = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().GetDomainScaleDoors(moduleNr, true);
            foreach (ScaleDoor scaleDoor in scaleDoors)
            {
                // Contains uses Equals, so a lock shared by several doors is listed once.
                if (scaleDoor.LockDisplayLock != null && !lockDisplayLocks.Contains(scaleDoor.LockDisplayLock))
                {
                    lockDisplayLocks.Add(scaleDoor.LockDisplayLock);
                }
            }
        }

        internal List<LockDisplayLock> GetLockDisplayLocks()
        {
            return lockDisplayLocks;
        }

        internal List<ScaleDoor> GetScaleDoors(LockDisplayLock lockDisplayLock)
        {
            List<ScaleDoor> scaleDoors = new List<ScaleDoor>();

            // Queries the module stored on the lock itself, not a module given to the constructor.
            List<ScaleDoor> AllscaleDoors = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().GetDomainScaleDoors(lockDisplayLock.ModuleNr, true);
            foreach (ScaleDoor scaleDoor in AllscaleDoors)
            {
                if (scaleDoor.LockDisplayLock !=null && scaleDoor.LockDisplayLock.Equals(lockDisplayLock))
                {
                    scaleDoors.Add(scaleDoor);
                }
            }

            return scaleDoors;

        }

        internal List<Scale> GetScales(ScaleDoor scaleDoor)
        {
            List<Scale> scales = new List<Scale>();

            List<Scale> AllscaleDoors = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().GetDomainScales(scaleDoor.ModuleNr, true);
            foreach (Scale inst in AllscaleDoors)
            {
                // Keeps the scales whose ScaleDoor equals the given door.
                if (inst.ScaleDoor.Equals(scaleDoor))
                {
                    scales.Add(inst);
                }
            }

            return scales;
        }
    }

}
