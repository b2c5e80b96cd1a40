/*
 * Backs the basic-settings form of the active module. LoadData clones the module, its main lock,
 * the default user, the global cloud setting and the web-app id, and records start values.
 * DisplayData copies them into bound properties while the anzeigen flag stops the change handlers
 * from writing back. Edits then flow into the clones, which are validated, compared for change
 * tracking and written by SaveData through the module controller. After a save, NachSpeichernAsync
 * may offer to copy the settings to other modules. The file also runs the export commands and a
 * device update flow: build UpdateSsaData, pick a file online or from disk, download it with
 * progress, then upload after checks and confirmations.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Export;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model;
using ObsaTra.Model.Client;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Export;
using ObsaTra.Model.Mux;
using ObsaTra.Model.PWA;
using ObsaTra.Model.Validater;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using System.IO;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
  public partial class UcBasicSettingsViewModel : MaskeViewModel
  {
    /// <summary>
    /// Read from the loader's basic settings on every access, so it follows whatever file is
    /// currently loaded.
    /// </summary>
    public int EdtModuleNameMaxLength => DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;

    public string LblLanguage => Ausgabetexte.Language;
    public string LbLModuleName => Ausgabetexte.ModuleName;
    public string LblWorkingMode => Ausgabetexte.WorkingMode;
    public string LblDefaultUser => Ausgabetexte.DefaultUser;
    public string LblCloudSynchronisation => Ausgabetexte.CloudSynchronisation;
    public string LblSsaWebApp => Ausgabetexte.SsaWebApp;
    public string LblPreDraw => Ausgabetexte.PreDrawAllowed;
    public string LblTimeZone => Ausgabetexte.TimeZone;
    public string LblBeepEnabled => Ausgabetexte.BeepEnabled;

    public string BtnSetTime => Ausgabetexte.User + " " + Ausgabetexte.Timelimit;
    public string TextApplyToModuls => Ausgabetexte.ApplyToModuls;
    public string BtnExportSystem => Ausgabetexte.MN_ExportSystemOverview;
    public string BtnExportCanOverview => Ausgabetexte.MN_ExportCanOverview;
    public string BtnExportKeys => Ausgabetexte.MN_ExportKeyOverview;
    public string BtnExportScales => V2Texte.AZ_TestExportWaagen;
    public string BtnExportAnlagenZeichnung => V2Texte.AZ_ExportAnlagenZeichnung;
    public string LblOpenUpdateFile => Ausgabetexte.UpdateObsatraOrDisplay;
    public string BtnFileOpen => Ausgabetexte.OpenFile;
    /// <summary>
    /// The beep checkbox is shown only when the loaded data has major version 63 or higher.
    /// </summary>
    public bool BeepSichtbar => DataLoaderFactory.Instance.GetMajorVersion() >= 63;
    /// <summary>
    /// Without a default-user controller only the dropdown shows. With one, time mode shows just
    /// the manage button, otherwise the dropdown and the set-time button show together.
    /// </summary>
    public bool DrpDefaultUserSichtbar => defaultUserCtl == null || !ZeitModus;
    public bool BtnManageSichtbar => defaultUserCtl != null && ZeitModus;
    public bool BtnSetTimeSichtbar => defaultUserCtl != null && !ZeitModus;

    /// <summary>
    /// These lists are built once, when the view model is constructed. The working modes are
    /// filtered by the major version current at that moment.
    /// </summary>
    public List<SelectorItem> LanguageItems { get; } = new SelectorLanguage().GetSelectors().ToList();
    public List<SelectorItem> WorkingModeItems { get; } = GetSelectorWorkingMode(DataLoaderFactory.Instance.GetMajorVersion()).GetSelectors().ToList();
    public List<SelectorItem> CloudItems { get; } = new Selector(typeof(CloudSynchronisationEnum)).GetSelectors().ToList();

    /// <summary>
    /// Filled by FillDrpUser, with noUser always inserted as the first entry.
    /// </summary>
    public ObservableCollection<User> UserItems { get; } = [];

    /// <summary>
    /// Replaced as a whole in DisplayData, which raises PropertyChanged by hand because this is not
    /// a generated observable property.
    /// </summary>
    public List<string> TimeZoneItems { get; private set; } = [];

    /// <summary>
    /// Holds display names, not ids. The selection is turned back into an id with PwaUtils.GetPwaId
    /// in OnCmbxSsaWebAppChanged and SaveData.
    /// </summary>
    public List<string> WebAppItems { get; } = PwaUtils.GetPwaServerIDs().Select(PwaUtils.GetPwaName).ToList();

    [ObservableProperty]
    private SelectorItem _drpLanguage = null!;

    [ObservableProperty]
    private string _edtModuleName = null!;

    [ObservableProperty]
    private SelectorItem _drpWorkingMode = null!;

    [ObservableProperty]
    private bool _chkPreDraw;

    [ObservableProperty]
    private User _drpDefaultUser = null!;

    [ObservableProperty]
    private string _cmbxTimeZone = null!;

    [ObservableProperty]
    private SelectorItem _drpCloudSynchronisation = null!;

    [ObservableProperty]
    private string _cmbxSsaWebApp = null!;

    [ObservableProperty]
    private string _lblSsaWebAppInfo = "";

    [ObservableProperty]
    private bool _chkBeepEnabled;

    /// <summary>
    /// Set by ZeitModusSetzen from the default-user controller. Its change handler refreshes the
    /// three computed visibility properties.
    /// </summary>
    [ObservableProperty]
    private bool _zeitModus;

    [ObservableProperty]
    private string _btnManageDefaultUserText = null!;

    /// <summary>
    /// Cleared by DataChanged while unsaved edits exist, so copying to other modules is only
    /// possible from a saved state.
    /// </summary>
    [ObservableProperty]
    private bool _btnApplyToModulsEnabled = true;

    [ObservableProperty]
    private bool _btnApplyToModulsSichtbar;

    [ObservableProperty]
    private bool _exportSichtbar;

    [ObservableProperty]
    private bool _updateSichtbar;

    [ObservableProperty]
    private bool _tcUpdateVisible;

    [ObservableProperty]
    private int _tcUpdateIndex;

    [ObservableProperty]
    private bool _tpUpdateDirectVisible;

    [ObservableProperty]
    private bool _progressVisible;

    [ObservableProperty]
    private int _progressValue;

    [ObservableProperty]
    private string _lblUpdateFileName = string.Empty;

    [ObservableProperty]
    private bool _btnFileUploadEnabled = true;

    [ObservableProperty]
    private string _edtUploadDirectIp = string.Empty;

    private readonly LockCtl lockCtl;
    private readonly UserGroupCtl userGroupCtl;
    private readonly ModuleCtl moduleCtl;
    private readonly UserCtl userCtl;
    /// <summary>
    /// Nullable; every use checks for null, and without it the form falls back to the plain
    /// default-user dropdown.
    /// </summary>
    private readonly DefaultUserCtl? defaultUserCtl;
    /// <summary>
    /// Working copy of the module that the change handlers edit. DataChangedIntern compares it with
    /// the stored module, and SaveData writes it.
    /// </summary>
    private Module? cloneModule;
    private Lock? cloneMainLock;
    /// <summary>
    /// Key captured at load and handed to SaveBasicSettings; it is re-cloned from the saved module
    /// after each successful save.
    /// </summary>
    private DBKey? cloneModuleDbKey;
    private User noUser;
    /// <summary>
    /// Default user at load time. When it is null, a changed dropdown selection is not counted as a
    /// change.
    /// </summary>
    private User? cloneDefaultUser;
    /// <summary>
    /// Cloud synchronisation is a global setting, not part of the module, so the edited value is
    /// kept here until SaveData passes it on.
    /// </summary>
    private CloudSynchronisationEnum actCloudSynchronisation;
    private string? actSsaWebAppId;
    /// <summary>
    /// True while the controls are being filled from the data. The partial change handlers check it
    /// so that loading values does not count as user edits.
    /// </summary>
    private bool anzeigen;
    private string? fehlerMeldung;
    private string? fehlerTitel;
    /// <summary>
    /// Set by SaveData and read by NachSpeichernAsync to decide whether to offer copying to other
    /// modules.
    /// </summary>
    private bool fragenUebernehmen;
    /// <summary>
    /// Snapshots taken in LoadData that the FeldVerfolgen predicates compare against. Null names
    /// and time zones are stored as "", so clearing a field that was null at load does not count as
    /// a change.
    /// </summary>
    private string startLanguage;
    private string startName;
    private string startTimezone;
    private string startWebApp;
    private int startWorkingMode;
    private int startCloud;
    private bool startPreDraw;
    private bool startBeep;

    public UcBasicSettingsViewModel()
    {
      defaultUserCtl = GetDataLoader().GetDefaultUserCtl();
      lockCtl = GetDataLoader().GetLockCtl();
      moduleCtl = GetDataLoader().GetModuleCtl();
      userCtl = GetDataLoader().GetUserCtl();
      userGroupCtl = GetDataLoader().GetUserGroupCtl();

      // Each call links a label to its control with a predicate that reports a change. The
      // predicates read cloneModule and the start snapshots, so they are only meaningful after
      // LoadData has run.
      FeldVerfolgen("lblLanguage", "drpLanguage", () => { return cloneModule.Language != startLanguage; });
      FeldVerfolgen("lbLModuleName", "edtModuleName", () => { return (cloneModule.Name ?? "") != startName; });
      FeldVerfolgen("lblWorkingMode", "drpWorkingMode", () => { return (int)cloneModule.WorkingMode != startWorkingMode; });
      FeldVerfolgen("lblDefaultUser", "drpDefaultUser", () => { return cloneDefaultUser != null && !cloneDefaultUser.Equals(DrpDefaultUser); });
      FeldVerfolgen("lblPreDraw", "chkPreDraw", () => { return cloneModule.PreDraw != startPreDraw; });
      FeldVerfolgen("lblTimeZone", "cmbxTimeZone", () => { return (cloneModule.Timezone ?? "") != startTimezone; });
      FeldVerfolgen("lblCloudSynchronisation", "drpCloudSynchronisation", () => { return (int)actCloudSynchronisation != startCloud; });
      FeldVerfolgen("lblSsaWebApp", "cmbxSsaWebApp", () => { return (actSsaWebAppId ?? "") != startWebApp; });
      FeldVerfolgen("lblBeepEnabled", "chkBeepEnabled", () => { return cloneModule.BeepEnabled != startBeep; });
    }

    partial void OnDrpLanguageChanged(SelectorItem value)
    {
      // Writes to the clone only for real user input, not while anzeigen is set, and ignores the
      // null that comes from a failed lookup.
      if (!anzeigen && cloneModule != null && value != null)
      {
        cloneModule.Language = value.IdString;
      }
    }

    partial void OnEdtModuleNameChanged(string value)
    {
      if (!anzeigen && cloneModule != null)
      {
        cloneModule.Name = value;
      }
    }

    partial void OnDrpWorkingModeChanged(SelectorItem value)
    {
      if (!anzeigen && cloneModule != null && value != null)
      {
        cloneModule.WorkingMode = (WorkingModeEnum)value.Id;
        // Revalidates at once so the header info and the highlighted controls reflect the new
        // mode.
        ValidateModule();
      }
    }

    partial void OnChkPreDrawChanged(bool value)
    {
      if (!anzeigen && cloneModule != null)
      {
        cloneModule.PreDraw = value;
        ValidateModule();
      }
    }

    partial void OnCmbxTimeZoneChanged(string value)
    {
      if (!anzeigen && cloneModule != null && value != null)
      {
        // The NoSynchronisation entry maps to a null time zone. DisplayData does the reverse for
        // an empty zone.
        cloneModule.Timezone = value == Ausgabetexte.NoSynchronisation ? null : value;
      }
    }

    partial void OnDrpCloudSynchronisationChanged(SelectorItem value)
    {
      if (!anzeigen && value != null)
      {
        // No cloneModule check is needed because the value lives in a field of this class, not in
        // the module.
        actCloudSynchronisation = (CloudSynchronisationEnum)value.Id;
      }
    }

    partial void OnCmbxSsaWebAppChanged(string value)
    {
      if (!anzeigen)
      {
        // A null selection is stored as "", and any other name is mapped back to its server id.
        actSsaWebAppId = value == null ? "" : PwaUtils.GetPwaId(value);
      }
      // Runs even while anzeigen is set, so the info label always follows the current selection.
      WebAppInfoSetzen();
    }

    partial void OnChkBeepEnabledChanged(bool value)
    {
      if (!anzeigen && cloneModule != null)
      {
        cloneModule.BeepEnabled = value;
        ValidateModule();
      }
    }

    partial void OnZeitModusChanged(bool value)
    {
      OnPropertyChanged(nameof(DrpDefaultUserSichtbar));
      OnPropertyChanged(nameof(BtnManageSichtbar));
      OnPropertyChanged(nameof(BtnSetTimeSichtbar));
    }

    private static Selector GetSelectorWorkingMode(int majorVersion)
    {
      // Starts from a selector holding every enum value and removes each mode that MuxWorkingMode
      // reports as unavailable for the given major version.
      Selector auswahl = new Selector(typeof(WorkingModeEnum));
      foreach (WorkingModeEnum work in Enum.GetValues(typeof(WorkingModeEnum)))
      {
        if (!MuxWorkingMode.IsAvailable(work, majorVersion))
        {
          auswahl.Remove(auswahl.GetSelectorItem((int)work));
        }
      }
      return auswahl;
    }

    protected override SmartProduct LoadData()
    {
      // Clones the stored module for the active module number. When none exists, it returns null
      // and the other clones and snapshots keep their previous values.
      cloneModule = Module.Clone(moduleCtl.GetModule(GetActModuleNr()));
      if (cloneModule == null) { return null; }

      cloneMainLock = Lock.Clone(lockCtl.GetMainLock(GetActModuleNr()));
      cloneModuleDbKey = DBKey.Clone(cloneModule.DBKey);
      actSsaWebAppId = GetDataLoader().GetKeyValueStoreCtl().GetSsaWebApp();
      // The default user is looked up through the cloned main lock, so it matches the lock that
      // the dialogs later edit.
      cloneDefaultUser = User.Clone(lockCtl.GetDefaultUser(cloneMainLock));

      startLanguage = cloneModule.Language;
      startName = cloneModule.Name ?? "";
      startWorkingMode = (int)cloneModule.WorkingMode;
      startPreDraw = cloneModule.PreDraw;
      startTimezone = cloneModule.Timezone ?? "";
      // The cloud start value comes from the global settings, the same source DataChangedIntern
      // compares against.
      startCloud = (int)GetDataLoader().GetGlobalSettingsCtl().GetGetGlobalSettings(true).CloudSynchronisation;
      startWebApp = actSsaWebAppId ?? "";
      startBeep = cloneModule.BeepEnabled;

      return cloneModule;
    }

    protected override void DisplayData()
    {
      if (cloneModule == null) { return; }

      ProgressVisible = false;
      TcUpdateVisible = false;

      // Set inside try/finally so the flag is cleared even if filling a control throws.
      anzeigen = true;
      try
      {
        bool erlaubt = MuxTaltanorUser.MayExportConfiguration(ObsaTraConfig.Instance.GetLoginLevel());

        ExportSichtbar = erlaubt;
        ChkPreDraw = cloneModule.PreDraw;
        ChkBeepEnabled = cloneModule.BeepEnabled;
        // FirstOrDefault yields null when the stored value is not in the list. The change handlers
        // ignore null, so the clone is left untouched.
        DrpLanguage = LanguageItems.FirstOrDefault(x => x.IdString == cloneModule.Language);
        EdtModuleName = cloneModule.Name;
        DrpWorkingMode = WorkingModeItems.FirstOrDefault(x => x.Id == (int)cloneModule.WorkingMode);

        // Must be fetched before FillDrpUser, which puts noUser at the head of UserItems.
        noUser = userCtl.GetNoUserUsed();
        ZeitModusSetzen();
        // ZeitModusSetzen runs first so the visibility of the dropdown and the buttons is settled
        // before the users are filled in.
        FillDrpUser();

        actCloudSynchronisation = GetDataLoader().GetGlobalSettingsCtl().GetGetGlobalSettings(true).CloudSynchronisation;
        DrpCloudSynchronisation = CloudItems.FirstOrDefault(x => x.Id == (int)actCloudSynchronisation);
        CmbxSsaWebApp = WebAppItems.FirstOrDefault(x => x == PwaUtils.GetPwaName(actSsaWebAppId));

        // The list is replaced before the time zone is selected, so the selected value can be
        // matched against the current entries.
        TimeZoneItems = moduleCtl.GetTimeZones();
        OnPropertyChanged(nameof(TimeZoneItems));
        // An empty zone shows the NoSynchronisation entry. A zone missing from the list yields
        // null.
        CmbxTimeZone = string.IsNullOrEmpty(cloneModule.Timezone) ? Ausgabetexte.NoSynchronisation
                                                                      : TimeZoneItems.FirstOrDefault(x => x == cloneModule.Timezone);
      }
      finally { anzeigen = false; }

      // Runs after anzeigen is cleared, so the info text and the validation see the fully
      // displayed state.
      WebAppInfoSetzen();
      ValidateModule();

      BtnApplyToModulsSichtbar = cloneModule.HardwareIsSSA21();
      TaltanorUserLevel rang = ObsaTraConfig.Instance.GetLoginLevel();
      // The update section appears only for the technician, expert-plus and development login
      // levels, and only when the loaded data has major version 49 or higher.
      UpdateSichtbar = (rang == TaltanorUserLevel.TECHNICIAN || rang == TaltanorUserLevel.EXPERT_PLUS || rang == TaltanorUserLevel.DEVELOPMENT) && DataLoaderFactory.Instance.GetMajorVersion() >= 49;
    }

    private void FillDrpUser()
    {
      // Rebuilds the list from scratch so repeated calls, such as after the default-user dialog,
      // leave no duplicates.
      UserItems.Clear();
      UserItems.Add(noUser);
      foreach (User benutzer in userGroupCtl.GetUserAvailableForLock())
      {
        UserItems.Add(benutzer);
      }

      User defaultUser = lockCtl.GetDefaultUser(cloneMainLock);
      // Selects the list entry equal to the lock's default user, or nothing when the lock has none
      // or that user is not available.
      DrpDefaultUser = defaultUser == null ? null : UserItems.FirstOrDefault(x => x.Equals(defaultUser));
    }

    private void ZeitModusSetzen()
    {
      // Produces the count followed by the user text, for example "2 User". The count is 0 when
      // there is no default-user controller.
      BtnManageDefaultUserText = (defaultUserCtl?.CountDefaultUsers(GetActModuleNr(), cloneMainLock) ?? 0)
                                    + " " + Ausgabetexte.User;
      ZeitModus = defaultUserCtl != null && defaultUserCtl.IsTimeControlled(GetActModuleNr(), cloneMainLock);
    }

    private void ValidateModule()
    {
      // Skipped until the form connector is attached and a module is loaded.
      if (FormConnector == null || cloneModule == null) { return; }

      // Pushes the clone into the connector first, because the message container used for the
      // header and the highlighting is read from it.
      FormConnector.Update(cloneModule);
      SetHeaderInfo(FormConnector.GetMessageContainer(), cloneModule);
      HighlightInvalidControls(FormConnector.GetMessageContainer());
    }


    /************* bedingter Text bei SSA-WebApp ****************/
    private void WebAppInfoSetzen()
    {
      // The info text is empty when no app is selected, when there is no id, or when the id equals
      // the one PwaUtils returns for an empty name.
      LblSsaWebAppInfo = CmbxSsaWebApp == null || actSsaWebAppId == null || actSsaWebAppId.Equals(PwaUtils.GetPwaId("")) ? ""
                            : Ausgabetexte.SsaWebAppInfo;
    }

    /// <summary>
    /// Empty because every change handler already writes into the clones as soon as a value
    /// changes.
    /// </summary>
    protected override void UpdateData() { }

    public override bool DataChanged()
    {
      if (cloneModule == null) { return false; }

      bool geaendert = DataChangedIntern();
      // Disables copying to other modules whenever unsaved edits exist.
      BtnApplyToModulsEnabled = !geaendert;
      return geaendert;
    }

    private bool DataChangedIntern()
    {
      // Checks run in order: the module against its stored version, the main lock, the cloud
      // setting, the web-app id and then the default user. The first difference found returns
      // true.
      if (!cloneModule!.Equals(moduleCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true))) { return true; }

      if (cloneMainLock != null && !cloneMainLock.Equals(lockCtl.GetMainLock(GetActModuleNr()))) { return true; }

      if (actCloudSynchronisation != GetDataLoader().GetGlobalSettingsCtl().GetGetGlobalSettings(true).CloudSynchronisation) { return true; }

      if (actSsaWebAppId != GetDataLoader().GetKeyValueStoreCtl().GetSsaWebApp()) { return true; }

      return cloneDefaultUser != null && !cloneDefaultUser.Equals(DrpDefaultUser);
    }

    /// <summary>
    /// Each failure stores a message and a title, which NachSpeichernAsync shows after the save
    /// attempt. A default user not available for the lock is rejected.
    /// </summary>
    protected override bool DataValid()
    {
      if (cloneModule == null)
      {
        fehlerMeldung = Ausgabetexte.Error_Data + " " + Ausgabetexte.NoDataFound;
        fehlerTitel = Ausgabetexte.Modul;
        return false;
      }
      else if (string.IsNullOrEmpty(cloneModule.Name))
      {
        fehlerMeldung = Ausgabetexte.Error_Data + " " + Ausgabetexte.Description;
        fehlerTitel = Ausgabetexte.ModuleName;
        return false;
      }
      else if (!userGroupCtl.IsAvailableForLock(DrpDefaultUser))
      {
        fehlerMeldung = Ausgabetexte.Error_Data + ": " + Ausgabetexte.DefaultUser;
        fehlerTitel = Ausgabetexte.ModuleName;
        return false;
      }
      return true;
    }

    public override void ResetData()
    {
      // Reloads and redisplays, discarding unsaved edits and taking fresh start snapshots.
      SetEditable(LoadData());
      DisplayData();
    }

    public override bool SaveData()
    {
      // Clears results from any earlier save so a stale error or question does not reappear.
      fehlerMeldung = null;
      fragenUebernehmen = false;

      if (!DataValid()) { return false; }
      User defaultUser = DrpDefaultUser;

      // The stored module is read before SaveBasicSettings runs, so the comparison is made against
      // the state before the save.
      Module vorher = moduleCtl.GetReservoir().GetSmartProduct(cloneModule.DBKey, true)!;
      // The copy question is prepared only when basic settings or the default user actually differ
      // from that stored state.
      bool botschaft = vorher != null && (cloneModule.DiffersBasicSettings(vorher!) || (cloneDefaultUser != null && !cloneDefaultUser.Equals(defaultUser)));

      // The web-app id is derived again from the displayed name; no selection is passed as null.
      string? ssaWeb = CmbxSsaWebApp == null ? null : PwaUtils.GetPwaId(CmbxSsaWebApp);

      if (!moduleCtl.SaveBasicSettings(cloneModule, cloneModuleDbKey, defaultUser, actCloudSynchronisation, ssaWeb))
      {
        return false;
      }

      cloneModuleDbKey = DBKey.Clone(cloneModule.DBKey);
      // When the update tab is open, no copy question is asked.
      fragenUebernehmen = !TcUpdateVisible && botschaft;

      FormConnector.Update(cloneModule);
      // Reloading after the save makes the start snapshots match the saved state, so no field
      // stays marked as changed.
      ResetData();
      return true;
    }

    protected override async Task NachSpeichernAsync()
    {
      // An error stored by DataValid is shown once and then cleared, and the copy question is
      // skipped.
      if (fehlerMeldung != null)
      {
        string fehler = fehlerMeldung;
        fehlerMeldung = null;
        await Dialog.ZeigeAsync(fehler, fehlerTitel, DialogKnoepfe.Ok);
        return;
      }

      // Copying is offered only when more than one module is loaded and the user answers yes.
      bool kopieren = fragenUebernehmen && DataLoaderFactory.Instance.GetModuls().Count > 1;

      if (kopieren)
      {
        kopieren = (await Dialog.ZeigeAsync(Ausgabetexte.AskApplyToOtherModuls, Ausgabetexte.Question, DialogKnoepfe.JaNein)) == DialogErgebnis.Ja;
      }

      if (kopieren)
      {
        await BtnApplyToModulsAsync();
      }
      fragenUebernehmen = false;
    }

    public Task BtnApplyToModulsAsync()
    {
      // Opens the duplicate form for this connector's form type. A null connector passes null.
      return FrmDuplicate.ZeigeAsync(FormConnector?.FormConnectorEnum);
    }

    [RelayCommand]
    private async Task StandardbenutzerVerwaltenAsync()
    {
      // Without a main lock there is nothing to manage.
      if (cloneMainLock == null) { return; }

      await Auswahl.FrmDefaultUsers.ZeigeAsync(cloneMainLock);

      // After the dialog, the time mode and the user list are refreshed under anzeigen so the
      // refill does not count as an edit. The change check then runs explicitly.
      anzeigen = true;
      ZeitModusSetzen();
      FillDrpUser();
      anzeigen = false;

      DataChangedPruefen();
    }

    /************** Export ****************/

    private static string Vorschlag(string anhang) => (DataLoaderFactory.Instance.FullPath ?? "").Replace(".taltanor", anhang);

    [RelayCommand]
    private Task ExportCanAsync()
    {
      // The CAN overview uses the multi-format dialog; the system, drawing and key exports offer
      // PDF only.
      return ExportDialoge.ExportMultiFormatAsync(Vorschlag("_CanBelegung.pdf"), datei => new CanNodeCanDomainExportCtl().Export(datei));
    }

    [RelayCommand]
    private Task ExportSystemAsync()
    {
      return ExportDialoge.ExportPdfOnlyAsync(Vorschlag("_System.pdf"), datei => new PrintBeverageLine(datei, ExportDialoge.RessourcePng).Print());
    }

    private static string FormatGross => V2Texte.AZ_FormatGross;
    private static string FormatA4 => V2Texte.AZ_FormatA4;

    [RelayCommand]
    private async Task ExportAnlagenZeichnungAsync()
    {
      // Offers large or A4 format with the first entry preselected. A cancelled choice returns
      // null and aborts the export.
      object auswahl = await Dialog.AuswahlAsync(new List<object> { FormatGross, FormatA4 }, BtnExportAnlagenZeichnung, V2Texte.AZ_Ausgabe, 0);
      if (auswahl == null) { return; }

      bool a4 = (string)auswahl == FormatA4;
      // A4 output gets its own file suffix and sets the A4 flag on the drawing.
      await ExportDialoge.ExportPdfOnlyAsync(Vorschlag(a4 ? "_Anlage_A4.pdf" : "_Anlage.pdf"), datei => new ObsaTra.Desktop.Export.AnlagenZeichnung(datei, ExportDialoge.RessourcePng) { A4 = a4 }.Print());
    }

    [RelayCommand]
    private Task ExportKeysAsync()
    {
      return ExportDialoge.ExportPdfOnlyAsync(Vorschlag("_Tasten.pdf"), datei => new PrintProductKeys(datei, ExportDialoge.RessourcePng).Print());
    }

    [RelayCommand]
    private Task ExportScalesAsync()
    {
      return ExportDialoge.ExportMultiFormatAsync(Vorschlag("_Waagen.pdf"), ExportScalesToFile);
    }

    private bool ExportScalesToFile(string fileName)
    {
      // Builds one export holding the scales of the active module, with alternating row colours
      // turned off.
      ExportCtl exportEx = new ExportCtl();
      exportEx.SetUseSecondRowColor(false);
      exportEx.AddExport(new PrintScales(GetActModuleNr()));

      // The file extension picks the writer. PDF files are opened in the default viewer except in
      // test mode, .xlsx goes to Excel, and any other name is written as CSV.
      if (fileName.EndsWith(".pdf"))
      {
        bool pdfOk = exportEx.SavePdfFile(fileName);
        if (!ExportDialoge.ImTest) { Util.OpenPdfWithDefaultViewer(fileName); }
        return pdfOk;
      }

      if (fileName.EndsWith(".xlsx"))
      {
        return exportEx.SaveXlsxFile(fileName);
      }

      return exportEx.SaveCsVFile(fileName);
    }

    // für die Navigationstests
    public Task TestExport(string welcher) => welcher switch
    {
      "can" => ExportCanAsync(),
      "system" => ExportSystemAsync(),
      "keys" => ExportKeysAsync(),
      "anlage" => ExportAnlagenZeichnungAsync(),
      _ => ExportScalesAsync()
    };

    /****************** Update ***************/

    public string TpUpdateNormal => Ausgabetexte.AutoUpdateNormal;
    public string TpUpdateDirect => Ausgabetexte.AutoUpdateDirect;
    public string LblUploadDirectIp => Ausgabetexte.IpAdresse;
    public string BtnUploadDirect => Ausgabetexte.UploadToIp;
    /// <summary>
    /// The button text contains the loader's IP address. ShowSelectUpdate raises its change by
    /// hand.
    /// </summary>
    public string BtnFileUpload => Ausgabetexte.SendAutoUpdateFile.Replace("{0}", DataLoaderFactory.Instance.IpAddress);

    /// <summary>
    /// Test hook consumed by the next offline selection. An empty string acts like a cancelled
    /// picker, and the value is reset to null after one use.
    /// </summary>
    public static string? FesteUpdateDatei { get; set; }

    [RelayCommand]
    private async Task UpdateDateiAsync()
    {
      // The update tab is shown first; each cancel path later hides it and drops updateSsaData.
      TcUpdateVisible = true;
      updateSsaData = await CrtUpdateDataAsync();

      // The online list is used only with network access enabled and outside a test run.
      if (Netzbetrieb.Freigegeben && !StartArgumente.TestLauf)
      {
        await SelectUpdateOnlineAsync(updateSsaData!);
      }
      else
      {
        await SelectUpdateOfflineAsync(updateSsaData!);
      }
    }

    private async Task<UpdateSsaData> CrtUpdateDataAsync()
    {
      DataLoaderFactory loader = DataLoaderFactory.Instance;
      UpdateSsaData daten = new UpdateSsaData
      {
        TaltanorModule = loader.NetworkSSAs.GetModuleByIp(loader.IpAddress),
        Module = cloneModule,
        IPAddress = loader.IpAddress,
      };

      // In a test run the device is not queried and the Offline text stands in as its version
      // string.
      string version = StartArgumente.TestLauf ? Ausgabetexte.Offline
                                               : await ObsaTraClientProzessor.GetVersion(daten.IPAddress);
      daten.SsaVersion.InitByVersion(version);

      daten.SetUpdateFile(string.Empty);

      // Modules with major version 61 or lower are updated directly. The same bound decides
      // whether an MD5 file is also downloaded.
      daten.AutoUpdateDirect = daten.SsaVersion.Major <= 61;
      return daten;
    }

    private async Task SelectUpdateOnlineAsync(UpdateSsaData daten)
    {
      // The server list is fetched on a worker thread, then a separator and a file-system entry
      // are appended.
      var liste = await Task.Run(() => ObsaTraClientProzessor.GetUpdateList(daten).Select(s => (object)s).ToList());
      liste.Add("-------------------------------");
      liste.Add(Ausgabetexte.FileSystem);

      // Index -1 preselects nothing. Cancelling hides the tab and drops the update data.
      var akt = await Dialog.AuswahlAsync(liste,string.Format(V2Texte.AZ_SsaUpdateVon, daten.SsaVersion), V2Texte.AZ_UpdateWaehlen, -1);
      if (akt == null)
      {
        TcUpdateVisible = false;
        updateSsaData = null;
        return;
      }

      // Only list entries carry the test-version text, so this decides whether to download from
      // the test-version path.
      bool tv = ((string)akt).Contains(Ausgabetexte.Testversion); // nur in Listentexten enthalten
      string datei = UpdateSsaData.DisplayConvertToUpdate((string)akt, daten.SsaVersion.Major);
      // The separator, the file-system entry or a text that cannot be converted all switch to the
      // local file picker.
      if (string.IsNullOrEmpty(datei) || datei.Contains("---") || datei.Contains(Ausgabetexte.FileSystem))
      {
        await SelectUpdateOfflineAsync(daten);
        return;
      }

      daten.SetUpdateFile(datei);

      TaltanorMessageContainer msgcDownload = await DownloadSsaUpdateFileAsync(daten, tv);
      if (msgcDownload.HasError())
      {
        await Dialog.ZeigeAsync(msgcDownload.GetMessageErrorWarning(false, 5), Ausgabetexte.Error, DialogKnoepfe.Ok);
        TcUpdateVisible = false;
        return;
      }

      // The downloaded file is expected in the downloads folder under the converted name.
      ShowSelectUpdate(daten, Path.Combine(FileUtilities.GetDownloadsPath(), datei));
    }

    private async Task<TaltanorMessageContainer> DownloadSsaUpdateFileAsync(UpdateSsaData daten, bool useRcPath)
    {
      // Switches to the first tab and disables the upload button while the download runs.
      TcUpdateIndex = 0;
      BtnFileUploadEnabled = false;
      ProgressValue = 0;
      ProgressVisible = true;

      // Progress reports are raised on the context that created the Progress, so the bar can be
      // updated directly from them.
      var fortschritt = new Progress<int>(v => ProgressValue = v);
      string ziel = FileUtilities.GetDownloadsPath();
      var ergebnis = await ObsaTraClientProzessor.DownloadSsaUpdateFile(daten.UpdateFile, useRcPath, ziel, fortschritt, SetLblUpdateFileName);

      if (!ergebnis.HasError())
      {
        if (daten.SsaVersion.Major <= 61)
        {
          // Older modules also need the MD5 file. Its messages are merged into the main result, so
          // an error there counts as a failed download.
          ergebnis.Add(await ObsaTraClientProzessor.DownloadSsaUpdateFile(daten.UpdateFileMd5, useRcPath, ziel, fortschritt, SetLblUpdateFileName), true);
        }
        // On success UpdateFile becomes the full local path in the download folder.
        daten.SetUpdateFile(Path.Combine(ziel, daten.UpdateFile));
      }

      ProgressVisible = false;
      BtnFileUploadEnabled = true;

        return ergebnis;
    }

    private void SetLblUpdateFileName(string text)
    {
      LblUpdateFileName = text;
    }

    private async Task SelectUpdateOfflineAsync(UpdateSsaData daten)
    {
      string? datei;
      if (FesteUpdateDatei != null)      // für Navigationstests
      {
        datei = FesteUpdateDatei.Length == 0 ? null : FesteUpdateDatei;
        FesteUpdateDatei = null;
      }
      else
      {
        // The filter string has the form "description|pattern;pattern" and is split apart in
        // UpdateDateiWaehlenAsync.
        datei = await UpdateDateiWaehlenAsync(V2Texte.AZ_UpdateDateiTyp + "|" + UpdateValidator.GetDialogFiler(daten));
      }

      if (datei != null)
      {
        daten.SetUpdateFile(datei);
        ShowSelectUpdate(daten, datei);
      }
      else
      {
        TcUpdateVisible = false;
        updateSsaData = null;
      }
    }

    /// <summary>
    /// Returns null when there is no owner window, the picker is cancelled or the file has no local
    /// path. A filter with no patterns falls back to "*.*".
    /// </summary>
    private static async Task<string?> UpdateDateiWaehlenAsync(string filter)
    {
      Window? fenster = DialogBesitzer.Fenster();
      if (fenster == null) { return null; }

      string[] teile = filter.Split('|');

      IStorageProvider h = fenster.StorageProvider;
      IReadOnlyList<IStorageFile> files = await h.OpenFilePickerAsync(new FilePickerOpenOptions
      {
        Title = V2Texte.AZ_UpdateDateiWaehlen,
        FileTypeFilter = new[]
        {
          new FilePickerFileType(teile[0])
          {
            Patterns = teile.Length > 1 ? teile[1].Split(';') : new[] { "*.*" },
          }
        }
      });
      return files.Count == 0 ? null : files[0].TryGetLocalPath();
    }

    /// <summary>
    /// The update session in progress. It is null before a file is chosen and after any cancel,
    /// which the upload commands check first.
    /// </summary>
    private UpdateSsaData? updateSsaData;
    private bool updateHX2;

    private void ShowSelectUpdate(UpdateSsaData daten, string datei)
    {
      // The direct-upload tab is offered only at technician level.
      TpUpdateDirectVisible = ObsaTraConfig.Instance.GetLoginLevel() == TaltanorUserLevel.TECHNICIAN;
      updateHX2 = daten.IsUpdateHX2();

      LblUpdateFileName = Path.GetFileName(datei);

      OnPropertyChanged(nameof(BtnFileUpload));       // nicht automatisch
    }

    [RelayCommand]
    private async Task FileUploadAsync()
    {
      // The upload steps run in order: session check, device block check, validation,
      // confirmation, downgrade warnings and then the please-wait form that runs the transfer.
      if (updateSsaData == null)
      {
        await Dialog.ZeigeAsync("UpdateSsaData is NULL", "", DialogKnoepfe.Ok);
        return;
      }

      if (GeraetGesperrt(updateSsaData.IPAddress)) { return; }

      UpdateValidator updateVal = new UpdateValidator();
      TaltanorMessageContainer msgc = new("Basic Settings");
      await updateVal.ValidateAsync(updateSsaData, msgc);
      if (msgc.HasError())
      {
        await FormUtils.ShowErrorAsync(msgc);
        return;
      }

      DialogErgebnis ja = await Dialog.ZeigeAsync(
                              (updateHX2 ? Ausgabetexte.AskToExecuteUpdateHX2 : Ausgabetexte.AskToExecuteUpdate)
                                  .Replace("{0}", updateSsaData!.IPAddress)
                                  .Replace("{1}", updateSsaData!.UpdateFile),
                              Ausgabetexte.Question, DialogKnoepfe.JaNein);

      bool update = ja == DialogErgebnis.Ja;
      if (updateSsaData.IsDowngrade())
      {
        // Any answer other than 0 counts as declining. A downgrade must pass two warnings, and
        // declining either one cancels the update even after the first yes.
        bool nein = await Dialog.ZeigeAsync(string.Format(V2Texte.AZ_DowngradeFrage, updateSsaData.SsaVersion, updateSsaData.GetZielVersion()).Replace("\n", Environment.NewLine), Ausgabetexte.Warning, DialogKnoepfe.JaNein) != 0;
        if (!nein)
        {
          nein = await Dialog.ZeigeAsync(V2Texte.AZ_DowngradeDatenVerloren.Replace("\n", Environment.NewLine), Ausgabetexte.Warning, DialogKnoepfe.JaNein) != 0;
        }
        if (nein)
        {
          update = false;
        }
      }
      if (update)
      {
        // The job type depends on the version the device reports at this moment.
        var pleaseWaitForm = new Auswahl.PleaseWaitForm(await GetPleaseWaitJobAsync(updateSsaData.IPAddress));
        pleaseWaitForm.SetAutoUpdateParm(updateHX2, updateSsaData.UpdateFile, updateSsaData.UpdateFileMd5, updateSsaData.IPAddress, DataLoaderFactory.Instance.GetActiveModule().ModuleId, updateSsaData.AutoUpdateDirect);
        await pleaseWaitForm.ZeigeAsync();
      }
    }

    [RelayCommand]
    private async Task UploadDirectAsync()
    {
      if (updateSsaData == null)
      {
        await Dialog.ZeigeAsync("UpdateSsaData is NULL", "", DialogKnoepfe.Ok);
        return;
      }

      // The IP is trimmed before validation, and an invalid one stops with a message.
      string ip = EdtUploadDirectIp?.Trim() ?? "";
      if (!Util.IsValidIp(ip))
      {
        await Dialog.ZeigeAsync(Ausgabetexte.InvalidThing.Replace("{0}", "IP " + ip), Ausgabetexte.FalscheEingabe, DialogKnoepfe.Ok);
        return;
      }

      if (await Dialog.ZeigeAsync(Ausgabetexte.AskToExecuteDirectUpdate.Replace("{0}", ip).Replace("{1}", updateSsaData.UpdateFile), Ausgabetexte.Warning, DialogKnoepfe.JaNein) != 0) { return; }

      // GeraetGesperrt still requires this IP to equal the loader's current IP, so a direct upload
      // only reaches the connected module.
      if (GeraetGesperrt(ip)) { return; }

      var pleaseWaitForm = new Auswahl.PleaseWaitForm(await GetPleaseWaitJobAsync(ip));
      // Direct uploads always set the direct flag, whatever the module's version.
      pleaseWaitForm.SetAutoUpdateParm(updateSsaData.IsUpdateHX2(), updateSsaData.UpdateFile, updateSsaData.UpdateFileMd5, ip, GetActModuleNr(), true);
      await pleaseWaitForm.ZeigeAsync();
      // Reloads afterwards so the form shows the module state after the upload.
      ResetData();
    }

    private bool GeraetGesperrt(string ip)
    {
      // In a test run nothing is sent; the planned upload is only written to the console.
      if (StartArgumente.TestLauf)
      {
        Console.WriteLine($"Geräte-Update: im Testlauf nicht gesendet → {ip} Datei '{updateSsaData?.UpdateFile}' HX2={updateHX2} direkt={updateSsaData?.AutoUpdateDirect}");
        return true;
      }
      if (!Netzbetrieb.Freigegeben)
      {
        // The warning is not awaited, so the method returns at once and the caller stops.
        _ = Dialog.ZeigeAsync(Ausgabetexte.NoConnectionTo.Replace("{0}", ip), Ausgabetexte.Warning, DialogKnoepfe.Ok);
        return true;
      }

      string iMK = DataLoaderFactory.Instance.IpAddress;
      // The target must be non-blank and equal to a valid loader IP after trimming; otherwise the
      // upload is refused with both addresses shown.
      if (string.IsNullOrWhiteSpace(ip) || !Util.IsValidIp(iMK ?? "") || !string.Equals(ip.Trim(), iMK.Trim()))
      {
        _ = Dialog.ZeigeAsync(string.Format(V2Texte.MK_UploadFremdeIp, ip, string.IsNullOrWhiteSpace(iMK) ? Ausgabetexte.Offline : iMK), Ausgabetexte.Warning, DialogKnoepfe.Ok);
        return true;
      }
      return false;
    }

    private static async Task<PleaseWaitJob> GetPleaseWaitJobAsync(string ip)
    {
      TaltanorDeviceVersion version = await ObsaTraClientProzessor.GetMainVersion(ip);
      // An unreachable device is logged and falls back to the plain update job.
      if (!version.IsReachable)
      {
        LogWriter.Instance.Log(MessageType.ERROR, "Invalid Version " + version.Reachability);
        return PleaseWaitJob.UPLOAD_OBSATRA_UPDATE;
      }

      // Devices reporting major version 62 or higher get the firmware update job.
      if (version.MajorVersion >= 62)
      {
        return PleaseWaitJob.UPLOAD_OBSATRA_FIRMWARE_UPDATE;
      }

      return PleaseWaitJob.UPLOAD_OBSATRA_UPDATE;
    }

    // für die Navigationstests
    public Task TestUpdateDatei() => UpdateDateiAsync();
    /// <summary>
    /// Runs the direct or the normal upload path for navigation tests.
    /// </summary>
    public Task TestHochladen(bool direkt) { return direkt ? UploadDirectAsync() : FileUploadAsync(); }
    public string TestUpdate()
    {
      // Summarises the update tab state in one line for navigation tests.
      return $"Reiter {TcUpdateVisible} (Index {TcUpdateIndex}, direkt {TpUpdateDirectVisible}), Datei '{LblUpdateFileName}', " +
             $"HX2 {updateHX2}, Version '{updateSsaData?.SsaVersion}', Knopf '{BtnFileUpload}' {(BtnFileUploadEnabled ? "aktiv" : "grau")}";
    }

    /// <summary>
    /// Runs the default-user management flow for navigation tests.
    /// </summary>
    public Task TestZeitbegrenzung() => StandardbenutzerVerwaltenAsync();

    public string TestZustand()
    {
      // Summarises every displayed setting, with list sizes in brackets, in one line for
      // navigation tests.
      return $"Sprache '{DrpLanguage?.Text}', Name '{EdtModuleName}', Modus '{DrpWorkingMode?.Text}' ({WorkingModeItems.Count}), Vorzapfen {ChkPreDraw}," +
             $" Benutzer '{DrpDefaultUser?.DisplayMember}' ({UserItems.Count}), Zeitmodus {ZeitModus} '{BtnManageDefaultUserText}', Zeitzone '{CmbxTimeZone}' ({TimeZoneItems.Count})," +
             $" Cloud '{DrpCloudSynchronisation?.Text}', Server '{CmbxSsaWebApp}' ({WebAppItems.Count}) Info '{LblSsaWebAppInfo}', Signal {ChkBeepEnabled}," +
             $" Export {ExportSichtbar}, Update {UpdateSichtbar}, Kopieren {BtnApplyToModulsSichtbar}";
    }
  }
}
