// Added: the properties of Ausgabetexte that the code reads and that no other piece declares;
// each reads the key of its own name from Ausgabetexte.resx.
namespace ObsaTra {
    internal partial class Ausgabetexte {

        internal static string ConvertKeyListLine {
            get {
                return ResourceManager.GetString("ConvertKeyListLine", resourceCulture);
            }
        }

        internal static string ConvertNotPossibleKeyMultiplePools {
            get {
                return ResourceManager.GetString("ConvertNotPossibleKeyMultiplePools", resourceCulture);
            }
        }

        internal static string ConvertNotPossibleMissingInModule {
            get {
                return ResourceManager.GetString("ConvertNotPossibleMissingInModule", resourceCulture);
            }
        }

        internal static string ConvertNotPossibleNoFlowCounter {
            get {
                return ResourceManager.GetString("ConvertNotPossibleNoFlowCounter", resourceCulture);
            }
        }

        internal static string ConvertNotPossibleTapPoolMultipleLines {
            get {
                return ResourceManager.GetString("ConvertNotPossibleTapPoolMultipleLines", resourceCulture);
            }
        }

        internal static string ConvertNotPossibleWrongType {
            get {
                return ResourceManager.GetString("ConvertNotPossibleWrongType", resourceCulture);
            }
        }

        internal static string ConvertTapPoolNotDeleted {
            get {
                return ResourceManager.GetString("ConvertTapPoolNotDeleted", resourceCulture);
            }
        }

        internal static string ConvertToManualTap {
            get {
                return ResourceManager.GetString("ConvertToManualTap", resourceCulture);
            }
        }

        internal static string ConvertToManualTapFailed {
            get {
                return ResourceManager.GetString("ConvertToManualTapFailed", resourceCulture);
            }
        }

        internal static string ConvertToManualTapInfo {
            get {
                return ResourceManager.GetString("ConvertToManualTapInfo", resourceCulture);
            }
        }

        internal static string ConvertToManualTapNotPossible {
            get {
                return ResourceManager.GetString("ConvertToManualTapNotPossible", resourceCulture);
            }
        }

        internal static string DrinkTemperatureDegrees {
            get {
                return ResourceManager.GetString("DrinkTemperatureDegrees", resourceCulture);
            }
        }

        internal static string KeysOnCanNode {
            get {
                return ResourceManager.GetString("KeysOnCanNode", resourceCulture);
            }
        }

        internal static string NoLockSelected {
            get {
                return ResourceManager.GetString("NoLockSelected", resourceCulture);
            }
        }

        internal static string NoModuleWithCleaner {
            get {
                return ResourceManager.GetString("NoModuleWithCleaner", resourceCulture);
            }
        }

        internal static string NoName {
            get {
                return ResourceManager.GetString("NoName", resourceCulture);
            }
        }

        internal static string NoNumber {
            get {
                return ResourceManager.GetString("NoNumber", resourceCulture);
            }
        }

        internal static string NoRefreshInterval {
            get {
                return ResourceManager.GetString("NoRefreshInterval", resourceCulture);
            }
        }

        internal static string NoResponce {
            get {
                return ResourceManager.GetString("NoResponce", resourceCulture);
            }
        }

        internal static string NoSynchronisation {
            get {
                return ResourceManager.GetString("NoSynchronisation", resourceCulture);
            }
        }

        internal static string NoUploadErrorInConfig {
            get {
                return ResourceManager.GetString("NoUploadErrorInConfig", resourceCulture);
            }
        }

        internal static string NoValidFlowCounterForTapPool {
            get {
                return ResourceManager.GetString("NoValidFlowCounterForTapPool", resourceCulture);
            }
        }

        internal static string NoValidFlowCounterMode {
            get {
                return ResourceManager.GetString("NoValidFlowCounterMode", resourceCulture);
            }
        }

        internal static string NoValidFollowLoan {
            get {
                return ResourceManager.GetString("NoValidFollowLoan", resourceCulture);
            }
        }

        internal static string NoValidMailAddress {
            get {
                return ResourceManager.GetString("NoValidMailAddress", resourceCulture);
            }
        }

        internal static string NoValidThing {
            get {
                return ResourceManager.GetString("NoValidThing", resourceCulture);
            }
        }

        internal static string NoValidThingForThing {
            get {
                return ResourceManager.GetString("NoValidThingForThing", resourceCulture);
            }
        }

        internal static string NoXYZ {
            get {
                return ResourceManager.GetString("NoXYZ", resourceCulture);
            }
        }

        internal static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }

        internal static string NotAssigned {
            get {
                return ResourceManager.GetString("NotAssigned", resourceCulture);
            }
        }

        internal static string NotConfigured {
            get {
                return ResourceManager.GetString("NotConfigured", resourceCulture);
            }
        }

        internal static string NotFound {
            get {
                return ResourceManager.GetString("NotFound", resourceCulture);
            }
        }

        internal static string NotSet {
            get {
                return ResourceManager.GetString("NotSet", resourceCulture);
            }
        }

        internal static string NotUsed {
            get {
                return ResourceManager.GetString("NotUsed", resourceCulture);
            }
        }

        internal static string NotValid {
            get {
                return ResourceManager.GetString("NotValid", resourceCulture);
            }
        }

        internal static string Nr {
            get {
                return ResourceManager.GetString("Nr", resourceCulture);
            }
        }

        internal static string Number {
            get {
                return ResourceManager.GetString("Number", resourceCulture);
            }
        }

        internal static string Offline {
            get {
                return ResourceManager.GetString("Offline", resourceCulture);
            }
        }

        internal static string OfflineNotification {
            get {
                return ResourceManager.GetString("OfflineNotification", resourceCulture);
            }
        }

        internal static string OffsetDegrees {
            get {
                return ResourceManager.GetString("OffsetDegrees", resourceCulture);
            }
        }

        internal static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }

        internal static string OneDay {
            get {
                return ResourceManager.GetString("OneDay", resourceCulture);
            }
        }

        internal static string OneMonth {
            get {
                return ResourceManager.GetString("OneMonth", resourceCulture);
            }
        }

        internal static string OneWeek {
            get {
                return ResourceManager.GetString("OneWeek", resourceCulture);
            }
        }

        internal static string Online {
            get {
                return ResourceManager.GetString("Online", resourceCulture);
            }
        }

        internal static string OnlyArticlesWithoutImage {
            get {
                return ResourceManager.GetString("OnlyArticlesWithoutImage", resourceCulture);
            }
        }

        internal static string OnlyBonFormatWithKreditMode {
            get {
                return ResourceManager.GetString("OnlyBonFormatWithKreditMode", resourceCulture);
            }
        }

        internal static string OnlyCheckedIn {
            get {
                return ResourceManager.GetString("OnlyCheckedIn", resourceCulture);
            }
        }

        internal static string OnlyMultimodulCanBeDuplicated {
            get {
                return ResourceManager.GetString("OnlyMultimodulCanBeDuplicated", resourceCulture);
            }
        }

        internal static string OnlyNumber {
            get {
                return ResourceManager.GetString("OnlyNumber", resourceCulture);
            }
        }

        internal static string OnlyUnusedImages {
            get {
                return ResourceManager.GetString("OnlyUnusedImages", resourceCulture);
            }
        }

        internal static string OpenBackup {
            get {
                return ResourceManager.GetString("OpenBackup", resourceCulture);
            }
        }

        internal static string OpenConfig {
            get {
                return ResourceManager.GetString("OpenConfig", resourceCulture);
            }
        }

        internal static string OpenConnection {
            get {
                return ResourceManager.GetString("OpenConnection", resourceCulture);
            }
        }

        internal static string OpenFile {
            get {
                return ResourceManager.GetString("OpenFile", resourceCulture);
            }
        }

        internal static string OpenLastConfig {
            get {
                return ResourceManager.GetString("OpenLastConfig", resourceCulture);
            }
        }

        internal static string OpenLastConfigDescription {
            get {
                return ResourceManager.GetString("OpenLastConfigDescription", resourceCulture);
            }
        }

        internal static string OperatingMode {
            get {
                return ResourceManager.GetString("OperatingMode", resourceCulture);
            }
        }

        internal static string Option {
            get {
                return ResourceManager.GetString("Option", resourceCulture);
            }
        }

        internal static string OrderByDefault {
            get {
                return ResourceManager.GetString("OrderByDefault", resourceCulture);
            }
        }

        internal static string OrderByDescription {
            get {
                return ResourceManager.GetString("OrderByDescription", resourceCulture);
            }
        }

        internal static string OrderByNumber {
            get {
                return ResourceManager.GetString("OrderByNumber", resourceCulture);
            }
        }

        internal static string OrderByPlu {
            get {
                return ResourceManager.GetString("OrderByPlu", resourceCulture);
            }
        }

        internal static string Ort {
            get {
                return ResourceManager.GetString("Ort", resourceCulture);
            }
        }

        internal static string OutputConfirming {
            get {
                return ResourceManager.GetString("OutputConfirming", resourceCulture);
            }
        }

        internal static string OutputPercentageRangeError {
            get {
                return ResourceManager.GetString("OutputPercentageRangeError", resourceCulture);
            }
        }

        internal static string OutputQuantity {
            get {
                return ResourceManager.GetString("OutputQuantity", resourceCulture);
            }
        }

        internal static string OverPressHighMbar {
            get {
                return ResourceManager.GetString("OverPressHighMbar", resourceCulture);
            }
        }

        internal static string OverPressIdleMbar {
            get {
                return ResourceManager.GetString("OverPressIdleMbar", resourceCulture);
            }
        }

        internal static string OverPressLowMbar {
            get {
                return ResourceManager.GetString("OverPressLowMbar", resourceCulture);
            }
        }

        internal static string OverPressStandbyMbar {
            get {
                return ResourceManager.GetString("OverPressStandbyMbar", resourceCulture);
            }
        }

        internal static string OverTolerance {
            get {
                return ResourceManager.GetString("OverTolerance", resourceCulture);
            }
        }

        internal static string OverToleranceMax {
            get {
                return ResourceManager.GetString("OverToleranceMax", resourceCulture);
            }
        }

        internal static string OverToleranceRange {
            get {
                return ResourceManager.GetString("OverToleranceRange", resourceCulture);
            }
        }

        internal static string Page {
            get {
                return ResourceManager.GetString("Page", resourceCulture);
            }
        }

        internal static string PairParametersDiffer {
            get {
                return ResourceManager.GetString("PairParametersDiffer", resourceCulture);
            }
        }

        internal static string PairPartnerMissing {
            get {
                return ResourceManager.GetString("PairPartnerMissing", resourceCulture);
            }
        }

        internal static string Params {
            get {
                return ResourceManager.GetString("Params", resourceCulture);
            }
        }

        internal static string Parität {
            get {
                return ResourceManager.GetString("Parität", resourceCulture);
            }
        }

        internal static string Partner {
            get {
                return ResourceManager.GetString("Partner", resourceCulture);
            }
        }

        internal static string Partnerschloss {
            get {
                return ResourceManager.GetString("Partnerschloss", resourceCulture);
            }
        }

        internal static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }

        internal static string PathForUpdate {
            get {
                return ResourceManager.GetString("PathForUpdate", resourceCulture);
            }
        }

        internal static string Pause {
            get {
                return ResourceManager.GetString("Pause", resourceCulture);
            }
        }

        internal static string PercentMe {
            get {
                return ResourceManager.GetString("PercentMe", resourceCulture);
            }
        }

        internal static string PhoneNumber {
            get {
                return ResourceManager.GetString("PhoneNumber", resourceCulture);
            }
        }

        internal static string Piece {
            get {
                return ResourceManager.GetString("Piece", resourceCulture);
            }
        }

        internal static string Pieces {
            get {
                return ResourceManager.GetString("Pieces", resourceCulture);
            }
        }

        internal static string PinLength {
            get {
                return ResourceManager.GetString("PinLength", resourceCulture);
            }
        }

        internal static string PlaceNumberActive {
            get {
                return ResourceManager.GetString("PlaceNumberActive", resourceCulture);
            }
        }

        internal static string PlaceNumberMax {
            get {
                return ResourceManager.GetString("PlaceNumberMax", resourceCulture);
            }
        }

        internal static string PlayTemplate {
            get {
                return ResourceManager.GetString("PlayTemplate", resourceCulture);
            }
        }

        internal static string PleaseCallTheSupport {
            get {
                return ResourceManager.GetString("PleaseCallTheSupport", resourceCulture);
            }
        }

        internal static string PleaseCheckArticleTypeNotAssigned {
            get {
                return ResourceManager.GetString("PleaseCheckArticleTypeNotAssigned", resourceCulture);
            }
        }

        internal static string PleaseSelect {
            get {
                return ResourceManager.GetString("PleaseSelect", resourceCulture);
            }
        }

        internal static string PleaseWait {
            get {
                return ResourceManager.GetString("PleaseWait", resourceCulture);
            }
        }

        internal static string PleaseWaitAutoUpdate {
            get {
                return ResourceManager.GetString("PleaseWaitAutoUpdate", resourceCulture);
            }
        }

        internal static string Plu {
            get {
                return ResourceManager.GetString("Plu", resourceCulture);
            }
        }

        internal static string Plu3Digits {
            get {
                return ResourceManager.GetString("Plu3Digits", resourceCulture);
            }
        }

        internal static string PluKennung {
            get {
                return ResourceManager.GetString("PluKennung", resourceCulture);
            }
        }

        internal static string PluMaxCheck {
            get {
                return ResourceManager.GetString("PluMaxCheck", resourceCulture);
            }
        }

        internal static string PluMaxCheckAskDisable {
            get {
                return ResourceManager.GetString("PluMaxCheckAskDisable", resourceCulture);
            }
        }

        internal static string PluMaxCheckSessionOnly {
            get {
                return ResourceManager.GetString("PluMaxCheckSessionOnly", resourceCulture);
            }
        }

        internal static string PluMaxWarning {
            get {
                return ResourceManager.GetString("PluMaxWarning", resourceCulture);
            }
        }

        internal static string PluRange {
            get {
                return ResourceManager.GetString("PluRange", resourceCulture);
            }
        }

        internal static string PluRangeDescription {
            get {
                return ResourceManager.GetString("PluRangeDescription", resourceCulture);
            }
        }

        internal static string PointType {
            get {
                return ResourceManager.GetString("PointType", resourceCulture);
            }
        }

        internal static string PointTypeNotAllowedForRemotePoint {
            get {
                return ResourceManager.GetString("PointTypeNotAllowedForRemotePoint", resourceCulture);
            }
        }

        internal static string PollingIntervalMs {
            get {
                return ResourceManager.GetString("PollingIntervalMs", resourceCulture);
            }
        }

        internal static string PoolCleaningDefaultEnabled {
            get {
                return ResourceManager.GetString("PoolCleaningDefaultEnabled", resourceCulture);
            }
        }

        internal static string PoolDebitConversion {
            get {
                return ResourceManager.GetString("PoolDebitConversion", resourceCulture);
            }
        }

        internal static string PoolDebitConversionMinutes {
            get {
                return ResourceManager.GetString("PoolDebitConversionMinutes", resourceCulture);
            }
        }

        internal static string PoolPageAdditional {
            get {
                return ResourceManager.GetString("PoolPageAdditional", resourceCulture);
            }
        }

        internal static string PoolPageAdditionalRemoved {
            get {
                return ResourceManager.GetString("PoolPageAdditionalRemoved", resourceCulture);
            }
        }

        internal static string PoolPageTemplate {
            get {
                return ResourceManager.GetString("PoolPageTemplate", resourceCulture);
            }
        }

        internal static string PoolPageTemplateInfo {
            get {
                return ResourceManager.GetString("PoolPageTemplateInfo", resourceCulture);
            }
        }

        internal static string PoolPageTemplateInfoMain {
            get {
                return ResourceManager.GetString("PoolPageTemplateInfoMain", resourceCulture);
            }
        }

        internal static string PoolSettleMinutes {
            get {
                return ResourceManager.GetString("PoolSettleMinutes", resourceCulture);
            }
        }

        internal static string PoolSettleTime {
            get {
                return ResourceManager.GetString("PoolSettleTime", resourceCulture);
            }
        }

        internal static string Port {
            get {
                return ResourceManager.GetString("Port", resourceCulture);
            }
        }

        internal static string PortionDelay {
            get {
                return ResourceManager.GetString("PortionDelay", resourceCulture);
            }
        }

        internal static string Portionen {
            get {
                return ResourceManager.GetString("Portionen", resourceCulture);
            }
        }

        internal static string Portioniervorgaben {
            get {
                return ResourceManager.GetString("Portioniervorgaben", resourceCulture);
            }
        }

        internal static string PortioningTime {
            get {
                return ResourceManager.GetString("PortioningTime", resourceCulture);
            }
        }

        internal static string Positiv {
            get {
                return ResourceManager.GetString("Positiv", resourceCulture);
            }
        }

        internal static string PostVentingNumber {
            get {
                return ResourceManager.GetString("PostVentingNumber", resourceCulture);
            }
        }

        internal static string PostVentingPauseMsec {
            get {
                return ResourceManager.GetString("PostVentingPauseMsec", resourceCulture);
            }
        }

        internal static string PostVentingTimeMsec {
            get {
                return ResourceManager.GetString("PostVentingTimeMsec", resourceCulture);
            }
        }

        internal static string Postalcode {
            get {
                return ResourceManager.GetString("Postalcode", resourceCulture);
            }
        }

        internal static string PostingExternalKeysDisabled {
            get {
                return ResourceManager.GetString("PostingExternalKeysDisabled", resourceCulture);
            }
        }

        internal static string PourButtonMode {
            get {
                return ResourceManager.GetString("PourButtonMode", resourceCulture);
            }
        }

        internal static string Pourer {
            get {
                return ResourceManager.GetString("Pourer", resourceCulture);
            }
        }

        internal static string PourerPageTemplate {
            get {
                return ResourceManager.GetString("PourerPageTemplate", resourceCulture);
            }
        }

        internal static string PouringDefaultX {
            get {
                return ResourceManager.GetString("PouringDefaultX", resourceCulture);
            }
        }

        internal static string PouringTransponders {
            get {
                return ResourceManager.GetString("PouringTransponders", resourceCulture);
            }
        }

        internal static string PowerOpen {
            get {
                return ResourceManager.GetString("PowerOpen", resourceCulture);
            }
        }

        internal static string PowerPercentHold {
            get {
                return ResourceManager.GetString("PowerPercentHold", resourceCulture);
            }
        }

        internal static string PreDrawAllowed {
            get {
                return ResourceManager.GetString("PreDrawAllowed", resourceCulture);
            }
        }

        internal static string PreDrawOnWorkingMode {
            get {
                return ResourceManager.GetString("PreDrawOnWorkingMode", resourceCulture);
            }
        }

        internal static string PredrawWaiterDisallowed {
            get {
                return ResourceManager.GetString("PredrawWaiterDisallowed", resourceCulture);
            }
        }

        internal static string Prefix {
            get {
                return ResourceManager.GetString("Prefix", resourceCulture);
            }
        }

        internal static string PressureControllerType {
            get {
                return ResourceManager.GetString("PressureControllerType", resourceCulture);
            }
        }

        internal static string PressureControllerTypeChooserEinzelfass {
            get {
                return ResourceManager.GetString("PressureControllerTypeChooserEinzelfass", resourceCulture);
            }
        }

        internal static string PressureControllerTypeChooserFasswechsler {
            get {
                return ResourceManager.GetString("PressureControllerTypeChooserFasswechsler", resourceCulture);
            }
        }

        internal static string PressureRecoveryWait {
            get {
                return ResourceManager.GetString("PressureRecoveryWait", resourceCulture);
            }
        }

        internal static string PressureSensor {
            get {
                return ResourceManager.GetString("PressureSensor", resourceCulture);
            }
        }

        internal static string PressureSensorOperation {
            get {
                return ResourceManager.GetString("PressureSensorOperation", resourceCulture);
            }
        }

        internal static string PressureSensorStandBy {
            get {
                return ResourceManager.GetString("PressureSensorStandBy", resourceCulture);
            }
        }

        internal static string PressureSensorThreshold {
            get {
                return ResourceManager.GetString("PressureSensorThreshold", resourceCulture);
            }
        }

        internal static string PressureSensorWithoutGasValve {
            get {
                return ResourceManager.GetString("PressureSensorWithoutGasValve", resourceCulture);
            }
        }

        internal static string PressureValveDependsOnSensor {
            get {
                return ResourceManager.GetString("PressureValveDependsOnSensor", resourceCulture);
            }
        }

        internal static string PressureValveMissing {
            get {
                return ResourceManager.GetString("PressureValveMissing", resourceCulture);
            }
        }

        internal static string Prev {
            get {
                return ResourceManager.GetString("Prev", resourceCulture);
            }
        }

        internal static string PreviousKey {
            get {
                return ResourceManager.GetString("PreviousKey", resourceCulture);
            }
        }

        internal static string Price {
            get {
                return ResourceManager.GetString("Price", resourceCulture);
            }
        }

        internal static string PriceGroup {
            get {
                return ResourceManager.GetString("PriceGroup", resourceCulture);
            }
        }

        internal static string PrintTicket {
            get {
                return ResourceManager.GetString("PrintTicket", resourceCulture);
            }
        }

        internal static string Printer {
            get {
                return ResourceManager.GetString("Printer", resourceCulture);
            }
        }

        internal static string ProblemSolved {
            get {
                return ResourceManager.GetString("ProblemSolved", resourceCulture);
            }
        }

        internal static string ProductGroup {
            get {
                return ResourceManager.GetString("ProductGroup", resourceCulture);
            }
        }

        internal static string ProductKey {
            get {
                return ResourceManager.GetString("ProductKey", resourceCulture);
            }
        }

        internal static string ProductKeys {
            get {
                return ResourceManager.GetString("ProductKeys", resourceCulture);
            }
        }

        internal static string ProductName {
            get {
                return ResourceManager.GetString("ProductName", resourceCulture);
            }
        }

        internal static string ProductPreselectionEnabled {
            get {
                return ResourceManager.GetString("ProductPreselectionEnabled", resourceCulture);
            }
        }

        internal static string ProductReleaseForMDB {
            get {
                return ResourceManager.GetString("ProductReleaseForMDB", resourceCulture);
            }
        }

        internal static string Produktcode {
            get {
                return ResourceManager.GetString("Produktcode", resourceCulture);
            }
        }

        internal static string ProgramName {
            get {
                return ResourceManager.GetString("ProgramName", resourceCulture);
            }
        }

        internal static string ProgramNumber {
            get {
                return ResourceManager.GetString("ProgramNumber", resourceCulture);
            }
        }

        internal static string Protocoll {
            get {
                return ResourceManager.GetString("Protocoll", resourceCulture);
            }
        }

        internal static string Protokocol {
            get {
                return ResourceManager.GetString("Protokocol", resourceCulture);
            }
        }

        internal static string PulsingAmount {
            get {
                return ResourceManager.GetString("PulsingAmount", resourceCulture);
            }
        }

        internal static string PumpCapacity {
            get {
                return ResourceManager.GetString("PumpCapacity", resourceCulture);
            }
        }

        internal static string PumpPowerPercent {
            get {
                return ResourceManager.GetString("PumpPowerPercent", resourceCulture);
            }
        }

        internal static string QualityToolsNoError {
            get {
                return ResourceManager.GetString("QualityToolsNoError", resourceCulture);
            }
        }

        internal static string Question {
            get {
                return ResourceManager.GetString("Question", resourceCulture);
            }
        }

        internal static string RCDProduct {
            get {
                return ResourceManager.GetString("RCDProduct", resourceCulture);
            }
        }

        internal static string RangeShouldBetween {
            get {
                return ResourceManager.GetString("RangeShouldBetween", resourceCulture);
            }
        }

        internal static string ReallyDeleteItem {
            get {
                return ResourceManager.GetString("ReallyDeleteItem", resourceCulture);
            }
        }

        internal static string RealyDeleteWithParam {
            get {
                return ResourceManager.GetString("RealyDeleteWithParam", resourceCulture);
            }
        }

        internal static string RecipeInvalidNotSaved {
            get {
                return ResourceManager.GetString("RecipeInvalidNotSaved", resourceCulture);
            }
        }

        internal static string RecipientEmail {
            get {
                return ResourceManager.GetString("RecipientEmail", resourceCulture);
            }
        }

        internal static string RecipientEmailAccount {
            get {
                return ResourceManager.GetString("RecipientEmailAccount", resourceCulture);
            }
        }

        internal static string Refresh {
            get {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }

        internal static string Refreshintervall {
            get {
                return ResourceManager.GetString("Refreshintervall", resourceCulture);
            }
        }

        internal static string RelevanceThresholdDigits {
            get {
                return ResourceManager.GetString("RelevanceThresholdDigits", resourceCulture);
            }
        }

        internal static string RelevanceTimeoutSeconds {
            get {
                return ResourceManager.GetString("RelevanceTimeoutSeconds", resourceCulture);
            }
        }

        internal static string Remotecontrol {
            get {
                return ResourceManager.GetString("Remotecontrol", resourceCulture);
            }
        }

        internal static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }

        internal static string RemoveImage {
            get {
                return ResourceManager.GetString("RemoveImage", resourceCulture);
            }
        }

        internal static string RemoveMissingDomainModule {
            get {
                return ResourceManager.GetString("RemoveMissingDomainModule", resourceCulture);
            }
        }

        internal static string Rendering {
            get {
                return ResourceManager.GetString("Rendering", resourceCulture);
            }
        }

        internal static string RenderingHorizontally {
            get {
                return ResourceManager.GetString("RenderingHorizontally", resourceCulture);
            }
        }

        internal static string RenderingImageAndText {
            get {
                return ResourceManager.GetString("RenderingImageAndText", resourceCulture);
            }
        }

        internal static string RenderingLeftAndRight {
            get {
                return ResourceManager.GetString("RenderingLeftAndRight", resourceCulture);
            }
        }

        internal static string RenderingQT5_2Text {
            get {
                return ResourceManager.GetString("RenderingQT5_2Text", resourceCulture);
            }
        }

        internal static string RenderingQT5_3Text {
            get {
                return ResourceManager.GetString("RenderingQT5_3Text", resourceCulture);
            }
        }

        internal static string RenderingQT5_Handylike {
            get {
                return ResourceManager.GetString("RenderingQT5_Handylike", resourceCulture);
            }
        }

        internal static string RenderingQT5_Image2Text {
            get {
                return ResourceManager.GetString("RenderingQT5_Image2Text", resourceCulture);
            }
        }

        internal static string RenderingQT5_Image3Text {
            get {
                return ResourceManager.GetString("RenderingQT5_Image3Text", resourceCulture);
            }
        }

        internal static string RenderingQT5_RoundImage2Text {
            get {
                return ResourceManager.GetString("RenderingQT5_RoundImage2Text", resourceCulture);
            }
        }

        internal static string RenderingSmallButtons {
            get {
                return ResourceManager.GetString("RenderingSmallButtons", resourceCulture);
            }
        }

        internal static string RenderingTextBelow {
            get {
                return ResourceManager.GetString("RenderingTextBelow", resourceCulture);
            }
        }

        internal static string Repeat {
            get {
                return ResourceManager.GetString("Repeat", resourceCulture);
            }
        }

        internal static string ReplaceArticleImport {
            get {
                return ResourceManager.GetString("ReplaceArticleImport", resourceCulture);
            }
        }

        internal static string ReplaceImage {
            get {
                return ResourceManager.GetString("ReplaceImage", resourceCulture);
            }
        }

        internal static string ReplaceSystemFiles {
            get {
                return ResourceManager.GetString("ReplaceSystemFiles", resourceCulture);
            }
        }

        internal static string Restart {
            get {
                return ResourceManager.GetString("Restart", resourceCulture);
            }
        }

        internal static string RestartAfterChange {
            get {
                return ResourceManager.GetString("RestartAfterChange", resourceCulture);
            }
        }

        internal static string RestartApplication {
            get {
                return ResourceManager.GetString("RestartApplication", resourceCulture);
            }
        }

        internal static string RestartObsatra {
            get {
                return ResourceManager.GetString("RestartObsatra", resourceCulture);
            }
        }

        internal static string Restrictions {
            get {
                return ResourceManager.GetString("Restrictions", resourceCulture);
            }
        }

        internal static string RetrievalSignals {
            get {
                return ResourceManager.GetString("RetrievalSignals", resourceCulture);
            }
        }

        internal static string RibbonEntryNotAvailable {
            get {
                return ResourceManager.GetString("RibbonEntryNotAvailable", resourceCulture);
            }
        }

        internal static string RinseActiveTimeSeconds {
            get {
                return ResourceManager.GetString("RinseActiveTimeSeconds", resourceCulture);
            }
        }

        internal static string RinseAmount {
            get {
                return ResourceManager.GetString("RinseAmount", resourceCulture);
            }
        }

        internal static string RinseImpulses {
            get {
                return ResourceManager.GetString("RinseImpulses", resourceCulture);
            }
        }

        internal static string RinseMedium {
            get {
                return ResourceManager.GetString("RinseMedium", resourceCulture);
            }
        }

        internal static string RinseMultiplicator10 {
            get {
                return ResourceManager.GetString("RinseMultiplicator10", resourceCulture);
            }
        }

        internal static string RinsePauseIntervalMinutes {
            get {
                return ResourceManager.GetString("RinsePauseIntervalMinutes", resourceCulture);
            }
        }

        internal static string Rows {
            get {
                return ResourceManager.GetString("Rows", resourceCulture);
            }
        }

        internal static string RunTimePressIncrMbar {
            get {
                return ResourceManager.GetString("RunTimePressIncrMbar", resourceCulture);
            }
        }

        internal static string RunTimePressMaxMbar {
            get {
                return ResourceManager.GetString("RunTimePressMaxMbar", resourceCulture);
            }
        }

        internal static string Sa21NewButton {
            get {
                return ResourceManager.GetString("Sa21NewButton", resourceCulture);
            }
        }

        internal static string SaturationPress1Degrees {
            get {
                return ResourceManager.GetString("SaturationPress1Degrees", resourceCulture);
            }
        }

        internal static string SaturationPress1Mbar {
            get {
                return ResourceManager.GetString("SaturationPress1Mbar", resourceCulture);
            }
        }

        internal static string SaturationPress2Degrees {
            get {
                return ResourceManager.GetString("SaturationPress2Degrees", resourceCulture);
            }
        }

        internal static string SaturationPress2Mbar {
            get {
                return ResourceManager.GetString("SaturationPress2Mbar", resourceCulture);
            }
        }

        internal static string SelectKeyOrCreateNew {
            get {
                return ResourceManager.GetString("SelectKeyOrCreateNew", resourceCulture);
            }
        }

        internal static string UserId {
            get {
                return ResourceManager.GetString("UserId", resourceCulture);
            }
        }

        internal static string UserName {
            get {
                return ResourceManager.GetString("UserName", resourceCulture);
            }
        }

        internal static string VacuumSystemFiles {
            get {
                return ResourceManager.GetString("VacuumSystemFiles", resourceCulture);
            }
        }

        internal static string ValidPortArea {
            get {
                return ResourceManager.GetString("ValidPortArea", resourceCulture);
            }
        }

        internal static string ValidityThresholdDigits {
            get {
                return ResourceManager.GetString("ValidityThresholdDigits", resourceCulture);
            }
        }

        internal static string Value {
            get {
                return ResourceManager.GetString("Value", resourceCulture);
            }
        }

        internal static string ValueAlredyExistsFor {
            get {
                return ResourceManager.GetString("ValueAlredyExistsFor", resourceCulture);
            }
        }

        internal static string Valve {
            get {
                return ResourceManager.GetString("Valve", resourceCulture);
            }
        }

        internal static string ValveDomainDuplicateDiffers {
            get {
                return ResourceManager.GetString("ValveDomainDuplicateDiffers", resourceCulture);
            }
        }

        internal static string ValveGroup {
            get {
                return ResourceManager.GetString("ValveGroup", resourceCulture);
            }
        }

        internal static string ValveSettleTime {
            get {
                return ResourceManager.GetString("ValveSettleTime", resourceCulture);
            }
        }

        internal static string ValveType {
            get {
                return ResourceManager.GetString("ValveType", resourceCulture);
            }
        }

        internal static string ValveTypeEnum_SIGNALING_OUTPUT {
            get {
                return ResourceManager.GetString("ValveTypeEnum_SIGNALING_OUTPUT", resourceCulture);
            }
        }

        internal static string Valves {
            get {
                return ResourceManager.GetString("Valves", resourceCulture);
            }
        }

        internal static string VariableAmountAllowed {
            get {
                return ResourceManager.GetString("VariableAmountAllowed", resourceCulture);
            }
        }

        internal static string VentTimeReduction {
            get {
                return ResourceManager.GetString("VentTimeReduction", resourceCulture);
            }
        }

        internal static string VentValveOpenTimeSeconds10 {
            get {
                return ResourceManager.GetString("VentValveOpenTimeSeconds10", resourceCulture);
            }
        }

        internal static string VentingMaxNumber {
            get {
                return ResourceManager.GetString("VentingMaxNumber", resourceCulture);
            }
        }

        internal static string VentingPauseMsec {
            get {
                return ResourceManager.GetString("VentingPauseMsec", resourceCulture);
            }
        }

        internal static string VentingTimeMsec {
            get {
                return ResourceManager.GetString("VentingTimeMsec", resourceCulture);
            }
        }

        internal static string VentingValve {
            get {
                return ResourceManager.GetString("VentingValve", resourceCulture);
            }
        }

        internal static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }

        internal static string VersionNotSupported {
            get {
                return ResourceManager.GetString("VersionNotSupported", resourceCulture);
            }
        }

        internal static string VersionNotSupportedYet {
            get {
                return ResourceManager.GetString("VersionNotSupportedYet", resourceCulture);
            }
        }

        internal static string ViaPoti {
            get {
                return ResourceManager.GetString("ViaPoti", resourceCulture);
            }
        }

        internal static string VirtualFlowCounter {
            get {
                return ResourceManager.GetString("VirtualFlowCounter", resourceCulture);
            }
        }

        internal static string VolumeLiter {
            get {
                return ResourceManager.GetString("VolumeLiter", resourceCulture);
            }
        }

        internal static string WaitAfterEmptyIndication {
            get {
                return ResourceManager.GetString("WaitAfterEmptyIndication", resourceCulture);
            }
        }

        internal static string WaitFirstSwitching {
            get {
                return ResourceManager.GetString("WaitFirstSwitching", resourceCulture);
            }
        }

        internal static string WaitFurtherSwitching {
            get {
                return ResourceManager.GetString("WaitFurtherSwitching", resourceCulture);
            }
        }

        internal static string WaitTimeSec {
            get {
                return ResourceManager.GetString("WaitTimeSec", resourceCulture);
            }
        }

        internal static string Waiter {
            get {
                return ResourceManager.GetString("Waiter", resourceCulture);
            }
        }

        internal static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }

        internal static string WaterFlushingDelayMsec {
            get {
                return ResourceManager.GetString("WaterFlushingDelayMsec", resourceCulture);
            }
        }

        internal static string WaterFlushingTimeMsec {
            get {
                return ResourceManager.GetString("WaterFlushingTimeMsec", resourceCulture);
            }
        }

        internal static string WaterFlushingValve {
            get {
                return ResourceManager.GetString("WaterFlushingValve", resourceCulture);
            }
        }

        internal static string WaterPreFlushMultiplicator10 {
            get {
                return ResourceManager.GetString("WaterPreFlushMultiplicator10", resourceCulture);
            }
        }

        internal static string WaterRinse {
            get {
                return ResourceManager.GetString("WaterRinse", resourceCulture);
            }
        }

        internal static string WaterSafetyTimeMinutes {
            get {
                return ResourceManager.GetString("WaterSafetyTimeMinutes", resourceCulture);
            }
        }

        internal static string WebInterface {
            get {
                return ResourceManager.GetString("WebInterface", resourceCulture);
            }
        }

        internal static string Width {
            get {
                return ResourceManager.GetString("Width", resourceCulture);
            }
        }

        internal static string WithSoda {
            get {
                return ResourceManager.GetString("WithSoda", resourceCulture);
            }
        }

        internal static string WithWater {
            get {
                return ResourceManager.GetString("WithWater", resourceCulture);
            }
        }

        internal static string WorkingMode {
            get {
                return ResourceManager.GetString("WorkingMode", resourceCulture);
            }
        }

        internal static string WrongPassword {
            get {
                return ResourceManager.GetString("WrongPassword", resourceCulture);
            }
        }

        internal static string WrongPin {
            get {
                return ResourceManager.GetString("WrongPin", resourceCulture);
            }
        }

        internal static string WrongSmartProductType {
            get {
                return ResourceManager.GetString("WrongSmartProductType", resourceCulture);
            }
        }

        internal static string WrongVersion {
            get {
                return ResourceManager.GetString("WrongVersion", resourceCulture);
            }
        }

        internal static string XKeysSelected {
            get {
                return ResourceManager.GetString("XKeysSelected", resourceCulture);
            }
        }

        internal static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }

        internal static string ZahlZwischen_Und_Eingeben {
            get {
                return ResourceManager.GetString("ZahlZwischen_Und_Eingeben", resourceCulture);
            }
        }

        internal static string Zapfdisplay {
            get {
                return ResourceManager.GetString("Zapfdisplay", resourceCulture);
            }
        }

        internal static string Zeichenkodierung {
            get {
                return ResourceManager.GetString("Zeichenkodierung", resourceCulture);
            }
        }

        internal static string Zeile {
            get {
                return ResourceManager.GetString("Zeile", resourceCulture);
            }
        }

        internal static string Zeit {
            get {
                return ResourceManager.GetString("Zeit", resourceCulture);
            }
        }

        internal static string Zeitsteuerung {
            get {
                return ResourceManager.GetString("Zeitsteuerung", resourceCulture);
            }
        }

        internal static string ZeitsteuerungAktiv {
            get {
                return ResourceManager.GetString("ZeitsteuerungAktiv", resourceCulture);
            }
        }

        internal static string ZielIp {
            get {
                return ResourceManager.GetString("ZielIp", resourceCulture);
            }
        }

        internal static string Zip {
            get {
                return ResourceManager.GetString("Zip", resourceCulture);
            }
        }

        internal static string Zusatz {
            get {
                return ResourceManager.GetString("Zusatz", resourceCulture);
            }
        }

        internal static string resx {
            get {
                return ResourceManager.GetString("resx", resourceCulture);
            }
        }

    }
}
