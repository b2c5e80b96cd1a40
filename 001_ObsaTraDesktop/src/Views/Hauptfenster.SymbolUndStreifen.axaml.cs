/*
 * Builds pieces of the main window's look: a 24-pixel icon whose background and picture come from
 * data bindings, and two tiled brushes that paint one-pixel grey stripes. Each stripe brush
 * renders a tiny canvas holding one grey pixel and repeats it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using ObsaTra.Desktop.Menue;
using System;

namespace ObsaTra.Desktop.Views
{
    public partial class Hauptfenster : Window
    {
        /// <summary>
        /// Both arguments are binding paths looked up on the data context, not literal values; the
        /// picture path goes through TaltanorBildConverter with parameter "24".
        /// </summary>
        private static Control MakeIcon(string hintergrund, string uri) => new Panel
        {
            Width = 24, Height = 24,
            Children =
            {
                new Border
                {
                    // The Border comes before the Image in the Panel, so it is drawn underneath
                    // and shows through any transparent parts of the picture.
                    CornerRadius = new CornerRadius(4),
                    [!Border.BackgroundProperty] = new Avalonia.Data.Binding(hintergrund),
                },
                new Image
                {
                    Width = 24, Height = 24,
                    [!Image.SourceProperty] = new Avalonia.Data.Binding(uri)
                        { Converter = TaltanorBildConverter.Instanz, ConverterParameter = "24" },
                },
            },
        };

        private static IBrush MakeVertikalStreifenBrush()
        {
            // A 1x2 tile with the top pixel empty and the bottom pixel grey, so tiled rows
            // alternate empty and grey.
            var canvas = new Canvas { Width = 1, Height = 2 };
            var rechteck = new Avalonia.Controls.Shapes.Rectangle
            {
                Width = 1, Height = 1, Fill = new ImmutableSolidColorBrush(0xFF6D6D6D),
            };
            canvas.Children.Add(rechteck);
            Canvas.SetTop(rechteck, 1);
            // Source and destination rectangles match the canvas size in absolute pixels and
            // Stretch is None, so each tile repeats at 1:1 without scaling.
            return new VisualBrush
            {
                TileMode = TileMode.Tile,
                SourceRect = new RelativeRect(0, 0, 1, 2, RelativeUnit.Absolute),
                DestinationRect = new RelativeRect(0, 0, 1, 2, RelativeUnit.Absolute),
                Stretch = Stretch.None,
                Visual = canvas,
            };
        }

        private static IBrush MakeHorizontalStreifenBrush()
        {
            // A 2x1 tile with the grey pixel at x=1, so tiled columns alternate empty and grey.
            var canvas = new Canvas { Width = 2, Height = 1 };
            var rechteck = new Avalonia.Controls.Shapes.Rectangle
            {
                Width = 1, Height = 1, Fill = new ImmutableSolidColorBrush(0xFF6D6D6D),
            };
            canvas.Children.Add(rechteck);
            Canvas.SetLeft(rechteck, 1);
            return new VisualBrush
            {
                TileMode = TileMode.Tile,
                SourceRect = new RelativeRect(0, 0, 2, 1, RelativeUnit.Absolute),
                DestinationRect = new RelativeRect(0, 0, 2, 1, RelativeUnit.Absolute),
                Stretch = Stretch.None,
                Visual = canvas,
            };
        }
    }
}
