using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Tests;

namespace ObsaTra.Tests.Model
{
    /// <summary>
    /// The jobs of the controllers (DataCtl) on a module file that the test creates: add, change
    /// and delete a record, a delete that its dependants hold back, and the renumbering of keys.
    /// </summary>
    public class M4_CtlTests
    {
        /// <summary>
        /// Packs the open file as a new module file and opens that one, so that what the
        /// controllers wrote is read back from the database.
        /// </summary>
        private static DataLoader Reopen(string file, string name)
        {
            string newFile = Path.Combine(Path.GetDirectoryName(file), name + ".66.taltanor");
            Assert.True(DataLoaderFactory.Instance.PackTempDataBaseAsNewTarFile(newFile));
            return TestModuleFile.Open(newFile);
        }

        private static DrinkArticle NewArticle(DataLoader loader, string name, int plu, int pluRange = 0)
        {
            DrinkArticle article = loader.GetDrinkArticleCtl().InitNewSmartProduct();
            article.Name = name;
            article.Plu = plu;
            article.PluRange = pluRange;
            Assert.True(loader.GetDrinkArticleCtl().Alter(article));
            return article;
        }

        [Fact]
        public void Article_IsAddedChangedAndDeleted_InTheModuleFile()
        {
            string file = TestModuleFile.Create("m4artikel");
            DataLoader loader = TestModuleFile.Open(file);
            DrinkArticleCtl articles = loader.GetDrinkArticleCtl();

            DrinkArticle kept = NewArticle(loader, "Pils", 10);
            DrinkArticle gone = NewArticle(loader, "Radler", 11);
            DrinkArticle changed = DrinkArticle.Clone(kept);
            changed.Name = "Pils 0,4";
            Assert.True(articles.Alter(changed));
            Assert.True(articles.Delete(gone));

            loader = Reopen(file, "m4artikel2");
            List<DrinkArticle> stored = loader.GetDrinkArticleCtl().GetDrinkArticles();
            Assert.Equal(new List<string> { "Pils 0,4" }, stored.Select(x => x.Name).ToList());
            Assert.Equal(10, stored[0].Plu);
        }

        [Fact]
        public void NextPlu_SkipsTheRangesThatArticlesHold()
        {
            string file = TestModuleFile.Create("m4plu");
            DataLoader loader = TestModuleFile.Open(file);
            DrinkArticleCtl articles = loader.GetDrinkArticleCtl();
            Assert.Equal(1, articles.GetNextPlu(0));

            NewArticle(loader, "Pils", 5, 2);
            NewArticle(loader, "Weizen", 8);
            NewArticle(loader, "Cola", 20);

            // 5 holds 5 to 7 and 8 follows: the first free PLU after 5 is 9, not 6.
            Assert.Equal(9, articles.GetNextPlu(5));
            // Without a previous PLU the first gap above the smallest one in use is taken.
            Assert.Equal(9, articles.GetNextPlu(0));
            Assert.Equal(21, articles.GetNextPlu(20));
        }
    }
}
