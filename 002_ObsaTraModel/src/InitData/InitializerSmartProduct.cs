using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System.Reflection.Metadata;
using ObsaTra.DataManager;

namespace ObsaTra.Model.InitData
{
    /// <summary>
    /// Liefert für gefordertes Produkt einen initialisierten Wert.
    /// </summary>
    public abstract class InitializerSmartProduct
    {
        /// <summary>
        /// Typ des SmartProducts, der initialisert wird.
        /// </summary>
        internal abstract Type TargetType { get; }

        /// <summary>
        /// Ohne Datensatz. Initialisieren.
        /// Für das erste SmartProdukt, do kein muster-Stamm vorhanden ist.
        /// </summary>
        /// <param name="smartProduct"></param>
        internal abstract void FirstInit(SmartProduct smartProduct);

        /// <summary>
        /// Zusätzliche Zieltypen, die mit diesem Initialisierer erzeugt werden (z. B. Mux für DeviceCommgroup).
        /// </summary>
        internal virtual IEnumerable<Type> AdditionalTargetTypes => Array.Empty<Type>();

        /// <summary>
        /// Ermittelt die numer, es defaultNumber vorhanden ist, oder direkt danach oder den Anfang der Liste, wenn alle nummern sonst belegt sind
        /// returns 0, wenn keine Nummern verfügbar sind
        /// </summary>
        internal int GetNumberAvailable(List<int> available, int defaultNumber)
        {
            // An empty list gives 0, which callers treat as a full board.
            if (available.Count == 0)
            {
                return 0; // unvertschtändlich, aber selten, Information
            }

            if (available.Contains(defaultNumber))
            {
                return defaultNumber;
            }

            // This assumes the list is ascending. Example: with [2,5,7] and a default of 3 it
            // returns 5, and with a default of 8 it wraps to 2.
            foreach (int number in available)
            {
                if (number > defaultNumber)
                {
                    return number;
                }
            }

            return available[0];
        }
    }
}
