/*
 * Keeps colour schemes (per-area font, size in points and colours), merges saved schemes with the
 * built-in templates, and turns the active scheme into application resources. Laden combines
 * settings and templates, then Ergaenzen fills gaps, clamps sizes and normalises colours. Anwenden
 * copies and completes a scheme, stores it in Aktiv and writes the entries from Ressourcen under
 * "Schema.<area>.<part>" keys. BeimStartAnwenden chooses the start scheme from TestSchema, the
 * saved name or Standard, and applies any TestWerte to a copy first. The colour helpers derive the
 * tile shades and compute WCAG luminance and contrast.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Newtonsoft.Json;
using ObsaTra.Desktop.ViewModels;

namespace ObsaTra.Desktop.Masken.Schema
{
	/// <summary>
	/// Weist standardmaessigen Bereichsstielen passende Farbschemavorlagen zu und wandelt sie
	/// in die bereichsweisen Werte, die im Stilsystem anwendet.
	/// </summary>
	public static class Farbschemata
	{
		public const string StandardName = "Standard";
		/// <summary>
		/// Default point size per area, used by the templates and as the fallback when a size is
		/// missing in Ressourcen.
		/// </summary>
		private static readonly Dictionary<SchemaBereich, double> StandardGroesse = new()
		{
			[SchemaBereich.Baum] = 9,
			[SchemaBereich.Ribbon] = 10.5,
			[SchemaBereich.Kacheln] = 8.25,
			[SchemaBereich.Haupt] = 8.25,
			[SchemaBereich.Kopf] = 15,
			[SchemaBereich.Fuss] = 9
		};

		/// <summary>Das zuletzt angewendete Schema.</summary>
		public static Farbschema Aktiv { get; private set; } = Vorlage("Standard");
		/// <summary>
		/// Assignments in the WertSetzen form, applied by BeimStartAnwenden to a copy of the start
		/// scheme.
		/// </summary>
		public static List<string> TestWerte { get; } = [];

		/// <summary>Erlaubte Schriftgroesse je Bereich in Punkt.</summary>
		public static (double Pt, double Mt) Grenzen(SchemaBereich b) => b == SchemaBereich.Haupt
			? (8, 12) : b == SchemaBereich.Kopf ? (10, 20) : (8, 14);

		/// <summary>Schriftgroesse in Punkt in Pixel umrechnen.</summary>
		public static double Pixel(double pt) => Math.Round(pt * 4 / 3.0, 2);

		/// <summary>
		/// Builds a fresh list of the four templates on each call. Each area gets an empty font
		/// name (meaning the application font) and its StandardGroesse. Kachelfarbe is set only on
		/// Kacheln and Zebrastreifen only on Haupt.
		/// </summary>
		public static List<Farbschema> Vorlagen()
		{
			var liste = new List<Farbschema>();
			Farbschema Farbe(string name, (string hinten, string vorne) baum, (string, string) ribbon, (string, string) kacheln,
				(string, string) haupt, (string, string) kopf, (string, string) fuss, string kachelfarbe, string zebra)
			{
				var f = new Farbschema { Name = name, Vorlage = true };
				void s(SchemaBereich b, (string h, string t) farbe) => f.Bereiche[b] = new BereichStil
				{
					Schriftart = "",
					Groesse = StandardGroesse[b],
					Hintergrund = farbe.h,
					Text = farbe.t
				};
				s(SchemaBereich.Baum, baum);
				s(SchemaBereich.Ribbon, ribbon);
				s(SchemaBereich.Kacheln, kacheln);
				s(SchemaBereich.Haupt, haupt);
				s(SchemaBereich.Kopf, kopf);
				s(SchemaBereich.Fuss, fuss);
				f.Bereiche[SchemaBereich.Kacheln].Kachelfarbe = kachelfarbe;
				f.Bereiche[SchemaBereich.Haupt].Zebrastreifen = zebra;
				return f;
			}
			liste.Add(Farbe("Standard", ("#E1E1E1", "#000000"), ("#757575", "#000000"), ("#E1E1E1", "#000000"),
				("#E1E1E1", "#000000"), ("#C5C5C5", "#000000"), ("#C5C5C5", "#000000"), "#E3E3E3", "#99B4D1"));
			liste.Add(Farbe("Dalretia", ("#95C8FB", "#03376A"), ("#03376A", "#FFFFFF"), ("#95C8FB", "#03376A"),
				("#95C8FB", "#03376A"), ("#95C8FB", "#03376A"), ("#95C8FB", "#03376A"), "#7798B8", "#99B4D1"));
			liste.Add(Farbe("Dark", ("#006400", "#FFFFFF"), ("#003400", "#FFFFFF"), ("#006400", "#FFFFFF"),
				("#006400", "#FFFFFF"), ("#005800", "#FFFFFF"), ("#005800", "#000000"), "#004600", "#CDE1CD"));
			liste.Add(Farbe("Customer", ("#7FFFD4", "#008000"), ("#42856E", "#FFFFFF"), ("#7FFFD4", "#008000"),
				("#7FFFD4", "#008000"), ("#70E0BB", "#008000"), ("#70E0BB", "#008000"), "#5AC8A8", "#C8EBE1"));
			return liste;
		}

		/// <summary>
		/// Exact, case-sensitive name match; returns null when no template has that name.
		/// </summary>
		public static Farbschema Vorlage(string name) => Vorlagen().FirstOrDefault(v => v.Name == name);

		/// <summary>Gespeicherte Schemata laden; gespeicherte Fassungen ersetzen gleichnamige Vorlagen.</summary>
		public static List<Farbschema> Laden()
		{
			// Treats missing settings as empty, drops null or unnamed entries, keeps only the
			// first of any duplicate names, and works on copies.
			var gespeichert = (V2Einstellungen.Instanz.Farbschemata ?? [])
				.Where(s => s != null && !string.IsNullOrWhiteSpace(s.Name))
				.GroupBy(s => s.Name).Select(g => g.First().Kopie()).ToList();
			var liste = new List<Farbschema>();
			foreach (var v in Vorlagen())
			{
				// A saved scheme with a template's name takes that template's place and position
				// and stays marked as a template.
				var alt = gespeichert.FirstOrDefault(s => s.Name == v.Name);
				if (alt != null) alt.Vorlage = true;
				liste.Add(alt ?? v);
			}
			// Saved schemes that match no template go after the templates in saved order and are
			// marked as non-templates.
			liste.AddRange(gespeichert.Where(s => Vorlage(s.Name) == null).Select(s => { s.Vorlage = false; return s; }));
			foreach (var s in liste) Ergaenzen(s);
			return liste;
		}

		public static void Speichern(List<Farbschema> liste, string aktiv)
		{
			// Stores copies, so later edits to the list do not change the settings until Speichern
			// is called again.
			V2Einstellungen.Instanz.Farbschemata = liste.Select(s => s.Kopie()).ToList();
			V2Einstellungen.Instanz.AktivesFarbschema = aktiv;
			V2Einstellungen.Instanz.Speichern();
		}

		/// <summary>Bereiche ohne Wert erben ihre Vorlage; ungueltige Farbtexte werden ergaenzt.</summary>
		public static void Ergaenzen(Farbschema s)
		{
			// Schemes with names that match no template inherit from Standard.
			var vorlage = Vorlage(s.Name) ?? Vorlage(StandardName);
			s.Bereiche ??= [];
			foreach (var b in Enum.GetValues<SchemaBereich>())
			{
				var erben = vorlage[b];
				// A missing or null area gets a complete copy of the inherited area.
				if (!s.Bereiche.TryGetValue(b, out var wert) || wert == null)
					s.Bereiche[b] = erben.Kopie();
				else
				{
					// Only null is replaced, so an empty font name is kept and means the
					// application font.
					wert.Schriftart ??= erben.Schriftart;
					var (min, max) = Grenzen(b);
					// A missing or NaN size is inherited, and any other size is clamped to
					// Grenzen; for example Baum 30 becomes 14.
					wert.Groesse = !wert.Groesse.HasValue || double.IsNaN(wert.Groesse.Value)
						? erben.Groesse : Math.Clamp(wert.Groesse.Value, min, max);
					// A valid colour is rewritten as #RRGGBB. Blank or unparsable text is replaced
					// by the inherited colour.
					wert.Hintergrund = Farbe(wert.Hintergrund).HasValue ? Normal(wert.Hintergrund) : erben.Hintergrund;
					wert.Text = Farbe(wert.Text).HasValue ? Normal(wert.Text) : erben.Text;
					if (b == SchemaBereich.Kacheln)
						wert.Kachelfarbe = Farbe(wert.Kachelfarbe).HasValue ? Normal(wert.Kachelfarbe)
							: erben.Kachelfarbe;
					if (b == SchemaBereich.Haupt)
						wert.Zebrastreifen = Farbe(wert.Zebrastreifen).HasValue ? Normal(wert.Zebrastreifen)
							: erben.Zebrastreifen;
				}
			}
		}

		/// <summary>Prueflauf: Name eines Schemas, das beim Start statt des gespeicherten angewendet wird.</summary>
		public static string TestSchema
		{
			get; set;
		}

		/// <summary>Zuweisung &lt;bereich&gt;.&lt;teil&gt;=&lt;wert&gt;, etwa haupt.groesse=12</summary>
		public static bool WertSetzen(Farbschema s, string zuweisung)
		{
			// Splitting with a limit of 2 keeps any further '=' or '.' inside the value or part
			// name.
			var t = zuweisung.Split('=', 2);
			var best = t[0].Split('.', 2);
			// The area name is matched case-insensitively. Values are not checked here; Anwenden
			// later clamps sizes and replaces invalid colours through Ergaenzen.
			if (t.Length != 2 || best.Length != 2 || !Enum.TryParse<SchemaBereich>(best[0], true, out var b))
				return false;
			var w = s[b];
			var v = t[1];
			switch (best[1].ToLowerInvariant())
			{
				case "schriftart": w.Schriftart = v; return true;
				// The size is read with the invariant culture, so "12.5" works whatever the system
				// locale is.
				case "groesse": w.Groesse = double.Parse(v, CultureInfo.InvariantCulture); return true;
				case "hintergrund": w.Hintergrund = v; return true;
				case "text": w.Text = v; return true;
				case "kachelfarbe": w.Kachelfarbe = v; return true;
				case "zebrastreifen": w.Zebrastreifen = v; return true;
				default: return false;
			}
		}

		public static void BeimStartAnwenden(bool vorschau)
		{
			// Preview mode applies the plain Standard template without reading the settings.
			if (vorschau)
			{
				Anwenden(Vorlage("Standard"));
				return;
			}
			var alle = Laden();
			// Precedence is TestSchema, then the saved active name, then Standard.
			var name = TestSchema ?? V2Einstellungen.Instanz.AktivesFarbschema ?? StandardName;
			var s = alle.FirstOrDefault(x => x.Name == name);
			if (s == null)
			{
				// The list of available names is reported only when an explicitly requested test
				// scheme is missing.
				if (TestSchema != null)
					Console.Error.WriteLine("Farbschema nicht gefunden: " + TestSchema
						+ " – vorhanden: " + string.Join(", ", alle.Select(x => x.Name)));
				// Standard is always in the list, because Laden adds every template.
				s = alle.First(x => x.Name == StandardName);
			}
			if (TestWerte.Count > 0)
			{
				// The assignments change a copy, so the loaded entry in alle is left as it was.
				s = s.Kopie();
				foreach (var w in TestWerte)
					Console.WriteLine("schema-wert " + w + ": " + (WertSetzen(s, w) ? "gesetzt" : "UNGÜLTIG"));
			}
			Anwenden(s);
			if (TestSchema != null || TestWerte.Count > 0)
				Console.WriteLine("schema aktiv: " + Beschreibung(Aktiv));
		}

		// --- Umsetzung im Laufzeitsystem ------------------------------------

		/// <summary>Zebrastreifen des Hauptbereichs im aktiven Schema.</summary>
		public static IBrush Zebra => Pinsel(Aktiv[SchemaBereich.Haupt].Zebrastreifen);

		/// <summary>Schriftgroesse des Hauptbereichs im aktiven Schema, in Pixel.</summary>
		public static double HauptGroesse => Pixel(Aktiv[SchemaBereich.Haupt].Groesse ?? 8.25);

		public static string Schluessel(SchemaBereich b, string teil) => "Schema." + b + "." + teil;

		/// <summary>Schreibt das Schema in die Ressourcen der Anwendung.</summary>
		public static void Anwenden(Farbschema s)
		{
			// Works on a completed copy, so later edits to the caller's object do not reach Aktiv.
			// Aktiv is set even when there is no running Application.
			s = s.Kopie();
			Ergaenzen(s);
			Aktiv = s;
			var res = Application.Current?.Resources;
			if (res is null) return;
			// The remeasuring calls run at Background priority, so they happen after the new
			// resource values have taken effect.
			foreach (var (p, w) in Ressourcen(s)) res[p] = w;
			// Ressourcenwechsel veraendert die Breite ohne PropertyChanged: neu messen
			Dispatcher.UIThread.Post(() => { Aufweiten.NachSchemawechsel(); SpaltenBreite.AlleAnpassen(); },
				DispatcherPriority.Background);
		}

		/// <summary>
		/// Produces four entries per area (brushes, font, size in pixels), followed by the derived
		/// entries for tiles, Haupt and Baum.
		/// </summary>
		public static IEnumerable<(string, object)> Ressourcen(Farbschema s)
		{
			foreach (var b in Enum.GetValues<SchemaBereich>())
			{
				var st = s[b];
				yield return (Schluessel(b, "Hintergrund"), Pinsel(st.Hintergrund));
				yield return (Schluessel(b, "Text"), Pinsel(st.Text));
				yield return (Schluessel(b, "Schrift"), Schrift(st.Schriftart));
				// Groesse liegt in Punkt vor; die physische Zeile braucht Pixel
				yield return (Schluessel(b, "Groesse"), Pixel(st.Groesse ?? StandardGroesse[b]));
			}
			// An unparsable tile colour falls back to a fixed grey so the derived shades can still
			// be computed.
			var kachelfarbe = Farbe(s[SchemaBereich.Kacheln].Kachelfarbe) ?? Color.Parse("#E3E3E3");
			// A tile colour below this luminance counts as dark. Hover and active states then
			// lighten it instead of darkening it, and the frame becomes white.
			var dunkel = Leuchtdichte(kachelfarbe) < 0.179;
			yield return ("Schema.Kacheln.Kachel", new SolidColorBrush(kachelfarbe));
			yield return ("Schema.Kacheln.KachelHover", new SolidColorBrush(dunkel
				? Aufhellen(kachelfarbe, 0.22) : Abdunkeln(kachelfarbe, 0.22)));
			yield return ("Schema.Kacheln.KachelAktiv", new SolidColorBrush(dunkel
				? Aufhellen(kachelfarbe, 0.36) : Abdunkeln(kachelfarbe, 0.36)));
			yield return ("Schema.Kacheln.KachelFokus", new SolidColorBrush(Mischen(Color.FromRgb(0x99, 0xB4, 0xD1), kachelfarbe, 0.7)));
			yield return ("Schema.Kacheln.KachelRahmen", dunkel ? Brushes.White : Brushes.Black);
			// Hoehe folgt der Textgroesse
			var kacheln = Pixel(s[SchemaBereich.Kacheln].Groesse ?? 8.25);
			// With the default 8.25 pt (11 px) this gives ceil(3 × 11 × 1.25 + 12) = 54; at 12 pt
			// (16 px) it gives 72.
			yield return ("Schema.Kacheln.KachelHoehe", Math.Max(54, Math.Ceiling(3 * kacheln * 1.25 + 12)));
			yield return ("Schema.Haupt.Zebra", Pinsel(s[SchemaBereich.Haupt].Zebrastreifen));
			var baum = Pixel(s[SchemaBereich.Baum].Groesse ?? 9);
			// At 9 pt (12 px) a row is max(16, 12 + 4) = 16, the half height is 8 and the button
			// offset is ceil((16 − 9) / 2) = 4.
			var zeile = Math.Max(16, Math.Ceiling(baum) + 4);
			var halb = Math.Floor(zeile / 2);
			yield return ("Schema.Baum.Zeile", zeile);
			yield return ("Schema.Baum.ZeilenRaster", new GridLength(zeile));
			yield return ("Schema.Baum.Halb", halb);
			yield return ("Schema.Baum.LinieRand", new Thickness(10, halb, 0, 0));
			yield return ("Schema.Baum.KnopfRand", new Thickness(5, Math.Ceiling((zeile - 9) / 2), 0, 0));
		}

		/// <summary>
		/// A font name that is empty or not installed falls back to the application font.
		/// </summary>
		public static FontFamily Schrift(string name) => string.IsNullOrWhiteSpace(name) || !SchriftVorhanden(name)
			? Programmschrift : new FontFamily(name);

		/// <summary>Leerer Name meint ausdruecklich die Standardschrift der Anwendung.</summary>
		public static FontFamily Programmschrift => Application.Current is { } a
			&& a.TryGetResource("ContentControlThemeFontFamily", null, out var f) && f is FontFamily
			? (FontFamily)f : FontFamily.Default;

		/// <summary>
		/// Compares names case-insensitively with the installed system fonts. Any exception while
		/// listing them counts as not installed.
		/// </summary>
		public static bool SchriftVorhanden(string name)
		{
			try
			{
				return FontManager.Current.SystemFonts.Any(f =>
					string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
			}
			catch (Exception) { return false; }
		}

		// --- Farben, Helligkeit, Kontrast -----------------------------------

		public static Color? Farbe(string text)
		{
			if (string.IsNullOrWhiteSpace(text)) return null;
			// The text is trimmed before parsing; blank or unparsable text gives null.
			return Color.TryParse(text.Trim(), out var c) ? c : null;
		}

		/// <summary>
		/// Writes only the RGB channels, so alpha is dropped: "#80FF0000" becomes "#FF0000".
		/// </summary>
		public static string Hex(Color c) => "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");

		/// <summary>Schreibt einen gueltigen Farbtext einheitlich als #RRGGBB.</summary>
		private static string Normal(string text) => Hex(Farbe(text)!.Value);

		/// <summary>
		/// Unparsable colour text shows as magenta.
		/// </summary>
		private static IBrush Pinsel(string text) => new SolidColorBrush(Farbe(text) ?? Colors.Magenta);

		/// <summary>Relative Helligkeit nach WCAG, 0 bis 1.</summary>
		public static double Leuchtdichte(Color c)
		{
			static double L(byte v)
			{
				var x = v / 255.0;
				// Turns each 0–255 channel into linear light before the channels are weighted.
				return x <= 0.03928 ? x / 12.92 : Math.Pow((x + 0.055) / 1.055, 2.4);
			}
			return 0.2126 * L(c.R) + 0.7152 * L(c.G) + 0.0722 * L(c.B);
		}

		/// <summary>WCAG-Kontrastquotient, zwischen 1 (gleich) und 21 (schwarz–weiss).</summary>
		public static double Kontrast(Color a, Color b)
		{
			var l1 = Leuchtdichte(a);
			var l2 = Leuchtdichte(b);
			// The brighter luminance goes on top, so the order of the arguments does not matter;
			// black against white gives 1.05 / 0.05 = 21.
			return (Math.Max(l1, l2) + 0.05) / (Math.Min(l1, l2) + 0.05);
		}

		/// <summary>
		/// Rounds half up by adding 0.5 and truncating, then clamps to 0–255.
		/// </summary>
		private static byte Runden(double v) => (byte)Math.Clamp((int)(v + 0.5), 0, 255);
		/// <summary>
		/// Scales each channel towards 0; 200 darkened by 0.22 becomes 156.
		/// </summary>
		private static Color Abdunkeln(Color c, double a) => Color.FromRgb(Runden(c.R * (1 - a)), Runden(c.G * (1 - a)), Runden(c.B * (1 - a)));
		/// <summary>
		/// Moves each channel towards 255 by the fraction a; 100 lightened by 0.22 becomes 134.
		/// </summary>
		private static Color Aufhellen(Color c, double a) => Color.FromRgb(Runden(c.R + (255 - c.R) * a), Runden(c.G + (255 - c.G) * a), Runden(c.B + (255 - c.B) * a));
		/// <summary>
		/// Weights c by anteil and o by the remainder.
		/// </summary>
		private static Color Mischen(Color c, Color o, double anteil) => Color.FromRgb(
			Runden(c.R * anteil + o.R * (1 - anteil)), Runden(c.G * anteil + o.G * (1 - anteil)), Runden(c.B * anteil + o.B * (1 - anteil)));

		/// <summary>
		/// A missing size prints as 0pt, and an empty font name prints as "Programmschrift".
		/// </summary>
		public static string Beschreibung(Farbschema s)
			=> s.Name + (s.Vorlage ? " (Vorlage)" : "") + ": " + string.Join(" | ",
				Enum.GetValues<SchemaBereich>().Select(b => b + " " + (string.IsNullOrEmpty(s[b].Schriftart) ? "Programmschrift" : s[b].Schriftart)
					+ " " + s[b].Groesse.GetValueOrDefault().ToString("0.##", CultureInfo.InvariantCulture) + "pt " + s[b].Hintergrund + "/" + s[b].Text));

	}
}
