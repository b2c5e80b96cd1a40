/*
 * Maps Keys rows for a table layout that has a PRICEGROUP column in place of PRICE and SUBCREDIT,
 * while keeping the integer AUTOMODE and the DEBITPERMPAUSEMS column that KeyFactory_49 also uses.
 * It derives from KeyFactory directly and overrides reading, updating and inserting. The table
 * settings, GetIdOfRow and DeleteData are inherited. Properties with no column in this layout get
 * fixed values when read and are left out when written.
 */
using System;
using System.Data.SQLite;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// It derives from KeyFactory, not from KeyFactory_49, so nothing in KeyFactory_49's overrides
    /// applies here.
    /// </summary>
    public class KeyFactory_65 : KeyFactory
    {
        /// <summary>
        /// Left empty: the base constructor sets the Keys table name and the select text.
        /// </summary>
        public KeyFactory_65()
        {
        }

        /// <summary>
        /// Builds a Key from the reader's current row, reading the columns by their upper-case
        /// names.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            Key key = new Key(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ID")))                                                                         
            {
                ModuleNr = moduleNr,
                Type = (KeyTypeEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE"),
            };

            key.SetParentId(GetInt32FieldValue(sQLiteDataReader, "PARENTID"));
            key.SequenceNumber = GetInt32FieldValue(sQLiteDataReader, "SEQUENCENUMBER");
            key.Set_Description(GetStringFieldValue(sQLiteDataReader, "DESCRIPTION", string.Empty));

            key.Pieces = GetInt32FieldValue(sQLiteDataReader, "PIECES");
            // PRICEGROUP is read as a 16-bit value.
            key.PriceGroup = GetInt16FieldValue(sQLiteDataReader, "PRICEGROUP");
            // No price column is read here, so Price_Obsolte gets int.MinValue, the same value the
            // other factories use when no price is stored.
            key.Price_Obsolte = int.MinValue;

            key.PriceGroup = GetInt16FieldValue(sQLiteDataReader, "PRICEGROUP");
            key.Amount = GetInt32FieldValue(sQLiteDataReader, "AMOUNT");

            // AUTOMODE is read as an integer and cast straight to the enum, as in KeyFactory_49.
            key.CreditAutomode = (CreditAutomodeEnum)GetInt32FieldValue(sQLiteDataReader, "AUTOMODE");
            // Every key read here has SubCredit_Obsolete set to false, and neither UpdateData nor
            // AddData writes a subCredit column.
            key.SubCredit_Obsolete = false;
            key.ExtendedSettings = GetInt32FieldValue(sQLiteDataReader, "EXTENDEDSETTINGS");
            key.SetTimeEnabled(GetInt32FieldValue(sQLiteDataReader, "TIMEENABLED"));
            key.SetTimeDisabled(GetInt32FieldValue(sQLiteDataReader, "TIMEDISABLED"));

            key.ColorScheme = GetInt32FieldValue(sQLiteDataReader, "COLORSCHEME", 0);

            // The article comes from DBUtilities.CreateSmartProduct with this module and
            // ARTICLEID.
            key.SetDrinkArticle((DrinkArticle)DBUtilities.CreateSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ARTICLEID")), typeof(DrinkArticle)));

            // DEBITPERMPAUSEMS is read with no explicit default.
            key.DebitPermPauseMs = GetInt32FieldValue(sQLiteDataReader, "DEBITPERMPAUSEMS");
            return key;
        }

        /// <summary>
        /// Generates and executes the update with the id taken from dbKey. Compared with
        /// KeyFactory_49, priceGroup replaces price and subCredit is not written.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int rows = -1;
            Key key = (Key)smartProduct;
            using (SQLiteCommand sqlite_cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sqlite_cmd, "Keys");
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("type", (int)key.Type);
                sqlCommandGenerator.AddParameterInt32("parentId", key.ParentId);
                sqlCommandGenerator.AddParameterInt32("sequenceNumber", key.SequenceNumber);
                sqlCommandGenerator.AddParameterString("description", key.Get_Description());
                // A missing article is saved as articleId 0. The ERROR entries are logged only for
                // keys whose SequenceNumber differs from StartKeySequnce.
                if (key.DrinkArticle == null)
                {
                    sqlCommandGenerator.AddParameterInt32("articleId", 0);
                    if (key.SequenceNumber != DataLoaderFactory.Instance.TaltanorBasicSettings.StartKeySequnce)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR, "Tabelle Key prüfen!");
                        LogWriter.Instance.Log(MessageType.ERROR, "Es wurde kein Artikel für den Key eingetragen, was nur für die Starttaste erlaubt ist");
                        LogWriter.Instance.Log(MessageType.ERROR, smartProduct.ToJson());
                    }
                }
                else
                {
                    sqlCommandGenerator.AddParameterInt32("articleId", key.DrinkArticle.Id);
                }
                sqlCommandGenerator.AddParameterInt32("pieces", key.Pieces);
                // priceGroup is written through AddParameterInt32, although it is read with
                // GetInt16FieldValue.
                sqlCommandGenerator.AddParameterInt32("priceGroup", key.PriceGroup);
                sqlCommandGenerator.AddParameterInt32("amount", key.Amount);
                // automode is stored as the enum's integer value, to match the integer read.
                sqlCommandGenerator.AddParameterInt32("automode", (int)key.CreditAutomode);
                sqlCommandGenerator.AddParameterInt32("extendedSettings", key.ExtendedSettings);
                sqlCommandGenerator.AddParameterInt32("timeEnabled", key.GetTimeEnabled());
                sqlCommandGenerator.AddParameterInt32("timeDisabled", key.GetTimeDisabled());
                sqlCommandGenerator.AddParameterInt32("colorScheme", key.ColorScheme);
                sqlCommandGenerator.AddParameterInt32("debitPermPauseMs", key.DebitPermPauseMs);
                rows = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return rows;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int rows = -1;
            Key key = (Key)smartProduct;
            using (SQLiteCommand sqlite_cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Fourteen columns, with priceGroup in place of price and no subCredit. Each :name
                // needs a Parameters.Add of the same name below.
                sqlite_cmd.CommandText = "INSERT INTO Keys (type, parentId, sequenceNumber, description, articleId, pieces, priceGroup, amount, automode, extendedSettings, timeEnabled, timeDisabled, colorScheme, debitPermPauseMs) VALUES (:type, :parentId, :sequenceNumber, :description, :articleId, :pieces, :priceGroup, :amount, :automode, :extendedSettings, :timeEnabled, :timeDisabled, :colorScheme, :debitPermPauseMs)";

                sqlite_cmd.Parameters.Add("type", System.Data.DbType.Int32).Value = key.Type;
                sqlite_cmd.Parameters.Add("parentId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(key.ParentId);
                sqlite_cmd.Parameters.Add("sequenceNumber", System.Data.DbType.Int32).Value = key.SequenceNumber;
                sqlite_cmd.Parameters.Add("description", System.Data.DbType.String).Value = key.Get_Description();
                sqlite_cmd.Parameters.Add("articleId", System.Data.DbType.Int32).Value = key.DrinkArticle == null ? 0 : key.DrinkArticle.Id;
                sqlite_cmd.Parameters.Add("pieces", System.Data.DbType.Int32).Value = key.Pieces;
                // This is the only parameter bound as Int16, which matches how PriceGroup is read.
                sqlite_cmd.Parameters.Add("priceGroup", System.Data.DbType.Int16).Value = key.PriceGroup;
                sqlite_cmd.Parameters.Add("amount", System.Data.DbType.Int32).Value = key.Amount;
                sqlite_cmd.Parameters.Add("automode", System.Data.DbType.Int32).Value = key.CreditAutomode;
                sqlite_cmd.Parameters.Add("extendedSettings", System.Data.DbType.Int32).Value = key.ExtendedSettings;
                sqlite_cmd.Parameters.Add("timeEnabled", System.Data.DbType.Int32).Value = key.GetTimeEnabled();
                sqlite_cmd.Parameters.Add("timeDisabled", System.Data.DbType.Int32).Value = key.GetTimeDisabled();
                sqlite_cmd.Parameters.Add("colorScheme", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(key.ColorScheme);
                // Like parentId and colorScheme, debitPermPauseMs passes through GetIntOrNull.
                sqlite_cmd.Parameters.Add("debitPermPauseMs", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(key.DebitPermPauseMs);

                // The row count decides whether the key receives its ModuleNr and Id.
                rows = sqlite_cmd.ExecuteNonQuery();
                if (rows != -1)
                {
                    key.ModuleNr = smartProduct.ModuleNr;
                    // The rowid comes from the connection GetConnection returns, which must be the
                    // one the insert ran on, and it is then mapped to the id column by the
                    // inherited GetIdOfRow.
                    key.Id = GetIdOfRow(smartProduct.ModuleNr,Convert.ToInt32(this.GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr).LastInsertRowId));
                }
            }
            return rows;
        }
    }
}
