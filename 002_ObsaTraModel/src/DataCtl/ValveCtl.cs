/*
 * Manages valves held in a ValveReservoir: it links them to CAN nodes and mix partners after
 * loading, answers lookups by node, bus address and mix group, and inserts, updates or deletes
 * them together with the records that depend on them. SaveValveWithLayout runs a full edit in a
 * fixed order. It writes the valve, then its mix valve group, auxiliary and switching assignments,
 * tap layout and mix sequence steps, reading them from a ValveEditState and returning a
 * ValveSaveResult. Deleting first detaches or removes code cap devices, scale doors, aux valves,
 * tap layouts, empty indicators and signaling references, then the valve, then its automatic
 * reverse CAN node object. A non-null ReportQueue turns the steps shown here into text lines
 * describing the change and is passed on to the other controllers' Delete calls. Pump valves also
 * keep an automatic reverse CAN node object in step on insert, update and delete.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Domain;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    /// <summary>
    /// The constructor hands the reservoir and factory to the base class setters, and GetReservoir
    /// casts the stored reservoir back to ValveReservoir for all valve lookups below.
    /// </summary>
    public class ValveCtl : SmartProductCtl
    {
        /// <summary>
        /// Fetched once per instance from the current data loader. When it is null, all three
        /// AutomaticRevert methods make no change and report success.
        /// </summary>
        private readonly CanNodeObjectCtl? canNodeObjectCtl = DataLoaderFactory.Instance.GetDataLoader().GetCanNodeObjectCtl();

        public ValveCtl(ValveFactory smartFactory, ValveReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        /// <summary>
        /// Yields null if the base reservoir is not a ValveReservoir. The callers in this class
        /// dereference the result directly, so they rely on the constructor having received a
        /// ValveReservoir.
        /// </summary>
        internal ValveReservoir? GetReservoir()
        {
            return smartReservoir as ValveReservoir;
        }

        /// <summary>
        /// Walks every valve of every module and replaces its CanNode with the instance that
        /// canNodeReservoir holds under the same DBKey, so valves share that reservoir's node
        /// objects. The current node is passed as the second argument. Valves without a node are
        /// logged as serious errors and left as they are.
        /// </summary>
        internal void SetCanNodes(CanNodeReservoir canNodeReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Valve valve in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (valve.CanNode != null)
                    {
                        valve.SetCanNode(canNodeReservoir.GetSmartProduct(valve.CanNode.DBKey, valve.CanNode));
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "ValveCtl.SetCanNodes: CanNode konnte nicht geladen werden", valve);
                    }
                }
            }
        }

        /// <summary>
        /// Stamps the module number on each valve of that module and on its CanNode. The node is
        /// dereferenced without a check, so every valve of the module needs one at this point.
        /// </summary>
        internal void SetModulNr(short moduleNr)
        {
            foreach (Valve valve in GetReservoir().GetSmartProducts(moduleNr))
            {
                valve.ModuleNr = moduleNr;
                valve.CanNode.ModuleNr = moduleNr;
            }
        }

        /// <summary>
        /// For each valve that has a MixPartner, replaces the reference with the instance found in
        /// valveReservoir by DBKey.
        /// </summary>
        internal void SetMixPartner(ValveReservoir valveReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Valve valve in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (valve.MixPartner != null)
                    {
                        Valve mixPartnerValve = valveReservoir.GetSmartProduct(valve.MixPartner.DBKey, true);

                        if (mixPartnerValve != null)
                        {
                            // A valve that names itself is logged as a serious error but is still
                            // linked to itself by the next step.
                            if (mixPartnerValve == valve)
                            {
                                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "ValveCtl.SetMixPartner: " + valve.GetTechnicalDescription() + " hat sich selbst als MixPartner (#5681 Altdaten)", valve);
                            }

                            valve.SetMixPartner(mixPartnerValve);
                        }
                        else
                        {
                            // When the partner cannot be found, the error is logged and the old
                            // reference stays on the valve.
                            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "ValveCtl.SetMixPartner: MixPartner für " + valve.MixPartner.GetTechnicalDescription() + " konnte nicht geladen werden", valve);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the valves in the node's module that are attached to this node, matched by
        /// DBKey. A null node yields an empty list.
        /// </summary>
        internal List<Valve> GetValves(CanNode canNode)
        {
            if (canNode == null)
            {
                return new List<Valve>();
            }

            // Valves without a node are skipped. Any valve whose Id equals int.MaxValue is also
            // left out.
            return GetReservoir().GetSmartProducts(canNode.ModuleNr).FindAll(x => x.CanNode != null && x.Id != int.MaxValue && x.CanNode.DBKey.Equals(canNode.DBKey));
        }

        /// <summary>
        /// Looks up argValve's tap layout and returns the candidates of its mix valve group through
        /// the overload below. A null valve yields an empty list, and so does a missing tap layout,
        /// which is also logged.
        /// </summary>
        internal List<Valve> GetMixpartnerAvaliable(Valve argValve)
        {
            List<Valve> mixpartner = new List<Valve>();

            if (argValve == null)
            {
                return mixpartner;
            }

            TapLayout tapLayout = GetDataLoader().GetTapLayoutCtl().GetTapLayout(argValve);
            if (tapLayout == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS,"Valve " + argValve.GetTechnicalDescription() + " hat kein TapLayout!");
                return mixpartner;
            }
  
            return GetMixpartnerAvaliable(argValve, tapLayout.MixValveGroupId);
        }

        /// <summary>
        /// Returns the valves in argValve's module whose MixPartner carries argValve's Id, that is,
        /// the valves that name argValve as their partner. Matching is by Id, not by object
        /// identity. The list is empty when argValve is null or not of type MIX.
        /// </summary>
        internal List<Valve> GetMixpartner(Valve argValve)
        {
            List<Valve> mixpartner = new List<Valve>();

            if (argValve == null || argValve.Type != ValveTypeEnum.MIX)
            {
                return mixpartner;
            }

            foreach (Valve valve in GetReservoir().GetSmartProducts(argValve.ModuleNr))
            {
                if (valve.MixPartner != null && valve.MixPartner.Id == argValve.Id)
                {
                    mixpartner.Add(valve);
                }
            }

            return mixpartner;
        }

        /// <summary>
        /// Collects the MIX valves in argValve's module, other than argValve itself (compared by
        /// Id). Each must have a tap layout in argMixValveGroupId of type MIX_MAIN_INGEDIENT or
        /// MIX_MAIN_TAP_INGREDIENT. argValve's own type is not checked here.
        /// </summary>
        internal List<Valve> GetMixpartnerAvaliable(Valve argValve, int argMixValveGroupId)
        {
            List<Valve> mixpartner = new List<Valve>();

            if (argValve == null)
            {
                return mixpartner;
            }

            foreach (Valve valve in GetReservoir().GetSmartProducts(argValve.ModuleNr))
            {
                if (valve.Type == ValveTypeEnum.MIX && valve.Id != argValve.Id)
                {
                    TapLayout tapLayout = GetDataLoader().GetTapLayoutCtl().GetTapLayout(valve);
                    // Candidates without a tap layout are logged and skipped rather than ending
                    // the search.
                    if (tapLayout == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Valve " + valve.GetTechnicalDescription() + " hat kein TapLayout!");
                        continue;
                    }

                    if (tapLayout.MixValveGroupId != argMixValveGroupId)
                    {
                        continue;
                    }

                    if (tapLayout.Type != TapLayoutTypeEnum.MIX_MAIN_INGEDIENT && tapLayout.Type != TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT)
                    {
                        continue;
                    }

                    mixpartner.Add(valve);
                }
            }

            // Sort uses Valve's default comparison, so the order of the returned list is whatever
            // that comparison defines.
            mixpartner.Sort();

            return mixpartner;
        }

        internal Valve GetValve(DBKey dBKey)
        {
            return GetReservoir().GetSmartProduct(dBKey, true);
        }

        /// <summary>
        /// Returns the first valve in the given list that has a CAN node and the given bus id and
        /// number, or null when none matches. For example, busId 2 and number 5 find the valve
        /// addressed as 2/5 only if its CanNode is set.
        /// </summary>
        internal Valve GetValveByBus(List<Valve> valves, int busId, int number)
        {
            return valves.Find(x => x.CanNode != null && x.BusId == busId && x.Number == number);
        }

        /// <summary>
        /// Runs the same search over the reservoir's valves of moduleNr and also requires the
        /// valve's own ModuleNr to equal moduleNr.
        /// </summary>
        internal Valve GetValveByBus(short moduleNr, int busId, int number)
        {
            return GetReservoir().GetSmartProducts(moduleNr).Find(x => x.CanNode != null && x.BusId == busId && x.Number == number && x.ModuleNr == moduleNr);
        }

        internal bool HardcodeBaseUpdate(SmartProduct smartProduct, DBKey dBKey)
        {
            // bei BeverageLine.xml-Import und Update Ventil muss immer hart gespeichert werden
            bool result = UpdateBase(smartProduct, dBKey) && UpdateAutomaticRevert(smartProduct as Valve);
            // The config-changed flag is set with the current time whether or not either step
            // above succeeded. The automatic reverse step runs only after a successful base
            // update, because && stops at a false result.
            DataLoaderFactory.Instance.TaltanorComposite.SetConfigChanged(true, DateTime.Now);
            return result;
        }

        /// <summary>
        /// Returns true when the valve's module does not use domains; otherwise DuplicateManager
        /// decides.
        /// </summary>
        internal bool UpdateAutomaticRevertPossible(Valve valve)
        {
            return !GetDataLoader().GetDomainManager().UseDomain(valve.ModuleNr) || DuplicateManager.Instance.UpdateAutomaticRevertPossible(valve, valve.DBKey);
        }

        internal override bool Update(SmartProduct smartProduct, DBKey dBKey)
        {
            // Modules that use domains hand the whole update to DuplicateManager, so this method
            // does no automatic reverse update for them.
            bool stringlinelincensed = GetDataLoader().GetDomainManager().UseDomain(smartProduct.ModuleNr);
            bool result;

            if (stringlinelincensed)
            {
                result = DuplicateManager.Instance.Update(smartProduct as Valve, dBKey);
            }
            else
            {
                result = UpdateBase(smartProduct, dBKey);
                // Without domains, the automatic reverse object is written only when UpdateBase
                // succeeded.
                result = result && UpdateAutomaticRevert(smartProduct as Valve);
            }

            return result;
        }

        /// <summary>
        /// Sets valveGroup as the MixValveGroupId on the tap layout of every domain valve in the
        /// module that shares the saved valve's bus id and number, and saves each layout. The
        /// result is always true. For example, a valve at bus 2, number 5 with valveGroup 3 gives
        /// every domain valve at 2/5 in the module group 3.
        /// </summary>
        internal bool UpdateValveGroup(int valveGroup, SmartProduct smartProduct)
        {
            bool result = true;
            // The reference valve is read from the reservoir by DBKey, not taken from the
            // argument, so it must exist there or the filter below fails.
            Valve valve = GetReservoir().GetSmartProduct(smartProduct.DBKey, true);
            // alle Ventil mit dem gleichen Idx zuweisen
            IEnumerable<Valve> valves = GetDataLoader().GetDomainManager().GetDomainValves(smartProduct.ModuleNr, true).Where(x => x.BusId.Equals(valve.BusId) && x.Number.Equals(valve.Number));
            foreach (Valve sameValve in valves)
            {
                // Valves without a tap layout are skipped silently; those expected to have one but
                // lacking it are logged below.
                if (MuxValve.HasNoTapLayout(sameValve))
                {
                    continue;
                }

                TapLayout tapLayout = GetDataLoader().GetTapLayoutCtl().GetTapLayout(sameValve);
                if (tapLayout != null)
                {
                    tapLayout.MixValveGroupId = valveGroup;
                    GetDataLoader().GetTapLayoutCtl().Update(tapLayout, tapLayout.DBKey);

                }
                else
                {
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "für das Ventil " + sameValve.GetTechnicalDescription() + " wurde kein TapLayout gefunden.");
                }
            }

            return result;
        }

        /// <summary>
        /// Saves a valve edit in a fixed order: insert or update, mix valve group (existing valves
        /// only), aux assignments, tap layout, mix ratio propagation, switching partners, then mix
        /// sequence type sync. A failed insert or update is stored in Result but does not stop the
        /// later steps.
        /// </summary>
        internal ValveSaveResult SaveValveWithLayout(ValveEditState editState,
            TaltanorMessageContainer taltanorMessageContainer,
            Func<Valve, bool> confirmMixRatioPropagation)
        {
            ValveSaveResult result = new ValveSaveResult();
            Valve myValve = editState.Valve;
            if (editState.IsNew)
            {
                result.Result = Insert(myValve);
            }
            else
            {
                // HardcodeBaseUpdate takes the UpdateBase path even for domain modules, skipping
                // DuplicateManager.
                result.Result = editState.HardcodeBaseUpdate ? HardcodeBaseUpdate(myValve, myValve.DBKey) : Update(myValve, myValve.DBKey);
                // The group comes from the edited tap layout, so editState.TapLayout must be set
                // for existing valves. New valves skip this step.
                UpdateValveGroup(editState.TapLayout.MixValveGroupId, myValve);
            }
            AuxValveCtl auxValveCtl = GetDataLoader().GetAuxValveCtl();
            // Aux assignments apply only when the saved valve is a switching valve. An assigned
            // entry makes the listed valve auxiliary to myValve; otherwise that link is removed.
            if (MuxValve.IsSwitching(myValve))
            {
                foreach (ValveAssignment assignment in editState.AuxValveAssignments)
                {
                    Valve valve = assignment.Valve;
                    if (assignment.Assigned)
                    {
                        auxValveCtl.AddAuxValve(valve, myValve);
                    }
                    else
                    {
                        auxValveCtl.RemoveAuxValve(valve, myValve);
                    }
                }
            }

            // The layout returned by ManageTapLayout is passed to the caller and used by the final
            // sync step.
            result.TapLayout = GetDataLoader().GetTapLayoutCtl().ManageTapLayout(editState.TapLayout, FlowCounterModeEnum.VALVE);
            // Propagation is considered only for existing valves whose change from PreviousValve
            // qualifies. The confirmation callback is called only when the valve has keys, since
            // && stops at Count > 0 first.
            if (!editState.IsNew && MuxValve.IsMixRatioPropagationCandidate(editState.PreviousValve, myValve, editState.TapLayout.Type))
            {
                List<Key> keys = GetDataLoader().GetKeyCtl().GetKeys(myValve, true);
                if (keys.Count > 0 && confirmMixRatioPropagation(myValve))
                {
                    GetDataLoader().GetMixSequenceCtl().PropagateMixRatioChange(myValve, keys);
                }
            }

            // When switching is supported but not in use, all aux valves of myValve are removed.
            // Otherwise each assignment links or unlinks a switching partner.
            if (editState.SwitchingSupported)
            {
                if (!editState.UseSwitching)
                {
                    auxValveCtl.RemoveAllAuxValves(myValve);
                }
                else
                {
                    foreach (ValveAssignment assignment in editState.SwitchingAssignments)
                    {
                        Valve valve = assignment.Valve;
                        if (assignment.Assigned)
                        {
                            auxValveCtl.AssignSwitchingPartner(myValve, valve, editState.TargetModuleNr, taltanorMessageContainer, out Valve duplicceValve);
                            // The first warning or error ends the save at once. Later assignments
                            // and the mix sequence sync are skipped, and Aborted is set. Result
                            // becomes true when only warnings exist and false when an error
                            // exists.
                            if (taltanorMessageContainer.HasErrorOrWarning())
                            {
                                result.Aborted = true;
                                result.Result = !taltanorMessageContainer.HasError();
                                return result;
                            }
                            // A duplicate valve created while assigning the partner is handed to
                            // the caller through CreatedDuplicates.
                            if (duplicceValve != null)
                            {
                                result.CreatedDuplicates.Add(duplicceValve);
                            }
                        }
                        else
                        {
                            // Here myValve is passed first, matching AssignSwitchingPartner, while
                            // the aux branch above passes it second.
                            auxValveCtl.RemoveAuxValve(myValve, valve);
                        }
                    }
                }
            }
            // Runs only when ManageTapLayout returned a layout. Keys are read here with the false
            // flag, unlike in the propagation step.
            if (!editState.IsNew && editState.SyncMixSequenceType && result.TapLayout != null)
            {
                List<Key> keys = GetDataLoader().GetKeyCtl().GetKeys(myValve, false);
                GetDataLoader().GetMixSequenceCtl().SyncMixSequenceType(result.TapLayout, keys);
            }
            return result;
        }

        internal override bool Insert(SmartProduct smartProduct)
        {
            // The automatic reverse object is written only after a successful base insert.
            return base.Insert(smartProduct) && InsertAutomaticRevert(smartProduct as Valve);
        }

        internal bool CanDelete(Valve valve)
        {
            // A valve can be deleted unless it is null or serves as the gas valve of a pressure
            // controller.
            return valve != null && !IsGasValveOfPressureController(valve);
        }

        /// <summary>Prüft, ob das Ventil als Gas-Ventil eines Drucksteuerungs-Kanals (Pressure Controller) zugewiesen ist.</summary>
        internal bool IsGasValveOfPressureController(Valve valve)
        {
            // Returns false when no pressure controller controller is available.
            return GetDataLoader().GetPressureControllerCtl()?.IsGasValveOfPressureController(valve) ?? false;
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue? preReporting = null)
        {
            // The automatic reverse object is handled only when DeleteValve returned true.
            return DeleteValve(smartProduct, preReporting) && DeleteAutomaticRevert(smartProduct as Valve, preReporting);
        }

        /// <summary>
        /// Removes or detaches every shown record that refers to the valve before the base delete.
        /// With a null preReporting the changes are applied. Otherwise scale door changes are only
        /// written to the queue, and preReporting is passed on to the other controllers' Delete
        /// calls.
        /// </summary>
        private bool DeleteValve(SmartProduct smartProduct, ReportQueue? preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen Ventil ", smartProduct);
            Valve valve = (Valve)smartProduct;

            // Code cap devices belonging to the valve are deleted outright.
            List<CodeCapDevice> codeCapDevices = GetDataLoader().GetCodeCapDeviceCtl().GetCodeCapDevices(valve);
            foreach (CodeCapDevice  codeCapDevice in codeCapDevices)
            {
                GetDataLoader().GetCodeCapDeviceCtl().Delete(codeCapDevice, preReporting);
            }

            List<ScaleDoor> scaleDoors = GetDataLoader().GetScaleDoorCtl().GetScaleDoors(valve);
            foreach (ScaleDoor scaleDoor in scaleDoors)
            {
                // Scale doors are kept and only lose their valve reference. The report line shows
                // the old valve Id being replaced by null.
                if (preReporting == null)
                {
                    scaleDoor.SetValve(null);
                    GetDataLoader().GetScaleDoorCtl().Update(scaleDoor, scaleDoor.DBKey);
                }
                else
                {
                    preReporting.Add("UPDATE " + scaleDoor.GetTechnicalDescription() + ": " + scaleDoor.Valve.Id.ToString() + " --> null");
                }
            }

            AuxValveCtl auxValveCtl = GetDataLoader().GetAuxValveCtl();
            // Aux valve links are deleted when this valve is either the controlling side or the
            // auxiliary side, compared by Id.
            foreach (AuxValve auxValve in auxValveCtl.GetReservoir().GetSmartProducts(valve.ModuleNr))
            {
                if ((auxValve.ControllingValve != null && auxValve.ControllingValve.Id == valve.Id) || (auxValve.AuxiliaryValve != null && auxValve.AuxiliaryValve.Id == valve.Id))
                {
                    // korrespondierende Abhängigkeiten an AuxValves müssen gelöscht werden
                    auxValveCtl.Delete(auxValve, preReporting);
                }
            }

            TapLayoutCtl tapLayoutCtl = GetDataLoader().GetTapLayoutCtl();
            // ToList takes a snapshot, so deleting tap layouts inside the loop does not change the
            // sequence being iterated.
            foreach (TapLayout tapLayout in tapLayoutCtl.GetReservoir().GetSmartProducts(valve.ModuleNr).Where(x => x.Valve != null && x.Valve.DBKey.Equals(valve.DBKey)).ToList())
            {
                // zuerst TapLayout.Valve aus der Datenbank löschen, damit GetSignalValves/GetEmptyIndicators aktuell ist
                if (preReporting == null)
                {
                    // The indicator is kept before the layout is cleared so that its remaining
                    // uses can be checked afterwards.
                    EmptyIndicator emptyIndicator = tapLayout.EmptyIndicator;
                    tapLayout.SetValve(null);
                    tapLayout.SetFlowCounter(null);
                    tapLayout.SetEmptyIndicator(null);
                    // DeleteIfEmpty removes the layout when nothing is left on it. If the layout
                    // stays, the cleared references are saved instead. preReporting is always null
                    // in this branch.
                    bool delete = tapLayoutCtl.DeleteIfEmpty(tapLayout, preReporting);
                    if (!delete)
                    {
                        tapLayoutCtl.Update(tapLayout, tapLayout.DBKey);
                    }

                    // The empty indicator is deleted only when no tap layout counts it any more
                    // and no pressure controller uses it.
                    if (emptyIndicator != null && tapLayoutCtl.CountEmptyIndicator(emptyIndicator) == 0 && !GetDataLoader().GetEmptyIndicatorCtl().IsUsedByPressureController(emptyIndicator))
                    {
                        // referenz von TapLayout.EmptyIndicator wird gelöscht,
                        // jetzt wird geprüft ob EmptyIndicator-Object noch GetSignalOutputs elementen vorhanden oder ob es noch als Referenz vorhanden ist
                        GetDataLoader().GetEmptyIndicatorCtl().Delete(emptyIndicator);
                    }
                }
                else
                {
                    tapLayoutCtl.Delete(tapLayout, preReporting);
                }
            }

            // Signaling references are cleared before base.Delete, as the comments in that method
            // require.
            ClearSignalingValveReferences(valve, preReporting);

            return base.Delete(valve, preReporting);
        }

        // SchemaDesaster 5.65
        private void ClearSignalingValveReferences(Valve valve, ReportQueue preReporting)
        {
            // Partner zum Valve holen und Valve-Referenz löschen
            string report = ": " + Ausgabetexte.ValveTypeEnum_SIGNALING_OUTPUT + " " + valve.Id.ToString() + " --> " + Ausgabetexte.NotSet;

            // EmptyIndicator.SignalingValve referenziert Valve.Id auf Cascade-FK, muss VOR Valve-DELETE weg sein.
            EmptyIndicatorCtl emptyIndicatorCtl = GetDataLoader().GetEmptyIndicatorCtl();
            // Empty indicators in the module whose signaling valve is this valve are pointed at
            // SysPlaceholder.NoSignalOutput and saved through UpdateBase. SignalingValve is
            // dereferenced for every indicator, so each must have one set.
            List<EmptyIndicator> emptyIndicators = emptyIndicatorCtl.GetReservoir().GetSmartProducts(valve.ModuleNr, true).Where(x => x.SignalingValve.DBKey.Equals(valve.DBKey)).ToList();
            foreach (EmptyIndicator emptyIndicator in emptyIndicators)
            {
                if (preReporting == null)
                {
                    emptyIndicator.SetSignalingValve(SysPlaceholder.NoSignalOutput);
                    emptyIndicatorCtl.UpdateBase(emptyIndicator, emptyIndicator.DBKey);
                }
                else
                {
                    preReporting.Add("UPDATE " + emptyIndicator.GetTechnicalDescription() + report);
                }
            }

            // CanFailureInputs.SignalingValve referenziert Valve.Id auf Cascade-FK.
            CanFailureInputCtl canFailureInputCtl = GetDataLoader().GetCanFailureInputCtl();
            // CAN failure inputs get the same replacement, with the same requirement that
            // SignalingValve is set.
            List<CanFailureInputs> canFailureInputs = canFailureInputCtl.GetReservoir().GetSmartProducts(valve.ModuleNr).Where(x => x.SignalingValve.DBKey.Equals(valve.DBKey)).ToList();
            foreach (CanFailureInputs canFailureInput in canFailureInputs)
            {
                if (preReporting == null)
                {
                    canFailureInput.SetSignalingValve(SysPlaceholder.NoSignalOutput);
                    canFailureInputCtl.UpdateBase(canFailureInput, canFailureInput.DBKey);
                }
                else
                {
                    preReporting.Add("UPDATE " + canFailureInput.GetTechnicalDescription() + report);
                }
            }

            // CanSensor.WarnSignValve / ErrorSignValve referenziert Valve.Id auf Cascade-FK.
            CanSensorCtl canSensorCtl = GetDataLoader().GetCanSensorCtl();
            // This step is skipped entirely when no CAN sensor controller exists.
            if (canSensorCtl != null)
            {
                List<CanSensor> canSensors = canSensorCtl.GetReservoir().GetSmartProducts(valve.ModuleNr).Where(x => x.WarnSignValve.DBKey.Equals(valve.DBKey) || x.ErrorSignValve.DBKey.Equals(valve.DBKey)).ToList();
                foreach (CanSensor canSensor in canSensors)
                {
                    if (preReporting == null)
                    {
                        // The warning and error references are checked separately, because a
                        // sensor can point at the valve through either or both. Only the matching
                        // ones are replaced.
                        if (canSensor.WarnSignValve.DBKey.Equals(valve.DBKey))
                        {
                            canSensor.SetWarnSignValve(SysPlaceholder.NoSignalOutput);
                        }
                        if (canSensor.ErrorSignValve.DBKey.Equals(valve.DBKey))
                        {
                            canSensor.SetErrorSignValve(SysPlaceholder.NoSignalOutput);
                        }
                        canSensorCtl.UpdateBase(canSensor, canSensor.DBKey);
                    }
                    else
                    {
                        preReporting.Add("UPDATE " + canSensor.GetTechnicalDescription() + report);
                    }
                }
            }
        }

        /// <summary>
        /// A null valve, or one without a tap layout, is never a valid connection. VALVE mode
        /// rejects STOP and CALL valves, and TAPPOOL mode rejects PUMP and MIX valves. Every other
        /// combination returns true.
        /// </summary>
        internal bool ValidConnection(Valve valve, FlowCounterModeEnum flowCounterMode)
        {
            if (valve == null)
            {
                return false;
            }

            // kein Taplagout -> die FlüventButtonState rechts oben im TapLayautCtrl wird "schwarz" dargestellt
            if (MuxValve.HasNoTapLayout(valve))
            {
                return false;
            }

            // Mit Flusszähler am Wasserventil kann die Leitung automatisch geschlossen werden.
            // Daher sind für diese Ventiltypen sind hier bewußt Verboten.
            if (flowCounterMode == FlowCounterModeEnum.VALVE)
            {
                if (valve.Type == ValveTypeEnum.STOP)
                {
                    return false;
                }
                if (valve.Type == ValveTypeEnum.CALL)
                {
                    return false;
                }
            }

            // Tappools mit Flusszähler können in die Pumpe reinlaufen und damit ggf. entwässert werden.
            // Daher sind für diese Ventiltypen sind hier bewußt Verboten.
            if (flowCounterMode == FlowCounterModeEnum.TAPPOOL)
            {
                if (valve.Type == ValveTypeEnum.PUMP)
                {
                    return false;
                }
                if (valve.Type == ValveTypeEnum.MIX)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Keeps the automatic reverse CAN node object in line with the valve. Only pump valves
        /// that have a CAN node and an AutomaticReverse value are handled; every other case returns
        /// true without changes.
        /// </summary>
        internal bool UpdateAutomaticRevert(Valve myValve)
        {
            if (canNodeObjectCtl == null)
            {
                return true;
            }

            if (myValve.Type != ValveTypeEnum.PUMP)
            {
                return true;
            }

            if (myValve.CanNode == null)
            {
                return true;
            }

            if (myValve.AutomaticReverse == null)
            {
                return true;
            }

            // There is nothing to write when the function is inactive and no object for it is
            // stored yet.
            bool unchangedInactiveAutoRev = !myValve.IsAutomaticReverseActive()
                && canNodeObjectCtl.GetReservoir().GetSmartProduct(myValve.AutomaticReverse.DBKey, false) == null;
            if (unchangedInactiveAutoRev)
            {
                return true;
            }

            // Otherwise the object is altered or deleted using the valve number and the reverse
            // value.
            bool savedOk = canNodeObjectCtl.AlterOrDeleteCanNodeObject(myValve.AutomaticReverse, myValve.Number, myValve.AutomaticReverse.Value);
            // Afterwards the reservoir's valve receives the object now stored on the node, fetched
            // by node, index and valve number. That valve may be a different instance than
            // myValve. Only the save outcome is returned.
            Valve valve = GetValve(myValve.DBKey);
            valve.AutomaticReverse = canNodeObjectCtl.GetCanNodeObject(myValve.CanNode, ObjectIndexEnum.AUTOMATIC_REVERSE, myValve.Number, false, "", "");
            return savedOk;
        }

        /// <summary>
        /// Writes the object only for pump valves with a CAN node whose automatic reverse is
        /// active. All other cases return true.
        /// </summary>
        internal bool InsertAutomaticRevert(Valve myValve)
        {
            if (canNodeObjectCtl == null)
            {
                return true;
            }

            if (myValve.Type != ValveTypeEnum.PUMP)
            {
                return true;
            }

            if (myValve.CanNode == null)
            {
                return true;
            }

            if (!myValve.IsAutomaticReverseActive())
            {
                return true;
            }

            return canNodeObjectCtl.AlterOrDeleteCanNodeObject(myValve.AutomaticReverse, myValve.Number, myValve.AutomaticReverse.Value);
        }

        /// <summary>
        /// Deletes the automatic reverse object found by node and valve number. Non-pump valves,
        /// valves without a node, and valves without such an object return true. In report mode a
        /// line is queued and true is returned without deleting anything.
        /// </summary>
        internal bool DeleteAutomaticRevert(Valve myValve, ReportQueue preReporting = null)
        {
            if (canNodeObjectCtl == null)
            {
                return true;
            }

            if (myValve.Type != ValveTypeEnum.PUMP)
            {
                return true;
            }

            if (myValve.CanNode == null)
            {
                return true;
            }

            CanNodeObject canNodeObject = canNodeObjectCtl.GetReservoir().GetSmartProduct(ObjectIndexEnum.AUTOMATIC_REVERSE, myValve.CanNode, myValve.Number, false);
            if (canNodeObject == null)
            {
                return true;
            }

            if (preReporting == null)
            {
                return canNodeObjectCtl.Delete(canNodeObject);
            }
            else
            {
                preReporting.Add("DELETE AutomaticRevert FROM CanNodeObject");
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the bus id is unchanged, the number changed, and the original
        /// valve belongs to more than one module. For example, a valve in two modules renumbered
        /// from bus 1, number 3 to number 4 gives true. A bus change or a null orgValve gives
        /// false. cloneValve must not be null.
        /// </summary>
        internal bool IsNumberChangeDissolvingDuplicate(Valve orgValve, Valve cloneValve)
        {
            if (orgValve == null || !orgValve.BusId.Equals(cloneValve.BusId))
            {
                return false;
            }

            if (orgValve.Number == cloneValve.Number)
            {
                return false;
            }

            return GetDataLoader().GetDomainManager().GetModulesOf(orgValve).Count > 1;
        }

        /// <summary>
        /// Ermitteln zulässiger Rohrleitungstypen für ein Ventil.
        /// </summary>
        internal List<TapLayoutTypeEnum> GetValidTapLayouts(Valve valve, TapLayout tapLayout)
        {
            List<TapLayoutTypeEnum> validTapLayouts = new List<TapLayoutTypeEnum>();

            ValveTypeEnum valveTyp = valve.Type;
            // Which tap layout types are allowed depends on the valve type, its mix partners, its
            // keys and the current layout type. tapLayout may be null and is read only with null
            // checks.
            switch (valveTyp)
            {
                case ValveTypeEnum.PUMP:
                case ValveTypeEnum.MIX:
                    // A PUMP or MIX valve without partners may take all four mix types when no key
                    // uses it. With keys, a current main type is kept alone; otherwise only the
                    // two addition types remain. For example, a partnerless MIX valve with keys
                    // and layout MIX_ADDITION_MANUAL gets MIX_ADDITION_DOSED and
                    // MIX_ADDITION_MANUAL.
                    if (GetMixpartner(valve).Count == 0)
                    {
                        if (GetDataLoader().GetKeyCtl().GetKeys(valve, false).Count == 0)
                        {
                            // Ventil noch nicht beim Mischcontroller zugewiesen ist 
                            validTapLayouts.Add(TapLayoutTypeEnum.MIX_MAIN_INGEDIENT);
                            validTapLayouts.Add(TapLayoutTypeEnum.MIX_ADDITION_DOSED);
                            validTapLayouts.Add(TapLayoutTypeEnum.MIX_ADDITION_MANUAL);
                            validTapLayouts.Add(TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT);
                        }
                        else if (tapLayout?.Type == TapLayoutTypeEnum.MIX_MAIN_INGEDIENT)
                        {
                            validTapLayouts.Add(TapLayoutTypeEnum.MIX_MAIN_INGEDIENT);
                        }
                        else if (tapLayout?.Type == TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT)
                        {
                            validTapLayouts.Add(TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT);
                        }
                        else
                        {
                            validTapLayouts.Add(TapLayoutTypeEnum.MIX_ADDITION_DOSED);
                            validTapLayouts.Add(TapLayoutTypeEnum.MIX_ADDITION_MANUAL);
                        }
                    }
                    else
                    {
                        // A valve that has partners gets only its current type when IsMainCategory
                        // accepts it, otherwise only MIX_ADDITION_DOSED.
                        validTapLayouts.Add(tapLayout != null && MuxTaplayout.IsMainCategory(tapLayout.Type) ? tapLayout.Type : TapLayoutTypeEnum.MIX_ADDITION_DOSED);
                    }
                    break;
                default:
                    // Every other valve type gets the same five entries.
                    validTapLayouts.Add(TapLayoutTypeEnum.INVALD);
                    validTapLayouts.Add(TapLayoutTypeEnum.TAP_POOL);
                    validTapLayouts.Add(TapLayoutTypeEnum.MIX_MAIN_INGEDIENT);
                    validTapLayouts.Add(TapLayoutTypeEnum.MIX_ADDITION_DOSED);
                    validTapLayouts.Add(TapLayoutTypeEnum.MIX_ADDITION_MANUAL);
                    break;
            }

            return validTapLayouts;
        }

        /// <summary>Alle fachlich für Ventile verwendbaren Enum-Werte unabhängig von der Verbindungslinie.</summary>
        internal List<ValveTypeEnum> GetAllValveTypes()
        {
            // Builds a new list of fifteen types on each call, so callers may change it freely.
            return new List<ValveTypeEnum>
            {
                ValveTypeEnum.MIX,
                ValveTypeEnum.PUMP,
                ValveTypeEnum.STOP,
                ValveTypeEnum.CALL,
                ValveTypeEnum.POWER_LOCKED,
                ValveTypeEnum.SWITCHING,
                ValveTypeEnum.AUXILIARY_PUMP,
                ValveTypeEnum.CODE_CAP,
                ValveTypeEnum.ACTUATOR,
                ValveTypeEnum.SIGNALING_OUTPUT,
                ValveTypeEnum.GAS_CONTROL,
                ValveTypeEnum.VENTING,
                ValveTypeEnum.WATER_FLUSHING,
                ValveTypeEnum.CLEANING_CONCENTRAT_VALVE,
                ValveTypeEnum.RESERVE_CLEANING_VALVE
            };
        }

        /// <summary>
        /// Starts with the current type and adds at most one allowed switch. CALL may become STOP
        /// only when the tap layout has a flow counter; STOP may become CALL; PUMP may become MIX.
        /// MIX may become PUMP unless the layout is MIX_MAIN_TAP_INGREDIENT. tapLayout is read for
        /// CALL and MIX valves, so it must not be null for those.
        /// </summary>
        internal List<ValveTypeEnum> GetValidValveTypesForNewInBeverageLine(Valve valve, TapLayout tapLayout)
        {
            List<ValveTypeEnum> validTypes = new List<ValveTypeEnum>();
            validTypes.Add(valve.Type);

            if (valve.Type == ValveTypeEnum.CALL && tapLayout.FlowCounter != null)
            {
                // Messpool kann nur an einem STOP-Ventil sein, nicht aber an einem CALL-Ventil (wird als eigene Linie dargestellt)
                validTypes.Add(ValveTypeEnum.STOP);
            }

            if (valve.Type == ValveTypeEnum.STOP)
            {
                validTypes.Add(ValveTypeEnum.CALL);
            }

            if (valve.Type == ValveTypeEnum.PUMP)
            {
                validTypes.Add(ValveTypeEnum.MIX);
            }

            if (valve.Type == ValveTypeEnum.MIX && tapLayout.Type != TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT)
            {
                validTypes.Add(ValveTypeEnum.PUMP);
            }

            return validTypes;
        }

        /// <summary>
        /// Same rules as the previous method, except that CALL may always become STOP regardless of
        /// a flow counter.
        /// </summary>
        internal List<ValveTypeEnum> GetValidValveTypesForExisting(Valve valve, TapLayout tapLayout)
        {
            List<ValveTypeEnum> validTypes = new List<ValveTypeEnum>();
            validTypes.Add(valve.Type);

            if (valve.Type == ValveTypeEnum.CALL)
            {
                validTypes.Add(ValveTypeEnum.STOP);
            }

            if (valve.Type == ValveTypeEnum.STOP)
            {
                validTypes.Add(ValveTypeEnum.CALL);
            }

            if (valve.Type == ValveTypeEnum.PUMP)
            {
                validTypes.Add(ValveTypeEnum.MIX);
            }

            if (valve.Type == ValveTypeEnum.MIX && tapLayout.Type != TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT)
            {
                validTypes.Add(ValveTypeEnum.PUMP);
            }

            return validTypes;
        }

        // BXCR-4240 MixRatio Zuweisung defaultmäßig setzen
        internal int GetDefaultMixValveGroup(Valve valve, TapLayoutTypeEnum tapLayoutType, TapLayout ownTapLayout = null, CanNode canNode = null)
        {
            // int.MinValue is the result for a valve without valve group support.
            if (!MuxValve.SupportsValveGroup(valve))
            {
                return int.MinValue;
            }

            // For MIX_MAIN_TAP_INGREDIENT the group is one above the highest group among the
            // module's other layouts of that type, and at least 1. ownTapLayout is skipped so that
            // an edited layout does not raise its own number. For example, other layouts with
            // groups 1 and 3 give 4, and none give 1.
            if (tapLayoutType == TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT)
            {
                int tapMixValveGroup = 1;
                foreach (TapLayout tapLayout in GetDataLoader().GetTapLayoutCtl().GetReservoir().GetSmartProducts(valve.ModuleNr))
                {
                    if (tapLayout.Type != TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT)
                    {
                        continue;
                    }

                    if (ownTapLayout != null && tapLayout.Id == ownTapLayout.Id)
                    {
                        continue;
                    }

                    if (tapLayout.MixValveGroupId >= tapMixValveGroup)
                    {
                        tapMixValveGroup = tapLayout.MixValveGroupId + 1;
                    }
                }

                return tapMixValveGroup;
            }

            // Otherwise a display node supplies its bus id as the group, and every other case gets
            // 1.
            if (canNode != null && canNode.IsDisplay())
            {
                return canNode.BusId;
            }

            return 1;
        }
    }

    /// <summary>
    /// An immutable pair telling SaveValveWithLayout whether to link the given valve (Assigned
    /// true) or unlink it.
    /// </summary>
    internal sealed class ValveAssignment
    {
        internal Valve Valve { get; }
        internal bool Assigned { get; }

        internal ValveAssignment(Valve valve, bool assigned)
        {
            Valve = valve;
            Assigned = assigned;
        }
    }

    /// <summary>
    /// Input for SaveValveWithLayout. The four constructor values are fixed, and the rest are set
    /// by the caller. Both assignment lists start empty, so lists left unset cause no link changes.
    /// For updates, TapLayout must not be null, because its MixValveGroupId and Type are read.
    /// </summary>
    internal sealed class ValveEditState
    {
        internal Valve Valve { get; }
        internal TapLayout TapLayout { get; }
        internal bool IsNew { get; }
        internal bool HardcodeBaseUpdate { get; }
        internal Valve PreviousValve { get; set; }
        internal bool SwitchingSupported { get; set; }
        internal bool UseSwitching { get; set; }
        internal short TargetModuleNr { get; set; }
        internal bool SyncMixSequenceType { get; set; }
        internal List<ValveAssignment> AuxValveAssignments { get; set; } = new List<ValveAssignment>();
        internal List<ValveAssignment> SwitchingAssignments { get; set; } = new List<ValveAssignment>();

        internal ValveEditState(Valve valve, TapLayout tapLayout, bool isNew, bool hardcodeBaseUpdate)
        {
            Valve = valve;
            TapLayout = tapLayout;
            IsNew = isNew;
            HardcodeBaseUpdate = hardcodeBaseUpdate;
        }
    }

    /// <summary>
    /// Output of SaveValveWithLayout. Result holds the insert or update outcome unless an abort
    /// caused by messages replaced it.
    /// </summary>
    internal sealed class ValveSaveResult
    {
        internal bool Result { get; set; }
        internal TapLayout TapLayout { get; set; }
        internal bool Aborted { get; set; }
        /// <summary>
        /// Alle bei der Speicherung (im Rahmen der Duplikat-Verwaltung) neu angelegten Ventil-Duplikate.
        /// </summary>
        internal List<Valve> CreatedDuplicates { get; } = new List<Valve>();
    }
}
