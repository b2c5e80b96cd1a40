/*
 * Declares the bindable display state of the CAN node view model: a collection of parameter rows
 * plus flags and strings for the DIP switch panel, the additional-parameters button and the module
 * number display. Each [ObservableProperty] field makes the CommunityToolkit source generator emit
 * a public property with a capitalised name that raises change notifications, so the view updates
 * when other parts of this partial class assign it. All strings start empty and all visibility
 * flags start false, so nothing shows until values are set.
 */
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Desktop.dbMethoden;
using ObsaTra.Desktop.Eigenschaften;
using ObsaTra.Desktop.Masken.Flaschentausch;
using ObsaTra.Desktop.Masken.Mainscreen;
using ObsaTra.Desktop.Masken.SystemComponents.Fassverwaltung;
using ObsaTra.Desktop.Masken.SystemComponents.Uart;
using ObsaTra.Desktop.Masken.SystemComponents.Uart.Events;
using ObsaTra.Model;
using ObsaTra.Model.Exceptions;
using ObsaTra.Model.Sys.Enumerations;
using ObsaTra.Model.Sys.ReliableUart.V4A;
using ObsaTra.Model.Sys.ReliableUart.V4A.Enumerations;
using ObsaTra.Model.Sys.Schank;
using ObsaTra.Model.Sys.Schank.Aktive_Nodes;
using ObsaTra.Model.Sys.Schank.Aktive_Nodes.Signalerfassungseinheit;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;

public partial class UcCanNodeViewModel
{
    //CAN-Teilnehmer Daten
    public ObservableCollection<ParameterZeile> ParameterZeilen { get; private set; } = new ObservableCollection<ParameterZeile>();

    //Anzeige UcCanNodeView
    [ObservableProperty]
    private bool switcherVisible = false;                                       //Die Switch-Anzeige ist am Anfang ausgeblendet
    /// <summary>
    /// Labels for DIP positions 1 and 2 of switches 1 and 2. The matching Info fields below hold a
    /// second text for each of the same four positions.
    /// </summary>
    [ObservableProperty]
    private string lblSw2Dip1 = string.Empty;
    [ObservableProperty]
    private string lblSw2Dip2 = string.Empty;
    [ObservableProperty]                                    
    private string lblSw1Dip1 = string.Empty;
    [ObservableProperty]
    private string lblSw1Dip2 = string.Empty;
    /// <summary>
    /// One string per switch, kept apart from that switch's DIP labels.
    /// </summary>
    [ObservableProperty]
    private string pbxSw2 = string.Empty;
    [ObservableProperty]
    private string pbxSw1 = string.Empty;
    [ObservableProperty]
    private string lblSw2Dip1Info = string.Empty;
    [ObservableProperty]
    private string lblSw2Dip2Info = string.Empty;
    [ObservableProperty]
    private string lblSw1Dip1Info = string.Empty;
    [ObservableProperty]
    private string lblSw1Dip2Info = string.Empty;

    //Parameter-Button - soll sichtbar sein, wenn der Node Parameter hat, die angezeigt und geändert werden sollen.
    [ObservableProperty]
    private bool btnAdditionalParamsVisible = false;
    /// <summary>
    /// Enabled is separate from visible, so the button can be shown but not clickable.
    /// </summary>
    [ObservableProperty]
    private bool btnAdditionalParamsEnabled = false;
    /// <summary>
    /// Tooltip and caption are plain observable strings, so they can change at runtime along with
    /// the node's parameters.
    /// </summary>
    [ObservableProperty]
    private string btnAdditionalParamsTooltip = string.Empty;
    [ObservableProperty]
    private string btnAdditionalParamsText = string.Empty;

    //Modulnummern
    [ObservableProperty]
    private string lblModulNumbers = string.Empty;                                          //Labelbeschriftung ggf. mit Auftrennung in die Einzelmodulnummern
    [ObservableProperty]
    private bool lblModulNumbersVisible = false;                                            //Bin am Anfang nicht sichtbar, bis etwas reinfliegt
    /// <summary>
    /// The panel flag is separate from the label flag above, so the panel and its label can be
    /// shown or hidden independently.
    /// </summary>
    [ObservableProperty]
    private bool pnlModulNrVisible = false;
    /// <summary>
    /// Tooltip and caption for the module number button, set at runtime like the parameter
    /// button's.
    /// </summary>
    [ObservableProperty]
    private string btnModulNrTooltip = string.Empty;
    [ObservableProperty]
    private string btnModulNrText = string.Empty;
}
