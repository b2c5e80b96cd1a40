/*
 * Builds the scale view's control tree in code and makes it the view's Content. BuildLayout stacks
 * three sections: a grid of scale properties and weights, a group for open-cargo settings, and a
 * grid with the assigned scale and two read-only data grids. Small static factories create each
 * control with its margin, style class and bindings, and Place puts it in a grid cell. Every
 * binding names only a path, so it resolves against the DataContext the controls inherit from the
 * view. The name scope gets its single registration while the sections are built and is completed
 * only afterwards.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using ObsaTra.Desktop.Common;
using ObsaTra.Desktop.Enums;
using ObsaTra.Desktop.Masken.Stammdaten.Article;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.Stammdaten.Scales;

public partial class UcScaleOpenCargoView : MaskeView
{
    private static readonly IBrush GridBorderBrush = new ImmutableSolidColorBrush(0xFF828790);
    private static readonly IBrush GridBackground = new ImmutableSolidColorBrush(0xFFABABAB);

    private void BuildLayout()
    {
        // One scope is created up front and passed to BuildScaleGrid so that edtDescription can be
        // found by name. It is attached to the view and completed only after all three sections
        // exist, because Avalonia's NameScope refuses registrations once completed.
        var nameScope = new NameScope();

        var root = new StackPanel
        {
            Margin = new Thickness(3, 2, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top
        };
        // Hiding this root StackPanel through IsScaleVisible hides all three sections at once.
        root.Bind(Visual.IsVisibleProperty, new Binding("IsScaleVisible"));
        Content = root;

        // Children of a StackPanel stack in insertion order, so these calls fix the top-to-bottom
        // order of the sections.
        root.Children.Add(BuildScaleGrid(nameScope));
        root.Children.Add(BuildOpenCargoGroup());
        root.Children.Add(BuildAssignmentGrid());

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// The value column is 256 pixels wide, and the 9-pixel third column holds only the narrow
    /// translation selector next to the description box.
    /// </summary>
    private static Grid BuildScaleGrid(NameScope nameScope)
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("107,256,9"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto")
        };

        grid.Children.Add(CreateLabel("LblDescription", "Description"));

        var edtDescription = Place(CreateTextBox("Description"), 0, 1);
        edtDescription.Name = "edtDescription";
        // Of all the controls built in this class, only this text box is registered, so it is the
        // only one the name scope can find.
        nameScope.Register("edtDescription", edtDescription);
        edtDescription.Bind(TextBox.MaxLengthProperty, new Binding("DescriptionMaxLength"));
        grid.Children.Add(edtDescription);

        var translationBox = Place(CreateComboBox("DescriptionTranslations", "SelectedDescriptionTranslation", "Language"), 0, 2);
        // MinWidth is cleared so that a minimum width cannot raise the explicit Width of 3, which
        // keeps the box inside its 9-pixel column.
        translationBox.MinWidth = 0;
        translationBox.Width = 3;
        translationBox.Height = 21;
        translationBox.Padding = new Thickness(0);
        grid.Children.Add(translationBox);

        grid.Children.Add(Place(CreateLabel("LblWeights"), 1, 0));
        // The weight grid spans columns 1 and 2 (256 + 9 pixels), so it is not limited to the
        // value column.
        grid.Children.Add(Place(BuildWeightGrid(), 1, 1, 2));

        grid.Children.Add(Place(CreateLabel("LblScaleType", "ScaleType"), 2, 0));
        var scaleTypeBox = Place(CreateComboBox("ScaleTypes", "SelectedScaleType", "Name"), 2, 1);
        scaleTypeBox.HorizontalAlignment = HorizontalAlignment.Stretch;
        grid.Children.Add(scaleTypeBox);

        return grid;
    }

    /// <summary>
    /// Rows 0 to 2 are numeric values with a unit label in the third column, and rows 3 to 5 are
    /// check boxes that leave that column empty.
    /// </summary>
    private static Grid BuildWeightGrid()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("163,87,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto"),
            Margin = new Thickness(0, 3, 0, 3)
        };

        AddValueRow(grid, 0, "Tara");
        AddValueRow(grid, 1, "MinWeight");
        AddValueRow(grid, 2, "MaxWeight");
        AddCheckRow(grid, 3, "AutoTara");
        AddCheckRow(grid, 4, "Active");
        AddCheckRow(grid, 5, "Locked");

        return grid;
    }

    /// <summary>
    /// Label text comes from "Lbl" + name and is marked through the same name, the box binds the
    /// name, and the unit label binds name + "Unit" with no mark. For "Tara" this gives LblTara,
    /// Tara and TaraUnit.
    /// </summary>
    private static void AddValueRow(Grid grid, int row, string name)
    {
        grid.Children.Add(Place(CreateLabel("Lbl" + name, name), row, 0));
        grid.Children.Add(Place(CreateTextBox(name), row, 1));
        grid.Children.Add(Place(CreateLabel(name + "Unit"), row, 2));
    }

    private static void AddCheckRow(Grid grid, int row, string name)
    {
        grid.Children.Add(Place(CreateLabel("Lbl" + name, name), row, 0));
        grid.Children.Add(Place(CreateCheckBox(name), row, 1));
    }

    private static HeaderedContentControl BuildOpenCargoGroup()
    {
        var group = new HeaderedContentControl
        {
            MinWidth = 366,
            Margin = new Thickness(3),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        // The group takes its frame from the "gruppe" style class, and its header text comes from
        // LblOpenCargo.
        group.Classes.Add("gruppe");
        group.Bind(HeaderedContentControl.HeaderProperty, new Binding("LblOpenCargo"));
        group.Bind(Visual.IsVisibleProperty, new Binding("IsOpenCargoVisible"));

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("159,21,102,Auto"),
            RowDefinitions = new RowDefinitions("23,Auto,Auto,Auto,Auto"),
            Margin = new Thickness(0, 4, 0, 3),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        group.Content = grid;

        grid.Children.Add(CreateLabel("LblOpenCargoEnabled", "OpenCargoEnabled"));

        // The check box and its hint share columns 1 and 2 (21 + 102 pixels), so the hint text
        // starts right after the check box.
        var enabledPanel = Place(new StackPanel { Orientation = Orientation.Horizontal }, 0, 1, 2);
        enabledPanel.Children.Add(CreateCheckBox("OpenCargoEnabled"));
        var enabledHint = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 3, 0)
        };
        enabledHint.Bind(TextBlock.TextProperty, new Binding("LblOpenCargoEnabledHint"));
        enabledPanel.Children.Add(enabledHint);
        grid.Children.Add(enabledPanel);

        // There is no container for the detail rows, so each label, box and unit label binds its
        // own IsVisible to this path.
        const string detailsVisiblePath = "ShowOpenCargoDetails";

        grid.Children.Add(Place(CreateLabel("LblTimeout", "Timeout", detailsVisiblePath), 1, 0));

        var timeoutCheck = Place(CreateCheckBox("TimeoutEnabled"), 1, 1);
        timeoutCheck.Bind(Visual.IsVisibleProperty, new Binding(detailsVisiblePath));
        grid.Children.Add(timeoutCheck);

        // The box is 96 pixels wide, and with a 3-pixel margin on each side it fills the 102-pixel
        // column exactly. It can be edited only while TimeoutEnabled is true.
        var timeoutBox = Place(CreateTextBox("Timeout"), 1, 2);
        timeoutBox.Width = 96;
        timeoutBox.HorizontalAlignment = HorizontalAlignment.Left;
        timeoutBox.Bind(InputElement.IsEnabledProperty, new Binding("TimeoutEnabled"));
        timeoutBox.Bind(Visual.IsVisibleProperty, new Binding(detailsVisiblePath));
        grid.Children.Add(timeoutBox);

        grid.Children.Add(Place(CreateLabel("TimeoutUnit", null, detailsVisiblePath), 1, 3));

        AddDetailRow(grid, 2, "Tolerance", detailsVisiblePath);
        AddDetailRow(grid, 3, "MinCargo", detailsVisiblePath);

        const string articleVisiblePath = "ShowCargoArticle";

        grid.Children.Add(Place(CreateLabel("LblCargoArticle", "CargoArticle", articleVisiblePath), 4, 0));

        // The article selector spans columns 1 to 3, so it can stretch across the Auto unit column
        // as well.
        var articleBox = Place(CreateComboBox("CargoArticles", "SelectedCargoArticle", "Description"), 4, 1, 3);
        articleBox.HorizontalAlignment = HorizontalAlignment.Stretch;
        articleBox.Bind(Visual.IsVisibleProperty, new Binding(articleVisiblePath));
        grid.Children.Add(articleBox);

        return group;
    }

    /// <summary>
    /// The value box spans columns 1 and 2, so it covers the space that the timeout row splits
    /// between its check box and its box. Its 117-pixel width plus 6 pixels of margin equals 21 +
    /// 102. All three controls hide together through visiblePath.
    /// </summary>
    private static void AddDetailRow(Grid grid, int row, string name, string visiblePath)
    {
        grid.Children.Add(Place(CreateLabel("Lbl" + name, name, visiblePath), row, 0));

        var valueBox = Place(CreateTextBox(name), row, 1, 2);
        valueBox.Width = 117;
        valueBox.HorizontalAlignment = HorizontalAlignment.Left;
        valueBox.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
        grid.Children.Add(valueBox);

        grid.Children.Add(Place(CreateLabel(name + "Unit", null, visiblePath), row, 3));
    }

    private Grid BuildAssignmentGrid()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("107,620"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto")
        };

        grid.Children.Add(CreateLabel("LblAssignedScale", "AssignedScale"));

        var assignedScaleBox = Place(CreateTextBox("AssignedScale"), 0, 1);
        assignedScaleBox.Width = 250;
        assignedScaleBox.HorizontalAlignment = HorizontalAlignment.Left;
        // The box is both read-only and disabled, so the assigned scale can be seen but not edited
        // or focused.
        assignedScaleBox.IsReadOnly = true;
        assignedScaleBox.IsEnabled = false;
        grid.Children.Add(assignedScaleBox);

        grid.Children.Add(Place(CreateLabel("LblScales"), 1, 0));

        var scalesGrid = Place(CreateDataGrid("Scales"), 1, 1);
        scalesGrid.Columns.Add(CreateTextColumn("LblNumber", "Number", 80));
        scalesGrid.Columns.Add(CreateTextColumn("LblScaleDescription", "Description", 250));
        // The template lambda ignores both of its arguments and builds a new cell from
        // BuildScaleCell each time it is called.
        scalesGrid.Columns.Add(CreateTemplateColumn(new FuncDataTemplate<Scale>((_, _) => BuildScaleCell())));
        grid.Children.Add(scalesGrid);

        grid.Children.Add(Place(CreateLabel("LblDedicatedArticles", "DedicatedArticles"), 2, 0));

        var articlesGrid = Place(CreateDataGrid("DedicatedArticles"), 2, 1);
        articlesGrid.Columns.Add(CreateTextColumn("LblArticleNumber", "ArticleNumber", 80));

        // No header path is passed, so CreateTextColumn binds no header. The header is set here as
        // a non-wrapping TextBlock bound to LblPlu instead.
        var pluColumn = CreateTextColumn(null, "Plu", 80);
        var pluHeader = new TextBlock { TextWrapping = TextWrapping.NoWrap };
        pluHeader.Bind(TextBlock.TextProperty, new Binding("LblPlu"));
        pluColumn.Header = pluHeader;
        articlesGrid.Columns.Add(pluColumn);

        articlesGrid.Columns.Add(CreateTextColumn("LblArticleName", "ArticleName", 150));
        articlesGrid.Columns.Add(CreateTextColumn("LblArticleGroup", "ArticleGroup", 100));
        articlesGrid.Columns.Add(CreateTextColumn("LblQuantity", "Quantity", 50));
        articlesGrid.Columns.Add(CreateTemplateColumn(new FuncDataTemplate<GridDedicatedArticle>((_, _) => BuildDedicatedArticleCell())));
        grid.Children.Add(articlesGrid);

        return grid;
    }

    /// <summary>
    /// Row and column are always set. The span is set only when it is above 1, because 1 is already
    /// the grid's default. The control is returned with its own type so that callers can keep
    /// setting type-specific properties.
    /// </summary>
    private static T Place<T>(T control, int row, int column, int columnSpan = 1) where T : Control
    {
        Grid.SetRow(control, row);
        Grid.SetColumn(control, column);
        if (columnSpan > 1)
            Grid.SetColumnSpan(control, columnSpan);
        return control;
    }

    /// <summary>
    /// Text always comes from textPath. A mark path binds Background to "Marke." + markPath through
    /// MarkeBrushConverter.Instanz. A visible path binds IsVisible. When either path is null, that
    /// binding is skipped.
    /// </summary>
    private static TextBlock CreateLabel(string textPath, string? markPath = null, string? visiblePath = null)
    {
        var label = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(3, 0, 3, 0)
        };
        label.Bind(TextBlock.TextProperty, new Binding(textPath));
        if (markPath != null)
            label.Bind(TextBlock.BackgroundProperty, new Binding("Marke." + markPath) { Converter = MarkeBrushConverter.Instanz });
        if (visiblePath != null)
            label.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
        return label;
    }

    private static TextBox CreateTextBox(string textPath)
    {
        var textBox = new TextBox { Margin = new Thickness(3) };
        textBox.Classes.Add("taltanor");
        textBox.Bind(TextBox.TextProperty, new Binding(textPath));
        return textBox;
    }

    private static CheckBox CreateCheckBox(string checkedPath)
    {
        var checkBox = new CheckBox { Margin = new Thickness(3) };
        checkBox.Classes.Add("taltanor");
        checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding(checkedPath));
        return checkBox;
    }

    private static ComboBox CreateComboBox(string itemsPath, string selectedPath, string displayPath)
    {
        var comboBox = new ComboBox { Margin = new Thickness(3) };
        comboBox.Classes.Add("taltanor");
        comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectedPath));
        // DisplayMemberBinding shows the displayPath property of each item, for example Name for
        // scale types and Description for cargo articles.
        comboBox.DisplayMemberBinding = new Binding(displayPath);
        return comboBox;
    }

    private static DataGrid CreateDataGrid(string itemsPath)
    {
        // Height is fixed at 80 pixels, so longer lists scroll inside the grid.
        // AutoGenerateColumns is off, so only the columns that callers add appear. The border and
        // background use the shared static immutable brushes.
        var dataGrid = new DataGrid
        {
            Height = 80,
            Margin = new Thickness(3),
            IsReadOnly = true,
            HeadersVisibility = DataGridHeadersVisibility.All,
            RowHeaderWidth = 40,
            ColumnHeaderHeight = 20,
            AutoGenerateColumns = false,
            BorderThickness = new Thickness(1),
            BorderBrush = GridBorderBrush,
            Background = GridBackground
        };
        dataGrid.Classes.Add("taltanor");
        dataGrid.Bind(DataGrid.ItemsSourceProperty, new Binding(itemsPath));
        return dataGrid;
    }

    private static DataGridTextColumn CreateTextColumn(string? headerPath, string bindingPath, double width)
    {
        // Width is a fixed pixel length taken from the caller. For example, 80 gives number-sized
        // columns and 250 gives description-sized ones.
        var column = new DataGridTextColumn
        {
            Binding = new Binding(bindingPath),
            Width = new DataGridLength(width)
        };
        if (headerPath != null)
            column.Bind(DataGridColumn.HeaderProperty, new Binding(headerPath));
        return column;
    }

    private static DataGridTemplateColumn CreateTemplateColumn(IDataTemplate cellTemplate)
    {
        var column = new DataGridTemplateColumn
        {
            Width = new DataGridLength(80),
            CellTemplate = cellTemplate
        };
        // Both action columns, in the scales grid and in the articles grid, take their header from
        // the same LblAction path and are 80 pixels wide.
        column.Bind(DataGridColumn.HeaderProperty, new Binding("LblAction"));
        return column;
    }
}
