/*
 * Extends the tap editor with an amount field and reports no recipe. After the base load, the text
 * field is filled from Key.Amount; edits are parsed and written back, and tracking adds the amount
 * under "lblAmount".
 */
using System.CodeDom.Compiler;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    public partial class UcProductKeyFallbackViewModel : UcProductKeyTapViewModel
    {
        public string LblAmount => Ausgabetexte.Amount;
        public string LblImageUsed => Ausgabetexte.ImageUsed;
        public override bool MitRezeptur => false;

        [ObservableProperty]
        private string _edtAmount;

        public UcProductKeyFallbackViewModel(ProductKeyHelper helper) : base(helper)
        {

        }

        protected override void SetAssemblyData()
        {
            base.SetAssemblyData();
            // Relevante Felder befüllen
            EdtAmount = Key.Amount.ToString();
        }

        protected override void TypFelderVerfolgen()
        {
            base.TypFelderVerfolgen();

            Verfolge("lblAmount",        () => Key.Amount.ToString()  );
        }

        partial void OnEdtAmountChanged(string value)
        {
            // While laden is set, nothing is written back. Text that does not parse keeps the old
            // value, so "12a" leaves Amount unchanged.
            if (!laden) Key.Amount = int.TryParse(value, out int res) ? res : Key.Amount;
        }
    }
}
