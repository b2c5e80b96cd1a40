/*
 * Reads and writes the GlobalSettings table of the DbId.CONFIG_GLOBAL database for two column
 * layouts. GlobalSettingsFactory handles a layout with an unusedCreditsUserId column and turns
 * that id into a User while loading. GlobalSettingsFactory_49 keeps the parent's select text and
 * helpers but overrides every read and write. It handles cloudSynchronisation, cashShowWarnings
 * and selfserviceToCash columns and no user column. Rows are matched by their description string
 * rather than a numeric id, and each insert and delete is followed by an info log entry.
 */
using System;
using ObsaTra.Model.Data;
using System.Data.SQLite;
using ObsaTra.Model.DataFactory;

namespace ObsaTra.Model.DataFactory
{
    public class GlobalSettingsFactory : SmartFactory
    {
        public GlobalSettingsFactory()
        {
            // Both classes use this select. GlobalSettingsFactory_49 has an empty constructor, but
            // the base constructor still runs first and sets this text.
            sqlSelectText = "SELECT * FROM GlobalSettings";
        }

        /// <summary>
        /// Turns one reader row into a GlobalSettings object. Int columns go through
        /// GetInt32FieldValue, text through GetStringFieldValue and flags through
        /// GetBooleanFieldValue, each looked up by its upper-case column name.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // The "unknown" passed to the constructor is overwritten at once by DESCRIPTION in the
            // initializer. CashShowWarnings and SelfserviceToCash are not read from the row here,
            // so every object loaded by this class gets true and false for them. UpdateData and
            // AddData in this class never write those two properties back.
            var smartGlobalSettings = new GlobalSettings("unknown")
            {
                Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION"),
                DayChangeTime = GetInt32FieldValue(sQLiteDataReader, "DAYCHANGETIME"),
                CreditMaxAmount = GetInt32FieldValue(sQLiteDataReader, "CREDITMAXAMOUNT"),
                CreditPluValidation = GetInt32FieldValue(sQLiteDataReader, "CREDITPLUVALIDATION"),
                CreditDeleteMinutes = GetInt32FieldValue(sQLiteDataReader, "CREDITDELETEMINUTES"),
                MinusCreditDeleteMinutes = GetInt32FieldValue(sQLiteDataReader, "MINUSCREDITDELETEMINUTES"),
                HeelDeleteMinutes = GetInt32FieldValue(sQLiteDataReader, "HEELDELETEMINUTES"),
                LowerDeleteMinutes = GetInt32FieldValue(sQLiteDataReader, "LOWERDELETEMINUTES"),
                PoolSettleMinutes = GetInt32FieldValue(sQLiteDataReader, "POOLSETTLEMINUTES"),
                PoolDebitConversionMinutes = GetInt32FieldValue(sQLiteDataReader, "POOLDEBITCONVERSIONMINUTES"),
                ValveSettleMinutes = GetInt32FieldValue(sQLiteDataReader, "VALVESETTLEMINUTES"),
                ArticleSettleMinutes = GetInt32FieldValue(sQLiteDataReader, "ARTICLESETTLEMINUTES"),
                CurrencySymbol = GetStringFieldValue(sQLiteDataReader, "CURRENCYSYMBOL"),
                CurrencyText = GetStringFieldValue(sQLiteDataReader, "CURRENCYTEXT"),
                AllDebitToCash = GetBooleanFieldValue(sQLiteDataReader, "ALLDEBITTOCASH"),
                FreeDrawingsToCash = GetBooleanFieldValue(sQLiteDataReader, "FREEDRAWINGSTOCASH"),
                CashSpecialsDisabled = GetBooleanFieldValue(sQLiteDataReader, "CASHSPECIALSDISABLED"),
                
                CashShowWarnings = true,
                SelfserviceToCash = false,
            };

            // The user is built through DBUtilities.CreateSmartProduct from a DBKey of this module
            // number and the UNUSEDCREDITSUSERID value, so loading one settings row also
            // constructs a User. Example: moduleNr 3 with UNUSEDCREDITSUSERID 12 gives DBKey(3,
            // 12) and asks for a product of type User. If a non-null object of another type came
            // back, the cast would throw InvalidCastException.
            smartGlobalSettings.SetUnusedCreditsUser_Old((User)DBUtilities.CreateSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "UNUSEDCREDITSUSERID")),
                    typeof(User)));

            return smartGlobalSettings;
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int sqlResult = -1;

            // GlobalSettingsFactory_49 overrides this method, so calls made on an instance of that
            // class never reach this body.
            var smartGlobalSettings = (GlobalSettings)smartProduct;

            //SQL-UPDATE
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, "GlobalSettings", false);
                // The description from dbKey is the only parameter passed with true, and the
                // object's own Description is not passed. The row is therefore chosen by the key
                // the caller supplies.
                sqlCommandGenerator.AddParameterString("description", dbKey.Key1.KeyString, true);
                sqlCommandGenerator.AddParameterInt32("dayChangeTime", smartGlobalSettings.DayChangeTime, false);
                sqlCommandGenerator.AddParameterInt32("creditMaxAmount", smartGlobalSettings.CreditMaxAmount, false);
                sqlCommandGenerator.AddParameterInt32("creditPluValidation", smartGlobalSettings.CreditPluValidation, false);
                sqlCommandGenerator.AddParameterInt32("creditDeleteMinutes", smartGlobalSettings.CreditDeleteMinutes, false);
                sqlCommandGenerator.AddParameterInt32("minusCreditDeleteMinutes", smartGlobalSettings.MinusCreditDeleteMinutes, false);
                sqlCommandGenerator.AddParameterInt32("heelDeleteMinutes", smartGlobalSettings.HeelDeleteMinutes, false);
                sqlCommandGenerator.AddParameterInt32("lowerDeleteMinutes", smartGlobalSettings.LowerDeleteMinutes, false);
                sqlCommandGenerator.AddParameterInt32("poolSettleMinutes", smartGlobalSettings.PoolSettleMinutes, false);
                sqlCommandGenerator.AddParameterInt32("poolDebitConversionMinutes", smartGlobalSettings.PoolDebitConversionMinutes, false);
                sqlCommandGenerator.AddParameterInt32("valveSettleMinutes", smartGlobalSettings.ValveSettleMinutes, false);
                sqlCommandGenerator.AddParameterInt32("articleSettleMinutes", smartGlobalSettings.ArticleSettleMinutes, false);

                // Without a user, int.MinValue is written as the id; with one, the user's Id is
                // written. NewSmartProduct feeds this column to CreateSmartProduct on the next
                // load, so the stored value decides which key that User is built from.
                if (smartGlobalSettings.UnusedCreditsUser_Obsolete == null)
                {
                    sqlCommandGenerator.AddParameterInt32("unusedCreditsUserId", int.MinValue, false);
                }
                else
                {
                    sqlCommandGenerator.AddParameterInt32("unusedCreditsUserId", smartGlobalSettings.UnusedCreditsUser_Obsolete.Id, false);
                }

                sqlCommandGenerator.AddParameterString("currencySymbol", smartGlobalSettings.CurrencySymbol, false);
                sqlCommandGenerator.AddParameterString("currencyText", smartGlobalSettings.CurrencyText, false);
                sqlCommandGenerator.AddParameterBoolean("allDebitToCash", smartGlobalSettings.AllDebitToCash, false);
                sqlCommandGenerator.AddParameterBoolean("freeDrawingsToCash", smartGlobalSettings.FreeDrawingsToCash, false);
                sqlCommandGenerator.AddParameterBoolean("cashSpecialsDisabled", smartGlobalSettings.CashSpecialsDisabled, false);

                // ExecuteNonQuery returns the number of rows changed, so 0 means no row had the
                // key description.
                sqlResult = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return sqlResult;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int sqlResult = -1;

            GlobalSettings smartGlobalSettings = (GlobalSettings)smartProduct;

            //SQL-INSERT
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // The insert lists eighteen columns and takes description from the object itself,
                // so the new row's key is smartGlobalSettings.Description. Each parameter added
                // below fills the :name of the same spelling.
                command.CommandText = "INSERT INTO GlobalSettings (description, dayChangeTime, creditMaxAmount, creditPluValidation, creditDeleteMinutes, minusCreditDeleteMinutes, heelDeleteMinutes, lowerDeleteMinutes, poolSettleMinutes, poolDebitConversionMinutes, valveSettleMinutes, articleSettleMinutes, unusedCreditsUserId, currencySymbol, currencyText, allDebitToCash, freeDrawingsToCash, cashSpecialsDisabled) VALUES (:description, :dayChangeTime, :creditMaxAmount, :creditPluValidation, :creditDeleteMinutes, :minusCreditDeleteMinutes, :heelDeleteMinutes, :lowerDeleteMinutes, :poolSettleMinutes, :poolDebitConversionMinutes, :valveSettleMinutes, :articleSettleMinutes, :unusedCreditsUserId, :currencySymbol, :currencyText, :allDebitToCash, :freeDrawingsToCash, :cashSpecialsDisabled)";
                command.Parameters.Add("description", System.Data.DbType.String).Value = smartGlobalSettings.Description;
                command.Parameters.Add("dayChangeTime", System.Data.DbType.Int32).Value = smartGlobalSettings.DayChangeTime;
                command.Parameters.Add("creditMaxAmount", System.Data.DbType.Int32).Value = smartGlobalSettings.CreditMaxAmount;
                command.Parameters.Add("creditPluValidation", System.Data.DbType.Int32).Value = smartGlobalSettings.CreditPluValidation;
                command.Parameters.Add("creditDeleteMinutes", System.Data.DbType.Int32).Value = smartGlobalSettings.CreditDeleteMinutes;
                command.Parameters.Add("minusCreditDeleteMinutes", System.Data.DbType.Int32).Value = smartGlobalSettings.MinusCreditDeleteMinutes;
                command.Parameters.Add("heelDeleteMinutes", System.Data.DbType.Int32).Value = smartGlobalSettings.HeelDeleteMinutes;
                command.Parameters.Add("lowerDeleteMinutes", System.Data.DbType.Int32).Value = smartGlobalSettings.LowerDeleteMinutes;
                command.Parameters.Add("poolSettleMinutes", System.Data.DbType.Int32).Value = smartGlobalSettings.PoolSettleMinutes;
                command.Parameters.Add("poolDebitConversionMinutes", System.Data.DbType.Int32).Value = smartGlobalSettings.PoolDebitConversionMinutes;
                command.Parameters.Add("valveSettleMinutes", System.Data.DbType.Int32).Value = smartGlobalSettings.ValveSettleMinutes;
                command.Parameters.Add("articleSettleMinutes", System.Data.DbType.Int32).Value = smartGlobalSettings.ArticleSettleMinutes;
                // A missing user sets the parameter's Value to null; otherwise the user's Id is
                // stored.
                if (smartGlobalSettings.UnusedCreditsUser_Obsolete == null)
                {
                    command.Parameters.Add("unusedCreditsUserId", System.Data.DbType.Int32).Value = null;
                }
                else
                {
                    command.Parameters.Add("unusedCreditsUserId", System.Data.DbType.Int32).Value = smartGlobalSettings.UnusedCreditsUser_Obsolete.Id;
                }
                command.Parameters.Add("currencySymbol", System.Data.DbType.String).Value = smartGlobalSettings.CurrencySymbol;
                command.Parameters.Add("currencyText", System.Data.DbType.String).Value = smartGlobalSettings.CurrencyText;
                command.Parameters.Add("allDebitToCash", System.Data.DbType.Boolean).Value = smartGlobalSettings.AllDebitToCash;
                command.Parameters.Add("freeDrawingsToCash", System.Data.DbType.Boolean).Value = smartGlobalSettings.FreeDrawingsToCash;
                command.Parameters.Add("cashSpecialsDisabled", System.Data.DbType.Boolean).Value = smartGlobalSettings.CashSpecialsDisabled;

                // No id lookup follows this insert, unlike the article and lock factories; the row
                // is addressed later by its description.
                sqlResult = command.ExecuteNonQuery();
            }

            // The log entry is written after the using block whatever sqlResult holds. Only an
            // exception from ExecuteNonQuery keeps it from being written.
            LogWriter.Instance.Log(MessageType.INFO, Ausgabetexte.GlobalSettingsInsertDone);

            return sqlResult;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int sqlResult = -1;

            GlobalSettings smartGlobalSettings = (GlobalSettings)smartProduct;

            //SQL-DELETE
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // Every row whose description matches is removed, and sqlResult reports how many
                // there were.
                command.CommandText = "DELETE FROM GlobalSettings WHERE description=:description";
                command.Parameters.Add("description", System.Data.DbType.String).Value = smartGlobalSettings.Description;

                sqlResult = command.ExecuteNonQuery();
            }

            LogWriter.Instance.Log(MessageType.INFO, Ausgabetexte.GlobalSettingsDeleteDone);

            return sqlResult;
        }
    }

    /// <summary>
    /// None of the four overrides calls its base method, so the parent's column handling never runs
    /// for this class, including the User lookup. Only the select text, the connection and the
    /// field-reading helpers are shared.
    /// </summary>
    public class GlobalSettingsFactory_49 : GlobalSettingsFactory
    {
        public GlobalSettingsFactory_49()
        {
        }

        /// <summary>
        /// Reads the parent's columns plus CLOUDSYNCHRONISATION, CASHSHOWWARNINGS and
        /// SELFSERVICETOCASH, and leaves out UNUSEDCREDITSUSERID. The constructor argument
        /// "unknown" is again replaced by DESCRIPTION.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // CLOUDSYNCHRONISATION is read as an int and cast to CloudSynchronisationEnum. A C#
            // enum cast does no range check, so a stored number that matches no member still
            // yields an enum holding that number. Example: a stored 2 becomes
            // (CloudSynchronisationEnum)2 whether or not a member has that value.
            var smartGlobalSettings = new GlobalSettings("unknown")
            {
                Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION"),
                DayChangeTime = GetInt32FieldValue(sQLiteDataReader, "DAYCHANGETIME"),
                CreditMaxAmount = GetInt32FieldValue(sQLiteDataReader, "CREDITMAXAMOUNT"),
                CreditPluValidation = GetInt32FieldValue(sQLiteDataReader, "CREDITPLUVALIDATION"),
                CreditDeleteMinutes = GetInt32FieldValue(sQLiteDataReader, "CREDITDELETEMINUTES"),
                MinusCreditDeleteMinutes = GetInt32FieldValue(sQLiteDataReader, "MINUSCREDITDELETEMINUTES"),
                HeelDeleteMinutes = GetInt32FieldValue(sQLiteDataReader, "HEELDELETEMINUTES"),
                LowerDeleteMinutes = GetInt32FieldValue(sQLiteDataReader, "LOWERDELETEMINUTES"),
                PoolSettleMinutes = GetInt32FieldValue(sQLiteDataReader, "POOLSETTLEMINUTES"),
                PoolDebitConversionMinutes = GetInt32FieldValue(sQLiteDataReader, "POOLDEBITCONVERSIONMINUTES"),
                ValveSettleMinutes = GetInt32FieldValue(sQLiteDataReader, "VALVESETTLEMINUTES"),
                ArticleSettleMinutes = GetInt32FieldValue(sQLiteDataReader, "ARTICLESETTLEMINUTES"),
                CloudSynchronisation = (CloudSynchronisationEnum)GetInt32FieldValue(sQLiteDataReader, "CLOUDSYNCHRONISATION"),
                CurrencySymbol = GetStringFieldValue(sQLiteDataReader, "CURRENCYSYMBOL"),
                CurrencyText = GetStringFieldValue(sQLiteDataReader, "CURRENCYTEXT"),
                AllDebitToCash = GetBooleanFieldValue(sQLiteDataReader, "ALLDEBITTOCASH"),
                FreeDrawingsToCash = GetBooleanFieldValue(sQLiteDataReader, "FREEDRAWINGSTOCASH"),
                CashSpecialsDisabled = GetBooleanFieldValue(sQLiteDataReader, "CASHSPECIALSDISABLED"),
                CashShowWarnings = GetBooleanFieldValue(sQLiteDataReader, "CASHSHOWWARNINGS"),
                SelfserviceToCash = GetBooleanFieldValue(sQLiteDataReader, "SELFSERVICETOCASH"),
            };

            // No user column is read here, so the unused-credits user is always set to null and no
            // User is built per row, unlike in the parent.
            smartGlobalSettings.SetUnusedCreditsUser_Old(null);

            return smartGlobalSettings;
        }

        /// <summary>
        /// Writes twenty columns: the description key, eleven int settings, cloudSynchronisation,
        /// two currency strings and five flags.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int sqlResult = -1;

            var smartGlobalSettings = (GlobalSettings)smartProduct;

            //SQL-UPDATE
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, "GlobalSettings", false);
                // As in the parent, the row is matched on dbKey.Key1.KeyString. No
                // unusedCreditsUserId parameter is added, so an UnusedCreditsUser_Obsolete set on
                // the object is never stored by this class.
                sqlCommandGenerator.AddParameterString("description", dbKey.Key1.KeyString, true);
                sqlCommandGenerator.AddParameterInt32("dayChangeTime", smartGlobalSettings.DayChangeTime, false);
                sqlCommandGenerator.AddParameterInt32("creditMaxAmount", smartGlobalSettings.CreditMaxAmount, false);
                sqlCommandGenerator.AddParameterInt32("creditPluValidation", smartGlobalSettings.CreditPluValidation, false);
                sqlCommandGenerator.AddParameterInt32("creditDeleteMinutes", smartGlobalSettings.CreditDeleteMinutes, false);
                sqlCommandGenerator.AddParameterInt32("minusCreditDeleteMinutes", smartGlobalSettings.MinusCreditDeleteMinutes, false);
                sqlCommandGenerator.AddParameterInt32("heelDeleteMinutes", smartGlobalSettings.HeelDeleteMinutes, false);
                sqlCommandGenerator.AddParameterInt32("lowerDeleteMinutes", smartGlobalSettings.LowerDeleteMinutes, false);
                sqlCommandGenerator.AddParameterInt32("poolSettleMinutes", smartGlobalSettings.PoolSettleMinutes, false);
                sqlCommandGenerator.AddParameterInt32("poolDebitConversionMinutes", smartGlobalSettings.PoolDebitConversionMinutes, false);
                sqlCommandGenerator.AddParameterInt32("valveSettleMinutes", smartGlobalSettings.ValveSettleMinutes, false);
                sqlCommandGenerator.AddParameterInt32("articleSettleMinutes", smartGlobalSettings.ArticleSettleMinutes, false);
                // The enum is cast to int for the parameter, and NewSmartProduct casts the stored
                // int back, so a member round-trips unchanged. Example: a member with value 1 is
                // stored as 1 and read back as (CloudSynchronisationEnum)1.
                sqlCommandGenerator.AddParameterInt32("cloudSynchronisation", (int)smartGlobalSettings.CloudSynchronisation, false);
                sqlCommandGenerator.AddParameterString("currencySymbol", smartGlobalSettings.CurrencySymbol, false);
                sqlCommandGenerator.AddParameterString("currencyText", smartGlobalSettings.CurrencyText, false);
                sqlCommandGenerator.AddParameterBoolean("allDebitToCash", smartGlobalSettings.AllDebitToCash, false);
                sqlCommandGenerator.AddParameterBoolean("freeDrawingsToCash", smartGlobalSettings.FreeDrawingsToCash, false);
                sqlCommandGenerator.AddParameterBoolean("cashSpecialsDisabled", smartGlobalSettings.CashSpecialsDisabled, false);
                sqlCommandGenerator.AddParameterBoolean("cashShowWarnings", smartGlobalSettings.CashShowWarnings, false);
                sqlCommandGenerator.AddParameterBoolean("selfserviceToCash", smartGlobalSettings.SelfserviceToCash, false);

                sqlResult = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return sqlResult;
        }

        /// <summary>
        /// Inserts a new row keyed by the object's Description. No id is read back afterwards, and
        /// the user reference is not written.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int sqlResult = -1;

            GlobalSettings smartGlobalSettings = (GlobalSettings)smartProduct;

            //SQL-INSERT
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // The insert names the same twenty columns that UpdateData writes, and
                // unusedCreditsUserId is absent. Each parameter added below fills the :name of the
                // same spelling.
                command.CommandText = "INSERT INTO GlobalSettings (description, dayChangeTime, creditMaxAmount, creditPluValidation, creditDeleteMinutes, minusCreditDeleteMinutes, heelDeleteMinutes, lowerDeleteMinutes, poolSettleMinutes, poolDebitConversionMinutes, valveSettleMinutes, articleSettleMinutes, cloudSynchronisation, currencySymbol, currencyText, allDebitToCash, freeDrawingsToCash, cashSpecialsDisabled, cashShowWarnings, selfserviceToCash) VALUES (:description, :dayChangeTime, :creditMaxAmount, :creditPluValidation, :creditDeleteMinutes, :minusCreditDeleteMinutes, :heelDeleteMinutes, :lowerDeleteMinutes, :poolSettleMinutes, :poolDebitConversionMinutes, :valveSettleMinutes, :articleSettleMinutes, :cloudSynchronisation, :currencySymbol, :currencyText, :allDebitToCash, :freeDrawingsToCash, :cashSpecialsDisabled, :cashShowWarnings, :selfserviceToCash)";
                command.Parameters.Add("description", System.Data.DbType.String).Value = smartGlobalSettings.Description;
                command.Parameters.Add("dayChangeTime", System.Data.DbType.Int32).Value = smartGlobalSettings.DayChangeTime;
                command.Parameters.Add("creditMaxAmount", System.Data.DbType.Int32).Value = smartGlobalSettings.CreditMaxAmount;
                command.Parameters.Add("creditPluValidation", System.Data.DbType.Int32).Value = smartGlobalSettings.CreditPluValidation;
                command.Parameters.Add("creditDeleteMinutes", System.Data.DbType.Int32).Value = smartGlobalSettings.CreditDeleteMinutes;
                command.Parameters.Add("minusCreditDeleteMinutes", System.Data.DbType.Int32).Value = smartGlobalSettings.MinusCreditDeleteMinutes;
                command.Parameters.Add("heelDeleteMinutes", System.Data.DbType.Int32).Value = smartGlobalSettings.HeelDeleteMinutes;
                command.Parameters.Add("lowerDeleteMinutes", System.Data.DbType.Int32).Value = smartGlobalSettings.LowerDeleteMinutes;
                command.Parameters.Add("poolSettleMinutes", System.Data.DbType.Int32).Value = smartGlobalSettings.PoolSettleMinutes;
                command.Parameters.Add("poolDebitConversionMinutes", System.Data.DbType.Int32).Value = smartGlobalSettings.PoolDebitConversionMinutes;
                command.Parameters.Add("valveSettleMinutes", System.Data.DbType.Int32).Value = smartGlobalSettings.ValveSettleMinutes;
                command.Parameters.Add("articleSettleMinutes", System.Data.DbType.Int32).Value = smartGlobalSettings.ArticleSettleMinutes;
                command.Parameters.Add("cloudSynchronisation", System.Data.DbType.Int32).Value = smartGlobalSettings.CloudSynchronisation;
                command.Parameters.Add("currencySymbol", System.Data.DbType.String).Value = smartGlobalSettings.CurrencySymbol;
                command.Parameters.Add("currencyText", System.Data.DbType.String).Value = smartGlobalSettings.CurrencyText;
                command.Parameters.Add("allDebitToCash", System.Data.DbType.Boolean).Value = smartGlobalSettings.AllDebitToCash;
                command.Parameters.Add("freeDrawingsToCash", System.Data.DbType.Boolean).Value = smartGlobalSettings.FreeDrawingsToCash;
                command.Parameters.Add("cashSpecialsDisabled", System.Data.DbType.Boolean).Value = smartGlobalSettings.CashSpecialsDisabled;
                command.Parameters.Add("cashShowWarnings", System.Data.DbType.Boolean).Value = smartGlobalSettings.CashShowWarnings;
                command.Parameters.Add("selfserviceToCash", System.Data.DbType.Boolean).Value = smartGlobalSettings.SelfserviceToCash;

                sqlResult = command.ExecuteNonQuery();
            }

            // As in the parent, the info entry is logged after the command, regardless of the row
            // count.
            LogWriter.Instance.Log(MessageType.INFO, Ausgabetexte.GlobalSettingsInsertDone);

            return sqlResult;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int sqlResult = -1;

            GlobalSettings smartGlobalSettings = (GlobalSettings)smartProduct;

            //SQL-DELETE
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // Deletes by the object's Description, while UpdateData matches on the key in
                // dbKey. Both reach the same row only when those two strings are equal.
                command.CommandText = "DELETE FROM GlobalSettings WHERE description=:description";
                command.Parameters.Add("description", System.Data.DbType.String).Value = smartGlobalSettings.Description;

                sqlResult = command.ExecuteNonQuery();
            }

            LogWriter.Instance.Log(MessageType.INFO, Ausgabetexte.GlobalSettingsDeleteDone);

            return sqlResult;
        }
    }
}
