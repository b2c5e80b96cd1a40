using System;

namespace ObsaTra.Model
{
    /// <summary>
    /// Alle möglichen Werte des Circuitboard.Type.
    /// </summary>
    public enum CircuitBoardTypeEnum
    {
        /// <summary>
        /// Kennung für eine unbekannten Typ.
        /// </summary>
        UNKNOWN = -1,

        /// <summary>
        /// DISPLAY
        /// </summary>
        DISPLAY = 0,

        /// <summary>
        /// TASTEN
        /// </summary>
        TASTEN = 1,

        /// <summary>
        /// GERÄTE_AUTOMATEN
        /// </summary>
        GERÄTE_AUTOMATEN = 2,

        /// <summary>
        /// GETRÄNKETECHNIK
        /// </summary>
        GETRÄNKETECHNIK = 3,

        /// <summary>
        /// KOMBIBOARD_16
        /// </summary>
        KOMBIBOARD_16 = 4,

        /// <summary>
        /// KOMBIBOARD_8
        /// </summary>
        KOMBIBOARD_8 = 5,

        /// <summary>
        /// REINIGUNG
        /// </summary>
        REINIGUNG = 6,

        /// <summary>
        /// SENSORBOARD
        /// </summary>
        SENSORBOARD = 7,

        /// <summary>
        /// UMSCHALTER
        /// </summary>
        UMSCHALTER = 8,

        /// <summary>
        /// VENTILBOARD
        /// </summary>
        VENTILBOARD = 9,

        /// <summary>
        /// WIEGETECHNIK
        /// </summary>
        WIEGETECHNIK = 10,

        /// <summary>
        /// ZÄHLER_SENSOREN
        /// </summary>
        ZÄHLER_SENSOREN = 11,

        /// <summary>
        /// KOMPRESSORMANAGEMENT
        /// </summary>
        KOMPRESSORMANAGEMENT = 12
    }

    /// <summary>
    /// Alle möglichen Werte für das Essentials.Circuitboard.Layout.
    /// Wird ab Protokoll 8050p11 unterstützt.
    /// </summary>
    public enum CircuitBoardEnum
    {
        /// <summary>
        /// Tasterinterface
        /// </summary>
        BUTTON_MODULE = 00,

        /// <summary>
        /// Separates Layout für Magnetventile / DLST
        /// </summary>
        DLST_MODULE_6 = 01,

        /// <summary>
        /// Displays 
        /// </summary>
        DISPLAY_MODULE = 02,

        /// <summary>
        /// Device Anschlussplatine
        /// kann gleichzeitig niederstrom Tasterinterface sein.
        /// Achtung: wenn Layout auf DeviceAnschlussplatine eingestellt und Tasterinterface (Layout21) 
        /// angesteckt wird, meldet das Tasterinterface fälschlich Devicetype DeviceAp (Layout 12) !
        /// </summary>
        DEVICE_AP = 03,

        /// <summary>
        /// 2 Pumpen, 16 Ventile, 20 Taster 
        /// </summary>
        PUMPEN_KOMBI_2682 = 04,

        /// <summary>
        /// 3 Pumpen, 12 Ventile
        /// </summary>
        MULTI_KOMBI_3 = 05,

        /// <summary>
        /// 1 Pumpe, 16 Ventile
        /// </summary>
        MULTI_KOMBI_12 = 06,

        /// <summary>
        /// 4 Maischabsperrventile, 4 Ausschlagventile, gegensinnige Ventilschaltung
        /// </summary>
        HOLZFASS = 07,

        /// <summary>
        /// Ventilmodul 
        /// </summary>
        LVV = 8,

        /// <summary>
        /// 4 Pumpen, 8 Ventile
        /// </summary>
        MULTI_KOMBI_6 = 9,

        /// <summary>
        /// 2 Pumpen, 12 Ventile, MDB-Master-Funktionalität
        /// </summary>
        MULTI_KOMBI_1212 = 10,

        /// <summary>
        /// 2 Pumpen, 
        /// </summary>
        MULTI_KOMBI_0202 = 11,

        /// <summary>
        /// 1 Pumpe, 2 Ventile, 20 Taster
        /// </summary>
        MULTI_KOMBI_1280 = 12,

        /// <summary>
        /// 2 Pumpen, 8 Ventile, MDB-Master-Vorläufer, wird derzeit für erweiterte Flowtechnik eingesetzt, 03.07.2017
        /// </summary>
        MULTI_MODULE_FALBACK = 13,

        /// <summary>
        /// WallaWalla - Modul
        /// </summary>
        WALLA = 14,

        /// <summary>
        /// Anwenderausgabemodul  
        /// </summary>
        SIGNAL = 15,

        /// <summary>
        /// Anwenderausgabemodul Fallback für Hardware ohne EEPROM.
        /// </summary>
        SIGNAL_MODULE_FALBACK = 16,

        /// <summary>
        /// 4 Ventile, 4 Sensoren, MDB-Master - Funktionalität
        /// </summary>
        TAP_PLATINE_4 = 17,

        /// <summary>
        /// Separates Layout für Ventile / LVV
        /// </summary>
        VALVE_MODULE_6 = 18,

        /// <summary>
        /// Fallbacklayout für Ventile
        /// </summary>
        VALVE_MODULE_6_FALBACK = 19,

        /// <summary>
        /// Wiegemodul - Artikel Wiegung
        /// </summary>
        SCALE_MODULE_6610 = 20,

        /// <summary>
        /// Wiegemodul - Kassenbondrucker
        /// </summary>
        SCALE_MODULE_6612 = 21,

        /// <summary>
        /// Wiegemodul - für Platinen ohne Bei EEPROM
        /// </summary>
        SCALE_MODULE_FALBACK = 22,

        /// <summary>
        /// Faßfahrschalterplatine mit Anschluß einer Pumpe und 10 Ventilen
        /// </summary>
        BARREL_SWITCHER_MULTI_1081 = 23,

        /// <summary>
        /// Faßfahrschalterplatine mit 4 Pumpen und 10 Ventilen
        /// </summary>
        BARREL_SWITCHER_MULTI_6100 = 24,

        /// <summary>
        /// Maischhahrschalterplatine 6 Stellungen
        /// </summary>
        BARREL_SWITCHER_KEG_3141 = 25,

        /// <summary>
        /// Faßfahrschalterplatine mit 4 Pumpen und 24 Ventilen
        /// </summary>
        BARREL_SWITCHER_MULTI_4244 = 26,

        /// <summary>
        /// Reinigungstechnik
        /// </summary>
        CLEANER_EQUIPMENT = 27,

        /// <summary>
        /// Platine zur Anzeige des Status von DTEC
        /// </summary>
        DTEC = 28,

        /// <summary>
        /// Platine Grundlastschalter, ab Firmware 9001 verwenden
        /// </summary>
        BASE_LOAD_SWITCHER = 29,

        /// <summary>
        /// Unbekanntes Layout
        /// </summary>
        UNKNOWN = 30
    };

    /// <summary>
    /// Mögliche Optionen für die Löschfunktion des Moduls.
    /// </summary>
    public enum CircuitBoardDeleteMode
    {
        /// <summary>
        /// Es soll nur die Board-Information und daran hängende Ventile entfernt werden
        /// </summary>
        CIRCUIT_BOARD,

        /// <summary>
        /// Es soll nur die lokalen Can-Node-Information gelöscht werden
        /// </summary>
        LOCAL_CAN_NODE_ONLY,

        /// <summary>
        /// Board ist als Master für MDB-Modul gesperrt, Entfernen bestätigen
        /// </summary>
        BLOCKED_MDB_SLAVE,

        /// <summary>
        /// Board ist einem Modul zugehörig, Entfernen bestätigen
        /// </summary>
        BLOCKED_USED_IN_MODULE,
    }

    /// <summary>
    /// Möglichen Werte für das Modul.NodeType.
    /// </summary>
    public enum CanNodeTypeEnum
    {
        /// <summary>
        /// Ungültiger Knotenindex
        /// </summary>
        INVALID = -1,

        /// <summary>
        /// Ungültiger Knoten.
        /// </summary>
        UNKNOWN = 0,

        /// <summary>
        /// I3RU (Interface Box) oder I4RU (Terminal)
        /// </summary>
        COPROCESSOR = 1,

        /// <summary>
        /// Taster und Umschaltermodul.
        /// </summary>
        BUTTUN_MODULE = 2,

        /// <summary>
        /// DLST Modul mit 6 Durchlauferhitzern
        /// </summary>
        DLST_MODULE_6 = 3,

        /// <summary>
        /// Multimodul mit bis zu 16 Ventilen
        /// </summary>
        MULTI_MODULE = 4,

        /// <summary>
        /// Ventilmodul 6 Ventile
        /// </summary>
        VALVE_MODULE_6 = 5,

        /// <summary>
        /// Signalmodul
        /// </summary>
        SIGNAL_MODULE = 6,

        /// <summary>
        /// Faßfahrschalterplatine
        /// </summary>
        BARREL_SWITCHER = 7,

        /// <summary>
        /// Reinigungstechnik
        /// </summary>
        CLEANE_REQUIPMENT = 8,

        /// <summary>
        /// Mit diesem Modultyp wird die Kommunikation über can-node-34 unterbunden. 
        /// Darf nicht gesendet oder empfangen werden. 
        /// Es gibt auf andere Weise eine Verbindung zu diesem Knoten.
        /// </summary>
        ALIEN_DEVICE = 9,

        /// <summary>
        /// Modul Display
        /// </summary>
        DISPLAY_MODULE = 10,

        /// <summary>
        /// Wiegetechnik Artikelwiegung.
        /// </summary>
        SCALE_MODULE = 11,

        /// <summary>
        /// Device Anschlussplatine
        /// kann gleichzeitig niederstrom Tasterinterface sein.
        /// Achtung: wenn Layout auf DeviceAnschlussplatine eingestellt und Tasterinterface (Layout21) 
        /// angesteckt wird, meldet das Tasterinterface fälschlich Devicetype DeviceAp (Layout 12) !
        /// </summary>
        DEVICE_AP_MODULE = 12,

        /// <summary>
        /// Drehschalter mit Basislast.
        /// </summary>
        BASE_LOAD_SWITCHER = 13,

        /// <summary>
        /// Strommessplatine
        /// </summary>
        CURRENTBOARD = 14,

        /// <summary>
        /// Verkaufsautomaten-Schnittstelle
        /// </summary>
        VENDINTERFACE = 15
    }

    /// <summary>
    /// Wird hauptsächlich in der Gui nur in Bool abgebildet.
    /// Kann z.B. benötigt werden wenn ein Device, welches nicht mit einem Schlüssel ausgewält wird
    /// (Operatingmode == 0 oder Operatingmode == 1) eine Transponderleseeinheit angeschlossen ist
    /// und Device.Transponder = true gesetzt werden will, aber keine Userliste vorliegt,
    /// dann muss mit false erfolgen.
    /// </summary>
    public enum DeviceEntryOperatingModeEnum
    {
        /// <summary>
        /// Ungültiger Modus.
        /// </summary>
        INVALID = -1,

        /// <summary>
        /// Device wird mit Schlüssel freigegeben. 
        /// </summary>
        KEY_NO_INFO = 00,

        /// <summary>
        /// Device wird mit Schlüssel freigegeben. Identifikation ist möglich für Zapfvorgang.
        /// </summary>
        KEY_WITH_INFO = 01,

        /// <summary>
        /// Device wird ohne Schlüssel freigegeben, also alle Zapfvorgäng werden ohne Zuordnungen vorgenommen.
        /// </summary>
        NO_KEY_NO_WAITER = 02, 

        /// <summary>
        /// Device wird ohne Schlüssel freigegeben, aber jeder Zapfvorgang benötigt eine Zuordnung, indem man einen Transponder an die passende Stelle legt.
        /// </summary>
        NO_KEY_WITH_WAITER = 03
    }
}
