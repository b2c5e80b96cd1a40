/*
 * Backs the device-specific product key detail view: it maps the key's cup count to a zero-based
 * combo box index and writes changes back, enables key restrictions depending on the device mode,
 * and hosts the list of additional valid articles. ApplyStateToView pushes key values into the
 * view while the laden flag blocks the write-back handler, and SetAssemblyData creates the article
 * list once and only reloads it afterwards.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

/// <summary>
/// UcProductKeyDeviceViewModel
/// </summary>
public partial class UcProductKeyDeviceViewModel : ProductKeyDetailBasis
{
    #region public Properties

    public string LblCount => Ausgabetexte.Count;

    public ZusatzArtikelListeViewModel? Liste { get; private set; }

    public List<string> AnzahlItems { get; } = MuxKey.GetCupCountSelection().Select(p => p.Value).ToList();

    [ObservableProperty]
    private int _cmbxCount;
    [ObservableProperty]
    private bool _freigabeAktiv = true;

    #endregion public Properties

    #region Konstruktor

    /// <summary>
    /// UcProductKeyDeviceViewModel
    /// </summary>
    public UcProductKeyDeviceViewModel(ProductKeyHelper helper)
    {
        SetData(helper);
    }

    #endregion Konstruktor

    #region Eigene protected Functions

    protected override void SetAssemblyData()
    {
        // The list is built on the first call and announced with OnPropertyChanged because its
        // setter is private and raises no notification; later calls refill the existing list in
        // place.
        DetailsFuellen();
        if (Liste == null)
        {
            Liste = new ZusatzArtikelListeViewModel(Helper);
            OnPropertyChanged(nameof(Liste));
        }
        else
        {
            Liste.Laden();
        }
    }

    #endregion Eigene protected Functions

    #region public Functions

    public override void ApplyStateToView()
    {
        base.ApplyStateToView();

        PbArticleImage = null;

        // Saving and restoring laden, rather than resetting it to false, keeps any outer loading
        // state and stops OnCmbxCountChanged from writing the value straight back to the key.
        var ladenWert = laden;
        laden = true;
        // The index is one below the enum's integer value, so an enum value of 3 selects index 2,
        // and OnCmbxCountChanged maps 2 back to 1 + 2 = 3.
        CmbxCount = (int)Key.CupCount - 1;
        laden = ladenWert;
        Device? device = DataLoaderFactory.Instance.GetDataLoader().GetDeviceCtl().GetDevice(Key);
        // Without a device, FreigabeAktiv keeps its previous value, which starts as true.
        if (device != null)
        {
            FreigabeAktiv = MuxDevice.SupportsKeyRestrictions(device.Mode);
        }
    }

    #endregion public Functions

    #region protected Functions

    protected override void TypFelderVerfolgen()
    {
        // Each lambda reads Key or Helper only when it is invoked, so it yields the current value
        // rather than the value at registration.
        Verfolge("lblPrice", () => Key.GetPrice().ToString());
        Verfolge("lblRestrictions", () => ((int)Key.Restrictions).ToString());
        Verfolge("lblStaffAllowed", () => Key.StaffAllowed.ToString());
        Verfolge("lblBreakfastAllowed", () => Key.BreakfastAllowed.ToString());
        Verfolge("lblAdditionalSettings", () => Helper.GetAdditionalSettingsValue().ToString());
        Verfolge("lblCount", () => ((int)Key.CupCount).ToString());
    }

    #endregion protected Functions

    #region Eigene private Functions

    partial void OnCmbxCountChanged(int value)
    {
        // An index of -1 means nothing is selected and is ignored, as is any change made while
        // laden is set.
        if (!laden && value >= 0)
        {
            Key.CupCount = (CupCountEnum)(1 + value);
        }
    }
    #endregion Eigene private Functions
}
