using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Components;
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
        public void ModuleBasicSettings_AreSavedWithTheGlobalCloudSetting()
        {
            string file = TestModuleFile.Create("m4modul", 2);
            DataLoader loader = TestModuleFile.Open(file);
            ModuleCtl modules = loader.GetModuleCtl();
            Module module = Module.Clone(modules.GetModule(2));
            module.Name = "Terrasse";
            module.Timezone = "Europe/Vienna";
            Assert.Contains("Europe/Vienna", modules.GetTimeZones());

            Assert.True(modules.SaveBasicSettings(module, DBKey.Clone(module.DBKey), null, CloudSynchronisationEnum.CLOUD_SYNC_MODE_EVERYTHING, null));

            loader = Reopen(file, "m4modul2");
            Assert.Equal("Terrasse", loader.GetModuleCtl().GetModule(2).Name);
            Assert.Equal("Europe/Vienna", loader.GetModuleCtl().GetModule(2).Timezone);
            Assert.NotEqual("Terrasse", loader.GetModuleCtl().GetModule(1).Name);
            Assert.Equal(CloudSynchronisationEnum.CLOUD_SYNC_MODE_EVERYTHING, loader.GetGlobalSettingsCtl().GetGetGlobalSettings(true).CloudSynchronisation);
            Assert.Null(loader.GetModuleCtl().GetModule(3));
        }

        private static Printer NewPrinter(DataLoader loader, short moduleNr, string description)
        {
            Printer printer = new Printer(moduleNr) { Description = description };
            printer.SetInterface(DeviceInterface.ForSerial(SerialInterface.CreateDefault(moduleNr, InterfaceBaseTypeEnum.SERIAL_ONBOARD, (int)SerialInterfacePortEnum.COM2)));
            Assert.True(loader.GetPrinterCtl().Save(printer, true));
            return printer;
        }

        [Fact]
        public void SerialInterface_IsKeptWhileAPrinterStillUsesIt()
        {
            string file = TestModuleFile.Create("m4drucker");
            DataLoader loader = TestModuleFile.Open(file);
            short moduleNr = DataLoaderFactory.Instance.GetActiveModuleNr();
            SerialInterfaceCtl serials = loader.GetSerialInterfaceCtl();
            Printer first = NewPrinter(loader, moduleNr, "Theke");
            Printer second = NewPrinter(loader, moduleNr, "Kueche");
            SerialInterface shared = serials.GetInterfaceOrNull(moduleNr, InterfaceBaseTypeEnum.SERIAL_ONBOARD, (int)SerialInterfacePortEnum.COM2);
            Assert.NotNull(shared);

            // Both printers use the interface: deleting it directly is refused.
            Assert.False(serials.Delete(shared));
            Assert.True(loader.GetPrinterCtl().Delete(first));
            Assert.NotNull(serials.GetInterfaceOrNull(moduleNr, InterfaceBaseTypeEnum.SERIAL_ONBOARD, (int)SerialInterfacePortEnum.COM2));
            // The last user gone, the interface goes with it.
            Assert.True(loader.GetPrinterCtl().Delete(second));
            Assert.Null(serials.GetInterfaceOrNull(moduleNr, InterfaceBaseTypeEnum.SERIAL_ONBOARD, (int)SerialInterfacePortEnum.COM2));

            loader = Reopen(file, "m4drucker2");
            Assert.Empty(loader.GetPrinterCtl().GetReservoir().GetSmartProducts(moduleNr));
            Assert.Empty(loader.GetSerialInterfaceCtl().GetReservoir().GetSmartProducts(moduleNr));
        }

        private static Key NewModuleKey(DataLoader loader, CanNode mainModule, int sequenceNumber, DrinkArticle article)
        {
            Key key = loader.GetKeyCtl().CreateNewKey(sequenceNumber, mainModule, KeyTypeEnum.MODULE);
            key.SetDrinkArticle(article);
            Assert.True(loader.GetKeyCtl().Insert(key));
            return key;
        }

        [Fact]
        public void KeyNumber_ChangedToAnOccupiedPosition_SwapsTheTwoKeys()
        {
            string file = TestModuleFile.Create("m4tasten");
            DataLoader loader = TestModuleFile.Open(file);
            short moduleNr = DataLoaderFactory.Instance.GetActiveModuleNr();
            KeyCtl keys = loader.GetKeyCtl();
            CanNode mainModule = loader.GetCanNodeCtl().GetMainModule(moduleNr);
            DrinkArticle article = NewArticle(loader, "Pils", 10);
            Key first = NewModuleKey(loader, mainModule, 1, article);
            Key second = NewModuleKey(loader, mainModule, 2, article);
            Assert.Equal(3, keys.GetNextAvailableSequenceNumber(moduleNr, mainModule, new[] { KeyTypeEnum.MODULE }));
            // A wished number is taken while free; a taken one gives the next free number above it.
            Assert.Equal(5, keys.GetNextAvailableSequenceNumber(moduleNr, mainModule, new[] { KeyTypeEnum.MODULE }, 5));
            Assert.Equal(3, keys.GetNextAvailableSequenceNumber(moduleNr, mainModule, new[] { KeyTypeEnum.MODULE }, 1));

            // Nothing to do while the number stays.
            Assert.Equal(SequenceChangeOutcome.NOTHING_TO_DO, keys.ResolveSequenceNumberChange(Key.Clone(first), first).Outcome);
            Key moved = Key.Clone(first);
            moved.SequenceNumber = 2;
            // Two keys on the target position: it is not clear which one to swap, nothing is written.
            Key duplicate = NewModuleKey(loader, mainModule, 2, article);
            SequenceChangeResult refused = keys.ResolveSequenceNumberChange(moved, first);
            Assert.Equal(SequenceChangeOutcome.LOOKUP_FAILED, refused.Outcome);
            Assert.True(refused.Failed);
            Assert.Equal(1, first.SequenceNumber);
            Assert.True(keys.Delete(duplicate));

            SequenceChangeResult result = keys.ResolveSequenceNumberChange(moved, first);

            Assert.Equal(SequenceChangeOutcome.SWAPPED, result.Outcome);
            Assert.False(result.Failed);
            loader = Reopen(file, "m4tasten2");
            List<Key> stored = loader.GetKeyCtl().GetReservoir().GetSmartProducts(moduleNr);
            Assert.Equal(2, stored.Single(x => x.Id == first.Id).SequenceNumber);
            Assert.Equal(1, stored.Single(x => x.Id == second.Id).SequenceNumber);
        }

        [Fact]
        public void ScaleSensorAndKey_WithoutDoorNodeOrArticle_AreInsertedAndReadBack()
        {
            string file = TestModuleFile.Create("m4ohne");
            DataLoader loader = TestModuleFile.Open(file);
            short moduleNr = DataLoaderFactory.Instance.GetActiveModuleNr();
            CanNode mainModule = loader.GetCanNodeCtl().GetMainModule(moduleNr);
            // As the updates do, the inserts store NULL for the missing door and node and article 0.
            Assert.True(loader.GetScaleCtl().Insert(new Scale(mainModule, 1) { Name = "Ohne Tuer" }));
            Assert.True(loader.GetCanSensorCtl().Insert(new CanSensor(moduleNr, int.MinValue) { Text = "Ohne Knoten" }));
            Key key = loader.GetKeyCtl().CreateNewKey(1, mainModule, KeyTypeEnum.MODULE);
            Assert.True(loader.GetKeyCtl().Insert(key));

            loader = Reopen(file, "m4ohne2");
            Assert.Equal("Ohne Tuer", Assert.Single(loader.GetScaleCtl().GetReservoir().GetSmartProducts(moduleNr)).Name);
            Assert.Single(loader.GetCanSensorCtl().GetReservoir().GetSmartProducts(moduleNr), x => x.Text == "Ohne Knoten");
            Assert.Null(loader.GetKeyCtl().GetReservoir().GetSmartProducts(moduleNr).Single(x => x.Id == key.Id).DrinkArticle);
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

        [Fact]
        public void NextPlu_AfterAnArticleWithoutRange_IsTheNextNumber()
        {
            string file = TestModuleFile.Create("m4pluohne");
            DataLoader loader = TestModuleFile.Open(file);
            // int.MinValue is the article's marker for "no range".
            NewArticle(loader, "Wasser", 30, int.MinValue);

            Assert.Equal(31, loader.GetDrinkArticleCtl().GetNextPlu(30));
        }

        [Fact]
        public void RcdArticle_KeyMarkedForDeletion_SavesNoFollowCredit()
        {
            string file = TestModuleFile.Create("m4rcd");
            DataLoader loader = TestModuleFile.Open(file);
            short moduleNr = DataLoaderFactory.Instance.GetActiveModuleNr();
            DrinkArticle pils = NewArticle(loader, "Pils", 10);
            DrinkArticle cola = NewArticle(loader, "Cola", 11);
            RcdArticle rcdArticle = loader.GetRcdArticleCtl().CreateRcdArticle(moduleNr);
            RcdProductKey key = new RcdProductKey(moduleNr);
            key.SetDrinkArticle(pils);
            rcdArticle.AddRctProductKey(key);
            // The key is deleted, then a follow credit is still added to it.
            key.DeleteMeFlag = true;
            key.AddFollowCredit(cola);

            Assert.True(loader.GetRcdArticleCtl().Update(rcdArticle, null));

            Assert.Empty(loader.GetDedicatedArticleCtl().GetDedicatedArticles(moduleNr, cola, loader.GetDedicatedArticleCtl().GetReservoir()));
        }

        [Fact]
        public void ForecastDrinkArticleGroup_KeepsAProductGroupOfAnArticleWithoutDrinkGroup()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("m4prognose"));
            DrinkArticleGroup productGroup = new DrinkArticleGroup { Type = DrinkArticleGroupTypeEnum.PRODUCT, Name = "Bier", Number = 7 };
            Assert.True(loader.GetDrinkArticleGroupsCtl().Insert(productGroup));
            DrinkArticle article = NewArticle(loader, "Pils", 10);
            article.DrinkArticleGroup = SysPlaceholder.NoDrinkArticleGroup;
            article.ProductGroupId__obsolete = productGroup.Id;

            loader.GetDrinkArticleCtl().ForecastDrinkArticleGroup(article);

            // An article with a product group already has a group: nothing is forecast.
            Assert.Equal(productGroup.Id, article.ProductGroupId__obsolete);
            Assert.Equal(-1, article.DrinkArticleGroup.Id);
        }
    }
}
