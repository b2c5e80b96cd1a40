/*
 * Builds the tiles of a per-module column view: each DomaenenKachel takes a product's three info
 * lines and either keeps them as three lines or merges them into the middle line when
 * MuxTaltanorButtonText.UseSingleCenterLine says so. IstAktiv is observable so the view can redraw
 * a tile's highlight when it changes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Mux;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public class DomaenenSpalte
{
    public DomaenenSpalte(string modulText)
    {
        ModulText = modulText;
    }

    public string ModulText { get; }
    public ObservableCollection<DomaenenKachel> Kacheln { get; } = new();
}

public partial class DomaenenKachel : ObservableObject
{
    [ObservableProperty] private bool _istAktiv;

    public DomaenenKachel(SmartProduct produkt, bool cyan)
    {
        Produkt = produkt;
        Cyan = cyan;

        var zeile1 = produkt.GetTopInfo();
        var zeile2 = produkt.GetMiddleInfo();
        var zeile3 = produkt.GetButtonInfo();

        if (MuxTaltanorButtonText.UseSingleCenterLine(zeile1, zeile2, zeile3))
        {
            // In the merged layout Zeile1 and Zeile3 stay null, so HatZeile1 and HatZeile3 are
            // false and only the middle line is shown.
            Zeile2 = zeile1 + zeile2 + zeile3;
        }
        else
        {
            Zeile1 = zeile1;
            Zeile2 = zeile2;
            Zeile3 = zeile3;
        }
    }

    public SmartProduct Produkt { get; }
    public bool Cyan { get; } // Knoten, dessen Busadresse nicht eindeutig vergeben ist
    public string Zeile1 { get; }
    public string Zeile2 { get; }
    public string Zeile3 { get; }
    public bool HatZeile1 => !string.IsNullOrEmpty(Zeile1);
    public bool HatZeile3 => !string.IsNullOrEmpty(Zeile3);
    public bool HatZeile2 => !string.IsNullOrEmpty(Zeile2);

    /// <summary>
    /// With merged lines the null outer lines leave a leading and a trailing space here, which
    /// SpaltenText trims away.
    /// </summary>
    public string Text => $"{Zeile1} {Zeile2} {Zeile3}";
}
