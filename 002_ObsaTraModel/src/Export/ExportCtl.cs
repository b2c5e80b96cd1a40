/*
 * Gathers table exports and writes them as a PDF, a text file or an XLSX workbook. The PDF path
 * first pushes the row-colour flag into each export, then hands the list, the profile name, the
 * active module name and the current date and time to the renderer. CSV and XLSX share one
 * flattened list of text lines.
 */
using ObsaTra.DataManager;

namespace ObsaTra.Model.Export
{
    public class ExportCtl
    {
        private readonly List<SmartProductExport> exports;
        private bool useSecondRowColor;

        public ExportCtl()
        {
            exports = new List<SmartProductExport>();
        }

        internal void AddExport(SmartProductExport export)
        {
            exports.Add(export);
        }

        public bool SavePdfFile(string fileName)
        {
            try
            {
                foreach (var export in exports)
                {
                    // The flag reaches the exports only on the PDF path; CSV and XLSX output
                    // ignore it.
                    export.SetUseSecondRowColor(useSecondRowColor);
                }

                string extraInfo = DataLoaderFactory.Instance.GetProfileName();
                MigraDocExportRenderer.Save(fileName, exports,
                    extraInfo,
                    DataLoaderFactory.Instance.GetActModule().Name, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
                return true;
            }
            catch (Exception exc)
            {
                // Any failure is logged and reported as false instead of being thrown.
                LogWriter.Instance.Log(MessageType.ERROR, "Fehler bei SavePdfFile " + exc);
                return false;
            }
        }

        public bool SaveCsVFile(string fileName)
        {
            List<string> strings = CrtExportStringList();
            return FileUtilities.SaveTextFile(fileName, strings);
        }

        public bool SaveXlsxFile(string fileName)
        {
            List<string> strings = CrtExportStringList();
            return ImportExport.ExportXlsx(strings, fileName);
        }

        private List<String> CrtExportStringList()
        {
            List<String> csvStringList = new List<String>();

            foreach (var export in exports)
            {
                // A single export is written bare. With several, each gets its header text and a
                // blank line, and is separated from the previous one by two blank lines. Exports A
                // and B give headerA, blank, A's lines, blank, blank, headerB, blank, B's lines.
                if (exports.Count != 1)
                {
                    if (csvStringList.Count != 0)
                    {
                        csvStringList.Add("");
                        csvStringList.Add("");
                    }
                    csvStringList.Add(export.GetHeaderTableTxt());
                    csvStringList.Add("");
                }
                csvStringList.AddRange(export.GetCSVExport());
            }
            return csvStringList;
        }

        internal void SetUseSecondRowColor(bool value)
        {
            this.useSecondRowColor = value;
        }
    }
}
