using ObsaTra.Model.Data;

namespace ObsaTra.Model.InitData
{
    /// <summary>
    /// Liefert für gefordertes Produkt einen initialisierten Wert.
    /// </summary>
    public abstract class RememberingInitializer : InitializerSmartProduct
    {
        /// <summary>
        /// Datensazt vorhanden. Je ein Datensatz.
        /// Für weitere SmartProdukt, da einmal SmartProdukt im Template im Modul vorhanden ist. So mit Identität.
        /// </summary>
        internal abstract void NextInit(SmartProduct smartProduct, SmartProduct initData);

        /// <summary>
        /// Beim Wechsel des Init-Datensatzes für das Produkt.
        /// Neue Initialisierung übernehmen, alte Daten behalten.
        /// </summary>
        internal abstract void InitUpdate(SmartProduct oldInit, SmartProduct newInit);

        /// <summary>
        /// Liefert einen Klon vom SmartProduct, unabhängig vom Datensatz.
        /// </summary>
        internal abstract SmartProduct Clone(SmartProduct smartProduct);

        /// <summary>
        /// Liefert den Unterschlüssel für die Auswahl der richtigen Initialisierung (z. B. SensorTypeEnum).
        /// Null wenn diese Klasse keine solche Unterschlüsselung kennt.
        /// </summary>
        internal virtual object GetSubtypeKey(SmartProduct smartProduct) => null;
    }
}
