/*
 * Shows a modal Avalonia dialog for editing one tapline's cleaning settings and returns an
 * Ergebnis holding the edited texts and the lines to apply them to, or null when nothing is
 * confirmed. ZeigeIntern first fills Werte and Ausgangswerte from the field definitions. It then
 * either answers from the FesteEingabe script without opening a window, or builds a grid of text
 * boxes with four buttons. Each confirming button copies the boxes into Werte and fills
 * ApplyToSelected before closing. Callers then use CopyValuesTo on each target, which writes only
 * the fields whose text changed.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Schema;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public static class FrmAutoCleaningTapline
{
    /// <summary>
    /// When non-null, the dialog is skipped and answered from this text, formatted
    /// "code;index=value;...", where code is "abbrechen", "alle", "auswahl:i,j" or anything else.
    /// Being static, it stays in force for every later call until reset.
    /// </summary>
    public static String FesteEingabe { get; set; }

    /// <summary>
    /// Edits an existing line; rows are the candidates offered by the two apply buttons.
    /// </summary>
    public static Task<Ergebnis> ZeigeAsync(
        AutoCleaningProgramTaplines line,
        IList<AutoCleaningProgramTaplines> rows)
      => ZeigeIntern(line, rows, null);

    /// <summary>
    /// Starts values from the first new line, or from 0 when the list is empty; rows stays null, so
    /// the apply buttons are hidden.
    /// </summary>
    public static Task<Ergebnis> ZeigeFuerNeueAsync(
     List<AutoCleaningProgramTaplines> newlyAddedLines)
      => ZeigeIntern(newlyAddedLines.FirstOrDefault(), null, newlyAddedLines);

    private static async Task<Ergebnis> ZeigeIntern(
       AutoCleaningProgramTaplines line,
       IList<AutoCleaningProgramTaplines> rows,
       List<AutoCleaningProgramTaplines> neue)
    {
        // Any non-null list, even an empty one, switches to apply-to-all mode.
        var applyToAllMode = neue != null;

        var felder = AutoCleaningTaplineFields.Build();
        var ergebnis = new Ergebnis();
        var editoren = new Dictionary<TaplineFieldDef, TextBox>();
        foreach (var f in felder)
        {
            ergebnis.Werte[f] = f.Format(line == null ? 0 : f.Get(line));
            // This snapshot lets CopyValuesTo skip fields the user left unchanged.
            ergebnis.Ausgangswerte[f] = ergebnis.Werte[f];
        }

        if (FesteEingabe is {} feste)
        {
            var teile = feste.Split(";");

            // Example: "alle;0=2;3=30" sets the texts of WaterPreFlushMultiplicator10 to "2" and
            // LyePushingPauseSeconds to "30". A non-numeric index or an entry without "=" makes
            // this loop throw.
            foreach (var w in teile.Skip(1))
            {
                var paar = w.Split("=", 2);
                ergebnis.Werte[felder[int.Parse(paar[0])]] = paar[1];
            }

            var code = teile[0];

            // The values above are parsed even though cancelling discards them.
            if (code == "abbrechen")
                return null;

            // In apply-to-all mode the code is ignored. A code other than "alle" or "auswahl:"
            // leaves ApplyToSelected empty.
            if (applyToAllMode)
                ergebnis.ApplyToSelected.AddRange(neue);
            else if (code == "alle")
                ergebnis.ApplyToSelected.AddRange(rows);
            else if (code.StartsWith("auswahl:"))
                ergebnis.ApplyToSelected.AddRange(
                    code[8..].Split(',').Select(int.Parse)
                        .Where(i => i < rows.Count).Select(i => rows[i]));

            return ergebnis;
        }

        var besitzer = DialogBesitzer.Fenster();
        var ok = false;

        // Hidden in apply-to-all mode because rows is null there.
        var btnAlleAnwenden = new Button
        {
            Content = Ausgabetexte.ApplySettingsToAllBeverageLines,
            Width = 380,
            Height = 30,
            IsVisible = !applyToAllMode,
            Classes = { "taltanorKnopf" }
        };

        var btnAuswahlAnwenden = new Button
        {
            Content = Ausgabetexte.ApplySettingsToSelectedBeverageLines,
            Width = 380,
            Height = 30,
            IsVisible = !applyToAllMode,
            Classes = { "taltanorKnopf" }
        };
        var btnOk = new Button { Content = Ausgabetexte.Ok, Width = 75, Height = 28, IsDefault = true, Classes = { "taltanorKnopf" } };
        var btnAbbrechen = new Button { Content = Ausgabetexte.Cancel, Width = 75, Height = 28, IsCancel = true, Classes = { "taltanorKnopf" } };

        foreach (var b in new[] { btnAlleAnwenden, btnAuswahlAnwenden, btnOk, btnAbbrechen })
        {
            b.HorizontalContentAlignment = HorizontalAlignment.Center;
            b.VerticalContentAlignment = VerticalAlignment.Center;
        }

        var fenster = new Window
        {
            Title = applyToAllMode || line?.TapLayout == null ? Ausgabetexte.BeverageLine : line.TapLayout.GetDisplayName(),
            Width = 404,
            Height = 456,
            CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            FontSize = Farbschemata.HauptGroesse,
            ShowInTaskbar = false
        };

        var raster = new Grid
        {
            ColumnDefinitions = new("*,110,40"),
            Margin = new(0, 3, 0, 0)
        };

        // One auto-height row per field: label in the star column, box in the 110-wide column,
        // unit in the 40-wide column.
        for (var i = 0; i < felder.Count; i++)
        {
            var f = felder[i];
            raster.RowDefinitions.Add(new(GridLength.Auto));

            var lbl = new TextBlock { Text = f.Label, VerticalAlignment = VerticalAlignment.Center, Margin = new(3, 6) };
            var txt = new TextBox { Text = ergebnis.Werte[f], Width = 100, HorizontalAlignment = HorizontalAlignment.Right, TextAlignment = TextAlignment.Right, Margin = new(3), Classes = { "taltanor" } };
            var einh = new TextBlock { Text = f.Unit, VerticalAlignment = VerticalAlignment.Center, Margin = new(6, 6, 3, 6) };

            Grid.SetRow(lbl, i);
            Grid.SetRow(txt, i);
            Grid.SetColumn(txt, 1);
            Grid.SetRow(einh, i);
            Grid.SetColumn(einh, 2);
            raster.Children.Add(lbl);
            raster.Children.Add(txt);
            raster.Children.Add(einh);

            editoren[f] = txt;
        }

        // Copies raw text without checking it; parsing happens only later, in CopyValuesTo through
        // feld.Parse.
        void Uebernehmen()
        {
            foreach (var (f, txt) in editoren)
                ergebnis.Werte[f] = txt.Text;
        }

        btnOk.Click += (a, b) =>
        {
            Uebernehmen();
            // In edit mode OK leaves the list empty; in new-line mode it targets every new line.
            ergebnis.ApplyToSelected.Clear();
            if (applyToAllMode) ergebnis.ApplyToSelected.AddRange(neue);
            ok = true; fenster.Close();
        };
        btnAbbrechen.Click += (a, b) => fenster.Close();
        btnAlleAnwenden.Click += async (a, b) =>
        {
            // Answering No keeps the dialog open with its edits.
            if (await Dialog.ZeigeAsync(Ausgabetexte.AskApplyCleaningStepsToAllBeverageLines, Ausgabetexte.Warning, DialogKnoepfe.JaNein) != DialogErgebnis.Ja)
                return;

            Uebernehmen();
            ergebnis.ApplyToSelected.Clear();
            ergebnis.ApplyToSelected.AddRange(rows);
            ok = true; fenster.Close();
        };

        btnAuswahlAnwenden.Click += async (a, b) =>
        {
            // A null result from the selection dialog leaves this dialog open and unchanged.
            var auswahl = await FrmSelectCheckBoxen.AuswaehlenAsync(rows.Cast<SmartProduct>().ToList());
            if (auswahl != null)
            {
                Uebernehmen();
                ergebnis.ApplyToSelected.AddRange(auswahl.Cast<AutoCleaningProgramTaplines>());
                ok = true; fenster.Close();
            }
        };

        // The button area is docked at the bottom with fixed height and absolute positions; the
        // scrollable grid fills the rest.
        var canvas = new Canvas { Height = 127 };
        DockPanel.SetDock(canvas, Dock.Bottom);

        Canvas.SetLeft(btnAlleAnwenden, 12);
        Canvas.SetTop(btnAlleAnwenden, 10);
        Canvas.SetLeft(btnAuswahlAnwenden, 12);
        Canvas.SetTop(btnAuswahlAnwenden, 48);
        Canvas.SetLeft(btnOk, 234);
        Canvas.SetTop(btnOk, 87);
        Canvas.SetLeft(btnAbbrechen, 317);
        Canvas.SetTop(btnAbbrechen, 87);
        canvas.Children.Add(btnAlleAnwenden);
        canvas.Children.Add(btnAuswahlAnwenden);
        canvas.Children.Add(btnOk);
        canvas.Children.Add(btnAbbrechen);

        fenster.Content = new DockPanel
        {
            Children =
            {
                canvas,
                new ScrollViewer { Content = raster }
            }
        };

        // Without an owner window nothing is shown, ok stays false and null is returned.
        if (besitzer != null)
            await fenster.ShowDialog(besitzer);

        return ok ? ergebnis : null;
    }

    public sealed class Ergebnis
    {
        internal Dictionary<TaplineFieldDef, String> Werte { get; } = new();
        internal Dictionary<TaplineFieldDef, String> Ausgangswerte { get; } = new();

        public List<AutoCleaningProgramTaplines> ApplyToSelected { get; } = new();

        /// <summary>
        /// A null target is ignored. A field is written only when its text differs from its
        /// starting text, or has no starting text. Example: if the user changes only the pause, a
        /// target keeps its own cleaning time even when that differs from the edited line's.
        /// </summary>
        public void CopyValuesTo(AutoCleaningProgramTaplines target)
        {
            if (target == null)
                return;

            foreach (var (feld, wert) in Werte)
            {
                if (!Ausgangswerte.TryGetValue(feld, out var ausgang) || !String.Equals(ausgang, wert))
                {
                    feld.Set(target, feld.Parse(wert));
                }
            }
        }
    }
}
