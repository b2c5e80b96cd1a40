using System;
using System.IO;

namespace ObsaTra.Model.Tools
{
    /// <summary>
    /// Hilfsklasse für Base64-Strings die PNG-Bilder kodieren.
    /// Kanonisches Format: ohne Prefix (bisetengine/DB). Words API verlangt Prefix.
    /// </summary>
    public static class Base64ImageText
    {
        /// <summary>
        /// Canonical form stored in the DB has no prefix; this is only added for the Words API.
        /// </summary>
        public const string PREFIX_PNG = "data:image/png;base64,";

        // Legacy: alter Bug-Präfix aus Flutter. Beide entfernen, kommt sonst ans/aus dem Drucker.
        public const string PREFIX_PNG_LEGACY = "data:image / png; base64,";

        public static string StripPrefix(string base64Text)
        {
            if (base64Text == null)
                return null;

            // The legacy prefix is removed first, so both forms are stripped however they were
            // written.
            return base64Text
                .Replace(PREFIX_PNG_LEGACY, "")
                .Replace(PREFIX_PNG, "");
        }

        /// <summary>
        /// Words API will den Prefix.
        /// </summary>
        public static string WithPrefix(string base64)
        {
            return PREFIX_PNG + base64;
        }

        /// <summary>
        /// Liest eine PNG-Datei und gibt Base64 mit Prefix zurück.
        /// </summary>
        public static string FromPngFile(string path)
        {
            // Unlike the canonical stored form, this result carries the prefix.
            return WithPrefix(Convert.ToBase64String(File.ReadAllBytes(path)));
        }

        /// <summary>
        /// Für qrctlUsbMx5Logic, qrctlUsbMx6Logic, qrctlUsbMx8Logic: Buffer für Drucker/Simulator.
        /// Prefix ist egal, muss aber kanonisch sein. Legacy-Bug-Prefix hat das Bild silent verschluckt.
        /// </summary>
        public static byte[] ToPngBytes(string base64Text)
        {
            string stripped = StripPrefix(base64Text);

            // Null, empty or prefix-only input all give null instead of an empty buffer.
            if (string.IsNullOrEmpty(stripped))
                return null;

            try
            {
                return Convert.FromBase64String(stripped);
            }
            catch (FormatException)
            {
                // Invalid Base64 is reported as null, the same as no image, so callers cannot tell
                // the two apart.
                return null;
            }
        }
    }
}
