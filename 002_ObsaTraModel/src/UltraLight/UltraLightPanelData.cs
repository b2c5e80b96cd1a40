/*
 * An immutable holder that bundles a CAN node, the hardware platform, a default page, the first
 * pages and the pages paired with their keys. Every reference is set once in the constructor and
 * exposed through getter-only properties.
 */
using ObsaTra.Model.Data;
namespace ObsaTra.Model.UltraLight
{
    internal class UltraLightPanelData
    {

        /// <summary>
        /// The references are stored exactly as passed, with no copy and no null check. Later
        /// changes to the passed lists are therefore visible through the properties.
        /// </summary>
        internal UltraLightPanelData(ObsaTra.Model.Data.CanNode canNode,
                                                HwPlattformEnum hwPlattform,
                                                UltraLightPage defaultPage,
                                                global::System.Collections.Generic.List<UltraLightPage> firstPages,
                                                global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<UltraLightPage, System.Collections.Generic.List<ObsaTra.Model.Data.Key>>> pagesWithKeys)
        {
            this.CanNode = canNode;
            this.HwPlattform = hwPlattform;
            this.DefaultPage= defaultPage;
            this.FirstPages = firstPages;
            this.PagesWithKeys = pagesWithKeys;
        }

        internal ObsaTra.Model.Data.CanNode CanNode{get;}

        internal HwPlattformEnum HwPlattform { get; }

        internal UltraLightPage DefaultPage { get; }

        internal global::System.Collections.Generic.List<UltraLightPage> FirstPages{ get; }

        /// <summary>
        /// Each entry pairs a page with the keys placed on it, in page order. This matches the
        /// shape that UltralightTools.SplitToPages returns.
        /// </summary>
        internal global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<UltraLightPage, 
                                                            global::System.Collections.Generic.List<ObsaTra.Model.Data.Key>>> PagesWithKeys { get; }

    }
}
