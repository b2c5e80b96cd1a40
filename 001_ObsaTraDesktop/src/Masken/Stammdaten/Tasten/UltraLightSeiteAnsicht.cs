/*
 * Draws one page as a Canvas with absolutely positioned tiles. Keys are paired with the page's
 * cells in order. Each cell's percentage position and size are converted to pixels of the scaled
 * page. A placeholder tile can be placed below the lowest key across the span of all cells.
 * Filtering hides individual tiles and shrinks or hides the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Media;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.Tools;
using ObsaTra.Model.UltraLight;

namespace ObsaTra.Desktop.Masken.Stammdaten.Tasten
{
    // Eine UltraLight-Seite: die Zellen in absoluten Pixelkoordinaten in einem Canvas.
    public class UltraLightSeiteAnsicht : Canvas
    {
        private const int NeuanlageHoehe = 50;

        private readonly UltraLightPage seite;
        private readonly double faktor;

        public TastenKachel Neuanlage { get; private set; }
        public List<TastenKachel> Tasten { get; } = new List<TastenKachel>();
        public bool HatSichtbareTaste { get; private set; } = true;
        public double VolleHoehe => Math.Round(seite.PageHeight * faktor);

        public UltraLightSeiteAnsicht(UltraLightPage seite, List<Key> keys, double faktor, bool qt5Mode, double dsp2800Punkt)
        {
            this.seite = seite;
            this.faktor = faktor;
            Background = Brushes.Black;
            Width = Math.Round(seite.PageWidth * faktor);
            Height = VolleHoehe;

            int i = 0;
            foreach (UltraLightCell zelle in seite.Cells)
            {
                // Keys fill cells in order; surplus keys get no tile and surplus cells stay empty,
                // e.g. 10 cells with 7 keys give 7 tiles.
                if (i >= keys.Count) break;
                TastenKachel k = new TastenKachel
                {
                    Darstellung = TastenDarstellung.Erzeuge(keys[i], zelle, seite, qt5Mode),
                    Dsp2800Punkt = dsp2800Punkt,
                    ZiehenErlaubt = true
                };
                // LP, TP, WP and HP are percentages of the page size; e.g. Width 500 with LP 20
                // gives x = 100.
                Platzieren(k, zelle.LP * Width / 100, zelle.TP * Height / 100,
                           zelle.WP * Width / 100, zelle.HP * Height / 100);
                Tasten.Add(k);
                i++;
            }
        }

        private void Platzieren(Control c, double x, double y, double w, double h)
        {
            SetLeft(c, Math.Round(x));
            SetTop(c, Math.Round(y));
            // Negative sizes are clamped to zero and all coordinates are rounded to whole pixels.
            c.Width = Math.Max(0, Math.Round(w));
            c.Height = Math.Max(0, Math.Round(h));
            Children.Add(c);
        }

        // Unterste Tastenkante
        private double UntersteTaste()
        {
            // The bottom edge of the lowest key tile, or 0 for an empty page; the placeholder is
            // not in Tasten and is not counted.
            return Tasten.Count == 0 ? 0 : Tasten.Max(t => GetTop(t) + t.Height);
        }

        public bool PlatzFuerNeuanlage()
        {
            // Strictly less, e.g. bottom 300 with Height 360 gives 350 < 360, so there is room.
            return UntersteTaste() + NeuanlageHoehe < Height;
        }

        public void NeuanlageAnlegen(Key key)
        {
            // The placeholder is placed at least 4 pixels from the top.
            double y = Math.Max(4, UntersteTaste());
            double links = Width, rechts = 0;
            foreach (UltraLightCell zelle in seite.Cells)
            {
                // The span covers all cells with a 4-pixel inset on each side; e.g. LP 0 and WP 50
                // at Width 400 give x = 4 and w = 192. With no cells the width clamps to 0.
                double x = Math.Round(zelle.LP * Width / 100) + 4;
                double w = Math.Round(zelle.WP * Width / 100) - 8;
                links = Math.Min(links, x);
                rechts = Math.Max(rechts, x + w);
            }
            // The placeholder is kept apart from Tasten, so filtering and Keys ignore it.
            Neuanlage = new TastenKachel { Darstellung = TastenDarstellung.Neuanlage(key) };
            Platzieren(Neuanlage, links, y, rechts - links, NeuanlageHoehe);
        }

        // Hat die Seite keine sichtbare Taste, schrumpft sie bis hinter die Neuanlage oder verschwindet.
        public void Filtern(KeyFilter filter, CanNode canNode)
        {
            // An inactive filter counts as showing something, so the page keeps its full height.
            bool einSichtbar = !filter.IsActive();
            foreach (TastenKachel t in Tasten)
            {
                bool sichtbar = filter.IsVisible(t.Darstellung.Key);
                t.IsVisible = sichtbar;
                einSichtbar |= sichtbar;
            }
            HatSichtbareTaste = einSichtbar;

            // Full height if a key shows; otherwise, when this node is filtered and has a
            // placeholder, the page shrinks to just below the placeholder; otherwise it collapses
            // to zero.
            if (einSichtbar)
                Height = VolleHoehe;
            else if (filter.FilterCanNode.Contains(canNode) && Neuanlage != null)
                Height = Math.Min(GetTop(Neuanlage) + Neuanlage.Height + 4, VolleHoehe);
            else
                Height = 0;
            // A page of height zero is hidden, which the panel's separator logic then reads.
            IsVisible = Height > 0;
        }

        public IEnumerable<Key> Keys(bool mitLeeren, bool mitUnsichtbaren)
        {
            // mitUnsichtbaren also returns filtered-out tiles, and mitLeeren also returns keys the
            // KeyCtl reports as empty.
            return Tasten.Where(t => mitUnsichtbaren || t.IsVisible)
                         .Select(t => t.Darstellung.Key)
                         .Where(k => mitLeeren || !DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl().IsEmpty(k));
        }
    }
}
