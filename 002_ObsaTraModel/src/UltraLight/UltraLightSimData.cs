/*
 * A data object holding an identifier, a version number and a list of drink articles.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.UltraLight
{
    class UltraLightSimData
    {
        public string Id { get; set; }
        public int Version { get; set; }
        public List<UltraLightSimDataArticle> DrinkArticles { get; set; }
    }
}
