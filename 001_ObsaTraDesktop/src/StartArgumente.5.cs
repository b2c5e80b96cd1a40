/*
 * Runs scripted command lists against the program's dialogs, for example to record a video or to
 * take screenshots. Each Oeffne method opens its dialog modally over MainWindow.This and does not
 * wait for it to close. It waits a fixed delay, then walks its string array; each entry is split
 * at the first space into a command and an optional argument. A command sets a control, raises a
 * button's Click event, prints a state line to the console, or queues SpeichereFoto, which writes
 * the window to a PNG under Resources/Screenshots. OeffneAnsichtsfenster chooses the method from a
 * MenuViewname. All of these are async void, so callers cannot await them, and ordering between
 * steps depends only on Task.Delay pauses.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SkiaSharp;
using ObsaTra.Desktop.Masken;
using SkDaten = ObsaTra.Desktop.Masken.Auswahl.SchankDaten;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop;

/// <summary>
/// Startparameter zum Steuern des Desktop-Programms, zum Beispiel in einem Video.
/// Beispiel: dotnet run -- --taltanor "D:/Schank.taltanor" "öffne datensicherung"
/// </summary>
/// <remarks>
/// Syntax: &lt;kommando&gt; [Argument]
///
/// öffne update              => FrmJung
/// öffne ansicht "Menü-Name" => FrmKontenansicht
/// menu "Postenaufstellung"  => Hauptmenü
/// drucke                    => simuliert Klick auf Drucken und schließt die Vorschau 
/// schließe                  => Programmfenster schließen
/// </remarks>
internal static partial class StartArgumente
{
    #region Öffnen

    /// <summary>
    /// Kommandozeilen-Marker vor dem Hauptfenster
    /// </summary>
    public static void Vorher ()
    {
        // Queues a Background-priority callback on the UI thread that waits 300 ms and then 400 ms
        // before writing "-- off". The operation is not awaited, so Vorher returns at once.
        Dispatcher.UIThread.InvokeAsync ( async () =>
        {
            await Task.Delay (300) ;
            await Task.Delay (400) ;
            Console.WriteLine ("-- off") ;
        },  DispatcherPriority.Background) ;
    }

    /// <summary>
    /// Kommandozeilen-Marker nachem dem Hauptfenster
    /// </summary>
    public static void Nachher ()
    {
        // Only queues a 500 ms wait at Background priority. Nothing is printed.
        Dispatcher.UIThread.InvokeAsync ( async () =>
        {
            await Task.Delay (500) ;
        },  DispatcherPriority.Background) ;
    }

    /// <summary>
    /// Datenexport aufrufen.
    /// </summary>
    public static async void OeffneDatenexport (string[] de)
    {
        // Datenexport öffnen
        FrmDatenExport f = new FrmDatenExport ();
        // The ShowDialog task is discarded so the script can keep running while the modal window
        // is open. Awaiting it would stop here until the dialog closed.
        _ = f.Fenster.ShowDialog (MainWindow.This) ;

        // kurz warten: das Anzeigen des Fensters ist asynchron
        await Task.Delay (300) ;

        // Steuern is the local function below. It reads the captured array de.
        await Steuern (f) ;

        async Task Steuern (FrmDatenExport f)
        {
            foreach (string zeile in de)
            {
                // Split with a count of 2 cuts only at the first space, so "haken Kasse Nord an"
                // gives t[0] "haken" and t[1] "Kasse Nord an". A command with no argument yields a
                // one-element array, so the cases that read t[1] throw for it.
                string[] t = zeile.Split (' ', 2) ;
                switch (t[0])
                {
                case "alle" :
                    f.ChkAlle.IsChecked = true ;
                    break ;

                case "haken" :
                    // Example: for t[1] "Kasse Nord an", schalter is true and title is "Kasse
                    // Nord", the text before the last space. Any other ending, such as " aus",
                    // unchecks the entry. With no space in t[1], LastIndexOf returns -1 and the
                    // range throws.
                    bool schalter = t[1].EndsWith (" an") ;
                    string title = t[1][..t[1].LastIndexOf (' ')] ;
                    f.Haken [title].IsChecked = schalter ;
                    break ;

                case "zeile2" :
                    // Only the exact argument "an" checks the box. Anything else unchecks it.
                    f.ChkZweiteZeile.IsChecked = t[1] == "an" ;
                    break ;
                
                case "zustand" :
                    // Prints the keys of all checked Haken entries, joined by ", ", followed by
                    // the total entry count and the state of the second-line box.
                    Console.WriteLine ($"  [datenexport] gewählt [{string.Join (", ", f.Haken.Where (h => h.Value.IsChecked == true).Select (h => h.Key))}] von {f.Haken.Count}, 2. Zeile {f.ChkZweiteZeile.IsChecked}") ;
                    break ;
                    
                case "foto" :
                    await Task.Delay (300) ;
                    // The pause lets the dialog finish its layout before rendering. The capture is
                    // queued at Background priority, behind pending UI work, and is not awaited,
                    // so the following commands can run before the image is taken.
                    _ = Dispatcher.UIThread.InvokeAsync (() => SpeichereFoto (f.Fenster, t[1]), DispatcherPriority.Background) ;
                    break ;

                case "export" :
                    // Raising ClickEvent runs the button's Click handlers as a real click would.
                    // The 500 ms pause gives the export time before the next command.
                    f.BtnExport.RaiseEvent (new RoutedEventArgs (Button.ClickEvent)) ;
                    await Task.Delay (500) ;
                    break ;

                case "abbrechen" :
                    f.BtnCancel.RaiseEvent (new RoutedEventArgs (Button.ClickEvent)) ;
                    break ;
                }
            }
        }
    }

    /// <summary>
    /// Farbschema aufrufen.
    /// </summary>
    /// <remarks>
    /// Mögliche Werte:
    /// neu Name ;
    /// </remarks>
    public static async void OeffneFarbschema (string[] fs)
    {
        // Unlike the Datenexport method, the initial wait sits inside Steuern rather than before
        // the call.
        FrmFarbschema f = new FrmFarbschema () ;
        _ = f.Fenster.ShowDialog (MainWindow.This) ;

        await Steuern (f) ;

        async Task Steuern (FrmFarbschema f)
        {
            // kurz warten: das Anzeigen des Fensters ist asynchron
            await Task.Delay (300) ;

            foreach (string zeile in fs)
            {
                string[] t = zeile.Split (' ', 2) ;
                // w falls back to "" when there is no argument, so commands without one do not
                // index past the array. The parsing cases (schema, bereich, groesse) throw on "".
                string w = t.Length > 1 ? t[1] : "" ;
                switch (t[0])
                {
                case "zustand" :
                    Console.WriteLine ($"  [farbschema] " + f.TestZustand ()) ;
                    break ;

                case "schema" :
                    f.CmbSchema.SelectedIndex = int.Parse (w) ;
                    break ;

                case "bereich" :
                    f.LstBereiche.SelectedIndex = int.Parse (w) ;
                    break ;

                case "schrift" :
                    // The argument "leer" selects the "(Programmschrift)" entry. Any other
                    // argument must match an item exactly to be selected.
                    f.CmbSchrift.SelectedItem = w == "leer" ? "(Programmschrift)" : w ;
                    break ;

                case "groesse" :
                    // InvariantCulture makes "12.5" parse the same way regardless of the system's
                    // decimal separator.
                    f.NumGroesse.Value = decimal.Parse (w, System.Globalization.CultureInfo.InvariantCulture) ;
                    break ;

                case "hintergrund" :
                        f.FarbeHintergrund.Color = Farbe (w) ;
                    break ;

                case "text" :
                        f.FarbeText.Color = Farbe (w) ;
                    break ;

                case "zusatz" :
                        f.FarbeZusatz.Color = Farbe (w) ;
                    break ;

                case "wiehaupt" :
                    f.WieHauptfenster () ;
                    break ;

                case "neu" :
                    await f.NeuAsync (w) ;
                    break ;

                case "umbenennen" :
                    await f.UmbenennenAsync (w) ;
                    break ;

                case "antwort" :
                    // Example: "antwort Ja" parses "Ja" into DialogErgebnis. Enum.Parse is
                    // case-sensitive here and throws on names that do not exist. The static preset
                    // is not reset in this method, so it stays set for all later steps.
                    Dialog.FesteAntwort = Enum.Parse<DialogErgebnis> (w) ;
                    break ;

                case "loeschen" :
                    await f.LoeschenAsync () ;
                    break ;

                case "wiederherstellen" :
                    f.Wiederherstellen () ;
                    break ;

                case "foto" :
                    await Task.Delay (400) ;
                    // This capture is awaited, unlike in the Datenexport method, so the next
                    // command starts only after the image is written.
                    await Dispatcher.UIThread.InvokeAsync (() => SpeichereFoto (f.Fenster, w), DispatcherPriority.Background) ;
                    break ;

                case "speichern" :
                    // "speichern" saves and then closes the window, while "uebernehmen" saves and
                    // leaves it open.
                    f.Speichern () ;
                    f.Fenster.Close () ;
                    break ;

                case "uebernehmen" :
                    f.Speichern () ;
                    break ;

                case "abbrechen" :
                    f.Fenster.Close () ;
                    break ;

                default :
                    // Unknown commands are only reported. The loop continues with the next entry.
                    Console.WriteLine ($"  [farbschema] unbekannt: {zeile}") ;
                    break ;
                }

                // An 80 ms gap follows every entry, unknown ones included, so that changes become
                // visible one by one.
                await Task.Delay (80) ;
            }
        }
    }

    /// <summary>
    /// Log öffnen
    /// </summary>
    public static async void OeffneLog (string[] lg)
    {
        // Log öffnen
        FrmLog f = new FrmLog () ;
        _ = f.Fenster.ShowDialog (MainWindow.This) ;

        await Task.Delay (300) ;

        // The window, grid and level combo box are handed to Steuern separately. Its commands
        // touch only these three.
        await Steuern (f.Fenster, f.LogAnzeige, f.CmbLogMeldungsstufe) ;

        async Task Steuern (Window fenster, DataGrid grid, ComboBox stufe)
        {
            foreach (string zeile in lg)
            {
                string[] t = zeile.Split (' ', 2) ;
                switch (t[0])
                {
                case "zustand" :
                    // A null ItemsSource gives an empty list. Cast throws if any item is not a
                    // LogZeile.
                    List<LogZeile> liste = grid.ItemsSource?.Cast<LogZeile> ().ToList () ?? [] ;
                    // On an empty list, LastOrDefault yields null, so the type and text print as
                    // empty.
                    Console.WriteLine ($"  [log] Titel '{fenster.Title}' Stufe '{stufe.SelectedItem}' {liste.Count} Zeilen, letzte: {liste.LastOrDefault ()?.Typ} {liste.LastOrDefault ()?.Text?.Trim ()}") ;
                   break ;

                case "stufe" :
                    // The argument is a zero-based index into the level combo box.
                    stufe.SelectedIndex = int.Parse (t[1]) ;
                    break ;

                case "foto" :
                    await Task.Delay (400) ;
                    await Dispatcher.UIThread.InvokeAsync (() => SpeichereFoto (fenster, t[1]), DispatcherPriority.Background) ;
                    break ;

                case "schliessen" :
                    // Closing ends the modal dialog. Later commands would then act on a closed
                    // window.
                    fenster.Close () ;
                    break ;
                }
            }
        }
    }

    /// <summary>
    /// Opens a bare Window and looks for its controls by position in the visual tree rather than by
    /// name.
    /// </summary>
    public static async void OeffneHinweis (string[] hw)
    {
        Window fenster = new Window () ;
        _ = fenster.ShowDialog (MainWindow.This) ;

        await Task.Delay (300) ;

        // The first left-aligned Button becomes loesen and the first right-aligned one becomes
        // beenden. Each is null when no such button exists.
        Button loesen = fenster.GetVisualDescendants ()
                               .OfType<Button> ()
                               .Where (b => b.HorizontalAlignment == HorizontalAlignment.Left)
                               .FirstOrDefault () ;
        Button beenden = fenster.GetVisualDescendants ()
                               .OfType<Button> ()
                               .Where (b => b.HorizontalAlignment == HorizontalAlignment.Right)
                               .FirstOrDefault () ;
        // Takes the first ScrollBar in the visual tree, or null if there is none.
        ScrollBar leiste = fenster.GetVisualDescendants ()
                               .OfType<ScrollBar> ()
                               .FirstOrDefault () ;

        await Steuern (fenster, loesen, beenden, leiste) ;

        async Task Steuern (Window fenster, Button loesen, Button beenden, ScrollBar leiste)
        {
            foreach (string zeile in hw)
            {
                string[] t = zeile.Split (' ', 2) ;
                switch (t[0])
                {
                case "zustand" :
                    // This line reads both loesen and leiste; when they are not found, the button
                    // prints empty and the scrollbar as "aus".
                    Console.WriteLine ($"  [hinweis] Titel '{fenster.Title}' Knopf '{loesen?.Content}' Leiste {(leiste?.IsVisible == true ? leiste.Maximum.ToString () : "aus")}") ;
                    break ;

                case "foto" :
                    await Task.Delay (300) ;
                    _ = Dispatcher.UIThread.InvokeAsync (() => SpeichereFoto (fenster, t[1]), DispatcherPriority.Background) ;
                    break ;

                case "beenden" :
                    // The null-conditional call skips the click when no right-aligned button was
                    // found.
                    beenden?.RaiseEvent (new RoutedEventArgs (Button.ClickEvent)) ;
                    break ;
                }
            }
        }
    }

    public static async void OeffneOptionen (string[] op)
    {
        // Optionen öffnen
        FrmOptionen f = new FrmOptionen () ;
        // The ShowDialog task is discarded, so the script continues while the options window is
        // open.
        _ =f.Fenster.ShowDialog (MainWindow.This) ;

        // kurz warten: das Anzeigen des Fensters ist asynchron
        await Task.Delay (400) ;

        await Steuern (f) ;

        async Task Steuern (FrmOptionen f)
        {
            foreach (string zeile in op)
            {
                string[] t = zeile.Split (' ', 2) ;
                switch (t[0])
                {
                case "zustand" :
                    Console.WriteLine ($"  [optionen] UpdatePfad '{f.EdtAutoUpdaterSource.Text}'") ;
                    // Items that are not SelectorItem print as empty. The PLU value prints "-"
                    // while its combo box is hidden.
                    Console.WriteLine ($"  [optionen] Temp '{f.EdtTempDirectory.Text}' Daten '{f.EdtDatabaseDirectory.Text}' Sprache '{f.CmbxLanguage.SelectedItem}' Gruppe '{(f.CmbxTaltanorUpdateClass.SelectedItem as SelectorItem)?.Text}' Letzte {f.ChkOpenLastConfig.IsChecked} HTTP {f.NmApiTime.Value}/{f.NmApiTimeDownload.Value} Suchnetze '{f.ChkSearchNetworksActive.Content}' {f.ChkSearchNetworksActive.IsChecked} App '{f.CmbxSsaWebApp.SelectedItem}' LogLevel '{(f.CmbxTaltanorLogLevel.SelectedItem as SelectorItem)?.Text}' SideUp {f.ChkSupportSideUpCup.IsChecked} OnlineBeimStart {f.ChkOnlineBeimStart.IsChecked} PLU {(f.CmbxPluMaxCheck.IsVisible ? (f.CmbxPluMaxCheck.SelectedItem as SelectorItem)?.Text : "-")}") ;
                    break ;

                case "foto" :
                    await Task.Delay (400) ;
                    _ = Dispatcher.UIThread.InvokeAsync (() => SpeichereFoto (f.Fenster, t[1]), DispatcherPriority.Background) ;
                    break ;

                case "beenden" :
                    f.BtnBeenden.RaiseEvent (new RoutedEventArgs (Button.ClickEvent)) ;
                    break ;

                case "verbindung" :
                    // Prints whether the connection button is enabled before awaiting the
                    // connection check itself. The button is not clicked.
                    Console.WriteLine ($"  [optionen] Verbindung öffnen aktiv {f.BtnVerbindung.IsEnabled}") ;
                    await f.BtnCheckConnection_ClickAsync () ;
                    break ;

                case "sprache" :
                    // The argument is a zero-based language index. A non-number throws
                    // FormatException.
                    f.CmbxLanguage.SelectedIndex = int.Parse (t[1]) ;
                    break ;

                case "speichern" :
                    // Awaited, so the next command starts only after saving has finished.
                    await f.SpeichernAsync () ;
                    break ;
                }
            }
        }
    }

    #endregion

    #region Bild

    /// <summary>
    /// Bildschirfoto von Fenster machen
    /// </summary>
    static void SpeichereFoto (Window fenster, string dateiname)
    {
        // The empty catch swallows any error while finding, rendering or saving. A failed
        // screenshot therefore does not stop the calling script.
        try
        {
            // The argument is a name without extension: "optionen" becomes
            // Resources/Screenshots/optionen.png. The path is relative to the working directory.
            string zielpfad = $"Resources/Screenshots/{dateiname}.png" ;
            // The file name is logged before the null check, so it also appears when no image is
            // written.
            Console.WriteLine ($"  [Speichereinstellung] Bild {Path.GetFileName (zielpfad)}") ;

            if (fenster is null)
            {
                return ;
            }

            // The bitmap takes only Width and Height from this rectangle. Fractional bounds are
            // truncated, so a width of 800.6 gives 800 pixels.
            PixelRect r = new PixelRect (fenster.Position.X, fenster.Position.Y, (int) fenster.Bounds.Width, (int) fenster.Bounds.Height) ;

            if (fenster is Window window)
            {
                // Windows titled "#" are captured without system decorations and without the drop
                // shadow of the Border named MaskeHauptmitSchatten. Both are restored after
                // saving. First throws when no border has that name, and the catch then ends the
                // method without an image.
                if (fenster.Title == "#")
                {
                    fenster.SystemDecorations = SystemDecorations.None ;
                    Border haupt = fenster.GetVisualDescendants().OfType<Border> ().First (e => e.Name == "MaskeHauptmitSchatten") ;
                    DropShadowEffect schatten = haupt.Effect as DropShadowEffect ;
                    haupt.Effect = null ;
                    using RenderTargetBitmap bitmap = new RenderTargetBitmap (new PixelSize (r.Width, r.Height)) ;
                    bitmap.Render (window) ;
                    bitmap.Save (zielpfad) ;
                    // The saved shadow effect is put back before the decorations are restored. The
                    // return skips the general capture below.
                    haupt.Effect = schatten ;
                    fenster.SystemDecorations = SystemDecorations.Full ;
                    return ;
                }
            }

            using RenderTargetBitmap bild = new RenderTargetBitmap (new PixelSize (r.Width, r.Height)) ;
            // Renders the window's visual tree into the bitmap at its current size.
            bild.Render (fenster) ;
            bild.Save (zielpfad) ;

            // Applies only to a MainWindow whose popup menu is open. That second image always goes
            // to menupopup.png, overwriting an earlier one.
            if (((fenster as MainWindow)?.PopupMenu is Popup m) && m.IsOpen)
            {
                // The popup rectangle starts at the popup's offsets and is shifted by the window
                // position plus 20 pixels to the right. The bitmap size comes from the popup's
                // bounds, and only the popup's child is rendered.
                PixelRect mr = new PixelRect ((int) m.HorizontalOffset, (int) m.VerticalOffset, (int) m.Bounds.Width, (int) m.Bounds.Height) ;
                mr = mr.Translate (new PixelVector (fenster.Position.X, fenster.Position.Y)) ;
                mr = mr.Translate (new PixelVector (20, 0)) ;
                using RenderTargetBitmap bm = new RenderTargetBitmap (new PixelSize (mr.Width, mr.Height)) ;
                bm.Render (m.Child) ;
                bm.Save ("Resources/Screenshots/menupopup.png") ;
            }
        }
        catch {}
    }

    #endregion

    #region Allgemein

    /// <summary>
    /// Unlike the other Oeffne methods, the commands are handled inline without a local Steuern
    /// function.
    /// </summary>
    public static async void OeffneAnsicht (string[] js)
    {
        FrmAnsicht2 f = new FrmAnsicht2 () ;
        _ = f.Fenster.ShowDialog (MainWindow.This) ;

        // kurz warten: das Anzeigen des Fensters ist asynchron
        await Task.Delay (400) ;

        foreach (string zeile in js)
        {
            string[] t = zeile.Split (' ', 2) ;
            switch (t[0])
            {
            #region frmKonto

            case "hinweis" :
                f.Hinweis = t[1] ;
                break ;

            case "stapel" :
                f.CmbStapel.SelectedIndex = int.Parse (t[1]) ;
                break ;

            case "abzug" :
                ((NumericBox)f.TextView["AbzugBetrag"]).Value = decimal.Parse (t[1], System.Globalization.CultureInfo.InvariantCulture) ;
                f.ButtonPrime ($"{f.Demo}" + "70") ;
                await Task.Delay (200) ;              // das fertige Fenster braucht zwei Schritte
                // When ZeigeBetrag yields null, the fallback prints 0.00. The "0.00" format uses
                // the current culture's separator.
                Console.WriteLine($"  [ansicht] Abzug nach Übernahme ({(PfandabzugsKonto.ZeigeBetrag (PfandabzugsKonto.Generiere (f.Apposition)) ?? 0.0m).ToString ("0.00")})") ;
                break ;

            case "zuschlag" :
                ((NumericBox)f.TextView["ZuschlagBetrag"]).Value = decimal.Parse (t[1], System.Globalization.CultureInfo.InvariantCulture) ;
                f.ButtonPrime ($"{f.Demo}" + "71") ;
                await Task.Delay (200) ;              // das fertige Fenster braucht zwei Schritte
                Console.WriteLine ($"  [ansicht] Zuschlag nach Übernahme ({(PfandzuschlagsKonto.ZeigeBetrag (PfandzuschlagsKonto.Generiere (f.Apposition)) ?? 0.0m).ToString ("0.00")})") ;
                break ;

            case "jungkrems" :
                ((Avalonia.Controls.Primitives.ToggleButton)f.TextView["JungkremserAnwendung"]).IsChecked = t[1] == "an" ;
                f.ButtonPrime ($"{f.Demo}" + "72") ;
                await Task.Delay (200) ;              // das fertige Fenster braucht zwei Schritte
                Console.WriteLine($"  [ansicht] Jungkrems nach Übernahme ({(GetraenkesteuerKonto.ZeigeBetrag (GetraenkesteuerKonto.Generiere (f.Apposition)) ?? 0.0m).ToString ("0.00")})") ;
                break ;

            case "text" :
                ((Avalonia.Controls.TextBox)f.TextView[t[1]]).Focus () ;
                break ;
            #endregion

            #region frmAbrechnung

            case "kontenansicht" :
                // Only the argument "an" sets KasseVorhanden to true.
                f.KasseVorhanden = t[1] == "an" ;
                break ;

            #endregion

            #region frmEinnahmen

            case "posten" :
                int posten = int.Parse (t[1]) ;
                // The index is parsed before the lambda, so a bad number throws here. The
                // selection itself is set through Apposition.Context.Call rather than directly.
                f.Apposition.Context.Call (() => f.CmbPosten.SelectedIndex = posten) ;
                break ;

            case "postenliste" :
                f.ZeigePostenListe () ;
                break ;

            #endregion

            #region Viewmodel

            case "neu" :
                // The Viewmodel commands each call one method of ViewmodelKante.Stammdaten, and
                // only datum and direkt pass an argument.
                f.ViewmodelKante.Stammdaten.Neu () ;
                break ;

            case "leeren" :
                f.ViewmodelKante.Stammdaten.Leeren () ;
                break ;

            case "uebernehmen" :
                f.ViewmodelKante.Stammdaten.Uebernehmen () ;
                break ;

            case "verwerfen" :
                f.ViewmodelKante.Stammdaten.Verwerfen () ;
                break ;

            case "zurueck" :
                f.ViewmodelKante.Stammdaten.Zurueck () ;
                break ;

            case "vor" :
                f.ViewmodelKante.Stammdaten.Vor () ;
                break ;

            case "aendern" :
                f.ViewmodelKante.Stammdaten.Aendern () ;
                break ;

            case "datum" :
                // DateOnly.Parse uses the current culture, so the accepted date format depends on
                // the system settings.
                f.ViewmodelKante.Stammdaten.Datum (DateOnly.Parse (t[1])) ;
                break ;

            case "direkt" :
                f.ViewmodelKante.Stammdaten.Direkt (int.Parse (t[1])) ;
                break ;

            #endregion

            #region Allgemein

            case "steuerung" :
                // Steuerung
                f.Ausfuehren (() =>
                {
                    // Ausfuehren receives this lambda together with a ButtonMode, a handler name
                    // and "CHECKED". The lambda prints the output of TextView.Aufschuetten between
                    // two newlines.
                    Console.WriteLine ($"  [ansicht] 'selbst_steuerung' {Environment.NewLine + f.TextView.Aufschuetten () + Environment.NewLine}") ;
                }, ButtonMode.ButtonChecked, "chkDemo_Click", "CHECKED") ;
                break ;

            case "taste" :
                // Taste
                 f.KlickeKnopf (t[1]) ;
                break ;

            case "updatetest" :
                f.UpdateTest () ;
                break ;

            case "zeitwahl" :
                // A non-numeric argument throws FormatException before TimerInitialisieren is
                // called.
                f.TimerInitialisieren (int.Parse (t[1])) ;
                break ;

            case "foto" :
                await Task.Delay(200) ;
                // Not awaited, so the capture may run after commands that follow.
                _ = Dispatcher.UIThread.InvokeAsync (() => SpeichereFoto(f.Fenster, t[1]), DispatcherPriority.Background) ;
                break ;

            #endregion
            }
        }
    }

    public static async void OeffneAnsichtsfenster (MenuViewname wohin, string[] js, string[] ansicht, string[] farbschema, string[] log, string[] start, string[] steuerung, string[] hinweis, string[] optionen, string[] datenexport, string[] menuprozess)
    {
        // Returns without opening anything when MainWindow.This is not a MainWindow, including
        // when it is null.
        if (MainWindow.This is not MainWindow m)
        {
            return ;
        }

        // Only seven MenuViewname values are handled. Any other value does nothing.
        switch (wohin)
        {
            case MenuViewname.datei_activeConfigurationGroup :
                // Each case starts an async void method, so this method returns before the chosen
                // script has finished.
                StartArgumente.OeffneAnsicht (js) ;
                break ;

            case MenuViewname.ansicht_log :
                StartArgumente.OeffneLog (log) ;
                break ;

            case MenuViewname.Einstellungen_farbschema :
                OeffneFarbschema (farbschema) ;
                break ;

            case MenuViewname.datei_exportDataset :
                OeffneDatenexport (datenexport) ;
                break ;

            case MenuViewname.datei_start :
                OeffneSteuerung (steuerung) ;
                break ;

            case MenuViewname.datei_options :
                OeffneOptionen (optionen) ;
                break ;

            case MenuViewname.datei_hintweis :
                OeffneHinweis (hinweis) ;
                break ;
       }
    }

    /// <summary>
    /// Steuerungsfenster aufrufen, steuern und schließen.
    /// </summary>
    static async void OeffneSteuerung (string[] st)
    {
        // Opens the Steuerung dialog and then runs its commands inline after a 200 ms wait.
        FrmSteuerung f = new FrmSteuerung () ;
        _ = f.Fenster.ShowDialog (MainWindow.This) ;
        await Task.Delay (200) ;

        foreach (string zeile in st)        
        {
            string[] t = zeile.Split (' ', 2) ;
            // An empty argument reaches SpeichereFoto as "", which gives the file name ".png".
            string w = t.Length > 1 ? t[1] : "" ;
            switch (t [0])
            {
            case "foto" :
                await Task.Delay(300) ;
                _ = Dispatcher.UIThread.InvokeAsync (() => SpeichereFoto (f.Fenster, w), DispatcherPriority.Background) ;
                break ;

            case "optionen" :
                // Opens the options through the main window's MakeAction while the Steuerung
                // dialog is still open. The pause lets that window appear.
                MainWindow.This.MakeAction (MenuProcess.OpenOptions) ;
                await Task.Delay (200) ;
                break ;

            case "schliessen" :
                f.Fenster.Close () ;
                break ;

            default :
                // Unknown commands are echoed as their bare first word.
                Console.WriteLine (t[0]) ;
                break ;
            }
        }

        // Printed once all entries have run, even if "schliessen" closed the window earlier.
        Console.WriteLine ("  [start] fertig") ;
    }

    #endregion
}
