/*
 * Selects a tile of the button menu either by its 1-based position written as "#n" or by its text,
 * and, when the source reports a different major version, asks the user whether to adopt it and
 * reopen the data. A selection counts as successful when the tile is already active or its
 * activation succeeds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Menue;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Desktop.ViewModels;

public partial class HauptfensterViewModel : ViewModelBase
{
	#region MenueAuswahl
	internal async Task<bool> MenueAuswahlAsync(string text)
	{
		// "#3" parses to 3 and picks the third visible tile. Text such as "#x" fails the parse and
		// falls through to the match by text.
		if (text.StartsWith('#') && int.TryParse(text[1..], out var Kind))
		{
			var k = ButtonMenue?.Sichtbare.ElementAtOrDefault(Kind - 1);// Menü z.B #3!
			// An already active tile returns true without being selected again. No menu or no tile
			// at that position returns false.
			return k != null && (k == ButtonMenue.AktiveKachel || await ButtonMenue.AuswaehlenAsync(k));
		}
		// The first visible tile that matches wins. For example, "Start 12" matches a tile named
		// "Start".
		var sichtbar = ButtonMenue?.Sichtbare.FirstOrDefault(x => x.Text == text || OhneZiffernAmEnde(x.Text) == OhneZiffernAmEnde(text)); // Menü nach Text; genau oder ohne Ziffern am Ende "#1 Start" passt auch nur "Start"
		return sichtbar != null && (sichtbar == ButtonMenue.AktiveKachel || await ButtonMenue.AuswaehlenAsync(sichtbar));
	}

	/// <summary>Der Text ohne Ziffern und Leerzeichen am Ende: aus "Start 1" wird "Start".</summary>
	private static string OhneZiffernAmEnde(string text) =>
		(text ?? "").TrimEnd().TrimEnd("0123456789".ToCharArray()).TrimEnd();

	async private Task SpuleZurueckAsync(string version, string ip)
	{
		var dlf = DataLoaderFactory.Instance;
		// Nothing is compared when the file failed to open or the version is the offline text.
		if (!dlf.ErrorOpeningFile() && !version.Equals(Ausgabetexte.Offline))
		{
			var ctl = dlf.GetDataLoader().GetKeyValueStoreCtl();
			if (ctl.HasVersionMismatch(version, out int localMajor, out int sourceMajor))
			{
				// Opening happens only when the user answers Yes and writing the source major
				// succeeds.
				if (await Dialog.ZeigeAsync(string.Format(V2Texte.HF_VersionAbgleich, localMajor, sourceMajor), Ausgabetexte.Warning, DialogKnoepfe.JaNein) == DialogErgebnis.Ja && ctl.SetVersionMajor(sourceMajor))
				{
					await OeffneAsync(null, dlf.GetNetworkModuleId(ip), false, dlf.TimeStamp);
					DataLoaderFactory.Instance.IpAddress = ip;
				}
			}
		}
	}
	#endregion
}
