/*
 * Shows a modal window that displays a block of text lines under a header with the program name,
 * the entry assembly version and the data loader's version. The text stays editable, and the save
 * button passes its current lines to a text-file export. The window closes on exit, or after an
 * export that reports success. A static hook, if set, is taken once and run when the window opens,
 * receiving the window, the text box and both buttons.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;

namespace ObsaTra.Desktop.Masken.Auswahl;

public static partial class FrmInfo
{
    /// <summary>
    /// One-shot hook: ZeigeAsync reads it, resets it to null and runs it on the next window's
    /// Opened event, so only one dialog receives it.
    /// </summary>
    public static Func<Window, TextBox, Button, Button, Task>? Automatik { get; set; }
    public static async Task ZeigeAsync(IEnumerable<string> zeilen, string titel, string speichernText)
    {
        Window? besitzer = DialogBesitzer.Fenster();

        var fenster = new Window
        {
            Title = titel,
            Width = 954,
            Height = 568,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            FontSize = Farbschemata.HauptGroesse,
            ShowInTaskbar = false,
            Background = new SolidColorBrush(Color.FromRgb(225, 225, 225), 1),
        };
        FensterPosition.Anbinden(fenster, FormConnectorEnum.FRM_SELECT_INFO, true);

        TextBox text = new()
        {
            Text = string.Join(Environment.NewLine, zeilen),
            AcceptsReturn = true,
            TextWrapping = TextWrapping.NoWrap,
            IsReadOnly = false,
            Background = Brushes.White,
            FontFamily = new FontFamily("Microsoft Sans Serif, Inter"),
            Margin = new Thickness(17, 111, 17, 20),
            VerticalContentAlignment = VerticalAlignment.Top
        };
        ScrollViewer.SetHorizontalScrollBarVisibility(text, ScrollBarVisibility.Auto);
        ScrollViewer.SetVerticalScrollBarVisibility(text, ScrollBarVisibility.Auto);

        // Each button is built by Knopf; the number is only its minimum width.
        Button btnSave = Knopf(speichernText, "Save_On_32px", 109);
        Button btnExit = Knopf(Ausgabetexte.Exit, "Cancel_On_32px", 117);
        btnSave.Click += async (_, _) =>
        {
            // The current text, or "" when it is null, is split back on the same separator used to
            // join the lines, so two lines shown give a two-item list. The window stays open when
            // the export returns false.
            if (await ExportDialoge.ExportTextFileAsync(V2Texte.DL_Textdatei, "*.txt", (text.Text ?? "").Split(Environment.NewLine).ToList()))
                fenster.Close();
        };
        btnExit.Click += (_, _) => fenster.Close();

        Canvas kopf = new();
        // Places a control at absolute coordinates on the header canvas.
        void Kopftext(Control c, double x, double y)
        {
            Canvas.SetLeft(c, x);
            Canvas.SetTop(c, y);
            kopf.Children.Add(c);
        }
        Kopftext(new TextBlock { Text = Ausgabetexte.ProgramName }, 134, 22);
        Kopftext(new TextBlock { Text = Ausgabetexte.Version }, 14, 50);
        // If the entry assembly or its version is unavailable, the null-conditional chain leaves
        // this label empty instead of throwing.
        Kopftext(new TextBlock { Text = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() }, 97, 50);
        Kopftext(new TextBlock { Text = Ausgabetexte.Database }, 14, 75);
        Kopftext(new TextBlock { Text = DataLoaderFactory.Instance.GetVersion(false) }, 97, 75);

        // Panel stacks the canvas and the text box in the same area, so the text box's top margin
        // of 111 keeps it below the header labels placed between y 22 and 75.
        Panel inhalt = new()
        {
            Children = { kopf, text }
        };

        Panel knöppe = new()
        {
            Height = 52,
            Background = new SolidColorBrush(Color.FromRgb(197, 197, 197), 1),
            Children = { btnSave, btnExit }
        };

        btnSave.HorizontalAlignment = HorizontalAlignment.Left;
        btnSave.Margin = new Thickness(6, 8, 0, 0);
        btnExit.HorizontalAlignment = HorizontalAlignment.Right;
        btnExit.Margin = new Thickness(0, 8, 3, 0);
        btnSave.VerticalAlignment = btnExit.VerticalAlignment = VerticalAlignment.Top;

        // The bar is docked to the bottom and added before the content, so the content, as the
        // last child, fills the remaining space.
        DockPanel.SetDock(knöppe, Dock.Bottom);
        fenster.Content = new DockPanel
        {
            Children = { knöppe, inhalt },
        };

        // The hook is copied to a local and cleared before subscribing, so the handler still holds
        // it after the static is reset and a later assignment does not change it.
        var automatik = Automatik;
        if (automatik is not null)
        {
            Automatik = null;
            fenster.Opened += async (_, _) => await automatik(fenster, text, btnSave, btnExit);
        }

        await ImportTabelle.ZeigenAsync(fenster);
    }

    private static Button Knopf(string text, string bild, double breite)
    {
        // The grid's Auto column holds the 32 by 32 icon, and the star column gives the label the
        // rest of the button's width.
        Grid grid = new()
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Children =
            {
                new Image
                {
                    Width = 32,
                    Height = 32,
                    Source = TaltanorBilder.Hole(bild)
                }
            }
        };
        var txt = new TextBlock
        {
            Text = text,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetColumn(txt, 1);
        grid.Children.Add(txt);

        return new Button
        {
            MinWidth = breite,
            Height = 41,
            Padding = new Thickness(3, 0, 3, 0),
            Content = grid,
            Classes = { "taltanorKnopf" },
            HorizontalContentAlignment = HorizontalAlignment.Left
        };
    }
}
