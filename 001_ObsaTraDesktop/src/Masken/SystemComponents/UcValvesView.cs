/*
 * Builds cell controls in code for a valves view and routes their clicks to the view model.
 * Popup_Click picks the action from the button's Tag. BuildEditButton tags its button "Taste", so
 * its clicks edit the row's GridKey.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
  public partial class UcValvesView : MaskeView
  {
    private async void Popup_Click(object sender, RoutedEventArgs e)
    {
      // Clicks are ignored when there is no view model or the sender is not a Button.
      if (this.Vm == null || !(sender is Button button))
        return;
      // Any tag other than "CAN" takes the edit path, which passes null when the DataContext is
      // not a GridKey.
      if (button.Tag is string tag && tag == "CAN")
        await this.Vm.CmdAddCanNodeAsync();
      else
        await this.Vm.ProduktTasteBearbeitenAsync(button.DataContext as GridKey);
    }

    private static Control BuildCheckRow1()
    {
      // The bindings have no Source, so they resolve against the DataContext the row inherits.
      var panel = new StackPanel { Orientation = Orientation.Horizontal };
      var checkBox = new CheckBox();
      checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsChecked"));
      panel.Children.Add(checkBox);
      var text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
      text.Bind(TextBlock.TextProperty, new Binding("Name"));
      panel.Children.Add(text);
      return panel;
    }

    private static Control BuildCheckRow2()
    {
      var panel = new StackPanel { Orientation = Orientation.Horizontal };
      var checkBox = new CheckBox();
      checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsChecked"));
      panel.Children.Add(checkBox);
      var text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
      text.Bind(TextBlock.TextProperty, new Binding("Name"));
      panel.Children.Add(text);
      return panel;
    }

    private Control BuildEditButton()
    {
      var button = new Button
      {
        Background = new ImmutableSolidColorBrush(Color.FromUInt32(0x00FFFFFFu)),
        BorderThickness = new Thickness(0),
        Padding = new Thickness(0),
        HorizontalAlignment = HorizontalAlignment.Center,
        Tag = "Taste"
      };
      button.Classes.Add("zellKnopf");
      button.Click += this.Popup_Click;
      var image = new Image { Width = 16, Height = 16 };
      // The source is the fixed string, so the image comes from the converter, not the
      // DataContext.
      image.Bind(Image.SourceProperty, new Binding
      {
        Source = "Edit_On_16px",
        Converter = TaltanorBildConverter.Instanz
      });
      button.Content = image;
      return button;
    }
  }
}
