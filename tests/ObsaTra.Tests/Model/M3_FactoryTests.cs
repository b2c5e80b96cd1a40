using System.Data;
using System.Data.SQLite;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Tests.Model
{
    /// <summary>
    /// The jobs of the factories and initializers: a new module file gets its first data through
    /// the initializers and reads it back; an older file is read through its versioned factory;
    /// a missing column and a NULL field on the way.
    /// </summary>
    public class M3_FactoryTests
    {
        private static void Execute(string databaseFile, string sql)
        {
            using SQLiteConnection connection = new SQLiteConnection(DBUtilities.CrtConnectionString(Path.GetDirectoryName(databaseFile), Path.GetFileName(databaseFile)));
            connection.Open();
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
            connection.Close();
        }

        [Fact]
        public void NewModuleFile_NewArticlesGetTheirFirstDataThroughTheInitializers_AndAreReadBack()
        {
            string file = TestModuleFile.Create("m3neu");
            DataLoader loader = TestModuleFile.Open(file);
            DataLoaderFactory.Instance.OpenKonfigConnections();
            Assert.Equal("Modul 1", loader.GetModuleCtl().GetModule(1).Name);

            DrinkArticleCtl articles = loader.GetDrinkArticleCtl();
            DrinkArticle first = articles.InitNewSmartProduct();
            Assert.Equal("New", first.Name);
            Assert.Equal(DrinkArticleTypeEnum.NOT_ASSIGNED, first.Type);
            first.Name = "Pils";
            Assert.True(articles.Alter(first));
            int firstPlu = first.Plu;
            // The second article copies the first one, now the template, as a new article with
            // the next free PLU.
            DrinkArticle second = articles.InitNewSmartProduct();
            Assert.Equal("Pils", second.Name);
            Assert.Equal(firstPlu + 1, second.Plu);
            Assert.True(articles.Alter(second));

            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoader reopened = TestModuleFile.Open(file);
            List<DrinkArticle> read = reopened.GetDrinkArticleCtl().GetReservoir().GetSmartProducts();
            Assert.Equal(new List<int> { firstPlu, firstPlu + 1 }, read.Select(a => a.Plu).OrderBy(p => p).ToList());
            Assert.All(read, a => Assert.Equal("Pils", a.Name));
        }

        [Fact]
        public void OlderModuleFile_IsReadThroughItsVersionedFactory_AMissingColumnStopsTheNewerOne()
        {
            string file = TestModuleFile.Create("m3alt");
            Assert.NotNull(TestModuleFile.Open(file));
            string folder = DataLoaderFactory.Instance.GetTempFolder();
            DataLoaderFactory.Instance.CloseKonfigConnections();
            // The Module table as version 65 has it: without the columns that 66 added; the
            // screen-off time is NULL, so it falls back to twice the screen-saver time.
            Execute(Path.Combine(folder, "ConfigGlobal.sqlite"), "UPDATE KeyValueStore SET value='65.0.0' WHERE key='obsaTraVersion'");
            Execute(Path.Combine(folder, DBUtilities.GetModuleName(1)),
                "ALTER TABLE Module DROP COLUMN poolCleaningDefaultEnabled; ALTER TABLE Module DROP COLUMN displayMode; "
                + "UPDATE Module SET selfServiceTimeoutSeconds=77, screenSaverTimeoutMinutes=5, screenOffTimeoutMinutes=NULL");
            string oldFile = Path.Combine(Path.GetDirectoryName(file), "m3alt.65.taltanor");
            Assert.True(FileUtilities.CreateTarBZip2(folder, oldFile, new List<string>()));

            DataLoader loader = TestModuleFile.Open(oldFile);
            Assert.Equal(65, loader.GetMajorVersion());
            Module module = loader.GetModuleCtl().GetModule(1);
            Assert.Equal(77, module.SelfServiceTimeoutSeconds);
            Assert.Equal(10, module.ScreenOffTimeoutMinutes);

            ModuleFactory newer = new DataFactory(66).CrtModuleFactory();
            ModuleCtl moduleCtl = new ModuleCtl(newer, new ModulReservoir(new List<short> { 1 }));
            DataException missing = Assert.Throws<DataException>(() => newer.LoadData(moduleCtl, DataLoaderFactory.Instance.GetConnection(DbId.CONFIG_MODULE, 1)));
            Assert.Contains("POOLCLEANINGDEFAULTENABLED", missing.Message, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void NewPressureController_TakesBothSaturationPointsFromTheCo2Table()
        {
            TestModuleFile.Open(TestModuleFile.Create("m3druck"));
            PressureController controller = new PressureController(DataLoaderFactory.Instance.GetActiveModuleNr());
            InitDataManager.Instance.InitSmartProduct(controller);
            // 6.2 g/l CO2: 1.11 bar at 2 degrees and 2.79 bar at 20 degrees.
            Assert.Equal((2, 1110, 20, 2790), (controller.SaturationPress1Degrees, controller.SaturationPress1Mbar, controller.SaturationPress2Degrees, controller.SaturationPress2Mbar));
        }

        private static List<string> Rows(short moduleNr, string sql)
        {
            List<string> rows = new List<string>();
            using SQLiteCommand command = new SQLiteCommand(sql, DataLoaderFactory.Instance.GetConnection(DbId.CONFIG_MODULE, moduleNr).SQLiteConnection);
            using SQLiteDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
            }
            return rows;
        }

        [Fact]
        public void CashTicketPrinterLink_IsStoredWithTheIdsOfCashAndPrinter_AndDeletedByThem()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("m3bondrucker"));
            short moduleNr = DataLoaderFactory.Instance.GetActiveModuleNr();
            CashTicketPrinter link = new CashTicketPrinter(moduleNr) { CashIp = "10.0.0.7" };
            link.SetCash(new Cash(moduleNr) { Id = 3 });
            link.SetPrinter(new Printer(moduleNr) { Id = 5 });

            Assert.True(loader.GetCashTicketPrinterCtl().Alter(link));
            Assert.Equal(new List<string> { "3|10.0.0.7|5" }, Rows(moduleNr, "SELECT cashId, cashIp, printerId FROM CashTicketPrinters"));
            Assert.True(loader.GetCashTicketPrinterCtl().Delete(link));
            Assert.Empty(Rows(moduleNr, "SELECT * FROM CashTicketPrinters"));
        }

        [Fact]
        public void SelfservicePoint_KeepsItsLockWhenAddedAndWhenUpdated()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("m3selbstbedienung"));
            short moduleNr = DataLoaderFactory.Instance.GetActiveModuleNr();
            SelfservicePoint point = new SelfservicePoint(moduleNr);
            point.SetLockDisplayLock(new LockDisplayLock(moduleNr, LockTypeEnum.LOCK_TYPE_ONBOARD, 2));

            Assert.True(loader.GetSelfservicePointCtl().Alter(point, point.DBKey));
            Assert.Equal(new List<string> { "0|2" }, Rows(moduleNr, "SELECT lockType, lockIndex FROM SelfservicePoints"));
            point.SetLockDisplayLock(new LockDisplayLock(moduleNr, LockTypeEnum.LOCK_TYPE_RELATED_CAN_DISPLAY, 5));
            Assert.True(loader.GetSelfservicePointCtl().Alter(point, point.DBKey));
            Assert.Equal(new List<string> { "2|5" }, Rows(moduleNr, "SELECT lockType, lockIndex FROM SelfservicePoints"));
        }
    }
}
