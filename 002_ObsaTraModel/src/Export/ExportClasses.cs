/*
 * Builds tabular exports of configuration objects. A base class holds a list of items, a title, a
 * count and layout settings, and each subclass supplies the column headers, relative column widths
 * and one string array per item. GetCSVExport walks the items in list order and writes the header
 * row first. It then writes each item's cells as semicolon-separated lines, splitting arrays
 * longer than the header into several rows, so key/value settings exports become one pair per
 * line. The GetString helpers turn MinValue sentinels into empty cells and booleans into localized
 * yes/no texts, and subclass constructors fill the shared list (several sorted by GetSortKey) and
 * set name and count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.Export
   {
   //------------------------------------------------
   public class SmartProductExport
      {
      internal bool IncSubData { get; set; }
      internal bool useSecondRowColor;
      internal string name;
      internal int count;
      internal Module module;
      internal List<SmartProduct> smartProducts;
      /// <summary>
      /// Table width in percent. It is 100 by default; UserExport lowers it to 80 and
      /// UserGroupExport to 60.
      /// </summary>
      internal int widthPercentage;
      internal ExportFont headerExportFont;
      internal ExportFont tableExportFont;
      /// <summary>
      /// Appended directly after the title in GetHeaderTableTxt, with no separator, whenever it is
      /// not null or empty.
      /// </summary>
      internal String HeaderInfo;
      internal float tblPadding = 1;

      //------------------------------------------------
      public SmartProductExport()
         {
         smartProducts = new List<SmartProduct>();
         // The value -1 is only a placeholder. GetHeaderTableTxt drops the count solely for
         // int.MinValue, so a subclass that never sets count shows "(-1)". The settings-style
         // subclasses set int.MinValue to hide the count.
         this.count = -1;
         name = "?";
         // Reads the active module once, at construction.
         module = DataLoaderFactory.Instance.GetActModule();
         this.widthPercentage = 100;

         // The header font size defaults to 10 and the table font size to 9; SetHeaderFont and
         // SetTableFont replace these defaults.
         headerExportFont = ExportFont.Sans(10, false);
         tableExportFont = ExportFont.Sans(9, false);
         IncSubData = false;
         }

      //------------------------------------------------
      internal void SetHeaderFont(ExportFont headerFont)
         {
         headerExportFont = headerFont;
         }

      //------------------------------------------------
      internal void SetTableFont(ExportFont tableFont)
         {
         tableExportFont = tableFont;
         }

      //------------------------------------------------
      internal void SetWidthPercentage(int argWidthPercentage)
         {
         this.widthPercentage = argWidthPercentage;
         }

      //------------------------------------------------
      internal void SetTablePadding(float padding) { this.tblPadding = padding; }

      //------------------------------------------------
      public String GetHeaderTableTxt()
         {
         // Example: name "Valves", count 4 and HeaderInfo " A" give "Valves(4) A". With count
         // int.MinValue, only the name followed by HeaderInfo remains.
         string result = name;
         if (count != int.MinValue)
            {
            result = name + "(" + count + ")";
            }

         if (!string.IsNullOrEmpty(HeaderInfo))
            {
            result += HeaderInfo;
            }

         return result;
         }

      //------------------------------------------------
      public List<String> GetCSVExport()
         {
         // The header row is written first, and its length fixes the column count used to split
         // every data and sub-data array that follows.
         List<String> result = new List<string>();
         string[] header = GetHeader();
         result.Add(GetCSVString(header));

         foreach (SmartProduct smartProduct in smartProducts)
            {
            string[] content = GetExportData(smartProduct);
            AddDataToCsv(result, content, header.Length);

            // Sub rows are written directly under their item. The base returns null, so there are
            // none unless a subclass overrides GetExportSubData.
            var subContent = GetExportSubData(smartProduct);
            if (subContent != null)
               {
               foreach (string[] subLine in subContent)
                  {
                  AddDataToCsv(result, subLine, header.Length);
                  }
               }
            }

         return result;
         }

      //------------------------------------------------
      void AddDataToCsv(List<String> result, string[] data, int headerLength)
         {
         // Arrays longer than the header are cut into consecutive header-sized rows. For example,
         // a settings export with 12 cells and a 2-column header yields 6 rows of key and value.
         // Arrays not longer than the header are written as one row as they are, even if shorter.
         if (data.Length > headerLength)
            {
            int start = 0;
            // Integer division sets the number of rows; for example, 10 cells over 2 columns give
            // 5 rows.
            int newLineCount = data.Length / headerLength;
            for (int i = 0; i < newLineCount; i++)
               {
               string[] row = new string[headerLength];
               Array.Copy(data, start, row, 0, headerLength);
               start += headerLength;

               result.Add(GetCSVString(row));
               }
            }
         else
            {
            result.Add(GetCSVString(data));
            }
         }

      //------------------------------------------------
      internal void SetUseSecondRowColor(bool value)
         {
         useSecondRowColor = value;
         }

      //------------------------------------------------
      internal virtual string[] GetExportData(SmartProduct smartProduct)
      {
         // The default row has two cells, the key and the display text, against the three-column
         // default header. Subclasses override the row, header and widths.
         return new string[] { smartProduct.DBKey.ToString(), smartProduct.ToString() };
      }

      //------------------------------------------------
      internal virtual List<string[]> GetExportSubData(SmartProduct smartProduct)
         {
         // Null means no sub rows; GetCSVExport checks for it before iterating.
         return null;
         }

      //------------------------------------------------
      internal virtual string[] GetHeader()
         {
         return new string[] { "A", "B", "C" };
         }

      //------------------------------------------------
      internal virtual float[] GetHeaderWidths()
         {
         return new float[] { 1, 2, 3 };
         }

      //------------------------------------------------
      internal virtual ExportAlignment[] GetHeaderAligment()
         {
         // Returns one element holding the enum's default value. GetCellAligment falls back to
         // LEFT for every index past it.
         return new ExportAlignment[1];
         }

      //------------------------------------------------
      internal static string GetString(int value)
         {
         // The value int.MinValue means no value and becomes an empty cell. Other values use
         // ToString with the current culture.
         if (value == int.MinValue)
            {
            return "";
            }

         return value.ToString();
         }

      //------------------------------------------------
      internal static string GetString(double value)
         {
         // The value double.MinValue becomes an empty cell. ToString follows the current culture,
         // so the decimal separator may be a comma.
         if (value == double.MinValue)
            {
            return "";
            }

         return value.ToString();
         }

      //------------------------------------------------
      internal static string GetString(bool value)
         {
         // Booleans become the localized yes or no text, never an empty cell.
         if (value)
            {
            return Ausgabetexte.Yes;
            }

         return Ausgabetexte.No;
         }

      //------------------------------------------------
      internal static string GetString(long value)
         {
         // The value long.MinValue is the empty-cell sentinel here, matching the int and double
         // overloads.
         if (value == long.MinValue)
            {
            return "";
            }

         return value.ToString();
         }

      //------------------------------------------------
      internal string GetCSVString(string[] strings)
         {
         // Each cell is escaped through CsvFeld, then the cells are joined with ';'. For example,
         // {"a", "b;c"} becomes a;"b;c".
         return string.Join(";", strings.Select(s => CsvFeld(s)));
         }

      //------------------------------------------------
      internal static string CsvFeld(string wert)
         {
         // Null and empty both become an empty field. A value is quoted only if it holds ';', a
         // double quote, CR or LF, and inner quotes are doubled, so 5" Keg becomes "5"" Keg".
         // Multi-line cells, such as UserExport's access code list, therefore stay one quoted
         // field.
         if (string.IsNullOrEmpty(wert))
            {
            return string.Empty;
            }

         bool mussMaskiert = wert.IndexOfAny(new[] { ';', '"', '\r', '\n' }) >= 0;
         return mussMaskiert ? "\"" + wert.Replace("\"", "\"\"") + "\"" : wert;
         }

      //------------------------------------------------
      internal ExportAlignment GetCellAligment(int index)
         {
         // Indexes at or past the array length fall back to LEFT. With the one-element default,
         // index 0 returns that element and index 1 returns LEFT. GetHeaderAligment is called up
         // to twice per lookup.
         if (GetHeaderAligment().Length < index + 1)
            {
            return ExportAlignment.LEFT;
            }

         return GetHeaderAligment()[index];
         }

      //------------------------------------------------
      internal DataLoader GetDataLoader() { return DataLoaderFactory.Instance.GetDataLoader(); }
      }

   //------------------------------------------------
   public class TableSettingsExport : SmartProductExport
      {
      /// <summary>
      /// Keeps the modules in the given order, without sorting. Setting count to int.MinValue
      /// removes the count from the title.
      /// </summary>
      public TableSettingsExport(List<Module> argSmartProducts)
         {
         foreach (Module smartProduct in argSmartProducts)
            {
            smartProducts.Add(smartProduct);
            }
         name = Ausgabetexte.FormConnectorEnum_TABLE_SETTINGS;
         count = int.MinValue;
         }

      //------------------------------------------------
      internal override string[] GetHeader()
         {
         // Two columns, setting and value. GetExportData returns alternating pairs, which
         // AddDataToCsv splits into one row each.
         return new string[] { "Einstellungen", "Wert" };
         }

      //------------------------------------------------
      internal override float[] GetHeaderWidths()
         {
         return new float[] { 1, 2 };
         }

      //------------------------------------------------
      internal override string[] GetExportData(SmartProduct smartProduct)
         {
         // Reduces all allowed table ranges of the item's module number to one span, from the
         // lowest start to the highest end. For example, ranges 1-20 and 50-80 give "1-80". With
         // no ranges, min and max keep int.MaxValue and int.MinValue and are written as they are.
         List<AllowedTableRange> ranges = GetDataLoader().GetAllowedTableRangeCtl().GetReservoir().GetSmartProducts(smartProduct.ModuleNr);
         int min = int.MaxValue;
         int max = int.MinValue;
         foreach (AllowedTableRange range in ranges)
            {
            if (range.Start < min)
               {
               min = range.Start;
               }
            if (range.End > max)
               {
               max = range.End;
               }
            }

         // The as cast relies on the constructor adding only Module instances.
         Module module = smartProduct as Module;
         // Without active place numbering, the result has five pairs (ten cells, five CSV rows).
         // With it, a sixth pair adds the maximum place number.
         if (!MuxModule.IsPlaceNumberActive(module.PlaceNumberMax))
            {
            return new string[] {
               Ausgabetexte.TableObligatory, GetString(module.TableObligatory),
               Ausgabetexte.AllowedTableRanges, min + "-" + max,
               Ausgabetexte.TableOffset, module.TableOffset.ToString(),
               Ausgabetexte.TableClearingSeconds, module.TableClearingSeconds.ToString(),
               Ausgabetexte.PlaceNumberActive, GetString(MuxModule.IsPlaceNumberActive(module.PlaceNumberMax)),
               };
            }
         else
            {
            return new string[] {
               Ausgabetexte.TableObligatory, GetString(module.TableObligatory),
               Ausgabetexte.AllowedTableRanges, min + "-" + max,
               Ausgabetexte.TableOffset, module.TableOffset.ToString(),
               Ausgabetexte.TableClearingSeconds, module.TableClearingSeconds.ToString(),
               Ausgabetexte.PlaceNumberActive, GetString(MuxModule.IsPlaceNumberActive(module.PlaceNumberMax)),
               Ausgabetexte.PlaceNumberMax, module.PlaceNumberMax.ToString(),
               };
            }
         }
      }

   //------------------------------------------------
   public class TapPoolExport : SmartProductExport
      {


      //------------------------------------------------
      public TapPoolExport(List<TapPool> argSmartProducts)
         {
         // Pools are stored sorted by GetSortKey, and count is the full input count shown in the
         // title.
         foreach (var smartProduct in argSmartProducts.OrderBy(x => x.GetSortKey()))
            {
            smartProducts.Add(smartProduct);
            }
         name = Ausgabetexte.FormConnectorEnum_TAPPOOL;
         count = argSmartProducts.Count;
         }

      //------------------------------------------------
      internal override string[] GetHeader()
      {
            // Versions 49 and later drop the Grp column, giving 12 columns instead of 13.
            // GetHeaderWidths and GetExportData branch on the same test, so headers, widths and
            // cells stay aligned and each pool becomes exactly one CSV row.
            if ( DataLoaderFactory.Instance.GetMajorVersion() >= 49 )
            {
            return new string[] {
               "Id",
               Ausgabetexte.Description,
               Ausgabetexte.Lock,
               Ausgabetexte.TapPoolModus,
               "AE",
               Ausgabetexte.Tolerance + "/" + Ausgabetexte.Settings,
               "ZP",
               "ZU",
               "PP",
               Ausgabetexte.Start,
               "Debit",
               "Stop",
               };
            }
         else
            {
            int majorVersion = DataLoaderFactory.Instance.GetMajorVersion();

            return new string[] {
               "Id",
               Ausgabetexte.Description,
               Ausgabetexte.Lock,
               Ausgabetexte.TapPoolModus,
               "AE",
               Ausgabetexte.Tolerance + "/" + Ausgabetexte.Settings,
               "Grp",
               "ZP",
               "ZU",
               "PP",
               Ausgabetexte.Start,
               "Debit",
               "Stop",
               };
            }
         }

      //------------------------------------------------
      internal override float[] GetHeaderWidths()
      {
            if ( DataLoaderFactory.Instance.GetMajorVersion() >= 49 )
            {
            // Twelve widths for the version 49 header; the else branch has thirteen.
            return new float[] { 0.7F, 3, 1.3F, 2.3F, 1, 4, 1, 0.5F, 1, 1, 0.8F, 0.8F };
            }
         else
            {
            int majorVersion = DataLoaderFactory.Instance.GetMajorVersion();

            return new float[] { 0.7F, 3, 1.3F, 2.3F, 1, 3, 0.5F, 0.7F, 0.5F, 1.5F, 1, 0.8F, 0.8F };
            }
         }

      //------------------------------------------------
      internal override string[] GetExportData(SmartProduct smartProduct)
         {
         // A missing article gives "ERROR" as the name and leaves the group cell empty.
         var tapPool = smartProduct as TapPool;

         string articleName = "ERROR";
         if (tapPool.DrinkArticle != null)
            {
            articleName = tapPool.DrinkArticle.Name;
            }

         string lockName = "";
         if (tapPool.LockDisplayLock != null)
            {
            lockName = tapPool.LockDisplayLock.DisplayMember;
            }

         string billableKey = "";
         // No billable key leaves the cell empty. A key without an article shows "ERROR";
         // otherwise the cell shows the article's PLU with a "PLU " prefix.
         if (tapPool.BillableKey != null)
            {
            if (tapPool.BillableKey.DrinkArticle == null)
               {
               billableKey = "ERROR";
               }
            else
               {
               billableKey = "PLU " + GetString(tapPool.BillableKey.DrinkArticle.Plu);
               }
            }

         string groupId = "";
         if (tapPool.DrinkArticle != null)
            {
            groupId = GetString(tapPool.DrinkArticle.GroupId_obsolete);
            }

         // Builds the extra text: staff and breakfast flags, and, when local settings apply, the
         // minus-credit, debit and VK minutes. Only the version 49 row appends it, to the
         // tolerance cell. Its line breaks make CsvFeld quote that cell.
         string extendedInfo = Environment.NewLine + Ausgabetexte.Staff + " " + GetString(tapPool.StaffAllowed) + ", " + Ausgabetexte.Breakfast + " " + GetString(tapPool.BreakfastAllowed);
         if (!tapPool.UseGlobalSettings)
            {
            extendedInfo += Environment.NewLine + "Minus:" + GetMinusCreditDeleteText(tapPool) + "  Debit:" + tapPool.PoolDebitConversionMinutes + " VK:" + tapPool.PoolSettleMinutes;
            }

         if (DataLoaderFactory.Instance.GetMajorVersion() >= 49)
         {
         // The pool settings summary shows the global-settings text, or the local minus-credit
         // deletion, debit conversion and settle minutes with short labels.
         string poolSettings = Ausgabetexte.GrbxPoolsettings;
         if (tapPool.UseGlobalSettings)
            {
            poolSettings += ": " + Ausgabetexte.GlobalSettings;
            }
         else
            {
            poolSettings += ": VZ " + GetMinusCreditDeleteText(tapPool) + ", UZ " + GetString(tapPool.PoolDebitConversionMinutes) + ", RZ " + GetString(tapPool.PoolSettleMinutes);
            }

         // Twelve cells in the order of the version 49 header, so AddDataToCsv writes one row per
         // pool.
         return new string[] {
               GetString(tapPool.Id),
               articleName,
               lockName,
               Util.EnumTranslate(tapPool.Mode),
               billableKey,
               GetString(tapPool.OverToleranceMl) + " ml / " + GetString(tapPool.OverToleranceRangePercent) + " % / " + GetString(tapPool.OverToleranceMaxMl) + " ml" + extendedInfo + " " + poolSettings,
               GetString(tapPool.DrawPauseSeconds) + " s",
               GetString(tapPool.DrawBreakSeconds) + " s",
               GetString(tapPool.SinglePortionDelayMs) + " msec",
               GetString(tapPool.MinAmountMl) + " ml",
               GetString(tapPool.PreDrawAllowed),
               GetString(tapPool.SecurityStop),
               };
            }
         else
            {
            int majorVersion = DataLoaderFactory.Instance.GetMajorVersion();

            // Thirteen cells, with the group id in the Grp column; the extra text and pool
            // settings are not part of this row.
            return new string[] {
               GetString(tapPool.Id),
               articleName,
               lockName,
               Util.EnumTranslate(tapPool.Mode),
               billableKey,
               GetString(tapPool.OverToleranceMl) + " ml / " + GetString(tapPool.OverToleranceRangePercent) + " % / " + GetString(tapPool.OverToleranceMaxMl) + " ml",
               groupId,
               GetString(tapPool.DrawPauseSeconds) + " s",
               GetString(tapPool.DrawBreakSeconds) + " s",
               GetString(tapPool.SinglePortionDelayMs) + " msec",
               GetString(tapPool.MinAmountMl) + " ml",
               GetString(tapPool.PreDrawAllowed),
               GetString(tapPool.SecurityStop),
               };
            }
         }

      //------------------------------------------------
      private static string GetMinusCreditDeleteText(TapPool tapPool)
         {
         // Shows the no-delete text when MuxMinusCreditDelete.IsPoolActive rejects the pool's
         // minutes; otherwise shows the minutes themselves.
         if (!MuxMinusCreditDelete.IsPoolActive(tapPool.MinusCreditDeleteMinutes))
            {
            return Ausgabetexte.NoDelete;
            }
         return GetString(tapPool.MinusCreditDeleteMinutes);
         }
      }

   //------------------------------------------------
   public class TimeLimitsExport : SmartProductExport
      {
      /// <summary>
      /// Keeps the given order, and count is hidden in the title.
      /// </summary>
      public TimeLimitsExport(List<GlobalSettings> argSmartProducts)
         {
         foreach (GlobalSettings smartProduct in argSmartProducts)
            {
            smartProducts.Add(smartProduct);
            }
         name = Ausgabetexte.FormConnectorEnum_TIME_LIMITS;
         count = int.MinValue;
         }

      //------------------------------------------------
      internal override string[] GetHeader()
         {
         return new string[] { "Einstellungen", "Wert" };
         }

      //------------------------------------------------
      internal override float[] GetHeaderWidths()
         {
         return new float[] { 1, 2 };
         }

      //------------------------------------------------
      internal override string[] GetExportData(SmartProduct smartProduct)
         {
         GlobalSettings globalSettings = smartProduct as GlobalSettings;
         // Whether global minus-credit deletion is active is derived from the minutes value
         // through MuxMinusCreditDelete.IsGlobalActive.
         string minusCreditActive = GetString(MuxMinusCreditDelete.IsGlobalActive(globalSettings.MinusCreditDeleteMinutes));

         // Six setting/value pairs, twelve cells, become six CSV rows. A MinValue sentinel in a
         // minutes field leaves only a space and the unit text.
         return new string[] {
            Ausgabetexte.CreditDeleteMinutes, GetString(globalSettings.CreditDeleteMinutes)+" "+ Ausgabetexte.Minutes,
            Ausgabetexte.HeelDeleteMinutes, GetString(globalSettings.HeelDeleteMinutes)+" "+Ausgabetexte.Minutes,
            Ausgabetexte.LowerDeleteTime, GetString(globalSettings.LowerDeleteMinutes)+" "+Ausgabetexte.Minutes,
            Ausgabetexte.PoolDebitConversion, GetString(globalSettings.PoolDebitConversionMinutes)+" "+Ausgabetexte.Minutes,
            Ausgabetexte.MinusCreditDeleteAktiv, minusCreditActive,
            Ausgabetexte.MinusCreditDelete, GetString(globalSettings.MinusCreditDeleteMinutes)+" "+Ausgabetexte.Minutes,
         };
         }
      }

   //------------------------------------------------
   public class UserExport : SmartProductExport
      {
      /// <summary>
      /// Users are stored sorted by GetSortKey, and the table width is reduced to 80 percent.
      /// </summary>
      public UserExport(List<User> argSmartProducts)
         {
         foreach (User smartProduct in argSmartProducts.OrderBy(x => x.GetSortKey()))
            {
            smartProducts.Add(smartProduct);
            }
         name = Ausgabetexte.FormConnectorEnum_USER;
         count = argSmartProducts.Count;
         SetWidthPercentage(80);
         }

      //------------------------------------------------
      internal override string[] GetHeader()
         {
         return new string[] { Ausgabetexte.UserGroup, Ausgabetexte.User, Ausgabetexte.KeyCodes, Ausgabetexte.Team, Ausgabetexte.BillingGroup };
         }

      //------------------------------------------------
      internal override float[] GetHeaderWidths()
         {
         return new float[] { 3, 1, 4, 1, 3 };
         }

      //------------------------------------------------
      internal override string[] GetExportData(SmartProduct smartProduct)
         {
         User user = smartProduct as User;

         // A user without a group shows "Error" in the first column.
         string userGroupName = "Error";

         if (user.UserGroup != null)
            {
            userGroupName = user.UserGroup.DisplayMember;
            }

         string accessCodes = "";
         // The user's access codes are joined one per line; codes 11 and 22 give "11", a line
         // break, then "22", which CsvFeld then quotes.
         foreach (AccessCode accessCode in GetDataLoader().GetAccessCodeCtl().GetAccessCodes(user))
            {
            if (!string.IsNullOrEmpty(accessCodes))
               {
               accessCodes += Environment.NewLine;
               }
            accessCodes += accessCode.Code;
            }
         // Five cells in header order: group, id, codes, team, billing group.
         return new string[] {
            userGroupName,
            GetString(user.Id),
            accessCodes,
            GetString(user.Team),
            GetString(user.BillingGroup),
         };
         }
      }

   //------------------------------------------------
   public class UserGroupExport : SmartProductExport
      {
      /// <summary>
      /// Groups are stored sorted, and the table width is reduced to 60 percent.
      /// </summary>
      public UserGroupExport(List<UserGroup> argSmartProducts)
         {
         foreach (UserGroup smartProduct in argSmartProducts.OrderBy(x => x.GetSortKey()))
            {
            smartProducts.Add(smartProduct);
            }
         name = Ausgabetexte.FormConnectorEnum_USER_GROUPS;
         count = argSmartProducts.Count;
         SetWidthPercentage(60);
         }

      //------------------------------------------------
      internal override string[] GetHeader()
         {
         return new string[] { Ausgabetexte.UserGroup, Ausgabetexte.FreeFrom, Ausgabetexte.LockedAfter };
         }

      //------------------------------------------------
      internal override float[] GetHeaderWidths()
         {
         return new float[] { 1, 1, 1 };
         }

      //------------------------------------------------
      internal override string[] GetExportData(SmartProduct smartProduct)
         {
         UserGroup userGroup = smartProduct as UserGroup;

         // Enabled and disabled times are passed as seconds and written as time stamps by
         // Util.SecondsToTimeStamp.
         return new string[] {
            userGroup.DisplayMember,
            Util.SecondsToTimeStamp(userGroup.TimeEnabled),
            Util.SecondsToTimeStamp(userGroup.TimeDisabled),
         };
         }
      }

   //------------------------------------------------
   public class UserSettingsExport : SmartProductExport
      {
      /// <summary>
      /// Keeps the given order, and count is hidden in the title.
      /// </summary>
      public UserSettingsExport(List<GlobalSettings> argSmartProducts)
         {
         foreach (var smartProduct in argSmartProducts)
            {
            smartProducts.Add(smartProduct);
            }
         name = Ausgabetexte.FormConnectorEnum_USER_SETTINGS;
         count = int.MinValue;
         }

      //------------------------------------------------
      internal override string[] GetHeader()
         {
         return new string[] { "Einstellungen", "Wert" };
         }

      //------------------------------------------------
      internal override float[] GetHeaderWidths()
         {
         return new float[] { 1, 2 };
         }

      //------------------------------------------------
      internal override string[] GetExportData(SmartProduct smartProduct)
         {
         GlobalSettings globalSettings = smartProduct as GlobalSettings;
         var unusedCredits = "";
         // When no unused-credits user is set, that value cell stays empty.
         if (globalSettings.UnusedCreditsUser_Obsolete != null)
            {
            unusedCredits = globalSettings.UnusedCreditsUser_Obsolete.DisplayMember;
            }

         // Four setting/value pairs become four CSV rows under the two-column header.
         return new string[] {
            Ausgabetexte.DayChangeTime, globalSettings.GetDayChangeTimeText(),
            Ausgabetexte.UnusedCreditsUser, unusedCredits,
            Ausgabetexte.AllDebitToCash, GetString(globalSettings.AllDebitToCash),
            Ausgabetexte.FreeDrawingsToCash, GetString(globalSettings.FreeDrawingsToCash),
            };
         }

      }

   //------------------------------------------------
   public class ValveExport : SmartProductExport
      {
      /// <summary>
      /// Valves are stored sorted by GetSortKey, and count is the full input count.
      /// </summary>
      public ValveExport(List<Valve> argSmartProducts)
         {
         foreach (var smartProduct in argSmartProducts.OrderBy(x => x.GetSortKey()))
            {
            smartProducts.Add(smartProduct);
            }
         name = Ausgabetexte.FormConnectorEnum_VALVES_AND_TAPS;
         count = argSmartProducts.Count;
         }

      //------------------------------------------------
      internal override string[] GetHeader()
         {
         return new string[] { Ausgabetexte.Nr, Ausgabetexte.Typ, "V-Gr.", Ausgabetexte.Name, Ausgabetexte.DrinkArticleType, "DFZ", "LM", "Zeit/l", "Pwr/Öff/Rfr" };
         }

      //------------------------------------------------
      internal override float[] GetHeaderWidths()
         {
         return new float[] { 1, 2, 1, 5, 4, 1, 1, 1, 3 };
         }

      //------------------------------------------------
      internal override string[] GetExportData(SmartProduct smartProduct)
         {
         Valve valve = smartProduct as Valve;
         EmptyIndicator emptyIndicator = null;
         // The tap layout may be missing. In that case the group id is empty, the type text is
         // "?", and there is neither a flow counter nor an empty indicator.
         TapLayout tapLayout = GetDataLoader().GetTapLayoutCtl().GetTapLayout(valve);

         FlowCounter flowCounter = null;
         CanNode flowCounterNode = null;
         if (tapLayout != null && tapLayout.FlowCounter != null)
            {
            flowCounter = tapLayout.FlowCounter;
            flowCounterNode = flowCounter.CanNode;
            }

         if (tapLayout != null && tapLayout.EmptyIndicator != null)
            {
            emptyIndicator = tapLayout.EmptyIndicator;
            }

         string mixValveGroupId = tapLayout == null ? "" : GetString(tapLayout.MixValveGroupId);
         string typeName = tapLayout == null ? "?" : GetDataLoader().GetTapLayoutCtl().GetTypeText(tapLayout.Type);

         // POWER_LOCKED valves show an empty type text regardless of the layout.
         if (valve.Type == ValveTypeEnum.POWER_LOCKED)
            {
            typeName = "";
            }
         // Without a flow counter node the DFZ cell shows "Zeit"; otherwise it shows the bus and
         // counter number.
         string flowCounterInfo = flowCounterNode == null ? "Zeit" : Util.BusAndNumber(flowCounterNode, flowCounter.Number);
         string emptyIndicatorInfo = emptyIndicator == null ? "" : emptyIndicator.GetAddress();
         // Nine cells in header order. The last cell combines power percent, open time and refresh
         // interval, for example "80%/150ms/30s".
         return new string[] {
            Util.BusAndNumber(valve.CanNode, valve.Number),
            Util.EnumTranslate(valve.Type),
            mixValveGroupId,
            valve.Name,
            typeName,
            flowCounterInfo,
            emptyIndicatorInfo,
            (valve.FlowTimePerLiterMs/1000).ToString(),
            valve.DefaultPowerPercent.ToString()+"%/"+valve.OpenTimeMs.ToString()+"ms/"+valve.RefreshIntervalSeconds.ToString()+"s",
            };
         }
      }

   //------------------------------------------------
   public class WaiterLockExport : SmartProductExport
      {
      /// <summary>
      /// Locks are stored sorted by GetSortKey, and count is the full input count.
      /// </summary>
      public WaiterLockExport(List<Lock> argSmartProducts)
         {
         foreach (var smartProduct in argSmartProducts.OrderBy(x => x.GetSortKey()))
            {
            smartProducts.Add(smartProduct);
            }
         name = Ausgabetexte.FormConnectorEnum_WAITER_LOCKS;
         count = argSmartProducts.Count;
         }

      //------------------------------------------------
      internal override string[] GetHeader()
         {
         return new string[] { Ausgabetexte.Kellnerschloss, Ausgabetexte.User, Ausgabetexte.Partnerschloss, Ausgabetexte.ZielIp };
         }

      //------------------------------------------------
      internal override float[] GetHeaderWidths()
         {
         return new float[] { 1, 1, 1, 1 };
         }

      //------------------------------------------------
      internal override string[] GetExportData(SmartProduct smartProduct)
         {
         Lock thisLock = smartProduct as Lock;
         string defaultUser = "";
         if (thisLock.DefaultUser != null)
            {
            defaultUser = thisLock.DefaultUser.DisplayMember;
            }

         // The partner lock is looked up through the lock controller; when there is none, the cell
         // stays empty.
         Lock partnerLock = GetDataLoader().GetLockCtl().GetPartnerLock(thisLock);
         string partnerLockText = "";
         if (partnerLock != null)
            {
            partnerLockText = partnerLock.DisplayMember;
            }

         string lockIndex = GetString(thisLock.LockIndex);
         // The main lock shows the main-lock text instead of its index.
         if (thisLock.IsMainLock())
            {
            lockIndex = Ausgabetexte.MainLock;
            }

         return new string[] {
            lockIndex,
            defaultUser,
            partnerLockText,
            thisLock.AnnounceToIp,
         };
         }
      }
   }
