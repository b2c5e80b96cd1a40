/*
 * A dialog that takes a JSON step string from another editor form and saves it either as the first
 * step of a new template or as an extra step appended to an existing template that MuxTemplate
 * allows for that form. Zeige builds the window, loads the JSON, sets the step's data type, shows
 * the window non-modally and then runs the one-shot Automatik hook. The constructor places the
 * controls at fixed canvas coordinates, fills the template list and wires the handlers. The two
 * radio buttons switch modes through SetNewTemplateMode. SpeichernAsync copies the form fields
 * into the working template and passes it, with the step, to the controller for the chosen mode,
 * closing the window only when that succeeds.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl
{
	/// <summary>
	/// Schritte/Vorlagendaten anlegen oder bestehende mit weiteren Schritten anfüllen.
	/// </summary>
	public sealed partial class UcTemplateEdit
	{
		/// <summary>Wird die Vorlagen-Maske aus einem anderen Formular heraus aufgerufen, ist dort dieser Hook gesetzt – die Maske verbraucht ihn bei der Anzeige und ruft ihn auf.</summary>
		public static Func<UcTemplateEdit, Task> Automatik { get; set; }
		public Button BtnLoadImage, BtnSaveNew, BtnSaveAdd, BtnCancel;

		public Window Fenster { get; }
		public RadioButton RdbtnNewTemplate { get; }
		public RadioButton RdbtnAddStep { get; }
		public TextBox EdtDescription { get; }
		public Image PbImage { get; }
		public ComboBox CmbxTemplates { get; }   //zusätzlicher Schritt → Zielvorlage
		public TextBox EdtJsonStr { get; }

		private readonly FormConnectorEnum _aufrufer;
		/// <summary>
		/// The step record that gets saved: Zeige sets its TemplateType, and SetJSon and
		/// SpeichernAsync set its JsonStr.
		/// </summary>
		private readonly TaltanorTemplateData _neuerSchritt;
		/// <summary>
		/// Working template that SpeichernAsync writes into: a fresh one in new mode, otherwise the
		/// result of TaltanorTemplate.Clone on the selected list item.
		/// </summary>
		private TaltanorTemplate _vorlage;
		private Bitmap _bild;
		/// <summary>
		/// True while SetNewTemplateMode sets both radio buttons itself, so the IsCheckedChanged
		/// handlers ignore those changes instead of calling the mode switch again.
		/// </summary>
		private bool _umschalten;

		/// <summary>Aufruf aus den anderen Masken-Editoren.</summary>
		public static void Zeige(FormConnectorEnum aufrufer, string json, TemplateDataType datenTyp)
		{
			UcTemplateEdit fenster = new(aufrufer);
			// Runs after construction, so it replaces the "??" placeholder that the constructor
			// puts in.
			fenster.SetJSon(json);
			fenster._neuerSchritt.TemplateType = datenTyp;
			SystemJournalLogForm.NichtModal(fenster.Fenster);
			// The hook is copied to a local and cleared before it is called, so it runs only once
			// and a Zeige call from inside the hook does not run it again; its Task is not
			// awaited.
			if (Automatik != null) {
				var f = Automatik;
				Automatik = null;
				_ = f(fenster);
			}
		}

		private UcTemplateEdit(FormConnectorEnum aufrufer)
		{
			_neuerSchritt = new TaltanorTemplateData();
			_aufrufer = aufrufer;
			Fenster = ImportTabelle.Fenster("", 657, 681, false);
			Fenster.Background = new SolidColorBrush(Color.FromRgb(0xE1, 0xE1, 0xE1));

			//Titelleiste (grau)
			Border titelB = new Border { Height = 40, Background = new SolidColorBrush(Color.FromRgb(0xC5, 0xC5, 0xC5)), Padding = new Thickness(6, 0), Child = new TextBlock {
				Text = Ausgabetexte.CrtTemplate.Replace("{0}", Util.EnumTranslate(aufrufer)), FontSize = 20, VerticalAlignment = VerticalAlignment.Center } };

			//Gruppe Auswahl (Umschalter, Bezeichnung, Bild)
			RdbtnNewTemplate = new RadioButton { Content = V2Texte.DL_NeuesTemplateAuswahl, GroupName = "vorlage", IsChecked = true };
			RdbtnAddStep = new RadioButton { Content = V2Texte.DL_SchrittAnfuegen, GroupName = "vorlage" };
			EdtDescription = new TextBox { Width = 418, Height = 20, MinHeight = 0, Padding = new Thickness(3, 1) }; EdtDescription.Classes.Add("taltanor");
			PbImage = new Image { Stretch = Stretch.Uniform };
			Button btnLoad = new Button { Content = Ausgabetexte.LoadImage, Width = 109, Height = 25 }; btnLoad.Classes.Add("taltanorKnopf"); btnLoad.HorizontalContentAlignment = HorizontalAlignment.Center;
			BtnLoadImage = btnLoad;
			Button btnNew = new Button { Content = V2Texte.DL_NeuesTemplateKnopf, Width = 418, Height = 43 }; btnNew.Classes.Add("taltanorKnopf"); btnNew.HorizontalContentAlignment = HorizontalAlignment.Center; btnNew.VerticalContentAlignment = VerticalAlignment.Center;
			BtnSaveNew = btnNew;
			Button btnAdd = new Button { Content = V2Texte.DL_SchrittAnTemplate, Width = 419, Height = 43 }; btnAdd.Classes.Add("taltanorKnopf"); btnAdd.HorizontalContentAlignment = HorizontalAlignment.Center; btnAdd.VerticalContentAlignment = VerticalAlignment.Center;
			BtnSaveAdd = btnAdd;
			CmbxTemplates = new ComboBox { Width = 419, Height = 21, MinHeight = 0, Padding = new Thickness(4, 0), DisplayMemberBinding = new Avalonia.Data.Binding("Description") };
			EdtJsonStr = new TextBox { Width = 611, Height = 115, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap }; EdtJsonStr.Classes.Add("taltanor");

			//Inhaltskanvas erst bestückt, danach Haupt-Canvas – jede Kanvas hat ihre eigenen Punkte
			Canvas inhalt = new Canvas { Width = 617, Height = 384 };
			// Coordinates from here to the rahmen border are relative to the inhalt canvas, not to
			// the window.
			Mf(RdbtnNewTemplate, 18, 12, inhalt);
			Mf(EdtDescription, 179, 15, inhalt);
			Mf(new TextBlock { Text = Ausgabetexte.SetImage }, 28, 62, inhalt);
			Border imgRahmen = new Border { Width = 292, Height = 166, Background = new SolidColorBrush(Color.FromRgb(0x99, 0xB4, 0xD1)), Child = PbImage };
			Mf(imgRahmen, 177, 50, inhalt);
			Mf(btnLoad, 486, 56, inhalt);
			Mf(btnNew, 177, 236, inhalt);
			Mf(RdbtnAddStep, 18, 295, inhalt);
			Mf(CmbxTemplates, 177, 299, inhalt);
			Mf(btnAdd, 177, 326, inhalt);
			Border rahmen = new Border { BorderBrush = new SolidColorBrush(Color.FromRgb(0xDC, 0xDC, 0xDC)), BorderThickness = new Thickness(1), Child = inhalt };
			Canvas root = new Canvas { Width = 657, Height = 593 };
			// From here on, positions are relative to root, which holds the framed inhalt canvas
			// at 27,28.
			Mf(rahmen, 27, 28, root);
			Mf(new TextBlock { Text = Ausgabetexte.Template }, 24, 427, root);
			Mf(EdtJsonStr, 27, 461, root);
			BtnCancel = ImportTabelle.Knopf(Ausgabetexte.Cancel, "Cancel_On_32px", 120, 38, 32);
			BtnCancel.HorizontalAlignment = HorizontalAlignment.Left; BtnCancel.Margin = new Thickness(5, 5, 0, 5);

			//Ansicht: Titel oben, Knopfleiste unten, dazwischen die Eingabefläche
			Panel knopfleiste = new Panel { Height = 48, Background = new SolidColorBrush(Color.FromRgb(0xC5, 0xC5, 0xC5)) };
			knopfleiste.Children.Add(BtnCancel);
			DockPanel ansicht = new DockPanel();
			DockPanel.SetDock(titelB, Dock.Top);
			DockPanel.SetDock(knopfleiste, Dock.Bottom);
			ansicht.Children.Add(titelB); ansicht.Children.Add(knopfleiste); ansicht.Children.Add(root);
			Fenster.Content = ansicht;

			FillDrpTemplates();
			SetJSon("??");
			// Add mode can be chosen only when the filtered list has at least one template,
			// because that mode reads the item at index 0.
			RdbtnAddStep.IsEnabled = CmbxTemplates.ItemCount > 0;
			SetNewTemplateMode(true);
			// SetData then shows the fresh template's description and image, replacing those of
			// the template that was selected before.
			RdbtnNewTemplate.IsCheckedChanged += (_, _) => { if (!_umschalten && RdbtnNewTemplate.IsChecked == true) { SetNewTemplateMode(true); SetData(); } };
			// The mode switch selects index 0, and this handler then moves the selection to the
			// last item; with three templates the index goes 0 then 2, and SelectionChanged clones
			// item 2.
			RdbtnAddStep.IsCheckedChanged += (_, _) => { if (!_umschalten && RdbtnAddStep.IsChecked == true) { SetNewTemplateMode(false); CmbxTemplates.SelectedIndex = CmbxTemplates.ItemCount - 1; } };
			// A null or non-template selection is skipped by the pattern match, which leaves the
			// current working template as it is.
			CmbxTemplates.SelectionChanged += (_, _) => { if (CmbxTemplates.SelectedItem is TaltanorTemplate t) { _vorlage = TaltanorTemplate.Clone(t); SetData(); } };
			// A null result means no file was chosen, and the current picture stays.
			BtnLoadImage.Click += async (_ ,_) => { string[] datInfo = await ArtikelBilder.DateiWaehlenAsync(false); if (datInfo != null) { _bild = ArtikelBilder.DateiLaden(datInfo[0], 200); PbImage.Source = _bild; } };
			// Both save buttons share one method, which decides the mode from RdbtnNewTemplate.
			BtnSaveNew.Click += async (_, _) => await SpeichernAsync();
			BtnSaveAdd.Click += async (_, _) => await SpeichernAsync();
			BtnCancel.Click += (_, _) => Fenster.Close();
		}

		internal void SetJSon(string json)
		{
			// Keeps the step record and the text box in step; SpeichernAsync reads the text box
			// again, so edits made by hand take precedence.
			_neuerSchritt.JsonStr = json;
			EdtJsonStr.Text = json;
		}

		private void FillDrpTemplates()
		{
			// ToList takes a snapshot, so templates added to the reservoir later do not appear
			// until the list is filled again.
			CmbxTemplates.ItemsSource = ObsaTraConfig.Instance.TaltanorTemplateCtl.GetReservoir().GetSmartProducts().Where(t => MuxTemplate.AllowedForFormEdit(t, _aufrufer)).ToList();
		}

		private void SetNewTemplateMode(bool neu)
		{
			_umschalten = true;
			RdbtnNewTemplate.IsChecked = neu;
			RdbtnAddStep.IsChecked = !neu;
			_umschalten = false;
			if (neu) {
				_vorlage = new TaltanorTemplate { Type = MuxTemplate.GetTypeFromForm(_aufrufer) };
			} else {
				// Changing the selection fires SelectionChanged, which already clones the item and
				// fills the description and picture. An index already at 0 fires nothing, so the
				// clone and SetData below do it in that case too.
				CmbxTemplates.SelectedIndex = 0;
				_vorlage = TaltanorTemplate.Clone(CmbxTemplates.SelectedItem as TaltanorTemplate);
				SetData();
			}
			// Only the controls for the active mode stay enabled: new mode edits description and
			// picture, while add mode only chooses the target template.
			BtnSaveNew.IsEnabled = neu;
			BtnLoadImage.IsEnabled = neu;
			EdtDescription.IsEnabled = neu;
			CmbxTemplates.IsEnabled = !neu;
			BtnSaveAdd.IsEnabled = !neu;
		}

		private void SetData()
		{
			EdtDescription.Text = _vorlage?.Description;
			// A null or empty Image string gives no bitmap, so the picture box is cleared.
			_bild = string.IsNullOrEmpty(_vorlage?.Image) ? null : ArtikelBilder.AusBase64(_vorlage.Image);
			PbImage.Source = _bild;
		}

		public async Task SpeichernAsync()
		{
			//Speicher-Typ vom Formular aus: MuxTemplate.GetTypeFromForm
			TaltanorTemplate speicher = _vorlage;
			// The type always comes from the calling form, even in add mode, where it replaces the
			// type of the clone.
			speicher.Type = MuxTemplate.GetTypeFromForm(_aufrufer);
			speicher.Description = EdtDescription.Text;
			// Without a picture, null is stored rather than an empty string.
			speicher.Image = (_bild == null) ? null : ArtikelBilder.ZuBase64(_bild);
			_neuerSchritt.JsonStr = EdtJsonStr.Text;
			try {
				// The mode is read from the radio button when saving, not from the button that was
				// clicked.
				if (RdbtnNewTemplate.IsChecked == true) {
					ObsaTraConfig.Instance.TaltanorTemplateCtl.CreateWithFirstStep(speicher, _neuerSchritt);
				} else {
					ObsaTraConfig.Instance.TaltanorTemplateDataCtl.AppendStep(speicher, _neuerSchritt);
				}
			} catch (Exception ex) {
				LogWriter.Instance.Log(MessageType.ERROR, "Template speichern: " + ex.Message);
				await Dialog.ZeigeAsync(ex.Message, Ausgabetexte.Error, DialogKnoepfe.Ok);
				return;
			}
			Fenster.Close();
		}

		/// <summary>
		/// One-line summary of mode, list, selection, description, picture, types and JSON length,
		/// for checking the dialog state.
		/// </summary>
		public string TestZustand() =>
			$"neu={RdbtnNewTemplate.IsChecked} anhängen={RdbtnAddStep.IsChecked}(aktiv {RdbtnAddStep.IsEnabled}) " +
			$"Vorlagen {CmbxTemplates.ItemCount} gewählt '{(CmbxTemplates.SelectedItem as TaltanorTemplate)?.Description}' " +
			$"Bezeichnung '{EdtDescription.Text}' Bild={_bild != null} Typ {_vorlage?.Type} Schritt-Typ {_neuerSchritt.TemplateType} JSON {EdtJsonStr.Text?.Length} Zeichen";

		/// <summary>Steuerelement an der angegebenen Position auf die Ziel-Canvas setzen.</summary>
		private static void Mf(Control c, double x, double y, Panel ziel) { Canvas.SetLeft(c, x); Canvas.SetTop(c, y); ziel.Children.Add(c); }
	}
}
