/*
 * Reads the application's log file and shows its lines in a window that can filter by level,
 * refresh on demand and refresh on a timer. Lesen parses each physical line into a LogZeile, and
 * MindestTyp turns the level box index into a minimum type id. Zeige builds the window and wires
 * the refresh button, timer and level box to local Init and Anzeige functions that share the list
 * of all parsed lines. An optional one-shot Automatik callback runs when the window opens.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Model;
using System.Linq;
using Avalonia.Threading;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Input;
using Avalonia.Data;

namespace ObsaTra.Desktop.Masken.Auswahl;



/// <summary>
/// Anzeige des Logfiles in einem Fenster mit Stufenfilterung
/// </summary>
public record LogZeile(int Zeile, int TypId, string Typ, string Zeit, string Text);

public static class FrmLog
{
	/// <summary>
	/// Callback that receives the window, grid and level box; Zeige takes it and resets it to null,
	/// so it applies to the next opened window only.
	/// </summary>
	public static Func<Window, DataGrid, ComboBox, Task>? Automatik
	{
		get; set;
	}

	public static List<LogZeile> Lesen()
	{
		var erg = new List<LogZeile>();
		string datei = LogWriter.Instance.GetLogFilePathAndName();
		if (!File.Exists(datei)) return erg;

		string text;
		// FileShare.ReadWrite lets the file be read while the logger may still hold it open for
		// writing.
		using (FileStream stream = new FileStream(datei, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
		{
			using (StreamReader reader = new StreamReader(stream))
			{
				text = reader.ReadToEnd();
			}
		}

		// typId and zeit carry over between lines, so a line matching neither layout inherits the
		// previous entry's type and time and keeps its whole text; before the first parsed line
		// typId is -1.
		int typId = -1;
		string zeit = "";
		int i = 0;

		using var reader2 = new StringReader(text);
		string? zeile;
		while ((zeile = reader2.ReadLine()) != null)
		{
			i++;
			var text1 = "";
			var txt = zeile;
			var parts = zeile.Split('|');
			// Two layouts are accepted, for example "4|7|12:00|Db|a|b" gives type 4, time "12:00"
			// and text "Db a|b"; pipes inside the message are rejoined. The second number is
			// checked but not used.
			if (parts.Length >= 5 && int.TryParse(parts[0], out int z1) && int.TryParse(parts[1], out int z2))
			{
				typId = z1;
				zeit = parts[2];
				text1 = parts[3];
				txt = string.Join("|", parts.Skip(4));
			}
			else if (parts.Length >= 4 && int.TryParse(parts[0], out int z3))
			{
				typId = z3;
				zeit = parts[1];
				text1 = parts[2];
				txt = string.Join("|", parts.Skip(3));
			}
			// The line number counts every physical line, including unparsed ones.
			erg.Add(new LogZeile(i, typId, ((MessageType)typId).ToString(), zeit, (text1 + " " + txt).Trim() ));
		}
		return erg;
	}

	/// <summary>
	/// Index 0 and any unknown index give int.MinValue, so no line is filtered out; index 2 gives
	/// 4, keeping types 4 and above.
	/// </summary>
	public static int MindestTyp(int index)
	{
		//"Alles,Info,Warning,Error,Sehr schwer"
		return index switch
		{
			1 => 2,
			2 => 4,
			3 => 5,
			4 => 6,
			_ => int.MinValue
		};
	}

	public static void Zeige()
	{
		int sekundenIntervall = 10;
		// The first Init runs before this flag is set, so the first fill shows every line without
		// filtering.
		bool initFertig = false;
		var fenALL = DialogBesitzer.Fenster();

		var fenster = new Window()
		{
			Title = Ausgabetexte.MN_mniDisplayLog,
			Width = 812,
			Height = 409,
			FontSize = Farbschemata.HauptGroesse,
			WindowStartupLocation = WindowStartupLocation.CenterOwner,
			Background = new SolidColorBrush(Color.FromArgb(255, 240, 240, 240))
		};

		FensterPosition.Anbinden(fenster, FormConnectorEnum.LOG_FORM, true);

		var dg = new DataGrid
		{
			Background = new SolidColorBrush(Color.FromArgb(255, 171, 171, 171)),
			RowBackground = Brushes.White,
			FontSize = Farbschemata.HauptGroesse,
			IsReadOnly = true,
			RowHeight = 22,
			CanUserSortColumns = false,
			HeadersVisibility = DataGridHeadersVisibility.All,
			GridLinesVisibility = DataGridGridLinesVisibility.All,
			Margin = new Avalonia.Thickness(12, 44, 12, 12)
		};
		dg.Columns.Add(new DataGridTextColumn() { Header = Ausgabetexte.Typ, Binding = new Binding("Typ") });
		dg.Columns.Add(new DataGridTextColumn() { Header = Ausgabetexte.Zeit, Binding = new Binding("Zeit") });
		dg.Columns.Add(new DataGridTextColumn() { Header = Ausgabetexte.Text, Binding = new Binding("Text"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
		// The row header is the 1-based position in the filtered list, not the file line number.
		dg.LoadingRow += (_, e) => e.Row.Header = (e.Row.Index + 1).ToString();

		var auswahl = new ComboBox
		{
			Width = 121,
			Height = 21,
			Padding = new Avalonia.Thickness(4, 0, 4, 0),
			MinHeight = 0,
			ItemsSource = new List<string> { V2Texte.AP_LogAlles, V2Texte.AP_LogInfo, Ausgabetexte.Warning, Ausgabetexte.Error, V2Texte.AP_LogSchwererFehler },
			SelectedIndex = 0
		};

		var alle = new List<LogZeile>();

		void Anzeige()
		{
			var ausgabe = initFertig ? alle.Where(z => z.TypId >= MindestTyp(auswahl.SelectedIndex)).ToList() : alle;
			dg.ItemsSource = ausgabe;
			if (ausgabe.Count > 0)
			{
				// Every refresh selects and scrolls to the last, newest row.
				dg.SelectedItem = ausgabe[^1];
				dg.ScrollIntoView(ausgabe[^1], null);
			}
		}

		void Init()
		{
			alle = Lesen();
			Anzeige();
		}

		auswahl.SelectionChanged += (a, b) => Anzeige();

		var aktion = ImportTabelle.Knopf(V2Texte.AP_Aktualisieren, "Refresh_16px", 80, 26, 16);
		aktion.Click += (a, b) => Init();

		// The timer only starts ticking once the checkbox enables it; it is stopped when the
		// window closes.
		var timer = new DispatcherTimer()
		{
			Interval = TimeSpan.FromSeconds(sekundenIntervall)
		};

		timer.Tick += (a, b) => Init();

		var sekunden = new NumericUpDown()
		{
			Width = 120,
			Height = 24,
			Padding = new Avalonia.Thickness(4, 0, 4, 0),
			MinHeight = 0,
			Minimum = 1,
			Maximum = 120,
			FormatString = "0",
			IsEnabled = false,
			Value = sekundenIntervall
		};

		// An empty field falls back to 10 seconds.
		sekunden.ValueChanged += (a, b) => timer.Interval = TimeSpan.FromSeconds((double)(sekunden.Value ?? 10));

		var auto = new CheckBox()
		{
			Content = V2Texte.AP_AutoAktualisieren,
			MinHeight = 0
		};

		auto.IsCheckedChanged += (a, b) =>
		{
			timer.IsEnabled = auto.IsChecked == true;
			sekunden.IsEnabled = auto.IsChecked == true;
		};

		fenster.Closed += (a, b) => timer.Stop();
		fenster.KeyDown += (a, e) =>
		{
			if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen)) fenster.Close();
		};

		Tastatur.F1Anbinden(fenster, "obsatra Logging", false);

		var canvas = new Canvas();

		void MitPosition(Control c, double x, double y)
		{
			Canvas.SetLeft(c, x);
			Canvas.SetTop(c, y);
			canvas.Children.Add(c);
		}

		var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
		panel.Children.Add(aktion);
		panel.Children.Add(auto);
		panel.Children.Add(sekunden);
		MitPosition(panel, 12, 12);

		var stufenfeld = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			Spacing = 6,
			HorizontalAlignment = HorizontalAlignment.Right,
			VerticalAlignment = VerticalAlignment.Top,
			Margin = new Thickness(0, 10, 25, 0),
			Children =
						{
								new TextBlock { Text = "Log Level", VerticalAlignment = VerticalAlignment.Center },
								auswahl
						}
		};

		// A plain Panel stacks canvas, level box and grid in the same area; the grid's top margin
		// of 44 keeps it below the toolbar at y 12.
		var stack1 = new Panel();
		stack1.Children.Add(canvas);
		stack1.Children.Add(stufenfeld);
		stack1.Children.Add(dg);
		fenster.Content = stack1;

		Init();
		initFertig = true;

		// The callback is copied and cleared before the window opens, so a later Zeige does not
		// run it again.
		var automatik = Automatik;
		if (automatik != null)
		{
			Automatik = null;
			fenster.Opened += async (a, b) => await automatik(fenster, dg, auswahl);
		}

		// The window is owned by the main window when one exists, otherwise shown unowned.
		if (fenALL != null)
		{
			fenster.Show(fenALL);
		}
		else fenster.Show();
	}
}
