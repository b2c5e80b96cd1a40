/*
 * Edits the global locks, each holding up to three lock group levels for one module, with
 * int.MinValue marking a free level. GetEditableGlobalLocks hands out clones for a set of modules,
 * and RemoveDoubleEntrys cleans them. SaveAll then writes them back and deletes every stored lock
 * whose Id is not among them.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System.Collections.Generic;

namespace ObsaTra.Model.DataCtl
{
    public class GlobalLockCtl : SmartProductCtl
    {
        public GlobalLockCtl(GlobalLockFactory smartFactory, GlobalLockReservoir smartReservoir)
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal GlobalLockReservoir GetReservoir()
        {
            return this.smartReservoir as GlobalLockReservoir;
        }

        /// <summary>
        /// Returns the first lock whose ModuleId equals the module number, or null.
        /// </summary>
        public GlobalLock GetGlobalLockByModulNr(short modulNr)
        {
            return this.GetReservoir().GetSmartProducts().Find(x => x.ModuleId.Equals((int)modulNr));
        }

        /// <summary>
        /// Yields one entry per given module number, in the same order. A module without a stored
        /// lock gets a new lock with all three levels free. A stored lock is cloned, and any level
        /// whose lock group no longer exists is set free in the clone; the stored lock's fields are
        /// not assigned here.
        /// </summary>
        internal List<GlobalLock> GetEditableGlobalLocks(IEnumerable<short> moduleNumbers)
        {
            LockGroupCtl lockGroupCtl = this.GetDataLoader().GetLockGroupCtl();
            List<GlobalLock> cloneGlobalLocks = new List<GlobalLock>();
            foreach (short moduleNumber in moduleNumbers)
            {
                GlobalLock target = this.GetGlobalLockByModulNr(moduleNumber);
                GlobalLock clone;
                if (target == null)
                {
                    clone = new GlobalLock();
                    clone.ModuleId = moduleNumber;
                    clone.LockGroup1 = int.MinValue;
                    clone.LockGroup2 = int.MinValue;
                    clone.LockGroup3 = int.MinValue;
                }
                else
                {
                    clone = GlobalLock.Clone(target);
                    if (!lockGroupCtl.Exists(target.LockGroup1))
                    {
                        clone.LockGroup1 = int.MinValue;
                    }
                    if (!lockGroupCtl.Exists(target.LockGroup2))
                    {
                        clone.LockGroup2 = int.MinValue;
                    }
                    if (!lockGroupCtl.Exists(target.LockGroup3))
                    {
                        clone.LockGroup3 = int.MinValue;
                    }
                }
                cloneGlobalLocks.Add(clone);
            }
            return cloneGlobalLocks;
        }

        /// <summary>
        /// Returns false if any delete or alter failed. Since &amp;= does not short-circuit, the
        /// remaining calls still run after a failure.
        /// </summary>
        internal bool SaveAll(List<GlobalLock> cloneGlobalLocks)
        {
            bool result = true;
            // Lösche nicht vergebene Sperren
            foreach (GlobalLock globalLock in this.GetReservoir().GetSmartProducts().ToArray())
            {
                // The reservoir is walked through an array copy because locks are deleted during
                // the loop; a stored lock survives only if some clone has the same Id.
                if (!cloneGlobalLocks.Exists(x => x.Id.Equals(globalLock.Id)))
                {
                    result &= this.Delete(globalLock, null);
                }
            }
            // schreibe alle editierbaren
            foreach (GlobalLock globalLock in cloneGlobalLocks)
            {
                result &= this.Alter(globalLock);
            }
            return result;
        }

        /// <summary>
        /// setzt bei einem Modul doppelt verwendete Sperren in den unteren Ebenen auf "Frei" (int.MinValue).
        /// true wenn min eine Änderung stattgefunden hat.
        /// </summary>
        internal bool RemoveDoubleEntrys(List<GlobalLock> cloneGlobalLocks)
        {
            // Levels are checked in the order 1, 2, 3, and a duplicate is cleared in the later
            // level, so the lowest level keeps the value. For example, 5, 5, 7 becomes 5, free, 7,
            // and 5, 5, 5 becomes 5, free, free. Free levels are skipped, so two free levels never
            // count as a duplicate.
            bool wasChanged = false;
            foreach (GlobalLock globalLock in cloneGlobalLocks)
            {
                if (globalLock.LockGroup1 != int.MinValue)
                {
                    if (globalLock.LockGroup1.Equals(globalLock.LockGroup2))
                    {
                        globalLock.LockGroup2 = int.MinValue;
                        wasChanged = true;
                    }
                    if (globalLock.LockGroup1.Equals(globalLock.LockGroup3))
                    {
                        globalLock.LockGroup3 = int.MinValue;
                        wasChanged = true;
                    }
                }
                if (globalLock.LockGroup2 != int.MinValue)
                {
                    if (globalLock.LockGroup2.Equals(globalLock.LockGroup1))
                    {
                        globalLock.LockGroup1 = int.MinValue;
                        wasChanged = true;
                    }
                    if (globalLock.LockGroup2.Equals(globalLock.LockGroup3))
                    {
                        globalLock.LockGroup3 = int.MinValue;
                        wasChanged = true;
                    }
                }
                if (globalLock.LockGroup3 != int.MinValue)
                {
                    if (globalLock.LockGroup3.Equals(globalLock.LockGroup1))
                    {
                        globalLock.LockGroup1 = int.MinValue;
                        wasChanged = true;
                    }
                    if (globalLock.LockGroup3.Equals(globalLock.LockGroup2))
                    {
                        globalLock.LockGroup2 = int.MinValue;
                        wasChanged = true;
                    }
                }
            }
            return wasChanged;
        }
    }
}
