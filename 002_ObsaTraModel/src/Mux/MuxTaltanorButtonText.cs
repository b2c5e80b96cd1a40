#nullable disable
using ObsaTra.Model.Data;
using ObsaTra.Model.UltraLight;

namespace ObsaTra.Model.Mux;

/// <summary>
/// Reine Algorithmen zur Anzeige-Aufteilung der TALTANOR-Button-Texte. Liefert das 4-elementige
/// Text-Array (Top, Middle, Bottom, MiddleAlt).
/// </summary>
internal static class MuxTaltanorButtonText
{
	/// <summary>
	/// Genau eines der drei Zeilen-Felder ist gesetzt → zeige es auf der Mittel-Zeile.
	/// </summary>
	internal static bool UseSingleCenterLine(string topInfo, string middleInfo, string bottomInfo)
	{
		// Null and empty both count as unset, so only a non-empty field adds to the count.
		int count = 0;
		if (!string.IsNullOrEmpty(topInfo))    count++;
		if (!string.IsNullOrEmpty(middleInfo)) count++;
		if (!string.IsNullOrEmpty(bottomInfo)) count++;
		// Zero or two or more set fields give false, so the split three-line layout stays in use.
		return count == 1;
	}

	/// <summary>
	/// Leitet aus Key, Artikel-Kurzname(n), Artikelname, Beschreibung und der Zellbreite (WP)
	/// die vier Top/Middle/Bottom/MiddleAlt-Texte ab. Ohne Artikel → Mitte = Key-Beschreibung.
	/// Ohne Kurznamen werden das erste Wort und der Rest des Artikelnamens verwendet.
	///
	/// WP kleiner 80 mit gesetzten Kurznamen oder Qt5-Modus → Kurznamen in Mitte und unten.
	/// </summary>
	/// <param name="key">Tastenbelegung.</param>
	/// <param name="ultraLightCell">Geometrie der Zelle; nur <c>WP</c> wird gelesen.</param>
	/// <param name="qt5Mode">Qt5-Modus.</param>
	internal static string[] GetTaltanorButtonTexts(Key key, UltraLightCell ultraLightCell, bool qt5Mode)
	{
		// Slot order is Top, Middle, Bottom, MiddleAlt, matching the indices 0, 1, 2 and 3 written
		// below.
		string[] result = new string[4];

		// Without an article, only the key description is shown in the middle; the other slots are
		// empty strings rather than null.
		if (key.DrinkArticle == null)
		{
			result[0] = "";
			result[1] = key.Description;
			result[2] = "";
			result[3] = "";
			return result;
		}

		bool articleToBottom = true;

		// The two short names are concatenated, so a single non-empty one is enough. Cells
		// narrower than 80 then move the short names into the main lines.
		if (ultraLightCell.WP < 80 && !string.IsNullOrEmpty(key.DrinkArticle.ShortName1 + key.DrinkArticle.ShortName2))
			articleToBottom = false;

		string name1 = key.DrinkArticle.ShortName1;
		string name2 = key.DrinkArticle.ShortName2;

		// Fallback: ohne explizite Kurznamen werden das erste Wort und der Rest des Artikelnamens verwendet.
		if (string.IsNullOrEmpty(name1) && string.IsNullOrEmpty(name2))
		{
			// Example: "Pils vom Fass" gives name1 "Pils" and name2 "vom Fass". A name without
			// spaces leaves name2 null.
			string[] parts = key.DrinkArticle.Name.Split(' ');
			if (parts.Length >= 1) name1 = parts[0];
			if (parts.Length > 1)  name2 = string.Join(" ", parts, 1, parts.Length - 1);
		}

		// Qt5 mode always takes the short-name layout, whatever the cell width.
		if (articleToBottom && !qt5Mode)
		{
			result[1] = key.DrinkArticle.Name;
			result[2] = key.Description;
			result[3] = name1;
			result[0] = name2;
		}
		else
		{
			result[1] = name1;
			result[2] = name2;
			result[3] = key.Description;
			result[0] = key.DrinkArticle.Name;
		}

		return result;
	}
}
