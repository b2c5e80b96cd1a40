using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.SystemComponents;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Validater;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// System-component masks through their view models on a module file the test creates: a new
    /// entry reaches the file, and the checks a mask makes before it saves refuse bad input.
    /// </summary>
    public class D4_SystemComponentsTests
    {
        private static DataLoader NeueDatei(string name)
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create(name));
            Assert.NotNull(loader);
            return loader;
        }

        /// <summary>
        /// Starts the scale door mask on a tree node the way the menu tree builds it.
        /// </summary>
        private static UcScaleDoorViewModel TuerMaske(DataLoader loader)
        {
            UcScaleDoorViewModel vm = new UcScaleDoorViewModel();
            vm.Starten(new MenueKnoten(FormConnectorEnum.SCALE_DOORS, null, new ScaleDoorValidator(), loader.GetScaleDoorCtl()));
            return vm;
        }

        private static async Task<UcScaleDoorViewModel> NeueTuerAsync(DataLoader loader, string beschreibung)
        {
            UcScaleDoorViewModel vm = TuerMaske(loader);
            await vm.NeuCommand.ExecuteAsync(null);
            Assert.True(vm.NeuAnlageModus);
            vm.EdtDescription = beschreibung;
            vm.DrpDisplaysAndMainLocks = vm.DisplaysAndMainLocks.FirstOrDefault();
            return vm;
        }

        [Fact]
        public async Task ScaleDoor_New_IsSavedIntoTheModuleFile()
        {
            string file = TestModuleFile.Create("d4tuer");
            DataLoader loader = TestModuleFile.Open(file);
            UcScaleDoorViewModel vm = await NeueTuerAsync(loader, "Kuehlraum");

            Assert.True(vm.SaveDataAndNotify());

            // Written back into the module file and read again from it.
            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            loader = TestModuleFile.Open(file);
            Assert.Contains(loader.GetScaleDoorCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()), x => x.Description == "Kuehlraum");
        }

        [Fact]
        public async Task ScaleDoor_WithoutDescriptionOrWithATakenOne_IsNotSaved()
        {
            DataLoader loader = NeueDatei("d4tuercheck");
            Assert.True((await NeueTuerAsync(loader, "Lager")).SaveDataAndNotify());
            int vorher = loader.GetScaleDoorCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()).Count;

            Assert.False((await NeueTuerAsync(loader, "")).SaveDataAndNotify());
            Assert.False((await NeueTuerAsync(loader, "Lager")).SaveDataAndNotify());
            Assert.Equal(vorher, loader.GetScaleDoorCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()).Count);
        }

        [Fact]
        public async Task CanNode_WithoutBusAddress_IsNotSaved()
        {
            DataLoader loader = NeueDatei("d4knoten");
            int vorher = loader.GetCanNodeCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()).Count;
            UcCanNodeViewModel vm = new UcCanNodeViewModel();
            vm.Starten(new MenueKnoten(FormConnectorEnum.CAN_NODE_NO_DISPLAY, null));
            await vm.NeuCommand.ExecuteAsync(null);
            Assert.True(vm.NeuAnlageModus);

            vm.DrpAddress = null;

            Assert.False(vm.SaveDataAndNotify());
            Assert.Equal(vorher, loader.GetCanNodeCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()).Count);
        }
    }
}
