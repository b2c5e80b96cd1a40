/*
 * Builds a PDF from a list of product exports with MigraDocCore and writes it to a file. Save sets
 * up one A4 section with fixed margins, a three-part page header and a "Page X of Y" footer. It
 * then appends one table per export, each followed by a spacer paragraph. Before appending any
 * table after the first, MeasureTableHeight lays the same table out alone in a throwaway document
 * to decide whether to keep it on one page or to put a page break before it. Both documents build
 * their tables through AddExportTable, so the measured table and the rendered table share column
 * widths, fonts and padding.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Pdf;
using System.Collections.Generic;

namespace ObsaTra.Model.Export {
    internal static class MigraDocExportRenderer {
        private const double MarginLeftRight = 10.0;
        private const double MarginTopBottom = 50.0;
        private const double HeaderLeftX = 40.0;
        private const double HeaderTop = 30.0;
        private const double FooterTextFromRight = 100.0;
        private const double FooterBottom = 27.0;
        private const double HeaderFooterFontSize = 12.0;
        private const double CellBorderWidth = 0.5;
        private const double CellPadding = 2.0;
        private const double TitlePaddingTop = 1.0;
        private const double TitlePaddingBottom = 10.0;
        private const double SpacerPaddingBottom = 15.0;
        /// <summary>
        /// Page height of the throwaway measuring document. A table that still spills onto a second
        /// page at this height is reported as too tall.
        /// </summary>
        private const double MeasurePageHeight = 14400.0;
        /// <summary>
        /// Kept at 1 point so that the forced page break adds almost no height at the top of the
        /// new page.
        /// </summary>
        private const double PageBreakFontSize = 1.0;

        /// <summary>
        /// Shading for the row of column titles. SecondRowColor shades the rows of every other
        /// product when the export asks for it.
        /// </summary>
        private static readonly Color HeaderRowColor = Colors.DarkGray;
        private static readonly Color SecondRowColor = Colors.LightGray;

        internal static void Save(string fileName,
            IList<SmartProductExport> exports,
            string headerLeft,
            string headerMid,
            string headerRight) {
            Document document = new Document();
            PageSetup.GetPageSize(PageFormat.A4, out Unit height, out Unit width);

            // contentWidth is the width between the left and right margins, and every table width
            // is a percentage of it.
            double pageWidth = width.Point;
            double contentWidth = pageWidth - (2 * MarginLeftRight);

            Section section = document.AddSection();
            // Cloning the default setup gives this section its own copy, so the margin and
            // distance changes below do not alter the document default.
            section.PageSetup = document.DefaultPageSetup.Clone();
            section.PageSetup.PageWidth = width;
            section.PageSetup.PageHeight = height;
            section.PageSetup.LeftMargin = Unit.FromPoint(MarginLeftRight);
            section.PageSetup.RightMargin = Unit.FromPoint(MarginLeftRight);
            section.PageSetup.TopMargin = Unit.FromPoint(MarginTopBottom);
            section.PageSetup.BottomMargin = Unit.FromPoint(MarginTopBottom);
            // The header sits 30 points below the top edge and the footer 27 points above the
            // bottom edge, both inside the 50 point top and bottom margins.
            section.PageSetup.HeaderDistance = Unit.FromPoint(HeaderTop);
            section.PageSetup.FooterDistance = Unit.FromPoint(FooterBottom);

            AddPageHeader(section, pageWidth, headerLeft, headerMid, headerRight);
            AddPageFooter(section, pageWidth);

            // A blank line in the header font comes before the first table, so that table starts
            // one text line below the top margin.
            ApplyFont(section.AddParagraph(" ").Format.Font,
                ExportFont.Sans(HeaderFooterFontSize, false));

            // A table after the first is kept together if its measured height is at most this
            // limit. A taller table, or one whose measurement returns double.MaxValue, gets a page
            // break first.
            double tableHeightLimit = height.Point - FooterTextFromRight;
            bool isFirstTable = true;

            foreach (SmartProductExport export in exports) {
                // The first table is added without measuring or keep-together rules, so it starts
                // on page one and may flow across pages.
                if (isFirstTable) {
                    AddExportTable(section, export, contentWidth);
                } else if (MeasureTableHeight(export, pageWidth, contentWidth) <= tableHeightLimit) {
                    Table table = AddExportTable(section, export, contentWidth);
                    // Row 0 is kept with all the rows after it, so MigraDoc places the whole table
                    // on one page and moves it to the next page if too little space is left.
                    table.Rows[0].KeepWith = table.Rows.Count - 1;
                } else {
                    AddPageBreakBefore(section);
                    AddExportTable(section, export, contentWidth);
                }

                AddSpacer(section, export);
                isFirstTable = false;
            }

            // RenderDocument lays out the whole document, and this is where the page-number fields
            // in the footer get their values.
            PdfDocumentRenderer renderer = new PdfDocumentRenderer();
            renderer.Document = document;
            renderer.RenderDocument();

            using (PdfDocument pdfDocument = renderer.PdfDocument) {
                pdfDocument.Save(fileName);
            }
        }

        private static void AddPageHeader(Section section,
            double pageWidth,
            string headerLeft,
            string headerMid,
            string headerRight) {
            // The header is a one-row table in the section's primary header, so it appears on each
            // page.
            Table header = section.Headers.Primary.AddTable();

            header.Rows.LeftIndent = Unit.FromPoint(HeaderTop);
            header.LeftPadding = Unit.FromPoint(CellPadding);
            header.RightPadding = Unit.FromPoint(CellPadding);
            header.TopPadding = Unit.FromPoint(CellPadding);
            header.BottomPadding = Unit.FromPoint(CellPadding);
            ApplyFont(header.Format.Font, ExportFont.Sans(HeaderFooterFontSize, false));

            // The three columns share equally the page width minus 40 points on each side. For a
            // page 600 points wide, each column gets (600 - 80) / 3 ≈ 173.3 points.
            double columnWidth = (pageWidth - (2 * HeaderLeftX)) / 3.0;
            AddColumn(header, columnWidth, ParagraphAlignment.Left);
            AddColumn(header, columnWidth, ParagraphAlignment.Center);
            AddColumn(header, columnWidth, ParagraphAlignment.Right);

            Row row = header.AddRow();
            // A null header text becomes an empty paragraph, so all three cells are always filled.
            row.Cells[0].AddParagraph(headerLeft ?? string.Empty);
            row.Cells[1].AddParagraph(headerMid ?? string.Empty);
            row.Cells[2].AddParagraph(headerRight ?? string.Empty);
        }

        private static void AddPageFooter(Section section, double pageWidth) {
            Paragraph footer = section.Footers.Primary.AddParagraph();
            ApplyFont(footer.Format.Font, ExportFont.Sans(HeaderFooterFontSize, false));
            footer.Format.Alignment = ParagraphAlignment.Left;
            // The indent is counted from the left margin, so the text starts at 10 + (pageWidth -
            // 110) = pageWidth - 100 points, which is 100 points from the right page edge.
            footer.Format.LeftIndent = Unit.FromPoint(pageWidth - FooterTextFromRight - MarginLeftRight);
            footer.AddText("Page ");
            // The page and page-count fields are filled in at render time and produce text such as
            // "Page 2 of 5".
            footer.AddPageField();
            footer.AddText(" of ");
            footer.AddNumPagesField();
        }

        /// <summary>
        /// Appends one export as a table: a borderless title row spanning all columns, a shaded row
        /// of column titles, then the data rows of each product. The table is returned so callers
        /// can set keep-together rules or find it in the layout.
        /// </summary>
        private static Table AddExportTable(Section section, SmartProductExport export, double contentWidth) {
            string[] headers = export.GetHeader();
            float[] widths = export.GetHeaderWidths();
            // widthPercentage scales the table against the content width. For example, 50 makes it
            // half as wide.
            double tableWidth = contentWidth * export.widthPercentage / 100.0;

            Table table = section.AddTable();
            table.Borders.Width = Unit.FromPoint(CellBorderWidth);
            table.Borders.Color = Colors.Black;
            table.LeftPadding = Unit.FromPoint(CellPadding);
            table.RightPadding = Unit.FromPoint(CellPadding);
            table.TopPadding = Unit.FromPoint(export.tblPadding);
            table.BottomPadding = Unit.FromPoint(export.tblPadding + TitlePaddingTop);
            ApplyFont(table.Format.Font, export.tableExportFont);

            // Width weights are used only when there is exactly one per header. Otherwise every
            // column gets an equal share of tableWidth.
            bool useProvidedWidths = widths != null && widths.Length == headers.Length;
            double widthSum = 0;
            if (useProvidedWidths) {
                foreach (float width in widths) {
                    widthSum += width;
                }
            }

            for (int i = 0; i < headers.Length; i++) {
                double columnWidth = tableWidth / headers.Length;
                // Example: weights 4, 4, 4, 3 and seven 2s sum to 29. In a 290 point table, each
                // weight-4 column gets 40 points, the weight-3 column 30 and the rest 20 each. A
                // zero sum keeps the equal split and avoids dividing by zero.
                if (useProvidedWidths && widthSum > 0) {
                    columnWidth = tableWidth * widths[i] / widthSum;
                }

                AddColumn(table, columnWidth, ToAlignment(export.GetCellAligment(i)));
            }

            Row titleRow = table.AddRow();
            titleRow.Borders.Visible = false;
            titleRow.TopPadding = Unit.FromPoint(TitlePaddingTop);
            titleRow.BottomPadding = Unit.FromPoint(TitlePaddingBottom);
            Cell titleCell = titleRow.Cells[0];
            // MergeRight stretches the title cell across every column of the table.
            titleCell.MergeRight = headers.Length - 1;
            titleCell.Format.Alignment = ParagraphAlignment.Left;
            ApplyFont(titleCell.Format.Font, export.headerExportFont);
            titleCell.AddParagraph(export.GetHeaderTableTxt() ?? string.Empty);

            Row headerRow = table.AddRow();
            headerRow.Shading.Color = HeaderRowColor;
            headerRow.TopPadding = Unit.FromPoint(CellPadding);
            headerRow.BottomPadding = Unit.FromPoint(CellPadding);
            for (int i = 0; i < headers.Length; i++) {
                headerRow.Cells[i].AddParagraph(headers[i] ?? string.Empty);
            }

            // Shading alternates per product, not per row. The first product is unshaded, the
            // second is shaded if useSecondRowColor is set, and so on, and a product's sub-data
            // rows take the same shading as its main rows.
            bool shadeDataLine = false;
            foreach (SmartProduct smartProduct in export.smartProducts) {
                bool shadeConfigLine = shadeDataLine && export.useSecondRowColor;
                AddDataRows(table, export.GetExportData(smartProduct), headers.Length, shadeConfigLine);

                if (export.IncSubData) {
                    List<string[]> subData = export.GetExportSubData(smartProduct);
                    if (subData != null) {
                        foreach (string[] row in subData) {
                            AddDataRows(table, row, headers.Length, shadeConfigLine);
                        }
                    }
                }

                shadeDataLine = !shadeDataLine;
            }

            return table;
        }

        /// <summary>
        /// Lays the table out alone with the real width and margins on a very tall page and returns
        /// its height in points. It returns double.MaxValue when the table needs more than one page
        /// or is missing from page 1's render info. PrepareRenderPages computes the layout without
        /// producing a PDF.
        /// </summary>
        private static double MeasureTableHeight(SmartProductExport export, double pageWidth, double contentWidth) {
            Document document = new Document();
            Section section = document.AddSection();
            section.PageSetup = document.DefaultPageSetup.Clone();
            section.PageSetup.PageWidth = Unit.FromPoint(pageWidth);
            section.PageSetup.PageHeight = Unit.FromPoint(MeasurePageHeight);
            section.PageSetup.LeftMargin = Unit.FromPoint(MarginLeftRight);
            section.PageSetup.RightMargin = Unit.FromPoint(MarginLeftRight);
            section.PageSetup.TopMargin = Unit.FromPoint(MarginTopBottom);
            section.PageSetup.BottomMargin = Unit.FromPoint(MarginTopBottom);

            Table table = AddExportTable(section, export, contentWidth);

            PdfDocumentRenderer renderer = new PdfDocumentRenderer();
            renderer.Document = document;
            renderer.PrepareRenderPages();
            if (renderer.PageCount > 1) {
                return double.MaxValue;
            }

            // GetRenderInfoFromPage counts pages from 1. The laid-out height of the table is the
            // height of its content area.
            foreach (RenderInfo renderInfo in renderer.DocumentRenderer.GetRenderInfoFromPage(1)) {
                if (ReferenceEquals(renderInfo.DocumentObject, table)) {
                    return renderInfo.LayoutInfo.ContentArea.Height.Point;
                }
            }

            return double.MaxValue;
        }

        private static void AddPageBreakBefore(Section section) {
            Paragraph paragraph = section.AddParagraph();
            paragraph.Format.PageBreakBefore = true;
            paragraph.Format.Font.Size = Unit.FromPoint(PageBreakFontSize);
            paragraph.Format.SpaceBefore = Unit.FromPoint(0);
            paragraph.Format.SpaceAfter = Unit.FromPoint(0);
        }

        /// <summary>
        /// Writes the values into rows of columnCount cells and starts a new row each time the
        /// index wraps to zero. For example, 13 values in 11 columns give one full row and a second
        /// row with two filled cells. Null or empty input adds no row.
        /// </summary>
        private static void AddDataRows(Table table, string[] values, int columnCount, bool shade) {
            if (values == null || values.Length == 0) {
                return;
            }

            Row row = null;
            int cellIndex = 0;
            foreach (string value in values) {
                if (cellIndex == 0) {
                    row = table.AddRow();
                    if (shade) {
                        row.Shading.Color = SecondRowColor;
                    }
                }

                row.Cells[cellIndex].AddParagraph(value ?? string.Empty);
                cellIndex = (cellIndex + 1) % columnCount;
            }
        }

        private static void AddSpacer(Section section, SmartProductExport export) {
            // The spacer's line height follows the table font, with 1 point above and 15 points
            // below, which separates consecutive tables.
            Paragraph paragraph = section.AddParagraph(" ");
            ApplyFont(paragraph.Format.Font, export.tableExportFont);
            paragraph.Format.SpaceBefore = Unit.FromPoint(1.0);
            paragraph.Format.SpaceAfter = Unit.FromPoint(SpacerPaddingBottom);
        }

        private static Column AddColumn(Table table, double widthPoints, ParagraphAlignment alignment) {
            Column column = table.AddColumn(Unit.FromPoint(widthPoints));
            column.Format.Alignment = alignment;
            return column;
        }

        /// <summary>
        /// Copies the family, the size in points and the bold flag from the export font onto a
        /// MigraDoc font.
        /// </summary>
        private static void ApplyFont(Font target, ExportFont font) {
            target.Name = font.Family;
            target.Size = Unit.FromPoint(font.Size);
            target.Bold = font.Bold;
        }

        /// <summary>
        /// CENTER and RIGHT map directly, and every other value falls back to left alignment.
        /// </summary>
        private static ParagraphAlignment ToAlignment(ExportAlignment alignment) {
            switch (alignment) {
                case ExportAlignment.CENTER:
                    return ParagraphAlignment.Center;
                case ExportAlignment.RIGHT:
                    return ParagraphAlignment.Right;
                default:
                    return ParagraphAlignment.Left;
            }
        }
    }
}
