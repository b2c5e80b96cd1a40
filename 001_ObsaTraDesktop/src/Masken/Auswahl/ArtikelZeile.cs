/*
 * Wraps a drink article for display, passing its names through and formatting its PLU.
 */
using ObsaTra.Model.Data;
using System.Text.Json.Nodes;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    public record ArtikelZeile(DrinkArticle Artikel)
    {
        public string Name => Artikel.Name;

        public string ShortName1 => Artikel.ShortName1;
        public string ShortName2 => Artikel.ShortName2;

        /// <summary>
        /// int.MinValue shows as an empty string.
        /// </summary>
        public string Plu => Artikel.Plu == int.MinValue ? "" : Artikel.Plu.ToString();
    }
}
