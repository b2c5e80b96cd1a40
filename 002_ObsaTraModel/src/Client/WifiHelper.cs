using System;

namespace ObsaTra.Model.Client
{
    /// <summary>
    /// Abfrage des aktuellen WLAN-Signals.
    ///
    /// Die plattformabhängige Implementierung wird vom Frontend eingehängt, da die hierfür nötigen WLAN-APIs nur dort verfügbar sind. Damit das Model
    /// plattformunabhängig kompilierbar bleibt, wird der Zugriff über diese Klasse gekapselt. Das Frontend setzt hierzu zum Programmstart
    /// WifiHelper.SignalQualityProvider.
    /// </summary>
    public class WifiHelper
    {
        /// <summary>
        /// Liefert die aktuelle WLAN-Signalqualität in Prozent. Wenn kein WLAN-Modul vorhanden ist, wird NULL zurückliefert.
        /// </summary>
        public static Func<uint?> SignalQualityProvider { get; set; }

        /// <summary>
        /// Liefert die aktuelle WLAN-Signalqualität in Prozent. Wenn kein SignalQualityProvider gesetzt ist oder dieser kein Signal liefert,
        /// wird NULL zurückgeliefert.
        /// </summary>
        /// <returns>Signalqualität in Prozent, oder NULL wenn kein WLAN-Signal verfügbar ist. 0% ist kein Signal, 100 Prozent ist bestes Signal.</returns>
        public static uint? GetCurrentSignalQuality()
        {
            // With no provider set this returns null, the same as "no WLAN"; the provider runs on
            // the caller's thread each time, and nothing here limits its value to 0 to 100.
            return SignalQualityProvider?.Invoke();
        }
    }
}
