/*
 * Builds and runs a fixed-size Avalonia login window that signs the user in against a web-app
 * server picked from a list, or falls back to an offline login or a rescue PIN.
 * CheckUserLoginAsync creates the window around a new PwaConnection, shows it and waits for the
 * Closed event. It returns that connection when LoginOK ends as SUCCESS or RESCUEPIN_OK, and null
 * otherwise. The login handler works through _loginMode: a failed web-app login offers Offline or
 * Security PIN, and a failed offline or PIN check switches back to WEB_APP. SwitchMode keeps the
 * mode, the label texts and the field visibility in step.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.PWA;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static ObsaTra.Model.Util;

namespace ObsaTra.Desktop.Masken.Auswahl;

/// <summary>
/// Maske für den Login des Nutzers
/// </summary>
public sealed partial class FrmLogin {

    #region Properties

    /// <summary>
    /// One-shot hook: CheckUserLoginAsync takes the callback, clears this property and runs the
    /// callback when the window opens, so it affects only the next window created.
    /// </summary>
    public static Func<FrmLogin, Task> Automatik { get; set; }
    public Button BtnLogin, BtnCancel;

    /// <summary>
    /// When true, the web-app login is not attempted and counts as ERROR, which leads straight to
    /// the alternative-login dialog.
    /// </summary>
    public static bool ServerGesperrt { get; set; } = false;

    public Window Fenster { get; }

    /// <summary>
    /// Reset to UNKNOWN at the start of every login click and read by CheckUserLoginAsync after the
    /// window has closed.
    /// </summary>
    public LoginState LoginOK { get; private set; } = LoginState.UNKNOWN;

    public LoginMode Modus => _loginMode;

    public ComboBox CmbxSsaWebApp { get; }
    public TextBox EdtMail { get; }
    public TextBox EdtPasword { get; }
    public TextBlock LblMail { get; }
    public TextBlock LblPasword { get; }
    public TextBlock LblServer { get; }
    public Image PbxCompany { get; }

    private const double Schrift975 = 13d;

    /// <summary>
    /// The same key decrypts the stored credentials on load and encrypts the typed credentials
    /// before they go to the connection.
    /// </summary>
    private const string verschlüsselSchlüssel = PwaApi.LoginSchluessel;

    private static readonly FontFamily TaltanorSchrift = FontFamily.Default;

    /// <summary>
    /// Holds the eight info labels so that SetComponend can show or hide them in one loop.
    /// </summary>
    private readonly List<TextBlock> _infoZeilen = new();
    private readonly TextBlock _lblInfo01;
    private readonly TextBlock _lblInfo02;
    private readonly TextBlock _lblInfo03;
    private readonly TextBlock _lblInfo03a;
    private readonly TextBlock _lblInfo03b;
    private readonly TextBlock _lblInfo04a;
    private readonly TextBlock _lblInfo04b;
    private readonly TextBlock _lblInfo05;
    /// <summary>
    /// Supplied by the caller and handed back by CheckUserLoginAsync; this form initialises it and
    /// sets its API and user.
    /// </summary>
    private readonly PwaConnection _pwaConnection;
    /// <summary>
    /// Starts at the enum's default value and is changed only through SwitchMode.
    /// </summary>
    private LoginMode _loginMode;

    #endregion

    #region Konstruktor

    public FrmLogin(PwaConnection pwaConnection) {
        _pwaConnection = pwaConnection;

        #region TableLayoutPanel

        Window frm = new() {
            Width = 432, Height = 509,
            CanResize = false, CanMinimize = false, CanMaximize = false,
            ShowInTaskbar = true, WindowStartupLocation = WindowStartupLocation.CenterScreen,
            FontSize = Farbschemata.HauptGroesse,
            Background = Uebertragung.MaskenFlaeche
        };
        Fenster = frm;

        _lblInfo01 = Info(); _lblInfo02 = Info(); _lblInfo03 = Info();
        _lblInfo03a = Info(); _lblInfo03b = Info(); _lblInfo04a = Info(); _lblInfo04b = Info();
        _lblInfo05 = Info();
        _infoZeilen.AddRange(new[] { _lblInfo01, _lblInfo02, _lblInfo03, _lblInfo03a, _lblInfo03b, _lblInfo04a, _lblInfo04b, _lblInfo05 });

        PbxCompany = new Image { Stretch = Stretch.Uniform, Margin = new Thickness(3) };
        // Rows 0 to 8; the labels use rows 1–3 and 5–7, and row 4 stays empty as a spacer. The
        // logo spans rows 0–7 across both columns and overlaps the labels, but SetComponend never
        // shows the logo and the labels together.
        Grid tlpInfo = new() {
            Width = 420, Height = 205,
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            RowDefinitions = new RowDefinitions("20,25,25,25,20,25,25,25,*"),
        };
        Grid.SetRowSpan(PbxCompany, 8);
        void add(Control c, int zeile, int spalte, int spaltenSpanne = 1) {
            Grid.SetRow(c, zeile);
            Grid.SetColumn(c, spalte);
            Grid.SetColumnSpan(c, spaltenSpanne);
            tlpInfo.Children.Add(c);
        }
        add(PbxCompany, 0, 0, 2);
        add(_lblInfo01, 1, 0, 2);
        add(_lblInfo02, 2, 0, 2);
        add(_lblInfo03, 3, 0, 2);
        // Rows 5 and 6 split into a caption in the left column and its value in the right column.
        add(_lblInfo03a, 5, 0); add(_lblInfo03b, 5, 1);
        add(_lblInfo04a, 6, 0); add(_lblInfo04b, 6, 1);
        add(_lblInfo05, 7, 0, 2);

        #endregion

        #region Eingabefelder

        LblServer = new TextBlock { FontSize = Schrift975 };
        CmbxSsaWebApp = new ComboBox {
            Width = 402, Height = 21,
            MinHeight = 0,
            Padding = new Thickness(4, 0),
            FontSize = Farbschemata.HauptGroesse
        };

        LblMail = new TextBlock { FontSize = Schrift975 };
        EdtMail = new TextBox {
            Width = 402, Height = 22,
            MinHeight = 0,
            Padding = new Thickness(2, 1),
            FontSize = Schrift975
        };

        LblPasword = new TextBlock { FontSize = Schrift975 };
        EdtPasword = new TextBox {
            Width = 401, Height = 22,
            MinHeight = 0,
            PasswordChar = '●',
            Padding = new Thickness(2, 1),
            FontSize = Schrift975
        };

        #endregion

        #region Knöpfe und Layout

        // The buttons are created without text; TranslateComponent adds it afterwards through
        // SetzeKnopfText.
        BtnLogin = Uebertragung.Knopf("", "Save_On_32px", 125, 44);
        BtnCancel = Uebertragung.Knopf("", "Cancel_On_32px", 123, 44);

        Canvas cvsEingabe = new() { Width = 420, Height = 221 };
        cvsEingabe.Setze(new Border {
            Width = 420, Height = 215,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(3),
            BorderBrush = new SolidColorBrush(Color.FromRgb(220, 220, 220))
        }, 0, 6);

        cvsEingabe.Setze(LblServer, 0, 25);
        cvsEingabe.Setze(CmbxSsaWebApp, 0, 44);
        cvsEingabe.Setze(LblMail, 0, 82);
        cvsEingabe.Setze(EdtMail, 0, 101);
        cvsEingabe.Setze(LblPasword, 0, 147);
        cvsEingabe.Setze(EdtPasword, 0, 175);

        Canvas cvsLstTst = new() { Width = 432, Height = 59, Background = Uebertragung.FussFlaeche };
        cvsLstTst.Setze(BtnLogin, 5, 7);
        cvsLstTst.Setze(BtnCancel, 305, 7);

        Canvas inh = new();
        inh.Setze(tlpInfo, 5, 12);
        inh.Setze(cvsEingabe, 8, 223);
        // The footer's offset of 450 plus its height of 59 gives 509, the window height.
        inh.Setze(cvsLstTst, 0, 450);
        frm.Content = inh;

        #endregion

        #region Ein- und Ausgaben

        // Prefills the fields with the stored credentials, decrypted with the shared key.
        EdtMail.Text = DecryptString(verschlüsselSchlüssel, ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.TALTANOR_USER_LOGIN));
        EdtPasword.Text = DecryptString(verschlüsselSchlüssel, ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.TALTANOR_USER_LOGIN_PASSWORD));

        FillCmbxSsaWebApp(ObsaTraConfig.Instance.GetPwaApi());

        // Applies the initial mode; in WEB_APP mode SetComponend reloads the same stored
        // credentials.
        SetComponend(_loginMode);
        TranslateComponent(_loginMode);
        LoadCompanyImage();

        #endregion

        #region Aktionen

        BtnLogin.Click += async (_, _) => await BtnLogin_ClickAsync();

        BtnCancel.Click += (_, _) => BtnCancel_Click();

        // With a prefilled mail address, focus goes to the login button so the user can confirm at
        // once; otherwise the user starts by typing the address.
        frm.Opened += (_, _) => {
            frm.Activate();

            if (!string.IsNullOrEmpty(EdtMail.Text)) {
                BtnLogin.Focus();
            } else {
                EdtMail.Focus();
            }
        };

        frm.KeyDown += (a, e) => {
            // Enter is skipped when it comes from the ComboBox, so it can still confirm a
            // drop-down choice; the login task is started without being awaited.
            if (e.Key == Avalonia.Input.Key.Enter && e.Source is not ComboBox) {
                e.Handled = true;
                _ = BtnLogin_ClickAsync();
            }
        };

        #endregion

        #region lokale Funktion

        TextBlock Info() {
            return new TextBlock {
                FontSize = Schrift975,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(3, 0),
            };
        }
        #endregion
    }

    /// <summary>
    /// In SECURETY_PIN mode the mail field gets a fixed address and the password box is cleared for
    /// the PIN. In WEB_APP mode the stored credentials replace any typed input. OFFLINE keeps the
    /// text but hides the fields.
    /// </summary>
    private void SetComponend(LoginMode loginMode) {
        #region Aufräumarbeiten

        if (loginMode == LoginMode.SECURETY_PIN) {
            EdtMail.Text = "administrator@kasse.example";
            EdtPasword.Text = "";
        }
        if (loginMode == LoginMode.WEB_APP) {
            EdtMail.Text = DecryptString(verschlüsselSchlüssel, ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.TALTANOR_USER_LOGIN));
            EdtPasword.Text = DecryptString(verschlüsselSchlüssel, ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.TALTANOR_USER_LOGIN_PASSWORD));
        }

        #endregion

        #region Felder zur Eingabe des Benutzers sichtbar oder unsichtbar

        bool eingabefelderSichtbar = loginMode != LoginMode.OFFLINE;
        EdtMail.IsVisible = eingabefelderSichtbar;
        LblMail.IsVisible = eingabefelderSichtbar;
        EdtPasword.IsVisible = eingabefelderSichtbar;
        LblPasword.IsVisible = eingabefelderSichtbar;

        // The PIN hints and the logo share the same grid area, so exactly one of them is visible.
        bool pinHinweiseSichtbar = loginMode == LoginMode.SECURETY_PIN;
        foreach (TextBlock lbl in _infoZeilen) {
            lbl.IsVisible = pinHinweiseSichtbar;
        }
        PbxCompany.IsVisible = !pinHinweiseSichtbar;
        BtnCancel.IsVisible = true;
        BtnCancel.IsEnabled = true;

        #endregion
    }

    /// <summary>
    /// The list holds display names, not IDs, which is why BtnLogin_ClickAsync compares the
    /// selected text with the display name of "productive".
    /// </summary>
    private void FillCmbxSsaWebApp(string pwaApi) {
        CmbxSsaWebApp.Items.Clear();

        foreach (string id in PwaUtils.GetPwaServerIDs()) {
            CmbxSsaWebApp.Items.Add(PwaUtils.GetPwaName(id));
        }
        CmbxSsaWebApp.SelectedItem = PwaUtils.GetPwaName(pwaApi);
    }

    private void TranslateComponent(LoginMode mode) {
        LblMail.Text = Ausgabetexte.User;
        // In PIN mode the password box takes the PIN, so its label changes and the automation name
        // follows it for screen readers.
        LblPasword.Text = mode == LoginMode.SECURETY_PIN ? "PIN" : Ausgabetexte.Password;
        AutomationProperties.SetName(EdtPasword, LblPasword.Text!);
        LblServer.Text = Ausgabetexte.Url;

        SetzeKnopfText(BtnLogin, Ausgabetexte.MN_mniLogin);
        SetzeKnopfText(BtnCancel, Ausgabetexte.Cancel);

        Fenster.Title = Ausgabetexte.MN_mniLogin + " " + Ausgabetexte.Configuration;

        _lblInfo01.Text = V2Texte.AP_PinInfo1;
        _lblInfo02.Text = V2Texte.AP_PinInfo2;
        _lblInfo03.Text = V2Texte.AP_PinInfo3;
        _lblInfo03a.Text = V2Texte.AP_Verbundstatus;
        _lblInfo03b.Text = V2Texte.AP_StandAlone;
        _lblInfo04a.Text = V2Texte.AP_Modulnummer;
        // Shows the module number 1 and stand-alone status that CheckLoginRescuePinAsync passes to
        // RescuePin.
        _lblInfo04b.Text = "1";
        _lblInfo05.Text = V2Texte.AP_PinInfo5;
    }

    /// <summary>Die Textversion nachrüsten, denn der erzeugte Knopf hat sie nicht</summary>
    private static void SetzeKnopfText(Button knopf, string text) {
        // Expects the button content to be a Grid whose second child is the text block; any other
        // layout leaves the button unchanged.
        if (knopf.Content is Grid inhalt && inhalt.Children.Count > 1
            && inhalt.Children[1] is TextBlock txt) txt.Text = text;
    }

    /// <summary>
    /// An empty configured path or a file that fails to load falls back to the built-in image.
    /// </summary>
    private void LoadCompanyImage() {
        Bitmap? logo = null;
        string pfad = ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.DEFAULT_LOGIN_IMAGE);
        if (!string.IsNullOrEmpty(pfad)) {
            try { logo = new Bitmap(pfad); } catch (Exception) { logo = null; }
        }
        PbxCompany.Source = logo ?? TaltanorBilder.Hole("DalretiaLogoBlue");
    }

    #endregion

    #region Events

    /// <summary>
    /// Example: the web-app login fails, the dialog opens and the user picks Offline; the mode
    /// switches and the offline check runs, and the window closes if it succeeds. Picking PIN
    /// switches the mode and returns, so the user types the PIN and clicks again, which takes the
    /// PIN branch. If the dialog returns null, LoginOK stays ERROR and the window stays open.
    /// </summary>
    public async Task BtnLogin_ClickAsync() {
        LoginOK = LoginState.UNKNOWN;

        // Null field texts become empty strings before encryption.
        string user = EncryptString(verschlüsselSchlüssel, EdtMail.Text ?? "");
        string pasword = EncryptString(verschlüsselSchlüssel, EdtPasword.Text ?? "");
        string server = CmbxSsaWebApp.SelectedItem?.ToString() ?? "";
        // Any server other than the productive one creates a non-productive API.
        bool prod = PwaUtils.GetPwaName("productive").Equals(server);

        if (_loginMode == LoginMode.WEB_APP) {
            if (ServerGesperrt) {
                Console.WriteLine("Login (Testlauf): Anmeldung am Server '"
                    + server + "' gesperrt, gilt als fehlgeschlagen");
                LoginOK = LoginState.ERROR;
            } else {
                // The connection is initialised before SetApi, and CheckLogin then uses the
                // connection's PwaApi, not this local instance.
                PwaApi pwaApi = new(prod);
                _pwaConnection.InitPwaConnection(prod);
                _pwaConnection.SetApi(user, pasword, pwaApi);
                await CheckLogin(_pwaConnection.PwaApi, user, pasword);
            }

            // wenn PWA Login nicht OK, Auswahl einer alternativen Anmeldung
            if (LoginOK == LoginState.ERROR) {
                object? sel = await Dialog.AuswahlAsync(new List<object> {
                    Ausgabetexte.Offline, V2Texte.AP_LoginSecuretyPin
                }, V2Texte.AP_AlternativeLoginTitel, V2Texte.AP_LoginFehlgeschlagen, -1, Ausgabetexte.Offline);
                if (sel != null) {
                    if (sel.Equals(Ausgabetexte.Offline)) {
                        SwitchMode(LoginMode.OFFLINE);
                        await CheckLoginOfflineAsync();
                    }
                    if (sel.Equals(V2Texte.AP_LoginSecuretyPin)) {
                        SwitchMode(LoginMode.SECURETY_PIN);
                        return;
                    }
                }
            }
        }
        if (_loginMode == LoginMode.SECURETY_PIN) {
            // The PIN is read from the password box and checked without encryption.
            await CheckLoginRescuePinAsync(EdtPasword.Text ?? "");
        }
        // Any other result keeps the window open so the user can retry.
        if (LoginOK is LoginState.SUCCESS or LoginState.RESCUEPIN_OK) {
            Fenster.Close();
        }
    }

    /// <summary>
    /// Exceptions are logged and mapped to ERROR, so the cursor reset still runs. On success the
    /// user is stored on the connection; on any other result the user is set to empty strings.
    /// </summary>
    private async Task CheckLogin(PwaApi pwaApi, string user, string password) {
        Fenster.Cursor = new Cursor(StandardCursorType.Wait);

        try {
            LoginState lsta = await UserLogin.Instance.LoginApi(pwaApi, user, password);
            LoginOK = lsta;

        } catch (Exception e) {
            LogWriter.Instance.Log(MessageType.ERROR, "Login am Server: " + e.Message);
            LoginOK = LoginState.ERROR;
        }

        Fenster.Cursor = Cursor.Default;

        if (LoginOK == LoginState.SUCCESS) {
            _pwaConnection.SetUserAsync(user, password);
        } else {
            _pwaConnection.SetUserAsync("", "");
        }
    }

    private async Task CheckLoginOfflineAsync() {
        int testversion = ObsaTraConfig.Instance.GetConfigValueInt(ObsaTraConfigEnum.TESTKEY);

        // Example: never logged in and 6 days since first use gives ERROR and a switch back to
        // WEB_APP. The 30-day check on the last login applies only when TESTKEY is not
        // int.MinValue.
        if (UserLogin.Instance.DaysSinceUsingProgramm() > 5 && UserLogin.Instance.NoLoginSinceFirstUse()) {
            LoginOK = LoginState.ERROR;
            await Dialog.ZeigeAsync(Ausgabetexte.LoginErrorOffline_05, Ausgabetexte.MessageType_ERROR, DialogKnoepfe.Ok);
            SwitchMode(LoginMode.WEB_APP);

        } else if (testversion != int.MinValue && UserLogin.Instance.DaysSinceLastLogin() > 30) {
            LoginOK = LoginState.ERROR;
            await Dialog.ZeigeAsync(Ausgabetexte.LoginErrorOffline_30, Ausgabetexte.MessageType_ERROR, DialogKnoepfe.Ok);
            SwitchMode(LoginMode.WEB_APP);

        } else {
            // Example: never logged in with 3 days of use shows 5 - 3 = 2 days; a last login 10
            // days ago shows 30 - 10 = 20.
            int days = UserLogin.Instance.NoLoginSinceFirstUse() ? 5 - UserLogin.Instance.DaysSinceUsingProgramm() :
                30 - UserLogin.Instance.DaysSinceLastLogin();
            await FormUtils.ShowWarningAsync(Ausgabetexte.TimeToUseProgramm.Replace("{0}", days.ToString()));
            LoginOK = LoginState.SUCCESS;
        }
    }

    private async Task CheckLoginRescuePinAsync(string pin) {
        // Checks the PIN for module 1 in stand-alone mode; a wrong PIN leads back to WEB_APP,
        // which restores the stored credentials.
        bool min = new RescuePin().IsRescuePin(pin, 1, InterconnectionSettings.Mode.ModeAlone);
        if (min) {
            LoginOK = LoginState.RESCUEPIN_OK;
        } else {
            LoginOK = LoginState.ERROR;
            await FormUtils.ShowErrorAsync(Ausgabetexte.WrongPin);
            SwitchMode(LoginMode.WEB_APP);
        }
    }

    public void BtnCancel_Click() {
        // Setting ERROR before closing makes CheckUserLoginAsync return null.
        LoginOK = LoginState.ERROR;
        Fenster.Close();
    }

    private void SwitchMode(LoginMode mode) {
        _loginMode = mode;
        // Sets the field first, because both helpers receive the mode that was just stored.
        TranslateComponent(_loginMode);
        SetComponend(_loginMode);
    }

    /// <summary>
    /// Momentangen Zustand der Maske anzeigen, für Logging
    /// </summary>
    /// <returns>Zustand der Felder</returns>
    public string Zustand() {
        StringBuilder sb = new();

        sb.Append($"Titel '{Fenster.Title}', Modus {_loginMode}, LoginOK {LoginOK}");
        sb.Append($" | Server '{CmbxSsaWebApp.SelectedItem}' aus [{string.Join("; ", CmbxSsaWebApp.Items)}]");
        sb.Append($" | {LblMail.Text}: {(EdtMail.IsVisible ? "'" + EdtMail.Text + "'" : "unsichtbar")}");
        // The password or PIN text itself is not written; only whether the box is empty or filled.
        sb.Append($" | {LblPasword.Text}: {(EdtPasword.IsVisible ? (string.IsNullOrEmpty(EdtPasword.Text) ? "leer" : "gefüllt") : "unsichtbar")}");
        sb.Append($" | Firmenbild {(PbxCompany.IsVisible ? "sichtbar" : "aus")}, Hinweise {(_lblInfo01.IsVisible ? "sichtbar" : "aus")}");

        return sb.ToString();
    }

    #endregion

    #region Öffentliche Methoden

    public static async Task<PwaConnection?> CheckUserLoginAsync(Action<Window> alsHauptfenster) {
        PwaConnection pwaConnection = new();
        FrmLogin frm = new(pwaConnection);
        // The caller gets the window before it is shown, for example to register it as the main
        // window.
        alsHauptfenster(frm.Fenster);
        if (Automatik != null) {
            Func<FrmLogin, Task> aut = Automatik;
            // Clearing the static property before the window opens means a second window does not
            // run the same callback again.
            Automatik = null;
            frm.Fenster.Opened += (_, _) => aut(frm);
        }

        TaskCompletionSource tcs = new();
        // TrySetResult lets the await continue once the window has closed, whichever button closed
        // it.
        frm.Fenster.Closed += (_, _) => tcs.TrySetResult();
        frm.Fenster.Show();

        await tcs.Task;
        if (frm.LoginOK is LoginState.SUCCESS or LoginState.RESCUEPIN_OK) {
            // After a successful login the user is told about saving the login when either stored
            // credential is still empty.
            if (string.IsNullOrEmpty(ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.TALTANOR_USER_LOGIN))
                || string.IsNullOrEmpty(ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.TALTANOR_USER_LOGIN_PASSWORD))) {
                await FormUtils.ShowInfoAsync(Ausgabetexte.SaveLoginInfo);
            }
            return pwaConnection;
        }
        return null;
    }

    #endregion
}
