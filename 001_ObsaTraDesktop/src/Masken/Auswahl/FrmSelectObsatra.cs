/*
 * Shows a modal dialog that lists the devices from Uebertragung.WaehlbareGeraete as clickable
 * rows, and ZeigeAsync returns the row the user clicked. The constructor builds the layout, fills
 * the list once and wires a 500 ms DispatcherTimer that runs only while the window is open. Each
 * tick copies the search state into the refresh button and label, and rebuilds the list when
 * UpdateSSA reports changes since _lastUpdateSSAs. The refresh button starts a search itself and
 * rebuilds the list when it ends. Gewaehlt is set only by a row click, which also closes the
 * window.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using ObsaTra.Model.Components;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    /// <summary>ObsaTra-Auswahl mit automatischer LAN-Suche.
    /// Solange das Fenster offen ist, wird der Suchstand regelmäßig abgefragt;
    /// jede neu gefundene SSA wird gelistet, der gewählte Eintrag steht nach dem Schließen als
    /// <see cref="Gewaehlt"/> bereit.</summary>
    public sealed partial class FrmSelectObsatra
    {
        /// <summary>Testbetrieb: eine Aktion, die nach dem Anzeigen des Dialogs einmal
        /// ausgeführt wird. Ohne Auftrag: null, dann bleibt die Auswahl interaktiv.</summary>
        public static Func<FrmSelectObsatra, Task>? Automatik { get; set; }
        public Button BtnRefreshLan, BtnCancel;

        public Window Fenster { get; }
        public StackPanel MnstrpDownload { get; }
        public TextBlock LblSearchRunning { get; }

        /// <summary>
        /// Time of the last list rebuild that followed a search result, passed to UpdateSSA as the
        /// point to compare against. It starts as default(DateTime), so the first tick compares
        /// against DateTime.MinValue.
        /// </summary>
        private DateTime _lastUpdateSSAs;
        private readonly DispatcherTimer _tmrConnection;

        /// <summary>Die gewählte SSA; null, wenn der Dialog ohne Auswahl geschlossen wurde.</summary>
        public TaltanorModule? Gewaehlt { get; private set; }

        /// <summary>
        /// Builds the dialog, shows it and then reads Gewaehlt, which stays null unless a device
        /// row was clicked.
        /// </summary>
        public static async Task<TaltanorModule?> ZeigeAsync()
        {
            var dlg = new FrmSelectObsatra();
            // The action is read and Automatik is reset to null before the dialog is shown, so a
            // test action applies to exactly one dialog and later dialogs are interactive again.
            if (Automatik is not null) // Testbetrieb: die Aktion sofort nach dem Anzeigen starten
            {
                var aktion = Automatik;
                Automatik = null;
                // Bound to Opened so the action runs only once the window is shown. The returned
                // Task is not awaited here.
                dlg.Fenster.Opened += (_, _) => aktion(dlg);
            }
            await ImportTabelle.ZeigenAsync(dlg.Fenster);
            return dlg.Gewaehlt;
        }

        private FrmSelectObsatra()
        {
            Fenster = ImportTabelle.Fenster(Ausgabetexte.ObsatrasInLAN, 633, 549, true);
            Fenster.Background = Uebertragung.MaskenFlaeche;
            var lblHead = new TextBlock { Text = Ausgabetexte.ObsatrasInLAN, FontSize = 21 };
            BtnRefreshLan = new Button
            {
                Width = 20, Height = 26, MinHeight = 0, Padding = new Avalonia.Thickness(0),
                Background = Brushes.Transparent, BorderThickness = new Avalonia.Thickness(0),
                Content = new Image { Width = 16, Height = 16, Source = Menue.TaltanorBilder.Hole("Refresh_16px") },
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                IsEnabled = ViewModels.Netzbetrieb.Freigegeben,
            };
            ToolTip.SetTip(BtnRefreshLan, Ausgabetexte.Refresh);
            LblSearchRunning = new TextBlock
            {
                Text = Ausgabetexte.AutomaticObsaTraSearchRunning,
                FontSize = 15, IsVisible = false,
            };
            MnstrpDownload = new StackPanel { Orientation = Avalonia.Layout.Orientation.Vertical };
            var topline = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 15 };
            topline.Children.Add(lblHead);
            topline.Children.Add(BtnRefreshLan);
            topline.Children.Add(LblSearchRunning);
            LblSearchRunning.VerticalAlignment = VerticalAlignment.Center;
            var content = new Canvas();
            Uebertragung.Setze(content, topline, 24, 27);
            Uebertragung.Setze(content, MnstrpDownload, 42, 72);
            BtnCancel = Uebertragung.Knopf(Ausgabetexte.Cancel, "Cancel_On_32px", 106, 36, 32);
            var fuss = new Canvas { Height = 50, Background = Uebertragung.FussFlaeche };
            Uebertragung.Setze(fuss, BtnCancel, 515, 6);
            var root = new DockPanel();
            DockPanel.SetDock(fuss, Dock.Bottom);
            root.Children.Add(fuss);
            root.Children.Add(content);
            Fenster.Content = new UserControl { Classes = { "maske" }, Content = root };
            // The first fill happens here, so devices that are already known appear before the
            // first timer tick.
            FillDownloadMenuStrip();

            BtnCancel.Click += (_, _) => Fenster.Close();
            Fenster.KeyDown += (_, e) => { if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen)) Fenster.Close(); };
            Tastatur.F1Anbinden(Fenster, "obsatra im Netztwerk auswählen");
            // SetSearchRunning(true) disables the button while the search is awaited, so a second
            // click cannot start an overlapping search. The finally block restores the button and
            // label even if the search throws.
            BtnRefreshLan.Click += async (_, _) =>
            {
                SetSearchRunning(true);
                // The timestamp is stored before the rebuild, so the next tick's UpdateSSA
                // compares against the time of this result.
                try { await DataManager.DataLoaderFactory.Instance.SearchSSAAsync(); _lastUpdateSSAs = DateTime.Now; FillDownloadMenuStrip(); }
                finally { SetSearchRunning(false); }
            };
            _tmrConnection = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            _tmrConnection.Tick += (_, _) =>
            {
                // The == true comparison treats a null NetworkSSAs the same as a finished search.
                SetSearchRunning(DataManager.DataLoaderFactory.Instance.NetworkSSAs?.StillSearching == true);
                // now is taken before UpdateSSA runs and stored only when UpdateSSA returns true.
                // Otherwise the old stamp stays, and the next tick asks again from the same point.
                var now = DateTime.Now;
                if (DataManager.DataLoaderFactory.Instance.UpdateSSA(_lastUpdateSSAs))
                {
                    _lastUpdateSSAs = now;
                    FillDownloadMenuStrip();
                }
            };
            // The timer runs only between Opened and Closed, so nothing polls before the window is
            // shown or after it closes.
            Fenster.Opened += (_, _) => _tmrConnection.Start();
            Fenster.Closed += (_, _) => _tmrConnection.Stop();
        }

        /// <summary>
        /// The button is enabled only when no search is running and Netzbetrieb.Freigegeben is
        /// true. For example, running = false with Freigegeben = false keeps it disabled.
        /// </summary>
        private void SetSearchRunning(bool running)
        {
            BtnRefreshLan.IsEnabled = !running && ViewModels.Netzbetrieb.Freigegeben;
            LblSearchRunning.IsVisible = running;
        }

        /// <summary>
        /// Throws away all rows and rebuilds them from the current device list, so calling it
        /// repeatedly never adds duplicates.
        /// </summary>
        private void FillDownloadMenuStrip()
        {
            MnstrpDownload.Children.Clear();
            foreach (var m in Uebertragung.WaehlbareGeraete())
            {
                // Zustand supplies the icon name for the row and the text for its tooltip.
                var (sinnbild, info) = Uebertragung.Zustand(m);
                var reihe = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 6 };
                reihe.Children.Add(new Image { Width = 16, Height = 16, Source = Menue.TaltanorBilder.Hole(sinnbild) });
                reihe.Children.Add(new TextBlock { Text = m.DisplayMember, FontFamily = new FontFamily("Calibri, Carlito, sans-serif"), FontSize = 15, VerticalAlignment = VerticalAlignment.Center });
                var knopf = new Button
                {
                    Content = reihe, Tag = m, Background = Brushes.Transparent,
                    BorderThickness = new Avalonia.Thickness(0), Padding = new Avalonia.Thickness(4, 2),
                    MinHeight = 0, HorizontalAlignment = HorizontalAlignment.Left,
                };
                ToolTip.SetTip(knopf, info);
                // The foreach variable is a new variable on each pass, so each button's handler
                // stores its own device in Gewaehlt.
                knopf.Click += (_, _) => { Gewaehlt = m; Fenster.Close(); };
                MnstrpDownload.Children.Add(knopf);
            }
        }

        /// <summary>Kurzformular für die Masken-Prüfung: aktueller Fensterzustand.</summary>
        public string TestZustand() =>
            $"Titel '{Fenster.Title}' Geräte {MnstrpDownload.Children.Count} Suche {(LblSearchRunning.IsVisible ? "läuft" : "aus")} " +
            $"Aktualisieren {(BtnRefreshLan.IsEnabled ? "aktiv" : "grau")}";
    }
}
