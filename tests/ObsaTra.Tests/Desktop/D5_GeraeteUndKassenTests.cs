using Avalonia.Headless;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.GeraeteUndKassen;
using ObsaTra.Desktop.Masken.Stammdaten.ProductKey;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Validater;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// Device masks through their view models on a module file the test creates: a new device
    /// reaches the file, and the checks a mask makes before it saves refuse bad input.
    /// </summary>
    public class D5_GeraeteUndKassenTests
    {
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(D5_GeraeteUndKassenTests).Assembly);

        private static T Maske<T>(T vm, MenueKnoten knoten) where T : MaskeViewModel
        {
            vm.Starten(knoten);
            return vm;
        }

        [Fact]
        public async Task Printer_NewNetworkPrinter_IsSavedIntoTheModuleFile()
        {
            string file = TestModuleFile.Create("d5drucker");
            DataLoader loader = TestModuleFile.Open(file);
            int vorher = loader.GetPrinterCtl().GetReservoir().GetSmartProducts<Printer>((short)1).Count;
            UcPrinterViewModel vm = Maske(new UcPrinterViewModel(),
                new MenueKnoten(FormConnectorEnum.PRINTER, null, loader.GetPrinterCtl()));
            await vm.NeuCommand.ExecuteAsync(null);
            Assert.True(vm.NeuAnlageModus);
            vm.EdtDescription = "Bondrucker Theke";
            vm.SaveDataAndNotify();

            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            loader = TestModuleFile.Open(file);
            List<Printer> drucker = loader.GetPrinterCtl().GetReservoir().GetSmartProducts<Printer>((short)1);
            Assert.Equal(vorher + 1, drucker.Count);
            Assert.Contains(drucker, d => d.Description == "Bondrucker Theke");
        }

        [Fact]
        public async Task Printer_AnIpAddressThatCannotBeRead_IsNotSaved()
        {
            string file = TestModuleFile.Create("d5drucker_ip");
            DataLoader loader = TestModuleFile.Open(file);
            UcPrinterViewModel vm = Maske(new UcPrinterViewModel(),
                new MenueKnoten(FormConnectorEnum.PRINTER, null, loader.GetPrinterCtl()));
            await vm.NeuCommand.ExecuteAsync(null);
            vm.EdtDescription = "Netzdrucker";
            vm.DrpInterface = vm.InterfaceItems.First(i => i.Id == (int)InterfaceBaseTypeEnum.NETWORK);
            vm.EdtIPAdress = "10.0.0,5";

            Assert.False(vm.SaveData());
            Assert.DoesNotContain(loader.GetPrinterCtl().GetReservoir().GetSmartProducts<Printer>((short)1), d => d.Description == "Netzdrucker");

            vm.EdtIPAdress = "10.0.0.5";
            Assert.True(vm.SaveData());
            Printer gespeichert = Assert.Single(loader.GetPrinterCtl().GetReservoir().GetSmartProducts<Printer>((short)1), d => d.Description == "Netzdrucker");
            Assert.Equal(Util.IpToLong("10.0.0.5"), gespeichert.Interface.Network!.Ip);
        }

        [Fact]
        public async Task SelfserviceRemotePoint_IsSavedOnlyWhenThePasswordRepeatMatches()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d5fernpunkt"));
            UcSelfserviceRemotePointViewModel vm = Maske(new UcSelfserviceRemotePointViewModel(),
                new MenueKnoten(FormConnectorEnum.SELFSERVICE_REMOTE_POINT, null, new SelfserviceRemotePointValidator(),
                    loader.GetSelfserviceRemotePointCtl()));
            await vm.NeuCommand.ExecuteAsync(null);
            int vorher = loader.GetSelfserviceRemotePointCtl().GetReservoir().GetSmartProducts<SelfserviceRemotePoint>(true).Count;
            vm.DrpBillingModel = vm.BillingItems[0];
            vm.DrpType = vm.TypItems[0];
            vm.EdtBearerPassword = "geheim";
            vm.EdtBearerPassword2 = "geheimer";

            Assert.False(vm.SaveData());
            Assert.Equal(vorher, loader.GetSelfserviceRemotePointCtl().GetReservoir().GetSmartProducts<SelfserviceRemotePoint>(true).Count);

            vm.EdtBearerPassword2 = "geheim";
            Assert.True(vm.SaveData());
            Assert.Equal(vorher + 1, loader.GetSelfserviceRemotePointCtl().GetReservoir().GetSmartProducts<SelfserviceRemotePoint>(true).Count);
        }

        [Fact]
        public async Task Device_WithAnAnswerThatIsNoHexValue_IsNotSaved()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d5geraet"));
            short modul = DataLoaderFactory.Instance.GetActiveModuleNr();
            UcDeviceViewModel vm = Maske(new UcDeviceViewModel(),
                new MenueKnoten(FormConnectorEnum.DEVICES, null, new DeviceValidator(), loader.GetDeviceCtl()));
            await vm.NeuCommand.ExecuteAsync(null);
            int vorher = loader.GetDeviceCtl().GetReservoir().GetSmartProducts(modul).Count;
            Assert.True(vm.NeuAnlageModus);
            vm.DrpProtocol = vm.ProtocolItems.First(p => { vm.DrpProtocol = p; return vm.PositivNegativSichtbar; });
            vm.EdtDescription = "Ausgabe Theke";
            vm.EdtPositiv = "XZ";
            vm.EdtNegativ = "15";

            Assert.False(vm.SaveData());
            Assert.Equal(vorher, loader.GetDeviceCtl().GetReservoir().GetSmartProducts(modul).Count);

            vm.EdtPositiv = "06";
            vm.SaveDataAndNotify();
            Assert.Equal(vorher + 1, loader.GetDeviceCtl().GetReservoir().GetSmartProducts(modul).Count);
            Assert.Contains(loader.GetDeviceCtl().GetReservoir().GetSmartProducts(modul), d => d.Description == "Ausgabe Theke");
        }
        [Fact]
        public async Task DeviceKeys_EditingAKeyWhileANewKeyIsUnsaved_SavesTheNewKeyFirstInsteadOfDroppingIt()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d5tastebearbeiten"));
            (int imRaster, int gespeichert) = await Sitzung.Dispatch(async () =>
            {
                try
                {
                    DrinkArticle pils = new DrinkArticle { Plu = 4801, Name = "Pils", ShortName1 = "Pils" };
                    pils.SetType(DrinkArticleTypeEnum.KNOWN);
                    Assert.True(loader.GetDrinkArticleCtl().Insert(pils));
                    UcDeviceViewModel geraet = Maske(new UcDeviceViewModel(),
                        new MenueKnoten(FormConnectorEnum.DEVICES, null, new DeviceValidator(), loader.GetDeviceCtl()));
                    await geraet.NeuCommand.ExecuteAsync(null);
                    geraet.EdtDescription = "Ausgabe";
                    Assert.True(geraet.SaveDataAndNotify());
                    Device ausgabe = loader.GetDeviceCtl().GetReservoir().GetSmartProducts((short)1).First(d => d.Description == "Ausgabe");
                    UcDeviceKeysViewModel vm = Maske(new UcDeviceKeysViewModel(),
                        new MenueKnoten(FormConnectorEnum.DEVICES_KEY, ausgabe.DBKey, new DeviceValidator(), loader.GetDeviceCtl()));
                    FrmSelectArticle.Automatik = f => { f.TestUnbenutzt(false); f.TestZeile(0); f.TestAuswaehlen(); return Task.CompletedTask; };
                    await vm.TestTasteNeu();
                    Assert.True(vm.SaveDataAndNotify());
                    FrmSelectArticle.Automatik = f => { f.TestUnbenutzt(false); f.TestZeile(0); f.TestAuswaehlen(); return Task.CompletedTask; };
                    await vm.TestTasteNeu();

                    // The stored key is edited; the question about the unsaved data is answered with yes.
                    Dialog.FesteAntwort = DialogErgebnis.Ja;
                    FrmProductKey.Automatik = f => D2_AuswahlTests.Geoeffnet();
                    await vm.TestBearbeiten(0);
                    return (vm.Tasten.Count, loader.GetKeyCtl().GetKeys(ausgabe).Count);
                }
                finally
                {
                    Dialog.FesteAntwort = null;
                    FrmSelectArticle.Automatik = null;
                    FrmProductKey.Automatik = null;
                }
            }, System.Threading.CancellationToken.None);

            Assert.Equal(2, imRaster);
            Assert.Equal(2, gespeichert);
        }

        [Fact]
        public async Task Scanner_PinLengthOutsideFourToTwentyFive_IsNotSaved()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d5scanner"));
            short modul = DataLoaderFactory.Instance.GetActiveModuleNr();
            UcScannerViewModel vm = Maske(new UcScannerViewModel(),
                new MenueKnoten(FormConnectorEnum.SCANNER, null, new ScannerValidator(), loader.GetScannerCtl()));
            await vm.NeuCommand.ExecuteAsync(null);
            Assert.True(vm.NeuAnlageModus);
            int vorher = loader.GetScannerCtl().GetReservoir().GetSmartProducts(modul).Count;
            vm.DrpScannerTyp = vm.TypItems.First(t => { vm.DrpScannerTyp = t; return vm.PinSichtbar; });
            vm.EdtDescription = "Kartenleser";
            vm.NmPinLength = 3;

            Assert.False(vm.SaveData());
            Assert.Equal(vorher, loader.GetScannerCtl().GetReservoir().GetSmartProducts(modul).Count);

            vm.NmPinLength = 6;
            Assert.True(vm.SaveData());
            Assert.Contains(loader.GetScannerCtl().GetReservoir().GetSmartProducts(modul), s => s.Description == "Kartenleser");
        }
    }
}
