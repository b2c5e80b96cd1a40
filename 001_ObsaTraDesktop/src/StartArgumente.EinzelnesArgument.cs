/*
 * Runs one scripted start-argument step against the running desktop UI: art picks the action and
 * wert carries its parameters, usually a ';'-separated list whose items split at the first space
 * into a keyword and a value. Some steps act at once on the main view model, the current mask or
 * the main window and print what they see to the console. Many others only store a lambda or a
 * fixed value in a static member of a dialog class, and their listed steps run only when that hook
 * is invoked with the window's controls. Steps for a popup or an article chooser come back through
 * this method recursively with that window's mask in popupMaske. The stored values are static and
 * outlive the step, so the order of steps matters, and a step that reaches the end of the switch
 * finishes with a 50 ms pause.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Moduleinstellungen;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Desktop.Masken.Stammdaten.ProductKey;
using ObsaTra.Desktop.Masken.Stammdaten.Tasten;
using ObsaTra.Desktop.Masken.SystemComponents;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model;
using ObsaTra.Model.Client;
using ObsaTra.Model.PWA;
using ObsaTra.Model.Template;

namespace ObsaTra.Desktop;

internal static partial class StartArgumente
{
    /// <summary>
    /// Führt ein einzelnes Startargument aus.
    /// </summary>
    /// <param name="vm"></param>
    /// <param name="popupMaske">Die Maske aus einem Popup-Fenster, sonst null.</param>
    /// <param name="art"></param>
    /// <param name="wert"></param>
    private static async Task StarteEinzelneAsync( HauptfensterViewModel vm, MaskeViewModel popupMaske, string art, string wert )
    {
        // popupMaske wins over vm.Maske, so steps replayed for a popup or an article chooser act
        // on that window's own mask instead of the mask in the main window. maske can still be
        // null when neither exists; the steps that read it with ?. tolerate that, the others need
        // a mask.
        var maske = popupMaske ?? vm.Maske;

        // art is compared exactly and case-sensitively against each case label. An unknown art
        // falls through to default, does nothing and still gets the closing 50 ms pause.
        switch ( art )
        {
            case "popup":
                {
                    // Example: wert "setze Name=Test; speichern;" yields the two steps "setze
                    // Name=Test" and "speichern". RemoveEmptyEntries drops the blank item after
                    // the trailing ';', and TrimEntries strips the spaces around each item.
                    var popupSchritte = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // Only stores the lambda; nothing runs here. It captures vm and the step
                    // array, and each invocation replays every step against the popup's view model
                    // popupVm. Assigning again replaces an earlier popup script.
                    TaltanorPopupFenster.Automatik = async ( fenster, popupVm ) =>
                    {
                        foreach ( var schritt in popupSchritte )
                        {
                            // Split(' ', 2) cuts at the first space only and keeps the rest as the
                            // value. For example "setze Text=a b" gives art "setze" and value
                            // "Text=a b". A step without a space gets "" as its value.
                            var t = schritt.Split( ' ', 2 );
                            // The recursion passes popupVm as popupMaske, so inside the popup
                            // every ordinary step (setze, speichern, waehle, rufe, …) works on the
                            // popup's mask while vm stays the main view model.
                            await StarteEinzelneAsync( vm, popupVm, t[ 0 ], t.Length > 1 ? t[ 1 ] : "" );
                        }
                    };
                    break;
                }

            case "setze": // parameter Eigenschaft=Wert der Maske
                {
                    // Splits at the first '=' only, so the value may itself contain '='. For
                    // example "Formel=a=b" targets Formel with the value "a=b". The value needs an
                    // '=' because teile[1] is read below.
                    var teile = wert.Split( '=', 2 );
                    // The property is looked up by its exact public name on the runtime type of
                    // the mask. A null mask or an unknown name leads to the error line below and a
                    // return, which also skips the final 50 ms pause.
                    var eigenschaft = maske?.GetType().GetProperty( teile[ 0 ] );
                    if ( eigenschaft == null )
                    {
                        Console.Error.WriteLine( "Eigenschaft nicht gefunden: " + teile[ 0 ] );
                        return;
                    }
                    // For a nullable property such as int? the conversion targets int, because
                    // Convert.ChangeType cannot convert to Nullable<T> itself. The boxed int is
                    // then accepted by SetValue for the int? property.
                    var typ = Nullable.GetUnderlyingType( eigenschaft.PropertyType ) ?? eigenschaft.PropertyType;
                    // InvariantCulture makes the text format independent of the machine's locale,
                    // so decimals are written with '.'. For example "Preis=1.5" on a decimal
                    // property yields 1.5, and "Menge=12" on an int? yields 12.
                    eigenschaft.SetValue( maske, Convert.ChangeType( teile[ 1 ], typ, CultureInfo.InvariantCulture ) );
                    // DataChangedPruefen runs before DatenGeaendert is printed, so the logged flag
                    // is the result of that check after the value was set by reflection.
                    maske.DataChangedPruefen();
                    Console.WriteLine( $"setze {wert}: DatenGeaendert={maske.DatenGeaendert}" );
                    break;
                }

            case "datei-speichern": // wie der Speichern-Knopf der Kachel
                // Runs the same command as the tile's save button and waits for it. The log then
                // shows the composite's ConfigSaved flag and the text of the last dialog, so a
                // question raised by saving becomes visible.
                await vm.DateiSpeichernCommand.ExecuteAsync( null );
                Console.WriteLine( $"datei-speichern: ConfigSaved={DataLoaderFactory.Instance.TaltanorComposite.ConfigSaved} Dialog='{Dialog.LetzterText}'" );
                break;

            case "datei-speichern-unter": // wie der Menüpunkt Speichern als...; der Speicherort kommt aus dem Wert
                {
                    // The save-as dialog is replaced by a delegate that ignores the old name and
                    // folder and always answers with wert. The delegate stays on vm, so a later
                    // save-as also gets this path until it is replaced again.
                    vm.SpeichernUnterDialog = ( alterName, alterOrdner ) => Task.FromResult( wert );
                    await vm.DateiSpeichernUnterCommand.ExecuteAsync( null );
                    // After the command the log shows the window title, the loader's full path and
                    // the active module number, which shows whether the save under the new name
                    // took effect.
                    Console.WriteLine( $"datei-speichern-unter: Titel '{vm.Titel}' Pfad '{DataLoaderFactory.Instance.FullPath}' " +
                        $"Modul {DataLoaderFactory.Instance.GetActiveModuleNr()}" );
                    break;
                }

            case "filter":
                // wert must be the exact name of a ShowTreeNodeState member; Enum.Parse<T> without
                // ignoreCase is case-sensitive and throws for any other text.
                await vm.QualitaetsFilterCommand.ExecuteAsync( Enum.Parse<ShowTreeNodeState>( wert ) );
                // Where(_ => true).Count() counts only the top-level entries of Baum, as the text
                // "Wurzeln" says; child nodes are not included.
                Console.WriteLine( $"filter {wert}: Menü '{vm.QualitaetsText}', Einträge [{string.Join( ", ", vm.QualitaetsEintraege.Select( q => q.Text ) )}], " +
                    $"Knoten im Baum: {vm.Baum.Where( _ => true ).Count()} Wurzeln" );
                break;

            case "schliessen":
                {
                    // AktuelleDatenSchliessenAsync returns whether closing may go on. A question
                    // it raises takes its answer from an antwort step placed before this one, and
                    // the shown text is logged through Dialog.LetzterText.
                    var darf = await vm.AktuelleDatenSchliessenAsync();
                    Console.WriteLine( $"schliessen: darf={darf} Dialog='{Dialog.LetzterText}'" );
                    break;
                }

            case "pruefe":
                // Reads the named property of the mask by reflection. An unknown name or a null
                // mask hands null to Anzeige instead of failing; the mask type and DatenGeaendert
                // are added for context.
                Console.WriteLine( $"pruefe {wert} = {Anzeige( maske?.GetType().GetProperty( wert )?.GetValue( maske ) )} (Maske {maske?.GetType().Name}, DatenGeaendert={maske?.DatenGeaendert})" );
                break;

            case "speichern": // wie der Speichern-Knopf unter der Maske
                // Runs the mask's own save command as the button below the mask does. Unlike
                // datei-speichern, this acts on maske, which may be a popup's mask; maske must not
                // be null here.
                await maske.SpeichernCommand.ExecuteAsync( null );
                Console.WriteLine( $"speichern: DatenGeaendert={maske.DatenGeaendert} Dialog='{Dialog.LetzterText}'" );
                break;

            case "neu": // wie der Neu-Knopf
                // Runs the new command and logs whether the mask entered new-entry mode and which
                // footer buttons are now visible.
                await maske.NeuCommand.ExecuteAsync( null );
                Console.WriteLine( $"neu: NeuAnlageModus={maske.NeuAnlageModus} Speichern={maske.SpeichernSichtbar} Löschen={maske.LoeschenSichtbar}" );
                break;

            case "duplizieren": // wie der Duplikat-Knopf im Fuß der Maske
                // Line breaks of the dialog text are replaced with " | " so that the whole message
                // stays on one log line.
                await maske.DuplikatCommand.ExecuteAsync( null );
                Console.WriteLine( $"duplizieren: NeuAnlageModus={maske.NeuAnlageModus} Dialog='{Dialog.LetzterText?.Replace( "\n", " | " )}'" );
                break;

            case "loeschen": // wie der Löschen-Knopf: stellt die Frage, und erst eine Antwort über antwort löscht
                // The answer to the delete question must be stored beforehand with an antwort
                // step. The log shows the flags that decide whether deleting is allowed
                // (Editierbar, FremdesModul, LoeschenErlaubt) and the dialog text.
                await maske.LoeschenCommand.ExecuteAsync( null );
                Console.WriteLine( $"loeschen: Editierbar={maske.Editierbar} FremdesModul={maske.FremdesModul} " +
                    $"LoeschenErlaubt={maske.LoeschenErlaubt} Dialog='{Dialog.LetzterText?.Replace( "\n", " | " )}'" );
                break;

            case "abbrechen": // wie der Abbrechen-Knopf unter der Maske
                // Runs the cancel command and logs DatenGeaendert afterwards, which shows whether
                // the changes were discarded.
                await maske.AbbrechenCommand.ExecuteAsync( null );
                Console.WriteLine( $"abbrechen: DatenGeaendert={maske.DatenGeaendert}" );
                break;

            case "waehle": // Eintrag aus einem Dropdown-Menü auswählen
                {
                    // Format "Eigenschaft=Anzeigetext", for example "Land=Deutschland": the
                    // property Land receives the first list element whose text is "Deutschland".
                    // Only the first '=' separates the two parts.
                    var raw = wert.Split( '=', 2 );
                    // prop fixes the target property and thereby the element type to look for. The
                    // candidates are not read from prop itself but from every other property that
                    // holds a list.
                    var prop = maske?.GetType().GetProperty( raw[0] );
                    object eintrag = null;
                    // Every public property of the mask is read in reflection order, so each
                    // getter runs once; the loop stops at the first property that yields a match.
                    foreach ( var p in maske.GetType().GetProperties() )
                    {
                        // Strings are skipped because a string is itself an IEnumerable of
                        // characters. Null values also fail the pattern test and are skipped.
                        if ( p.GetValue( maske ) is not System.Collections.IEnumerable liste || p.PropertyType == typeof( string ) )
                            continue;
                        foreach ( var x in liste )
                        {
                            // Only elements assignable to the target property's type count. A list
                            // of another type is ignored even if its texts match.
                            if ( x != null && prop.PropertyType.IsInstanceOfType( x ) )
                            {
                                // The display text comes from a string property Text, then from a
                                // string DisplayMember, and finally from ToString(). A Text
                                // property of another type fails the 'as string' and falls back to
                                // the next source.
                                var text = x.GetType().GetProperty( "Text" )?.GetValue( x ) as string
                                    ?? x.GetType().GetProperty( "DisplayMember" )?.GetValue( x ) as string ?? x.ToString();
                                // Exact, case-sensitive comparison; the first match found ends
                                // both loops.
                                if ( text == raw[1] ) { eintrag = x; break; }
                            }
                        }
                        if ( eintrag != null ) break;
                    }
                    // When nothing matches, an error line is written and the property stays
                    // unchanged; DataChangedPruefen is not called on this path.
                    if ( eintrag == null ) { Console.Error.WriteLine( "Eintrag nicht gefunden: " + wert ); break; }
                    prop.SetValue( maske, eintrag );
                    maske.DataChangedPruefen();
                    Console.WriteLine( $"waehle {wert}: DatenGeaendert={maske.DatenGeaendert}" );
                    break;
                }

            case "rufe": // Maskenmethode, wie ein Knopf: parameter method oder method:arg1,arg2
                {
                    // Format "Methode" or "Methode:arg1,arg2", split at the first ':' only.
                    var raw = wert.Split( ':', 2 );
                    // GetMethod looks up a public method by name alone. For an overloaded name
                    // reflection throws AmbiguousMatchException, so the step suits methods with
                    // one overload only.
                    var m = maske?.GetType().GetMethod( raw[0] );
                    object[] args = null;
                    if ( m != null && raw.Length > 1 )
                    {
                        var roh = raw[1].Split( ',' );
                        // Arguments are converted by position to the declared parameter types with
                        // InvariantCulture. Example: "Berechne:3,1.5" on Berechne(int, decimal)
                        // calls Berechne(3, 1.5m). Extra pieces are ignored, missing ones throw
                        // IndexOutOfRangeException, and without ':' args stays null, which fits
                        // only a parameterless method.
                        args = m.GetParameters().Select( ( p, i ) => Convert.ChangeType( roh[i], p.ParameterType, CultureInfo.InvariantCulture ) ).ToArray();
                    }
                    // The check comes after the argument step because the arguments are only built
                    // when m is not null.
                    if ( m == null ) { Console.Error.WriteLine( "Methode nicht gefunden: " + raw[0] ); break; }
                    var ergebnis = m.Invoke( maske, args );
                    // A returned Task is awaited, so the method's effects are complete before
                    // DataChangedPruefen and the log line.
                    if ( ergebnis is Task t )
                        await t;
                    // A Task<string> has already been awaited just above, so reading Result does
                    // not block; the string is appended to the log after an arrow.
                    if ( ergebnis is Task<string> ts )
                        ergebnis = ts.Result;
                    maske?.DataChangedPruefen();
                    Console.WriteLine( $"rufe {wert}: DatenGeaendert={maske?.DatenGeaendert}" + ( ergebnis is string s ? " → " + s : "" ) );
                    break;
                }

            case "menue": // parameter aufstiegspfad, öffnet die Menüleiste und klappt den Ast auseinander
            case "menuepunkt": // wie menue, klickt danach den letzten Eintrag und wartet auf seinen Befehl
                {
                    // The main window of the classic desktop lifetime; the menu search starts from
                    // its logical tree.
                    var fenster = ( Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime )?.MainWindow;
                    MenuItem item = null;
                    // The first level consists of the MenuItems directly under any Menu in the
                    // main window; deeper levels come from the item opened in each loop pass.
                    IEnumerable<MenuItem> ebene = fenster.GetLogicalDescendants().OfType<Menu>()
                        .SelectMany( m => m.GetLogicalChildren().OfType<MenuItem>() );
                    foreach ( var teil in wert.Split( '/' ) )
                    {
                        // Underscores mark access keys in Avalonia headers and are removed before
                        // comparing. Example: wert "Datei/Speichern als..." matches a header
                        // "_Datei" and then, inside it, "Speichern als...". The comparison is
                        // exact apart from that.
                        item = ebene.FirstOrDefault( x => MenueKnopfText( x ).Replace( "_", "" ) == teil );
                        if ( item == null )
                        {
                            Console.Error.WriteLine( "Menü nicht gefunden: " + teil );
                            // This break only leaves the foreach with item still null, and the
                            // check after the loop then ends the step without clicking or logging
                            // the menu.
                            break;
                        }
                        // The item is opened and given 300 ms before its children are read for the
                        // next path part.
                        item.Open();
                        await Task.Delay( 300 );
                        // ToList takes a snapshot of the opened submenu's children, which become
                        // the candidates for the next part of the path.
                        ebene = item.GetLogicalChildren().OfType<MenuItem>().ToList();
                    }
                    if ( item == null )
                        break;
                    if ( art == "menuepunkt" )
                    {
                        // menuepunkt clicks the last item of the path by raising its Click event.
                        // For an IAsyncRelayCommand the loop polls IsRunning every 100 ms, so the
                        // following steps see its finished result. Other commands are not waited
                        // for.
                        item.RaiseEvent( new RoutedEventArgs( MenuItem.ClickEvent ) );
                        while ( item.Command is CommunityToolkit.Mvvm.Input.IAsyncRelayCommand laeuft && laeuft.IsRunning )
                            await Task.Delay( 100 );
                    }

                    // Lists the children of the last item, with " (grau)" after every disabled
                    // entry, together with whether the item itself is enabled.
                    var zeilen = item.GetLogicalChildren().OfType<MenuItem>().ToList();
                    Console.WriteLine( $"menue {wert}: aktiv={item.IsEffectivelyEnabled} [" +
                        string.Join( " | ", zeilen.Select( u => MenueKnopfText( u ) + ( u.IsEffectivelyEnabled ? "" : " (grau)" ) ) ) + "]" );
                    // Afterwards every open submenu in the main window is closed, so the next menu
                    // step starts from a closed menu bar. ToList takes the list before closing
                    // because closing changes IsSubMenuOpen.
                    foreach ( var all in fenster.GetLogicalDescendants().OfType<MenuItem>().Where( x => x.IsSubMenuOpen ).ToList() )
                        all.Close();
                    break;
                }

            case "login":
                {
                    var loginSchritte = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // Stores the login script in FrmChangeTaltanorUser's hook; it runs with the
                    // window, the user combo box and the OK and cancel buttons. Unknown step names
                    // are ignored.
                    FrmChangeTaltanorUser.Automatik = async ( fenster, combo, ok, abbrechen ) =>
                    {
                        foreach ( var c in loginSchritte )
                        {
                            var t = c.Split( ' ', 2 );
                            switch ( t[ 0 ] )
                            {
                                // "benutzer n" selects entry n (0-based) of the user combo box by
                                // index.
                                case "benutzer": combo.SelectedIndex = int.Parse( t[ 1 ] ); break;
                                case "foto":
                                    await Task.Delay( 300 );
                                    // foto waits 300 ms and then calls SpeichereFoto with the
                                    // window and the path on the UI thread at Background priority,
                                    // so pending layout and render work of higher priority is
                                    // handled first.
                                    await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( fenster, t[ 1 ] ), DispatcherPriority.Background );
                                    break;
                                // ok and abbrechen raise the Click event of the matching button,
                                // as a mouse click would.
                                case "ok": ok.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                                case "abbrechen": abbrechen.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                            }
                        }
                    };
                    Console.WriteLine( "login: Schritte gesetzt" );
                    break;
                }

            case "moduldatei": // wie der Dialogkopf Modul öffnen und Datei wählen
                {
                    // The file name is stored in a static member of HauptfensterViewModel and used
                    // by a later open-module dialog step; an empty value is logged as
                    // "(Abbrechen)".
                    HauptfensterViewModel.FesteModulDatei = wert;
                    Console.WriteLine( "moduldatei: " + ( wert.Length == 0 ? "(Abbrechen)" : wert ) );
                    break;
                }

            case "neues-modul":
                {
                    var ns = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The new-module script gets the window and teile. photo and abbrechen are
                    // handled here; every other step is passed on alone to
                    // SpieleStartArgumenteEinAsync together with the window and teile.
                    FrmNewModule.Automatik = async ( fenster, teile ) =>
                    {
                        foreach ( var c in ns )
                        {
                            var t = c.Split( ' ', 2 );
                            switch ( t[ 0 ] )
                            {
                                case "foto":
                                    await Task.Delay( 300 );
                                    await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( fenster, t[ 1 ] ), DispatcherPriority.Background );
                                    break;
                                // abbrechen closes the window directly instead of clicking a
                                // button.
                                case "abbrechen": fenster.Close(); break;
                                // The other steps (zustand, nummer, vorlage, master, slave, name,
                                // erstellen) are played by the new-module script.
                                default: await SpieleStartArgumenteEinAsync( fenster, teile, new[] { c } ); break;
                            }
                        }
                    };
                    Console.WriteLine( "neues-modul: Schritte gesetzt" );
                    break;
                }

            case "importdatei": // wie der Dialogkopf Modul öffnen und Datei wählen, für ein xlsx
                {
                    // Like moduldatei, but for the import file; an empty value is logged as
                    // "(Abbrechen)".
                    HauptfensterViewModel.FesteImportDatei = wert;
                    Console.WriteLine( "importdatei: " + ( wert.Length == 0 ? "(Abbrechen)" : wert ) );
                    break;
                }

            case "exportdatei":
                // Only stores the path in ExportDialoge.FesteDatei; unlike the similar steps,
                // nothing is logged.
                ExportDialoge.FesteDatei = wert;
                break;

            case "info": // klickt die Knöpfe im Infofenster: zeilen, foto datei, speichern, beenden
                {
                    var schritte = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The info window hook receives the window, the text box and the save and
                    // close buttons. The steps are zeilen, foto, speichern and beenden; others are
                    // ignored.
                    FrmInfo.Automatik = async ( fenster, text, speichern, beenden ) =>
                    {
                        foreach ( var c in schritte )
                        {
                            var t = c.Split( ' ', 2 );
                            switch ( t[ 0 ] )
                            {
                                case "zeilen":
                                {
                                    // The text is split at Environment.NewLine; a null Text counts
                                    // as one empty line, since "".Split gives one element. Only
                                    // the first six lines are printed, joined by " / ", while the
                                    // count covers all of them.
                                    var zeilen = ( text.Text ?? "" ).Split( Environment.NewLine );
                                    Console.WriteLine( $"  [info] Titel '{fenster.Title}' {zeilen.Length} Zeilen: " + string.Join( " / ", zeilen.Take( 6 ) ) );
                                    break;
                                }
                                case "foto": await Task.Delay( 300 ); await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( fenster, t[1] ), DispatcherPriority.Background ); break;
                                case "speichern": speichern.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                                case "beenden": beenden.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                            }
                        }
                    };
                    Console.WriteLine( "info: Schritte gesetzt" );
                    break;
                }

            case "artikelimport": // klickt das Importfenster: datei pfad, zuordnung nr spalte, frage nr, zustand, foto datei, import, abbrechen
                {
                    var schritte = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The article import hook gets the form object f, whose members give access to
                    // the loaded data, the buttons and the window.
                    FrmImportDrinkArticle.Automatik = async f =>
                    {
                        foreach ( var c in schritte )
                        {
                            // Split(' ', 3) serves "zuordnung nr spalte", where t[1] and t[2] are
                            // the two numbers. For example "zuordnung 2 5" calls TestZuordnung(2,
                            // 5).
                            var t = c.Split( ' ', 3 );
                            switch ( t[ 0 ] )
                            {
                                // datei uses c.Substring(6), the whole text after "datei ",
                                // because the three-way split would cut a path containing spaces
                                // at its second space.
                                case "datei": await f.DateiLadenAsync( c.Substring( 6 ) ); break;
                                case "zuordnung": f.TestZuordnung( int.Parse( t[ 1 ] ), int.Parse( t[ 2 ] ) ); break;
                                // Each frage step queues one answer number in
                                // FrmImportDrinkArticle.FesteAuswahl, so several frage steps queue
                                // several answers in step order.
                                case "frage": FrmImportDrinkArticle.FesteAuswahl.Enqueue( int.Parse( t[ 1 ] ) ); break;
                                case "zustand": Console.WriteLine( "  [artikelimport] " + f.TestZustand() ); break;
                                case "foto": await Task.Delay( 400 ); await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, t[ 1 ] ), DispatcherPriority.Background ); break;
                                // Clicks import and waits 300 ms before the next step.
                                case "import": f.BtnImport.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); await Task.Delay( 300 ); break;
                                case "abbrechen": f.BtnCancel.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                            }
                        }
                    };
                    Console.WriteLine( "artikelimport: Schritte gesetzt" );
                    break;
                }

            case "benutzerimport": // klickt das Importfenster der Benutzer: datei pfad, ersetzen, codes an/aus, zustand, foto, import, abbrechen
                {
                    var schritte = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The user import hook works like artikelimport, but its split keeps the whole
                    // rest, so "datei pfad" passes a path containing spaces unchanged.
                    FrmImportUserAndKey.Automatik = async f =>
                    {
                        foreach ( var c in schritte )
                        {
                            var t = c.Split( ' ', 2 );
                            switch ( t[ 0 ] )
                            {
                                case "datei": await f.DateiLadenAsync( t[ 1 ] ); break;
                                // ersetzen only ever sets the check box; there is no step to clear
                                // it.
                                case "ersetzen": f.ChkReplace.IsChecked = true; break;
                                // "codes an" checks the box; any other value, including "codes
                                // aus", clears it.
                                case "codes": f.ChkAddCodes.IsChecked = t[ 1 ] == "an"; break;
                                case "zustand":
                                    // The row count enumerates ItemsSource and shows 0 when it is
                                    // null; the line also shows whether import and the codes box
                                    // are enabled.
                                    Console.WriteLine( $"  [benutzerimport] Zeilen {( f.Vorschau.ItemsSource?.Cast<object>().Count() ?? 0 )} Spalten {f.Vorschau.Columns.Count} " +
                                        $"Import {( f.BtnImport.IsEnabled ? "frei" : "gesperrt" )} Codes {f.ChkAddCodes.IsChecked}/{( f.ChkAddCodes.IsEnabled ? "frei" : "gesperrt" )} Ersetzen {f.ChkReplace.IsChecked}" );
                                    break;
                                case "foto": await Task.Delay( 400 ); await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, t[ 1 ] ), DispatcherPriority.Background ); break;
                                case "import": f.BtnImport.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); await Task.Delay( 300 ); break;
                                case "abbrechen": f.BtnCancel.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                            }
                        }
                    };
                    Console.WriteLine( "benutzerimport: Schritte gesetzt" );
                    break;
                }

            case "datenexport": // klickt das Exportfenster: alle, haken name an/aus, zeile2 an/aus, zustand, foto, export, abbrechen
                {
                    var schritte = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The export hook's steps are alle, haken, zeile2, zustand, foto, export and
                    // abbrechen; unknown steps are ignored.
                    FrmDatenExport.Automatik = async f =>
                    {
                        foreach ( var c in schritte )
                        {
                            var t = c.Split( ' ', 2 );
                            switch ( t[ 0 ] )
                            {
                                case "alle": f.ChkAlle.IsChecked = true; break;
                                case "haken":
                                {
                                    // "haken Artikel Name an" gives t[1] "Artikel Name an": an
                                    // becomes true through EndsWith(" an") and the name is
                                    // everything before the last space, here "Artikel Name". A
                                    // value without a trailing state word has no space, and the
                                    // name must be a key of f.Haken.
                                    var an = t[ 1 ].EndsWith( " an" );
                                    var name = t[ 1 ].Substring( 0, t[ 1 ].LastIndexOf( ' ' ) );
                                    f.Haken[ name ].IsChecked = an;
                                    break;
                                }
                                case "zeile2": f.ChkZweiteZeile.IsChecked = t[ 1 ] == "an"; break;
                                case "zustand":
                                    // Lists the names of all checked boxes and the total number of
                                    // boxes, together with the state of the second-row box.
                                    Console.WriteLine( $"  [datenexport] gewählt [{string.Join( ", ", f.Haken.Where( h => h.Value.IsChecked == true ).Select( h => h.Key ) )}] von {f.Haken.Count}, 2. Zeile {f.ChkZweiteZeile.IsChecked}" );
                                    break;
                                case "foto":
                                    await Task.Delay( 300 );
                                    await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, t[ 1 ] ), DispatcherPriority.Background );
                                    break;
                                // After the export click the script waits 500 ms, longer than
                                // after the other clicks.
                                case "export": f.BtnExport.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); await Task.Delay( 500 ); break;
                                case "abbrechen": f.BtnCancel.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                            }
                        }
                    };
                    Console.WriteLine( "datenexport: Schritte gesetzt" );
                    break;
                }

            case "farbschema":
                {
                    var schritte = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    FrmFarbschema.Automatik = async f =>
                    {
                        await Task.Delay( 300 );
                        foreach ( var c in schritte )
                        {
                            var t = c.Split( ' ', 2 );
                            // w is "" for steps without a value, so steps such as wiehaupt or
                            // loeschen work without one.
                            var w = t.Length > 1 ? t[ 1 ] : "";
                            switch ( t[ 0 ] )
                            {
                                case "zustand": Console.WriteLine( "  [farbschema] " + f.TestZustand() ); break;
                                case "schema": f.CmbSchema.SelectedIndex = int.Parse( w ); break;
                                case "bereich": f.LstBereiche.SelectedIndex = int.Parse( w ); break;
                                // "schrift leer" selects the entry "(Programmschrift)"; any other
                                // value must be exactly one of the combo box's string items.
                                case "schrift": f.CmbSchrift.SelectedItem = w == "leer" ? "(Programmschrift)" : w; break;
                                // The size is parsed with InvariantCulture, so it is written with
                                // '.', for example "groesse 10.5".
                                case "groesse": f.NumGroesse.Value = decimal.Parse( w, CultureInfo.InvariantCulture ); break;
                                case "hintergrund": f.FarbeHintergrund.Color = FarbeAusHex( w ); break;
                                case "text": f.FarbeText.Color = FarbeAusHex( w ); break;
                                case "zusatz": f.FarbeZusatz.Color = FarbeAusHex( w ); break;
                                case "wiehaupt": f.WieHauptfenster(); break;
                                case "neu": await f.NeuAsync( w ); break;
                                case "umbenennen": await f.UmbenennenAsync( w ); break;
                                // antwort inside this list stores the answer for the next
                                // question, such as one asked by neu, umbenennen or loeschen, so
                                // it must come before that step.
                                case "antwort": Dialog.FesteAntwort = Enum.Parse<DialogErgebnis>( w ); break;
                                case "loeschen": await f.LoeschenAsync(); break;
                                case "wiederherstellen": f.Wiederherstellen(); break;
                                case "foto":
                                    await Task.Delay( 400 );
                                    await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, w ), DispatcherPriority.Background );
                                    break;
                                // speichern saves and closes the window, while uebernehmen below
                                // saves and leaves it open.
                                case "speichern": f.Speichern(); f.Fenster.Close(); break;
                                case "uebernehmen": f.Speichern(); break;
                                case "abbrechen": f.Fenster.Close(); break;
                                default: Console.WriteLine( "  [farbschema] unbekannt: " + c ); break;
                            }
                            // Every step, including an unknown one, is followed by an 80 ms pause.
                            await Task.Delay( 80 );
                        }
                    };
                    Console.WriteLine( "farbschema: Schritte gesetzt" );
                    break;
                }

            case "log":
                {
                    var schritte = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The log window hook receives the window, the grid and the level selector.
                    FrmLog.Automatik = async ( fenster, grid, stufe ) =>
                    {
                        foreach ( var c in schritte )
                        {
                            var t = c.Split( ' ', 2 );
                            switch ( t[ 0 ] )
                            {
                                case "zustand":
                                {
                                    // ItemsSource is read as LogZeile rows, or as an empty list
                                    // when it is null; the last row's type and trimmed text are
                                    // printed.
                                    var zeilen = grid.ItemsSource?.Cast<LogZeile>().ToList() ?? new List<LogZeile>();
                                    Console.WriteLine( $"  [log] Titel '{fenster.Title}' Stufe '{stufe.SelectedItem}' {zeilen.Count} Zeilen, " +
                                        $"letzte: {zeilen.LastOrDefault()?.Typ} {zeilen.LastOrDefault()?.Text?.Trim()}" );
                                    break;
                                }
                                // stufe n selects the level by index; the zustand step shows the
                                // result.
                                case "stufe": stufe.SelectedIndex = int.Parse( t[ 1 ] ); break;
                                case "foto":
                                    await Task.Delay( 400 );
                                    await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( fenster, t[ 1 ] ), DispatcherPriority.Background );
                                    break;
                                case "schliessen": fenster.Close(); break;
                            }
                        }
                    };
                    Console.WriteLine( "log: Schritte gesetzt" );
                    break;
                }

            case "hinweis":
                {
                    var hw = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // Steps without values, compared as whole strings. ok closes the window
                    // directly, alle clicks the button, and wert prints the scroll position;
                    // others are ignored.
                    FrmHinweis.Automatik = async ( f, ok, alle, scroll ) =>
                    {
                        foreach ( var t in hw )
                        {
                            switch ( t )
                            {
                                case "ok": f.Close(); break;
                                case "alle": alle.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                                case "wert": Console.WriteLine( $"  [hinweis] Scroll {scroll.Value}" ); break;
                            }
                        }
                        // Awaiting the completed task adds no pause; it is the only await in this
                        // async lambda.
                        await Task.CompletedTask;
                    };
                    Console.WriteLine( "hinweis: Schritte gesetzt" );
                    break;
                }

            case "optionen":
                {
                    var op = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The options hook gets the form object f with its text boxes, check boxes and
                    // buttons.
                    FrmOptionen.Automatik = async f =>
                    {
                        foreach ( var t in op )
                        {
                            // As above, steps without a value are compared whole; name and passwort take the rest.
                            switch ( t )
                            {
                                case "ok": f.BtnSpeichern.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                                case "abbrechen": f.BtnBeenden.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                                // n[5..] drops the five characters "name ", so "name api1" sets
                                // the user text to "api1"; p[9..] likewise drops "passwort ".
                                case var n when n.StartsWith( "name " ): f.EdtApiUser.Text = n[ 5.. ]; break;
                                case var p when p.StartsWith( "passwort " ): f.EdtApiPassword.Text = p[ 9.. ]; break;
                                // verbindung awaits the connection check, so the following wert
                                // step logs its resulting message.
                                case "verbindung": await f.BtnCheckConnection_ClickAsync(); break;
                                case "seitenbecher": f.ChkSupportSideUpCup.IsChecked = true; break; // Haken: Side-up-Stationen zeigen
                                case "wert":
                                    // The password is logged only as "***", or as '' when the box
                                    // is empty.
                                    Console.WriteLine( $"  [optionen] Name {f.EdtApiUser.Text}, Passwort '{( string.IsNullOrEmpty( f.EdtApiPassword.Text ) ? "" : "***" )}', " +
                                        $"Programmpasswort {f.ChkUseProgrammPassword.IsChecked}/{f.ChkUseProgrammPassword.IsEnabled}, Speichern erlaubt {f.BtnSpeichern.IsEnabled} Meldung '{Dialog.LetzterText?.Replace( "\n", " | " )}'" );
                                    break;
                            }
                        }
                        await Task.CompletedTask;
                    };
                    Console.WriteLine( "optionen: Schritte gesetzt" );
                    // Contains on the array compares whole items, so only an exact "oeffnen" item
                    // opens the dialog. The hook above is stored first, so it is already in place
                    // when the dialog opens.
                    if ( op.Contains( "oeffnen" ) ) // am Ende, weil der Aufruf bis zum Schließen wartet
                        await vm.OptionenCommand.ExecuteAsync( null );
                    break;
                }

            case "tempdatei":
                {
                    // Only the file name of wert is kept; the file is copied into the loader's
                    // temp folder under that name, and an existing copy is overwritten.
                    var dateiTemp = Path.Combine( DataLoaderFactory.Instance.GetTempFolder(), Path.GetFileName( wert ) );
                    File.Copy( wert, dateiTemp, true );
                    Console.WriteLine( $"tempdatei: {Path.GetFileName( wert )}" );
                    break;
                }

            case "journal":
                {
                    var js = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The same step list is stored for two windows, the system journal and the
                    // transaction table below, so whichever of them is opened runs it with its own
                    // grids.
                    SystemJournalLogForm.Automatik = async ( fenster, system, tabelle, fehler ) =>
                    {
                        foreach ( var c in js )
                        {
                            var t = c.Split( ' ', 2 );
                            switch ( t[ 0 ] )
                            {
                                case "zustand":
                                    // Prints the row counts of the three grids separated by '/',
                                    // with 0 for each grid without an ItemsSource.
                                    Console.WriteLine( $"  [journal] Titel '{fenster.Title}' Zeilen {system.ItemsSource?.Cast<object>().Count() ?? 0}/" +
                                        $"{tabelle.ItemsSource?.Cast<object>().Count() ?? 0}/{fehler.ItemsSource?.Cast<object>().Count() ?? 0}" );
                                    break;
                                case "foto":
                                    await Task.Delay( 300 );
                                    await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( fenster, t[ 1 ] ), DispatcherPriority.Background );
                                    break;
                                case "schliessen": fenster.Close(); break;
                            }
                        }
                    };
                    TransactionTableForm.Automatik = async ( fenster, tabelle ) =>
                    {
                        foreach ( var c in js )
                        {
                            var t = c.Split( ' ', 2 );
                            switch ( t[ 0 ] )
                            {
                                case "zustand":
                                    Console.WriteLine( $"  [journal] Titel '{fenster.Title}' Zeilen {tabelle.ItemsSource?.Cast<object>().Count() ?? 0}" );
                                    break;
                                case "foto":
                                    await Task.Delay( 300 );
                                    await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( fenster, t[ 1 ] ), DispatcherPriority.Background );
                                    break;
                                case "schliessen": fenster.Close(); break;
                            }
                        }
                    };
                    Console.WriteLine( "journal: Schritte gesetzt" );
                    break;
                }

            case "feldberechtigung":
                {
                    var fb = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // Nebenlauf wraps the lambda with the type arguments of the hook's parameters
                    // (window, grid, level box) before it is stored.
                    FrmAdminFields.Automatik = Nebenlauf<Window, DataGrid, ComboBox>( async ( fenster, grid, stufe ) =>
                    {
                        foreach ( var c in fb )
                        {
                            var t = c.Split( ' ', 2 );
                            // The current mask view is read again for every step, because a klick
                            // step can change which controls are marked.
                            var aktuelleMaske = MaskeView.Aktuelle;
                            switch ( t[ 0 ] )
                            {
                                case "zustand":
                                {
                                    var felder = grid.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                                    var knoepfe = fenster.GetLogicalDescendants().OfType<Button>().Select( b => b.Name );
                                    // Shows the selected level's text, all field rows and the
                                    // names of all buttons in the window.
                                    Console.WriteLine( $"  [feld] '{fenster.Title}' Stufe '{( stufe.SelectedItem as SelectorItem )?.Text}' {felder.Count} Felder [{string.Join( ", ", felder )}] Knöpfe [{string.Join( " ", knoepfe )}]" );
                                    // Without a current mask this break only leaves the switch;
                                    // the loop goes on with the next step.
                                    if ( aktuelleMaske == null )
                                        break;
                                    // Collects the names of the controls in the current mask that
                                    // carry the style class "rot".
                                    var markiert = aktuelleMaske.GetLogicalDescendants().OfType<Control>().Where( x => x.Classes.Contains( "rot" ) ).Select( x => x.Name );
                                    Console.WriteLine( "  [feld] rot markiert: [" + string.Join( ", ", markiert ) + "]" );
                                    break;
                                }
                                case "stufe": stufe.SelectedIndex = int.Parse( t[ 1 ] ); break;
                                // klick hands the mask's view model, the mask view and the field
                                // name from the step to FrmAdminFields.FeldGeklickt.
                                case "klick": FrmAdminFields.FeldGeklickt( aktuelleMaske?.DataContext as MaskeViewModel, aktuelleMaske, t[ 1 ] ); break;
                                case "alle":
                                case "abbrechen":
                                {
                                    // Both buttons are found by their control names. First throws
                                    // when the button is not present.
                                    var name = t[ 0 ] == "alle" ? "btnAlleZuweisen" : "btnAbbrechen";
                                    fenster.GetLogicalDescendants().OfType<Button>().First( b => b.Name == name )
                                        .RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) );
                                    // 300 ms pause after either button click.
                                    await Task.Delay( 300 );
                                    break;
                                }
                                case "foto":
                                    await Task.Delay( 400 );
                                    await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( fenster, t[ 1 ] ), DispatcherPriority.Background );
                                    break;
                                case "hauptfoto":
                                {
                                    await Task.Delay( 400 );
                                    // hauptfoto photographs the main window instead of the field
                                    // dialog, for example to show the red markings on the mask.
                                    var haupt = ( Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime )?.MainWindow;
                                    await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( haupt, t[ 1 ] ), DispatcherPriority.Background );
                                    break;
                                }
                                case "beenden": fenster.Close(); break;
                            }
                        }
                    } );
                    Console.WriteLine( "feldberechtigung: Schritte gesetzt" );
                    break;
                }

            case "dialogauswahl":
                // Only stores the index in Dialog.FesteAuswahl; a later selection dialog uses it,
                // so this step must come before the step that opens it.
                Dialog.FesteAuswahl = int.Parse( wert );
                break;

            case "antwort":
                // The text must be an exact DialogErgebnis name; the stored answer applies to a
                // question raised by a later step.
                Dialog.FesteAntwort = Enum.Parse<DialogErgebnis>( wert );
                break;

            case "eingabe":
                // Stores the text for a later input dialog; nothing is shown here.
                Dialog.FesteEingabe = wert;
                break;

            case "grundexport":
                {
                    // grundexport works only when the current mask is the basic-settings view
                    // model; otherwise the actual type name is logged.
                    if ( maske is UcBasicSettingsViewModel grund )
                    {
                        await grund.TestExport( wert );
                        Console.WriteLine( "grundexport " + wert + ": fertig" );
                    }
                    else
                        Console.WriteLine( $"grundexport {wert}: Maske ist nicht die Grundeinstellung ({maske?.GetType().Name})" );
                    break;
                }

            case "standardbenutzer": // Zeile hinzufügen, Benutzer und Zeit wählen, speichern
                {
                    var schritte = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The default-users hook prints the window title and the form's state once on
                    // entry, before any step.
                    FrmDefaultUsers.Automatik = async ( fenster, d ) =>
                    {
                        Console.WriteLine( $"standardbenutzer: '{fenster.Title}' {d.TestZustand()}" );
                        foreach ( var c in schritte )
                        {
                            // Split(' ') cuts at every space. "benutzer 0 2" gives row 0 the user
                            // at index 2 of d.Benutzer, and "zeit 0 12:00" sets row 0's time to
                            // "12:00"; a value containing a space would be cut.
                            var t = c.Split( ' ' );
                            switch ( t[ 0 ] )
                            {
                                case "foto":
                                    await Task.Delay( 500 );
                                    await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( fenster, t[ 1 ] ), DispatcherPriority.Background );
                                    break;
                                case "zustand": Console.WriteLine( "  [standardbenutzer] " + d.TestZustand() ); break;
                                case "neu": d.Hinzufuegen(); break;
                                case "benutzer": d.Zeilen[ int.Parse( t[ 1 ] ) ].Benutzer = d.Benutzer[ int.Parse( t[ 2 ] ) ]; break;
                                case "zeit": d.Zeilen[ int.Parse( t[ 1 ] ) ].Zeit = t[ 2 ]; break;
                                // loeschen removes the row at the given index directly from
                                // d.Zeilen.
                                case "loeschen": d.Zeilen.RemoveAt( int.Parse( t[ 1 ] ) ); break;
                                // Logs the return value of d.Speichern() together with the state
                                // afterwards.
                                case "speichern": Console.WriteLine( $"  [standardbenutzer] speichern: {d.Speichern()} {d.TestZustand()}" ); break;
                                case "abbrechen": fenster.Close(); break;
                                default: Console.WriteLine( "  [standardbenutzer] unbekannt: " + c ); break;
                            }
                        }
                    };
                    break;
                }

            case "uebertragen": // modul nr an/aus, haken name an/aus, unterschiede, uebertragen, antwort Ja/Nein/Abbrechen zu den Rückfragen
                {
                    var schritte = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The transfer hook prints the window title and the view model's state once,
                    // then runs the steps; unknown steps are logged as "unbekannt".
                    FrmDuplicate.Automatik = async f =>
                    {
                        Console.WriteLine( $"uebertragen: '{f.Title}' {f.Vm.TestZustand()}" );
                        foreach ( var c in schritte )
                        {
                            var t = c.Split( ' ' );
                            switch ( t[ 0 ] )
                            {
                                case "foto":
                                    await Task.Delay( 500 );
                                    await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f, t[ 1 ] ), DispatcherPriority.Background );
                                    break;
                                case "zustand": Console.WriteLine( "  [uebertragen] " + f.Vm.TestZustand() ); break;
                                // "haken Name an" sets any bool property of f.Vm with that exact
                                // name by reflection; only "an" gives true.
                                case "haken": f.Vm.GetType().GetProperty( t[ 1 ] ).SetValue( f.Vm, t[ 2 ] == "an" ); break;
                                // "modul n an" checks or clears module row n (0-based) of
                                // f.Vm.Module.
                                case "modul": f.Vm.Module[ int.Parse( t[ 1 ] ) ].Checked = t[ 2 ] == "an"; break;
                                case "unterschiede":
                                    f.Vm.UnterschiedeSuchen();
                                    Console.WriteLine( "  [uebertragen] unterschiede: " + f.Vm.TestZustand() );
                                    break;
                                case "uebertragen":
                                    // UebertragenAsync is awaited; its result, the last dialog
                                    // text with line breaks removed and whether the window is
                                    // still visible are logged.
                                    var weg = await f.Vm.UebertragenAsync();
                                    Console.WriteLine( $"  [uebertragen] uebertragen: {weg} Dialog='{Dialog.LetzterText?.Replace( "\n", " | " ).Replace( "\r", "" )}' offen={f.IsVisible}" );
                                    break;
                                case "antwort": Dialog.FesteAntwort = Enum.Parse<DialogErgebnis>( t[ 1 ] ); break;
                                case "abbrechen": f.Close(); break;
                                default: Console.WriteLine( "  [uebertragen] unbekannt: " + c ); break;
                            }
                        }
                    };
                    break;
                }

            case "uebertragung": // parameter: Verfahren:Schritte
                {
                    // Format "Verfahren:Schritte", for example "upload:zustand;foto a.png". The
                    // name before the first ':' picks the window below.
                    var teile = wert.Split( ':', 2 );
                    // Without ':' the step list is empty, and the hook then only waits.
                    var uSchritte = ( teile.Length > 1 ? teile[ 1 ] : "" ).Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // [10..] drops "wartefoto " (ten characters), so "wartefoto w.png" yields
                    // "w.png"; without such a step wartefoto stays null.
                    var wartefoto = uSchritte.FirstOrDefault( x => x.StartsWith( "wartefoto " ) )?[ 10.. ];

                    // This please-wait hook is stored for every procedure. It prints the state 200
                    // ms after it runs and, when requested, takes a photo.
                    PleaseWaitForm.Automatik = async f =>
                    {
                        await Task.Delay( 200 );
                        Console.WriteLine( $"  [bitte-warten] vor Start: {f.TestZustand()}" );
                        if ( wartefoto != null )
                        {
                            await Task.Delay( 300 );
                            await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, wartefoto ), DispatcherPriority.Background );
                        }
                        // 'warten-ok': wie der Benutzer das Ende abwarten und OK drücken
                        if ( uSchritte.Contains( "warten-ok" ) )
                            _ = Task.Run( async () =>
                            {
                                while ( !await Dispatcher.UIThread.InvokeAsync( () => f.PnlInfo.IsVisible ) ) await Task.Delay( 200 );
                                // Reached once the background task, checking on the UI thread
                                // every 200 ms, sees PnlInfo visible. It logs the final state and
                                // clicks BtnDone on the UI thread. The background task is not
                                // awaited, so the hook returns right after the photo.
                                await Dispatcher.UIThread.InvokeAsync( () =>
                                {
                                    Console.WriteLine( $"  [bitte-warten] Ende: {f.TestZustand()}" );
                                    f.BtnDone.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) );
                                } );
                            } );
                    };

                    // Ablauf is shared by the five procedures below. name labels the log lines,
                    // zustand yields the state text, and fenster is a function called at each use,
                    // so each step reads the window anew.
                    async Task Ablauf( string name, Func<string> zustand, Func<Window> fenster )
                    {
                        await Task.Delay( 300 );
                        foreach ( var c in uSchritte )
                        {
                            // Steps: zustand, foto, ip (fills the first text box in the window),
                            // warte ms, knopf, geraet, haken and antwort; others are ignored.
                            var t = c.Split( ' ', 2 );
                            switch ( t[ 0 ] )
                            {
                                case "zustand": Console.WriteLine( $"  [{name}] {zustand()}" ); break;
                                case "foto":
                                    await Task.Delay( 400 );
                                    await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( fenster(), t[ 1 ] ), DispatcherPriority.Background );
                                    break;
                                // Eingabe und Knöpfe wie der Benutzer: IP-Feld, Knopf nach Text oder Tooltip,
                                // Gerät n der Liste, Haken nach Text
                                case "ip": fenster().GetLogicalDescendants().OfType<TextBox>().First().Text = t[ 1 ]; break;
                                case "warte": await Task.Delay( int.Parse( t[ 1 ] ) ); break;
                                case "knopf":
                                case "geraet":
                                    // "knopf Text" takes the first button that contains a
                                    // TextBlock with exactly that text or has that string tooltip.
                                    // "geraet n" takes the n-th button (0-based) whose Tag is a
                                    // TaltanorModule. ElementAtOrDefault yields null when no such
                                    // button exists.
                                    var knopf = fenster().GetLogicalDescendants().OfType<Button>().Where( b => t[ 0 ] == "geraet"
                                        ? b.Tag is ObsaTra.Model.Components.TaltanorModule
                                        : b.GetLogicalDescendants().OfType<TextBlock>().Any( x => x.Text == t[ 1 ] ) || ToolTip.GetTip( b ) as string == t[ 1 ] )
                                        .ElementAtOrDefault( t[ 0 ] == "geraet" ? int.Parse( t[ 1 ] ) : 0 );
                                    Console.WriteLine( $"  [{name}] {t[ 0 ]} {t[ 1 ]}: {( knopf == null ? "nicht gefunden" : knopf.IsEffectivelyEnabled ? "gedrückt" : "grau" )}" );
                                    // Only an enabled button is clicked; a disabled one is logged
                                    // as "grau" and left alone. 300 ms follow in both cases.
                                    if ( knopf?.IsEffectivelyEnabled == true ) knopf.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) );
                                    await Task.Delay( 300 );
                                    break;
                                // Checks the first check box whose content is exactly that string;
                                // First throws when none matches.
                                case "haken": fenster().GetLogicalDescendants().OfType<CheckBox>().First( x => x.Content as string == t[ 1 ] ).IsChecked = true; break;
                                case "antwort": Dialog.FesteAntwort = Enum.Parse<DialogErgebnis>( t[ 1 ] ); break;
                            }
                        }
                    }

                    switch ( teile[ 0 ] )
                    {
                        case "upload":
                            UcUpload.Automatik = f => Ablauf( "upload", f.TestZustand, () => f.Fenster );
                            break;
                        case "download":
                            UcDownload.Automatik = f => Ablauf( "download", f.TestZustand, () => f.Fenster );
                            break;
                        case "systemdateien":
                            // 'ordner pfad': der Ordner der Sicherung vor dem Ersetzen, statt des Ordnerdialogs
                            var sicherung = uSchritte.FirstOrDefault( x => x.StartsWith( "ordner " ) )?[ 7.. ];
                            // For systemdateien the folder dialog is replaced, before Ablauf
                            // starts, by a delegate that returns the path from the "ordner" step;
                            // without that step the normal dialog remains.
                            UcTaltanorSystemFiles.Automatik = f =>
                            {
                                if ( sicherung != null ) f.OrdnerWaehlen = _ => Task.FromResult( sicherung );
                                return Ablauf( "systemdateien", f.TestZustand, () => f.Fenster );
                            };
                            break;
                        case "sync":
                            // The changed flags are set with the current local time when this step
                            // runs, before the sync window opens, so the sync sees changes on the
                            // PC side, the device side or both.
                            if ( uSchritte.Contains( "pc-geaendert" ) )
                                DataLoaderFactory.Instance.TaltanorComposite.SetConfigChanged( true, DateTime.Now );
                            if ( uSchritte.Contains( "geraet-geaendert" ) )
                                DataLoaderFactory.Instance.TaltanorComposite.SetObsatraChanged( true, DateTime.Now );
                            SynchronisationForm.Automatik = f => Ablauf( "sync", f.TestZustand, () => f.Fenster );
                            break;
                        case "auswahl":
                            FrmSelectObsatra.Automatik = f => Ablauf( "auswahl", f.TestZustand, () => f.Fenster );
                            break;
                    }
                    // For an unknown procedure no window hook is stored, yet the message is still
                    // printed.
                    Console.WriteLine( "uebertragung: Schritte gesetzt für " + teile[ 0 ] );
                    break;
                }

            case "bitte-warten": // parameter: Auftrag:Text, danach weitere Schritte
                {
                    var schritte = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The first item must be "Auftrag:Text", for example
                    // "UPLOAD_DATA:datei.bin;zustand;ok". The remaining items are steps run while
                    // the form is showing.
                    var uebertragung = schritte[ 0 ].Split( ':', 2 );
                    // The job name must be an exact PleaseWaitJob member, as Enum.Parse<T> is
                    // case-sensitive here.
                    var auftrag = Enum.Parse<PleaseWaitJob>( uebertragung[ 0 ] );
                    var form = new PleaseWaitForm( auftrag );
                    var text = uebertragung.Length > 1 ? uebertragung[ 1 ] : "";
                    switch ( auftrag )
                    {
                        case PleaseWaitJob.UPLOAD_DATA: form.SetUploadObsatraParm( text ); break;
                        case PleaseWaitJob.DOWNLOAD_DATA: form.SetDownloadDataParm( text ); break;
                        // For an update upload the same text is passed as the file and, with
                        // ".md5" appended, as the second file name; the other arguments are fixed.
                        case PleaseWaitJob.UPLOAD_OBSATRA_UPDATE: form.SetAutoUpdateParm( false, text, text + ".md5", "", 1, false ); break;
                        // Any other job only logs a message and returns, which also skips the
                        // final 50 ms pause.
                        default: Console.WriteLine( "bitte-warten: Auftrag im Test nicht erlaubt (Netz)" ); return;
                    }
                    // Replaces any earlier please-wait hook; this one only prints the state 200 ms
                    // after it runs.
                    PleaseWaitForm.Automatik = async f =>
                    {
                        await Task.Delay( 200 );
                        Console.WriteLine( $"  [bitte-warten] vor Start: {f.TestZustand()}" );
                    };
                    // ZeigeAsync is started but not awaited yet. After 1200 ms the remaining steps
                    // act on the running form, and only then is its result awaited.
                    var lauf = form.ZeigeAsync();
                    await Task.Delay( 1200 );
                    foreach ( var c in schritte.Skip( 1 ) )
                    {
                        var t = c.Split( ' ', 2 );
                        switch ( t[ 0 ] )
                        {
                            case "zustand": Console.WriteLine( "  [bitte-warten] " + form.TestZustand() ); break;
                            // foto waits 300 ms and photographs form.Fenster on the UI thread at
                            // Background priority.
                            case "foto": await Task.Delay( 300 ); await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( form.Fenster, t[ 1 ] ), DispatcherPriority.Background ); break;
                            case "ok": form.BtnDone.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                        }
                    }
                    // Waits for the form to finish, for example after the ok step clicked BtnDone,
                    // and logs its result.
                    var frm = await lauf;
                    Console.WriteLine( $"bitte-warten: Ergebnis {frm}" );
                    break;
                }

            case "assistent":
                {
                    var asx = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The assistant hook gets the form f; steps are zustand, antwort, weiter,
                    // zurueck, knopf, reiter, speichern, foto and schliessen.
                    FrmAssitence.Automatik = async f =>
                    {
                        foreach ( var c in asx )
                        {
                            // Split(' ', 3): "antwort 2 Ja bitte" passes 2 and "Ja bitte" to
                            // TestAntwort, keeping the spaces in the answer; without a third part
                            // the answer is "".
                            var t = c.Split( ' ', 3 );
                            switch ( t[ 0 ] )
                            {
                                case "zustand": Console.WriteLine( "  [assistent] " + f.TestZustand() ); break;
                                case "antwort": f.TestAntwort( int.Parse( t[ 1 ] ), t.Length > 2 ? t[ 2 ] : "" ); break;
                                case "weiter": await f.Weiter(); break;
                                case "zurueck": f.Zurueck(); break;
                                case "knopf": f.TestKnopf( int.Parse( t[ 1 ] ) ); break;
                                // reiter switches to tab n and waits 200 ms before the next step.
                                case "reiter": f.Reiter( int.Parse( t[ 1 ] ) ); await Task.Delay( 200 ); break;
                                case "speichern": await f.Speichern(); break;
                                case "foto":
                                    await Task.Delay( 400 );
                                    await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f, t[ 1 ] ), DispatcherPriority.Background );
                                    break;
                                case "schliessen": f.Close(); break;
                            }
                        }
                    };
                    Console.WriteLine( "assistent: Schritte gesetzt" );
                    break;
                }

            case "admintree":
                {
                    var at = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The admin tree hook gets the window, the grid and the save and cancel
                    // buttons; only zustand, foto and abbrechen are handled, so a speichern step
                    // does nothing.
                    FrmAdminTree.Automatik = async ( fenster, grid, speichern, abbrechen ) =>
                    {
                        foreach ( var c in at )
                        {
                            var t = c.Split( ' ', 2 );
                            if ( t[ 0 ] == "zustand" )
                            {
                                // ItemsSource is cast to BaumBerechtigung rows; each row prints
                                // its menu entry, its level value and "x" or "-" for ShowAnyway.
                                var zeilen = grid.ItemsSource.Cast<BaumBerechtigung>().ToList();
                                Console.WriteLine( $"admintree: {zeilen.Count} Zeilen, Spalten {string.Join( "|", grid.Columns.Select( spalte => spalte.Header ) )}" );
                                foreach ( var z in zeilen )
                                    Console.WriteLine( $"  [{z.MenueEntry}] {z.Stufe.Value} {( z.ShowAnyway ? "x" : "-" )}" );
                            }
                            else if ( t[ 0 ] == "foto" )
                            {
                                await Task.Delay( 400 );
                                await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( fenster, t[ 1 ] ), DispatcherPriority.Background );
                            }
                            else if ( t[ 0 ] == "abbrechen" )
                                abbrechen.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) );
                        }
                    };
                    Console.WriteLine( "admintree: Schritte gesetzt" );
                    break;
                }

            case "cannode":
                {
                    var cn = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    FrmCanNodeObjects.Automatik = async ( fenster, stufe, grid, speichern ) =>
                    {
                        foreach ( var c in cn )
                        {
                            // Split(' ') at every space: "stufe 2" selects level index 2, and
                            // "foto pfad" needs a path without spaces.
                            var t = c.Split( ' ' );
                            switch ( t[ 0 ] )
                            {
                                case "zustand":
                                    // Prints the window title, the selected level and the grid's
                                    // row count, 0 when there is no ItemsSource.
                                    Console.WriteLine( $"  [cannode] {fenster.Title} Stufe '{stufe.SelectedItem}' {grid.ItemsSource?.Cast<object>().Count() ?? 0} Zeilen" );
                                    break;
                                case "stufe": stufe.SelectedIndex = int.Parse( t[ 1 ] ); break;
                                case "foto":
                                    await Task.Delay( 400 );
                                    await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( fenster, t[ 1 ] ), DispatcherPriority.Background );
                                    break;
                                case "speichern": speichern.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                                case "abbrechen":
                                    fenster.Close();
                                    break;
                            }
                        }
                    };
                    Console.WriteLine( "cannode: Schritte gesetzt" );
                    break;
                }

            case "tastenlayout":
                {
                    var tl = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The key layout hook only knows foto and schliessen; other steps are ignored.
                    FrmProdukttastenLayout.Automatik = async fenster =>
                    {
                        foreach ( var c in tl )
                        {
                            var t = c.Split( ' ', 2 );
                            if ( t[ 0 ] == "foto" )
                            {
                                await Task.Delay( 400 );
                                await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( fenster, t[ 1 ] ), DispatcherPriority.Background );
                            }
                            else if ( t[ 0 ] == "schliessen" )
                                fenster.Close();
                        }
                    };
                    Console.WriteLine( "tastenlayout: Schritte gesetzt" );
                    break;
                }

            case "ordner": // parameter Pfad oder keiner für Abbrechen
                // An empty value is logged as "(Abbrechen)".
                HauptfensterViewModel.FesterOrdner = wert;
                Console.WriteLine( "ordner: " + ( wert.Length == 0 ? "(Abbrechen)" : wert ) );
                break;

            case "sicherung":
                {
                    var ss = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The save-file hook gets the window, the name box, the list of file check
                    // boxes and the save and cancel buttons.
                    FrmSaveFile.Automatik = async ( fenster, name, haken, speichern, abbrechen ) =>
                    {
                        foreach ( var c in ss )
                        {
                            var t = c.Split( ' ', 3 );
                            switch ( t[ 0 ] )
                            {
                            case "zustand":
                                Console.WriteLine( $"  [sicherung] Titel '{fenster.Title}' Name '{name.Text}' " +
                                    $"Dateien [{string.Join( ", ", haken.Select( h => h.Tag + ( h.IsChecked == true ? " ✓" : "" ) ) )}]" );
                                break;
                            // "name Meine Sicherung 1" sets the text to "Meine Sicherung 1"; a
                            // bare "name" clears the box.
                            case "name": name.Text = t.Length > 1 ? c.Substring( 5 ) : ""; break;
                            // "haken n an" checks box n (0-based); any other third word clears it.
                            case "haken": haken[ int.Parse( t[ 1 ] ) ].IsChecked = t[ 2 ] == "an"; break;
                            case "foto":
                                await Task.Delay( 300 );
                                await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( fenster, t[ 1 ] ), DispatcherPriority.Background );
                                break;
                            case "speichern": speichern.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                            case "abbrechen": abbrechen.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                            }
                        }
                    };
                    Console.WriteLine( "sicherung: Schritte gesetzt" );
                    break;
                }

            case "zwischenstand":
                {
                    var ss = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The restart hook gets the window, the configuration list, the state list and
                    // the open button.
                    RestartForm.Automatik = async ( fenster, konfig, stand, knopf ) =>
                    {
                        foreach ( var c in ss )
                        {
                            var t = c.Split( ' ', 2 );
                            switch ( t[ 0 ] )
                            {
                                case "zustand":
                                    // Prints the configuration count, the selected configuration
                                    // and all entries of the state list.
                                    var kz = ( konfig.ItemsSource?.Cast<object>().ToList() ?? new List<object>() );
                                    Console.WriteLine( $"  [zwischenstand] Titel '{fenster.Title}' Konfigurationen {kz.Count} gewählt '{konfig.SelectedItem}' " +
                                        $"Stände [{string.Join( ", ", ( stand.ItemsSource?.Cast<object>() ) ?? Enumerable.Empty<object>() )}]" );
                                    break;
                                // konfig sets SelectedItem to the string, which only selects an
                                // entry when the items are strings equal to it.
                                case "konfig": konfig.SelectedItem = t[ 1 ]; break;
                                // stand n selects entry n of the state list by index.
                                case "stand": stand.SelectedIndex = int.Parse( t[ 1 ] ); break;
                                case "foto":
                                    await Task.Delay( 300 );
                                    await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( fenster, t[ 1 ] ), DispatcherPriority.Background );
                                    break;
                                case "oeffnen": knopf.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                                case "abbrechen": fenster.Close(); break;
                            }
                        }
                    };
                    Console.WriteLine( "zwischenstand: Schritte gesetzt" );
                    break;
                }

            case "app-geraet": // keins, online oder offline, danach name, version und datamaster
            {
                // The first item decides: "keins", "online" or anything else for offline. The
                // following items are "name Text", "version a.b.c" and "datamaster".
                var app = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                // ??= creates the PWA connection only when none exists yet and reuses it
                // otherwise.
                var verb = ( PwaVerbindung.Verbindung ??= new PwaConnection() );
                PwaDevice geraet = null;
                // With "keins", geraet stays null, and the connection's device is cleared below.
                if ( app[ 0 ] != "keins" )
                {
                    // A fixed sample device. DeviceIsOnline is true and LastOnlineTimestamp 1 only
                    // for "online", otherwise false and null.
                    geraet = new PwaDevice() { Id = 4711, Name = "Testgerät", SerialNumber = 123456, HwPlattform = "SSA21U", SoftwareVersionMajor = 66,
                        SoftwareVersionVariant = 0, SoftwareVersionMinor = 0, DeviceIsOnline = app[ 0 ] == "online", LastOnlineTimestamp = app[ 0 ] == "online" ? 1 : null };
                    foreach ( var t in app.Skip( 1 ) )
                    {
                        // Separate ifs rather than else, so each item is checked against all three
                        // forms; an item matching none is ignored.
                        if ( t.StartsWith( "name " ) ) geraet.Name = t.Substring( 5 );
                        if ( t.StartsWith( "version " ) )
                        {
                            // "version 66.1.2" sets major 66, variant 1 and minor 2; the text
                            // needs three '.'-separated integers.
                            var teile = t.Substring( 8 ).Split( '.' );
                            geraet.SoftwareVersionMajor = int.Parse( teile[ 0 ] );
                            geraet.SoftwareVersionVariant = int.Parse( teile[ 1 ] );
                            geraet.SoftwareVersionMinor = int.Parse( teile[ 2 ] );
                        }
                        if ( t == "datamaster" ) geraet.InterconnectionType = 3;
                    }
                }
                // The device is set through reflection on the property named "PwaDevice" of
                // PwaConnection.
                typeof( PwaConnection ).GetProperty( "PwaDevice" ).SetValue( verb, geraet );
                // PwaVerbindungGeaendert is called before the bar's visibility, text and colour
                // are read, so the log shows the state for the new device.
                vm.PwaVerbindungGeaendert();
                Console.WriteLine( $"app-geraet: Leiste {( vm.PwaLeisteSichtbar ? "sichtbar" : "unsichtbar" )}, '{vm.PwaLeisteText}', Farbe {vm.PwaLeisteFarbe}" );
                break;
            }

            case "app-daten": // leer: keine Betreiber, sonst zwei Betreiber mit drei Standorten
            {
                var job = ( PwaVerbindung.Verbindung ??= new PwaConnection() );
                // The operator list is cleared on every call, so repeated steps do not add to each
                // other, and "leer" ends with no operators.
                job.PwaOperators.Clear();
                // Any value other than "leer" builds the fixed sample: two operators with three
                // locations in total and four devices, built through GeraeteTest.
                if ( wert != "leer" )
                {
                    var kca = new PwaLocation() { Id = 11, Name = "Mensa Nord", Street = "Hauptstr. 1", Postalcode = "93049", City = "Regensburg", CountryIso2 = "DE",
                        Devices = new() { GeraeteTest(101, "Theke links", true, 210001, "SSA21"), GeraeteTest(102, "Theke rechts", false, 210002, "SSA21") } };
                    var keg = new PwaLocation() { Id = 12, Name = "Café Süd", Street = "Ringweg 5", Postalcode = "93051", City = "Regensburg", CountryIso2 = "DE",
                        Devices = new() { GeraeteTest(103, "Bar", true, 160003, "SSA16") } };
                    var key = new PwaLocation() { Id = 21, Name = "Festhalle", Street = "Am Platz 2", Postalcode = "80331", City = "München", CountryIso2 = "DE",
                        Devices = new() { GeraeteTest(201, "Schank 1", false, 210004, "SSA21") } };
                    job.PwaOperators.Add( new PwaOperator() { Id = 1, Name = "Studentenwerk", City = "Regensburg", CountryIso2 = "DE", Locations = new() { kca, keg } } );
                    job.PwaOperators.Add( new PwaOperator() { Id = 2, Name = "Festwirt GmbH", City = "München", CountryIso2 = "DE", Locations = new() { key } } );
                }
                Console.WriteLine( $"app-daten: {job.PwaOperators.Count} Betreiber" );
                break;
            }

            case "anlagewahl":
            {
                var aw = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                // The hook waits 300 ms before its first step; unknown steps are ignored.
                FrmPwaSelectObsatra.Automatik = async f =>
                {
                    await Task.Delay( 300 );
                    foreach ( var c in aw )
                    {
                        var t = c.Split( ' ', 2 );
                        switch ( t[ 0 ] )
                        {
                            case "zustand": Console.WriteLine( "  [anlagewahl] " + f.Zustand() ); break;
                            case "foto": await Task.Delay( 400 ); await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, t[ 1 ] ), DispatcherPriority.Background ); break;
                            case "zeile": f.WaehleZeile( int.Parse( t[ 1 ] ) ); break;
                            case "waehlen": f.BtnSelect_Click(); await Task.Delay( 100 ); break;
                            // filter sets the text or, without a value, clears it, then waits 50
                            // ms.
                            case "filter": f.TxtFilter.Text = t.Length > 1 ? t[ 1 ] : ""; await Task.Delay( 50 ); break;
                            // online sets IsChecked and then raises Click so that the click
                            // handler runs as well.
                            case "online": f.ChkbxOnline.IsChecked = t[ 1 ] == "an"; f.ChkbxOnline.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                            case "betreiber": f.RdbtnOperator.IsChecked = true; break;
                            case "standort": f.RdbtnLocation.IsChecked = true; break;
                            case "anlage": f.RdbtnDevice.IsChecked = true; break;
                            // The two haken steps only clear their check boxes; there is no step
                            // to check them again.
                            case "haken-betreiber": f.ChkbxOperator.IsChecked = false; break;
                            case "haken-standort": f.ChkbxLocation.IsChecked = false; break;
                            case "aktualisieren": f.BtnRefresh_Click(); break;
                            case "abbrechen": f.BtnCancel_Click(); break;
                        }
                    }
                };
                Console.WriteLine( "anlagewahl: Schritte gesetzt" );
                break;
            }

            case "app-backups":
            {
                var verbindung = ( PwaVerbindung.Verbindung ??= new PwaConnection() );
                // The file list is cleared first; then n backups are added followed by one file of
                // another type, n + 1 entries in all.
                verbindung.PwaFileInfos.Clear();
                var anzahl = int.Parse( wert );
                // Example wert "2": FileIds 501 and 502, names "Konfig_1.66.taltanor" and
                // "Konfig_2.66.taltanor", created one and two days before now as Unix seconds cast
                // to int.
                for ( int i = 1; i <= anzahl; ++i )
                    verbindung.PwaFileInfos.Add( new PwaFileInfo( FileType.CONFIGURATION_BACKUP ) {
                        FileId = 500 + i, FileName = "Konfig_" + i + ".66.taltanor",
                        Created = (int)DateTimeOffset.UtcNow.AddDays( -i ).ToUnixTimeSeconds() } );
                // The extra file has FileId 999, type TEMP_SSA_LOGS and Created 0.
                verbindung.PwaFileInfos.Add( new PwaFileInfo( FileType.TEMP_SSA_LOGS ) {
                    FileId = 999, FileName = "logs.zip", Created = 0 } );
                Console.WriteLine( "app-backups: " + anzahl + " Backups + 1 andere Datei" );
                break;
            }

            case "app-testdatei": // parameter: Pfad für den Download-Knopf, leer für keinen Pfad (Abbrechen)
                // An empty value stores null; otherwise the path is made absolute against the
                // current working directory.
                FrmPwaWorkWithDevice.TestDownloadDatei = wert == "" ? null : Path.GetFullPath( wert );
                Console.WriteLine( "app-testdatei: " + FrmPwaWorkWithDevice.TestDownloadDatei );
                break;

            case "geraetearbeit":
            {
                var gw = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                // The device-work hook waits 300 ms and then runs the steps; unknown steps are
                // ignored.
                FrmPwaWorkWithDevice.Automatik = async f =>
                {
                    await Task.Delay( 300 );
                    foreach ( var c in gw )
                    {
                        var t = c.Split( ' ', 2 );
                        switch ( t[ 0 ] )
                        {
                            case "zustand": Console.WriteLine( "  [geraetearbeit] " + f.Zustand() ); break;
                            case "foto": await Task.Delay( 400 ); await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, t[ 1 ] ), DispatcherPriority.Background ); break;
                            case "wartefoto":
                            {
                                // "wartefoto konfig a.png" starts fetching the configuration and
                                // any other first word opens a backup; the task is started without
                                // awaiting, so the waiting panel can be photographed.
                                var lauf = t[ 1 ].StartsWith( "konfig" ) ? f.BtnGetSsaConfig_ClickAsync() : f.BtnOpenBackup_ClickAsync();
                                // Waits at most 50 × 100 ms = 5 s for the waiting panel; after
                                // that the script goes on even if the panel never appeared.
                                for ( int w = 0; w < 50 && !f.PnlPwaWaiting.IsVisible; ++w )
                                    await Task.Delay( 100 );
                                await Task.Delay( 300 );
                                Console.WriteLine( "  [geraetearbeit] während: " + f.Zustand() );
                                // The path is the second word of t[1], so "konfig a.png"
                                // photographs to "a.png"; t[1] must contain a space.
                                await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, t[ 1 ].Split( ' ', 2 )[ 1 ] ), DispatcherPriority.Background );
                                // Only after the photo is the started action awaited, so the next
                                // step starts after it has finished.
                                await lauf;
                                break;
                            }
                            case "abbrechen-warten":
                            {
                                // Starts opening a backup, waits 600 ms, calls AbbrechenWarten and
                                // then waits for the action to end.
                                var lauf2 = f.BtnOpenBackup_ClickAsync();
                                await Task.Delay( 600 );
                                f.AbbrechenWarten();
                                await lauf2;
                                break;
                            }
                            case "upload": await f.BtnPwaUpload_ClickAsync(); break;
                            case "fernsteuerung": await f.BtnOpenTunnel_ClickAsync(); break;
                            case "logs": await f.BtnDownloadSsaLogFiles_ClickAsync(); break;
                            case "aufgaben": await f.BtnTaskList_ClickAsync(); break;
                            case "firmware": await f.BtnSsaFirmwareUpdate_ClickAsync(); break;
                            case "sonder": await f.BtnAppSpecialFunctions_ClickAsync(); break;
                            // wahl, antwort and eingabe store the value for the next dialog raised
                            // by a later step in this list.
                            case "wahl": Dialog.FesteAuswahl = int.Parse( t[ 1 ] ); break;
                            case "antwort": Dialog.FesteAntwort = Enum.Parse<DialogErgebnis>( t[ 1 ] ); break;
                            case "eingabe": Dialog.FesteEingabe = t[ 1 ]; break;
                            case "meldung": Console.WriteLine( "  [geraetearbeit] letzte Meldung: " + Dialog.LetzterText ); break;
                            case "backup": await f.BtnOpenBackup_ClickAsync(); break;
                            case "konfig": await f.BtnGetSsaConfig_ClickAsync(); break;
                            case "trennen": f.BtnCloseConnection_Click(); break;
                            case "schliessen": f.Fenster.Close(); break;
                        }
                    }
                };
                Console.WriteLine( "geraetearbeit: Schritte gesetzt" );
                break;
            }

            case "app-aufgaben": // wert: Anzahl der Aufgaben
            {
                // The list in FrmPwaWorkWithDevice.TestAufgaben is cleared and then refilled.
                var tl = FrmPwaWorkWithDevice.TestAufgaben;
                tl.Clear();
                tl.Add( new PwaTask() { Task = "set_taskinterval", TaskDetail1 = "60" } );
                // Besides the interval task, n firmware tasks: "2" gives three entries, the i-th
                // due i hours from now and expiring 20 minutes later, as Unix seconds.
                for ( int i = 1; i <= int.Parse( wert ); ++i )
                    tl.Add( new PwaTask() { Task = "firmware_update", TaskDetail1 = "ssa_11.66." + i + ".tar",
                        ScheduledTs = DateTimeOffset.UtcNow.AddHours( i ).ToUnixTimeSeconds(),
                        ExpireTs = DateTimeOffset.UtcNow.AddHours( i ).AddMinutes( 20 ).ToUnixTimeSeconds() } );
                Console.WriteLine( "app-aufgaben: " + tl.Count );
                break;
            }

            case "app-updates":
                FrmPwaWorkWithDevice.TestUpdates.Clear();
                // '|'-separated update names; empty parts are dropped.
                FrmPwaWorkWithDevice.TestUpdates.AddRange( wert.Split( '|', StringSplitOptions.RemoveEmptyEntries ) );
                Console.WriteLine( "app-updates: " + string.Join( ", ", FrmPwaWorkWithDevice.TestUpdates ) );
                break;

            case "sonderfunktionen":
                {
                    var schritte = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The special-functions hook waits 300 ms and then runs the steps; unknown
                    // steps are ignored.
                    FrmPwaCrtTaskDeleteAndReset.Automatik = async f =>
                    {
                        await Task.Delay( 300 );
                        foreach ( var c in schritte )
                        {
                            var t = c.Split( ' ', 2 );
                            switch ( t[ 0 ] )
                            {
                                case "zustand": Console.WriteLine( "  [sonderfunktionen] " + f.Zustand() ); break;
                                case "foto": await Task.Delay( 400 ); await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, t[ 1 ] ), DispatcherPriority.Background ); break;
                                case "restart": await f.BtnRestartObsatra_ClickAsync(); break;
                                // "loesch n" clicks delete button n (0-based) and then waits 1500
                                // ms.
                                case "loesch": f.LoeschKnoepfe[ int.Parse( t[ 1 ] ) ].RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); await Task.Delay( 1500 ); break;
                                case "wahl": Dialog.FesteAuswahl = int.Parse( t[ 1 ] ); break;
                                case "ausfuehren": f.BtnSave.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                                case "abbrechen": f.BtnCancel.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                            }
                        }
                    };
                    Console.WriteLine( "sonderfunktionen: Schritte gesetzt" );
                    break;
                }

            case "backupwahl":
                {
                    var bw = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The backup-selection hook: zeile n selects a row, uebernehmen and abbrechen
                    // click their buttons.
                    FrmPwaDownload.Automatik = async f =>
                    {
                        await Task.Delay( 300 );
                        foreach ( var c in bw )
                        {
                            var t = c.Split( ' ', 2 );
                            switch ( t[ 0 ] )
                            {
                                case "zustand": Console.WriteLine( "  [backupwahl] " + f.Zustand() ); break;
                                case "foto": await Task.Delay( 400 ); await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, t[ 1 ] ), DispatcherPriority.Background ); break;
                                case "zeile": f.WaehleZeile( int.Parse( t[ 1 ] ) ); break;
                                case "uebernehmen": f.BtnSave.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                                case "abbrechen": f.BtnCancel.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                            }
                        }
                    };
                    Console.WriteLine( "backupwahl: Schritte gesetzt" );
                    break;
                }

            case "aufgabe":
                {
                    var ag = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // Enqueue adds this script to FrmPwaCrtTask.Automatiken instead of replacing a
                    // hook, so several aufgabe steps line up one step list each.
                    FrmPwaCrtTask.Automatiken.Enqueue( async f =>
                    {
                        await Task.Delay( 300 );
                        foreach ( var c in ag )
                        {
                            var t = c.Split( ' ', 2 );
                            switch ( t[ 0 ] )
                            {
                                case "zustand": Console.WriteLine( "  [aufgabe] " + f.Zustand() ); break;
                                case "foto": await Task.Delay( 400 ); await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, t[ 1 ] ), DispatcherPriority.Background ); break;
                                case "ausfuehren": f.BtnSave_Click(); break;
                                case "loeschen": f.BtnDelete.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                                case "abbrechen": f.BtnCancel_Click(); break;
                                case "knopf":
                                    // "knopf vnc", "knopf slave" and "knopf port" pick those
                                    // buttons; any other value clicks the web-interface button.
                                    switch( t[ 1 ] )
                                    {
                                        case "vnc": f.BtnOpenVNC.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                                        case "slave": f.BtnOpenSlaveVNC.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                                        case "port": f.BtnOpenCustomPort.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                                        default: f.BtnOpenWebInterface.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                                    }
                                    break;
                            }
                        }
                    } );
                    Console.WriteLine( "aufgabe: Schritte gesetzt" );
                    break;
                }

            case "vm-rufe": // parameter: methode oder methode:arg1,arg2; mit Punkt im Maskenwechsel: vm.Einstellungen.Methode
                {
                    // "Einstellungen.Laden:1" walks from vm to vm.Einstellungen and calls Laden
                    // there with "1" converted to its parameter type. Without '.', the method is
                    // looked up on vm itself.
                    var mod = wert.Split( ':', 2 );
                    var neu = mod[ 0 ].Split( '.' );
                    object objekt = vm;
                    // Each segment except the last is read as a public property; when one is
                    // missing or null, objekt becomes null and the method is reported as not
                    // found.
                    for ( int pos = 0; pos < neu.Length - 1 && objekt != null; ++pos )
                        objekt = objekt.GetType().GetProperty( neu[ pos ] )?.GetValue( objekt );
                    var m = objekt?.GetType().GetMethod( neu[ neu.Length - 1 ] );
                    if ( m == null ) { Console.Error.WriteLine( "Methode nicht gefunden: " + mod[0] ); break; }
                    object[] args = null;
                    if ( mod.Length > 1 )
                    {
                        var roh = mod[ 1 ].Split( ',' );
                        // Arguments as in rufe: converted by position with InvariantCulture;
                        // missing pieces throw, extra pieces are ignored.
                        args = m.GetParameters().Select( ( p, i ) => Convert.ChangeType( roh[ i ], p.ParameterType, CultureInfo.InvariantCulture ) ).ToArray();
                    }
                    var ergebnis = m.Invoke( objekt, args );
                    // A returned Task is awaited, but unlike rufe a Task<string> is not unwrapped;
                    // only a plain string return value is appended to the log.
                    if ( ergebnis is Task t )
                        await t;
                    // The last dialog text is cut to 160 characters followed by "…", and its line
                    // breaks are replaced with " / ".
                    Console.WriteLine( $"vm-rufe {wert}: DatenGeladen={vm.DatenGeladen} Begrüßung={vm.BegruessungSichtbar}"
                        + ( ergebnis is string s ? " → " + s : "" ) + ( Dialog.LetzterText is string dt ? " letzter Dialog '" + ( dt.Length > 160 ? dt.Substring( 0, 160 ) + "…" : dt ).Replace( Environment.NewLine, " / " ) + "'" : "" ) );
                    break;
                }

            case "auswahl": // parameter: Auswahlnummern, mit Komma getrennt
                {
                    var werte = wert.Split( ',' );
                    // "2,0,1" stores 2 as FesteAuswahl and [2, 0, 1] as FesteAuswahlListe; a piece
                    // that is not a number throws FormatException.
                    var auswahl = werte.Select( int.Parse ).ToArray();
                    FrmSelectSmartProduct.FesteAuswahl = auswahl[ 0 ];
                    FrmSelectSmartProduct.FesteAuswahlListe = auswahl;
                    break;
                }

            case "artikelwahl":
                {
                    // One list of steps for each chooser that opens next, separated by '|'.
                    var laeufe = new Queue<string>( wert.Split( '|' ) );
                    // naechste is declared with null first so that the lambda can refer to itself
                    // when it puts itself back into the hook.
                    Func<FrmSelectArticle, Task> naechste = null;
                    naechste = async f =>
                    {
                        // Each invocation takes the next run from the queue. While runs remain,
                        // the lambda stores itself in FrmSelectArticle.Automatik again, so the
                        // next chooser gets the next list, e.g. "zeile 0;waehlen|abbrechen" serves
                        // two choosers.
                        var awSchritte = laeufe.Dequeue().Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                        if ( laeufe.Count > 0 )
                            FrmSelectArticle.Automatik = naechste;
                        foreach ( var c in awSchritte )
                        {
                            var t = c.Split( ' ', 2 );
                            // The steps work on the chooser: zeile n, filter text, reiter n,
                            // unbenutzt an/aus, waehlen (its Select/Save button), abbrechen; any
                            // other step runs on the article mask of its new-article tab.
                            switch ( t[ 0 ] )
                            {
                                case "zustand": Console.WriteLine( "  [artikelwahl] " + f.TestZustand() ); break;
                                case "zeile": f.TestZeile( int.Parse( t[ 1 ] ) ); break;
                                case "filter": f.TestFilter( t.Length > 1 ? t[ 1 ] : "" ); break;
                                case "reiter": f.TestReiter( int.Parse( t[ 1 ] ) ); break;
                                case "unbenutzt": f.TestUnbenutzt( t[ 1 ] == "an" ); break;
                                case "waehlen":
                                    // waehlen finds the button by its name btnSave, clicks it,
                                    // logs TestErgebnis and waits 300 ms.
                                    f.FindControl<Button>( "btnSave" )!.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) );
                                    Console.WriteLine( $"  [artikelwahl] waehlen: {f.TestErgebnis}" );
                                    await Task.Delay( 300 );
                                    break;
                                case "abbrechen": f.Close(); break;
                                // The recursion passes f.UcArtikel as popupMaske, so an ordinary
                                // step such as setze or speichern acts on that mask.
                                default: await StarteEinzelneAsync( vm, f.UcArtikel, t[ 0 ], t.Length > 1 ? t[ 1 ] : "" ); break;
                            }
                        }
                    };
                    FrmSelectArticle.Automatik = naechste;
                    break;
                }

            case "tasteneditor":
                {
                    var tkSchritte = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The steps are handed to TkAusfuehren together with the key form when the
                    // hook runs.
                    FrmProductKey.Automatik = f => TkAusfuehren( f, tkSchritte );
                    break;
                }

            case "sscdatei":
                ArtikelBilder.FesteTaltanorDatei = wert;
                break;

            case "sscbilder":
                // "0,2" stores [0, 2]; empty pieces are dropped before parsing.
                FrmSelectImages.FesteAuswahl = wert.Split( ',', StringSplitOptions.RemoveEmptyEntries ).Select( int.Parse ).ToArray();
                break;

            case "bilddatei":
                // ';'-separated file paths, stored in ArtikelBilder.FesteDateien.
                ArtikelBilder.FesteDateien = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries );
                break;

            case "domaene-neu":
                FrmAskNewDomainElement.FesteAuswahl = int.Parse( wert );
                break;

            case "auswahl-haken":
                // Comma-separated numbers; unlike sscbilder, empty pieces are not dropped, and one
                // would fail int.Parse.
                FrmSelectCheckBoxen.FesteAuswahl = wert.Split( ',' ).Select( int.Parse ).ToArray();
                break;

            case "tapline":
                FrmAutoCleaningTapline.FesteEingabe = wert;
                break;

            case "meldungen":
                Console.WriteLine( "meldungen: Kopf '" + vm.KopfBild + "' – " + vm.KopfTooltip?.Replace( "\n", " | " ) );
                break;

            case "kachelklick": // parameter: Nummer der sichtbaren Kachel, dazu strg oder umschalt
                {
                    var teile = wert.Split( ' ', 2 );
                    // Without a tile list the step only logs a message.
                    if ( vm.ButtonMenue == null )
                    {
                        Console.WriteLine( "kachelklick: keine Kachelliste" );
                        break;
                    }
                    // "3 strg" clicks visible tile 3 (0-based) with Ctrl; "3 umschalt" with Shift;
                    // "3" alone with neither.
                    var kachel = vm.ButtonMenue.Sichtbare[ int.Parse( teile[ 0 ] ) ];
                    var gewechselt = await vm.ButtonMenue.AuswaehlenAsync( kachel, false,
                        teile.Length > 1 && teile[ 1 ] == "strg", teile.Length > 1 && teile[ 1 ] == "umschalt" );
                    // 200 ms after the selection before the tile text, whether the view changed
                    // and the dialog text are logged.
                    await Task.Delay( 200 );
                    Console.WriteLine( $"kachelklick {wert}: '{kachel.Text.Trim()}' gewechselt={gewechselt} Dialog='{Dialog.LetzterText?.Replace( "\n", " | " )}'" );
                    break;
                }

            case "markierung":
                {
                    // Waits 200 ms first; the step needs both the tile list and a mask.
                    await Task.Delay( 200 );
                    if ( vm.ButtonMenue == null || vm.Maske == null )
                    {
                        Console.WriteLine( "markierung: keine Kachelliste/Maske" );
                        break;
                    }
                    var menue = vm.ButtonMenue;
                    var aktuelle = vm.Maske;
                    // Prints "index:text" for every marked visible tile, the selected count, the
                    // active tile, the multi-selection lock, the header and the visibility of the
                    // five footer buttons.
                    Console.WriteLine( $"markierung: {menue.AnzahlText}, markiert [" +
                        string.Join( "; ", menue.Sichtbare.Select( ( k, i ) => ( k, i ) ).Where( x => x.k.IstMarkiert ).Select( x => x.i + ":" + x.k.Text.Trim() ) ) + "], " +
                        $"GetSelected={menue.GetSelected().Count}, aktiv '{menue.AktiveKachel?.Text.Trim()}', gesperrt={aktuelle.MehrfachGesperrt}, " +
                        $"Kopf '{vm.KopfText}', Tooltip '{vm.KopfTooltip}', " +
                        $"Fuss: S={aktuelle.SpeichernSichtbar} A={aktuelle.AbbrechenSichtbar} N={aktuelle.NeuSichtbar} D={aktuelle.DuplikatSichtbar} L={aktuelle.LoeschenSichtbar}" );
                    break;
                }

            case "suchtext":
                {
                    if ( vm.ButtonMenue == null )
                    {
                        Console.WriteLine( "suchtext: keine Kachelliste" );
                        break;
                    }
                    // Sets the search text, waits 200 ms and lists the visible tiles as
                    // "index:text", showing the effect of the filter.
                    vm.ButtonMenue.SuchText = wert;
                    await Task.Delay( 200 );
                    Console.WriteLine( $"suchtext '{wert}': sichtbar [" +
                        string.Join( "; ", vm.ButtonMenue.Sichtbare.Select( ( k, i ) => i + ":" + k.Text.Trim() ) ) + "]" );
                    break;
                }

            case "kacheln":
                // Prints the tile count, the active tile and the DBKey the mask shows.
                Console.WriteLine( $"kacheln: {vm.ButtonMenue?.AnzahlText}, aktiv '{vm.ButtonMenue?.AktiveKachel?.Text.Trim()}', Maske zeigt DBKey {vm.Maske?.FormConnector?.DBKey}" );
                break;

            case "gehe": // parameter: Baumpfad
                // Selects the tree node of the path in wert through the view model; nothing is
                // logged.
                vm.SelectBaumpfad( wert );
                break;

            case "spezial":
            {
                // Logs visibility, text and image of the special button before running its
                // command, and the resulting mode and count after it.
                Console.WriteLine( $"spezial: sichtbar={maske.SpezialSichtbar} '{maske.SpezialText}' {maske.SpezialBild}" );
                await maske.SpezialCommand.ExecuteAsync( null );
                Console.WriteLine( $"spezial: fertig, neuanlage={maske.NeuAnlageModus} Anzahl={maske.AnzahlText}" );
                break;
            }

            case "warte": // parameter: Millisekunden
                // Pauses for wert milliseconds.
                await Task.Delay( int.Parse( wert ) );
                break;

            case "updatepruefung":
                // Runs the start-up update check and logs the source, the platform and the last
                // dialog text.
                await ProgrammUpdate.BeimStartAsync( vm );
                Console.WriteLine( $"updatepruefung: Quelle {ProgrammUpdate.Quelle()}, Plattform {ProgrammUpdate.Plattform}, letzte Meldung '{Dialog.LetzterText}'" );
                break;

            case "updatedatei":
                UcBasicSettingsViewModel.FesteUpdateDatei = wert;
                break;

            case "positionstest":
                {
                    // Calls FensterPositionPruefen with three flag combinations on the main window
                    // and logs each result.
                    var haupt = ( Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime ).MainWindow;
                    Task<string> Zeige( bool a, bool b ) => FensterPositionPruefen( haupt, a, b );
                    var d1 = await Zeige( true, true );
                    Console.WriteLine( $"positionstest 1: {d1}" );
                    var d2 = await Zeige( false, true );
                    Console.WriteLine( $"positionstest 2: {d2}" );
                    var d3 = await Zeige( false, false );
                    Console.WriteLine( $"positionstest 3 (fest): {d3}" );
                    // Then the stored window position with Id -4711 is looked up in the config;
                    // when it is missing, the fields print empty.
                    var alt = ObsaTraConfig.Instance.FormPossitions.Find( x => x.Id == -4711 );
                    Console.WriteLine( $"positionstest Speicher: links {alt?.Left} oben {alt?.Top} breit {alt?.Width} hoch {alt?.Height} Zustand {alt?.WindowState}" );
                    break;
                }

            case "haupt-rufe": // parameter method oder method:arg1,arg2 auf dem Hauptfenster
                {
                    var fenster = ( Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime ).MainWindow;
                    // Waits 300 ms before the call and again after it; a returned Task is not
                    // awaited, only a string return value is logged.
                    await Task.Delay( 300 );
                    var teile = wert.Split( ':', 2 );
                    var m = fenster.GetType().GetMethod( teile[ 0 ] );
                    if ( m == null ) { Console.Error.WriteLine( "Methode nicht gefunden: " + teile[ 0 ] ); break; }
                    object[] args = null;
                    if ( teile.Length > 1 )
                    {
                        var roh = teile[ 1 ].Split( ',' );
                        // Arguments as in rufe, converted by position with InvariantCulture.
                        args = m.GetParameters().Select( ( p, i ) => Convert.ChangeType( roh[ i ], p.ParameterType, CultureInfo.InvariantCulture ) ).ToArray();
                    }
                    var ergebnis = m.Invoke( fenster, args );
                    await Task.Delay( 300 );
                    Console.WriteLine( $"haupt-rufe {wert}" + ( ergebnis is string s ? " → " + s : "" ) );
                    break;
                }

            case "fensterbreite": // setzt die Breite des Hauptfensters
            {
                var top = ( Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime ).MainWindow;
                // The window is put into the Normal state before Width is set; after 800 ms its
                // actual bounds are logged.
                top.WindowState = WindowState.Normal;
                top.Width = double.Parse( wert, CultureInfo.InvariantCulture );
                await Task.Delay( 800 );
                Console.WriteLine( $"fensterbreite {wert}: {top.Bounds.Width:0}×{top.Bounds.Height:0}" );
                break;
            }

            case "abgeschnitten": // listet Texte im Maskenplatz, die nicht ganz hineinpassen
            {
                var top = ( Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime ).MainWindow;
                await Task.Delay( 800 );
                // Two rounds of a pause followed by an empty job at ApplicationIdle priority; that
                // job runs only after queued work of higher priority such as layout and rendering,
                // so the measurements below see a settled layout.
                await Dispatcher.UIThread.InvokeAsync( () => { }, DispatcherPriority.ApplicationIdle );
                await Task.Delay( 400 );
                await Dispatcher.UIThread.InvokeAsync( () => { }, DispatcherPriority.ApplicationIdle );
                // The area is the first visual descendant named "maskenPlatz"; the check needs
                // that control to exist.
                var platz = top.GetVisualDescendants().OfType<Control>().FirstOrDefault( c => c.Name == "maskenPlatz" );
                int abgeschnitten = 0, texte = 0;
                foreach ( var tb in platz.GetVisualDescendants().OfType<TextBlock>() )
                {
                    // Hidden and blank texts are skipped, as are texts without width and those
                    // with trimming on, since trimming shortens them on purpose.
                    if ( !tb.IsEffectivelyVisible || string.IsNullOrWhiteSpace( tb.Text ) )
                        continue;
                    if ( tb.Bounds.Width <= 0 || tb.TextTrimming != TextTrimming.None )
                        continue;
                    ++texte;
                    // Measures the whole text without a width limit, using the same font family,
                    // style, weight and size; the stretch is fixed to Normal.
                    var layout = new TextLayout( tb.Text, new Typeface( tb.FontFamily, tb.FontStyle, tb.FontWeight, FontStretch.Normal ), tb.FontSize, null );
                    // The space available is the bounds minus the padding on each side.
                    var breite = tb.Bounds.Width - tb.Padding.Left - tb.Padding.Right;
                    var hoehe = tb.Bounds.Height - tb.Padding.Top - tb.Padding.Bottom;
                    // Width only counts for NoWrap texts, with 0.6 px tolerance. Example: a layout
                    // width of 120.8 in bounds 122 with padding 1 + 1 gives a room of 120; 120.8 >
                    // 120.6, so it counts as too wide.
                    var zuBreit = tb.TextWrapping == TextWrapping.NoWrap && layout.Width > breite + 0.6;
                    // A text is too high when its layout exceeds the room by more than 1 px.
                    var zuHoch = layout.Height > hoehe + 1;
                    // A text also counts as too wide when Aufweiten.RagtHeraus reports more than
                    // 0.6 for it within the area; a null result counts as 0.
                    zuBreit |= Aufweiten.RagtHeraus( tb, platz, out _ ).GetValueOrDefault() > 0.6;
                    // Walks the ancestors up to maskenPlatz and takes the first with an explicit
                    // Height (not NaN) lower than the text's height minus 0.5; such a row cuts the
                    // text off.
                    var zeile = tb.GetVisualAncestors().OfType<Control>().TakeWhile( a => a != platz )
                        .FirstOrDefault( a => !double.IsNaN( a.Height ) && a.Height < layout.Height - 0.5 );
                    if ( !( zuBreit || zuHoch || zeile != null ) )
                        continue;
                    ++abgeschnitten;
                    // The label is the nearest named ancestor that is not part of a template, or
                    // "?".
                    var name = tb.GetVisualAncestors().OfType<Control>()
                        .FirstOrDefault( a => !string.IsNullOrEmpty( a.Name ) && a.TemplatedParent == null )?.Name ?? "?";
                    // Only the first 60 findings are printed, but the count goes on for the
                    // summary line.
                    if ( abgeschnitten <= 60 )
                        Console.WriteLine( $"  abgeschnitten [{name}] '{tb.Text.Trim()}' Bedarf {layout.Width:0}×{layout.Height:0} Platz {breite:0}×{hoehe:0}"
                            + ( zuBreit ? " BREITE" : "" ) + ( zuHoch ? " HÖHE" : "" )
                            + ( zeile == null ? "" : $" ZEILE({zeile.GetType().Name} {zeile.Height:0})" ) );
                }
                if ( platz is ContentControl inhalt )
                {
                    // Ueberstand yields how far the mask extends below and to the right of the
                    // area and why; more than 2 px on either side is logged.
                    var ( unten, rechts, ursache ) = MaskenRollbereich.Ueberstand( inhalt );
                    var rollbereich = inhalt.GetVisualAncestors().OfType<ScrollViewer>().FirstOrDefault();
                    if ( unten > 2 || rechts > 2 )
                        Console.WriteLine( $"  abgeschnitten MASKE ragt über den Platz: unten {unten:0} px, rechts {rechts:0} px: {ursache}" );
                    // A rolling area whose extent is more than 0.5 px larger than its viewport
                    // needs scrolling, and both sizes are logged.
                    if ( rollbereich != null
                        && ( rollbereich.Extent.Height > rollbereich.Viewport.Height + 0.5 || rollbereich.Extent.Width > rollbereich.Viewport.Width + 0.5 ) )
                        Console.WriteLine( $"  bildlauf: Maske {rollbereich.Extent.Width:0}×{rollbereich.Extent.Height:0}, sichtbar {rollbereich.Viewport.Width:0}×{rollbereich.Viewport.Height:0}" );
                }
                Console.WriteLine( $"abgeschnitten: {abgeschnitten} von {texte} Texten" );
                break;
            }

            case "lage": // parameter: Steuerelementname; gibt Lage und Größe aus
            {
                var top = ( Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime ).MainWindow;
                await Task.Delay( 300 );
                // Every control with that exact name is listed, so the step may print several
                // lines or none.
                foreach ( var c in top.GetVisualDescendants().OfType<Control>().Where( x => x.Name == wert ) )
                {
                    // The control's origin translated into window coordinates; the TranslatePoint
                    // result is nullable and is printed as it is.
                    var punkt = c.TranslatePoint( new Point( 0, 0 ), top );
                    Console.WriteLine( $"lage {wert}: {punkt} {c.Bounds.Size} sichtbar={c.IsEffectivelyVisible} Eltern={c.Parent?.GetType().Name} {( c.Parent as Control )?.Bounds.Size}" );
                }
                break;
            }

            case "canobjekte":
                {
                    var cn = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                    // The hook waits 400 ms and splits each step at every space; "haken n an" and
                    // "wert n text" address entry n.
                    FrmCanNodeObjectsParams.Automatik = async f =>
                    {
                        await Task.Delay( 400 );
                        foreach ( var c in cn )
                        {
                            var t = c.Split( ' ' );
                            switch ( t[ 0 ] )
                            {
                                case "zustand": Console.WriteLine( "  [canobjekte] " + f.TestZustand() ); break;
                                case "objekte": Console.WriteLine( "  [canobjekte] Objekte " + f.TestObjekte() ); break;
                                case "haken": f.TestHaken( int.Parse( t[ 1 ] ), t[ 2 ] == "an" ); break;
                                case "wert": f.TestWert( int.Parse( t[ 1 ] ), t[ 2 ] ); break;
                                case "foto":
                                    await Task.Delay( 300 );
                                    await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, t[ 1 ] ), DispatcherPriority.Background );
                                    break;
                                case "speichern": f.Speichern(); break;
                                case "abbrechen": f.Fenster.Close(); break;
                            }
                        }
                    };
                    break;
                }

            case "fokus": // gibt das fokussierte Element, die aktive Kachel und den Knoten aus
            {
                await Task.Delay( 400 );
                var lebenszeit = Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                // The last active window, or the main window when none is active.
                var top = lebenszeit.Windows.LastOrDefault( w => w.IsActive ) ?? lebenszeit.MainWindow;
                Console.WriteLine( $"fokus: {Beschreibe( top.FocusManager?.GetFocusedElement() as Interactive )} (Fenster '{top.Title}', aktive Kachel '{vm.ButtonMenue?.AktiveKachel?.Text?.Trim()}', Knoten '{vm.AusgewaehlterKnoten?.Text}')" );
                break;
            }

            case "fokussiere": // parameter: kachel, baum oder Steuerelementname
            {
                var top = ( Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime ).MainWindow;
                await Task.Delay( 300 );
                bool ok;
                // kachel focuses the button of the active tile, baum the selected tree item, any
                // other value the control found by Tastatur.FokusSetzen; a missing target gives
                // false.
                if ( wert == "kachel" )
                    ok = top.GetVisualDescendants().OfType<Button>().FirstOrDefault( x => x.DataContext is ButtonKachel k && k.IstAktiv )?.Focus() ?? false;
                else if ( wert == "baum" )
                    ok = top.GetVisualDescendants().OfType<TreeViewItem>().FirstOrDefault( x => x.IsSelected )?.Focus() ?? false;
                else ok = Tastatur.FokusSetzen( top, wert );
                Console.WriteLine( $"fokussiere {wert}: {ok}" );
                break;
            }

            case "zaehlervorlage": // der Knopf bei der Zähler-Eingabe, danach wie 'vorlage-aufzeichnen'
                ( maske as UcFlowCounterViewModel ).BtnCrtTemplate();
                Console.WriteLine( "zaehlervorlage: Knopf ausgelöst" );
                break;

            case "vorlage-aufzeichnen":
            {
                var vorlageAuto = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                Func<UcTemplateEdit, object, object, Task> lauf = Nebenlauf<UcTemplateEdit, object, object>( async ( f, _, _ ) =>
                {
                    await Task.Delay( 300 );
                    foreach ( var c in vorlageAuto )
                    {
                        var t = c.Split( ' ', 2 );
                        switch ( t[ 0 ] )
                        {
                            case "zustand": Console.WriteLine( "  [vorlage-aufzeichnen] " + f.TestZustand() ); break;
                            case "neu": f.RdbtnNewTemplate.IsChecked = true; break;
                            case "anhaengen": f.RdbtnAddStep.IsChecked = true; break;
                            case "vorlage": f.CmbxTemplates.SelectedIndex = int.Parse( t[ 1 ] ); break;
                            case "beschreibung": f.EdtDescription.Text = t[ 1 ]; break;
                            // bild first stores the single file in ArtikelBilder.FesteDateien,
                            // then clicks the load button and waits 300 ms.
                            case "bild": ArtikelBilder.FesteDateien = new string[] { t[ 1 ] };
                                f.BtnLoadImage.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); await Task.Delay( 300 ); break;
                            case "foto":
                                await Task.Delay( 400 );
                                await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, t[ 1 ] ), DispatcherPriority.Background );
                                break;
                            // speichern awaits the save and logs whether the window is still
                            // visible and the last dialog text.
                            case "speichern": await f.SpeichernAsync();
                                Console.WriteLine( $"  [vorlage-aufzeichnen] gespeichert, offen={f.Fenster.IsVisible} Dialog='{Dialog.LetzterText?.Replace( "\n", " | " )}'" ); break;
                            case "abbrechen": f.BtnCancel.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) );
                                Console.WriteLine( $"  [vorlage-aufzeichnen] abgebrochen, offen={f.Fenster.IsVisible}" ); break;
                            default: Console.WriteLine( "  [vorlage-aufzeichnen] unbekannt: " + c ); break;
                        }
                    }
                } );
                UcTemplateEdit.Automatik = f => lauf( f, null, null );
                Console.WriteLine( "vorlage-aufzeichnen: Schritte gesetzt" );
                break;
            }

            case "vorlage-abspielen":
            {
                var vorlageAuto = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                UcTemplatePlay.Automatik = async f =>
                {
                    await Task.Delay( 300 );
                    foreach ( var c in vorlageAuto )
                    {
                        var t = c.Split( ' ', 2 );
                        switch ( t[ 0 ] )
                        {
                            case "zustand": Console.WriteLine( "  [vorlage-abspielen] " + f.TestZustand() ); break;
                            case "vorlage": f.CmbxTemplates.SelectedIndex = int.Parse( t[ 1 ] ); break;
                            case "foto":
                                await Task.Delay( 400 );
                                await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, t[ 1 ] ), DispatcherPriority.Background );
                                break;
                            // starten awaits the run and lists the products it created.
                            case "starten": await f.AusfuehrenAsync();
                                Console.WriteLine( $"  [vorlage-abspielen] neu: {f.NewSmartProducts.Count} [{string.Join( ", ", f.NewSmartProducts.Select( p => p.ToString() ) )}]" ); break;
                            case "beenden": f.BtnExit.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                            default: Console.WriteLine( "  [vorlage-abspielen] unbekannt: " + c ); break;
                        }
                    }
                };
                Console.WriteLine( "vorlage-abspielen: Schritte gesetzt" );
                break;
            }

            case "vorlage-leitung":
            {
                var vl = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                UcTemplatePlayTapLayout.Automatik = async f =>
                {
                    await Task.Delay( 300 );
                    foreach ( var c in vl )
                    {
                        var t = c.Split( ' ', 2 );
                        switch ( t[ 0 ] )
                        {
                            case "zustand": Console.WriteLine( "  [vorlage-leitung] " + f.TestZustand() ); break;
                            // typ and vorlage select combo box entries by index; wiederholung and
                            // ventilgruppe set numeric values.
                            case "typ": f.CmbxTemplatesType.SelectedIndex = int.Parse( t[ 1 ] ); break;
                            case "vorlage": f.CmbxTemplatesDescription.SelectedIndex = int.Parse( t[ 1 ] ); break;
                            case "wiederholung": f.EdtRepeat.Value = int.Parse( t[ 1 ] ); break;
                            case "ventilgruppe": f.EdtValveGroup.Value = int.Parse( t[ 1 ] ); break;
                            case "foto":
                                await Task.Delay( 400 );
                                await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, t[ 1 ] ), DispatcherPriority.Background );
                                break;
                            case "ausfuehren": await f.AusfuehrenAsync();
                                Console.WriteLine( $"  [vorlage-leitung] ausgeführt={f.Ausgefuehrt} Dialog='{Dialog.LetzterText?.Replace( "\n", " | " )}'" ); break;
                            case "abbrechen": f.BtnCancel.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                            default: Console.WriteLine( "  [vorlage-leitung] unbekannt: " + c ); break;
                        }
                    }
                };
                Console.WriteLine( "vorlage-leitung: Schritte gesetzt" );
                break;
            }

            case "tastenedit":
            {
                var teSchritte = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                // The key-edit hook prints the window title and state once, then runs the steps; w
                // is "" for steps without a value.
                FrmEditKeys.Automatik = async f =>
                {
                    Console.WriteLine( $"tastenedit: '{f.Title}' {f.Vm.TestZustand()}" );
                    foreach ( var c in teSchritte )
                    {
                        var t = c.Split( ' ', 2 );
                        var w = t.Length > 1 ? t[ 1 ] : "";
                        switch ( t[ 0 ] )
                        {
                            case "foto":
                                await Task.Delay( 500 );
                                await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f, w ), DispatcherPriority.Background );
                                break;
                            case "zustand": Console.WriteLine( "  [tastenedit] " + f.Vm.TestZustand() ); break;
                            // "setze 12 ja Text" passes "12", true and "Text"; only the word "ja"
                            // gives true, and the number and the flag are required.
                            case "setze": var nummer = w.Split( ' ', 3 );
                                Console.WriteLine( "  [tastenedit] setze " + w + ": " + f.Vm.TestSetze( nummer[ 0 ], nummer[ 1 ] == "ja", nummer.Length > 2 ? nummer[ 2 ] : "" ) ); break;
                            // The pause value is parsed with the current culture, unlike the
                            // InvariantCulture parsing in setze.
                            case "pause": f.Vm.NmDebitPermanent = decimal.Parse( w ); break;
                            case "weitere": f.WeitereFilterUmschalten(); break;
                            case "modul": // Haken der Modulzeile n: 'n an'
                                // "modul 2 an" checks module row 2 of the filter and logs the key
                                // count label.
                                var m = w.Split( ' ' ); f.Vm.FilterCanNode.Eintraege[ int.Parse( m[ 0 ] ) ].Checked = m[ 1 ] == "an";
                                Console.WriteLine( "  [tastenedit] " + f.Vm.LblCountKeys ); break;
                            // speichern awaits the save and logs whether the window is still
                            // visible and the dialog text without line breaks.
                            case "speichern": await f.SpeichernAsync();
                                Console.WriteLine( $"  [tastenedit] speichern: offen={f.IsVisible} Dialog='{Dialog.LetzterText?.Replace( "\n", " | " ).Replace( "\r", "" )}'" ); break;
                            case "abbrechen": f.Close(); break;
                            default: Console.WriteLine( "  [tastenedit] unbekannt: " + c ); break;
                        }
                    }
                };
                break;
            }

            case "vorlagenverwaltung":
            {
                var vv = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                UcTemplateDispencer.Automatik = async f =>
                {
                    await Task.Delay( 300 );
                    foreach ( var c in vv )
                    {
                        var t = c.Split( ' ', 2 );
                        // The table rows are read again before each step, so the index in zeile
                        // and zeileloeschen refers to the table as it stands after the previous
                        // steps.
                        var zeilen = f.Tabelle.ItemsSource.Cast<TemplateDispencerData>().ToList();
                        switch ( t[ 0 ] )
                        {
                            case "zustand": Console.WriteLine( "  [vorlagenverwaltung] " + f.TestZustand() ); break;
                            case "typ": f.CmbxType.SelectedIndex = int.Parse( t[ 1 ] ); break;
                            case "vorlage": f.CmbxDescription.SelectedIndex = int.Parse( t[ 1 ] ); break;
                            case "foto":
                                await Task.Delay( 400 );
                                await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, t[ 1 ] ), DispatcherPriority.Background );
                                break;
                            case "kopfneu": await f.KopfNeuAsync(); break;
                            case "kopfbearbeiten": await f.KopfBearbeitenAsync(); break;
                            case "zeileneu": await f.ZeileNeuAsync(); break;
                            // The row selected by index is handed to the edit method, which is
                            // awaited.
                            case "zeile": await f.ZeileBearbeitenAsync( zeilen[ int.Parse( t[ 1 ] ) ] ); break;
                            case "zeileloeschen": await f.ZeileLoeschenAsync( zeilen[ int.Parse( t[ 1 ] ) ] ); break;
                            case "vorlageloeschen": await f.VorlageLoeschenAsync(); break;
                            case "schliessen": f.BtnClose.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); break;
                            default: Console.WriteLine( "  [vorlagenverwaltung] unbekannt: " + c ); break;
                        }
                    }
                };
                Console.WriteLine( "vorlagenverwaltung: Schritte gesetzt" );
                break;
            }

            case "vorlage-kopf":
            {
                var vk = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                UcTemplateDispencerHeader.Automatik = async f =>
                {
                    await Task.Delay( 300 );
                    foreach ( var c in vk )
                    {
                        var t = c.Split( ' ', 2 );
                        switch ( t[ 0 ] )
                        {
                            case "zustand":
                                // Prints the three header fields and whether saving is enabled,
                                // the rule that decides whether speichern can succeed.
                                Console.WriteLine( $"  [vorlage-kopf] '{f.EdtType.Text}' / '{f.EdtDescription.Text}' / '{f.EdtDescription2.Text}' Speichern aktiv={f.BtnSave.IsEnabled}" );
                                break;
                            case "typ": f.EdtType.Text = t[ 1 ]; break;
                            case "beschreibung": f.EdtDescription.Text = t[ 1 ]; break;
                            case "beschreibung2": f.EdtDescription2.Text = t[ 1 ]; break;
                            case "foto":
                                await Task.Delay( 400 );
                                await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, t[ 1 ] ), DispatcherPriority.Background );
                                break;
                            // speichern and abbrechen wait 100 ms first so earlier field changes
                            // take effect; abbrechen waits another 200 ms after the click.
                            case "speichern": await Task.Delay( 100 ); f.Speichern(); break;
                            case "abbrechen": await Task.Delay( 100 ); f.BtnCancel.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); await Task.Delay( 200 ); break;
                            case "schliessen": f.Fenster.Close(); break;
                            default: Console.WriteLine( "  [vorlage-kopf] unbekannt: " + c ); break;
                        }
                    }
                };
                Console.WriteLine( "vorlage-kopf: Schritte gesetzt" );
                break;
            }

            case "vorlage-zeile":
            {
                var vz = wert.Split( ';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
                UcTemplateDispencerData.Automatik = async f =>
                {
                    await Task.Delay( 300 );
                    foreach ( var c in vz )
                    {
                        var t = c.Split( ' ', 2 );
                        switch ( t[ 0 ] )
                        {
                            case "zustand": Console.WriteLine( "  [vorlage-zeile] " + f.TestZustand() ); break;
                            case "beschreibung": f.EdtDescription.Text = t[ 1 ]; break;
                            // The four check-box steps set true for "an" and false for anything
                            // else.
                            case "ventil": f.ChkUseValve.IsChecked = t[ 1 ] == "an"; break;
                            case "zaehler": f.ChkUseFlowCounter.IsChecked = t[ 1 ] == "an"; break;
                            case "leermelder": f.ChkUseEmptyIndicator.IsChecked = t[ 1 ] == "an"; break;
                            case "zapfpool": f.ChkUseTapPool.IsChecked = t[ 1 ] == "an"; break;
                            case "ventiltyp": f.CmbxValveType.SelectedIndex = int.Parse( t[ 1 ] ); break;
                            case "layout": f.CmbxTapLayoutTypeEnum.SelectedIndex = int.Parse( t[ 1 ] ); break;
                            case "mixpartner": f.CmbxMixPartner.SelectedIndex = int.Parse( t[ 1 ] ); break;
                            case "zaehlertyp": f.CmbxFlowCounterTyp.SelectedIndex = int.Parse( t[ 1 ] ); break;
                            case "foto":
                                await Task.Delay( 400 );
                                await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( f.Fenster, t[ 1 ] ), DispatcherPriority.Background );
                                break;
                            case "speichern": await Task.Delay( 100 ); f.Speichern(); break;
                            case "abbrechen": await Task.Delay( 100 ); f.BtnCancel.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) ); await Task.Delay( 200 ); break;
                            case "schliessen": f.Fenster.Close(); break;
                            default: Console.WriteLine( "  [vorlage-zeile] unbekannt: " + c ); break;
                        }
                    }
                };
                Console.WriteLine( "vorlage-zeile: Schritte gesetzt" );
                break;
            }

            case "vorlagenknopf":
                // Logs the template button's visibility and mode, runs its command, then logs the
                // selected node's path and the new-entry mode.
                Console.WriteLine( $"vorlagenknopf: sichtbar={maske.VorlageSichtbar} modus={maske.VorlageModus}" );
                await maske.VorlageCommand.ExecuteAsync( null );
                Console.WriteLine( $"vorlagenknopf: fertig, Kachel '{vm.AusgewaehlterKnoten?.Baumpfad}' neuanlage={maske.NeuAnlageModus}" );
                break;

            case "vorlagenzustand":
                Console.WriteLine( $"vorlagenzustand: sichtbar={maske.VorlageSichtbar} modus={maske.VorlageModus} bild={maske.VorlageBild} neuanlage={maske.NeuAnlageModus}" );
                break;

            case "taste": // parameter: Name nach Avalonia.Key oder Strg+Name
                {
                    await Task.Delay( 200 );
                    // Keys go to the last active window, or to the main window when none is
                    // active.
                    var fenster = Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                    var top = fenster.Windows.LastOrDefault( w => w.IsActive ) ?? fenster.MainWindow;
                    var ebene = TopLevel.GetTopLevel( top );
                    // The focused element receives the key, or the top level itself when nothing
                    // has focus.
                    var empfaenger = ebene?.FocusManager?.GetFocusedElement() as Interactive ?? ebene;
                    // "Strg-los" is the only value that raises KeyUp, releasing LeftCtrl; every
                    // other value raises KeyDown.
                    var strg = wert == "Strg-los";
                    // "Strg+S" gives the Control modifier and the key S; "Umschalt+Tab" gives
                    // Shift and Tab; any other value has no modifier.
                    var mods = wert.StartsWith( "Strg+" ) ? KeyModifiers.Control :
                        wert.StartsWith( "Umschalt+" ) ? KeyModifiers.Shift : KeyModifiers.None;
                    var taste = wert.StartsWith( "Strg+" ) ? wert.Substring( 5 ) :
                        wert.StartsWith( "Umschalt+" ) ? wert.Substring( 9 ) : wert;
                    // The German names are mapped by hand; any other name goes to Enum.Parse<Key>,
                    // which needs the exact Avalonia name such as "F1".
                    var name = taste switch
                    {
                        "Enter" => Key.Enter,
                        "Esc" => Key.Escape,
                        "Oben" => Key.Up,
                        "Unten" => Key.Down,
                        "Rechts" => Key.Right,
                        "Links" => Key.Left,
                        "Strg" or "Strg-los" => Key.LeftCtrl,
                        _ => Enum.Parse<Key>( taste )
                    };
                    var ereignis = new KeyEventArgs { RoutedEvent = strg ? InputElement.KeyUpEvent : InputElement.KeyDownEvent, Key = name, KeyModifiers = mods, Source = empfaenger };
                    // The event is raised directly on the target, not through the keyboard device;
                    // Handled shows whether a handler took it.
                    empfaenger.RaiseEvent( ereignis );
                    await Task.Delay( 300 );
                    Console.WriteLine( $"taste {wert}: an {Beschreibe( empfaenger )} behandelt={ereignis.Handled} Strg={StrgStatus.Instanz.Gedrueckt} Wiki='{Tastatur.LetzteWikiAdresse}' Dialog='{Dialog.LetzterText?.Replace( "\n", " | " )}'" );
                    break;
                }

            case "knopf": // parameter: Name oder Tooltip eines Knopfs im aktiven Fenster; klickt ihn wie die Maus, nur sichtbar und aktiv
                {
                    var kl = Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                    var kf = kl.Windows.LastOrDefault( w => w.IsActive ) ?? kl.MainWindow;
                    // The button is found by name or string tooltip, first in the visual tree of
                    // the active window.
                    var knopf = kf.GetVisualDescendants().OfType<Button>().FirstOrDefault( b => b.Name == wert || ToolTip.GetTip( b ) as string == wert );
                    var klickbar = knopf != null && knopf.IsEffectivelyVisible && knopf.IsEffectivelyEnabled;
                    // The click goes through the button's automation peer and its IInvokeProvider;
                    // only a visible and enabled button is clicked.
                    if ( klickbar ) Avalonia.Automation.Peers.ControlAutomationPeer.CreatePeerForElement( knopf ).GetProvider<Avalonia.Automation.Provider.IInvokeProvider>().Invoke();
                    // The step waits for the button's command, so a window it opens is met by the hooks set before.
                    if ( klickbar && knopf.Command is CommunityToolkit.Mvvm.Input.IAsyncRelayCommand ak && ak.ExecutionTask != null ) await ak.ExecutionTask;
                    await Task.Delay( 200 );
                    Console.WriteLine( $"knopf {wert}: {( knopf == null ? "nicht gefunden" : klickbar ? "geklickt" : "nicht klickbar" )} '{knopf?.GetVisualDescendants().OfType<TextBlock>().FirstOrDefault()?.Text}'; " +
                        $"Maske {vm.Maske?.GetType().Name} NeuAnlageModus={vm.Maske?.NeuAnlageModus} DatenGeaendert={vm.Maske?.DatenGeaendert} Dialog='{Dialog.LetzterText?.Replace( "\n", " | " )}'" );
                    break;
                }

            case "tippe": // parameter: Text im aktiv geöffneten Dialog- oder Kachelmenü
                {
                    await Task.Delay( 200 );
                    var fst = Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                    var wtop = fst.Windows.LastOrDefault( w => w.IsActive ) ?? fst.MainWindow;
                    // Each character is sent as its own TextInput event with 100 ms between them,
                    // and the target is read again for each character in case focus moves.
                    foreach ( var c in wert )
                    {
                        var ziel = wtop?.FocusManager?.GetFocusedElement() as Interactive ?? wtop;
                        ziel.RaiseEvent( new TextInputEventArgs { RoutedEvent = InputElement.TextInputEvent, Text = c.ToString(), Source = ziel } );
                        await Task.Delay( 100 );
                    }
                    await Task.Delay( 300 );
                    // Logs the path of the selected tree node, which shows where typing in a menu
                    // led.
                    Console.WriteLine( $"tippe {wert}: Knoten '{vm.AusgewaehlterKnoten?.Baumpfad}'" );
                    break;
                }

            case "zwischenfoto": // parameter: Zieldatei; Foto des aktiven Fensters
            {
                await Task.Delay( 400 );
                var fenster = Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                var top = fenster.Windows.LastOrDefault( w => w.IsActive ) ?? fenster.MainWindow;
                // Waits 400 ms, then photographs the active window, or the main window, on the UI
                // thread at Background priority.
                await Dispatcher.UIThread.InvokeAsync( () => SpeichereFoto( top, wert ), DispatcherPriority.Background );
                Console.WriteLine( "zwischenfoto: " + wert );
                break;
            }

            default:
                break;
        }

        // Every step that reaches the end of the switch is followed by 50 ms; steps that end with
        // return skip it.
        await Task.Delay( 50 );
    }
}
