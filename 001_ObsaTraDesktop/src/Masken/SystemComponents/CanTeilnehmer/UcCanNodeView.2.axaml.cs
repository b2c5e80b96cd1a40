/*
 * Builds, in code rather than markup, the controls for one value row of the CAN node view and for
 * the small indicator boxes shown next to each value. ErstelleWertZeile creates the row and uses
 * ErstelleKaestchen as the item template for its box list, so each box is created per item of the
 * row's Kaestchen collection. All content comes from bindings by property name against the current
 * data context: the row binds to a row item, and each box binds to a KnzKaestchen. Neither method
 * keeps state beyond the two static size fields.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using ObsaTra.Desktop.Masken.SystemComponents.KochComponents;
using ObsaTra.Desktop.Steuerung;
using ObsaTra.Desktop.ViewModels.UiModels;
using System;
using System.Linq;

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer
{
    public partial class UcCanNodeView : MaskeView
    {
        /// <summary>
        ///     Größe der Leuchtpunkte.
        /// </summary>
        private static readonly double _leuchtPunktGroesse = 5d;

        /// <summary>
        ///     Größe der Quadrate.
        /// </summary>
        private static readonly double _quadratGroesse = 6d;

        /// <summary>
        ///     Baut eine Wertzeile mit Bezeichnung, Wertfeld und Kennzeichen-Kästchen.
        /// </summary>
        private static Control ErstelleWertZeile()
        {
            // The row height of 26 matches the box canvas height set further down, so boxes at Top
            // 4 stay inside the row.
            var zeile = new Grid { Height = 26d };
            zeile.Bind(Visual.IsVisibleProperty, new Binding("IstSichtbar"));
            // The shared size group lets label columns line up across rows inside the same shared
            // size scope, so the value fields start at one x position.
            zeile.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto) { SharedSizeGroup = "lbl" });
            zeile.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            zeile.ColumnDefinitions.Add(new ColumnDefinition(1d, GridUnitType.Star));

            var bezeichnung = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0d, 0d, 6d, 0d)
            };
            bezeichnung.Bind(TextBlock.TextProperty, new Binding("Bezeichnung"));
            zeile.Children.Add(bezeichnung);

            var wert = new TextBox();
            Grid.SetColumn(wert, 1);
            wert.Classes.Add("taltanor");
            wert.Classes.Add("wert");
            wert.Bind(TextBox.TextProperty, new Binding("Wert"));
            zeile.Children.Add(wert);

            var kaestchen = new ItemsControl
            {
                Margin = new Thickness(18d, 0d, 0d, 0d),
                ItemsPanel = new FuncTemplate<Panel>(() =>
                {
                    var canvas = new Canvas();
                    // A Canvas does not size itself to its children, so without an explicit height
                    // the row could collapse the box area; Template priority leaves room for
                    // styles to override it.
                    canvas.SetValue(Layoutable.HeightProperty, 26d, BindingPriority.Template);
                    return canvas;
                }),
                ItemTemplate = new FuncDataTemplate<KnzKaestchen>((knz, _) => ErstelleKaestchen())
            };
            Grid.SetColumn(kaestchen, 2);
            kaestchen.Bind(ItemsControl.ItemsSourceProperty, new Binding("Kaestchen"));

            // ItemsControl wraps each item in a ContentPresenter, and only that direct Canvas
            // child honours Canvas.Left and Top, so the position must be styled on the presenter,
            // not the box.
            var positionStil = new Style(x => x.OfType<ContentPresenter>());
            // The Spalte value of each item is turned into a left offset by the SpaltePosition
            // converter, so the column number alone decides where a box sits horizontally.
            positionStil.Setters.Add(new Setter(Canvas.LeftProperty, new Binding("Spalte") { Converter = SpaltePosition.Instanz }));
            positionStil.Setters.Add(new Setter(Canvas.TopProperty, 4d));
            kaestchen.Styles.Add(positionStil);
            zeile.Children.Add(kaestchen);

            return zeile;
        }

        /// <summary>
        ///     Baut ein Kennzeichen-Kästchen mit Leuchtpunkt, Quadrat oder Text.
        /// </summary>
        private static Control ErstelleKaestchen()
        {
            var rahmen = new Border
            {
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
            };
            rahmen.Classes.Add("knz");
            // The leading exclamation mark negates the binding, so the class is set exactly when
            // MitRahmen is false.
            rahmen.BindClass("ohneRahmen", new Binding("!MitRahmen"), null);
            rahmen.BindClass("rot", new Binding("IstRot"), null);
            rahmen.Bind(ToolTip.TipProperty, new Binding("Tooltip"));

            // The three contents share one Panel and overlap in the centre; the Ist flags decide
            // which are visible, and if more than one is true they draw on top of each other.
            var inhalt = new Panel();
            rahmen.Child = inhalt;

            var leuchtPunkt = new Ellipse
            {
                Width = _leuchtPunktGroesse,
                Height = _leuchtPunktGroesse,
                Fill = new ImmutableSolidColorBrush(0xFF000000u),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            leuchtPunkt.Bind(Visual.IsVisibleProperty, new Binding("IstPunkt"));
            inhalt.Children.Add(leuchtPunkt);

            var quadrat = new Rectangle
            {
                Width = _quadratGroesse,
                Height = _quadratGroesse,
                Fill = new ImmutableSolidColorBrush(0xFF00008Bu),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            quadrat.Bind(Visual.IsVisibleProperty, new Binding("IstQuadrat"));
            inhalt.Children.Add(quadrat);

            var text = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            text.Bind(TextBlock.TextProperty, new Binding("Text"));
            text.Bind(Visual.IsVisibleProperty, new Binding("IstText"));
            // A dynamic resource follows later changes to the theme's font size, which a fixed
            // value would not.
            text.Bind(TextBlock.FontSizeProperty, new DynamicResourceExtension("Schema.Haupt.Groesse"));
            inhalt.Children.Add(text);

            return rahmen;
        }
    }
}
