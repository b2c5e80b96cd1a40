/*
 * Code-behind of the main window that handles file and folder dialogs, the tree context menu and
 * search bar, keyboard shortcuts, and dragging tiles within the ribbon bar. Every picker helper
 * returns the local path of the first chosen entry, or null when nothing was chosen, so callers
 * treat null as cancelled. The key handlers match an action through Tastenkuerzel and set
 * e.Handled before awaiting a mask command. A ribbon drag runs through three pointer handlers that
 * share _ziehElement, _ziehStart and _zieht. Press records a candidate tile, move starts the drag
 * past a small threshold and places the drop marker, and release computes the drop target and
 * hands it to the ribbon view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.ViewModels;

namespace ObsaTra.Desktop.Views {
///<summary>Das obsaTra-Hauptfenster: Ribbon, links der Konfigurationsbaum,
///rechts die Kacheln und die aktive Maske.</summary>
public partial class Hauptfenster : Window
{
private readonly DispatcherTimer _tmrConnection;
private readonly DispatcherTimer _tmrSearchSscsDone;
private readonly DispatcherTimer _tmrDataChanged;
private bool _schliessenBestaetigt;
private KeyModifiers _kachelModifier;
private string? _baumSuche;
private DateTime _baumSucheZeit;
private RibbonElement? _ziehElement;
private Point _ziehStart;
private bool _zieht;
private bool _ueberlaufRechnet;
/// <summary>
/// Indices of ribbon elements that have overflowed; SichtbareRibbonElemente skips them when
/// measuring.
/// </summary>
private readonly HashSet<int> _ueberlaufIndizes;

/// <summary>
/// Null whenever DataContext is not a HauptfensterViewModel, so handlers check it or use
/// null-conditional calls.
/// </summary>
private HauptfensterViewModel? Vm => DataContext as HauptfensterViewModel;

private async void Oeffnen_Click(object sender, RoutedEventArgs e) {
var oeffnen = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
{
Title = V2Texte.HF_KonfigOeffnen,
AllowMultiple = false,
FileTypeFilter = new[]
{
new FilePickerFileType("obsaTra-Konfiguration (*.taltanor, *.bz2)") { Patterns = new[] { "*.taltanor", "*.bz2" } }
}
});
// A cancelled picker yields an empty list.
if (oeffnen.Count == 0 || Vm == null) return;
// The new file is opened only if closing the current data reports true.
if (!await Vm.AktuelleDatenSchliessenAsync()) return;
await Vm.DateiOeffnenUndMerkenAsync(oeffnen[0].Path.LocalPath);
}

///<summary>Öffnen-Dialog für eine Modul-Datenbank (*.sqlite).</summary>
private async Task<string?> ModulDateiWaehlenAsync(string ordner) {
// A null start location lets the picker use its own default folder.
var start = await StorageProvider.TryGetFolderFromPathAsync(ordner);
var ergebnis = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
{
Title = V2Texte.HF_KonfigDbWaehlen,
SuggestedStartLocation = start,
FileTypeFilter = new[]
{
new FilePickerFileType("ConfigModule")
{
Patterns = new[] { "*.sqlite" }
}
}
});
return ergebnis.Count > 0 ? ergebnis[0].Path.LocalPath : null;
}

///<summary>Öffnen-Dialog für einen Import. Filter im Muster
///"Beschreibung|*.abc;*.def". Kein Pfad: keine Datei gewählt.</summary>
private async Task<string?> ImportDateiWaehlenAsync(string titel, string[] filter, string? ordner) {
// A null or empty folder skips the lookup, and the dialog opens without a suggested start.
var start = string.IsNullOrEmpty(ordner) ? null : await StorageProvider.TryGetFolderFromPathAsync(ordner);
var ergebnis = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
{
Title = titel,
SuggestedStartLocation = start,
FileTypeFilter = filter
.Select(f => new FilePickerFileType(f.Split('|')[0])
{
Patterns = f.Split('|')[1].Split(';')
})
.ToArray()
});
return ergebnis.Count > 0 ? ergebnis[0].Path.LocalPath : null;
}

///<summary>Ordner-Dialog; kein Pfad: kein Ordner gewählt.</summary>
private async Task<string?> OrdnerWaehlenAsync(string vorschlag) {
var start = string.IsNullOrEmpty(vorschlag) ? null : await StorageProvider.TryGetFolderFromPathAsync(vorschlag);
var ergebnis = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
{
AllowMultiple = false,
SuggestedStartLocation = start
});
return ergebnis.Count > 0 ? ergebnis[0].Path.LocalPath : null;
}

///<summary>Öffnen-Dialog für Konfiguration oder Backup; kein Pfad: keine
///Datei gewählt.</summary>
private async Task<string?> DateiWaehlenAsync(bool backup) {
// The flag picks both the title and a single filter: *.bz2 for backups, *.taltanor otherwise.
// Oeffnen_Click instead offers both patterns in one filter.
var ergebnis = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
{
Title = backup ? V2Texte.HF_BackupWaehlen : V2Texte.HF_KonfigOeffnen,
AllowMultiple = false,
FileTypeFilter = new[]
{
backup
? new FilePickerFileType(V2Texte.HF_BackupTyp) { Patterns = new[] { "*.bz2" } }
: new FilePickerFileType(V2Texte.HF_KonfigTyp) { Patterns = new[] { "*.taltanor" } }
}
});
return ergebnis.Count > 0 ? ergebnis[0].Path.LocalPath : null;
}

///<summary>Kontextmenü eines Baumknotens: der erste Eintrag heißt je nach
///Ribbon-Zustand des Knotens Hinzufügen oder Entfernen.</summary>
private void BaumKontext_Opening(object? sender, System.ComponentModel.CancelEventArgs e) {
// The header changes only when the menu is bound to a MenueKnoten and its first item is a
// MenuItem; otherwise it keeps its current text.
if (sender is ContextMenu kontext
&& kontext.DataContext is MenueKnoten knoten
&& kontext.Items[0] is MenuItem umschalten) {
// Ribbon membership is looked up by the string name of the node's FormConnectorEnum value.
var imRibbon = RibbonListe.ContainsEntry(knoten.FormConnectorEnum.ToString());
umschalten.Header = imRibbon
? ViewModels.Texte.RemoveFromRibbon : ViewModels.Texte.AddToRibbon;
}
}

private void RibbonUmschalten_Click(object sender, RoutedEventArgs e) {
if (sender is MenuItem item && item.DataContext is MenueKnoten knoten) {
Vm?.RibbonUmschalten(knoten);
}
}

private ButtonMenue? Menue => Vm?.ButtonMenue;

private void SucheLeeren_Click(object? sender, RoutedEventArgs e) {
if (Menue != null) Menue!.SuchText = string.Empty;
}

private void Suche_KeyDown(object? sender, KeyEventArgs e) {
// Escape clears the search but leaves e.Handled unset, so the key still reaches later handlers.
if (e.Key == Key.Escape && Menue != null) Menue!.SuchText = string.Empty;
}

private void Domaene_Click(object? sender, RoutedEventArgs e) {
Menue?.DomaeneUmschalten();
}

private void ModulFilter_Click(object? sender, RoutedEventArgs e) {
if (Menue != null) Menue!.ModulFilterAn = !Menue!.ModulFilterAn;
}

private void Sortierung_Click(object? sender, RoutedEventArgs e) {
Menue?.SortierungWeiterschalten();
}

///<summary>Speichern-Dialog für eine Konfiguration; kein Pfad: abgebrochen.</summary>
private async Task<string?> SpeichernUnterAsync(string? ordner, string name) {
var start = string.IsNullOrEmpty(ordner) ? null : await StorageProvider.TryGetFolderFromPathAsync(ordner);
var datei = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
{
Title = V2Texte.HF_KonfigSpeichernUnter,
SuggestedFileName = name,
SuggestedStartLocation = start,
DefaultExtension = "taltanor",
FileTypeChoices = new[]
{
new FilePickerFileType(V2Texte.HF_KonfigTyp) { Patterns = new[] { "*.taltanor" } }
}
});
// SaveFilePickerAsync returns null on cancel, which turns into a null path here.
return datei?.Path.LocalPath;
}

private void Beenden_Click(object? sender, RoutedEventArgs e) {
Close();
}

private async void Maske_KeyDown(object? sender, KeyEventArgs e) {
var maske = Vm?.Maske;
// Keys that an earlier handler already marked as handled are ignored.
if (maske == null || e.Handled) return;
// Only these six actions are checked; any other result matches no case and leaves the event
// unhandled.
var aktion = Tastenkuerzel.Finde(e, new[]
{
TastenAktion.Neu, TastenAktion.Speichern, TastenAktion.Loeschen,
TastenAktion.Abbrechen, TastenAktion.BaumFokus, TastenAktion.Wiki
});
switch (aktion) {
case TastenAktion.Neu:
e.Handled = true;
await maske.NeuCommand.ExecuteAsync(null);
break;
case TastenAktion.Speichern:
e.Handled = true;
await maske.SpeichernCommand.ExecuteAsync(null);
break;
case TastenAktion.Loeschen:
e.Handled = true;
await maske.LoeschenCommand.ExecuteAsync(null);
break;
case TastenAktion.Abbrechen:
e.Handled = true;
await maske.AbbrechenCommand.ExecuteAsync(null);
break;
case TastenAktion.BaumFokus:
e.Handled = true;
BaumFokussieren();
break;
case TastenAktion.Wiki:
e.Handled = true;
// Opens the mask's wiki page, passing the control that AktivesSteuerelement finds for maskenPlatz
// and this window.
Tastatur.WikiOeffnen(maske.WikiPage, Tastatur.AktivesSteuerelement(maskenPlatz, this));
break;
}
}

///<summary>Neu-Kürzel aus Baum oder Kachel: legt in der aktiven Maske einen
///neuen Datensatz an, wenn sie das erlaubt.</summary>
private async Task<bool> NeuAusBaumOderKachelAsync(KeyEventArgs e) {
// A false result tells the caller the key was not consumed, so it can continue with its own
// handling.
if (e.Handled || !Tastenkuerzel.Passt(e, TastenAktion.Neu)) return false;
var maske = Vm?.Maske;
// The shortcut does nothing when the mask hides its New action.
if (maske == null || !maske.NeuSichtbar) return false;
e.Handled = true;
await maske.NeuCommand.ExecuteAsync(null);
return true;
}

///<summary>Baum-Fokus-Kürzel: springt zur aktiven Kachel, ist sie schon
///fokussiert, in die Maske.</summary>
private void Fenster_KeyDown(object? sender, KeyEventArgs e) {
if (e.Handled || !Tastenkuerzel.Passt(e, TastenAktion.BaumFokus)) return;
// The first press focuses the active tile's button, and a second press (button already focused)
// moves into the mask. Without a tile button, the focus goes straight to the mask.
var knopf = KachelKnopf(Menue?.AktiveKachel);
if (knopf != null && !knopf.IsFocused) {
e.Handled = true;
knopf.Focus();
return;
}
if (Vm?.Maske != null) {
e.Handled = true;
MaskeFokussieren();
}
}

private void Ribbon_PointerPressed(object? sender, PointerPressedEventArgs e) {
if (Vm?.Ribbon == null) return;
// Each press re-enables clicks; suppression is switched on only once a drag actually starts.
Vm.Ribbon.KlickUnterdruecken = false;
_zieht = false;
// Only a left-button press on a control bound to a tile element becomes a drag candidate.
_ziehElement = e.GetCurrentPoint(ribbonLeiste).Properties.IsLeftButtonPressed
&& (e.Source as Control)?.DataContext is RibbonElement element && element.IstKachel
? element : null;
_ziehStart = e.GetPosition(ribbonLeiste);
}

private void Ribbon_PointerMoved(object? sender, PointerEventArgs e) {
if (_ziehElement == null || Vm?.Ribbon == null
|| !e.GetCurrentPoint(ribbonLeiste).Properties.IsLeftButtonPressed) return;
var p = e.GetPosition(ribbonLeiste);
// A 4-pixel dead zone on both axes keeps small jitter a click. Moving from (10,10) to (13,12)
// stays a click, while (15,10) starts the drag. Once _zieht is set, the threshold no longer
// applies.
if (!_zieht && Math.Abs(p.X - _ziehStart.X) < 4 && Math.Abs(p.Y - _ziehStart.Y) < 4) return;
_zieht = true;
Vm.Ribbon.KlickUnterdruecken = true;
// The marker is shown only while the pointer is within the ribbon band and AblageZiel reports a
// non-negative marker position.
if (ImRibbon(p) && AblageZiel(p.X, out _, out _, out var markeX) && markeX >= 0) {
MarkeSetzen(markeX);
return;
}
MarkeSetzen(-1);
}

private void Ribbon_PointerReleased(object? sender, PointerReleasedEventArgs e) {
// The drag state is copied first because ZiehenBeenden clears it.
var element = _ziehElement;
var gezogen = _zieht;
var p = e.GetPosition(ribbonLeiste);
ZiehenBeenden();
if (!gezogen || element == null || Vm?.Ribbon == null || !ImRibbon(p)
|| !AblageZiel(p.X, out var toFree, out var vor, out _)) return;
var ribbon = Vm.Ribbon;
// The drop is posted to the UI dispatcher, so Ablegen runs after this pointer handler has
// returned.
Dispatcher.UIThread.Post(() => ribbon.Ablegen(element, toFree, vor));
}

private void ZiehenBeenden() {
_ziehElement = null;
_zieht = false;
MarkeSetzen(-1);
}

private bool ImRibbon(Point p) {
// Allows 10 pixels of slack above and below the bar but none past its right edge, with no left
// bound. For a bar 40 high, Y from -10 to 50 counts.
return p.Y >= -10
&& p.Y <= ribbonLeiste.Bounds.Height + 10
&& p.X <= ribbonLeiste.Bounds.Width;
}

///<summary>Zeigt die Ablagemarke an x; negativ blendet sie aus.</summary>
private void MarkeSetzen(double x) {
ribbonMarke.IsVisible = x >= 0;
if (x >= 0) {
// The marker sits 1 pixel left of x and is inset 4 pixels top and bottom. Math.Max keeps its
// height at zero when the parent is under 8 pixels tall.
Canvas.SetLeft(ribbonMarke, x - 1);
Canvas.SetTop(ribbonMarke, 4);
ribbonMarke.Height = Math.Max(0, ((Control)ribbonMarke.Parent!).Bounds.Height - 8);
}
}

///<summary>Die nicht übergelaufenen Ribbon-Elemente mit ihrem Rahmen in der
///Leiste (ohne Außenrand des Inhalts) und dem linken Einzug.</summary>
private List<(RibbonElement E, Rect B, double Breite)> SichtbareRibbonElemente() {
var liste = new List<(RibbonElement, Rect, double)>();
var elemente = Vm?.Ribbon?.Elemente;
if (elemente == null) return liste;
for (var i = 0; i < elemente.Count; i++) {
// Overflowed indices and elements without a realized container are both left out.
if (_ueberlaufIndizes.Contains(i)) continue;
var container = ribbonLeiste.ContainerFromIndex(i);
if (container == null) continue;
// The content is the first visible Button, or Panel with a positive left margin, that is bound to
// the same element.
var inhalt = container.GetVisualDescendants().OfType<Control>().FirstOrDefault(x =>
x.IsVisible
&& (x is Button || x is Panel && x.Margin.Left > 0)
&& ReferenceEquals(x.DataContext, elemente[i]));
// TranslatePoint yields null without a shared visual root; the origin then falls back to (0,0).
var ursprung = container.TranslatePoint(new Point(0, 0), ribbonLeiste) ?? default;
var rahmen = new Rect(ursprung, container.Bounds.Size);
var links = inhalt != null ? inhalt.Margin.Left : 0;
// The rectangle is narrowed by the content's margins. A container at X 100 with width 80 and
// margins of 6 left and 4 right gives X 106 and width 70, and the width is clamped at zero.
rahmen = new Rect(rahmen.X + links, rahmen.Y,
Math.Max(0, rahmen.Width - links - (inhalt != null ? inhalt.Margin.Right : 0)), rahmen.Height);
liste.Add((elemente[i], rahmen, links));
}
return liste;
}
}
}
