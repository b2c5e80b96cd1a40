/*
 * Builds the station edit form in code: a panel whose enabled state follows IsEditable holds a
 * four-column grid whose visibility follows ShowStation. InitializeLayout fills grid rows through
 * helpers: AddLabel makes a caption bound to "Lbl" plus key with a background from "Marken." plus
 * key; AddTextBox makes a text field bound to a path; AddSelection and AddDuration combine a
 * caption with further controls. Every named control goes into one NameScope, which is attached to
 * the view and completed only after all rows exist. The bindings set no Source except the button
 * image's, so they resolve against the data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using System;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcSideUpStationView : MaskeView
    {
        private void InitializeLayout()
        {
            var nameScope = new NameScope();

            var panel = new Panel();
            Content = panel;
            // Binding IsEnabled on the outer panel disables every field, combo box and button
            // below it at once.
            panel.Bind(IsEnabledProperty, new Binding("IsEditable"));

            // The rows of height 20 at indexes 2, 6, 10 and 15 are empty spacers between groups,
            // and the calls below skip exactly those indexes. Column 0 holds captions, columns 1
            // and 2 the inputs, column 3 the add buttons.
            var grid = new Grid
            {
                Name = "tlpGlobal",
                Margin = new Thickness(0, 2, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                RowDefinitions = new RowDefinitions("Auto,Auto,20,Auto,Auto,Auto,20,Auto,Auto,Auto,20,Auto,Auto,Auto,Auto,20,Auto,Auto,Auto,Auto"),
                ColumnDefinitions = new ColumnDefinitions("Auto,103,131,289")
            };
            panel.Children.Add(grid);
            nameScope.Register(grid.Name, grid);
            grid.Bind(IsVisibleProperty, new Binding("ShowStation"));

            AddLabel(grid, nameScope, "Description", 0);
            // Spanning columns 1 and 2 at width 228 matches the width of the combo boxes.
            AddTextBox(grid, nameScope, "edtDescription", "Description", 0, 2, 228);

            AddLabel(grid, nameScope, "LedNodeId", 1);
            AddTextBox(grid, nameScope, "nmlLedNodeId", "LedNodeId", 1, 1, 97);

            // The key names both the bound property and the controls, so "ValveIndexS1" yields
            // lblValveIndexS1, cmbxValveIndexS1 and btnAddValveIndexS1, bound to LblValveIndexS1,
            // Marken.ValveIndexS1 and ValveIndexS1.
            AddSelection(grid, nameScope, "ValveIndexS1", 3, "Valves");
            AddSelection(grid, nameScope, "ValveIndexV1", 4, "Valves");
            AddSelection(grid, nameScope, "EmptyIndexS1", 5, "EmptySensors");

            AddSelection(grid, nameScope, "ValveIndexV2", 7, "Valves");
            AddSelection(grid, nameScope, "EmptyIndexS2", 8, "EmptySensors");
            AddDuration(grid, nameScope, "TimeoutS2", 9);

            AddSelection(grid, nameScope, "ValveIndexV3", 11, "Valves");
            AddSelection(grid, nameScope, "EmptyIndexS3", 12, "EmptySensors");
            AddDuration(grid, nameScope, "TimeoutS3", 13);
            AddDuration(grid, nameScope, "TurnOffDelayS3", 14);

            AddSelection(grid, nameScope, "ValveIndexV4", 16, "Valves");
            AddSelection(grid, nameScope, "EmptyIndexS4", 17, "EmptySensors");
            AddDuration(grid, nameScope, "TimeoutS4", 18);
            AddDuration(grid, nameScope, "TurnOffDelayS4", 19);

            // Registration must finish first, because Avalonia refuses Register on a NameScope
            // after Complete has been called.
            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        private static void AddLabel(Grid grid, NameScope nameScope, string key, int row)
        {
            var label = new TextBlock
            {
                Name = "lbl" + key,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(3, 0, 6, 0)
            };
            grid.Children.Add(label);
            nameScope.Register(label.Name, label);
            Grid.SetRow(label, row);
            label.Bind(TextBlock.TextProperty, new Binding("Lbl" + key));
            // The background comes from the Marken entry with the same key, turned into a brush by
            // the converter.
            label.Bind(TextBlock.BackgroundProperty, new Binding("Marken." + key) { Converter = MarkeBrushConverter.Instanz });
        }

        private static void AddTextBox(Grid grid, NameScope nameScope, string name, string valuePath, int row, int columnSpan, double width)
        {
            var textBox = new TextBox
            {
                Name = name,
                Width = width,
                Margin = new Thickness(3),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            grid.Children.Add(textBox);
            nameScope.Register(textBox.Name, textBox);
            Grid.SetRow(textBox, row);
            Grid.SetColumn(textBox, 1);
            // A span of 1 is the grid default, so only wider spans are set.
            if (columnSpan > 1)
            {
                Grid.SetColumnSpan(textBox, columnSpan);
            }
            textBox.Classes.Add("taltanor");
            textBox.Bind(TextBox.TextProperty, new Binding(valuePath));
        }

        /// <summary>
        /// Unlike the other helpers this is an instance method, because the button's Click is wired
        /// to the instance handler Neu_Click.
        /// </summary>
        private void AddSelection(Grid grid, NameScope nameScope, string key, int row, string itemsPath)
        {
            AddLabel(grid, nameScope, key, row);

            var comboBox = new ComboBox
            {
                Name = "cmbx" + key,
                Width = 228,
                Margin = new Thickness(3),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            grid.Children.Add(comboBox);
            nameScope.Register(comboBox.Name, comboBox);
            Grid.SetRow(comboBox, row);
            Grid.SetColumn(comboBox, 1);
            Grid.SetColumnSpan(comboBox, 2);
            comboBox.Classes.Add("taltanor");
            // The combo box lists the collection at itemsPath and writes the chosen item back to
            // the property named by key; its items are displayed through AnzeigeConverter.
            comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
            comboBox.Bind(ComboBox.SelectedItemProperty, new Binding(key));
            comboBox.DisplayMemberBinding = new Binding { Converter = AnzeigeConverter.Instanz };

            var button = new Button
            {
                Name = "btnAdd" + key,
                Width = 51,
                Height = 23,
                Margin = new Thickness(3),
                HorizontalAlignment = HorizontalAlignment.Left,
                Tag = key
            };
            grid.Children.Add(button);
            nameScope.Register(button.Name, button);
            Grid.SetRow(button, row);
            Grid.SetColumn(button, 3);
            button.Classes.Add("taltanorKnopf");
            // Every add button shares this handler; the Tag set to the key is what sets the
            // buttons apart.
            button.Click += Neu_Click;

            var image = new Image
            {
                Width = 16,
                Height = 16
            };
            button.Content = image;
            // The binding's source is the fixed string "Add_On_16px", which the converter turns
            // into the image.
            image.Bind(Image.SourceProperty, new Binding { Source = "Add_On_16px", Converter = TaltanorBildConverter.Instanz });
        }

        private static void AddDuration(Grid grid, NameScope nameScope, string key, int row)
        {
            AddLabel(grid, nameScope, key, row);
            // The field takes only column 1 at width 97, leaving column 2 for the unit caption.
            AddTextBox(grid, nameScope, "nm" + key, key, row, 1, 97);

            var unit = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(3, 0, 3, 0)
            };
            grid.Children.Add(unit);
            Grid.SetRow(unit, row);
            Grid.SetColumn(unit, 2);
            // Every duration row shows the same unit text from LblUnit.
            unit.Bind(TextBlock.TextProperty, new Binding("LblUnit"));
        }
    }

}
