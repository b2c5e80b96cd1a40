/*
 * Builds a PDF with PDFsharp by drawing text, rounded boxes, lines and PNG images onto pages whose
 * coordinates are given from the bottom-left corner. Only one XGraphics context is open at a time,
 * and it belongs to the newest page; NewPage, DrawPageNumbers, Save and Dispose each close it
 * first. Text wraps into fixed-width columns by measuring with the current context, so measuring
 * needs an open page. Image bytes and their streams are kept until Dispose. Page numbers are
 * stamped last by reopening every page in append mode.
 */
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace ObsaTra.Model.Export
{
    /**
     * Coordinates: y grows upward from the page bottom, with Flip() mapping that
     * to PDFSharp's native top-left origin.
     */
    internal sealed class ExportCanvas : IDisposable
    {
        public double PageWidth { get; }
        public double PageHeight { get; }
        private readonly PdfDocument _document = new PdfDocument();
        /// <summary>
        /// Drawing context for the most recent page; it is null after DrawPageNumbers, Save or
        /// Dispose until NewPage opens another.
        /// </summary>
        private XGraphics? _gfx;
        /// <summary>
        /// Shared 1-point pen, reused whenever a width of exactly 1.0 is asked for.
        /// </summary>
        private readonly XPen _hairline = new XPen(XColors.Black, 1.0);
        /// <summary>
        /// Images and their backing streams, released only in Dispose.
        /// </summary>
        private readonly List<IDisposable> _imageResources = new List<IDisposable>();

        public ExportCanvas(double pageWidth, double pageHeight)
        {
            PageWidth = pageWidth;
            PageHeight = pageHeight;
            // Opens the first page so that drawing and measuring work straight after construction.
            NewPage();
        }

        public static XFont Sans(double size, bool bold = false)
        {
            return new XFont("Liberation Sans", size, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
        }

        public void NewPage()
        {
            // The previous page's context is closed before the new page gets its own.
            DisposeGraphics();
            var page = _document.AddPage();
            page.Width = XUnit.FromPoint(PageWidth);
            page.Height = XUnit.FromPoint(PageHeight);
            _gfx = XGraphics.FromPdfPage(page);
        }

        public double MeasureText(string text, XFont font)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }
            // Measures with the current page's context, so a page must be open.
            return _gfx!.MeasureString(text, font).Width;
        }

        public void DrawTextColumn(double x, double yBottom, double width, double height, string text, ExportAlignment alignment, XFont font)
        {
            if (string.IsNullOrEmpty(text) || width <= 0)
            {
                return;
            }
            // Lines are spaced at 1.5 times the font size and filled from the top of the box down.
            // Example: yBottom 100, height 40 and size 10 give a step of 15, so baselines land at
            // 125 and 110; a third line would reach 95, below the box, so drawing stops there.
            double lineHeight = font.Size * 1.5;
            double y = yBottom + height;
            foreach (string line in WrapLines(text, width, font))
            {
                if (y - lineHeight < yBottom)
                {
                    return; // height exhausted — remaining lines are dropped rather than overflowing
                }
                y -= lineHeight;
                DrawTextAtBaseline(AlignedX(x, width, MeasureText(line, font), alignment), y, line, font);
            }
        }

        public void DrawTextAtBaseline(double x, double yBaseline, string text, XFont font)
        {
            // The point is the left end of the baseline, flipped to PDFsharp's top-origin y.
            _gfx!.DrawString(text, font, XBrushes.Black, new XPoint(x, Flip(yBaseline)), XStringFormats.BaseLineLeft);
        }

        public void StrokeRoundedRectangle(double x, double y, double width, double height, double radius, double lineWidth)
        {
            // A width of 1.0 reuses the shared pen; any other width gets a new pen.
            XPen pen = lineWidth == 1.0 ? _hairline : new XPen(XColors.Black, lineWidth);
            // y is the bottom edge, so the flipped top edge y + height gives PDFsharp's top-left
            // corner. The corner arguments are ellipse sizes, hence twice the radius.
            _gfx!.DrawRoundedRectangle(pen, x, Flip(y + height), width, height, 2 * radius, 2 * radius);
        }

        public void FillRoundedRectangleWithHorizontalGradient(double x, double y, double width, double height, double radius, XColor leftColor, XColor rightColor)
        {
            // Both gradient points sit on the same flipped y, so the colour changes only from left
            // to right across the box's width.
            var brush = new XLinearGradientBrush(new XPoint(x, Flip(y)), new XPoint(x + width, Flip(y)), leftColor, rightColor);
            _gfx!.DrawRoundedRectangle(brush, x, Flip(y + height), width, height, 2 * radius, 2 * radius);
        }

        public void DrawLine(double x1, double y1, double x2, double y2)
        {
            _gfx!.DrawLine(_hairline, x1, Flip(y1), x2, Flip(y2));
        }

        public void DrawImageScaledToFit(byte[] pngBytes, double x, double y, double fitWidth, double fitHeight)
        {
            XImage? image = LoadImage(pngBytes);
            if (image == null)
            {
                return;
            }
            // The smaller ratio keeps the aspect ratio and scales the image up or down to fit.
            // Example: 200×100 pixels in a 50×50 box gives min(0.25, 0.5) = 0.25, so it is drawn
            // 50×25 with its bottom-left corner at x, y.
            double scale = Math.Min(fitWidth / image.PixelWidth, fitHeight / image.PixelHeight);
            DrawImage(image, x, y, image.PixelWidth * scale, image.PixelHeight * scale);
        }

        /**
         * Natural size, scaled down (aspect preserved) only when larger than
         * the container.
         */
        public void DrawImageCentered(byte[] pngBytes, double centerX, double centerY, double maxWidth, double maxHeight)
        {
            XImage? image = LoadImage(pngBytes);
            if (image == null)
            {
                return;
            }
            double w = image.PixelWidth;
            double h = image.PixelHeight;
            // Example: 400×100 pixels with a 200×200 limit scales by 0.5 to 200×50, while a 100×50
            // image keeps its pixel size.
            if (h > maxHeight || w > maxWidth)
            {
                double scale = Math.Min(maxWidth / w, maxHeight / h);
                w *= scale;
                h *= scale;
            }
            // Subtracting half the size puts the middle of the image on the given centre.
            DrawImage(image, centerX - w / 2, centerY - h / 2, w, h);
        }

        public void DrawPageNumbers(double x, double yBaseline, XFont font)
        {
            // Content drawing ends here: the open context is closed and not reopened, so NewPage
            // is needed before drawing anything more.
            DisposeGraphics();
            // The total counts the pages that exist now, so this call belongs after the last
            // NewPage.
            int total = _document.PageCount;
            for (int index = 0; index < total; index++)
            {
                using XGraphics gfx = XGraphics.FromPdfPage(_document.Pages[index], XGraphicsPdfPageOptions.Append);
                gfx.DrawString("Seite " + (index + 1) + " / " + total, font, XBrushes.Black, new XPoint(x, Flip(yBaseline)), XStringFormats.BaseLineLeft);
            }
        }

        public void Save(string fileName)
        {
            // Closing the context first completes the last page before the document is written.
            DisposeGraphics();
            _document.Save(fileName);
        }

        public void Dispose()
        {
            DisposeGraphics();
            // Images and streams are released before the document itself.
            foreach (var resource in _imageResources)
            {
                resource.Dispose();
            }
            _imageResources.Clear();
            _document.Dispose();
        }

        private double Flip(double y)
        {
            // Example: with a page height of 842, y 42 maps to 800 measured from the top.
            return PageHeight - y;
        }

        private void DrawImage(XImage image, double x, double y, double width, double height)
        {
            // y is the image's bottom edge; PDFsharp positions the image by its flipped top edge.
            _gfx!.DrawImage(image, x, Flip(y + height), width, height);
        }

        private XImage? LoadImage(byte[]? pngBytes)
        {
            // No bytes means no image, and both image-drawing methods then draw nothing.
            if (pngBytes == null || pngBytes.Length == 0)
            {
                return null;
            }
            // PDFSharp defers pixel decoding, so the stream must stay alive until the
            // document is saved — both are disposed together in Dispose().
            var stream = new MemoryStream(pngBytes);
            var image = XImage.FromStream(stream);
            _imageResources.Add(image);
            _imageResources.Add(stream);
            return image;
        }

        private void DisposeGraphics()
        {
            if (_gfx != null)
            {
                _gfx.Dispose();
                _gfx = null;
            }
        }

        private static double AlignedX(double x, double width, double textWidth, ExportAlignment alignment)
        {
            // Example: x 10, width 100 and text width 40 give 40 when centred, 70 when
            // right-aligned, and 10 for left or any other value.
            switch (alignment)
            {
                case ExportAlignment.CENTER:
                    return x + (width - textWidth) / 2;
                case ExportAlignment.RIGHT:
                    return x + width - textWidth;
                default:
                    return x;
            }
        }

        private IEnumerable<string> WrapLines(string text, double width, XFont font)
        {
            List<string> lines = new List<string>();
            // Windows line ends are normalised so that each newline starts a new paragraph. An
            // empty paragraph yields an empty line, which still takes a line step when drawn.
            foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                // A paragraph that fits is kept whole and skips word breaking.
                if (MeasureText(paragraph, font) <= width)
                {
                    lines.Add(paragraph);
                    continue;
                }
                var line = new StringBuilder();
                // Greedy wrap on single spaces: a word joins the current line while the spaced
                // result still fits; otherwise the line is emitted and the word starts the next
                // one.
                foreach (string word in paragraph.Split(' '))
                {
                    if (line.Length == 0)
                    {
                        AppendWord(lines, line, word, width, font);
                    }
                    else if (MeasureText(line + " " + word, font) <= width)
                    {
                        line.Append(' ').Append(word);
                    }
                    else
                    {
                        lines.Add(line.ToString());
                        line.Clear();
                        AppendWord(lines, line, word, width, font);
                    }
                }
                // The unfinished last line of each wrapped paragraph is emitted here.
                lines.Add(line.ToString());
            }
            return lines;
        }

        // A single word wider than the column breaks mid-word instead of overflowing.
        private void AppendWord(List<string> lines, StringBuilder line, string word, double width, XFont font)
        {
            // Both callers pass an empty line, so a word that fits becomes the whole line.
            if (MeasureText(word, font) <= width)
            {
                line.Append(word);
                return;
            }
            foreach (char chr in word)
            {
                // The length check lets the first character in even when that character alone is
                // wider than the column, so every line gets at least one character. The last
                // fragment stays in the line so that following words can join it.
                if (line.Length > 0 && MeasureText(line + chr.ToString(), font) > width)
                {
                    lines.Add(line.ToString());
                    line.Clear();
                }
                line.Append(chr);
            }
        }
    }
}
