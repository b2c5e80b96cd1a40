/*
 * Asks the user to confirm a text and returns true only when the user confirms it. When
 * Dialog.FesteAntwort is not null, the three texts are passed to Dialog.MerkeText and that answer
 * decides the result without opening a window. Otherwise a window is built with two info lines, a
 * read-only text box and OK and Cancel buttons. It opens over the owner from DialogBesitzer when
 * there is one, and the call waits until the window closes. The result is the flag that only the
 * OK handler sets.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Desktop.Masken.Schema;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl;

public static class ConfirmationForm
{
    public static async Task<bool> BestaetigenAsync(string info01, string info02, string confirmText)
    {
        DialogErgebnis? dialogErgebnis = Dialog.FesteAntwort;
        // The three texts are joined with newlines before they are recorded.
        if (dialogErgebnis != null)
        {
            Dialog.MerkeText(info01 + "\n" + info02 + "\n" + confirmText);
            // Only Ja or Ok count as confirmation, and any other value returns false.
            return dialogErgebnis is DialogErgebnis.Ja or DialogErgebnis.Ok;
        }
        // Stays false unless OK is clicked, so Cancel, Escape or closing the window returns false.
        bool ok = false;
        Window fenster = new Window
        {
            Title = Ausgabetexte.ApplyData,
            Width = 879D,
            Height = 532D,
            MinWidth = 300D,
            MinHeight = 200D,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            FontSize = Farbschemata.HauptGroesse,
            ShowInTaskbar = false,
            Background = new SolidColorBrush(Color.Parse("#F0F0F0"), 1D),
        };
        Button okButton = new Button {
            Content = Ausgabetexte.Ok,
            Width = 108D,
            Height = 45D,
            IsDefault = true,

            Classes = { "taltanorKnopf" },
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        Button abbruchButton = new Button {
            Content = Ausgabetexte.Cancel,
            Width = 137D,
            Height = 45D,
            IsCancel = true,

            Classes = { "taltanorKnopf" },
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        okButton.Click += delegate
        {
            ok = true;
            fenster.Close();
        };
        abbruchButton.Click += delegate
        {
            fenster.Close();
        };
        // The two 23-pixel rows hold the info lines, the text box takes the remaining height, and
        // the button row is sized to its content.
        Grid grid = new Grid()
        {
            RowDefinitions = new RowDefinitions("23,23,*,Auto"),
        };
        grid.Children.Add(new TextBlock
        {
            Text = info01,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0D, 0D, 0D, 0D),
        });
        grid.Children.Add(new TextBlock {
            Text = info02,
            [Grid.RowProperty] = 1
        });
        grid.Children.Add(new TextBox {
            Text = confirmText,
            IsReadOnly = true,
            Background = Brushes.White,
            Margin = new Thickness(12D, 12D, 12D, 0D),
            [Grid.RowProperty] = 2,
            AcceptsReturn = true,
            CaretIndex = 0,
            TextWrapping = TextWrapping.NoWrap,
            VerticalContentAlignment = VerticalAlignment.Top,
            [ScrollViewer.VerticalScrollBarVisibilityProperty] = Avalonia.Controls.Primitives.ScrollBarVisibility.Visible
        });
        // A plain Panel puts both buttons in the same area, and their Left and Right alignment
        // places OK at the left edge and Cancel at the right.
        grid.Children.Add(new Panel {
            Margin = new Thickness(12D, 12D, 12D, 12D),
            [Grid.RowProperty] = 3,
            Children =
            {
                okButton,
                abbruchButton
            }
        });
        fenster.Content = grid;
        Window? besitzer = AktivesFenster();
        if (besitzer != null)
        {
            // ShowDialog makes the window modal to the owner and completes when the window closes.
            await fenster.ShowDialog(besitzer);
        }
        else
        {
            // Without an owner, the window is shown without being modal, and the Closed event
            // completes this source so that ok is still read only after the window closes.
            TaskCompletionSource<bool> geschlossen = new TaskCompletionSource<bool>();
            fenster.Closed += delegate { geschlossen.TrySetResult(true); };
            fenster.Show();
            await geschlossen.Task;
        }
        return ok;
    }

    /// <summary>
    /// A null result here selects the path in which the window is not modal.
    /// </summary>
    internal static Window? AktivesFenster()
    {
        return DialogBesitzer.Fenster();
    }
}
