/*
 * Holds the state of the article edit mask: localized labels, the editable name, PLU, short name,
 * cash name, description and price values, and the lists behind the type and group dropdowns. Most
 * values sit in auto-properties. ChkbxPluRange and the group visibility flags instead use entries
 * of the inherited Rueckgabe array, indexed by FeldMarken. The type list and both group lists are
 * rebuilt on every read, so each access returns a new collection.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;


using Avalonia.Controls;

using CommunityToolkit.Mvvm.Input;



using ApiToolkitBase;

using ObsaTra.Model;
using ObsaTra.Model.Data;

using ObsaTra.Library;

using static System.Net.Mime.MediaTypeNames;


namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public class UcArticleViewModel
        : UcMaskViewModel
    {
        #region Properties

        public bool TlpGlobalVisible { get; set; } = true;
        public string LblName { get; set; } = App.svLanguage.Translations[Texts_de.UcArticle_lblName];
        public string EdtName { get; set; } = string.Empty;
        /// <summary>
        /// Read once at construction from the name attribute's MaxLength. EdtShortNameMaxLength
        /// reads the same attribute, so both limits are equal.
        /// </summary>
        public int EdtNameMaxLength { get; set; } = DataSet.Article.TranslationUtil.NameAttribute.MaxLength;
        public string LblPlu { get; set; } = App.svLanguage.Translations[Texts_de.UcArticle_lblPlu];
        /// <summary>
        /// Null means no PLU has been entered; NmPluRange uses the same convention.
        /// </summary>
        public decimal? NmPlu { get; set; } = null;
        public bool PbxWarningPluVisible { get; set; } = false;
        public string PluWarnung { get; set; } = App.svLanguage.Translations[Texts_de.UcArticle_pluWarnung];
        public bool ChkbxPluRange
        {
            get
            {
                // The check state lives in Aktiv of the Rueckgabe entry at index
                // FeldMarken.chkbxPluRange, not in this class. The setter writes it there and
                // notifies even when the value is unchanged.
                return this.Rueckgabe[(int)FeldMarken.chkbxPluRange].Aktiv; 
            }
            set
            {
                this.Rueckgabe[(int)FeldMarken.chkbxPluRange].Aktiv = value;
                this.NotifyPropertyChanged(nameof(ChkbxPluRange));
            }
        }

        public string LblPluRange { get; set; } = App.svLanguage.Translations[Texts_de.UcArticle_lblPluRange];
        public decimal? NmPluRange { get; set; } = null;
        public string LblPluRangeDescription { get; set; } = App.svLanguage.Translations[Texts_de.UcArticle_lblPluRangeDescription];

        public string LblState { get; set; } = App.svLanguage.Translations[Texts_de.UcArticle_lblState];
        public bool StateVisible
        {
            // Always false and read-only.
            get { return false; }
        }

        /// <summary>
        /// Each read builds a new collection of three new SelectorItem objects, so items from an
        /// earlier read are not the same instances. Value holds a fixed key, while Text and
        /// Description come from the translations.
        /// </summary>
        public ObservableCollection<SelectorItem> TypeItems
        => new ObservableCollection<SelectorItem>{
            new()
            {
                Text = App.svLanguage.Translations[Texts_de.UcArticle_lblNormalArticles],
                Value = "NORMALARTICLES",
                Description = App.svLanguage.Translations[Texts_de.UcArticle_lblNormalArticlesDescription]
            },
            new()
            {
                Text = App.svLanguage.Translations[Texts_de.UcArticle_lblJumpArticles],
                Value = "JUMPARTICLES",
                Description = App.svLanguage.Translations[Texts_de.UcArticle_lblJumpArticlesDescription]
            },
            new()
            {
                Text = App.svLanguage.Translations[Texts_de.UcArticle_lblMemoryArticles],
                Value = "MEMORYARTICLES",
                Description = App.svLanguage.Translations[Texts_de.UcArticle_lblMemoryArticlesDescription]
            }
        };
        public SelectorItem? DrpType { get; set; }
        /// <summary>
        /// A public field, not a property, so it raises no change notification.
        /// </summary>
        public bool typeVisible = true;
        public string LblProductGroup { get; set; } = App.svLanguage.Translations[Texts_de.UcArticle_lblProductGroup];
        public bool ProductGroupVisible
        {
            // A read-only view of the Rueckgabe flag at FeldMarken.lblProductGroup; nothing is
            // notified here when that flag changes.
            get { return this.Rueckgabe[(int)FeldMarken.lblProductGroup].Aktiv; }
        }


        public ObservableCollection<DrinkArticleGroup> ProductGroups
        {
            get
            {
                // Each read calls ObsaTraPersist.SelectAllArticleGroups again and wraps the result
                // in a new collection.
                return new ObservableCollection<DrinkArticleGroup>(ObsaTraPersist.SelectAllArticleGroups());
            }
        }

        public DrinkArticleGroup? DrpProductGroup { get; set; }


        public string LblBeverageGroup { get; set; } = App.svLanguage.Translations[Texts_de.UcArticle_lblBeverageGroup];
        public bool BeverageGroupVisible
        {
            get { return this.Rueckgabe[(int)FeldMarken.lblBeverageGroup].Aktiv; }
            
        }


        public ObservableCollection<DrinkArticleGroup> BeverageGroups
        {
            get
            {
                // Same pattern as ProductGroups, but filled from SelectAllArticleDrinkGroups; both
                // lists hold DrinkArticleGroup items.
                return new ObservableCollection<DrinkArticleGroup>(ObsaTraPersist.SelectAllArticleDrinkGroups());
            }
        }

        public DrinkArticleGroup? DrpBeverageGroup { get; set; }

        public string LblShortName1 { get; set; } = App.svLanguage.Translations[Texts_de.UcArticle_lblShortName1];
        public string EdtShortName1 { get; set; } = string.Empty;
        public int EdtShortNameMaxLength { get; set; } = DataSet.Article.TranslationUtil.NameAttribute.MaxLength;
        public string LblShortName2 { get; set; } = App.svLanguage.Translations[Texts_de.UcArticle_lblShortName2];
        public string EdtShortName2 { get; set; } = string.Empty;
        public string LblCashArticleName { get; set; } = App.svLanguage.Translations[Texts_de.UcArticle_lblCashArticleName];
        public string EdtCashArticleName { get; set; } = string.Empty;

        public string LblDescription { get; set; } = App.svLanguage.Translations[Texts_de.UcArticle_lblDescription];
        public bool AbV65 {
            get
            {
                // Evaluated on every read from DataSet.SchankBenutzer through the rights helper;
                // no result is cached.
                return DataSet.SchankBenutzerRechtTranslationUtil.HasBenutzerSchankLizenzProdukt65Plus(DataSet.SchankBenutzer);
            }
        }
        public string EdtDescription { get; set; } = string.Empty;
        public string LblPrice1InCent { get; set; } = App.svLanguage.Translations[Texts_de.UcArticle_lblPrice1InCent];
        /// <summary>
        /// Unlike the nullable decimal PLU values, the price is held as a string and starts empty
        /// rather than null.
        /// </summary>
        public string? NmPrice1InCent { get; set; } = string.Empty;
        #endregion
    }
}
