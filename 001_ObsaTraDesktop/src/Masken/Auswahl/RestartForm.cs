/*
 * Collects saved intermediate states from the temporary folder and offers them in a small dialog
 * for picking one to restart from. Each folder under the temp root counts as a configuration, and
 * each folder inside it as one state. Picking a configuration in the combo box fills the list with
 * its states, and the button stores the chosen state's path and time folder and closes the window.
 * An optional one-shot Automatik callback can drive the controls once the window opens. The result
 * stays null unless the button is clicked.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using SkiaSharp;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    public static partial class RestartForm
    {
        public static Func<Window, ComboBox, ListBox, Button, Task>? Automatik { get; set; }
        /// <summary>
        /// Walks exactly two directory levels, so files lying directly under the root or a
        /// configuration folder are ignored. Every directory at the second level becomes one state,
        /// stamped with its last write time.
        /// </summary>
        public static List<Zwischenstand> Staende()
        {
            var staende = new List<Zwischenstand>();
            var tmpRoot = Util.GetTaltanorTmpFolder();
            try
            {
                foreach (var konfigPfad in Directory.GetDirectories(tmpRoot))
                {
                    var konfigName = Path.GetFileName(konfigPfad);
                    foreach (var zeitPfad in Directory.GetDirectories(konfigPfad))
                    {
                        staende.Add(new Zwischenstand(zeitPfad, konfigName, Directory.GetLastWriteTime(zeitPfad)));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while listing is logged and the states found before it are still
                // returned, so callers may get a partial list rather than an exception.
                LogWriter.Instance.Log(MessageType.ERROR, "Fehler bei CreateNewConfigMenue..." + ex);
            }
            return staende;
        }



        public static async Task<(string Pfad, string Zeitordner)?> ZeigeAsync()
        {
            var staende = Staende();
            var fenster = DialogBesitzer.Fenster();
            var fensterTyp = new Window
            {
                Title = Ausgabetexte.MN_mniRestart,
                Width = 360,
                Height = 407,
                CanResize = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                FontSize = Farbschemata.HauptGroesse,
                ShowInTaskbar = false
            };
           
            FensterPosition.Anbinden(fensterTyp, FormConnectorEnum.RESTART_FORM , true);

            var styles = fensterTyp.Styles;
            var listBoxItemPadding = new Style(x => x.OfType<ListBoxItem>());
            listBoxItemPadding.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Avalonia.Thickness(3, 1)));
            // Setting the minimum height to zero lets the list rows shrink to their padding,
            // keeping them compact in the fixed 264-pixel list.
            listBoxItemPadding.Setters.Add(new Setter(Layoutable.MinHeightProperty, 0.0)); // wichtig!
            styles.Add(listBoxItemPadding);
           

            //Combobox
            var cmbxConfigs = new ComboBox
            {
                Width = 291,
                Height = 21,
                MinHeight = 0.0,
                Padding = new Avalonia.Thickness(4, 0),
                ItemsSource = staende.Select(s => s.Konfiguration).Distinct().ToList()
            };

            //ListBox
            var lstbxDateTime = new ListBox
            {
                Width = 290,
                Height = 264,
                Background = Brushes.White,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Avalonia.Thickness(1)
            };

            //Button
            var cmdLoadConfig = new Button
            {
                MinWidth = 75,
                Height = 23,
                Padding = new Avalonia.Thickness(6, 0),
                Content = Ausgabetexte.OpenFile
            };
            cmdLoadConfig.Classes.Add("taltanorKnopf");

            (string Pfad, string Zeitordner)? ergebnis = null;


            cmbxConfigs.SelectionChanged += (s, e) =>
            {
                // The list stays empty until a configuration is chosen, and it is rebuilt from the
                // full state list on every change.
                lstbxDateTime.ItemsSource = staende
                    .Where(st => st.Konfiguration == cmbxConfigs.SelectedItem as string)
                    .ToList();
            };

            cmdLoadConfig.Click += (s, e) =>
            {
                var z = lstbxDateTime.SelectedItem as Zwischenstand;
                // With no state selected the result still becomes non-null, holding two null
                // values.
                ergebnis = (z?.Pfad, z?.Zeitordner);
                fensterTyp.Close();
            };

            var panel = new Canvas();
            // Places each control at fixed pixel coordinates on the canvas.
            void FuegeControlHinzu(Control c, double x, double y)
            {
                Canvas.SetLeft(c, x);
                Canvas.SetTop(c, y);
                panel.Children.Add(c);
            }

            FuegeControlHinzu(cmbxConfigs, 12, 50);
            FuegeControlHinzu(lstbxDateTime, 13, 87);
            FuegeControlHinzu(cmdLoadConfig, 12, 372);

            fensterTyp.Content = panel;
            // The hook is copied and the static property cleared, so it runs for this dialog only
            // and later calls open without automation.
            var automatik = Automatik;

            async void Default_Eingaben(object s, EventArgs e)
            {
                await automatik(fensterTyp, cmbxConfigs, lstbxDateTime, cmdLoadConfig);
            }

            if (automatik != null) {
                Automatik = null;
                fensterTyp.Opened += Default_Eingaben;
            }

            // The result is read after this await, once the window has been handled.
            await ImportTabelle.ZeigenAsync(fensterTyp);

            return ergebnis;
        }
    }
}
