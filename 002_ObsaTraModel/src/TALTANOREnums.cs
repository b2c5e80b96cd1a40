namespace ObsaTra.Model
{
    /// <summary>
    /// Anzeigedisplay - Modus
    /// </summary>
    public enum AnzeigedisplayEnum
    {
        /// <summary>
        /// Es werden nur die konfigurierten Displays angezeigt.
        /// </summary>
        KONFIGURIERTE_DISPLAYS = 0,

        /// <summary>
        /// Es werden alle Displays angezeigt.
        /// </summary>
        ALLE_DISPLAYS = 1
    }

    /// <summary>
    /// Mögliche Werte für Einstellung BillingGrou.
    /// </summary>
    public enum BillingGrouEnum
    {
        /// <summary>
        /// Abrechnungsrelevant.
        /// </summary>
        BILLING_RELEVANT = 1000,

        /// <summary>
        /// Standardeinstellung.
        /// </summary>
        DEFAULT = 1001,

        /// <summary>
        /// Erfasst einen Reinigungsvorgang
        /// </summary>
        CLEANING = 1004,

        /// <summary>
        /// Einstellung für Administratorpersonal, welche nicht abgerechnet wird.
        /// </summary>
        ADMIN = 1009
    }

    /// <summary>
    /// Mögliche Werte für BonParserCash.ArtikelSeparatorMode.
    /// </summary>
    public enum BonParserArticleSeparatorModeEnum
    {
        /// <summary>
        /// Es wird kein Artikel separiert.
        /// </summary>
        NONE = 0,

        /// <summary>
        /// Es wird eine leere Zeile zur Separierung eines Artikels genutzt.
        /// </summary>
        EMPTY_LINE = 1,

        /// <summary>
        /// Es wird ein Text zur Separierung eines Artikels genutzt.
        /// </summary>
        TEXT = 2
    }

    /// <summary>
    /// Mögliche Werte für BonParserCash.CancellationMode.
    /// </summary>
    public enum BonParserCancellationModeEnum
    {
        /// <summary>
        /// Stornierung durch Subtraktion.
        /// </summary>
        MINUS_SIGN = 0,

        /// <summary>
        /// Stornierung hinweißbar im Kopf.
        /// </summary>
        IN_HEADER = 1
    }

    /// <summary>
    /// Mögliche Werte für BonParserCash.ArtikelLines.
    /// </summary>
    public enum BonParserCashesArtikelLinesEnum
    {
        /// <summary>
        /// ArtikelLines besteht aus einer Zeile.
        /// </summary>
        ONE_LINE = 1,

        /// <summary>
        /// ArtikelLines besteht aus zwei Zeilen.
        /// </summary>
        TWO_LINES = 2,

        /// <summary>
        /// Wird nutzbar wenn alle Bon - Parser für diese Kasse fertig sind.
        /// </summary>
        TWO_LINES_ONE_TEXT = 3
    }

    /// <summary>
    /// Mögliche Werte für Cash.EccProtocol.
    /// </summary>
    public enum CashEntryProtocolEnum
    {
        /// <summary>
        /// Kommunikation basirend auf TcpKassenModulEEprotokoll.
        /// </summary>
        E_PROTOKOL = 3,

        /// <summary>
        /// VMPS-Kommunikation.	
        /// </summary>
        VMPS = 4,

        /// <summary>
        /// Parser-Vectron
        /// </summary>
        PARSER_VECTRON = 5,

        /// <summary>
        /// SCHULTES-Kommunikation.
        /// </summary>
        SCHULTES = 11,

        /// <summary>
        /// MICROS-Kommunikation.
        /// </summary>
        MICROS = 14,

        /// <summary>
        /// Interne E-Kommunikation.
        /// </summary>
        E_INTERN = 15,

        /// <summary>
        /// Parser-Obsatra.
        /// </summary>
        PARSER_OBSATRA = 17,

        /// <summary>
        /// INFOR-Kommunikation.
        /// </summary>
        INFOR = 19,

        /// <summary>
        /// VMPS.
        /// </summary>
        VMPS_CUSTOMERS = 20,

        /// <summary>
        /// Out of SmrtSchank - Send to Tablecheck.
        /// </summary>
        TABLE_CHECK = 21,

        /// <summary>
        /// VECTRON-Kommunikation - Standard ohne extra Verbindungsanforderung.
        /// </summary>
        VECTRON_STANDARD = 22,

        /// <summary>
        /// HTTP-Kommunikation.
        /// </summary>
        HTTP = 23,

        /// <summary>
        /// Parser-SINFONY-II
        /// </summary>
        PARSER_SINFONY_II = 24,
    }

    /// <summary>
    /// Mögliche Einstellungen für CashEntyr.TicketPrintMode.
    /// </summary>
    public enum CashEntryTicketPrintModeEnum
    {
        /// <summary>
        /// Es wird kein Bon gedruckt.
        /// </summary>
        NONE = 0,

        /// <summary>
        /// Es werden alle Bons gedruckt. Wird ObsaTra im Kundennetzwerk betrieben, gehen auch die Bons von anderen ObsaTra - Instanzen an die hier geführte Kasse.
        /// </summary>
        ALL = 1,

        /// <summary>
        /// Es werden nur Bons für IP - Adressen in DevCashEntryView gedruckt.
        /// </summary>
        BY_IP = 2
    }

    /// <summary>
    /// Mittel für CleaningModules.
    /// </summary>
    public enum CleaningMediumEnum
    {
        /// <summary>
        /// Mittel ist Wasser.
        /// </summary>
        WATER = 1,        

        /// <summary>
        /// Mittel ist Soda.
        /// </summary>
        SODA = 2,

        /// <summary>
        /// Mittel ist LAUGENBEHÄLTERN.
        /// </summary>
        LYE_TANK = 4
    }

    /// <summary>
    /// Ergebnis einer Betriebsartenauflösung im Reinigungs-UI (CleaningModuleResolution.Resolve).
    /// </summary>
    public enum CleaningModuleResolutionEnum
    {
        /// <summary>Kein xu_reinigungstechnik aktiv bzw. keine Betriebsart verfügbar.</summary>
        NO_CLEANER = 2,

        /// <summary>Nach dem Filter mehr als ein aktives Modul aufgelöst.</summary>
        AMBIGUOUS = 3,

        /// <summary>Im Reinigungs-UI ist die Zielwahl auf AUTO gesetzt.</summary>
        AUTO = 1,

        /// <summary>Die gewählte Betriebsart war eindeutig auf genau ein Modul auflösbar.</summary>
        EXPLICIT = 0
    }

    /// <summary>
    /// Mögliche Werte für Global - Einstellung Cloud_Synchronisation.
    /// </summary>
    public enum CloudSynchronisationEnum
    {
        /// <summary>
        /// Keine Synchronisation.
        /// </summary>
        CLOUD_SYNC_MODE_OFF = 0,

        /// <summary>
        /// Alles wird synchronisiert.
        /// </summary>
        CLOUD_SYNC_MODE_EVERYTHING = 1,

        /// <summary>
        /// Nur Prozessabläufe werden Synchronisisert.
        /// </summary>
        CLOUD_SYNC_MODE_ONLY_PROCESS = 2,
    }

    /// <summary>
    /// Mögliche Werte für EmpKonto.CreditAutomode.
    /// </summary>
    public enum CreditAutomodeEnum
    {
        /// <summary>
        /// Haken nicht gesetzt - AWP//AWC
        /// </summary>
        NOT_ACTIVE = 0,

        /// <summary>
        /// Haken gesetzt - ABP.
        /// </summary>
        ACTIVE = 1,

        /// <summary>
        /// Button auf Verkaufsbildschirm - AWSP / AWC
        /// </summary>
        IMMEDIATELY = 2
    }

    /// <summary>
    /// Cup - Einstellungen für einen Artikel.
    /// </summary>
    public enum CupCountEnum
    {
        /// <summary>
        /// Einzeiliger Cup.
        /// </summary>
        SINGLE = 1,

        /// <summary>
        /// Doppelter Cup.
        /// </summary>
        DOUBLE = 2
    }

    /// <summary>
    /// Alle gültigen DbId’s. Wenn sich hier was ändert, muss auch ObsaTraClientProzessor.DbNameByDbId aktualisiert werden.
    /// </summary>
    public enum DbId
    {
        /// <summary>
        /// Ungültige DbId
        /// </summary>
        INVALID = 0,

        /// <summary>
        /// Settings des Moduls
        /// </summary>
        CONFIG_MODULE = 1,

        /// <summary>
        /// Globale Settings
        /// </summary>
        CONFIG_GLOBAL = 2,

        /// <summary>
        /// Bilder
        /// </summary>
        CONFIG_IMAGES = 3,

        /// <summary>
        /// SystemJournal
        /// </summary>
        SYSTEM_JOURNAL = 4,

        /// <summary>
        /// TransactionJournal
        /// </summary>
        TRANSACTION_JOURNAL = 5,

        /// <summary>
        /// Konfigurator.
        /// </summary>
        CONFIGURATOR = 6,
    }

    /// <summary>
    /// Zwischen global und modulbezogenen Einstellungen unterscheiden.
    /// </summary>
    public enum DbScope
    {
        /// <summary>
        /// Globale Einstellungen
        /// </summary>
        Global = 0,

        /// <summary>
        /// Modulbezogene Einstellungen.
        /// </summary>
        Module = 1,
    }

    /// <summary>
    /// Mögliche Werte für EmpKonto.DebitPermanent.
    /// </summary>
    public enum DebitPermanentEnum
    {
        /// <summary>
        /// Permanenter Betrag wird nicht abgebucht.
        /// </summary>
        NOT_ACTIVE = 0,

        /// <summary>
        /// Permanenter Betrag wird abgebucht, Pfand wird auf Konto gutgeschrieben.
        /// </summary>
        ACTIVE = 1,

        /// <summary>
        /// Pfand wird nicht gutgeschrieben.
        /// </summary>
        ALLOWED = 2,
    }

    /// <summary>
    /// Mögliche Werte für Device.Protocol
    /// </summary>
    public enum DeviceProtocolEnum
    {
        /// <summary>
        /// Ungültiger Wert.
        /// </summary>
        UNKNOWN = -1,

        /// <summary>
        /// Entnahmeanlage kann eigentlich nur gestartet werden.
        /// </summary>
        EINTERNAL = 1,

        /// <summary>
        /// Zapfstelle mit e-intern Protokoll, also fast immer DSPI-Co.
        /// </summary>
        EEXTERNAL = 2,

        /// <summary>
        /// Für CSI Anlagen
        /// </summary>
        CSI = 6,

        /// <summary>
        /// Für KBOX - Anlagen
        /// </summary>
        KBOX = 7,

        /// <summary>
        /// Für eine alte Anlagenklasse.
        /// </summary>
        CHARACTER = 8,

        /// <summary>
        /// Zapfstelle an DSPI-Bus.
        /// </summary>
        DSPI = 9,

        /// <summary>
        /// MDB - Geräte anschließen
        /// </summary>
        MDBMASTER = 10,

        /// <summary>
        /// IO - Anbindung.
        /// </summary>
        IO = 12,

        /// <summary>
        /// CNC - Technik Cocktailstation.
        /// </summary>
        POURER_CNC_FREEHAND = 13,

        /// <summary>
        /// CNC - Technik.
        /// </summary>
        POURER_CNC_MOUNTED = 14,

        /// <summary>
        /// Touch and Pour - Anlagen.
        /// </summary>
        TOUCH_AND_POUR = 15,

        /// <summary>
        /// VT - Anlagen.
        /// </summary>
        VIVA = 16,

        /// <summary>
        /// ADDIMAT Würfelanlagen.
        /// </summary>
        ADDIMAT = 17,

        /// <summary>
        /// Anschluss an Vmps-Anlagen.
        /// </summary>
        VMPS = 18
    }

    /// <summary>
    /// Mittelbare Vertaltenssteuerung bei aktiver Drehschalter-Hardware an einem Modul (Betriebsart, Reinigung,
    /// Christbaum-DIP, siehe CircuitBoardEnum.BARREL_SWITCHER_KEG_3141 und BASE_LOAD_SWITCHER). Die Reinigungslogik
    /// muss die Vorgaben des Schalters (0, 1, 2, 3, 4, 9) beachten und ggf. erzwingen.
    /// </summary>
    public enum DipDisplayCase
    {
        /// <summary>Es ist kein Drehschalter am Modul aktiv; die DB-Einstellung DisplayCase gilt unverändert.</summary>
        NONE,

        /// <summary>Ein MAX_CLEANER-Schalter ist aktiv; die Reinigungssteuerung muss begrenzt/übersteuert werden.</summary>
        MAX_CLEANER,

        /// <summary>Ein Maischhahn-/Keg-Drehschalter (CircuitBoardEnum.BARREL_SWITCHER_KEG_3141) ist aktiv.</summary>
        BARREL_SWITCHER_3141,

        /// <summary>Ein Basislast-Drehschalter (CircuitBoardEnum.BASE_LOAD_SWITCHER) ist aktiv.</summary>
        BASE_LOAD_SWITCHER
    }

    /// <summary>
    /// Möglic Werte für DrinkArticle.Void.
    /// </summary>
    public enum DrinkArticleGroupTypeEnum
    {
        /// <summary>
        /// Kennung für einen ungültigen Gruppentyp.
        /// </summary>
        INVALID = -1,

        /// <summary>
        /// Die Artikelgruppe hat den Typ Poool.
        /// </summary>
        POOL = 1,

        /// <summary>
        /// Die Artikelgruppe hat den Typ Product.
        /// </summary>
        PRODUCT = 2
    }

    /// <summary>
    /// Möglic Werte für DrinkArticle.Void.
    /// </summary>
    public enum DrinkArticleTypeEnum
    {
        /// <summary>
        /// Kennung für einen ungültigen Typ.
        /// </summary>
        INVALID = -1,

        /// <summary>
        /// Noch kein Typ gesetzt; DBCheck macht daraus KNOWN.
        /// </summary>
        DEFAULT = 0,

        /// <summary>
        /// Artikel ist bekannt.
        /// </summary>
        KNOWN = 1,

        /// <summary>
        /// Artikel ist unbekannt. Also Pooldefinition ist nicht berücksichtigt.
        /// </summary>
        UNKNOWN = 2,

        /// <summary>
        /// Der Artikel wird ignoriert und nicht abgerechnet.
        /// </summary>
        IGNORED = 3,

        /// <summary>
        /// Die Flussmenge ist einem Zapfhahn zugeordnet.
        /// </summary>
        TAP_POOL = 4,

        /// <summary>
        /// Der Artikel ist keinem Entnahmegerät zugeordnet worden. 
        /// </summary>
        NOT_ASSIGNED = 5,

        /// <summary>
        /// FCP Artikel.
        /// </summary>
        POURER = 6,

        /// <summary>
        /// Gewichtsbasierter Inhalt, mit SCANMODE-Bit 1 vom Behälter gelesen.
        /// </summary>
        SCALE_CONTAINER = 7,

        /// <summary>
        /// Von einem bestückten Codecap-Gerät geliefert.
        /// </summary>
        CODECAP = 8,

        /// <summary>
        /// Fehlersignal.
        /// </summary>
        ERROR = 9,

        /// <summary>
        /// Mixdrink.
        /// </summary>
        MIXDRINK = 10,

        /// <summary>
        /// COUNT
        /// </summary>
        COUNT = 11
    }

    /// <summary>
    /// Möglices Werte für EmailSsettings.ActioNo.
    /// </summary>
    public enum EmailActionEnum
    {
        /// <summary>
        /// Abrechnungsbelege erstellt.
        /// </summary>
        ABRECHNUNG = 1,

        /// <summary>
        /// Informationen an die Betreiber.
        /// </summary>
        MESSAGE = 2,

        /// <summary>
        /// Fehlermeldung.
        /// </summary>
        ERROR_MESSAGE = 3,

        /// <summary>
        /// Bestellmeldung.
        /// </summary>
        ORDERS = 4,

        /// <summary>
        /// Nachfüllt.
        /// </summary>
        REFILL_REPORT = 5,

        /// <summary>
        /// Leereinstellung.
        /// </summary>
        EMPTY_INDICATOR = 6
    }

    /// <summary>
    /// Mögliche Einstellungen für den Versand von Emails.
    /// </summary>
    public enum EmailSettingsEnum
    {
        /// <summary>
        /// Email wird nicht versandt.
        /// </summary>
        NO = 0,

        /// <summary>
        /// Email wird immer versandt.
        /// </summary>
        ALWAYS = 1,

        /// <summary>
        /// Email wird versandt, wenn es keine zu schwerwiegenden Fehler bei der dazugehörigen Aktion gab.
        /// </summary>
        ONLY_IF_NOT_OK = 2
    }

    /// <summary>
    /// Mögliche Werte für FlowCounter.Mode.
    /// </summary>
    public enum FlowCounterModeEnum
    {
        /// <summary>
        /// Kein Zapfhahn/Ventil ist mit einem Mengenzähler verbunden.
        /// Es werden keine Warnmeldungen geschrieben.
        /// </summary>
        NOT_ASSIGNED = 0,

        /// <summary>
        /// Mengenzähler ist mit einem Zapfhahn verbunden.
        /// </summary>
        TAPPOOL = 1,

        /// <summary>
        /// Mengenzähler ist mit einem Ventil verbunden.
        /// </summary>
        VALVE = 2
    }
}
