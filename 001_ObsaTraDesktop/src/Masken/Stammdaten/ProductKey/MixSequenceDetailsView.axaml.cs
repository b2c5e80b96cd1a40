using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class MixSequenceDetailsView : UserControl
{
  public MixSequenceDetailsView()
  {
    // Loads the XAML tree, which wires up the Feld_LostFocus handler.
    InitializeComponent();
  }

  /// <summary>
  /// Lost-Focus auf einem Feld meldet dem ViewModel, dass das Feld verlassen wurde.
  /// </summary>
  private void Feld_LostFocus(object? sender, RoutedEventArgs e)
  {
    // DataContext can be null or another type while the view is being set up or torn down, so the
    // call is skipped then.
    if (DataContext is MixSequenceDetailsViewModel vm)
    {
      vm.Verlassen();
    }
  }
}
