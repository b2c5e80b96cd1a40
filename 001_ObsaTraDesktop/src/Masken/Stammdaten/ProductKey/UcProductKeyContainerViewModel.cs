/*
 * Holds the editor for a product key's container article and amount. SetAssemblyData fills the
 * base details, the amount text and the container dropdown, then creates or refreshes the follow
 * list. The laden flag is set while the view model fills its own properties, so the change
 * handlers only write user edits back to Key and Kca. The edit and new commands open a container
 * pool popup and reload the dropdown with the chosen article selected.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Stammdaten.Scales;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class UcProductKeyContainerViewModel : ProductKeyDetailBasis
{
	[ObservableProperty]
	private DrinkArticle? _drpContainer;
	[ObservableProperty]
	private string _edtAmount;

	public string LblContainer => Ausgabetexte.ContainerScalePool;
	public string LblAmount => Ausgabetexte.Amount;
	public string LblAmountMe => Ausgabetexte.ml;

	public UcListFollowViewModel Liste { get; private set; }
	public List<DrinkArticle> BehaelterItems { get; private set; } = new();

	public UcProductKeyContainerViewModel(ProductKeyHelper helper)
	{
		SetData(helper);
	}

	protected override void SetAssemblyData()
	{
		DetailsFuellen();
		EdtAmount = Key.Amount.ToString();
		BehaelterFuellen(Kca.GetScaleContainerArticle());
		// The first call creates the list and raises the change by hand, since its setter sends no
		// notification; later calls refresh the existing list instead.
		if (null == Liste)
		{
			Liste = new UcListFollowViewModel(Helper);
			OnPropertyChanged(nameof(Liste));
		}
		else
		{
			Liste.SetAssemblyData();
		}
	}

	private void BehaelterFuellen(DrinkArticle? auswahl)
	{
		// The old value is saved and restored rather than reset to false, so a call made during an
		// outer load keeps laden set; while it is set, DrpContainer below is not written back into
		// Kca.
		bool saveLaden = laden;
		laden = true;
		BehaelterItems = DataLoaderFactory.Instance.GetDataLoader().GetContainerScalePoolCtl().GetReservoir()
			.GetSmartProducts(Kca.ActModuleNr)
			.Select(therm => therm.DrinkArticle)
			.ToList();
		OnPropertyChanged(nameof(BehaelterItems));
		// Matches by Equals; a null or unlisted article leaves the dropdown empty.
		DrpContainer = BehaelterItems.FirstOrDefault(a => a.Equals(auswahl));
		laden = saveLaden;
	}

	protected override void TypFelderVerfolgen()
	{
		DetailsVerfolgen();
		Verfolge("lblAmount", () => Key.Amount.ToString());
		Verfolge("lblContainer", () => Util.ToTechStringOrEmpty(Kca.GetScaleContainerArticle()));
	}

	[RelayCommand]
	private async Task BehaelterBearbeitenAsync()
	{
		DataLoader loader = DataLoaderFactory.Instance.GetDataLoader();
		var scaleArticle = loader.GetDedicatedArticleCtl().GetScaleContainer(Key);
		if (null == scaleArticle)
		{
			return;
		}
		// Only the first pool found for the article is opened.
		var main = loader.GetContainerScalePoolCtl().GetContainerScalePools(scaleArticle.ModuleNr, scaleArticle.DrinkArticle).FirstOrDefault();
		if (null == main)
		{
			await FormUtils.ShowInfoAsync($"{Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.ContainerScalePool)}");
			return;
		}
		var popup = new UcScaleOpenCargoViewModel(main);
		if (await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.ContainerScalePool))
		{
			// If the popup returns no pool, the article found before is selected again.
			BehaelterFuellen((popup.PopupErgebnis as ContainerScalePool)?.DrinkArticle ?? scaleArticle.DrinkArticle);
		}
	}

	[RelayCommand]
	private async Task BehaelterNeuAsync()
	{
		var popup = new UcScaleOpenCargoViewModel(true);
		if (await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.ContainerScalePool))
		{
			if (popup.PopupErgebnis is ContainerScalePool ist)
			{
				BehaelterFuellen(ist.DrinkArticle);
			}
		}
	}

	[RelayCommand]
	private async Task AbhaengigkeitenAsync()
	{
		// Does nothing when no scale container is set.
		if (null != Kca.ScaleContainer)
		{
			var List = ContainerScalePool.CrtConstructionDependencies(DataManager.DataLoaderFactory.Instance.GetDataLoader().GetContainerScalePoolCtl().GetContainerScalePools(Kca.ScaleContainer));
			await FrmDepenc.ZeigeAsync(List);
		}
	}

	partial void OnDrpContainerChanged(DrinkArticle? value)
	{
		if (!laden)
		{
			Kca.SetScaleContainerArticle(Kca.ActModuleNr, value);
		}
	}

	partial void OnEdtAmountChanged(string value)
	{
		if (!laden)
		{
			// Text that is not a number keeps the previous amount, e.g. "12a" leaves Key.Amount
			// unchanged.
			Key.Amount = int.TryParse(value, out int amount) ? amount : Key.Amount;
		}
	}
}
