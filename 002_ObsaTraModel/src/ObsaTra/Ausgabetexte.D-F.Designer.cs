namespace ObsaTra {
    internal partial class Ausgabetexte {
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Devive Timeout muss im Bereich 1-60 sein ähnelt.
        /// </summary>
        internal static string DeviveTimeoutRangeError {
            get {
                return ResourceManager.GetString("DeviveTimeoutRangeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Dezimalzeichen ähnelt.
        /// </summary>
        internal static string Dezimalzeichen {
            get {
                return ResourceManager.GetString("Dezimalzeichen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Nachkommastelle(n) ähnelt.
        /// </summary>
        internal static string Digits {
            get {
                return ResourceManager.GetString("Digits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Nachkommastelle(n) pro Inhalt [l] ähnelt.
        /// </summary>
        internal static string DigitsPerContentL {
            get {
                return ResourceManager.GetString("DigitsPerContentL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Nachkommastelle(n) pro Inhalt [ml] ähnelt.
        /// </summary>
        internal static string DigitsPerContentMlToLow {
            get {
                return ResourceManager.GetString("DigitsPerContentMlToLow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Nachkommastelle(n) pro Einheit ähnelt.
        /// </summary>
        internal static string DigitsPerContentUnit {
            get {
                return ResourceManager.GetString("DigitsPerContentUnit", resourceCulture);
            }
        }
        
        internal static string DigitsPerContentUnitToLow {
            get {
                return ResourceManager.GetString("DigitsPerContentUnitToLow", resourceCulture);
            }
        }
        
        internal static string Disabled {
            get {
                return ResourceManager.GetString("Disabled", resourceCulture);
            }
        }
        
        internal static string Discription {
            get {
                return ResourceManager.GetString("Discription", resourceCulture);
            }
        }
        
        internal static string DisinfectCleaningTimeSeconds {
            get {
                return ResourceManager.GetString("DisinfectCleaningTimeSeconds", resourceCulture);
            }
        }
        
        internal static string DisinfectPreFlushMultiplicator10 {
            get {
                return ResourceManager.GetString("DisinfectPreFlushMultiplicator10", resourceCulture);
            }
        }
        
        internal static string DisinfectPushingAmountMl {
            get {
                return ResourceManager.GetString("DisinfectPushingAmountMl", resourceCulture);
            }
        }
        
        internal static string DisinfectPushingMaxRepeat {
            get {
                return ResourceManager.GetString("DisinfectPushingMaxRepeat", resourceCulture);
            }
        }
        
        internal static string DisinfectPushingPauseSeconds {
            get {
                return ResourceManager.GetString("DisinfectPushingPauseSeconds", resourceCulture);
            }
        }
        
        internal static string Display {
            get {
                return ResourceManager.GetString("Display", resourceCulture);
            }
        }
        
        internal static string DisplayBarrelLine {
            get {
                return ResourceManager.GetString("DisplayBarrelLine", resourceCulture);
            }
        }
        
        internal static string DisplayInvertiert {
            get {
                return ResourceManager.GetString("DisplayInvertiert", resourceCulture);
            }
        }
        
        internal static string Domain {
            get {
                return ResourceManager.GetString("Domain", resourceCulture);
            }
        }
        
        internal static string Done {
            get {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }
        
        internal static string DoorSignals {
            get {
                return ResourceManager.GetString("DoorSignals", resourceCulture);
            }
        }
        
        internal static string Dors {
            get {
                return ResourceManager.GetString("Dors", resourceCulture);
            }
        }
        
        internal static string Dot {
            get {
                return ResourceManager.GetString("Dot", resourceCulture);
            }
        }
        
        internal static string DoubleCup {
            get {
                return ResourceManager.GetString("DoubleCup", resourceCulture);
            }
        }
        
        internal static string Download {
            get {
                return ResourceManager.GetString("Download", resourceCulture);
            }
        }
        
        internal static string DownloadData {
            get {
                return ResourceManager.GetString("DownloadData", resourceCulture);
            }
        }
        
        internal static string DownloadIncJournale {
            get {
                return ResourceManager.GetString("DownloadIncJournale", resourceCulture);
            }
        }
        
        internal static string DownloadIncJournaleInfo {
            get {
                return ResourceManager.GetString("DownloadIncJournaleInfo", resourceCulture);
            }
        }
        
        internal static string DownloadSystemFiles {
            get {
                return ResourceManager.GetString("DownloadSystemFiles", resourceCulture);
            }
        }
        
        internal static string DragDropErrorSource {
            get {
                return ResourceManager.GetString("DragDropErrorSource", resourceCulture);
            }
        }
        
        internal static string DragDropErrorTarget {
            get {
                return ResourceManager.GetString("DragDropErrorTarget", resourceCulture);
            }
        }
        
        internal static string DrainTime {
            get {
                return ResourceManager.GetString("DrainTime", resourceCulture);
            }
        }
        
        internal static string DrawBreakSeconds {
            get {
                return ResourceManager.GetString("DrawBreakSeconds", resourceCulture);
            }
        }
        
        internal static string DrawPause {
            get {
                return ResourceManager.GetString("DrawPause", resourceCulture);
            }
        }
        
        internal static string DriftLimitMl {
            get {
                return ResourceManager.GetString("DriftLimitMl", resourceCulture);
            }
        }
        
        internal static string DriftPerContentUnitToLow {
            get {
                return ResourceManager.GetString("DriftPerContentUnitToLow", resourceCulture);
            }
        }
        
        internal static string DriftThresholdDigits {
            get {
                return ResourceManager.GetString("DriftThresholdDigits", resourceCulture);
            }
        }
        
        internal static string DrinkArticle {
            get {
                return ResourceManager.GetString("DrinkArticle", resourceCulture);
            }
        }
        
        internal static string DrinkArticleGroupEnum_POOL {
            get {
                return ResourceManager.GetString("DrinkArticleGroupEnum_POOL", resourceCulture);
            }
        }
        
        internal static string DrinkArticleGroupEnum_PRODUCT {
            get {
                return ResourceManager.GetString("DrinkArticleGroupEnum_PRODUCT", resourceCulture);
            }
        }
        
        internal static string DrinkArticleType {
            get {
                return ResourceManager.GetString("DrinkArticleType", resourceCulture);
            }
        }
        
        internal static string DrinkArticleTypeEnum_CODECAP {
            get {
                return ResourceManager.GetString("DrinkArticleTypeEnum_CODECAP", resourceCulture);
            }
        }
        
        internal static string DrinkArticleTypeEnum_IGNORED {
            get {
                return ResourceManager.GetString("DrinkArticleTypeEnum_IGNORED", resourceCulture);
            }
        }
        
        internal static string DrinkArticleTypeEnum_INVALID {
            get {
                return ResourceManager.GetString("DrinkArticleTypeEnum_INVALID", resourceCulture);
            }
        }
        
        internal static string DrinkArticleTypeEnum_KNOWN {
            get {
                return ResourceManager.GetString("DrinkArticleTypeEnum_KNOWN", resourceCulture);
            }
        }
        
        internal static string DrinkArticleTypeEnum_NOT_ASSIGNED {
            get {
                return ResourceManager.GetString("DrinkArticleTypeEnum_NOT_ASSIGNED", resourceCulture);
            }
        }
        
        internal static string DrinkArticleTypeEnum_POURER {
            get {
                return ResourceManager.GetString("DrinkArticleTypeEnum_POURER", resourceCulture);
            }
        }
        
        internal static string DrinkArticleTypeEnum_SCALE_CONTAINER {
            get {
                return ResourceManager.GetString("DrinkArticleTypeEnum_SCALE_CONTAINER", resourceCulture);
            }
        }
        
        internal static string DrinkArticleTypeEnum_TAP_POOL {
            get {
                return ResourceManager.GetString("DrinkArticleTypeEnum_TAP_POOL", resourceCulture);
            }
        }
        
        internal static string DrinkArticleTypeEnum_UNKNOWN {
            get {
                return ResourceManager.GetString("DrinkArticleTypeEnum_UNKNOWN", resourceCulture);
            }
        }
        
        internal static string DrinkartikelImportMissingName {
            get {
                return ResourceManager.GetString("DrinkartikelImportMissingName", resourceCulture);
            }
        }
        
        internal static string DrinkartikelImportMissingPlu {
            get {
                return ResourceManager.GetString("DrinkartikelImportMissingPlu", resourceCulture);
            }
        }
        
        internal static string DrinkEmptyMessage {
            get {
                return ResourceManager.GetString("DrinkEmptyMessage", resourceCulture);
            }
        }
        
        internal static string DrinkRepeatMessage {
            get {
                return ResourceManager.GetString("DrinkRepeatMessage", resourceCulture);
            }
        }
        
        internal static string DrinkTemperature {
            get {
                return ResourceManager.GetString("DrinkTemperature", resourceCulture);
            }
        }
        
        internal static string DropToDisplay {
            get {
                return ResourceManager.GetString("DropToDisplay", resourceCulture);
            }
        }
        
        internal static string DspiAddress {
            get {
                return ResourceManager.GetString("DspiAddress", resourceCulture);
            }
        }
        
        internal static string DuplicateKey {
            get {
                return ResourceManager.GetString("DuplicateKey", resourceCulture);
            }
        }
        
        internal static string DuplicateToCredit {
            get {
                return ResourceManager.GetString("DuplicateToCredit", resourceCulture);
            }
        }
        
        internal static string EasyToRead {
            get {
                return ResourceManager.GetString("EasyToRead", resourceCulture);
            }
        }
        
        internal static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }
        
        internal static string EmailActionEnum_ABRECHNUNG {
            get {
                return ResourceManager.GetString("EmailActionEnum_ABRECHNUNG", resourceCulture);
            }
        }
        
        internal static string EmailActionEnum_EMPTY_INDICATOR {
            get {
                return ResourceManager.GetString("EmailActionEnum_EMPTY_INDICATOR", resourceCulture);
            }
        }
        
        internal static string EmailActionEnum_ERROR_MESSAGE {
            get {
                return ResourceManager.GetString("EmailActionEnum_ERROR_MESSAGE", resourceCulture);
            }
        }
        
        internal static string EmailActionEnum_MESSAGE {
            get {
                return ResourceManager.GetString("EmailActionEnum_MESSAGE", resourceCulture);
            }
        }
        
        internal static string EmailActionEnum_ORDERS {
            get {
                return ResourceManager.GetString("EmailActionEnum_ORDERS", resourceCulture);
            }
        }
        
        internal static string EmailActionEnum_REFILL_REPORT {
            get {
                return ResourceManager.GetString("EmailActionEnum_REFILL_REPORT", resourceCulture);
            }
        }
        
        internal static string EMailAdress {
            get {
                return ResourceManager.GetString("EMailAdress", resourceCulture);
            }
        }
        
        internal static string EmailKontoinhaber {
            get {
                return ResourceManager.GetString("EmailKontoinhaber", resourceCulture);
            }
        }
        
        internal static string Emails {
            get {
                return ResourceManager.GetString("Emails", resourceCulture);
            }
        }
        
        internal static string EmailSettingsEnum_ALWAYS {
            get {
                return ResourceManager.GetString("EmailSettingsEnum_ALWAYS", resourceCulture);
            }
        }
        
        internal static string EmailSettingsEnum_NO {
            get {
                return ResourceManager.GetString("EmailSettingsEnum_NO", resourceCulture);
            }
        }
        
        internal static string EmailSettingsEnum_ONLY_IF_NOT_OK {
            get {
                return ResourceManager.GetString("EmailSettingsEnum_ONLY_IF_NOT_OK", resourceCulture);
            }
        }
        
        internal static string EmailVersand {
            get {
                return ResourceManager.GetString("EmailVersand", resourceCulture);
            }
        }
        
        internal static string EmergencySetPressure {
            get {
                return ResourceManager.GetString("EmergencySetPressure", resourceCulture);
            }
        }
        
        internal static string EmptyIndicator {
            get {
                return ResourceManager.GetString("EmptyIndicator", resourceCulture);
            }
        }
        
        internal static string EmptyIndicatorKeg {
            get {
                return ResourceManager.GetString("EmptyIndicatorKeg", resourceCulture);
            }
        }
        
        internal static string EmptyIndicatorMode_BLOCK {
            get {
                return ResourceManager.GetString("EmptyIndicatorMode_BLOCK", resourceCulture);
            }
        }
        
        internal static string EmptyIndicatorMode_INFO {
            get {
                return ResourceManager.GetString("EmptyIndicatorMode_INFO", resourceCulture);
            }
        }
        
        internal static string EmptyIndicatorMode_STANDARD {
            get {
                return ResourceManager.GetString("EmptyIndicatorMode_STANDARD", resourceCulture);
            }
        }
        
        internal static string EmptyIndicatorTap {
            get {
                return ResourceManager.GetString("EmptyIndicatorTap", resourceCulture);
            }
        }
        
        internal static string EmptyIndicatorType_FWLINE {
            get {
                return ResourceManager.GetString("EmptyIndicatorType_FWLINE", resourceCulture);
            }
        }
        
        internal static string EmptyIndicatorType_INPUT {
            get {
                return ResourceManager.GetString("EmptyIndicatorType_INPUT", resourceCulture);
            }
        }
        
        internal static string EmptyIndicatorType_STANDARD {
            get {
                return ResourceManager.GetString("EmptyIndicatorType_STANDARD", resourceCulture);
            }
        }
        
        internal static string EmptyMessageDisplays {
            get {
                return ResourceManager.GetString("EmptyMessageDisplays", resourceCulture);
            }
        }
        
        internal static string EmptyMessageTimeoutSeconds {
            get {
                return ResourceManager.GetString("EmptyMessageTimeoutSeconds", resourceCulture);
            }
        }
        
        internal static string EnableImmediately {
            get {
                return ResourceManager.GetString("EnableImmediately", resourceCulture);
            }
        }
        
        internal static string End {
            get {
                return ResourceManager.GetString("End", resourceCulture);
            }
        }
        
        internal static string EndeArtikel {
            get {
                return ResourceManager.GetString("EndeArtikel", resourceCulture);
            }
        }
        
        internal static string EntriesSelected {
            get {
                return ResourceManager.GetString("EntriesSelected", resourceCulture);
            }
        }
        
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        internal static string Error_Data {
            get {
                return ResourceManager.GetString("Error_Data", resourceCulture);
            }
        }
        
        internal static string Error_KeyCodeAlredyUsed {
            get {
                return ResourceManager.GetString("Error_KeyCodeAlredyUsed", resourceCulture);
            }
        }
        
        internal static string Error_Plu_AlreadyExist {
            get {
                return ResourceManager.GetString("Error_Plu_AlreadyExist", resourceCulture);
            }
        }
        
        internal static string ErrorFound {
            get {
                return ResourceManager.GetString("ErrorFound", resourceCulture);
            }
        }
        
        internal static string ErrorInDbFound {
            get {
                return ResourceManager.GetString("ErrorInDbFound", resourceCulture);
            }
        }
        
        internal static string ErrorInput {
            get {
                return ResourceManager.GetString("ErrorInput", resourceCulture);
            }
        }
        
        internal static string ErrorMessageParamHasToBeUnique {
            get {
                return ResourceManager.GetString("ErrorMessageParamHasToBeUnique", resourceCulture);
            }
        }
        
        internal static string ErrorMessageParamNotSelectetd {
            get {
                return ResourceManager.GetString("ErrorMessageParamNotSelectetd", resourceCulture);
            }
        }
        
        internal static string ErrorMessageWithParam {
            get {
                return ResourceManager.GetString("ErrorMessageWithParam", resourceCulture);
            }
        }
        
        internal static string EverySecondLineColored {
            get {
                return ResourceManager.GetString("EverySecondLineColored", resourceCulture);
            }
        }
        
        internal static string Execute {
            get {
                return ResourceManager.GetString("Execute", resourceCulture);
            }
        }
        
        internal static string ExistingElementInModul {
            get {
                return ResourceManager.GetString("ExistingElementInModul", resourceCulture);
            }
        }
        
        internal static string Exit {
            get {
                return ResourceManager.GetString("Exit", resourceCulture);
            }
        }
        
        internal static string Expire {
            get {
                return ResourceManager.GetString("Expire", resourceCulture);
            }
        }
        
        internal static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }
        
        internal static string ExportdatePerMailSenden {
            get {
                return ResourceManager.GetString("ExportdatePerMailSenden", resourceCulture);
            }
        }
        
        internal static string ExportDone {
            get {
                return ResourceManager.GetString("ExportDone", resourceCulture);
            }
        }
        
        internal static string ExportFailed {
            get {
                return ResourceManager.GetString("ExportFailed", resourceCulture);
            }
        }
        
        internal static string ExtendetSettings {
            get {
                return ResourceManager.GetString("ExtendetSettings", resourceCulture);
            }
        }
        
        internal static string ExtendetSettingsDescription {
            get {
                return ResourceManager.GetString("ExtendetSettingsDescription", resourceCulture);
            }
        }
        
        internal static string Factor {
            get {
                return ResourceManager.GetString("Factor", resourceCulture);
            }
        }
        
        internal static string FalscheEingabe {
            get {
                return ResourceManager.GetString("FalscheEingabe", resourceCulture);
            }
        }
        
        internal static string FeedLinesCount {
            get {
                return ResourceManager.GetString("FeedLinesCount", resourceCulture);
            }
        }
        
        internal static string FileName {
            get {
                return ResourceManager.GetString("FileName", resourceCulture);
            }
        }
        
        internal static string FilePath {
            get {
                return ResourceManager.GetString("FilePath", resourceCulture);
            }
        }
        
        internal static string FileSavedAs {
            get {
                return ResourceManager.GetString("FileSavedAs", resourceCulture);
            }
        }
        
        internal static string FileSizeToLage {
            get {
                return ResourceManager.GetString("FileSizeToLage", resourceCulture);
            }
        }
        
        internal static string FileSizeWarning {
            get {
                return ResourceManager.GetString("FileSizeWarning", resourceCulture);
            }
        }
        
        internal static string FileSystem {
            get {
                return ResourceManager.GetString("FileSystem", resourceCulture);
            }
        }
        
        internal static string FillContainerImpulses {
            get {
                return ResourceManager.GetString("FillContainerImpulses", resourceCulture);
            }
        }
        
        internal static string FillContainerLiters {
            get {
                return ResourceManager.GetString("FillContainerLiters", resourceCulture);
            }
        }
        
        internal static string FilterModule {
            get {
                return ResourceManager.GetString("FilterModule", resourceCulture);
            }
        }
        
        internal static string Firmwareversion {
            get {
                return ResourceManager.GetString("Firmwareversion", resourceCulture);
            }
        }
        
        internal static string FirstModuleNumber {
            get {
                return ResourceManager.GetString("FirstModuleNumber", resourceCulture);
            }
        }
        
        internal static string FixError {
            get {
                return ResourceManager.GetString("FixError", resourceCulture);
            }
        }
        
        internal static string FlowCounter {
            get {
                return ResourceManager.GetString("FlowCounter", resourceCulture);
            }
        }
        
        internal static string FlowCounter_HOLZFASS {
            get {
                return ResourceManager.GetString("FlowCounter_HOLZFASS", resourceCulture);
            }
        }
        
        internal static string FlowCounterDifferentCanBus {
            get {
                return ResourceManager.GetString("FlowCounterDifferentCanBus", resourceCulture);
            }
        }
        
        internal static string FlowCounterExclusiveToAutoCleaner {
            get {
                return ResourceManager.GetString("FlowCounterExclusiveToAutoCleaner", resourceCulture);
            }
        }
        
        internal static string FlowCounterMode {
            get {
                return ResourceManager.GetString("FlowCounterMode", resourceCulture);
            }
        }
        
        internal static string FlowCounterModeEnum_NOT_ASSIGNED {
            get {
                return ResourceManager.GetString("FlowCounterModeEnum_NOT_ASSIGNED", resourceCulture);
            }
        }
        
        internal static string FlowCounterModeEnum_TAPPOOL {
            get {
                return ResourceManager.GetString("FlowCounterModeEnum_TAPPOOL", resourceCulture);
            }
        }
        
        internal static string FlowCounterModeEnum_VALVE {
            get {
                return ResourceManager.GetString("FlowCounterModeEnum_VALVE", resourceCulture);
            }
        }
        
        internal static string FlowCounterValues {
            get {
                return ResourceManager.GetString("FlowCounterValues", resourceCulture);
            }
        }
        
        internal static string FlowTimeAtPumpPerformance {
            get {
                return ResourceManager.GetString("FlowTimeAtPumpPerformance", resourceCulture);
            }
        }
        
        internal static string FlushMedium {
            get {
                return ResourceManager.GetString("FlushMedium", resourceCulture);
            }
        }
        
        internal static string FlushMediumNotValidForCleaner {
            get {
                return ResourceManager.GetString("FlushMediumNotValidForCleaner", resourceCulture);
            }
        }
        
        internal static string FlushMultiplicator10 {
            get {
                return ResourceManager.GetString("FlushMultiplicator10", resourceCulture);
            }
        }
        
        internal static string FoamInterval {
            get {
                return ResourceManager.GetString("FoamInterval", resourceCulture);
            }
        }
        
        internal static string Folgekredite {
            get {
                return ResourceManager.GetString("Folgekredite", resourceCulture);
            }
        }
        
        internal static string FollowloanAtContainerNotRecommended {
            get {
                return ResourceManager.GetString("FollowloanAtContainerNotRecommended", resourceCulture);
            }
        }
        
        internal static string FollowloanAtPoolNotRecommended {
            get {
                return ResourceManager.GetString("FollowloanAtPoolNotRecommended", resourceCulture);
            }
        }
        
        internal static string FollowLoans {
            get {
                return ResourceManager.GetString("FollowLoans", resourceCulture);
            }
        }
        
        internal static string FontSize {
            get {
                return ResourceManager.GetString("FontSize", resourceCulture);
            }
        }
        
        internal static string Footer {
            get {
                return ResourceManager.GetString("Footer", resourceCulture);
            }
        }
        
        internal static string For {
            get {
                return ResourceManager.GetString("For", resourceCulture);
            }
        }
        
        internal static string ForAllUserGroups {
            get {
                return ResourceManager.GetString("ForAllUserGroups", resourceCulture);
            }
        }
        
        internal static string Format {
            get {
                return ResourceManager.GetString("Format", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_ACCOUNTING_PERIODS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_ACCOUNTING_PERIODS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_ARTICLE_ALL {
            get {
                return ResourceManager.GetString("FormConnectorEnum_ARTICLE_ALL", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_ARTICLE_IGNORED {
            get {
                return ResourceManager.GetString("FormConnectorEnum_ARTICLE_IGNORED", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_ARTICLE_IMAGE_GALERY {
            get {
                return ResourceManager.GetString("FormConnectorEnum_ARTICLE_IMAGE_GALERY", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_ARTICLE_KNOWN {
            get {
                return ResourceManager.GetString("FormConnectorEnum_ARTICLE_KNOWN", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_ARTICLE_TABLE {
            get {
                return ResourceManager.GetString("FormConnectorEnum_ARTICLE_TABLE", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_ARTICLE_UNKNOWN {
            get {
                return ResourceManager.GetString("FormConnectorEnum_ARTICLE_UNKNOWN", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_AUTOCLEANING {
            get {
                return ResourceManager.GetString("FormConnectorEnum_AUTOCLEANING", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_AUTOCLEANING_CONFIG {
            get {
                return ResourceManager.GetString("FormConnectorEnum_AUTOCLEANING_CONFIG", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_AUTOCLEANING_PROGRAM {
            get {
                return ResourceManager.GetString("FormConnectorEnum_AUTOCLEANING_PROGRAM", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_BASIC_DATA {
            get {
                return ResourceManager.GetString("FormConnectorEnum_BASIC_DATA", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_BASIC_SETTINGS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_BASIC_SETTINGS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_BEVERAGE_LINES {
            get {
                return ResourceManager.GetString("FormConnectorEnum_BEVERAGE_LINES", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_BILLING_SETTINGS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_BILLING_SETTINGS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_BON_PRINT {
            get {
                return ResourceManager.GetString("FormConnectorEnum_BON_PRINT", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_CAN_DOMAIN_ENTITYS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_CAN_DOMAIN_ENTITYS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_CAN_DOMAIN_NAME {
            get {
                return ResourceManager.GetString("FormConnectorEnum_CAN_DOMAIN_NAME", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_CAN_NODE_FAILURE_SENSOR {
            get {
                return ResourceManager.GetString("FormConnectorEnum_CAN_NODE_FAILURE_SENSOR", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_CAN_NODE_NO_DISPLAY {
            get {
                return ResourceManager.GetString("FormConnectorEnum_CAN_NODE_NO_DISPLAY", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_CAN_NODE_ONLY_DISPLAY {
            get {
                return ResourceManager.GetString("FormConnectorEnum_CAN_NODE_ONLY_DISPLAY", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_CAN_NODE_SENSOR {
            get {
                return ResourceManager.GetString("FormConnectorEnum_CAN_NODE_SENSOR", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_CAN_NODE_TEMP_SENSOR {
            get {
                return ResourceManager.GetString("FormConnectorEnum_CAN_NODE_TEMP_SENSOR", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_CASHES {
            get {
                return ResourceManager.GetString("FormConnectorEnum_CASHES", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_CODE_CAP {
            get {
                return ResourceManager.GetString("FormConnectorEnum_CODE_CAP", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_CODE_CAP_KEY {
            get {
                return ResourceManager.GetString("FormConnectorEnum_CODE_CAP_KEY", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_COMPOSITE_SETTINGS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_COMPOSITE_SETTINGS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_CURRENCY {
            get {
                return ResourceManager.GetString("FormConnectorEnum_CURRENCY", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_DEVICES {
            get {
                return ResourceManager.GetString("FormConnectorEnum_DEVICES", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_DEVICES_AND_CASHES {
            get {
                return ResourceManager.GetString("FormConnectorEnum_DEVICES_AND_CASHES", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_DEVICES_KEY {
            get {
                return ResourceManager.GetString("FormConnectorEnum_DEVICES_KEY", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_DISPLAY_SETTINGS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_DISPLAY_SETTINGS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_DRINK_ARTICLE {
            get {
                return ResourceManager.GetString("FormConnectorEnum_DRINK_ARTICLE", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_DRINK_ARTICLE_BEVERAGE_GROUP {
            get {
                return ResourceManager.GetString("FormConnectorEnum_DRINK_ARTICLE_BEVERAGE_GROUP", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_DRINK_ARTICLE_GROUP {
            get {
                return ResourceManager.GetString("FormConnectorEnum_DRINK_ARTICLE_GROUP", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_DRINK_ARTICLE_GROUP_PRODUCT {
            get {
                return ResourceManager.GetString("FormConnectorEnum_DRINK_ARTICLE_GROUP_PRODUCT", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_EMPTY_INDICATOR {
            get {
                return ResourceManager.GetString("FormConnectorEnum_EMPTY_INDICATOR", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_FLOW_COUNTER {
            get {
                return ResourceManager.GetString("FormConnectorEnum_FLOW_COUNTER", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_GENERAL_CARGO {
            get {
                return ResourceManager.GetString("FormConnectorEnum_GENERAL_CARGO", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_GLOBAL_LOCKS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_GLOBAL_LOCKS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_GLOBAL_SETTINGS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_GLOBAL_SETTINGS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_ILLUMINATION {
            get {
                return ResourceManager.GetString("FormConnectorEnum_ILLUMINATION", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_KEY_BEHAVIOR {
            get {
                return ResourceManager.GetString("FormConnectorEnum_KEY_BEHAVIOR", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_KEY_CODES {
            get {
                return ResourceManager.GetString("FormConnectorEnum_KEY_CODES", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_KEYS_AND_USER {
            get {
                return ResourceManager.GetString("FormConnectorEnum_KEYS_AND_USER", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_LOCATION_SETTINGS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_LOCATION_SETTINGS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_LOCK_GROUP {
            get {
                return ResourceManager.GetString("FormConnectorEnum_LOCK_GROUP", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_MAIL_ACCOUNT {
            get {
                return ResourceManager.GetString("FormConnectorEnum_MAIL_ACCOUNT", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_MAIL_RECIPIENT {
            get {
                return ResourceManager.GetString("FormConnectorEnum_MAIL_RECIPIENT", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_MAIL_SETTING {
            get {
                return ResourceManager.GetString("FormConnectorEnum_MAIL_SETTING", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_MNI_SYSTEM_JOURNAL_CUSTOMER {
            get {
                return ResourceManager.GetString("FormConnectorEnum_MNI_SYSTEM_JOURNAL_CUSTOMER", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_MODULE_DOMAIN_RELATION {
            get {
                return ResourceManager.GetString("FormConnectorEnum_MODULE_DOMAIN_RELATION", resourceCulture);
            }
        }
    }
}
