using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Stammdaten;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Validater;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// Master-data masks through their view models on a module file the test creates: a changed
    /// field reaches the file, and the checks a mask makes before it saves refuse bad input.
    /// </summary>
    public class D3_StammdatenTests
    {
        /// <summary>
        /// Starts a mask on a tree node the way the menu tree builds it.
        /// </summary>
        private static T Maske<T>(T vm, MenueKnoten knoten) where T : MaskeViewModel
        {
            vm.Starten(knoten);
            return vm;
        }

        private static DataLoader NeueDatei(string name)
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create(name));
            Assert.NotNull(loader);
            return loader;
        }

        [Fact]
        public void LocationSettings_ChangedName_IsSavedIntoTheModuleFile()
        {
            string file = TestModuleFile.Create("d3ort");
            TestModuleFile.Open(file);
            UcLocationSettingsViewModel vm = Maske(new UcLocationSettingsViewModel(),
                new MenueKnoten(FormConnectorEnum.LOCATION_SETTINGS, new DBKey("default")));

            vm.EdtName = "Gasthaus am See";
            Assert.True(vm.DatenGeaendert || vm.DataChanged());
            Assert.True(vm.SaveDataAndNotify());

            // Written back into the module file and read again from it.
            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            TestModuleFile.Open(file);
            UcLocationSettingsViewModel neu = Maske(new UcLocationSettingsViewModel(),
                new MenueKnoten(FormConnectorEnum.LOCATION_SETTINGS, new DBKey("default")));
            Assert.Equal("Gasthaus am See", neu.EdtName);
            Assert.False(neu.DataChanged());
        }

        [Fact]
        public void AccountingPeriods_ValueOutOfRange_IsNotSaved()
        {
            DataLoader loader = NeueDatei("d3bereich");
            MenueKnoten knoten = new MenueKnoten(FormConnectorEnum.ACCOUNTING_PERIODS, new DBKey("default"),
                new GlobalSettingsValidator(), loader.GetGlobalSettingsCtl());
            UcAccountingPeriodsViewModel vm = Maske(new UcAccountingPeriodsViewModel(), knoten);
            string bisher = vm.NmValveSettleMinutes;

            vm.NmValveSettleMinutes = "1000000";

            Assert.False(vm.SaveDataAndNotify());
            UcAccountingPeriodsViewModel neu = Maske(new UcAccountingPeriodsViewModel(), knoten);
            Assert.Equal(bisher, neu.NmValveSettleMinutes);
        }

        [Fact]
        public async Task MailAccount_WithoutSmtpServer_IsNotSaved()
        {
            DataLoader loader = NeueDatei("d3mail");
            UcMailAccountsViewModel vm = Maske(new UcMailAccountsViewModel(),
                new MenueKnoten(FormConnectorEnum.MAIL_ACCOUNT, null, new EmailAccountValidator(), loader.GetEmailAccountCtl()));
            await vm.NeuCommand.ExecuteAsync(null);
            Assert.True(vm.NeuAnlageModus);
            int vorher = loader.GetEmailAccountCtl().GetReservoir().GetSmartProducts().Count;

            vm.EdtHost = "";
            vm.EdtSender = "kasse@example.org";
            vm.EdtUser = "kasse";
            vm.EdtPassword = "geheim";

            Assert.False(vm.SaveDataAndNotify());
            Assert.Equal(vorher, loader.GetEmailAccountCtl().GetReservoir().GetSmartProducts().Count);

            vm.EdtHost = "smtp.example.org";
            Assert.True(vm.SaveDataAndNotify());
            Assert.Equal(vorher + 1, loader.GetEmailAccountCtl().GetReservoir().GetSmartProducts().Count);
        }
    }
}
