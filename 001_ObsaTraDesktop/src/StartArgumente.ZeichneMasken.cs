/*
 * Drives Avalonia dialogs from scripted command lists. Each routine walks its string array and
 * splits every entry at the first space into a verb and an argument. It applies the verb by
 * setting control values, raising button click events, printing state lines to the console, or
 * saving a screenshot through SpeichereFoto on the UI thread. The upload, download, system-file,
 * sync and selection variants all share ZeichneIoMaske and differ only in which controls they
 * pass. ZeichneWarteMaske instead schedules its work and returns at once.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using ObsaTra.Desktop.Masken.Auswahl;
using System;
using System.Threading.Tasks;

namespace ObsaTra.Desktop;

static partial class StartArgumente
{
	/// <summary>
	/// Split(' ', 2) keeps everything after the first space in t[1], so "beschreibung Zwei Worte"
	/// sets the text "Zwei Worte". Verbs that assign a value therefore need an argument.
	/// </summary>
	static async Task ZeichneHeaderMaske(UcTemplateDispencerHeader f, string[] vk) {
		await Task.Delay(300);
		foreach (var kommando in vk) {
			var t = kommando.Split(' ', 2);
			switch (t[0]) {
				case "typ":       f.EdtType.Text        = t[1]; break;
				case "beschreibung": f.EdtDescription.Text = t[1]; break;
				case "beschreibung2": f.EdtDescription2.Text = t[1]; break;
				case "foto":
					await Task.Delay(400);
					// The screenshot is queued at Background priority and awaited, so it runs
					// after pending higher-priority UI work such as layout.
					await Dispatcher.UIThread.InvokeAsync(() => StartArgumente.SpeichereFoto(f.Fenster, t[1]), DispatcherPriority.Background);
					break;
				// Only reports the three texts and whether BtnSave is enabled; it changes nothing.
				case "zustand":   Console.WriteLine($"  [vorlage-kopf] '{f.EdtType.Text}' / '{f.EdtDescription.Text}' / '{f.EdtDescription2.Text}' Speichern aktiv={f.BtnSave.IsEnabled}"); break;
				case "speichern": await Task.Delay(100); f.Speichern(); break;
				// Raising Click on BtnCancel runs whatever handlers are subscribed to the button,
				// the same as a real click, rather than calling one method directly.
				case "abbrechen": await Task.Delay(100); f.BtnCancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); await Task.Delay(200); break;
				case "schliessen":f.Fenster.Close(); break;
				default:          Console.WriteLine("  [vorlage-kopf] unbekannt: " + kommando); break;
			}
		}
	}

	static async Task ZeichneDataMaske(UcTemplateDispencerData f, string[] vz) {
		await Task.Delay(300);
		foreach (var kommando in vz) {
			var t = kommando.Split(' ', 2);
			switch (t[0]) {
				case "beschreibung":    f.EdtDescription        .Text    = t[1];   break;
				// A box is checked only for the exact argument "an"; any other text unchecks it.
				case "ventil":          f.ChkUseValve           .IsChecked = t[1] == "an";   break;
				case "zaehler":         f.ChkUseFlowCounter     .IsChecked = t[1] == "an";   break;
				case "leermelder":      f.ChkUseEmptyIndicator  .IsChecked = t[1] == "an";   break;
				case "zapfpool":        f.ChkUseTapPool         .IsChecked = t[1] == "an";   break;
				// The argument is used directly as the list index, so "ventiltyp 2" selects the
				// third entry; int.Parse throws on non-numeric text.
				case "ventiltyp":       f.CmbxValveType         .SelectedIndex = int.Parse(t[1]);   break;
				case "layout":          f.CmbxTapLayoutTypeEnum .SelectedIndex = int.Parse(t[1]);   break;
				case "mixpartner":      f.CmbxMixPartner        .SelectedIndex = int.Parse(t[1]);   break;
				case "zaehlertyp":      f.CmbxFlowCounterTyp    .SelectedIndex = int.Parse(t[1]);   break;
				case "foto":
					await Task.Delay(400);
					await Dispatcher.UIThread.InvokeAsync(() => StartArgumente.SpeichereFoto(f.Fenster, t[1]), DispatcherPriority.Background);
					break;
				case "zustand":         Console.WriteLine("  [vorlage-zeile] " + f.TestZustand()); break;
				case "speichern":       await Task.Delay(100); f.Speichern(); break;
				case "abbrechen":       await Task.Delay(100); f.BtnCancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); await Task.Delay(200); break;
				case "schliessen":      f.Fenster.Close(); break;
				default:                Console.WriteLine("  [vorlage-zeile] unbekannt: " + kommando); break;
			}
		}
	}

	static Task ZeichneWarteMaske(PleaseWaitForm f, string? wartefoto) {
		// The operation returned by InvokeAsync is not awaited. On the UI thread, after about 1.8
		// s in total, it prints the state, optionally saves a screenshot, and then clicks BtnDone.
		Dispatcher.UIThread.InvokeAsync(async () => {
			await Task.Delay(1500);
			Console.WriteLine("  [uebertragung] Bitte warten: " + f.TestZustand());
			await Task.Delay(300);
			if (wartefoto != null) { StartArgumente.SpeichereFoto(f.Fenster, wartefoto); }
			f.BtnDone.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
		});
		return Task.CompletedTask;
	}

	/// <summary>
	/// A null ip, start, laden or lokal turns the matching verb into a no-op. Unknown verbs are
	/// ignored silently, unlike in the two routines above.
	/// </summary>
	static async Task ZeichneIoMaske(string name, Window fenster, Func<string> zustand, TextBox? ip, Button? start, Button abbrechen, Button? laden = null, Action? lokal = null, string[]? schritte = null) {
		await Task.Delay(300);
		foreach (var kommando in schritte!) {
			var t = kommando.Split(' ', 2);
			switch (t[0]) {
				case "zustand":         Console.WriteLine($"  [{name}] " + zustand()); break;
				case "ip":              if (ip != null) { ip.Text = t[1]; } break;
				case "foto":
					await Task.Delay(300);
					await Dispatcher.UIThread.InvokeAsync(() => StartArgumente.SpeichereFoto(fenster, t[1]), DispatcherPriority.Background);
					break;
				case "start":
					start?.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
					await Task.Delay(800);
					// Reports the most recent dialog text with line breaks joined by " / ",
					// together with whether the window is still visible.
					Console.WriteLine($"  [{name}] nach Start: Dialog '{Masken.Dialog.LetzterText?.Replace(Environment.NewLine, " / ")}' offen {fenster.IsVisible}");
					break;
				case "lokal":           lokal?.Invoke(); break;
				case "laden":            laden?.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); await Task.Delay(800); break;
				case "abbrechen":        abbrechen.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); break;
				default: break;
			}
		}
	}

	static Task ZeichneUploadMaske(UcUpload d, string[] schritte) =>
		ZeichneIoMaske("upload", d.Fenster, d.TestZustand, d.EdtIpAddress, d.BtnUpload, d.BtnCancel, schritte: schritte);

	static Task ZeichneDownloadMaske(UcDownload d, string[] schritte) =>
		ZeichneIoMaske("download", d.Fenster, d.TestZustand, d.EdtIpAddress, d.BtnDownload, d.BtnCancel, schritte: schritte);

	/// <summary>
	/// Maps BtnVacuum to start, BtnExit to cancel, BtnReset to laden and LoadFileData to lokal.
	/// </summary>
	static Task ZeichneSystemdateienMaske(UcTaltanorSystemFiles d, string[] schritte) =>
		ZeichneIoMaske("systemdateien", d.Fenster, d.TestZustand, null, d.BtnVacuum, d.BtnExit, d.BtnReset, d.LoadFileData, schritte);

	static Task ZeichneSyncMaske(SynchronisationForm d, string[] schritte) =>
		ZeichneIoMaske("sync", d.Fenster, d.TestZustand, null, d.BtnSendToSSA, d.BtnExit, d.BtnSendToPC, schritte: schritte);

	/// <summary>
	/// With no start button, "start" here only waits and reports.
	/// </summary>
	static Task ZeichneAuswahlMaske(FrmSelectObsatra d, string[] schritte) =>
		ZeichneIoMaske("auswahl", d.Fenster, d.TestZustand, null, null, d.BtnCancel, schritte: schritte);
}
