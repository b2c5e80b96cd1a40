/*
 * Maps rows of the Keys table in a per-module SQLite configuration database to Key objects and
 * back. NewSmartProduct builds one Key from the reader's current row and attaches a DrinkArticle
 * that DBUtilities creates from the row's ARTICLEID. UpdateData, AddData and DeleteData each open
 * a command on the CONFIG_MODULE connection for the key's ModuleNr and return the row count from
 * ExecuteNonQuery. After inserting, AddData calls GetIdOfRow to turn SQLite's last inserted rowid
 * into the value of the row's id column.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Base factory for the Keys table. KeyFactory_49 and KeyFactory_65 derive from it, override
    /// row mapping, update and insert, and inherit GetIdOfRow and DeleteData unchanged.
    /// </summary>
    public class KeyFactory : SmartFactory
    {
        /// <summary>
        /// Sets the inherited table name and select statement. The empty constructors of the
        /// derived factories call this one implicitly, so they use the same table and query.
        /// </summary>
        public KeyFactory()
        {
            sqlTableName = "Keys";
            sqlSelectText = "SELECT * FROM Keys";
        }

        /// <summary>
        /// Reads each column by its upper-case name from the reader's current row, so the caller
        /// must already have called Read on the reader.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // The ID column and moduleNr together form the key passed to the Key constructor.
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
            // A double.MinValue result from GetDoubleFieldValue is kept as a sentinel and becomes
            // int.MinValue, instead of being passed to Util.EuroToCent.
            if (price == double.MinValue)
            {
                key.Price_Obsolte = int.MinValue;
            }
            else
            {
                key.Price_Obsolte = Util.EuroToCent(price);
            }
            key.Amount = GetInt32FieldValue(sQLiteDataReader, "AMOUNT");

            // AUTOMODE is read as a boolean and converted to 1 or 0 before the cast, so only the
            // enum values 0 and 1 can come from this column.
            key.CreditAutomode = (CreditAutomodeEnum)Convert.ToInt32(GetBooleanFieldValue(sQLiteDataReader, "AUTOMODE"));
            key.SubCredit_Obsolete = GetBooleanFieldValue(sQLiteDataReader, "SUBCREDIT");
            key.ExtendedSettings = GetInt32FieldValue(sQLiteDataReader, "EXTENDEDSETTINGS");
            key.SetTimeEnabled(GetInt32FieldValue(sQLiteDataReader, "TIMEENABLED"));
            key.SetTimeDisabled(GetInt32FieldValue(sQLiteDataReader, "TIMEDISABLED"));

            // COLORSCHEME is the only integer column read here with an explicit default, which is
            // 0.
            key.ColorScheme = GetInt32FieldValue(sQLiteDataReader, "COLORSCHEME", 0);

            // The article is built by DBUtilities.CreateSmartProduct from a DBKey of this module
            // and ARTICLEID, then cast to DrinkArticle.
            key.SetDrinkArticle((DrinkArticle)DBUtilities.CreateSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ARTICLEID")), typeof(DrinkArticle)));
            return key;
        }

        /// <summary>
        /// Adds every mapped column to SqlCommandGenerator and executes the update it generates.
        /// The id value comes from the dbKey argument, not from key.Id, and it is the only
        /// parameter added with the extra true argument.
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
                // A missing article is still saved, as articleId 0. The three ERROR entries, the
                // last of them the key as JSON, are logged only when SequenceNumber differs from
                // the configured StartKeySequnce, and they do not stop the update.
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
                // Price is written from GetPrice, not from the Price_Obsolte set while reading,
                // converted with Util.CentToEuro and cast to double? for the generator.
                sqlCommandGenerator.AddParameterDouble("price", (double?)Util.CentToEuro(key.GetPrice()));
                sqlCommandGenerator.AddParameterInt32("amount", key.Amount);
                // Convert.ToBoolean turns the enum's value 0 into false and any other value into
                // true, which matches the boolean read in NewSmartProduct.
                sqlCommandGenerator.AddParameterBoolean("automode", Convert.ToBoolean(key.CreditAutomode));
                sqlCommandGenerator.AddParameterBoolean("subCredit", key.SubCredit_Obsolete);
                sqlCommandGenerator.AddParameterInt32("extendedSettings", key.ExtendedSettings);
                sqlCommandGenerator.AddParameterInt32("timeEnabled", key.GetTimeEnabled());
                sqlCommandGenerator.AddParameterInt32("timeDisabled", key.GetTimeDisabled());
                sqlCommandGenerator.AddParameterInt32("colorScheme", key.ColorScheme);
                rows = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return rows;
        }

        /// <summary>
        /// Inserts a new row and then sets Id and ModuleNr on the passed key. As in UpdateData, a
        /// null DrinkArticle is written as articleId 0.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int rows = -1;
            Key key = (Key)smartProduct;
            using (SQLiteCommand sqlite_cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Each :name in the VALUES list is bound by name, so every placeholder needs a
                // Parameters.Add with the same name below.
                sqlite_cmd.CommandText = "INSERT INTO Keys (type, parentId, sequenceNumber, description, articleId, pieces, price, amount, automode, subCredit, extendedSettings, timeEnabled, timeDisabled, colorScheme) VALUES (:type, :parentId, :sequenceNumber, :description, :articleId, :pieces, :price, :amount, :automode, :subCredit, :extendedSettings, :timeEnabled, :timeDisabled, :colorScheme)";

                sqlite_cmd.Parameters.Add("type", System.Data.DbType.Int32).Value = key.Type;
                // ParentId and ColorScheme pass through DBUtilities.GetIntOrNull before they are
                // bound, while the other integers are bound as they are.
                sqlite_cmd.Parameters.Add("parentId", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(key.ParentId);
                sqlite_cmd.Parameters.Add("sequenceNumber", System.Data.DbType.Int32).Value = key.SequenceNumber;
                sqlite_cmd.Parameters.Add("description", System.Data.DbType.String).Value = key.Get_Description();
                sqlite_cmd.Parameters.Add("articleId", System.Data.DbType.Int32).Value = key.DrinkArticle == null ? 0 : key.DrinkArticle.Id;
                sqlite_cmd.Parameters.Add("pieces", System.Data.DbType.Int32).Value = key.Pieces;
                sqlite_cmd.Parameters.Add("price", System.Data.DbType.Double).Value = Util.CentToEuro(key.GetPrice());
                sqlite_cmd.Parameters.Add("amount", System.Data.DbType.Int32).Value = key.Amount;
                sqlite_cmd.Parameters.Add("automode", System.Data.DbType.Boolean).Value = key.CreditAutomode;
                sqlite_cmd.Parameters.Add("subCredit", System.Data.DbType.Boolean).Value = key.SubCredit_Obsolete;
                sqlite_cmd.Parameters.Add("extendedSettings", System.Data.DbType.Int32).Value = key.ExtendedSettings;
                sqlite_cmd.Parameters.Add("timeEnabled", System.Data.DbType.Int32).Value = key.GetTimeEnabled();
                sqlite_cmd.Parameters.Add("timeDisabled", System.Data.DbType.Int32).Value = key.GetTimeDisabled();
                sqlite_cmd.Parameters.Add("colorScheme", System.Data.DbType.Int32).Value = DBUtilities.GetIntOrNull(key.ColorScheme);

                // The row count decides whether ModuleNr and Id are set on the passed key.
                rows = sqlite_cmd.ExecuteNonQuery();
                if (rows != -1)
                {
                    key.ModuleNr = smartProduct.ModuleNr;
                    // SQLite tracks the last inserted rowid per connection, so this gives the new
                    // row only if GetConnection returns the connection the insert ran on.
                    // Convert.ToInt32 throws OverflowException for a rowid above Int32.MaxValue.
                    key.Id = GetIdOfRow(smartProduct.ModuleNr,Convert.ToInt32(this.GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr).LastInsertRowId));
                }
            }
            return rows;
        }

        /// <summary>
        /// Looks up the id column of the Keys row with the given SQLite rowid in this module's
        /// database. It returns int.MinValue when no row matches, and because rowid is unique at
        /// most one row is read.
        /// </summary>
        public int GetIdOfRow(short moduleNr, int rowId)
        {
            int id = int.MinValue;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, moduleNr)))
            {
                command.CommandText = "SELECT id FROM Keys WHERE rowid=:rowId";
                command.Parameters.Add("rowId", System.Data.DbType.Int32).Value = rowId;
                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    id = GetInt32FieldValue(reader, "ID");
                }
            }
            return id;
        }

        /// <summary>
        /// Deletes by key.Id rather than by a DBKey argument, and returns the affected row count,
        /// which is 0 when no row has that id.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int rows = -1;
            Key key = (Key)smartProduct;
            using (SQLiteCommand sqlite_cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sqlite_cmd.CommandText = "DELETE FROM Keys WHERE id=:id";
                sqlite_cmd.Parameters.Add("id", System.Data.DbType.Int32).Value = key.Id;
                rows = sqlite_cmd.ExecuteNonQuery();
            }

            return rows;
        }
    }
}
