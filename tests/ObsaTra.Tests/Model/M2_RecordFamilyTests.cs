using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Tests.Model
{
    /// <summary>
    /// Each record family is saved through its controllers and factories into a module file made
    /// by the program, the file is packed and opened again, and the records read back equal what
    /// was saved.
    /// </summary>
    public class M2_RecordFamilyTests
    {
        private static DataLoader SaveAndReopen(string file)
        {
            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            DataLoader reopened = TestModuleFile.Open(file, 1);
            Assert.NotNull(reopened);
            return reopened;
        }

        private static DrinkArticle InsertArticle(DataLoader loader, string name, int plu)
        {
            DrinkArticleGroup group = loader.GetDrinkArticleGroupsCtl().CrtNextGroup(DrinkArticleGroupTypeEnum.POOL, name + " Gruppe");
            Assert.True(loader.GetDrinkArticleGroupsCtl().Insert(group));
            var article = new DrinkArticle
            {
                Name = name,
                Description = "0,3 l",
                ShortName1 = name,
                ShortName2 = "vom Fass",
                Plu = plu,
                PluRange = 2,
                CashArticleName = name + " 0,3",
                DefaultAmount = 300,
                Price1InCent = 350,
                Price2InCent = 380,
                Price3InCent = 400,
                Price4InCent = 420,
                DrinkArticleGroup = group
            };
            article.SetType(DrinkArticleTypeEnum.KNOWN);
            Assert.True(loader.GetDrinkArticleCtl().Insert(article));
            return article;
        }

        [Fact]
        public void ArticleWithItsGroupIsReadBackEqual()
        {
            string file = TestModuleFile.Create("m2-article");
            DataLoader loader = TestModuleFile.Open(file, 1);
            DrinkArticle article = InsertArticle(loader, "M2 Pils", 4711);
            DrinkArticle saved = DrinkArticle.Clone(loader.GetDrinkArticleCtl().GetReservoir().GetSmartProduct(article.DBKey, false));
            DrinkArticleGroup savedGroup = DrinkArticleGroup.Clone(loader.GetDrinkArticleGroupsCtl().GetReservoir().GetSmartProduct(article.DrinkArticleGroup.DBKey, false));

            DataLoader reopened = SaveAndReopen(file);

            DrinkArticle read = reopened.GetDrinkArticleCtl().GetReservoir().GetSmartProduct(saved.DBKey, false);
            Assert.Equal(saved, read);
            Assert.Equal(4711, read.Plu);
            Assert.Equal("vom Fass", read.ShortName2);
            Assert.Equal(savedGroup, reopened.GetDrinkArticleGroupsCtl().GetReservoir().GetSmartProduct(read.DrinkArticleGroup.DBKey, false));
        }

        [Fact]
        public void KeyWithItsArticleIsReadBackEqual()
        {
            string file = TestModuleFile.Create("m2-key");
            DataLoader loader = TestModuleFile.Open(file, 1);
            DrinkArticle article = InsertArticle(loader, "M2 Weizen", 4712);
            var keyCtl = loader.GetKeyCtl();
            Key key = keyCtl.CreateNewKey(5, loader.GetCanNodeCtl().GetMainModule(1), KeyTypeEnum.MODULE);
            key.Description = "M2 Taste";
            key.SetDrinkArticle(article);
            key.Pieces = 1;
            key.PriceGroup = 2;
            // Files from version 65 on price a key by its price group and have no price column.
            key.Price_Obsolte = int.MinValue;
            key.CreditAutomode = CreditAutomodeEnum.IMMEDIATELY;
            key.Restrictions = TastenfreigabeEnum.ALWAYS;
            key.StaffAllowed = true;
            key.TimeLimitationActive = true;
            key.TimeEnabled = "06:00";
            key.TimeDisabled = "22:30";
            key.ColorScheme = 3;
            key.DebitPermPauseMs = 1500;
            Assert.True(keyCtl.Insert(key));
            Key saved = Key.Clone(keyCtl.GetReservoir().GetSmartProduct(key.DBKey, false));

            DataLoader reopened = SaveAndReopen(file);

            Key read = reopened.GetKeyCtl().GetReservoir().GetSmartProduct(saved.DBKey, false);
            Assert.Equal(saved, read);
            Assert.Equal(1 | 4 | 8, read.ExtendedSettings);
            Assert.Equal(6 * 3600, read.GetTimeEnabled());
            Assert.Equal(saved.DrinkArticle, read.DrinkArticle);
        }

        [Fact]
        public void CanNodeWithItsSensorsIsReadBackEqual()
        {
            string file = TestModuleFile.Create("m2-cannode");
            DataLoader loader = TestModuleFile.Open(file, 1);
            var canNode = new CanNode(1) { BusId = 7, Description = "M2 Knoten", Type = CanNodeTypeEnum.DISPLAY_MODULE };
            Assert.True(loader.GetCanNodeCtl().Insert(canNode));
            var temperature = new CanSensor(canNode, 1, SensorTypeEnum.TEMPERATURE_KTY_81) { Text = "Kühlzelle", Info = "Raum 1" };
            var pressure = new CanSensor(canNode, 2, SensorTypeEnum.PRESSURE_HU_505_4) { Text = "CO2", Info = "Keller" };
            Assert.True(loader.GetCanSensorCtl().Insert(temperature));
            Assert.True(loader.GetCanSensorCtl().Insert(pressure));
            CanNode savedNode = CanNode.Clone(loader.GetCanNodeCtl().GetReservoir().GetSmartProduct(canNode.DBKey, false));
            CanSensor savedTemperature = CanSensor.Clone(loader.GetCanSensorCtl().GetReservoir().GetSmartProduct(temperature.DBKey, false));
            CanSensor savedPressure = CanSensor.Clone(loader.GetCanSensorCtl().GetReservoir().GetSmartProduct(pressure.DBKey, false));

            DataLoader reopened = SaveAndReopen(file);

            Assert.Equal(savedNode, reopened.GetCanNodeCtl().GetReservoir().GetSmartProduct(savedNode.DBKey, false));
            CanSensor readTemperature = reopened.GetCanSensorCtl().GetReservoir().GetSmartProduct(savedTemperature.DBKey, false);
            Assert.Equal(savedTemperature, readTemperature);
            Assert.Equal(savedPressure, reopened.GetCanSensorCtl().GetReservoir().GetSmartProduct(savedPressure.DBKey, false));
            Assert.Equal(7, readTemperature.BusId);
        }

        [Fact]
        public void UserWithItsGroupIsReadBackEqual()
        {
            string file = TestModuleFile.Create("m2-user");
            DataLoader loader = TestModuleFile.Open(file, 1);
            UserGroup group = UserGroup.Clone(loader.GetUserGroupCtl().GetReservoir().GetSmartProducts().First());
            group.TimeEnabled = 6 * 3600;
            group.TimeDisabled = 22 * 3600;
            group.LockGroup2 = true;
            Assert.True(loader.GetUserGroupCtl().Update(group, group.DBKey));
            var user = new User(4321) { CustomName = "M2 Kellner", Team = 2, PriceGroup = 3 };
            user.SetUserGroup(loader.GetUserGroupCtl().GetReservoir().GetSmartProduct(group.DBKey, false));
            Assert.True(loader.GetUserCtl().Insert(user));
            User saved = User.Clone(loader.GetUserCtl().GetReservoir().GetSmartProduct(user.DBKey, false));

            DataLoader reopened = SaveAndReopen(file);

            User read = reopened.GetUserCtl().GetReservoir().GetSmartProduct(saved.DBKey, false);
            Assert.Equal(saved, read);
            Assert.Equal(group, reopened.GetUserGroupCtl().GetReservoir().GetSmartProduct(read.UserGroup.DBKey, false));
        }
    }
}
