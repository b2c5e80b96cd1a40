using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Eine Instanz dieser Klasse enthält die Platinenparameter.
    /// </summary>
    [Serializable]
    public class CircuitBoardParam
    {
        #region Felder / Attribute...

        /// <summary>
        /// Lesezugriff Platinentyp.
        /// </summary>
        public CircuitBoardTypeEnum CircuitBoardTypeEnum { get; }

        /// <summary>
        /// Lesezugriff Platine.
        /// </summary>
        public CircuitBoardEnum CircuitBoardEnum { get; }

        /// <summary>
        /// Lesezugriff Art der CAN Knote.
        /// </summary>
        public CanNodeTypeEnum CanNodeTypeEnum { get; }

        #endregion


        #region Auto Implemented Properties...


        /// <summary>
        /// Lesezugriff Art-Nr.
        /// </summary>
        public string ProductCodePrefix { get; }

        /// <summary>
        /// Liste der Adrressbereich.
        /// </summary>
        public int[] AddressSpace { get; set; }

        /// <summary>
        /// Schloss vorhanden.
        /// </summary>
        public bool HasLock { get; set; }

        /// <summary>
        /// Anzahl der Durchflusszähler.
        /// </summary>
        public int FlowCounterQuantity { get; set; }

        /// <summary>
        /// Anzahl der Ventile.
        /// </summary>
        public int ValvesQuantity { get; set; }

        /// <summary>
        /// Anzahl der Abrufsignale.
        /// </summary>
        public int RetrievalSignalQuantity { get; set; }

        /// <summary>
        /// Anzahl der Leermelder.
        /// </summary>
        public int EmptyIndicatorsQuantity { get; set; }

        /// <summary>
        /// Anzahl der Eingänge Betriebsmeldung.
        /// </summary>
        public int ReportInputsQuantity { get; set; }

        /// <summary>
        /// Anzahl der 1-wire Temperatursensoren (TSensor).
        /// </summary>
        public int TempSensorsQuantity { get; set; }

        /// <summary>
        /// Anzahl der Sensoren.
        /// </summary>
        public int SensorsQuantity { get; set; }

        /// <summary>
        /// Anzahl der Schlüssel.
        /// </summary>
        public int KeyQuantity { get; set; }

        /// <summary>
        /// Anzahl der Waagen.
        /// </summary>
        public int ScalesQuantity { get; set; }

        /// <summary>
        /// Anzahl der Waagentürsensoren.
        /// </summary>
        public int ScaleDoorSensorsQuantity { get; set; }

        /// <summary>
        /// Liste der Block nummern.
        /// </summary>
        public int[] Blocks { get; set; }

        #endregion


        #region Konstruktoren...

        /// <summary>
        /// Konstruktor der Klasse <c>CircuitBoardParam</c>.
        /// </summary>
        public CircuitBoardParam(string productCodePrefix, CircuitBoardEnum circuitBoardEnum, CanNodeTypeEnum canNodeTypeEnum)
        {
            // The three constructor arguments are get-only and fixed for the life of the object.
            // Only the counts and lists below can change later.
            this.ProductCodePrefix = productCodePrefix;
            this.CircuitBoardEnum = circuitBoardEnum;
            this.CanNodeTypeEnum = canNodeTypeEnum;

            // The board type is not passed in but looked up from the board in _map. A board
            // missing from the map gets CircuitBoardTypeEnum.UNKNOWN, so a new CircuitBoardEnum
            // value needs an entry there as well.
            this.CircuitBoardTypeEnum = GetCircuitBoardTypeEnum(circuitBoardEnum);

            // Alles aus bzw. "Clear" zurücksetzen...
            AddressSpace = [];
            // Every count starts at zero and both arrays start empty, never null. Callers can
            // therefore read Length and the counts without null checks and only set what a board
            // actually has.
            HasLock = false;
            FlowCounterQuantity = 0;
            ValvesQuantity = 0;
            RetrievalSignalQuantity = 0;
            EmptyIndicatorsQuantity = 0;
            ReportInputsQuantity = 0;
            TempSensorsQuantity = 0;
            SensorsQuantity = 0;
            KeyQuantity = 0;
            ScalesQuantity = 0;
            ScaleDoorSensorsQuantity = 0;

            Blocks = [];
        }

        #endregion

        #region Class Methoden...


        /// <summary>
        /// Access <see cref="CircuitBoardTypeEnum"/> mapping.
        /// </summary>
        private static readonly Dictionary<CircuitBoardEnum, CircuitBoardTypeEnum> _map =
                                                                           new()
                                                                           {
            { CircuitBoardEnum.DISPLAY_MODULE, CircuitBoardTypeEnum.DISPLAY },
            { CircuitBoardEnum.BUTTON_MODULE, CircuitBoardTypeEnum.TASTEN },
            { CircuitBoardEnum.DLST_MODULE_6, CircuitBoardTypeEnum.ZÄHLER_SENSOREN },
            { CircuitBoardEnum.MULTI_KOMBI_1280, CircuitBoardTypeEnum.KOMBIBOARD_16 },
            { CircuitBoardEnum.PUMPEN_KOMBI_2682, CircuitBoardTypeEnum.KOMBIBOARD_16 },
            { CircuitBoardEnum.MULTI_KOMBI_0202, CircuitBoardTypeEnum.KOMBIBOARD_16 },
            { CircuitBoardEnum.MULTI_KOMBI_1212, CircuitBoardTypeEnum.KOMBIBOARD_16 },
            { CircuitBoardEnum.MULTI_KOMBI_3, CircuitBoardTypeEnum.KOMBIBOARD_8 },
            { CircuitBoardEnum.LVV, CircuitBoardTypeEnum.KOMBIBOARD_8 },
            { CircuitBoardEnum.MULTI_KOMBI_6, CircuitBoardTypeEnum.KOMBIBOARD_8 },
            { CircuitBoardEnum.MULTI_KOMBI_12, CircuitBoardTypeEnum.KOMBIBOARD_8 },
            { CircuitBoardEnum.HOLZFASS, CircuitBoardTypeEnum.KOMBIBOARD_8 },
            { CircuitBoardEnum.VALVE_MODULE_6, CircuitBoardTypeEnum.VENTILBOARD },
            { CircuitBoardEnum.TAP_PLATINE_4, CircuitBoardTypeEnum.VENTILBOARD },
            { CircuitBoardEnum.SIGNAL, CircuitBoardTypeEnum.SENSORBOARD },
            { CircuitBoardEnum.WALLA, CircuitBoardTypeEnum.SENSORBOARD },
            { CircuitBoardEnum.SCALE_MODULE_6612, CircuitBoardTypeEnum.WIEGETECHNIK },
            { CircuitBoardEnum.SCALE_MODULE_6610, CircuitBoardTypeEnum.WIEGETECHNIK },
            { CircuitBoardEnum.DEVICE_AP, CircuitBoardTypeEnum.GERÄTE_AUTOMATEN },
            { CircuitBoardEnum.BARREL_SWITCHER_KEG_3141, CircuitBoardTypeEnum.UMSCHALTER },
            { CircuitBoardEnum.BARREL_SWITCHER_MULTI_4244, CircuitBoardTypeEnum.UMSCHALTER },
            { CircuitBoardEnum.BARREL_SWITCHER_MULTI_6100, CircuitBoardTypeEnum.UMSCHALTER },
            { CircuitBoardEnum.BARREL_SWITCHER_MULTI_1081, CircuitBoardTypeEnum.UMSCHALTER },
            { CircuitBoardEnum.CLEANER_EQUIPMENT, CircuitBoardTypeEnum.REINIGUNG  },
            { CircuitBoardEnum.DTEC, CircuitBoardTypeEnum.GETRÄNKETECHNIK },
            { CircuitBoardEnum.BASE_LOAD_SWITCHER, CircuitBoardTypeEnum.KOMPRESSORMANAGEMENT }
                                                                           };

        #endregion


        /// <summary>
        /// Ermittelt alle Platinen-Enums, die mit einem <see cref="CircuitBoardTypeEnum"/> übereinstimmen.
        /// </summary>
        /// <param name="type">Zu suchender Platinentyp.</param>
        /// <returns>Alle Platinen-Enums, die diesem Typ entsprechen.</returns>
        public static IEnumerable<CircuitBoardEnum> GetCircuitBoards(CircuitBoardTypeEnum type)
        {
            // The result is evaluated lazily on each enumeration and is not a copy. A type with no
            // mapped boards yields an empty sequence. For example, KOMBIBOARD_16 yields the four
            // MULTI_KOMBI and PUMPEN_KOMBI boards mapped to it.
            return _map.Where(kv => kv.Value == type).Select(kv => kv.Key);
        }

        /// <summary>
        /// Liefert zur übergebenen Platine den zugehörigen <see cref="CircuitBoardTypeEnum"/>.
        /// </summary>
        public static CircuitBoardTypeEnum GetCircuitBoardTypeEnum(CircuitBoardEnum board)
        {
            // This is a plain lookup with no exception for unmapped boards. For example, LVV gives
            // KOMBIBOARD_8, while any value absent from _map gives UNKNOWN.
            return _map.TryGetValue(board, out CircuitBoardTypeEnum result) ? result : CircuitBoardTypeEnum.UNKNOWN;
        }
    }
}
