/*
 * Shows a modal window that lists backup files from a PWA connection and reports whether the user
 * confirmed a choice. ZeigeAsync builds the form, optionally attaches a one-shot Automatik
 * callback to the window's Opened event, then awaits the window and returns Ok. When the window
 * opens, FillGridAsync refreshes the file list from the server, except in a test run, and shows
 * only type-1 entries, oldest first. Selecting a row hands its file info to the connection, so the
 * connection holds the chosen backup when the caller reads Ok.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using ObsaTra.Model;
using ObsaTra.Model.PWA;

namespace ObsaTra.Desktop.Masken.Auswahl
{
	public sealed partial class FrmPwaDownload
	{
		private readonly PwaConnection _pwaConnection;

		public static Func<FrmPwaDownload, Task> Automatik { get; set; }
		public Button BtnSave, BtnCancel;

		public Window Fenster { get; }
		public DataGrid DbgrdSelectionAvailable { get; }

		public bool Ok { get; private set; } // true: "OK" gedrückt


		public static async Task<bool> ZeigeAsync(PwaConnection pwaConnection)
		{
			var f = new FrmPwaDownload(pwaConnection);

			if (Automatik != null)
			{
				// Automatik is cleared before the window is shown, so the callback runs for this
				// one window only and later calls open normally unless it is set again.
				var automatik = Automatik;
				Automatik = null;
				f.Fenster.Opened += (_, _) => automatik(f);
			}

			await ImportTabelle.ZeigenAsync(f.Fenster);
			return f.Ok;
		}


		#region PwaCache-Popup

		private FrmPwaDownload(PwaConnection pwaConnection)
		{
			_pwaConnection = pwaConnection;

			Fenster = ImportTabelle.Fenster(Ausgabetexte.OpenBackup, 529, 372, false);
			Fenster.Background = Uebertragung.MaskenFlaeche;

			DbgrdSelectionAvailable = ImportTabelle.Neu(false);
			DbgrdSelectionAvailable.HeadersVisibility = DataGridHeadersVisibility.Column;
			DbgrdSelectionAvailable.SelectionMode = DataGridSelectionMode.Single;

			DbgrdSelectionAvailable.Columns.Add(new DataGridTextColumn
			{
				Header = Ausgabetexte.FileName,
				Binding = new Binding(nameof(Zeile.Name)),
				Width = new DataGridLength(1, DataGridLengthUnitType.Star)
			});
			DbgrdSelectionAvailable.Columns.Add(new DataGridTextColumn
			{
				Header = Ausgabetexte.Date,
				Binding = new Binding(nameof(Zeile.Datum)),
				Width = new DataGridLength(1, DataGridLengthUnitType.Star)
			});

			BtnSave = ImportTabelle.Knopf(Ausgabetexte.ApplyData, "Save_On_32px", 149, 40, 32);
			BtnCancel = ImportTabelle.Knopf(Ausgabetexte.Cancel, "Cancel_On_32px", 110, 40, 32);

			var knopfreihe = new DockPanel { Height = 40, LastChildFill = false };

			DockPanel.SetDock(BtnSave, Dock.Left);
			DockPanel.SetDock(BtnCancel, Dock.Right);
			knopfreihe.Children.Add(BtnSave);
			knopfreihe.Children.Add(BtnCancel);

			var masken = new DockPanel { Margin = new(4, 0, 4, 4) };
			DockPanel.SetDock(knopfreihe, Dock.Top);
			masken.Children.Add(knopfreihe);
			masken.Children.Add(new Border { Margin = new(3, 6, 3, 6), Child = DbgrdSelectionAvailable });

			Fenster.Content = masken;

			// When the selection is cleared, null is passed on, so the connection's file info
			// follows the grid exactly.
			DbgrdSelectionAvailable.SelectionChanged += (_, _) => SetPwaFileInfo((DbgrdSelectionAvailable.SelectedItem as Zeile)?.Info);
			DbgrdSelectionAvailable.DoubleTapped += (_, _) =>
			{
				// Sets the file info again before confirming, so a double tap confirms the row
				// that was tapped.
				SetPwaFileInfo((DbgrdSelectionAvailable.SelectedItem as Zeile)?.Info);
				Ok = true;
				Fenster.Close();
			};

			// Save confirms whatever was last passed to SetPwaFileInfo and does not check that a
			// row is selected.
			BtnSave.Click += (_, _) =>
			{
				Ok = true;
				Fenster.Close();
			};

			BtnCancel.Click += (_, _) =>
			{
				Ok = false;
				Fenster.Close();
			};

			Fenster.KeyDown += (_, e) =>
			{
				if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen))
				{
					Ok = false;
					Fenster.Close();
				}
			};

			// The grid is filled only after the window is open, so the server fetch runs while the
			// empty window is already visible.
			Fenster.Opened += async (_, _) => await FillGridAsync();
		}

		private async Task FillGridAsync()
		{
			// Clears the grid first, so stale rows don't stay visible while the update is awaited.
			DbgrdSelectionAvailable.ItemsSource = null;

			if (StartArgumente.TestLauf)
			{
				Console.WriteLine("Backup-Liste (Testlauf): UpdateGetFileInfos am Server gesperrt, " + _pwaConnection.PwaFileInfos.Count + " vorhandene Einträge");
			}
			else
			{
				await _pwaConnection.UpdateGetFileInfos();
			}

			// Backups sortieren
			DbgrdSelectionAvailable.ItemsSource = _pwaConnection.PwaFileInfos
				.Where(x => x.Type == 1)
				.OrderBy(y => y.Created)
				.Select(item =>
				{
					// The null-forgiving cast assumes every type-1 entry has Created set.
					var datum = DBUtilities.FromUnixTimeUTC((long) item.Created!);

					return new Zeile
					{
						Name = item.FileName,
						Datum = datum.ToShortDateString() + " " + datum.ToShortTimeString(),
						Info = item
					};
				}).ToList();
		}

		private void SetPwaFileInfo(PwaFileInfo info)
		{
			_pwaConnection.SetFileInfo(info);
		}

		public void WaehleZeile(int i)
		{
			// Does nothing for an out-of-range index or before the grid has been filled, because
			// ItemsSource is then null.
			var zeilen = DbgrdSelectionAvailable.ItemsSource as IList<Zeile>;

			if (zeilen != null && i >= 0 && i < zeilen.Count)
				DbgrdSelectionAvailable.SelectedItem = zeilen[i];
		}

		public string Zustand()
		{
			// Falls back to an empty list so the summary still works before the grid is filled.
			var zeilen = DbgrdSelectionAvailable.ItemsSource as IList<Zeile> ?? new List<Zeile>();
			
			return $"Titel '{Fenster.Title}', {zeilen.Count} Backups: " + string.Join("; ", zeilen.Select(z => z.Name + " " + z.Datum)) + " | gewählt '" + _pwaConnection.PwaFileInfo?.FileName + "'";
		}


		/// <summary>
		/// Row model for the grid: the two columns bind to Name and Datum by property name, and
		/// Info keeps the original record for SetPwaFileInfo.
		/// </summary>
		public sealed class Zeile
		{
			public string Name { get; init; }
			public string Datum { get; init; }
			public PwaFileInfo Info { get; init; }
		}

		#endregion
	}
}
