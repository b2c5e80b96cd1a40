/*
 * Holds the bindable state of the CAN node view model as fields marked with [ObservableProperty].
 * The CommunityToolkit.Mvvm source generator turns each field into a public property named without
 * the underscore and with a capital first letter (for example _bearbeitbar becomes Bearbeitbar),
 * and that property raises change notification when set. Writing a field directly skips that
 * notification. Most inputs come as a value field grouped with Visible or Enabled flags that show,
 * hide or lock the matching control.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.Helpers;
using ObsaTra.Helper;
using ObsaTra.Interfaces.HeltecDevices;
using ObsaTra.Model;
using ObsaTra.Model.Common;
using ObsaTra.Model.Data;
using ObsaTra.Model.Helpers;
using ObsaTra.Stammdaten;

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;

public partial class UcCanNodeViewModel : MaskeViewModel
{
    [ObservableProperty]
    private bool _bearbeitbar;

    /// <summary>
    /// Each selector holds its current choice as a SelectorItem and has its own Enabled flag.
    /// </summary>
    [ObservableProperty]
    private SelectorItem _drpCircuitBoardType;

    [ObservableProperty]
    private bool _circuitBoardTypeVisible;

    [ObservableProperty]
    private bool _drpCircuitBoardTypeEnabled;

    [ObservableProperty]
    private SelectorItem _drpCircuitBoard;

    [ObservableProperty]
    private bool _drpCircuitBoardEnabled;

    [ObservableProperty]
    private SelectorItem _drpAddress;

    [ObservableProperty]
    private bool _drpAddressEnabled;

    [ObservableProperty]
    private string _edtDescription;

    [ObservableProperty]
    private int _edtDescriptionMaxLength;

    [ObservableProperty]
    private bool _chkIsTerminated;

    [ObservableProperty]
    private string _chkIsTerminatedText;

    [ObservableProperty]
    private bool _chkIsTerminatedEnabled;

    [ObservableProperty]
    private bool _chkAutoCleaning;

    [ObservableProperty]
    private bool _autoCleaningVisible;

    [ObservableProperty]
    private bool _autoCleaningEnabled;

    [ObservableProperty]
    private LockDisplayLock _drpDisplaysAndMainLocks;

    [ObservableProperty]
    private bool _locksVisible;

    [ObservableProperty]
    private string _lblDisplaysAndMainLocks;

    [ObservableProperty]
    private bool _chkNodeActive;

    [ObservableProperty]
    private SelectorItem _drpTapPool;

    [ObservableProperty]
    private bool _tapPoolVisible;

    [ObservableProperty]
    private bool _maxCleanerVisible;

    [ObservableProperty]
    private bool _btnEdtMaxCleanerEnabled;

    [ObservableProperty]
    private bool _fillContainerEnabled;

    /// <summary>
    /// Being nullable, this field and the other decimal? inputs below can hold no value at all,
    /// unlike the plain decimal bounds FillContainerMin and FillContainerMax.
    /// </summary>
    [ObservableProperty]
    private decimal? _edtFillContainerLiters;

    [ObservableProperty]
    private decimal _fillContainerMin;

    [ObservableProperty]
    private decimal _fillContainerMax;

    [ObservableProperty]
    private bool _baseLoadVisible;

    [ObservableProperty]
    private decimal? _edtBaseLoadNumber;

    [ObservableProperty]
    private decimal? _edtMaxAllowedActive;

    [ObservableProperty]
    private decimal? _edtWaitFirstSwitchingSeconds;

    [ObservableProperty]
    private decimal? _edtWaitFurtherSwitchingSeconds;
}
