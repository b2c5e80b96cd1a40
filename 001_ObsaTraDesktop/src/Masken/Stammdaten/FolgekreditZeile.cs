/*
 * Wraps a FollowCredit record as a bindable row. Name is read-only, and writing Pieces stores the
 * value straight into the record and tells the owning view model that the table changed.
 * Aktualisieren refreshes every bound value.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Components;

namespace ObsaTra.Desktop.Masken.Stammdaten;

/// <summary>
/// Darstellung eines Folgekredits
///
/// Änderungen werden im FollowCredit-Datensatz gesammelt.
/// </summary>
public class FolgekreditZeile : ObservableObject
{
    private readonly UcRcdProductViewModel vm;

    public FolgekreditZeile(FollowCredit credit, UcRcdProductViewModel vm)
    {
        Credit = credit;
        this.vm = vm;
    }


    public FollowCredit Credit { get; }


    public string Name
    {
        get => Credit.Name;
    }


    public int Pieces
    {
        get => Credit.Pieces;
        set
        {
            Credit.Pieces = value;
            vm.TabelleGeaendert();
        }
    }


    public void Aktualisieren()
    {
        // An empty property name tells bindings that all properties of the row may have changed.
        OnPropertyChanged(string.Empty);
    }
}
