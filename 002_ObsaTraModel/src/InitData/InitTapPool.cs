/*
 * Gives each new tap pool fixed defaults: total-quantity mode, tolerance limits in ml and percent,
 * draw timings and settling times, with the optional permissions turned off. The display lock
 * comes from the module's main lock in the lock control of the current data loader. There is no
 * remembered template, so every new pool starts from these same values.
 */
using ObsaTra.Model.Data;
using ObsaTra.DataManager;
using System;

namespace ObsaTra.Model.InitData
{
    internal class InitTapPool : InitializerSmartProduct
    {
        internal override Type TargetType => typeof(TapPool);

        /// <inheritdoc/>
        internal override void FirstInit(SmartProduct smartProduct)
        {
            TapPool tapPool = smartProduct as TapPool;
            tapPool.Mode = TapPoolModeEnum.TOTAL_QUANTITY;
            tapPool.SinglePortionDelayMs = 0;
            // Uses the tap pool's own ModuleNr, so the pool is bound to the main lock of the
            // module it was created in.
            tapPool.SetLockDisplayLock(DataLoaderFactory.Instance.GetDataLoader().GetLockCtl().GetMainLock(smartProduct.ModuleNr));
            tapPool.OverToleranceMl = 100;
            tapPool.OverToleranceRangePercent = 3;
            tapPool.OverToleranceMaxMl = 1000;
            tapPool.OutputPercentage = 100;
            tapPool.DrawPauseSeconds = 180;
            tapPool.DrawBreakSeconds = 1;
            tapPool.MinAmountMl = 10;
            tapPool.PoolSettleMinutes = 10;
            tapPool.PoolDebitConversionMinutes = 15;
            tapPool.BreakfastAllowed = false;
            tapPool.StaffAllowed = false;
            tapPool.PreDrawAllowed = false;
            tapPool.SecurityStop = false;
            tapPool.EnableImmediately = false;
            tapPool.UseGlobalSettings = true;
            // The credit delete time comes from the shared default in MuxMinusCreditDelete, not
            // from a literal here.
            tapPool.MinusCreditDeleteMinutes = Mux.MuxMinusCreditDelete.TapPoolDefault;
        }
    }
}
