/*
 * Business logic for the CAN nodes that the reservoir holds per module. It offers lookups by bus,
 * by id and by lock, and builds main-module placeholder nodes on bus 0 for selection lists.
 * PlanningPossible decides from serial numbers whether planning is allowed. Deleting a
 * CircuitBoard first deletes a linked MDB slave board, then the objects of the dependent
 * controllers attached to its CanNode, and finally the CanNode itself. A bare CanNode may be
 * deleted only when it is DoNotTouch and unused in its module; in every other case Delete throws.
 * UpdateDoNotToutch writes only the DoNotTouch flag and bypasses the normal update path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    /// <summary>
    /// Enthält die Geschäftslogik der Ausgabe. 
    /// Nimmt Anfragen entgegen, verändert den Zustand der Ausgaben und 
    /// leitet, falls notwendig, Aufträge an Aktoren weiter.
    /// </summary>
    public class CanNodeCtl : SmartProductCtl
    {

        /// <summary>
        /// Standard-Konstruktor 
        /// </summary>
        public CanNodeCtl(CanNodeFactory smartFactory, CanNodeReservoir smartReservoir)
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        /// <summary>
        /// Liefert die Instanz des Reservoirs
        /// </summary>
        /// <returns>>CanNodeReservoir-Reservoir</returns> 
        internal CanNodeReservoir GetReservoir()
        {
            // The "as" cast yields null if the base holds a reservoir of another type.
            return smartReservoir as CanNodeReservoir;
        }

        internal CanNode GetMainModule(short moduleNr)
        {
            // Creates a new CanNode on bus 0 with the main-module text on every call. The node is
            // not taken from the reservoir.
            return new CanNode(moduleNr) { BusId = 0, Description = Ausgabetexte.Mainmodule };
        }

        /// <summary>
        /// Gibt die CanNodes zurück, welche auf diesen LockDisplayLock verweisen
        /// </summary>
        /// <param name="lockDisplayLock"></param>
        /// <returns></returns>
        internal List<CanNode> GetCanNodes(LockDisplayLock lockDisplayLock)
        {
            List<CanNode> result = new List<CanNode>();

            // A null lock matches nothing, so the method returns an empty list.
            if (lockDisplayLock == null)
            {
                return result;
            }

            // Nodes are visited in BusId order, so the result is sorted by bus.
            foreach (CanNode item in GetReservoir().GetSmartProducts(lockDisplayLock.ModuleNr).OrderBy(x => x.BusId))  // Loop through List with foreach.
            {
                if (item.LockDisplayLock != null)
                {
                    // Display nodes match any lock of type LOCK_TYPE_RELATED_CAN_DISPLAY with the
                    // same index, without comparing their own lock type. Other nodes need the same
                    // type and the same index.
                    if (item.IsDisplay())
                    {
                        if (lockDisplayLock.Type == LockTypeEnum.LOCK_TYPE_RELATED_CAN_DISPLAY
                            && item.LockDisplayLock.Index == lockDisplayLock.Index)
                        {
                            result.Add(item);
                        }
                    }
                    else
                    {
                        if (item.LockDisplayLock.Type == lockDisplayLock.Type
                            && item.LockDisplayLock.Index == lockDisplayLock.Index)
                        {
                            result.Add(item);
                        }
                    }
                }
            }

            return result;
        }




        /// <summary>
        /// Planning is allowed only if no node in any module of the active domain has a nonzero
        /// serial number. For example, one node with serial 12345 in any domain module makes this
        /// return false at once.
        /// </summary>
        internal bool PlanningPossible(short actModuleNr)
        {
            foreach (short moduleNr in GetDataLoader().GetDomainManager().GetActDomainModuleNumbers(actModuleNr))
            {
                foreach (CanNode item in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (item.SerialNumber.LongValue != 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        internal CanNode GetCanNodeByBus(short moduleNr, int busId)
        {
            // Returns the first node on this bus in the module, or null if there is none.
            return GetReservoir().GetSmartProducts(moduleNr).Find(x => x.BusId == busId);
        }

        internal void ClaimOwnership(CanNode canNode)
        {
            // The flag is cleared locally before the domain manager is told, so CanNodeSetDoTouch
            // sees the new value.
            canNode.DoNotTouch = false;
            GetDataLoader().GetDomainManager().CanNodeSetDoTouch(canNode);
        }

        internal CanNode GetCanNode(short moduleNr, int id)
        {
            // Searches by Id within the module only, and returns null when no node matches.
            return GetReservoir().GetSmartProducts(moduleNr).Find(x => x.Id == id);
        }

        /// <summary>
        /// Diese Methode liefert jene CanNode-Objekte, in denen ein DBKey gespeichert wird.
        /// D.h. die locale Sicht für die Connection.
        /// </summary>
        /// <param name="mainModule"></param>
        /// <returns></returns>
        internal List<CanNode> GetCanNodesForProductKeys(List<CanNode> mainModule)
        {
            // Builds the list per main module in three steps: the main module itself, then its
            // display-module nodes in bus order, then its other nodes in bus order. The two passes
            // keep display nodes ahead of keyed nodes for each module.
            var result = new List<CanNode>();
            foreach (var item in mainModule)  // Loop through List with foreach.
            {
                result.Add(item);
                foreach (var canNode in GetReservoir().GetSmartProducts(item.ModuleNr).OrderBy(x => x.BusId))  // Loop through List with foreach.
                {
                    if (canNode.Type == CanNodeTypeEnum.DISPLAY_MODULE) {
                        result.Add(canNode);
                    }
                }
                foreach (var canNode in GetReservoir().GetSmartProducts(item.ModuleNr).OrderBy(x => x.BusId))  // Loop through List with foreach.
                {
                    if (canNode.Type != CanNodeTypeEnum.DISPLAY_MODULE)
                    {
                        var circuitBoard = GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(canNode, true);
                        // A non-display node without a circuit board is logged as a serious error
                        // and left out of the result.
                        if (circuitBoard == null)
                        {
                            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, (canNode?.DisplayMember ?? "CanNode==null") + "; " + Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.CircuitBoard));
                            continue;
                        }

                        // Boards declared with zero keys, and boards without any keys of a valid
                        // mux key type, are skipped.
                        if (circuitBoard.KeyQuantity == 0) { continue; }
                        if (GetDataLoader().GetKeyCtl().GetKeys(item.ModuleNr, circuitBoard.CanNode, MuxKey.GetValidKeyTypeEnums()).Count == 0) { continue; }
                        result.Add(canNode);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Erzeugt für jeden MainModule eine CanNode-Kopie damit die Comboboxen erfüllt werden können.
        /// Dabei können auch Kopien von allen Mainmodulen erzeugt werden.
        /// </summary>
        /// <param name="allModules">Von der Connection her werden nur die SMARTFerm-Kanäle da gebraucht</param>
        /// <returns></returns>
        internal List<CanNode> CrtListMainModules(bool allModules, short moduleNr)
        {
            // In domain mode with allModules set, one placeholder is made for every module number
            // in the domain reservoir, otherwise only for moduleNr. Outside domain mode only
            // moduleNr is used, whatever allModules says.
            List<CanNode> mainModule = new List<CanNode>();

            if (GetDataLoader().GetDomainManager().UseDomain(moduleNr))
            {
                if (allModules)
                {
                    foreach (var item in GetDataLoader().GetModuleCtl().GetReservoirDomain().GetModuleNumbers())
                    {
                        mainModule.Add(GetMainModule(item));
                    }
                }
                else
                {
                    mainModule.Add(GetMainModule(moduleNr));
                }
                // The placeholders are sorted by ModuleNr, so the list order does not depend on
                // the reservoir's order.
                mainModule.Sort(delegate (CanNode emp1, CanNode emp2) { return emp1.ModuleNr.CompareTo(emp2.ModuleNr); });
            }
            else
            {
                mainModule.Add(GetMainModule(moduleNr));
            }
            return mainModule;
        }

        /// <summary>
        /// Erzeugt für jeden MainModule eine CanNode-Kopie damit die Comboboxen erfüllt werden können.
        /// Dabei können auch Kopien von allen Mainmodulen erzeugt werden.
        /// </summary>
        /// <returns></returns>
        internal List<CanNode> CrtListAllMainModules()
        {
            // Makes one main-module placeholder for every loaded module number, in ascending
            // order.
            return GetDataLoader().GetModuleNumbers().OrderBy(x => x).Select(x => GetMainModule(x)).ToList();
        }

        /// <summary>
        /// Schaltet alle CanNode-Einträge -> CircuitBoard eines Moduls ab
        /// </summary>
        /// <param name="smartProducts"></param>
        /// <returns></returns>
        internal bool Delete(List<CircuitBoard> smartProducts, ReportQueue preReporting = null)
        {
            bool result = true;
            foreach (var item in smartProducts)  // Loop through List with foreach.
            {
                // The && short-circuits, so once a board fails to delete, the remaining boards are
                // not attempted and the method returns false.
                result = result && Delete(item, preReporting);
            }
            return result; // ok
        }

        /// <summary>
        /// Speichert nur das DoNotTouch-Flag der Entität.
        /// Wird im Domänen-Modus nur von der Domänenverwaltung direkt genutzt,
        /// damit Übergaben nicht über die normale Duplikat-/Konnektivitätsprüfung laufen.
        /// </summary>
        internal bool UpdateDoNotToutch(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Es wurde versucht ein Update in die DB zu schreiben, ohne ein Daten zu übergeben.");
                return false;
            }
            LogWriter.Instance.Log(MessageType.BASIC, " Start Update ", smartProduct);

            // With a CanNodeFactory, a return value of 0 counts as success. Any other factory is
            // cast to CanNodeFactory_52, where -1 and 0 are logged as failures and every other
            // value counts as success.
            if (smartFactory is CanNodeFactory)
            {
                return (smartFactory as CanNodeFactory).UpdateDoNotToutch(dbKey, smartProduct as CanNode) == 0;
            }

            var result = (smartFactory as CanNodeFactory_52).UpdateDoNotToutch(dbKey, smartProduct as CanNode);
            if (result == -1)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Für " + smartProduct.ToJson() + " und dem Key " + dbKey.ToString() + "wurde kein Update durchgeführt!");
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Warscheinlich existiert der Datensatz nicht in der DB!");
                return false;
            }
            else if (result == 0)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Für " + smartProduct.ToJson() + " und dem Key " + dbKey.ToString() + "wurde kein Update durchgeführt!");
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Warscheinlich existiert der Datensatz nicht in der DB!");
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, Ausgabetexte.DbError + smartProduct.GetTechnicalDescription() + " Update = 0");
                return false;
            }
            return true;
        }

        /// <summary>
        /// A node counts as used if any addressable object in its module sits on the same BusId.
        /// Barrel-switch line subscriptions of this node (compared with ==) are excluded, so a node
        /// carrying only such subscriptions still counts as unused.
        /// </summary>
        internal bool IsUsedInModule(CanNode canNode)
        {
            if (canNode == null)
            {
                return false;
            }

            var lineSubscriptions = GetDataLoader().GetEmptyIndicatorCtl().GetBarrelSwitchLines(canNode).FindAll(x => x.IsSubscriber);
            return GetDataLoader().GetSmartCanAddressObjects(canNode.ModuleNr).Any(item => item != null
                    && item.BusId == canNode.BusId
                    && !lineSubscriptions.Exists(x => x == item));
        }

        /// <summary>
        /// Das CanNode wird nicht wirklich gelöscht, sondern nur das Touch wird entfernt.
        /// </summary>
        /// <param name="smartProduct"></param>
        /// <returns></returns>
        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen CanNode aus CircidBoard ", smartProduct);
            // Passing a CircuitBoard starts the full cascade. A bare CanNode takes the restricted
            // path further below.
            if (smartProduct as CircuitBoard != null)
            {
                var circuitBoard = smartProduct as CircuitBoard;

                // A linked MDB slave board is deleted first by a recursive call, which runs this
                // same cascade for the slave.
                if (circuitBoard.MDB_CanNode_Slave != null)
                {
                    CircuitBoard mdbSlaveCircuitBoard = GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(circuitBoard.MDB_CanNode_Slave, true);
                    if (mdbSlaveCircuitBoard != null)
                    {
                        Delete(mdbSlaveCircuitBoard, preReporting);
                    }
                }

                CanNode canNode = circuitBoard.CanNode;

                //Drucksensoren
                GetDataLoader().GetPressureControllerCtl()?.DeleteByCanNode(canNode, preReporting);
                
                //Ventile
                foreach (var item in GetDataLoader().GetValveCtl().GetValves(canNode))  // Loop through List with foreach.
                {
                    GetDataLoader().GetValveCtl().Delete(item, preReporting);
                }

                //Leerschalterelement
                foreach (var item in GetDataLoader().GetEmptyIndicatorCtl().GetEmptyIndicators(canNode, true))  // Loop through List with foreach.
                {
                    GetDataLoader().GetEmptyIndicatorCtl().Delete(item, preReporting);
                }

                //Zähler
                foreach (var item in GetDataLoader().GetFlowCounterCtl().GetFlowCounters(canNode))  // Loop through List with foreach.
                {
                    GetDataLoader().GetFlowCounterCtl().Delete(item, preReporting);
                }

                //Temperatursensoren
                if (GetDataLoader().GetCanTempSensorCtl() != null)
                {
                    foreach (var item in GetDataLoader().GetCanTempSensorCtl().GetCanTempSensor(canNode))  // Loop through List with foreach.
                    {
                        GetDataLoader().GetCanTempSensorCtl().Delete(item, preReporting);
                    }
                }

                //virtuelle Sensoren
                if (GetDataLoader().GetCanSensorCtl() != null)
                {
                    foreach (var item in GetDataLoader().GetCanSensorCtl().GetCanSensors(canNode))  // Loop through List with foreach.
                    {
                        GetDataLoader().GetCanSensorCtl().Delete(item, preReporting);
                    }
                }

                //Meldeeingang
                foreach (var item in GetDataLoader().GetCanFailureInputCtl().GetCanFailureInputs(canNode))  // Loop through List with foreach.
                {
                    GetDataLoader().GetCanFailureInputCtl().Delete(item, preReporting);
                }

                //Anzeige
                if (GetDataLoader().GetCanDisplayCtl().GetCanDisplay(canNode) != null)
                {
                    GetDataLoader().GetCanDisplayCtl().Delete(GetDataLoader().GetCanDisplayCtl().GetCanDisplay(canNode), preReporting);
                }

                //Schlüsseleleinrichtungen
                foreach (var item in GetDataLoader().GetKeyCtl().GetKeys(canNode))  // Loop through List with foreach.
                {
                    GetDataLoader().GetKeyCtl().Delete(item, preReporting);
                }

                //ScaleDoorSensor
                foreach (var item in GetDataLoader().GetScaleDoorSensorCtl().GetScaleDoorSensors(canNode))  // Loop through List with foreach.
                {
                    GetDataLoader().GetScaleDoorSensorCtl().Delete(item, preReporting);
                }

                //Scale
                foreach (var item in GetDataLoader().GetScaleCtl().GetScales(canNode))  // Loop through List with foreach.
                {
                    GetDataLoader().GetScaleCtl().Delete(item, preReporting);
                }

                // CanNodeObject
                if (GetDataLoader().GetCanNodeObjectCtl() != null)
                {
                    // CanNodeObjects are matched through CanNodeId against this node's Id within
                    // its module.
                    foreach (var item in GetDataLoader().GetCanNodeObjectCtl().GetReservoir().GetSmartProducts(canNode.ModuleNr).Where(x => x.CanNodeId == canNode.Id))
                    {
                        GetDataLoader().GetCanNodeObjectCtl().Delete(item, preReporting);
                    }
                }

                if(GetDataLoader().GetKegSwitcherCtl() != null)
                {
                    KegSwitcher ks = GetDataLoader().GetKegSwitcherCtl().GetKegSwitch(canNode);
                    if(ks != null)
                    {
                        GetDataLoader().GetKegSwitcherCtl().Delete(ks, preReporting);
                    }
                }
                if(GetDataLoader().GetBaseLoadSwitcherCtl() != null)
                {
                    BaseLoadSwitcher bls = GetDataLoader().GetBaseLoadSwitcherCtl().GetBaseLoadSwitcher(canNode);
                    if(bls != null)
                    {
                        GetDataLoader().GetBaseLoadSwitcherCtl().Delete(bls, preReporting);
                    }
                }
                

                // Only the result of deleting the CanNode is returned. The results of the
                // dependent deletes above are ignored.
                return base.Delete(canNode, preReporting);
            }

            CanNode dataObject = smartProduct as CanNode;
            // A bare CanNode may be deleted only if it is DoNotTouch and IsUsedInModule finds
            // nothing on its bus. Its barrel-line subscriptions are removed first.
            if (dataObject.DoNotTouch && !IsUsedInModule(dataObject))
            {
                GetDataLoader().GetEmptyIndicatorCtl().DeleteBarrelLineSubscriptions(dataObject, preReporting);
                return base.Delete(dataObject, preReporting);
            }
            else
            {
                // Any other direct call is logged and ends in a NotSupportedException.
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Falscher Aufruf von CanNode.Delete!");
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Programm wird abbrechen.");
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "smartProduct: ", smartProduct);
                throw new NotSupportedException("Das Löschen einer CanNode sollte nur von dem CircuitBoardCtl angestoßen werden, weil dort die Abhängigkeiten verwalltet werden");
            }
        }

    }
}
