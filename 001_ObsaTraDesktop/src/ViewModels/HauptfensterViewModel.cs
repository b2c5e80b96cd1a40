/*
 * Main window view model: holds the observable state for the menu tree, ribbon, status bar,
 * welcome screen and login-dependent menus, and carries out the file commands behind them. The
 * constructor wires the welcome screen's callbacks to this class's open, new-configuration, device
 * and convert handlers, then builds the menus. Opening routes `.bz2` paths to the backup loader
 * and everything else to the normal loader, and records the path in the recent-files list
 * afterwards. Login changes rebuild the menu tree and every user-dependent menu. Saving a backup
 * closes the configuration connections, packs the temporary database, writes the archive, reloads
 * the active module and checks that the file was written.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Menue;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Mux;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;

namespace ObsaTra.Desktop.ViewModels;

public partial class HauptfensterViewModel : ViewModelBase
{
  private MenueBaum? _menueBaum;

  [ObservableProperty] private bool _datenGeladen;
  [ObservableProperty] private bool _laedt;
  [ObservableProperty] private string? _meldung;
  [ObservableProperty] private MenueKnoten? _ausgewaehlterKnoten;
  [ObservableProperty] private string? _kopfBild;
  [ObservableProperty] private string? _kopfTooltip;
  private ShowTreeNodeState _showTreeNodeState;
  /// <summary>
  /// Appended to the path picked in ZwischensicherungLaden before that file is opened.
  /// </summary>
  private const string ZwischenstandEndung = ".xyz";
  [ObservableProperty] private bool _entwicklerSichtbar;
  [ObservableProperty] private string? _entwicklerText;
  [ObservableProperty] private ButtonMenue? _buttonMenue;

  /// <summary>Die gerade eingefuegte Maske; null, wenn keine geladen ist.</summary>
  [ObservableProperty] private ObsaTra.Desktop.Masken.MaskeViewModel? _maske;

  private bool _auswahlZuruecksetzen;
  private bool _neustart;

  /// <summary>
  /// Each change of UploadOnline makes SystemDateienCommand re-query whether it can run.
  /// </summary>
  [ObservableProperty]
  [NotifyCanExecuteChangedFor("SystemDateienCommand")]
  private bool _uploadOnline;

  [ObservableProperty] private bool _onlineBildSichtbar;
  private bool _meldungGeraetGeaendert;
  private DateTime _lastUpdateSSAs;
  private bool _pruefungLaeuft;
  [ObservableProperty] private bool _synchronisierenAktiv;
  [ObservableProperty] private bool _hinweisSichtbar;
  [ObservableProperty] private bool _pwaLeisteSichtbar;

  public string ModulNummerTooltip => Ausgabetexte.Modul + " #" + ModulNummerText;
  /// <summary>
  /// True only when Meldung is neither null nor empty.
  /// </summary>
  public bool HatMeldung => !string.IsNullOrEmpty(Meldung);

  public RibbonViewModel Ribbon { get; }

  [ObservableProperty] private string _titel = Ausgabetexte.ProgramName;
  [ObservableProperty] private string _fussText = string.Empty;

  /// <summary>"Offline", solange keine Verbindung besteht.</summary>
  [ObservableProperty] private string _verbindungText = "Offline";

  /// <summary>
  /// NotifyPropertyChangedFor makes every change here also raise a change for ModulNummerTooltip,
  /// which is computed from this value.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor("ModulNummerTooltip")]
  private string _modulNummerText = "--";

  [ObservableProperty] private string _ladeText = string.Empty;
  [ObservableProperty] private string _ladeInfo = string.Empty;
  [ObservableProperty] private string _kopfText = string.Empty;
  [ObservableProperty] private string _maskenInfo = string.Empty;

  public ObservableCollection<MenueKnoten> Baum { get; } = new();

  public ObservableCollection<QualitaetsEintrag> QualitaetsEintraege { get; } = new();

  /// <summary>Der Text der zweiten Knopfhaelfte der Qualitaets-Klappliste.</summary>
  [ObservableProperty] private string _qualitaetsText = Ausgabetexte.MN_mniQualityTools;

  /// <summary>Das Bild der zweiten Knopfhaelfte der Qualitaets-Klappliste.</summary>
  [ObservableProperty] private string _qualitaetsBild = "All_On_16px";

  public ObservableCollection<ModulEintrag> Module { get; } = new();

  public BegruessungViewModel Begruessung { get; } = new();

  [ObservableProperty] private string _loginText = Ausgabetexte.MN_mniLogin;

  [ObservableProperty] private string _loginBild = "UserLevelCustomer";

  public List<object> KonvertierenMenue { get; private set; } = new();
  private bool _ersterStart = true;

  public ObservableCollection<object> ModulMenue { get; } = new();

  [ObservableProperty] private bool _offlineBildSichtbar = true;
  [ObservableProperty] private string _pwaLeisteText = Ausgabetexte.NoConnectionTo;
  [ObservableProperty] private IBrush _pwaLeisteFarbe = PwaOnline;

  /// <summary>
  /// Order matters: the welcome screen's delegates are set before its first Aktualisieren, and
  /// SetUserMenue reads the login level before the data menu and the status bar are set up.
  /// </summary>
  public HauptfensterViewModel()
  {
    Ribbon = new RibbonViewModel(RibbonKachelAktiviert);
    Ribbon.Laden();
    Begruessung.DateiOeffnen = DateiOeffnenUndMerkenAsync;
    Begruessung.NeueKonfiguration = NeueKonfigurationAsync;
    Begruessung.GeraetGewaehlt = GeraetLaden;
    Begruessung.Konvertieren = KonvertierenAuf;
    Begruessung.Aktualisieren(null, null);
    SetUserMenue();
    DatenMenue = DatenMenueBauen();
    PwaLeisteVerbinden();
  }

  /// <summary>
  /// The welcome screen shows only while nothing is loaded and no load is in progress.
  /// </summary>
  public bool BegruessungSichtbar => !DatenGeladen && !Laedt;

  public List<string> LetzteDateienMenue => LetzteDateien.Liste;

  /// <summary>
  /// The ".bz2" check is case-sensitive, so "X.BZ2" goes to OeffneAsync. The path is remembered
  /// only when the open call returns without throwing.
  /// </summary>
  public async Task DateiOeffnenUndMerkenAsync(string pfad)
  {
    if (pfad.EndsWith(".bz2"))
    {
      await BackupOeffnenAsync(pfad);
    }
    else
    {
      await OeffneAsync(pfad, short.MinValue, true, null, false);
    }
    LetzteDateien.Merken(pfad);
    LetzteDateienGeaendert();
  }

  /// <summary>
  /// LetzteDateienMenue is computed from LetzteDateien.Liste, so its change must be raised by hand.
  /// The welcome screen is refreshed only while no data is loaded.
  /// </summary>
  private void LetzteDateienGeaendert()
  {
    OnPropertyChanged(nameof(LetzteDateienMenue));
    if (!DatenGeladen)
    {
      Begruessung.Aktualisieren(null, null);
    }
  }

  /// <summary>
  /// An empty path is ignored, and so is the open request when the current data cannot be closed,
  /// because AktuelleDatenSchliessenAsync returned false.
  /// </summary>
  [RelayCommand]
  public async Task LetzteDateiOeffnen(string pfad)
  {
    if (string.IsNullOrEmpty(pfad) || !await AktuelleDatenSchliessenAsync())
    {
      return;
    }
    await DateiOeffnenUndMerkenAsync(pfad);
  }

  [RelayCommand]
  public async Task ZwischensicherungLaden()
  {
    (string pfad, string zeit)? auswahl = await RestartForm.ZeigeAsync();
    // A null result means the restart dialog was cancelled.
    if (auswahl is null)
    {
      return;
    }
    (string pfad, string zeit) = auswahl.Value;
    await Dialog.ZeigeAsync(pfad ?? "", "", DialogKnoepfe.Ok);
    if (!await AktuelleDatenSchliessenAsync())
    {
      return;
    }
    // Unlike DateiOeffnenUndMerkenAsync, this passes the chosen time stamp and is not added to the
    // recent-files list.
    await OeffneAsync(pfad + ZwischenstandEndung, short.MinValue, false, zeit, true);
  }

  /// <summary>
  /// Reads the login level and the foreign-login flag, then rebuilds the about, extras, developer
  /// and convert menus. Each menu is announced with an explicit OnPropertyChanged after it is
  /// rebuilt.
  /// </summary>
  public void SetUserMenue()
  {
    ObsaTraConfig config = ObsaTraConfig.Instance;
    TaltanorUserLevel stufe = config.GetLoginLevel();
    bool fremdLogin = config.ForeignLogin();
    EntwicklerSichtbar = MuxTaltanorUser.HasTechnicianMenue(stufe);
    EntwicklerText = MuxTaltanorUser.GetTechnicianMenueText(stufe);
    LoginText = MuxTaltanorUser.GetLoginText(fremdLogin);
    LoginBild = MuxTaltanorUser.GetLoginImageName(stufe, fremdLogin);
    UeberMenue = UeberMenueBauen();
    OnPropertyChanged(nameof(UeberMenue));
    ExtrasMenue = ExtrasMenueBauen();
    OnPropertyChanged(nameof(ExtrasMenue));
    EntwicklerMenue = EntwicklerMenueBauen();
    OnPropertyChanged(nameof(EntwicklerMenue));
    KonvertierenMenue = KonvertierenMenueBauen();
    OnPropertyChanged(nameof(KonvertierenMenue));
  }

  /// <summary>
  /// With a foreign login, the level is reset to the program's user level without a dialog. When a
  /// menu tree already exists, it is rebuilt for the new level after PrepareDataLoaderSwap, and the
  /// tree nodes are refilled before the menus.
  /// </summary>
  [RelayCommand]
  public async Task Login()
  {
    ObsaTraConfig config = ObsaTraConfig.Instance;
    if (config.ForeignLogin())
    {
      config.SetLoginLevel(config.GetTaltanorUserLevel());
    }
    else
    {
      await FrmChangeTaltanorUser.ZeigeAsync();
    }
    if (_menueBaum != null)
    {
      PrepareDataLoaderSwap();
      _menueBaum.CrtFormConnectorTree(config.GetLoginLevel());
      FillTreeNode();
    }
    SetUserMenue();
  }

  /// <summary>
  /// Returns a one-line summary of the login state and the tree size, for checking after a login
  /// change.
  /// </summary>
  public string TestLogin()
  {
    return $"Stufe {ObsaTraConfig.Instance.GetLoginLevel()} (Programm {ObsaTraConfig.Instance.GetTaltanorUserLevel()}) " +
      $"Login '{LoginText}' Bild {LoginBild} Menü '{EntwicklerText}' sichtbar {EntwicklerSichtbar} " +
      $"Baum {Baum.Count}/{_menueBaum?.AlleKnoten(true).Count()}";
  }

  /// <summary>
  /// Gets the proposed folder and returns the chosen folder, or null on cancel.
  /// </summary>
  public Func<string?, Task<string?>>? OrdnerWaehlen { get; set; }

  /// <summary>
  /// One-shot override for the folder choice: a non-null value is used once and then cleared, and
  /// an empty string counts as a cancel.
  /// </summary>
  public static string? FesterOrdner { get; set; }

  [RelayCommand]
  public async Task BackupSpeichern()
  {
    DataLoaderFactory factory = DataLoaderFactory.Instance;
    if (factory.GetDataLoader() is null || factory.GetActiveModule() is null)
    {
      return;
    }

    (string name, List<string> einstellungen)? wahl = await FrmSaveFile.ZeigeAsync(
      factory.GetProfileName() ?? factory.GetActiveModule()!.ModuleName,
      factory.GetTempFolder());
    if (wahl is null)
    {
      return;
    }

    if (!FileUtilities.IsValidFileName(wahl.Value.name))
    {
      await Dialog.ZeigeAsync(Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.FileName),
        Ausgabetexte.ErrorInput, DialogKnoepfe.Ok);
      return;
    }

    string? vorschlag = ObsaTraConfig.Instance.
      GetConfigValueStr(ObsaTraConfigEnum.DEFAULT_DATABASE_DIRECTORY, null, true);
    string? ordner;
    if (FesterOrdner is not null)
    {
      ordner = FesterOrdner.Length == 0 ? null : FesterOrdner;
      FesterOrdner = null;
    }
    else
    {
      ordner = OrdnerWaehlen is null ? null : await OrdnerWaehlen(vorschlag);
    }
    if (ordner is null)
    {
      return;
    }
    // The archive name is built from the entered name with German accents replaced, the store
    // version and the TarIndex setting, followed by ".tar.bz2".
    string exportFile = Path.Combine(ordner,
      FileUtilities.GetBackupFilename(Util.ReplaceGermanAccents(wahl.Value.name),
        factory.GetDataLoader()!.GetKeyValueStoreCtl().GetVersion(),
        ObsaTraConfig.Instance.GetConfigValueInt(ObsaTraConfigEnum.TarIndex)) +
      ".tar.bz2");

    // Captured before the connections are closed, because the reload in finally and the later
    // check need them.
    short actModuleNr = factory.GetActiveModuleNr();
    string? taltanorDatei = factory.FullPath;
    // The open file is checked afterwards only when it was not downloaded and its path is known.
    bool taltanorGepackt = !factory.ActTarFileIsDownload && !string.IsNullOrEmpty(taltanorDatei);
    // Reference time for checking whether the files were actually rewritten.
    DateTime vorher = DateTime.UtcNow;

    // Connections are closed and the temporary database packed before the archive is written from
    // the temp folder.
    factory.CloseKonfigConnections();
    factory.PackActTempDataBase();

    string? packFehler = null;
    try
    {
      BackupDatei.Erzeugen(factory.GetTempFolder(), exportFile, wahl.Value.einstellungen);
    }
    catch (Exception e)
    {
      // The message is kept so it can be shown to the user, and the full exception goes to the
      // log.
      packFehler = e.Message;
      LogWriter.Instance.Log(MessageType.ERROR, "Backup " + exportFile +
        " konnte nicht erzeugt werden: " + e);
    }
    finally
    {
      // The active module is reloaded whether or not the archive was created, so the program keeps
      // working with its data.
      await LadenAsync(factory => factory.LoadModule(actModuleNr, null),
        Ausgabetexte.Error);
    }
    if (taltanorGepackt)
    {
      await SpeichernPruefenAsync(taltanorDatei!, vorher);
    }
    // Success needs both no packing exception and a confirmed file on disk.
    bool geschrieben = packFehler is null && DateiGeschrieben(exportFile, vorher);
    await Dialog.ZeigeAsync(geschrieben
        ? Ausgabetexte.FileSavedAs.Replace("{0}", exportFile)
        : Ausgabetexte.ExportFailed.Replace("{0}", exportFile) +
          (packFehler is null ? "" : Environment.NewLine + packFehler),
      geschrieben ? Ausgabetexte.Information : Ausgabetexte.Error,
      DialogKnoepfe.Ok);
  }

  /// <summary>
  /// True when the file exists, is non-empty and was written no more than 2 s before the start. For
  /// a start at t=100 s, a stamp of 98.5 s passes and 97 s fails. Any exception is logged and
  /// counts as not written.
  /// </summary>
  private static bool DateiGeschrieben(string datei, DateTime vorher)
  {
    try
    {
      FileInfo fi = new FileInfo(datei);
      return fi.Exists && fi.Length > 0 && fi.LastWriteTimeUtc >= vorher.AddSeconds(-2);
    }
    catch (Exception e)
    {
      LogWriter.Instance.Log(MessageType.ERROR,
        "Prüfung der gespeicherten Datei " + datei + ": " + e.Message);
      return false;
    }
  }

}
