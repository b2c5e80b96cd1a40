/*
 * Two modal dialogs edit stored settings as small tables. The search-network dialog turns a
 * configuration string into up to five editable rows of subnet and host range, checks every row on
 * save, and hands back a rebuilt string or null. The unit-amount dialog loads
 * character-to-quantity relations from GuessQuantityFromCharacters and shows them with six spare
 * rows; on save it rewrites that object's list and persists it. Both build their window through
 * ImportTabelle.Fenster, wire the buttons, and then await ImportTabelle.ZeigenAsync, whose
 * completion lets the caller continue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Media;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using System.Threading.Tasks;
using System.IO;
using ObsaTra.Model.Tools;
using ObsaTra.Model;
using System.Drawing;
using Color = Avalonia.Media.Color;
using TextBox = Avalonia.Controls.TextBox;
using PdfSharp.Pdf;
using ObsaTra.Model.Client;
using ObsaTra.Desktop.Masken;
using Window = Avalonia.Controls.Window;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    public static class FrmSuchnetze
    {
        /// <summary>
        /// Returns the new search-network string only when Save succeeds, because ergebnis is set
        /// just before the Save handler closes the window; closing any other way leaves it null.
        /// </summary>
        public static async Task<string> ZeigeAsync(string suchnetze)
        {
            Window f = ImportTabelle.Fenster(Ausgabetexte.SearchNetworks, 440, 300, false);

            /* Tabelle: 5 Zeilen, 3 Spalten: Subnetz, "von ..", "bis .." */
            TextBox[] netze = Enumerable.Range(0, 5).Select(_ => new TextBox { Width = 154, Height = 20, MinHeight = 0, Padding = new Thickness(2, 1) }).ToArray();
            NumericUpDown[] von = Enumerable.Range(0, 5).Select(_ => new NumericUpDown { Width = 74, Height = 22, MinHeight = 0, Minimum = 0, Maximum = 255, FormatString = "0", ShowButtonSpinner = false }).ToArray();
            NumericUpDown[] bis = Enumerable.Range(0, 5).Select(_ => new NumericUpDown { Width = 70, Height = 22, MinHeight = 0, Minimum = 0, Maximum = 255, FormatString = "0", ShowButtonSpinner = false }).ToArray();
            // A null input is treated as empty. Parse hands back the entries it cannot represent
            // through nichtDarstellbar; the Save handler never reads that list, so they are only
            // shown.
            List<SearchNetworkEntry> instanzen = SearchNetworkEntry.Parse(suchnetze ?? "", out List<string> nichtDarstellbar);
            for (int i = 0; i < 5; i++)
            {
                // Rows past the parsed count start blank with the range 1 to 254. For example, an
                // input with two entries fills rows 0 and 1 and leaves rows 2 to 4 empty.
                SearchNetworkEntry ent = i < instanzen.Count ? instanzen[i] : null;
                netze[i].Text = ent?.Subnet ?? "";
                von[i].Value = ent?.From ?? 1;
                bis[i].Value = ent?.To ?? 254;
            }
            // Entries beyond the fifth have no row, so they join the list that is shown when the
            // window opens; the saved string is built only from the five rows.
            nichtDarstellbar.AddRange(instanzen.Skip(5).Select(e => e.ToConfigEntry()));

            string ergebnis = null;
            Button ok = new Button { Content = Ausgabetexte.Save, Width = 98, Height = 30, Classes = { "taltanorKnopf" }, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center, IsDefault = true },
                cancel = new Button { Content = Ausgabetexte.Cancel, Width = 98, Height = 30, Classes = { "taltanorKnopf" }, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center, IsCancel = true };
            // All five rows, blank ones included, are checked with Validate. Any row error stops
            // the build; otherwise the combined string gets a second check by
            // SearchTargets.Validate. On any error a dialog lists the problems and the window
            // stays open.
            ok.Click += async (a, b) => {
                var entries = new List<SearchNetworkEntry>();
                var fehler = new List<string>();
                for (int i = 0; i < 5; i++)
                {
                    // An empty numeric box yields 0 through GetValueOrDefault. Convert.ToInt32
                    // rounds the decimal to the nearest integer.
                    var e = new SearchNetworkEntry { Subnet = netze[i].Text, From = Convert.ToInt32(von[i].Value.GetValueOrDefault()), To = Convert.ToInt32(bis[i].Value.GetValueOrDefault()) };
                    string error = e.Validate();
                    if (error != null)
                        fehler.Add(error);
                    else
                        entries.Add(e);
                }
                string neueSuchnetze = fehler.Count != 0 ? null : SearchNetworkEntry.Build(entries);
                string fehler2 = neueSuchnetze == null ? null : SearchTargets.Validate(neueSuchnetze);
                if (fehler.Count > 0 || fehler2 != null)
                {
                    // When row errors exist, fehler2 is null, so the joined row messages are
                    // shown; otherwise only the error for the combined string appears.
                    await Dialog.ZeigeAsync(Ausgabetexte.SearchNetworks + Environment.NewLine + Environment.NewLine + (fehler2 ?? string.Join(Environment.NewLine, fehler)), Ausgabetexte.Error, DialogKnoepfe.Ok);
                    return;
                }
                ergebnis = neueSuchnetze;
                f.Close();
            };
            cancel.Click += (a, b) => f.Close();
            Canvas c = new Canvas();
            void add(Control x, double l, double t) { Canvas.SetLeft(x, l); Canvas.SetTop(x, t); c.Children.Add(x); }
            add(new TextBlock { Text = Ausgabetexte.Subnet }, 15, 18);
            add(new TextBlock { Text = Ausgabetexte.From }, 175, 18);
            add(new TextBlock { Text = Ausgabetexte.Until }, 255, 18);
            for (int i = 0; i < 5; i++)
            {
                // Rows are 26 units apart, so the fifth row sits at top 144, above the info text
                // at 195.
                add(netze[i], 15, 40 + 26 * i);
                add(von[i], 175, 39 + 26 * i);
                add(bis[i], 255, 39 + 26 * i);
            }
            add(new TextBlock { Text = Ausgabetexte.SearchNetworksInfo, MaxWidth = 410, TextWrapping = Avalonia.Media.TextWrapping.Wrap }, 12, 195);
            add(ok, 226, 258);
            add(cancel, 330, 258);
            f.Content = c;
            // The warning about entries that cannot be shown waits until the window has opened, so
            // it appears over it.
            f.Opened += async (a, b) => {
                if (nichtDarstellbar.Count > 0)
                    await Dialog.ZeigeAsync(Ausgabetexte.SearchNetworks + Environment.NewLine + Environment.NewLine + V2Texte.AP_NichtDarstellbar + Environment.NewLine + string.Join(Environment.NewLine, nichtDarstellbar), Ausgabetexte.Error, DialogKnoepfe.Ok);
            };
            await ImportTabelle.ZeigenAsync(f);
            return ergebnis;
        }
    }

    public static class FrmEinheitMenge
    {
        /// <summary>
        /// Edits the relations of a new GuessQuantityFromCharacters instance. Nothing is returned;
        /// the lasting effect is the SaveData call on a valid save.
        /// </summary>
        public static async Task ZeigeAsync()
        {
            GuessQuantityFromCharacters guess = new GuessQuantityFromCharacters();
            Window f = ImportTabelle.Fenster(Ausgabetexte.Configuration, 678, 646, true);
            var zeilen = new List<(TextBox name, TextBox zahl)>();

            /* Tabelle bauen */
            Grid tabelle = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto"), Margin = new Thickness(5) };
            tabelle.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            TextBlock kopfEinheit = new TextBlock { Text = Ausgabetexte.Unit, Margin = new Thickness(8, 13, 0, 0) },
                kopfMenge = new TextBlock { Text = Ausgabetexte.Amount, Margin = new Thickness(3, 13, 0, 0) };
            Grid.SetColumn(kopfMenge, 1);
            tabelle.Children.Add(kopfEinheit);
            tabelle.Children.Add(kopfMenge);
            // The new row index is the row count before adding, so the header keeps row 0 and the
            // first relation lands in row 1. A null relation gives an empty row.
            void zeileHinzu(QuantityCharactersRelation q)
            {
                int zeile = tabelle.RowDefinitions.Count;
                tabelle.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                TextBox tbName = new TextBox { Width = 100, Height = 20, MinHeight = 0, Padding = new Thickness(2, 1), Margin = new Thickness(3), Text = q?.Characters },
                    tbZahl = new TextBox { Width = 100, Height = 20, MinHeight = 0, Padding = new Thickness(2, 1), Margin = new Thickness(3), Text = q?.Quantity.ToString() };
                Grid.SetRow(tbName, zeile);
                Grid.SetRow(tbZahl, zeile);
                Grid.SetColumn(tbZahl, 1);
                tabelle.Children.Add(tbName);
                tabelle.Children.Add(tbZahl);
                zeilen.Add((tbName, tbZahl));
            }
            foreach (QuantityCharactersRelation q in guess.Relations)
                zeileHinzu(q);
            // Six blank rows let the user type new relations without any add control.
            for (int i = 0; i < 6; i++)
                zeileHinzu(null);

            /* OK/Cancel-Buttons */
            Button ok = new Button { Content = Ausgabetexte.Create, Width = 98, Height = 42, Classes = { "taltanorKnopf" }, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center },
                cancel = new Button { Content = Ausgabetexte.Cancel, Width = 100, Height = 42, Classes = { "taltanorKnopf" }, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center };
            // Relations is cleared and refilled from every row whose name is not blank, so
            // clearing a name removes that relation. A quantity that is not an integer in the
            // current culture shows a dialog for that row, and the relation is still added without
            // its quantity being set. In that case the list in memory is already replaced, but
            // SaveData and closing are skipped.
            ok.Click += async (a, b) => {
                bool gueltig = true;
                guess.Relations.Clear();
                foreach (var (tbName, tbZahl) in zeilen.Where(z => !string.IsNullOrWhiteSpace(z.name.Text)))
                {
                    QuantityCharactersRelation q = new QuantityCharactersRelation { Characters = tbName.Text };
                    if (int.TryParse(tbZahl.Text, out int zahl))
                        q.Quantity = zahl;
                    else
                    {
                        gueltig = false;
                        await Dialog.ZeigeAsync(Ausgabetexte.NoValidThing.Replace("{0}", Ausgabetexte.Value) + " " + tbZahl.Text, "", DialogKnoepfe.Ok);
                    }
                    guess.Relations.Add(q);
                }
                if (gueltig)
                {
                    guess.SaveData();
                    f.Close();
                }
            };
            cancel.Click += (a, b) => f.Close();

            Border info = new Border { Height = 140, Background = new SolidColorBrush(Color.FromRgb(197, 197, 197)), Child = new TextBlock { Text = Ausgabetexte.CharactersQuantityInfo, Margin = new Thickness(3, 14, 3, 0), TextWrapping = Avalonia.Media.TextWrapping.Wrap } };
            Panel buttons = new Panel { Height = 51, Background = new SolidColorBrush(Color.FromRgb(197, 197, 197)), Children = { ok, cancel } };
            ok.HorizontalAlignment = HorizontalAlignment.Left;
            ok.Margin = new Thickness(3);
            cancel.HorizontalAlignment = HorizontalAlignment.Right;
            cancel.Margin = new Thickness(3);
            DockPanel dp = new DockPanel();
            DockPanel.SetDock(info, Dock.Top);
            DockPanel.SetDock(buttons, Dock.Bottom);
            // The ScrollViewer is added last, so the DockPanel gives it the space left between the
            // info box on top and the button bar at the bottom.
            dp.Children.Add(info); dp.Children.Add(buttons); dp.Children.Add(new ScrollViewer { Content = tabelle, Background = Brushes.White });

            /* Fenster starten */
            f.Content = dp;
            await ImportTabelle.ZeigenAsync(f);
        }
    }
}
