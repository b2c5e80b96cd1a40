/*
 * Checks a module's allowed table ranges and table offset, and adds warnings for any problems it
 * finds. Validate(moduleNr) loads the module's ranges and its Module record, then hands both to
 * the list overload. That overload walks the ranges in list order, carrying the previous start and
 * end and the largest end seen, so the checks depend on the order the reservoir returns. It then
 * checks the module's TableOffset against the largest end, and adds the e-protocol checks through
 * the ValidateTableEProtokoll overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualBasic;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Tools;

namespace ObsaTra.Model.Validater
{
    class AllowedTableRangeValidator : TaltanorValidator
    {
        /// <summary>
        /// Intentionally empty: the ordering checks compare each range with the one before it, so a
        /// single item cannot be judged on its own.
        /// </summary>
        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            //Tischbereich sollte immer einzeln geprüft werden
        }

        /// <summary>
        /// Loads both the ranges and the Module through the data loader; a module number with no
        /// Module yields null, which skips the offset and e-protocol checks below.
        /// </summary>
        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            var tableRangeCtl = GetDataLoader().GetAllowedTableRangeCtl();
            var smartProducts = tableRangeCtl.GetReservoir().GetSmartProducts(moduleNr);
            return Validate(smartProducts, GetDataLoader().GetModuleCtl().GetModule(moduleNr));
        }

        internal TaltanorMessageContainer Validate(List<AllowedTableRange> allowedTableRanges, Module module)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);
            // Start at -1 so the first range passes the ordering checks as long as its values are
            // not negative.
            Int32 lastStart = -1;
            Int32 lastEnd = -1;
            // Stays -1 when the list is empty, which turns off the offset-versus-range check
            // below.
            Int32 max = -1;
            // Allowed bounds for start and end come from the system parameter
            // "AllowedTableRanges"; end is only checked against Max.
            Range expectedRangeRangeCols = SysParams.GetRange<Range>("AllowedTableRanges");


            foreach (AllowedTableRange tr in allowedTableRanges)
            {
                if (tr.Start < expectedRangeRangeCols.Min) { taltanorMessageContainer.Add(MessageType.WARNING, tr.GetTechnicalDescription(), Ausgabetexte.AllowedTableRangesValues + ": " + tr.Start.ToString() + " " + Ausgabetexte.lower + " " + (1).ToString()); }

                if (tr.Start > expectedRangeRangeCols.Max) { taltanorMessageContainer.Add(MessageType.WARNING, tr.GetTechnicalDescription(), Ausgabetexte.AllowedTableRangesValues + ": " + tr.Start.ToString()); }
                if (tr.End > expectedRangeRangeCols.Max) { taltanorMessageContainer.Add(MessageType.WARNING, tr.GetTechnicalDescription(), Ausgabetexte.AllowedTableRangesValues + ": " + tr.End.ToString()); }
                // Each range must start after the previous start and the previous end, and must
                // end after the previous end. Example: after 1–10, a range 5–20 warns because 5 <=
                // 10; a range 11–9 warns because 9 <= 10.
                if (tr.Start <= lastStart) { taltanorMessageContainer.Add(MessageType.WARNING, tr.GetTechnicalDescription(), Ausgabetexte.AllowedTableRangesValues + ": " + tr.Start.ToString() + " " + Ausgabetexte.lower + " " + lastStart.ToString()); }
                if (tr.Start <= lastEnd) { taltanorMessageContainer.Add(MessageType.WARNING, tr.GetTechnicalDescription(), Ausgabetexte.AllowedTableRangesValues + ": " + tr.Start.ToString() + " " + Ausgabetexte.lower + " " + lastEnd.ToString()); }
                if (tr.End <= lastEnd) { taltanorMessageContainer.Add(MessageType.WARNING, tr.GetTechnicalDescription(), Ausgabetexte.AllowedTableRangesValues + ": " + tr.End.ToString() + " " + Ausgabetexte.lower + " " + lastEnd.ToString()); }

                lastStart = tr.Start;
                lastEnd = tr.End;

                if (max < tr.End)
                    max = tr.End;
            }

            if (module != null)
            {
                if (module.TableOffset >= 1 && module.TableOffset <= 99)
                    taltanorMessageContainer.Add(MessageType.WARNING, Ausgabetexte.TableOffset + " sollte nicht im Bereich 1 bis 99 sein.");

                // Example: ranges ending at 50 and 120 give max 120, so a TableOffset of 120 or
                // more warns.
                if (max != -1 && module.TableOffset >= max)
                    taltanorMessageContainer.Add(MessageType.WARNING, Ausgabetexte.TableOffset + " Der Tischoffset ist größer als der Tischbereich. Bitte prüfen");
            }

            // e-Protokoll
            taltanorMessageContainer.Messages.AddRange(ValidateTableEProtokoll(module).Messages);

            return taltanorMessageContainer;
        }

        /// <summary>
        /// Runs the per-user offset check only when the cache controller reports the e-protocol as
        /// used for this module number; a null module yields an empty container.
        /// </summary>
        private TaltanorMessageContainer ValidateTableEProtokoll(Module module)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);

            if (module != null && GetDataLoader().GetCasheCtl().IsEProtokollUsed(module.ModuleNr))
                ValidateTableEProtokoll(taltanorMessageContainer, module);

            return taltanorMessageContainer;
        }

        /// <summary>
        /// Entry point keyed by a cash: a null module is a serious error, otherwise the check runs
        /// only if the e-protocol is used for that cash, and then the module-number condition must
        /// also hold.
        /// </summary>
        internal TaltanorMessageContainer ValidateTableEProtokoll(Cash cash, Module module)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);

            if (module == null) { taltanorMessageContainer.Add(MessageType.ERROR_SERIOUS, "missing Module in ValidateTableEProtokoll()"); return taltanorMessageContainer; }

            if (GetDataLoader().GetCasheCtl().IsEProtokollUsed(cash))
                return ValidateTableEProtokoll(module);

            return taltanorMessageContainer;
        }

        private void ValidateTableEProtokoll(TaltanorMessageContainer errors, Module module)
        {
            if (module == null) { errors.Add(MessageType.ERROR_SERIOUS, "missing Module in ValidateTableEProtokoll()"); return; }

            // Only modules where a table is not obligatory are checked.
            if (module.TableObligatory == false)
            {
                foreach (User user in GetDataLoader().GetUserCtl().GetUserByGroups(GetDataLoader().GetUserGroupCtl().GetUserGroupAvailableForDebit()))
                {
                    // User id plus offset must stay within the "TableOffset" range. Example: Max
                    // 999, offset 900, user 150 gives 1050, so a warning names that user.
                    if (user.Id + module.TableOffset > SysParams.GetRange<Range>("TableOffset").Max)
                        errors.Add(MessageType.WARNING, Ausgabetexte.AllowedTableRangesValuesEProtokoll + ": User " + user.GetDescription());
                }
            }
        }
    }
}
