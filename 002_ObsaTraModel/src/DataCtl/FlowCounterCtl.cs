/*
 * Manages flow counters. After loading, it replaces each counter's CAN node and template with
 * reservoir instances. It finds counters by CAN node, number, id, template, bus address or DBKey.
 * Whether a counter may be deleted depends on whether its CAN node is a Holzfass. Deleting a
 * counter first detaches or deletes the tap layouts that use it. Updates go through
 * DuplicateManager for domain modules and through UpdateBase otherwise. The class can also build
 * the preset counters for a Holzfass and a MaxCleaner node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Domain;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    public class  FlowCounterCtl : SmartProductCtl
    {
        #region Constructor
        public FlowCounterCtl( FlowCounterFactory smartFactory,   FlowCounterReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }
        #endregion

        #region Reservoir
        internal  FlowCounterReservoir GetReservoir()
        {
            return smartReservoir as  FlowCounterReservoir;
        }
        #endregion

        #region Assign other Objects
        /// <summary>
        /// Every flow counter is expected to have a CAN node, unlike empty indicators, so a null
        /// CanNode is logged as a serious error. The result of SetCanNode is not checked.
        /// </summary>
        internal void SetCanNodes( CanNodeReservoir canNodeReservoir)
        {
            foreach (var moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (var flowCounter in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (flowCounter.CanNode != null)
                        flowCounter.SetCanNode( canNodeReservoir.GetSmartProduct(flowCounter.CanNode.DBKey, flowCounter.CanNode));
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "FlowCounterCtl.SetCanNodes: CanNode konnte nicht geladen werden", flowCounter);
                    }
                }
            }
        }
        /// <summary>
        /// A counter's template is replaced by the reservoir instance with the same DBKey. If no
        /// template is set, or the lookup returns null, an error is logged and the template is left
        /// null.
        /// </summary>
        internal void SetFlowCounterTemplates( FlowCounterTemplateReservoir  flowCounterTemplates)
        {
            foreach (var moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (var flowCounter in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (flowCounter.FlowCounterTemplate != null)
                        flowCounter.FlowCounterTemplate =  flowCounterTemplates.GetSmartProduct(flowCounter.FlowCounterTemplate.DBKey, true);

                    if (flowCounter.FlowCounterTemplate == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "FlowCounterCtl.SetFlowCounterTemplates: Daten konnte nicht geladen werden", flowCounter);
                    }
                }
            }
        }
        #endregion

        #region Properties
        #region Receiver
         internal List<FlowCounter> GetFlowCounters( CanNode canNode)
        {
            if (canNode == null)
            {
                return new List< FlowCounter>();
            }
            // A null node gives an empty list. Matching uses the node's DBKey within its module.
            return GetReservoir().GetSmartProducts(canNode.ModuleNr).FindAll(delegate( FlowCounter x) { return x.CanNode != null && x.CanNode.DBKey.Equals(canNode.DBKey); });
        }
        #endregion
        #endregion
        #region Functions
        #region Create, Delete
        internal  FlowCounter GetFlowCounter(CanNode canNode, int number)
        {
            if (canNode == null)
            {
                return null;
            }
            return GetReservoir().GetSmartProducts(canNode.ModuleNr).Find(delegate( FlowCounter x) { return x.CanNode != null && x.CanNode.DBKey.Equals(canNode.DBKey) && x.Number == number; });
        }

        internal  FlowCounter GetFlowCounter(short moduleNr, int id)
        {
            // Id is matched only within the given module.
            return GetReservoir().GetSmartProducts(moduleNr).Find(delegate( FlowCounter x) { return x.Id == id; });
        }

        internal List< FlowCounter> GetFlowCounters(short moduleNr, FlowCounterTemplate flowCounterTemplate)
        {
            if (flowCounterTemplate == null)
            {
                return new List< FlowCounter>();
            }

            // Counters without a template are skipped. A null template gives an empty list.
            return GetReservoir().GetSmartProducts(moduleNr).FindAll(delegate( FlowCounter x) { return x.FlowCounterTemplate != null && x.FlowCounterTemplate.DBKey.Equals(flowCounterTemplate.DBKey); });
        }

        internal bool IsFixedByHolzfass(FlowCounter flowCounter)
        {
            // A counter is fixed when CircuitBoardCtl reports its CAN node as a Holzfass.
            return flowCounter != null && GetDataLoader().GetCircuitBoardCtl().IsHolzfass(flowCounter.CanNode);
        }

        internal bool CanDelete(FlowCounter flowCounter)
        {
            if (flowCounter == null)
            {
                return false;
            }

            // A Holzfass counter can be deleted only while another counter remains on the same
            // node. Example: counters 1 and 2 on the node give a count of 2, so deletion is
            // allowed. With only counter 1 the result is false.
            return !IsFixedByHolzfass(flowCounter) || GetFlowCounters(flowCounter.CanNode).Count > 1;
        }

        internal bool CanDeleteInMultiselect(FlowCounter flowCounter)
        {
            // The count rule of CanDelete does not apply here, so no Holzfass counter can be
            // chosen in a multi-selection.
            return flowCounter != null && !IsFixedByHolzfass(flowCounter);
        }

        internal override bool  Delete(  SmartProduct  smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen FlowCounter ", smartProduct);

            // A non-FlowCounter argument throws InvalidCastException.
            var flowCounter =   (FlowCounter)smartProduct;
            // ToList makes a copy because layouts get updated or deleted inside the loop. A report
            // queue reports every layout delete that would leave it empty, and then the counter.
            foreach (var tapLayout in GetDataLoader().GetTapLayoutCtl().GetReservoir().GetSmartProducts(flowCounter.ModuleNr).Where(x => x.FlowCounter != null && x.FlowCounter != null && x.FlowCounter.DBKey.Equals(flowCounter.DBKey)).ToList())
            {
                // Without a report queue, the layout loses its counter. It is then deleted if
                // empty and updated otherwise.
                if (preReporting == null)
                {
                    tapLayout.SetFlowCounter(null);
                    if (!GetDataLoader().GetTapLayoutCtl().DeleteIfEmpty(tapLayout, preReporting))
                    {
                        GetDataLoader().GetTapLayoutCtl().Update(tapLayout, tapLayout.DBKey);
                    }
                }
                else if (tapLayout.TapPool == null && tapLayout.EmptyIndicator == null && tapLayout.Valve == null)
                {
                    GetDataLoader().GetTapLayoutCtl().Delete(tapLayout, preReporting);
                }
            }

            return base.Delete(flowCounter, preReporting);
        }
        #endregion
        #region Update

        internal  FlowCounter  GetFlowCounter( DBKey  dBKey )
        {
              // True is passed as the second argument, as in the other DBKey lookups.
              FlowCounter flowCounter=GetReservoir().GetSmartProduct(dBKey, true);



            return flowCounter;
        }

           internal override bool  Update (   SmartProduct smartProduct, DBKey  dBKey)
	    {
		    // Domain modules are updated through DuplicateManager, other modules through
		    // UpdateBase.
		    if(GetDataLoader().GetDomainManager().UseDomain(smartProduct.ModuleNr))
		    {
                return DuplicateManager.Instance.Update(smartProduct as  FlowCounter, dBKey);
            }
            else
		    {
                return UpdateBase(smartProduct, dBKey);
            }
		    
	    }
        #endregion

        internal FlowCounter GetFlowCounterByBus(short moduleNr, int busId, int number)
        {
            // Matches by BusId and Number among counters that have a CanNode.
            return GetReservoir().GetSmartProducts(moduleNr)
                .Find(x => x.CanNode != null && x.BusId == busId && x.Number == number);
        }
        #endregion
        #region Holzfass/ MaxCleaner
        /// <summary>
        /// Builds, but does not save, the counter for a Holzfass node: number 1, state 1, 250
        /// impulses per liter and the default template. Template defaults are not applied. canNode
        /// must not be null.
        /// </summary>
        internal  FlowCounter CrtHolzfass( CanNode canNode)
        {
            FlowCounter breturn = new FlowCounter(canNode.ModuleNr);
            breturn.Name =  Ausgabetexte.VirtualFlowCounter ;
            breturn.SetCanNode(canNode);
            breturn.Number = 1;
            breturn.State = 1;
            breturn.ImpulsesPerLiter = 250;
            breturn.FlowCounterTemplate =   DataManager.DataLoaderFactory.Instance.GetDataLoader().GetFlowCounterTemplateCtl().GetDefaultTemplate();
            return breturn;
        }

        internal  FlowCounter CrtMaxCleaner( CanNode canNode)
        {
            FlowCounter breturn = new  FlowCounter(canNode.ModuleNr);
            breturn.FlowCounterTemplate =   DataManager.DataLoaderFactory.Instance.GetDataLoader().GetFlowCounterTemplateCtl().GetDefaultTemplate();
          // Template defaults are applied first. The values set afterwards therefore override
          // them, as the threshold of 0 and the 700 impulses per liter do.
          new InitializerFlowCounter().ApplyTemplateDefaults (breturn, breturn.FlowCounterTemplate);
     
            breturn.Name =  Ausgabetexte.MaxCleaner;
            breturn.SetCanNode(canNode);
            // The MaxCleaner counter uses number 2, while the Holzfass counter uses number 1.
            breturn.Number = 2;
            breturn.State = 1;
            breturn.ThresholdLowImpPerSec = 0;
            breturn.ImpulsesPerLiter = 700;
            return breturn;
        }
        #endregion
    }
}
