/*
 * Sets up TapStartVenting items through the RememberingInitializer hooks. FirstInit writes fixed
 * venting, post-venting and water-flushing timings in milliseconds. NextInit copies values from
 * the earlier init data, but clears the description and the empty-indicator and valve links so a
 * new item starts without them. InitUpdate copies the values and those links back from the new
 * init data.
 */
using System;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.InitData
{
    internal class InitTapStartVenting : RememberingInitializer
    {
        internal override Type TargetType { get { return typeof(TapStartVenting); } }

        internal override void FirstInit(SmartProduct smartProduct)
        {
            TapStartVenting tapStartVenting = smartProduct as TapStartVenting;

            // These defaults give two venting cycles of 8000 ms with 10000 ms pauses, two
            // post-venting cycles of 1500 ms with 2500 ms pauses, and 10000 ms of water flushing.
            tapStartVenting.VentingMaxNumber = 2;
            tapStartVenting.VentingTimeMsec = 8000;
            tapStartVenting.VentingPauseMsec = 10000;
            tapStartVenting.PostVentingNumber = 2;
            tapStartVenting.PostVentingTimeMsec = 1500;
            tapStartVenting.PostVentingPauseMsec = 2500;
            tapStartVenting.WaterFlushingTimeMsec = 10000;
        }

        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            TapStartVenting tapStartVenting = smartProduct as TapStartVenting;
            TapStartVenting tapStartVentingInit = initData as TapStartVenting;

            tapStartVenting.Update(tapStartVentingInit);
            // The clearing runs after Update, so whatever Update left in the description and the
            // three links is reset. Only the timing values carry over to the next item.
            tapStartVenting.Description = string.Empty;
            tapStartVenting.SetEmptyIndicator(null);
            tapStartVenting.SetVentingValve(null);
            tapStartVenting.SetWaterFlushingValve(null);
        }

        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            TapStartVenting tapStartVenting = oldInit as TapStartVenting;
            TapStartVenting tapStartVentingInit = newInit as TapStartVenting;

            tapStartVenting.Update(tapStartVentingInit);
            // Unlike NextInit, the links are set from the new init data, so the stored init keeps
            // the hardware references.
            tapStartVenting.SetEmptyIndicator(tapStartVentingInit.EmptyIndicator);
            tapStartVenting.SetVentingValve(tapStartVentingInit.VentingValve);
            tapStartVenting.SetWaterFlushingValve(tapStartVentingInit.WaterFlushingValve);
        }

        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return TapStartVenting.Clone(smartProduct as TapStartVenting);
        }
    }
}
