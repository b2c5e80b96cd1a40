#nullable disable
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Mux;

/// <summary>
/// Reine Algorithmen zur <c>TapLayout</c>-Domain ohne UI-Komponenten: Typ- und
/// Ventil-abhaengige Klassifizierungsregeln.
/// </summary>
internal static class MuxTaplayout
{
	/// <summary>
	/// Default-Pausenzeit in Sekunden.
	/// </summary>
	internal const int DefaultPauseSeconds = 3;

	/// <summary>
	/// Mix-Zusatz = dosiert oder manuell.
	/// </summary>
	internal static bool IsMixAddtion(TapLayout tapLayout)
	{
		// A manual addition counts as a mix addition just like a dosed one.
		return tapLayout.Type == TapLayoutTypeEnum.MIX_ADDITION_DOSED
			|| tapLayout.Type == TapLayoutTypeEnum.MIX_ADDITION_MANUAL;
	}

	/// <summary>Ist der Typ eine Mix-Hauptkomponente?</summary>
	internal static bool IsMainCategory(TapLayoutTypeEnum type)
	{
		return type == TapLayoutTypeEnum.MIX_MAIN_INGEDIENT
			|| type == TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT;
	}

	/// <summary>Ist der Typ ein Mix-Zusatz?</summary>
	internal static bool IsAdditionCategory(TapLayoutTypeEnum type)
	{
		return type == TapLayoutTypeEnum.MIX_ADDITION_DOSED
			|| type == TapLayoutTypeEnum.MIX_ADDITION_MANUAL;
	}

	/// <summary>Ist der TapLayout eine Pause?</summary>
	internal static bool IsPause(TapLayoutTypeEnum type)
	{
		// The pause is encoded as INVALD; there is no separate pause type.
		return type == TapLayoutTypeEnum.INVALD;
	}

	/// <summary>
	/// Filter fuer die Auswahl eines TapLayouts in einem Rezept.
	///
	/// Als Hauptprodukt ist nur ein Mix-Zusatz (dosiert / manuell) zulaessig.
	///
	/// Sonst sind Mix-Hauptkomponenten, Mix-Zusaetze und die Pause zulaessig.
	/// </summary>
	internal static bool IsSelectableForRecipe(TapLayoutTypeEnum type, bool asMainProduct)
	{
		// As the main product, main-ingredient types and the pause are excluded, and only
		// additions pass.
		if (asMainProduct)
			return IsAdditionCategory(type);
		return IsMainCategory(type) || IsAdditionCategory(type) || type == TapLayoutTypeEnum.INVALD;
	}

	/// <summary>
	/// Wechselt der Typ von oder zu <see cref="TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT"/>,
	/// ist ein Ventil-Gruppen-Vorschlag noetig.
	/// </summary>
	internal static bool NeedsValveGroupProposal(TapLayoutTypeEnum oldType, TapLayoutTypeEnum newType)
	{
		// A change between two types that are both not MIX_MAIN_TAP_INGREDIENT needs no proposal;
		// an unchanged type never does.
		return oldType != newType
			&& (oldType == TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT
				|| newType == TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT);
	}

	/// <summary>
	/// Bestimmt, ob ein Pool-Slot in einen manuellen Zapfhahn konvertiert werden kann.
	///
	/// Konvertierbar ist nur ein <see cref="TapLayoutTypeEnum.TAP_POOL"/>-Layout, dessen Ventil-Typ
	/// <see cref="ValveTypeEnum.STOP"/> oder <see cref="ValveTypeEnum.CALL"/> ist und das einen FlowCounter hat.
	/// </summary>
	/// <param name="type">Aktueller Layout-Typ des Slots.</param>
	/// <param name="valveType">Ventil-Typ (nullable, wenn kein Ventil gelinkt).</param>
	/// <param name="hasFlowCounter">Hat der Slot einen FlowCounter?</param>
	internal static bool CanConvertPoolToManualTap(
		TapLayoutTypeEnum type,
		ValveTypeEnum?    valveType,
		bool              hasFlowCounter)
	{
		// A null valveType compares unequal to both STOP and CALL, so a slot without a linked
		// valve is never convertible.
		return type == TapLayoutTypeEnum.TAP_POOL
			&& (valveType == ValveTypeEnum.STOP || valveType == ValveTypeEnum.CALL)
			&& hasFlowCounter;
	}

    internal static bool IsMixAddtionWithPartner(TapLayout tapLayout)
    {
        // A missing valve gives false here and also in IsMixAddtionWithoutPartner, so the two are
        // not complements.
        if(MuxTaplayout.IsMixAddtion(tapLayout) && tapLayout.Valve != null && tapLayout.Valve.MixPartner != null)
        {
            return true;
        }
        return false;
    }

    internal static bool IsMixAddtionWithoutPartner(TapLayout tapLayout)
    {
        if(MuxTaplayout.IsMixAddtion(tapLayout) && tapLayout.Valve != null && tapLayout.Valve.MixPartner == null)
        {
            return true;
        }
        return false;
    }


	/// <summary>
	/// Bestimmt den FlowCounter-Modus aus dem <see cref="TapLayoutTypeEnum"/>:
	/// <list type="bullet">
	/// <item><description><see cref="TapLayoutTypeEnum.TAP_POOL"/> → TAPPOOL;</description></item>
	/// <item><description><see cref="TapLayoutTypeEnum.MIX_ADDITION_DOSED"/>, <see cref="TapLayoutTypeEnum.MIX_ADDITION_MANUAL"/>, <see cref="TapLayoutTypeEnum.MIX_MAIN_INGEDIENT"/>, <see cref="TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT"/> → VALVE;</description></item>
	/// <item><description>sonst → NOT_ASSIGNED.</description></item>
	/// </list>
	/// </summary>
	/// <param name="type">TapLayoutTypeEnum des Layouts.</param>
	internal static FlowCounterModeEnum GetFlowCounterMode(TapLayoutTypeEnum type)
	{
		// Types not listed, including INVALD (the pause), map to NOT_ASSIGNED.
		switch (type)
		{
			case TapLayoutTypeEnum.TAP_POOL:
				return FlowCounterModeEnum.TAPPOOL;
			case TapLayoutTypeEnum.MIX_ADDITION_DOSED:
			case TapLayoutTypeEnum.MIX_ADDITION_MANUAL:
			case TapLayoutTypeEnum.MIX_MAIN_INGEDIENT:
			case TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT:
				return FlowCounterModeEnum.VALVE;
			default:
				return FlowCounterModeEnum.NOT_ASSIGNED;
		}
	}

	/// <summary>
	/// Ab Modulversion 65 benoetigen Mix-Typen einen Mix-Artikel. Alle anderen Typen
	/// liefern FALSE.
	/// </summary>
	internal static bool NeedMixArticle(ObsaTra.Model.Data.TapLayout tapLayout, int version)
	{
		// A null layout or a version below 65 always gives false.
		if (tapLayout != null && version >= 65)
		{
			// These are the same four types that GetFlowCounterMode maps to VALVE.
			if (tapLayout.Type == TapLayoutTypeEnum.MIX_ADDITION_DOSED
				|| tapLayout.Type == TapLayoutTypeEnum.MIX_ADDITION_MANUAL
				|| tapLayout.Type == TapLayoutTypeEnum.MIX_MAIN_INGEDIENT
				|| tapLayout.Type == TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT)
			{
				return true;
			}
		}
		return false;
	}
}
