/*
 * Edits the button layout of one page of the active module's UltraLight layout. LoadData builds
 * the layout and fills the page list, and selecting an entry runs LoadPage. LoadPage scales the
 * page by Zoom, builds a grid twice as fine as the chosen rows and columns, and turns each cell
 * into an EditorTaste in Tasten. Drag, resize and drop calls snap buttons to that grid and write
 * percentages back into the cells. SaveData rebuilds page.Cells, validates and stores the layout.
 * The dataChanged flag is shared by all handlers and forces a question before a page switch, while
 * isLoading and seitenwahlLaeuft silence the change handlers while code sets values itself.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Stammdaten.Tasten;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.UltraLight;
using ObsaTra.Model.Validater;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    /// <summary>
    /// ViewModel des UltraLight-Editors: Seitenauswahl, Raster, Darstellung und
    /// Anordnung der Tasten einer Seite.
    /// </summary>
    public partial class UcUltralightEditorViewModel : MaskeViewModel
    {
        public const int Rand = 5;
        /// <summary>
        /// Added to the scaled screen height in LayoutHoehe.
        /// </summary>
        public const int KopfHoehe = 40;

        #region "Private Felder"

        /// <summary>
        /// ultraLightCtl builds, converts, grids and saves layouts and pages; validator checks the
        /// shown page in LoadPage and DataValid.
        /// </summary>
        private readonly UltraLightCtl ultraLightCtl = new UltraLightCtl();
        private readonly UltralightLayoutValidator validator = new UltralightLayoutValidator();

        /// <summary>
        /// layout is rebuilt by each LoadData; page is the page being edited and stays null until
        /// LoadPage runs, so most edit entry points do nothing before then.
        /// </summary>
        private UltraLightLayout? layout;
        private UltraLightPage? page;
        /// <summary>
        /// Placeholder until LoadPage replaces it with the page's own raster; RasterGeaendert
        /// compares the combo values against it.
        /// </summary>
        private UltralightRaster raster = new UltralightRaster("aktuell", 2, 2);

        /// <summary>
        /// isLoading blocks RasterGeaendert and OnCmbxRenderingChanged while LoadPage fills the
        /// combo boxes; seitenwahlLaeuft blocks OnLstbxPageChanged while code sets LstbxPage;
        /// dataChanged collects edits since the last load or save.
        /// </summary>
        private bool isLoading;
        private bool dataChanged;
        private bool seitenwahlLaeuft;

        /// <summary>
        /// Pixel bounds of each fine grid column and row, in ascending order, filled by CalcRaster
        /// and read by LockStart and LockEnd; empty before the first page load.
        /// </summary>
        private int[] startX = Array.Empty<int>();
        private int[] endX = Array.Empty<int>();
        private int[] startY = Array.Empty<int>();
        private int[] endY = Array.Empty<int>();

        #endregion

        #region "Public Felder"
        /// <summary>
        /// One entry per cell of the shown page. Buttons deleted by dragging stay here, hidden at
        /// -1,-1, until the next load. The test methods address buttons by their index in this
        /// list.
        /// </summary>
        public List<EditorTaste> Tasten { get; } = new();
        #endregion

        /// <summary>
        /// Raised after Tasten or the look of a button changed, so the view can redraw.
        /// </summary>
        public event Action? AnzeigeNeu;

        #region "ObservableProperty"

        /// <summary>
        /// Seiten des Layouts als Auswahleinträge.
        /// </summary>
        [ObservableProperty]
        private List<UltraLightPageSmartProduct> _seiten = new();

        /// <summary>
        /// Ausgewählter Seiteneintrag. Ein neuer Wert lädt die zugehörige
        /// UltraLightPage; bei geänderten Daten wird vorher nachgefragt.
        /// </summary>
        [ObservableProperty]
        private UltraLightPageSmartProduct? _lstbxPage;

        /// <summary>
        /// Zeilenanzahl als Zahlenauswahl (1-9), entspricht der Dropdown-Auswahl.
        /// </summary>
        public List<int> ZeilenItems { get; } = Enumerable.Range(1, 9).ToList();

        /// <summary>
        /// Spaltenanzahl als Zahlenauswahl (1-6), entspricht der Dropdown-Auswahl.
        /// </summary>
        public List<int> SpaltenItems { get; } = Enumerable.Range(1, 6).ToList();

        /// <summary>
        /// A change of either value calls RasterGeaendert; null counts as no choice and is ignored.
        /// </summary>
        [ObservableProperty] private int? _cmbxRasterRows;
        [ObservableProperty] private int? _cmbxRasterColums;

        /// <summary>
        /// Renderings offered for the shown page; CmbxRendering is the chosen one, and choosing one
        /// restyles every button.
        /// </summary>
        [ObservableProperty]
        private List<TastenRendering> _renderingItems = new();

        [ObservableProperty]
        private TastenRendering? _cmbxRendering;

        /// <summary>
        /// Mirror layout.EasyToRead and layout.Theme, where any non-zero value counts as on;
        /// SaveData writes them back as 0 or 1.
        /// </summary>
        [ObservableProperty] private bool _chkEasyToRead;
        [ObservableProperty] private bool _chkDarkMode;

        /// <summary>
        /// Turned off by DataChanged while unsaved changes exist.
        /// </summary>
        [ObservableProperty]
        private bool _btnApplyToModulsEnabled = true;

        [ObservableProperty] private bool _anzeigeSichtbar;
        [ObservableProperty] private string _lblPageDescription;
        /// <summary>
        /// Page size in editor pixels after Zoom; CalcRaster and LockButtonInGrid divide these
        /// values by the grid counts.
        /// </summary>
        [ObservableProperty] private int _screenBreite;
        [ObservableProperty] private int _screenHoehe;

        /// <summary>
        /// Vorlage für den Drag-Start aus der Palette.
        /// </summary>
        public TastenDarstellung NeueTaste { get; } = TastenDarstellung.EditorNeu();
        #endregion

        #region "Anzeige"

        /// <summary>
        /// Raised again by OnChkEasyToReadChanged and OnChkDarkModeChanged, because nothing else
        /// notifies these derived texts.
        /// </summary>
        public string ChkEasyToReadText => ChkEasyToRead ? Ausgabetexte.Yes : Ausgabetexte.No;
        public string ChkDarkModeText => ChkDarkMode ? Ausgabetexte.Yes : Ausgabetexte.No;

        /// <summary>
        /// Example: an 800 x 480 page at Zoom 1 gives an 810 x 530 area, with KopfHoehe and 10
        /// pixels added to the height.
        /// </summary>
        public int LayoutBreite => ScreenBreite + 10;
        public int LayoutHoehe => ScreenHoehe + KopfHoehe + 10;

        public string LblRendering => Ausgabetexte.Rendering;
        public string LblDragDropNewButton => Ausgabetexte.Sa21NewButton;
        public string LblDragDropNewButtonInfo => Ausgabetexte.DropToDisplay;
        public string LblRasterColumns => Ausgabetexte.Count + " " + Ausgabetexte.Colums;
        public string LblRasterRows => Ausgabetexte.Count + " " + Ausgabetexte.Rows;
        public string LblPage => Ausgabetexte.Page;
        public string BtnApplyToModulsText => Ausgabetexte.ApplyToModuls;
        public string LblEasyToRead => Ausgabetexte.EasyToRead;
        public string LblDarkMode => Ausgabetexte.DarkMode;

        #endregion

        /// <summary>
        /// Zoom is fixed per instance. Every pixel value is page size times Zoom, and
        /// UpdateUltraLightCellSize divides by it to get back to page pixels.
        /// </summary>
        public UcUltralightEditorViewModel()
        {
            // Auf SSA21-Hardware wird die Anzeige verkleinert dargestellt.
            Zoom = DataLoaderFactory.Instance.GetActModule().HardwareIsSSA21() ? 0.8 : 1;
        }

        private readonly double Zoom;

        #region "Von MaskeViewModel erzwungen"

        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        public override void SetNewEditMode(bool newEntryMode)
        {
            base.SetNewEditMode(newEntryMode);

            // After the base call, the footer buttons are set to match the mode.
            SetButtonFooter(true, newEntryMode);
        }

        /// <summary>
        /// Leaves new-entry mode and reloads from storage, throwing away every edit made in memory;
        /// SeiteWechselnNachRueckfrageAsync relies on this when the user answers No.
        /// </summary>
        public override void ResetData()
        {
            SetNewEditMode(false);
            dataChanged = false;
            SetEditable(LoadData());
        }

        /// <summary>
        /// Always returns null. The page list is refilled only outside new-entry mode, and only
        /// when the connector's DBKey finds a page in the fresh layout; otherwise Seiten keeps its
        /// old entries.
        /// </summary>
        protected override SmartProduct? LoadData()
        {
            layout = ultraLightCtl.CreateLayout(DataLoaderFactory.Instance.GetActiveModuleNr());

            // page is cleared so that OnLstbxPageChanged sees a different page and runs LoadPage,
            // even when the same entry is selected again after a reload.
            raster = new UltralightRaster("aktuell", 2, 2);
            page = null;

            ChkEasyToRead = layout.EasyToRead != 0;
            ChkDarkMode = layout.Theme != 0;

            if (!this.NeuAnlageModus)
            {
                if (FormConnector?.DBKey != null)
                {
                    var spSelectedKeyPage = layout.GetPage(FormConnector.DBKey);
                    if (spSelectedKeyPage != null)
                    {
                        // With true the first entry of the rebuilt list is selected, not
                        // necessarily the page found by DBKey.
                        this.FillLstbxPage(spSelectedKeyPage.UltraLightPage, true);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Needs a loaded layout. The list is replaced and cleared while seitenwahlLaeuft is set,
        /// so neither step loads a page or asks a question. The final assignment runs with the flag
        /// off and goes through OnLstbxPageChanged like a user choice. If no entry matches, nothing
        /// is selected and the shown page stays.
        /// </summary>
        private void FillLstbxPage(UltraLightPage seite, bool selectFirstPage)
        {
            if (seite == null) return;

            seitenwahlLaeuft = true;
            Seiten = layout!.GetPagesAndThereExpecit(seite)
                .Select(p => ultraLightCtl.GetPageAsSmartProduct(GetActModuleNr(), p))
                .ToList();

            // ItemsSource neu zuweisen -> Auswahl verschwindet, daher zurücksetzen
            LstbxPage = null;
            seitenwahlLaeuft = false;

            var ausgewaehlt = selectFirstPage
                ? Seiten.FirstOrDefault()
                : Seiten.FirstOrDefault(s => s.UltraLightPage.Equals(seite));

            if (ausgewaehlt != null) LstbxPage = ausgewaehlt;
        }

        /// <summary>
        /// Cancel keeps the current page. Yes switches pages only if saving succeeds. No throws
        /// away the changes by loading the stored layout again before the switch, because the
        /// edits are already written into the cells of the page; the target is then taken from the
        /// reloaded list.
        /// </summary>
        private async Task SeiteWechselnNachRueckfrageAsync(UltraLightPageSmartProduct ziel)
        {
            var result = await Dialog.ZeigeAsync(
                Ausgabetexte.SaveDataYesNoCancel,
                Ausgabetexte.DataChanged,
                DialogKnoepfe.JaNeinAbbrechen);

            // Cancel, or Yes with a failed save, leaves everything as it is; OnLstbxPageChanged
            // has already put the old entry back in the list.
            if (result == DialogErgebnis.Abbrechen || (result == DialogErgebnis.Ja && !SaveDataAndNotify()))
            {
                return;
            }

            if (result == DialogErgebnis.Nein)
            {
                ResetData();
                // ResetData built new list objects and already loaded its own selection, so the
                // target is looked up by equality; without a match the current selection is kept.
                ziel = Seiten.FirstOrDefault(s => s.Equals(ziel)) ?? LstbxPage!;
            }

            // Auswahl auf den gewünschten Eintrag setzen und Seite laden
            seitenwahlLaeuft = true;
            LstbxPage = ziel;
            seitenwahlLaeuft = false;
            LoadPage(ziel.UltraLightPage);

            // Checks the change state again, as the other edit entry points do.
            DataChangedPruefen();
        }

        /// <summary>
        /// Testzugriff: wählt die Seite mit dem angegebenen Index aus.
        /// </summary>
        public void TestSeite(int index)
        {
            // Goes through OnLstbxPageChanged like a user choice, including the question when data
            // changed; an index outside Seiten throws.
            LstbxPage = Seiten[index];
        }

        private void LoadPage(UltraLightPage? seite)
        {
            if (seite == null) return;

            // Holds off the rendering and raster handlers while the combo boxes are filled below.
            isLoading = true;

            page = seite;
            // The size is needed first because CalcRaster divides it. Example: PageWidth 800 at
            // Zoom 0.8 gives 640.
            ScreenBreite = Convert.ToInt32(seite.PageWidth * Zoom);
            ScreenHoehe = Convert.ToInt32(seite.PageHeight * Zoom);
            LblPageDescription = seite.Description;

            RenderingItems = TastenRenderingKatalog.FuerSeite(seite);
            var aktuell = TastenRenderingKatalog.FuerSeiteAktuell(seite);
            // Picks the catalog entry whose name matches the page's current rendering, else the
            // first entry, else null.
            CmbxRendering = RenderingItems.FirstOrDefault(r => r.Name == aktuell.Name) ?? RenderingItems.FirstOrDefault();

            raster = ultraLightCtl.CrtRasterFromPage(seite);
            // Grid before buttons: AddButton snaps each button to the arrays that CalcRaster
            // fills.
            SetRaster(raster.ColCount, raster.RowCount);
            CalcRaster();
            ShowKeys(seite);

            // Set after the buttons exist; with isLoading still set, RasterGeaendert ignores these
            // values.
            CmbxRasterColums = raster.ColCount;
            CmbxRasterRows = raster.RowCount;

            // Delete is offered only for deletable pages outside new-entry mode. New is offered
            // only when Delete is hidden and the page is of type KEY or POOL, the two types
            // AddNewEntryAsync can extend.
            LoeschenSichtbar = seite.DeleteAble && !NeuAnlageModus;
            NeuSichtbar = !LoeschenSichtbar
                       && (seite.UltraLightPageType == UltraLightPageEnum.KEY
                        || seite.UltraLightPageType == UltraLightPageEnum.POOL);

            // The result only fills the header here; it does not stop the page from loading.
            var tempMessages = new TaltanorMessageContainer("");
            validator.Validate(GetActModuleNr(), page, tempMessages);
            var zustand = ultraLightCtl.GetPageAsSmartProduct(GetActModuleNr(), page);
            SetHeaderInfo(tempMessages, zustand);

            AnzeigeSichtbar = true;

            isLoading = false;
        }

        /// <summary>
        /// Doubles the counts so that buttons can snap to half a raster cell, for example 3 columns
        /// give 6 grid columns.
        /// </summary>
        private void SetRaster(int colCount, int rowCount)
        {
            rasterColCount = colCount * 2;
            rasterRowCount = rowCount * 2;
        }

        private int rasterColCount;
        private int rasterRowCount;

        /// <summary>
        /// Berechnet die Rasterlinien aus der aktuellen Anzeigegröße.
        /// </summary>
        private void CalcRaster()
        {
            // Splits the screen into equal integer steps and centres the remainder. Example: width
            // 640 and 6 grid columns give 106 per step, ends 106 to 636, a remainder of 4 and a
            // shift of 2, so the columns run from 2 to 638. An odd remainder leaves one pixel
            // unused at the far side.
            startX = new int[rasterColCount];
            endX = new int[rasterColCount];
            startY = new int[rasterRowCount];
            endY = new int[rasterRowCount];

            int breiteAnzeige = ScreenBreite;
            int hoeheAnzeige = ScreenHoehe;

            int zuVerteilendeBreiteX = breiteAnzeige / rasterColCount;
            int zuVerteilendeBreiteY = hoeheAnzeige / rasterRowCount;

            startX[0] = 0;
            endX[0] = zuVerteilendeBreiteX;
            // After the loop this is the screen size minus count times step, the part that integer
            // division leaves over.
            int restX = (breiteAnzeige - zuVerteilendeBreiteX);

            for (int i = 1; i < rasterColCount; i++)
            {
                startX[i] = endX[i - 1];
                endX[i] = startX[i] + zuVerteilendeBreiteX;
                restX -= zuVerteilendeBreiteX;
            }

            startY[0] = 0;
            endY[0] = zuVerteilendeBreiteY;
            int restY = (hoeheAnzeige - zuVerteilendeBreiteY);

            for (int j = 1; j < rasterRowCount; j++)
            {
                startY[j] = endY[j - 1];
                endY[j] = startY[j] + zuVerteilendeBreiteY;
                restY -= zuVerteilendeBreiteY;
            }

            // Zentrieren
            for (int i = 0; i < rasterColCount; i++)
            {
                startX[i] += restX / 2;
                endX[i] += restX / 2;
            }
            for (int j = 0; j < rasterRowCount; j++)
            {
                startY[j] += restY / 2;
                endY[j] += restY / 2;
            }

            // Rectangles as (x, y, width, height), row by row, left to right.
            RasterFelder.Clear();
            for (int j = 0; j < rasterRowCount; j++)
            {
                for (int i = 0; i < rasterColCount; i++)
                {
                    RasterFelder.Add((startX[i], startY[j], endX[i] - startX[i], endY[j] - startY[j]));
                }
            }
        }

        /// <summary>
        /// Cell positions are percentages of the page. Example: LP 25 on an 800 wide page at Zoom
        /// 0.8 gives left 160. AnzeigeNeu is raised once at the end, also when the list is left
        /// empty.
        /// </summary>
        private void ShowKeys(UltraLightPage? seite)
        {
            Tasten.Clear();

            if (seite != null)
            {
                foreach (var item in seite.Cells)
                {
                    int top = Convert.ToInt32(item.TP * (seite.PageHeight * Zoom) / 100.0d);
                    int left = Convert.ToInt32(item.LP * (seite.PageWidth * Zoom) / 100.0d);
                    int height = Convert.ToInt32(item.HP * (seite.PageHeight * Zoom) / 100.0d);
                    int width = Convert.ToInt32(item.WP * (seite.PageWidth * Zoom) / 100.0d);

                    AddButton(left, top, width, height, seite, item);
                }
            }

            AnzeigeNeu?.Invoke();
        }

        /// <summary>
        /// Snaps without marking a change, so loading a page does not count as an edit; the cell's
        /// percentages are still rewritten from the snapped values. The key gets a temporary
        /// sequence number equal to its place in Tasten, which UpdateData later replaces.
        /// </summary>
        internal EditorTaste AddButton(int left, int top, int width, int height, UltraLightPage seite, UltraLightCell zelle)
        {
            var button = new EditorTaste
            {
                X = left, Y = top, W = width, H = height, Zelle = zelle
            };
            LockButtonInGrid(button, false);

            var key = new Key(GetActModuleNr(), int.MinValue)
            {
                SequenceNumber = Tasten.Count + 1   // Eindeutige temporäre Nummer bis Speichern
            };

            button.Key = key;
            button.Darstellung = TastenDarstellung.Editor(key, zelle, seite);

            Tasten.Add(button);

            return button;
        }

        /// <summary>
        /// Snaps position and size to the nearest grid lines and then writes the result back into
        /// the cell as percentages. A button marked DeleteMe is parked off screen at -1,-1 and
        /// hidden. UpdateUltraLightCellSize skips negative positions, so that cell is dropped on
        /// the next UpdateData, and the deletion counts as a change.
        /// </summary>
        internal void LockButtonInGrid(EditorTaste t, bool aktualisieren = true)
        {
            if (t.DeleteMe)
            {
                t.X = -1;
                t.Y = -1;
                t.W = 10;
                t.H = 10;
                t.Sichtbar = false;
                if (aktualisieren) dataChanged = true;
                return;
            }

            // An welchen Rasterpunkten hängt sich der Button auf?
            int ziel_x = LockStart(t.X, startX, rasterColCount);
            int ziel_y = LockStart(t.Y, startY, rasterRowCount);
            int ziel_e_x = LockEnd(t.X + t.W, endX, rasterColCount);
            int ziel_e_y = LockEnd(t.Y + t.H, endY, rasterRowCount);
            t.X = ziel_x;
            t.Y = ziel_y;
            t.W = ziel_e_x - ziel_x;
            t.H = ziel_e_y - ziel_y;

            // The minimum is two fine grid steps, one cell of the chosen raster; example 640 / 6 =
            // 106, so at least 212 wide.
            int rasterBreite = ScreenBreite / rasterColCount;
            int rasterHoehe = ScreenHoehe / rasterRowCount;
            int min_button_w = rasterBreite * 2;
            int min_button_h = rasterHoehe * 2;

            if (t.W <= min_button_w) t.W = min_button_w;
            if (t.H <= min_button_h) t.H = min_button_h;

            // Runs in both modes, so the cell always follows the snapped button.
            UpdateUltraLightCellSize(t);

            // Only with aktualisieren set does the button take the current rendering and count as
            // a change.
            if (aktualisieren) UpdateButtonData(t);
        }

        /// <summary>
        /// Takes the last grid start at or below val and the start after it, then the nearer of the
        /// two. A value before the first start, or a negative one, gives the first start; a value
        /// past the last start gives the last one. Needs ascending arrays.
        /// </summary>
        private static int LockStart(int val, int[] starts, int count)
        {
            if (val < 0) return starts[0];
            var r1 = starts[0];
            var r2 = starts[0];
            for (int i = 0; i < count; i++)
            {
                if (starts[i] <= val)
                {
                    r1 = starts[i];
                    if (i + 1 < count) r2 = starts[i + 1];
                }
            }
            return DetermineValue(val, r1, r2);
        }

        /// <summary>
        /// Same search over grid ends, so a right or bottom edge never lands before the first end.
        /// </summary>
        private static int LockEnd(int val, int[] ens, int count)
        {
            if (val < 0) return ens[0];
            var r1 = ens[0];
            var r2 = ens[0];
            for (int i = 0; i < count; i++)
            {
                if (ens[i] <= val)
                {
                    r1 = ens[i];
                    if (i + 1 < count) r2 = ens[i + 1];
                }
            }
            return DetermineValue(val, r1, r2);
        }

        /// <summary>
        /// Liefert den näher liegenden der beiden Rasterwerte, bei Gleichstand den zweiten.
        /// </summary>
        private static int DetermineValue(int val, int r1, int r2)
        {
            // Example: val 161 between 108 and 214 lies 53 from each, so 214 is returned.
            if ((val - r1) >= (r2 - val)) return r2;
            return r1;
        }

        /// <summary>
        /// Returns null for buttons parked at negative positions, without a cell, or while no page
        /// is loaded. Pixels are divided by Zoom first, so X 160 at Zoom 0.8 is passed on as 200.
        /// </summary>
        private UltraLightCell? UpdateUltraLightCellSize(EditorTaste t)
        {
            if (t.X < 0 || t.Y < 0 || t.Zelle == null || page == null)
            {
                return null;
            }

            t.Zelle.LP = page.GetHorizontalPercent(Convert.ToInt32(t.X / Zoom));
            t.Zelle.TP = page.GetVerticalPercent(Convert.ToInt32(t.Y / Zoom));
            t.Zelle.WP = page.GetHorizontalPercent(Convert.ToInt32(t.W / Zoom));
            t.Zelle.HP = page.GetVerticalPercent(Convert.ToInt32(t.H / Zoom));

            return t.Zelle;
        }

        /// <summary>
        /// Gives the button the rendering currently chosen in the combo box, or "Standard" when
        /// none is chosen, so a released button takes that choice. A button without a key is
        /// skipped, and every other call marks a change.
        /// </summary>
        internal void UpdateButtonData(EditorTaste t)
        {
            if (t.Key == null)
            {
                return;
            }

            // Aktuelle Rendering-Einstellung aus CmbxRendering holen
            string selectedRenderName = CmbxRendering?.RenderStyleName ?? "Standard";

            t.Zelle!.R = selectedRenderName;
            t.Darstellung = TastenDarstellung.Editor(t.Key, t.Zelle, page!);

            dataChanged = true;
        }

        /// <summary>
        /// Ignored while loading, without a page, or while either combo box has no value. Only a
        /// real change of the counts acts: all cells of the page are dropped and replaced by a
        /// fresh grid from SetPageCells, so every button placed before is lost.
        /// </summary>
        private void RasterGeaendert()
        {
            if (!CmbxRasterRows.HasValue || !CmbxRasterColums.HasValue || isLoading || page == null)
            {
                return;
            }

            int cols = CmbxRasterColums.Value;
            int rows = CmbxRasterRows.Value;

            if (raster.ColCount != cols || raster.RowCount != rows)
            {
                // Vorhandene Zellen löschen
                page.Cells.Clear();

                // Zellen neu erstellen
                ultraLightCtl.SetPageCells(page, cols, rows);

                // Darstellung aus der aktuellen Auswahl übernehmen
                var style = CmbxRendering?.RenderStyleName ?? "Standard";
                page.SetPageRenderer(style);

                dataChanged = true;
                raster.ColCount = cols;
                raster.RowCount = rows;

                // Die Seite neu anzeigen
                SetRaster(cols, rows);
                CalcRaster();
                ShowKeys(page);
            }
        }

        /// <summary>
        /// Sorts by Y, then X, so sequence numbers follow reading order. Example: buttons at
        /// (0,100), (200,0) and (0,0) get 3, 2 and 1. page.Cells is then rebuilt from Tasten;
        /// parked deleted buttons give no cell and so drop out of the page.
        /// </summary>
        protected override void UpdateData()
        {
            if (page == null)
            {
                return;
            }

            var sortedTasten = Tasten
                .OrderBy(t => t.Y)
                .ThenBy(t => t.X)
                .ToList();

            int seqNo = 1;
            foreach (var t in sortedTasten)
            {
                t.Key!.SequenceNumber = seqNo++;
            }

            Tasten.Clear();
            Tasten.AddRange(sortedTasten);

            page.Cells.Clear();
            foreach (EditorTaste t in Tasten)
            {
                var zelle = UpdateUltraLightCellSize(t);
                if (zelle != null)
                {
                    page.Cells.Add(zelle);
                }
            }
        }

        public override bool DataChanged()
        {
            if (layout != null)
            {
                // A checkbox that differs from the stored layout marks a change; once set, the
                // flag stays until a save or reload, even if the box is switched back.
                if (Convert.ToInt32(ChkEasyToRead) != layout.EasyToRead || Convert.ToInt32(ChkDarkMode) != layout.Theme)
                {
                    dataChanged = true;
                }
            }
            BtnApplyToModulsEnabled = !dataChanged;

            return dataChanged;
        }

        /// <summary>
        /// Validates the shown page, which may be null, and shows the messages in the header; any
        /// error message makes the data invalid.
        /// </summary>
        protected override bool DataValid()
        {
            var tempMessages = new TaltanorMessageContainer("");
            validator.Validate(GetActModuleNr(), page, tempMessages);
            var zustand = page == null ? null : ultraLightCtl.GetPageAsSmartProduct(GetActModuleNr(), page);

            SetHeaderInfo(tempMessages, zustand);

            return !tempMessages.HasError();
        }

        /// <summary>
        /// UpdateData runs before validation so the validator checks the rebuilt cells. Without a
        /// layout nothing is stored, but true is still returned.
        /// </summary>
        public override bool SaveData()
        {
            //Daten aktualisieren
            UpdateData();

            if (!DataValid())
            {
                return false;
            }

            if (layout != null)
            {
                layout.EasyToRead = Convert.ToInt32(ChkEasyToRead);
                layout.Theme = Convert.ToInt32(ChkDarkMode);
                ultraLightCtl.SaveLayout(layout, DataLoaderFactory.Instance.GetActiveModuleNr(), false);
                dataChanged = false;
            }

            return true;
        }

        /// <summary>
        /// Adds an explicit page with two cells of the current small type and saves it at once.
        /// The layout is saved while page is still the shown page, because saving rebuilds the
        /// cells of page from the shown buttons. page is cleared before FillLstbxPage, so the
        /// selection handler sees a different page and loads the new one.
        /// </summary>
        protected override Task AddNewEntryAsync()
        {
            if (page == null) return Task.CompletedTask;

            // For any other page type no page is added, yet the layout is still saved and the list
            // rebuilt around the current page.
            UltraLightPage? neuSeite = page;
            if (page.UltraLightPageType == UltraLightPageEnum.KEY)
            {
                neuSeite = ultraLightCtl.AddKeyPagesExplicit(layout!, 2);
                dataChanged = true;
            }
            else if (page.UltraLightPageType == UltraLightPageEnum.POOL)
            {
                neuSeite = ultraLightCtl.AddPoolPagesExplicit(layout!, 2);
                dataChanged = true;
            }

            this.SaveDataAndNotify();

            page = null;

            this.FillLstbxPage(neuSeite!, false);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Löscht die aktuell angezeigte Seite nach Rückfrage und speichert das Layout.
        /// </summary>
        protected override async Task DeleteDataAsync()
        {
            // Deletion is refused for pages that cannot be deleted and when the form is opened
            // through KEY_BEHAVIOR. Only Yes deletes.
            if (!LoeschenSichtbar || page is null || FormConnector is null ||
                FormConnector.FormConnectorEnum == FormConnectorEnum.KEY_BEHAVIOR)
            {
                return;
            }

            var spTexte = new ReportQueue();
            spTexte.Add(Ausgabetexte.AskDelete);
            spTexte.Add("");

            var ergebnis = await Dialog.ZeigeAsync(spTexte.GetReportString(35),
                                                      Ausgabetexte.UltraLightEditor,
                                                      DialogKnoepfe.JaNeinAbbrechen);

            if (ergebnis != DialogErgebnis.Ja) return; 

            // The page is taken out of both explicit page lists before the layout is saved.
            layout!.ExplicitKeysPages.Remove(page);
            layout!.ExplicitPoolPages.Remove(page);

            ultraLightCtl.SaveLayout(layout, DataLoaderFactory.Instance.GetActiveModuleNr(), false);
            // Cleared before the reload so that the selection made in LoadData is not held up by
            // the question about unsaved data.
            dataChanged = false;
            SetEditable(LoadData());
            DatenGespeichertMelden();
        }

        /// <summary>
        /// Called after a button was moved or resized: snaps and restyles it, marks it active,
        /// redraws and checks the change state.
        /// </summary>
        public void TasteLosgelassen(EditorTaste t)
        {
            if (t == null || page == null)
            {
                return;
            }

            LockButtonInGrid(t, true);
            TasteAktiv(t);
            AnzeigeNeu?.Invoke();
            DataChangedPruefen();
        }

        /// <summary>
        /// Exactly one button, or none, ends up active. When the combo box changes to the button's
        /// rendering, OnCmbxRenderingChanged then applies that rendering to every button. With a
        /// button given, no redraw is raised here; callers do that.
        /// </summary>
        public void TasteAktiv(EditorTaste? t)
        {
            foreach (EditorTaste taste in Tasten)
            {
                taste.Aktiv = false;
            }

            if (t == null)
            {
                AnzeigeNeu?.Invoke();
                return;
            }

            t.Aktiv = true;
            var rendering = TastenRenderingKatalog.Hole(t.Zelle?.R);
            var eintrag = RenderingItems.FirstOrDefault(x => x.Name == rendering.Name);
            if (eintrag != null)
            {
                CmbxRendering = eintrag;
            }
        }

        /// <summary>
        /// Drops at negative positions are ignored. The new cell starts as "Standard" no matter
        /// what the combo box shows, and is snapped when added.
        /// </summary>
        public void NeueTasteAblegen(int left, int top, int width, int height)
        {
            if (page == null || left < 0 || top < 0)
            {
                return;
            }

            AddButton(left, top, width, height, page, new UltraLightCell { R = "Standard" });
            dataChanged = true;
            AnzeigeNeu?.Invoke();
            DataChangedPruefen();
        }

        /// <summary>
        /// Testzugriff: verschiebt die Taste mit dem Index; ganz aus der Anzeige gezogen wird sie gelöscht.
        /// </summary>
        public void TestZiehen(int i, int dx, int dy)
        {
            var taste = Tasten[i];
            taste.X += dx;
            taste.Y += dy;
            // Marks deletion only when the button is pulled completely past the left or top edge.
            // Example: X 10, W 100, dx -120 gives X -110 and a right edge of -10, so it is
            // deleted.
            taste.DeleteMe = taste.X + taste.W < 0 || taste.Y + taste.H < 0;
            TasteLosgelassen(taste);
        }

        /// <summary>
        /// Testzugriff: setzt die Größe der Taste mit dem Index.
        /// </summary>
        public void TestGroesse(int i, int w, int h)
        {
            // Sizes below one raster cell are raised to that minimum when the button is snapped.
            Tasten[i].W = w;
            Tasten[i].H = h;
            TasteLosgelassen(Tasten[i]);
        }

        /// <summary>
        /// Öffnet den Dialog zum Übernehmen der Einstellungen auf andere Module.
        /// </summary>
        public Task BtnApplyToModulsAsync()
        {
            // Passes the connector's kind, or null when the form has no connector.
            return FrmDuplicate.ZeigeAsync(FormConnector?.FormConnectorEnum);
        }

        /// <summary>
        /// Interna aus dem ViewModel als einzeilige Zustandsmeldung für Testzwecke.
        /// </summary>
        public string TestZustand()
        {
            // Hidden buttons appear as "weg"; aktiv is -1 when no button is active.
            return $"Seiten [{string.Join(", ", Seiten.Select(s => s.DisplayMember3))}] gewählt '{LstbxPage?.DisplayMember3}'" +
                   $" Kopf '{LblPageDescription}'" +
                   $" Zeilen {CmbxRasterRows} Spalten {CmbxRasterColums} Darstellung '{CmbxRendering?.Description}'" +
                   $" [{string.Join(", ", RenderingItems.Select(r => r.Description))}]" +
                   $" Schrift größer {ChkEasyToRead} Dunkel {ChkDarkMode}" +
                   $" Anzeige {ScreenBreite}x{ScreenHoehe} Raster {rasterColCount}x{rasterRowCount}" +
                   $" Tasten [{string.Join(" ", Tasten.Select(t => t.Sichtbar ? $"{t.X},{t.Y},{t.W}x{t.H}:{t.Zelle!.R}" : "weg"))}]" +
                   $" Neu {NeuSichtbar} Löschen {LoeschenSichtbar} aktiv {Tasten.FindIndex(t => t.Aktiv)}" +
                   $" editierbar {Editierbar}";
        }

        #endregion

        #region "PropertyChanged-Handler"

        /// <summary>
        /// With unsaved data the list is set back to the old entry at once, and the question runs
        /// without being awaited; picking the page already shown does not reload it.
        /// </summary>
        partial void OnLstbxPageChanged(UltraLightPageSmartProduct? oldValue, UltraLightPageSmartProduct? newValue)
        {
            if (seitenwahlLaeuft || newValue == null)
            {
                return;
            }

            if (dataChanged)
            {
                seitenwahlLaeuft = true;
                LstbxPage = oldValue;
                seitenwahlLaeuft = false;
                _ = SeiteWechselnNachRueckfrageAsync(newValue);
                return;
            }

            if (!newValue.UltraLightPage.Equals(page))
            {
                LoadPage(newValue.UltraLightPage);
            }
        }

        /// <summary>
        /// Both combo boxes go through RasterGeaendert, so each single change acts at once.
        /// </summary>
        partial void OnCmbxRasterRowsChanged(int? value)
        {
            RasterGeaendert();
        }

        partial void OnCmbxRasterColumsChanged(int? value)
        {
            RasterGeaendert();
        }

        /// <summary>
        /// Ignored while LoadPage sets the combo box. Otherwise the new rendering goes into every
        /// button's cell, which marks a change whenever the page has buttons.
        /// </summary>
        partial void OnCmbxRenderingChanged(TastenRendering? value)
        {
            if (value == null || isLoading)
            {
                return;
            }

            foreach (EditorTaste taste in Tasten)
            {
                UpdateButtonData(taste);
            }

            AnzeigeNeu?.Invoke();
        }

        partial void OnChkEasyToReadChanged(bool value)
        {
            OnPropertyChanged(nameof(ChkEasyToReadText));
        }

        partial void OnChkDarkModeChanged(bool value)
        {
            OnPropertyChanged(nameof(ChkDarkModeText));
        }

        partial void OnScreenBreiteChanged(int value)
        {
            OnPropertyChanged(nameof(LayoutBreite));
        }

        partial void OnScreenHoeheChanged(int value)
        {
            OnPropertyChanged(nameof(LayoutHoehe));
        }

        #endregion

        /// <summary>
        /// Filled anew by each CalcRaster call, one rectangle per fine grid cell.
        /// </summary>
        public List<ValueTuple<int, int, int, int>> RasterFelder { get; } = new List<ValueTuple<int, int, int, int>>();
    }
}
