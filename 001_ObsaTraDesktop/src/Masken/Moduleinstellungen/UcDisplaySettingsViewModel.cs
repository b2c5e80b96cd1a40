/*
 * Edits the display and timeout settings of one stored module in a working copy. LoadData clones
 * the stored module and moves its values into range-checked holders, DisplayData turns them into
 * the digit-only text fields the view binds to, and UpdateData parses those fields back into the
 * clone. DataChanged compares the clone with a fresh read of the stored module, and SaveData
 * validates the clone and writes it through the module controller. After a successful save with
 * more than one module present, NachSpeichernAsync offers to copy the settings to the other
 * modules.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.DataCtl;
using System;
using System.Linq;
using System.Threading.Tasks;
using Module = ObsaTra.Model.Data.Module;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen;

public partial class UcDisplaySettingsViewModel : MaskeViewModel
{
    public string LblConfirmationWindowTimeoutSeconds => Ausgabetexte.ConfirmationWindowTimeoutSeconds;
    public string LblPostingExternalKeysDisabled => Ausgabetexte.PostingExternalKeysDisabled;
    public string LblScreenSaverTimeoutMinutes => Ausgabetexte.ScreenSaverTimeoutMinutes;
    /// <summary>
    /// Unlike the other unit labels, this one passes the RangeValue holder rather than a range
    /// name.
    /// </summary>
    public string LblScreenSaverTimeoutMinutesMe => FormUtils.GetNumericRangeText(ScreenSaverTimeoutMinutes, Ausgabetexte.Minutes);
    public string LblScreenOffTimeoutMinutes => Ausgabetexte.ScreenOffTimeoutMinutes;
    public string LblSelfServiceTimeoutSeconds => Ausgabetexte.SelfServiceTimeoutSeconds;
    public string LblSelfServiceTimeoutSecondsMe => FormUtils.GetNumericRangeText("SelfServiceTimeoutSeconds", Ausgabetexte.Seconds);
    public string LblDrinkEmptyMessage => Ausgabetexte.DrinkEmptyMessage;
    public string LblDrinkRepeatMessage => Ausgabetexte.DrinkRepeatMessage;
    public string LblEmptyMessageTimeoutSeconds => Ausgabetexte.EmptyMessageTimeoutSeconds;
    public string LblEmptyMessageRepeatIntervalSeconds => Ausgabetexte.Repeat;
    public string LblEmptyMessageRepeatIntervalSecondsMe => FormUtils.GetNumericRangeText("EmptyMessageRepeatIntervalSeconds", Ausgabetexte.Minutes);
    public string LblSelfServiceConfirmationTimeoutSeconds => Ausgabetexte.SelfServiceConfirmationTimeoutSeconds;
    public string LblSelfServiceConfirmationTimeoutSecondsMe => FormUtils.GetNumericRangeText("SelfServiceConfirmationTimeoutSeconds", Ausgabetexte.Seconds);
    public string LblSelfServiceLoginTimeoutSeconds => Ausgabetexte.SelfServiceLoginTimeoutSeconds;
    public string LblSelfServiceLoginTimeoutSecondsMe => FormUtils.GetNumericRangeText("SelfServiceLoginTimeoutSeconds", Ausgabetexte.Seconds);
    public string LblSelfServiceLogoutTimeoutSeconds => Ausgabetexte.SelfServiceLogoutTimeoutSeconds;
    public string LblSelfServiceLogoutTimeoutSecondsMe => FormUtils.GetNumericRangeText("SelfServiceLogoutTimeoutSeconds", Ausgabetexte.Seconds);
    public string LblSelfService => Ausgabetexte.SelfService; 

    public string TextApplyToModuls => Ausgabetexte.ApplyToModuls;

    /// <summary>
    /// For any major version exactly one of the self-service and screen-off groups is visible, so
    /// the two flags never agree.
    /// </summary>
    public bool SelbstbedienungSichtbar => GetDataLoader().GetMajorVersion() < 65;
    public bool ScreenOffSichtbar => GetDataLoader().GetMajorVersion() >= 65;

    /// <summary>
    /// Supplies both the stored module, through its reservoir, and the Update call that persists
    /// the clone.
    /// </summary>
    private readonly ModuleCtl moduleCtl;
    /// <summary>
    /// Working copy that all edits go to; it stays null until LoadData runs, and UpdateData and
    /// DataChanged return early in that case.
    /// </summary>
    private Module cloneModule;

    // Field initializers run in declaration order, so this one prepares the ranges before the
    // RangeValue fields below read them.
    private readonly bool rangesInitialisiert = RangesInitialisieren();

    /// <summary>
    /// It is static so an instance field initializer may call it, and it returns true only so the
    /// call has a field to initialise; it runs again for every new instance.
    /// </summary>
    private static bool RangesInitialisieren()
    {
        SysParams.InitializeRanges();
        return true;
    }

    /// <summary>
    /// Each holder is built from the SysParams range whose name matches the field name, and keeps
    /// the edited value that Validate later checks against that range.
    /// </summary>
    private readonly RangeValue ConfirmationWindowTimeoutSeconds = new RangeValue(SysParams.GetRange
        <ObsaTra.Model.Range>("ConfirmationWindowTimeoutSeconds"));
    private readonly RangeValue ScreenSaverTimeoutMinutes = new RangeValue(SysParams.GetRange
        <ObsaTra.Model.Range>("ScreenSaverTimeoutMinutes"));
    private readonly RangeValue ScreenOffTimeoutMinutes = new RangeValue(SysParams.GetRange
        <ObsaTra.Model.Range>("ScreenOffTimeoutMinutes"));
    private readonly RangeValue SelfServiceTimeoutSeconds = new RangeValue(SysParams.GetRange
        <ObsaTra.Model.Range>("SelfServiceTimeoutSeconds"));
    private readonly RangeValue EmptyMessageTimeoutSeconds = new RangeValue(SysParams.GetRange
        <ObsaTra.Model.Range>("EmptyMessageTimeoutSeconds"));
    /// <summary>
    /// Despite its name, this holder carries minutes: LoadData divides the stored seconds by 60 and
    /// UpdateData multiplies back.
    /// </summary>
    private readonly RangeValue EmptyMessageRepeatIntervalSeconds = new RangeValue(SysParams.GetRange
        <ObsaTra.Model.Range>("EmptyMessageRepeatIntervalSeconds"));
    private readonly RangeValue SelfServiceConfirmationTimeoutSeconds = new RangeValue(SysParams.GetRange
        <ObsaTra.Model.Range>("SelfServiceConfirmationTimeoutSeconds"));
    private readonly RangeValue SelfServiceLoginTimeoutSeconds = new RangeValue(SysParams.GetRange
        <ObsaTra.Model.Range>("SelfServiceLoginTimeoutSeconds"));
    private readonly RangeValue SelfServiceLogoutTimeoutSeconds = new RangeValue(SysParams.GetRange
        <ObsaTra.Model.Range>("SelfServiceLogoutTimeoutSeconds"));

    [ObservableProperty] private string _nmConfirmationWindowTimeoutSeconds;
    /// <summary>
    /// Strips every non-digit from the typed text, for example "1a2" becomes "12" and "-5" becomes
    /// "5". Assigning the stripped text runs this handler once more, and it stops there because the
    /// text is then unchanged; null is passed through as null.
    /// </summary>
    partial void OnNmConfirmationWindowTimeoutSecondsChanged(string value)
    {
        string validd = NurZiffern(value);
        if (validd != value)
        {
            NmConfirmationWindowTimeoutSeconds = validd;
        }
    }
    /// <summary>
    /// Bound inversely: DisplayData checks it when PostingExternalKeysDisabled is false, and
    /// UpdateData writes the negation back.
    /// </summary>
    [ObservableProperty] private bool _chkPostingExternalKeysDisabled;
    [ObservableProperty] private string _nmScreenSaverTimeoutMinutes;
    partial void OnNmScreenSaverTimeoutMinutesChanged(string value)
    {
        string validd = NurZiffern(value);
        if (validd != value)
        {
            NmScreenSaverTimeoutMinutes = validd;
        }
    }
    [ObservableProperty] private string _nmScreenOffTimeoutMinutes;
    partial void OnNmScreenOffTimeoutMinutesChanged(string value)
    {
        string validd = NurZiffern(value);
        if (validd != value)
        {
            NmScreenOffTimeoutMinutes = validd;
        }
    }

    [ObservableProperty] private string _nmEmptyMessageTimeoutSeconds;
    partial void OnNmEmptyMessageTimeoutSecondsChanged(string value)
    {
        string validd = NurZiffern(value);
        if (validd != value)
        {
            NmEmptyMessageTimeoutSeconds = validd;
        }
    }
    [ObservableProperty] private string _nmEmptyMessageRepeatIntervalSeconds;
    partial void OnNmEmptyMessageRepeatIntervalSecondsChanged(string value)
    {
        string validd = NurZiffern(value);
        if (validd != value)
        {
            NmEmptyMessageRepeatIntervalSeconds = validd;
        }
    }
    [ObservableProperty] private string _nmSelfServiceTimeoutSeconds;
    partial void OnNmSelfServiceTimeoutSecondsChanged(string value)
    {
        string validd = NurZiffern(value);
        if (validd != value)
        {
            NmSelfServiceTimeoutSeconds = validd;
        }
    }
    [ObservableProperty] private string _nmSelfServiceConfirmationTimeoutSeconds;
    partial void OnNmSelfServiceConfirmationTimeoutSecondsChanged(string value)
    {
        string validd = NurZiffern(value);
        if (validd != value)
        {
            NmSelfServiceConfirmationTimeoutSeconds = validd;
        }
    }
    [ObservableProperty] private string _nmSelfServiceLoginTimeoutSeconds;
    partial void OnNmSelfServiceLoginTimeoutSecondsChanged(string value)
    {
        string validd = NurZiffern(value);
        if (validd != value)
        {
            NmSelfServiceLoginTimeoutSeconds = validd;
        }
    }
    [ObservableProperty] private string _nmSelfServiceLogoutTimeoutSeconds;
    partial void OnNmSelfServiceLogoutTimeoutSecondsChanged(string value)
    {
        string validd = NurZiffern(value);
        if (validd != value)
        {
            NmSelfServiceLogoutTimeoutSeconds = validd;
        }
    }

    /// <summary>
    /// Unit labels that switch text when their value is zero; EinheitenSetzen sets them.
    /// </summary>
    [ObservableProperty] private string _lblConfirmationWindowTimeoutSecondsMe;
    [ObservableProperty] private string _lblScreenOffTimeoutMinutesMe;
    [ObservableProperty] private string _lblEmptyMessageTimeoutSecondsMe;
    /// <summary>
    /// DataChanged keeps this false while the form differs from the stored module.
    /// </summary>
    [ObservableProperty] private bool _btnApplyToModulsEnabled = true;

    public UcDisplaySettingsViewModel()
    {
        moduleCtl = GetDataLoader().GetModuleCtl();
        // Ranges are initialized by the rangesInitialisiert field initializer, before the
        // RangeValue fields read them.
        // Each tracked label is marked when the clone differs from the stored module for that
        // field. These lambdas read cloneModule, so they must not be evaluated before LoadData has
        // run.
        FeldVerfolgen("lblConfirmationWindowTimeoutSeconds", () => cloneModule.ConfirmationWindowTimeoutSeconds != Original().ConfirmationWindowTimeoutSeconds);
        FeldVerfolgen("lblEmptyMessageRepeatIntervalSeconds", () => cloneModule.EmptyMessageRepeatIntervalSeconds != Original().EmptyMessageRepeatIntervalSeconds);
        FeldVerfolgen("lblEmptyMessageTimeoutSeconds", () => cloneModule.EmptyMessageTimeoutSeconds != Original().EmptyMessageTimeoutSeconds);
        FeldVerfolgen("lblScreenSaverTimeoutMinutes", () => cloneModule.ScreenSaverTimeoutMinutes != Original().ScreenSaverTimeoutMinutes);
        FeldVerfolgen("lblScreenOffTimeoutMinutes", () => cloneModule.ScreenOffTimeoutMinutes != Original().ScreenOffTimeoutMinutes);
        FeldVerfolgen("lblSelfServiceConfirmationTimeoutSeconds", () => cloneModule.SelfServiceConfirmationTimeoutSeconds != Original().SelfServiceConfirmationTimeoutSeconds);
        FeldVerfolgen("lblSelfServiceLoginTimeoutSeconds", () => cloneModule.SelfServiceLoginTimeoutSeconds != Original().SelfServiceLoginTimeoutSeconds);
        FeldVerfolgen("lblSelfServiceLogoutTimeoutSeconds", () => cloneModule.SelfServiceLogoutTimeoutSeconds != Original().SelfServiceLogoutTimeoutSeconds);
        FeldVerfolgen("lblSelfServiceTimeoutSeconds", () => cloneModule.SelfServiceTimeoutSeconds != Original().SelfServiceTimeoutSeconds);
        // Compares the module's flag itself, not the inverted checkbox value.
        FeldVerfolgen("lblPostingExternalKeysDisabled", () => cloneModule.PostingExternalKeysDisabled != Original().PostingExternalKeysDisabled);
    }
    /// <summary>
    /// Read again on every call rather than held in a field, so each comparison is made against
    /// what the reservoir returns at that moment.
    /// </summary>
    private Module Original()
    {
        return moduleCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);
    }
    /// <summary>
    /// Clones the stored module and fills the range holders from the clone; the returned clone is
    /// what the base class gets as the loaded data.
    /// </summary>
    protected override SmartProduct LoadData()
    {
        cloneModule = Module.Clone(Original());
        ConfirmationWindowTimeoutSeconds.Value = cloneModule.ConfirmationWindowTimeoutSeconds;
        ScreenSaverTimeoutMinutes.Value = cloneModule.ScreenSaverTimeoutMinutes;
        ScreenOffTimeoutMinutes.Value = cloneModule.ScreenOffTimeoutMinutes;
        SelfServiceTimeoutSeconds.Value = cloneModule.SelfServiceTimeoutSeconds;
        EmptyMessageTimeoutSeconds.Value = cloneModule.EmptyMessageTimeoutSeconds;
        // Seconds become whole minutes by integer division, for example 300 becomes 5.
        EmptyMessageRepeatIntervalSeconds.Value = cloneModule.EmptyMessageRepeatIntervalSeconds / 60;
        SelfServiceConfirmationTimeoutSeconds.Value = cloneModule.SelfServiceConfirmationTimeoutSeconds;
        SelfServiceLoginTimeoutSeconds.Value = cloneModule.SelfServiceLoginTimeoutSeconds;
        SelfServiceLogoutTimeoutSeconds.Value = cloneModule.SelfServiceLogoutTimeoutSeconds;
        return cloneModule;
    }
    /// <summary>
    /// Fills the bound text fields from the range holders; each assignment goes through the digit
    /// filter in the matching change handler.
    /// </summary>
    protected override void DisplayData()
    {
        ChkPostingExternalKeysDisabled = !cloneModule.PostingExternalKeysDisabled;
        NmConfirmationWindowTimeoutSeconds = ConfirmationWindowTimeoutSeconds.ToString();
        NmScreenSaverTimeoutMinutes = ScreenSaverTimeoutMinutes.ToString();
        NmScreenOffTimeoutMinutes = ScreenOffTimeoutMinutes.ToString();
        NmSelfServiceTimeoutSeconds = SelfServiceTimeoutSeconds.ToString();
        NmEmptyMessageTimeoutSeconds = EmptyMessageTimeoutSeconds.ToString();
        NmEmptyMessageRepeatIntervalSeconds = EmptyMessageRepeatIntervalSeconds.Value.ToString();
        NmSelfServiceConfirmationTimeoutSeconds = SelfServiceConfirmationTimeoutSeconds.ToString();
        NmSelfServiceLoginTimeoutSeconds = SelfServiceLoginTimeoutSeconds.ToString();
        NmSelfServiceLogoutTimeoutSeconds = SelfServiceLogoutTimeoutSeconds.ToString();

        EinheitenSetzen();
    }
    /// <summary>
    /// Reads the clone, so it shows the last values UpdateData wrote. A value of 0 swaps the range
    /// text for a fixed text: ScreenOffTimeoutMinutes 0 shows Never, and 0 for the
    /// confirmation-window or empty-message timeout shows NoDisplay.
    /// </summary>
    private void EinheitenSetzen()
    {
        LblConfirmationWindowTimeoutSecondsMe = cloneModule.ConfirmationWindowTimeoutSeconds > 0 ? FormUtils.GetNumericRangeText("ConfirmationWindowTimeoutSeconds", Ausgabetexte.Seconds) : Ausgabetexte.NoDisplay;
        LblScreenOffTimeoutMinutesMe = cloneModule.ScreenOffTimeoutMinutes > 0 ? FormUtils.GetNumericRangeText(ScreenOffTimeoutMinutes, Ausgabetexte.Minutes) : Ausgabetexte.Never;
        LblEmptyMessageTimeoutSecondsMe = cloneModule.EmptyMessageTimeoutSeconds > 0 ? FormUtils.GetNumericRangeText("EmptyMessageTimeoutSeconds", Ausgabetexte.Seconds) : Ausgabetexte.NoDisplay;
    }
    /// <summary>
    /// Pushes each text field through its range holder's SetValue and stores the result in the
    /// clone, then refreshes the zero-dependent unit labels.
    /// </summary>
    protected override void UpdateData()
    {
        if (cloneModule == null)
        {
            return;
        }
        cloneModule.SelfServiceTimeoutSeconds = SelfServiceTimeoutSeconds.SetValue(NmSelfServiceTimeoutSeconds);
        cloneModule.ConfirmationWindowTimeoutSeconds = ConfirmationWindowTimeoutSeconds.SetValue(NmConfirmationWindowTimeoutSeconds);
        cloneModule.ScreenSaverTimeoutMinutes = ScreenSaverTimeoutMinutes.SetValue(NmScreenSaverTimeoutMinutes);
        cloneModule.ScreenOffTimeoutMinutes = ScreenOffTimeoutMinutes.SetValue(NmScreenOffTimeoutMinutes);
        cloneModule.EmptyMessageTimeoutSeconds = EmptyMessageTimeoutSeconds.SetValue(NmEmptyMessageTimeoutSeconds);
        // Minutes from the field go back to seconds, for example 5 becomes 300.
        cloneModule.EmptyMessageRepeatIntervalSeconds = EmptyMessageRepeatIntervalSeconds.SetValue(NmEmptyMessageRepeatIntervalSeconds) * 60;
        cloneModule.SelfServiceConfirmationTimeoutSeconds = SelfServiceConfirmationTimeoutSeconds.SetValue(NmSelfServiceConfirmationTimeoutSeconds);
        cloneModule.SelfServiceLoginTimeoutSeconds = SelfServiceLoginTimeoutSeconds.SetValue(NmSelfServiceLoginTimeoutSeconds);
        cloneModule.SelfServiceLogoutTimeoutSeconds = SelfServiceLogoutTimeoutSeconds.SetValue(NmSelfServiceLogoutTimeoutSeconds);
        cloneModule.PostingExternalKeysDisabled = !ChkPostingExternalKeysDisabled;
        EinheitenSetzen();
    }
    /// <summary>
    /// Keeps only characters for which char.IsDigit is true, in their order; an empty or digit-free
    /// string gives an empty string.
    /// </summary>
    private static string NurZiffern(string s)
    {
        return s == null ? null : new string(s.Where(char.IsDigit).ToArray());
    }

    /// <summary>
    /// Every range holder adds its findings to one message container under its field label, all as
    /// warnings. The container is passed to SetHeaderInfo and HighlightInvalidControls, and the
    /// result is true when HasError reports nothing.
    /// </summary>
    protected override bool DataValid()
    {
        TaltanorMessageContainer messages = new TaltanorMessageContainer("UcDisplaySettings");
        ConfirmationWindowTimeoutSeconds.Validate(messages, Ausgabetexte.ConfirmationWindowTimeoutSeconds, MessageType.WARNING);
        ScreenSaverTimeoutMinutes.Validate(messages, Ausgabetexte.ScreenSaverTimeoutMinutes, MessageType.WARNING);
        ScreenOffTimeoutMinutes.Validate(messages, Ausgabetexte.ScreenOffTimeoutMinutes, MessageType.WARNING);
        SelfServiceTimeoutSeconds.Validate(messages, Ausgabetexte.SelfServiceTimeoutSeconds, MessageType.WARNING);
        EmptyMessageTimeoutSeconds.Validate(messages, Ausgabetexte.EmptyMessageTimeoutSeconds, MessageType.WARNING);
        EmptyMessageRepeatIntervalSeconds.Validate(messages, Ausgabetexte.Repeat, MessageType.WARNING);
        SelfServiceConfirmationTimeoutSeconds.Validate(messages, Ausgabetexte.SelfServiceConfirmationTimeoutSeconds, MessageType.WARNING);
        SelfServiceLoginTimeoutSeconds.Validate(messages, Ausgabetexte.SelfServiceLoginTimeoutSeconds, MessageType.WARNING);
        SelfServiceLogoutTimeoutSeconds.Validate(messages, Ausgabetexte.SelfServiceLogoutTimeoutSeconds, MessageType.WARNING);
        SetHeaderInfo(messages, cloneModule);
        HighlightInvalidControls(messages);
        return !messages.HasError();
    }
    /// <summary>
    /// Set by SaveData only after the module was written, and read and cleared by
    /// NachSpeichernAsync.
    /// </summary>
    private bool gespeichert = false;

    /// <summary>
    /// Copies the current input into the clone first, so the comparison sees what the user typed
    /// and not what was last loaded. While a change exists the apply-to-modules button is disabled.
    /// </summary>
    public override bool DataChanged()
    {
        if (cloneModule == null)
        {
            return false;
        }
        UpdateData();
        bool changed = !cloneModule.Equals(Original());
        BtnApplyToModulsEnabled = !changed;
        return changed;
    }
    /// <summary>
    /// UpdateData must run before DataValid so the range holders hold the current input. The result
    /// is true only when validation passes and moduleCtl.Update succeeds, and only then is the form
    /// reset and the saved flag set.
    /// </summary>
    public override bool SaveData()
    {
        UpdateData();
        gespeichert = false;
        if (DataValid())
        {
            if (moduleCtl.Update(cloneModule, cloneModule.DBKey))
            {
                gespeichert = true;
                ResetData();
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Asks only after a successful save and only when more than one module exists. A yes opens the
    /// duplicate dialog, and the flag is cleared on every path.
    /// </summary>
    protected override async Task NachSpeichernAsync()
    {
        bool otherModules = gespeichert && DataLoaderFactory.Instance.GetModuls().Count > 1;
        if (otherModules)
        {
            otherModules = await Dialog.ZeigeAsync(Ausgabetexte.AskApplyToOtherModuls, Ausgabetexte.Question, DialogKnoepfe.JaNein) == DialogErgebnis.Ja;
        }
        if (otherModules)
        {
            await BtnApplyToModulsAsync();
        }
        gespeichert = false;
    }
    /// <summary>
    /// The null-conditional passes null to the dialog when FormConnector is not set.
    /// </summary>
    public Task BtnApplyToModulsAsync()
    {
        return FrmDuplicate.ZeigeAsync(FormConnector?.FormConnectorEnum);
    }
}
