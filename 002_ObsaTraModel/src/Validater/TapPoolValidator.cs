/*
 * Checks the tap pools of a module: their references, the layouts attached to each pool, the order
 * of the pool timing settings, the working-mode rule for pre-drawing and the allowed range of each
 * numeric setting. The range holders are fields built once per validator from system parameters.
 * Each per-pool call overwrites their values with the current pool's values before validating, so
 * no result carries over from one pool to the next. Findings go into the given container, and none
 * of them stops the remaining checks.
 */
using System;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.Validater
{
    internal class TapPoolValidator : TaltanorValidator
    {
        /// <summary>
        /// The range limits are read from SysParams under a fixed key when the validator is
        /// constructed; the value is filled in per pool further below.
        /// </summary>
        private readonly RangeValue MinusCreditDeleteMinutes = new RangeValue(
            SysParams.GetRange<Range>("MinusCreditDeleteMinutes_TapPool"));

        private readonly RangeValue PoolDebitConversionMinutes = new RangeValue(
            SysParams.GetRange<Range>("PoolDebitConversionMinutes_TapPool"));

        private readonly RangeValue PoolSettleMinutes =
            new RangeValue(SysParams.GetRange<Range>("PoolSettleMinutes_TapPool"));

        private readonly RangeValue SinglePortionDelayMs =
            new RangeValue(SysParams.GetRange<Range>("SinglePortionDelayMs_TapPool"));

        private readonly RangeValue MinAmountMl = new RangeValue(SysParams.GetRange<Range>("MinAmountMl_TapPool"));

        private readonly RangeValue DrawPauseSeconds =
            new RangeValue(SysParams.GetRange<Range>("DrawPauseSeconds_TapPool"));

        private readonly RangeValue DrawBreakSeconds =
            new RangeValue(SysParams.GetRange<Range>("DrawBreakSeconds_TapPool"));

        private readonly RangeValue OutputPercentage =
            new RangeValue(SysParams.GetRange<Range>("OutputPercentage_TapPool"));

        private readonly RangeValue OverToleranceMl = new RangeValue(SysParams.GetRange<Range>("OverToleranceMl_TapPool"));

        private readonly RangeValue OverToleranceMaxMl = 
            new RangeValue(SysParams.GetRange<Range>("OverToleranceMaxMl_TapPool"));

        private readonly RangeValue OverToleranceRangePercent =
            new RangeValue(SysParams.GetRange<Range>("OverToleranceRangePercent_TapPool"));

        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            // Unlike the other validators, this one gives its container a fixed title.
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer("Tap Pool");
            foreach (TapPool tapPool in GetDataLoader().GetTapPoolCtl(null).GetReservoir().GetSmartProducts(moduleNr))
                Validate(tapPool, taltanorMessageContainer);
            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (smartProduct == null)
                return;

            TapPool tapPool;
            // A null item adds nothing; an item that is not a pool adds one wrong-type error and
            // ends the check.
            if (!((tapPool = smartProduct as TapPool) != null))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription())
                        .Replace("{1}", nameof(TapPool)));
                return;
            }

            if (tapPool.LockDisplayLock == null)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.NoLockSelected);
            // A missing article and an article without a name give the same error.
            if (tapPool.DrinkArticle == null || string.IsNullOrEmpty(tapPool.DrinkArticle.Name))
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    $"{Ausgabetexte.NoDiscription} ({Ausgabetexte.TapPool} {Ausgabetexte.HasNone} {Ausgabetexte.DrinkArticle})");
            // Counts over the pool's layouts: flag marks any CALL valve, num1 counts flow counters
            // whose State converts to true, num2 counts all flow counters and num3 counts all
            // valves.
            bool flag = false;
            int num1 = 0;
            int num2 = 0;
            int num3 = 0;
            foreach (TapLayout tapLayout in GetDataLoader().GetTapLayoutCtl().GetTapLayouts(tapPool))
            {
                if (tapLayout.FlowCounter != null)
                    ++num2;
                if (tapLayout.Valve != null)
                    ++num3;
                if (tapLayout.FlowCounter != null && Convert.ToBoolean(tapLayout.FlowCounter.State))
                    ++num1;
                if (tapLayout.Valve != null && tapLayout.Valve.Type == ValveTypeEnum.CALL)
                    flag = true;
            }

            // Without a CALL valve, the pool needs at least one active flow counter; otherwise a
            // hint is added.
            if (!flag && num1 == 0)
                taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.NoValidFlowCounterForTapPool);
            // Flow counters without any valve are allowed only in SINGLE_QUANTITY mode. Example:
            // two layouts with counters and no valves give num2 = 2 and num3 = 0, so any other
            // mode is an error.
            if (num2 != 0 && num3 == 0 && tapPool.Mode != TapPoolModeEnum.SINGLE_QUANTITY)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.NoValidFlowCounterMode);
            // Several flow counters together with at least one valve are only a hint.
            if (num2 > 1 && num3 != 0)
                taltanorMessageContainer.Add(MessageType.INFO, Ausgabetexte.TapPoolMoreThenOneFlowCounter);
            if (!MuxTapPoolMode.IsAvailable(tapPool.Mode, DataLoaderFactory.Instance.GetMajorVersion()))
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.NoValidThing.Replace("{0}", Ausgabetexte.TapPoolModus));
            // From major version 49 on, a pool with its own settings must keep its times in rising
            // order. Credit delete must be above settle time, debit conversion above settle time,
            // and active minus-credit deletion above debit conversion. Each breach adds a hint
            // showing both values.
            if (DataLoaderFactory.Instance.GetMajorVersion() >= 49 && !tapPool.UseGlobalSettings)
            {
                GlobalSettings getGlobalSettings = DataLoaderFactory.Instance.GetDataLoader().GetGlobalSettingsCtl()
                    .GetGetGlobalSettings(true);
                if (getGlobalSettings.CreditDeleteMinutes <= tapPool.PoolSettleMinutes)
                    taltanorMessageContainer.Add(MessageType.INFO,
                        Ausgabetexte.CreditDeleteMinutes + " (" + getGlobalSettings.CreditDeleteMinutes.ToString() +
                        ") " + Ausgabetexte.ShouldToBeGreaterAs + " " + Ausgabetexte.PoolSettleMinutes + " (" +
                        tapPool.PoolSettleMinutes.ToString() + ")");
                // When both values are 0, this comparison is skipped. Example: settle 10 with
                // conversion 10 adds a hint, while 0 with 0 does not.
                if (tapPool.PoolDebitConversionMinutes != 0 || tapPool.PoolSettleMinutes != 0)
                {
                    if (tapPool.PoolDebitConversionMinutes <= tapPool.PoolSettleMinutes)
                        taltanorMessageContainer.Add(MessageType.INFO,
                            Ausgabetexte.PoolDebitConversion + " (" +
                            tapPool.PoolDebitConversionMinutes.ToString() + ") " +
                            Ausgabetexte.ShouldToBeGreaterAs + " " + Ausgabetexte.PoolSettleTime + " (" +
                            tapPool.PoolSettleMinutes.ToString() + ")");
                }

                if (MuxMinusCreditDelete.IsPoolActive(tapPool.MinusCreditDeleteMinutes) &&
                    tapPool.MinusCreditDeleteMinutes <= tapPool.PoolDebitConversionMinutes)
                    taltanorMessageContainer.Add(MessageType.INFO,
                        Ausgabetexte.DebitExpiryTime + " (" + tapPool.MinusCreditDeleteMinutes.ToString() +
                        ") " + Ausgabetexte.ShouldToBeGreaterAs + " " + Ausgabetexte.PoolDebitConversion + " (" +
                        tapPool.PoolDebitConversionMinutes.ToString() + ")");
            }

            // The accepted span is 80 to 120 inclusive; the same value is also checked against its
            // configured range at the end.
            if (tapPool.OutputPercentage < 80 || tapPool.OutputPercentage > 120)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.OutputPercentageRangeError);

            // Security stop set on a pool with at least one valve adds a hint naming the pool.
            if (tapPool.SecurityStop && (GetDataLoader().GetTapLayoutCtl().GetValves(tapPool)).Count > 0)
                taltanorMessageContainer.Add(MessageType.INFO,
                    $"Für den Zapfpool {tapPool.DisplayMember} ist Sicherheitsstop ausgeschaltet.");
            
            // Reported as a serious error; the text checks above already reported the same missing
            // article as an error.
            if (tapPool.DrinkArticle == null)
                taltanorMessageContainer.Add(MessageType.ERROR_SERIOUS, $"Der Artikel für den TapPool existiert nicht! {tapPool}");
            // The tolerance test runs only with a billable key and an article whose delete flag is
            // false; a null article makes the comparison false and skips it. Example: a dedicated
            // amount of 300 with an over tolerance of 300 adds a hint, and so does 299 with 300.
            if (tapPool.BillableKey != null)
            {
                if (tapPool.DrinkArticle?.DeleteMeFlag == false)
                {
                    DedicatedArticle dedicatedArticle = GetDataLoader().GetDedicatedArticleCtl()
                        .GetDedicatedArticle(tapPool.BillableKey, tapPool.DrinkArticle);
                    if (dedicatedArticle != null && dedicatedArticle.Amount <= tapPool.OverToleranceMl)
                        taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(),
                            $"{Ausgabetexte.OverTolerance} {Ausgabetexte.ShouldToBeSmalerAs} {Ausgabetexte.BillableKey}");
                }
            }

            // A null article counts as not deleted, so no warning is added for it.
            if (tapPool.DrinkArticle?.DeleteMeFlag ?? false)
                taltanorMessageContainer.Add(MessageType.WARNING, "Die Daten dürfen so nicht zum obsatra gesendet werden. " + tapPool.DrinkArticle?.ToString());

            // Falls back to the active module when no module is found for the pool's module
            // number.
            var module = GetDataLoader().GetModuleCtl().GetModule(tapPool.ModuleNr) ?? DataLoaderFactory.Instance.GetActModule();
            var mode = module.WorkingMode;
            // In DEBIT_ONLY and EASY_CONTROLLING modes pre-drawing must be allowed; otherwise a
            // warning is added.
            if (mode == WorkingModeEnum.DEBIT_ONLY || mode == WorkingModeEnum.EASY_CONTROLLING) 
            {
                if (!tapPool.PreDrawAllowed)
                    taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(),
                        $"{Ausgabetexte.PreDrawOnWorkingMode}");
            }

            // All values are stored first and then validated; each value outside its range adds an
            // error.
            MinusCreditDeleteMinutes.SetValue(tapPool.MinusCreditDeleteMinutes);
            PoolDebitConversionMinutes.SetValue(tapPool.PoolDebitConversionMinutes);
            PoolSettleMinutes.SetValue(tapPool.PoolSettleMinutes);
            SinglePortionDelayMs.SetValue(tapPool.SinglePortionDelayMs);
            MinAmountMl.SetValue(tapPool.MinAmountMl);
            DrawPauseSeconds.SetValue(tapPool.DrawPauseSeconds);
            DrawBreakSeconds.SetValue(tapPool.DrawBreakSeconds);
            OutputPercentage.SetValue(tapPool.OutputPercentage);
            OverToleranceMl.SetValue(tapPool.OverToleranceMl);
            OverToleranceMaxMl.SetValue(tapPool.OverToleranceMaxMl);
            OverToleranceRangePercent.SetValue(tapPool.OverToleranceRangePercent);
            MinusCreditDeleteMinutes.Validate(taltanorMessageContainer, MessageType.ERROR);
            PoolDebitConversionMinutes.Validate(taltanorMessageContainer, MessageType.ERROR);
            PoolSettleMinutes.Validate(taltanorMessageContainer, MessageType.ERROR);
            SinglePortionDelayMs.Validate(taltanorMessageContainer, MessageType.ERROR);
            MinAmountMl.Validate(taltanorMessageContainer, MessageType.ERROR);
            DrawPauseSeconds.Validate(taltanorMessageContainer, MessageType.ERROR);
            DrawBreakSeconds.Validate(taltanorMessageContainer, MessageType.ERROR);
            OutputPercentage.Validate(taltanorMessageContainer, MessageType.ERROR);
            OverToleranceMl.Validate(taltanorMessageContainer, MessageType.ERROR);
            OverToleranceMaxMl.Validate(taltanorMessageContainer, MessageType.ERROR);
            OverToleranceRangePercent.Validate(taltanorMessageContainer, MessageType.ERROR);
        }
    }
}
