/*
 * Manages keyboard focus for every window except Hauptfenster. When such a window opens, it
 * records the window that was active before it, along with that window's focused element. It then
 * posts a step that focuses the new window. When the window closes, the recorded window is
 * reactivated and its earlier focus is restored if still valid. Nothing happens until Einrichten
 * has registered the class handlers.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ObsaTra.Desktop.Views;

namespace ObsaTra.Desktop.Masken;

public static class DialogFokus
{
    private sealed record Vorher(Window Fenster, IInputElement? Fokus);

    /// <summary>
    /// Keys are held weakly, so a dialog that is never closed does not stay alive through its
    /// entry.
    /// </summary>
    private static readonly ConditionalWeakTable<Window, Vorher> vorher = new();

    public static void Einrichten()
    {
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => Geoeffnet(w));
        Window.WindowClosedEvent.AddClassHandler<Window>((w, _) => Geschlossen(w));
    }

    private static Window? Aufrufer(Window w)
    {
        var l = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
        // Takes another active window first, then the owner, then the main window. Example: a
        // dialog opened from an active child window records that child, not MainWindow.
        return l?.Windows.FirstOrDefault(x => x != w && x.IsActive) ?? w.Owner as Window ?? l?.MainWindow;
    }

    private static void Geoeffnet(Window w)
    {
        if (w is Hauptfenster)
        {
            return;
        }

        var a = Aufrufer(w);
        if (a is not null && !ReferenceEquals(a, w))
        {
            vorher.AddOrUpdate(w, new Vorher(a, a.FocusManager?.GetFocusedElement()));
        }

        // Runs through the dispatcher rather than inside the opened event.
        Dispatcher.UIThread.Post(() => FokusSetzen(w), DispatcherPriority.Input);
    }

    private static void Geschlossen(Window w)
    {
        // Skips restoring when nothing was recorded or the recorded window is no longer visible.
        if (w is Hauptfenster || !vorher.TryGetValue(w, out var v) || !v.Fenster.IsVisible)
        {
            return;
        }

        Dispatcher.UIThread.Post(() =>
                                 {
                                     v.Fenster.Activate();
                                     // Restores the old element only if it still sits inside that
                                     // window and is enabled and visible; otherwise only
                                     // activation happens.
                                     if (v.Fokus is Visual f && v.Fenster.IsVisualAncestorOf(f) && v.Fokus.IsEffectivelyEnabled && f.IsEffectivelyVisible)
                                     {
                                         v.Fokus.Focus();
                                     }
                                 }, DispatcherPriority.Input);
    }

    public static void FokusSetzen(Window w)
    {
        if (!w.IsVisible)
        {
            return;
        }

        w.Activate();
        if (w.FocusManager?.GetFocusedElement() is Visual f && !ReferenceEquals(f, w) && w.IsVisualAncestorOf(f))
        {
            return; //Fokus ist bereits innerhalb des Dialogs (z.B. im Tab darüber) → nicht gewaltsam nach Tab 0 springen
        }

        // Without inner focus, the first visible, enabled default button wins; failing that, the
        // first tab stop gets focus.
        var def = w.GetVisualDescendants().OfType<Button>().FirstOrDefault(b => b.IsDefault && b.IsEffectivelyVisible && b.IsEffectivelyEnabled);
        if (def is not null)
        {
            def.Focus(NavigationMethod.Unspecified);
            return;
        }

        KeyboardNavigationHandler.GetNext(w, NavigationDirection.Next)?.Focus(NavigationMethod.Unspecified);
    }
}
