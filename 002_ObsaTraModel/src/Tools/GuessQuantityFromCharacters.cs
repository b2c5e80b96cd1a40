/*
 * Turns free text such as "2 cl", "3/4 l" or "330" into a whole number of millilitres, using a
 * list of unit suffixes with their factor in ml. The list comes from a JSON config value, or on
 * first use is seeded with cl, l, ml and dl and saved. GetQuantity rewrites the text step by step,
 * takes the first decimal number, then tests each relation in list order. Changes made through
 * AddRelation and RemoveRelation stay in memory until SaveData is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace ObsaTra.Model.Tools;

public class GuessQuantityFromCharacters
{
    public List<QuantityCharactersRelation> Relations { get; set; }

    /// <summary>
    /// Beim ersten Start werden die Unterschiede von ml zu cl gesetzt.
    /// </summary>
    public GuessQuantityFromCharacters()
    {
        Relations = new List<QuantityCharactersRelation>();
        string? jsonString = ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.CHARACTER_QUANTITY_JSON, null, true);
        if (jsonString == null)
        {
            FirstInit();
        }
        else
        {
            LoadFromJson(jsonString);
        }
    }

    private void FirstInit()
    {
        // Factors are millilitres per unit, and this order is the order in which GetQuantity tests
        // the suffixes.
        Relations.Add(new QuantityCharactersRelation("cl", 10)); // cl
        Relations.Add(new QuantityCharactersRelation("l", 1000)); // l
        Relations.Add(new QuantityCharactersRelation("ml", 1)); // ml
        Relations.Add(new QuantityCharactersRelation("dl", 100)); // dl
        SaveData();
    }

    public void SaveData()
    {
        ObsaTraConfig.Instance.SetConfigValue(ObsaTraConfigEnum.CHARACTER_QUANTITY_JSON, SaveToJson());
        ObsaTraConfig.Instance.SaveConfig();
    }

    public int GetQuantity(string stringWithQuantity)
    {
        int amountinML = 0;
        string value = "";
        // A fraction such as "3/4" is replaced by its invariant decimal text "0.75" so the decimal
        // pattern can pick it up; the pattern has no space, so in "1 3/4" only the "3/4" part is
        // replaced.
        string fractionPattern = @"\d*/\d*";
        Match fractionMatch = Regex.Match(stringWithQuantity, fractionPattern);
        if (!string.IsNullOrEmpty(fractionMatch.Value))
        {
            try
            {
                string fractionStr = FractionToDouble(fractionMatch.Value).ToString(CultureInfo.InvariantCulture);
                stringWithQuantity = stringWithQuantity.Replace(fractionMatch.Value, fractionStr);
            }
            catch (Exception)
            {
                amountinML = 0;
            }
        }

        string decimalPattern = @"\d*[\.,]\d*";
        Match match = Regex.Match(stringWithQuantity, decimalPattern);
        // result is true when the text holds no decimal number; later it decides whether a value
        // with no unit is read as millilitres or as litres.
        bool result = string.IsNullOrEmpty(match.Value);
        if (result)
        {
            string numberPattern = @"\d+";
            Match numberMatch = Regex.Match(stringWithQuantity, numberPattern);
            if (!string.IsNullOrEmpty(numberMatch.Value))
            {
                // A bare integer becomes "n,0", e.g. "2 cl" becomes "2,0 cl", so the decimal parse
                // and the unit patterns, which need a digit right before the suffix, both find it;
                // Replace changes every occurrence of those digits.
                stringWithQuantity = stringWithQuantity.Replace(
                                        numberMatch.Value,
                                        (numberMatch.Value + ",0")
                                        );
            }
        }

        foreach (Match partMatch in Regex.Matches(stringWithQuantity, decimalPattern))
        {
            string amountinLL = partMatch.Value;
            if (amountinLL.Contains(",") && !amountinLL.Contains("."))
            {
                amountinLL = amountinLL.Replace(',', '.');
            }
            if (decimal.TryParse(amountinLL, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal fValue))
            {
                value = fValue.ToString(CultureInfo.InvariantCulture);
                break;
            }
        }

        stringWithQuantity = stringWithQuantity.Replace(" ", "");

        try
        {
            foreach (QuantityCharactersRelation rel in Relations)
            {
                // The first matching relation wins. For example, "2,0cl" matches cl and gives
                // (int)(2.0 * 10) = 20, and "0.75l" matches l and gives 750.
                if (rel.FirstNummerPattern(stringWithQuantity))
                {
                    return (int)(Convert.ToDecimal(value, CultureInfo.InvariantCulture) * rel.Quantity);
                }
                // When the text holds no number at all, a suffix longer than two characters that
                // appears in it yields that suffix's factor as the amount; this Contains check is
                // case-sensitive.
                if (string.IsNullOrEmpty(value) && rel.Characters.Length > 2 && stringWithQuantity.Contains(rel.Characters))
                {
                    return rel.Quantity;
                }
            }

            // When no unit matched, a decimal number is read as litres ("0,5" gives 500) and an
            // integer as millilitres ("330" gives 330).
            if (!result)
            {
                return (int)(Convert.ToDecimal(value, CultureInfo.InvariantCulture) * 1000);
            }

            // When the text holds no number, value is empty, the conversion throws, and the method
            // returns 0.
            return (int)Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            amountinML = 0;
        }

        return amountinML;
    }

    /// <summary>
    /// Returns a/b for "a/b" and a + b/c for "a b/c". A zero denominator gives an infinite or NaN
    /// double rather than an error, and any other shape throws FormatException.
    /// </summary>
    public static double FractionToDouble(string fraction)
    {
        // Try direct conversion first (for decimal input)
        if (double.TryParse(fraction, out double result))
        {
            return result;
        }

        // Split by space or '/'
        string[] parts = fraction.Split(new[] { ' ', '/' });

        // Handle fractions like "3/4" and mixed fractions like "1 3/4"
        if (parts.Length == 2 || parts.Length == 3)
        {
            if (int.TryParse(parts[0], out int first) && int.TryParse(parts[1], out int second))
            {
                // Calculate fraction value
                if (parts.Length == 2)
                {
                    return (double)first / second;
                }
                else if (parts.Length == 3 && int.TryParse(parts[2], out int third))
                {
                    return first + (double)second / third;
                }
            }
        }

        // If unable to parse, throw an exception
        throw new FormatException("Not a valid fraction.");
    }

    public void AddRelation(string characters, int quantity)
    {
        Relations.Add(new QuantityCharactersRelation(characters, quantity));
    }

    /// <summary>
    /// Removes only the first relation whose suffix equals the argument exactly, case included, and
    /// returns false when none matches.
    /// </summary>
    public bool RemoveRelation(string characters)
    {
        QuantityCharactersRelation? toRemove = null;
        foreach (QuantityCharactersRelation rel in Relations)
        {
            if (rel.Characters.Equals(characters))
            {
                toRemove = rel;
                break;
            }
        }
        return toRemove != null && Relations.Remove(toRemove);
    }


    /// <summary>
    /// Suffixes are lowercased after loading. If the JSON cannot be parsed, the error is logged,
    /// and the defaults are seeded into the list (still empty from the constructor) and saved.
    /// </summary>
    private void LoadFromJson(string jsonString)
    {
        try
        {
            // Deserialisieren
            Relations = JsonConvert.DeserializeObject<List<QuantityCharactersRelation>>(jsonString);
            foreach (QuantityCharactersRelation rel in Relations)
            {
                rel.Characters = rel.Characters.ToLower();
            }
        }
        catch (JsonException e)
        {
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler beim Deserialisieren der JSON-Daten: " + e.Message);
            FirstInit();
        }
    }

    /// <summary>
    /// On a serialisation error the empty string is returned, and SaveData stores it as the config
    /// value.
    /// </summary>
    private string SaveToJson()
    {
        // Serialisieren
        try
        {
            return JsonConvert.SerializeObject(Relations);
        }
        catch (JsonException e)
        {
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler beim Serialisieren der Daten in JSON: " + e.Message);
            return string.Empty;
        }
    }
}

public class QuantityCharactersRelation
{
    public string Characters { get; set; }
    public int Quantity { get; set; }

    public QuantityCharactersRelation(string characters, int quantity)
    {
        Characters = characters;
        Quantity = quantity;
    }
    public QuantityCharactersRelation()
    {
        Characters = "";
        Quantity = 0;
    }

    private string GetRegExPattern()
    {
        // Characters is appended unescaped, so for "cl" the pattern is "(?i)\d*[\.,]?\dcl", which
        // matches "2,0cl" or "0.5CL" regardless of case.
        return "(?i)" + @"\d*[\.,]?\d" + Characters;
    }

    internal bool FirstNummerPattern(string inputStr)
    {
        return !string.IsNullOrEmpty(Regex.Match(inputStr, GetRegExPattern()).Value);
    }
}
