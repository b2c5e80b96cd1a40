using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using ObsaTra.Desktop.Controller;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Database.Model;
using Avalonia.Media.Imaging;
using Svg.Skia;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcBeverageLinesView : MaskeView
{
    private static Control BuildLineCell7() => BuildLineCell(7);

    private static Control BuildLineCell8() => BuildLineCell(8);

    private static Control BuildLineCell9() => BuildLineCell(9);

    private static Control BuildLineCell10() => BuildLineCell(10);

    private static Border BuildLineCell(int lineIndex)
    {
        var border = new Border();
        // Paths resolve against the inherited DataContext, so index 8 reads LineBackgrounds[8],
        // LineTexts[8] and LineForegrounds[8]; the tooltip path has no index, so every cell shows
        // the same ToolTipText.
        border.Bind(Border.BackgroundProperty, new Binding($"LineBackgrounds[{lineIndex}]"));
        border.Bind(ToolTip.TipProperty, new Binding("ToolTipText"));

        var text = new TextBlock();
        border.Child = text;
        text.Bind(TextBlock.TextProperty, new Binding($"LineTexts[{lineIndex}]"));
        text.Bind(TextBlock.ForegroundProperty, new Binding($"LineForegrounds[{lineIndex}]"));
        text.HorizontalAlignment = HorizontalAlignment.Center;
        text.VerticalAlignment = VerticalAlignment.Center;
        text.Margin = new Thickness(3, 0, 3, 0);

        return border;
    }
}
