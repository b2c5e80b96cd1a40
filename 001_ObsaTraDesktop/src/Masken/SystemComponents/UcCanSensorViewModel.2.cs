/*
 * Holds the editable state of one CAN sensor for a bound view and keeps paired forms of the same
 * value in step. MainType and SubType are ints paired with the enums SensorMainType and
 * SensorSubType, Share and Temperature are paired with the texts EdtShare and EdtTemperature, and
 * each Drp selection copies its id into a property. The state loads either from an
 * EditSuiteMessage carrying a CanNodeTempSensorDto or from a DtoCanNodeTempSensor4. Board and
 * sensor-type lists are filled from a DataGateway, taken from a message or passed directly. The
 * list builders read CircuitBoardId, so a GetData call has to come first.
 */
using ObsaTra.Desktop.Core.Events;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Controls;
using ObsaTra.Desktop.Masken;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcCanSensorViewModel : ViewModelBase
    {
        // ==========================================
        // LABELS & CAPTIONS
        // ==========================================
        public string LblCircuitBoard => "Board";
        /// <summary>
        /// These two captions are looked up through GetLabel on each read, while the other captions
        /// are literal text.
        /// </summary>
        public string LblSensorMainType => GetLabel("lblSensorMainType");
        public string LblSensorType => GetLabel("lblSensorType");
        public string LblShare => "Anteil [%]";
        public string LblTemperature => "Temp. [°C]";
        public string LblDisplayIds => "DisplayIDs";

        private string? _lblModulNumbers;
        /// <summary>
        /// Stays null until set; while it is null, GetLabel supplies the text.
        /// </summary>
        public string LblModulNumbers
        {
            get => _lblModulNumbers ?? GetLabel("lblModulNumbers");
            set { if (_lblModulNumbers == value) return; _lblModulNumbers = value; OnPropertyChanged(nameof(LblModulNumbers)); }
        }

        public bool ItPico => false;
        /// <summary>
        /// A plain auto-property with no change notification, unlike the other properties here.
        /// </summary>
        public bool Editable { get; set; } = false;

        // ==========================================
        // CORE PROPERTIES
        // ==========================================
        private CanNodeTempSensorDto? _nodeTempSensor;
        /// <summary>
        /// Set by the GetData overload that takes a DtoCanNodeTempSensor4, while the message
        /// overload fills _nodeTempSensor.
        /// </summary>
        private CanNodeShunt2TempSensorDto? _nodeShunt2TempSensor;

        private int _id;
        public int ID { get => _id; set { if (_id == value) return; _id = value; OnPropertyChanged(nameof(ID)); } }

        private int _canNodeId;
        public int CanNodeID { get => _canNodeId; set { if (_canNodeId == value) return; _canNodeId = value; OnPropertyChanged(nameof(CanNodeID)); } }

        private string? _text;
        public string? Text { get => _text; set { if (_text == value) return; _text = value; OnPropertyChanged(nameof(Text)); } }

        private bool _enabled;
        public bool Enabled { get => _enabled; set { if (_enabled == value) return; _enabled = value; OnPropertyChanged(nameof(Enabled)); } }

        private int _mainType;
        /// <summary>
        /// Scans every SensorTypes member for one whose int value equals the input, falling back to
        /// OneWire when none does. The raw int is stored first, then SensorMainType's setter
        /// overwrites _mainType with the enum's int. So an unknown 99 ends as OneWire's value,
        /// unless SensorMainType was already OneWire: in that case its setter returns early and 99
        /// stays.
        /// </summary>
        public int MainType
        {
            get => _mainType;
            set
            {
                if (_mainType == value) return;
                SensorTypes sensorType = SensorTypes.OneWire;
                foreach (var item in Enum.GetValues(typeof(SensorTypes))) { if ((int)item == value) sensorType = (SensorTypes)item; }
                _mainType = value; SensorMainType = sensorType; OnPropertyChanged(nameof(MainType));
            }
        }

        private SensorTypes _sensorMainType;
        public SensorTypes SensorMainType
        {
            get => _sensorMainType;
            set
            {
                if (_sensorMainType == value) return;
                // Writes _mainType directly instead of through MainType so the two setters do not
                // call each other. It runs DisplayObjects for the new type before notifying, and
                // MainType itself gets no change event from here.
                _sensorMainType = value; _mainType = (int)value; DisplayObjects(value); OnPropertyChanged(nameof(SensorMainType));
            }
        }

        private int _subType;
        /// <summary>
        /// Same mapping as MainType, but against SensorSubTypes, falling back to DS18B20 for a
        /// value that is not a member.
        /// </summary>
        public int SubType
        {
            get => _subType;
            set
            {
                if (_subType == value) return;
                SensorSubTypes sensorSubType = SensorSubTypes.DS18B20;
                foreach (var item in Enum.GetValues(typeof(SensorSubTypes))) { if ((int)item == value) sensorSubType = (SensorSubTypes)item; }
                _subType = value; SensorSubType = sensorSubType; OnPropertyChanged(nameof(SubType));
            }
        }

        private SensorSubTypes _sensorSubType;
        /// <summary>
        /// Keeps _subType equal to the enum's int; unlike SensorMainType, it triggers no
        /// DisplayObjects call.
        /// </summary>
        public SensorSubTypes SensorSubType { get => _sensorSubType; set { if (_sensorSubType == value) return; _sensorSubType = value; _subType = (int)value; OnPropertyChanged(nameof(SensorSubType)); } }

        private int _circuitBoardId;
        public int CircuitBoardId { get => _circuitBoardId; set { if (_circuitBoardId == value) return; _circuitBoardId = value; OnPropertyChanged(nameof(CircuitBoardId)); } }

        private int _sensorTypeId;
        public int SensorTypeId { get => _sensorTypeId; set { if (_sensorTypeId == value) return; _sensorTypeId = value; OnPropertyChanged(nameof(SensorTypeId)); } }

        private int _number;
        public int Number { get => _number; set { if (_number == value) return; _number = value; OnPropertyChanged(nameof(Number)); } }

        private int _share;
        /// <summary>
        /// Also notifies EdtShare, whose text is derived from Share.
        /// </summary>
        public int Share { get => _share; set { if (_share == value) return; _share = value; OnPropertyChanged(nameof(Share)); OnPropertyChanged(nameof(EdtShare)); } }

        private decimal _temperature;
        /// <summary>
        /// Also notifies EdtTemperature, so the "°C" text follows the number.
        /// </summary>
        public decimal Temperature { get => _temperature; set { if (_temperature == value) return; _temperature = value; OnPropertyChanged(nameof(Temperature)); OnPropertyChanged(nameof(EdtTemperature)); } }

        private bool _canNodeEnabled;
        /// <summary>
        /// Also raises a change for ChkEnabled.
        /// </summary>
        public bool CanNodeEnabled { get => _canNodeEnabled; set { if (_canNodeEnabled == value) return; _canNodeEnabled = value; OnPropertyChanged(nameof(CanNodeEnabled)); OnPropertyChanged(nameof(ChkEnabled)); } }

        private bool _drpShareEnabled;
        /// <summary>
        /// Also raises a change for EdtShare.
        /// </summary>
        public bool DrpShareEnabled { get => _drpShareEnabled; set { if (_drpShareEnabled == value) return; _drpShareEnabled = value; OnPropertyChanged(nameof(DrpShareEnabled)); OnPropertyChanged(nameof(EdtShare)); } }

        private string? _displayIDs;
        /// <summary>
        /// Raising DisplayIds tells the view to read the list again; this setter does not rebuild
        /// the entries themselves.
        /// </summary>
        public string? DisplayIDs { get => _displayIDs; set { if (_displayIDs == value) return; _displayIDs = value; OnPropertyChanged(nameof(DisplayIDs)); OnPropertyChanged(nameof(DisplayIds)); } }

        // ==========================================
        // VISIBILITY & ENABLE STATES
        // ==========================================
        private bool _tlpGlobalVisible = true;
        public bool TlpGlobalVisible { get => _tlpGlobalVisible; set { if (_tlpGlobalVisible == value) return; _tlpGlobalVisible = value; OnPropertyChanged(nameof(TlpGlobalVisible)); } }

        private bool _pnlModulNumbersVisible = false;
        public bool PnlModulNumbersVisible { get => _pnlModulNumbersVisible; set { if (_pnlModulNumbersVisible == value) return; _pnlModulNumbersVisible = value; OnPropertyChanged(nameof(PnlModulNumbersVisible)); } }

        private bool _mainSubTypeEnabled = false;
        public bool MainSubTypeEnabled { get => _mainSubTypeEnabled; set { if (_mainSubTypeEnabled == value) return; _mainSubTypeEnabled = value; OnPropertyChanged(nameof(MainSubTypeEnabled)); } }

        private bool _shareVisible = false;
        public bool ShareVisible { get => _shareVisible; set { if (_shareVisible == value) return; _shareVisible = value; OnPropertyChanged(nameof(ShareVisible)); } }

        private bool _drpShareVisible = false;
        public bool DrpShareVisible { get => _drpShareVisible; set { if (_drpShareVisible == value) return; _drpShareVisible = value; OnPropertyChanged(nameof(DrpShareVisible)); } }
        // ==========================================

        // ==========================================
        // UI STATE & BOUND PROPERTIES
        // ==========================================
        private ObservableCollection<SelectorItem> _sensorMainTypeItems = new ObservableCollection<SelectorItem>();
        public ObservableCollection<SelectorItem> SensorMainTypeItems
        {
            get => _sensorMainTypeItems;
            private set { _sensorMainTypeItems = value; OnPropertyChanged(nameof(SensorMainTypeItems)); }
        }

        private SelectorItem? _drpSensorMainType;
        /// <summary>
        /// Enum.Parse accepts the item ID as a member name or as a number, and throws
        /// ArgumentException for anything else. Setting SensorMainType in turn updates _mainType
        /// and calls DisplayObjects, while a null item only clears the selection.
        /// </summary>
        public SelectorItem? DrpSensorMainType
        {
            get => _drpSensorMainType;
            set
            {
                if (_drpSensorMainType == value) return;
                _drpSensorMainType = value;
                if (value != null) SensorMainType = Enum.Parse<SensorTypes>(value.ID);
                OnPropertyChanged(nameof(DrpSensorMainType));
            }
        }

        private ObservableCollection<SelectorItem> _sensorSubTypeItems = new ObservableCollection<SelectorItem>();
        public ObservableCollection<SelectorItem> SensorSubTypeItems
        {
            get => _sensorSubTypeItems;
            private set { _sensorSubTypeItems = value; OnPropertyChanged(nameof(SensorSubTypeItems)); }
        }

        private SelectorItem? _drpSensorSubType;
        /// <summary>
        /// Works like DrpSensorMainType but for SensorSubTypes, and also keeps _subType in step.
        /// </summary>
        public SelectorItem? DrpSensorSubType
        {
            get => _drpSensorSubType;
            set
            {
                if (_drpSensorSubType == value) return;
                _drpSensorSubType = value;
                if (value != null) SensorSubType = Enum.Parse<SensorSubTypes>(value.ID);
                OnPropertyChanged(nameof(DrpSensorSubType));
            }
        }

        private ObservableCollection<SelectorItem> _sensorTypeItems = new ObservableCollection<SelectorItem>();
        public ObservableCollection<SelectorItem> SensorTypeItems
        {
            get => _sensorTypeItems;
            private set { _sensorTypeItems = value; OnPropertyChanged(nameof(SensorTypeItems)); }
        }

        private SelectorItem? _drpSensorType;
        public SelectorItem? DrpSensorType
        {
            get => _drpSensorType;
            set
            {
                if (_drpSensorType == value) return;
                _drpSensorType = value;
                // An ID that is not a number sets SensorTypeId to 1.
                if (value != null) SensorTypeId = int.TryParse(value.ID, out int id) ? id : 1;
                OnPropertyChanged(nameof(DrpSensorType));
            }
        }

        private ObservableCollection<CircuitBoard> _circuitBoards = new ObservableCollection<CircuitBoard>();
        public ObservableCollection<CircuitBoard> CircuitBoards
        {
            get => _circuitBoards;
            private set { _circuitBoards = value; OnPropertyChanged(nameof(CircuitBoards)); }
        }

        private CircuitBoard? _drpCircuitBoard;
        /// <summary>
        /// A non-null board copies its ID into CircuitBoardId; null leaves CircuitBoardId
        /// unchanged.
        /// </summary>
        public CircuitBoard? DrpCircuitBoard
        {
            get => _drpCircuitBoard;
            set
            {
                if (_drpCircuitBoard == value) return;
                _drpCircuitBoard = value;
                if (value != null) CircuitBoardId = value.ID;
                OnPropertyChanged(nameof(DrpCircuitBoard));
            }
        }

        /// <summary>
        /// The getter prints Share. The setter compares through Convert.ToSingle but stores through
        /// Convert.ToInt32, so "50" stores 50, null converts to 0, and non-numeric text throws
        /// FormatException from Convert. It writes _share directly, calls RefreshTextBoxes and
        /// raises both properties itself.
        /// </summary>
        public string EdtShare
        {
            get => Share.ToString();
            set
            {
                if (_share == Convert.ToSingle(value)) return;
                _share = Convert.ToInt32(value); RefreshTextBoxes();
                OnPropertyChanged(nameof(Share)); OnPropertyChanged(nameof(EdtShare));
            }
        }

        /// <summary>
        /// The getter appends " °C", and the setter strips "°C" and trims, so "21 °C" and "21" both
        /// give 21. Convert.ToDecimal parses with the current culture: null text gives 0, and text
        /// that is not a number throws FormatException.
        /// </summary>
        public string EdtTemperature
        {
            get => Temperature.ToString() + " °C";
            set
            {
                string? text = value?.Replace("°C", string.Empty).Trim();
                if (_temperature == Convert.ToDecimal(text)) return;
                _temperature = Convert.ToDecimal(text); RefreshTextBoxes();
                OnPropertyChanged(nameof(Temperature)); OnPropertyChanged(nameof(EdtTemperature));
            }
        }

        private ObservableCollection<DisplayEintrag> _displayIds = new ObservableCollection<DisplayEintrag>();
        /// <summary>
        /// Unlike the other list properties, this setter is public, so the whole collection can be
        /// replaced from outside.
        /// </summary>
        public ObservableCollection<DisplayEintrag> DisplayIds
        {
            get => _displayIds;
            set { _displayIds = value; OnPropertyChanged(nameof(DisplayIds)); }
        }
        // ==========================================

        // ==========================================
        // INIT & DATA MAPPING
        // ==========================================
        private void GetData(EditSuiteMessage message)
        {
            // Expects a CanNodeTempSensorDto payload; the cast throws InvalidCastException for any
            // other type.
            _nodeTempSensor = (CanNodeTempSensorDto)message.Data!;
            ID = _nodeTempSensor.Id;
            CanNodeID = _nodeTempSensor.CanNodeID;
            Text = _nodeTempSensor.Text;
            Enabled = _nodeTempSensor.Enabled;
            // MainType runs before SubType; when the main type changes, setting it calls
            // DisplayObjects through SensorMainType.
            MainType = _nodeTempSensor.MainType;
            SubType = _nodeTempSensor.SubType;
            CircuitBoardId = _nodeTempSensor.CircuitBoardID;
            Number = _nodeTempSensor.Number;
            // Share, Temperature, CanNodeEnabled and DrpShareEnabled are not taken from the
            // record; they start at 100, -200, true and false.
            Share = 100;
            Temperature = -200;
            CanNodeEnabled = true;
            DrpShareEnabled = false;
            DisplayIDs = _nodeTempSensor.DisplayIDs;
        }

        private void GetAssignableItems(EditSuiteMessage message)
        {
            // The payload must be a DataGateway. Each board is added to the list and, if its ID
            // equals CircuitBoardId, selected during the loop, so duplicate IDs leave the last one
            // selected.
            var allAssignables = (DataGateway)message.Data!;
            ObservableCollection<CircuitBoard> circuitBoards = new ObservableCollection<CircuitBoard>();
            foreach (var item in allAssignables.CircuitBoards.Values)
            {
                circuitBoards.Add(item);
                if (item.ID == CircuitBoardId) DrpCircuitBoard = item;
            }
            CircuitBoards = circuitBoards;
            // Without a match, the first board is chosen and its ID overwrites CircuitBoardId;
            // with no boards, the selection stays null.
            if (DrpCircuitBoard == null && circuitBoards.Count > 0) DrpCircuitBoard = circuitBoards[0];
            // Shows the form and enables the type selectors after the board list is in place.
            TlpGlobalVisible = true;
            MainSubTypeEnabled = true;
        }

        /// <summary>
        /// Loads from a DtoCanNodeTempSensor4, which is stored as the CanNodeShunt2TempSensorDto.
        /// Unlike the message overload, it takes Share and Temperature from the record and leaves
        /// DisplayIDs, CanNodeEnabled and DrpShareEnabled as they were.
        /// </summary>
        private void GetData(DtoCanNodeTempSensor4 dto)
        {
            _nodeShunt2TempSensor = dto;
            ID = dto.ID;
            CanNodeID = dto.CanNodeID;
            Text = dto.Text;
            Enabled = dto.Enabled;
            MainType = dto.MainType;
            SubType = dto.SubType;
            CircuitBoardId = dto.CircuitBoardID;
            Number = dto.Number;
            Share = dto.Share;
            Temperature = dto.Temperature;
            // Raised so a bound board selector reads DrpCircuitBoard again; the selection itself
            // is not changed here.
            OnPropertyChanged(nameof(DrpCircuitBoard));
        }

        /// <summary>
        /// Refreshes the board list first. It then builds the sensor-type list from
        /// dataGateway.Clone with every item enabled and selects the item whose numeric ID equals
        /// CircuitBoardId. If nothing is selected afterwards, the list is built again with every
        /// item disabled.
        /// </summary>
        private void GetAssignableItems(DataGateway dataGateway)
        {
            UpdateDrpCircuitBoard(dataGateway);
            foreach (var item in ((DataGateway)dataGateway.Clone!).SensorTypes.Values) item.Enabled = true;
            SensorTypeItems = DataConverter.ToObservableCollection(((DataGateway)dataGateway.Clone!).SensorTypes);
            // A non-numeric ID never matches. With several matches the last one stays selected,
            // and the DrpSensorType setter copies its ID into SensorTypeId.
            foreach (var item in SensorTypeItems) { if (int.TryParse(item.ID, out int id) && id == CircuitBoardId) DrpSensorType = item; }
            if (DrpSensorType == null)
            {
                foreach (var item in ((DataGateway)dataGateway.Clone!).SensorTypes.Values) item.Enabled = false;
                SensorTypeItems = DataConverter.ToObservableCollection(((DataGateway)dataGateway.Clone!).SensorTypes);
            }
        }

        /// <summary>
        /// Builds CircuitBoards from the Clone with every board enabled and selects the one whose
        /// ID equals CircuitBoardId. If no board is selected afterwards, the list is rebuilt with
        /// every board disabled and CircuitBoardId keeps its value. Unlike the message overload,
        /// there is no fallback to the first board.
        /// </summary>
        private void UpdateDrpCircuitBoard(DataGateway dataGateway)
        {
            foreach (var item in ((DataGateway)dataGateway.Clone!).CircuitBoards.Values) item.Enabled = true;
            CircuitBoards = DataConverter.ToObservableCollection(((DataGateway)dataGateway.Clone!).CircuitBoards);
            foreach (var item in CircuitBoards) { if (item.ID == CircuitBoardId) DrpCircuitBoard = item; }
            if (DrpCircuitBoard == null)
            {
                foreach (var item in ((DataGateway)dataGateway.Clone!).CircuitBoards.Values) item.Enabled = false;
                CircuitBoards = DataConverter.ToObservableCollection(((DataGateway)dataGateway.Clone!).CircuitBoards);
            }
        }
    }
}
