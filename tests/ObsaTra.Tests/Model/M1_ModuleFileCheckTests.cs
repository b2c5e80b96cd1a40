using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Tests;

namespace ObsaTra.Tests.Model
{
    /// <summary>
    /// A new module file passes the program's check (DBCheck) after it is opened as the program
    /// opens it.
    /// </summary>
    public class M1_ModuleFileCheckTests
    {
        [Fact]
        public void NewModuleFile_PassesTheCheck()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("geprueft"));
            Assert.NotNull(loader);

            // As the program opens a file: the connections are opened and DBCheck repairs, then checks.
            DataLoaderFactory.Instance.OpenKonfigConnections();
            new DBCheck(loader).DoFix();
            DBCheckMessageContainer check = new DBCheckMessageContainer();
            new DBCheck(loader).DoCheck(check, false);
            Assert.False(check.HasErrorMessages(), string.Join(Environment.NewLine, check.ReportStringList()));
        }

        [Fact]
        public void StartKeyOnAButtonModule_IsDeleted_TheOtherKeysOfTheNodeStay()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("startkey"), 1);
            DataLoaderFactory.Instance.OpenKonfigConnections();
            CanNode buttons = new CanNode(1) { BusId = 5, Description = "Taster", Type = CanNodeTypeEnum.BUTTUN_MODULE };
            Assert.True(loader.GetCanNodeCtl().Insert(buttons));
            loader.GetCircuitBoardCtl().RebuildCircuitBoards();
            DrinkArticle article = loader.GetDrinkArticleCtl().InitNewSmartProduct();
            Assert.True(loader.GetDrinkArticleCtl().Alter(article));
            List<Key> keys = new List<int> { 1, 2, DataLoaderFactory.Instance.TaltanorBasicSettings.StartKeySequnce }.Select(nr =>
            {
                Key key = loader.GetKeyCtl().CreateNewKey(nr, buttons, KeyTypeEnum.MODULE);
                key.SetDrinkArticle(article);
                Assert.True(loader.GetKeyCtl().Insert(key));
                return key;
            }).ToList();

            // A button module is no display: its key on the start key position goes, the others stay.
            new DBCheck(loader).DoFix();

            Assert.Equal(new List<int> { keys[0].Id, keys[1].Id },
                loader.GetKeyCtl().GetReservoir().GetSmartProducts(1).Where(x => x.GetBusId() == 5).Select(x => x.Id).OrderBy(x => x).ToList());
        }
    }
}
