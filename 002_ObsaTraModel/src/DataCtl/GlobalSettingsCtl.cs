/*
 * Holds the global settings, kept as one record under the key "default", and relinks its obsolete
 * unused-credits user to the instance in the user reservoir.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    public class GlobalSettingsCtl : SmartProductCtl
    {
        public GlobalSettingsCtl(GlobalSettingsFactory smartFactory, GlobalSettingsReservoir smartReservoir)
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal GlobalSettingsReservoir GetReservoir()
        {
            return this.smartReservoir as GlobalSettingsReservoir;
        }

        /// <summary>
        /// For each settings record that has an unused-credits user, the user is replaced by the
        /// user reservoir's instance with the same DBKey. A record left without a user after the
        /// lookup is logged as a serious error.
        /// </summary>
        internal void SetUnusedCreditsUser_Old(UserReservoir userReservoir)
        {
            foreach (GlobalSettings globalSettings in this.GetReservoir().GetSmartProducts())
            {
                if (globalSettings.UnusedCreditsUser_Obsolete != null)
                {
                    if (globalSettings.UnusedCreditsUser_Obsolete != null)
                    {
                        globalSettings.SetUnusedCreditsUser_Old(userReservoir.GetSmartProduct(globalSettings.UnusedCreditsUser_Obsolete.DBKey, true));
                    }
                    if (globalSettings.UnusedCreditsUser_Obsolete == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "UnusedCreditsUser für GlobalSetting konnte nicht geladen werden.", globalSettings);
                    }
                }
            }
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return this.AlterByIndex(smartProduct);
        }

        /// <summary>
        /// Returns the record with key "default". When it is missing and createIfNull is true, a
        /// new record with that key is returned but not put into the reservoir; with createIfNull
        /// false the result is null.
        /// </summary>
        public GlobalSettings GetGetGlobalSettings(bool createIfNull = true)
        {
            GlobalSettings globalSettings = this.GetReservoir().GetSmartProduct(new DBKey("default"), true);
            if(globalSettings==null && createIfNull)
            {
                globalSettings = new GlobalSettings("default");
            }
            return globalSettings;
        }
    }
}
