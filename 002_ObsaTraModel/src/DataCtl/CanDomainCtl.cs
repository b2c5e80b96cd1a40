/*
 * Keeps one CanDomain record per module that says which bus domain the module belongs to.
 * Int32.MinValue stands for a module with no domain, and domain 0 also collects modules that have
 * no record. Lookups scan the reservoir in order and use the first record for a module. Changes
 * are saved through AlterByIndex or removed with Delete.
 */
using System;
using System.Collections.Generic;

using ObsaTra.Model.Reservoir;
using ObsaTra.Model.Data;
using ObsaTra.DataManager;
using ObsaTra.Model.DataFactory;

namespace ObsaTra.Model.DataCtl
{
    public class CanDomainCtl : SmartProductCtl
    {

        #region Constructor

        public CanDomainCtl(CanDomainFactory smartFactory, CanDomainReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        #endregion

        internal CanDomainReservoir GetReservoir()
        {
            return smartReservoir as CanDomainReservoir;
        }


        internal override bool Alter(SmartProduct smartProduct)
        {
            return AlterByIndex(smartProduct);
        }

        /// <summary>
        /// Returns Int32.MinValue when no record exists for the module.
        /// </summary>
        internal int GetDomain(int moduleId)
        {
            foreach (CanDomain canDomain in GetReservoir().GetSmartProducts())
            {
                if (canDomain.ModuleId == moduleId)
                {
                    return canDomain.BusDomain;
                }
            }

            return Int32.MinValue;
        }

        internal CanDomain GetCanDomain(int moduleId)
        {
            foreach (CanDomain canDomain in GetReservoir().GetSmartProducts())
            {
                if (canDomain.ModuleId == moduleId)
                {
                    return canDomain;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false when the module already has the requested domain. Otherwise it updates the
        /// existing record or creates one and saves it, or it deletes the record when the new
        /// domain is Int32.MinValue, and then returns true. A module without a record already
        /// reports Int32.MinValue, so a request to unassign it returns false before a fresh record
        /// could reach Delete.
        /// </summary>
        internal bool AssignModuleToDomain(short moduleNr, int newBusDomain)
        {
            if (GetDomain(moduleNr) == newBusDomain)
            {
                return false;
            }

            CanDomain canDomain = GetCanDomain(moduleNr);

            if (canDomain == null)
            {
                canDomain = new CanDomain(moduleNr);
            }

            canDomain.BusDomain = newBusDomain;

            if (canDomain.BusDomain == Int32.MinValue)
            {
                Delete(canDomain);
            }
            else
            {
                Alter(canDomain);
            }
            return true;
        }




        /// <summary>
        /// Example: records put module 5 in domain 0 and module 2 in domain 1, and the modules
        /// given are 2, 5 and 7. For domain 0 the record loop gives [5], and the unassigned module
        /// 7 is then added, giving [5, 7] after sorting.
        /// </summary>
        internal List<short> GetModules(int actDomain, List<ObsaTraModule> obsaTraModule)
        {
            List<short> list = new List<short>();

            foreach (CanDomain canDomain in GetReservoir().GetSmartProducts())
            {
                if (canDomain.BusDomain == actDomain)
                {
                    list.Add(canDomain.ModuleId);
                }
            }

            if (actDomain == 0)
            {
                //suche nach Modulen die noch nicht assigned sind
                foreach (ObsaTraModule module in obsaTraModule)
                {
                    if (GetDomain(module.Number) == Int32.MinValue)
                    {
                        list.Add(module.Number);
                    }
                }
            }
            list.Sort();
            return list;
        }
    }
}
