/*
 * Wraps one tapline entry as an editable grid row. The ten W properties read and write the entry's
 * integer fields as text through the shared field definitions. The ten H properties return a
 * yellow brush when a field differs from the value supplied by the original lookup, or when no
 * original exists. Every edit raises change notification for all properties and then calls the
 * optional change callback, so the text and the markers refresh together.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.SystemComponents;

/// <summary>
/// Anzeige-/Editierzeile für einen Tapline-Eintrag.
/// Feld-Zugriff (Get/Set/Parse/Format) und Markierungsregeln werden aus den
/// geteilten FieldDefs des AutoCleaningProgram-ViewModels bezogen.
/// </summary>
public class TaplineZeile : ObservableObject
{
    /// <summary>
    /// Looks up the comparison entry: H passes a field index and HLeitung passes -1, and a null
    /// result counts as having no original, which marks the cell yellow.
    /// </summary>
    private readonly Func<int, AutoCleaningProgramTaplines?> _original;
    private readonly Action? _geaendert;

    public AutoCleaningProgramTaplines Item { get; }

    public TaplineZeile(AutoCleaningProgramTaplines item, Func<int, AutoCleaningProgramTaplines?> original, Action? geaendert)
    {
        Item = item;
        _original = original;
        _geaendert = geaendert;
    }

    private static IReadOnlyList<TaplineFieldDef> Defs => UcAutoCleaningProgramViewModel.FieldDefs;

    public string Leitung => Item.TapLayout is null ? "?" : Item.TapLayout.GetDisplayName();
    public string Modul => Item.ModuleNr.ToString();

    public IBrush? HLeitung => _original(-1) != null ? null : Gelb;

    /// <summary>
    /// For example, for field 2 this reads the stored int via Get and turns it into display text
    /// with that definition's Format.
    /// </summary>
    public string Wert(int i) => Defs[i].Format(Defs[i].Get(Item));

    /// <summary>Setzt den Wert nur, wenn er sich tatsächlich ändert; die Zeile wird in jedem Fall neu gezeichnet.</summary>
    public void SetzeWert(int i, string text)
    {
        int v = Defs[i].Parse(text);
        // Leaves the entry untouched when the parsed value equals the current one, but still
        // refreshes the row and invokes the callback.
        if (v != Defs[i].Get(Item)) Defs[i].Set(Item, v);
        Aktualisieren();
        _geaendert?.Invoke();
    }

    private IBrush? H(int i)
    {
        var o = _original(i);
        // If the original holds 5 and the entry holds 7, the cell turns yellow; equal values give
        // null, which means no highlight.
        return o == null || Defs[i].Get(Item) != Defs[i].Get(o) ? Gelb : null;
    }

    /// <summary>
    /// An empty property name tells bindings that every property changed, so all W and H values are
    /// read again after a single edit.
    /// </summary>
    public void Aktualisieren() => OnPropertyChanged(string.Empty);

    /// <summary>
    /// These are fixed slots for binding, and each index must exist in FieldDefs, otherwise reading
    /// or writing the slot fails.
    /// </summary>
    public string W0 { get => Wert(0); set => SetzeWert(0, value); }
    public string W1 { get => Wert(1); set => SetzeWert(1, value); }
    public string W2 { get => Wert(2); set => SetzeWert(2, value); }
    public string W3 { get => Wert(3); set => SetzeWert(3, value); }
    public string W4 { get => Wert(4); set => SetzeWert(4, value); }
    public string W5 { get => Wert(5); set => SetzeWert(5, value); }
    public string W6 { get => Wert(6); set => SetzeWert(6, value); }
    public string W7 { get => Wert(7); set => SetzeWert(7, value); }
    public string W8 { get => Wert(8); set => SetzeWert(8, value); }
    public string W9 { get => Wert(9); set => SetzeWert(9, value); }

    public IBrush? H0 => H(0);
    public IBrush? H1 => H(1);
    public IBrush? H2 => H(2);
    public IBrush? H3 => H(3);
    public IBrush? H4 => H(4);
    public IBrush? H5 => H(5);
    public IBrush? H6 => H(6);
    public IBrush? H7 => H(7);
    public IBrush? H8 => H(8);
    public IBrush? H9 => H(9);

    private static readonly IBrush Gelb = Brushes.Yellow;
}
