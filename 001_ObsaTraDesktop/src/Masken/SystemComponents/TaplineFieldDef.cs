using System;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.SystemComponents;

/// <summary>
/// Beschreibt ein Feld eines Leitungs-Eintrags: den anzuzeigenden Namen, den
/// Teiler, die Dezimalstellenzahl und die Einheit; der Wert selbst kommt aus
/// <see cref="Get"/> und wird über <see cref="Set"/> zurückgeschrieben.
/// </summary>
public sealed class TaplineFieldDef
{
    public string Label { get; }

    /// <summary>Teiler zwischen gespeichertem Wert und Anzeige.</summary>
    public double Divisor { get; }

    public int Decimals { get; }

    public string? Unit { get; }
    public Func<AutoCleaningProgramTaplines, int> Get { get; }
    public Action<AutoCleaningProgramTaplines, int> Set { get; }

    public TaplineFieldDef(
        string label,
        double divisor,
        int decimals,
        string? unit,
        Func<AutoCleaningProgramTaplines, int> get,
        Action<AutoCleaningProgramTaplines, int> set)
    {
        Label = label;
        Divisor = divisor;
        Decimals = decimals;
        Unit = unit;
        Get = get;
        Set = set;
    }

    /// <summary>
    /// Anzeige des geteilten Werts: feste Dezimalstellen, dazu optionale Stellen,
    /// soweit der Teiler mehr Nachkommastellen erzeugen kann.
    /// </summary>
    public string Format(int raw)
    {
        // Digits the divisor can add beyond the fixed decimals: divisor 1000 gives 3, divisor 60
        // gives 2; a divisor of 1 or less adds none.
        int einheitenstellen = Divisor > 1 ? (int)Math.Ceiling(Math.Log10(Divisor)) : 0;
        string zahlenformat = Decimals > 0 ? "0." + new string('0', Decimals) : "0";
        if (einheitenstellen > Decimals)
        {
            // Extra digits are optional "#" places, so trailing zeros drop. Example: divisor 1000,
            // 1 decimal gives "0.0##", and raw 1500 shows as "1.5".
            zahlenformat = (Decimals > 0 ? zahlenformat : "0.")
                + new string('#', einheitenstellen - Decimals);
        }
        // Uses the current culture for the decimal separator.
        return (raw / Divisor).ToString(zahlenformat);
    }

    /// <summary>Liest eine Anzeige-Zahl (Teiler schon angewandt) zurück in den
    /// ungeteilten Wert der Datenreihe; Unlesbares ergibt 0.</summary>
    public int Parse(string? text)
    {
        double zahl = FormUtils.ToDouble(text ?? string.Empty, 0.0);
        // double.MinValue seems to be the unreadable-input marker here; it is mapped to 0.
        if (zahl == double.MinValue) { zahl = 0.0; }
        // Rounds half away from zero so 2.5 stored units become 3, not 2. Example: "1.5" with
        // divisor 1000 gives 1500. The int cast is unchecked, so very large input does not throw.
        return (int)Math.Round(zahl * Divisor, MidpointRounding.AwayFromZero);
    }
}
