/*
 * Holds the bindable state of the CAN sensor view model: label texts, edit-field strings,
 * visibility and enable flags, and the selected items of three drop-downs. The ObservableProperty
 * attribute makes each partial property raise change notifications, so the bound view follows
 * every assignment. The choice lists are not stored here; each getter reads a collection held by
 * HOverview.I, so other bindings to those collections see the same items. Numeric entries such as
 * offset, hysteresis and calibration values are kept as strings, exactly as typed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using ObsaTra.Desktop.Verwaltungen;
using System.Collections.ObjectModel;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Desktop.Verwaltungen.Functions;
using ObsaTra.Desktop.Views;
using ObsaTra.Model;




namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcCanSensorViewModel : ObservableObject
{
    /// <summary>
    /// The constructor assigns nothing, so strings start as null, flags as false and selections as
    /// null. EdtTextMaxLength is the one exception.
    /// </summary>
    public UcCanSensorViewModel()
    {
    }

    [ObservableProperty] public partial bool DrpShareEnabled { get; set; }
    /// <summary>
    /// Expression-bodied, so each read returns whatever HOverview.I.mShareNumber refers to at that
    /// moment, not a reference captured at construction.
    /// </summary>
    public ObservableCollection<SelectorItem> ShareItems => HOverview.I.mShareNumber;
    [ObservableProperty] public partial SelectorItem DrpShare { get; set; }
    [ObservableProperty] public partial string LblShareInfo { get; set; }

    [ObservableProperty] public partial string LblNumber { get; set; }
    public ObservableCollection<SelectorItem> NumberItems => HOverview.I.mNumber;

    [ObservableProperty] public partial SelectorItem DrpNumber { get; set; }

    [ObservableProperty] public partial string LblShareModuleNr { get; set; }
    [ObservableProperty] public partial bool SubscribeFieldsVisible { get; set; }
    [ObservableProperty] public partial string EdtShareModuleNr { get; set; }

    [ObservableProperty] public partial string LblText { get; set; }
    [ObservableProperty] public partial string EdtText { get; set; }
    /// <summary>
    /// Starts at 512; being observable, a new limit reaches the view as soon as it is assigned.
    /// </summary>
    [ObservableProperty] public partial int EdtTextMaxLength { get; set; } = 512;

    [ObservableProperty] public partial string LblShareBus { get; set; }
    [ObservableProperty] public partial string EdtShareBusId { get; set; }

    [ObservableProperty] public partial string LblInfo { get; set; }
    [ObservableProperty] public partial string EdtInfo { get; set; }

    [ObservableProperty] public partial string LblShareNumber { get; set; }
    [ObservableProperty] public partial string EdtShareNumber { get; set; }

    [ObservableProperty] public partial string LblUnit { get; set; }
    [ObservableProperty] public partial string EdtUnit { get; set; }

    /// <summary>
    /// EdtOffsetUnits matches LMKName.OffsetUnits, index 1 of GetUcName, and EdtHysteresis matches
    /// index 2.
    /// </summary>
    [ObservableProperty] public partial string LblOffsetUnits { get; set; }
    [ObservableProperty] public partial string EdtOffsetUnits { get; set; }
    [ObservableProperty] public partial string LblOffsetMe { get; set; }

    [ObservableProperty] public partial string LblFormat { get; set; }
    /// <summary>
    /// Like the other choice lists, this is read from HOverview.I on every access.
    /// </summary>
    public ObservableCollection<SelectorItem> FormatItems => HOverview.I.mFormat;
    [ObservableProperty] public partial SelectorItem DrpFormat { get; set; }

    [ObservableProperty] public partial string LblHysteresis { get; set; }
    [ObservableProperty] public partial string EdtHysteresis { get; set; }
    [ObservableProperty] public partial string LblHysteresisMe { get; set; }

    [ObservableProperty] public partial bool BtnCalcHysteresisVisible { get; set; }

    [ObservableProperty] public partial bool CalPointVisible { get; set; }
    /// <summary>
    /// These eight strings line up with GetUcName indices 3 to 10, two per calibration point, raw
    /// before physical.
    /// </summary>
    [ObservableProperty] public partial string EdtCalPoint1Raw { get; set; }
    [ObservableProperty] public partial string EdtCalPoint1Phys { get; set; }

    [ObservableProperty] public partial string EdtCalPoint2Raw { get; set; }
    [ObservableProperty] public partial string EdtCalPoint2Phys { get; set; }

    [ObservableProperty] public partial string EdtCalPoint3Raw { get; set; }
    [ObservableProperty] public partial string EdtCalPoint3Phys { get; set; }

    [ObservableProperty] public partial string EdtCalPoint4Raw { get; set; }
    [ObservableProperty] public partial string EdtCalPoint4Phys { get; set; }

    /// <summary>
    /// This is an int, unlike the strings and flags around it.
    /// </summary>
    [ObservableProperty] public partial int WarnHigherSpalte { get; set; }
    [ObservableProperty] public partial string LblLimitWarnHigher { get; set; }
    [ObservableProperty] public partial bool WarnHigherVisible { get; set; }
}
