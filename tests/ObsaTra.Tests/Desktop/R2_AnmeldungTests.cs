using System.Net;
using System.Net.Sockets;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Model;
using ObsaTra.Model.PWA;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// The stored login and the sign-in through their own classes: the options store the login
    /// with the login window's key, so the login window shows it again; the login window sends the
    /// typed user and password to the portal address of the setting TALTANOR_API_BASEURL, and a
    /// refusal offers Offline or PIN.
    /// </summary>
    public class R2_AnmeldungTests
    {
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(R2_AnmeldungTests).Assembly);

        [Fact]
        public async Task Options_StoreTheLogin_AndTheLoginWindowShowsItAgain()
        {
            bool testLauf = ObsaTra.Desktop.StartArgumente.TestLauf;
            // A restart that the save asks for stays a console line.
            ObsaTra.Desktop.StartArgumente.TestLauf = true;
            try
            {
                (string, string) angezeigt = await Sitzung.Dispatch(async () =>
                {
                    Dialog.FesteAntwort = DialogErgebnis.Ok;
                    FrmOptionen.Automatik = async f =>
                    {
                        await D2_AuswahlTests.Geoeffnet();
                        f.EdtApiUser.Text = "r2@example.org";
                        f.EdtApiPassword.Text = "geheim";
                        f.BtnSpeichern.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    };
                    try
                    {
                        await FrmOptionen.ZeigeAsync(_ => Task.FromResult<string>(null), () => Task.FromResult<string>(null));
                    }
                    finally
                    {
                        Dialog.FesteAntwort = null;
                    }
                    FrmLogin login = new FrmLogin(new PwaConnection());
                    return (login.EdtMail.Text, login.EdtPasword.Text);
                }, System.Threading.CancellationToken.None);

                Assert.Equal(("r2@example.org", "geheim"), angezeigt);
                Assert.DoesNotContain("r2@", ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.TALTANOR_USER_LOGIN));
            }
            finally
            {
                ObsaTra.Desktop.StartArgumente.TestLauf = testLauf;
            }
        }

        [Fact]
        public async Task Login_SendsTheTypedUserToTheAddressOfTheSetting_AndARefusalOffersOfflineOrPin()
        {
            TcpListener frei = new TcpListener(IPAddress.Loopback, 0);
            frei.Start();
            int port = ((IPEndPoint)frei.LocalEndpoint).Port;
            frei.Stop();
            using HttpListener portal = new HttpListener();
            portal.Prefixes.Add($"http://127.0.0.1:{port}/r2/");
            portal.Start();
            Task<(string, string)> anfrage = Task.Run(async () =>
            {
                HttpListenerContext k = await portal.GetContextAsync();
                string formular = await new StreamReader(k.Request.InputStream).ReadToEndAsync();
                k.Response.StatusCode = 401;
                k.Response.Close();
                return (k.Request.Url!.AbsolutePath, formular);
            });
            bool gesperrt = FrmLogin.ServerGesperrt;
            ObsaTraConfig.Instance.SetConfigValue(ObsaTraConfigEnum.TALTANOR_API_BASEURL, $"http://127.0.0.1:{port}/r2/");
            FrmLogin.ServerGesperrt = false;
            try
            {
                LoginMode modus = await Sitzung.Dispatch(async () =>
                {
                    FrmLogin f = new FrmLogin(new PwaConnection());
                    f.EdtMail.Text = "r2@example.org";
                    f.EdtPasword.Text = "geheim & mehr";
                    Dialog.FesteAuswahl = 1;
                    await f.BtnLogin_ClickAsync();
                    return f.Modus;
                }, System.Threading.CancellationToken.None);

                (string pfad, string formular) = await anfrage.WaitAsync(TimeSpan.FromSeconds(5));
                var felder = System.Web.HttpUtility.ParseQueryString(formular);
                Assert.EndsWith("obsaTraConfiguration/token", pfad);
                Assert.Equal(new[] { "password", "r2@example.org", "geheim & mehr" }, new[] { felder["grant_type"], felder["username"], felder["password"] });
                Assert.Equal(LoginMode.SECURETY_PIN, modus);
            }
            finally
            {
                ObsaTraConfig.Instance.SetConfigValue(ObsaTraConfigEnum.TALTANOR_API_BASEURL, "");
                FrmLogin.ServerGesperrt = gesperrt;
                Dialog.FesteAuswahl = null;
            }
        }
    }
}
