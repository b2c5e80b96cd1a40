/*
 * Builds this view's control tree in code. Labels, text boxes, combo boxes, a check box and three
 * buttons are placed on an 11-row, 6-column grid, followed by a read-only three-column DataGrid.
 * These are stacked in a StackPanel inside a Panel whose IsEnabled follows IsMaskeEnabled. Almost
 * every text, list, selection, visibility and enabled state is bound by path to the DataContext,
 * and most label backgrounds come from Marke.* paths through MarkeBrushConverter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using ObsaTra.Model;
using ObsaTra.Base.Avalonia;
using ObsaTra.Desktop.Menue;
using ObsaTra.Base.Avalonia.ViewModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcEmptyIndicatorView : MaskeView
{
    private StackPanel tlpGlobal = null!;
    private TextBlock lblName = null!;
    private TextBox edtName = null!;
    private Button cmdSetDefaultText = null!;
    private TextBlock lblModulNumbers = null!;
    private TextBlock lblEmptyIndicatorCanNode = null!;
    private ComboBox drpEmptyIndicatorCanNode = null!;
    private ComboBox drpEmptyIndicatorCanNodeNumber = null!;
    private Button cmdNewCanTeilnehmer = null!;
    private TextBlock lblShare = null!;
    private ComboBox drpShare = null!;
    private TextBlock lblShareInfo = null!;
    private TextBlock lblShareModuleNr = null!;
    private TextBox edtShareModuleNr = null!;
    private TextBlock lblShareBus = null!;
    private TextBox edtShareBusId = null!;
    private TextBlock lblShareNumber = null!;
    private TextBox edtShareNumber = null!;
    private TextBlock lblType = null!;
    private ComboBox drpType = null!;
    private TextBlock lblMode = null!;
    private ComboBox drpMode = null!;
    private TextBlock lblMinAmountMl = null!;
    private TextBox nmMinAmountMl = null!;
    private TextBlock lblMinAmountMlInfo = null!;
    private TextBlock lblState = null!;
    private CheckBox chkbxState = null!;
    private TextBlock lblValve = null!;
    private ComboBox drpValve = null!;
    private Button cmdAddValve = null!;
    private DataGrid dgvTaplayout = null!;

    /// <summary>
    /// The control fields stay null until this runs. At the end, each control is registered under
    /// its Name in a new NameScope, which is set on the view and completed. Rows 4 to 6 of the grid
    /// are Auto-sized and hold the share detail editors, which show only while
    /// IsShareDetailsVisible is true.
    /// </summary>
    private void InitializeComponent()
    {
        static Binding MarkeBinding(string path) => new Binding(path) { Converter = MarkeBrushConverter.Instanz };

        static Image Bild(string name) => new Image
        {
            Width = 16,
            Height = 16,
            [!Image.SourceProperty] = new Binding { Source = name, Converter = TaltanorBildConverter.Instanz },
        };

        static DataGridTextColumn Spalte(string header, string path, double width)
        {
            var column = new DataGridTextColumn
            {
                Binding = new Binding(path),
                Width = new DataGridLength(width),
            };
            column.Bind(DataGridColumn.HeaderProperty, new Binding(header));
            return column;
        }

        lblName = new TextBlock
        {
            Name = "lblName",
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(3, 0, 4, 0),
            [!TextBlock.TextProperty] = new Binding("NameLabel"),
            [!TextBlock.BackgroundProperty] = MarkeBinding("Marke.Name"),
        };

        edtName = new TextBox
        {
            Name = "edtName",
            [Grid.ColumnProperty] = 1,
            [Grid.ColumnSpanProperty] = 3,
            Classes = { "taltanor" },
            [!IsEnabledProperty] = new Binding("IsNameEditable"),
            [!TextBox.TextProperty] = new Binding("Name"),
            [!TextBox.MaxLengthProperty] = new Binding("NameMaxLength"),
        };

        cmdSetDefaultText = new Button
        {
            Name = "cmdSetDefaultText",
            [Grid.ColumnProperty] = 4,
            Width = 32,
            Height = 23,
            Margin = new Thickness(7, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            Classes = { "taltanorKnopf" },
            [!IsVisibleProperty] = new Binding("IsSetDefaultTextVisible"),
            [!IsEnabledProperty] = new Binding("IsNameEditable"),
            Content = Bild("Reset_16px"),
        };
        cmdSetDefaultText.Click += CmdSetDefaultText_Click;

        lblModulNumbers = new TextBlock
        {
            Name = "lblModulNumbers",
            [Grid.ColumnProperty] = 5,
            [Grid.RowSpanProperty] = 2,
            [!TextBlock.TextProperty] = new Binding("ModulNumbers"),
            [!IsVisibleProperty] = new Binding("IsModulNumbersVisible"),
            FontSize = 16,
            Margin = new Thickness(7, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };

        lblEmptyIndicatorCanNode = new TextBlock
        {
            Name = "lblEmptyIndicatorCanNode",
            [Grid.RowProperty] = 1,
            [!TextBlock.TextProperty] = new Binding("EmptyIndicatorCanNodeLabel"),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(3, 0, 4, 0),
            [!TextBlock.BackgroundProperty] = MarkeBinding("Marke.EmptyIndicatorCanNode"),
        };

        drpEmptyIndicatorCanNode = new ComboBox
        {
            Name = "drpEmptyIndicatorCanNode",
            [Grid.RowProperty] = 1,
            [Grid.ColumnProperty] = 1,
            [Grid.ColumnSpanProperty] = 2,
            Width = 239,
            HorizontalAlignment = HorizontalAlignment.Left,
            Classes = { "taltanor" },
            [!IsEnabledProperty] = new Binding("IsCanNodeEditable"),
            [!ComboBox.ItemsSourceProperty] = new Binding("CanNodes"),
            [!ComboBox.SelectedItemProperty] = new Binding("SelectedCanNode"),
            DisplayMemberBinding = new Binding("Bezeichnung"),
        };

        drpEmptyIndicatorCanNodeNumber = new ComboBox
        {
            Name = "drpEmptyIndicatorCanNodeNumber",
            [Grid.RowProperty] = 1,
            [Grid.ColumnProperty] = 3,
            Width = 128,
            Margin = new Thickness(7, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            Classes = { "taltanor" },
            [!IsEnabledProperty] = new Binding("IsCanNodeEditable"),
            [!ComboBox.ItemsSourceProperty] = new Binding("CanNodeNumbers"),
            [!ComboBox.SelectedItemProperty] = new Binding("SelectedCanNodeNumber"),
            DisplayMemberBinding = new Binding("Text"),
        };

        cmdNewCanTeilnehmer = new Button
        {
            Name = "cmdNewCanTeilnehmer",
            [Grid.RowProperty] = 1,
            [Grid.ColumnProperty] = 4,
            Width = 32,
            Height = 23,
            Margin = new Thickness(7, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            Classes = { "taltanorKnopf" },
            [!IsEnabledProperty] = new Binding("IsNewCanTeilnehmerEnabled"),
            Tag = "CAN",
            Content = Bild("Add_On_16px"),
        };
        cmdNewCanTeilnehmer.Click += Popup_Click;

        lblShare = new TextBlock
        {
            Name = "lblShare",
            [Grid.RowProperty] = 2,
            [!TextBlock.TextProperty] = new Binding("ShareLabel"),
            [!IsVisibleProperty] = new Binding("IsShareVisible"),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(3, 0, 4, 0),
            [!TextBlock.BackgroundProperty] = MarkeBinding("Marke.Share"),
        };

        drpShare = new ComboBox
        {
            Name = "drpShare",
            [Grid.RowProperty] = 2,
            [Grid.ColumnProperty] = 1,
            Width = 84,
            HorizontalAlignment = HorizontalAlignment.Left,
            Classes = { "taltanor" },
            [!IsVisibleProperty] = new Binding("IsShareSelectable"),
            [!ComboBox.ItemsSourceProperty] = new Binding("Shares"),
            [!ComboBox.SelectedItemProperty] = new Binding("SelectedShare"),
            DisplayMemberBinding = new Binding("Text"),
        };

        lblShareInfo = new TextBlock
        {
            Name = "lblShareInfo",
            [Grid.RowProperty] = 2,
            [Grid.ColumnProperty] = 2,
            [Grid.ColumnSpanProperty] = 4,
            [!TextBlock.TextProperty] = new Binding("ShareInfo"),
            [!IsVisibleProperty] = new Binding("IsShareVisible"),
            VerticalAlignment = VerticalAlignment.Center,
        };

        lblShareModuleNr = new TextBlock
        {
            Name = "lblShareModuleNr",
            [Grid.RowProperty] = 3,
            [!TextBlock.TextProperty] = new Binding("ShareModuleNrLabel"),
            [!IsVisibleProperty] = new Binding("IsShareDetailsVisible"),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(3, 0, 4, 0),
            [!TextBlock.BackgroundProperty] = MarkeBinding("Marke.ShareModuleNr"),
        };

        edtShareModuleNr = new TextBox
        {
            Name = "edtShareModuleNr",
            [Grid.RowProperty] = 3,
            [Grid.ColumnProperty] = 1,
            Width = 44,
            Margin = new Thickness(0, 3, 0, 3),
            HorizontalAlignment = HorizontalAlignment.Left,
            Classes = { "taltanor" },
            [!IsVisibleProperty] = new Binding("IsShareDetailsVisible"),
            [!TextBox.TextProperty] = new Binding("ShareModuleNr"),
        };

        lblShareBus = new TextBlock
        {
            Name = "lblShareBus",
            [Grid.RowProperty] = 4,
            [!TextBlock.TextProperty] = new Binding("ShareBusLabel"),
            [!IsVisibleProperty] = new Binding("IsShareDetailsVisible"),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(3, 0, 4, 0),
            [!TextBlock.BackgroundProperty] = MarkeBinding("Marke.ShareBusId"),
        };

        edtShareBusId = new TextBox
        {
            Name = "edtShareBusId",
            [Grid.RowProperty] = 4,
            [Grid.ColumnProperty] = 1,
            Width = 44,
            Margin = new Thickness(0, 3, 0, 3),
            HorizontalAlignment = HorizontalAlignment.Left,
            Classes = { "taltanor" },
            [!IsVisibleProperty] = new Binding("IsShareDetailsVisible"),
            [!TextBox.TextProperty] = new Binding("ShareBusId"),
        };

        lblShareNumber = new TextBlock
        {
            Name = "lblShareNumber",
            [Grid.RowProperty] = 5,
            [!TextBlock.TextProperty] = new Binding("ShareNumberLabel"),
            [!IsVisibleProperty] = new Binding("IsShareDetailsVisible"),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(3, 0, 4, 0),
            [!TextBlock.BackgroundProperty] = MarkeBinding("Marke.ShareNumber"),
        };

        edtShareNumber = new TextBox
        {
            Name = "edtShareNumber",
            [Grid.RowProperty] = 5,
            [Grid.ColumnProperty] = 1,
            Width = 44,
            Margin = new Thickness(0, 3, 0, 3),
            HorizontalAlignment = HorizontalAlignment.Left,
            Classes = { "taltanor" },
            [!IsVisibleProperty] = new Binding("IsShareDetailsVisible"),
            [!TextBox.TextProperty] = new Binding("ShareNumber"),
        };

        lblType = new TextBlock
        {
            Name = "lblType",
            [Grid.RowProperty] = 6,
            [!TextBlock.TextProperty] = new Binding("TypeLabel"),
            [!IsVisibleProperty] = new Binding("IsSettingsVisible"),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(3, 0, 4, 0),
            [!TextBlock.BackgroundProperty] = MarkeBinding("Marke.Type"),
        };

        drpType = new ComboBox
        {
            Name = "drpType",
            [Grid.RowProperty] = 6,
            [Grid.ColumnProperty] = 1,
            Width = 120,
            Classes = { "taltanor" },
            [!IsVisibleProperty] = new Binding("IsSettingsVisible"),
            [!IsEnabledProperty] = new Binding("IsTypeEditable"),
            [!ComboBox.ItemsSourceProperty] = new Binding("Types"),
            [!ComboBox.SelectedItemProperty] = new Binding("SelectedType"),
            DisplayMemberBinding = new Binding("Text"),
        };

        lblMode = new TextBlock
        {
            Name = "lblMode",
            [Grid.RowProperty] = 7,
            [!TextBlock.TextProperty] = new Binding("ModeLabel"),
            [!IsVisibleProperty] = new Binding("IsSettingsVisible"),
            [!IsEnabledProperty] = new Binding("IsModeEditable"),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(3, 0, 4, 0),
            [!TextBlock.BackgroundProperty] = MarkeBinding("Marke.Mode"),
        };

        drpMode = new ComboBox
        {
            Name = "drpMode",
            [Grid.RowProperty] = 7,
            [Grid.ColumnProperty] = 1,
            Width = 120,
            Classes = { "taltanor" },
            [!IsVisibleProperty] = new Binding("IsSettingsVisible"),
            [!IsEnabledProperty] = new Binding("IsModeEditable"),
            [!ComboBox.ItemsSourceProperty] = new Binding("Modes"),
            [!ComboBox.SelectedItemProperty] = new Binding("SelectedMode"),
            DisplayMemberBinding = new Binding("Text"),
        };

        lblMinAmountMl = new TextBlock
        {
            Name = "lblMinAmountMl",
            [Grid.RowProperty] = 8,
            [!TextBlock.TextProperty] = new Binding("MinAmountMlLabel"),
            [!IsVisibleProperty] = new Binding("IsSettingsVisible"),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(3, 0, 4, 0),
            [!TextBlock.BackgroundProperty] = MarkeBinding("Marke.MinAmountMl"),
        };

        nmMinAmountMl = new TextBox
        {
            Name = "nmMinAmountMl",
            [Grid.RowProperty] = 8,
            [Grid.ColumnProperty] = 1,
            Width = 120,
            Classes = { "taltanor" },
            [!IsVisibleProperty] = new Binding("IsSettingsVisible"),
            [!IsEnabledProperty] = new Binding("IsMinAmountMlEditable"),
            [!TextBox.TextProperty] = new Binding("MinAmountMl"),
        };

        lblMinAmountMlInfo = new TextBlock
        {
            Name = "lblMinAmountMlInfo",
            [Grid.RowProperty] = 8,
            [Grid.ColumnProperty] = 2,
            [Grid.ColumnSpanProperty] = 3,
            [!TextBlock.TextProperty] = new Binding("MinAmountMlInfo"),
            [!IsVisibleProperty] = new Binding("IsSettingsVisible"),
            Margin = new Thickness(9, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };

        lblState = new TextBlock
        {
            Name = "lblState",
            [Grid.RowProperty] = 9,
            [!TextBlock.TextProperty] = new Binding("StateLabel"),
            [!IsVisibleProperty] = new Binding("IsSettingsVisible"),
            [!IsEnabledProperty] = new Binding("IsModeEditable"),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(3, 0, 4, 0),
            [!TextBlock.BackgroundProperty] = MarkeBinding("Marke.State"),
        };

        chkbxState = new CheckBox
        {
            Name = "chkbxState",
            [Grid.RowProperty] = 9,
            [Grid.ColumnProperty] = 1,
            [!IsVisibleProperty] = new Binding("IsSettingsVisible"),
            [!IsEnabledProperty] = new Binding("IsModeEditable"),
            [!CheckBox.IsCheckedProperty] = new Binding("State"),
        };

        lblValve = new TextBlock
        {
            Name = "lblValve",
            [Grid.RowProperty] = 10,
            [!TextBlock.TextProperty] = new Binding("ValveLabel"),
            [!IsVisibleProperty] = new Binding("IsValveVisible"),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(3, 0, 4, 0),
        };

        drpValve = new ComboBox
        {
            Name = "drpValve",
            [Grid.RowProperty] = 10,
            [Grid.ColumnProperty] = 1,
            [Grid.ColumnSpanProperty] = 2,
            Width = 239,
            HorizontalAlignment = HorizontalAlignment.Left,
            Classes = { "taltanor" },
            [!IsVisibleProperty] = new Binding("IsValveVisible"),
            [!ComboBox.ItemsSourceProperty] = new Binding("Valves"),
            [!ComboBox.SelectedItemProperty] = new Binding("SelectedValve"),
            DisplayMemberBinding = new Binding("Name"),
        };

        cmdAddValve = new Button
        {
            Name = "cmdAddValve",
            [Grid.RowProperty] = 10,
            [Grid.ColumnProperty] = 3,
            Width = 32,
            Height = 23,
            Margin = new Thickness(8, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            Classes = { "taltanorKnopf" },
            [!IsVisibleProperty] = new Binding("IsValveVisible"),
            Content = Bild("Add_On_16px"),
        };
        cmdAddValve.Click += CmdAddValve_Click;

        var grid = new Grid
        {
            RowDefinitions = new RowDefinitions("27,29,27,Auto,Auto,Auto,27,26,24,23,26"),
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto) { MinWidth = 100 },
                new ColumnDefinition(120, GridUnitType.Pixel),
                new ColumnDefinition(119, GridUnitType.Pixel),
                new ColumnDefinition(135, GridUnitType.Pixel),
                new ColumnDefinition(46, GridUnitType.Pixel),
                new ColumnDefinition(GridLength.Auto),
            },
            Children =
            {
                lblName, edtName, cmdSetDefaultText, lblModulNumbers,
                lblEmptyIndicatorCanNode, drpEmptyIndicatorCanNode, drpEmptyIndicatorCanNodeNumber, cmdNewCanTeilnehmer,
                lblShare, drpShare, lblShareInfo,
                lblShareModuleNr, edtShareModuleNr,
                lblShareBus, edtShareBusId,
                lblShareNumber, edtShareNumber,
                lblType, drpType,
                lblMode, drpMode,
                lblMinAmountMl, nmMinAmountMl, lblMinAmountMlInfo,
                lblState, chkbxState,
                lblValve, drpValve, cmdAddValve,
            },
        };

        dgvTaplayout = new DataGrid
        {
            Name = "dgvTaplayout",
            Margin = new Thickness(0, 6, 0, 0),
            ColumnHeaderHeight = 20,
            HeadersVisibility = DataGridHeadersVisibility.All,
            RowHeaderWidth = 41,
            Width = 473,
            Height = 193,
            HorizontalAlignment = HorizontalAlignment.Left,
            Classes = { "taltanor" },
            IsReadOnly = true,
            [!IsVisibleProperty] = new Binding("IsTaplayoutVisible"),
            [!DataGrid.ItemsSourceProperty] = new Binding("Taplayout"),
            AutoGenerateColumns = false,
            GridLinesVisibility = DataGridGridLinesVisibility.All,
            Background = new ImmutableSolidColorBrush(0xFFABABAB),
            BorderBrush = new ImmutableSolidColorBrush(0xFF828790),
            BorderThickness = new Thickness(1),
            Columns =
            {
                Spalte("Column1Header", "Column1", 100),
                Spalte("Column2Header", "Column2", 150),
                Spalte("Column3Header", "Column3", 150),
            },
        };
        dgvTaplayout.Bind(DataGrid.FontSizeProperty, dgvTaplayout.GetResourceObservable("Schema.Haupt.Groesse"));

        tlpGlobal = new StackPanel
        {
            Name = "tlpGlobal",
            [!IsVisibleProperty] = new Binding("IsGlobalVisible"),
            Margin = new Thickness(9, 2, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Children = { grid, dgvTaplayout },
        };

        Content = new Panel
        {
            [!IsEnabledProperty] = new Binding("IsMaskeEnabled"),
            Children = { tlpGlobal },
        };

        var nameScope = new NameScope();
        foreach (var control in new Control[]
        {
            tlpGlobal, lblName, edtName, cmdSetDefaultText, lblModulNumbers,
            lblEmptyIndicatorCanNode, drpEmptyIndicatorCanNode, drpEmptyIndicatorCanNodeNumber, cmdNewCanTeilnehmer,
            lblShare, drpShare, lblShareInfo, lblShareModuleNr, edtShareModuleNr,
            lblShareBus, edtShareBusId, lblShareNumber, edtShareNumber,
            lblType, drpType, lblMode, drpMode,
            lblMinAmountMl, nmMinAmountMl, lblMinAmountMlInfo, lblState, chkbxState,
            lblValve, drpValve, cmdAddValve, dgvTaplayout,
        })
        {
            nameScope.Register(control.Name!, control);
        }
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }
}
