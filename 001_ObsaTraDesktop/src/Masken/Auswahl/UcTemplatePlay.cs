/*
 * Builds a fixed-layout dialog that lists the templates allowed for the calling form and shows the
 * picture of the selected one. When started, it runs each data step of that template and collects
 * the products that were saved. ZeigeAsync creates the dialog and can attach a one-time automation
 * to the window's Opened event. It then awaits the window and returns NewSmartProducts. The
 * selection handler and AusfuehrenAsync share _gewaehlt: the handler stores a clone of the chosen
 * template, and execution reads it.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Model;
using ObsaTra.Model.Template;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl;

/// <summary>
/// Auswahl und Ausführung einer Vorlage. Das Ergebnis dient
/// dem Aufrufer als Artikelliste.
/// </summary>
public sealed partial class UcTemplatePlay
{
	/// <summary>
	/// Holds a clone of the selected list item, so later changes made during execution do not touch
	/// the item shown in the combo box. It stays null while nothing is selected.
	/// </summary>
	private ObsaTra.Model.Data.TaltanorTemplate _gewaehlt;

	/// <summary>
	/// Test-Haken: liegt hier eine Aktion, öffnet <see cref="ZeigeAsync"/>
	/// das Fenster und startet diese beim Öffnen des Fensters
	/// — dort lassen sich Auswahl, Bild und Ausführung wie beim Nutzer
	/// vollführen. Im Betrieb <c>null</c>.
	/// </summary>
	public static System.Func<UcTemplatePlay, System.Threading.Tasks.Task> Automatik
	{
		get;
		set;
	}
	public Button BtnExecuteTemplate, BtnExit;

	public static async Task<List<SmartProduct>> ZeigeAsync (FormConnectorEnum aufrufer)
	{
		UcTemplatePlay dlg = new UcTemplatePlay(aufrufer);

		// The hook is copied to a local and then cleared, so it fires for this one dialog only and
		// later calls run without automation.
		if (UcTemplatePlay.Automatik != null) {
			System.Func<UcTemplatePlay, System.Threading.Tasks.Task> test = UcTemplatePlay.Automatik;
			UcTemplatePlay.Automatik = null;
			// Attached to Opened so the automation works on a window that is already shown.
			dlg.Fenster.Opened += (_, _) => test(dlg);
		}
		await ImportTabelle.ZeigenAsync(dlg.Fenster);
		// Read only after the await above completes; if the user exits without starting, this is
		// the empty list created in the constructor.
		return dlg.NewSmartProducts;
	}

	public Window Fenster
	{
		get;
	}
	public ComboBox CmbxTemplates
	{
		get;
	}
	public Image PbImage
	{
		get;
	}
	public List<SmartProduct> NewSmartProducts
	{
		get;
	}

	private UcTemplatePlay (FormConnectorEnum aufrufer)
	{
		// Created before anything else so the result is never null, even when no step runs.
		NewSmartProducts = new List<SmartProduct>();
		Fenster = ImportTabelle.Fenster("", 448, 369);
		Fenster.WindowStartupLocation = WindowStartupLocation.CenterScreen;
		Fenster.Background = new SolidColorBrush(Color.FromRgb(225, 225, 225));
		var kopf = new Border {
			Height = 40, Background = new SolidColorBrush(Color.FromRgb(197, 197, 197)), Padding = new Avalonia.Thickness(6, 0), Child = new TextBlock {
				Text = Ausgabetexte.PlayTemplate, FontSize = 20, VerticalAlignment = VerticalAlignment.Center
			} };
		DockPanel.SetDock(kopf, Dock.Top);
		CmbxTemplates = new ComboBox {
			Height = 21, MinHeight = 0, Padding = new Avalonia.Thickness(4, 0), HorizontalAlignment = HorizontalAlignment.Stretch,
			DisplayMemberBinding = new Avalonia.Data.Binding("Description")
		};
		PbImage = new Image { Width = 180, Height = 147, Stretch = Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Left };
		BtnExecuteTemplate = new Button {
			Content = $"{Ausgabetexte.Start} {Ausgabetexte.Template}", Width = 425, Height = 45, Classes = { "taltanorKnopf" },
			HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center
		};
		var ucd = new Grid {
			Width = 424, Height = 198, ColumnDefinitions = new ColumnDefinitions("90,*"), RowDefinitions = new RowDefinitions("24,*"),
			Children = {
				new TextBlock { Text = Ausgabetexte.Description, VerticalAlignment = VerticalAlignment.Center, Margin = new Avalonia.Thickness(3, 0) },
				new TextBlock { Text = Ausgabetexte.SetImage, VerticalAlignment = VerticalAlignment.Center, Margin = new Avalonia.Thickness(3, 0), [Grid.RowProperty] =1 }
			}
		};
		ucd.Children.Add(CmbxTemplates);
		Grid.SetColumn(CmbxTemplates, 1);
		// The right margin of 41 keeps the combo box narrower than its grid column.
		CmbxTemplates.Margin = new Avalonia.Thickness(3, 3, 41, 0);
		ucd.Children.Add(PbImage);
		Grid.SetColumn(PbImage, 1);
		Grid.SetRow(PbImage, 1);
		PbImage.Margin = new Avalonia.Thickness(3);
		PbImage.VerticalAlignment = VerticalAlignment.Top;
		// The content area uses absolute Canvas coordinates, so moving a control means changing
		// its SetLeft and SetTop values.
		var pnlContent = new Canvas { Width = 448, Height = 277, Children = { ucd } };
		Canvas.SetLeft(ucd, 16); Canvas.SetTop(ucd, 16);
		pnlContent.Children.Add(BtnExecuteTemplate);
		Canvas.SetLeft(BtnExecuteTemplate, 15); Canvas.SetTop(BtnExecuteTemplate, 220);
		BtnExit = ImportTabelle.Knopf(Ausgabetexte.Exit, "Cancel_On_32px", 117, 41);
		BtnExit.HorizontalAlignment = HorizontalAlignment.Left;
		BtnExit.VerticalAlignment = VerticalAlignment.Top;
		BtnExit.Margin = new Avalonia.Thickness(317, 8, 0, 0);
		var pnlKnopf = new Panel { Height = 52, Background = new SolidColorBrush(Color.FromRgb(197, 197, 197)), Children = { BtnExit } };
		var dockMain = new DockPanel {
			Children = {
				kopf,
				pnlKnopf
			}
		};
		DockPanel.SetDock(pnlKnopf, Dock.Bottom);
		// Added last so that, as the last child of the DockPanel, it fills the space left between
		// the header docked at the top and the button bar docked at the bottom.
		dockMain.Children.Add(pnlContent);
		Fenster.Content = dockMain;

		CmbxTemplates.SelectionChanged += (_, _) => {
			if (CmbxTemplates.SelectedItem is ObsaTra.Model.Data.TaltanorTemplate tp) {
				_gewaehlt = ObsaTra.Model.Data.TaltanorTemplate.Clone(tp);
				// An empty or null Image string clears the picture instead of keeping the previous
				// template's image.
				PbImage.Source = string.IsNullOrEmpty(tp.Image) ? null : ArtikelBilder.AusBase64(tp.Image);
			}
		};
		// Only templates that AllowedForFormPlay accepts for this caller are offered.
		List<ObsaTra.Model.Data.TaltanorTemplate> templates = ObsaTra.Model.ObsaTraConfig.Instance.TaltanorTemplateCtl
			.GetReservoir().GetSmartProducts().Where(t => Model.Mux.MuxTemplate.AllowedForFormPlay(t, aufrufer)).ToList();
		CmbxTemplates.ItemsSource = templates;
		// Setting index 0 raises SelectionChanged, so _gewaehlt and the image are filled for the
		// first template without user action; with no templates the start button is hidden and
		// _gewaehlt stays null.
		if (templates.Count > 0) CmbxTemplates.SelectedIndex = 0;
		else BtnExecuteTemplate.IsVisible = false;
		BtnExecuteTemplate.Click += async (_, _) => await AusfuehrenAsync();
		BtnExit.Click += (_, _) => Fenster.Close();
	}

	/// <summary>
	/// Führt die Schritte der gewählten Vorlage aus, speichert die
	/// erzeugten Artikel und schließt danach das Fenster.
	/// </summary>
	public async Task AusfuehrenAsync ()
	{
		var worker = new TemplateWorker();
		worker.LoadTemplate(_gewaehlt);

		// Steps run in the order GetTemplateDataSteps returns them. A TapLayout step shows a
		// not-supported message and is skipped. Any other product is added only when SaveData
		// returns true.
		foreach (ObsaTra.Model.Data.TaltanorTemplateData tdata in ObsaTra.Model.ObsaTraConfig.Instance.TaltanorTemplateDataCtl.GetTemplateDataSteps(_gewaehlt)) {
			SmartProduct neu = worker.GetTemplateSmartProduct(tdata);
			if (neu is ObsaTra.Model.Data.TapLayout) await Dialog.ZeigeAsync(V2Texte.DL_NichtMehrUnterstuetzt, "", DialogKnoepfe.Ok);
			else if (worker.SaveData(neu)) {
				NewSmartProducts.Add(neu);
			}
		}
		// Closing the window here ends the await in ZeigeAsync, which then returns the collected
		// products.
		Fenster.Close();
	}

	public string TestZustand ()
	{
		// For two templates A and B with A selected, this yields "Vorlagen 2 [A, B] gewählt 'A'
		// Start sichtbar=True"; with no selection the quotes stay empty.
		string TestZustand = string.Format("Vorlagen {0} [{1}] gewählt '{2}' Start sichtbar={3}", CmbxTemplates.ItemCount,
			string.Join(", ", CmbxTemplates.Items.Cast<ObsaTra.Model.Data.TaltanorTemplate>().Select(t => t.Description)), _gewaehlt?.Description,
			BtnExecuteTemplate.IsVisible);
		return TestZustand;
	}
}
