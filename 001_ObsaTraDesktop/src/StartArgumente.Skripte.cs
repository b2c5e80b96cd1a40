/*
 * Replays text scripts against four Avalonia forms: the new-module form, the device-work mask, the
 * plant-selection form and the intermediate-states form. Each method walks its script lines in
 * order, splits each line at the first space into an action word and an optional parameter, and
 * acts on the form by setting controls, raising click events or calling handler methods. Async
 * handlers are awaited, so each action finishes before the next begins. Photo actions wait briefly
 * and then call SpeichereFoto on the UI dispatcher at Background priority. Action words without a
 * case are skipped silently, since no switch has a default.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using ObsaTra.Desktop.Masken.Auswahl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop
{
   internal static partial class StartArgumente
   {
      /// <summary>
      /// Spielt dem Formular für ein neues Modul ein Script ein: jede Zeile ist "<Aktion> [Parameter]".
      /// Aktionen: zustand, nummer, vorlage, master, slave, name, foto, erstellen, abbrechen.
      /// </summary>
      public static async Task SpieleStartArgumenteEinAsync(Window fenster, FrmNewModuleTeile t, string[] ns)
      {
         foreach (string z in ns)
         {
            // Splitting into at most two parts keeps spaces inside the parameter, so "name Modul
            // A" gives the name "Modul A"; a line without a space yields one element, and actions
            // that read p[1] then throw, which ends the script.
            string[] p = z.Split(' ', 2);
            switch (p[0])
            {
               case "zustand":
                  // Prints the selected number's description, every number in the number list, the
                  // slave flag, the name, the template's description and the selected lock.
                  Console.WriteLine($"  [neues-modul] Nummer '{(t.Nummer.SelectedItem as DataManager.ObsaTraModule)?.Description}' "
                     + $"[{string.Join(", ", t.Nummer.ItemsSource.Cast<DataManager.ObsaTraModule>().Select(x => x.Number))}] "
                     + $"Slave {t.Slave.IsChecked} Name '{t.Name.Text}' Vorlage '{(t.Vorlage.SelectedItem as DataManager.ObsaTraModule)?.Description}' "
                     + $"Schlösser '{t.Schloesser.SelectedItem}'"); break;
               // The parameter is a zero-based list index, not a module number.
               case "nummer": t.Nummer.SelectedIndex = int.Parse(p[1]); break;
               case "vorlage": t.Vorlage.SelectedIndex = int.Parse(p[1]); break;
               case "master": t.Master.IsChecked = true; break;
               case "slave": t.Slave.IsChecked = true; break;
               // "name" without a parameter clears the field instead of failing.
               case "name": t.Name.Text = p.Length > 1 ? p[1] : ""; break;
               // The 300 ms pause and Background priority let pending UI work run before the
               // window is captured.
               case "foto": await Task.Delay(300); await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(fenster, p[1]), DispatcherPriority.Background); break;
               // Raising the routed Click event runs the button's handlers as a user click would;
               // it is not awaited, so the next line runs straight after.
               case "erstellen": t.Erstellen.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent)); break;
               case "abbrechen": t.Abbrechen.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent)); break;
            }
         }
      }

      /// <summary>
      /// Spielt der Gerätearbeit-Maske ein Script ein:
      /// Aktionen zustand, foto, wartefoto (startet Konfiguration oder Backup, wartet auf die
      /// Warte-Maske, knipst sie und wartet den Lauf ab), abbrechen-warten, upload,
      /// fernsteuerung, logs, aufgaben, firmware, sonder, wahl, antwort, eingabe, meldung,
      /// backup, konfig, trennen, schliessen.
      /// </summary>
      public static async Task SpieleGeraeteArbeitAusAsync(Masken.Auswahl.FrmPwaWorkWithDevice f, string[] gw)
      {
         // The first action therefore runs at least 300 ms after this method starts.
         await Task.Delay(300);
         foreach (string z in gw)
         {
            string[] p = z.Split(' ', 2);
            switch (p[0])
            {
               case "zustand": Console.WriteLine("  [geraetearbeit] " + f.Zustand()); break;
               case "foto": await Task.Delay(400); await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(f.Fenster, p[1]), DispatcherPriority.Background); break;
               case "wartefoto":
                  {
                     // The parameter holds two words, e.g. "konfig warte1": a first word starting
                     // with "konfig" starts the configuration read, anything else the backup. The
                     // task is left running so the waiting state can be inspected.
                     Task lauf = p[1].StartsWith("konfig") ? f.BtnGetSsaConfig_ClickAsync() : f.BtnOpenBackup_ClickAsync();
                     // Polls at most 50 times at 100 ms, about 5 s, and goes on even if the
                     // waiting panel never appears.
                     for (int w = 0; w < 50 && !f.PnlPwaWaiting.IsVisible; w++)
                        await Task.Delay(100);
                     await Task.Delay(300);
                     Console.WriteLine("  [geraetearbeit] während: " + f.Zustand());
                     // Uses the second word as the photo name, so "konfig warte1" saves under
                     // "warte1".
                     await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(f.Fenster, p[1].Split(' ', 2)[1]), DispatcherPriority.Background);
                     // Waiting for the run keeps the next line from overlapping it.
                     await lauf;
                     break;
                  }
               case "abbrechen-warten":
                  {
                     Task lauf = f.BtnOpenBackup_ClickAsync();
                     // After 600 ms the backup is still in progress, and AbbrechenWarten then acts
                     // on that running backup before it is awaited.
                     await Task.Delay(600);
                     f.AbbrechenWarten();
                     await lauf;
                     break;
                  }
               case "upload": await f.BtnPwaUpload_ClickAsync(); break;
               case "fernsteuerung": await f.BtnOpenTunnel_ClickAsync(); break;
               case "logs": await f.BtnDownloadSsaLogFiles_ClickAsync(); break;
               case "aufgaben": await f.BtnTaskList_ClickAsync(); break;
               case "firmware": await f.BtnSsaFirmwareUpdate_ClickAsync(); break;
               case "sonder": await f.BtnAppSpecialFunctions_ClickAsync(); break;
               // These Dialog values are static, so they stay set for all later lines and later
               // dialogs.
               case "wahl": Masken.Dialog.FesteAuswahl = int.Parse(p[1]); break;
               // The parameter must match a DialogErgebnis member name, otherwise Enum.Parse
               // throws.
               case "antwort": Masken.Dialog.FesteAntwort = Enum.Parse<Masken.DialogErgebnis>(p[1]); break;
               case "eingabe": Masken.Dialog.FesteEingabe = p[1]; break;
               case "meldung": Console.WriteLine("  [geraetearbeit] letzte Meldung: " + Masken.Dialog.LetzterText); break;
               case "backup": await f.BtnOpenBackup_ClickAsync(); break;
               case "konfig": await f.BtnGetSsaConfig_ClickAsync(); break;
               case "trennen": f.BtnCloseConnection_Click(); break;
               case "schliessen": f.Fenster.Close(); break;
            }
         }
      }

      /// <summary>
      /// Spielt dem Anlagewahl-Formular ein Script ein: Aktionen zustand, foto, zeile,
      /// waehlen, filter, online, betreiber, standort, anlage, haken-betreiber,
      /// haken-standort, aktualisieren, abbrechen.
      /// </summary>
      public static async Task SpieleAnlageWahlAusAsync(FrmPwaSelectObsatra f, string[] aw)
      {
         await Task.Delay(300);
         foreach (string z in aw)
         {
            string[] p = z.Split(' ', 2);
            switch (p[0])
            {
               case "zustand": Console.WriteLine("  [anlagewahl] " + f.Zustand()); break;
               case "foto": await Task.Delay(400); await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(f.Fenster, p[1]), DispatcherPriority.Background); break;
               // Passes the parsed integer directly to WaehleZeile.
               case "zeile": f.WaehleZeile(int.Parse(p[1])); break;
               case "waehlen": f.BtnSelect_Click(); await Task.Delay(100); break;
               // Without a parameter the filter is cleared; the short pause gives the text change
               // time to take effect.
               case "filter": f.TxtFilter.Text = p.Length > 1 ? p[1] : ""; await Task.Delay(50); break;
               // Only "an" checks the box. Setting IsChecked alone raises no Click, so the event
               // is raised explicitly to run the click handler.
               case "online": f.ChkbxOnline.IsChecked = p[1] == "an"; f.ChkbxOnline.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent)); break;
               case "betreiber": f.RdbtnOperator.IsChecked = true; break;
               case "standort": f.RdbtnLocation.IsChecked = true; break;
               case "anlage": f.RdbtnDevice.IsChecked = true; break;
               // The haken- actions only ever uncheck their boxes.
               case "haken-betreiber": f.ChkbxOperator.IsChecked = false; break;
               case "haken-standort": f.ChkbxLocation.IsChecked = false; break;
               case "aktualisieren": f.BtnRefresh_Click(); break;
               case "abbrechen": f.BtnCancel_Click(); break;
            }
         }
      }

      /// <summary>
      /// Spielt dem Geräte-Zwischenständen-Formular ein Script ein:
      /// Aktionen: zustand, konfig [Text], stand [Auswahlpunkt], foto [Kennung], oeffnen, abbrechen.
      /// </summary>
      public static async Task SpieleZwischenstaendeAusAsync(Window fenster, ComboBox cmbx, ListBox liste, Button knopf, string[] zs)
      {
         foreach (string z in zs)
         {
            string[] t = z.Split(' ', 2);
            switch (t[0])
            {
               case "zustand":
                  {
                     // A null ItemsSource gives an empty list, so the count prints as 0.
                     List<object> d = (cmbx.ItemsSource as System.Collections.IEnumerable)?.Cast<object>().ToList() ?? new();
                     Console.WriteLine($"  [zwischenstand] Titel '{fenster.Title}' Konfigurationen {d.Count} gewählt "
                        + $"'{cmbx.SelectedItem}' Stände [{string.Join(", ", (liste.ItemsSource as System.Collections.IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())}]");
                     break;
                  }
               // The parameter string itself is assigned as the selected item.
               case "konfig": cmbx.SelectedItem = t[1]; break;
               case "stand": liste.SelectedIndex = int.Parse(t[1]); break;
               case "foto": await Task.Delay(300); await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(fenster, t[1]), DispatcherPriority.Background); break;
               // Clicks whichever button was passed in, without awaiting its handlers.
               case "oeffnen": knopf.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent)); break;
               case "abbrechen": fenster.Close(); break;
            }
         }
      }
   }
}
