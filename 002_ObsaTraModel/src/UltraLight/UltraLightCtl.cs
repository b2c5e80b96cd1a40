/*
 * Builds, repairs, stores and adapts the button-page layouts for a module's key, credit, pool and
 * pourer screens. CreateLayout reads the module's stored JSON and refills the page fields that the
 * JSON does not carry. It then checks the result, replaces it with a generated default when
 * anything is missing, numbers every cell, and switches renderer names between old and new style
 * to suit the module. Generated pages come from CreatePageFallback, which lays out a grid through
 * SetPageCells and CreateCells, while the 2800 display layouts use fixed grids sized from
 * configuration. GetPanelData picks a default key page and the first pages for a CAN node and
 * splits that node's keys across them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.UltraLight
{
    /// <summary>
    /// CRUD and convert for Ultralight
    /// </summary>
    public class UltraLightCtl
    {
        /// <summary>
        /// Description prefix for explicit pool pages; InitPages and SetPoolPageDataExplicit append
        /// the 1-based page number, giving for example "Explicit PoolArticlesPages (2)". The key
        /// prefix below is combined with the number the same way.
        /// </summary>
        private const string strExplicitPoolArticlesPages = "Explicit PoolArticlesPages";
        private const string strExplicitKeyArticlesPages = "Explicit KeyArticlesPages";

        /// <summary>
        /// Fallback if the userdata is corrupted or emty
        /// </summary>
        /// <returns></returns>
        private UltraLightLayout CrtFallback(bool ssa21)
        {
            // Builds a complete layout with empty explicit lists, so the completeness check in
            // CreateLayout always passes for it; only the grid sizes depend on the hardware flag.
            var ultraLightLayout = new UltraLightLayout();
            ultraLightLayout.Id = "Obsatra UILayout";
            ultraLightLayout.Version = 1;
            ultraLightLayout.EasyToRead = 0;
            ultraLightLayout.Theme = 0;
            ultraLightLayout.ExplicitPoolPages = new List<UltraLightPage>();
            ultraLightLayout.ExplicitKeysPages = new List<UltraLightPage>();
            // Sizes are columns by cells per column: with ssa21 the key template gets 2 x 6 = 12
            // cells and credits 1 x 6, otherwise keys get 3 x 2 = 6 and credits 1 x 4.
            // PoolPageAdditional has 0 columns in both branches and so starts with no cells.
            if (ssa21)
            {
                ultraLightLayout.CreditsPageTemplate = this.CreatePageFallback(1, 6, UltraLightPageEnum.KREDIT, ssa21, false);
                ultraLightLayout.PoolPageAdditional = this.CreatePageFallback(0, 0, UltraLightPageEnum.POOL_ADDITIONAL, ssa21, false);
                ultraLightLayout.PoolPageTemplate = this.CreatePageFallback(1, 4, UltraLightPageEnum.POOL, ssa21, false);
                ultraLightLayout.KeysPageTemplate = this.CreatePageFallback(2, 6, UltraLightPageEnum.KEY, ssa21, false);
                ultraLightLayout.PourerPageTemplate = this.CreatePageFallback(1, 4, UltraLightPageEnum.PORTIONIERER, ssa21, false);
            }
            else
            {
                ultraLightLayout.CreditsPageTemplate = this.CreatePageFallback(1, 4, UltraLightPageEnum.KREDIT, ssa21, false);
                ultraLightLayout.PoolPageAdditional = this.CreatePageFallback(0, 0, UltraLightPageEnum.POOL_ADDITIONAL, ssa21, false);
                ultraLightLayout.PoolPageTemplate = this.CreatePageFallback(1, 3, UltraLightPageEnum.POOL, ssa21, false);
                ultraLightLayout.KeysPageTemplate = this.CreatePageFallback(3, 2, UltraLightPageEnum.KEY, ssa21, false);
                ultraLightLayout.PourerPageTemplate = this.CreatePageFallback(1, 2, UltraLightPageEnum.PORTIONIERER, ssa21, false);
            }

            return ultraLightLayout;
        }

        /// <summary>
        /// Set data of a page
        /// </summary>
        /// <param name="ultraLightPage"></param>
        /// <param name="ultraLightPageEnum"></param>
        /// <param name="description"></param>
        /// <param name="ssa21"></param>
        /// <param name="deleteAble"></param>
        private void SetPageData(UltraLightPage ultraLightPage, UltraLightPageEnum ultraLightPageEnum, string description, bool ssa21, bool deleteAble)
        {
            // A null page is skipped, which lets InitPages pass templates straight from
            // deserialized JSON without checking each one.
            if (ultraLightPage == null)
            {
                return;
            }
            // These fields are marked JsonIgnore on UltraLightPage, so they hold defaults after
            // reading JSON and must be set here whenever a layout is loaded or built. Padding is
            // fixed at 5 for every page set this way.
            ultraLightPage.UltraLightPageType = ultraLightPageEnum;
            ultraLightPage.ButtonPadding = 5;
            ultraLightPage.DeleteAble = deleteAble;
            ultraLightPage.Description = description;
            // Width and height come from Mux.MuxUltraLightPage by page type and hardware flag,
            // never from stored data.
            ultraLightPage.PageWidth = Mux.MuxUltraLightPage.GetPageWidth(ultraLightPageEnum, ssa21);
            ultraLightPage.PageHeight = Mux.MuxUltraLightPage.GetPageHeight(ultraLightPageEnum, ssa21);
        }

        /// <summary>
        /// create layout for 2800
        /// </summary>
        /// <returns></returns>
        public UltraLightLayout2800 CreateLayout2800()
        {
            // Each 2800 page is a KEY page whose property name gives columns and cell count: 1 x
            // 3, 2 x 3 = 6, 1 x 4 and 2 x 4 = 8 cells.
            var layout2800 = new UltraLightLayout2800();
            layout2800.Dsp_2800_1_3 = this.CreatePageFallback(1, 3, UltraLightPageEnum.KEY, false, false);
            layout2800.Dsp_2800_2_6 = this.CreatePageFallback(2, 3, UltraLightPageEnum.KEY, false, false);
            layout2800.Dsp_2800_1_4 = this.CreatePageFallback(1, 4, UltraLightPageEnum.KEY, false, false);
            layout2800.Dsp_2800_2_8 = this.CreatePageFallback(2, 4, UltraLightPageEnum.KEY, false, false);
            // SetPageData2800 overwrites the description, size and padding that CreatePageFallback
            // set, so it must run after the pages exist; SetIndex then numbers the 21 cells across
            // the four pages.
            this.SetPageData2800(layout2800);
            this.SetIndex(layout2800);
            return layout2800;
        }

        /// <summary>
        /// mixin
        /// </summary>
        /// <param name="moduleNr"></param>
        /// <returns></returns>
        internal static Data.Module GetModul(short moduleNr)
        {
            // Looks the module up by number and substitutes the active module when the lookup
            // gives null.
            return DataManager.DataLoaderFactory.Instance.GetDataLoader().GetModuleCtl().GetModule(moduleNr) ?? DataManager.DataLoaderFactory.Instance.GetActModule();
        }

        /// <summary>
        /// load from user data
        /// </summary>
        /// <param name="moduleNr"></param>
        /// <returns></returns>
        public UltraLightLayout CreateLayout(short moduleNr)
        {
            // layoutJson stays null if reading the module fails; later it only decides whether the
            // user is told that the stored layout was unreadable.
            UltraLightLayout ultraLightLayout = null;
            string layoutJson = null;
            // GetModul substitutes the active module for an unknown number, so the hardware and
            // renderer checks below then work on that module.
            Data.Module modul = GetModul(moduleNr);
            try
            {
                // Any exception from this lookup or from deserializing is caught below and leads
                // to the fallback path.
                layoutJson = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetModuleCtl().GetModule(moduleNr).MainViewLayout;
                ultraLightLayout = JsonConvert.DeserializeObject<UltraLightLayout>(layoutJson);
                if (ultraLightLayout != null)
                {
                    // InitPages must run before Validate and before any other use, because page
                    // types, sizes and descriptions are not in the JSON.
                    InitPages(ultraLightLayout, modul.HardwareIsSSA21());
                    // A layout whose key template has no cells, or whose first key cell has no
                    // renderer, is discarded and replaced just like an unreadable one.
                    if (!Validate(ultraLightLayout))
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "CreateLayout: Das gespeicherte Tastenlayout von Modul " + moduleNr.ToString() + " ist unvollständig (KeysPageTemplate ohne Zellen oder ohne Rendering).");
                        ultraLightLayout = null;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "CreateLayout: Das gespeicherte Tastenlayout von Modul " + moduleNr.ToString() + " konnte nicht gelesen werden: " + ex.GetType().Name + " - " + ex.Message);
                ultraLightLayout = null;
            }
            // Fehlendes PoolPageAdditional nachträglich anlegen.
            if (ultraLightLayout != null && ultraLightLayout.PoolPageAdditional == null)
            {
                // The added page is built with the module's hardware flag and no cells, matching
                // how SaveLayout stores it.
                ultraLightLayout.PoolPageAdditional = CreatePageFallback(0, 0, UltraLightPageEnum.POOL_ADDITIONAL, modul.HardwareIsSSA21(), false);
            }
            // Any missing template or explicit list discards the whole stored layout; GetAllCells
            // and the steps after this rely on all of them being non-null.
            if (ultraLightLayout == null
                || ultraLightLayout.CreditsPageTemplate == null
                || ultraLightLayout.PoolPageTemplate == null
                || ultraLightLayout.PoolPageAdditional == null
                || ultraLightLayout.ExplicitPoolPages == null
                || ultraLightLayout.KeysPageTemplate == null
                || ultraLightLayout.ExplicitKeysPages == null
                || ultraLightLayout.PourerPageTemplate == null)
            {
                // The user is only notified when something was stored; an absent or empty layout
                // gets the default without a message.
                if (!string.IsNullOrEmpty(layoutJson))
                {
                    LogWriter.Instance.LogUserNotification(MessageType.ERROR_SERIOUS, Ausgabetexte.UltralightLayoutNotReadable.Replace("{0}", moduleNr.ToString()));
                }
                ultraLightLayout = CrtFallback(modul.HardwareIsSSA21());
                // SaveLayout writes only for the active module when no override is passed, so for
                // any other module the fallback is regenerated on each call instead of stored.
                SaveLayout(ultraLightLayout, moduleNr);
            }
            // Renumbers all cells from 1 in GetPages order, replacing the 100-based indices that
            // CreateCells assigned.
            SetIndex(ultraLightLayout);
            // The two checks exclude each other through SupportsQT5, so at most one conversion
            // runs; the converted names stay in memory and are not saved here.
            if (CheckConvertRendererToNew(ultraLightLayout, modul))
            {
                ConvertOldToNew(ultraLightLayout);
            }
            if (CheckConvertRendererToOld(ultraLightLayout, modul))
            {
                ConvertNewToOld(ultraLightLayout);
            }
            return ultraLightLayout;
        }

        /// <summary>
        /// Prüft, ob ein geladenes UltraLightLayout verwendbar ist:
        /// KeysPageTemplate muss Zellen haben und die erste Zelle ein Rendering.
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool Validate(UltraLightLayout result)
        {
            // Only KeysPageTemplate is examined, and of its cells only the first renderer; the
            // other pages and cells are not checked.
            if (result.KeysPageTemplate == null
                || result.KeysPageTemplate.Cells == null
                || result.KeysPageTemplate.Cells.Count == 0)
            {
                return false;
            }
            if (result.KeysPageTemplate.Cells[0].R == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// save user setting to database
        /// </summary>
        /// <param name="ultraLightLayout"></param>
        /// <param name="zielModulNr"></param>
        /// <param name="overrideLayout"></param>
        internal void SaveLayout(UltraLightLayout ultraLightLayout, short zielModulNr, bool overrideLayout = false)
        {
            // Without overrideLayout, a target other than the active module returns without saving
            // anything.
            if (zielModulNr != DataManager.DataLoaderFactory.Instance.GetActiveModuleNr() && !overrideLayout)
            {
                // strange and mostly wrong, but don't report this!
                return;
            }
            Data.Module modul = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetModuleCtl().GetModule(zielModulNr);
            // Round and the cell clearing below both act on the caller's own layout object before
            // it is serialized; PoolPageAdditional is not in GetPages and so is not rounded.
            ultraLightLayout.Round();
            // PoolPageAdditional wird ohne Zellen gespeichert; vorhandene Zellen werden entfernt.
            if (ultraLightLayout.PoolPageAdditional != null && ultraLightLayout.PoolPageAdditional.Cells != null
                && ultraLightLayout.PoolPageAdditional.Cells.Count > 0)
            {
                LogWriter.Instance.Log(MessageType.INFO, Ausgabetexte.PoolPageAdditionalRemoved);
                ultraLightLayout.PoolPageAdditional.Cells.Clear();
            }
            // Only serialized members reach the database; the page fields marked JsonIgnore are
            // dropped and rebuilt by InitPages on the next load.
            modul.MainViewLayout = JsonConvert.SerializeObject(ultraLightLayout);
            DataManager.DataLoaderFactory.Instance.GetDataLoader().GetModuleCtl().Update(modul, modul.DBKey);
        }

        /// <summary>
        /// init pages
        /// </summary>
        /// <param name="ultraLightLayout"></param>
        /// <param name="ssa21"></param>
        public void InitPages(UltraLightLayout ultraLightLayout, bool ssa21)
        {
            // Each template gets its fixed type and description; null templates are passed on and
            // skipped by SetPageData.
            this.SetPageData(ultraLightLayout.CreditsPageTemplate, UltraLightPageEnum.KREDIT, "CreditsPageTemplate", ssa21, false);
            this.SetPageData(ultraLightLayout.PoolPageTemplate, UltraLightPageEnum.POOL, "PoolPageTemplate", ssa21, false);
            if (ultraLightLayout.ExplicitPoolPages != null)
            {
                // Explicit pages are numbered 1..n in list order on every load, so removing one
                // closes the gap next time. For example, three pages become "(1)", "(2)" and "(3)"
                // with PageNumber 1 to 3. Explicit pages are marked deletable, templates are not.
                var index = 0;
                foreach (var page in ultraLightLayout.ExplicitPoolPages)
                {
                    index++;
                    string description = UltraLightCtl.strExplicitPoolArticlesPages + " (" + index.ToString() + ")";
                    this.SetPageData(page, UltraLightPageEnum.POOL_EXPLECITE, description, ssa21, true);
                    page.PageNumber = index;
                }
            }
            this.SetPageData(ultraLightLayout.PoolPageAdditional, UltraLightPageEnum.POOL_ADDITIONAL, "PoolPageAdditional", ssa21, false);
            this.SetPageData(ultraLightLayout.KeysPageTemplate, UltraLightPageEnum.KEY, "KeysPageTemplate", ssa21, false);
            if (ultraLightLayout.ExplicitKeysPages != null)
            {
                var index = 0;
                foreach (var page in ultraLightLayout.ExplicitKeysPages)
                {
                    index++;
                    string description = UltraLightCtl.strExplicitKeyArticlesPages + " (" + index.ToString() + ")";
                    this.SetPageData(page, UltraLightPageEnum.KEY_EXPLECITE, description, ssa21, true);
                    page.PageNumber = index;
                }
            }
            this.SetPageData(ultraLightLayout.PourerPageTemplate, UltraLightPageEnum.PORTIONIERER, "PourerPageTemplate", ssa21, false);
        }

        /// <summary>
        /// Decorated page for presentation an UltraLightCtl
        /// </summary>
        /// <param name="moduleNr"></param>
        /// <param name="ultraLightPage"></param>
        /// <returns></returns>
        public UltraLightPageSmartProduct GetPageAsSmartProduct(short moduleNr, UltraLightPage ultraLightPage)
        {
            // Wraps the page with the module number, then fills its display texts and sort key
            // through the overload below.
            var ultraLightPageSmartProduct = new UltraLightPageSmartProduct(moduleNr, ultraLightPage);
            this.SetPageData(ultraLightPageSmartProduct);
            return ultraLightPageSmartProduct;
        }

        /// <summary>
        /// set page data
        /// </summary>
        /// <param name="ultraLightPageSmartProduct"></param>
        internal void SetPageData(UltraLightPageSmartProduct ultraLightPageSmartProduct)
        {
            // All four display values come from Mux.MuxUltraLightPage using only page type and
            // PageNumber; template pages keep the PageNumber they were created with, since
            // InitPages numbers only explicit pages.
            UltraLightPageEnum pageType = ultraLightPageSmartProduct.UltraLightPage.UltraLightPageType;
            int pageNumber = ultraLightPageSmartProduct.UltraLightPage.PageNumber;
            ultraLightPageSmartProduct.DisplayMember = Mux.MuxUltraLightPage.GetPageName(pageType);
            ultraLightPageSmartProduct.DisplayMember2 = Mux.MuxUltraLightPage.GetPageInfo(pageType, pageNumber);
            ultraLightPageSmartProduct.DisplayMember3 = Mux.MuxUltraLightPage.GetPageNameWithInfo(pageType, pageNumber);
            ultraLightPageSmartProduct.SortDBKey = Mux.MuxUltraLightPage.GetSortDBKey(pageType, pageNumber);
        }

        /// <summary>
        /// Set key data for explecit
        /// </summary>
        /// <param name="ultraLightLayout"></param>
        /// <param name="index"></param>
        private void SetKeyPageDataExplicit(UltraLightLayout ultraLightLayout, int index)
        {
            // Mirrors the numbering in InitPages, so a page added at runtime gets the description
            // and number it would get on the next load; index 0 gives "(1)" and PageNumber 1.
            ultraLightLayout.ExplicitKeysPages[index].Description = UltraLightCtl.strExplicitKeyArticlesPages + " (" + (index + 1).ToString() + ")";
            ultraLightLayout.ExplicitKeysPages[index].PageNumber = index + 1;
            ultraLightLayout.ExplicitKeysPages[index].UltraLightPageType = UltraLightPageEnum.KEY_EXPLECITE;
            // Size and padding are copied from KeysPageTemplate rather than taken from Mux, so
            // that template must already be initialized, for example by InitPages.
            ultraLightLayout.ExplicitKeysPages[index].PageWidth = ultraLightLayout.KeysPageTemplate.PageWidth;
            ultraLightLayout.ExplicitKeysPages[index].PageHeight = ultraLightLayout.KeysPageTemplate.PageHeight;
            ultraLightLayout.ExplicitKeysPages[index].ButtonPadding = ultraLightLayout.KeysPageTemplate.ButtonPadding;
            ultraLightLayout.ExplicitKeysPages[index].DeleteAble = true;
        }

        /// <summary>
        /// Set pool data for explecit
        /// </summary>
        /// <param name="ultraLightLayout"></param>
        /// <param name="index"></param>
        private void SetPoolPageDataExplicit(UltraLightLayout ultraLightLayout, int index)
        {
            // Same as for key pages, but the values are copied from PoolPageTemplate.
            ultraLightLayout.ExplicitPoolPages[index].Description = UltraLightCtl.strExplicitPoolArticlesPages + " (" + (index + 1).ToString() + ")";
            ultraLightLayout.ExplicitPoolPages[index].PageNumber = index + 1;
            ultraLightLayout.ExplicitPoolPages[index].UltraLightPageType = UltraLightPageEnum.POOL_EXPLECITE;
            ultraLightLayout.ExplicitPoolPages[index].PageWidth = ultraLightLayout.PoolPageTemplate.PageWidth;
            ultraLightLayout.ExplicitPoolPages[index].PageHeight = ultraLightLayout.PoolPageTemplate.PageHeight;
            ultraLightLayout.ExplicitPoolPages[index].ButtonPadding = ultraLightLayout.PoolPageTemplate.ButtonPadding;
            ultraLightLayout.ExplicitPoolPages[index].DeleteAble = true;
        }

        /// <summary>
        /// Trägt die 2800-Layout-Daten ein: Beschreibung, Seitentyp, Displaygrösse aus der
        /// Konfiguration (zweispaltig mit 2 * 0,8 der Breite) und Padding.
        /// </summary>
        /// <param name="ultraLightLayout"></param>
        private void SetPageData2800(UltraLightLayout2800 ultraLightLayout)
        {
            // Both values are read from configuration on every call.
            int width = ObsaTraConfig.Instance.GetConfigValueInt(ObsaTraConfigEnum.DSP2800_WIDTH);
            int height = ObsaTraConfig.Instance.GetConfigValueInt(ObsaTraConfigEnum.DSP2800_HEIGHT);
            ultraLightLayout.Dsp_2800_1_3.Description = Ausgabetexte.TastendarstellungEinspaltigGross;
            ultraLightLayout.Dsp_2800_1_3.UltraLightPageType = UltraLightPageEnum.KEY;
            ultraLightLayout.Dsp_2800_1_3.PageWidth = width;
            ultraLightLayout.Dsp_2800_1_3.PageHeight = height;
            // All 2800 pages use padding 4 rather than the 5 set by SetPageData.
            ultraLightLayout.Dsp_2800_1_3.ButtonPadding = 4;
            ultraLightLayout.Dsp_2800_1_3.DeleteAble = false;
            ultraLightLayout.Dsp_2800_2_6.Description = Ausgabetexte.TastendarstellungZweispaltigGross;
            ultraLightLayout.Dsp_2800_2_6.UltraLightPageType = UltraLightPageEnum.KEY;
            // Two-column pages are 1.6 times as wide as one-column pages; a configured width of
            // 320 gives 512. Convert.ToInt32 rounds to the nearest integer with ties to even.
            ultraLightLayout.Dsp_2800_2_6.PageWidth = Convert.ToInt32(width * 2 * 0.8);
            ultraLightLayout.Dsp_2800_2_6.PageHeight = height;
            ultraLightLayout.Dsp_2800_2_6.ButtonPadding = 4;
            ultraLightLayout.Dsp_2800_2_6.DeleteAble = false;
            ultraLightLayout.Dsp_2800_1_4.Description = Ausgabetexte.TastendarstellungEinspaltig;
            ultraLightLayout.Dsp_2800_1_4.UltraLightPageType = UltraLightPageEnum.KEY;
            ultraLightLayout.Dsp_2800_1_4.PageWidth = width;
            ultraLightLayout.Dsp_2800_1_4.PageHeight = height;
            ultraLightLayout.Dsp_2800_1_4.ButtonPadding = 4;
            ultraLightLayout.Dsp_2800_1_4.DeleteAble = false;
            ultraLightLayout.Dsp_2800_2_8.Description = Ausgabetexte.TastendarstellungZweispaltig;
            ultraLightLayout.Dsp_2800_2_8.UltraLightPageType = UltraLightPageEnum.KEY;
            ultraLightLayout.Dsp_2800_2_8.PageWidth = Convert.ToInt32(width * 2 * 0.8);
            ultraLightLayout.Dsp_2800_2_8.PageHeight = height;
            ultraLightLayout.Dsp_2800_2_8.ButtonPadding = 4;
            ultraLightLayout.Dsp_2800_2_8.DeleteAble = false;
        }

        /// <summary>
        /// set index for pages ( for key button )
        /// </summary>
        /// <param name="ultraLightLayout"></param>
        private void SetIndex(UltraLightLayout ultraLightLayout)
        {
            // Numbering runs over the keys template, explicit keys, credits, pool template,
            // explicit pool pages and pourer; PoolPageAdditional is not part of GetPages and keeps
            // its indices.
            int count = 1;
            foreach (var cell in this.GetAllCells(ultraLightLayout))
            {
                cell.Index = count;
                count++;
            }
        }
        private void SetIndex(UltraLightLayout2800 ultraLightLayout)
        {
            // Numbers in the order of GetUltraLightPages2800, which differs from the order of
            // UltraLightLayout2800.GetPages.
            int count = 1;
            foreach (var checkPageItem in GetUltraLightPages2800(ultraLightLayout))
            {
                foreach (var cell in checkPageItem.Cells)
                {
                    cell.Index = count;
                    count++;
                }
            }
        }

        /// <summary>
        /// This order fixes the index ranges for a layout from CreateLayout2800: 1..3, 4..7, 8..13
        /// and 14..21.
        /// </summary>
        private List<UltraLightPage> GetUltraLightPages2800(UltraLightLayout2800 ultraLightLayout)
        {
            return new List<UltraLightPage> { ultraLightLayout.Dsp_2800_1_3, ultraLightLayout.Dsp_2800_1_4, ultraLightLayout.Dsp_2800_2_6, ultraLightLayout.Dsp_2800_2_8 };
        }

        /// <summary>
        /// Create a page with default data, cells and renderer
        /// </summary>
        /// <param name="spalten"></param>
        /// <param name="cellsPerSpalte"></param>
        /// <param name="ultraLightPageEnum"></param>
        /// <param name="ssa21"></param>
        /// <param name="deletable"></param>
        /// <returns></returns>
        public UltraLightPage CreatePageFallback(int spalten, int cellsPerSpalte, UltraLightPageEnum ultraLightPageEnum, bool ssa21, bool deletable)
        {
            // The zero size from the constructor is replaced by SetPageData straight away.
            var ultraLightPage = new UltraLightPage(0, 0);
            SetPageData(ultraLightPage, ultraLightPageEnum, Util.EnumTranslate(ultraLightPageEnum), ssa21, deletable);
            // Cells are created after the page data and before the renderer; SetPageRenderer then
            // replaces the renderer CreateCells put on each cell with the default for this page
            // type and hardware. Zero columns give a page without cells.
            SetPageCells(ultraLightPage, spalten, cellsPerSpalte);
            ultraLightPage.SetPageRenderer(Mux.MuxUltraLightRenderer.GetDefaultRendererName(ultraLightPageEnum, ssa21));
            return ultraLightPage;
        }

        public void SetPageCells(UltraLightPage ultraLightPage, int colCount, int rowCount)
        {
            // Cells are built column by column and then added row by row, so Cells ends in reading
            // order: row 0 left to right, then row 1, and so on.
            List<List<UltraLightCell>> newCols = new List<List<UltraLightCell>>();

            for (int iCol = 0; iCol < colCount; iCol++)
            {
                var newColCellCells = CreateCells(rowCount, ultraLightPage);
                foreach (var cell in newColCellCells)
                {
                    // Width and left offset from CreateCells are replaced so the columns split the
                    // width evenly. With 2 columns and 3 rows, WP is 50, LP is 0 or 50, and Cells
                    // ends as r0c0, r0c1, r1c0, r1c1, r2c0, r2c1.
                    cell.WP = 100f / colCount;
                    cell.LP = iCol * cell.WP;
                }
                newCols.Add(newColCellCells);
            }
            // Existing cells are replaced, not merged; zero columns or zero rows leave an empty
            // list.
            ultraLightPage.Cells = new List<UltraLightCell>();
            for (int iRows = 0; iRows < rowCount; iRows++)
            {
                for (int iCols = 0; iCols < colCount; iCols++)
                {
                    ultraLightPage.Cells.Add(newCols[iCols][iRows]);
                }
            }
        }

        /// <summary>
        /// set raster from page data. Optimize raster
        /// </summary>
        /// <param name="ultraLightPage"></param>
        /// <returns></returns>
        public UltralightRaster CrtRasterFromPage(UltraLightPage ultraLightPage)
        {
            // Each cell gives round(100 / WP) across and round(100 / HP) down, and the largest of
            // each is kept. WP 50 and HP 33.33 give 2 by 3, WP 96 rounds to 1, and an empty page
            // yields 1 by 1. A WP or HP of 0 makes the quotient infinite, which Convert.ToInt32
            // rejects with an OverflowException.
            var maxWidth = 1;
            var maxHeight = 1;
            foreach (var cell in ultraLightPage.Cells)
            {
                int cellWidth = Convert.ToInt32(Math.Round(100.0 / cell.WP));
                if (cellWidth > maxWidth)
                {
                    maxWidth = cellWidth;
                }
                int cellHeight = Convert.ToInt32(Math.Round(100.0 / cell.HP));
                if (cellHeight > maxHeight)
                {
                    maxHeight = cellHeight;
                }
            }
            return new UltralightRaster("aktuelle Einstellung", maxWidth, maxHeight);
        }

        /// <summary>
        /// Add pages flexible
        /// </summary>
        /// <param name="ultraLightLayout"></param>
        /// <param name="cellCount"></param>
        /// <returns></returns>
        public UltraLightPage AddKeyPagesExplicit(UltraLightLayout ultraLightLayout, int cellCount)
        {
            // The page is appended before SetKeyPageDataExplicit runs because that method finds it
            // by index; ExplicitKeysPages must not be null.
            var page = new UltraLightPage(0, 0);
            ultraLightLayout.ExplicitKeysPages.Add(page);
            SetKeyPageDataExplicit(ultraLightLayout, ultraLightLayout.ExplicitKeysPages.Count - 1);
            // The cells form one column from CreateCells with 100-based indices, and are only
            // renumbered when SetIndex next runs in CreateLayout.
            page.Cells = CreateCells(cellCount, page);
            return page;
        }

        /// <summary>
        /// Add pages flexible
        /// </summary>
        /// <param name="ultraLightLayout"></param>
        /// <param name="cellCount"></param>
        /// <returns></returns>
        public UltraLightPage AddPoolPagesExplicit(UltraLightLayout ultraLightLayout, int cellCount)
        {
            // Works like AddKeyPagesExplicit on the pool list, taking size and padding from
            // PoolPageTemplate.
            var page = new UltraLightPage(0, 0);
            ultraLightLayout.ExplicitPoolPages.Add(page);
            SetPoolPageDataExplicit(ultraLightLayout, ultraLightLayout.ExplicitPoolPages.Count - 1);
            page.Cells = CreateCells(cellCount, page);
            return page;
        }

        private List<UltraLightCell> CreateCells(int cellCount, UltraLightPage ultraLightPage)
        {
            var cells = new List<UltraLightCell>();
            // Cells are stacked top to bottom, each TP being the sum of the heights above it. For
            // 4 cells, HP is 25 and TP is 0, 25, 50, 75. A count of 0 gives an empty list.
            double tp = 0;
            for (int i = 0; i < cellCount; i++)
            {
                var _cell = new UltraLightCell();
                _cell.HP = 100.0f / cellCount;
                // LP 2 and WP 96 leave 2 free on each side of the 100 span; SetPageCells overrides
                // both.
                _cell.LP = 2;
                _cell.R = "3T";
                _cell.TP = tp;
                _cell.WP = 96;
                // Temporary indices start at 100; SetIndex later replaces them.
                _cell.Index = 100 + i;
                tp += _cell.HP;
                cells.Add(_cell);
            }
            return cells;
        }

        private List<UltraLightCell> GetAllCells(UltraLightLayout ultraLightLayout)
        {
            List<UltraLightCell> ultraLightCells = new List<UltraLightCell>();
            // Collects cells in GetPages(true) order, so every page and both explicit lists must
            // be non-null, since AddRange and page.Cells fail on null. PoolPageAdditional cells
            // are not included, so indexing and renderer conversion skip them.
            foreach (var page in ultraLightLayout.GetPages(true))
            {
                ultraLightCells.AddRange(page.Cells);
            }
            return ultraLightCells;
        }

        /// <summary>
        /// check if convert new to old needed
        /// </summary>
        /// <param name="ultraLightLayout"></param>
        /// <param name="modul"></param>
        /// <returns></returns>
        private bool CheckConvertRendererToOld(UltraLightLayout ultraLightLayout, Data.Module modul)
        {
            // Modules with QT5 support are never converted back; otherwise a single new-style
            // renderer name on any cell triggers conversion of all cells.
            if (modul.SupportsQT5())
            {
                return false;
            }
            var ultraLightCells = GetAllCells(ultraLightLayout);
            foreach (var cell in ultraLightCells)
            {
                if (Mux.MuxUltraLightRenderer.IsNewStyleName(cell.R))
                {
                    return true;
                }
            }
            return false;
        }

        private bool CheckConvertRendererToNew(UltraLightLayout ultraLightLayout, Data.Module modul)
        {
            // The mirror case: only QT5 modules qualify, and one old-style name is enough.
            if (!modul.SupportsQT5())
            {
                return false;
            }
            var ultraLightCells = GetAllCells(ultraLightLayout);
            foreach (var cell in ultraLightCells)
            {
                if (Mux.MuxUltraLightRenderer.IsOldStyleName(cell.R))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replace all old renderer strings with new renderer strings
        /// </summary>
        /// <param name="ultraLightLayout"></param>
        private void ConvertOldToNew(UltraLightLayout ultraLightLayout)
        {
            var ultraLightCells = GetAllCells(ultraLightLayout);
            foreach (var cell in ultraLightCells)
            {
                // Every renderer name goes through the mapping, including names already in the
                // target style, and whatever MapOldToNew returns is stored.
                cell.R = Mux.MuxUltraLightRenderer.MapOldToNew(cell.R);
            }
        }

        /// <summary>
        /// Replace all new renderer strings with old renderer strings
        /// </summary>
        /// <param name="ultraLightLayout"></param>
        private void ConvertNewToOld(UltraLightLayout ultraLightLayout)
        {
            var ultraLightCells = GetAllCells(ultraLightLayout);
            foreach (var cell in ultraLightCells)
            {
                cell.R = Mux.MuxUltraLightRenderer.MapNewToOld(cell.R);
            }
        }

        internal UltraLightPanelData GetPanelData(Data.CanNode canNode, bool incAdons)
        {
            if (canNode == null)
            {
                // A null node stands for the main module of the active module number.
                canNode = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl().GetMainModule(DataManager.DataLoaderFactory.Instance.GetActiveModuleNr());
            }
            var hwPlattform = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetHwPlattform(canNode.ModuleNr);
            // Both helpers below load the module layout separately through CreateLayout, so the
            // default page and the first pages come from two different layout objects.
            var defaultUltraLightPages = GetDefaultUltralightPage(canNode);
            List<UltraLightPage> firstUltraLightPages = GetFirstUltraLightPages(canNode);
            // When there are no explicit key pages, or the node is not an Ultralight main module,
            // the default page alone serves as the first page.
            if (firstUltraLightPages == null || firstUltraLightPages.Count == 0)
            {
                firstUltraLightPages = new List<UltraLightPage>();
                firstUltraLightPages.Add(defaultUltraLightPages);
            }
            // The number of keys requested is the default page's cell count;
            // UltralightTools.SplitToPages then spreads them over the first pages and the default
            // page.
            var keys = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl(null).GetKeysForDisplay(canNode, defaultUltraLightPages.Cells.Count, incAdons);
            List<KeyValuePair<UltraLightPage, List<Data.Key>>> pagesWithKeys = UltralightTools.SplitToPages(keys, firstUltraLightPages, defaultUltraLightPages);
            return new UltraLightPanelData(canNode, hwPlattform, defaultUltraLightPages, firstUltraLightPages, pagesWithKeys);
        }

        internal List<KeyValuePair<UltraLightPage, List<Data.Key>>> GetPagesWithKeys(Data.CanNode canNode, bool incAdons)
        {
            // Builds the full panel data and returns only its page-key pairs.
            return GetPanelData(canNode, incAdons).PagesWithKeys;
        }

        private List<UltraLightPage> GetFirstUltraLightPages(Data.CanNode canNode)
        {
            List<UltraLightPage> result = null;
            var circuitBoard = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(canNode, false);
            // The explicit key pages are used only when the node has no separate display board and
            // the node is a main module whose module uses Ultralight. No separate board means no
            // board, no display, or a board belonging to a main module. In every other case the
            // result is null.
            if (circuitBoard == null || circuitBoard.CanDisplay == null || circuitBoard.CanNode.IsMainModule())
            {
                if (canNode.IsMainModule())
                {
                    var modul = GetModul(canNode.ModuleNr);
                    if (modul.UseUltralight())
                    {
                        result = CreateLayout(canNode.ModuleNr).ExplicitKeysPages;
                    }
                }
            }
            return result;
        }

        private UltraLightPage GetDefaultUltralightPage(Data.CanNode canNode)
        {
            UltraLightPage result = null;
            var circuitBoard = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(canNode, false);
            // The 2800 layout is built on every call, even when the stored layout's template is
            // returned.
            var layout2800 = CreateLayout2800();
            if (circuitBoard == null || circuitBoard.CanDisplay == null || circuitBoard.CanNode.IsMainModule())
            {
                if (canNode.IsMainModule())
                {
                    var modul = GetModul(canNode.ModuleNr);
                    if (modul.UseUltralight())
                    {
                        // Ultralight main modules get the key template of their stored layout;
                        // other nodes without their own display get the two-column, 8-cell 2800
                        // page.
                        var ultraLightLayout = CreateLayout(canNode.ModuleNr);
                        return ultraLightLayout.KeysPageTemplate;
                    }
                }
                result = layout2800.Dsp_2800_2_8;
            }
            else
            {
                // With a display board, its KeyMode picks the grid: 0 gives 1 x 4, 1 gives 2 x 4,
                // 2 gives 1 x 3 and 3 gives 2 x 3; any other value leaves the result null.
                if (circuitBoard.CanDisplay.KeyMode == 2) result = layout2800.Dsp_2800_1_3;
                if (circuitBoard.CanDisplay.KeyMode == 0) result = layout2800.Dsp_2800_1_4;
                if (circuitBoard.CanDisplay.KeyMode == 3) result = layout2800.Dsp_2800_2_6;
                if (circuitBoard.CanDisplay.KeyMode == 1) result = layout2800.Dsp_2800_2_8;
            }
            return result;
        }
    }
}
