/*
 * Runs the configuration lifecycle of the main window: creating, opening, converting, patching
 * with an SQL script, closing and restarting, plus rebuilding the tree and current mask after each
 * load. Loads go through OeffneAsync, which hands a load delegate to LadenAsync. LadenAsync clears
 * the selection and mask, and LadenInnenAsync runs the loader and the data setup on worker
 * threads. LadenAbschliessen then shows the conversion welcome, resets the view, or fills the
 * tree, ribbon and module list. DataLoaderFactory.Instance is the state shared by most methods,
 * and ResetKonfigurator shuts it down and empties the view. Node changes go through
 * KnotenWechselnAsync, which may be vetoed or restart the program, and ShowNewForm then chooses a
 * tile menu, a mask or an info text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.DateiMenue;
using ObsaTra.Desktop.Menue;

namespace ObsaTra.Desktop.ViewModels;

/// <summary>
/// Das Rückgrat des Programmes: Ribbon, Baum und aktuelle Maske.
/// </summary>
public partial class HauptfensterViewModel : ViewModelBase
{
    /// V1: beim Speichern prüft nur SaveToFileDialog, ob der Inhalt wirklich neu auf die
    /// Platte kam — eine Kopie und eine Veränderung teilen denselben Zeitstempel.
    private static async Task<bool> SpeichernPruefenAsync(string datei, DateTime vorher)
    {
        // The time taken before saving lets DateiGeschrieben tell a fresh write from an untouched
        // file; only a negative result reaches the logging and the error dialog.
        if (DateiGeschrieben(datei, vorher))
            return true;
        LogWriter.Instance.Log(MessageType.ERROR,
            $"Speichern fehlgeschlagen: {datei} fehlt, ist leer oder wurde nicht neu geschrieben.");
        var factory = DataLoaderFactory.Instance;
        // Clearing ConfigSaved keeps the configuration marked as unsaved, so FrageObSpeichernAsync
        // and NeustartAsync still ask or save again; without a composite nothing is changed.
        if (factory.TaltanorComposite != null) factory.TaltanorComposite.ConfigSaved = false;
        await Dialog.ZeigeAsync(string.Format(V2Texte.HF_SpeichernFehlgeschlagen, datei),
            Ausgabetexte.Error, DialogKnoepfe.Ok);
        return false;
    }

    /// Archiv aus dem Backup-Ordner auspacken und laden (V1 OpenBackup).
    private async Task BackupOeffnenAsync(string datei)
    {
        var factory = DataLoaderFactory.Instance;
        if (!factory.IsClosed())
            factory.ShutDown(false);
        // The same fresh time stamp goes to the unpacking and to OeffneAsync, which then loads
        // that unpacked state without a path or module number, without unpacking again, and with
        // the download flag set.
        var zeitstempel = factory.CreateNewTimeStamp();
        BackupDatei.Auspacken(datei, zeitstempel);
        await OeffneAsync(string.Empty, short.MinValue, false, zeitstempel, true);
    }

    /// V1 CreateNewConfig: Assistenz mit Vorlagen-Liste.
    [RelayCommand]
    public async Task NeueKonfigurationAsync()
    {
        // With data open, the user may refuse to close it, and then the wizard is never shown.
        if (!DataLoaderFactory.Instance.IsClosed())
        {
            if (!await AktuelleDatenSchliessenAsync())
                return;
            // Selection, tile menu and mask are dropped before ResetKonfigurator shuts the factory
            // down and empties the tree.
            PrepareDataLoaderSwap();
            ResetKonfigurator();
        }
        var ctl = new Model.Components.AssistenceCtl();
        // The wizard gets a folder picker callback; with no OrdnerWaehlen handler it receives null
        // as the chosen folder.
        if (await FrmAssitence.ZeigeAsync(ctl, o => OrdnerWaehlen?.Invoke(o) ?? Task.FromResult<string?>(null)))
        {
            var name = ctl.GetFileName();
            // SaveConfig runs before and after opening, so settings are stored for both the old
            // and the newly loaded state.
            SaveTreeNodeStateImTest();
            await OeffneAsync(name);
            SaveTreeNodeStateImTest();
        }
        else if (DataLoaderFactory.Instance.GetDataLoader() == null)
        {
            // Only when the wizard was cancelled and no loader exists is the welcome page
            // refreshed.
            Begruessung.Aktualisieren();
        }
    }

    /// <summary>
    /// Forwards to SaveConfig with no further step.
    /// </summary>
    private void SaveTreeNodeStateImTest() => SaveConfig();

    /// V1-Capture "PinSystemAdmin"
    [RelayCommand]
    public async Task PinSystemAdmin()
    {
        // The PIN dialog is offered only from major version 45 on; for older data the command does
        // nothing.
        if (DataLoaderFactory.Instance.GetMajorVersion() >= 45)
            await TaltanorPopupFenster.ZeigeAsync(UcPinSystemadminViewModel.NeuPopup(), Ausgabetexte.UserGroupEnum_ADMIN, null);
    }

    /// V1-Parität: Konvertierung — Update-Skript einspielen, danach neu packen und laden.
    private static List<string> KonvertierVersionen()
    {
        try
        {
            // Lists the update versions reachable up to the highest main DB version this program
            // supports.
            return new DBUpdate().GetAvalableUpdateVersions(Model.DBUtilities.GetMaxSupportedMainDBVersion());
        }
        catch (Exception ex)
        {
            // Any failure yields an empty list, so the menu and the welcome page show no versions
            // instead of failing.
            LogWriter.Instance.Log(MessageType.BASIC, "CreateUpdateMenue: " + ex.Message);
            return new List<string>();
        }
    }

    /// <summary>
    /// Each version string becomes a menu entry that runs KonvertierenAufCommand with that same
    /// string as parameter.
    /// </summary>
    private List<object> KonvertierenMenueBauen() =>
        KonvertierVersionen().Select(v => (object)new MenueEintrag(v, null, KonvertierenAufCommand, v)).ToList();

    [RelayCommand]
    public async Task KonvertierenAuf(string? neueVersion)
    {
        // A mask with unsaved changes can abort before anything is read from the factory.
        if (Maske != null && await Maske.AbbruchWegenUngespeicherterDatenAsync())
            return;
        // Path, download flag, module, time stamp and both version strings are captured before the
        // dialog and the update, so the reload afterwards works from these values.
        var factory = DataLoaderFactory.Instance;
        var datei = factory.FullPath;
        var download = factory.ActTarFileIsDownload;
        var modul = factory.GetActiveModuleNr();
        var zeitstempel = factory.TimeStamp;
        var alteVersion = factory.GetVersion(true).ToString();
        var alteHauptversion = factory.GetMajorVersion().ToString();
        // Only Ja continues; Nein and Abbrechen both end the command.
        if (await Dialog.ZeigeAsync(
                factory.GetProfileName() + " " + Ausgabetexte.Version + " " + alteVersion + " " + Ausgabetexte.ConvertTo + " " + neueVersion,
                Ausgabetexte.DbConvert, DialogKnoepfe.JaNeinAbbrechen) != DialogErgebnis.Ja)
            return;
        SaveTreeNodeStateImTest();
        PrepareDataLoaderSwap();
        // The update script runs on a worker thread with the full old version and the chosen
        // target.
        var ok = await Task.Run(() => new DBUpdate().Update(ObsaTraConfig.Instance.GetDBUpdateScriptPath(), alteVersion, neueVersion));
        if (!ok)
        {
            await Dialog.ZeigeAsync(V2Texte.HF_UpdateFehler, Ausgabetexte.Error, DialogKnoepfe.Ok);
            // On a failed update the connections are closed and the application ends without the
            // exit question.
            factory.CloseKonfigConnections();
            OhneRueckfrageSchliessen = true;
            (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
            return;
        }
        factory.CloseKonfigConnections();
        LogWriter.Instance.Log(MessageType.BASIC, "Packen der Daten nach CloseConnection() nach der Convertierung");
        // Without a file path the temp state is reopened with the captured module, time stamp and
        // download flag and without unpacking; otherwise the data are repacked under a new name.
        if (string.IsNullOrEmpty(datei))
            await OeffneAsync(string.Empty, modul, false, zeitstempel: zeitstempel, download: download);
        else
            await NeuPackenUndLadenAsync(datei, alteHauptversion, neueVersion);
    }

    private async Task NeuPackenUndLadenAsync(string datei, string alteHauptversion, string? neueVersion)
    {
        // The new name drops the old major version from the file name and takes its extension from
        // the new version; the temp database is then packed into that file and opened.
        var neu = FileUtilities.RemoveVersion(datei, alteHauptversion);
        neu = FileUtilities.SetTaltanorExtension(neu, neueVersion);
        DataLoaderFactory.Instance.PackTempDataBaseAsNewTarFile(neu);
        await OeffneAsync(neu);
        Console.WriteLine("Neu gepackt und geladen: " + neu);
    }

    /// V1 CreateSqlScript: beliebiges SQL-Skript in die konvertierte Datenbank einspielen.
    [RelayCommand]
    public async Task SqlSkript()
    {
        if (Maske != null && await Maske.AbbruchWegenUngespeicherterDatenAsync())
            return;
        // Only Abbrechen from the save question stops here; Nein continues without saving.
        if (await FrageObSpeichernAsync() == DialogErgebnis.Abbrechen)
            return;
        // The dialog starts in the configured script folder; an empty result means the user
        // cancelled.
        var skript = await ImportDateiWahl(V2Texte.HF_SqlDateiWaehlen, new[] { "Sql|*.sql" },
            ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.SCRIPT_PATH));
        if (string.IsNullOrEmpty(skript))
            return;
        var factory = DataLoaderFactory.Instance;
        // This check follows the file choice, so with nothing open the user picks a script first
        // and then sees the error.
        if (factory.IsClosed())
        {
            await Dialog.ZeigeAsync(Ausgabetexte.Error + " " + Ausgabetexte.OpenFile,
                Ausgabetexte.Error, DialogKnoepfe.Ok);
            return;
        }
        var alteVersion = factory.GetVersion(true).ToString();
        var alteHauptversion = factory.GetMajorVersion().ToString();
        var datei = factory.FullPath;
        var download = factory.ActTarFileIsDownload;
        var modul = factory.GetActiveModuleNr();
        var zeitstempel = factory.TimeStamp;
        if (await Dialog.ZeigeAsync(V2Texte.HF_SqlWirklich, Ausgabetexte.DbConvert,
                DialogKnoepfe.JaNeinAbbrechen) != DialogErgebnis.Ja)
            return;
        PrepareDataLoaderSwap();
        // The script runs on a worker thread; connections are closed afterwards so the database
        // can be repacked.
        await Task.Run(() => new DBUpdate().UpdateSqlScript(skript));
        factory.CloseKonfigConnections();
        LogWriter.Instance.Log(MessageType.BASIC, "Packen der Daten nach CloseConnection() nach der Convertierung");
        // The old version is passed as the new one, since a free SQL script does not change the
        // version and the file name keeps its version part.
        // Without a file path, the data is reloaded from the temporary state instead.
        if (string.IsNullOrEmpty(datei))
            await OeffneAsync(string.Empty, modul, false, zeitstempel: zeitstempel, download: download);
        else
            await NeuPackenUndLadenAsync(datei, alteHauptversion, alteVersion);
    }

    /// V1 QuestionSave: Inhalt gepackt? Frage auch bei CreateNewConfig, Öffnen und Beenden.
    private async Task<DialogErgebnis> FrageObSpeichernAsync()
    {
        var factory = DataLoaderFactory.Instance;
        // Nothing to ask when no configuration is open or it is already saved; Nein then means go
        // on without saving.
        if (factory.IsClosed() || factory.TaltanorComposite!.ConfigSaved)
            return DialogErgebnis.Nein;
        var antwort = await Dialog.ZeigeAsync(Ausgabetexte.SaveTaltanorFile, Ausgabetexte.Question, DialogKnoepfe.JaNeinAbbrechen);
        if (antwort == DialogErgebnis.Ja)
        {
            // A cancelled or failed save leaves ConfigSaved false, and the answer turns into
            // Abbrechen so callers stop too.
            await DateiSpeichern();
            if (!factory.TaltanorComposite!.ConfigSaved)
                return DialogErgebnis.Abbrechen;
        }
        // Nein and a successful Ja are returned unchanged.
        return antwort;
    }

    /// V1 "Konfiguration beenden".
    [RelayCommand]
    public async Task Schliessen()
    {
        // Stops if the user keeps the current data; otherwise selection and mask go first, then
        // the factory and tree are reset.
        if (!await AktuelleDatenSchliessenAsync())
            return;
        PrepareDataLoaderSwap();
        ResetKonfigurator();
    }

    /// <summary>
    /// Text snapshot of the recent-files menu and of whether the ribbon is shown, the inverse of
    /// BegruessungSichtbar, for example "Letzte [a | b] Ribbon True".
    /// </summary>
    public string TestMenue() =>
        $"Letzte [{string.Join(" | ", LetzteDateienMenue)}] Ribbon {!BegruessungSichtbar}";

    /// V1 OpenStartDBFile: die beim Verlassen gemerkte Konfiguration gleich beim Start öffnen
    /// (Schalter "Letzte Konfiguration öffnen").
    public async Task StartdateiOeffnenAsync()
    {
        if (!ObsaTraConfig.Instance.GetConfigValueBool(ObsaTraConfigEnum.OPEN_LAST_CONFIG))
            return;
        var datei = ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.ACTIVE_START_FILE)!;
        if (string.IsNullOrEmpty(datei))
        {
            LogWriter.Instance.Log(MessageType.INFO,
                "\"Letzte Konfiguration öffnen\" ist eingestellt, aber es ist keine Datei gemerkt.");
            return;
        }
        await OeffneAsync(datei);
        // The file enters the recent-files list only if the load set DatenGeladen; a failed load
        // leaves the list as it is.
        if (DatenGeladen)
        {
            LetzteDateien.Merken(datei);
            LetzteDateienGeaendert();
        }
    }

    /// Ribbon-Kachel: den passenden Knoten im Baum aufklappen und auswählen.
    private void RibbonKachelAktiviert(FormConnectorEnum fce)
    {
        // Tiles are ignored while no configuration is open or no tree has been built.
        if (DataLoaderFactory.Instance.IsClosed() || _menueBaum == null)
            return;
        // The first node carrying the tile's form connector is used; if none exists, only a
        // message is set.
        var knoten = _menueBaum.AlleKnoten().FirstOrDefault(k => k.FormConnectorEnum == fce);
        if (knoten == null)
        {
            Meldung = string.Format(Ausgabetexte.RibbonEntryNotAvailable, Util.EnumTranslate(fce));
            return;
        }
        // V1 RibbonContainerGotChecked: der Pfad ist für manuelle und Ribbon-Auswahl gleich.
        if (ObsaTraConfig.Instance.GetConfigValueInt(ObsaTraConfigEnum.TREE_VIEW_BEHAVE) == 1)
        {
            foreach (var gesehen in _menueBaum.AlleKnoten(false))
                gesehen.IstAufgeklappt = false;
            for (var a = knoten; a != null; a = a.GetParent())
                a.IstAufgeklappt = true;
        }
        else
        {
            for (var a = knoten.GetParent(); a != null; a = a.GetParent())
                a.IstAufgeklappt = true;
        }
        AusgewaehlterKnoten = knoten;
    }

    /// Ribbon auf den Bereich des gewählten Knotens umschalten.
    public void RibbonUmschalten(MenueKnoten? knoten)
    {
        // A null node leaves the ribbon as it is.
        if (knoten != null) Ribbon.Umschalten(knoten.FormConnectorEnum);
    }

    // ----------------- Laden -----------------

    public Task OeffneAsync(string pfad, short moduleNr = short.MinValue,
        bool entpacken = true, string? zeitstempel = null, bool download = false) =>
        LadenAsync(factory =>
        {
            // Runs on the worker thread in LadenInnenAsync: the old data are shut down, a new
            // error message snapshot is started, and LoadModule returns a loader or null.
            factory.ShutDown(false);
            LogWriter.Instance.NewMessageSnap(MessageType.ERROR);
            return factory.LoadModule(pfad, entpacken, moduleNr, zeitstempel, download);
        }, Ausgabetexte.Error + " " + Ausgabetexte.OpenFile + " " + pfad);

    /// V1 OpenDbFile mit Overlay-Text: ein Fehler setzt den Zustand wieder zurück.
    private async Task LadenAsync(Func<DataLoaderFactory, DataLoader?> laden, string fehlerOhneDaten)
    {
        // Selection and mask are dropped and VerbindungWarten is called before the overlay flag
        // and texts are set.
        PrepareDataLoaderSwap();
        VerbindungWarten();
        Laedt = true;
        LadeText = V2Texte.HF_DatenLaden;
        LadeInfo = string.Empty;
        Meldung = null;
        try
        {
            await LadenInnenAsync(laden, fehlerOhneDaten);
        }
        catch (Exception ex)
        {
            // Any exception from loading, setup or finishing ends here: the overlay goes, the
            // factory is reset with a second failure only logged, the welcome page is refreshed
            // and the error text with the exception message is shown.
            LogWriter.Instance.Log(MessageType.ERROR, "Laden fehlgeschlagen: " + ex);
            Laedt = false;
            try { ResetKonfigurator(); } catch (Exception e) { LogWriter.Instance.Log(MessageType.WARNING, "ResetKonfigurator nach Ladefehler: " + e.Message); }
            Meldung = fehlerOhneDaten;
            Begruessung.Aktualisieren();
            await Dialog.ZeigeAsync(fehlerOhneDaten + Environment.NewLine + ex.Message, Ausgabetexte.Error, DialogKnoepfe.Ok);
        }
    }

    private async Task LadenInnenAsync(Func<DataLoaderFactory, DataLoader?> laden, string fehlerOhneDaten)

    {
        // These locals are written inside the worker lambda and read after the await on the
        // calling side.
        string? fehler = null;
        string? ladefehler = null;
        var mussKonvertiert = false;
        var ok = await Task.Run(() =>
        {
            var factory = DataLoaderFactory.Instance;
            var loader = laden(factory);
            // A null loader means the file could not be opened, and the caller's error text is
            // used.
            if (loader == null)
            {
                fehler = fehlerOhneDaten;
                return false;
            }
            // Data that need conversion stop here with the loader's messages; mussKonvertiert
            // makes LadenAbschliessen offer the conversion versions.
            if (loader.DataHasToBeConverted)
            {
                fehler = loader.TaltanorMessageContainer.ToString();
                mussKonvertiert = true;
                return false;
            }
            // V1 OpenDatabase: "module==null || actModule==null".
            if (loader.GetModuleNumbers() == null || factory.GetActModule() == null)
            {
                fehler = string.Format(V2Texte.HF_ModulNichtLesbar, factory.GetActiveModuleNr());
                return false;
            }
            // ErrorOpeningFile still counts as success, but its messages are kept so the user can
            // decide below.
            if (loader.ErrorOpeningFile)
                ladefehler = loader.TaltanorMessageContainer.ToString();
            return true;
        });
        // V1: Ladefehler zeigen; weitergearbeitet wird nur nach Bestätigung.
        if (ok && ladefehler != null)
        {
            // The overlay is off during the question and back on if the user continues; declining
            // resets the factory and skips LadenAbschliessen.
            Laedt = false;
            if (!await ConfirmationForm.BestaetigenAsync(
                    V2Texte.HF_LadeProbleme, V2Texte.HF_TrotzdemArbeiten, ladefehler))
            {
                HinweisPruefen();
                ResetKonfigurator();
                return;
            }
            Laedt = true;
        }
        // Danach die Daten aufsetzen und beim ersten Start den PIN prüfen.
        if (ok)
            ok = await Task.Run(() => DatenAufsetzen(DataLoaderFactory.Instance));
        // The program password is asked only while _ersterStart is set; a cancelled input counts
        // as empty text, and the trimmed input is checked for user 9000.
        if (ok && _ersterStart && ObsaTraConfig.Instance.GetConfigValueBool(ObsaTraConfigEnum.USE_PROGRAMM_PASSWORD))
        {
            Laedt = false;
            var eingabe = await Dialog.EingabeAsync(Ausgabetexte.Password, Ausgabetexte.Password + " " + Ausgabetexte.MN_MniPinSystemAdmin) ?? "";
            if (!DataLoaderFactory.Instance.GetDataLoader()!.GetAccessCodeCtl().CheckUserAndCodeExist(new Model.Data.User(9000), eingabe.Trim()))
            {
                // A wrong entry returns before _ersterStart is cleared, so the next load asks
                // again.
                ResetKonfigurator();
                return;
            }
        }
        if (ok) _ersterStart = false;
        await LadenAbschliessen(ok, fehler, mussKonvertiert);
    }

    /// Nach dem Laden aufsetzen: gemerkter Dateiname, Systembilder, Verbindungen öffnen,
    /// ModuleData, DBCheck, Seriennummer und Menübaum.
    private bool DatenAufsetzen(DataLoaderFactory factory)
    {
        var dl = factory.GetDataLoader()!;
        // The path is stored as start file unless it is empty or this is a test run.
        if (!string.IsNullOrEmpty(factory.FullPath) && !StartArgumente.TestLauf)
            Model.ObsaTraConfig.Instance.SetConfigValue(ObsaTraConfigEnum.ACTIVE_START_FILE, factory.FullPath);
        dl.GetSmartImageCtl()?.SetSystemImages(factory.GetActModule().HwPlattform);
        factory.OpenKonfigConnections();
        ObsaTraConfig.Instance.SetModuleData(factory.GetActiveModule());
        // Nach dem Öffnen einer Datei (ShutDown leert die Adresse) gilt die Adresse ihres aktiven Moduls.
        if (string.IsNullOrEmpty(factory.IpAddress)) factory.IpAddress = factory.GetActiveModule()?.GetIpAddress() ?? "";
        var dbCheck = new Model.DBCheck(dl);
        // DBCheck runs off the UI thread, so each progress text is posted to the dispatcher before
        // it reaches LadeInfo.
        dbCheck.CheckEvent += (_, e) =>
        {
            var info = e.Info;
            Avalonia.Threading.Dispatcher.UIThread.Post(() => LadeInfo = info);
            if (StartArgumente.TestLauf) Console.WriteLine("DBCheck: " + info);
        };
        dbCheck.DoFix();
        factory.SerialNumber = dl.GetKeyValueStoreCtl().GetSerialNumber(factory.GetActiveModuleNr());
        _menueBaum = new MenueBaum(factory.GetActiveModuleNr());
        // The tree is built for the current login level; FillTreeNode later shows its visible
        // part.
        _menueBaum.CrtFormConnectorTree(ObsaTraConfig.Instance.GetLoginLevel());
        // A factory that closed during setup yields false, which LadenAbschliessen treats as a
        // failed load.
        return !factory.IsClosed();
    }

    /// V1 OpenDbFile/StartSucceeded: Baum, Ribbon, Quellen-Listen und Initialwahl Systeminfo.
    private async Task LadenAbschliessen(bool ok, string? fehler, bool mussKonvertiert)
    {
        Laedt = false;
        Meldung = fehler;
        // Muss konvertiert werden: Begrüßung mit den möglichen Versionen zeigen.
        if (!ok & mussKonvertiert)
        {
            Baum.Clear();
            Module.Clear();
            _menueBaum = null;
            DatenGeladen = false;
            SetUserMenue();
            Begruessung.Aktualisieren(KonvertierVersionen(), DataLoaderFactory.Instance.FullPath);
            return;
        }
        if (!ok)
        {
            ResetKonfigurator();
            return;
        }
        // On success the full tree is shown, quality menu and modules are built, module settings
        // are selected, and the configuration is marked saved and unchanged as of now, so fresh
        // data do not trigger the save question.
        _showTreeNodeState = ShowTreeNodeState.ALL;
        FillTreeNode();
        QualitaetsMenueAufbauen();
        DatenGeladen = true;
        RefreshModule();
        SetProgramTitle();
        SetFooterText();
        SelectTreeNode(FormConnectorEnum.MODULE_SETTINGS);
        DataLoaderFactory.Instance.TaltanorComposite!.ConfigSaved = true;
        DataLoaderFactory.Instance.TaltanorComposite.SetConfigChanged(false, DateTime.Now);
        _meldungGeraetGeaendert = true;
        await VerbindungPruefenAsync();
    }

    private void PrepareDataLoaderSwap()
    {
        // The flag is true only during this assignment; KnotenWechselnAsync uses the same bracket
        // when it puts back a vetoed node.
        _auswahlZuruecksetzen = true;
        AusgewaehlterKnoten = null;
        _auswahlZuruecksetzen = false;
        ButtonMenue = null;
        MaskeEntfernen();
    }

    private void ResetKonfigurator()
    {
        // Returns the view to the empty state: no tree, no modules, module number "--", empty
        // footer.
        DataLoaderFactory.Instance.ShutDown(false);
        Baum.Clear();
        Module.Clear();
        _menueBaum = null;
        DatenGeladen = false;
        ModulNummerText = "--";
        SetProgramTitle();
        FussText = string.Empty;
    }

    private void FillTreeNode()
    {
        Baum.Clear();
        // Only nodes visible under the current quality filter are added; the tree must exist,
        // otherwise the access throws.
        foreach (var node in _menueBaum!.SichtbarenBaumAufbauen(_showTreeNodeState))
            Baum.Add(node);
        MenueKnoten.LageSetzen(Baum, true);
        // V1 MenuNode.SetExpandProperty nach dem Aufbau.
        _menueBaum.Aufklappen(ObsaTraConfig.Instance.TreeNodesNotExpand);
    }

    /// <summary>
    /// Without a tree the selection becomes null.
    /// </summary>
    public void SelectTreeNode(FormConnectorEnum fce) => AusgewaehlterKnoten = _menueBaum?.FindKnoten(fce);

    /// Bis zu zehn Baumpfade, die das letzte Pfadglied enthalten; sonst "(keine)".
    public string AehnlicheBaumpfade(string pfad)
    {
        // Only the part after the last backslash is matched, case-insensitively; for "A\B\Netz"
        // the search term is "Netz".
        var e = pfad.Split('\\');
        var letzt = e[e.Length - 1];
        var gefunden = _menueBaum?.AlleKnoten()
            .Select(x => x.Baumpfad)
            .Where(b => b.Contains(letzt, StringComparison.OrdinalIgnoreCase))
            .Take(10).ToList();
        // A missing tree and an empty result both give "(keine)".
        return gefunden is { Count: > 0 } ? string.Join(" | ", gefunden) : "(keine)";
    }

    public bool SelectBaumpfad(string pfad)
    {
        // Needs an exact path match; without one the current selection stays.
        var k = _menueBaum?.AlleKnoten(true).FirstOrDefault(x => x.Baumpfad == pfad);
        if (k != null) AusgewaehlterKnoten = k;
        return k != null;
    }

    public bool HatButtonMenue => ButtonMenue != null;
    public bool HatMaske => Maske != null;

    /// Kopfzeile nur bei geladenen Daten und wenn die Maske sie zeigt.
    public bool KopfAnzeigen => DatenGeladen && (Maske?.KopfSichtbar ?? true);

    private async Task KnotenWechselnAsync(MenueKnoten? alt, MenueKnoten? neu)
    {
        // A veto from the mask puts the old node back, with the reset flag marking that assignment
        // as a rollback.
        if (Maske != null && await Maske.AbbruchWegenUngespeicherterDatenAsync())
        {
            _auswahlZuruecksetzen = true;
            AusgewaehlterKnoten = alt;
            _auswahlZuruecksetzen = false;
            return;
        }
        // V1: nach Änderungen, die einen Neustart brauchen, vor dem Maskenwechsel neu starten.
        if (_neustart && await NeustartAsync())
            return;
        ShowNewForm(neu);
    }

    /// Beim Beenden nicht mehr nachfragen (nach Neustart oder Update-Fehler).
    public bool OhneRueckfrageSchliessen { get; set; }

    private async Task<bool> NeustartAsync()
    {
        // The user is only informed and cannot decline the restart.
        await Dialog.ZeigeAsync(Ausgabetexte.RestartApplication, Ausgabetexte.RestartApplication, DialogKnoepfe.Ok);
        var factory = DataLoaderFactory.Instance;
        // V1 SaveConfigIfNotSaved: alle Änderungen sichern, die sonst verlorengingen.
        if (!factory.IsClosed() && !factory.TaltanorComposite!.ConfigSaved)
        {
            // With a file path the temp data are packed back into that file; without one the
            // save-as dialog runs, and a cancel aborts the restart.
            if (!string.IsNullOrEmpty(factory.FullPath))
            {
                factory.CloseKonfigConnections();
                factory.PackActTempDataBase();
            }
            else
            {
                await DateiSpeichernUnter();
                if (!factory.TaltanorComposite!.ConfigSaved)
                    return false;
            }
        }
        SaveConfig();
        var datei = factory.FullPath;
        if (StartArgumente.TestLauf)
            Console.WriteLine("Neustart: " + datei);
        else
        {
            // The program is started again with the current file as its only argument when there
            // is one; a test run only prints the path.
            var info = new System.Diagnostics.ProcessStartInfo(Environment.ProcessPath!) { UseShellExecute = false };
            if (!string.IsNullOrEmpty(datei))
                info.ArgumentList.Add(datei);
            System.Diagnostics.Process.Start(info);
        }
        // Set before shutdown so the exit question is skipped.
        OhneRueckfrageSchliessen = true;
        (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
        return true;
    }

    private void ShowNewForm(MenueKnoten? value)
    {
        // Header text and tile menu are reset and the old mask removed, whatever kind of page
        // follows.
        KopfText = value?.Text ?? string.Empty;
        ButtonMenue = null;
        MaskeEntfernen();
        // Einträge mit Kachel-Menü: erste sichtbare Kachel wählen.
        if (value != null && ButtonMenue.Benoetigt(value.FormConnectorEnum) && !DataLoaderFactory.Instance.IsClosed())
        {
            var bm = new ButtonMenue(value, _showTreeNodeState);
            bm.AuswahlGeaendert += KachelGewaehlt;
            // Wechsel nur, wenn die Maske keine ungespeicherten Daten verliert.
            bm.DarfWechselnAsync = async () =>
                Maske == null || !await Maske.AbbruchWegenUngespeicherterDatenAsync();
            ButtonMenue = bm;
            var erste = bm.Sichtbare.FirstOrDefault() ?? bm.AlleKacheln.FirstOrDefault();
            if (erste == null)
            {
                // An empty tile menu goes to KachelGewaehlt with null, which shows the no-entries
                // text.
                KachelGewaehlt(null);
                return;
            }
            bm.AuswaehlenAsync(erste, true, false, false);
        }
        else if (value != null && MaskenFabrik.IstUebertragen(value.FormConnectorEnum))
            MaskeSetzen(value);
        else
        {
            SetHeaderInfo(value?.GetMessageContainer());
            MaskenInfo = value == null || OrdnerKnoten.Contains(value.FormConnectorEnum)
                ? string.Empty
                : string.Format(V2Texte.HF_MaskeNichtPortiert, value.FormConnectorEnum);
        }
    }

    private void KachelGewaehlt(ButtonKachel? kachel)
    {
        var knoten = AusgewaehlterKnoten;
        // For a node with a ported mask and a given tile, the tile's node is shown: in a new mask
        // if none exists, otherwise by restarting the current one.
        if (knoten != null && kachel != null && MaskenFabrik.IstUebertragen(knoten.FormConnectorEnum))
        {
            // Der Kopf-Wechsel auf einer bestehenden Maske führt nur die sichtbare Maske.
            if (Maske == null) MaskeSetzen(kachel.Knoten);
            else Maske.Starten(kachel.Knoten);
            return;
        }
        // Otherwise header info comes from the tile's node or, without a tile, the selected node,
        // and the info names the connector plus either the no-entries text or the tile's trimmed
        // text and DbKey.
        SetHeaderInfo(kachel?.Knoten.GetMessageContainer() ?? knoten?.GetMessageContainer());
        MaskenInfo = string.Format(V2Texte.HF_MaskeNichtPortiert, knoten?.FormConnectorEnum) +
                     (kachel == null ? V2Texte.HF_KeineEintraege
                         : "\n" + string.Format(V2Texte.HF_Eintrag, kachel.Text.Trim(), kachel.DbKey));
    }

    private void MaskeSetzen(MenueKnoten knoten)
    {
        // All mask events are wired before Starten, so events raised while starting already reach
        // the view model; the mask becomes current only afterwards.
        var maske = MaskenFabrik.Erzeuge(knoten.FormConnectorEnum);
        KopfBild = null;
        KopfTooltip = null;
        MaskenInfo = string.Empty;
        maske.KopfInfo += (c, _) => SetHeaderInfo(c);
        // V1: Zusatz anhängen und aus dem einmal gelesenen Kopf rekonstruieren,
        // damit ein neuer Zusatz den alten ersetzt.
        string? kopfVorher = null;
        // kopfVorher holds the header without any addition: header "Netz" with addition "A" gives
        // "Netz - A", a later "B" gives "Netz - B" rather than "Netz - A - B", and null brings
        // back "Netz".
        maske.KopfZusatz += zusatz =>
        {
            if (zusatz != null)
            {
                kopfVorher ??= KopfText;
                KopfText = kopfVorher + " - " + zusatz;
            }
            else if (kopfVorher != null)
            {
                KopfText = kopfVorher;
                kopfVorher = null;
            }
        };
        maske.DatenGespeichert += (_, _) =>
        {
            // Nur bei geöffneter Konfiguration.
            if (!DataLoaderFactory.Instance.IsClosed())
            {
                // After a save the tree is validated and the module list refreshed.
                _menueBaum?.ValidateTree();
                RefreshModule();
            }
        };
        // Only sets the flag; the restart happens on the next node change in KnotenWechselnAsync.
        maske.NeustartNoetig += (_, _) => _neustart = true;
        // V1: ShowTreeNodeState an die Maske weitergereicht.
        maske.Qualitaetsfilter = _showTreeNodeState;
        maske.Starten(knoten);
        Maske = maske;
    }
}
