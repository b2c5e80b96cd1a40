/*
 * Shows a dialog where the user picks a drink article from a filterable grid or, when the caller
 * allows it, creates a new one on a second tab. AuswaehlenAsync builds the window through the
 * private constructor, shows it and waits for it to close. The constructor restores the filter
 * text, the only-unused flag and the tab from the shared parm object, Laden picks the tab once the
 * window opens, and the handlers and Schliessen write the state back to parm, so the next dialog
 * reopens the same way. Every deliberate close goes through Beenden, whose flag decides whether
 * the caller gets an article or null. The laden flag mutes the change handlers while controls are
 * set from code.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Reservoir;
using ObsaTra.Model.Validater;
using ObsaTra.Desktop.Masken.Stammdaten;
using ObsaTra.Desktop.Menue;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    public partial class FrmSelectArticle : Window
    {
        /// <summary>
        /// One-shot hook: AuswaehlenAsync takes it, clears it, runs it after the window opens, and
        /// then closes the window if it is still visible.
        /// </summary>
        public static Func<FrmSelectArticle, Task>? Automatik { get; set; }

        public UcArticleViewModel? UcArtikel { get; }

        public string TxtArticle => Ausgabetexte.Article;
        public string TxtNewArticle => Ausgabetexte.NewArticle;
        public string TxtUnused => Ausgabetexte.SelectOnyUnused;
        public string TxtSelect => Ausgabetexte.Select;
        public string TxtCancel => Ausgabetexte.Cancel;
        public string TxtName => Ausgabetexte.Name;
        public string TxtShortName1 => Ausgabetexte.ShortName1;
        public string TxtShortName2 => Ausgabetexte.ShortName2;
        public string TxtPlu => Ausgabetexte.Plu;
        private readonly DrinkArticleCtl drinkArticlesCtl = DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl();
        /// <summary>
        /// When null, GetDrinkArtikels falls back to all drink articles in the controller's
        /// reservoir.
        /// </summary>
        private readonly List<DrinkArticle>? drinkArticles;
        private readonly List<DrinkArticle>? excludeDrinkArticles;
        /// <summary>
        /// Shared with the caller and mutated in place; FilteredList reads its filter values
        /// instead of the controls.
        /// </summary>
        private readonly SelectArtikelFormParm parm;
        private DrinkArticle? returnValue;
        /// <summary>
        /// Set only in Beenden; a close by any other route leaves it false, so the caller receives
        /// null.
        /// </summary>
        private bool ergebnis;

        /// <summary>
        /// Starts true so that events raised while the XAML loads are ignored.
        /// </summary>
        private bool laden = true;

        public FrmSelectArticle()
        {
            AvaloniaXamlLoader.Load(this);
            laden = false;
        }

        private FrmSelectArticle(string text, List<DrinkArticle>? drinkArticles, List<DrinkArticle>? excludeDrinkArticles,
            SelectArtikelFormParm parm) : this()
        {
            // Set again because this() cleared it; setting the checkbox and filter text below
            // would otherwise run the handlers and rewrite parm.
            laden = true;
            Title = text;
            // The window is its own binding source, so the Txt properties and UcArtikel are
            // reachable from the markup.
            DataContext = this;
            this.drinkArticles = drinkArticles;
            this.excludeDrinkArticles = excludeDrinkArticles;
            this.parm = parm;
            // The new-article tab holds the article mask, started as a new-entry popup, only when the
            // caller supports new articles; the view locator shows its view.
            if (parm.SupportNewArticle)
            {
                UcArtikel = UcArticleViewModel.NeuPopup();
                UcArtikel.StartenAlsPopup(UcArtikel.PopupKnoten);
                this.FindControl<ContentControl>("pnlNeu")!.Content = UcArtikel;
            }
            else
                TabNeu!.IsVisible = false;
            this.FindControl<CheckBox>("chkbxUnused")!.IsChecked = parm.ShowOnlyUnusedArticle;
            this.FindControl<TextBox>("edtFilter")!.Text = parm.ActiveFilterText;
            // FillGrid reads parm directly, so the grid matches the values just put into the
            // controls.
            FillGrid();
            laden = false;
            KeyDown += Fenster_KeyDown;
            Opened += (_, _) => Laden();
            // Saves the tab and checkbox state into parm on every close, cancelled or not.
            Closing += (_, _) => Schliessen();
        }

        public static async Task<DrinkArticle?> AuswaehlenAsync(string text, List<DrinkArticle>? drinkArticles,
            List<DrinkArticle>? excludeDrinkArticles, SelectArtikelFormParm parm)
        {
            var fenster = new FrmSelectArticle(text, drinkArticles, excludeDrinkArticles, parm);
            var owner = DialogBesitzer.Fenster();
            fenster.Icon = DialogBesitzer.Icon();
            // The hook is copied and cleared before the window is shown, so it drives only this
            // dialog.
            Func<FrmSelectArticle, Task>? automatik = Automatik;
            if (automatik != null)
            {
                Automatik = null;
                fenster.Opened += async (_, _) =>
                {
                    await automatik(fenster);
                    if (fenster.IsVisible)
                    {
                        fenster.Close();
                    }
                };
            }

            if (owner != null)
            {
                await fenster.ShowDialog(owner);
            }
            else
            {
                // Without an owner the window is shown non-modally, and the Closed event completes
                // the task, so the caller still waits until it closes.
                var tcs = new TaskCompletionSource();
                fenster.Closed += (_, _) => tcs.TrySetResult();
                fenster.Show();
                await tcs.Task;
            }

            // A cancelled dialog yields null even when a row was selected.
            return fenster.ergebnis ? fenster.returnValue : null;
        }

        /// <summary>
        /// The result flag is stored before Close because Closing and the awaiting caller read the
        /// state afterwards.
        /// </summary>
        private void Beenden(bool ok)
        {
            ergebnis = ok;
            Close();
        }


        private TabControl? Reiter => this.FindControl<TabControl>("tctlGlobal");
        private TabItem? TabNeu => this.FindControl<TabItem>("tabNewArticle");
        private DataGrid? Tabelle => this.FindControl<DataGrid>("dbgrdArticleAvailable");

        public bool NeuerArtikelAktiv => Reiter!.SelectedItem == TabNeu;


        private List<DrinkArticle> GetDrinkArtikels()
        {
            // A copy is made so that RemoveAll never changes the caller's list; e.g. source [A, B,
            // C] with exclusion [B] gives [A, C].
            List<DrinkArticle> ergebnis = [.. (drinkArticles ?? drinkArticlesCtl.GetReservoir().GetSmartProducts<DrinkArticle>())];
            if (excludeDrinkArticles != null)
            {
                ergebnis.RemoveAll(x => excludeDrinkArticles.Contains(x));
            }

            return ergebnis;
        }

        private List<DrinkArticle> FilteredList(List<DrinkArticle> liste)
        {
            // Case-insensitive substring match; an empty filter matches every non-null name and
            // every real PLU.
            string such = (parm.ActiveFilterText ?? "").ToLower();
            // In only-unused mode, only types NOT_ASSIGNED and DEFAULT pass, and the text match
            // must also succeed.
            return parm.ShowOnlyUnusedArticle
                ? liste.Where(x => x.Type is DrinkArticleTypeEnum.NOT_ASSIGNED or DrinkArticleTypeEnum.DEFAULT && Such(x)).ToList()
                : liste.Where(x => x != null && Such(x)).ToList();

            bool Such(DrinkArticle x)
            {
                if ((x.Name?.ToLower().Contains(such) ?? false) ||
                    (x.ShortName1?.ToLower().Contains(such) ?? false) ||
                    (x.ShortName2?.ToLower().Contains(such) ?? false))
                {
                    return true;
                }

                // int.MinValue marks a missing PLU and never matches; PLU 1234 matches the filter
                // "23".
                return x.Plu != int.MinValue && x.Plu.ToString().Contains(such);
            }
        }
        private void FillGrid()
        {
            Tabelle!.ItemsSource = FilteredList(GetDrinkArtikels()).Select(a => new ArtikelZeile(a)).ToList();
        }

        public int AnzahlZeilen => (Tabelle!.ItemsSource as List<ArtikelZeile>)?.Count ?? 0;


        /// <summary>
        /// When only unused articles are wanted, none match and the new-article tab exists, it
        /// opens directly on that tab; otherwise it restores the last tab, index 1 being the
        /// new-article tab.
        /// </summary>
        private void Laden()
        {
            Tabelle!.Focus();

            if (this.FindControl<CheckBox>("chkbxUnused")!.IsChecked == true && FilteredList(GetDrinkArtikels()).Count == 0
                && UcArtikel != null)
            {
                Reiter!.SelectedItem = TabNeu;
                return;
            }

            Reiter!.SelectedIndex = parm is { TabNewArticleSelected: true, } && UcArtikel != null ? 1 : 0;
        }
        private void Schliessen()
        {
            // Recorded only when new articles are supported, so a hidden tab is never restored.
            parm.TabNewArticleSelected = parm.SupportNewArticle && NeuerArtikelAktiv;
            parm.ShowOnlyUnusedArticle = this.FindControl<CheckBox>("chkbxUnused")!.IsChecked == true;
        }

        private void Filter_Changed(object? sender, TextChangedEventArgs e)
        {
            if (laden)
            {
                return;
            }

            FilterAnwenden(((TextBox)sender!).Text);
        }

        private void FilterAnwenden(string? text)
        {
            parm.ActiveFilterText = text ?? "";
            FillGrid();
            // The icon shows a clear symbol while text is present, matching what Lupe_Click does.
            this.FindControl<Image>("pbxSerach")!.Source = TaltanorBilder.Hole(string.IsNullOrEmpty(text) ? "Search_16px" : "Search_Cancel_16px");
        }

        private void Filter_KeyDown(object? sender, KeyEventArgs e)
        {
            // Clearing the text refilters through Filter_Changed, and marking the key handled
            // stops the window's cancel shortcut from also closing the dialog.
            if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen))
            {
                ((TextBox)sender!).Text = "";
                e.Handled = true;
            }
        }

        private void Lupe_Click(object? sender, RoutedEventArgs e)
        {
            TextBox textBox = this.FindControl<TextBox>("edtFilter")!;
            // Empty box: focus it; otherwise clear it, which refills the grid through
            // Filter_Changed.
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Focus();
            }
            else
            {
                textBox.Text = "";
            }
        }

        private void Unbenutzt_Changed(object? sender, RoutedEventArgs e)
        {
            if (!laden)
            {
                // Stored in parm first, because FilteredList reads the flag from parm, not from
                // the checkbox.
                parm.ShowOnlyUnusedArticle = ((CheckBox)sender!).IsChecked == true;
                FillGrid();
            }
        }

        private void Reiter_Changed(object? sender, SelectionChangedEventArgs e)
        {
            // The Source check ignores SelectionChanged events that bubble up from inner controls
            // such as the grid.
            if (!laden && e.Source is TabControl && this.FindControl<TextBlock>("lblSave") is { } lblSave)
            {
                // Tab 0 confirms a selection; any other tab saves a new article, so the button
                // text and icon follow.
                bool showSave = Reiter!.SelectedIndex != 0;
                lblSave.Text = showSave ? Ausgabetexte.Save : Ausgabetexte.Select;
                this.FindControl<Image>("imgSave")!.Source = TaltanorBilder.Hole(showSave ? "Save_16px" : "Select_16px");
            }
        }


        private DrinkArticle? AktuelleZeile => (Tabelle!.SelectedItem as ArtikelZeile)?.Artikel;

        /// <summary>
        /// With no row selected the double tap closes the dialog as cancelled.
        /// </summary>
        private void Tabelle_DoubleTapped(object? sender, TappedEventArgs e)
        {
            returnValue = AktuelleZeile;
            parm.TabNewArticleSelected = NeuerArtikelAktiv;
            Beenden(returnValue != null);
        }

        private void Tabelle_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Avalonia.Input.Key.Enter)
            {
                e.Handled = true;
                returnValue = AktuelleZeile;
                Beenden(returnValue != null);
            }
        }


        /// <summary>
        /// The save shortcut takes the same path as the save button.
        /// </summary>
        private async void Fenster_KeyDown(object? sender, KeyEventArgs e)
        {
            if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen))
            {
                e.Handled = true;
                returnValue = null;
                Beenden(false);
            }
            else if (Tastenkuerzel.Passt(e, TastenAktion.Speichern))
            {
                e.Handled = true;
                await SpeichernAsync();
            }
        }

        private async void Speichern_Click(object? sender, RoutedEventArgs e)
        {
            await SpeichernAsync();
        }

        private void Abbrechen_Click(object? sender, RoutedEventArgs e)
        {
            returnValue = null;
            Beenden(false);
        }

        /// <summary>
        /// The window stays open when SaveDataAsync reports failure, so the user can correct the
        /// input.
        /// </summary>
        public async Task SpeichernAsync()
        {
            if (await SaveDataAsync())
            {
                Beenden(true);
            }
        }

        /// <summary>
        /// On the list tab this returns true even with no row selected; the dialog then closes as
        /// confirmed and the caller receives null.
        /// </summary>
        private async Task<bool> SaveDataAsync()
        {
            parm.TabNewArticleSelected = NeuerArtikelAktiv;
            if (NeuerArtikelAktiv)
            {
                DrinkArticle neu = UcArtikel!.GetDrinkArticle();
                if (!await IsNewArticleValidAsync(neu))
                {
                    return false;
                }

                // Inserted before returning, so the caller gets an article that the controller
                // already holds.
                drinkArticlesCtl.Insert(neu);
                returnValue = neu;
            }
            else
            {
                returnValue = AktuelleZeile;
            }

            return true;
        }

        /// <summary>
        /// Checks run in order: validator errors, an existing article with the same PLU, then a
        /// name clash; the first failure shows its message and returns false.
        /// </summary>
        private async Task<bool> IsNewArticleValidAsync(DrinkArticle article)
        {
            TaltanorMessageContainer container = new("Drinkarticle");
            new DrinkArticleValidator().Validate(article, container);
            if (container.HasError())
            {
                _ = await Dialog.ZeigeAsync(container.GetMessageErrorWarning(false), Ausgabetexte.Article, DialogKnoepfe.Ok);
                return false;
            }

            if (drinkArticlesCtl.GetArticleByPlu(article.Plu) != null)
            {
                _ = await Dialog.ZeigeAsync(Ausgabetexte.Error_Plu_AlreadyExist, Ausgabetexte.Article, DialogKnoepfe.Ok);
                return false;
            }

            // The exact, case-sensitive name is compared against every smart product in the
            // reservoir, not just drink articles.
            bool ask = drinkArticlesCtl.GetReservoir().GetSmartProducts().Any(x => x.Name != null && x.Name.Equals(article.Name));
            if (ask)
            {
                // An answer equal to default(DialogErgebnis) lets the save go on; any other answer
                // rejects it.
                ask = await Dialog.ZeigeAsync(Ausgabetexte.AskUniqueArticle, Ausgabetexte.Warning, DialogKnoepfe.JaNein) != default(DialogErgebnis);
            }

            return !ask;
        }


        public void TestFilter(string text)
        {
            // Muting the handler while setting the text applies the filter exactly once, through
            // the direct call below.
            laden = true;
            this.FindControl<TextBox>("edtFilter")!.Text = text;
            laden = false;
            FilterAnwenden(text);
        }

        public void TestUnbenutzt(bool an)
        {
            // Not muted, so Unbenutzt_Changed updates parm and refills the grid.
            this.FindControl<CheckBox>("chkbxUnused")!.IsChecked = an;
        }

        public void TestReiter(int index)
        {
            Reiter!.SelectedIndex = index;
        }

        public void TestZeile(int index)
        {
            Tabelle!.SelectedIndex = index;
        }

        public string TestZustand()
        {
            return
                $"Reiter {Reiter!.SelectedIndex}, Zeilen {AnzahlZeilen}, Haken {this.FindControl<CheckBox>("chkbxUnused")!.IsChecked}, Knopf '{this.FindControl<TextBlock>("lblSave")!.Text}', Auswahl '{AktuelleZeile?.Name}'";
        }

        /// <summary>
        /// Gives the chosen name after a confirmed close, otherwise a fixed cancelled marker.
        /// </summary>
        public string? TestErgebnis => ergebnis ? returnValue?.Name : "(abgebrochen)";

        /// <summary>
        /// Mirrors the double tap but leaves parm's tab flag to Schliessen.
        /// </summary>
        public void TestAuswaehlen()
        {
            returnValue = AktuelleZeile;
            Beenden(returnValue != null);
        }
    }
}
