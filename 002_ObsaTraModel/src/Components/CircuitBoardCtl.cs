/*
 * Keeps the in-memory set of circuit boards in line with the CAN nodes and the database. It also
 * hands out bus ids and CAN addresses, and decides termination state. Each board wraps one CAN
 * node; boards are read from the reservoir, and its content is rebuilt from the CAN node reservoir
 * whenever a node is inserted or a rebuild is requested. Writes go through Alter, which chooses
 * between Insert, Update and Delete from the node's DBKey and the board's DeleteMeFlag. Insert and
 * a save with a changed board rebuild the whole reservoir, so board objects held from before may
 * no longer be the ones stored. Address assignment finds candidate boards for a valve, flow
 * counter or empty indicator and takes the first board with a free number. The board answers which
 * numbers are free.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.Components
{
    public class CircuitBoardCtl : SmartProductCtl
    {
        public double LastMixRatio { get; set; }
        /// <summary>
        /// Stores the reservoir and factory that the methods below cast back to their circuit board
        /// types; LastMixRatio starts at 5.0.
        /// </summary>
        public CircuitBoardCtl(CircuitBoardFactory smartFactory, CircuitBoardReservoir smartReservoir)
        : base()
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
            LastMixRatio = 5.0;
        }

        public CircuitBoardReservoir GetReservoir()
        {
            return this.smartReservoir as CircuitBoardReservoir;
        }

        /// <summary>
        /// Returns null for a null node, for the main module node, or for a node without DBKey, so
        /// callers need no checks of their own before the reservoir lookup; logError is passed on
        /// to the reservoir lookup.
        /// </summary>
        public CircuitBoard GetCircuitBoard(CanNode canNode, bool logError = true)
        {
            if (canNode == null || canNode.IsMainModule() || canNode.DBKey == null)
            {
                return null;
            }

            return GetReservoir().GetSmartProduct(canNode.DBKey, logError);
        }

        /// <summary>
        /// Resolves the board for the node and asks MuxCanNode about its board type; with no board
        /// found it logs a serious error and answers false.
        /// </summary>
        internal bool IsHolzfass(CanNode canNode)
        {
            CircuitBoard circuitBoard = this.GetCircuitBoard(canNode);
            if (circuitBoard != null)
            {
                return MuxCanNode.IsHolzfass(circuitBoard.CircuitBoardEnum);
            }

            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, (canNode?.DisplayMember ?? "CanNode==null") + "; " + Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.CircuitBoard));
            return false;
        }

        /// <summary>
        /// Builds one CanFailureInputs for the module only as a probe and returns the first board
        /// with failure inputs that still reports at least one free input for it, else null.
        /// </summary>
        internal CircuitBoard GetFirstAvailableCanFailureInputCircuitBoard(short moduleNr)
        {
            CanFailureInputs cfi = new CanFailureInputs(moduleNr);
            foreach (CircuitBoard circuitBoard in GetFailureInputCircuitBoards(moduleNr))
            {
                
                if (circuitBoard.GetCanFailureInputsAvailable(cfi).Count > 0)
                {
                    return circuitBoard;
                }
            }
            return null;
        }

        [Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
        internal CircuitBoard GetFirstAvailableCanTempSensorCircuitBoard(short moduleNr)
        {
            return this.GetFirst(this.GetTempSensorsCircuitBoards(moduleNr));
        }

        /// <summary>
        /// Searches only the boards of the given module; when none matches, it logs the missing
        /// BusId and every board present in that module, then returns null.
        /// </summary>
        public CircuitBoard GetCircuitBoardByBusID(short moduleNr, int busId)
        {
            CircuitBoard result = this.GetReservoir().GetSmartProducts(moduleNr).Find(x => x.CanNode != null && x.CanNode.BusId == busId);
            if (result == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "Für die BusId " + busId.ToString() + " wurde kein CircuitBoard gefunden!");
                LogWriter.Instance.Log(MessageType.ERROR, "Folgende CircuitBoard sind vorhanden: ");
                foreach (CircuitBoard cb in GetReservoir().GetSmartProducts(moduleNr))
                {
                    LogWriter.Instance.Log(MessageType.ERROR, "CircuitBoard: ", cb);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the node type from the factory's parameter set for the board type.
        /// </summary>
        public CanNodeTypeEnum GetCanNodeTypeEnum(CircuitBoardEnum circuitBoardEnum)
        {
              return (this.GetFactory() as CircuitBoardFactory).GetCircuitBoardParam(circuitBoardEnum).CanNodeTypeEnum;
        }

        /// <summary>
        /// When the node's DBKey already has a board in the reservoir, that board is logged and
        /// reused instead of a new one being created. In both cases its node type is then
        /// overwritten from the board type.
        /// </summary>
        public CircuitBoard NewCircuitBoard(CircuitBoardEnum circuitBoardEnum, CanNode canNode)
        {
            CircuitBoard circuitBoard;
            circuitBoard = GetReservoir().GetSmartProduct(canNode.DBKey, false);
            if (circuitBoard != null)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "Für den canNode " + canNode.ToString() + " existiert bereits ein CircuitBoard!");
            }
            else
            {
                circuitBoard = (this.GetFactory() as CircuitBoardFactory).CreateCircuitBoard(circuitBoardEnum, canNode);
            }
            circuitBoard.CanNode.Type = GetCanNodeTypeEnum(circuitBoardEnum);
            return circuitBoard;
        }

        /// <summary>
        /// Builds a fresh node in the module and gives it the node type before the board is made.
        /// Auto cleaning follows the board type, and the node starts active.
        /// </summary>
        internal CircuitBoard CreateNew(CircuitBoardEnum circuitBoardEnum, short moduleNr)
        {
            CanNode canNode = new CanNode(moduleNr);
            canNode.Type = GetCanNodeTypeEnum(circuitBoardEnum);
            CircuitBoard c = NewCircuitBoard(circuitBoardEnum, canNode);
            c.CanNode.AutoCleaning = MuxCanNode.SupportsAutoCleaning(c.CircuitBoardEnum);
            c.CanNode.NodeInactive = false;
            return c;
        }

        /// <summary>
        /// Gives the new display the first free bus id after lastBusId, wrapping round as
        /// GetFirstAvailableBusId does, and initialises its display data.
        /// </summary>
        internal CircuitBoard CreateNewDisplay(short moduleNr, int lastBusId)
        {
            CircuitBoard c = CreateNew(CircuitBoardEnum.DISPLAY_MODULE, moduleNr);
            c.CanNode.BusId = this.GetFirstAvailableBusId(c, lastBusId);
            InitDataManager.Instance.InitSmartProduct(c.CanDisplay);
            return c;
        }

        /// <summary>
        /// Boards marked DoNotTouch get no slave and the result is null.
        /// </summary>
        internal CircuitBoard CreateMdbSlave(CircuitBoard circuitBoard)
        {
            if(circuitBoard.CanNode.DoNotTouch)
            {
                return null;
            }
            CanNode canNodeMaster = circuitBoard.CanNode;
            CircuitBoard d = circuitBoard.Clone();
            // The slave is a clone placed at the next bus id with a marked description; for
            // example, master BusId 12 "Tap" gives slave BusId 13 "Tap (2)".
            CanNode canNode = CanNode.Clone(d.CanNode);
            canNode.BusId = canNode.BusId + 1;
            canNode.Description = canNode.Description + " (2)";
            d.SetCanNode(canNode);
            // Id is reset and the module taken from the master so the clone is not bound to the
            // master's record.
            canNode.Id = Int32.MinValue;
            canNode.ModuleNr = circuitBoard.ModuleNr;

            // Clears all three key parts of the cloned board so it carries none of the master's
            // key values.
            d.DBKey.Key1.KeyInt32 = Int32.MinValue;
            d.DBKey.Key1.KeyString = string.Empty;
            d.DBKey.Key2.KeyInt32 = Int32.MinValue;
            d.DBKey.Key2.KeyString = string.Empty;
            d.DBKey.Key3.KeyInt32 = Int32.MinValue;
            d.DBKey.Key3.KeyString = string.Empty;

            // Alter writes the slave and, through Insert, may rebuild the reservoir, so the links
            // below are set on the boards looked up afterwards, which need not be d.
            Alter(d);

            // Master and slave are linked both ways only when both can be found in the reservoir;
            // otherwise d is returned without links.
            CircuitBoard masterCircuitBoard = GetCircuitBoard(canNodeMaster);
            CircuitBoard slaveCircuitBoard = GetCircuitBoard(d.CanNode);
            if (masterCircuitBoard != null && slaveCircuitBoard != null)
            {
                slaveCircuitBoard.MDB_CanNode_Master = masterCircuitBoard.CanNode;
                masterCircuitBoard.MDB_CanNode_Slave = slaveCircuitBoard.CanNode;
            }

            return d;
        }

        public List<CircuitBoardEnum> GetCircuitBoardAvailable()
        {
            return (this.GetFactory() as CircuitBoardFactory).GetCircuitBoardAvailable();
        }

        /// <summary>
        /// In display context only DISPLAY_MODULE may be created; otherwise the factory's available
        /// types are filtered by MuxCanNode with displays set to false.
        /// </summary>
        public List<CircuitBoardEnum> GetCreateableCircuitBoardEnums(bool displays)
        {
            if (displays)
            {
                return new List<CircuitBoardEnum>() { CircuitBoardEnum.DISPLAY_MODULE };
            }

            return GetCircuitBoardAvailable().Where(
                cb => MuxCanNode.IsCircuitBoardCreateable(cb, displays)).ToList();
        }

        /// <summary>
        /// GetScaleCircuitBoards sorts by board type, so this is the scale board with the lowest
        /// type value, not the lowest bus id.
        /// </summary>
        internal CircuitBoard GetFirstScaleCircuitBoard(short moduleNr)
        {
            return this.GetFirst(this.GetScaleCircuitBoards(moduleNr));
        }

        public CircuitBoard GetFirstFlowCounterCircuitBoard(short moduleNr)
        {
            return this.GetFirst(this.GetFlowCounterCircuitBoards(moduleNr));
        }

        internal CircuitBoard GetFirstCanSensorCircuitBoard(short moduleNr)
        {
            return this.GetFirst(this.GetCanSensorCircuitBoards(moduleNr));
        }

        /// <summary>
        /// Null or empty lists give null, so the GetFirst callers never index an empty list.
        /// </summary>
        private CircuitBoard GetFirst(List<CircuitBoard> list)
        {
            if (list == null || list.Count == 0)
            {
                return null;
            }
            return list[0];
        }

        /// <summary>
        /// Dispatches on the runtime type of the address; a null board or any other address type
        /// yields an empty list, which callers read as "nothing free".
        /// </summary>
        internal List<int> GetAvailableCanNodeNumbers(CircuitBoard circuitBoard, SmartCanAddress smartCanAddress, List<BeverageLine> additionalBeverageLines)
        {
            if (circuitBoard == null)
            {
                return new List<int>();
            }

            switch (smartCanAddress)
            {
                case Valve valve:
                    return circuitBoard.GetValveCanNodeNumbersAvailable(valve, additionalBeverageLines);
                case FlowCounter flowCounter:
                    return circuitBoard.GetFlowCounterCanNodeNumbersAvailable(flowCounter, additionalBeverageLines);
                case EmptyIndicator emptyIndicator:
                    return circuitBoard.GetEmptyIndicatorCanNodeNumbersAvailable(emptyIndicator, additionalBeverageLines);
                default:
                    return new List<int>();
            }
        }

        /// <summary>
        /// Walks the candidates in the given order and returns the first with any free number for
        /// this address, or null when the list is null or none has room.
        /// </summary>
        internal CircuitBoard GetFirstAvailableCircuitBoard(List<CircuitBoard> circuitBoards, SmartCanAddress smartCanAddress, List<BeverageLine> additionalBeverageLines)
        {
            if (circuitBoards == null)
            {
                return null;
            }
            foreach (CircuitBoard circuitBoard in circuitBoards)
            {
                if (this.GetAvailableCanNodeNumbers(circuitBoard, smartCanAddress, additionalBeverageLines).Count != 0)
                {
                    return circuitBoard;
                }
            }
            return null;
        }

        /// <summary>
        /// Valves use the valve-aware board list, so LVV boards are filtered by valve support. Flow
        /// counters and empty indicators use the plain module lists. Other types get no candidates.
        /// </summary>
        private List<CircuitBoard> GetCandidateCircuitBoards(SmartCanAddress smartCanAddress, short moduleNr)
        {
            switch (smartCanAddress)
            {
                case Valve valve:
                    return this.GetDomainValveCircuitBoards(valve);
                case FlowCounter _:
                    return this.GetFlowCounterCircuitBoards(moduleNr);
                case EmptyIndicator _:
                    return this.GetEmptyIndicatorsCircuitBoards(moduleNr);
                default:
                    return new List<CircuitBoard>();
            }
        }

        /// <summary>
        /// Null input fails. With onlyIfUnassigned, an address that already has a bus address and a
        /// set Number is kept and counts as success.
        /// </summary>
        internal bool AssignFirstFreeCanAddress(SmartCanAddress smartCanAddress, short moduleNr, List<BeverageLine> additionalBeverageLines, bool onlyIfUnassigned)
        {
            if (smartCanAddress == null)
            {
                return false;
            }
            if (onlyIfUnassigned && smartCanAddress.HasBusAddress && smartCanAddress.Number != Int32.MinValue)
            {
                return true;
            }
            // Takes the first candidate board with room and binds the address to its node, then
            // picks that board's first free number.
            CircuitBoard circuitBoard = this.GetFirstAvailableCircuitBoard(this.GetCandidateCircuitBoards(smartCanAddress, moduleNr), smartCanAddress, additionalBeverageLines);
            if (circuitBoard == null)
            {
                return false;
            }
            smartCanAddress.SetCanNode(circuitBoard.CanNode);
            List<int> availableNumbers = this.GetAvailableCanNodeNumbers(circuitBoard, smartCanAddress, additionalBeverageLines);
            // Number is set to Int32.MinValue when the list is empty; the return value reports
            // whether a real number was given.
            smartCanAddress.Number = availableNumbers.Count != 0 ? availableNumbers[0] : Int32.MinValue;
            return availableNumbers.Count != 0;
        }

        /// <summary>
        /// For each line the valve, flow counter and empty indicator are assigned in that order.
        /// The whole beverageLines list is passed as additional lines to each board's availability
        /// check. Addresses that are null are skipped with a false result.
        /// </summary>
        internal void AssignFreeCanAddresses(List<BeverageLine> beverageLines, short moduleNr, bool onlyIfUnassigned)
        {
            foreach (BeverageLine beverageLine in beverageLines)
            {
                this.AssignFirstFreeCanAddress(beverageLine.Valve, moduleNr, beverageLines, onlyIfUnassigned);
                this.AssignFirstFreeCanAddress(beverageLine.FlowCounter, moduleNr, beverageLines, onlyIfUnassigned);
                this.AssignFirstFreeCanAddress(beverageLine.EmptyIndicator, moduleNr, beverageLines, onlyIfUnassigned);
            }
        }

        /// <summary>
        /// Boards with any flow counter capacity in the module, in reservoir order.
        /// </summary>
        public List<CircuitBoard> GetFlowCounterCircuitBoards(short moduleNr)
        {
            List<CircuitBoard> list = new List<CircuitBoard>();
            foreach (CircuitBoard circuitBoard in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (circuitBoard.FlowCounterQuantity != 0)
                {
                    list.Add(circuitBoard);
                }
            }
            return list;
        }

        /// <summary>
        /// Boards with non-zero SensorsQuantity; GetSensorsCircuitBoards uses the same filter.
        /// </summary>
        public List<CircuitBoard> GetCanSensorCircuitBoards(short moduleNr)
        {
            List<CircuitBoard> list = new List<CircuitBoard>();
            foreach (CircuitBoard circuitBoard in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (circuitBoard.SensorsQuantity != 0)
                {
                    list.Add(circuitBoard);
                }
            }
            return list;
        }

        /// <summary>
        /// Without a valve, the active module is used and every valve board is listed, LVV
        /// included.
        /// </summary>
        public List<CircuitBoard> GetDomainValveCircuitBoards(Valve valve)
        {
            List<CircuitBoard> list = new List<CircuitBoard>();
            var moduleNr = valve?.ModuleNr ?? DataLoaderFactory.Instance.GetActiveModuleNr();
            // Ordered by bus id so the first match is the lowest address; boards with no node have
            // a null key, which sorts before any id.
            var orderedCBs = GetReservoir().GetSmartProducts(moduleNr).OrderBy(x => x.CanNode?.BusId);
            foreach (CircuitBoard circuitBoard in orderedCBs)
            {
                if (circuitBoard.ValvesQuantity != 0)
                {
                    // An LVV board is offered to a given valve only when MuxValve says the valve
                    // supports LVV.
                    if (valve != null && circuitBoard.CircuitBoardEnum == CircuitBoardEnum.LVV)
                    {
                        if (MuxValve.SupportsLvv(valve))
                        {
                            list.Add(circuitBoard);
                        }
                    }
                    else
                    {
                        list.Add(circuitBoard);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Ordered by board type rather than bus id.
        /// </summary>
        public List<CircuitBoard> GetScaleCircuitBoards(short moduleNr)
        {
            return GetReservoir().GetSmartProducts(moduleNr).
                Where(x => x.ScalesQuantity != 0).OrderBy(x => x.CircuitBoardEnum).ToList();
        }
        public List<CircuitBoard> GetScaleDoorSensorCircuitBoards(short moduleNr)
        {
            List<CircuitBoard> list = new List<CircuitBoard>();
            foreach (CircuitBoard circuitBoard in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (circuitBoard.ScaleDoorSensorsQuantity != 0)
                {
                    list.Add(circuitBoard);
                }
            }
            return list;
        }

        /// <summary>
        /// Uses a new EmptyIndicator with no beverage line as a probe and returns the first board
        /// with any free number for it.
        /// </summary>
        public CircuitBoard GetFirstAvailableEmptyIndicator(short moduleNr)
        {
            EmptyIndicator empty = new EmptyIndicator(moduleNr);
            foreach (CircuitBoard circuitBoard in this.GetEmptyIndicatorsCircuitBoards(moduleNr))
            {
                if (circuitBoard.GetEmptyIndicatorCanNodeNumbersAvailable(empty, (BeverageLine)null).Count > 0)
                {
                    return circuitBoard;
                }
            }
            return null;
        }

        /// <summary>
        /// Narrows the non-display createable types to those whose factory parameters allow at
        /// least one empty indicator.
        /// </summary>
        public List<CircuitBoardEnum> GetCreateableEmptyIndicatorCircuitBoardEnums()
        {
            return this.GetCreateableCircuitBoardEnums(false).Where(
                cb => (this.GetFactory() as CircuitBoardFactory).GetCircuitBoardParam(cb).EmptyIndicatorsQuantity != 0).ToList();
        }

        public List<CircuitBoard> GetEmptyIndicatorsCircuitBoards(short moduleNr)
        {
            List<CircuitBoard> list = new List<CircuitBoard>();
            foreach (CircuitBoard circuitBoard in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (circuitBoard.EmptyIndicatorsQuantity != 0)
                {
                    list.Add(circuitBoard);
                }
            }
            return list;
        }

        public List<CircuitBoard> GetTempSensorsCircuitBoards(short moduleNr)
        {
            List<CircuitBoard> list = new List<CircuitBoard>();
            foreach (CircuitBoard circuitBoard in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (circuitBoard.TempSensorsQuantity != 0)
                {
                    list.Add(circuitBoard);
                }
            }
            return list;
        }

        public List<CircuitBoard> GetSensorsCircuitBoards(short moduleNr)
        {
            List<CircuitBoard> list = new List<CircuitBoard>();
            foreach (CircuitBoard circuitBoard in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (circuitBoard.SensorsQuantity != 0)
                {
                    list.Add(circuitBoard);
                }
            }
            return list;
        }

        public List<CircuitBoard> GetFailureInputCircuitBoards(short moduleNr)
        {
            List<CircuitBoard> list = new List<CircuitBoard>();
            foreach (CircuitBoard circuitBoard in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (circuitBoard.ReportInputsQuantity != 0)
                {
                    list.Add(circuitBoard);
                }
            }
            return list;
        }

        /// <summary>
        /// Starts from the board's full address space and then strikes out the bus ids taken by
        /// others, so the board's own id stays in the list.
        /// </summary>
        public List<int> GetAddressArrayFreeToUse(CircuitBoard circuitBoard)
        {
            List<int> list = new List<int>();
            for(int i=0; i < circuitBoard.AddressSpace.Length; i++)
            {
                list.Add(circuitBoard.AddressSpace[i]);
            }

            // A DEVICE_AP board at an odd bus id keeps its own id when the even id below is in the
            // address space, e.g. BusId 5 with 4 present adds 5. This is checked before any
            // removals.
            if (circuitBoard.CircuitBoardEnum == CircuitBoardEnum.DEVICE_AP &&
                circuitBoard.CanNode.BusId % 2 == 1 && 
                list.Contains(circuitBoard.CanNode.BusId - 1))
                list.Add(circuitBoard.CanNode.BusId);

            // Every other board of the module, compared by node DBKey, frees nothing and removes
            // its bus id; List.Remove drops one occurrence per call.
            foreach (CircuitBoard cb in GetReservoir().GetSmartProducts(circuitBoard.ModuleNr))
            {
                if (!cb.CanNode.DBKey.Equals(circuitBoard.CanNode.DBKey))
                {
                    list.Remove(cb.CanNode.BusId);
                }
            }

            // Boards provided by the domain for this module also block their ids, unless they
            // share this board's own bus id.
            foreach (CircuitBoard circuitBoardDomain in DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().GetProvidetDomainCircuitBoards(circuitBoard.ModuleNr))
            {
                if (circuitBoardDomain.CanNode.BusId != circuitBoard.CanNode.BusId)
                {
                    list.Remove(circuitBoardDomain.CanNode.BusId);
                }
            }

            //Display können nur einmal im System vorhanden sein
            if (circuitBoard.CircuitBoardEnum == CircuitBoardEnum.DISPLAY_MODULE)
            {
                // The bus ids of all display nodes in the domain are removed for a display board,
                // its own included.
                foreach (CanNode cn in DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().GetDomainCanNodes(circuitBoard.ModuleNr, false).Where(x => x.Type == CanNodeTypeEnum.DISPLAY_MODULE))
                {
                    list.Remove(cn.BusId);
                }
            }

            return list;
        }
        /// <summary>
        /// All boards of the module with exactly this board type, in reservoir order.
        /// </summary>
        internal List<CircuitBoard> GetCircuitBoards(short moduleNr, CircuitBoardEnum circuitBoardEnum)
        {
            List<CircuitBoard> list = new List<CircuitBoard>();
            foreach (CircuitBoard circuitBoard in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (circuitBoard.CircuitBoardEnum == circuitBoardEnum)
                {
                    list.Add(circuitBoard);
                }
            }
            return list;
        }

        /// <summary>
        /// Clears the reservoir and recreates every board from the CAN node reservoir, one module
        /// at a time. References to earlier board objects are not updated.
        /// </summary>
        internal void RebuildCircuitBoards()
        {
            LogWriter.Instance.Log(MessageType.INFO, "Start RebuildCircuitBoards()...");
            GetReservoir().Clear();
            foreach (short moduleNr in GetDataLoader().GetCanNodeCtl().GetReservoir().GetModuleNumbers())
            {
                this.CrtCircuitBoards(moduleNr, GetDataLoader().GetCanNodeCtl(), GetDataLoader().GetFlowCounterCtl());
            }
            LogWriter.Instance.Log(MessageType.INFO, "...Done RebuildCircuitBoards()");
        }
        /// <summary>
        /// Nodes are handled in bus id order so that DEVICE_AP_MODULE nodes pair up in sequence.
        /// For example, ids 4, 5 and 8 give 4 as master of 5, while 8 stays unpaired. The pairing
        /// state is local, so it never crosses modules.
        /// </summary>
        internal void CrtCircuitBoards(short moduleNr, CanNodeCtl canNodeCtl, FlowCounterCtl flowCounterCtl)
        {
            CircuitBoard masterCircuitBoard = null;
            CircuitBoard circuitBoard = null;
            CircuitBoardFactory smartFactory = this.GetFactory() as CircuitBoardFactory;
            foreach (CanNode canNode in canNodeCtl.GetReservoir().GetSmartProducts(moduleNr).OrderBy(x=>x.BusId))
            {
                circuitBoard = smartFactory.CreateCircuitBoard(canNode);
                if (circuitBoard.CanNode.Type == CanNodeTypeEnum.DEVICE_AP_MODULE)
                {
                    if (masterCircuitBoard == null)
                    {
                        masterCircuitBoard = circuitBoard;
                    }
                    else
                    {
                        circuitBoard.MDB_CanNode_Master = masterCircuitBoard.CanNode;
                        masterCircuitBoard.MDB_CanNode_Slave = circuitBoard.CanNode;
                        // Resetting the master after a pair makes the next DEVICE_AP_MODULE node
                        // start a new pair.
                        masterCircuitBoard = null;
                    }
                }

                GetReservoir().Add(circuitBoard);
            }
            // SetFlowCounters runs once per module call but scans the flow counters of all
            // modules.
            SetFlowCounters(flowCounterCtl);
        }
        /// <summary>
        /// Only checks and logs flow counters without a node; nothing is changed.
        /// </summary>
        private void SetFlowCounters(FlowCounterCtl flowCounterCtl)
        {
            foreach (short moduleNr in flowCounterCtl.GetReservoir().GetModuleNumbers())
            {
                foreach (FlowCounter flowCounter in flowCounterCtl.GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (flowCounter.CanNode == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR, "Im FlowCounterReservoir ist kein CanNode gesetzt! ", flowCounter);
                    }
                }
            }
        }
        /// <summary>
        /// Lists domain scale door sensors that are free, plus the sensor being edited even if it
        /// is in use. The result is sorted by module, bus id and number.
        /// </summary>
        internal List<ScaleDoorSensor> GetScaleDoorSensorsAvailableToUse(short moduleNr, ScaleDoorSensor actScaleDoorSensor)
        {
            List<ScaleDoorSensor> list = new List<ScaleDoorSensor>();
            foreach (ScaleDoorSensor scaleDoorSensor in GetDataLoader().GetDomainManager().GetDomainScaleDoorSensors(moduleNr, true))
            {
                if (!GetDataLoader().GetScaleDoorSensorCtl().IsUsed(scaleDoorSensor, GetDataLoader().GetScaleDoorCtl().GetReservoir()))
                {
                    // A free sensor from another module is copied into this module with a fresh
                    // id, keeping its number. It is bound to the local board at the same bus id;
                    // when there is none, it stays without node and GetCircuitBoardByBusID logs an
                    // error.
                    if (scaleDoorSensor.ModuleNr != moduleNr)
                    {
                        ScaleDoorSensor newScaleDoorSensor = new ScaleDoorSensor(moduleNr, Int32.MinValue);
                        CircuitBoard circuitBoard = this.GetCircuitBoardByBusID(moduleNr, scaleDoorSensor.BusId);
                        if (circuitBoard != null)
                        {
                            newScaleDoorSensor.SetCanNode(circuitBoard.CanNode);
                        }
                        newScaleDoorSensor.Number = scaleDoorSensor.Number;
                        list.Add(newScaleDoorSensor);
                    }
                    else
                    {
                        list.Add(scaleDoorSensor);
                    }
                }
                else
                {
                    // A used sensor is offered only when it is actActScaleDoorSensor by DBKey, so
                    // the current choice stays selectable.
                    if (actScaleDoorSensor != null)
                    {
                        if (scaleDoorSensor.DBKey.Equals(actScaleDoorSensor.DBKey))
                        {
                            list.Add(scaleDoorSensor);
                        }
                    }
                }
            }
            return list.OrderBy(x => x.ModuleNr).ThenBy(x => x.BusId).ThenBy(x => x.Number).ToList();
        }

        internal bool IsUsedInModule(CircuitBoard circuitBoard)
        {            
            return GetDataLoader().GetCanNodeCtl().IsUsedInModule(circuitBoard.CanNode);
        }

        /// <summary>
        /// Passes DoNotTouch, use in the module and whether the board has a master to MuxCanNode,
        /// which picks the mode.
        /// </summary>
        internal CircuitBoardDeleteMode GetDeleteMode(CircuitBoard circuitBoard)
        {
            return MuxCanNode.GetDeleteMode(circuitBoard.CanNode.DoNotTouch, IsUsedInModule(circuitBoard), circuitBoard.MDB_CanNode_Master != null);
        }

        /// <summary>
        /// Null nodes or nodes without a board count as not terminated.
        /// </summary>
        internal bool IsTerminated(CanNode canNode)
        {
            return canNode != null && this.IsTerminated(this.GetCircuitBoard(canNode));
        }

        internal bool IsTerminated(CircuitBoard circuitBoard)
        {
            return circuitBoard != null && this.IsTerminated(circuitBoard.CanNode, circuitBoard);
        }

        /// <summary>
        /// Nodes without state info are IGNORED. The bit can be trusted when planning is possible
        /// for the module or when the state info says Bit40 is reliable for this board and node
        /// type.
        /// </summary>
        internal CanTerminationState GetTerminationState(CanNode canNode)
        {
            if (canNode == null || canNode.CanNodeStateInfo == null)
            {
                return CanTerminationState.IGNORED;
            }

            CircuitBoard circuitBoard = this.GetCircuitBoard(canNode);
            bool nodeCanTrustTerminationBit = GetDataLoader().GetCanNodeCtl().PlanningPossible(canNode.ModuleNr) ||
                                              !canNode.CanNodeStateInfo.ICanNotTrustBit40(circuitBoard, canNode.Type);
            return MuxCanTermination.GetState(
                canNode.NodeInactive,
                IsTerminated(canNode, circuitBoard),
                nodeCanTrustTerminationBit);
        }

        /// <summary>
        /// Editable when the module allows planning or the board itself allows editing its
        /// termination.
        /// </summary>
        internal bool IsTerminationEditable(CircuitBoard circuitBoard)
        {
            return circuitBoard != null && (GetDataLoader().GetCanNodeCtl().PlanningPossible(circuitBoard.ModuleNr) || circuitBoard.IsTerminierungEditable());
        }

        /// <summary>
        /// A board that allows editing stores the manual flag. Otherwise a planning module stores a
        /// planned termination. In any other case the call has no effect.
        /// </summary>
        internal void SetTermination(CircuitBoard circuitBoard, bool terminated)
        {
            if (circuitBoard == null || circuitBoard.CanNode == null)
            {
                return;
            }

            if (circuitBoard.IsTerminierungEditable())
            {
                circuitBoard.CanNode.CanManualTerminated = terminated;
            }
            else if (GetDataLoader().GetCanNodeCtl().PlanningPossible(circuitBoard.ModuleNr))
            {
                circuitBoard.CanNode.SetPlannedTermination(terminated);
            }
        }

        /// <summary>
        /// Resets the node state first; a planned termination is then set only for non-display
        /// nodes in modules that allow planning.
        /// </summary>
        internal void InitNewNodeState(CircuitBoard circuitBoard, bool plannedTermination)
        {
            if (circuitBoard == null || circuitBoard.CanNode == null)
            {
                return;
            }

            CanNode canNode = circuitBoard.CanNode;
            canNode.InitNewNodeState();
            if (!canNode.IsDisplay() && GetDataLoader().GetCanNodeCtl().PlanningPossible(circuitBoard.ModuleNr))
            {
                canNode.SetPlannedTermination(plannedTermination);
            }
        }

        /// <summary>
        /// Without state info there is no Bit40 to read, so the node counts as not terminated.
        /// </summary>
        private bool IsTerminated(CanNode canNode, CircuitBoard circuitBoard)
        {
            return canNode.CanNodeStateInfo != null && IsTerminated(canNode.CanManualTerminated, canNode, circuitBoard);
        }

        /// <summary>
        /// Inactive nodes are never terminated. With planning, Bit40 or the manual flag alone is
        /// enough. Otherwise the trust check decides, e.g. untrusted bit with manual true gives
        /// true, and trusted bit false gives false.
        /// </summary>
        private bool IsTerminated(bool canManualTerminated, CanNode canNode, CircuitBoard circuitBoard)
        {
            if (canNode.NodeInactive)
            {
                return false;
            }

            if (GetDataLoader().GetCanNodeCtl().PlanningPossible(canNode.ModuleNr))
            {
                if (canNode.CanNodeStateInfo.AbschlusswiderstandBit40)
                {
                    return true;
                }
                if (canManualTerminated)
                {
                    return true;
                }
            }
            if (canNode.CanNodeStateInfo.ICanNotTrustBit40(circuitBoard, canNode.Type))
            {
                return canManualTerminated;
            }
            else
            {
                return canNode.CanNodeStateInfo.AbschlusswiderstandBit40;
            }
        }

        /// <summary>
        /// Null or non-board input is logged and rejected with false.
        /// </summary>
        internal override bool Alter(SmartProduct smartProduct)
        {
            if (smartProduct == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Es wurde versucht ein Alter in die DB zu schreiben, ohne ein Daten zu übergeben.");
                return false;
            }

            if (!(smartProduct is CircuitBoard circuitBoard))
            {
                LogWriter.Instance.Log(MessageType.ERROR, "SmartProduct ist kein CircuitBoard!" + smartProduct);
                return false;
            }
            else
            {
                // The node is pushed to the domain manager before deciding on insert, update or
                // delete, so the domain sees the change in every branch.
                CanNode actCanNode = GetDataLoader().GetCanNodeCtl().GetReservoir().GetSmartProduct(circuitBoard.CanNode.DBKey, true);
                GetDataLoader().GetDomainManager().UpdateCanNode(actCanNode, circuitBoard.CanNode);
                // An empty node key means a new record, unless it was already marked for deletion,
                // which then counts as done without writing.
                if (circuitBoard.CanNode.DBKeyIsEmpty())
                {
                    LogWriter.Instance.Log(MessageType.BASIC, "CircuitBoardCtl: Aufruf Insert, da DBKey == Empty");
                    if (circuitBoard.DeleteMeFlag)
                    {
                        LogWriter.Instance.Log(MessageType.BASIC, "CircuitBoardCtl: Datensatz wird nicht eingefügt, da er bereits als gelöscht markiert wurde.");
                        return true;
                    }
                    bool b = Insert(circuitBoard);
                    // Insert fills the node's key, which is copied into the board key's integer
                    // parts afterwards.
                    circuitBoard.DBKey.Key1.KeyInt32 = circuitBoard.CanNode.DBKey.Key1.KeyInt32;
                    circuitBoard.DBKey.Key2.KeyInt32 = circuitBoard.CanNode.DBKey.Key2.KeyInt32;
                    circuitBoard.DBKey.Key3.KeyInt32 = circuitBoard.CanNode.DBKey.Key3.KeyInt32;
                    return b;
                }
                else
                {
                    if (circuitBoard.DeleteMeFlag)
                    {
                        LogWriter.Instance.Log(MessageType.BASIC, "CircuitBoardCtl: Datensatz soll gelöscht werden.");
                        return Delete(circuitBoard);
                    }
                    else
                    {
                        // When the stored board has another type, the product code is updated and
                        // the reservoir entry swapped before Update, so the reservoir holds the
                        // board of the new type.
                        CircuitBoard circuitBoardOld = GetCircuitBoard(circuitBoard.CanNode);
                        if (circuitBoardOld != null && circuitBoard.CircuitBoardEnum != circuitBoardOld.CircuitBoardEnum)
                        {
                            // Typwechsel auf neuen ProductCode aktualisieren, bevor in die DB geschrieben wird
                            circuitBoard.CanNode.SetProductCode(circuitBoard.GetProductCodeFromPrefix());
                            GetReservoir().Remove(circuitBoardOld);
                            GetReservoir().Add(circuitBoard);
                        }
                        LogWriter.Instance.Log(MessageType.BASIC, "CircuitBoardCtl: Datensatz soll aktualisiert werden.");
                        return this.Update(circuitBoard, circuitBoard.DBKey);
                    }
                }
            }
        }

        /// <summary>
        /// Alters the board and, for a display, its display data and then the board once more. A
        /// new barrel switcher not marked DoNotTouch gets its last barrel failure input. The out
        /// flag is true only for a Holzfass board whose tap layout save fails, and the result is
        /// the first Alter's.
        /// </summary>
        internal bool SaveCore(CircuitBoard circuitBoard, bool newEntry, TapPool holzfassTapPool, out bool holzfassFlowCounterNotUnique)
        {
            bool result = Alter(circuitBoard);
            if (circuitBoard.IsDisplay())
            {
                GetDataLoader().GetCanDisplayCtl().Alter(circuitBoard.CanDisplay);
                Alter(circuitBoard);
            }

            if (newEntry && circuitBoard.IsBarrelSwitcher() && !circuitBoard.CanNode.DoNotTouch)
            {
                GetDataLoader().GetCanFailureInputCtl().EnsureLastBarrelFailureInput(circuitBoard.CanNode);
            }

            holzfassFlowCounterNotUnique = circuitBoard.IsHolzfass() && 
                !GetDataLoader().GetTapLayoutCtl().SaveHolzfassData(circuitBoard, holzfassTapPool);
            return result;
        }

        /// <summary>
        /// New boards in display context get start keys; existing boards have keys synced to their
        /// node; a changed board rebuilds the reservoir.
        /// </summary>
        internal void SaveFollowUps(CircuitBoard circuitBoard, bool newEntry, bool displayContext, bool circuitBoardChanged)
        {
            if (newEntry & displayContext)
            {
                GetDataLoader().GetKeyCtl().EnsureDisplayStartKeys(circuitBoard.ModuleNr);
            }

            if (!newEntry)
            {
                GetDataLoader().GetKeyCtl().SyncKeysToCanNode(circuitBoard.CanNode);
            }

            if (circuitBoardChanged)
            {
                RebuildCircuitBoards();
            }

        }

        /// <summary>
        /// On a successful node insert the node joins the domain manager and every board is
        /// rebuilt, so the new board is read back from its node.
        /// </summary>
        internal override bool Insert(SmartProduct smartProduct)
        {
            CanNode canNode = (smartProduct as CircuitBoard).CanNode;
            if (GetDataLoader().GetCanNodeCtl().Insert(canNode))
            {
                GetDataLoader().GetDomainManager().AddCanNode(canNode);
                this.RebuildCircuitBoards();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first free id above lastId, else the first free id in list order, else 0.
        /// For example, with [2, 3, 7], lastId 3 gives 7, lastId 7 gives 2, and an empty list gives
        /// 0.
        /// </summary>
        internal int GetFirstAvailableBusId(CircuitBoard circuitBoard, int lastId)
        {
            List<int> list = GetAddressArrayFreeToUse(circuitBoard);

            foreach (int i in list)
            {
                if (i > lastId)
                {
                    return i;
                }
            }

            if (list.Count > 0)
            {
                return list[0];
            }
            return 0;
        }

        /// <summary>
        /// Modules in a domain delete across all domain modules; others delete only this board.
        /// </summary>
        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen CircuitBoard/CanNode ", smartProduct);
            CircuitBoard circuitBoard = (CircuitBoard)smartProduct;
            if (circuitBoard == null)
            {
                return false;
            }
            if (GetDataLoader().GetDomainManager().UseDomain(smartProduct.ModuleNr))
            {
                return DeleteCircuitBoardInDomain(circuitBoard, preReporting);
            }
            else
            {
                return DeleteCircuitBoard(circuitBoard, preReporting);
            }
        }

        /// <summary>
        /// Collects the board at the same bus id in every module of the active domain and deletes
        /// all their nodes in one call.
        /// </summary>
        private bool DeleteCircuitBoardInDomain(CircuitBoard myCircuitBoard, ReportQueue preReporting)
        {
            List<CircuitBoard> toDeleteCircuitBoards = new List<CircuitBoard>();
            foreach (short moduleNr in GetDataLoader().GetDomainManager().GetActDomainModuleNumbers(myCircuitBoard.ModuleNr))
            {
                if (GetCircuitBoardByBusID(moduleNr, myCircuitBoard.CanNode.BusId) != null)
                {
                    toDeleteCircuitBoards.Add(GetCircuitBoardByBusID(moduleNr, myCircuitBoard.CanNode.BusId));
                }
            }

            // The slave is looked up before deletion so it can still be found when the reservoir
            // is cleaned afterwards.
            CircuitBoard slaveCircuitBoard = null;
            if (myCircuitBoard.MDB_CanNode_Slave != null)
            {
                slaveCircuitBoard = GetCircuitBoard(myCircuitBoard.MDB_CanNode_Slave);
            }

            if (GetDataLoader().GetCanNodeCtl().Delete(toDeleteCircuitBoards, preReporting))
            {
                // The reservoir is changed only when no preReporting queue is passed; with a queue
                // only the node delete call is made.
                if (preReporting == null)
                {
                    LogWriter.Instance.Log(MessageType.INFO, "CircuitBoardFactory hat wie gewünscht den CanNode löschen lassen. Und das für alle Module der Domäne!");
                    foreach (CircuitBoard circuitBoard in toDeleteCircuitBoards)
                    {
                        GetDataLoader().GetCircuitBoardCtl().GetReservoir().Remove(circuitBoard);
                    }

                    if (slaveCircuitBoard != null)
                    {
                        LogWriter.Instance.Log(MessageType.INFO, "CircuitBoardFactory hat wie gewünscht den Slave: CanNode löschen lassen. Und das für alle Module der Domäne!");
                        GetDataLoader().GetCircuitBoardCtl().GetReservoir().Remove(slaveCircuitBoard);
                    }

                }
                return true;
            }
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "CircuitBoardFactory konnte den CanNode nicht löschen lassen für alle Module der Domäne.", myCircuitBoard);
            return false;
        }
        /// <summary>
        /// On success without preReporting, the slave board, if any, and then this board are
        /// removed from the reservoir.
        /// </summary>
        internal bool DeleteCircuitBoard(CircuitBoard myCircuitBoard, ReportQueue preReporting)
        {
            if (GetDataLoader().GetCanNodeCtl().Delete(myCircuitBoard, preReporting))
            {
                if (preReporting == null)
                {
                    if (myCircuitBoard.MDB_CanNode_Slave != null)
                    {
                        LogWriter.Instance.Log(MessageType.INFO, "CircuitBoardFactory hat wie gewünscht den Slave: CanNode löschen lassen.");
                        GetDataLoader().GetCircuitBoardCtl().GetReservoir().Remove(GetCircuitBoard(myCircuitBoard.MDB_CanNode_Slave));
                    }
                    LogWriter.Instance.Log(MessageType.INFO, "CircuitBoardFactory hat wie gewünscht den CanNode löschen lassen.");
                    GetDataLoader().GetCircuitBoardCtl().GetReservoir().Remove(myCircuitBoard);
                }
                return true;
            }

            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "CircuitBoardFactory konnte den CanNode nicht löschen lassen.", myCircuitBoard);
            return false;
        }

    }
}
