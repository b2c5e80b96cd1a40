/*
 * Stores billing and report settings in the BillingSettings table of the CONFIG_GLOBAL database,
 * where Description names a row. NewSmartProduct reads 21 columns into a BillingSetting and casts
 * the integer mode columns to their enums. AddData writes the same 21 columns. UpdateData rewrites
 * the other 20 for the row named by dbKey's string key, and DeleteData removes rows by the
 * object's Description. No generated key is read back after an insert, since no id column is
 * involved. Each write returns ExecuteNonQuery's row count, with -1 only as its starting value.
 */
using System;
using System.Data;
using System.Data.SQLite;

using ObsaTra.Model.Data;
using ObsaTra.DataManager;
using System.Data.Common;

namespace ObsaTra.Model.DataFactory
{
    public class BillingSettingFactory : SmartFactory
    {
        public BillingSettingFactory()
        {
            // The select text names the table directly and returns every column; NewSmartProduct
            // then picks the ones it needs by name.
            sqlSelectText = $"SELECT * FROM BillingSettings";
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // Each property is filled from the column of the same name in capitals. Enum-typed
            // properties take the stored integer through a cast, so a number outside an enum's
            // members is kept as that number rather than rejected. ListModeUnauthTapActivities and
            // ListModeUnusedCredits stay plain integers, here and on both write paths.
            return new BillingSetting()
            {
                Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION"),
                AutoBilling = GetBooleanFieldValue(sQLiteDataReader, "AUTOBILLING"),
                ListCredits = (ListCreditsEnum)GetInt32FieldValue(sQLiteDataReader, "LISTCREDITS"),
                ListPools = GetBooleanFieldValue(sQLiteDataReader, "LISTPOOLS"),
                PoolsDetailed = GetBooleanFieldValue(sQLiteDataReader, "POOLSDETAILED"),
                ExportFile = GetBooleanFieldValue(sQLiteDataReader, "EXPORTFILE"),
                ListSystemJournal = GetBooleanFieldValue(sQLiteDataReader, "LISTSYSTEMJOURNAL"),
                ListModeUnauthDrawings = (UnauthDrawingsEnum)GetInt32FieldValue(sQLiteDataReader, "LISTMODEUNAUTHDRAWINGS"),
                MaxCountUnauthDrawings = GetInt32FieldValue(sQLiteDataReader, "MAXCOUNTUNAUTHDRAWINGS"),
                ListModeUnauthTapActivities = GetInt32FieldValue(sQLiteDataReader, "LISTMODEUNAUTHTAPACTIVITIES"),
                MaxCountUnauthTapActivities = GetInt32FieldValue(sQLiteDataReader, "MAXCOUNTUNAUTHTAPACTIVITIES"),
                ListModeUnusedCredits = GetInt32FieldValue(sQLiteDataReader, "LISTMODEUNUSEDCREDITS"),
                MaxCountUnusedCredits = GetInt32FieldValue(sQLiteDataReader, "MAXCOUNTUNUSEDCREDITS"),
                ListErrors = GetBooleanFieldValue(sQLiteDataReader, "LISTERRORS"),
                ListLogEvents = GetBooleanFieldValue(sQLiteDataReader, "LISTLOGEVENTS"),
                ListFlowCounterValues = GetBooleanFieldValue(sQLiteDataReader, "LISTFLOWCOUNTERVALUES"),
                UserStartDisabled = GetBooleanFieldValue(sQLiteDataReader, "USERSTARTDISABLED"),
                EmailSettings = (EmailSettingsEnum)GetInt32FieldValue(sQLiteDataReader, "EMAILSETTINGS"),
                SummarizedUserView = (SummarizedUserViewEnum)GetInt32FieldValue(sQLiteDataReader, "SUMMARIZEDUSERVIEW"),
                ShiftReport = GetBooleanFieldValue(sQLiteDataReader, "SHIFTREPORT"),
                ShiftDayTimes = GetStringFieldValue(sQLiteDataReader, "SHIFTDAYTIMES"),
            };
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int result = -1;

            BillingSetting billingSetting = (BillingSetting)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // The table name is a literal here, the same literal used in the insert and delete
                // text below.
                SqlCommandGenerator sqlCommand = new SqlCommandGenerator(cmd, "BillingSettings", false);

                // The description sent with the true flag comes from dbKey's string key, not
                // billingSetting.Description, and the object's Description is not among the value
                // parameters that follow.
                sqlCommand.AddParameterString("description", dbKey.Key1.KeyString, true);

                sqlCommand.AddParameterBoolean("autoBilling", billingSetting.AutoBilling);
                // Enum properties are cast to int because AddParameterInt32 takes an int; the read
                // path casts them back.
                sqlCommand.AddParameterInt32("listCredits", (int)billingSetting.ListCredits);
                sqlCommand.AddParameterBoolean("listPools", billingSetting.ListPools);
                sqlCommand.AddParameterBoolean("poolsDetailed", billingSetting.PoolsDetailed);
                sqlCommand.AddParameterBoolean("exportFile", billingSetting.ExportFile);
                sqlCommand.AddParameterBoolean("listSystemJournal", billingSetting.ListSystemJournal);
                sqlCommand.AddParameterInt32("listModeUnauthDrawings", (int)billingSetting.ListModeUnauthDrawings);
                // Max-count values and list modes are written as given; no range or sign is
                // checked here.
                sqlCommand.AddParameterInt32("maxCountUnauthDrawings", billingSetting.MaxCountUnauthDrawings);
                sqlCommand.AddParameterInt32("listModeUnauthTapActivities", billingSetting.ListModeUnauthTapActivities);
                sqlCommand.AddParameterInt32("maxCountUnauthTapActivities", billingSetting.MaxCountUnauthTapActivities);
                sqlCommand.AddParameterInt32("listModeUnusedCredits", billingSetting.ListModeUnusedCredits);
                sqlCommand.AddParameterInt32("maxCountUnusedCredits", billingSetting.MaxCountUnusedCredits);
                sqlCommand.AddParameterBoolean("listErrors", billingSetting.ListErrors);
                sqlCommand.AddParameterBoolean("listLogEvents", billingSetting.ListLogEvents);
                sqlCommand.AddParameterBoolean("listFlowCounterValues", billingSetting.ListFlowCounterValues);
                sqlCommand.AddParameterBoolean("userStartDisabled", billingSetting.UserStartDisabled);
                sqlCommand.AddParameterInt32("emailSettings", (int)billingSetting.EmailSettings);
                sqlCommand.AddParameterInt32("summarizedUserView", (int)billingSetting.SummarizedUserView);
                sqlCommand.AddParameterBoolean("shiftReport", billingSetting.ShiftReport);
                sqlCommand.AddParameterString("shiftDayTimes", billingSetting.ShiftDayTimes);

                // If no row carries the key description, nothing is changed and the result is 0.
                result = sqlCommand.GetUpdateCommand().ExecuteNonQuery();
            }

            return result;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int result = -1;

            BillingSetting billingSetting = (BillingSetting)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // 1. Create Command
                cmd.CommandText = "INSERT INTO BillingSettings (description, " + "autoBilling, listCredits, listPools, poolsDetailed, exportFile, listSystemJournal, listModeUnauthDrawings, maxCountUnauthDrawings, listModeUnauthTapActivities, maxCountUnauthTapActivities, listModeUnusedCredits, maxCountUnusedCredits, listErrors, listLogEvents, listFlowCounterValues, userStartDisabled, emailSettings, summarizedUserView, shiftReport, shiftDayTimes) VALUES (:description, " + ":autoBilling, :listCredits, :listPools, :poolsDetailed, :exportFile, :listSystemJournal, :listModeUnauthDrawings, :maxCountUnauthDrawings, :listModeUnauthTapActivities, :maxCountUnauthTapActivities, :listModeUnusedCredits, :maxCountUnusedCredits, :listErrors, :listLogEvents, :listFlowCounterValues, :userStartDisabled, :emailSettings, :summarizedUserView, :shiftReport, :shiftDayTimes)";

                // 2. Create parameters for the values
                cmd.Parameters.Add("description", DbType.String).Value = billingSetting.Description;
                // Each parameter name matches one :name placeholder in the insert text. A new
                // column therefore needs a placeholder, a parameter here, a field in
                // NewSmartProduct and an entry in UpdateData.
                cmd.Parameters.Add("autoBilling", DbType.Boolean).Value = billingSetting.AutoBilling;
                cmd.Parameters.Add("listCredits", DbType.Int32).Value = billingSetting.ListCredits;
                cmd.Parameters.Add("listPools", DbType.Boolean).Value = billingSetting.ListPools;
                cmd.Parameters.Add("poolsDetailed", DbType.Boolean).Value = billingSetting.PoolsDetailed;
                cmd.Parameters.Add("exportFile", DbType.Boolean).Value = billingSetting.ExportFile;
                cmd.Parameters.Add("listSystemJournal", DbType.Boolean).Value = billingSetting.ListSystemJournal;
                cmd.Parameters.Add("listModeUnauthDrawings", DbType.Int32).Value = billingSetting.ListModeUnauthDrawings;
                cmd.Parameters.Add("maxCountUnauthDrawings", DbType.Int32).Value = billingSetting.MaxCountUnauthDrawings;
                cmd.Parameters.Add("listModeUnauthTapActivities", DbType.Int32).Value = billingSetting.ListModeUnauthTapActivities;
                cmd.Parameters.Add("maxCountUnauthTapActivities", DbType.Int32).Value = billingSetting.MaxCountUnauthTapActivities;
                cmd.Parameters.Add("listModeUnusedCredits", DbType.Int32).Value = billingSetting.ListModeUnusedCredits;
                cmd.Parameters.Add("maxCountUnusedCredits", DbType.Int32).Value = billingSetting.MaxCountUnusedCredits;
                cmd.Parameters.Add("listErrors", DbType.Boolean).Value = billingSetting.ListErrors;
                cmd.Parameters.Add("listLogEvents", DbType.Boolean).Value = billingSetting.ListLogEvents;
                cmd.Parameters.Add("listFlowCounterValues", DbType.Boolean).Value = billingSetting.ListFlowCounterValues;
                cmd.Parameters.Add("userStartDisabled", DbType.Boolean).Value = billingSetting.UserStartDisabled;
                cmd.Parameters.Add("emailSettings", DbType.Int32).Value = billingSetting.EmailSettings;
                cmd.Parameters.Add("summarizedUserView", DbType.Int32).Value = billingSetting.SummarizedUserView;
                cmd.Parameters.Add("shiftReport", DbType.Boolean).Value = billingSetting.ShiftReport;
                // ShiftDayTimes goes in as one string, and its content is not parsed or checked
                // here.
                cmd.Parameters.Add("shiftDayTimes", DbType.String).Value = billingSetting.ShiftDayTimes;

                // 3. Execute the command
                result = cmd.ExecuteNonQuery();
            }

            // The row count is returned as it is; nothing in the object is refreshed, because the
            // row is named by the Description the caller already holds.
            return result;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int result = -1;

            // The delete key is the object's own Description, not a DBKey, so it must equal the
            // stored value exactly for a row to match.
            BillingSetting billingSetting = (BillingSetting)smartProduct;

            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // 1. Create Command
                cmd.CommandText = "DELETE FROM BillingSettings WHERE description=:description";

                // 2. Create parameters for the values
                cmd.Parameters.Add("description", DbType.String).Value = billingSetting.Description;

                // 3. Execute the command
                result = cmd.ExecuteNonQuery();
            }

            // The result is 0 when no row has that description.
            return result;
        }

    }

}
