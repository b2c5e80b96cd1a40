/*
 * Code-behind for an Avalonia view that loads its markup and passes two button clicks on to the
 * view model in its DataContext, awaiting that view model's async commands; a click does nothing
 * unless the DataContext is a UcEmptyIndicatorViewModel.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcEmptyIndicatorView : MaskeView
{
    public UcEmptyIndicatorView()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Re-evaluated on every access through an `as` cast, so it yields null while the DataContext
    /// is unset or of another type.
    /// </summary>
    private UcEmptyIndicatorViewModel? Vm => this.DataContext as UcEmptyIndicatorViewModel;

    /// <summary>
    /// The event-handler signature forces async void, so nothing here catches an exception thrown
    /// by the awaited command.
    /// </summary>
    private async void CmdSetDefaultText_Click(object? sender, RoutedEventArgs e)
    {
        if (Vm != null)
        {
            await Vm.CmdSetDefaultTextAsync();
        }
    }

    private async void CmdAddValve_Click(object? sender, RoutedEventArgs e)
    {
        if (Vm != null)
        {
            await Vm.CmdAddValveAsync();
        }
    }

    /// <summary>
    /// These attributes let nullable analysis treat every listed control field as non-null after
    /// this call, although the body only loads the markup.
    /// </summary>
    [MemberNotNull(nameof(tlpGlobal))]
    [MemberNotNull(nameof(lblName))]
    [MemberNotNull(nameof(edtName))]
    [MemberNotNull(nameof(cmdSetDefaultText))]
    [MemberNotNull(nameof(lblModulNumbers))]
    [MemberNotNull(nameof(lblEmptyIndicatorCanNode))]
    [MemberNotNull(nameof(drpEmptyIndicatorCanNode))]
    [MemberNotNull(nameof(drpEmptyIndicatorCanNodeNumber))]
    [MemberNotNull(nameof(cmdNewCanTeilnehmer))]
    [MemberNotNull(nameof(lblShare))]
    [MemberNotNull(nameof(drpShare))]
    [MemberNotNull(nameof(lblShareInfo))]
    [MemberNotNull(nameof(lblShareModuleNr))]
    [MemberNotNull(nameof(edtShareModuleNr))]
    [MemberNotNull(nameof(lblShareBus))]
    [MemberNotNull(nameof(edtShareBusId))]
    [MemberNotNull(nameof(lblShareNumber))]
    [MemberNotNull(nameof(edtShareNumber))]
    [MemberNotNull(nameof(lblType))]
    [MemberNotNull(nameof(drpType))]
    [MemberNotNull(nameof(lblMode))]
    [MemberNotNull(nameof(drpMode))]
    [MemberNotNull(nameof(lblMinAmountMl))]
    [MemberNotNull(nameof(nmMinAmountMl))]
    [MemberNotNull(nameof(lblMinAmountMlInfo))]
    [MemberNotNull(nameof(lblState))]
    [MemberNotNull(nameof(chkbxState))]
    [MemberNotNull(nameof(lblValve))]
    [MemberNotNull(nameof(drpValve))]
    [MemberNotNull(nameof(cmdAddValve))]
    [MemberNotNull(nameof(dgvTaplayout))]
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
