using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.SystemComponents;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;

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
        /// The node of the program's own menu tree for the open module, with its validator and
        /// controller.
        /// </summary>
        private static MenueKnoten Knoten(FormConnectorEnum fce)
        {
            MenueBaum baum = new MenueBaum(DataLoaderFactory.Instance.GetActiveModuleNr());
            baum.CrtFormConnectorTree(TaltanorUserLevel.DEVELOPMENT);
            MenueKnoten knoten = baum.FindKnoten(fce);
            Assert.NotNull(knoten);
            return knoten;
        }

        /// <summary>
        /// Starts the scale door mask on its tree node and begins a new door.
        /// </summary>
        private static async Task<UcScaleDoorViewModel> NeueTuerAsync(string beschreibung)
        {
            UcScaleDoorViewModel vm = new UcScaleDoorViewModel();
            vm.Starten(Knoten(FormConnectorEnum.SCALE_DOORS));
            await vm.NeuCommand.ExecuteAsync(null);
            Assert.True(vm.NeuAnlageModus);
            vm.EdtDescription = beschreibung;
            vm.DrpDisplaysAndMainLocks = vm.DisplaysAndMainLocks.FirstOrDefault();
            return vm;
        }

        /// <summary>
        /// Starts the CAN node mask on its tree node and begins a new node.
        /// </summary>
        private static async Task<UcCanNodeViewModel> NeuerKnotenAsync()
        {
            UcCanNodeViewModel vm = new UcCanNodeViewModel();
            vm.Starten(Knoten(FormConnectorEnum.CAN_NODE_NO_DISPLAY));
            await vm.NeuCommand.ExecuteAsync(null);
            Assert.True(vm.NeuAnlageModus);
            return vm;
        }

        [Fact]
        public async Task CanNode_NewValveBoard_IsSavedIntoTheModuleFile()
        {
            string file = TestModuleFile.Create("d4knotenneu");
            DataLoader loader = TestModuleFile.Open(file);
            int vorher = loader.GetCanNodeCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()).Count;
            UcCanNodeViewModel vm = await NeuerKnotenAsync();
            // Type, board and bus address are picked as the user picks them; each choice fills the next list.
            vm.DrpCircuitBoardType = vm.CircuitBoardTypeItems.First(x => x.Id == (int)CircuitBoardTypeEnum.VENTILBOARD);
            vm.DrpCircuitBoard = vm.CircuitBoardItems.First();
            vm.DrpAddress = vm.AddressItems.First();
            int adresse = vm.DrpAddress.Id;

            Assert.True(vm.SaveDataAndNotify());

            // Written back into the module file and read again from it.
            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            loader = TestModuleFile.Open(file);
            List<CanNode> knoten = loader.GetCanNodeCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr());
            Assert.Equal(vorher + 1, knoten.Count);
            Assert.Contains(knoten, x => x.BusId == adresse);
        }

        [Fact]
        public async Task ScaleDoor_WithoutDescription_IsNotSaved()
        {
            DataLoader loader = NeueDatei("d4tuercheck");
            int vorher = loader.GetScaleDoorCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()).Count;

            Assert.False((await NeueTuerAsync("")).SaveDataAndNotify());
            Assert.Equal(vorher, loader.GetScaleDoorCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()).Count);
        }

        [Fact]
        public async Task CanNode_WithoutBusAddress_IsNotSaved()
        {
            DataLoader loader = NeueDatei("d4knoten");
            int vorher = loader.GetCanNodeCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()).Count;
            UcCanNodeViewModel vm = await NeuerKnotenAsync();
            vm.DrpCircuitBoardType = vm.CircuitBoardTypeItems.First(x => x.Id == (int)CircuitBoardTypeEnum.VENTILBOARD);
            vm.DrpCircuitBoard = vm.CircuitBoardItems.First();
            vm.DrpAddress = null;

            Assert.False(vm.SaveDataAndNotify());
            Assert.Equal(vorher, loader.GetCanNodeCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()).Count);
        }

        [Fact]
        public async Task Valve_WithoutCanNode_IsNotSaved()
        {
            DataLoader loader = NeueDatei("d4ventil");
            int vorher = loader.GetValveCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()).Count;
            UcValvesViewModel vm = new UcValvesViewModel();
            vm.Starten(Knoten(FormConnectorEnum.VALVES_AND_TAPS));
            await vm.NeuCommand.ExecuteAsync(null);
            Assert.True(vm.NeuAnlageModus);
            // The new valve offers its types; no CAN node is chosen.
            Assert.NotEmpty(vm.ValveTypeItems);

            Assert.False(vm.SaveDataAndNotify());
            Assert.Equal(vorher, loader.GetValveCtl().GetReservoir().GetSmartProducts(DataLoaderFactory.Instance.GetActiveModuleNr()).Count);
        }
    }
}
