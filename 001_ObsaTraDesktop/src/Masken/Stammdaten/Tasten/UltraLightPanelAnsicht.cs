/*
 * Builds the view of one CAN node as a black panel. It loads the node's panel data and derives a
 * scale factor from the zoom. It stacks a header and then the pages, with a separator between each
 * two pages. If a new key number can be assigned, it adds a placeholder tile to the last page, or
 * to an extra page when the last page is full. A key dragged onto the panel is accepted only while
 * the node's module number equals the active module. Filtern re-filters the pages, updates the
 * separators and hides the whole panel when the filter leaves no visible key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Tools;
using ObsaTra.Model.UltraLight;
using Key = ObsaTra.Model.Data.Key;

namespace ObsaTra.Desktop.Masken.Stammdaten.Tasten
{
    // Ein CAN-Knoten als UltraLight-Panel: Kopf (Sperrtext, Modulnummer, Modulname) und
    // darunter die Seiten mit den Tasten.
    public class UltraLightPanelAnsicht : Border
    {
        /// <summary>
        /// Fixed header height. It matches the 44-pixel row plus the 36-pixel name bar built in
        /// Kopf and is also added in InhaltsHoehe, so both places must change together.
        /// </summary>
        private const int KopfHoehe = 80;
        /// <summary>
        /// Separator thickness, used both as the bar height and per visible bar in InhaltsHoehe.
        /// </summary>
        private const int Trenner = 4;

        private readonly StackPanel stapel = new StackPanel();
        private readonly List<UltraLightSeiteAnsicht> seiten = new List<UltraLightSeiteAnsicht>();
        /// <summary>
        /// trenner[i] sits between seiten[i] and seiten[i + 1], so with n pages there are n - 1
        /// bars.
        /// </summary>
        private readonly List<Border> trenner = new List<Border>();

        public CanNode CanNode { get; }
        public double Breite { get; }
        public IReadOnlyList<UltraLightSeiteAnsicht> Seiten => seiten;

        // Doppelklick auf die Modulnummer: neue Taste gewünscht.
        public event EventHandler NeueTasteGewuenscht;

        // Taste auf dieses Panel gezogen.
        public event Action<UltraLightPanelAnsicht, Key> TasteAufPanel;

        public UltraLightPanelAnsicht(CanNode canNode, double zoom, double dsp2800Punkt)
        {
            // CanNode is taken from the loaded panel data, not from the argument, and add-ons are
            // included.
            UltraLightPanelData daten = new UltraLightCtl().GetPanelData(canNode, incAdons: true);
            CanNode = daten.CanNode;
            // The scale factor is the zoom plus an offset chosen by main-module status and
            // hardware platform; for example zoom 1.0 with an offset of 0.25 gives 1.25.
            double faktor = zoom + MuxUltraLightPage.GetZoomOffset(CanNode.IsMainModule(), daten.HwPlattform);
            // Panel width comes from the first page only, e.g. PageWidth 400 at factor 1.25 gives
            // 500; FirstPages must not be empty or indexing throws.
            Breite = Math.Round(daten.FirstPages[0].PageWidth * faktor);
            bool qt5Mode = DataLoaderFactory.Instance.GetActModule().SupportsQT5();

            Background = Brushes.Black;
            Width = Breite;
            VerticalAlignment = VerticalAlignment.Top;
            Child = stapel;

            DragDrop.SetAllowDrop(this, true);
            // Shows a link cursor only when the drag carries a key and this node belongs to the
            // active module; otherwise the drop is refused.
            AddHandler(DragDrop.DragOverEvent, (_, e) =>
            {
                e.DragEffects = TastenKachel.GezogeneTaste(e) != null
                    && CanNode.ModuleNr == DataLoaderFactory.Instance.GetActiveModuleNr()
                    ? DragDropEffects.Link : DragDropEffects.None;
            }, RoutingStrategies.Bubble | RoutingStrategies.Direct, false);
            // Repeats both checks on drop; the panel does not move the key itself but leaves that
            // to TasteAufPanel subscribers.
            AddHandler(DragDrop.DropEvent, (_, e) =>
            {
                Key key = TastenKachel.GezogeneTaste(e);
                if (key != null && CanNode.ModuleNr == DataLoaderFactory.Instance.GetActiveModuleNr())
                    TasteAufPanel?.Invoke(this, key);
            }, RoutingStrategies.Bubble | RoutingStrategies.Direct, false);

            // The header goes in first so it stays above all pages; SeiteAnfuegen then inserts
            // separators as pages follow.
            stapel.Children.Add(Kopf());
            foreach (var paar in daten.PagesWithKeys)
                SeiteAnfuegen(new UltraLightSeiteAnsicht(paar.Key, paar.Value, faktor, qt5Mode, dsp2800Punkt));

            // Neuanlage: nur wenn eine neue Tastennummer vergeben werden kann.
            if (CanNode.BusId != int.MaxValue)
            {
                KeyCtl keyCtl = DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl();
                // A null number means no new key can be created for this node, and then no
                // placeholder is added.
                int? nummer = keyCtl.GetNewButtonSequenceNumber(CanNode, DataLoaderFactory.Instance.GetActiveModuleNr());
                if (nummer != null)
                {
                    // The placeholder goes onto the last page if it still fits below the lowest
                    // key.
                    UltraLightSeiteAnsicht ziel = seiten.LastOrDefault();
                    if (ziel == null || !ziel.PlatzFuerNeuanlage())
                    {
                        // The extra page uses the next unused first page, or DefaultPage once
                        // those run out; e.g. with 2 first pages already shown, DefaultPage is
                        // used.
                        ziel = new UltraLightSeiteAnsicht(
                            seiten.Count < daten.FirstPages.Count ? daten.FirstPages[seiten.Count] : daten.DefaultPage,
                            new List<Key>(), faktor, qt5Mode, dsp2800Punkt);
                        SeiteAnfuegen(ziel);
                    }
                    ziel.NeuanlageAnlegen(
                        keyCtl.CreateNewKey(nummer.Value, CanNode, KeyTypeEnum.NEW_EMPTY));
                }
            }
            // Separator visibility is computed only after all pages, including an added one,
            // exist.
            TrennerAktualisieren();
        }

        // Seiten stapeln, zwischen zwei Seiten ein Trenner.
        private void SeiteAnfuegen(UltraLightSeiteAnsicht seite)
        {
            // The first page gets no bar above it, because the header already separates it.
            if (seiten.Count > 0)
            {
                var trennbalken = new Border { Height = Trenner, Background = Brushes.LightGray };
                trenner.Add(trennbalken);
                stapel.Children.Add(trennbalken);
            }
            seiten.Add(seite);
            stapel.Children.Add(seite);
        }

        private void TrennerAktualisieren()
        {
            for (int i = 0; i < trenner.Count; i++)
                trenner[i].IsVisible = seiten.Take(i + 1).Any(s => s.IsVisible) && seiten[i + 1].IsVisible;
        }

        // Kopfzeile und Modulname
        private Control Kopf()
        {
            Grid zeile = new Grid { Height = 44, Background = Brushes.Black };
            // The lock text spans both columns, while the module number occupies the 58-pixel
            // right column on top of it.
            zeile.ColumnDefinitions = ColumnDefinitions.Parse("*,58");
            zeile.Children.Add(new TextBlock
            {
                Text = CanNode.LockText(), Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                [Grid.ColumnSpanProperty] = 2
            });

            Grid zentrale = new Grid { [Grid.ColumnProperty] = 1, Cursor = new Cursor(StandardCursorType.Cross) };
            zentrale.Children.Add(new Avalonia.Controls.Image
            {
                Source = TaltanorBilder.Hole("ActModulNr"), Stretch = Avalonia.Media.Stretch.Uniform
            });
            zentrale.Children.Add(new TextBlock
            {
                Text = CanNode.ModuleNr.ToString("D2"), FontSize = 16, FontWeight = FontWeight.Bold,
                Foreground = Brushes.Black,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
            });
            // A double tap on the module number only raises NeueTasteGewuenscht; creating the key
            // is left to subscribers.
            zentrale.DoubleTapped += (_, _) => NeueTasteGewuenscht?.Invoke(this, EventArgs.Empty);
            zeile.Children.Add(zentrale);

            // Main module uses the main-module text, an Id of int.MaxValue uses the RCD product
            // text, and any other node uses its DisplayMember.
            string modulname = CanNode.IsMainModule() ? Ausgabetexte.Mainmodule
                : (CanNode.Id == int.MaxValue ? Ausgabetexte.RCDProduct : CanNode.DisplayMember);
            Border kopf = new Border { Height = 36, Background = Brushes.ForestGreen };
            kopf.Child = new TextBlock
            {
                Text = modulname, Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
            };

            return new StackPanel { Height = KopfHoehe, Children = { zeile, kopf } };
        }

        public void Filtern(KeyFilter filter)
        {
            foreach (UltraLightSeiteAnsicht s in seiten)
                s.Filtern(filter, CanNode);
            TrennerAktualisieren();
            // The panel stays visible with an inactive filter even if it has no keys; with an
            // active filter it needs at least one page that still shows a key.
            IsVisible = !filter.IsActive() || seiten.Any(s => s.HatSichtbareTaste);
        }

        public IEnumerable<Key> Keys(bool mitLeeren, bool mitUnsichtbaren)
        {
            // Keys come page by page in page order; the flags are passed unchanged to each page.
            return seiten.SelectMany(s => s.Keys(mitLeeren, mitUnsichtbaren));
        }

        // Alle Tasten aller Seiten
        public IEnumerable<TastenKachel> Kacheln => seiten.SelectMany(s => s.Tasten);

        // Tasten plus Neuanlage jeder Seite
        public IEnumerable<TastenKachel> AlleKacheln => seiten.SelectMany(s =>
            s.Neuanlage == null ? s.Tasten : s.Tasten.Append(s.Neuanlage));

        // Kopf, sichtbare Seiten und sichtbare Trenner
        public double InhaltsHoehe => KopfHoehe
                                    + seiten.Where(s => s.IsVisible).Sum(s => s.Height)
                                    + trenner.Count(t => t.IsVisible) * Trenner;
    }
}
