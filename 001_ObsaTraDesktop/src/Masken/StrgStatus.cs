using CommunityToolkit.Mvvm.ComponentModel;

namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Ist die Strg-Taste gerade gedrückt? Beobachtbar, damit Beschriftungen ihre
/// Tastenkürzel anzeigen können.
///
/// Per Window-Level-Handler gepflegt (<c>KeyDown</c> setzt, <c>KeyUp</c> löscht);
/// globaler Zustand statt einer Instanz pro Button.
/// </summary>
public partial class StrgStatus : ObservableObject
{
    /// <summary>
    /// One shared instance for the whole app; the class handlers in Tastatur write to it and every
    /// caption binds to it.
    /// </summary>
    public static StrgStatus Instanz { get; } = new();

    /// <summary>
    /// The toolkit generates the public Gedrueckt property with change notification from this
    /// field.
    /// </summary>
    [ObservableProperty]
    private bool _gedrueckt;
}
