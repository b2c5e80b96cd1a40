namespace ObsaTra {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal partial class Ausgabetexte {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Ausgabetexte() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ObsaTra.Ausgabetexte", typeof(Ausgabetexte).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string @_ {
            get => ResourceManager.GetString("<", resourceCulture);
        }

        internal static string __ {
            get => ResourceManager.GetString("--", resourceCulture);
        }

        internal static string AbortImport {
            get => ResourceManager.GetString("AbortImport", resourceCulture);
        }

        internal static string Abrechnungsgruppe {
            get => ResourceManager.GetString("Abrechnungsgruppe", resourceCulture);
        }

        internal static string AccessCode {
            get => ResourceManager.GetString("AccessCode", resourceCulture);
        }

        internal static string Action {
            get => ResourceManager.GetString("Action", resourceCulture);
        }

        internal static string Active {
            get => ResourceManager.GetString("Active", resourceCulture);
        }

        internal static string ActiveTime {
            get => ResourceManager.GetString("ActiveTime", resourceCulture);
        }

        internal static string Add {
            get => ResourceManager.GetString("Add", resourceCulture);
        }

        internal static string AdditionalCanNodeObjectsFound {
            get => ResourceManager.GetString("AdditionalCanNodeObjectsFound", resourceCulture);
        }

        internal static string AdditionalFilterOff {
            get => ResourceManager.GetString("AdditionalFilterOff", resourceCulture);
        }

        internal static string AdditionalFilterOn {
            get => ResourceManager.GetString("AdditionalFilterOn", resourceCulture);
        }

        internal static string AdditionalParams {
            get => ResourceManager.GetString("AdditionalParams", resourceCulture);
        }

        internal static string AdditionalSettings {
            get => ResourceManager.GetString("AdditionalSettings", resourceCulture);
        }

        internal static string AdditionalText {
            get => ResourceManager.GetString("AdditionalText", resourceCulture);
        }

        internal static string AdditionalValidArticles {
            get => ResourceManager.GetString("AdditionalValidArticles", resourceCulture);
        }

        internal static string AdditionalValvesFunction {
            get => ResourceManager.GetString("AdditionalValvesFunction", resourceCulture);
        }

        internal static string Address {
            get => ResourceManager.GetString("Address", resourceCulture);
        }

        internal static string AdjustedTara {
            get => ResourceManager.GetString("AdjustedTara", resourceCulture);
        }

        internal static string Adjustment {
            get => ResourceManager.GetString("Adjustment", resourceCulture);
        }

        internal static string Aeration {
            get => ResourceManager.GetString("Aeration", resourceCulture);
        }

        internal static string AgeRestriction {
            get => ResourceManager.GetString("AgeRestriction", resourceCulture);
        }

        internal static string Aktiv {
            get => ResourceManager.GetString("Aktiv", resourceCulture);
        }

        internal static string Aktualisierungsintervall {
            get => ResourceManager.GetString("Aktualisierungsintervall", resourceCulture);
        }

        internal static string All {
            get => ResourceManager.GetString("All", resourceCulture);
        }

        internal static string AllAvailable {
            get => ResourceManager.GetString("AllAvailable", resourceCulture);
        }

        internal static string AllDebitToCash {
            get => ResourceManager.GetString("AllDebitToCash", resourceCulture);
        }

        internal static string AllImagesInUse {
            get => ResourceManager.GetString("AllImagesInUse", resourceCulture);
        }

        internal static string AllLocks {
            get => ResourceManager.GetString("AllLocks", resourceCulture);
        }

        internal static string AllowedForUsers {
            get => ResourceManager.GetString("AllowedForUsers", resourceCulture);
        }

        internal static string AllowedTableRanges {
            get => ResourceManager.GetString("AllowedTableRanges", resourceCulture);
        }

        internal static string AllowedTableRangesValues {
            get => ResourceManager.GetString("AllowedTableRangesValues", resourceCulture);
        }

        internal static string AllowedTableRangesValuesEProtokoll {
            get => ResourceManager.GetString("AllowedTableRangesValuesEProtokoll", resourceCulture);
        }

        internal static string AlreadyUsed {
            get => ResourceManager.GetString("AlreadyUsed", resourceCulture);
        }

        internal static string Always {
            get => ResourceManager.GetString("Always", resourceCulture);
        }

        internal static string Amount {
            get => ResourceManager.GetString("Amount", resourceCulture);
        }

        internal static string AndMoreEntrys {
            get => ResourceManager.GetString("AndMoreEntrys", resourceCulture);
        }

        internal static string AnotherTypeExpeced {
            get => ResourceManager.GetString("AnotherTypeExpeced", resourceCulture);
        }

        internal static string AntwortBytes {
            get => ResourceManager.GetString("AntwortBytes", resourceCulture);
        }

        internal static string AntwortTimeout {
            get => ResourceManager.GetString("AntwortTimeout", resourceCulture);
        }

        internal static string AnzahlZähler {
            get => ResourceManager.GetString("AnzahlZähler", resourceCulture);
        }

        internal static string AnzeigedisplayEnum_ALLE_DISPLAYS {
            get => ResourceManager.GetString("AnzeigedisplayEnum_ALLE_DISPLAYS", resourceCulture);
        }

        internal static string AnzeigedisplayEnum_KONFIGURIERTE_DISPLAYS {
            get => ResourceManager.GetString("AnzeigedisplayEnum_KONFIGURIERTE_DISPLAYS", resourceCulture);
        }

        internal static string API_Device {
            get => ResourceManager.GetString("API_Device", resourceCulture);
        }

        internal static string API_Location {
            get => ResourceManager.GetString("API_Location", resourceCulture);
        }

        internal static string API_Operator {
            get => ResourceManager.GetString("API_Operator", resourceCulture);
        }

        internal static string Application {
            get => ResourceManager.GetString("Application", resourceCulture);
        }

        internal static string ApplyData {
            get => ResourceManager.GetString("ApplyData", resourceCulture);
        }

        internal static string ApplySettingsToAllBeverageLines {
            get => ResourceManager.GetString("ApplySettingsToAllBeverageLines", resourceCulture);
        }

        internal static string ApplySettingsToSelectedBeverageLines {
            get => ResourceManager.GetString("ApplySettingsToSelectedBeverageLines", resourceCulture);
        }

        internal static string ApplyToModuls {
            get => ResourceManager.GetString("ApplyToModuls", resourceCulture);
        }

        internal static string ApplyToModulsDone {
            get => ResourceManager.GetString("ApplyToModulsDone", resourceCulture);
        }

        internal static string AppSpecialFunctions {
            get => ResourceManager.GetString("AppSpecialFunctions", resourceCulture);
        }

        internal static string AquastopAmountSodaL {
            get => ResourceManager.GetString("AquastopAmountSodaL", resourceCulture);
        }

        internal static string AquastopAmountWaterL {
            get => ResourceManager.GetString("AquastopAmountWaterL", resourceCulture);
        }

        internal static string Article {
            get => ResourceManager.GetString("Article", resourceCulture);
        }

        internal static string ArticleImageSwitchToArticle {
            get => ResourceManager.GetString("ArticleImageSwitchToArticle", resourceCulture);
        }

        internal static string ArticleImageSwitchToImage {
            get => ResourceManager.GetString("ArticleImageSwitchToImage", resourceCulture);
        }

        internal static string ArticleList {
            get => ResourceManager.GetString("ArticleList", resourceCulture);
        }

        internal static string ArticleSettleTime {
            get => ResourceManager.GetString("ArticleSettleTime", resourceCulture);
        }

        internal static string ArticleWorkingState {
            get => ResourceManager.GetString("ArticleWorkingState", resourceCulture);
        }

        internal static string ArticlPresentation {
            get => ResourceManager.GetString("ArticlPresentation", resourceCulture);
        }

        internal static string ArtikelImportieren {
            get => ResourceManager.GetString("ArtikelImportieren", resourceCulture);
        }

        internal static string Artikeltrennung {
            get => ResourceManager.GetString("Artikeltrennung", resourceCulture);
        }

        internal static string AskAmount {
            get => ResourceManager.GetString("AskAmount", resourceCulture);
        }

        internal static string AskApplyCleaningStepsToAllBeverageLines {
            get => ResourceManager.GetString("AskApplyCleaningStepsToAllBeverageLines", resourceCulture);
        }

        internal static string AskApplyToDelete {
            get => ResourceManager.GetString("AskApplyToDelete", resourceCulture);
        }

        internal static string AskApplyToModuls {
            get => ResourceManager.GetString("AskApplyToModuls", resourceCulture);
        }

        internal static string AskApplyToOtherModuls {
            get => ResourceManager.GetString("AskApplyToOtherModuls", resourceCulture);
        }

        internal static string AskChangeProductCode {
            get => ResourceManager.GetString("AskChangeProductCode", resourceCulture);
        }

        internal static string AskCreateDuplicateCanNode {
            get => ResourceManager.GetString("AskCreateDuplicateCanNode", resourceCulture);
        }

        internal static string AskDelete {
            get => ResourceManager.GetString("AskDelete", resourceCulture);
        }

        internal static string AskDownloadData {
            get => ResourceManager.GetString("AskDownloadData", resourceCulture);
        }

        internal static string AskEmptyMessageRepeatToZero {
            get => ResourceManager.GetString("AskEmptyMessageRepeatToZero", resourceCulture);
        }

        internal static string AskFileReplace {
            get => ResourceManager.GetString("AskFileReplace", resourceCulture);
        }

        internal static string AskStartErrorFix {
            get => ResourceManager.GetString("AskStartErrorFix", resourceCulture);
        }

        internal static string AskSubscribeBarrelLines {
            get => ResourceManager.GetString("AskSubscribeBarrelLines", resourceCulture);
        }

        internal static string AskSubscribeCanSensor {
            get => ResourceManager.GetString("AskSubscribeCanSensor", resourceCulture);
        }

        internal static string AskSubscribeFailureInput {
            get => ResourceManager.GetString("AskSubscribeFailureInput", resourceCulture);
        }

        internal static string AskToExecuteDirectUpdate {
            get => ResourceManager.GetString("AskToExecuteDirectUpdate", resourceCulture);
        }

        internal static string AskToExecuteUpdate {
            get => ResourceManager.GetString("AskToExecuteUpdate", resourceCulture);
        }

        internal static string AskToExecuteUpdateHX2 {
            get => ResourceManager.GetString("AskToExecuteUpdateHX2", resourceCulture);
        }

        internal static string AskUniqueArticle {
            get => ResourceManager.GetString("AskUniqueArticle", resourceCulture);
        }

        internal static string AskUploadLog {
            get => ResourceManager.GetString("AskUploadLog", resourceCulture);
        }

        internal static string Assigned {
            get => ResourceManager.GetString("Assigned", resourceCulture);
        }

        internal static string Assignment {
            get => ResourceManager.GetString("Assignment", resourceCulture);
        }

        internal static string AssociatedDisplay {
            get => ResourceManager.GetString("AssociatedDisplay", resourceCulture);
        }

        internal static string Ausgabeart {
            get => ResourceManager.GetString("Ausgabeart", resourceCulture);
        }

        internal static string Authentifizierung {
            get => ResourceManager.GetString("Authentifizierung", resourceCulture);
        }

        internal static string AutoBilling {
            get => ResourceManager.GetString("AutoBilling", resourceCulture);
        }

        internal static string AutoCleanerConfigOnlyOnePerModule {
            get => ResourceManager.GetString("AutoCleanerConfigOnlyOnePerModule", resourceCulture);
        }

        internal static string AutomaticBillingGroup {
            get => ResourceManager.GetString("AutomaticBillingGroup", resourceCulture);
        }

        internal static string AutomaticReverse {
            get => ResourceManager.GetString("AutomaticReverse", resourceCulture);
        }

        internal static string AutomaticObsaTraSearchRunning {
            get => ResourceManager.GetString("AutomaticObsaTraSearchRunning", resourceCulture);
        }

        internal static string AutomatisierteReinigung {
            get => ResourceManager.GetString("AutomatisierteReinigung", resourceCulture);
        }

        internal static string AutoUpdateDirect {
            get => ResourceManager.GetString("AutoUpdateDirect", resourceCulture);
        }

        internal static string AutoUpdateNormal {
            get => ResourceManager.GetString("AutoUpdateNormal", resourceCulture);
        }

        internal static string AutoUpdateTransferred {
            get => ResourceManager.GetString("AutoUpdateTransferred", resourceCulture);
        }

        internal static string AuxValvesAssignment {
            get => ResourceManager.GetString("AuxValvesAssignment", resourceCulture);
        }

        internal static string Available {
            get => ResourceManager.GetString("Available", resourceCulture);
        }

        internal static string AvailableArticles {
            get => ResourceManager.GetString("AvailableArticles", resourceCulture);
        }

        internal static string Average {
            get => ResourceManager.GetString("Average", resourceCulture);
        }

        internal static string BackgroundImage {
            get => ResourceManager.GetString("BackgroundImage", resourceCulture);
        }

        internal static string Bar {
            get => ResourceManager.GetString("Bar", resourceCulture);
        }

        internal static string BarPerDay {
            get => ResourceManager.GetString("BarPerDay", resourceCulture);
        }

        internal static string Barrel_Switcher_3141_Sw1_Dip1_Off {
            get => ResourceManager.GetString("Barrel_Switcher_3141_Sw1_Dip1_Off", resourceCulture);
        }

        internal static string Barrel_Switcher_3141_Sw1_Dip1_On {
            get => ResourceManager.GetString("Barrel_Switcher_3141_Sw1_Dip1_On", resourceCulture);
        }

        internal static string Barrel_Switcher_3141_Sw1_Dip2_Off {
            get => ResourceManager.GetString("Barrel_Switcher_3141_Sw1_Dip2_Off", resourceCulture);
        }

        internal static string Barrel_Switcher_3141_Sw1_Dip2_On {
            get => ResourceManager.GetString("Barrel_Switcher_3141_Sw1_Dip2_On", resourceCulture);
        }

        internal static string Barrel_Switcher_3141_Sw2_Dip1_Off {
            get => ResourceManager.GetString("Barrel_Switcher_3141_Sw2_Dip1_Off", resourceCulture);
        }

        internal static string Barrel_Switcher_3141_Sw2_Dip1_On {
            get => ResourceManager.GetString("Barrel_Switcher_3141_Sw2_Dip1_On", resourceCulture);
        }

        internal static string Barrel_Switcher_3141_Sw2_Dip2_Off {
            get => ResourceManager.GetString("Barrel_Switcher_3141_Sw2_Dip2_Off", resourceCulture);
        }

        internal static string Barrel_Switcher_3141_Sw2_Dip2_On {
            get => ResourceManager.GetString("Barrel_Switcher_3141_Sw2_Dip2_On", resourceCulture);
        }

        internal static string BarrelLineCount {
            get => ResourceManager.GetString("BarrelLineCount", resourceCulture);
        }

        internal static string BarrelLineDescription {
            get => ResourceManager.GetString("BarrelLineDescription", resourceCulture);
        }

        internal static string BaseLoadNumber {
            get => ResourceManager.GetString("BaseLoadNumber", resourceCulture);
        }

        internal static string BaseLoadSwitchingTime {
            get => ResourceManager.GetString("BaseLoadSwitchingTime", resourceCulture);
        }

        internal static string BaseSettings {
            get => ResourceManager.GetString("BaseSettings", resourceCulture);
        }

        internal static string Baudrate {
            get => ResourceManager.GetString("Baudrate", resourceCulture);
        }

        internal static string Bedienerkennung {
            get => ResourceManager.GetString("Bedienerkennung", resourceCulture);
        }

        internal static string BeepEnabled {
            get => ResourceManager.GetString("BeepEnabled", resourceCulture);
        }

        internal static string Benutzerdefiniert {
            get => ResourceManager.GetString("Benutzerdefiniert", resourceCulture);
        }

        internal static string BeverageGroup {
            get => ResourceManager.GetString("BeverageGroup", resourceCulture);
        }

        internal static string BeverageLine {
            get => ResourceManager.GetString("BeverageLine", resourceCulture);
        }

        internal static string BeverageLineDomainDuplicateDiffers {
            get => ResourceManager.GetString("BeverageLineDomainDuplicateDiffers", resourceCulture);
        }

        internal static string BewareAssignment {
            get => ResourceManager.GetString("BewareAssignment", resourceCulture);
        }

        internal static string BillableKey {
            get => ResourceManager.GetString("BillableKey", resourceCulture);
        }

        internal static string BillingActive {
            get => ResourceManager.GetString("BillingActive", resourceCulture);
        }

        internal static string BillingGrouEnum_ADMIN {
            get => ResourceManager.GetString("BillingGrouEnum_ADMIN", resourceCulture);
        }

        internal static string BillingGrouEnum_BILLING_RELEVANT {
            get => ResourceManager.GetString("BillingGrouEnum_BILLING_RELEVANT", resourceCulture);
        }

        internal static string BillingGrouEnum_CLEANING {
            get => ResourceManager.GetString("BillingGrouEnum_CLEANING", resourceCulture);
        }

        internal static string BillingGrouEnum_DEFAULT {
            get => ResourceManager.GetString("BillingGrouEnum_DEFAULT", resourceCulture);
        }

        internal static string BillingGroup {
            get => ResourceManager.GetString("BillingGroup", resourceCulture);
        }

        internal static string BillingModel {
            get => ResourceManager.GetString("BillingModel", resourceCulture);
        }

        internal static string Bon {
            get => ResourceManager.GetString("Bon", resourceCulture);
        }

        internal static string BonParserCashesArtikelLinesEnum_ONE_LINE {
            get => ResourceManager.GetString("BonParserCashesArtikelLinesEnum_ONE_LINE", resourceCulture);
        }

        internal static string BonParserCashesArtikelLinesEnum_TWO_LINES {
            get => ResourceManager.GetString("BonParserCashesArtikelLinesEnum_TWO_LINES", resourceCulture);
        }

        internal static string BonParserCashesArtikelLinesEnum_TWO_LINES_ONE_TEXT {
            get => ResourceManager.GetString("BonParserCashesArtikelLinesEnum_TWO_LINES_ONE_TEXT", resourceCulture);
        }

        internal static string BonPrint_Cut {
            get => ResourceManager.GetString("BonPrint_Cut", resourceCulture);
        }

        internal static string BonPrint_Duplicate {
            get => ResourceManager.GetString("BonPrint_Duplicate", resourceCulture);
        }

        internal static string BonPrint_On {
            get => ResourceManager.GetString("BonPrint_On", resourceCulture);
        }

        internal static string BonPrint_Prolonged {
            get => ResourceManager.GetString("BonPrint_Prolonged", resourceCulture);
        }

        internal static string Breakfast {
            get => ResourceManager.GetString("Breakfast", resourceCulture);
        }

        internal static string BreakfastAllowed {
            get => ResourceManager.GetString("BreakfastAllowed", resourceCulture);
        }

        internal static string BreakfastMode {
            get => ResourceManager.GetString("BreakfastMode", resourceCulture);
        }

        internal static string Brutto {
            get => ResourceManager.GetString("Brutto", resourceCulture);
        }

        internal static string BtnTapValve {
            get => ResourceManager.GetString("BtnTapValve", resourceCulture);
        }

        internal static string Calibration {
            get => ResourceManager.GetString("Calibration", resourceCulture);
        }

        internal static string CallForConfigData {
            get => ResourceManager.GetString("CallForConfigData", resourceCulture);
        }

        internal static string CanAddress {
            get => ResourceManager.GetString("CanAddress", resourceCulture);
        }

        internal static string Cancel {
            get => ResourceManager.GetString("Cancel", resourceCulture);
        }

        internal static string CanDomain {
            get => ResourceManager.GetString("CanDomain", resourceCulture);
        }

        internal static string CanFailureInput {
            get => ResourceManager.GetString("CanFailureInput", resourceCulture);
        }

        internal static string CanMember {
            get => ResourceManager.GetString("CanMember", resourceCulture);
        }

        internal static string CanNode {
            get => ResourceManager.GetString("CanNode", resourceCulture);
        }

        internal static string CanNodeDeleteMdbSlave {
            get => ResourceManager.GetString("CanNodeDeleteMdbSlave", resourceCulture);
        }

        internal static string CanNodeDeleteUsedInModule {
            get => ResourceManager.GetString("CanNodeDeleteUsedInModule", resourceCulture);
        }

        internal static string CanNodeDoNotTouchFixed {
            get => ResourceManager.GetString("CanNodeDoNotTouchFixed", resourceCulture);
        }

        internal static string CanNodeDoNotTouchInvalid {
            get => ResourceManager.GetString("CanNodeDoNotTouchInvalid", resourceCulture);
        }

        internal static string CanNodeDoNotTouchSet {
            get => ResourceManager.GetString("CanNodeDoNotTouchSet", resourceCulture);
        }

        internal static string CanNodeEditModule {
            get => ResourceManager.GetString("CanNodeEditModule", resourceCulture);
        }

        internal static string CanNodeEnablesCleaner {
            get => ResourceManager.GetString("CanNodeEnablesCleaner", resourceCulture);
        }

        internal static string CanNodeGeneralError {
            get => ResourceManager.GetString("CanNodeGeneralError", resourceCulture);
        }

        internal static string CanNodeRemoved {
            get => ResourceManager.GetString("CanNodeRemoved", resourceCulture);
        }

        internal static string CanNodeSetDoTouch {
            get => ResourceManager.GetString("CanNodeSetDoTouch", resourceCulture);
        }

        internal static string CanNodeTypeEnum_ALIEN_DEVICE {
            get => ResourceManager.GetString("CanNodeTypeEnum_ALIEN_DEVICE", resourceCulture);
        }

        internal static string CanNodeTypeEnum_BUTTUNMODULE {
            get => ResourceManager.GetString("CanNodeTypeEnum_BUTTUNMODULE", resourceCulture);
        }

        internal static string CanNodeTypeEnum_CLEANE_REQUIPMENT {
            get => ResourceManager.GetString("CanNodeTypeEnum_CLEANE_REQUIPMENT", resourceCulture);
        }

        internal static string CanNodeTypeEnum_COPROCESSOR {
            get => ResourceManager.GetString("CanNodeTypeEnum_COPROCESSOR", resourceCulture);
        }

        internal static string CanNodeTypeEnum_DISPLAY_MODULE {
            get => ResourceManager.GetString("CanNodeTypeEnum_DISPLAY_MODULE", resourceCulture);
        }

        internal static string CanNodeTypeEnum_DLST_MODULE_6 {
            get => ResourceManager.GetString("CanNodeTypeEnum_DLST_MODULE_6", resourceCulture);
        }

        internal static string CanNodeTypeEnum_MULTI_MODULE {
            get => ResourceManager.GetString("CanNodeTypeEnum_MULTI_MODULE", resourceCulture);
        }

        internal static string CanNodeTypeEnum_SCALE_MODULE_6610 {
            get => ResourceManager.GetString("CanNodeTypeEnum_SCALE_MODULE_6610", resourceCulture);
        }

        internal static string CanNodeTypeEnum_SCALE_MODULE_6612 {
            get => ResourceManager.GetString("CanNodeTypeEnum_SCALE_MODULE_6612", resourceCulture);
        }

        internal static string CanNodeTypeEnum_VALVE_MODULE_12 {
            get => ResourceManager.GetString("CanNodeTypeEnum_VALVE_MODULE_12", resourceCulture);
        }

        internal static string CanNodeTypeEnum_VALVE_MODULE_6 {
            get => ResourceManager.GetString("CanNodeTypeEnum_VALVE_MODULE_6", resourceCulture);
        }

        internal static string CanTermination {
            get => ResourceManager.GetString("CanTermination", resourceCulture);
        }

        internal static string CashArticleName {
            get => ResourceManager.GetString("CashArticleName", resourceCulture);
        }

        internal static string CashEntryProtocolEnum_E_INTERN {
            get => ResourceManager.GetString("CashEntryProtocolEnum_E_INTERN", resourceCulture);
        }

        internal static string CashEntryProtocolEnum_E_PROTOKOL {
            get => ResourceManager.GetString("CashEntryProtocolEnum_E_PROTOKOL", resourceCulture);
        }

        internal static string CashEntryProtocolEnum_HTTP {
            get => ResourceManager.GetString("CashEntryProtocolEnum_HTTP", resourceCulture);
        }

        internal static string CashEntryProtocolEnum_INFOR {
            get => ResourceManager.GetString("CashEntryProtocolEnum_INFOR", resourceCulture);
        }

        internal static string CashEntryProtocolEnum_MICROS {
            get => ResourceManager.GetString("CashEntryProtocolEnum_MICROS", resourceCulture);
        }

        internal static string CashEntryProtocolEnum_NETWORK {
            get => ResourceManager.GetString("CashEntryProtocolEnum_NETWORK", resourceCulture);
        }

        internal static string CashEntryProtocolEnum_NONE {
            get => ResourceManager.GetString("CashEntryProtocolEnum_NONE", resourceCulture);
        }

        internal static string CashEntryProtocolEnum_PARSER_SINFONY_II {
            get => ResourceManager.GetString("CashEntryProtocolEnum_PARSER_SINFONY_II", resourceCulture);
        }

        internal static string CashEntryProtocolEnum_PARSER_OBSATRA {
            get => ResourceManager.GetString("CashEntryProtocolEnum_PARSER_OBSATRA", resourceCulture);
        }

        internal static string CashEntryProtocolEnum_PARSER_VECTRON {
            get => ResourceManager.GetString("CashEntryProtocolEnum_PARSER_VECTRON", resourceCulture);
        }

        internal static string CashEntryProtocolEnum_SCHULTES {
            get => ResourceManager.GetString("CashEntryProtocolEnum_SCHULTES", resourceCulture);
        }

        internal static string CashEntryProtocolEnum_SERIAL_ONBOARD {
            get => ResourceManager.GetString("CashEntryProtocolEnum_SERIAL_ONBOARD", resourceCulture);
        }

        internal static string CashEntryProtocolEnum_TABLE_CHECK {
            get => ResourceManager.GetString("CashEntryProtocolEnum_TABLE_CHECK", resourceCulture);
        }

        internal static string CashEntryProtocolEnum_VECTRON_STANDARD {
            get => ResourceManager.GetString("CashEntryProtocolEnum_VECTRON_STANDARD", resourceCulture);
        }

        internal static string CashEntryProtocolEnum_VMPS {
            get => ResourceManager.GetString("CashEntryProtocolEnum_VMPS", resourceCulture);
        }

        internal static string CashEntryProtocolEnum_VMPS_CUSTOMERS {
            get => ResourceManager.GetString("CashEntryProtocolEnum_VMPS_CUSTOMERS", resourceCulture);
        }

        internal static string CashShowWarnings {
            get => ResourceManager.GetString("CashShowWarnings", resourceCulture);
        }

        internal static string CategoryCheckA {
            get => ResourceManager.GetString("CategoryCheckA", resourceCulture);
        }

        internal static string CategoryCheckB {
            get => ResourceManager.GetString("CategoryCheckB", resourceCulture);
        }

        internal static string CategoryCheckC {
            get => ResourceManager.GetString("CategoryCheckC", resourceCulture);
        }

        internal static string Chaged {
            get => ResourceManager.GetString("Chaged", resourceCulture);
        }

        internal static string CharactersQuantityInfo {
            get => ResourceManager.GetString("CharactersQuantityInfo", resourceCulture);
        }

        internal static string Checksum {
            get => ResourceManager.GetString("Checksum", resourceCulture);
        }

        internal static string CircleLockError {
            get => ResourceManager.GetString("CircleLockError", resourceCulture);
        }

        internal static string CircuitBoard {
            get => ResourceManager.GetString("CircuitBoard", resourceCulture);
        }

        internal static string CircuitBoardEnum_ALIEN_DEVICE {
            get => ResourceManager.GetString("CircuitBoardEnum_ALIEN_DEVICE", resourceCulture);
        }

        internal static string CircuitBoardEnum_BARREL_SWITCHER {
            get => ResourceManager.GetString("CircuitBoardEnum_BARREL_SWITCHER", resourceCulture);
        }

        internal static string CircuitBoardEnum_BARREL_SWITCHER_KEG_3141 {
            get => ResourceManager.GetString("CircuitBoardEnum_BARREL_SWITCHER_KEG_3141", resourceCulture);
        }
    }
}
