/*
 * Handles saving, closing, module management, the quality filter and several menus of the main
 * window's view model. Nearly every command first asks the shown mask whether unsaved input must
 * stop it, then works on the shared DataLoaderFactory.Instance. Changes to modules call
 * PrepareDataLoaderSwap before the data are reloaded. Saving packs the temporary database between
 * CloseKonfigConnections and OpenKonfigConnections, then SpeichernPruefenAsync checks the result
 * against a UTC timestamp taken just before. The title, footer, header icon and module menus are
 * all rebuilt from the factory's current state.
 */
using System.Runtime.ExceptionServices;
using Avalonia.Controls;
using System.ComponentModel.DataAnnotations;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media.Fonts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Moduleinstellungen;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Mux;
using Svg.Skia;
using System.Diagnostics;
using System.IO.Compression;
using System.IO.Pipes;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Moduleinstellungen;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Mux;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using SkiaSharp;

namespace ObsaTra.Desktop.ViewModels;

public partial class HauptfensterViewModel : ViewModelBase
{
    /// <summary>
    /// Drops the shown mask directly, without the unsaved-data question the commands below ask
    /// first.
    /// </summary>
    private void MaskeEntfernen()
    {
        Maske = null;
    }

    /// <summary>
    /// Lässt die aktuell angezeigte Maske auf geänderte Daten prüfen, sofern Daten geladen sind.
    /// </summary>
    public void DatenGeaendertPruefen()
    {
        // With no data loader nothing is loaded, so the mask has no changed data to check.
        if (DataLoaderFactory.Instance.GetDataLoader() == null)
            return;
        Maske?.DataChangedPruefen();
    }

    /// <summary>
    /// Prüft, ob ggf. aktuell angezeigte Maske beim Schließen noch Änderungen beinhaltet.
    /// </summary>
    /// <returns>Wahr wenn ungespeicherte Daten noch bestätigt werden müssen, dafür dann zum Schließen abgebrochen werden muss.</returns>
    public async Task<bool> SchliessenAbbrechenAsync()
    {
        // With no mask shown, closing is never blocked; otherwise the mask's own answer decides.
        return Maske != null && await Maske.AbbruchWegenUngespeicherterDatenAsync();
    }

    #region QualitaetsMenue

    /// <summary>
    /// Rebuilds the filter entries from message flags on the tree's root connector, each queried
    /// with true; with no tree the list stays empty and caption and icon keep their old values.
    /// </summary>
    private void QualitaetsMenueAufbauen()
    {
        QualitaetsEintraege.Clear();
        var rootknoten = _menueBaum?.RootFormConnector;
        if (rootknoten == null)
            return;
        var hasInfo = rootknoten.HasInfo(true);
        var hasWarn = rootknoten.HasWarning(true);
        var hasErr = rootknoten.HasError(true);
        // Enum.GetValues yields the states in declaration order, so the menu lists them in that
        // order.
        foreach (ShowTreeNodeState st in Enum.GetValues(typeof(ShowTreeNodeState)))
        {
            // Information, Warning and Error are only offered when a node of the tree has at least
            // one such message. Any other state, for example an unfiltered view, is always listed.
            var istBesetzt = st switch
            {
                ShowTreeNodeState.INFO => hasInfo,
                ShowTreeNodeState.WARING => hasWarn,
                ShowTreeNodeState.ERROR => hasErr,
                _ => true
            };
            if (!istBesetzt)
                continue;
            QualitaetsEintraege.Add(new QualitaetsEintrag(st, st.EnumTranslate(),
                QualitaetsBildFuer(st), QualitaetsFilterCommand));
        }

        // The caption shows the no-error text only when none of the three flags is set.
        QualitaetsText = (hasErr || hasInfo || hasWarn)
            ? Ausgabetexte.MN_mniQualityTools : Ausgabetexte.QualityToolsNoError;
        // The icon follows the active filter rather than the flags, so an active ERROR filter
        // keeps its icon even when no errors remain.
        QualitaetsBild = QualitaetsBildFuer(_showTreeNodeState);
    }

    /// <summary>
    /// Any state other than the three message levels falls back to the "All" icon.
    /// </summary>
    private static string QualitaetsBildFuer(ShowTreeNodeState st) => st switch
    {
        ShowTreeNodeState.INFO => "Info_On_16px",
        ShowTreeNodeState.WARING => "Warning_On_16px",
        ShowTreeNodeState.ERROR => "Error_On_16px",
        _ => "All_On_16px"
    };

    /// <summary>
    /// Generated as QualitaetsFilterCommand, which each entry built above carries. It switches the
    /// filter, rebuilds and fully expands the tree, then tries to reselect the form that was
    /// selected before.
    /// </summary>
    [RelayCommand]
    private async Task QualitaetsFilter(ShowTreeNodeState st)
    {
        if (_menueBaum == null)
            return;
        if (Maske != null && await Maske.AbbruchWegenUngespeicherterDatenAsync())
            return;

        // UNKNOWN stands in when nothing is selected, so reselection then looks for a node with
        // that value.
        var bisher = AusgewaehlterKnoten?.FormConnectorEnum
                     ?? FormConnectorEnum.UNKNOWN;
        _showTreeNodeState = st;
        QualitaetsBild = QualitaetsBildFuer(st);
        // The swap preparation runs before FillTreeNode so the tree is rebuilt under the new
        // filter.
        PrepareDataLoaderSwap();
        FillTreeNode();

        // Every node is expanded, so collapse states from before the switch are not kept.
        foreach (var knoten in _menueBaum.AlleKnoten())
            knoten.IstAufgeklappt = true;

        AusgewaehlterKnoten = _menueBaum.AlleKnoten().FirstOrDefault(k => k.FormConnectorEnum == bisher);
        // If the former form is filtered out, the form area is reset with ShowNewForm(null).
        if (AusgewaehlterKnoten == null)
            ShowNewForm(null);
    }

    public ShowTreeNodeState Qualitaetsfilter => _showTreeNodeState;

    #endregion

    #region Datei-Management

    /// <summary>
    /// Zeigt den "Speichern unter"-Dialog und liefert den gewählten Pfad
    /// (oder null bei Abbruch).
    /// </summary>
    public Func<string?, string, Task<string?>>? SpeichernUnterDialog { get; set; }

    /// <summary>
    /// Stores which tree nodes are collapsed and writes the configuration. Test runs skip this, and
    /// so does a missing or empty tree, in which case nothing is written at all.
    /// </summary>
    private void SaveConfig()
    {
        if (StartArgumente.TestLauf)
        {
            Console.WriteLine("SaveConfig: im Testlauf übersprungen");
            return;
        }

        if (_menueBaum != null && Baum.Count != 0)
        {
            ObsaTraConfig.Instance.SetTreeNodeState(_menueBaum.GetCollapsedFormConnectorEnums());
            ObsaTraConfig.Instance.SaveConfig();
        }
    }

    /// <summary>
    /// Saves in place. Downloaded data or data without a path go through Save As instead.
    /// </summary>
    [RelayCommand]
    private async Task DateiSpeichern()
    {
        var factory = DataLoaderFactory.Instance;
        if (factory.GetDataLoader() == null)
            return;

        // Offene Eingabemaske muss erst beendet werden.
        if (Maske != null && await Maske.AbbruchWegenUngespeicherterDatenAsync())
            return;

        if (factory.ActTarFileIsDownload || string.IsNullOrEmpty(factory.FullPath))
        {
            await DateiSpeichernUnter();
            return;
        }

        // Taken before packing, so SpeichernPruefenAsync can tell whether the file was written
        // after this moment.
        var speichernVor = DateTime.UtcNow;
        SaveActTaltanorFile();
        // The title is refreshed in both branches; only a passed check shows the saved message.
        if (await SpeichernPruefenAsync(factory.FullPath, speichernVor))
        {
            await Dialog.ZeigeAsync(Ausgabetexte.FileSavedAs.Replace("{0}", factory.FullPath),
                Ausgabetexte.Save, DialogKnoepfe.Ok);
            SetProgramTitle();
        }
        else
        {
            SetProgramTitle();
        }
    }

    /// <summary>
    /// Order matters: connections are closed before the temporary database is packed and opened
    /// again afterwards. No check of the written file happens here.
    /// </summary>
    private static void SaveActTaltanorFile()
    {
        var factory = DataLoaderFactory.Instance;
        factory.CloseKonfigConnections();
        factory.PackActTempDataBase();
        factory.OpenKonfigConnections();
    }

    [RelayCommand]
    private async Task DateiSpeichernUnter()
    {
        var factory = DataLoaderFactory.Instance;
        // Without a loaded loader or an assigned dialog delegate the command does nothing.
        if (factory.GetDataLoader() == null || SpeichernUnterDialog == null)
            return;

        // Offene Eingabemaske muss erst beendet werden.
        if (Maske != null && await Maske.AbbruchWegenUngespeicherterDatenAsync())
            return;

        // IP and active module number are captured first, because reopening the file below reloads
        // the factory state; the IP is written back afterwards.
        var actIP = factory.IpAddress;
        var actModuleNr = factory.GetActiveModuleNr();
        SaveConfig();

        // Unsaved data start the dialog in the configured default database folder; otherwise it
        // starts in the folder of the current file.
        string? ausgangsOrdner = string.IsNullOrEmpty(factory.FullPath)
            ? ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.DEFAULT_DATABASE_DIRECTORY)
            : Path.GetDirectoryName(factory.FullPath);

        var zielpfad = await SpeichernUnterDialog(ausgangsOrdner, Path.GetFileName(factory.FullPath));
        // A null or empty answer means the dialog was cancelled.
        if (string.IsNullOrEmpty(zielpfad))
            return;

        var tempOrdner = factory.GetTempFolder()!;
        // Kept so the fallback below can reopen the interim state with its former timestamp.
        var zeitstempel = factory.TimeStamp;
        var speichernVor = DateTime.UtcNow;
        // A null or empty result means no file was written, and the command ends without reopening
        // anything.
        var neueDatei = factory.PackAsNewTaltanorFile(tempOrdner, zielpfad);
        if (!string.IsNullOrEmpty(neueDatei))
        {
            if (await SpeichernPruefenAsync(neueDatei, speichernVor))
            {
                // After a passed check the new file is opened on the module that was active
                // before.
                await OeffneAsync(neueDatei, actModuleNr, true, null, false);
                DataLoaderFactory.Instance.IpAddress = actIP;
            }
            else
            {
                // After a failed check the interim state in the temporary folder is reopened, so
                // the current work is kept instead of the unchecked file.
                await OeffneAsync(tempOrdner + ZwischenstandEndung, actModuleNr, false, zeitstempel, true);
                if (DatenGeladen && DataLoaderFactory.Instance.TaltanorComposite != null)
                    // Der Zwischenstand gilt weiterhin als ungespeichert.
                    DataLoaderFactory.Instance.TaltanorComposite.ConfigSaved = false;
                DataLoaderFactory.Instance.IpAddress = actIP;
            }
        }
    }

    /// <summary>
    /// Prüft ob noch Daten offen sind, ggfs. vor dem Öffnen zu speichern und schließt die aktuellen Daten.
    /// </summary>
    /// <returns>False wenn der Vorgang abzubrechen ist, dann kann mit dem Öffnen/Schließen der Daten nicht fortgefahren werden.</returns>
    public async Task<bool> AktuelleDatenSchliessenAsync()
    {
        // Offene Eingabemaske muss erst beendet werden.
        if (Maske != null && await Maske.AbbruchWegenUngespeicherterDatenAsync())
            return false;

        var factory = DataLoaderFactory.Instance;
        // The question is asked only when data are open and not yet saved; closed or saved data go
        // straight to SaveConfig.
        if (!factory.IsClosed() && !factory.TaltanorComposite.ConfigSaved)
        {
            var ergebnis = await Dialog.ZeigeAsync(Ausgabetexte.SaveTaltanorFile, Ausgabetexte.Question,
                DialogKnoepfe.JaNeinAbbrechen);
            // Cancel stops the whole operation. No skips saving and still returns true.
            if (ergebnis == DialogErgebnis.Abbrechen)
                return false;

            if (ergebnis == DialogErgebnis.Ja)
            {
                // Same condition as in DateiSpeichern, inverted: a real local path without
                // download is saved in place.
                if (!string.IsNullOrEmpty(factory.FullPath) && !factory.ActTarFileIsDownload)
                {
                    var speichernVor = DateTime.UtcNow;
                    factory.CloseKonfigConnections();
                    factory.PackActTempDataBase();
                    // On a failed check the connections are reopened so the data stay usable and
                    // the caller stops. On success they stay closed, because the data are being
                    // closed.
                    if (!await SpeichernPruefenAsync(factory.FullPath, speichernVor))
                    {
                        factory.OpenKonfigConnections();
                        return false;
                    }
                }
                else
                {
                    // Save As returns nothing, so its outcome is read from ConfigSaved. A
                    // cancelled dialog leaves the flag false, and closing is refused.
                    await DateiSpeichernUnter();
                    if (!factory.TaltanorComposite.ConfigSaved)
                        return false;
                }
            }
        }

        // Reached after a save or a No answer; it persists the tree state before the caller
        // continues.
        SaveConfig();
        return true;
    }

    #endregion

    #region Allgemein

    /// <summary>
    /// A null container clears icon and tooltip. Otherwise the icon takes the highest level
    /// present, in the order error, warning, info, ok.
    /// </summary>
    private void SetHeaderInfo(TaltanorMessageContainer? c)
    {
        if (c == null)
        {
            KopfBild = null;
            KopfTooltip = null;
            return;
        }

        KopfBild = c.HasError() ? "Error_On_32px"
            : c.HasWarning() ? "Warning_On_32px"
            : c.HasInfo() ? "Info_On_32px"
            : "Ok_On_32px";

        // Errors and warnings share one message text; info is shown only without them; an all-ok
        // container gets no tooltip.
        KopfTooltip = c.HasErrorOrWarning() ? c.GetMessageErrorWarning()
            : c.HasInfo() ? c.GetMessageInfo()
            : null;
    }

    /// <summary>
    /// Closed data give the bare program name, and a file that failed to open adds the error text
    /// and profile name. Open data with no current module leave the title unchanged.
    /// </summary>
    private void SetProgramTitle()
    {
        var factory = DataLoaderFactory.Instance;
        if (factory.IsClosed())
            Titel = Ausgabetexte.ProgramName;
        else if (factory.ErrorOpeningFile())
            Titel = Ausgabetexte.ProgramName + " " + V2Texte.HF_DbFehler + " "
                    + factory.GetProfileName();
        else if (factory.GetActModule() != null)
        {
            // Data never saved show the not-saved text in place of the profile name.
            var datname = " ===== " + (string.IsNullOrEmpty(factory.GetProfileName())
                ? Ausgabetexte.DBNotSavedYet
                : factory.GetProfileName());
            var ip = "===== " + factory.GetActiveModule()?.GetIpAddress();
            Titel = Ausgabetexte.ProgramName + "  ===== " + factory.GetActModule().Name + " "
                    + ip + " " + datname + "=====";
        }

        // Two digits with a leading zero, e.g. module 3 gives "03"; closed data show "--".
        ModulNummerText = factory.IsClosed() ? "--" : factory.GetActiveModuleNr().ToString("D2");
    }

    private void SetFooterText()
    {
        var modul = DataLoaderFactory.Instance.GetActiveModule();
        // Without an active module object the footer falls back to the name derived from the
        // active module number.
        FussText = modul != null ? modul.GetSystemInfo() : DBUtilities.GetModuleName(DataLoaderFactory.Instance.GetActiveModuleNr());
    }

    #endregion

    #region Module

    /// <summary>
    /// Rebuilds both the module list and the module menu. The menu shows one entry per module, a
    /// separator, then Add, Copy and Delete submenus and Import.
    /// </summary>
    private void RefreshModule()
    {
        Module.Clear();
        ModulMenue.Clear();
        var liste = DataLoaderFactory.Instance.GetModuls();
        foreach (var modul in liste)
        {
            // Assumes TaltanorComposite is present whenever modules are listed.
            var ssModule = DataLoaderFactory.Instance.TaltanorComposite.GetTaltanorModule(modul.Number);
            // Modules without an TaltanorModule entry are listed by their description alone.
            var ip = ssModule != null ? ssModule.GetIpAddress() + " | "
                                        + modul.Description + " | " + ssModule.GetConnectionMode() : modul.Description;
            Module.Add(new ModulEintrag(modul.Number, ip, WechsleModulCommand));
            ModulMenue.Add(new MenueEintrag(ip, BuildeModulImagePath(modul), WechsleModulCommand, modul.Number));
        }

        ModulMenue.Add(new Separator());
        ModulMenue.Add(new MenueEintrag(Ausgabetexte.MN_mniModuleAdd, "AddModule_16px", ModulHinzufuegenCommand));
        // Copy and Delete each get one submenu entry per module, labelled with the two-digit
        // number and description, e.g. module 5 starts with "05 ". The module number is the
        // command parameter.
        ModulMenue.Add(new MenueEintrag(Ausgabetexte.MN_mniModuleCopy, "CopyModule_16px", null, null,
            liste.Select(m =>
                (object)new MenueEintrag(m.Number.ToString("D2") + " " + m.Description, BuildeModulImagePath(m), ModulKopierenCommand, m.Number)).ToList()));
        ModulMenue.Add(new MenueEintrag(Ausgabetexte.MN_mniModuleDelete, "DeleteModule_16px", null, null,
            liste.Select(m =>
                (object)new MenueEintrag(m.Number.ToString("D2") + " " + m.Description, BuildeModulImagePath(m), ModulLoeschenCommand, m.Number)).ToList()));
        ModulMenue.Add(new MenueEintrag(Ausgabetexte.MN_mniModuleImport, "ImportModule_16px", ModulImportierenCommand));
    }

    /// <summary>
    /// The reload closes the connections inside the loader callback before loading the module;
    /// failures are reported under the Error title.
    /// </summary>
    private Task ModulNeuLadenAsync(short nr)
    {
        return LadenAsync(factory =>
        {
            factory.CloseKonfigConnections();
            return factory.LoadModule(nr, string.Empty);
        }, Ausgabetexte.Error);
    }

    [RelayCommand]
    public async Task ModulHinzufuegen()
    {
        // Offene Eingabemaske muss erst beendet werden.
        if (Maske != null && await Maske.AbbruchWegenUngespeicherterDatenAsync())
            return;

        // A null result means the new-module dialog was cancelled.
        var neu = await FrmNewModule.ZeigeAsync();
        if (neu == null)
            return;

        // Creates the module from the chosen template, then reloads on the new module's number.
        new DataLoaderCopyModul().ExecuteNewModule(neu.Neu, neu.Vorlage, neu.AlsSlave, neu.SchloesserKopieren);
        PrepareDataLoaderSwap();
        await ModulNeuLadenAsync(neu.Neu.Number);
        // Opens the domain relation form as a popup, using the tree's node if found, otherwise a
        // standalone node with an empty key.
        await TaltanorPopupFenster.ZeigeAsync(UcModuleDomainRelationViewModel.AlsPopup(
            _menueBaum?.FindKnoten(FormConnectorEnum.MODULE_DOMAIN_RELATION)
            ?? new MenueKnoten(FormConnectorEnum.MODULE_DOMAIN_RELATION, new DBKey())),
            Ausgabetexte.FormConnectorEnum_MODULE_DOMAIN_RELATION);
    }

    [RelayCommand]
    public async Task ModulKopieren(short quellNr)
    {
        var factory = DataLoaderFactory.Instance;
        // An unknown source number returns before the mask is even asked.
        var quelle = factory.GetModuls().Find(x => x.Number == quellNr);
        if (quelle == null)
            return;

        // Offene Eingabemaske muss erst beendet werden.
        if (Maske != null && await Maske.AbbruchWegenUngespeicherterDatenAsync())
            return;

        // The domain is read for the active module, not for the source module.
        var neu = await CopyModuleAsync(quelle.Description, quelle.FileName,
            quelle.Number, quelle.FilePath, quelle.FilePath, factory.GetDataLoader().GetCanDomainCtl().GetDomain(factory.GetActiveModuleNr()));
        // short.MinValue marks that no copy was made; images are then copied only if an image
        // controller exists.
        if (neu != short.MinValue)
        {
            factory.GetDataLoader().GetSmartImageCtl()?.CopyModuleImages(quelle.Number, neu);
            PrepareDataLoaderSwap();
            await ModulNeuLadenAsync(neu);
        }
    }

    /// <summary>Nur für Tests der Namenserkennung des Imports</summary>
    public static string? FesteModulDatei { get; set; }

    /// <summary>Delegat für den Datei-Öffnen-Dialog beim Modulimport.</summary>
    public Func<string, Task<string?>>? ModulDateiWaehlen { get; set; }

    [RelayCommand]
    public async Task ModulImportieren()
    {
        // Offene Eingabemaske muss erst beendet werden.
        if (Maske != null && await Maske.AbbruchWegenUngespeicherterDatenAsync())
            return;

        var factory = DataLoaderFactory.Instance;
        var ctl = new ModuleImportCtl();
        var ziel = factory.GetTempFolder()!;
        string? datei;
        var start = ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.DEFAULT_DATABASE_DIRECTORY)!;
        if ((datei = await ArtikelBilder.TaltanorDateiWaehlenAsync(start)) == null)
            return;

        var quelle = ctl.ExtractImportSource(datei);
        var version = ctl.GetImportMajorVersion(quelle);
        // A version mismatch shows both versions and ends the import.
        if (!version.Equals(factory.GetMajorVersion()))
        {
            await Dialog.ZeigeAsync(Ausgabetexte.WrongVersion + Environment.NewLine
                + " " + string.Format(V2Texte.HF_VersionVergleich, version, factory.GetMajorVersion()),
                "", DialogKnoepfe.Ok);
            return;
        }

        string? dat;
        if (FesteModulDatei != null)
        {
            // Test: Auswahl wird von außen festgesetzt.
            dat = FesteModulDatei.Length == 0 ? null : Path.Combine(quelle, FesteModulDatei);
            FesteModulDatei = null;
        }
        else
            dat = ModulDateiWaehlen == null ? null : await ModulDateiWaehlen(quelle);

        if (dat == null)
            return;

        string txt = Path.GetFileName(dat);
        short quellNr;
        short neu;
        // Nicht lesbare Moduldatei: passt nicht zum Versionsstand des Imports.
        try
        {
            // The source module number is taken from the file name. Any exception here or while
            // copying is reported as an import of the wrong version.
            quellNr = ctl.GetModuleNrFromFileName(txt);
            neu = await CopyModuleAsync(factory.ReadModuleName(new ObsaTraModule { FileName = txt }, quelle), txt, quellNr, quelle, ziel, int.MinValue);
        }
        catch (Exception)
        {
            await Dialog.ZeigeAsync(Ausgabetexte.ImportHasWrongVersion,
                "", DialogKnoepfe.Ok);
            return;
        }

        if (neu != short.MinValue)
        {
            PrepareDataLoaderSwap();
            // The loader callback ignores the factory and reloads through the import controller
            // with source and new module numbers.
            await LadenAsync(_ => ctl.FixConfigGlobalAndReload(quelle, ziel, quellNr, neu), Ausgabetexte.Error);
            // The {0} placeholder receives the new module number.
            await Dialog.ZeigeAsync(Ausgabetexte.ImportedModuleLockGroupsReset.Replace("{0}", neu.ToString()),
                "Info", DialogKnoepfe.Ok);
        }
    }

    #endregion

    #region Extras

    [RelayCommand]
    public Task LayoutUndSchrift()
    {
        return FrmFarbschema.ZeigeAsync();
    }

    public List<object> ExtrasMenue { get; private set; } = null!;

    /// <summary>
    /// Base entries are always listed, followed by a separator. Permissions are added only with
    /// loaded data, the system journal only when configured visible, and CAN node objects only at
    /// EXPERT_PLUS login. The Test entry and a trailing separator are always appended.
    /// </summary>
    private List<object> ExtrasMenueBauen()
    {
        List<object> menue =
        [
            new MenueEintrag(Ausgabetexte.MN_mniOptionen, "Options_16px", OptionenCommand),
            new MenueEintrag(Ausgabetexte.MN_mniOptionenKeyLayout, "LayoutAndFont_16px",
                LayoutUndSchriftCommand),
            new MenueEintrag(Ausgabetexte.MN_mniLayoutProdukttasten, "ProductKeyLayout_16px",
                ProdukttastenLayoutCommand),
            new MenueEintrag(Ausgabetexte.MN_mniUploadReport, "SendLogAndData_On_16px", UploadReportCommand),
            new MenueEintrag(Ausgabetexte.MN_mniDalretiaQSupport, "RemoteSupport_16px",
                QSupportCommand),
            new MenueEintrag(Ausgabetexte.MN_mniSelectDeviceApi, Befehl: AnlageAuswaehlenCommand)
        ];

        var istDatenGeladen = DataLoaderFactory.Instance.GetDataLoader() != null;
        var config = ObsaTraConfig.Instance;
        List<object> weitereMenues = [];
        if (istDatenGeladen)
        {
            weitereMenues.Add(new MenueEintrag(Ausgabetexte.MN_mniAdminValidTree, "MenuPermissions_16px",
                BerechtigungMenueCommand));
            if (config.IsVisible(FormConnectorEnum.MNI_SYSTEM_JOURNAL_CUSTOMER))
                weitereMenues.Add(new MenueEintrag(Ausgabetexte.MN_mniSystemJournalCustomer, "SystemJournal_16px",
                    SystemJournalCommand));
            if (config.GetLoginLevel() == TaltanorUserLevel.EXPERT_PLUS)
                weitereMenues.Add(new MenueEintrag(Ausgabetexte.MN_mniCanNodeObjects, "CanNodeObjects_16px",
                    CanNodeObjekteCommand));
        }

        weitereMenues.Add(new MenueEintrag("Test", null, TestVorlagenCommand));
        weitereMenues.Add(new Separator());

        menue.Add(new Separator());
        menue.AddRange(weitereMenues);
        return menue;
    }

    [RelayCommand]
    public async Task QSupport()
    {
        if (File.Exists(QSupportPfad))
        {
            // Opened through the shell; a missing file shows its path in an error dialog instead.
            Process.Start(new ProcessStartInfo(QSupportPfad) { UseShellExecute = true });
        }
        else
            await Dialog.ZeigeAsync(Ausgabetexte.MissingFile.Replace("{0}", QSupportPfad), Ausgabetexte.Error,
                DialogKnoepfe.Ok);
    }

    /// <summary>
    /// One entry per selectable device, with its state icon, the load command and the device as
    /// parameter. Its children become command-less submenu entries, and an empty child list becomes
    /// null so no empty submenu appears.
    /// </summary>
    private List<object> DownloadUntermenue()
    {
        List<object> result = [];
        foreach (var ge in Uebertragung.WaehlbareGeraete())
        {
            var unter = ge.Childs?.Select(s =>
                    (object)new MenueEintrag(s.DisplayMember, Uebertragung.Zustand(s).Item1))
                .ToList();
            result.Add(new MenueEintrag(ge.DisplayMember, Uebertragung.Zustand(ge).Item1, GeraetLadenCommand, ge,
                unter is { Count: > 0 } ? unter : null));
        }

        result.Add(new Separator());
        result.Add(new MenueEintrag(Ausgabetexte.Refresh, "Refresh_16px",
            Netzbetrieb.Freigegeben ? DownloadAktualisierenCommand : null));
        result.Add(new Separator());
        result.Add(new MenueEintrag(Ausgabetexte.MN_mniDownload, "Download_16px", DownloadAuswahlCommand));
        result.Add(new MenueEintrag(Ausgabetexte.Download + " " + Ausgabetexte.IpManual, "Download_16px",
            DownloadIpCommand));
        return result;
    }

    /// <summary>
    /// Lesbare Beschreibung des Datenmenü-Inhalts plus Upload-Zustand, für Tests.
    /// </summary>
    public string TestDatenMenue()
    {
        // Example result: "A | B ; oben: Upload aktiv", where the upload part reflects
        // UploadOnline.
        return string.Join(" | ", DatenMenue.Select(BeschreibeMenueEintrag))
               + " ; oben: Upload " + (UploadOnline ? "aktiv" : "grau");
    }

    /// <summary>
    /// Zeigt die Verwaltung der Systemdateien; nur im Online-Betrieb verfügbar.
    /// </summary>
    [RelayCommand(CanExecute = nameof(UploadOnline))]
    public void SystemDateien()
    {
        // Without a folder dialog delegate the folder request yields null.
        UcTaltanorSystemFiles.Zeige(async ordner =>
            OrdnerWaehlen == null ? null : await OrdnerWaehlen(ordner));
    }

    [RelayCommand]
    public async Task Vnc()
    {
        var factory = DataLoaderFactory.Instance;
        var taltanor = factory.GetActiveModule();
        // Builds a vnc URI from the factory IP and the module's port, then logs the module and
        // target.
        var port = MuxVnc.GetPort(taltanor).ToString();
        var ziel = "vnc://" + factory.IpAddress + ":" + port;
        LogWriter.Instance.Log(MessageType.INFO,
            "VNC: Modul " + factory.GetActiveModuleNr() + " (" + (taltanor == null ? Ausgabetexte.Unknown : taltanor.GetSystemInfo())
            + ") über " + factory.IpAddress + ":" + port);

        // Test runs only print the target and never start an external viewer.
        if (StartArgumente.TestLauf)
        {
            // Testlauf: keinen externen VNC-Viewer starten.
            Console.WriteLine("VNC: im Testlauf nicht gestartet → " + ziel);
            return;
        }

        try
        {
            // The URI is opened through the shell; any failure is logged and shown as a connection
            // warning naming the IP.
            Process.Start(new ProcessStartInfo(ziel) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "VNC-Viewer konnte nicht gestartet werden: " + ex.Message);
            await Dialog.ZeigeAsync(Ausgabetexte.NoConnectionTo.Replace("{0}", factory.IpAddress),
                Ausgabetexte.Warning, DialogKnoepfe.Ok);
        }
    }

    #endregion

    /// <summary>
    /// Evaluated on each read from the current major version.
    /// </summary>
    public bool SoftRestartMoeglich
        => MuxTaltanorModule.IsSoftRestartSupported(DataLoaderFactory.Instance.GetMajorVersion());
}
