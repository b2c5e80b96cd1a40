/*
 * Edits the tilting-station settings of a product key and links an optional recipe sequence.
 * SetAssemblyData loads the stations for the key's module into KippItems. SetTiltingKey then
 * copies the current tilting key from Kca into the bound fields by way of Helper. Last, it creates
 * or refreshes the Rezeptur view model. The generated change handlers write edits back to Key,
 * Kca.TiltingKey and Helper, and skip that write-back while laden is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Model;
using ObsaTra.Model.DataCtl;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
#nullable disable
namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class UcProductKeyTapViewModel : ProductKeyDetailBasis
{
  [ObservableProperty]
  private bool _kippSichtbar;
  [ObservableProperty]
  private bool _chkbxUseTiltingStation;
  [ObservableProperty]
  private TiltingStation _drpTiltingStation;
  [ObservableProperty]
  private bool _chkbxDeactivationMl;
  [ObservableProperty]
  private string _nmDeactivationMl;
  [ObservableProperty]
  private string _nmDescentTimeMs;
  [ObservableProperty]
  private string _nmDescentPauseMs;
  /// <summary>
  /// Placeholder with Id int.MinValue, selected when Kca has no tilting key; it is not added to
  /// KippItems.
  /// </summary>
  private TiltingStation noTiltingStation;

  public List<TiltingStation> KippItems { get; private set; } = new List<TiltingStation>();

  public string LblUseTiltingStation => Ausgabetexte.TiltingStation;

  public string LblDeactivationMl => "Ind. " + Ausgabetexte.Deactivation;

  public string LblDeactivationMsInfo
  {
    // Appends the allowed range of DeactivationMl, or nothing while Helper is still null.
    get => Ausgabetexte.msek + " " + (this.Helper == null ? "" : FormUtils.GetNumericRangeText(this.Helper.DeactivationMl, string.Empty));
  }

  public string LblDescentTimeMs => Ausgabetexte.DescentTime;

  public string LblDescentTimeMlInfo => Ausgabetexte.ml;

  public string LblDescentPauseMs => Ausgabetexte.DescentPause;

  /// <summary>
  /// Computed property, so OnChkbxUseTiltingStationChanged raises its change notification by hand.
  /// </summary>
  public bool AbsenkSichtbar => this.ChkbxUseTiltingStation && this.AbV65;

  public virtual string Hinweis => string.Empty;

  /// <summary>Rezepturablauf für die Stoffe</summary>
  public UcListMixSequenceViewModel Rezeptur { get; private set; }

  /// <summary>
  /// ist diese Eingabemaske mit einer Rezeptureingabe verknüpft
  /// </summary>
  public virtual bool MitRezeptur => true;

  public UcProductKeyTapViewModel(ProductKeyHelper helper) => this.SetData(helper);

  protected override void SetAssemblyData()
  {
    TiltingStationCtl tiltingStationCtl = DataLoaderFactory.Instance.GetDataLoader().GetTiltingStationCtl();
    this.noTiltingStation = new TiltingStation(this.Kca.ActModuleNr)
    {
      Id = int.MinValue,
      Description = Ausgabetexte.NotSet
    };
    // The list is replaced rather than changed, and the property has no notifying setter, hence
    // the explicit OnPropertyChanged.
    this.KippItems = tiltingStationCtl != null ? tiltingStationCtl.GetReservoir().GetSmartProducts(this.Key.ModuleNr).ToList<TiltingStation>() : new List<TiltingStation>();
    this.OnPropertyChanged("KippItems");
    // Must run after KippItems is filled, because the dropdown selection is looked up in that
    // list.
    this.SetTiltingKey(tiltingStationCtl);
    this.DetailsFuellen();
    // Derived masks without a recipe return here, leaving Rezeptur null so SaveData reports
    // success.
    if (!this.MitRezeptur)
      return;
    if (this.Rezeptur == null)
    {
      this.Rezeptur = new UcListMixSequenceViewModel(this.Helper);
      this.OnPropertyChanged("Rezeptur");
    }
    else
      this.Rezeptur.SetData();
  }

  public override bool SaveData() => this.Rezeptur == null || this.Rezeptur.SaveData();

  private void SetTiltingKey(TiltingStationCtl ctl)
  {
    // If there is no controller or the key is not consistent, the section is hidden and tilting
    // use is switched off on the key itself.
    this.KippSichtbar = ctl != null && ctl.EnsureKeyConsistency(this.Key);
    if (!this.KippSichtbar)
    {
      this.Key.UseTilitiongStation = false;
      this.ChkbxUseTiltingStation = false;
    }
    else
    {
      TiltingKey tiltingKey = this.Kca.TiltingKey;
      this.ChkbxDeactivationMl = false;
      this.NmDeactivationMl = "";
      // The checkbox is on only when a tilting key exists and the key already has the flag set.
      this.ChkbxUseTiltingStation = tiltingKey != null && this.Key.UseTilitiongStation;
      if (tiltingKey != null)
      {
        // Yields null when the key's station is not among this module's stations.
        this.DrpTiltingStation = this.KippItems.FirstOrDefault<TiltingStation>(t => t.Equals(tiltingKey.TiltingStation));
        // For example, a stored value of 0 leaves the deactivation checkbox unchecked.
        this.ChkbxDeactivationMl = tiltingKey.DeactivationMl > 0;
        // Values pass through Helper so that the text fields show Helper's formatting of them.
        this.Helper.DeactivationMl.SetValue(tiltingKey.DeactivationMl);
        this.Helper.DescentTimeMs.SetValue(tiltingKey.DescentTimeMs);
        this.Helper.DescentPauseMs.SetValue(tiltingKey.DescentPauseMs);
        this.NmDeactivationMl = this.Helper.DeactivationMl.ToString();
        this.NmDescentPauseMs = this.Helper.DescentPauseMs.ToString();
        this.NmDescentTimeMs = this.Helper.DescentTimeMs.ToString();
      }
      else
        this.DrpTiltingStation = this.noTiltingStation;
      // Clears the key flag when the checkbox ended up off, for example because no tilting key
      // exists.
      this.Key.UseTilitiongStation = this.Key.UseTilitiongStation && this.ChkbxUseTiltingStation;
    }
  }

  protected override void TypFelderVerfolgen()
  {
    this.Verfolge("chkbxUseTiltingStation", () => this.Key.UseTilitiongStation.ToString());
    this.DetailsVerfolgen();
  }

  partial void OnChkbxUseTiltingStationChanged(bool value)
  {
    // While loading, the key flag is left as stored, but visibility is still refreshed.
    if (!this.laden)
      this.Key.UseTilitiongStation = value;
    this.OnPropertyChanged("AbsenkSichtbar");
  }

  partial void OnDrpTiltingStationChanged(TiltingStation value)
  {
    if (this.laden || value == null)
      return;
    this.Kca.SetTiltingStation(value);
  }

  partial void OnChkbxDeactivationMlChanged(bool value)
  {
    if (this.laden)
      return;
    // Either toggle resets the amount to "0", which through OnNmDeactivationMlChanged also writes
    // 0 into the tilting key.
    this.NmDeactivationMl = "0";
  }

  partial void OnNmDeactivationMlChanged(string value)
  {
    if (this.laden || this.Kca.TiltingKey == null)
      return;
    // The text is parsed by Helper first, and the tilting key receives Helper's resulting Value,
    // not the raw string.
    this.Helper.DeactivationMl.SetValue(value);
    this.Kca.TiltingKey.DeactivationMl = this.Helper.DeactivationMl.Value;
  }

  partial void OnNmDescentTimeMsChanged(string value)
  {
    if (this.laden || this.Kca.TiltingKey == null)
      return;
    this.Helper.DescentTimeMs.SetValue(value);
    this.Kca.TiltingKey.DescentTimeMs = this.Helper.DescentTimeMs.Value;
  }

  partial void OnNmDescentPauseMsChanged(string value)
  {
    if (this.laden || this.Kca.TiltingKey == null)
      return;
    this.Helper.DescentPauseMs.SetValue(value);
    this.Kca.TiltingKey.DescentPauseMs = this.Helper.DescentPauseMs.Value;
  }
}
