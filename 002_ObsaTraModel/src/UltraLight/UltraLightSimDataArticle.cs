namespace ObsaTra.Model.UltraLight
{
    /// <summary>
    /// One drink article of a panel's simulation data (UltraLightSimData.DrinkArticles). No code
    /// reads its fields yet, so it holds none.
    /// </summary>
    class UltraLightSimDataArticle
    {
    }
}
