using System;
using System.Collections.Generic;
using System.Linq;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Components
{
    /// <summary>
    /// Repr‰sentiert eine Platine und die Leitungsanschl¸sse. Repr‰sentiert aber auch einen CAN-Knoten, da die Platinentyp und der zugeh rige CAN-Knoten erst hier vermischt wird.
    /// </summary>
#pragma warning disable SYSLIB0011 // Typ oder Element ist veraltet
    [Serializable]
#pragma warning restore SYSLIB0011 // Typ oder Element ist veraltet
    public class CircuitBoard : SmartProduct, IEquatable<CircuitBoard>
    {
        /// <summary>
        /// Boardtyp (CircuitBoardTypeEnum)
        /// </summary>
        public CircuitBoardTypeEnum CircuitBoardTypeEnum { get; private set; }

        /// <summary>
        /// Boardtyp (CircuitBoardEnum)
        /// </summary>
        public CircuitBoardEnum CircuitBoardEnum { get; private set; }

        /// <summary>
        /// Prefix des Artikelcodes dieses MUX-Boards
        /// </summary>
        public String ProductCodePrefix { get; set; }

        /// <summary>
        /// Speicherbereich auf der SD-Karte dieses CAN-Knotenboards
        /// </summary>
        public Int32[] AddressSpace { get; set; }

        /// <summary>
        /// Schrankschlossschalter ist verbaut
        /// </summary>
        public Boolean HasLock { get; set; }

        /// <summary>
        /// Gibt die Anzahl an FlowCountern an die auf der Platine verdrahtet werden k–nnen.
        /// </summary>
        public Int32 FlowCounterQuantity { get; set; }

        /// <summary>
        /// Gibt die Anzahl an Ventilen an die auf der Platine verdrahtet werden kˆnnen.
        /// </summary>
        public Int32 ValvesQuantity { get; set; }

        /// <summary>
        /// Gibt die Anzahl an Signaled an die auf der flusslosen Platine verdrahtet werden kˆnnen (feste Adressen: 5,6,7)
        /// </summary>
        public Int32 RetrievalSignalQuantity { get; set; }

        /// <summary>
        /// Gibt die Anzahl an Gebinde leer Signalen an die auf der Platine verdrahtet werden k–nnen.
        /// </summary>
        public Int32 EmptyIndicatorsQuantity { get; set; }

        /// <summary>
        /// Gibt die Anzahl an Fehlersignalen an die auf der Platine verdrahtet werden k–nnen.
        /// </summary>
        public Int32 ReportInputsQuantity { get; set; }

        /// <summary>
        /// Gibt die Anzahl an Temperatursensoren an die auf der Platine verdrahtet werden k–nnen.
        /// </summary>
        public Int32 TempSensorsQuantity { get; set; }

        /// <summary>
        /// Gibt die Anzahl an Sensoren an die auf der Platine verdrahtet werden k–nnen.
        /// </summary>
        public Int32 SensorsQuantity { get; set; }

        /// <summary>
        /// Gibt die Anzahl an Schl¸sselschaltern an die auf der Platine verdrahtet werden k–nnen.
        /// </summary>
        public Int32 KeyQuantity { get; set; }

        /// <summary>
        /// Gibt die Anzahl an Waagen an die auf der Platine verdrahtet werden k–nnen.
        /// </summary>
        public Int32 ScalesQuantity { get; set; }

        /// <summary>
        /// Gibt die Anzahl an Waagen-T¸rsensoren die angeschlossen werden kˆnnen an die auf der Platine verdrahtet werden k–nnen.
        /// </summary>
        public Int32 ScaleDoorSensorsQuantity { get; set; }

        /// <summary>
        /// Gibt die Propertyliste der FlowCounter an, die auf der Platine verdrahtet sind.
        /// </summary>
        public int[] Blocks { get; set; }

        /// <summary>
        /// Wenn cannode ein Display ist, dann wird das CanDisplay ¸ber die canbusId erstellt
        /// </summary>
        public CanDisplay CanDisplay { get; private set; }

        /// <summary>
        /// Z¸gelkopfelektronik an die das CircuitBoard angeschlossen ist.
        /// </summary>
        public CanNode CanNode { get; private set; }

        /// <summary>
        /// Wenn dieses CircuitBoard ein Slave im MDB Verbund ist, wird das Master CanNode zum Slave auf dieses gesetzt und umgekehrt.
        /// Sollte ein CircuitBoard ein Master im MDB Verbuns sein, dann sollte dort nur CANMASTER=MDB_CanNode_Master angegebne werden, 
        /// Ausnahme Display MDB Slave.
        ///       
        ///Hierzu der Beispielcode wie das Format ausschaut MDB Slave
        ///
        ///[CIRCUITBOARD]
        ///   CIRCUITBOARDTYPEENUM = 12
        ///   CIRCUITBOARDENUM = 20
        ///   CANNODE = 5.6
        ///[/CIRCUITBOARD]
        ///[CIRCUITBOARD]
        ///   CIRCUITBOARDTYPEENUM = 12
        ///   CIRCUITBOARDENUM = 20
        ///   CANNODE = 4.5 
        ///   CANDISPLAY = 0
        ///   CANMASTER = 5.6
        ///   CANSLAVE = 5.5
        ///   CRC = -1260164445
        ///   /CIRCUITBOARD]
        ///    
        ///   Das erste Circuitboard ist der MDB Master im Wirtabereich 4.5 mit dem MDB Slave 5.6, Canbus Bereich 
        ///   im Wirt vom 5.1 bis 5.8 Ein normales Board wird nicht mehr angelegt - Nur das Display hat wie jedes Board die ID im Canbus Bereich 
        ///   
        ///   Das zweite CircuitBoard ist der MDB im Canbereich ab 5.5 (immer +1, kann also in der Config nicht angegebn werden)
        ///   
        ///   
        ///   Hier der Beispielcode wie das Format fˆr den Slave ausschaut(Tester 4.4)
        ///   
        ///[CIRCUITBOARD]
        ///  CIRCUITBOARDTYPEENUM = 12
        ///  CIRCUITBOARDENUM = 20
        ///  CANNODE = 6.1
        ///[/CIRCUITBOARD]
        ///[CIRCUITBOARD]
        ///   CIRCUITBOARDTYPEENUM = 12
        ///   CIRCUITBOARDENUM = 20
        ///   CANNODE = 4.4
        ///   CANDISPLAY = 0
        ///   CANMASTER = 6.1
        ///   CANSLAVE = 6.0
        ///   CRC = -1793783120
        ///   /CIRCUITBOARD]
        ///
        ///   
        /// </summary>
        public CanNode MDB_CanNode_Master { get; set; }
        public CanNode MDB_CanNode_Slave { get; set; }

        /// <summary>
        /// Anhand dieser Liste werden Liste werden fˆr eine Platine alle im Speicher gespeicherten Fehlersignale geholt
        /// </summary>
        public List<ScaleDoorSensor> ScaleDoorSensors { get; set; }

        /// <summary>
        /// Anhand dieser Liste werden Liste werden fˆr eine Platine alle im Speicher gespeicherten Fehlersignale geholt
        /// </summary>
        public List<Scale> Scales { get; set; }

        /// <summary>
        /// Anhand dieser Liste werden Liste werden fˆr eine Platine alle im Speicher gespeicherten Fehlersignale geholt
        /// </summary>
        public List<CanFailureInputs> CanFailureInputs { get; set; }

        /// <summary>
        /// Anhand dieser Liste werden Liste werden fˆr eine Platine alle im Speicher gespeicherten Temperatursensoren geholt.
        /// </summary>
        [Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
        public List<CanTempSensor> CanTempSensors { get; set; }

        /// <summary>
        /// Anhand dieser Liste werden alle auf diesem CircuitBoard/CanNode konfigurierten Sensoren geholt (analog CanTempSensors).
        /// </summary>
        public List<CanSensor> CanSensors { get; set; }
        /// <summary>
        /// Dieser String wird f¸r die GUI-Auswahl verwendet.
        /// </summary>
        public String DisplayMember
        {
            get
            {
                if (this.CanNode != null)
                {
                    // The node's bus id comes first, so that list entries can be told apart by
                    // their bus position.
                    return "(" + this.CanNode.BusId.ToString() + ") " + this.CanNode.Description;
                }
                else
                {
                    return "(?.?) Error: No CanNode";
                }

            }
        }
        /// <summary>
        /// Anzeigestring Type des CircuitBoards
        /// </summary>
        public String DisplayMemberType
        {
            get
            {
                return Util.EnumTranslate(this.CircuitBoardEnum);
            }
        }
        /// <summary>
        ///  Konstruktor mit Boardtyp und der Z¸gelkopfelektronik an die das CircuitBoard verdrahtet ist
        /// </summary>
        /// <param name="canNode"></param>
        /// <param name="circuitBoardEnum"></param>
        /// <param name="circuitBoardParam"></param>
        public CircuitBoard(CanNode canNode, CircuitBoardEnum circuitBoardEnum, DataFactory.CircuitBoardParam circuitBoardParam)
        {
            this.CanNode = canNode;
            // The key has to be taken from the node here; a board with a null node cannot be
            // built.
            this.SetDBKey(canNode);

            this.CircuitBoardEnum = circuitBoardEnum;
            this.CircuitBoardTypeEnum = circuitBoardParam.CircuitBoardTypeEnum;
            this.ProductCodePrefix = circuitBoardParam.ProductCodePrefix;
            this.AddressSpace = circuitBoardParam.AddressSpace;
            this.HasLock = circuitBoardParam.HasLock;
            this.FlowCounterQuantity = circuitBoardParam.FlowCounterQuantity;
            this.EmptyIndicatorsQuantity = circuitBoardParam.EmptyIndicatorsQuantity;
            this.ReportInputsQuantity = circuitBoardParam.ReportInputsQuantity;
            this.TempSensorsQuantity = circuitBoardParam.TempSensorsQuantity;
            this.SensorsQuantity = circuitBoardParam.SensorsQuantity;
            this.KeyQuantity = circuitBoardParam.KeyQuantity;
            this.ScalesQuantity = circuitBoardParam.ScalesQuantity;
            this.ScaleDoorSensorsQuantity = circuitBoardParam.ScaleDoorSensorsQuantity;
            this.ValvesQuantity = circuitBoardParam.ValvesQuantity;
            this.RetrievalSignalQuantity = circuitBoardParam.RetrievalSignalQuantity;
            this.Blocks = circuitBoardParam.Blocks;
           
            // A display is attached afterwards through SetCanDisplay. It is never taken from the
            // parameters.
            this.CanDisplay = null;
          
            
            this.ScaleDoorSensors = new List<ScaleDoorSensor>();
            this.Scales = new List<Scale>();
            this.CanFailureInputs = new List<CanFailureInputs>();
            this.CanTempSensors = new List<CanTempSensor>();
            this.CanSensors = new List<CanSensor>();
        }

        /// <summary>
        /// Konstruktor mit Almenndaten ohne dem Anhang der c#Objekte
        /// </summary>
        /// <param name="canNode"></param>
        /// <param name="circuitBoardEnum"></param>
        public CircuitBoard(CanNode canNode, CircuitBoardEnum circuitBoardEnum)
        {
            this.CanNode = canNode;
            this.SetDBKey(canNode);
            this.CircuitBoardEnum = circuitBoardEnum;

            // Placeholder values with zero capacity and no blocks. With these the board offers no
            // numbers and blocks nothing until Update fills it.
            this.ProductCodePrefix = "0000";
            this.AddressSpace = new Int32[0];
            this.HasLock = false;
            this.FlowCounterQuantity = 0;
            this.EmptyIndicatorsQuantity = 0;
            this.ReportInputsQuantity = 0;
            this.TempSensorsQuantity = 0;
            this.SensorsQuantity = 0;
            this.KeyQuantity = 0;
            this.ScalesQuantity = 0;
            this.ScaleDoorSensorsQuantity = 0;
            this.ValvesQuantity = 0;
            this.RetrievalSignalQuantity = 0;
            this.Blocks = new int[0];
           
            this.CanDisplay = null;
           
            this.ScaleDoorSensors = new List<ScaleDoorSensor>();
            this.Scales = new List<Scale>();
            this.CanFailureInputs = new List<CanFailureInputs>();
            this.CanTempSensors = new List<CanTempSensor>();
            this.CanSensors = new List<CanSensor>();
        }

        /// <summary>
        /// Gibt eine Kopie dieses Objekts zur¸ck
        /// </summary>
        /// <returns></returns>
        public virtual CircuitBoard Clone()
        {
            // Die DBKeys m¸ssen erhalten bleiben, da sonst der Clone nicht als den Originalen geh–rend wahrgenommen wird!
            CircuitBoard newCircuitBoard = new CircuitBoard(CanNode.Clone(this.CanNode), this.CircuitBoardEnum);

            // Update already sets CircuitBoardTypeEnum, so the assignment below only repeats it.
            newCircuitBoard.Update(this);

            newCircuitBoard.CanDisplay = Data.CanDisplay.Clone(this.CanDisplay);
            newCircuitBoard.MDB_CanNode_Master = Data.CanNode.Clone(this.MDB_CanNode_Master);
            newCircuitBoard.MDB_CanNode_Slave = Data.CanNode.Clone(this.MDB_CanNode_Slave);
            newCircuitBoard.CircuitBoardTypeEnum = this.CircuitBoardTypeEnum;

            foreach (ScaleDoorSensor item in this.ScaleDoorSensors)
            {
                newCircuitBoard.ScaleDoorSensors.Add(Data.ScaleDoorSensor.Clone(item));
            }

            foreach (Scale item in this.Scales)
            {
                newCircuitBoard.Scales.Add(Data.Scale.Clone(item));
            }

            foreach (CanFailureInputs item in this.CanFailureInputs)
            {
                newCircuitBoard.CanFailureInputs.Add(Data.CanFailureInputs.Clone(item));
            }

            foreach (CanTempSensor item in this.CanTempSensors)
            {
                newCircuitBoard.CanTempSensors.Add(Data.CanTempSensor.Clone(item));
            }

            foreach (CanSensor item in this.CanSensors)
            {
                newCircuitBoard.CanSensors.Add(Data.CanSensor.Clone(item));
            }

            return newCircuitBoard;
        }

        #region CircuitBoardEnum Ask
        /// <summary>
        /// Pr¸ft anhand des Platinentyps, ob es sich um eine MaxCleanPlatine handelt.
        /// </summary>
        /// <returns></returns>
        public Boolean IsMaxCleaner()
        {
            return Mux.MuxCanNode.IsMaxCleaner(this.CircuitBoardEnum);
        }

        /// <summary>
        /// Pr¸ft anhand des Platinentyps, ob es sich um eine Barrel-Switch Platine handelt.
        /// </summary>
        /// <returns></returns>
        public Boolean IsBarrelSwitcher()
        {
            return Mux.MuxCanNode.IsBarrelSwitcher(this.CircuitBoardEnum);
        }

        /// <summary>
        /// Pr¸ft anhand des Platinentyps, ob es sich um eine Holzfass Platine handelt.
        /// </summary>
        /// <returns></returns>
        public Boolean IsHolzfass()
        {
            return Mux.MuxCanNode.IsHolzfass(this.CircuitBoardEnum);
        }

        /// <summary>
        /// Pr¸ft anhand des Platinentyps, ob es sich um eine Umschaltung-Kombi Platine handelt.
        /// </summary>
        /// <returns></returns>
        public Boolean IsKegSwitcher()
        {
            return Mux.MuxCanNode.IsKegSwitcher(this.CircuitBoardEnum);
        }

        /// <summary>
        /// Pr¸ft anhand des Platinentyps, ob es sich um eine Grundlast Platine handelt.
        /// </summary>
        /// <returns></returns>
        public Boolean IsBaseLoadSwitcher()
        {
            return Mux.MuxCanNode.IsBaseLoadSwitcher(this.CircuitBoardEnum);
        }
        #endregion

        /// <summary>
        /// Pr¸ft, ob dieses CircuitBoard mindestens einen FW belegt.
        /// </summary>
        /// <returns></returns>
        public bool HasFwLine()
        {
            // Asks the data loader each time, so the result reflects the current data, not the
            // lists on this object.
            return this.GetDataLoader().GetEmptyIndicatorCtl().GetBarrelSwitchLines(this.CanNode).Count > 0;
        }

        /// <summary>
        /// Pr¸ft, ob dieses CircuitBoard mindestens einen FW abonniert.
        /// </summary>
        /// <returns></returns>
        public bool HasSubscribedFwLine()
        {
            return this.GetDataLoader().GetEmptyIndicatorCtl().GetBarrelSwitchLines(this.CanNode).Exists(x=>x.IsSubscriber);
        }


        /// <summary>
        /// Pr¸ft ob die Terminierungsadresse f¸r diese Platine editierbar ist.
        /// </summary>
        /// <returns></returns>
        public Boolean IsTerminierungEditable()
        {
            // Without a node there is nothing to terminate.
            if (this.CanNode == null)
            {
                return false;
            }

            // Wenn es eine MDB-Slave ist, dann ist die Terminierung nicht editierbar
            if (this.CanNode.DoNotTouch)
            {
                return false;
            }
            return Mux.MuxCanNode.IsTerminationEditable(this.CircuitBoardEnum);
        }

        /// <summary>
        /// Funktion um einen Z¸gelkopftemperatursensor ¸ber die Number zu finden zugriff auf die Liste.
        /// </summary>
        /// <param name="Number"></param>
        /// <returns></returns>
        public ScaleDoorSensor GetScaleDoorSensor(Int32 Number)
        {

            if (this.ScaleDoorSensors == null)
            {
                return null;
            }

            if (this.ScaleDoorSensors.Count == 0)
            {
                return null;
            }

            foreach (ScaleDoorSensor item in this.ScaleDoorSensors)
            {
                if (item != null)
                {
                    ScaleDoorSensor scaleDoorSensor = item;

                    if (scaleDoorSensor.Number == Number)
                    {
                        return scaleDoorSensor;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Changing the node also moves the board's key to the node's key, so that both stay in
        /// step.
        /// </summary>
        internal void SetCanNode(CanNode canNode)
        {
            this.CanNode = canNode;
            this.SetDBKey(canNode);
        }

        /// <summary>
        /// Pr¸ft anhand von CanNodeTypeEnum, ob es sich um ein Display handelt.
        /// </summary>
        /// <returns></returns>
        public Boolean IsDisplay()
        {
            if (this.CanNode == null)
            {
                return false;
            }

            return this.CanNode.Type == CanNodeTypeEnum.DISPLAY_MODULE;
        }


        /// <summary>
        /// Funktion um einen CirucitBoardFailures ¸ber die Number zu finden
        /// </summary>
        /// <param name="Number"></param>
        /// <returns></returns>
        public CanFailureInputs GetCanFailureInput(Int32 Number)
        {

            if (this.CanFailureInputs == null)
            {
                return null;
            }

            if (this.CanFailureInputs.Count == 0)
            {
                return null;
            }

            foreach (CanFailureInputs item in this.CanFailureInputs)
            {
                if (item != null)
                {
                    CanFailureInputs canCanFailureInputs = item;

                    if (canCanFailureInputs.Number == Number)
                    {
                        return canCanFailureInputs;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Sensor auf der Platine anhand Number aus Liste.
        /// </summary>
        private CanSensor GetCanSensor(Int32 Number)
        {
            if (this.CanSensors == null)
            {
                return null;
            }

            if (this.CanSensors.Count == 0)
            {
                return null;
            }

            foreach (CanSensor item in this.CanSensors)
            {
                if (item != null)
                {
                    CanSensor canSensor = item;

                    if (canSensor.Number == Number)
                    {
                        return canSensor;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gibt den SortKey zur¸ck, dies ist immer die API-Versionsnummer
        /// </summary>
        /// <returns></returns>
        internal override DBKey GetSortKey()
        {
            if (this.CanNode != null)
            {
                return CanNode.GetSortKey();
            }
            else
            {
                return new DBKey(GetTopInfo());
            }
        }

        /// <summary>
        /// Gibt die Top-Information zur¸ck. Wird zur Anzeige in den Listen verwendet.
        /// </summary>
        /// <returns></returns>
        internal override string GetTopInfo()
        {
            return DisplayMember;
        }

        /// <summary>
        /// Gibt die Middle-Information zur¸ck. Wird zur Anzeige in den Listen verwendet.
        /// </summary>
        /// <returns></returns>
        internal override string GetMiddleInfo()
        {
            return "";
        }

        /// <summary>
        /// Gibt die Button-Information zur¸ck. Wird zur Anzeige in den Listen verwendet.
        /// </summary>
        /// <returns></returns>
        internal override string GetButtonInfo()
        {
            return DisplayMemberType;
        }

        /// <summary>
        /// Gibt den Technischen Beschreiber zur¸ck.
        /// </summary>
        /// <returns></returns>
        internal override string GetTechnicalDescription()
        {
            return Ausgabetexte.CircuitBoard;
        }

        /// <summary>
        /// The board takes over the three key parts and the module number of its CanNode. This is
        /// how a board and its node are found under the same key, and why a clone stays tied to the
        /// original. A null canNode throws here.
        /// </summary>
        private void SetDBKey(CanNode canNode)
        {
            this.DBKey.SetKey1(canNode.DBKey.Key1);
            this.DBKey.SetKey2(canNode.DBKey.Key2);
            this.DBKey.SetKey3(canNode.DBKey.Key3);
            this.ModuleNr = canNode.ModuleNr;
        }

        /// <summary>
        /// Gibt die Instanz des Datenladers zur¸ck.
        /// </summary>
        /// <returns></returns>
        protected DataManager.DataLoader GetDataLoader()
        {
            return DataManager.DataLoaderFactory.Instance.GetDataLoader();
        }

        /// <summary>
        /// ƒndert die Werte des Kontrollers. (CircuitBoardEnum wird nur ver‰ndert, wenn sich der aktuelle Wert im Circuitboard wÂhrend der AssemblyCanDevicesTool anpassung auf ein anderes Circuitboard wechselt)
        /// </summary>
        internal void Update(CircuitBoard circuitBoard)
        {
            this.CircuitBoardEnum = circuitBoard.CircuitBoardEnum;
            this.CircuitBoardTypeEnum = circuitBoard.CircuitBoardTypeEnum;
            this.ProductCodePrefix = circuitBoard.ProductCodePrefix;
            this.AddressSpace = circuitBoard.AddressSpace;
            this.HasLock = circuitBoard.HasLock;
            this.FlowCounterQuantity = circuitBoard.FlowCounterQuantity;
            this.ValvesQuantity = circuitBoard.ValvesQuantity;
            this.RetrievalSignalQuantity = circuitBoard.RetrievalSignalQuantity;
            this.EmptyIndicatorsQuantity = circuitBoard.EmptyIndicatorsQuantity;
            this.ReportInputsQuantity = circuitBoard.ReportInputsQuantity;
            this.TempSensorsQuantity = circuitBoard.TempSensorsQuantity;
            this.SensorsQuantity = circuitBoard.SensorsQuantity;
            this.KeyQuantity = circuitBoard.KeyQuantity;
            this.ScalesQuantity = circuitBoard.ScalesQuantity;
            this.ScaleDoorSensorsQuantity = circuitBoard.ScaleDoorSensorsQuantity;
            this.Blocks = circuitBoard.Blocks;
        }

        /// <summary>
        /// Typ des Knotens setzen.
        /// </summary>
        /// <param name="type"></param>
        internal void SetCanNodeType(CanNodeTypeEnum type)
        {
            this.CanNode.Type = type;
        }

        internal void SetCanDisplay(CanDisplay canDisplay)
        {
            this.CanDisplay = canDisplay;
        }


        /// <summary>
        /// Artikelcodeprefix: 2 Leer Leer 2 ADRESSE.
        /// </summary>
        /// <returns></returns>
        public Int64 GetProductCodeFromPrefix()
        {
            // The prefix is read as hex with four zero digits appended, so the result is the
            // prefix shifted left by 16 bits. For example, prefix "2002" gives 0x20020000 =
            // 537001984. A prefix that is not hex throws a FormatException.
            return Convert.ToInt64(this.ProductCodePrefix + "0000", 16);
        }

        /// <summary>
        /// Liefert Sensorcounts (Nummern) die zur Verf¸gung stehen. Wenn beim Austauschen aOldCanSensor kein Austausch stattfindet wird erh–ht aOldCanSensor ebenfalls in die Liste geschmissen auﬂer aOldCanSensor == null, wenn Sensor == null wird aOldTempSensor.Number in der Liste ausgeschlossen.
        /// </summary>
        [Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
        public List<Int32> GetCanTempSensorAvailable(CanTempSensor canTempSensor)
        {
            List<Int32> availableList = new List<int>();


            List<CanTempSensor> vorhandeneUeberwachungen = this.GetDataLoader().GetDomainManager().GetDomainTempSensors(this.CanNode);
            // Numbers run from 1 to TempSensorsQuantity. When canTempSensor is null, every number
            // in that range is returned, used or not.
            for (int i = 1; i < this.TempSensorsQuantity + 1; i++)
            {
                CanTempSensor counting = vorhandeneUeberwachungen.Find(x => x.Number == i);
                if (counting == null || canTempSensor == null || counting.Id == canTempSensor.Id)
                {
                    availableList.Add(i);
                }
            }
            return availableList;
        }

        /// <summary>
        /// Freie/aktueller erlaubte Nummern fÏr einen neuen CanSensor auf diesem Board.
        /// </summary>
        public List<Int32> GetCanSensorAvailable(CanSensor canSensor)
        {
            List<Int32> availableList = new List<int>();

            // Without a sensor its type is unknown, so no numbers can be offered.
            if (canSensor == null)
            {
                return availableList;
            }

            // A subscriber sensor takes no physical input, so only main sensors count as occupying
            // a number.
            List<CanSensor> vorhandeneUeberwachungen = this.GetDataLoader().GetDomainManager().GetDomainCanSensors(canSensor.ModuleNr, canSensor.BusId)
                .Where(x => x.IsSubscriber == false)
                .ToList();

            // Main-Sensor-Nummern des Zieltyps auslesen (nicht SubscriberSensor).
            foreach (int number in Mux.MuxCircuitBoard.GetSensorNumbers(this.CircuitBoardEnum, this.SensorsQuantity, Mux.MuxCanSensor.GetMainType(canSensor.SensorTypeEnum)))
            {
                CanSensor counting = vorhandeneUeberwachungen.Find(x => x.Number == number);
                if (counting == null || counting.Id == canSensor.Id)
                {
                    availableList.Add(number);
                }
            }
            return availableList;
        }

        /// <summary>
        /// Liefert Sensorcounts (Nummern) die zur Verf¸gung stehen. Wenn beim Austauschen aOldCanFailureInputs kein Austausch stattfindet wird erh–ht aOldCanFailureInputs ebenfalls in die Liste geschmissen auﬂer aOldCanFailureInputs == null, wenn CanFailureInputs == null wird aOldCanFailureInputs.Number in der Liste ausgeschlossen.
        /// </summary>
        /// <param name="canFailureInputs"></param>
        /// <returns></returns>
        public List<Int32> GetCanFailureInputsAvailable(CanFailureInputs canFailureInputs)
        {

            List<Int32> availableList = new List<int>();

            // The lookup is filtered by this board's bus and the input's module. A null
            // canFailureInputs throws at this point, so the null check further down is never
            // reached with null.
            List<CanFailureInputs> vorhandeneUeberwachungen = this.GetDataLoader().GetDomainManager().GetDomainFailureInputSensors(canFailureInputs.ModuleNr, true).Where(x => x.BusId.Equals(this.CanNode.BusId) && x.ModuleNr.Equals(canFailureInputs.ModuleNr)).ToList();

            foreach (int i in Mux.MuxCircuitBoard.GetReportInputNumbers(this.CircuitBoardEnum, ReportInputsQuantity))
            {
                CanFailureInputs counting = vorhandeneUeberwachungen.Find(x => x.Number == i);
                // A number is free if nobody uses it, or if it is already held by this same input.
                if (counting == null || canFailureInputs == null || counting.Id == canFailureInputs.Id)
                {
                    availableList.Add(i);
                }
            }
            return availableList;
        }

        /// <summary>
        /// Liefert Countnummer die verwendet werden 
        /// </summary>
        /// <param name="actFlowCounter"></param>
        /// <param name="additionalBeverageLines"></param>
        /// <returns></returns>
        public List<Int32> GetFlowCounterCanNodeNumbersAvailable(FlowCounter actFlowCounter, List<BeverageLine> additionalBeverageLines = null)
        {
            List<Int32> availableList = new List<int>();

            List<Int32> blockedNumbers = new List<int>();
            blockedNumbers.AddRange(GetBlockedCanNodeNumbersByOtherDevice(actFlowCounter, additionalBeverageLines));

            List<FlowCounter> vorhandeneUeberwachungen = this.GetDataLoader().GetDomainManager().GetDomainFlowCounters(actFlowCounter.ModuleNr, true).Where(x => x.BusId.Equals(this.CanNode.BusId)).ToList();

            foreach (FlowCounter aktuellerPumpenzaehler in vorhandeneUeberwachungen)
            {
                // Skips the counter being edited itself, unless the same id belongs to another
                // module.
                if (aktuellerPumpenzaehler.Id != actFlowCounter.Id || aktuellerPumpenzaehler.ModuleNr != actFlowCounter.ModuleNr)
                {
                    // A counter with another id on the same number is not blocked. The reason is
                    // that when the current counter is edited, its own old number must stay
                    // selectable. A new counter (Id == Int32.MinValue) blocks every number that is
                    // already in use, including its own.
                    if (aktuellerPumpenzaehler.Number != actFlowCounter.Number || (actFlowCounter.Id == Int32.MinValue && aktuellerPumpenzaehler.Number == actFlowCounter.Number))
                    {
                        blockedNumbers.Add(aktuellerPumpenzaehler.Number);
                    }
                }
            }


            if (additionalBeverageLines != null)
            {
                foreach (BeverageLine lin in additionalBeverageLines)
                {
                    if (lin.FlowCounter != null && lin.FlowCounter.HasBusAddress == true)
                    {
                        if (lin.FlowCounter.BusId.Equals(this.CanNode.BusId))
                        {
                            // Pending lines on the same number as the current counter are not
                            // blocked, so that the current selection stays in the list.
                            if (actFlowCounter.Number != lin.FlowCounter.Number)
                            {
                                blockedNumbers.Add(lin.FlowCounter.Number);
                            }
                        }
                    }
                }
            }

            // Numbers are 1-based and run up to and including FlowCounterQuantity. A quantity of 0
            // gives an empty list.
            for (int i = 1; i < this.FlowCounterQuantity + 1; i++)
            {
                if (!blockedNumbers.Contains(i))
                {
                    availableList.Add(i);
                }
            }
            return availableList;
        }


        /// <summary>
        /// Liefert Countnummer die verwendet werden 
        /// </summary>
        /// <param name="actValve"></param>
        /// <returns></returns>
        public List<Int32> GetValveCanNodeNumbersAvailable(Valve actValve, List<BeverageLine> additionalBeverageLines = null)
        {
            List<Int32> availableList = new List<int>();

            List<Int32> blockedNumbers = new List<int>();

            // Only a valve of type CALL shares its port with flow counters and empty indicators.
            // For a CALL valve, every block touched by those devices is excluded, and so are the
            // exact numbers of pending counters and indicators on this bus.
            if (actValve.Type == ValveTypeEnum.CALL)
            {
                blockedNumbers.AddRange(BlockedCanNodeNumbers(this.GetDataLoader().GetDomainManager().GetDomainFlowCounters(actValve.ModuleNr, true).Where(x => x.BusId.Equals(this.CanNode.BusId)).ToList<SmartCanAddress>()));
                blockedNumbers.AddRange(BlockedCanNodeNumbers(this.GetDataLoader().GetDomainManager().GetDomainEmptyIndicators(actValve.ModuleNr, true, true).Where(x => x.BusId.Equals(this.CanNode.BusId)).ToList<SmartCanAddress>()));

                if (additionalBeverageLines != null)
                {
                    foreach (BeverageLine lin in additionalBeverageLines)
                    {
                        if (lin.FlowCounter != null && lin.FlowCounter.HasBusAddress == true)
                        {
                            if (lin.FlowCounter.BusId.Equals(this.CanNode.BusId))
                            {
                                blockedNumbers.Add(lin.FlowCounter.Number);
                            }
                        }
                        if (lin.EmptyIndicator != null && lin.EmptyIndicator.HasBusAddress == true)
                        {
                            if (lin.EmptyIndicator.BusId.Equals(this.CanNode.BusId))
                            {
                                blockedNumbers.Add(lin.EmptyIndicator.Number);
                            }
                        }
                    }
                }
            }


            List<Valve> vorhandeneUeberwachungen = this.GetDataLoader().GetDomainManager().GetDomainValves(actValve.ModuleNr, true).Where(x => x.BusId.Equals(this.CanNode.BusId)).ToList();

            foreach (Valve aktuellesValve in vorhandeneUeberwachungen)
            {
                if (aktuellesValve.Id != actValve.Id || aktuellesValve.ModuleNr != actValve.ModuleNr)
                {
                    // Same rule as for flow counters: for an existing valve the number it already
                    // uses stays free, while for a new valve (Id == Int32.MinValue) every used
                    // number is blocked.
                    if ((aktuellesValve.Number != actValve.Number || (actValve.Id == Int32.MinValue && aktuellesValve.Number == actValve.Number)))
                    {
                        blockedNumbers.Add(aktuellesValve.Number);
                    }
                }
            }
            if (additionalBeverageLines != null)
            {
                foreach (BeverageLine lin in additionalBeverageLines)
                {
                    if (lin.Valve != null && lin.Valve.HasBusAddress == true)
                    {
                        if (lin.Valve.BusId.Equals(this.CanNode.BusId))
                        {
                            if (actValve.Number != lin.Valve.Number)
                            {
                                blockedNumbers.Add(lin.Valve.Number);
                            }
                        }
                    }
                }
            }

            // Valve numbers are 1 to ValvesQuantity, which is the same range that ValveNumberValid
            // accepts.
            for (int i = 1; i < this.ValvesQuantity + 1; i++)
            {
                if (!blockedNumbers.Contains(i))
                {
                    availableList.Add(i);
                }
            }


            return availableList;
        }

        internal List<Int32> GetScaleNumbersAvailable(Scale actScale)
        {
            List<Int32> availableList = new List<int>();

            // Scales are matched by the bus of their CanNode rather than by their own BusId.
            List<Scale> vorhandeneUeberwachungen = this.GetDataLoader().GetDomainManager().GetDomainScales(actScale.ModuleNr, true).Where(x => x.CanNode.BusId.Equals(this.CanNode.BusId)).ToList();
            for (int i = 1; i < this.ScalesQuantity + 1; i++)
            {
                Scale counting = vorhandeneUeberwachungen.Find(x => x.Number == i);
                // The scale's own current number stays selectable. All numbers held by other
                // scales on this bus are excluded.
                if (counting == null || counting.Id == actScale.Id)
                {
                    availableList.Add(i);
                }
            }


            return availableList;
        }



        /// <summary>
        /// Liefert die Canadressen die von den Scaledoorsensors verwendet werden kˆnnen
        /// </summary>
        /// <param name="scaleDoorSensor"></param>
        /// <returns></returns>
        public List<Int32> GetScaleDoorSensorCanNodeNumbersAvailable(ScaleDoorSensor scaleDoorSensor)
        {
            List<Int32> availableList = new List<int>();
            List<ScaleDoorSensor> vorhandeneUeberwachungen = this.GetDataLoader().GetDomainManager().GetDomainScaleDoorSensors(scaleDoorSensor.ModuleNr, true).Where(x => x.BusId.Equals(this.CanNode.BusId)).ToList();

            // Numbers blocked by other device types are excluded first. After that, numbers held
            // by another door sensor are excluded, while the sensor's own number stays.
            List<Int32> blockedNumbers = GetBlockedCanNodeNumbersByOtherDevice(scaleDoorSensor);


            for (int i = 1; i < this.ScaleDoorSensorsQuantity + 1; i++)
            {
                if (blockedNumbers.Contains(i))
                {
                    continue;
                }
                ScaleDoorSensor counting = vorhandeneUeberwachungen.Find(x => x.Number == i);
                // A null scaleDoorSensor throws earlier, at the ModuleNr access, so this null
                // check never lets a null through.
                if (counting == null || scaleDoorSensor == null || counting.Id == scaleDoorSensor.Id)
                {
                    availableList.Add(i);
                }
            }
            return availableList;
        }

        /// <summary>
        /// Liefert Countnummer die verwendet werden 
        /// </summary>
        /// <param name="emptyIndicator"></param>
        /// <param name="beverageLine"></param>
        /// <returns></returns>
        public List<Int32> GetEmptyIndicatorCanNodeNumbersAvailable(EmptyIndicator emptyIndicator, BeverageLine beverageLine)
        {
            // The single line is wrapped in a list so that the list overload handles it. A null
            // line gives an empty list, not a null one.
            List<BeverageLine> additionalBeverageLines = new List<BeverageLine>();
            if (beverageLine != null)
            {
                additionalBeverageLines.Add(beverageLine);
            }
            return GetEmptyIndicatorCanNodeNumbersAvailable(emptyIndicator, additionalBeverageLines);
        }

        /// <summary>
        /// Liefert Countnummer die verwendet werden 
        /// </summary>
        /// <param name="actEmptyIndicator"></param> 
        /// <param name="additionalBeverageLines"></param>
        /// <returns></returns>

        public List<Int32> GetEmptyIndicatorCanNodeNumbersAvailable(EmptyIndicator actEmptyIndicator, List<BeverageLine> additionalBeverageLines = null)
        {
            List<Int32> availableList = new List<int>();

            List<EmptyIndicator> vorhandeneUeberwachungen = this.GetDataLoader().GetDomainManager().GetDomainEmptyIndicators(actEmptyIndicator.ModuleNr, true, true).Where(x => x.BusId.Equals(this.CanNode.BusId)).ToList();

            List<Int32> blockedNumbers = GetBlockedCanNodeNumbersByOtherDevice(actEmptyIndicator, additionalBeverageLines);


            foreach (EmptyIndicator aktuellerLeerSignalGeber in vorhandeneUeberwachungen)
            {
                if (aktuellerLeerSignalGeber.Id != actEmptyIndicator.Id || aktuellerLeerSignalGeber.ModuleNr != actEmptyIndicator.ModuleNr)
                {
                    // Same rule as for counters and valves: for an existing indicator the number it
                    // already uses stays free, while for a new indicator (Id == Int32.MinValue)
                    // every used number is blocked.
                    if (aktuellerLeerSignalGeber.Number != actEmptyIndicator.Number || (actEmptyIndicator.Id == Int32.MinValue && aktuellerLeerSignalGeber.Number == actEmptyIndicator.Number))
                    {
                        blockedNumbers.Add(aktuellerLeerSignalGeber.Number);
                    }
                }
            }


            if (additionalBeverageLines != null)
            {
                foreach (BeverageLine lin in additionalBeverageLines)
                {
                    // The line whose indicator is the one being edited is skipped, so that it does
                    // not block itself.
                    if (actEmptyIndicator.Equals(lin.EmptyIndicator) == false)
                    {
                        if (lin.EmptyIndicator != null && lin.EmptyIndicator.HasBusAddress == true)
                        {
                            if (lin.EmptyIndicator.BusId.Equals(this.CanNode.BusId))
                            {
                                if (actEmptyIndicator.Number != lin.EmptyIndicator.Number)
                                {
                                    blockedNumbers.Add(lin.EmptyIndicator.Number);
                                }

                            }
                        }
                    }
                }
            }

            for (int i = 1; i < this.EmptyIndicatorsQuantity + 1; i++)
            {
                if (!blockedNumbers.Contains(i))
                {
                    availableList.Add(i);
                }
            }
            return availableList;
        }

        /// <summary>
        /// Liefert die Busadresse die auf dieser Platine nicht verwendet werden k–nnen, weil sie durch ein Ger‰t mit einem gr÷ﬂeren/h–herem CAN-Knoten auf dieser Platine verwendet wird.
        /// </summary>
        /// <param name="smartCanAddress"></param>
        /// <returns></returns>
        public List<Int32> GetBlockedCanNodeNumbersByOtherDevice(SmartCanAddress smartCanAddress, List<BeverageLine> additionalBeverageLines = null)
        {
            List<Int32> CanNodeNumbers = new List<int>();

            if (smartCanAddress == null)
            {
                return CanNodeNumbers;
            }

            // A board with fewer than two block borders has no blocks, so no other device can take
            // ports away from it.
            if (this.Blocks.Length <= 1)
            {
                return CanNodeNumbers;
            }

            // The board is looked up through the device's own CanNode. A device on a node without
            // a board blocks nothing.
            CircuitBoard circuitBoard = this.GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(smartCanAddress.CanNode, true);
            
            
            if (circuitBoard == null)
            {
                return CanNodeNumbers;
            }

            // Flow counters on a MULTI_KOMBI_0202 board are never blocked by other devices,
            // matching the skip in BlockedCanNodeNumbers.
            if (smartCanAddress is FlowCounter && circuitBoard.CircuitBoardEnum == CircuitBoardEnum.MULTI_KOMBI_0202)
            {
                return CanNodeNumbers;
            }

            List<FlowCounter> newFlowCounters = new List<FlowCounter>();
            List<Valve> newValves = new List<Valve>();
            List<EmptyIndicator> newEmptyIndicatores = new List<EmptyIndicator>();
            if (additionalBeverageLines != null)
            {
                foreach (BeverageLine line in additionalBeverageLines)
                {
                    if (line.FlowCounter != null)
                    {
                        newFlowCounters.Add(line.FlowCounter);
                    }
                    if (line.EmptyIndicator != null)
                    {
                        newEmptyIndicatores.Add(line.EmptyIndicator);
                    }
                    if (line.Valve != null)
                    {
                        newValves.Add(line.Valve);
                    }
                }
            }

            // Every device type except the one being asked about contributes blocks. The device's
            // own type is left out, because the free numbers of its own kind are worked out
            // separately by the caller.
            if (!(smartCanAddress is FlowCounter))
            {
                // Blockierte Geräte aus den vorhandenen FlwoCountern ermitteln
                List<SmartCanAddress> flowCounters = this.GetDataLoader().GetDomainManager().GetDomainFlowCounters(smartCanAddress.ModuleNr, true).Where(x => x.BusId.Equals(this.CanNode.BusId)).ToList<SmartCanAddress>();
                // Blockierte Geräte aus den neuen FlwoCountern ergänzen
                flowCounters.AddRange(newFlowCounters.Where(x => x.BusId.Equals(this.CanNode.BusId)).ToList<SmartCanAddress>());

                CanNodeNumbers.AddRange(BlockedCanNodeNumbers(flowCounters));

                if (additionalBeverageLines != null)
                {
                    foreach (BeverageLine lin in additionalBeverageLines)
                    {
                        if (lin.FlowCounter != null && lin.FlowCounter.HasBusAddress == true)
                        {
                            if (lin.FlowCounter.BusId.Equals(this.CanNode.BusId))
                            {
                                // The line's own number is added besides its whole block. This
                                // puts it on the list even when the board has no block that
                                // contains that number.
                                CanNodeNumbers.Add(lin.FlowCounter.Number);
                            }
                        }
                    }
                }
            }

            if (!(smartCanAddress is EmptyIndicator))
            {
                // Blockierte Geräte aus den vorhandenen leerIndicators ermitteln
                List<SmartCanAddress> flowCounters = this.GetDataLoader().GetDomainManager().GetDomainEmptyIndicators(smartCanAddress.ModuleNr, true, true).Where(x => x.BusId.Equals(this.CanNode.BusId)).ToList<SmartCanAddress>();
                // Blockierte Geräte aus den neuen leerIndicators ergänzen
                flowCounters.AddRange(newEmptyIndicatores.Where(x => x.BusId.Equals(this.CanNode.BusId)).ToList<SmartCanAddress>());


                CanNodeNumbers.AddRange(BlockedCanNodeNumbers(flowCounters));

                if (additionalBeverageLines != null)
                {
                    foreach (BeverageLine lin in additionalBeverageLines)
                    {
                        if (lin.EmptyIndicator != null && lin.EmptyIndicator.HasBusAddress == true)
                        {
                            if (lin.EmptyIndicator.BusId.Equals(this.CanNode.BusId))
                            {
                                CanNodeNumbers.Add(lin.EmptyIndicator.Number);
                            }
                        }
                    }
                }
            }

            // Only valves of type CALL take part in blocking. Valves of other types share no ports
            // with the other device kinds here.
            if (!(smartCanAddress is Valve))
            {
                // Blockierte Geräte aus den vorhandenen Ventilen ermitteln
                List<SmartCanAddress> valves = this.GetDataLoader().GetDomainManager().GetDomainValves(smartCanAddress.ModuleNr, true).Where(x => x.Type == ValveTypeEnum.CALL && x.BusId.Equals(this.CanNode.BusId)).ToList<SmartCanAddress>();
                // Blockierte Geräte aus den neuen Ventilen ergänzen
                valves.AddRange(newValves.Where(x => x.Type == ValveTypeEnum.CALL && x.BusId.Equals(this.CanNode.BusId)).ToList<SmartCanAddress>());


                CanNodeNumbers.AddRange(BlockedCanNodeNumbers(valves));

                if (additionalBeverageLines != null)
                {
                    foreach (BeverageLine lin in additionalBeverageLines)
                    {
                        if (lin.Valve != null && lin.Valve.Type == ValveTypeEnum.CALL && lin.Valve.HasBusAddress == true)
                        {
                            if (lin.Valve.BusId.Equals(this.CanNode.BusId))
                            {
                                CanNodeNumbers.Add(lin.Valve.Number);
                            }
                        }
                    }
                }
            }

            // Scale door sensors are taken only from the domain data. Beverage lines carry no
            // scale door sensor, so there are no pending ones to add.
            if (!(smartCanAddress is ScaleDoorSensor))
            {
                CanNodeNumbers.AddRange(BlockedCanNodeNumbers(this.GetDataLoader().GetDomainManager().GetDomainScaleDoorSensors(smartCanAddress.ModuleNr, true).Where(x => x.BusId.Equals(this.CanNode.BusId)).ToList<SmartCanAddress>()));
            }


            return CanNodeNumbers;
        }

        /// <summary>
        /// Liefert ture wenn die eingesetzte SmartCanAddress bereits belegt ist
        /// </summary>
        /// <param name="smartCanAddress"></param>
        /// <returns></returns>
        internal bool IsAddressBlocked(SmartCanAddress smartCanAddress)
        {
            // Blocks caused by other device types only. A duplicate of the same type on the same
            // number is not detected here.
            return GetBlockedCanNodeNumbersByOtherDevice(smartCanAddress).Contains(smartCanAddress.Number);
        }

        /// <summary>
        /// Liefert die aktuell blockierten Nummern eines CanGer‰ts anhand der Liste existingItems.
        /// </summary>
        /// <param name="existingItems"></param>
        /// <returns></returns>
        private List<Int32> BlockedCanNodeNumbers(List<SmartCanAddress> existingItems)
        {
            List<Int32> blockedNumbers = new List<int>();
            // With fewer than two borders there is no block, so nothing can be blocked.
            if (this.Blocks.Length <= 1)
            {
                return new List<int>();
            }

            if (existingItems.Count == 0)
            {
                return new List<int>();
            }

            // Blocks holds ascending block borders; each adjacent pair (Blocks[i], Blocks[i+1]] is
            // one block. For example, with Blocks = {0,4,8}, a device on number 6 falls into
            // (4,8], so numbers 5 to 8 are all returned as blocked.
            for (int i = 0; i < this.Blocks.Length - 1; i++)
            {
                int lowerBlockBoarder = this.Blocks[i];
                int upperBlockBoarder = this.Blocks[i + 1];

                foreach (SmartCanAddress item in existingItems)
                {
                    // A circuit board is looked up for every item in every block. A null result
                    // from the lookup would make the next line throw.
                    CircuitBoard cb = this.GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(item.CanNode, true);
                    if (item is FlowCounter && cb.CircuitBoardEnum == CircuitBoardEnum.MULTI_KOMBI_0202)
                    {
                        // This break only leaves the inner loop over items, so the remaining items
                        // of the current block are skipped and the outer loop goes on with the
                        // next block, where the same check fires again on the same item.
                        break;
                    }
                    if (item.Number > lowerBlockBoarder && item.Number <= upperBlockBoarder)
                    {
                        for (int j = lowerBlockBoarder + 1; j <= upperBlockBoarder; j++)
                        {
                            blockedNumbers.Add(j);
                        }
                        // One hit is enough to block the whole block, so the remaining items need
                        // not be checked for this block. A block hit by several items is still
                        // added only once.
                        break;
                    }
                }

            }

            return blockedNumbers;
        }


        /// <summary>
        /// Liefert true wenn die Ventilnummer im Bereich der angegebenen ValvesQuantity liegt
        /// </summary>
        /// <param name="valveNumber"></param>
        /// <returns></returns>
        public Boolean ValveNumberValid(Int32 valveNumber)
        {
            if (valveNumber <= 0)
            {
                return false;
            }

            if (valveNumber > this.ValvesQuantity)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Combines the same kind of fields that Equals compares, with arrays hashed by their
        /// contents, so that boards that are equal in content get equal hashes. Multiplying by
        /// -1521134295 can overflow; this wraps around unless the build checks for overflow.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 1878209142;
            hashCode = hashCode * -1521134295 + CircuitBoardEnum.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<String>.Default.GetHashCode(ProductCodePrefix);
            hashCode = hashCode * -1521134295 + GetSequenceHashCode(AddressSpace);
            hashCode = hashCode * -1521134295 + HasLock.GetHashCode();
            hashCode = hashCode * -1521134295 + FlowCounterQuantity.GetHashCode();
            hashCode = hashCode * -1521134295 + ValvesQuantity.GetHashCode();
            hashCode = hashCode * -1521134295 + RetrievalSignalQuantity.GetHashCode();
            hashCode = hashCode * -1521134295 + EmptyIndicatorsQuantity.GetHashCode();
            hashCode = hashCode * -1521134295 + ReportInputsQuantity.GetHashCode();
            hashCode = hashCode * -1521134295 + TempSensorsQuantity.GetHashCode();
            hashCode = hashCode * -1521134295 + SensorsQuantity.GetHashCode();
            hashCode = hashCode * -1521134295 + KeyQuantity.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.CanNode);
            hashCode = hashCode * -1521134295 + GetSequenceHashCode(Blocks);

            return hashCode;
        }

        /// <summary>
        /// Hashwert ¸ber den Inhalt eines Arrays, passend zum inhaltlichen Vergleich in Equals.
        /// </summary>
        private static int GetSequenceHashCode(int[] values)
        {
            if (values == null)
            {
                return 0;
            }

            int hashCode = 17;
            foreach (int value in values)
            {
                // unchecked lets the sum wrap around on overflow instead of throwing, even in a
                // checked build. An empty array hashes to 17, and a null array hashes to 0.
                hashCode = unchecked(hashCode * 31 + value);
            }
            return hashCode;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CircuitBoard);
        }

        public bool Equals(CircuitBoard other)
        {
            Boolean isEqual;

            // Equality checks the configuration values, sequence contents of AddressSpace and
            // Blocks, and the node key. ScalesQuantity and ScaleDoorSensorsQuantity are not
            // compared. A null AddressSpace, Blocks or CanNode on either side throws here.
            isEqual = other != null &&
                   this.CircuitBoardEnum == other.CircuitBoardEnum &&
                   this.CircuitBoardTypeEnum == other.CircuitBoardTypeEnum &&
                   ProductCodePrefix == other.ProductCodePrefix &&
                   AddressSpace.SequenceEqual(other.AddressSpace) &&
                   HasLock == other.HasLock &&
                   FlowCounterQuantity == other.FlowCounterQuantity &&
                   ValvesQuantity == other.ValvesQuantity &&
                   RetrievalSignalQuantity == other.RetrievalSignalQuantity &&
                   EmptyIndicatorsQuantity == other.EmptyIndicatorsQuantity &&
                   ReportInputsQuantity == other.ReportInputsQuantity &&
                   TempSensorsQuantity == other.TempSensorsQuantity &&
                   SensorsQuantity == other.SensorsQuantity &&
                   KeyQuantity == other.KeyQuantity &&
                   Blocks.SequenceEqual(other.Blocks) &&
                   this.CanNode.DBKey.Equals(other.CanNode.DBKey);

            if (isEqual == true)
            {
                // Weil auch die DBKeys pr¸ft, d¸rfen die Clones nat¸rlich keine Rekursivfehler verursachen!
                isEqual = CanNode.Equals(other.CanNode);
            }

            // The display is compared only when this board has one. A board without a display can
            // therefore be equal to one that has a display, so the check is not symmetric.
            if (isEqual == true && this.CanDisplay != null)
            {
                isEqual = CanDisplay.Equals(other.CanDisplay);
            }

            // The attached device lists are compared by their DBKeys only, not by their contents.
            if (isEqual == true)
            {
                List<DBKey> dbKeysThis = new List<DBKey>();
                foreach (ScaleDoorSensor scaleDoorSensors in this.ScaleDoorSensors)
                {
                    dbKeysThis.Add(scaleDoorSensors.DBKey);
                }
                List<DBKey> dbKeysOther = new List<DBKey>();
                foreach (ScaleDoorSensor scaleDoorSensors in other.ScaleDoorSensors)
                {
                    dbKeysOther.Add(scaleDoorSensors.DBKey);
                }
                isEqual = Util.EqualListDBKey(dbKeysThis, dbKeysOther);
            }

            if (isEqual == true)
            {
                List<DBKey> dbKeysThis = new List<DBKey>();
                foreach (Scale scale in this.Scales)
                {
                    dbKeysThis.Add(scale.DBKey);
                }
                List<DBKey> dbKeysOther = new List<DBKey>();
                foreach (Scale scale in other.Scales)
                {
                    dbKeysOther.Add(scale.DBKey);
                }
                isEqual = Util.EqualListDBKey(dbKeysThis, dbKeysOther);
            }


            if (isEqual == true)
            {
                List<DBKey> dbKeysThis = new List<DBKey>();
                foreach (CanFailureInputs canFailureInputs in this.CanFailureInputs)
                {
                    dbKeysThis.Add(canFailureInputs.DBKey);
                }
                List<DBKey> dbKeysOther = new List<DBKey>();
                foreach (CanFailureInputs canFailureInputs in other.CanFailureInputs)
                {
                    dbKeysOther.Add(canFailureInputs.DBKey);
                }
                isEqual = Util.EqualListDBKey(dbKeysThis, dbKeysOther);
            }

            if (isEqual == true)
            {
                List<DBKey> dbKeysThis = new List<DBKey>();
                foreach (CanTempSensor canTempSensor in CanTempSensors)
                {
                    dbKeysThis.Add(canTempSensor.DBKey);
                }
                List<DBKey> dbKeysOther = new List<DBKey>();
                foreach (CanTempSensor canTempSensor in other.CanTempSensors)
                {
                    dbKeysOther.Add(canTempSensor.DBKey);
                }
                isEqual = Util.EqualListDBKey(dbKeysThis, dbKeysOther);
            }

            if (isEqual == true)
            {
                List<DBKey> dbKeysThis = new List<DBKey>();
                foreach (CanSensor canSensor in this.CanSensors)
                {
                    dbKeysThis.Add(canSensor.DBKey);
                }
                List<DBKey> dbKeysOther = new List<DBKey>();
                foreach (CanSensor canSensor in other.CanSensors)
                {
                    dbKeysOther.Add(canSensor.DBKey);
                }
                isEqual = Util.EqualListDBKey(dbKeysThis, dbKeysOther);
            }

            return isEqual;
        }
    }
}
