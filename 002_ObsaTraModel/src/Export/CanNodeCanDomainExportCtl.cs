/*
 * Builds one combined export with a group of tables for each CAN bus domain, then writes it as
 * PDF, XLSX or CSV depending on how the file name ends. Export fetches the domains, orders them by
 * BusDomain and calls ExportDomain for each one. ExportDomain appends up to three tables to the
 * shared ExportCtl in a fixed order: CAN nodes per module, then the sensors of those modules, then
 * valves and tap layouts. All data is read through DataLoaderFactory.Instance, so the data loader
 * must be ready before Export runs.
 */
using System.Linq;
using ObsaTra.Model.Data;
using ObsaTra.Model.Export;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.Export;

class CanNodeCanDomainExportCtl
{
    /// <summary>
    /// Returns the result of the save call. An error while opening the PDF viewer is only logged
    /// and never changes the returned value.
    /// </summary>
    internal bool Export(String fileName)
    {
        ExportCtl exportCtl = new ExportCtl();
        // Turns on the alternating second-row colour for every table added below.
        exportCtl.SetUseSecondRowColor(true);
        // Domains are sorted by BusDomain in ascending order, so domains 2, 0, 1 are exported as
        // 0, 1, 2. The true argument is passed to GetDomains unchanged.
        foreach (CanDomainName x in DataManager.DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().GetDomains(true).OrderBy(x => x.BusDomain).ToList())
        {
            ExportDomain(exportCtl, x);
        }

        bool ret = false;
        // The ending is matched exactly as written. Any name that ends neither in ".pdf" nor in
        // ".xlsx", such as "out.PDF", falls through to CSV.
        if (fileName.EndsWith(".pdf"))
        {
            ret = exportCtl.SavePdfFile(fileName);
            try
            {
                // The viewer is started after the save attempt, whatever SavePdfFile returned.
                Util.OpenPdfWithDefaultViewer(fileName);
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(MessageType.ERROR, e.ToString());
            }
        }
        else if (fileName.EndsWith(".xlsx"))
        {
            ret = exportCtl.SaveXlsxFile(fileName);
        }
        else
        {
            ret = exportCtl.SaveCsVFile(fileName);
        }

        return ret;
    }

    /// <summary>
    /// Only adds this domain's tables to exportCtl; nothing is written to disk here.
    /// </summary>
    private static void ExportDomain(ExportCtl exportCtl, CanDomainName canDomainName)
    {
        List<ExportLine> exportLines = new List<ExportLine>();
        // The header and the table use the same font, and both fonts are passed on to the sensor
        // and beverage tables as well.
        ExportFont headerFont = ExportFont.Serif(14, false);
        ExportFont tableFont = ExportFont.Serif(14, false);
        List<short> canModules = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl().GetModules(canDomainName.BusDomain, DataManager.DataLoaderFactory.Instance.GetModuls());
        // Domain 0 with no modules is skipped and adds no tables. Any other domain still gets its
        // tables when it has no modules, so an empty node table appears.
        if (canDomainName.BusDomain == 0 && canModules.Count == 0)
        {
            return;
        }

        // CanNodes
        foreach (short canModule in canModules)
        {
            // The returned module is used without a null check, so every number from GetModules
            // must resolve to a module.
            Module module = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetModuleCtl().GetModule(canModule);
            ExportLine exportLine = new ExportLine();
            exportLine.ModuleNr = module.ModuleNr;
            // The module number is zero-padded to two digits, so 7 becomes "07".
            exportLine.Field01 = module.ModuleNr.ToString("D2");
            exportLine.Field02 = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetKeyValueStoreCtl().GetEpromValue(module.ModuleNr, "ConnectionMode");
            exportLine.Field03 = module.Name;
            exportLine.Field04 = SmartProductExport.GetString(module.CanTermination);
            // Counts the rows written for this module. The first kept node fills the row that
            // already holds the module columns, and each later node gets a fresh row with those
            // columns blank.
            int canNodeIndex = 0;
            foreach (CanNode canNode in DataManager.DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl().GetReservoir().GetSmartProducts(module.ModuleNr).OrderBy(x => x.BusId))
            {
                // A node flagged DoNotTouch is skipped without advancing canNodeIndex, so the next
                // kept node still reuses the module row.
                if (canNode.DoNotTouch)
                {
                    continue;
                }
                if (canNodeIndex != 0)
                {
                    // ModuleNr is not set on continuation rows; only the module's first row
                    // carries it.
                    exportLine = new ExportLine();
                    exportLine.Field01 = string.Empty;
                    exportLine.Field02 = string.Empty;
                    exportLine.Field03 = string.Empty;
                    exportLine.Field04 = string.Empty;
                }
                exportLine.Field05 = SmartProductExport.GetString(canNode.BusId);
                exportLine.Field06 = canNode.Description;
                if (canNode.IsDisplay())
                {
                    exportLine.Field06 += " (" + Ausgabetexte.Display + ")";
                }

                exportLine.Field07 = SmartProductExport.GetString(DataManager.DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl().IsTerminated(canNode));
                // A module with no kept nodes adds no row, so its module columns never appear.
                exportLines.Add(exportLine);
                canNodeIndex++;
            }
        }

        // Only the node table is named after the domain; the sensor and beverage tables get no
        // SetName call here.
        CanNodeCanDomainExport export = new CanNodeCanDomainExport(exportLines);
        export.SetName(canDomainName);
        export.SetHeaderFont(headerFont);
        export.SetTableFont(tableFont);
        export.SetTablePadding(5);
        exportCtl.AddExport(export);

        // Sensoren
        if (DataManager.DataLoaderFactory.Instance.GetDataLoader().GetCanSensorCtl() != null)
        {
            // This runs only when a sensor controller exists. The sensor table is then added even
            // when the list stays empty.
            List<CanSensor> canSensors = new List<CanSensor>();
            foreach (short canModule in canModules)
            {
                // Sensors are collected module by module in canModules order, and CanSensorExport
                // keeps that order.
                foreach (CanSensor s in DataManager.DataLoaderFactory.Instance.GetDataLoader().GetCanSensorCtl().GetReservoir().GetSmartProducts(canModule))
                {
                    canSensors.Add(s);
                }
            }

            CanSensorExport sensorExport = new CanSensorExport(canSensors);
            sensorExport.SetHeaderFont(headerFont);
            sensorExport.SetTableFont(tableFont);
            sensorExport.SetTablePadding(5);
            exportCtl.AddExport(sensorExport);
        }

        // Valves and TapLayouts
        List<TapLayout> tapLayouts = new List<TapLayout>();
        // Starts from the tap layouts that the domain manager assigns to this domain.
        foreach (TapLayout tl in DataManager.DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().GetDomainTapLayouts(canDomainName))
        {
            tapLayouts.Add(tl);
        }

        foreach (Valve v in DataManager.DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().GetDomainValves(canDomainName))
        {
            // A valve without a tap layout gets a new SPECIAL layout built from its module number.
            // This keeps the valve in the beverage table, placed after the real layouts.
            if (MuxValve.HasNoTapLayout(v))
            {
                TapLayout tapLayout = new TapLayout(v.ModuleNr);
                tapLayout.SetValve(v);
                tapLayout.Type = TapLayoutTypeEnum.SPECIAL;
                tapLayouts.Add(tapLayout);
            }
        }

        BeverageExport beverageExport = new BeverageExport(tapLayouts);
        beverageExport.SetHeaderFont(headerFont);
        beverageExport.SetTableFont(tableFont);
        beverageExport.SetTablePadding(5);
        exportCtl.AddExport(beverageExport);
    }
}
