/*
 * Hooks three global exception sources. Exceptions on the UI thread are marked handled, logged and
 * shown in one dialog at a time, while unobserved task exceptions and AppDomain-level exceptions
 * are only logged. Einrichten has to run before these events are raised, and each further call
 * adds another set of handlers.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Threading;
using ObsaTra.Model;

namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Globale Erfassung nicht abgefangener Ausnahmen.
/// </summary>
public static class Fehlerfang
{
    /// <summary>
    /// Set while an error dialog is queued or open, so further UI-thread exceptions are still
    /// logged but raise no second dialog until that one closes.
    /// </summary>
    private static bool _zeigt;

    public static void Einrichten()
    {
        Dispatcher.UIThread.UnhandledException += (_, e) =>
        {
            // Marking the exception handled keeps the dispatcher from passing it on.
            e.Handled = true;
            Melden(e.Exception);
        };

        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            Protokollieren(e.Exception);
            // Marks the task exception as observed after it has been logged.
            e.SetObserved();
        };

        // ExceptionObject need not be an Exception; the as-cast then gives null and Protokollieren
        // returns without writing anything.
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            Protokollieren(e.ExceptionObject as Exception);
    }

    /// <summary>
    /// Jede Ausnahme protokollieren, nicht nur die von der Oberfläche zustellbare.
    /// </summary>
    private static void Protokollieren(Exception ex)
    {
        if (ex == null) return;

        Console.Error.WriteLine("Unbehandelter Fehler: " + ex);

        try
        {
            LogWriter.Instance.Log(MessageType.ERROR, "Unbehandelter Fehler: " + ex);
        }
        catch
        {
            // Das Protokoll darf die Anwendung nicht niederreissen
        }
    }

    private static void Melden(Exception ex)
    {
        Protokollieren(ex);

        if (_zeigt) return;
        _zeigt = true;

        // Die Meldung nachgelagert anzeigen, nicht innerhalb der Ausnahmebehandlung.
        Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
        {
            try
            {
                await Dialog.ZeigeAsync(
                    string.Format(V2Texte.HF_UnerwarteterFehler, ex.GetBaseException().Message), Ausgabetexte.Error);
            }
            catch (Exception e)
            {
                Protokollieren(e);
            }
            finally
            {
                // Reset in finally, so a dialog that throws does not block later error messages.
                _zeigt = false;
            }
        });
    }
}
