/*
 * Edits the cash-related global settings shown in this mask. LoadData fetches the settings twice:
 * a clone that the mask edits and saves, and a second instance kept as the comparison baseline.
 * DisplayData copies the clone into the bound properties, and UpdateData writes them back into the
 * clone, so UpdateData has to run before any comparison or save. The field-tracking lambdas and
 * DataChanged both compare the clone against the baseline. The unused-credits user dropdown is
 * filled and written back only when the data loader reports major version 48 or lower.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcUserSettingsViewModel : MaskeViewModel
{
    private readonly GlobalSettingsUserSettingsCtl globalSettingsCtl;
    private readonly UserCtl userCtl;
    private readonly UserGroupCtl userGroupCtl;

    private GlobalSettings cloneGlobalSettings;
    /// <summary>
    /// Baseline from LoadData that this class never writes to; every change check compares
    /// cloneGlobalSettings against it.
    /// </summary>
    private GlobalSettings SmartProductCompare;

    [ObservableProperty]
    private string _edtDayChangeTime = default!;

    [ObservableProperty]
    private bool _chkFreeDrawingsToCash = default!;

    [ObservableProperty]
    private bool _chkAllDebitToCash = default!;

    [ObservableProperty]
    private bool _chkCashShowWarnings = default!;

    [ObservableProperty]
    private bool _chkSelfserviceToCash = default!;

    [ObservableProperty]
    private SelectorItem _drpUnusedCreditsUser_Obsolet = default!;

    /// <summary>
    /// Both version flags query the data loader on every access, and for an integer version exactly
    /// one of them is true.
    /// </summary>
    public bool BisV48 => DataManager.DataLoaderFactory.Instance.GetMajorVersion() <= 48;

    public bool AbV49 => DataManager.DataLoaderFactory.Instance.GetMajorVersion() >= 49;

    public string LblDayChangeTime => Ausgabetexte.DayChangeTime;
    public string LblUnusedCreditsUser_Obsolet => Ausgabetexte.UnusedCreditsUser;
    public string LblFreeDrawingsToCash => Ausgabetexte.FreeDrawingsToCash;
    public string LblAllDebitToCash => Ausgabetexte.AllDebitToCash;
    public string LblCashShowWarnings => Ausgabetexte.CashShowWarnings;
    public string LblSelfserviceToCash => Ausgabetexte.SelfServiceToCash;

    public ObservableCollection<SelectorItem> UnusedCreditsUserItems { get; } = new();

    public UcUserSettingsViewModel()
    {
        // Initialize dependencies
        globalSettingsCtl = new GlobalSettingsUserSettingsCtl(GetDataLoader().GetGlobalSettingsCtl());
        userCtl = GetDataLoader().GetUserCtl();
        userGroupCtl = GetDataLoader().GetUserGroupCtl();

        // Setup field tracking

        FeldVerfolgen("lblDayChangeTime", "edtDayChangeTime", () => cloneGlobalSettings.DayChangeTime != SmartProductCompare.DayChangeTime);
        // These lambdas read both settings fields when they are evaluated, so they are only
        // meaningful after LoadData has set those fields. This one compares the two users by their
        // tech-string form rather than by reference.
        FeldVerfolgen("lblUnusedCreditsUser_Obsolet", "drpUnusedCreditsUser_Obsolet", () => Util.ToTechStringOrEmpty(cloneGlobalSettings.UnusedCreditsUser_Obsolete) != Util.ToTechStringOrEmpty(SmartProductCompare.UnusedCreditsUser_Obsolete));
        FeldVerfolgen("lblFreeDrawingsToCash", "chkFreeDrawingsToCash", () => cloneGlobalSettings.FreeDrawingsToCash != SmartProductCompare.FreeDrawingsToCash);
        FeldVerfolgen("lblAllDebitToCash", "chkAllDebitToCash", () => cloneGlobalSettings.AllDebitToCash != SmartProductCompare.AllDebitToCash);
        FeldVerfolgen("lblCashShowWarnings", "chkCashShowWarnings", () => cloneGlobalSettings.CashShowWarnings != SmartProductCompare.CashShowWarnings);
        FeldVerfolgen("lblSelfserviceToCash", "chkSelfserviceToCash", () => cloneGlobalSettings.SelfserviceToCash != SmartProductCompare.SelfserviceToCash);
    }

    protected override ObsaTra.Model.SmartProduct LoadData()
    {
        // Both calls fetch the same settings with the same key; only the cloned result is returned
        // and later passed to globalSettingsCtl.Update.
        cloneGlobalSettings = GlobalSettings.Clone(globalSettingsCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
        SmartProductCompare = globalSettingsCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);

        return cloneGlobalSettings;
    }

    protected override void DisplayData()
    {
        EdtDayChangeTime = cloneGlobalSettings.GetDayChangeTimeText();
        ChkFreeDrawingsToCash = cloneGlobalSettings.FreeDrawingsToCash;
        ChkAllDebitToCash = cloneGlobalSettings.AllDebitToCash;
        ChkCashShowWarnings = cloneGlobalSettings.CashShowWarnings;
        ChkSelfserviceToCash = cloneGlobalSettings.SelfserviceToCash;
        if (BisV48)
        {
            UnusedCreditsUserItems.Clear();
            // The placeholder uses int.MinValue as its Id and sits at index 0, which is the
            // fallback selection below.
            UnusedCreditsUserItems.Add(new SelectorItem(Ausgabetexte.NotAssigned, int.MinValue));

            foreach (var user in userCtl.GetAssignableUsers(userGroupCtl.GetUserGroup12567813()))
            {
                UnusedCreditsUserItems.Add(new SelectorItem(GetDisplayDescription(user), user.Id));
            }

            // If the settings have no user, or their user's Id matches no assignable user,
            // FirstOrDefault yields null and the selection falls back to the "not assigned"
            // placeholder at index 0.
            DrpUnusedCreditsUser_Obsolet = ((cloneGlobalSettings.UnusedCreditsUser_Obsolete == null) ? null : UnusedCreditsUserItems.FirstOrDefault(x => x.Id == cloneGlobalSettings.UnusedCreditsUser_Obsolete.Id)) ?? UnusedCreditsUserItems[0];
        }


    }

    private static string GetDisplayDescription(ObsaTra.Model.Data.User user)
    {
        if (user != null)

            return ((user.UserGroup == null) ? V2Texte.MK_KeineGruppe + " " + user.DisplayMember : user.UserGroup.DisplayMember + " " + user.DisplayMember);

        // Returned for a null user, so a missing entry still shows visible text in the list.
        return "??";
    }
    protected override void UpdateData()
    {
        // Before LoadData has run there is no clone to write into, so nothing is done.
        if (cloneGlobalSettings == null) return;

        // Only the time of day from the parsed value is stored; for example, "05:30" sets
        // 05:30:00. Text that does not parse leaves the previous day-change time in the clone.
        if (DateTime.TryParse(EdtDayChangeTime?.Trim() ?? "", out DateTime result))
            cloneGlobalSettings.SetDayChangeTime(result.TimeOfDay);

        cloneGlobalSettings.FreeDrawingsToCash = ChkFreeDrawingsToCash;
        cloneGlobalSettings.AllDebitToCash = ChkAllDebitToCash;
        cloneGlobalSettings.CashShowWarnings = ChkCashShowWarnings;
        cloneGlobalSettings.SelfserviceToCash = ChkSelfserviceToCash;

        if (BisV48 && DrpUnusedCreditsUser_Obsolet != null)
        {
            // The user is looked up by the selected Id, and a clone of the result is stored in the
            // settings.
            cloneGlobalSettings.SetUnusedCreditsUser_Old(ObsaTra.Model.Data.User.Clone(userCtl.GetUser(DrpUnusedCreditsUser_Obsolet.Id)));
        }

    }

    public override bool DataChanged()
    {
        if (FormConnector?.DBKey == null || cloneGlobalSettings == null)
            return false;

        // Edits that are still only in the bound properties are copied into the clone first, so
        // they count as changes.
        UpdateData();
        return !cloneGlobalSettings.Equals(SmartProductCompare);
    }

    protected override bool DataValid() => DataValid(cloneGlobalSettings, false, false);

    public override bool SaveData()
    {
        UpdateData();

        var result = false;

        if (DataValid())
        {
            result = globalSettingsCtl.Update(cloneGlobalSettings, cloneGlobalSettings.DBKey);
            // ResetData runs after every Update attempt on valid data; the result of Update is
            // still what the method returns.
            ResetData();
        }

        return result;
    }
}
