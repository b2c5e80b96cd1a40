/*
 * Links drink articles with product images on an Avalonia gallery screen, in one of two modes. In
 * article-first mode the user picks articles and then an image to assign. In image-first mode
 * (LoadImagesThenArticle) the user picks an image and sees the articles that use it. LoadData
 * decodes every product image into the bilder cache by id and then fills the Images and Articles
 * lists; property-change hooks rebuild those lists when the search text or the filter checkboxes
 * change. Built with an article, the view model runs as a popup limited to that one article.
 * Image-level actions reload everything through ResetData, while assigning or removing an image
 * only refreshes the filtered lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using Svg.Skia;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Drawing;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcArticleImagesViewModel : MaskeViewModel
{

	/// <summary>
	/// True selects image-first mode: the two columns swap through ArtikelSpalte/BilderSpalte and
	/// the article filter checkbox is disabled.
	/// </summary>
	[ObservableProperty]
	private bool _loadImagesThenArticle;
	[ObservableProperty]
	private string _searchText = "";
	[ObservableProperty]
	private bool _chkOnlyArticlesWithoutImage;
	[ObservableProperty]
	private bool _chkOnlyUnusedImages;
	/// <summary>
	/// Preview bitmap, filled either from the selected article's current image or from the selected
	/// gallery image.
	/// </summary>
	[ObservableProperty]
	private Bitmap _pictureBox1;
	[ObservableProperty]
	private string _lblImageInfo = "";
	[ObservableProperty]
	private bool _btnSetImageEnabled;
	[ObservableProperty]
	private bool _btnRemoveImageEnabled;
	[ObservableProperty]
	private bool _btnReplaceImageEnabled;
	[ObservableProperty]
	private bool _btnDeleteImageEnabled;
	/// <summary>
	/// Selected gallery image; OnAusgewaehltesBildChanged reacts to it and sets the button states.
	/// </summary>
	[ObservableProperty]
	private GalerieBild _ausgewaehltesBild;

	public override FussArt Fuss
	{
		get { return FussArt.Keine; }
	}
	public override bool PopupMitKopfUndFuss
	{
		get { return false; }
	}
	public override (int, int) PopupGroesse
	{
		get { return (900, 640); }
	}
	public ObservableCollection<DrinkArticle> Articles { get; } = new ObservableCollection<DrinkArticle>();
	public ObservableCollection<DrinkArticle> AusgewaehlteArtikel { get; } = new ObservableCollection<DrinkArticle>();
	public ObservableCollection<GalerieBild> Images { get; } = new ObservableCollection<GalerieBild>();

	public bool NichtPopup
	{
		get { return !popupMode; }
	}
	public bool ArtikelFilterEnabled
	{
		get { return !LoadImagesThenArticle; }
	}
	public int ArtikelSpalte
	{
		get { return LoadImagesThenArticle ? 1 : 0; }
	}
	public int BilderSpalte
	{
		get { return LoadImagesThenArticle ? 0 : 1; }
	}
	public string BtnSwitch
	{
		get { return LoadImagesThenArticle ? Ausgabetexte.ArticleImageSwitchToArticle : Ausgabetexte.ArticleImageSwitchToImage; }
	}
	public string TxtDeleteImage
	{
		get { return Ausgabetexte.DeleteImage; }
	}
	public string TxtLoadNewImage
	{
		get { return Ausgabetexte.LoadNewImage; }
	}
	public string TxtRemoveImage
	{
		get { return Ausgabetexte.RemoveImage; }
	}
	public string TxtReplaceImage
	{
		get { return Ausgabetexte.ReplaceImage; }
	}
	public string TxtDeleteUnusedImages
	{
		get { return Ausgabetexte.UnusedImages + " " + Ausgabetexte.Delete.ToLower(); }
	}
	public string TxtSetImage
	{
		get { return Ausgabetexte.SetImage; }
	}
	public string TxtLoadImagesFromTaltanor
	{
		get { return Ausgabetexte.LoadImage + " TALTANOR"; }
	}
	public string TxtOnlyArticlesWithoutImage
	{
		get { return Ausgabetexte.OnlyArticlesWithoutImage; }
	}
	public string TxtOnlyUnusedImages
	{
		get { return Ausgabetexte.OnlyUnusedImages; }
	}
	public string SuchBild
	{
		get { return string.IsNullOrEmpty(SearchText) ? "Search_16px" : "Search_Cancel_16px"; }
	}
	/// <summary>
	/// Set to popupMode after each assign or remove, so it only becomes true in popup mode.
	/// </summary>
	public bool BildGeaendert { get; private set; }

	private readonly DrinkArticleCtl drinkArticlesCtl;
	private readonly SmartImageCtl smartImageCtl;
	/// <summary>
	/// Image id to decoded bitmap, rebuilt on every LoadData; gallery entries whose id is missing
	/// here get a null bitmap.
	/// </summary>
	private readonly Dictionary<int, Bitmap> bilder = new();
	private readonly bool popupMode;
	/// <summary>
	/// Non-null in popup mode and after FillLstArticle; while set, search and filter changes leave
	/// the single-article list alone.
	/// </summary>
	private DrinkArticle actDrinkArticle;

	public UcArticleImagesViewModel()
	{
		drinkArticlesCtl = GetDataLoader().GetDrinkArticleCtl();
		smartImageCtl = GetDataLoader().GetSmartImageCtl();
	}
	/// <summary>
	/// Popup constructor: shows only the given article and keys the popup node by its DBKey.
	/// </summary>
	public UcArticleImagesViewModel(DrinkArticle artikel) : this()
	{
		popupMode = true;
		actDrinkArticle = artikel;
		PopupMode = true;
		PopupKnoten = new MenueKnoten(FormConnectorEnum.ARTICLE_IMAGE_GALERY, artikel.DBKey);
	}
	/// <summary>
	/// Always returns null. The bitmaps are cached before FillLstvImages because that method reads
	/// them. In image-first mode Articles stays empty until an image is selected.
	/// </summary>
	protected override SmartProduct LoadData()
	{
		if(smartImageCtl == null) return null;
		bilder.Clear();
		foreach(var image in smartImageCtl.GetReservoir().GetSmartProducts(ImageType.PRODUCT_IMAGE))
		{
			bilder[image.Id] = ArtikelBilder.AusBase64(smartImageCtl.GetImageBase64(image.Id));
		}
		Articles.Clear();
		FillLstvImages();
		if(!LoadImagesThenArticle)
		{
			if(actDrinkArticle != null) FillLstArticle(actDrinkArticle);
			else FillLstvArticle();
		}
		return null;
	}
	/// <summary>
	/// Clears the preview and disables all four buttons; the selection handlers re-enable them as
	/// needed.
	/// </summary>
	protected override void DisplayData()
	{
		PictureBox1 = null;
		SetSizeInfo(null);
		BtnSetImageEnabled = BtnRemoveImageEnabled = BtnReplaceImageEnabled = BtnDeleteImageEnabled = false;
		OnPropertyChanged(nameof(ArtikelFilterEnabled));
		OnPropertyChanged(nameof(BtnSwitch));
	}
	public override void ResetData()
	{
		SetEditable(LoadData());
		DisplayData();
	}
	protected override void UpdateData()
	{
	}
	public override bool DataChanged()
	{
		return false;
	}
	public override bool SaveData()
	{
		return false;
	}
	/// <summary>
	/// Clearing the selection first raises OnAusgewaehltesBildChanged with null, which returns at
	/// once.
	/// </summary>
	private void FillLstvImages()
	{
		AusgewaehltesBild = null;
		Images.Clear();
		if(smartImageCtl == null) return;
		foreach(var image in smartImageCtl.GetProductImages(ChkOnlyUnusedImages))
		{
			Images.Add(new GalerieBild(image.Id, bilder.TryGetValue(image.Id, out var b) ? b : null));
		}
	}
	/// <summary>
	/// The "without image" filter applies only in article-first mode outside the popup.
	/// </summary>
	private bool IsArticleFilterActive()
	{
		return !LoadImagesThenArticle && !popupMode && ChkOnlyArticlesWithoutImage;
	}
	/// <summary>
	/// After an assignment changes, rebuilds only the lists whose contents depend on assignment
	/// state.
	/// </summary>
	private void RefreshFilteredLists()
	{
		if(IsArticleFilterActive()) FillLstvArticle();
		if(ChkOnlyUnusedImages) FillLstvImages();
	}
	private void FillLstArticle(DrinkArticle artikel)
	{
		actDrinkArticle = artikel;
		Articles.Clear();
		Articles.Add(artikel);
		AusgewaehlteArtikel.Clear();
		AusgewaehlteArtikel.Add(artikel);
	}
	private void FillLstvArticle()
	{
		Articles.Clear();
		AusgewaehlteArtikel.Clear();
		// In image-first mode the filtered set is narrowed to articles whose ImageId equals the
		// selected image; with no image selected the list stays empty.
		IEnumerable<DrinkArticle> articles = IsArticleFilterActive() ? drinkArticlesCtl.GetArticlesWithoutImage() : drinkArticlesCtl.GetArticlesEligibleForImages();
		if(LoadImagesThenArticle)
		{
			var imageId = GetSelectedImageId();
			if(imageId == int.MinValue) return;
			articles = articles.Where(x=>x.ImageId == imageId);
		}
		// Case-insensitive substring match on DisplayMember; an empty search matches every
		// article.
		var such = (SearchText??"").ToLower();
		var artikelListe = articles.Where(x=>string.IsNullOrEmpty(such) || x.DisplayMember.ToLower().Contains(such)).OrderBy(x=>x.Plu).ToList();
		// Sorts by PLU with int.MinValue entries moved to the end: PLUs 5, MinValue, 2 sort to
		// MinValue, 2, 5 and are added as 2, 5, MinValue.
		foreach(var article in artikelListe.Where(x=>x.Plu != int.MinValue).Concat(artikelListe.Where(x=>x.Plu == int.MinValue)))
		{
			Articles.Add(article);
		}
	}
	private int GetSelectedImageId()
	{
		// int.MinValue stands for "no image selected" throughout.
		return AusgewaehltesBild?.Id??int.MinValue;
	}
	private DrinkArticle GetSelectedDrinkarticle()
	{
		// Only a single selection counts; with two articles selected this returns null and no
		// preview is loaded.
		return AusgewaehlteArtikel.Count != 1 ? null : AusgewaehlteArtikel[0];
	}
	/// <summary>
	/// Ignored in image-first mode. Clears the image selection and buttons, previews the one
	/// selected article's current image, and enables Remove only when that image exists.
	/// </summary>
	public void ArtikelAuswahlGeaendert()
	{
		if(LoadImagesThenArticle) return;
		AusgewaehltesBild = null;
		BtnRemoveImageEnabled = BtnSetImageEnabled = BtnReplaceImageEnabled = BtnDeleteImageEnabled = false;
		var artikel = GetSelectedDrinkarticle();
		if(artikel != null)
		{
			PictureBox1 = ArtikelBilder.Laden(drinkArticlesCtl, artikel);
			SetSizeInfo(PictureBox1);
		}
		if(artikel != null && PictureBox1 != null)
		{
			BtnRemoveImageEnabled = true;
		}
	}
	private void SetSizeInfo(Bitmap bild)
	{
		// Gives text such as "{Width=200, Height=150}", or an empty string for no bitmap.
		LblImageInfo = bild == null ? "" : "{Width=" + bild.PixelSize.Width + ", Height=" + bild.PixelSize.Height + "}";
	}
	public void BtnSwitchClick()
	{
		// ResetData then reloads both lists for the new mode.
		LoadImagesThenArticle = !LoadImagesThenArticle;
		OnPropertyChanged(nameof(ArtikelSpalte));
		OnPropertyChanged(nameof(BilderSpalte));
		ResetData();
	}
	public void BtnRemoveImageClick()
	{
		// Image-first mode unassigns the image from every article via the id overload and empties
		// the list, since no article uses it any more.
		if(LoadImagesThenArticle)
		{
			var id = GetSelectedImageId();
			if(id != int.MinValue) drinkArticlesCtl.UnassignImage(id);
			Articles.Clear();
		}
		else
		{
			foreach(var artikel in AusgewaehlteArtikel.ToList())
			{
				drinkArticlesCtl.UnassignImage(artikel);
				PictureBox1 = null;
				SetSizeInfo(null);
			}
		}
		RefreshFilteredLists();
		BildGeaendert = popupMode;
		DatenGespeichertMelden();
	}
	public void BtnSetImageClick()
	{
		SetDrinkArticlesImage();
		BildGeaendert = popupMode;
	}
	public void BildDoppelklick()
	{
		if(!LoadImagesThenArticle) SetDrinkArticlesImage();
	}
	/// <summary>
	/// Assigns the selected image to every selected article; does nothing when no image is
	/// selected.
	/// </summary>
	private void SetDrinkArticlesImage()
	{
		var imageId = GetSelectedImageId();
		if(imageId == int.MinValue) return;
		foreach(var artikel in AusgewaehlteArtikel.ToList())
		{
			drinkArticlesCtl.AssignImage(artikel, imageId);
		}
		RefreshFilteredLists();
		DatenGespeichertMelden();
	}
	public async Task BtnLoadNewImageAsync()
	{
		var dateien = await ArtikelBilder.DateiWaehlenAsync(true);
		if(dateien != null)
		{
			ArtikelBilder.ImportProductImages(smartImageCtl, dateien);
			ResetData();
			DatenGespeichertMelden();
		}
	}
	public async Task BtnReplaceImageAsync()
	{
		// Overwrites the stored image under its existing id, so articles assigned to it stay
		// linked.
		var oldImage = GetSelectedImageId();
		if(oldImage == int.MinValue) return;
		var dateien = await ArtikelBilder.DateiWaehlenAsync(false);
		if(dateien != null)
		{
			// Only the first chosen file is used. If it yields no bitmap nothing is saved, but the
			// view still reloads.
			var bild = ArtikelBilder.DateiLaden(dateien[0], 200);
			if(bild != null)
			{
				smartImageCtl.SaveImage(ArtikelBilder.ZuBase64(bild), oldImage, ImageType.PRODUCT_IMAGE);
			}
			ResetData();
			DatenGespeichertMelden();
		}
	}
	public async Task BtnDeleteImageAsync()
	{
		var imageId = GetSelectedImageId();
		var loeschen = imageId != int.MinValue;
		// Deletion needs an image selection and an Ok in the confirm dialog.
		if(loeschen) loeschen = await Dialog.ZeigeAsync(Ausgabetexte.ConfirmDeleteImage, Ausgabetexte.Question, DialogKnoepfe.OkAbbrechen) == DialogErgebnis.Ok;
		if(loeschen)
		{
			smartImageCtl.DeleteImage(imageId);
			ResetData();
			DatenGespeichertMelden();
		}
	}
	public async Task BtnLoadImagesFromTaltanorAsync()
	{
		var quelle = await ArtikelBilder.TaltanorDateiWaehlenAsync(ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.DEFAULT_DATABASE_DIRECTORY));
		if(quelle != null)
		{
			// Reloads once the image selection dialog has closed.
			await FrmSelectImages.ZeigeAsync(smartImageCtl.ExtractImageSource(quelle!));
			ResetData();
			DatenGespeichertMelden();
		}
	}
	public async Task BtnDeleteUnusedImagesAsync()
	{
		var unused = smartImageCtl.GetUnusedImageIds();
		if(unused.Count == 0)
		{
			await Dialog.ZeigeAsync(Ausgabetexte.AllImagesInUse, Ausgabetexte.Info, DialogKnoepfe.Ok);
			return;
		}
		// Setting the checkbox first shows only unused images behind the confirm dialog; it stays
		// checked if the user cancels.
		ChkOnlyUnusedImages = true;
		if(await Dialog.ZeigeAsync(string.Format(Ausgabetexte.ConfirmDeleteUnusedImages, unused.Count), Ausgabetexte.Question, DialogKnoepfe.OkAbbrechen) == DialogErgebnis.Ok)
		{
			smartImageCtl.DeleteImages(unused);
			ResetData();
			DatenGespeichertMelden();
		}
	}
	/// <summary>
	/// Selects articles from "+"-separated PLUs such as "12+40", matched as strings against the
	/// current Articles; unmatched PLUs are skipped.
	/// </summary>
	public void TestArtikel(string plus)
	{
		AusgewaehlteArtikel.Clear();
		foreach(var p in plus.Split('+'))
		{
			var a = Articles.FirstOrDefault(x=>x.Plu.ToString() == p);
			if(a != null) AusgewaehlteArtikel.Add(a);
		}
		ArtikelAuswahlGeaendert();
	}
	public void TestBild(int index)
	{
		// An out-of-range index clears the selection.
		AusgewaehltesBild = index >= 0 && index < Images.Count ? Images[index] : null;
	}
	public string TestZustand()
	{
		// Button letters Z, E, R, L stand for set, remove, replace and delete, with "-" for each
		// disabled one.
		return $"Artikel {Articles.Count}, Bilder {Images.Count}, gewählt [{string.Join(",", AusgewaehlteArtikel.Select(a=>a.Plu))}] Bild {AusgewaehltesBild?.Id}, Info '{LblImageInfo}', Knöpfe {(BtnSetImageEnabled?"Z":"-")}{(BtnRemoveImageEnabled?"E":"-")}{(BtnReplaceImageEnabled?"R":"-")}{(BtnDeleteImageEnabled?"L":"-")}";
	}
	partial void OnSearchTextChanged(string value)
	{
		OnPropertyChanged(nameof(SuchBild));
		// Skipped while a fixed article is shown, so the popup list keeps its single entry.
		if(actDrinkArticle == null) FillLstvArticle();
	}
	partial void OnChkOnlyArticlesWithoutImageChanged(bool value)
	{
		if(actDrinkArticle == null) FillLstvArticle();
	}
	partial void OnChkOnlyUnusedImagesChanged(bool value)
	{
		FillLstvImages();
		if(LoadImagesThenArticle) FillLstvArticle();
		// DisplayData also resets the preview and all buttons.
		DisplayData();
	}
	partial void OnAusgewaehltesBildChanged(GalerieBild value)
	{
		if(value == null) return;
		// In the popup, selecting an image selects the popup article if nothing is selected, so
		// Set can be enabled.
		if(popupMode && actDrinkArticle != null && AusgewaehlteArtikel.Count == 0)
		{
			AusgewaehlteArtikel.Add(actDrinkArticle);
		}
		if(LoadImagesThenArticle)
		{
			// Image-first mode lists the articles using this image and enables Remove, Replace and
			// Delete but not Set.
			FillLstvArticle();
			BtnSetImageEnabled = false;
			BtnRemoveImageEnabled = BtnReplaceImageEnabled = BtnDeleteImageEnabled = true;
		}
		else
		{
			// Article-first mode enables Set only when at least one article is selected.
			BtnSetImageEnabled = AusgewaehlteArtikel.Count != 0;
			BtnRemoveImageEnabled = BtnReplaceImageEnabled = BtnDeleteImageEnabled = false;
		}
		PictureBox1 = value.Bild;
		SetSizeInfo(PictureBox1);
	}
}
