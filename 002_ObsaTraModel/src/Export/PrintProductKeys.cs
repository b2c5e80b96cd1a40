/*
 * Renders the product-key layout of each display panel into a multi-page PDF and saves it to the
 * given file. Print walks the main modules' can nodes, and each node starts on a fresh page with a
 * header. Each page of keys becomes a frame placed on a column-and-row grid. Each key is drawn
 * inside its frame by a renderer chosen from the cell's template code. The grid position lives in
 * printCountX and printCountY, shared by DrawUltraLightPanel, DrawUlPage, CheckNextPrintPage and
 * CrtNextPage. The canvas exists only while Print runs.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Tools;
using ObsaTra.Model.UltraLight;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Export
{
    public class PrintProductKeys
    {
        private readonly float _pageHeight = 1684;          // A1-SHORT-SIDE
        private readonly float _pageWidth = 2384;           // A1-LONG-SIDE
        /// <summary>
        /// Height kept free at the top of every page for the header rows; CalcYPos subtracts it
        /// before placing the first row of frames.
        /// </summary>
        private readonly float _headerSpace = 150F;
        /// <summary>
        /// Used both as the stroke width of panel frames and as the left x offset of the first grid
        /// column.
        /// </summary>
        private readonly float _frameLineWidth = 4F;
        private readonly float _frameSpaceX = 20.0F;
        private readonly float _frameSpaceY = 20.0F;
        private readonly XFont _headerFont = ExportCanvas.Sans(24, false);
        private readonly XFont _defaultFont = ExportCanvas.Sans(12, false);

        /// <summary>
        /// Column index of the next frame on the current page; CheckNextPrintPage advances it, and
        /// CrtNextPage resets it.
        /// </summary>
        private int printCountX = 0;
        /// <summary>
        /// Row index of the next frame in the current column; DrawUltraLightPanel increments it
        /// after each frame.
        /// </summary>
        private int printCountY = 0;

        /// <summary>
        /// Position for page numbers. DrawPageHeader overwrites it with the left end of the second
        /// header row, and Print uses the last value when numbering all pages.
        /// </summary>
        private float headerPageX = 10;
        private float headerPageY = 10;

        /// <summary>
        /// Assigned only inside Print and disposed when Print returns, so every drawing method here
        /// depends on being called from Print.
        /// </summary>
        private ExportCanvas canvas;
        private string PrintFileName { get; set; }

        private const float A1ShortSide = 1684f;
        private const float A1LongSide = 2384F;

        private readonly KeyColorCtl keyColorCtl = new KeyColorCtl();

        /// <summary>
        /// Supplies resource bytes by name; only used for the placeholder image, and may be null,
        /// in which case keys without their own image get no image.
        /// </summary>
        private readonly System.Func<string, byte[]> resourceImageProvider;
        private const string PLACEHOLDER_IMAGE_NAME = "NoArticleImage_32px";

        /// <summary>
        /// Only stores the output path and image provider; nothing is drawn until Print is called.
        /// </summary>
        public PrintProductKeys(string outputFile, System.Func<string, byte[]> resourceImageProvider)
        {
            this.PrintFileName = outputFile;
            canvas = null;
            this.resourceImageProvider = resourceImageProvider;
        }

        /// <summary>
        /// Returns null for a key with no drink article. If the article has no image of its own, it
        /// returns the placeholder from the provider. Otherwise it decodes the article's base64
        /// image to PNG bytes.
        /// </summary>
        private byte[] GetKeyImagePng(Key key)
        {
            if (key.DrinkArticle == null)
            {
                return null;
            }
            DrinkArticleCtl drinkArticleCtl = DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl();
            if (!drinkArticleCtl.HasOwnImage(key.DrinkArticle))
            {
                return resourceImageProvider?.Invoke(PLACEHOLDER_IMAGE_NAME);
            }
            return Base64ImageText.ToPngBytes(drinkArticleCtl.GetImageBase64(key.DrinkArticle));
        }

        /// <summary>
        /// The first can node draws its header on the canvas's initial page, and each later node
        /// calls CrtNextPage, so every node starts on its own page. Page numbers are drawn only
        /// after all pages exist, then the file is saved.
        /// </summary>
        public void Print()
        {
            using ExportCanvas xCanvas = canvas = new ExportCanvas(this._pageWidth, this._pageHeight);
            printCountX = 0;
            printCountY = 0;
            bool newDocument = true;
            UltraLightCtl ultraLightCtl = new UltraLightCtl();
            CanNodeCtl canNodeCtl = DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl();
            // Passing true here lists all main modules for the active module number; add-on keys
            // are excluded below by passing false to GetPagesWithKeys.
            List<CanNode> drpModules = canNodeCtl.CrtListMainModules(true, DataLoaderFactory.Instance.GetActiveModuleNr());
            List<CanNode> canNodes = canNodeCtl.GetCanNodesForProductKeys(drpModules);
            foreach (CanNode canNode in canNodes)
            {
                List<KeyValuePair<UltraLightPage, List<Key>>> pagesWithKeys = ultraLightCtl.GetPagesWithKeys(canNode, false);
                if (newDocument)
                {
                    this.DrawPageHeader(canNode);
                }
                else
                {
                    this.CrtNextPage(canNode);
                }
                DrawUltraLightPanel(pagesWithKeys, canNode);
                newDocument = false;
            }
            canvas.DrawPageNumbers(headerPageX, headerPageY, _headerFont);
            canvas.Save(this.PrintFileName);
        }

        /// <summary>
        /// Flattens the key pages of all product-key can nodes into one list. showAll goes to the
        /// main-module listing, and incAdons goes to GetPagesWithKeys.
        /// </summary>
        private List<KeyValuePair<UltraLightPage, List<Key>>> LoadUltraLightPanels(bool showAll, bool incAdons)
        {
            List<KeyValuePair<UltraLightPage, List<Key>>> ultraLightPanels = new List<KeyValuePair<UltraLightPage, List<Key>>>();
            UltraLightCtl ultraLightCtl = new UltraLightCtl();
            CanNodeCtl canNodeCtl = DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl();
            List<CanNode> drpModules = canNodeCtl.CrtListMainModules(showAll, DataLoaderFactory.Instance.GetActiveModuleNr());
            List<CanNode> canNodes = canNodeCtl.GetCanNodesForProductKeys(drpModules);
            foreach (CanNode canNode in canNodes)
            {
                List<KeyValuePair<UltraLightPage, List<Key>>> pagesWithKeys = ultraLightCtl.GetPagesWithKeys(canNode, incAdons);
                ultraLightPanels.AddRange(pagesWithKeys);
            }
            return ultraLightPanels;
        }

        /// <summary>
        /// Rows are stacked by subtracting the row height from y, so larger y lies higher on the
        /// page. Starting at 1644 (page height minus 40), the title and file name share the first
        /// row. The date and the page-number position sit at 1594, and the approval line at 1544.
        /// "D2" pads the module number, so module 3 prints as "03"; non-main nodes also show their
        /// display bus id.
        /// </summary>
        private void DrawPageHeader(CanNode canNode)
        {
            float rowHeight = 50;
            float moveSideways = 30;
            float curY = this._pageHeight - 40;
            if (canNode.IsMainModule())
            {
                AddTextLine(moveSideways, curY, _pageWidth - 2 * moveSideways, rowHeight, "Belegung der Produkttasten Module:" + canNode.ModuleNr.ToString("D2"), ExportAlignment.LEFT, _headerFont);
            }
            else
            {
                AddTextLine(moveSideways, curY, _pageWidth - 2 * moveSideways, rowHeight, "Belegung der Produkttasten Module:" + canNode.ModuleNr.ToString("D2") + ", Display " + canNode.BusId.ToString(), ExportAlignment.LEFT, _headerFont);
            }
            AddTextLine(moveSideways, curY, _pageWidth - 2 * moveSideways, rowHeight, System.IO.Path.GetFileName(this.PrintFileName), ExportAlignment.RIGHT, _headerFont);
            curY = curY - rowHeight;

            this.headerPageX = moveSideways;
            this.headerPageY = curY;

            AddTextLine(moveSideways, curY, _pageWidth - 2 * moveSideways, rowHeight, "Datum: " + System.DateTime.Now.ToShortDateString(), ExportAlignment.RIGHT, _headerFont);
            curY = curY - rowHeight;
            AddTextLine(moveSideways, curY, _pageWidth - 2 * moveSideways, rowHeight, "Freigabe erteilt.   Datum: _______________  Unterschrift: __________________________", ExportAlignment.LEFT, _headerFont);
        }

        /// <summary>
        /// SSA21 hardware is checked only for main modules whose Module record is found; every
        /// other node is treated as non-SSA21.
        /// </summary>
        private void DrawUltraLightPanel(List<KeyValuePair<UltraLightPage, List<Key>>> ucUltraLightPanel, CanNode canNode)
        {
            bool isSSA21 = false;
            if (canNode.IsMainModule())
            {
                Module module = DataLoaderFactory.Instance.GetDataLoader().GetModuleCtl().GetModule(canNode.ModuleNr);
                if (module != null)
                {
                    isSSA21 = module.HardwareIsSSA21();
                }
            }

            foreach (var element in ucUltraLightPanel)
            {
                UltraLightPage ultraLightPage = element.Key;
                // use the 2T template instead of 3T for non-SSA21 hardware
                if (!isSSA21)
                {
                    // Rewrites the cell template codes in place on the page objects, so
                    // CrtRenderer later picks the 2T renderer for these cells.
                    foreach (var cell in ultraLightPage.Cells)
                    {
                        if (cell.R == "3T")
                        {
                            cell.R = "2T";
                        }
                    }
                }
                KeyDisplayFrame beverageFrame = new KeyDisplayFrame(ultraLightPage.PageWidth, ultraLightPage.PageHeight, _frameSpaceX, _frameSpaceY, canNode.IsMainModule(), isSSA21);
                beverageFrame.Description01 = Ausgabetexte.Modul + " " + canNode.DisplayMember;
                beverageFrame.Description02 = "Test was sonst";
                DrawUlPage(element, beverageFrame, isSSA21, canNode);
                // Advancing the row only after drawing means the next frame is placed one frame
                // height plus spacing lower.
                this.printCountY++;
            }
        }

        /// <summary>
        /// CheckNextPrintPage may change printCountX and printCountY, so positions are recomputed
        /// from the counters afterwards instead of reusing the values passed to it.
        /// </summary>
        private void DrawUlPage(KeyValuePair<UltraLightPage, List<Key>> keyValuePair, KeyDisplayFrame beverageFrame, bool isSSA21, CanNode canNode)
        {
            this.CheckNextPrintPage(CalcXPos(this.printCountX, beverageFrame), CalcYPos(this.printCountY, beverageFrame), beverageFrame, canNode);
            this.DrawFrame(CalcXPos(this.printCountX, beverageFrame), CalcYPos(this.printCountY, beverageFrame), beverageFrame);

            int keyNr = 0;

            // Keys and cells are paired by index. A key whose Id is Int32.MinValue is skipped, but
            // keyNr still advances so later keys stay on their own cells. Cells must have at least
            // as many entries as there are keys.
            foreach (Key key in keyValuePair.Value)
            {
                if (key.Id != Int32.MinValue)
                {
                    UltraLightCell ulCell = keyValuePair.Key.Cells[keyNr];
                    this.DrawKey(CalcXPos(this.printCountX, beverageFrame), CalcYPos(this.printCountY, beverageFrame), beverageFrame, key, ulCell, isSSA21);
                }
                keyNr++;
            }
        }

        /// <summary>
        /// Cell LP, TP, WP and HP are percentages of the frame, inset by 10 on every side. For a
        /// 600×400 frame with TP=50, HP=50 and WP=50, the key is 280×180 at posY 210. Because TP
        /// counts from the frame top, the bottom-based print y becomes y − 210 + 400 − 180 = y +
        /// 10.
        /// </summary>
        private void DrawKey(float x, float y, KeyDisplayFrame keyDisplayFrame, Key key, UltraLightCell ultraLightCell, bool isSSA21)
        {
            float spaceWidthOrg = 10;
            float heightPrint = (float)ultraLightCell.HP / 100 * keyDisplayFrame.Height - 2 * spaceWidthOrg;
            float widthPrint = (float)ultraLightCell.WP / 100 * keyDisplayFrame.Width - 2 * spaceWidthOrg;
            float posX = (float)ultraLightCell.LP / 100 * keyDisplayFrame.Width + spaceWidthOrg;
            float posY = (float)ultraLightCell.TP / 100 * keyDisplayFrame.Height + spaceWidthOrg;

            float posXPrint = x + posX;
            float posyPrint = y - posY + keyDisplayFrame.Height - heightPrint;

            byte[] keyImagePng = GetKeyImagePng(key);
            UltralightRenderer ultralightRenderer = this.CrtRenderer(key, ultraLightCell, widthPrint, heightPrint, isSSA21, keyImagePng);
            // Builds a second frame from the renderer's own size with zero spacing, so the key
            // outline matches what the renderer reports rather than the cell-derived size.
            KeyDisplayFrame keyDisplayFrameOrg = new KeyDisplayFrame(ultralightRenderer.Width, ultralightRenderer.Height, 0, 0, keyDisplayFrame.IsMainModule, isSSA21);

            DrawKeyFrame(posXPrint, posyPrint, ultralightRenderer, key, keyDisplayFrameOrg);
            DrawRenderer(posXPrint, posyPrint, ultralightRenderer);

        }

        /// <summary>
        /// Draws each visible text line and the image relative to the key's origin; a missing or
        /// hidden element is skipped.
        /// </summary>
        private void DrawRenderer(float posX, float posy, UltralightRenderer ultralightRenderer)
        {
            if (ultralightRenderer.TextLineTop != null && ultralightRenderer.TextLineTop.Visible)
            {
                AddRendererTextLine(posX, posy, ultralightRenderer.TextLineTop);
            }
            if (ultralightRenderer.TextLineMid != null && ultralightRenderer.TextLineMid.Visible)
            {
                AddRendererTextLine(posX, posy, ultralightRenderer.TextLineMid);
            }
            if (ultralightRenderer.TextLineButton != null && ultralightRenderer.TextLineButton.Visible)
            {
                AddRendererTextLine(posX, posy, ultralightRenderer.TextLineButton);
            }

            if (ultralightRenderer.ImageSpace != null && ultralightRenderer.ImageSpace.Visible)
            {
                AddRendererImage(posX, posy, ultralightRenderer.Width, ultralightRenderer.ImageSpace);
            }
        }

        private void DrawKeyFrame(float x, float y, UltralightRenderer ultralightRenderer, Key key, KeyDisplayFrame beverageFrame)
        {
            float radius = 20;

            // The colour gradient is used only when no image is shown and the key has a non-zero
            // colour scheme; the outline below is drawn in every case.
            if (ultralightRenderer.ImageSpace == null || !ultralightRenderer.ImageSpace.Visible)
            {
                if (key.ColorScheme != 0)
                {
                    bool isUltraPanel = (key.GetBusId() == 0) && (UltraLightCtl.GetModul(key.ModuleNr).UseUltralight());
                    KeyColor keyColor = keyColorCtl.GetColor(key.ColorScheme, isUltraPanel);
                    XColor color1 = XColor.FromArgb(keyColor.ColorStart.R, keyColor.ColorStart.G, keyColor.ColorStart.B);
                    XColor color2 = XColor.FromArgb(keyColor.ColorEnd.R, keyColor.ColorEnd.G, keyColor.ColorEnd.B);
                    canvas.FillRoundedRectangleWithHorizontalGradient(x, y, beverageFrame.Width, beverageFrame.Height, radius, color1, color2);
                }
            }
            // Raising the bottom edge by SpecialOffset while shortening the height by the same
            // amount keeps the top edge of the outline in place.
            canvas.StrokeRoundedRectangle(x, y + ultralightRenderer.SpecialOffset, beverageFrame.Width, beverageFrame.Height - ultralightRenderer.SpecialOffset, radius, 1);
        }

        private void AddRendererTextLine(float posX, float posY, TextLine textLine)
        {
            float printX = posX + textLine.PosX;
            float printY = posY + textLine.PosY;

            XFont font = ToXFont(textLine.Font);
            // Shortens the text by dropping its first and last characters until it fits or is two
            // characters or fewer. For example, "ABCDEFG" becomes "BCDEF" and then "CDE". This
            // changes the renderer's TextLine.Text itself.
            while (GetTextWidth(textLine.Text, font) > textLine.Width && textLine.Text.Length > 2)
            {
                textLine.Text = CutString(textLine.Text);
            }
            canvas.DrawTextColumn(printX, printY, textLine.Width, textLine.Height, textLine.Text, ExportAlignment.CENTER, font);
        }

        private XFont ToXFont(UlFont ulFont)
        {
            // Only UlFontWeight.Bold gives a bold font; every other weight maps to regular.
            return ExportCanvas.Sans(ulFont.Size, ulFont.Weight == UlFontWeight.Bold);
        }

        private void AddRendererImage(float posX, float posY, float width, ImageSpace imageSpace)
        {
            if (imageSpace.PngBytes == null)
            {
                return;
            }
            // The image is centred horizontally on the renderer's full width and vertically on its
            // own PosY plus half its height; ImageSpace.PosX is not used here.
            float centerX = posX + width / 2;
            float centerY = posY + imageSpace.PosY + imageSpace.Height / 2;
            canvas.DrawImageCentered(imageSpace.PngBytes, centerX, centerY, imageSpace.Width, imageSpace.Height);
        }

        private void AddTextLine(float posX, float posY, float width, float height, string textline, ExportAlignment alignment = ExportAlignment.CENTER, XFont font = null)
        {
            // Falls back to the 12-point default font when no font is given.
            canvas.DrawTextColumn(posX, posY, width, height, textline, alignment, font ?? _defaultFont);
        }

        private string CutString(string text)
        {
            // Removes one character from each end; strings of two characters or fewer become ".",
            // a case AddRendererTextLine's loop guard never reaches.
            if (text.Length > 2)
            {
                return text.Substring(1, text.Length - 2);
            }
            else
            {
                return ".";
            }
        }

        private float GetTextWidth(string text, XFont font)
        {
            return (float)canvas.MeasureText(text, font);
        }

        /// <summary>
        /// Only modules that support QT5 choose a renderer by the cell's template code; all other
        /// modules always get the T3 renderer. An unknown code is logged as a serious error and
        /// also falls back to T3.
        /// </summary>
        private UltralightRenderer CrtRenderer(Key key, UltraLightCell ultraLightCell, float width, float height, bool isSSA21, byte[] keyImagePng)
        {
            if (UltraLightCtl.GetModul(key.ModuleNr).SupportsQT5())
            {
                if ("I2".Equals(ultraLightCell.R))
                {
                    return new UltralightRendererI2(key, ultraLightCell, width, height, isSSA21, keyImagePng);
                }
                else if ("I3".Equals(ultraLightCell.R))
                {
                    return new UltralightRendererI3(key, ultraLightCell, width, height, isSSA21, keyImagePng);
                }
                else if ("IH".Equals(ultraLightCell.R))
                {
                    return new UltralightRendererIH(key, ultraLightCell, width, height, isSSA21, keyImagePng);
                }
                else if ("2T".Equals(ultraLightCell.R))
                {
                    return new UltralightRendererT2(key, ultraLightCell, width, height, isSSA21, keyImagePng);
                }
                else if ("3T".Equals(ultraLightCell.R))
                {
                    return new UltralightRendererT3(key, ultraLightCell, width, height, isSSA21, keyImagePng);
                }
                else
                {
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Missing UltralightRenderer " + ultraLightCell.R);
                    return new UltralightRendererT3(key, ultraLightCell, width, height, isSSA21, keyImagePng);
                }
            }
            else
            {
                return new UltralightRendererT3(key, ultraLightCell, width, height, isSSA21, keyImagePng);
            }
        }

        /// <summary>
        /// Returns the bottom y of the frame in the given row. For a 400-high frame, rows 0, 1 and
        /// 2 land at 1114, 694 and 274. Row 3 would land at −146, which CheckNextPrintPage treats
        /// as past the page bottom.
        /// </summary>
        private float CalcYPos(int printCountKeyDisplays, KeyDisplayFrame displayFrame)
        {
            return _pageHeight - ((printCountKeyDisplays + 1) * (displayFrame.Height + displayFrame.FrameSpaceY)) - this._headerSpace;
        }

        /// <summary>
        /// Returns the left x of the given column. For a 600-wide frame, columns 0 to 3 start at 4,
        /// 624, 1244 and 1864; the last would end at 2464, beyond the 2384 page width.
        /// </summary>
        private float CalcXPos(int countX, KeyDisplayFrame displayFrame)
        {
            return (countX * (displayFrame.Width + displayFrame.FrameSpaceX)) + this._frameLineWidth;
        }

        /// <summary>
        /// A frame whose bottom falls below the vertical spacing moves to the top of the next
        /// column. If that column would cross the right page edge, a new page is started, which
        /// resets both counters.
        /// </summary>
        private void CheckNextPrintPage(float x, float y, KeyDisplayFrame beverageFrame, CanNode canNode)
        {
            if (y < beverageFrame.FrameSpaceY)
            {
                printCountY = 0;
                printCountX++;
                x = CalcXPos(this.printCountX, beverageFrame);
            }
            if (x + beverageFrame.Width > _pageWidth)
            {
                CrtNextPage(canNode);
            }
        }

        /// <summary>
        /// Starts a page, repeats the header for the same can node and sends the grid back to the
        /// top-left position.
        /// </summary>
        private void CrtNextPage(CanNode canNode)
        {
            this.canvas.NewPage();
            DrawPageHeader(canNode);

            printCountX = 0;
            printCountY = 0;
        }

        private void DrawFrame(float x, float y, KeyDisplayFrame beverageFrame)
        {
            float radius = 20;
            canvas.StrokeRoundedRectangle(x, y, beverageFrame.Width, beverageFrame.Height, radius, _frameLineWidth);
        }

        /// <summary>
        /// Holds the size and spacing of a panel frame or a single key. CalcXPos, CalcYPos and
        /// CheckNextPrintPage read it for layout.
        /// </summary>
        private class KeyDisplayFrame
        {
            public float Height { private set; get; }
            public float Width { private set; get; }
            public float FrameSpaceX { private set; get; }
            public float FrameSpaceY { private set; get; }
            public bool IsMainModule { get; private set; }
            public bool IsSSA21 { get; private set; }

            public string Description01 { set; get; }
            public string Description02 { set; get; }

            public KeyDisplayFrame(float width, float height, float frameSpaceX, float frameSpaceY, bool isMainModule, bool isSSA21)
            {
                this.Height = height;
                this.Width = width;
                this.FrameSpaceX = frameSpaceX;
                this.FrameSpaceY = frameSpaceY;
                this.IsMainModule = isMainModule;
                this.IsSSA21 = isSSA21;
            }
        }
    }
}
