/*
 * Builds, in code, the cell templates for a grid's display, edit and delete columns, each bound by
 * path to the row's data context. Editors are centred text boxes, and display cells are text
 * blocks inside borders whose background comes from a separate property. The delete cell is a
 * borderless button that calls Loeschen_Click and shows an icon bound through
 * TaltanorBildConverter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using ObsaTra.Desktop.Klassen;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.Shared;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcAutoCleaningProgramView : MaskeView
    {
        private const string LoeschenBild = "Delete_On_16px";

        /// <summary>
        /// Each read creates a new template, and its build function ignores both arguments, so the
        /// control binds to whatever DataContext the cell supplies.
        /// </summary>
        public IDataTemplate BezeichnungBearbeitenVorlage =>
            new FuncDataTemplate<object>((_, _) => ErstelleZellEditor("Bezeichnung"));

        public IDataTemplate StartzeitVorlage =>
            new FuncDataTemplate<object>((_, _) => ErstelleZellAnzeige("StartzeitHintergrund", "Startzeit"));

        public IDataTemplate StartzeitBearbeitenVorlage =>
            new FuncDataTemplate<object>((_, _) => ErstelleZellEditor("Startzeit"));

        public IDataTemplate EndzeitVorlage =>
            new FuncDataTemplate<object>((_, _) => ErstelleZellAnzeige("EndzeitHintergrund", "Endzeit"));

        public IDataTemplate EndzeitBearbeitenVorlage =>
            new FuncDataTemplate<object>((_, _) => ErstelleZellEditor("Endzeit"));

        public IDataTemplate LoeschenVorlage =>
            new FuncDataTemplate<object>((_, _) => ErstelleLoeschenKnopf());

        private static TextBox ErstelleZellEditor(string pfad)
        {
            var textBox = new TextBox();
            // LostFocus writes the typed text back only when the box loses focus, not on every
            // keystroke.
            textBox.Bind(TextBox.TextProperty,
                new Binding(pfad) { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            textBox.Classes.Add("zelle");
            textBox.TextAlignment = TextAlignment.Center;
            return textBox;
        }

        private static Border ErstelleZellAnzeige(string hintergrundPfad, string textPfad)
        {
            var rahmen = new Border();
            // The background is its own bound property: for example, the Startzeit cell reads
            // StartzeitHintergrund.
            rahmen.Bind(Border.BackgroundProperty, new Binding(hintergrundPfad));

            var text = new TextBlock();
            rahmen.Child = text;
            text.Bind(TextBlock.TextProperty, new Binding(textPfad));
            text.HorizontalAlignment = HorizontalAlignment.Center;
            text.VerticalAlignment = VerticalAlignment.Center;
            return rahmen;
        }

        private Button ErstelleLoeschenKnopf()
        {
            var knopf = new Button();
            knopf.Classes.Add("zellKnopf");
            // Every button built here attaches the same instance handler, which is why this method
            // is not static.
            knopf.Click += Loeschen_Click;
            knopf.HorizontalAlignment = HorizontalAlignment.Center;
            knopf.VerticalAlignment = VerticalAlignment.Center;
            // Alpha 0x00 makes the brush fully transparent, so only the icon is visible.
            knopf.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
            knopf.BorderThickness = new Thickness(0);
            knopf.Padding = new Thickness(0);

            var bild = new Image { Width = 16, Height = 16 };
            knopf.Content = bild;
            // With no path, the binding's value is the LoeschenBild string itself, which the
            // converter turns into the image source.
            bild.Bind(Image.SourceProperty,
                new Binding { Source = LoeschenBild, Converter = TaltanorBildConverter.Instanz });
            return knopf;
        }
    }
}
