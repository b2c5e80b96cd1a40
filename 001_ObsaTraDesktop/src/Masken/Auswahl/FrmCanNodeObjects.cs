/*
 * Builds and shows a window listing the CanNodeObject records of one chosen module in an editable
 * grid. Choosing a module in the combo box refills one shared collection with Clone results of the
 * records the reservoir returns. Deletes go to the loader at once, while cell edits are written
 * through Alter only on exit after a confirmation and a validation pass. An optional one-shot
 * Automatik callback receives the window, combo box, grid and exit button when the window opens.
 * ExtrasSchrift sets compact font sizes for the grid's cells and headers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Styling;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Menue;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl
{
	public static partial class FrmCanNodeObjects
	{
		/// <summary>
		/// ZeigeAsync reads this hook, clears it and runs it on the window's Opened event, so it
		/// serves only the next window shown.
		/// </summary>
		public static Func<Window, ComboBox, DataGrid, Button, Task>? Automatik { get; set; }
		public static async Task ZeigeAsync()
		{
			DataLoader loader = DataLoaderFactory.Instance.GetDataLoader();
			// ----------------------------

			Window fenster = ImportTabelle.Fenster("ObsaTraConfigurator - Administration", 1028, 505, true);
			fenster.Background = new SolidColorBrush(Color.FromRgb(225, 225, 225));

			ObservableCollection<ObsaTra.Model.Data.CanNodeObject> objekte = new ObservableCollection<ObsaTra.Model.Data.CanNodeObject>();

			ComboBox module = new ComboBox { Width = 194, Height = 21, MinHeight = 0, Padding = new Thickness(4, 0) };

			// Any ended cell edit sets this flag and nothing resets it. Only when it is set does
			// exit ask whether to save; deletions do not set it because they are already written.
			bool geaendert = false;
			// ----------------------------

			DataGrid grid = ImportTabelle.Neu(true);
			grid.Background = fenster.Background;
			ExtrasSchrift.Setzen(grid, 13, 11);
			// ----------------------------

			Feld("CanNodeId", "CanNodeId", 80);
			Feld("ObjectIndex", "ObjectIndex", 80);
			Feld("SubIndex", "SubIndex", 80);

			Feld("ObjectIndex (h)", "ObjectIndexHex", 90);
			Feld(Ausgabetexte.Value + " (h)", "ValueHex", 80);
			Feld(Ausgabetexte.Value, "Value", 80);
			Feld("Bytes", "Length", 80);

			Feld("Comment", "Comment", 300);

			// Each row gets a delete button. On Yes the row is deleted through the controller and
			// removed from the grid at once, without waiting for exit.
			grid.Columns.Add(new DataGridTemplateColumn { Width = new DataGridLength(50), CellTemplate = new FuncDataTemplate<ObsaTra.Model.Data.CanNodeObject>((o, a) =>
			{
				var knopf = new Button { Padding = new Thickness(0), Background = Brushes.Transparent, BorderThickness = new Thickness(0), HorizontalAlignment = HorizontalAlignment.Center,
					Content = new Avalonia.Controls.Image { Width = 16, Height = 16, Source = TaltanorBilder.Hole("Delete_On_16px") } };
				ToolTip.SetTip(knopf, Ausgabetexte.Delete);
				knopf.Click += async (s, a) =>
				{
					// The button inherits the row object as its DataContext; anything that is not
					// a CanNodeObject is ignored.
					var datensatz = (s as Control)?.DataContext;
					if (datensatz is not ObsaTra.Model.Data.CanNodeObject obj)
					{
						return;
					}
					if (await Dialog.ZeigeAsync(V2Texte.AP_DatensatzLoeschen, V2Texte.AP_LoeschenBestaetigen, DialogKnoepfe.JaNein) == DialogErgebnis.Ja)
					{
						obj.DeleteMeFlag = true;
						loader.GetCanNodeObjectCtl().Delete(obj);
						objekte.Remove(obj);
					}
				};
				return knopf;
			}) });
			grid.CellEditEnded += (a, b) => geaendert = true;

			grid.ItemsSource = objekte;
			if (loader?.GetCanNodeObjectCtl() != null)
			{
				// The numbers are kept in a list so the combo box's SelectedIndex maps straight to
				// a module number. For example, numbers [3, 7] show the Modul text followed by 03
				// and 07, and index 1 loads module 7.
				var nummern = loader.GetModuleCtl().GetReservoir().GetModuleNumbers().ToList();
				module.ItemsSource = nummern.Select(n => Ausgabetexte.Modul + " " + n.ToString("D2")).ToList();

				module.SelectionChanged += (a, b) =>
				{
					// Clearing comes first, so a deselection (index -1) leaves the grid empty.
					objekte.Clear();
					if (module.SelectedIndex < 0)
					{
						return;
					}
					var neu = loader.GetCanNodeObjectCtl().GetReservoir().GetSmartProducts(nummern[module.SelectedIndex]);
					foreach (ObsaTra.Model.Data.CanNodeObject o in neu)
					{
						objekte.Add(ObsaTra.Model.Data.CanNodeObject.Clone(o));
					}
				};
				// Setting the index fires the handler above and loads the first module before the
				// window is shown.
				module.SelectedIndex = 0;
			}

			Button beenden = ImportTabelle.Knopf(Ausgabetexte.MN_mniExit, "Cancel_On_32px", 116, 42);
			beenden.Click += async (a, b) =>
			{
				// With no edits, or on No, the window closes without saving. Otherwise every row
				// is validated into one container before anything is written, so one invalid row
				// blocks the whole save and keeps the window open.
				if (geaendert && (await Dialog.ZeigeAsync(Ausgabetexte.SaveDataYesNoCancel, V2Texte.AP_SpeichernBestaetigen, DialogKnoepfe.JaNein)) == DialogErgebnis.Ja)
				{
					var validator = new ObsaTra.Model.Validater.CanNodeObjectValidator();
					TaltanorMessageContainer fehler = new TaltanorMessageContainer(nameof(ObsaTra.Model.Validater.CanNodeObjectValidator));
					foreach (var obj in objekte)
					{
						validator.Validate(obj, fehler);
					}
					if (fehler.HasError())
					{
						await Dialog.ZeigeAsync(fehler.GetMessageErrorWarning(false, 5));
						return;
					}

					foreach (var obj in objekte)
					{
						loader.GetCanNodeObjectCtl().Alter(obj);
					}
				}
				fenster.Close();
			};
			// The cancel shortcut raises the exit button's Click, so it runs the same save prompt.
			fenster.KeyDown += (a, e) =>
			{
				if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen))
				{
					beenden.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				}
			};
			Tastatur.F1Anbinden(fenster, "Administration - CanNodeObjcts");
			// ----------------------------

			Canvas oben = new Canvas { Height = 70 };
			oben.Children.Add(new TextBlock { Text = Ausgabetexte.Modul, [Canvas.LeftProperty] = 12d, [Canvas.TopProperty] = 37d });
			oben.Children.Add(module);
			module[Canvas.LeftProperty] = 101d;
			module[Canvas.TopProperty] = 34d;

			Panel unten = new Panel { Height = 52, Background = new SolidColorBrush(Color.FromRgb(197, 197, 197)) };
			beenden.HorizontalAlignment = HorizontalAlignment.Left;
			beenden.VerticalAlignment = VerticalAlignment.Top;
			beenden.Margin = new Thickness(3, 6, 0, 0);

			unten.Children.Add(beenden);
			grid.Margin = new Thickness(12, 6, 12, 19);

			DockPanel hinterGrund = new DockPanel();
			DockPanel.SetDock(oben, Dock.Top);
			DockPanel.SetDock(unten, Dock.Bottom);
			hinterGrund.Children.Add(oben);
			hinterGrund.Children.Add(unten);
			hinterGrund.Children.Add(grid);

			fenster.Content = hinterGrund;
			// ----------------------------

			if (Automatik != null)
			{
				// The hook is copied and cleared before subscribing, so a later ZeigeAsync call
				// will not run the same callback again.
				var auto = Automatik;
				Automatik = null;
				fenster.Opened += async (a, b) => await auto(fenster, module, grid, beenden);
			}
			// ----------------------------

			await ImportTabelle.ZeigenAsync(fenster);
			// ----------------------------

			// Lokal
			void Feld(string kopf, string feld, double breite)
			{
				// The TwoWay binding writes grid edits back into the named property of each row
				// object.
				grid.Columns.Add(new DataGridTextColumn { Header = kopf, Binding = new Avalonia.Data.Binding(feld) { Mode = Avalonia.Data.BindingMode.TwoWay }, Width = new DataGridLength(breite) });
			}
		}
	}

	internal static class ExtrasSchrift
	{
		/// <summary>
		/// zelle sets the cell font size and kopf the header font size. A MinHeight of 0 and header
		/// padding of 4,0 allow compact rows.
		/// </summary>
		internal static void Setzen(DataGrid grid, double zelle, double kopf)
		{
			// A zero minimum width for the sort icon drops the space reserved for it in the column
			// headers.
			grid.Resources["DataGridSortIconMinWidth"] = 0d;

			grid.Styles.Add(new Style(x => x.OfType<DataGridCell>())
			{
				Setters =
				{
					new Setter(DataGridCell.FontSizeProperty, zelle),
					new Setter(DataGridCell.MinHeightProperty, 0.0)
				}
			});

			grid.Styles.Add(new Style(x => x.OfType<DataGridColumnHeader>())
			{
				Setters =
				{
					new Setter(DataGridColumnHeader.FontSizeProperty, kopf),
					new Setter(DataGridColumnHeader.PaddingProperty, new Thickness(4, 0))
				}
			});
		}
	}
}
