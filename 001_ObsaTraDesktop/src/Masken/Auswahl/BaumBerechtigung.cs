/*
 * Describes one observable entry in a permission tree whose menu text is indented by its level.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using System.Collections.Generic;

namespace ObsaTra.Desktop.Masken.Auswahl;

public partial class BaumBerechtigung : ObservableObject
{
    public FormConnectorEnum FormConnectorEnum { get; init; }

    public int Ebene { get; init; }

    public string Text { get; init; }

    [ObservableProperty]
    private KeyValuePair<int, string> _stufe;

    [ObservableProperty]
    private bool _showAnyway = false;

    public string MenueEntry
    {
        get
        {
            // Each level adds two spaces, so Ebene 2 with Text "X" yields four spaces followed by
            // "X".
            return new string(' ', Ebene * 2) + Text;
        }
    }
}
