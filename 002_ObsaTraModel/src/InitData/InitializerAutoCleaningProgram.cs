/*
 * Gives AutoCleaningProgram objects their starting values. FirstInit sets an empty name and
 * description, a 30-second wait time, water as flush and rinse medium, and cleaning master module
 * id 0. NextInit copies an earlier program and then renames it. InitUpdate merges a newer program
 * into an older one, and Clone copies through the type's own Clone.
 */
namespace ObsaTra.Model.InitData
{
    internal class InitializerAutoCleaningProgram : RememberingInitializer
    {
        internal override System.Type TargetType
        {
            get
            {
                return typeof(ObsaTra.Model.Data.AutoCleaningProgram);
            }
        }

        internal override void FirstInit(SmartProduct smartProduct)
        {
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgram).Name = "";
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgram).Description = "";
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgram).WaitTimeSec = 30;
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgram).FlushMedium = CleaningMediumEnum.WATER;
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgram).RinseMedium = CleaningMediumEnum.WATER;
            (smartProduct as ObsaTra.Model.Data.AutoCleaningProgram).CleaningMasterModuleId = 0;
        }
        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            ObsaTra.Model.Data.AutoCleaningProgram target = smartProduct as ObsaTra.Model.Data.AutoCleaningProgram;
            ObsaTra.Model.Data.AutoCleaningProgram edit = initData as ObsaTra.Model.Data.AutoCleaningProgram;

            target.Update(edit);
            // Name and description are written after Update so that the copied ones do not
            // survive: a source program named "Weekly" gives a target named "New" with an empty
            // description, while all other values come from the source.
            target.Name = "New";
            target.Description = "";
        }
        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            ObsaTra.Model.Data.AutoCleaningProgram from = oldInit as ObsaTra.Model.Data.AutoCleaningProgram;
            ObsaTra.Model.Data.AutoCleaningProgram to = newInit as ObsaTra.Model.Data.AutoCleaningProgram;
            from.Update(to);
        }
        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return ObsaTra.Model.Data.AutoCleaningProgram.Clone(smartProduct as ObsaTra.Model.Data.AutoCleaningProgram);
        }
    }
}
