using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using System;
namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Gibt seinem Inhalt die Höhe des Sichtfeldes eines übergeordneten ScrollViewer als minimale
/// Vorgabe frei, damit dessen Inhalte den sichtbaren Raum füllen.
///
/// Meldet ein untergeordneter Mindesthoehe-Dekorator einen Fehlbetrag, wird der Inhalt mit
/// entsprechend größerer Höhe ein zweites Mal gemessen.
/// </summary>
public class SichtfeldFueller : Decorator
{
    public static readonly StyledProperty<double> SichtfeldProperty = AvaloniaProperty.Register<SichtfeldFueller, double>("Sichtfeld", 0.0, inherits: false, defaultBindingMode: BindingMode.OneWay, validate: null, coerce: null, enableDataValidation: false);

    private double fehlbetrag;

    public double Sichtfeld
    {
        get => GetValue(SichtfeldProperty);
        set => SetValue(SichtfeldProperty, value);
    }

    static SichtfeldFueller()
    {
        Layoutable.AffectsMeasure<SichtfeldFueller>(SichtfeldProperty);
    }

    public static void Anbinden(ScrollViewer roller, SichtfeldFueller fueller)
    {
        // The current height is taken at once, because the handler below only fires on later
        // viewport changes.
        fueller.Sichtfeld = roller.Viewport.Height;
        roller.PropertyChanged += delegate (object _, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property == ScrollViewer.ViewportProperty)
            {
                fueller.Sichtfeld = roller.Viewport.Height;
            }
        };
    }

    internal void MeldeFehlbetrag(double pixel)
    {
        // Several decorators may report; the largest shortfall wins, e.g. reports of 40 and 70
        // keep 70.
        fehlbetrag = Math.Max(fehlbetrag, pixel);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        if (base.Child == null)
        {
            return default(Size);
        }
        // Inside a ScrollViewer the height is unbounded, so the viewport height becomes the target
        // instead.
        double hoehe = (double.IsInfinity(availableSize.Height) ? Sichtfeld : availableSize.Height);
        // Reset before measuring, so only reports from this pass count.
        fehlbetrag = 0.0;
        base.Child.Measure(new Size(availableSize.Width, hoehe));
        // A second pass runs only when a decorator fell short, e.g. viewport 500 and shortfall 120
        // measures again with 620.
        if (fehlbetrag > 0.0)
        {
            hoehe += fehlbetrag;
            base.Child.Measure(new Size(availableSize.Width, hoehe));
        }
        // The result never drops below the target height, so the content fills the visible area.
        return new Size(base.Child.DesiredSize.Width, Math.Max(hoehe, base.Child.DesiredSize.Height));
    }
}
