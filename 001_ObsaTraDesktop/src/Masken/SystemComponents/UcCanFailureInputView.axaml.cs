/*
 * Builds in code a fourteen-row grid form for entering a CAN failure definition, binding every
 * control by path to properties of its data context. Flags such as ShowShare and ShowDelay control
 * visibility, and CanChangeNumber controls whether controls are enabled. InitializeComponent
 * creates one name scope and adds each row through AddLabel plus AddComboBox or AddTextBox, which
 * both go through AddField. It then attaches the scope to this control and completes it.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ObsaTra.Datenbank;
using ObsaTra.Datenmodell.Can;
using ObsaTra.Datenmodell.CanTypen;
using ObsaTra.Datenmodell.Daten;
using ObsaTra.Datenmodell.Ereignisse;
using ObsaTra.Datenmodell.Heizungsregelung;
using ObsaTra.Desktop.Menue;
using Avalonia.Interactivity;
using Avalonia.Styling;
using Avalonia.Media;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using Newtonsoft.Json;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcCanFailureInputView : MaskeView
    {
        /// <summary>
        /// The outer panel binds IsEnabled to IsEditable, so all inputs are disabled together.
        /// Names are registered as each control is created, and the scope is attached and completed
        /// only after every row exists.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = new NameScope();

            var panel = new Panel();
            panel.Bind(InputElement.IsEnabledProperty, new Binding("IsEditable"));
            Content = panel;

            var tlpGlobal = new Grid
            {
                Name = "tlpGlobal",
                Margin = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto"),
                ColumnDefinitions = new ColumnDefinitions("Auto,102,266,268,20")
            };
            tlpGlobal.Bind(Visual.IsVisibleProperty, new Binding("IsFailureSelected"));
            panel.Children.Add(tlpGlobal);
            nameScope.Register("tlpGlobal", tlpGlobal);

            // Board
            AddLabel(tlpGlobal, nameScope, "lbLCanMember", 0, "TextCanMember", "CanMember");
            var drpCircuitBoard = AddComboBox(tlpGlobal, nameScope, "drpCircuitBoard", 0, 362, 2, "CircuitBoards", "SelectedCircuitBoard", "Name");
            drpCircuitBoard.Bind(InputElement.IsEnabledProperty, new Binding("CanChangeNumber"));

            var modulePanel = new Canvas { Margin = new Thickness(3, 3, 0, 0) };
            Grid.SetColumn(modulePanel, 3);
            Grid.SetRowSpan(modulePanel, 2);
            modulePanel.Bind(Visual.IsVisibleProperty, new Binding("ShowModuleNumbers"));
            tlpGlobal.Children.Add(modulePanel);

            var lblModulNumbers = new TextBlock { Name = "lblModulNumbers", FontSize = 16 };
            Canvas.SetLeft(lblModulNumbers, 3);
            Canvas.SetTop(lblModulNumbers, 13);
            lblModulNumbers.Bind(TextBlock.TextProperty, new Binding("ModuleNumbers"));
            modulePanel.Children.Add(lblModulNumbers);
            nameScope.Register("lblModulNumbers", lblModulNumbers);

            // Fault number
            AddLabel(tlpGlobal, nameScope, "lblNumber", 1, "TextNumber", "Number");
            var drpNumber = AddComboBox(tlpGlobal, nameScope, "drpNumber", 1, 96, 1, "Numbers", "SelectedNumber", "Text");
            drpNumber.Bind(InputElement.IsEnabledProperty, new Binding("CanChangeNumber"));

            // Shared fault
            var lblShare = AddLabel(tlpGlobal, nameScope, "lblShare", 2, "TextShare", "Share");
            lblShare.Bind(Visual.IsVisibleProperty, new Binding("ShowShare"));
            var drpShare = AddComboBox(tlpGlobal, nameScope, "drpShare", 2, 96, 1, "Shares", "SelectedShare", "Text");
            drpShare.Bind(Visual.IsVisibleProperty, new Binding("ShowShare"));

            var lblShareModuleNr = AddLabel(tlpGlobal, nameScope, "lblShareModuleNr", 3, "TextShareModuleNr", "ShareModuleNr");
            lblShareModuleNr.Bind(Visual.IsVisibleProperty, new Binding("ShowShareDetails"));
            var edtShareModuleNr = AddTextBox(tlpGlobal, nameScope, "edtShareModuleNr", 3, 44, 1, "ShareModuleNr");
            edtShareModuleNr.Bind(Visual.IsVisibleProperty, new Binding("ShowShareDetails"));

            var lblShareBus = AddLabel(tlpGlobal, nameScope, "lblShareBus", 4, "TextShareBus", "ShareBusId");
            lblShareBus.Bind(Visual.IsVisibleProperty, new Binding("ShowShareDetails"));
            var edtShareBusId = AddTextBox(tlpGlobal, nameScope, "edtShareBusId", 4, 44, 1, "ShareBusId");
            edtShareBusId.Bind(Visual.IsVisibleProperty, new Binding("ShowShareDetails"));

            var lblShareNumber = AddLabel(tlpGlobal, nameScope, "lblShareNumber", 5, "TextShareNumber", "ShareNumber");
            lblShareNumber.Bind(Visual.IsVisibleProperty, new Binding("ShowShareDetails"));
            var edtShareNumber = AddTextBox(tlpGlobal, nameScope, "edtShareNumber", 5, 44, 1, "ShareNumber");
            edtShareNumber.Bind(Visual.IsVisibleProperty, new Binding("ShowShareDetails"));

            // Severity and text
            AddLabel(tlpGlobal, nameScope, "lblSeverity", 6, "TextSeverity", "Severity");
            AddComboBox(tlpGlobal, nameScope, "drpSeverity", 6, 362, 2, "Severities", "SelectedSeverity", "Text");

            AddLabel(tlpGlobal, nameScope, "lblDescription", 7, "TextDescription", "Description");
            var edtText = AddTextBox(tlpGlobal, nameScope, "edtText", 7, 362, 2, "FailureText");
            edtText.Bind(TextBox.MaxLengthProperty, new Binding("MaxTextLength"));

            // Delay
            var lblDelay = AddLabel(tlpGlobal, nameScope, "lblDelay", 8, "TextDelay", "Delay");
            lblDelay.Bind(Visual.IsVisibleProperty, new Binding("ShowDelay"));
            var nmDelaySeconds = AddTextBox(tlpGlobal, nameScope, "nmDelaySeconds", 8, 96, 1, "DelaySeconds");
            nmDelaySeconds.Bind(Visual.IsVisibleProperty, new Binding("ShowDelay"));
            var lblDelayMinutesMe = AddUnitLabel(tlpGlobal, nameScope, "lblDelayMinutesMe", 8);
            lblDelayMinutesMe.Bind(Visual.IsVisibleProperty, new Binding("ShowDelay"));

            // Repeat interval
            AddLabel(tlpGlobal, nameScope, "lblRepeatInterval", 9, "TextRepeatInterval", "RepeatInterval");
            AddTextBox(tlpGlobal, nameScope, "nmRepeatIntervalSeconds", 9, 96, 1, "RepeatIntervalSeconds");
            AddUnitLabel(tlpGlobal, nameScope, "lblRepeatIntervalMinutesMe", 9);

            // Lock
            AddLabel(tlpGlobal, nameScope, "lblLockWhenActive", 10, "TextLockWhenActive", "LockWhenActive");
            AddComboBox(tlpGlobal, nameScope, "drpLockWhenActive", 10, 96, 1, "LockOptions", "SelectedLockOption", "Text");

            // Disabled
            var lblDisabled = AddLabel(tlpGlobal, nameScope, "lblDisabled", 11, "TextDisabled", "Disabled");
            lblDisabled.Bind(Visual.IsVisibleProperty, new Binding("ShowDisabled"));

            var chkbxDisabled = new CheckBox { Name = "chkbxDisabled", Margin = new Thickness(3, 4, 3, 4) };
            Grid.SetRow(chkbxDisabled, 11);
            Grid.SetColumn(chkbxDisabled, 1);
            tlpGlobal.Children.Add(chkbxDisabled);
            nameScope.Register("chkbxDisabled", chkbxDisabled);
            chkbxDisabled.Bind(Visual.IsVisibleProperty, new Binding("ShowDisabled"));
            chkbxDisabled.Bind(ToggleButton.IsCheckedProperty, new Binding("IsDisabled"));

            // Valve
            var lblValve = AddLabel(tlpGlobal, nameScope, "lblValve", 12, "TextValve", "Valve");
            lblValve.Bind(Visual.IsVisibleProperty, new Binding("ShowValve"));
            var drpValve = AddComboBox(tlpGlobal, nameScope, "drpValve", 12, 362, 2, "Valves", "SelectedValve", "Title");
            drpValve.Bind(Visual.IsVisibleProperty, new Binding("ShowValve"));

            var cmdAddValve = new Button
            {
                Name = "cmdAddValve",
                Width = 34,
                Height = 23,
                Margin = new Thickness(3),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            Grid.SetRow(cmdAddValve, 12);
            Grid.SetColumn(cmdAddValve, 3);
            cmdAddValve.Classes.Add("taltanorKnopf");
            tlpGlobal.Children.Add(cmdAddValve);
            nameScope.Register("cmdAddValve", cmdAddValve);
            cmdAddValve.Bind(Visual.IsVisibleProperty, new Binding("ShowValve"));
            cmdAddValve.AddHandler(Button.ClickEvent, CmdAddValve_Click, RoutingStrategies.Direct | RoutingStrategies.Bubble);

            var addValveImage = new Image { Width = 16, Height = 16 };
            addValveImage.Bind(Image.SourceProperty, new Binding { Source = "Add_On_16px", Converter = TaltanorBildConverter.Instanz });
            cmdAddValve.Content = addValveImage;

            // Displays
            AddLabel(tlpGlobal, nameScope, "lblDisplayIds", 13, "TextDisplayIds", "DisplayIds");
            var trvAnzeigedisplays = AddField(tlpGlobal, nameScope, new ListBox(), "trvAnzeigedisplays", 13, 362, 2);
            trvAnzeigedisplays.Height = 304;
            trvAnzeigedisplays.BorderBrush = new ImmutableSolidColorBrush(0xFF828790);
            trvAnzeigedisplays.BorderThickness = new Thickness(1);
            trvAnzeigedisplays.Bind(ItemsControl.ItemsSourceProperty, new Binding("Displays"));
            trvAnzeigedisplays.ItemTemplate = new FuncDataTemplate<DisplayEintrag>((entry, _) => CreateDisplayEntryView(entry));

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// Captions stay in the default column 0, so no column is set. The background binds to
        /// "Marken." plus markerPath through MarkeBrushConverter, e.g. "Severity" binds
        /// Marken.Severity.
        /// </summary>
        private static TextBlock AddLabel(Grid grid, INameScope nameScope, string name, int row, string textPath, string markerPath)
        {
            var label = new TextBlock
            {
                Name = name,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(3, 0, 6, 0)
            };
            Grid.SetRow(label, row);
            label.Bind(TextBlock.TextProperty, new Binding(textPath));
            label.Bind(TextBlock.BackgroundProperty, new Binding("Marken." + markerPath) { Converter = MarkeBrushConverter.Instanz });
            grid.Children.Add(label);
            nameScope.Register(name, label);
            return label;
        }

        private static TextBlock AddUnitLabel(Grid grid, INameScope nameScope, string name, int row)
        {
            var label = new TextBlock
            {
                Name = name,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(3, 0, 3, 0)
            };
            Grid.SetRow(label, row);
            // Column 2 sits right of the 96-wide fields, which occupy only column 1.
            Grid.SetColumn(label, 2);
            label.Bind(TextBlock.TextProperty, new Binding("TextUnitSeconds"));
            grid.Children.Add(label);
            nameScope.Register(name, label);
            return label;
        }

        private static T AddField<T>(Grid grid, INameScope nameScope, T control, string name, int row, double width, int columnSpan) where T : Control
        {
            control.Name = name;
            Grid.SetRow(control, row);
            Grid.SetColumn(control, 1);
            // Span 1 is the grid default, so it is set only for wider fields.
            if (columnSpan > 1)
            {
                Grid.SetColumnSpan(control, columnSpan);
            }
            // Width 362 with span 2 fills columns 1 and 2: 102 + 266 = 368, minus 3 margin per
            // side. Likewise 96 = 102 - 6.
            control.Width = width;
            control.Margin = new Thickness(3);
            control.HorizontalAlignment = HorizontalAlignment.Left;
            control.Classes.Add("taltanor");
            grid.Children.Add(control);
            nameScope.Register(name, control);
            return control;
        }

        private static ComboBox AddComboBox(Grid grid, INameScope nameScope, string name, int row, double width, int columnSpan, string itemsPath, string selectedPath, string displayPath)
        {
            var comboBox = AddField(grid, nameScope, new ComboBox(), name, row, width, columnSpan);
            comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
            comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectedPath));
            // Each item shows its displayPath property, e.g. Name for circuit boards.
            comboBox.DisplayMemberBinding = new Binding(displayPath);
            return comboBox;
        }

        private static TextBox AddTextBox(Grid grid, INameScope nameScope, string name, int row, double width, int columnSpan, string textPath)
        {
            var textBox = AddField(grid, nameScope, new TextBox(), name, row, width, columnSpan);
            textBox.Bind(TextBox.TextProperty, new Binding(textPath));
            return textBox;
        }
    }
}
