/*
 * Lets the user load a CSV or Excel file, map its columns onto seven drink-article fields and
 * import the result as drink articles. Loading a file fills the preview and offers its column
 * names in seven combo boxes. Each mapping change rebuilds the result rows and checks them. Import
 * turns the rows into articles, asks about missing PLUs and names, then resolves clashes with
 * existing PLUs and over-long names per article. Product groups are resolved or created on the
 * fly, but new ones are stored only after the checks pass, and only if a kept article uses them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    public partial class FrmImportDrinkArticle
    {
        /// <summary>
        /// Source table of the last file that loaded; null until one loads or after a failed read,
        /// which makes mapping changes do nothing.
        /// </summary>
        private DataTable? quelle;
        /// <summary>
        /// Result rows, one per source row, rebuilt as a whole on each mapping change or new file;
        /// each row's values follow the order of ziele.
        /// </summary>
        private List<ImportZeile> zeilen = new List<ImportZeile>();
        /// <summary>
        /// Group controller taken once per form; when it is null, Gruppe assigns no group at all.
        /// </summary>
        private readonly DrinkArticleGroupsCtl? gruppenCtl = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleGroupsCtl();
        /// <summary>
        /// Groups made by Gruppe during one import run that are not yet in the database; it is
        /// filled while articles are built and emptied at the start and end of a run.
        /// </summary>
        private readonly List<DrinkArticleGroup> neueGruppen = new List<DrinkArticleGroup>();
        private readonly string projektOrdner;
        /// <summary>
        /// Opens the file picker for a folder and yields the chosen path, or null; set by
        /// ZeigeAsync.
        /// </summary>
        private Func<string, Task<string?>>? dateiWaehlen;

        // Vom Automatiktest registriert; erhält die Maske, sobald sie geöffnet ist.
        public static Func<FrmImportDrinkArticle, Task>? Automatik { get; set; }
        public Button BtnImport, BtnCancel;
        public Window? Fenster { get; private set; }
        public DataGrid? Vorschau { get; private set; }
        public DataGrid? ImportDaten { get; private set; }
        public ComboBox[]? Zuordnung { get; private set; }
        public bool Importiert { get; private set; }

        /// <summary>
        /// Target fields in column order: index 0 is the PLU, 1 the name and 4 the product group,
        /// which ZellePruefen and ImportierenAsync read by position.
        /// </summary>
        private readonly string[] ziele = new[]
        {
            Ausgabetexte.Plu, Ausgabetexte.Name, Ausgabetexte.ShortName1,
            Ausgabetexte.ShortName2, Ausgabetexte.ProductGroup,
            Ausgabetexte.CashArticleName, Ausgabetexte.Description
        };

        // im Automatikbetrieb wird die Antwort vorweg gereicht (siehe ArtikelFrageAsync)
        public static Queue<int> FesteAuswahl { get; } = new Queue<int>();

        /// <summary>
        /// Private so that the form is only built through ZeigeAsync, which also wires up the file
        /// picker.
        /// </summary>
        private FrmImportDrinkArticle(string projektOrdner)
        {
            this.projektOrdner = projektOrdner;
        }

        public static async Task<bool> ZeigeAsync(string projektOrdner, Func<string, string[], string, Task<string?>> dateiWahl)
        {
            FrmImportDrinkArticle f = new FrmImportDrinkArticle(projektOrdner);
            // Wraps the caller's picker with the title and the three file filters (all, CSV,
            // Excel) so Bauen only has to pass the folder.
            f.dateiWaehlen = async (string ordner) =>
                await dateiWahl(Ausgabetexte.Select,
                    new[] { Ausgabetexte.All + "|*.csv;*.xls;*.xlsx", "CSV (*.csv)|*.csv", "Excel (*.xls, *.xlsx)|*.xls;*.xlsx" },
                    ordner);
            f.Bauen();

            // The hook is read and then cleared, so it runs for this one form only; it is attached
            // to Opened so the test acts on a visible window.
            var automatik = Automatik;
            if (automatik != null)
            {
                Automatik = null;
                f.Fenster!.Opened += async (_, _) => await automatik(f);
            }

            await ImportTabelle.ZeigenAsync(f.Fenster!);
            // Read once ImportTabelle.ZeigenAsync has returned; it is true only if
            // ImportierenAsync finished with at least one article.
            return f.Importiert;
        }

        private void Bauen()
        {
            // Builds the window and its five grid rows: file button, preview, column mapping,
            // result grid and the two action buttons.
            Fenster = ImportTabelle.Fenster(Ausgabetexte.Export, 958, 541, true);

            // Datei öffnen
            Button btnDialog = ImportTabelle.Knopf(V2Texte.DL_DateiOeffnen, "Folder_16px", 108, 31, 16);
            // With no picker set, null is passed, and DateiLadenAsync returns at once.
            btnDialog.Click += async (_, _) => await DateiLadenAsync(dateiWaehlen == null ? null : await dateiWaehlen(projektOrdner));

            // Vorschau der Quelldatei
            Vorschau = ImportTabelle.Neu(false);
            Vorschau.Height = 180;

            ImportDaten = ImportTabelle.Neu(true);
            ImportTabelle.Spalten(ImportDaten, ziele, true,
                new Dictionary<string, double> { [Ausgabetexte.Name] = 150 });
            // Re-checks a row once a cell edit ends, so its error marks follow hand-made
            // corrections.
            ImportDaten.CellEditEnded += (_, e) =>
            {
                if (e.Row.DataContext is ImportZeile z) ZellePruefen(z);
            };

            // One width per target field; there must be exactly as many as ziele, because the loop
            // below takes Zuordnung[i] for each ziele[i].
            double[] breiten = { 95, 175, 121, 121, 97, 148, 138 };
            Zuordnung = breiten.Select(b =>
            {
                ComboBox c = new ComboBox();
                c.Width = b;
                c.Height = 21;
                c.MinHeight = 0;
                c.Padding = new Thickness(4, 0);
                return c;
            }).ToArray();
            // Any selection change in any box rebuilds all result rows from the source table.
            foreach (ComboBox c in Zuordnung)
                c.SelectionChanged += (_, _) => ZuordnungGeaendert();

            BtnImport = ImportTabelle.Knopf(Ausgabetexte.Import, "Import_32px", 108, 38, 32);
            BtnImport.Click += async (_, _) => await ImportierenAsync();
            BtnCancel = ImportTabelle.Knopf(Ausgabetexte.Cancel, "Cancel_On_32px", 113, 38, 32);
            BtnCancel.Click += (_, _) => { Fenster!.Close(); };

            Grid grid = new Grid();
            grid.RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*,Auto");
            grid.Margin = new Thickness(11, 12, 13, 12);

            void Zeile(Control c, int r)
            {
                Grid.SetRow(c, r);
                grid.Children.Add(c);
            }

            // Datei öffnen, Vorschau
            btnDialog.HorizontalAlignment = HorizontalAlignment.Left;
            Zeile(btnDialog, 0);

            Vorschau.Margin = new Thickness(0, 6, 0, 0);
            Zeile(Vorschau, 1);

            // Zuordnung
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            sp.Spacing = 6;
            sp.Margin = new Thickness(0, 14, 0, 4);

            // Puts each target caption above its combo box, side by side in one row.
            for (int i = 0; i < ziele.Length; i++)
            {
                StackPanel q = new StackPanel();
                q.Spacing = 2;
                q.Children.Add(new TextBlock { Text = ziele[i] });
                q.Children.Add(Zuordnung[i]);
                sp.Children.Add(q);
            }
            Zeile(sp, 2);

            // Ergebnis
            Zeile(ImportDaten, 3);

            // Importieren, Abbrechen
            Grid grid2 = new Grid();
            grid2.Margin = new Thickness(0, 6, 0, 0);
            BtnImport!.HorizontalAlignment = HorizontalAlignment.Left;
            BtnCancel.HorizontalAlignment = HorizontalAlignment.Right;
            grid2.Children.Add(BtnImport);
            grid2.Children.Add(BtnCancel);
            Zeile(grid2, 4);

            Fenster.Content = grid;
        }

        /// <summary>
        /// Reads the chosen file, shows it in the preview and resets the mapping; a null path
        /// (picker cancelled) leaves everything as it was.
        /// </summary>
        public async Task DateiLadenAsync(string? d)
        {
            if (d == null) return;

            // alte Zuordnung bis zum Einlesen auf nichts stellen
            foreach (ComboBox c in Zuordnung!)
                c.ItemsSource = null;

            // liefert null, wenn die Datei nicht gelesen werden kann
            quelle = ImportExport.ReadCsvXls(d);
            // On a failed read the error is shown and the preview emptied; the mapping boxes stay
            // empty, since they were cleared above.
            if (quelle == null)
            {
                await Dialog.ZeigeAsync(Ausgabetexte.Error + " " + Ausgabetexte.ArtikelImportieren, Ausgabetexte.Import, DialogKnoepfe.Ok);
                Vorschau!.ItemsSource = null;
                return;
            }

            List<string> s = quelle.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();

            ImportTabelle.Spalten(Vorschau!, s, false);
            Vorschau!.ItemsSource = ImportTabelle.Zeilen(quelle);

            // Column names are offered only if the file has data rows, so an empty file leaves
            // nothing to map.
            if (quelle.Rows.Count > 0)
                foreach (ComboBox c in Zuordnung!)
                    c.ItemsSource = s;

            // Old result rows are dropped so rows from the previous file cannot be imported.
            zeilen = new List<ImportZeile>();
            ImportDaten!.ItemsSource = null;

            // A file with exactly three columns is mapped straight onto PLU, name and first short
            // name; each SelectedIndex change fires SelectionChanged and so fills the result rows.
            if (s.Count == 3 && quelle.Rows.Count > 0)
            {
                Zuordnung[0].SelectedIndex = 0;
                Zuordnung[1].SelectedIndex = 1;
                Zuordnung[2].SelectedIndex = 2;
            }
        }

        /// <summary>
        /// Builds one result row per source row by taking, for each of the seven boxes, the value
        /// of the source column picked there.
        /// </summary>
        private void ZuordnungGeaendert()
        {
            if (quelle == null) return;

            zeilen = new List<ImportZeile>();
            foreach (DataRow q in quelle.Rows)
            {
                ImportZeile z = new ImportZeile();
                foreach (ComboBox c in Zuordnung!)
                {
                    int ix = c.SelectedIndex;
                    // A box with no pick (index -1) or an empty database cell gives null; anything
                    // else becomes its string form.
                    z.Werte.Add(ix < 0 || q[ix] == null || q[ix] is DBNull ? null : q[ix].ToString());
                    // Fehler is kept the same length as Werte so ZellePruefen can set entries by
                    // index.
                    z.Fehler.Add(null);
                }
                ZellePruefen(z);
                zeilen.Add(z);
            }

            ImportDaten!.ItemsSource = zeilen;
        }

        /// <summary>
        /// Sets the error texts for the name (index 1) and the PLU (index 0); the other fields are
        /// not checked.
        /// </summary>
        private static void ZellePruefen(ImportZeile z)
        {
            string? name = z.Werte[1];
            int max = DataManager.DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;
            // A missing name reports MissingInput; a name longer than the setting reports both
            // lengths, e.g. max 30 and a 35-character name put "30" + Size + "=35" into the text.
            z.Fehler[1] = string.IsNullOrEmpty(name) ? Ausgabetexte.MissingInput.Replace("{0}", Ausgabetexte.Name) :
                          name!.Length > max ? Ausgabetexte.ImportArtikel_TextToLong.Replace("{0}", max + Ausgabetexte.Size + "=" + name.Length) :
                          null;

            // eine nicht leere Nummer muss eine Zahl sein
            string? plu = z.Werte[0];
            // An empty PLU or the literal text "null" is accepted, as is any value for which
            // Util.ToIntOrDefault does not yield -1; e.g. "12a" gets the NoNumber message with
            // "12a" filled in.
            z.Fehler[0] = string.IsNullOrEmpty(plu) || plu!.Equals("null") || Util.ToIntOrDefault(plu, -1) != -1 ? null :
                          Ausgabetexte.NoNumber.Replace("{0}", plu!);
        }

        private async Task ImportierenAsync()
        {
            // neue Gruppen, die Artikel zugeordnet werden, werden erst in der Datenbank
            // angelegt, wenn diese auch übernommen werden
            neueGruppen.Clear();

            // Builds the articles in row order; a PLU for which Util.ToIntOrDefault yields its
            // fallback is stored as int.MinValue, which later code reads as "no PLU". Gruppe may
            // add entries to neueGruppen here.
            List<DrinkArticle> artikel = zeilen.Select(z => new DrinkArticle
            {
                Plu = Util.ToIntOrDefault(z.Werte[0], int.MinValue),
                Name = z.Werte[1],
                ShortName1 = z.Werte[2],
                ShortName2 = z.Werte[3],
                DrinkArticleGroup = Gruppe(z.Werte[4], DrinkArticleGroupTypeEnum.PRODUCT),
                CashArticleName = z.Werte[5],
                Description = z.Werte[6]
            }).ToList();

            // Artikel ohne PLU
            int ohneNr = artikel.Count(x => x.Plu == int.MinValue);
            // Answering No to the missing-PLU question stops the whole import before anything is
            // written.
            if (ohneNr > 0 && await Dialog.ZeigeAsync(Ausgabetexte.DrinkartikelImportMissingPlu.Replace("{0}", ohneNr.ToString()) + Environment.NewLine + Environment.NewLine + Ausgabetexte.ArtikelImportieren, Ausgabetexte.Question, DialogKnoepfe.JaNein) == DialogErgebnis.Nein)
                return;

            // Artikel ohne Namen werden nicht importiert
            int ohneName = artikel.Count(x => string.IsNullOrEmpty(x.Name));
            // Only a warning: rows without a name are dropped later in ArtikelPruefenAsync; Cancel
            // stops the import.
            if (ohneName > 0 && await Dialog.ZeigeAsync(Ausgabetexte.DrinkartikelImportMissingName.Replace("{0}", ohneName.ToString()) + Environment.NewLine + Environment.NewLine + Ausgabetexte.ArtikelImportieren, Ausgabetexte.Warning, DialogKnoepfe.OkAbbrechen) == DialogErgebnis.Abbrechen)
                return;

            // Returns the articles that are left after the clash and length checks; an empty list
            // means all were skipped or the user aborted.
            artikel = await ArtikelPruefenAsync(artikel);
            if (artikel.Count == 0)
            {
                await Dialog.ZeigeAsync(Ausgabetexte.Cancel + " " + Ausgabetexte.ArtikelImportieren, Ausgabetexte.Import, DialogKnoepfe.Ok);
                return;
            }

            // nur die übernommenen Gruppen anlegen, an denen ein Artikel hängt
            foreach (DrinkArticleGroup g in neueGruppen.Where(g => artikel.Any(a => a.DrinkArticleGroup == g)))
                gruppenCtl!.Insert(g);
            neueGruppen.Clear();

            // Writes every article and counts those for which Alter returns true; that count is
            // shown, not the number of rows.
            int anzahl = artikel.Count(a => DataManager.DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl().Alter(a));
            await Dialog.ZeigeAsync(anzahl + " " + Ausgabetexte.ArtikelImportieren + " " + Ausgabetexte.Done, Ausgabetexte.Import, DialogKnoepfe.Ok);

            Importiert = true;
            Fenster!.Close();
        }

        /// <summary>
        /// Finds the product group for one cell or makes a new one; a cell with only whitespace, or
        /// a null controller, ends in NotAssigned or null.
        /// </summary>
        private DrinkArticleGroup? Gruppe(string? eingabe, DrinkArticleGroupTypeEnum typ)
        {
            if (gruppenCtl == null) return null;

            // Zahl und Name können in einer Zelle stehen, z.B. "18,Gin"
            int nummer = -1;
            string name = string.Empty;
            if (!string.IsNullOrWhiteSpace(eingabe))
            {
                // Splits on runs of blanks and commas; "18,Gin" gives number 18 and name "Gin",
                // while "Gin" or "18" alone is taken whole as a name.
                string[] teile = Regex.Split(eingabe!.Trim(), "[\\s,]+");
                if (teile.Length >= 2 && int.TryParse(teile[0], out int n))
                {
                    nummer = n;
                    // Every part after the number is joined back with single spaces, so "18 Dry
                    // Gin" gives the name "Dry Gin"; "18," splits into "18" and "", leaving an
                    // empty name.
                    name = string.Join(" ", teile, 1, teile.Length - 1).Trim();
                }
                else
                {
                    name = eingabe.Trim();
                }
            }

            // Lookup by number comes first, in the stored groups and then in those made earlier in
            // this run; only if that finds nothing is the name tried the same way, so repeated
            // cells share one new group.
            DrinkArticleGroup? g =
                (nummer != -1 ? gruppenCtl.GetReservoir().GetSmartProduct(typ, nummer) ?? neueGruppen.FirstOrDefault(x => x.Type == typ && x.Number == nummer) : null) ??
                (!string.IsNullOrEmpty(name) ? gruppenCtl.GetReservoir().GetSmartProduct(typ, name) ?? neueGruppen.FirstOrDefault(x => x.Type == typ && x.Name == name) : null);
            if (g != null) return g;

            // With nothing found and no name (e.g. "18," with an unknown 18) the article gets the
            // type's not-assigned group instead of a new one.
            if (string.IsNullOrEmpty(name)) return gruppenCtl.NotAssigned(typ);

            // A given number is used as it is; without one, CrtNextGroup is passed the numbers of
            // this run's pending groups so it does not hand out one of them twice.
            DrinkArticleGroup neu = nummer != -1 ?
                new DrinkArticleGroup { Type = typ, Number = nummer, Name = name, Deleteable = true } :
                gruppenCtl.CrtNextGroup(typ, name, neueGruppen.Where(x => x.Type == typ).Select(x => x.Number));
            neueGruppen.Add(neu);
            return neu;
        }

        /// <summary>
        /// Runs over the articles in order and builds the list to store, asking the user only where
        /// a PLU already exists and the file holds it more than once.
        /// </summary>
        private async Task<List<DrinkArticle>> ArtikelPruefenAsync(List<DrinkArticle> artikel)
        {
            List<DrinkArticle> ergebnis = new List<DrinkArticle>();
            DrinkArticleCtl ctl = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl();

            // PLU, die mehrfach in der Quelle stehen, sollen nicht ohne Nachfrage
            // überschrieben werden
            Dictionary<int, int> pluAnzahl = artikel.Where(x => x.Plu != int.MinValue).GroupBy(x => x.Plu).ToDictionary(g => g.Key, g => g.Count());
            bool alleUeberspringen = false;
            bool alleErsetzen = false;
            int max = DataManager.DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;

            foreach (DrinkArticle neu in artikel)
            {
                // Articles without a PLU look up int.MinValue too, but the check below ignores any
                // match.
                DrinkArticle? alt = ctl.GetArticleByPlu(neu.Plu);
                DrinkArticle ziel = DrinkArticle.Clone(neu);

                if (alt != null && neu.Plu != int.MinValue)
                {
                    bool einmalig = pluAnzahl.TryGetValue(neu.Plu, out int an) && an == 1;

                    // After "skip all" every later article with an existing PLU is dropped, even
                    // one whose PLU appears only once.
                    if (alleUeberspringen) continue;

                    if (einmalig || alleErsetzen)
                    {
                        // The stored article is kept and only its text and group fields are
                        // overwritten, see Ersetzen.
                        ziel = Ersetzen(neu, alt);
                    }
                    else
                    {
                        switch (await ArtikelFrageAsync(neu))
                        {
                            case 0:
                                continue;

                            case 1:
                                ziel = Ersetzen(neu, alt);
                                break;

                            case 2:
                                alleUeberspringen = true;
                                continue;

                            case 3:
                                alleErsetzen = true;
                                ziel = Ersetzen(neu, alt);
                                break;

                            // Any other answer, including -1 from Abort or from closing the
                            // window, ends the run with an empty list, so nothing is stored.
                            default:
                                return new List<DrinkArticle>();
                        }
                    }
                }

                // The name check runs after a replace, so it tests the name that would be stored;
                // the prompt shows the file's name and pre-fills the current one.
                if (ziel.Name != null && ziel.Name.Length > max)
                {
                    (DialogErgebnis f, string? d) = await NameKuerzenAsync(Ausgabetexte.ImportArtikel_TextToLong.Replace("{0}", max.ToString()), neu, ziel.Name);
                    // Cancel aborts everything; No drops only this article; OK takes the entered
                    // text as the name.
                    if (f == DialogErgebnis.Abbrechen) return new List<DrinkArticle>();
                    if (f != DialogErgebnis.Ok) continue;
                    ziel.Name = d;
                }

                // Any type other than these three is forced to KNOWN.
                if (ziel.Type != DrinkArticleTypeEnum.UNKNOWN &&
                    ziel.Type != DrinkArticleTypeEnum.IGNORED &&
                    ziel.Type != DrinkArticleTypeEnum.KNOWN)
                    ziel.SetType(DrinkArticleTypeEnum.KNOWN);

                // Articles still without a name are left out silently here.
                if (!string.IsNullOrEmpty(ziel.Name))
                    ergebnis.Add(ziel);
            }

            return ergebnis;
        }

        /// <summary>
        /// Starts from a copy of the stored article so its other fields survive, then copies the
        /// file's name, short names, group, description and cash article name.
        /// </summary>
        private static DrinkArticle Ersetzen(DrinkArticle neu, DrinkArticle alt)
        {
            DrinkArticle d = DrinkArticle.Clone(alt);
            d.Name = neu.Name;
            d.ShortName1 = neu.ShortName1;
            d.ShortName2 = neu.ShortName2;
            d.ProductGroupId__obsolete = neu.ProductGroupId__obsolete;
            d.DrinkArticleGroup = neu.DrinkArticleGroup;
            d.Description = neu.Description;
            d.CashArticleName = neu.CashArticleName;
            return d;
        }

        /// <summary>
        /// Asks what to do about an existing PLU: 0 skip, 1 replace, 2 skip all, 3 replace all, -1
        /// abort. Queued answers in FesteAuswahl are used first, one per question.
        /// </summary>
        private static async Task<int> ArtikelFrageAsync(DrinkArticle artikel)
        {
            if (FesteAuswahl.Count > 0)
            {
                int n = FesteAuswahl.Dequeue();
                Console.WriteLine($"  [artikelimport] PLU {artikel.Plu} '{artikel.Name}' vorhanden → Auswahl {n}");
                return n;
            }

            // Stays -1 if the window is closed without a button, which the caller treats as abort.
            int ergebnis = -1;
            Window f = ImportTabelle.Fenster(Ausgabetexte.Import, 385, 326, false);
            Canvas c = new Canvas();

            void Lege(Control x, double l, double t)
            {
                Canvas.SetLeft(x, l);
                Canvas.SetTop(x, t);
                c.Children.Add(x);
            }

            Button Knopf(string text, int wert, double b, double h)
            {
                Button btn = new Button();
                btn.Content = text;
                btn.Width = b;
                btn.Height = h;
                btn.Classes.Add("taltanorKnopf");
                btn.HorizontalContentAlignment = HorizontalAlignment.Center;
                // Each button stores its code before closing, so the result is set when the await
                // below returns.
                btn.Click += (_, _) => { ergebnis = wert; f.Close(); };
                return btn;
            }

            Lege(new TextBlock { Text = Ausgabetexte.ImportArtikel_PluAlreadyExists }, 27, 19);
            Lege(new TextBlock { Text = Ausgabetexte.Name }, 27, 56);
            Lege(new TextBlock { Text = artikel.Name }, 138, 56);
            Lege(new TextBlock { Text = Ausgabetexte.Plu }, 27, 88);
            Lege(new TextBlock { Text = artikel.Plu.ToString() }, 138, 88);

            Lege(Knopf(Ausgabetexte.ReplaceArticleImport, 1, 160, 30), 27, 135);
            Lege(Knopf(Ausgabetexte.IgnoreArticleImport, 0, 160, 30), 213, 135);
            Lege(Knopf(Ausgabetexte.All + " " + Ausgabetexte.ReplaceArticleImport, 3, 160, 30), 27, 197);
            Lege(Knopf(Ausgabetexte.All + " " + Ausgabetexte.IgnoreArticleImport, 2, 160, 30), 213, 197);

            Lege(Knopf(Ausgabetexte.AbortImport, -1, 174, 38), 204, 276);

            f.Content = c;
            await ImportTabelle.ZeigenAsync(f);
            return ergebnis;
        }

        /// <summary>
        /// Rückgabe: gewählter Knopf und eingegebener Name.
        /// </summary>
        private static async Task<(DialogErgebnis, string?)> NameKuerzenAsync(string text, DrinkArticle artikel, string? wert)
        {
            // A preset input from Dialog is returned as OK without showing the window.
            string? vorbelegt = Dialog.FesteEingabe;
            if (vorbelegt != null) return (DialogErgebnis.Ok, vorbelegt);

            // Closing the window without a button counts as Cancel, which aborts the whole import.
            DialogErgebnis antwort = DialogErgebnis.Abbrechen;
            Window f = ImportTabelle.Fenster(Ausgabetexte.Import, 400, 240, false);

            Canvas c = new Canvas();

            void Lege(Control x, double l, double t)
            {
                Canvas.SetLeft(x, l);
                Canvas.SetTop(x, t);
                c.Children.Add(x);
            }

            Button Knopf(string t, DialogErgebnis e)
            {
                Button b = new Button();
                b.Content = t;
                b.Width = 150;
                b.Height = 23;
                b.Classes.Add("taltanorKnopf");
                b.Click += (_, _) => { antwort = e; f.Close(); };
                return b;
            }

            TextBox tb = new TextBox { Text = wert };
            tb.Width = 200;
            tb.MinHeight = 0;
            tb.Height = 20;
            tb.Padding = new Thickness(2, 1);

            Lege(new TextBlock { Text = text, MaxWidth = 380, TextWrapping = TextWrapping.Wrap }, 10, 20);
            Lege(new TextBlock { Text = Ausgabetexte.Name }, 10, 50);
            Lege(new TextBlock { Text = artikel.Name }, 100, 50);
            Lege(tb, 100, 80);
            Lege(Knopf(Ausgabetexte.IgnoreArticleImport, DialogErgebnis.Nein), 10, 150);
            Lege(Knopf(Ausgabetexte.ReplaceArticleImport, DialogErgebnis.Ok), 170, 150);
            Lege(Knopf(Ausgabetexte.AbortImport, DialogErgebnis.Abbrechen), 10, 200);

            f.Content = c;
            await ImportTabelle.ZeigenAsync(f);
            // The box's current text is returned with every answer; the caller uses it only for
            // OK.
            return (antwort, tb.Text);
        }

        /// <summary>Für den Automatiktest: Zuordnung einer Zielspalte auf eine Quellspalte.</summary>
        public void TestZuordnung(int ziel, int spalte)
        {
            // Setting the index fires SelectionChanged, which rebuilds the result rows as a user's
            // pick would.
            Zuordnung![ziel].SelectedIndex = spalte;
        }

        /// <summary>Für den Automatiktest: Zustand der Maske in einer Zeile.</summary>
        public string TestZustand()
        {
            // Reports source size, the seven picked indices, the number of result rows with up to
            // three of them, and the count of error entries across all rows.
            string z = $"Quelle {quelle?.Columns.Count ?? 0} Spalten/{quelle?.Rows.Count ?? 0} Zeilen, Zuordnung [{string.Join(",", Zuordnung!.Select(c => c.SelectedIndex))}]" +
                       $", Import {zeilen.Count} Zeilen" +
                       (zeilen.Count > 0 ? ": " + string.Join(" | ", zeilen.Take(3).Select(z => string.Join(";", z.Werte))) : "") +
                       $", Fehler {zeilen.Sum(z => z.Fehler.Count(f => f != null))}";
            return z;
        }
    }
}
