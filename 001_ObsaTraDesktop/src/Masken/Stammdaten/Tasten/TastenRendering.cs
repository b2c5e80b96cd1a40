/*
 * Lists the display styles a key page can offer. The catalog builds either the QT5 set or the
 * classic set, depending on the active module. It keeps only the names that MuxUltraLightRenderer
 * allows for the page type. For unknown names or pages without cells it returns the Standard entry
 * "S". Each call builds fresh lists.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Mux;
using ObsaTra.Model.UltraLight;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Desktop.Masken.Stammdaten.Tasten
{
	/// <summary>Eine wählbare Darstellung – der Name geht unverändert in die Datenbank.</summary>
	public record TastenRendering(string Name, string Description)
	{
		/// <summary>
		/// The name stored for the style, returned unchanged.
		/// </summary>
		public string RenderStyleName => Name;

		/// <summary>
		/// Returns the localized description, so list controls show that text rather than the code.
		/// </summary>
		public override string ToString() => Description;
	}

	/// <summary>Der Katalog der wählbaren Darstellungen.</summary>
	public static class TastenRenderingKatalog
	{
		public static readonly TastenRendering Standard =
			new TastenRendering("S", Ausgabetexte.Standard);

		/// <summary>
		/// "S" is in neither list, so Hole("S") also ends at the Standard fallback.
		/// </summary>
		private static List<TastenRendering> Alle(bool qt5) => qt5
			? new List<TastenRendering>
			{
				new TastenRendering("I2", Ausgabetexte.RenderingQT5_Image2Text),
				new TastenRendering("I3", Ausgabetexte.RenderingQT5_Image3Text),
				new TastenRendering("IH", Ausgabetexte.RenderingQT5_Handylike),
				new TastenRendering("2T", Ausgabetexte.RenderingQT5_2Text),
				new TastenRendering("3T", Ausgabetexte.RenderingQT5_3Text),
				new TastenRendering("R2", Ausgabetexte.RenderingQT5_RoundImage2Text),
			}
			: new List<TastenRendering>
			{
				new TastenRendering("SB", Ausgabetexte.RenderingSmallButtons),
				new TastenRendering("TB", Ausgabetexte.RenderingTextBelow),
				new TastenRendering("H", Ausgabetexte.RenderingHorizontally),
				new TastenRendering("LR", Ausgabetexte.RenderingLeftAndRight),
				new TastenRendering("I", Ausgabetexte.RenderingImageAndText),
			};

		/// <summary>
		/// Asks the active module on every access.
		/// </summary>
		private static bool Qt5 => DataLoaderFactory.Instance.GetActModule().SupportsQT5();

		/// <summary>
		/// Die zur Seite passenden Darstellungen.
		/// </summary>
		public static List<TastenRendering> FuerSeite(UltraLightPage seite)
		{
			// Read once so that the list and the filter use the same family.
			bool qt5 = Qt5;
			var erlaubt = MuxUltraLightRenderer.GetAllowedRendererNames(seite.UltraLightPageType, qt5);
			// A null list of allowed names means no restriction.
			return Alle(qt5).Where(r => erlaubt == null || erlaubt.Contains(r.Name)).ToList();
		}

		/// <summary>
		/// A name from the other family, such as "TB" while QT5 is active, also yields Standard.
		/// </summary>
		public static TastenRendering Hole(string name) =>
			Alle(Qt5).FirstOrDefault(r => r.Name == name) ?? Standard;

		/// <summary>
		/// Die Darstellung der ersten Zelle der Seite, ohne Zellen die Standarddarstellung.
		/// </summary>
		public static TastenRendering FuerSeiteAktuell(UltraLightPage seite) =>
			seite.Cells.Count > 0 ? Hole(seite.Cells[0].R) : Standard;
	}
}
