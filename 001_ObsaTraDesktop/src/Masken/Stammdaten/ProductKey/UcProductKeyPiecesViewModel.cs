/*
 * View model for the pieces variant of a product key detail view, built on ProductKeyDetailBasis.
 * The constructor passes the helper to the base's SetData. The SetAssemblyData override fills
 * details, builds the scale choice from the key's scale, selects it, and creates or reloads the
 * additional article list. TypFelderVerfolgen registers a text getter per label, and a command
 * shows the construction dependencies of the key's scale.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    public partial class UcProductKeyPiecesViewModel : ProductKeyDetailBasis
    {
        public string LblScale => Ausgabetexte.FormConnectorEnum_SCALES;
        public ZusatzArtikelListeViewModel Liste {get; private set;}
        [ObservableProperty] private string _drpScale;
        public List<string> WaageItems {get; private set;} = [];
        
        public UcProductKeyPiecesViewModel(ProductKeyHelper helper)
        {
            SetData(helper);
        }
        protected override void SetAssemblyData()
        {
            DetailsFuellen();
            Scale s = DataLoaderFactory.Instance.GetDataLoader().GetScaleCtl().GetScale(Key);
            // Holds at most one entry: the scale's display text, plus a space and the door's
            // display text when a door is set; empty when there is no scale.
            WaageItems = s != null
                ? [s.DisplayMember + (s.ScaleDoor != null ? " " + s.ScaleDoor.DisplayMember : "")]
                : [];
            // WaageItems is a plain property with a private setter, so the change is raised by
            // hand.
            OnPropertyChanged(nameof(WaageItems));
            // An empty list leaves the selection null.
            DrpScale = WaageItems.Count > 0 ? WaageItems[0] : null;
            // The first call creates the list from the helper; later calls keep that instance and
            // reload its data.
            if (Liste == null)
            {
                Liste = new ZusatzArtikelListeViewModel(Helper);
                OnPropertyChanged(nameof(Liste));
            }
            else
            {
                Liste.Laden();
            }
        }
        public override void ApplyStateToView()
        {
            base.ApplyStateToView();
            // Clears the article image after the base has applied its state.
            PbArticleImage = null;
        }
        [RelayCommand]
        private async Task AbhaengigkeitenAsync()
        {
            // Without a scale the command does nothing.
            if (Key.Scale != null)
            {
                await FrmDepenc.ZeigeAsync(Scale.CrtConstructionDependencies(Key.Scale));
            }
        }
        protected override void TypFelderVerfolgen()
        {
            Verfolge("lblPrice", () => Key.GetPrice().ToString());
            Verfolge("lblStartKey", () => Util.ToTechStringOrEmpty(Kca.GetStartKey()));
            // Enum fields are recorded by their integer value, not their name.
            Verfolge("lblCreditAutomode", () => ((int)Key.CreditAutomode).ToString());
            Verfolge("lblRestrictions", () => ((int)Key.Restrictions).ToString());
            Verfolge("lblStaffAllowed", () => Key.StaffAllowed.ToString());
            Verfolge("lblBreakfastAllowed", () => Key.BreakfastAllowed.ToString());
            Verfolge("lblScale", () => Util.ToTechStringOrEmpty(Key.Scale));
            Verfolge("lblAdditionalSettings", () => Helper.GetAdditionalSettingsValue().ToString());
        }
    }
}
