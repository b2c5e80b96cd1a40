/*
 * Plain data row of three string fields for one scale entry.
 */
namespace ObsaTra.Desktop.Masken.SystemComponents;

public class WaagenZeile
{
	public string CanTeilnehmer { get; set; }
	public string Bezeichnung { get; set; }
	public string Betriebsmodus { get; set; }
}
