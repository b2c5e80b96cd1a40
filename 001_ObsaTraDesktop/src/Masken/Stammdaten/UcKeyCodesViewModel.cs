/*
 * Shows a read-only list of access codes, filtered by a user group chosen in a dropdown that also
 * offers a show-all entry. LoadData refills the group list, selects the show-all entry and then
 * calls Anzeigen, which rebuilds Codes and signals that CodesText has changed. Picking another
 * group afterwards rebuilds the list. Nothing is edited, and saving always reports success.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System;
using System.Collections.ObjectModel;
using System.Linq; 

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcKeyCodesViewModel : MaskeViewModel
{
    private readonly AccessCodeCtl accessCodeCtl;
    private readonly UserGroupCtl userGroupCtl;

    /// <summary>
    /// True while LoadData refills the dropdown, so the change handler does not rebuild the list
    /// for each intermediate selection.
    /// </summary>
    private bool _laden = false;
    /// <summary>
    /// Sentinel entry added last to the dropdown; Anzeigen compares it by reference to switch into
    /// show-all mode.
    /// </summary>
    private readonly UserGroup showAll = new(int.MaxValue);

    [ObservableProperty]
    private UserGroup? _drpUserGroup;
    [ObservableProperty]
    private bool _alleAnzeigen = true;

    public override bool KopfSichtbar => false;

    public string LblBenutzergruppe => Ausgabetexte.UserGroup;
    public ObservableCollection<UserGroup> UserGroups { get; } = [];

    public string HdrGruppe => Ausgabetexte.UserGroup;
    public string HdrNummer => Ausgabetexte.Number;
    public string HdrCodes => Ausgabetexte.KeyCodes;
    public ObservableCollection<CodeZeile> Codes { get; } = [];

    /// <summary>
    /// Count plus the first row, e.g. three rows whose first has group G, number 5 and code K give
    /// "3: G/5/K".
    /// </summary>
    public string CodesText => Codes.Count.ToString() + (Codes.Count > 0 ? ": "+Codes[0].Gruppe + "/"+Codes[0].Nummer + "/"+Codes[0].Code : "");

    public UcKeyCodesViewModel(){
        accessCodeCtl = GetDataLoader().GetAccessCodeCtl();
        userGroupCtl = GetDataLoader().GetUserGroupCtl();
    }
    public override void ResetData(){
        SetEditable(LoadData());
    }

    protected override SmartProduct? LoadData(){
        _laden = true;

        DrpUserGroup = null;
        UserGroups.Clear();
        foreach (UserGroup userGroup in userGroupCtl.GetReservoir().GetSmartProducts())
        {
            UserGroups.Add(userGroup);
        }
        UserGroups.Add(showAll);
        DrpUserGroup = showAll;

        _laden = false;

        Anzeigen();

        return null;
    }
    private void Anzeigen(){
        Codes.Clear();

        AlleAnzeigen = DrpUserGroup == showAll;

        foreach (AccessCode accessCode in 
            (AlleAnzeigen ? accessCodeCtl.GetAccessCodesWithUser() : accessCodeCtl.GetAccessCodes(DrpUserGroup!)).OrderBy(a => a.User.Id))
        {
            // Only the first non-empty piece between double quotes is shown, so a code of "12""34"
            // (with its quotes) displays as 12.
            string[] parts = accessCode.Code.Split('"', StringSplitOptions.RemoveEmptyEntries);
            // In show-all mode, rows with no usable piece or a user without a group are skipped;
            // with one group selected, every code is listed, possibly with an empty code.
            if (!AlleAnzeigen || (parts.Length > 0 && accessCode.User.UserGroup != null))
            {
                Codes.Add(new(AlleAnzeigen ? accessCode.User.UserGroup!.DisplayMember : null, accessCode.User.Id.ToString(), 
                    parts.Length > 0 ? parts[0] : ""));
            }
        }
        OnPropertyChanged(nameof(CodesText));
    }

    protected override void UpdateData() {}
    /// <summary>
    /// Ignores the null that LoadData sets first and every change made while loading.
    /// </summary>
    partial void OnDrpUserGroupChanged(UserGroup? value){
        if (!_laden && value != null)
        {
            Anzeigen();
        }
    }

    public override bool DataChanged()
    {
        return false;
    }

    public override bool SaveData()
    {
        return true;
    }
}
/// <summary>
/// Gruppe is null when a single group is selected.
/// </summary>
public record CodeZeile(string? Gruppe, string Nummer, string Code);
