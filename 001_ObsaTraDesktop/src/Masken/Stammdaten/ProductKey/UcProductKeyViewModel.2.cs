/*
 * Holds the bindable state of the product key form's action bar: a key number caption and tooltip,
 * previous and next commands with flags and tooltips, and duplicate, new, delete and exit commands
 * with captions. Every [ObservableProperty] field becomes a generated property that notifies on
 * change. All bool fields start false, and all strings and commands start null until assigned.
 */
using Avalonia.Media;
using Avalonia.Threading;
using ObsaTra.Desktop.Additional;
using ObsaTra.Desktop.Masken.Suche;
using ObsaTra.Gemeinsam.Datenbank.SchankAppLight;
using Newtonsoft.Json;
using ObsaTra.Gemeinsam.Datenbanken;
using ObsaTra.Gemeinsam.Wertebereiche;
using static ObsaTra.Gemeinsam.Wertebereiche.SmAbmessungen;
using ObsaTra.Desktop.Additional.Meldungen;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Model.Selektoren;
using ObsaTra.Desktop.Masken;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Gemeinsam.Datenbank.Dienste;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class UcProductKeyViewModel : ObservableObject
{
    [ObservableProperty]
    private string? _lblKeyNumber;

    [ObservableProperty]
    private string? _tipKeyNumber;

    /// <summary>
    /// Previous and next use synchronous IRelayCommand, while duplicate, new, delete and exit use
    /// IAsyncRelayCommand, whose execution returns a Task.
    /// </summary>
    [ObservableProperty]
    private IRelayCommand? _vorCommand;

    [ObservableProperty]
    private bool _prevAktiv;

    [ObservableProperty]
    private string? _tipPrevious;

    [ObservableProperty]
    private IRelayCommand? _weiterCommand;

    [ObservableProperty]
    private bool _nextAktiv;

    [ObservableProperty]
    private string? _tipNext;

    [ObservableProperty]
    private IAsyncRelayCommand? _duplizierenCommand;

    /// <summary>
    /// Like the new and delete flags, starts false and stays so until set.
    /// </summary>
    [ObservableProperty]
    private bool _duplicateSichtbar;

    [ObservableProperty]
    private string? _txtDuplicate;

    [ObservableProperty]
    private IAsyncRelayCommand? _neuCommand;

    [ObservableProperty]
    private bool _newSichtbar;

    [ObservableProperty]
    private string? _txtNew;

    [ObservableProperty]
    private IAsyncRelayCommand? _loeschenCommand;

    [ObservableProperty]
    private bool _deleteSichtbar;

    [ObservableProperty]
    private string? _txtDelete;

    [ObservableProperty]
    private IAsyncRelayCommand? _exitCommand;

    [ObservableProperty]
    private string? _txtExit;
}
