/*
 * Builds in code one indented horizontal row for a failure entry: a check box bound to IsSelected
 * and a label bound to Name, both resolved against the row's inherited data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using ObsaTra.Desktop.ViewModel;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcCanFailureInputView : MaskeView
{
    private static Control BuildFailureItem()
    {
        // The 16-unit left margin indents each row.
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(16, 0, 0, 0)
        };

        var checkBox = new CheckBox();
        checkBox.Bind(CheckBox.IsCheckedProperty, new Binding("IsSelected"));
        panel.Children.Add(checkBox);

        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Name"));
        // Centers the label against the taller check box.
        text.VerticalAlignment = VerticalAlignment.Center;
        panel.Children.Add(text);

        return panel;
    }
}
