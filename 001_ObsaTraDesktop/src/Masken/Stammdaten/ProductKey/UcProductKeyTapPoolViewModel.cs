/*
 * Fills the product key details and keeps one list view model, which is built on the first load
 * and refreshed on later loads.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public class UcProductKeyTapPoolViewModel : ProductKeyDetailBasis
{
    public UcListPoolAndFollowViewModel? Liste { get; private set; }

    public UcProductKeyTapPoolViewModel(ProductKeyHelper helper)
    {
        SetData(helper);
    }

    protected override void SetAssemblyData()
    {
        DetailsFuellen();
        if (Liste == null)
        {
            Liste = new UcListPoolAndFollowViewModel(Helper);
            // Notification is needed only here, because the Liste reference changes just once.
            OnPropertyChanged("Liste");
        }
        else
        {
            Liste.SetData();
        }
    }

    protected override void TypFelderVerfolgen()
    {
        DetailsVerfolgen();
    }
}
