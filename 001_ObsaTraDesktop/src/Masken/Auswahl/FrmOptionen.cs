/*
 * Shows the options window, loads the stored settings into it, and saves changes from the dialog
 * back to the ObsaTraConfig singleton and V2Einstellungen. ZeigeAsync calls Bauen, which creates
 * every control and places it in a 29-row grid, then Laden, which fills the controls; Laden needs
 * the controls, so it must run second. The laden flag is raised while values are set from code, so
 * TaltanorUserLevel_SelectionChanged asks for a password only when the user picks a level.
 * SpeichernAsync checks the search networks, writes every control back, stores the encrypted API
 * credentials, closes the window and restarts the process when restart-relevant state or the
 * language changed. BtnCheckConnection_ClickAsync logs in with the entered credentials and passes
 * a successful API to the existing PwaVerbindung.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model;
using ObsaTra.Model.Client;
using ObsaTra.Model.Mux;
using ObsaTra.Model.PWA;

namespace ObsaTra.Desktop.Masken.Auswahl;

public partial class FrmOptionen
{
    // ComboBox-Zustände: 0 = leer (nicht gesetzt), 1 = ja (Prüfung), 2 = nein (nicht prüfen)
    private const int PluMaxCheckNotSet = 0;
    /// <summary>
    /// These ids map to the bool? of GetPluMaxCheck and SetPluMaxCheck: 1 is true, 2 is false and 0
    /// is null, both in Bauen and in SpeichernAsync.
    /// </summary>
    private const int PluMaxCheckYes = 1;
    private const int PluMaxCheckNo = 2;

    /// <summary>
    /// The same key encrypts the credentials in SpeichernAsync and BtnCheckConnection_ClickAsync
    /// and decrypts them in Laden, so the stored values and the text fields round-trip through one
    /// key.
    /// </summary>
    private const string CRYPT_KEY = PwaApi.LoginSchluessel;

    /// <summary>
    /// Laden reads from this shared instance and SpeichernAsync writes into it before SaveConfig
    /// persists it.
    /// </summary>
    private readonly ObsaTraConfig config = ObsaTraConfig.Instance;
    /// <summary>
    /// Holds the search-network text edited through FrmSuchnetze; no text box holds it, so it
    /// appears only as part of the checkbox label, and it is validated and trimmed on save.
    /// </summary>
    private string suchnetze = string.Empty;
    /// <summary>
    /// True while the code sets selections itself, including during Laden and the level reset; it
    /// makes the level handler skip its password prompt.
    /// </summary>
    private bool laden;
    /// <summary>
    /// Set only inside Bauen when the PluMaxCheck row is shown and a data loader exists; stays
    /// false otherwise, and SpeichernAsync then leaves the PluMaxCheck setting untouched.
    /// </summary>
    private bool pluMaxCheckEditable;

    /// <summary>
    /// These control fields stay null until Bauen assigns them.
    /// </summary>
    public Avalonia.Controls.TextBox EdtDescription;
    public Avalonia.Controls.TextBox EdtAutoUpdaterSource;
    public Avalonia.Controls.TextBox EdtTempDirectory;
    public Avalonia.Controls.TextBox EdtDatabaseDirectory;
    public Avalonia.Controls.TextBox EdtApiUser;
    public Avalonia.Controls.TextBox EdtApiPassword;
    public Avalonia.Controls.TextBox EdtUserLogo;
    public Avalonia.Controls.ComboBox CmbxLanguage;
    public Avalonia.Controls.ComboBox CmbxTaltanorUpdateClass;
    public Avalonia.Controls.ComboBox CmbxTreeViewBehave;
    public Avalonia.Controls.ComboBox CmbxSsaWebApp;
    public Avalonia.Controls.ComboBox CmbxTaltanorLogLevel;
    public Avalonia.Controls.ComboBox CmbxPluMaxCheck;
    public Avalonia.Controls.CheckBox ChkOpenLastConfig;
    public Avalonia.Controls.CheckBox ChkUseProgrammPassword;
    public Avalonia.Controls.CheckBox ChkSearchNetworksActive;
    public Avalonia.Controls.CheckBox ChkDownloadIncJournals;
    public Avalonia.Controls.CheckBox ChkSupportSideUpCup;
    public Avalonia.Controls.CheckBox ChkOnlineBeimStart;
    public Avalonia.Controls.NumericUpDown NmApiTime;
    public Avalonia.Controls.NumericUpDown NmApiTimeDownload;

    /// <summary>
    /// Single-use hook: ZeigeAsync takes it, clears it, and runs it with the form once the window
    /// has opened.
    /// </summary>
    public static Func<FrmOptionen, Task>? Automatik { get; set; }
    public Button BtnVerbindung, BtnSpeichern, BtnBeenden;

    public Avalonia.Controls.Window Fenster { get; private set; }
    /// <summary>
    /// Caller-supplied folder picker that receives the current path; a null result leaves the text
    /// box unchanged.
    /// </summary>
    public Func<string, Task<string?>>? OrdnerWaehlen { get; set; }
    public Func<Task<string?>>? BildWaehlen { get; set; }

    /// <summary>
    /// Order matters: Bauen creates the controls, Laden fills them, the Automatik hook attaches to
    /// Opened, and only then is the window passed to ImportTabelle.ZeigenAsync.
    /// </summary>
    public static async Task ZeigeAsync(Func<string, Task<string?>> ordnerWahl, Func<Task<string?>> bildWahl)
    {
        // Optionen direkt starten
        var f = new FrmOptionen { OrdnerWaehlen = ordnerWahl, BildWaehlen = bildWahl };

        f.Bauen();

        f.Laden();

        // Automatik: Optionenmaske öffnen und eine Aktion automatisch ausführen
        var automatik = Automatik;
        if (automatik != null)
        {
            // The static is cleared before the handler is attached, so a later ZeigeAsync call
            // does not run the same action again; the local copy keeps the delegate for this
            // window.
            Automatik = null;
            f.Fenster.Opened += async (_, _) => await automatik(f);
        }

        await ImportTabelle.ZeigenAsync(f.Fenster);
    }

    /// <summary>
    /// Compact text box, 400 wide by default; MinHeight is reset to 0 so a larger minimum cannot
    /// raise the fixed 20 height.
    /// </summary>
    private static TextBox Feld(double breite = 400) => new()
    {
        Width = breite,
        Height = 20,
        MinHeight = 0,
        Padding = new Thickness(2, 1),
        HorizontalAlignment = HorizontalAlignment.Left
    };

    private static ComboBox Auswahl(double breite) => new()
    {
        Width = breite,
        Height = 21,
        MinHeight = 0,
        Padding = new Thickness(4, 0),
        HorizontalAlignment = HorizontalAlignment.Left
    };

    private static CheckBox Haken(string text) => new()
    {
        Content = text,
        MinHeight = 0
    };

    private static Button Klein(string text) => new()
    {
        Content = text,
        MinWidth = 96,
        Height = 23,
        Padding = new Thickness(6, 0),
        Classes = { "taltanorKnopf" },
        HorizontalContentAlignment = HorizontalAlignment.Center,
        VerticalContentAlignment = VerticalAlignment.Center
    };

    private void Bauen()
    {
        // Local shorthand for an unstyled label.
        TextBlock T(string by) => new() { Text = by };

        // Creates the 900 by 692 window that every later part of Bauen and both click handlers
        // use.
        Fenster = ImportTabelle.Fenster("", 900, 692, true);

        Fenster.Background = new SolidColorBrush(Color.FromRgb(225, 225, 225));

        EdtDescription = Feld();
        EdtAutoUpdaterSource = Feld();
        EdtTempDirectory = Feld();
        EdtDatabaseDirectory = Feld();
        ToolTip.SetTip(EdtAutoUpdaterSource, V2Texte.UP_UpdatePfadInfo);
        EdtApiUser = Feld();
        EdtApiPassword = Feld();
        // Masks the entered password; Laden still fills it with the decrypted text.
        EdtApiPassword.PasswordChar = '●';
        EdtUserLogo = Feld();

        CmbxLanguage = Auswahl(400);
        CmbxTaltanorUpdateClass = Auswahl(153);
        CmbxTreeViewBehave = Auswahl(153);
        CmbxSsaWebApp = Auswahl(153);
        CmbxTaltanorLogLevel = Auswahl(153);
        CmbxPluMaxCheck = Auswahl(153);

        ChkOpenLastConfig = Haken(Ausgabetexte.OpenLastConfigDescription);
        ChkUseProgrammPassword = Haken(Ausgabetexte.UsePasswordInfo);
        ChkSearchNetworksActive = Haken("");
        ChkDownloadIncJournals = Haken(Ausgabetexte.DownloadIncJournaleInfo);
        ChkOnlineBeimStart = Haken(V2Texte.AP_OnlineBeimStartInfo);
        ChkSupportSideUpCup = Haken("");
        ChkSupportSideUpCup.Height = 20;

        NmApiTime = new NumericUpDown
        {
            Width = 120,
            Height = 24,
            MinHeight = 0,
            FormatString = "0",
            Minimum = 0,
            Maximum = 100000,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        NmApiTimeDownload = new NumericUpDown
        {
            Width = 120,
            Height = 24,
            MinHeight = 0,
            FormatString = "0",
            Minimum = 0,
            Maximum = 100000,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        var ausnahmeInfo = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        // Read-only display of the running program's folder with any trailing separator removed;
        // nothing saves it.
        var datenOrdnerInfo = new TextBlock { Text = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar), VerticalAlignment = VerticalAlignment.Center };

        // Gitterzeile: Grid-Zufügungen
        var tlp = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,Auto,114"), Margin = new Thickness(0) };
        // Places c at row r and column sp across span columns, gives every cell a 3 pixel margin
        // and centres labels vertically.
        void Setze(Control c, int r, int sp, int span = 1)
        {
            c.Margin = new Thickness(3);
            if (c is TextBlock) c.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetRow(c, r);
            Grid.SetColumn(c, sp);
            Grid.SetColumnSpan(c, span);
            tlp.Children.Add(c);
        }
        // Builds 29 row heights: index 13 gets 40, 25 gets 30, 26 gets 26, 27 gets 21, 28 gets 26,
        // and the rest are Auto. Rows 4, 6, 7, 10, 11 and 18 get no control, so as Auto rows they
        // take no height.
        tlp.RowDefinitions = new RowDefinitions(string.Join(",", Enumerable.Range(0, 29).Select(i => i == 13 ? "40" : i == 25 ? "30" : i == 26 ? "26" : i == 27 ? "21" : i == 28 ? "26" : "Auto")));
        Setze(T(Ausgabetexte.Description), 0, 0);
        Setze(EdtDescription, 0, 1, 2);
        Setze(T(Ausgabetexte.PathForUpdate), 1, 0);
        Setze(EdtAutoUpdaterSource, 1, 1, 2);
        var suchen2 = Klein(Ausgabetexte.Search);
        Setze(T("Temp " + Ausgabetexte.FilePath), 2, 0);
        Setze(EdtTempDirectory, 2, 1, 2);
        Setze(suchen2, 2, 3);
        var suchen3 = Klein(Ausgabetexte.Search);
        Setze(T("Data " + Ausgabetexte.FilePath), 3, 0);
        Setze(EdtDatabaseDirectory, 3, 1, 2);
        Setze(suchen3, 3, 3);
        Setze(T(Ausgabetexte.Language), 5, 0);
        Setze(CmbxLanguage, 5, 1, 2);
        Setze(T(Ausgabetexte.UserGroup), 8, 0);
        Setze(CmbxTaltanorUpdateClass, 8, 1);
        // Rows 8, 14 and 15 carry a restart hint, matching settings that are compared through
        // GetRestartRelevantState on save.
        Setze(T(Ausgabetexte.RestartAfterChange), 8, 2, 2);
        Setze(T(Ausgabetexte.OpenLastConfig), 9, 0);
        Setze(ChkOpenLastConfig, 9, 1, 2);
        Setze(T(Ausgabetexte.UsePassword), 12, 0);
        Setze(ChkUseProgrammPassword, 12, 1, 2);
        Setze(T("EXE " + Ausgabetexte.FilePath), 13, 0);
        Setze(datenOrdnerInfo, 13, 1, 3);
        Setze(T("HTTP Request Time"), 14, 0);
        Setze(NmApiTime, 14, 1);
        Setze(T(Ausgabetexte.RestartAfterChange), 14, 2, 2);
        Setze(T("HTTP Request Time Download"), 15, 0);
        Setze(NmApiTimeDownload, 15, 1);
        Setze(T(Ausgabetexte.RestartAfterChange), 15, 2, 2);
        var suchen1 = Klein(Ausgabetexte.Edit);
        Setze(T(Ausgabetexte.SearchNetworks), 16, 0);
        Setze(suchen1, 16, 1);
        Setze(ChkSearchNetworksActive, 16, 2);
        suchen1.HorizontalAlignment = HorizontalAlignment.Left;
        Setze(T(V2Texte.AP_OnlineBeimStart), 17, 0);
        Setze(ChkOnlineBeimStart, 17, 1, 3);
        Setze(T(Ausgabetexte.DownloadIncJournale), 19, 0);
        Setze(ChkDownloadIncJournals, 19, 1, 2);
        Setze(T(Ausgabetexte.MenuTree), 20, 0);
        Setze(CmbxTreeViewBehave, 20, 1);
        Setze(T(Ausgabetexte.Url), 21, 0);
        Setze(CmbxSsaWebApp, 21, 1);
        Setze(T(Ausgabetexte.User), 22, 0);
        Setze(EdtApiUser, 22, 1, 2);
        var knopfVerbindung = Klein(Ausgabetexte.OpenConnection);
        BtnVerbindung = knopfVerbindung;
        knopfVerbindung.Click += async (_, _) => await BtnCheckConnection_ClickAsync();
        Setze(T(Ausgabetexte.Password), 23, 0);
        Setze(EdtApiPassword, 23, 1, 2);
        Setze(knopfVerbindung, 23, 3);
        var suchen4 = Klein(Ausgabetexte.Search);
        Setze(T(Ausgabetexte.LoginImage), 24, 0);
        Setze(EdtUserLogo, 24, 1, 2);
        Setze(suchen4, 24, 3);
        var bMenge = Klein(Ausgabetexte.Edit);
        bMenge.HorizontalAlignment = HorizontalAlignment.Left;
        Setze(T(Ausgabetexte.Unit + " " + Ausgabetexte.Amount), 25, 0);
        Setze(bMenge, 25, 1);
        Setze(T("Log Level"), 26, 0);
        Setze(CmbxTaltanorLogLevel, 26, 1);
        Setze(T("Support SideUpCup"), 27, 0);
        Setze(ChkSupportSideUpCup, 27, 1);
        var txtPluMaxCheck = T(Ausgabetexte.PluMaxCheck);
        Setze(txtPluMaxCheck, 28, 0);
        Setze(CmbxPluMaxCheck, 28, 1);
        Setze(ausnahmeInfo, 28, 2, 2);
        // The PluMaxCheck row is shown only when the login level allows it; when hidden, the combo
        // gets no items and pluMaxCheckEditable stays false.
        bool plusenabled = MuxTaltanorUser.MayDisablePluMaxCheck(config.GetLoginLevel());
        CmbxPluMaxCheck.IsVisible = ausnahmeInfo.IsVisible = txtPluMaxCheck.IsVisible = plusenabled;
        if (plusenabled)
        {
            CmbxPluMaxCheck.ItemsSource = new List<SelectorItem>
            {
                new(Ausgabetexte.NotSet, PluMaxCheckNotSet),
                new(Ausgabetexte.Yes, PluMaxCheckYes),
                new(Ausgabetexte.No, PluMaxCheckNo)
            };
            CmbxPluMaxCheck.DisplayMemberBinding = new Avalonia.Data.Binding("Text");
            // Session-only ist nicht speicherbar: ohne DataLoader nicht veränderbar
            pluMaxCheckEditable = CmbxPluMaxCheck.IsEnabled = DataManager.DataLoaderFactory.Instance.GetDataLoader() != null;
            // Without a data loader the stored value is not read and NotSet is shown; for example
            // a stored false gives id 2 and selects "No".
            bool? cur = pluMaxCheckEditable ? config.GetPluMaxCheck() : null;
            int id = cur == null ? PluMaxCheckNotSet : cur.Value ? PluMaxCheckYes : PluMaxCheckNo;
            // First cannot fail here, because id is always one of the three ids in the list above.
            CmbxPluMaxCheck.SelectedItem = ((List<SelectorItem>)CmbxPluMaxCheck.ItemsSource!).First(x => x.Id == id);
            // The hint says no configuration is loaded when nothing can be changed, shows the
            // session-only notice when config has no PluMaxCheck identity, and is empty otherwise.
            ausnahmeInfo.Text = !pluMaxCheckEditable ? Ausgabetexte.NoConfigLoaded
                : !config.HasPluMaxCheckIdentity() ? Ausgabetexte.PluMaxCheckSessionOnly : "";
        }
        // Handlers are attached in Bauen, before Laden runs, so the selections Laden makes do
        // raise SelectionChanged; the laden flag covers that.
        suchen2.Click += (_, _) => Temp_ClickAsync();
        suchen3.Click += (_, _) => Data_ClickAsync();
        suchen4.Click += (_, _) => Bild_ClickAsync();
        suchen1.Click += (_, _) => Suchnetze_ClickAsync();
        bMenge.Click += async (_, _) => await FrmEinheitMenge.ZeigeAsync();
        CmbxTaltanorUpdateClass.SelectionChanged += (_, _) => TaltanorUserLevel_SelectionChanged();

        // Save runs SpeichernAsync; Exit only closes the window, so any edits are dropped.
        BtnSpeichern = ImportTabelle.Knopf(Ausgabetexte.Save, "Save_On_32px");
        BtnBeenden = ImportTabelle.Knopf(Ausgabetexte.Exit, "Cancel_On_32px");
        BtnSpeichern.Click += async (_, _) => await SpeichernAsync();
        BtnBeenden.Click += (_, _) => Fenster.Close();

        var schalter = new Panel
        {
            Height = 52,
            Background = new SolidColorBrush(Color.FromRgb(197, 197, 197))
        };
        BtnSpeichern.HorizontalAlignment = HorizontalAlignment.Left;
        BtnSpeichern.Margin = new Thickness(6, 8, 0, 0);
        BtnBeenden.HorizontalAlignment = HorizontalAlignment.Right;
        BtnBeenden.Margin = new Thickness(0, 8, 3, 0);
        BtnSpeichern.VerticalAlignment = BtnBeenden.VerticalAlignment = VerticalAlignment.Top;
        schalter.Children.Add(BtnSpeichern);
        schalter.Children.Add(BtnBeenden);
        // The button bar is docked at the bottom and the scrollable grid, added last, fills the
        // rest of the DockPanel.
        DockPanel.SetDock(schalter, Dock.Bottom);

        Fenster.Content = new DockPanel
        {
            Children =
            {
                schalter,
                new ScrollViewer { Content = tlp, HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto }
            }
        };
    }

    // ##################################################################
    // laden
    // ##################################################################
    private void Laden()
    {
        // Laden sets the level selection, which raises the level handler; with laden true that
        // handler skips the password dialog.
        laden = true;

        EdtDescription.Text = config.GetConfigValueStr(ObsaTraConfigEnum.DESCRIPTION);
        // Shows the update path currently in effect from V2Einstellungen; SpeichernAsync writes
        // the edited text back to UpdatePfad.
        EdtAutoUpdaterSource.Text = V2Einstellungen.Instanz.UpdatePfadWirksam;
        EdtTempDirectory.Text = config.GetConfigValueStr(ObsaTraConfigEnum.TEMP_DIRECTORY);
        EdtDatabaseDirectory.Text = config.GetConfigValueStr(ObsaTraConfigEnum.DEFAULT_DATABASE_DIRECTORY);

        var userLevels = new Selector(typeof(TaltanorUserLevel)).GetSelectors().ToList();
        CmbxTaltanorUpdateClass.ItemsSource = userLevels;
        CmbxTaltanorUpdateClass.DisplayMemberBinding = new Avalonia.Data.Binding("Text");
        // A stored level that is not in the list falls back to CUSTOMER, so a selection is always
        // made.
        CmbxTaltanorUpdateClass.SelectedItem = userLevels.FirstOrDefault(x => x.Id == (int)config.GetTaltanorUserLevel())
                                          ?? userLevels.First(x => x.Id == (int)TaltanorUserLevel.CUSTOMER);

        // Programmpasswort-Haken kann stufenabhängig deaktiviert sein
        ChkUseProgrammPassword.IsEnabled = MuxTaltanorUser.MayUseProgrammPassword(config.GetTaltanorUserLevel());

        var loglevels = new List<SelectorItem>
        {
            new(Util.EnumTranslate(MessageType.BASIC), (int)MessageType.BASIC),
            new(Util.EnumTranslate(MessageType.INFO), (int)MessageType.INFO),
            new(Util.EnumTranslate(MessageType.ERROR), (int)MessageType.ERROR),
            new(Util.EnumTranslate(MessageType.ERROR_SERIOUS), (int)MessageType.ERROR_SERIOUS)
        };
        CmbxTaltanorLogLevel.ItemsSource = loglevels;
        CmbxTaltanorLogLevel.DisplayMemberBinding = new Avalonia.Data.Binding("Text");
        // An unknown stored log level falls back to INFO; SpeichernAsync relies on a selection
        // being present.
        CmbxTaltanorLogLevel.SelectedItem = loglevels.FirstOrDefault(x => x.Id == config.GetConfigValueInt(ObsaTraConfigEnum.TALTANOR_LOG_LEVEL))
                                       ?? loglevels.First(x => x.Id == (int)MessageType.INFO);

        ChkUseProgrammPassword.IsChecked = config.GetConfigValueBool(ObsaTraConfigEnum.USE_PROGRAMM_PASSWORD);
        ChkSupportSideUpCup.IsChecked = config.GetConfigValueBool(ObsaTraConfigEnum.SUPPORT_SIDE_UP_CUP);
        ChkOpenLastConfig.IsChecked = config.GetConfigValueBool(ObsaTraConfigEnum.OPEN_LAST_CONFIG);
        NmApiTime.Value = config.GetConfigValueInt(ObsaTraConfigEnum.HTTP_API_TIMEOUT);
        NmApiTimeDownload.Value = config.GetConfigValueInt(ObsaTraConfigEnum.HTTP_API_DOWNLOAD_TIMEOUT);
        // A missing value becomes the empty string, so later string building and Trim work on a
        // non-null value.
        suchnetze = config.GetConfigValueStr(ObsaTraConfigEnum.SEARCH_NETWORKS, "", false) ?? string.Empty;
        ChkSearchNetworksActive.IsChecked = config.GetConfigValueBool(ObsaTraConfigEnum.SEARCH_NETWORKS_ACTIVE, false);
        ChkSearchNetworksActive.Content = Ausgabetexte.Active + " " + suchnetze;

        CmbxLanguage.ItemsSource = new List<string> { "Deutsch", "English" };
        // Only "de" selects index 0; any other stored value, for example "fr", shows English and
        // is saved back as "en".
        CmbxLanguage.SelectedIndex = (config.GetConfigValueStr(ObsaTraConfigEnum.LANGUAGE) ?? "de") == "de" ? 0 : 1;

        ChkDownloadIncJournals.IsChecked = config.GetConfigValueBool(ObsaTraConfigEnum.DOWNLOAD_INC_SYSTEM_JOURNAL);
        ChkOnlineBeimStart.IsChecked = V2Einstellungen.Instanz.OnlineBeimStart;
        CmbxSsaWebApp.ItemsSource = PwaUtils.GetPwaServerIDs().Select(PwaUtils.GetPwaName).ToList();
        CmbxSsaWebApp.SelectedItem = PwaUtils.GetPwaName(config.GetPwaApi());
        // Stored credentials are decrypted only when UserLogin reports them as a registered user;
        // otherwise both fields start empty.
        if (UserLogin.Instance.IsRegisteredUser(UserLogin.Instance.User, UserLogin.Instance.Password))
        {
            EdtApiUser.Text = Util.DecryptString(CRYPT_KEY, UserLogin.Instance.User);
            EdtApiPassword.Text = Util.DecryptString(CRYPT_KEY, UserLogin.Instance.Password);
        }
        else
        {
            EdtApiUser.Text = "";
            EdtApiPassword.Text = "";
        }

        EdtUserLogo.Text = config.GetConfigValueStr(ObsaTraConfigEnum.DEFAULT_LOGIN_IMAGE);
        CmbxTreeViewBehave.ItemsSource = new List<string> { V2Texte.AP_BaumManuell, V2Texte.AP_BaumZuklappen };
        int treeMode = config.GetConfigValueInt(ObsaTraConfigEnum.TREE_VIEW_BEHAVE);
        // Only 0 and 1 are valid tree modes; any other stored value, such as 5, shows the first
        // entry and is saved back as 0.
        CmbxTreeViewBehave.SelectedIndex = treeMode is 0 or 1 ? treeMode : 0;

        // From here on, selection changes come from the user and trigger the password check.
        laden = false;
    }

    // ##################################################################
    // Event-handler
    // ##################################################################

    // Stufenwechsel prüft das Klassenpasswort; bei falschem Passwort wird auf die Grundstufe zurückgesetzt.
    private async void TaltanorUserLevel_SelectionChanged()
    {
        // Returns without action when nothing is selected.
        if (CmbxTaltanorUpdateClass.SelectedItem is not SelectorItem it)
            return;

        // The user is asked for the password of the chosen level; a failed check resets to
        // CUSTOMER and reports it.
        if (!laden && !await FrmChangeTaltanorUser.PasswortPruefenAsync((TaltanorUserLevel)it.Id))
        {
            // Rücksetzung im Laden-Modus, damit kein weiterer Hinweis erscheint
            laden = true;
            // Setting SelectedItem raises this handler again at once; with laden true that nested
            // call skips the prompt and only updates the checkbox.
            CmbxTaltanorUpdateClass.SelectedItem = ((List<SelectorItem>)CmbxTaltanorUpdateClass.ItemsSource!).First(x => x.Id == (int)TaltanorUserLevel.CUSTOMER);
            laden = false;

            await Dialog.ZeigeAsync(Ausgabetexte.WrongPassword, "", DialogKnoepfe.Ok);
        }

        // Programmpasswort-Haken stufenabhängig aktiv/inaktiv
        ChkUseProgrammPassword.IsEnabled = MuxTaltanorUser.MayUseProgrammPassword((TaltanorUserLevel)((SelectorItem)CmbxTaltanorUpdateClass.SelectedItem!).Id);
    }

    /// <summary>
    /// Opens the folder picker at the current temp path; cancelling keeps the old text.
    /// </summary>
    private async void Temp_ClickAsync()
    {
        if (OrdnerWaehlen == null)
            return;
        string? pfad = await OrdnerWaehlen(EdtTempDirectory.Text!);
        if (pfad != null)
            EdtTempDirectory.Text = pfad;
    }

    private async void Data_ClickAsync()
    {
        if (OrdnerWaehlen == null)
            return;
        // Same pattern for the data folder, starting at its current path.
        string? pfad = await OrdnerWaehlen(EdtDatabaseDirectory.Text!);
        if (pfad != null)
            EdtDatabaseDirectory.Text = pfad;
    }

    private async void Bild_ClickAsync()
    {
        if (BildWaehlen == null)
            return;
        // The image picker takes no start path; a null result keeps the old logo path.
        string? pfad = await BildWaehlen();
        if (pfad != null)
            EdtUserLogo.Text = pfad;
    }

    // Suchnetze bearbeiten
    private async void Suchnetze_ClickAsync()
    {
        // A null result leaves both the stored networks and the checkbox label unchanged.
        string? neu = await FrmSuchnetze.ZeigeAsync(suchnetze);
        if (neu != null)
        {
            suchnetze = neu;
            ChkSearchNetworksActive.Content = Ausgabetexte.Active + " " + suchnetze;
        }
    }

    /// <summary>
    /// Checks first and writes afterwards: invalid search networks stop the save before any setting
    /// changes. The restart-relevant state and language are captured before the writes, so they can
    /// be compared after saving.
    /// </summary>
    internal async Task SpeichernAsync()
    {
        // ungültige Suchnetze: Hinweis, kein Speichern
        string? suchnetzeFehler = SearchTargets.Validate(suchnetze);
        if (suchnetzeFehler != null)
        {
            await Dialog.ZeigeAsync(Ausgabetexte.SearchNetworks + System.Environment.NewLine + System.Environment.NewLine + suchnetzeFehler, Ausgabetexte.Error, DialogKnoepfe.Ok);
            // The window stays open so the user can correct the networks.
            return;
        }

        // Snapshot taken before any SetConfigValue; RequiresRestart compares the saved state
        // against it.
        string optionen = config.GetRestartRelevantState();
        string sprache = config.GetConfigValueStr(ObsaTraConfigEnum.LANGUAGE) ?? "de";

        // Read once, so the config value and the LogWriter level below are the same.
        MessageType loglevel = (MessageType)((SelectorItem)CmbxTaltanorLogLevel.SelectedItem!).Id;
        config.SetConfigValue(ObsaTraConfigEnum.DESCRIPTION, EdtDescription.Text ?? "");
        config.SetConfigValue(ObsaTraConfigEnum.TEMP_DIRECTORY, EdtTempDirectory.Text ?? "");
        config.SetConfigValue(ObsaTraConfigEnum.LANGUAGE, CmbxLanguage.SelectedIndex == 0 ? "de" : "en");
        config.SetConfigValue(ObsaTraConfigEnum.DEFAULT_DATABASE_DIRECTORY, EdtDatabaseDirectory.Text ?? "");
        // The selected level has already passed the password check in the selection handler, or
        // was reset to CUSTOMER.
        config.SetTaltanorUserLevel((TaltanorUserLevel)((SelectorItem)CmbxTaltanorUpdateClass.SelectedItem!).Id);
        config.SetConfigValue(ObsaTraConfigEnum.TALTANOR_LOG_LEVEL, (int)loglevel);
        // An empty numeric field gives a null Value and is saved as 0.
        config.SetConfigValue(ObsaTraConfigEnum.HTTP_API_TIMEOUT, Convert.ToInt32(NmApiTime.Value ?? 0));
        config.SetConfigValue(ObsaTraConfigEnum.HTTP_API_DOWNLOAD_TIMEOUT, Convert.ToInt32(NmApiTimeDownload.Value ?? 0));
        config.SetConfigValue(ObsaTraConfigEnum.SEARCH_NETWORKS, suchnetze.Trim());
        config.SetConfigValue(ObsaTraConfigEnum.SEARCH_NETWORKS_ACTIVE, ChkSearchNetworksActive.IsChecked == true);
        config.SetConfigValue(ObsaTraConfigEnum.OPEN_LAST_CONFIG, ChkOpenLastConfig.IsChecked == true);
        config.SetConfigValue(ObsaTraConfigEnum.SUPPORT_SIDE_UP_CUP, ChkSupportSideUpCup.IsChecked == true);
        config.SetConfigValue(ObsaTraConfigEnum.USE_PROGRAMM_PASSWORD, ChkUseProgrammPassword.IsChecked == true);
        config.SetConfigValue(ObsaTraConfigEnum.DOWNLOAD_INC_SYSTEM_JOURNAL, ChkDownloadIncJournals.IsChecked == true);
        // The combo shows display names, so the stored id is looked up again from the selected
        // name.
        config.SetPwaApi(PwaUtils.GetPwaId(CmbxSsaWebApp.SelectedItem?.ToString()));
        config.SetConfigValue(ObsaTraConfigEnum.DEFAULT_LOGIN_IMAGE, EdtUserLogo.Text ?? "");
        config.SetConfigValue(ObsaTraConfigEnum.TREE_VIEW_BEHAVE, CmbxTreeViewBehave.SelectedIndex);
        // PluMaxCheck: nur mit datenbankbasierter Konfiguration veränderbar (nicht session-only speichern)
        if (pluMaxCheckEditable && CmbxPluMaxCheck.SelectedItem is SelectorItem pm)
            config.SetPluMaxCheck(pm.Id == PluMaxCheckYes ? true : pm.Id == PluMaxCheckNo ? false : null);

        // Speichern aller Einstellung in die Datenbank
        LogWriter.Instance.SetLogLevel(loglevel);

        // Credentials are stored encrypted with CRYPT_KEY, the login window's key; Laden, the login
        // window and PwaApi decrypt them with it.
        UserLogin.Instance.RegisterUser(Util.EncryptString(CRYPT_KEY, EdtApiUser.Text ?? ""), Util.EncryptString(CRYPT_KEY, EdtApiPassword.Text ?? ""));
        // Saves after the credentials are registered, so both reach the configuration store in one
        // step.
        config.SaveConfig();

        // Update-Einstellungen (Hersteller-Einstellungen, nicht in der SQLite-Konfiguration)
        V2Einstellungen.Instanz.OnlineBeimStart = ChkOnlineBeimStart.IsChecked == true;
        // The update path is trimmed so stray spaces are not stored.
        V2Einstellungen.Instanz.UpdatePfad = (EdtAutoUpdaterSource.Text ?? "").Trim();
        V2Einstellungen.Instanz.Speichern();

        // Applies the new language before the window closes and before the restart question.
        config.ApplyCurrentLanguage();

        Fenster.Close();

        // Both sides default to "de", so a missing old value and "de" count as unchanged.
        bool spracheGeaendert = !sprache.Equals(config.GetConfigValueStr(ObsaTraConfigEnum.LANGUAGE) ?? "de");
        if (config.RequiresRestart(optionen) || spracheGeaendert)
        {
            await Dialog.ZeigeAsync(Ausgabetexte.RestartApplication, "", DialogKnoepfe.Ok);
            // Testlauf: Neustart nur als Protokolleintrag; im Normalbetrieb wird neu gestartet.
            if (StartArgumente.TestLauf)
                System.Console.WriteLine("Neustart (Optionen)");
            else
            {
                // Starts a new instance of the same executable, then ends this one with exit code
                // 0; in a test run only a console line is written.
                Process.Start(new ProcessStartInfo(System.Environment.ProcessPath!) { UseShellExecute = false });
                System.Environment.Exit(0);
            }
        }
    }

    /// <summary>
    /// Tests the entered credentials against the PWA server chosen in the combo, using the same
    /// encrypted form that SpeichernAsync stores.
    /// </summary>
    public async Task BtnCheckConnection_ClickAsync()
    {
        string user = Util.EncryptString(CRYPT_KEY, EdtApiUser.Text ?? "");
        string pass = Util.EncryptString(CRYPT_KEY, EdtApiPassword.Text ?? "");
        // With no server selected, the empty name is passed to decide whether the server is
        // productive.
        bool isProductive = PwaUtils.IsProductivePwaServer(CmbxSsaWebApp.SelectedItem?.ToString() ?? "");

        // Testmodus: Verbindungsaufbau gegen den Server ist gesperrt
        if (StartArgumente.TestLauf)
        {
            System.Console.WriteLine("Verbindung öffnen (Testlauf): Anmeldung am Server gesperrt, Verbindung " + (PwaVerbindung.Verbindung == null ? "keine" : "vorhanden"));
            return;
        }

        // The wait cursor is reset after the login attempt, including when the login throws.
        Fenster.Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Wait);
        PwaApi api = new(isProductive);
        LoginState ll;
        try
        {
            ll = await api.LoginUser(user, pass);
        }
        catch (Exception ex)
        {
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, $"Verbindung öffnen: {ex.Message}");
            // A thrown exception is logged and treated as UNKNOWN, so the user sees an error
            // dialog.
            ll = LoginState.UNKNOWN;
        }
        Fenster.Cursor = Avalonia.Input.Cursor.Default;

        if (ll == LoginState.SUCCESS)
        {
            // neue Verbindung setzen; alte ersetzen
            var verbindung = PwaVerbindung.Verbindung;
            // An existing connection is reinitialised for the chosen server and given the new API;
            // without one, the user is told the change takes effect after a restart.
            if (verbindung != null)
            {
                verbindung.InitPwaConnection(isProductive);
                verbindung.SetApi(user, pass, api);
                verbindung.LoadDataAsync(); // run in background
                await Dialog.ZeigeAsync(Ausgabetexte.Connected, "", DialogKnoepfe.Ok);
            }
            else
            {
                await Dialog.ZeigeAsync(Ausgabetexte.RestartAfterChange, "", DialogKnoepfe.Ok);
            }
        }
        else
        {
            // The dialog shows the name of the failed login state, for example UNKNOWN after an
            // exception.
            await Dialog.ZeigeAsync(Ausgabetexte.Error + " " + ll.ToString(), "", DialogKnoepfe.Ok);
        }
    }
}
