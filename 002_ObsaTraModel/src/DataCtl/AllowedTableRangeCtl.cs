/*
 * Saves a module's list of allowed table ranges in one batch: missing module numbers are filled
 * in, unsaved ranges are inserted and stored ones updated, then the ranges marked for deletion are
 * removed. Each result is ANDed into one flag, so a single failure makes the whole call return
 * false.
 */
namespace ObsaTra.Model.DataCtl;

using System.Collections.Generic;
using System.Data.Common;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

public class AllowedTableRangeCtl : SmartProductCtl
{
    public AllowedTableRangeCtl(AllowedTableRangeFactory smartFactory, AllowedTableRangeReservoir smartReservoir)
    {
        SetReservoir(smartReservoir);
        SetFactory(smartFactory);
    }

    internal AllowedTableRangeReservoir GetReservoir() => smartReservoir as AllowedTableRangeReservoir;

    internal bool SaveAll(List<AllowedTableRange> allowedTableRanges, List<AllowedTableRange> itemsToDelete, short moduleNr)
    {
        bool success = true;
        // Module numbers are set first, so new ranges are inserted under the right module.
        EnsureModuleNr(allowedTableRanges, moduleNr);
        foreach (AllowedTableRange range in allowedTableRanges)
        {
            // A key of int.MinValue marks a range never saved, which goes to Insert.
            if (range.DBKey.Key1.KeyInt32 == int.MinValue)
            {
                success &= Insert(range);
            }
            else
            {
                success &= Update(range, range.DBKey);
            }
        }

        if (itemsToDelete != null)
        {
            foreach (AllowedTableRange range in itemsToDelete)
            {
                // Ranges whose Id is int.MinValue or 0 were never stored, so there is nothing to
                // delete.
                if (range.Id != int.MinValue && range.Id != 0)
                {
                    success &= Delete(range);
                }
            }

            // The list is cleared even after failed deletes, so those items are not tried again.
            itemsToDelete.Clear();
        }

        return success;
    }

    internal void EnsureModuleNr(List<AllowedTableRange> allowedTableRanges, short moduleNr)
    {
        if (allowedTableRanges == null)
        {
            return;
        }

        foreach (AllowedTableRange range in allowedTableRanges)
        {
            // Only the short.MinValue placeholder is replaced, and a module already set is kept.
            if (range.ModuleNr == short.MinValue)
            {
                range.ModuleNr = moduleNr;
            }
        }
    }

    internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
    {
        LogWriter.Instance.Log(MessageType.BASIC, "Start löschen AllowedTableRange ", smartProduct);
        AllowedTableRange allowedTableRange = (AllowedTableRange)smartProduct;
        return base.Delete(allowedTableRange, preReporting);
    }
}
