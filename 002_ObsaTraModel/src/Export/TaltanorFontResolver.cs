/*
 * Supplies embedded TrueType font data to both PdfSharp and PdfSharpCore through one resolver
 * instance. Register installs that instance as the global resolver of both libraries, once per
 * process. ResolveTypeface maps any requested family to one of three face names, and GetFont loads
 * the matching .ttf resource from this assembly and caches its bytes. The PdfSharpCore interface
 * members forward to the PdfSharp ones and convert the result type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using PdfSharp.Fonts;

namespace ObsaTra.Model.Export
   {
   /// <summary>
   /// Stellt dem PDF-Export die eingebetteten Schriften Liberation Sans
   /// (Regular, Bold) und Liberation Serif (Regular) bereit.
   /// </summary>
   public sealed class TaltanorFontResolver : IFontResolver, IFontResolverMarker, PdfSharpCore.Fonts.IFontResolver
      {
      // Sorgt für einmaliges Registrieren.
      static readonly object SyncRoot = new object();
      /// <summary>
      /// Guarded by SyncRoot. It is set only after both global resolvers are assigned, so later
      /// calls return early.
      /// </summary>
      static bool _registered;

      public const string SansFamily = "Liberation Sans";
      public const string SerifFamily = "Liberation Serif";

      /// <summary>
      /// Face names double as resource file stems, because GetFont appends ".ttf" to them.
      /// </summary>
      const string FaceSansRegular = "LiberationSans-Regular";
      const string FaceSansBold = "LiberationSans-Bold";
      const string FaceSerifRegular = "LiberationSerif-Regular";

      /// <summary>
      /// Case-insensitive cache of loaded font bytes per face name, accessed under its own lock in
      /// GetFont.
      /// </summary>
      readonly Dictionary<string, byte[]> _fontBytesByFace = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
      readonly HashSet<string> _warnedFamilies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

      /// <summary>Trägt den Resolver global ein. Mehrfacher Aufruf ist wirkungslos.</summary>
      public static void Register()
         {
         lock (SyncRoot)
            {
            if (_registered)
               {
               return;
               }
            var resolver = new TaltanorFontResolver();
            GlobalFontSettings.FontResolver = resolver;
            // The MigraDoc tables (MigraDocExportRenderer) are rendered by PdfSharpCore, which has
            // its own font settings.
            PdfSharpCore.Fonts.GlobalFontSettings.FontResolver = resolver;
            _registered = true;
            }
         }

      /// <summary>
      /// Serif-Familien (Liberation Serif, Times ...) werden auf Liberation Serif
      /// abgebildet, alle übrigen auf Liberation Sans. Für unbekannte Familien
      /// wird einmalig eine Warnung geschrieben.
      /// </summary>
      public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
         {
         // Null becomes empty, and whitespace is trimmed. Serif matches are checked first and
         // always get the regular serif face, with bold neither chosen nor simulated. Every other
         // family gets the sans face, where bold picks the bold file, and italic is passed through
         // as the simulate-italic flag. For example, "Arial Black" with bold gives the bold sans
         // face, while "Courier" logs a warning and falls back to sans.
         string family = (familyName ?? string.Empty).Trim();

         if (IsSerifFamily(family))
            {
            return new FontResolverInfo(FaceSerifRegular, false, italic);
            }

         if (!IsSansFamily(family))
            {
            WarnUnknownFamilyOnce(family);
            }

         return new FontResolverInfo(bold ? FaceSansBold : FaceSansRegular, false, italic);
         }

      /// <summary>Liefert die Schriftdaten eines Schnitts aus den eingebetteten Ressourcen.</summary>
      public byte[] GetFont(string faceName)
         {
         lock (_fontBytesByFace)
            {
            // The first request for a face reads the resource, and later requests return the same
            // array. A failed load throws before anything is cached.
            if (!_fontBytesByFace.TryGetValue(faceName, out byte[] cached))
               {
               cached = LoadEmbeddedFont(faceName + ".ttf");
               _fontBytesByFace[faceName] = cached;
               }
            return cached;
            }
         }

      string PdfSharpCore.Fonts.IFontResolver.DefaultFontName => SansFamily;

      PdfSharpCore.Fonts.FontResolverInfo PdfSharpCore.Fonts.IFontResolver.ResolveTypeface(string familyName, bool isBold, bool isItalic)
         {
         FontResolverInfo info = ResolveTypeface(familyName, isBold, isItalic);
         // Copies the face name and simulation flags into PdfSharpCore's own result type.
         return new PdfSharpCore.Fonts.FontResolverInfo(info.FaceName, info.MustSimulateBold, info.MustSimulateItalic);
         }

      static bool IsSansFamily(string family)
         {
         // These are prefix matches, so names such as "Arial Narrow" or "Helvetica-Bold" count as
         // sans.
         return family.Equals(SansFamily, StringComparison.OrdinalIgnoreCase)
            || family.StartsWith("Helvetica", StringComparison.OrdinalIgnoreCase)
            || family.StartsWith("Arial", StringComparison.OrdinalIgnoreCase);
         }

      static bool IsSerifFamily(string family)
         {
         return family.Equals(SerifFamily, StringComparison.OrdinalIgnoreCase)
            || family.StartsWith("Times", StringComparison.OrdinalIgnoreCase);
         }

      void WarnUnknownFamilyOnce(string family)
         {
         lock (_warnedFamilies)
            {
            // HashSet.Add returns false for a family already seen, so each distinct name (compared
            // case-insensitively) is logged once. The log call itself runs outside the lock.
            if (!_warnedFamilies.Add(family))
               {
               return;
               }
            }
         LogWriter.Instance.Log(MessageType.WARNING, "TaltanorFontResolver: unbekannte Schriftfamilie \"" + family + "\" angefordert, Liberation Sans wird verwendet.");
         }

      static byte[] LoadEmbeddedFont(string fileName)
         {
         Assembly assembly = typeof(TaltanorFontResolver).Assembly;
         string suffix = "." + fileName;
         // Manifest names carry a namespace prefix, so the file name is matched either exactly or
         // as a dot-separated suffix, ignoring case; the first match wins.
         string resourceName = assembly.GetManifestResourceNames()
            .FirstOrDefault(name => name.Equals(fileName, StringComparison.OrdinalIgnoreCase)
               || name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
         if (resourceName == null)
            {
            throw new FileNotFoundException("Eingebettete Schrift \"" + fileName + "\" nicht gefunden. EmbeddedResource-Eintrag in der csproj prüfen (Tracker 17, Etappe 0.4).");
            }

         // The resource stream is copied into a MemoryStream so that a standalone byte array can
         // be returned.
         using (Stream stream = assembly.GetManifestResourceStream(resourceName))
         using (var ms = new MemoryStream())
            {
            stream.CopyTo(ms);
            return ms.ToArray();
            }
         }
      }
   }
