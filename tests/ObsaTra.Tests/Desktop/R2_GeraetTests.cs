using Avalonia.Headless;
using ObsaTra.DataManager;
using ObsaTra.Desktop;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Desktop.Views;
using ObsaTra.Model;
using ObsaTra.Model.Client;
using ObsaTra.Model.Data;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// The device jobs' own rules: the address that Synchronise, Upload and the connection check
    /// use after a file is opened, the Synchronise entry of the Daten menu, and transfers to a
    /// device that does not answer (a closed port on this machine).
    /// </summary>
    public class R2_GeraetTests
    {
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(R2_GeraetTests).Assembly);

        /// <summary>A module file whose module 1 names the device address (as a device writes it), or none.</summary>
        private static string Datei(string name, string? adresse)
        {
            string datei = TestModuleFile.Create(name);
            DataLoader loader = TestModuleFile.Open(datei);
            if (adresse != null)
                Assert.True(loader.GetKeyValueStoreCtl().Insert(new KeyValueStore("Eeprom:1:IF0Address") { Value = adresse }));
            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            return datei;
        }

        [Fact]
        public async Task OpeningAFile_TakesTheAddressOfItsModule_ForSynchroniseAndTheDeviceJobs()
        {
            string mitAdresse = Datei("r2geraet", "127.0.0.1");
            string ohneAdresse = Datei("r2ohne", null);
            ObsaTraClient.SetOffline();

            (string ip, string syncIp, string ohne) = await Sitzung.Dispatch(async () =>
            {
                Dialog.FesteAntwort = DialogErgebnis.Ok;
                HauptfensterViewModel vm = new HauptfensterViewModel();
                Hauptfenster fenster = new Hauptfenster { DataContext = vm };
                StartArgumente.Anwenden(new[] { "--testlauf", "--datei", mitAdresse }, fenster, vm, null);
                fenster.Show();
                for (int i = 0; i < 200 && (vm.Laedt || !vm.DatenGeladen); i++)
                    await Task.Delay(50);
                string geoeffnet = DataLoaderFactory.Instance.IpAddress;
                string imDialog = "";
                SynchronisationForm.Automatik = async f =>
                {
                    await Task.Delay(100);
                    imDialog = f.LblIPAddress.Text ?? "";
                    f.BtnExit.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Avalonia.Controls.Button.ClickEvent));
                };
                await SynchronisationForm.ZeigeAsync();
                await vm.OeffneAsync(ohneAdresse);
                string danach = DataLoaderFactory.Instance.IpAddress;
                fenster.Close();
                Dialog.FesteAntwort = null;
                return (geoeffnet, imDialog, danach);
            }, System.Threading.CancellationToken.None);

            Assert.Equal("127.0.0.1", ip);
            Assert.Equal("127.0.0.1", syncIp);
            // The next file without an address keeps none of the previous one.
            Assert.Equal("", ohne);
        }

        [Fact]
        public async Task SynchroniseEntry_FollowsTheSynchronisationCheck()
        {
            (bool aktiv, bool grau) = await Sitzung.Dispatch(() =>
            {
                HauptfensterViewModel vm = new HauptfensterViewModel();
                MenueEintrag Eintrag() => vm.DatenMenue.OfType<MenueEintrag>().Single(e => e.Text == Ausgabetexte.MN_mniSynchronice);
                vm.SynchronisierenAktiv = true;
                bool an = Eintrag().Aktiv;
                vm.SynchronisierenAktiv = false;
                return Task.FromResult((an, !Eintrag().Aktiv));
            }, System.Threading.CancellationToken.None);

            Assert.True(aktiv);
            Assert.True(grau);
        }

        [Fact]
        public void TransfersToADeviceThatDoesNotAnswer_FailAndLeaveTheOpenDataUsable()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("r2stumm"));
            ObsaTraClient.SetOnline();
            const string stumm = "127.0.0.1:9";
            bool? hoch = null, runter = null;
            string? meldung = null;
            try
            {
                new Thread_UPLOAD_DATA(stumm, ok => hoch = ok, (_, _, _) => true, (_, text) => meldung = text).RunUploadObsaTra();
                new Thread_DOWNLOAD_DATA(true, stumm, ok => runter = ok).InstanceMethodAsync();
            }
            finally
            {
                ObsaTraClient.SetOffline();
            }

            Assert.False(hoch);
            Assert.False(runter);
            Assert.Null(meldung);
            // The upload closes the module files to send them and opens them again after the failure.
            Assert.True(loader.GetKeyValueStoreCtl().Insert(new KeyValueStore("r2 nach dem Upload") { Value = "x" }));
            Assert.False(DataLoaderFactory.Instance.IsClosed());
        }
    }
}
