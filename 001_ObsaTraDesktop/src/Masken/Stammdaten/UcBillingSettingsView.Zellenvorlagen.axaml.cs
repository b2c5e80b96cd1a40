/*
 * Builds the DataGrid cell templates for the billing settings view: text cells bound to each row's
 * Marker and Zeit, an edit box for Zeit and a delete button. The delete template is the only
 * instance method because it attaches this view's Loeschen_Click handler.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcBillingSettingsView : MaskeView
{
    private static IDataTemplate NummerZellenVorlage() =>
        new FuncDataTemplate<object>((_, _) => new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Marker"),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        });

    private static IDataTemplate BezeichnungZellenVorlage() =>
        new FuncDataTemplate<object>((_, _) => new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Zeit"),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(3, 0, 3, 0)
        });

    /// <summary>
    /// With the LostFocus trigger, Zeit is written back only when the box loses focus, not on every
    /// keystroke.
    /// </summary>
    private static IDataTemplate BezeichnungBearbeitenVorlage() =>
        new FuncDataTemplate<object>((_, _) => new TextBox
        {
            [!TextBox.TextProperty] = new Binding("Zeit") { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus },
            MinHeight = 0,
            Padding = new Thickness(2, 0, 2, 0),
            BorderThickness = new Thickness(0, 0, 0, 0),
            VerticalContentAlignment = VerticalAlignment.Center
        });

    private IDataTemplate LoeschenZellenVorlage() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            // The label binds up through the enclosing DataGrid to its DataContext's TxtDelete,
            // not to the row. The negated IstNeuzeile binding hides the button on the new-entry
            // row.
            var button = new Button
            {
                [!ContentControl.ContentProperty] = new Binding("DataContext.TxtDelete")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(DataGrid) }
                },
                [!Visual.IsVisibleProperty] = new Binding("!IstNeuzeile")
            };
            button.Classes.Add("taltanorKnopf");
            button.Padding = new Thickness(2, 0, 2, 0);
            button.Margin = new Thickness(1, 1, 1, 1);
            button.HorizontalAlignment = HorizontalAlignment.Stretch;
            button.HorizontalContentAlignment = HorizontalAlignment.Center;
            // Each generated cell's button subscribes its own Click to the same handler.
            button.Click += Loeschen_Click;
            return button;
        });
}
