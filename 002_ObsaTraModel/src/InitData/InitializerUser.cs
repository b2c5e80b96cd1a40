/*
 * Sets up User items on first init by marking them deletable with Deletable = 1.
 */
using System;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.InitData
{
    internal class InitializerUser : InitializerSmartProduct
    {
        internal override Type TargetType { get { return typeof(User); } }

        internal override void FirstInit(SmartProduct smartProduct)
        {
            User user = smartProduct as User;
            user.Deletable = 1;
        }
    }
}
