/*
 * Copies a module after a confirmation and the entry of a new module number, reopens the database
 * of the current PWA connection, and declares the records for menu, module and quality entries.
 * CopyModuleAsync returns the new number, or short.MinValue when the user cancels, the number is
 * rejected or the copy fails.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Menue;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.PWA;

namespace ObsaTra.Desktop.ViewModels;

public partial class HauptfensterViewModel : ViewModelBase
{
	async private Task<short> CopyModuleAsync(string quellText, string quellDatei, short quellNr, string quellPfad, string zielPfad, int leereDomaene)
	{
		string meldung = null;
		var imp = new ModuleImportCtl();
		if (await Dialog.ZeigeAsync(Ausgabetexte.CopyModule.Replace("{0}", quellText), "Confirmation", DialogKnoepfe.OkAbbrechen) != DialogErgebnis.Ok)
			return short.MinValue;
		// Proposes the next free module number. A null answer means the input dialog was
		// cancelled.
		string? neuNr = await Dialog.EingabeAsync(Ausgabetexte.Question, Ausgabetexte.NewModuleNumber, imp.GetNextFreeModuleNr().ToString());
		if (neuNr == null)
			return short.MinValue;
		// Input that is not a number becomes -1 and goes through the same check as any other
		// number.
		short zielNr = neuNr.ToInt16OrDefault(-1);
		// The message returned through meldung is passed on to CopyModule in the valid case.
		switch (imp.CheckNewModuleNr(zielNr, quellDatei, quellNr, out meldung))
		{
			case NewModuleNumberState.OutOfRange:
				// The error text names the allowed range as 1 to MaxModuleCount.
				await Dialog.ZeigeAsync(Ausgabetexte.ZahlZwischen_Und_Eingeben.Replace("{0}", "1").Replace("{1}", imp.MaxModuleCount.ToString()), Ausgabetexte.ErrorInput, DialogKnoepfe.Ok);
				return short.MinValue;
			case NewModuleNumberState.AlreadyExists:
				await Dialog.ZeigeAsync(Ausgabetexte.ModulIdAlreadyExists + " :" + zielNr, Ausgabetexte.ErrorInput, DialogKnoepfe.Ok);
				return short.MinValue;
			case NewModuleNumberState.Valid:
				break;
		}
		return imp.CopyModule(quellPfad, quellDatei, quellText, zielPfad, meldung, zielNr, leereDomaene) ? zielNr : short.MinValue;
	}

	/// <summary>
	/// Verbindugn zur Datenbank herstellen.
	/// </summary>
	public async Task OpenDbConnectionAsync()
	{
		var verbindung = PwaVerbindung.Verbindung;
		// Alle DB löschen !!!
		DataLoaderFactory.Instance.CloseKonfigConnections();

		// The configuration connections are closed first, so only the connection opened from this
		// path remains.
		await OeffneAsync(verbindung.FullPath);
		// Default Seriennr setzen
		DataLoaderFactory.Instance.SerialNumber = verbindung.PwaDevice?.SerialNumber.ToString();
	}
}

public record MenueEintrag(string Text, string Bild = null, ICommand Befehl = null, object Parameter = null, List<object> Kinder = null)
{
	/// <summary>
	/// An entry counts as active only when it has a command or child entries.
	/// </summary>
	public bool Aktiv => Befehl != null || Kinder != null;
}

public record ModulEintrag(short Nummer, string Text, ICommand Befehl)
{
	/// <summary>
	/// The number is padded to at least two digits: 5 gives "05", 123 stays "123", and -3 gives
	/// "-03".
	/// </summary>
	public string NummerText => Nummer.ToString("D2");
}

public record QualitaetsEintrag(ShowTreeNodeState Zustand, string Text, string Bild, ICommand Befehl);
