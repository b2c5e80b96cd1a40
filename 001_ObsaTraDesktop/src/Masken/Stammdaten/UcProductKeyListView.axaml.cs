/*
 * Scrolls the product-key list while something is dragged near its top or bottom edge, and hands
 * filter actions to the view model on focus, empty-area clicks and the cancel key.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using ObsaTra.Desktop.Menue;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcProductKeyListView : MaskeView
{
    private const int EdgeMargin = 40;
    private const int BaseStep = 6;
    private const int MaxStep = 48;
    private const int StepIntervalMs = 40;
    private int letzterSchritt;

    public UcProductKeyListView()
    {
        InitializeComponent();

        ScrollViewer pnlViews = this.FindControl<ScrollViewer>(nameof(pnlViews))!;

        // Passing true for handled events keeps auto-scroll working even when a child control has
        // already marked the drag-over event handled.
        pnlViews.AddHandler(DragDrop.DragOverEvent, (_, e) => { MitScrollen(pnlViews, e); }, RoutingStrategies.Tunnel | RoutingStrategies.Bubble, true);
    }

    private void MitScrollen(ScrollViewer sv, DragEventArgs e)
    {
        int nun = Environment.TickCount;
        // Allows at most one scroll step every 40 ms.
        if (nun - letzterSchritt < StepIntervalMs) { return; }

        double y = e.GetPosition(sv).Y;
        double naa = EdgeMargin - y;
        double naw = y - (sv.Bounds.Height - EdgeMargin);
        // The step grows with depth into the edge band and is capped at 48; for example, y = 10
        // gives naa = 30, so the step is -(6 + 15) = -21.
        int schritt = naa > 0 ? -Math.Min(MaxStep, BaseStep + (int)naa / 2) :
                      naw > 0 ?  Math.Min(MaxStep, BaseStep + (int)naw / 2) :
                                 0;

        if (schritt != 0)
        {
            // The time is stamped only after a real step, so hovering mid-list never delays the
            // first edge scroll.
            letzterSchritt = nun;
            sv.Offset = new Avalonia.Vector(sv.Offset.X, Math.Max(0, sv.Offset.Y + schritt));
        }
    }

    private void Lupe_Click(object? sender, RoutedEventArgs e)
    {
        this.FindControl<TextBox>(nameof(tbFilterKeys))?.Focus();
    }

    private void Suche_GotFocus(object? sender, GotFocusEventArgs e)
    {
        (DataContext as UcProductKeyListViewModel)?.SetFilterVisible();
    }

    private void Leerklick(object? sender, PointerPressedEventArgs e)
    {
        // Reacts only to presses on empty space, not on list items.
        if (e.Source == sender || e.Source is ItemsControl || e.Source is Avalonia.Controls.Presenters.ScrollContentPresenter)
        {
            (DataContext as UcProductKeyListViewModel)?.SetFilterVisible();
        }
    }

    private void Suche_KeyDown(object? sender, KeyEventArgs e)
    {
        // The cancel shortcut clears the filter text.
        if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen) && DataContext is UcProductKeyListViewModel vm)
        { vm.TbFilterKeys = string.Empty; }
    }
}
