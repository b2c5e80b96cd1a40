/*
 * Builds the upload dialog in code, with an IP text box, a device combo box and Reload, Upload and
 * Cancel buttons placed at fixed canvas coordinates. ZeigeAsync creates the dialog, optionally
 * attaches a one-shot automation action to the window's Opened event, waits for the window to
 * close and returns Ergebnis. While the window is open, a 500 ms timer polls
 * DataLoaderFactory.UpdateSSA and rebuilds the device list whenever it reports new data. Choosing
 * a device copies its IP into the text box. UploadAsync checks the target, remembers the IP as the
 * last one used, and then either shows an error or runs the upload job and closes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model;
using ObsaTra.Model.Client;
using ObsaTra.Model.Components;

namespace ObsaTra.Desktop.Masken.Auswahl;

// Programm/Datei -> Upload: IP-Adresse, gefundene ObsaTras, Daten zum ObsaTra
// uebertragen. Aktiver ObsaTra wird automatisch ausgewaehlt (Auswahllogik gleicher Identitaet).
// Fuer die UI-Paritaet kann nach dem Oeffnen des Fensters eine Automatik ausgefuehrt werden.
// Waehrend das Fenster offen ist, laeuft im Hintergrund eine ObsaTra-Suche, deren Ergebnisse
// in die ObsaTra-Auswahl uebernommen werden.
public sealed partial class UcUpload
{
    public Window Fenster { get; }
    public TextBox EdtIpAddress { get; }
    public ComboBox CmbxObsaTras { get; }
    // Nach dem Schliessen: true = Upload abgeschlossen.
    public bool Ergebnis { get; private set; }
    // Dialog oeffnen (wartet bis das Fenster geschlossen wird) und Ergebnis liefern.
    public static async Task<bool> ZeigeAsync()
    {
        // The dialog is built before the automation is wired, because the action needs the
        // dialog's window.
        var dlg = new UcUpload();
        if (Automatik != null)
        {
            // The static action is copied and then cleared, so it runs for this dialog only, and
            // later calls see null unless a caller sets it again.
            var aktion = Automatik;
            Automatik = null;
            dlg.Fenster.Opened += (_, _) => aktion(dlg);
        }
        // Returns only after the window closes; Ergebnis stays false unless the upload job in
        // UploadAsync returned Ok.
        await ImportTabelle.ZeigenAsync(dlg.Fenster);
        return dlg.Ergebnis;
    }
    // Automatisierung der UI-Paritaet: wird einmalig ausgefuehrt, sobald das Fenster geoeffnet ist.
    public static Func<UcUpload, Task>? Automatik { get; set; }
    public Button BtnReload, BtnUpload, BtnCancel;
    /// <summary>
    /// Starts at default(DateTime) and moves forward to a tick's start time only when UpdateSSA
    /// returns true.
    /// </summary>
    DateTime _lastUpdateSSAs = new();
    readonly DispatcherTimer _tmrSearchSscsUpdate;
    private UcUpload()
    {
        Fenster = ImportTabelle.Fenster(Ausgabetexte.Upload, 598, 186, true);
        Fenster.Background = Uebertragung.MaskenFlaeche;

        EdtIpAddress = new TextBox { Width = 98, Height = 20, MinHeight = 0, Padding = new Thickness(2, 1) };
        CmbxObsaTras = new ComboBox { Width = 358, Height = 21, MinHeight = 0, Padding = new Thickness(4, 0) };
        var refreshImage = new Image { Width = 16, Height = 16, Source = TaltanorBilder.Hole("Refresh_16px") };
        // Reload-Knopf (Anker X=535,Y=3,W=50,H=23)
        BtnReload = new Button
        {
            Width = 50,
            Height = 23,
            MinHeight = 0,
            Padding = new Thickness(0),
            Classes = { "taltanorKnopf" },
            Content = refreshImage,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            IsEnabled = Netzbetrieb.Freigegeben
        };
        ToolTip.SetTip(BtnReload, Ausgabetexte.Refresh);
        BtnUpload = Uebertragung.Knopf(Ausgabetexte.UploadData, "Upload_16px", 462, 36, 16, false);
        BtnCancel = Uebertragung.Knopf(Ausgabetexte.Cancel, "Cancel_On_32px", 117, 34, 32, false);

        // Freie Positionierung wie im Designer (lose Kinder, kein StackPanel): Canvas als Eltern.
        var spRoot = new Canvas { Margin = new Thickness(0, 5, 0, 0) };
        Uebertragung.Setze(spRoot, new TextBlock { Text = V2Texte.AP_IpAdresse }, 3, 8);
        Uebertragung.Setze(spRoot, EdtIpAddress, 67, 3);
        Uebertragung.Setze(spRoot, CmbxObsaTras, 171, 3);
        Uebertragung.Setze(spRoot, BtnReload, 535, 3);
        Uebertragung.Setze(spRoot, BtnUpload, 67, 52);
        Uebertragung.Setze(spRoot, BtnCancel, 412, 114);

        Fenster.Content = new UserControl { Classes = { "maske" }, Content = spRoot };

        EdtIpAddress.Text = ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.LAST_UPLOAD_IP);

        // The list is filled before the SelectionChanged handler below is attached, so the initial
        // auto-selection does not overwrite the IP prefilled from the configuration.
        FillCmbxObsaTras();

        CmbxObsaTras.SelectionChanged += (_, _) =>
        {
            if (CmbxObsaTras.SelectedItem is ComboBoxItem sel &&
                sel.Tag is TaltanorModule m)
            {
                // The IP comes from the module stored in Tag, not from the displayed text.
                EdtIpAddress.Text = m.GetIpAddress();
            }
        };

        BtnReload.Click += async (_, _) =>
        {
            // Reload only empties the list and the IP field and starts the search; the found
            // devices show up later through the timer tick.
            CmbxObsaTras.Items.Clear();
            CmbxObsaTras.PlaceholderText = Ausgabetexte.AutomaticObsaTraSearchRunning;
            EdtIpAddress.Text = "";
            await DataLoaderFactory.Instance.SearchSSAAsync();
        };

        BtnUpload.Click += async (_, _) => await UploadAsync();
        BtnCancel.Click += (_, _) => Fenster.Close();
        Fenster.KeyDown += (_, e) =>
        {
            if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen))
            {
                Fenster.Close();
            }
        };
        // Waehrend das Fenster offen ist, laeuft eine ObsaTra-Suche im Hintergrund und
        // aktualisiert die ObsaTra-Auswahl.
        _tmrSearchSscsUpdate = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        _tmrSearchSscsUpdate.Tick += (_, _) =>
        {
            // The time is captured before UpdateSSA runs, so the next poll's threshold is the
            // start of this tick.
            var now = DateTime.Now;
            if (DataLoaderFactory.Instance.UpdateSSA(_lastUpdateSSAs))
            {
                _lastUpdateSSAs = now;
                FillCmbxObsaTras();
            }
        };
        // The timer runs only while the window is open, and stopping it on Closed ends the polling
        // and refills after the dialog is gone.
        Fenster.Opened += (_, _) => _tmrSearchSscsUpdate.Start();
        Fenster.Closed += (_, _) => _tmrSearchSscsUpdate.Stop();
    }

    void FillCmbxObsaTras()
    {
        CmbxObsaTras.Items.Clear();
        foreach (var obsaTra in Uebertragung.WaehlbareGeraete())
        {
            CmbxObsaTras.Items.Add(new ComboBoxItem
            {
                Content = obsaTra.DisplayMember,
                Tag = obsaTra
            });
        }

        // Once the list is rebuilt, the selection is reset and the placeholder shows the
        // missing-selection text with "{0}" replaced by "obsatra".
        CmbxObsaTras.PlaceholderText = Ausgabetexte.MissingSelection.Replace("{0}", "obsatra");
        CmbxObsaTras.SelectedItem = null;

        // Bei aktivem Modul den ObsaTra gleicher Identitaet auswaehlen
        var factory = DataLoaderFactory.Instance;
        if (factory.GetActiveModule() != null)
        {
            // If several entries share the active module's identity, the last one wins; if none
            // match, the selection stays null. When a refill from the timer sets an item here, the
            // handler above copies that device's IP into the text box.
            CmbxObsaTras.SelectedItem = CmbxObsaTras.Items.OfType<ComboBoxItem>()
                .LastOrDefault(i => i.Tag is TaltanorModule m && m.HasSameIdentity(factory.IpAddress));
        }
    }

    // Upload ausloesen (Daten zum ObsaTra uebertragen). IpAddress aus Edit
    async Task UploadAsync()
    {
        var actIP = EdtIpAddress.Text ?? "";
        var vers = await ObsaTraClientProzessor.GetMainVersion(actIP);
        // The IP is saved as the last upload IP before any error check, so even a rejected target
        // is prefilled next time.
        ObsaTraConfig.Instance.SetConfigValue(ObsaTraConfigEnum.LAST_UPLOAD_IP, actIP);

        // A non-null text is an error message; it is shown, and the window stays open so the user
        // can correct the IP.
        var txt = DataLoaderFactory.Instance.GetTransferError(vers, actIP);
        if (txt != null)
        {
            await Dialog.ZeigeAsync(txt, Ausgabetexte.Error, DialogKnoepfe.Ok);
        }
        else
        {
            var job = new PleaseWaitForm(PleaseWaitJob.UPLOAD_DATA);
            job.SetUploadObsatraParm(actIP);
            var erg = await job.ZeigeAsync();
            // Ergebnis is true only for an Ok result, and the window closes after the job whatever
            // its outcome.
            Ergebnis = erg == BitteWartenErgebnis.Ok;
            Fenster.Close();
        }
    }

    // Zustand fuer Paritaetstests
    public string TestZustand() =>
        $"Titel '{Fenster.Title}' Ip '{EdtIpAddress.Text}' Geräte {CmbxObsaTras.Items.Count} " +
        $"Platzhalter '{CmbxObsaTras.PlaceholderText}' " +
        $"Reload {(BtnReload.IsEnabled ? "aktiv" : "grau")}";
}
