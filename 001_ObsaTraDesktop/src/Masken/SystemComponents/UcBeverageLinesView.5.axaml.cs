/*
 * Provides the cell templates for this grid view and a converter that turns an item into its
 * display text. Each template is a factory that builds a new Border per cell, with its background
 * bound to one slot of the row's ZellHintergruende and one child control. The text cell reads slot
 * 11 and the delete cell slot 12. The image cell reads slot 13.
 */
using System;
using System.Globalization;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;

using ObsaTra.Desktop.Menue;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcBeverageLinesView : MaskeView
{
    #region Zellvorlagen

    // Textzelle: Hintergrund, Text und Vordergrund aus Spalte 11, dazu ein Tooltip
    static readonly FuncDataTemplate<object> TextZelleTemplate = new((_, _) =>
    {
        var border = new Border();
        // Because these paths have no Source, they resolve against the row object that becomes the
        // cell's DataContext.
        border.Bind(Border.BackgroundProperty, new Binding("ZellHintergruende[11]"));
        border.Bind(ToolTip.TipProperty, new Binding("ToolTipText"));

        var textBlock = new TextBlock();
        border.Child = textBlock;
        textBlock.Bind(TextBlock.TextProperty, new Binding("ZellTexte[11]"));
        textBlock.Bind(TextBlock.ForegroundProperty, new Binding("ZellVordergruende[11]"));
        textBlock.HorizontalAlignment = HorizontalAlignment.Center;
        textBlock.VerticalAlignment = VerticalAlignment.Center;
        textBlock.Margin = new Thickness(3, 0, 3, 0);

        return border;
    });

    // Loeschen-Zelle: Hintergrund aus Spalte 12 mit festem Loeschen-Symbol
    static readonly FuncDataTemplate<object> LoeschenZelleTemplate = new((_, _) =>
    {
        var border = new Border();
        border.Bind(Border.BackgroundProperty, new Binding("ZellHintergruende[12]"));

        var image = new Image
        {
            Width = 16,
            Height = 16,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        border.Child = image;
        // Source is a fixed string rather than a row property, so every delete cell shows the same
        // icon that the converter builds from that name.
        image.Bind(Image.SourceProperty, new Binding { Source = "Delete_On_16px", Converter = TaltanorBildConverter.Instanz });

        return border;
    });

    // Bildzelle: Hintergrund aus Spalte 13, Symbol ueber den Bildnamen der Zeile
    static readonly FuncDataTemplate<object> BildZelleTemplate = new((_, _) =>
    {
        var border = new Border();
        border.Bind(Border.BackgroundProperty, new Binding("ZellHintergruende[13]"));

        var image = new Image
        {
            Width = 16,
            Height = 16,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        border.Child = image;
        // Unlike the delete cell, the icon here changes per row with its StatusBild value.
        image.Bind(Image.SourceProperty, new Binding("StatusBild") { Converter = TaltanorBildConverter.Instanz });

        return border;
    });

    #endregion
}

public sealed class AnzeigeConverter : IValueConverter
{
    public static readonly AnzeigeConverter Instanz = new ();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Reflection picks a public DisplayMember property when its value is a string, so an item
        // whose DisplayMember is "Cola" shows "Cola". A missing, null or non-string DisplayMember
        // falls back to ToString.
        if (value?.GetType().GetProperty("DisplayMember")?.GetValue(value) is not string s)
        {
            // A null item yields null rather than an empty text.
            if (value == null) return null;
            s = value.ToString();
        }
        return s;
    }

    /// <summary>
    /// One-way only, so a binding that writes back through this converter throws.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
