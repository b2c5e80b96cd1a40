/*
 * Manages the tapline rows that tie an auto-cleaning program to a tap layout, kept per module in
 * the reservoir. After loading, SetTapLayout and SetAutoCleaningPrograms swap each row's
 * placeholder reference, known only by its DBKey, for the instance found in the given reservoir,
 * and log rows that cannot be resolved. Query helpers filter rows by module and program id, add up
 * their volumes, and offer one unused tap layout per valve address. UpdateProgramNumber and
 * DeleteByProgram run over every module the reservoir lists. The first works through the factory
 * and the in-memory rows, the second through the inherited Delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Reservoir;
using ObsaTra.Model.Domain;

namespace ObsaTra.Model.DataCtl
{
    public class AutoCleaningProgramTaplinesCtl : SmartProductCtl
    {
        /// <summary>
        /// The reservoir and factory must be set here, before any other call, because GetReservoir
        /// and GetFactory read them.
        /// </summary>
        public AutoCleaningProgramTaplinesCtl(AutoCleaningProgramTaplinesFactory smartFactory, AutoCleaningProgramTaplinesReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal AutoCleaningProgramTaplinesReservoir GetReservoir()
        {
            // The as-cast gives null if a reservoir of another type was set, and the methods below
            // use the result without a null check.
            return smartReservoir as AutoCleaningProgramTaplinesReservoir;
        }

        internal AutoCleaningProgramTaplines InitNewSmartProduct(short moduleNr, AutoCleaningProgram autoCleaningProgram, TapLayout tapLayout)
        {
            // The row is only built and initialised here, not inserted. The caller is responsible
            // for storing it.
            AutoCleaningProgramTaplines result = new AutoCleaningProgramTaplines(moduleNr);
            result.SetAutoCleaningProgram(autoCleaningProgram);
            result.SetTapLayout(tapLayout);
            InitDataManager.Instance.InitSmartProduct(result);
            return result;
        }

        /// <summary>
        /// Nach dem Laden: TapLayout mittels DBKey in die Zeilen injizieren.
        /// </summary>
        internal void SetTapLayout(TapLayoutReservoir tapLayoutReservoir)
        {
            foreach (var moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (var line in GetReservoir().GetSmartProducts(moduleNr))
                {
                    // Rows with no layout or with an empty key are skipped and keep their current
                    // reference unchanged.
                    if (line.TapLayout == null || line.TapLayout.DBKey.IsEmpty)
                        continue;

                    var tapLayout = tapLayoutReservoir.GetSmartProduct(line.TapLayout.DBKey, true);
                    if (tapLayout == null)
                    {
                        // The row keeps its unresolved placeholder layout and the loop goes on
                        // with the next row.
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "AutoCleaningProgramTaplinesCtl.SetTapLayout: TapLayout konnte nicht geladen werden", line);
                        continue;
                    }
                    line.SetTapLayout(tapLayout);
                }
            }
        }

        /// <summary>
        /// AutoCleaningProgram jeder Zeile nachinjizieren.
        /// </summary>
        internal void SetAutoCleaningPrograms(AutoCleaningProgramReservoir programReservoir)
        {
            foreach (var moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (var line in GetReservoir().GetSmartProducts(moduleNr))
                {
                    // Same pattern as SetTapLayout: rows without a program or with an empty key
                    // are left as they are.
                    if (line.AutoCleaningProgram == null || line.AutoCleaningProgram.DBKey.IsEmpty)
                        continue;

                    var program = programReservoir.GetSmartProduct(line.AutoCleaningProgram.DBKey, true);
                    if (program == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "AutoCleaningProgramTaplinesCtl.SetAutoCleaningPrograms: Program konnte nicht geladen werden", line);
                        continue;
                    }
                    line.SetAutoCleaningProgram(program);
                }
            }
        }

        /// <summary>
        /// Liefert alle Zeilen eines Programms, die zum angegebenen Modul gehören.
        /// </summary>
        internal List<AutoCleaningProgramTaplines> GetByProgram(short moduleNr, int autoCleaningProgramId)
        {
            // Rows with no program are never returned. ToList builds a new list, so
            // DeleteByProgram can delete rows while walking the result.
            return GetReservoir().GetSmartProducts(moduleNr)
                .Where(x => x.AutoCleaningProgram != null && x.AutoCleaningProgram.Id == autoCleaningProgramId)
                .ToList();
        }

        /// <summary>
        /// Summe der Volumen (L) aller übergebenen Zeilen.
        /// </summary>
        internal double GetTotalVolumeLiter(IEnumerable<AutoCleaningProgramTaplines> lines)
        {
            // An empty sequence gives 0. For example, rows with 2.5 L and 1.5 L give 4.0.
            return lines.Sum(x => x.VolumeLiter);
        }

        /// <summary>
        /// Summe der maximalen Laugenmenge (L) aller übergebenen Zeilen.
        /// </summary>
        internal double GetTotalMaxLyeAmountLiter(IEnumerable<AutoCleaningProgramTaplines> lines)
        {
            return lines.Sum(x => x.MaxLyeAmountLiter);
        }

        /// <summary>
        /// Alle TapLayouts des angegebenen Moduls (je Ventiladresse eines), deren Ventil noch nicht von einer der
        /// übergebenen Zeilen belegt ist.
        /// </summary>
        internal List<TapLayout> GetAvailableTapLayouts(short moduleNr, IEnumerable<AutoCleaningProgramTaplines> currentRows)
        {
            // Only rows of the requested module that have a layout with a valve count as occupied.
            // Other rows are ignored.
            var usedValveAddresses = currentRows
                .Where(r => r.TapLayout != null && r.TapLayout.Valve != null && r.TapLayout.ModuleNr == moduleNr)
                .Select(r => r.TapLayout.Valve.GetAddress())
                .ToList();

            var allLayouts = GetDataLoader().GetTapLayoutCtl().GetSmartReservoir().GetSmartProducts<TapLayout>(moduleNr);

            // Layouts without a valve are dropped, and then one layout is kept per remaining
            // address, in reservoir order. For example, with A(addr 5), B(addr 5) and C(addr 7),
            // and 7 already used, the result is [A].
            return allLayouts
                .Where(t => t.Valve != null)
                .Where(t => !usedValveAddresses.Contains(t.Valve.GetAddress()))
                .GroupBy(t => t.Valve.GetAddress())
                .Select(g => g.First())
                .ToList();
        }

        /// <summary>
        /// Hängt in allen Modulen die Zeilen mit der alten Programmnummer auf die neue um.
        /// </summary>
        internal void UpdateProgramNumber(int oldProgramNumber, AutoCleaningProgram program)
        {
            // The explicit cast throws InvalidCastException if a factory of another type was set.
            AutoCleaningProgramTaplinesFactory factory = (AutoCleaningProgramTaplinesFactory)GetFactory();
            foreach (var moduleNr in GetReservoir().GetModuleNumbers())
            {
                // The factory changes the stored rows of this module and returns a count, which is
                // logged as the number of rows moved.
                int value = factory.UpdateProgramNumber(moduleNr, oldProgramNumber, program.Id);
                LogWriter.Instance.Log(MessageType.BASIC, "AutoCleaningProgramTaplines Modul " + moduleNr.ToString() + ": " + value.ToString() + " Zeilen von Programm " + oldProgramNumber.ToString() + " auf " + program.Id.ToString() + " umgehängt.");

                foreach (var acp in GetReservoir().GetSmartProducts(moduleNr))
                {
                    // In-memory rows are repointed as well. Rows already on the new id also
                    // receive the passed instance. For example, with old 3 and new 5, rows on 3 or
                    // 5 all end up referencing program.
                    if (acp.AutoCleaningProgram != null && (acp.AutoCleaningProgram.Id == oldProgramNumber || acp.AutoCleaningProgram.Id == program.Id))
                        acp.SetAutoCleaningProgram(program);
                }
            }
        }

        /// <summary>
        /// Löscht alle Zeilen eines Programms in allen Modulen.
        /// </summary>
        internal void DeleteByProgram(int autoCleaningProgramId, ReportQueue preReporting = null)
        {
            foreach (var moduleNr in GetReservoir().GetModuleNumbers())
            {
                // preReporting is passed unchanged to each Delete call.
                var rows = GetByProgram(moduleNr, autoCleaningProgramId);
                foreach (var row in rows)
                    Delete(row, preReporting);
            }
        }
    }
}
