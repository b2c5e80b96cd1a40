namespace ObsaTra {
    internal partial class Ausgabetexte {
        
        internal static string CircuitBoardEnum_BARREL_SWITCHER_MULTI_1081 {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_BARREL_SWITCHER_MULTI_1081", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_BARREL_SWITCHER_MULTI_4244 {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_BARREL_SWITCHER_MULTI_4244", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_BARREL_SWITCHER_MULTI_6100 {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_BARREL_SWITCHER_MULTI_6100", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_BASE_LOAD_SWITCHER {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_BASE_LOAD_SWITCHER", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_BUTTON_MODULE {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_BUTTON_MODULE", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_CLEANER_EQUIPMENT {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_CLEANER_EQUIPMENT", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_DEVICE_AP {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_DEVICE_AP", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_DISPLAY_MODULE {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_DISPLAY_MODULE", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_DLST_MODULE_6 {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_DLST_MODULE_6", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_DTEC {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_DTEC", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_HOLZFASS {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_HOLZFASS", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_LVV {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_LVV", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_MULTI_KOMBI_0202 {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_MULTI_KOMBI_0202", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_MULTI_KOMBI_12 {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_MULTI_KOMBI_12", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_MULTI_KOMBI_1212 {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_MULTI_KOMBI_1212", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_MULTI_KOMBI_1280 {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_MULTI_KOMBI_1280", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_MULTI_KOMBI_3 {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_MULTI_KOMBI_3", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_MULTI_KOMBI_6 {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_MULTI_KOMBI_6", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_MULTI_MODULE {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_MULTI_MODULE", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_MULTI_MODULE_FALBACK {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_MULTI_MODULE_FALBACK", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_MULTI_MODULE12 {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_MULTI_MODULE12", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_PUMPEN_KOMBI_2682 {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_PUMPEN_KOMBI_2682", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_SCALE_MODULE_6610 {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_SCALE_MODULE_6610", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_SCALE_MODULE_6612 {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_SCALE_MODULE_6612", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_SCALE_MODULE_FALBACK {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_SCALE_MODULE_FALBACK", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_SIGNAL {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_SIGNAL", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_SIGNAL_MODULE_FALBACK {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_SIGNAL_MODULE_FALBACK", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_TAP_PLATINE_4 {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_TAP_PLATINE_4", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_VALVE_MODULE_6 {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_VALVE_MODULE_6", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_VALVE_MODULE_6_FALBACK {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_VALVE_MODULE_6_FALBACK", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_WALLA {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_WALLA", resourceCulture);
            }
        }
        
        internal static string CircuitBoardEnum_WALLA_SIGNAL_KOMBI {
            get {
                return ResourceManager.GetString("CircuitBoardEnum_WALLA_SIGNAL_KOMBI", resourceCulture);
            }
        }
        
        internal static string CircuitBoardTypeEnum_DISPLAY {
            get {
                return ResourceManager.GetString("CircuitBoardTypeEnum_DISPLAY", resourceCulture);
            }
        }
        
        internal static string CircuitBoardTypeEnum_GERÄTE_AUTOMATEN {
            get {
                return ResourceManager.GetString("CircuitBoardTypeEnum_GERÄTE_AUTOMATEN", resourceCulture);
            }
        }
        
        internal static string CircuitBoardTypeEnum_GETRÄNKETECHNIK {
            get {
                return ResourceManager.GetString("CircuitBoardTypeEnum_GETRÄNKETECHNIK", resourceCulture);
            }
        }
        
        internal static string CircuitBoardTypeEnum_KOMBIBOARD_16 {
            get {
                return ResourceManager.GetString("CircuitBoardTypeEnum_KOMBIBOARD_16", resourceCulture);
            }
        }
        
        internal static string CircuitBoardTypeEnum_KOMBIBOARD_8 {
            get {
                return ResourceManager.GetString("CircuitBoardTypeEnum_KOMBIBOARD_8", resourceCulture);
            }
        }
        
        internal static string CircuitBoardTypeEnum_KOMPRESSORMANAGEMENT {
            get {
                return ResourceManager.GetString("CircuitBoardTypeEnum_KOMPRESSORMANAGEMENT", resourceCulture);
            }
        }
        
        internal static string CircuitBoardTypeEnum_REINIGUNG {
            get {
                return ResourceManager.GetString("CircuitBoardTypeEnum_REINIGUNG", resourceCulture);
            }
        }
        
        internal static string CircuitBoardTypeEnum_SENSORBOARD {
            get {
                return ResourceManager.GetString("CircuitBoardTypeEnum_SENSORBOARD", resourceCulture);
            }
        }
        
        internal static string CircuitBoardTypeEnum_TASTEN {
            get {
                return ResourceManager.GetString("CircuitBoardTypeEnum_TASTEN", resourceCulture);
            }
        }
        
        internal static string CircuitBoardTypeEnum_UMSCHALTER {
            get {
                return ResourceManager.GetString("CircuitBoardTypeEnum_UMSCHALTER", resourceCulture);
            }
        }
        
        internal static string CircuitBoardTypeEnum_VENTILBOARD {
            get {
                return ResourceManager.GetString("CircuitBoardTypeEnum_VENTILBOARD", resourceCulture);
            }
        }
        
        internal static string CircuitBoardTypeEnum_WIEGETECHNIK {
            get {
                return ResourceManager.GetString("CircuitBoardTypeEnum_WIEGETECHNIK", resourceCulture);
            }
        }
        
        internal static string CircuitBoardTypeEnum_ZÄHLER_SENSOREN {
            get {
                return ResourceManager.GetString("CircuitBoardTypeEnum_ZÄHLER_SENSOREN", resourceCulture);
            }
        }
        
        internal static string City {
            get {
                return ResourceManager.GetString("City", resourceCulture);
            }
        }
        
        internal static string CleaningDisallowed {
            get {
                return ResourceManager.GetString("CleaningDisallowed", resourceCulture);
            }
        }
        
        internal static string CleaningMasterModuleId {
            get {
                return ResourceManager.GetString("CleaningMasterModuleId", resourceCulture);
            }
        }
        
        internal static string CleaningMediumEnum_LYE_TANK {
            get {
                return ResourceManager.GetString("CleaningMediumEnum_LYE_TANK", resourceCulture);
            }
        }
        
        internal static string CleaningMediumEnum_SODA {
            get {
                return ResourceManager.GetString("CleaningMediumEnum_SODA", resourceCulture);
            }
        }
        
        internal static string CleaningMediumEnum_WATER {
            get {
                return ResourceManager.GetString("CleaningMediumEnum_WATER", resourceCulture);
            }
        }
        
        internal static string CleaningModuleAmbiguous {
            get {
                return ResourceManager.GetString("CleaningModuleAmbiguous", resourceCulture);
            }
        }
        
        internal static string CleaningModuleWithoutCleaner {
            get {
                return ResourceManager.GetString("CleaningModuleWithoutCleaner", resourceCulture);
            }
        }
        
        internal static string CloseConnection {
            get {
                return ResourceManager.GetString("CloseConnection", resourceCulture);
            }
        }
        
        internal static string CloudDisplay {
            get {
                return ResourceManager.GetString("CloudDisplay", resourceCulture);
            }
        }
        
        internal static string CloudSynchronisation {
            get {
                return ResourceManager.GetString("CloudSynchronisation", resourceCulture);
            }
        }
        
        internal static string CloudSynchronisationEnum_CLOUD_SYNC_MODE_EVERYTHING {
            get {
                return ResourceManager.GetString("CloudSynchronisationEnum_CLOUD_SYNC_MODE_EVERYTHING", resourceCulture);
            }
        }
        
        internal static string CloudSynchronisationEnum_CLOUD_SYNC_MODE_OFF {
            get {
                return ResourceManager.GetString("CloudSynchronisationEnum_CLOUD_SYNC_MODE_OFF", resourceCulture);
            }
        }
        
        internal static string CloudSynchronisationEnum_CLOUD_SYNC_MODE_ONLY_PROCESS {
            get {
                return ResourceManager.GetString("CloudSynchronisationEnum_CLOUD_SYNC_MODE_ONLY_PROCESS", resourceCulture);
            }
        }
        
        internal static string Co2CleaningMultiplicator10 {
            get {
                return ResourceManager.GetString("Co2CleaningMultiplicator10", resourceCulture);
            }
        }
        
        internal static string Co2Sensor {
            get {
                return ResourceManager.GetString("Co2Sensor", resourceCulture);
            }
        }
        
        internal static string Co2SurgeCleaningFunction {
            get {
                return ResourceManager.GetString("Co2SurgeCleaningFunction", resourceCulture);
            }
        }
        
        internal static string Co2SurgeSafetyTimeMinutes {
            get {
                return ResourceManager.GetString("Co2SurgeSafetyTimeMinutes", resourceCulture);
            }
        }
        
        internal static string Co2SurgeValveActiveTimeSeconds10 {
            get {
                return ResourceManager.GetString("Co2SurgeValveActiveTimeSeconds10", resourceCulture);
            }
        }
        
        internal static string Co2SurgeValvePauseIntervalSeconds10 {
            get {
                return ResourceManager.GetString("Co2SurgeValvePauseIntervalSeconds10", resourceCulture);
            }
        }
        
        internal static string CodeCapArticle {
            get {
                return ResourceManager.GetString("CodeCapArticle", resourceCulture);
            }
        }
        
        internal static string ColorScheme {
            get {
                return ResourceManager.GetString("ColorScheme", resourceCulture);
            }
        }
        
        internal static string Colums {
            get {
                return ResourceManager.GetString("Colums", resourceCulture);
            }
        }
        
        internal static string COM4 {
            get {
                return ResourceManager.GetString("COM4", resourceCulture);
            }
        }
        
        internal static string Comma {
            get {
                return ResourceManager.GetString("Comma", resourceCulture);
            }
        }
        
        internal static string CompressorCount {
            get {
                return ResourceManager.GetString("CompressorCount", resourceCulture);
            }
        }
        
        internal static string CompressorManagement {
            get {
                return ResourceManager.GetString("CompressorManagement", resourceCulture);
            }
        }
        
        internal static string CompressorProblem {
            get {
                return ResourceManager.GetString("CompressorProblem", resourceCulture);
            }
        }
        
        internal static string CompressorSwitchOn {
            get {
                return ResourceManager.GetString("CompressorSwitchOn", resourceCulture);
            }
        }
        
        internal static string ConfigDataChanged {
            get {
                return ResourceManager.GetString("ConfigDataChanged", resourceCulture);
            }
        }
        
        internal static string ConfigDataDownloadedFromObsatra {
            get {
                return ResourceManager.GetString("ConfigDataDownloadedFromObsatra", resourceCulture);
            }
        }
        
        internal static string ConfigDataDownloadedFromObsatraError {
            get {
                return ResourceManager.GetString("ConfigDataDownloadedFromObsatraError", resourceCulture);
            }
        }
        
        internal static string ConfigDataSendToObsatra {
            get {
                return ResourceManager.GetString("ConfigDataSendToObsatra", resourceCulture);
            }
        }
        
        internal static string ConfigDataSendToObsatraError {
            get {
                return ResourceManager.GetString("ConfigDataSendToObsatraError", resourceCulture);
            }
        }
        
        internal static string Configuration {
            get {
                return ResourceManager.GetString("Configuration", resourceCulture);
            }
        }
        
        internal static string ConfiguratorIsOffline {
            get {
                return ResourceManager.GetString("ConfiguratorIsOffline", resourceCulture);
            }
        }
        
        internal static string ConfirmationWindowTimeoutSeconds {
            get {
                return ResourceManager.GetString("ConfirmationWindowTimeoutSeconds", resourceCulture);
            }
        }
        
        internal static string ConfirmDeleteImage {
            get {
                return ResourceManager.GetString("ConfirmDeleteImage", resourceCulture);
            }
        }
        
        internal static string ConfirmDeleteUnusedImages {
            get {
                return ResourceManager.GetString("ConfirmDeleteUnusedImages", resourceCulture);
            }
        }
        
        internal static string Connected {
            get {
                return ResourceManager.GetString("Connected", resourceCulture);
            }
        }
        
        internal static string Connecting {
            get {
                return ResourceManager.GetString("Connecting", resourceCulture);
            }
        }
        
        internal static string ContainerScalePool {
            get {
                return ResourceManager.GetString("ContainerScalePool", resourceCulture);
            }
        }
        
        internal static string ConvertTo {
            get {
                return ResourceManager.GetString("ConvertTo", resourceCulture);
            }
        }
        
        internal static string CopyModule {
            get {
                return ResourceManager.GetString("CopyModule", resourceCulture);
            }
        }
        
        internal static string CopyModuleWidthGlobalLockAssignment {
            get {
                return ResourceManager.GetString("CopyModuleWidthGlobalLockAssignment", resourceCulture);
            }
        }
        
        internal static string CopyModuleWidthoutGlobalLockAssignment {
            get {
                return ResourceManager.GetString("CopyModuleWidthoutGlobalLockAssignment", resourceCulture);
            }
        }
        
        internal static string Count {
            get {
                return ResourceManager.GetString("Count", resourceCulture);
            }
        }
        
        internal static string CountFollowUp {
            get {
                return ResourceManager.GetString("CountFollowUp", resourceCulture);
            }
        }
        
        internal static string Country {
            get {
                return ResourceManager.GetString("Country", resourceCulture);
            }
        }
        
        internal static string Create {
            get {
                return ResourceManager.GetString("Create", resourceCulture);
            }
        }
        
        internal static string Created {
            get {
                return ResourceManager.GetString("Created", resourceCulture);
            }
        }
        
        internal static string CreateNewCanNode {
            get {
                return ResourceManager.GetString("CreateNewCanNode", resourceCulture);
            }
        }
        
        internal static string CreateNewConfiguration {
            get {
                return ResourceManager.GetString("CreateNewConfiguration", resourceCulture);
            }
        }
        
        internal static string CreateNewEmptyIndicator {
            get {
                return ResourceManager.GetString("CreateNewEmptyIndicator", resourceCulture);
            }
        }
        
        internal static string CreateTapBeverageGroup {
            get {
                return ResourceManager.GetString("CreateTapBeverageGroup", resourceCulture);
            }
        }
        
        internal static string Credit {
            get {
                return ResourceManager.GetString("Credit", resourceCulture);
            }
        }
        
        internal static string CreditAutomode {
            get {
                return ResourceManager.GetString("CreditAutomode", resourceCulture);
            }
        }
        
        internal static string CreditAutomodeEnum_ACTIVE {
            get {
                return ResourceManager.GetString("CreditAutomodeEnum_ACTIVE", resourceCulture);
            }
        }
        
        internal static string CreditAutomodeEnum_IMMEDIATELY {
            get {
                return ResourceManager.GetString("CreditAutomodeEnum_IMMEDIATELY", resourceCulture);
            }
        }
        
        internal static string CreditAutomodeEnum_NOT_ACTIVE {
            get {
                return ResourceManager.GetString("CreditAutomodeEnum_NOT_ACTIVE", resourceCulture);
            }
        }
        
        internal static string CreditDeleteMinutes {
            get {
                return ResourceManager.GetString("CreditDeleteMinutes", resourceCulture);
            }
        }
        
        internal static string Credits {
            get {
                return ResourceManager.GetString("Credits", resourceCulture);
            }
        }
        
        internal static string CreditsPageTemplate {
            get {
                return ResourceManager.GetString("CreditsPageTemplate", resourceCulture);
            }
        }
        
        internal static string CreditsPageTemplateInfo {
            get {
                return ResourceManager.GetString("CreditsPageTemplateInfo", resourceCulture);
            }
        }
        
        internal static string CreditWithCount {
            get {
                return ResourceManager.GetString("CreditWithCount", resourceCulture);
            }
        }
        
        internal static string CrtTemplate {
            get {
                return ResourceManager.GetString("CrtTemplate", resourceCulture);
            }
        }
        
        internal static string Currency {
            get {
                return ResourceManager.GetString("Currency", resourceCulture);
            }
        }
        
        internal static string CurrentSensor {
            get {
                return ResourceManager.GetString("CurrentSensor", resourceCulture);
            }
        }
        
        internal static string CutPrefix {
            get {
                return ResourceManager.GetString("CutPrefix", resourceCulture);
            }
        }
        
        internal static string DarkMode {
            get {
                return ResourceManager.GetString("DarkMode", resourceCulture);
            }
        }
        
        internal static string Database {
            get {
                return ResourceManager.GetString("Database", resourceCulture);
            }
        }
        
        internal static string DatabaseResetWarning {
            get {
                return ResourceManager.GetString("DatabaseResetWarning", resourceCulture);
            }
        }
        
        internal static string Databits {
            get {
                return ResourceManager.GetString("Databits", resourceCulture);
            }
        }
        
        internal static string DataChanged {
            get {
                return ResourceManager.GetString("DataChanged", resourceCulture);
            }
        }
        
        internal static string DataLoaded {
            get {
                return ResourceManager.GetString("DataLoaded", resourceCulture);
            }
        }
        
        internal static string DataLoading {
            get {
                return ResourceManager.GetString("DataLoading", resourceCulture);
            }
        }
        
        internal static string Datatransfer {
            get {
                return ResourceManager.GetString("Datatransfer", resourceCulture);
            }
        }
        
        internal static string DataTransferError {
            get {
                return ResourceManager.GetString("DataTransferError", resourceCulture);
            }
        }
        
        internal static string DataWillBeChangeOfModules {
            get {
                return ResourceManager.GetString("DataWillBeChangeOfModules", resourceCulture);
            }
        }
        
        internal static string Date {
            get {
                return ResourceManager.GetString("Date", resourceCulture);
            }
        }
        
        internal static string DatenAenderungenVerwerfen {
            get {
                return ResourceManager.GetString("DatenAenderungenVerwerfen", resourceCulture);
            }
        }
        
        internal static string DayChangeTime {
            get {
                return ResourceManager.GetString("DayChangeTime", resourceCulture);
            }
        }
        
        internal static string DayChangeTimeRecommendation {
            get {
                return ResourceManager.GetString("DayChangeTimeRecommendation", resourceCulture);
            }
        }
        
        internal static string Db_Disabled_After_Error {
            get {
                return ResourceManager.GetString("Db_Disabled_After_Error", resourceCulture);
            }
        }
        
        internal static string DbConvert {
            get {
                return ResourceManager.GetString("DbConvert", resourceCulture);
            }
        }
        
        internal static string DbError {
            get {
                return ResourceManager.GetString("DbError", resourceCulture);
            }
        }
        
        internal static string DbFormatConvert {
            get {
                return ResourceManager.GetString("DbFormatConvert", resourceCulture);
            }
        }
        
        internal static string DBNotSavedYet {
            get {
                return ResourceManager.GetString("DBNotSavedYet", resourceCulture);
            }
        }
        
        internal static string DBNotSavedYetAskToSave {
            get {
                return ResourceManager.GetString("DBNotSavedYetAskToSave", resourceCulture);
            }
        }
        
        internal static string Deactivation {
            get {
                return ResourceManager.GetString("Deactivation", resourceCulture);
            }
        }
        
        internal static string DebitExpiryTime {
            get {
                return ResourceManager.GetString("DebitExpiryTime", resourceCulture);
            }
        }
        
        internal static string Debitlock {
            get {
                return ResourceManager.GetString("Debitlock", resourceCulture);
            }
        }
        
        internal static string DebitPermanent {
            get {
                return ResourceManager.GetString("DebitPermanent", resourceCulture);
            }
        }
        
        internal static string DebitPermanentEnum_ACTIVE {
            get {
                return ResourceManager.GetString("DebitPermanentEnum_ACTIVE", resourceCulture);
            }
        }
        
        internal static string DebitPermanentEnum_ALLOWED {
            get {
                return ResourceManager.GetString("DebitPermanentEnum_ALLOWED", resourceCulture);
            }
        }
        
        internal static string DebitPermanentEnum_NOT_ACTIVE {
            get {
                return ResourceManager.GetString("DebitPermanentEnum_NOT_ACTIVE", resourceCulture);
            }
        }
        
        internal static string DebitPermanentNotSupported {
            get {
                return ResourceManager.GetString("DebitPermanentNotSupported", resourceCulture);
            }
        }
        
        internal static string DebitWaiterDisallowed {
            get {
                return ResourceManager.GetString("DebitWaiterDisallowed", resourceCulture);
            }
        }
        
        internal static string DedicatedArticle {
            get {
                return ResourceManager.GetString("DedicatedArticle", resourceCulture);
            }
        }
        
        internal static string DefaultPowerPercentRangeWaring {
            get {
                return ResourceManager.GetString("DefaultPowerPercentRangeWaring", resourceCulture);
            }
        }
        
        internal static string DefaultPumpPerformance {
            get {
                return ResourceManager.GetString("DefaultPumpPerformance", resourceCulture);
            }
        }
        
        internal static string DefaultUser {
            get {
                return ResourceManager.GetString("DefaultUser", resourceCulture);
            }
        }
        
        internal static string Degrees {
            get {
                return ResourceManager.GetString("Degrees", resourceCulture);
            }
        }
        
        internal static string Delay {
            get {
                return ResourceManager.GetString("Delay", resourceCulture);
            }
        }
        
        internal static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        internal static string DeleteBlockedHolzfass {
            get {
                return ResourceManager.GetString("DeleteBlockedHolzfass", resourceCulture);
            }
        }
        
        internal static string DeleteBlockedMdbSlave {
            get {
                return ResourceManager.GetString("DeleteBlockedMdbSlave", resourceCulture);
            }
        }
        
        internal static string DeleteBlockedPressureController {
            get {
                return ResourceManager.GetString("DeleteBlockedPressureController", resourceCulture);
            }
        }
        
        internal static string DeleteBlockedUsedByPressureController {
            get {
                return ResourceManager.GetString("DeleteBlockedUsedByPressureController", resourceCulture);
            }
        }
        
        internal static string DeleteBlockedUsedInModule {
            get {
                return ResourceManager.GetString("DeleteBlockedUsedInModule", resourceCulture);
            }
        }
        
        internal static string DeleteDevice {
            get {
                return ResourceManager.GetString("DeleteDevice", resourceCulture);
            }
        }
        
        internal static string DeleteEntriesFailed {
            get {
                return ResourceManager.GetString("DeleteEntriesFailed", resourceCulture);
            }
        }
        
        internal static string DeleteImage {
            get {
                return ResourceManager.GetString("DeleteImage", resourceCulture);
            }
        }
        
        internal static string DeleteKeysFailed {
            get {
                return ResourceManager.GetString("DeleteKeysFailed", resourceCulture);
            }
        }
        
        internal static string DeleteModule {
            get {
                return ResourceManager.GetString("DeleteModule", resourceCulture);
            }
        }
        
        internal static string DeleteModuleOnDomain {
            get {
                return ResourceManager.GetString("DeleteModuleOnDomain", resourceCulture);
            }
        }
        
        internal static string DeleteNotAllowedOnActualModule {
            get {
                return ResourceManager.GetString("DeleteNotAllowedOnActualModule", resourceCulture);
            }
        }
        
        internal static string DeleteNotAllowedOnModuleOnDomain {
            get {
                return ResourceManager.GetString("DeleteNotAllowedOnModuleOnDomain", resourceCulture);
            }
        }
        
        internal static string DeleteSpecialArticle {
            get {
                return ResourceManager.GetString("DeleteSpecialArticle", resourceCulture);
            }
        }
        
        internal static string Department {
            get {
                return ResourceManager.GetString("Department", resourceCulture);
            }
        }
        
        internal static string DescentPause {
            get {
                return ResourceManager.GetString("DescentPause", resourceCulture);
            }
        }
        
        internal static string DescentTime {
            get {
                return ResourceManager.GetString("DescentTime", resourceCulture);
            }
        }
        
        internal static string DescentValve {
            get {
                return ResourceManager.GetString("DescentValve", resourceCulture);
            }
        }
        
        internal static string DescentValveSameAsValve {
            get {
                return ResourceManager.GetString("DescentValveSameAsValve", resourceCulture);
            }
        }
        
        internal static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        internal static string Details {
            get {
                return ResourceManager.GetString("Details", resourceCulture);
            }
        }
        
        internal static string Device {
            get {
                return ResourceManager.GetString("Device", resourceCulture);
            }
        }
        
        internal static string DeviceEntryOperatingModeEnum_KEY_NO_INFO {
            get {
                return ResourceManager.GetString("DeviceEntryOperatingModeEnum_KEY_NO_INFO", resourceCulture);
            }
        }
        
        internal static string DeviceEntryOperatingModeEnum_KEY_WITH_INFO {
            get {
                return ResourceManager.GetString("DeviceEntryOperatingModeEnum_KEY_WITH_INFO", resourceCulture);
            }
        }
        
        internal static string DeviceEntryOperatingModeEnum_NO_KEY_NO_WAITER {
            get {
                return ResourceManager.GetString("DeviceEntryOperatingModeEnum_NO_KEY_NO_WAITER", resourceCulture);
            }
        }
        
        internal static string DeviceEntryOperatingModeEnum_NO_KEY_WITH_WAITER {
            get {
                return ResourceManager.GetString("DeviceEntryOperatingModeEnum_NO_KEY_WITH_WAITER", resourceCulture);
            }
        }
        
        internal static string DeviceKey {
            get {
                return ResourceManager.GetString("DeviceKey", resourceCulture);
            }
        }
        
        internal static string DeviceParams {
            get {
                return ResourceManager.GetString("DeviceParams", resourceCulture);
            }
        }
        
        internal static string DeviceProtocolEnum_ADDIMAT {
            get {
                return ResourceManager.GetString("DeviceProtocolEnum_ADDIMAT", resourceCulture);
            }
        }
        
        internal static string DeviceProtocolEnum_CHARACTER {
            get {
                return ResourceManager.GetString("DeviceProtocolEnum_CHARACTER", resourceCulture);
            }
        }
        
        internal static string DeviceProtocolEnum_CSI {
            get {
                return ResourceManager.GetString("DeviceProtocolEnum_CSI", resourceCulture);
            }
        }
        
        internal static string DeviceProtocolEnum_DSPI {
            get {
                return ResourceManager.GetString("DeviceProtocolEnum_DSPI", resourceCulture);
            }
        }
        
        internal static string DeviceProtocolEnum_EEXTERNAL {
            get {
                return ResourceManager.GetString("DeviceProtocolEnum_EEXTERNAL", resourceCulture);
            }
        }
        
        internal static string DeviceProtocolEnum_EINTERNAL {
            get {
                return ResourceManager.GetString("DeviceProtocolEnum_EINTERNAL", resourceCulture);
            }
        }
        
        internal static string DeviceProtocolEnum_IO {
            get {
                return ResourceManager.GetString("DeviceProtocolEnum_IO", resourceCulture);
            }
        }
        
        internal static string DeviceProtocolEnum_KBOX {
            get {
                return ResourceManager.GetString("DeviceProtocolEnum_KBOX", resourceCulture);
            }
        }
        
        internal static string DeviceProtocolEnum_MDBMASTER {
            get {
                return ResourceManager.GetString("DeviceProtocolEnum_MDBMASTER", resourceCulture);
            }
        }
        
        internal static string DeviceProtocolEnum_POURER_CNC_FREEHAND {
            get {
                return ResourceManager.GetString("DeviceProtocolEnum_POURER_CNC_FREEHAND", resourceCulture);
            }
        }
        
        internal static string DeviceProtocolEnum_POURER_CNC_MOUNTED {
            get {
                return ResourceManager.GetString("DeviceProtocolEnum_POURER_CNC_MOUNTED", resourceCulture);
            }
        }
        
        internal static string DeviceProtocolEnum_TOUCH_AND_POUR {
            get {
                return ResourceManager.GetString("DeviceProtocolEnum_TOUCH_AND_POUR", resourceCulture);
            }
        }
        
        internal static string DeviceProtocolEnum_UNKNOWN {
            get {
                return ResourceManager.GetString("DeviceProtocolEnum_UNKNOWN", resourceCulture);
            }
        }
        
        internal static string DeviceProtocolEnum_VIVA {
            get {
                return ResourceManager.GetString("DeviceProtocolEnum_VIVA", resourceCulture);
            }
        }
        
        internal static string DeviceProtocolEnum_VMPS {
            get {
                return ResourceManager.GetString("DeviceProtocolEnum_VMPS", resourceCulture);
            }
        }
        
        internal static string DevicesAndCash {
            get {
                return ResourceManager.GetString("DevicesAndCash", resourceCulture);
            }
        }
        
        internal static string DeviceTimeoutProductKeyPreselection {
            get {
                return ResourceManager.GetString("DeviceTimeoutProductKeyPreselection", resourceCulture);
            }
        }
    }
}
