using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Die Feldmarken einer Maske, je Feldname ein ganzzahliger Wert.
/// </summary>
public class FeldMarken : ObservableObject
{
    private readonly Dictionary<string, int> _werte = new Dictionary<string, int>();

    /// <summary>Wert einer Feldmarke – 0, wenn sie nicht gesetzt ist.</summary>
    public int this[string feld]
    {
        get => _werte.TryGetValue(feld, out int wert) ? wert : 0;
    }

    /// <summary>Setzt eine Feldmarke und meldet das an sie gebundene Erscheinungsbild.</summary>
    internal void Setze(string feld, int wert)
    {
        // Only a changed value raises notifications, so setting the same value again does not
        // refresh bindings.
        if (!_werte.TryGetValue(feld, out int bisher) || bisher != wert)
        {
            _werte[feld] = wert;
            // Several names are raised so that bindings to the indexer in general and to this one
            // field all update.
            OnPropertyChanged("Item");
            OnPropertyChanged("Item[]");
            OnPropertyChanged("Item[" + feld + "]");
        }
    }
}
