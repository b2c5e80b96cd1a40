/*
 * Edits a product key's navigation target page as text: SetAssemblyData copies the page number
 * into EdtPage, and each change to EdtPage writes the parsed number back to Key.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using ObsaTra.Model;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    public partial class UcProductKeyNavigationViewModel : ProductKeyEditorBasis
    {
        [ObservableProperty]
        [NotNull]
        private string? _edtPage;

        public string LblPage { get { return Ausgabetexte.Page; } }

        public UcProductKeyNavigationViewModel(ProductKeyHelper helper)
        {
            SetData(helper);            
        }

        protected override void SetAssemblyData()
        {
            EdtPage = Key.NavigationTargetPage.ToString();
        }

        partial void OnEdtPageChanged(string value)
        {
            // Changes made while laden is set are not written back to Key.
            if (!laden)
            {
                // The current page is passed as the fallback value for ToIntOrDefault.
                Key.NavigationTargetPage = Util.ToIntOrDefault(value, Key.NavigationTargetPage);
            }
        }
    }
}
