/*
 * Gives a new cash entry the description "New", the VMPS protocol and a 750 ms timeout, and keeps
 * no template.
 */
using ObsaTra.Model.Data;
using System;

namespace ObsaTra.Model.InitData
{
    internal class InitializerCash : InitializerSmartProduct
    {
        internal override Type TargetType => typeof(Cash);

        internal override void FirstInit(SmartProduct smartProduct)
        {
            (smartProduct as Cash).Description = "New";
            (smartProduct as Cash).Protocol = CashEntryProtocolEnum.VMPS;
            (smartProduct as Cash).TimeoutMs = 750;
        }
    }
}
