using System;
using System.Collections.Generic;

namespace ObsaTra.Model.UltraLight
{
    /// <summary>
    /// Ultralight layout for the 2800 display
    /// </summary>
    public class UltraLightLayout2800
    {
        /// <summary>
        /// Layout identifier
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Layout version
        /// </summary>
        public int Version { get; set; }
        /// <summary>
        /// Page layout key (article) page
        /// </summary>
        public UltraLightPage Dsp_2800_1_4 { get; set; }
        /// <summary>
        /// Page layout key (article) page
        /// </summary>
        public UltraLightPage Dsp_2800_2_8 { get; set; }
        /// <summary>
        /// Page layout key (article) page
        /// </summary>
        public UltraLightPage Dsp_2800_1_3 { get; set; }
        /// <summary>
        /// Page layout key (article) page
        /// </summary>
        public UltraLightPage Dsp_2800_2_6 { get; set; }

        /// <summary>
        /// Getter für alle Pages
        /// </summary>
        /// <returns></returns>
        public List<UltraLightPage> GetPages()
        {
            // This order differs from the order UltraLightCtl uses for numbering its cells.
            return new List<UltraLightPage> { Dsp_2800_1_4, Dsp_2800_2_8, Dsp_2800_1_3, Dsp_2800_2_6 };
        }
    }

}
