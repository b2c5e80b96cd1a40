/*
 * Maps Keys rows for a table layout that, unlike the one KeyFactory reads, stores AUTOMODE as an
 * integer and has an extra DEBITPERMPAUSEMS column. It overrides reading, updating and inserting.
 * The table name, the select text, GetIdOfRow and DeleteData come from KeyFactory unchanged. The
 * insert still ends by turning the new rowid into the key's id through the inherited GetIdOfRow.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Because it derives from KeyFactory, the implicit base constructor call supplies the Keys
    /// table name and the SELECT * query.
    /// </summary>
    public class KeyFactory_49:KeyFactory
    {
        /// <summary>
        /// Left empty: KeyFactory's constructor runs first and sets sqlTableName and sqlSelectText.
        /// </summary>
        public KeyFactory_49()
        {
        }

        /// <summary>
        /// Maps the reader's current row the same way KeyFactory does, except for AUTOMODE and the
        /// added DEBITPERMPAUSEMS.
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
            double price = GetDoubleFieldValue(sQLiteDataReader, "PRICE");
            // As in the base class, double.MinValue from GetDoubleFieldValue becomes int.MinValue
            // instead of being converted to cents.
            if (price == double.MinValue)
            {
                key.Price_Obsolte = int.MinValue;
            }
            else
            {
                key.Price_Obsolte = Util.EuroToCent(price);
            }            
            key.Amount = GetInt32FieldValue(sQLiteDataReader, "AMOUNT");

            // AUTOMODE is read as an integer and cast straight to CreditAutomodeEnum, so any
            // stored value reaches the enum, not only 0 and 1.
            key.CreditAutomode = (CreditAutomodeEnum)GetInt32FieldValue(sQLiteDataReader, "AUTOMODE");
            key.SubCredit_Obsolete = GetBooleanFieldValue(sQLiteDataReader, "SUBCREDIT");
            key.ExtendedSettings = GetInt32FieldValue(sQLiteDataReader, "EXTENDEDSETTINGS");
            key.SetTimeEnabled(GetInt32FieldValue(sQLiteDataReader, "TIMEENABLED"));
            key.SetTimeDisabled(GetInt32FieldValue(sQLiteDataReader, "TIMEDISABLED"));

            key.ColorScheme = GetInt32FieldValue(sQLiteDataReader, "COLORSCHEME", 0);

            // The DrinkArticle is created by DBUtilities.CreateSmartProduct from this module and
            // ARTICLEID.
            key.SetDrinkArticle((DrinkArticle)DBUtilities.CreateSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ARTICLEID")), typeof(DrinkArticle)));

            // DEBITPERMPAUSEMS is read last, after the article, and with no explicit default.
            key.DebitPermPauseMs = GetInt32FieldValue(sQLiteDataReader, "DEBITPERMPAUSEMS");
            return key;
        }

        /// <summary>
        /// Same update as KeyFactory.UpdateData, but automode is written as the enum's integer
        /// value and debitPermPauseMs is added. The id again comes from dbKey.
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
                // A null article is written as articleId 0. The ERROR entries are logged only when
                // SequenceNumber differs from StartKeySequnce, and the update continues either
                // way.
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
                // The price comes from GetPrice, converted with Util.CentToEuro and cast to
                // double? for the generator.
                sqlCommandGenerator.AddParameterDouble("price", (double?)Util.CentToEuro(key.GetPrice()));
                sqlCommandGenerator.AddParameterInt32("amount", key.Amount);
                // Writing the integer keeps the round trip with the integer read in
                // NewSmartProduct: a CreditAutomode whose value is 2 is stored as 2, where
                // KeyFactory would store true.
                sqlCommandGenerator.AddParameterInt32("automode", (int)key.CreditAutomode);
                sqlCommandGenerator.AddParameterBoolean("subCredit", key.SubCredit_Obsolete);
                sqlCommandGenerator.AddParameterInt32("extendedSettings", key.ExtendedSettings);
                sqlCommandGenerator.AddParameterInt32("timeEnabled", key.GetTimeEnabled());
                sqlCommandGenerator.AddParameterInt32("timeDisabled", key.GetTimeDisabled());
                sqlCommandGenerator.AddParameterInt32("colorScheme", key.ColorScheme);
                // debitPermPauseMs is written unchanged here, but AddData passes it through
                // GetIntOrNull.
                sqlCommandGenerator.AddParameterInt32("debitPermPauseMs", key.DebitPermPauseMs);
                rows = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return rows;
        }

        /// <summary>
        /// Insert for this schema. The column list and parameter names must match one to one,
        /// because SQLite binds the named :parameters to them. As in UpdateData, a null DrinkArticle
        /// is written as articleId 0.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int rows = -1;
            Key key = (Key)smartProduct;
            using (SQLiteCommand sqlite_cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sqlite_cmd.CommandText = "INSERT INTO Keys (type, parentId, sequenceNumber, description, articleId, pieces, price, amount, automode, subCredit, extendedSettings, timeEnabled, timeDisabled, colorScheme, debitPermPauseMs) VALUES (:type, :parentId, :sequenceNumber, :description, :articleId, :pieces, :price, :amount, :automode, :subCredit, :extendedSettings, :timeEnabled, :timeDisabled, :colorScheme, :debitPermPauseMs)";

                sqlite_cmd.Parameters.Add("type", System.Data.DbType.Int32).Value = key.Type;
                sqlite_cmd.Parameters.Add("parentId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(key.ParentId);
                sqlite_cmd.Parameters.Add("sequenceNumber", System.Data.DbType.Int32).Value = key.SequenceNumber;
                sqlite_cmd.Parameters.Add("description", System.Data.DbType.String).Value = key.Get_Description();
                sqlite_cmd.Parameters.Add("articleId", System.Data.DbType.Int32).Value = key.DrinkArticle == null ? 0 : key.DrinkArticle.Id;
                sqlite_cmd.Parameters.Add("pieces", System.Data.DbType.Int32).Value = key.Pieces;
                sqlite_cmd.Parameters.Add("price", System.Data.DbType.Double).Value = Util.CentToEuro(key.GetPrice());
                sqlite_cmd.Parameters.Add("amount", System.Data.DbType.Int32).Value = key.Amount;
                // The enum value itself is assigned to a parameter declared as Int32.
                sqlite_cmd.Parameters.Add("automode", System.Data.DbType.Int32).Value = key.CreditAutomode;
                sqlite_cmd.Parameters.Add("subCredit", System.Data.DbType.Boolean).Value = key.SubCredit_Obsolete;
                sqlite_cmd.Parameters.Add("extendedSettings", System.Data.DbType.Int32).Value = key.ExtendedSettings;
                sqlite_cmd.Parameters.Add("timeEnabled", System.Data.DbType.Int32).Value = key.GetTimeEnabled();
                sqlite_cmd.Parameters.Add("timeDisabled", System.Data.DbType.Int32).Value = key.GetTimeDisabled();
                sqlite_cmd.Parameters.Add("colorScheme", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(key.ColorScheme);
                // debitPermPauseMs passes through GetIntOrNull, as parentId and colorScheme do.
                sqlite_cmd.Parameters.Add("debitPermPauseMs", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(key.DebitPermPauseMs);

                // The returned row count decides whether the key receives its ModuleNr and Id.
                rows = sqlite_cmd.ExecuteNonQuery();
                if (rows != -1)
                {
                    key.ModuleNr = smartProduct.ModuleNr;
                    // SQLite tracks the last inserted rowid per connection, so the rowid is this
                    // insert's only if GetConnection returns the same connection. GetIdOfRow then
                    // maps that rowid to the id column.
                    key.Id = GetIdOfRow(smartProduct.ModuleNr,Convert.ToInt32(this.GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr).LastInsertRowId));
                }
            }
            return rows;
        }        
    }
}
