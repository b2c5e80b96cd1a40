namespace ObsaTra;

/// <summary>
/// Kennzeichnung für in einzelnen Backend-Versionen noch unterstützte, aber nicht mehr zu schreibende Tabellen beziehungsweise Felder.
///
/// Konstanten in einem Attribut müssen compile-time konstant sein, daher liegen die Texte hier zentral und werden in den Attributen als const-String benutzt.
/// </summary>
internal static class Deprecated
{
    /// <summary>
    /// CanTempSensors -> CanSensor, unterstützt bis Datenbankversion 62.0.0.
    /// </summary>
    internal const string CanTempSensor = "Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.";
}
