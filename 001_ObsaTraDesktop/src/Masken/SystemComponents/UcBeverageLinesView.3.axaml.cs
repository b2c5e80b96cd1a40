/*
 * Part of an Avalonia view that sets its title texts in the constructor and builds, in code, a
 * cell template for one numbered line slot. Each cell binds its background, tooltip, text and
 * foreground to the row's data context, reading the three indexed values at the slot number fixed
 * when the template is created.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using ObsaTra.Desktop.Base.Classes;
using ObsaTra.Desktop.Base.Controls;
using ObsaTra.Desktop.Base.Enums;
using ObsaTra.Desktop.DataTransfers;
using ObsaTra.Desktop.Shell.WindowManagement;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model.Masters;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcBeverageLinesView : MaskeView
    {
        public UcBeverageLinesView()
        {

            ViewTitleProzess = "Getränkelinie";
            ViewTitleObject = "Produkt-Übersicht";



            // InitializeComponent loads the XAML markup after both titles are assigned.
            InitializeComponent();
        }

        // Cell template for a single line slot: a coloured border with a centred text.
        private static IDataTemplate CreateLineCellTemplate(int index)
        {
            // The lambda captures index, so every cell this template builds reads the same slot;
            // with index 2, each row binds CellTexts[2], CellBackgrounds[2] and
            // CellForegrounds[2].
            return new FuncDataTemplate<object>((item, scope) => BuildLineCell(index));
        }

        private static Control BuildLineCell(int index)
        {
            Border border = new Border();
            border.Bind(Border.BackgroundProperty, new Binding($"CellBackgrounds[{index}]"));
            // ToolTipText has no index, so all slots of one row show the same tooltip.
            border.Bind(ToolTip.TipProperty, new Binding("ToolTipText"));

            TextBlock textBlock = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(3, 0, 3, 0)
            };
            textBlock.Bind(TextBlock.TextProperty, new Binding($"CellTexts[{index}]"));
            textBlock.Bind(TextBlock.ForegroundProperty, new Binding($"CellForegrounds[{index}]"));

            border.Child = textBlock;
            return border;
        }
    }
}
