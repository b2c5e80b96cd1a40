/*
 * Gives a new code cap device the description "New" and 500 ms on and off intervals. Being a plain
 * initializer, it applies these on every initialization.
 */
using ObsaTra.Model.Data;
using System;

namespace ObsaTra.Model.InitData
{
    internal class InitializerCodeCapDevice : InitializerSmartProduct
    {
        internal override Type TargetType => typeof(CodeCapDevice);

        internal override void FirstInit(SmartProduct smartProduct)
        {
            (smartProduct as CodeCapDevice).Description = "New";
            (smartProduct as CodeCapDevice).OnIntervalMs = 500;
            (smartProduct as CodeCapDevice).OffIntervalMs = 500;
        }
    }
}
