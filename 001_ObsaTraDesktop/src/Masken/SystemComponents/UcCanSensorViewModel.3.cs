/*
 * This part of the CAN sensor view model turns row counters into label identifiers and opens a
 * help window. GetLMKName covers two text rows and GetUcName eleven unit, offset, hysteresis and
 * calibration rows. For any index outside its range, negative or too large, each returns
 * LMKName.Undef rather than throwing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Controls.Shapes;
using Avalonia.Controls;
using ObsaTra.Desktop.Views;
using System.Data.Common;
using Avalonia.Media;
using ObsaTra.Desktop.Dialogs;
using Avalonia.Layout;
using ObsaTra.Desktop.Verwaltungen.Functions;
using ObsaTra.Desktop.Services.Tcp;
using PinDefinitionEnumeration;
using ObsaTra.MeasurementEqu.Pins;
using ObsaTra.Desktop.Verwaltungen;
using ObsaTra.Model;
using ObsaTra.Desktop.Dialogs.Sensors;
using static ObsaTra.Desktop.Masken.LMKLabel;
using static ObsaTra.MeasurementEqu.Pins.PIN_DEF;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcCanSensorViewModel : ObservableObject
{
    private LMKName GetLMKName(int iCtr)
    {
        switch (iCtr)
        {
            case 0:
                return LMKName.Text;
            case 1:
                return LMKName.Info;
        }
        return LMKName.Undef;
    }

    /// <summary>
    /// Indices 3 to 10 step through four calibration points, raw value first: 5 gives CalPoint2Raw
    /// and 6 gives CalPoint2Phys, so odd indices are raw and even ones physical.
    /// </summary>
    private LMKName GetUcName(int iCtr)
    {
        switch (iCtr)
        {
            case 0:
                return LMKName.Unit;
            case 1:
                return LMKName.OffsetUnits;
            case 2:
                return LMKName.Hysteresis;
            case 3:
                return LMKName.CalPoint1Raw;
            case 4:
                return LMKName.CalPoint1Phys;
            case 5:
                return LMKName.CalPoint2Raw;
            case 6:
                return LMKName.CalPoint2Phys;
            case 7:
                return LMKName.CalPoint3Raw;
            case 8:
                return LMKName.CalPoint3Phys;
            case 9:
                return LMKName.CalPoint4Raw;
            case 10:
                return LMKName.CalPoint4Phys;
        }
        return LMKName.Undef;
    }

    /// <summary>
    /// The RelayCommand attribute exposes this method as a bindable command. Show opens the help
    /// window without blocking, so each invocation creates another window.
    /// </summary>
    [RelayCommand]
    public async void BtnCanHelpAsync()
    {
        new DlgHelp().Show();
    }
}
