/*
 * Code-behind for a user-group screen that passes button clicks and time-spinner events to the
 * UcUserGroupViewModel in DataContext. Each handler does nothing when DataContext is missing or of
 * another type. Time fields are strings stepped by one minute, wrapping around midnight.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

#pragma warning disable CS0168, CS0649, CA1304, CA1707, CA1852, CA2251

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcUserGroupView : MaskeView
{
    public UcUserGroupView()
    {
        InitializeComponent();
    }
    private UcUserGroupViewModel? Vm => this.DataContext as UcUserGroupViewModel;

    private async void ForAll_Click(object? sender, RoutedEventArgs e)
    {
        if (this.Vm != null)
        {
            if (sender is Button button && button.Tag is string tag)
            {
                // The button's Tag must hold an integer string, because int.Parse throws on
                // anything else.
                await this.Vm.SetLockGroupAsync(int.Parse(tag));
            }
        }
    }
    private void Add_Click(object? sender, RoutedEventArgs e)
    {
        Vm?.BtnAddEntry();
    }
    private void Loeschen_Click(object? sender, RoutedEventArgs e)
    {
        if (this.Vm != null)
        {
            if (((Control?)sender)?.DataContext is HappyHourZeile hhz)
            {
                // The row is located through its own DataContext and passed by index, and IndexOf
                // returns -1 if the row is no longer in the list.
                Vm.HappyHourLoeschen(Vm.HappyHourZeilen.IndexOf(hhz));
            }
        }
    }
    private static string Spinne(string text, SpinDirection d)
    {
        // Text that cannot be parsed starts from zero.
        TimeSpan dat = TimeSpan.TryParse(text, out TimeSpan ts) ? ts : TimeSpan.Zero;
        dat = dat.Add(TimeSpan.FromMinutes(d == SpinDirection.Increase ? 1 : -1));
        // Decreasing 00:00:00 gives minus one minute, which wraps to 23:59:00.
        if (dat < TimeSpan.Zero) dat = dat + TimeSpan.FromDays(1);
        // Increasing 23:59:00 reaches a full day, which wraps to 00:00:00.
        if (dat >= TimeSpan.FromDays(1)) dat = dat - TimeSpan.FromDays(1);
        return dat.ToString(@"hh\:mm\:ss");
    }
    private void ZeitAb_Spin(object? sender, SpinEventArgs e)
    {
        if (Vm != null) Vm.DtpkTimeEnabled = Spinne(Vm.DtpkTimeEnabled, e.Direction);
    }
    private void ZeitBis_Spin(object? sender, SpinEventArgs e)
    {
        if (Vm != null) Vm.DtpkTimeDisabled = Spinne(Vm.DtpkTimeDisabled, e.Direction);
    }
}
