using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Text;
using ExcelDataReader;

namespace ObsaTra.Model
{
    /// <summary>
    /// Table files of the imports and exports: reads a CSV (separated by ';', ',' or tab) or an
    /// Excel file into a DataTable, and writes export lines (fields separated by ';', quoted as
    /// ExportClasses.CsvFeld quotes them) as a CSV file or an Excel workbook with one sheet.
    /// </summary>
    internal static class ImportExport
    {
        /// <summary>
        /// Every row of the first sheet, the header row included, as text cells; the table has as
        /// many columns as the longest row, shorter rows keep DBNull in the rest. Null where the
        /// file can't be read.
        /// </summary>
        internal static DataTable ReadCsvXls(string fileName)
        {
            try
            {
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                using FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read);
                bool isCsv = Path.GetExtension(fileName).Equals(".csv", StringComparison.OrdinalIgnoreCase)
                    || Path.GetExtension(fileName).Equals(".txt", StringComparison.OrdinalIgnoreCase);
                using IExcelDataReader reader = isCsv
                    ? ExcelReaderFactory.CreateCsvReader(stream, new ExcelReaderConfiguration { AutodetectSeparators = new[] { ';', ',', '\t' } })
                    : ExcelReaderFactory.CreateReader(stream);
                List<object[]> rows = new List<object[]>();
                int columns = 0;
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object value = reader.GetValue(i);
                        values[i] = value == null ? DBNull.Value : Convert.ToString(value);
                    }
                    rows.Add(values);
                    columns = Math.Max(columns, values.Length);
                }
                DataTable table = new DataTable(Path.GetFileNameWithoutExtension(fileName));
                for (int i = 0; i < columns; i++)
                {
                    table.Columns.Add("Column" + i, typeof(string));
                }
                foreach (object[] values in rows)
                {
                    table.Rows.Add(values);
                }
                return table;
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "ReadCsvXls " + fileName + ": " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes the lines as rows of an Excel workbook (.xlsx), each field in its own cell.
        /// </summary>
        internal static bool ExportXlsx(List<string> lines, string fileName)
        {
            try
            {
                StringBuilder sheet = new StringBuilder();
                sheet.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>")
                     .Append("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
                for (int row = 0; row < lines.Count; row++)
                {
                    sheet.Append("<row r=\"").Append(row + 1).Append("\">");
                    foreach (string field in SplitLine(lines[row]))
                    {
                        sheet.Append("<c t=\"inlineStr\"><is><t xml:space=\"preserve\">").Append(SecurityElement.Escape(field)).Append("</t></is></c>");
                    }
                    sheet.Append("</row>");
                }
                sheet.Append("</sheetData></worksheet>");

                using FileStream stream = File.Create(fileName);
                using ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create);
                Write(zip, "[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>"
                    + "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
                    + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
                    + "<Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                    + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>"
                    + "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>"
                    + "</Types>");
                Write(zip, "_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>"
                    + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                    + "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/>"
                    + "</Relationships>");
                Write(zip, "xl/workbook.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>"
                    + "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">"
                    + "<sheets><sheet name=\"Export\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                Write(zip, "xl/_rels/workbook.xml.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>"
                    + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                    + "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/>"
                    + "</Relationships>");
                Write(zip, "xl/worksheets/sheet1.xml", sheet.ToString());
                return true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "ExportXlsx " + fileName + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the lines as they are (already separated by ';') into a CSV file.
        /// </summary>
        internal static bool ExportCsv(List<string> lines, string fileName)
        {
            return FileUtilities.SaveTextFile(fileName, lines);
        }

        private static void Write(ZipArchive zip, string name, string content)
        {
            using StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
            writer.Write(content);
        }

        /// <summary>
        /// Splits a line at ';' outside quotes; a quoted field loses its quotes and "" becomes ".
        /// </summary>
        private static List<string> SplitLine(string line)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < (line ?? string.Empty).Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else field.Append(c);
                }
                else if (c == '"') quoted = true;
                else if (c == ';') { fields.Add(field.ToString()); field.Clear(); }
                else field.Append(c);
            }
            fields.Add(field.ToString());
            return fields;
        }
    }
}
