using Avalonia.Controls.ApplicationLifetimes;

namespace ObsaTra.Desktop.ViewModels;

/// <summary>
/// Welche Dateien im Menü "Zuletzt benutzt" standen.
/// </summary>
public static class LetzteDateien
{
    /// <summary>Bei einem Testlauf nicht in den Einstellungen.</summary>
    private static List<string>? testListe;

    /// <summary>
    /// In a test run the configured list is copied once into testListe, so later changes never
    /// reach the configuration. A null LastOpenFiles gives an empty list.
    /// </summary>
    private static List<string> Quelle =>
        StartArgumente.TestLauf ? testListe ??= [.. ObsaTra.Model.ObsaTraConfig.Instance.LastOpenFiles ?? []]
                                : ObsaTra.Model.ObsaTraConfig.Instance.LastOpenFiles;

    /// <summary>
    /// Die Liste so, wie das Menü sie zeigt: die zuletzt benutzte Datei oben.
    /// </summary>
    public static List<string> Liste => [.. Quelle.AsEnumerable().Reverse()];

    /// <summary>
    /// Merkt eine Datei vor. Im Testlauf bleiben höchstens zehn Einträge.
    /// </summary>
    public static void Merken(string pfad)
    {
        if (string.IsNullOrEmpty(pfad))
            return;

        // Outside a test run the configuration keeps the list, and the limit of ten does not apply
        // here.
        if (!StartArgumente.TestLauf)
        {
            ObsaTra.Model.ObsaTraConfig.Instance.AddLastOpenFile(pfad);
            return;
        }
        var liste = Quelle;
        // Removing an existing entry first moves the path to the end, the newest place, and keeps
        // it from appearing twice.
        _ = liste.RemoveAll(x => x == pfad);
        // Index 0 is the oldest entry. With 10 entries and a new path, one is dropped and the
        // count stays 10. If the path was already there, the removal leaves 9, so nothing more is
        // dropped.
        if (liste.Count >= 10)
            liste.RemoveAt(0);
        liste.Add(pfad);
    }
}

/// <summary>
/// Der Netzbetrieb: die Lade-Threads und der Online-Schalter.
/// </summary>
public static class Netzbetrieb
{
    public static bool Gestartet { get; private set; }

    /// <summary>Der Anwender hat den Netzbetrieb angenommen - einmal ist einmal.</summary>
    public static bool Freigegeben { get; private set; }

    public static void Starten()
    {
        // Freigegeben is set on every call, but Gestartet keeps the threads and SetOnline from
        // starting twice.
        Freigegeben = true;
        if (Gestartet)
            return;
        Gestartet = true;
        LogWriter.Instance.Log(ObsaTra.Model.MessageType.BASIC, "Netzbetrieb: StartThreads + SetOnline");
        ObsaTra.DataManager.DataLoaderFactory.Instance.StartThreads();
        ObsaTra.Model.Client.ObsaTraClient.SetOnline();
    }

    public static void Beenden()
    {
        // Freigegeben stays true here, so a later Starten starts the threads again without asking.
        if (!Gestartet)
            return;
        ObsaTra.DataManager.DataLoaderFactory.Instance.EndThreads();
        Gestartet = false;
    }
}

/// <summary>
/// Die Programmversion und die Prüfung auf eine neuere Fassung.
/// </summary>
public static class ProgrammUpdate
{
    private static readonly System.Net.Http.HttpClient pruefClient = new() { Timeout = TimeSpan.FromSeconds(30) };

    /// <summary>Das Betriebssystem und die Bauart - "windows-x64", "osx-arm64", "linux-x64" ...</summary>
    public static string Plattform
    {
        get
        {
            // Every architecture other than Arm64 is reported as x64.
            string art = System.Runtime.InteropServices.RuntimeInformation.OSArchitecture ==
                         System.Runtime.InteropServices.Architecture.Arm64 ? "arm64" : "x64";
            if (OperatingSystem.IsWindows())
                return $"windows-{art}";
            if (OperatingSystem.IsMacOS())
                return $"osx-{art}";
            // Linux: deb | tar | appimage
            return $"linux-{art}-{LinuxArt}";
        }
    }

    /// <summary>deb, tar oder appimage? So, wie die Fassung gebaut und installiert wurde.</summary>
    private static string LinuxArt
    {
        get
        {
            // APPIMAGE is checked first and wins over the install path.
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("APPIMAGE")))
                return "appimage";
            // Das deb legt die Fassung hier ab.
            if ((Environment.ProcessPath ?? "").StartsWith("/opt/obsatra-configurator/", StringComparison.Ordinal))
                return "deb";
            return "tar";
        }
    }

    /// <summary>
    /// Angebot: Version und Paket des Plattform-Eingangs aus der Update-Datei,
    /// dazu die Quelle (Pfad oder Adresse der update.xml). Fehlt die Plattform
    /// in der Datei, gilt die Adresse aus dem Eintrag "url". Das Paket kommt
    /// absolut und relativ - relative werden zur Quelle gerechnet.
    /// </summary>
    public sealed record Angebot(Version? Version, string? Paket, string Quelle);

    /// <summary>
    /// Der Ort der update.xml: der Update-Pfad, darunter die Stufe der Anmeldung.
    /// Ein Admin wird dabei als AutoClient geführt.
    /// </summary>
    /// <returns>Pfad oder Adresse der update.xml, leer ohne Update-Pfad.</returns>
    public static string Quelle()
    {
        // An empty or whitespace-only path returns "", which means no check.
        string pfad = V2Einstellungen.Instanz.UpdatePfadWirksam?.Trim() ?? "";
        if (pfad.Length == 0)
            return "";
        var level = ObsaTra.Model.ObsaTraConfig.Instance.GetLoginLevel();
        // EXPERT_PLUS reads from the development folder, and every other level reads from its own
        // folder.
        var stufe = level == ObsaTra.Model.TaltanorUserLevel.EXPERT_PLUS
            ? ObsaTra.Model.TaltanorUserLevel.DEVELOPMENT
            : level;
        string pfadStufe = stufe.ToString().ToLower();

        // TrimEnd avoids a double slash. Example: "X/" with level DEVELOPMENT gives
        // "X/development/update.xml".
        return IstHttp(pfad)
            ? pfad.TrimEnd('/') + "/" + pfadStufe + "/update.xml"
            : Path.Combine(pfad, pfadStufe, "update.xml");
    }

    /// <summary>Beim Start: gibt es eine neuere Fassung im Update-Pfad, wird nachgefragt.</summary>
    public static async Task BeimStartAsync(ViewModels.HauptfensterViewModel? hauptfenster = null)
    {
        // Any failure is only logged, so the startup goes on.
        try
        {
            await PruefenUndAnbietenAsync(hauptfenster);
        }
        catch (Exception ex)
        {
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR_SERIOUS, $"Update: {ex}");
        }
    }

    /// <summary>
    /// Die Prüfung und das Angebot. <paramref name="hauptfenster"/> wird beim Programmstart
    /// mitgegeben: dann bekommt der Speicher-Abgleich der Installation Zugriff auf das Fenster.
    /// </summary>
    private static async Task PruefenUndAnbietenAsync(ViewModels.HauptfensterViewModel? hauptfenster)
    {
        string quelle = Quelle();
        if (quelle.Length == 0)
        {
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.BASIC, "Versionsprüfung: kein Update-Pfad eingetragen, keine Prüfung.");
            return;
        }
        // Only a local file is checked for existence. An HTTP source is tested when it is read.
        if (!IstHttp(quelle) && !File.Exists(quelle))
        {
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.BASIC, $"Versionsprüfung: {quelle} gibt es nicht, keine Prüfung.");
            Console.WriteLine($"Update: {quelle} gibt es nicht, keine Prüfung");
            return;
        }

        Version? aktuell = System.Reflection.Assembly.GetEntryAssembly()!.GetName().Version;
        LogWriter.Instance.Log(ObsaTra.Model.MessageType.BASIC, $"Versionsprüfung: ActVersion:{aktuell}, Quelle {quelle}, Plattform {Plattform}");

        var angebot = await LesenAsync(quelle, CancellationToken.None);
        // Null means the source could not be read or parsed.
        if (angebot is null)
        {
            await Masken.Dialog.ZeigeAsync(
                Ausgabetexte.UpdateNoConnection.Replace("{0}", quelle),
                Ausgabetexte.UpdateFailed,
                Masken.DialogKnoepfe.Ok);
            return;
        }
        if (angebot.Version == null)
        {
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.BASIC,
                "Versionsprüfung: die Quelle nennt keine Version. Versionsprüfung wird abgebrochen.");
            return;
        }
        var info = new ObsaTra.Model.Update.UpdateInfo(angebot.Version, angebot.Paket, false);
        var verfuegbar = ObsaTra.Model.Update.UpdateService.IsUpdateAvailable(info, aktuell);
        LogWriter.Instance.Log(ObsaTra.Model.MessageType.BASIC,
            $"Versionsprüfung: angebotene Version:{angebot.Version}, IsUpdateAvailable:{verfuegbar}");
        // Eine neuere Fassung gegen die falsche Stufe, etwa die Anwender-Fassung im
        // Administrator-Betrieb, darf nicht als Update angeboten werden.
        var anbieten = verfuegbar && ObsaTra.Model.Util.NewerVersion(aktuell, angebot.Version, ObsaTra.Model.ObsaTraConfig.Instance.GetLoginLevel());
        Console.WriteLine($"Update: laufend {aktuell}, angeboten {angebot.Version}, Stufe {ObsaTra.Model.ObsaTraConfig.Instance.GetLoginLevel()}, anbieten {anbieten}");
        if (!anbieten)
            return;
        if (string.IsNullOrEmpty(angebot.Paket))
        {
            await Masken.Dialog.ZeigeAsync(
                V2Texte.UP_KeinPaket.Replace("{0}", quelle).Replace("{1}", Plattform),
                Ausgabetexte.UpdateFound,
                Masken.DialogKnoepfe.Ok);
            return;
        }
        var frage = await Masken.Dialog.ZeigeAsync(
            Ausgabetexte.UpdateAskInstall.Replace("{0}", angebot.Version.ToString()).Replace("{1}", aktuell.ToString()),
            Ausgabetexte.UpdateFound,
            Masken.DialogKnoepfe.JaNein);
        Console.WriteLine($"Update: Rückfrage → {frage}");
        // Both Ja and Ok count as consent.
        if (frage is not (Masken.DialogErgebnis.Ja or Masken.DialogErgebnis.Ok))
            return;

        // Das Paket in den Temp-Ordner laden; die Oberfläche zeigt dabei den Fortschritt.
        var datei = await Masken.Auswahl.FrmUpdateDownload.LadenAsync(
            info,
            Path.Combine(Path.GetTempPath(), "obsatra"));
        if (datei is null)
            return;   // Abgebrochen oder nicht gelungen

        // Der Abgleich der Anzeigendaten gehört vor die Installation: danach laufen
        // keine Daten mehr hier, und das Programm kann je nach Plattform neu starten.
        if (hauptfenster is not null)
        {
            // If the user cancels the save question, nothing is installed.
            if (!await hauptfenster.AktuelleDatenSchliessenAsync())
            {
                LogWriter.Instance.Log(ObsaTra.Model.MessageType.BASIC,
                    "Update: vom Anwender bei der Speicher-Rückfrage abgebrochen, nicht installiert.");
                return;
            }
            hauptfenster.OhneRueckfrageSchliessen = true;
        }
        if (!await InstallierenAsync(datei) && hauptfenster is not null)
            hauptfenster.OhneRueckfrageSchliessen = false;
    }

    /// <summary>
    /// Beendet das Programm über die Avalonia-Lebensdauer, ohne sie hart.
    /// </summary>
    private static void Beenden()
    {
        // With the desktop lifetime the normal shutdown path runs. Environment.Exit is used only
        // without it.
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.Shutdown(0);
            return;
        }
        Environment.Exit(0);
    }

    /// <summary>
    /// Die update.xml lesen.
    /// Von entfernter Adresse wird sie mit GET geladen, auch per HTTPS.
    /// </summary>
    public static async Task<Angebot?> LesenAsync(string quelle, CancellationToken abbruch)
    {
        string xml;
        try
        {
            if (IstHttp(quelle))
            {
                // A request is cut off after 30 seconds. A non-success status throws and leads to
                // null.
                using var antwort = await pruefClient.GetAsync(quelle, abbruch);
                antwort.EnsureSuccessStatusCode();
                xml = await antwort.Content.ReadAsStringAsync(abbruch);
            }
            else
            {
                xml = await System.IO.File.ReadAllTextAsync(quelle, abbruch);
            }
        }
        catch (Exception ex)
        {
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR, $"Versionsprüfung: Quelle {quelle} nicht erreichbar: {ex.Message}");
            return null;
        }

        try
        {
            var root = System.Xml.Linq.XDocument.Parse(xml).Root;
            if (root is null)
                return null;

            // A missing or unparseable version leaves version null, and the caller then stops the
            // check.
            System.Version.TryParse(root.Element("version")?.Value?.Trim(), out var version);

            // Paket je Plattform: <paket plattform="windows-x64">Pfad …</paket>.
            // Fehlt die Plattform in der Datei, gilt die Adresse aus <url>.
            var paket = root.Elements("paket")
                .FirstOrDefault(p => (string?)p.Attribute("plattform") == Plattform)?.Value?.Trim();
            if (string.IsNullOrEmpty(paket))
                paket = root.Element("url")?.Value?.Trim();

            // Ein Paket als Adresse, aus einem Verzeichnis als Pfad neben die update.xml gelegt.
            return new Angebot(version, string.IsNullOrEmpty(paket) ? null : Aufloesen(quelle, paket), quelle);
        }
        catch (Exception ex)
        {
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR, $"Versionsprüfung: {quelle} konnte nicht zerlegt werden: {ex.Message}");
            return null;
        }
    }

    /// <summary>Ein Paket-Pfad, der relativ ist, wird zur vollen Adresse gerechnet.</summary>
    internal static string Aufloesen(string quelle, string paket)
    {
        // Absolute addresses and rooted paths are returned unchanged.
        if (IstHttp(paket) || Path.IsPathRooted(paket))
            return paket;
        // Example: source "X/development/update.xml" with paket "a.zip" gives
        // "X/development/a.zip". The file name of the source is replaced.
        return IstHttp(quelle)
            ? new Uri(new Uri(quelle), paket).ToString()
            : Path.GetFullPath(Path.Combine(Path.GetDirectoryName(quelle)!, paket));
    }

    private static bool IstHttp(string s) =>
        s.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
        s.StartsWith("https://", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Installiert das heruntergeladene Paket je nach Plattform.
    /// </summary>
    /// <returns>
    /// Wurde das Paket installiert? Ist die Installation gelungen, kommt das neue Programm hoch
    /// und das alte schließt sich. Bleibt die Datei liegen oder schlägt die Installation fehl,
    /// geht es ohne Installation weiter.
    /// </returns>
    private static async Task<bool> InstallierenAsync(string datei)
    {
        string plattform = Plattform;
        LogWriter.Instance.Log(ObsaTra.Model.MessageType.BASIC, $"Update: installieren {datei} ({plattform})");

        // A test run reports success without installing, and it does not end the program.
        if (StartArgumente.TestLauf)
        {
            Console.WriteLine($"Update: im Testlauf nicht installiert: {datei} ({plattform})");
            return true;
        }

        try
        {
            if (OperatingSystem.IsWindows())
            {
                // Das Installationsprogramm starten, danach beenden.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(datei) { UseShellExecute = true });
                // The installer runs on its own. This program exits so its files can be replaced.
                Beenden();
            }
            else if (OperatingSystem.IsMacOS())
            {
                MacErsetzen(datei);
                Beenden();
            }
            else if (plattform.EndsWith("-deb", StringComparison.Ordinal) &&
                     datei.EndsWith(".deb", StringComparison.OrdinalIgnoreCase))
            {
                await DebInstallierenAsync(datei);
            }
            else if (plattform.EndsWith("-appimage", StringComparison.Ordinal) &&
                     datei.EndsWith(".AppImage", StringComparison.OrdinalIgnoreCase))
            {
                AppImageErsetzen(datei);
                // APPIMAGE is non-empty here, because only then does Plattform end in "-appimage".
                await NeuStartenAsync(Environment.GetEnvironmentVariable("APPIMAGE")!);
            }
            else
            {
                // Ein tar oder eine andere Art: das Austauschen und Neustarten
                // überlässt dieses Stück dem Anwender.
                await Masken.Dialog.ZeigeAsync(
                    V2Texte.UP_SelbstInstallieren + Environment.NewLine + datei +
                    Environment.NewLine + Environment.NewLine + V2Texte.UP_SelbstInstallierenHinweis,
                    Ausgabetexte.UpdateFound,
                    Masken.DialogKnoepfe.Ok);
                return false;
            }
            // Windows and macOS also come here after Beenden, since Shutdown does not end the
            // process at once.
            return true;
        }
        catch (Exception ex)
        {
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR_SERIOUS, $"Update: {datei} konnte nicht installiert werden: {ex.Message}");
            await Masken.Dialog.ZeigeAsync(
                V2Texte.UP_Fehlgeschlagen + Environment.NewLine + ex.Message,
                Ausgabetexte.UpdateFailed,
                Masken.DialogKnoepfe.Ok);
            return false;
        }
    }

    /// <summary>
    /// Ein Debian-Paket wird mit apt-get eingezogen. Die Ausgabe und der Exit-Code
    /// kommen ins Protokoll.
    /// Async statt WaitForExit: die Oberfläche soll auf dem UI-Thread nicht hängen.
    /// </summary>
    private static async Task DebInstallierenAsync(string datei)
    {
        var info = new System.Diagnostics.ProcessStartInfo(
            "pkexec", ["apt-get", "install", "-y", datei])
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        using var prozess = System.Diagnostics.Process.Start(info)!;
        // Both streams are read at the same time, before waiting for the exit, so a full output
        // pipe cannot block the process.
        var ausgabeTask = prozess.StandardOutput.ReadToEndAsync();
        var fehlerTask = prozess.StandardError.ReadToEndAsync();
        await Task.WhenAll(ausgabeTask, fehlerTask);
        string ausgabe = ausgabeTask.Result;
        string fehler = fehlerTask.Result;
        await prozess.WaitForExitAsync();
        LogWriter.Instance.Log(ObsaTra.Model.MessageType.BASIC,
            $"Update: pkexec apt-get install → {prozess.ExitCode}" + Environment.NewLine + ausgabe + fehler);
        // The exception reaches InstallierenAsync, which logs it, shows the failure dialog and
        // returns false.
        if (prozess.ExitCode != 0)
            throw new InvalidOperationException(
                $"pkexec apt-get install {datei} → {prozess.ExitCode}" +
                (string.IsNullOrWhiteSpace(fehler) ? "" : Environment.NewLine + fehler.Trim()));
        // Das neue Programm startet von der festen Startdatei aus.
        await NeuStartenAsync("/usr/bin/obsatra-configurator");
    }

    /// <summary>
    /// Das AppImage liegt als reine Datei vor, das alte wird durch Überschreiben
    /// ausgetauscht: erst daneben kopieren, ausführbar machen, dann an seinen Platz schieben.
    /// </summary>
    [System.Runtime.Versioning.UnsupportedOSPlatform("windows")]
    private static void AppImageErsetzen(string datei)
    {
        string ziel = Environment.GetEnvironmentVariable("APPIMAGE")!;
        // The file is copied next to the target and then moved over it, so the target is only
        // replaced once the copy is complete.
        string temp = ziel + ".neu";
        File.Copy(datei, temp, true);
        // The new file keeps the old file's mode, plus user execute.
        File.SetUnixFileMode(temp, File.GetUnixFileMode(ziel) | UnixFileMode.UserExecute);
        File.Move(temp, ziel, true);
    }

    /// <summary>
    /// Im macOS-Paket liegt das Programm in der .app: ein laufendes Programm lässt
    /// sich dort nicht überschreiben und die Quarantäne stünde im Weg. Ein kleines
    /// Skript wartet auf das Ende dieses Prozesses, entpackt die Fassung in den
    /// benachbarten Ordner und setzt die alte beiseite, danach die neue an ihren
    /// Platz, öffnet sie und räumt auf - schlägt das Umbenennen fehl, steht die
    /// alte Fassung wieder an ihrem Platz. Im Ordner wird nur das eine Programm erwartet.
    /// </summary>
    [System.Runtime.Versioning.UnsupportedOSPlatform("windows")]
    private static void MacErsetzen(string zip)
    {
        // ProcessPath lies in X.app/Contents/MacOS, so two levels up is X.app.
        string app = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Environment.ProcessPath!)!, "..", ".."));
        if (!app.EndsWith(".app", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException($"Kein .app-Paket: {app}");

        // The script goes into the same temp subfolder the download was loaded into.
        string skript = Path.Combine(Path.GetTempPath(), "obsatra", "update-mac.sh");
        File.WriteAllText(skript,
            "#!/bin/sh\n" +
            $"while kill -0 {Environment.ProcessId} 2>/dev/null; do sleep 0.5; done\n" +
            $"APP='{app.Replace("'", "'\\''")}'\n" +
            $"ZIP='{zip.Replace("'", "'\\''")}'\n" +
            "NEU=\"$(dirname \"$APP\")/.obsatra-update\"\n" +
            "rm -rf \"$NEU\" && mkdir -p \"$NEU\" && ditto -x -k \"$ZIP\" \"$NEU\" || exit 1\n" +
            "NEUAPP=\"$(find \"$NEU\" -maxdepth 1 -name '*.app' | head -n 1)\"\n" +
            "[ -n \"$NEUAPP\" ] || exit 1\n" +
            "xattr -dr com.apple.quarantine \"$NEUAPP\" 2>/dev/null\n" +
            "rm -rf \"$APP.alt\" && mv \"$APP\" \"$APP.alt\" && mv \"$NEUAPP\" \"$APP\" && rm -rf \"$APP.alt\" \"$NEU\" || { [ -d \"$APP\" ] || mv \"$APP.alt\" \"$APP\"; }\n" +
            "open \"$APP\"");
        File.SetUnixFileMode(skript, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // The script is started without waiting for it. The caller ends the program afterwards.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("/bin/sh", [skript]) { UseShellExecute = false });
    }

    private static async Task NeuStartenAsync(string programm)
    {
        await Masken.Dialog.ZeigeAsync(
            V2Texte.UP_Installiert,
            Ausgabetexte.UpdateFound,
            Masken.DialogKnoepfe.Ok);
        // The new program is started before this one ends.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(programm) { UseShellExecute = false });
        Beenden();
    }
}

/// <summary>
/// Die Verbindung zum Website-Server.
/// </summary>
public static class PwaVerbindung
{
    public static ObsaTra.Model.PWA.PwaConnection? Verbindung { get; set; }
}
