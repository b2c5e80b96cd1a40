/*
 * Sets up the main window in code: it installs code-built templates for the config tree rows, the
 * tile list and the ribbon entries, attaches pointer handlers to the tiles and the ribbon, and
 * runs three dispatcher timers only while the window is open. Each ribbon entry is a single Panel
 * holding a button, a separator bar and a dashed free-slot placeholder. The item's
 * IstSchaltflaeche, IstTrenner and IstFreierPlatz flags decide which of them shows. Commands bind
 * through the item's ViewModel path, and most of them pass the item itself as parameter.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.ViewModels;

namespace ObsaTra.Desktop.Views;

public partial class Hauptfenster : Window
{
    /// <summary>
    /// One static template shared by every ribbon list; the factory ignores its arguments and
    /// builds a new control tree per item, whose bindings then resolve against the DataContext the
    /// items control assigns.
    /// </summary>
    public static readonly FuncDataTemplate<object> RibbonEintragVorlage =
        new FuncDataTemplate<object>((_, _) => ErstelleRibbonEintrag());

    public Hauptfenster()
    {
        // Must run first so that trvConfig, kacheln and ribbonLeiste exist before templates and
        // handlers are attached to them below.
        InitializeComponent();
        _ueberlaufIndizes = new HashSet<int>();
        // Baumzeilen und Kacheln baut der Code; die Klicks auf Kacheln und Ribbon kommen auch
        // dann an, wenn die Schaltfläche sie schon verarbeitet hat.
        trvConfig.ItemTemplate = new FuncTreeDataTemplate<MenueKnoten>((_, _) => ErstelleBaumZeile(), k => k.SichtbareKinder);
        // Every bring-into-view request raised by a TreeViewItem is handed, together with its
        // event args, to BaumZeileInSicht.
        trvConfig.AddHandler(RequestBringIntoViewEvent, (_, e) => { if (e.Source is TreeViewItem item) BaumZeileInSicht(item, e); });
        kacheln.ItemTemplate = new FuncDataTemplate<ButtonKachel>((_, _) => ErstelleKachelSchaltflaeche());
        // Tunnel routing lets Kachel_PointerPressed see a press on the tile list before the tile
        // buttons underneath receive it.
        kacheln.AddHandler(PointerPressedEvent, Kachel_PointerPressed, RoutingStrategies.Tunnel);
        ribbonLeiste.AddHandler(PointerPressedEvent, Ribbon_PointerPressed, RoutingStrategies.Bubble, true);
        ribbonLeiste.AddHandler(PointerReleasedEvent, Ribbon_PointerReleased, RoutingStrategies.Bubble, true);
        // The data timer takes its interval from MaskeViewModel.DataChangedIntervallMs; the
        // connection timer ticks every 5 seconds and the search timer every 500 ms.
        _tmrDataChanged = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(MaskeViewModel.DataChangedIntervallMs) };
        _tmrDataChanged.Tick += DatenTimer_Tick;
        _tmrConnection = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
        _tmrConnection.Tick += VerbindungTimer_Tick;
        _tmrSearchSscsDone = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        _tmrSearchSscsDone.Tick += SucheTimer_Tick;
        // Creating the window starts no timer; ticks happen only between Opened and Closed.
        Opened += (_, _) => { _tmrDataChanged.Start(); _tmrConnection.Start(); _tmrSearchSscsDone.Start(); };
        Closed += (_, _) => { _tmrDataChanged.Stop(); _tmrConnection.Stop(); _tmrSearchSscsDone.Stop(); };
    }

    private static Control ErstelleRibbonEintrag()
    {
        var wurzel = new Panel();

        var schaltflaeche = new Button
        {
            Width = 54,
            Height = 54,
            Margin = new Thickness(10, 0, 0, 0),
            Padding = new Thickness(2),
            Background = new SolidColorBrush(Color.FromUInt32(0x00FFFFFF)),
            BorderThickness = new Thickness(0)
        };
        schaltflaeche.Bind(Visual.IsVisibleProperty, new Binding("IstSchaltflaeche"));
        schaltflaeche.Bind(ToolTip.TipProperty, new Binding("Bezeichnung"));
        schaltflaeche.Bind(Button.CommandProperty, new Binding("ViewModel.OeffnenCommand"));
        // A Binding without a path yields the DataContext itself, so the command receives the
        // ribbon item that was clicked.
        schaltflaeche.Bind(Button.CommandParameterProperty, new Binding());

        var kontextmenue = new ContextMenu();

        var nachLinks = new MenuItem { Header = Texte.MoveLeft };
        nachLinks.Bind(MenuItem.CommandProperty, new Binding("ViewModel.MoveLeftCommand"));
        nachLinks.Bind(MenuItem.CommandParameterProperty, new Binding());
        // The menu entry is greyed out whenever the item's KannNachLinks is false; the right-hand
        // entry below follows KannNachRechts the same way.
        nachLinks.Bind(InputElement.IsEnabledProperty, new Binding("KannNachLinks"));
        kontextmenue.Items.Add(nachLinks);

        var nachRechts = new MenuItem { Header = Texte.MoveRight };
        nachRechts.Bind(MenuItem.CommandProperty, new Binding("ViewModel.MoveRightCommand"));
        nachRechts.Bind(MenuItem.CommandParameterProperty, new Binding());
        nachRechts.Bind(InputElement.IsEnabledProperty, new Binding("KannNachRechts"));
        kontextmenue.Items.Add(nachRechts);

        kontextmenue.Items.Add(new Separator());

        var entfernen = new MenuItem { Header = Texte.RemoveFromRibbon };
        entfernen.Bind(MenuItem.CommandProperty, new Binding("ViewModel.RemoveFromRibbonCommand"));
        entfernen.Bind(MenuItem.CommandParameterProperty, new Binding());
        kontextmenue.Items.Add(entfernen);

        kontextmenue.Items.Add(new Separator());

        var freienPlatzAnlegen = new MenuItem { Header = Texte.CreateFreeArea };
        freienPlatzAnlegen.Bind(MenuItem.CommandProperty, new Binding("ViewModel.CreateFreeAreaCommand"));
        // The leading "!" negates the bound bool, so exactly one of the create and dissolve
        // entries is visible for any value of FreieFlaecheVorhanden; neither of them passes a
        // command parameter.
        freienPlatzAnlegen.Bind(Visual.IsVisibleProperty, new Binding("!ViewModel.FreieFlaecheVorhanden"));
        kontextmenue.Items.Add(freienPlatzAnlegen);

        var freienPlatzAufloesen = new MenuItem { Header = Texte.DissolveFreeArea };
        freienPlatzAufloesen.Bind(MenuItem.CommandProperty, new Binding("ViewModel.DissolveFreeAreaCommand"));
        freienPlatzAufloesen.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.FreieFlaecheVorhanden"));
        kontextmenue.Items.Add(freienPlatzAufloesen);

        schaltflaeche.ContextMenu = kontextmenue;

        // With the 2-pixel padding on every side, the 54-pixel button leaves exactly 54 - 2 - 2 =
        // 50 pixels, the size of this panel.
        var inhalt = new Panel { Width = 50, Height = 50 };

        var hintergrund = new Border
        {
            Margin = new Thickness(0.8),
            CornerRadius = new CornerRadius(8)
        };
        hintergrund.Bind(Border.BackgroundProperty, new Binding("Hintergrund"));
        inhalt.Children.Add(hintergrund);

        var bild = new Image { Width = 50, Height = 50 };
        // The converter also receives the string "50", the same number as the image's width and
        // height.
        bild.Bind(Image.SourceProperty, new Binding("Bild")
        {
            Converter = TaltanorBildConverter.Instanz,
            ConverterParameter = "50"
        });
        inhalt.Children.Add(bild);

        schaltflaeche.Content = inhalt;
        wurzel.Children.Add(schaltflaeche);

        // The separator is 54 high like the button, so a divider lines up with the neighbouring
        // icons.
        var trenner = new Border
        {
            Width = 2,
            Height = 54,
            Margin = new Thickness(2, 0, 2, 0),
            Background = new SolidColorBrush(Color.FromUInt32(0xFFA0A0A0))
        };
        trenner.Bind(Visual.IsVisibleProperty, new Binding("IstTrenner"));
        wurzel.Children.Add(trenner);

        var freierPlatz = new Panel
        {
            Width = 50,
            Height = 50,
            Margin = new Thickness(14, 0, 4, 0)
        };
        // The placeholder also shows Bezeichnung as its tooltip; its dashed rounded outline and
        // "+" are drawn in fixed light grey rather than bound colours.
        freierPlatz.Bind(Visual.IsVisibleProperty, new Binding("IstFreierPlatz"));
        freierPlatz.Bind(ToolTip.TipProperty, new Binding("Bezeichnung"));

        freierPlatz.Children.Add(new Rectangle
        {
            Stroke = new SolidColorBrush(Color.FromUInt32(0xFFE0E0E0)),
            StrokeThickness = 2,
            StrokeDashArray = new AvaloniaList<double> { 3, 2 },
            RadiusX = 8,
            RadiusY = 8,
            Margin = new Thickness(1)
        });

        freierPlatz.Children.Add(new TextBlock
        {
            Text = "+",
            Foreground = new SolidColorBrush(Color.FromUInt32(0xFFE0E0E0)),
            FontSize = 22,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        });

        wurzel.Children.Add(freierPlatz);

        // All three children share one Panel cell on top of each other, so an entry's appearance
        // comes only from which visibility flags are true.
        return wurzel;
    }
}
