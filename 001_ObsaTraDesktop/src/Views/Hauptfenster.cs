/*
 * Supplies shared templates for the main window. Two item templates each build a 16 by 16 image
 * whose source is bound, through a converter, to the item's Bild or Symbol path. A third template
 * lays items out horizontally.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SkiaSharp;
using ObsaTra.Desktop.Menue;
namespace ObsaTra.Desktop.Views
{
    public partial class Hauptfenster : Window
    {
        private static readonly FuncDataTemplate<object> BildVorlage =
            new FuncDataTemplate<object>((_, _) => ErzeugeBild("Bild"));

        private static readonly FuncDataTemplate<object> SymbolVorlage =
            new FuncDataTemplate<object>((_, _) => ErzeugeBild("Symbol"));

        /// <summary>
        /// Each call creates a new StackPanel, so every items control that uses it gets its own
        /// panel.
        /// </summary>
        private static readonly FuncTemplate<Panel?> WaagerechteAnordnung =
            new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal });

        private static Image ErzeugeBild(string pfad)
        {
            var bild = new Image
            {
                Width = 16,
                Height = 16
            };
            // The path is resolved against the template's data context, and the converter turns
            // the bound value into the image source.
            bild.Bind(Image.SourceProperty, new Binding(pfad) { Converter = TaltanorBildConverter.Instanz });
            return bild;
        }
    }
}
