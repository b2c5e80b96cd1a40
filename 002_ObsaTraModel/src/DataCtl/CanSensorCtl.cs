/*
 * Manages CanSensor records through a factory and a reservoir. After loading, the Set methods
 * replace each sensor's CAN node and signal valve references with the reservoir's instances. The
 * lookups find sensors by node key or by module, bus and number. A subscriber sensor points to a
 * source sensor in another module, and FindLeadModuleShareSources uses the domain manager's lead
 * module to reach those sources. Updates go through DuplicateManager when the module uses a
 * domain, otherwise through the base update.
 */
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Domain;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ObsaTra.Model.DataCtl
{
    public class CanSensorCtl : SmartProductCtl
    {
        private readonly CanNodeObjectInitHelper CanNodeObjectInitHelper = new();

        public CanSensorCtl(CanSensorFactory smartFactory, CanSensorReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal CanSensorReservoir GetReservoir()
        {
            return smartReservoir as CanSensorReservoir;
        }

        /// <summary>
        /// Returns false for null. If the data loader has no pressure controller controller, the
        /// null-conditional gives null, which is not true, so the sensor counts as deletable.
        /// Otherwise it is deletable unless a pressure controller uses it.
        /// </summary>
        internal bool CanDelete(CanSensor canSensor)
        {
            if (canSensor == null)
                return false;
            return GetDataLoader().GetPressureControllerCtl()?.IsUsedByPressureController(canSensor) != true;
        }

        /// <summary>
        /// Returns false when no pressure controller controller exists.
        /// </summary>
        internal bool IsAddressFixedByPressureController(CanSensor canSensor)
        {
            return GetDataLoader().GetPressureControllerCtl()?.IsPressureSensorOfPressureController(canSensor) ?? false;
        }

        /// <summary>
        /// A sensor without its own CAN node counts as loaded. A sensor with its own node is logged
        /// as a serious error if its reference is null or SetCanNode rejects the reservoir lookup
        /// by DBKey. The loop then continues with the next sensor.
        /// </summary>
        internal void SetCanNodes(CanNodeReservoir canNodeReservoir)
        {
            foreach (short mod in GetReservoir().GetModuleNumbers())
            {
                foreach (CanSensor canSensor in GetReservoir().GetSmartProducts(mod))
                {
                    bool loadSucceeded = false;
                    if (!canSensor.HasOwnCanNode)
                        loadSucceeded = true;
                    else if (canSensor.CanNode != null)
                        loadSucceeded = canSensor.SetCanNode(canNodeReservoir.GetSmartProduct(canSensor.CanNode.DBKey, null));
                    if (!loadSucceeded)
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "CanSensorCtl.SetCanNodes: CanNode konnte nicht geladen werden", canSensor);
                }
            }
        }

        internal List<CanSensor> GetCanSensor(CanNode canNode)
        {
            if (canNode == null)
                return new List<CanSensor>();
            // Matches sensors in the node's module by the node's DBKey. Returns an empty list for
            // a null node or when nothing matches.
            return GetReservoir().GetSmartProducts(canNode.ModuleNr).FindAll(delegate (CanSensor x) { return x.CanNode != null && x.CanNode.DBKey.Equals(canNode.DBKey); });
        }

        [return: MaybeNull]
        internal CanSensor GetCanSensor(CanNode canNode, int number)
        {
            if (canNode == null)
                return null;
            // Uses the same key match plus the sensor number. Returns null for a null node or when
            // no sensor matches.
            return GetReservoir().GetSmartProducts(canNode.ModuleNr).Find(delegate (CanSensor x) { return x.CanNode != null && x.CanNode.DBKey.Equals(canNode.DBKey) && x.Number == number; });
        }

        internal CanSensor GetCanSensorByBus(short modulNr, int busId, int number)
        {
            // Matches by bus address, not by node key, so only sensors with HasBusAddress set can
            // be found. Returns null if none match.
            return GetReservoir().GetSmartProducts(modulNr).Find(delegate (CanSensor x) { return x.HasBusAddress && x.BusId == busId && x.Number == number && x.ModuleNr == modulNr; });
        }

        [return: MaybeNull]
        internal CanSensor GetPressureSensor(CanNode canNode, int number)
        {
            if (canNode == null)
                return null;
            // Looks up by the node's module, bus and number, not by its DBKey. A found sensor that
            // MuxCanSensor.IsPressure rejects gives null.
            CanSensor canSensor = GetCanSensorByBus(canNode.ModuleNr, canNode.BusId, number);
            if (canSensor == null || !MuxCanSensor.IsPressure(canSensor))
                return null;
            return canSensor;
        }

        /// <summary>
        /// A non-subscriber is its own source. For a subscriber, the method searches its
        /// SourceModuleNr for a non-subscriber with a CAN node and the same BusId and Number, and
        /// returns null if there is none.
        /// </summary>
        [return: MaybeNull]
        internal CanSensor GetShareSource(CanSensor canSensor)
        {
            if (canSensor == null)
                return null;
            if (!canSensor.IsSubscriber)
                return canSensor;

            return GetReservoir().GetSmartProducts(canSensor.SourceModuleNr).Find(delegate (CanSensor x) { return !x.IsSubscriber && x.CanNode != null && x.BusId == canSensor.BusId && x.Number == canSensor.Number; });
        }

        /// <summary>
        /// Handles only nodes marked DoNotTouch. If the domain manager's module for this module and
        /// bus is negative or this same module, the result is empty. For each number with no local
        /// sensor on this bus, the lead module's sensor is resolved to its share source. Example:
        /// for numbers 1 and 2 with only 1 present here, at most the source for 2 is returned.
        /// </summary>
        internal List<CanSensor> FindLeadModuleShareSources(CanNode canNode, params int[] numbers)
        {
            List<CanSensor> result = new();
            if (canNode == null || !canNode.DoNotTouch)
                return result;

            int leadModuleNr = GetDataLoader().GetDomainManager().WhoHasTheTouch(canNode.ModuleNr, canNode.BusId);
            if (leadModuleNr < 0 || leadModuleNr == canNode.ModuleNr)
                return result;

            foreach (int number in numbers)
            {
                if (GetCanSensorByBus(canNode.ModuleNr, canNode.BusId, number) != null)
                    continue; // Missing-Modul hat bereits eigenen Sensor

                // If leadSensor is null, GetShareSource returns null and the number is skipped.
                CanSensor leadSensor = GetCanSensorByBus((short)leadModuleNr, canNode.BusId, number);
                CanSensor source = GetShareSource(leadSensor);
                if (source != null)
                    result.Add(source);
            }
            return result;
        }

        internal List<CanSensor> GetCanSensors(CanNode canNode)
        {
            if (canNode == null)
                return new List<CanSensor>();
            return GetReservoir().GetSmartProducts(canNode.ModuleNr).FindAll(delegate (CanSensor x) { return x.CanNode != null && x.CanNode.DBKey.Equals(canNode.DBKey); });
        }

        /// <summary>
        /// In modules that use a domain, the update goes through DuplicateManager with the product
        /// cast to CanSensor. Other modules use UpdateBase.
        /// </summary>
        internal override bool Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (GetDataLoader().GetDomainManager().UseDomain(smartProduct.ModuleNr))
                return DuplicateManager.Instance.Update(smartProduct as CanSensor, dbKey);
            else
                return UpdateBase(smartProduct, dbKey);
        }
        /// <summary>
        /// Skips sensors that already hold the NoSignalOutput placeholder. An empty DBKey is
        /// replaced by the placeholder, otherwise the reservoir's valve replaces the reference. If
        /// the valve cannot be found, the method logs an SQL statement that clears the column in
        /// the module's config database and uses the placeholder.
        /// </summary>
        internal void SetWarnSignValve(ValveReservoir valveReservoir)
        {
            foreach (short mod in GetReservoir().GetModuleNumbers())
            {
                foreach (CanSensor canSensor in GetReservoir().GetSmartProducts(mod))
                {
                    if (canSensor.WarnSignValve != SysPlaceholder.NoSignalOutput)
                    {
                        if (canSensor.WarnSignValve.DBKey.IsEmpty)
                            canSensor.SetWarnSignValve(SysPlaceholder.NoSignalOutput);
                        else
                        {
                            Valve val = valveReservoir.GetSmartProduct(canSensor.WarnSignValve.DBKey, true);
                            if (val == null)
                                LogWriter.Instance.LogErrorAndSolution(MessageType.ERROR_SERIOUS,
                                    "CanSensorCtl.SetWarnSignValve: Valve " + canSensor.WarnSignValve.DBKey.Description + " konnte nicht geladen werden",
                                    "UPDATE CanSensors SET warnSignValveId = NULL WHERE warnSignValveId =" + canSensor.WarnSignValve.DBKey.Key1.KeyInt32, smartFactory.GetConnectionString(canSensor.ModuleNr, DbId.CONFIG_MODULE));
                            canSensor.SetWarnSignValve(val == null ? SysPlaceholder.NoSignalOutput : val);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Repeats the steps of SetWarnSignValve for the error signal valve and its own column.
        /// </summary>
        internal void SetErrorSignValve(ValveReservoir valveReservoir)
        {
            foreach (short mod in GetReservoir().GetModuleNumbers())
            {
                foreach (CanSensor canSensor in GetReservoir().GetSmartProducts(mod))
                {
                    if (canSensor.ErrorSignValve != SysPlaceholder.NoSignalOutput)
                    {
                        if (canSensor.ErrorSignValve.DBKey.IsEmpty)
                            canSensor.SetErrorSignValve(SysPlaceholder.NoSignalOutput);
                        else
                        {
                            Valve val = valveReservoir.GetSmartProduct(canSensor.ErrorSignValve.DBKey, true);
                            if (val == null)
                                LogWriter.Instance.LogErrorAndSolution(MessageType.ERROR_SERIOUS,
                                    "CanSensorCtl.SetErrorSignValve: Valve " + canSensor.ErrorSignValve.DBKey.Description + " konnte nicht geladen werden",
                                    "UPDATE CanSensors SET errorSignValveId = NULL WHERE errorSignValveId =" + canSensor.ErrorSignValve.DBKey.Key1.KeyInt32, smartFactory.GetConnectionString(canSensor.ModuleNr, DbId.CONFIG_MODULE));
                            canSensor.SetErrorSignValve(val == null ? SysPlaceholder.NoSignalOutput : val);
                        }
                    }
                }
            }
        }
    }
}
