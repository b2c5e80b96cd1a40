using Newtonsoft.Json;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Model;

namespace ObsaTra.Desktop.ViewModels;

/// <summary>
/// Die Einstellungen der Desktop-Oberfläche, die nicht in der SQLite-Konfiguration stehen:
/// Update-Pfad, Onlinebetrieb beim Start und die Farbschemata. Sie liegen als JSON-Datei im
/// Anwendungsdaten-Ordner.
/// </summary>
public class V2Einstellungen
{
    private static V2Einstellungen? _instanz;

    /// <summary>Die geladenen Einstellungen; beim ersten Zugriff aus der Datei gelesen.</summary>
    public static V2Einstellungen Instanz => _instanz ??= Laden();

    /// <summary>Die Datei der Einstellungen.</summary>
    public static string Datei => Path.Combine(Util.GetTaltanorAppDateFolder(), "V2Einstellungen.json");

    public bool OnlineBeimStart { get; set; }

    /// <summary>Der eingetragene Update-Pfad; leer, wenn keiner eingetragen ist.</summary>
    public string? UpdatePfad { get; set; }

    /// <summary>Der Update-Pfad, der gilt: der eingetragene, sonst der aus der Konfiguration.</summary>
    [JsonIgnore]
    public string? UpdatePfadWirksam => !string.IsNullOrWhiteSpace(UpdatePfad)
        ? UpdatePfad
        : ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.AUTO_UPDATER_ROOT_SOURCE, null, true);

    public List<Farbschema>? Farbschemata { get; set; }

    public string? AktivesFarbschema { get; set; }

    private static V2Einstellungen Laden()
    {
        try
        {
            if (File.Exists(Datei))
                return JsonConvert.DeserializeObject<V2Einstellungen>(File.ReadAllText(Datei)) ?? new V2Einstellungen();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("V2Einstellungen: " + ex.Message);
        }
        return new V2Einstellungen();
    }

    public void Speichern()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Datei)!);
        File.WriteAllText(Datei, JsonConvert.SerializeObject(this, Formatting.Indented));
    }
}
