/*
 * Provides a single administration window for choosing which fields of the displayed mask are only
 * visible from a given user level upward. Zeige opens or reactivates the window and loads the
 * current mask's stored field levels. MaskeAngezeigt reloads it when another mask is shown, and
 * FeldGeklickt toggles a clicked field in or out of the list. While the window is open, every
 * listed field is highlighted in the mask with a red background (plus strikethrough for text
 * blocks), and the original look is restored on removal, reload or close. Saving writes the list
 * through ObsaTraConfig per form connector.
 */
namespace ObsaTra.Desktop.Masken.Auswahl;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Menue;
using Model;
using Schema;

/** Felder, Buttons u. A. an- und abschalten, die erst bei bestimmten Login-Leveln sichtbar werden.  */
public static partial class FrmAdminFields
   {
    /// <summary>
    /// One-shot hook: Zeige takes it, clears it, and runs it once the new window has opened,
    /// passing the window, its grid and its level combo box.
    /// </summary>
    public static Func< Window, DataGrid, ComboBox, Task >? Automatik { get; set; } // Selbstsetzung der Einstellung bestimmter Felder (durch den Entwickler)
    /// <summary>
    /// True while the window exists; _offen is reset to null by the window's Closed handler.
    /// </summary>
    public static bool Offen => _offen is not null;

    private static Fenster? _offen;

    /// <summary>
    /// Only one window exists at a time, so a second call just brings the existing one to the front
    /// and ignores the arguments.
    /// </summary>
    public static void Zeige( MaskeViewModel? maske, MaskeView? ansicht )
        {
        if( _offen is not null )
            {
            _offen.Activate( );
            return;
            }

        _offen = new Fenster( );
        // Closing must first restore the mask controls' original colours, otherwise they would
        // stay red; clearing _offen lets the next Zeige build a fresh window.
        _offen.Closed += ( _, _ ) => { _offen.MarkierungenZurueck( ); _offen = null; };

        if( maske?.FormConnector is not null )
            {
            _offen.LoadData( maske.FormConnector, ansicht );
            }

        // The hook is copied and cleared before use, so it fires for this opening only and not for
        // later windows.
        var l_automatik = Automatik;
        Automatik = null;

        if( l_automatik is not null )
            {
            _offen.Opened += async ( _, _ ) => await l_automatik( _offen, _offen.Grid, _offen.Stufenwahl );
            }

        SystemJournalLogForm.NichtModal( _offen );
        }

    /// <summary>
    /// Switches the open window to the newly shown mask; without an open window or without a form
    /// connector nothing happens.
    /// </summary>
    public static void MaskeAngezeigt( MaskeViewModel? maske, MaskeView? ansicht )
        {
        if( _offen is not null && maske?.FormConnector is not null ) 
            {
            _offen.LoadData( maske.FormConnector, ansicht );
            }
        }

    /// <summary>
    /// Calls with no open window, no connector, or a null or empty name are ignored.
    /// </summary>
    public static void FeldGeklickt( MaskeViewModel? maske, MaskeView? ansicht, String? name )
        {
        if( _offen is not null && maske?.FormConnector is not null && !String.IsNullOrEmpty( name ) ) 
            {
            _offen.AddComponend( maske.FormConnector, ansicht, name );
            }
        }

    private sealed partial class Fenster : Window
      {
        public DataGrid Grid { get; }
        public ComboBox Stufenwahl { get; }

        private readonly List< KeyValuePair< Int32, String > > _stufen;
        private readonly ObservableCollection< FeldBerechtigung > _liste;
        private readonly TextBlock _kopf;
        /// <summary>
        /// Original background and text decorations per marked control, kept so the marking can be
        /// undone exactly.
        /// </summary>
        private readonly Dictionary< Control, (IBrush?, TextDecorationCollection? ) > _orgAttribute;

        private MenueKnoten? _formConnector;
        private MaskeView? _ansicht;
        /// <summary>
        /// Kept in step with the enabled state of both footer buttons by Geaendert.
        /// </summary>
        private Boolean _geaendert;
        private readonly Button _speichern;
        private readonly Button _abbrechen;

        public Fenster( )
            {
            Title      = "ObsaTraConfigurator - Administration";
            Width      = 472;
            Height     = 505;
            Background = new SolidColorBrush( Color.FromRgb( 0xE1, 0xE1, 0xE1 ) );

            // Keys 0 to 3 are the levels stored in the configuration, as in FrmAdminTree.
            _stufen = new List< KeyValuePair< Int32, String > >
                {
                new( 0, TaltanorUserLevel.CUSTOMER.EnumTranslate( ) ),
                new( 1, TaltanorUserLevel.TECHNICIAN.EnumTranslate( ) ),
                new( 2, TaltanorUserLevel.EXPERT_PLUS.EnumTranslate( ) ),
                new( 3, TaltanorUserLevel.DEVELOPMENT.EnumTranslate( ) ),
                };
            _liste        = new ObservableCollection< FeldBerechtigung >( );
            _orgAttribute = new Dictionary< Control, (IBrush?, TextDecorationCollection?) >( );
            _kopf         = new TextBlock { FontWeight = FontWeight.Bold, Margin = new Thickness( 3 ), VerticalAlignment = VerticalAlignment.Center };

            Stufenwahl = new ComboBox
                {
                ItemsSource          = _stufen.Select( s => new SelectorItem( s.Key.ToString( ), s.Key, s.Value ) ).ToList( ),
                DisplayMemberBinding = new Binding( "Text" ),
                Width                = 150, MinHeight = 0, Height = 22, Margin = new Thickness( 3 ),
                };
            var alle = new Button { Name = "btnAlleZuweisen", Content = Ausgabetexte.Assignment, Margin = new Thickness( 3 ), Classes = { "taltanorKnopf" } };
            alle.Click += AlleStufeZuweisen;

            Grid = ImportTabelle.Neu( true );
            Grid.Background = Background;
            ExtrasSchrift.Setzen( Grid, 11, 11 );
            Grid.Columns.Add( new DataGridTextColumn { Header = "Field", Binding = new Binding( "Fieldname" ), IsReadOnly = true, Width = new( 200 ) } );
            Grid.Columns.Add( new DataGridTemplateColumn { Header = V2Texte.AP_SichtbarAbLevel, Width = new( 150 ), CellTemplate = new Avalonia.Controls.Templates.FuncDataTemplate< FeldBerechtigung >( StufenZelleErstellen ) } );
            Grid.ItemsSource    = _liste;
            Grid.CellEditEnded += Grid_CellEditEnded;

            _speichern = ImportTabelle.Knopf( Ausgabetexte.Save, "Save_On_32px", 110, 38, 32 );
            _abbrechen = ImportTabelle.Knopf( Ausgabetexte.Cancel, "Cancel_On_32px", 114, 36, 32 );
            _speichern.Name = "btnSpeichern";
            _abbrechen.Name = "btnAbbrechen";
            _speichern.Click += Speichern_Click;
            _abbrechen.Click += Abbrechen_Click;
            KeyDown += Fenster_KeyDown;

            var kopfzeile = new StackPanel { Orientation = Orientation.Horizontal, Children = { _kopf, Stufenwahl, alle } };
            var fuss      = new Panel { Height = 52, Background = new SolidColorBrush( Color.FromRgb( 197, 197, 197 ) ) };
            _speichern.HorizontalAlignment = HorizontalAlignment.Left;
            _speichern.Margin              = new( 3, 7, 0, 0 );
            _abbrechen.HorizontalAlignment = HorizontalAlignment.Right;
            _abbrechen.Margin              = new( 0, 7, 3, 0 );
            _speichern.VerticalAlignment   = _abbrechen.VerticalAlignment = VerticalAlignment.Top;
            fuss.Children.Add( _speichern );
            fuss.Children.Add( _abbrechen );

            var dp = new DockPanel( );
            DockPanel.SetDock( kopfzeile, Dock.Top );
            DockPanel.SetDock( fuss, Dock.Bottom );
            dp.Children.Add( kopfzeile );
            dp.Children.Add( fuss );
            dp.Children.Add( Grid );
            Content = dp;
            Geaendert( false );
            }

        /// <summary>
        /// Id of the selected combo entry; with nothing selected it falls back to the current login
        /// level.
        /// </summary>
        private Int32 AktStufe => (Stufenwahl.SelectedItem as SelectorItem)?.Id ?? (Int32)ObsaTraConfig.Instance.GetLoginLevel( );

        /// <summary>
        /// Levels outside the table still yield a pair, using the number as text; for example,
        /// level 7 gives (7, "7").
        /// </summary>
        private KeyValuePair< Int32, String > Stufe( Int32 level )
            {
            return _stufen.FirstOrDefault( s => s.Key == level, new KeyValuePair< Int32, String >( level, level.ToString( ) ) );
            }

        /// <summary>
        /// A single flag drives both Save and Cancel, so they are always enabled or disabled
        /// together.
        /// </summary>
        private void Geaendert( Boolean aktiv )
            {
            _geaendert               = aktiv;
            _speichern.IsEnabled = aktiv;
            _abbrechen.IsEnabled = aktiv;
            }

        /// <summary>
        /// Removes the markings of the previous mask first, because those controls belong to the
        /// old view and would otherwise keep their highlight. Each stored field is re-added and
        /// marked in the new view, and the state counts as unchanged.
        /// </summary>
        public void LoadData( MenueKnoten formConnector, MaskeView? ansicht )
            {
            MarkierungenZurueck( );
            _formConnector = formConnector;
            _ansicht       = ansicht;
            _kopf.Text     = formConnector.Text;

            _liste.Clear( );
            foreach( var item in ObsaTraConfig.Instance.GetFormLevelVisibleFields( formConnector.FormConnectorEnum ) )
                Hinzu( item.Key, item.Value );

            Geaendert( false );
            }

        /// <summary>
        /// Acts as a toggle: a listed field is unmarked and removed, and an unlisted one is added
        /// with the level from the header combo box. A click from a different form reloads that
        /// form's stored list first.
        /// </summary>
        public void AddComponend( MenueKnoten formConnector, MaskeView? ansicht, String name )
            {
            if( formConnector.FormConnectorEnum != _formConnector?.FormConnectorEnum )
                LoadData( formConnector, ansicht );

            var f = _liste.FirstOrDefault( z => z.Fieldname == name );
            
            if( f is not null ) 
                {
                Zuruecksetzen( name );
                _ = _liste.Remove( f );
                }
            else
                {
                Hinzu( name, AktStufe );
                }
            Geaendert( true );
            }

        private void Hinzu( String name, Int32 level )
            {
            _liste.Add( new FeldBerechtigung { Fieldname = name, Stufe = Stufe( level ) } );
            Markieren( name );
            }
            
        /// <summary>
        /// Searches the whole logical tree of the current view by control name, so several controls
        /// may match; without a view the result is empty.
        /// </summary>
        private IEnumerable< Control > Finde( String name )
            {
            return _ansicht is null ? [] : _ansicht.GetLogicalDescendants( ).OfType< Control >( ).Where( c => c.Name == name );
            }

        private void Markieren( String? name )
            {
            // A null name is searched as an empty string.
            foreach( var c in Finde( name ?? "" ) )
                {
                // The original look is recorded only on the first marking, so marking again does
                // not replace it with the red highlight.
                if( !_orgAttribute.ContainsKey( c ) )
                    _orgAttribute[ c ] = (Hintergrund( c ), ( c as TextBlock )?.TextDecorations );

                SetzeHintergrund( c, Brushes.Red );
                if( c is TextBlock textBlock )
                    textBlock.TextDecorations = TextDecorations.Strikethrough;
                }
            }

        private void Zuruecksetzen( String name )
            {
            // Only controls recorded by Markieren are restored; the matches are collected before
            // their dictionary entries are removed.
            foreach( var c in Finde( name ).Where( _orgAttribute.ContainsKey ).ToList( ) )
                {
                var (bg, deco) = _orgAttribute[ c ];
                SetzeHintergrund( c, bg );
                if( c is TextBlock textBlock ) 
                    textBlock.TextDecorations = deco;
                _ = _orgAttribute.Remove( c );
                }
            }

        public void MarkierungenZurueck( )
            {
            // Names are collected into a list first because Zuruecksetzen removes entries from the
            // dictionary being read.
            foreach( var name in _orgAttribute.Keys.Select( c => c.Name ?? "" ).Distinct( ) .ToList( ) )
                Zuruecksetzen( name );
            // Drops entries whose controls were no longer found in the current view, so stale
            // controls are not kept.
            _orgAttribute.Clear( );
            }

        private static IBrush? Hintergrund( Control c )
            {
            // Controls of any other type report no background, and SetzeHintergrund leaves them
            // unchanged.
            return c switch
                   {
                   TemplatedControl tc => tc.Background,
                   Panel p             => p.Background,
                   Border b            => b.Background,
                   TextBlock tb        => tb.Background,
                   _                   => null
                   };
            }
            
        private static void SetzeHintergrund( Control c, IBrush? brush )
            {
            switch( c )
                {
                case TemplatedControl tc: tc.Background = brush; break;
                case Panel            p : p.Background  = brush; break;
                case Border           b : b.Background  = brush; break;
                case TextBlock        tb: tb.Background = brush; break;
                }
            }

        /// <summary>
        /// Builds the name-to-level map that is saved and compared. Rows with an empty name are
        /// skipped, and for duplicate names the last row wins.
        /// </summary>
        private Dictionary< String, Int32 > GridLevelVisibleFields( )
            {
            var dict = new Dictionary< String, Int32 >( );
            foreach( var z in _liste.Where( z => !String.IsNullOrEmpty( z.Fieldname ) ) )
                dict[ z.Fieldname ] = z.Stufe.Key;

            return dict;
            }

        private void SaveData( )
            {
            if( _formConnector is not null && _geaendert )
                {
                // Pushes a pending cell edit into the bound row before the map is read.
                Grid.CommitEdit( );
                var l_liste = GridLevelVisibleFields( );
                ObsaTraConfig.Instance.SaveFieldLevelVisible( l_liste, _formConnector.FormConnectorEnum );

                Geaendert( false );
                }
            }

        private async Task Abbrechen( )
            {
            // The prompt appears only when the grid really differs from the stored data; toggling
            // a field in and back out again does not prompt.
            if( DataChanged( ) )
                if( await Dialog.ZeigeAsync( Ausgabetexte.DatenAenderungenVerwerfen, Ausgabetexte.Warning, DialogKnoepfe.JaNein ) != DialogErgebnis.Ja )
                    return;

            // Cancel reloads the stored list, which also restores the previous markings.
            if( _formConnector is not null )
                LoadData( _formConnector, _ansicht );
            else
                Geaendert( false );
            }

        /// <summary>
        /// Used by the cancel shortcut: after the same discard prompt it closes the window rather
        /// than reloading.
        /// </summary>
        private async Task Beenden( )
            {
            if( DataChanged( ) )
                if( await Dialog.ZeigeAsync( Ausgabetexte.DatenAenderungenVerwerfen, Ausgabetexte.Warning, DialogKnoepfe.JaNein ) != DialogErgebnis.Ja )
                    return;

            Close( );
            }

        private Boolean DataChanged( )
            {
            if( _formConnector is null )
                return false;

            var gespeichert = ObsaTraConfig.Instance.GetFormLevelVisibleFields( _formConnector.FormConnectorEnum );
            var geaendert   = GridLevelVisibleFields( );

            // Differs when the counts differ or any grid entry is missing from, or has another
            // level than, the stored one; for example, stored {A:1} against grid {A:2} gives true.
            return geaendert.Count != gespeichert.Count ||
                   geaendert.Any( kv => !gespeichert.TryGetValue( kv.Key, out var gv ) || gv != kv.Value );
            }

        /** Aktuelle Stufe an markierte Felder zuweisen. */
        private void AlleStufeZuweisen( Object? sender, RoutedEventArgs e )
            {
            // Sets every row in the list to the header level and marks the state as changed.
            var level = Stufe( AktStufe );
            foreach( var z in _liste )
                z.Stufe = level;
            Geaendert( true );
            }

        /// <summary>
        /// Each cell gets its own combo box over the shared level table, two-way bound to the row's
        /// Stufe. Because KeyValuePair compares by key and value, a pair from Stufe() selects the
        /// matching table entry; a level outside the table shows no selection.
        /// </summary>
        private Control StufenZelleErstellen( FeldBerechtigung zeile, INameScope scope )
            {
            var comboBox = new ComboBox( )
                {
                ItemsSource       = _stufen,
                MinHeight         = 0, Height = 20,
                Padding           = new Thickness( 3, 0 ),
                FontSize          = Farbschemata.HauptGroesse,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                DisplayMemberBinding = new Binding( "Value" ),
                };

            comboBox.Bind( SelectingItemsControl.SelectedItemProperty, new Binding( "Stufe" ) { Mode = BindingMode.TwoWay } );
            comboBox.SelectionChanged += ( _, e ) =>
                                         {
                                         // The first selection made by the binding has no removed
                                         // items, so only a real user change marks the state as
                                         // changed.
                                         if( e.RemovedItems.Count > 0 ) Geaendert( true );
                                         };
            return comboBox;
            }

        private void Grid_CellEditEnded( Object? sender, DataGridCellEditEndedEventArgs e )
            {
            Geaendert( true );
            }

        private void Speichern_Click( Object? sender, RoutedEventArgs e )
            {
            SaveData( );
            }

        private async void Abbrechen_Click( Object? sender, RoutedEventArgs e )
            {
            await Abbrechen( );
            }

        private async void Fenster_KeyDown( Object? sender, KeyEventArgs e )
            {
            // The cancel shortcut goes through Beenden and closes the window; the save shortcut
            // saves without closing.
            if     ( Tastenkuerzel.Passt( e, TastenAktion.Abbrechen ) ) await Beenden( );
            else if( Tastenkuerzel.Passt( e, TastenAktion.Speichern ) ) SaveData( );
            }
      }
    }
