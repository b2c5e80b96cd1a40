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
        /// Lets a window that was just opened settle as it does before a user can click: the jobs
        /// it posted on opening (FensterPosition loads the saved geometry at Background priority)
        /// run first. A window closed before them leaves them to run while the headless session
        /// tears the application down, which breaks the next test's windows.
        /// </summary>
        internal static Task Geoeffnet() =>
            Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => { }, Avalonia.Threading.DispatcherPriority.Background).GetTask();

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
        public Task ArticleChooser_TheProductKeyPreset_TurnsTheUnusedFilterOffOnlyWhileNoArticleIsUnselected() =>
            Sitzung.Dispatch(() =>
            {
                SelectArtikelFormParm geteilt = SelectArtikelFormParmFactory.ProductKey(3);
                bool vorher = geteilt.ShowOnlyUnusedArticle;
                try
                {
                    // "Unused only" was left ticked in a chooser that had unselected articles.
                    geteilt.ShowOnlyUnusedArticle = true;
                    Assert.False(SelectArtikelFormParmFactory.ProductKey(0).ShowOnlyUnusedArticle);
                    Assert.True(SelectArtikelFormParmFactory.ProductKey(3).ShowOnlyUnusedArticle);
                }
                finally
                {
                    geteilt.ShowOnlyUnusedArticle = vorher;
                }
            }, System.Threading.CancellationToken.None);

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
            Assert.Equal(Ausgabetexte.MissingInput.Replace("{0}", Ausgabetexte.Name), zeilen[1].Fehler[1]);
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
                    // A failed import leaves the window open.
                    if (f.Fenster.IsVisible)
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
        public async Task UserImport_ANameWithABackslashOrAnEscapedSeparator_IsImportedAsWritten()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d2benutzerzeichen"));
            int gruppe = (int)loader.GetUserGroupCtl().GetDefaultUserGroup().Id;
            string datei = Path.Combine(TestModuleFile.Folder, "d2benutzerzeichen.csv");
            File.WriteAllLines(datei, new[] { loader.GetUserCtl().GetExportHeader(';'), $@"902;Lager\Ost;{gruppe};0;1;0;", $@"903;Bar\; Terrasse;{gruppe};0;1;0;" });

            Assert.True(await BenutzerImportAsync(datei, true));

            List<User> benutzer = loader.GetUserCtl().GetUserToEdit();
            Assert.Equal(@"Lager\Ost", benutzer.FirstOrDefault(u => u.Id == 902)?.CustomName);
            Assert.Equal("Bar; Terrasse", benutzer.FirstOrDefault(u => u.Id == 903)?.CustomName);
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
        public async Task AdminFields_OpenedWithoutAScreen_CancelAfterAssigningALevelDisablesTheButtons()
        {
            TestModuleFile.Open(TestModuleFile.Create("d2felderohne"));
            bool abbrechenAn = await Sitzung.Dispatch(async () =>
            {
                var fertig = new TaskCompletionSource<bool>();
                FrmAdminFields.Automatik = (fenster, grid, stufe) =>
                {
                    List<Button> knoepfe = fenster.GetLogicalDescendants().OfType<Button>().ToList();
                    Button abbrechen = knoepfe.First(b => b.Name == "btnAbbrechen");
                    Klick(knoepfe.First(b => b.Name == "btnAlleZuweisen"));
                    Klick(abbrechen);
                    bool an = abbrechen.IsEnabled;
                    fenster.Close();
                    fertig.SetResult(an);
                    return Task.CompletedTask;
                };
                FrmAdminFields.Zeige(null, null);
                return await fertig.Task;
            }, System.Threading.CancellationToken.None);

            Assert.False(abbrechenAn);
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

            // The lambda gives a value: a lambda that gives none is taken by the session as a
            // Func<Task> result, and the dispatch would end before the dialog has closed.
            Task<bool> Export(string ziel) => Sitzung.Dispatch(async () =>
            {
                Dialog.FesteAntwort = DialogErgebnis.Ok;
                ExportDialoge.FesteDatei = ziel;
                FrmDatenExport.Automatik = async f =>
                {
                    await Geoeffnet();
                    f.ChkAlle.IsChecked = false;
                    f.Haken[Ausgabetexte.Article].IsChecked = true;
                    Klick(f.BtnExport);
                };
                try
                {
                    await FrmDatenExport.ZeigeAsync();
                }
                finally
                {
                    Dialog.FesteAntwort = null;
                }
                return true;
            }, System.Threading.CancellationToken.None);

            await Export("");
            Assert.False(File.Exists(datei));

            await Export(datei);
            Assert.Contains("Radler", File.ReadAllText(datei));
        }
            /// <summary>
        /// Runs the backup dialog on the folder; the hook names the backup, ticks the file given
        /// and saves.
        /// </summary>
        private static Task<(string dateiName, List<string> ausschliessen)?> SicherungAsync(string ordner, string ankreuzen, List<string> angeboten)
        {
            return Sitzung.Dispatch(async () =>
            {
                Dialog.FesteAntwort = DialogErgebnis.Ok;
                FrmSaveFile.Automatik = async (fenster, name, haken, speichern, abbrechen) =>
                {
                    await Geoeffnet();
                    angeboten.AddRange(haken.Select(h => (string)h.Tag));
                    name.Text = "d2sicherung";
                    haken.Where(h => (string)h.Tag == ankreuzen).ToList().ForEach(h => h.IsChecked = true);
                    Klick(speichern);
                };
                try
                {
                    return await FrmSaveFile.ZeigeAsync("vorschlag", ordner);
                }
                finally
                {
                    Dialog.FesteAntwort = null;
                }
            }, System.Threading.CancellationToken.None);
        }

        [Fact]
        public async Task Backup_OffersTheExtraFiles_LeavesOutTheUnticked_AndAMissingFolderIsReported()
        {
            string ordner = Path.Combine(TestModuleFile.Folder, "d2sicherung");
            Directory.CreateDirectory(ordner);
            foreach (string datei in new[] { "ConfigGlobal.sqlite", "ConfigModule.1.sqlite", "ConfigImages.sqlite", "SystemJournal.sqlite", "Transactions.sqlite" })
                File.WriteAllText(Path.Combine(ordner, datei), "");
            List<string> angeboten = new List<string>();

            var wahl = await SicherungAsync(ordner, "Transactions.sqlite", angeboten);

            // The global and module files always go along and are not offered; images start ticked.
            Assert.Equal(new[] { "ConfigImages.sqlite", "SystemJournal.sqlite", "Transactions.sqlite" }, angeboten);
            Assert.Equal("d2sicherung", wahl?.dateiName);
            Assert.Equal(new[] { "SystemJournal.sqlite" }, wahl?.ausschliessen);

            angeboten.Clear();
            wahl = await SicherungAsync(Path.Combine(TestModuleFile.Folder, "d2gibtsnicht"), "", angeboten);
            Assert.Equal(ObsaTra.Desktop.V2Texte.DL_VerzeichnisFehlt, Dialog.LetzterText);
            Assert.Empty(angeboten);
            Assert.Empty(wahl?.ausschliessen);
        }
            [Fact]
        public async Task NewModule_OffersTheNextFreeNumber_AndTheChosenModuleIsCreated()
        {
            TestModuleFile.Open(TestModuleFile.Create("d2modul"));
            string vorschlag = null;

            NeuesModul neu = await Sitzung.Dispatch(() =>
            {
                FrmNewModule.Automatik = async (fenster, teile) =>
                {
                    await Geoeffnet();
                    teile.Master.IsChecked = true;
                    vorschlag = teile.Name.Text;
                    teile.Name.Text = "M02 Keller";
                    Klick(teile.Erstellen);
                };
                return FrmNewModule.ZeigeAsync();
            }, System.Threading.CancellationToken.None);

            // Module 1 is taken: number 2 comes first, module 1 is its template.
            Assert.Equal("M02 ", vorschlag);
            Assert.Equal(2, neu.Neu.Number);
            Assert.Equal(1, neu.Vorlage.Number);
            Assert.False(neu.AlsSlave);
            // As the main window's "add module" goes on: create it from the template, then load it.
            Assert.True(new DataLoaderCopyModul().ExecuteNewModule(neu.Neu, neu.Vorlage, neu.AlsSlave, neu.SchloesserKopieren));
            DataLoaderFactory.Instance.CloseKonfigConnections();
            Assert.NotNull(DataLoaderFactory.Instance.LoadModule(2, string.Empty));
            Assert.Equal("M02 Keller", DataLoaderFactory.Instance.GetActModule()?.Name);
        }
            [Fact]
        public async Task Info_SavesTheEditedReportAsText_AndACancelledFileChoiceKeepsItOpen()
        {
            TestModuleFile.Open(TestModuleFile.Create("d2info"));
            string datei = Path.Combine(TestModuleFile.Folder, "d2info.txt");
            bool offenNachAbbruch = false;

            await Sitzung.Dispatch(async () =>
            {
                FrmInfo.Automatik = async (fenster, text, speichern, ende) =>
                {
                    await Geoeffnet();
                    ExportDialoge.FesteDatei = "";
                    Klick(speichern);
                    offenNachAbbruch = fenster.IsVisible;
                    text.Text = "Zeile 1" + Environment.NewLine + "Zeile 2";
                    ExportDialoge.FesteDatei = datei;
                    Klick(speichern);
                };
                await FrmInfo.ZeigeAsync(new[] { "Bericht" }, Ausgabetexte.Info, Ausgabetexte.Save);
                return true;
            }, System.Threading.CancellationToken.None);

            Assert.True(offenNachAbbruch);
            Assert.Equal(new[] { "Zeile 1", "Zeile 2" }, File.ReadAllLines(datei));
        }
            [Fact]
        public async Task InterimSave_ListsTheStatesOfTheChosenConfiguration_AndGivesTheChosenOne()
        {
            TestModuleFile.Open(TestModuleFile.Create("d2stand"));
            // An interim state lies in the temp folder as <time stamp>/<configuration>.
            string stand = Path.Combine(Util.GetTaltanorTmpFolder(), "2026121312000", "d2zwischen");
            Directory.CreateDirectory(stand);
            int eintraege = -1;

            var wahl = await Sitzung.Dispatch(() =>
            {
                RestartForm.Automatik = async (fenster, konfigurationen, zeiten, laden) =>
                {
                    await Geoeffnet();
                    konfigurationen.SelectedItem = "d2zwischen";
                    eintraege = zeiten.ItemCount;
                    zeiten.SelectedIndex = 0;
                    Klick(laden);
                };
                return RestartForm.ZeigeAsync();
            }, System.Threading.CancellationToken.None);

            Assert.Equal(1, eintraege);
            Assert.Equal(stand, wahl?.Pfad);
            Assert.Equal("2026121312000", wahl?.Zeitordner);
        }
    }
}
