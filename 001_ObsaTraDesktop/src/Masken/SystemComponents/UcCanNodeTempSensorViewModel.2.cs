/*
 * Holds the editable state of one CAN node temperature sensor for a bound view. GetData copies a
 * CanNodeTempSensorDto from an EditSuiteMessage into notifying properties. GetAssignableItems then
 * fills the board list, selects the board matching CircuitBoardId and rebuilds the number list for
 * that board. The text inputs prefixed Edt and Nm clean what the user types and push the result
 * into the typed properties, so the view binds to strings while the typed values stay in range.
 * RefreshDisplayIDs turns the DisplayIDs string into ten check entries, and GetAssignableItems
 * reads CircuitBoardId and Number, so GetData has to run before it.
 */
using ObsaTra.Desktop.Core;
using ObsaTra.Desktop.Core.Events;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcCanNodeTempSensorViewModel : ViewModelBase
    {
        // ==========================================
        // LABELS
        // ==========================================
        public string LblCircuitBoard => "Board";

        /// <summary>
        /// Stays null until it is set. While it is null the getter calls GetLabel on every read;
        /// once it is set, the stored text is returned instead.
        /// </summary>
        private string? _lblModulNumbers;
        public string LblModulNumbers
        {
            get => _lblModulNumbers ?? GetLabel("lblModulNumbers");
            set { if (_lblModulNumbers == value) return; _lblModulNumbers = value; OnPropertyChanged(nameof(LblModulNumbers)); }
        }
        public string LblNumber => "Nummer";
        public string LblText => "Name";

        /// <summary>
        /// Read through GetLabel on every access, unlike the literal labels next to it.
        /// </summary>
        public string LblRepeatIntervalSeconds => GetLabel("lblRepeatIntervalSeconds");
        public string LblSeconds => "s";

        public string LblOffsetDegrees => GetLabel("lblOffsetDegrees");
        public string LblDegrees => "°C";

        public string LblLimitWarnDegrees => GetLabel("lblLimitWarnDegrees");
        public string LblLimitErrorDegrees => GetLabel("lblLimitErrorDegrees");

        public string LblDisplayIds => "DisplayIDs";

        // ==========================================
        // CORE PROPERTIES (Backing Model)
        // ==========================================
        private CanNodeTempSensorDto? _nodeSensor;

        /// <summary>
        /// Each setter below returns early when the value is unchanged, so PropertyChanged fires
        /// only on a real change, and setting the same value twice raises a single event.
        /// </summary>
        private int _id;
        public int ID { get => _id; set { if (_id == value) return; _id = value; OnPropertyChanged(nameof(ID)); } }

        private int _canNodeID;
        public int CanNodeID { get => _canNodeID; set { if (_canNodeID == value) return; _canNodeID = value; OnPropertyChanged(nameof(CanNodeID)); } }

        private string? _text;
        public string? Text { get => _text; set { if (_text == value) return; _text = value; OnPropertyChanged(nameof(Text)); } }

        private bool _enabled;
        /// <summary>
        /// After notifying, the setter also calls UpdateInputFields, so every change of Enabled
        /// runs that refresh, including the change made by GetData.
        /// </summary>
        public bool Enabled { get => _enabled; set { if (_enabled == value) return; _enabled = value; OnPropertyChanged(nameof(Enabled)); UpdateInputFields(); } }

        private int _repeatIntervalSeconds;
        public int RepeatIntervalSeconds { get => _repeatIntervalSeconds; set { if (_repeatIntervalSeconds == value) return; _repeatIntervalSeconds = value; OnPropertyChanged(nameof(RepeatIntervalSeconds)); } }

        private int _offsetDegrees;
        public int OffsetDegrees { get => _offsetDegrees; set { if (_offsetDegrees == value) return; _offsetDegrees = value; OnPropertyChanged(nameof(OffsetDegrees)); } }

        private int _limitWarnDegrees;
        public int LimitWarnDegrees { get => _limitWarnDegrees; set { if (_limitWarnDegrees == value) return; _limitWarnDegrees = value; OnPropertyChanged(nameof(LimitWarnDegrees)); } }

        private int _limitErrorDegrees;
        public int LimitErrorDegrees { get => _limitErrorDegrees; set { if (_limitErrorDegrees == value) return; _limitErrorDegrees = value; OnPropertyChanged(nameof(LimitErrorDegrees)); } }

        private int _circuitBoardId;
        public int CircuitBoardId { get => _circuitBoardId; set { if (_circuitBoardId == value) return; _circuitBoardId = value; OnPropertyChanged(nameof(CircuitBoardId)); } }

        private int _number;
        public int Number { get => _number; set { if (_number == value) return; _number = value; OnPropertyChanged(nameof(Number)); } }

        private int _moduleNumber;
        public int ModuleNumber { get => _moduleNumber; set { if (_moduleNumber == value) return; _moduleNumber = value; OnPropertyChanged(nameof(ModuleNumber)); } }

        private string? _displayIDs;
        /// <summary>
        /// Raw display ID string from the record; RefreshDisplayIDs reads it as runs of three
        /// digits.
        /// </summary>
        public string? DisplayIDs
        {
            get => _displayIDs;
            set
            {
                if (_displayIDs == value) return;
                _displayIDs = value;
                OnPropertyChanged(nameof(DisplayIDs));
                OnPropertyChanged(nameof(DisplayIds)); // Propagation an Liste
            }
        }
        // ==========================================

        // VISIBILITY & ENABLE STATES
        // ==========================================
        private bool _tlpGlobalVisible = true;
        public bool TlpGlobalVisible { get => _tlpGlobalVisible; set { if (_tlpGlobalVisible == value) return; _tlpGlobalVisible = value; OnPropertyChanged(nameof(TlpGlobalVisible)); } }

        private bool _pnlModulNumbersVisible = false;
        public bool PnlModulNumbersVisible { get => _pnlModulNumbersVisible; set { if (_pnlModulNumbersVisible == value) return; _pnlModulNumbersVisible = value; OnPropertyChanged(nameof(PnlModulNumbersVisible)); } }

        // ==========================================
        // UI STATE BOUND PROPERTIES
        // ==========================================
        private ObservableCollection<CircuitBoard> _circuitBoards = new ObservableCollection<CircuitBoard>();
        public ObservableCollection<CircuitBoard> CircuitBoards
        {
            get => _circuitBoards;
            private set { _circuitBoards = value; OnPropertyChanged(nameof(CircuitBoards)); }
        }

        private CircuitBoard? _drpCircuitBoard;
        /// <summary>
        /// Selected board. A non-null choice copies its ID into CircuitBoardId, while null clears
        /// the selection and leaves CircuitBoardId as it was.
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

        private ObservableCollection<SelectorItem> _numberItems = new ObservableCollection<SelectorItem>();
        public ObservableCollection<SelectorItem> NumberItems
        {
            get => _numberItems;
            private set { _numberItems = value; OnPropertyChanged(nameof(NumberItems)); }
        }

        private SelectorItem? _drpNumber;
        /// <summary>
        /// Items carry their number as text in ID. An ID that does not parse as an int leaves
        /// Number unchanged, and so does a null item.
        /// </summary>
        public SelectorItem? DrpNumber
        {
            get => _drpNumber;
            set
            {
                if (_drpNumber == value) return;
                _drpNumber = value;
                if (value != null && int.TryParse(value.ID, out int n)) Number = n;
                OnPropertyChanged(nameof(DrpNumber));
            }
        }

        private string? _edtText;
        /// <summary>
        /// Equality is checked against the raw input before it is shortened. Text longer than
        /// EdtTextMaxLength is cut to its first 128 characters, and that shortened value goes to
        /// both the field and Text; null passes through as null.
        /// </summary>
        public string? EdtText
        {
            get => _edtText;
            set
            {
                if (_edtText == value) return;
                string? _value = value;
                if (_value != null && _value.Length > EdtTextMaxLength) _value = _value.Substring(0, EdtTextMaxLength);
                _edtText = _value;
                Text = _value;
                OnPropertyChanged(nameof(EdtText));
            }
        }

        public int EdtTextMaxLength => 128;

        // Neu: Repeat Interval in Sekunden (string, label-übereinstimmende Benennung)
        private string? _nmRepeatIntervalSeconds;
        /// <summary>
        /// Text form of RepeatIntervalSeconds. Non-digits are dropped, only the first four digits
        /// are kept, and an empty result becomes null. The field keeps that text while the typed
        /// value is clamped to 1..3600. For example, "12a34 5" becomes "1234" and sets 1234; "9999"
        /// stays as text but sets 3600; null or "x" sets 1.
        /// </summary>
        public string? NmRepeatIntervalSeconds
        {
            get => _nmRepeatIntervalSeconds;
            set
            {
                if (_nmRepeatIntervalSeconds == value) return;
                string? sanitized = value;

                // Nur Ziffern zulassen
                if (sanitized != null)
                {
                    var digits = new string(sanitized.Where(char.IsDigit).ToArray());
                    if (digits.Length > 4)
                        digits = digits.Substring(0, 4);
                    sanitized = digits == string.Empty ? null : digits;
                }

                _nmRepeatIntervalSeconds = sanitized;

                int parsed = 0;
                // parsed stays 0 when the text is null or does not parse, and the clamp below then
                // raises it to 1.
                if (sanitized != null) int.TryParse(sanitized, out parsed);

                RepeatIntervalSeconds = Math.Clamp(parsed, 1, 3600);
                OnPropertyChanged(nameof(NmRepeatIntervalSeconds));
            }
        }

        private string? _nmOffsetDegrees;
        /// <summary>
        /// Uses the same cleaning as NmRepeatIntervalSeconds, but keeps at most two digits and
        /// clamps to 1..30. A minus sign is dropped with the other non-digits, so "-5" sets 5 and
        /// "45" sets 30. Input "0" sets 1 while the field still shows "0".
        /// </summary>
        public string? NmOffsetDegrees
        {
            get => _nmOffsetDegrees;
            set
            {
                if (_nmOffsetDegrees == value) return;
                string? sanitized = value;

                if (sanitized != null)
                {
                    var digits = new string(sanitized.Where(char.IsDigit).ToArray());
                    if (digits.Length > 2)
                        digits = digits.Substring(0, 2);
                    sanitized = digits == string.Empty ? null : digits;
                }

                _nmOffsetDegrees = sanitized;

                int parsed = 0;
                if (sanitized != null) int.TryParse(sanitized, out parsed);

                OffsetDegrees = Math.Clamp(parsed, 1, 30);
                OnPropertyChanged(nameof(NmOffsetDegrees));
            }
        }

        private string? _nmLimitWarnDegrees;
        /// <summary>
        /// Uses the same two-digit cleaning and 1..30 clamp as NmOffsetDegrees: "07" keeps its text
        /// and sets 7.
        /// </summary>
        public string? NmLimitWarnDegrees
        {
            get => _nmLimitWarnDegrees;
            set
            {
                if (_nmLimitWarnDegrees == value) return;
                string? sanitized = value;

                if (sanitized != null)
                {
                    var digits = new string(sanitized.Where(char.IsDigit).ToArray());
                    if (digits.Length > 2)
                        digits = digits.Substring(0, 2);
                    sanitized = digits == string.Empty ? null : digits;
                }

                _nmLimitWarnDegrees = sanitized;

                int parsed = 0;
                if (sanitized != null) int.TryParse(sanitized, out parsed);

                LimitWarnDegrees = Math.Clamp(parsed, 1, 30);
                OnPropertyChanged(nameof(NmLimitWarnDegrees));
            }
        }

        private string? _nmLimitErrorDegrees;
        /// <summary>
        /// Follows the same rules as the other degree inputs: "123" is cut to "12" and sets 12.
        /// </summary>
        public string? NmLimitErrorDegrees
        {
            get => _nmLimitErrorDegrees;
            set
            {
                if (_nmLimitErrorDegrees == value) return;
                string? sanitized = value;

                if (sanitized != null)
                {
                    var digits = new string(sanitized.Where(char.IsDigit).ToArray());
                    if (digits.Length > 2)
                        digits = digits.Substring(0, 2);
                    sanitized = digits == string.Empty ? null : digits;
                }

                _nmLimitErrorDegrees = sanitized;

                int parsed = 0;
                if (sanitized != null) int.TryParse(sanitized, out parsed);

                LimitErrorDegrees = Math.Clamp(parsed, 1, 30);
                OnPropertyChanged(nameof(NmLimitErrorDegrees));
            }
        }

        private ObservableCollection<DisplayEintrag> _displayIds = new ObservableCollection<DisplayEintrag>();
        /// <summary>
        /// Ten entries, 001 to 010, refilled by RefreshDisplayIDs. The view binds to this list
        /// rather than to the raw DisplayIDs string.
        /// </summary>
        public ObservableCollection<DisplayEintrag> DisplayIds
        {
            get => _displayIds;
            private set { _displayIds = value; OnPropertyChanged(nameof(DisplayIds)); }
        }

        // ==========================================
        // INIT & DATA PARSING
        // ==========================================
        private void GetData(EditSuiteMessage message)
        {
            // The message payload must be a CanNodeTempSensorDto; any other type makes this cast
            // throw InvalidCastException, and a null payload makes the next line throw.
            _nodeSensor = (CanNodeTempSensorDto)message.Data!;
            ID = _nodeSensor.Id;
            CanNodeID = _nodeSensor.CanNodeID;
            Text = _nodeSensor.Text;
            Enabled = _nodeSensor.Enabled;
            RepeatIntervalSeconds = _nodeSensor.RepeatIntervalSeconds;
            OffsetDegrees = _nodeSensor.OffsetDegrees;
            LimitWarnDegrees = _nodeSensor.LimitWarnDegrees;
            LimitErrorDegrees = _nodeSensor.LimitErrorDegrees;
            // The Nm backing fields are written directly rather than through their setters,
            // because the setters would clamp and rewrite the typed values. A stored OffsetDegrees
            // of 0 would become 1, and a RepeatIntervalSeconds of 5000 would become 3600.
            _nmRepeatIntervalSeconds = RepeatIntervalSeconds.ToString();
            _nmOffsetDegrees = OffsetDegrees.ToString();
            _nmLimitWarnDegrees = LimitWarnDegrees.ToString();
            _nmLimitErrorDegrees = LimitErrorDegrees.ToString();
            // The setter raises changes for DisplayIDs and DisplayIds but leaves the existing
            // entries as they are; RefreshDisplayIDs is what fills them.
            DisplayIDs = _nodeSensor.DisplayIDs;
            // CircuitBoardId and Number are loaded here because board selection and
            // RebuildNumberItems read them later.
            CircuitBoardId = _nodeSensor.CircuitBoardID;
            Number = _nodeSensor.Number;
            ModuleNumber = _nodeSensor.ModuleNumber;

            // The numeric values are set straight from the record, so the Nm text fields are
            // filled from them and notified by hand to re-read them.
            OnPropertyChanged(nameof(RepeatIntervalSeconds));
            OnPropertyChanged(nameof(NmRepeatIntervalSeconds));

            OnPropertyChanged(nameof(OffsetDegrees));
            OnPropertyChanged(nameof(NmOffsetDegrees));

            OnPropertyChanged(nameof(LimitWarnDegrees));
            OnPropertyChanged(nameof(NmLimitWarnDegrees));

            OnPropertyChanged(nameof(LimitErrorDegrees));
            OnPropertyChanged(nameof(NmLimitErrorDegrees));
        }

        private void GetAssignableItems(EditSuiteMessage message)
        {
            // The payload must be a DataGateway. Its CircuitBoards values are copied into a new
            // collection, which replaces CircuitBoards.
            var allAssignables = (DataGateway)message.Data!;
            ObservableCollection<CircuitBoard> boards = new ObservableCollection<CircuitBoard>(allAssignables.CircuitBoards.Values);
            CircuitBoards = boards;
            // Looks for the board whose ID equals the loaded CircuitBoardId. Each match goes
            // through the DrpCircuitBoard setter, so with duplicate IDs the last match stays
            // selected.
            foreach (var board in boards)
            {
                if (board.ID == CircuitBoardId) DrpCircuitBoard = board;
            }
            // If nothing matched and nothing was selected before, the first board is taken and its
            // setter overwrites CircuitBoardId. For example, a stored ID 7 with boards 2 and 3
            // becomes 2. With no boards the selection stays null, and RebuildNumberItems yields an
            // empty list.
            if (DrpCircuitBoard == null && boards.Count > 0) DrpCircuitBoard = boards[0];

            OnPropertyChanged(nameof(DrpCircuitBoard));

            RebuildNumberItems();
        }

        /// <summary>
        /// Offers the numbers 1 to MaxTempSensors of the selected board as text items, pulls Number
        /// into that range and selects the matching item. For example, MaxTempSensors 4 and Number
        /// 7 give items "1".."4", set Number to 4 and select "4". MaxTempSensors 0 gives no items,
        /// with Number set to 0 and then to 1.
        /// </summary>
        private void RebuildNumberItems()
        {
            ObservableCollection<SelectorItem> numbers = new();
            if (DrpCircuitBoard != null)
            {
                for (int i = 1; i <= DrpCircuitBoard.MaxTempSensors; i++)
                    numbers.Add(new SelectorItem($"{i}"));

                if (DrpCircuitBoard.MaxTempSensors < Number) Number = DrpCircuitBoard.MaxTempSensors;
                if (Number < 1) Number = 1;

                foreach (var item in numbers)
                {
                    if (int.TryParse(item.ID, out int n) && n == Number)
                    {
                        // The field is set directly so that the DrpNumber setter does not run and
                        // parse Number again; the change is raised once at the end instead.
                        _drpNumber = item;
                        break;
                    }
                }
            }
            // With no board selected, an empty list replaces the old one and Number is left
            // untouched.
            NumberItems = numbers;
            // Falls back to the first item only while _drpNumber holds no item.
            if (_drpNumber == null && numbers.Count > 0) _drpNumber = numbers[0];
            OnPropertyChanged(nameof(DrpNumber));
        }

        /// <summary>
        /// Rebuilds the ten check entries from DisplayIDs. All non-digits are removed, the
        /// remaining digits are cut into groups of three, and entry i is checked when its
        /// three-digit form is among them. For example, "001,004;010" gives "001004010" and the
        /// groups 001, 004 and 010, so entries 1, 4 and 10 are checked. Input "1,4" gives the
        /// single group "14", which matches nothing.
        /// </summary>
        private void RefreshDisplayIDs()
        {
            DisplayIds.Clear();
            // A null DisplayIDs yields a null char array, which new string turns into an empty
            // string, so every entry ends unchecked. A trailing group shorter than three digits
            // never matches.
            string[] displayIDs = new string(DisplayIDs?.Where(char.IsDigit).ToArray()).Chunk(3).Select(num => new string(num)).ToArray();
            for (int i = 1; i <= 10; i++)
            {
                bool haken = displayIDs.Contains(i.ToString("000"));
                DisplayIds.Add(new DisplayEintrag { Text = i.ToString("000"), Haken = haken });
            }
            OnPropertyChanged(nameof(DisplayIds));
        }
    }
}
