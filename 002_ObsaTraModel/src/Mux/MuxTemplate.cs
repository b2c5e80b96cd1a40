#nullable disable
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Mux;

/// <summary>
/// Regeln um die <see cref="TaltanorTemplate"/>-Domain ohne UI-Komponenten: welche Vorlage zu
/// welchem Formular passt und die Übersetzung Formular → TemplateType.
/// </summary>
internal static class MuxTemplate
{
	/// <summary>
	/// VALVE → Ventile/Zapfhähne und Getränkeleitungen, FLOWCOUNTER → Durchflusszähler und
	/// Getränkeleitungen, EMPTYINDICATOR → Leermelder und Getränkeleitungen, CASH → Kassen.
	/// Alle anderen Typen → false.
	/// </summary>
	internal static bool AllowedForFormPlay(TaltanorTemplate taltanorTemplate, FormConnectorEnum? formConnectorEnum)
	{
		// A missing form or template counts as not allowed; this check comes before the Type
		// access.
		if (!formConnectorEnum.HasValue || taltanorTemplate == null)
			return false;

		switch (taltanorTemplate.Type)
		{
			// Types without a case throw instead of returning false, so new TemplateType values
			// must be added here.
			case Data.TemplateType.UNKNOWN:
				return false;
			case Data.TemplateType.VALVE:
				// Valve, flow counter and empty indicator templates may also be played on the
				// beverage lines form.
				return formConnectorEnum == FormConnectorEnum.VALVES_AND_TAPS
				    || formConnectorEnum == FormConnectorEnum.BEVERAGE_LINES;
			case Data.TemplateType.FLOWCOUNTER:
				return formConnectorEnum == FormConnectorEnum.FLOW_COUNTER
				    || formConnectorEnum == FormConnectorEnum.BEVERAGE_LINES;
			case Data.TemplateType.EMPTYINDICATOR:
				return formConnectorEnum == FormConnectorEnum.EMPTY_INDICATOR
				    || formConnectorEnum == FormConnectorEnum.BEVERAGE_LINES;
			case Data.TemplateType.CASH:
				return formConnectorEnum == FormConnectorEnum.CASHES;
			case Data.TemplateType.DISPLAY:
			case Data.TemplateType.CAN_NODE:
			case Data.TemplateType.CAN_DISPLAY:
			case Data.TemplateType.DEVICES:
			case Data.TemplateType.INITIAL_SETUP:
				return false;
			default:
				throw new System.NotSupportedException(taltanorTemplate.Type.ToString());
		}
	}

	/// <summary>
	/// Bearbeitung von Vorlagen nur im jeweils passenden Formular: Ventile &amp; Zapfhähne,
	/// Durchflusszähler, Leermelder. Alle anderen Typen → false.
	/// </summary>
	internal static bool AllowedForFormEdit(TaltanorTemplate taltanorTemplate, FormConnectorEnum? formConnectorEnum)
	{
		if (!formConnectorEnum.HasValue || taltanorTemplate == null)
			return false;

		switch (taltanorTemplate.Type)
		{
			case Data.TemplateType.UNKNOWN:
				return false;
			case Data.TemplateType.VALVE:
				// Editing excludes BEVERAGE_LINES, unlike play, and CASH is never editable even
				// though it can be played.
				return formConnectorEnum == FormConnectorEnum.VALVES_AND_TAPS;
			case Data.TemplateType.FLOWCOUNTER:
				return formConnectorEnum == FormConnectorEnum.FLOW_COUNTER;
			case Data.TemplateType.EMPTYINDICATOR:
				return formConnectorEnum == FormConnectorEnum.EMPTY_INDICATOR;
			case Data.TemplateType.DISPLAY:
			case Data.TemplateType.CAN_NODE:
			case Data.TemplateType.CAN_DISPLAY:
			case Data.TemplateType.DEVICES:
			case Data.TemplateType.CASH:
			case Data.TemplateType.INITIAL_SETUP:
				return false;
			default:
				throw new System.NotSupportedException(taltanorTemplate.Type.ToString());
		}
	}

	/// <summary>
	/// Leitet aus dem <see cref="FormConnectorEnum"/> den TemplateType ab; ein unbekannter
	/// Connector wird geloggt und liefert UNKNOWN.
	/// </summary>
	internal static Data.TemplateType GetTypeFromForm(FormConnectorEnum formConnectorEnum)
	{
		switch (formConnectorEnum)
		{
			case FormConnectorEnum.VALVES_AND_TAPS:
				return Data.TemplateType.VALVE;
			case FormConnectorEnum.FLOW_COUNTER:
				return Data.TemplateType.FLOWCOUNTER;
			case FormConnectorEnum.EMPTY_INDICATOR:
				return Data.TemplateType.EMPTYINDICATOR;
			case FormConnectorEnum.CASHES:
				return Data.TemplateType.CASH;
			default:
				// Unmapped forms are not fatal: they are logged as serious and return UNKNOWN,
				// which the Allowed methods then reject.
				LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "TemplateType GetTypeFromForm unbekannt " + Util.EnumTranslate(formConnectorEnum));
				return Data.TemplateType.UNKNOWN;
		}
	}

}
