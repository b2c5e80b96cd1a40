/*
 * Sets up TiltingStation items through the RememberingInitializer hooks. FirstInit writes fixed
 * defaults: description "New", 30 percent deactivation, 500 ms start delay and State 1. NextInit
 * and InitUpdate both copy values with Update and do nothing else.
 */
using System;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.InitData
{
    internal class InitTiltingStation : RememberingInitializer
    {
        internal override Type TargetType { get { return typeof(TiltingStation); } }

        internal override void FirstInit(SmartProduct smartProduct)
        {
            TiltingStation tiltingStation = smartProduct as TiltingStation;

            tiltingStation.Description = "New";
            tiltingStation.DeactivationPercent = 30;
            tiltingStation.StartDelayMs = 500;
            tiltingStation.State = 1;
        }

        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            TiltingStation tiltingStation = smartProduct as TiltingStation;
            TiltingStation tiltingStationInit = initData as TiltingStation;

            // Nothing is cleared after the copy, so the description and state also carry over from
            // the init data.
            tiltingStation.Update(tiltingStationInit);
        }
        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            TiltingStation tiltingStation = oldInit as TiltingStation;
            TiltingStation tiltingStationInit = newInit as TiltingStation;

            tiltingStation.Update(tiltingStationInit);
        }

        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return TiltingStation.Clone(smartProduct as TiltingStation);
        }
    }
}
