using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// Pure mapping logic for the Ultra-Light renderer naming model
    /// (old short codes and new short codes).
    /// </summary>
    internal static class MuxUltraLightRenderer
    {
        /// <summary>
        /// Each old code maps to exactly one new code; the new codes must stay unique, because
        /// MapNewToOld returns the first key whose value matches.
        /// </summary>
        private static readonly Dictionary<string, string> oldToNewNames = new Dictionary<string, string>
        {
            { "H", "3T" },
            { "LR", "2T" },
            { "I", "I2" },
            { "SB", "I3" },
            { "TB", "IH" }
        };

        /// <summary>
        /// "R2" has no old-style counterpart, so MapNewToOld leaves it unchanged.
        /// </summary>
        private static readonly HashSet<string> imageRendererNamesQt5 = new HashSet<string>
        {
            "I2", "I3", "R2", "IH"
        };

        private static readonly HashSet<string> imageRendererNamesOld = new HashSet<string>
        {
            "I"
        };

        /// <summary>
        /// Whether the given renderer name counts as an image renderer. Which naming is consulted
        /// depends on whether the current renderer variant (Qt4 vs Qt5) speaks the new codes.
        /// </summary>
        internal static bool IsImageRenderer(string rendererName, bool supportsQt5)
        {
            // A null or empty name is never an image renderer, whichever naming is active.
            if (string.IsNullOrEmpty(rendererName))
            {
                return false;
            }

            // Without Qt5 only the old codes count; a new code such as "I2" returns false here.
            if (!supportsQt5)
            {
                return imageRendererNamesOld.Contains(rendererName);
            }

            return imageRendererNamesQt5.Contains(rendererName);
        }

        internal static bool IsOldStyleName(string rendererName)
        {
            // True only for keys of oldToNewNames; an unknown code is neither old nor new style.
            return !string.IsNullOrEmpty(rendererName) && oldToNewNames.ContainsKey(rendererName);
        }

        internal static bool IsNewStyleName(string rendererName)
        {
            // ContainsValue scans the values linearly; with five entries this costs nothing.
            return !string.IsNullOrEmpty(rendererName) && oldToNewNames.ContainsValue(rendererName);
        }

        /// <summary>Maps an old-style short code to the new short code; leaves other codes untouched.</summary>
        internal static string MapOldToNew(string rendererName)
        {
            string rendererNameNew;
            // Null, empty and unknown codes fall through and come back unchanged, so the method
            // never throws on them.
            if (!string.IsNullOrEmpty(rendererName)
                && oldToNewNames.TryGetValue(rendererName, out rendererNameNew))
            {
                return rendererNameNew;
            }

            return rendererName;
        }

        /// <summary>Maps a new-style short code back to the old one; leaves other codes untouched.</summary>
        internal static string MapNewToOld(string rendererName)
        {
            // Reverse lookup by linear search with ordinal, case-sensitive Equals. For example
            // "IH" yields "TB", while "R2" yields "R2".
            if (!string.IsNullOrEmpty(rendererName))
            {
                foreach (KeyValuePair<string, string> entry in oldToNewNames)
                {
                    if (entry.Value.Equals(rendererName))
                    {
                        return entry.Key;
                    }
                }
            }

            return rendererName;
        }

        /// <summary>
        /// Default renderer (new-style name) for a page. Falls back to the 3T renderer.
        /// </summary>
        internal static string GetDefaultRendererName(UltraLightPageEnum ultraLightPageEnum, bool ssa21)
        {
            // Pages 0 to 3 (credit and pool pages) default to "2T". Pages 4 and 5 (key pages) default to "IH" only with ssa21 and to
            // "3T" otherwise. Every other page defaults to "3T".
            switch (ultraLightPageEnum)
            {
                case UltraLightPageEnum.KREDIT:
                case UltraLightPageEnum.POOL:
                case UltraLightPageEnum.POOL_EXPLECITE:
                case UltraLightPageEnum.POOL_ADDITIONAL:
                    return "2T";
                case UltraLightPageEnum.KEY:
                case UltraLightPageEnum.KEY_EXPLECITE:
                    return ssa21 ? "IH" : "3T";
                default:
                    return "3T";
            }
        }

        /// <summary>
        /// Returns null if no restriction applies.
        /// </summary>
        internal static List<string> GetAllowedRendererNames(UltraLightPageEnum ultraLightPageEnum, bool supportsQt5)
        {
            // Null means any renderer is allowed, which is always the case without Qt5. Callers
            // must handle null rather than an empty list.
            if (!supportsQt5)
            {
                return null;
            }

            switch (ultraLightPageEnum)
            {
                // Each call returns a fresh list, so callers may change it without side effects.
                case UltraLightPageEnum.KREDIT:
                    return new List<string> { "2T", "3T" };
                case UltraLightPageEnum.POOL:
                case UltraLightPageEnum.POOL_EXPLECITE:
                    return new List<string> { "2T", "I2", "IH" };
                default:
                    return null;
            }
        }
    }
}
