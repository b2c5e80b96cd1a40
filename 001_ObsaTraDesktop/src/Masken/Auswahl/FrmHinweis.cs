/*
 * Shows a fixed-size dialog that steps through a list of found problems one at a time, with the
 * proposed solution for each, and lets the user apply that solution. The local functions
 * Darstellung and Zustand share the captured pos and aktuell: Darstellung sets the scroll bar
 * range to the list, and Zustand fills every text and the done image for a 1-based position. The
 * scroll bar and the solve button both move through the list via Zustand. An optional one-shot
 * Automatik hook receives the window and its controls once the window opens.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Model;
using ObsaTra.Model.Mux;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl;

/// <summary>
/// Zeigt gefundene Probleme nacheinander mit ihrer Lösung an und
/// behebt sie auf Wunsch.
/// </summary>
public static partial class FrmHinweis
{
    /// <summary>
    /// Taken and cleared by the next ZeigeAsync call, so a hook set here applies to one dialog
    /// only.
    /// </summary>
    public static Func<Window, Button, Button, ScrollBar, Task>? Automatik { get; set; }
    public static async Task ZeigeAsync(List<TaltanorErrorAndSolution> meldungen)
    {
        DialogBesitzer.Fenster();

        Window fenster = new Window
        {
            Title = Ausgabetexte.MN_mniImportantNote,
            Width = 811,
            Height = 467,
            FontSize = Farbschemata.HauptGroesse,
            CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            ShowInTaskbar = false,
            Background = new SolidColorBrush(Color.FromRgb(240, 240, 240)),
        };

        TextBlock problem = new TextBlock
        {
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            Margin = new Thickness(3),
        };

        TextBlock loesung = new TextBlock
        {
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            Margin = new Thickness(3),
        };

        TextBlock zaehler = new TextBlock();


        Image erledigtBild = new Image
        {
            Source = Menue.TaltanorBilder.Hole("Ok_On_32px"),
            Width = 32,
            Height = 32,
            IsVisible = false,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 0, 14),
        };

        Button btnLoesen = new Button { Width = 325, Height = 35 };
        btnLoesen.Classes.Add("taltanorKnopf");
        btnLoesen.HorizontalContentAlignment = HorizontalAlignment.Center;
        btnLoesen.VerticalContentAlignment = VerticalAlignment.Center;

        Button btnExit = new Button { Width = 161, Height = 35, Content = Ausgabetexte.Exit };
        btnExit.Classes.Add("taltanorKnopf");
        btnExit.HorizontalContentAlignment = HorizontalAlignment.Center;
        btnExit.VerticalContentAlignment = VerticalAlignment.Center;

        ScrollBar leiste = new ScrollBar
        {
            Orientation = Orientation.Vertical,
            Width = 17,
            Height = 398,
            SmallChange = 1,
            LargeChange = 1,
            ViewportSize = 1,
        };

        // One-based index of the shown message; 0 means that no message is shown.
        int pos = 0;
        TaltanorErrorAndSolution aktuell = null;

        void Darstellung()
        {
            // With an empty list the bar is hidden and Zustand(1) later falls into the
            // out-of-range branch, showing only the Ok text.
            leiste.IsVisible = meldungen.Count > 0;
            if (meldungen.Count > 0)
            {
                leiste.Minimum = 1;
                leiste.Maximum = meldungen.Count;
                leiste.Value = 1;
            }
        }

        // Any position outside 1..Count, such as Count + 1 after fixing the last entry, clears the
        // selection and turns the button into a Done button.
        void Zustand(int p)
        {
            if (p < 1 || p > meldungen.Count)
            {
                pos = 0;
                aktuell = null;
                problem.Text = Ausgabetexte.Ok;
                loesung.Text = "";
                zaehler.Text = "";
                btnLoesen.Content = Ausgabetexte.Done;
                erledigtBild.IsVisible = false;
                return;
            }

            pos = p;
            aktuell = meldungen[p - 1];
            problem.Text = aktuell.TaltanorMessage.MessageText;
            zaehler.Text = $"{p} / {meldungen.Count}";
            // The count text is put in place of the "{0}" marker in the button template; at p = 2
            // of 5 messages, AP_XVonY is formatted with 2 and 5.
            btnLoesen.Content = Ausgabetexte.FixError.Replace("{0}", 
                string.Format(V2Texte.AP_XVonY, p, meldungen.Count));
            // An open problem shows its SQL text as the solution, and a fixed one shows the
            // "fixed" text together with the check image.
            loesung.Text = aktuell.Isfixed ? V2Texte.AP_ProblemBehoben : aktuell.SqlString;
            erledigtBild.IsVisible = aktuell.Isfixed;
        }

        // The bar value is a double, so it is rounded to the nearest whole position before use.
        leiste.ValueChanged += (_, _) => Zustand((int)Math.Round(leiste.Value));

        btnLoesen.Click += (_, _) =>
        {
            // Configuration connections are closed on every click, before any fix is tried.
            DataLoaderFactory.Instance.CloseKonfigConnections();
            bool gelingt = true;
            if (aktuell != null && !aktuell.Isfixed)
            {
                try
                {
                    // A message without a connection string counts as failed and is not run.
                    gelingt = !string.IsNullOrEmpty(aktuell.SqlConnection);
                    if (gelingt)
                        DBUtilities.PerformErrorAndSolution(aktuell);
                }
                catch (Exception ex)
                {
                    LogWriter.Instance.Log(MessageType.ERROR, ex.ToString());
                    gelingt = false;
                }
            }
            // When the fix fails, the dialog stays on the same message with nothing changed. With
            // no current message, pos is 0, so a click after Done moves back to message 1.
            if (gelingt)
            {
                if (aktuell != null)
                    aktuell.Isfixed = true;
                // Darstellung sets the bar value back to 1, which fires ValueChanged and resets
                // pos; the next position is taken first, and Zustand then overrides that display.
                int naechste = pos + 1;
                Darstellung();
                Zustand(naechste);
            }
        };

        btnExit.Click += (_, _) => fenster.Close();

        Canvas canvas = new Canvas { Height = 398, Background = new SolidColorBrush(Color.FromRgb(153, 180, 209)) };

        Lege(canvas, new TextBlock { Text = "Problem" }, 15, 21);
        Lege(canvas, zaehler, 672, 21);
        Lege(canvas, new Border { Width = 753, Height = 145, Background = new SolidColorBrush(Color.FromRgb(160, 160, 160)), Child = problem }, 15, 37);
        Lege(canvas, new TextBlock { Text = V2Texte.AP_Loesung }, 15, 198);
        Panel loesungsPanel = new Panel
        {
            Width = 753,
            Height = 166,
            Background = new SolidColorBrush(Color.FromRgb(34, 139, 34)),
            Children = { loesung, erledigtBild },
        };

        Lege(canvas, loesungsPanel, 15, 216);
        Lege(canvas, leiste, 794, 0);

        Canvas wurzel = new Canvas();
        Lege(wurzel, canvas, 0, 0);
        canvas.Width = 811;

        Lege(wurzel, btnLoesen, 238, 420);
        Lege(wurzel, btnExit, 638, 420);
        fenster.Content = wurzel;

        Darstellung();
        Zustand(1);

        // The hook is copied to a local before the property is cleared, so it still runs when the
        // window opens.
        if (Automatik is { } a)
        {
            Automatik = null;
            fenster.Opened += async (_, _) => await a(fenster, btnLoesen, btnExit, leiste);
        }

        await ImportTabelle.ZeigenAsync(fenster);
    }

    /// <summary>
    /// Sets the left and top position of the control on the canvas and then adds it as a child.
    /// </summary>
    internal static void Lege(Canvas c, Control x, double l, double t)
    {
        Canvas.SetLeft(x, l);
        Canvas.SetTop(x, t);
        c.Children.Add(x);
    }
}
