/*
 * Holds display data for one marker box in a parameter row. Column, frame, red highlight, tooltip
 * and text can be changed later, while the circle, square and character shape flags are fixed at
 * construction.
 */
namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;

//Ein Kennzeichen-Kästchen innerhalb einer Parameterzeile
public class KnzKaestchen
{
    public int Spalte { get; set; }
    public bool Rahmen { get; set; }
    public bool Rot { get; set; }
    public string Tooltip { get; set; } = string.Empty;
    public bool Kreis { get; private set; }
    public bool Quadrat { get; private set; }
    public string Text { get; set; } = string.Empty;
    public bool Zeichen { get; private set; }

    public KnzKaestchen(bool kreis, bool quadrat, bool zeichen)
    {
        Kreis = kreis;
        Quadrat = quadrat;
        Zeichen = zeichen;
    }
}
