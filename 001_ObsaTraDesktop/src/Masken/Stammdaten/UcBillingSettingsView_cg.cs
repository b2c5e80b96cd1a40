/*
 * Builds the billing-settings view in code by replacing the view's content with a scroll viewer
 * that holds a ten-row grid of labels, check boxes, combo boxes, text boxes, a bordered sub-grid
 * and a data grid. Each control is bound to a property path on the view's data context. Local
 * helpers build the repeated label, check box and combo box cells, and another helper gives
 * controls their names in one shared NameScope. That scope is attached to the view and completed
 * only after the whole tree is built. Bound flags, not code, control whether several controls are
 * visible or enabled.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcBillingSettingsView : MaskeView
{
    /// <summary>
    /// The method works on the passed view instead of an instance, and sets its Content to a newly
    /// built tree. Nearly all bindings use relative paths, so they resolve against the DataContext
    /// that the controls inherit. The time column header is the one exception and binds explicitly
    /// to the view.
    /// </summary>
    private static void PopulateLayout(IServiceProvider serviceProvider, UcBillingSettingsView view)
    {
        // This scope collects every control that is registered by name. It is attached to the view
        // only at the end, once the tree is built.
        var nameScope = new NameScope();

        // Gives the element its Name and adds it to the shared scope, so code can look it up by
        // that string. Each name passed to this helper must be unique.
        void Register(StyledElement element, string name)
        {
            element.Name = name;
            nameScope.Register(name, element);
        }

        // When the name is null, the label is placed without being registered. The marke flag
        // binds the background to the Parent.Background path through MarkeBrushConverter.Instanz.
        // The itemized label in row 3 is the only label that passes false.
        TextBlock AddLabel(Grid grid, string name, int row, string textPath, bool markeBackground)
        {
            var label = new TextBlock();
            if (name != null)
                Register(label, name);
            // No column is set, so the label stays in column 0, the label column of both grids.
            Grid.SetRow(label, row);
            label.Bind(TextBlock.TextProperty, new Binding(textPath));
            label.VerticalAlignment = VerticalAlignment.Center;
            label.Margin = new Thickness(3, 0, 6, 0);
            if (markeBackground)
                label.Bind(TextBlock.BackgroundProperty, new Binding("Parent.Background") { Converter = MarkeBrushConverter.Instanz });
            grid.Children.Add(label);
            return label;
        }

        // The check box is always placed in column 1. The margin comes from the caller: main-grid
        // rows use 3,4,3,4 and the itemized sub-grid uses 3,3,3,3.
        CheckBox AddCheckBox(Grid grid, string name, int row, Thickness margin, string isCheckedPath)
        {
            var checkBox = new CheckBox();
            if (name != null)
                Register(checkBox, name);
            Grid.SetRow(checkBox, row);
            Grid.SetColumn(checkBox, 1);
            checkBox.Margin = margin;
            checkBox.Classes.Add("taltanor");
            // ToggleButton.IsChecked binds two-way by default, so ticking the box writes back to
            // the bound path.
            checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding(isCheckedPath));
            grid.Children.Add(checkBox);
            return checkBox;
        }

        // Every combo box shows the "Text" member of its items, so any list bound here
        // must expose that property, including the e-mail and user view lists.
        ComboBox AddComboBox(Grid grid, string name, int row, int columnSpan, double width, string itemsPath, string selectedItemPath)
        {
            var comboBox = new ComboBox();
            if (name != null)
                Register(comboBox, name);
            Grid.SetRow(comboBox, row);
            Grid.SetColumn(comboBox, 1);
            // Grid's default span is 1, so the call only happens for wider controls. For example,
            // span 3 in the main grid covers columns 1 to 3.
            if (columnSpan > 1)
                Grid.SetColumnSpan(comboBox, columnSpan);
            // The itemized sub-grid uses width 161. The main grid uses 335, which matches the
            // Border and the DataGrid below, so those rows line up.
            comboBox.Width = width;
            comboBox.Margin = new Thickness(3, 3, 3, 3);
            comboBox.HorizontalAlignment = HorizontalAlignment.Left;
            comboBox.Classes.Add("taltanor");
            comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
            // SelectedItem binds two-way by default, so choosing an entry updates the bound
            // selection path.
            comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectedItemPath));
            comboBox.DisplayMemberBinding = new Binding("Text");
            grid.Children.Add(comboBox);
            return comboBox;
        }

        // Auto scroll bars let the fixed-width grid scroll when the view is smaller than its
        // content.
        var scrollViewer = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        view.Content = scrollViewer;

        // The four Auto columns hold the label, the main control, an extra input and a trailing
        // note. Rows 0 to 9 hold one setting each.
        var mainGrid = new Grid
        {
            Margin = new Thickness(3, 2, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto")
        };
        scrollViewer.Content = mainGrid;

        // Automatic billing group
        var lblAutomaticBillingGroup = AddLabel(mainGrid, "lblAutomaticBillingGroup", 0, "LblAutomaticBillingGroup", true);
        // The row 0 label and its text box both follow AutomaticBillingGroupVisible, so they hide
        // together.
        lblAutomaticBillingGroup.Bind(Visual.IsVisibleProperty, new Binding("AutomaticBillingGroupVisible"));

        // No row is set on this text box, so it sits in row 0. It spans columns 1 and 2.
        var nmAutomaticBillingGroup = new TextBox();
        Register(nmAutomaticBillingGroup, "nmAutomaticBillingGroup");
        Grid.SetColumn(nmAutomaticBillingGroup, 1);
        Grid.SetColumnSpan(nmAutomaticBillingGroup, 2);
        nmAutomaticBillingGroup.Width = 115;
        nmAutomaticBillingGroup.Margin = new Thickness(3, 3, 3, 3);
        nmAutomaticBillingGroup.HorizontalAlignment = HorizontalAlignment.Left;
        nmAutomaticBillingGroup.Classes.Add("taltanor");
        nmAutomaticBillingGroup.Bind(Visual.IsVisibleProperty, new Binding("AutomaticBillingGroupVisible"));
        nmAutomaticBillingGroup.Bind(TextBox.TextProperty, new Binding("NmAutomaticBillingGroup"));
        mainGrid.Children.Add(nmAutomaticBillingGroup);

        // Automatic billing
        AddLabel(mainGrid, "lblAutoBilling", 1, "LblAutoBilling", true);
        AddCheckBox(mainGrid, "chkAutoBilling", 1, new Thickness(3, 4, 3, 4), "ChkAutoBilling");

        // User start disabled
        AddLabel(mainGrid, "lblUserStartDisabled", 2, "LblUserStartDisabled", true);
        AddCheckBox(mainGrid, "chkUserStartDisabled", 2, new Thickness(3, 4, 3, 4), "ChkUserStartDisabled");

        // Itemized bill
        AddLabel(mainGrid, "lblItemized", 3, "LblItemized", false);

        // This Border frames the itemized-bill options as a group. It sits in row 3, spans columns
        // 1 to 3 and is 335 wide, the same width as the wide combo boxes and the data grid.
        var grbItemized = new Border();
        Register(grbItemized, "grbItemized");
        Grid.SetRow(grbItemized, 3);
        Grid.SetColumn(grbItemized, 1);
        Grid.SetColumnSpan(grbItemized, 3);
        grbItemized.Width = 335;
        grbItemized.Margin = new Thickness(3, 3, 3, 3);
        grbItemized.HorizontalAlignment = HorizontalAlignment.Left;
        grbItemized.BorderBrush = new ImmutableSolidColorBrush(Color.FromArgb(255, 220, 220, 220));
        grbItemized.BorderThickness = new Thickness(1, 1, 1, 1);
        grbItemized.Padding = new Thickness(3, 6, 3, 3);
        mainGrid.Children.Add(grbItemized);

        // The sub-grid's nine rows, numbered 0 to 8, match the nine label and control pairs added
        // below.
        var itemizedGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto")
        };
        grbItemized.Child = itemizedGrid;

        // The controls inside the itemized group get null names, so they are not registered and
        // cannot be found by name.
        AddLabel(itemizedGrid, null, 0, "LblListCredits", true);
        AddComboBox(itemizedGrid, null, 0, 1, 161, "ListCreditsItems", "DrpListCredits");

        AddLabel(itemizedGrid, null, 1, "LblListPools", true);
        AddCheckBox(itemizedGrid, null, 1, new Thickness(3, 3, 3, 3), "ChkListPools");

        AddLabel(itemizedGrid, null, 2, "LblPoolsDetailed", true);
        AddCheckBox(itemizedGrid, null, 2, new Thickness(3, 3, 3, 3), "ChkPoolsDetailed");

        AddLabel(itemizedGrid, null, 3, "LblListModeUnauthDrawings", true);
        AddComboBox(itemizedGrid, null, 3, 1, 161, "UnauthDrawingsItems", "DrpListModeUnauthDrawings");

        AddLabel(itemizedGrid, null, 4, "LblListModeUnauthTapActivities", true);
        AddComboBox(itemizedGrid, null, 4, 1, 161, "UnauthTapActivitiesItems", "DrpListModeUnauthTapActivities");

        AddLabel(itemizedGrid, null, 5, "LblListModeUnusedCredits", true);
        AddComboBox(itemizedGrid, null, 5, 1, 161, "UnusedCreditsItems", "DrpListModeUnusedCredits");

        AddLabel(itemizedGrid, null, 6, "LblListErrors", true);
        AddCheckBox(itemizedGrid, null, 6, new Thickness(3, 3, 3, 3), "ChkListErrors");

        AddLabel(itemizedGrid, null, 7, "LblListLogEvents", true);
        AddCheckBox(itemizedGrid, null, 7, new Thickness(3, 3, 3, 3), "ChkListLogEvents");

        AddLabel(itemizedGrid, null, 8, "LblListFlowCounterValues", true);
        AddCheckBox(itemizedGrid, null, 8, new Thickness(3, 3, 3, 3), "ChkListFlowCounterValues");

        // Export file
        AddLabel(mainGrid, "lblExportFile", 4, "LblExportFile", true);
        AddCheckBox(mainGrid, "chkExportFile", 4, new Thickness(3, 4, 3, 4), "ChkExportFile");

        // E-mail settings
        AddLabel(mainGrid, "lblEmailSettings", 5, "LblEmailSettings", true);
        // The combo boxes in rows 5 and 6 span three columns at width 335. Their item lists must
        // expose Text, as the helper's comment requires.
        AddComboBox(mainGrid, "drpEmailSettings", 5, 3, 335, "EmailSettingsItems", "DrpEmailSettings");

        // Summarized user view
        AddLabel(mainGrid, "lblSummarizedUserView", 6, "LblSummarizedUserView", true);
        AddComboBox(mainGrid, "drpSummarizedUserView", 6, 3, 335, "SummarizedUserViewItems", "DrpSummarizedUserView");

        // Shift report
        AddLabel(mainGrid, "lblShiftReport", 7, "LblShiftReport", true);
        AddCheckBox(mainGrid, "chkShiftReport", 7, new Thickness(3, 4, 3, 4), "ChkShiftReport");

        // Shift transition minutes
        var lblShiftTransitionMinutes = AddLabel(mainGrid, "lblShiftTransitionMinutes", 8, "LblShiftTransitionMinutes", true);
        // All four cells in row 8 follow ShiftTransitionVisible, so the whole row hides together.
        lblShiftTransitionMinutes.Bind(Visual.IsVisibleProperty, new Binding("ShiftTransitionVisible"));

        var chkShiftTransitionMinutes = AddCheckBox(mainGrid, "chkShiftTransitionMinutes", 8, new Thickness(3, 4, 3, 4), "ChkShiftTransitionMinutes");
        chkShiftTransitionMinutes.Bind(Visual.IsVisibleProperty, new Binding("ShiftTransitionVisible"));

        var nmShiftTransitionMinutes = new TextBox();
        Register(nmShiftTransitionMinutes, "nmShiftTransitionMinutes");
        Grid.SetRow(nmShiftTransitionMinutes, 8);
        // This text box is placed in column 2, next to the check box in column 1.
        Grid.SetColumn(nmShiftTransitionMinutes, 2);
        nmShiftTransitionMinutes.Width = 94;
        nmShiftTransitionMinutes.Margin = new Thickness(3, 3, 3, 3);
        nmShiftTransitionMinutes.HorizontalAlignment = HorizontalAlignment.Left;
        nmShiftTransitionMinutes.Classes.Add("taltanor");
        nmShiftTransitionMinutes.Bind(Visual.IsVisibleProperty, new Binding("ShiftTransitionVisible"));
        // The check box and this text box share the ChkShiftTransitionMinutes path. Ticking the
        // box enables the minutes field, and clearing it disables the field while keeping its
        // value bound.
        nmShiftTransitionMinutes.Bind(InputElement.IsEnabledProperty, new Binding("ChkShiftTransitionMinutes"));
        nmShiftTransitionMinutes.Bind(TextBox.TextProperty, new Binding("NmShiftTransitionMinutes"));
        mainGrid.Children.Add(nmShiftTransitionMinutes);

        var shiftTransitionInactive = new TextBlock();
        Grid.SetRow(shiftTransitionInactive, 8);
        Grid.SetColumn(shiftTransitionInactive, 3);
        shiftTransitionInactive.Bind(TextBlock.TextProperty, new Binding("LblShiftTransitionMinutesNotActive"));
        // The leading "!" negates the bound value, so this note shows only while
        // ChkShiftTransitionMinutes is false. When the value is true, the text box is enabled and
        // the note is hidden. The note has no name and is not registered.
        shiftTransitionInactive.Bind(Visual.IsVisibleProperty, new Binding("!ChkShiftTransitionMinutes"));
        shiftTransitionInactive.VerticalAlignment = VerticalAlignment.Center;
        shiftTransitionInactive.Margin = new Thickness(3, 0, 3, 0);
        mainGrid.Children.Add(shiftTransitionInactive);

        // Shift times per day
        AddLabel(mainGrid, "lblShiftDayTimes", 9, "LblShiftDayTimes", true);

        var dgvShiftDayTimes = new DataGrid();
        Register(dgvShiftDayTimes, "dgvShiftDayTimes");
        Grid.SetRow(dgvShiftDayTimes, 9);
        Grid.SetColumn(dgvShiftDayTimes, 1);
        Grid.SetColumnSpan(dgvShiftDayTimes, 3);
        dgvShiftDayTimes.Width = 335;
        dgvShiftDayTimes.Height = 191;
        dgvShiftDayTimes.Margin = new Thickness(3, 3, 3, 3);
        dgvShiftDayTimes.HorizontalAlignment = HorizontalAlignment.Left;
        dgvShiftDayTimes.Classes.Add("taltanor");
        // Rows come from ShiftDayTimes. Each cell's template binds within its row item.
        dgvShiftDayTimes.Bind(DataGrid.ItemsSourceProperty, new Binding("ShiftDayTimes"));
        // Columns are not generated from the items. Only the three template columns added below
        // appear.
        dgvShiftDayTimes.AutoGenerateColumns = false;
        dgvShiftDayTimes.HeadersVisibility = DataGridHeadersVisibility.Column;
        dgvShiftDayTimes.ColumnHeaderHeight = 20;
        dgvShiftDayTimes.CanUserSortColumns = false;
        dgvShiftDayTimes.CanUserReorderColumns = false;
        dgvShiftDayTimes.BorderBrush = new ImmutableSolidColorBrush(Color.FromArgb(255, 130, 135, 144));
        dgvShiftDayTimes.BorderThickness = new Thickness(1, 1, 1, 1);

        // The style applies only inside this grid and gives every cell a white background.
        var cellStyle = new Style(x => x.OfType<DataGridCell>());
        cellStyle.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(Colors.White)));
        dgvShiftDayTimes.Styles.Add(cellStyle);

        // The columns are 40, 120 and 60 wide, 220 in total, which fits within the grid's width of
        // 335. The first and last columns are read-only, so only the time column can be edited.
        dgvShiftDayTimes.Columns.Add(new DataGridTemplateColumn
        {
            Width = new DataGridLength(40),
            IsReadOnly = true,
            CellTemplate = NummerZellenVorlage()
        });

        var timeColumn = new DataGridTemplateColumn();
        // A DataGridColumn is not part of the visual tree and has no inherited DataContext. The
        // header therefore binds with the view as Source and reaches HdrTime through the view's
        // DataContext.
        timeColumn.Bind(DataGridColumn.HeaderProperty, new Binding("DataContext.HdrTime") { Source = view });
        timeColumn.Width = new DataGridLength(120);
        timeColumn.CellTemplate = BezeichnungZellenVorlage();
        // This column alone has an editing template, so its cells switch to that template when the
        // user edits them.
        timeColumn.CellEditingTemplate = BezeichnungBearbeitenVorlage();
        dgvShiftDayTimes.Columns.Add(timeColumn);

        // The delete column's template is built by an instance method on the view. The other two
        // templates come from static calls.
        dgvShiftDayTimes.Columns.Add(new DataGridTemplateColumn
        {
            Width = new DataGridLength(60),
            IsReadOnly = true,
            CellTemplate = view.LoeschenZellenVorlage()
        });

        mainGrid.Children.Add(dgvShiftDayTimes);

        // The scope is attached to the view and then completed. This happens only after every
        // Register call above, so all names are present when the scope is finished.
        NameScope.SetNameScope(view, nameScope);
        nameScope.Complete();
    }
}
