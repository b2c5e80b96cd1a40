using System.Data.SQLite;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Tests;

namespace ObsaTra.Tests.Model
{
    /// <summary>
    /// The module-file jobs of the model core: create a new file and open it, upgrade an older one,
    /// and the error paths of opening a file that is too new or too old.
    /// </summary>
    public class M1_ModuleFileTests
    {
        private static string TempFolder => DataLoaderFactory.Instance.GetTempFolder();

        /// <summary>
        /// Changes the opened file in its temp folder and packs it as a new module file.
        /// </summary>
        private static string Rewrite(string newFile, string globalSql, string moduleSql = null)
        {
            string folder = TempFolder;
            DataLoaderFactory.Instance.CloseKonfigConnections();
            Execute(Path.Combine(folder, "ConfigGlobal.sqlite"), globalSql);
            if (moduleSql != null)
            {
                Execute(Path.Combine(folder, DBUtilities.GetModuleName(1)), moduleSql);
            }
            Assert.True(FileUtilities.CreateTarBZip2(folder, newFile, new List<string>()));
            return newFile;
        }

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
        public void NewModuleFile_OpensInTheCurrentVersion()
        {
            string file = TestModuleFile.Create("neu", 2);

            Assert.EndsWith(".66.taltanor", file);
            DataLoader loader = TestModuleFile.Open(file);
            Assert.NotNull(loader);
            Assert.False(loader.ErrorOpeningFile);
            Assert.Equal(66, loader.GetMajorVersion());
            Assert.Equal(new List<short> { 1, 2 }, DataLoaderFactory.Instance.GetModuls().Select(m => m.Number).ToList());
            Assert.NotNull(loader.GetModuleCtl().GetModule(2));
            // Every table of the new file reads: a failing read sets ErrorOpeningFile.
            Assert.NotEmpty(loader.GetAllCtl());
            Assert.False(loader.ErrorOpeningFile);
        }

        [Fact]
        public void OlderModuleFile_IsUpgradedByTheUpdateScriptAndTheVersionedDataLoader()
        {
            string file = TestModuleFile.Create("alt");
            Assert.NotNull(TestModuleFile.Open(file));
            string oldFile = Rewrite(Path.Combine(Path.GetDirectoryName(file), "alt.65.taltanor"),
                "UPDATE KeyValueStore SET value='65.0.0' WHERE key='obsaTraVersion'",
                "DROP TABLE BaseLoadSwitchers");

            DataLoader oldLoader = TestModuleFile.Open(oldFile);
            Assert.Equal(65, oldLoader.GetMajorVersion());
            List<string> versions = new DBUpdate().GetAvalableUpdateVersions(DBUtilities.GetMaxSupportedMainDBVersion());
            Assert.Equal(new List<string> { "66.x.x" }, versions);

            DataLoaderFactory.Instance.CloseKonfigConnections();
            Assert.True(new DBUpdate().Update(ObsaTraConfig.Instance.GetDBUpdateScriptPath(), DataLoaderFactory.Instance.GetVersion(true), versions[0]));
            string newFile = FileUtilities.SetTaltanorExtension(FileUtilities.RemoveVersion(oldFile, "65"), versions[0]);
            Assert.True(DataLoaderFactory.Instance.PackTempDataBaseAsNewTarFile(newFile));

            DataLoader newLoader = TestModuleFile.Open(newFile);
            Assert.Equal(66, newLoader.GetMajorVersion());
            Assert.True(DBUtilities.TableExists(DBUtilities.GetModuleName(1), "BaseLoadSwitchers", DbId.CONFIG_MODULE, TempFolder));
            Assert.NotNull(newLoader.GetBaseLoadSwitcherCtl());
            Assert.False(newLoader.ErrorOpeningFile);
        }

        [Fact]
        public void UpdateFromAVersionOlderThanTheUpdateTable_IsRefused()
        {
            Assert.NotNull(TestModuleFile.Open(TestModuleFile.Create("uralt")));
            DataLoaderFactory.Instance.CloseKonfigConnections();

            // 25 comes before the first entry of the update table: no script runs, so nothing is upgraded.
            Assert.False(new DBUpdate().Update(ObsaTraConfig.Instance.GetDBUpdateScriptPath(), "25.0.0", "66.x.x"));
        }

        [Fact]
        public void ModuleFileWithoutTheInflowRateColumn_GetsItWhenOpened()
        {
            string file = TestModuleFile.Create("zulauf");
            DataLoader first = TestModuleFile.Open(file, 1);
            Assert.True(first.GetCanNodeCtl().Insert(new CanNode(1) { BusId = 7, Description = "Reinigung", Type = CanNodeTypeEnum.CLEANE_REQUIPMENT }));
            // A cleaner configured before the column came: its row has no inflow rate yet.
            string without = Rewrite(Path.Combine(Path.GetDirectoryName(file), "zulauf2.66.taltanor"),
                "SELECT 1", "ALTER TABLE AutoCleanerConfig DROP COLUMN inflowRateL10; "
                + "INSERT INTO AutoCleanerConfig (canNodeId, lyeType) SELECT id, 0 FROM CanNodes WHERE busId = 7");

            DataLoader loader = TestModuleFile.Open(without);
            Assert.True(DBUtilities.FieldExist(DBUtilities.GetModuleName(1), "AutoCleanerConfig", "inflowRateL10", DbId.CONFIG_MODULE, TempFolder));
            Assert.False(loader.ErrorOpeningFile);
        }

        [Fact]
        public void NewerFile_OpensWithTheNewestLoaderAndAWarning_OlderThanSupported_HasToBeConverted()
        {
            string file = TestModuleFile.Create("version");
            Assert.NotNull(TestModuleFile.Open(file));
            string newer = Rewrite(Path.Combine(TestModuleFile.Folder, "files", "version.70.taltanor"),
                "UPDATE KeyValueStore SET value='70.0.0' WHERE key='obsaTraVersion'");
            DataLoader newerLoader = TestModuleFile.Open(newer);
            Assert.IsAssignableFrom<DataLoader66>(newerLoader);
            Assert.True(newerLoader.TaltanorMessageContainer.HasWarning());

            string older = Rewrite(Path.Combine(TestModuleFile.Folder, "files", "version.44.taltanor"),
                "UPDATE KeyValueStore SET value='44.0.0' WHERE key='obsaTraVersion'");
            DataLoader olderLoader = TestModuleFile.Open(older);
            Assert.True(olderLoader.DataHasToBeConverted);
            Assert.True(olderLoader.TaltanorMessageContainer.HasError());
        }

        [Fact]
        public void NewModuleFile_HoldsTheVersion66ColumnsAndAFlowCounterTemplate()
        {
            string file = TestModuleFile.Create("spalten");
            DataLoader loader = TestModuleFile.Open(file, 1);
            Assert.NotNull(loader.GetFlowCounterTemplateCtl().GetDefaultTemplate());
            var canNode = new CanNode(1) { BusId = 5, Description = "M1 Knoten", Type = CanNodeTypeEnum.DISPLAY_MODULE };
            Assert.True(loader.GetCanNodeCtl().Insert(canNode));
            var valve = new Valve(canNode, 1) { Name = "M1 Ventil", MixRatio = 0.5, LeverToKeyNum = 3 };
            Assert.True(loader.GetValveCtl().Insert(valve));
            var scaleDoor = new ScaleDoor(1) { Description = "M1 Tür" };
            scaleDoor.SetLockDisplayLock(new LockDisplayLock(1, LockTypeEnum.LOCK_TYPE_ONBOARD, 0));
            scaleDoor.SetValve(valve);
            scaleDoor.SetActive(true);
            Assert.True(loader.GetScaleDoorCtl().Insert(scaleDoor));

            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            DataLoader reopened = TestModuleFile.Open(file, 1);

            Valve readValve = reopened.GetValveCtl().GetReservoir().GetSmartProduct(valve.DBKey, false);
            Assert.Equal(3, readValve.LeverToKeyNum);
            Assert.Equal(0.5, readValve.MixRatio);
            Assert.True(reopened.GetScaleDoorCtl().GetReservoir().GetSmartProduct(scaleDoor.DBKey, false).IsActive);
        }
    }
}
