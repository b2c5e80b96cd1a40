/*
 * Shows a settings window for product keys: their width, height and font size, whether inactive
 * images are shown, and which status icons appear on them. Values are read from the shared
 * ObsaTraConfig instance. Changing the two number fields resizes a yellow preview grid right away.
 * Clicking an icon in the preview flips its boolean setting in the config at once. Save and
 * Refresh write the remaining fields, save the config and call the rebuild callback; Save also
 * closes the window, while Cancel only closes it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    public static class FrmProdukttastenLayout
    {
        /// <summary>
        /// One-shot hook: ZeigeAsync takes it, resets it to null, and runs it with the window once
        /// the window has opened.
        /// </summary>
        public static Func<Window, Task>? Automatik { get; set; }

        public static async Task ZeigeAsync(Action neuAufbauen)
        {
            var config = ObsaTraConfig.Instance;

            var f = ImportTabelle.Fenster("", 625, 287, true);
            f.Background = new SolidColorBrush(Color.FromRgb(225, 225, 225));

            // --- Eingabefelder ---
            NumericUpDown breite = new() { Width = 110, Height = 24, MinHeight = 0, FormatString = "0", Minimum = 100, Maximum = 1000, Value = Math.Clamp(config.GetProductKeyWidth(), 100, 1000) };
            // Stored sizes are clamped into the field ranges before display, so a stored height of
            // 5 shows as 10.
            NumericUpDown hoehe = new() { Width = 110, Height = 24, MinHeight = 0, FormatString = "0", Minimum = 10, Maximum = 1000, Value = Math.Clamp(config.GetProductKeyHeight(), 10, 1000) };

            ComboBox schrift = new ComboBox { Width = 72, Height = 21, MinHeight = 0, Padding = new Thickness(4, 0), ItemsSource = new List<string> { "8,00", "9,00", "10,00", "11,00" } };
            float dh = config.GetDsp2800FontSize();
            // Uses exact float comparison, so any stored size other than 9, 10 or 11 (for example
            // 12) selects index 0, the "8,00" entry.
            schrift.SelectedIndex = dh.Equals(9F) ? 1 : (dh.Equals(10F) ? 2 : (dh.Equals(11F) ? 3 : 0));

            CheckBox nichtAktiv = new() { Content = Ausgabetexte.ShowInactiveImages, MinHeight = 0, IsChecked = config.GetConfigValueBool(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_NOT_ACTIVE, true) };

            // --- Demo-Vorschau ---
            var demo = new Grid { Background = Brushes.Yellow, Width = (double)breite.Value!, Height = (double)hoehe.Value!, ClipToBounds = true };
            // Builds one 32×32 toggle button inside the preview grid. Its place comes from the
            // given alignment plus margin, and its image reflects the current config value of the
            // given key.
            Button ErstelleSchalter(ObsaTraConfigEnum schalter, string bild, string tip, HorizontalAlignment h, VerticalAlignment v, Thickness rand)
            {
                var img = new Image { Width = 32, Height = 32 };
                // The image name is the base name plus a state suffix, e.g. "Ok" with the key set
                // gives "Ok_On_32px".
                void BildSetzen() => img.Source = TaltanorBilder.Hole(bild + (config.GetConfigValueBool(schalter, true) ? "_On_32px" : "_Off_32px"));
                BildSetzen();
                var btn = new Button { Width = 32, Height = 32, Padding = new Thickness(0), Content = img, Background = Brushes.Transparent, BorderThickness = new Thickness(0), HorizontalAlignment = h, VerticalAlignment = v, Margin = rand };
                ToolTip.SetTip(btn, tip);
                btn.Click += (a, b) =>
                {
                    // Writes to the config immediately, without a save. SaveConfig runs only in
                    // Uebernehmen, and Cancel does not undo the toggle.
                    config.SetConfigValue(schalter, !config.GetConfigValueBool(schalter, true));
                    BildSetzen();
                };
                demo.Children.Add(btn);
                return btn;
            }
            // The right-hand icons sit at top margins 3 and 37. The bottom-left icons step by 34
            // px (3, 37, 71, 105, 139), so adjacent 32 px icons leave a 2 px gap.
            ErstelleSchalter(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_CONF_VALID, "Ok", Ausgabetexte.ShowStatusOk, HorizontalAlignment.Left, VerticalAlignment.Top, new Thickness(3, 3, 0, 0));
            ErstelleSchalter(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_KEY_TYPE, "Edit", Ausgabetexte.ShowKeyType, HorizontalAlignment.Right, VerticalAlignment.Top, new Thickness(0, 3, 5, 0));
            ErstelleSchalter(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_FOLLOW_LOANS, "FollowCredit", Ausgabetexte.FollowLoans, HorizontalAlignment.Right, VerticalAlignment.Top, new Thickness(0, 37, 5, 0));
            ErstelleSchalter(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_PERSONAL, "Staff", Ausgabetexte.StaffAllowed, HorizontalAlignment.Left, VerticalAlignment.Bottom, new Thickness(3, 0, 0, 5));
            ErstelleSchalter(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_BREAKFIRST, "Breakfast", Ausgabetexte.BreakfastAllowed, HorizontalAlignment.Left, VerticalAlignment.Bottom, new Thickness(37, 0, 0, 5));
            ErstelleSchalter(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_KREDITAUTOSTART, "Autostart", Ausgabetexte.CreditAutomode, HorizontalAlignment.Left, VerticalAlignment.Bottom, new Thickness(71, 0, 0, 5));
            ErstelleSchalter(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_DAUERPORTION, "ContinuousPortion", Ausgabetexte.DebitPermanent, HorizontalAlignment.Left, VerticalAlignment.Bottom, new Thickness(105, 0, 0, 5));
            ErstelleSchalter(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_START_STOP_VERHALTEN, "StartStopBehaviour", Ausgabetexte.StartStopBehaviour, HorizontalAlignment.Left, VerticalAlignment.Bottom, new Thickness(139, 0, 0, 5));

            demo.Children.Add(new TextBlock { Text = V2Texte.AP_DemoTextOben, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 13, 0, 0) });
            demo.Children.Add(new TextBlock { Text = V2Texte.AP_DemoTextMitte, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 41, 0, 0) });
            demo.Children.Add(new TextBlock { Text = "123 ml", HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 5, 14) });

            // A cleared field yields null and falls back to the field minimum (100 for width, 10
            // for height).
            breite.ValueChanged += (a, b) => demo.Width = (double)(breite.Value ?? 100);
            hoehe.ValueChanged += (a, b) => demo.Height = (double)(hoehe.Value ?? 10);

            // --- Buttons unten ---
            void Uebernehmen(object? a, RoutedEventArgs b)
            {
                // Convert.ToInt32 rounds a decimal to the nearest integer, with halves going to
                // the even neighbour, e.g. 150.5 becomes 150.
                config.SetProductKeyHeight(Convert.ToInt32(hoehe.Value ?? 10));
                config.SetProductKeyWidth(Convert.ToInt32(breite.Value ?? 100));
                config.SetConfigValue(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_NOT_ACTIVE, nichtAktiv.IsChecked == true);
                // Inverse of the index mapping used when loading. Index -1 (nothing selected) also
                // falls to 8.
                config.SetDsp2800FontSize(schrift.SelectedIndex switch { 1 => 9F, 2 => 10F, 3 => 11F, _ => 8F });
                config.SaveConfig();
                // Lets the caller rebuild its view with the new settings. This runs on both Save
                // and Refresh.
                neuAufbauen?.Invoke();
            }

            var btnOk = ImportTabelle.Knopf(Ausgabetexte.Save, "Save_On_32px", 111, 38, 32);
            var btnAbbruch = ImportTabelle.Knopf(Ausgabetexte.Cancel, "Cancel_On_32px", 117, 38, 32);
            var btnAktualisieren = ImportTabelle.Knopf(V2Texte.AP_Aktualisieren, "Refresh_32px", 117, 38, 32);

            // Save applies the settings, then closes the window. Refresh (below) applies them
            // without closing.
            btnOk.Click += (a, b) =>
            {
                Uebernehmen(a, b);
                f.Close();
            };
            btnAbbruch.Click += (a, b) => f.Close();
            btnAktualisieren.Click += Uebernehmen;

            // --- Zusammenbauen ---
            var c = new Canvas();
            // Places a control at absolute coordinates on the main canvas.
            void Platziere(Control x, double l, double t)
            {
                Canvas.SetLeft(x, l);
                Canvas.SetTop(x, t);
                c.Children.Add(x);
            }
            Platziere(new TextBlock { Text = Ausgabetexte.Width, FontSize = 12 }, 21, 30);
            Platziere(breite, 64, 26);
            Platziere(new TextBlock { Text = Ausgabetexte.Height, FontSize = 12 }, 21, 58);
            Platziere(hoehe, 64, 54);
            Platziere(new TextBlock { Text = Ausgabetexte.FontSize, FontSize = 12 }, 22, 87);
            Platziere(schrift, 104, 84);
            Platziere(nichtAktiv, 22, 108);
            Platziere(demo, 186, 21);

            // The footer is 57 high and is placed at top 230. Since 230 + 57 = 287, it ends at the
            // window height passed to Fenster.
            var fuss = new Canvas { Width = 625, Height = 57, Background = new SolidColorBrush(Color.FromRgb(197, 197, 197)) };
            void PlatziereImFuss(Control x, double l)
            {
                Canvas.SetLeft(x, l);
                Canvas.SetTop(x, 8);
                fuss.Children.Add(x);
            }
            // Save spans 12–123 and Cancel starts at 129. Refresh spans 495–612, which keeps it
            // inside the 625-wide footer.
            PlatziereImFuss(btnOk, 12);
            PlatziereImFuss(btnAbbruch, 129);
            PlatziereImFuss(btnAktualisieren, 495);
            Platziere(fuss, 0, 230);

            f.Content = c;
            // Copying the hook and clearing the static property first means a later ZeigeAsync
            // call will not run the same hook again.
            var automatik = Automatik;
            if (automatik != null)
            {
                Automatik = null;
                f.Opened += async (a, b) => await automatik(f);
            }
            // The method completes only when this awaited display call completes.
            await ImportTabelle.ZeigenAsync(f);
        }
    }
}
