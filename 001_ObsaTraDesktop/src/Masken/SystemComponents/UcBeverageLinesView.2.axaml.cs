/*
 * Supplies the static pieces this view uses to draw rows and build their context menus. One
 * template shows a whole item through a converter, and three column templates come from a single
 * builder that binds each cell to its column's slot in the row's collections. Each menu entry
 * wraps an asynchronous view-model call in a small command, capturing the action key, row and
 * column when the entry is built.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using ObsaTra.Desktop.Masken;
using System.Windows.Input;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using Avalonia.VisualTree;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.SystemComponents;
using ObsaTra.Model.SystemSteuerung.Systemmodell.Masse;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcBeverageLinesView : MaskeView
{
    /// <summary>
    /// A binding with no path binds to the item itself, so the shown text is whatever the converter
    /// makes of the whole item.
    /// </summary>
    private static readonly IDataTemplate AnzeigeVorlage = new FuncDataTemplate<object>((_, _) =>
        new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding { Converter = AnzeigeConverter.Instanz }
        });

    /// <summary>
    /// Columns 0 and 2 centre their text and column 1 aligns it left.
    /// </summary>
    private static readonly IDataTemplate ErsteSpalteVorlage = ErstelleZellenVorlage(0, HorizontalAlignment.Center);

    private static readonly IDataTemplate ZweiteSpalteVorlage = ErstelleZellenVorlage(1, HorizontalAlignment.Left);

    private static readonly IDataTemplate DritteSpalteVorlage = ErstelleZellenVorlage(2, HorizontalAlignment.Center);

    /// <summary>
    /// The column index is baked into paths such as "Texte[1]", so each row must expose indexable
    /// Texte, Vordergruende and Hintergruende holding an entry for that column; the Hinweis tooltip
    /// is shared by every cell of a row.
    /// </summary>
    private static IDataTemplate ErstelleZellenVorlage(int spalte, HorizontalAlignment ausrichtung)
    {
        return new FuncDataTemplate<object>((_, _) =>
            new Border
            {
                [!Border.BackgroundProperty] = new Binding($"Hintergruende[{spalte}]"),
                [!ToolTip.TipProperty] = new Binding("Hinweis"),
                Child = new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding($"Texte[{spalte}]"),
                    [!TextBlock.ForegroundProperty] = new Binding($"Vordergruende[{spalte}]"),
                    HorizontalAlignment = ausrichtung,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(3, 0, 3, 0)
                }
            });
    }

    /// <summary>
    /// Since the command can always run, aktiv alone decides whether the entry is clickable.
    /// </summary>
    private static MenuItem ErstelleMenuEintrag(UcBeverageLinesViewModel vm, LeitungsZeile zeile, int spalte,
        string text, string bild, bool aktiv, string was)
    {
        var eintrag = new MenuItem
        {
            Header = text,
            Icon = new Image
            {
                Width = 16,
                Height = 16,
                Source = TaltanorBilder.Hole(bild)
            },
            IsEnabled = aktiv
        };
        eintrag.Command = new AsyncBefehl(() => vm.MenuAsync(was, zeile, spalte));
        return eintrag;
    }

    private sealed class AsyncBefehl : ICommand
    {
        private readonly Func<Task> _aktion;

        public AsyncBefehl(Func<Task> aktion)
        {
            _aktion = aktion;
        }

        /// <summary>
        /// CanExecute never changes, so subscribers are neither stored nor notified.
        /// </summary>
        public event EventHandler? CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object? parameter)
        {
            return true;
        }

        /// <summary>
        /// The parameter is ignored, and the caller gets control back at the first await, before
        /// the action finishes.
        /// </summary>
        public async void Execute(object? parameter)
        {
            await _aktion();
        }
    }
}
