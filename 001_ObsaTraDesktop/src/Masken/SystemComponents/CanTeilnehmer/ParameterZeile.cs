/*
 * Describes one row of a CAN node's parameter display: a label and value fixed at construction, a
 * visibility flag, and a list of marker boxes.
 */
using System.Collections.Generic;

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;

//Eine Zeile der Parameteranzeige eines CAN-Teilnehmers
public class ParameterZeile
{
    public bool Sichtbar { get; set; }
    public string Label { get; private set; }
    public string Wert { get; private set; }
    public List<KnzKaestchen> Kaestchen { get; private set; }

    public ParameterZeile(string label, string wert)
    {
        Label = label;
        Wert = wert;
        // The list starts empty, so callers can add boxes without a null check.
        Kaestchen = new List<KnzKaestchen>();
    }
}
