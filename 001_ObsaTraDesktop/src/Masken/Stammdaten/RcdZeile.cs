/*
 * Wraps an RcdProductKey as a bindable table row whose properties read from and write straight
 * into that record. Every setter that stores a value reports the change to the owning view model
 * through Geaendert, and some setters also refresh all properties of the row. The index properties
 * convert between zero-based indices and the stored values, and they ignore negative indices.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Components;

namespace ObsaTra.Desktop.Masken.Stammdaten;

/// <summary>
/// Darstellung der RCD-Daten
///
/// Änderungen werden noch im RcdProductKey-Datensatz gesammelt und mit dem Speichern
/// auf den Client heruntergeladen.
/// </summary>
public class RcdZeile : ObservableObject
{
    private readonly UcRcdProductViewModel vm;

    public RcdZeile(RcdProductKey key, UcRcdProductViewModel vm)
    {
        Key = key;
        this.vm = vm;
    }


    public RcdProductKey Key { get; }


    public int SequenceNumber
    {
        get => Key.SequenceNumber;
        set
        {
            Key.SequenceNumber = value;
            Geaendert(false);
        }
    }


    public string DrinkArticle_Name_PLU
    {
        get => Key.DrinkArticle_Name_PLU;
    }

    public int PriceGroupIndex
    {
        // PriceGroup is stored one-based and shown zero-based. A stored PriceGroup of 3 reads as
        // index 2, and setting index 2 stores 3.
        get => Key.PriceGroup-1;
        set
        {
            // A negative index is ignored, so the record keeps its previous value and no change is
            // reported.
            if (value >= 0)
            {
                Key.PriceGroup = value+1;
                Geaendert(true);
            }
        }
    }


    public string Price
    {
        get => Key.Price;
        set
        {
            Key.Price = value;
            Geaendert(false);
        }
    }


    public int Amount
    {
        get => Key.Amount;
        set
        {
            Key.Amount = value;
            Geaendert(true);
        }
    }


    public string DedicatedArticle_Amount_Str
    {
        get => Key.DedicatedArticle_Amount_Str;
        set
        {
            Key.DedicatedArticle_Amount_Str = value;
            Geaendert(true);
        }
    }

    public int PortDefaultsIndex
    {
        get => Key.GetPortDefaults;
        set
        {
            if (value >= 0)
            {
                Key.GetPortDefaults = value;
                Geaendert(true);
            }
        }
    }

    public bool Automode
    {
        get => Key.Automode;
        set
        {
            Key.Automode = value;
            Geaendert(false);
        }
    }

    public int RestrictionIndex
    {
        // The stored restriction id is shown as its position in the shared FreigabeIds list. A
        // chosen position is written back as the id at that position.
        get => UcRcdProductViewModel.FreigabeIds.IndexOf(Key.Restrictions);
        set
        {
            if (value >= 0)
            {
                Key.Restrictions = UcRcdProductViewModel.FreigabeIds[value];
                Geaendert(false);
            }
        }
    }


    public string TimeEnabled
    {
        get => Key.TimeEnabled;
        set
        {
            Key.TimeEnabled = value;
            Geaendert(false);
        }
    }


    public string TimeDisabled
    {
        get => Key.TimeDisabled;
        set
        {
            Key.TimeDisabled = value;
            Geaendert(false);
        }
    }


    public bool BreakfastAllowed
    {
        get => Key.BreakfastAllowed;
        set
        {
            Key.BreakfastAllowed = value;
            Geaendert(false);
        }
    }


    public bool StaffAllowed
    {
        get => Key.StaffAllowed;
        set
        {
            Key.StaffAllowed = value;
            Geaendert(false);
        }
    }


    /// <summary>
    /// When alleSpalten is true, a notification for every property of the row is raised after the
    /// view model has been told of the change.
    /// </summary>
    private void Geaendert(bool alleSpalten)
    {
        vm.TabelleGeaendert();

        if (alleSpalten)
            OnPropertyChanged(string.Empty);
    }


    /// <summary>
    /// Raises a notification with an empty property name, which refreshes all bindings of the row
    /// without reporting a change to the view model.
    /// </summary>
    public void Aktualisieren()
    {
        OnPropertyChanged(string.Empty);
    }
}
