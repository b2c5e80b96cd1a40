/*
 * Builds the fixed list of ten editable auto-cleaning tapline settings, each pairing a display
 * label, two numeric arguments, a unit text and a getter/setter lambda on
 * AutoCleaningProgramTaplines, so the cleaning dialog can read, show and write back every value
 * through one shared definition.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public static class AutoCleaningTaplineFields
{
    /// <summary>
    /// Returns a new list on every call. The order matters: the dialog lays out its rows by index,
    /// and FesteEingabe entries address fields by their zero-based position here, so "2=..."
    /// targets LyePushingAmountMl and "9=..." targets VentValveOpenTimeSeconds10.
    /// </summary>
    public static IReadOnlyList<TaplineFieldDef> Build()
    {
        return new List<TaplineFieldDef>
        {
            new(Ausgabetexte.WaterPreFlushMultiplicator10, 10, 1, "", x => x.WaterPreFlushMultiplicator10, (x, v) => x.WaterPreFlushMultiplicator10 = v),
            new(Ausgabetexte.LyePreFlushMultiplicator10, 10, 1, "", x => x.LyePreFlushMultiplicator10, (x, v) => x.LyePreFlushMultiplicator10 = v),
            new(Ausgabetexte.LyePushingAmountMl, 1000, 1, "L", x => x.LyePushingAmountMl, (x, v) => x.LyePushingAmountMl = v),
            new(Ausgabetexte.LyePushingPauseSeconds, 60, 1, "min", x => x.LyePushingPauseSeconds, (x, v) => x.LyePushingPauseSeconds = v),
            new(Ausgabetexte.LyePushingMaxRepeat, 1, 0, "", x => x.LyePushingMaxRepeat, (x, v) => x.LyePushingMaxRepeat = v),
            new(Ausgabetexte.LyeCleaningTimeSeconds, 60, 1, "min", x => x.LyeCleaningTimeSeconds, (x, v) => x.LyeCleaningTimeSeconds = v),
            new(Ausgabetexte.FlushMultiplicator10, 10, 1, "", x => x.FlushMultiplicator10, (x, v) => x.FlushMultiplicator10 = v),
            new(Ausgabetexte.Co2CleaningMultiplicator10, 10, 1, "", x => x.Co2CleaningMultiplicator10, (x, v) => x.Co2CleaningMultiplicator10 = v),
            new(Ausgabetexte.RinseMultiplicator10, 10, 1, "", x => x.RinseMultiplicator10, (x, v) => x.RinseMultiplicator10 = v),
            new(Ausgabetexte.VentValveOpenTimeSeconds10, 10, 1, "s", x => x.VentValveOpenTimeSeconds10, (x, v) => x.VentValveOpenTimeSeconds10 = v),
        };
    }
}
