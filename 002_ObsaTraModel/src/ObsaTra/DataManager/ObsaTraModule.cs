using System;

using ObsaTra.Model;

namespace ObsaTra.DataManager
{
    /// <summary>
    /// Das ist und sollte immer eine exacte Darstellung der Tabelle 
    /// ObsaTraModule in der ConfigGlobal.sqlite
    /// </summary>
    public class ObsaTraModule
    {

        /// <summary>
        /// Not null, Integer
        /// </summary>
        public Int16 Number { get; set; }

        /// <summary>
        /// varchar
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// varchar
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// varchar
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Shown as the localized module label, the number and the description; a null Description
        /// just leaves the text after the comma empty.
        /// </summary>
        public override string ToString()
        {
            return Ausgabetexte.Modul + " " + Number.ToString() + ", " + Description;
        }

    }
}
