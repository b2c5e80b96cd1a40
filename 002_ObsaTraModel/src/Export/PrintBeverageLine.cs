/*
 * Lays out a landscape A3 PDF that gives each module, in number order, a rounded column followed
 * by one column per CAN display of that module. Each column lists beverage lines by valve group,
 * then ungrouped lines, scale pools, scale doors with their scales, and devices. Drawing moves
 * downward through the shared cursor actPosX/actPosY and the column counters
 * printCountModule/printCountDisplay, which CalcXPos turns into x positions. Before each row
 * CheckNextPrintPage may move the cursor to a new column or page, after which the caller redraws
 * the frame. Print must run first, since it creates the canvas that every helper draws on.
 */
using PdfSharp.Drawing;
using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObsaTra.Model.Export
{
    public class PrintBeverageLine
    {
        /// <summary>
        /// A3 size in PostScript points (1/72 inch); the long side is used as page width, so pages
        /// are landscape.
        /// </summary>
        private const float A3ShortSide = 842;
        private const float A3LongSide = 1191;

        /// <summary>
        /// Size and heading data of one column type. Only the two instances below exist. Their
        /// descriptions and lock are overwritten for each module or display, so a frame redrawn for
        /// a continuation column repeats the headings of the item currently being drawn.
        /// </summary>
        private class BeverageFrame
        {
            public float Height { get; private set; }
            public float Width { get; private set; }
            public float Space { get; private set; }
            public float HeaderHeight { get; private set; }
            public string Description01 { get; set; }
            public string Description02 { get; set; }
            /// <summary>
            /// Passed to the scale door and device queries to choose which entries belong to this
            /// column.
            /// </summary>
            public LockDisplayLock LockDisplayLock { get; set; }

            public BeverageFrame(float height, float width, float space, float headerHeight)
            {
                this.Height = height;
                this.Width = width;
                this.Space = space;
                this.HeaderHeight = headerHeight;
            }
        }

        private string PrintFileName { get; set; }
        private readonly float _pageHeight = A3ShortSide;
        private readonly float _pageWidth = A3LongSide;
        /// <summary>
        /// Module column: 200 wide plus a 30 gap. With the frame drawn from y = 20, its top edge is
        /// at 693.6, the headings at 653.6 and 623.6, the separator at 583.6 and the first row at
        /// 553.6.
        /// </summary>
        private readonly BeverageFrame ModuleFrame = new BeverageFrame(673.6f, 200, 30, 70);
        /// <summary>
        /// Display column: 180 wide plus a 30 gap; separator at 561.5 and first row at 531.5.
        /// </summary>
        private readonly BeverageFrame DisplayFrame = new BeverageFrame(631.5f, 180, 30, 50);

        private readonly float _innerSpace = 2;
        /// <summary>
        /// Each row is 30 high and rows are 5 apart, so a row moves the cursor down by 35; a
        /// section heading moves it only 24 (0.8 × 30).
        /// </summary>
        private readonly float _beverageHeight = 30;
        private readonly float _beverageSpace = 5;

        /// <summary>
        /// Columns already placed on the current page. Both feed CalcXPos and the page-width test
        /// and return to zero on a new page; continuation columns opened by CheckNextPrintPage are
        /// counted as module columns.
        /// </summary>
        private int printCountModule = 0;
        private int printCountDisplay = 0;

        /// <summary>
        /// Position handed to DrawPageNumbers at the end; DrawPageHeader sets it to the position of
        /// its second line.
        /// </summary>
        private float headerPageX = 10;
        private float headerPagey = 10;

        /// <summary>
        /// Left edge of the current column and baseline y of the next row; y decreases as rows are
        /// added.
        /// </summary>
        private float actPosX = 0;
        private float actPosY = 0;

        private readonly XFont _fontSmall = ExportCanvas.Sans(10, false);
        private readonly XFont _fontDefault = ExportCanvas.Sans(12, false);
        private readonly XFont _fontHeader = ExportCanvas.Sans(18, false);

        /// <summary>
        /// Assigned only inside Print, so the drawing helpers may run only during a Print call.
        /// </summary>
        private ExportCanvas canvas;
        /// <summary>
        /// May be null or return null; AddImage then leaves out the icon while the row text is
        /// still written.
        /// </summary>
        private readonly Func<string, byte[]> resourceImageProvider;

        public PrintBeverageLine(string outputFile, Func<string, byte[]> resourceImageProvider)
        {
            this.PrintFileName = outputFile;
            this.canvas = null;
            this.resourceImageProvider = resourceImageProvider;
        }

        /// <summary>
        /// The canvas is held both locally and in the field so the helpers can draw on it, and it
        /// is disposed when Print returns. Page numbers are added only after all modules are drawn,
        /// so that every page exists by then; saving comes last.
        /// </summary>
        public void Print()
        {
            using ExportCanvas canvas = this.canvas = new ExportCanvas(this._pageWidth, this._pageHeight);

            this.actPosY = CalcStartY(ModuleFrame);
            this.actPosX = CalcXPos(0, 0);
            this.DrawPageHeader();

            // Each module is drawn before its displays, so a module column is followed directly by
            // its display columns.
            foreach (ObsaTraModule module in DataLoaderFactory.Instance.GetModuls().OrderBy(x => x.Number))
            {
                ModuleFrame.Description01 = Ausgabetexte.Modul + " " + module;
                ModuleFrame.Description02 = module.Description;
                // Onboard lock built from the module number; it selects the module's own scale
                // doors and devices.
                ModuleFrame.LockDisplayLock = new LockDisplayLock(module.Number, LockTypeEnum.LOCK_TYPE_ONBOARD, 0);
                this.DrawModule(module.Number, ModuleFrame);
                this.DrawDisplays(module.Number);
            }

            this.canvas.DrawPageNumbers(this.headerPageX, this.headerPagey, this._fontHeader);
            canvas.Save(this.PrintFileName);
        }

        /// <summary>
        /// Gibt den Seitenkopf aus.
        /// </summary>
        private void DrawPageHeader()
        {
            float lineHeight = 30;
            float x = 30;
            // Header lines run downward from y = 792 in steps of 30: title and file name share the
            // first line, the date is at 762 and the approval line at 732.
            float y = this._pageHeight - 50;

            this.AddTextLine(x, y, this._pageWidth - (2 * x), lineHeight, "Belegung der Module und Displays", ExportAlignment.LEFT, this._fontHeader);
            this.AddTextLine(x, y, this._pageWidth - (2 * x), lineHeight, Path.GetFileName(this.PrintFileName), ExportAlignment.RIGHT, this._fontHeader);
            y -= lineHeight;
            // Page numbers therefore go to x = 30, y = 762, the line that also holds the date.
            this.headerPageX = x;
            this.headerPagey = y;

            this.AddTextLine(x, y, this._pageWidth - (2 * x), lineHeight, "Datum: " + DateTime.Now.ToShortDateString(), ExportAlignment.RIGHT, this._fontHeader);
            y -= lineHeight;

            this.AddTextLine(x, y, this._pageWidth - (2 * x), lineHeight, "Freigabe erteilt.   Datum: _______________  Unterschrift: __________________________", ExportAlignment.LEFT, this._fontHeader);
        }

        /// <summary>
        /// Lines of one valve group of a module, limited to tap layouts of type 0 or one of the
        /// four mix types and sorted by tap layout type. Used by module and display columns alike.
        /// </summary>
        private List<BeverageLine> LoadBeverageLines(short moduleNr, int valveGroup)
        {
            List<BeverageLine> beverageLines = new List<BeverageLine>();

            foreach (TapLayout tapLayout in DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().GetDomainTapLayouts(moduleNr, true))
            {
                // The same type filter appears in LoadBeverageLinesMainModule; both must stay in
                // step or a line can show in one list and not the other.
                if (!(tapLayout.Type == 0 || tapLayout.Type == TapLayoutTypeEnum.MIX_MAIN_INGEDIENT
                    || tapLayout.Type == TapLayoutTypeEnum.MIX_ADDITION_DOSED || tapLayout.Type == TapLayoutTypeEnum.MIX_ADDITION_MANUAL || tapLayout.Type == TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT))
                {
                    continue;
                }
                if (tapLayout.ModuleNr == moduleNr && tapLayout.MixValveGroupId == valveGroup)
                {
                    beverageLines.Add(new BeverageLine(tapLayout));
                }
            }

            return beverageLines.OrderBy(x => x.TapLayoutType).ToList();
        }

        /// <summary>
        /// Module lines with the same type filter, minus those whose valve group id equals the bus
        /// id of a display CAN node in the module's domain; DrawDisplays draws groups keyed by
        /// CanDisplay.BusId instead. Sorting by valve group id makes DrawModule visit groups in
        /// ascending order.
        /// </summary>
        private List<BeverageLine> LoadBeverageLinesMainModule(short moduleNr)
        {
            //hier die ValveGroup IDs beschaffen, die einem Display zugeordnet sind
            List<int> displayBusIdsInDomain = DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().GetDomainCanNodes(moduleNr, true).Where(canNode => canNode.Type == CanNodeTypeEnum.DISPLAY_MODULE).Select(canNode => canNode.BusId).ToList();

            //alle Mixingredients des Moduls
            return DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().GetDomainTapLayouts(moduleNr, true)
                .Where(item => item.ModuleNr == moduleNr)
                .Where(item => item.Type == 0 || item.Type == TapLayoutTypeEnum.MIX_MAIN_INGEDIENT || item.Type == TapLayoutTypeEnum.MIX_ADDITION_DOSED || item.Type == TapLayoutTypeEnum.MIX_ADDITION_MANUAL || item.Type == TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT)
                .Where(item => !displayBusIdsInDomain.Contains(item.MixValveGroupId))
                .Select(item => new BeverageLine(item))
                .OrderBy(bl => bl.MixValveGroupId).ToList();
        }

        private void DrawModule(short moduleNr, BeverageFrame beverageFrame)
        {
            // The value 999999 keeps the low-space branch from firing, so only the page-width test
            // runs. At 230 per module column, four columns already on the page give 1191 − 5×230 =
            // 41 and fit; five give 1191 − 6×230 = −189 and start a new page.
            this.CheckNextPrintPage(999999, beverageFrame);

            // Computed after the check, which may have reset the counters. For example, one module
            // and one display already placed give x = 1×230 + 30 + 1×210 + 30 = 500.
            this.actPosX = CalcXPos(this.printCountModule, this.printCountDisplay);
            this.actPosY = CalcStartY(beverageFrame);
            DrawFrame(this.actPosX, 20, beverageFrame);

            // One call per distinct valve group, skipping lines without a group (int.MinValue).
            // The first line of each group only supplies the id, since DrawModuleValveGroup loads
            // the group again.
            foreach (BeverageLine bl in LoadBeverageLinesMainModule(moduleNr).Where(bl => bl.ModuleNr == moduleNr && bl.MixValveGroupId != int.MinValue).GroupBy(bl => bl.MixValveGroupId).Select(g => g.First()))
            {
                DrawModuleValveGroup(moduleNr, beverageFrame, bl.MixValveGroupId);
            }

            // This order fixes the column from top to bottom.
            DrawModuleValveNullGroup(moduleNr, beverageFrame);
            DrawScalePools(moduleNr, beverageFrame);
            DrawScaleDoors(moduleNr, beverageFrame);
            DrawDevices(beverageFrame);

            this.printCountModule++;
        }

        /// <summary>
        /// One column per CAN display of the module. It lists the lines whose valve group id equals
        /// the display's bus id, then scale doors and devices chosen by the display's lock; no
        /// scale pools or ungrouped lines appear here.
        /// </summary>
        private void DrawDisplays(short moduleNr)
        {
            foreach (CanDisplay canDisplay in DataLoaderFactory.Instance.GetDataLoader().GetCanDisplayCtl().GetCanDisplays(moduleNr))
            {
                this.DisplayFrame.Description01 = Ausgabetexte.Display + " " + canDisplay.BusId.ToString();
                this.DisplayFrame.Description02 = canDisplay.Description;
                this.DisplayFrame.LockDisplayLock = new LockDisplayLock(canDisplay);
                // Set before the check; if the check starts a new page, it replaces them with the
                // first-column position.
                this.actPosX = CalcXPos(this.printCountModule, this.printCountDisplay);
                this.actPosY = CalcStartY(this.DisplayFrame);

                this.CheckNextPrintPage(999999, this.DisplayFrame);

                this.DrawFrame(this.actPosX, 20, this.DisplayFrame);
                DrawModuleValveGroup(moduleNr, this.DisplayFrame, canDisplay.BusId);
                DrawScaleDoors(moduleNr, this.DisplayFrame);
                DrawDevices(this.DisplayFrame);

                this.printCountDisplay++;
            }
        }

        /// <summary>
        /// Berechnet die Start Y Positionie
        /// </summary>
        /// <returns></returns>
        private float CalcStartY(BeverageFrame beverageFrame)
        {
            // Baseline of the first row, one row plus 20 below the separator: 673.6 − 70 − 30 − 20
            // = 553.6 for modules.
            return beverageFrame.Height - beverageFrame.HeaderHeight - this._beverageHeight - 20;
        }

        /// <summary>
        /// Berechnet die X Position für Module oder Display
        /// </summary>
        /// <param name="cModule">Anzahl der Module</param>
        /// <param name="cDisplay">Anzahl der Displays</param>
        /// <returns></returns>
        private float CalcXPos(int cModule, int cDisplay)
        {
            // Adds up all earlier module columns (230 each) and display columns (210 each), plus
            // both 30 gaps; at (0,0) the result is 60.
            return (cModule * (this.ModuleFrame.Width + this.ModuleFrame.Space)) + this.ModuleFrame.Space + (cDisplay * (this.DisplayFrame.Width + this.DisplayFrame.Space)) + this.DisplayFrame.Space;
        }

        /// <summary>
        /// Prüft, ob es sich Anbietet eine neue Seite zu beginen
        /// </summary>
        /// <param name="y"></param>
        /// <returns>true - Beginn einer neuen Seite/False - Keine neue Seite nötig</returns>
        private bool CheckNextPrintPage(float y, BeverageFrame beverageFrame)
        {
            // The first test needs y − 30 ≥ 10, so any y below 40 opens a new column to the right
            // at the frame's first row. The second test then checks that one more column of this
            // frame's width fits on the page. If it does not, a new page is begun with its header
            // and both counters are reset. A true result tells the caller to draw the frame at the
            // new cursor.
            bool isNewPage = false;

            // Prüft, ob es sich anbietet eine neue Seite zu beginnen. 
            if ((y - this._beverageHeight) < 10)
            {
                //Wenn der Platz auf der akutellen Seite nicht mehr reicht, wird der Y-Wert zurück auf den Anfangsstartwert der Zeile setzen
                //Die neue Spalte wird beginnen dann eine Spalte nach rechts
                this.printCountModule++;
                this.actPosX = CalcXPos(this.printCountModule, this.printCountDisplay);
                this.actPosY = CalcStartY(beverageFrame);

                isNewPage = true;
            }

            // Prüft, ob auch für eine neue Spalte noch Platz auf der Seite ist, wenn nicht wird eine neue Seite beginnt.
            // Die Breite einer Spalte ist beverageFrame.Width + beverageFrame.Space
            if (this._pageWidth - ((this.printCountModule + this.printCountDisplay + 1) * (beverageFrame.Width + beverageFrame.Space)) < 0)
            {
                // Neue Seite beginnen.
                this.canvas.NewPage();

                this.DrawPageHeader();

                this.printCountModule = 0;
                this.printCountDisplay = 0;
                this.actPosX = CalcXPos(this.printCountModule, this.printCountDisplay);
                this.actPosY = CalcStartY(beverageFrame);

                isNewPage = true;
            }

            return isNewPage;
        }

        /// <summary>
        /// Erstellt einen Rechteck gerundeten umliegenden Rahmen mit Überschriftzeilen und einer Linie in der Höße der Zweiten Überschriftzeile
        /// </summary>
        /// <param name="x">Posistion bezogen auf X</param>
        /// <param name="y">Posistion bezogen auf Y</param>
        /// <param name="beverageFrame">Breite des Objektes</param>
        private void DrawFrame(float x, float y, BeverageFrame beverageFrame)
        {
            float ellipse = 20;

            // Zeichnet ein Rechteck mit gerundeten Ecken.
            this.canvas.StrokeRoundedRectangle(x, y, beverageFrame.Width, beverageFrame.Height, ellipse, 1.0f);

            // Zeichnet eine Kopfzeilen Zeile.
            this.AddTextLine(x, beverageFrame.Height - y, beverageFrame.Width, 30, beverageFrame.Description01, ExportAlignment.CENTER);

            // Zeichnet eine Untertitelzeile.
            this.AddTextLine(x, beverageFrame.Height - y - 30, beverageFrame.Width, 30, beverageFrame.Description02, ExportAlignment.CENTER);

            // Separator under the headings, inset by 2 at both ends; for a module frame it lies at
            // 673.6 − 20 − 70 = 583.6.
            AddHorrizontalLine(x, beverageFrame.Height - y - beverageFrame.HeaderHeight, beverageFrame.Width);
        }

        private void AddHorrizontalLine(float x, float y, float width)
        {
            this.canvas.DrawLine(x + this._innerSpace, y, x - this._innerSpace + width, y);
        }

        /// <summary>
        /// Erstellen eines XText Objektes
        /// </summary>
        /// <param name="posX">Posistion bezogen auf X</param>
        /// <param name="posY">Posistion bezogen auf Y</param>
        /// <param name="width">Breite des Objektes</param>
        /// <param name="height">Höhe des Objektes</param>
        /// <param name="textline">Textzeile</param>
        /// <param name="alignment">Ausrichtung</param>
        /// <param name="font">Schriftart</param>
        private void AddTextLine(float posX, float posY, float width, float height, string textline, ExportAlignment alignment = ExportAlignment.CENTER, XFont? font = null)
        {
            // Falls back to the 12-point font when no font is given.
            this.canvas.DrawTextColumn(posX, posY, width, height, textline, alignment, font ?? this._fontDefault);
        }

        /// <summary>
        /// When the group has no lines, nothing is drawn, not even its heading.
        /// </summary>
        private void DrawModuleValveGroup(short moduleNr, BeverageFrame beverageFrame, int valveGroup)
        {
            bool iniTxt = true;

            foreach (BeverageLine beverageLine in this.LoadBeverageLines(moduleNr, valveGroup))
            {
                // Checked before every row, so a group can continue in the next column or page,
                // where the frame is drawn again.
                if (this.CheckNextPrintPage(this.actPosY, beverageFrame))
                {

                    DrawFrame(this.actPosX, 20, beverageFrame);
                }

                if (iniTxt)
                {
                    // The heading is written once, in the row of the group's first line, which
                    // then starts 24 lower.
                    this.AddTextLine(this.actPosX, this.actPosY, this.ModuleFrame.Width, this._beverageHeight, " == " + Ausgabetexte.ValveGroup + " " + valveGroup.ToString() + " == ", ExportAlignment.CENTER);
                    this.actPosY -= this._beverageHeight * 0.8f;
                    iniTxt = false;
                }

                DrawBeverageLine(this.actPosX, this.actPosY, this.ModuleFrame.Width, this._beverageHeight, beverageLine);

                // For example, from 553.6 a heading and one line leave the cursor at 553.6 − 24 −
                // 35 = 494.6.
                this.actPosY = this.actPosY - this._beverageHeight - this._beverageSpace;
            }
        }

        /// <summary>
        /// Draws the module's lines that have no valve group (int.MinValue), with a separator above
        /// the first of them.
        /// </summary>
        private void DrawModuleValveNullGroup(short moduleNr, BeverageFrame beverageFrame)
        {
            bool firstRun = true;

            foreach (BeverageLine beverageLine in LoadBeverageLinesMainModule(moduleNr).Where(x => x.MixValveGroupId == int.MinValue))
            {
                if (beverageLine.ModuleNr == moduleNr && beverageLine.MixValveGroupId == int.MinValue)
                {
                    // Checked 20 lower than other rows, so these rows move on once y falls below
                    // 60 rather than 40.
                    if (this.CheckNextPrintPage(this.actPosY - 20, beverageFrame))
                    {
                        DrawFrame(this.actPosX, 20, beverageFrame);
                    }

                    if (firstRun)
                    {
                        firstRun = false;

                        // The separator goes 30 above the current row, after which the cursor is
                        // restored.
                        this.actPosY += this._beverageHeight;
                        this.AddHorrizontalLine(this.actPosX, this.actPosY, this.ModuleFrame.Width);
                        this.actPosY -= this._beverageHeight;
                    }

                    DrawBeverageLine(this.actPosX, this.actPosY, this.ModuleFrame.Width, this._beverageHeight, beverageLine);

                    this.actPosY = this.actPosY - this._beverageHeight - this._beverageSpace;
                }
            }
        }

        /// <summary>
        /// A 25×25 icon chosen by tap layout type sits vertically centred, at y + 2.5 for a 30-high
        /// row. Both text lines start 40 to the right and are 40 narrower; the main text is raised
        /// by 4 and the smaller second line lowered by 10.
        /// </summary>
        private void DrawBeverageLine(float x, float y, float width, float height, BeverageLine beverageLine)
        {
            float logoWidth = 25;
            float logoHeight = 25;
            float logoPosY = y + ((height - logoHeight) / 2);

            this.AddImage(x + this._innerSpace, logoPosY, logoWidth, logoHeight, MuxBeverageLine.GetResourcesImageName(beverageLine.TapLayoutType, false));

            float textPosX = logoWidth + 15;

            this.AddTextLine(x + textPosX, y + 4, width - textPosX, height, beverageLine.GetMiddleInfo(), ExportAlignment.LEFT);
            this.AddTextLine(x + textPosX, y - 10, width - textPosX, height, beverageLine.GetButtonInfo(), ExportAlignment.LEFT, this._fontSmall);
        }

        /// <summary>
        /// One row per container scale pool, with a fixed icon, the pool's top info and a fixed
        /// open-cargo mode text; no heading is written.
        /// </summary>
        private void DrawScalePools(short moduleNr, BeverageFrame beverageFrame)
        {
            foreach (ContainerScalePool containerScalePool in DataLoaderFactory.Instance.GetDataLoader().GetContainerScalePoolCtl(null).GetContainerScalePools(moduleNr))
            {
                if (this.CheckNextPrintPage(this.actPosY, beverageFrame))
                {
                    DrawFrame(this.actPosX, 20, beverageFrame);
                }

                float logoWidth = 25;
                float logoHeight = 25;
                float logoPosY = this.actPosY + ((this._beverageHeight - logoHeight) / 2);

                this.AddImage(this.actPosX + this._innerSpace, logoPosY, logoWidth, logoHeight, "OpenDispensing_On_32px");

                float textPosX = logoWidth + 15;

                this.AddTextLine(this.actPosX + textPosX, this.actPosY + 4, this.ModuleFrame.Width - textPosX, this._beverageHeight, containerScalePool.GetTopInfo(), ExportAlignment.LEFT);
                this.AddTextLine(this.actPosX + textPosX, this.actPosY - 10, this.ModuleFrame.Width - textPosX, this._beverageHeight, Ausgabetexte.ScaleModeEnum_OPEN_CARGO, ExportAlignment.LEFT, this._fontSmall);

                this.actPosY = this.actPosY - this._beverageHeight - this._beverageSpace;
            }
        }

        /// <summary>
        /// Scale doors chosen by the frame's lock, under a heading written once with the first
        /// door; each door row is followed directly by its scales.
        /// </summary>
        private void DrawScaleDoors(short moduleNr, BeverageFrame beverageFrame)
        {
            bool initTxt = true;

            foreach (ScaleDoor scaleDoor in DataLoaderFactory.Instance.GetDataLoader().GetScaleDoorCtl().GetScaleDoors(moduleNr, beverageFrame.LockDisplayLock))
            {
                // Prüft, ob es sich anbietet eine neue Seite zu beginnen. 
                if (this.CheckNextPrintPage(this.actPosY, beverageFrame))
                {
                    DrawFrame(this.actPosX, 20, beverageFrame);
                }

                if (initTxt)
                {
                    this.AddTextLine(this.actPosX, this.actPosY, this.ModuleFrame.Width, this._beverageHeight, " == " + Ausgabetexte.Scales + "  == ", ExportAlignment.CENTER);
                    this.actPosY -= this._beverageHeight * 0.8f;
                    initTxt = false;
                }

                float logoWidth = 25;
                float logoHeight = 25;
                float logoPosY = this.actPosY + ((this._beverageHeight - logoHeight) / 2);

                this.AddImage(this.actPosX + this._innerSpace, logoPosY, logoWidth, logoHeight, "ScaleDoor_On_32px");

                float textPosX = logoWidth + 15;

                this.AddTextLine(this.actPosX + textPosX, this.actPosY + 4, this.ModuleFrame.Width - textPosX, this._beverageHeight, scaleDoor.GetTopInfo(), ExportAlignment.LEFT);
                this.AddTextLine(this.actPosX + textPosX, this.actPosY - 10, this.ModuleFrame.Width - textPosX, this._beverageHeight, Util.EnumTranslate(scaleDoor.Mode), ExportAlignment.LEFT, this._fontSmall);

                this.actPosY = this.actPosY - this._beverageHeight - this._beverageSpace;

                this.DrawScales(moduleNr, beverageFrame, scaleDoor);
            }
        }

        /// <summary>
        /// Scale rows are indented 15 beyond door rows, so the icon is at x + 17 and the text at x
        /// + 55.
        /// </summary>
        private void DrawScales(short moduleNr, BeverageFrame beverageFrame, ScaleDoor scaleDoor)
        {
            foreach (Scale scale in DataLoaderFactory.Instance.GetDataLoader().GetScaleCtl().GetScales(scaleDoor))
            {
                // Prüft, ob es sich anbietet eine neue Seite zu beginnen. 
                if (this.CheckNextPrintPage(this.actPosY, beverageFrame))
                {
                    DrawFrame(this.actPosX, 20, beverageFrame);
                }

                float logoWidth = 25;
                float logoHeight = 25;
                float logoPosX = 15;
                float logoSpace = actPosX + logoPosX;
                float logoPosY = this.actPosY + ((this._beverageHeight - logoHeight) / 2);

                this.AddImage(logoSpace + this._innerSpace, logoPosY, logoWidth, logoHeight, "Scale_On_32px");

                float textPosX = logoWidth + 15;

                this.AddTextLine(logoSpace + textPosX, this.actPosY + 4, this.ModuleFrame.Width - textPosX, this._beverageHeight, scale.Name, ExportAlignment.LEFT);
                this.AddTextLine(logoSpace + textPosX, this.actPosY - 10, this.ModuleFrame.Width - textPosX, this._beverageHeight, Util.EnumTranslate(scale.Mode), ExportAlignment.LEFT, this._fontSmall);

                this.actPosY = this.actPosY - this._beverageHeight - this._beverageSpace;
            }
        }

        /// <summary>
        /// Devices chosen by the frame's lock, under a heading written once with the first device.
        /// </summary>
        private void DrawDevices(BeverageFrame beverageFrame)
        {
            bool initTxt = true;

            foreach (Device device in DataLoaderFactory.Instance.GetDataLoader().GetDeviceCtl().GetDevives(beverageFrame.LockDisplayLock))
            {
                // Prüft, ob es sich anbietet eine neue Seite zu beginnen. 
                if (this.CheckNextPrintPage(this.actPosY, beverageFrame))
                {
                    DrawFrame(this.actPosX, 20, beverageFrame);
                }

                if (initTxt)
                {
                    this.AddTextLine(this.actPosX, this.actPosY, this.ModuleFrame.Width, _beverageHeight, " == " + Ausgabetexte.Device + " == ");
                    this.actPosY -= this._beverageHeight * 0.8f;
                    initTxt = false;
                }

                float logoWidth = 25;
                float logoHeight = 25;
                float logoPosY = this.actPosY + ((this._beverageHeight - logoHeight) / 2);

                // Logo vor der Zeile.
                this.AddImage(this.actPosX + this._innerSpace, logoPosY, logoWidth, logoHeight, "Plug");

                float textPosX = logoWidth + 15;
                this.AddTextLine(this.actPosX + textPosX, this.actPosY + 4, beverageFrame.Width - textPosX, _beverageHeight, device.GetTopInfo(), ExportAlignment.LEFT);
                this.AddTextLine(this.actPosX + textPosX, this.actPosY - 10, this.ModuleFrame.Width - textPosX, _beverageHeight, device.GetButtonInfo(), ExportAlignment.LEFT, this._fontSmall);

                this.actPosY = this.actPosY - this._beverageHeight - this._beverageSpace;
            }
        }

        /// <summary>
        /// Returns without drawing when there is no provider or it returns null; otherwise the
        /// canvas scales the image to fit the 25×25 box.
        /// </summary>
        private void AddImage(float x, float y, float logoWidth, float logoHeight, string resourcesImageName)
        {
            byte[]? imageBytes = this.resourceImageProvider?.Invoke(resourcesImageName);
            if (imageBytes == null)
            {
                return;
            }

            this.canvas.DrawImageScaledToFit(imageBytes, x, y, logoWidth, logoHeight);
        }
    }
}
