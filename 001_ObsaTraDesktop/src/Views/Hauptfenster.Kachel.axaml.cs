/*
 * Builds a main-window tile entirely in code: a transparent, borderless button of fixed width
 * whose height, font size, font family and text color come from dynamic resources, so a resource
 * change restyles existing tiles. Inside it, a rounded border holds a panel that overlays a
 * centered stack of three text lines with a 16-pixel image at each edge. Every value is bound by
 * property path, so the button's data context must supply those names.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using ObsaTra.Desktop.Menue;

namespace ObsaTra.Desktop.Views
{
    public partial class Hauptfenster : Window
    {
        /// <summary>
        /// Baut die Schaltfläche einer Kachel: bis zu drei Textzeilen in der Mitte,
        /// links und rechts je ein optionales Symbol.
        /// </summary>
        private Button ErstelleKachelSchaltflaeche()
        {
            var schaltflaeche = new Button
            {
                Width = 180d,
                Padding = new Thickness(2d),
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                BorderThickness = new Thickness(0d),
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch
            };
            schaltflaeche.Bind(Layoutable.HeightProperty, new DynamicResourceExtension("Schema.Kacheln.KachelHoehe"));
            schaltflaeche.AddHandler(Button.ClickEvent, SymbolSchaltenAsync, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            // The classes "aktiv" and "markiert" are switched on and off by the bound values,
            // which lets styles mark active or marked tiles.
            schaltflaeche.BindClass("aktiv", new Binding("IstAktiv"), null);
            schaltflaeche.BindClass("markiert", new Binding("IstMarkiert"), null);

            var rahmen = new Border
            {
                CornerRadius = new CornerRadius(15d),
                BorderThickness = new Thickness(1d)
            };
            rahmen.Classes.Add("kachel");
            schaltflaeche.Content = rahmen;

            // A Panel puts all children in the same area, so the text stack and both symbols
            // overlap; margins and alignment keep the symbols at the edges.
            var flaeche = new Panel();
            rahmen.Child = flaeche;

            var zeilen = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            flaeche.Children.Add(zeilen);
            zeilen.Children.Add(ErstelleKachelZeile("Zeile1", "HatZeile1", true));
            // With no visibility path, the middle line is always shown; only the first two lines
            // are bold.
            zeilen.Children.Add(ErstelleKachelZeile("Zeile2", null, true));
            zeilen.Children.Add(ErstelleKachelZeile("Zeile3", "HatZeile3", false));

            var symbolLinks = ErstelleKachelSymbol("StatusBild", new Thickness(8d, 0d, 0d, 0d), HorizontalAlignment.Left);
            // Only the left symbol gets a tooltip.
            symbolLinks.Bind(ToolTip.TipProperty, new Binding("StatusTooltip"));
            flaeche.Children.Add(symbolLinks);

            flaeche.Children.Add(ErstelleKachelSymbol("LayoutInfoBild", new Thickness(0d, 0d, 8d, 0d), HorizontalAlignment.Right));

            return schaltflaeche;
        }

        private static TextBlock ErstelleKachelZeile(string textPfad, string? sichtbarPfad, bool fett)
        {
            var zeile = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            zeile.Bind(TextBlock.TextProperty, new Binding(textPfad));
            // A null path skips the visibility binding, so the line keeps its default visibility.
            if (sichtbarPfad != null)
                zeile.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));
            if (fett)
                zeile.FontWeight = FontWeight.Bold;
            zeile.Bind(TextBlock.FontSizeProperty, new DynamicResourceExtension("Schema.Kacheln.Groesse"));
            zeile.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("Schema.Kacheln.Schrift"));
            zeile.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("Schema.Kacheln.Text"));
            return zeile;
        }

        private static Image ErstelleKachelSymbol(string bildPfad, Thickness rand, HorizontalAlignment ausrichtung)
        {
            var symbol = new Image
            {
                Width = 16d,
                Height = 16d,
                Margin = rand,
                HorizontalAlignment = ausrichtung,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Both bindings read the same path: the image is hidden while the value is null, and
            // the converter turns a non-null value into the image source.
            symbol.Bind(Visual.IsVisibleProperty, new Binding(bildPfad) { Converter = ObjectConverters.IsNotNull });
            symbol.Bind(Image.SourceProperty, new Binding(bildPfad) { Converter = TaltanorBildConverter.Instanz });
            return symbol;
        }
    }
}
