/*
 * Builds and opens an administration window that lists menu entries with their visibility level
 * and ShowAnyway flag, then writes the edited values back to the configuration on Save. The menu
 * tree is built at DEVELOPMENT level and flattened into one ObservableCollection that the DataGrid
 * edits through two-way bindings. Top-level nodes are always listed, deeper nodes only when the
 * login level allows, and a MAIN_PROGRAMM row is appended last. An optional Automatik hook runs
 * once when the window opens.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Model;
using ObsaTra.Desktop.Menue;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ObsaTra.DataManager;
using ObsaTra.Model.Mux;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    public static partial class FrmAdminTree
    {
        /// <summary>
        /// One-shot hook that receives the window, grid, Save button and Cancel button; ZeigeAsync
        /// clears it after attaching it to a window, so it serves a single call.
        /// </summary>
        public static Func<Window, DataGrid, Button, Button, Task>? Automatik { get; set; }
        public static async Task ZeigeAsync()
        {
            var cfg = ObsaTraConfig.Instance;
            // Selectable levels 0 to 3 with translated names; rows store the whole pair as Stufe,
            // and Save writes only its Key.
            var stufen = new List<KeyValuePair<int, string>> {
                new(0, TaltanorUserLevel.CUSTOMER.EnumTranslate()),
                new(1, TaltanorUserLevel.TECHNICIAN.EnumTranslate()),
                new(2, TaltanorUserLevel.EXPERT_PLUS.EnumTranslate()),
                new(3, TaltanorUserLevel.DEVELOPMENT.EnumTranslate()),
            };

            ObservableCollection<BaumBerechtigung> liste;
            Window fenster;
            DataGrid grid;
            Button speichern;
            Button abbrechen;
            // Local copy taken because Automatik is reset to null before the window opens, while
            // the Opened handler still needs the delegate.
            var automatik = Automatik;

            // Walks visible children depth-first, raising the indent level by one per depth. A
            // child is listed when the numeric login level is at most its visible level, or the
            // login is DEVELOPMENT; e.g. login 1 lists a level-2 entry but skips a level-0 one.
            // Recursion continues under skipped nodes, so their children can still appear.
            void StundenSchleifeAktivieren(MenueKnoten k, int ebene)
            {
                foreach (var kk in k.SichtbareKinder)
                {
                    if ((int)cfg.GetLoginLevel() <= cfg.GetLevelVisible(kk.FormConnectorEnum) || cfg.GetLoginLevel() == TaltanorUserLevel.DEVELOPMENT)
                    {
                        liste.Add(baumBerechtigungZahl(kk, ebene));//Abhängig vom Userlevel
                    }
                    StundenSchleifeAktivieren(kk, ebene + 1);
                }
            }

            Control ComboBoxErstellen(BaumBerechtigung a, INameScope b)
            {
                var box = new ComboBox() {
                    ItemsSource = stufen,
                    MinHeight = 0,
                    Height = 20,
                    Padding = new Thickness(3, 0),
                    FontSize = Farbschemata.HauptGroesse,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    DisplayMemberBinding = new Avalonia.Data.Binding("Value")
                };
                // The two-way binding writes the chosen pair back into the row's Stufe, which Save
                // then reads.
                box.Bind(ComboBox.SelectedItemProperty, new Avalonia.Data.Binding("Stufe") { Mode=Avalonia.Data.BindingMode.TwoWay } );
                return box;
            }

            // Maps a stored level to its pair, e.g. 2 gives the EXPERT_PLUS name; an unknown level
            // such as 7 gives (7, "7"), so the number is kept and saved unchanged if not edited.
            KeyValuePair<int, string> StufeSuchen(int level) => stufen.FirstOrDefault(s => s.Key == level, new(level, level.ToString()));

            BaumBerechtigung baumBerechtigungZahl(MenueKnoten k, int ebene) => new() { 
                FormConnectorEnum = k.FormConnectorEnum, 
                Ebene = ebene, 
                Text = k.Text, 
                Stufe = StufeSuchen(cfg.GetTaltanorMenueTreeEntryState(k.FormConnectorEnum).LevelVisible), 
                ShowAnyway = cfg.ShowAnyway(k.FormConnectorEnum) 
            };

            Control ToggleErstellen(BaumBerechtigung a, INameScope b)
            {
                var box = new CheckBox {
                    MinHeight=0 , 
                    HorizontalAlignment= HorizontalAlignment.Center, 
                    VerticalAlignment = VerticalAlignment.Center,
                    Padding = new Thickness(0)
                };
                box.Bind(CheckBox.IsCheckedProperty, new Avalonia.Data.Binding("ShowAnyway") {Mode=Avalonia.Data.BindingMode.TwoWay });
                return box;
            }
        
            void Speichern(object? a, Avalonia.Interactivity.RoutedEventArgs b)
            {
                // Keyed by the enum's int value, so a repeated entry overwrites earlier ones and
                // the last row in the list wins.
                var dict = new Dictionary<int, TaltanorMenueTreeEntryState>();
                foreach (var e in liste)
                    dict[(int)e.FormConnectorEnum] = new(e.Stufe.Key, e.ShowAnyway);
                cfg.SaveFormLevelVisible(dict);
                fenster.Close();
            };

            void Abbruch(object? a, Avalonia.Interactivity.RoutedEventArgs b) => fenster.Close();

            // Only attached when automatik is non-null, so the captured delegate is set whenever
            // this runs.
            async void AutomatikEinschalten(object? a, EventArgs b) => await automatik.Invoke(fenster, grid, speichern, abbrechen);

            var baum = new MenueBaum(DataLoaderFactory.Instance.GetActiveModuleNr());
            // Built at DEVELOPMENT so every node exists; filtering by the real login level happens
            // in the recursive walk.
            baum.CrtFormConnectorTree(TaltanorUserLevel.DEVELOPMENT);

            liste = new();
            foreach (var k in baum.SichtbarenBaumAufbauen(ShowTreeNodeState.ALL))
            {
                var b = baumBerechtigungZahl(k, 0);
                // Top-level rows always start with ShowAnyway set, whatever the configuration
                // holds.
                b.ShowAnyway = true;
                liste.Add(b);
                StundenSchleifeAktivieren(k, 1);
            }

            // Extra row for the main program, not part of the menu tree, added after all tree
            // rows.
            var com = new MenueKnoten(FormConnectorEnum.MAIN_PROGRAMM, new DBKey(0,1));
            liste.Add(baumBerechtigungZahl(com, 0));

            fenster = ImportTabelle.Fenster("ObsaTraConfigurator - Administration", 472, 505, true);
            fenster.Background = new SolidColorBrush(Color.FromRgb(0xE1, 0xE1, 0xE1));

            grid = ImportTabelle.Neu(true);
            grid.Background = fenster.Background;
            ExtrasSchrift.Setzen(grid, 11, 11);

            grid.Columns.Add(new DataGridTextColumn() { Header="MenueEntry", Binding=new Avalonia.Data.Binding("MenueEntry"), IsReadOnly=true,Width=new(150)});
            // Without edit rights the level column is absent, and Save writes each row's loaded
            // level back unchanged.
            if (MuxTaltanorUser.MayEditMenueLevel(cfg.GetLoginLevel()))
            {
                grid.Columns.Add(new DataGridTemplateColumn() { Header = V2Texte.AP_SichtbarAbLevel, Width = new(110), CellTemplate = new FuncDataTemplate<BaumBerechtigung>(ComboBoxErstellen) });
            }
            grid.Columns.Add(new DataGridTemplateColumn() { Header = "ShowAnyway", Width = new(100), CellTemplate = new FuncDataTemplate<BaumBerechtigung>(ToggleErstellen) });
            grid.ItemsSource = liste;

            speichern = ImportTabelle.Knopf(Ausgabetexte.Save, "Save_On_32px", 110, 38, 32);
            abbrechen = ImportTabelle.Knopf( Ausgabetexte.Cancel, "Cancel_On_32px", 114, 36, 32);

            speichern.Click += Speichern;
            abbrechen.Click += Abbruch;

            fenster.KeyDown += (a, e) => { if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen)) { fenster.Close(); } };
            Tastatur.F1Anbinden(fenster, "Administration - Verfügbare Seiten", true);

            Panel fuss = new() { Height=52, Background=new SolidColorBrush(Color.FromRgb(197,197,197)) };
            speichern.HorizontalAlignment = HorizontalAlignment.Left;
            speichern.Margin = new(3,7,0,0);
            abbrechen.HorizontalAlignment = HorizontalAlignment.Right;
            abbrechen.Margin = new(0,7,3,0);
            speichern.VerticalAlignment = abbrechen.VerticalAlignment = VerticalAlignment.Top;
            fuss.Children.Add(speichern); 
            fuss.Children.Add(abbrechen);

            var dp = new DockPanel();
            DockPanel.SetDock(fuss, Dock.Bottom);
            dp.Children.Add(fuss);
            dp.Children.Add(grid);
            fenster.Content = dp;

            if (automatik != null)
            {
                fenster.Opened += AutomatikEinschalten;
                // Cleared here so a later call shows the window without running the hook again.
                Automatik = null;
            }

            //Start
            await ImportTabelle.ZeigenAsync(fenster);
        }
    }
}
