namespace ObsaTra {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    internal partial class Ausgabetexte {
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LyeCleaningTimeSeconds ähnelt.
        /// </summary>
        internal static string LyeCleaningTimeSeconds {
            get {
                return ResourceManager.GetString("LyeCleaningTimeSeconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LyeContainerVolumeMl ähnelt.
        /// </summary>
        internal static string LyeContainerVolumeMl {
            get {
                return ResourceManager.GetString("LyeContainerVolumeMl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LyePreFlushMultiplicator10 ähnelt.
        /// </summary>
        internal static string LyePreFlushMultiplicator10 {
            get {
                return ResourceManager.GetString("LyePreFlushMultiplicator10", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LyePushingAmountMl ähnelt.
        /// </summary>
        internal static string LyePushingAmountMl {
            get {
                return ResourceManager.GetString("LyePushingAmountMl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LyePushingMaxRepeat ähnelt.
        /// </summary>
        internal static string LyePushingMaxRepeat {
            get {
                return ResourceManager.GetString("LyePushingMaxRepeat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LyePushingPauseSeconds ähnelt.
        /// </summary>
        internal static string LyePushingPauseSeconds {
            get {
                return ResourceManager.GetString("LyePushingPauseSeconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LyeSafetyTimeMinutes ähnelt.
        /// </summary>
        internal static string LyeSafetyTimeMinutes {
            get {
                return ResourceManager.GetString("LyeSafetyTimeMinutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LyeType ähnelt.
        /// </summary>
        internal static string LyeType {
            get {
                return ResourceManager.GetString("LyeType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LyeTypeEnum_DOSATRON_LYE_DOSER ähnelt.
        /// </summary>
        internal static string LyeTypeEnum_DOSATRON_LYE_DOSER {
            get {
                return ResourceManager.GetString("LyeTypeEnum_DOSATRON_LYE_DOSER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LyeTypeEnum_MANUAL_LYE_TANK ähnelt.
        /// </summary>
        internal static string LyeTypeEnum_MANUAL_LYE_TANK {
            get {
                return ResourceManager.GetString("LyeTypeEnum_MANUAL_LYE_TANK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MailRecipient ähnelt.
        /// </summary>
        internal static string MailRecipient {
            get {
                return ResourceManager.GetString("MailRecipient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MainLock ähnelt.
        /// </summary>
        internal static string MainLock {
            get {
                return ResourceManager.GetString("MainLock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Mainmodule ähnelt.
        /// </summary>
        internal static string Mainmodule {
            get {
                return ResourceManager.GetString("Mainmodule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ManagerDisallowed ähnelt.
        /// </summary>
        internal static string ManagerDisallowed {
            get {
                return ResourceManager.GetString("ManagerDisallowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Master ähnelt.
        /// </summary>
        internal static string Master {
            get {
                return ResourceManager.GetString("Master", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Max ähnelt.
        /// </summary>
        internal static string Max {
            get {
                return ResourceManager.GetString("Max", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxActiveKegs ähnelt.
        /// </summary>
        internal static string MaxActiveKegs {
            get {
                return ResourceManager.GetString("MaxActiveKegs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxAllowedActive ähnelt.
        /// </summary>
        internal static string MaxAllowedActive {
            get {
                return ResourceManager.GetString("MaxAllowedActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxCharLength ähnelt.
        /// </summary>
        internal static string MaxCharLength {
            get {
                return ResourceManager.GetString("MaxCharLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxCleaner ähnelt.
        /// </summary>
        internal static string MaxCleaner {
            get {
                return ResourceManager.GetString("MaxCleaner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxCleaner_Sw1_Dip1_Off ähnelt.
        /// </summary>
        internal static string MaxCleaner_Sw1_Dip1_Off {
            get {
                return ResourceManager.GetString("MaxCleaner_Sw1_Dip1_Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxCleaner_Sw1_Dip1_On ähnelt.
        /// </summary>
        internal static string MaxCleaner_Sw1_Dip1_On {
            get {
                return ResourceManager.GetString("MaxCleaner_Sw1_Dip1_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxCleaner_Sw1_Dip2_Off ähnelt.
        /// </summary>
        internal static string MaxCleaner_Sw1_Dip2_Off {
            get {
                return ResourceManager.GetString("MaxCleaner_Sw1_Dip2_Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxCleaner_Sw1_Dip2_On ähnelt.
        /// </summary>
        internal static string MaxCleaner_Sw1_Dip2_On {
            get {
                return ResourceManager.GetString("MaxCleaner_Sw1_Dip2_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxCleaner_Sw2_Dip1_Off ähnelt.
        /// </summary>
        internal static string MaxCleaner_Sw2_Dip1_Off {
            get {
                return ResourceManager.GetString("MaxCleaner_Sw2_Dip1_Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxCleaner_Sw2_Dip1_On ähnelt.
        /// </summary>
        internal static string MaxCleaner_Sw2_Dip1_On {
            get {
                return ResourceManager.GetString("MaxCleaner_Sw2_Dip1_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxCleaner_Sw2_Dip2_Off ähnelt.
        /// </summary>
        internal static string MaxCleaner_Sw2_Dip2_Off {
            get {
                return ResourceManager.GetString("MaxCleaner_Sw2_Dip2_Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxCleaner_Sw2_Dip2_On ähnelt.
        /// </summary>
        internal static string MaxCleaner_Sw2_Dip2_On {
            get {
                return ResourceManager.GetString("MaxCleaner_Sw2_Dip2_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxCleanerSw2_Dip1_Off ähnelt.
        /// </summary>
        internal static string MaxCleanerSw2_Dip1_Off {
            get {
                return ResourceManager.GetString("MaxCleanerSw2_Dip1_Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxCleanerSw2_Dip1_On ähnelt.
        /// </summary>
        internal static string MaxCleanerSw2_Dip1_On {
            get {
                return ResourceManager.GetString("MaxCleanerSw2_Dip1_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxCleanerSw2_Dip2_Off ähnelt.
        /// </summary>
        internal static string MaxCleanerSw2_Dip2_Off {
            get {
                return ResourceManager.GetString("MaxCleanerSw2_Dip2_Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxCleanerSw2_Dip2_On ähnelt.
        /// </summary>
        internal static string MaxCleanerSw2_Dip2_On {
            get {
                return ResourceManager.GetString("MaxCleanerSw2_Dip2_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxCountReached ähnelt.
        /// </summary>
        internal static string MaxCountReached {
            get {
                return ResourceManager.GetString("MaxCountReached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxCreditSizeReached ähnelt.
        /// </summary>
        internal static string MaxCreditSizeReached {
            get {
                return ResourceManager.GetString("MaxCreditSizeReached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxLyeAmount ähnelt.
        /// </summary>
        internal static string MaxLyeAmount {
            get {
                return ResourceManager.GetString("MaxLyeAmount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxLyeFlowMlPerSec ähnelt.
        /// </summary>
        internal static string MaxLyeFlowMlPerSec {
            get {
                return ResourceManager.GetString("MaxLyeFlowMlPerSec", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxReached ähnelt.
        /// </summary>
        internal static string MaxReached {
            get {
                return ResourceManager.GetString("MaxReached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxSodaFlowMlPerSec ähnelt.
        /// </summary>
        internal static string MaxSodaFlowMlPerSec {
            get {
                return ResourceManager.GetString("MaxSodaFlowMlPerSec", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MaxWaterFlowMlPerSec ähnelt.
        /// </summary>
        internal static string MaxWaterFlowMlPerSec {
            get {
                return ResourceManager.GetString("MaxWaterFlowMlPerSec", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MDBBetriebsmodus ähnelt.
        /// </summary>
        internal static string MDBBetriebsmodus {
            get {
                return ResourceManager.GetString("MDBBetriebsmodus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MDBBetriebsmodusEnum_MULTI_SESSION ähnelt.
        /// </summary>
        internal static string MDBBetriebsmodusEnum_MULTI_SESSION {
            get {
                return ResourceManager.GetString("MDBBetriebsmodusEnum_MULTI_SESSION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MDBBetriebsmodusEnum_SINGLE_SESSION ähnelt.
        /// </summary>
        internal static string MDBBetriebsmodusEnum_SINGLE_SESSION {
            get {
                return ResourceManager.GetString("MDBBetriebsmodusEnum_SINGLE_SESSION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Meldung ähnelt.
        /// </summary>
        internal static string Meldung {
            get {
                return ResourceManager.GetString("Meldung", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MenuButtons ähnelt.
        /// </summary>
        internal static string MenuButtons {
            get {
                return ResourceManager.GetString("MenuButtons", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MenuTree ähnelt.
        /// </summary>
        internal static string MenuTree {
            get {
                return ResourceManager.GetString("MenuTree", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MessageType_BASIC ähnelt.
        /// </summary>
        internal static string MessageType_BASIC {
            get {
                return ResourceManager.GetString("MessageType_BASIC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MessageType_ERROR ähnelt.
        /// </summary>
        internal static string MessageType_ERROR {
            get {
                return ResourceManager.GetString("MessageType_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MessageType_ERROR_SERIOUS ähnelt.
        /// </summary>
        internal static string MessageType_ERROR_SERIOUS {
            get {
                return ResourceManager.GetString("MessageType_ERROR_SERIOUS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MessageType_INFO ähnelt.
        /// </summary>
        internal static string MessageType_INFO {
            get {
                return ResourceManager.GetString("MessageType_INFO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MessageType_NOTICE ähnelt.
        /// </summary>
        internal static string MessageType_NOTICE {
            get {
                return ResourceManager.GetString("MessageType_NOTICE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MessageType_WARNING ähnelt.
        /// </summary>
        internal static string MessageType_WARNING {
            get {
                return ResourceManager.GetString("MessageType_WARNING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Min ähnelt.
        /// </summary>
        internal static string Min {
            get {
                return ResourceManager.GetString("Min", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MinAmountMl ähnelt.
        /// </summary>
        internal static string MinAmountMl {
            get {
                return ResourceManager.GetString("MinAmountMl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MinCharLength ähnelt.
        /// </summary>
        internal static string MinCharLength {
            get {
                return ResourceManager.GetString("MinCharLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MinimumAge ähnelt.
        /// </summary>
        internal static string MinimumAge {
            get {
                return ResourceManager.GetString("MinimumAge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MinLyeDemandExceedsContainer ähnelt.
        /// </summary>
        internal static string MinLyeDemandExceedsContainer {
            get {
                return ResourceManager.GetString("MinLyeDemandExceedsContainer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MinPumpPerformance ähnelt.
        /// </summary>
        internal static string MinPumpPerformance {
            get {
                return ResourceManager.GetString("MinPumpPerformance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MinusCreditDelete ähnelt.
        /// </summary>
        internal static string MinusCreditDelete {
            get {
                return ResourceManager.GetString("MinusCreditDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MinusCreditDeleteAktiv ähnelt.
        /// </summary>
        internal static string MinusCreditDeleteAktiv {
            get {
                return ResourceManager.GetString("MinusCreditDeleteAktiv", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MinusCreditDeleteChk ähnelt.
        /// </summary>
        internal static string MinusCreditDeleteChk {
            get {
                return ResourceManager.GetString("MinusCreditDeleteChk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Minuszeichen ähnelt.
        /// </summary>
        internal static string Minuszeichen {
            get {
                return ResourceManager.GetString("Minuszeichen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Minutes ähnelt.
        /// </summary>
        internal static string Minutes {
            get {
                return ResourceManager.GetString("Minutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MissingCashForCreditForwarding ähnelt.
        /// </summary>
        internal static string MissingCashForCreditForwarding {
            get {
                return ResourceManager.GetString("MissingCashForCreditForwarding", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MissingDeviceAP ähnelt.
        /// </summary>
        internal static string MissingDeviceAP {
            get {
                return ResourceManager.GetString("MissingDeviceAP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MissingDisplay ähnelt.
        /// </summary>
        internal static string MissingDisplay {
            get {
                return ResourceManager.GetString("MissingDisplay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MissingDrinkarticle ähnelt.
        /// </summary>
        internal static string MissingDrinkarticle {
            get {
                return ResourceManager.GetString("MissingDrinkarticle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MissingFile ähnelt.
        /// </summary>
        internal static string MissingFile {
            get {
                return ResourceManager.GetString("MissingFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MissingInput ähnelt.
        /// </summary>
        internal static string MissingInput {
            get {
                return ResourceManager.GetString("MissingInput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MissingOrInvalidUser ähnelt.
        /// </summary>
        internal static string MissingOrInvalidUser {
            get {
                return ResourceManager.GetString("MissingOrInvalidUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MissingSelection ähnelt.
        /// </summary>
        internal static string MissingSelection {
            get {
                return ResourceManager.GetString("MissingSelection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MissingThing ähnelt.
        /// </summary>
        internal static string MissingThing {
            get {
                return ResourceManager.GetString("MissingThing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MissingThing_i ähnelt.
        /// </summary>
        internal static string MissingThing_i {
            get {
                return ResourceManager.GetString("MissingThing_i", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MixPartner ähnelt.
        /// </summary>
        internal static string MixPartner {
            get {
                return ResourceManager.GetString("MixPartner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MixPartnerIsSelf ähnelt.
        /// </summary>
        internal static string MixPartnerIsSelf {
            get {
                return ResourceManager.GetString("MixPartnerIsSelf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MixPartnerMissingInModule ähnelt.
        /// </summary>
        internal static string MixPartnerMissingInModule {
            get {
                return ResourceManager.GetString("MixPartnerMissingInModule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MixRatio ähnelt.
        /// </summary>
        internal static string MixRatio {
            get {
                return ResourceManager.GetString("MixRatio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MixSequenceAdd ähnelt.
        /// </summary>
        internal static string MixSequenceAdd {
            get {
                return ResourceManager.GetString("MixSequenceAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MixSequenceTypeEnum_ADMIXTURE_LIMITED ähnelt.
        /// </summary>
        internal static string MixSequenceTypeEnum_ADMIXTURE_LIMITED {
            get {
                return ResourceManager.GetString("MixSequenceTypeEnum_ADMIXTURE_LIMITED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MixSequenceTypeEnum_ADMIXTURE_NOT_LIMITED ähnelt.
        /// </summary>
        internal static string MixSequenceTypeEnum_ADMIXTURE_NOT_LIMITED {
            get {
                return ResourceManager.GetString("MixSequenceTypeEnum_ADMIXTURE_NOT_LIMITED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MixSequenceTypeEnum_MAIN_PRODUCT ähnelt.
        /// </summary>
        internal static string MixSequenceTypeEnum_MAIN_PRODUCT {
            get {
                return ResourceManager.GetString("MixSequenceTypeEnum_MAIN_PRODUCT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MixSequenceTypeEnum_PAUSE ähnelt.
        /// </summary>
        internal static string MixSequenceTypeEnum_PAUSE {
            get {
                return ResourceManager.GetString("MixSequenceTypeEnum_PAUSE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MixSequenceTypeEnum_WITH_MAIN_PRODUCT ähnelt.
        /// </summary>
        internal static string MixSequenceTypeEnum_WITH_MAIN_PRODUCT {
            get {
                return ResourceManager.GetString("MixSequenceTypeEnum_WITH_MAIN_PRODUCT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ml ähnelt.
        /// </summary>
        internal static string ml {
            get {
                return ResourceManager.GetString("ml", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_DatenEMiFileConvertTo ähnelt.
        /// </summary>
        internal static string MN_DatenEMiFileConvertTo {
            get {
                return ResourceManager.GetString("MN_DatenEMiFileConvertTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_ExportArtikel ähnelt.
        /// </summary>
        internal static string MN_ExportArtikel {
            get {
                return ResourceManager.GetString("MN_ExportArtikel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_ExportCanOverview ähnelt.
        /// </summary>
        internal static string MN_ExportCanOverview {
            get {
                return ResourceManager.GetString("MN_ExportCanOverview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_ExportKeyOverview ähnelt.
        /// </summary>
        internal static string MN_ExportKeyOverview {
            get {
                return ResourceManager.GetString("MN_ExportKeyOverview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_ExportRcd ähnelt.
        /// </summary>
        internal static string MN_ExportRcd {
            get {
                return ResourceManager.GetString("MN_ExportRcd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_ExportSystemOverview ähnelt.
        /// </summary>
        internal static string MN_ExportSystemOverview {
            get {
                return ResourceManager.GetString("MN_ExportSystemOverview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_ExportUserAndKey ähnelt.
        /// </summary>
        internal static string MN_ExportUserAndKey {
            get {
                return ResourceManager.GetString("MN_ExportUserAndKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_fontToolStripMenuItem ähnelt.
        /// </summary>
        internal static string MN_fontToolStripMenuItem {
            get {
                return ResourceManager.GetString("MN_fontToolStripMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_funktionenToolStripMenuItem ähnelt.
        /// </summary>
        internal static string MN_funktionenToolStripMenuItem {
            get {
                return ResourceManager.GetString("MN_funktionenToolStripMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_großToolStripMenuItem ähnelt.
        /// </summary>
        internal static string MN_großToolStripMenuItem {
            get {
                return ResourceManager.GetString("MN_großToolStripMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mitteToolStripMenuItem ähnelt.
        /// </summary>
        internal static string MN_mitteToolStripMenuItem {
            get {
                return ResourceManager.GetString("MN_mitteToolStripMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniAbout ähnelt.
        /// </summary>
        internal static string MN_mniAbout {
            get {
                return ResourceManager.GetString("MN_mniAbout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniAdminValidFields ähnelt.
        /// </summary>
        internal static string MN_mniAdminValidFields {
            get {
                return ResourceManager.GetString("MN_mniAdminValidFields", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniAdminValidTree ähnelt.
        /// </summary>
        internal static string MN_mniAdminValidTree {
            get {
                return ResourceManager.GetString("MN_mniAdminValidTree", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniBackup ähnelt.
        /// </summary>
        internal static string MN_mniBackup {
            get {
                return ResourceManager.GetString("MN_mniBackup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniBackupMenue ähnelt.
        /// </summary>
        internal static string MN_mniBackupMenue {
            get {
                return ResourceManager.GetString("MN_mniBackupMenue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniBasicSettingsInit ähnelt.
        /// </summary>
        internal static string MN_mniBasicSettingsInit {
            get {
                return ResourceManager.GetString("MN_mniBasicSettingsInit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniCanNodeObjects ähnelt.
        /// </summary>
        internal static string MN_mniCanNodeObjects {
            get {
                return ResourceManager.GetString("MN_mniCanNodeObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniChangeUser ähnelt.
        /// </summary>
        internal static string MN_mniChangeUser {
            get {
                return ResourceManager.GetString("MN_mniChangeUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniCheck ähnelt.
        /// </summary>
        internal static string MN_mniCheck {
            get {
                return ResourceManager.GetString("MN_mniCheck", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniClose ähnelt.
        /// </summary>
        internal static string MN_mniClose {
            get {
                return ResourceManager.GetString("MN_mniClose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniDataToolStrip ähnelt.
        /// </summary>
        internal static string MN_mniDataToolStrip {
            get {
                return ResourceManager.GetString("MN_mniDataToolStrip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniDatenExport ähnelt.
        /// </summary>
        internal static string MN_mniDatenExport {
            get {
                return ResourceManager.GetString("MN_mniDatenExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniDeveloper ähnelt.
        /// </summary>
        internal static string MN_mniDeveloper {
            get {
                return ResourceManager.GetString("MN_mniDeveloper", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniDalretiaQSupport ähnelt.
        /// </summary>
        internal static string MN_mniDalretiaQSupport {
            get {
                return ResourceManager.GetString("MN_mniDalretiaQSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniDisplayLog ähnelt.
        /// </summary>
        internal static string MN_mniDisplayLog {
            get {
                return ResourceManager.GetString("MN_mniDisplayLog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniDownload ähnelt.
        /// </summary>
        internal static string MN_mniDownload {
            get {
                return ResourceManager.GetString("MN_mniDownload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniDownloadMenue ähnelt.
        /// </summary>
        internal static string MN_mniDownloadMenue {
            get {
                return ResourceManager.GetString("MN_mniDownloadMenue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniExit ähnelt.
        /// </summary>
        internal static string MN_mniExit {
            get {
                return ResourceManager.GetString("MN_mniExit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniExport ähnelt.
        /// </summary>
        internal static string MN_mniExport {
            get {
                return ResourceManager.GetString("MN_mniExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniExtras ähnelt.
        /// </summary>
        internal static string MN_mniExtras {
            get {
                return ResourceManager.GetString("MN_mniExtras", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniFile ähnelt.
        /// </summary>
        internal static string MN_mniFile {
            get {
                return ResourceManager.GetString("MN_mniFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniFileAssistenceNewConfig ähnelt.
        /// </summary>
        internal static string MN_mniFileAssistenceNewConfig {
            get {
                return ResourceManager.GetString("MN_mniFileAssistenceNewConfig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniFileConvertTo ähnelt.
        /// </summary>
        internal static string MN_mniFileConvertTo {
            get {
                return ResourceManager.GetString("MN_mniFileConvertTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniFileConvertToXX_X_X ähnelt.
        /// </summary>
        internal static string MN_mniFileConvertToXX_X_X {
            get {
                return ResourceManager.GetString("MN_mniFileConvertToXX_X_X", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniFileNewConfig ähnelt.
        /// </summary>
        internal static string MN_mniFileNewConfig {
            get {
                return ResourceManager.GetString("MN_mniFileNewConfig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniFileOpenProfile ähnelt.
        /// </summary>
        internal static string MN_mniFileOpenProfile {
            get {
                return ResourceManager.GetString("MN_mniFileOpenProfile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniImport ähnelt.
        /// </summary>
        internal static string MN_mniImport {
            get {
                return ResourceManager.GetString("MN_mniImport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniImportantNote ähnelt.
        /// </summary>
        internal static string MN_mniImportantNote {
            get {
                return ResourceManager.GetString("MN_mniImportantNote", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniImportArticle ähnelt.
        /// </summary>
        internal static string MN_mniImportArticle {
            get {
                return ResourceManager.GetString("MN_mniImportArticle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniImportRcd ähnelt.
        /// </summary>
        internal static string MN_mniImportRcd {
            get {
                return ResourceManager.GetString("MN_mniImportRcd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniImportUserAndKey ähnelt.
        /// </summary>
        internal static string MN_mniImportUserAndKey {
            get {
                return ResourceManager.GetString("MN_mniImportUserAndKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniLastOpenFiles ähnelt.
        /// </summary>
        internal static string MN_mniLastOpenFiles {
            get {
                return ResourceManager.GetString("MN_mniLastOpenFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniLayoutProdukttasten ähnelt.
        /// </summary>
        internal static string MN_mniLayoutProdukttasten {
            get {
                return ResourceManager.GetString("MN_mniLayoutProdukttasten", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniLogin ähnelt.
        /// </summary>
        internal static string MN_mniLogin {
            get {
                return ResourceManager.GetString("MN_mniLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniModule ähnelt.
        /// </summary>
        internal static string MN_mniModule {
            get {
                return ResourceManager.GetString("MN_mniModule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniModuleAdd ähnelt.
        /// </summary>
        internal static string MN_mniModuleAdd {
            get {
                return ResourceManager.GetString("MN_mniModuleAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniModuleCopy ähnelt.
        /// </summary>
        internal static string MN_mniModuleCopy {
            get {
                return ResourceManager.GetString("MN_mniModuleCopy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniModuleDelete ähnelt.
        /// </summary>
        internal static string MN_mniModuleDelete {
            get {
                return ResourceManager.GetString("MN_mniModuleDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniModuleImport ähnelt.
        /// </summary>
        internal static string MN_mniModuleImport {
            get {
                return ResourceManager.GetString("MN_mniModuleImport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniOptionen ähnelt.
        /// </summary>
        internal static string MN_mniOptionen {
            get {
                return ResourceManager.GetString("MN_mniOptionen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniOptionenKeyLayout ähnelt.
        /// </summary>
        internal static string MN_mniOptionenKeyLayout {
            get {
                return ResourceManager.GetString("MN_mniOptionenKeyLayout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_MniPinSystemAdmin ähnelt.
        /// </summary>
        internal static string MN_MniPinSystemAdmin {
            get {
                return ResourceManager.GetString("MN_MniPinSystemAdmin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniQualityTools ähnelt.
        /// </summary>
        internal static string MN_mniQualityTools {
            get {
                return ResourceManager.GetString("MN_mniQualityTools", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniRefresh ähnelt.
        /// </summary>
        internal static string MN_mniRefresh {
            get {
                return ResourceManager.GetString("MN_mniRefresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniRestart ähnelt.
        /// </summary>
        internal static string MN_mniRestart {
            get {
                return ResourceManager.GetString("MN_mniRestart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniSave ähnelt.
        /// </summary>
        internal static string MN_mniSave {
            get {
                return ResourceManager.GetString("MN_mniSave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniSaveAs ähnelt.
        /// </summary>
        internal static string MN_mniSaveAs {
            get {
                return ResourceManager.GetString("MN_mniSaveAs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniScreenshots ähnelt.
        /// </summary>
        internal static string MN_mniScreenshots {
            get {
                return ResourceManager.GetString("MN_mniScreenshots", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniSelectDeviceApi ähnelt.
        /// </summary>
        internal static string MN_mniSelectDeviceApi {
            get {
                return ResourceManager.GetString("MN_mniSelectDeviceApi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniObsatraApi ähnelt.
        /// </summary>
        internal static string MN_mniObsatraApi {
            get {
                return ResourceManager.GetString("MN_mniObsatraApi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniSqlScript ähnelt.
        /// </summary>
        internal static string MN_mniSqlScript {
            get {
                return ResourceManager.GetString("MN_mniSqlScript", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniTaltanorSystemFiles ähnelt.
        /// </summary>
        internal static string MN_mniTaltanorSystemFiles {
            get {
                return ResourceManager.GetString("MN_mniTaltanorSystemFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniSynchronice ähnelt.
        /// </summary>
        internal static string MN_mniSynchronice {
            get {
                return ResourceManager.GetString("MN_mniSynchronice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniSystemJournal ähnelt.
        /// </summary>
        internal static string MN_mniSystemJournal {
            get {
                return ResourceManager.GetString("MN_mniSystemJournal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniSystemJournalCustomer ähnelt.
        /// </summary>
        internal static string MN_mniSystemJournalCustomer {
            get {
                return ResourceManager.GetString("MN_mniSystemJournalCustomer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniTechnician ähnelt.
        /// </summary>
        internal static string MN_mniTechnician {
            get {
                return ResourceManager.GetString("MN_mniTechnician", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniThirdPartyLicenses ähnelt.
        /// </summary>
        internal static string MN_mniThirdPartyLicenses {
            get {
                return ResourceManager.GetString("MN_mniThirdPartyLicenses", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniTransaktionen ähnelt.
        /// </summary>
        internal static string MN_mniTransaktionen {
            get {
                return ResourceManager.GetString("MN_mniTransaktionen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniUpload ähnelt.
        /// </summary>
        internal static string MN_mniUpload {
            get {
                return ResourceManager.GetString("MN_mniUpload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniUploadMenue ähnelt.
        /// </summary>
        internal static string MN_mniUploadMenue {
            get {
                return ResourceManager.GetString("MN_mniUploadMenue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniUploadReport ähnelt.
        /// </summary>
        internal static string MN_mniUploadReport {
            get {
                return ResourceManager.GetString("MN_mniUploadReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_mniVersion ähnelt.
        /// </summary>
        internal static string MN_mniVersion {
            get {
                return ResourceManager.GetString("MN_mniVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_normalToolStripMenuItem ähnelt.
        /// </summary>
        internal static string MN_normalToolStripMenuItem {
            get {
                return ResourceManager.GetString("MN_normalToolStripMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_Representation2800MenuItem ähnelt.
        /// </summary>
        internal static string MN_Representation2800MenuItem {
            get {
                return ResourceManager.GetString("MN_Representation2800MenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_RepresentationUltraLightMenuItem ähnelt.
        /// </summary>
        internal static string MN_RepresentationUltraLightMenuItem {
            get {
                return ResourceManager.GetString("MN_RepresentationUltraLightMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_SaveToolStripMenuItem ähnelt.
        /// </summary>
        internal static string MN_SaveToolStripMenuItem {
            get {
                return ResourceManager.GetString("MN_SaveToolStripMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_tarTestToolStripMenuItem ähnelt.
        /// </summary>
        internal static string MN_tarTestToolStripMenuItem {
            get {
                return ResourceManager.GetString("MN_tarTestToolStripMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_TSMITaltanorApiDownload ähnelt.
        /// </summary>
        internal static string MN_TSMITaltanorApiDownload {
            get {
                return ResourceManager.GetString("MN_TSMITaltanorApiDownload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_TSMITaltanorApiDownloadItem_Id ähnelt.
        /// </summary>
        internal static string MN_TSMITaltanorApiDownloadItem_Id {
            get {
                return ResourceManager.GetString("MN_TSMITaltanorApiDownloadItem_Id", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_TSMITaltanorApiDownloadItem_Refresh ähnelt.
        /// </summary>
        internal static string MN_TSMITaltanorApiDownloadItem_Refresh {
            get {
                return ResourceManager.GetString("MN_TSMITaltanorApiDownloadItem_Refresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_TSMITaltanorApiUpload ähnelt.
        /// </summary>
        internal static string MN_TSMITaltanorApiUpload {
            get {
                return ResourceManager.GetString("MN_TSMITaltanorApiUpload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_TSMITaltanorApiUploadItem_Id ähnelt.
        /// </summary>
        internal static string MN_TSMITaltanorApiUploadItem_Id {
            get {
                return ResourceManager.GetString("MN_TSMITaltanorApiUploadItem_Id", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_TSMITaltanorApiUploadItem_Refresh ähnelt.
        /// </summary>
        internal static string MN_TSMITaltanorApiUploadItem_Refresh {
            get {
                return ResourceManager.GetString("MN_TSMITaltanorApiUploadItem_Refresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_UploadToolStripMenuItem ähnelt.
        /// </summary>
        internal static string MN_UploadToolStripMenuItem {
            get {
                return ResourceManager.GetString("MN_UploadToolStripMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MN_xxToolStripMenuItem ähnelt.
        /// </summary>
        internal static string MN_xxToolStripMenuItem {
            get {
                return ResourceManager.GetString("MN_xxToolStripMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Mode ähnelt.
        /// </summary>
        internal static string Mode {
            get {
                return ResourceManager.GetString("Mode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Modul ähnelt.
        /// </summary>
        internal static string Modul {
            get {
                return ResourceManager.GetString("Modul", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ModuleName ähnelt.
        /// </summary>
        internal static string ModuleName {
            get {
                return ResourceManager.GetString("ModuleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ModuleSettings ähnelt.
        /// </summary>
        internal static string ModuleSettings {
            get {
                return ResourceManager.GetString("ModuleSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ModulIdAlreadyExists ähnelt.
        /// </summary>
        internal static string ModulIdAlreadyExists {
            get {
                return ResourceManager.GetString("ModulIdAlreadyExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ModulNr ähnelt.
        /// </summary>
        internal static string ModulNr {
            get {
                return ResourceManager.GetString("ModulNr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MSeconds ähnelt.
        /// </summary>
        internal static string MSeconds {
            get {
                return ResourceManager.GetString("MSeconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die msek ähnelt.
        /// </summary>
        internal static string msek {
            get {
                return ResourceManager.GetString("msek", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Msg_ScaleDoor001 ähnelt.
        /// </summary>
        internal static string Msg_ScaleDoor001 {
            get {
                return ResourceManager.GetString("Msg_ScaleDoor001", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MultiSelectionOnlyDelete ähnelt.
        /// </summary>
        internal static string MultiSelectionOnlyDelete {
            get {
                return ResourceManager.GetString("MultiSelectionOnlyDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MultiselectNotDeletable ähnelt.
        /// </summary>
        internal static string MultiselectNotDeletable {
            get {
                return ResourceManager.GetString("MultiselectNotDeletable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die MultiselectNothingDeletable ähnelt.
        /// </summary>
        internal static string MultiselectNothingDeletable {
            get {
                return ResourceManager.GetString("MultiselectNothingDeletable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Name ähnelt.
        /// </summary>
        internal static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Negativ ähnelt.
        /// </summary>
        internal static string Negativ {
            get {
                return ResourceManager.GetString("Negativ", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NetworkProtocolEnum_HTTP ähnelt.
        /// </summary>
        internal static string NetworkProtocolEnum_HTTP {
            get {
                return ResourceManager.GetString("NetworkProtocolEnum_HTTP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NetworkProtocolEnum_TCP ähnelt.
        /// </summary>
        internal static string NetworkProtocolEnum_TCP {
            get {
                return ResourceManager.GetString("NetworkProtocolEnum_TCP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NetworkProtocolEnum_UDP ähnelt.
        /// </summary>
        internal static string NetworkProtocolEnum_UDP {
            get {
                return ResourceManager.GetString("NetworkProtocolEnum_UDP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NetworkState ähnelt.
        /// </summary>
        internal static string NetworkState {
            get {
                return ResourceManager.GetString("NetworkState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Netzwerkparameter ähnelt.
        /// </summary>
        internal static string Netzwerkparameter {
            get {
                return ResourceManager.GetString("Netzwerkparameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Never ähnelt.
        /// </summary>
        internal static string Never {
            get {
                return ResourceManager.GetString("Never", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die New ähnelt.
        /// </summary>
        internal static string New {
            get {
                return ResourceManager.GetString("New", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NewArticle ähnelt.
        /// </summary>
        internal static string NewArticle {
            get {
                return ResourceManager.GetString("NewArticle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NewModuleAsDataMaster ähnelt.
        /// </summary>
        internal static string NewModuleAsDataMaster {
            get {
                return ResourceManager.GetString("NewModuleAsDataMaster", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NewModuleAsSlave ähnelt.
        /// </summary>
        internal static string NewModuleAsSlave {
            get {
                return ResourceManager.GetString("NewModuleAsSlave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NewModuleDescription ähnelt.
        /// </summary>
        internal static string NewModuleDescription {
            get {
                return ResourceManager.GetString("NewModuleDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NewModuleNumber ähnelt.
        /// </summary>
        internal static string NewModuleNumber {
            get {
                return ResourceManager.GetString("NewModuleNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NewProductKey ähnelt.
        /// </summary>
        internal static string NewProductKey {
            get {
                return ResourceManager.GetString("NewProductKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Next ähnelt.
        /// </summary>
        internal static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NextKey ähnelt.
        /// </summary>
        internal static string NextKey {
            get {
                return ResourceManager.GetString("NextKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NichtAbgerechnet ähnelt.
        /// </summary>
        internal static string NichtAbgerechnet {
            get {
                return ResourceManager.GetString("NichtAbgerechnet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No ähnelt.
        /// </summary>
        internal static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NoAmount ähnelt.
        /// </summary>
        internal static string NoAmount {
            get {
                return ResourceManager.GetString("NoAmount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NoCanNodeDefined ähnelt.
        /// </summary>
        internal static string NoCanNodeDefined {
            get {
                return ResourceManager.GetString("NoCanNodeDefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NoCanNodeDefinedForFlowCounter ähnelt.
        /// </summary>
        internal static string NoCanNodeDefinedForFlowCounter {
            get {
                return ResourceManager.GetString("NoCanNodeDefinedForFlowCounter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NochNichtJustiert ähnelt.
        /// </summary>
        internal static string NochNichtJustiert {
            get {
                return ResourceManager.GetString("NochNichtJustiert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NoConfigDBScript ähnelt.
        /// </summary>
        internal static string NoConfigDBScript {
            get {
                return ResourceManager.GetString("NoConfigDBScript", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NoConfigLoaded ähnelt.
        /// </summary>
        internal static string NoConfigLoaded {
            get {
                return ResourceManager.GetString("NoConfigLoaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NoConnectionTo ähnelt.
        /// </summary>
        internal static string NoConnectionTo {
            get {
                return ResourceManager.GetString("NoConnectionTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NoDataFound ähnelt.
        /// </summary>
        internal static string NoDataFound {
            get {
                return ResourceManager.GetString("NoDataFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NoDataSelected ähnelt.
        /// </summary>
        internal static string NoDataSelected {
            get {
                return ResourceManager.GetString("NoDataSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NoDelete ähnelt.
        /// </summary>
        internal static string NoDelete {
            get {
                return ResourceManager.GetString("NoDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NoDiscription ähnelt.
        /// </summary>
        internal static string NoDiscription {
            get {
                return ResourceManager.GetString("NoDiscription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NoDisplay ähnelt.
        /// </summary>
        internal static string NoDisplay {
            get {
                return ResourceManager.GetString("NoDisplay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NoErrorFound ähnelt.
        /// </summary>
        internal static string NoErrorFound {
            get {
                return ResourceManager.GetString("NoErrorFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NoGermanSpecialCharactersAllowed ähnelt.
        /// </summary>
        internal static string NoGermanSpecialCharactersAllowed {
            get {
                return ResourceManager.GetString("NoGermanSpecialCharactersAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NoKegSwitcher ähnelt.
        /// </summary>
        internal static string NoKegSwitcher {
            get {
                return ResourceManager.GetString("NoKegSwitcher", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NoKeyForScale ähnelt.
        /// </summary>
        internal static string NoKeyForScale {
            get {
                return ResourceManager.GetString("NoKeyForScale", resourceCulture);
            }
        }
    }
}
