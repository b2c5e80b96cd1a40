/*
 * Builds and shows a non-modal window for browsing the system journal. Two date/time pickers set a
 * time range that filters the journal controller's entries. The left list groups those entries by
 * event group, the right list groups the selected group's entries by event id, and the bottom grid
 * shows the chosen event's entries newest first. The flag initData stops redraws while both range
 * ends are being set. A refresh button downloads the journal file from the device, reloads the
 * controller and resets the range to the last seven days.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Client;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObsaTra.Desktop.Masken.Schema;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    public static class SystemJournalLogForm
    {
        /// <summary>
        /// One-shot hook. Zeige reads it and sets it back to null, and if it was set, runs it with
        /// the window and its three grids once the window has opened.
        /// </summary>
        public static Func<Window, DataGrid, DataGrid, DataGrid, Task> Automatik { get; set; }

        public static void Zeige()
        {
            var ctl = DataLoaderFactory.Instance.GetDataLoader().GetSystemJournalLogCtl(false);
            var fenster = ImportTabelle.Fenster(Ausgabetexte.MN_mniSystemJournal, 985, 631, true);
            FensterPosition.Anbinden(fenster, FormConnectorEnum.SYSTEM_JOURNAL_LOG_FORM, true);
            fenster.ShowInTaskbar = true;

            // The two ends of the time range; changing either one fires Geaendert, which calls
            // ZeigeDaten.
            var von = new DatumZeit();
            var bis = new DatumZeit();

            var gruppen = Liste(Ausgabetexte.Kind, 322, Ausgabetexte.Count);
            var ereignisse = Liste(Ausgabetexte.Typ, 340, Ausgabetexte.Count);
            var log = ImportTabelle.Neu(false);
            log.Background = new SolidColorBrush(Color.FromRgb(171, 171, 171));
            log.Columns.Add(new DataGridTextColumn { Header = Ausgabetexte.Date, Binding = new Avalonia.Data.Binding("Datum") });
            log.Columns.Add(new DataGridTextColumn { Header = Ausgabetexte.Modul, Binding = new Avalonia.Data.Binding("Modul") });
            log.Columns.Add(new DataGridTextColumn { Header = Ausgabetexte.Text, Binding = new Avalonia.Data.Binding("Text") });
            log.Columns.Add(new DataGridTextColumn { Header = Ausgabetexte.ProblemSolved, Binding = new Avalonia.Data.Binding("Behoben") });
            // The row header shows the running number that ZeigeLog assigns, so the newest entry
            // is row 1.
            log.LoadingRow += (_, e) => e.Row.Header = (e.Row.DataContext as JournalZeile)?.Nummer.ToString();
            ExtrasSchrift.Setzen(log, 11, 11);

            // True while zeitinit sets both range ends, so the Geaendert events from the first
            // Setzen do not redraw with a half-updated range; it also makes zeitbereichLaden
            // return false.
            var initData = false;
            // Remembers the group last expanded, so a repeated SelectionChanged for the same group
            // does not rebuild the event list and clear the log.
            JournalGruppe? letzteGruppe = null;

            // Converts both ends to Unix seconds and keeps entries within them, inclusive at both
            // ends; if von lies after bis, the result is empty.
            List<SystemJournalLog> Zeitfiltern(List<SystemJournalLog> l)
            {
                var start = ToUnixTimeUTC(von.Wert);
                var ende = ToUnixTimeUTC(bis.Wert);
                return l.Where(d => d.EventTime >= start && d.EventTime <= ende).ToList();
            }
            // Numbers the entries 1, 2, 3… in order of descending EventTime and turns each one
            // into a display row.
            void ZeigeLog(List<SystemJournalLog> eintraege)
            {
                var zeilen = new List<JournalZeile>();
                var i = 0;
                SystemJournalEvent? ereignis = null;
                var letzeszFundEreignisId = -1;
                foreach (var z in eintraege.OrderByDescending(x => x.EventTime))
                {
                    i++;
                    var t = DBUtilities.FromUnixTimeUTC(z.EventTime);
                    if (ereignis == null || letzeszFundEreignisId == -1 || letzeszFundEreignisId != z.EventId)
                    {
                        // The event definition for the entry's EventId supplies the fixed text
                        // fragments of the message.
                        ereignis = ObsaTraConfig.Instance.SystemJournalEventCtl.GetSystemJournalEvent(z.EventId);
                    }
                    // Interleaves the event's four fragments with the entry's three values,
                    // separated by spaces; fragments A, B, C, D and values 1, 2, 3 give "A B 1 C 2
                    // D 3".
                    var msg = ereignis.TextBaustein0 + " " + ereignis.TextBaustein1 + " " +
                        z.EventValue1 + " " + ereignis.TextBaustein2 + " " + z.EventValue2 + " " +
                        ereignis.TextBaustein3 + " " + z.EventValue3;
                    zeilen.Add(new JournalZeile(i, t.ToShortDateString() + " " + t.ToLongTimeString(),
                        z.ModuleId, msg, Behoben(z.EventActive)));
                }
                log.ItemsSource = zeilen;
                // Selects the first row only when there is one, since index 0 does not exist on an
                // empty list.
                if (zeilen.Count > 0)
                    log.SelectedIndex = 0;
            }
            void ZeigeGruppen(List<SystemJournalLog> eintraege)
            {
                // Filters again by time and groups by EventId in ascending order; each row counts
                // all entries of that id, not only the active ones.
                ereignisse.ItemsSource = Zeitfiltern(eintraege).OrderBy(x => x.EventId).GroupBy(u => u.EventId)
                    .Select(g => new JournalGruppe(
                        ObsaTraConfig.Instance.SystemJournalEventCtl.GetEventIdDescription(g.Key),
                        g.Count(), g.ToList()))
                    .ToList();
            }
            void ZeigeDaten()
            {
                // Skipped while zeitinit is setting the range; the caller then runs ZeigeDaten
                // itself.
                if (initData)
                    return;
                // Clears the event list and the log and forgets the last group, so that selecting
                // the first group below fills the event list again.
                ereignisse.ItemsSource = null;
                letzteGruppe = null;
                ZeigeLog(new List<SystemJournalLog>());
                // Groups the time-filtered entries by EventGroupId, labelled with the translated
                // group enum. The count includes only entries whose EventActive is nonzero.
                var gr = Zeitfiltern(ctl.GetReservoir().GetSmartProducts()).OrderBy(x => x.EventGroupId)
                    .GroupBy(u => u.EventGroupId)
                    .Select(g => new JournalGruppe(
                        Util.EnumTranslate((SystemJournalEventGroup)g.Key),
                        g.Count(x => x.EventActive != 0), g.ToList()))
                    .ToList();
                gruppen.ItemsSource = gr;
                // Setting SelectedIndex fires gruppen.SelectionChanged, which fills the event list
                // for the first group.
                if (gr.Count > 0)
                    gruppen.SelectedIndex = 0;
            }
            gruppen.SelectionChanged += (_, _) =>
            {
                if (gruppen.SelectedItem is JournalGruppe gr && gr != letzteGruppe)
                {
                    letzteGruppe = gr;
                    ZeigeGruppen(gr.Eintraege);
                    // The log is emptied because no event in the new group is selected yet.
                    ZeigeLog(new List<SystemJournalLog>());
                }
            };
            ereignisse.SelectionChanged += (_, _) =>
            {
                if (ereignisse.SelectedItem is JournalGruppe ge)
                    ZeigeLog(ge.Eintraege);
            };
            // Sets bis to now and von to the given start, with initData raised so neither Setzen
            // triggers ZeigeDaten.
            var zeitinit = new Action<DateTime>(start =>
            {
                initData = true;
                var ende = DateTime.Now;
                bis.Setzen(ende, ende.TimeOfDay);
                von.Setzen(start, start.TimeOfDay);
                initData = false;
            });
            // Clears and reloads the controller. After a successful load, both pickers are limited
            // to the span from one day before the earliest entry to one day after now. Returns
            // false when initData is set or the load fails.
            var zeitbereichLaden = new Func<bool>(() =>
            {
                if (initData)
                    return false;
                ctl.ClearData();
                if (ctl.LoadData())
                {
                    von.Min = bis.Min = ctl.MinDateTime.AddDays(-1);
                    von.Max = bis.Max = DateTime.Now.AddDays(1);
                    return true;
                }
                return false;
            });
            von.Geaendert += ZeigeDaten;
            bis.Geaendert += ZeigeDaten;
            // The start time is passed as a function, so "now" is taken when the button is
            // clicked, not when the window is built.
            var zeitKnopf = new Func<string, Func<DateTime>, Button>((text, start) =>
            {
                var knopf = new Button
                {
                    Content = text, Width = 75, Height = 23,
                    MinHeight = 0,
                    Padding = new Avalonia.Thickness(2, 0),
                    FontSize = Farbschemata.HauptGroesse,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                // zeitinit suppresses the redraw, so ZeigeDaten runs once afterwards with the
                // complete range.
                knopf.Click += (_, _) => { zeitinit(start()); ZeigeDaten(); };
                return knopf;
            });
            var knopfDownload = ImportTabelle.Knopf(Ausgabetexte.Refresh, "Download_16px", 121, 27, 16);
            // The button is enabled only when an API client exists at the time the window is
            // built.
            knopfDownload.IsEnabled = DownloadMoeglich;
            knopfDownload.Click += async (_, _) =>
            {
                // After the download attempt the controller is reloaded; if that succeeds, the
                // range resets to the last seven days and the view is redrawn.
                await VomGeraetLadenAsync("SystemJournal.sqlite");
                if (zeitbereichLaden())
                {
                    zeitinit(DateTime.Now.AddDays(-7));
                    ZeigeDaten();
                }
            };
            // The header uses absolute positions on a canvas for labels, pickers and the four
            // preset buttons.
            var kopf = new Canvas { Height = 81 };
            void kopfZeig(Control c, double x, double y)
            {
                Canvas.SetLeft(c, x);
                Canvas.SetTop(c, y);
                kopf.Children.Add(c);
            }
            kopfZeig(new TextBlock { Text = Ausgabetexte.FromDate }, 12, 13);
            kopfZeig(new TextBlock { Text = Ausgabetexte.UntilDate }, 14, 40);
            kopfZeig(von.Datum, 70, 8);
            kopfZeig(von.Zeit, 202, 8);
            kopfZeig(bis.Datum, 70, 34);
            kopfZeig(bis.Zeit, 202, 34);
            kopfZeig(zeitKnopf(Ausgabetexte.OneDay, () => DateTime.Now.AddDays(-1)), 293, 9);
            kopfZeig(zeitKnopf(Ausgabetexte.OneWeek, () => DateTime.Now.AddDays(-7)), 374, 9);
            kopfZeig(zeitKnopf(Ausgabetexte.OneMonth, () => DateTime.Now.AddMonths(-1)), 293, 35);
            kopfZeig(zeitKnopf(Ausgabetexte.ThreeMonth, () => DateTime.Now.AddMonths(-3)), 374, 35);
            knopfDownload.HorizontalAlignment = HorizontalAlignment.Right;
            knopfDownload.VerticalAlignment = VerticalAlignment.Top;
            knopfDownload.Margin = new Thickness(0, 9, 12, 0);

            var karte = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
            gruppen.Margin = new Thickness(3);
            ereignisse.Margin = new Thickness(3);
            Grid.SetColumn(ereignisse, 1);
            karte.Children.Add(gruppen);
            karte.Children.Add(ereignisse);

            var oben = new DockPanel();
            // The rows give 144 pixels to the two lists, 4 to the splitter and the rest to the
            // log; the splitter lets the user move that boundary.
            var unten = new Grid { RowDefinitions = new RowDefinitions("144,4,*"), Margin = new Thickness(12, 0, 12, 12) };
            var split = new GridSplitter { ResizeDirection = GridResizeDirection.Rows, Background = Brushes.Transparent };
            Grid.SetRow(split, 1);
            Grid.SetRow(log, 2);
            unten.Children.Add(karte);
            unten.Children.Add(split);
            unten.Children.Add(log);

            // The canvas and the right-aligned download button share one panel, so the button
            // overlays the header's right edge.
            var kopfLeiste = new Panel { Height = 81, Children = { kopf, knopfDownload } };
            DockPanel.SetDock(kopfLeiste, Dock.Top);
            oben.Children.Add(kopfLeiste);
            oben.Children.Add(unten);
            fenster.Content = oben;
            fenster.KeyDown += (_, e) => { if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen)) fenster.Close(); };
            Tastatur.F1Anbinden(fenster, "SystemJournal", false);

            // The range is set before the load and again after a successful load, once the
            // pickers' limits have been updated.
            zeitinit(DateTime.Now.AddDays(-7));
            if (zeitbereichLaden())
            {
                zeitinit(DateTime.Now.AddDays(-7));
                ZeigeDaten();
            }
            // The hook is copied and cleared at once, so it applies only to this one window.
            var automatik = Automatik;
            Automatik = null;
            if (automatik != null)
                fenster.Opened += async (_, _) => await automatik(fenster, gruppen, ereignisse, log);
            NichtModal(fenster);
        }

        /// <summary>
        /// Maps EventActive to the "problem solved" column: 0 gives Yes, 1 gives No, 2 or 10 give
        /// "---", and any other value is shown as its number, e.g. 5 gives "5".
        /// </summary>
        private static string Behoben(int eventActive) => eventActive switch
        {
            0 => Ausgabetexte.Yes,
            1 => Ausgabetexte.No,
            2 or 10 => "---",
            _ => eventActive.ToString()
        };

        /// <summary>Holt die Datei vom Gerät und behandelt
        /// Fehler. Gibt <see langword="true"/> zurück, wenn die Datei
        /// vom Gerät geladen wurde.</summary>
        internal static async Task<bool> VomGeraetLadenAsync(string datei)
        {
            // In a test run, or when there is no API client, a message is written to the console
            // and false is returned without showing a dialog.
            if (StartArgumente.TestLauf || ObsaTraClient.ApiClient == null)
            {
                Console.WriteLine("Journal-Download: ohne Online-Betrieb bzw. im Testlauf gesperrt");
                return false;
            }
            var actIp = DataLoaderFactory.Instance.IpAddress;
            // A missing token or a failed download into the temp folder leads to the error dialog;
            // the short-circuit skips the download when there is no token.
            var tk = await ObsaTraClientProzessor.GetToken(actIp, false);
            if (tk == null
                || !await ObsaTraClientProzessor.Download(actIp, tk,
                    DataLoaderFactory.Instance.GetTempFolder(), "", datei))
            {
                await Dialog.ZeigeAsync(Ausgabetexte.DataTransferError, Ausgabetexte.Error, DialogKnoepfe.Ok);
                return false;
            }
            return true;
        }

        internal static bool DownloadMoeglich => ObsaTraClient.ApiClient != null;

        /// <summary>Zeigt das Fenster nicht-modal; gibt es einen
        /// Dialogbesitzer, so wird er Besitzer des Fensters.</summary>
        internal static void NichtModal(Window fenster)
        {
            var besitzer = DialogBesitzer.Fenster();
            if (besitzer != null)
                fenster.Show(besitzer);
            else
                fenster.Show();
        }

        /// <summary>
        /// Builds a single-selection list with two columns bound to Text and Anzahl: the first
        /// column gets the given width and the second is fixed at 138. Column headers get a light
        /// gray background.
        /// </summary>
        internal static DataGrid Liste(string kopf1, double breite1, string kopf2)
        {
            var liste = ImportTabelle.Neu(false);
            liste.HeadersVisibility = DataGridHeadersVisibility.Column;
            liste.GridLinesVisibility = DataGridGridLinesVisibility.None;
            liste.Background = Brushes.White;
            liste.SelectionMode = DataGridSelectionMode.Single;
            liste.Columns.Add(new DataGridTextColumn { Header = kopf1, Binding = new Avalonia.Data.Binding("Text"), Width = new DataGridLength(breite1) });
            liste.Columns.Add(new DataGridTextColumn { Header = kopf2, Binding = new Avalonia.Data.Binding("Anzahl"), Width = new DataGridLength(138) });
            ExtrasSchrift.Setzen(liste, 11, 11);
            liste.Styles.Add(new Avalonia.Styling.Style(x => x.OfType<DataGridColumnHeader>())
            { Setters = { new Avalonia.Styling.Setter(TemplatedControl.BackgroundProperty, Brushes.LightGray) } });
            return liste;
        }

        /// <summary>Unix-Zeit (UTC).</summary>
        internal static int ToUnixTimeUTC(DateTime t) => Convert.ToInt32(DBUtilities.ToUnixTimeUTC(t));
    }
}
