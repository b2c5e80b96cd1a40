/*
 * Data classes for a colour scheme, read and written with Newtonsoft.Json. A scheme maps each area
 * to a style of font, size and colours, and both classes offer copies for editing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObsaTra.Desktop.Masken.Schema;

/// <summary>Stil eines Schema-Bereichs: Schrift, Groesse und Farben.</summary>
public sealed class BereichStil
{
    public string? Schriftart { get; set; }

    public double? Groesse { get; set; }

    public string? Hintergrund { get; set; }

    public string? Text { get; set; }

    /// <summary>
    /// Null values are left out of the JSON output.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? Kachelfarbe { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? Zebrastreifen { get; set; }

    /// <summary>
    /// A shallow copy is enough here because every property is a string or a nullable double.
    /// </summary>
    public BereichStil Kopie() => (BereichStil)MemberwiseClone();
}

/// <summary>Ein Farbschema: je Bereich der eingestellte Stil.</summary>
public sealed class Farbschema
{
    public string? Name { get; set; }

    public bool Vorlage { get; set; }

    public Dictionary<SchemaBereich, BereichStil> Bereiche { get; set; } = new();

    /// <summary>
    /// Returns null when the scheme has no style for that area.
    /// </summary>
    public BereichStil? this[SchemaBereich b] => Bereiche.TryGetValue(b, out var s) ? s : null;

    public Farbschema Kopie(string? neuerName = null)
    {
        // A copy under a new name is never a template; a plain copy keeps the Vorlage flag.
        var k = new Farbschema { Name = neuerName ?? Name, Vorlage = neuerName == null && Vorlage };
        foreach (var (b, s) in Bereiche)
            k.Bereiche[b] = s?.Kopie()!;
        return k;
    }
}
