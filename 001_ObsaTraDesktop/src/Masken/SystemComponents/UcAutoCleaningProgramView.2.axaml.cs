/*
 * Builds the whole auto-cleaning program editor in code and binds each control by path to
 * properties of the view's data context. Small local helpers create the controls, and Named
 * registers each named one in a single NameScope. That scope is attached to the view and completed
 * only after the last control exists. The tree holds a seven-row field grid, a tapline panel with
 * an add button over a data grid of step columns, and a totals row. The field and totals grids
 * line up through shared column size groups scoped to tlpGlobal.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Data.Daten;
using ObsaTra.Model.System.Components;
using ObsaTra.Model.System.View;
using ObsaTra.Desktop.Detail;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.Services;

namespace ObsaTra.Desktop.Masken.SystemComponents;
public partial class UcAutoCleaningProgramView : MaskeView
{
    private void BuildLayout()
    {
        // Every named control is registered here while the tree is built, so every name passed to
        // Named must be unique within this method.
        var nameScope = new NameScope();

        // Sets the control's Name and registers it in the shared scope in one call, then returns
        // the same instance so it can wrap an object initializer inline. It must run before
        // nameScope.Complete at the end of the method.
        T Named<T>(T control, string name) where T : Control
        {
            control.Name = name;
            nameScope.Register(name, control);
            return control;
        }

        // Label backgrounds come from the "Marks" object: MarkerBinding("Name") binds path
        // "Marks.Name", and MarkeBrushConverter turns that value into the brush shown behind the
        // label.
        Binding MarkerBinding(string field) =>
            new Binding("Marks." + field) { Converter = MarkeBrushConverter.Instanz };

        // A fresh ColumnDefinitions is built for each grid that calls this. Columns 0 to 2 join
        // the size groups c0, c1 and c2, so label, editor and the 32-pixel column stay equally
        // wide in the field grid and the totals grid. Column 3 is sized alone in each grid.
        ColumnDefinitions SharedColumns()
        {
            var columns = new ColumnDefinitions();
            columns.Add(new ColumnDefinition(GridLength.Auto) { SharedSizeGroup = "c0" });
            columns.Add(new ColumnDefinition(GridLength.Auto) { SharedSizeGroup = "c1" });
            columns.Add(new ColumnDefinition(new GridLength(32, GridUnitType.Pixel)) { SharedSizeGroup = "c2" });
            columns.Add(new ColumnDefinition(GridLength.Auto));
            return columns;
        }

        // No column is set, so the label sits in column 0 of the given row. It shows the text from
        // textPath on the background from the matching Marks field.
        TextBlock FieldLabel(string name, int row, string textPath, string markerField)
        {
            var label = Named(new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(3, 0, 6, 0),
            }, name);
            Grid.SetRow(label, row);
            label.Bind(TextBlock.TextProperty, new Binding(textPath));
            label.Bind(TextBlock.BackgroundProperty, MarkerBinding(markerField));
            return label;
        }

        // Common layout for every editor in column 1: fixed width 182, a margin of 3 and the "taltanor"
        // style class. The Id box at row 0 repeats these settings by hand because it also binds
        // IsReadOnly and handles double taps.
        T FieldEditor<T>(T editor, string name, int row) where T : Control
        {
            Named(editor, name);
            Grid.SetRow(editor, row);
            Grid.SetColumn(editor, 1);
            editor.Width = 182;
            editor.Margin = new Thickness(3);
            editor.HorizontalAlignment = HorizontalAlignment.Left;
            editor.VerticalAlignment = VerticalAlignment.Center;
            editor.Classes.Add("taltanor");
            return editor;
        }

        // Builds a text box through FieldEditor and binds its text to textPath.
        TextBox TextEditor(string name, int row, string textPath)
        {
            var editor = FieldEditor(new TextBox(), name, row);
            editor.Bind(TextBox.TextProperty, new Binding(textPath));
            return editor;
        }

        // Builds a combo box through FieldEditor. Its items come from itemsPath, its selection
        // follows selectedPath, and each item is shown by its "Name" property.
        ComboBox Selection(string name, int row, string itemsPath, string selectedPath)
        {
            var selection = FieldEditor(new ComboBox(), name, row);
            selection.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
            selection.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectedPath));
            selection.DisplayMemberBinding = new Binding("Name");
            return selection;
        }

        // Both template arguments, the item and the name scope, are ignored. build runs once for
        // each realized cell, so every cell gets its own control, and the cell's data context
        // supplies the TaplineZeile its bindings read.
        FuncDataTemplate<TaplineZeile> CellTemplate(Func<Control> build) =>
            new FuncDataTemplate<TaplineZeile>((_, _) => build());

        // A column counts as editable unless readOnly is true. If editingCell is null, no editing
        // template is set. The view is passed as anchor because a DataGridColumn is not a control
        // in the visual tree, and the anchor lets the header path resolve against the view's data
        // context.
        DataGridTemplateColumn TaplineColumn(string headerPath, double width, bool readOnly, Func<Control> cell, Func<Control>? editingCell)
        {
            var column = new DataGridTemplateColumn
            {
                Width = new DataGridLength(width),
                CellTemplate = CellTemplate(cell),
            };
            if (readOnly)
            {
                column.IsReadOnly = true;
            }
            if (editingCell != null)
            {
                column.CellEditingTemplate = CellTemplate(editingCell);
            }
            column.Bind(DataGridColumn.HeaderProperty, new Binding(headerPath), this);
            return column;
        }

        var root = new Panel();
        // IsEditable gates the root, so when it is false every field, the add button and the data
        // grid are disabled together.
        root.Bind(InputElement.IsEnabledProperty, new Binding("IsEditable"));
        Content = root;

        // Row 0 holds the field grid, row 1 is a 10-pixel gap, row 2 lets the tapline panel take
        // the remaining height, and row 3 holds the 30-pixel totals row.
        var tlpGlobal = Named(new Grid
        {
            Margin = new Thickness(0, 2, 0, 0),
            RowDefinitions = new RowDefinitions("Auto,10,*,30"),
        }, "tlpGlobal");
        tlpGlobal.Bind(Visual.IsVisibleProperty, new Binding("IsProgramSelected"));
        // Makes tlpGlobal the scope for the c0 to c2 size groups, so the field grid in row 0 and
        // the totals grid in row 3 share widths.
        Grid.SetIsSharedSizeScope(tlpGlobal, true);
        root.Children.Add(tlpGlobal);

        // Seven 28-pixel rows, one per field, numbered 0 to 6 in the order added below.
        var fields = new Grid
        {
            RowDefinitions = new RowDefinitions("28,28,28,28,28,28,28"),
            HorizontalAlignment = HorizontalAlignment.Left,
            ColumnDefinitions = SharedColumns(),
        };
        tlpGlobal.Children.Add(fields);

        fields.Children.Add(FieldLabel("lblId", 0, "IdLabel", "Id"));
        // No row is set, so the Id box sits in row 0 next to lblId.
        var edtId = Named(new TextBox
        {
            Width = 182,
            Margin = new Thickness(3),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
        }, "edtId");
        Grid.SetColumn(edtId, 1);
        edtId.Classes.Add("taltanor");
        edtId.Bind(TextBox.TextProperty, new Binding("Id"));
        edtId.Bind(TextBox.IsReadOnlyProperty, new Binding("IsIdReadOnly"));
        edtId.AddHandler(InputElement.DoubleTappedEvent, EdtId_DoubleTapped, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        fields.Children.Add(edtId);

        fields.Children.Add(FieldLabel("lblName", 1, "NameLabel", "Name"));
        fields.Children.Add(TextEditor("edtName", 1, "Name"));

        fields.Children.Add(FieldLabel("lblDescription", 2, "DescriptionLabel", "Description"));
        fields.Children.Add(TextEditor("edtDescription", 2, "Description"));

        fields.Children.Add(FieldLabel("lblWaitTimeSec", 3, "WaitTimeSecLabel", "WaitTimeSec"));
        fields.Children.Add(TextEditor("edtWaitTimeSec", 3, "WaitTimeSec"));

        // The seconds unit text sits right of the wait-time editor in row 3 and spans the 32-pixel
        // shared column and the free column after it.
        var lblWaitTimeSecMe = Named(new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(3, 0, 3, 0),
        }, "lblWaitTimeSecMe");
        Grid.SetRow(lblWaitTimeSecMe, 3);
        Grid.SetColumn(lblWaitTimeSecMe, 2);
        Grid.SetColumnSpan(lblWaitTimeSecMe, 2);
        lblWaitTimeSecMe.Bind(TextBlock.TextProperty, new Binding("WaitTimeSecUnitLabel"));
        fields.Children.Add(lblWaitTimeSecMe);

        fields.Children.Add(FieldLabel("lblFlushMedium", 4, "FlushMediumLabel", "FlushMedium"));
        fields.Children.Add(Selection("drpFlushMedium", 4, "FlushMedia", "SelectedFlushMedium"));

        fields.Children.Add(FieldLabel("lblRinseMedium", 5, "RinseMediumLabel", "RinseMedium"));
        fields.Children.Add(Selection("drpRinseMedium", 5, "RinseMedia", "SelectedRinseMedium"));

        fields.Children.Add(FieldLabel("lblCleaningMasterModuleId", 6, "CleaningMasterModuleIdLabel", "CleaningMasterModuleId"));
        fields.Children.Add(Selection("drpCleaningMasterModuleId", 6, "CleaningMasterModules", "SelectedCleaningMasterModule"));

        // The button bar is docked to the top. The data grid is added last, so the dock panel's
        // last-child fill gives it the rest of the height.
        var pnlCleaningTaplines = Named(new DockPanel { Margin = new Thickness(3) }, "pnlCleaningTaplines");
        Grid.SetRow(pnlCleaningTaplines, 2);
        // The tapline area can be hidden on its own while the fields and totals stay visible under
        // IsProgramSelected.
        pnlCleaningTaplines.Bind(Visual.IsVisibleProperty, new Binding("ShowTaplines"));
        tlpGlobal.Children.Add(pnlCleaningTaplines);

        var buttonBar = new Panel { Height = 34 };
        DockPanel.SetDock(buttonBar, Dock.Top);
        pnlCleaningTaplines.Children.Add(buttonBar);

        var btnNewBeverageLine = Named(new Button
        {
            Height = 28,
            MinWidth = 87,
            Margin = new Thickness(3),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
        }, "btnNewBeverageLine");
        btnNewBeverageLine.Classes.Add("taltanorKnopf");
        btnNewBeverageLine.AddHandler(Button.ClickEvent, BtnNewBeverageLine_Click, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        buttonBar.Children.Add(btnNewBeverageLine);

        var buttonContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        btnNewBeverageLine.Content = buttonContent;
        var buttonImage = new Image { Width = 16, Height = 16 };
        // This binding has no path and a string source, so its value is the string itself, which
        // TaltanorBildConverter turns into the button's icon.
        buttonImage.Bind(Image.SourceProperty, new Binding { Source = "Add_On_16px", Converter = TaltanorBildConverter.Instanz });
        buttonContent.Children.Add(buttonImage);
        var buttonText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        buttonText.Bind(TextBlock.TextProperty, new Binding("NewBeverageLineLabel"));
        buttonContent.Children.Add(buttonText);

        // 0x00FFFFFF has alpha 0, so rows are transparent and the cell style below paints them. A
        // NaN header height lets headers size to their text, and only the columns added below
        // exist because auto-generation is off.
        var dtgrdTaplines = Named(new DataGrid
        {
            IsReadOnly = false,
            RowBackground = new ImmutableSolidColorBrush(0x00FFFFFF),
            CanUserSortColumns = false,
            CanUserReorderColumns = false,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            RowHeight = 22,
            ColumnHeaderHeight = double.NaN,
            SelectionMode = DataGridSelectionMode.Single,
            AutoGenerateColumns = false,
            GridLinesVisibility = DataGridGridLinesVisibility.All,
            BorderBrush = new ImmutableSolidColorBrush(0xFF828790),
            BorderThickness = new Thickness(1),
        }, "dtgrdTaplines");
        dtgrdTaplines.Classes.Add("taltanor");
        dtgrdTaplines.Classes.Add("kopfMitte");
        dtgrdTaplines.Bind(DataGrid.ItemsSourceProperty, new Binding("Taplines"));
        // The font size follows the "Schema.Haupt.Groesse" resource and updates whenever that
        // resource changes.
        dtgrdTaplines.Bind(TemplatedControl.FontSizeProperty, dtgrdTaplines.GetResourceObservable("Schema.Haupt.Groesse"));

        dtgrdTaplines.Styles.Add(new Style(x => x.OfType<DataGridCell>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)),
            }
        });
        // Selected and hovered rows keep their background rectangle at opacity 0, so they look the
        // same as other rows.
        dtgrdTaplines.Styles.Add(new Style(x => x.OfType<DataGridRow>().Class(":selected").Template().OfType<Rectangle>().Name("BackgroundRectangle"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 0d) }
        });
        dtgrdTaplines.Styles.Add(new Style(x => x.OfType<DataGridRow>().Class(":pointerover").Template().OfType<Rectangle>().Name("BackgroundRectangle"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 0d) }
        });
        dtgrdTaplines.Styles.Add(new Style(x => x.OfType<DataGridColumnHeader>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(1, 2, 1, 2)),
                new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center),
            }
        });
        // Applies only to text boxes that carry the "zelle" class inside this grid. A zero minimum
        // height, no border and 11-point text let them fit into the 22-pixel rows.
        dtgrdTaplines.Styles.Add(new Style(x => x.OfType<TextBox>().Class("zelle"))
        {
            Setters =
            {
                new Setter(Layoutable.MinHeightProperty, 0d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(2, 0, 2, 0)),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.FontSizeProperty, 11d),
                new Setter(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center),
            }
        });

        // Two read-only leading columns (160 and 60 pixels) are followed by ten editable 110-pixel
        // step columns. Each step column pairs a display builder with an editing builder, and its
        // header comes from StepHeaders.Step1 to Step10.
        dtgrdTaplines.Columns.Add(TaplineColumn("Column1Header", 160, true, BuildTaplineCell1, null));
        dtgrdTaplines.Columns.Add(TaplineColumn("Column2Header", 60, true, BuildTaplineCell2, null));
        dtgrdTaplines.Columns.Add(TaplineColumn("StepHeaders.Step1", 110, false, BuildTaplineCell3, BuildTaplineCell4));
        dtgrdTaplines.Columns.Add(TaplineColumn("StepHeaders.Step2", 110, false, BuildTaplineCell5, BuildTaplineCell6));
        dtgrdTaplines.Columns.Add(TaplineColumn("StepHeaders.Step3", 110, false, BuildTaplineCell7, BuildTaplineCell8));
        dtgrdTaplines.Columns.Add(TaplineColumn("StepHeaders.Step4", 110, false, BuildTaplineCell9, BuildTaplineCell10));
        dtgrdTaplines.Columns.Add(TaplineColumn("StepHeaders.Step5", 110, false, BuildTaplineCell11, BuildTaplineCell12));
        dtgrdTaplines.Columns.Add(TaplineColumn("StepHeaders.Step6", 110, false, BuildTaplineCell13, BuildTaplineCell14));
        dtgrdTaplines.Columns.Add(TaplineColumn("StepHeaders.Step7", 110, false, BuildTaplineCell15, BuildTaplineCell16));
        dtgrdTaplines.Columns.Add(TaplineColumn("StepHeaders.Step8", 110, false, BuildTaplineCell17, BuildTaplineCell18));
        dtgrdTaplines.Columns.Add(TaplineColumn("StepHeaders.Step9", 110, false, BuildTaplineCell19, BuildTaplineCell20));
        dtgrdTaplines.Columns.Add(TaplineColumn("StepHeaders.Step10", 110, false, BuildTaplineCell21, BuildTaplineCell22));

        // The closing 50-pixel column is not built by TaplineColumn. Its header is a non-wrapping
        // TextBlock whose own text binding supplies the header.
        var lastHeader = new TextBlock { TextWrapping = TextWrapping.NoWrap };
        lastHeader.Bind(TextBlock.TextProperty, new Binding("Column13Header"));
        var lastColumn = new DataGridTemplateColumn
        {
            Width = new DataGridLength(50),
            IsReadOnly = true,
            Header = lastHeader,
            CellTemplate = CellTemplate(BuildTaplineCell23),
        };
        dtgrdTaplines.Columns.Add(lastColumn);

        pnlCleaningTaplines.Children.Add(dtgrdTaplines);

        // No row definitions are given, so both totals labels share the grid's single row.
        // lblLeitungsgesamtinhalt stays in column 0, aligned with the field labels, and
        // lblMaximaleLaugenmenge goes to the unshared column 3.
        var totals = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            ColumnDefinitions = SharedColumns(),
        };
        Grid.SetRow(totals, 3);
        tlpGlobal.Children.Add(totals);

        var lblLeitungsgesamtinhalt = Named(new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(3, 0, 3, 0),
        }, "lblLeitungsgesamtinhalt");
        lblLeitungsgesamtinhalt.Bind(TextBlock.TextProperty, new Binding("TotalLineContentLabel"));
        totals.Children.Add(lblLeitungsgesamtinhalt);

        var lblMaximaleLaugenmenge = Named(new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(3, 0, 3, 0),
        }, "lblMaximaleLaugenmenge");
        Grid.SetColumn(lblMaximaleLaugenmenge, 3);
        lblMaximaleLaugenmenge.Bind(TextBlock.TextProperty, new Binding("MaxLyeAmountLabel"));
        lblMaximaleLaugenmenge.Bind(TextBlock.BackgroundProperty, MarkerBinding("MaxLyeAmount"));
        totals.Children.Add(lblMaximaleLaugenmenge);

        // Attaching the scope makes the registered names findable from this view. Complete is
        // called last, once every control has been registered.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }
}
