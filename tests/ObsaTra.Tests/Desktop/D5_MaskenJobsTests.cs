using Avalonia.Headless;
using Avalonia.VisualTree;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.GeraeteUndKassen;
using ObsaTra.Desktop.Masken.Moduleinstellungen;
using ObsaTra.Desktop.Masken.SystemComponents;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.InitData;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// The device and module-settings masks that no other D5 test runs, as the main window starts
    /// them: the view model from MaskenFabrik on the node of the program's own menu tree (or on the
    /// tile of a record), on a module file the test creates; what they save is read back from the
    /// file after it is closed and opened again.
    /// </summary>
    public class D5_MaskenJobsTests
    {
        /// <summary>
        /// The masks that open dialogs or draw keys and pictures run on the UI thread of a
        /// headless session.
        /// </summary>
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(D5_MaskenJobsTests).Assembly);

        private static MenueKnoten Knoten(FormConnectorEnum fce)
        {
            MenueBaum baum = new MenueBaum(DataLoaderFactory.Instance.GetActiveModuleNr());
            baum.CrtFormConnectorTree(TaltanorUserLevel.DEVELOPMENT);
            MenueKnoten knoten = baum.FindKnoten(fce);
            Assert.NotNull(knoten);
            return knoten;
        }

        /// <summary>
        /// Starts the mask of the tree node; with a tile chooser, on the first tile it picks, as a
        /// click on that tile does.
        /// </summary>
        private static T Maske<T>(FormConnectorEnum fce, Func<SmartProduct, bool>? kachel = null) where T : MaskeViewModel
        {
            MenueKnoten knoten = Knoten(fce);
            if (kachel != null)
                knoten = new ButtonMenue(knoten, ShowTreeNodeState.ALL).AlleKacheln.First(k => kachel(k.Produkt)).Knoten;
            T vm = Assert.IsType<T>(MaskenFabrik.Erzeuge(fce));
            vm.Starten(knoten);
            return vm;
        }

        private static DataLoader NeuOeffnen(string file)
        {
            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            return TestModuleFile.Open(file);
        }

        [Fact]
        public async Task Cash_NewOnTheSerialPortChangedAndDeleted_ReachTheModuleFile_ASecondOnThatPortIsRefused()
        {
            string file = TestModuleFile.Create("d5kasse");
            DataLoader loader = TestModuleFile.Open(file);
            UcCashesViewModel vm = Maske<UcCashesViewModel>(FormConnectorEnum.CASHES);
            await vm.NeuCommand.ExecuteAsync(null);
            vm.EdtDescription = "Kasse Theke";
            // The protocol's default is the network; the user picks the serial port instead.
            Assert.Equal((int)InterfaceBaseTypeEnum.NETWORK, vm.DrpInterface!.Id);
            vm.DrpInterface = vm.InterfaceItems.First(i => i.Id == (int)InterfaceBaseTypeEnum.SERIAL_ONBOARD);
            Assert.True(vm.SeriellSichtbar);
            Assert.True(vm.SaveDataAndNotify());

            loader = NeuOeffnen(file);
            Cash gespeichert = Assert.Single(loader.GetCasheCtl().GetReservoir().GetSmartProducts<Cash>((short)1));
            Assert.NotNull(gespeichert.SerialInterface);
            Assert.Null(gespeichert.NetworkInterface);

            // A second cash on the same onboard serial port is refused.
            vm = Maske<UcCashesViewModel>(FormConnectorEnum.CASHES);
            await vm.NeuCommand.ExecuteAsync(null);
            vm.DrpInterface = vm.InterfaceItems.First(i => i.Id == (int)InterfaceBaseTypeEnum.SERIAL_ONBOARD);
            Assert.False(vm.SaveDataAndNotify());
            Assert.Single(loader.GetCasheCtl().GetReservoir().GetSmartProducts<Cash>((short)1));
            vm = Maske<UcCashesViewModel>(FormConnectorEnum.CASHES, p => p is Cash c && c.Description == "Kasse Theke");
            vm.EdtDescription = "Kasse Terrasse";
            Assert.True(vm.DataChanged());
            Assert.True(vm.SaveDataAndNotify());
            loader = NeuOeffnen(file);
            Assert.Equal("Kasse Terrasse", Assert.Single(loader.GetCasheCtl().GetReservoir().GetSmartProducts<Cash>((short)1)).Description);

            vm = Maske<UcCashesViewModel>(FormConnectorEnum.CASHES, p => p is Cash);
            await LoeschenBestaetigt(vm);
            loader = NeuOeffnen(file);
            Assert.Empty(loader.GetCasheCtl().GetReservoir().GetSmartProducts<Cash>((short)1));
        }

        [Fact]
        public async Task Cash_SerialSettingsKeepTheirValuesAcrossASwitchToTheNetworkAndBack()
        {
            string file = TestModuleFile.Create("d5kasseseriell");
            DataLoader loader = TestModuleFile.Open(file);
            UcCashesViewModel vm = Maske<UcCashesViewModel>(FormConnectorEnum.CASHES);
            await vm.NeuCommand.ExecuteAsync(null);
            vm.EdtDescription = "Kasse Theke";
            SelectorItem seriell = vm.InterfaceItems.First(i => i.Id == (int)InterfaceBaseTypeEnum.SERIAL_ONBOARD);
            vm.DrpInterface = seriell;
            vm.DrpBaudrate = vm.BaudItems.Last(b => b.Id != vm.DrpBaudrate!.Id);
            int baud = vm.DrpBaudrate.Id;
            // The window checks for changes every half second, which takes the field into the cash.
            Assert.True(vm.DataChanged());
            vm.DrpInterface = vm.InterfaceItems.First(i => i.Id == (int)InterfaceBaseTypeEnum.NETWORK);
            vm.DrpInterface = seriell;
            Assert.Equal(baud, vm.DrpBaudrate!.Id);
            Assert.True(vm.SaveDataAndNotify());

            loader = NeuOeffnen(file);
            Assert.Equal(baud, Assert.Single(loader.GetCasheCtl().GetReservoir().GetSmartProducts<Cash>((short)1)).SerialInterface.Baud);
        }

        [Fact]
        public async Task Device_WithADspiRecord_AnEditedDescriptionCountsAsAChange()
        {
            TestModuleFile.Open(TestModuleFile.Create("d5geraetdspi"));
            UcDeviceViewModel vm = Maske<UcDeviceViewModel>(FormConnectorEnum.DEVICES);
            await vm.NeuCommand.ExecuteAsync(null);
            vm.EdtDescription = "Ausgabe";
            vm.DrpProtocol = vm.ProtocolItems.First(p => p.Id == (int)DeviceProtocolEnum.DSPI);
            vm.NmDspiAddress = "5";
            Assert.True(vm.SaveDataAndNotify());

            vm = Maske<UcDeviceViewModel>(FormConnectorEnum.DEVICES, p => p is Device d && d.Description == "Ausgabe");
            Assert.True(vm.DspiSichtbar);
            Assert.False(vm.DataChanged());
            vm.EdtDescription = "Ausgabe Terrasse";
            Assert.True(vm.DataChanged());
        }

        [Fact]
        public async Task PouringDevice_PauseOutOfRangeIsRefused_NewChangedAndDeleted_ReachTheModuleFile()
        {
            string file = TestModuleFile.Create("d5portionierer");
            DataLoader loader = TestModuleFile.Open(file);
            UcPouringDeviceViewModel vm = Maske<UcPouringDeviceViewModel>(FormConnectorEnum.PORTIONING);
            await vm.NeuCommand.ExecuteAsync(null);
            vm.EdtDescription = "Portionierer";
            vm.NmPauseMs = "10001";
            Assert.False(vm.SaveDataAndNotify());
            Assert.Empty(loader.GetPouringDeviceCtl().GetReservoir().GetSmartProducts<PouringDevice>((short)1));
            vm.NmPauseMs = "150";
            Assert.True(vm.SaveDataAndNotify());

            loader = NeuOeffnen(file);
            vm = Maske<UcPouringDeviceViewModel>(FormConnectorEnum.PORTIONING, p => p is PouringDevice);
            Assert.Equal("Portionierer", vm.EdtDescription);
            Assert.Equal("150", vm.NmPauseMs);
            vm.NmPouringDefault20 = "1234";
            Assert.True(vm.SaveDataAndNotify());
            loader = NeuOeffnen(file);
            Assert.Equal(1234, loader.GetPouringDefaultsCtl().GetOrCreateDefault(1, 20).Milliseconds);

            await LoeschenBestaetigt(Maske<UcPouringDeviceViewModel>(FormConnectorEnum.PORTIONING, p => p is PouringDevice));
            loader = NeuOeffnen(file);
            Assert.Empty(loader.GetPouringDeviceCtl().GetReservoir().GetSmartProducts<PouringDevice>((short)1));
        }

        [Fact]
        public async Task WaiterLock_New_ReachesTheModuleFile_AndCanBeDeleted()
        {
            string file = TestModuleFile.Create("d5kellnerschloss");
            DataLoader loader = TestModuleFile.Open(file);
            int vorher = loader.GetLockCtl().GetReservoir().GetSmartProducts<Lock>((short)1).Count;
            UcWaiterLockButtonViewModel vm = Maske<UcWaiterLockButtonViewModel>(FormConnectorEnum.WAITER_LOCKS);
            await vm.NeuCommand.ExecuteAsync(null);
            vm.EdtAnnounceToIp = "10.0.0.5";
            vm.ChkShowInverted = true;
            Assert.True(vm.SaveDataAndNotify());

            loader = NeuOeffnen(file);
            Lock neu = Assert.Single(loader.GetLockCtl().GetReservoir().GetSmartProducts<Lock>((short)1), s => s.AnnounceToIp == "10.0.0.5");
            Assert.True(neu.ShowInverted);
            vm = Maske<UcWaiterLockButtonViewModel>(FormConnectorEnum.WAITER_LOCKS, p => p is Lock s && s.AnnounceToIp == "10.0.0.5");
            await LoeschenBestaetigt(vm);
            loader = NeuOeffnen(file);
            Assert.Equal(vorher, loader.GetLockCtl().GetReservoir().GetSmartProducts<Lock>((short)1).Count);
        }

        [Fact]
        public async Task SelfservicePoint_NeedsAScannerForTheScannerType_ThenReachesTheModuleFile()
        {
            string file = TestModuleFile.Create("d5selbstbedienung");
            DataLoader loader = TestModuleFile.Open(file);
            UcSelfserviceRemotePointViewModel fern = Maske<UcSelfserviceRemotePointViewModel>(FormConnectorEnum.SELFSERVICE_REMOTE_POINT);
            await fern.NeuCommand.ExecuteAsync(null);
            fern.DrpBillingModel = fern.BillingItems[0];
            fern.DrpType = fern.TypItems[0];
            fern.EdtBearerPassword = fern.EdtBearerPassword2 = "geheim";
            Assert.True(fern.SaveDataAndNotify());

            UcSelfservicePointViewModel vm = Maske<UcSelfservicePointViewModel>(FormConnectorEnum.SELFSERVICE_POINT);
            await vm.NeuCommand.ExecuteAsync(null);
            Assert.False(vm.SaveData());
            // The first point type that the remote point allows lists it and presets it.
            vm.DrpPointType = vm.PointTypeItems.First(t => { vm.DrpPointType = t; return vm.RemoteItems.Count > 0; });
            Assert.NotNull(vm.DrpSelfserviceRemotePoint);
            Assert.True(vm.ScannerSichtbar);
            vm.NmInactiveTimeoutSeconds = "45";
            Assert.False(vm.SaveData());

            UcScannerViewModel scanner = UcScannerViewModel.NeuPopup(null);
            scanner.StartenAlsPopup(scanner.PopupKnoten);
            scanner.EdtDescription = "Leser";
            Assert.True(scanner.SaveData());
            vm = Maske<UcSelfservicePointViewModel>(FormConnectorEnum.SELFSERVICE_POINT);
            await vm.NeuCommand.ExecuteAsync(null);
            vm.DrpPointType = vm.PointTypeItems.First(t => { vm.DrpPointType = t; return vm.RemoteItems.Count > 0; });
            vm.DrpScanner = Assert.Single(vm.ScannerItems);
            vm.NmInactiveTimeoutSeconds = "45";
            Assert.True(vm.SaveDataAndNotify());

            loader = NeuOeffnen(file);
            SelfservicePoint punkt = Assert.Single(loader.GetSelfservicePointCtl().GetReservoir().GetSmartProducts<SelfservicePoint>((short)1));
            Assert.Equal("Leser", punkt.Scanner.Description);
            Assert.Contains("\"InactiveTimeoutSeconds\":45", punkt.Parameters);
        }

        [Fact]
        public async Task CodeCap_IsRefusedWithoutScannerValveAndLock_WithThemItReachesTheModuleFile()
        {
            string file = TestModuleFile.Create("d5codekappe");
            DataLoader loader = TestModuleFile.Open(file);
            UcCodeCapViewModel vm = Maske<UcCodeCapViewModel>(FormConnectorEnum.CODE_CAP);
            await vm.NeuCommand.ExecuteAsync(null);
            vm.EdtDescription = "Codekappe";
            Assert.False(vm.SaveDataAndNotify());
            Assert.True(vm.NeuAnlageModus);
            Assert.Empty(loader.GetCodeCapDeviceCtl().GetReservoir().GetSmartProducts<CodeCapDevice>((short)1));

            // A valve board for the code cap valve, a barcode scanner and the valve, as their
            // masks and popups make them.
            UcCanNodeViewModel knoten = new UcCanNodeViewModel();
            knoten.Starten(Knoten(FormConnectorEnum.CAN_NODE_NO_DISPLAY));
            await knoten.NeuCommand.ExecuteAsync(null);
            knoten.DrpCircuitBoardType = knoten.CircuitBoardTypeItems.First(x => x.Id == (int)CircuitBoardTypeEnum.VENTILBOARD);
            knoten.DrpCircuitBoard = knoten.CircuitBoardItems.First();
            knoten.DrpAddress = knoten.AddressItems.First();
            Assert.True(knoten.SaveDataAndNotify());
            UcScannerViewModel scanner = UcScannerViewModel.NeuPopup(ScannerTypeEnum.BARCODE);
            scanner.StartenAlsPopup(scanner.PopupKnoten);
            scanner.EdtDescription = "Barcode";
            Assert.True(scanner.SaveData());
            UcValvesViewModel ventil = new UcValvesViewModel(InitDataManager.Instance.InitNextValve(1, ValveTypeEnum.CODE_CAP, "Kappe"), true);
            ventil.StartenAlsPopup(ventil.PopupKnoten);
            Assert.True(ventil.SaveData());

            vm = Maske<UcCodeCapViewModel>(FormConnectorEnum.CODE_CAP);
            await vm.NeuCommand.ExecuteAsync(null);
            vm.EdtDescription = "Codekappe";
            vm.DrpScanner = Assert.Single(vm.ScannerItems);
            vm.DrpValve = Assert.Single(vm.ValveItems);
            Assert.False(vm.SaveData());
            vm.DrpDisplaysAndMainLocks = vm.DisplaysAndMainLocks.First();
            vm.NmOnIntervalMs = "300";
            Assert.True(vm.SaveDataAndNotify());

            loader = NeuOeffnen(file);
            CodeCapDevice kappe = Assert.Single(loader.GetCodeCapDeviceCtl().GetReservoir().GetSmartProducts<CodeCapDevice>((short)1));
            Assert.Equal(300, kappe.OnIntervalMs);
            Assert.Equal("Barcode", kappe.Scanner.Description);
            Assert.Equal("Kappe", kappe.Valve.Name);
        }

        [Fact]
        public void BasicSettings_NameAndWorkingModeReachTheModuleFile_AnEmptyNameIsRefused()
        {
            string file = TestModuleFile.Create("d5grund");
            DataLoader loader = TestModuleFile.Open(file);
            short modul = DataLoaderFactory.Instance.GetActiveModuleNr();
            UcBasicSettingsViewModel vm = Maske<UcBasicSettingsViewModel>(FormConnectorEnum.BASIC_SETTINGS);
            vm.EdtModuleName = "";
            Assert.False(vm.SaveData());

            WorkingModeEnum modus = (WorkingModeEnum)vm.WorkingModeItems.Last(x => x.Id != (int)loader.GetModuleCtl().GetModule(modul).WorkingMode).Id;
            vm.EdtModuleName = "Theke Nord";
            vm.DrpWorkingMode = vm.WorkingModeItems.First(x => x.Id == (int)modus);
            Assert.True(vm.DataChanged());
            Assert.True(vm.SaveData());

            loader = NeuOeffnen(file);
            Module gespeichert = loader.GetModuleCtl().GetModule(modul);
            Assert.Equal("Theke Nord", gespeichert.Name);
            Assert.Equal(modus, gespeichert.WorkingMode);
        }

        [Fact]
        public void KeyBehaviorCompositeAndDisplay_ChangedSettingsReachTheModuleFile()
        {
            string file = TestModuleFile.Create("d5tasten");
            DataLoader loader = TestModuleFile.Open(file);
            short modul = DataLoaderFactory.Instance.GetActiveModuleNr();
            Module vorher = Module.Clone(loader.GetModuleCtl().GetModule(modul));

            UcKeyBehaviorViewModel tasten = Maske<UcKeyBehaviorViewModel>(FormConnectorEnum.KEY_BEHAVIOR);
            tasten.ChkPreDraw = !vorher.PreDraw;
            tasten.DrpPourButtonMode = tasten.PourButtonItems.Last(x => x.Id != vorher.PourButtonMode);
            tasten.DrpMdbAdvancePayment = tasten.MdbPaymentItems[1];
            Assert.True(tasten.SaveData());
            int zahlung = loader.GetModuleCtl().GetModule(modul).MdbAdvancePayment;

            UcCompositeSettingsViewModel verbund = Maske<UcCompositeSettingsViewModel>(FormConnectorEnum.COMPOSITE_SETTINGS);
            verbund.ChkbxCanTermination = !vorher.CanTermination;
            verbund.DrpHwPlattform = vorher.HwPlattform == 16 ? 1 : 0;
            Assert.True(verbund.SaveData());

            UcDisplaySettingsViewModel anzeige = Maske<UcDisplaySettingsViewModel>(FormConnectorEnum.DISPLAY_SETTINGS);
            anzeige.NmEmptyMessageRepeatIntervalSeconds = "3";
            Assert.True(anzeige.SaveData());

            loader = NeuOeffnen(file);
            Module gespeichert = loader.GetModuleCtl().GetModule(modul);
            Assert.Equal(!vorher.PreDraw, gespeichert.PreDraw);
            Assert.NotEqual(vorher.PourButtonMode, gespeichert.PourButtonMode);
            Assert.Equal(zahlung, gespeichert.MdbAdvancePayment);
            Assert.Equal(1, Maske<UcKeyBehaviorViewModel>(FormConnectorEnum.KEY_BEHAVIOR).DrpMdbAdvancePayment.Id);
            Assert.Equal(!vorher.CanTermination, gespeichert.CanTermination);
            Assert.Equal(vorher.HwPlattform == 16 ? 21 : 16, gespeichert.HwPlattform);
            // The mask shows the repeat interval in minutes and stores seconds.
            Assert.Equal(180, gespeichert.EmptyMessageRepeatIntervalSeconds);
        }

        [Fact]
        public async Task DeviceKeys_AKeyWithoutArticleIsRefused_WithOneAndStaffTickedInTheGridItReachesTheModuleFile_AndIsDeletedAgain()
        {
            string file = TestModuleFile.Create("d5geraetetasten");
            (bool ohneArtikel, bool mitArtikel, int gespeichert, int geloescht) = await Sitzung.Dispatch(async () =>
            {
                DataLoader loader = TestModuleFile.Open(file);
                DrinkArticle pils = new DrinkArticle { Plu = 4801, Name = "Pils", ShortName1 = "Pils" };
                pils.SetType(DrinkArticleTypeEnum.KNOWN);
                Assert.True(loader.GetDrinkArticleCtl().Insert(pils));
                UcDeviceViewModel geraet = Maske<UcDeviceViewModel>(FormConnectorEnum.DEVICES);
                await geraet.NeuCommand.ExecuteAsync(null);
                geraet.EdtDescription = "Ausgabe";
                Assert.True(geraet.SaveDataAndNotify());

                UcDeviceKeysViewModel vm = Maske<UcDeviceKeysViewModel>(FormConnectorEnum.DEVICES_KEY, p => p is Device d && d.Description == "Ausgabe");
                // The article picker opens with the new key and is closed without a choice.
                FrmSelectArticle.Automatik = f => Task.CompletedTask;
                await vm.TestTasteNeu();
                bool ohne = vm.SaveData();
                FrmSelectArticle.Automatik = f => { f.TestUnbenutzt(false); f.TestZeile(0); f.TestAuswaehlen(); return Task.CompletedTask; };
                await vm.ArtikelWaehlenAsync(vm.Tasten[0]);
                // Staff release is ticked in the key grid of the view, as the user ticks it.
                Avalonia.Controls.Window fenster = new Avalonia.Controls.Window { Content = new UcDeviceKeysView { DataContext = vm } };
                fenster.Show();
                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => { }, Avalonia.Threading.DispatcherPriority.Background);
                Avalonia.Controls.DataGridRow zeile = fenster.GetVisualDescendants().OfType<Avalonia.Controls.DataGridRow>().First();
                zeile.GetVisualDescendants().OfType<Avalonia.Controls.CheckBox>().Last().IsChecked = true;
                fenster.Close();
                bool mit = vm.SaveDataAndNotify();

                loader = NeuOeffnen(file);
                Device ausgabe = loader.GetDeviceCtl().GetReservoir().GetSmartProducts((short)1).First(d => d.Description == "Ausgabe");
                int tasten = loader.GetKeyCtl().GetKeys(ausgabe).Count(k => k.DrinkArticle?.Name == "Pils" && k.StaffAllowed);
                vm = Maske<UcDeviceKeysViewModel>(FormConnectorEnum.DEVICES_KEY, p => p is Device d && d.Description == "Ausgabe");
                vm.TestTasteLoeschen(0);
                Assert.True(vm.SaveDataAndNotify());
                loader = NeuOeffnen(file);
                ausgabe = loader.GetDeviceCtl().GetReservoir().GetSmartProducts((short)1).First(d => d.Description == "Ausgabe");
                return (ohne, mit, tasten, loader.GetKeyCtl().GetKeys(ausgabe).Count);
            }, System.Threading.CancellationToken.None);

            Assert.False(ohneArtikel);
            Assert.True(mitArtikel);
            Assert.Equal(1, gespeichert);
            Assert.Equal(0, geloescht);
        }

        [Fact]
        public async Task UltralightEditor_DarkModeAndNewKeyPagesReachTheModuleFile()
        {
            string file = TestModuleFile.Create("d5ultralight");
            (int theme, int seitenVorher, int seitenNeu, int seitenGespeichert) = await Sitzung.Dispatch(async () =>
            {
                TestModuleFile.Open(file);
                UcUltralightEditorViewModel vm = Maske<UcUltralightEditorViewModel>(FormConnectorEnum.ULTRALIGHT_TEMPLATE_EDITOR, _ => true);
                vm.ChkDarkMode = !vm.ChkDarkMode;
                Assert.True(vm.DataChanged());
                Assert.True(vm.SaveDataAndNotify());
                int vorher = vm.Seiten.Count;
                // New adds explicit key pages to the layout and saves it at once.
                await vm.NeuCommand.ExecuteAsync(null);
                int neu = vm.Seiten.Count;

                NeuOeffnen(file);
                vm = Maske<UcUltralightEditorViewModel>(FormConnectorEnum.ULTRALIGHT_TEMPLATE_EDITOR, _ => true);
                return (new ObsaTra.Model.UltraLight.UltraLightCtl().CreateLayout(1).Theme, vorher, neu, vm.Seiten.Count);
            }, System.Threading.CancellationToken.None);

            Assert.Equal(1, theme);
            Assert.True(seitenNeu > seitenVorher);
            Assert.Equal(seitenNeu, seitenGespeichert);
        }

        /// <summary>A picture of one red pixel, as PNG.</summary>
        private const string EinPixelPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==";

        [Fact]
        public async Task SystemImages_APictureForAllModulesAndOneForThisModuleReachTheModuleFile()
        {
            string file = TestModuleFile.Create("d5systembilder");
            string bild = Path.Combine(TestModuleFile.Folder, "d5systembild.png");
            File.WriteAllBytes(bild, Convert.FromBase64String(EinPixelPng));
            (bool global, bool modul) = await Sitzung.Dispatch(async () =>
            {
                TestModuleFile.Open(file);
                UcSystemImagesViewModel vm = Maske<UcSystemImagesViewModel>(FormConnectorEnum.SYSTEM_IMAGES);
                ArtikelBilder.FesteDateien = new[] { bild };
                await vm.TestSetzen(0);
                Assert.True(vm.DataChanged());
                Assert.True(await vm.SpeichernAsync());
                vm.RdbModuleView = true;
                ArtikelBilder.FesteDateien = new[] { bild };
                await vm.TestSetzen(1);
                Assert.True(await vm.SpeichernAsync());

                DataLoader loader = NeuOeffnen(file);
                return (loader.GetSmartImageCtl().GetSharedSystemImage(vm.Slots[0].Type) != null,
                        loader.GetSmartImageCtl().GetModuleSystemImage(vm.Slots[1].Type, 1) != null);
            }, System.Threading.CancellationToken.None);

            Assert.True(global);
            Assert.True(modul);
        }

        private static async Task LoeschenBestaetigt(MaskeViewModel vm)
        {
            Dialog.FesteAntwort = DialogErgebnis.Ja;
            try
            {
                await vm.LoeschenCommand.ExecuteAsync(null);
            }
            finally
            {
                Dialog.FesteAntwort = null;
            }
        }

        [Fact]
        public async Task DevicePrinterScannerAndRemotePoint_ChangedOnTheirTileAndDeleted_ReachTheModuleFile()
        {
            string file = TestModuleFile.Create("d5geraeteaendern");
            DataLoader loader = TestModuleFile.Open(file);
            UcDeviceViewModel geraet = Maske<UcDeviceViewModel>(FormConnectorEnum.DEVICES);
            await geraet.NeuCommand.ExecuteAsync(null);
            geraet.EdtDescription = "Ausgabe";
            Assert.True(geraet.SaveDataAndNotify());
            UcPrinterViewModel drucker = Maske<UcPrinterViewModel>(FormConnectorEnum.PRINTER);
            await drucker.NeuCommand.ExecuteAsync(null);
            drucker.EdtDescription = "Drucker";
            Assert.True(drucker.SaveDataAndNotify());
            UcScannerViewModel scanner = Maske<UcScannerViewModel>(FormConnectorEnum.SCANNER);
            await scanner.NeuCommand.ExecuteAsync(null);
            scanner.EdtDescription = "Leser";
            Assert.True(scanner.SaveDataAndNotify());
            UcSelfserviceRemotePointViewModel fern = Maske<UcSelfserviceRemotePointViewModel>(FormConnectorEnum.SELFSERVICE_REMOTE_POINT);
            await fern.NeuCommand.ExecuteAsync(null);
            fern.DrpBillingModel = fern.BillingItems[0];
            fern.DrpType = fern.TypItems[0];
            fern.EdtDescription = "Fern";
            fern.EdtBearerPassword = fern.EdtBearerPassword2 = "geheim";
            Assert.True(fern.SaveDataAndNotify());

            loader = NeuOeffnen(file);
            geraet = Maske<UcDeviceViewModel>(FormConnectorEnum.DEVICES, p => p is Device d && d.Description == "Ausgabe");
            geraet.EdtDescription = "Ausgabe 2";
            Assert.True(geraet.SaveDataAndNotify());
            drucker = Maske<UcPrinterViewModel>(FormConnectorEnum.PRINTER, p => p is Printer d && d.Description == "Drucker");
            drucker.EdtDescription = "Drucker 2";
            Assert.True(drucker.SaveDataAndNotify());
            scanner = Maske<UcScannerViewModel>(FormConnectorEnum.SCANNER, p => p is Scanner d && d.Description == "Leser");
            scanner.EdtDescription = "Leser 2";
            Assert.True(scanner.SaveDataAndNotify());
            fern = Maske<UcSelfserviceRemotePointViewModel>(FormConnectorEnum.SELFSERVICE_REMOTE_POINT, p => p is SelfserviceRemotePoint);
            Assert.Equal("Fern", fern.EdtDescription);
            fern.EdtDescription = "Fern 2";
            Assert.True(fern.SaveDataAndNotify());

            loader = NeuOeffnen(file);
            Assert.Single(loader.GetDeviceCtl().GetReservoir().GetSmartProducts((short)1), d => d.Description == "Ausgabe 2");
            Assert.Single(loader.GetPrinterCtl().GetReservoir().GetSmartProducts<Printer>((short)1), d => d.Description == "Drucker 2");
            Assert.Single(loader.GetScannerCtl().GetReservoir().GetSmartProducts((short)1), d => d.Description == "Leser 2");
            Assert.Single(loader.GetSelfserviceRemotePointCtl().GetReservoir().GetSmartProducts<SelfserviceRemotePoint>(true), d => d.Description == "Fern 2");

            await LoeschenBestaetigt(Maske<UcDeviceViewModel>(FormConnectorEnum.DEVICES, p => p is Device));
            await LoeschenBestaetigt(Maske<UcPrinterViewModel>(FormConnectorEnum.PRINTER, p => p is Printer));
            await LoeschenBestaetigt(Maske<UcScannerViewModel>(FormConnectorEnum.SCANNER, p => p is Scanner));
            await LoeschenBestaetigt(Maske<UcSelfserviceRemotePointViewModel>(FormConnectorEnum.SELFSERVICE_REMOTE_POINT, p => p is SelfserviceRemotePoint));
            loader = NeuOeffnen(file);
            Assert.Empty(loader.GetDeviceCtl().GetReservoir().GetSmartProducts((short)1));
            Assert.Empty(loader.GetPrinterCtl().GetReservoir().GetSmartProducts<Printer>((short)1));
            Assert.Empty(loader.GetScannerCtl().GetReservoir().GetSmartProducts((short)1));
            Assert.Empty(loader.GetSelfserviceRemotePointCtl().GetReservoir().GetSmartProducts<SelfserviceRemotePoint>(true));
        }
    }
}
