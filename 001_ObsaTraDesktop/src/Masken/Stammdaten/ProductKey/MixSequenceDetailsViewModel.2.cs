/*
 * Holds the bindable state of the mix sequence detail form: a header with a type selector, then
 * rows that each pair a caption, a show flag, a value held as text and, for some rows, a command.
 * Each [ObservableProperty] field makes the CommunityToolkit generator emit a public property,
 * named without the underscore and with a capital first letter, that raises PropertyChanged when
 * set. The view binds to those generated properties, not to the fields. Nothing here reads or
 * writes the fields beyond their initial values.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.Additional;
using ObsaTra.Desktop.Additional.Meldungen;
using ObsaTra.Gemeinsam.Classes;
using ObsaTra.Gemeinsam.Datenbank;
using ObsaTra.Gemeinsam.Datenbank.SchankAppLight;
using ObsaTra.Gemeinsam.Datenbanken;
using ObsaTra.Gemeinsam.Extern;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Threading;
using ObsaTra.Desktop.Masken.Suche;
using ObsaTra.Gemeinsam.SalzNeuGutEntwickeln.Model;
using ObsaTra.Model;
using ObsaTra.Model.Selektoren;
using ObsaTra.Gemeinsam.Datenbank.Dienste;
using ObsaTra.Gemeinsam.Kanister;
using ObsaTra.Gemeinsam.Wertebereiche;
using static ObsaTra.Gemeinsam.Wertebereiche.SmAbmessungen;
using ObsaTra.Gemeinsam.Datenbanken.TabellenAdditional;
using Parameter = ObsaTra.Gemeinsam.Datenbank.SchankAppLight.Parameter;
using Material = ObsaTra.Model.Selektoren.SaSchankmaterial;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class MixSequenceDetailsViewModel : ObservableObject
{
    #region Kopf

    /// <summary>
    /// Starts false, so the header flag stays off until something sets KopfSichtbar.
    /// </summary>
    [ObservableProperty]
    private bool _kopfSichtbar;

    [ObservableProperty]
    private string? _kopf1;

    [ObservableProperty]
    private string? _kopf2;

    [ObservableProperty]
    private string? _kopf3;

    [ObservableProperty]
    private string? _kopfRechts;

    /// <summary>
    /// Only caption given preset text; every other caption stays null, which shows as empty, until
    /// assigned.
    /// </summary>
    [ObservableProperty]
    private string? _lblMixSequenceType = "Mix sequence type:";

    [ObservableProperty]
    private bool _zeigeTyp;

    [ObservableProperty]
    private IRelayCommand? _typeAendernCommand;

    /// <summary>
    /// Supplies the choices, while DrpMixSequenceType holds the current selection.
    /// </summary>
    [ObservableProperty]
    private List<SelectorItem>? _typItems;

    [ObservableProperty]
    private SelectorItem? _drpMixSequenceType;

    #endregion Kopf

    #region 50% statt 60ml

    [ObservableProperty]
    private string? _lblValve;

    [ObservableProperty]
    private bool _zeigeHauptprodukt;

    /// <summary>
    /// Synchronous command, unlike VentilBearbeitenCommand, which is an IAsyncRelayCommand whose
    /// execution returns a Task.
    /// </summary>
    [ObservableProperty]
    private IRelayCommand? _ventilAendernCommand;

    [ObservableProperty]
    private List<SelectorItem>? _ventilItems;

    [ObservableProperty]
    private SelectorItem? _drpTapLayout;

    [ObservableProperty]
    private IAsyncRelayCommand? _ventilBearbeitenCommand;
    #endregion 50% statt 60ml

    #region 6cl

    [ObservableProperty]
    private string? _lblStepAmount;

    /// <summary>
    /// Starts true, as do the flags for the rinse, pump power and pause rows and the foam checkbox,
    /// whereas ZeigeTyp and ZeigeHauptprodukt start false.
    /// </summary>
    [ObservableProperty]
    private bool _zeigeSchrittmenge = true;

    /// <summary>
    /// Kept as a string, so incomplete or non-numeric input is stored as typed; no parsing happens
    /// here.
    /// </summary>
    [ObservableProperty]
    private string? _nmStepAmount;

    [ObservableProperty]
    private string? _lblMl;

    [ObservableProperty]
    private IRelayCommand? _schrittmengeZuruecksetzenCommand;

    #endregion 6cl

    #region 5cl

    [ObservableProperty]
    private string? _lblRinseAmount;

    [ObservableProperty]
    private string? _nmRinseAmount;

    [ObservableProperty]
    private bool _zeigeBeimischung = true;

    #endregion 5cl

    #region "Pumpenleistung (%):"

    [ObservableProperty]
    private string? _lblPumpPowerPercent;

    [ObservableProperty]
    private bool _zeigePumpenleistung = true;

    [ObservableProperty]
    private string? _nmPumpPowerPercent;

    [ObservableProperty]
    private IRelayCommand? _pumpenleistungZuruecksetzenCommand;

    #endregion "Pumpenleistung (%):"

    #region "Pause:"

    [ObservableProperty]
    private string? _lblPause;

    [ObservableProperty]
    private bool _zeigePause = true;

    [ObservableProperty]
    private string? _nmPause;

    [ObservableProperty]
    private string? _lblSeconds;

    #endregion "Pause:"

    #region chkFoamInterval

    [ObservableProperty]
    private string? _chkFoamText;

    /// <summary>
    /// Starts checked; NmFoamInterval holds the interval text that goes with it.
    /// </summary>
    [ObservableProperty]
    private bool _chkbxFoamInterval = true;

    [ObservableProperty]
    private string? _nmFoamInterval;

    [ObservableProperty]
    private string? _lblMsek;

    #endregion chkFoamInterval
}
