/*
 * Builds and shows a dialog for creating a configuration module: the user picks a free module
 * number, a slave or master role, a description, an existing module as template and a lock option,
 * and gets back a NeuesModul, or null if the dialog closes any other way. ZeigeAsync reads the
 * free and occupied numbers from the data loader and builds the controls into a FrmNewModuleTeile.
 * It wires handlers that keep the template and description in step with the chosen number and
 * role, lays everything out on a canvas and hands the window to ImportTabelle.ZeigenAsync. The
 * static Automatik hook gives a caller the window and its controls once it opens, for a single
 * showing.
 */
namespace ObsaTra.Desktop.Masken.Auswahl
{
  using ObsaTra.DataManager;
  using ObsaTra.Desktop.Masken;
  using ObsaTra.Desktop.Masken.Schema;
  using ObsaTra.Desktop.Menue;
  using Avalonia;
  using Avalonia.Controls;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using Avalonia.Interactivity;
  using Avalonia.Input;
  using Avalonia.Layout;

  /// <summary>
  /// Vorlage is null when no module exists yet; SchloesserKopieren is true only when the first
  /// lock-group entry was chosen.
  /// </summary>
  public record NeuesModul(ObsaTraModule Neu, ObsaTraModule Vorlage, bool AlsSlave, bool SchloesserKopieren);

  public static class FrmNewModule
  {
    /// <summary>
    /// Taken and reset to null by the next ZeigeAsync call, so a callback set here runs for exactly
    /// one dialog, on its Opened event.
    /// </summary>
    public static Func<Window, FrmNewModuleTeile, Task>? Automatik { get; set; }

    private static ComboBox Auswahl(double breite, List<ObsaTraModule> liste)
    {
      var cb = new ComboBox();
      cb.Width = breite; cb.Height = 21; cb.MinHeight = 0;
      cb.Padding = new Thickness(4, 0);
      cb.ItemsSource = liste;
      cb.DisplayMemberBinding = new Avalonia.Data.Binding("Description");
      return cb;
    }

    private static Button Knopf(string text, string bild, double breite, double hoehe)
    {
      var tlp = new Grid() { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
      var img = new Avalonia.Controls.Image { Width = 32, Height = 32, Source = TaltanorBilder.Hole(bild) };
      tlp.Children.Add(img);
      var lbl = new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
      Grid.SetColumn(lbl, 1);
      tlp.Children.Add(lbl);
      var knopf = new Button { MinWidth = breite, Height = hoehe, Padding = new Thickness(3, 0), Content = tlp };
      knopf.Classes.Add("taltanorKnopf");
      knopf.HorizontalContentAlignment = HorizontalAlignment.Stretch;
      return knopf;
    }

    /// <summary>
    /// For nr 3 this yields FileName "ConfigModule.3.sqlite" and a generic numbered description;
    /// callers overwrite Description when needed.
    /// </summary>
    internal static ObsaTraModule LeeresModul(short nr)
    {
      var modul = new ObsaTraModule();
      modul.Number = nr;
      modul.FileName = "ConfigModule." + nr.ToString() + ".sqlite";
      modul.Description = Ausgabetexte.Modul + " " + Ausgabetexte.Nr + " " + nr.ToString();
      return modul;
    }

    public static async Task<NeuesModul?> ZeigeAsync()
    {
      var dlÜ = DataLoaderFactory.Instance;
      var fenster = DialogBesitzer.Fenster();

      var dialog = new Window ()
      {
        Title = Ausgabetexte.CreateNewConfiguration,
        Width = 615, Height = 319, CanResize=false,
        WindowStartupLocation = WindowStartupLocation.CenterOwner, FontSize = Farbschemata.HauptGroesse,
        ShowInTaskbar=false,
        Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.FromRgb(225,225,225))
      };

      // The loop collects every unused number from 1 to kap. The flag is set on reaching the
      // active module's number and stays set until the next free number. That number becomes the
      // preselection: with kap 5, modules 1–3 present and 2 active, number 4 is chosen. If no free
      // number follows the active one, aktiv stays null.
      short kap = (short)dlÜ.TaltanorBasicSettings.MaxModuleCount;
      var vorhanden = dlÜ.GetModuls();
      var liste = new List<ObsaTraModule>();
      ObsaTraModule? aktiv = null;
      bool merken_aktiv = false;
      for (short i = 1; i <= kap; i++)
      {
        if( i == dlÜ.GetActiveModuleNr()) merken_aktiv=true;
        if (vorhanden.Find(x => x.Number == i) == null)
        {
          var x = LeeresModul(i);
          liste.Add(x);
          if (merken_aktiv)
          {
            aktiv = x; merken_aktiv = false;
          }
        }
      }
      // Templates are fresh LeeresModul objects carrying the numbers of the existing modules, not
      // the loaded module objects, so they show the generic description.
      var vs = Enumerable.Range(1, kap).Select(i => (short)i).
                       Where(i => vorhanden.Find(x => x.Number==i)!=null).
                       Select(i=>LeeresModul(i)).ToList();

      var t = new FrmNewModuleTeile
      {
        Nummer = Auswahl(121, liste),
        Vorlage = Auswahl(183, vs),
        Schloesser = new ComboBox { Width = 337, Height = 21, MinHeight = 0, Padding = new Thickness(4, 0), ItemsSource = new List<string> { Ausgabetexte.CopyModuleWidthGlobalLockAssignment, Ausgabetexte.CopyModuleWidthoutGlobalLockAssignment }, SelectedIndex = 1 },
        Name = new TextBox { Width = 337, Height = 20, MinHeight = 0, Padding = new Thickness(2,1) },
        Slave = new RadioButton() { Content = Ausgabetexte.NewModuleAsSlave, GroupName = "art", IsChecked = true, MinHeight=0 },
        Master = new RadioButton() { Content = Ausgabetexte.NewModuleAsDataMaster, GroupName = "art", MinHeight = 0 }
      };
      // Selects the highest existing number below the chosen one, because each lower match
      // overwrites the last: with modules 1, 2 and 5 and number 4 chosen, template 2 wins. If none
      // is lower, index 0 (the lowest existing) stays. When no module exists, it returns before
      // the description is prefilled.
      t.Nummer.SelectionChanged  += (a, b) =>
      {
        var tn = t.Nummer.SelectedItem as ObsaTraModule; if (tn == null || vs.Count == 0) return;
        t.Vorlage.SelectedIndex = 0;
        foreach (var v in vs.Where(v => v.Number < tn.Number))
          t.Vorlage.SelectedItem = v;
        bezeichnung();
      };
      t.Slave.IsCheckedChanged += delegate { bezeichnung(); };
      t.Master.IsCheckedChanged += delegate { bezeichnung(); };

      // Handlers are attached first, so this initial selection already sets template and
      // description; it stays empty when no number is free.
      t.Nummer.SelectedItem = aktiv ?? liste.FirstOrDefault();
      NeuesModul? ergebnis = null;

      t.Erstellen = Knopf(Ausgabetexte.Create, "Save_On_32px", 110, 38);
      t.Abbrechen = Knopf(Ausgabetexte.Cancel, "Cancel_On_32px", 114, 36);
      t.Erstellen.Click += delegate
      {
        // Without a selected number the click does nothing and the dialog stays open.
        if (t.Nummer.SelectedItem is not ObsaTraModule nummer) return;
        // Writes the typed description into the list item itself before it goes into the result.
        nummer.Description = t.Name.Text ?? "";
        ergebnis = new NeuesModul(nummer, t.Vorlage.SelectedItem as ObsaTraModule, t.Slave.IsChecked==true,t.Schloesser.SelectedIndex==0);
        dialog.Close();
      };
      t.Abbrechen.Click += delegate{ dialog.Close(); };
      // Closing by shortcut, like Abbrechen, leaves ergebnis null.
      dialog.KeyDown += (a, e) =>{ if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen)) dialog.Close(); };
      Tastatur.F1Anbinden(dialog, "Neues Modul anfügen");

      var tlp = new Grid() { ColumnDefinitions = new ColumnDefinitions("Auto,Auto"), RowDefinitions=new RowDefinitions ("Auto,Auto,Auto,Auto,Auto"), Margin = new Thickness(5, 10, 0, 0) };
      var canvas = new Canvas();

      #region Hilfsfunktionen

      // Places a label in column 0 and its field in column 1 of row r of the shared grid.
      void linie(int r, string text, Control feld)
      {
        var lbl = new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(3, 0, 6, 0) };
        Grid.SetRow(lbl, r);
        tlp.Children.Add(lbl);
        feld.Margin = new Thickness(3); feld.HorizontalAlignment = HorizontalAlignment.Left; Grid.SetRow(feld, r); Grid.SetColumn(feld, 1);
        tlp.Children.Add(feld);
      }

      // Overwrites whatever the user typed, e.g. master with number 7 gives "M07 ", slave gives
      // "S07 "; it runs on each number or role change.
      void bezeichnung()
      {
        if( t.Nummer.SelectedItem is ObsaTraModule n )
          t.Name.Text = ( t.Master.IsChecked == true ? "M" : "S" ) + n.Number.ToString("D2") + " ";
      }

      void platziere(Control c, double x, double y) { Canvas.SetLeft(c, x); Canvas.SetTop(c, y); canvas.Children.Add(c); }
      #endregion

      var rand = new Border { Width = 337, Height = 72, BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.FromRgb(160,160,160)), BorderThickness = new Thickness(1) };
      var artPanel = new Canvas(); Canvas.SetLeft(t.Slave, 6); Canvas.SetTop(t.Slave, 12); Canvas.SetLeft(t.Master, 6); Canvas.SetTop(t.Master, 35);
      artPanel.Children.Add(t.Slave); artPanel.Children.Add(t.Master); ;
      rand.Child = artPanel;
      linie(0, Ausgabetexte.NewModuleNumber, t.Nummer);
      linie(1, Ausgabetexte.FormConnectorEnum_COMPOSITE_SETTINGS, rand);
      linie(2, Ausgabetexte.NewModuleDescription, t.Name);
      linie(3, Ausgabetexte.Modul + " " + Ausgabetexte.Template, t.Vorlage);
      linie(4, Ausgabetexte.LockGroup, t.Schloesser);

      // The grid sits at the canvas origin; the button bar below starts at 267, and its height of
      // 52 ends exactly at the window height of 319.
      platziere(tlp, 0, 0);

      var knoepfe = new Avalonia.Controls.Canvas { Width = 615, Height = 52, Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.FromRgb(197, 197, 197)) };
      Canvas.SetLeft(t.Erstellen, 3); Canvas.SetTop(t.Erstellen, 7);
      Canvas.SetLeft(t.Abbrechen, 498); Canvas.SetTop(t.Abbrechen, 7);
      knoepfe.Children.Add(t.Erstellen); knoepfe.Children.Add(t.Abbrechen);
      platziere(knoepfe, 0, 267);

      dialog.Content = canvas;

      // The property is copied and cleared before the handler is attached, so a nested or later
      // ZeigeAsync call cannot run the same callback again.
      var automatik = Automatik;
      if (automatik != null )
      {
        Automatik = null;
        dialog.Opened += async (a, b) => await automatik(dialog, t);
      }

      await ImportTabelle.ZeigenAsync(dialog);

      // Only the Erstellen handler assigns ergebnis, so any other way of closing returns null.
      return ergebnis;
    }
  }

  public partial class FrmNewModuleTeile
  {
    /// <summary>
    /// The required controls are set when FrmNewModuleTeile is built, so the handlers and Automatik
    /// can rely on them.
    /// </summary>
    public required ComboBox Nummer { get; init; }
    public required ComboBox Vorlage { get; init; }
    public required ComboBox Schloesser { get; init; }
    public required TextBox Name { get; init; }
    public required RadioButton Slave { get; init; }
    public required RadioButton Master { get; init; }
    /// <summary>
    /// Set after construction, once the event handlers are wired, hence not required.
    /// </summary>
    public Button Erstellen { get; set; }
    public Button Abbrechen { get; set; }
  }
}
