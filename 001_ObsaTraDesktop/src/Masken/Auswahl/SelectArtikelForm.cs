using ObsaTra.Model;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    /// <summary>
    /// Options that preset the article-selection dialog.
    /// </summary>
    public class SelectArtikelFormParm
    {
        public bool ShowOnlyUnusedArticle { get; set; }
        public bool SupportNewArticle { get; set; }
        public string ActiveFilterText { get; set; } = "";

        public bool TabNewArticleSelected { get; set; }
        public SelectArtikelFormParm(bool chkbxUnusedSeleced, bool supportNewArticle)
        {
            ShowOnlyUnusedArticle = chkbxUnusedSeleced;
            SupportNewArticle = supportNewArticle;
        }
    }

    /// <summary>
    /// Each preset is created once and then shared, so changes made to a returned object persist
    /// for later callers (except ProductKey with no unselected articles, which gets its own).
    /// </summary>
    public static class SelectArtikelFormParmFactory
    {
        private static SelectArtikelFormParm _default;
        private static SelectArtikelFormParm _productKey;
        private static SelectArtikelFormParm _followLoans;

        public static SelectArtikelFormParm Default()
        {
            return _default ??= new SelectArtikelFormParm(true, true);
        }

        /// <summary>
        /// Shares the very same instance as Default.
        /// </summary>
        public static SelectArtikelFormParm Device()
        {
            return Default();
        }

        public static SelectArtikelFormParm ProductKey(int countUnselected)
        {
            if (_productKey == null)
            {
                _productKey = new SelectArtikelFormParm(
                    ObsaTraConfig.Instance.GetConfigValueBool(ObsaTraConfigEnum.UC_KEY_SELECT_ARTIKEL_ONLY_UNUSED, true), true);
            }

            // With no unselected articles, filtering to unused ones would show an empty list, so
            // this call gets a preset of its own with the filter switched off; the shared one keeps
            // its choice for the calls that have unselected articles.
            if (countUnselected == 0)
            {
                return new SelectArtikelFormParm(false, true);
            }
            return _productKey;
        }

        public static SelectArtikelFormParm FollowLoans()
        {
            return _followLoans ??= new SelectArtikelFormParm(false, true);
        }
    }
}
