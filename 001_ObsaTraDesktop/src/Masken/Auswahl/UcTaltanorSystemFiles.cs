/*
 * Builds a non-modal window that lists five SQLite system files of the connected device, each with
 * a checkbox, a framed fill bar and a size text. When the window opens, every file is downloaded
 * into the temp folder, and LoadFileData then measures the local copies against each row's limit
 * and enables the buttons. Vacuum compacts the checked local copies and uploads them. Replace
 * first backs each checked copy up to a chosen folder, then fetches the file with the "default/"
 * path argument and uploads it. Both actions set _countOpenCalls to the number of pending files
 * and decrement it per file, and a 300 ms timer shows the restart notice and reboots the device
 * once the counter reaches zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Client;

namespace ObsaTra.Desktop.Masken.Auswahl;

/// <summary>
/// Systemdateien des Geräts mit Download und Füllstandsbalken
/// (5 Dateien, je ein Balken "AktuelleDateigröße/MaxDateigröße"; nach
/// Vacuum/Replace Neustart des Geräts).
/// </summary>
public sealed partial class UcTaltanorSystemFiles
{
	/// <summary>
	/// One table row: the file name on the device, its limit in KB, and its controls, where Balken
	/// is the outer frame and Fuellung is the inner bar whose width and colour show the fill level.
	/// </summary>
	public sealed class Zeile
	{
		public string Datei { get; init; }
		public long MaxKb { get; init; }
		public CheckBox Haken { get; init; }
		public Border Balken { get; init; }
		public Border Fuellung { get; init; }
		public TextBlock Text { get; init; }
	}

	private const int Kb = 1024;
	/// <summary>
	/// -1 means idle, a positive value counts files still being processed, and 0 tells
	/// CheckOpenCallsAsync that the restart is due.
	/// </summary>
	private int _countOpenCalls = -1; // -1 = Prozess nicht aktiv
	/// <summary>
	/// Polls _countOpenCalls; it is started when the window opens and stopped when it closes.
	/// </summary>
	private readonly DispatcherTimer _tmrCheckOpenCalls = new() { Interval = TimeSpan.FromMilliseconds(300) };

	/// <summary>
	/// Testhaken: wird beim Öffnen der Maske einmalig mit der Maske aufgerufen
	/// und danach ausgetragen.
	/// </summary>
	public static Func<UcTaltanorSystemFiles, Task> Automatik { get; set; }
	/// <summary>
	/// Both action buttons stay disabled until LoadFileData finds at least one local file copy.
	/// </summary>
	public Button BtnVacuum, BtnReset, BtnExit;

	/// <summary>Öffnet die SystemFiles-Maske.</summary>
	public static void Zeige(Func<string, Task<string>> ordnerWaehlen)
	{
		var dlg = new UcTaltanorSystemFiles();
		dlg.OrdnerWaehlen = ordnerWaehlen;
		if (Automatik != null)
		{
			// The hook is copied into a local before the property is cleared, so the Opened
			// handler can still call it.
			var a = Automatik;
			Automatik = null; // im nächsten Vorgang ist sie schon erledigt
			// This is registered before the download handler, so the hook starts first; its task
			// is not awaited.
			dlg.Fenster.Opened += (_, _) => a(dlg);
		}
		dlg.Fenster.Opened += async (_, _) =>
		{
			await dlg.DownloadFilesAsync();
		};
		SystemJournalLogForm.NichtModal(dlg.Fenster);
	}

	/// <summary>Ordnerdialog für die Sicherung vor dem Ersetzen.</summary>
	public Func<string, Task<string>> OrdnerWaehlen { get; set; }

	public Window Fenster { get; }
	public CheckBox ChkAll { get; }
	public List<Zeile> Zeilen { get; } = new();

	private UcTaltanorSystemFiles()
	{
		Fenster = ImportTabelle.Fenster("", 493, 454);
		Fenster.WindowStartupLocation = WindowStartupLocation.CenterScreen;
		Fenster.ShowInTaskbar = true;
		Fenster.Background = Uebertragung.MaskenFlaeche;

		var tabelle = new Grid
		{
			Margin = new Thickness(14, 12, 0, 0),
			ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto"),
			RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,30,Auto,30,Auto"),
			HorizontalAlignment = HorizontalAlignment.Left,
			VerticalAlignment = VerticalAlignment.Top
		};

		void Setze(Control c, int zeile, int spalte, int breite = 1)
		{
			Grid.SetRow(c, zeile);
			Grid.SetColumn(c, spalte);
			Grid.SetColumnSpan(c, breite);
			c.Margin = new Thickness(3);
			tabelle.Children.Add(c);
		}

		ChkAll = new CheckBox { Content = Ausgabetexte.All, MinHeight = 0, Height = 17 };
		Setze(ChkAll, 0, 0);

		// Bo is only the initial bar width and LblName only a placeholder text; LoadFileData
		// overwrites both.
		var zeilen = new (string Datei, string Name, long MaxKb, double Bo, string LblName)[]
		{
			("Billings.sqlite", "Billings", 10000, 142, "lblBillingsSize"),
			("Credits_DB.sqlite", "Credits", 448, 160, "lblCreditsSize"),
			("SystemJournal.sqlite", "Systemjournal", 40000, 76, "lblSystemjournalSize"),
			("TransactionJournal.sqlite", "Transactionsjournal", 40000, 126, "lblTransactionSize"),
			("TapJournal.sqlite", "TapJournal", 40000, 20, "lblTapJournalSize")
		};

		int zeile = 1;
		foreach (var (datei, name, maxKb, bo, lblName) in zeilen)
		{
			var chk = new CheckBox
			{
				Content = name,
				MinHeight = 0, Height = 17, VerticalAlignment = VerticalAlignment.Center
			};
			var balken = new Border { Width = bo, Background = new SolidColorBrush(Color.FromRgb(153, 180, 209)), HorizontalAlignment = HorizontalAlignment.Left };
			// A 227 px frame with a 1 px border leaves 225 px inside, which is the width
			// SetPnlPrzValue clamps to.
			var rahmen = new Border { Width = 227, Height = 32, BorderBrush = Brushes.Black, BorderThickness = new Thickness(1), Child = balken };
			var txt = new TextBlock { Text = lblName, VerticalAlignment = VerticalAlignment.Center };

			Setze(chk, zeile, 0);
			Setze(rahmen, zeile, 1);
			Setze(txt, zeile, 2);

			Zeilen.Add(new Zeile { Datei = datei, MaxKb = maxKb, Haken = chk, Balken = rahmen, Fuellung = balken, Text = txt });
			zeile++;
		}

		BtnVacuum = Uebertragung.Knopf(Ausgabetexte.VacuumSystemFiles, "CleanUpSystemFiles_16px");
		BtnReset = Uebertragung.Knopf(Ausgabetexte.ReplaceSystemFiles, "Upload_16px");
		BtnVacuum.HorizontalAlignment = HorizontalAlignment.Stretch;
		BtnReset.HorizontalAlignment = HorizontalAlignment.Stretch;
		BtnVacuum.IsEnabled = false;
		BtnReset.IsEnabled = false;
		Setze(BtnVacuum, 7, 0, 3);
		Setze(BtnReset, 9, 0, 3);

		BtnExit = ImportTabelle.Knopf(Ausgabetexte.Exit, "Cancel_On_32px", 117, 41);
		var schalter = new Canvas { Height = 52 };
		Uebertragung.Setze(schalter, BtnExit, 317, 8);
		var rumpf = new DockPanel();
		DockPanel.SetDock(schalter, Dock.Bottom);
		rumpf.Children.Add(schalter);
		rumpf.Children.Add(tabelle);

		Fenster.Content = new UserControl { Classes = { "maske" }, Content = rumpf };

		// Copies the All state onto every row checkbox; a row checkbox does not change ChkAll.
		ChkAll.IsCheckedChanged += (_, _) =>
		{
			foreach (var z in Zeilen)
				z.Haken.IsChecked = ChkAll.IsChecked;
		};
		BtnExit.Click += (_, _) => Fenster.Close();
		BtnVacuum.Click += async (_, _) => await VacuumAllAsync();
		BtnReset.Click += async (_, _) => await ResetAllAsync();

		_tmrCheckOpenCalls.Tick += async (_, _) => await CheckOpenCallsAsync();
		Fenster.Opened += (_, _) => _tmrCheckOpenCalls.Start();
		Fenster.Closed += (_, _) => _tmrCheckOpenCalls.Stop();
	}

	private static bool GeraetGesperrt()
	{
		// In a test run, every device call is blocked and the calling action returns early.
		if (StartArgumente.TestLauf)
		{
			System.Console.WriteLine("SystemDateien: Gerätezugriff im Testlauf gesperrt");
			return true;
		}
		return false;
	}

	public async Task DownloadFilesAsync()
	{
		var actIp = DataLoaderFactory.Instance.IpAddress;
		// With no device address, an error dialog is shown and nothing is downloaded or refreshed.
		if (string.IsNullOrEmpty(actIp))
		{
			await Dialog.ZeigeAsync(
				Ausgabetexte.NoConnectionTo.Replace("{0}", " obsatra"),
				Ausgabetexte.Error, DialogKnoepfe.Ok);
			return;
		}
		if (GeraetGesperrt())
			return;
		Fenster.Cursor = new Cursor(StandardCursorType.Wait);
		// Each file gets a fresh download token; the first failure shows one error and skips the
		// remaining files, but LoadFileData still runs on whatever copies exist.
		foreach (var z in Zeilen)
		{
			var actToken = await ObsaTraClientProzessor.GetToken(actIp, false);
			bool success = await ObsaTraClientProzessor.Download(actIp, actToken, DataLoaderFactory.Instance.GetTempFolder(), "", z.Datei);
			if (!success)
			{
				await Dialog.ZeigeAsync(Ausgabetexte.DataTransferError, Ausgabetexte.Error, DialogKnoepfe.Ok);
				break;
			}
		}
		Fenster.Cursor = Cursor.Default;
		LoadFileData();
	}

	/// <summary>
	/// Clears every checkbox and rebuilds each row from its temp-folder copy; a missing file gets
	/// an empty bar and the missing text.
	/// </summary>
	public void LoadFileData()
	{
		BtnVacuum.IsEnabled = false;
		BtnReset.IsEnabled = false;
		foreach (var z in Zeilen)
		{
			z.Haken.IsChecked = false;
			var fi = new FileInfo(Path.Combine(DataLoaderFactory.Instance.GetTempFolder(), z.Datei));
			if (fi.Exists)
			{
				// For example, a 20,480,000-byte SystemJournal against 40000 * 1024 = 40,960,000
				// bytes gives 50.
				int pct = SetPnlPrzValue(z, fi.Length, z.MaxKb * Kb);
				z.Text.Text = string.Format(V2Texte.AP_ProzentVon, pct, z.MaxKb);
				BtnVacuum.IsEnabled = true;
				BtnReset.IsEnabled = true;
				z.Haken.IsEnabled = true;
			}
			else
			{
				SetPnlPrzValue(z, 0, z.MaxKb * Kb);
				z.Text.Text = V2Texte.AP_Fehlt;
			}
		}
	}

	private static int SetPnlPrzValue(Zeile z, long actValue, long maxValue)
	{
		// Integer division truncates: a 307,200-byte Credits file gives 30,720,000 / 458,752 = 66,
		// so the bar becomes 225 * 66 / 100 = 148.5 px wide and yellow.
		int percent = (int)((actValue * 100) / maxValue);
		// The clamp keeps an oversized file inside the frame, while the returned percent can
		// exceed 100 in the text.
		z.Fuellung.Width = Math.Max(0, Math.Min(225, 225.0 * percent / 100));
		// Below 50 is green, 50 to 74 is yellow, and 75 or more is red.
		z.Fuellung.Background = percent < 50 ? Brushes.Green : (percent < 75 ? Brushes.Yellow : Brushes.Red);
		return percent;
	}

	private async Task VacuumAllAsync()
	{
		if (GeraetGesperrt())
			return;
		// The counter is set to the checked count before any call starts, so the timer sees
		// pending work.
		_countOpenCalls = 0;
		foreach (var ch in Zeilen)
		{
			if (ch.Haken.IsChecked == true)
				_countOpenCalls++;
		}

		// With nothing checked, the state goes back to idle and no restart follows.
		if (_countOpenCalls == 0)
		{
			_countOpenCalls = -1;
			return;
		}

		string datei;
		// Checked files are processed in the fixed Reihenfolge order, not in table order.
		foreach (var s in Reihenfolge())
		{
			datei = s;
			Zeile? zeile = Zeilen.Find(z => z.Datei == datei);
			if ((zeile != null) && (zeile.Haken.IsChecked == true))
				await VacuumTaltanorFileAsync(datei);
		}
		// Downloads again after vacuuming so the bars show the new sizes.
		await DownloadFilesAsync();
	}

	private static IEnumerable<string> Reihenfolge()
	{
		return new string[]
		{
			"TransactionJournal.sqlite",
			"TapJournal.sqlite",
			"SystemJournal.sqlite",
			"Billings.sqlite",
			"Credits_DB.sqlite"
		};
	}

	private async Task ResetAllAsync()
	{
		// Nothing happens unless the user confirms the warning with Yes.
		var ergebnis = await Dialog.ZeigeAsync(Ausgabetexte.DatabaseResetWarning, Ausgabetexte.Warning, DialogKnoepfe.JaNein);
		if (ergebnis != DialogErgebnis.Ja)
			return;
		if (GeraetGesperrt())
			return;
		_countOpenCalls = 0;
		foreach (var ch in Zeilen)
		{
			if (ch.Haken.IsChecked == true)
				_countOpenCalls++;
		}

		if (_countOpenCalls == 0)
		{
			_countOpenCalls = -1;
			return;
		}

		string? selectedFolder = (OrdnerWaehlen != null)
			? await OrdnerWaehlen(ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.DEFAULT_DATABASE_DIRECTORY)!)
			: null;
		// A missing folder picker or a cancelled choice resets to idle without changing any file.
		if (selectedFolder == null)
		{
			_countOpenCalls = -1;
			return;
		}
		foreach (var datei in Reihenfolge())
		{
			Zeile? zeile = Zeilen.Find(z => z.Datei == datei);
			if ((zeile != null) && (zeile.Haken.IsChecked == true))
			{
				// A file is only replaced after its backup succeeded; a failed backup only removes
				// that file from the count.
				bool saved = await SaveTaltanorFileAsync(selectedFolder, datei);
				if (saved)
					await ResetTaltanorFileAsync(datei);
				else
					_countOpenCalls--;
			}
		}
	}

	private static async Task<bool> SaveTaltanorFileAsync(string folder, string fileName)
	{
		try
		{
			// The backup name joins a new timestamp, the active module name and the file name with
			// spaces.
			string destFileName = Path.Combine(folder,
				DataLoaderFactory.Instance.CreateNewTimeStamp() + " " +
				DataLoaderFactory.Instance.GetActModule().Name + " " + fileName);
			// File.Copy without overwrite throws if the target exists; the exception message is
			// shown, and false is returned.
			File.Copy(Path.Combine(DataLoaderFactory.Instance.GetTempFolder(), fileName), destFileName);
		}
		catch (Exception ex)
		{
			await Dialog.ZeigeAsync(ex.Message, "", DialogKnoepfe.Ok);
			return false;
		}
		return true;
	}

	private async Task ResetTaltanorFileAsync(string fileName)
	{
		bool success = false;
		var fi = new FileInfo(Path.Combine(DataLoaderFactory.Instance.GetTempFolder(), fileName));
		// Without a local copy, no transfer happens and the error dialog is shown.
		if (fi.Exists)
		{
			var actIp = DataLoaderFactory.Instance.IpAddress;
			var actTokenDownload = await ObsaTraClientProzessor.GetToken(actIp, false);
			LogWriter.Instance.Log(MessageType.BASIC, "Token Download erhalten");
			// Fetches the file with the "default/" path argument into the temp folder and then
			// uploads from that folder under the same name.
			bool ok = await ObsaTraClientProzessor.Download(actIp, actTokenDownload, DataLoaderFactory.Instance.GetTempFolder(), "default/", fi.Name);
			if (ok)
			{
				var actTokenUpload = await ObsaTraClientProzessor.GetToken(actIp, true);
				LogWriter.Instance.Log(MessageType.BASIC, "Token actTokenUpload erhalten");
				success = ObsaTraClientProzessor.UploadViaWebClient(actIp, actTokenUpload, fi.DirectoryName, fi.Name);
			}
		}
		if (!success)
		{
			await Dialog.ZeigeAsync(Ausgabetexte.DataTransferError, Ausgabetexte.Error, DialogKnoepfe.Ok);
		}
		// The decrement happens whether the transfer succeeded or not, so the counter still
		// reaches zero.
		_countOpenCalls--;
	}

	private async Task VacuumTaltanorFileAsync(string fileName)
	{
		var fi = new FileInfo(Path.Combine(DataLoaderFactory.Instance.GetTempFolder(), fileName));
		if (fi.Exists)
		{
			// VACUUM runs on the local copy, and the connection is closed before the upload.
			var conn = DBUtilities.OpenFinalizers(fi.FullName).SQLiteConnection;
			DBUtilities.Vacuum(conn);
			DBUtilities.CloseFinalizers(conn);
			var actIp = DataLoaderFactory.Instance.IpAddress;
			var actUploadToken = await ObsaTraClientProzessor.GetToken(actIp, true);
			LogWriter.Instance.Log(MessageType.BASIC, "Token actTokenUpload erhalten");
			ObsaTraClientProzessor.UploadViaWebClient(actIp, actUploadToken, fi.DirectoryName, fi.Name);
		}
		// This decrements on every path, like ResetTaltanorFileAsync.
		_countOpenCalls--;
	}

	private async Task CheckOpenCallsAsync()
	{
		// Only exactly zero triggers the notice, and resetting to -1 first keeps later ticks
		// during the awaited dialog from repeating it.
		if (_countOpenCalls == 0)
		{
			_countOpenCalls = -1;
			var actIp = DataLoaderFactory.Instance.IpAddress;
			await Dialog.ZeigeAsync(Ausgabetexte.RestartObsatra.Replace("{0}", actIp), "", DialogKnoepfe.Ok);
			// The reboot request is skipped in a test run, but the notice is still shown.
			if (!GeraetGesperrt())
				ObsaTraClientProzessor.ForceReboot(actIp);
		}
	}

	/// <summary>Zustandstext der Maske für automatisierte Tests.</summary>
	public string TestZustand()
	{
		// The result lists the title, both button states, and for each row its name, text and
		// rounded bar width, separated by " | ".
		return $"Titel '{Fenster.Title}' " +
			$"Bereinigen {(BtnVacuum.IsEnabled ? "aktiv" : "grau")} " +
			$"Zurücksetzen {(BtnReset.IsEnabled ? "aktiv" : "grau")} " +
			string.Join(" | ", Zeilen.ConvertAll(z => $"{(z.Haken.Content)}: {z.Text.Text} ({z.Fuellung.Width:0})"));
	}
}
