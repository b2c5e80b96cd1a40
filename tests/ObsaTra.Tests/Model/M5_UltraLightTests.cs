using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.Export;
using ObsaTra.Model.UltraLight;

namespace ObsaTra.Tests.Model
{
    /// <summary>
    /// The display layouts of a module: pages with their cells, and a key laid out in a cell.
    /// </summary>
    public class M5_UltraLightTests
    {
        [Fact]
        public void LayoutOfAModuleHasNumberedCellsAndAKeyIsLaidOutInACell()
        {
            TestModuleFile.Open(TestModuleFile.Create("m5layout"));
            short moduleNr = DataLoaderFactory.Instance.GetActiveModuleNr();
            var ultraLightCtl = new UltraLightCtl();

            // A module without a stored layout gets the default one, which is stored with it.
            UltraLightLayout layout = ultraLightCtl.CreateLayout(moduleNr);
            List<UltraLightCell> keyCells = layout.KeysPageTemplate.Cells;
            Assert.NotEmpty(keyCells);
            List<int> indexes = layout.GetPages(true).SelectMany(p => p.Cells).Select(c => c.Index).ToList();
            Assert.Equal(Enumerable.Range(1, indexes.Count), indexes);
            Assert.False(string.IsNullOrEmpty(DataLoaderFactory.Instance.GetActModule().MainViewLayout));
            UltraLightLayout reloaded = ultraLightCtl.CreateLayout(moduleNr);
            Assert.Equal(keyCells.Select(c => (c.LP, c.TP, c.WP, c.R)), reloaded.KeysPageTemplate.Cells.Select(c => (c.LP, c.TP, c.WP, c.R)));

            var article = new DrinkArticle(1) { Name = "Pils vom Fass" };
            var key = new Key(moduleNr, 1) { Description = "Theke" };
            key.SetDrinkArticle(article);
            keyCells[0].WP = 100;
            var renderer = new UltralightRendererT3(key, keyCells[0], 120, 90, false, null);

            // A wide cell shows the article name on top, the key text in the middle and the first
            // word of the name below; Qt5 displays show the name split over the lines instead.
            string[] expected = UltraLightCtl.GetModul(moduleNr).SupportsQT5()
                ? new[] { "Pils", "vom Fass", "Theke" }
                : new[] { "Pils vom Fass", "Theke", "Pils" };
            Assert.Equal(expected, new[] { renderer.TextLineTop.Text, renderer.TextLineMid.Text, renderer.TextLineButton.Text });
            Assert.True(renderer.TextLineTop.PosY > renderer.TextLineMid.PosY);
            Assert.True(renderer.TextLineMid.PosY > renderer.TextLineButton.PosY);
            Assert.Equal(120 - 2 * renderer.Border, renderer.TextLineMid.Width);
        }

        [Fact]
        public void KeysSplitToPages_AFirstPageWithoutCells_LeavesTheOtherPagesTheirOwnKeys()
        {
            UltraLightPage leer = new UltraLightPage(480, 800);
            UltraLightPage zwei = new UltraLightPage(480, 800);
            zwei.Cells.AddRange(new[] { new UltraLightCell(), new UltraLightCell() });
            UltraLightPage standard = new UltraLightPage(480, 800);
            standard.Cells.AddRange(new[] { new UltraLightCell(), new UltraLightCell(), new UltraLightCell() });
            List<Key> tasten = Enumerable.Range(1, 4).Select(i => new Key(1, i)).ToList();

            var seiten = UltralightTools.SplitToPages(tasten, new List<UltraLightPage> { leer, zwei }, standard);

            Assert.Equal(new[] { leer, zwei, standard }, seiten.Select(s => s.Key));
            Assert.Equal(new[] { 0, 2, 2 }, seiten.Select(s => s.Value.Count));
            Assert.Equal(new[] { 1, 2 }, seiten[1].Value.Select(k => k.Id));
        }
    }
}
