using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using System.Net;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Client;

namespace ObsaTra.Desktop.Masken.Auswahl;

// Programm/Datei -> Download: IP-Adresse eingeben, Daten vom ObsaTra uebertragen.
// Optional automatisiert: nach dem Oeffnen eine Aktion ausfuehren.
public sealed partial class UcDownload
{
    // Automatisierung der UI-Paritaet: wird einmalig ausgefuehrt, sobald das Fenster geoeffnet ist.
    public static Func<UcDownload, Task>? Automatik { get; set; }
    public Button BtnDownload, BtnCancel;
    public Window Fenster { get; }
    public TextBox EdtIpAddress { get; }
    // IP-Adresse nach erfolgreichem Download (sonst null).
    public string? IpAddress { get; private set; }
    // Nach dem Schliessen: true = Download abgeschlossen.
    public bool Ergebnis { get; private set; }
    // Dialog oeffnen (wartet bis das Fenster geschlossen wird) und Ergebnis liefern.
    public static async Task<(bool Erg, string? Ip)> ZeigeAsync()
    {
        var dlg = new UcDownload();
        if (Automatik != null)
        {
            // Copy the hook and clear the static, so it runs for this dialog only.
            var aktion = Automatik;
            Automatik = null;
            dlg.Fenster.Opened += (_, _) => aktion(dlg);
        }
        // Returns only once the window is closed, so Ergebnis and IpAddress are final.
        await ImportTabelle.ZeigenAsync(dlg.Fenster);
        return (dlg.Ergebnis, dlg.IpAddress);
    }
    private UcDownload()
    {
        Fenster = ImportTabelle.Fenster(Ausgabetexte.Download, 400, 198, true);
        Fenster.Background = Uebertragung.MaskenFlaeche;

        EdtIpAddress = new TextBox { Width = 198, Height = 20, MinHeight = 0, Padding = new Thickness(2, 1) };  // Designer: Anker X=119,Y=50,W=198,H=20
        BtnDownload = Uebertragung.Knopf(Ausgabetexte.Download, "Download_16px", 110, 42, 16, false);
        BtnCancel = Uebertragung.Knopf(Ausgabetexte.Cancel, "Cancel_On_32px", 108, 40, 32, false);

        // Freie Positionierung wie im Designer (Anker: Download X=8 Y=3 W=110, Abbrechen rechtsbuendig)
        var spButtons = new Canvas { Height = 51 };
        Uebertragung.Setze(spButtons, BtnDownload, 8, 3);
        // 400 - 120 = 280 puts the cancel button flush with the right edge.
        Uebertragung.Setze(spButtons, BtnCancel, 280, 5);   // rechtsbuendig zur Fensterbreite (X=400-120)

        var spRoot = new Canvas();   // nur die IP-Zeile
        Uebertragung.Setze(spRoot, new TextBlock { Text = V2Texte.AP_IpAdresse }, 26, 53);
        Uebertragung.Setze(spRoot, EdtIpAddress, 119, 50);

        var span = new DockPanel { Margin = new Thickness(0, 5, 0, 0) };
        // The button row is docked first at the bottom; the IP canvas, added last, fills the rest.
        DockPanel.SetDock(spButtons, Dock.Bottom);
        span.Children.Add(spButtons);
        span.Children.Add(spRoot);

        Fenster.Content = new UserControl { Classes = { "maske" }, Content = span };

        EdtIpAddress.Text = ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.LAST_UPLOAD_IP);

        BtnDownload.Click += async (_, _) => await DownloadAsync();
        BtnCancel.Click += (_, _) => Fenster.Close();
        Fenster.KeyDown += (_, e) =>
        {
            if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen))
            {
                Fenster.Close();
            }
        };
    }
    // Download ausloesen (Daten vom ObsaTra uebertragen); IpAddress aus Edit
    async Task DownloadAsync()
    {
        var actIP = EdtIpAddress.Text ?? "";
        // aktuelle DB vor Neuanlage der temporaeren Datenbank packen
        var factory = DataLoaderFactory.Instance;
        // Config connections are closed before packing, so the database is not held open while it
        // is packed and replaced.
        factory.CloseKonfigConnections();
        // Packing and creating the folder happen before the job and run even if the download later
        // fails or is cancelled.
        factory.PackActTempDataBase();
        factory.CreateDownloadFolder();   // Download-Ordner anlegen
        var job = new PleaseWaitForm(PleaseWaitJob.DOWNLOAD_DATA);
        job.SetDownloadDataParm(actIP);
        if (await job.ZeigeAsync() == BitteWartenErgebnis.Ok)
        {
            // IpAddress is set only on success; otherwise the caller gets null.
            IpAddress = actIP;
            // frisch geladene Daten gelten als synchron
            factory.TaltanorComposite?.MarkSyncedAfterDownload();
            Ergebnis = true;
        }
        // The window closes whatever the outcome; a failure is reported through Ergebnis being
        // false.
        Fenster.Close();
    }
    // Zustand fuer Paritaetstests
    public string TestZustand() =>
        $"Titel '{Fenster.Title}' Ip '{EdtIpAddress.Text}'";
}
