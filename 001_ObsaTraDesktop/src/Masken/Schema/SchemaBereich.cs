/*
 * Names the screen areas. StringEnumConverter writes them to JSON by member name, so renaming a
 * member changes the JSON text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObsaTra.Desktop.Masken.Schema;

/// <summary>
/// Bildschirmbereiche.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum SchemaBereich
{
    Baum,
    Ribbon,
    Kacheln,
    Haupt,
    Kopf,
    Fuss
}
