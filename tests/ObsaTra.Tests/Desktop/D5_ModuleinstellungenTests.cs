using Avalonia.Headless;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Moduleinstellungen;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.UltraLight;
using ObsaTra.Model.Validater;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// Module-settings masks through their view models on a module file the test creates: a new
    /// or changed entry reaches the file, and the checks a mask makes before it saves refuse bad
    /// input.
    /// </summary>
    public class D5_ModuleinstellungenTests
    {
        /// <summary>
        /// The UltraLight editor draws its keys, so it runs on the UI thread of a headless session.
        /// </summary>
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(D5_ModuleinstellungenTests).Assembly);

        /// <summary>
        /// Starts a mask on a tree node the way the menu tree builds it.
        /// </summary>
        private static T Maske<T>(T vm, MenueKnoten knoten) where T : MaskeViewModel
        {
            vm.Starten(knoten);
            return vm;
        }

        private static DataLoader NeueDatei(string name, int module = 1)
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create(name, module));
            Assert.NotNull(loader);
            return loader;
        }

        [Fact]
        public async Task LockGroup_New_IsSavedIntoTheModuleFile_AndItsNumberCannotBeTakenTwice()
        {
            string file = TestModuleFile.Create("d5gruppe");
            DataLoader loader = TestModuleFile.Open(file);
            MenueKnoten knoten = new MenueKnoten(FormConnectorEnum.LOCK_GROUP, null, loader.GetLockGroupCtl());
            UcLockGroupViewModel vm = Maske(new UcLockGroupViewModel(), knoten);
            await vm.NeuCommand.ExecuteAsync(null);
            Assert.True(vm.NeuAnlageModus);
            int nummer = (int)vm.NmLockGroupId!.Value;
            vm.EdtName = "Terrasse";
            vm.SaveDataAndNotify();

            // A second new group under the same number is refused before anything is written.
            await vm.NeuCommand.ExecuteAsync(null);
            vm.NmLockGroupId = nummer;
            vm.EdtName = "Keller";
            Assert.False(vm.SaveData());

            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            loader = TestModuleFile.Open(file);
            List<LockGroup> gruppen = loader.GetLockGroupCtl().GetReservoir().GetSmartProducts();
            LockGroup gespeichert = Assert.Single(gruppen, g => g.LockGroupId == nummer);
            Assert.Equal("Terrasse", gespeichert.Name);
            Assert.DoesNotContain(gruppen, g => g.Name == "Keller");
        }

        [Fact]
        public async Task LockGroupAndCanDomainName_ANewEntryThatIsStored_IsReportedAsSaved()
        {
            DataLoader loader = NeueDatei("d5neugespeichert");
            UcLockGroupViewModel gruppe = Maske(new UcLockGroupViewModel(),
                new MenueKnoten(FormConnectorEnum.LOCK_GROUP, null, loader.GetLockGroupCtl()));
            await gruppe.NeuCommand.ExecuteAsync(null);
            gruppe.EdtName = "Terrasse";
            Assert.True(gruppe.SaveDataAndNotify());
            Assert.Contains(loader.GetLockGroupCtl().GetReservoir().GetSmartProducts(), g => g.Name == "Terrasse");

            UcCanDomainNameViewModel name = Maske(new UcCanDomainNameViewModel(),
                new MenueKnoten(FormConnectorEnum.CAN_DOMAIN_NAME, null, loader.GetCanDomainNameCtl()));
            await name.NeuCommand.ExecuteAsync(null);
            name.EdtName = "Keller";
            Assert.True(name.SaveDataAndNotify());
            Assert.Contains(loader.GetCanDomainNameCtl().GetReservoir().GetSmartProducts(), d => d.Name == "Keller");
        }

        [Fact]
        public async Task CanDomain_NewName_CanBeAssignedToASecondModule()
        {
            DataLoader loader = NeueDatei("d5domaene", 2);
            UcCanDomainNameViewModel name = Maske(new UcCanDomainNameViewModel(),
                new MenueKnoten(FormConnectorEnum.CAN_DOMAIN_NAME, null, loader.GetCanDomainNameCtl()));
            await name.NeuCommand.ExecuteAsync(null);
            int domaene = (int)name.NmCanDomainNameId!.Value;
            name.EdtName = "Keller";
            name.SaveDataAndNotify();
            Assert.Contains(loader.GetCanDomainNameCtl().GetReservoir().GetSmartProducts(),
                d => d.BusDomain == domaene && d.Name == "Keller");

            UcModuleDomainRelationViewModel zuordnung = Maske(new UcModuleDomainRelationViewModel(),
                new MenueKnoten(FormConnectorEnum.MODULE_DOMAIN_RELATION, null, loader.GetCanDomainCtl()));
            Assert.Equal(2, zuordnung.Zeilen.Count);
            zuordnung.TestSetze(1, domaene);
            Assert.True(zuordnung.DataChanged());

            Assert.True(zuordnung.SaveDataAndNotify());
            Assert.Equal(domaene, loader.GetCanDomainCtl().GetDomain(zuordnung.Zeilen[1].Modul));
            Assert.False(zuordnung.DataChanged());
        }
        [Fact]
        public async Task Duplicate_FindsTheDifferingIllumination_AndCopiesItToTheOtherModule()
        {
            DataLoader loader = NeueDatei("d5duplikat", 2);
            ModuleCtl moduleCtl = loader.GetModuleCtl();
            short aktiv = DataLoaderFactory.Instance.GetActiveModuleNr();
            Module quelle = Module.Clone(moduleCtl.GetModule(aktiv));
            quelle.IlluminationHighPercent = quelle.IlluminationHighPercent == 42 ? 43 : 42;
            Assert.True(moduleCtl.Update(quelle, quelle.DBKey));

            FrmDuplicateViewModel vm = new FrmDuplicateViewModel(null);
            short ziel = Assert.Single(vm.Module).Modul.Number;
            vm.UnterschiedeSuchen();
            Assert.True(vm.ChkbxIllumination);
            Assert.False(vm.ChkbxBonPrint);

            // Nothing is copied while no block is ticked.
            vm.ChkbxWorkingMode = vm.ChkbxKeyBehavior = vm.ChkbxTableObligatory = vm.ChkbxDisplaySettings = false;
            vm.ChkbxIllumination = vm.ChkbxCanNodeEnablesCleaner = vm.ChkBeepEnabled = vm.ChkUserTimeSetting = false;
            vm.ChkbxUltraLightLayout = false;
            Dialog.FesteAntwort = DialogErgebnis.Ok;
            try
            {
                Assert.False(await vm.UebertragenAsync());
                Assert.NotEqual(quelle.IlluminationHighPercent, moduleCtl.GetModule(ziel).IlluminationHighPercent);

                vm.ChkbxIllumination = true;
                Assert.True(await vm.UebertragenAsync());
            }
            finally
            {
                Dialog.FesteAntwort = null;
            }
            Assert.Equal(quelle.IlluminationHighPercent, moduleCtl.GetModule(ziel).IlluminationHighPercent);
            vm.UnterschiedeSuchen();
            Assert.False(vm.ChkbxIllumination);
        }

        /// <summary>
        /// Opens a new module file and starts the UltraLight editor on its key template page.
        /// </summary>
        private static UcUltralightEditorViewModel UltralightVorlage(string name, out UltraLightCtl ctl, out short modul, out UltraLightLayout layout)
        {
            NeueDatei(name);
            modul = DataLoaderFactory.Instance.GetActiveModuleNr();
            ctl = new UltraLightCtl();
            layout = ctl.CreateLayout(modul);
            return Maske(new UcUltralightEditorViewModel(), new MenueKnoten(FormConnectorEnum.ULTRALIGHT_TEMPLATE_EDITOR,
                ctl.GetPageAsSmartProduct(modul, layout.KeysPageTemplate).DBKey, new UltralightLayoutValidator()));
        }

        /// <summary>
        /// A page added in the UltraLight editor keeps its own two cells, and a raster change
        /// thrown away with No on switching pages is not saved by the next save.
        /// </summary>
        [Fact]
        public async Task UltralightEditor_NewPageKeepsItsOwnCells_AndAChangeAnsweredNoIsNotSaved()
        {
            (int neueSeite, int gespeicherteNeue, int vorlage, int gespeicherteVorlage) = await Sitzung.Dispatch(async () =>
            {
                UcUltralightEditorViewModel vm = UltralightVorlage("d5ultraseiten", out UltraLightCtl ctl, out short modul, out UltraLightLayout layout);

                await vm.NeuCommand.ExecuteAsync(null);
                int tasten = vm.Tasten.Count;
                int zellen = Assert.Single(ctl.CreateLayout(modul).ExplicitKeysPages).Cells.Count;

                // One column on the template page, then No when switching to the new page.
                vm.TestSeite(1);
                vm.CmbxRasterColums = 1;
                Dialog.FesteAntwort = DialogErgebnis.Nein;
                try
                {
                    vm.TestSeite(0);
                }
                finally
                {
                    Dialog.FesteAntwort = null;
                }
                vm.ChkDarkMode = !vm.ChkDarkMode;
                Assert.True(vm.SaveDataAndNotify());
                return (tasten, zellen, layout.KeysPageTemplate.Cells.Count, ctl.CreateLayout(modul).KeysPageTemplate.Cells.Count);
            }, System.Threading.CancellationToken.None);

            Assert.Equal(2, neueSeite);
            Assert.Equal(2, gespeicherteNeue);
            Assert.Equal(vorlage, gespeicherteVorlage);
        }

        [Fact]
        public async Task UltralightEditor_AButtonDraggedOffTheDisplay_CountsAsAChange_AndIsNotStoredAgain()
        {
            (bool geaendert, int vorher, int gespeichert) = await Sitzung.Dispatch(() =>
            {
                UcUltralightEditorViewModel vm = UltralightVorlage("d5ultraweg", out UltraLightCtl ctl, out short modul, out UltraLightLayout layout);

                vm.TestZiehen(0, -5000, 0);
                bool geaendert = vm.DataChanged();
                Assert.True(vm.SaveDataAndNotify());
                return (geaendert, layout.KeysPageTemplate.Cells.Count, ctl.CreateLayout(modul).KeysPageTemplate.Cells.Count);
            }, System.Threading.CancellationToken.None);

            Assert.True(geaendert);
            Assert.Equal(vorher - 1, gespeichert);
        }

        [Fact]
        public void GlobalLocks_AGroupTwiceInOneModule_IsKeptOnlyInTheFirstSlot()
        {
            DataLoader loader = NeueDatei("d5sperren");
            UcLockGroupViewModel gruppe = UcLockGroupViewModel.NeuPopup();
            gruppe.StartenAlsPopup(gruppe.PopupKnoten);
            gruppe.EdtName = "Terrasse";
            gruppe.SaveData();
            int id = (int)gruppe.NmLockGroupId!.Value;

            MenueKnoten knoten = new MenueKnoten(FormConnectorEnum.GLOBAL_LOCKS, null, new GlobalLockValidator(), loader.GetGlobalLockCtl());
            UcGlobalLocksViewModel vm = Maske(new UcGlobalLocksViewModel(), knoten);
            vm.TestSetze(0, 1, id);
            vm.TestSetze(0, 2, id);
            Assert.True(vm.DataChanged());
            Assert.Equal(id, vm.Zeilen[0].Gruppe1.Id);
            Assert.Equal(int.MinValue, vm.Zeilen[0].Gruppe2.Id);

            Assert.True(vm.SaveDataAndNotify());
            UcGlobalLocksViewModel neu = Maske(new UcGlobalLocksViewModel(), knoten);
            Assert.Equal(id, neu.Zeilen[0].Gruppe1.Id);
            Assert.Equal(int.MinValue, neu.Zeilen[0].Gruppe2.Id);
        }

        private static MenueKnoten Modulknoten(FormConnectorEnum fce, DataLoader loader) =>
            new MenueKnoten(fce, new DBKey(DataLoaderFactory.Instance.GetActiveModuleNr(),
                DataLoaderFactory.Instance.GetActiveModuleNr()), new ModuleValidator(), loader.GetModuleCtl());

        [Fact]
        public void Illumination_PercentAboveHundred_IsNotSaved_AValidOneReachesTheModuleFile()
        {
            string file = TestModuleFile.Create("d5licht");
            DataLoader loader = TestModuleFile.Open(file);
            UcIlluminationViewModel vm = Maske(new UcIlluminationViewModel(), Modulknoten(FormConnectorEnum.ILLUMINATION, loader));
            short modul = DataLoaderFactory.Instance.GetActiveModuleNr();
            int bisher = loader.GetModuleCtl().GetModule(modul).IlluminationHighPercent;

            vm.NmIlluminationHighPercent = "150";
            Assert.False(vm.SaveData());
            Assert.Equal(bisher, loader.GetModuleCtl().GetModule(modul).IlluminationHighPercent);

            int neu = bisher == 77 ? 78 : 77;
            vm.NmIlluminationHighPercent = neu.ToString();
            Assert.True(vm.SaveData());

            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            loader = TestModuleFile.Open(file);
            Assert.Equal(neu, loader.GetModuleCtl().GetModule(modul).IlluminationHighPercent);
        }

        [Fact]
        public void BonPrint_CutSwitchedOn_IsSavedIntoTheModuleFlags()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d5bon"));
            UcBonPrintViewModel vm = Maske(new UcBonPrintViewModel(), Modulknoten(FormConnectorEnum.BON_PRINT, loader));
            short modul = DataLoaderFactory.Instance.GetActiveModuleNr();

            vm.ChkbxBonPrintEnabled = true;
            vm.ChkbxBonPrintCut = !vm.ChkbxBonPrintCut;
            bool cut = vm.ChkbxBonPrintCut;
            Assert.True(vm.UnterOptionenAktiv);
            Assert.True(vm.DataChanged());
            Assert.False(vm.BtnApplyToModulsEnabled);

            Assert.True(vm.SaveData());
            Module gespeichert = loader.GetModuleCtl().GetModule(modul);
            Assert.True(gespeichert.ModuleBonPrint.Enabled);
            Assert.Equal(cut, gespeichert.ModuleBonPrint.Cut);
            Assert.False(vm.DataChanged());
        }

        [Fact]
        public void TableSettings_NewRangeTypedIntoTheEmptyRow_IsSaved()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d5tisch"));
            short modul = DataLoaderFactory.Instance.GetActiveModuleNr();
            MenueKnoten knoten = new MenueKnoten(FormConnectorEnum.TABLE_SETTINGS, new DBKey(modul, modul),
                new AllowedTableRangeValidator(), loader.GetAllowedTableRangeCtl());
            UcTableSettingsViewModel vm = Maske(new UcTableSettingsViewModel(), knoten);
            int vorher = loader.GetAllowedTableRangeCtl().GetReservoir().GetSmartProducts(modul).Count;
            BereichZeile leer = vm.Bereiche[^1];
            Assert.True(leer.IstNeuzeile);

            Dialog.FesteAntwort = DialogErgebnis.Ok;
            try
            {
                leer.Start = "10";
                leer.End = "20";
            }
            finally
            {
                Dialog.FesteAntwort = null;
            }
            Assert.True(vm.Bereiche[^1].IstNeuzeile);
            Assert.True(vm.DataChanged());

            Assert.True(vm.SaveData());
            List<AllowedTableRange> bereiche = loader.GetAllowedTableRangeCtl().GetReservoir().GetSmartProducts(modul);
            Assert.Equal(vorher + 1, bereiche.Count);
            Assert.Contains(bereiche, b => b.Start == 10 && b.End == 20);
        }
    }
}
