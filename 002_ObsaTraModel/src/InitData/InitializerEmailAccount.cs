/*
 * Gives a new EmailAccount its first-init defaults: port 25, the standard SMTP port, and the fixed
 * Auth value set below.
 */
using System;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.InitData
{
    internal class InitializerEmailAccount : InitializerSmartProduct
    {
        internal override Type TargetType
        {
            get
            {
                return typeof(EmailAccount);
            }
        }
        internal override void FirstInit(SmartProduct smartProduct)
        {
            (smartProduct as EmailAccount).Port = 25;
            (smartProduct as EmailAccount).Auth = "plan";
        }
    }
}
