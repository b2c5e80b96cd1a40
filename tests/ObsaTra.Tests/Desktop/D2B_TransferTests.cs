using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Model;
using ObsaTra.Model.Client;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// The please-wait window that runs the device transfers, on a branch that needs no device: no
    /// run here contacts a device.
    /// </summary>
    public class D2B_TransferTests
    {
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(D2B_TransferTests).Assembly);

        [Fact]
        public async Task UploadData_ToAnInvalidIp_IsRefusedWithTheErrorTextBeforeAnyTransferStarts()
        {
            var (zustand, text, ergebnis) = await Sitzung.Dispatch(async () =>
            {
                var form = new PleaseWaitForm(PleaseWaitJob.UPLOAD_DATA);
                form.SetUploadObsatraParm("999.1.2.3");
                var zeige = form.ZeigeAsync();
                Avalonia.Threading.Dispatcher.UIThread.RunJobs();
                string z = form.TestZustand();
                string t = form.LblInfo.Text;
                form.BtnDone.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                return (z, t, await zeige);
            }, System.Threading.CancellationToken.None);

            Assert.Equal(Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.IpAdresse), text);
            // The progress bar never ran: the error panel is shown in red right away.
            Assert.Contains("Warten=False Info=True", zustand);
            Assert.Contains("rot=True", zustand);
            Assert.Equal(BitteWartenErgebnis.Fehler, ergebnis);
        }
    }
}
