/*
 * Row and cell models for a parameter display: each row holds a label, a value, a visibility flag
 * and its marker cells.
 */
using System.Collections.Generic;
using Avalonia.Controls;

using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;

public class ParameterZeile
{
      public ParameterZeile(string label, string wert)
        {
            Label = label;
            Wert = wert;
        }

        public string Label { get; }
        public string Wert { get; }
        public bool Sichtbar { get; set; } = true;

        public List<KnzKaestchen> Kaestchen { get; } = new List<KnzKaestchen>();
}

public class KnzKaestchen
{
        public string Text { get; set; } = " ";
        public bool Rahmen { get; set; } = true;
        public bool Rot { get; set; } = false;
        public string Tooltip { get; set; } = null;
        /// <summary>
        /// A cell counts as a circle or a square only when its text is exactly that glyph. Any
        /// other text, including the default space, is a character.
        /// </summary>
        public bool Kreis => Text == "⬤";
        public bool Quadrat => Text == "◼";
        public bool Zeichen => !Kreis && !Quadrat;

        public int Spalte { get; set; }

        public void Hinweis(string text)
        {
            // Hints accumulate, so a second hint is joined to the first with " - ".
            Tooltip = string.IsNullOrEmpty(Tooltip) ? text : Tooltip + " - " + text;
        }

        public void Deaktiviert()
        {
            Hinweis(Ausgabetexte.Disabled);
        }
}
