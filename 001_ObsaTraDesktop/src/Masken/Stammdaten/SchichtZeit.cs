/*
 * Holds one shift time row for the billing settings view model. The setter normalizes typed text,
 * checks that it is a time within one day and stores it in short form. After a real change it
 * tells the view model. An empty value marks the new-entry row with "*".
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Linq;
using Avalonia.Platform.Storage;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public class SchichtZeit : ObservableObject
{
    private readonly UcBillingSettingsViewModel _vm;
    private string _zeit;

    public SchichtZeit(UcBillingSettingsViewModel vm, string zeit)
    {
        _vm = vm;
        _zeit = Formatieren(zeit);
    }

    public bool IstNeuzeile => string.IsNullOrEmpty(_zeit);

    public string Marker => IstNeuzeile ? "*" : "";

    public string Zeit
    {
        get => _zeit;
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                var normiert = Normalisieren(value);
                // A day component such as "1.02:00" is rejected as well as unparseable text.
                if (!TimeSpan.TryParse(normiert, out var ts) || ts.Days != 0)
                {
                    Dialog.ZeigeAsync(normiert + " " + Ausgabetexte.NoValidThing.Replace("{0}", Ausgabetexte.Time), Ausgabetexte.Error, DialogKnoepfe.Ok);
                    // The stored value is unchanged, so re-raising the notification makes the
                    // bound editor reread and restore the old text.
                    OnPropertyChanged(nameof(Zeit));
                    return;
                }
                // Example: "0830" becomes "08:30", then "8:30".
                value = Formatieren(normiert);
            }

            if (SetProperty(ref _zeit, value))
            {
                OnPropertyChanged(nameof(IstNeuzeile));
                OnPropertyChanged(nameof(Marker));
                // Runs only when the stored text actually differs.
                _vm.ZeileGeaendert(this);
            }
        }
    }

    // Ein-/zweistellige Eingaben werden zu Stunden, laengere bekommen nach zwei Stellen einen Doppelpunkt
    private static string Normalisieren(string zeit)
    {
        var t = zeit.Trim();
        if (t.Contains(':')) return t;
        return t.Length <= 2 ? t + ":00" : t.Insert(2, ":");
    }

    // Fuehrende Nullen entfernen: "08:00" -> "8:00"
    private static string Formatieren(string zeit)
    {
        if (string.IsNullOrEmpty(zeit)) return zeit;
        // Text that does not parse is kept raw, so the constructor still accepts it.
        if (!TimeSpan.TryParse(Normalisieren(zeit), out var ts) || ts.Days != 0) return zeit;
        return ts.Hours + ":" + ts.Minutes.ToString("00");
    }
}
