using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObsaTra.Model.UltraLight
{
    /// <summary>
    /// Page for buttons
    /// </summary>
    public class UltraLightPage
    {
        /// <summary>
        /// Page type
        /// </summary>
        [JsonIgnore]
        public UltraLightPageEnum UltraLightPageType { get; set; }
        /// <summary>
        /// Text
        /// </summary>
        [JsonIgnore]
        public string Description { get; set; }
        /// <summary>
        /// Display width
        /// </summary>
        [JsonIgnore]
        public int PageWidth { get; set; }
        /// <summary>
        /// Display height
        /// </summary>
        [JsonIgnore]
        public int PageHeight { get; set; }
        /// <summary>
        /// Space between the buttons (spacing) in px at percent scaling!
        /// </summary>
        [JsonIgnore]
        public int ButtonPadding { get; set; }
        /// <summary>
        /// Is this page deleteable?
        /// </summary>
        [JsonIgnore]
        public bool DeleteAble { get; set; }
        /// <summary>
        /// Nummer dieser Page unter den expliziten Zusatzseiten (1..n)
        /// </summary>
        [JsonIgnore]
        public int PageNumber { get; set; }
        /// <summary>
        /// The buttons
        /// </summary>
        public List<UltraLightCell> Cells { get; set; }

        /// <summary>
        /// The parameter order is height, then width, which is the reverse of the property order.
        /// </summary>
        public UltraLightPage(int pageHeight, int pageWidth)
        {
            this.PageHeight = pageHeight;
            this.PageWidth = pageWidth;
            this.Cells = new List<UltraLightCell>();
        }

        /// <summary>
        /// Renderer für alle Zellen auf dieser Seite setzen
        /// </summary>
        /// <param name="renderStyleName"></param>
        internal void SetPageRenderer(string renderStyleName)
        {
            // This only reaches cells that exist, so call it after the cells are created.
            foreach (var cell in Cells)
            {
                cell.R = renderStyleName;
            }
        }

        /// <summary>
        /// To percent
        /// </summary>
        /// <param name="pxVal"></param>
        /// <returns></returns>
        public float GetHorizontalPercent(int pxVal)
        {
            // PageWidth must be set first; a width of 0 gives Infinity or NaN. For example, 48 px
            // of 480 gives 10.
            return 100.0f * pxVal / PageWidth;
        }

        /// <summary>
        /// To percent
        /// </summary>
        /// <param name="pxVal"></param>
        /// <returns></returns>
        public float GetVerticalPercent(int pxVal)
        {
            return 100.0f * pxVal / PageHeight;
        }

        internal void Round()
        {
            foreach (var cell in this.Cells)
            {
                cell.Round();
            }
        }
    }
}
