namespace ObsaTra {
    internal partial class Ausgabetexte {
        
        internal static string FormConnectorEnum_MODULE_SETTINGS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_MODULE_SETTINGS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_OPEN_CARGO {
            get {
                return ResourceManager.GetString("FormConnectorEnum_OPEN_CARGO", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_POOL_BASIC_SETTINGS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_POOL_BASIC_SETTINGS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_PORTIONING {
            get {
                return ResourceManager.GetString("FormConnectorEnum_PORTIONING", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_PRESSURE_CONTROLLER {
            get {
                return ResourceManager.GetString("FormConnectorEnum_PRESSURE_CONTROLLER", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_PRINTER {
            get {
                return ResourceManager.GetString("FormConnectorEnum_PRINTER", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_PRODUCT_KEY_LIST {
            get {
                return ResourceManager.GetString("FormConnectorEnum_PRODUCT_KEY_LIST", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_RCS_PRODUCT {
            get {
                return ResourceManager.GetString("FormConnectorEnum_RCS_PRODUCT", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_SCALE_DOOR_SENSORS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_SCALE_DOOR_SENSORS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_SCALE_DOORS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_SCALE_DOORS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_SCALES {
            get {
                return ResourceManager.GetString("FormConnectorEnum_SCALES", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_SCALES_BASIC_SETTINGS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_SCALES_BASIC_SETTINGS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_SCALES_CARGO {
            get {
                return ResourceManager.GetString("FormConnectorEnum_SCALES_CARGO", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_SCANNER {
            get {
                return ResourceManager.GetString("FormConnectorEnum_SCANNER", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_SELFSERVICE {
            get {
                return ResourceManager.GetString("FormConnectorEnum_SELFSERVICE", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_SELFSERVICE_POINT {
            get {
                return ResourceManager.GetString("FormConnectorEnum_SELFSERVICE_POINT", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_SELFSERVICE_REMOTE_POINT {
            get {
                return ResourceManager.GetString("FormConnectorEnum_SELFSERVICE_REMOTE_POINT", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_SIDE_UP_STATION {
            get {
                return ResourceManager.GetString("FormConnectorEnum_SIDE_UP_STATION", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_SYSTEM_COMPONENTS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_SYSTEM_COMPONENTS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_SYSTEM_IMAGES {
            get {
                return ResourceManager.GetString("FormConnectorEnum_SYSTEM_IMAGES", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_TABLE_SETTINGS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_TABLE_SETTINGS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_TAP_START_VENTING {
            get {
                return ResourceManager.GetString("FormConnectorEnum_TAP_START_VENTING", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_TAPPOOL {
            get {
                return ResourceManager.GetString("FormConnectorEnum_TAPPOOL", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_TILTING_STATION {
            get {
                return ResourceManager.GetString("FormConnectorEnum_TILTING_STATION", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_TIME_LIMITS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_TIME_LIMITS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_ULTRALIGHT_TEMPLATE_EDITOR {
            get {
                return ResourceManager.GetString("FormConnectorEnum_ULTRALIGHT_TEMPLATE_EDITOR", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_USER {
            get {
                return ResourceManager.GetString("FormConnectorEnum_USER", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_USER_GROUPS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_USER_GROUPS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_USER_SETTINGS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_USER_SETTINGS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_VALVES_AND_TAPS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_VALVES_AND_TAPS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_WAITER_LOCKS {
            get {
                return ResourceManager.GetString("FormConnectorEnum_WAITER_LOCKS", resourceCulture);
            }
        }
        
        internal static string FormConnectorEnum_WEIGHING_EQUIPMENT {
            get {
                return ResourceManager.GetString("FormConnectorEnum_WEIGHING_EQUIPMENT", resourceCulture);
            }
        }
        
        internal static string FreeDrawingsToCash {
            get {
                return ResourceManager.GetString("FreeDrawingsToCash", resourceCulture);
            }
        }
        
        internal static string FreeFrom {
            get {
                return ResourceManager.GetString("FreeFrom", resourceCulture);
            }
        }
        
        internal static string FreeInput {
            get {
                return ResourceManager.GetString("FreeInput", resourceCulture);
            }
        }
        
        internal static string From {
            get {
                return ResourceManager.GetString("From", resourceCulture);
            }
        }
        
        internal static string FromDate {
            get {
                return ResourceManager.GetString("FromDate", resourceCulture);
            }
        }
        
        internal static string GasSwitcher {
            get {
                return ResourceManager.GetString("GasSwitcher", resourceCulture);
            }
        }
        
        internal static string GlobalSettings {
            get {
                return ResourceManager.GetString("GlobalSettings", resourceCulture);
            }
        }
        
        internal static string GlobalSettingsDeleteDone {
            get {
                return ResourceManager.GetString("GlobalSettingsDeleteDone", resourceCulture);
            }
        }
        
        internal static string GlobalSettingsInsertDone {
            get {
                return ResourceManager.GetString("GlobalSettingsInsertDone", resourceCulture);
            }
        }
        
        internal static string GrbxPoolsettings {
            get {
                return ResourceManager.GetString("GrbxPoolsettings", resourceCulture);
            }
        }
        
        internal static string greater {
            get {
                return ResourceManager.GetString("greater", resourceCulture);
            }
        }
        
        internal static string Group {
            get {
                return ResourceManager.GetString("Group", resourceCulture);
            }
        }
        
        internal static string GutscheinticketDrucken {
            get {
                return ResourceManager.GetString("GutscheinticketDrucken", resourceCulture);
            }
        }
        
        internal static string Hard_Reboot {
            get {
                return ResourceManager.GetString("Hard_Reboot", resourceCulture);
            }
        }
        
        internal static string Hardwareversion {
            get {
                return ResourceManager.GetString("Hardwareversion", resourceCulture);
            }
        }
        
        internal static string HasNone {
            get {
                return ResourceManager.GetString("HasNone", resourceCulture);
            }
        }
        
        internal static string HastToBeGreaterAs {
            get {
                return ResourceManager.GetString("HastToBeGreaterAs", resourceCulture);
            }
        }
        
        internal static string HastToBeSmalerAs {
            get {
                return ResourceManager.GetString("HastToBeSmalerAs", resourceCulture);
            }
        }
        
        internal static string HasWrong {
            get {
                return ResourceManager.GetString("HasWrong", resourceCulture);
            }
        }
        
        internal static string Header {
            get {
                return ResourceManager.GetString("Header", resourceCulture);
            }
        }
        
        internal static string HeaderLogo {
            get {
                return ResourceManager.GetString("HeaderLogo", resourceCulture);
            }
        }
        
        internal static string HeelCorrection {
            get {
                return ResourceManager.GetString("HeelCorrection", resourceCulture);
            }
        }
        
        internal static string HeelDeleteMinutes {
            get {
                return ResourceManager.GetString("HeelDeleteMinutes", resourceCulture);
            }
        }
        
        internal static string Height {
            get {
                return ResourceManager.GetString("Height", resourceCulture);
            }
        }
        
        internal static string HighFlowMl {
            get {
                return ResourceManager.GetString("HighFlowMl", resourceCulture);
            }
        }
        
        internal static string HintMoveKeyBlock {
            get {
                return ResourceManager.GetString("HintMoveKeyBlock", resourceCulture);
            }
        }
        
        internal static string HintMoveKeyBlockCaption {
            get {
                return ResourceManager.GetString("HintMoveKeyBlockCaption", resourceCulture);
            }
        }
        
        internal static string HintMoveKeyToDisplay {
            get {
                return ResourceManager.GetString("HintMoveKeyToDisplay", resourceCulture);
            }
        }
        
        internal static string HintMoveKeyToDisplayCaption {
            get {
                return ResourceManager.GetString("HintMoveKeyToDisplayCaption", resourceCulture);
            }
        }
        
        internal static string Hints {
            get {
                return ResourceManager.GetString("Hints", resourceCulture);
            }
        }
        
        internal static string HintSwapKeys {
            get {
                return ResourceManager.GetString("HintSwapKeys", resourceCulture);
            }
        }
        
        internal static string HintSwapKeysCaption {
            get {
                return ResourceManager.GetString("HintSwapKeysCaption", resourceCulture);
            }
        }
        
        internal static string HolzfassFlowCounterNotUnique {
            get {
                return ResourceManager.GetString("HolzfassFlowCounterNotUnique", resourceCulture);
            }
        }
        
        internal static string HwPlattform {
            get {
                return ResourceManager.GetString("HwPlattform", resourceCulture);
            }
        }
        
        internal static string HwPlattformEnum_SSA16 {
            get {
                return ResourceManager.GetString("HwPlattformEnum_SSA16", resourceCulture);
            }
        }
        
        internal static string HwPlattformEnum_SSA21 {
            get {
                return ResourceManager.GetString("HwPlattformEnum_SSA21", resourceCulture);
            }
        }
        
        internal static string Hysteresis {
            get {
                return ResourceManager.GetString("Hysteresis", resourceCulture);
            }
        }
        
        internal static string Ident {
            get {
                return ResourceManager.GetString("Ident", resourceCulture);
            }
        }
        
        internal static string Identifier {
            get {
                return ResourceManager.GetString("Identifier", resourceCulture);
            }
        }
        
        internal static string Identifikation {
            get {
                return ResourceManager.GetString("Identifikation", resourceCulture);
            }
        }
        
        internal static string Ignore {
            get {
                return ResourceManager.GetString("Ignore", resourceCulture);
            }
        }
        
        internal static string IgnoreArticleImport {
            get {
                return ResourceManager.GetString("IgnoreArticleImport", resourceCulture);
            }
        }
        
        internal static string IgnoreUploadErrorInConfig {
            get {
                return ResourceManager.GetString("IgnoreUploadErrorInConfig", resourceCulture);
            }
        }
        
        internal static string IlluminationHighPercent {
            get {
                return ResourceManager.GetString("IlluminationHighPercent", resourceCulture);
            }
        }
        
        internal static string IlluminationLowPercent {
            get {
                return ResourceManager.GetString("IlluminationLowPercent", resourceCulture);
            }
        }
        
        internal static string IlluminationPowersavePercent {
            get {
                return ResourceManager.GetString("IlluminationPowersavePercent", resourceCulture);
            }
        }
        
        internal static string ImageUsed {
            get {
                return ResourceManager.GetString("ImageUsed", resourceCulture);
            }
        }
        
        internal static string ImBonkopf {
            get {
                return ResourceManager.GetString("ImBonkopf", resourceCulture);
            }
        }
        
        internal static string Immediately {
            get {
                return ResourceManager.GetString("Immediately", resourceCulture);
            }
        }
        
        internal static string Import {
            get {
                return ResourceManager.GetString("Import", resourceCulture);
            }
        }
        
        internal static string ImportArtikel_PluAlreadyExists {
            get {
                return ResourceManager.GetString("ImportArtikel_PluAlreadyExists", resourceCulture);
            }
        }
        
        internal static string ImportArtikel_TextToLong {
            get {
                return ResourceManager.GetString("ImportArtikel_TextToLong", resourceCulture);
            }
        }
        
        internal static string ImportDone {
            get {
                return ResourceManager.GetString("ImportDone", resourceCulture);
            }
        }
        
        internal static string ImportedModuleLockGroupsReset {
            get {
                return ResourceManager.GetString("ImportedModuleLockGroupsReset", resourceCulture);
            }
        }
        
        internal static string ImportHasWrongVersion {
            get {
                return ResourceManager.GetString("ImportHasWrongVersion", resourceCulture);
            }
        }
        
        internal static string Impulses {
            get {
                return ResourceManager.GetString("Impulses", resourceCulture);
            }
        }
        
        internal static string ImpulsesPerLiter {
            get {
                return ResourceManager.GetString("ImpulsesPerLiter", resourceCulture);
            }
        }
        
        internal static string Inactiv {
            get {
                return ResourceManager.GetString("Inactiv", resourceCulture);
            }
        }
        
        internal static string InflowRateL10 {
            get {
                return ResourceManager.GetString("InflowRateL10", resourceCulture);
            }
        }
        
        internal static string Info {
            get {
                return ResourceManager.GetString("Info", resourceCulture);
            }
        }
        
        internal static string InfoMsgKeyAmountPool {
            get {
                return ResourceManager.GetString("InfoMsgKeyAmountPool", resourceCulture);
            }
        }
        
        internal static string Information {
            get {
                return ResourceManager.GetString("Information", resourceCulture);
            }
        }
        
        internal static string InfoTextzeile {
            get {
                return ResourceManager.GetString("InfoTextzeile", resourceCulture);
            }
        }
        
        internal static string InitialButtonPage {
            get {
                return ResourceManager.GetString("InitialButtonPage", resourceCulture);
            }
        }
        
        internal static string InPlanning {
            get {
                return ResourceManager.GetString("InPlanning", resourceCulture);
            }
        }
        
        internal static string InquiryTimeout {
            get {
                return ResourceManager.GetString("InquiryTimeout", resourceCulture);
            }
        }
        
        internal static string Insert {
            get {
                return ResourceManager.GetString("Insert", resourceCulture);
            }
        }
        
        internal static string InterconnectionModeUnknown {
            get {
                return ResourceManager.GetString("InterconnectionModeUnknown", resourceCulture);
            }
        }
        
        internal static string Interface {
            get {
                return ResourceManager.GetString("Interface", resourceCulture);
            }
        }
        
        internal static string InterfaceBaseTypeEnum_HTTP {
            get {
                return ResourceManager.GetString("InterfaceBaseTypeEnum_HTTP", resourceCulture);
            }
        }
        
        internal static string InterfaceBaseTypeEnum_IO {
            get {
                return ResourceManager.GetString("InterfaceBaseTypeEnum_IO", resourceCulture);
            }
        }
        
        internal static string InterfaceBaseTypeEnum_MDB {
            get {
                return ResourceManager.GetString("InterfaceBaseTypeEnum_MDB", resourceCulture);
            }
        }
        
        internal static string InterfaceBaseTypeEnum_MDB_SLAVE {
            get {
                return ResourceManager.GetString("InterfaceBaseTypeEnum_MDB_SLAVE", resourceCulture);
            }
        }
        
        internal static string InterfaceBaseTypeEnum_NETWORK {
            get {
                return ResourceManager.GetString("InterfaceBaseTypeEnum_NETWORK", resourceCulture);
            }
        }
        
        internal static string InterfaceBaseTypeEnum_NONE {
            get {
                return ResourceManager.GetString("InterfaceBaseTypeEnum_NONE", resourceCulture);
            }
        }
        
        internal static string InterfaceBaseTypeEnum_SERIAL_CAN_DEVICE {
            get {
                return ResourceManager.GetString("InterfaceBaseTypeEnum_SERIAL_CAN_DEVICE", resourceCulture);
            }
        }
        
        internal static string InterfaceBaseTypeEnum_SERIAL_CAN_SCANNER {
            get {
                return ResourceManager.GetString("InterfaceBaseTypeEnum_SERIAL_CAN_SCANNER", resourceCulture);
            }
        }
        
        internal static string InterfaceBaseTypeEnum_SERIAL_ONBOARD {
            get {
                return ResourceManager.GetString("InterfaceBaseTypeEnum_SERIAL_ONBOARD", resourceCulture);
            }
        }
        
        internal static string InterfaceBaseTypeEnum_USB {
            get {
                return ResourceManager.GetString("InterfaceBaseTypeEnum_USB", resourceCulture);
            }
        }
        
        internal static string InterfaceBlocked {
            get {
                return ResourceManager.GetString("InterfaceBlocked", resourceCulture);
            }
        }
        
        internal static string InvalidProductcode {
            get {
                return ResourceManager.GetString("InvalidProductcode", resourceCulture);
            }
        }
        
        internal static string InvalidThing {
            get {
                return ResourceManager.GetString("InvalidThing", resourceCulture);
            }
        }
        
        internal static string IpAdresse {
            get {
                return ResourceManager.GetString("IpAdresse", resourceCulture);
            }
        }
        
        internal static string IpManual {
            get {
                return ResourceManager.GetString("IpManual", resourceCulture);
            }
        }
        
        internal static string IsAlreadyUsed {
            get {
                return ResourceManager.GetString("IsAlreadyUsed", resourceCulture);
            }
        }
        
        internal static string IsNoHexvalue {
            get {
                return ResourceManager.GetString("IsNoHexvalue", resourceCulture);
            }
        }
        
        internal static string Itemized {
            get {
                return ResourceManager.GetString("Itemized", resourceCulture);
            }
        }
        
        internal static string Keg {
            get {
                return ResourceManager.GetString("Keg", resourceCulture);
            }
        }
        
        internal static string KegSwitch {
            get {
                return ResourceManager.GetString("KegSwitch", resourceCulture);
            }
        }
        
        internal static string KegSwitcherMissingFailureInput {
            get {
                return ResourceManager.GetString("KegSwitcherMissingFailureInput", resourceCulture);
            }
        }
        
        internal static string KegSwitcherMissingPressureSensor {
            get {
                return ResourceManager.GetString("KegSwitcherMissingPressureSensor", resourceCulture);
            }
        }
        
        internal static string KegSwitcherMissingRecord {
            get {
                return ResourceManager.GetString("KegSwitcherMissingRecord", resourceCulture);
            }
        }
        
        internal static string KegSwitcherPressureSensorWrongNumber {
            get {
                return ResourceManager.GetString("KegSwitcherPressureSensorWrongNumber", resourceCulture);
            }
        }
        
        internal static string KegSwitcherSetupHint {
            get {
                return ResourceManager.GetString("KegSwitcherSetupHint", resourceCulture);
            }
        }
        
        internal static string KegSwitcherSetupIncomplete {
            get {
                return ResourceManager.GetString("KegSwitcherSetupIncomplete", resourceCulture);
            }
        }
        
        internal static string KegSwitcherSw2Dip1Off {
            get {
                return ResourceManager.GetString("KegSwitcherSw2Dip1Off", resourceCulture);
            }
        }
        
        internal static string KegSwitcherTypeChoice {
            get {
                return ResourceManager.GetString("KegSwitcherTypeChoice", resourceCulture);
            }
        }
        
        internal static string Keiner {
            get {
                return ResourceManager.GetString("Keiner", resourceCulture);
            }
        }
        
        internal static string KellnerDreistellig {
            get {
                return ResourceManager.GetString("KellnerDreistellig", resourceCulture);
            }
        }
        
        internal static string Kellnerschloss {
            get {
                return ResourceManager.GetString("Kellnerschloss", resourceCulture);
            }
        }
        
        internal static string Kellnerschlösser {
            get {
                return ResourceManager.GetString("Kellnerschlösser", resourceCulture);
            }
        }
        
        internal static string KeyBehavior {
            get {
                return ResourceManager.GetString("KeyBehavior", resourceCulture);
            }
        }
        
        internal static string KeyCodes {
            get {
                return ResourceManager.GetString("KeyCodes", resourceCulture);
            }
        }
        
        internal static string KeyIsBlocked {
            get {
                return ResourceManager.GetString("KeyIsBlocked", resourceCulture);
            }
        }
        
        internal static string Keynumber {
            get {
                return ResourceManager.GetString("Keynumber", resourceCulture);
            }
        }
        
        internal static string KeysAndUsers {
            get {
                return ResourceManager.GetString("KeysAndUsers", resourceCulture);
            }
        }
        
        internal static string KeySequence {
            get {
                return ResourceManager.GetString("KeySequence", resourceCulture);
            }
        }
        
        internal static string KeySequenceShort {
            get {
                return ResourceManager.GetString("KeySequenceShort", resourceCulture);
            }
        }
        
        internal static string Keysettings {
            get {
                return ResourceManager.GetString("Keysettings", resourceCulture);
            }
        }
        
        internal static string KeySingleClick {
            get {
                return ResourceManager.GetString("KeySingleClick", resourceCulture);
            }
        }
        
        internal static string KeySingleClickDescription {
            get {
                return ResourceManager.GetString("KeySingleClickDescription", resourceCulture);
            }
        }
        
        internal static string KeysPageTemplate {
            get {
                return ResourceManager.GetString("KeysPageTemplate", resourceCulture);
            }
        }
        
        internal static string KeysPageTemplateMainInfo {
            get {
                return ResourceManager.GetString("KeysPageTemplateMainInfo", resourceCulture);
            }
        }
        
        internal static string KeysSelected {
            get {
                return ResourceManager.GetString("KeysSelected", resourceCulture);
            }
        }
        
        internal static string KeyType {
            get {
                return ResourceManager.GetString("KeyType", resourceCulture);
            }
        }
        
        internal static string KeyTypeEnum_CODECAP {
            get {
                return ResourceManager.GetString("KeyTypeEnum_CODECAP", resourceCulture);
            }
        }
        
        internal static string KeyTypeEnum_CONTAINER {
            get {
                return ResourceManager.GetString("KeyTypeEnum_CONTAINER", resourceCulture);
            }
        }
        
        internal static string KeyTypeEnum_CREDIT_VIEW {
            get {
                return ResourceManager.GetString("KeyTypeEnum_CREDIT_VIEW", resourceCulture);
            }
        }
        
        internal static string KeyTypeEnum_DEVICE {
            get {
                return ResourceManager.GetString("KeyTypeEnum_DEVICE", resourceCulture);
            }
        }
        
        internal static string KeyTypeEnum_MODULE {
            get {
                return ResourceManager.GetString("KeyTypeEnum_MODULE", resourceCulture);
            }
        }
        
        internal static string KeyTypeEnum_NAVIGATION {
            get {
                return ResourceManager.GetString("KeyTypeEnum_NAVIGATION", resourceCulture);
            }
        }
        
        internal static string KeyTypeEnum_PIECES {
            get {
                return ResourceManager.GetString("KeyTypeEnum_PIECES", resourceCulture);
            }
        }
        
        internal static string KeyTypeEnum_POURER {
            get {
                return ResourceManager.GetString("KeyTypeEnum_POURER", resourceCulture);
            }
        }
        
        internal static string KeyTypeEnum_SELF_INFO {
            get {
                return ResourceManager.GetString("KeyTypeEnum_SELF_INFO", resourceCulture);
            }
        }
        
        internal static string KeyTypeEnum_START {
            get {
                return ResourceManager.GetString("KeyTypeEnum_START", resourceCulture);
            }
        }
        
        internal static string KeyTypeEnum_TAP {
            get {
                return ResourceManager.GetString("KeyTypeEnum_TAP", resourceCulture);
            }
        }
        
        internal static string KeyTypeEnum_TAPPOOL {
            get {
                return ResourceManager.GetString("KeyTypeEnum_TAPPOOL", resourceCulture);
            }
        }
        
        internal static string KeyTypeEnum_TOUCH_AND_POUR {
            get {
                return ResourceManager.GetString("KeyTypeEnum_TOUCH_AND_POUR", resourceCulture);
            }
        }
        
        internal static string KeyTypeEnum_VNC_CASH {
            get {
                return ResourceManager.GetString("KeyTypeEnum_VNC_CASH", resourceCulture);
            }
        }
        
        internal static string Kind {
            get {
                return ResourceManager.GetString("Kind", resourceCulture);
            }
        }
        
        internal static string Land {
            get {
                return ResourceManager.GetString("Land", resourceCulture);
            }
        }
        
        internal static string LängeArtikeltext {
            get {
                return ResourceManager.GetString("LängeArtikeltext", resourceCulture);
            }
        }
        
        internal static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }
        
        internal static string LayoutProductKeys {
            get {
                return ResourceManager.GetString("LayoutProductKeys", resourceCulture);
            }
        }
        
        internal static string Leerzeile {
            get {
                return ResourceManager.GetString("Leerzeile", resourceCulture);
            }
        }
        
        internal static string LeverToKeyNum {
            get {
                return ResourceManager.GetString("LeverToKeyNum", resourceCulture);
            }
        }
        
        internal static string LimitErrorDegrees {
            get {
                return ResourceManager.GetString("LimitErrorDegrees", resourceCulture);
            }
        }
        
        internal static string LimitErrorDegreesHigher {
            get {
                return ResourceManager.GetString("LimitErrorDegreesHigher", resourceCulture);
            }
        }
        
        internal static string LimitErrorDegreesLower {
            get {
                return ResourceManager.GetString("LimitErrorDegreesLower", resourceCulture);
            }
        }
        
        internal static string LimitWarnDegrees {
            get {
                return ResourceManager.GetString("LimitWarnDegrees", resourceCulture);
            }
        }
        
        internal static string LimitWarnDegreesHigher {
            get {
                return ResourceManager.GetString("LimitWarnDegreesHigher", resourceCulture);
            }
        }
        
        internal static string LimitWarnDegreesLower {
            get {
                return ResourceManager.GetString("LimitWarnDegreesLower", resourceCulture);
            }
        }
        
        internal static string LineDiameterMm10 {
            get {
                return ResourceManager.GetString("LineDiameterMm10", resourceCulture);
            }
        }
        
        internal static string LineLengthMm {
            get {
                return ResourceManager.GetString("LineLengthMm", resourceCulture);
            }
        }
        
        internal static string ListCreditsEnum_NO {
            get {
                return ResourceManager.GetString("ListCreditsEnum_NO", resourceCulture);
            }
        }
        
        internal static string ListCreditsEnum_SERVICE {
            get {
                return ResourceManager.GetString("ListCreditsEnum_SERVICE", resourceCulture);
            }
        }
        
        internal static string ListCreditsEnum_SUM {
            get {
                return ResourceManager.GetString("ListCreditsEnum_SUM", resourceCulture);
            }
        }
        
        internal static string Liter {
            get {
                return ResourceManager.GetString("Liter", resourceCulture);
            }
        }
        
        internal static string LitersPer15Min {
            get {
                return ResourceManager.GetString("LitersPer15Min", resourceCulture);
            }
        }
        
        internal static string LoadImage {
            get {
                return ResourceManager.GetString("LoadImage", resourceCulture);
            }
        }
        
        internal static string LoadNewImage {
            get {
                return ResourceManager.GetString("LoadNewImage", resourceCulture);
            }
        }
        
        internal static string LoansWithNumberSending {
            get {
                return ResourceManager.GetString("LoansWithNumberSending", resourceCulture);
            }
        }
        
        internal static string Local {
            get {
                return ResourceManager.GetString("Local", resourceCulture);
            }
        }
        
        internal static string Lock {
            get {
                return ResourceManager.GetString("Lock", resourceCulture);
            }
        }
        
        internal static string LockedAfter {
            get {
                return ResourceManager.GetString("LockedAfter", resourceCulture);
            }
        }
        
        internal static string LockGroup {
            get {
                return ResourceManager.GetString("LockGroup", resourceCulture);
            }
        }
        
        internal static string LockGroupSettingError {
            get {
                return ResourceManager.GetString("LockGroupSettingError", resourceCulture);
            }
        }
        
        internal static string LocksOnlyForMainView {
            get {
                return ResourceManager.GetString("LocksOnlyForMainView", resourceCulture);
            }
        }
        
        internal static string LockTypeEnum_LOCK_TYPE_CAN_DISPLAY {
            get {
                return ResourceManager.GetString("LockTypeEnum_LOCK_TYPE_CAN_DISPLAY", resourceCulture);
            }
        }
        
        internal static string LockTypeEnum_LOCK_TYPE_ONBOARD {
            get {
                return ResourceManager.GetString("LockTypeEnum_LOCK_TYPE_ONBOARD", resourceCulture);
            }
        }
        
        internal static string LockTypeEnum_LOCK_TYPE_RELATED_CAN_DISPLAY {
            get {
                return ResourceManager.GetString("LockTypeEnum_LOCK_TYPE_RELATED_CAN_DISPLAY", resourceCulture);
            }
        }
        
        internal static string LockWhenActive {
            get {
                return ResourceManager.GetString("LockWhenActive", resourceCulture);
            }
        }
        
        internal static string LockWhenActiveEnum_ALL_BAN {
            get {
                return ResourceManager.GetString("LockWhenActiveEnum_ALL_BAN", resourceCulture);
            }
        }
        
        internal static string LockWhenActiveEnum_NO_BAN {
            get {
                return ResourceManager.GetString("LockWhenActiveEnum_NO_BAN", resourceCulture);
            }
        }
        
        internal static string LockWhenActiveEnum_TAP_ONLY {
            get {
                return ResourceManager.GetString("LockWhenActiveEnum_TAP_ONLY", resourceCulture);
            }
        }
        
        internal static string LockWhenActiveEnum_TAPPOOL_ONLY {
            get {
                return ResourceManager.GetString("LockWhenActiveEnum_TAPPOOL_ONLY", resourceCulture);
            }
        }
        
        internal static string LogEvents {
            get {
                return ResourceManager.GetString("LogEvents", resourceCulture);
            }
        }
        
        internal static string LoginErrorAutoLogin {
            get {
                return ResourceManager.GetString("LoginErrorAutoLogin", resourceCulture);
            }
        }
        
        internal static string LoginErrorOffline_05 {
            get {
                return ResourceManager.GetString("LoginErrorOffline_05", resourceCulture);
            }
        }
        
        internal static string LoginErrorOffline_30 {
            get {
                return ResourceManager.GetString("LoginErrorOffline_30", resourceCulture);
            }
        }
        
        internal static string LoginErrorWebApp {
            get {
                return ResourceManager.GetString("LoginErrorWebApp", resourceCulture);
            }
        }
        
        internal static string LoginImage {
            get {
                return ResourceManager.GetString("LoginImage", resourceCulture);
            }
        }
        
        internal static string LoginOfflineNotPossible {
            get {
                return ResourceManager.GetString("LoginOfflineNotPossible", resourceCulture);
            }
        }
        
        internal static string Logoff {
            get {
                return ResourceManager.GetString("Logoff", resourceCulture);
            }
        }
        
        internal static string lower {
            get {
                return ResourceManager.GetString("lower", resourceCulture);
            }
        }
        
        internal static string LowerDeleteTime {
            get {
                return ResourceManager.GetString("LowerDeleteTime", resourceCulture);
            }
        }
        
        internal static string LyeCleaningFunction {
            get {
                return ResourceManager.GetString("LyeCleaningFunction", resourceCulture);
            }
        }
    }
}
