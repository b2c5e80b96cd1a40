/*
 * Shows a non-modal window that lists transaction journal rows in a grid, filtered by a from/to
 * date and time range. The local functions share a controller, the two date pickers and a loaded
 * flag. LoadTableData takes a fresh controller, sets the picker limits and defaults, and then
 * calls LoadTable, which refreshes the log and rebinds the grid. The refresh button reloads the
 * journal file through SystemJournalLogForm before reloading the table, and so does opening the
 * window when a download is possible. Closing the window closes the journal connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Desktop.Masken.Auswahl;

public static class TransactionTableForm
{
    /// <summary>
    /// One-shot hook: Zeige takes it, clears it, and runs it with this window and grid once the
    /// window opens.
    /// </summary>
    public static Func<Window, DataGrid, Task>? Automatik { get; set; }

    public static void Zeige()
    {
        var loader = DataLoaderFactory.Instance.GetDataLoader();
        TransactionTableCtl ctl = loader.GetTransactionTableCtl(false);
        Window fenster = ImportTabelle.Fenster(Ausgabetexte.MN_mniTransaktionen, 985, 631, true);
        FensterPosition.Anbinden(fenster, FormConnectorEnum.TRANSACTION_TABLE_FORM);
        fenster.ShowInTaskbar = true;

        DatumZeit von = new();
        DatumZeit bis = new();
        bool loadDataDone = false;
        DataGrid grid = ImportTabelle.Neu(false);
        string[] columns = [
            "Line", "CreditID", "CashPLU", "KeyUsed", "TimeCreated", "ProductID", "ArticleName", "WorkingMode",
        ];
        foreach (var value in columns)
        {
            grid.Columns.Add(new DataGridTextColumn()
            {
                Header = value,
                Binding = new Avalonia.Data.Binding(value),
            });
        }
        // The row header shows the row's Line number; a row whose DataContext is not a
        // TransaktionZeile gets a null header.
        grid.LoadingRow += (a, e) =>
            e.Row.Header = (e.Row.DataContext as TransaktionZeile)?.Line.ToString();
        ExtrasSchrift.Setzen(grid, 11, 11);

        void LoadTable(DateTime start, DateTime ende)
        {
            // While LoadTableData sets the picker limits and values, Geaendert may fire
            // LoadTable_; the flag suppresses those reloads until setup is finished.
            if (!loadDataDone)
                return;
            ctl.ClearData();
            ctl.RefreshLog(start, ende);

            int line = 0;
            List<TransaktionZeile> items = [.. ctl
                .GetReservoir()
                .GetSmartProducts()
                .Select<TransactionTable, TransaktionZeile>(item =>
                {
                    // TimeCreated is Unix time converted as UTC, then shown as short date plus
                    // long time in the current culture.
                    var t = DBUtilities.FromUnixTimeUTC(item.TimeCreated);
                    return new TransaktionZeile(line += 1, item.CreditID, item.CashPLU, item.KeyUsed,
                        $"{t.ToShortDateString()} {t.ToLongTimeString()}",
                        item.ProductID, item.ArticleName, item.WorkingMode);
                })];
            grid.ItemsSource = items;
            // The last row is selected and scrolled into view; an empty result leaves the grid
            // with no selection.
            if (items.Count > 0)
            {
                grid.SelectedItem = items[^1];
                grid.ScrollIntoView(items[^1], null);
            }
        }

        void LoadTable_() =>
            LoadTable(von.Wert, bis.Wert);

        void LoadTableData()
        {
            // This replaces the captured controller, so LoadTable_ and later reloads use the one
            // obtained after any journal file reload.
            ctl = loader.GetTransactionTableCtl(false);
            loadDataDone = false;
            var start = ctl.StartDateTime;
            var end = ctl.EndDateTime;
            von.Min = bis.Min = ctl.MinDateTime;
            von.Max = bis.Max = ctl.MaxDateTime;
            // The pickers default to today from 00:00:00 to 23:59:59, but the first load below
            // uses the controller's own start and end.
            von.Setzen(DateTime.Now, TimeSpan.Zero);
            bis.Setzen(DateTime.Now, new(hours: 23, minutes: 59, seconds: 59));
            loadDataDone = true;
            LoadTable(start, end);
            // The "g" format gives short date plus short time, summarising both the available data
            // range and the applied filter.
            fenster.Tag = $"Daten {ctl.MinDateTime:g} … {ctl.MaxDateTime:g}, Filter {start:g} … {end:g}";
        }

        von.Geaendert += LoadTable_;
        bis.Geaendert += LoadTable_;
        LoadTableData();

        var refreshButton = new Button()
        {
            Width = 157,
            Height = 23,
            MinHeight = 0,
            Padding = new(3, 0),
            FontSize = Farbschemata.HauptGroesse,
            IsEnabled = SystemJournalLogForm.DownloadMoeglich,
            Content = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4,
                Children =
                {
                    new Image()
                    {
                        Width = 16,
                        Height = 16,
                        Source = TaltanorBilder.Hole("Download_16px"),
                    },
                    new TextBlock()
                    {
                        Text = V2Texte.AP_DownloadTransaktionen,
                        VerticalAlignment = VerticalAlignment.Center,
                    },
                },
            },
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new(0, 13, 12, 0),
        };
        async Task RefreshTableData()
        {
            // The journal connection is closed before the file is fetched; LoadTableData then
            // works through a newly obtained controller.
            loader.CloseConnection(DataLoaderFactory.Instance.GetConnection(DbId.TRANSACTION_JOURNAL));
            await SystemJournalLogForm.VomGeraetLadenAsync("TransactionJournal.sqlite");
            LoadTableData();
        }
        refreshButton.Click += async (a, b) => await RefreshTableData();
        // An automatic fetch on opening happens only when a download is possible; otherwise the
        // window shows the data already loaded.
        if (SystemJournalLogForm.DownloadMoeglich)
            fenster.Opened += async (a, b) => await RefreshTableData();

        Canvas kopf = new()
        {
            Height = 68,
        };
        void AddControl(Control c, double x, double y)
        {
            Canvas.SetLeft(c, x);
            Canvas.SetTop(c, y);
            kopf.Children.Add(c);
        }
        AddControl(new TextBlock()
        {
            Text = V2Texte.AP_Von,
        }, 12, 13);
        AddControl(new TextBlock()
        {
            Text = V2Texte.AP_Bis,
        }, 14, 40);
        AddControl(von.Datum, 70, 8);
        AddControl(von.Zeit, 202, 8);
        AddControl(bis.Datum, 70, 34);
        AddControl(bis.Zeit, 202, 34);
        DockPanel panel = new()
        {
            Children =
            {
                new Panel()
                {
                    Height = 68,
                    Children =
                    {
                        kopf,
                        refreshButton,
                    },
                },
                grid,
            },
        };
        grid.Margin = new(12, 0, 12, 12);
        // The 68-pixel header panel is docked on top, and the grid, as the last child, fills the
        // remaining space.
        DockPanel.SetDock(panel.Children[0], Dock.Top);

        fenster.Content = panel;

        fenster.KeyDown += (a, ev) =>
        {
            if (Tastenkuerzel.Passt(ev, TastenAktion.Abbrechen))
                fenster.Close();
        };

        Tastatur.F1Anbinden(fenster, "TransactionTable");

        fenster.Closed += (a, b) =>
        {
            loader.CloseConnection(DataLoaderFactory.Instance.GetConnection(DbId.TRANSACTION_JOURNAL));
        };

        // The hook is read and cleared before subscribing, so it applies only to this window and a
        // later Zeige call will not run it again.
        var auto = Automatik;
        Automatik = null;
        if (auto is not null)
            fenster.Opened += async (a, b) => await auto(fenster, grid);

        SystemJournalLogForm.NichtModal(fenster);
    }
}
