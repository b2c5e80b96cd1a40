using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using System.Linq;

namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Bestimmt das im Augenblick gültige Besitzerfenster für Dialoge, also das aktive oder zuletzt sichtbare Fenster, sonst das Hauptfenster.
/// </summary>
public static class DialogBesitzer
{
    /// <summary>
    /// This is null outside a classic desktop lifetime, and then every lookup below returns null.
    /// </summary>
    private static IClassicDesktopStyleApplicationLifetime? Desktop => Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;

    /// <summary>
    /// Order of choice: the active visible window first, then the most recent visible window in the
    /// list, then the main window even if it is hidden.
    /// </summary>
    public static Window? Fenster() => Desktop?.Windows.FirstOrDefault(w => w.IsActive && (w).IsVisible) ??
                                       Desktop?.Windows.LastOrDefault(w => (w).IsVisible) ??
                                       Desktop?.MainWindow;

    public static WindowIcon? Icon() => Desktop?.MainWindow?.Icon;
}
