/*
 * Backs an article table mask. UcArticleTableViewModel exposes the row collection, localized
 * column headers and the current selection, while each ArtikelTabellenZeile reports its own text
 * edits through INotifyPropertyChanged. The rows come from DataSet.ArticleTabelleZeilen, which is
 * read once when the view model is created. After that, cell changes reach the view through each
 * row's PropertyChanged event, not through the view model.
 */
using ApiToolkitBase;

using Avalonia.Controls;

using ObsaTra.Model.Data;

using ObsaTra.Library;
using System.Collections.ObjectModel;
using System.ComponentModel;


namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public class UcArticleTableViewModel
        : UcMaskViewModel
    {
        #region Properties

       /// <summary>
       /// Takes the collection that DataSet.ArticleTabelleZeilen returns at construction. This
       /// setter raises no notification, so assigning another collection afterwards does not
       /// refresh a bound table.
       /// </summary>
       public ObservableCollection<ArtikelTabellenZeile> Zeilen { get; set; } = DataSet.ArticleTabelleZeilen;

        public string HdrPlu { get; set; } = App.svLanguage.Translations[Texts_de.UcArticleTable_hdrPlu];
        public string HdrDescription { get; set; } = App.svLanguage.Translations[Texts_de.UcArticleTable_hdrDescription];
        public string HdrCashArticleName { get; set; } = App.svLanguage.Translations[Texts_de.UcArticleTable_hdrCashArticleName];
        public string HdrShortName1 { get; set; } = App.svLanguage.Translations[Texts_de.UcArticleTable_hdrShortName1];
        public string HdrShortName2 { get; set; } = App.svLanguage.Translations[Texts_de.UcArticleTable_hdrShortName2];

        public string HdrInfo { get; set; } = App.svLanguage.Translations[Texts_de.UcArticleTable_hdrInfo];

        #endregion

        #region Properties
        /// <summary>
        /// A public field rather than a property, so it carries no change notification.
        /// </summary>
        public bool isPopPaneOpen;
        #endregion
        /// <summary>
        /// A plain auto-property: the selected row is stored, but nothing is notified when it
        /// changes.
        /// </summary>
        public ArtikelTabellenZeile? SelectedArtikel { get; set; }
    }

    public class ArtikelTabellenZeile : INotifyPropertyChanged
    {
        #region Member

        /// <summary>
        /// The backing fields start out null, so each getter returns null until its property has
        /// been set.
        /// </summary>
        private string plu;
        private string kuerzel;
        private string name;
        private string cashArticleName;
        private string shortName1;
        private string shortName2;

        private string info;

        #endregion

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name. When nothing is subscribed, the
        /// null-conditional call does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Member

        public string Plu
        {
            get { return plu; }
            set
            {
                // Notifies only on a real change, using string equality. On a new row, assigning
                // null raises nothing; assigning "4711" raises one Plu event; assigning "4711"
                // again raises none. Every other setter below follows the same pattern.
                if (value != plu)
                {
                    plu = value;
                    OnPropertyChanged(nameof(Plu));
                }
            }
        }

        public string Kuerzel
        {
            get { return kuerzel; }
            set
            {
                if (value != kuerzel)
                {
                    kuerzel = value;
                    OnPropertyChanged(nameof(Kuerzel));
                }
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (value != name)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string CashArticleName
        {
            get { return cashArticleName; }
            set
            {
                if (value != cashArticleName)
                {
                    cashArticleName = value;
                    OnPropertyChanged(nameof(CashArticleName));
                }
            }
        }

        public string ShortName1
        {
            get { return shortName1; }
            set
            {
                if (value != shortName1)
                {
                    shortName1 = value;
                    OnPropertyChanged(nameof(ShortName1));
                }
            }
        }

        public string ShortName2
        {
            get { return shortName2; }
            set
            {
                if (value != shortName2)
                {
                    shortName2 = value;
                    OnPropertyChanged(nameof(ShortName2));
                }
            }
        }

        public string Info
        {
            get { return info; }
            set
            {
                if (value != info)
                {
                    info = value;
                    OnPropertyChanged(nameof(Info));
                }
            }
        }

        #endregion
    }
}
