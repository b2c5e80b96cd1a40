/*
 * Manages the tap start venting entries of each module, each linking an empty indicator, a venting
 * valve and an optional water flushing valve. After loading, the Set methods replace those
 * references with the reservoir instances. Lookups find an entry by its empty indicator's Id or
 * bus address. Updates go to DuplicateManager when the module belongs to a domain and to
 * UpdateBase otherwise. The duplicate helpers and ContainsElementsOf compare hardware across
 * modules by bus or CAN address.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Domain;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    public class TapStartVentingCtl : SmartProductCtl
    {
        public TapStartVentingCtl(TapStartVentingFactory smartFactory, TapStartVentingReservoir smartReservoir)
            : base()
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal TapStartVentingReservoir GetReservoir()
        {
            return smartReservoir as TapStartVentingReservoir;
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen TapStartVentingCtl ", smartProduct);
            TapStartVenting tapStartVenting = (TapStartVenting)smartProduct;
            return base.Delete(tapStartVenting, preReporting);
        }

        internal override bool Update(SmartProduct smartProduct, DBKey dBKey)
        {
            // The domain decision is made per module of the entry being updated.
            if (GetDataLoader().GetDomainManager().UseDomain(smartProduct.ModuleNr))
            {
                return DuplicateManager.Instance.Update(smartProduct as TapStartVenting, dBKey);
            }
            return UpdateBase(smartProduct, dBKey);
        }

        /// <summary>
        /// Returns the first entry in the indicator's module whose indicator has the same Id, or
        /// null. emptyIndicator must not be null.
        /// </summary>
        internal TapStartVenting GetTapStartVenting(EmptyIndicator emptyIndicator)
        {
            foreach (TapStartVenting smartProduct in GetReservoir().GetSmartProducts(emptyIndicator.ModuleNr))
            {
                if (smartProduct.EmptyIndicator != null && smartProduct.EmptyIndicator.Id.Equals(emptyIndicator.Id))
                {
                    return smartProduct;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches by BusId and Number instead of Id, so it finds an entry from a hardware address
        /// alone.
        /// </summary>
        internal TapStartVenting GetTapStartVenting(short modulNr, int busIdEmptyIndicator, int numberEmptyIndicator)
        {
            foreach (TapStartVenting smartProduct in GetReservoir().GetSmartProducts(modulNr))
            {
                if (smartProduct.EmptyIndicator != null && smartProduct.EmptyIndicator.BusId.Equals(busIdEmptyIndicator) && smartProduct.EmptyIndicator.Number.Equals(numberEmptyIndicator))
                {
                    return smartProduct;
                }
            }
            return null;
        }

        internal void SetEmptyIndicator(EmptyIndicatorReservoir emptyIndicatorReservoir)
        {
            foreach (short moduleNumber in GetReservoir().GetModuleNumbers())
            {
                foreach (TapStartVenting smartProduct in GetReservoir().GetSmartProducts(moduleNumber))
                {
                    // An entry is expected to have an empty indicator, so a missing one is logged
                    // rather than skipped.
                    if (smartProduct.EmptyIndicator != null)
                    {
                        smartProduct.SetEmptyIndicator(emptyIndicatorReservoir.GetSmartProduct(smartProduct.EmptyIndicator.DBKey, logError: true));
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "TapStartVentingCtl.SetEmptyIndicator: EmptyIndicatorKeg konnte nicht geladen werden", smartProduct);
                    }
                }
            }
        }

        internal void SetVentingValve(ValveReservoir valveReservoir)
        {
            foreach (short moduleNumber in GetReservoir().GetModuleNumbers())
            {
                foreach (TapStartVenting smartProduct in GetReservoir().GetSmartProducts(moduleNumber))
                {
                    // A missing venting valve is logged, as in SetEmptyIndicator.
                    if (smartProduct.VentingValve != null)
                    {
                        smartProduct.SetVentingValve(valveReservoir.GetSmartProduct(smartProduct.VentingValve.DBKey, logError: true));
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "TapStartVentingCtl.SetVentingValve: VentingValve konnte nicht geladen werden", smartProduct);
                    }
                }
            }
        }

        internal void SetWaterFlushingValve(ValveReservoir valveReservoir)
        {
            foreach (short moduleNumber in GetReservoir().GetModuleNumbers())
            {
                foreach (TapStartVenting smartProduct in GetReservoir().GetSmartProducts(moduleNumber))
                {
                    // The water flushing valve is optional, so a missing one is skipped without
                    // logging.
                    if (smartProduct.WaterFlushingValve != null)
                    {
                        smartProduct.SetWaterFlushingValve(valveReservoir.GetSmartProduct(smartProduct.WaterFlushingValve.DBKey, logError: true));
                    }
                }
            }
        }

        internal void EnsureElementDuplicatesInDomain(Valve newValve, List<short> duplicateModules, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (newValve == null)
            {
                return;
            }
            List<Valve> list = new List<Valve>();
            // A duplicate is created only in target modules with no valve at the same BusId and
            // Number, so repeated calls do not add second copies.
            foreach (short item in duplicateModules)
            {
                if (GetDataLoader().GetValveCtl().GetValveByBus(item, newValve.BusId, newValve.Number) == null)
                {
                    DuplicateManager.Instance.CreateDuplicate(newValve, item, taltanorMessageContainer, list);
                }
            }
        }

        internal void EnsureElementDuplicatesInDomain(EmptyIndicator newEmptyIndicator, List<short> duplicateModules, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (newEmptyIndicator == null)
            {
                return;
            }
            foreach (short duplicateModule in duplicateModules)
            {
                // Same rule as the valve overload, keyed on the indicator's bus address.
                if (GetDataLoader().GetEmptyIndicatorCtl().GetEmptyIndicatorByAddress(duplicateModule, newEmptyIndicator.BusId, newEmptyIndicator.Number) == null)
                {
                    DuplicateManager.Instance.CreateEmptyIndicator(newEmptyIndicator, duplicateModule, taltanorMessageContainer);
                }
            }
        }

        internal List<Valve> GetVentingValvesAvailableToUse(short moduleNr, Valve currentVentingValve)
        {
            // Lists the VENTING valves of the module that no entry uses yet, plus the entry's
            // current valve so that an edit can keep it.
            IEnumerable<int> usedValveIds = from tapStartVenting in GetReservoir().GetSmartProducts(moduleNr)
                                            where tapStartVenting.VentingValve != null
                                            select tapStartVenting.VentingValve.Id;
            return (from valve in GetDataLoader().GetValveCtl().GetReservoir().GetSmartProducts(moduleNr)
                    where valve.Type.Equals(ValveTypeEnum.VENTING) && (!usedValveIds.Contains(valve.Id) || (currentVentingValve != null && valve.Id == currentVentingValve.Id))
                    select valve).ToList();
        }

        /// <summary>
        /// Returns true as soon as any entry in the target module shares a CAN address with one of
        /// the three elements of tapStartVenting. Elements that are null on either side are
        /// skipped.
        /// </summary>
        internal bool ContainsElementsOf(TapStartVenting tapStartVenting, short targetModuleNr)
        {
            foreach (TapStartVenting smartProduct in GetReservoir().GetSmartProducts(targetModuleNr))
            {
                if (smartProduct.WaterFlushingValve != null && tapStartVenting.WaterFlushingValve != null && smartProduct.WaterFlushingValve.EqaulCanAddress(tapStartVenting.WaterFlushingValve))
                {
                    return true;
                }
                if (smartProduct.VentingValve != null && tapStartVenting.VentingValve != null && smartProduct.VentingValve.EqaulCanAddress(tapStartVenting.VentingValve))
                {
                    return true;
                }
                if (smartProduct.EmptyIndicator != null && tapStartVenting.EmptyIndicator != null && smartProduct.EmptyIndicator.EqaulCanAddress(tapStartVenting.EmptyIndicator))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
