/*
 * Builds a view whose Avalonia data templates display and edit five step values for each item it
 * is given. Each step gets a display template: a centered text over a background, both bound by
 * name to that step's text and color properties. Steps 1 to 4 also get an edit template, a text
 * box bound to the same text property. Step 5 has only a display template.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Desktop.Tools;
using ObsaTra.Model.Datenspeicher;
using ObsaTra.Model.Datenspeicher.SystemComponents;
using ObsaTra.Model.Extensions;
using ObsaTra.Model.Interface;
using ObsaTra.Model.Model.SystemComponents;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcAutoCleaningProgramView : MaskeView
{
    public UcAutoCleaningProgramView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Bindings are resolved by string path at runtime, so a renamed item property silently leaves
    /// the cell blank.
    /// </summary>
    public IDataTemplate Schritt1Anzeige { get; } = ErstelleAnzeigeVorlage("Schritt1Farbe", "Schritt1");
    public IDataTemplate Schritt1Bearbeitung { get; } = ErstelleBearbeitungsVorlage("Schritt1");

    public IDataTemplate Schritt2Anzeige { get; } = ErstelleAnzeigeVorlage("Schritt2Farbe", "Schritt2");
    public IDataTemplate Schritt2Bearbeitung { get; } = ErstelleBearbeitungsVorlage("Schritt2");

    public IDataTemplate Schritt3Anzeige { get; } = ErstelleAnzeigeVorlage("Schritt3Farbe", "Schritt3");
    public IDataTemplate Schritt3Bearbeitung { get; } = ErstelleBearbeitungsVorlage("Schritt3");

    public IDataTemplate Schritt4Anzeige { get; } = ErstelleAnzeigeVorlage("Schritt4Farbe", "Schritt4");
    public IDataTemplate Schritt4Bearbeitung { get; } = ErstelleBearbeitungsVorlage("Schritt4");

    public IDataTemplate Schritt5Anzeige { get; } = ErstelleAnzeigeVorlage("Schritt5Farbe", "Schritt5");

    private static IDataTemplate ErstelleAnzeigeVorlage(string farbePfad, string textPfad)
    {
        // Both lambda arguments are ignored, and each call builds new controls that take the
        // displayed item as their data context.
        return new FuncDataTemplate<object>((_, _) =>
        {
            var border = new Border();
            border.Bind(Border.BackgroundProperty, new Binding(farbePfad));

            var textBlock = new TextBlock();
            border.Child = textBlock;
            textBlock.Bind(TextBlock.TextProperty, new Binding(textPfad));
            textBlock.HorizontalAlignment = HorizontalAlignment.Center;
            textBlock.VerticalAlignment = VerticalAlignment.Center;

            return border;
        });
    }

    private static IDataTemplate ErstelleBearbeitungsVorlage(string textPfad)
    {
        return new FuncDataTemplate<object>((_, _) =>
        {
            var textBox = new TextBox();
            // With LostFocus, the source is written only when the box loses focus, not on every
            // keystroke.
            textBox.Bind(TextBox.TextProperty, new Binding(textPfad)
            {
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            });
            // The "zelle" class is the hook that styles use to target these edit boxes.
            textBox.Classes.Add("zelle");
            textBox.TextAlignment = TextAlignment.Center;

            return textBox;
        });
    }
}
