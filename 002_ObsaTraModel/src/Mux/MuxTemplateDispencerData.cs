#nullable disable
namespace ObsaTra.Model.Mux;

/// <summary>
/// Reine Algorithmen ohne UI-Komponenten fuer <c>TemplateDispencerData</c>.
/// </summary>
internal static class MuxTemplateDispencerData
{
	/// <summary>
	/// Waehlt den <c>TapLayoutTypeEnum</c> je nach verwendeter Komponente.
	///
	/// Valve → selected; TapPool → TAP_POOL; keines → INVALD (Pause).
	/// </summary>
	internal static TapLayoutTypeEnum ResolveTapLayoutType(
		bool useValve,
		bool useTapPool,
		TapLayoutTypeEnum selected)
	{
		// The valve takes priority; if both flags are set, the tap pool flag is ignored.
		if (useValve)  return selected;
		if (useTapPool) return TapLayoutTypeEnum.TAP_POOL;
		return TapLayoutTypeEnum.INVALD;
	}
}
