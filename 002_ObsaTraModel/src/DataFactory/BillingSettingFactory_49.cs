/*
 * Maps rows of the BillingSettings table in the global configuration database to BillingSetting
 * objects and back. NewSmartProduct builds an object from a reader row. UpdateData rewrites an
 * existing row through SqlCommandGenerator, and AddData inserts a new row with a hand-written
 * INSERT statement. All three handle the same twenty-three columns, so a column added to one
 * method also has to be added to the other two and to the INSERT text. Each command is created on
 * GetConnection(DbId.CONFIG_GLOBAL) and disposed at the end of its using block.
 */
using ObsaTra.Model.Data;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Gets GetConnection, the Get…FieldValue reader helpers and the overridable row mappings from
    /// BillingSettingFactory; the three methods below replace those mappings for this column set.
    /// </summary>
    public class BillingSettingFactory_49 : BillingSettingFactory
    {
        public BillingSettingFactory_49()
        {}

        /// <summary>
        /// Turns the reader's current row into a BillingSetting, so the caller must already have
        /// advanced the reader onto a row. The integers behind ListCredits, ListModeUnauthDrawings,
        /// EmailSettings and SummarizedUserView are cast straight to their enum types with no range
        /// check, so a stored number with no matching member still gives an enum value that holds
        /// that number.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // Unlike BillingSettingFactory_51, this version reads AUTOMATICBILLINGGROUP from the
            // row, so the object carries whatever number is stored there.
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
                AutomaticBillingGroup = GetInt32FieldValue(sQLiteDataReader, "AUTOMATICBILLINGGROUP")
            };
        }

        /// <summary>
        /// Writes the object's fields into an existing BillingSettings row and returns the row
        /// count reported by ExecuteNonQuery. The description parameter takes its value from
        /// dbKey.Key1.KeyString, not from billingSetting.Description, and it is the only parameter
        /// passed with true as the third argument; every other parameter passes false and comes
        /// from the object.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int rowsAffected = -1;
            // Throws InvalidCastException when given a non-null SmartProduct that is not a
            // BillingSetting.
            BillingSetting billingSetting = (BillingSetting)smartProduct;

            using (System.Data.SQLite.SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // The generator receives the command and the table name, then collects one
                // parameter per column through the calls below before GetUpdateCommand hands back
                // the command that is executed.
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sQLiteCommand, "BillingSettings", false);

                sqlCommandGenerator.AddParameterString("description", dbKey.Key1.KeyString, true);
                sqlCommandGenerator.AddParameterBoolean("autoBilling", billingSetting.AutoBilling, false);
                // Enum properties are cast to int here, while AddData assigns the same properties
                // uncast to Int32 parameters.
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
                sqlCommandGenerator.AddParameterInt32("shiftTransitionMinutes", billingSetting.ShiftTransitionMinutes, false);
                // An AutomaticBillingGroup of int.MinValue or 0 is written as 1000, and any other
                // value is written unchanged. For example, 0 and int.MinValue both store 1000, 7
                // stores 7, and -3 stores -3.
                if (billingSetting.AutomaticBillingGroup == int.MinValue || billingSetting.AutomaticBillingGroup == 0)
                {
                    sqlCommandGenerator.AddParameterInt32("automaticBillingGroup", 1000, false);
                }
                else
                {
                    sqlCommandGenerator.AddParameterInt32("automaticBillingGroup", billingSetting.AutomaticBillingGroup, false);
                }
                // The returned count is 0 when no row was updated.
                rowsAffected = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return rowsAffected;
        }

        /// <summary>
        /// Inserts a new BillingSettings row from the object and returns the ExecuteNonQuery count,
        /// which is 1 for the single VALUES row on success. Here description comes from
        /// billingSetting.Description, and AutomaticBillingGroup is written exactly as held. An
        /// object holding 0 is therefore stored as 0 by this method but as 1000 by UpdateData.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int rowsAffected = -1;
            BillingSetting billingSetting = (BillingSetting)smartProduct;

            using (System.Data.SQLite.SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // Columns pair with placeholders by position, twenty-three in each list, so an
                // edit to one list needs the matching edit in the other. Each :name placeholder is
                // filled by the Parameters.Add call of the same name below.
                sQLiteCommand.CommandText =
                    "INSERT INTO BillingSettings" +
                    " (description, autoBilling, listCredits, listPools, poolsDetailed, exportFile, listSystemJournal," +
                    " listModeUnauthDrawings, maxCountUnauthDrawings, listModeUnauthTapActivities, maxCountUnauthTapActivities," +
                    " listModeUnusedCredits, maxCountUnusedCredits, listErrors, listLogEvents, listFlowCounterValues," +
                    " userStartDisabled, emailSettings, summarizedUserView, shiftReport, shiftDayTimes, shiftTransitionMinutes, automaticBillingGroup)" +
                    " VALUES" +
                    " (:description, :autoBilling, :listCredits, :listPools, :poolsDetailed, :exportFile, :listSystemJournal," +
                    " :listModeUnauthDrawings, :maxCountUnauthDrawings, :listModeUnauthTapActivities, :maxCountUnauthTapActivities," +
                    " :listModeUnusedCredits, :maxCountUnusedCredits, :listErrors, :listLogEvents, :listFlowCounterValues," +
                    " :userStartDisabled, :emailSettings, :summarizedUserView, :shiftReport, :shiftDayTimes, :shiftTransitionMinutes, :automaticBillingGroup)";

                // Each Add call supplies the value for its same-named placeholder with a declared
                // DbType. The enum properties further down are assigned uncast to Int32
                // parameters.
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
                // Stored as held, including 0 or int.MinValue, which UpdateData would replace with
                // 1000.
                sQLiteCommand.Parameters.Add("automaticBillingGroup", System.Data.DbType.Int32).Value = billingSetting.AutomaticBillingGroup;

                rowsAffected = sQLiteCommand.ExecuteNonQuery();
            }
            return rowsAffected;
        }
    }
}
