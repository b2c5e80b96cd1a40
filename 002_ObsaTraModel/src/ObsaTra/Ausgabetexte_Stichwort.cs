namespace ObsaTra {
    using System;
    
    
    internal partial class Ausgabetexte {
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die SideUpCup ähnelt.
        /// </summary>
        internal static string SideUpCup {
            // Each read does a fresh lookup. A change to resourceCulture takes effect on the next
            // access, and callers get the text for the culture current at read time.
            get {
                // The key string is passed unchanged to ResourceManager.GetString, so it must
                // match the resource name exactly, with the same case and spelling. Renaming this
                // property does not rename the resource.
                return ResourceManager.GetString("SideUpCup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die SingleCup ähnelt.
        /// </summary>
        internal static string SingleCup {
            get {
                // For a culture with no matching entry, ResourceManager falls back to the parent
                // and then the neutral resources. It returns null only if no level has the key.
                return ResourceManager.GetString("SingleCup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Size ähnelt.
        /// </summary>
        internal static string Size {
            get {
                // The result can be null when the key is missing from every resource level, so
                // callers that need a string guard for null.
                return ResourceManager.GetString("Size", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Slave ähnelt.
        /// </summary>
        internal static string Slave {
            get {
                return ResourceManager.GetString("Slave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die obsatraDataChanged ähnelt.
        /// </summary>
        internal static string ObsatraDataChanged {
            get {
                // The lookup uses the key ObsatraDataChanged, which differs in case from the
                // text. Resource names are matched by exact string.
                return ResourceManager.GetString("ObsatraDataChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Obsatra im lokalen Netzwerk ähnelt.
        /// </summary>
        internal static string ObsatrasInLAN {
            get {
                return ResourceManager.GetString("ObsatrasInLAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die SmtpPort ähnelt.
        /// </summary>
        internal static string SmtpPort {
            get {
                return ResourceManager.GetString("SmtpPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die SmtpServer ähnelt.
        /// </summary>
        internal static string SmtpServer {
            get {
                return ResourceManager.GetString("SmtpServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die SodaSafetyTimeMinutes ähnelt.
        /// </summary>
        internal static string SodaSafetyTimeMinutes {
            get {
                return ResourceManager.GetString("SodaSafetyTimeMinutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Soft-Restart ähnelt.
        /// </summary>
        internal static string Soft_Restart {
            get {
                return ResourceManager.GetString("Soft_Restart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Source version not equal target version ähnelt.
        /// </summary>
        internal static string SourceVersionNotEqTargetVersion {
            get {
                return ResourceManager.GetString("SourceVersionNotEqTargetVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Spezialfunktionen ähnelt.
        /// </summary>
        internal static string SpecialFunctions {
            get {
                return ResourceManager.GetString("SpecialFunctions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die 
        ///                                  Diese Funktionen verändern die Inhalte auf der ObsaTra! Daher wird beim ersten Aufruf eine Liste mit Achtung-Hinweisen angezeigt. Nach der Bestätigung werden die Hinweise nicht mehr angezeigt.
        ///                                 ähnelt.
        /// </summary>
        internal static string SpecialFunctionsHint {
            get {
                // The resource value begins and ends with line breaks and indentation. Callers
                // trim it if the surrounding whitespace should not be shown.
                return ResourceManager.GetString("SpecialFunctionsHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die SSA webapp ähnelt.
        /// </summary>
        internal static string SsaWebApp {
            get {
                return ResourceManager.GetString("SsaWebApp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Zugriff auf start.html auf dem SSD einschalten? ähnelt.
        /// </summary>
        internal static string SsaWebAppInfo {
            get {
                return ResourceManager.GetString("SsaWebAppInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Customer ähnelt.
        /// </summary>
        internal static string TaltanorUserLevel_CUSTOMER {
            get {
                return ResourceManager.GetString("TaltanorUserLevel_CUSTOMER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Development ähnelt.
        /// </summary>
        internal static string TaltanorUserLevel_DEVELOPMENT {
            get {
                return ResourceManager.GetString("TaltanorUserLevel_DEVELOPMENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Expert ähnelt.
        /// </summary>
        internal static string TaltanorUserLevel_EXPERT {
            get {
                return ResourceManager.GetString("TaltanorUserLevel_EXPERT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Expert+ ähnelt.
        /// </summary>
        internal static string TaltanorUserLevel_EXPERT_PLUS {
            get {
                return ResourceManager.GetString("TaltanorUserLevel_EXPERT_PLUS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Technician ähnelt.
        /// </summary>
        internal static string TaltanorUserLevel_TECHNICIAN {
            get {
                return ResourceManager.GetString("TaltanorUserLevel_TECHNICIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Staff ähnelt.
        /// </summary>
        internal static string Staff {
            get {
                return ResourceManager.GetString("Staff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Staff allowed ähnelt.
        /// </summary>
        internal static string StaffAllowed {
            get {
                return ResourceManager.GetString("StaffAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Stand alone ähnelt.
        /// </summary>
        internal static string StandAlone {
            get {
                return ResourceManager.GetString("StandAlone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Standard ähnelt.
        /// </summary>
        internal static string Standard {
            get {
                return ResourceManager.GetString("Standard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Start ähnelt.
        /// </summary>
        internal static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Startartikel ähnelt.
        /// </summary>
        internal static string StartArtikel {
            get {
                return ResourceManager.GetString("StartArtikel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Startverzögerung ähnelt.
        /// </summary>
        internal static string StartDelay {
            get {
                return ResourceManager.GetString("StartDelay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Startmenge ähnelt.
        /// </summary>
        internal static string StartFlowMl {
            get {
                return ResourceManager.GetString("StartFlowMl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Startknopf ähnelt.
        /// </summary>
        internal static string StartKey {
            get {
                return ResourceManager.GetString("StartKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Verhalten beim Start/Stopp eines Getränks ähnelt.
        /// </summary>
        internal static string StartStopBehaviour {
            get {
                // This is the label for the start/stop behaviour. Its options are the
                // StartStopBehaviourEnum_ keys, which follow it.
                return ResourceManager.GetString("StartStopBehaviour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Extern angestoßen ähnelt.
        /// </summary>
        internal static string StartStopBehaviourEnum_EXTERNAL {
            get {
                // Keys shaped as TypeName_MEMBER pair a text with one enum member. Keep the suffix
                // identical to the member name if lookups are built from the member.
                return ResourceManager.GetString("StartStopBehaviourEnum_EXTERNAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Intern verwaltet ähnelt.
        /// </summary>
        internal static string StartStopBehaviourEnum_INTERNAL {
            get {
                return ResourceManager.GetString("StartStopBehaviourEnum_INTERNAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Start sofort - Stopp mit Abbruch ähnelt.
        /// </summary>
        internal static string StartStopBehaviourEnum_START_INSTANDLY_STOP_ABORT {
            get {
                // The key is spelled INSTANDLY here but INSTANTLY in the next two keys. The
                // resource name must keep this exact spelling, or the lookup returns null.
                return ResourceManager.GetString("StartStopBehaviourEnum_START_INSTANDLY_STOP_ABORT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Start sofort - Stopp Pausierung ähnelt.
        /// </summary>
        internal static string StartStopBehaviourEnum_START_INSTANTLY_STOP_PAUSE {
            get {
                return ResourceManager.GetString("StartStopBehaviourEnum_START_INSTANTLY_STOP_PAUSE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Start sofort - Programmstartinfo ähnelt.
        /// </summary>
        internal static string StartStopBehaviourEnum_START_INSTANTLY_WITH_INFO {
            get {
                return ResourceManager.GetString("StartStopBehaviourEnum_START_INSTANTLY_WITH_INFO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Status ähnelt.
        /// </summary>
        internal static string State {
            get {
                // This is the label for the state. The State_ keys supply its values.
                return ResourceManager.GetString("State", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Aktiv ähnelt.
        /// </summary>
        internal static string State_ACTIVE {
            get {
                return ResourceManager.GetString("State_ACTIVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Nicht aktiv ähnelt.
        /// </summary>
        internal static string State_NOT_ACTIVE {
            get {
                return ResourceManager.GetString("State_NOT_ACTIVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Status: {0} ähnelt.
        /// </summary>
        internal static string StatusAktiv {
            get {
                // This text holds a {0} placeholder, so callers fill it through string.Format with
                // at least one argument. With no argument, string.Format throws a FormatException.
                return ResourceManager.GetString("StatusAktiv", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die StepAmount ähnelt.
        /// </summary>
        internal static string StepAmount {
            get {
                return ResourceManager.GetString("StepAmount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Stoppkorrekturimpulse ähnelt.
        /// </summary>
        internal static string StopCorrectionImpulses {
            get {
                return ResourceManager.GetString("StopCorrectionImpulses", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Stoppbits ähnelt.
        /// </summary>
        internal static string Stoppbits {
            get {
                return ResourceManager.GetString("Stoppbits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Storno an der ObsaTra innerhalb der Stornozeit ähnelt.
        /// </summary>
        internal static string STORNO_CASH_INTERN {
            get {
                return ResourceManager.GetString("STORNO_CASH_INTERN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Storno an der ObsaTra innerhalb der Stornozeit möglich und es wird eine Meldung angezeigt. ähnelt.
        /// </summary>
        internal static string STORNO_CASH_WITH_MESSAGE {
            get {
                return ResourceManager.GetString("STORNO_CASH_WITH_MESSAGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Stornokennung ähnelt.
        /// </summary>
        internal static string Stornokennung {
            get {
                return ResourceManager.GetString("Stornokennung", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Stornoprüfung ähnelt.
        /// </summary>
        internal static string Stornoprüfung {
            get {
                // The key contains the non-ASCII character ü. The resource name must use the same
                // character, because a transliteration such as "ue" is a different key.
                return ResourceManager.GetString("Stornoprüfung", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Straße + Hausnummer ähnelt.
        /// </summary>
        internal static string StrasseNummer {
            get {
                return ResourceManager.GetString("StrasseNummer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Street ähnelt.
        /// </summary>
        internal static string Street {
            get {
                return ResourceManager.GetString("Street", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Subnetz ähnelt.
        /// </summary>
        internal static string Subnet {
            get {
                return ResourceManager.GetString("Subnet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Zusammengefasst ähnelt.
        /// </summary>
        internal static string SummarizedUserViewEnum_ALL {
            get {
                return ResourceManager.GetString("SummarizedUserViewEnum_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Innerhalb der Gruppe ähnelt.
        /// </summary>
        internal static string SummarizedUserViewEnum_IN_GROUP {
            get {
                return ResourceManager.GetString("SummarizedUserViewEnum_IN_GROUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Nein ähnelt.
        /// </summary>
        internal static string SummarizedUserViewEnum_NO {
            get {
                return ResourceManager.GetString("SummarizedUserViewEnum_NO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bedienerzusammenfassung ähnelt.
        /// </summary>
        internal static string SummarizeUser {
            get {
                // This is the label for the operator summary. Its options are the
                // SummarizedUserViewEnum_ keys.
                return ResourceManager.GetString("SummarizeUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die einzu füllende Menge passt nicht in den aktuellen Laugenbehälter ähnelt.
        /// </summary>
        internal static string SupplyAmountExceedsLyeContainer {
            get {
                return ResourceManager.GetString("SupplyAmountExceedsLyeContainer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Zulaufmenge in ml ähnelt.
        /// </summary>
        internal static string SupplyAmountMl {
            get {
                return ResourceManager.GetString("SupplyAmountMl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Support ähnelt.
        /// </summary>
        internal static string Support {
            get {
                return ResourceManager.GetString("Support", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Support ab Version: ähnelt.
        /// </summary>
        internal static string SupportFromVersion {
            get {
                return ResourceManager.GetString("SupportFromVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tastenbelegung Tauschen? ähnelt.
        /// </summary>
        internal static string SwapKeys {
            get {
                return ResourceManager.GetString("SwapKeys", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tastenbelegung konnte nicht getauscht werden! ähnelt.
        /// </summary>
        internal static string SwapKeysFailed {
            get {
                return ResourceManager.GetString("SwapKeysFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Anzahl Schaltspiele ähnelt.
        /// </summary>
        internal static string Switchings {
            get {
                return ResourceManager.GetString("Switchings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die EinschaltDruck ähnelt.
        /// </summary>
        internal static string SwitchOnPressure {
            get {
                return ResourceManager.GetString("SwitchOnPressure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Symbol ähnelt.
        /// </summary>
        internal static string Symbol {
            get {
                return ResourceManager.GetString("Symbol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Standard-Dipeinstellung, sonst trennen ähnelt.
        /// </summary>
        internal static string SystemDefaultDip {
            get {
                return ResourceManager.GetString("SystemDefaultDip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Systembild für alle Darstellung ähnelt.
        /// </summary>
        internal static string SystemImageSetForAllModules {
            get {
                return ResourceManager.GetString("SystemImageSetForAllModules", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Systembild für diese Darstellung ähnelt.
        /// </summary>
        internal static string SystemImageSetForThisModule {
            get {
                return ResourceManager.GetString("SystemImageSetForThisModule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die für alle ähnelt.
        /// </summary>
        internal static string SystemImagesGlobal {
            get {
                return ResourceManager.GetString("SystemImagesGlobal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die für diese Darstellung ähnelt.
        /// </summary>
        internal static string SystemImagesPerModule {
            get {
                return ResourceManager.GetString("SystemImagesPerModule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das Systembild ist zu groß. Möchten Sie es automatisch skalieren lassen? ähnelt.
        /// </summary>
        internal static string SystemImageTooLargeQuestion {
            get {
                return ResourceManager.GetString("SystemImageTooLargeQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das Systembild ist zu groß und wurde nicht aufgenommen. ähnelt.
        /// </summary>
        internal static string SystemImageTooLargeRejected {
            get {
                return ResourceManager.GetString("SystemImageTooLargeRejected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Standard-Systembild verwenden ähnelt.
        /// </summary>
        internal static string SystemImageUseDefault {
            get {
                return ResourceManager.GetString("SystemImageUseDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Barassistentfehler ähnelt.
        /// </summary>
        internal static string SystemJournalEventGroup_CASH_FAILURE {
            get {
                return ResourceManager.GetString("SystemJournalEventGroup_CASH_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Reinigung ähnelt.
        /// </summary>
        internal static string SystemJournalEventGroup_CLEANING {
            get {
                // The text here is the same as UserGroupEnum_CLEANING, but it is a separate key,
                // so the two can be translated independently.
                return ResourceManager.GetString("SystemJournalEventGroup_CLEANING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Leermeldung ähnelt.
        /// </summary>
        internal static string SystemJournalEventGroup_EMPTY_INDICATOR {
            get {
                return ResourceManager.GetString("SystemJournalEventGroup_EMPTY_INDICATOR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fehler ähnelt.
        /// </summary>
        internal static string SystemJournalEventGroup_ERROR {
            get {
                return ResourceManager.GetString("SystemJournalEventGroup_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Hygienehinweis ähnelt.
        /// </summary>
        internal static string SystemJournalEventGroup_HYGIENE_WARNING {
            get {
                return ResourceManager.GetString("SystemJournalEventGroup_HYGIENE_WARNING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Info ähnelt.
        /// </summary>
        internal static string SystemJournalEventGroup_INFO {
            get {
                return ResourceManager.GetString("SystemJournalEventGroup_INFO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Interventionsbuchung ähnelt.
        /// </summary>
        internal static string SystemJournalEventGroup_INTERVENTION_BOOKING {
            get {
                return ResourceManager.GetString("SystemJournalEventGroup_INTERVENTION_BOOKING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ungültig ähnelt.
        /// </summary>
        internal static string SystemJournalEventGroup_INVALID {
            get {
                // This names the journal group for entries that could not be assigned to a valid
                // group. It is still a real key and must exist in each resource set.
                return ResourceManager.GetString("SystemJournalEventGroup_INVALID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fernsteuerung ähnelt.
        /// </summary>
        internal static string SystemJournalEventGroup_REMOTE_CONTROL {
            get {
                return ResourceManager.GetString("SystemJournalEventGroup_REMOTE_CONTROL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Einstellung ähnelt.
        /// </summary>
        internal static string SystemJournalEventGroup_SETTINGS {
            get {
                return ResourceManager.GetString("SystemJournalEventGroup_SETTINGS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Warnung ähnelt.
        /// </summary>
        internal static string SystemJournalEventGroup_WARNING {
            get {
                return ResourceManager.GetString("SystemJournalEventGroup_WARNING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Systemeinstellungen ähnelt.
        /// </summary>
        internal static string SystemSettings {
            get {
                return ResourceManager.GetString("SystemSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tischabräumzeit (Sec) ähnelt.
        /// </summary>
        internal static string TableClearingSeconds {
            get {
                return ResourceManager.GetString("TableClearingSeconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tischkennung Pflicht ähnelt.
        /// </summary>
        internal static string TableObligatory {
            get {
                return ResourceManager.GetString("TableObligatory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wartezeit (Sec) ähnelt.
        /// </summary>
        internal static string TableOffset {
            get {
                return ResourceManager.GetString("TableOffset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tankumschalter ähnelt.
        /// </summary>
        internal static string TankSwitcher {
            get {
                return ResourceManager.GetString("TankSwitcher", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tapste ähnelt.
        /// </summary>
        internal static string Tap {
            get {
                return ResourceManager.GetString("Tap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Mix_Zutat zudosiert ähnelt.
        /// </summary>
        internal static string TapLayoutTypeEnum_MIX_ADDITION_DOSED {
            get {
                return ResourceManager.GetString("TapLayoutTypeEnum_MIX_ADDITION_DOSED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Mix_Zutat manuell zugegeben ähnelt.
        /// </summary>
        internal static string TapLayoutTypeEnum_MIX_ADDITION_MANUAL {
            get {
                return ResourceManager.GetString("TapLayoutTypeEnum_MIX_ADDITION_MANUAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Mix_Hauptzutat ausserhalb der Tastenpools ähnelt.
        /// </summary>
        internal static string TapLayoutTypeEnum_MIX_MAIN_INGEDIENT {
            get {
                // The key spells INGEDIENT, while the next key spells INGREDIENT. Each key must
                // match its own resource name.
                return ResourceManager.GetString("TapLayoutTypeEnum_MIX_MAIN_INGEDIENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Mix_Hauptzutat im Tastenpool ähnelt.
        /// </summary>
        internal static string TapLayoutTypeEnum_MIX_MAIN_TAP_INGREDIENT {
            get {
                return ResourceManager.GetString("TapLayoutTypeEnum_MIX_MAIN_TAP_INGREDIENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Pause ähnelt.
        /// </summary>
        internal static string TapLayoutTypeEnum_PAUSE {
            get {
                return ResourceManager.GetString("TapLayoutTypeEnum_PAUSE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tastenpool ähnelt.
        /// </summary>
        internal static string TapLayoutTypeEnum_TAP_POOL {
            get {
                return ResourceManager.GetString("TapLayoutTypeEnum_TAP_POOL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die TapePool ähnelt.
        /// </summary>
        internal static string TapPool {
            get {
                return ResourceManager.GetString("TapPool", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Call Signale ähnelt.
        /// </summary>
        internal static string TapPoolModeEnum_CALL_SIGNAL {
            get {
                return ResourceManager.GetString("TapPoolModeEnum_CALL_SIGNAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bestellmenge ähnelt.
        /// </summary>
        internal static string TapPoolModeEnum_ORDER_QUANTITY {
            get {
                return ResourceManager.GetString("TapPoolModeEnum_ORDER_QUANTITY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Auffüllen ähnelt.
        /// </summary>
        internal static string TapPoolModeEnum_REFRESH {
            get {
                return ResourceManager.GetString("TapPoolModeEnum_REFRESH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Einzelmenge ähnelt.
        /// </summary>
        internal static string TapPoolModeEnum_SINGLE_QUANTITY {
            get {
                return ResourceManager.GetString("TapPoolModeEnum_SINGLE_QUANTITY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gesamtmenge ähnelt.
        /// </summary>
        internal static string TapPoolModeEnum_TOTAL_QUANTITY {
            get {
                return ResourceManager.GetString("TapPoolModeEnum_TOTAL_QUANTITY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Modus (Tastenpool) ähnelt.
        /// </summary>
        internal static string TapPoolModus {
            get {
                // This is the label for the tap pool mode. Its option texts are the
                // TapPoolModeEnum_ keys.
                return ResourceManager.GetString("TapPoolModus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Es können nur Pools mit einem Durchflussmesser verwendet werden! ähnelt.
        /// </summary>
        internal static string TapPoolMoreThenOneFlowCounter {
            get {
                return ResourceManager.GetString("TapPoolMoreThenOneFlowCounter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Mit Teilmengen ähnelt.
        /// </summary>
        internal static string TapPoolsDetailed {
            get {
                return ResourceManager.GetString("TapPoolsDetailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tastenpools einzeln ähnelt.
        /// </summary>
        internal static string TapPoolsSeparate {
            get {
                return ResourceManager.GetString("TapPoolsSeparate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Startverhalten der Taste ähnelt.
        /// </summary>
        internal static string TapStartMode {
            get {
                // This is the label for the tap start mode. Its options are the TapStartModeEnum_
                // keys.
                return ResourceManager.GetString("TapStartMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Immer sofort starten ähnelt.
        /// </summary>
        internal static string TapStartModeEnum_IMMER_SOFORT_STARTEN {
            get {
                return ResourceManager.GetString("TapStartModeEnum_IMMER_SOFORT_STARTEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Mit Start-Button starten ähnelt.
        /// </summary>
        internal static string TapStartModeEnum_MIT_START_BUTTON {
            get {
                return ResourceManager.GetString("TapStartModeEnum_MIT_START_BUTTON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tara ähnelt.
        /// </summary>
        internal static string Tara {
            get {
                return ResourceManager.GetString("Tara", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Taste auf Hauptmodul verwenden ähnelt.
        /// </summary>
        internal static string TasteAufHauptmodul {
            get {
                return ResourceManager.GetString("TasteAufHauptmodul", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tasten ähnelt.
        /// </summary>
        internal static string Tasten {
            get {
                return ResourceManager.GetString("Tasten", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tastendarstellung ähnelt.
        /// </summary>
        internal static string Tastendarstellung {
            get {
                // This is the label for the button layout. Its option texts are the
                // Tastendarstellung keys that follow.
                return ResourceManager.GetString("Tastendarstellung", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Einspaltig ähnelt.
        /// </summary>
        internal static string TastendarstellungEinspaltig {
            get {
                return ResourceManager.GetString("TastendarstellungEinspaltig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Einspaltig groß ähnelt.
        /// </summary>
        internal static string TastendarstellungEinspaltigGross {
            get {
                return ResourceManager.GetString("TastendarstellungEinspaltigGross", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Zweispaltig ähnelt.
        /// </summary>
        internal static string TastendarstellungZweispaltig {
            get {
                return ResourceManager.GetString("TastendarstellungZweispaltig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Zweispaltig groß ähnelt.
        /// </summary>
        internal static string TastendarstellungZweispaltigGross {
            get {
                return ResourceManager.GetString("TastendarstellungZweispaltigGross", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tastenfarbe ähnelt.
        /// </summary>
        internal static string Tastenfarbe {
            get {
                return ResourceManager.GetString("Tastenfarbe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Immer anzeigen ähnelt.
        /// </summary>
        internal static string TastenfreigabeEnum_ALWAYS {
            get {
                return ResourceManager.GetString("TastenfreigabeEnum_ALWAYS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Anzeige bei Einzelausschank ähnelt.
        /// </summary>
        internal static string TastenfreigabeEnum_DEBITLOCK {
            get {
                return ResourceManager.GetString("TastenfreigabeEnum_DEBITLOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Standard ähnelt.
        /// </summary>
        internal static string TastenfreigabeEnum_STANDARD {
            get {
                // This key and Standard show the same text in this language, yet they are looked
                // up separately, so changing one leaves the other as it is.
                return ResourceManager.GetString("TastenfreigabeEnum_STANDARD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Team ähnelt.
        /// </summary>
        internal static string Team {
            get {
                return ResourceManager.GetString("Team", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die TempSensor ähnelt.
        /// </summary>
        internal static string TemperatureSensor {
            get {
                return ResourceManager.GetString("TemperatureSensor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die TempSensoren ähnelt.
        /// </summary>
        internal static string TemperatureSensors {
            get {
                return ResourceManager.GetString("TemperatureSensors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Vorlage ähnelt.
        /// </summary>
        internal static string Template {
            get {
                return ResourceManager.GetString("Template", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Dispenserinformation ähnelt.
        /// </summary>
        internal static string TemplateDispencer {
            get {
                return ResourceManager.GetString("TemplateDispencer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wenn vorhanden, enthält eine Textdatei die ausführliche Information über die Travel Mate. ähnelt.
        /// </summary>
        internal static string TemplateDispencerData {
            get {
                // This text is shown as it is, and its wording is independent of the key name
                // TemplateDispencerData.
                return ResourceManager.GetString("TemplateDispencerData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Standardtext-{}&lt;Feld-anzeigen&gt;. ähnelt.
        /// </summary>
        internal static string TempSenDefaultTxt {
            get {
                // The text holds an empty {} pair. If the text goes through string.Format, that
                // pair throws a FormatException, so the text is shown as it is or filled by
                // replacement.
                return ResourceManager.GetString("TempSenDefaultTxt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Abschlusskennung ähnelt.
        /// </summary>
        internal static string TerminationSet {
            get {
                return ResourceManager.GetString("TerminationSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Testversion ähnelt.
        /// </summary>
        internal static string Testversion {
            get {
                return ResourceManager.GetString("Testversion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Beschriftung ähnelt.
        /// </summary>
        internal static string Text {
            get {
                return ResourceManager.GetString("Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Verzögerung ähnelt.
        /// </summary>
        internal static string TextMessageType_DELAY {
            get {
                return ResourceManager.GetString("TextMessageType_DELAY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Error-Meldung ähnelt.
        /// </summary>
        internal static string TextMessageType_ERROR {
            get {
                return ResourceManager.GetString("TextMessageType_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Keine Meldung ähnelt.
        /// </summary>
        internal static string TextMessageType_NO_SUCCESS {
            get {
                return ResourceManager.GetString("TextMessageType_NO_SUCCESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Anfrage ähnelt.
        /// </summary>
        internal static string TextMessageType_REQUEST {
            get {
                return ResourceManager.GetString("TextMessageType_REQUEST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Antwort ähnelt.
        /// </summary>
        internal static string TextMessageType_RESPONCE {
            get {
                // The key uses the spelling RESPONCE. The resource entry must carry the same name
                // for the lookup to succeed.
                return ResourceManager.GetString("TextMessageType_RESPONCE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gesuchte Daten ähnelt.
        /// </summary>
        internal static string TextMessageType_SUCCESS {
            get {
                return ResourceManager.GetString("TextMessageType_SUCCESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Getränkegruppe wird verwendet. ähnelt.
        /// </summary>
        internal static string ThingsUsingBeverageGroup {
            get {
                return ResourceManager.GetString("ThingsUsingBeverageGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Folgende Komponenten verwenden diese Getränkegruppen ähnelt.
        /// </summary>
        internal static string ThingsUsingProductGroups {
            get {
                return ResourceManager.GetString("ThingsUsingProductGroups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Eintrag wurde gelöscht! ähnelt.
        /// </summary>
        internal static string ThingWasDeletet {
            get {
                // The key is spelled Deletet. Changing it on only one side, the code or the
                // resource, makes the lookup return null.
                return ResourceManager.GetString("ThingWasDeletet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die drei Monate ähnelt.
        /// </summary>
        internal static string ThreeMonth {
            get {
                return ResourceManager.GetString("ThreeMonth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Kippstation ähnelt.
        /// </summary>
        internal static string TiltingStation {
            get {
                return ResourceManager.GetString("TiltingStation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Zeit ähnelt.
        /// </summary>
        internal static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Timeout ähnelt.
        /// </summary>
        internal static string Timelimit {
            get {
                // Timelimit and Timeout currently show the same text, but they are separate keys
                // and each language can translate them differently.
                return ResourceManager.GetString("Timelimit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Zeitgesteuert in Liter ähnelt.
        /// </summary>
        internal static string TimeLiter {
            get {
                return ResourceManager.GetString("TimeLiter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Timeout ähnelt.
        /// </summary>
        internal static string Timeout {
            get {
                return ResourceManager.GetString("Timeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gestartet ähnelt.
        /// </summary>
        internal static string TimeStarted {
            get {
                return ResourceManager.GetString("TimeStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gestoppt ähnelt.
        /// </summary>
        internal static string TimeStopped {
            get {
                return ResourceManager.GetString("TimeStopped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Einsatzzeit ähnelt.
        /// </summary>
        internal static string TimeToUseProgramm {
            get {
                return ResourceManager.GetString("TimeToUseProgramm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Zeitzone ähnelt.
        /// </summary>
        internal static string TimeZone {
            get {
                return ResourceManager.GetString("TimeZone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tischkennung ähnelt.
        /// </summary>
        internal static string Tischkennung {
            get {
                return ResourceManager.GetString("Tischkennung", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die ObsaTra ist im CashMode. Aktivieren Sie zuerst im taltanor Tool, Eigenschaften..Tischabräumen..Tischabr.deaktiv. ähnelt.
        /// </summary>
        internal static string ToCashWarining01 {
            get {
                // This text and ToCashWarining02 are two halves of one message. They are shown
                // together in order, and the second one starts in lower case.
                return ResourceManager.GetString("ToCashWarining01", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die und löschen Sie den Peak-AddOn-Schlüssel, falls vorhanden. ähnelt.
        /// </summary>
        internal static string ToCashWarining02 {
            get {
                // This is the continuation of ToCashWarining01 and reads correctly only after it.
                return ResourceManager.GetString("ToCashWarining02", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Toleranz ähnelt.
        /// </summary>
        internal static string Tolerance {
            get {
                return ResourceManager.GetString("Tolerance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Symbolleiste ähnelt.
        /// </summary>
        internal static string Toolbar {
            get {
                return ResourceManager.GetString("Toolbar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Leitungsvolumen gesamt ähnelt.
        /// </summary>
        internal static string TotalLineVolume {
            get {
                return ResourceManager.GetString("TotalLineVolume", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Transportprotokoll ähnelt.
        /// </summary>
        internal static string Transportprotokoll {
            get {
                return ResourceManager.GetString("Transportprotokoll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Schwelle für niedrigen Impuls/Sek. ähnelt.
        /// </summary>
        internal static string TresholdLowImpPerSec {
            get {
                return ResourceManager.GetString("TresholdLowImpPerSec", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Typ ähnelt.
        /// </summary>
        internal static string Typ {
            get {
                return ResourceManager.GetString("Typ", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die UltraLight-Layout ähnelt.
        /// </summary>
        internal static string UltraLightEditor {
            get {
                return ResourceManager.GetString("UltraLightEditor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Datei ist nicht lesbar. Möchten Sie das Layout trotzdem laden? ähnelt.
        /// </summary>
        internal static string UltralightLayoutNotReadable {
            get {
                return ResourceManager.GetString("UltralightLayoutNotReadable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das aktuelle Layout wurde als UltraLight-Vorlage gespeichert. ähnelt.
        /// </summary>
        internal static string UltraLightTemplateCreated {
            get {
                return ResourceManager.GetString("UltraLightTemplateCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unzugewiesen ähnelt.
        /// </summary>
        internal static string Unallocated {
            get {
                return ResourceManager.GetString("Unallocated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Buhcungsliste mit Zeit ähnelt.
        /// </summary>
        internal static string UnauthDrawingsEnum_LIST_TIME {
            get {
                // The text here reads "Buhcungsliste". The displayed wording comes from the
                // resource file, not from this property.
                return ResourceManager.GetString("UnauthDrawingsEnum_LIST_TIME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Keine Buchungsliste ähnelt.
        /// </summary>
        internal static string UnauthDrawingsEnum_NO_LIST {
            get {
                return ResourceManager.GetString("UnauthDrawingsEnum_NO_LIST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Buchungslistenfunktion ist nicht aktiv ähnelt.
        /// </summary>
        internal static string UnauthDrawingsEnum_NOT_ACTIVE {
            get {
                return ResourceManager.GetString("UnauthDrawingsEnum_NOT_ACTIVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Buhcungsartikelliste ähnelt.
        /// </summary>
        internal static string UnauthDrawingsEnum_SUM_ARTICLE {
            get {
                // The displayed wording comes from the resource file. Correcting the text there
                // does not affect the key.
                return ResourceManager.GetString("UnauthDrawingsEnum_SUM_ARTICLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Nicht autorisierte Entnahme ähnelt.
        /// </summary>
        internal static string UnauthorizedDrawing {
            get {
                return ResourceManager.GetString("UnauthorizedDrawing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Nicht autorisierte Modulaktivität ähnelt.
        /// </summary>
        internal static string UnauthorizedTapActivity {
            get {
                return ResourceManager.GetString("UnauthorizedTapActivity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unerwarteter Fehler ähnelt.
        /// </summary>
        internal static string UnexpectedError {
            get {
                return ResourceManager.GetString("UnexpectedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Uniposfiliale ähnelt.
        /// </summary>
        internal static string UniposBranchcode {
            get {
                return ResourceManager.GetString("UniposBranchcode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Maßeinheit ähnelt.
        /// </summary>
        internal static string Unit {
            get {
                return ResourceManager.GetString("Unit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unbekannt ähnelt.
        /// </summary>
        internal static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unbekannter Artikel. Bitte ziehen Sie den Artikel in dies Artikelverzeichnis und zuweisen ähnelt.
        /// </summary>
        internal static string UnknownArticle {
            get {
                return ResourceManager.GetString("UnknownArticle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unbekannte Event-Id: {0} ähnelt.
        /// </summary>
        internal static string UnknownEventId {
            get {
                // The {0} placeholder is filled through string.Format with the event id. With no
                // argument, string.Format throws a FormatException.
                return ResourceManager.GetString("UnknownEventId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Der Zugangscode ist zu einfach und wird als unsicher abgelehnt. Zugangscodes von 1111, 1234 usw. funktionieren nicht. ähnelt.
        /// </summary>
        internal static string UnsafeAccesscode {
            get {
                // The example codes are part of the displayed message. They are not checked by
                // this property.
                return ResourceManager.GetString("UnsafeAccesscode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die bis ähnelt.
        /// </summary>
        internal static string Until {
            get {
                return ResourceManager.GetString("Until", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die am: ähnelt.
        /// </summary>
        internal static string UntilDate {
            get {
                return ResourceManager.GetString("UntilDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Freie Credits ähnelt.
        /// </summary>
        internal static string UnusedCredits {
            get {
                return ResourceManager.GetString("UnusedCredits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Freie Credits für die Gruppe:{Gruppenbezeichnung} ähnelt.
        /// </summary>
        internal static string UnusedCreditsUser {
            get {
                // The braces hold a name rather than an index. Passing this text to string.Format
                // throws a FormatException, so the group name has to be put in by plain string
                // replacement.
                return ResourceManager.GetString("UnusedCreditsUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Nicht verwendete Produktbilder ähnelt.
        /// </summary>
        internal static string UnusedImages {
            get {
                return ResourceManager.GetString("UnusedImages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Update wird geladen. Möchten Sie jetzt installiert werden? ähnelt.
        /// </summary>
        internal static string UpdateAskInstall {
            get {
                return ResourceManager.GetString("UpdateAskInstall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Datei wird heruntergeladen ähnelt.
        /// </summary>
        internal static string UpdateDownloading {
            get {
                return ResourceManager.GetString("UpdateDownloading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die {}&lt;Update fehlgeschlagen, keine Internetverbindung?&gt; ähnelt.
        /// </summary>
        internal static string UpdateFailed {
            get {
                // The text holds an empty {} pair. If the text goes through string.Format, that
                // pair throws a FormatException.
                return ResourceManager.GetString("UpdateFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Zurzeit steht keine neuere Version zur Installation bereit. ähnelt.
        /// </summary>
        internal static string UpdateFound {
            get {
                // The key name says "found", but the text reports that no newer version is
                // available. Callers should choose the key by the text it returns, not by its
                // name.
                return ResourceManager.GetString("UpdateFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die UpdateKeysAdditionRatio ähnelt.
        /// </summary>
        internal static string UpdateKeysAdditionRatio {
            get {
                return ResourceManager.GetString("UpdateKeysAdditionRatio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die ObsaTra hat keine Netzwerkanbindung. ähnelt.
        /// </summary>
        internal static string UpdateNoConnection {
            get {
                return ResourceManager.GetString("UpdateNoConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Jetzt aktualisieren ähnelt.
        /// </summary>
        internal static string UpdateNow {
            get {
                return ResourceManager.GetString("UpdateNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die {} &lt;Update online&gt;} ähnelt.
        /// </summary>
        internal static string UpdateOnline {
            get {
                // The text holds brace characters that do not form a format item. If the text goes
                // through string.Format, they throw a FormatException.
                return ResourceManager.GetString("UpdateOnline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Soll die ObsaTra erneuert werden? ähnelt.
        /// </summary>
        internal static string UpdateObsatraOrDisplay {
            get {
                return ResourceManager.GetString("UpdateObsatraOrDisplay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die zeitgesteuert (vom Hauptmodul ausgehend) ähnelt.
        /// </summary>
        internal static string UpdateTimed {
            get {
                return ResourceManager.GetString("UpdateTimed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Upload ähnelt.
        /// </summary>
        internal static string Upload {
            get {
                return ResourceManager.GetString("Upload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sichere zusätzliche Daten (Bediener, Bediener-Codes) ähnelt.
        /// </summary>
        internal static string UploadData {
            get {
                return ResourceManager.GetString("UploadData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Upload beendet ähnelt.
        /// </summary>
        internal static string UploadDone {
            get {
                return ResourceManager.GetString("UploadDone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Upload gescheitert ähnelt.
        /// </summary>
        internal static string UploadFailed {
            get {
                return ResourceManager.GetString("UploadFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die UploadLog ähnelt.
        /// </summary>
        internal static string UploadLog {
            get {
                return ResourceManager.GetString("UploadLog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Upload nicht möglich ähnelt.
        /// </summary>
        internal static string UploadNotPossible {
            get {
                return ResourceManager.GetString("UploadNotPossible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Upload zu IP ähnelt.
        /// </summary>
        internal static string UploadToIp {
            get {
                return ResourceManager.GetString("UploadToIp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Url ähnelt.
        /// </summary>
        internal static string Url {
            get {
                return ResourceManager.GetString("Url", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Für alle Getränke ähnelt.
        /// </summary>
        internal static string UseAsMainProduct {
            get {
                return ResourceManager.GetString("UseAsMainProduct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Als Mixpartner zugewiesen ähnelt.
        /// </summary>
        internal static string UsedAsMixPartner {
            get {
                return ResourceManager.GetString("UsedAsMixPartner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bezeichnung aus Artikelverzeichnis ähnelt.
        /// </summary>
        internal static string UseDescription {
            get {
                return ResourceManager.GetString("UseDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Auf den folgenden Tastenpools und Darstellungen ähnelt.
        /// </summary>
        internal static string UsedInModul {
            get {
                return ResourceManager.GetString("UsedInModul", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Von Verwaltung verwenden ähnelt.
        /// </summary>
        internal static string UseGlobalSettings {
            get {
                return ResourceManager.GetString("UseGlobalSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Für alle Benutzergruppen ähnelt.
        /// </summary>
        internal static string UseLockGroupForAllUserGroups {
            get {
                return ResourceManager.GetString("UseLockGroupForAllUserGroups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Passwort verwenden ähnelt.
        /// </summary>
        internal static string UsePassword {
            get {
                return ResourceManager.GetString("UsePassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Optional. ähnelt.
        /// </summary>
        internal static string UsePasswordInfo {
            get {
                return ResourceManager.GetString("UsePasswordInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Benutzer ähnelt.
        /// </summary>
        internal static string User {
            get {
                return ResourceManager.GetString("User", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Nicht zugelässiger Benutzer. ähnelt.
        /// </summary>
        internal static string UserDisallowed {
            get {
                // The displayed text is taken from the resource file unchanged. The lookup depends
                // only on the key, not on the text.
                return ResourceManager.GetString("UserDisallowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Benutzergruppe ähnelt.
        /// </summary>
        internal static string UserGroup {
            get {
                // This is the label for the user group. Its options are the UserGroupEnum_ keys.
                return ResourceManager.GetString("UserGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Admin ähnelt.
        /// </summary>
        internal static string UserGroupEnum_ADMIN {
            get {
                return ResourceManager.GetString("UserGroupEnum_ADMIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Alle ähnelt.
        /// </summary>
        internal static string UserGroupEnum_ALL {
            get {
                return ResourceManager.GetString("UserGroupEnum_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Automatik ähnelt.
        /// </summary>
        internal static string UserGroupEnum_AUTOMATIC {
            get {
                return ResourceManager.GetString("UserGroupEnum_AUTOMATIC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Frühstück ähnelt.
        /// </summary>
        internal static string UserGroupEnum_BREAKFAST {
            get {
                return ResourceManager.GetString("UserGroupEnum_BREAKFAST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Reinigung ähnelt.
        /// </summary>
        internal static string UserGroupEnum_CLEANING {
            get {
                // This key shares its text with SystemJournalEventGroup_CLEANING but is resolved
                // on its own.
                return ResourceManager.GetString("UserGroupEnum_CLEANING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Kellner mit Guthabenbuchung ähnelt.
        /// </summary>
        internal static string UserGroupEnum_CREDIT_WAITER {
            get {
                return ResourceManager.GetString("UserGroupEnum_CREDIT_WAITER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Kellner ohne Guthabenbuchung ähnelt.
        /// </summary>
        internal static string UserGroupEnum_DEBIT_WAITER {
            get {
                return ResourceManager.GetString("UserGroupEnum_DEBIT_WAITER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Verwalter ähnelt.
        /// </summary>
        internal static string UserGroupEnum_MANAGER {
            get {
                return ResourceManager.GetString("UserGroupEnum_MANAGER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Zahlung ähnelt.
        /// </summary>
        internal static string UserGroupEnum_PAYMENT {
            get {
                return ResourceManager.GetString("UserGroupEnum_PAYMENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Kellner mit Vorgabebuchung ähnelt.
        /// </summary>
        internal static string UserGroupEnum_PREDRAW_WAITER {
            get {
                return ResourceManager.GetString("UserGroupEnum_PREDRAW_WAITER", resourceCulture);
            }
        }
    }
}
