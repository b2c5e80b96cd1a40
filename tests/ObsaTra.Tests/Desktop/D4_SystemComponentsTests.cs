using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Threading;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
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
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(D4_SystemComponentsTests).Assembly);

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

        /// <summary>
        /// On the UI thread: a barrel switcher's lines cannot shrink while a venting uses line 23,
        /// so the save after the additional-parameters window shows an error message, which the
        /// user closes. The save waits for it without blocking the thread the message needs.
        /// </summary>
        [Fact]
        public async Task CanNode_AdditionalParamsSaved_AMessageDuringTheSave_CanBeClosed()
        {
            Task<bool> lauf = Sitzung.Dispatch(async () =>
            {
                DataLoader loader = NeueDatei("d4knotenparam");
                short modul = DataLoaderFactory.Instance.GetActiveModuleNr();
                UcCanNodeViewModel neu = await NeuerKnotenAsync();
                neu.DrpCircuitBoardType = neu.CircuitBoardTypeItems.First(x => x.Id == (int)CircuitBoardTypeEnum.UMSCHALTER);
                neu.DrpCircuitBoard = neu.CircuitBoardItems.First(x => x.Id == (int)CircuitBoardEnum.BARREL_SWITCHER_MULTI_4244);
                neu.ChkBarrelLine = true;
                neu.EdtBarrelLineDescription = "L";
                neu.EdtBarrelLineCount = 3;
                Assert.True(await neu.SpeichernAsync());
                CanNode knoten = loader.GetCanNodeCtl().GetReservoir().GetSmartProducts(modul).Single();
                TapStartVenting venting = new TapStartVenting(modul) { Description = "V" };
                venting.SetEmptyIndicator(loader.GetEmptyIndicatorCtl().GetEmptyIndicatorByAddress(modul, knoten.BusId, 23));
                Assert.True(loader.GetTapStartVentingCtl().Insert(venting));

                UcCanNodeViewModel vm = new UcCanNodeViewModel();
                vm.Starten(new MenueKnoten(FormConnectorEnum.CAN_NODE_NO_DISPLAY, knoten.DBKey, new ObsaTra.Model.Validater.CircuitBoardValidator(), loader.GetCircuitBoardCtl()));
                vm.EdtBarrelLineCount = 1;
                FrmCanNodeObjectsParams.Automatik = f => { f.Speichern(); return Task.CompletedTask; };
                // The message window is closed once it is open, as the user closes it.
                using (Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) =>
                       {
                           if (w.Title == Ausgabetexte.Error) Dispatcher.UIThread.Post(w.Close);
                       }))
                {
                    await vm.BtnAdditionalParamsAsync();
                }
                return true;
            }, System.Threading.CancellationToken.None);

            Assert.True(await lauf.WaitAsync(TimeSpan.FromSeconds(30)));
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
