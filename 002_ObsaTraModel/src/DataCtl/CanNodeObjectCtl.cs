/*
 * Manages CanNodeObject records of a CAN node through a factory that writes to the database and a
 * reservoir that holds the loaded objects. InitCanNodeObjects builds a predefined parameter set
 * for a circuit board from the data loader's major version and the board type, taking each object
 * from the reservoir or creating it. GetAdditionalCanNodeObjects removes that set from everything
 * stored for the node, and GetManualCanNodeObjects also drops the indices the configurator writes.
 * AlterOrDeleteCanNodeObject chooses between insert, update and delete, and Update writes through
 * the factory before changing the reservoir's object in place.
 */
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ObsaTra.Model.DataCtl
{
    public class CanNodeObjectCtl : SmartProductCtl
    {
        /// <summary>
        /// Creates CanNodeObject instances for GetCanNodeObject when the reservoir has none for the
        /// requested index, node and subindex.
        /// </summary>
        private readonly CanNodeObjectInitHelper CanNodeObjectInitHelper = new();

        public CanNodeObjectCtl(CanNodeObjectFactory smartFactory, CanNodeObjectReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal CanNodeObjectReservoir GetReservoir()
        {
            return smartReservoir as CanNodeObjectReservoir;
        }

        /// <summary>
        /// Writes the change through the factory first. It then looks up the reservoir's object by
        /// the old object's DBKey and copies the new values into it, so code holding the stored
        /// instance sees the change. Returns true whenever it does not throw.
        /// </summary>
        internal bool Update(CanNodeObject oldCanNodeObject, CanNodeObject newCanNodeObject)
        {
            // If either argument is null, the method logs a serious error and throws an Exception,
            // and nothing is written.
            if (oldCanNodeObject == null || newCanNodeObject == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Es wurde versucht ein Update in die DB zu schreiben, ohne Daten zu übergeben.");
                throw new Exception("CanNodeObjectCtl.Update() : Es wurde versucht ein Update in die DB zu schreiben, ohne Daten zu übergeben.");
            }
            (GetFactory() as CanNodeObjectFactory).UpdateData(oldCanNodeObject, newCanNodeObject);
            CanNodeObject sp = GetReservoir().GetSmartProduct(oldCanNodeObject.DBKey, true);
            if (sp != null)
                sp.Update(newCanNodeObject);
            return true;
        }

        /// <summary>
        /// Returns the predefined parameters for the board's CAN node, each with its min and max
        /// strings set. The list is empty if neither condition below holds. If both hold, the
        /// barrel switcher entries come first.
        /// </summary>
        internal List<CanNodeObject> InitCanNodeObjects(CircuitBoard circuitBoard)
        {
            List<CanNodeObject> cnos = new();
            if (GetDataLoader().GetMajorVersion() < 65 && circuitBoard.IsBarrelSwitcher())
            {
                // Barrel switcher boards get these fourteen objects while the major version is
                // below 65. All of them use subindex 0 and have empty range strings.
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.NUMBER_OF_FEED_LINES, 0, true, "", ""));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.MAX_PERMISSIBLE_BARRELS_ACTIVE, 0, true, "", ""));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.PRESSURE_SWITCHING_THRESHOLD, 0, true, "", ""));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.MAX_WAITING_PRESSURE_BUILD_UP, 0, true, "", ""));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.WAITING_TIME_CHANGEOVER, 0, true, "", ""));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.MAX_PERMISSIBLE_VENTING_ATTEMPTS, 0, true, "", ""));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.MAX_PERMISSIBLE_VENTING_TIME, 0, true, "", ""));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.PAUSE_VENTING_ATTEMPT, 0, true, "", ""));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.DECREASE_USED_VENTING_TIME, 0, true, "", ""));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.NUMBER_AUTOMATIC_POST_DEAERATION_ATTEMPTS, 0, true, "", ""));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.POST_VENTING_TIME, 0, true, "", ""));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.PAUSE_POST_DEAERATION, 0, true, "", ""));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.DURATION_WATER_FLUSHING, 0, true, "", ""));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.WAITING_TIME_UNTIL_WATER_FLUSH, 0, true, "", ""));
            }
            if (GetDataLoader().GetMajorVersion() < 66 && circuitBoard.CircuitBoardEnum == CircuitBoardEnum.CLEANER_EQUIPMENT)
            {
                // Cleaner equipment boards below major version 66 get these twelve objects. The
                // last two strings become MinValue and MaxValue, for example "1" and "255" for
                // SAFETY_TIME_WATER. The two FUNCTION entries get no range.
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.SAFETY_TIME_WATER, 0, true, "1", "255"));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.SAFETY_TIME_SODA, 0, true, "1", "255"));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.SAFETY_TIME_CAUSTIC_BASE, 0, true, "1", "233"));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.SAFETY_TIME_CO2_PRESSURE_SURGE, 0, true, "1", "255"));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.ACTIVE_TIME_CO2_PRESSURE_SURGE, 0, true, "1", "25"));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.PAUSE_TIME_CO2_PRESSURE_SURGE, 0, true, "10", "255"));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.ACTIVE_TIME_DRAIN_WATER_FLUSH, 0, true, "1", "99"));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.IMPULSE_DRAIN_WATER_FLUSH, 0, true, "1", "99999"));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.INTERVAL_DRAIN_WATER_FLUSH, 0, true, "1", "1500"));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.IMPULSE_FILLING_TANK, 0, true, "11", "99999"));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.FUNCTION_CO2_PRESSURE_SHOCK_CLEANING, 0, true, "", ""));
                cnos.Add(GetCanNodeObject(circuitBoard.CanNode, ObjectIndexEnum.FUNCTION_LYE_CLEANING, 0, true, "", ""));
            }
            return cnos;
        }

        /// <summary>
        /// Calls InitCanNodeObjects only to collect keys, but that call still sets MinValue and
        /// MaxValue on the stored predefined objects it finds. Example: a stored object at index
        /// 24943 with subindex 7 gets the key "24943/2". It is left out if any predefined object
        /// also has index 24943.
        /// </summary>
        internal List<CanNodeObject> GetAdditionalCanNodeObjects(CircuitBoard circuitBoard)
        {
            HashSet<string> predefinedKeys = new();
            // Predefined keys use the displayed subindex, so an object at 24942 counts as
            // "24942/1" whatever its stored subindex is. Stored objects below are compared the
            // same way.
            foreach (CanNodeObject cno in InitCanNodeObjects(circuitBoard))
                predefinedKeys.Add(CrtObjectKey(cno.ObjectIndex, GetDisplayedSubIndex(cno)));

            List<CanNodeObject> result = new();
            foreach (CanNodeObject cno in GetCanNodeObjects(circuitBoard.CanNode))
            {
                if (!predefinedKeys.Contains(CrtObjectKey(cno.ObjectIndex, GetDisplayedSubIndex(cno))))
                    result.Add(cno);
            }
            return result;
        }

        /// <summary>
        /// Zusaetzlich manuell auf dem CAN-Knoten gesetzte Objekte – ohne Parameter des Konfigurators (24844–24846, AUTOMATIC_REVERSE).
        /// </summary>
        internal List<CanNodeObject> GetManualCanNodeObjects(CircuitBoard circuitBoard)
        {
            List<CanNodeObject> result = new();
            foreach (CanNodeObject cno in GetAdditionalCanNodeObjects(circuitBoard))
            {
                // Drops objects the configurator writes. The remaining objects keep the order of
                // the additional set.
                if (IsWrittenByConfigurator(cno))
                    continue;
                result.Add(cno);
            }
            return result;
        }

        /// <summary>
        /// The enum cast is used only for the comparison with AUTOMATIC_REVERSE. The range check
        /// compares integers and includes both ends, so 24844, 24845 and 24846 all return true.
        /// </summary>
        private static bool IsWrittenByConfigurator(CanNodeObject canNodeObject)
        {
            ObjectIndexEnum idx = (ObjectIndexEnum)canNodeObject.ObjectIndex;
            if (((int)idx >= 24844 && (int)idx <= 24846) ||
                idx == ObjectIndexEnum.AUTOMATIC_REVERSE)
                return true;
            return false;
        }

        /// <summary>
        /// Reads the reservoir's objects for the node's module number and keeps those whose
        /// CanNodeId equals the node's Id. Returns an empty list when none match.
        /// </summary>
        internal List<CanNodeObject> GetCanNodeObjects(CanNode canNode)
        {
            List<CanNodeObject> canNodeObjectList = new();
            foreach (CanNodeObject canNodeObject in  GetReservoir().GetSmartProducts(canNode.ModuleNr))
            {
                if (canNodeObject.CanNodeId == canNode.Id)
                {
                    canNodeObjectList.Add(canNodeObject);
                }
            }
            return canNodeObjectList;
        }

        /// <summary>
        /// The slash keeps apart pairs that would otherwise read the same, such as 1/23 and 12/3.
        /// </summary>
        private static string CrtObjectKey(int objectIndex, int subIndex)
        {
            return objectIndex + "/" + subIndex;
        }

        /// <summary>
        /// Pumpe 1/2 weisen Params 24942/24943 abweichend vom DB-SubIndex als 1/2 im Manuell-Bereich an.
        /// </summary>
        private static int GetDisplayedSubIndex(CanNodeObject canNodeObject)
        {
            if (canNodeObject.ObjectIndex == 24942)
                return 1;
            if (canNodeObject.ObjectIndex == 24943)
                return 2;
            return canNodeObject.SubIndex;
        }

        /// <summary>
        /// Looks up an existing object with the reservoir flag false. Returns null only when
        /// nothing is found and createIfNull is false. Every returned object, stored or new, has
        /// its MinValue and MaxValue overwritten, so passing empty strings clears a previous range.
        /// </summary>
        [return: MaybeNull]
        internal CanNodeObject GetCanNodeObject(CanNode canNode, ObjectIndexEnum objectIndex, int subIndex, bool createIfNull, string minValue, string maxValue)
        {
            CanNodeObject cno = GetReservoir().GetSmartProduct(objectIndex, canNode, subIndex, false);
            if (cno == null && createIfNull)
                cno = CanNodeObjectInitHelper.CrtCanNodeObject(objectIndex, canNode, subIndex);
            if (cno != null)
            {
                cno.MinValue = minValue;
                cno.MaxValue = maxValue;
            }
            return cno;
        }

        /// <summary>
        /// val = -1: delete if any available
        /// </summary>
        internal bool AlterOrDeleteCanNodeObject(CanNodeObject canNodeObject, int subIndex, int value)
        {

            // Looks up the stored object by the given object's DBKey. It then works on a clone of
            // the stored object if there is one, else of the argument, with the new subindex and
            // value.
            CanNodeObject alreadyThere = GetReservoir().GetSmartProduct(canNodeObject.DBKey, false);
            CanNodeObject newValue = CanNodeObject.Clone(alreadyThere == null ? canNodeObject : alreadyThere);
            newValue.SubIndex = subIndex;
            newValue.Value = value;
            // There are four cases. Absent with -1 does nothing and returns true. Absent with any
            // other value inserts through the base class. Present with -1 deletes the stored
            // object. Present with any other value goes through Update, which also changes the
            // reservoir's instance.
            if (alreadyThere == null)
                return newValue.Value == -1 ? true : base.Insert(newValue);
            else
                return newValue.Value == -1 ? Delete(alreadyThere, null) : Update(alreadyThere, newValue);
        }

        /// <summary>
        /// Expects candidates that share one DBKey. It reads the stored object for the first
        /// candidate's key and returns the candidate whose Value equals the stored Value. Returns
        /// null if nothing is stored or no candidate matches. An empty list throws from the
        /// indexer.
        /// </summary>
        internal CanNodeObject GetAktuellEingestellterWert(List<CanNodeObject> canNodeObjects)
        {
            CanNodeObject cno = GetReservoir().GetSmartProduct(canNodeObjects[0].DBKey, false);
            if (cno == null)
                return null;
            foreach (CanNodeObject canNodeObject in canNodeObjects)
                if (canNodeObject.Value == cno.Value)
                    return canNodeObject;
            return null;
        }
    }
}
