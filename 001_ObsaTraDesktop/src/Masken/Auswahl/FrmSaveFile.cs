/*
 * Builds and shows a fixed-layout dialog that asks for a backup file name and which extra files
 * from a temp folder to include. Each file in the folder gets a checkbox, except
 * ConfigGlobal.sqlite and any name containing "ConfigModule.". Names whose box is unchecked are
 * kept in an exclusion list that the checkbox events update. Save returns the entered name with
 * that list; Cancel or closing the window returns null. An optional Automatik callback is used
 * once: it runs when the window opens and receives the controls so it can drive the dialog.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Desktop.Menue;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Window = Avalonia.Controls.Window;




namespace ObsaTra.Desktop.Masken.Auswahl
{
    public static partial class FrmSaveFile
    {
        /// <summary>
        /// Set this before calling ZeigeAsync to script one dialog; ZeigeAsync clears it, so it
        /// applies only to the next call.
        /// </summary>
        public static Func<Window, TextBox, List<CheckBox>, Button, Button, Task>? Automatik { get; set; }
        public static async Task<(string dateiName, List<string>? ausschliessen)?> ZeigeAsync(string dateiName, string tempOrdner)
        {


            var fenster = DialogBesitzer.Fenster();

            var edtFileName = new TextBox { Width = 322, Height = 20, MinHeight=0, Padding = new Thickness(2, 1), Text = dateiName };
            var btnExport = Knopf(Ausgabetexte.Save, "Save_On_32px", 110, 38);
            var btnCancel = Knopf(Ausgabetexte.Cancel, "Cancel_On_32px", 114, 36);
            btnExport.IsDefault = true;

            var fw = new Window
            {
                Title = Ausgabetexte.SaveAsBackup,
                Width = 441,
                Height = 271,
                CanResize = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                FontSize = Masken.Schema.Farbschemata.HauptGroesse,
                ShowInTaskbar = false,
                Background = new SolidColorBrush(Color.FromRgb(225, 225, 225))
            };

            // Starts empty and holds every listed file whose checkbox is unchecked; the same list
            // object is returned, so it reflects the checkbox state at the moment Save is clicked.
            List<string>? ausschliessen = [];
            List<CheckBox> haken = [];

            (string, List<string>?)? ergebnis = null;


            btnExport.Click += (a, b) =>
            {
                // A null text box value becomes an empty string.
                ergebnis = (edtFileName.Text ?? "", ausschliessen);
                fw.Close();
            };

            btnCancel.Click += (a, b) =>
            {
                fw.Close();
            };


            // Dateinamen finden

            IEnumerable<string> dateinamen = [];
            // A missing folder shows an error, but the dialog still opens, with no file rows.
            if (!Directory.Exists(tempOrdner))
                await Dialog.ZeigeAsync(V2Texte.DL_VerzeichnisFehlt, Ausgabetexte.Error, DialogKnoepfe.Ok);
            else
                dateinamen = Directory.GetFiles(tempOrdner).Select(Path.GetFileName).OrderBy(x => x)!;


            // Zusätzliche Dateien

            var stp = new StackPanel();
            foreach (var datei in dateinamen)
            {
                if (datei == "ConfigGlobal.sqlite")
                  continue;

                if (datei.Contains("ConfigModule."))
                    continue;

                // Only ConfigImages.sqlite starts checked and every other file starts excluded;
                // for example, with files a.db and ConfigImages.sqlite the list begins as [a.db].
                var chk = new CheckBox { Tag = datei, IsChecked = datei == "ConfigImages.sqlite", MinHeight=0, Height = 22, Margin = new Thickness(4, 0, 0, 0) };
                if (chk.IsChecked != true)
                    ausschliessen.Add(datei);

                chk.IsCheckedChanged += (a, b) =>
                {
                    // Each toggle adds or removes the name, so the list tracks the current checked
                    // state.
                    if (chk.IsChecked == true)
                        ausschliessen.Remove(datei);
                    else
                        ausschliessen.Add(datei);
                };

                haken.Add(chk);

                var grd = new Grid { ColumnDefinitions = new ColumnDefinitions("30,*") };
                grd.Children.Add(chk);
                var txt = new TextBlock { Text = datei, VerticalAlignment = VerticalAlignment.Center };
                Grid.SetColumn(txt, 1);
                grd.Children.Add(txt); 

                stp.Children.Add(grd);
            }




            var can = new Canvas();
            // Places controls at absolute canvas positions that are tuned to the non-resizable
            // 441x271 window.
            void Platziere(Control c, double x, double y)
            {
                Canvas.SetLeft(c, x);
                Canvas.SetTop(c, y);
                can.Children.Add(c);
            }

            Platziere(new TextBlock { Text = Ausgabetexte.FileName}, 12, 30);
            Platziere(edtFileName, 110, 27);
            Platziere(new TextBlock { Text = V2Texte.DL_BackupZusatzDateien}, 12, 52);
            Platziere(new ScrollViewer {Width = 417, Height = 130, Content = stp}, 12, 77);

            var knopfLeiste = new Canvas();
            Canvas.SetLeft(btnExport, 3);
            Canvas.SetTop(btnExport, 7);
            Canvas.SetLeft(btnCancel, 324);
            Canvas.SetTop(btnCancel, 7);
            knopfLeiste.Children.Add(btnExport);
            knopfLeiste.Children.Add(btnCancel);
            Platziere(new Border{ Height = 52, Width=441, Background=new SolidColorBrush(Color.FromRgb(197,197,197)), Child = knopfLeiste}, 0, 219);

            fw.Content = can;



            // Automatik
            var auto = Masken.Auswahl.FrmSaveFile.Automatik;

            // This is async void because it is an event handler; auto is captured here, so the
            // handler still works after Automatik is cleared.
            async void actorRunden(object? a, EventArgs b)
            {
                await auto!(fw, edtFileName, haken, btnExport, btnCancel);
            }

            if (auto != null)
            {
                // Cleared before the window is shown, so a nested or later dialog does not rerun
                // the same automation.
                Masken.Auswahl.FrmSaveFile.Automatik = null;
                fw.Opened += actorRunden;
            }

            // Dialog anzeigen; ohne Besitzerfenster erst nach dem Schliessen weiter.
            await ImportTabelle.ZeigenAsync(fw);

            // Ergebnis auswerten.
            return ergebnis;
        }




        /// <summary>
        /// Builds a button with a 32x32 image from TaltanorBilder on the left and the caption
        /// right-aligned in the remaining column; breite is used as the minimum width.
        /// </summary>
        private static Button Knopf(string text, string bild, double breite, double hoehe)
        {
            var cpn = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            cpn.Children.Add(new Image { Width = 32, Height = 32, Source = TaltanorBilder.Hole(bild) });
            var zln = new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
            Grid.SetColumn(zln, 1);
            cpn.Children.Add(zln);

            var knp = new Button { MinWidth = breite, Height = hoehe, Padding = new Thickness(3, 0), Content = cpn };
            knp.Classes.Add("taltanorKnopf");
            knp.HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;

            return knp;
        }
    }
}
