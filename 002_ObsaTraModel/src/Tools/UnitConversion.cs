/*
 * Converts between the integers stored in the model (seconds, tenths of seconds or liters, ml, ml
 * per second) and the doubles shown to users, and parses user text into those integers. Every
 * parse goes through ToInputValue, and every conversion to an integer rounds half away from zero.
 */
using System;

namespace ObsaTra.Model.Tools
{
    public static class UnitConversion
    {
        public static double SecondsToMinutes(int seconds)
        {
            return seconds / 60.0;
        }

        public static int MinutesToSeconds(double minutes)
        {
            // For example 2.5 seconds becomes 3 and -2.5 becomes -3.
            return (int)Math.Round(minutes * 60.0, MidpointRounding.AwayFromZero);
        }

        public static double Seconds10ToSeconds(int valueSeconds10)
        {
            return valueSeconds10 / 10.0;
        }

        public static int SecondsToSeconds10(double seconds)
        {
            return (int)Math.Round(seconds * 10.0, MidpointRounding.AwayFromZero);
        }

        public static double MlPerSecToLitersPerMinute(this int mlPerSec)
        {
            // For example 50 ml/s is 3000 ml/min, so 3.0 L/min.
            return (mlPerSec * 60.0) / 1000.0;
        }

        public static double MlToLiters(this int milliliters)
        {
            return milliliters / 1000.0;
        }

        public static double L10ToLiters(this int valueL10)
        {
            return valueL10 / 10.0;
        }

        public static int ParseMinutesToSeconds(string text)
        {
            return (int)Math.Round(ToInputValue(text) * 60.0, MidpointRounding.AwayFromZero);
        }

        public static int ParseLitersPerMinuteToMlPerSec(this string text)
        {
            // Inverse of MlPerSecToLitersPerMinute: "3" gives 3000 / 60 = 50 ml/s.
            return (int)Math.Round(ToInputValue(text) * 1000.0 / 60.0, MidpointRounding.AwayFromZero);
        }

        public static int ParseLitersToMl(this string text)
        {
            return (int)Math.Round(ToInputValue(text) * 1000.0, MidpointRounding.AwayFromZero);
        }

        public static int ParseLitersToL10(this string text)
        {
            return (int)Math.Round(ToInputValue(text) * 10.0, MidpointRounding.AwayFromZero);
        }

        private static double ToInputValue(string text)
        {
            double value = Util.ToDoubleFromInput(text, 0.0);
            // A double.MinValue result is turned into 0, so each Parse method returns 0 instead of
            // casting a huge negative value to int.
            return value != double.MinValue ? value : 0.0;
        }
    }
}
