/*
 * Builds and runs the colour-scheme editor window: a scheme picker with create, rename, delete and
 * restore, a list of areas, the style controls for the chosen area, and a live preview. Every edit
 * flows from a control event through Aendern into the BereichStil of the selected scheme and area.
 * VorschauAktualisieren then copies that scheme's resources into the preview, whose controls are
 * bound to those resource keys. The _fuellt flag is raised whenever the code itself loads values
 * into controls, so those loads are not written back as edits. Speichern completes and stores the
 * whole list and applies the chosen scheme; if the window closes without it, the scheme captured
 * at opening is applied again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using ObsaTra.Desktop.Masken.Schema;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    /// <summary>
    /// Der Dialog für die Farbschemata: oben die Auswahl des Schemas mit Anlegen,
    /// Umbenennen, Löschen und Wiederherstellen, links die Bereiche, in der Mitte
    /// Schrift, Größe, Hintergrund, Textfarbe und Zusatzfarbe des gewählten Bereichs,
    /// rechts die Vorschau. Änderungen wirken sofort in der Vorschau; wird ohne
    /// Speichern geschlossen, gilt wieder das vorige Schema.
    /// </summary>
    public sealed class FrmFarbschema
    {
        /// <summary>
        /// Wird beim Öffnen des nächsten Dialogs einmal mit diesem aufgerufen
        /// (automatisierte Abläufe).
        /// </summary>
        public static Func<FrmFarbschema, Task> Automatik { get; set; }

        /// <summary>Die Bereiche mit ihren Anzeigenamen.</summary>
        public static (SchemaBereich Bereich, string Text)[] BereichTexte =>
        [
            (SchemaBereich.Baum, Ausgabetexte.MenuTree),
            (SchemaBereich.Ribbon, V2Texte.FS_BereichRibbon),
            (SchemaBereich.Kacheln, V2Texte.FS_BereichKacheln),
            (SchemaBereich.Haupt, V2Texte.FS_BereichHaupt),
            (SchemaBereich.Kopf, V2Texte.FS_BereichKopf),
            (SchemaBereich.Fuss, V2Texte.FS_BereichFuss)
        ];

        /// <summary>
        /// Entry 0 of the font list. It stands for "no font set": selecting it writes an empty
        /// Schriftart, and an empty or unknown Schriftart selects it again.
        /// </summary>
        private static string Programmschrift => V2Texte.FS_Programmschrift;

        /// <summary>
        /// The active scheme as it was when the dialog opened, obtained through Kopie(null). The
        /// Closed handler applies it again unless Speichern ran.
        /// </summary>
        private readonly Farbschema _vorher;
        /// <summary>
        /// Set by Speichern. Once it is set, closing the window no longer restores _vorher, even if
        /// more edits follow an Übernehmen.
        /// </summary>
        private bool _gespeichert;
        /// <summary>
        /// True while the code fills controls itself. The selection and value handlers check it and
        /// do nothing, so loading a style does not write the loaded values straight back or
        /// re-enter BereichAnzeigen.
        /// </summary>
        private bool _fuellt;

        public Window Fenster { get; }
        public List<Farbschema> Liste { get; }
        public ComboBox CmbSchema { get; } = new()
        {
            Width = 220,
            Height = 24,
            MinHeight = 0,
            Padding = new Thickness(4, 0)
        };
        public ListBox LstBereiche { get; } = new() { Width = 190 };
        public ComboBox CmbSchrift { get; } = new()
        {
            Width = 230,
            Height = 24,
            MinHeight = 0,
            Padding = new Thickness(4, 0)
        };
        public NumericUpDown NumGroesse { get; } = new()
        {
            Width = 120,
            Height = 26,
            MinHeight = 0,
            Increment = 0.25m,
            FormatString = "0.##"
        };
        public ColorPicker FarbeHintergrund { get; } = NeuerFarbwaehler();
        public ColorPicker FarbeText { get; } = NeuerFarbwaehler();
        public ColorPicker FarbeZusatz { get; } = NeuerFarbwaehler();
        public TextBlock LblZusatz { get; } = new() { VerticalAlignment = VerticalAlignment.Center };
        public TextBlock LblGrenzen { get; } = new()
        {
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = Brushes.DimGray,
            Margin = new Thickness(6, 0, 0, 0)
        };
        public TextBlock LblKontrast { get; } = new()
        {
            TextWrapping = TextWrapping.Wrap,
            Foreground = Brushes.DarkRed,
            Margin = new Thickness(0, 8, 0, 0)
        };
        public Avalonia.Controls.Border Vorschau { get; }
        /// <summary>
        /// Kept as fields rather than locals because BereichAnzeigen enables and disables them
        /// depending on whether the selected scheme is a Vorlage.
        /// </summary>
        private readonly Button BtnLoeschen = Knopf(Ausgabetexte.Delete);
        private readonly Button BtnWiederherstellen = Knopf(V2Texte.FS_VorlageWiederherstellen);

        /// <summary>Das Schema des gewählten Eintrags.</summary>
        public Farbschema Schema => Liste[Math.Max(0, CmbSchema.SelectedIndex)];

        /// <summary>Der Bereich des gewählten Eintrags.</summary>
        public SchemaBereich Bereich => BereichTexte[Math.Max(0, LstBereiche.SelectedIndex)].Bereich;

        /// <summary>
        /// Loads the list and captures the active scheme first, because both the layout code and
        /// the initial selection below rely on Liste and _vorher. Event handlers are attached
        /// before the first fill, which is why that fill runs inside the _fuellt guard.
        /// </summary>
        private FrmFarbschema()
        {
            Liste = Farbschemata.Laden();
            _vorher = Farbschemata.Aktiv.Kopie(null);
            Fenster = new Window
            {
                Title = Ausgabetexte.MN_mniOptionenKeyLayout,
                Width = 1060,
                Height = 560,
                CanResize = false,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                FontSize = 12,
                Background = new SolidColorBrush(Color.FromRgb(0xF0, 0xF0, 0xF0))
            };

            // Oben: die Schemaauswahl und ihre Knöpfe.
            var oben = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(10), Spacing = 6 };
            oben.Children.Add(new TextBlock
            {
                Text = V2Texte.FS_Schema,
                VerticalAlignment = VerticalAlignment.Center,
                Width = 60
            });
            oben.Children.Add(CmbSchema);
            var btnNeu = Knopf(V2Texte.FS_AlsNeuSpeichern);
            var btnUmbenennen = Knopf(V2Texte.FS_UmbenennenKnopf);
            oben.Children.Add(btnNeu);
            oben.Children.Add(btnUmbenennen);
            oben.Children.Add(BtnLoeschen);
            oben.Children.Add(BtnWiederherstellen);
            btnNeu.Click += async (_, _) => await NeuAsync(null);
            btnUmbenennen.Click += async (_, _) => await UmbenennenAsync(null);
            BtnLoeschen.Click += async (_, _) => await LoeschenAsync();
            BtnWiederherstellen.Click += (_, _) => Wiederherstellen();

            // Links: die Liste der Bereiche.
            LstBereiche.ItemsSource = BereichTexte.Select(b => b.Text).ToList();
            var links = new Avalonia.Controls.Border
            {
                Child = LstBereiche,
                Margin = new Thickness(10, 0, 6, 0),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1)
            };

            // Mitte: die Eigenschaften mit der Beschriftung links und den Eingabefeldern rechts.
            CmbSchrift.ItemsSource = new[] { Programmschrift }.Concat(SystemSchriften()).ToList();
            // Rows 0 to 5 hold font, size, background, text colour, extra colour and the "like
            // main window" button. The last star row gives the contrast warning the remaining
            // height. Column 0 is the 110-pixel label column.
            var mitte = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("110,*"),
                RowDefinitions = new RowDefinitions("32,32,40,40,40,32,*"),
                Margin = new Thickness(6, 0, 6, 0),
                Width = 330
            };
            // Puts a label into column 0 and the control into column 1 of row r. Row 4 is wired by
            // hand instead, because its label is LblZusatz, whose text and visibility change per
            // area.
            void Zeile(int r, string text, Control c)
            {
                var lbl = new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center };
                Grid.SetRow(lbl, r);
                Grid.SetRow(c, r);
                Grid.SetColumn(c, 1);
                mitte.Children.Add(lbl);
                mitte.Children.Add(c);
            }
            Zeile(0, V2Texte.FS_Schriftart, CmbSchrift);
            var groesse = new StackPanel { Orientation = Orientation.Horizontal };
            groesse.Children.Add(NumGroesse);
            groesse.Children.Add(new TextBlock
            {
                Text = "pt",
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, 0)
            });
            groesse.Children.Add(LblGrenzen);
            Zeile(1, Ausgabetexte.Size, groesse);
            Zeile(2, V2Texte.FS_Hintergrund, FarbeHintergrund);
            Zeile(3, V2Texte.FS_Textfarbe, FarbeText);
            Grid.SetRow(LblZusatz, 4);
            Grid.SetRow(FarbeZusatz, 4);
            Grid.SetColumn(FarbeZusatz, 1);
            mitte.Children.Add(LblZusatz);
            mitte.Children.Add(FarbeZusatz);
            var btnHaupt = Knopf(V2Texte.FS_WieHauptfenster);
            ToolTip.SetTip(btnHaupt, V2Texte.FS_WieHauptfensterTipp);
            btnHaupt.Click += (_, _) => WieHauptfenster();
            Grid.SetRow(btnHaupt, 5);
            Grid.SetColumn(btnHaupt, 1);
            mitte.Children.Add(btnHaupt);
            Grid.SetRow(LblKontrast, 6);
            Grid.SetColumnSpan(LblKontrast, 2);
            mitte.Children.Add(LblKontrast);

            // Rechts: die Vorschau.
            Vorschau = VorschauBauen();
            var rechts = new StackPanel { Margin = new Thickness(6, 0, 10, 0) };
            rechts.Children.Add(new TextBlock
            {
                Text = V2Texte.FS_Vorschau,
                FontWeight = FontWeight.Bold,
                Margin = new Thickness(0, 0, 0, 4)
            });
            rechts.Children.Add(Vorschau);

            var inhalt = new DockPanel();
            DockPanel.SetDock(links, Dock.Left);
            DockPanel.SetDock(mitte, Dock.Left);
            inhalt.Children.Add(links);
            inhalt.Children.Add(mitte);
            inhalt.Children.Add(rechts);

            // Unten: Speichern, Übernehmen, Abbrechen.
            var unten = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(10),
                Spacing = 6,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            var btnOk = Knopf(Ausgabetexte.Save);
            var btnUebernehmen = Knopf(V2Texte.FS_Uebernehmen);
            var btnAbbruch = Knopf(Ausgabetexte.Cancel);
            btnOk.Click += (_, _) =>
            {
                Speichern();
                Fenster.Close();
            };
            btnUebernehmen.Click += (_, _) => Speichern();
            btnAbbruch.Click += (_, _) => Fenster.Close();
            unten.Children.Add(btnOk);
            unten.Children.Add(btnUebernehmen);
            unten.Children.Add(btnAbbruch);

            var wurzel = new DockPanel();
            DockPanel.SetDock(oben, Dock.Top);
            DockPanel.SetDock(unten, Dock.Bottom);
            wurzel.Children.Add(oben);
            wurzel.Children.Add(unten);
            wurzel.Children.Add(inhalt);
            Fenster.Content = wurzel;

            // Ereignisse.
            CmbSchema.SelectionChanged += (_, _) =>
            {
                if (!_fuellt)
                    BereichAnzeigen();
            };
            LstBereiche.SelectionChanged += (_, _) =>
            {
                if (!_fuellt)
                    BereichAnzeigen();
            };
            // Index 0 (Programmschrift) and index -1 (no selection) both store an empty
            // Schriftart. Any other index stores the font family name.
            CmbSchrift.SelectionChanged += (_, _) => Aendern(st => st.Schriftart =
                CmbSchrift.SelectedIndex <= 0 ? "" : CmbSchrift.SelectedItem as string);
            // A cleared NumericUpDown yields a null Value, and in that case the previous size is
            // kept.
            NumGroesse.ValueChanged += (_, _) => Aendern(st => st.Groesse = (double?)NumGroesse.Value ?? st.Groesse);
            FarbeHintergrund.ColorChanged += (_, _) => Aendern(st =>
                st.Hintergrund = Farbschemata.Hex(FarbeHintergrund.Color));
            FarbeText.ColorChanged += (_, _) =>
                Aendern(st => st.Text = Farbschemata.Hex(FarbeText.Color));
            // The one extra-colour picker serves two properties. It writes the tile colour for
            // Kacheln and the zebra stripe for Haupt, and changes it reports for any other area
            // are ignored.
            FarbeZusatz.ColorChanged += (_, _) => Aendern(st =>
            {
                if (Bereich == SchemaBereich.Kacheln)
                    st.Kachelfarbe = Farbschemata.Hex(FarbeZusatz.Color);
                else if (Bereich == SchemaBereich.Haupt)
                    st.Zebrastreifen = Farbschemata.Hex(FarbeZusatz.Color);
            });
            // The cancel shortcut closes the window the same way as the cancel button, so the
            // Closed handler below decides whether _vorher is restored.
            Fenster.KeyDown += (_, e) =>
            {
                if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen))
                {
                    e.Handled = true;
                    Fenster.Close();
                }
            };
            // Ohne Speichern zählt das vorige Schema.
            Fenster.Closed += (_, _) =>
            {
                // Only Speichern sets _gespeichert. Closing via cancel, the shortcut or the title
                // bar therefore reapplies the scheme from opening time.
                if (!_gespeichert)
                    Farbschemata.Anwenden(_vorher);
            };

            // The initial fill runs under the guard, and BereichAnzeigen is then called once
            // explicitly. If _vorher's name is no longer in the list, FindIndex returns -1 and
            // Math.Max selects the first scheme.
            _fuellt = true;
            CmbSchema.ItemsSource = Liste.Select(s => s.Name).ToList();
            CmbSchema.SelectedIndex = Math.Max(0, Liste.FindIndex(s => s.Name == _vorher.Name));
            LstBereiche.SelectedIndex = 0;
            _fuellt = false;
            BereichAnzeigen();
        }

        /// <summary>
        /// Zeigt den Dialog modal über dem aktiven Fenster oder, wenn es keines gibt,
        /// als eigenes Fenster und wartet auf sein Schließen.
        /// </summary>
        public static async Task ZeigeAsync()
        {
            // The instance is built before Automatik is read, so the constructor's initial fill
            // has already run when the automation gets the dialog.
            var f = new FrmFarbschema();
            // Automatik is read into a local and cleared, so it fires for exactly one dialog. It
            // runs on Opened, when the window exists and its controls can be driven.
            var auto = Automatik;
            if (auto != null)
            {
                Automatik = null;
                f.Fenster.Opened += async (_, _) => await auto(f);
            }
            // With an owner, ShowDialog makes the dialog modal and completes on close. Without
            // one, the window is shown normally, and a TaskCompletionSource completed from Closed
            // provides the same wait.
            var owner = ConfirmationForm.AktivesFenster();
            if (owner != null)
                await f.Fenster.ShowDialog(owner);
            else
            {
                var fertig = new TaskCompletionSource();
                f.Fenster.Closed += (_, _) => fertig.TrySetResult();
                f.Fenster.Show();
                await fertig.Task;
            }
        }

        /// <summary>
        /// Zeigt den Stil des gewählten Bereichs: Schrift, Größe, Farben und die
        /// Freigabe der Knöpfe.
        /// </summary>
        private void BereichAnzeigen()
        {
            // The style object is read before the guard goes up. All control assignments below
            // happen with _fuellt set, so their change events do not reach Aendern.
            var st = Schema[Bereich];
            _fuellt = true;
            try
            {
                // Eine unbekannte Schriftart gilt wie die Standardschrift.
                int m = string.IsNullOrEmpty(st.Schriftart)
                    ? 0
                    : ((List<string>)CmbSchrift.ItemsSource).FindIndex(n =>
                        string.Equals(n, st.Schriftart, StringComparison.OrdinalIgnoreCase));
                CmbSchrift.SelectedIndex = Math.Max(0, m);

                // Die Grenzen des Bereichs; ohne Größe gilt das Kleinste.
                var (klein, gross) = Farbschemata.Grenzen(Bereich);
                // The bounds are applied before the value, so the value is checked against the
                // current area's range. A null Groesse shows the minimum. For example, bounds 8
                // and 14.5 with no size give value 8 and, under a German culture, the label
                // "(8–14,5 pt)".
                NumGroesse.Minimum = (decimal)klein;
                NumGroesse.Maximum = (decimal)gross;
                NumGroesse.Value = (decimal)(st.Groesse ?? klein);
                LblGrenzen.Text = $"({klein.ToString("0.##", CultureInfo.CurrentCulture)}–" +
                                  $"{gross.ToString("0.##", CultureInfo.CurrentCulture)} pt)";

                // When Farbe yields null for a stored value, the pickers show white, black or
                // light gray. These are the same fallbacks KontrastText uses.
                FarbeHintergrund.Color = Farbschemata.Farbe(st.Hintergrund) ?? Colors.White;
                FarbeText.Color = Farbschemata.Farbe(st.Text) ?? Colors.Black;
                // The extra colour row is shown only for Kacheln and Haupt. The label text is
                // still set for other areas, but it stays hidden.
                bool zusatz = Bereich == SchemaBereich.Kacheln || Bereich == SchemaBereich.Haupt;
                LblZusatz.IsVisible = FarbeZusatz.IsVisible = zusatz;
                LblZusatz.Text = Bereich == SchemaBereich.Kacheln
                    ? V2Texte.FS_Kachelfarbe
                    : V2Texte.FS_Zebrastreifen;
                FarbeZusatz.Color = Farbschemata.Farbe(Bereich == SchemaBereich.Kacheln
                    ? st.Kachelfarbe
                    : st.Zebrastreifen) ?? Colors.LightGray;

                // Vorlagen lassen sich nicht löschen, nur wiederherstellen.
                BtnLoeschen.IsEnabled = !Schema.Vorlage;
                BtnWiederherstellen.IsEnabled = Schema.Vorlage;
            }
            finally
            {
                _fuellt = false;
            }
            // The preview refresh sits outside the try so it runs after _fuellt is cleared. It
            // also runs when nothing was edited, which keeps the preview and contrast text in step
            // with a newly selected scheme.
            VorschauAktualisieren();
        }

        /// <summary>Wendet eine Änderung auf den Stil des gewählten Bereichs an und aktualisiert die Vorschau.</summary>
        private void Aendern(Action<BereichStil> aenderung)
        {
            // Control events raised while values are being loaded are dropped here. This is the
            // single place where the _fuellt guard protects the style objects.
            if (_fuellt)
                return;
            // The change acts on the live BereichStil inside Liste, so edits persist across area
            // and scheme switches until Speichern or close.
            aenderung(Schema[Bereich]);
            VorschauAktualisieren();
        }

        /// <summary>
        /// Legt die Ressourcen des gewählten Schemas in die Vorschau und erneuert den
        /// Kontrasthinweis.
        /// </summary>
        private void VorschauAktualisieren()
        {
            // Every resource of the scheme is overwritten on the preview border. Its controls
            // receive the new values through their resource bindings without being rebuilt.
            foreach (var (key, value) in Farbschemata.Ressourcen(Schema))
                Vorschau.Resources[key] = value;
            LblKontrast.Text = KontrastText(Schema);
        }

        /// <summary>
        /// Der Hinweis auf Bereiche, deren Textfarbe zu wenig Kontrast zum Hintergrund
        /// hat (unter 4,5); leer, wenn alle gut lesbar sind.
        /// </summary>
        public static string KontrastText(Farbschema s)
        {
            // Each area in BereichTexte is checked, not just the selected one, so the warning can
            // name several areas at once.
            var meldungen = new List<string>();
            foreach (var (bereich, name) in BereichTexte)
            {
                var st = s[bereich];
                var text = Farbschemata.Farbe(st.Text) ?? Colors.Black;
                // The background to measure against depends on the area. Kacheln text sits on the
                // tile colour, and Fuss text sits on the fixed gray of the footer button, which
                // matches that button's 0xCC background in the preview. Every other area uses its
                // own Hintergrund.
                var hin = bereich switch
                {
                    SchemaBereich.Kacheln => Farbschemata.Farbe(st.Kachelfarbe) ?? Colors.LightGray,
                    SchemaBereich.Fuss => Color.FromRgb(204, 204, 204),
                    _ => Farbschemata.Farbe(st.Hintergrund) ?? Colors.White
                };
                double kontrast = Farbschemata.Kontrast(text, hin);
                // For example, a computed ratio of 3.24 produces a message carrying "3,2" under a
                // German culture. A ratio of exactly 4.5 produces no message.
                if (kontrast < 4.5)
                    meldungen.Add(string.Format(V2Texte.FS_Kontrast, name,
                        kontrast.ToString("0.0", CultureInfo.CurrentCulture)));
            }
            // An empty string hides the warning text. Otherwise all messages are joined with ", "
            // into the one FS_SchlechtLesbar sentence.
            return meldungen.Count == 0
                ? ""
                : string.Format(V2Texte.FS_SchlechtLesbar, string.Join(", ", meldungen));
        }

        /// <summary>
        /// Übernimmt den Haupt-Stil (Schrift, Größe, Hintergrund, Textfarbe) für den
        /// gewählten Bereich, ohne seine Zusatzfarbe anzutasten.
        /// </summary>
        public void WieHauptfenster()
        {
            // On Haupt itself there is nothing to copy, so the call does nothing.
            if (Bereich == SchemaBereich.Haupt)
                return;
            var haupt = Schema[SchemaBereich.Haupt];
            var st = Schema[Bereich];
            // The size is clamped to the target area's own bounds. For example, a main size of 16
            // copied to an area allowing 8 to 14 becomes 14, and a missing main size becomes that
            // area's minimum.
            var (klein, gross) = Farbschemata.Grenzen(Bereich);
            st.Schriftart = haupt.Schriftart;
            st.Groesse = Math.Clamp(haupt.Groesse ?? klein, klein, gross);
            st.Hintergrund = haupt.Hintergrund;
            st.Text = haupt.Text;
            // BereichAnzeigen reloads the controls under the guard and refreshes the preview. The
            // style was already changed directly, so Aendern is not needed.
            BereichAnzeigen();
        }

        /// <summary>
        /// Legt eine Kopie des gewählten Schemas unter einem neuen Namen an; ohne Namen
        /// wird er erfragt.
        /// </summary>
        public async Task NeuAsync(string? name)
        {
            // A non-null name skips the prompt, which lets automation call this directly.
            // Cancelling the prompt gives null, and null or whitespace ends the method without
            // change.
            name ??= (await Dialog.EingabeAsync(V2Texte.FS_NeuesSchema, V2Texte.FS_NameNeuesSchema,
                string.Format(V2Texte.FS_Kopie, Schema.Name)))?.Trim();
            name = name?.Trim();
            if (string.IsNullOrEmpty(name))
                return;
            // Names are compared with ==, so the check is case-sensitive, and "Dunkel" and
            // "dunkel" can both exist.
            if (Liste.Any(s => s.Name == name))
            {
                await Dialog.ZeigeAsync(string.Format(V2Texte.FS_GibtEsSchon, name),
                    V2Texte.FS_NeuesSchema, DialogKnoepfe.Ok);
                return;
            }
            // The copy is appended at the end. ListeNeu then rebuilds the picker and selects the
            // new entry by name.
            Liste.Add(Schema.Kopie(name));
            ListeNeu(name);
        }

        /// <summary>
        /// Benennt das gewählte Schema um; Vorlagen behalten ihren Namen.
        /// </summary>
        public async Task UmbenennenAsync(string? name)
        {
            // Vorlage schemes are refused with a message before any prompt, because
            // Wiederherstellen looks them up again by name.
            if (Schema.Vorlage)
            {
                await Dialog.ZeigeAsync(V2Texte.FS_VorlageNichtUmbenennen, V2Texte.FS_Umbenennen, DialogKnoepfe.Ok);
                return;
            }
            name ??= (await Dialog.EingabeAsync(V2Texte.FS_Umbenennen, V2Texte.FS_NeuerName, Schema.Name))?.Trim();
            name = name?.Trim();
            // Keeping the current name counts as no change and shows no duplicate warning.
            if (string.IsNullOrEmpty(name) || name == Schema.Name)
                return;
            if (Liste.Any(s => s.Name == name))
            {
                await Dialog.ZeigeAsync(string.Format(V2Texte.FS_GibtEsSchon, name),
                    V2Texte.FS_Umbenennen, DialogKnoepfe.Ok);
                return;
            }
            // The name is changed on the object in the list, and the picker's string list is then
            // rebuilt to show it.
            Schema.Name = name;
            ListeNeu(name);
        }

        /// <summary>
        /// Löscht das gewählte Schema nach Rückfrage; Vorlagen bleiben stehen.
        /// </summary>
        public async Task LoeschenAsync()
        {
            // Returns silently for a Vorlage. The delete button is disabled for these in any case.
            if (Schema.Vorlage)
                return;
            if (await Dialog.ZeigeAsync(string.Format(V2Texte.FS_LoeschenFrage, Schema.Name),
                    Ausgabetexte.Delete, DialogKnoepfe.JaNein) != DialogErgebnis.Ja)
                return;
            // After removal the selection moves to the scheme named "Standard". If no such entry
            // exists, ListeNeu falls back to the first entry.
            Liste.Remove(Schema);
            ListeNeu("Standard");
        }

        /// <summary>
        /// Stellt den Ausgangsstand eines Vorlagenschemas wieder her.
        /// </summary>
        public void Wiederherstellen()
        {
            if (!Schema.Vorlage)
                return;
            // The entry is replaced at its own position with a fresh template from
            // Farbschemata.Vorlage. Edits made to the old object are dropped along with it.
            int pos = CmbSchema.SelectedIndex;
            Liste[pos] = Farbschemata.Vorlage(Schema.Name);
            // The name is unchanged, so the picker list need not be rebuilt. Redisplaying the area
            // is enough.
            BereichAnzeigen();
        }

        /// <summary>
        /// Replacing ItemsSource resets the selection and raises SelectionChanged, so both
        /// assignments run under the guard. BereichAnzeigen is then called once for the final
        /// selection. An unknown name selects entry 0.
        /// </summary>
        private void ListeNeu(string auswahl)
        {
            _fuellt = true;
            CmbSchema.ItemsSource = Liste.Select(s => s.Name).ToList();
            CmbSchema.SelectedIndex = Math.Max(0, Liste.FindIndex(s => s.Name == auswahl));
            _fuellt = false;
            BereichAnzeigen();
        }

        /// <summary>
        /// Ergänzt fehlende Angaben aller Schemata, speichert sie mit dem gewählten als
        /// aktivem und wendet dieses an.
        /// </summary>
        public void Speichern()
        {
            // Each scheme in the list is passed through Ergaenzen before storing, not only the
            // selected one.
            foreach (var s in Liste)
                Farbschemata.Ergaenzen(s);
            // The selected scheme's name is passed so the stored list records which scheme is
            // active. Anwenden then puts it into effect.
            Farbschemata.Speichern(Liste, Schema.Name);
            Farbschemata.Anwenden(Schema);
            _gespeichert = true;
        }

        // --- Vorschau -------------------------------------------------------------

        /// <summary>
        /// Baut eine verkleinerte Nachbildung des Hauptfensters mit Ribbon, Baum,
        /// Kacheln, Kopf, Hauptteil und Fuß. Farben und Schriften sind an die
        /// Schemaschlüssel gebunden, sodass die Vorschau jeder Änderung folgt.
        /// </summary>
        private static Avalonia.Controls.Border VorschauBauen()
        {
            // Adds the given controls to a panel and returns the panel, so nested layouts can be
            // written as a single expression.
            T Dinge<T>(T panel, params Control[] kinder) where T : Panel
            {
                panel.Children.AddRange(kinder);
                return panel;
            }
            // Wraps content in a border whose background is bound to the area's "Hintergrund"
            // resource key.
            Avalonia.Controls.Border Flaeche(SchemaBereich b, Control inhalt) =>
                Binden(new Avalonia.Controls.Border { Child = inhalt }, Avalonia.Controls.Border.BackgroundProperty,
                    Farbschemata.Schluessel(b, "Hintergrund"));
            Control Einzug(Control x)
            {
                x.Margin = new Thickness(14, 0, 0, 0);
                return x;
            }
            Control Breite(TextBlock x, double b)
            {
                x.Width = b;
                return x;
            }
            TextBlock Mitte(TextBlock x)
            {
                x.HorizontalAlignment = HorizontalAlignment.Center;
                return x;
            }
            // A small fixed-colour square for the preview ribbon. Its colour does not follow the
            // scheme.
            Avalonia.Controls.Border Kachelchen(string farbe) => new()
            {
                Width = 26,
                Height = 26,
                CornerRadius = new CornerRadius(4),
                Background = new SolidColorBrush(Color.Parse(farbe))
            };
            // A preview tile with two centred lines in the Kacheln font. Only its background
            // (active or normal tile key) and its border brush are bound to the scheme.
            Avalonia.Controls.Border Kachel(string zeile1, string zeile2, bool aktiv)
            {
                var kachel = new Avalonia.Controls.Border
                {
                    Height = 40,
                    CornerRadius = new CornerRadius(10),
                    BorderThickness = new Thickness(1),
                    Child = Dinge(new StackPanel { VerticalAlignment = VerticalAlignment.Center },
                        Mitte(SchemaText(zeile1, SchemaBereich.Kacheln, FontWeight.Bold)),
                        Mitte(SchemaText(zeile2, SchemaBereich.Kacheln)))
                };
                Binden(kachel, Avalonia.Controls.Border.BackgroundProperty,
                    aktiv ? "Schema.Kacheln.KachelAktiv" : "Schema.Kacheln.Kachel");
                Binden(kachel, Avalonia.Controls.Border.BorderBrushProperty, "Schema.Kacheln.KachelRahmen");
                return kachel;
            }
            // Das Einschubzeichen rechtsbündig an der Ribbonfläche.
            Avalonia.Controls.Border Ribbon()
            {
                // The DockPanel holds the tile row. The arrow below is inserted before it, because
                // a DockPanel docks its children in order and the last child fills the rest.
                // Inserted at index 0 with Dock.Right, the arrow keeps the right edge.
                var b = Flaeche(SchemaBereich.Ribbon,
                    Dinge(new DockPanel { Height = 36 }, Dinge(new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 4,
                        Margin = new Thickness(6, 4)
                    }, Kachelchen("#D9A066"), Kachelchen("#8E6BB8"), Kachelchen("#5B9BD5"))));
                var einschub = SchemaText("»", SchemaBereich.Ribbon);
                einschub.HorizontalAlignment = HorizontalAlignment.Right;
                einschub.Margin = new Thickness(0, 0, 8, 0);
                ((DockPanel)b.Child!).Children.Insert(0, einschub);
                DockPanel.SetDock(einschub, Dock.Right);
                return b;
            }
            Avalonia.Controls.Border Baum()
            {
                var b = Flaeche(SchemaBereich.Baum, Dinge(new StackPanel { Margin = new Thickness(4) },
                    SchemaText(Ausgabetexte.FormConnectorEnum_MODULE_SETTINGS, SchemaBereich.Baum),
                    Einzug(SchemaText(Ausgabetexte.FormConnectorEnum_BASIC_SETTINGS, SchemaBereich.Baum)),
                    SchemaText(Ausgabetexte.FormConnectorEnum_SYSTEM_COMPONENTS, SchemaBereich.Baum),
                    Einzug(SchemaText(Ausgabetexte.Sensors, SchemaBereich.Baum)),
                    Einzug(SchemaText(Ausgabetexte.Valves, SchemaBereich.Baum))));
                // Fixed widths for the tree and tile columns keep the miniature within the
                // 380-pixel-high frame layout.
                b.Width = 140;
                return b;
            }
            Avalonia.Controls.Border Kacheln()
            {
                var b = Flaeche(SchemaBereich.Kacheln, Dinge(new StackPanel { Margin = new Thickness(4), Spacing = 4 },
                    Kachel(V2Texte.FS_VorschauKondensator, "16.1", true),
                    Kachel("Ich Druck", "16.2", false),
                    Kachel(Ausgabetexte.SensorMainType_PRESSURE, "18.1", false)));
                b.Width = 120;
                return b;
            }
            Avalonia.Controls.Border Kopf()
            {
                var b = Flaeche(SchemaBereich.Kopf, SchemaText(Ausgabetexte.Sensors, SchemaBereich.Kopf));
                b.Padding = new Thickness(8, 4);
                return b;
            }
            Avalonia.Controls.Border Haupt()
            {
                // This box has a fixed white background and black text (mitFarbe: false), so only
                // its font and size follow the Haupt area.
                var zeile = new Avalonia.Controls.Border
                {
                    Background = Brushes.White,
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Width = 100,
                    Padding = new Thickness(2, 0),
                    Child = SchemaText(V2Texte.FS_VorschauKondensator, SchemaBereich.Haupt, mitFarbe: false)
                };
                return Flaeche(SchemaBereich.Haupt, Dinge(new StackPanel
                {
                    Margin = new Thickness(8),
                    Spacing = 6
                },
                    Dinge(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 },
                        Breite(SchemaText(Ausgabetexte.Description, SchemaBereich.Haupt), 120), zeile),
                    Dinge(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 },
                        Breite(SchemaText(Ausgabetexte.Hysteresis, SchemaBereich.Haupt), 120),
                        SchemaText("3 °C", SchemaBereich.Haupt)),
                    // Der Zebrastreifen hinter einer Datenzeile.
                    Binden(new Avalonia.Controls.Border { Height = 18, Width = 220, HorizontalAlignment = HorizontalAlignment.Left,
                        Child = new TextBlock { Text = "  " + V2Texte.FS_VorschauZebra, FontSize = 10, Foreground = Brushes.Black,
                            VerticalAlignment = VerticalAlignment.Center } }, Avalonia.Controls.Border.BackgroundProperty, "Schema.Haupt.Zebra")));
            }
            Avalonia.Controls.Border Fuss()
            {
                // Eine Schaltfläche in fester Farbe auf der Fußfläche.
                var knopf = new Avalonia.Controls.Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(0xCC, 0xCC, 0xCC)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(0xBF, 0xBF, 0xBF)),
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(10, 4),
                    Margin = new Thickness(4),
                    Child = SchemaText(Ausgabetexte.Save, SchemaBereich.Fuss),
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                var zeile = Flaeche(SchemaBereich.Fuss, knopf);
                zeile.Height = 40;
                return zeile;
            }
            // Kopf docks top and Fuss docks bottom, and Haupt, added last, fills the space between
            // them.
            var kopf = Kopf();
            var fuss = Fuss();
            var hauptteil = new DockPanel();
            DockPanel.SetDock(kopf, Dock.Top);
            DockPanel.SetDock(fuss, Dock.Bottom);
            hauptteil.Children.Add(kopf);
            hauptteil.Children.Add(fuss);
            hauptteil.Children.Add(Haupt());
            // Left to right: the tree, the tile column, a 3-pixel separator, then the header, main
            // and footer stack filling the rest.
            var zeiger = Baum();
            var haupt = Kacheln();
            var vorschau = new DockPanel();
            DockPanel.SetDock(zeiger, Dock.Left);
            DockPanel.SetDock(haupt, Dock.Left);
            vorschau.Children.Add(zeiger);
            vorschau.Children.Add(haupt);
            // Eine schmale schwarze Trennlinie vor dem Hauptteil.
            vorschau.Children.Add(new Avalonia.Controls.Border
            {
                Width = 3,
                Background = Brushes.Black,
                [DockPanel.DockProperty] = Dock.Left
            });
            vorschau.Children.Add(hauptteil);
            // The ribbon docks at the top and the rest of the preview fills below it.
            var inhalt = new DockPanel { Height = 380 };
            var ribbon = Ribbon();
            DockPanel.SetDock(ribbon, Dock.Top);
            inhalt.Children.Add(ribbon);
            inhalt.Children.Add(vorschau);
            // ClipToBounds keeps the fixed-size miniature from drawing outside the frame.
            var rahmen = new Avalonia.Controls.Border
            {
                Child = inhalt,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                ClipToBounds = true
            };
            // Mit den Schlüsseln des Standardschemas vorbelegt.
            foreach (var (schluessel, wert) in Farbschemata.Ressourcen(Farbschemata.Vorlage("Standard")))
                rahmen.Resources[schluessel] = wert;
            return rahmen;
        }

        // --- Gemeinsame Hilfen ----------------------------------------------------

        /// <summary>Ein Farbfeld ohne Alphakanal.</summary>
        private static ColorPicker NeuerFarbwaehler() => new()
        {
            IsAlphaEnabled = false,
            IsAlphaVisible = false,
            HorizontalAlignment = HorizontalAlignment.Left,
            Width = 120,
            Height = 30
        };

        /// <summary>
        /// Bindet eine Eigenschaft eines Steuerelements an einen Schemaschlüssel;
        /// Änderungen des Schemas wirken ohne neuen Aufbau der Vorschau.
        /// </summary>
        internal static T Binden<T>(T c, AvaloniaProperty p, string key) where T : Control
        {
            // GetResourceObservable follows the key through the control's resource lookup.
            // Replacing the value in an ancestor's Resources updates the bound property, and the
            // control is returned for chaining.
            c.Bind(p, c.GetResourceObservable(key));
            return c;
        }

        /// <summary>Ein Text in Schriftart, Größe und Textfarbe seines Bereichs.</summary>
        internal static TextBlock SchemaText(string text, SchemaBereich b,
            FontWeight gewicht = FontWeight.Normal, bool mitFarbe = true)
        {
            // Foreground, size and font family are bound to the area's "Text", "Groesse" and
            // "Schrift" keys. With mitFarbe false, the foreground stays fixed black and only size
            // and font follow the scheme.
            var fb = new TextBlock { Text = text, FontWeight = gewicht, VerticalAlignment = VerticalAlignment.Center };
            if (mitFarbe)
                Binden(fb, TextBlock.ForegroundProperty, Farbschemata.Schluessel(b, "Text"));
            else
                fb.Foreground = Brushes.Black;
            Binden(fb, TextBlock.FontSizeProperty, Farbschemata.Schluessel(b, "Groesse"));
            Binden(fb, TextBlock.FontFamilyProperty, Farbschemata.Schluessel(b, "Schrift"));
            return fb;
        }

        /// <summary>
        /// The shared look of all dialog buttons: 26 pixels high with MinHeight cleared so the
        /// height takes effect.
        /// </summary>
        private static Button Knopf(string text) => new()
        {
            Content = text,
            Height = 26,
            MinHeight = 0,
            Padding = new Thickness(10, 0),
            VerticalContentAlignment = VerticalAlignment.Center
        };

        /// <summary>
        /// Die installierten Schriftarten für die Liste – Familiennamen ohne Duplikate,
        /// sortiert; leer, wenn sie sich nicht ermitteln lassen.
        /// </summary>
        private static IEnumerable<string> SystemSchriften()
        {
            // Any exception while enumerating fonts yields an empty list, leaving only
            // Programmschrift in the font picker.
            try
            {
                // Distinct ignores case and keeps the first spelling it meets. The names are then
                // sorted in the current culture, also ignoring case.
                return Avalonia.Media.FontManager.Current.SystemFonts
                    .Select(f => f.Name)
                    .Where(n => !string.IsNullOrWhiteSpace(n))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();
            }
            catch (Exception)
            {
                return [];
            }
        }

        /// <summary>Eine Beschreibung des Dialogzustands für Selbsttests.</summary>
        public string TestZustand() =>
            $"Schema '{Schema.Name}' ({Liste.Count}: {string.Join(", ", Liste.Select(s => s.Name))}) " +
            $"Bereich {Bereich} Schrift '{CmbSchrift.SelectedItem}' " +
            $"Größe {NumGroesse.Value} [{NumGroesse.Minimum}–{NumGroesse.Maximum}] " +
            $"Hintergrund {Farbschemata.Hex(FarbeHintergrund.Color)} Text {Farbschemata.Hex(FarbeText.Color)} " +
            $"Zusatz {(FarbeZusatz.IsVisible ? $"{LblZusatz.Text} {Farbschemata.Hex(FarbeZusatz.Color)}" : "-")} " +
            $"Löschen {BtnLoeschen.IsEnabled} " +
            $"Kontrast '{LblKontrast.Text}'";
    }
}
