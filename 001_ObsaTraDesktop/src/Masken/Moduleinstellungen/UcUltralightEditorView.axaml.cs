/*
 * Runs a canvas editor where button tiles can be placed, moved, resized and removed by pointer.
 * When the data context changes, the view subscribes to the view model's redraw event and rebuilds
 * the grid cells and visible buttons as absolutely positioned children. The press, move and
 * release handlers share drag state (zug, groesse, versatz, weg), so a press must start each drag.
 * On release an existing button's geometry goes back to the view model, while a tile without an
 * EditorTaste tag either becomes a new button or clears the active one.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using ObsaTra.Desktop.Masken.Stammdaten.Tasten;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen;

public partial class UcUltralightEditorView : MaskeView
{
    /// <summary>
    /// Canvas position the dock tile is put back to after each release.
    /// </summary>
    private const double DropLeft = 168d;
    private const double DropTop = 347d;

    public UcUltralightEditorView()
    {
        InitializeComponent();
        // Only this dock tile is hooked up here; the tiles built in AnzeigeAufbauen get their
        // handlers as they are created.
        var drop = this.FindControl<TastenKachel>("taltanorButtonDrop");
        if (drop != null)
            Anmelden(drop);
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Detaching from the old view model first stops a replaced data context from still
        // redrawing this view.
        if (vm != null) vm.AnzeigeNeu -= AnzeigeAufbauen;
        vm = DataContext as UcUltralightEditorViewModel;
        if (vm != null)
        {
            vm.AnzeigeNeu += AnzeigeAufbauen;
            AnzeigeAufbauen();
        }
    }

    private static readonly IBrush RasterFarbe = new SolidColorBrush(Color.FromRgb(30, 30, 30));
    private static readonly IBrush RasterRahmen = new SolidColorBrush(Color.FromRgb(100, 100, 100));

    private UcUltralightEditorViewModel? vm;

    private Canvas? Screen => this.FindControl<Canvas>("pnlScreen");

    private void AnzeigeAufbauen()
    {
        var screen = Screen;
        if (screen == null || vm == null) return;

        // Each redraw removes every child and rebuilds the whole canvas from the view model's
        // lists.
        screen.Children.Clear();

        // Das Raster des Layoutseiten-Formats
        foreach (var (x, y, w, h) in vm.RasterFelder)
        {
            var feld = new Border
            {
                Width = w,
                Height = h,
                Background = RasterFarbe,
                BorderBrush = RasterRahmen,
                BorderThickness = new Thickness(1),
            };
            Canvas.SetLeft(feld, x);
            Canvas.SetTop(feld, y);
            screen.Children.Add(feld);
        }

        // Die Tasten
        foreach (var t in vm.Tasten)
        {
            // Hidden buttons get no tile, so they cannot be dragged.
            if (!t.Sichtbar) continue;
            var kachel = new TastenKachel
            {
                EditorModus = true,
                Hintergrund = Avalonia.Media.Brushes.Black,
                Darstellung = t.Darstellung,
                IstAktiv = t.Aktiv,
                Width = t.W,
                Height = t.H,
                Tag = t,
            };
            Canvas.SetLeft(kachel, t.X);
            Canvas.SetTop(kachel, t.Y);
            Anmelden(kachel);
            screen.Children.Add(kachel);
        }
    }

    private void Anmelden(TastenKachel kachel)
    {
        kachel.PointerPressed += Gedrueckt;
        kachel.PointerMoved += Bewegt;
        kachel.PointerReleased += Losgelassen;
    }

    private TastenKachel? zug;
    private bool groesse;
    private Point versatz;
    private bool weg;

    private static readonly Cursor Hand = new(StandardCursorType.Hand);
    private static readonly Cursor Ecke = new(StandardCursorType.BottomRightCorner);
    private static readonly Cursor Weg = new(StandardCursorType.No);

    /// <summary>9 Pixel in der rechten unteren Ecke ziehen die Größe.</summary>
    private static bool InEcke(TastenKachel k, Point p)
        => p.X > k.Bounds.Width - 9 && p.Y > k.Bounds.Height - 9;

    private void Gedrueckt(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not TastenKachel kachel ||
            kachel.Parent is not Canvas screen ||
            !e.GetCurrentPoint(kachel).Properties.IsLeftButtonPressed || !IsEffectivelyEnabled)
            return;

        // Move and release act only when their sender is the tile stored here.
        zug = kachel;
        groesse = InEcke(kachel, e.GetPosition(kachel));
        weg = false;
        var c = e.GetPosition(screen);
        // Offset from the pointer to the tile's corner, so the tile does not jump under the
        // pointer. For example, a tile at (100,50) pressed at (110,60) gives (-10,-10).
        versatz = new Point(Canvas.GetLeft(kachel) - c.X, Canvas.GetTop(kachel) - c.Y);
        // Capture keeps move and release events coming to this tile even after the pointer leaves
        // it.
        e.Pointer.Capture(kachel);
        e.Handled = true;
    }

    private void Bewegt(object? sender, PointerEventArgs e)
    {
        if (sender is not TastenKachel kachel) return;
        if (zug != kachel)
        {
            // Nur den Cursor anpassen, nichts ziehen.
            kachel.Cursor = InEcke(kachel, e.GetPosition(kachel)) ? Ecke : Hand;
            return;
        }

        if (groesse)
        {
            var e2 = e.GetPosition(kachel);
            // Size follows the pointer relative to the tile's top-left corner, clamped to 1 so it
            // never reaches zero or below.
            kachel.Width = Math.Max(1, e2.X);
            kachel.Height = Math.Max(1, e2.Y);
            return;
        }

        if (kachel.Parent is not Canvas screen) return;

        var c = e.GetPosition(screen);
        // With the offset (-10,-10), a pointer at (200,120) puts the tile at (190,110).
        var x = c.X + versatz.X;
        var y = c.Y + versatz.Y;
        Canvas.SetLeft(kachel, x);
        Canvas.SetTop(kachel, y);

        // Ganz aus dem Bereich gezogen: die Taste wird beim Loslassen gelöscht.
        weg = kachel.Tag is EditorTaste
           && (x + kachel.Width < 0 || y + kachel.Height < 0);
        // Weg is recomputed on every move, so dragging back in clears it. For example, x = -80
        // with width 60 gives a right edge of -20 and flags the tile.
        kachel.Cursor = weg ? Weg : Hand;
    }

    private void Losgelassen(object? sender, PointerReleasedEventArgs e)
    {
        // Releases without a matching press are ignored.
        if (sender is not TastenKachel kachel || zug != kachel) return;

        zug = null;
        e.Pointer.Capture(null);
        kachel.Cursor = Hand;
        e.Handled = true;

        if (vm == null) return;

        if (kachel.Tag is EditorTaste taste)
        {
            // The casts truncate fractional positions and sizes toward zero.
            taste.X = (int)Canvas.GetLeft(kachel);
            taste.Y = (int)Canvas.GetTop(kachel);
            taste.W = (int)kachel.Width;
            taste.H = (int)kachel.Height;
            taste.DeleteMe = weg;
            vm.TasteLosgelassen(taste);
            return;
        }

        // Eine neue Taste: Vom Dock aus in den Bereich gezogen – oder bloß berührt.
        var screen = Screen;
        // The end position is read before the tile is moved back to the dock. TranslatePoint
        // yields null when the two visuals share no transform.
        var ende = screen != null
            ? kachel.TranslatePoint(new Point(0, 0), screen)
            : null;

        // Zurück an die Ausgangsposition im Dock.
        var breite = kachel.Width;
        var hoehe = kachel.Height;
        Canvas.SetLeft(kachel, DropLeft);
        Canvas.SetTop(kachel, DropTop);

        // A new button is created only if the top-left corner landed at non-negative canvas
        // coordinates on a visible canvas. For example, (-5,40) counts as outside.
        if (ende is { } p && p.X >= 0 && p.Y >= 0
         && screen != null && screen.IsVisible)
        {
            vm.NeueTasteAblegen((int)p.X, (int)p.Y, (int)breite, (int)hoehe);
        }
        else
        {
            // Außerhalb abgelegt – keine Taste ist mehr aktiv.
            vm.TasteAktiv(null);
        }
    }

    private async void BtnApplyToModuls_Click(object? sender, RoutedEventArgs e)
    {
        // Does nothing while no view model is set.
        if (vm != null) await vm.BtnApplyToModulsAsync();
    }
}
