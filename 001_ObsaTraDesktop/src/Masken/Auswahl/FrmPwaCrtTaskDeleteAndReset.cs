/*
 * Builds a dialog with one restart button and seven delete or reset buttons, and returns the
 * device task that was chosen in it. Each task button asks `_pwaConnection` for a `PwaTask`,
 * stores it in `PwaTask`, and opens `FrmPwaCrtTask` to ask for the execution time. If that dialog
 * confirms, the button sets `Ok` and closes the window. `ZeigeAsync` returns `PwaTask` only when
 * `Ok` is set, so Cancel or the cancel shortcut returns null. The delete buttons are disabled when
 * the device's major software version is below 64.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.PWA;

namespace ObsaTra.Desktop.Masken.Auswahl
{
  public sealed partial class FrmPwaCrtTaskDeleteAndReset
  {
    private readonly PwaConnection _pwaConnection;

    /// <summary>
    /// One-shot hook: `ZeigeAsync` clears it and runs it with the form once the window's `Opened`
    /// event fires, so it applies to a single showing.
    /// </summary>
    public static Func<FrmPwaCrtTaskDeleteAndReset, Task>? Automatik { get; set; }
    public Button BtnRestartObsatra, BtnSave, BtnCancel;
    private readonly List<Button> _loesch = [];

    public Window Fenster { get; }

    public PwaTask? PwaTask { get; private set; }

    public bool Ok { get; private set; }

    /// <summary>
    /// The buttons are in the order of `aufgaben`, and the button at index i sits in grid row i+1.
    /// </summary>
    public IReadOnlyList<Button> LoeschKnoepfe => _loesch;

    public static async Task<PwaTask?> ZeigeAsync(PwaConnection pwaConnection)
    {
      var frm = new FrmPwaCrtTaskDeleteAndReset(pwaConnection);
      if(Automatik is { } auto)
      {
        // It is cleared before the window is shown so that a later call does not run the same hook
        // again.
        Automatik = null;
        frm.Fenster.Opened += (_, _) => auto(frm);
      }
      await ImportTabelle.ZeigenAsync(frm.Fenster);
      // Execute also sets `Ok`, so it returns the task last stored by a task button, or null if
      // none was used.
      return frm.Ok ? frm.PwaTask : null;
    }

    private FrmPwaCrtTaskDeleteAndReset(PwaConnection pwaConnection)
    {
      _pwaConnection = pwaConnection;

      // Große Taste: Text mittig, Symbol rechts.
      Button Gross(string text, string bild)
      {
        // The text fills the star column and the 32px image takes the Auto column on the right.
        var g = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        g.Children.Add(new TextBlock
        {
          Text = text,
          TextAlignment = TextAlignment.Center,
          HorizontalAlignment = HorizontalAlignment.Center,
          VerticalAlignment = VerticalAlignment.Center
        });
        var bildKnopf = new Image { Width = 32, Height = 32, Source = TaltanorBilder.Hole(bild) };
        Grid.SetColumn(bildKnopf, 1);
        g.Children.Add(bildKnopf);
        return new Button
        {
          Content = g,
          Margin = new Thickness(3),
          Padding = new Thickness(4, 2),
          MinHeight = 0,
          Classes = { "taltanorKnopf" },
          HorizontalAlignment = HorizontalAlignment.Left,
          VerticalAlignment = VerticalAlignment.Top,
          HorizontalContentAlignment = HorizontalAlignment.Left,
          VerticalContentAlignment = VerticalAlignment.Top
        };
      }

      Fenster = ImportTabelle.Fenster(Ausgabetexte.SpecialFunctions, 381, 552, true);
      Fenster.Background = Uebertragung.MaskenFlaeche;
      BtnRestartObsatra = Gross(Ausgabetexte.Restart + " obsatra", "Restart_32px");
      (string Text, string Bild, string Detail, string Info)[] aufgaben =
      [
        (V2Texte.AP_BetriebsdatenLoeschen + Environment.NewLine + V2Texte.AP_KonfigBleibt, "Edit_On_32px", "operating_record", V2Texte.AP_BetriebsdatenInfo),
        (V2Texte.AP_ArbeitsdatenLoeschen + Environment.NewLine + V2Texte.AP_KreditDebitDaten, "Edit_On_32px", "working_entries", V2Texte.AP_ArbeitsdatenInfo),
        (V2Texte.AP_RechnungenLoeschen, "Edit_On_32px", "generated_bills", V2Texte.AP_RechnungenInfo),
        (V2Texte.AP_BuchungsjournalLoeschen, "Edit_On_32px", "transaction_journal", V2Texte.AP_BuchungsjournalInfo),
        (V2Texte.AP_AktionsjournalLoeschen, "Edit_On_32px", "system_journal", V2Texte.AP_AktionsjournalInfo),
        (V2Texte.AP_ZapfjournalLoeschen, "Edit_On_32px", "tap_journal", V2Texte.AP_ZapfjournalInfo),
        (V2Texte.AP_Werkseinstellungen, "CreateTemplate_32px", "reset_to_factory_settings", V2Texte.AP_WerkseinstellungenInfo)
      ];

      // There are eight rows of 50: row 0 holds the restart button and rows 1 to 7 hold the seven
      // tasks.
      var grid = new Grid { Width = 370, Height = 499 };
      grid.RowDefinitions = new RowDefinitions("50,50,50,50,50,50,50,50,20");
      grid.Children.Add(BtnRestartObsatra);
      // For example, major version 63 disables every delete button, and `LoeschAufgabeAsync`
      // repeats the same check.
      var geht = _pwaConnection.PwaDevice.SoftwareVersionMajor >= 64;
      for(var i = 0; i < aufgaben.Length; i++)
      {
        // `auf` is declared inside the loop, so each click handler captures its own `Detail` and
        // `Info`.
        var auf = aufgaben[i];
        var btn = Gross(auf.Text, auf.Bild);
        btn.IsEnabled = geht;
        btn.Click += async (_, _) => await LoeschAufgabeAsync(auf.Detail, auf.Info);
        Grid.SetRow(btn, i + 1);
        grid.Children.Add(btn);
        _loesch.Add(btn);
      }

      BtnSave = ImportTabelle.Knopf(Ausgabetexte.Execute, "Save_On_32px", 105, 40, 32);
      BtnCancel = ImportTabelle.Knopf(Ausgabetexte.Cancel, "Cancel_On_32px", 110, 40, 32);
      var actionBar = new DockPanel { Height = 40, LastChildFill = false };
      DockPanel.SetDock(BtnSave, Dock.Left);
      DockPanel.SetDock(BtnCancel, Dock.Right);
      actionBar.Children.Add(BtnSave);
      actionBar.Children.Add(BtnCancel);

      var positionCanvas = new Canvas();
      Uebertragung.Setze(positionCanvas, grid, 3, 3);
      var root = new DockPanel { Margin = new Thickness(4, 0, 4, 4) };
      DockPanel.SetDock(actionBar, Dock.Bottom);
      root.Children.Add(actionBar);
      root.Children.Add(positionCanvas);
      Fenster.Content = root;

      BtnRestartObsatra.Click += async (_, _) => await BtnRestartObsatra_ClickAsync();
      // Execute creates no task itself; it only confirms whatever is already in `PwaTask`.
      BtnSave.Click += (_, _) => { Ok = true; Fenster.Close(); };
      BtnCancel.Click += (_, _) => { Ok = false; Fenster.Close(); };
      Fenster.KeyDown += (_, e) =>
      {
        if(Tastenkuerzel.Passt(e, TastenAktion.Abbrechen))
        {
          Ok = false;
          Fenster.Close();
        }
      };
    }

    public async Task BtnRestartObsatra_ClickAsync()
    {
      // The task is stored before the choice is made, so it stays in `PwaTask` even if the choice
      // is dismissed.
      PwaTask = _pwaConnection.CrtRestartTask();
      var art = await Dialog.AuswahlAsync([Ausgabetexte.Hard_Reboot, Ausgabetexte.Soft_Restart],
                                          V2Texte.AP_SsaNeustart, Ausgabetexte.Restart, -1, Ausgabetexte.Hard_Reboot);
      // A null result means the choice was dismissed, and the window stays open.
      if(art == null)
        return;

      // Only a hard reboot sets `TaskDetail1`; a soft restart leaves the task as `CrtRestartTask`
      // built it.
      if(Ausgabetexte.Hard_Reboot.Equals(art))
        PwaTask.TaskDetail1 = "reboot";

      if(await FrmPwaCrtTask.ZeigeAsync(_pwaConnection, PwaTask, PwaTaskMode.ASK_EXECUTE_TIME))
      {
        Ok = true;
        Fenster.Close();
      }
    }

    public async Task LoeschAufgabeAsync(string detail, string info)
    {
      // This guards direct calls as well, since the buttons are already disabled below version 64.
      if(_pwaConnection.PwaDevice.SoftwareVersionMajor < 64)
      {
        await Dialog.ZeigeAsync(Ausgabetexte.SupportFromVersion.Replace("{0}", "64.0.0"), "", DialogKnoepfe.Ok);
        return;
      }
      // `detail` is the task key from `aufgaben`, for example "tap_journal" for the tap journal
      // button.
      PwaTask = _pwaConnection.CrtDeleteResetTask(detail);
      if(await FrmPwaCrtTask.ZeigeAsync(_pwaConnection, PwaTask, PwaTaskMode.ASK_EXECUTE_TIME, info))
      {
        Ok = true;
        Fenster.Close();
      }
    }

    public string Zustand()
    {
      // Reads the `TextBlock` in column 0 of a `Gross` button, turns line breaks into " / " and
      // marks disabled buttons with " (grau)", giving for example "A / B (grau)".
      string T(Button b) => ((b.Content as Grid)?.Children[0] as TextBlock)?.Text?.Replace(Environment.NewLine, " / ")
                            + (b.IsEnabled ? "" : " (grau)");
      return "Restart: " + T(BtnRestartObsatra) + " | " + string.Join(" | ", _loesch.Select(T));
    }

    /// <summary>Saves a picture of the window as it is shown (the start options' "foto" step).</summary>
    public void SpeichereFotoPublik(string pfad)
    {
      // The pixel size is the window's bounds cast to int, which truncates any fraction.
      using var bild = new Avalonia.Media.Imaging.RenderTargetBitmap(new PixelSize((int)Fenster.Bounds.Width, (int)Fenster.Bounds.Height));
      bild.Render(Fenster);
      bild.Save(pfad);
    }
  }
}
