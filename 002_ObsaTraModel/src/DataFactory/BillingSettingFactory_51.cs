/*
 * Maps BillingSettings rows to BillingSetting objects and back like BillingSettingFactory_49,
 * except that the automaticBillingGroup column is never read, updated or inserted. All three row
 * mappings of the base class are overridden, so none of the base class's bodies for them run on
 * this type. What it still shares with the base chain are members such as GetConnection and the
 * field readers. Loaded objects carry AutomaticBillingGroup 0, and whatever an object holds in
 * that property is ignored when writing.
 */
using ObsaTra.Model.Data;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Because it derives from BillingSettingFactory_49, an instance fits wherever that type is
    /// expected while handling one column fewer.
    /// </summary>
    public class BillingSettingFactory_51 : BillingSettingFactory_49
    {
        public BillingSettingFactory_51()
        { }

        /// <summary>
        /// Builds a BillingSetting from the reader's current row with the same twenty-two column
        /// reads as the base version. The same unchecked enum casts apply, and
        /// AutomaticBillingGroup is fixed at 0 instead of read.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // If an object built here is later saved through BillingSettingFactory_49.UpdateData,
            // its AutomaticBillingGroup of 0 is written there as 1000.
            return new BillingSetting
            {
                Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION"),
                AutoBilling = GetBooleanFieldValue(sQLiteDataReader, "AUTOBILLING"),
                ListCredits = (ListCreditsEnum)(GetInt32FieldValue(sQLiteDataReader, "LISTCREDITS")),
                ListPools = GetBooleanFieldValue(sQLiteDataReader, "LISTPOOLS"),
                PoolsDetailed = GetBooleanFieldValue(sQLiteDataReader, "POOLSDETAILED"),
                ExportFile = GetBooleanFieldValue(sQLiteDataReader, "EXPORTFILE"),
                ListSystemJournal = GetBooleanFieldValue(sQLiteDataReader, "LISTSYSTEMJOURNAL"),
                ListModeUnauthDrawings = (UnauthDrawingsEnum)(GetInt32FieldValue(sQLiteDataReader, "LISTMODEUNAUTHDRAWINGS")),
                MaxCountUnauthDrawings = GetInt32FieldValue(sQLiteDataReader, "MAXCOUNTUNAUTHDRAWINGS"),
                ListModeUnauthTapActivities = GetInt32FieldValue(sQLiteDataReader, "LISTMODEUNAUTHTAPACTIVITIES"),
                MaxCountUnauthTapActivities = GetInt32FieldValue(sQLiteDataReader, "MAXCOUNTUNAUTHTAPACTIVITIES"),
                ListModeUnusedCredits = GetInt32FieldValue(sQLiteDataReader, "LISTMODEUNUSEDCREDITS"),
                MaxCountUnusedCredits = GetInt32FieldValue(sQLiteDataReader, "MAXCOUNTUNUSEDCREDITS"),
                ListErrors = GetBooleanFieldValue(sQLiteDataReader, "LISTERRORS"),
                ListLogEvents = GetBooleanFieldValue(sQLiteDataReader, "LISTLOGEVENTS"),
                ListFlowCounterValues = GetBooleanFieldValue(sQLiteDataReader, "LISTFLOWCOUNTERVALUES"),
                UserStartDisabled = GetBooleanFieldValue(sQLiteDataReader, "USERSTARTDISABLED"),
                EmailSettings = (EmailSettingsEnum)(GetInt32FieldValue(sQLiteDataReader, "EMAILSETTINGS")),
                SummarizedUserView = (SummarizedUserViewEnum)(GetInt32FieldValue(sQLiteDataReader, "SUMMARIZEDUSERVIEW")),
                ShiftReport = GetBooleanFieldValue(sQLiteDataReader, "SHIFTREPORT"),
                ShiftDayTimes = GetStringFieldValue(sQLiteDataReader, "SHIFTDAYTIMES"),
                ShiftTransitionMinutes = GetInt32FieldValue(sQLiteDataReader, "SHIFTTRANSITIONMINUTES"),
                AutomaticBillingGroup = 0
            };
        }

        /// <summary>
        /// Rewrites an existing row like the base UpdateData. Description is again taken from
        /// dbKey.Key1.KeyString and flagged true, while every other value comes from the object. No
        /// automaticBillingGroup parameter is added, so the object's AutomaticBillingGroup has no
        /// effect here and the 0-or-int.MinValue-to-1000 replacement of the base class is absent.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int rowsAffected = -1;
            // Throws InvalidCastException for a non-null SmartProduct that is not a
            // BillingSetting.
            BillingSetting billingSetting = (BillingSetting)smartProduct;

            using (System.Data.SQLite.SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sQLiteCommand, "BillingSettings", false);

                sqlCommandGenerator.AddParameterString("description", dbKey.Key1.KeyString, true);
                sqlCommandGenerator.AddParameterBoolean("autoBilling", billingSetting.AutoBilling, false);
                // Enum properties are cast to int before they are handed to the generator.
                sqlCommandGenerator.AddParameterInt32("listCredits", (int)(billingSetting.ListCredits), false);
                sqlCommandGenerator.AddParameterBoolean("listPools", billingSetting.ListPools, false);
                sqlCommandGenerator.AddParameterBoolean("poolsDetailed", billingSetting.PoolsDetailed, false);
                sqlCommandGenerator.AddParameterBoolean("exportFile", billingSetting.ExportFile, false);
                sqlCommandGenerator.AddParameterBoolean("listSystemJournal", billingSetting.ListSystemJournal, false);
                sqlCommandGenerator.AddParameterInt32("listModeUnauthDrawings", (int)(billingSetting.ListModeUnauthDrawings), false);
                sqlCommandGenerator.AddParameterInt32("maxCountUnauthDrawings", billingSetting.MaxCountUnauthDrawings, false);
                sqlCommandGenerator.AddParameterInt32("listModeUnauthTapActivities", billingSetting.ListModeUnauthTapActivities, false);
                sqlCommandGenerator.AddParameterInt32("maxCountUnauthTapActivities", billingSetting.MaxCountUnauthTapActivities, false);
                sqlCommandGenerator.AddParameterInt32("listModeUnusedCredits", billingSetting.ListModeUnusedCredits, false);
                sqlCommandGenerator.AddParameterInt32("maxCountUnusedCredits", billingSetting.MaxCountUnusedCredits, false);
                sqlCommandGenerator.AddParameterBoolean("listErrors", billingSetting.ListErrors, false);
                sqlCommandGenerator.AddParameterBoolean("listLogEvents", billingSetting.ListLogEvents, false);
                sqlCommandGenerator.AddParameterBoolean("listFlowCounterValues", billingSetting.ListFlowCounterValues, false);
                sqlCommandGenerator.AddParameterBoolean("userStartDisabled", billingSetting.UserStartDisabled, false);
                sqlCommandGenerator.AddParameterInt32("emailSettings", (int)(billingSetting.EmailSettings), false);
                sqlCommandGenerator.AddParameterInt32("summarizedUserView", (int)(billingSetting.SummarizedUserView), false);
                sqlCommandGenerator.AddParameterBoolean("shiftReport", billingSetting.ShiftReport, false);
                sqlCommandGenerator.AddParameterString("shiftDayTimes", billingSetting.ShiftDayTimes, false);
                // This is the last parameter added here; the base version adds
                // automaticBillingGroup after it.
                sqlCommandGenerator.AddParameterInt32("shiftTransitionMinutes", billingSetting.ShiftTransitionMinutes, false);
                // ExecuteNonQuery's count is returned as is, so 0 means no row was updated.
                rowsAffected = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return rowsAffected;
        }

        /// <summary>
        /// Inserts a new row with twenty-two columns. automaticBillingGroup is missing from both
        /// the column list and the parameters, so its stored value is left to the table definition
        /// for an omitted column.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int rowsAffected = -1;
            BillingSetting billingSetting = (BillingSetting)smartProduct;

            using (System.Data.SQLite.SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // Column list and placeholder list match by position, twenty-two each; they have
                // to be kept aligned when a column is added or removed.
                sQLiteCommand.CommandText =
                    "INSERT INTO BillingSettings" +
                    " (description, autoBilling, listCredits, listPools, poolsDetailed, exportFile, listSystemJournal," +
                    " listModeUnauthDrawings, maxCountUnauthDrawings, listModeUnauthTapActivities, maxCountUnauthTapActivities," +
                    " listModeUnusedCredits, maxCountUnusedCredits, listErrors, listLogEvents, listFlowCounterValues," +
                    " userStartDisabled, emailSettings, summarizedUserView, shiftReport, shiftDayTimes, shiftTransitionMinutes)" +
                    " VALUES" +
                    " (:description, :autoBilling, :listCredits, :listPools, :poolsDetailed, :exportFile, :listSystemJournal," +
                    " :listModeUnauthDrawings, :maxCountUnauthDrawings, :listModeUnauthTapActivities, :maxCountUnauthTapActivities," +
                    " :listModeUnusedCredits, :maxCountUnusedCredits, :listErrors, :listLogEvents, :listFlowCounterValues," +
                    " :userStartDisabled, :emailSettings, :summarizedUserView, :shiftReport, :shiftDayTimes, :shiftTransitionMinutes)";

                // Description comes from the object here, whereas UpdateData takes it from dbKey.
                // The enum properties below are assigned uncast to Int32 parameters.
                sQLiteCommand.Parameters.Add("description", System.Data.DbType.String).Value = billingSetting.Description;
                sQLiteCommand.Parameters.Add("autoBilling", System.Data.DbType.Boolean).Value = billingSetting.AutoBilling;
                sQLiteCommand.Parameters.Add("listCredits", System.Data.DbType.Int32).Value = billingSetting.ListCredits;
                sQLiteCommand.Parameters.Add("listPools", System.Data.DbType.Boolean).Value = billingSetting.ListPools;
                sQLiteCommand.Parameters.Add("poolsDetailed", System.Data.DbType.Boolean).Value = billingSetting.PoolsDetailed;
                sQLiteCommand.Parameters.Add("exportFile", System.Data.DbType.Boolean).Value = billingSetting.ExportFile;
                sQLiteCommand.Parameters.Add("listSystemJournal", System.Data.DbType.Boolean).Value = billingSetting.ListSystemJournal;
                sQLiteCommand.Parameters.Add("listModeUnauthDrawings", System.Data.DbType.Int32).Value = billingSetting.ListModeUnauthDrawings;
                sQLiteCommand.Parameters.Add("maxCountUnauthDrawings", System.Data.DbType.Int32).Value = billingSetting.MaxCountUnauthDrawings;
                sQLiteCommand.Parameters.Add("listModeUnauthTapActivities", System.Data.DbType.Int32).Value = billingSetting.ListModeUnauthTapActivities;
                sQLiteCommand.Parameters.Add("maxCountUnauthTapActivities", System.Data.DbType.Int32).Value = billingSetting.MaxCountUnauthTapActivities;
                sQLiteCommand.Parameters.Add("listModeUnusedCredits", System.Data.DbType.Int32).Value = billingSetting.ListModeUnusedCredits;
                sQLiteCommand.Parameters.Add("maxCountUnusedCredits", System.Data.DbType.Int32).Value = billingSetting.MaxCountUnusedCredits;
                sQLiteCommand.Parameters.Add("listErrors", System.Data.DbType.Boolean).Value = billingSetting.ListErrors;
                sQLiteCommand.Parameters.Add("listLogEvents", System.Data.DbType.Boolean).Value = billingSetting.ListLogEvents;
                sQLiteCommand.Parameters.Add("listFlowCounterValues", System.Data.DbType.Boolean).Value = billingSetting.ListFlowCounterValues;
                sQLiteCommand.Parameters.Add("userStartDisabled", System.Data.DbType.Boolean).Value = billingSetting.UserStartDisabled;
                sQLiteCommand.Parameters.Add("emailSettings", System.Data.DbType.Int32).Value = billingSetting.EmailSettings;
                sQLiteCommand.Parameters.Add("summarizedUserView", System.Data.DbType.Int32).Value = billingSetting.SummarizedUserView;
                sQLiteCommand.Parameters.Add("shiftReport", System.Data.DbType.Boolean).Value = billingSetting.ShiftReport;
                sQLiteCommand.Parameters.Add("shiftDayTimes", System.Data.DbType.String).Value = billingSetting.ShiftDayTimes;
                sQLiteCommand.Parameters.Add("shiftTransitionMinutes", System.Data.DbType.Int32).Value = billingSetting.ShiftTransitionMinutes;

                // A single-row INSERT, so the count is 1 on success.
                rowsAffected = sQLiteCommand.ExecuteNonQuery();
            }
            return rowsAffected;
        }
    }
}
