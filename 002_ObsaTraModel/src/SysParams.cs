/*
 * Holds fixed hardware limits and other constants, plus a name-keyed table of allowed value ranges
 * that callers fetch through GetRange. The static constructor fills the table once, then calls
 * InitializeRanges to adjust a few bounds from the data loader's major version and the active
 * module's hardware platform. Plain constants are compiled into callers and do not start that
 * constructor; the first use of GetRange, BaseLoadSwitchingTimesMinutes or InitializeRanges does.
 * Callers ask for an integer Range or a DoubleRange under the same key. A missing key throws at
 * development user level, and otherwise is logged and answered with a range of the full int span.
 */
using ObsaTra.DataManager;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model
{
    /// <summary>
    /// Class containg all constants and other static points of information
    /// </summary>
    public static class SysParams
    {
        /// <summary>
        /// Counts of attached devices by kind. All are short constants, well under the short limit
        /// of 32767.
        /// </summary>
        public const short MaxCanNodes = 32;
        public const short MaxPrinterConnected = 1;
        public const short MaxFlowCounter = 48;
        public const short MaxEmptyIndicator = 48;
        //digital output
        public const short MaxValves = 96;
        public const short MaxScales = 48;
        public const short MaxScaleDoors = 48;
        public const short MaxTapPools = 48;

        /// <summary>
        /// Separate from the "ValvePulsingAmount" table entry below, which has its own bounds of
        /// 0..9999.
        /// </summary>
        public const short ValvePulsingAmountMax = 500; //ml
        public const short ValvePulsingAmountMin = 30; //ml
        public const short ValvePulsingAmountZero = 0; //ml

        /// <summary>
        /// Upper bound for a drink article cash PLU number. It is four digits, the same as the
        /// 1..9999 upper bound used for "AllowedTableRanges" and "MixValveGroupId" below.
        /// </summary>
        public const short DrinkarticleCashPluMax = 9999;

        /// <summary>
        /// Bounds kept as constants under this name as it stands. They are not read from the Ranges
        /// table.
        /// </summary>
        public const short RcdProductKey_Portionierzeit_Min = 1000;
        public const short RcdProductKey_Portionierzeit_Max = 10000;

        /// <summary>
        /// Two fixed caps on an open time in ms. The "OpenTimeMs" table entry allows 0..1000, so
        /// these sit inside that span.
        /// </summary>
        public const short OpenTimeMsMax_STOP = 200;
        public const short OpenTimeMsMax_POWER_LOCKED = 550;

        /// <summary>
        /// Narrower 25..50 band than the 0..100 allowed by the "DefaultPowerPercent" table entry.
        /// </summary>
        public const short DefaultPowerPercentMin_CODE_CAP = 25;
        public const short DefaultPowerPercentMax_CODE_CAP = 50;

        public const short MixRatioMin = 1; //factor 1:x
        public const short MixRatioMax = 200;  //factor 1:x

        /// <summary>
        /// Identifier, display name and base address for one server target. The dev triplet below
        /// follows the same shape, so code that picks a target reads all three together.
        /// </summary>
        public const string productiveId = "productive";
        public const string productiveName = "APP Server";
        /// This is the constant part. The name of the APEX instance will be added later on 
        public const string productiveURL = " https://app.vendor.example/ords/tenant/";

        public const string devId = "devapp";
        public const string devName = "Entwicklungs-Server";
        public const string devURL = "https://devapp.vendor.example/ords/tenant/";


        public const int imageSize = 50;

        /// <summary>
        /// 80 is the standard HTTP port.
        /// </summary>
        public const int tunnelPort = 80;

        /// <summary>
        /// Lower and upper bounds for the code scanner pin length.
        /// </summary>
        public const short minCodeScannerPinLength = 4;
        public const short maxCodeScannerPinLength = 25;
        /// <summary>
        /// A minimum device timeout in ms for product key preselection. It is far above the 200 ms
        /// lower bound of the "Device.TimeoutMs" table entry.
        /// </summary>
        public const int DeviceTimeoutMsMinProductKeyPreselection = 15000;
        /// <summary>
        /// Exposed as IReadOnlyList, so callers cannot change the four values (40, 100, 250, 500)
        /// through this reference.
        /// </summary>
        public static readonly IReadOnlyList<int> BaseLoadSwitchingTimesMinutes = new[] { 40, 100, 250, 500 };

        /// <summary>
        /// Lookup table for GetRange. Keys are compared case-sensitively with the default string
        /// comparer, so "Capacity" and "capacity" are different entries. The field is readonly, but
        /// its contents are filled by the static constructor and its Range objects are changed
        /// later by InitializeRanges.
        /// </summary>
        private static readonly Dictionary<string, RangeWrapper> Ranges = new Dictionary<string, RangeWrapper>();

        /// <summary>
        /// Runs once per AppDomain before the first access to a non-const static member.
        /// Dictionary.Add throws on a duplicate key, so adding any key twice here makes type
        /// initialization fail with TypeInitializationException, and every later use of the class
        /// throws again.
        /// </summary>
        static SysParams()
        {
            // Entries with only a min and a max and no further arguments. GetRange<Range> returns
            // them, while GetRange<DoubleRange> for these keys takes the not-found path.
            Ranges.Add("RelevanceThresholdDigits", new RangeWrapper(new Range(10, 500)));
            Ranges.Add("RelevanceTimeoutSeconds", new RangeWrapper(new Range(10, 60)));
            Ranges.Add("ValidityThresholdDigits", new RangeWrapper(new Range(10, 100)));
            Ranges.Add("DriftThresholdDigits", new RangeWrapper(new Range(10, 200)));
            Ranges.Add("DriftLimitMl", new RangeWrapper(new Range(5, 100)));


            // The lower bound of 0 with int.MaxValue as the top leaves only negative values
            // outside this range.
            Ranges.Add("DigitsPerContentUnit", new RangeWrapper(new Range(0, int.MaxValue)));

            Ranges.Add("Capacity", new RangeWrapper(new Range(0, 999)));

            Ranges.Add("AllowedTableRanges", new RangeWrapper(new Range(1, 9999)));
            Ranges.Add("TableOffset", new RangeWrapper(new Range(1, 999)));
            Ranges.Add("TableClearingSeconds", new RangeWrapper(new Range(1, 1000)));

            Ranges.Add("PlaceNumber", new RangeWrapper(new Range(1, 99)));

            Ranges.Add("ConfirmationWindowTimeoutSeconds", new RangeWrapper(new Range(0, 250)));
            Ranges.Add("EmptyMessageRepeatIntervalSeconds", new RangeWrapper(new Range(0, 1000)));
            Ranges.Add("EmptyMessageTimeoutSeconds", new RangeWrapper(new Range(0, 60)));
            Ranges.Add("ScreenSaverTimeoutMinutes", new RangeWrapper(new Range(1, 5)));
            Ranges.Add("ScreenOffTimeoutMinutes", new RangeWrapper(new Range(0, 180)));
            Ranges.Add("SelfServiceTimeoutSeconds", new RangeWrapper(new Range(1, 600)));
            Ranges.Add("SelfServiceConfirmationTimeoutSeconds", new RangeWrapper(new Range(0, 600)));
            Ranges.Add("SelfServiceLoginTimeoutSeconds", new RangeWrapper(new Range(0, 600)));
            Ranges.Add("SelfServiceLogoutTimeoutSeconds", new RangeWrapper(new Range(0, 600)));

            // Dotted keys group settings by prefix. The prefix is part of the key string, so a
            // lookup must pass the full dotted name.
            Ranges.Add("InforCash.WaiterId", new RangeWrapper(new Range(1, 999)));
            Ranges.Add("InforCash.DepartmentId", new RangeWrapper(new Range(1, 49)));
            Ranges.Add("InforCash.InquiryTimeoutSeconds", new RangeWrapper(new Range(10, 300)));
            Ranges.Add("Cash.TimeoutMs", new RangeWrapper(new Range(100, 1000)));

            // Holds both kinds under one key. GetRange<Range> yields 200..60000, while
            // GetRange<DoubleRange> yields 0.02..60 with its own identifier and texts, so the two
            // bounds are independent objects.
            Ranges.Add("Device.TimeoutMs", new RangeWrapper(new Range(200, 60000),
                new DoubleRange(0.02, 60, "nmTimeoutMs", Ausgabetexte.Timeout, Ausgabetexte.Seconds)));
            // Range takes optional extra arguments after min and max: an identifier string, text
            // from Ausgabetexte, and sometimes a trailing text such as Ausgabetexte.msek.
            Ranges.Add("Device.PollingIntervalMs", new RangeWrapper(
                new Range(50, 10000, "nmPollingIntervalMs", Ausgabetexte.PollingIntervalMs, Ausgabetexte.msek)));
            Ranges.Add("Device.DspiAddress", new RangeWrapper(new Range(1, 63)));

            Ranges.Add("Pouring.Default20", new RangeWrapper(new Range(0, 10000)));
            Ranges.Add("Pouring.Default40", new RangeWrapper(new Range(1, 10000)));
            Ranges.Add("Pouring.Default100", new RangeWrapper(new Range(1, 10000)));
            Ranges.Add("Pouring.StartDelayMs", new RangeWrapper(new Range(450, 2000)));
            Ranges.Add("Pouring.HeelCorrectionMs", new RangeWrapper(new Range(0, 2000)));
            Ranges.Add("Pouring.PauseMs", new RangeWrapper(new Range(0, 10000)));

            // The OffIntervalMs entry below starts at 500 while this one starts at 300. Each key
            // keeps its own bounds even where the names pair up.
            Ranges.Add("OnIntervalMs", new RangeWrapper(new Range(300, 2500
                , "nmOnIntervalMs", Ausgabetexte.ActiveTime)
                ));

            Ranges.Add("OffIntervalMs", new RangeWrapper(new Range(500, 2500
                , "nmOffIntervalMs", Ausgabetexte.Inactiv + " " + Ausgabetexte.Time)
                ));

            // Passes null for the DoubleRange explicitly. With wrapper.DoubleRange null,
            // GetRange<DoubleRange>("ImpulsesPerLiter") falls through to the not-found branch.
            Ranges.Add("ImpulsesPerLiter", new RangeWrapper(new Range(1, 99999, "nmImpulsesPerLiter", Ausgabetexte.ImpulsesPerLiter), null));
            Ranges.Add("ThresholdLowImpPerSec", new RangeWrapper(new Range(0, 5, "nmThresholdLowImpPerSec", Ausgabetexte.TresholdLowImpPerSec)));
            Ranges.Add("StopCorrectionImpulses", new RangeWrapper(new Range(0, 25, "nmStopCorrectionImpulses", Ausgabetexte.StopCorrectionImpulses)));
            Ranges.Add("RefreshIntervalSeconds", new RangeWrapper(new Range(0, 255, "nmRefreshIntervalSeconds", Ausgabetexte.Refreshintervall)));
            Ranges.Add("PumpMinPowerPercent", new RangeWrapper(new Range(0, 100, "nmPumpMinPowerPercent", Ausgabetexte.MinPumpPerformance)));
            Ranges.Add("DefaultPowerPercent", new RangeWrapper(new Range(0, 100, "nmDefaultPowerPercent", Ausgabetexte.PowerPercentHold)));
            Ranges.Add("OpenTimeMs", new RangeWrapper(new Range(0, 1000, "nmOpenTimeMs", Ausgabetexte.PowerOpen)));
            Ranges.Add("TimeoutSeconds", new RangeWrapper(new Range(3, 10, "nmTimeoutSeconds", Ausgabetexte.Timeout)));
            // int.MinValue as the minimum leaves only the 100000 upper bound in effect.
            Ranges.Add("LeverToKeyNum", new RangeWrapper(new Range(int.MinValue, 100000, "nmLeverToKeyNum", Ausgabetexte.LeverToKeyNum)));
            Ranges.Add("AutomaticReverse", new RangeWrapper(new Range(0, 50, "nmAutomaticReverse", Ausgabetexte.AutomaticReverse)));

            Ranges.Add("MixValveGroupId", new RangeWrapper(new Range(1, 9999, "edtValveGroup", Ausgabetexte.ValveGroup)));
            // The integer and double bounds differ by a factor of 1000: 1200000 in the Range
            // against 1200 in the DoubleRange, shown with Ausgabetexte.Seconds.
            Ranges.Add("Valve.FlowTimePerLiterMs", new RangeWrapper(new Range(0, 1200000),
                new DoubleRange(0, 1200, "edtFlowTimePerLiterMs", Ausgabetexte.TimeLiter, Ausgabetexte.Seconds)));

            // These three use int.MinValue as the minimum, so only the 1000 upper bound limits
            // them.
            Ranges.Add("SideUpStation.TimeoutMs", new RangeWrapper(new Range(int.MinValue, 1000)));
            Ranges.Add("SideUpStation.TurnOffDelayMs", new RangeWrapper(new Range(int.MinValue, 1000)));
            Ranges.Add("SideUpStation.LedNodeId", new RangeWrapper(new Range(int.MinValue, 1000)));
            Ranges.Add("MinAmountMl", new RangeWrapper(new Range(0, 50000, "nmMinAmountMl", Ausgabetexte.MinAmountMl)));

            Ranges.Add("ArticleSettleMinutes", new RangeWrapper(new Range(0, 60, "nmArticleSettleMinutes", Ausgabetexte.ArticleSettleTime)));
            Ranges.Add("ValveSettleMinutes", new RangeWrapper(new Range(0, 60, "nmValveSettleMinutes", Ausgabetexte.ValveSettleTime)));
            Ranges.Add("PoolSettleMinutes", new RangeWrapper(new Range(0, 60, "nmPoolSettleMinutes", Ausgabetexte.PoolSettleTime)));
            Ranges.Add("AutomaticBillingGroup", new RangeWrapper(new Range(0, int.MaxValue, "nmAutomaticBillingGroup", Ausgabetexte.AutomaticBillingGroup)));
            Ranges.Add("ShiftTransitionMinutes", new RangeWrapper(new Range(0, 120, "nmShiftTransitionMinutes", Ausgabetexte.ShiftTransitionMinutes)));
            // Replaces AllowedExceptions with a new list holding -1, added on top of the 0..1500
            // bounds.
            Ranges.Add("MinusCreditDeleteMinutes", new RangeWrapper(new Range(0, 1500, "nmMinusCreditDeleteMinutes", Ausgabetexte.MinusCreditDelete)
            { AllowedExceptions = new List<int> { -1 }}));
            Ranges.Add("PoolDebitConversionMinutes", new RangeWrapper(new Range(0, 1500, "nmPoolDebitConversionMinutes", Ausgabetexte.PoolDebitConversionMinutes)));
            Ranges.Add("CreditDeleteMinutes", new RangeWrapper(new Range(0, 1500, "nmCreditDeleteMinutes", Ausgabetexte.CreditDeleteMinutes)));
            Ranges.Add("HeelDeleteMinutes", new RangeWrapper(new Range(0, 1500, "nmHeelDeleteMinutes", Ausgabetexte.HeelDeleteMinutes)));
            Ranges.Add("LowerDeleteMinutes", new RangeWrapper(new Range(0, 60, "nmLowerDeleteMinutes", Ausgabetexte.LowerDeleteTime)));
            Ranges.Add("OverToleranceMl", new RangeWrapper(new Range(0, 100, "nmOverToleranceMl", Ausgabetexte.OverTolerance)));
            Ranges.Add("OverToleranceMaxMl", new RangeWrapper(new Range(0, 500, "nmOverToleranceMaxMl", Ausgabetexte.OverToleranceMax)));
            Ranges.Add("OverToleranceRangePercent", new RangeWrapper(new Range(0, 25, "nmOverToleranceRangePercent", Ausgabetexte.OverToleranceRange)));
            // The exception value here is int.MinValue rather than -1. The 0..180 bounds also
            // differ from the plain "MinusCreditDeleteMinutes" entry.
            Ranges.Add("MinusCreditDeleteMinutes_ScaleOpenCargo", new RangeWrapper(new Range(0, 180, "nmMinusCreditDeleteMinutes", Ausgabetexte.DebitExpiryTime)
            { AllowedExceptions = new List<int> { int.MinValue }}));
            // Suffixed keys such as _ScaleOpenCargo and _TapPool are separate entries with their
            // own bounds. For example, "PoolDebitConversionMinutes" allows up to 1500, but this
            // one allows only 60. InitializeRanges also adjusts the _TapPool variant but not this
            // one.
            Ranges.Add("PoolDebitConversionMinutes_ScaleOpenCargo", new RangeWrapper(new Range(0, 60, "nmPoolDebitConversionMinutes", Ausgabetexte.PoolDebitConversionMinutes)));
            Ranges.Add("PoolSettleMinutes_ScaleOpenCargo", new RangeWrapper(new Range(0, 60, "nmPoolSettleMinutes", Ausgabetexte.PoolSettleMinutes)));
            Ranges.Add("MinusCreditDeleteMinutes_TapPool", new RangeWrapper(new Range(0, 1500, "nmMinusCreditDeleteMinutes", Ausgabetexte.DebitExpiryTime)
            { AllowedExceptions = new List<int> { int.MinValue }}));
            Ranges.Add("PoolDebitConversionMinutes_TapPool", new RangeWrapper(new Range(0, 60, "nmPoolDebitConversionMinutes", Ausgabetexte.PoolDebitConversionMinutes)));
            Ranges.Add("PoolSettleMinutes_TapPool", new RangeWrapper(new Range(0, 60, "nmPoolSettleMinutes", Ausgabetexte.PoolSettleMinutes)));
            Ranges.Add("SinglePortionDelayMs_TapPool", new RangeWrapper(new Range(0, 5000, "nmSinglePortionDelayMs", Ausgabetexte.PortionDelay)));
            Ranges.Add("MinAmountMl_TapPool", new RangeWrapper(new Range(0, 100, "nmMinAmountMl", Ausgabetexte.MinAmountMl)));
            Ranges.Add("DrawPauseSeconds_TapPool", new RangeWrapper(new Range(0, 1800, "nmDrawPauseSeconds", Ausgabetexte.DrawPause)));
            Ranges.Add("DrawBreakSeconds_TapPool", new RangeWrapper(new Range(0, 60000, "nmDrawBreakSeconds", Ausgabetexte.DrawBreakSeconds)));
            // One of the few entries with a minimum above zero: 80..120.
            Ranges.Add("OutputPercentage_TapPool", new RangeWrapper(new Range(80, 120, "nmOutputPercentage", Ausgabetexte.OutputQuantity)));
            Ranges.Add("OverToleranceMl_TapPool", new RangeWrapper(new Range(0, 500, "nmOverToleranceMl", Ausgabetexte.OverTolerance)));
            Ranges.Add("OverToleranceMaxMl_TapPool", new RangeWrapper(new Range(0, 1000, "nmOverToleranceMaxMl", Ausgabetexte.OverToleranceMax)));
            Ranges.Add("OverToleranceRangePercent_TapPool", new RangeWrapper(new Range(0, 25, "nmOverToleranceRangePercent", Ausgabetexte.OverToleranceRange)));
            // Tilting entries are Range-only, with no identifier or text arguments.
            Ranges.Add("TiltingStation.StartDelayMs", new RangeWrapper(new Range(1, 9999)));
            Ranges.Add("TiltingStation.DeactivationPercent", new RangeWrapper(new Range(10, 100)));
            Ranges.Add("TiltingKey.DeactivationMl", new RangeWrapper(new Range(1, 10000)));
            Ranges.Add("TiltingKey.DescentTimeMs", new RangeWrapper(new Range(0, 2500)));
            Ranges.Add("TiltingKey.DescentPauseMs", new RangeWrapper(new Range(0, 2500)));

            // The minimum of 300 means 0 is outside this range, unlike most neighbouring entries.
            Ranges.Add("DebitPermanent", new RangeWrapper(new Range(300, 15000, "nmDebitPermanent", Ausgabetexte.DebitPermanent)));
            Ranges.Add("StepAmount", new RangeWrapper(new Range(0, 9999, "nmStepAmount", Ausgabetexte.StepAmount)));
            Ranges.Add("RinseAmount", new RangeWrapper(new Range(0, 9999, "nmRinseAmount", Ausgabetexte.RinseAmount)));
            Ranges.Add("PumpPowerPercent", new RangeWrapper(new Range(0, 9999, "nmPumpPowerPercent", Ausgabetexte.PumpPowerPercent)));
            Ranges.Add("FoamInterval", new RangeWrapper(new Range(0, 9999, "nmFoamInterval", Ausgabetexte.FoamInterval)));

            Ranges.Add("ValvePulsingAmount", new RangeWrapper(new Range(0, 9999, "nmValvePulsingAmount", Ausgabetexte.PulsingAmount)));
            Ranges.Add("PiecesDedicatedArticle", new RangeWrapper(new Range(1, 999, "nmMenge", Ausgabetexte.Pieces)));

            // nameof(Ausgabetexte.VentingMaxNumber) passes the member name itself as a string, not
            // the text that member holds. The "MaxVentAttempts" entry further down passes the
            // value Ausgabetexte.VentingMaxNumber instead.
            Ranges.Add("VentingMaxNumber", new RangeWrapper(new Range(1, 10, "nmVentingMaxNumber", nameof(Ausgabetexte.VentingMaxNumber))));
            // The Range bounds 100..30000 and the DoubleRange bounds 0.1..30 differ by a factor of
            // 1000. For example, 100 corresponds to 0.1 and 30000 to 30, and "sec" is given as the
            // trailing text.
            Ranges.Add("VentingTimeMsec", new RangeWrapper(
                new Range(100, 30000, "nmVentingTimeMsec", nameof(Ausgabetexte.VentingTimeMsec))
                , new DoubleRange(0.1, 30, "nmVentingTimeMsec", nameof(Ausgabetexte.VentingTimeMsec), "sec")));
            Ranges.Add("VentingPauseMsec", new RangeWrapper(
                new Range(100, 30000, "nmVentingPauseMsec", nameof(Ausgabetexte.VentingPauseMsec))
                , new DoubleRange(0.1, 30, "nmVentingPauseMsec", nameof(Ausgabetexte.VentingPauseMsec), "sec")));
            Ranges.Add("PostVentingNumber", new RangeWrapper(new Range(1, 10, "nmPostVentingNumber", nameof(Ausgabetexte.PostVentingNumber))));
            Ranges.Add("PostVentingTimeMsec", new RangeWrapper(
                new Range(100, 30000, "nmPostVentingTimeMsec", nameof(Ausgabetexte.PostVentingTimeMsec))
                , new DoubleRange(0.1, 30, "nmPostVentingTimeMsec", nameof(Ausgabetexte.PostVentingTimeMsec), "sec")));
            Ranges.Add("PostVentingPauseMsec", new RangeWrapper(
                new Range(100, 30000, "nmPostVentingPauseMsec", nameof(Ausgabetexte.PostVentingPauseMsec))
                , new DoubleRange(0.1, 30, "nmPostVentingPauseMsec", nameof(Ausgabetexte.PostVentingPauseMsec), "sec")));
            Ranges.Add("WaterFlushingTimeMsec", new RangeWrapper(
                new Range(100, 30000, "nmWaterFlushingTimeMsec", nameof(Ausgabetexte.WaterFlushingTimeMsec))
                , new DoubleRange(0.1, 30, "nmWaterFlushingTimeMsec", nameof(Ausgabetexte.WaterFlushingTimeMsec), "sec")));
            // Unlike the other venting and flushing entries, which start at 100 / 0.1, this one
            // starts at 0 in both forms.
            Ranges.Add("WaterFlushingDelayMsec", new RangeWrapper(
                new Range(0, 30000, "nmWaterFlushingDelayMsec", nameof(Ausgabetexte.WaterFlushingDelayMsec))
                , new DoubleRange(0, 30, "nmWaterFlushingDelayMsec", nameof(Ausgabetexte.WaterFlushingDelayMsec), "sec")));

            // Range-only, with Ausgabetexte.Degrees as the trailing text. Its Mbar partner below
            // carries both kinds.
            Ranges.Add("SaturationPress1Degrees", new RangeWrapper(new Range(0, 50
                , "nmSaturationPress1Degrees", nameof(Ausgabetexte.SaturationPress1Degrees), Ausgabetexte.Degrees)));
            // Here both forms have the same numeric bounds, 0..10, so no factor separates them as
            // it does for the millisecond entries.
            Ranges.Add("SaturationPress1Mbar", new RangeWrapper(
                new Range(0, 10, "nmSaturationPress1Mbar", nameof(Ausgabetexte.SaturationPress1Mbar))
                , new DoubleRange(0, 10, "nmSaturationPress1Mbar", nameof(Ausgabetexte.SaturationPress1Mbar), Ausgabetexte.Bar)));

            Ranges.Add("SaturationPress2Degrees", new RangeWrapper(new Range(0, 50
                , "nmSaturationPress2Degrees", nameof(Ausgabetexte.SaturationPress2Degrees), Ausgabetexte.Degrees)));
            Ranges.Add("SaturationPress2Mbar", new RangeWrapper(
                new Range(0, 10, "nmSaturationPress2Mbar", nameof(Ausgabetexte.SaturationPress2Mbar))
                , new DoubleRange(0, 10, "nmSaturationPress2Mbar", nameof(Ausgabetexte.SaturationPress2Mbar), Ausgabetexte.Bar)));

            Ranges.Add("OverPressStandbyMbar", new RangeWrapper(
                new Range(0, 10, "nmOverPressStandbyMbar", nameof(Ausgabetexte.OverPressStandbyMbar))
                , new DoubleRange(0, 10, "nmOverPressStandbyMbar", nameof(Ausgabetexte.OverPressStandbyMbar), Ausgabetexte.Bar)));

            Ranges.Add("OverPressIdleMbar", new RangeWrapper(
                new Range(0, 10, "nmOverPressIdleMbar", nameof(Ausgabetexte.OverPressIdleMbar))
                , new DoubleRange(0, 10, "nmOverPressIdleMbar", nameof(Ausgabetexte.OverPressIdleMbar), Ausgabetexte.Bar)));

            Ranges.Add("OverPressLowMbar", new RangeWrapper(
                new Range(0, 10, "nmOverPressLowMbar", nameof(Ausgabetexte.OverPressLowMbar))
                , new DoubleRange(0, 10, "nmOverPressLowMbar", nameof(Ausgabetexte.OverPressLowMbar), Ausgabetexte.Bar)));

            Ranges.Add("OverPressHighMbar", new RangeWrapper(
                new Range(0, 10, "nmOverPressHighMbar", nameof(Ausgabetexte.OverPressHighMbar))
                , new DoubleRange(0, 10, "nmOverPressHighMbar", nameof(Ausgabetexte.OverPressHighMbar), Ausgabetexte.Bar)));

            // Same pattern with both kinds at 0..100. The DoubleRange carries
            // Ausgabetexte.LitersPer15Min as its trailing text.
            Ranges.Add("StartFlowMl", new RangeWrapper(
                new Range(0, 100, "nmStartFlowMl", nameof(Ausgabetexte.StartFlowMl))
                , new DoubleRange(0, 100, "nmStartFlowMl", nameof(Ausgabetexte.StartFlowMl), Ausgabetexte.LitersPer15Min)));

            Ranges.Add("HighFlowMl", new RangeWrapper(
                new Range(0, 100, "nmHighFlowMl", nameof(Ausgabetexte.HighFlowMl))
                , new DoubleRange(0, 100, "nmHighFlowMl", nameof(Ausgabetexte.HighFlowMl), Ausgabetexte.LitersPer15Min)));

            // Both kinds share bounds of 0..2. The trailing text differs between Incr
            // (Ausgabetexte.BarPerDay) and Max (Ausgabetexte.Bar).
            Ranges.Add("RunTimePressIncrMbar", new RangeWrapper(
                new Range(0, 2, "nmRunTimePressIncrMbar", nameof(Ausgabetexte.RunTimePressIncrMbar))
                , new DoubleRange(0, 2, "nmRunTimePressIncrMbar", nameof(Ausgabetexte.RunTimePressIncrMbar), Ausgabetexte.BarPerDay)));

            Ranges.Add("RunTimePressMaxMbar", new RangeWrapper(
                new Range(0, 2, "nmRunTimePressMaxMbar", nameof(Ausgabetexte.RunTimePressMaxMbar))
                , new DoubleRange(0, 2, "nmRunTimePressMaxMbar", nameof(Ausgabetexte.RunTimePressMaxMbar), Ausgabetexte.Bar)));

            // A null first argument makes these entries DoubleRange-only. GetRange<Range> for
            // these three keys reaches the not-found branch.
            Ranges.Add("DrinkTemperatureDegrees", new RangeWrapper(null, new DoubleRange(0, 50, "nmDrinkTemperatureDegrees", nameof(Ausgabetexte.DrinkTemperatureDegrees), Ausgabetexte.Degrees)));
            Ranges.Add("Pause", new RangeWrapper(null, new DoubleRange(0, 9999, "nmPumpPowerPercent", Ausgabetexte.PumpPowerPercent, "%")));
            Ranges.Add("AdditionRatio", new RangeWrapper(null, new DoubleRange(0, 9999, "nmdditionRatio", Ausgabetexte.MixRatio, "")));

            // Range-only entries with an identifier and a text from Ausgabetexte and no trailing
            // text.
            Ranges.Add("FeedLines", new RangeWrapper(new Range(0, 6, "nmFeedLines", Ausgabetexte.FeedLinesCount)));
            Ranges.Add("MaxAllowedActiveKegs", new RangeWrapper(new Range(0, 6, "nmMaxAllowedActiveKegs", Ausgabetexte.MaxActiveKegs)));
            Ranges.Add("PressureSensorSwitchingThreshold", new RangeWrapper(new Range(0, 65535, "nmMaxAllowedActiveKegs", Ausgabetexte.PressureSensorThreshold)));
            // Keys ending in Seconds10 are kept as they stand. Their bounds are 0..250, except
            // "PostVentTimeSeconds10", which is 0..100.
            Ranges.Add("PressureBuildUpMaxWaitTimeSeconds10", new RangeWrapper(new Range(0, 250, "nmPressureBuildUpMaxWaitTimeSeconds10", Ausgabetexte.PressureRecoveryWait)));
            Ranges.Add("WaitAfterEmptySeconds10", new RangeWrapper(new Range(0, 250, "nmWaitAfterEmptySeconds10", Ausgabetexte.WaitAfterEmptyIndication)));
            Ranges.Add("MaxVentAttempts", new RangeWrapper(new Range(0, 10, "nmMaxVentAttempts", Ausgabetexte.VentingMaxNumber)));
            Ranges.Add("MaxVentTimeSeconds10", new RangeWrapper(new Range(0, 250, "nmMaxVentTimeSeconds10", Ausgabetexte.VentingTimeMsec)));
            Ranges.Add("VentAttemptPauseSeconds10", new RangeWrapper(new Range(0, 250, "nmVentAttemptPauseSeconds10", Ausgabetexte.VentingPauseMsec)));
            Ranges.Add("VentTimeReductionSecondsPerHour", new RangeWrapper(new Range(0, 250, "nmVentTimeReductionSecondsPerHour", Ausgabetexte.VentTimeReduction)));
            Ranges.Add("AutomaticPostVents", new RangeWrapper(new Range(0, 10, "nmAutomaticPostVents", Ausgabetexte.PostVentingNumber)));
            Ranges.Add("PostVentTimeSeconds10", new RangeWrapper(new Range(0, 100, "nmPostVentTimeSeconds10", Ausgabetexte.PostVentingTimeMsec)));
            Ranges.Add("PostVentPauseSeconds10", new RangeWrapper(new Range(0, 250, "nmPostVentPauseSeconds10", Ausgabetexte.PostVentingPauseMsec)));
            Ranges.Add("WaterRinseDurationSeconds", new RangeWrapper(new Range(0, 250, "nmWaterRinseDurationSeconds", Ausgabetexte.WaterRinse)));
            Ranges.Add("WaterRinseWaitTimeSeconds", new RangeWrapper(new Range(0, 250, "nmWaterRinseWaitTimeSeconds", Ausgabetexte.WaterFlushingDelayMsec)));
            Ranges.Add("AdditionalValvesFunction", new RangeWrapper(new Range(0, 255, "nmAdditionalValvesFunction", Ausgabetexte.AdditionalValvesFunction)));

            // "MaxAllowedActive" starts at 1 while "BaseLoadNumber" starts at 0, though both stop
            // at 6.
            Ranges.Add("BaseLoadNumber", new RangeWrapper(new Range(0, 6, "edtBaseLoadNumber", Ausgabetexte.BaseLoadNumber)));
            Ranges.Add("MaxAllowedActive", new RangeWrapper(new Range(1, 6, "edtMaxAllowedActive", Ausgabetexte.MaxAllowedActive)));
            Ranges.Add("WaitFirstSwitchingSeconds", new RangeWrapper(new Range(0, 255, "edtWaitFirstSwitchingSeconds", Ausgabetexte.WaitFirstSwitching, Ausgabetexte.Seconds)));
            Ranges.Add("WaitFurtherSwitchingSeconds", new RangeWrapper(new Range(0, 255, "edtWaitFurtherSwitchingSeconds", Ausgabetexte.WaitFurtherSwitching, Ausgabetexte.Seconds)));
            Ranges.Add("EmergencySetPressurePercent", new RangeWrapper(new Range(10, 100, "edtEmergencySetPressurePercent", Ausgabetexte.EmergencySetPressure, Ausgabetexte.PercentMe)));
            Ranges.Add("DrainTimeSeconds10", new RangeWrapper(new Range(0, 255, "edtDrainTimeSeconds", Ausgabetexte.DrainTime, Ausgabetexte.Seconds)));
            // DoubleRange-only, so only GetRange<DoubleRange> finds this key. The integer
            // "PressureSensorSwitchingThreshold" above is a separate entry with 0..65535.
            Ranges.Add("PressureSensorSwitchingThresholdBar", new RangeWrapper(null,
                new DoubleRange(0, 20, "btnPressureSensorSwitchingThreshold", Ausgabetexte.SwitchOnPressure, Ausgabetexte.Bar)));

            Ranges.Add("WaterSafetyTimeMinutes", new RangeWrapper(new Range(1, 255, "nmWaterSafetyTimeMinutes", Ausgabetexte.WaterSafetyTimeMinutes)));
            Ranges.Add("SodaSafetyTimeMinutes", new RangeWrapper(new Range(1, 255, "nmSodaSafetyTimeMinutes", Ausgabetexte.SodaSafetyTimeMinutes)));
            // Lye allows up to 233, while the neighbouring safety times allow up to 255.
            Ranges.Add("LyeSafetyTimeMinutes", new RangeWrapper(new Range(1, 233, "nmLyeSafetyTimeMinutes", Ausgabetexte.LyeSafetyTimeMinutes)));
            Ranges.Add("Co2SurgeSafetyTimeMinutes", new RangeWrapper(new Range(1, 255, "nmCo2SurgeSafetyTimeMinutes", Ausgabetexte.Co2SurgeSafetyTimeMinutes)));
            Ranges.Add("Co2SurgeValveActiveTimeSeconds10", new RangeWrapper(new Range(1, 25, "nmCo2SurgeValveActiveTimeSeconds10", Ausgabetexte.Co2SurgeValveActiveTimeSeconds10)));
            Ranges.Add("Co2SurgeValvePauseIntervalSeconds10", new RangeWrapper(new Range(10, 255, "nmCo2SurgeValvePauseIntervalSeconds10", Ausgabetexte.Co2SurgeValvePauseIntervalSeconds10)));
            // The collection initializer AllowedExceptions = { 0 } calls Add on the list the new
            // Range already holds, rather than replacing it as the entries above do. It therefore
            // depends on Range having created that list. The result allows 0 beside 1..99.
            Ranges.Add("RinseActiveTimeSeconds", new RangeWrapper(new Range(1, 99, "nmRinseActiveTimeSeconds", Ausgabetexte.RinseActiveTimeSeconds)
            { AllowedExceptions = { 0 } }));
            Ranges.Add("RinseImpulses", new RangeWrapper(new Range(1, 99999, "nmRinseImpulses", Ausgabetexte.RinseImpulses)
            { AllowedExceptions = { 0 } }));
            // Unlike the two entries above, there is no AllowedExceptions entry here, so 0 stays
            // outside 1..1500.
            Ranges.Add("RinsePauseIntervalMinutes", new RangeWrapper(new Range(1, 1500, "nmRinsePauseIntervalMinutes", Ausgabetexte.RinsePauseIntervalMinutes)));
            // The only entry here whose minimum is 11.
            Ranges.Add("FillContainerImpulses", new RangeWrapper(new Range(11, 99999, "nmFillContainer", Ausgabetexte.FillContainerImpulses)));
            Ranges.Add("Co2SurgeCleaningFunction", new RangeWrapper(new Range(0, 2, "drpCo2SurgeCleaningFunction", Ausgabetexte.Co2SurgeCleaningFunction)));
            Ranges.Add("LyeCleaningFunction", new RangeWrapper(new Range(0, 2, "drpLyeCleaningFunction", Ausgabetexte.LyeCleaningFunction)));

            // Must run after every Add above. InitializeRanges looks up keys through GetRange, and
            // a key not yet added would throw at development level or log an error and hand back a
            // fallback range. Running it last also lets its values override the bounds registered
            // above.
            InitializeRanges();
        }

        /// <summary>
        /// Sets the Min or Max of five entries from the data loader's major version and the active
        /// module's hardware platform, assigning on the objects GetRange returns. Because it is
        /// internal and only assigns, calling it again re-applies the same rules from the current
        /// loader state. It reaches DataLoaderFactory.Instance, so a failure there during the
        /// static constructor surfaces as TypeInitializationException.
        /// </summary>
        internal static void InitializeRanges()
        {
            // The conditional holds two assignment expressions whose result is thrown away through
            // the discard. Only the assignment side effect counts. For example, major version 64
            // sets Min to 1 (0..600 becomes 1..600 at most), and 65 or higher sets 0.
            _ = DataLoaderFactory.Instance.GetMajorVersion() >= 65
                    ? GetRange<Range>("SelfServiceTimeoutSeconds").Min = 0
                    : GetRange<Range>("SelfServiceTimeoutSeconds").Min = 1;

            // Registered with Min 0. Versions below 49 raise it to 1, so a stored 0 falls outside
            // the range there. Example: version 48 gives 1..1500, and version 49 gives 0..1500.
            _ = DataLoaderFactory.Instance.GetMajorVersion() >= 49
                    ? GetRange<Range>("PoolDebitConversionMinutes").Min = 0
                    : GetRange<Range>("PoolDebitConversionMinutes").Min = 1;

            // Same version rule for the _TapPool variant. The _ScaleOpenCargo variant keeps its
            // registered 0..60.
            _ = DataLoaderFactory.Instance.GetMajorVersion() >= 49
                    ? GetRange<Range>("PoolDebitConversionMinutes_TapPool").Min = 0
                    : GetRange<Range>("PoolDebitConversionMinutes_TapPool").Min = 1;

            // Reads the HwPlattform of the module whose number GetActiveModuleNr returns and
            // compares it with Linux__Intel_x64__Headless. A match sets Max to 180, otherwise 5.
            _ = DataLoaderFactory.Instance.GetDataLoader().GetModuleCtl().GetModule(DataLoaderFactory.Instance.GetActiveModuleNr()).HwPlattform == (int)HwPlattformEnum.Linux__Intel_x64__Headless
                    ? GetRange<Range>("ScreenSaverTimeoutMinutes").Max = 180
                    : GetRange<Range>("ScreenSaverTimeoutMinutes").Max = 5;

            // Combined with the check above: a headless module at version 66 ends at 0..180, and
            // any other platform at version 60 ends at 1..5.
            _ = DataLoaderFactory.Instance.GetMajorVersion() >= 66
                    ? GetRange<Range>("ScreenSaverTimeoutMinutes").Min = 0
                    : GetRange<Range>("ScreenSaverTimeoutMinutes").Min = 1;
        }


        /// <summary>
        /// Returns the range stored for name in the form asked for by T. T = Range yields the
        /// integer bounds and T = DoubleRange the double bounds. typeof is compared exactly, so a
        /// subclass passed as T never matches. Any other T, a missing key, or a key lacking the
        /// requested form all take the same not-found path.
        /// </summary>
        public static T GetRange<T>(string name) where T : class
        {
            RangeWrapper wrapper;
            // Dictionary.TryGetValue throws ArgumentNullException for a null name, so a null key
            // never reaches the fallback below.
            if (Ranges.TryGetValue(name, out wrapper))
            {
                // A key can hold both forms, and each is checked only for its matching T. For
                // example, "DrinkTemperatureDegrees" has no IntRange, so GetRange<Range> skips
                // this branch and falls through.
                if (typeof(T) == typeof(Range) && wrapper.IntRange != null)
                {
                    return wrapper.IntRange as T;
                }

                if (typeof(T) == typeof(DoubleRange) && wrapper.DoubleRange != null)
                {
                    return wrapper.DoubleRange as T;
                }
            }

            // At development user level a lookup miss throws and stops the caller. At other levels
            // it is only logged, and the caller still gets a usable object below. The message text
            // names the key that was asked for.
            if (ObsaTraConfig.Instance.GetTaltanorUserLevel() == TaltanorUserLevel.DEVELOPMENT)
                throw new Exception("Constants.cs: No range found for " + name);
            else
                LogWriter.Instance.Log(MessageType.ERROR, "Constants.cs: No range found for " + name);

            // The fallback spans the whole int range, so a value checked against it always passes.
            // For DoubleRange the int limits are converted to double.
            if (typeof(T) == typeof(Range))
                return new Range(int.MinValue, int.MaxValue) as T;
            if (typeof(T) == typeof(DoubleRange))
                return new DoubleRange(int.MinValue, int.MaxValue) as T;

            // Reached only when T is neither Range nor DoubleRange. The caller gets null after the
            // throw or log above.
            return null;
        }
    }
}
