namespace ObsaTra.Model
{
    /// <summary>
    /// Mögliche Werte für Emptyindicator.InputType
    /// </summary>
    public enum EmptyIndicatorType    {
        /// <summary>
        /// Leereinstellung läuft normal bei der Endeinstellung ab.
        /// </summary>
        STANDARD = 0,

        /// <summary>
        /// Leereinstellung ist an eine Füllwasserleitung gebunden.
        /// Löst die Leereinstellung aus, kann kein neuer Vorgang mit dem entsprechenden Fußhahn gestartet werden.
        /// </summary>
        FWLINE = 1,

        /// <summary>
        /// Leereinstellung ist an einen Eingang gebunden.
        /// Aktivität nach dem Input und einer einstellbaren Vorlaufzeit 
        /// </summary>
        INPUT = 2
    }

    /// <summary>
    /// Mögliche Werte für Eptyindicator.EmptyLimitTrigger
    /// </summary>
    public enum EmptyIndicatorMode
    {
        /// <summary>
        /// Leereinstellung läuft normal bei der Endeinstellung ab.
        /// Informationen an das Personal nach der Endeinstellung.
        /// </summary>
        STANDARD = 0,

        /// <summary>
        /// Leereinstellung blockiert die Möglichkeiten für die Endeinstellung.
        /// Wird aktiv, wenn die Zielmenge nicht eingestellt werden kann.
        /// </summary>
        BLOCK = 1,

        /// <summary>
        /// Leereinstellung läuft normal bei der Endeinstellung ab.
        /// Informationen an das Personal bei jedem Login
        /// </summary>
        INFO = 2
    }

    /// <summary>
    /// Möglices Werte der Ausrichtung bei Ausdruck einer Exportdatehi,
    /// </summary>
    public enum ExportAlignment
    {
        /// <summary>
        /// Linksbündig,
        /// </summary>
        LEFT = 0,

        /// <summary>
        /// Zentriert.
        /// </summary>
        CENTER = 1,

        /// <summary>
        /// Rechtsbündig.
        /// </summary>
        RIGHT = 2
    }
}
