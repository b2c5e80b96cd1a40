using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Stammdaten;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// An article that no key uses, deleted from its type list.
    /// </summary>
    public class R3_ArtikelTests
    {
        [Fact]
        public Task UnusedArticle_DeletedFromItsTypeList_NoKeepsIt() => D3_MaskenFensterTests.Headless(async () =>
        {
            string datei = TestModuleFile.Create("r3loeschen");
            DataLoader loader = D3_Masken.Laden(datei);
            D3_MaskenFensterTests.Artikel(loader, 4801, "Saft", DrinkArticleTypeEnum.NOT_ASSIGNED);
            UcArticleViewModel vm = D3_Masken.Oeffnen<UcArticleViewModel>(FormConnectorEnum.ARTICLE_UNKNOWN, p => (p as DrinkArticle)?.Plu == 4801);

            Dialog.FesteAntwort = DialogErgebnis.Nein;
            await vm.LoeschenCommand.ExecuteAsync(null);
            Assert.NotNull(loader.GetDrinkArticleCtl().GetArticleByPlu(4801));
            Dialog.FesteAntwort = DialogErgebnis.Ja;
            await vm.LoeschenCommand.ExecuteAsync(null);
            Assert.Null(D3_Masken.NeuLaden(datei).GetDrinkArticleCtl().GetArticleByPlu(4801));
        });
    }
}
