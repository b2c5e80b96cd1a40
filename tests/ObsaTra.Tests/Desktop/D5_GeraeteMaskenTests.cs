using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.GeraeteUndKassen;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Validater;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// The device masks whose popups open the CAN node and article dialogs of other parts,
    /// through their view models on a module file the test creates.
    /// </summary>
    public class D5_GeraeteMaskenTests
    {
        private static T Maske<T>(T vm, MenueKnoten knoten) where T : MaskeViewModel
        {
            vm.Starten(knoten);
            return vm;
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
