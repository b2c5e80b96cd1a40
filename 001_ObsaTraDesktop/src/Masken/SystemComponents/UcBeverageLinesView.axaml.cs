/*
 * Builds the whole view in code: a filterable, searchable grid of existing lines and a form for a
 * new line. The view model's IsNewLine shows one and hides the other, and the form's part buttons
 * open their own handlers.
 */
using Avalonia;
using Avalonia.Styling;
using System;
using Avalonia.Controls;
using System.Runtime.InteropServices;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using ObsaTra.Model.Masken.SystemComponents;
using errSys = ObsaTra.Model.TaltanorErrorHandling;
using ctrMsg = ObsaTra.Desktop.Masken.SMsgTxts;
using msgVwr = ObsaTra.Desktop.Global.CustomMessageBox;
using ObsaTra.Model.Masken;
using Avalonia.Interactivity;
using ObsaTra.Desktop.Masken.ViewModels.SystemComponents;
using ObsaTra.Model.GlobalVariables;
using ObsaTra.Model.Classes;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model.FileHandling;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace ObsaTra.Desktop.Masken.SystemComponents;
/// <summary>
/// interactions logic for UcBeverageLinesView.xaml
/// </summary>
public partial class UcBeverageLinesView : MaskeView
{
    /// <summary>
    /// Named registers every control in one name scope, which is attached to the view and completed
    /// only after all controls exist.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        T Named<T>(T control, string name) where T : Control
        {
            control.Name = name;
            nameScope.Register(name, control);
            return control;
        }

        Image CreateIcon(string imageName)
        {
            var icon = new Image { Width = 16, Height = 16 };
            icon.Bind(Image.SourceProperty, new Binding { Source = imageName, Converter = TaltanorBildConverter.Instanz });
            return icon;
        }

        IDataTemplate displayTemplate = BuildDisplayTemplate();
        Resources.Add("anzeige", displayTemplate);

        var rootPanel = new Panel();
        Content = rootPanel;
        rootPanel.Bind(InputElement.IsEnabledProperty, new Binding("IsEditable"));

        // list of the existing lines
        var pnlBeveragesLines = Named(new DockPanel(), "pnlBeveragesLines");
        rootPanel.Children.Add(pnlBeveragesLines);
        pnlBeveragesLines.Bind(Visual.IsVisibleProperty, new Binding("!IsNewLine"));

        var panel1 = Named(new DockPanel { Height = 44, LastChildFill = true }, "panel1");
        pnlBeveragesLines.Children.Add(panel1);
        DockPanel.SetDock(panel1, Dock.Top);

        void AddFilter(string name, string checkedPath, string textPath)
        {
            var checkBox = Named(new CheckBox { Margin = new Thickness(15, 0, 0, 0) }, name);
            panel1.Children.Add(checkBox);
            DockPanel.SetDock(checkBox, Dock.Left);
            checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding(checkedPath));

            var label = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 10, 0) };
            panel1.Children.Add(label);
            DockPanel.SetDock(label, Dock.Left);
            label.Bind(TextBlock.TextProperty, new Binding(textPath));
        }

        AddFilter("chkShowAll", "ShowAll", "ShowAllText");
        AddFilter("chkTapPool", "ShowTapPools", "TapPoolText");
        AddFilter("chkMainIngedient", "ShowMainIngredients", "MainIngredientText");
        AddFilter("chkAddition", "ShowAdditions", "AdditionText");

        var btnExport = Named(new Button { Width = 76, Height = 31, Margin = new Thickness(6, 3, 3, 0) }, "btnExport");
        panel1.Children.Add(btnExport);
        DockPanel.SetDock(btnExport, Dock.Right);
        btnExport.Classes.Add("taltanorKnopf");
        btnExport.Click += BtnExport_Click;
        var exportContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        btnExport.Content = exportContent;
        exportContent.Children.Add(CreateIcon("Export_16px"));
        var exportText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        exportText.Bind(TextBlock.TextProperty, new Binding("ExportText"));
        exportContent.Children.Add(exportText);

        var searchPictureBox = Named(new Image
        {
            Width = 16,
            Height = 16,
            Margin = new Thickness(15, 0, 6, 0),
            Cursor = new Cursor(StandardCursorType.Hand)
        }, "searchPictureBox");
        panel1.Children.Add(searchPictureBox);
        DockPanel.SetDock(searchPictureBox, Dock.Left);
        searchPictureBox.Bind(Image.SourceProperty, new Binding("SearchImage") { Converter = TaltanorBildConverter.Instanz });
        searchPictureBox.PointerPressed += SearchPictureBox_Click;

        var searchTextBox = Named(new TextBox { VerticalAlignment = VerticalAlignment.Center }, "searchTextBox");
        panel1.Children.Add(searchTextBox);
        searchTextBox.Classes.Add("taltanor");
        searchTextBox.Bind(TextBox.TextProperty, new Binding("SearchText"));

        var dtgrdBeveragesLines = Named(new DataGrid
        {
            Margin = new Thickness(3, 6, 3, 3),
            IsReadOnly = true,
            RowBackground = new ImmutableSolidColorBrush(0x00FFFFFFu),
            CanUserSortColumns = true,
            CanUserReorderColumns = false,
            HeadersVisibility = DataGridHeadersVisibility.All,
            RowHeaderWidth = 40,
            ColumnHeaderHeight = 31,
            RowHeight = 22,
            SelectionMode = DataGridSelectionMode.Single,
            AutoGenerateColumns = false,
            GridLinesVisibility = DataGridGridLinesVisibility.All,
            BorderBrush = new ImmutableSolidColorBrush(0xFF828790u),
            BorderThickness = new Thickness(1, 1, 1, 1),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        }, "dtgrdBeveragesLines");
        pnlBeveragesLines.Children.Add(dtgrdBeveragesLines);
        dtgrdBeveragesLines.Classes.Add("taltanor");
        dtgrdBeveragesLines.Classes.Add("kopfMitte");
        dtgrdBeveragesLines.Bind(Visual.IsVisibleProperty, new Binding("IsGridVisible"));
        dtgrdBeveragesLines.Bind(DataGrid.ItemsSourceProperty, new Binding("Lines"));
        dtgrdBeveragesLines.Bind(DataGrid.SelectedItemProperty, new Binding("SelectedLine"));
        dtgrdBeveragesLines.Bind(TemplatedControl.FontSizeProperty, new DynamicResourceExtension("Schema.Haupt.Groesse"));

        dtgrdBeveragesLines.Styles.Add(new Style(x => x.OfType<DataGridCell>())
        {
            Setters = { new Setter(TemplatedControl.PaddingProperty, new Thickness(0, 0, 0, 0)) }
        });
        dtgrdBeveragesLines.Styles.Add(new Style(x => x.OfType<DataGridRowHeader>())
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFFu)) }
        });
        dtgrdBeveragesLines.Styles.Add(new Style(x => x.OfType<DataGridRow>().Class(":selected").Template().OfType<Rectangle>().Name("BackgroundRectangle"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 0d) }
        });
        dtgrdBeveragesLines.Styles.Add(new Style(x => x.OfType<DataGridRow>().Class(":pointerover").Template().OfType<Rectangle>().Name("BackgroundRectangle"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 0d) }
        });

        void AddColumn(int columnIndex, string headerPath, double width, string visiblePath)
        {
            var column = new DataGridTemplateColumn
            {
                Width = new DataGridLength(width),
                CellTemplate = new FuncDataTemplate<LeitungsZeile>((_, _) => BuildCellContent(columnIndex))
            };
            column.Bind(DataGridColumn.HeaderProperty, new Binding(headerPath), dtgrdBeveragesLines);
            if (visiblePath != null)
            {
                column.Bind(DataGridColumn.IsVisibleProperty, new Binding(visiblePath), dtgrdBeveragesLines);
            }
            dtgrdBeveragesLines.Columns.Add(column);
        }

        AddColumn(1, "HeaderColumn1", 50, null);
        AddColumn(2, "HeaderColumn2", 150, null);
        AddColumn(3, "HeaderColumn3", 150, null);
        AddColumn(4, "HeaderColumn4", 100, null);
        AddColumn(5, "HeaderColumn5", 100, null);
        AddColumn(6, "HeaderColumn6", 100, null);
        AddColumn(7, "HeaderColumn7", 100, null);
        AddColumn(8, "HeaderColumn8", 150, null);
        AddColumn(9, "HeaderColumn9", 100, "ShowTapPoolColumn");
        AddColumn(10, "HeaderColumn10", 80, "ShowTapColumns");
        AddColumn(11, "HeaderColumn11", 90, "ShowTapColumns");
        AddColumn(12, "HeaderColumn12", 70, "ShowTapColumns");
        AddColumn(13, "HeaderColumn13", 50, null);
        AddColumn(14, "HeaderColumn14", 50, null);

        // form for a new line
        var pnlNewBevarageLine = Named(new StackPanel
        {
            Margin = new Thickness(16, 21, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Width = 663
        }, "pnlNewBevarageLine");
        rootPanel.Children.Add(pnlNewBevarageLine);
        pnlNewBevarageLine.Bind(Visual.IsVisibleProperty, new Binding("IsNewLine"));

        var tlpSelectTapPoolType = Named(new Border
        {
            Height = 44,
            Background = new ImmutableSolidColorBrush(0xFFABABABu)
        }, "tlpSelectTapPoolType");
        pnlNewBevarageLine.Children.Add(tlpSelectTapPoolType);
        var typeButtons = new StackPanel { Orientation = Orientation.Horizontal };
        tlpSelectTapPoolType.Child = typeButtons;

        void AddTypeButton(string name, string checkedPath, string contentPath)
        {
            var radioButton = Named(new RadioButton
            {
                GroupName = "typ",
                Margin = new Thickness(10, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            }, name);
            typeButtons.Children.Add(radioButton);
            radioButton.Bind(ToggleButton.IsCheckedProperty, new Binding(checkedPath));
            radioButton.Bind(ContentControl.ContentProperty, new Binding(contentPath));
        }

        AddTypeButton("rdbtnMainIndegient", "IsMainIngredient", "MainIngredientLabel");
        AddTypeButton("rdbtnAdditionDosed", "IsAdditionDosed", "AdditionDosedLabel");
        AddTypeButton("rdbtnAdditionManual", "IsAdditionManual", "AdditionManualLabel");
        AddTypeButton("rdbtnTapPool", "IsTapPool", "TapPoolLabel");
        AddTypeButton("rdbtnTap", "IsTap", "TapLabel");

        var tableLayoutPanel1 = Named(new Grid
        {
            Margin = new Thickness(0, 6, 0, 0),
            ColumnDefinitions = new ColumnDefinitions("165,165,333"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto")
        }, "tableLayoutPanel1");
        pnlNewBevarageLine.Children.Add(tableLayoutPanel1);

        void AddPartButton(string name, string rowPath, string visiblePath, string textKey, string textPath, EventHandler<RoutedEventArgs> click)
        {
            var button = Named(new Button
            {
                Height = 30,
                Margin = new Thickness(3, 3, 3, 3),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left
            }, name);
            tableLayoutPanel1.Children.Add(button);
            button.Bind(Grid.RowProperty, new Binding(rowPath));
            button.Classes.Add("taltanorKnopf");
            button.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
            button.Click += click;

            var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            button.Content = content;
            content.Children.Add(CreateIcon("Add_On_16px"));
            var text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            content.Children.Add(text);
            text.Bind(TextBlock.TextProperty, new MultiBinding
            {
                Converter = StrgTextConverter.Instanz,
                ConverterParameter = textKey,
                Bindings =
                {
                    new Binding(textPath),
                    new Binding("Status") { Source = StrgStatus.Instanz },
                    new Binding("IsEffectivelyEnabled")
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Button) }
                    }
                }
            });
        }

        void AddPartComboBox(string name, string rowPath, string visiblePath, string itemsPath, string selectedPath)
        {
            var comboBox = Named(new ComboBox { Width = 146, Margin = new Thickness(3, 3, 3, 3) }, name);
            tableLayoutPanel1.Children.Add(comboBox);
            comboBox.Bind(Grid.RowProperty, new Binding(rowPath));
            Grid.SetColumn(comboBox, 1);
            comboBox.Classes.Add("taltanor");
            comboBox.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
            comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
            comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectedPath));
            comboBox.ItemTemplate = displayTemplate;
        }

        TextBlock AddLabel(string name, string textPath, string visiblePath)
        {
            var label = Named(new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(3, 0, 3, 0) }, name);
            tableLayoutPanel1.Children.Add(label);
            label.Bind(TextBlock.TextProperty, new Binding(textPath));
            label.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
            return label;
        }

        void AddSizeTextBox(string name, int row, string textPath)
        {
            var textBox = Named(new TextBox
            {
                Width = 146,
                Margin = new Thickness(3, 6, 3, 6),
                HorizontalAlignment = HorizontalAlignment.Left
            }, name);
            tableLayoutPanel1.Children.Add(textBox);
            Grid.SetRow(textBox, row);
            Grid.SetColumn(textBox, 1);
            textBox.Classes.Add("taltanor");
            textBox.Bind(Visual.IsVisibleProperty, new Binding("IsLineSizeVisible"));
            textBox.Bind(TextBox.TextProperty, new Binding(textPath));
        }

        AddPartButton("btnAddValve", "ValveRow", "IsValveVisible", "LeitungVentil", "ValveButtonText", BtnAddValve_Click);

        var lblAddValve = AddLabel("lblAddValve", "ValveInfo", "IsValveVisible");
        lblAddValve.Bind(Grid.RowProperty, new Binding("ValveRow"));
        Grid.SetColumn(lblAddValve, 1);
        Grid.SetColumnSpan(lblAddValve, 2);

        AddPartButton("btnAddTapPool", "TapPoolRow", "IsTapPoolVisible", "LeitungZapfpool", "TapPoolButtonText", BtnAddTapPool_Click);
        AddPartComboBox("cmbxTapPool", "TapPoolRow", "IsTapPoolVisible", "TapPools", "SelectedTapPool");

        AddPartButton("btnAddFlowCounter", "FlowCounterRow", "IsFlowCounterVisible", "LeitungDurchflusszaehler", "FlowCounterButtonText", BtnAddFlowCounter_Click);
        AddPartComboBox("cmbxFlowCounter", "FlowCounterRow", "IsFlowCounterVisible", "FlowCounters", "SelectedFlowCounter");

        AddPartButton("btnAddEmptyIndicator", "EmptyIndicatorRow", "IsEmptyIndicatorVisible", "LeitungLeermelder", "EmptyIndicatorButtonText", BtnAddEmptyIndicator_Click);
        AddPartComboBox("cmbxEmptyIndicator", "EmptyIndicatorRow", "IsEmptyIndicatorVisible", "EmptyIndicators", "SelectedEmptyIndicator");

        var lblDrinkArticleGroup = AddLabel("lblDrinkArticleGroup", "DrinkArticleGroupText", "IsArticleGroupVisible");
        Grid.SetRow(lblDrinkArticleGroup, 4);

        var cmbxDrinkArticleGroup = Named(new ComboBox { Width = 146, Margin = new Thickness(3, 5, 3, 5) }, "cmbxDrinkArticleGroup");
        tableLayoutPanel1.Children.Add(cmbxDrinkArticleGroup);
        Grid.SetRow(cmbxDrinkArticleGroup, 4);
        Grid.SetColumn(cmbxDrinkArticleGroup, 1);
        cmbxDrinkArticleGroup.Classes.Add("taltanor");
        cmbxDrinkArticleGroup.Bind(Visual.IsVisibleProperty, new Binding("IsArticleGroupVisible"));
        cmbxDrinkArticleGroup.Bind(ItemsControl.ItemsSourceProperty, new Binding("DrinkArticleGroups"));
        cmbxDrinkArticleGroup.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedDrinkArticleGroup"));
        cmbxDrinkArticleGroup.DisplayMemberBinding = new Binding("Name");

        var lblLineLength = AddLabel("lblLineLength", "LineLengthText", "IsLineSizeVisible");
        Grid.SetRow(lblLineLength, 5);
        AddSizeTextBox("txtLineLength", 5, "LineLength");

        var lblLineDiameter = AddLabel("lblLineDiameter", "LineDiameterText", "IsLineSizeVisible");
        Grid.SetRow(lblLineDiameter, 6);
        AddSizeTextBox("txtLineDiameter", 6, "LineDiameter");

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }
}
