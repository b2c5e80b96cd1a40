/*
 * Moves drink articles between two list boxes, an assigned list and an available list, by drag and
 * drop. It also handles the magnifier buttons beside their filter boxes. A left press records the
 * source list and the start point. A move of at least 4 pixels then takes the selected articles
 * into a field and starts the drag. Drop reads that field and hands the articles to the view
 * model. The list that receives the drop decides the direction.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcDrinkArticleGroupView : MaskeView
{
  /// <summary>Die ListBox auf der begonnen wurde zu ziehen (Herkunft für die Datenübergabe).</summary>
  private ListBox? quelle;
  /// <summary>Der Auftreffpunkt des Mauszeigers beim Start des Ziehens.</summary>
  private Point start;
  /// <summary>True wenn das Ziehen zugesagt ist.</summary>
  private bool ziehen;
  /// <summary>Die gezogene Artikel-Auswahl.</summary>
  private List<DrinkArticle>? gezogen;
  /// <summary>Das Datenformat der Artikeldaten.</summary>
  private static readonly DataFormat<string> Format = DataFormat.CreateStringApplicationFormat("taltanor-artikel");


  public UcDrinkArticleGroupView()
  {
    InitializeComponent();

    foreach (var liste in new[] { lstvwArticlesAssigned, lstvwArticlesAvailable })
    {
      // Passing true for handled events still delivers presses that the ListBox has already marked
      // handled for its own selection.
      liste.AddHandler(PointerPressedEvent, Gedrueckt, RoutingStrategies.Tunnel | RoutingStrategies.Bubble, true);
      liste.AddHandler(PointerMovedEvent, Bewegt, RoutingStrategies.Tunnel | RoutingStrategies.Bubble, true);
      liste.AddHandler(PointerReleasedEvent, (_, _) => ziehen = false, RoutingStrategies.Tunnel | RoutingStrategies.Bubble, true);
      liste.AddHandler(DragDrop.DragOverEvent, DragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
      liste.AddHandler(DragDrop.DropEvent, Drop, RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
    }
  }


  private UcDrinkArticleGroupViewModel? Vm => DataContext as UcDrinkArticleGroupViewModel;


  private void Gedrueckt(object? sender, PointerPressedEventArgs e)
  {
    if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed && sender is ListBox liste)
    {
      quelle = liste;
      start = e.GetPosition(this);
      ziehen = true;
    }
  }


  private async void Bewegt(object? sender, PointerEventArgs e)
  {
    if (!ziehen || quelle == null || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
      return;

    var pos = e.GetPosition(this);
    // Movement under 4 pixels on both axes still counts as a click: (10,10) to (13,12) does
    // nothing, while (15,10) starts a drag.
    if (Math.Abs(pos.X - start.X) < 4 && Math.Abs(pos.Y - start.Y) < 4)
      return;

    // The flag is cleared before the await so that further move events cannot start a second drag.
    ziehen = false;
    gezogen = quelle.SelectedItems?.OfType<DrinkArticle>().ToList();
    if (gezogen == null || gezogen.Count == 0)
      return;

    var daten = new DataTransfer();
    // The payload holds only the source list's name; Drop takes the articles from the field, which
    // stays set until the drag completes.
    daten.Add(DataTransferItem.Create(Format, quelle.Name ?? ""));
    await DragDrop.DoDragDropAsync(e, daten, DragDropEffects.Move);
    gezogen = null;
  }


  private static string? Herkunft(DragEventArgs e) => e.DataTransfer.TryGetValue(Format);


  private void DragOver(object? sender, DragEventArgs e)
  {
    // Only drags carrying this data format get the move effect; any other drag is refused.
    e.DragEffects = Herkunft(e) != null ? DragDropEffects.Move : DragDropEffects.None;
    e.Handled = true;
  }


  private void Drop(object? sender, DragEventArgs e)
  {
    if (Vm == null || gezogen == null || sender is not ListBox liste)
      return;

    // A drop on the assigned list assigns the articles, and a drop on any other list releases
    // them.
    if (liste.Name == "lstvwArticlesAssigned")
      Vm.Zuordnen(gezogen);
    else
      Vm.Loesen(gezogen);

    e.Handled = true;
  }


  private void LupeAssigned_Click(object sender, RoutedEventArgs e) =>
    Lupe(edtFilterAssigned, v => v.EdtFilterAssigned = "");


  private void LupeAvailable_Click(object sender, RoutedEventArgs e) =>
    Lupe(edtFilterAvailable, v => v.EdtFilterAvailable = "");


  /// <summary>
  /// An empty filter box gets focus; otherwise the filter is cleared through the view model
  /// property, not the TextBox.
  /// </summary>
  private void Lupe(TextBox feld, Action<UcDrinkArticleGroupViewModel> leeren)
  {
    if (string.IsNullOrEmpty(feld.Text))
      feld.Focus();
    else if (Vm != null)
      leeren(Vm);
  }
}
