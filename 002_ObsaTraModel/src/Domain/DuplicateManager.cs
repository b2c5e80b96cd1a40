/*
 * Copies hardware configuration between the modules of a multi-module domain and keeps the copies
 * in step: valves with their tap layouts, aux valves and mix partners, CAN nodes, flow counters,
 * empty indicators, tap start ventings, CAN sensors and failure inputs. The create methods build a
 * new object in a target module from an existing one. They reuse any object already present there
 * at the same bus id and number, resolve or duplicate dependencies before inserting the copy, and
 * report problems into the message container they are given. The update methods find the domain
 * counterparts of an edited object by the bus address held in the stored reservoir. They overwrite
 * those counterparts from a clone of the edited data and rebind module-local references such as
 * CAN nodes, mix partners and signaling valves. Counterparts in different modules are thus tied
 * together by address, not by database key.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Components;
using ObsaTra.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ObsaTra.Model.Domain
{
    /// <summary>
    /// Singleton with no instance fields of its own; every method works only through the
    /// controllers handed out by the current data loader.
    /// </summary>
    class DuplicateManager
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode creates the single instance on first access and is
        /// safe when several threads reach it at once.
        /// </summary>
        private static readonly Lazy<DuplicateManager> lazyInstance = new(() => new DuplicateManager() { });

        public static DuplicateManager Instance
        {
            get { return lazyInstance.Value; }
        }

        /// <summary>
        /// Each controller property asks the data loader factory again on every read, so it follows
        /// whichever loader is current instead of one captured at construction time.
        /// </summary>
        private ValveCtl ValveCtl
        {
            get { return DataLoaderFactory.Instance.GetDataLoader().GetValveCtl(); }
        }

        private FlowCounterCtl FlowCounterCtl
        {
            get { return DataLoaderFactory.Instance.GetDataLoader().GetFlowCounterCtl(); }
        }

        private EmptyIndicatorCtl EmptyIndicatorCtl
        {
            get { return DataLoaderFactory.Instance.GetDataLoader().GetEmptyIndicatorCtl(); }
        }
        private CanNodeCtl CanNodeCtl
        {
            get { return DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl(); }
        }

        private TapLayoutCtl TapLayoutCtl
        {
            get { return DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl(); }
        }

        private DomainManager DomainManager
        {
            get { return DataLoaderFactory.Instance.GetDataLoader().GetDomainManager(); }
        }

        private TapStartVentingCtl TapStartVentingCtl
        {
            get { return DataLoaderFactory.Instance.GetDataLoader().GetTapStartVentingCtl(); }
        }

        private CanSensorCtl CanSensorCtl
        {
            get { return DataLoaderFactory.Instance.GetDataLoader().GetCanSensorCtl(); }
        }

        private CanFailureInputCtl CanFailureInputCtl
        {
            get { return DataLoaderFactory.Instance.GetDataLoader().GetCanFailureInputCtl(); }
        }

        /// <summary>
        /// Nullable because the loader can hand back null for this controller; only the obsolete
        /// temperature sensor duplication below reads it.
        /// </summary>
        [Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
        private CanTempSensorCtl? CanTempSensorCtl
        {
            get { return DataLoaderFactory.Instance.GetDataLoader().GetCanTempSensorCtl(); }
        }

        /// <summary>
        /// Entry point for duplicating one valve: starts a fresh list that collects every valve
        /// created along the way, including aux valves and mix partners, and returns only the
        /// top-level copy, or null when it was refused.
        /// </summary>
        internal Valve? CreateDuplicate(Valve existingValve, short targetModuleNr, TaltanorMessageContainer taltanorMessageContainer)
        {
            List<Valve> ioValves = new();
            return CreateDuplicate(existingValve, targetModuleNr, taltanorMessageContainer, ioValves);
        }

        /// <summary>
        /// Duplicates a beverage line into the target module: first its valve, then each tap start
        /// venting of the line's module whose empty indicator matches the line's. One valve list is
        /// passed to all of these calls, so they all write into the same collection.
        /// </summary>
        internal void CreateDuplicate(BeverageLine beverageLine, short targetModuleNr, TaltanorMessageContainer taltanorMessageContainer)
        {
            // Only beverage lines in multi-use state can be copied; any other line yields an error
            // message and nothing is created.
            if (!beverageLine.IsMultiuse())
            {
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.OnlyMultimodulCanBeDuplicated.Replace("{0}", Ausgabetexte.BeverageLine));
                return;
            }
            List<Valve> ioValves = new();
            if (beverageLine.Valve != null)
            {
                CreateDuplicate(beverageLine.Valve, targetModuleNr, taltanorMessageContainer, ioValves);
            }

            // The venting controller is checked for null; when it is absent, only the valve is
            // duplicated.
            if (DataLoaderFactory.Instance.GetDataLoader().GetTapStartVentingCtl() != null)
            {
                foreach (TapStartVenting tapStarVenting in DataLoaderFactory.Instance.GetDataLoader().GetTapStartVentingCtl().GetReservoir().GetSmartProducts(beverageLine.ModuleNr))
                {
                    // EqualsIgnoreShare compares the indicators without regard to share state.
                    // Ventings for which ContainsElementsOf reports elements in the target module
                    // are skipped, so a repeated call does not add a second copy.
                    if (tapStarVenting.EmptyIndicator.EqualsIgnoreShare(beverageLine.EmptyIndicator) &&
                        !DataLoaderFactory.Instance.GetDataLoader().GetTapStartVentingCtl().ContainsElementsOf(tapStarVenting, targetModuleNr))
                    {
                        TapStartVenting tapStartVentingCopy = CreateDuplicate(tapStarVenting, targetModuleNr, taltanorMessageContainer, ioValves);
                        // A null copy means the venting duplicate failed and has already added its
                        // own message; only successes get an info line.
                        if(tapStartVentingCopy != null)
                        {
                            taltanorMessageContainer.Add(MessageType.INFO, Ausgabetexte.Created.Replace("{0}", Ausgabetexte.FormConnectorEnum_TAP_START_VENTING + " " + tapStartVentingCopy.Description));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Entry point for duplicating one tap start venting on its own, with a fresh list for the
        /// valves it creates.
        /// </summary>
        internal TapStartVenting? CreateDuplicate(TapStartVenting tapStartVenting, short targetModuleNr, TaltanorMessageContainer taltanorMessageContainer)
        {
            List<Valve> ioValves = new();
            return CreateDuplicate(tapStartVenting, targetModuleNr, taltanorMessageContainer, ioValves);
        }

        /// <summary>
        /// Pushes a master tap layout's empty indicator, flow counter and line settings to every
        /// domain tap layout whose valve has the master valve's stored bus id and number. Returns
        /// false without changes when the layout or valve is null or the valve is not multi-module.
        /// Otherwise it returns true only if every database save succeeded.
        /// </summary>
        internal bool UpdateDuplicate(TapLayout masterTapLayout, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (masterTapLayout is null || masterTapLayout.Valve is null)
            {
                return false;
            }
            if (!masterTapLayout.Valve.GetModuleDomainState().IsMultiModule)
            {
                return false;
            }
            bool success = true;
            // The stored version is read so that matching uses the address the valve had before
            // this edit; if nothing is stored, the edited valve's own address is used.
            var oldTapLayout = TapLayoutCtl.GetReservoir().GetSmartProduct(masterTapLayout.DBKey, true);
            var oldValve = oldTapLayout?.Valve ?? masterTapLayout.Valve;
            // ToList takes a snapshot before the loop, so the updates made inside it cannot
            // disturb the enumeration of the domain query.
            foreach (TapLayout doppelteTapLayout in DomainManager.GetDomainTapLayouts(oldValve.ModuleNr, true).Where(x => x.Valve is not null && x.Valve.BusId.Equals(oldValve.BusId) && x.Valve.Number.Equals(oldValve.Number)).ToList())
            {
                // A null master indicator clears the counterpart's indicator. Otherwise the
                // counterpart gets the indicator at the master's address in its own module,
                // created when missing or refreshed from the master when present.
                if (masterTapLayout.EmptyIndicator == null)
                {
                    doppelteTapLayout.SetEmptyIndicator(null);
                }
                else
                {
                    var emptyIndicator = EmptyIndicatorCtl.GetEmptyIndicatorByAddress(doppelteTapLayout.ModuleNr, masterTapLayout.EmptyIndicator.BusId, masterTapLayout.EmptyIndicator.Number);
                    if (emptyIndicator == null)
                    {
                        // CreateEmptyIndicator can return null after reporting a failure, which
                        // leaves this counterpart without an indicator.
                        doppelteTapLayout.SetEmptyIndicator(CreateEmptyIndicator(masterTapLayout.EmptyIndicator, doppelteTapLayout.ModuleNr, taltanorMessageContainer));
                    }
                    else
                    {
                        ApplyMasterData(emptyIndicator, masterTapLayout.EmptyIndicator, taltanorMessageContainer);
                        // success && ... short-circuits: after the first failed save, later
                        // UpdateBase calls in this method are skipped, while the in-memory changes
                        // still go ahead.
                        success = success && EmptyIndicatorCtl.UpdateBase(emptyIndicator, emptyIndicator.DBKey);
                        doppelteTapLayout.SetEmptyIndicator(emptyIndicator);
                    }
                }

                if (masterTapLayout.FlowCounter == null)
                {
                    doppelteTapLayout.SetFlowCounter(null);
                }
                else
                {
                    // Flow counters are matched by the master's bus id and number inside the
                    // counterpart's own module, as with the indicator above.
                    var flowCounter = FlowCounterCtl.GetFlowCounterByBus(doppelteTapLayout.ModuleNr, masterTapLayout.FlowCounter.BusId, masterTapLayout.FlowCounter.Number);
                    if (flowCounter == null)
                    {
                        doppelteTapLayout.SetFlowCounter(CreateFlowCounter(masterTapLayout.FlowCounter, doppelteTapLayout.ModuleNr, taltanorMessageContainer));
                    }
                    else
                    {
                        flowCounter.Update(masterTapLayout.FlowCounter);
                        // After Update, the CAN node is bound again to the node with the master's
                        // bus id in the counterpart's own module.
                        flowCounter.SetCanNode(CanNodeCtl.GetCanNodeByBus(flowCounter.ModuleNr, masterTapLayout.FlowCounter.BusId));
                        success = success && FlowCounterCtl.UpdateBase(flowCounter, flowCounter.DBKey);
                        doppelteTapLayout.SetFlowCounter(flowCounter);
                    }
                }
                // These plain values are copied directly; they carry no reference to another
                // object.
                doppelteTapLayout.MixValveGroupId = masterTapLayout.MixValveGroupId;
                doppelteTapLayout.LineDiameterMm10 = masterTapLayout.LineDiameterMm10;
                doppelteTapLayout.LineLengthMm = masterTapLayout.LineLengthMm;
                // The tap layout is saved after its indicator and flow counter have been set, so
                // the saved record holds the references chosen above.
                success = success && TapLayoutCtl.UpdateBase(doppelteTapLayout, doppelteTapLayout.DBKey);
            }
            return success;
        }

        /// <summary>
        /// Writes an edited valve to every domain valve at the bus id and number stored under
        /// dBKey. The counterparts are updated from a clone of the edited valve, not from the valve
        /// object itself.
        /// </summary>
        internal bool Update(Valve valve, DBKey dBKey)
        {
            bool success = true;
            Valve masterValve = Valve.Clone(valve);
            // The stored version supplies the address from before the edit, which the counterpart
            // filter matches against.
            var oldValve = ValveCtl.GetReservoir().GetSmartProduct(dBKey, true);
            foreach (Valve doppeltesValve in DomainManager.GetDomainValves(valve.ModuleNr, true).Where(x => x.BusId.Equals(oldValve.BusId) && x.Number.Equals(oldValve.Number)).ToList())
            {
                doppeltesValve.Update(masterValve);
                // The mix partner becomes the valve at the partner's address in each counterpart's
                // own module, or null when that module has none.
                doppeltesValve.MixPartner = GetModuleMixparter(doppeltesValve.ModuleNr, masterValve.MixPartner);
                doppeltesValve.SetCanNode(CanNodeCtl.GetCanNodeByBus(doppeltesValve.ModuleNr, masterValve.BusId));
		        // Both the base record and the automatic revert setting are saved for each
		        // counterpart; after the first failure, the remaining saves are skipped by the
		        // short-circuit.
		        success = success && ValveCtl.UpdateBase(doppeltesValve, doppeltesValve.DBKey);
		        success = success && ValveCtl.UpdateAutomaticRevert(doppeltesValve);
            }
            return success;
        }

        /// <summary>
        /// Read-only check before a valve update. It returns false when nothing is stored under the
        /// key or when any domain valve at the stored address has no AutomaticReverse. It returns
        /// true otherwise, including when no counterpart matches.
        /// </summary>
        internal bool UpdateAutomaticRevertPossible(Valve valve, DBKey dBKey)
        {
            Valve masterValve = Valve.Clone(valve);
            var oldValve = ValveCtl.GetReservoir().GetSmartProduct(dBKey, true);

            if(oldValve == null)
            {
                return false;
            }

            foreach (Valve doppeltesValve in DomainManager.GetDomainValves(valve.ModuleNr, true).Where(x => x.BusId.Equals(oldValve.BusId) && x.Number.Equals(oldValve.Number)).ToList())
            {
                if (doppeltesValve.AutomaticReverse == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Flow counter version of the valve update. With no stored version nothing is propagated,
        /// and the result stays true.
        /// </summary>
        internal bool Update(FlowCounter flowCounter, DBKey dBKey)
        {
            bool success = true;
            FlowCounter masterFlowCounter = FlowCounter.Clone(flowCounter);
            var oldFlowCounter = FlowCounterCtl.GetReservoir().GetSmartProduct(dBKey, true);
            if (oldFlowCounter != null)
            {
                foreach (FlowCounter copyFlowCounter in DomainManager.GetDomainFlowCounters(flowCounter.ModuleNr, true).Where(x => x.BusId.Equals(oldFlowCounter.BusId) && x.Number.Equals(oldFlowCounter.Number)).ToList())
                {
                    // Each counterpart takes the CAN node with the master's bus id from its own
                    // module, so it never points at another module's node.
                    copyFlowCounter.SetCanNode(CanNodeCtl.GetCanNodeByBus(copyFlowCounter.ModuleNr, masterFlowCounter.BusId));
                    copyFlowCounter.Update(masterFlowCounter);
                    success = success && FlowCounterCtl.UpdateBase(copyFlowCounter, copyFlowCounter.DBKey);
                }
            }
            return success;
        }

        /// <summary>
        /// Updates ventings in two passes. The first rewrites every domain venting whose empty
        /// indicator has the same address as the stored venting's indicator. The second rewrites
        /// the venting in the edited venting's module that has the same database key. A venting
        /// that meets both conditions is written twice.
        /// </summary>
        internal bool Update(TapStartVenting tapStartVenting, DBKey dBKey)
        {
            bool success = true;
            TapStartVenting masterTapStartVenting = TapStartVenting.Clone(tapStartVenting);
            var oldTapStartVenting = TapStartVentingCtl.GetReservoir().GetSmartProduct(dBKey, true);
            // The first pass needs the stored venting's indicator address, so it is skipped when
            // the stored venting or its indicator is missing.
            if (oldTapStartVenting is not null && oldTapStartVenting.EmptyIndicator is not null)
            {
                // Ventings are matched through GetAddress of their empty indicator rather than an
                // address of their own.
                foreach (TapStartVenting copyTapStartVenting in DomainManager.GetDomainTapStartVenting(tapStartVenting.ModuleNr, true).Where(x => x.EmptyIndicator is not null && x.EmptyIndicator.GetAddress().Equals(oldTapStartVenting.EmptyIndicator.GetAddress())).ToList())
                {

                    copyTapStartVenting.Update(masterTapStartVenting);
                    // The indicator and the venting valve are looked up again by bus id and number
                    // in each counterpart's module; the lookup yields null when that module has no
                    // such object.
                    copyTapStartVenting.SetEmptyIndicator(EmptyIndicatorCtl.GetEmptyIndicatorByAddress(copyTapStartVenting.ModuleNr, masterTapStartVenting.EmptyIndicator.BusId, masterTapStartVenting.EmptyIndicator.Number));
                    copyTapStartVenting.SetVentingValve(ValveCtl.GetValveByBus(copyTapStartVenting.ModuleNr, masterTapStartVenting.VentingValve.BusId, masterTapStartVenting.VentingValve.Number));
                    
                    // A null master flushing valve clears the counterpart's valve; otherwise the
                    // valve at the same address in the counterpart's module is set.
                    if(masterTapStartVenting.WaterFlushingValve != null)
                    {
                        copyTapStartVenting.SetWaterFlushingValve(ValveCtl.GetValveByBus(copyTapStartVenting.ModuleNr, masterTapStartVenting.WaterFlushingValve.BusId, masterTapStartVenting.WaterFlushingValve.Number));
                    }
                    else
                    {
                        copyTapStartVenting.SetWaterFlushingValve(null);
                    }


                    success = success && TapStartVentingCtl.UpdateBase(copyTapStartVenting, copyTapStartVenting.DBKey);
                }
            }
            if (oldTapStartVenting is not null)
            {
                // The second pass keeps only ventings of the edited venting's own module and
                // rewrites just the one with the edited DBKey. The edited record is therefore
                // saved even when the first pass was skipped for lack of an indicator.
                foreach (TapStartVenting copyTapStartVenting in DomainManager.GetDomainTapStartVenting(tapStartVenting.ModuleNr, true).Where(x => x.ModuleNr == tapStartVenting.ModuleNr).ToList())
                {
                    if (copyTapStartVenting.DBKey.Equals(tapStartVenting.DBKey))
                    {
                        copyTapStartVenting.Update(masterTapStartVenting);
                        copyTapStartVenting.SetEmptyIndicator(EmptyIndicatorCtl.GetEmptyIndicatorByAddress(copyTapStartVenting.ModuleNr, masterTapStartVenting.EmptyIndicator.BusId, masterTapStartVenting.EmptyIndicator.Number));
                        copyTapStartVenting.SetVentingValve(ValveCtl.GetValveByBus(copyTapStartVenting.ModuleNr, masterTapStartVenting.VentingValve.BusId, masterTapStartVenting.VentingValve.Number));
                        if(masterTapStartVenting.WaterFlushingValve is not null)
                        {
                            copyTapStartVenting.SetWaterFlushingValve(ValveCtl.GetValveByBus(copyTapStartVenting.ModuleNr, masterTapStartVenting.WaterFlushingValve.BusId, masterTapStartVenting.WaterFlushingValve.Number));
                        }
                        else
                        {
                            copyTapStartVenting.SetWaterFlushingValve(null);
                        }
                        success = success && TapStartVentingCtl.UpdateBase(copyTapStartVenting, copyTapStartVenting.DBKey);
                    }
                }
            }
            return success;
        }


        /// <summary>
        /// Empty indicators, CAN sensors and failure inputs share one update routine. Each passes
        /// its controller, a clone as template, a lookup of the stored version, its domain items
        /// and its own ApplyMasterData overload.
        /// </summary>
        internal bool Update(EmptyIndicator emptyIndicator, DBKey dBKey) => UpdateWithDomainCounterparts(
            emptyIndicator,
            EmptyIndicator.Clone(emptyIndicator),
            EmptyIndicatorCtl,
            () => EmptyIndicatorCtl.GetReservoir().GetSmartProduct(dBKey, true),
            () => DomainManager.GetDomainEmptyIndicators(emptyIndicator.ModuleNr, true, true),
            (item, master) => ApplyMasterData(item, master));

        internal bool Update(CanSensor canSensor, DBKey dBKey) => UpdateWithDomainCounterparts(
            canSensor,
            CanSensor.Clone(canSensor),
            CanSensorCtl,
            () => CanSensorCtl.GetReservoir().GetSmartProduct(dBKey, true),
            () => DomainManager.GetDomainCanSensors(canSensor.ModuleNr, true),
            (item, master) => ApplyMasterData(item, master));

        internal bool Update(CanFailureInputs canFailureInputs, DBKey dBKey) => UpdateWithDomainCounterparts(
            canFailureInputs,
            CanFailureInputs.Clone(canFailureInputs),
            CanFailureInputCtl,
            () => CanFailureInputCtl.GetReservoir().GetSmartProduct(dBKey, true),
            () => DomainManager.GetDomainFailureInputSensors(canFailureInputs.ModuleNr, true),
            (item, master) => ApplyMasterData(item, master));

        /// <summary>
        /// Saves the edited item first, then fetches the stored version through getStored and
        /// copies the template onto every domain item at that stored bus id and number. With
        /// nothing stored, it returns the edited item's save result alone. Otherwise it returns
        /// true only while every save succeeds, and saves after a failure are skipped.
        /// </summary>
        private bool UpdateWithDomainCounterparts<T>(
            T edited,
            T template,
            SmartProductCtl ctl,
            Func<T?> getStored,
            Func<IEnumerable<T>> getDomainItems,
            Action<T, T> applyMasterData) where T : SmartCanAddress
        {
            var success = ctl.UpdateBase(edited, edited.DBKey);

            // getStored runs only after the edited item has been saved through the controller.
            var stored = getStored();
            if (stored is null)
            {
                return success;
            }

            // Domain items are matched by the stored item's bus id and number; ToList fixes the
            // set before any item in it is changed.
            foreach (var item in getDomainItems().Where(x => x.BusId.Equals(stored.BusId) && x.Number.Equals(stored.Number)).ToList())
            {
                applyMasterData(item, template);
                success = success && ctl.UpdateBase(item, item.DBKey);
            }
            return success;
        }

        /// <summary>
        /// Copies the indicator payload, then resolves the signaling valve into the item's own
        /// module. The update path passes no message container, so a missing signaling valve there
        /// falls back to the placeholder without a message.
        /// </summary>
        private void ApplyMasterData(EmptyIndicator item, EmptyIndicator master, TaltanorMessageContainer? taltanorMessageContainer = null)
        {
            item.UpdatePayload(master);
            item.SetSignalingValve(GetModuleSignalingValve(item.ModuleNr, master.SignalingValve, taltanorMessageContainer));
            ApplyMasterCanNode(item, master);
        }

        /// <summary>
        /// Here Update receives false, while the create paths below pass true. Both the warn and
        /// the error sign valves are bound again in the item's module.
        /// </summary>
        private void ApplyMasterData(CanSensor item, CanSensor master, TaltanorMessageContainer? taltanorMessageContainer = null)
        {
            item.Update(master, false);
            item.SetWarnSignValve(GetModuleSignalingValve(item.ModuleNr, master.WarnSignValve, taltanorMessageContainer));
            item.SetErrorSignValve(GetModuleSignalingValve(item.ModuleNr, master.ErrorSignValve, taltanorMessageContainer));
            ApplyMasterCanNode(item, master);
        }

        private void ApplyMasterData(CanFailureInputs item, CanFailureInputs master, TaltanorMessageContainer? taltanorMessageContainer = null)
        {
            item.Update(master, false);
            item.SetSignalingValve(GetModuleSignalingValve(item.ModuleNr, master.SignalingValve, taltanorMessageContainer));
            ApplyMasterCanNode(item, master);
        }

        /// <summary>
        /// Only items with their own CAN node get a node set here, taken from the item's module
        /// with the master's bus id; other items are left alone by this step.
        /// </summary>
        private void ApplyMasterCanNode(SmartCanAddress item, SmartCanAddress master)
        {
            if (item.HasOwnCanNode)
            {
                item.SetCanNode(CanNodeCtl.GetCanNodeByBus(item.ModuleNr, master.BusId));
            }
        }

        /// <summary>
        /// Core valve duplication. Refuses, with an error message and null, valves that are not
        /// multi-module, addresses already used in the target module, and self-referencing mix
        /// partner pairs. Otherwise it first obtains aux valves and the mix partner in the target
        /// module and makes sure the CAN node exists there. It then builds the copy, inserts it
        /// with a copied tap layout when the valve has one, links the aux valves and appends the
        /// copy to ioValves. Nested copies are appended first, so the top-level copy comes last in
        /// ioValves.
        /// </summary>
        internal Valve? CreateDuplicate(Valve existingValve, short targetModuleNr, TaltanorMessageContainer taltanorMessageContainer, List<Valve> ioValves)
        {
            // The multi-module check comes first, so a single-module valve produces no lookups and
            // no partial copies.
            ModuleDomainState moduleVersion = existingValve.GetModuleDomainState();
            if (!moduleVersion.IsMultiModule)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.OnlyMultimodulCanBeDuplicated.Replace("{0}", Ausgabetexte.Valve + " " + Util.EnumTranslate(existingValve.Type)));
                return null;
            }

            AuxValveCtl auxValveCtl = DataLoaderFactory.Instance.GetDataLoader().GetAuxValveCtl();

            //prüfen ob Ventil mit Address schon im Modul 
            if (ValveCtl.GetValveByBus(targetModuleNr, existingValve.BusId, existingValve.Number) != null)
            {
                // The message names the clashing address as bus id and number joined by a dot.
                taltanorMessageContainer.Add(MessageType.ERROR, existingValve.BusId + "." + existingValve.Number + " " + Ausgabetexte.AlreadyUsed);
                return null;
            }

            // A valve that is its own mix partner, or whose mix partner has it as mix partner in
            // turn, would recurse without end below when the partner is duplicated, so it is
            // rejected first.
            if (existingValve.MixPartner is not null && (DBUtilities.DBKeyEquals(existingValve, existingValve.MixPartner) || DBUtilities.DBKeyEquals(existingValve, existingValve.MixPartner.MixPartner))) //Valve is it's own mixpartner!
            {
                taltanorMessageContainer.Add(MessageType.ERROR, existingValve.GetTechnicalDescription(), Ausgabetexte.MixPartnerIsSelf);
                return null;
            }

            List<Valve> duplicatedAuxValves = new();
            // Aux valves are obtained before the main valve so that they exist in the target
            // module when they are linked at the end; an aux valve already there at the same
            // address is reused.
            List<Valve> auxValves = auxValveCtl.GetAuxiliaries(existingValve);
            foreach (Valve auxValve in auxValves)
            {
                Valve? auxValveToDuplicate = ValveCtl.GetValveByBus(targetModuleNr, auxValve.BusId, auxValve.Number);
                // Aux-Ventile duplizieren.
                if (auxValveToDuplicate is null)
                {
                    auxValveToDuplicate = CreateDuplicate(auxValve, targetModuleNr, taltanorMessageContainer, ioValves);
                }
                // An aux valve whose duplication failed is left out, and its error message stays
                // in the container; the outer valve is still created without it.
                if (auxValveToDuplicate is not null)
                {
                    duplicatedAuxValves.Add(auxValveToDuplicate);
                }
            }

            Valve? modulMixpartner = null;
            if (existingValve.MixPartner is not null)
            {
                // A valve already at the partner's address in the target module is reused. Only
                // when there is none is the partner itself duplicated, which can return null and
                // leave the copy without a partner.
                modulMixpartner = GetModuleMixparter(targetModuleNr, existingValve.MixPartner);
                if (modulMixpartner is null)
                {
                    modulMixpartner = CreateDuplicate(existingValve.MixPartner, targetModuleNr, taltanorMessageContainer, ioValves);
                    taltanorMessageContainer.Add(MessageType.INFO, "Nicht nur das ausgewählte Ventil wurde erstellt, sondern auch dessen Mixpartner.");
                }
            }
            // The source valve's CAN node is dereferenced with the null-forgiving operator, so
            // this step expects the source valve to have a node.
            if (CanNodeCtl.GetCanNodeByBus(targetModuleNr, existingValve.BusId) is null)
            {
                CreateDuplicate(existingValve.CanNode!, targetModuleNr);
            }

            // Update copies the source data onto a fresh valve. Id, module number, mix partner and
            // CAN node are then set explicitly so that the copy refers only to target-module
            // objects.
            Valve? copiedValve = new Valve(targetModuleNr, existingValve.GetModuleDomainState());
            copiedValve.Update(existingValve);

            // int.MinValue is the Id given to the copy before Insert; the new tap layout, CAN node
            // and several sensor copies below get the same value.
            copiedValve.Id = int.MinValue;
            copiedValve.ModuleNr = targetModuleNr;
            copiedValve.SetMixPartner(modulMixpartner);
            copiedValve.MixRatio = existingValve.MixRatio;
            copiedValve.SetCanNode(CanNodeCtl.GetCanNodeByBus(targetModuleNr, existingValve.BusId));

            // Valves whose type has a tap layout need that layout copied as well. A missing source
            // layout is reported as serious and ends the method before this valve is inserted. Aux
            // valves, a mix partner or a CAN node created above stay in place.
            if (!MuxValve.HasNoTapLayout(existingValve))
            {
                TapLayout? existingTapLayout = DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().GetTapLayout(existingValve);
                if (existingTapLayout is null)
                {
                    // MissingThing_i is filled in by replacing its {0} marker with the missing
                    // item's name, as in the other messages of this class.
                    taltanorMessageContainer.Add(MessageType.ERROR_SERIOUS, Ausgabetexte.MissingThing_i.Replace("{0}", "TapLayout"));
                    return null;
                }
                TapLayout copiedTapLayout = new TapLayout(targetModuleNr);
                copiedTapLayout.Id = int.MinValue;
                copiedTapLayout.Type = existingTapLayout.Type;
                copiedTapLayout.MixValveGroupId = existingTapLayout.MixValveGroupId;
                copiedTapLayout.EmptyCorrectionMl = existingTapLayout.EmptyCorrectionMl;
                copiedTapLayout.MixValveGroupId = existingTapLayout.MixValveGroupId;
                copiedTapLayout.LineLengthMm = existingTapLayout.LineLengthMm;
                copiedTapLayout.LineDiameterMm10 = existingTapLayout.LineDiameterMm10;
                // The tap pool is cleared, not copied.
                copiedTapLayout.SetTapPool(null);
                copiedTapLayout.SetValve(copiedValve);

                // A flow counter or empty indicator is copied only when it is multi-module itself;
                // otherwise the layout copy has none. Either creation can return null, which
                // leaves that field empty.
                if (existingTapLayout.FlowCounter != null && existingTapLayout.FlowCounter.GetModuleDomainState().IsMultiModule)
                {
                    copiedTapLayout.SetFlowCounter(CreateFlowCounter(existingTapLayout.FlowCounter, targetModuleNr, taltanorMessageContainer));
                }
                if (existingTapLayout.EmptyIndicator != null && existingTapLayout.EmptyIndicator.GetModuleDomainState().IsMultiModule)
                {
                    copiedTapLayout.SetEmptyIndicator(CreateEmptyIndicator(existingTapLayout.EmptyIndicator, targetModuleNr, taltanorMessageContainer));
                }

                // The valve is inserted before the tap layout that references it.
                ValveCtl.Insert(copiedValve);
                TapLayoutCtl.Insert(copiedTapLayout);
            }
            else
            {
                ValveCtl.Insert(copiedValve);
            }
            foreach (Valve auxValve in duplicatedAuxValves)
            {
                // Aux links are added only after the copy has been inserted, using the aux copies
                // gathered at the start.
                auxValveCtl.AddAuxValve(copiedValve, auxValve);
            }
            // ioValves is filled only on success, so refused or failed valves never appear in it.
            ioValves.Add(copiedValve);
            return copiedValve;
        }

        /// <summary>
        /// Clones a CAN node into a module, inserts it, registers it with the domain manager and
        /// rebuilds the circuit boards. DoNotTouch is set on every copy made here. Any exception is
        /// logged and turned into a null result, which the callers treat as failure.
        /// </summary>
        internal CanNode? CreateDuplicate(CanNode canNodeToClone, short moduleNr)
        {
            try
            {
                CanNode copiedCanNode = CanNode.Clone(canNodeToClone);

                copiedCanNode.Id = int.MinValue;
                copiedCanNode.ModuleNr = moduleNr;
                copiedCanNode.DoNotTouch = true;
                LogWriter.Instance.Log(MessageType.INFO, $"CanNode mit der BusId {canNodeToClone.BusId} soll in das Modul {moduleNr} eingefügt werden.");
                CanNodeCtl.Insert(copiedCanNode);
                DomainManager.AddCanNode(copiedCanNode);
                // The circuit boards are rebuilt once for each inserted node, so duplicating
                // several nodes triggers several rebuilds.
                DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl().RebuildCircuitBoards();
                return copiedCanNode;
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, $"CanNode mit der BusId {canNodeToClone.BusId} konnte nicht in das Module {moduleNr} eingefügt werden.");
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds a venting in the target module from an existing one. It reuses or creates the
        /// empty indicator, the venting valve and the optional water flushing valve at the same
        /// addresses. It returns null when no venting valve can be obtained or the insert fails; a
        /// missing flushing valve only adds an error message.
        /// </summary>
        private TapStartVenting? CreateDuplicate(TapStartVenting existingTapStartVenting, short targetModuleNr, TaltanorMessageContainer taltanorMessageContainer, List<Valve> ioValves)
        {
            TapStartVentingCtl? tapStartVentingCtl = DataLoaderFactory.Instance.GetDataLoader().GetTapStartVentingCtl();
            EmptyIndicatorCtl emptyIndicatorCtl = DataLoaderFactory.Instance.GetDataLoader().GetEmptyIndicatorCtl();
            ValveCtl valveCtl = DataLoaderFactory.Instance.GetDataLoader().GetValveCtl();

            TapStartVenting newTapStartVenting = new TapStartVenting(targetModuleNr);
            newTapStartVenting.Update(existingTapStartVenting);

            // The indicator is looked up by address in the target module first, so an indicator
            // shared by several ventings is created only once.
            EmptyIndicator? emptyIndicator = emptyIndicatorCtl.GetEmptyIndicatorByAddress(targetModuleNr, existingTapStartVenting.EmptyIndicator.BusId, existingTapStartVenting.EmptyIndicator.Number);
            if (emptyIndicator is null)
            {
                emptyIndicator = CreateEmptyIndicator(existingTapStartVenting.EmptyIndicator, targetModuleNr, taltanorMessageContainer);
            }
            newTapStartVenting.SetEmptyIndicator(emptyIndicator);

            if (existingTapStartVenting.VentingValve is not null)
            {
                Valve? valveVenting = valveCtl.GetValveByBus(targetModuleNr, existingTapStartVenting.VentingValve.BusId, existingTapStartVenting.VentingValve.Number);
                newTapStartVenting.SetVentingValve(valveVenting);
            }           
            
            // Reached when the target module has no valve at the venting valve's address. The
            // valve is then duplicated with the shared list, which also brings its aux valves and
            // mix partner.
            if (newTapStartVenting.VentingValve is null)
            {
                newTapStartVenting.SetVentingValve(CreateDuplicate(existingTapStartVenting.VentingValve, targetModuleNr, taltanorMessageContainer, ioValves));
            }
           
            if(newTapStartVenting.VentingValve is null)
            {
                taltanorMessageContainer.Add(new TaltanorMessage(MessageType.ERROR, "Das Ventil konnte nicht erstellt werden."));
                return null;
            }

            // A flushing valve with Id -1 is handled like an absent one, and the copy gets none.
            if(existingTapStartVenting.WaterFlushingValve is not null && existingTapStartVenting.WaterFlushingValve.Id != -1)
            {
                Valve? waterFlushingValve = valveCtl.GetValveByBus(targetModuleNr, existingTapStartVenting.WaterFlushingValve.BusId, existingTapStartVenting.WaterFlushingValve.Number);
                newTapStartVenting.SetWaterFlushingValve(waterFlushingValve);
                if(newTapStartVenting.WaterFlushingValve is null)
                {
                    newTapStartVenting.SetWaterFlushingValve(CreateDuplicate(existingTapStartVenting.WaterFlushingValve, targetModuleNr, taltanorMessageContainer, ioValves));
                }
               
                if (newTapStartVenting.WaterFlushingValve is null)
                {
                    taltanorMessageContainer.Add(new TaltanorMessage(MessageType.ERROR, "Das WaterFlushingValve konnte nicht erstellt werden."));
                }
            }
            else
            {
                newTapStartVenting.SetWaterFlushingValve(null);
            }
                        
            // A false result from Insert is reported as a serious error and gives null; the valves
            // and the indicator created above remain.
            if (!tapStartVentingCtl.Insert(newTapStartVenting))
            {
                taltanorMessageContainer.Add(MessageType.ERROR_SERIOUS, "Unbekannter Fehler beim duplizieren TapStartVenting auf Module:" + targetModuleNr);
                return null;
            }
            return newTapStartVenting;
        }

        /// <summary>
        /// Copies a flow counter into the target module. The copy takes the node with the master's
        /// bus id in the target module, which is duplicated from the master module's node if
        /// needed. Without a node nothing is inserted, and null is returned.
        /// </summary>
        private FlowCounter? CreateFlowCounter(FlowCounter masterFlowCounter, short targetModuleNr, TaltanorMessageContainer taltanorMessageContainer)
        {
            FlowCounter newFlowCounter = new FlowCounter(targetModuleNr, masterFlowCounter.GetModuleDomainState());
            newFlowCounter.Update(masterFlowCounter);
            newFlowCounter.SetCanNode(GetOrCreateCanNode(targetModuleNr, masterFlowCounter.ModuleNr, masterFlowCounter.BusId, taltanorMessageContainer));
            if (newFlowCounter.CanNode != null)
            {
                FlowCounterCtl.Insert(newFlowCounter);
                return newFlowCounter;
            }
            return null;
        }

        /// <summary>
        /// Follows the same checks and steps as the CanSensor duplicate below, for the older
        /// temperature sensor kind. The controller is dereferenced with the null-forgiving
        /// operator, so this method needs the loader to still provide one.
        /// </summary>
        [Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
        internal CanTempSensor CreateDuplicate(CanTempSensor existingCanTempSensor, short targetModuleNr, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (!existingCanTempSensor.GetModuleDomainState().IsMultiModule)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.OnlyMultimodulCanBeDuplicated.Replace("{0}", Ausgabetexte.TemperatureSensor));
                return null;
            }
            if (CanTempSensorCtl!.GetCanTempSensorByBus(targetModuleNr, existingCanTempSensor.BusId, existingCanTempSensor.Number) != null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, existingCanTempSensor.BusId.ToString() + "." + existingCanTempSensor.Number.ToString() + " " + Ausgabetexte.AlreadyUsed);
                return null;
            }

            // A null node means GetOrCreateCanNode has already reported the failure, so the method
            // just returns null.
            CanNode canNodeOfTargetModul = GetOrCreateCanNode(targetModuleNr, existingCanTempSensor.ModuleNr, existingCanTempSensor.BusId, taltanorMessageContainer);
            if (canNodeOfTargetModul == null)
            {
                return null;
            }
            CanTempSensor newCanTempSensor = new CanTempSensor(targetModuleNr, int.MinValue);
            newCanTempSensor.Update(existingCanTempSensor, true);
            newCanTempSensor.ModuleNr = targetModuleNr;
            newCanTempSensor.Id = int.MinValue;
            newCanTempSensor.SetCanNode(canNodeOfTargetModul);
            newCanTempSensor.Number = existingCanTempSensor.Number;   
            CanTempSensorCtl.Insert(newCanTempSensor);
            return newCanTempSensor;
        }

        /// <summary>
        /// Refuses sensors that are not multi-module and addresses already taken in the target
        /// module. Otherwise it gets or creates the CAN node, copies the sensor with Update(...,
        /// true), and binds the warn and error sign valves in the target module before inserting.
        /// </summary>
        internal CanSensor CreateDuplicate(CanSensor existingCanSensor, short targetModuleNr, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (!existingCanSensor.GetModuleDomainState().IsMultiModule)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.OnlyMultimodulCanBeDuplicated.Replace("{0}", Ausgabetexte.Sensor));
                return null;
            }

            if (CanSensorCtl.GetCanSensorByBus(targetModuleNr, existingCanSensor.BusId, existingCanSensor.Number) != null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, existingCanSensor.BusId.ToString() + "." + existingCanSensor.Number.ToString() + " " + Ausgabetexte.AlreadyUsed);
                return null;
            }

            CanNode canNodeOfTargetModul = GetOrCreateCanNode(targetModuleNr, existingCanSensor.ModuleNr, existingCanSensor.BusId, taltanorMessageContainer);
            if (canNodeOfTargetModul == null)
            {
                return null;
            }
            // The sensor's Number is set again from the source after Update, so the copy keeps the
            // source address on the same bus.
            CanSensor newCanSensor = new CanSensor(targetModuleNr, int.MinValue);
            newCanSensor.Update(existingCanSensor, true);
            newCanSensor.SetCanNode(canNodeOfTargetModul);
            newCanSensor.Number = existingCanSensor.Number;
            newCanSensor.SetWarnSignValve(GetModuleSignalingValve(targetModuleNr, existingCanSensor.WarnSignValve, taltanorMessageContainer));
            newCanSensor.SetErrorSignValve(GetModuleSignalingValve(targetModuleNr, existingCanSensor.ErrorSignValve, taltanorMessageContainer));
            CanSensorCtl.Insert(newCanSensor);
            return newCanSensor;
        }
        
        /// <summary>
        /// Creates a subscribing sensor in the target module instead of a full copy. The share
        /// source is resolved from the template; it must exist, lie in another module, and have no
        /// sensor at its address in the target module yet. Each failed check adds an error and
        /// returns null.
        /// </summary>
        internal CanSensor CreateSubscriber(CanSensor template, short targetModuleNr, TaltanorMessageContainer taltanorMessageContainer)
        {
            CanSensor source = CanSensorCtl.GetShareSource(template);
            if(source is null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.Sensor + " " + template.GetSourceDescription()));
                return null;
            }
            if(source.ModuleNr == targetModuleNr)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, source.GetTechnicalDescription() + " " + Ausgabetexte.AlreadyUsed);
                return null;
            }
            if(CanSensorCtl.GetCanSensorByBus(targetModuleNr, source.BusId, source.Number) is not null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, source.BusId + "." + source.Number + " " + Ausgabetexte.AlreadyUsed);
                return null;
            }

            // A source that is not yet a publisher is first marked as published and saved; if that
            // save fails, no subscriber is inserted.
            if (!source.IsPublisher)
            {
                // The published flag is set on a clone that is saved under the source's key; the
                // source object itself is not changed by these lines.
                CanSensor newMasterTemplate = CanSensor.Clone(source);
                newMasterTemplate.SetPublished();
                if (!CanSensorCtl.UpdateBase(newMasterTemplate, newMasterTemplate.DBKey))
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, source.GetTechnicalDescription() + " " + Ausgabetexte.Share + " " + Ausgabetexte.Share_P + ": " + Ausgabetexte.Error);
                    return null;
                }
            }
            CanSensor subscriberTemplate = new CanSensor(targetModuleNr, int.MinValue);
            subscriberTemplate.Update(source, false);
            // SubscribeTo records the source's module, bus id and number; no CAN node is looked up
            // or created for the subscriber.
            subscriberTemplate.SubscribeTo(source.ModuleNr, source.BusId, source.Number);
            subscriberTemplate.SetWarnSignValve(GetModuleSignalingValve(targetModuleNr, source.WarnSignValve, taltanorMessageContainer));
            subscriberTemplate.SetErrorSignValve(GetModuleSignalingValve(targetModuleNr, source.ErrorSignValve, taltanorMessageContainer));
             
            CanSensorCtl.Insert(subscriberTemplate);
            return subscriberTemplate;
        }

        /// <summary>
        /// Same flow as the CanSensor duplicate, with a single signaling valve instead of warn and
        /// error valves.
        /// </summary>
        internal CanFailureInputs CreateDuplicate(CanFailureInputs existingCanFailureInput, short targetModuleNr, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (!existingCanFailureInput.GetModuleDomainState().IsMultiModule)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.OnlyMultimodulCanBeDuplicated.Replace("{0}", Ausgabetexte.CanFailureInput));
                return null;
            }
            if (CanFailureInputCtl.GetCanFailureInputByBus(targetModuleNr, existingCanFailureInput.BusId, existingCanFailureInput.Number) != null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, existingCanFailureInput.BusId.ToString() + "." + existingCanFailureInput.Number.ToString() + " " + Ausgabetexte.AlreadyUsed);
                return null;
            }

            CanNode canNodeOfTargetModul = GetOrCreateCanNode(targetModuleNr, existingCanFailureInput.ModuleNr, existingCanFailureInput.BusId, taltanorMessageContainer);
            if (canNodeOfTargetModul == null)
            {
                return null;
            }            
            CanFailureInputs newCanFailureInputs = new CanFailureInputs(targetModuleNr);
            newCanFailureInputs.Update(existingCanFailureInput, true);
            newCanFailureInputs.ModuleNr = targetModuleNr;
            newCanFailureInputs.Id = int.MinValue;
            newCanFailureInputs.SetCanNode(canNodeOfTargetModul);
            newCanFailureInputs.Number = existingCanFailureInput.Number;
            newCanFailureInputs.SetSignalingValve(GetModuleSignalingValve(targetModuleNr, existingCanFailureInput.SignalingValve, taltanorMessageContainer));
            CanFailureInputCtl.Insert(newCanFailureInputs);
            return newCanFailureInputs;
        }
        
        /// <summary>
        /// Same steps as the sensor subscriber, applied to failure inputs.
        /// </summary>
        internal CanFailureInputs CreateSubscriber(CanFailureInputs template, short targetModuleNr, TaltanorMessageContainer taltanorMessageContainer)
        {
            CanFailureInputs source = CanFailureInputCtl.GetShareSource(template);
            if (source is null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.CanFailureInput + " " + template.GetSourceDescription()));
                return null;
            }
            if (source.ModuleNr == targetModuleNr)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, source.GetTechnicalDescription() + " " + Ausgabetexte.AlreadyUsed);
                return null;
            }
            if (CanFailureInputCtl.GetCanFailureInputByBus(targetModuleNr, source.BusId, source.Number) is not null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, source.BusId + "." + source.Number + " " + Ausgabetexte.AlreadyUsed);
                return null;
            }

            if (!source.IsPublisher)
            {
                CanFailureInputs newMasterTemplate = CanFailureInputs.Clone(source);
                newMasterTemplate.SetPublished();
                if (!CanFailureInputCtl.UpdateBase(newMasterTemplate, newMasterTemplate.DBKey))
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, source.GetTechnicalDescription() + " " + Ausgabetexte.Share + " " + Ausgabetexte.Share_P + ": " +Ausgabetexte.Error);
                    return null;
                }
            }
            CanFailureInputs subscriberTemplate = new CanFailureInputs(targetModuleNr);
            subscriberTemplate.Update(source, false);
            subscriberTemplate.SubscribeTo(source.ModuleNr, source.BusId, source.Number);
            subscriberTemplate.SetSignalingValve(GetModuleSignalingValve(targetModuleNr, source.SignalingValve, taltanorMessageContainer));

            CanFailureInputCtl.Insert(subscriberTemplate);
            return subscriberTemplate;
        }

        /// <summary>
        /// Chooses how to create the indicator. When sharing is supported, it creates a subscriber
        /// to the share source; otherwise it makes a standalone copy with its own CAN node. Either
        /// path can return null after reporting.
        /// </summary>
        internal EmptyIndicator CreateEmptyIndicator(EmptyIndicator masterEmptyIndicator, short targetModuleNr, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (SmartCanAddress.IsShareSupported())
            {
                return CreateEmptyIndicatorSubscriber(masterEmptyIndicator, targetModuleNr, taltanorMessageContainer);
            }
            return CreateEmptyIndicatorCopy(masterEmptyIndicator, targetModuleNr, taltanorMessageContainer);
        }

        /// <summary>
        /// Unlike the sensor subscriber, this method does not refuse an existing target. A source
        /// that already lies in the target module is returned as is, and so is an indicator already
        /// at the source's address there. A repeated call therefore returns the existing indicator
        /// instead of failing.
        /// </summary>
        private EmptyIndicator CreateEmptyIndicatorSubscriber(EmptyIndicator template, short targetModuleNr, TaltanorMessageContainer taltanorMessageContainer)
        {
            EmptyIndicator master = EmptyIndicatorCtl.GetShareSource(template);
            if(master is null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.EmptyIndicator + " " + template.GetSourceDescription()));
                return null;
            }
            if (master.ModuleNr == targetModuleNr)
            {
                return master;
            }

            var clash = EmptyIndicatorCtl.GetEmptyIndicatorByAddress(targetModuleNr, master.BusId, master.Number);
            if (clash is not null)
            {
                return clash;
            }

            if (!master.IsPublisher)
            {
                EmptyIndicator newMasterTemplate = EmptyIndicator.Clone(master);
                newMasterTemplate.SetPublished();
                if (!EmptyIndicatorCtl.UpdateBase(newMasterTemplate, newMasterTemplate.DBKey))
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, master.GetTechnicalDescription() + " " + Ausgabetexte.Share + " " + Ausgabetexte.Share_P + ": " + Ausgabetexte.Error);
                    return null;
                }
            }
            // The subscriber is built with the source's domain state, copies its data through
            // Update and gets the signaling valve of its own module, or the no-signal placeholder.
            EmptyIndicator subscriberTemplate = new(targetModuleNr, master.GetModuleDomainState());
            subscriberTemplate.Update(master);
            subscriberTemplate.SubscribeTo(master.ModuleNr, master.BusId, master.Number);
            subscriberTemplate.SetSignalingValve(GetModuleSignalingValve(targetModuleNr, master.SignalingValve, taltanorMessageContainer));
       
            EmptyIndicatorCtl.Insert(subscriberTemplate);
            return subscriberTemplate;
        }

        /// <summary>
        /// Full copy path. The signaling valve is resolved before the CAN node; when no node can be
        /// found or created, null is returned and nothing is inserted.
        /// </summary>
        private EmptyIndicator CreateEmptyIndicatorCopy(EmptyIndicator masterEmptyIndicator, short targetModuleNr, TaltanorMessageContainer taltanorMessageContainer)
        {
            EmptyIndicator newEmptyIndicator = new EmptyIndicator(targetModuleNr, masterEmptyIndicator.GetModuleDomainState());
            newEmptyIndicator.Update(masterEmptyIndicator);
            newEmptyIndicator.SetSignalingValve(GetModuleSignalingValve(targetModuleNr, masterEmptyIndicator.SignalingValve, taltanorMessageContainer));
            newEmptyIndicator.SetCanNode(GetOrCreateCanNode(targetModuleNr, masterEmptyIndicator.ModuleNr, masterEmptyIndicator.BusId, taltanorMessageContainer));
            if (newEmptyIndicator.CanNode == null)
            {
                return null;
            }
            EmptyIndicatorCtl.Insert(newEmptyIndicator);
            return newEmptyIndicator;
        }

        /// <summary>
        /// Tells whether using this indicator in the target module would need a new CAN node there.
        /// It returns false when the indicator is already in that module or sharing is supported.
        /// Otherwise it returns true only if the target module has neither an indicator at its
        /// address nor a node with its bus id. Example: indicator in module 1 on bus 3, target
        /// module 2, no sharing, nothing on bus 3 in module 2 gives true.
        /// </summary>
        internal bool EmptyIndicatorNeedsNewCanNode(EmptyIndicator selectedEmptyIndicator, short targetModuleNr)
        {
            if (selectedEmptyIndicator.ModuleNr == targetModuleNr || SmartCanAddress.IsShareSupported())
            {
                return false;
            }
            return EmptyIndicatorCtl.GetEmptyIndicatorByAddress(targetModuleNr, selectedEmptyIndicator.BusId, selectedEmptyIndicator.Number) is null
                && CanNodeCtl.GetCanNodeByBus(targetModuleNr, selectedEmptyIndicator.BusId) is null;
        }

        /// <summary>
        /// Returns the indicator at the selected one's address in the target module and creates it
        /// first when it is missing. The CAN node is duplicated only when the caller has confirmed
        /// this, the selected indicator has a node, and the target has none with that bus id. The
        /// final lookup is by address, so the result is null when creation failed.
        /// </summary>
        internal EmptyIndicator? ResolveEmptyIndicatorForModule(EmptyIndicator selectedEmptyIndicator, short targetModuleNr, bool confirmedCanNodeDuplicate, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (selectedEmptyIndicator.ModuleNr != targetModuleNr
                && EmptyIndicatorCtl.GetEmptyIndicatorByAddress(targetModuleNr, selectedEmptyIndicator.BusId, selectedEmptyIndicator.Number) is null)
            {
                if (confirmedCanNodeDuplicate && selectedEmptyIndicator.CanNode is not null
                    && CanNodeCtl.GetCanNodeByBus(targetModuleNr, selectedEmptyIndicator.BusId) is null)
                {
                    CreateDuplicate(selectedEmptyIndicator.CanNode, targetModuleNr);
                }

                CreateEmptyIndicator(selectedEmptyIndicator, targetModuleNr, taltanorMessageContainer);
            }

            return EmptyIndicatorCtl.GetEmptyIndicatorByAddress(targetModuleNr, selectedEmptyIndicator.BusId, selectedEmptyIndicator.Number);
        }

        /// <summary>
        /// Returns the target module's node with the master's bus id. If there is none, it
        /// duplicates the master module's node with that bus id and adds an info message. It
        /// returns null with an error message when neither node exists or the duplication fails.
        /// </summary>
        private CanNode GetOrCreateCanNode(short targetModuleNr, short masterModuleNr, int masterBusId, TaltanorMessageContainer taltanorMessageContainer)
        {
            CanNode canNodeOfTargetModul = CanNodeCtl.GetCanNodeByBus(targetModuleNr, masterBusId);
            if (canNodeOfTargetModul == null)
            {
                CanNode canNodeOfMasterModul = CanNodeCtl.GetCanNodeByBus(masterModuleNr, masterBusId);
                if (canNodeOfMasterModul != null)
                {
                    taltanorMessageContainer.Add(MessageType.INFO, $"CanNode mit der BusId {canNodeOfMasterModul.BusId} soll in das Modul {targetModuleNr} eingefügt werden.");
                    canNodeOfTargetModul = CreateDuplicate(canNodeOfMasterModul, targetModuleNr);
                }
                if (canNodeOfTargetModul == null)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, $"Es wurde kein CanNode mit der BusId {masterBusId} gefunden und konnte auch nicht im Modul {targetModuleNr} erstellt werden!");
                    return null;
                }
            }
            return canNodeOfTargetModul;
        }

        /// <summary>
        /// Maps a mix partner to the valve at the same bus id and number in the given module;
        /// returns null when there is no partner or the module has no such valve.
        /// </summary>
        internal Valve? GetModuleMixparter(short actModule, Valve? mixPartner)
        {
            if (mixPartner is null)
            {
                return null;
            }
            return ValveCtl.GetValveByBus(actModule, mixPartner.BusId, mixPartner.Number);
        }

        /// <summary>
        /// Resolves a signaling valve into the target module. Null, the NoSignalOutput placeholder
        /// and valves without a CAN node all map to the placeholder, and a valve already in the
        /// target module is kept. Otherwise the valve at the same address there is used, or the
        /// placeholder with an info message when none exists, so the result is never null.
        /// </summary>
        internal Valve GetModuleSignalingValve(short targetModuleNr, Valve signalingValve, TaltanorMessageContainer? taltanorMessageContainer = null)
        {
            if(signalingValve is null || ReferenceEquals(signalingValve, SysPlaceholder.NoSignalOutput) || signalingValve.CanNode is null)
            {
                return SysPlaceholder.NoSignalOutput;
            }

            // A valve that already belongs to the target module needs no address lookup and is
            // returned unchanged.
            if(signalingValve.ModuleNr == targetModuleNr)
            {
                return signalingValve;
            }

            Valve moduleValve = ValveCtl.GetValveByBus(targetModuleNr, signalingValve.BusId, signalingValve.Number);
            if (moduleValve is null)
            {
                taltanorMessageContainer?.Add(MessageType.INFO, Ausgabetexte.MissingThing_i.Replace("{0}",
                    Ausgabetexte.ValveTypeEnum_SIGNALING_OUTPUT + " " + signalingValve.BusId + "." + signalingValve.Number)
                    + " (" + Ausgabetexte.Modul + " " + targetModuleNr + ")");
                return SysPlaceholder.NoSignalOutput;
            }

            return moduleValve;
        }
    }
}
