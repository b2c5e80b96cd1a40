/*
 * Wraps grid data objects as rows for editable tables. Each setter writes the edited value into
 * the wrapped GridKey or GridAdditionalValidArticle, then reports the change to the owning
 * UcDeviceKeysViewModel through TabelleGeaendert. Combo-box positions are translated to stored
 * values through the view model's static FreigabeIds and AutomodeIds lists. Aktualisieren makes
 * bindings reread every property after the wrapped object has changed elsewhere.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen;

public partial class TastenZeile(GridKey taste, UcDeviceKeysViewModel vm) : ObservableObject
{
    public GridKey Taste { get; } = taste;

    /// <summary>
    /// The ObservableProperty attribute generates a public Fehler property with change notification
    /// backed by this field.
    /// </summary>
    [ObservableProperty]
    private string _fehler;


    public string SequenceNumber
    {
        get => Taste.SequenceNumber.ToString();
        set
        {
            // Text that does not parse as an int leaves the stored number unchanged, yet the
            // change is still reported.
            if (int.TryParse(value, out int resultat))
            {
                Taste.SequenceNumber = resultat;
            }
            Geaendert();
        }
    }

    public int CmbxPieces
    {
        get => Taste.CmbxPieces;
        set
        {
            // Negative values are dropped without reporting a change.
            if (value >= 0)
            {
                Taste.CmbxPieces = value;
                Geaendert();
            }
        }
    }

    public string DrinkArticle_Name => Taste.DrinkArticle_Name;
    public string DrinkArticle_Plu => Taste.DrinkArticle_Plu;

    public int PriceGroupIndex
    {
        // PriceGroup is 1-based while the combo index is 0-based, so group 1 shows as index 0 and
        // selecting index 2 stores group 3.
        get => Taste.PriceGroup - 1;
        set
        {
            if (value >= 0)
            {
                Taste.PriceGroup = value + 1;
                Geaendert();
                // Price is announced as well, so its bound cell rereads Taste.Price after the
                // group changes.
                OnPropertyChanged(nameof(Price));
            }
        }
    }

    public string Price
    {
        get => Taste.Price;
        set
        {
            Taste.Price = value;
            Geaendert();
        }
    }

    public int RestrictionIndex
    {
        // If the stored value is not in FreigabeIds, this yields -1. The setter ignores negative
        // indices, so a -1 never writes back.
        get => UcDeviceKeysViewModel.FreigabeIds.IndexOf(Taste.Restrictions);
        set
        {
            if (value >= 0)
            {
                Taste.Restrictions = UcDeviceKeysViewModel.FreigabeIds[value];
                Geaendert();
            }
        }
    }
    
    public int CreditAutomodeIndex
    {
        get => UcDeviceKeysViewModel.AutomodeIds.IndexOf(Taste.CreditAutomode);
        set
        {
            if (value >= 0)
            {
                Taste.CreditAutomode = UcDeviceKeysViewModel.AutomodeIds[value];
                Geaendert();
            }
        }
    }

    public string AmountTimeStr
    {
        get => Taste.AmountTimeStr;
        set
        {
            Taste.AmountTimeStr = value;
            Geaendert();
        }
    }

    public bool TimeLimitationActive
    {
        get => Taste.TimeLimitationActive;
        set
        {
            Taste.TimeLimitationActive = value;
            Geaendert();
        }
    }

    public string TimeEnabled
    {
        get => Taste.TimeEnabled;
        set
        {
            Taste.TimeEnabled = value;
            Geaendert();
        }
    }

    public string TimeDisabled
    {
        get => Taste.TimeDisabled;
        set
        {
            Taste.TimeDisabled = value;
            Geaendert();
        }
    }

    public bool BreakfastAllowed
    {
        get => Taste.BreakfastAllowed;
        set
        {
            Taste.BreakfastAllowed = value;
            Geaendert();
        }
    }

    public bool StaffAllowed
    {
        get => Taste.StaffAllowed;
        set
        {
            Taste.StaffAllowed = value;
            Geaendert();
        }
    }

    private void Geaendert()
    {
        vm.TabelleGeaendert(this);
    }

    public void Aktualisieren()
    {
        // An empty property name tells WPF-style bindings that all properties changed.
        OnPropertyChanged(string.Empty);
    }
}

public class KreditZeile(GridAdditionalValidArticle kredit, UcDeviceKeysViewModel vm) : ObservableObject
{
    public GridAdditionalValidArticle Kredit { get; } = kredit;
    public string DrinkArticle_Name => Kredit.DrinkArticle_Name;
    public string DrinkArticle_Plu => Kredit.DrinkArticle_Plu;

    public int Pieces
    {
        get => Kredit.Pieces;
        set
        {
            if (value >= 0)
            {
                Kredit.Pieces = value;
                // Passes null instead of this row, unlike TastenZeile, so the view model gets no
                // reference to the edited credit row.
                vm.TabelleGeaendert(null);
            }
        }
    }
    
    
    public void Aktualisieren()
    {
        OnPropertyChanged(string.Empty);
    }
}
