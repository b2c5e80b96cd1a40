/*
 * Builds in code the visuals of the main window's tree: a small plus/minus box and the content of
 * one row. The box is drawn from two crossed bars, and the vertical bar hides while the templated
 * parent's IsChecked is true, so a plus turns into a minus. The row takes its text, picture,
 * colour and tooltip from its data context, and its text style from the selection state of the
 * enclosing TreeViewItem.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.Primitives;
using Avalonia.Threading;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Data;
using ObsaTra.Desktop.Menue;

namespace ObsaTra.Desktop.Views;

public partial class Hauptfenster : Window
{
    /// <summary>
    /// Values are set at Template priority, so local values and style triggers can still override
    /// them; the IsChecked binding only resolves once the returned control sits inside a control
    /// template.
    /// </summary>
    private static Control ErstelleAufklappSymbol()
    {
        var rahmen = new Border();
        rahmen.SetValue(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFFFAFBFB), BindingPriority.Template);
        rahmen.SetValue(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFF919191), BindingPriority.Template);
        rahmen.SetValue(Border.BorderThicknessProperty, new Thickness(1, 1, 1, 1), BindingPriority.Template);

        var flaeche = new Panel();
        rahmen.Child = flaeche;

        var waagerecht = new Rectangle();
        flaeche.Children.Add(waagerecht);
        waagerecht.SetValue(Layoutable.WidthProperty, 5d, BindingPriority.Template);
        waagerecht.SetValue(Layoutable.HeightProperty, 1d, BindingPriority.Template);
        waagerecht.SetValue(Shape.FillProperty, new ImmutableSolidColorBrush(0xFF4B63A7), BindingPriority.Template);
        waagerecht.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
        waagerecht.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);

        var senkrecht = new Rectangle();
        flaeche.Children.Add(senkrecht);
        senkrecht.SetValue(Layoutable.WidthProperty, 1d, BindingPriority.Template);
        senkrecht.SetValue(Layoutable.HeightProperty, 5d, BindingPriority.Template);
        senkrecht.SetValue(Shape.FillProperty, new ImmutableSolidColorBrush(0xFF4B63A7), BindingPriority.Template);
        senkrecht.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
        senkrecht.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
        // The "!" negates IsChecked: unchecked shows both bars (plus), checked hides the vertical
        // one (minus).
        senkrecht.Bind(Visual.IsVisibleProperty, new Binding("!IsChecked")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
        });

        return rahmen;
    }

    private Control ErstelleBaumZeile()
    {
        var zeile = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 1
        };
        // Height follows the resource and updates when that resource changes.
        zeile.Bind(Layoutable.HeightProperty, zeile.GetResourceObservable("Schema.Baum.Zeile"));
        zeile.Bind(ToolTip.TipProperty, new Binding("Text"));
        // Alpha 00 makes the brush fully transparent, yet the row still takes pointer hits across
        // its whole area, including the gaps between children, so the tooltip and context menu
        // react there too.
        zeile.Background = new ImmutableSolidColorBrush(0x00FFFFFF);

        var kontextMenue = new ContextMenu();
        zeile.ContextMenu = kontextMenue;
        kontextMenue.Opening += BaumKontext_Opening;
        // The menu's single item runs RibbonUmschalten_Click, while BaumKontext_Opening runs each
        // time the menu opens.
        var umschalten = new MenuItem();
        kontextMenue.Items.Add(umschalten);
        umschalten.Click += RibbonUmschalten_Click;

        // A fixed 16 by 16 panel stacks the picture and the colour field on the same spot.
        var symbol = new Panel();
        zeile.Children.Add(symbol);
        symbol.Width = 16;
        symbol.Height = 16;

        var bild = new Image();
        symbol.Children.Add(bild);
        bild.Bind(Image.SourceProperty, new Binding("BildSchluessel") { Converter = TaltanorBildConverter.Instanz });
        bild.Bind(Visual.IsVisibleProperty, new Binding("ZeigeBild"));

        var farbFeld = new Rectangle();
        symbol.Children.Add(farbFeld);
        // The colour field shows only when there is no picture; ZeigeBild and ZeigeGefaerbt are
        // expected to be opposites, or both layers would show or neither would.
        farbFeld.Bind(Visual.IsVisibleProperty, new Binding("ZeigeGefaerbt"));
        // The category's brush fills the rectangle, and the mask below cuts it to the picture's
        // shape, giving a tinted icon.
        farbFeld.Bind(Shape.FillProperty, new Binding("Kategorie") { Converter = KategorieBrushConverter.Instanz });
        // A brush has no data context of its own, so the picture name bound on farbFeld is turned
        // into the mask brush.
        farbFeld.Bind(Visual.OpacityMaskProperty, new Binding("BildSchluessel")
        {
            Converter = new Avalonia.Data.Converters.FuncValueConverter<string?, IBrush?>(n => new ImageBrush(TaltanorBilder.Hole(n)))
        });

        var text = new TextBlock();
        zeile.Children.Add(text);
        text.Bind(TextBlock.TextProperty, new Binding("Text"));
        text.VerticalAlignment = VerticalAlignment.Center;
        text.Padding = new Thickness(2, 0, 2, 0);
        // The class is on while the ancestor TreeViewItem is selected, so styles can mark the
        // selected row's text.
        text.BindClass("baumGewaehlt", new Binding("IsSelected")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(TreeViewItem) }
        }, null);

        return zeile;
    }
}
