/*
 * Restores a window's stored size and position from ObsaTraConfig when it opens and writes them
 * back when it closes. Anbinden wires Laden to Opened through a background-priority dispatcher
 * post and Speichern to Closing. Sizes are stored for the whole window, including the frame
 * (FrameSize minus ClientSize), so Laden subtracts the frame again; if the frame is still unknown,
 * RahmenNachkorrigieren polls until it can be read. Positions are converted between pixels and DIP
 * with DesktopScaling.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Platform;
using Avalonia.Threading;
using ObsaTra.Model;
using ObsaTra.Model.Tools;

namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Merken und Wiederherstellen von Fenstergröße und -position.
/// </summary>
public static class FensterPosition
{
    /// <summary>
    /// Smallest client width and height in DIP that Laden and RahmenNachkorrigieren will set.
    /// </summary>
    private const double MIN_FENSTER_DIP = 100d;
    /// <summary>
    /// At most 20 polls 25 ms apart, so the frame correction gives up after about half a second.
    /// </summary>
    private const int RAHMEN_NACHK_MAX_VERSUCHE = 20;
    private const int RAHMEN_NACHK_INTERVALL_MS = 25;

    /// <summary>
    /// Größe und Position des Fensters beim Öffnen wiederherstellen und beim Schließen
    /// speichern. Id ist der Formularcode (<see cref="FormConnectorEnum"/>).
    /// </summary>
    public static void Anbinden(Window fenster, int id, bool speichern = true)
    {
        // Posting with Background priority runs Laden after higher-priority queued dispatcher
        // work, not inside the Opened handler itself.
        fenster.Opened += (_, _) => Avalonia.Threading.Dispatcher.UIThread.Post(
            () => Laden(id, fenster), DispatcherPriority.Background);

        if (speichern)
            fenster.Closing += (_, _) => Speichern(id, fenster);
    }

    public static void Anbinden(Window fenster, FormConnectorEnum id, bool speichern = true)
        => Anbinden(fenster, (int)id, speichern);

    /// <summary>
    /// Geometrie aus dem Fenster lesen und in <see cref="ObsaTraConfig"/> speichern.
    /// </summary>
    public static void Speichern(int id, Window fenster)
    {
        // Example: X = 1920 px at scaling 1.5 is stored as 1280 DIP, and a client width of 800 DIP
        // with a 16 DIP frame is stored as 816.
        double skalierung = Skalierung(fenster);
        // Die Position ist in Pixel, gespeichert wird in DIP.
        var (rahmenBreite, rahmenHoehe) = Rahmen(fenster);

        // Argument order is height, width, top, left, then the state code from Zustand.
        ObsaTraConfig.Instance.SaveFormPosition(id,
            (int)Math.Round(fenster.Height + rahmenHoehe),
            (int)Math.Round(fenster.Width + rahmenBreite),
            (int)Math.Round(fenster.Position.Y / skalierung),
            (int)Math.Round(fenster.Position.X / skalierung),
            Zustand(fenster.WindowState));
    }

    /// <summary>
    /// Variante mit einer schon gemessenen Geometrie.
    /// </summary>
    public static void Speichern(int id, int height, int width, int top, int left)
    {
        ObsaTraConfig.Instance.SaveFormPosition(id, height, width, top, left,
            FormPossition.WINDOW_STATE_NORMAL);
    }

    public static FormPossition Holen(int id, int height, int width, int top, int left)
    {
        return ObsaTraConfig.Instance.GetFormPosition(id, height, width, top, left,
            FormPossition.WINDOW_STATE_NORMAL);
    }

    /// <summary>
    /// Gespeicherte Geometrie holen und auf das Fenster anwenden.
    /// </summary>
    public static void Laden(int id, Window fenster)
    {
        // Checked before GetFormPosition is called with the current geometry as defaults; without
        // an earlier entry, Laden returns after the optional test output.
        bool vorhanden = ObsaTraConfig.Instance.FormPossitions.Exists(x => x.Id == id);
        double skalierung = Skalierung(fenster);
        var (rahmenBreite, rahmenHoehe) = Rahmen(fenster);

        FormPossition formPosition = ObsaTraConfig.Instance.GetFormPosition(id,
            (int)Math.Round(fenster.Height + rahmenHoehe),
            (int)Math.Round(fenster.Width + rahmenBreite),
            (int)Math.Round(fenster.Position.Y / skalierung),
            (int)Math.Round(fenster.Position.X / skalierung),
            Zustand(fenster.WindowState));

        // The window is always set to Normal here, even when there is no stored entry; the stored
        // state code is not applied.
        fenster.WindowState = WindowState.Normal;

        double breite = formPosition.Width;
        double hoehe = formPosition.Height;
        double linke = formPosition.Left;
        double obere = formPosition.Top;

        if (StartArgumente.TestLauf)
            Console.WriteLine($"FensterPosition.Laden {id}: {(vorhanden ? "gespeichert" : "neu")} {formPosition.Left},{formPosition.Top} {formPosition.Width}×{formPosition.Height}, Rahmen {rahmenBreite}×{rahmenHoehe}");

        // A window with no stored entry keeps the size and position it opened with.
        if (!vorhanden)
            return;

        // EnsureVisible: verschwindet das Fenster nach Monitorumzug aus der Sicht, zurückholen.
        Screen bildschirm = fenster.Screens?.ScreenFromWindow(fenster) ?? fenster.Screens?.Primary;
        if (bildschirm != null)
        {
            double arbeitsfläche_breite = bildschirm.Bounds.Width / skalierung;
            double arbeitsfläche_höhe = bildschirm.Bounds.Height / skalierung;
            double arbeitsfläche_links = bildschirm.Bounds.X / skalierung;
            double arbeitsfläche_oben = bildschirm.Bounds.Y / skalierung;
            double arbeitsbereich_breite = bildschirm.WorkingArea.Width / skalierung;
            double arbeitsbereich_höhe = bildschirm.WorkingArea.Height / skalierung;

            // Sizes are capped by the working area. Example: a working area 1040 DIP high turns a
            // stored height of 1100 into 940.
            if (hoehe >= arbeitsbereich_höhe)
                hoehe = arbeitsbereich_höhe - 100d;
            if (breite >= arbeitsbereich_breite)
                breite = arbeitsbereich_breite - 100d;

            // Only the top-left corner is tested, against the full screen bounds. If it lies
            // outside, the window is reset to 100 DIP from the screen's corner at 1000×800.
            if (linke - arbeitsfläche_links > arbeitsfläche_breite
                || linke < arbeitsfläche_links
                || obere - arbeitsfläche_oben > arbeitsfläche_höhe
                || obere < arbeitsfläche_oben)
            {
                linke = arbeitsfläche_links + 100d;
                obere = arbeitsfläche_oben + 100d;
                breite = 1000d;
                hoehe = 800d;
            }
        }

        // Gespeichert ist das Gesamtfenster: für den Client den Rahmen abziehen.
        if (fenster.CanResize)
        {
            // Manual sizing keeps SizeToContent from overriding the explicit Width and Height.
            fenster.SizeToContent = SizeToContent.Manual;
            fenster.Width = Math.Max(MIN_FENSTER_DIP, breite - rahmenBreite);
            fenster.Height = Math.Max(MIN_FENSTER_DIP, hoehe - rahmenHoehe);

            // Rahmen noch unbekannt: nach der Anzeige korrigieren.
            if (rahmenBreite == 0 && rahmenHoehe == 0)
                RahmenNachkorrigieren(fenster, breite, hoehe);
        }

        // The position is applied to resizable and fixed-size windows alike and is converted from
        // DIP back to pixels.
        fenster.Position = new PixelPoint((int)Math.Round(linke * skalierung), (int)Math.Round(obere * skalierung));
    }

    /// <summary>
    /// Nach dem ersten Layout FrameSize lesen und Client-Größe anpassen.
    /// </summary>
    private static async void RahmenNachkorrigieren(Window fenster, double breite, double hoehe)
    {
        // Stops when the window is no longer visible. Example: if FrameSize first shows a frame
        // after about 75 ms, the third pass applies the size and returns.
        for (int i = 0; i < RAHMEN_NACHK_MAX_VERSUCHE && fenster.IsVisible; i++)
        {
            await Task.Delay(RAHMEN_NACHK_INTERVALL_MS);
            var (breiteNeu, hoeheNeu) = Rahmen(fenster);
            if (breiteNeu == 0 && hoeheNeu == 0)
                continue;

            fenster.Width = Math.Max(MIN_FENSTER_DIP, breite - breiteNeu);
            fenster.Height = Math.Max(MIN_FENSTER_DIP, hoehe - hoeheNeu);
            return;
        }
    }

    /// <summary>
    /// Überstand des Gesamtfensters (FrameSize) über den Client hinaus — Rahmen und Titelleiste,
    /// in DIP. Ohne Überstand (kein FrameSize im ersten Lauf) 0.
    /// </summary>
    private static (double Breite, double Hoehe) Rahmen(Window fenster)
    {
        // Returns zero when FrameSize is null or smaller than ClientSize in either direction,
        // which is the case Laden treats as frame unknown.
        if (fenster.FrameSize is { } rahmen
            && rahmen.Width >= fenster.ClientSize.Width
            && rahmen.Height >= fenster.ClientSize.Height)
        {
            return (rahmen.Width - fenster.ClientSize.Width, rahmen.Height - fenster.ClientSize.Height);
        }

        return (0d, 0d);
    }

    private static double Skalierung(Window fenster)
    {
        double skalierung = fenster.DesktopScaling;

        // Falls back to 1 for non-positive scaling, so the divisions in Speichern and Laden stay
        // valid.
        return skalierung > 0 ? skalierung : 1d;
    }

    private static int Zustand(WindowState state)
    {
        // FullScreen is stored as maximized, and any other unlisted state is stored as normal.
        return state switch
        {
            WindowState.Minimized => FormPossition.WINDOW_STATE_MINIMIZED,
            WindowState.Maximized or WindowState.FullScreen => FormPossition.WINDOW_STATE_MAXIMIZED,
            _ => FormPossition.WINDOW_STATE_NORMAL
        };
    }
}
