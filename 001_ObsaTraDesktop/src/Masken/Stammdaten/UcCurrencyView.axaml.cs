/*
 * Code-behind view that builds its content from its XAML markup.
 */
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
	public partial class UcCurrencyView : MaskeView
	{
		/// <summary>
		/// Loads the XAML during construction, so the view's controls exist once constructed.
		/// </summary>
		public UcCurrencyView() => AvaloniaXamlLoader.Load(this);
	}
}
