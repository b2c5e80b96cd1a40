/*
 * Helpers for dictionaries of JSON properties that a configuration class did not recognise. They
 * test for entries, treat null or blank values as empty, copy the entries between objects, and
 * build a sorted name list and a German warning text for the user.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObsaTra.Model.Tools;

/// Hilfsfunktionen, damit die Konfigurations-Klassen unbekannte JSON-Parameter
/// unverändert erhalten. So verlieren wir bei einem alten Konfigurator keine
/// Parameter, die erst neuere Versionen kennen.
internal static class JsonUnknownParameters
{
    internal static bool Any(IDictionary<string, JToken>? unknownParameters)
    {
        return unknownParameters != null && unknownParameters.Count > 0;
    }

    /// <summary>
    /// A missing token, a JSON null and a string of only whitespace count as empty; any other type,
    /// including an empty array or object, does not.
    /// </summary>
    internal static bool IsEmpty(JToken value)
    {
        return
            value == null ||
            value.Type == JTokenType.Null ||
            (value.Type == JTokenType.String && string.IsNullOrWhiteSpace((string?)value));
    }

    /// <summary>
    /// The target ends up holding exactly the source's entries because it is cleared first; a null
    /// source leaves it empty, and a null target is left alone.
    /// </summary>
    internal static void CopyTo(IDictionary<string, JToken>? source, IDictionary<string, JToken>? target)
    {
        if (target == null)
        {
            return;
        }

        target.Clear();
        if (source == null)
        {
            return;
        }

        foreach (KeyValuePair<string, JToken> parameter in source)
        {
            target[parameter.Key] = parameter.Value;
        }
    }

    internal static string GetNames(IDictionary<string, JToken>? unknownParameters)
    {
        if (!Any(unknownParameters))
        {
            return string.Empty;
        }

        // Names are sorted ordinally so the message lists them in a stable order; for example, "b,
        // A" becomes "A, b".
        return string.Join(", ", unknownParameters.Keys.OrderBy(name => name, System.StringComparer.Ordinal));
    }

    internal static string GetMessage(string bereich, string parameterNames)
    {
        return
            bereich + ": Die Konfiguration enthält Parameter, die diese Konfigurator-Version nicht kennt:" + System.Environment.NewLine +
            System.Environment.NewLine +
            parameterNames + System.Environment.NewLine +
            System.Environment.NewLine +
            "Diese Parameter bleiben unverändert erhalten und werden beim Speichern wieder mitgeschrieben, " +
            "sie lassen sich hier aber weder anzeigen noch bearbeiten." + System.Environment.NewLine +
            System.Environment.NewLine +
            "Bitte eine passende Konfigurator-Version verwenden bzw. die Entwicklung informieren.";
    }
}
