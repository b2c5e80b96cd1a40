/*
 * Checks the cells of each Ultralight layout page for overlap and reports at most one error per
 * page. The module-wide Validate returns an empty container for modules that neither support QT5
 * nor have SSA21 hardware. For other modules it builds the layout through a cached UltraLightCtl
 * and passes every page to the page-level Validate. The single-product Validate reuses that
 * page-level check with the active module number. GetRectangles turns each cell's percentage
 * position and size into pixel rectangles, and HasOverlapInList compares them pairwise.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.UltraLight;

using System.Drawing;

namespace ObsaTra.Model.Validater
{
    internal class UltralightLayoutValidator : TaltanorValidator
    {
        /// <summary>
        /// Created on the first module-wide validation and reused by later calls on the same
        /// validator instance.
        /// </summary>
        private UltraLightCtl ultraLightCtl;

        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            TaltanorMessageContainer taltanorMessages = new(Name);

            Data.Module module = GetDataLoader().GetModuleCtl().GetModule(moduleNr);
            if (!module.SupportsQT5() && !module.HardwareIsSSA21()) return taltanorMessages;

            if (ultraLightCtl == null)
            {
                ultraLightCtl = new UltraLightCtl();
            }

            UltraLightLayout layout = ultraLightCtl.CreateLayout(moduleNr);
            List<UltraLightPage> pageList = layout.GetPages(true);
            foreach (UltraLightPage page in pageList)
            {
                //OBSATRA-12863: Bei der Validierung einer ganzen Liste die Modulnummer nochmal reinreichen
                Validate(moduleNr, page, taltanorMessages);
            }
            return taltanorMessages;
        }

        //OBSATRA-12863: Die Validierung verallgemeinert um sie mit dem PageEditor wiederverwenden zu können
        internal void Validate(short module, UltraLightPage ultraLightPage, TaltanorMessageContainer taltanorMessageContainer)
        {
            var rectangles = GetRectangles(ultraLightPage);
            if (HasOverlapInList(rectangles))
            {
                // Only one error is added per page, however many cell pairs overlap, because
                // HasOverlapInList stops at the first hit.
                taltanorMessageContainer.Add(MessageType.ERROR,
                    "Module: "+module + "| Überlappung gefunden in " + ultraLightPage.Description);
            }
        }

        private List<Rectangle> GetRectangles(UltraLightPage ultraLightPage)
        {
            List<Rectangle> rectangles = new List<Rectangle>();
            // Width and height are each cut by 3 pixels, so neighbouring cells may overlap by a
            // few pixels without an error. Example on a 200-pixel-wide page: LP 0 and WP 50 give x
            // 0 and w 97, and a neighbour at LP 49 starts at x 98, so the two do not intersect.
            int margin = 3;
            foreach (UltraLightCell cell in ultraLightPage.Cells)
            {
                // Percent to pixels, truncated toward zero by the int cast. Example: LP 25 on a
                // page width of 640 gives x 160.
                int x = (int)((double)(cell.LP * ultraLightPage.PageWidth) / 100D);
                int y = (int)((double)(cell.TP * ultraLightPage.PageHeight) / 100D);
                int w = (int)((double)(cell.WP * ultraLightPage.PageWidth) / 100D) - margin;
                int h = (int)((double)(cell.HP * ultraLightPage.PageHeight) / 100D) - margin;
                Rectangle rectangle = new Rectangle(x, y, w, h);
                rectangles.Add(rectangle);
            }
            return rectangles;
        }

        private bool HasOverlapInList(List<Rectangle> rectangles)
        {
            // Each pair is compared once because j starts after i. A list with fewer than two
            // rectangles skips the loop and returns false.
            for (int i = 0; i < rectangles.Count - 1; i++)
            {
                for (int j = i + 1; j < rectangles.Count; j++)
                {
                    if (rectangles[i].IntersectsWith(rectangles[j]))
                    {
                        // Logs the indices and bounds of the first overlapping pair only, then
                        // returns.
                        LogWriter.Instance.Log(MessageType.ERROR, " i = j ? " + i+" | "+j);
                        LogWriter.Instance.Log(MessageType.ERROR, " i "+rectangles[i].ToString());
                        LogWriter.Instance.Log(MessageType.ERROR," j "+rectangles[j].ToString());
                        return true;
                    }
                }
            }
            return false;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // A null product adds no message.
            if (smartProduct == null) return;

            UltraLightPageSmartProduct layoutPage = smartProduct as UltraLightPageSmartProduct;
            // A product of the wrong type gets an error naming its technical description and the
            // expected type in the {0} and {1} placeholders.
            if (layoutPage == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", nameof(UltraLightPageSmartProduct)));
                return;
            }

            //OBSATRA-12863: Bei der Validierung einer einzelnen Ultralight-Page steht der Validator noch nicht auf dem richtigen Modul.
            //OBSATRA-12863: Daher muss zusätzlich noch die aktive Modulnummer reingereicht werden.
            short activeModuleNr = DataLoaderFactory.Instance.GetActiveModuleNr();
            Validate(activeModuleNr, layoutPage.UltraLightPage, taltanorMessageContainer);
        }
    }
}
