/*
 * Holds an integer rectangle, visibility and state flags, plus optional links to a cell, a key and
 * a display, with no logic of its own.
 */
using ObsaTra.Desktop.Masken.Stammdaten.Tasten;
using ObsaTra.Model.Data;
using ObsaTra.Model.UltraLight;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public class EditorTaste
    {
        /// <summary>
        /// No range checks apply, so W and H may be zero or negative.
        /// </summary>
        public int X { get; set; }
        public int Y { get; set; }
        public int W { get; set; }
        public int H { get; set; }
        public bool Sichtbar { get; set; } = true;
        public bool DeleteMe { get; set; } = false;
        public bool Aktiv { get; set; } = false;
        /// <summary>
        /// Each reference may stay null, so callers must check before use.
        /// </summary>
        public UltraLightCell? Zelle { get; set; }
        public Key? Key { get; set; }               // Referenz auf Key
        public TastenDarstellung? Darstellung { get; set; }
    }
}
