/*
 * Editor for a key type without fields of its own. It passes the helper to SetData and loads
 * nothing during the assembly load.
 */
using ObsaTra.Model.Data;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Model;
using Avalonia.Media.Imaging;
using Avalonia.Media;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    public class UcProductKeySelfInfoViewModel : ProductKeyEditorBasis
    {
        public UcProductKeySelfInfoViewModel(ProductKeyHelper helper)
        {
            SetData(helper);
        }

        protected override void SetAssemblyData()
        {
            // nichts
        }
    }
}
