using System;
using System.Collections.Generic;

namespace ObsaTra.Model.UltraLight
{
    /// <summary>
    /// Ultralight layout for the main view - Data for Json Import/Export
    /// </summary>
    public class UltraLightLayout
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
        /// Size of the texts => Fonts etc.
        /// 0=>normal 
        /// 1 =>extrabig 
        /// </summary>
        public int EasyToRead { get; set; }
        /// <summary>
        /// 0 => normal 
        /// 1 => Green
        /// 2 => Seagreen
        /// 3 => Blue
        /// </summary>
        public int Theme { get; set; }
        /// <summary>
        /// Page layout credits page
        /// </summary>
        public UltraLightPage CreditsPageTemplate { get; set; }
        /// <summary>
        /// Page layout pool page
        /// </summary>
        public UltraLightPage PoolPageTemplate { get; set; }
        /// <summary>
        /// Page layout additional pool page
        /// </summary>
        public UltraLightPage PoolPageAdditional { get; set; }
        /// <summary>
        /// Page layout additional flexible user pool pages
        /// </summary>
        public List<UltraLightPage> ExplicitPoolPages { get; set; }
        /// <summary>
        /// Page layout key (article) page
        /// </summary>
        public UltraLightPage KeysPageTemplate { get; set; }
        /// <summary>
        /// Page layout explicit user additional key (article) pages
        /// </summary>
        public List<UltraLightPage> ExplicitKeysPages { get; set; }
        /// <summary>
        /// Page layout Pourer/Portioniere
        /// </summary>
        public UltraLightPage PourerPageTemplate { get; set; }

        /// <summary>
        /// Getter für alle Pages eines Layouts
        /// </summary>
        /// <param name="incExplecit"></param>
        /// <returns></returns>
        public List<UltraLightPage> GetPages(bool incExplecit)
        {
            List<UltraLightPage> result = new List<UltraLightPage>();
            // The additional pool page is never returned here, so rounding, indexing and renderer
            // conversion skip it.
            result.Add(this.KeysPageTemplate);
            if (incExplecit)
            {
                // incExplecit needs both explicit lists to be non-null, or AddRange throws.
                result.AddRange(this.ExplicitKeysPages);
            }
            result.Add(this.CreditsPageTemplate);
            result.Add(this.PoolPageTemplate);
            if (incExplecit)
            {
                result.AddRange(this.ExplicitPoolPages);
            }
            result.Add(this.PourerPageTemplate);
            return result;
        }

        /// <summary>
        /// Get this page an all theyr expecit extended pages => additional pages
        /// </summary>
        /// <param name="ultraLightPage"></param>
        /// <returns></returns>
        public List<UltraLightPage> GetPagesAndThereExpecit(UltraLightPage ultraLightPage)
        {
            List<UltraLightPage> result = new List<UltraLightPage>();
            if (ultraLightPage.UltraLightPageType == UltraLightPageEnum.KREDIT)
            {
                result.Add(this.CreditsPageTemplate);
                return result;
            }
            else if (ultraLightPage.UltraLightPageType == UltraLightPageEnum.PORTIONIERER)
            {
                result.Add(this.PourerPageTemplate);
                return result;
            }
            else if (ultraLightPage.UltraLightPageType == UltraLightPageEnum.KEY || ultraLightPage.UltraLightPageType == UltraLightPageEnum.KEY_EXPLECITE)
            {
                // The explicit pages come before the template here, the reverse of GetPages.
                result.AddRange(this.ExplicitKeysPages);
                result.Add(this.KeysPageTemplate);
                return result;
            }
            else if (ultraLightPage.UltraLightPageType == UltraLightPageEnum.POOL_ADDITIONAL)
            {
                result.Add(this.PoolPageAdditional);
                return result;
            }
            else if (ultraLightPage.UltraLightPageType == UltraLightPageEnum.POOL || ultraLightPage.UltraLightPageType == UltraLightPageEnum.POOL_EXPLECITE)
            {
                result.AddRange(this.ExplicitPoolPages);
                result.Add(this.PoolPageTemplate);
                return result;
            }
            // Any other page type gives an empty list, not null.
            return result;

        }

        /// <summary>
        /// Getter für alle Pages eines Layouts als SmartProduct
        /// </summary>
        /// <param name="moduleNr"></param>
        /// <param name="incExplecit"></param>
        /// <returns></returns>
        public List<UltraLightPageSmartProduct> GetPagesAsSmartProduct(short moduleNr, bool incExplecit)
        {
            List<UltraLightPageSmartProduct> result = new List<UltraLightPageSmartProduct>();
            var pages = GetPages(incExplecit);
            foreach (var page in pages)
            {
                UltraLightPageSmartProduct ultraLightPageSmartProduct = new UltraLightPageSmartProduct(moduleNr, page);
                result.Add(ultraLightPageSmartProduct);
            }
            return result;
        }

        /// <summary>
        /// get page with DBKey
        /// </summary>
        /// <param name="dBKey"></param>
        /// <returns></returns>
        public UltraLightPageSmartProduct GetPage(DBKey dBKey)
        {
            // The module number of the key is copied into every page wrapper before the keys are
            // compared.
            var pages = GetPagesAsSmartProduct(dBKey.ModuleNr, incExplecit: true);
            foreach (var page in pages)
            {
                if (page.DBKey.Equals(dBKey))
                {
                    return page;
                }
            }
            return null;
        }

        internal void Round()
        {
            foreach (var page in GetPages(true))
            {
                page.Round();
            }
        }
    }
}
