/*
 * Runs a four-tab wizard over an AssistenceCtl. Each tab loads a question page from the ctl. The
 * page's buttons are listed on the left, and the questions of the selected button appear on the
 * right as text boxes or combo boxes. Edits go back into the question objects through
 * AntwortenSichern on every change and before any move. The three fields _seite, _buttonIndex and
 * _aktReiter are shared between the methods. Weiter validates, then moves to the next button or,
 * through NaechsterReiter, to the next tab; on the last tab CreateConfigPart4 runs and the window
 * closes with _ok set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Components;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    /// <summary>Schrittweiser Dialog zum Anlegen einer neuen Aufgabe.</summary>
    public sealed class FrmAssitence : Window
    {
        /// <summary>
        /// Supplies every question page and builds the final configuration; its FilePath, FileName
        /// and NewVersion answers also give the path for the overwrite check.
        /// </summary>
        private readonly AssistenceCtl _ctl;
        /// <summary>
        /// Receives the current folder text and returns the chosen folder, or null to keep it; when
        /// the callback itself is null, the folder button does nothing.
        /// </summary>
        private readonly Func<string, Task<string?>>? _ordnerWaehlen;

        private readonly TabStrip _reiter;
        private readonly StackPanel _knoepfe;
        private readonly Grid _antworten;
        private readonly TextBlock _beschreibung;

        /// <summary>
        /// Page of the loaded tab; null after a failed load, in which case no buttons or questions
        /// are shown.
        /// </summary>
        private AssitenceQuestionPage? _seite;
        /// <summary>
        /// Position in _seite's button list; it decides the highlighted button, the questions shown
        /// and which questions AntwortenSichern writes to.
        /// </summary>
        private int _buttonIndex;
        /// <summary>
        /// Tab whose page is loaded, as opposed to the tab merely selected; used to ignore repeated
        /// selections and to pick the next tab.
        /// </summary>
        private int _aktReiter = 0;
        /// <summary>
        /// Re-entry guard, set while ReiterGewechselt resets SelectedIndex itself, so the
        /// SelectionChanged that this causes returns at once.
        /// </summary>
        private bool _reiterWechselLaeuft;
        /// <summary>
        /// Set only after CreateConfigPart4 succeeded; ZeigeAsync returns it.
        /// </summary>
        private bool _ok;

        private static readonly IBrush BtnColor = Brushes.LightSteelBlue;
        private static readonly IBrush BtnActiveColor = Brushes.DeepSkyBlue;

        /// <summary>Hook für den Selbsttest.</summary>
        public static Func<FrmAssitence, Task>? Automatik { get; set; }

        /// <summary>Zeigt den Dialog modal; <c>true</c>, wenn die Ctl-Datei geschrieben wurde.</summary>
        public static async Task<bool> ZeigeAsync(AssistenceCtl ctl, Func<string, Task<string?>>? ordnerWaehlen)
        {
            var f = new FrmAssitence(ctl, ordnerWaehlen);
            // The hook is read and cleared, so it drives only this one dialog and not the next one
            // opened.
            var automatik = Automatik;
            Automatik = null;
            if (automatik != null)
                f.Opened += async (_, _) => await automatik(f);
            // The result is read only after this await completes, so it reflects whether the final
            // step succeeded.
            await ImportTabelle.ZeigenAsync(f);
            return f._ok;
        }

        /// <summary>Robustheit: bei mehreren Versionen erscheint die letzte zuerst.</summary>
        private static void VersionenSortieren(AssistenceCtl ctl)
        {
            // Only the first question of NewVersion is sorted; a null anywhere along the chain, or
            // fewer than two answers, leaves everything unchanged.
            var frage = ctl?.NewVersion?.AssitenceQuestions?.FirstOrDefault();
            var antworten = frage?.AvailableAnswers;
            if (antworten == null || antworten.Count <= 1) return;
            // The comparison is by text, not by number: "1.10", "2.0" and "1.2" become "2.0",
            // "1.2", "1.10", because at the third character '2' sorts above '1'.
            var neu = antworten.OrderByDescending(v => v, StringComparer.OrdinalIgnoreCase).ToList();
            // The same list instance is refilled rather than replaced, and the first entry becomes
            // the default answer.
            antworten.Clear();
            antworten.AddRange(neu);
            frage!.SetDefault(antworten[0]);
        }

        private FrmAssitence(AssistenceCtl ctl, Func<string, Task<string?>>? ordnerWaehlen)
        {
            _ctl = ctl;
            _ordnerWaehlen = ordnerWaehlen;
            // Runs before any page is built, so the version combo box already shows the sorted
            // order.
            VersionenSortieren(ctl);

            Title = nameof(FrmAssitence);
            Width = 1416;
            Height = 431;
            FontSize = Farbschemata.HauptGroesse;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            Background = new SolidColorBrush(Color.FromRgb(0xf0, 0xf0, 0xf0));

            // Reiter (oben)
            _reiter = new TabStrip
            {
                ItemsSource = new[]
                {
                    Ausgabetexte.Hardwareversion,
                    Ausgabetexte.Count,
                    V2Texte.DL_ModuleOderDisplay,
                    Ausgabetexte.BaseSettings
                },
                SelectedIndex = 0,
                Height = 25,
                Margin = new Thickness(3, 0)
            };
            // Applies only to the tab items: a smaller font, no minimum height and narrow padding
            // let the labels fit the 25 px strip.
            _reiter.Styles.Add(new Avalonia.Styling.Style(x => Avalonia.Styling.Selectors.OfType<TabStripItem>(x))
            {
                Setters =
                {
                    new Avalonia.Styling.Setter(TemplatedControl.FontSizeProperty, 11.0),
                    new Avalonia.Styling.Setter(Layoutable.MinHeightProperty, 0.0),
                    new Avalonia.Styling.Setter(TemplatedControl.PaddingProperty, new Thickness(8, 2))
                }
            });
            // Every selection change goes through ReiterGewechselt, whether made by the user, by
            // NaechsterReiter or by the Reiter test hook.
            _reiter.SelectionChanged += async (_, _) => await ReiterGewechselt();

            // Linke Spalte: Fragen-Knöpfe (Scrollend)
            _knoepfe = new StackPanel { Margin = new Thickness(5, 25, 25, 0) };
            var linkeSpalte = new Border
            {
                Width = 463,
                Background = Brushes.SteelBlue,
                Child = new ScrollViewer { Content = _knoepfe }
            };

            // Rechte Spalte: Beschreibung + Antworten
            _beschreibung = new TextBlock { FontSize = 13, VerticalAlignment = VerticalAlignment.Center };
            // Columns: labels (Auto), inputs (*), the folder button in the 271 px column 2, and a
            // 40 px margin column; the description spans all four.
            _antworten = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,271,40"),
                Margin = new Thickness(18, 59, 24, 0),
                VerticalAlignment = VerticalAlignment.Top
            };
            var rechteSpalte = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(0x99, 0xb4, 0xd1)),
                Child = _antworten
            };

            // Button-Leiste unten
            var zurueck = ImportTabelle.Knopf(Ausgabetexte.Prev, "Back_32px", 101, 47, 32);
            var weiter = ImportTabelle.Knopf(Ausgabetexte.Next, "Next_32px", 96, 47, 32);
            var speichern = ImportTabelle.Knopf(Ausgabetexte.Save, "Save_On_32px", 112, 47, 32);
            zurueck.Click += (_, _) => Zurueck();
            weiter.Click += async (_, _) => await Weiter();
            speichern.Click += async (_, _) => await Speichern();

            var leiste = new DockPanel { Height = 57, Margin = new Thickness(3, 0, 3, 3), LastChildFill = false };
            // All three buttons get a shared margin first; the outer two are then given 5 px at
            // the window edge.
            zurueck.Margin = weiter.Margin = speichern.Margin = new Thickness(0, 5);
            zurueck.Margin = new Thickness(5, 5, 0, 5);
            speichern.Margin = new Thickness(0, 5, 5, 5);
            // Because LastChildFill is false, the right-docked save button stays at its own width
            // instead of filling the bar.
            DockPanel.SetDock(zurueck, Dock.Left);
            DockPanel.SetDock(weiter, Dock.Left);
            DockPanel.SetDock(speichern, Dock.Right);
            leiste.Children.Add(zurueck);
            leiste.Children.Add(weiter);
            leiste.Children.Add(speichern);

            var mitte = new DockPanel { Margin = new Thickness(3, 0) };
            DockPanel.SetDock(linkeSpalte, Dock.Left);
            mitte.Children.Add(linkeSpalte);
            mitte.Children.Add(rechteSpalte);

            var haupt = new DockPanel();
            DockPanel.SetDock(_reiter, Dock.Top);
            DockPanel.SetDock(leiste, Dock.Bottom);
            // The tab strip and button bar are added before the middle panel, so the middle panel,
            // as the last child, fills the remaining space.
            haupt.Children.Add(_reiter);
            haupt.Children.Add(leiste);
            haupt.Children.Add(mitte);
            Content = haupt;

            // Tastenkürzel für Weiter/Zurück
            AddHandler(KeyDownEvent, async (_, e) =>
            {
                // The handler is registered for the tunnel phase, so the window sees the key
                // before the focused text box or combo box does; Handled keeps the key from
                // reaching that control.
                if (Tastenkuerzel.Passt(e, TastenAktion.AssistentWeiter))
                {
                    e.Handled = true;
                    await Weiter();
                }
                else if (Tastenkuerzel.Passt(e, TastenAktion.AssistentZurueck))
                {
                    e.Handled = true;
                    Zurueck();
                }
            }, RoutingStrategies.Tunnel);

            // Page 1 is loaded directly because SelectedIndex 0 already equals _aktReiter, so
            // ReiterGewechselt would return without loading anything.
            _seite = _ctl.GetAssitenceQuestionsPage1();
            Opened += (_, _) => KnopfGeklickt();
        }

        private void KnoepfeAnzeigen()
        {
            // The column is rebuilt completely each time, so the answer texts and the highlight
            // match the current state.
            _knoepfe.Children.Clear();
            if (_seite == null) return;
            for (var i = 0; i < _seite.AssistenceQuestionButtons.Count; i++)
            {
                // A per-iteration copy of i, so each button's click handler keeps its own index.
                var index = i;
                var b = _seite.AssistenceQuestionButtons[i];
                var zeile = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
                zeile.Children.Add(new TextBlock
                {
                    Text = b.ButtonLeftText,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(3, 0)
                });
                var rechts = new TextBlock
                {
                    Text = b.AssitenceQuestions[0].GetAnswer(),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(3, 0)
                };
                Grid.SetColumn(rechts, 1);
                zeile.Children.Add(rechts);

                var knopf = new Border
                {
                    Height = 50,
                    Margin = new Thickness(0, 0, 0, 5),
                    BorderBrush = Brushes.Black,
                    BorderThickness = new Thickness(1),
                    Background = i == _buttonIndex ? BtnActiveColor : BtnColor,
                    Child = zeile,
                    Cursor = new Cursor(StandardCursorType.Hand)
                };
                knopf.PointerPressed += (_, _) =>
                {
                    // The inputs must be saved before _buttonIndex changes, because
                    // AntwortenSichern maps the visible inputs onto the questions of the button at
                    // _buttonIndex.
                    AntwortenSichern();
                    _buttonIndex = index;
                    KnopfGeklickt();
                };
                _knoepfe.Children.Add(knopf);
            }
        }

        private void KnopfGeklickt()
        {
            KnoepfeAnzeigen();
            FragenAnzeigen();
        }

        private void FragenAnzeigen()
        {
            _antworten.Children.Clear();
            _antworten.RowDefinitions.Clear();
            // Row 0 (40 px) holds the description; the question rows are appended after it.
            _antworten.RowDefinitions.Add(new RowDefinition(new GridLength(40)));
            _beschreibung.Text = "";
            _antworten.Children.Add(_beschreibung);
            Grid.SetColumnSpan(_beschreibung, 4);
            // Cleared so that the folder button only ever targets a text box on the page now being
            // shown.
            _verzeichnis = null;
            // With no page, or an index past the last button, only the empty description row
            // remains.
            if (_seite == null || _buttonIndex >= _seite.AssistenceQuestionButtons.Count) return;

            var b = _seite.AssistenceQuestionButtons[_buttonIndex];
            _beschreibung.Text = b.DescriptionR;
            Control? ersteEingabe = null;

            var zeile = 0;
            foreach (var frage in b.AssitenceQuestions)
            {
                // The row counter is incremented before use, so the questions fill rows 1 to n and
                // row 0 stays with the description.
                zeile++;
                _antworten.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                var label = new TextBlock
                {
                    Text = frage.Question,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(3, 3, 6, 3)
                };
                Grid.SetRow(label, zeile);
                _antworten.Children.Add(label);

                Control eingabe;
                if (frage.QuestionType == QuestionType.SELECTION)
                {
                    var combo = new ComboBox
                    {
                        ItemsSource = frage.AvailableAnswers.ToList(),
                        SelectedItem = frage.GetAnswer(),
                        Height = 21,
                        MinHeight = 0,
                        Padding = new Thickness(4, 0),
                        FontSize = Farbschemata.HauptGroesse,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        Margin = new Thickness(3)
                    };
                    // Every new selection is written back at once.
                    combo.SelectionChanged += (_, _) => AntwortenSichern();
                    eingabe = combo;
                }
                else
                {
                    var text = new TextBox
                    {
                        Text = frage.GetAnswer(),
                        Height = 20,
                        MinHeight = 0,
                        Padding = new Thickness(3, 1),
                        FontSize = Farbschemata.HauptGroesse,
                        Margin = new Thickness(3)
                    };
                    // The handler is attached after the initial Text is set, so only real edits
                    // save; a folder picked through OrdnerWaehlen also arrives here.
                    text.TextChanged += (_, _) => AntwortenSichern();
                    eingabe = text;
                    // Only the question whose text equals the FilePath label gets the folder
                    // button.
                    if (frage.Question == Ausgabetexte.FilePath)
                    {
                        _verzeichnis = text;
                        var knopf = new Button
                        {
                            Width = 34,
                            Height = 25,
                            MinHeight = 0,
                            Padding = new Thickness(0),
                            Margin = new Thickness(3, 0),
                            HorizontalAlignment = HorizontalAlignment.Left,
                            Background = new SolidColorBrush(Color.FromRgb(0xe3, 0xe3, 0xe3)),
                            Content = new Image
                            {
                                Width = 16,
                                Height = 16,
                                Source = TaltanorBilder.Hole("Folder_16px")
                            }
                        };
                        knopf.Click += async (_, _) => await OrdnerWaehlen();
                        Grid.SetRow(knopf, zeile);
                        Grid.SetColumn(knopf, 2);
                        _antworten.Children.Add(knopf);
                    }
                }
                // The Tag is the 1-based question position; AntwortenSichern uses Tag − 1 as the
                // list index and TestAntwort takes the same number. Labels and the folder button
                // carry no int Tag and are skipped.
                eingabe.Tag = zeile;
                Grid.SetRow(eingabe, zeile);
                Grid.SetColumn(eingabe, 1);
                _antworten.Children.Add(eingabe);
                // Remembers the first input so keyboard focus starts there.
                ersteEingabe ??= eingabe;
            }
            ersteEingabe?.Focus();
        }

        /// <summary>Schreibt die Eingaben der aktuellen Knopf-Seite in die Frage-Objekte zurück.</summary>
        private void AntwortenSichern()
        {
            // Does nothing when there is no page or the index is outside the button list.
            if (_seite == null || _buttonIndex < 0 || _buttonIndex >= _seite.AssistenceQuestionButtons.Count) return;
            var b = _seite.AssistenceQuestionButtons[_buttonIndex];
            foreach (var eingabe in _antworten.Children.OfType<Control>().Where(c => c.Tag is int))
            {
                // Example: the input tagged 2 belongs to AssitenceQuestions[1].
                var frage = b.AssitenceQuestions[(int)eingabe.Tag! - 1];
                if (eingabe is TextBox t) frage.SetAnswer(t.Text ?? "");
                else if (eingabe is ComboBox c && c.SelectedItem != null) frage.SetAnswer(c.SelectedItem.ToString()!);
            }
        }

        public async Task Weiter()
        {
            if (_seite == null) return;
            var b = _seite.AssistenceQuestionButtons[_buttonIndex];
            AntwortenSichern();
            // Only the button's first question is checked; when the check fails, the wizard stays
            // on the current button.
            if (!await DataValid(b.AssitenceQuestions[0])) return;

            // Moves to the next button while one remains; after the last button it moves to the
            // next tab instead.
            if (_buttonIndex < _seite.AssistenceQuestionButtons.Count - 1)
            {
                _buttonIndex++;
                KnopfGeklickt();
            }
            else
            {
                AntwortenSichern();
                await NaechsterReiter();
            }
        }

        public void Zurueck()
        {
            AntwortenSichern();
            // At the first button nothing happens; going back never crosses into the previous tab.
            if (_buttonIndex > 0)
            {
                _buttonIndex--;
                KnopfGeklickt();
            }
        }

        public async Task Speichern()
        {
            // Unlike Weiter, no validation is done; the answers are saved and the next tab, or on
            // the last tab the finish, follows.
            AntwortenSichern();
            await NaechsterReiter();
        }

        private async Task<bool> DataValid(AssitenceQuestion frage)
        {
            if (!frage.DataValid())
            {
                // The question supplies its own message text.
                await Dialog.ZeigeAsync(frage.GetTaltanorMessage().MessageText, "", DialogKnoepfe.Ok);
                return false;
            }
            if (frage.Question.Equals(Ausgabetexte.FileName))
            {
                // Example: folder "C:\A" and name "x" combine to "C:\A\x", and then the extension
                // is set from the chosen version.
                var pfad = FileUtilities.SetTaltanorExtension(
                    Path.Combine(_ctl.FilePath.GetAnswerString(), _ctl.FileName.GetAnswerString()),
                    _ctl.NewVersion.GetAnswerString());
                if (File.Exists(pfad))
                {
                    var antwort = await Dialog.ZeigeAsync(
                        Ausgabetexte.AskFileReplace.Replace("{0}", Path.GetFileName(pfad)),
                        Ausgabetexte.Question, DialogKnoepfe.JaNein);
                    // Answering No keeps the user on the same button.
                    return antwort == DialogErgebnis.Ja;
                }
            }
            return true;
        }

        private async Task NaechsterReiter()
        {
            // Tab order: 0 → 1, 1 → 2 when page 3 exists and otherwise 3, 2 → 3, and 3 finishes.
            // Setting SelectedIndex hands over to ReiterGewechselt, which may still refuse the
            // change.
            switch (_aktReiter)
            {
                case 0:
                    _reiter.SelectedIndex = 1;
                    break;
                case 1:
                    _reiter.SelectedIndex = _ctl.GetAssitenceQuestionsPage3() != null ? 2 : 3;
                    break;
                case 2:
                    _reiter.SelectedIndex = 3;
                    break;
                case 3:
                    try
                    {
                        // On failure the error is logged and shown, the window stays open and _ok
                        // stays false.
                        _ctl.CreateConfigPart4();
                    }
                    catch (Exception e)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR, e.ToString());
                        await Dialog.ZeigeAsync(e.Message, Ausgabetexte.Error, DialogKnoepfe.Ok);
                        return;
                    }
                    _ok = true;
                    Close();
                    break;
            }
        }

        /// <summary>Selbsttest: wählt einen Reiter (bricht bei
        /// fehlendem Dateinamen ab, siehe <see cref="ReiterGewechselt"/>).</summary>
        public void Reiter(int index) => _reiter.SelectedIndex = index;

        private async Task ReiterGewechselt()
        {
            // Ignores re-entry during a reset, a selection of the tab already loaded, and a
            // cleared selection (−1).
            if (_reiterWechselLaeuft || _reiter.SelectedIndex == _aktReiter || _reiter.SelectedIndex < 0) return;
            // Every tab except the first needs a file name first; otherwise the selection is set
            // back under the guard and a warning is shown.
            if (_reiter.SelectedIndex != 0 && !_ctl.HasFileName())
            {
                _reiterWechselLaeuft = true;
                _reiter.SelectedIndex = _aktReiter;
                _reiterWechselLaeuft = false;
                await Dialog.ZeigeAsync(V2Texte.DL_ReiterNochNichtErlaubt, Ausgabetexte.ServertyEnum_WARNING, DialogKnoepfe.Ok);
                return;
            }
            _aktReiter = _reiter.SelectedIndex;
            // A new tab always starts at its first button.
            _buttonIndex = 0;
            try
            {
                // The default arm loads page 4 for index 3.
                _seite = _aktReiter switch
                {
                    0 => _ctl.GetAssitenceQuestionsPage1(),
                    1 => _ctl.GetAssitenceQuestionsPage2(),
                    2 => _ctl.GetAssitenceQuestionsPage3(),
                    _ => _ctl.GetAssitenceQuestionPage4()
                };
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(MessageType.ERROR, e.ToString());
                // After a failed load the page becomes null, so the tab shows empty columns rather
                // than stale questions.
                _seite = null;
                await Dialog.ZeigeAsync(e.Message, Ausgabetexte.Error, DialogKnoepfe.Ok);
            }
            // The UI is rebuilt even after a failure, which clears the previous page's inputs.
            KnopfGeklickt();
        }

        /// <summary>
        /// Text box of the FilePath question on the current button, or null when that button has
        /// none.
        /// </summary>
        private TextBox? _verzeichnis;
        private async Task OrdnerWaehlen()
        {
            if (_ordnerWaehlen == null || _verzeichnis == null) return;
            // The current text is passed to the picker as the starting folder.
            var pfad = await _ordnerWaehlen(_verzeichnis.Text!);
            // A null result (cancelled) leaves the text unchanged.
            if (pfad != null) _verzeichnis.Text = pfad;
        }

        /// <summary>Zustand für den Selbsttest: aktiver Reiter, markierter Knopf und die sichtbaren Eingaben.</summary>
        public string TestZustand()
        {
            // One entry per button, marked with "*" when it is active; for example, the active
            // button "A" with answer "1" gives "*A=1".
            var knoepfe = Enumerable.Range(0, _seite?.AssistenceQuestionButtons.Count ?? 0)
                .Select(i => (i == _buttonIndex ? "*" : "") + _seite!.AssistenceQuestionButtons[i].ButtonLeftText + "=" +
                             _seite.AssistenceQuestionButtons[i].AssitenceQuestions[0].GetAnswer());
            // Only tagged inputs are listed: a combo box as "[item|item]→selected", a text box as
            // its text.
            var eingaben = _antworten.Children.OfType<Control>()
                .Where(c => c.Tag is int)
                .Select(c => c is ComboBox combo
                    ? "[" + string.Join("|", combo.Items.Cast<object>()) + "]→" + combo.SelectedItem
                    : (c as TextBox)?.Text);
            return $"Reiter {_aktReiter} '{_reiter.SelectedItem}' Knöpfe [{string.Join(", ", knoepfe)}] Beschreibung '{_beschreibung.Text}' Eingaben [{string.Join(", ", eingaben)}]";
        }

        /// <summary>Eingabe belegen (Frage-Nummer = Position im Knopf).</summary>
        public void TestAntwort(int nr, string text)
        {
            // nr is the Tag value, that is, the 1-based question row.
            var eingabe = _antworten.Children.OfType<Control>().FirstOrDefault(c => c.Tag is int i && i == nr);
            // A combo box is matched by the items' ToString; with no match, the selection becomes
            // null.
            if (eingabe is TextBox t) t.Text = text;
            else if (eingabe is ComboBox c) c.SelectedItem = c.Items.Cast<object>().FirstOrDefault(x => x.ToString() == text);
        }

        public void TestKnopf(int index)
        {
            // Does the same as a click on a button in the left column.
            AntwortenSichern();
            _buttonIndex = index;
            KnopfGeklickt();
        }
    }
}
