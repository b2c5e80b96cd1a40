using Avalonia.Headless;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Stammdaten;
using ObsaTra.Desktop.Masken.Stammdaten.ProductKey;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Tools;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// Master-data masks that show article pictures or pick an article in the selection window, in
    /// the headless platform: articles, code-cap keys and the product key editor.
    /// </summary>
    public class D3_MaskenFensterTests
    {
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(D3_MaskenFensterTests).Assembly);

        internal static Task<bool> Headless(Func<Task> ablauf) =>
            Sitzung.Dispatch(async () =>
            {
                Dialog.FesteAntwort = DialogErgebnis.Ja;
                try
                {
                    await ablauf();
                }
                finally
                {
                    Dialog.FesteAntwort = null;
                    Dialog.FesteEingabe = null;
                    FrmSelectArticle.Automatik = null;
                    ArtikelBilder.FesteDateien = null;
                }
                return true;
            }, System.Threading.CancellationToken.None);

        internal static DrinkArticle Artikel(DataLoader loader, int plu, string name, DrinkArticleTypeEnum typ)
        {
            DrinkArticle artikel = new DrinkArticle { Plu = plu, Name = name, ShortName1 = name };
            artikel.SetType(typ);
            Assert.True(loader.GetDrinkArticleCtl().Insert(artikel));
            return artikel;
        }

        /// <summary>
        /// The next article selection window takes its first row.
        /// </summary>
        private static void ErsteZeileWaehlen() =>
            FrmSelectArticle.Automatik = f => { f.TestZeile(0); f.TestAuswaehlen(); return Task.CompletedTask; };

        [Fact]
        public Task Article_NewChangedAndDeleted_ReachTheFile() => Headless(async () =>
        {
            string datei = TestModuleFile.Create("d3artikel");
            D3_Masken.Laden(datei);
            UcArticleViewModel vm = D3_Masken.Oeffnen<UcArticleViewModel>(FormConnectorEnum.ARTICLE_KNOWN);
            await vm.NeuCommand.ExecuteAsync(null);
            vm.EdtName = "Helles";
            vm.NmPlu = 4711;
            vm.EdtShortName1 = "Hell";
            vm.NmPrice1InCent = "3.50";
            Assert.True(await vm.SpeichernAsync());

            DataLoader loader = D3_Masken.NeuLaden(datei);
            Assert.Equal(350, loader.GetDrinkArticleCtl().GetArticleByPlu(4711).Price1InCent);
            vm = D3_Masken.Oeffnen<UcArticleViewModel>(FormConnectorEnum.ARTICLE_ALL, p => (p as DrinkArticle)?.Plu == 4711);
            Assert.Equal("Helles", vm.EdtName);
            Assert.False(vm.DataChanged());
            vm.EdtName = "Helles Export";
            Assert.True(await vm.SpeichernAsync());

            // Articles are deleted from the list of known articles.
            loader = D3_Masken.NeuLaden(datei);
            Assert.Equal("Helles Export", loader.GetDrinkArticleCtl().GetArticleByPlu(4711).Name);
            Artikel(loader, 4801, "Pils", DrinkArticleTypeEnum.KNOWN);
            vm = D3_Masken.Oeffnen<UcArticleViewModel>(FormConnectorEnum.ARTICLE_KNOWN, p => (p as DrinkArticle)?.Plu == 4801);
            await vm.LoeschenCommand.ExecuteAsync(null);
            Assert.Null(D3_Masken.NeuLaden(datei).GetDrinkArticleCtl().GetArticleByPlu(4801));
        });

        [Fact]
        public Task Article_KnownArticleOnATakenPlu_IsNotSaved() => Headless(async () =>
        {
            DataLoader loader = D3_Masken.Laden(TestModuleFile.Create("d3artikelplu"));
            Artikel(loader, 4801, "Pils", DrinkArticleTypeEnum.KNOWN);
            Artikel(loader, 4802, "Weizen", DrinkArticleTypeEnum.KNOWN);
            UcArticleViewModel vm = D3_Masken.Oeffnen<UcArticleViewModel>(FormConnectorEnum.ARTICLE_KNOWN, p => (p as DrinkArticle)?.Plu == 4802);

            vm.NmPlu = 4801;

            Assert.False(await vm.SpeichernAsync());
            Assert.Equal("Weizen", loader.GetDrinkArticleCtl().GetArticleByPlu(4802).Name);
        });

        [Fact]
        public Task CodeCapKey_NewKey_IsSaved_AndChangedAgainAfterReopening() => Headless(async () =>
        {
            string datei = TestModuleFile.Create("d3codecap");
            DataLoader loader = D3_Masken.Laden(datei);
            Artikel(loader, 4801, "Pils", DrinkArticleTypeEnum.NOT_ASSIGNED);
            UcCodeCapKeyViewModel vm = D3_Masken.Oeffnen<UcCodeCapKeyViewModel>(FormConnectorEnum.CODE_CAP_KEY);
            ErsteZeileWaehlen();
            await vm.NeuCommand.ExecuteAsync(null);
            Assert.Equal("Pils", vm.EdtKeyDescription);
            vm.ChkStaffAllowed = true;
            Assert.True(await vm.SpeichernAsync());

            D3_Masken.NeuLaden(datei);
            vm = D3_Masken.Oeffnen<UcCodeCapKeyViewModel>(FormConnectorEnum.CODE_CAP_KEY);
            Assert.Equal("Pils", vm.EdtKeyDescription);
            Assert.True(vm.ChkStaffAllowed);
            vm.EdtKeyDescription = "Code Pils";
            Assert.True(await vm.SpeichernAsync());

            D3_Masken.NeuLaden(datei);
            vm = D3_Masken.Oeffnen<UcCodeCapKeyViewModel>(FormConnectorEnum.CODE_CAP_KEY);
            Assert.Equal("Code Pils", vm.EdtKeyDescription);
        });

        [Fact]
        public Task ProductKey_ChangedFields_ReachTheFile_ADuplicateTakesTheNumberEntered() => Headless(async () =>
        {
            string datei = TestModuleFile.Create("d3produkttaste");
            DataLoader loader = D3_Masken.Laden(datei);
            short modul = DataLoaderFactory.Instance.GetActiveModuleNr();
            Key taste = loader.GetKeyCtl().CreateNewKey(1, loader.GetCanNodeCtl().GetMainModule(modul), KeyTypeEnum.MODULE);
            taste.Description = "Buchung 1";
            taste.SetDrinkArticle(Artikel(loader, 4801, "Pils", DrinkArticleTypeEnum.KNOWN));
            Assert.True(loader.GetKeyCtl().Insert(taste));

            UcProductKeyViewModel vm = new UcProductKeyViewModel(Key.Clone(taste), true);
            await vm.GeoeffnetAsync();
            ProductKeyDetailBasis editor = Assert.IsAssignableFrom<ProductKeyDetailBasis>(vm.Editor);
            editor.DrpRestrictions = editor.RestrictionsItems.Single(r => r.Id == (int)TastenfreigabeEnum.DEBITLOCK);
            editor.ChkStaffAllowed = true;
            editor.DrpPriceGroup = 3;
            editor.EdtAdditionalText = "Pils vom Fass";
            Assert.True(await vm.SaveDataAsync());

            loader = D3_Masken.NeuLaden(datei);
            Key gespeichert = loader.GetKeyCtl().GetReservoir().GetSmartProducts(modul).Single(k => k.Type == KeyTypeEnum.MODULE);
            Assert.Equal((TastenfreigabeEnum.DEBITLOCK, true, 3, "Pils vom Fass"),
                (gespeichert.Restrictions, gespeichert.StaffAllowed, gespeichert.PriceGroup, gespeichert.Description));

            vm = new UcProductKeyViewModel(Key.Clone(gespeichert), false);
            await vm.GeoeffnetAsync();
            Assert.True(vm.DuplicateSichtbar);
            ErsteZeileWaehlen();
            Dialog.FesteEingabe = "5";
            await vm.DuplizierenCommand.ExecuteAsync(null);
            Assert.Equal(new[] { 1, 5 }, loader.GetKeyCtl().GetReservoir().GetSmartProducts(modul)
                .Where(k => k.Type == KeyTypeEnum.MODULE).Select(k => k.SequenceNumber).OrderBy(n => n));
        });

        [Fact]
        public Task ProductKeyList_TypeAndFurtherFilters_HideAndShowTheKeys() => Headless(() =>
        {
            DataLoader loader = D3_Masken.Laden(TestModuleFile.Create("d3tastenfilter"));
            short modul = DataLoaderFactory.Instance.GetActiveModuleNr();
            Key taste = loader.GetKeyCtl().CreateNewKey(1, loader.GetCanNodeCtl().GetMainModule(modul), KeyTypeEnum.MODULE);
            taste.SetDrinkArticle(Artikel(loader, 4801, "Pils", DrinkArticleTypeEnum.KNOWN));
            Assert.True(loader.GetKeyCtl().Insert(taste));
            UcProductKeyListViewModel vm = D3_Masken.Oeffnen<UcProductKeyListViewModel>(FormConnectorEnum.PRODUCT_KEY_LIST);
            Assert.Contains("#1", vm.TestTasten(0));

            vm.TestTypKeine();
            Assert.Equal("", vm.TestTasten(0));
            vm.TestTypHaken(Util.EnumTranslate(KeyTypeEnum.MODULE), true);
            Assert.Contains("#1", vm.TestTasten(0));

            // The further filters: the key does not allow staff.
            vm.TestWeitere("StaffAllowed", true, Ausgabetexte.Yes);
            Assert.Equal("", vm.TestTasten(0));
            vm.TestWeitere("StaffAllowed", true, Ausgabetexte.No);
            Assert.Contains("#1", vm.TestTasten(0));
            return Task.CompletedTask;
        });

        [Fact]
        public Task RcdProduct_NewWithAKey_IsReadBack_ADeletedKeyIsGone() => Headless(async () =>
        {
            string datei = TestModuleFile.Create("d3rcd");
            DataLoader loader = D3_Masken.Laden(datei);
            DrinkArticle pils = Artikel(loader, 4801, "Pils", DrinkArticleTypeEnum.NOT_ASSIGNED);
            UcRcdProductViewModel vm = D3_Masken.Oeffnen<UcRcdProductViewModel>(FormConnectorEnum.RCS_PRODUCT);
            await vm.NeuCommand.ExecuteAsync(null);
            vm.EdtDescription = "Reinigung";
            Assert.True(await vm.SpeichernAsync());
            ErsteZeileWaehlen();
            await vm.AddNewRctProductKeyAsync();
            vm.TestTaste(0);
            vm.TestSetze(nameof(RcdZeile.PriceGroupIndex), "1");
            vm.TestSetze(nameof(RcdZeile.Amount), "40");
            Assert.True(await vm.SpeichernAsync());

            loader = D3_Masken.NeuLaden(datei);
            Assert.Contains(loader.GetRcdArticleCtl().LoadRcdArticles(DataLoaderFactory.Instance.GetActiveModuleNr()), r => r.DrinkArticle.Name == "Reinigung");
            vm = D3_Masken.Oeffnen<UcRcdProductViewModel>(FormConnectorEnum.RCS_PRODUCT);
            RcdZeile zeile = Assert.Single(vm.Tasten);
            Assert.Equal((pils.Name, 1, 40), (zeile.Key.Key.DrinkArticle.Name, zeile.PriceGroupIndex, zeile.Amount));

            Dialog.FesteAntwort = DialogErgebnis.Ok;
            await vm.TestLoeschen(0);
            Assert.True(await vm.SpeichernAsync());
            D3_Masken.NeuLaden(datei);
            Assert.Empty(D3_Masken.Oeffnen<UcRcdProductViewModel>(FormConnectorEnum.RCS_PRODUCT).Tasten);
        });

        [Fact]
        public Task ProductKey_NewKey_IsSaved_ATapPoolKeyWithoutAmountIsNot() => Headless(async () =>
        {
            DataLoader loader = D3_Masken.Laden(TestModuleFile.Create("d3neuetaste"));
            short modul = DataLoaderFactory.Instance.GetActiveModuleNr();
            Key taste = loader.GetKeyCtl().CreateNewKey(1, loader.GetCanNodeCtl().GetMainModule(modul), KeyTypeEnum.MODULE);
            taste.SetDrinkArticle(Artikel(loader, 4801, "Pils", DrinkArticleTypeEnum.KNOWN));
            Assert.True(loader.GetKeyCtl().Insert(taste));
            Artikel(loader, 4802, "Weizen", DrinkArticleTypeEnum.NOT_ASSIGNED);
            Artikel(loader, 4803, "Cola", DrinkArticleTypeEnum.NOT_ASSIGNED);
            UcProductKeyViewModel vm = new UcProductKeyViewModel(Key.Clone(taste), false);
            await vm.GeoeffnetAsync();

            ErsteZeileWaehlen();
            await vm.NeuCommand.ExecuteAsync(null);
            Assert.True(await vm.SaveDataAsync());
            Assert.Contains(loader.GetKeyCtl().GetReservoir().GetSmartProducts(modul), k => k.SequenceNumber == 2 && k.DrinkArticle != null);

            ErsteZeileWaehlen();
            await vm.NeuCommand.ExecuteAsync(null);
            vm.Typen.Single(t => t.Typ == KeyTypeEnum.TAPPOOL).Gewaehlt = true;
            Assert.IsType<UcProductKeyTapPoolViewModel>(vm.Editor);
            Assert.False(await vm.SaveDataAsync());
            Assert.Equal(2, loader.GetKeyCtl().GetReservoir().GetSmartProducts(modul).Count);
        });

        [Fact]
        public Task TapPool_ChangedName_IsReadBack_AnEmptyNameIsNotSaved() => Headless(async () =>
        {
            string datei = TestModuleFile.Create("d3zapfpoolname");
            D3_Masken.Laden(datei);
            UcTapPoolViewModel pool = (await UcTapPoolViewModel.NeuPopupAsync())!;
            pool.StartenAlsPopup(pool.PopupKnoten);
            pool.EdtDescription = "Fass";
            Assert.True(pool.SaveData());

            UcTapPoolViewModel vm = D3_Masken.Oeffnen<UcTapPoolViewModel>(FormConnectorEnum.TAPPOOL);
            vm.EdtDescription = "Fass 2";
            Assert.True(await vm.SpeichernAsync());
            D3_Masken.NeuLaden(datei);
            vm = D3_Masken.Oeffnen<UcTapPoolViewModel>(FormConnectorEnum.TAPPOOL);
            Assert.Equal("Fass 2", vm.EdtDescription);

            vm.EdtDescription = "";
            Assert.False(await vm.SpeichernAsync());
        });

        [Fact]
        public Task ArticleImages_ImageLoadedAndSetOnAnArticle_IsKept_ThenRemovedAndDeletedAsUnused() => Headless(async () =>
        {
            string datei = TestModuleFile.Create("d3bilder");
            string png = Path.Combine(TestModuleFile.Folder, "d3bild.png");
            File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
            DataLoader loader = D3_Masken.Laden(datei);
            Artikel(loader, 4801, "Pils", DrinkArticleTypeEnum.KNOWN);
            UcArticleImagesViewModel vm = D3_Masken.Oeffnen<UcArticleImagesViewModel>(FormConnectorEnum.ARTICLE_IMAGE_GALERY);
            ArtikelBilder.FesteDateien = new[] { png };
            await vm.BtnLoadNewImageAsync();
            Assert.Single(vm.Images);
            vm.TestArtikel("4801");
            vm.TestBild(0);
            vm.BtnSetImageClick();

            loader = D3_Masken.NeuLaden(datei);
            int bild = loader.GetDrinkArticleCtl().GetArticleByPlu(4801).ImageId;
            vm = D3_Masken.Oeffnen<UcArticleImagesViewModel>(FormConnectorEnum.ARTICLE_IMAGE_GALERY);
            Assert.Equal(bild, Assert.Single(vm.Images).Id);

            vm.TestArtikel("4801");
            vm.BtnRemoveImageClick();
            Dialog.FesteAntwort = DialogErgebnis.Ok;
            await vm.BtnDeleteUnusedImagesAsync();
            Assert.Equal(int.MinValue, loader.GetDrinkArticleCtl().GetArticleByPlu(4801).ImageId);
            Assert.Empty(vm.Images);
        });
    }
}
