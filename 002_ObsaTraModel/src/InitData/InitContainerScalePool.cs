/*
 * Gives a new container scale pool fixed defaults for tolerances, timing, billing and permissions.
 * The minus-credit delete time comes from MuxMinusCreditDelete rather than a literal.
 */
using ObsaTra.Model.Data;
using System;

namespace ObsaTra.Model.InitData
{
    internal class InitContainerScalePool : InitializerSmartProduct
    {
        internal override Type TargetType => typeof(ContainerScalePool);

        /// <summary>
        /// This initializer is not a RememberingInitializer, so InitDataManager keeps no pool
        /// template and runs this on every pool it initializes.
        /// </summary>
        internal override void FirstInit(SmartProduct smartProduct)
        {
            (smartProduct as ContainerScalePool).OverToleranceMl = 25;
            (smartProduct as ContainerScalePool).OverToleranceMaxMl = 75;
            (smartProduct as ContainerScalePool).OverToleranceRangePercent = 10;
            (smartProduct as ContainerScalePool).DrawPauseSeconds_Obsolete = 180;
            (smartProduct as ContainerScalePool).PreDrawAllowed = true;
            (smartProduct as ContainerScalePool).Price_Obsolete = 0;
            (smartProduct as ContainerScalePool).LowTolerancePercent = 10;
            (smartProduct as ContainerScalePool).SetBillableKey(null);
            (smartProduct as ContainerScalePool).MinusCreditDeleteMinutes = Mux.MuxMinusCreditDelete.ContainerScalePoolDefault;
            (smartProduct as ContainerScalePool).PoolSettleMinutes = 0;
            (smartProduct as ContainerScalePool).PoolDebitConversionMinutes = 3;
            (smartProduct as ContainerScalePool).UseGlobalSettings = false;
            (smartProduct as ContainerScalePool).StaffAllowed = false;
            (smartProduct as ContainerScalePool).BreakfastAllowed = false;
        }
    }
}
