/*
 * Manages empty indicators on top of their reservoir and factory. After loading, it links each
 * indicator to its CAN node and signaling valve, and it finds indicators by CAN node, bus address
 * or DBKey. Barrel switch lines can be shared between modules: a subscriber names its source line
 * by SourceModuleNr, BusId and Number, and several methods here follow or remove those links.
 * Deleting an indicator first detaches or deletes the tap layouts that use it, and only then calls
 * the base delete. Updates go through DuplicateManager when the domain manager says the module
 * uses a domain, and through UpdateBase otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Domain;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    /// <summary>
    /// Every reservoir call in this class passes true as the second argument of GetSmartProducts,
    /// except GetEmptyIndicators, which names it incBarrelSwitch. So barrel switch lines are
    /// included in the results.
    /// </summary>
    public class  EmptyIndicatorCtl : SmartProductCtl
    {
        #region Constructor
        public EmptyIndicatorCtl( EmptyIndicatorFactory smartFactory,   EmptyIndicatorReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }
        #endregion

        #region Reservoir
        internal  EmptyIndicatorReservoir GetReservoir()
        {
            // The as cast gives null if the stored reservoir has another type. The constructor
            // stores an EmptyIndicatorReservoir.
            return smartReservoir as  EmptyIndicatorReservoir;
        }
        #endregion

        #region Assign other Objects
        /// <summary>
        /// Replaces each indicator's CanNode with the reservoir instance that has the same DBKey.
        /// The current object is passed along as the second argument.
        /// </summary>
        internal void SetCanNodes( CanNodeReservoir canNodeReservoir)
        {
            foreach (var moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (var emptyIndicator in GetReservoir().GetSmartProducts(moduleNr, true))
                {
                    // An indicator without its own CAN node counts as resolved. One that has its
                    // own node but a null CanNode keeps breturn false and is logged as a serious
                    // error.
                    bool breturn = false;
                    if (!emptyIndicator.HasOwnCanNode)
                    {
                        breturn = true;
                    }
                    else  if (emptyIndicator.CanNode != null)
                    {
                        breturn = emptyIndicator.SetCanNode( canNodeReservoir.GetSmartProduct(emptyIndicator.CanNode.DBKey, emptyIndicator.CanNode));
                    }

                    if (!breturn)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "EmptyIndicatorCtl.SetCanNodes: CanNode konnte nicht geladen werden", emptyIndicator);
                    }
                }
            }
        }
        #endregion

        #region Properties
        #region Receiver
        internal EmptyIndicator GetEmptyIndicator(CanNode canNode, int number)
        {
            if (canNode == null)
            {
                return null;
            }
            // Returns the first match on the node's DBKey and Number, or null. Indicators with no
            // CanNode are skipped rather than dereferenced.
            return GetReservoir().GetSmartProducts(canNode.ModuleNr, true).Find(delegate( EmptyIndicator x) { return x.CanNode != null && x.CanNode.DBKey.Equals(canNode.DBKey) && x.Number == number; });
        }
        internal List< EmptyIndicator> GetEmptyIndicators(CanNode canNode, bool incBarrelSwitch)
            {
                if (canNode == null)
                {
                    return new List< EmptyIndicator>();
                }
            // A null node gives an empty list, not null, so callers can iterate without checking.
            return GetReservoir().GetSmartProducts(canNode.ModuleNr, incBarrelSwitch).FindAll(delegate( EmptyIndicator x) { return x.CanNode != null && x.CanNode.DBKey.Equals(canNode.DBKey); });
        }
        #endregion
        #endregion
        #region Functions
        #region Create, Delete

        internal bool CanDelete(EmptyIndicator emptyIndicator)
        {
            // Blocks deletion for null, for firmware line numbers as judged by MuxEmptyIndicator,
            // and for indicators a pressure controller uses.
            return emptyIndicator != null
                && !MuxEmptyIndicator.IsFwLineNumber(emptyIndicator.Number)
                && !IsUsedByPressureController(emptyIndicator);
        }

        internal string GetDeleteBlockedReason(EmptyIndicator emptyIndicator)
        {
            if (CanDelete(emptyIndicator))
            {
                return null;
            }

            // If the indicator is both a firmware line and used by a pressure controller, the
            // pressure controller text is returned. That check wins.
            if (!IsUsedByPressureController(emptyIndicator))
            {
                return Ausgabetexte.EmptyIndicatorType_FWLINE;
            }

            return Ausgabetexte.DeleteBlockedUsedByPressureController;
        }

        internal bool IsUsedByPressureController(EmptyIndicator emptyIndicator)
        {
            // If no pressure controller controller exists, the null-conditional result is null,
            // and null == true is false, so the indicator counts as unused.
            return GetDataLoader().GetPressureControllerCtl()?.IsUsedByPressureController(emptyIndicator) == true;
        }

        internal override bool Delete(  SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            return DeleteEmptyIndicator(smartProduct, preReporting);
        }

        bool DeleteEmptyIndicator(  SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen EmptyIndicator ", smartProduct);

            // A non-EmptyIndicator argument throws InvalidCastException here.
            var emptyIndicator =   (EmptyIndicator)smartProduct;
            // ToList takes a snapshot, because the layouts are changed or deleted inside the loop.
            // Layouts are matched by DBKey within the indicator's own module.
            foreach (var tapLayout in GetDataLoader().GetTapLayoutCtl().GetReservoir().GetSmartProducts(emptyIndicator.ModuleNr).Where(x => x.EmptyIndicator != null && x.EmptyIndicator != null && x.EmptyIndicator.DBKey.Equals(emptyIndicator.DBKey)).ToList())
            {
                // Without a report queue, the layout loses its indicator. It is then deleted if
                // DeleteIfEmpty finds it empty, and updated otherwise.
                if (preReporting == null)
                {
                    tapLayout.SetEmptyIndicator(null);
                    if (!GetDataLoader().GetTapLayoutCtl().DeleteIfEmpty(tapLayout, preReporting))
                    {
                        GetDataLoader().GetTapLayoutCtl().Update(tapLayout, tapLayout.DBKey);
                    }
                }
                else if (tapLayout.TapPool == null && tapLayout.Valve == null && tapLayout.FlowCounter == null)
                {
                    GetDataLoader().GetTapLayoutCtl().Delete(tapLayout, preReporting);
                }
            }

            return base.Delete(emptyIndicator, preReporting);
        }
        #endregion
       #region Update

         internal override bool  Update (   SmartProduct smartProduct, DBKey  dBKey)
	    {
             bool breturn;
		    if(GetDataLoader().GetDomainManager().UseDomain(smartProduct.ModuleNr))
		    {
                breturn= DuplicateManager.Instance.Update(smartProduct as  EmptyIndicator, dBKey);
            }
            else
		    {
                breturn= UpdateBase(smartProduct, dBKey);
            }
		    return breturn;
	    }
        #endregion
        #region Get
        internal EmptyIndicator GetEmptyIndicatorByBus(short moduleNr, int busId, int number)
        {
            return GetEmptyIndicatorByAddress(moduleNr, busId, number);
        }

        /// <summary>
        /// Only indicators with HasBusAddress take part, so an indicator with a matching BusId and
        /// Number but no bus address is not found.
        /// </summary>
        internal EmptyIndicator GetEmptyIndicatorByAddress(short moduleNr, int busId, int number)
        {
            return GetReservoir().GetSmartProducts(moduleNr, true)
                .Find(x => x.HasBusAddress && x.BusId == busId && x.Number == number);
        }

        internal List<EmptyIndicator> GetBarrelSwitchLines(CanNode canNode)
        {
            if (canNode == null)
            {
                return new List<EmptyIndicator>();
            }

            // Only the node's module and bus are used, not its DBKey. Barrel lines on any node of
            // that bus in the module are returned.
            return GetBarrelSwitchLines(canNode.ModuleNr, canNode.BusId);
        }

        private List<EmptyIndicator> GetBarrelSwitchLines(short moduleNr, int busId)
        {
            // The result is sorted by Number.
            return GetReservoir().GetSmartProducts(moduleNr, true)
                .Where(x => x.HasBusAddress && x.BusId == busId && MuxEmptyIndicator.IsBarrelSwitchLine(x))
                .OrderBy(x => x.Number)
                .ToList();
        }

        internal List<short> GetBarrelLineSubscriberModules(CanNode canNode)
        {
            if (canNode == null)
            {
                return new List<short>();
            }

            // Lists the other modules that subscribe to this node's barrel lines. Example: a node
            // in module 1 on bus 3, and a module 2 holding a subscriber line with BusId 3 and
            // SourceModuleNr 1, gives [2]. Module 1 itself is never listed.
            return GetReservoir().GetModuleNumbers()
                .Where(moduleNr => moduleNr != canNode.ModuleNr && GetBarrelLineSubscribers(moduleNr, canNode).Count > 0)
                .ToList();
        }

        internal List<EmptyIndicator> GetBarrelLineSubscribers(short moduleNr, CanNode canNode)
        {
            // canNode is dereferenced here, so it must not be null.
            return GetBarrelSwitchLines(moduleNr, canNode.BusId)
                .FindAll(x => x.IsSubscriber && x.SourceModuleNr == canNode.ModuleNr);
        }

        internal void DeleteBarrelLineSubscriptions(CanNode canNode, ReportQueue preReporting = null)
        {
            // A null node yields no barrel lines, so the loop does nothing.
            foreach (var emptyIndicator in GetBarrelSwitchLines(canNode).FindAll(x => x.IsSubscriber))
            {
                // The source is resolved before the subscriber is deleted.
                var source = GetShareSource(emptyIndicator);
                Delete(emptyIndicator, preReporting);

                // Once a publisher has no subscribers left in any module, a clone of it is set
                // local and saved through UpdateBase. That path bypasses the domain route of
                // Update. This step is skipped when only reporting.
                if (preReporting == null && source != null && source.IsPublisher && !HasSubscribers(source))
                {
                    var local = EmptyIndicator.Clone(source);
                    local.SetLocal();
                    UpdateBase(local, local.DBKey);
                }
            }
        }

        private bool HasSubscribers(EmptyIndicator source)
        {
            // A subscriber matches on the source's module, BusId and Number, in every module of
            // the reservoir.
            return GetReservoir().GetModuleNumbers().Any(moduleNr =>
                GetReservoir().GetSmartProducts(moduleNr, true)
                    .Exists(x => x.IsSubscriber && x.SourceModuleNr == source.ModuleNr
                        && x.BusId == source.BusId && x.Number == source.Number));
        }

        internal List<EmptyIndicator> FindLeadModuleBarrelLineShareSources(CanNode canNode)
        {
            var breturn = new List<EmptyIndicator>();
            // Only nodes marked DoNotTouch are considered. Any other node, or null, gives an empty
            // list.
            if (canNode == null || !canNode.DoNotTouch)
            {
                return breturn;
            }

            var leadModuleNr = GetDataLoader().GetDomainManager().WhoHasTheTouch(canNode.ModuleNr, canNode.BusId);
            // A negative answer from the domain manager, or the node's own module, means there is
            // no other lead module to copy from.
            if (leadModuleNr < 0 || leadModuleNr == canNode.ModuleNr)
            {
                return breturn;
            }

            foreach (var source in GetBarrelSwitchLines((short)leadModuleNr, canNode.BusId))
            {
                // A lead barrel line is offered only if the node's module has no indicator at the
                // same bus address yet. What is offered is its share source, not the line itself.
                if (GetEmptyIndicatorByAddress(canNode.ModuleNr, source.BusId, source.Number) == null)
                {
                    var shareSource = GetShareSource(source);
                    if (shareSource != null)
                    {
                        breturn.Add(shareSource);
                    }
                }
            }

            return breturn;
        }

        /// <summary>
        /// Takes the name from the first tap layout using the indicator. A flow counter name is
        /// used first, then a valve name, then "". Example: a layout with counter "A" and valve "B"
        /// gives "A". With no layouts it returns null and changes nothing.
        /// </summary>
        internal string  ResetName ( EmptyIndicator emptyIndicator, bool callUpdate = true)
         {
             var tapLayouts = GetDataLoader().GetTapLayoutCtl().GetTapLayouts(emptyIndicator);
             if( tapLayouts.Count ==0)
             {
                 return null;
             }
            string breturn = "";
             var tapLayout =  tapLayouts.First();
             if (tapLayout.FlowCounter != null)
             {
                 breturn = tapLayout.FlowCounter.Name;
             }
             else if (tapLayout.Valve != null)
             {
                 breturn = tapLayout.Valve.Name;
             }


             // With callUpdate false, the name is only computed. Otherwise it is stored and saved
             // through Update, so the domain routing applies.
             if(callUpdate)
             {

                 emptyIndicator.Name = breturn;
                 Update(emptyIndicator, emptyIndicator.DBKey);
             }
            return breturn;
         }

        internal  EmptyIndicator GetEmptyIndicator( DBKey  dBKey )
        {
              EmptyIndicator emptyIndicator=GetReservoir().GetSmartProduct(dBKey, true);



            return emptyIndicator;
        }

        internal EmptyIndicator GetShareSource(EmptyIndicator  emptyIndicator)
        {
            if (emptyIndicator == null)
            {
                return null;
            }

            if(!emptyIndicator.IsSubscriber)
            {
                // A non-subscriber is its own source.
                return emptyIndicator;
            }

            // Searches the subscriber's SourceModuleNr for a non-subscriber that has a CanNode and
            // the same BusId and Number. Returns null if there is none.
            return GetReservoir().GetSmartProducts(emptyIndicator.SourceModuleNr, true).Find(x => !x.IsSubscriber && x.CanNode != null && x.BusId == emptyIndicator.BusId && x.Number == emptyIndicator.Number);
        }

        internal List<EmptyIndicator> GetDomainShareSourcesForModule(short moduleNr)
        {
            var breturn = new List<EmptyIndicator>();
            foreach (var emptyIndicator in GetDataLoader().GetDomainManager().GetDomainEmptyIndicators(moduleNr, false, true))
            {
                var source = GetShareSource(emptyIndicator);
                // Sources owned by the module itself are skipped. So are those with no source
                // found.
                if (source == null || source.ModuleNr == moduleNr)
                {
                    continue;
                }

                // Addresses the module already has locally are skipped.
                if (GetEmptyIndicatorByAddress(moduleNr, source.BusId, source.Number) != null)
                {
                    continue;
                }

                // Duplicates are detected by BusId and Number only, so two sources from different
                // modules at the same address produce one entry.
                if (breturn.Exists(x => x.BusId == source.BusId && x.Number == source.Number))
                {
                    continue;
                }

                breturn.Add(source);
            }

            // The result is sorted by module, then bus, then number.
            return breturn.OrderBy(x => x.ModuleNr).ThenBy(x => x.BusId).ThenBy(x => x.Number).ToList();
        }
        #endregion
        #endregion

        internal void SetSignalingValve(ValveReservoir valveReservoir)
        {
            foreach (var moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (var emptyIndicator in GetReservoir().GetSmartProducts(moduleNr, true))
                {
                    // A valve that is already the placeholder is skipped. The comparison is by
                    // reference.
                    if (emptyIndicator.SignalingValve == SysPlaceholder.NoSignalOutput)
                    {
                        continue;
                    }

                    // An empty DBKey is turned into the placeholder instead of being looked up.
                    if (emptyIndicator.SignalingValve.DBKey.IsEmpty)
                    {
                        emptyIndicator.SetSignalingValve(SysPlaceholder.NoSignalOutput);
                    }
                    else
                    {
                        var valve = valveReservoir.GetSmartProduct(emptyIndicator.SignalingValve.DBKey, true);
                        if (valve == null)
                        {
                            // An unresolved valve is logged together with a repair statement and
                            // the module's config database connection string. It then falls back
                            // to the placeholder.
                            LogWriter.Instance.LogErrorAndSolution(MessageType.ERROR_SERIOUS, "EmptyIndicatorCtl.SetSignalingValve: Valve " + emptyIndicator.SignalingValve.DBKey.Description + " konnte nicht geladen werden", "UPDATE EmptyIndicators SET signalingValveId = NULL WHERE signalingValveId =" + emptyIndicator.SignalingValve.DBKey.Key1.KeyInt32.ToString(), smartFactory.GetConnectionString(emptyIndicator.ModuleNr, DbId.CONFIG_MODULE));
                        }

                        emptyIndicator.SetSignalingValve(valve ?? SysPlaceholder.NoSignalOutput);
                    }
                }
            }
        }
    }
}
