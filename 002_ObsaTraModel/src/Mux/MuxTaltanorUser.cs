#nullable disable
using System;

namespace ObsaTra.Model.Mux;

/// <summary>
/// Reine Algorithmen zu <c>TaltanorUser</c> (Berechtigungen je Anmelde-Stufe).
/// </summary>
internal static class MuxTaltanorUser
{
	/// <summary>
	/// Das pro <c>TaltanorUserLevel</c> erforderliche Passwort. DEVELOPMENT haengt die Ziffern des
	/// aktuellen Jahres in umgekehrter Reihenfolge an ein Praefix; TECHNICIAN/EXPERT_PLUS haben
	/// feste Passwoerter; alle anderen Stufen ohne Passwort -> <c>null</c>.
	/// </summary>
	internal static string GetRequiredPassword(TaltanorUserLevel level)
	{
		// Levels without a case return null, meaning no password is required.
		switch (level)
		{
			case TaltanorUserLevel.DEVELOPMENT:
				String year = DateTime.Now.Year.ToString();
				// Reverses the four year characters. The year string must have at least four
				// characters, or Substring throws ArgumentOutOfRangeException.
				String yearMix = year.Substring(3, 1) + year.Substring(2, 1) + year.Substring(1,1) + year.Substring(0,1);
				return "<DEVELOPMENT_PASSWORD_PREFIX>" + yearMix;
			case TaltanorUserLevel.TECHNICIAN:
				return "<TECHNICIAN_PASSWORD>";
			case TaltanorUserLevel.EXPERT_PLUS:
				return "<EXPERT_PLUS_PASSWORD>";
			default:
				return null;
		}
	}

	internal static bool MayDisplayLog(TaltanorUserLevel level) => level == TaltanorUserLevel.DEVELOPMENT;
	/// <summary>
	/// Every level except CUSTOMER may restart, including any level added later.
	/// </summary>
	internal static bool MayRestartSystem(TaltanorUserLevel level) => level != TaltanorUserLevel.CUSTOMER;
	internal static bool MayEditValidFields(TaltanorUserLevel level) =>
		level == TaltanorUserLevel.EXPERT_PLUS || level == TaltanorUserLevel.DEVELOPMENT;

	/// <summary>
	/// Alle Stufen ausser CUSTOMER erhalten ein Techniker-Menue.
	/// </summary>
	internal static bool HasTechnicianMenue(TaltanorUserLevel level) => level != TaltanorUserLevel.CUSTOMER;

	internal static string GetTechnicianMenueText(TaltanorUserLevel level)
	{
		// Returns null for CUSTOMER and for any other level not listed, which matches
		// HasTechnicianMenue being false for CUSTOMER.
		return level switch
		{
			TaltanorUserLevel.TECHNICIAN or TaltanorUserLevel.EXPERT_PLUS => Ausgabetexte.MN_mniTechnician,
			TaltanorUserLevel.DEVELOPMENT => Ausgabetexte.MN_mniDeveloper,
			_ => null,
		};
	}

	internal static string GetLoginText(bool foreignLogin)
	{
		return foreignLogin ? Ausgabetexte.Logoff : Ausgabetexte.MN_mniLogin;
	}

	/// <summary>
	/// Liefert den Bildnamen je nach Anmelde-Stufe bzw. ob eine Fremd-Anmeldung aktiv ist.
	/// </summary>
	internal static string GetLoginImageName(TaltanorUserLevel level, bool foreignLogin)
	{
		// An active foreign login overrides the level image.
		if (foreignLogin) return "UserLevelLogOff";
		switch (level)
		{
			case TaltanorUserLevel.TECHNICIAN: return "UserLevelTechnician";
			case TaltanorUserLevel.EXPERT_PLUS: return "UserLevelExpert";
			case TaltanorUserLevel.DEVELOPMENT: return "UserLevelDeveloper";
			default: return "UserLevelCustomer";
		}
	}

	/// <summary>
	/// Die Systemadmin-PIN ist nur in bestimmten Masken setzbar (Basiseinstellungen,
	/// Composite, Tastenverhalten, Tische, Bon, Display, Ausleuchtung).
	/// </summary>
	internal static bool MaySetSystemAdminPin(FormConnectorEnum formConnectorEnum)
	{
		// Only the listed forms allow it; every other form, including new ones, gives false.
		switch (formConnectorEnum)
		{
			case FormConnectorEnum.BASIC_SETTINGS:
			case FormConnectorEnum.COMPOSITE_SETTINGS:
			case FormConnectorEnum.KEY_BEHAVIOR:
			case FormConnectorEnum.TABLE_SETTINGS:
			case FormConnectorEnum.BON_PRINT:
			case FormConnectorEnum.DISPLAY_SETTINGS:
			case FormConnectorEnum.ILLUMINATION:
				return true;
			default:
				return false;
		}
	}

	internal static bool MayUseProgrammPassword(TaltanorUserLevel level) => level != TaltanorUserLevel.CUSTOMER;

	internal static bool MayCreateKeySeries(TaltanorUserLevel level) => level != TaltanorUserLevel.CUSTOMER;

	internal static bool MayExportConfiguration(TaltanorUserLevel level) => level != TaltanorUserLevel.CUSTOMER;

	internal static bool MayDisablePluMaxCheck(TaltanorUserLevel level) => level != TaltanorUserLevel.CUSTOMER;

	internal static bool MayEditMenueLevel(TaltanorUserLevel level) => level != TaltanorUserLevel.CUSTOMER;

	/// <summary>
	/// Relies on the numeric enum values: every level whose value is at least 1 qualifies, so the
	/// enum order matters.
	/// </summary>
	internal static bool MayUseTemplates(TaltanorUserLevel level) => (int)level >= 1;

	/// <summary>
	/// Same threshold as MayUseTemplates, since for integers &gt; 0 is the same as &gt;= 1.
	/// </summary>
	internal static bool MayShowExtendedFields(TaltanorUserLevel level) => (int)level > 0;

	internal static bool MayEditShareManually(TaltanorUserLevel level) => level == TaltanorUserLevel.DEVELOPMENT;

}
