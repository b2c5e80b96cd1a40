using System;
using System.Collections.Generic;
using System.Linq;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using ObsaTra.Model.UltraLight;

namespace ObsaTra.Model.DataCtl
{
    /// <summary>
    /// Controller for the module settings: one record per module file. The record comes with the
    /// module file, so it is only read and updated here (ModuleFactory refuses insert and delete).
    /// </summary>
    public class ModuleCtl : SmartProductCtl
    {
        public ModuleCtl(ModuleFactory smartFactory, ModulReservoir smartReservoir)
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal ModulReservoir GetReservoir()
        {
            return this.smartReservoir as ModulReservoir;
        }

        /// <summary>
        /// The module record of a module file, or null for a module number that is not loaded.
        /// </summary>
        internal Module GetModule(short moduleNr)
        {
            return GetReservoir().GetSmartProducts(moduleNr).FirstOrDefault();
        }

        /// <summary>
        /// The modules that share the CAN domain of the active module, the active one included,
        /// in a reservoir of their own that holds the stored module records.
        /// </summary>
        internal ModulReservoir GetReservoirDomain()
        {
            List<short> domainModuleNumbers = GetDataLoader().GetDomainManager().GetActDomainModuleNumbers(DataLoaderFactory.Instance.GetActiveModuleNr());
            ModulReservoir reservoirDomain = new ModulReservoir(domainModuleNumbers);
            foreach (short moduleNr in domainModuleNumbers)
            {
                reservoirDomain.Add(GetModule(moduleNr));
            }
            return reservoirDomain;
        }

        /// <summary>
        /// A module whose hardware shows the Ultralight key layout and that has no stored layout
        /// gets the default layout (UltraLightCtl stores it for the active module).
        /// </summary>
        internal void CrtMainViewLayoutIfMissing(Module module)
        {
            if ((module.HardwareIsSSA21() || module.SupportsQT5()) && string.IsNullOrEmpty(module.MainViewLayout))
            {
                new UltraLightCtl().CreateLayout(module.ModuleNr);
            }
        }

        /// <summary>
        /// Saves the module with its hardware platform; a platform that shows the Ultralight key
        /// layout gets its default layout when it has none yet.
        /// </summary>
        internal bool UpdateHwPlattform(Module module)
        {
            if (!Update(module, module.DBKey))
            {
                return false;
            }
            CrtMainViewLayoutIfMissing(GetModule(module.ModuleNr));
            return true;
        }

        /// <summary>
        /// The time zones the module can synchronise its clock to, after the entry for no
        /// synchronisation (stored as an empty time zone).
        /// </summary>
        internal List<string> GetTimeZones()
        {
            List<string> timeZones = new List<string>() { Ausgabetexte.NoSynchronisation };
            timeZones.AddRange(TimeZoneInfo.GetSystemTimeZones().Select(x => x.Id).OrderBy(x => x, StringComparer.Ordinal));
            return timeZones;
        }

        /// <summary>
        /// Saves the basic settings of a module: the module record, the default user of its main
        /// lock, the cloud synchronisation of the global settings and the SSA web app. Only what
        /// differs from the stored state is written; false as soon as one write fails.
        /// </summary>
        internal bool SaveBasicSettings(Module module, DBKey moduleDbKey, User defaultUser, CloudSynchronisationEnum cloudSynchronisation, string ssaWebApp)
        {
            if (!Update(module, moduleDbKey))
            {
                return false;
            }

            LockCtl lockCtl = GetDataLoader().GetLockCtl();
            Data.Lock mainLock = lockCtl.GetMainLock(module.ModuleNr);
            User storedDefaultUser = lockCtl.GetDefaultUser(mainLock);
            if (defaultUser != null && !defaultUser.Equals(storedDefaultUser) && !lockCtl.SetAndUpdateDefaultUser(defaultUser, mainLock))
            {
                return false;
            }

            GlobalSettingsCtl globalSettingsCtl = GetDataLoader().GetGlobalSettingsCtl();
            GlobalSettings globalSettings = globalSettingsCtl.GetGetGlobalSettings(true);
            if (globalSettings.CloudSynchronisation != cloudSynchronisation)
            {
                GlobalSettings cloneGlobalSettings = GlobalSettings.Clone(globalSettings);
                cloneGlobalSettings.CloudSynchronisation = cloudSynchronisation;
                if (!globalSettingsCtl.Alter(cloneGlobalSettings))
                {
                    return false;
                }
            }

            KeyValueStoreCtl keyValueStoreCtl = GetDataLoader().GetKeyValueStoreCtl();
            if (ssaWebApp != null && ssaWebApp != keyValueStoreCtl.GetSsaWebApp())
            {
                keyValueStoreCtl.SetSsaWebApp(ssaWebApp);
            }
            return true;
        }
    }
}
