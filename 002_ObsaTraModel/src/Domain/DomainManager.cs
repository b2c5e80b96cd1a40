/*
 * Groups modules that share a CAN bus domain and gathers, updates and reconciles the hardware
 * records those modules hold in common. Most queries first resolve a module's bus domain number
 * from the CanDomain rows with GetBusDomainNr. They then expand it into a sorted list of module
 * numbers with GetActDomainModuleNumbers or GetDomainModuleNumbers, collect the matching products
 * from each module's reservoir through the current DataLoader, and sort the result by module and
 * number. On top of these queries sit write operations that copy a changed CanNode to its partner
 * modules, decide which module owns a shared CanNode by setting or clearing DoNotTouch, and create
 * duplicates for newly found nodes. The class keeps no fields; all data is read from and written
 * back through the loader's controllers, and the constructor renumbers the domain names once.
 */
namespace ObsaTra.Model.Domain
{
    #region using

    using ObsaTra.DataManager;
    using ObsaTra.Model.Components;
    using ObsaTra.Model.Data;
    using ObsaTra.Model.DataCtl;
    using ObsaTra.Model.Mux;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    #endregion

    /// <summary>
    /// Constructing an instance may write to the CanDomainNames and CanDomains tables, because the
    /// constructor renumbers the bus domains before any query runs.
    /// </summary>
    public class DomainManager
    {
        #region Constructor

        public DomainManager()
        {
            // Renumbering first means every later lookup by BusDomain sees the compacted numbers
            // 1, 2, 3 and so on.
            ResetDomainNumbers();
        }

        #endregion


        #region Methodes

        /// <summary>
        /// True only when a CanDomain controller exists and holds at least one row. This form asks
        /// whether domains are configured at all; the overload below asks about one module.
        /// </summary>
        private bool UseDomain()
        {
            return DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl() != null 
                    && DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl().GetReservoir().GetSmartProducts().Count > 0;
        }

        /// <summary>
        /// A module takes part in a domain only if a CanDomain row names it. GetBusDomainNr returns
        /// -1 otherwise, including when no CanDomain controller is loaded.
        /// </summary>
        internal bool UseDomain(short moduleNr)
        {
            return GetBusDomainNr(moduleNr) != -1;
        }

        /// <summary>
        /// Collects every CanNode of every module in actModuleNr's domain, leaving out the module's
        /// own nodes when incActModule is false. Several modules can hold a node with the same
        /// BusId, so one physical node may appear once per module, ordered by module and then
        /// BusId.
        /// </summary>
        internal List<CanNode> GetDomainCanNodes(short actModuleNr, Boolean incActModule)
        {
            List<CanNode> toReturn = new List<CanNode>();
            foreach (short moduleNr in GetActDomainModuleNumbers(actModuleNr, incActModule))
            {
                foreach
                    (
                        CanNode canNode
                        in DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl().GetReservoir().GetSmartProducts(moduleNr)
                    )
                {
                    toReturn.Add(canNode);
                }
            }
            return toReturn.OrderBy(x => x.ModuleNr).ThenBy(x => x.BusId).ToList();
        }

        /// <summary>
        /// Returns circuit boards offered by the other modules of the domain. It keeps only boards
        /// whose CanNode is set and not DoNotTouch, and at most one board per BusId. Because the
        /// module list is sorted, the lowest module number wins. Example: modules 2 and 5 both have
        /// an editable board on BusId 7, so for actModuleNr 1 only module 2's board is kept.
        /// </summary>
        internal List<CircuitBoard> GetProvidetDomainCircuitBoards(short actModuleNr)
        {
            List<CircuitBoard> toReturn = new List<CircuitBoard>();

            foreach (short moduleNr in GetActDomainModuleNumbers(actModuleNr)) // Alle außer actModuleNr
            {
                // The single-argument overload used here always includes actModuleNr, so the own
                // module is skipped explicitly.
                if (moduleNr != actModuleNr)
                {
                    foreach (CircuitBoard circuitBoard in DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl().GetReservoir().GetSmartProducts(moduleNr))
                    {
                        if (circuitBoard.CanNode != null &&
                            !circuitBoard.CanNode.DoNotTouch &&
                            !toReturn.Any(x => x.CanNode != null && x.CanNode.BusId == circuitBoard.CanNode.BusId)
                            )
                        {
                            toReturn.Add(circuitBoard);
                        }
                    }
                }
            }

            // Every kept board has a CanNode, so sorting by CanNode.BusId cannot dereference a
            // null node.
            return toReturn.OrderBy(x => x.ModuleNr).ThenBy(x => x.CanNode.BusId).ToList();
        }

        /// <summary>
        /// Follows the same pattern for tap start ventings of the other domain modules, but without
        /// any filter or de-duplication. The sort reads EmptyIndicator.BusId, so each returned item
        /// must have an EmptyIndicator or the sort throws.
        /// </summary>
        internal List<TapStartVenting> GetProvidetDomainTapStartVentings(short actModuleNr)
        {
            List<TapStartVenting> toReturn = new List<TapStartVenting>();

            foreach (short moduleNr in GetActDomainModuleNumbers(actModuleNr)) // Alle außer actModuleNr
            {
                if (moduleNr != actModuleNr)
                {
                    foreach (TapStartVenting tapStartVenting in DataLoaderFactory.Instance.GetDataLoader().GetTapStartVentingCtl().GetReservoir().GetSmartProducts(moduleNr))
                    {
                        toReturn.Add(tapStartVenting);
                    }
                }
            }

            return toReturn.OrderBy(x => x.ModuleNr).ThenBy(x => x.EmptyIndicator.BusId).ToList();
        }

        /// <summary>
        /// Searches all domain modules, including the valve's own, for the TapLayout whose Valve
        /// has the same DBKey as duplicateValve. If several match, the one from the lowest module
        /// number is returned. When none matches, a serious error is logged and null is returned,
        /// so callers must handle null.
        /// </summary>
        internal TapLayout GetTapLayout(Valve duplicateValve)
        {
            List<TapLayout> tapLayouts = GetDomainTapLayouts(duplicateValve.ModuleNr, true).Where(x => x.Valve != null && x.Valve.DBKey.Equals(duplicateValve.DBKey)).ToList();

            if (tapLayouts.Count == 0)
            {
                // The {0} placeholder of the message template is filled by plain string
                // replacement with the valve's technical description.
                String msg = Ausgabetexte.MissingThing_i.Replace("{0}", "TapLayout for " + duplicateValve.GetTechnicalDescription());
                
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, msg);

                return null;
            }

            return tapLayouts[0];
        }

        #region ActDomainModuleNumbers

        /// <summary>
        /// Bestimmt die Dublikatsmodule der aktuellen Domäne (actModuleNr), wobei actModuleNr selbst enthalten ist.
        /// </summary>
        /// <returns></returns>
        internal List<short> GetActDomainModuleNumbers(short actModuleNr)
        {
            List<short> toReturn = new List<short>();

            // The own module is always in the result. The loop skips it, so it is not listed twice
            // if GetModules also yields it.
            toReturn.Add(actModuleNr);

            if (DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl() != null)
            {
                // When the module has no CanDomain row, GetModules receives -1 as the domain
                // number.
                foreach 
                    (
                        short moduleNr 
                        in DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl().GetModules(GetBusDomainNr(actModuleNr), DataLoaderFactory.Instance.GetModuls())
                    )
                {
                    if (moduleNr != actModuleNr)
                    {
                        toReturn.Add(moduleNr);
                    }
                }
            }

            // Sorting makes every caller walk modules in ascending order.
            // GetProvidetDomainCircuitBoards relies on this for its lowest-module-wins rule.
            // Example: own module 4 with partners 6 and 2 yields 2, 4, 6.
            toReturn.Sort();
            return toReturn;
        }

        /// <summary>
        /// Bestimmt die Dublikatsmodule der aktuellen Domäne (aber nur wenn incActModule == true aktuelles Module selbst).
        /// </summary>
        /// <returns></returns>
        internal List<short> GetActDomainModuleNumbers(short moduleNr, Boolean incActModule)
        {
            List<short> toReturn = new List<short>();

            // Unlike the overload above, the own module is added only on request. The loop still
            // skips it, so with incActModule false the list holds partner modules only and can be
            // empty.
            if (incActModule)
            {
                toReturn.Add(moduleNr);
            }

            if (DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl() != null)
            {
                foreach
                    (
                        short tmpModuleNr
                        in DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl().GetModules(GetBusDomainNr(moduleNr), DataLoaderFactory.Instance.GetModuls())
                    )
                {
                    if (tmpModuleNr != moduleNr)
                    {
                        toReturn.Add(tmpModuleNr);
                    }
                }
            }

            toReturn.Sort();
            return toReturn;
        }

        #endregion

        /// <summary>
        /// Lists the modules of a known bus domain number by reading CanDomain rows directly
        /// instead of starting from a module. Returns an empty list when no CanDomain controller
        /// exists or no row carries that number.
        /// </summary>
        private List<short> GetDomainModuleNumbers(int busDomain)
        {
            List<short> toReturn = new List<short>();

            if (DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl() != null)
            {
                foreach 
                    (
                        CanDomain canDomain 
                        in DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl().GetReservoir().GetSmartProducts().Where(x => x.BusDomain.Equals(busDomain))
                    )
                {
                    toReturn.Add(canDomain.ModuleId);
                }
            }
            toReturn.Sort();
            return toReturn;
        }

        /// <summary>
        /// Gibt die zugehörige BusDomain oder -1 zurück.
        /// </summary>
        internal int GetBusDomainNr(short moduleNr)
        {
            // -1 means no domain, and it is the value UseDomain(short) tests for.
            int toReturn = -1;

            if (DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl() != null)
            {
                // Only the first CanDomain row naming the module is used.
                CanDomain canDomain = DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl().GetReservoir().GetSmartProducts().Find(x => x.ModuleId.Equals(moduleNr));
                if (canDomain != null)
                {
                    toReturn = canDomain.BusDomain;
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Soll vor allen anderen Flowcountern aufgerufen werden!
        /// </summary>
        internal void SetModuleDomainStateFlowCounter()
        {
            // Sets each flow counter's usability from its current mode, using the single-counter
            // overload below.
            foreach (FlowCounter flowCounter in DataLoaderFactory.Instance.GetDataLoader().GetFlowCounterCtl().GetSmartReservoir().GetSmartProducts<FlowCounter>(true))
            {
                SetModuleDomainStateFlowCounter(flowCounter);
            }
        }

        /// <summary>
        /// Diese Mehztode wird nur benötigt, wenn der Mode eines Flowcounters wechselt!
        /// </summary>
        internal void SetModuleDomainStateFlowCounter(FlowCounter flowCounter)
        {
            // A null counter is ignored without logging.
            if (flowCounter == null)
            {
                return;
            }
            FlowCounterModeEnum mode = DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl().GetFlowCounterMode(flowCounter);

            // The mode comes from the tap layouts. VALVE selects multi usability on the counter's
            // ModuleDomainState, and every other mode selects single usability.
            if (mode == FlowCounterModeEnum.VALVE)
            {
                flowCounter.GetModuleDomainState().SetUsabilityMulti();
            }
            else
            {
                flowCounter.GetModuleDomainState().SetUsabilitySingle();
            }
        }

        /// <summary>
        /// Builds the domain name list: a 'not set' entry with BusDomain 0 and ModuleNr 0, then all
        /// stored CanDomainName rows. The entry is put first only when incNotSet is true. When no
        /// names exist or no controller is loaded, the entry is returned alone regardless of
        /// incNotSet, so the list is never empty.
        /// </summary>
        internal List<CanDomainName> GetDomains(Boolean incNotSet)
        {
            List<CanDomainName> toReturn = new List<CanDomainName>();
            
            // BusDomain 0 lies below the numbers ResetDomainNumbers assigns, which start at 1.
            CanDomainName canDomainNameNotSet = new CanDomainName();
            canDomainNameNotSet.Name = Ausgabetexte.NotSet;
            canDomainNameNotSet.ModuleNr = 0;
            canDomainNameNotSet.BusDomain = 0;

            if(
                DataLoaderFactory.Instance.GetDataLoader().GetCanDomainNameCtl() != null
                && DataLoaderFactory.Instance.GetDataLoader().GetCanDomainNameCtl().GetReservoir().GetSmartProducts().Count != 0
                )
            {
                if (incNotSet)
                {
                    toReturn.Add(canDomainNameNotSet);
                }

                toReturn.AddRange(DataLoaderFactory.Instance.GetDataLoader().GetCanDomainNameCtl().GetReservoir().GetSmartProducts());
            }
            else
            {
                toReturn.Add(canDomainNameNotSet);
            }
            return toReturn;
        }

        /// <summary>
        /// Narrows the domain's flow counters, across all modules including canNode's own, to those
        /// on canNode's BusId. canNode must not be null.
        /// </summary>
        internal List<FlowCounter> GetDomainFlowCounters(CanNode canNode)
        {
            return GetDomainFlowCounters(canNode.ModuleNr, true).Where(x => x.BusId.Equals(canNode.BusId)).ToList();
        }

        internal List<ScaleDoorSensor> GetDomainScaleDoorSensors(CanNode canNode)
        {
            return GetDomainScaleDoorSensors(canNode.ModuleNr, true).Where(x => x.BusId.Equals(canNode.BusId)).ToList();
        }

        /// <summary>
        /// The BusId filter comes from the busId argument, while canNode supplies only the module.
        /// A null canNode yields an empty list, and incBarrelSwitch is passed on to the
        /// EmptyIndicator reservoir.
        /// </summary>
        internal List<EmptyIndicator> GetDomainEmptyIndicators(CanNode canNode, Int32 busId, Boolean incBarrelSwitch)
        {
            if (canNode == null)
            {
                return new List<EmptyIndicator>();
            }
            return GetDomainEmptyIndicators(canNode.ModuleNr, true, incBarrelSwitch).Where(x => x.BusId.Equals(busId)).ToList();
        }

        /// <summary>
        /// A null canNode yields an empty list instead of throwing.
        /// </summary>
        internal List<Valve> GetDomainValves(CanNode canNode)
        {
            if (canNode == null)
            {
                return new List<Valve>();
            }
            return GetDomainValves(canNode.ModuleNr, true).Where(x => x.BusId.Equals(canNode.BusId)).ToList();
        }

        [Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. " +
            "Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
        internal List<CanTempSensor> GetDomainTempSensors(CanNode canNode)
        {
            // Uses the same BusId narrowing as the CanNode overloads above. canNode must not be
            // null.
            return GetDomainTempSensors(canNode.ModuleNr, true).Where(x => x.BusId.Equals(canNode.BusId)).ToList();
        }

        /// <summary>
        /// Takes a module number and bus id directly, so the caller's product does not need a
        /// CanNode reference.
        /// </summary>
        internal List<CanSensor> GetDomainCanSensors(Int16 moduleNr, int busId)
        {
            return GetDomainCanSensors(moduleNr, true).Where(x => x.BusId.Equals(busId)).ToList();
        }

        internal List<CanFailureInputs> GetDomainFailureInputSensors(Int16 moduleNr, int busId)
        {
            return GetDomainFailureInputSensors(moduleNr, true).Where(x => x.BusId.Equals(busId)).ToList();
        }

        /// <summary>
        /// This is the pattern of the per-type collectors that follow: expand to the domain's
        /// modules, append each module's products, then order by module and then Number.
        /// </summary>
        internal List<Valve> GetDomainValves(Int16 actModuleNr, bool incActModule)
        {
            List<Valve> toReturn = new List<Valve>();

            foreach (short moduleNr in GetActDomainModuleNumbers(actModuleNr, incActModule))
            {
                foreach (Valve valve in DataLoaderFactory.Instance.GetDataLoader().GetValveCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    toReturn.Add(valve);
                }
            }

            return toReturn.OrderBy(x => x.ModuleNr).ThenBy(x => x.Number).ToList();
        }

        /// <summary>
        /// Selects by domain name rather than by module. With domains configured, it gathers the
        /// valves of every module whose CanDomain row carries the name's BusDomain; otherwise it
        /// falls back to the active module's valves. The result is not sorted, and the 'not set'
        /// entry from GetDomains matches only CanDomain rows with BusDomain 0.
        /// </summary>
        internal List<Valve> GetDomainValves(CanDomainName canDomainName)
        {
            List<Valve> toReturn = new List<Valve>();

            // The check goes through the DomainManager held by the loader, not through this
            // instance.
            if (DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().UseDomain())
            {
                foreach (CanDomain canDomain in DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl().GetReservoir().GetSmartProducts().Where(x => x.BusDomain.Equals(canDomainName.BusDomain)))
                {
                    toReturn.AddRange(DataLoaderFactory.Instance.GetDataLoader().GetValveCtl().GetReservoir().GetSmartProducts(canDomain.ModuleId));
                }
            }
            else
            {
                toReturn.AddRange(DataLoaderFactory.Instance.GetDataLoader().GetValveCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()));
            }
            return toReturn;
        }

        internal List<ScaleDoorSensor> GetDomainScaleDoorSensors(Int16 actModuleNr, bool incActModule)
        {
            List<ScaleDoorSensor> toReturn = new List<ScaleDoorSensor>();

            foreach (short moduleNr in GetActDomainModuleNumbers(actModuleNr, incActModule))
            {
                foreach (ScaleDoorSensor scaleDoorSensor in DataLoaderFactory.Instance.GetDataLoader().GetScaleDoorSensorCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    toReturn.Add(scaleDoorSensor);
                }
            }

            return toReturn.OrderBy(x => x.ModuleNr).ThenBy(x => x.Number).ToList();
        }

        internal List<Scale> GetDomainScales(Int16 actModuleNr, bool incActModule)
        {
            List<Scale> toReturn = new List<Scale>();

            foreach (short moduleNr in GetActDomainModuleNumbers(actModuleNr, incActModule))
            {
                foreach (Scale scale in DataLoaderFactory.Instance.GetDataLoader().GetScaleCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    toReturn.Add(scale);
                }
            }

            return toReturn.OrderBy(x => x.ModuleNr).ThenBy(x => x.Number).ToList();
        }

        /// <summary>
        /// Scale doors are ordered by Id within each module, while the other collectors use Number.
        /// </summary>
        internal List<ScaleDoor> GetDomainScaleDoors(Int16 actModuleNr, bool incActModule)
        {
            List<ScaleDoor> toReturn = new List<ScaleDoor>();

            foreach (short moduleNr in GetActDomainModuleNumbers(actModuleNr, incActModule))
            {
                foreach (ScaleDoor scaleDoor in DataLoaderFactory.Instance.GetDataLoader().GetScaleDoorCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    toReturn.Add(scaleDoor);
                }
            }

            return toReturn.OrderBy(x => x.ModuleNr).ThenBy(x => x.Id).ToList();
        }

        internal List<CanFailureInputs> GetDomainFailureInputSensors(Int16 actModuleNr, bool incActModule)
        {
            List<CanFailureInputs> toReturn = new List<CanFailureInputs>();

            foreach (short moduleNr in GetActDomainModuleNumbers(actModuleNr, incActModule))
            {
                foreach (CanFailureInputs canFailureInput in DataLoaderFactory.Instance.GetDataLoader().GetCanFailureInputCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    toReturn.Add(canFailureInput);
                }
            }

            return toReturn.OrderBy(x => x.ModuleNr).ThenBy(x => x.Number).ToList();
        }

        [Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. " +
            "Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
        internal List<CanTempSensor> GetDomainTempSensors(Int16 actModuleNr, bool incActModule)
        {
            List<CanTempSensor> toReturn = new List<CanTempSensor>();

            foreach (short moduleNr in GetActDomainModuleNumbers(actModuleNr, incActModule))
            {
                foreach (CanTempSensor canTempSensor in DataLoaderFactory.Instance.GetDataLoader().GetCanTempSensorCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    toReturn.Add(canTempSensor);
                }
            }

            return toReturn.OrderBy(x => x.ModuleNr).ThenBy(x => x.Number).ToList();
        }

        internal List<CanSensor> GetDomainCanSensors(Int16 actModuleNr, bool incActModule)
        {
            List<CanSensor> toReturn = new List<CanSensor>();

            foreach (short moduleNr in GetActDomainModuleNumbers(actModuleNr, incActModule))
            {
                foreach (CanSensor canSensor in DataLoaderFactory.Instance.GetDataLoader().GetCanSensorCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    toReturn.Add(canSensor);
                }
            }

            return toReturn.OrderBy(x => x.ModuleNr).ThenBy(x => x.Number).ToList();
        }

        internal List<EmptyIndicator> GetDomainEmptyIndicators(Int16 actModuleNr, bool incActModule, Boolean incBarrelSwitch)
        {
            List<EmptyIndicator> toReturn = new List<EmptyIndicator>();

            foreach (short moduleNr in GetActDomainModuleNumbers(actModuleNr, incActModule))
            {
                // The EmptyIndicator reservoir takes incBarrelSwitch directly, so each module's
                // list is appended in one step.
                toReturn.AddRange(DataLoaderFactory.Instance.GetDataLoader().GetEmptyIndicatorCtl().GetReservoir().GetSmartProducts(moduleNr, incBarrelSwitch));
            }

            return toReturn.OrderBy(x => x.ModuleNr).ThenBy(x => x.Number).ToList();
        }

        internal List<FlowCounter> GetDomainFlowCounters(Int16 actModuleNr, bool incActModule)
        {
            List<FlowCounter> toReturn = new List<FlowCounter>();

            foreach (short moduleNr in GetActDomainModuleNumbers(actModuleNr, incActModule))
            {
                foreach (FlowCounter flowCounter in DataLoaderFactory.Instance.GetDataLoader().GetFlowCounterCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    toReturn.Add(flowCounter);
                }
            }

            return toReturn.OrderBy(x => x.ModuleNr).ThenBy(x => x.Number).ToList();
        }

        /// <summary>
        /// Works like GetDomainValves(CanDomainName): all modules of the named domain, or the
        /// active module when domains are not in use, with no sorting.
        /// </summary>
        internal List<TapLayout> GetDomainTapLayouts(CanDomainName canDomainName)
        {
            List<TapLayout> toReturn = new List<TapLayout>();

            if (DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().UseDomain())
            {
                foreach (CanDomain canDomain in DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl().GetReservoir().GetSmartProducts().Where(x => x.BusDomain.Equals(canDomainName.BusDomain)))
                {
                    toReturn.AddRange(DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl().GetReservoir().GetSmartProducts(canDomain.ModuleId));
                }
            }
            else
            {
                toReturn.AddRange(DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()));
            }
            return toReturn;
        }

        internal List<TapLayout> GetDomainTapLayouts(Int16 actModuleNr, bool incActModule)
        {
            List<TapLayout> toReturn = new List<TapLayout>();

            foreach (short moduleNr in GetActDomainModuleNumbers(actModuleNr, incActModule))
            {
                foreach (TapLayout tapLayout in DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    toReturn.Add(tapLayout);
                }
            }

            // Only ordered by module. OrderBy is a stable sort, so the reservoir order is kept
            // within each module.
            return toReturn.OrderBy(x => x.ModuleNr).ToList();
        }

        internal List<TapStartVenting> GetDomainTapStartVenting(Int16 actModuleNr, Boolean incActModule)
        {
            List<TapStartVenting> toReturn = new List<TapStartVenting>();

            foreach (short moduleNr in GetActDomainModuleNumbers(actModuleNr, incActModule))
            {
                foreach (TapStartVenting tapStartVenting in DataLoaderFactory.Instance.GetDataLoader().GetTapStartVentingCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    toReturn.Add(tapStartVenting);
                }
            }

            // Like tap layouts, ventings keep reservoir order within each module.
            return toReturn.OrderBy(x => x.ModuleNr).ToList();
        }

        /// <summary>
        /// For each given tap key, looks up the stored key with the same DBKey, copies the given
        /// values into it, and then writes the given key under its DBKey. Keys without a stored
        /// match are skipped silently.
        /// </summary>
        internal void UpdateDomainTapKeys(List<TapKey> tapKeysDomain)
        {
            var tapKeyCtl = GetDataLoader().GetTapKeyCtl();
            foreach (TapKey tapKey in tapKeysDomain)
            {
                TapKey duplikat = tapKeyCtl.GetReservoir().GetSmartProduct(tapKey.DBKey, true);

                if (duplikat != null)
                {
                    duplikat.Update(tapKey);
                    tapKeyCtl.Update(tapKey, tapKey.DBKey);
                }
            }
        }

        internal void UpdateDomainKeys(List<Key> keysDomain)
        {
            // GetKeyCtl is called with null. Otherwise this mirrors UpdateDomainTapKeys for plain
            // keys.
            var keyCtl = GetDataLoader().GetKeyCtl(null);
            foreach (Key key in keysDomain)
            {
                Key duplikat = keyCtl.GetReservoir().GetSmartProduct(key.DBKey, true);

                if (duplikat != null)
                {
                    duplikat.Update(key);
                    keyCtl.Update(key, key.DBKey);
                }
            }
        }

        /// <summary>
        /// Wird nur aufgerufen wenn die newCanNodeType-Instanz auch wirklich an der DB-Update teilnehmen kann (isCanNodeEditable = true)!
        /// </summary>
        internal void UpdateCanNode(CanNode oldCanNode, CanNode newCanNode)
        {
            // Nothing happens when either node is null, the old node's module has no domain, or
            // the old node is a display or main-module node.
            if (newCanNode == null || oldCanNode == null || !this.UseDomain(oldCanNode.ModuleNr) || oldCanNode.IsDisplay() || oldCanNode.IsMainModule())
            {
                return;
            }

            // Reaching this point with a DoNotTouch node means the caller could not edit it. The
            // case is logged as a serious internal error and nothing is written.
            if (oldCanNode.DoNotTouch)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Interner Fehler: Der DomainManager.UpdateCanNode() ist aufgerufen worden, obwohl der Aufrufer nicht den CanNode editieren kann!");
                return;
            }

            // The old BusId and module are captured before any node is updated, so the matching
            // set is fixed by the values before the change.
            int oldBusId = oldCanNode.BusId;
            short moduleNr = oldCanNode.ModuleNr;
            // Partners are gathered before the update: the nodes of the other domain modules on
            // the same BusId. They later receive copies of the CanNodeObject entries.
            List<CanNode> partnerCanNodes = this.GetDomainCanNodes(moduleNr, false).Where(x => x.BusId.Equals(oldBusId)).ToList();
            // Every node on that BusId in the domain, including the old node's own module, takes
            // the new values and is saved.
            foreach (CanNode canNode in this.GetDomainCanNodes(moduleNr, true).Where(x => x.BusId.Equals(oldBusId)))
            {
                canNode.Update(newCanNode);
                this.GetDataLoader().GetCanNodeCtl().Update(canNode, canNode.DBKey);
            }

            if (this.GetDataLoader().GetCanNodeObjectCtl() != null)
            {
                // Copies only the CanNodeObject entries of newCanNode's module and Id whose
                // SubIndex is not -1. Each is cloned, retargeted to a partner's module and node
                // Id, and written through AlterOrDeleteCanNodeObject.
                foreach (CanNodeObject canNodeObject in this.GetDataLoader().GetCanNodeObjectCtl().GetReservoir().GetSmartProducts(newCanNode.ModuleNr).Where(x => x.CanNodeId == newCanNode.Id).ToList())
                {
                    if (canNodeObject.SubIndex != -1)
                    {
                        foreach (CanNode canNode1 in partnerCanNodes)
                        {
                            CanNodeObject newCanNodeObject = CanNodeObject.Clone(canNodeObject);
                            newCanNodeObject.ModuleNr = canNode1.ModuleNr;
                            newCanNodeObject.CanNodeId = canNode1.Id;
                            this.GetDataLoader().GetCanNodeObjectCtl().AlterOrDeleteCanNodeObject(newCanNodeObject
                                , newCanNodeObject.SubIndex
                                , newCanNodeObject.Value
                                );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each DoNotTouch node in a multi-module domain, finds the editable nodes on the same
        /// BusId in the other domain modules and lets MuxCanNode.GetOwnerModuleNr pick the owner.
        /// The in-memory node is always refreshed from the owner. The database write and INFO log
        /// happen only when product code, serial number or revision differ.
        /// </summary>
        internal void SyncDoNotTouchCanNodes()
        {
            foreach (CanNode canNode in GetDataLoader().GetCanNodeCtl().GetSmartReservoir().GetSmartProducts<CanNode>(true))
            {
                if (canNode.DoNotTouch && (canNode.GetModuleDomainState().IsMultiModule && UseDomain(canNode.ModuleNr)))
                {
                    List<CanNode> ownerCandidates = GetDomainCanNodes(canNode.ModuleNr, false)
                        .Where(x => x.BusId == canNode.BusId && !x.DoNotTouch)
                        .ToList();

                    short ownerModuleNr = MuxCanNode.GetOwnerModuleNr(ownerCandidates.Select(x => x.ModuleNr).ToList());
                    // If the chosen module is not among the candidates, or there are none, Find
                    // yields null and the node is left unchanged.
                    CanNode owner = ownerCandidates.Find(x => x.ModuleNr == ownerModuleNr);

                    if (owner != null)
                    {
                        bool dataChanged = canNode.ProductCode.LongValue != owner.ProductCode.LongValue
                            || canNode.SerialNumber.LongValue != owner.SerialNumber.LongValue
                            || canNode.RevisionNumber.LongValue != owner.RevisionNumber.LongValue;

                        canNode.Update(owner);

                        if (dataChanged)
                        {
                            GetDataLoader().GetCanNodeCtl().Update(canNode, canNode.DBKey);
                            LogWriter.Instance.Log(MessageType.INFO
                                , "CanNode " + canNode.BusId + " in Modul " + canNode.ModuleNr + ": Produktcode/Seriennummer/Firmwareversion vom führenden Modul "
                                + ownerModuleNr + " übernommen und gespeichert."
                                , canNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes canNode's module the owner of its BusId across the domain: its own entry gets
        /// DoNotTouch false, and every other module's node on that BusId gets true, each saved with
        /// UpdateDoNotToutch. Example: BusId 3 held by modules 1, 2 and 4, called with module 2's
        /// node, leaves module 2 editable and locks modules 1 and 4.
        /// </summary>
        internal void CanNodeSetDoTouch(CanNode canNode)
        {
            foreach(CanNode ownerCandidate in GetDomainCanNodes(canNode.ModuleNr, true).Where(x => x.BusId.Equals(canNode.BusId)))
            {
                ownerCandidate.DoNotTouch = (ownerCandidate.ModuleNr != canNode.ModuleNr);
                this.GetDataLoader().GetCanNodeCtl().UpdateDoNotToutch(ownerCandidate, ownerCandidate.DBKey);
            }
        }

        /// <summary>
        /// Enforces at most one editable node per BusId within each bus domain and returns the
        /// nodes switched to DoNotTouch. Groups with fewer than two editable nodes are left as they
        /// are, so a BusId whose nodes are all DoNotTouch is not changed here.
        /// </summary>
        internal List<CanNode> ResolveDuplicateCanNodeOwners()
        {
            List<CanNode> changedCanNodes = new List<CanNode>();
            CanDomainCtl canDomainCtl = GetDataLoader().GetCanDomainCtl();
            if (canDomainCtl == null)
            {
                return changedCanNodes;
            }

            // Each domain is processed once even though several CanDomain rows share its number.
            // Rows carrying int.MinValue are not treated as a domain.
            List<int> busDomainNrs = canDomainCtl.GetReservoir().GetSmartProducts()
                .Select(x => x.BusDomain)
                .Where(x => x != int.MinValue)
                .Distinct()
                .ToList();

            foreach (int busDomainNr in busDomainNrs)
            {
                List<CanNode> canNodes = new List<CanNode>();
                foreach (short moduleNr in GetDomainModuleNumbers(busDomainNr))
                {
                    canNodes.AddRange(GetDataLoader().GetCanNodeCtl().GetReservoir().GetSmartProducts(moduleNr));
                }

                foreach (IGrouping<int, CanNode> group in canNodes.GroupBy(x => x.BusId))
                {
                    List<CanNode> ownerCandidates = group.Where(x => !x.DoNotTouch).ToList();
                    if (ownerCandidates.Count < 2)
                    {
                        continue;
                    }

                    // Every editable candidate outside the chosen owner module is locked. If the
                    // returned module number matches none of the candidates, all of them are
                    // locked.
                    short ownerModuleNr = MuxCanNode.GetOwnerModuleNr(ownerCandidates.Select(x => x.ModuleNr).ToList());
                    foreach (CanNode canNode in ownerCandidates.Where(x => x.ModuleNr != ownerModuleNr))
                    {
                        canNode.DoNotTouch = true;
                        GetDataLoader().GetCanNodeCtl().UpdateDoNotToutch(canNode, canNode.DBKey);
                        LogWriter.Instance.Log(MessageType.WARNING
                            , "Domäne " + busDomainNr + ": Der CAN-Teilnehmer wird von Modul " + ownerModuleNr + " geführt und deshalb hier auf DoNotTouch gesetzt."
                            , canNode);
                        changedCanNodes.Add(canNode);
                    }
                }
            }

            return changedCanNodes;
        }

        /// <summary>
        /// Runs the duplicate resolution first, then releases every DoNotTouch node that is the
        /// only node on its BusId in its domain. Returns the nodes changed by both steps.
        /// </summary>
        internal List<CanNode> RepairCanNodeOwners()
        {
            List<CanNode> changedCanNodes = ResolveDuplicateCanNodeOwners();

            foreach (CanNode canNode in GetDataLoader().GetCanNodeCtl().GetSmartReservoir().GetSmartProducts<CanNode>(true))
            {
                // A count of 1 means no other domain module has a node on that BusId, so no module
                // can be editing it.
                if (canNode.DoNotTouch && GetDomainCanNodes(canNode.ModuleNr, true).Where(x => x.BusId == canNode.BusId).ToList().Count == 1)
                {
                    canNode.DoNotTouch = false;
                    GetDataLoader().GetCanNodeCtl().UpdateDoNotToutch(canNode, canNode.DBKey);
                    LogWriter.Instance.Log(MessageType.WARNING
                        , "Modul " + canNode.ModuleNr + ": Der CAN-Teilnehmer " + canNode.BusId + " war auf DoNotTouch gesetzt, obwohl ihn kein anderes Modul führt - das Modul führt ihn jetzt selbst."
                        , canNode);
                    changedCanNodes.Add(canNode);
                }
            }

            return changedCanNodes;
        }

        /// <summary>
        /// The loader is fetched from the factory on every call and is not cached.
        /// </summary>
        private DataLoader GetDataLoader()
        {
            return DataLoaderFactory.Instance.GetDataLoader();
        }

        /// <summary>
        /// Returns the module number of the first editable node on busId in moduleNr's domain,
        /// modules ascending. Returns -1 when no such node exists or all of them are DoNotTouch.
        /// </summary>
        internal int WhoHasTheTouch(short moduleNr, int busId)
        {
            foreach (CanNode canNode in GetDomainCanNodes(moduleNr, true))
            {
                if (canNode.BusId.Equals(busId) && !canNode.DoNotTouch)
                {
                    return canNode.ModuleNr;
                }
            }
            return -1;
        }

        /// <summary>
        /// Gibt ein String mit allen Modulen, welche das IO des CanNode nutzen.
        /// </summary>
        internal String GetDomainStateDescription(CanNode canNode)
        {
            // Looks up the node on the same BusId in each domain module, drops modules without
            // one, and joins the rest, for example "1, 3, 4".
            var moduleNrs = GetActDomainModuleNumbers(canNode.ModuleNr, true)
                .Select(moduleNr => DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl().GetCanNodeByBus(moduleNr, canNode.BusId))
                .Where(node => node != null)
                .Select(node => node.ModuleNr.ToString());

            return string.Join(", ", moduleNrs);
        }

        /// <summary>
        /// Gibt ein String mit allen Modulen, welche dieses Produkt gemeinsam nutzen.
        /// </summary>
        internal String GetDomainStateDescription(SmartCanAddress smartCanAddress)
        {
            if (smartCanAddress == null)
            {
                // A null product gets "?" instead of an exception.
                return "?";
            }

            ModuleDomainState moduleDomainState = smartCanAddress.GetModuleDomainState();
            String toReturn = "";

            // Appends the flags in the order Admin, Multi, Single, each followed by a space, then
            // the sharing modules after a colon. Example: a multi-module valve held by modules 2
            // and 5 gives "Multi : 2, 5".
            if (moduleDomainState.IsAdminModule)
            {
                toReturn = toReturn + "Admin ";
            }

            if (moduleDomainState.IsMultiModule)
            {
                toReturn = toReturn + "Multi ";
            }

            if (moduleDomainState.IsSingleModule)
            {
                toReturn = toReturn + "Single ";
            }

            int i = 0;
            foreach (short moduleNr in GetModulesOf(smartCanAddress))
            {
                if (i == 0)
                {
                    toReturn = toReturn + ": " + moduleNr;
                }
                else
                {
                    toReturn = toReturn + ", "+ moduleNr;
                }
                i++;
            }

            return toReturn;
        }

        /// <summary>
        /// Gibt eine Liste mit allen Modulen, welche dieses Produkt gemeinsam nutzen.
        /// </summary>
        internal List<short> GetModulesOf(SmartCanAddress smartCanAddress)
        {
            // Dispatches on the concrete type, tested in the order shown, and returns the distinct
            // module numbers whose product has the same Number on the same bus. Valves, flow
            // counters, temperature sensors and scale door sensors are matched through their
            // CanNode; the other types use their own ModuleNr and BusId. Products without a bus
            // address yield an empty list.
            if (!smartCanAddress.HasBusAddress)
            {
                return new List<short>();
            }
            if (smartCanAddress is Valve)
            {
                return GetDomainValves(smartCanAddress.CanNode).Where(y => y.Number.Equals(smartCanAddress.Number)).Select(x => x.ModuleNr).Distinct().ToList();
            }
            if (smartCanAddress is FlowCounter)
            {
                return GetDomainFlowCounters(smartCanAddress.CanNode).Where(y => y.Number.Equals(smartCanAddress.Number)).Select(x => x.ModuleNr).Distinct().ToList();
            }
            if (smartCanAddress is EmptyIndicator emptyIndicator)
            {
                // incBarrelSwitch is true here, so barrel switches count as sharing the address.
                return GetDomainEmptyIndicators(smartCanAddress.ModuleNr, true, true).ToList().Where(y => y.BusId.Equals(emptyIndicator.BusId) && y.Number.Equals(emptyIndicator.Number)).Select(x => x.ModuleNr).Distinct().ToList();
            }
            if (smartCanAddress is CanTempSensor)
            {
                return GetDomainTempSensors(smartCanAddress.CanNode).Where(y => y.Number.Equals(smartCanAddress.Number)).Select(x => x.ModuleNr).Distinct().ToList();
            }
            if (smartCanAddress is CanSensor canSensor)
            {
                return GetDomainCanSensors(canSensor.ModuleNr, canSensor.BusId).Where(y => y.Number.Equals(canSensor.Number)).Select(x => x.ModuleNr).Distinct().ToList();
            }
            if (smartCanAddress is CanFailureInputs canFailureInputs)
            {
                return GetDomainFailureInputSensors(canFailureInputs.ModuleNr, canFailureInputs.BusId).Where(y => y.Number.Equals(canFailureInputs.Number)).Select(x => x.ModuleNr).Distinct().ToList();
            }
            if (smartCanAddress is ScaleDoorSensor)
            {
                return GetDomainScaleDoorSensors(smartCanAddress.CanNode).Where(y => y.Number.Equals(smartCanAddress.Number)).Select(x => x.ModuleNr).Distinct().ToList();
            }
            if (smartCanAddress is Scale scale)
            {
                return GetDomainScales(scale.ModuleNr, true).Where(y => y.BusId.Equals(scale.BusId) && y.Number.Equals(scale.Number)).Select(x => x.ModuleNr).Distinct().ToList();
            }

            // Types not listed above have no sharing modules.
            return new List<short>();
        }

        /// <summary>
        /// Gibt eine Liste mit allen Modulen, welche dieses Produkt gemeinsam nutzen.
        /// </summary>
        internal List<short> GetModulesOf(CanNode canNode)
        {
            // Lists the distinct modules whose node sits on the same BusId within canNode's
            // domain, including canNode's own module if it has a node there.
            return GetDomainCanNodes(canNode.ModuleNr, true).Where(x => x.BusId.Equals(canNode.BusId)).Select(x => x.ModuleNr).Distinct().ToList();
        }

        internal bool IsLeadModuleOf(SmartProduct smartProduct)
        {
            // Asks MuxDomainDisplay which of the sharing modules leads, given the active module
            // and the product's own module. Returns whether that is the product's own module.
            return MuxDomainDisplay.GetLeadModuleNr(GetModulesOfForDisplay(smartProduct), DataLoaderFactory.Instance.GetActiveModuleNr(), smartProduct.ModuleNr) == smartProduct.ModuleNr;
        }

        private List<short> GetModulesOfForDisplay(SmartProduct smartProduct)
        {
            // SmartCanAddress is tested first. Plain CanNodes and circuit boards are resolved
            // through the node, and a board without a CanNode has no sharing modules.
            if (smartProduct is SmartCanAddress smartCanAddress)
            {
                return GetModulesOf(smartCanAddress);
            }
            if (smartProduct is CanNode canNode)
            {
                return GetModulesOf(canNode);
            }
            if (smartProduct is CircuitBoard circuitBoard && circuitBoard.CanNode != null)
            {
                return GetModulesOf(circuitBoard.CanNode);
            }
            return new List<short>();
        }

        /// <summary>
        /// Wird aufgerufen, wenn ein neuer CanNode (z.B. beim Stecken / z.B. bei Übernahme der Hardware aus dem Hauptprojekt) erkannt wird!
        /// </summary>
        internal void AddCanNode(CanNode canNode)
        {
            // Only nodes of a domain module whose state is multi-module are duplicated.
            if (!UseDomain(canNode.ModuleNr) || !canNode.GetModuleDomainState().IsMultiModule)
            {
                return;
            }

            // The CanDomain row is looked up again to obtain the domain number. A missing row is
            // logged at INFO and nothing is created.
            CanDomain canDomain = DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl().GetReservoir().GetSmartProducts().Find(x => x.ModuleId.Equals(canNode.ModuleNr));
            if (canDomain == null)
            {
                LogWriter.Instance.Log(MessageType.INFO, "Module: " + canNode.ModuleNr + ":  CanNode mit der BusId " + canNode.BusId + " ist keiner Domäne zugeordnet.", canNode);
                return;
            }

            foreach (short moduleNr in GetDomainModuleNumbers(canDomain.BusDomain))
            {
                // A module receives a duplicate only when it has an unbound non-subscriber address
                // and holds no node on this BusId yet. This check also stops a module that already
                // has the node from getting a second copy.
                if (CheckMissingCanNode(moduleNr) && GetDomainCanNodes(canDomain.BusDomain).Find(x => x.ModuleNr == moduleNr && x.BusId == canNode.BusId) == null)
                {
                    DuplicateManager.Instance.CreateDuplicate(canNode, moduleNr);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any non-subscriber address in the module has no CanNode
        /// reference or no stored node on its BusId. Subscribers are ignored, and a module without
        /// addresses yields false.
        /// </summary>
        private bool CheckMissingCanNode(short moduleNr)
        {
            bool missingCanNode = false;

            foreach (SmartCanAddress smartCanAddress in GetDataLoader().GetSmartCanAddressObjects(moduleNr))
            {
                if (!smartCanAddress.IsSubscriber)
                {
                    if (smartCanAddress.CanNode == null)
                    {
                        return true;
                    }

                    if (GetDataLoader().GetCanNodeCtl().GetCanNodeByBus(moduleNr, smartCanAddress.BusId) == null)
                    {
                        return true;
                    }
                }
            }
            return missingCanNode;
        }

        /// <summary>
        /// Renumbers the domain names 1 to n in ascending order of their current BusDomain and
        /// rewrites the matching CanDomain rows. Example: names with BusDomain 3 and 7 become 1 and
        /// 2. Nothing is done when no CanDomainName controller is loaded.
        /// </summary>
        private void ResetDomainNumbers()
        {
            if (DataLoaderFactory.Instance.GetDataLoader().GetCanDomainNameCtl() == null)
            {
                return;
            }

            int number = 0;
            foreach (CanDomainName canDomainName in DataLoaderFactory.Instance.GetDataLoader().GetCanDomainNameCtl().GetReservoir().GetSmartProducts().OrderBy(x => x.BusDomain))
            {
                number++;
                SetBusDomainNumber(canDomainName, number);
            }
        }

        private void SetBusDomainNumber(CanDomainName canDomainName, int newNumber)
        {
            // A name that already holds its target number causes no log entry and no writes.
            if (canDomainName.BusDomain == newNumber)
            {
                return;
            }

            LogWriter.Instance.Log(MessageType.ERROR, "ConfigGlobal die Tabellen CanDomainNames und CanDomains werden überarbeitet! BusDomain: " + canDomainName.BusDomain + " --> " + newNumber);
            int oldNumber = canDomainName.BusDomain;

            // ToArray fixes the set of rows that carry the old number before any of them is
            // changed. Each DBKey is cloned first and passed as the key to update, so the stored
            // row is located by its values before the change.
            foreach (CanDomain canDomain in DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl().GetReservoir().GetSmartProducts().Where(x => x.BusDomain.Equals(oldNumber)).ToArray())
            {
                DBKey dbKey = DBKey.Clone(canDomain.DBKey);
                canDomain.BusDomain = newNumber;
                DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl().Update(canDomain, dbKey);
            }

            // The name row is updated last and in the same way, with the key cloned before
            // BusDomain is overwritten.
            DBKey dbKey1 = DBKey.Clone(canDomainName.DBKey);
            canDomainName.BusDomain = newNumber;
            DataLoaderFactory.Instance.GetDataLoader().GetCanDomainNameCtl().GetFactory().UpdateData(canDomainName, dbKey1);
        }

        /// <summary>
        /// Same as the module-based overload, but starts from a bus domain number and reads the
        /// modules straight from the CanDomain rows. The result is ordered by module and then
        /// BusId.
        /// </summary>
        private List<CanNode> GetDomainCanNodes(int busDomain)
        {
            List<CanNode> toReturn = new List<CanNode>();

            foreach (short moduleNr in GetDomainModuleNumbers(busDomain))
            {
                foreach(CanNode canNode in DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    toReturn.Add(canNode);
                }
            }

            return toReturn.OrderBy(x => x.ModuleNr).ThenBy(x => x.BusId).ToList();
        }
        #endregion
    }
}
