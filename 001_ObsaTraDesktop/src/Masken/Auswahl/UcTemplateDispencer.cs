/*
 * Builds a template manager window with three linked levels: a type combo box, a description combo
 * box listing the templates of that type, and a grid of the data rows that belong to the chosen
 * template. A change of type refills the descriptions and selects the template passed in, and a
 * change of description reloads the rows, so one selection change can run through all three
 * levels. The header, row and delete actions open further dialogs, save through the two
 * controllers and then refill the affected level. Both combo boxes hold TemplateDispencer objects,
 * and the type list keeps one representative per type. A static hook and a text summary of the
 * current state let tests drive the window.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Template;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl
{ //
  // Considering these three dimensions
  // - Folder (= Product Type)
  // - File (= Product Description)
  // - Rows (= A file contains many items / rows)
  //
  // a few logic rules apply
  //
  // 1. Changing a template type selects the first description
  // 2. Changing a Description loads the associated rows
  //    (no multiple selection!)

  // This module takes care of all the logic considering this three dimensions

  public sealed partial class UcTemplateDispencer
  { private readonly TemplateDispencerCtl            templateDispencerCtl     = ObsaTraConfig.Instance.TemplateDispencerCtl;
    /// <summary>
    /// Both controllers come from the shared configuration instance; their reservoirs supply every
    /// template and row shown here, and their Delete calls remove data.
    /// </summary>
    private readonly TemplateDispencerDataCtl        templateDispencerDataCtl = ObsaTraConfig.Instance.TemplateDispencerDataCtl;

    // GUI
    private readonly TextBlock                       lblDescription2Wert      = new () { VerticalAlignment = VerticalAlignment.Center };

    // Data
    private readonly ObservableCollection<TemplateDispencerData> zeilen       = new ();

    // Test hook: runs once the window has opened
    public static Func<UcTemplateDispencer, Task>? Automatik { get; set; }
    /// <summary>
    /// Public so the static test hook can reach the buttons; all five are assigned in the
    /// constructor.
    /// </summary>
    public Button BtnNewTemplate, BtnEditTemplate, BtnDeleteTemplate, BtnAddTemplateEntry, BtnClose;

    /// <summary>
    /// Each call builds a new window, shows it and completes only when ImportTabelle.ZeigenAsync
    /// returns.
    /// </summary>
    public static async Task ZeigeAsync()
    { var dlg = new UcTemplateDispencer();
      // The hook is copied and the static property cleared before use, so a hook set once runs for
      // exactly one window.
      if (Automatik != null)
      { var aufgabe = Automatik; Automatik = null;
        // The hook starts when the window opens and its task is discarded, so ZeigeAsync does not
        // wait for it.
        dlg.Fenster.Opened += (_, _) => { _ = aufgabe(dlg); };
      }
      // The returned task ends only when ImportTabelle.ZeigenAsync finishes showing the window.
      await ImportTabelle.ZeigenAsync(dlg.Fenster);
    }

    public Window         Fenster { get; }
    /// <summary>
    /// Items are whole TemplateDispencer objects; the binding only chooses which property is shown,
    /// here Type.
    /// </summary>
    public ComboBox       CmbxType { get; } = new () { Width = 267, Height = 21, MinHeight = 0,
                                                       Classes = { "taltanor" },
                                                       DisplayMemberBinding = new Avalonia.Data.Binding("Type") };
    /// <summary>
    /// Shows Description, while SelectedItem stays the full TemplateDispencer that Gewaehlt and the
    /// row actions use.
    /// </summary>
    public ComboBox       CmbxDescription { get; } = new () { Width = 267, Height = 21, MinHeight = 0,
                                                              Classes = { "taltanor" },
                                                              DisplayMemberBinding = new Avalonia.Data.Binding("Description") };
    public DataGrid       Tabelle { get; }

    /// <summary>
    /// The local functions below add grid columns and must run after Tabelle is assigned, because
    /// they reach it when called.
    /// </summary>
    private UcTemplateDispencer()
    { // Local functions
      void        Text(string feld, string kopf) => Tabelle.Columns
                                                   .Add(new DataGridTextColumn
                                                        { Header  = kopf,
                                                          Binding = new Avalonia.Data.Binding(feld),
                                                          Width   = DataGridLength.SizeToHeader
                                                        });

      // Builds a read-only check box column; int.MinValue in an id marks a missing part, so a
      // valve id of int.MinValue shows an empty box.
      void        Haken(Func <TemplateDispencerData, bool> wert, string kopf)
                => Tabelle.Columns
                   .Add(new DataGridTemplateColumn
                        { Header       = kopf,
                          Width        = DataGridLength.SizeToHeader,
                          CellTemplate = new FuncDataTemplate <TemplateDispencerData>
                                         ((TemplateDispencerData d, INameScope _)
                                           => new CheckBox
                                              { IsChecked           = d != null && wert(d),
                                                IsEnabled           = false,
                                                HorizontalAlignment = HorizontalAlignment.Center,
                                                MinHeight           = 0,
                                                Padding             = new (0)
                                              })
                        });

      // Builds a 30-pixel icon button column; the click reads the row from the button's
      // DataContext and skips the action when that is not a TemplateDispencerData.
      void        Bild(string bild, Action <TemplateDispencerData> aktion)
                => Tabelle.Columns
                   .Add(new DataGridTemplateColumn
                        { Header       = "",
                          Width        = new DataGridLength(30),
                          CellTemplate = new FuncDataTemplate <TemplateDispencerData>(
                            (TemplateDispencerData d, INameScope _) =>
                            { var b = new Button();
                              b.Padding             = new (0);
                              b.Background          = Brushes.Transparent;
                              b.BorderThickness     = new (0);
                              b.HorizontalAlignment = HorizontalAlignment.Center;
                              b.Content             = new Image { Width = 16, Height = 16, Source = TaltanorBilder.Hole(bild) };
                              // The action is an Action, so the Task returned by the row methods
                              // is started here and not awaited.
                              b.Click              += (s, a) => { if (((s as Control)?.DataContext is TemplateDispencerData z)) aktion(z); };
                              return b;
                            }
                          )
                        });

      // The window is created first because FensterPosition and everything below configure or fill
      // it.
      Fenster           = ImportTabelle.Fenster("", 969, 552, true);
      FensterPosition.Anbinden(Fenster, FormConnectorEnum.TEMPLATE_DISPENCER, true);
      Fenster.WindowStartupLocation = WindowStartupLocation.CenterScreen;
      Fenster.Background = new SolidColorBrush(Color.FromRgb(225, 225, 225));

      // Title bar
      var titel         = new Border
                          { Height     = 40,
                            Background = new SolidColorBrush(Color.FromRgb(197, 197, 197)),
                            Padding    = new (6, 0),
                            Child      = new TextBlock
                                         { Text              = Ausgabetexte.TemplateDispencer,
                                           FontSize          = 20,
                                           VerticalAlignment = VerticalAlignment.Center
                                         }
                          };

      // Created ahead of the selector grid because Platziere places it in row 3 of that grid
      // rather than in the footer.
      BtnEditTemplate
                 = Knopf(Ausgabetexte.Edit   + " " + Ausgabetexte.TemplateDispencer,     "Edit_On_16px",     435, 24);

      // Template selector
      var tlp           = new Grid
                          { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto"),
                            RowDefinitions    = new RowDefinitions("30,30,30,30"),
                            Margin            = new (14, 26, 0, 0)
                          };

      // Each call sets the column, row and span, a 3-pixel side margin and vertical centring, then
      // adds the control to the selector grid.
      void              Platziere(Control c, int s, int z, int span = 1)
                    {   Grid.SetColumn    (c, s);
                        Grid.SetRow       (c, z);
                        Grid.SetColumnSpan(c, span);
                        c.Margin   = new (3, 0);
                        c.VerticalAlignment
                                   = VerticalAlignment.Center;
                        tlp.Children.Add (c);
                    }

      Platziere  (new TextBlock { Text = Ausgabetexte.Typ },                 0, 0);
      Platziere  (CmbxType,                                                  1, 0);
      Platziere  (new TextBlock { Text = Ausgabetexte.Description + " 1" },  0, 1);
      Platziere  (CmbxDescription,                                           1, 1);
      lblDescription2Wert.Text = Ausgabetexte.Description + " 2";
      // The caption set above is only a start value; FillGrid replaces it with the selected
      // template's Description2, and the three-column span gives that longer text room.
      Platziere  (lblDescription2Wert,                                       0, 2, 3);
      Platziere  (BtnEditTemplate,                                           0, 3, 2);
      BtnEditTemplate.HorizontalAlignment = HorizontalAlignment.Stretch;

      // The grid must exist before the column helpers run, because they add to Tabelle.Columns.
      Tabelle           = ImportTabelle.Neu(false);
      Tabelle.Background = new SolidColorBrush(Color.FromRgb(171, 171, 171));

      ExtrasSchrift.Setzen(Tabelle, 11, 11);

      // Columns appear in the order added: description, valve check, valve details, flow counter,
      // empty indicator, tap pool, then the edit and delete icons.
      Text       ("Description",        Ausgabetexte.Description);
      // Each check box tests a single id against int.MinValue; for example, a row with TapPoolId 5
      // shows a ticked tap pool box.
      Haken      (d => d.ValveId != int.MinValue,           Ausgabetexte.Valve);
      Text       ("TapLayoutTypeEnumDescription", "Layout");
      Text       ("ValveTypeDescription",         Ausgabetexte.Typ);
      Text       ("ValveMixPartnerDescription",   Ausgabetexte.MixPartner);
      Haken      (d => d.FlowCounterId != int.MinValue,     Ausgabetexte.FlowCounter);
      Text       ("FlowCounterTemplateDescription", Ausgabetexte.Typ);
      Haken      (d => d.EmptyIndicatorId != int.MinValue,  Ausgabetexte.EmptyIndicator);
      Text       ("EmptyIndicatorModeDescription", Ausgabetexte.Mode);
      Text       ("EmptyIndicatorTypeDescription", Ausgabetexte.Typ);
      Haken      (d => d.TapPoolId != int.MinValue,         Ausgabetexte.TapPool);
      Bild       ("Edit_On_16px",               z => ZeileBearbeitenAsync(z));
      Bild       ("Delete_On_16px",             z => ZeileLoeschenAsync(z));

      // Binding to the observable collection lets FillGrid refresh the grid by Clear and Add
      // without setting ItemsSource again.
      Tabelle.ItemsSource
                 = zeilen;

      // Docked at the bottom between the footer and the grid, this button adds a row to the
      // template selected in the description box.
      BtnAddTemplateEntry
                 = Knopf(Ausgabetexte.New + " " + Ausgabetexte.TemplateDispencerData, "Add_On_16px",      218, 32);
      BtnAddTemplateEntry.HorizontalAlignment = HorizontalAlignment.Left;
      BtnAddTemplateEntry.Margin              = new (14,6,0,17);

      BtnNewTemplate
                 = Knopf(Ausgabetexte.New    + " " + Ausgabetexte.TemplateDispencer,     "Add_On_16px",      161, 31);

      BtnDeleteTemplate
                 = Knopf(Ausgabetexte.Delete + " " + Ausgabetexte.TemplateDispencer,     "Delete_On_16px",   157, 31);

      // The button widths and heights are minimum sizes passed to Knopf.
      BtnClose   = Knopf(Ausgabetexte.MN_mniClose,                                       "Back_16px",        104, 31);

      // Footer
      var fuss          = new DockPanel
                          { Height        = 47,
                            Background    = new SolidColorBrush(Color.FromRgb(197, 197, 197)),
                            LastChildFill = false
                          };
      // The footer has LastChildFill off, so the close button stays at the right edge instead of
      // filling the space between.
      BtnNewTemplate   .Margin = new (3, 8, 3, 8);
      BtnDeleteTemplate.Margin = new (3, 8, 3, 8);
      BtnClose         .Margin = new (3, 8, 3, 8);
      DockPanel.SetDock(BtnNewTemplate,    Dock.Left);
      DockPanel.SetDock(BtnDeleteTemplate, Dock.Left);
      DockPanel.SetDock(BtnClose,          Dock.Right);
      fuss.Children.Add(BtnNewTemplate);
      fuss.Children.Add(BtnDeleteTemplate);
      fuss.Children.Add(BtnClose);

      var kListe        = new StackPanel();
      kListe.Children.Add(tlp);

      var dtExt         = new DockPanel();
      DockPanel.SetDock(titel,               Dock.Top);
      DockPanel.SetDock(kListe,              Dock.Top);
      DockPanel.SetDock(fuss,                Dock.Bottom);
      // Bottom docks stack inward in the order added, so the footer sits at the very bottom and
      // the add-row button just above it.
      DockPanel.SetDock(BtnAddTemplateEntry, Dock.Bottom);
      Tabelle.Margin    = new (14, 19, 11, 0);
      Tabelle.MinHeight = 100;
      dtExt.Children.Add(titel);
      dtExt.Children.Add(kListe);
      dtExt.Children.Add(fuss);
      dtExt.Children.Add(BtnAddTemplateEntry);
      // Added last, the grid takes all the space the docked parts leave, because the outer
      // DockPanel keeps its default LastChildFill.
      dtExt.Children.Add(Tabelle);

      Fenster    .Content
                 = new UserControl { Classes = { "maske" }, Content = dtExt };

       // A type change refills the description list, whose SelectedItem assignment fires the
       // handler below, so one type change also reloads the grid.
       CmbxType .SelectionChanged
                 += (_, _) =>
                    FillDrpTemplatesDescription(CmbxType.SelectedItem as TemplateDispencer);

       // A description change, by the user or by code, reloads the rows of the newly selected
       // template, or clears them when nothing is selected.
       CmbxDescription.SelectionChanged
                 += (_, _) =>
                    FillGrid(CmbxDescription.SelectedItem as TemplateDispencer);

       BtnEditTemplate  .Click += async (_, _) => await KopfBearbeitenAsync();
       BtnNewTemplate   .Click += async (_, _) => await KopfNeuAsync();
       BtnDeleteTemplate.Click += async (_, _) => await VorlageLoeschenAsync();
       BtnAddTemplateEntry
                        .Click += async (_, _) => await ZeileNeuAsync();
       // Close is synchronous; the other handlers await their dialogs.
       BtnClose         .Click += (_, _) => Fenster.Close();

      // Data loads after the handlers are wired, so the selections made while loading also run the
      // chain above.
      LoadData();

    }

    // ------------------------------------------
    // Buttons with an image and a text
    // ------------------------------------------

    internal static Button Knopf(string text, string bild, double breite, double hoehe)
                => new Button
                   { Content     = new StackPanel
                                   { Orientation   = Avalonia.Layout.Orientation.Horizontal,
                                     Spacing       = 4,
                                     HorizontalAlignment
                                                   = HorizontalAlignment.Center,
                                     Children      = { new Image { Width  = 16,
                                                                   Height = 16,
                                                                   Source = TaltanorBilder.Hole(bild)
                                                                 },
                                                       new TextBlock { Text = text,
                                                                       VerticalAlignment
                                                                            = VerticalAlignment.Center
                                                                     }
                                                     }
                                   },
                     MinWidth                      = breite,
                     Height                        = hoehe,
                     Classes                       = { "taltanorKnopf" },
                     HorizontalContentAlignment    = HorizontalAlignment.Center,
                     VerticalContentAlignment      = VerticalAlignment.Center,
                   };

    // ------------------------------------------
    // Internal states
    // ------------------------------------------

    // Selected template (along three dimensions), or null
    private TemplateDispencer? Gewaehlt
                 => CmbxDescription.SelectedItem as TemplateDispencer;


    // ------------------------------------------
    // Synchronize GUI and data source
    // ------------------------------------------

    private void LoadData()
    {
      // Type items are rebuilt from the reservoir on every call; the old selection is dropped and
      // picked again by the caller.
      FillDrpTemplateType();
      // Selecting index 0 already fires the chain; the explicit calls below then cover an empty
      // type list, where they clear the description box and the rows.
      if (CmbxType.ItemCount > 0)
        CmbxType.SelectedIndex = 0;

      FillDrpTemplatesDescription(CmbxType.SelectedItem as TemplateDispencer);
      FillGrid(Gewaehlt);
    }

    /// <summary>
    /// Groups every template by Type and keeps the first of each group; with types A, A, B the
    /// combo box holds two entries, each a template.
    /// </summary>
    private void FillDrpTemplateType()
    {  // One entry per product type
       CmbxType.ItemsSource = templateDispencerCtl.GetReservoir().GetSmartProducts()
                                        .GroupBy(p => p.Type)
                                        .Select (g => g.First())
                                        .ToList();
    }

    /// <summary>
    /// Matches by Type, not by reference, because the type entry is whichever template came first
    /// in its group; each match fires a type change.
    /// </summary>
    private void SelectType(TemplateDispencer t)
    { foreach (var e in CmbxType.Items.OfType<TemplateDispencer>())
        if (e.Type.Equals (t.Type))
            CmbxType.SelectedItem = e;
    }

    /// <summary>
    /// A null template clears the description list; the rows are left for the caller to clear, as
    /// LoadData does with FillGrid.
    /// </summary>
    private void FillDrpTemplatesDescription(TemplateDispencer? t)
    { if (t == null)
        { CmbxDescription.ItemsSource = null;
          return;
        }

      // Fill the description dropdown with all items with the same type
      // Sort alphabetically, select the given template
      CmbxDescription.ItemsSource = templateDispencerCtl.GetReservoir().GetSmartProducts()
                                              .Where (s => t.Type.Equals(s.Type))
                                              .OrderBy(y => y.Description)
                                              .ToList();
      // Selecting the passed template fires the description handler and loads its rows; the type
      // entry itself is always one of the listed templates.
      CmbxDescription.SelectedItem = t;

    }

    private void FillGrid(TemplateDispencer? t)
    {
      // Fill the grid with contents of the current TemplateDispencer
      zeilen.Clear();
      // Rows are cleared before this check, so a null template leaves an empty grid and the label
      // keeps its previous text.
      if (t == null) return;
      lblDescription2Wert.Text = t.Description2;

      // An id of int.MinValue marks a template with no id yet, and it gets no rows; otherwise rows
      // are those whose TemplateDispencerId equals it.
      if (t.Id != int.MinValue)
      { foreach (var z in templateDispencerDataCtl.GetReservoir().GetSmartProducts()
                        .Where (x => x.TemplateDispencerId.Equals (t.Id)))
          zeilen.Add(z);
      }
    }

    // ------------------------------------------
    // Button actions
    // ------------------------------------------

    // ----------- Header (first screen)
    public async Task KopfNeuAsync()
    { var a = await UcTemplateDispencerHeader.ZeigeAsync(new TemplateDispencer(), true);
      // A null result means the header dialog gave nothing back, and the window is left as it was.
      if (a != null)
      { FillDrpTemplateType();
        // The type list is refilled first so a new type appears; selecting it loads that type's
        // first template, then the next call selects the dialog's result.
        SelectType(a);
        FillDrpTemplatesDescription(a);
      }
    }
    public async Task KopfBearbeitenAsync()
    { var t = Gewaehlt;
      // The same object is passed to the dialog and used to reselect, so edits to it carry into
      // the refreshed lists.
      if (t != null && await UcTemplateDispencerHeader.ZeigeAsync(t, false) != null)
      { FillDrpTemplateType();
        SelectType(t);
        FillDrpTemplatesDescription(t);
      }
    }

    public async Task VorlageLoeschenAsync()
    { var t = Gewaehlt;
      // Without a selected description there is nothing to delete, and no prompt is shown.
      if (t == null) return;
      // The confirmation text puts the type caption and the template's Description2 in place of
      // "{0}"; only Ja deletes.
      if (await Dialog.ZeigeAsync(Ausgabetexte.AskApplyToDelete.Replace("{0}",
                                    Ausgabetexte.Typ + " " + Ausgabetexte.TemplateDispencer + " " + t.Description2),
                                  Ausgabetexte.Delete, DialogKnoepfe.JaNein)
                              == DialogErgebnis.Ja)
      { templateDispencerCtl.Delete(t, null);
       // A full reload follows the delete, so the first type is selected again rather than the
       // deleted template's type.
       LoadData();
      }
    }

    // ----------- Description (second screen)

    public async Task ZeileNeuAsync()
    {
      // A new row needs a selected template, because its TemplateDispencerId comes from that
      // template's id.
      var t = Gewaehlt;
      if (t == null) return;
      // A new row gets only the parent id here; the data dialog fills in the rest.
      await UcTemplateDispencerData.ZeigeAsync(t, new TemplateDispencerData { TemplateDispencerId = t.Id }, true);
      // The grid is reloaded whatever the dialog returns.
      FillGrid(t);
    }

    public async Task ZeileBearbeitenAsync(TemplateDispencerData d)
    {
      // The selection is read again at click time; it can be null, and is passed to the dialog as
      // it is.
      var t = Gewaehlt;
      // The grid reloads only when the data dialog returns true.
      if (await UcTemplateDispencerData.ZeigeAsync(t, d, false))
        FillGrid(t);
    }

    public async Task ZeileLoeschenAsync(TemplateDispencerData d)
    {
      // The prompt names the row by its Description; the row passed in is the one from the clicked
      // grid line.
      if (await Dialog.ZeigeAsync(Ausgabetexte.AskApplyToDelete.Replace("{0}", Ausgabetexte.TemplateDispencerData + " " + d.Description),
                                  Ausgabetexte.Delete, DialogKnoepfe.JaNein)
                              == DialogErgebnis.Ja)
      { templateDispencerDataCtl.Delete(d, null);
       // After deleting, the rows are reloaded for the template still selected, so the deleted row
       // drops out of the grid.
       FillGrid(Gewaehlt);
      }
    }

    // ------------------------------------------
    // Interface for testing
    // ------------------------------------------

    public string TestZustand()
     => $"Typen {CmbxType.ItemCount} " +
        $"'{(CmbxType.SelectedItem as TemplateDispencer)?.Type}', " +
        $"Vorlagen {CmbxDescription.ItemCount} " +
        $"'{Gewaehlt?.Description}' / " +
        $"'{lblDescription2Wert.Text}', " +
        $"Zeilen {zeilen.Count}: " + string.Join(" | ",
          zeilen.Select (z => $"{z.Description} [V={z.ValveId != int.MinValue} {z.TapLayoutTypeEnumDescription} {z.ValveTypeDescription} " +
                              $"MP '{z.ValveMixPartnerDescription}' FC={z.FlowCounterId != int.MinValue} " +
                              $"'{z.FlowCounterTemplateDescription}' LM={z.EmptyIndicatorId != int.MinValue} TP={z.TapPoolId != int.MinValue}]"));

  }
}
