/*
 * Builds a PDF wiring drawing of the plant from the model returned by AnlagenModell.Sammeln(), in
 * one of two modes. Zeichnen gives each domain the smallest A3 to A0 sheet that holds it, and
 * splits only onto several A0 sheets. ZeichnenA4 turns the CAN overview and each module into
 * blocks and tiles them onto landscape A4 pages with a scale and references to the neighbouring
 * pages. A planning stage first stores positions in plan objects, and the Zeichne* methods then
 * draw from those plans. Both stages read shared instance state: the colour and reference maps,
 * kopfH, strategie, kompakt, the layout widths and the measure context. Each output method sets
 * this state per domain before it plans or draws.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using ObsaTra.Model.Export;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ObsaTra.Desktop.Export;

#pragma warning disable MA0051

/// <summary>Anlagen-Zeichnung als PDF: Getränkeleitungen blau, Postmix orange, Hilfsventile violett.
/// Bauteile: Symbol + Name + Adresse. Zapfstellen als „Vorhang", Steuerungsmodule und
/// CAN-Teilnehmer als Knoten an der Busleitung.</summary>
public sealed class AnlagenZeichnung
{
    /// <summary>
    /// Target path of the PDF; it is written once, by doc.Save at the end of either output method.
    /// </summary>
    private readonly string datei;

    /// <summary>
    /// One entry per emitted page: the sheet label such as "A1" or "A0 (2/3)" in Zeichnen, and
    /// always "A4" in ZeichnenA4.
    /// </summary>
    public List<string> Blaetter { get; } = [];
    /// <summary>
    /// One semicolon-separated line per emitted page, formatted with the invariant culture so the
    /// numbers do not depend on the user's locale; the two output methods write different field
    /// sets.
    /// </summary>
    public List<string> Statistik { get; } = [];

    /// <summary>
    /// All sizes are PDF points. Rand is the sheet margin and KopfH the header height used when the
    /// usable sheet width is at least 1300 points; ZelleH is the height of a component cell, ZeileH
    /// the row pitch per strand in a full card, and QuerSpur the lane pitch for cross connections.
    /// </summary>
    private const double Rand = 28, KopfH = 78, ZelleH = 36, ZeileH = 54, QuerSpur = 10;

    /// <summary>Kompakt: Baugruppen nach Größe sortiert (A4-Ausgabe).</summary>
    private bool kompakt;
    /// <summary>
    /// BgW is the fixed width of every Baugruppe box, BgAbstand the gap between Baugruppe columns,
    /// and ZeileBg the height of one member row inside a box.
    /// </summary>
    private const double BgW = 250, BgAbstand = 12, ZeileBg = 14;
    /// <summary>
    /// Module nodes are drawn narrower than CAN participant nodes; RahmenPad and RahmenKopf are the
    /// inner padding and title strip height of a module frame.
    /// </summary>
    private const double KnotenW = 196, ModulKnotenW = 170, KnotenAbstand = 14, RahmenPad = 12, RahmenKopf = 30;
    private const double RahmenAbstand = 18;

    private readonly XFont
        fTitel, fKopf, fModul, fGruppe,
        fGruppeKlein, fName, fTyp, fTag, fKlein,
        fVerweis, fKnoten, fBg, fBgText;

    /// <summary>
    /// Measure-only graphics context used by Kuerzen, TagBreite, PlanKarten and LayoutModul; it is
    /// null until Zeichnen or ZeichnenA4 create it, so no planning or drawing may run before one of
    /// them.
    /// </summary>
    private XGraphics mess = null!;

    /// <summary>
    /// Landscape A4 in points (842 × 595) with page margin, header band and footer band; A4Kopf and
    /// A4Fuss are also used as plain 20/22-point offsets inside card and header layout.
    /// </summary>
    private const double A4W = 842, A4H = 595, A4Rand = 24, A4Kopf = 20, A4Fuss = 22;
    /// <summary>
    /// Lowest scale allowed for a tile before wider content is cut into columns; modules are
    /// planned for innenW / 0.8 so that at this scale one fits the page width.
    /// </summary>
    private const double MinMassstab = 0.8;
    /// <summary>
    /// SpurPool is the key track pitch for groups with a tap target and a general 16-point offset;
    /// ZeileT is the row pitch on key-only cards.
    /// </summary>
    private const double SpurPool = 16, SpaltenAbstand = 24, ZeileT = 26;

    /// <summary>
    /// Selects the ranking rule in BestesLayout (0 narrowest, 1 area buckets, 2 balanced fill, 3
    /// lowest); Zeichnen loops it over 0..3 and PlanModulA4 forces 3 temporarily.
    /// </summary>
    private int strategie;

    /// <summary>
    /// Mutable column widths and gaps used by card layout and drawing; ZeichnenA4 overwrites them
    /// with narrower values and does not restore them.
    /// </summary>
    private double LabelW = 150, ZelleW = 160, Abstand = 26, SpurAbstand = 34, ZielW = 170;
    /// <summary>
    /// Current header height: 78 when the usable width is at least 1300 points, otherwise 154
    /// because the legend box then sits below the title lines; the bus, node rows and bus label are
    /// all placed relative to it.
    /// </summary>
    private double kopfH = KopfH;
    /// <summary>
    /// Bus number to colour for the domain being planned or drawn; Farbe falls back to grey for
    /// buses missing here.
    /// </summary>
    private Dictionary<int, XColor> farben = [];
    /// <summary>
    /// Per component the reference texts drawn in italics under its cell, built by VerweiseSammeln
    /// for the current domain.
    /// </summary>
    private Dictionary<Bauteil, List<string>> verweise = [];

    /// <summary>
    /// Ordered smallest to largest because Zeichnen takes the first format that fits; width and
    /// height are landscape points.
    /// </summary>
    private static readonly (string Name, double W, double H)[] Formate =
        [("A3", 1191, 842), ("A2", 1684, 1191), ("A1", 2384, 1684), ("A0", 3370, 2384)];

    public AnlagenZeichnung(string datei, Func<string, byte[]> bilder)
    {
        this.datei = datei;
        // Registered before the fonts below are created, since F creates every font by family
        // name.
        TaltanorFontResolver.Register();
        fTitel = F(26, bold: true); fKopf = F(10); fModul = F(14, bold: true); fGruppe = F(10, bold: true);
        fGruppeKlein = F(8); fName = F(8.5, bold: true); fTyp = F(7); fTag = F(6.5, bold: true); fKlein = F(6.5);
        fVerweis = F(6.5, italic: true); fKnoten = F(9, bold: true); fBg = F(8.5, bold: true); fBgText = F(7.5);
    }

    /// <summary>A4-Blätter statt eines großen Blattes.</summary>
    public bool A4 { get; init; }
    /// <summary>
    /// Collects the model and routes to the A4 tiling or the single-sheet path; both return true or
    /// throw.
    /// </summary>
    public bool Print()
    {
        var modell = AnlagenModell.Sammeln();
        return A4 ? ZeichnenA4(modell) : Zeichnen(modell);
    }

    /// <summary>
    /// Bold wins over italic, so a call with both flags gets a bold, non-italic font.
    /// </summary>
    private static XFont F(double size, bool bold = false, bool italic = false)
        => new("Liberation Sans", size,
            bold ? XFontStyleEx.Bold : italic ? XFontStyleEx.Italic : XFontStyleEx.Regular);

    private bool Zeichnen(AnlagenModell modell)
    {
        using var doc = new PdfDocument();
        doc.Info.Title = $"{V2Texte.AZ_AnlagenZeichnung} {Path.GetFileName(modell.Datei)}";
        doc.Info.Creator = "ObsaTra Configurator";

        // The 4000 × 4000 size only bounds the measuring surface; nothing is drawn on it.
        mess = XGraphics.CreateMeasureContext(new XSize(4000, 4000), XGraphicsUnit.Point, XPageDirection.Downwards);

        // Für jede Domäne das kleinste Format suchen, auf dem alles Platz findet;
        // nur A0 darf auf mehrere Blätter verteilt werden.
        var geplant = new List<(DomaenenDaten d, string kind, double w, double h,
            List<KnotenPlan> kn, double busH, List<ModulPlan> mp, bool erstes)>();
        // First pass, planning only: for each domain find a format and the page contents, and
        // queue them in geplant; nothing is drawn here.
        foreach (var d in modell.Domaenen)
        {
            farben = [];
            var fi = 0;
            // The i-th participant gets Palette[i % 16], so colours repeat after 16 buses and a
            // repeated bus number keeps the colour of its last participant.
            foreach (var t in d.Teilnehmer) farben[t.Teil.Bus] = Palette[fi++ % Palette.Length];
            verweise = VerweiseSammeln(d);

            var gefunden = false;
            foreach (var (kind, pw, ph) in Formate)
            {
                // Only A0 may place a domain's modules on several sheets; smaller formats must
                // hold everything on one sheet or are skipped.
                var teilen = kind == "A0";
                kopfH = pw - 2 * Rand >= 1300 ? KopfH : 154;
                var kn = PlanKnoten(d, pw - 2 * Rand, out var busH);
                // Top of the module area on the first sheet, below header, bus and a gap. For A3
                // the usable width 1135 is below 1300, so kopfHier = 28 + 154 + busH + 18.
                var kopfHier = Rand + kopfH + busH + RahmenAbstand;
                // Lowest usable y, leaving room for the footer line; for A3 this is 842 − 28 − 20
                // = 794.
                var yMax = ph - Rand - A4Kopf;
                var blatt = yMax - kopfHier;
                // Less than 100 points left under the bus rules out this format, except on A0,
                // which can still continue on further sheets.
                if (!teilen && blatt < 100) continue;

                List<List<ModulPlan>>? seiten = null;
                // Tries the four layout rankings and keeps the packing with the fewest pages,
                // stopping as soon as one ranking gives a single page.
                for (strategie = 0; strategie <= 3; strategie++)
                {
                    var alle = new List<ModulPlan>();
                    var abgebrochen = false;
                    foreach (var m in d.Module)
                    {
                        // Space on a continuation sheet, whose modules start at y = 124. When the
                        // first sheet leaves less than half of that, modules are cut for the
                        // continuation height, since they will not fit on sheet one anyway.
                        var folgeH = yMax - 124;
                        var stuecke = PlanModulTeile(m, pw - 2 * Rand, teilen && blatt < folgeH * 0.5 ? folgeH : blatt, teilen);
                        // A null result means a module does not fit unsplit, which only happens
                        // below A0; this ranking is then abandoned.
                        if (stuecke is null) { abgebrochen = true; break; }
                        alle.AddRange(stuecke);
                    }
                    if (abgebrochen) continue;

                    // weniger Seiten gewinnen, bei Gleichstand die niedrigere letzte Seite
                    var v = Packen(alle, pw - 2 * Rand, kopfHier, yMax, 124);
                    // Fewer pages wins; with equal page count the packing whose last page ends
                    // higher wins, and an empty last page counts as bottom 0.
                    if (seiten is null || v.Count < seiten.Count ||
                        (v.Count == seiten.Count && v[^1].Select(m => m.Y + m.H).DefaultIfEmpty(0).Max() < seiten[^1].Select(m => m.Y + m.H).DefaultIfEmpty(0).Max()))
                        seiten = v;
                    if (seiten.Count == 1) break;
                }
                // Reset so that later layout calls outside this loop see the default
                // narrowest-first ranking.
                strategie = 0;
                // Below A0 only a one-page result is accepted; otherwise the next larger format is
                // tried.
                if (seiten is null || !(seiten.Count == 1 || teilen)) continue;

                // Each page gets a label such as "A0 (2/3)" when split, and its height grows past
                // the format when a placed module ends below it, keeping Rand + A4Kopf below the
                // lowest module.
                for (var s = 0; s < seiten.Count; s++)
                    geplant.Add((d, seiten.Count == 1 ? kind : $"{kind} ({s + 1}/{seiten.Count})", pw, double.Max(ph, seiten[s].Count == 0 ? ph : seiten[s].Max(m => m.Y + m.H) + Rand + A4Kopf), kn, busH, seiten[s], s == 0));
                gefunden = true; break;
            }
            // Stops the whole export; reached only when no format was accepted for a domain.
            if (!gefunden) throw new InvalidOperationException("Anlagen-Zeichnung: kein Blattformat gefunden");
        }

        // Total page count over all domains, printed in every footer as "page n of gesamt".
        var gesamt = geplant.Count;
        var nr = 0;
        foreach (var (d, kind, pw, ph, knoten, busH, module, erstes) in geplant)
        {
            nr++;
            var page = doc.AddPage();
            page.Width = XUnit.FromPoint(pw);
            page.Height = XUnit.FromPoint(ph);
            // Colours, references and header height are rebuilt for this page's domain, because
            // the planning pass left them at the values of the last domain planned.
            farben = [];
            var fi0 = 0;
            foreach (var t in d.Teilnehmer) farben[t.Teil.Bus] = Palette[fi0++ % Palette.Length];
            verweise = VerweiseSammeln(d);
            kopfH = pw - 2 * Rand >= 1300 ? KopfH : 154;
            using (var gfx = XGraphics.FromPdfPage(page))
            {
                // Every sheet gets a header; only the first sheet of a domain carries the CAN bus
                // and plain title, later ones get the continuation suffix.
                ZeichneKopf(gfx, modell, d, pw, erstes);
                if (erstes) ZeichneBus(gfx, d, knoten, busH);
                foreach (var m in module) ZeichneModul(gfx, m);
                // Footer text is anchored at its bottom-right corner at the right margin, slightly
                // inside the bottom margin.
                Text(gfx, string.Format(V2Texte.AZ_BlattFuss, nr, gesamt, kind, Path.GetFileName(modell.Datei)), fKlein, Grau, pw - Rand, ph - Rand + 6, XStringFormats.BottomRight);
            }

            Blaetter.Add(kind);
            var inv = CultureInfo.InvariantCulture;
            // Used extent: rightmost and lowest drawn object plus margin, with the bus nodes
            // counted only on the first sheet.
            var sw = double.Max(erstes ? knoten.Max(k => k.X + k.W) : 0, module.Count == 0 ? 0 : module.Max(m => m.X + m.W)) + Rand;
            var sh = double.Max(erstes ? Rand + kopfH + busH : Rand + KopfH, module.Count == 0 ? 0 : module.Max(m => m.Y + m.H)) + Rand;
            // Sum of module and node areas; divided below by the usable sheet area, this gives the
            // fill ratio in the statistics line.
            var flaeche = module.Sum(m => m.W * m.H) + (erstes ? knoten.Sum(k => k.W * k.H) : 0);
            // Fields: label, sheet size, used size, fill ratio, bus height, node and module
            // counts, then per module W×H×strands×cards×Baugruppen×largest key count, joined by
            // "|".
            Statistik.Add(string.Join(";", kind, pw.ToString("0", inv), ph.ToString("0", inv), sw.ToString("0", inv), sh.ToString("0", inv),
                (flaeche / ((pw - 2 * Rand) * (ph - 2 * Rand))).ToString("0.000", inv), busH.ToString("0", inv),
                erstes ? knoten.Count : 0, module.Count,
                string.Join("|", module.Select(m => $"{m.W.ToString("0", inv)}x{m.H.ToString("0", inv)}x{m.Gruppen.Sum(gp => gp.G.Straenge.Count)}x{m.Gruppen.Count}x{m.Baugruppen.Count}x{(m.Gruppen.Count == 0 ? 0 : m.Gruppen.Max(gp => gp.G.Tasten.Count))}"))));
        }
        // Restores the default so no later code sees a domain-specific header height.
        kopfH = KopfH;
        // Saving happens inside the using scope; the document is disposed on return.
        doc.Save(datei);
        return true;
    }

    /// <summary>Ein Zeichnungsteil (CAN-Übersicht oder Modul), der auf A4-Seiten gekachelt wird.</summary>
    private sealed class A4Block
    {
        /// <summary>
        /// Domain whose colours and references the block is drawn with.
        /// </summary>
        public required DomaenenDaten D;
        public required string Titel;
        /// <summary>
        /// X0/Y0 is the block's top-left in its own drawing coordinates and W/H its extent; tiles
        /// are cut from this rectangle.
        /// </summary>
        public double X0, Y0, W, H;
        /// <summary>
        /// Draws the whole block in block coordinates; ZeichnenA4 clips and transforms the graphics
        /// before calling it, once per tile.
        /// </summary>
        public required Action<XGraphics> Zeichne;
        /// <summary>
        /// Captured per block because the instance fields are shared and must be set back to these
        /// maps before Zeichne runs.
        /// </summary>
        public required Dictionary<int, XColor> Farben;
        public required Dictionary<Bauteil, List<string>> Verweise;
        /// <summary>
        /// Rectangles the tiler tries not to cut through.
        /// </summary>
        public List<XRect> Inhalt = [];
    }

    /// <summary>Eine A4-Kachel eines Blocks.</summary>
    private sealed class A4Seite
    {
        public required A4Block Block;
        /// <summary>
        /// X0..Y1 is the cut-out in block coordinates, S the scale applied on the page.
        /// </summary>
        public double X0, Y0, X1, Y1, S;
        /// <summary>
        /// Teil/Teile count tiles within the block; Zeile/Spalte are the tile's grid position and
        /// only count tiles that hold content.
        /// </summary>
        public int Teil, Teile, Zeile, Spalte;
        /// <summary>
        /// Nr is the page number across the whole document; Rechts and Unten are neighbour page
        /// numbers, 0 when there is none.
        /// </summary>
        public int Nr, Rechts, Unten;
    }

    /// <summary>
    /// Three passes: build one block per CAN overview and per module, cut each block into scaled
    /// tiles, then draw one A4 page per tile with headers, cut marks and footers.
    /// </summary>
    private bool ZeichnenA4(AnlagenModell modell)
    {
        using var doc = new PdfDocument();
        doc.Info.Title = $"{V2Texte.AZ_AnlagenZeichnung} {Path.GetFileName(modell.Datei)}";
        doc.Info.Creator = "ObsaTra Configurator";
        mess = XGraphics.CreateMeasureContext(new XSize(4000, 4000), XGraphicsUnit.Point, XPageDirection.Downwards);

        // Usable area: 842 − 48 = 794 wide and 595 − 48 − 20 − 22 = 505 high.
        double innenW = A4W - 2 * A4Rand, innenH = A4H - 2 * A4Rand - A4Kopf - A4Fuss;
        // Compact mode sorts Baugruppen by size, and the narrower widths below shrink every card;
        // both stay in effect on this instance afterwards.
        kompakt = true;
        LabelW = 120; ZelleW = 140; Abstand = RahmenAbstand; SpurAbstand = RahmenKopf; ZielW = 130;

        var bloecke = new List<A4Block>();
        foreach (var d in modell.Domaenen)
        {
            // A fresh dictionary per domain, so each block keeps its own colour map instead of one
            // that the next domain would overwrite.
            var fi = 0; var farben = new Dictionary<int, XColor>();
            foreach (var t in d.Teilnehmer) farben[t.Teil.Bus] = Palette[fi++ % Palette.Length];
            this.farben = farben;
            var verweise = VerweiseSammeln(d);
            this.verweise = verweise;
            // The A4 overview always uses the tall header with the legend below the title.
            kopfH = 154;
            // Bus width sized for a page scale of about 0.9: 794 / 0.9 − 56 ≈ 826 points, giving a
            // block of about 842 points that fits 794 at roughly 0.94.
            var busBreite = innenW / 0.9 - 2 * Rand;
            var knoten = PlanKnoten(d, busBreite, out var busH);
            // Copied into a local because the field is reset below; the draw closure puts it back
            // before drawing, since ZeichneBus and ZeichneKnoten read kopfH.
            var kopfHier = kopfH;
            // The overview is offset by A4Kopf in block space; the closure passes busBreite +
            // 2·Rand as sheet width, so ZeichneKopf picks the narrow layout whenever that stays
            // under 1300.
            var uebersicht = new A4Block
            {
                D = d, Titel = V2Texte.AZ_UebersichtCanBus, X0 = A4Kopf, Y0 = A4Kopf, W = busBreite + SpurPool, H = kopfHier + busH + SpurPool,
                Farben = farben, Verweise = verweise,
                Zeichne = g => { kopfH = kopfHier; ZeichneKopf(g, modell, d, busBreite + 2 * Rand, true); ZeichneBus(g, d, knoten, busH); },
            };
            // Protects the header region and every node, the node rectangle extended 24 points
            // downward to cover its bus stub.
            uebersicht.Inhalt.Add(new XRect(A4Kopf, A4Kopf, busBreite + SpurPool, kopfHier + 8));
            foreach (var k in knoten) uebersicht.Inhalt.Add(new XRect(k.X - 2, k.Y - 2, k.W + 4, k.H + 24));
            bloecke.Add(uebersicht);

            foreach (var m in d.Module)
            {
                // Width limit innenW / 0.8 ≈ 992 points, so a module at the minimum scale still
                // fits the page width and only its height needs cutting.
                var p = PlanModulA4(m, innenW / MinMassstab);
                // Module drawn at the origin of block space; ZeichneModul offsets everything by
                // p.X and p.Y.
                p.X = 0; p.Y = 0;
                // A 2-point border around the module so the frame stroke is not clipped.
                var block = new A4Block
                {
                    D = d, Titel = Titel(m), X0 = -2, Y0 = -2, W = p.W + 4, H = p.H + 4,
                    Farben = farben, Verweise = verweise, Zeichne = g => ZeichneModul(g, p),
                };
                block.Inhalt.AddRange(ModulRechtecke(p));
                bloecke.Add(block);
            }
        }
        // Restores the default header height after the planning pass.
        kopfH = KopfH;

        var seiten = new List<A4Seite>();
        foreach (var b in bloecke)
        {
            // Fit the whole block up to 1:1. When that needs less than 0.8, fit the width instead,
            // clamped to 0.8..1, and let the height run over several tiles. Example: 1200 × 400
            // gives min(0.66, 1.26) = 0.66, so the scale becomes 0.8 and the tiles are 992 × 631
            // block units.
            var skala = double.Min(1, double.Min(innenW / b.W, innenH / b.H));
            if (skala < MinMassstab) skala = double.Clamp(innenW / b.W, MinMassstab, 1d);
            // Tile sizes are page space divided by the scale, i.e. block units.
            var n = Kacheln(b, innenW / skala, innenH / skala);
            // sehr schmale Restkacheln: etwas kleiner skalieren, wenn das eine Seite spart
            if (n.Any(t => (t.X1 - t.X0) * skala < innenW * 0.25 || (t.Y1 - t.Y0) * skala < innenH * 0.25))
                for (var s2 = skala - 0.02; s2 >= 0.719; s2 -= 0.02)
                {
                    // Tried only when a tile would fill less than a quarter of the page width or
                    // height; steps down 0.02 at a time to just above 0.72 and keeps the first
                    // scale that needs fewer tiles.
                    var n2 = Kacheln(b, innenW / s2, innenH / s2);
                    if (n2.Count < n.Count) { skala = s2; n = n2; break; }
                }
            var teile = n.Select((t, i) => new A4Seite { Block = b, X0 = t.X0, Y0 = t.Y0, X1 = t.X1, Y1 = t.Y1, S = skala, Teil = i + 1, Teile = n.Count, Zeile = t.Zeile, Spalte = t.Spalte })
                .ToList();
            seiten.AddRange(teile);
        }
        // Pages are numbered in block order, and within a block in the order Kacheln produced the
        // tiles.
        for (var i = 0; i < seiten.Count; i++) seiten[i].Nr = i + 1;
        // Nachbarseiten rechts und unten, innerhalb des gleichen Blocks
        foreach (var v in seiten)
        {
            // Neighbours are searched only among tiles of the same block; pages from different
            // blocks never refer to each other.
            var sibs = seiten.Where(x => x.Block == v.Block).ToList();
            v.Rechts = sibs.FirstOrDefault(x => x.Zeile == v.Zeile && x.Spalte == v.Spalte + 1)?.Nr ?? 0;
            // Rows can be cut at different x positions, so the tile below is the one in the next
            // row whose left edge is closest.
            v.Unten = sibs.Where(x => x.Zeile == v.Zeile + 1).OrderBy(x => Math.Abs(x.X0 - v.X0)).FirstOrDefault()?.Nr ?? 0;
        }
        // One timestamp for all pages, formatted with the model's culture.
        var datum = DateTime.Now.ToString(V2Texte.AZ_DatumFormat, AnlagenModell.Kultur);
        foreach (var v in seiten)
        {
            var page = doc.AddPage();
            page.Width = XUnit.FromPoint(A4W); page.Height = XUnit.FromPoint(A4H);
            // The draw closures look up colours and references through the instance fields, so
            // these must be set to the block's domain before drawing.
            farben = v.Block.Farben;
            verweise = v.Block.Verweise;
            using var gfx = XGraphics.FromPdfPage(page);
            // Top-left of the tile area on the page, below the header band.
            const double x = A4Rand, y = A4Rand + A4Kopf;
            // The part suffix appears only for blocks cut into more than one tile.
            var titel = $"{V2Texte.AZ_AnlagenZeichnung} · {v.Block.D.Name} · {v.Block.Titel}" + (v.Teile > 1 ? $" · {string.Format(V2Texte.AZ_Teil, v.Teil, v.Teile)}" : "");
            Text(gfx, Kuerzen(titel, fGruppe, innenW - 200), fGruppe, Linienfarbe, A4Rand, A4Rand + 6, XStringFormats.CenterLeft);
            Text(gfx, Path.GetFileName(modell.Datei) + " · " + datum, fKlein, Grau, A4W - A4Rand, A4Rand + 6, XStringFormats.CenterRight);
            gfx.DrawLine(new XPen(Grau, 0.5), A4Rand, A4Rand + 14, A4W - A4Rand, A4Rand + 14);
            // Kachel klippen, sonst erscheint die Nachbarseite mit
            var bw = (v.X1 - v.X0) * v.S; var bh = (v.Y1 - v.Y0) * v.S;
            // Block coordinates are mapped by page = (x, y) + S·(p − (X0, Y0)). With S = 0.8 and
            // X0 = 992, block x 1000 lands at 24 + 0.8·8 = 30.4. The clip keeps neighbouring
            // content out, and Restore removes clip and transform before the page decorations.
            var state = gfx.Save();
            gfx.IntersectClip(new XRect(x, y, bw, bh));
            gfx.TranslateTransform(x, y); gfx.ScaleTransform(v.S); gfx.TranslateTransform(-v.X0, -v.Y0);
            v.Block.Zeichne(gfx);
            gfx.Restore(state);
            // anschließende Seiten mit Trennlinie markieren
            var linie = new XPen(Grau, 0.6) { DashStyle = XDashStyle.Dash };
            // Dashed edges mark every cut: right and bottom where a neighbour page exists, left
            // and top where the tile does not start at the block's own edge (1-point tolerance).
            if (v.Rechts > 0) gfx.DrawLine(linie, x + bw, y, x + bw, y + bh);
            if (v.Unten > 0) gfx.DrawLine(linie, x, y + bh, x + bw, y + bh);
            if (v.X0 > v.Block.X0 + 1) gfx.DrawLine(linie, x, y, x, y + bh);
            if (v.Y0 > v.Block.Y0 + 1) gfx.DrawLine(linie, x, y, x + bw, y);
            // Fußzeile: Verweise, Maßstab, Seitennummer
            var hinweise = new List<string>();
            if (v.Rechts > 0) hinweise.Add(string.Format(V2Texte.AZ_RechtsWeiter, v.Rechts));
            if (v.Unten > 0) hinweise.Add(string.Format(V2Texte.AZ_UntenWeiter, v.Unten));
            // Footer baseline, with a rule 10 points above it.
            var fy = A4H - A4Rand - 4;
            gfx.DrawLine(new XPen(Grau, 0.5), A4Rand, fy - 10, A4W - A4Rand, fy - 10);
            Text(gfx, string.Join(" · ", hinweise), fTyp, Leitungsfarbe, A4Rand, fy, XStringFormats.CenterLeft);
            // Scale is printed as a rounded percentage together with page n of the total.
            Text(gfx, string.Format(V2Texte.AZ_MassstabSeite, Math.Round(v.S * 100), v.Nr, seiten.Count), fTyp, Grau, A4W - A4Rand, fy, XStringFormats.CenterRight);
            Blaetter.Add("A4");
            var inv = CultureInfo.InvariantCulture;
            // Fields: page number, block index, part/parts, scale, neighbour flags, fill ratio,
            // block size, then "U" for the overview or "M" for a module.
            Statistik.Add(string.Join(";", "A4", v.Nr, bloecke.IndexOf(v.Block), v.Teil, v.Teile,
                v.S.ToString("0.00", inv), v.Rechts > 0 ? 1 : 0, v.Unten > 0 ? 1 : 0,
                (bw * bh / (innenW * innenH)).ToString("0.000", inv), v.Block.W.ToString("0", inv), v.Block.H.ToString("0", inv),
                v.Block.Titel == V2Texte.AZ_UebersichtCanBus ? "U" : "M"));
        }
        doc.Save(datei);
        return true;
    }

    /// <summary>Zerlegt einen Block in Kacheln; Schnittkanten werden möglichst in Lücken
    /// zwischen den Inhaltsrechtecken gelegt.</summary>
    private static List<(double X0, double Y0, double X1, double Y1, int Zeile, int Spalte)> Kacheln(A4Block b, double seiteW, double seiteH)
    {
        // Rows are cut first, then each horizontal strip is cut into columns using only the
        // content inside that strip.
        var kacheln = new List<(double X0, double Y0, double X1, double Y1, int Zeile, int Spalte)>();
        var rechts = b.X0 + b.W;
        var unten = b.Y0 + b.H;
        // Candidate row cuts sit 3 points above or below each content rectangle and are dropped
        // when they would fall inside any rectangle.
        var yKanten = b.Inhalt.SelectMany(r => new[] { r.Top - 3, r.Bottom + 3 })
            .Where(y => !b.Inhalt.Any(r => r.Top < y && y < r.Bottom)).ToList();
        var zeile = 0;
        foreach (var (y0, y1) in Segmente(b.Y0, unten, seiteH, yKanten))
        {
            // Content that overlaps this strip, including rectangles that cross its top or bottom
            // edge.
            var imStreifen = b.Inhalt.Where(r => r.Bottom > y0 && r.Top < y1).ToList();
            // Column cut candidates are computed the same way, but only against rectangles in this
            // strip.
            var xKanten = imStreifen.SelectMany(r => new[] { r.Left - 3, r.Right + 3 })
                .Where(x => !imStreifen.Any(r => r.Left < x && x < r.Right)).ToList();
            var spalte = 0;
            // Tiles without any content are skipped, so column numbers stay dense and may not
            // match the geometric position in other rows.
            foreach (var (x0, x1) in Segmente(b.X0, rechts, seiteW, xKanten))
                if (imStreifen.Any(r => r.Right > x0 && r.Left < x1))
                    kacheln.Add((x0, y0, x1, y1, zeile, spalte++));
            // A strip with no kept tile does not use up a row number.
            if (spalte > 0) zeile++;
        }
        return kacheln;
    }

    /// <summary>Teilt die Strecke start..ende in Abschnitte der Länge <paramref name="laenge"/>,
    /// endet aber bevorzugt an der weitesten Kandidatenkante jenseits von 35 %.</summary>
    private static List<(double Von, double Bis)> Segmente(double start, double ende, double laenge, List<double> kandidaten)
    {
        // Greedy cut from the start: each piece ends at the farthest candidate between 35 % and
        // 100 % of the length, or at the full length if there is none. Example: 0..1000, length
        // 400, candidates 150, 300, 390 gives (0, 390), then (390, 790), then (790, 1000).
        var segmente = new List<(double Von, double Bis)>();
        var pos = start;
        // Stops within 1 point of the end, so a leftover sliver under 1 point gets no tile.
        while (pos < ende - 1)
        {
            var grenze = pos + laenge;
            double bis;
            // The last piece simply runs to the end, even when it is short.
            if (grenze >= ende) bis = ende;
            else
            {
                var passend = kandidaten.Where(k => k > pos + laenge * 0.35 && k <= grenze).ToList();
                bis = passend.Count > 0 ? passend.Max() : grenze;
            }
            segmente.Add((pos, bis));
            pos = bis;
        }
        return segmente;
    }

    /// <summary>Rechtecke im Modul, die beim Kacheln nicht zerschnitten werden sollen.</summary>
    private List<XRect> ModulRechtecke(ModulPlan p)
    {
        // Title strip at the top left, at most 360 points wide.
        var rechtecke = new List<XRect> { new(0, 0, Math.Min(p.W, 360), RahmenKopf) };
        foreach (var gk in p.Gruppen)
        {
            // Card rectangles start 2 points lower than the card to leave its separator line
            // outside.
            double x = gk.X, y = gk.Y + 2, h = gk.H - 2;
            // Key-only cards protect their label column and each key track.
            if (gk.NurTasten)
            {
                rechtecke.Add(new XRect(x, y, LabelW - RahmenAbstand, h));
                for (var t = 0; t < gk.Tasten.Count; t++)
                    rechtecke.Add(new XRect(x + gk.XTasten + SpurPool + t * gk.Spur - 6, y, gk.Spur - 4, h));
            }
            else
            {
                // Full cards protect the label, the three cell columns, the tap column, each key
                // track and, when drawn, the cross-connection column.
                rechtecke.Add(new XRect(x, y, LabelW - RahmenAbstand, h));
                for (var z = 0; z < 3; z++)
                    rechtecke.Add(new XRect(x + LabelW + z * (ZelleW + Abstand), y, ZelleW + Abstand - 4, h));
                rechtecke.Add(new XRect(x + gk.XZiel, y, ZielW, h));
                for (var t = 0; t < gk.Tasten.Count; t++)
                {
                    var xt = x + gk.XTasten + SpurPool + t * gk.Spur;
                    rechtecke.Add(new XRect(xt - 6, y, gk.Spur - 4, h));
                }
                if (gk.Gezeichnet.Count > 0) rechtecke.Add(new XRect(x + gk.XQuer - 4, y, gk.QuerW + 4, h));
            }
        }
        // Baugruppen are protected as whole boxes, so the tiler prefers to cut between them.
        foreach (var bp in p.Baugruppen) rechtecke.Add(new XRect(bp.X, bp.Y, BgW, bp.H));
        // An empty module is protected as one piece.
        if (p.Gruppen.Count == 0 && p.Baugruppen.Count == 0) rechtecke.Add(new XRect(0, 0, p.W, p.H));
        return rechtecke;
    }

    /// <summary>Verteilt die Module auf Seiten; Teile eines Moduls nie auf eine frühere Seite
    /// als ihre Vorgänger.</summary>
    private static List<List<ModulPlan>> Packen(List<ModulPlan> module, double breite, double yStart, double yMax, double yFolgeseite)
    {
        // Starts with one empty page; new pages are appended only when a part fits none of the
        // allowed pages.
        var seiten = new List<List<ModulPlan>> { new() };
        // Page of the latest placed part of each module, so later parts are never placed on an
        // earlier page.
        var seite0 = new Dictionary<ModulDaten, int>();
        foreach (var m in module)
        {
            var anfang = seite0.TryGetValue(m.M, out var s) ? s : 0;
            int best = -1; double bx = 0, by = 0;
            // First-fit over the allowed pages: the first page where Stelle finds a spot ending at
            // or above yMax wins.
            for (var i = anfang; i < seiten.Count && best < 0; i++)
            {
                // Page 0 starts below the bus area, every other page at the continuation offset.
                var y0 = i == 0 ? yStart : yFolgeseite;
                var (px, py) = Stelle(seiten[i], m, breite, y0);
                // An empty continuation page also accepts a part that is too tall, so such a part
                // gets a page of its own and does not open new pages without end.
                if (py + m.H <= yMax || seiten[i].Count == 0 && i > 0) { best = i; bx = px; by = py; }
            }
            if (best < 0)
            {
                // Fallback: a new page, with the part placed by Stelle on it, which on an empty
                // page gives (Rand, yFolgeseite).
                seiten.Add([]);
                (best, bx, by) = (seiten.Count - 1, Stelle(seiten[^1], m, breite, yFolgeseite).X, Stelle(seiten[^1], m, breite, yFolgeseite).Y);
            }
            // Writes the chosen position into the plan itself; later drawing relies on these X and
            // Y values.
            m.X = bx; m.Y = by;
            seiten[best].Add(m);
            seite0[m.M] = best;
        }
        return seiten;
    }

    /// <summary>Höchstmögliche Position für ein Modul: links oder rechts neben bereits platzierten.</summary>
    private static (double X, double Y) Stelle(List<ModulPlan> platziert, ModulPlan m, double breite, double y0)
    {
        // Candidate x positions: the left margin and the right edge plus gap of each placed part.
        var xs = new List<double> { Rand }; xs.AddRange(platziert.Select(p => p.X + p.W + RahmenAbstand));
        // Ties stay with the leftmost candidate, because candidates run in ascending x and only a
        // strictly lower y (by more than 0.01) replaces the best.
        double bx = Rand, by = double.MaxValue;
        foreach (var x in xs.Distinct().OrderBy(v => v))
        {
            // A candidate is skipped when the part would run past the right edge; the left margin
            // is always allowed, so an oversized part still gets a position.
            if (x > Rand && x + m.W > Rand + breite) continue;
            // The part drops below every placed part it overlaps horizontally. Example: at x =
            // Rand with a placed part 28..328 ending at y 400, the candidate y is 418.
            var y = y0;
            foreach (var p in platziert)
                if (p.X < x + m.W && x < p.X + p.W) y = Math.Max(y, p.Y + p.H + RahmenAbstand);
            if (y < by - 0.01) { bx = x; by = y; }
        }
        return (bx, by);
    }

    /// <summary>Datenknoten unter dem Kopf, zeilenweise angeordnet.</summary>
    private List<KnotenPlan> PlanKnoten(DomaenenDaten d, double breite, out double busH)
    {
        // Module nodes come first, followed by CAN participants in model order; each node has
        // either Modul or T set.
        var kn = new List<KnotenPlan>();
        foreach (var m in d.Module) kn.Add(new KnotenPlan { Modul = m, Titel = Titel(m), Zeile2 = string.Format(V2Texte.AZ_SteuerungModul, m.Nr), Zeile3 = m.Terminiert ? V2Texte.AZ_CanAbschlussJa : V2Texte.AZ_CanAbschlussNein, W = ModulKnotenW, H = 52, Farbe = Linienfarbe });
        // Participant nodes grow 11 points per Belegung line so every capacity bar fits; their
        // colour comes from the bus colour map, so farben must be filled before this call.
        foreach (var t in d.Teilnehmer) kn.Add(new KnotenPlan { T = t, Titel = $"{t.Teil.Bus} · {t.Teil.Name}", Zeile2 = t.Platine, Zeile3 = string.Format(V2Texte.AZ_Besitzer, t.Besitzer) + (t.Terminiert ? $" · {V2Texte.AZ_Terminiert}" : "") + (t.Inaktiv ? $" · {V2Texte.AZ_Inaktiv}" : ""), W = KnotenW, H = 50 + 11 * t.Belegungen.Count, Farbe = farben[t.Teil.Bus] });
        // Nodes flow left to right from below the header, and reihe holds the tallest node of the
        // current row.
        var x = Rand; var y = Rand + kopfH + SpurPool; var reihe = 0.0;
        // Bus area height begins with the 16-point offset above the first row.
        var busH2 = SpurPool;
        foreach (var k in kn)
        {
            // Wraps to a new row when the node would overflow, except for a row's first node; each
            // wrap adds the row height plus 34 points for the bus line between rows.
            if (x > Rand && x + k.W > Rand + breite) { y += reihe + 34; busH2 += reihe + 34; x = Rand; reihe = 0; }
            k.X = x; k.Y = y;
            x += k.W + KnotenAbstand; reihe = Math.Max(reihe, k.H);
        }
        // Adds the last row and its bus gap. Example: rows of heights 52 and 72 give 16 + 86 + 106
        // = 208.
        busH = busH2 + reihe + 34;
        return kn;
    }

    /// <summary>
    /// Baugruppen longer than this are split into evenly sized parts.
    /// </summary>
    private const int MaxGlieder = 60;

    /// <summary>Eine Karte je Leitungsgruppe; zu viele Tasten werden (beim Teilen) auf
    /// eigene Tastenkarten verteilt.</summary>
    private List<GruppenPlan> PlanKarten(ModulDaten m, double breite, bool teilen)
    {
        // One or more cards per strand group, with widths and column offsets; LayoutModul later
        // aligns cards within a column.
        var gp = new List<GruppenPlan>();
        foreach (var g in m.Gruppen)
        {
            // Set of this group's strands for the membership test below.
            var straenge = g.Straenge.ToHashSet();
            // Only non-signal connections between the valves of two strands of this group are
            // drawn in the card's cross-connection column.
            var quer = m.Querverbindungen.Where(q => q.Art != VerbindungsArt.Signal && q.Von.ImStrang is not null && q.Nach.ImStrang is not null
                && straenge.Contains(q.Von.ImStrang) && straenge.Contains(q.Nach.ImStrang)
                && q.Von.Art == BauteilArt.Ventil && q.Nach.Art == BauteilArt.Ventil
                && q.Von.ImStrang.Ventil == q.Von && q.Nach.ImStrang.Ventil == q.Nach).ToList();
            // Groups with a tap target use the narrow 16-point key pitch; others use the wider
            // one, which has room for the recipe texts drawn beside each dot.
            var spur = g.Ziel is not null ? SpurPool : SpurAbstand;

            // Builds one card from the given keys; key-only cards draw no cross connections.
            GruppenPlan Karte(List<TastenBezug> tasten, string? zusatz, bool nurTasten)
            {
                var k = new GruppenPlan { G = g, Tasten = tasten, Gezeichnet = nurTasten ? [] : quer, Spur = spur, Zusatz = zusatz, NurTasten = nurTasten };
                // Label band height follows the longest rotated key label, capped at ModulKnotenW
                // plus 12 for padding, and is 0 without keys.
                double maxLbl = tasten.Select(t => mess.MeasureString(TastenLabel(t.Taste), fTyp).Width).DefaultIfEmpty(0).Max();
                k.TastenLabelH = tasten.Count > 0 ? Math.Min(maxLbl, ModulKnotenW) + 12 : 0;
                if (nurTasten)
                {
                    // Key-only card: one 26-point row per strand, and its width is the label
                    // column plus the key tracks.
                    k.H = A4Kopf + g.Straenge.Count * ZeileT + k.TastenLabelH + 8;
                    k.XQuer = k.XTasten = LabelW - QuerSpur;
                    k.QuerW = 0; k.TastenW = tasten.Count * spur + 2 * 12;
                    k.W = k.XZiel = k.XTasten + k.TastenW;
                    return k;
                }
                // Full card: 54 points per strand. Example with default widths (150, 160, 26):
                // XQuer = 150 + 3·186 − 26 = 682; two connections make QuerW 40; five keys at
                // pitch 16 make TastenW 104; so XZiel = 826 and W = 996.
                k.H = A4Kopf + g.Straenge.Count * ZeileH + k.TastenLabelH + 8;
                k.XQuer = LabelW + 3 * (ZelleW + Abstand) - Abstand;
                k.QuerW = quer.Count > 0 ? A4Kopf + QuerSpur * quer.Count : 6;
                k.XTasten = k.XQuer + k.QuerW;
                k.TastenW = tasten.Count > 0 ? tasten.Count * spur + 2 * 12 : 14;
                k.XZiel = k.XTasten + k.TastenW;
                k.W = k.XZiel + ZielW;
                return k;
            }

            // Card width without the key tracks, plus gaps, used to work out how many tracks still
            // fit the sheet width.
            var ohneTasten = LabelW + 3 * (ZelleW + Abstand) - Abstand + (quer.Count > 0 ? A4Kopf + QuerSpur * quer.Count : 6) + SpaltenAbstand + ZielW + SpaltenAbstand;
            // Only when splitting is allowed are keys limited to the width, and always to at least
            // four; otherwise every key stays on one card.
            var maxTasten = teilen ? Math.Max(4, (int)((breite - ohneTasten) / spur)) : int.MaxValue;
            if (g.Tasten.Count <= maxTasten) gp.Add(Karte(g.Tasten, null, false));
            else
            {
                // Too many keys: the main card keeps the valves with a note pointing to the key
                // cards.
                gp.Add(Karte([], string.Format(V2Texte.AZ_TastenSieheKarten, g.Tasten.Count), false));
                // Keys per key card, at least four; kanaele is the number of key cards, and s
                // spreads the keys evenly. Example: 50 keys, 20 per card gives 3 cards of 17, 17
                // and 16.
                var spaltenBreite = Math.Max(4, (int)((breite - 24 - LabelW - 24) / spur));
                var kanaele = (g.Tasten.Count + spaltenBreite - 1) / spaltenBreite;
                var s = (g.Tasten.Count + kanaele - 1) / kanaele;
                for (var c = 0; c < kanaele; c++)
                {
                    var tasten = g.Tasten.Skip(c * s).Take(s).ToList();
                    // Each key card names its key range out of the total.
                    gp.Add(Karte(tasten, string.Format(V2Texte.AZ_TastenVonBis, c * s + 1, c * s + tasten.Count, g.Tasten.Count), true));
                }
            }
        }
        return gp;
    }

    private List<Baugruppe> BaugruppenListe(ModulDaten m)
    {
        // Copy, so the module's own list is never modified.
        var l = m.Baugruppen.ToList();
        if (m.NichtZugeordnet.Count > 0)
        {
            // Components not assigned to any Baugruppe are collected into one extra group, drawn
            // with a dashed red frame.
            var rest = new Baugruppe { Titel = V2Texte.AZ_NichtZugeordnet, Untertitel = V2Texte.AZ_OhneLeitungBaugruppe };
            foreach (var b in m.NichtZugeordnet) rest.Glieder.Add((b.Typ, b, null));
            l.Add(rest);
        }
        // sehr lange Baugruppen in Teile zu höchstens MaxGlieder Gliedern aufteilen
        l = [.. l.SelectMany(b =>
        {
            if (b.Glieder.Count <= MaxGlieder) return new[] { b };
            // Split into n even parts: 130 members give n = 3 and je = 44, so 44, 44 and 42, each
            // titled with its part number.
            var n = (b.Glieder.Count + MaxGlieder - 1) / MaxGlieder; var je = (b.Glieder.Count + n - 1) / n;
            return Enumerable.Range(0, n).Select(i =>
            {
                var t = new Baugruppe { Titel = b.Titel, Untertitel = $"{(b.Untertitel is null ? "" : b.Untertitel + " · ")}{string.Format(V2Texte.AZ_Teil, i + 1, n)}", Kopf = b.Kopf };
                t.Glieder.AddRange(b.Glieder.Skip(i * je).Take(je));
                return t;
            }).ToArray();
        })];
        // Compact mode puts the largest groups first; equal sizes keep their order.
        if (kompakt) l = [.. l.OrderByDescending(b => b.Glieder.Count)];
        return l;
    }

    /// <summary>
    /// Title strip plus 14 points per member row, at least one row so an empty group has room for
    /// its placeholder text.
    /// </summary>
    private static double BgHoehe(Baugruppe b) => RahmenKopf + Math.Max(1, b.Glieder.Count) * ZeileBg + 4;

    /// <summary>Verteilt die Karten auf höchstens <paramref name="k"/> Spalten; die kleinste
    /// Spaltenhöhe wird per binärer Suche bestimmt.</summary>
    private static List<List<GruppenPlan>> Spalten(List<GruppenPlan> karten, int k)
    {
        // Greedy fill: a new column opens when the next card would push the column past the limit;
        // a column always takes at least one card.
        List<List<GruppenPlan>> Fuellen(double grenze)
        {
            var s = new List<List<GruppenPlan>> { new() };
            var h = 0.0;
            foreach (var c in karten)
            { if (s[^1].Count > 0 && h + c.H + QuerSpur > grenze) { s.Add([]); h = 0; } s[^1].Add(c); h += c.H + QuerSpur; }
            return s;
        }
        // Bounds for the column height: the tallest single card and the sum of all cards. Needs at
        // least one card, so LayoutModul calls this only with cards.
        var lo = karten.Max(c => c.H + QuerSpur); var hi = karten.Sum(c => c.H + QuerSpur);
        // Binary search for the lowest limit that still gives at most k columns, stopping after 40
        // steps or at 1-point precision.
        for (var i = 0; i < 40 && hi - lo > 1.0; i++)
        { var mid = (lo + hi) / 2; if (Fuellen(mid).Count <= k) hi = mid; else lo = mid; }
        // hi always satisfies the column limit, since at the sum of all cards everything fits in
        // one column.
        return Fuellen(hi);
    }

    private ModulPlan LayoutModul(ModulDaten m, string titel, List<GruppenPlan> karten, List<Baugruppe> bgs, int k, int kb)
    {
        // Cards come first in columns at the top, Baugruppen flow below them in their own columns.
        var p = new ModulPlan { M = m, Titel = titel };
        double x = RahmenPad, maxH = RahmenKopf;
        if (karten.Count > 0)
            foreach (var spalte in Spalten(karten, k))
            {
                // The first card in each column starts below the frame title.
                double y = RahmenPad + 20;
                // All cards in a column share the widest card's width.
                var bw = spalte.Max(c => c.W);
                foreach (var g in spalte)
                {
                    // Copies the card with its position in the module; full cards get their tap
                    // column moved to the right edge of the shared width, while key-only cards
                    // keep their own offset.
                    p.Gruppen.Add(new GruppenPlan { G = g.G, Tasten = g.Tasten, Zusatz = g.Zusatz, Gezeichnet = g.Gezeichnet, Spur = g.Spur, NurTasten = g.NurTasten,
                        X = x, Y = y, W = bw, H = g.H, TastenLabelH = g.TastenLabelH,
                        XQuer = g.XQuer, QuerW = g.QuerW, XTasten = g.XTasten, TastenW = g.TastenW, XZiel = g.NurTasten ? g.XZiel : bw - ZielW });
                    y += g.H + QuerSpur;
                }
                // maxH tracks the lowest card bottom; each column then moves right by its width
                // plus the column gap.
                maxH = Math.Max(maxH, y - 2); x += bw + SpaltenAbstand;
            }
        // Width covered by the card columns, without the trailing gap and the left padding.
        var kartenBreite = karten.Count > 0 ? x - SpaltenAbstand - RahmenPad : 0.0;
        // Also wide enough for kb Baugruppe columns, capped by the number of Baugruppen.
        kartenBreite = Math.Max(kartenBreite, Math.Min(kb, Math.Max(1, bgs.Count)) * (BgW + BgAbstand) - BgAbstand);
        // genug Breite für den Titel
        kartenBreite = Math.Max(kartenBreite, mess.MeasureString(titel, fModul).Width + 120);
        // Number of Baugruppe columns that fit the width, at least one. Example: width 1000 gives
        // (1000 + 12) / 262 = 3.86, so 3.
        var sp = Math.Max(1, (int)((kartenBreite + BgAbstand) / (BgW + BgAbstand)));
        // Baugruppen start below the cards, with half the padding as gap only when both kinds
        // exist.
        p.YBaugruppen = maxH + (bgs.Count > 0 && karten.Count > 0 ? RahmenPad / 2 : 0);
        var spaltenH = new double[sp];
        foreach (var b in bgs)
        {
            // Each Baugruppe goes into the currently shortest column, the leftmost one on ties.
            var sp2 = Array.IndexOf(spaltenH, spaltenH.Min());
            var h = BgHoehe(b);
            p.Baugruppen.Add(new BaugruppenPlan { B = b, X = RahmenPad + sp2 * (BgW + BgAbstand), Y = p.YBaugruppen + spaltenH[sp2], H = h });
            spaltenH[sp2] += h + RahmenPad;
        }
        double hoehe = spaltenH.Max();
        // An empty module still gets a 24-point body for its placeholder text.
        if (karten.Count == 0 && bgs.Count == 0) hoehe = 24;
        p.W = kartenBreite + 2 * RahmenPad;
        p.H = p.YBaugruppen + hoehe + RahmenPad;
        return p;
    }

    /// <summary>Probiert 1..10 Kartenspalten und 1..12 Baugruppenspalten und wählt je nach
    /// <see cref="strategie"/> unter den passenden Varianten.</summary>
    private ModulPlan BestesLayout(ModulDaten m, string titel, List<GruppenPlan> karten, List<Baugruppe> bgs, double breite, double hoehe, out bool passt)
    {
        // Every combination of up to 10 card columns and up to 12 Baugruppe columns is laid out in
        // full, at most 120 layouts.
        var alle = new List<ModulPlan>();
        var maxK = Math.Max(1, Math.Min(karten.Count, 10));
        var maxB = Math.Max(1, Math.Min(bgs.Count, 12));
        for (var k = 1; k <= maxK; k++) for (var b = 1; b <= maxB; b++) alle.Add(LayoutModul(m, titel, karten, bgs, k, b));
        // Half a point of tolerance absorbs rounding.
        var passend = alle.Where(p => p.W <= breite + 0.5 && p.H <= hoehe + 0.5).ToList();
        passt = passend.Count > 0;
        if (!passt)
        {
            // Nothing fits both ways: the lowest layout that fits the width is returned, and when
            // even the width is exceeded, the narrowest. passt tells callers to split or to reject
            // the result.
            var r1 = alle.Where(p => p.W <= breite + 0.5).ToList();
            if (r1.Count <= 0) return alle.OrderBy(p => p.W).First();
            return r1.OrderBy(p => p.H).ThenBy(p => p.W).First();
        }
        // Ranking per strategy: 0 narrowest, then lowest; 3 lowest, then narrowest; 1 area in
        // buckets of 20,000 square points, then narrowest; any other value the layout with the
        // smallest larger fill fraction of width or height, then the smallest area.
        return strategie switch
        {
            0 => passend.OrderBy(p => p.W).ThenBy(p => p.H).First(),
            3 => passend.OrderBy(p => p.H).ThenBy(p => p.W).First(),
            1 => passend.OrderBy(p => Math.Round(p.W * p.H / 20000)).ThenBy(p => p.W).First(),
            _ => passend.OrderBy(p => Math.Max(p.W / breite, p.H / hoehe)).ThenBy(p => p.W * p.H).First(),
        };
    }

    /// <summary>Modul komplett oder in Teile zerlegt; ohne <paramref name="teilen"/> null, wenn es nicht passt.</summary>
    private List<ModulPlan>? PlanModulTeile(ModulDaten m, double breite, double hoehe, bool teilen)
    {
        // Cards are planned with splitting enabled or disabled to match, so key cards appear only
        // when splitting is allowed.
        var karten = PlanKarten(m, breite, teilen);
        var bgs = BaugruppenListe(m);
        var p = BestesLayout(m, Titel(m), karten, bgs, breite, hoehe, out var ok);
        if (ok) return [p];
        // Not allowed to split: the caller treats null as "this format or strategy fails".
        if (!teilen) return null;
        // Pieces are built greedily, starting with one empty piece.
        var stuecke = new List<(List<GruppenPlan> K, List<Baugruppe> B)> { ([], []) };
        // Cards first, then Baugruppen, in their planned order; each unit is either a card or a
        // Baugruppe.
        foreach (var einheit in karten.Cast<object>().Concat(bgs))
        {
            var (k, b) = stuecke[^1];
            var karte = einheit as GruppenPlan;
            var gruppe = einheit as Baugruppe;
            var neu = karte is not null ? k.Append(karte).ToList() : k;
            var neuB = gruppe is not null ? b.Append(gruppe).ToList() : b;
            // Tests whether the current piece plus this unit still fits; the layout itself is
            // discarded.
            BestesLayout(m, Titel(m), neu, neuB, breite, hoehe, out var ok2);
            // A unit that overflows starts a new piece; a unit that does not fit even on an empty
            // piece stays alone in its piece, which is then oversized.
            if (!ok2 && k.Count + b.Count > 0)
                stuecke.Add((karte is null ? new List<GruppenPlan>() : [karte], gruppe is null ? new List<Baugruppe>() : [gruppe]));
            else stuecke[^1] = (neu, neuB);
        }
        // Each piece is laid out again with the active strategy and titled with its part number.
        return stuecke.Select((s, i) => BestesLayout(m, Titel(m) + $"  ({string.Format(V2Texte.AZ_Teil, i + 1, stuecke.Count)})", s.K, s.B, breite, hoehe, out _)).ToList();
    }

    /// <summary>Modul für die A4-Ausgabe: ohne Höhengrenze, geringste Höhe bevorzugt.</summary>
    private ModulPlan PlanModulA4(ModulDaten m, double breite)
    {
        var alt = strategie;
        // Strategy 3 with unlimited height: the lowest layout within the width, which the tiler
        // then cuts vertically.
        strategie = 3;
        var p = BestesLayout(m, Titel(m), PlanKarten(m, breite, true), BaugruppenListe(m), breite, double.MaxValue, out _);
        strategie = alt;
        return p;
    }

    /// <summary>
    /// A name that already begins with up to two letters and the module number (leading zeros
    /// allowed) as a whole word is kept. Example: Nr 3 keeps "M03 Bar", while "Bar" becomes "M03
    /// Bar".
    /// </summary>
    private static string Titel(ModulDaten m) => Regex.IsMatch(m.Name, $@"^[A-Za-z]{{0,2}}0*{m.Nr}\b") ? m.Name : $"M{m.Nr:D2}  {m.Name}";
    /// <summary>
    /// The key's address is appended in brackets when it exists.
    /// </summary>
    private static string TastenLabel(Bauteil t) => t.Name + (t.Adresse is not null ? $" ({t.Adresse})" : "");

    /// <summary>Verweise je Bauteil aus den Baugruppen und den Signal-Querverbindungen.</summary>
    private static Dictionary<Bauteil, List<string>> VerweiseSammeln(DomaenenDaten d)
    {
        // Texts per component, with duplicate texts dropped.
        var v = new Dictionary<Bauteil, List<string>>();
        // Null components are ignored, and a list is created on first use.
        void Hinzu(Bauteil? b, string text) { if (b is null) return; if (!v.TryGetValue(b, out var l)) v[b] = l = []; if (!l.Contains(text)) l.Add(text); }
        foreach (var mod in d.Module)
        {
            // Members of a Baugruppe that sit on a strand get a reference "group title, head name:
            // member type".
            foreach (var bg in mod.Baugruppen)
                foreach (var g in bg.Glieder.Where(x => x.Item2 is not null && x.Item2.ImStrang is not null))
                    Hinzu(g.Item2, bg.Titel + (string.IsNullOrEmpty(bg.Kopf?.Name) ? "" : $" {bg.Kopf.Name}") + $": {g.Item1}");
            // A signal connection marks both ends: the source names the target and its address,
            // the target names the signal and the source.
            foreach (var q in mod.Querverbindungen.Where(q => q.Art == VerbindungsArt.Signal))
            { Hinzu(q.Von, $"{q.Text} → {q.Nach.Name}" + (q.Nach.Adresse is not null ? $" ({q.Nach.Adresse})" : "")); Hinzu(q.Nach, string.Format(V2Texte.AZ_SignalVon, q.Text, q.Von.Name)); }
        }
        return v;
    }

    // ---------------------------------------------------------------- Kopf + CAN-Bus

    private void ZeichneKopf(XGraphics g, AnlagenModell modell, DomaenenDaten d, double w, bool erstes)
    {
        // Same 1300-point rule as kopfH: wide sheets put the 628 × 66 legend box to the right at y
        // 32, narrow ones put it at x 36 and y 100, below the title lines.
        var breit = (w - 2 * Rand) >= 1300;
        var b = breit ? w - Rand - 620 : ZelleH; var c = breit ? 32.0 : 100.0;
        // Width available for the file and summary lines: up to the legend box on wide sheets, the
        // full width on narrow ones.
        double lia = (breit ? b - A4Kopf : w - Rand) - Rand;
        Text(g, V2Texte.AZ_AnlagenZeichnung + (erstes ? "" : $" {V2Texte.AZ_Fortsetzung}"), fTitel, Linienfarbe, Rand, Rand, XStringFormats.TopLeft);
        Text(g, Kuerzen(string.Format(V2Texte.AZ_DateiName, modell.Datei), fKopf, lia), fKopf, Linienfarbe, Rand, 62, XStringFormats.TopLeft);
        // Domain number, or a dash when it is negative, then name, module count, participant
        // count, strand total and the current date.
        Text(g, Kuerzen(string.Format(V2Texte.AZ_KopfZeile, d.Nr < 0 ? "–" : d.Nr.ToString(), d.Name, d.Module.Count, d.Teilnehmer.Count, d.Module.Sum(m => m.Straenge.Count()), DateTime.Now.ToString(V2Texte.AZ_DatumFormat, AnlagenModell.Kultur)), fKopf, lia), fKopf, Linienfarbe, Rand, 77, XStringFormats.TopLeft);

        var f = new XPen(Grau, 0.5);
        // Legend frame drawn 8 points left of and 4 points above the legend origin b, c.
        g.DrawRectangle(f, b - 8, c - 4, 628, 66);
        Text(g, V2Texte.AZ_Legende, fGruppe, Linienfarbe, b, c, XStringFormats.TopLeft);
        // lh is the y of the current legend line; dx shifts later items right when a measured
        // label runs into the next fixed slot.
        var lh = c + A4Kopf; double dx = 0;
        // Abstand, damit die nächste Legendenlinie nicht am Text klebt
        void Rueck(string text, XFont font, double xText, double xNaechst) => dx = Math.Max(dx, xText + mess.MeasureString(text, font).Width + 8 - xNaechst);
        // Each sample is drawn at a fixed offset plus dx. Rueck raises dx so the next sample
        // starts 8 points after the text. Example: text at 40, 100 wide, next slot 130 gives dx =
        // 40 + 100 + 8 − 130 = 18.
        g.DrawLine(new XPen(Leitungsfarbe, 3), b, lh, b + 34, lh);
        Text(g, V2Texte.AZ_Getraenkeleitung, fTyp, Linienfarbe, b + 40, lh, XStringFormats.CenterLeft);
        Rueck(V2Texte.AZ_Getraenkeleitung, fTyp, 40, 130);
        g.DrawLine(new XPen(PostmixFarbe, 1.2) { DashStyle = XDashStyle.Dash }, b + dx + 130, lh, b + dx + 164, lh);
        Text(g, V2Texte.AZ_PostmixLegende, fTyp, Linienfarbe, b + dx + ModulKnotenW, lh, XStringFormats.CenterLeft);
        Rueck(V2Texte.AZ_PostmixLegende, fTyp, dx + ModulKnotenW, 290);
        g.DrawLine(new XPen(HilfsFarbe, 1.2) { DashStyle = XDashStyle.DashDot }, b + dx + 290, lh, b + dx + 324, lh);
        Text(g, V2Texte.AZ_Hilfsventil, fTyp, Linienfarbe, b + dx + 330, lh, XStringFormats.CenterLeft);
        Rueck(V2Texte.AZ_Hilfsventil, fTyp, dx + 330, 400);
        g.DrawLine(new XPen(Linienfarbe, 3), b + dx + 400, lh, b + dx + 434, lh);
        Text(g, V2Texte.AZ_CanBus, fTyp, Linienfarbe, b + dx + 440, lh, XStringFormats.CenterLeft);
        // Second legend line: key marker and address tag sample; dx restarts at 0.
        lh += A4Kopf; dx = 0;
        g.DrawLine(new XPen(TastenFarbe, 0.8), b + 17, lh - 8, b + 17, lh + 8);
        g.DrawEllipse(new XSolidBrush(TastenFarbe), b + 14, lh - 3, 6, 6);
        Text(g, V2Texte.AZ_TasteNutztLeitung, fTyp, Linienfarbe, b + 40, lh, XStringFormats.CenterLeft);
        Rueck(V2Texte.AZ_TasteNutztLeitung, fTyp, 40, 230);
        // Sample address tag in the first palette colour, followed by its explanation.
        Tag(g, "24·3", Palette[0], b + dx + 230, lh - 5); Text(g, V2Texte.AZ_CanAdresseLegende, fTyp, Linienfarbe, b + dx + 262, lh, XStringFormats.CenterLeft);
        lh += SpurPool;
        // Third line: the italic reference note, cut to the box width.
        Text(g, Kuerzen(V2Texte.AZ_KursivLegende, fKlein, 616), fKlein, Grau, b, lh, XStringFormats.CenterLeft);
    }

    private void ZeichneBus(XGraphics g, DomaenenDaten d, List<KnotenPlan> knoten, double busH)
    {
        // Bus lines use the dark line colour, 3 points wide, like the CAN sample in the legend.
        var busF = new XPen(Linienfarbe, 3);
        // je Knotenzeile eine Busleitung mit Abzweigpunkten
        foreach (var zeile in knoten.GroupBy(k => k.Y).OrderBy(r => r.Key))
        {
            var y = zeile.Max(k => k.Y + k.H) + SpurPool; var links = zeile.Min(k => k.X + k.W / 2); var rechts = zeile.Max(k => k.X + k.W / 2);
            g.DrawLine(busF, links - QuerSpur, y, rechts + QuerSpur, y);
            // A stub and a dot join each node's bottom centre to the bus, and the node is drawn on
            // top.
            foreach (var k in zeile) { g.DrawLine(new XPen(Linienfarbe, 1.5), k.X + k.W / 2, k.Y + k.H, k.X + k.W / 2, y); g.DrawEllipse(new XSolidBrush(Linienfarbe), k.X + k.W / 2 - 3, y - 3, 6, 6); ZeichneKnoten(g, k); }
        }
        // Verbinder zwischen benachbarten Zeilen
        var zeilen = knoten.GroupBy(k => k.Y).OrderBy(r => r.Key).ToList();
        for (var i = 0; i + 1 < zeilen.Count; i++)
        {
            var yOben = zeilen[i].Max(k => k.Y + k.H) + SpurPool; var yUnten = zeilen[i + 1].Max(k => k.Y + k.H) + SpurPool;
            // A connector leaves the right end of the upper bus, runs 12 points down, left to 14
            // points before the next row's first node centre, down to that row's bus and right
            // onto it.
            var rechts = zeilen[i].Max(k => k.X + k.W / 2) + QuerSpur; var links = zeilen[i + 1].Min(k => k.X + k.W / 2) - QuerSpur;
            var yMitte = yOben + 12;
            g.DrawLines(busF, [new(rechts, yOben), new(rechts, yMitte), new(links - 14, yMitte), new(links - 14, yUnten), new(links, yUnten)]);
        }
        // Bus name sits just under the header, so it depends on kopfH being set for this domain.
        Text(g, string.Format(V2Texte.AZ_CanBusName, d.Name), fGruppeKlein, Grau, Rand, Rand + kopfH + 2, XStringFormats.TopLeft);
    }

    private void ZeichneKnoten(XGraphics g, KnotenPlan k)
    {
        // Node header band in the node colour at alpha 28, i.e. a light tint.
        var f = k.Farbe; var transparent = XColor.FromArgb(28, f.R, f.G, f.B);
        var pen = new XPen(f, k.Modul is not null ? 2 : 1.4);   // Steuerungsmodule mit dickerem Rand
        g.DrawRoundedRectangle(pen, new XSolidBrush(XColors.White), k.X, k.Y, k.W, k.H, 8, 8);
        g.DrawRoundedRectangle(new XSolidBrush(transparent), k.X, k.Y, k.W, RahmenAbstand, 8, 8);
        Text(g, Kuerzen(k.Titel, fKnoten, k.W - QuerSpur), fKnoten, f, k.X + 6, k.Y + 9, XStringFormats.CenterLeft);
        Text(g, Kuerzen(k.Zeile2, fTyp, k.W - QuerSpur), fTyp, Linienfarbe, k.X + 6, k.Y + 24, XStringFormats.CenterLeft);
        Text(g, Kuerzen(k.Zeile3, fTyp, k.W - QuerSpur), fTyp, Grau, k.X + 6, k.Y + 35, XStringFormats.CenterLeft);
        // Module nodes end after three text lines; participant nodes also list their capacity
        // lines.
        if (k.T is null) return;
        var y = k.Y + 48;
        foreach (var b in k.T.Belegungen)
        {
            Text(g, b.Art, fTyp, Linienfarbe, k.X + 6, y, XStringFormats.CenterLeft);
            // Balken: Belegung relativ zur Kapazität
            double bx = k.X + 80, bw = 70;
            // With a capacity of 0 there is no bar, and only the used count is printed.
            if (b.Max > 0)
            {
                g.DrawRectangle(new XPen(Grau, 0.4), bx, y - 3, bw, 6);
                // The bar is capped at full length; when use exceeds capacity it turns red and so
                // does the count.
                var frac = Math.Min(1, (double)b.Belegt / b.Max);
                if (frac > 0)
                    g.DrawRectangle(new XSolidBrush(b.Belegt > b.Max ? XColors.Red : f), bx, y - 3, bw * frac, 6);
            }
            Text(g, b.Belegt + (b.Max > 0 ? $" / {b.Max}" : ""), fTyp, b.Belegt > b.Max && b.Max > 0 ? XColors.Red : Linienfarbe, k.X + k.W - 6, y, XStringFormats.CenterRight);
            y += 11;
        }
    }

    private void ZeichneModul(XGraphics g, ModulPlan p)
    {
        var m = p.M; double x = p.X; double y = p.Y;
        // White module frame with a light grey 24-point title strip.
        g.DrawRoundedRectangle(new XPen(Linienfarbe, 1.6), new XSolidBrush(XColors.White), x, y, p.W, p.H, QuerSpur, QuerSpur);
        g.DrawRoundedRectangle(new XSolidBrush(Hellgrau), x, y, p.W, 24, QuerSpur, QuerSpur);
        // Title cut to leave about 110 points on the right for the strand and Baugruppe counts.
        Text(g, Kuerzen(p.Titel, fModul, p.W - 24 - 110), fModul, Linienfarbe, x + 12, y + RahmenPad, XStringFormats.CenterLeft);
        Text(g, string.Format(V2Texte.AZ_LeitungenBaugruppen, m.Straenge.Count(), m.Baugruppen.Count), fTyp, Grau, x + p.W - 12, y + RahmenPad, XStringFormats.CenterRight);

        // A module with neither cards nor Baugruppen shows only a placeholder line.
        if (p.Gruppen.Count == 0 && p.Baugruppen.Count == 0)
        { Text(g, V2Texte.AZ_KeineKomponenten, fTyp, Grau, x + 12, y + RahmenKopf + 6, XStringFormats.CenterLeft); return; }
        // Kopfzeilen je Kartenspalte einmal
        var yHeader = y + RahmenKopf - 1;
        // Cards are grouped by column x; the first full card in each column supplies the column
        // headings, and a column of only key cards gets none.
        foreach (var Header in p.Gruppen.GroupBy(c => c.X).Select(c => c.FirstOrDefault(k => !k.NurTasten)).OfType<GruppenPlan>())
        {
            var xh = x + Header.X;
            var spalten = new[] { V2Texte.AZ_Leitung, Ausgabetexte.EmptyIndicator, Ausgabetexte.FlowCounter, V2Texte.AZ_VentilPumpe };
            // Heading offsets match the label column and the three cell columns that ZeichneGruppe
            // uses.
            var lx = new[] { 0.0, LabelW, LabelW + ZelleW + Abstand, LabelW + 2 * (ZelleW + Abstand) };
            for (var i = 0; i < spalten.Length; i++) Text(g, spalten[i], fKlein, Grau, xh + lx[i], yHeader, XStringFormats.BottomLeft);
            Text(g, V2Texte.AZ_ZapfstelleVentilgruppe, fKlein, Grau, xh + Header.XZiel, yHeader, XStringFormats.BottomLeft);
        }
        // Card and Baugruppe positions are relative to the module, so the module's own X, Y are
        // added here.
        foreach (var gk in p.Gruppen)
            if (gk.NurTasten) ZeichneTastenKarte(g, gk, x + gk.X, y + gk.Y);
            else ZeichneGruppe(g, gk, x + gk.X, y + gk.Y);

        foreach (var bp in p.Baugruppen) ZeichneBaugruppe(g, bp, x + bp.X, y + bp.Y);
    }

    private void ZeichneGruppe(XGraphics g, GruppenPlan gp, double x0, double y)
    {
        var gruppe = gp.G;
        // Light separator across the full card width.
        g.DrawLine(new XPen(Hellgrau, 1), x0, y + 2, x0 + gp.W, y + 2);
        Text(g, gruppe.Titel, fGruppe, Linienfarbe, x0, y + 11, XStringFormats.CenterLeft);
        // Group subtitle and card note are joined with " · ", empty parts left out, and placed
        // after the measured title.
        var zusatzText = string.Join(" · ", new[] { gruppe.Untertitel, gp.Zusatz }.Where(t => !string.IsNullOrEmpty(t)));
        if (zusatzText.Length > 0)
        {
            var titelBreite = mess.MeasureString(gruppe.Titel, fGruppe).Width + 8;
            Text(g, Kuerzen(zusatzText, fGruppeKlein, gp.W - titelBreite), fGruppeKlein, Grau, x0 + titelBreite, y + 11, XStringFormats.CenterLeft);
        }
        // Strand rows start 20 points below the card top.
        var y0 = y + A4Kopf;
        var xZ = x0 + gp.XZiel;
        var rohr = new XPen(Leitungsfarbe, 3);
        var zeilen = new List<(Strang S, double Y)>();
        var zeileUeber = new Dictionary<Strang, double>();
        foreach (var s in gruppe.Straenge)
        {
            var top = y0 + 9 - 6;
            var yStrang = top + RahmenAbstand;
            zeileUeber[s] = top;
            zeilen.Add((s, yStrang));
            // The pipe runs from just left of the cells to the tap column and ends in a
            // right-pointing arrow.
            g.DrawLine(rohr, x0 + LabelW - 14, yStrang, xZ, yStrang);
            Pfeil(g, Leitungsfarbe, xZ, yStrang, 1);
            Text(g, Kuerzen(s.Titel, fName, LabelW - A4Fuss), fName, Linienfarbe, x0, yStrang - 7, XStringFormats.CenterLeft);
            Text(g, Kuerzen(s.Typ + (s.Zusatz is null ? "" : $" · {s.Zusatz}"), fTyp, LabelW - A4Fuss), fTyp, Grau, x0, yStrang + 5, XStringFormats.CenterLeft);
            double xb = x0 + LabelW;
            foreach (var b in new[] { s.Leermelder, s.Zaehler, s.Ventil })
            {
                // Leak detector, counter and valve, in this order; a missing component shows a
                // dash.
                if (b is not null) Zelle(g, b, xb, top); else Text(g, "—", fTyp, Grau, xb + ZelleW / 2, yStrang - 8, XStringFormats.Center);
                xb += ZelleW + Abstand;
            }
            // Advances to the next strand row, so after the loop y0 is the bottom of the last row.
            y0 += ZeileH;
        }
        // Querverbindungen in eigener Spalte rechts der Zellen
        var qi = 0;
        foreach (var v in gp.Gezeichnet)
        {
            // Each connection gets its own vertical lane, 10 points apart, inside the
            // cross-connection column; x3 is the right edge of the cell columns.
            double xq = x0 + gp.XQuer + QuerSpur + QuerSpur * qi++; double x3 = x0 + LabelW + 3 * (ZelleW + Abstand) - Abstand;
            // Both ends are 11 points below their strand's cell top, about where the valve cell
            // sits; the strands are known to be in this group by the filter in PlanKarten.
            var yVon = zeileUeber[v.Von.ImStrang!] + RahmenAbstand - 7; var yNach = zeileUeber[v.Nach.ImStrang!] + RahmenAbstand - 7;
            var farbe = v.Art == VerbindungsArt.Postmix ? PostmixFarbe : HilfsFarbe;
            // Postmix links are orange and dashed, every other drawn kind violet and dash-dotted,
            // as in the legend.
            var q = new XPen(farbe, 1.2) { DashStyle = v.Art == VerbindungsArt.Postmix ? XDashStyle.Dash : XDashStyle.DashDot };
            g.DrawLines(q, [new(x3, yVon), new(xq, yVon), new(xq, yNach), new(x3, yNach)]);
            // The arrow points left into the target valve's cell.
            Pfeil(g, farbe, x3, yNach, -1);
            Text(g, v.Text, fKlein, farbe, xq + 2, (yVon + yNach) / 2, XStringFormats.CenterLeft);
        }

        // Zapfstelle als verbindender Vorhang
        if (zeilen.Count > 0)
        {
            // The tap box spans from 20 points above the first pipe to 20 points below the last,
            // so it bridges all strands of the group.
            var oben = zeilen[0].Y - A4Kopf; var unten = zeilen[^1].Y + A4Kopf;
            var rand = new XPen(Linienfarbe, 1.4);
            g.DrawRoundedRectangle(rand, new XSolidBrush(XColor.FromArgb(244, 248, 253)), xZ + 6, oben, ZielW - 6, unten - oben, 8, 8);
            // Without a tap target the group's own title and subtitle fill the box.
            var zielName = gruppe.Ziel is not null ? gruppe.Ziel.Name : gruppe.Titel;
            var zielTyp = gruppe.Ziel is not null ? gruppe.Ziel.Typ : gruppe.Untertitel;
            Text(g, Kuerzen(zielName, fName, ZielW - SpurPool), fName, Linienfarbe, xZ + 12, oben + 11, XStringFormats.CenterLeft);
            Text(g, Kuerzen(zielTyp ?? "", fTyp, ZielW - SpurPool), fTyp, Grau, xZ + 12, oben + 22, XStringFormats.CenterLeft);
            Symbol(g, BauteilArt.Zapfstelle, xZ + ZielW - 26, oben + 6, Linienfarbe, 24);
        }

        // Key tracks need at least one strand to anchor them.
        if (gp.Tasten.Count > 0 && zeilen.Count > 0)
        {
            // je Taste eine senkrechte Spur, Punkte an den genutzten Leitungen
            var yTop = zeilen[0].Y - 12;
            // Tracks end 2 points below the last strand row, where the rotated labels start.
            var unten = y0 + 2;
            var weg = new XPen(TastenFarbe, 0.7);
            Text(g, V2Texte.AZ_Tasten, fKlein, Grau, x0 + gp.XTasten + 4, y + 11, XStringFormats.CenterLeft);
            for (var t = 0; t < gp.Tasten.Count; t++)
            {
                var b = gp.Tasten[t]; double spur = x0 + gp.XTasten + SpurPool + t * gp.Spur;
                g.DrawLine(weg, spur, yTop, spur, unten);
                // The strands a key uses are grouped, so each strand gets one dot even when the
                // key has several entries on it.
                foreach (var grp in b.Straenge.GroupBy(x => x.Item1))
                    if (zeileUeber.ContainsKey(grp.Key))
                    {
                        var yZeile = zeilen.First(z => z.S == grp.Key).Y;
                        g.DrawEllipse(new XSolidBrush(TastenFarbe), spur - 3.2, yZeile - 3.2, 6.4, 6.4);
                        // Recipe texts appear only for groups without a tap target, stacked upward
                        // 7 points apart with the first entry topmost.
                        if (gruppe.Ziel is null)
                        {
                            double ty = yZeile - 6;
                            foreach (var rezept in grp.Select(x => KurzRezept(x.Item2)).Reverse())
                            { Text(g, rezept, fKlein, TastenFarbe, spur + 3, ty, XStringFormats.BottomLeft); ty -= 7; }
                        }
                    }
                // Tastenname senkrecht unter der Spur
                var state = g.Save(); g.RotateAtTransform(90, new XPoint(spur, unten + 2));
                Text(g, Kuerzen(TastenLabel(b.Taste), fTyp, gp.TastenLabelH - 6), fTyp, Linienfarbe, spur, unten + 2, XStringFormats.CenterLeft);
                g.Restore(state);
            }
        }
        // References are drawn last, in italics, under each cell and cut to the cell column width.
        foreach (var (s, yStrang) in zeilen)
        {
            double xb = x0 + LabelW;
            foreach (var b in new[] { s.Leermelder, s.Zaehler, s.Ventil })
            {
                if (b is not null && verweise.TryGetValue(b, out var freig))
                    Text(g, Kuerzen("» " + string.Join("; ", freig), fVerweis, ZelleW + Abstand - 4), fVerweis, Grau, xb + 2, yStrang + RahmenAbstand + 7, XStringFormats.CenterLeft);
                xb += ZelleW + Abstand;
            }
        }
    }

    /// <summary>Tastenkarte: nur Leitungsnamen und Tastenspuren.</summary>
    private void ZeichneTastenKarte(XGraphics g, GruppenPlan gp, double x0, double y)
    {
        var gruppe = gp.G;
        g.DrawLine(new XPen(Hellgrau, 1), x0, y + 2, x0 + gp.W, y + 2);
        Text(g, gruppe.Titel, fGruppe, Linienfarbe, x0, y + 11, XStringFormats.CenterLeft);
        var titelBreite = mess.MeasureString(gruppe.Titel, fGruppe).Width + 8;
        Text(g, Kuerzen(gp.Zusatz ?? "", fGruppeKlein, gp.W - titelBreite), fGruppeKlein, Grau, x0 + titelBreite, y + 11, XStringFormats.CenterLeft);

        // y of each strand row, so key dots can find their row.
        var zeile = new Dictionary<Strang, double>();
        var y0 = y + A4Kopf;
        var weg2 = new XPen(Leitungsfarbe, 1.2) { DashStyle = XDashStyle.Dot };
        foreach (var s in gruppe.Straenge)
        {
            // Rows are 26 points apart here, and the dotted line replaces the full pipe drawing.
            var zy = y0 + 13 + 2;
            zeile[s] = zy;
            Text(g, Kuerzen(s.Titel, fName, LabelW - A4Fuss), fName, Linienfarbe, x0, zy, XStringFormats.CenterLeft);
            g.DrawLine(weg2, x0 + LabelW - 14, zy, x0 + gp.W - 6, zy);
            y0 += ZeileT;
        }
        // A group without strands gets only its title.
        if (zeile.Count == 0) return;
        // Tracks run from 8 points above the first row to 2 points below the last.
        var yTopK = zeile.Values.Min() - 8; var unten = y0 + 2;
        var weg = new XPen(TastenFarbe, 0.7);
        for (var t = 0; t < gp.Tasten.Count; t++)
        {
            var b = gp.Tasten[t]; var xk = x0 + gp.XTasten + SpurPool + t * gp.Spur;
            g.DrawLine(weg, xk, yTopK, xk, unten);
            foreach (var grp in b.Straenge.GroupBy(x => x.Item1))
                if (zeile.TryGetValue(grp.Key, out var zy))
                {
                    g.DrawEllipse(new XSolidBrush(TastenFarbe), xk - 3.2, zy - 3.2, 6.4, 6.4);
                    if (gruppe.Ziel is null)
                    {
                        double ty = zy - 4;
                        foreach (var rezept in grp.Select(x => KurzRezept(x.Item2)).Reverse())
                        { Text(g, rezept, fKlein, TastenFarbe, xk + 3, ty, XStringFormats.BottomLeft); ty -= 7; }
                    }
                }
            var state = g.Save(); g.RotateAtTransform(90, new XPoint(xk, unten + 2));
            Text(g, Kuerzen(TastenLabel(b.Taste), fTyp, gp.TastenLabelH - 6), fTyp, Linienfarbe, xk, unten + 2, XStringFormats.CenterLeft);
            g.Restore(state);
        }
    }

    /// <summary>Kompakter Wirkungstext einer Taste auf einer Leitung.</summary>
    private static string KurzRezept(string text)
    {
        // Empty text and the pool text give an empty label, which Text skips.
        if (string.IsNullOrEmpty(text) || text == Ausgabetexte.TapPool) return "";
        var p = text.IndexOf('.');
        // Text before the first dot becomes the main part; with no dot, or a dot in first
        // position, the whole text is the remainder and the main part is empty.
        var haupt = p > 0 ? text[..p] : ""; var restmenge = p > 0 ? text[(p + 1)..].Trim() : text;
        // Shortens the known phrases and joins " ml" to the number, so for example "A. B 20 ml"
        // becomes "A·B 20ml" when no phrase matches.
        restmenge = restmenge.Replace(V2Texte.AZ_KurzMitHaupt + " ", "+").Replace(V2Texte.AZ_KurzHaupt + " ", "").Replace(V2Texte.AZ_KurzBeimischungManuell, V2Texte.AZ_KurzManuell).Replace(V2Texte.AZ_KurzBeimischung + " ", "").Replace(" ml", "ml");
        return $"{haupt}·{restmenge}";
    }

    private void ZeichneBaugruppe(XGraphics g, BaugruppenPlan bp, double x, double y)
    {
        var b = bp.B;
        // Unassigned components get a dashed red frame, every other group a grey one.
        var f = b.Titel == V2Texte.AZ_NichtZugeordnet ? new XPen(XColors.IndianRed, 1) { DashStyle = XDashStyle.Dash } : new XPen(Grau, 1);
        g.DrawRoundedRectangle(f, new XSolidBrush(XColors.White), x, y, BgW, bp.H, 6, 6);
        g.DrawRoundedRectangle(new XSolidBrush(Hellgrau), x, y, BgW, ZeileT, 6, 6);
        // The head component's symbol when there is one, otherwise a symbol chosen from the group
        // title.
        Symbol(g, b.Kopf?.Art ?? SymbolFuer(b.Titel), x + 5, y + 3, Linienfarbe, 20);
        // The head name is appended to the title unless it repeats the subtitle.
        Text(g, Kuerzen(b.Titel + (b.Kopf is not null && b.Kopf.Name != b.Untertitel ? " " + b.Kopf.Name : ""), fBg, ModulKnotenW), fBg, Linienfarbe, x + RahmenKopf, y + 9, XStringFormats.CenterLeft);
        if (!string.IsNullOrEmpty(b.Untertitel)) Text(g, Kuerzen(b.Untertitel, fTyp, BgW - 40), fTyp, Grau, x + RahmenKopf, y + 19, XStringFormats.CenterLeft);
        if (b.Kopf?.Adresse is not null)
        {
            // The "CAN " prefix is removed so the tag shows only the address.
            var adresse = b.Kopf.Adresse.Replace("CAN ", "");
            Tag(g, adresse, Farbe(b.Kopf), x + BgW - 6 - TagBreite(adresse), y + 4);
        }

        // First member row 7 points below the title strip; rows are ZeileBg apart, matching
        // BgHoehe.
        var yz = y + RahmenKopf + 7;
        foreach (var (typ, bauteil, text) in b.Glieder)
        {
            Text(g, Kuerzen(typ, fKlein, 84), fKlein, Grau, x + 6, yz, XStringFormats.CenterLeft);
            // Member texts are laid out from the right: address tag, then the first word of the
            // strand title, and the name fills what is left from x + 92.
            double px = x + BgW - 6;
            if (bauteil is not null)
            {
                var adresse = bauteil.Adresse?.Replace("CAN ", "");
                if (adresse is not null) { var w = TagBreite(adresse); Tag(g, adresse, Farbe(bauteil), px - w, yz - 5); px -= w + 4; }
                if (bauteil.ImStrang is { } zu) { var ziel = "→ " + zu.Titel.Split(' ')[0]; Text(g, ziel, fTag, Leitungsfarbe, px, yz, XStringFormats.CenterRight); px -= mess.MeasureString(ziel, fTag).Width + 4; }
                Text(g, Kuerzen(bauteil.Name, fBgText, px - (x + 92)), fBgText, Linienfarbe, x + 92, yz, XStringFormats.CenterLeft);
            }
            else Text(g, Kuerzen(text ?? "", fBgText, 152), fBgText, Linienfarbe, x + 92, yz, XStringFormats.CenterLeft);
            yz += ZeileBg;
        }
        // An empty group prints a placeholder in its reserved row.
        if (b.Glieder.Count == 0) Text(g, V2Texte.AZ_KeineWeiterenBauteile, fKlein, Grau, x + 6, yz, XStringFormats.CenterLeft);
    }

    /// <summary>
    /// Titles that match none of the known group names fall back to the sensor symbol.
    /// </summary>
    private static BauteilArt SymbolFuer(string titel) =>
        titel == V2Texte.AZ_Tasten ? BauteilArt.Taste
        : titel == V2Texte.AZ_Schloesser ? BauteilArt.Schloss
        : titel == V2Texte.AZ_Sonderventile ? BauteilArt.Ventil
        : titel == V2Texte.AZ_Reinigungsprogramm ? BauteilArt.AutoCleaner
        : BauteilArt.Sensor;

    // ------------------------------------------------ Zelle, Symbole, Hilfen

    private void Zelle(XGraphics g, Bauteil t, double x, double y)
    {
        // Tag colour follows the component's bus.
        var f = Farbe(t);
        g.DrawRoundedRectangle(new XPen(Linienfarbe, 0.9), new XSolidBrush(XColors.White), x, y, ZelleW, ZelleH, 6, 6);
        // Valves typed as pump get the switch-over symbol instead of the valve symbol.
        Symbol(g, t.Art == BauteilArt.Ventil && t.Typ == V2Texte.AZ_Pumpe ? BauteilArt.Fassumschalter : t.Art, x + 4, y + 6, Linienfarbe, 24);
        double px = x + 32, tw = 0;
        // The address tag sits top right, and its width is taken from the space for the name.
        if (t.Adresse is { } d) { var lb = d.Replace("CAN ", ""); tw = TagBreite(lb); Tag(g, lb, f, x + ZelleW - 4 - tw, y + 4); }
        Text(g, Kuerzen(t.Name, fName, ZelleW - ZelleH - tw - 4), fName, Linienfarbe, px, y + 11, XStringFormats.CenterLeft);
        Text(g, Kuerzen(t.Typ ?? "", fTyp, ZelleW - ZelleH), fTyp, Grau, px, y + A4Fuss, XStringFormats.CenterLeft);
        // A release text, when present, goes in a third line in the auxiliary colour.
        if (t.Freigabe is { } fr) Text(g, Kuerzen(fr, fKlein, ZelleW - ZelleH), fKlein, HilfsFarbe, px, y + 31, XStringFormats.CenterLeft);
    }

    private static void Symbol(XGraphics g, BauteilArt art, double x, double y, XColor farbe, double s = 24)
    {
        var stift = new XPen(farbe, 1); var weiss = new XSolidBrush(XColors.White);
        // Symbols are drawn in an s × s box; r leaves a 2-point inset and the letter size scales
        // with s.
        double cx = x + s / 2, cy = y + s / 2, r = s / 2 - 2;
        var font = new XFont("Liberation Sans", s * 0.32, XFontStyleEx.Bold);
        switch (art)
        {
            case BauteilArt.Ventil:
                // Two triangles meeting at the centre, with a stem and actuator box on top.
                g.DrawPolygon(stift, weiss, [new(x + 2, cy - r * 0.7), new(cx, cy), new(x + 2, cy + r * 0.7)], XFillMode.Winding);
                g.DrawPolygon(stift, weiss, [new(x + s - 2, cy - r * 0.7), new(cx, cy), new(x + s - 2, cy + r * 0.7)], XFillMode.Winding);
                g.DrawLine(stift, cx, cy, cx, cy - r); g.DrawRectangle(stift, weiss, cx - 3, cy - r - 2, 6, 4); break;
            case BauteilArt.Fassumschalter:
                // Circle with a filled play triangle.
                Kreis(null); g.DrawPolygon(stift, new XSolidBrush(farbe), [new(cx - r * 0.5, cy - r * 0.6), new(cx + r * 0.7, cy), new(cx - r * 0.5, cy + r * 0.6)], XFillMode.Winding); break;
            case BauteilArt.Zaehler: Kreis("FQ"); break;
            case BauteilArt.Leermelder: Kreis("L"); break;
            case BauteilArt.Sensor: Kreis("S"); break;
            case BauteilArt.Stoereingang: Kreis("!"); break;
            case BauteilArt.Druckregler: Kreis("PC"); break;
            case BauteilArt.Waage: case BauteilArt.Behaelter:
                g.DrawPolygon(stift, weiss, [new(x + 2, y + s - 4), new(x + s - 2, y + s - 4), new(x + s - 6, y + 6), new(x + 6, y + 6)], XFillMode.Winding);
                g.DrawString("W", font, new XSolidBrush(farbe), new XPoint(cx, cy + 1), XStringFormats.Center); break;
            case BauteilArt.Taste:
                g.DrawRoundedRectangle(stift, weiss, x + 3, y + 5, s - 6, s - QuerSpur, 4, 4);
                g.DrawEllipse(new XSolidBrush(farbe), cx - 2, cy - 2, 4, 4); break;
            case BauteilArt.Zapfstelle:
                g.DrawLine(new XPen(farbe, 1.6), x + 4, y + 6, x + s - 6, y + 6);
                g.DrawLine(new XPen(farbe, 1.6), x + s - 6, y + 6, x + s - 6, y + s - 6);
                g.DrawRectangle(stift, weiss, x + s - QuerSpur, y + s - 8, 8, 6); break;
            case BauteilArt.WaagenTuer: case BauteilArt.Schloss:
                g.DrawRectangle(stift, weiss, x + 5, cy - 2, s - QuerSpur, s / 2 - 2); g.DrawArc(stift, x + 8, y + 4, s - SpurPool, s / 2, 180, 180); break;
            // Any other kind: a square with an abbreviation, which stays empty for kinds not
            // listed.
            default: g.DrawRectangle(stift, weiss, x + 3, y + 3, s - 6, s - 6);
                g.DrawString(art switch { BauteilArt.Entlueftung => "E", BauteilArt.Kippstation => "K", BauteilArt.SideUp => "SU", BauteilArt.MaxCleaner => "MC", BauteilArt.AutoCleaner => "R", BauteilArt.Geraet => "G", BauteilArt.Grundlast => "GL", BauteilArt.TuerSensor => "TS", BauteilArt.Display => "D", _ => "" }, font, new XSolidBrush(farbe), new XPoint(cx, cy), XStringFormats.Center); break;
        }
        // Circle symbol with optional letters, shared by the sensor-like cases.
        void Kreis(string? buchstaben) { g.DrawEllipse(stift, weiss, cx - r, cy - r, 2 * r, 2 * r); if (buchstaben is not null) g.DrawString(buchstaben, font, new XSolidBrush(farbe), new XPoint(cx, cy), XStringFormats.Center); }
    }

    /// <summary>
    /// Negative buses and buses outside the current colour map are drawn grey.
    /// </summary>
    private XColor Farbe(Bauteil t) => t.Bus < 0 || !farben.TryGetValue(t.Bus, out var f) ? Grau : f;

    /// <summary>
    /// Text width plus 3 points of padding on each side.
    /// </summary>
    private double TagBreite(string text) => mess.MeasureString(text, fTag).Width + 6;

    /// <summary>Farbiges Adress-Kästchen (CAN-Adresse).</summary>
    private void Tag(XGraphics g, string text, XColor farbe, double x, double y)
    {
        var w = TagBreite(text);
        // Filled 10-point-high rounded box with white text centred in it.
        g.DrawRoundedRectangle(new XSolidBrush(farbe), x, y, w, QuerSpur, 4, 4);
        g.DrawString(text, fTag, XBrushes.White, new XPoint(x + w / 2, y + 5.3), XStringFormats.Center);
    }

    private static void Pfeil(XGraphics g, XColor farbe, double x, double y, int richtung)
    {
        // With richtung 1 the tip is at x and points right, with −1 it points left.
        double l = 6 * richtung;
        g.DrawPolygon(new XSolidBrush(farbe), [new(x, y), new(x - l, y - 3.5), new(x - l, y + 3.5)], XFillMode.Winding);
    }

    private static void Text(XGraphics g, string text, XFont font, XColor farbe, double x, double y, XStringFormat format)
    {
        // Empty strings are skipped, so callers can pass cut or missing text directly.
        if (!string.IsNullOrEmpty(text)) g.DrawString(text, font, new XSolidBrush(farbe), new XPoint(x, y), format);
    }

    /// <summary>Kürzt den Text mit „…" auf die Breite; unter 8 pt Breite bleibt nichts.</summary>
    private string Kuerzen(string text, XFont font, double breite)
    {
        // A width of 8 points or less yields nothing at all.
        if (breite <= 8) return "";
        if (string.IsNullOrEmpty(text) || mess.MeasureString(text, font).Width <= breite) return text;
        // Removes one character at a time until text plus "…" fits, but keeps at least one
        // character, so a very narrow width can still give an overwide result.
        var n = text.Length;
        while (n > 1 && mess.MeasureString(text[..n] + "…", font).Width > breite) n--;
        return text[..n].TrimEnd() + "…";
    }

    /// <summary>
    /// Sixteen bus colours assigned by participant order, repeating after sixteen.
    /// </summary>
    private static readonly XColor[] Palette =
    [
        XColor.FromArgb(31, 119, 180), XColor.FromArgb(214, 39, 40), XColor.FromArgb(44, 160, 44), XColor.FromArgb(148, 103, 189),
        XColor.FromArgb(255, 127, 14), XColor.FromArgb(140, 86, 75), XColor.FromArgb(227, 119, 194), XColor.FromArgb(23, 190, 207),
        XColor.FromArgb(127, 127, 127), XColor.FromArgb(188, 189, 34), XColor.FromArgb(57, 59, 121), XColor.FromArgb(99, 121, 57),
        XColor.FromArgb(173, 73, 74), XColor.FromArgb(107, 110, 207), XColor.FromArgb(132, 60, 57), XColor.FromArgb(49, 130, 189),
    ];
    /// <summary>
    /// Pipe colour, shared with the legend and the footer hints.
    /// </summary>
    private static readonly XColor Leitungsfarbe = XColor.FromArgb(31, 111, 197);
    private static readonly XColor Linienfarbe = XColor.FromArgb(51, 51, 51);
    private static readonly XColor Grau = XColor.FromArgb(128, 128, 128);
    private static readonly XColor Hellgrau = XColor.FromArgb(238, 238, 238);
    private static readonly XColor PostmixFarbe = XColor.FromArgb(224, 123, 0);
    private static readonly XColor HilfsFarbe = XColor.FromArgb(142, 68, 173);
    private static readonly XColor TastenFarbe = XColor.FromArgb(46, 125, 50);

    /// <summary>
    /// One strand-group card. X/Y are relative to the module; XQuer, XTasten and XZiel are offsets
    /// within the card.
    /// </summary>
    private sealed class GruppenPlan
    {
        public required StrangGruppe G;
        public required List<TastenBezug> Tasten;
        public bool NurTasten;
        public string? Zusatz;
        public double X, Y, W, H, TastenLabelH, Spur, XQuer, QuerW, XTasten, TastenW, XZiel;
        public List<Verbindung> Gezeichnet = [];
    }

    /// <summary>
    /// A Baugruppe box position inside its module; the width is always BgW.
    /// </summary>
    private sealed class BaugruppenPlan
    {
        public required Baugruppe B;
        public double X, Y, H;
    }

    /// <summary>
    /// X/Y place the module on its sheet in Zeichnen and are 0 in A4 mode; YBaugruppen is where the
    /// Baugruppe columns start.
    /// </summary>
    private sealed class ModulPlan
    {
        public required ModulDaten M;
        public required string Titel;
        public double W, H, X, Y, YBaugruppen;
        public List<GruppenPlan> Gruppen = [];
        public List<BaugruppenPlan> Baugruppen = [];
    }

    /// <summary>
    /// One node in the bus area, with either T or Modul set by PlanKnoten.
    /// </summary>
    private sealed class KnotenPlan
    {
        public required string Titel;
        public required string Zeile2;
        public required string Zeile3;
        public Teilnehmer? T;
        public ModulDaten? Modul;
        public double X, Y, W, H;
        public XColor Farbe;
    }
}

#pragma warning restore MA0051
