#nullable disable
using ObsaTra.Model.Components;

namespace ObsaTra.Model.Mux;

/// <summary>
/// Reine Algorithmen zu <c>TaltanorModule</c>, die keine UI-Komponenten anfassen.
/// </summary>
internal static class MuxTaltanorModule
{
	/// <summary>
	/// Aus den TCP/UDP-Antwort-Flags ableiten. TCP antwortet -> ONLINE. Nur UDP -> NO_RESPONSE.
	/// Beides stumm -> OFFLINE.
	/// </summary>
	internal static TaltanorModuleNetworkState GetNetworkState(TaltanorModule taltanorModule)
	{
		// TCP is checked first, so a module that answers on both protocols counts as ONLINE.
		if (taltanorModule.AnswerTCP) return TaltanorModuleNetworkState.ONLINE;
		if (taltanorModule.AnswerUDP) return TaltanorModuleNetworkState.NO_RESPONSE;
		return TaltanorModuleNetworkState.OFFLINE;
	}

	/// <summary>
	/// Ein Slave-Modul ist nicht als Transferziel waehlbar. Null <c>taltanorModule</c> -> false.
	/// </summary>
	internal static bool IsSelectableForTransfer(TaltanorModule taltanorModule)
	{
		// A null module is rejected before NetworkState is read, which avoids a
		// NullReferenceException.
		return taltanorModule != null && taltanorModule.NetworkState != TaltanorCompositeNetworkState.SLAVE;
	}

	/// <summary>
	/// Liefert den Bild-Namen aus <c>TaltanorCompositeNetworkState</c> + Modulnummer: ALONE -> "A05",
	/// SLAVE -> "S05", sonst "_05".
	/// </summary>
	internal static string GetModuleNrImageName(TaltanorCompositeNetworkState networkState, int moduleNr)
	{
		// The number is padded to two digits: 5 gives "05" and 123 gives "123", so only numbers 0
		// to 99 yield three-character names.
		string num = moduleNr.ToString("D2");
		switch (networkState)
		{
			case TaltanorCompositeNetworkState.ALONE:
				return "A" + num;
			case TaltanorCompositeNetworkState.SLAVE:
				return "S" + num;
			default:
				// Every state other than ALONE and SLAVE, including offline ones, shares the
				// underscore prefix.
				return "_" + num;
		}
	}

	/// <summary>
	/// Module ab Hauptversion 63 unterstuetzen den sanften Neustart.
	/// </summary>
	internal static bool IsSoftRestartSupported(int majorVersion)
	{
		// Version 63 itself is included.
		return majorVersion >= 63;
	}
}
