/*
 * Builds the data export window, lets the user tick the data areas to export, and writes the
 * chosen areas into one PDF, XLSX or CSV file. ZeigeAsync creates the form, Bauen turns the table
 * from Bereiche into a two-column grid of checkboxes, and ImportTabelle shows the window. Each
 * table entry carries a caption, a grid row and column, a flag for whether the "all" box toggles
 * it, and an action that adds export objects to an ExportCtl. On export, the actions of the ticked
 * entries run in table order against one ExportCtl, which is then saved according to the file
 * ending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Export;
using System.Threading.Tasks;
using Key = Avalonia.Input.Key;
using KeyEventArgs = Avalonia.Input.KeyEventArgs;


namespace ObsaTra.Desktop.Masken.Auswahl
{
   /// <summary>
   /// Fenster, mit dem alle anstehenden Daten exportiert werden können
   /// </summary>
   public partial class FrmDatenExport
   {
      /// <summary>
      /// Eine Funktion, die nach dem Erstellen des Fensters aber vor der rückkehr von <see
      /// cref="ZeigeAsync"/>
      /// </summary>
      public static Func<FrmDatenExport, Task> Automatik { get; set; }
      /// <summary>
      /// Assigned in Bauen, so both stay null until the form has been built.
      /// </summary>
      public Button BtnExport, BtnCancel;
      /// <summary>
      /// Maps each entry caption from bereiche to its checkbox, and both the "all" handler and
      /// ExportierenAsync look entries up by caption. If two entries shared a caption, the later
      /// checkbox would replace the earlier one here.
      /// </summary>
      public Dictionary<string, CheckBox> Haken { get; } = [];

      /// <summary>Die Datenbasis der dargestellten Seite</summary>
      private List<(string, int, int, bool, Func<ExportCtl, Task>)> bereiche;

      /// <summary>
      /// Created in Bauen with a fixed size of 418 by 604, which the absolute layout below fills
      /// exactly.
      /// </summary>
      public Window Fenster { get; private set; }

      public CheckBox ChkAlle { get; private set; }

      public CheckBox ChkZweiteZeile { get; private set; }

      /// <summary>Der DataLoader, auf dem diese Seite basiert.</summary>
      private static DataLoader L => DataLoaderFactory.Instance.GetDataLoader();

      /// <summary>
      /// Read anew on every access, so each export action uses the module that is active when it
      /// runs, not when the window was built.
      /// </summary>
      private static short Nr => DataLoaderFactory.Instance.GetActiveModuleNr();

      /// <summary>
      /// Returns tuples of (caption, grid row, grid column, toggled by "all", action). Row 0 of
      /// column 0 holds the "all" box, so entries start at row 1 and go up to row 19. The list
      /// order decides the order of the exports in the file, not the grid position; for example,
      /// Kellnerschlösser sits in row 4 but is exported after the devices from row 9.
      /// </summary>
      private List<(string, int, int, bool, Func<ExportCtl, Task>)> Bereiche()
      {
         // The CAN sensor caption is chosen once, when the list is built. Its action adds each of
         // the two sensor exports whose controller is non-null at run time, so it can add both,
         // one or none.
         return
         [
            (Ausgabetexte.BaseSettings,  1,0,true, c =>  {c.AddExport(new BaseSettingsExport(L.GetModuleCtl().GetReservoir().GetSmartProducts(Nr))); return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_COMPOSITE_SETTINGS,  2,0,true,  c => {c.AddExport(new CompositeSettingsExport(L.GetModuleCtl().GetReservoir().GetSmartProducts(Nr)));return Task.CompletedTask;}),
            (Ausgabetexte.KeyBehavior,  3,0,true,  c => {c.AddExport(new KeyBehaviorExport(L.GetModuleCtl().GetReservoir().GetSmartProducts(Nr)));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_TABLE_SETTINGS,  5,0,true,  c => {c.AddExport(new TableSettingsExport(L.GetModuleCtl().GetReservoir().GetSmartProducts(Nr)));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_BON_PRINT,  6,0,true,  c =>  {c.AddExport(new BonPrintExport(L.GetModuleCtl().GetReservoir().GetSmartProducts(Nr)));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_DISPLAY_SETTINGS,  7,0,true,  c =>  {c.AddExport( new DisplaySettingsExport(L.GetModuleCtl().GetReservoir().GetSmartProducts(Nr)));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_ILLUMINATION,  8,0,true,  c =>  {c.AddExport( new IlluminationExport(L.GetModuleCtl().GetReservoir().GetSmartProducts(Nr)));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_DEVICES,  9,0,true,  c => {c.AddExport( new DeviceExport(L.GetDeviceCtl().GetDevives(Nr)));
               // The device entry adds two exports, each built from its own call to GetDevives.
               c.AddExport( new DeviceKeyExport(L.GetDeviceCtl().GetDevives(Nr)));   return Task.CompletedTask; }),
            (Ausgabetexte.Kellnerschlösser,  4,0,true,  c =>  {c.AddExport(new WaiterLockExport(L.GetLockCtl().GetReservoir().GetSmartProducts(Nr)));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_CASHES,  10,0,true,  c =>  {c.AddExport(new CashExport(L.GetCasheCtl().GetReservoir().GetSmartProducts(Nr)));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_PRINTER,  11,0,true,  c =>  {c.AddExport(new PrinterExport(L.GetPrinterCtl().GetReservoir().GetSmartProducts(Nr)));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_PORTIONING,  12,0,true,  c =>  {c.AddExport(new PouringDeviceExport(L.GetPouringDeviceCtl().GetReservoir().GetSmartProducts(Nr)));return Task.CompletedTask;}),
            (Ausgabetexte.Scanner,  13,0,true,  c =>  {c.AddExport(new ScannerExport(L.GetScannerCtl().GetReservoir().GetSmartProducts(Nr)));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_CAN_NODE_NO_DISPLAY,  14,0,true,  c =>  {c.AddExport(new CanNodeExport(L.GetCircuitBoardCtl().GetReservoir().GetSmartProducts(Nr,false))); return Task.CompletedTask;}),
            ( L.GetCanSensorCtl() != null ? Ausgabetexte.FormConnectorEnum_CAN_NODE_SENSOR : Ausgabetexte.FormConnectorEnum_CAN_NODE_TEMP_SENSOR,  14,1,true,   c =>  { if (L.GetCanSensorCtl() != null) c.AddExport(new CanSensorExport(L.GetCanSensorCtl().GetReservoir().GetSmartProducts(Nr)));if (L.GetCanTempSensorCtl() != null) c.AddExport(new CanTempSensorExport(L.GetCanTempSensorCtl().GetReservoir().GetSmartProducts(Nr)));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_CAN_NODE_FAILURE_SENSOR,  15,0,true,  c =>  {c.AddExport(new CanFailureInputExport(L.GetCanFailureInputCtl().GetReservoir().GetSmartProducts(Nr))); return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_CAN_NODE_ONLY_DISPLAY,  16,0,true,  c =>  {c.AddExport(new DisplayExport(L.GetCircuitBoardCtl().GetReservoir().GetSmartProducts(Nr,true))); return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_FLOW_COUNTER,  17,0,true,  c =>  {c.AddExport(new FlowCounterExport(L.GetFlowCounterCtl().GetReservoir().GetSmartProducts(Nr))); return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_VALVES_AND_TAPS,  18,0,true,  c =>  {c.AddExport(new ValveExport(L.GetValveCtl().GetReservoir().GetSmartProducts(Nr))); return Task.CompletedTask;}),

            (Ausgabetexte.FormConnectorEnum_SCALES,  1,1,true,  c =>  {c.AddExport(new ScaleExport(L.GetScaleCtl().GetReservoir().GetSmartProducts(Nr))); return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_SCALE_DOORS,  2,1,true,  c =>  {c.AddExport(new ScaleDoorExport(L.GetScaleDoorCtl().GetReservoir().GetSmartProducts(Nr)));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_USER_SETTINGS,  3,1,true,  c =>  {c.AddExport(new UserSettingsExport(L.GetGlobalSettingsCtl().GetReservoir().GetSmartProducts()));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_TIME_LIMITS,  4,1,true,  c =>  {c.AddExport(new TimeLimitsExport(L.GetGlobalSettingsCtl().GetReservoir().GetSmartProducts()));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_ACCOUNTING_PERIODS,  5,1,true,  c =>  {c.AddExport(new AccountingPeriodsExport(L.GetGlobalSettingsCtl().GetReservoir().GetSmartProducts()));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_BILLING_SETTINGS,  6,1,true,  c =>  {c.AddExport(new BillingSettingsExport(L.GetBillingSettingCtl().GetReservoir().GetSmartProducts()));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_MAIL_ACCOUNT,  7,1,true,  c =>  {c.AddExport(new MailAccountsExport(L.GetEmailAccountCtl().GetReservoir().GetSmartProducts()));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_MAIL_RECIPIENT,  8,1,true,  c =>  {c.AddExport(new MailRecipientExport(L.GetEmailRecipientCtl().GetReservoir().GetSmartProducts()));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_LOCATION_SETTINGS,  9,1,true,  c =>  {c.AddExport(new LocationSettingsExport(L.GetLocationCtl().GetReservoir().GetSmartProducts()));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_CURRENCY,  10,1,true,  c =>  {c.AddExport(new CurrencyExport(L.GetGlobalSettingsCtl().GetReservoir().GetSmartProducts()));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_USER,  11,1,true,  c =>  {c.AddExport(new UserExport(L.GetUserCtl().GetUserToEdit()));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_USER_GROUPS,  12,1,true,  c =>  {c.AddExport(new UserGroupExport(L.GetUserGroupCtl().GetUserGroupDisplayable()));return Task.CompletedTask;}),
            (Ausgabetexte.Article,  13,1,true,  c =>  {c.AddExport(new ArticleExport(L.GetDrinkArticleCtl().GetDrinkArticles()));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_TAPPOOL,  15,1,true,  c =>  {c.AddExport(new TapPoolExport(L.GetTapPoolCtl(null).GetReservoir().GetSmartProducts(Nr)));return Task.CompletedTask;}),
            (Ausgabetexte.FormConnectorEnum_BEVERAGE_LINES,  19,1,false,  c =>  {
               // This entry is the only one with the "all" flag false, so it must be ticked by
               // hand. One BeverageExport is added per domain that GetDomains(true) returns, and
               // none if that returns no domains.
               foreach (var t in L.GetDomainManager().GetDomains(true))
               {
                  c.AddExport(new BeverageExport(L.GetDomainManager().GetDomainTapLayouts(t).ToList()));
               }
               return Task.CompletedTask;
            }),
            (Ausgabetexte.FormConnectorEnum_DRINK_ARTICLE_GROUP,  19,0,true,  c =>  {
               // When no group controller exists, a ticked box contributes nothing to the file.
               if(L.GetDrinkArticleGroupsCtl()!=null)
                  c.AddExport(new DrinkArticleGroupExport());
               return Task.CompletedTask;
            }),

            (Ausgabetexte.FormConnectorEnum_PRODUCT_KEY_LIST,  16,1,true,  async c =>  {
               // Asked only when this entry is ticked and its action runs during export. A "Ja"
               // answer sets IncSubData on the export of every module below.
               var rekursiv= await Dialog.ZeigeAsync(V2Texte.DL_RezepturenAufloesen, Ausgabetexte.Export, DialogKnoepfe.JaNein)==DialogErgebnis.Ja;
                  var keys=L.GetKeyCtl(null).GetReservoir().GetSmartProducts(Nr);
                  // Keys are sorted by ModuleNr before grouping, so the groups come out in
                  // ascending module order, one KeyExport per module.
                  var c2=System.Linq.Enumerable.GroupBy(System.Linq.Enumerable.OrderBy(keys,x=>x.ModuleNr),x=>x.ModuleNr);
                  foreach(var d3 in c2)
                  {
                     // Drops keys whose SequenceNumber equals StartKeySequnce, then sorts by
                     // ParentId and, within one parent, by SequenceNumber. A module whose keys are
                     // all dropped still gets an empty export.
                     KeyExport export= new KeyExport(System.Linq.Enumerable.ToList(System.Linq.Enumerable.ThenBy(System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Where(d3,x=>x.SequenceNumber!=DataLoaderFactory.Instance.TaltanorBasicSettings.StartKeySequnce),x=>x.ParentId),x=>x.SequenceNumber)));
                     // The three leading spaces indent each module header; the module number is
                     // put into the DL_ExportModulKopf format.
                     export.HeaderInfo="   "+ //Module einrücken
                        string.Format(V2Texte.DL_ExportModulKopf,d3.Key);
                     export.IncSubData=rekursiv;
                     c.AddExport(export);
                  }
            }),
            (Ausgabetexte.FormConnectorEnum_RCS_PRODUCT,  17,1,true,  c =>  {
               // Unlike the other entries, this one ignores Nr and collects articles from all
               // module numbers. The drink articles and the product keys go into two separate
               // lists and exports.
               var da=new List<DrinkArticle>();
               var rpk= new List<RcdProductKey>();
               var ra= L.GetRcdArticleCtl();
               // Articles are loaded for every known module number. Each one is rebuilt with
               // its own module number.
               foreach (short sN in DataLoaderFactory.Instance.ModuleNumbers)
               {
                  foreach (RcdArticle a in ra.LoadRcdArticles(sN))
                  {
                     // The rebuilt article supplies the product keys. Each key is then given the
                     // drink article of the loaded article as its portioning article.
                     RcdArticle rcda = ra.CreateRcdArticle(sN,a.DBKey);
                     foreach (RcdProductKey item in rcda.RctProductKeys)
                        item.SetPortioningArticle(a.DrinkArticle);
                     // One drink article is added per loaded article, while a single article can
                     // add several product keys.
                     da.Add(a.DrinkArticle);
                     rpk.AddRange( rcda.RctProductKeys);
                  }
               }
               c.AddExport(new RcdTransponderExport(da));
               c.AddExport(new RcdProductsExport(rpk));
               return Task.CompletedTask;
            }),
            (Ausgabetexte.FormConnectorEnum_CODE_CAP,  18,1,true,  c =>  {c.AddExport(new CodeCapExport(L.GetCodeCapDeviceCtl().GetReservoir().GetSmartProducts(Nr))); return Task.CompletedTask;})
         ];
      }
      /// <summary>
      /// Zeigt den Export-Dialog für Standarddatensätze
      /// </summary>
      public static async Task ZeigeAsync()
      {
         // Builds the layout before anything touches Fenster, because the Automatik hook below
         // subscribes to its Opened event.
         var f= new FrmDatenExport();
         f.Bauen();
         if (Automatik != null)
         {
            // The hook is taken and cleared first, so it serves only this one showing. Later calls
            // open the plain dialog unless a new hook is set.
            var temp = Automatik;
            Automatik = null;
            // The hook receives the built form once the window has opened, so it can reach Haken,
            // the buttons and the checkboxes.
            f.Fenster.Opened += async (_, _) => await temp(f);
         }
         await ImportTabelle.ZeigenAsync(f.Fenster);
      }

      private void Bauen()
      {
         // Rebuilt for each window, so the CAN sensor caption reflects the controllers present at
         // that moment.
         bereiche=Bereiche();
         Fenster = ImportTabelle.Fenster( Ausgabetexte.Export,418,604,true);
         FensterPosition.Anbinden(Fenster,FormConnectorEnum.EXPORT_FORM,true);
         Fenster.Background=new SolidColorBrush(Color.FromRgb(225,225,225));
         // Twenty rows of 23 pixels (rows 0 to 19, 460 pixels in total) in two equal columns,
         // which matches the row and column range used in Bereiche.
         Grid g= new Grid{ColumnDefinitions=new ColumnDefinitions("*,*"),RowDefinitions=new RowDefinitions(string.Join(',', Enumerable.Repeat("23",20))) };
         g.Margin=new Thickness(3,3,0,0);
         // Added without row or column, so it lands in row 0, column 0.
         ChkAlle= NeueCheckBox(Ausgabetexte.All);
         g.Children.Add(ChkAlle);
         foreach ((string txt, var row, var col,_,_) in bereiche)
         {
            var t =NeueCheckBox(txt);
            t.SetValue( Grid.RowProperty, row);
            t.SetValue( Grid.ColumnProperty, col);
            g.Children.Add(t);
            Haken[txt]=t;
         }
         // Sets every entry whose flag is true to the state of the "all" box. Ticking single boxes
         // never changes the "all" box itself.
         ChkAlle.IsCheckedChanged+=(_,_)=> bereiche.Where(e=>e.Item4).Each(e=>Haken[e.Item1].IsChecked=ChkAlle.IsChecked);
         ChkZweiteZeile= NeueCheckBox(Ausgabetexte.EverySecondLineColored);
         // Second-line colouring starts ticked and is passed to ExportCtl in ExportierenAsync.
         ChkZweiteZeile.IsChecked=true;
         BtnExport=ImportTabelle.Knopf(Ausgabetexte.Export, "Save_On_32px",110 ,38,32);
         // The Click handler is async, so the window stays responsive while files are written and
         // dialogs are shown.
         BtnExport.Click+=async (_, _) => await ExportierenAsync();
         BtnCancel=ImportTabelle.Knopf( Ausgabetexte.Cancel, "Cancel_On_32px",114,36,32);
         BtnCancel.Click+=(_, _) => Fenster.Close();
         // The cancel shortcut closes the window the same way the cancel button does.
         Fenster.KeyDown+= (_,e)=>
         {
            if(Tastenkuerzel.Passt(e,TastenAktion.Abbrechen))
               Fenster.Close();
         };
         Tastatur.F1Anbinden(Fenster,"Daten Export",false);
         // Absolute layout: the grid sits at the top left, the colouring checkbox is right-aligned
         // at y 532, and the 52-pixel button bar at y 552 ends at 604, the window height.
         var c1= new Canvas();
         c1.Children.Add(g);
         g.Width=412;
         Canvas.SetRight( ChkZweiteZeile,12);
         Canvas.SetTop(ChkZweiteZeile, 532);
         c1.Children.Add(ChkZweiteZeile);
         var c2= new Canvas{Width=418,Height=52,Background=new SolidColorBrush(Color.FromRgb(197,197,197))};
         Canvas.SetLeft(BtnExport, 3);
         Canvas.SetTop(BtnExport, 7);
         Canvas.SetLeft(BtnCancel, 301);
         Canvas.SetTop(BtnCancel, 7);
         c2.Children.Add(BtnExport);
         c2.Children.Add(BtnCancel);
         Canvas.SetTop(c2, 552);
         c1.Children.Add(c2);
         Fenster.Content=c1;
      }

      private async Task ExportierenAsync()
      {
         // Null means the user cancelled the file dialog, and then the window closes without any
         // export.
         var datei = await ExportDialoge.DateiFuerExportAsync(null);
         if (datei != null)
         {
            var c = new ExportCtl();
            c.SetUseSecondRowColor(ChkZweiteZeile.IsChecked==true);
            // The actions run one after another and each is awaited, so the product key question
            // is answered before the later entries add their exports.
            foreach (var (_, _, _, _, action) in bereiche.Where(b=>Haken[b.Item1].IsChecked==true))
            {
               await action(c);
            }

            bool erfolg;
            // The file ending picks the format: .pdf and .xlsx are handled here, and any other
            // ending is written as CSV.
            if (datei.EndsWith(".pdf"))
            {
               erfolg = c.SavePdfFile(datei);
               // The PDF viewer is not started while ExportDialoge.ImTest is set.
               if (!ExportDialoge.ImTest)
                  Util.OpenPdfWithDefaultViewer(datei);
            }
            else if (datei.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
               erfolg= c.SaveXlsxFile(datei);
            else
               erfolg = c.SaveCsVFile(datei);
            // The "{0}" placeholder in the message is replaced with the full file path.
            await Dialog.ZeigeAsync(
               (erfolg ? Ausgabetexte.ExportDone : Ausgabetexte.ExportFailed).Replace("{0}", datei),
               Ausgabetexte.Export, DialogKnoepfe.Ok);
         }

         // Reached both after an export and after a cancelled file dialog, so the window always
         // closes once this method has run.
         Fenster.Close();
      }

      /// <summary>
      /// MinHeight is cleared so that the fixed Height of 20 applies, which fits into the 23-pixel
      /// grid rows. The small left padding keeps the text close to the box.
      /// </summary>
      internal static CheckBox NeueCheckBox(string text)
      {
         var c = new CheckBox { Content = text};
         c.MinHeight=0;
         c.Height=20;
         c.Padding=new Thickness(4,0,0,0);
         return c;
      }
   }
}
