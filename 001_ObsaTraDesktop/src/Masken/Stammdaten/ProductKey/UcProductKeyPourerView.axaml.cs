/*
 * Avalonia user control whose whole layout comes from its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    public partial class UcProductKeyPourerView : UserControl
    {
        /// <summary>
        /// Loads the paired XAML into this instance when the control is constructed.
        /// </summary>
        public UcProductKeyPourerView() => AvaloniaXamlLoader.Load(this);
    }
}
