/*
 * Imports users and their access codes from a CSV or Excel export through an Avalonia dialog.
 * ZeigeAsync builds the window with Bauen, optionally hooks a one-shot automation callback to its
 * opening, then shows it. Choosing a file runs DateiLadenAsync, which previews the table and
 * enables Import only when the file's first line matches the user export header. ImportierenAsync
 * then re-reads the remembered path, builds User and AccessCode objects, and either replaces all
 * editable users or merges them, as the two checkboxes decide. The datei field links loading and
 * importing, so an import always follows a successful load.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    public partial class FrmImportUserAndKey
    {
        /// <summary>
        /// Controllers are fetched once per dialog instance and shared by the header check and the
        /// import.
        /// </summary>
        private readonly UserCtl userCtl = DataLoaderFactory.Instance.GetDataLoader().GetUserCtl();
        private readonly AccessCodeCtl accessCodeCtl = DataLoaderFactory.Instance.GetDataLoader().GetAccessCodeCtl();
        private readonly UserGroupCtl userGroupCtl = DataLoaderFactory.Instance.GetDataLoader().GetUserGroupCtl();

        private const char Splitter = ';';
        /// <summary>
        /// Field positions in each data line after splitting at the separator; field 6 holds the
        /// access codes, separated by '|'.
        /// </summary>
        private const int IndexUserId = 0, IndexName = 1, IndexUserGroupId = 2, IndexTeam = 3, IndexDeleteAble = 4,
            IndexBillingGroup = 5, IndexAccessCodes = 6;
        /// <summary>
        /// Path of the last chosen file, set in DateiLadenAsync and read again by ImportierenAsync.
        /// </summary>
        private string datei;
        private readonly string projektOrdner;
        /// <summary>
        /// Static hook that ZeigeAsync consumes and clears, so only the next dialog shown runs it.
        /// </summary>
        public static Func<FrmImportUserAndKey, Task> Automatik { get; set; }
        public Button BtnImport, BtnCancel;

        public Window Fenster { get; private set; }
        public DataGrid Vorschau { get; private set; }
        public CheckBox ChkAddCodes { get; private set; }
        public CheckBox ChkReplace { get; private set; }
        /// <summary>
        /// Receives the project folder and returns the chosen path, or null.
        /// </summary>
        public Func<string, Task<string>> DateiWaehlen { get; set; }

        private FrmImportUserAndKey(string projektOrdner)
        {
            this.projektOrdner = projektOrdner;
        }

        public static async Task ZeigeAsync(string projektOrdner, Func<string, string[], string, Task<string>> dateiWahl)
        {
            // The chooser gets a fixed title and three filters for CSV, XLS and XLSX files.
            var f = new FrmImportUserAndKey(projektOrdner)
            {
                DateiWaehlen = ordner => dateiWahl(V2Texte.DL_ArtikelDateiWaehlen,
                    [V2Texte.DL_FilterArtikelCsv, V2Texte.DL_FilterArtikelXls, V2Texte.DL_FilterArtikelXlsx], ordner)
            };
            f.Bauen();
            if (Automatik != null)
            {
                // Copied and cleared before use, so a later dialog does not run the same callback
                // again.
                var a = Automatik; Automatik = null;
                f.Fenster.Opened += async (_, _) => await a(f);
            }
            await ImportTabelle.ZeigenAsync(f.Fenster);
        }

        private void Bauen()
        {
            Fenster = ImportTabelle.Fenster(Ausgabetexte.Import, 797, 432, true);
            var btnFile = ImportTabelle.Knopf(V2Texte.DL_DateiOeffnen, "Folder_16px", 108, 31, 16);
            btnFile.Click += async (_, _) =>
            {
                // With no chooser set, d is null and DateiLadenAsync only resets the preview and
                // the button.
                string d = DateiWaehlen == null ? null : await DateiWaehlen(projektOrdner);
                await DateiLadenAsync(d);
            };
            Vorschau = ImportTabelle.Neu(false);

            ChkAddCodes = new CheckBox { Content = V2Texte.DL_SchluesselcodesHinzufuegen, IsChecked = true, MinHeight = 0 };
            ChkReplace = new CheckBox { Content = V2Texte.DL_BenutzerErsetzen, MinHeight = 0 };
            // Replacing inserts every parsed code anyway, so the add-codes choice is disabled
            // while replace is checked.
            ChkReplace.IsCheckedChanged += (_, _) => ChkAddCodes.IsEnabled = !(ChkReplace.IsChecked == true);

            var imp = BtnImport = ImportTabelle.Knopf(Ausgabetexte.Import, "Import_32px", 108, 38, 32);
            imp.IsEnabled = false;
            imp.Click += async (_, _) =>
            {
                // Any exception, such as a non-numeric id field, is shown as a message, and the
                // window stays open because the close inside ImportierenAsync is skipped.
                try { await ImportierenAsync(); }
                catch (Exception ex) { await Dialog.ZeigeAsync(ex.Message, "", DialogKnoepfe.Ok); }
            };
            var can = BtnCancel = ImportTabelle.Knopf(Ausgabetexte.Cancel, "Cancel_On_32px", 113, 38, 32);
            can.Click += (_, _) => Fenster.Close();

            // Five rows: file button, the preview taking the remaining height, two checkboxes, and
            // the button row.
            var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto,Auto,Auto"), Margin = new(11, 12, 13, 12) };
            void add(Control c, int r) { Grid.SetRow(c, r); grid.Children.Add(c); }
            btnFile.HorizontalAlignment = HorizontalAlignment.Left;
            add(btnFile, 0);
            Vorschau.Margin = new(0, 6, 0, 0);
            add(Vorschau, 1);
            ChkAddCodes.Margin = new(0, 24, 0, 0);
            add(ChkAddCodes, 2);
            ChkReplace.Margin = new(0, 6, 0, 0);
            add(ChkReplace, 3);
            // Both buttons share one single-cell grid and are pushed to its left and right edges.
            var g = new Grid { Margin = new(0, 23, 0, 0) };
            BtnImport.HorizontalAlignment = HorizontalAlignment.Left;
            BtnCancel.HorizontalAlignment = HorizontalAlignment.Right;
            g.Children.Add(BtnImport); g.Children.Add(BtnCancel);
            add(g, 4);
            Fenster.Content = grid;
        }

        public async Task DateiLadenAsync(string d)
        {
            // Resetting first means a failed load leaves Import disabled and no old preview
            // visible.
            BtnImport.IsEnabled = false;
            Vorschau.ItemsSource = null;

            if (d != null)
            {
                datei = d;

                DataTable t = ImportExport.ReadCsvXls(d);

                if (t == null)
                {
                    await Dialog.ZeigeAsync(Ausgabetexte.Error + " " + Ausgabetexte.Import,
                        Ausgabetexte.Import, DialogKnoepfe.Ok);
                }
                else
                {
                    ImportTabelle.Spalten(Vorschau, t.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList(), false, null);
                    Vorschau.ItemsSource = ImportTabelle.Zeilen(t);
                }

                // The header check runs even when the table could not be read; Import is enabled
                // only on a match.
                if (await ImportMoeglichAsync(d))
                {
                    BtnImport.IsEnabled = true;
                }
                else
                {
                    await Dialog.ZeigeAsync(Ausgabetexte.ImportHasWrongVersion,
                        Ausgabetexte.Import, DialogKnoepfe.Ok);
                }
            }
        }

        private async Task<bool> ImportMoeglichAsync(string d)
        {
            try
            {
                // \n, \r, Tab und Trennzeichen können variabel vorkommen, daher werden nur Buchstaben und Ziffern verglichen.
                string head = kzw(userCtl.GetExportHeader(Splitter)),
                       first = kzw(File.ReadLines(d, Encoding.UTF8).Take(1).First());
                bool ok = string.Equals(head, first, StringComparison.OrdinalIgnoreCase);
                // On a mismatch both reduced strings are shown one below the other for comparison.
                if (!ok) await Dialog.ZeigeAsync(head + Environment.NewLine + first, "", DialogKnoepfe.Ok);
                return ok;
            }
            catch (Exception ex)
            {
                // Any read error, including an empty file where First throws, is reported and
                // blocks the import.
                await Dialog.ZeigeAsync(ex.Message, "", DialogKnoepfe.Ok);
                return false;
            }
        }

        /// <summary>
        /// Keeps only letters and digits, then drops umlauts and ß, so "Benutzer-Id;Größe" becomes
        /// "BenutzerIdGre".
        /// </summary>
        internal static string kzw(string s) => new string(s.Where(char.IsLetterOrDigit).ToArray()).Replace("ä", "")
                .Replace("ö", "").Replace("ü", "").Replace("Ä", "").Replace("Ö", "")
                .Replace("Ü", "").Replace("ß", "");

        /// <summary>
        /// A field with a backslash that is no valid escape, such as "Lager\Ost", is kept as written.
        /// </summary>
        private static string Entschluesseln(string feld)
        {
            // A valid escape is resolved, so "a\;b" becomes "a;b".
            try { return Regex.Unescape(feld); }
            catch (ArgumentException) { return feld; }
        }

        private async Task ImportierenAsync()
        {
            List<User> users = [];
            List<AccessCode> keys = [];

            // Skip(1) drops the header line that ImportMoeglichAsync compared.
            foreach (string line in File.ReadLines(datei).Skip(1))
            {
                // The line is split only at separators not escaped by a backslash, and each field
                // is unescaped afterwards, so an escaped separator stays inside its field.
                string[] l = Regex.Split(line, @"(?<=(?<!\\)(?:\\\\)*)" + Splitter).Select(Entschluesseln).ToArray();
                // Every line is parsed before anything is written, so a short line or a
                // non-numeric field throws and leaves the stored data unchanged.
                User u = new() { Id = Convert.ToInt32(l[IndexUserId]), CustomName = l[IndexName],
                    Team = Convert.ToInt32(l[IndexTeam]), Deletable = Convert.ToInt32(l[IndexDeleteAble]),
                    BillingGroup = Convert.ToInt32(l[IndexBillingGroup]) };
                // The group id is cast to UserGroupEnum; an unknown group falls back to the
                // default group.
                u.SetUserGroup(userGroupCtl.GetUserGroup((UserGroupEnum)Convert.ToInt32(l[IndexUserGroupId])));

                if (u.UserGroup == null)
                {
                    u.SetUserGroup(userGroupCtl.GetDefaultUserGroup());
                }

                users.Add(u);
                // A user with an empty code field is still imported, just without codes.
                if (string.IsNullOrEmpty(l[IndexAccessCodes])) continue;
                // Empty pieces are skipped, so "A1||B2" yields the codes A1 and B2.
                foreach (string ac in l[IndexAccessCodes].Split('|').Where(c => !string.IsNullOrEmpty(c)))
                {
                    AccessCode a = new() { Code = ac }; a.SetUser(u); keys.Add(a);
                }
            }

            // Replace mode deletes every editable user, then inserts all parsed users and all
            // codes without checking for existing entries.
            if (ChkReplace.IsChecked == true)
            {
                foreach (User p in userCtl.GetUserToEdit())
                {
                    userCtl.Delete(p, null);
                }

                users.ForEach(u => userCtl.Insert(u));
                keys.ForEach(c => accessCodeCtl.Insert(c));
            }
            else
            {
                foreach (User u in users)
                {
                    // Looks up the user by DBKey: unknown users are inserted, differing ones
                    // updated, and equal ones left untouched.
                    User u2 = userCtl.GetReservoir().GetSmartProduct(u.DBKey, true);

                    if (u2 == null)
                    {
                        userCtl.Insert(u);
                    }
                    else if (!u.Equals(u2))
                    {
                        userCtl.Update(u, u.DBKey);
                    }
                }

                if (ChkAddCodes.IsChecked == true)
                {
                    // AccessCodes in der Datei zum passenden User und der Code darf nicht leer sein
                    foreach (AccessCode c in keys.Where(c => !accessCodeCtl.CheckUserAndCodeExist(c.User, c.Code)
                    && !string.IsNullOrEmpty(c.Code)))
                    {
                        accessCodeCtl.Insert(c);
                    }
                }
            }
            // Reached only when no step threw; confirms the import, then closes the dialog.
            await Dialog.ZeigeAsync(Ausgabetexte.ImportDone, "", DialogKnoepfe.Ok);
            Fenster.Close();
        }
    }
}
