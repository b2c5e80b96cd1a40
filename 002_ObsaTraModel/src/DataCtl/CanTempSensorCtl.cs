/*
 * Manages CanTempSensor records with the same factory and reservoir pattern as CanSensorCtl.
 * SetCanNodes links each sensor to the reservoir's CAN node after loading. The lookups find
 * sensors by node key or by module, bus and number, and Delete logs before it deletes.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.DataCtl
{
    [Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
    public class CanTempSensorCtl : SmartProductCtl
    {
        public CanTempSensorCtl(CanTempSensorFactory smartFactory, CanTempSensorReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal CanTempSensorReservoir GetReservoir()
        {
            return smartReservoir as CanTempSensorReservoir;
        }

        /// <summary>
        /// No sensor is exempt here. A sensor with a null CanNode, or whose SetCanNode returns
        /// false for the reservoir lookup, is logged as a serious error.
        /// </summary>
        internal void SetCanNodes(CanNodeReservoir canNodeReservoir)
        {
            foreach (short mod in GetReservoir().GetModuleNumbers())
            {
                foreach (CanTempSensor canTempSensor in GetReservoir().GetSmartProducts(mod))
                {
                    bool loadSucceeded = false;
                    if (canTempSensor.CanNode != null)
                        loadSucceeded = canTempSensor.SetCanNode(canNodeReservoir.GetSmartProduct(canTempSensor.CanNode.DBKey, null));
                    if (!loadSucceeded)
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "CanTempSensorCtl.SetCanNodes: CanNode konnte nicht geladen werden", canTempSensor);
                }
            }
        }

        /// <summary>
        /// Returns an empty list for a null node. Otherwise it returns the sensors in the node's
        /// module whose CanNode DBKey equals the node's key.
        /// </summary>
        internal List<CanTempSensor> GetCanTempSensor(CanNode canNode)
        {
            if (canNode == null)
                return new List<CanTempSensor>();
            return GetReservoir().GetSmartProducts(canNode.ModuleNr).FindAll(delegate (CanTempSensor x) { return x.CanNode != null && x.CanNode.DBKey.Equals(canNode.DBKey); });
        }

        /// <summary>
        /// Returns null for a null node or when no sensor has that key and number.
        /// </summary>
        internal CanTempSensor GetCanTempSensor(CanNode canNode, int number)
        {
            if (canNode == null)
                return null;
            return GetReservoir().GetSmartProducts(canNode.ModuleNr).Find(delegate (CanTempSensor x) { return x.CanNode != null && x.CanNode.DBKey.Equals(canNode.DBKey) && x.Number == number; });
        }

        /// <summary>
        /// Logs the start at BASIC level and casts to CanTempSensor, which throws
        /// InvalidCastException for any other product type. The base class then does the deletion.
        /// </summary>
        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen CanTempSensor ", smartProduct);
            CanTempSensor canTempSensor = (CanTempSensor)smartProduct;
            return base.Delete(canTempSensor, preReporting);
        }

        /// <summary>
        /// Requires a CAN node reference rather than a bus address flag. Returns null when no
        /// sensor matches the module, bus and number.
        /// </summary>
        internal CanTempSensor GetCanTempSensorByBus(short modulNr, int busId, int number)
        {
            return GetReservoir().GetSmartProducts(modulNr).Find(delegate (CanTempSensor x) { return x.CanNode != null && x.BusId == busId && x.Number == number && x.ModuleNr == modulNr; });
        }

        internal List<CanTempSensor> GetCanTempSensors(CanNode canNode)
        {
            if (canNode == null)
                return new List<CanTempSensor>();
            return GetReservoir().GetSmartProducts(canNode.ModuleNr).FindAll(delegate (CanTempSensor x) { return x.CanNode != null && x.CanNode.DBKey.Equals(canNode.DBKey); });
        }
    }
}
