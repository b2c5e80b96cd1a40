using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using ObsaTra.Desktop.Menue;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcArticleView : MaskeView
    {
        private Button BuildEditButton()
        {
            var image = new Image
            {
                Width = 16,
                Height = 16
            };
            image.Bind(Image.SourceProperty, new Binding
            {
                Source = "Edit_On_16px",
                Converter = TaltanorBildConverter.Instanz
            });

            var button = new Button
            {
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                BorderThickness = new Thickness(0d, 0d, 0d, 0d),
                Padding = new Thickness(0d, 0d, 0d, 0d),
                HorizontalAlignment = HorizontalAlignment.Center,
                Content = image
            };
            button.Click += Taste_Click;
            return button;
        }
    }
}
