/*
 * Manages aux-valve links, each pairing a controlling valve with an auxiliary valve in one module.
 * SetValve, run after loading, swaps both placeholder valves for reservoir instances. If either
 * end is missing, it logs a DELETE statement for the row as the suggested remedy. GetAuxValve
 * finds a link by its pair of valve ids. AddAuxValve uses that lookup to refuse duplicates, and
 * AssignSwitchingPartner first duplicates a valve from another module into the target module.
 * Removals look links up and go through the overridden Delete, which logs before deleting. Alter
 * works by index.
 */
using System;
using System.Collections.Generic;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Reservoir;
using ObsaTra.Model.Domain;

namespace ObsaTra.Model.DataCtl
{
    public class AuxValveCtl : SmartProductCtl
    {
        public AuxValveCtl(AuxValveFactory smartFactory, AuxValveReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal AuxValveReservoir GetReservoir()
        {
            return smartReservoir as AuxValveReservoir;
        }

        internal void SetValve(ValveReservoir valveReservoir)
        {
            foreach (var moduleNr in GetReservoir().GetModuleNumbers())
            {
                var valves = GetReservoir().GetSmartProducts(moduleNr);
                foreach (var valve in valves)
                {
                    if (valve.AuxiliaryValve != null)
                    {
                        valve.SetAuxiliaryValve(valveReservoir.GetSmartProduct(valve.AuxiliaryValve.DBKey, true));
                    }
                    // The check runs again after the lookup, so it covers both a row that never
                    // had an auxiliary valve and one whose lookup left it null.
                    if (valve.AuxiliaryValve == null)
                    {
                        // Only a log entry is written: the error, a DELETE by RowID for this row,
                        // and the module's config-database connection string. The row itself stays
                        // in the reservoir.
                        LogWriter.Instance.LogErrorAndSolution(MessageType.ERROR_SERIOUS, "AuxiliaryValve für AuxValve konnte nicht geladen werden.", "DELETE FROM AuxValves WHERE rowid = " + valve.RowID.ToString(), smartFactory.GetConnectionString(valve.ModuleNr, DbId.CONFIG_MODULE));

                    }
                    if (valve.ControllingValve != null)
                    {
                        valve.SetControllingValve(valveReservoir.GetSmartProduct(valve.ControllingValve.DBKey, true));
                    }
                    if (valve.ControllingValve == null)
                    {
                        LogWriter.Instance.LogErrorAndSolution(MessageType.ERROR_SERIOUS, "ControllingValve für AuxValve konnte nicht geladen werden.", "DELETE FROM AuxValves WHERE rowid = " + valve.RowID.ToString(), smartFactory.GetConnectionString(valve.ModuleNr, DbId.CONFIG_MODULE));
                    }
                }
            }
        }

        /// <summary>
        /// Links with either end missing are skipped. The first link whose two ids both match is
        /// returned, or null if none matches.
        /// </summary>
        internal AuxValve GetAuxValve(short moduleNr, int controllongValveId, int auxiliaryValveId)
        {
            var auxvalves = GetReservoir().GetSmartProducts(moduleNr);
            foreach (var av in auxvalves)
            {
                if (av.ControllingValve != null && av.AuxiliaryValve != null)
                {
                    if ((av.ControllingValve.Id == controllongValveId) && (av.AuxiliaryValve.Id == auxiliaryValveId))
                    {
                        return av;
                    }
                }
            }
            return null;
        }

        internal bool AddAuxValve(Valve controllingValve, Valve auxiliaryValve)
        {
            if (controllingValve == null || auxiliaryValve == null)
                return false;
            // Duplicates are checked in the controlling valve's module. For example, if a link 4→9
            // already exists, adding 4→9 again returns false without inserting.
            if (GetAuxValve(controllingValve.ModuleNr, controllingValve.Id, auxiliaryValve.Id) != null)
                return false;
            AuxValve av = new AuxValve(controllingValve.ModuleNr);
            av.SetControllingValve(controllingValve);
            av.SetAuxiliaryValve(auxiliaryValve);
            av.RowID = -1;
            // The result of Insert is returned as this method's result.
            return Insert(av);
        }

        internal bool AssignSwitchingPartner(Valve controllingValve, Valve switchingValve, short targetModuleNr, TaltanorMessageContainer taltanorMessageContainer, out Valve createdDuplicate)
        {
            createdDuplicate = null;
            // When the switching valve belongs to another module, a duplicate is created in the
            // target module and used in its place.
            if (switchingValve.ModuleNr != targetModuleNr)
            {
                var msgMitglinderList = new List<Valve>();

                switchingValve = DuplicateManager.Instance.CreateDuplicate(
                    switchingValve, targetModuleNr, taltanorMessageContainer, msgMitglinderList);

                // HasErrorOrWarning looks at the whole container, so messages already in it before
                // this call also abort. createdDuplicate is then still null.
                if (taltanorMessageContainer.HasErrorOrWarning())
                    return false;

                createdDuplicate = switchingValve;
            }
            // The link is created in the controlling valve's module. targetModuleNr is not
            // compared with that module.
            return AddAuxValve(controllingValve, switchingValve);
        }

        internal List<Valve> GetAuxiliaries(Valve controllingValve)
        {
            // A null controlling valve gives an empty list, never null. Links with a missing end
            // are left out.
            List<Valve> result = new List<Valve>();
            if (controllingValve == null)
            {
                return result;
            }
            var auxvalves = GetReservoir().GetSmartProducts(controllingValve.ModuleNr);
            foreach (var av in auxvalves)
            {
                if (av.ControllingValve != null && av.AuxiliaryValve != null)
                {
                    if (av.ControllingValve.Id.Equals(controllingValve.Id))
                    {
                        result.Add(av.AuxiliaryValve);
                    }
                }
            }
            return result;
        }

        internal bool RemoveAuxValve(Valve controllingValve, Valve auxiliaryValve)
        {
            if (controllingValve == null || auxiliaryValve == null)
            {
                return false; 
            }

            AuxValve av = GetAuxValve(controllingValve.ModuleNr, controllingValve.Id, auxiliaryValve.Id);
            if (av == null)
            {
                return false;
            }
            return Delete(av);
        }

        internal bool RemoveAllAuxValves(Valve controllingValve)
        {
            if (controllingValve == null)
            {
                return false;
            }
            // Matches are collected first and deleted afterwards, so rows are not removed from the
            // reservoir while the loop is still walking over them.
            List<AuxValve> valuesToDelete = new List<AuxValve>();
            var auxvalves = GetReservoir().GetSmartProducts(controllingValve.ModuleNr);
            foreach (var av in auxvalves)
            {
                if (av.ControllingValve != null)
                {
                    if (av.ControllingValve.Id.Equals(controllingValve.Id))
                    {
                        valuesToDelete.Add(av);
                    }
                }
            }
            // The result is true if at least one delete succeeded, and false when there were no
            // links to delete.
            bool result = false;
            foreach (var auxiliaryValve in valuesToDelete)
            {
                result |= Delete(auxiliaryValve);
            }
            return result;
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC,"Start löschen AuxValve ",smartProduct);

            // The cast throws InvalidCastException if anything other than an AuxValve is passed.
            AuxValve av = (AuxValve)smartProduct;
            return base.Delete(av, preReporting);
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return AlterByIndex(smartProduct);
        }
    }
}
