/*
 * Supplies starting values for CanDisplay objects. FirstInit writes a fixed key mode, and NextInit
 * copies two values from an earlier object. InitUpdate merges a newer object into an older one,
 * and Clone copies one through the type's own Clone. Every method casts with as, so an argument of
 * another type becomes null and the first member access throws NullReferenceException.
 */
namespace ObsaTra.Model.InitData
{
    internal class InitCanDisplay : RememberingInitializer
    {
        internal override System.Type TargetType
        {
            get
            {
                return typeof(ObsaTra.Model.Data.CanDisplay);
            }
        }

        internal override void FirstInit(SmartProduct smartProduct)
        {
            (smartProduct as ObsaTra.Model.Data.CanDisplay).KeyMode = 3;
        }

        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            ObsaTra.Model.Data.CanDisplay target = smartProduct as ObsaTra.Model.Data.CanDisplay;
            ObsaTra.Model.Data.CanDisplay edit = initData as ObsaTra.Model.Data.CanDisplay;
            // Only the key mode and the CAN node's display-lock flag carry over; every other
            // member of target keeps what it already had.
            target.KeyMode = edit.KeyMode;
            target.CanNode.LockDisplayLock = edit.CanNode.LockDisplayLock;
        }
        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            ObsaTra.Model.Data.CanDisplay target = oldInit as ObsaTra.Model.Data.CanDisplay;
            ObsaTra.Model.Data.CanDisplay edit = newInit as ObsaTra.Model.Data.CanDisplay;
            target.Update(edit);
        }
        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return ObsaTra.Model.Data.CanDisplay.Clone(smartProduct as ObsaTra.Model.Data.CanDisplay);
        }
    }
}
