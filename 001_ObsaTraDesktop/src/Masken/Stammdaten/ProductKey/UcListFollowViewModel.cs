/*
 * Builds the rows of the follow-loan list from the helper's assembly, leaving out follow loans
 * flagged for deletion. The list is rebuilt from scratch on construction, after the add dialog
 * reports a change, and after a row is deleted. Deleting only sets the item's flag, and the next
 * rebuild filters that row out.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http.Headers;
using System.Reflection.PortableExecutable;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    public partial class UcListFollowViewModel : ViewModelBase
    {
        private readonly ProductKeyHelper helper;
        public string BtnAddFollowLoan => Ausgabetexte.Folgekredite;

        public ObservableCollection<PoolZeile> Zeilen { get; } = new();

        public UcListFollowViewModel(ProductKeyHelper helper)
        {
            this.helper = helper;
            SetAssemblyData();
        }

        public void SetAssemblyData()
        {
            // Clearing first keeps repeated rebuilds from duplicating rows.
            Zeilen.Clear();

            foreach (var curFo in helper.KeyComponentsAssembly.DedicateArtFollowLoans.Where(x => !x.DeleteMeFlag))
            {
                Zeilen.Add(new PoolZeile()
                {
                    Artikel = curFo,
                    Text = curFo.DisplayMember,
                    Bild = "FollowCredit_On_16px",
                    Einheit = Ausgabetexte.Piece,
                    IstFolgekredit = true,
                    Menge = curFo.Pieces.ToString()
                });
            }
        }

        [RelayCommand]
        private async Task FolgekreditNeuAsync()
        {
            var res = await helper.AddFollowLoanViaDialogAsync(helper.KeyComponentsAssembly);
            // The list is rebuilt only when the dialog returns true.
            if (res) SetAssemblyData();
        }

        [RelayCommand]
        private void Loeschen(PoolZeile zeile)
        {
            // A null row, or a row without an item, is ignored.
            if(zeile?.Artikel != null)
            {
                zeile.Artikel.DeleteMeFlag = true;
                SetAssemblyData();
            }
        }
    }
}
