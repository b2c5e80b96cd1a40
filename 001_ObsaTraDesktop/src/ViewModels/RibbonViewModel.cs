using System.Collections.ObjectModel;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Mux;

namespace ObsaTra.Desktop.ViewModels;

/// <summary>
/// Das Ribbon des Hauptfensters: links der freie Bereich, danach die Kacheln nach Kategorie,
/// zwischen den Kategorien ein Trenner. Die Reihenfolge führt <see cref="RibbonListe"/>.
/// </summary>
public partial class RibbonViewModel : ViewModelBase
{
    private readonly Action<FormConnectorEnum> _aktiviert;

    public RibbonViewModel(Action<FormConnectorEnum> aktiviert)
    {
        _aktiviert = aktiviert;
    }

    public ObservableCollection<RibbonElement> Elemente { get; } = new();

    /// <summary>Die Kacheln, die nicht in die Leiste passen.</summary>
    public ObservableCollection<RibbonElement> Ueberlauf { get; } = new();

    [ObservableProperty] private bool _hatUeberlauf;

    /// <summary>Nach dem Ziehen einer Kachel löst das Loslassen keinen Klick aus.</summary>
    public bool KlickUnterdruecken { get; set; }

    public bool FreieFlaecheVorhanden => RibbonListe.FreeEntries != null;

    /// <summary>Baut die Elemente aus den gespeicherten Listen neu auf.</summary>
    public void Laden()
    {
        RibbonListe.Normalisieren(out List<string> gruppiert, out List<string>? frei);
        Elemente.Clear();
        if (frei != null)
        {
            foreach (string eintrag in frei)
                Elemente.Add(new RibbonElement(this, RibbonElementArt.Kachel, eintrag, true));
            Elemente.Add(new RibbonElement(this, RibbonElementArt.Platzhalter, null, true));
        }
        MenuCategoryEnum? kategorie = null;
        foreach (string eintrag in gruppiert)
        {
            MenuCategoryEnum neu = RibbonListe.GetCategory(eintrag);
            if (kategorie != null && kategorie != neu)
                Elemente.Add(new RibbonElement(this, RibbonElementArt.Trenner, null, false));
            kategorie = neu;
            Elemente.Add(new RibbonElement(this, RibbonElementArt.Kachel, eintrag, false));
        }
        OnPropertyChanged(nameof(FreieFlaecheVorhanden));
    }

    /// <summary>Heftet das Programm an oder nimmt es wieder aus dem Ribbon.</summary>
    public void Umschalten(FormConnectorEnum fce)
    {
        RibbonListe.Toggle(fce);
        Laden();
    }

    /// <summary>Legt eine gezogene Kachel vor <paramref name="vor"/> ab (null: ans Ende).</summary>
    public void Ablegen(RibbonElement element, bool toFree, string? vor)
    {
        RibbonListe.DropEntry(element.Eintrag, toFree, vor, out List<string> eintraege, out List<string>? frei);
        RibbonListe.ApplyEntries(eintraege, frei);
        Laden();
    }

    [RelayCommand]
    private void Aktivieren(RibbonElement? element)
    {
        if (KlickUnterdruecken)
        {
            KlickUnterdruecken = false;
            return;
        }
        if (element?.IstKachel == true && Enum.TryParse(element.Eintrag, out FormConnectorEnum fce))
            _aktiviert(fce);
    }

    /// <summary>Der Klick auf eine Kachel; derselbe Befehl wie <see cref="AktivierenCommand"/>.</summary>
    public IRelayCommand<RibbonElement?> OeffnenCommand => AktivierenCommand;

    [RelayCommand]
    private void MoveLeft(RibbonElement? element)
    {
        if (element != null && RibbonListe.Move(element.Eintrag, -1))
            Laden();
    }

    [RelayCommand]
    private void MoveRight(RibbonElement? element)
    {
        if (element != null && RibbonListe.Move(element.Eintrag, 1))
            Laden();
    }

    [RelayCommand]
    private void RemoveFromRibbon(RibbonElement? element)
    {
        if (element != null && RibbonListe.Remove(element.Eintrag))
            Laden();
    }

    [RelayCommand]
    private void CreateFreeArea()
    {
        if (RibbonListe.CreateFreeArea())
            Laden();
    }

    [RelayCommand]
    private void DissolveFreeArea()
    {
        if (RibbonListe.DissolveFreeArea())
            Laden();
    }
}

/// <summary>
/// Ein Eintrag des Ribbons: eine Kachel, ein Trenner zwischen zwei Kategorien oder der
/// Platzhalter am Ende des freien Bereichs.
/// </summary>
public class RibbonElement
{
    public RibbonElement(RibbonViewModel viewModel, RibbonElementArt art, string? eintrag, bool frei)
    {
        ViewModel = viewModel;
        Art = art;
        Eintrag = eintrag;
        Frei = frei;
    }

    public RibbonViewModel ViewModel { get; }

    public RibbonElementArt Art { get; }

    /// <summary>Der Name des FormConnectorEnum der Kachel; null bei Trenner und Platzhalter.</summary>
    public string? Eintrag { get; }

    /// <summary>Steht im freien Bereich.</summary>
    public bool Frei { get; }

    public bool IstKachel => Art == RibbonElementArt.Kachel;
    public bool IstTrenner => Art == RibbonElementArt.Trenner;
    public bool IstPlatzhalter => Art == RibbonElementArt.Platzhalter;
    public bool IstSchaltflaeche => IstKachel;
    public bool IstFreierPlatz => IstPlatzhalter;

    private FormConnectorEnum? Fce => Enum.TryParse(Eintrag, out FormConnectorEnum fce) ? fce : null;

    public string Bezeichnung => Fce is { } fce ? Util.EnumTranslate(fce) : Texte.CreateFreeArea;

    public string? Bild => Fce is { } fce ? MuxTreeIcon.GetRibbonIconName(fce) : null;

    public IBrush? Hintergrund => !IstKachel ? null
        : new SolidColorBrush(Frei ? KategorieFarben.FreieZuordnung() : KategorieFarben.Kachel(RibbonListe.GetCategory(Eintrag!))[0]);

    public bool KannNachLinks => IstKachel && Nachbar(-1);
    public bool KannNachRechts => IstKachel && Nachbar(1);

    private bool Nachbar(int richtung)
    {
        List<string>? liste = Frei ? RibbonListe.FreeEntries : RibbonListe.Entries;
        int index = liste?.IndexOf(Eintrag!) ?? -1;
        return index >= 0 && index + richtung >= 0 && index + richtung < liste!.Count;
    }
}
