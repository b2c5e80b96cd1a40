/*
 * Shows a fixed-size modal dialog for choosing the Taltanor user level, starting from the login
 * level stored in the config. Picking a different level in the combo box asks for that level's
 * password through PasswortPruefenAsync. A wrong password sets the selection to the item with Id 0
 * and shows a message. Save writes the chosen level to the config and makes ZeigeAsync return
 * true, while Cancel leaves it false. An optional one-shot Automatik hook gets the window and its
 * controls once it opens.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Model;
using ObsaTra.Model.Mux;

namespace ObsaTra.Desktop.Masken.Auswahl;

public static partial class FrmChangeTaltanorUser
{
    /// <summary>
    /// Read and cleared by the next ZeigeAsync call, so a hook drives exactly one dialog; it runs
    /// on Opened with the window, combo box, Save and Cancel buttons.
    /// </summary>
    public static Func<Window, ComboBox, Button, Button, Task>? Automatik { get; set; }
    public static async Task<bool> ZeigeAsync()
    {
        var config = ObsaTraConfig.Instance;
        var fenster = DialogBesitzer.Fenster();
        var win = new Window
        {
            Title = "",
            Width = 450,
            Height = 213,
            CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            FontSize = Farbschemata.HauptGroesse,
            ShowInTaskbar = false,
            Background = new SolidColorBrush(Color.FromRgb(225, 225, 225)),
        };
        // The item whose Id equals the current login level is preselected; if none matches,
        // FirstOrDefault yields null and nothing is selected.
        var stufen = new Selector(typeof(TaltanorUserLevel)).GetSelectors().ToList();
        var cmbx = new ComboBox
        {
            Width = 153,
            Height = 21,
            MinHeight = 0,
            Padding = new Thickness(4, 0),
            ItemsSource = stufen,
            DisplayMemberBinding = new Avalonia.Data.Binding("Text"),
            SelectedItem = stufen.FirstOrDefault(x => x.Id == (int)config.GetLoginLevel()),
        };
        var pruefen = false;
        cmbx.SelectionChanged += async (_, _) =>
        {
            if (pruefen)
                return;
            if (cmbx.SelectedItem is not SelectorItem li)
                return;
            // Choosing the level that is already active needs no password.
            if (li.Id == (int)config.GetLoginLevel())
                return;
            if (!await PasswortPruefenAsync((TaltanorUserLevel)li.Id))
            {
                pruefen = true;
                // The fallback is always the Id 0 item, not the previous selection: for example,
                // going from level 2 to level 3 with a wrong password lands on Id 0.
                cmbx.SelectedItem = stufen.FirstOrDefault(x => x.Id == 0);
                pruefen = false;
                await Dialog.ZeigeAsync(Ausgabetexte.WrongPassword, "", DialogKnoepfe.Ok);
            }
        };
        var ok = false;
        var btnSave = Knopf(Ausgabetexte.Save, "Save_On_32px", 105);
        var btnCancel = Knopf(Ausgabetexte.Cancel, "Cancel_On_32px", 110);
        btnSave.Click += (_, _) =>
        {
            // The config changes only here; with no item selected the level stays as it was, yet
            // ZeigeAsync still returns true.
            if (cmbx.SelectedItem is SelectorItem li)
                config.SetLoginLevel((TaltanorUserLevel)li.Id);
            ok = true;
            win.Close();
        };
        btnCancel.Click += (_, _) => win.Close();

        var canvas = new Canvas();
        void Add(Control c, double x, double y)
        {
            Canvas.SetLeft(c, x);
            Canvas.SetTop(c, y);
            canvas.Children.Add(c);
        }
        Add(new TextBlock { Text = Ausgabetexte.UserGroup }, 27, 67);
        Add(cmbx, 177, 64);
        var ftr = new Canvas { Width = 450, Height = 50, Background = new SolidColorBrush(Color.FromRgb(197, 197, 197)) };
        Canvas.SetLeft(btnSave, 3);
        Canvas.SetTop(btnSave, 7);
        Canvas.SetLeft(btnCancel, 337);
        Canvas.SetTop(btnCancel, 7);
        ftr.Children.Add(btnSave);
        ftr.Children.Add(btnCancel);
        Add(ftr, 0, 163);
        win.Content = canvas;

        // The hook is copied and cleared before subscribing, so a later dialog does not run it
        // again.
        var automatik = Automatik;
        if (automatik != null)
        {
            Automatik = null;
            win.Opened += async (_, _) =>
                await automatik(win, cmbx, btnSave, btnCancel);
        }
        await ImportTabelle.ZeigenAsync(win);
        return ok;
    }

    internal static async Task<bool> PasswortPruefenAsync(TaltanorUserLevel stufe)
    {
        var noetig = MuxTaltanorUser.GetRequiredPassword(stufe);
        // A null result means the level has no password, so it is granted without a prompt.
        if (noetig == null)
            return true;
        var eingabe = await Dialog.EingabeAsync(
            Ausgabetexte.Password + " " + Util.EnumTranslate(stufe),
            Ausgabetexte.Password, "", true) ?? "";
        // A cancelled input becomes an empty string and must match the required password exactly,
        // case included.
        return eingabe == noetig;
    }

    /// <summary>
    /// Builds a footer button with a 32-pixel icon on the left and the label beside it; breite sets
    /// only the minimum width.
    /// </summary>
    private static Button Knopf(string text, string bild, double breite)
    {
        var g = new Grid { ColumnDefinitions = new("Auto,*") };
        g.Children.Add(new Image
        {
            Width = 32,
            Height = 32,
            Source = ObsaTra.Desktop.Menue.TaltanorBilder.Hole(bild),
        });
        var tb = new TextBlock
        {
            Text = text,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        Grid.SetColumn(tb, 1);
        g.Children.Add(tb);
        var btn = new Button
        {
            MinWidth = breite,
            Height = 40,
            Padding = new Thickness(3, 0),
            Content = g,
            Classes = { "taltanorKnopf" },
            HorizontalContentAlignment = HorizontalAlignment.Left,
        };
        return btn;
    }
}
