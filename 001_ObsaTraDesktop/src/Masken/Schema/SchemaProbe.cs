/*
 * Self-test that writes its results to the console. It runs a JSON round trip of the templates
 * inside V2Einstellungen and compares each template by re-serialising it. It prints every
 * template, a JSON excerpt starting near "Standard", a partial scheme after Ergaenzen, and the
 * zebra colour of the active scheme.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using ObsaTra.Desktop.ViewModels;

namespace ObsaTra.Desktop.Masken.Schema
{
	public static class SchemaProbe
	{
		public static void Ausfuehren()
		{
			var vorlagen = Farbschemata.Vorlagen();
			var json = JsonConvert.SerializeObject(new V2Einstellungen { Farbschemata = vorlagen, AktivesFarbschema = "Dark" }, Formatting.Indented);
			var zurueck = JsonConvert.DeserializeObject<V2Einstellungen>(json);
			// Templates are compared by their serialised text, in order.
			var gleich = zurueck.AktivesFarbschema == "Dark" && zurueck.Farbschemata.Count == vorlagen.Count
				&& vorlagen.Zip(zurueck.Farbschemata).All(p => JsonConvert.SerializeObject(p.First) == JsonConvert.SerializeObject(p.Second));
			Console.WriteLine("schema-probe rundlauf: " + (gleich ? "gleich" : "UNTERSCHIED") + " (" + json.Length + " Zeichen, " + vorlagen.Count + " Vorlagen)");
			foreach (var v in vorlagen) Console.WriteLine("schema-probe vorlage " + Farbschemata.Beschreibung(v));
			var i = json.IndexOf("\"Standard\"", StringComparison.Ordinal);
			// The excerpt begins up to 20 characters before the first "Standard" (or at 0 if it is
			// absent) and is at most 420 characters long.
			Console.WriteLine("schema-probe json-ausschnitt: " + json.Substring(Math.Max(0, i - 20), Math.Min(420, json.Length - Math.Max(0, i - 20))).Replace(Environment.NewLine, " ").Replace("  ", ""));
			// Laden mit fehlenden Feldern: ergaenzt, beschaedigte Farbe auf Standard
			var altes = JsonConvert.DeserializeObject<Farbschema>("{ \"Name\": \"Mein Schema\", \"Bereiche\": { \"Baum\": { \"Hintergrund\": \"#123456\", \"Text\": \"keineFarbe\", \"Groesse\": 30 } } }");
			Farbschemata.Ergaenzen(altes);
			Console.WriteLine("schema-probe ergaenzt " + Farbschemata.Beschreibung(altes));
			// Aktives Schema ausgeben
			var vorher = Farbschemata.Aktiv;
			Console.WriteLine("schema-probe aktiv " + vorher.Name + " Zebra " + vorher[SchemaBereich.Haupt].Zebrastreifen);
		}
	}
}
