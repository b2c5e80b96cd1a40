using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Template;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// Dialogs of Masken/Auswahl driven through their own classes (in the headless platform) on a
    /// module file and input files the test makes: the import of drink articles from an .xlsx and of
    /// users with their key codes, and the checks both make on their input.
    /// </summary>
    public class D2_AuswahlTests
    {
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(D2_AuswahlTests).Assembly);

        private static void Klick(Button knopf) => knopf.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        /// <summary>
        /// Writes the rows (fields separated by ';') as an .xlsx through the program's own writer.
        /// </summary>
        private static string Xlsx(string name, params string[] zeilen)
        {
            string datei = Path.Combine(TestModuleFile.Folder, name + ".xlsx");
            Assert.True(ImportExport.ExportXlsx(zeilen.ToList(), datei));
            return datei;
        }

        /// <summary>
        /// Runs the drink-article import dialog with the hook given; every question is answered
        /// with Ok.
        /// </summary>
        private static Task<bool> ArtikelImportAsync(string datei, Func<FrmImportDrinkArticle, Task> automatik)
        {
            return Sitzung.Dispatch(async () =>
            {
                Dialog.FesteAntwort = DialogErgebnis.Ok;
                FrmImportDrinkArticle.Automatik = automatik;
                try
                {
                    return await FrmImportDrinkArticle.ZeigeAsync(TestModuleFile.Folder, (_, _, _) => Task.FromResult<string?>(datei));
                }
                finally
                {
                    Dialog.FesteAntwort = null;
                }
            }, System.Threading.CancellationToken.None);
        }

        [Fact]
        public async Task ArticleImport_FromAnXlsx_WritesTheArticlesIntoTheModule()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d2artikel"));
            string datei = Xlsx("d2artikel", "4711;Pils;Pils 0,3", "4712;Weizen;Weizen 0,5");

            // Three columns are mapped onto PLU, name and short name on their own.
            bool importiert = await ArtikelImportAsync(datei, async f =>
            {
                await f.DateiLadenAsync(datei);
                Klick(f.BtnImport);
            });

            Assert.True(importiert);
            Assert.Equal("Pils", loader.GetDrinkArticleCtl().GetArticleByPlu(4711)?.Name);
            Assert.Equal("Weizen 0,5", loader.GetDrinkArticleCtl().GetArticleByPlu(4712)?.ShortName1);
        }

        [Fact]
        public async Task ArticleImport_MarksAnEmptyNameAndAPluThatIsNoNumber_AndAMissingFileLoadsNothing()
        {
            TestModuleFile.Open(TestModuleFile.Create("d2artikelfehler"));
            string datei = Xlsx("d2artikelfehler", "abc;Cola;Cola 0,2", "4713;;leer");
            List<ImportZeile> zeilen = null;
            object vorschauOhneDatei = "";
            string meldungOhneDatei = null;

            bool importiert = await ArtikelImportAsync(datei, async f =>
            {
                await f.DateiLadenAsync(datei);
                zeilen = f.ImportDaten.ItemsSource.Cast<ImportZeile>().ToList();
                await f.DateiLadenAsync(Path.Combine(TestModuleFile.Folder, "d2gibtsnicht.xlsx"));
                vorschauOhneDatei = f.Vorschau.ItemsSource;
                meldungOhneDatei = Dialog.LetzterText;
                f.Fenster.Close();
            });

            Assert.False(importiert);
            Assert.Equal(2, zeilen.Count);
            Assert.Equal(Ausgabetexte.NoNumber.Replace("{0}", "abc"), zeilen[0].Fehler[0]);
            Assert.Null(zeilen[0].Fehler[1]);
            Assert.Null(zeilen[1].Fehler[0]);
            Assert.Equal(Ausgabetexte.MissingInput, zeilen[1].Fehler[1]);
            Assert.Null(vorschauOhneDatei);
            Assert.StartsWith(Ausgabetexte.Error, meldungOhneDatei);
        }

        /// <summary>
        /// Runs the user import on the file; gives whether Import was enabled after loading it.
        /// </summary>
        private static Task<bool> BenutzerImportAsync(string datei, bool importieren)
        {
            return Sitzung.Dispatch(async () =>
            {
                bool freigegeben = false;
                Dialog.FesteAntwort = DialogErgebnis.Ok;
                FrmImportUserAndKey.Automatik = async f =>
                {
                    f.ChkAddCodes.IsChecked = true;
                    await f.DateiLadenAsync(datei);
                    freigegeben = f.BtnImport.IsEnabled;
                    if (importieren && freigegeben)
                        Klick(f.BtnImport);
                    else
                        f.Fenster.Close();
                };
                try
                {
                    await FrmImportUserAndKey.ZeigeAsync(TestModuleFile.Folder, (_, _, _) => Task.FromResult(datei));
                }
                finally
                {
                    Dialog.FesteAntwort = null;
                }
                return freigegeben;
            }, System.Threading.CancellationToken.None);
        }

        [Fact]
        public async Task UserImport_WithItsHeader_AddsTheUserAndItsKeyCodes()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d2benutzer"));
            int gruppe = (int)loader.GetUserGroupCtl().GetDefaultUserGroup().Id;
            string datei = Path.Combine(TestModuleFile.Folder, "d2benutzer.csv");
            File.WriteAllLines(datei, new[] { loader.GetUserCtl().GetExportHeader(';'), $"901;Gast;{gruppe};0;1;0;555001|555002" });

            Assert.True(await BenutzerImportAsync(datei, true));

            User gast = loader.GetUserCtl().GetUserToEdit().FirstOrDefault(u => u.Id == 901);
            Assert.Equal("Gast", gast?.CustomName);
            Assert.True(loader.GetAccessCodeCtl().CheckUserAndCodeExist(gast, "555001"));
            Assert.True(loader.GetAccessCodeCtl().CheckUserAndCodeExist(gast, "555002"));
        }

        [Fact]
        public async Task UserImport_WithAWrongColumnOrNoFile_StaysDisabled()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d2benutzerfehler"));
            string datei = Path.Combine(TestModuleFile.Folder, "d2benutzerfehler.csv");
            string kopf = loader.GetUserCtl().GetExportHeader(';').Replace(Ausgabetexte.Team, "Raum");
            File.WriteAllLines(datei, new[] { kopf, "902;Falsch;0;0;1;0;" });

            Assert.False(await BenutzerImportAsync(datei, true));
            Assert.Equal(Ausgabetexte.ImportHasWrongVersion, Dialog.LetzterText);
            Assert.DoesNotContain(loader.GetUserCtl().GetUserToEdit(), u => u.Id == 902);

            Assert.False(await BenutzerImportAsync(Path.Combine(TestModuleFile.Folder, "d2gibtsnicht.csv"), true));
            Assert.Equal(Ausgabetexte.ImportHasWrongVersion, Dialog.LetzterText);
        }
        [Fact]
        public async Task Template_NewTemplateAndRow_AreSaved_AndAnUnchangedRowCannotBeSavedAgain()
        {
            TemplateDispencer vorlage = await Sitzung.Dispatch(() =>
            {
                UcTemplateDispencerHeader.Automatik = kopf =>
                {
                    kopf.EdtType.Text = "D2";
                    kopf.EdtDescription.Text = "D2 Theke";
                    kopf.Speichern();
                    return Task.CompletedTask;
                };
                return UcTemplateDispencerHeader.ZeigeAsync(new TemplateDispencer(), true);
            }, System.Threading.CancellationToken.None);
            Assert.Equal("D2 Theke", vorlage?.Description);

            bool gespeichert = await Sitzung.Dispatch(() =>
            {
                UcTemplateDispencerData.Automatik = zeile =>
                {
                    zeile.EdtDescription.Text = "Hahn 1";
                    zeile.ChkUseValve.IsChecked = true;
                    zeile.Speichern();
                    return Task.CompletedTask;
                };
                return UcTemplateDispencerData.ZeigeAsync(vorlage, new TemplateDispencerData { TemplateDispencerId = vorlage.Id }, true);
            }, System.Threading.CancellationToken.None);
            Assert.True(gespeichert);
            TemplateDispencerData hahn = ObsaTraConfig.Instance.TemplateDispencerDataCtl.GetReservoir().GetSmartProducts().Single(x => x.TemplateDispencerId == vorlage.Id);
            Assert.Equal("Hahn 1", hahn.Description);
            Assert.Equal(hahn.Id, hahn.ValveId);
            Assert.Equal(int.MinValue, hahn.FlowCounterId);

            // Reopened unchanged, Save stays off; an edit turns it on.
            (bool vorher, bool nachher) = await Sitzung.Dispatch(async () =>
            {
                (bool, bool) knopf = default;
                UcTemplateDispencerData.Automatik = zeile =>
                {
                    bool aus = zeile.BtnSave.IsEnabled;
                    zeile.EdtDescription.Text = "Hahn 2";
                    Avalonia.Threading.Dispatcher.UIThread.RunJobs();
                    knopf = (aus, zeile.BtnSave.IsEnabled);
                    zeile.Fenster.Close();
                    return Task.CompletedTask;
                };
                Dialog.FesteAntwort = DialogErgebnis.Ja;
                try
                {
                    Assert.False(await UcTemplateDispencerData.ZeigeAsync(vorlage, hahn, false));
                }
                finally
                {
                    Dialog.FesteAntwort = null;
                }
                return knopf;
            }, System.Threading.CancellationToken.None);
            Assert.False(vorher);
            Assert.True(nachher);
        }
        /// <summary>
        /// A mask with no data of its own: it only carries the menu node the admin window reads.
        /// </summary>
        private sealed class LeereMaske : MaskeViewModel
        {
            protected override SmartProduct LoadData() => null;
            protected override void UpdateData() { }
            public override bool SaveData() => true;
        }

        [Fact]
        public async Task AdminFields_AClickedFieldIsSavedWithTheChosenLevel_AndAnUnchangedListCannotBeSaved()
        {
            TestModuleFile.Open(TestModuleFile.Create("d2felder"));
            (bool vorher, int zeilen) = await Sitzung.Dispatch(async () =>
            {
                LeereMaske maske = new LeereMaske();
                maske.SetFormConnector(new MenueKnoten(FormConnectorEnum.SCALE_DOORS, null));
                var fertig = new TaskCompletionSource<(bool, int)>();
                FrmAdminFields.Automatik = (fenster, grid, stufe) =>
                {
                    Button speichern = fenster.GetLogicalDescendants().OfType<Button>().First(b => b.Name == "btnSpeichern");
                    bool aus = speichern.IsEnabled;
                    stufe.SelectedIndex = 2;
                    FrmAdminFields.FeldGeklickt(maske, null, "edtDescription");
                    int anzahl = grid.ItemsSource.Cast<FeldBerechtigung>().Count();
                    Klick(speichern);
                    fenster.Close();
                    fertig.SetResult((aus, anzahl));
                    return Task.CompletedTask;
                };
                FrmAdminFields.Zeige(maske, null);
                return await fertig.Task;
            }, System.Threading.CancellationToken.None);

            Assert.False(vorher);
            Assert.Equal(1, zeilen);
            Assert.Equal(2, ObsaTraConfig.Instance.GetFormLevelVisibleFields(FormConnectorEnum.SCALE_DOORS)["edtDescription"]);
            Assert.False(FrmAdminFields.Offen);
        }
        [Fact]
        public async Task DataExport_OfTheArticles_WritesACsv_AndACancelledFileChoiceWritesNothing()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d2export"));
            DrinkArticle radler = new DrinkArticle { Plu = 4800, Name = "Radler", ShortName1 = "Radler" };
            radler.SetType(DrinkArticleTypeEnum.KNOWN);
            loader.GetDrinkArticleCtl().Insert(radler);
            string datei = Path.Combine(TestModuleFile.Folder, "d2export.csv");

            Task Export(string ziel) => Sitzung.Dispatch(async () =>
            {
                Dialog.FesteAntwort = DialogErgebnis.Ok;
                ExportDialoge.FesteDatei = ziel;
                FrmDatenExport.Automatik = f =>
                {
                    f.ChkAlle.IsChecked = false;
                    f.Haken[Ausgabetexte.Article].IsChecked = true;
                    Klick(f.BtnExport);
                    return Task.CompletedTask;
                };
                try
                {
                    await FrmDatenExport.ZeigeAsync();
                }
                finally
                {
                    Dialog.FesteAntwort = null;
                }
            }, System.Threading.CancellationToken.None);

            await Export("");
            Assert.False(File.Exists(datei));

            await Export(datei);
            Assert.Contains("Radler", File.ReadAllText(datei));
        }
    }
}
