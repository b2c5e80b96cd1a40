using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    /// <summary>
    /// Controller for enclosures; after each insert or update it refreshes which enclosure every
    /// sensor is used by, and deletion cascades to units and users.
    /// </summary>
    public class ScaleDoorCtl : SmartProductCtl
    {
        public ScaleDoorCtl(ScaleDoorFactory smartFactory, ScaleDoorReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal ScaleDoorReservoir GetReservoir()
        {
            return smartReservoir as ScaleDoorReservoir;
        }

        internal override bool Insert(SmartProduct smartProduct)
        {
            bool isInsertSuccessful = base.Insert(smartProduct);
            // The sensor's usage text is derived from all enclosures, so it is rebuilt after every
            // change, even when the insert failed.
            SyncScaleDoorSensors();
            return isInsertSuccessful;
        }

        internal override bool Update(SmartProduct smartProduct, DBKey dbKey)
        {
            bool isUpdateSuccessful = base.Update(smartProduct, dbKey);
            SyncScaleDoorSensors();
            return isUpdateSuccessful;
        }

        /// <summary>
        /// Persists the scale door (insert or update) together with its associated scale door sensor
        /// and the per-sheet user assignments. When scaleDoorUsers is null (module has no MUX_Batterie
        /// scales, so the sheet is hidden), the existing user assignments are preserved
        /// untouched. A single MUX_BATTERIE scale door with an empty list clears any previously stored
        /// assignments.
        /// Callers may wrap the invocation in a db transaction to guarantee consistency of the aggregate.
        /// </summary>
        internal bool SaveWithSensorAndUsers(ScaleDoor scaleDoor, List<ScaleDoorUser> scaleDoorUsers, short actModuleNr, bool newEntry)
        {
            if (scaleDoor.ScaleDoorSensor != null)
            {
                // The sensor is moved into the active module before the enclosure is saved, so the
                // saved enclosure refers to a sensor in the same module.
                GetDataLoader().GetScaleDoorSensorCtl().MigrateToModule(scaleDoor.ScaleDoorSensor, actModuleNr);
            }

            bool isSuccessfulScaleDoor = newEntry ? Insert(scaleDoor) : Update(scaleDoor, scaleDoor.DBKey);
            if (isSuccessfulScaleDoor == false)
            {
                return false;
            }

            // A null list keeps the stored user assignments; an empty list is still passed on and
            // clears them.
            if (scaleDoorUsers != null)
            {
                // The null-conditional call makes the user write optional when no user controller
                // is available.
                GetDataLoader().GetScaleDoorUserCtl()?.PersistForScaleDoor(scaleDoor.Mode, scaleDoorUsers);
            }
            return true;
        }

        private void SyncScaleDoorSensors()
        {
            GetDataLoader().GetScaleDoorSensorCtl()?.SetScaleDoors(GetReservoir());
        }

        /// <summary>
        /// ACHTUNG: Diese sollte nicht viel verwendet werden da dazu evtl sehr viele Datenbankzugriffe notwendig sind.
        /// Stattdessen sollten die jeweiligen Teilmodelle tiefer geladen werden (sollte gemache sein). 
        /// </summary>
        /// <param name="scaleDoorSensorReservoir"></param>
        internal void SetScaleDoorSensor(ScaleDoorSensorReservoir scaleDoorSensorReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (ScaleDoor Product in GetReservoir().GetSmartProducts(moduleNr))
                {
                    /// Test Ob zugeordneter ScaleDoorSensor bekannt. Falls (noch) nicht kann er nachgeladen werden.
                    if (Product.ScaleDoorSensor != null)
                    {
                        /// Add test for product.ScaleDoorSensor.DBKey.IsEmpty to avoid warning messages in logfiles.
                        /// ScaleDoorSensor without a CanNode are only allowed if the sheet "Scales and Sensors" 
                        /// are in upload status "unknown". Then they are allowed to have MIN_INT_32 as Id.
                        if (Product.ScaleDoorSensor.DBKey.IsEmpty)
                        {
                            Product.SetScaleDoorSensor(null);
                        }
                        else
                        {
                            Product.SetScaleDoorSensor(scaleDoorSensorReservoir.GetSmartProduct(Product.ScaleDoorSensor.DBKey, true));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list of all scale doors that are assigned to the specified scale door sensor in the given module.
        /// </summary>
        /// <param name="moduleNr">The module number to search for scale doors.</param>
        /// <param name="scaleDoorSensor">The scale door sensor to search for scale doors.</param>
        /// <returns>A list of scale doors that are assigned to the specified scale door sensor in the given module.</returns>
        internal List<ScaleDoor> GetScaleDoors(short moduleNr, ScaleDoorSensor scaleDoorSensor)
        {
            if (scaleDoorSensor == null)
            {
                return new List<ScaleDoor>();
            }
            else
            {
                return GetReservoir().GetSmartProducts(moduleNr).FindAll(x => x.ScaleDoorSensor != null && x.ScaleDoorSensor.DBKey.Equals(scaleDoorSensor.DBKey));
            }
        }

        /// <summary>
        /// Returns a list of all scale doors in the given module that are assigned to the specified lock display lock.
        /// </summary>
        /// <param name="moduleNr">The module number to search for scale doors.</param>
        /// <param name="argLock">The lock display lock to search for scale doors.</param>
        /// <returns>A list of all scale doors in the given module that are assigned to the specified lock display lock.</returns>
        internal List<ScaleDoor> GetScaleDoors(short moduleNr, LockDisplayLock argLock)
        {
            return GetReservoir().GetSmartProducts(moduleNr).FindAll(x => x.LockDisplayLock != null && x.LockDisplayLock.DBKey.Equals(argLock.DBKey));
        }

        /// <summary>
        /// Returns a list of valves that are of type POWER_LOCKED and are not currently
        /// assigned to any scale door in the specified module, excluding the given actual valve from the check.
        /// </summary>
        /// <param name="moduleNr">The module number to filter valves by.</param>
        /// <param name="actValve">The actual valve to exclude from the check.</param>
        /// <returns>A list of valves that are of type POWER_LOCKED and are not currently
        /// assigned to any scale door in the specified module (excluding the actual valve).</returns>
        internal List<Valve> GetPowerLockedValvesAvailableToUse(short moduleNr, Valve actValve)
        {
            List<Valve> valves = new List<Valve>();
            foreach (Valve valve in GetDataLoader().GetValveCtl().GetReservoir().GetSmartProductsOfType(moduleNr, ValveTypeEnum.POWER_LOCKED))
            {
                /// Test if used for another ScaleDoor
                ScaleDoor foundScalDoor = GetReservoir().GetSmartProducts(moduleNr).Find(x => x.Valve != null && x.Valve.Equals(valve));
                // A valve stays selectable if it is free or if it is the valve of the enclosure
                // being edited; only the first enclosure using the valve is checked.
                if ((foundScalDoor == null) || (foundScalDoor.Valve.Equals(actValve)))
                {
                    valves.Add(valve);
                }
            }
            return valves;
        }

        /// <summary>
        /// ACHTUNG: Diese sollte nicht viel verwendet werden da dazu evtl sehr viele Datenbankzugriffe notwendig sind.
        /// Stattdessen sollten die jeweiligen Teilmodelle tiefer geladen werden (sollte gemache sein). 
        /// </summary>
        /// <param name="valveReservoir"></param>
        internal void SetValve(ValveReservoir valveReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (ScaleDoor Product in GetReservoir().GetSmartProducts(moduleNr))
                {
                    /// Test Ob zugeordneter Valve bekannt. Falls (noch) nicht kann er nachgeladen werden.
                    if (Product.Valve != null)
                    {
                        /// Add test for product.Valve.DBKey.IsEmpty to avoid warning messages in logfiles.
                        /// Not clear why database fields are empty here
                        if (Product.Valve.DBKey.IsEmpty)
                        {
                            Product.SetValve(null);
                        }
                        else
                        {
                            Valve v = valveReservoir.GetSmartProduct(Product.Valve.DBKey, true);
                            // An unresolved valve keeps its placeholder reference; the log carries
                            // an SQL statement that clears the dangling id in the configuration
                            // database.
                            if (v == null)
                            {
                                string recoveryHelp =  "UPDATE ScaleDoors SET valveId = NULL WHERE valveId ="+ Product.Valve.DBKey.Key1.KeyInt32.ToString();
                                LogWriter.Instance.LogErrorAndSolution(
                                    MessageType.ERROR_SERIOUS, 
                                    "ScaleDoorCtl.SetValve: Valve " + Product.Valve.DBKey.Description + " konnte nicht geladen werden",
                                    recoveryHelp,
                                    smartFactory.GetConnectionString(Product.ModuleNr, DbId.CONFIG_MODULE));
                            }
                            else
                            {
                                Product.SetValve(v);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The valve may be null.
        /// Return every scale door that has the specified valve: must not always be exactly one!
        /// </summary>
        /// <param name="valve"></param>
        /// <returns></returns>
        internal List<ScaleDoor> GetScaleDoors(Valve valve)
        {
            if (valve == null)
            {
                return new List<ScaleDoor>();
            }
            return GetReservoir().GetSmartProducts(valve.ModuleNr).FindAll(x => x.Valve != null && x.Valve.DBKey.Equals(valve.DBKey));
        }

        /// <summary>
        /// The lock may be null.
        /// </summary>
        /// <param name="lockDisplayLock"></param>
        /// <returns></returns>
        internal List<ScaleDoor> GetScaleDoors(LockDisplayLock lockDisplayLock)
        {
            List<ScaleDoor> scaleDoors = new List<ScaleDoor>();
            if (lockDisplayLock == null)
            {
                return scaleDoors;
            }
            foreach (ScaleDoor scaleDoor in GetReservoir().GetSmartProducts(lockDisplayLock.ModuleNr))
            {
                // Matches by lock type and index, not by key, so equivalent locks with different
                // records also count as a match.
                if (scaleDoor.LockDisplayLock != null && scaleDoor.LockDisplayLock.Type == lockDisplayLock.Type && scaleDoor.LockDisplayLock.Index == lockDisplayLock.Index)
                {
                    scaleDoors.Add(scaleDoor);
                }
            }
            return scaleDoors;
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen ScaleDoor ", smartProduct);
            ScaleDoor scaleDoor = (ScaleDoor)smartProduct;
            /// Die zugeordneten Scales müssen auch gelöscht werden
            foreach (Scale scale in GetDataLoader().GetScaleCtl().GetScales(scaleDoor))
            {
                GetDataLoader().GetScaleCtl().Delete(scale, preReporting);
            }
            /// Die ScaleDoorUser gehören fachlich nur zu einem ScaleDoorsSensor, der aber nicht löschbar ist solang er ein ScaleDoor gibt.
            /// Deshalb sind die eigenen ScaleDoorsUser hier zu löschen.
            if (GetDataLoader().GetScaleDoorUserCtl() != null)
            {
                foreach (ScaleDoorUser scaleDoorUser in GetDataLoader().GetScaleDoorUserCtl().GetScaleDoorUsers(scaleDoor))
                {
                    GetDataLoader().GetScaleDoorUserCtl().Delete(scaleDoorUser, preReporting);
                }
            }
            return base.Delete(scaleDoor, preReporting);
        }




    }
}
