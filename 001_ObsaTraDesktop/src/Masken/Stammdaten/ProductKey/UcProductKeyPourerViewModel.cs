/*
 * Detail view model for a pourer product key. On load it fills the dropdown with the active
 * module's RCD drink articles, selects the key's current portioning article, copies amount and
 * time into edit fields, and creates or refreshes the follow list. Edits are written back to the
 * key through the generated change hooks, which do nothing while the laden flag is set.
 * TypFelderVerfolgen registers the tracked values for price, flags and portioning data.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class UcProductKeyPourerViewModel : ProductKeyDetailBasis {

	public UcListFollowViewModel? Liste { get; private set; }

	public String LblRcdProduct => Ausgabetexte.RCDProduct;
	public String LblPortioningAmount => Ausgabetexte.Amount;
	public String LblPortioningAmountMe => Ausgabetexte.ml;
	public String LblPortioningTime => Ausgabetexte.PortioningTime;
	public String LblPortioningTimeMe => Ausgabetexte.Seconds;

	[ObservableProperty]
	private DrinkArticle _drpRcdProduct = null!;
	[ObservableProperty]
	private string _edtPortioningAmount = null!;
	[ObservableProperty]
	private string _edtPortioningTime = null!;

	public List<DrinkArticle> RcdItems { get; private set; } = new List<DrinkArticle>();

	public UcProductKeyPourerViewModel(ProductKeyHelper helper) {
		SetData(helper);
	}

	protected override void SetAssemblyData() {
		DetailsFuellen();

		RcdItems = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetRcdArticleCtl().LoadRcdArticles(Kca.ActModuleNr).Select(r => r.DrinkArticle).ToList();
		OnPropertyChanged(nameof(RcdItems));

		DrinkArticle? gewaehlt = Kca.RcdProductKey.GetPortioningArticle();
		// The list must be loaded first so that the selection is an instance from RcdItems. If no
		// article equals the key's one, the selection is null.
		DrpRcdProduct = RcdItems.FirstOrDefault(a => a.Equals(gewaehlt));
		EdtPortioningTime = Kca.RcdProductKey.DedicatedArticle_Amount_Str;
		EdtPortioningAmount = Kca.RcdProductKey.Amount.ToString();

		// The follow list is built once, on the first load. Later loads refresh that same
		// instance, so the binding stays valid.
		if (Liste == null) {
			Liste = new UcListFollowViewModel(this.Helper);
			OnPropertyChanged(nameof(Liste));
		}
		else {
			Liste.SetAssemblyData();
		}
	}

	public override void ApplyStateToView() {
		base.ApplyStateToView();
		// The article image is cleared after the base state is applied, so the base call cannot
		// leave one showing.
		PbArticleImage = null;
	}

	partial void OnDrpRcdProductChanged(DrinkArticle value) {
		if(!laden) Kca.RcdProductKey.SetPortioningArticle(value);
	}

	partial void OnEdtPortioningAmountChanged(string value) {
		// The current Key.Amount is passed as the fallback for text that does not convert.
		if(!laden) Key.Amount = Util.ToIntOrDefault(value, Key.Amount);
	}
	partial void OnEdtPortioningTimeChanged(string value) {
		if (!laden) Kca.RcdProductKey.DedicatedArticle_Amount_Str = value;
	}

	protected override void TypFelderVerfolgen() {
		Verfolge("lblPrice", () => Key.GetPrice().ToString());
		Verfolge("lblCreditAutomode", () => ((int)Key.CreditAutomode).ToString());
		Verfolge("lblRestrictions", () => ((int)Key.Restrictions).ToString());
		Verfolge("lblStaffAllowed", () => Key.StaffAllowed.ToString());
		Verfolge("lblBreakfastAllowed", () => Key.BreakfastAllowed.ToString());
		Verfolge("lblAdditionalSettings", () => Helper.GetAdditionalSettingsValue().ToString());

		Verfolge("lblRcdProduct", () => Kca.RcdProductKey.GetTechnicalDescription());
		Verfolge("lblPortioningAmount", () => Kca.RcdProductKey.Amount.ToString());
		Verfolge("lblPortioningTime", () => Kca.RcdProductKey.GetPortioningTime().ToString());
	}
}
