using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Tastatur-Hilfen: Strg-Zustand, erster Feldfokus der Masken und F1-Hilfe
/// über die Wiki-Seiten.
///
/// Im Testlauf (<c>--testlauf</c>) wird die Wiki-Seite nicht geöffnet, sondern protokolliert.
/// </summary>
public static class Tastatur
{
    /// <summary>
    /// Strg (linke und rechte Strg-Taste) per Klassen-Handler in
    /// <see cref="StrgStatus.Gedrueckt"/>: Bei <c>KeyUp</c> der Strg-Taste oder wenn
    /// ein Fenster inaktiv wird, wird gelöscht.
    /// </summary>
    public static void Registrieren()
    {
        // Guards against adding the class handlers twice, which would run every handler twice per
        // key.
        if (_registriert) { return; }
        _registriert = true;
        // Tunnel routing with handledEventsToo sees Ctrl before any control can mark the key
        // handled. Any key pressed with the Control modifier also sets the flag, so the state is
        // recovered even if the Ctrl KeyDown itself was missed.
        InputElement.KeyDownEvent.AddClassHandler<TopLevel>(
            (_, e) => { if (IstStrg(e.Key) || e.KeyModifiers.HasFlag(KeyModifiers.Control)) { StrgStatus.Instanz.Gedrueckt = true; } },
            RoutingStrategies.Tunnel, handledEventsToo: true);
        // Only releasing a Ctrl key clears the flag; releasing another key while Ctrl is held
        // keeps it set.
        InputElement.KeyUpEvent.AddClassHandler<TopLevel>(
            (_, e) => { if (IstStrg(e.Key)) { StrgStatus.Instanz.Gedrueckt = false; } },
            RoutingStrategies.Tunnel, handledEventsToo: true);
        // When a window loses activation the Ctrl KeyUp may go to another application, so the flag
        // is cleared here to avoid a stuck hint.
        Window.IsActiveProperty.Changed.AddClassHandler<Window>(
            (_, e) => { if (e.NewValue is bool inaktiv && !inaktiv) { StrgStatus.Instanz.Gedrueckt = false; } });
    }

    private static bool _registriert;
    private static bool IstStrg(Key k) => k is Key.LeftCtrl or Key.RightCtrl;

    /// <summary>Setzt den ersten Buchstaben mit Bindestrich ab (<c>S-peichern</c>).</summary>
    public static string? StrgText(string? text)
    {
        if (!string.IsNullOrEmpty(text))
        {
            // Example: "Speichern" becomes "S-peichern"; a single letter "X" becomes "X-".
            return text[0] + "-" + text.Substring(1);
        }
        return text;
    }

    /// <summary>Das beim Anzeigen einer Maske zuerst zu fokussierende Feld, sonst null.</summary>
    public static string? FokusBeimAnzeigen(string? taltanorName)
    {
        // Screens without an entry get no initial focus; null is returned rather than an empty
        // name.
        if (taltanorName is null || !BeimAnzeigen.TryGetValue(taltanorName, out string? feld)) { return null; }
        return feld;
    }

    /// <summary>Das bei einer Neuanlage zuerst zu fokussierende Feld, sonst null.</summary>
    public static string? FokusBeiNeuanlage(string? taltanorName)
    {
        if (taltanorName is null || !BeiNeuanlage.TryGetValue(taltanorName, out string? feld)) { return null; }
        return feld;
    }

    /// <summary>Sucht unterhalb der Wurzel das benannte Steuerelement (nicht aus einer Vorlage).</summary>
    public static Control? FindeBenannt(Control? wurzel, string? name)
    {
        if (wurzel is null || string.IsNullOrEmpty(name)) { return null; }
        // Controls created from a template are skipped so a same-named part inside a control
        // template cannot be matched. Search is depth-first, so the first match in visual order
        // wins.
        return wurzel.GetVisualDescendants().OfType<Control>()
            .FirstOrDefault(c => c.Name == name && c.TemplatedParent is null);
    }

    /// <summary>
    /// Fokussiert das benannte Steuerelement; ist es selbst nicht fokussierbar,
    /// das erste sichtbare fokussierbare Element darin.
    /// </summary>
    public static bool FokusSetzen(Control wurzel, string name)
    {
        Control? ziel = FindeBenannt(wurzel, name);
        // Hidden or disabled targets fail without trying a child, so the caller can tell focus was
        // not set.
        if (ziel is null || !ziel.IsEffectivelyVisible || !ziel.IsEffectivelyEnabled) { return false; }
        if (ziel.Focusable && ziel.Focus()) { return true; }
        // Containers such as panels are not focusable themselves; the first visible focusable
        // descendant takes the focus instead.
        InputElement? kind = ziel.GetVisualDescendants().OfType<InputElement>()
            .FirstOrDefault(i => i.Focusable && i.IsEffectivelyVisible);
        return kind is not null && kind.Focus();
    }

    /// <summary>Die zuletzt geöffnete (oder im Testlauf protokollierte) Wiki-Adresse.</summary>
    public static string? LetzteWikiAdresse { get; private set; }

    /// <summary>
    /// Öffnet eine Wiki-Seite, optional mit Anker. Der Anker wird nur angehängt,
    /// wenn die Seite noch keinen eigenen <c>#</c>-Anker hat.
    /// </summary>
    public static void WikiOeffnen(string? wikiPage, string? anker = null)
    {
        if (wikiPage is null) { return; }
        // An existing "#" in the page wins and the anchor is dropped, so a URL never gets two
        // fragments.
        WikiSeiteOeffnen(anker is null || wikiPage.Contains('#')
            ? wikiPage : wikiPage + "#" + anker);
    }

    public static void WikiSeiteOeffnen(string tag)
    {
        const string wikiUri = "http://dalretia-wiki.example/index.php/";
        string adresse = wikiUri + tag;
        // Recorded before the test-run check, so tests can read the address even though nothing
        // opens.
        LetzteWikiAdresse = adresse;
        if (StartArgumente.TestLauf)
        {
            Console.WriteLine("Wiki: im Testlauf nicht geöffnet → " + adresse);
            return;
        }
        try
        {
            // UseShellExecute is required on .NET for a URL to open in the default browser.
            Process.Start(new ProcessStartInfo(adresse) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // A failure to launch the browser is logged and swallowed; F1 never throws into the
            // UI.
            LogWriter.Instance.Log(ObsaTra.Model.MessageType.ERROR,
                $"FormUtils.OpenUrlInBrowser({adresse}): {ex.Message}");
        }
    }

    /// <summary>Löst beim Öffnen eines angebundenen Fensters einmal F1 aus und
    /// protokolliert das Ergebnis.</summary>
    public static bool F1BeimOeffnen { get; set; }

    public static void F1Anbinden(Window fenster, string wikiPage, bool mitAnker = false)
    {
        fenster.KeyDown += (_, e) =>
        {
            // Only a bare F1 counts; Shift+F1 or Ctrl+F1 pass through to other handlers.
            if (e.Key != Key.F1 || e.KeyModifiers != KeyModifiers.None) { return; }
            e.Handled = true;
            // With mitAnker the anchor is the name of the focused control or its nearest named
            // ancestor; if none is found the address ends in a bare "#".
            WikiSeiteOeffnen(mitAnker ? wikiPage + "#" + AktivesSteuerelement(fenster, fenster) : wikiPage);
        };
        if (F1BeimOeffnen)
        {
            fenster.Opened += (_, _) =>
            {
                // The synthetic event runs the same handler as a real F1, so the logged result
                // shows what pressing F1 would open.
                var f1 = new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.F1, Source = fenster };
                fenster.RaiseEvent(f1);
                Console.WriteLine($"f1-dialog '{fenster.Title}': behandelt={f1.Handled} Wiki='{LetzteWikiAdresse}'");
            };
        }
    }

    /// <summary>
    /// Eine Maskenseite an die Tastatur anbinden, sobald sie im Platzhalter aufgetaucht
    /// ist: ihren ersten Fokus-Wunsch (<see cref="MaskeViewModel.ErsterFokus"/>) setzen und
    /// ihren Anfragen folgen, ein Steuerelement zu fokussieren.
    /// </summary>
    /// <param name="ohneErstenFokus">
    /// Liefert sie true, wird der erste Feldfokus nicht gesetzt.
    /// </param>
    public static void MaskeAnbinden(ContentControl platz, Func<bool>? ohneErstenFokus = null)
    {
        MaskeViewModel? aktuell = null;
        // Posted at Background priority so the control exists and is laid out before focus is
        // attempted.
        void FokusAnfordern(string name)
            => Avalonia.Threading.Dispatcher.UIThread.Post(() => FokusSetzen(platz, name),
                Avalonia.Threading.DispatcherPriority.Background);

        void AnInhaltHaengen()
        {
            // Unsubscribes from the previous view model so a replaced screen can no longer move
            // focus in this placeholder.
            if (aktuell is not null) { aktuell.FokusAnfordern -= FokusAnfordern; }
            aktuell = platz.Content as MaskeViewModel;
            if (aktuell is null) { return; }
            aktuell.FokusAnfordern += FokusAnfordern;
            if (aktuell.ErsterFokus is { } name)
            {
                Avalonia.Threading.Dispatcher.UIThread.Post(
                    () =>
                    {
                        // Checked when the posted work runs, not when it is queued, so the
                        // caller's state at that moment decides.
                        if (ohneErstenFokus?.Invoke() == true) { return; }
                        FokusSetzen(platz, name);
                    },
                    Avalonia.Threading.DispatcherPriority.Background);
            }
        }

        platz.PropertyChanged += (_, e) =>
        {
            if (e.Property == ContentControl.ContentProperty) { AnInhaltHaengen(); }
        };
        // Attaches to content already present, since the property handler only sees later changes.
        AnInhaltHaengen();
    }

    /// <summary>
    /// Der Name des fokussierten Steuerelements oder seines nächsten benannten
    /// Vorfahren unterhalb der Wurzel (nicht aus einer Vorlage); sonst leer.
    /// </summary>
    public static string AktivesSteuerelement(
        Control wurzel, TopLevel fenster)
    {
        // Walks up from the focused element and stops at the root, so names above the root are
        // never returned.
        for (Visual? v = fenster?.FocusManager?.GetFocusedElement() as Visual;
            v is not null && v != wurzel; v = v.GetVisualParent())
        {
            if (v is Control name && !string.IsNullOrEmpty(name.Name) && name.TemplatedParent is null)
            {
                return name.Name;
            }
        }
        return "";
    }

    /// <summary>
    /// Hat der Tastaturfokus das gegebene Steuerelement (oder eines darin) im
    /// gegebenen Fenster?
    /// </summary>
    public static bool HatFokus(Control? wurzel, TopLevel? fenster)
    {
        // Reports false when the focus is in another window or nothing is focused.
        Visual? v = fenster?.FocusManager?.GetFocusedElement() as Visual;
        return v is not null && wurzel is not null && (v == wurzel || wurzel.IsVisualAncestorOf(v));
    }

    /// <summary>
    /// Keys are screen names as passed to FokusBeimAnzeigen; values are control names looked up by
    /// FindeBenannt. A name missing from the screen makes FokusSetzen return false.
    /// </summary>
    private static readonly Dictionary<string, string> BeimAnzeigen = new()
    {
        ["UcArticle"] = "edtName",
        ["UcValves"] = "edtName",
        ["UcLockGroup"] = "edtName",
        ["UcCanDomainName"] = "edtName",
        ["UcTapStartVenting"] = "edtDescription",
        ["UcTiltingStation"] = "edtDescription",
        ["UcPressureController"] = "edtDescription",
        ["UcTapPool"] = "edtDescription",
        ["UcKegSwitch"] = "nmFeedLines",
        ["UcScaleOpenCargo"] = "edtDescription",
        ["UcScaleDoorSensor"] = "drpScaleDoorSensorCanNode",
        ["UcScanner"] = "edtDescription",
        ["UcSelfserviceRemotePoint"] = "drpBillingModel",
        ["UcEmptyIndicator"] = "edtName",
        ["UcScales"] = "edtName",
        ["UcFlowCounter"] = "edtName",
        ["UcScaleDoor"] = "edtDescription",
        ["UcMaxCleaner"] = "nmWaterSafetyTimeMinutes",
    };

    /// <summary>
    /// Separate from the display table because a new entry can start on a different field; screens
    /// may appear in only one table.
    /// </summary>
    private static readonly Dictionary<string, string> BeiNeuanlage = new()
    {
        ["UcArticle"] = "edtName",
        ["UcRcdProduct"] = "edtDescription",
        ["UcScaleOpenCargo"] = "edtDescription",
        ["UcScaleDoorSensor"] = "drpScaleDoorSensorCanNode",
        ["UcTapPool"] = "edtDescription",
        ["UcCashes"] = "drpProtocol",
        ["UcPouringDevice"] = "edtDescription",
        ["UcTapStartVenting"] = "edtDescription",
        ["UcLockGroup"] = "edtName",
        ["UcScanner"] = "edtDescription",
        ["UcPressureController"] = "edtDescription",
        ["UcFlowCounter"] = "edtName",
        ["UcCanDomainName"] = "edtName",
        ["UcTiltingStation"] = "edtDescription",
        ["UcEmptyIndicator"] = "edtName",
        ["UcBeverageLines"] = "tlpSelectTapPoolType",
        ["UcSelfserviceRemotePoint"] = "drpBillingModel",
        ["UcDevice"] = "drpProtocol",
        ["UcSelfservicePoint"] = "drpPointType",
        ["UcPrinter"] = "edtDescription",
        ["UcValves"] = "edtName",
        ["UcScales"] = "edtName",
        ["UcCodeCap"] = "edtDescription",
        ["UcAutoCleaningProgram"] = "edtName",
        ["UcScaleDoor"] = "edtDescription",
        ["UcKegSwitch"] = "nmFeedLines",
        ["UcMaxCleaner"] = "nmWaterSafetyTimeMinutes",
        ["UcCanSensor"] = "edtText",
        ["UcCanFailureInput"] = "edtText",
    };
}
