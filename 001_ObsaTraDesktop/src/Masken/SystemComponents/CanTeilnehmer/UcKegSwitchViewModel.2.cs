/*
 * Supplies the rows of the main keg switch parameter display. Each parameter pairs a fixed caption
 * from Eigenschaften.FeldMarken with an observable value string, and some rows also have a unit
 * field. Captions are get-only and set at construction, while values change through generated
 * properties that notify the view. Only the pressure threshold unit field is observable; the other
 * unit fields are get-only and start empty.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Model.Sys.Schank.Aktive_Nodes;

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;

//Hilfsklasse, um die Anzeige des Main KEG Switch2 Parameters dynamisch anzeigen zu können
public partial class UcKegSwitchViewModel : ObservableObject
{
    public string LblFeedLines { get; } = Eigenschaften.FeldMarken.Lbl__Common_lblFeedLines;
    [ObservableProperty]
    private string nmFeedLines = string.Empty;
    public string LblFeedLinesMe { get; } = string.Empty;
    public string LblMaxAllowedActiveKegs { get; } = Eigenschaften.FeldMarken.Lbl__Common_lblMaxAllowedActiveKegs;
    [ObservableProperty]
    private string nmMaxAllowedActiveKegs = string.Empty;
    public string LblMaxAllowedActiveKegsMe { get; } = string.Empty;
    public string LblPressureSensorSwitchingThreshold { get; } = Eigenschaften.FeldMarken.Lbl__Common_lblPressureSensorSwitchingThreshold;
    [ObservableProperty]
    private string nmPressureSensorSwitchingThreshold = string.Empty;
    /// <summary>
    /// Unlike the other unit fields, this one raises change notifications, so its text can be
    /// updated after construction.
    /// </summary>
    [ObservableProperty]
    private string lblPressureSensorSwitchingThresholdMe = string.Empty;
    public string LblPressureBuildUpMaxWaitTimeSeconds10 { get; } = Eigenschaften.FeldMarken.Lbl__Common_lblPressureBuildUpMaxWaitTimeSeconds10;
    [ObservableProperty]
    private string nmPressureBuildUpMaxWaitTimeSeconds10 = string.Empty;
}
