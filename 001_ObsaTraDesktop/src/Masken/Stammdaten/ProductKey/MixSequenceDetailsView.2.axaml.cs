/*
 * Builds the view's whole visual tree in code: a grid of 15 rows and 5 columns whose row 0 holds a
 * header panel, rows 1 to 13 hold the data rows and row 14 holds an error line. Class-based styles
 * on the grid set the spacing of labels ("l"), text fields ("f") and icon buttons ("k"). The
 * static helpers create one control each, place it in a row and column of the grid passed in, and
 * bind its text, items, command and visibility by property name against the DataContext. Each row
 * shows or hides through its own boolean property, so several rows can share the same grid row
 * without overlapping on screen. Chosen text fields route their lost-focus events to
 * Feld_LostFocus through AttachLostFocus.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using ObsaTra.Desktop.Menue;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class MixSequenceDetailsView : UserControl
{
    private void BuildLayout()
    {
        // The font size follows the resource's observable, so it changes when that resource
        // changes; controls given an explicit FontSize below (9 and 13) keep their own value.
        Bind(TemplatedControl.FontSizeProperty, this.GetResourceObservable("Schema.Haupt.Groesse"));

        // Column 0 holds labels, column 1 fields and combo boxes, column 2 is a star-sized gap,
        // column 3 units and column 4 buttons. The stars split the width left after the Auto
        // columns 170 to 6: with 352 px remaining, column 1 gets 340 and column 2 gets 12.
        var grid = new Grid
        {
            Margin = new Thickness(6, 15, 3, 3),
            ColumnDefinitions = new ColumnDefinitions("Auto,170*,6*,Auto,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
        };
        Content = grid;

        // These styles live on the grid, so they reach only controls inside it, and each one
        // matches only controls carrying its class.
        grid.Styles.Add(new Style(x => x.OfType<TextBlock>().Class("l"))
        {
            Setters =
            {
                new Setter(Layoutable.MarginProperty, new Thickness(3, 3, 8, 3)),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
            }
        });
        grid.Styles.Add(new Style(x => x.OfType<TextBox>().Class("f"))
        {
            Setters =
            {
                new Setter(Layoutable.MarginProperty, new Thickness(3, 3, 3, 3)),
            }
        });
        grid.Styles.Add(new Style(x => x.OfType<Button>().Class("k"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 30d),
                new Setter(Layoutable.HeightProperty, 22d),
                new Setter(Layoutable.MarginProperty, new Thickness(3, 3, 3, 3)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0, 0, 0, 0)),
                new Setter(Layoutable.MinWidthProperty, 0d),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
            }
        });

        // Header
        var header = new Border
        {
            Height = 46,
            Margin = new Thickness(3, 0, 3, 8),
            Background = new ImmutableSolidColorBrush(0xFFD0D0D0u),
            CornerRadius = new CornerRadius(1, 1, 1, 1),
        };
        grid.Children.Add(header);
        // The header spans all five columns so it sits across the full width of row 0 above the
        // data rows.
        Grid.SetColumnSpan(header, 5);
        header.Bind(Visual.IsVisibleProperty, new Binding("IsHeaderVisible"));

        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
            Margin = new Thickness(6, 2, 6, 2),
        };
        header.Child = headerGrid;

        var sequenceText = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        // Sequence has no row or column set, so it lands in row 0, column 0 of the header grid.
        headerGrid.Children.Add(sequenceText);
        sequenceText.Bind(TextBlock.TextProperty, new Binding("Sequence"));

        var customerText = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
        headerGrid.Children.Add(customerText);
        Grid.SetRow(customerText, 1);
        customerText.Bind(TextBlock.TextProperty, new Binding("Kna1Kunde"));

        var schemaText = new TextBlock
        {
            FontSize = 9,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        headerGrid.Children.Add(schemaText);
        Grid.SetRow(schemaText, 2);
        schemaText.Bind(TextBlock.TextProperty, new Binding("Schema"));

        var numberText = new TextBlock { FontSize = 9 };
        headerGrid.Children.Add(numberText);
        // The number sits in the Auto column at row 1, beside the customer text, leaving the
        // right-aligned texts in the star column.
        Grid.SetColumn(numberText, 1);
        Grid.SetRow(numberText, 1);
        numberText.Bind(TextBlock.TextProperty, new Binding("SequenceNumber"));

        // Mix selection
        AddLabel(grid, 1, 0, "SequenceText", "IsSequenceMixRow");
        // Rows 1 and 2 are both mix selectors, each shown through its own visibility flag and
        // bound to its own list and selection.
        AddComboBox(grid, 1, "IsSequenceMixRow", "SchemaMixes", "RefMix");

        AddLabel(grid, 2, 0, "MixTitle", "IsMixSequenceRow");
        AddComboBox(grid, 2, "IsMixSequenceRow", "SchemaNameMixes", "RefNameMix");
        AddButton(grid, 2, 4, "IsMixSequenceRow", "DeleteMixSequence", "Delete_On_16px");

        // Weight
        AddLabel(grid, 3, 0, "SequenceTitle", "IsWeightRow");
        AddField(grid, 3, "WeightMin", "IsWeightRow", true);
        AddLabel(grid, 3, 3, "Unit", "IsWeightRow");
        AddButton(grid, 3, 4, "IsWeightRow", "EditWeight", "EnterQuantities_16px");

        // Input temperature
        AddLabel(grid, 4, 0, "InputTemperatureTitle", "IsMixSequenceRow");
        // Row 4 shows with the mix-sequence flag but is editable only through the procedure flag,
        // so the field can be visible yet disabled.
        var inputTemperature = AddField(grid, 4, "InputTemperature", "IsMixSequenceRow", false);
        inputTemperature.Bind(InputElement.IsEnabledProperty, new Binding("IsProcedureRow"));
        AttachLostFocus(inputTemperature);
        AddLabel(grid, 4, 3, "Unit", "IsMixSequenceRow");

        // Density
        AddLabel(grid, 5, 0, "DensityTitle", "IsDensityRow");
        AddField(grid, 5, "Density", "IsDensityRow", true);
        // Unlike the weight row, the edit button here goes into column 3, where other rows put
        // their unit text.
        AddButton(grid, 5, 3, "IsDensityRow", "EditDensity", "EnterQuantities_16px");

        // Viscosity temperature
        AddLabel(grid, 6, 0, "ViscosityTempTitle", "IsViscosityTempRow");
        AddField(grid, 6, "ViscosityTemp", "IsViscosityTempRow", true);
        AddLabel(grid, 6, 3, "ViscosityTempUnit", "IsViscosityTempRow");

        AddCheckBox(grid, 7, "ViscosityKnownText", "ViscosityKnown", "IsMixSequenceRow");
        // A null visibility path and no lost-focus handler are passed so that visibility, enabling
        // and the handler can be bound separately: the value is editable only while ViscosityKnown
        // is true, and it shows with the mix-sequence rows.
        var viscosityValue = AddField(grid, 7, "ViscosityValue", null, false);
        viscosityValue.Bind(InputElement.IsEnabledProperty, new Binding("ViscosityKnown"));
        viscosityValue.Bind(Visual.IsVisibleProperty, new Binding("IsMixSequenceRow"));
        AttachLostFocus(viscosityValue);
        AddLabel(grid, 7, 3, "ViscosityUnit", "IsMixSequenceRow");

        // Procedure
        var procedure = AddLabel(grid, 8, 0, "Art", "IsProcedureRow");
        // Spanning columns 0 to 3 gives the bold title the whole row except column 4, which holds
        // the delete button.
        Grid.SetColumnSpan(procedure, 4);
        procedure.FontWeight = FontWeight.Bold;
        AddButton(grid, 8, 4, "IsProcedureRow", "DeleteProcedure", "Delete_On_16px");

        AddLabel(grid, 9, 0, "MixTitle", "IsProcedureRow");
        AddComboBox(grid, 9, "IsProcedureRow", "SchemaNormMixes", "RefNormMix");
        AddButton(grid, 9, 4, "IsProcedureRow", "EditProcedure", "Edit_On_16px");

        AddLabel(grid, 10, 0, "ViscosityTimeTitle", "IsProcedureRow");
        AddField(grid, 10, "ViscosityTimeValue", "IsProcedureRow", true);
        // The fixed ": 1" text follows the viscosity time field in column 3, so the entered value
        // reads as the first part of a ratio.
        var ratio = new TextBlock();
        grid.Children.Add(ratio);
        Grid.SetRow(ratio, 10);
        Grid.SetColumn(ratio, 3);
        ratio.Classes.Add("l");
        ratio.FontSize = 13;
        ratio.Text = ": 1";
        ratio.Bind(Visual.IsVisibleProperty, new Binding("IsProcedureRow"));

        // Turbidity temperature
        AddLabel(grid, 11, 0, "TurbiTempTitle", "IsTurbiTempRow");
        AddField(grid, 11, "TurbiTemp", "IsTurbiTempRow", true);
        var turbiTempUnit = AddLabel(grid, 11, 3, "TurbiTempUnit", "IsTurbiTempRow");
        // Row 11 has no button, so the unit text may also take column 4.
        Grid.SetColumnSpan(turbiTempUnit, 2);

        // Total time
        AddLabel(grid, 12, 0, "TimeTotalTitle", "IsTimeTotalRow");
        AddField(grid, 12, "TimeTotal", "IsTimeTotalRow", false);

        // Turbidity
        AddCheckBox(grid, 13, "TurbiKnownText", "TurbiKnown", "IsTurbiRow");
        // Same pattern as row 7: TurbiKnown enables the value, IsTurbiRow shows it, and the
        // lost-focus handler is attached afterwards.
        var turbiValue = AddField(grid, 13, "TurbiValue", null, false);
        turbiValue.Bind(InputElement.IsEnabledProperty, new Binding("TurbiKnown"));
        turbiValue.Bind(Visual.IsVisibleProperty, new Binding("IsTurbiRow"));
        AttachLostFocus(turbiValue);
        AddLabel(grid, 13, 3, "TurbiUnit", "IsTurbiRow");

        // Error line
        var error = new TextBlock();
        grid.Children.Add(error);
        Grid.SetRow(error, 14);
        // The error line spans all five columns, and MaxWidth 440 with wrapping makes long
        // messages break onto more lines rather than widening the grid.
        Grid.SetColumnSpan(error, 5);
        error.Classes.Add("l");
        error.Foreground = new ImmutableSolidColorBrush(0xFF8B0000u);
        error.TextWrapping = TextWrapping.Wrap;
        error.MaxWidth = 440;
        error.Bind(TextBlock.TextProperty, new Binding("errLine"));
    }

    /// <summary>
    /// Returns the label so callers can change it further, such as setting its column span or
    /// weight; both the text and the visibility come from bindings.
    /// </summary>
    private static TextBlock AddLabel(Grid grid, int row, int column, string textPath, string visiblePath)
    {
        var label = new TextBlock();
        grid.Children.Add(label);
        Grid.SetRow(label, row);
        Grid.SetColumn(label, column);
        label.Classes.Add("l");
        label.Bind(TextBlock.TextProperty, new Binding(textPath));
        label.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
        return label;
    }

    /// <summary>
    /// Fields always go into column 1. With a null visiblePath the field keeps its default
    /// visibility until the caller binds one itself.
    /// </summary>
    private TextBox AddField(Grid grid, int row, string textPath, string? visiblePath, bool attachLostFocus)
    {
        var field = new TextBox();
        grid.Children.Add(field);
        Grid.SetRow(field, row);
        Grid.SetColumn(field, 1);
        field.Classes.Add("taltanor");
        field.Classes.Add("f");
        field.Bind(TextBox.TextProperty, new Binding(textPath));
        if (visiblePath != null)
            field.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
        if (attachLostFocus)
            AttachLostFocus(field);
        return field;
    }

    private void AttachLostFocus(TextBox field)
    {
        // Registered with handledEventsToo false, so lost-focus events already marked handled do
        // not reach Feld_LostFocus.
        field.AddHandler(InputElement.LostFocusEvent, Feld_LostFocus, RoutingStrategies.Bubble | RoutingStrategies.Direct, false);
    }

    private static ComboBox AddComboBox(Grid grid, int row, string visiblePath, string itemsPath, string selectedPath)
    {
        var comboBox = new ComboBox();
        grid.Children.Add(comboBox);
        Grid.SetRow(comboBox, row);
        Grid.SetColumn(comboBox, 1);
        comboBox.Classes.Add("taltanor");
        comboBox.Margin = new Thickness(3, 3, 3, 3);
        comboBox.HorizontalAlignment = HorizontalAlignment.Left;
        comboBox.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
        comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectedPath));
        // Each item is shown through its Name property, so items in the bound lists need a Name
        // member to display text.
        comboBox.DisplayMemberBinding = new Binding("Name");
        return comboBox;
    }

    private static Button AddButton(Grid grid, int row, int column, string visiblePath, string commandPath, string image)
    {
        var button = new Button();
        grid.Children.Add(button);
        Grid.SetRow(button, row);
        Grid.SetColumn(button, column);
        button.Classes.Add("taltanorKnopf");
        button.Classes.Add("k");
        button.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
        button.Bind(Button.CommandProperty, new Binding(commandPath));

        var icon = new Image
        {
            Width = 16,
            Height = 16,
        };
        button.Content = icon;
        // The binding has a Source but no path, so its value is the image name string itself,
        // which the converter turns into the image source.
        icon.Bind(Image.SourceProperty, new Binding
        {
            Source = image,
            Converter = TaltanorBildConverter.Instanz,
        });
        return button;
    }

    private static CheckBox AddCheckBox(Grid grid, int row, string contentPath, string checkedPath, string visiblePath)
    {
        var checkBox = new CheckBox();
        grid.Children.Add(checkBox);
        // No column is set, so the check box sits in column 0, in place of a label for its row.
        Grid.SetRow(checkBox, row);
        checkBox.Classes.Add("taltanor");
        checkBox.Margin = new Thickness(3, 3, 3, 3);
        // MinHeight 0 lets the check box shrink to the row height used by the labels and fields
        // beside it.
        checkBox.MinHeight = 0;
        checkBox.Bind(ContentControl.ContentProperty, new Binding(contentPath));
        checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding(checkedPath));
        checkBox.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
        return checkBox;
    }
}
