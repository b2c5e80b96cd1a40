using System.Data.SQLite;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Model;
using ObsaTra.Model.Client;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Desktop.Menue;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// More dialogs of Masken/Auswahl driven through their own classes in the headless platform, on
    /// module files and input the tests make: hints with their fixes, log viewer, change of user
    /// level, colour schemes, options, admin tree, article selection, templates, dependencies, and
    /// the device dialogs offline (synchronisation, download), which then reach no device; system
    /// journal and transaction tables, CAN node objects and their parameters, and the batch choice
    /// of a smart product.
    /// </summary>
    public class D2_DialogeTests
    {
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(D2_DialogeTests).Assembly);

        private static void Klick(Button knopf) => knopf.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        [Fact]
        public async Task Hints_AFixRunsItsSqlAndMovesOn_AndAnEntryWithoutConnectionStaysUnfixed()
        {
            TestModuleFile.Open(TestModuleFile.Create("d2hinweis"));
            string db = Path.Combine(TestModuleFile.Folder, "d2hinweis.sqlite");
            var meldungen = new List<TaltanorErrorAndSolution>
            {
                new TaltanorErrorAndSolution(MessageType.ERROR, "Tabelle fehlt", "CREATE TABLE D2 (X INTEGER)", "Data Source=" + db),
                new TaltanorErrorAndSolution(MessageType.ERROR, "Ohne Verbindung", "CREATE TABLE D3 (X INTEGER)", ""),
            };
            string nachErstem = null, nachZweitem = null;

            await Sitzung.Dispatch(async () =>
            {
                FrmHinweis.Automatik = async (fenster, loesen, ende, leiste) =>
                {
                    await D2_AuswahlTests.Geoeffnet();
                    Klick(loesen);
                    nachErstem = (string)loesen.Content;
                    Klick(loesen);
                    nachZweitem = (string)loesen.Content;
                    Klick(ende);
                };
                await FrmHinweis.ZeigeAsync(meldungen);
                return true;
            }, System.Threading.CancellationToken.None);

            Assert.True(meldungen[0].Isfixed);
            Assert.False(meldungen[1].Isfixed);
            string zweites = Ausgabetexte.FixError.Replace("{0}", string.Format(ObsaTra.Desktop.V2Texte.AP_XVonY, 2, 2));
            Assert.Equal(zweites, nachErstem);
            // The failed fix keeps the same entry shown.
            Assert.Equal(zweites, nachZweitem);
            using var verbindung = new SQLiteConnection("Data Source=" + db);
            verbindung.Open();
            using var abfrage = new SQLiteCommand("SELECT count(*) FROM sqlite_master WHERE name = 'D2'", verbindung);
            Assert.Equal(1L, (long)abfrage.ExecuteScalar());
        }

        [Fact]
        public async Task Log_ShowsTheLogFile_AndTheLevelFilterHidesTheLowerEntries()
        {
            TestModuleFile.Open(TestModuleFile.Create("d2log"));
            LogWriter.Instance.Log(MessageType.WARNING, "d2 Warnung");
            LogWriter.Instance.Log(MessageType.ERROR, "d2 Fehler");
            (List<LogZeile> alle, List<LogZeile> fehler) = await Sitzung.Dispatch(async () =>
            {
                var fertig = new TaskCompletionSource<(List<LogZeile>, List<LogZeile>)>();
                FrmLog.Automatik = async (fenster, grid, stufe) =>
                {
                    await D2_AuswahlTests.Geoeffnet();
                    var vorher = grid.ItemsSource.Cast<LogZeile>().ToList();
                    stufe.SelectedIndex = 3;
                    var nachher = grid.ItemsSource.Cast<LogZeile>().ToList();
                    fenster.Close();
                    fertig.SetResult((vorher, nachher));
                };
                FrmLog.Zeige();
                return await fertig.Task;
            }, System.Threading.CancellationToken.None);

            Assert.Contains(alle, z => z.Text.EndsWith("d2 Warnung") && z.Typ == "WARNING");
            Assert.Contains(fehler, z => z.Text.EndsWith("d2 Fehler"));
            Assert.DoesNotContain(fehler, z => z.Text.EndsWith("d2 Warnung"));
            Assert.All(fehler, z => Assert.True(z.TypId >= (int)MessageType.ERROR));
        }

        [Fact]
        public async Task Synchronisation_OffersTheChangedSide_AndOfflineTheUploadIsRefusedWithoutReachingADevice()
        {
            TestModuleFile.Open(TestModuleFile.Create("d2sync"));
            ObsaTraClient.SetOffline();
            DataLoaderFactory.Instance.TaltanorComposite.SetConfigChanged(true, DateTime.Now);
            bool senden = false, laden = true, offen = false;

            SynchronisationErgebnis ergebnis = await Sitzung.Dispatch(async () =>
            {
                Dialog.FesteAntwort = DialogErgebnis.Ok;
                SynchronisationForm.Automatik = async f =>
                {
                    await D2_AuswahlTests.Geoeffnet();
                    senden = f.BtnSendToSSA.IsEnabled;
                    laden = f.BtnSendToPC.IsEnabled;
                    Klick(f.BtnSendToSSA);
                    await D2_AuswahlTests.Geoeffnet();
                    offen = f.Fenster.IsVisible;
                    Klick(f.BtnExit);
                };
                try
                {
                    return await SynchronisationForm.ZeigeAsync();
                }
                finally
                {
                    Dialog.FesteAntwort = null;
                }
            }, System.Threading.CancellationToken.None);

            Assert.True(senden);
            Assert.False(laden);
            Assert.True(offen);
            Assert.Equal(Ausgabetexte.ConfiguratorIsOffline, Dialog.LetzterText);
            Assert.Equal(SynchronisationErgebnis.Abbruch, ergebnis);
        }
            [Fact]
        public async Task ChangeUser_AWrongPasswordFallsBackToCustomer_AndTheRightOneIsSaved()
        {
            TaltanorUserLevel vorher = ObsaTraConfig.Instance.GetLoginLevel();
            ObsaTraConfig.Instance.SetLoginLevel(TaltanorUserLevel.CUSTOMER);
            try
            {
                Task<(bool, int)> Wechsel(string passwort) => Sitzung.Dispatch(async () =>
                {
                    int gewaehlt = -1;
                    Dialog.FesteAntwort = DialogErgebnis.Ok;
                    Dialog.FesteEingabe = passwort;
                    FrmChangeTaltanorUser.Automatik = async (fenster, stufe, speichern, abbrechen) =>
                    {
                        await D2_AuswahlTests.Geoeffnet();
                        stufe.SelectedItem = stufe.ItemsSource.Cast<SelectorItem>().Single(x => x.Id == (int)TaltanorUserLevel.TECHNICIAN);
                        await D2_AuswahlTests.Geoeffnet();
                        gewaehlt = ((SelectorItem)stufe.SelectedItem).Id;
                        Klick(speichern);
                    };
                    try
                    {
                        return (await FrmChangeTaltanorUser.ZeigeAsync(), gewaehlt);
                    }
                    finally
                    {
                        Dialog.FesteAntwort = null;
                        Dialog.FesteEingabe = null;
                    }
                }, System.Threading.CancellationToken.None);

                (bool gespeichert, int stufe) = await Wechsel("falsch");
                Assert.True(gespeichert);
                Assert.Equal((int)TaltanorUserLevel.CUSTOMER, stufe);
                Assert.Equal(Ausgabetexte.WrongPassword, Dialog.LetzterText);
                Assert.Equal(TaltanorUserLevel.CUSTOMER, ObsaTraConfig.Instance.GetLoginLevel());

                await Wechsel(ObsaTra.Model.Mux.MuxTaltanorUser.GetRequiredPassword(TaltanorUserLevel.TECHNICIAN));
                Assert.Equal(TaltanorUserLevel.TECHNICIAN, ObsaTraConfig.Instance.GetLoginLevel());
            }
            finally
            {
                ObsaTraConfig.Instance.SetLoginLevel(vorher);
            }
        }

        [Fact]
        public async Task ColourScheme_ANewSchemeWithItsColourIsSavedAndApplied_AndATakenNameIsRefused()
        {
            Farbschema vorher = Farbschemata.Aktiv;
            SchemaBereich bereich = default;
            string doppelt = null;
            try
            {
                await Sitzung.Dispatch(async () =>
                {
                    Dialog.FesteAntwort = DialogErgebnis.Ok;
                    Dialog.FesteEingabe = "D2 Schema";
                    FrmFarbschema.Automatik = async f =>
                    {
                        await D2_AuswahlTests.Geoeffnet();
                        await f.NeuAsync(null);
                        bereich = f.Bereich;
                        f.FarbeHintergrund.Color = Avalonia.Media.Color.Parse("#123456");
                        f.Speichern();
                        await D2_AuswahlTests.Geoeffnet();
                        await f.NeuAsync(null);
                        doppelt = Dialog.LetzterText;
                        f.Fenster.Close();
                    };
                    try
                    {
                        await FrmFarbschema.ZeigeAsync();
                    }
                    finally
                    {
                        Dialog.FesteAntwort = null;
                        Dialog.FesteEingabe = null;
                    }
                    return true;
                }, System.Threading.CancellationToken.None);

                Assert.Equal(string.Format(ObsaTra.Desktop.V2Texte.FS_GibtEsSchon, "D2 Schema"), doppelt);
                Assert.Equal("D2 Schema", Farbschemata.Aktiv.Name);
                Assert.Equal("#123456", Farbschemata.Laden().Single(s => s.Name == "D2 Schema")[bereich].Hintergrund);
            }
            finally
            {
                // Applying posts a re-layout: it runs here, on the UI thread, before the session ends.
                await Sitzung.Dispatch(async () =>
                {
                    Farbschemata.Anwenden(vorher);
                    await D2_AuswahlTests.Geoeffnet();
                    return true;
                }, System.Threading.CancellationToken.None);
            }
        }
            [Fact]
        public async Task Options_SaveTheEditedDescription_AndInvalidSearchNetworksAreRefused()
        {
            ObsaTraConfig config = ObsaTraConfig.Instance;
            string netze = config.GetConfigValueStr(ObsaTraConfigEnum.SEARCH_NETWORKS, "", false) ?? "";
            bool testLauf = ObsaTra.Desktop.StartArgumente.TestLauf;
            // A test run never restarts the program, should a setting ask for it.
            ObsaTra.Desktop.StartArgumente.TestLauf = true;
            try
            {
                Task<bool> Speichern(string suchnetze) => Sitzung.Dispatch(async () =>
                {
                    bool offen = false;
                    config.SetConfigValue(ObsaTraConfigEnum.SEARCH_NETWORKS, suchnetze);
                    Dialog.FesteAntwort = DialogErgebnis.Ok;
                    FrmOptionen.Automatik = async f =>
                    {
                        await D2_AuswahlTests.Geoeffnet();
                        f.EdtDescription.Text = "D2 Anlage " + suchnetze;
                        Klick(f.BtnSpeichern);
                        await D2_AuswahlTests.Geoeffnet();
                        offen = f.Fenster.IsVisible;
                        if (offen)
                            Klick(f.BtnBeenden);
                    };
                    try
                    {
                        await FrmOptionen.ZeigeAsync(_ => Task.FromResult<string?>(null), () => Task.FromResult<string?>(null));
                    }
                    finally
                    {
                        Dialog.FesteAntwort = null;
                    }
                    return offen;
                }, System.Threading.CancellationToken.None);

                Assert.True(await Speichern("kein Netz"));
                Assert.StartsWith(Ausgabetexte.SearchNetworks, Dialog.LetzterText);
                Assert.NotEqual("D2 Anlage kein Netz", config.GetConfigValueStr(ObsaTraConfigEnum.DESCRIPTION));

                Assert.False(await Speichern(""));
                Assert.Equal("D2 Anlage ", config.GetConfigValueStr(ObsaTraConfigEnum.DESCRIPTION));
            }
            finally
            {
                config.SetConfigValue(ObsaTraConfigEnum.SEARCH_NETWORKS, netze);
                ObsaTra.Desktop.StartArgumente.TestLauf = testLauf;
            }
        }
            [Fact]
        public async Task AdminTree_SavesTheChosenLevelOfAMenuEntry_AndCancelKeepsTheStoredOne()
        {
            TestModuleFile.Open(TestModuleFile.Create("d2baum"));
            ObsaTraConfig cfg = ObsaTraConfig.Instance;
            TaltanorUserLevel login = cfg.GetLoginLevel();
            var vorher = new Dictionary<int, TaltanorMenueTreeEntryState>(cfg.FormLevelVisibleMenueEntrys);
            cfg.SetLoginLevel(TaltanorUserLevel.DEVELOPMENT);
            try
            {
                Task<int> Aendern(int stufe, bool speichern) => Sitzung.Dispatch(async () =>
                {
                    int angezeigt = -1;
                    FrmAdminTree.Automatik = async (fenster, grid, sichern, abbrechen) =>
                    {
                        await D2_AuswahlTests.Geoeffnet();
                        BaumBerechtigung zeile = grid.ItemsSource.Cast<BaumBerechtigung>().Single(z => z.FormConnectorEnum == FormConnectorEnum.MAIN_PROGRAMM);
                        angezeigt = zeile.Stufe.Key;
                        zeile.Stufe = new KeyValuePair<int, string>(stufe, stufe.ToString());
                        zeile.ShowAnyway = false;
                        Klick(speichern ? sichern : abbrechen);
                    };
                    await FrmAdminTree.ZeigeAsync();
                    return angezeigt;
                }, System.Threading.CancellationToken.None);

                await Aendern(2, true);
                Assert.Equal(2, cfg.GetLevelVisible(FormConnectorEnum.MAIN_PROGRAMM));
                Assert.False(cfg.ShowAnyway(FormConnectorEnum.MAIN_PROGRAMM));

                Assert.Equal(2, await Aendern(3, false));
                Assert.Equal(2, cfg.GetLevelVisible(FormConnectorEnum.MAIN_PROGRAMM));
            }
            finally
            {
                cfg.SaveFormLevelVisible(vorher);
                cfg.SetLoginLevel(login);
            }
        }
            [Fact]
        public async Task SelectArticle_TheFilteredRowIsReturned_ANewArticleIsStored_AndATakenPluIsRefused()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d2wahl"));
            foreach ((int plu, string name) in new[] { (4900, "Radler"), (4901, "Pils") })
            {
                DrinkArticle artikel = new DrinkArticle { Plu = plu, Name = name, ShortName1 = name };
                artikel.SetType(DrinkArticleTypeEnum.KNOWN);
                loader.GetDrinkArticleCtl().Insert(artikel);
            }
            loader.GetDrinkArticleGroupsCtl().Insert(new DrinkArticleGroup { Name = "D2 Gruppe", Number = 1, Type = DrinkArticleGroupTypeEnum.PRODUCT });
            int zeilen = -1;

            Task<DrinkArticle> Auswahl(Func<FrmSelectArticle, Task> automatik) => Sitzung.Dispatch(async () =>
            {
                Dialog.FesteAntwort = DialogErgebnis.Ok;
                FrmSelectArticle.Automatik = async f =>
                {
                    await D2_AuswahlTests.Geoeffnet();
                    await automatik(f);
                };
                try
                {
                    return await FrmSelectArticle.AuswaehlenAsync("d2", null, null, new SelectArtikelFormParm(false, true));
                }
                finally
                {
                    Dialog.FesteAntwort = null;
                }
            }, System.Threading.CancellationToken.None);

            // The new-article tab: name, short name, PLU and the product group the user picks.
            Func<FrmSelectArticle, Task> Neu(int plu) => async f =>
            {
                f.TestReiter(1);
                f.UcArtikel.EdtName = "Kellerbier";
                f.UcArtikel.EdtShortName1 = "Keller";
                f.UcArtikel.NmPlu = plu;
                f.UcArtikel.DrpProductGroup = f.UcArtikel.ProductGroups.Single(g => g.Name == "D2 Gruppe");
                await f.SpeichernAsync();
            };

            DrinkArticle gewaehlt = await Auswahl(async f =>
            {
                f.TestFilter("radl");
                zeilen = f.AnzahlZeilen;
                f.TestZeile(0);
                await f.SpeichernAsync();
            });
            Assert.Equal(1, zeilen);
            Assert.Equal("Radler", gewaehlt?.Name);

            Assert.Null(await Auswahl(Neu(4901)));
            Assert.Equal(Ausgabetexte.Error_Plu_AlreadyExist, Dialog.LetzterText);
            Assert.Equal("Pils", loader.GetDrinkArticleCtl().GetArticleByPlu(4901)?.Name);

            Assert.Equal("Kellerbier", (await Auswahl(Neu(4902)))?.Name);
            Assert.Equal("Kellerbier", loader.GetDrinkArticleCtl().GetArticleByPlu(4902)?.Name);
        }

        [Fact]
        public async Task Templates_TheJsonEditedInTheWindowIsSaved()
        {
            TestModuleFile.Open(TestModuleFile.Create("d2vorlagejson"));
            short modul = DataLoaderFactory.Instance.GetActiveModuleNr();
            string bearbeitet = Newtonsoft.Json.JsonConvert.SerializeObject(new Cash(modul) { Description = "D2 Kasse bearbeitet" });

            await Sitzung.Dispatch(async () =>
            {
                var zu = new TaskCompletionSource();
                UcTemplateEdit.Automatik = async f =>
                {
                    f.Fenster.Closed += (_, _) => zu.TrySetResult();
                    await D2_AuswahlTests.Geoeffnet();
                    f.EdtDescription.Text = "D2 Kassenvorlage bearbeitet";
                    f.EdtJsonStr.Text = bearbeitet;
                    Klick(f.BtnSaveNew);
                    await D2_AuswahlTests.Geoeffnet();
                    if (f.Fenster.IsVisible)
                        f.Fenster.Close();
                };
                UcTemplateEdit.Zeige(FormConnectorEnum.CASHES, Newtonsoft.Json.JsonConvert.SerializeObject(new Cash(modul) { Description = "D2 Kasse" }), ObsaTra.Model.Data.TemplateDataType.CASH);
                await zu.Task;
                return true;
            }, System.Threading.CancellationToken.None);

            TaltanorTemplate vorlage = ObsaTraConfig.Instance.TaltanorTemplateCtl.GetReservoir().GetSmartProducts().Single(t => t.Description == "D2 Kassenvorlage bearbeitet");
            Assert.Equal(bearbeitet, Assert.Single(ObsaTraConfig.Instance.TaltanorTemplateDataCtl.GetTemplateDataSteps(vorlage)).JsonStr);
        }

        [Fact]
        public async Task Templates_ARecordedCashRegisterIsPlayedBackAsANewOne_AndAFormWithoutTemplatesOffersNoStart()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d2vorlage"));
            Cash kasse = new Cash(DataLoaderFactory.Instance.GetActiveModuleNr()) { Description = "D2 Kasse" };
            bool ohneVorlageStart = true;
            string fehler = null;

            await Sitzung.Dispatch(async () =>
            {
                var zu = new TaskCompletionSource();
                UcTemplateEdit.Automatik = async f =>
                {
                    f.Fenster.Closed += (_, _) => zu.TrySetResult();
                    await D2_AuswahlTests.Geoeffnet();
                    f.EdtDescription.Text = "D2 Kassenvorlage";
                    Dialog.FesteAntwort = DialogErgebnis.Ok;
                    Klick(f.BtnSaveNew);
                    await D2_AuswahlTests.Geoeffnet();
                    Dialog.FesteAntwort = null;
                    if (f.Fenster.IsVisible)
                    {
                        fehler = Dialog.LetzterText;
                        f.Fenster.Close();
                    }
                };
                UcTemplateEdit.Zeige(FormConnectorEnum.CASHES, Newtonsoft.Json.JsonConvert.SerializeObject(kasse), ObsaTra.Model.Data.TemplateDataType.CASH);
                await zu.Task;
                return true;
            }, System.Threading.CancellationToken.None);

            Assert.True(fehler == null, fehler);
            List<SmartProduct> neu = await Sitzung.Dispatch(() =>
            {
                UcTemplatePlay.Automatik = async f =>
                {
                    await D2_AuswahlTests.Geoeffnet();
                    f.CmbxTemplates.SelectedItem = f.CmbxTemplates.Items.Cast<TaltanorTemplate>().Single(t => t.Description == "D2 Kassenvorlage");
                    Klick(f.BtnExecuteTemplate);
                };
                return UcTemplatePlay.ZeigeAsync(FormConnectorEnum.CASHES);
            }, System.Threading.CancellationToken.None);

            Cash gespielt = Assert.IsType<Cash>(Assert.Single(neu));
            Assert.Equal("D2 Kasse", gespielt.Description);
            Assert.Contains(loader.GetCasheCtl().GetReservoir().GetSmartProducts<Cash>(), c => c.Id == gespielt.Id);

            await Sitzung.Dispatch(() =>
            {
                UcTemplatePlay.Automatik = async f =>
                {
                    await D2_AuswahlTests.Geoeffnet();
                    ohneVorlageStart = f.BtnExecuteTemplate.IsVisible;
                    Klick(f.BtnExit);
                };
                return UcTemplatePlay.ZeigeAsync(FormConnectorEnum.SCALE_DOORS);
            }, System.Threading.CancellationToken.None);
            Assert.False(ohneVorlageStart);
        }
            [Fact]
        public async Task Dependencies_ShowTheProductOnTopWithItsChildAndSiblingBelow_AndNoneGiveAnEmptyTree()
        {
            TestModuleFile.Open(TestModuleFile.Create("d2abh"));
            var abhaengig = new ConstructionDependencies(new DrinkArticle { Plu = 4950, Name = "Oben", ShortName1 = "Oben" });
            abhaengig.Root.AddChild(new DrinkArticle { Plu = 4951, Name = "Kind", ShortName1 = "Kind" });
            abhaengig.Root.AddSibling(new DrinkArticle { Plu = 4952, Name = "Geschwister", ShortName1 = "Geschwister" });

            // The dialog has no hook: the test finds its tree when the window opens and closes it.
            Task<List<(string Kopf, int Kinder, bool Offen)>> Baum(ConstructionDependencies d) => Sitzung.Dispatch(async () =>
            {
                List<(string, int, bool)> oben = null;
                using IDisposable handler = Window.WindowOpenedEvent.AddClassHandler<Window>(async (fenster, _) =>
                {
                    await D2_AuswahlTests.Geoeffnet();
                    oben = fenster.GetLogicalDescendants().OfType<TreeView>().Single().Items.Cast<TreeViewItem>()
                        .Select(t => ((string)t.Header, t.Items.Count, t.IsExpanded)).ToList();
                    fenster.Close();
                });
                await FrmDepenc.ZeigeAsync(d);
                return oben;
            }, System.Threading.CancellationToken.None);

            var wurzel = Assert.Single(await Baum(abhaengig));
            Assert.StartsWith("DrinkArticle: ", wurzel.Kopf);
            Assert.Equal(2, wurzel.Kinder);
            Assert.True(wurzel.Offen);
            Assert.Empty(await Baum(null));
        }
            [Fact]
        public async Task DownloadFromADevice_OfflineIsRefusedWithTheOfflineText_AndGivesNoAddress()
        {
            TestModuleFile.Open(TestModuleFile.Create("d2laden"));
            ObsaTraClient.SetOffline();
            string meldung = null;

            var (ergebnis, ip) = await Sitzung.Dispatch(() =>
            {
                PleaseWaitForm.Automatik = f =>
                {
                    // Runs after the job has started, when its answer is shown.
                    Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                    {
                        meldung = f.LblInfo.Text;
                        Klick(f.BtnDone);
                    }, Avalonia.Threading.DispatcherPriority.Background);
                    return Task.CompletedTask;
                };
                UcDownload.Automatik = async f =>
                {
                    await D2_AuswahlTests.Geoeffnet();
                    f.EdtIpAddress.Text = "obsatra.invalid";
                    Klick(f.BtnDownload);
                };
                return UcDownload.ZeigeAsync();
            }, System.Threading.CancellationToken.None);

            Assert.Equal(Ausgabetexte.Offline, meldung);
            Assert.False(ergebnis);
            Assert.Null(ip);
        }
            [Fact]
        public async Task SystemJournal_GroupsTheEntriesOfTheLastWeekByKindAndEvent_AndOlderEntriesStayOut()
        {
            TestModuleFile.Open(TestModuleFile.Create("d2journal"));
            using (var verbindung = new SQLiteConnection(DataLoaderFactory.Instance.GetConnection(DbId.SYSTEM_JOURNAL).ConnectionString))
            {
                verbindung.Open();
                foreach ((int ereignis, double stunden, int aktiv) in new[] { (9001, -1.0, 1), (9001, -2.0, 0), (9002, -3.0, 2), (9001, -24.0 * 30, 1) })
                {
                    using var einfuegen = new SQLiteCommand("INSERT INTO Log (MODULEID, EVENTID, EVENTGROUPID, EVENTTIME, EVENTVALUE1, EVENTVALUE2, EVENTVALUE3, EVENTACTIVE) VALUES (1, @e, @g, @t, '', '', '', @a)", verbindung);
                    einfuegen.Parameters.AddWithValue("@e", ereignis);
                    einfuegen.Parameters.AddWithValue("@g", (int)SystemJournalEventGroup.WARNING);
                    einfuegen.Parameters.AddWithValue("@t", SystemJournalLogForm.ToUnixTimeUTC(DateTime.Now.AddHours(stunden)));
                    einfuegen.Parameters.AddWithValue("@a", aktiv);
                    einfuegen.ExecuteNonQuery();
                }
            }

            (List<JournalGruppe> arten, List<JournalGruppe> ereignisse, List<JournalZeile> zeilen) = await Sitzung.Dispatch(async () =>
            {
                var fertig = new TaskCompletionSource<(List<JournalGruppe>, List<JournalGruppe>, List<JournalZeile>)>();
                SystemJournalLogForm.Automatik = async (fenster, gruppen, liste, log) =>
                {
                    await D2_AuswahlTests.Geoeffnet();
                    liste.SelectedIndex = 0;
                    await D2_AuswahlTests.Geoeffnet();
                    var ergebnis = (gruppen.ItemsSource.Cast<JournalGruppe>().ToList(), liste.ItemsSource.Cast<JournalGruppe>().ToList(), log.ItemsSource.Cast<JournalZeile>().ToList());
                    fenster.Close();
                    fertig.SetResult(ergebnis);
                };
                SystemJournalLogForm.Zeige();
                return await fertig.Task;
            }, System.Threading.CancellationToken.None);

            JournalGruppe art = Assert.Single(arten);
            // The kind counts the entries still active; the month-old one is outside the week.
            Assert.Equal(2, art.Anzahl);
            Assert.Equal(new[] { 2, 1 }, ereignisse.Select(e => e.Anzahl));
            Assert.Equal(new[] { 1, 2 }, zeilen.Select(z => z.Nummer));
            Assert.Equal(new[] { Ausgabetexte.No, Ausgabetexte.Yes }, zeilen.Select(z => z.Behoben));
        }

        [Fact]
        public async Task TransactionTable_ShowsTheLastDayOfTransactions_AndEarlierDaysStayOut()
        {
            TestModuleFile.Open(TestModuleFile.Create("d2transaktion"));
            using (var verbindung = new SQLiteConnection(DataLoaderFactory.Instance.GetConnection(DbId.TRANSACTION_JOURNAL).ConnectionString))
            {
                verbindung.Open();
                foreach ((int kredit, int tage, string artikel) in new[] { (11, 0, "Pils"), (12, -3, "Alt") })
                {
                    using var einfuegen = new SQLiteCommand("INSERT INTO TransactionTable (CREDITID, CASHPLU, KEYUSED, TIMECREATED, PRODUCTID, ARTICLENAME, WORKINGMODE) VALUES (@k, 7, 1, @t, 3, @n, 0)", verbindung);
                    einfuegen.Parameters.AddWithValue("@k", kredit);
                    einfuegen.Parameters.AddWithValue("@t", SystemJournalLogForm.ToUnixTimeUTC(DateTime.Today.AddDays(tage).AddHours(12)));
                    einfuegen.Parameters.AddWithValue("@n", artikel);
                    einfuegen.ExecuteNonQuery();
                }
            }

            List<TransaktionZeile> zeilen = await Sitzung.Dispatch(async () =>
            {
                var fertig = new TaskCompletionSource<List<TransaktionZeile>>();
                TransactionTableForm.Automatik = async (fenster, grid) =>
                {
                    await D2_AuswahlTests.Geoeffnet();
                    var ergebnis = grid.ItemsSource.Cast<TransaktionZeile>().ToList();
                    fenster.Close();
                    fertig.SetResult(ergebnis);
                };
                TransactionTableForm.Zeige();
                return await fertig.Task;
            }, System.Threading.CancellationToken.None);

            TransaktionZeile zeile = Assert.Single(zeilen);
            Assert.Equal((1, 11, "Pils"), (zeile.Line, zeile.CreditID, zeile.ArticleName));
        }
            [Fact]
        public async Task CanNodeObjects_AnEditedRowIsSavedOnExit_AndAWrongLengthKeepsTheWindowOpen()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d2canobjekte"));
            short modul = DataLoaderFactory.Instance.GetActiveModuleNr();
            CanNode knoten = new CanNode(modul) { Description = "D2 Knoten" };
            Assert.True(loader.GetCanNodeCtl().Insert(knoten));
            Assert.True(loader.GetCanNodeObjectCtl().Insert(new CanNodeObject(modul, knoten.Id, ObjectIndexEnum.AUTOMATIC_REVERSE, 1, 5, 1, "d2")));
            string fehler = null;
            bool offen = false;

            await Sitzung.Dispatch(async () =>
            {
                Dialog.FesteAntwort = DialogErgebnis.Ja;
                FrmCanNodeObjects.Automatik = async (fenster, module, grid, beenden) =>
                {
                    await D2_AuswahlTests.Geoeffnet();
                    CanNodeObject zeile = grid.ItemsSource.Cast<CanNodeObject>().Single();
                    // An edit as the user ends it in a cell.
                    void Bearbeiten(int laenge)
                    {
                        zeile.Length = laenge;
                        zeile.Value = 7;
                        grid.SelectedItem = zeile;
                        grid.CurrentColumn = grid.Columns[5];
                        grid.BeginEdit();
                        grid.CommitEdit();
                    }
                    Bearbeiten(3);
                    Klick(beenden);
                    await D2_AuswahlTests.Geoeffnet();
                    fehler = Dialog.LetzterText;
                    offen = fenster.IsVisible;
                    Bearbeiten(2);
                    Klick(beenden);
                };
                try
                {
                    await FrmCanNodeObjects.ZeigeAsync();
                }
                finally
                {
                    Dialog.FesteAntwort = null;
                }
                return true;
            }, System.Threading.CancellationToken.None);

            Assert.True(offen);
            Assert.Contains(Ausgabetexte.NotValid.Replace("{0}", " --> Length:3"), fehler);
            CanNodeObject gespeichert = Assert.Single(loader.GetCanNodeObjectCtl().GetReservoir().GetSmartProducts(modul));
            Assert.Equal((7, 2), (gespeichert.Value, gespeichert.Length));
        }

        [Fact]
        public async Task SelectSmartProduct_TheFixedChoiceOfABatchRunAnswersWithoutADialog_AndOutOfRangeIsACancel()
        {
            var produkte = new List<SmartProduct>
            {
                new DrinkArticle { Plu = 4960, Name = "Eins" },
                new DrinkArticle { Plu = 4961, Name = "Zwei" },
                new DrinkArticle { Plu = 4962, Name = "Drei" },
            };
            try
            {
                FrmSelectSmartProduct.FesteAuswahl = 1;
                Assert.Same(produkte[1], await FrmSelectSmartProduct.AuswaehlenAsync(produkte, "d2"));
                FrmSelectSmartProduct.FesteAuswahl = -2;
                Assert.Equal((AuswahlErgebnis.Neu, (SmartProduct)null), await FrmSelectSmartProduct.AuswaehlenMitNeuAsync(produkte, "d2", true));
                FrmSelectSmartProduct.FesteAuswahl = 3;
                Assert.Equal(AuswahlErgebnis.Abbrechen, (await FrmSelectSmartProduct.AuswaehlenMitNeuAsync(produkte, "d2", true)).Item1);
                FrmSelectSmartProduct.FesteAuswahlListe = new[] { 2, 9, 0 };
                Assert.Equal(new[] { produkte[2], produkte[0] }, await FrmSelectSmartProduct.AuswaehlenMehrereAsync(produkte, "d2"));
            }
            finally
            {
                FrmSelectSmartProduct.FesteAuswahl = null;
                FrmSelectSmartProduct.FesteAuswahlListe = null;
            }
        }
            [Fact]
        public async Task CanNodeObjectParams_AnUncheckedRowIsDeletedAndAnAddedObjectStored_AndCancelKeepsTheStoredOnes()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d2canparam"));
            short modul = DataLoaderFactory.Instance.GetActiveModuleNr();
            CanNode knoten = new CanNode(modul) { Description = "D2 Knoten" };
            Assert.True(loader.GetCanNodeCtl().Insert(knoten));
            Assert.True(loader.GetCanNodeObjectCtl().Insert(new CanNodeObject(modul, knoten.Id, ObjectIndexEnum.AUTOMATIC_REVERSE, 1, 5, 1, "d2")));
            CircuitBoard platine = new CircuitBoard(knoten, CircuitBoardEnum.BUTTON_MODULE);

            Task<bool> Parameter(bool speichern) => Sitzung.Dispatch(async () =>
            {
                Dialog.FesteAntwort = DialogErgebnis.Ok;
                Dialog.FesteEingabe = "1";
                FrmCanNodeObjectsParams.Automatik = async f =>
                {
                    await D2_AuswahlTests.Geoeffnet();
                    string[] zeilen = f.TestZustand().Split(": ", 2)[1].Split(" | ");
                    f.TestHaken(Array.FindIndex(zeilen, z => z.Contains(":d2 [x] 5")), false);
                    // Hex index, subindex, bytes, comment and value are each answered "1".
                    await f.TestHinzufuegenAsync();
                    if (speichern)
                        f.Speichern();
                };
                try
                {
                    return await FrmCanNodeObjectsParams.ZeigeAsync(platine);
                }
                finally
                {
                    Dialog.FesteAntwort = null;
                    Dialog.FesteEingabe = null;
                }
            }, System.Threading.CancellationToken.None);

            Assert.False(await Parameter(false));
            Assert.Equal(new[] { 5 }, loader.GetCanNodeObjectCtl().GetReservoir().GetSmartProducts(modul).Select(o => o.Value));

            Assert.True(await Parameter(true));
            CanNodeObject neu = Assert.Single(loader.GetCanNodeObjectCtl().GetReservoir().GetSmartProducts(modul));
            Assert.Equal((1, 1, 1, 1, "1"), (neu.ObjectIndex, neu.SubIndex, neu.Length, neu.Value, neu.Comment));
        }
    }
}
