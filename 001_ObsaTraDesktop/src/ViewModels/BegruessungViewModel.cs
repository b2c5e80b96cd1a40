/*
 * Welcome-screen view model that shows either the recently opened files or, while converting, the
 * available target versions, together with the LAN devices found by discovery. Two dispatcher
 * timers run from construction on: one mirrors the discovery search state and reloads the device
 * list when UpdateSSA reports a change, the other refreshes device status images. Clicks are only
 * routed to host-assigned callbacks (open, convert, new, pick file); when a callback is unset, its
 * action does nothing. Aktualisieren decides which list is shown, and a Cancel entry calls it
 * again to return to the recent-files view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Mux;

namespace ObsaTra.Desktop.ViewModels;

/// <summary>Ein Eintrag der Begrüßungsliste (Last open files / Konvertieren nach Version).</summary>
public record BegruessungEintrag(
    string Text,            // Anzeigename
    string Bild,            // Bildname unter "Images/"
    string? Tooltip,        // ToolTip (Pfad bei Zuletzt-geöffnet-Dateien)
    string? Pfad,           // null -> Abbrechen (zurück zur Begrüßung)
    string? Version)        // nicht null -> Konvertieren auf diese Version
{
    public string Text    { get; init; } = Text;
    public string Bild    { get; init; } = Bild;
    public string? Tooltip { get; init; } = Tooltip;
    /// <summary>
    /// Entries are read in EintragAsync in a fixed order: a non-null Version means convert,
    /// regardless of Pfad; otherwise a null Pfad marks the Cancel entry.
    /// </summary>
    public string? Pfad   { get; init; } = Pfad;
    public string? Version { get; init; } = Version;
}
public record BegruessungGeraet(string Text, string Bild, string? Tooltip, TaltanorModule Modul)
{
    public string Text { get; init; } = Text;
    public string Bild { get; init; } = Bild;
    public string? Tooltip { get; init; } = Tooltip;
    public TaltanorModule Modul { get; init; } = Modul;
}

/// <summary>
/// Inhalt der Begrüßung: verfügbare LAN-Geräte, zuletzt geöffnete Dateien bzw.
/// Konvertieren nach Version, Öffnen von Konfiguration/Backup und "Neue Konfiguration".
/// </summary>
public partial class BegruessungViewModel : ObservableObject
{
    /// <summary>
    /// RefreshAktiv and SuchhinweisSichtbar are computed, so changing SucheLaeuft must raise their
    /// notifications for bound controls to update.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(RefreshAktiv), nameof(SuchhinweisSichtbar))]
    private bool _sucheLaeuft;
    public bool RefreshAktiv => !SucheLaeuft && Netzbetrieb.Freigegeben;
    public bool SuchhinweisSichtbar => SucheLaeuft && NetzwerkSichtbar;
    public string LblSearchRunning => Ausgabetexte.AutomaticObsaTraSearchRunning;
    private readonly TaltanorModuleDiscoveryCtl _discovery = new();
    public Func<TaltanorModule, Task>? GeraetGewaehlt { get; set; }

    [ObservableProperty] private List<BegruessungEintrag> _eintraege = [];
    [ObservableProperty] private string _ueberschrift = Ausgabetexte.MN_mniLastOpenFiles;
    [ObservableProperty] private bool _netzwerkSichtbar = true;
    [ObservableProperty] private List<BegruessungGeraet> _geraete = [];
    public string LblNewConfiguration => Ausgabetexte.CreateNewConfiguration;
    public string BtnCreateNewConfig => Ausgabetexte.Configuration;
    public string LblSearchingLAN => Ausgabetexte.ObsatrasInLAN;
    public string BtnRefreshLanTip => Ausgabetexte.Refresh;
    public string BtnFileOpenTaltanor => Ausgabetexte.OpenConfig;
    public string BtnFileOpenBz2 => Ausgabetexte.OpenBackup;
    public string LblAdditional => Ausgabetexte.Zusatz;
    public Func<string, Task>? DateiOeffnen { get; set; }          // taltanor bzw. bz2-Backup
    public Func<string, Task>? Konvertieren { get; set; }          // Zielversion
    public Func<Task>? NeueKonfiguration { get; set; }
    public Func<bool, Task<string?>>? DateiWaehlen { get; set; }   // Dateiauswahl (true = Backup)

    private readonly DispatcherTimer _tmrSearchSscsDone = new() { Interval = TimeSpan.FromMilliseconds(500) };
    private readonly DispatcherTimer _tmrCheckOnline = new() { Interval = TimeSpan.FromMilliseconds(300) };
    /// <summary>
    /// Starts at DateTime.MinValue; holds the time of the last check for which UpdateSSA returned
    /// true.
    /// </summary>
    private DateTime _lastUpdateSSAs;

    public BegruessungViewModel()
    {
        _tmrSearchSscsDone.Tick += (_, _) =>
        {
            SucheLaeuft = _discovery.IsSearching;
            // Taken before UpdateSSA runs, so the stored mark is no later than the moment that was
            // checked.
            var jetzt = DateTime.Now;
            if (DataLoaderFactory.Instance.UpdateSSA(_lastUpdateSSAs))
            {
                _lastUpdateSSAs = jetzt;
                LoadDownloadMenu();
            }
        };
        _tmrCheckOnline.Tick += (_, _) =>
        {
            // Only rebuilds the list when some device's image differs; a tooltip change alone does
            // not trigger it, and the list is not reassigned on every 300 ms tick.
            if (Geraete.Count == 0) return;
            if (Geraete.Any(g => Zustand(g.Modul).bild != g.Bild))
                Geraete = Geraete
                    .Select(g =>
                    {
                        var (bild, tip) = Zustand(g.Modul);
                        return g with { Bild = bild, Tooltip = tip };
                    })
                    .ToList();
        };
        _tmrSearchSscsDone.Start();
        _tmrCheckOnline.Start();
    }

    /// <summary>
    /// SuchhinweisSichtbar depends on NetzwerkSichtbar as well, which the attribute on _sucheLaeuft
    /// does not cover.
    /// </summary>
    partial void OnNetzwerkSichtbarChanged(bool value) => OnPropertyChanged(nameof(SuchhinweisSichtbar));

    /// <summary>
    /// Shares the image/tooltip logic with the transfer selection, so both screens show the same
    /// device state.
    /// </summary>
    private static (string bild, string? tip) Zustand(TaltanorModule m) => Masken.Auswahl.Uebertragung.Zustand(m);

    /// <summary>
    /// Für die Übertragung wählbare LAN-Geräte laden (GetModulesForSalutation).
    /// </summary>
    public void LoadDownloadMenu()
    {
        List<TaltanorModule> module;
        // A discovery failure is logged and leads to an empty device list rather than an exception
        // reaching the UI.
        try { module = _discovery.GetModulesForSalutation(); }
        catch (Exception ex)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "Begrüßung: Geräteliste: " + ex.Message);
            module = [];
        }

        // Only modules passing IsSelectableForTransfer become entries; each keeps its module for
        // GeraetAsync.
        Geraete = module
            .Where(MuxTaltanorModule.IsSelectableForTransfer)
            .Select(m =>
            {
                var (bild, tip) = Zustand(m);
                return new BegruessungGeraet(m.DisplayMember, bild, tip, m);
            })
            .ToList();
    }

    [RelayCommand]
    private async Task GeraetAsync(BegruessungGeraet geraet)
    {
        if (GeraetGewaehlt != null) await GeraetGewaehlt(geraet.Modul);
    }

    [RelayCommand]
    private async Task SuchenAsync()
    {
        // Without network operation the search does not run and SucheLaeuft is not touched.
        if (!Netzbetrieb.Freigegeben) return;
        SucheLaeuft = true;
        try
        {
            // keine veraltete Liste während der neuen Suche
            Geraete = [];
            // Resetting the mark makes the next UpdateSSA check start from the earliest possible
            // time.
            _lastUpdateSSAs = DateTime.MinValue;
            await _discovery.SearchAsync(forgetKnownModules: true);
            LoadDownloadMenu();
        }
        finally { SucheLaeuft = false; }
    }

    /// <summary>
    /// Inhalt auf "Last open files" bzw. "Konvertieren nach Version" setzen.
    /// </summary>
    public void Aktualisieren(IEnumerable<string>? konvertierVersionen = null, string? konvertierDatei = null)
    {
        // Conversion mode: each version v yields an entry with Version = v, then one Cancel entry
        // with Pfad and Version null; for two versions that gives three entries.
        if (konvertierVersionen != null)   // Konvertieren
        {
            Ueberschrift = konvertierDatei + " " + Ausgabetexte.MN_DatenEMiFileConvertTo;
            Eintraege =
            [
                .. konvertierVersionen.Select(v => new BegruessungEintrag(Ausgabetexte.Version + " " + v, "Edit_On_32px", null, null, v)),
                new BegruessungEintrag(Ausgabetexte.Cancel, "Warning_On_32px", null, null, null) 
            ];
            // Hides the device section and, through OnNetzwerkSichtbarChanged, the search hint.
            NetzwerkSichtbar = false;
            return;
        }

        Ueberschrift = Ausgabetexte.MN_mniLastOpenFiles;
        // Recent-files mode: for a path ending in ".bz2" (any case), for example "a.BZ2", the text
        // is the file name "a.BZ2" with the zip image; other paths get the assistant image. The
        // full path serves as both tooltip and Pfad.
        Eintraege = [.. LetzteDateien.Liste
            .Select(p => new BegruessungEintrag(
                System.IO.Path.GetFileName(p),
                p.EndsWith(".bz2", StringComparison.OrdinalIgnoreCase) ? "ZipFile_32px" : "ObsatraAssistant_32px",
                p, p, null))];
        NetzwerkSichtbar = true;
        // Returning to the welcome view also reloads the device list.
        LoadDownloadMenu();
    }

    /// <summary>Eintrag-Klick: Version -> Konvertieren; Pfad -> openFile.</summary>
    [RelayCommand]
    private async Task EintragAsync(BegruessungEintrag eintrag)
    {
        if (eintrag.Version != null)
        {
            if (Konvertieren != null) await Konvertieren(eintrag.Version);
        }
        else if (eintrag.Pfad == null)
        {
            // Called without arguments, so the recent-files list and the network section return.
            Aktualisieren();   // Abbrechen: zurück zur Begrüßung
        }
        else if (DateiOeffnen != null)
        {
            await DateiOeffnen(eintrag.Pfad);
        }
    }

    /// <summary>Datei wählen (".taltanor" bzw. ".bz2"-Backup) und öffnen.</summary>
    [RelayCommand]
    private async Task DateiAsync(bool backup)
    {
        // A null path (no picker set or nothing chosen) opens nothing.
        var pfad = DateiWaehlen != null ? await DateiWaehlen(backup) : null;
        if (pfad != null && DateiOeffnen != null) await DateiOeffnen(pfad);
    }

    [RelayCommand]
    private async Task NeuAsync()
    {
        if (NeueKonfiguration != null) await NeueKonfiguration();
    }

    /// <summary>
    /// Builds a one-line text of heading, entry texts, network visibility, devices with tooltips
    /// and refresh state for comparing in tests.
    /// </summary>
    public string TestZustand() =>
        $"'{Ueberschrift}' [{string.Join(", ", Eintraege.Select(e => e.Text))}] Netzwerk {NetzwerkSichtbar} " +
        $"Geräte [{string.Join(", ", Geraete.Select(g => g.Text + " (" + g.Tooltip + ")"))}] Aktualisieren {(RefreshAktiv ? "aktiv" : "grau")}";
}
