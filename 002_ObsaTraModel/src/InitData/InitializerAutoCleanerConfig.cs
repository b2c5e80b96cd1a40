/*
 * Gives AutoCleanerConfig objects their starting values. FirstInit writes fixed numbers for lye
 * type, flow limits, container and supply amounts, aquastop amounts and inflow rate. NextInit
 * takes the values of an earlier object but keeps the target's own flow counter. InitUpdate merges
 * a newer object into an older one, and Clone copies through the type's own Clone.
 */
namespace ObsaTra.Model.InitData
{
    internal class InitializerAutoCleanerConfig : RememberingInitializer
    {
        internal override System.Type TargetType
        {
            get
            {
                return typeof(ObsaTra.Model.Data.AutoCleanerConfig);
            }
        }

        internal override void FirstInit(SmartProduct smartProduct)
        {
            (smartProduct as ObsaTra.Model.Data.AutoCleanerConfig).LyeType = LyeTypeEnum.DOSATRON_LYE_DOSER;
            (smartProduct as ObsaTra.Model.Data.AutoCleanerConfig).MaxWaterFlowMlPerSec = 83;
            (smartProduct as ObsaTra.Model.Data.AutoCleanerConfig).MaxSodaFlowMlPerSec = 42;
            (smartProduct as ObsaTra.Model.Data.AutoCleanerConfig).MaxLyeFlowMlPerSec = 83;
            (smartProduct as ObsaTra.Model.Data.AutoCleanerConfig).LyeContainerVolumeMl = 25000;
            (smartProduct as ObsaTra.Model.Data.AutoCleanerConfig).SupplyAmountMl = 9000;
            (smartProduct as ObsaTra.Model.Data.AutoCleanerConfig).AquastopAmountWaterL = 25;
            (smartProduct as ObsaTra.Model.Data.AutoCleanerConfig).AquastopAmountSodaL = 15;
            (smartProduct as ObsaTra.Model.Data.AutoCleanerConfig).InflowRateL10 = 0;
        }
        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            ObsaTra.Model.Data.AutoCleanerConfig target = smartProduct as ObsaTra.Model.Data.AutoCleanerConfig;
            ObsaTra.Model.Data.AutoCleanerConfig edit = initData as ObsaTra.Model.Data.AutoCleanerConfig;
            // The flow counter is read before Update and handed back through SetFlowCounter after
            // it, so whatever Update(edit, false) does to FlowCounter, target ends with the
            // counter it had on entry; the restore must come after the Update call.
            ObsaTra.Model.Data.FlowCounter flowCounter = target.FlowCounter;

            target.Update(edit, false);
            target.SetFlowCounter(flowCounter);
        }
        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            ObsaTra.Model.Data.AutoCleanerConfig from = oldInit as ObsaTra.Model.Data.AutoCleanerConfig;
            ObsaTra.Model.Data.AutoCleanerConfig to = newInit as ObsaTra.Model.Data.AutoCleanerConfig;
            // Unlike NextInit, this passes true as the second argument to Update; that flag is the
            // only difference between the two Update calls.
            from.Update(to, true);
        }
        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return ObsaTra.Model.Data.AutoCleanerConfig.Clone(smartProduct as ObsaTra.Model.Data.AutoCleanerConfig);
        }
    }
}
