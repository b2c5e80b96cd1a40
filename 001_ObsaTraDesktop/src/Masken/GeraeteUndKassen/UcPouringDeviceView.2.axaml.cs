/*
 * Builds the pouring-device edit view in code: InitializeComponent stacks three bordered groups,
 * each a grid with bound captions in column 0 and bound inputs in column 1. All state flows
 * through bindings to the DataContext, with no event handlers, so the view only reads and writes
 * the properties named by the path strings. Every factory helper registers its named controls in
 * one NameScope created by InitializeComponent. That scope is attached to the view and completed
 * only after all three groups are built. Helpers set grid row and column before the caller adds
 * the control, except combo boxes, which the caller positions.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Immutable;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Menue;
using ObsaTra.Localization;
using ObsaTra.Models;
using ObsaTra.Data;
using System;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen;

/// <summary>
/// Maske zum Bearbeiten/Anlegen einer Schankanlagenvorgabe.
/// </summary>
public partial class UcPouringDeviceView : MaskeView
{
    /// <summary>
    /// Packed ARGB values with full alpha, turned into brushes for group frames and the two-tone
    /// section headers.
    /// </summary>
    private const uint GroupBorderColor = 0xFFDCDCDC;
    private const uint HeaderOuterBorderColor = 0xFFA0A0A0;
    private const uint HeaderInnerBorderColor = 0xFFFFFFFF;
    /// <summary>
    /// Display path for most combo boxes; the displays-and-main-locks combo uses "Anzeige" instead.
    /// </summary>
    private const string DisplayMemberPath = "Bezeichnung";

    /// <summary>
    /// The root's IsEnabled binding to IsEditable also disables every nested control, because a
    /// child is effectively enabled only while all its ancestors are.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        var root = new StackPanel
        {
            Margin = new Thickness(3, 5, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top
        };
        Content = root;
        root.Bind(Visual.IsVisibleProperty, new Binding("IsPouringDeviceVisible"));
        root.Bind(InputElement.IsEnabledProperty, new Binding("IsEditable"));

        root.Children.Add(CreateProtocolGroup(nameScope));
        root.Children.Add(CreateDeviceGroup(nameScope));
        root.Children.Add(CreatePortioningGroup(nameScope));

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Five rows: description, protocol, displays with an add button, serial interface, and in row
    /// 4 the serial parameter subgrid.
    /// </summary>
    private static Border CreateProtocolGroup(INameScope nameScope)
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto")
        };
        // The grid is already the border's child, so controls added to it afterwards still show
        // inside the group.
        var group = CreateGroup("grbProtokollParameter", new Thickness(3, 12, 3, 6), grid, nameScope);

        grid.Children.Add(CreateLabel("lblDescription", 0, "DescriptionLabel", "Marken.Description", nameScope));

        var description = Named(new TextBox
        {
            Width = 288,
            Margin = new Thickness(3),
            HorizontalAlignment = HorizontalAlignment.Left
        }, "edtDescription", nameScope);
        // The row is left at its default of 0, and the Left alignment comes from the initializer,
        // so PlaceInGrid is not needed here.
        Grid.SetColumn(description, 1);
        description.Classes.Add("taltanor");
        description.Bind(TextBox.TextProperty, new Binding("Description"));
        description.Bind(TextBox.MaxLengthProperty, new Binding("DescriptionMaxLength"));
        grid.Children.Add(description);

        grid.Children.Add(CreateLabel("lblProtocol", 1, "ProtocolLabel", "Marken.Protocol", nameScope));

        var protocol = CreateComboBox("drpProtocol", 288, "Protocols", "SelectedProtocol", DisplayMemberPath, nameScope);
        PlaceInGrid(protocol, 1);
        grid.Children.Add(protocol);

        grid.Children.Add(CreateLabel("lblDisplaysAndMainLocks", 2, "DisplaysAndMainLocksLabel", "Marken.DisplaysAndMainLocks", nameScope));

        var displaysPanel = new StackPanel { Orientation = Orientation.Horizontal };
        Grid.SetRow(displaysPanel, 2);
        Grid.SetColumn(displaysPanel, 1);
        // The panel carries the row and column, so this combo box is not positioned itself.
        displaysPanel.Children.Add(CreateComboBox("drpDisplaysAndMainLocks", 288, "DisplaysAndMainLocks", "SelectedDisplayAndMainLock", "Anzeige", nameScope));

        var addButton = Named(new Button
        {
            Width = 41,
            Height = 23,
            Margin = new Thickness(3),
            Padding = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Center
        }, "cmdAddKellnerschloss", nameScope);
        addButton.Classes.Add("taltanorKnopf");
        addButton.Bind(Button.CommandProperty, new Binding("AddKellnerschlossCommand"));
        var addImage = new Image { Width = 16, Height = 16 };
        // The binding has a Source and no path, so the converter receives the image key string
        // rather than a DataContext value.
        addImage.Bind(Image.SourceProperty, new Binding { Source = "Add_On_16px", Converter = TaltanorBildConverter.Instanz });
        addButton.Content = addImage;
        displaysPanel.Children.Add(addButton);
        grid.Children.Add(displaysPanel);

        grid.Children.Add(CreateLabel("lblSerialInterface", 3, "SerialInterfaceLabel", "Marken.SerialInterface", nameScope));

        var serialInterface = CreateComboBox("drpSerialInterface", 288, "SerialInterfaces", "SelectedSerialInterface", DisplayMemberPath, nameScope);
        PlaceInGrid(serialInterface, 3);
        grid.Children.Add(serialInterface);

        // Row 4 is Auto-sized, so while IsSerialInterfaceSelected is false the hidden panel takes
        // no space and the group shrinks.
        var serialPanel = new Panel();
        Grid.SetRow(serialPanel, 4);
        Grid.SetColumn(serialPanel, 1);
        serialPanel.Bind(Visual.IsVisibleProperty, new Binding("IsSerialInterfaceSelected"));
        serialPanel.Children.Add(CreateSerialParameterGrid(nameScope));
        grid.Children.Add(serialPanel);

        return group;
    }

    /// <summary>
    /// Four label-and-combo rows with a fixed 68-pixel caption column, nested into column 1 of the
    /// protocol grid.
    /// </summary>
    private static Grid CreateSerialParameterGrid(INameScope nameScope)
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("68,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto")
        };

        grid.Children.Add(CreateLabel("lblBaudrate", 0, "BaudrateLabel", "Marken.Baudrate", nameScope));
        var baudrate = CreateComboBox("drpBaudrate", 220, "Baudrates", "SelectedBaudrate", DisplayMemberPath, nameScope);
        PlaceInGrid(baudrate, 0);
        grid.Children.Add(baudrate);

        grid.Children.Add(CreateLabel("lblParity", 1, "ParityLabel", "Marken.Parity", nameScope));
        var parity = CreateComboBox("drpParity", 220, "Parities", "SelectedParity", DisplayMemberPath, nameScope);
        PlaceInGrid(parity, 1);
        grid.Children.Add(parity);

        grid.Children.Add(CreateLabel("lblDatenbits", 2, "DatenbitsLabel", "Marken.Datenbits", nameScope));
        var datenbits = CreateComboBox("drpDatenbits", 220, "Datenbits", "SelectedDatenbits", DisplayMemberPath, nameScope);
        PlaceInGrid(datenbits, 2);
        grid.Children.Add(datenbits);

        grid.Children.Add(CreateLabel("lblStopBits", 3, "StopBitsLabel", "Marken.StopBits", nameScope));
        var stopBits = CreateComboBox("drpStopBits", 220, "StopBits", "SelectedStopBits", DisplayMemberPath, nameScope);
        PlaceInGrid(stopBits, 3);
        grid.Children.Add(stopBits);

        return grid;
    }

    /// <summary>
    /// Row 0 holds the spanning section header; row 3 has a fixed height of 23 for the checkbox,
    /// while the other rows size to content.
    /// </summary>
    private static Border CreateDeviceGroup(INameScope nameScope)
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("140,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,23,Auto")
        };
        var group = CreateGroup("grbGeräteparameter", new Thickness(3, 6, 3, 6), grid, nameScope);

        grid.Children.Add(CreateSectionHeader("lblDeviceParams", "DeviceParamsLabel", nameScope));

        grid.Children.Add(CreateLabel("lblStartDelayMs", 1, "StartDelayMsLabel", "Marken.StartDelayMs", nameScope));
        grid.Children.Add(CreateValueWithUnit("nmStartDelayMs", 1, 80, "StartDelayMs", "StartDelayMsUnit", nameScope));

        grid.Children.Add(CreateLabel("lblPauseMs", 2, "PauseMsLabel", "Marken.PauseMs", nameScope));
        grid.Children.Add(CreateValueWithUnit("nmPauseMs", 2, 80, "PauseMs", "PauseMsUnit", nameScope));

        grid.Children.Add(CreateLabel("lblAeration", 3, "AerationLabel", "Marken.Aeration", nameScope));

        // The vertical margin is zero so the checkbox sits inside the fixed 23-pixel row.
        var aeration = Named(new CheckBox { Margin = new Thickness(3, 0, 3, 0) }, "chkAeration", nameScope);
        Grid.SetRow(aeration, 3);
        Grid.SetColumn(aeration, 1);
        aeration.Bind(ToggleButton.IsCheckedProperty, new Binding("Aeration"));
        // Enabled only when both IsAerationEnabled and the root's IsEditable are true.
        aeration.Bind(InputElement.IsEnabledProperty, new Binding("IsAerationEnabled"));
        grid.Children.Add(aeration);

        grid.Children.Add(CreateLabel("lblHeelCorrectionMs", 4, "HeelCorrectionMsLabel", "Marken.HeelCorrectionMs", nameScope));
        grid.Children.Add(CreateValueWithUnit("nmHeelCorrectionMs", 4, 80, "HeelCorrectionMs", "HeelCorrectionMsUnit", nameScope));

        return group;
    }

    /// <summary>
    /// Same layout as the device group: a header in row 0, then three value-with-unit rows with
    /// 77-pixel inputs.
    /// </summary>
    private static Border CreatePortioningGroup(INameScope nameScope)
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("140,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto")
        };
        var group = CreateGroup("grbPortioniervorgaben", new Thickness(3, 6, 3, 6), grid, nameScope);

        grid.Children.Add(CreateSectionHeader("lblPortioniervorgabeDescription", "PortioniervorgabeDescriptionLabel", nameScope));

        grid.Children.Add(CreateLabel("lblPouringDefault20", 1, "PouringDefault20Label", "Marken.PouringDefault20", nameScope));
        grid.Children.Add(CreateValueWithUnit("nmPouringDefault20", 1, 77, "PouringDefault20", "PouringDefault20Unit", nameScope));

        grid.Children.Add(CreateLabel("lblPouringDefault40", 2, "PouringDefault40Label", "Marken.PouringDefault40", nameScope));
        grid.Children.Add(CreateValueWithUnit("nmPouringDefault40", 2, 77, "PouringDefault40", "PouringDefault40Unit", nameScope));

        grid.Children.Add(CreateLabel("lblPouringDefault100", 3, "PouringDefault100Label", "Marken.PouringDefault100", nameScope));
        grid.Children.Add(CreateValueWithUnit("nmPouringDefault100", 3, 77, "PouringDefault100", "PouringDefault100Unit", nameScope));

        return group;
    }

    /// <summary>
    /// Sets Name and registers the control under that same name, then returns the same instance so
    /// it can wrap an object initializer. Since all groups share one scope, names must be distinct
    /// across the whole view.
    /// </summary>
    private static T Named<T>(T control, string name, INameScope nameScope) where T : Control
    {
        control.Name = name;
        nameScope.Register(name, control);
        return control;
    }

    /// <summary>
    /// Always targets column 1; left alignment keeps a fixed-width control at the column's start
    /// when the Auto column is wider than the control.
    /// </summary>
    private static void PlaceInGrid(Control control, int row)
    {
        Grid.SetRow(control, row);
        Grid.SetColumn(control, 1);
        control.HorizontalAlignment = HorizontalAlignment.Left;
    }

    /// <summary>
    /// All groups share the fixed width 564 and frame; only the padding differs, with a larger top
    /// padding for the first group.
    /// </summary>
    private static Border CreateGroup(string name, Thickness padding, Grid content, INameScope nameScope)
    {
        var group = Named(new Border
        {
            Width = 564,
            Margin = new Thickness(3),
            BorderBrush = new ImmutableSolidColorBrush(GroupBorderColor),
            BorderThickness = new Thickness(1),
            Padding = padding
        }, name, nameScope);
        group.Child = content;
        return group;
    }

    /// <summary>
    /// An outer border draws top and left edges and an inner border draws right and bottom edges in
    /// another color, giving a two-tone frame. No row is set, so the header lands in row 0 and
    /// spans both columns. Only the caption is registered by name.
    /// </summary>
    private static Border CreateSectionHeader(string name, string textPath, INameScope nameScope)
    {
        var header = new Border
        {
            Width = 217,
            Margin = new Thickness(6),
            HorizontalAlignment = HorizontalAlignment.Left,
            BorderBrush = new ImmutableSolidColorBrush(HeaderOuterBorderColor),
            BorderThickness = new Thickness(1, 1, 0, 0)
        };
        Grid.SetColumnSpan(header, 2);

        var inner = new Border
        {
            BorderBrush = new ImmutableSolidColorBrush(HeaderInnerBorderColor),
            BorderThickness = new Thickness(0, 0, 1, 1)
        };
        header.Child = inner;

        var caption = Named(new TextBlock(), name, nameScope);
        caption.Bind(TextBlock.TextProperty, new Binding(textPath));
        caption.HorizontalAlignment = HorizontalAlignment.Center;
        inner.Child = caption;

        return header;
    }

    /// <summary>
    /// The column stays at its default of 0. The text comes from textPath, while markePath is
    /// passed through MarkeBrushConverter to choose the background brush.
    /// </summary>
    private static TextBlock CreateLabel(string name, int row, string textPath, string markePath, INameScope nameScope)
    {
        var label = Named(new TextBlock(), name, nameScope);
        Grid.SetRow(label, row);
        label.Bind(TextBlock.TextProperty, new Binding(textPath));
        label.VerticalAlignment = VerticalAlignment.Center;
        label.Margin = new Thickness(3, 0, 3, 0);
        label.Bind(TextBlock.BackgroundProperty, new Binding(markePath) { Converter = MarkeBrushConverter.Instanz });
        return label;
    }

    /// <summary>
    /// Sets no row or column; without PlaceInGrid or a positioned parent panel, the combo box would
    /// land in row 0, column 0.
    /// </summary>
    private static ComboBox CreateComboBox(string name, double width, string itemsPath, string selectedPath, string displayPath, INameScope nameScope)
    {
        var comboBox = Named(new ComboBox
        {
            Width = width,
            Margin = new Thickness(3)
        }, name, nameScope);
        comboBox.Classes.Add("taltanor");
        comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectedPath));
        // Unlike the two bindings above, this path is resolved against each item in the list, not
        // against the DataContext.
        comboBox.DisplayMemberBinding = new Binding(displayPath);
        return comboBox;
    }

    /// <summary>
    /// Returns a horizontal panel already placed at the given row in column 1. Only the TextBox is
    /// registered by name; the unit text is bound separately and kept 9 pixels from the input.
    /// </summary>
    private static StackPanel CreateValueWithUnit(string name, int row, double width, string valuePath, string unitPath, INameScope nameScope)
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        Grid.SetRow(panel, row);
        Grid.SetColumn(panel, 1);

        var input = Named(new TextBox
        {
            Width = width,
            Margin = new Thickness(3)
        }, name, nameScope);
        input.Classes.Add("taltanor");
        input.Bind(TextBox.TextProperty, new Binding(valuePath));
        panel.Children.Add(input);

        var unit = new TextBlock();
        unit.Bind(TextBlock.TextProperty, new Binding(unitPath));
        unit.VerticalAlignment = VerticalAlignment.Center;
        unit.Margin = new Thickness(9, 0, 3, 0);
        panel.Children.Add(unit);

        return panel;
    }
}
