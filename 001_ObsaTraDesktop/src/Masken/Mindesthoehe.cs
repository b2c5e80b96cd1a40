/*
 * Measures its child with at least Hoehe pixels of height. When the parent offers a finite height
 * below Hoehe, the shortfall is reported to the nearest SichtfeldFueller ancestor, which can then
 * measure again with more height. The child is measured with the larger of the offered height and
 * Hoehe.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.VisualTree;
using System;
namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Misst seinen Inhalt mit mindestens <see cref="Hoehe"/>. Steht weniger Höhe zur Verfügung,
/// wird der Fehlbetrag einem übergeordneten <see cref="SichtfeldFueller"/> gemeldet.
/// </summary>
public class Mindesthoehe : Decorator
{
    public static readonly StyledProperty<double> HoeheProperty = AvaloniaProperty.Register<Mindesthoehe, double>("Hoehe", 0.0, inherits: false, defaultBindingMode: BindingMode.OneWay, validate: null, coerce: null, enableDataValidation: false);

    public double Hoehe
    {
        get => GetValue(HoeheProperty);
        set => SetValue(HoeheProperty, value);
    }

    static Mindesthoehe()
    {
        Layoutable.AffectsMeasure<Mindesthoehe>(HoeheProperty);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        if (base.Child == null)
        {
            return new Size(0.0, Hoehe);
        }
        // Infinite height means no limit, so there is no shortfall to report; e.g. 300 offered
        // with Hoehe 400 reports 100.
        if (!double.IsInfinity(availableSize.Height) && availableSize.Height < Hoehe)
        {
            this.FindAncestorOfType<SichtfeldFueller>()?.MeldeFehlbetrag(Hoehe - availableSize.Height);
        }
        base.Child.Measure(new Size(availableSize.Width, Math.Max(availableSize.Height, Hoehe)));
        return new Size(base.Child.DesiredSize.Width, Math.Max(Hoehe, base.Child.DesiredSize.Height));
    }
}
