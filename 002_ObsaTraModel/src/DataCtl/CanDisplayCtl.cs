/*
 * Manages CAN displays, kept per module. After loading, SetCanNodes resolves each display's node
 * against the CAN node reservoir. Lookups by node, or by module and bus, match only nodes of type
 * DISPLAY_MODULE. Delete first removes the display from the failure inputs unless a preReporting
 * queue is given. Insert runs a lock fix and re-sorts the reservoir after the base insert.
 */
using System.Collections.Generic;
using System.Linq;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Reservoir;
using System;
using ObsaTra.DataManager;
using ObsaTra.Model.Domain;

namespace ObsaTra.Model.DataCtl
{
    public class CanDisplayCtl : SmartProductCtl
    {
        public CanDisplayCtl(CanDisplayFactory smartFactory, CanDisplayReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal CanDisplayReservoir GetReservoir()
        {
            return smartReservoir as CanDisplayReservoir;
        }

        internal void SetCanNodes(CanNodeReservoir canNodeReservoir)
        {
            foreach (var moduleNr in GetReservoir().GetModuleNumbers())
            {
                var canDisplays = GetReservoir().GetSmartProducts(moduleNr);
                foreach (var canDisplay in canDisplays)
                {
                    if (canDisplay.CanNode != null)
                    {
                        canDisplay.SetCanNode(canNodeReservoir.GetSmartProduct(canDisplay.CanNode.DBKey, canDisplay.CanNode));
                    }
                    else
                    {
                        // A display without a node is only logged and stays in the reservoir.
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SetCanNodes: CanNode konnte nicht geladen werden", canDisplay);
                    }
                }
            }
        }

        internal CanDisplay GetCanDisplay(CanNode canNode)
        {
            if (canNode == null)
            {
                // A null node gives null instead of throwing.
                return null;
            }
            return GetCanDisplay(canNode.ModuleNr, canNode.BusId);
        }
        internal CanDisplay GetCanDisplay(short moduleNr, int busId)
        {
            // The first display whose node is on this bus and is of type DISPLAY_MODULE is
            // returned, or null if none matches.
            return GetReservoir().GetSmartProducts(moduleNr).Find(x => x.CanNode != null && x.CanNode.BusId == busId && x.CanNode.Type == CanNodeTypeEnum.DISPLAY_MODULE);
        }

        internal List<CanDisplay> GetCanDisplays(short moduleNr)
        {
            // Unlike GetCanDisplay, the node type is not checked here. Only displays without a
            // node are left out.
            return GetReservoir().GetSmartProducts(moduleNr).Where(x => x.CanNode != null).ToList();
        }

        internal LockDisplayLock GetLockDisplayLock(CanNode canNode)
        {
            return canNode?.LockDisplayLock;
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen CanDisplay ", smartProduct);

            CanDisplay canDisplay = (CanDisplay)smartProduct;
            // Failure-input cleanup runs only on a direct delete. When a preReporting queue is
            // passed, this step is skipped.
            if (preReporting == null)
            {
                GetDataLoader().GetCanFailureInputCtl().RemoveDisplay(canDisplay.ModuleNr, canDisplay);
            }
            return base.Delete(canDisplay, preReporting);
        }

        internal override bool Insert(SmartProduct smartProduct)
        {
            // The as-cast gives null for anything that is not a CanDisplay.
            CanDisplay canDisplay = smartProduct as CanDisplay;
            var inserted = base.Insert(canDisplay);
            // The lock fix and the sort run even when the insert failed. The base insert result is
            // returned unchanged.
            DBCheck dbCheck = new DBCheck(GetDataLoader());
            dbCheck.FixLock();
            GetReservoir().Sort();
            return inserted;
        }
    }
}
