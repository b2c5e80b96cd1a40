/*
 * Builds and runs a small modal editor for a dispenser template's type and two descriptions,
 * either for a new record or for an existing one reloaded from the reservoir. VorlagenPopup
 * supplies the shared window frame with a Save/Cancel footer and the discard prompt on cancel. The
 * dialog writes the text boxes into a clone on every edit and compares it with the loaded record
 * to enable the buttons. Saving inserts or updates through the controller, reloads the stored
 * record as the result and closes the window; otherwise ZeigeAsync returns null.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Template;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Desktop.Masken.Auswahl;


// ##################################################################################

internal static class VorlagenPopup
{
    internal static (Window Fenster, Button BtnSave, Button BtnCancel) Bauen (Control inhalt, double breite, double hoehe)
    {
        Button FussKnopf (string text, string bild)
        {
            var p = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            p.Children.Add (new Image { Width = 32, Height = 32, Source = TaltanorBilder.Hole (bild) });
            p.Children.Add (new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
            return new Button { Content = p, Classes = { "fussKnopf" } };
        }

        // The window is made 44 taller than the content to make room for the 44-high footer, so
        // the dispenser header's 123 becomes 167.
        Window fenster = ImportTabelle.Fenster (Ausgabetexte.Template, breite, hoehe + 44, false);
        fenster.Background = new SolidColorBrush (Color.FromRgb (225, 225, 225));

        Button btnSave = FussKnopf (Ausgabetexte.Save, "Save_On_32px");
        Button btnCancel = FussKnopf (Ausgabetexte.Cancel, "Cancel_On_32px");

        var fuss = new Border
        {
            Height = 44,
            Background = new SolidColorBrush (Color.FromRgb (197, 197, 197)),
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness (4, 0),
                Spacing = 9,
                VerticalAlignment = VerticalAlignment.Center,
                Children = { btnSave, btnCancel }
            }
        };

        // The footer is docked to the bottom and added before the content, because a DockPanel by
        // default lets its last child fill the remaining space.
        var dock = new DockPanel { Margin = new Thickness (0, 5, 0, 0) };
        DockPanel.SetDock (fuss, Dock.Bottom);
        dock.Children.Add (fuss);
        dock.Children.Add (inhalt);

        fenster.Content = new UserControl { Classes = { "maske" }, Content = dock };
        return (fenster, btnSave, btnCancel);
    }

    internal static async Task AbbrechenAsync (Window fenster, bool geaendert)
    {
        // Short-circuit: with no changes the window closes at once, without asking; otherwise it
        // closes only when the user answers Yes.
        if (!geaendert || await Dialog.ZeigeAsync (Ausgabetexte.DatenAenderungenVerwerfen, Ausgabetexte.Warning, DialogKnoepfe.JaNein) == DialogErgebnis.Ja)
            fenster.Close();
    }
}

// ##################################################################################

public sealed partial class UcTemplateDispencerHeader
{
    /// <summary>
    /// One-shot hook: ZeigeAsync clears it before use, so only the next dialog it opens runs it,
    /// once that window has opened.
    /// </summary>
    public static Func<UcTemplateDispencerHeader, Task>? Automatik { get; set; }
    public Button BtnSave, BtnCancel;

    public Window Fenster { get; }
    public TextBox EdtType { get; }
    public TextBox EdtDescription { get; }
    public TextBox EdtDescription2 { get; }

    private readonly bool neu;
    private readonly TemplateDispencer? vergleich;
    private readonly TemplateDispencer clone;
    private TemplateDispencer? ergebnis;
    private readonly TemplateDispencerCtl ctl = ObsaTraConfig.Instance.TemplateDispencerCtl;

    public static async Task<TemplateDispencer?> ZeigeAsync (TemplateDispencer t, bool neu)
    {
        var dlg = new UcTemplateDispencerHeader (t, neu);
        // Automatik is reset to null before the handler is attached, so a later call to ZeigeAsync
        // does not run it again.
        if (Automatik is { } a) { Automatik = null; dlg.Fenster.Opened += (_, _) => a (dlg); }
        await ImportTabelle.ZeigenAsync (dlg.Fenster);
        // ergebnis is set only in Speichern, so closing without saving yields null.
        return dlg.ergebnis;
    }

    private UcTemplateDispencerHeader (TemplateDispencer t, bool neu)
    {
        this.neu = neu;

        // For a new record vergleich stays null and the clone starts with empty strings.
        if (neu)
        {
            clone = new TemplateDispencer { Type = "", Description = "", Description2 = "" };
        }
        else
        {
            // The existing record is fetched again by t's key instead of using t itself, and that
            // fetched record is what later edits are compared against.
            vergleich = ctl.GetReservoir().GetSmartProduct (t.DBKey, true);
            clone = TemplateDispencer.Clone (vergleich);
        }

        TextBox Feld (string wert) => new TextBox { Width = 335, Text = wert, Classes = { "taltanor" }, HorizontalAlignment = HorizontalAlignment.Left };

        EdtType = Feld (clone.Type);
        EdtDescription = Feld (clone.Description);
        EdtDescription2 = Feld (clone.Description2);

        var tlp = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions ("82,Auto"),
            RowDefinitions = new RowDefinitions ("26,26,26"),
            Margin = new Thickness (3, 2, 0, 0)
        };

        void Zeile (string text, TextBox feld, int z)
        {
            var tb = new TextBlock
            {
                Text = text,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness (3, 0)
            };
            Grid.SetRow (tb, z);
            Grid.SetRow (feld, z);
            Grid.SetColumn (feld, 1);
            feld.VerticalAlignment = VerticalAlignment.Center;
            tlp.Children.Add (tb);
            tlp.Children.Add (feld);
        }

        Zeile (Ausgabetexte.Typ, EdtType, 0);
        Zeile (Ausgabetexte.Description, EdtDescription, 1);
        Zeile (Ausgabetexte.Description, EdtDescription2, 2);

        (Fenster, BtnSave, BtnCancel) = VorlagenPopup.Bauen (tlp, 550, 123);

        // Any edit in any of the three fields re-evaluates the change state; the direct call sets
        // the initial button state before the first edit.
        foreach (var f in new TextBox[] { EdtType, EdtDescription, EdtDescription2 })
            f.TextChanged += (_, _) => Pruefen();
        Pruefen();

        BtnSave.Click += (_, _) => Speichern();
        BtnCancel.Click += async (_, _) => await VorlagenPopup.AbbrechenAsync (Fenster, Geaendert());

        // A new record starts in the type field, an existing one in the first description.
        Fenster.Opened += (_, _) => (neu ? EdtType : EdtDescription).Focus();
    }

    private void UpdateData()
    {
        clone.Type = EdtType.Text;
        clone.Description = EdtDescription.Text;
        clone.Description2 = EdtDescription2.Text;
    }

    /// <summary>
    /// Not a pure query: it first writes the current text box contents into clone.
    /// </summary>
    private bool Geaendert()
    {
        UpdateData();
        return !clone.Equals (vergleich);
    }

    private void Pruefen()
    {
        bool g = Geaendert();
        // Both buttons are enabled only while the edited values differ from the loaded record.
        BtnSave.IsEnabled = g;
        BtnCancel.IsEnabled = g;
    }

    public void Speichern()
    {
        UpdateData();

        // Insert for a new record, otherwise update under the clone's existing key.
        if (neu)
            ctl.Insert (clone);
        else
            ctl.Update (clone, clone.DBKey);

        // The result is read back from the reservoir by clone.DBKey, so the caller receives the
        // record as stored after saving.
        ergebnis = ctl.GetReservoir().GetSmartProduct (clone.DBKey, true);

        Fenster.Close();
    }
}
