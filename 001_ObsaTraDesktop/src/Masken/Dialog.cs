/*
 * Builds and shows three kinds of small Avalonia dialog windows in code: a drop-down choice, a
 * text entry and a message with buttons, each returning its answer asynchronously. Each method
 * first stores its prompt in LetzterText and checks a preset answer property. When that preset is
 * set, it is returned and no window opens. Otherwise the owner comes from DialogBesitzer, the
 * window is built, and button handlers write the answer into a captured local and close the window
 * while the method awaits the close. A visible owner gets a modal dialog; without one the window
 * is shown on its own and a TaskCompletionSource completes on Closed.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken;

public static class Dialog
{
    /// <summary>
    /// Preset answer for ZeigeAsync; it is not cleared after use, so every call returns it until it
    /// is set back to null.
    /// </summary>
    public static DialogErgebnis? FesteAntwort { get; set; }

    /// <summary>
    /// Prompt text of the most recent dialog call, recorded even when a preset answer means no
    /// window opens.
    /// </summary>
    public static string? LetzterText { get; private set; }
    public static void MerkeText(string? text) { LetzterText = text; }

    /// <summary>
    /// Preset result for EingabeAsync; like FesteAntwort it stays set across calls.
    /// </summary>
    public static string? FesteEingabe { get; set; }

    /// <summary>
    /// Returns the active visible window, else the last visible one, else the main window, or null
    /// when there is no classic desktop lifetime.
    /// </summary>
    private static Window? AktivesFenster() { return DialogBesitzer.Fenster(); }

    /// <summary>
    /// Preset index for AuswahlAsync; unlike the other presets it is used up by one call.
    /// </summary>
    public static int? FesteAuswahl { get; set; }

    public static async Task<object?> AuswahlAsync(
        List<object> eintraege,
        string titel,
        string text,
        int vorauswahl = -1,
        object? vorgabe = default)
    {
        LetzterText = text;
        if (FesteAuswahl != null)
        {
            var auswahl = FesteAuswahl.GetValueOrDefault();
            // Cleared before it is used, so only the next selection dialog is answered from the
            // preset.
            FesteAuswahl = null;
            Console.WriteLine($"Dialog.AuswahlAsync '{titel}': [{string.Join("; ", eintraege)}], Vorgabe {auswahl}");
            // An index outside the list yields null, the same as a cancel: with two entries, both
            // 2 and -1 return null.
            return (auswahl >= 0) && (auswahl < eintraege.Count) ? eintraege[auswahl] : null;
        }

        var besitzer = AktivesFenster();

        object? ergebnis = null;
        var fenster = new Window
        {
            Title = titel,
            Width = 396,
            Height = 107,
            CanResize = false,
            CanMinimize = false,
            CanMaximize = false,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            FontSize = 12,
            ShowInTaskbar = false
        };

        var liste = new ComboBox
        {
            ItemsSource = eintraege,
            Width = 372,
            Height = 22,
            MinHeight = 0,
            FontSize = 12,
            SelectedIndex = vorauswahl
        };
        // Applied after SelectedIndex, so a non-null vorgabe wins over vorauswahl; a vorauswahl of
        // -1 with no vorgabe leaves nothing selected.
        if (vorgabe != null) { liste.SelectedItem = vorgabe; }

        var ok = new Button
        {
            Content = "OK",
            Width = 75,
            Height = 23,
            MinHeight = 0,
            Padding = new(0),
            IsDefault = true,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        var cancel = new Button
        {
            Content = Ausgabetexte.Cancel,
            Width = 75,
            Height = 23,
            MinHeight = 0,
            Padding = new(0),
            IsCancel = true,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center
        };

        // OK returns whatever is selected, which is null when nothing was chosen; Cancel and the
        // close box leave ergebnis null.
        ok.Click += (_, _) => { ergebnis = liste.SelectedItem; fenster.Close(); };
        cancel.Click += (_, _) => { fenster.Close(); };

        var c = new Canvas();
        // Places each control at fixed pixel coordinates, which fit only the fixed 396 by 107
        // window size set above.
        void Gib(Control k, double x, double y) { Canvas.SetLeft(k, x); Canvas.SetTop(k, y); c.Children.Add(k); }
        Gib(new TextBlock { Text = text }, 9, 20);
        Gib(liste, 12, 36);
        Gib(ok, 228, 72);
        Gib(cancel, 309, 72);
        fenster.Content = c;

        // Modal only when the owner is visible; otherwise the window is shown without an owner and
        // the method waits for it to close.
        if (besitzer is not null && besitzer.IsVisible)
            await fenster.ShowDialog(besitzer);
        else
        {
            var tcs = new TaskCompletionSource();
            // Closed fires however the window ends, so the await below returns after OK, Cancel or
            // the close box alike.
            fenster.Closed += (_, _) => tcs.TrySetResult();
            fenster.Show();
            await tcs.Task;
        }
        return ergebnis;
    }

    public static async Task<string?> EingabeAsync(string titel, string text, string? vorgabe = null, bool passwort = false)
    {
        LetzterText = text;
        var festeEingabe = FesteEingabe;
        // Any non-null preset is returned without opening a window, and because it is not cleared,
        // later calls return it too.
        if (festeEingabe != null) { return festeEingabe; }

        var besitzer = AktivesFenster();

        string? ergebnis = null;
        var fenster = new Window
        {
            Title = titel,
            Width = 400,
            SizeToContent = SizeToContent.Height,
            CanResize = false,
            WindowStartupLocation = besitzer != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            FontSize = 12,
        };

        var eingabe = new TextBox { Text = vorgabe ?? "" };
        // Only masks the displayed characters; the typed text is returned unchanged.
        if (passwort) { eingabe!.PasswordChar = '●'; }

        var ok = new Button
        {
            Content = "OK",
            MinWidth = 80,
            IsDefault = true,
            HorizontalContentAlignment = HorizontalAlignment.Center
        };
        var cancel = new Button
        {
            Content = Ausgabetexte.Cancel,
            MinWidth = 80,
            IsCancel = true,
            HorizontalContentAlignment = HorizontalAlignment.Center
        };

        // A null Text becomes an empty string, so a null result from this method means only that
        // the dialog was cancelled or closed.
        ok.Click += (_, _) => { ergebnis = eingabe!.Text ?? ""; fenster.Close(); };
        cancel.Click += (_, _) => { fenster.Close(); };

        fenster.Content = new StackPanel
        {
            Margin = new(16),
            Spacing = 12,
            Children =
            {
                new TextBlock
                {
                    Text = text,
                    TextWrapping = Avalonia.Media.TextWrapping.Wrap
                },
                eingabe,
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Children = { ok, cancel }
                }
            }
        };
        // Focus and select-all run once the window is open, so typing at once replaces the default
        // value.
        fenster.Opened += (_, _) =>
        {
            eingabe.Focus();
            eingabe.SelectAll();
        };

        if (besitzer is not null && besitzer.IsVisible)
            await fenster.ShowDialog(besitzer);
        else
        {
            var tcs = new TaskCompletionSource();
            fenster.Closed += (_, _) => tcs.TrySetResult();
            fenster.Show();
            await tcs.Task;
        }
        return ergebnis;
    }

    public static async Task<DialogErgebnis> ZeigeAsync(string text, string titel = "", DialogKnoepfe knoepfe = DialogKnoepfe.Ok)
    {
        LetzterText = text;
        var festeAntwort = FesteAntwort;
        if (festeAntwort != null) { return festeAntwort.GetValueOrDefault(); }

        var besitzer = AktivesFenster();

        // This is the answer when the window is closed without a button. It is Ok for Ok, Nein
        // for JaNein, and Abbrechen for OkAbbrechen and JaNeinAbbrechen.
        var ergebnis = knoepfe == DialogKnoepfe.Ok ? DialogErgebnis.Ok : knoepfe == DialogKnoepfe.JaNein ? DialogErgebnis.Nein : DialogErgebnis.Abbrechen;
        var fenster = new Window
        {
            Title = titel,
            MinWidth = 320,
            MaxWidth = 640,
            SizeToContent = SizeToContent.WidthAndHeight,
            CanResize = false,
            WindowStartupLocation = besitzer != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            FontSize = 12
        };
        var leiste = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        // Key actions that answer without a click, in button order; Abbrechen is never added, so
        // it is reached only through IsCancel or the close box.
        var antworten = new List<(TastenAktion, DialogErgebnis)>();

        // Adds one button to the bar; standard marks the one that responds to Enter, and any
        // Abbrechen button is bound to Escape through IsCancel.
        void NeuerKnopf(string t, DialogErgebnis e, bool standard = false)
        {
            var k = new Button
            {
                Content = t,
                MinWidth = 80,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                IsDefault = standard,
                IsCancel = e == DialogErgebnis.Abbrechen
            };
            // Overwrites the close-box default with this button's result before closing.
            k.Click += (_, _) => { ergebnis = e; fenster.Close(); };
            leiste.Children.Add(k);
            if (e == DialogErgebnis.Ok || e == DialogErgebnis.Ja || e == DialogErgebnis.Nein)
            {
                // A button labelled Ok is mapped to Uebernehmen, Nein to AntwortNein, and any other to
                // AntwortJa.
                antworten.Add(((e == DialogErgebnis.Ok) ? TastenAktion.Uebernehmen : (e == DialogErgebnis.Nein) ? TastenAktion.AntwortNein : TastenAktion.AntwortJa, e));
            }
        }

        // A value not listed here adds no buttons, leaving only the close box and its Abbrechen
        // default.
        switch (knoepfe)
        {
        case DialogKnoepfe.Ok:
            NeuerKnopf("OK", DialogErgebnis.Ok, true);
            break;
        case DialogKnoepfe.OkAbbrechen:
            NeuerKnopf("OK", DialogErgebnis.Ok, true);
            NeuerKnopf(Ausgabetexte.Cancel, DialogErgebnis.Abbrechen, false);
            break;
        case DialogKnoepfe.JaNein:
            NeuerKnopf(Ausgabetexte.Yes, DialogErgebnis.Ja, true);
            NeuerKnopf(Ausgabetexte.No, DialogErgebnis.Nein, false);
            break;
        case DialogKnoepfe.JaNeinAbbrechen:
            NeuerKnopf(Ausgabetexte.Yes, DialogErgebnis.Ja, true);
            NeuerKnopf(Ausgabetexte.No, DialogErgebnis.Nein, false);
            NeuerKnopf(Ausgabetexte.Cancel, DialogErgebnis.Abbrechen, false);
            break;
        }

        // Tunnel routing lets this handler run before the focused button sees the key, and marking
        // the event handled stops it there. The first matching entry decides, so for
        // JaNeinAbbrechen the Ja action is tested before Nein.
        fenster.AddHandler(InputElement.KeyDownEvent, (_, e) =>
        {
            foreach (var a in antworten)
            {
                var (k, erg) = a;
                if (Tastenkuerzel.Passt(e, k))
                {
                    e.Handled = true;
                    ergebnis = erg;
                    fenster.Close();
                    return;
                }
            }
        }, RoutingStrategies.Tunnel);

        fenster.Content = new StackPanel
        {
            Margin = new(16),
            Spacing = 16,
            Children =
            {
                new SelectableTextBlock
                {
                    // SelectableTextBlock lets the user select and copy the message text, which a
                    // plain TextBlock would not.
                    Text = text,
                    TextWrapping = Avalonia.Media.TextWrapping.Wrap
                },
                leiste
            }
        };

        if (besitzer is not null && besitzer.IsVisible)
            await fenster.ShowDialog(besitzer);
        else
        {
            var tcs = new TaskCompletionSource();
            fenster.Closed += (_, _) => tcs.TrySetResult();
            fenster.Show();
            await tcs.Task;
        }
        return ergebnis;
    }
}
