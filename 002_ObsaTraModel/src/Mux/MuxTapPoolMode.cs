#nullable disable
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Mux;

/// <summary>
/// Reine Algorithmen zum TapPool-Mode.
/// </summary>
internal static class MuxTapPoolMode
{
	/// <summary>
	/// Default-Verzögerungszeit in Millisekunden, falls die Quelle 0 liefert.
	/// </summary>
	internal const int DefaultSinglePortionDelayMs = 1500;

	/// <summary>
	/// Ist der <see cref="TapPoolModeEnum"/> für die Hauptversion des Moduls verfügbar?
	/// Unter Version 48 sind alle Modi verfügbar, ab Version 48 alle außer
	/// <see cref="TapPoolModeEnum.ORDER_QUANTITY"/>.
	/// </summary>
	/// <param name="mode">Der zu prüfende Modus.</param>
	/// <param name="majorVersion">Software-MajorVersion des Moduls.</param>
	internal static bool IsAvailable(TapPoolModeEnum mode, int majorVersion)
	{
		// Example: at version 47 ORDER_QUANTITY is offered; at version 48 it is not.
		return majorVersion < 48 || mode != TapPoolModeEnum.ORDER_QUANTITY;
	}

	/// <summary>
	/// Effektive Single-Portion-Verzögerung: bei <see cref="TapPoolModeEnum.NOT_SET"/> 0,
	/// bei einem Quellwert von 0 <see cref="DefaultSinglePortionDelayMs"/>, sonst der Quellwert.
	/// </summary>
	/// <param name="mode">Aktueller <see cref="TapPoolModeEnum"/>.</param>
	/// <param name="preferredDelayMs">Roh-Wert der Verzögerung.</param>
	internal static int GetSinglePortionDelayMs(TapPoolModeEnum mode, int preferredDelayMs)
	{
		// NOT_SET wins over any source value, so it gives 0 even when a delay is stored.
		if (mode == TapPoolModeEnum.NOT_SET)
			return 0;
		// 0 means unset, so a real zero delay cannot be expressed; negative values pass through
		// unchanged.
		if (preferredDelayMs == 0)
			return DefaultSinglePortionDelayMs;
		return preferredDelayMs;
	}

	/// <summary>
	/// Liefert alle Modi, die laut <see cref="IsAvailable"/> für die Hauptversion verfügbar sind.
	/// </summary>
	/// <param name="majorVersion">Software-MajorVersion des Moduls.</param>
	internal static List<TapPoolModeEnum> GetAvailableModes(int majorVersion)
	{
		var result = new List<TapPoolModeEnum>();
		// The list follows the enum declaration order and includes NOT_SET when it is available.
		foreach (TapPoolModeEnum mode in Enum.GetValues(typeof(TapPoolModeEnum)))
		{
			if (IsAvailable(mode, majorVersion))
				result.Add(mode);
		}
		return result;
	}

}
