/*
 * Builds, in code, a modal Avalonia dialog that schedules, deletes or opens a tunnel for a device
 * task, and writes the user's choices back into the task object it was given. ZeigeAsync creates
 * the form, may attach one queued automation to the window's Opened event, waits for the window to
 * close and returns Ok. The constructor lays the controls out in a grid. It then calls
 * TranslateComponent to set texts, and FillData to fill in values and show or hide controls by
 * mode. Save, delete, cancel, Escape and the port buttons set Ok and close the window; save and
 * the port buttons first change the shared _ioPwaTask.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.PWA;
using System;
using System. Collections. Generic;
using System.Linq;
using System. Threading. Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    public sealed partial class FrmPwaCrtTask
	{
		// static
		public static Queue<System. Func<FrmPwaCrtTask, Task>> Automatiken { get; } = [];

		/// <summary>
		/// The caller's task, edited in place so the caller sees the changes through its own
		/// reference; FillData and BtnSave_Click check it for null, and the port handlers write
		/// tunnel settings into it.
		/// </summary>
		private readonly PwaTask _ioPwaTask;

		/// <summary>
		/// Read only by TranslateComponent, for the device name in the info text.
		/// </summary>
		private readonly PwaConnection _pwaConnection;

		public Window Fenster { get; }

		/// <summary>
		/// Starts false, so closing the window any other way counts as not confirmed; true after
		/// save, delete or a completed port choice.
		/// </summary>
		public bool Ok { get; private set; }

		public TextBlock LblInfo { get; }

		public TextBlock LblTask { get; } = new TextBlock { Text = "Task" };

		public TextBlock LblTaskValue { get; } = new();

		public TextBlock LblTaskDetail1 { get; } = new TextBlock { Text = "Info 01" };

		public TextBlock LblTaskDetail1Value { get; } = new();

		public TextBlock LblTaskDetail2 { get; } = new TextBlock { Text = "Info 02" };

		public ComboBox CmbxTaskDetail2Value { get; }

		public TextBlock LblScheduled { get; } = new();

		public TextBlock LblScheduledTime { get; } = new();

		public CalendarDatePicker DtpckScheduledDate { get; }

		public TimePicker DtpckScheduledTime { get; }

		public TextBlock LblExpireMinutes { get; } = new();

		public NumericUpDown NmExpire { get; }

		public TextBlock LblExpireMe { get; } = new();

		public Button BtnOpenVNC { get; }

		public Button BtnOpenSlaveVNC { get; }

		public Button BtnOpenCustomPort { get; }

		public Button BtnOpenWebInterface { get; }

		public Button BtnSave { get; }

		public Button BtnDelete { get; }

		public Button BtnCancel { get; }

		// Start
		public static async Task<bool> ZeigeAsync(PwaConnection pwaConnection, PwaTask ioPwaTask, PwaTaskMode mode, string info = null)
		{
			FrmPwaCrtTask f = new(pwaConnection, ioPwaTask, mode);

			// SetInfo runs after the constructor, so this text replaces the device text that
			// TranslateComponent put into LblInfo.
			if (info != null)
				f.SetInfo(info);

			// The queue is static and shared by every dialog: each call takes at most one
			// automation, first in first out, and runs it with this form once the window has
			// opened.
			if (Automatiken.Count > 0)
			{
				var automatik = Automatiken.Dequeue();
				f.Fenster.Opened += (_, _) => automatik(f);
			}

			// Returns only after the window has closed, so Ok already holds the handler's final
			// value.
			await ImportTabelle.ZeigenAsync(f.Fenster);
			return f.Ok;
		}

		// init
		private FrmPwaCrtTask(PwaConnection pwaConnection, PwaTask ioPwaTask, PwaTaskMode mode)
		{
			// Local factory for the port buttons: the wrapping label sits in the star column and a
			// 32×32 icon in the Auto column, which SetzeText and TranslateComponent later find
			// through the Grid content.
			Button Port(string text, string bild)
			{
				var knopf = new Button
				{
					Width = 61,
					MinHeight = 0,
					Padding = new Thickness(2),
					Margin = new Thickness(3)
				};
				knopf.Classes.Add("taltanorKnopf");
				knopf.HorizontalContentAlignment = HorizontalAlignment.Stretch;
				knopf.VerticalContentAlignment = VerticalAlignment.Stretch;

				var inhalt = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
				inhalt.Children.Add(new TextBlock
				{
					Text = text,
					TextWrapping = TextWrapping.Wrap,
					VerticalAlignment = VerticalAlignment.Center,
					FontSize = 10
				});

				var bildControl = new Image
				{
					Width = 32,
					Height = 32,
					Source = TaltanorBilder.Hole(bild)
				};
				Grid.SetColumn(bildControl, 1);
				inhalt.Children.Add(bildControl);

				knopf.Content = inhalt;
				return knopf;
			}

			_pwaConnection = pwaConnection;
			_ioPwaTask = ioPwaTask;

			Fenster = ImportTabelle.Fenster(V2Texte.AP_Aufgabe, 445, 363, true);

			Fenster.Background = Uebertragung.MaskenFlaeche;

			LblInfo = new TextBlock { FontSize = 15, Height = 47, TextWrapping = TextWrapping.Wrap };

			CmbxTaskDetail2Value = new ComboBox { Width = 121, Height = 21, MinHeight = 0, Padding = new Thickness(4, 0), VerticalAlignment = VerticalAlignment. Center };

			DtpckScheduledDate = new CalendarDatePicker
			{
				Width = 208,
				Height = 20,
				MinHeight = 0,
				Padding = new Thickness(2, 0),
				SelectedDate = DateTime.Now,
				SelectedDateFormat = CalendarDatePickerFormat.Long,
				VerticalAlignment = VerticalAlignment. Center
			};

			DtpckScheduledTime = new TimePicker
			{
				Height = 26,
				MinWidth = 110,
				ClockIdentifier = "24HourClock",
				SelectedTime = DateTime. Now.TimeOfDay,
				VerticalAlignment = VerticalAlignment.Center
			};

			NmExpire = new()
			{
				Width = 54,
				Height = 20,
				MinHeight = 0,
				Minimum = 0,
				Maximum = 100,
				Value = 0,
				Increment = 1,
				FormatString = "0",
				Padding = new Thickness(2, 0),
				VerticalAlignment = VerticalAlignment. Center,
				ShowButtonSpinner = false
			};

			BtnOpenVNC = Port(Ausgabetexte.Remotecontrol, "RemoteControl_32px");
			BtnOpenSlaveVNC = Port(V2Texte.AP_FernsteuerungSlave, "RemoteControl_32px");
			BtnOpenCustomPort = Port(Ausgabetexte.Remotecontrol, "RemoteControl_32px");
			BtnOpenWebInterface = Port("WEB-Interface", "WebInterface_32px");

			var sm = new
			{
				tabelle = new Grid { Width = 431, Height = 263, ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,*"), RowDefinitions = new RowDefinitions("30,30,30,30,30,32,28,30,20,20") },
			};

			// Places a control in the table at the given row and column with spans; TextBlocks are
			// also centred vertically and given side margins so label columns line up.
			void Zelle(Control c, int zeile, int spalte, int zeilen = 1, int spalten = 1)
			{
				Grid.SetRow(c, zeile);
				Grid.SetColumn(c, spalte);
				Grid.SetRowSpan(c, zeilen);
				Grid.SetColumnSpan(c, spalten);

				if (c is TextBlock tb)
				{
					tb.VerticalAlignment = VerticalAlignment.Center;
					tb.Margin = new Thickness(3, 0, 6, 0);
				}

				sm.tabelle.Children.Add(c);
			}

			Zelle(LblTask, 0, 0);
			Zelle(LblTaskValue, 0, 1);
			Zelle(LblTaskDetail1, 1, 0);
			Zelle(LblTaskDetail1Value, 1, 1);
			Zelle(LblTaskDetail2, 2, 0);
			Zelle(CmbxTaskDetail2Value, 2, 1);
			Zelle(LblScheduled, 3, 0);
			// The date picker spans columns 1 and 2, because its 208 width is wider than the value
			// column.
			Zelle(DtpckScheduledDate, 3, 1, 1, 2);
			Zelle(LblScheduledTime, 4, 0);
			Zelle(DtpckScheduledTime, 4, 1);
			Zelle(LblExpireMinutes, 5, 0);
			Zelle(NmExpire, 5, 1);
			Zelle(LblExpireMe, 5, 2);

			CmbxTaskDetail2Value.HorizontalAlignment = HorizontalAlignment. Left;
			NmExpire.HorizontalAlignment = HorizontalAlignment.Left;

			// Buttons einfügen
			Zelle(BtnOpenVNC, 0, 3, 2);
			// The port buttons all sit in column 3 and each spans two rows: VNC rows 0–1, slave
			// 2–3, custom port 5–6, web interface 7–8.
			Zelle(BtnOpenSlaveVNC, 2, 3, 2);
			Zelle(BtnOpenCustomPort, 5, 3, 2);
			Zelle(BtnOpenWebInterface, 7, 3, 2);

			foreach (var button in new[] { BtnOpenVNC, BtnOpenSlaveVNC, BtnOpenCustomPort, BtnOpenWebInterface })
				button.HorizontalAlignment = HorizontalAlignment.Left;

			BtnSave = ImportTabelle.Knopf("", "Save_On_32px", 105, 40, 32);
			BtnDelete = ImportTabelle.Knopf("", "Delete_On_32px", 105, 40, 32);
			BtnCancel = ImportTabelle.Knopf("", "Cancel_On_32px", 110, 40, 32);

			var bp = new
			{
				panelHinten = new DockPanel { LastChildFill = false, Height = 40 },
			};
			// Save and delete dock left and cancel docks right; LastChildFill is false so cancel
			// keeps its width at the right edge instead of filling the gap.
			DockPanel.SetDock(BtnSave, Dock. Left);
			DockPanel.SetDock(BtnDelete, Dock. Left);
			DockPanel.SetDock(BtnCancel, Dock. Right);
			bp.panelHinten.Children.Add(BtnSave);
			bp.panelHinten.Children.Add(BtnDelete);
			bp.panelHinten.Children.Add(BtnCancel);

			var gr = new
			{
				cvContent = new Canvas(),
				dpnMain = new DockPanel { Margin = new Thickness(4, 0, 4, 4) },
			};

			gr.cvContent.Setze(LblInfo, 0, 0);
			LblInfo.Width = 437;
			// Offsetting the table 50 down puts it below the 47-high info text.
			gr.cvContent.Setze(sm.tabelle, 3, 50);

			// The button panel is added first and docked to the bottom, so the canvas, as the last
			// child, fills the remaining space.
			DockPanel.SetDock(bp.panelHinten, Dock.Bottom);
			gr.dpnMain.Children.Add(bp.panelHinten);
			gr.dpnMain.Children.Add(gr.cvContent);
			Fenster.Content = gr.dpnMain;

			// In delete mode, delete replaces save; FillData can later hide save as well in port
			// mode.
			BtnDelete.IsVisible = mode == PwaTaskMode.DELETE_TASK;
			BtnSave.IsVisible = mode != PwaTaskMode.DELETE_TASK;

			// Texts are set before FillData, which only changes visibility and values and never
			// label texts.
			TranslateComponent();
			FillData(_ioPwaTask, mode);

			BtnSave.Click += (_, _) => BtnSave_Click();

			BtnDelete.Click += (_, _) =>
			{
				Ok = true;
				Fenster.Close();
			};

			BtnCancel.Click += (_, _) =>
			{
				Ok = false;
				Fenster.Close();
			};

			BtnOpenVNC.Click += (_, _) => BtnOpenVNC_Click();
			BtnOpenWebInterface.Click += (_, _) => BtnOpenWebInterface_Click();

			// The async handlers are awaited inside the lambda, so the dialog stays open while
			// their prompts run.
			BtnOpenSlaveVNC.Click += async (_, _) => await BtnOpenSlaveVNC_ClickAsync();
			BtnOpenCustomPort.Click += async (_, _) => await BtnOpenCustomPort_ClickAsync();

			// Escape
			Fenster.KeyDown += (_, e) =>
			{
				// The cancel shortcut behaves like the cancel button: Ok false, window closed.
				if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen))
				{
					Ok = false;
					Fenster.Close();
				}
			};
		}

		////////////////////////////////////////////////////
		//// F i l l   D a t a

		private void FillData(PwaTask pwaTask, PwaTaskMode mode)
		{
			// The stored expiry is not read back: a task with any ExpireTs shows 20 minutes, and a
			// task without one keeps the field at 0.
			int expire = 20;

			// With a null task every control stays visible with its defaults (now, expiry 0),
			// because the mode-based visibility below is never reached.
			if (pwaTask == null)
				return;

			LblTaskValue.Text = pwaTask.Task;
			LblTaskDetail1Value.Text = pwaTask.TaskDetail1;
			FillCmxTaskDetail2Value(pwaTask);

			if (pwaTask.ScheduledTs.HasValue)
			{
				// ScheduledTs is Unix time in UTC; it is shown as local date and time of day.
				var utcDate = DBUtilities.FromUnixTimeUTC((long)pwaTask.ScheduledTs);
				var localDate = utcDate.ToLocalTime();
				DtpckScheduledDate.SelectedDate = localDate;
				DtpckScheduledTime.SelectedTime = localDate.TimeOfDay;
			}

			if (pwaTask.ExpireTs.HasValue)
			{
				NmExpire.Value = expire;
			}

			// The schedule and expiry controls are shown only in these three modes and are hidden
			// in every other mode, including ASK_PORT.
			bool order = new[]{
				PwaTaskMode.ASK_EXECUTE_TIME,
				PwaTaskMode.DEFAULT_EXECUTE_NOW,
				PwaTaskMode.DELETE_TASK
			}.Contains(mode);

			DtpckScheduledDate.IsVisible = order;
			DtpckScheduledTime.IsVisible = order;
			LblScheduledTime.IsVisible = order;
			NmExpire.IsVisible = order;
			LblScheduled.IsVisible = order;
			LblExpireMinutes.IsVisible = order;
			LblExpireMe.IsVisible = order;

			// Delete mode shows the schedule but disables it, so the user sees what is being
			// deleted without editing it.
			if (mode == PwaTaskMode.DELETE_TASK)
			{
				DtpckScheduledDate.IsEnabled = false;
				DtpckScheduledTime.IsEnabled = false;
				LblScheduledTime.IsVisible = false;
				NmExpire.IsEnabled = false;
			}

			// ASK_PORT turns the form into a port chooser: the task rows and save are hidden, and
			// only the four port buttons and cancel remain.
			bool vncMode = mode == PwaTaskMode.ASK_PORT;
			BtnOpenVNC.IsVisible = vncMode;
			BtnOpenSlaveVNC.IsVisible = vncMode;
			BtnOpenCustomPort.IsVisible = vncMode;
			BtnOpenWebInterface.IsVisible = vncMode;

			if (vncMode)
			{
				LblTask.IsVisible = false;
				LblTaskValue.IsVisible = false;
				LblTaskDetail1.IsVisible = false;
				LblTaskDetail1Value.IsVisible = false;
				LblTaskDetail2.IsVisible = false;
				CmbxTaskDetail2Value.IsVisible = false;
				LblScheduledTime.IsVisible = false;

				foreach (var button in new[] { BtnOpenVNC, BtnOpenSlaveVNC, BtnOpenCustomPort, BtnOpenWebInterface })
				{
					// A NaN width means automatic size; together with Stretch, each button fills
					// column 3.
					button.Width = double.NaN;
					button.HorizontalAlignment = HorizontalAlignment.Stretch;
				}

				BtnSave.IsVisible = false;
			}
		}

		private void FillCmxTaskDetail2Value(PwaTask pwaTask)
		{
			// Chooses the detail-2 choices by task name: fixed lists for two task names, otherwise
			// the task's own value or nothing.
			CmbxTaskDetail2Value.Items.Clear();

			// For log upload the five scopes are offered and the first one, "all", is preselected.
			if (pwaTask.Task.Equals("upload_logs"))
			{
				foreach (string s in new[] { "all", "logs", "dbs", "messages", "processes" })
					CmbxTaskDetail2Value.Items.Add(s);

				CmbxTaskDetail2Value.SelectedIndex = 0;
				CmbxTaskDetail2Value.IsVisible = true;
				return;
			}

			if (pwaTask.Task.Equals("tunnel"))
			{
				foreach (string s in new[] { "5900", "22", "80" })
					CmbxTaskDetail2Value.Items.Add(s);

				CmbxTaskDetail2Value.SelectedIndex = 0;
				CmbxTaskDetail2Value.IsVisible = true;
				return;
			}

			// Without a detail 2 the combo holds one empty item but nothing is selected, so
			// BtnSave_Click leaves TaskDetail2 unchanged.
			if (pwaTask.TaskDetail2 == null)
			{
				CmbxTaskDetail2Value.Items.Add("");
				CmbxTaskDetail2Value.IsVisible = false;
				return;
			}

			// Any other task shows its existing detail 2 as a single, disabled choice.
			CmbxTaskDetail2Value.Items.Add(pwaTask.TaskDetail2);
			CmbxTaskDetail2Value.SelectedIndex = 0;
			CmbxTaskDetail2Value.IsVisible = true;
			CmbxTaskDetail2Value.IsEnabled = false;
		}

		////////////////////////////////////////////////////
		//// S e t   T r a n s l a t e d   T e x t s

		private void TranslateComponent()
		{
			// A connection without a device gives null, which string.Format inserts as empty text.
			string taskDevice = _pwaConnection.PwaDevice?.Name;
			LblInfo.Text = string.Format(V2Texte.AP_TaskStellenIn, taskDevice);

			SetzeText(BtnSave, Ausgabetexte.Execute);
			SetzeText(BtnDelete, Ausgabetexte.Delete);
			SetzeText(BtnCancel, Ausgabetexte.Cancel);

			LblScheduled.Text = Ausgabetexte.Scheduled;
			LblScheduledTime.Text = Ausgabetexte.Time;
			LblExpireMinutes.Text = Ausgabetexte.Expire;
			LblExpireMe.Text = Ausgabetexte.Minutes;

			// The web-interface button's first grid child is its label, placed there by the Port
			// factory.
			if (BtnOpenWebInterface.Content is Grid grid &&
				grid.Children[0] is TextBlock tb)
				tb.Text = Ausgabetexte.WebInterface;
		}

		/// <summary>
		/// Sets the first TextBlock in a button whose content is a Grid; other content is left
		/// unchanged.
		/// </summary>
		internal static void SetzeText(Button knopf, string text)
		{
			if (knopf.Content is Grid grid)
			{
				foreach (var child in grid.Children)
				{
					if (child is TextBlock tb)
					{
						tb.Text = text;
						break;
					}
				}
			}
		}

		////////////////////////////////////////////////////
		//// -> Start: Stelle ein T a s k

		public void SetInfo(string info)
		{
			LblInfo.Text = info;
		}

		public void BtnSave_Click()
		{
			// An empty picker falls back to the current date or time.
			DateTime scheduledDate = DtpckScheduledDate.SelectedDate ?? DateTime.Now;
			var scheduledTime = DtpckScheduledTime.SelectedTime ?? DateTime.Now.TimeOfDay;

			// Seconds are dropped: a chosen day with 14:37:52 becomes that day at 14:37:00 local
			// time.
			var combinedDateTime = scheduledDate.Date + new TimeSpan(
				scheduledTime.Hours,
				scheduledTime.Minutes,
				0);

			// The expiry counts from the scheduled time, not from now; with 0 minutes ExpireTs
			// equals ScheduledTs, and the field allows at most 100.
			var expireTime = combinedDateTime.AddMinutes((int)(NmExpire.Value ?? 0));

			if (_ioPwaTask != null)
			{
				// Local time is converted to UTC before being stored as Unix time, the reverse of
				// FillData.
				_ioPwaTask.ScheduledTs = DBUtilities.ToUnixTimeUTC(combinedDateTime.ToUniversalTime());
				if (CmbxTaskDetail2Value.SelectedItem != null)
				{
					_ioPwaTask.TaskDetail2 = CmbxTaskDetail2Value.SelectedItem.ToString();
				}
				_ioPwaTask.ExpireTs = DBUtilities.ToUnixTimeUTC(expireTime.ToUniversalTime());
			}

			// Ok is set even when there was no task to update.
			Ok = true;
			Fenster.Close();
		}

		/// <summary>
		/// Same effect as the cancel button's handler.
		/// </summary>
		public void BtnCancel_Click()
		{
			Ok = false;
			Fenster.Close();
		}

		private void BtnOpenVNC_Click()
		{
			// Tunnel settings: 30 for the expiry, internal port 5900, and module -1, the same
			// value the module prompt gives for the input Master.
			_ioPwaTask.TunnelExpireTime = 30;
			_ioPwaTask.TunnelPortIntern = 5900;
			_ioPwaTask.TunnelModuleNr = -1;
			Ok = true;
			Fenster.Close();
		}

		private void BtnOpenWebInterface_Click()
		{
			_ioPwaTask.TunnelExpireTime = 30;
			_ioPwaTask.TunnelPortIntern = 80;
			_ioPwaTask.TunnelModuleNr = -1;
			Ok = true;
			Fenster.Close();
		}

		private async Task BtnOpenSlaveVNC_ClickAsync()
		{
			_ioPwaTask.TunnelExpireTime = 30;
			_ioPwaTask.TunnelPortIntern = 5900;
			// The prompt is prefilled with "Slave", which does not parse as a number, so accepting
			// it unchanged shows the invalid-input message and asks again.
			var moduleNr = await InputBoxNumericMasterAsync(V2Texte.AP_Modulnummer, V2Texte.AP_Modulnummer, "Slave");

			// On cancel the window stays open, but the expiry and port above are already written
			// into the task.
			if (moduleNr != null)
			{
				_ioPwaTask.TunnelModuleNr = Convert.ToInt16(moduleNr);
				Ok = true;
				Fenster.Close();
			}
		}

		private async Task BtnOpenCustomPort_ClickAsync()
		{
			_ioPwaTask.TunnelExpireTime = 30;
			_ioPwaTask.TunnelModuleNr = -1;

			var result = await Dialog.AuswahlAsync([
				"SSH",
				"WEB-Interface",
				"VNC"
			],
			V2Texte.AP_ServiceWaehlen,
			V2Texte.AP_Servicefunktion, -1, "SSH");

			if (result == null)
				return;

			// Maps the chosen service to a port: SSH 22, WEB-Interface 80, anything else 5900.
			_ioPwaTask.TunnelPortIntern = "SSH".Equals(result) ? 22 : ("WEB-Interface".Equals(result) ? 80 : 5900);

			var moduleNr = await InputBoxNumericMasterAsync(V2Texte.AP_ModulnummerWaehlen, V2Texte.AP_Modulnummer, "1");

			if (moduleNr != null)
			{
				_ioPwaTask.TunnelModuleNr = Convert.ToInt16(moduleNr);
				Ok = true;
				Fenster.Close();
			}
		}

		/// <summary>
		/// Prompts until the input is the word Master or a number that fits in a short, and returns
		/// that text or null on cancel.
		/// </summary>
		private static async Task<string> InputBoxNumericMasterAsync(string titel, string text, string vorgabe)
		{
			string wert = vorgabe;

			do
			{
				// Each new prompt is prefilled with the last entry, so the user can correct what
				// was rejected.
				wert = await Dialog.EingabeAsync(titel, text, wert);
				if (wert == null)
					return null;

				// "Master" becomes "-1"; "3" is returned unchanged; "70000" exceeds the short
				// maximum of 32767, so the error is shown and the prompt repeats.
				if ("Master".Equals(wert))
					wert = "-1";

				if (short.TryParse(wert, out _))
					return wert;

				await Dialog.ZeigeAsync(Ausgabetexte.InvalidThing.Replace("{0}", wert), "", DialogKnoepfe.Ok);
			}
			while (Dialog.FesteEingabe == null);
			return null;
		}

		/// <summary>
		/// Returns one line describing the form's texts, combo items and each control's state,
		/// using "aus" for hidden, "grau" for disabled and "an" otherwise; visibility is checked
		/// first.
		/// </summary>
		public string Zustand()
		{
			string Sicht(Control c)
			{
				if (!c.IsVisible) return "aus";
				if (!c.IsEnabled) return "grau";
				return "an";
			}

			string z = $"Info '{LblInfo.Text}' | Task '{LblTaskValue.Text}' ({Sicht(LblTaskValue)}), Info01 '{LblTaskDetail1Value.Text}', Info02 [{string.Join(",", CmbxTaskDetail2Value.Items)}] '{CmbxTaskDetail2Value.SelectedItem}' ({Sicht(CmbxTaskDetail2Value)})" +
				$" | Datum {Sicht(DtpckScheduledDate)}, Zeit {Sicht(DtpckScheduledTime)}, Ablauf {NmExpire.Value} ({Sicht(NmExpire)})" +
				$" | Ausführen {Sicht(BtnSave)}, Löschen {Sicht(BtnDelete)}, Port-Knöpfe {Sicht(BtnOpenVNC)}";
			return z;
		}
	}
}
