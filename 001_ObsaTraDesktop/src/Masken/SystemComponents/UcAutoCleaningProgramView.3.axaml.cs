/*
 * Builds the cell templates for a table of lines and values in code. Each template property yields
 * a FuncDataTemplate whose controls bind by property name to the row item, so the same helpers
 * serve every value column. Display cells show bound text on a bound background, edit cells use a
 * text box, and the line cell also reacts to double taps.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.Configs;
using ObsaTra.Desktop.Data_Access_Layer;
using ObsaTra.Desktop.Sicherheit_Berechtigung;
using ObsaTra.Desktop.Zeichenstrategie;
using ObsaTra.Model;
using ObsaTra.Model.Entitys;
using ObsaTra.Model.Enums;
using ObsaTra.Sysanex;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcAutoCleaningProgramView : MaskeView
    {
        public UcAutoCleaningProgramView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each access returns a new template, and every control it builds subscribes its own
        /// double-tap handler.
        /// </summary>
        private IDataTemplate LeitungTemplate => new FuncDataTemplate<object>((_, _) =>
        {
            var border = new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(0xFFADADAD),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(1),
                Child = ErstelleText("LeitungName", HorizontalAlignment.Left)
            };
            // When the bound background is null, the fixed fallback colour is used instead.
            border.Bind(Border.BackgroundProperty, new Binding("LeitungHintergrund") { TargetNullValue = "#F0F0F0" });
            border.DoubleTapped += Leitung_DoubleTapped;
            return border;
        });

        private IDataTemplate BeschreibungTemplate => new FuncDataTemplate<object>((_, _) => ErstelleText("Beschreibung", HorizontalAlignment.Left));

        private IDataTemplate Wert1Template => ErstelleWertTemplate("Wert1Hintergrund", "Wert1");

        private IDataTemplate Wert1EditTemplate => ErstelleEditTemplate("Wert1");

        private IDataTemplate Wert2Template => ErstelleWertTemplate("Wert2Hintergrund", "Wert2");

        private IDataTemplate Wert2EditTemplate => ErstelleEditTemplate("Wert2");

        private IDataTemplate Wert3Template => ErstelleWertTemplate("Wert3Hintergrund", "Wert3");

        private IDataTemplate Wert3EditTemplate => ErstelleEditTemplate("Wert3");

        /// <summary>
        /// All display templates share this helper, and the binding path is resolved against the
        /// data context of the created cell.
        /// </summary>
        private static TextBlock ErstelleText(string pfad, HorizontalAlignment ausrichtung)
        {
            var text = new TextBlock
            {
                HorizontalAlignment = ausrichtung,
                VerticalAlignment = VerticalAlignment.Center
            };
            text.Bind(TextBlock.TextProperty, new Binding(pfad));
            return text;
        }

        /// <summary>
        /// Pairs a background path with a value path, e.g. "Wert2Hintergrund" and "Wert2" for the
        /// second value column, with the text centred.
        /// </summary>
        private static IDataTemplate ErstelleWertTemplate(string hintergrund, string wert) => new FuncDataTemplate<object>((_, _) =>
        {
            var border = new Border { Child = ErstelleText(wert, HorizontalAlignment.Center) };
            border.Bind(Border.BackgroundProperty, new Binding(hintergrund));
            return border;
        });

        private static IDataTemplate ErstelleEditTemplate(string wert) => new FuncDataTemplate<object>((_, _) =>
        {
            var box = new TextBox { TextAlignment = TextAlignment.Center };
            // The "zelle" class lets styles target these edit boxes.
            box.Classes.Add("zelle");
            // The source value changes only when the box loses focus, not on each keystroke, so
            // partial input is not written back while typing.
            box.Bind(TextBox.TextProperty, new Binding(wert) { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            return box;
        });
    }
}
