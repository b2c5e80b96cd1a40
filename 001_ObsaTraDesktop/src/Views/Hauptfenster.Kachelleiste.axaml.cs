/*
 * Handles the window's tile ribbon and related chrome. It works out where a dragged tile would
 * land, moves tiles that no longer fit into the overflow menu, and moves focus between the tree
 * and the mask area. It also carries timer and window handlers and text-dump helpers for tests.
 * AblageZiel only computes a drop target, which TestRibbonZiehen passes on to Ribbon.Ablegen.
 * UeberlaufBerechnen runs after every layout pass and guards itself with _ueberlaufRechnet.
 * Closing is cancelled once for an asynchronous confirmation, and Close is then called again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model.Tools;

namespace ObsaTra.Desktop.Views;

/// <summary>Das Hauptfenster: Menübaum, Kachelleiste und Maskenbereich rechts.</summary>
public partial class Hauptfenster : Window
{
    /// <summary>Wohin der Kachel-Geist fallen würde (lokale Leistenkoordinaten): ohne beforeEntry ans Ende links
    /// der Marke, sonst zwischen die Kachel davor und den Platz davor.</summary>
    private bool AblageZiel(double x, out bool toFree, out string? beforeEntry, out double markerX)
    {
        // Separators are dropped here, so only tiles and placeholders take part in hit testing and
        // marker placement.
        List<(RibbonElement E, Rect B, double Breite)> sichtbar = SichtbareRibbonElemente()
            .Where(v => v.E.IstKachel || v.E.IstPlatzhalter).ToList();
        // The left group is made of placeholders and free tiles, and every other tile goes to the
        // right group.
        List<(RibbonElement E, Rect B, double Breite)> links = sichtbar
            .Where(v => v.E.IstPlatzhalter || v.E.Frei).ToList();
        List<(RibbonElement E, Rect B, double Breite)> rechts = sichtbar.Except(links).ToList();

        // The split point is the midpoint of the gap between the groups. If the left group ends at
        // 200 and the right starts at 240, any x below 220 means free. With no right group every x
        // counts as free, and with no left group none does.
        toFree = links.Count > 0 && x < (rechts.Count == 0 ? double.MaxValue : (links[^1].B.Right + rechts[0].B.Left) / 2);
        List<(RibbonElement E, Rect B, double Breite)> ziele = (toFree ? links : rechts)
            .Where(v => v.E.IstKachel).ToList();

        int i = 0;
        // i ends as the count of target tiles whose centre lies left of x. With centres 50, 150,
        // 250 and x = 160, i = 2, so the drop goes before the third tile.
        while (i < ziele.Count && ziele[i].B.Left + ziele[i].B.Width / 2 < x)
            i++;

        // Half of the first visible element's width is the offset, because the floating tile is
        // centred under the pointer.
        double halb = sichtbar.Count == 0 ? 0 : sichtbar[0].Breite / 2;   // wie die Kachel schwebt: mittig unter dem Zeiger
        // With no target tile the marker sits at the start of the left group, or at -1 if that
        // group is empty. Otherwise it sits half a tile before tile i, or half a tile after the
        // last tile when i is past the end.
        markerX = ziele.Count == 0
            ? (links.Count > 0 ? links[0].B.Left - halb : -1)   // Freifläche: an den Leistenbeginn links der Marke
            : i < ziele.Count ? ziele[i].B.Left - halb : ziele[^1].B.Right + halb;   // dort sitzt die gezogene Kachel

        beforeEntry = i < ziele.Count ? ziele[i].E.Eintrag : null;
        // After the last visible right-group tile, the entry that follows it in the full entry
        // list becomes the anchor. If that tile is the final entry, beforeEntry stays null and the
        // drop appends.
        if (!toFree && beforeEntry == null && i > 0)   // ans Listenende – den übernächsten Eintrag aus der Gesamtliste nehmen
        {
            List<string> andere = RibbonListe.Entries;
            int weiter = andere.IndexOf(ziele[i - 1].E.Eintrag) + 1;
            beforeEntry = weiter < andere.Count ? andere[weiter] : null;
        }
        // The result is always true, and callers only use the out values.
        return true;
    }

    /// <summary>Was nicht in die Leiste passt, landet im Überlauf: die überstehenden Einträge werden ausgeblendet
    /// und ihre Kacheln im Überlauf-Menü angeboten.</summary>
    private void UeberlaufBerechnen()
    {
        RibbonViewModel? ribbon = Vm?.Ribbon;
        // Changing opacity and the overflow collection can start another layout pass, and the flag
        // stops that pass from re-entering.
        if (_ueberlaufRechnet || ribbon is null)
            return;
        _ueberlaufRechnet = true;
        try
        {
            double breite = ribbonLeiste.Bounds.Width;   // die Leiste endet vor dem Überlauf-Knopf, also Rechts < breite heißt: sichtbar
            var rechts = new List<double>();
            for (int i = 0; i < ribbon.Elemente.Count; i++)
                rechts.Add(ribbonLeiste.ContainerFromIndex(i)?.Bounds.Right ?? 0);
            // While overflow is shown, up to 16 extra pixels still count as all fitting. With
            // width 500, a maximum right edge of 510 clears the overflow.
            bool alleDa = (rechts.Count == 0 ? 0 : rechts.Max()) <= breite + (ribbon.HatUeberlauf ? 16 : 0);

            // Was über die Grenze ragt, landet im Überlauf. Der Puffer lässt den Erweitern-Knopf mit aufgehen.
            double grenze = ribbon.HatUeberlauf ? breite : breite - 16;
            // Without overflow at width 500, any element whose right edge passes 484 is moved out.
            var neu = new HashSet<int>();
            if (!alleDa)
                for (int i = 0; i < rechts.Count; i++)
                    if (rechts[i] > grenze)
                        neu.Add(i);

            // When nothing changed the method returns early. This prevents endless relayout
            // through LayoutUpdated.
            if (neu.SetEquals(_ueberlaufIndizes) && ribbon.HatUeberlauf == neu.Count > 0)
                return;
            _ueberlaufIndizes.Clear();
            _ueberlaufIndizes.UnionWith(neu);
            // Kein IsVisible-Schalter: unsichtbar, aber sitzend, damit die Container und die Drag-Quelle stehen bleiben.
            for (int i = 0; i < ribbon.Elemente.Count; i++)
                if (ribbonLeiste.ContainerFromIndex(i) is Control kind)
                {
                    kind.Opacity = neu.Contains(i) ? 0 : 1;
                    kind.IsHitTestVisible = !neu.Contains(i);
                }
            ribbon.Ueberlauf.Clear();
            // The menu lists tiles in index order. Hidden separators and placeholders get no menu
            // entry.
            foreach (int i in neu.OrderBy(x => x))
                if (ribbon.Elemente[i].IstKachel)
                    ribbon.Ueberlauf.Add(ribbon.Elemente[i]);
            ribbon.HatUeberlauf = neu.Count > 0;
        }
        finally
        {
            // The flag is reset in finally, so an exception does not block every later
            // calculation.
            _ueberlaufRechnet = false;
        }
    }

    /// <summary>Testhilfe: die Ablage einer Kachel mit Zeigerschwerpunkt x – ohne Grafik, ohne Druck.</summary>
    public string TestRibbonZiehen(int index, double x)
    {
        RibbonElement element = Vm.Ribbon.Elemente[index];
        // The bool result is ignored. The drop is applied directly to the model, and the marker is
        // only reported.
        AblageZiel(x, out bool toFree, out string? beforeEntry, out double markerX);
        Vm.Ribbon.Ablegen(element, toFree, beforeEntry);
        return $"'{element.Eintrag}' → frei={toFree} vor '{beforeEntry}' Marke {markerX:0}";
    }

    /// <summary>Testhilfe: die vorderen Baumzeilen – Text und benannte Template-Teile mit Lage und Rand.</summary>
    public string TestBaumZeilen()
    {
        // Takes the first twelve rows in visual-tree order, which includes nested child rows.
        var zeilen = trvConfig.GetVisualDescendants().OfType<TreeViewItem>().Take(12).ToList();
        // TakeWhile stops at the first nested TreeViewItem, so a row shows only the named parts of
        // its own template.
        return string.Join(" | ", zeilen.Select(t => (t.DataContext as MenueKnoten)?.Text + ": " +
            string.Join(",", t.GetVisualDescendants().OfType<Control>().TakeWhile(c => c is not TreeViewItem)
                .Where(c => !string.IsNullOrEmpty(c.Name) && c.TemplatedParent == t)
                .Select(c => $"{c.Name}={c.Bounds}/M{c.Margin}"))));
    }

    /// <summary>Testhilfe: die Spalten der angezeigten Tabelle – Breite, Trefferbarkeit, Klassen, Spaltentyp.</summary>
    public string TestTabellenKoepfe()
    {
        // Only the first effectively visible grid in the mask area is inspected.
        DataGrid? grid = maskenPlatz.GetVisualDescendants().OfType<DataGrid>().FirstOrDefault(d => d.IsEffectivelyVisible);
        if (grid is null)
            return "keine Tabelle";
        var koepfe = grid.GetVisualDescendants().OfType<DataGridColumnHeader>();
        DataGridRow? zeile = grid.GetVisualDescendants().OfType<DataGridRow>().FirstOrDefault();
        // Cell details come from the first realized row only, and the text stays empty when there
        // is no row.
        string zellen = zeile is null ? "" : string.Join(" | ", zeile.GetVisualDescendants().OfType<DataGridCell>()
            .Select(c => $"{c.Bounds.Width:0} [{string.Join(",", c.Classes)}] {c.Background}"));
        return grid.Name + ": " + string.Join(" | ", koepfe.Select(h =>
            $"'{h.Content}' {h.Bounds.Width:0} [{string.Join(",", h.Classes)}] Hit={h.IsHitTestVisible} " +
            $"Spalte={h.DataContext?.GetType().Name}")) + " || Zellen: " + zellen;
    }

    /// <summary>Testhilfe: die aktuelle Ribbon-Belegung und ihre Sichtbarkeit – ^ markiert den Überlauf.</summary>
    public string TestRibbon() =>
        $"Elemente [{string.Join(" ", Vm.Ribbon.Elemente.Select((e, i) => (_ueberlaufIndizes.Contains(i) ? "^" : "") + (e.IstKachel ? e.Eintrag : e.IstTrenner ? "|" : "+")))}] " +
        $"Überlauf {Vm.Ribbon.Ueberlauf.Count}, Leiste {ribbonLeiste.Bounds.Width:0}";

    /// <summary>Der Kachel-Button eines Menü-Knotens (die Leiste ist ItemsControl-Inhalt).</summary>
    private Button? KachelKnopf(ButtonKachel? k)
    {
        if (k is null)
            return null;
        Control? c = kacheln.ContainerFromItem(k);
        // The container is either the button itself or wraps one, in which case the first button
        // below it is used.
        return c is Button b ? b : c?.GetVisualDescendants().OfType<Button>().FirstOrDefault();
    }

    private void BaumFokussieren()
    {
        TreeViewItem? item = trvConfig.GetVisualDescendants().OfType<TreeViewItem>().FirstOrDefault(t => t.IsSelected);
        // Falls back to the tree control when no row is selected or the row refuses focus.
        if (item is null || !item.Focus())
            trvConfig.Focus();
    }

    private void MaskeFokussieren()
    {
        // Die Maske nennt ihr bevorzugtes Fokusziel; sonst bekommt das erste sichtbare, aktive Tab-Element den Fokus.
        string? ziel = Vm?.Maske?.ErsterFokus;
        // If the named target cannot be focused, the first focusable, tab-stop, visible and
        // enabled input element below the mask area gets focus instead.
        if (ziel is not null && Tastatur.FokusSetzen(maskenPlatz, ziel))
            return;
        maskenPlatz.GetVisualDescendants().OfType<InputElement>()
            .FirstOrDefault(i => i.Focusable && i.IsTabStop && i.IsEffectivelyVisible
                                 && i.IsEffectivelyEnabled)?.Focus();
    }

    private void MeldungSchliessen_Click(object? sender, RoutedEventArgs e)
    {
        if (Vm is not null)
            Vm.Meldung = null;
    }

    private bool BaumHatFokus() => trvConfig.IsKeyboardFocusWithin;

    /// <summary>Baumzeilen nur senkrecht ins Bild holen, damit der Baum nicht waagerecht mitrollt.</summary>
    private void BaumZeileInSicht(TreeViewItem item, RequestBringIntoViewEventArgs e)
    {
        // Only rows of this tree are affected. The target rectangle is narrowed to x 0 and width
        // 1, so only vertical scrolling happens.
        if (item.FindAncestorOfType<TreeView>() == trvConfig)
            e.TargetRect = new Rect(0, e.TargetRect.Y, 1, e.TargetRect.Height);
    }

    private void Kachel_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // The modifier keys are stored at press time for later use by the tile click or drag.
        _kachelModifier = e.KeyModifiers;
    }

    private void Ziehen_PointerCaptureLost(object? sender, PointerCaptureLostEventArgs e)
    {
        ZiehenBeenden();
    }

    private void Leiste_LayoutUpdated(object? sender, EventArgs e)
    {
        UeberlaufBerechnen();
    }

    private void DatenTimer_Tick(object? sender, EventArgs e)
    {
        Vm?.DatenGeaendertPruefen();
    }

    private async void VerbindungTimer_Tick(object? sender, EventArgs e)
    {
        if (Vm is not null)
            await Vm.VerbindungPruefenAsync();
    }

    private void SucheTimer_Tick(object? sender, EventArgs e)
    {
        Vm?.SuchergebnisPruefen();
    }

    private void Fenster_Opened(object? sender, EventArgs e)
    {
        // Slot 1 stores the window placement. Slot 2 stores the splitter area, with its Width
        // field holding the first column's width.
        FensterPosition.Laden(1, this);
        ColumnDefinition spalte = splCtnMain.ColumnDefinitions[0];
        FormPossition position = FensterPosition.Holen(2, (int)splCtnMain.Bounds.Height, (int)spalte.ActualWidth, 0, 0);
        // A stored width of 0 or less leaves the layout default in place.
        if (position.Width > 0)
            spalte.Width = new GridLength(position.Width);
    }

    private async void Fenster_Closing(object? sender, WindowClosingEventArgs e)
    {
        // Positions are saved only on the first close attempt, not when Close is called again
        // after confirmation.
        if (!_schliessenBestaetigt)
        {
            FensterPosition.Speichern(2, (int)splCtnMain.Bounds.Height, (int)splCtnMain.ColumnDefinitions[0].ActualWidth, 0, 0);
            FensterPosition.Speichern(1, this);
        }
        if (_schliessenBestaetigt || Vm is null || !Vm.DatenGeladen || Vm.OhneRueckfrageSchliessen)
            return;
        // The close is cancelled first because the confirmation is awaited. The flag then lets the
        // repeated Close through without a second prompt.
        e.Cancel = true;
        if (await Vm.AktuelleDatenSchliessenAsync())
        {
            _schliessenBestaetigt = true;
            Close();
        }
    }

    private void DialogeAnbinden(object? sender, EventArgs e)
    {
        if (Vm is null)
            return;
        // Hands the window's file and folder pickers to the view model as callbacks, and returns
        // early when no view model exists.
        Vm.SpeichernUnterDialog = SpeichernUnterAsync;
        Vm.Begruessung.DateiWaehlen = DateiWaehlenAsync;
        Vm.OrdnerWaehlen = OrdnerWaehlenAsync;
        Vm.ModulDateiWaehlen = ModulDateiWaehlenAsync;
        Vm.ImportDateiWaehlen = ImportDateiWaehlenAsync;
    }
}
