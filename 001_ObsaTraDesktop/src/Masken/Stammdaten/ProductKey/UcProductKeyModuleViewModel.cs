/*
 * Edits a key's piece count and hosts the follow-loan list for the same helper. The first load
 * creates the list and raises a property change so the view binds to it. Later loads rebuild the
 * rows of that same list instance.
 */
using System.CodeDom.Compiler;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    public partial class UcProductKeyModuleViewModel : ProductKeyDetailBasis
    {
        public string LblPieces => Ausgabetexte.Pieces;
        public UcListFollowViewModel Liste { get; private set; }

        [ObservableProperty]
        private string _edtPieces;

        public UcProductKeyModuleViewModel(ProductKeyHelper helper)
        {
            SetData(helper);
        }

        protected override void SetAssemblyData()
        {
            DetailsFuellen();

            EdtPieces = Key.Pieces.ToString();

            // The list is created only once; after that it is asked to refresh its rows.
            if (Liste == null)
            {
                Liste = new UcListFollowViewModel(this.Helper);
                OnPropertyChanged(nameof(Liste));
            }
            else
            {
                Liste.SetAssemblyData();
            }
        }

        protected override void TypFelderVerfolgen()
        {
            DetailsVerfolgen();

            Verfolge("lblPieces", () => Key.Pieces.ToString());
        }

        partial void OnEdtPiecesChanged(string value)
        {
            // Edits made during loading are not written back, and text that does not parse keeps
            // the previous Pieces value.
            if (!laden) Key.Pieces = int.TryParse(value, out int res) ? res : Key.Pieces;
        }
    }
}
