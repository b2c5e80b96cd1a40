/*
 * Part of the CAN node view model that holds bindable state for the pressure and drain settings,
 * the keg and barrel line options, the display text lines and the device identity fields. The
 * CommunityToolkit generator turns each field into a public property that raises change
 * notifications. The partial hooks below react when the user edits three of these values. Editing
 * the emergency pressure or the drain time rescans the setpoint limits and then recalculates the
 * application-dependent parameters. Checking the poti option runs its click handler.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Desktop.Elemente;
using ObsaTra.Desktop.Helper;
using ObsaTra.Desktop.Library;
using ObsaTra.Model;
using ObsaTra.Model.BussinessObjektes.Systemverwaltung;
using ObsaTra.Model.Enumerations;

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;

public partial class UcCanNodeViewModel : MaskeViewModel
{
    #region //Observable Members
    /// <summary>
    /// Nullable, so an empty numeric input is held as null rather than as a number.
    /// </summary>
    [ObservableProperty] private decimal? _edtEmergencySetPressurePercent;
    [ObservableProperty] private decimal? _edtDrainTimeSeconds;
    [ObservableProperty] private bool _chkPressureSensorThresholdViaPoti;
    [ObservableProperty] private bool _chkViaPotiEnabled;
    [ObservableProperty] private bool _btnPressureThresholdEnabled;
    [ObservableProperty] private string _btnPressureThresholdText;
    [ObservableProperty] private bool _fwLineVisible;
    [ObservableProperty] private bool _fwPanelEnabled;
    [ObservableProperty] private bool _fwFelderEnabled;
    [ObservableProperty] private bool _kegTypeVisible;
    [ObservableProperty] private int _kegTypeIndex;
    [ObservableProperty] private bool _kegTypeEnabled;
    [ObservableProperty] private bool _chkBarrelLine;
    [ObservableProperty] private bool _chkBarrelLineEnabled;
    [ObservableProperty] private bool _barrelLineFieldsVisible;
    [ObservableProperty] private bool _barrelLineFieldsEnabled;
    [ObservableProperty] private string _edtBarrelLineDescription;
    [ObservableProperty] private decimal? _edtBarrelLineCount;
    [ObservableProperty] private bool _kegButtonsVisible;
    [ObservableProperty] private bool _chkEdtUmschaltdruck;
    [ObservableProperty] private bool _chkEdtUmschaltdruckEnabled;
    [ObservableProperty] private bool _btnEdtUmschaltdruckEnabled;
    [ObservableProperty] private string _btnEdtUmschaltdruckText;
    [ObservableProperty] private bool _displaySettingsVisible;
    [ObservableProperty] private SelectorItem _drpKeyMode;
    [ObservableProperty] private string _edtZeile1;
    [ObservableProperty] private string _edtZeile2;
    [ObservableProperty] private string _edtZeile3;
    /// <summary>
    /// The length limits for the display text lines are properties so that the view can bind them.
    /// </summary>
    [ObservableProperty] private int _zeile1MaxLength;
    [ObservableProperty] private int _zeileKurzMaxLength;
    [ObservableProperty] private string _edtProductCode;
    [ObservableProperty] private bool _productCodeWarnung;
    [ObservableProperty] private string _edtRevisionNumber;
    [ObservableProperty] private string _edtSerialNumber;
    #endregion

    /// <summary>
    /// The generated setter calls this only after it has stored a value that differs from the old
    /// one, so the field already holds value here.
    /// </summary>
    partial void OnEdtEmergencySetPressurePercentChanged(decimal? value)
    {
        // Limits are scanned first, and then the dependent parameters are recalculated with the
        // argument 10. The drain time hook follows the same order.
        ScanSollwerteLimits();
        if(this._edtEmergencySetPressurePercent != null || this._edtEmergencySetPressurePercent % 10 != 0)
            CalculateAppDependentParameters(10);
    }

    partial void OnEdtDrainTimeSecondsChanged(decimal? value)
    {
        ScanSollwerteLimits();
        if (this._edtDrainTimeSeconds != null || this._edtDrainTimeSeconds % 10 != 0)
            CalculateAppDependentParameters(10);
    }

    /// <summary>
    /// Reacts only when the box becomes checked. Unchecking it triggers nothing here.
    /// </summary>
    partial void OnChkPressureSensorThresholdViaPotiChanged(bool value)
    {
        if (value)
            OnChkOpenPressureSensorViaPotiClick();
    }
}
