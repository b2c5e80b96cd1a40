/*
 * Shows drink articles as an editable grid. LoadData clones every drink article, ordered by Plu,
 * into a private working list and wraps each copy in a row whose text properties write straight
 * through to it. Edits arrive through ZelleSetzen or ZelleGeaendert and set the changed flag.
 * CheckData validates the working list and gives each row an error or ok icon name. SaveData
 * writes back only the articles the validator returns, and sorting rebuilds rows from the same
 * copies, so edits survive reordering.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Validater;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class ArtikelTabellenZeile : ObservableObject
    {
        public ArtikelTabellenZeile(DrinkArticle artikel)
        {
            // The row keeps a reference to the article rather than its own values, so its setters
            // change the working-list entry directly.
            Artikel = artikel;
        }

        public DrinkArticle Artikel { get; }

        public string Plu => Artikel.PluDescriptionShort;

        public string Name
        {
            get => Artikel.Name;
            set => Artikel.Name = value;
        }
        public string CashArticleName
        {
            get => Artikel.CashArticleName;
            set => Artikel.CashArticleName = value;
        }
        public string ShortName1
        {
            get => Artikel.ShortName1;
            set => Artikel.ShortName1 = value;
        }
        public string ShortName2
        {
            get => Artikel.ShortName2;
            set => Artikel.ShortName2 = value;
        }

        /// <summary>
        /// The generated Info property raises change notifications and holds the icon name that
        /// CheckData assigns.
        /// </summary>
        [ObservableProperty]
        private string? _info;
    }

    public class UcArticleTableViewModel : MaskeViewModel
    {
        /// <summary>
        /// Holds the results of DrinkArticle.Clone, so edits reach the controller only through
        /// SaveData.
        /// </summary>
        private readonly List<DrinkArticle> editDrinkArtikles = new();

        public ObservableCollection<ArtikelTabellenZeile> Zeilen { get; } = new();

        public override FussArt Fuss => FussArt.SpeichernAbbrechen;
        public override bool KopfSichtbar => false;

        private bool myDataChanged = false;

        public string HdrPlu => Ausgabetexte.Plu;
        public string HdrDescription => Ausgabetexte.Description;
        public string HdrCashArticleName => Ausgabetexte.CashArticleName;
        public string HdrShortName1 => Ausgabetexte.ShortName1;
        public string HdrShortName2 => Ausgabetexte.ShortName2;

        public string HdrInfo => Ausgabetexte.Info;

        protected override SmartProduct? LoadData()
        {
            editDrinkArtikles.Clear();
            // Reloading discards pending edits, so the changed flag starts over.
            myDataChanged = false;
            foreach (DrinkArticle artikel in GetDataLoader().GetDrinkArticleCtl().GetReservoir().GetSmartProducts().Where(x => x.IsDrinkArticle()).OrderBy(x => x.Plu))
            {
                editDrinkArtikles.Add(DrinkArticle.Clone(artikel));
            }

            FillKeysGrid(editDrinkArtikles);

            SpeichernSichtbar = true;
            AbbrechenSichtbar = true;

            // Returning null means no single product is selected for this table view.
            return null;
        }

        protected override void DisplayData()
        {
            CheckData(editDrinkArtikles, false);
        }

        private void FillKeysGrid(IEnumerable<DrinkArticle> liste)
        {
            Zeilen.Clear();

            foreach (DrinkArticle artikel in liste)
            {
                Zeilen.Add(new ArtikelTabellenZeile(artikel));
            }
        }

        public void ZelleGeaendert()
        {
            myDataChanged = true;
            DataChangedPruefen();
        }

        public void ZelleSetzen(int zeile, string feld, string wert)
        {
            // The property is looked up by name through reflection, so feld must match a row
            // property such as ShortName1. If the name is unknown, GetProperty yields null and
            // nothing is set, but the row is still flagged as changed.
            Zeilen[zeile].GetType().GetProperty(feld)?.SetValue(Zeilen[zeile], wert);
            ZelleGeaendert();
        }

        public string Ausschnitt(int n) 
            => string.Join(" | ", Zeilen.Take(n).Select(z => $"{z.Plu} {z.Name} {z.ShortName1} {z.Info}"));

        private bool orderDesc;

        public void Sortieren(int spalte)
        {
            // One toggle is shared by all columns. Sorting column 1 ascending and then clicking
            // column 2 sorts column 2 descending.
            orderDesc = !orderDesc;
            IEnumerable<DrinkArticle>? sortedList = spalte switch
            {
                0 => orderDesc ? editDrinkArtikles.OrderByDescending(x => x.Plu) : editDrinkArtikles.OrderBy(x => x.Plu),
                1 => orderDesc ? editDrinkArtikles.OrderByDescending(x => x.Name) : editDrinkArtikles.OrderBy(x => x.Name),
                2 => orderDesc ? editDrinkArtikles.OrderByDescending(x => x.CashArticleName) : editDrinkArtikles.OrderBy(x => x.CashArticleName),
                3 => orderDesc ? editDrinkArtikles.OrderByDescending(x => x.ShortName1) : editDrinkArtikles.OrderBy(x => x.ShortName1),
                4 => orderDesc ? editDrinkArtikles.OrderByDescending(x => x.ShortName2) : editDrinkArtikles.OrderBy(x => x.ShortName2),
                _ => null
            };
            // An unknown column index leaves the rows unchanged but still revalidates them.
            if (sortedList != null)
            {
                FillKeysGrid(sortedList.ToList());
            }

            CheckData(editDrinkArtikles, false);
        }

        private void CheckData(List<DrinkArticle> liste, bool showMessage)
        {
            TaltanorMessageContainer cont = new("Drinkarticle");
            List<DrinkArticle> validated = new DrinkArticleValidator().Validate(liste, cont);

            bool myChanged = false;
            foreach (ArtikelTabellenZeile z in Zeilen)
            {
                // Rows are matched to validated articles by DBKey, so a row whose article the
                // validator dropped gets the error icon.
                if (validated.Find(x => x.DBKey.Equals(z.Artikel.DBKey)) == null)
                {
                    z.Info = "Error_On_16px";
                    myChanged = true;
                }
                else
                {
                    z.Info = "Ok_On_16px";
                }
            }

            if (showMessage && cont.HasErrorOrWarning())
            {
                Dialog.ZeigeAsync(cont.GetMessageErrorWarning(false, 5), Ausgabetexte.ShowNotice,
                    DialogKnoepfe.Ok);
            }
            // A failed row also sets the changed flag; an earlier edit flag set by ZelleGeaendert
            // is kept.
            myDataChanged = myDataChanged || myChanged;
        }

        public override bool DataChanged() => myDataChanged;

        protected override void UpdateData()
        {
        }

        /// <summary>
        /// Validation here only updates icons and may show a notice; it never blocks the save.
        /// </summary>
        protected override bool DataValid()
        {
            CheckData(editDrinkArtikles, true);
            return true;
        }

        public override bool SaveData()
        {
            TaltanorMessageContainer cont = new("Drinkarticle");
            // Only articles that pass validation are written; invalid ones are skipped without a
            // separate message.
            foreach (DrinkArticle artikel in new DrinkArticleValidator().Validate(editDrinkArtikles, cont))
            {
                GetDataLoader().GetDrinkArticleCtl().Update(artikel, artikel.DBKey);
            }
            // The flag is cleared before revalidating, so rows that still fail set it again right
            // away.
            myDataChanged = false;
            CheckData(editDrinkArtikles, true);
            return true;
        }
    }
}
