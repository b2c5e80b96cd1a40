using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using ObsaTra.Model.Mux;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    /// <summary>
    /// Controller for enclosure sensors; they are resolved by bus node and number, and deleting a
    /// sensor also deletes its enclosures.
    /// </summary>
    public class ScaleDoorSensorCtl : SmartProductCtl
    {
        public ScaleDoorSensorCtl(ScaleDoorSensorFactory smartFactory, ScaleDoorSensorReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal ScaleDoorSensorReservoir GetReservoir()
        {
            return smartReservoir as ScaleDoorSensorReservoir;
        }

        /// <summary>
        /// ACHTUNG: Diese sollte nicht viel verwendet werden da dazu evtl sehr viele Datenbankzugriffe notwendig sind.
        /// Stattdessen sollten die jeweiligen Teilmodelle tiefer geladen werden (sollte gemache sein). 
        /// </summary>
        /// <param name="canNodeReservoir"></param>
        internal void SetCanNodes(CanNodeReservoir canNodeReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (ScaleDoorSensor smartProduct in GetReservoir().GetSmartProducts(moduleNr))
                {
                    /// Test Ob zugeordneter CanNode bekannt. Falls (noch) nicht kann er nachgeladen werden.
                    if (smartProduct.CanNode != null)
                    {
                        CanNode canNode = canNodeReservoir.GetSmartProduct(smartProduct.CanNode.DBKey, true);
                        if (canNode == null) 
                        {
                            /// Can happen if the database has not been migrated 
                            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "ScaleDoorSensorCtl.SetCanNodes: CanNode konnte nicht geladen werden", smartProduct.CanNode);
                            // An unresolved node is replaced with an empty node (short.MinValue),
                            // so later lookups do not run into null.
                            smartProduct.SetCanNode(new CanNode(short.MinValue));
                        }
                        else
                        {
                            smartProduct.SetCanNode(canNode);
                        }
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "ScaleDoorSensorCtl.SetCanNodes: CanNode konnte nicht geladen werden", smartProduct);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list of scale door sensors, belonging to the given canNode.
        /// If the canNode is null returns an empty list.
        /// </summary>
        /// <param name="canNode"></param>
        /// <returns></returns>
        internal List<ScaleDoorSensor> GetScaleDoorSensors(CanNode canNode)
        {
            if (canNode == null)
            {
                return new List<ScaleDoorSensor>();
            }
            return GetReservoir().GetSmartProducts(canNode.ModuleNr).FindAll(x => x.CanNode != null && x.CanNode.DBKey.Equals(canNode.DBKey));
        }

        /// <summary>
        /// Returns the scaleDoorSensor in the cannode's module whose canNode equals the given cannode and whose number is equal to the given number. 
        /// Returns null if not found or the given canNode is null.
        /// </summary>
        /// <param name="canNode"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        internal ScaleDoorSensor GetScaleDoorSensor(CanNode canNode, int number)
        {
            if (canNode == null)
            {
                return null;
            }
            return GetReservoir().GetSmartProducts(canNode.ModuleNr).Find(x => x.CanNode != null && x.CanNode.DBKey.Equals(canNode.DBKey) && x.Number == number);
        }

        internal ScaleDoorSensor GetScaleDoorSensor(short moduleNr, int busId, int number)
        {
            // Matches on bus id rather than node key, so sensors from different node records on
            // the same bus count as the same sensor.
            return GetReservoir().GetSmartProducts(moduleNr).Find(x => x.CanNode != null && x.BusId.Equals(busId) && x.Number == number);
        }

        internal ScaleDoorSensor EnsureForValve(Valve valve)
        {
            // Returns null when a sensor already exists at the valve's node and number, so callers
            // can tell "created" apart from "already present".
            if (GetScaleDoorSensor(valve.CanNode, valve.Number) != null)
            {
                return null;
            }
            ScaleDoorSensor scaleDoorSensor = new ScaleDoorSensor(valve.CanNode, valve.Number);
            Insert(scaleDoorSensor);
            return GetScaleDoorSensor(valve.CanNode, valve.Number);
        }

        /// <summary>
        /// A CanNode with BusId 0 is a valid value. That is why the conditional type was changed.
        /// </summary>
        internal ScaleDoorSensor ResolveForModule(int selectorItemId, ScaleDoorSensor candidateFromOtherModule, short activeModuleNr, short targetModuleNr)
        {
            // If the selected id does not exist in the active module, an unsaved copy (id
            // int.MinValue) is built for the target module on the node with the same bus id.
            if (GetReservoir().GetSmartProduct(new DBKey(activeModuleNr, selectorItemId), false) == null && selectorItemId != int.MinValue)
            {
                ScaleDoorSensor refScaleDoorSensor = new ScaleDoorSensor(targetModuleNr, int.MinValue);
                CanNode canNode = GetDataLoader().GetCanNodeCtl().GetCanNodeByBus(targetModuleNr, candidateFromOtherModule.BusId);
                refScaleDoorSensor.SetCanNode(canNode);
                refScaleDoorSensor.Number = candidateFromOtherModule.Number;
                return refScaleDoorSensor;
            }
            return candidateFromOtherModule;
        }

        internal void MigrateToModule(ScaleDoorSensor scaleDoorSensor, short actModuleNr)
        {
            // Nothing happens if the target module already has a sensor at this bus and number.
            if (GetScaleDoorSensor(scaleDoorSensor.ModuleNr, scaleDoorSensor.BusId, scaleDoorSensor.Number) != null)
            {
                return;
            }
            ScaleDoorSensor sourceScaleDoorSensor = GetDataLoader().GetDomainManager().GetDomainScaleDoorSensors(actModuleNr, true).FirstOrDefault(x => x.BusId.Equals(scaleDoorSensor.BusId) && x.Number.Equals(scaleDoorSensor.Number));
            if (sourceScaleDoorSensor != null)
            {
                // The sensor of the active module is deleted before the copy is inserted; this
                // deletion also deletes its enclosures.
                Delete(sourceScaleDoorSensor);
            }
            Insert(scaleDoorSensor);
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen ScaleDoorSensor ", smartProduct);
            ScaleDoorSensor scaleDoorSensor = (ScaleDoorSensor)smartProduct;
            foreach (ScaleDoor scaleDoor in GetDataLoader().GetScaleDoorCtl().GetScaleDoors(scaleDoorSensor.ModuleNr, scaleDoorSensor)) { GetDataLoader().GetScaleDoorCtl().Delete(scaleDoor, preReporting); }
            return base.Delete(smartProduct, preReporting);
        }

        internal void SetScaleDoors(ScaleDoorReservoir scaleDoorReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (ScaleDoorSensor scaleDoorSensor in GetReservoir().GetSmartProducts(moduleNr))
                {
                    // The text is reset first, so a sensor that is no longer assigned ends up with
                    // an empty usage text.
                    scaleDoorSensor.UsedByScaleDoor = string.Empty;
                    foreach (ScaleDoor scaleDoor in scaleDoorReservoir.GetSmartProducts(scaleDoorSensor.ModuleNr))
                    {
                        if (scaleDoor.ScaleDoorSensor != null)
                        {
                            /// It will always be the last of the assigned scale doors. 
                            if (scaleDoor.ScaleDoorSensor.Id.Equals(scaleDoorSensor.Id))
                            {
                                scaleDoorSensor.UsedByScaleDoor = scaleDoor.Description;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ein ScaleDoorSensor gilt als belegt sobald er einer ScaleDoor zugewiesen ist.
        /// </summary>
        /// <param name="scaleDoorSensor"></param>
        /// <param name="scaleDoorReservoir"></param>
        /// <returns></returns>
        internal bool IsUsed(ScaleDoorSensor scaleDoorSensor, ScaleDoorReservoir scaleDoorReservoir)
        {
            // The outer loop does not affect the result; only the sensor's own module is searched.
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (ScaleDoor scaleDoor in scaleDoorReservoir.GetSmartProducts(scaleDoorSensor.ModuleNr))
                {
                    if (scaleDoor.ScaleDoorSensor != null)
                    {
                        if (scaleDoor.ScaleDoorSensor.Id.Equals(scaleDoorSensor.Id))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
