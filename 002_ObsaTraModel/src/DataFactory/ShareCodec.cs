/*
 * Converts the share state of a SmartCanAddress to and from a short text stored in the database.
 * ToDbString writes "S" followed by the m, b and n segments for a subscription, "P" for publishing
 * and null for local. Apply reads such a text and calls SubscribeTo, SetPublished or SetLocal on
 * the target. Any text that Apply cannot parse is logged and falls back to local.
 */
using System;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;

namespace ObsaTra.Model.DataFactory
{
    internal static class ShareCodec
    {
        private const string ModeSubscribe = "S";
        private const string ModePublish = "P";

        // set‑only Variante – befüllt Zielobjekt
        internal static void Apply(SmartCanAddress target, string dbValue)
        {
            // Null, empty or blank values mean local, which matches the null that ToDbString
            // writes for LOCAL.
            if (string.IsNullOrWhiteSpace(dbValue))
            {
                target.SetLocal();
                return;
            }

            try
            {
                string mode = dbValue.Substring(0, 1);
                // Only the first character is checked, so "P" and any longer text that starts with
                // P mean published. The comparison is case-sensitive, so "s" or "p" counts as an
                // unknown mode.
                if (mode.Equals(ModePublish))
                {
                    target.SetPublished();
                    return;
                }

                if (!mode.Equals(ModeSubscribe)) throw new FormatException("Unknown share mode: " + mode);

                // For example, "Sm3/b1/n12" splits into m3, b1 and n12 and gives SubscribeTo(3, 1,
                // 12), while "Sm3/b1" fails the segment count.
                string[] tokens = dbValue.Substring(1).Split('/');
                if (tokens.Length != 3) throw new FormatException("Invalid Share format: expected 3 segments.");

                if (!tokens[0].StartsWith("m")) throw new FormatException("Missing 'm' prefix for ModuleNr.");
                // short.Parse throws for a value outside the short range or for an empty number
                // such as "m", and like every failure here it ends in the catch below.
                short moduleNr = short.Parse(tokens[0].Substring(1));

                if (!tokens[1].StartsWith("b")) throw new FormatException("Missing 'b' prefix for BusId.");
                int busId = int.Parse(tokens[1].Substring(1));

                if (!tokens[2].StartsWith("n")) throw new FormatException("Missing 'n' prefix for Number.");
                int number = int.Parse(tokens[2].Substring(1));

                target.SubscribeTo(moduleNr, busId, number);
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "Invalid Share string format:" +  dbValue);
                LogWriter.Instance.Log(MessageType.ERROR, "Invalid Share string format:" + e.Message);
                target.SetLocal();
            }
        }

        internal static string ToDbString(SmartCanAddress source)
        {
            switch (source.ShareMode)
            {
                case ShareMode.SUBSCRIBE:
                    return $"{ModeSubscribe}m{source.SourceModuleNr}/b{source.BusId}/n{source.Number}";
                case ShareMode.PUBLISH:
                    return ModePublish;
                // Unknown modes fall through together with LOCAL and are stored as null.
                default:
                case ShareMode.LOCAL:
                    return null;
            }
        }
    }
}
