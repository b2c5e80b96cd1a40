/*
 * Gives AutoCleaningProgramTaplines objects their starting values. FirstInit writes fixed water,
 * lye, flush, CO2 and rinse settings and a vent-valve open time, with every disinfect setting at
 * 0. NextInit copies the values of an earlier object while keeping the target's own program and
 * tap-layout links. InitUpdate merges a newer object into an older one, and Clone copies through
 * the type's own Clone.
 */
namespace ObsaTra.Model.InitData
{
    internal class InitializerAutoCleaningProgramTaplines : RememberingInitializer
    {
        internal override System.Type TargetType
        {
            get
            {
                return typeof(ObsaTra.Model.Data.AutoCleaningProgramTaplines);
            }
        }

        /// <summary>
        /// The disinfect pre-flush, pushing amount, pause, repeat and cleaning-time values all
        /// start at 0, while their lye counterparts get non-zero values such as a 1200-second
        /// cleaning time and up to 10 pushing repeats.
        /// </summary>
        internal override void FirstInit(SmartProduct smartProduct)
        {
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgramTaplines).WaterPreFlushMultiplicator10 = 11;
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgramTaplines).LyePreFlushMultiplicator10 = 12;
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgramTaplines).LyePushingAmountMl = 100;
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgramTaplines).LyePushingPauseSeconds = 30;
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgramTaplines).LyePushingMaxRepeat = 10;
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgramTaplines).LyeCleaningTimeSeconds = 1200;
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgramTaplines).FlushMultiplicator10 = 12;
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgramTaplines).Co2CleaningMultiplicator10 = 25;
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgramTaplines).DisinfectPreFlushMultiplicator10 = 0;
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgramTaplines).DisinfectPushingAmountMl = 0;
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgramTaplines).DisinfectPushingPauseSeconds = 0;
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgramTaplines).DisinfectPushingMaxRepeat = 0;
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgramTaplines).DisinfectCleaningTimeSeconds = 0;
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgramTaplines).RinseMultiplicator10 = 12;
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgramTaplines).VentValveOpenTimeSeconds10 = 20;
        }
        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            ObsaTra.Model.Data.AutoCleaningProgramTaplines target = smartProduct as ObsaTra.Model.Data.AutoCleaningProgramTaplines;
            ObsaTra.Model.Data.AutoCleaningProgramTaplines edit = initData as ObsaTra.Model.Data.AutoCleaningProgramTaplines;

            // Both links are saved before Update and restored after it, so target stays attached
            // to its own AutoCleaningProgram and TapLayout whatever Update copies from edit; the
            // two Set calls must follow the Update call.
            ObsaTra.Model.Data.AutoCleaningProgram autoCleaningProgram = target.AutoCleaningProgram;
            ObsaTra.Model.Data.TapLayout tapLayout = target.TapLayout;

            target.Update(edit);
            target.SetAutoCleaningProgram(autoCleaningProgram);
            target.SetTapLayout(tapLayout);
        }
        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            ObsaTra.Model.Data.AutoCleaningProgramTaplines target = oldInit as ObsaTra.Model.Data.AutoCleaningProgramTaplines;
            ObsaTra.Model.Data.AutoCleaningProgramTaplines edit = newInit as ObsaTra.Model.Data.AutoCleaningProgramTaplines;
            // No links are saved or restored here, unlike NextInit; the object passed as oldInit
            // takes edit's values through Update alone.
            target.Update(edit);
        }
        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return ObsaTra.Model.Data.AutoCleaningProgramTaplines.Clone(smartProduct as ObsaTra.Model.Data.AutoCleaningProgramTaplines);
        }
    }
}
