/*
 * Loads, updates, inserts and deletes DrinkArticleGroups rows on the CONFIG_GLOBAL connection,
 * turning each row into a DrinkArticleGroup. The Deleteable flag is stored as an integer and
 * converted to and from bool on each path. AddData sets the generated id on the group after
 * inserting, and DeleteData removes a row by the group's own Id.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using System;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class DrinkArticleGroupsFactory : SmartFactory
    {
       public DrinkArticleGroupsFactory()
            : base()
        {
            sqlSelectText = "SELECT * FROM DrinkArticleGroups";
            // Clears the base class's FixSQLiteTaltanorConnection for this factory.
            FixSQLiteTaltanorConnection = null;
        }

        /// <summary>
        /// Builds one group from the current reader row; TYPE is cast to the enum without a range
        /// check.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            DrinkArticleGroup drinkArticleGroup = new DrinkArticleGroup();
            drinkArticleGroup.Id = GetInt32FieldValue(sQLiteDataReader, "ID");
            drinkArticleGroup.Type = (DrinkArticleGroupTypeEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE");
            drinkArticleGroup.Name = GetStringFieldValue(sQLiteDataReader, "NAME");
            drinkArticleGroup.Number = GetInt32FieldValue(sQLiteDataReader, "NUMBER");
            // Convert.ToBoolean turns any non-zero DELETEABLE value into true, so 0 gives false
            // and 1 or 2 give true.
            drinkArticleGroup.Deleteable = Convert.ToBoolean(GetInt32FieldValue(sQLiteDataReader, "DELETEABLE"));
            return drinkArticleGroup;
        }

        /// <summary>
        /// The row is found through dbKey.Key1, and type, name, number and deleteable are all
        /// rewritten from the group object.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int retVal = -1; // no success
            DrinkArticleGroup drinkArticleGroup = (DrinkArticleGroup)smartProduct;

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(connectionCommand, "DrinkArticleGroups", false);
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("type", (int)drinkArticleGroup.Type, false);
                sqlCommandGenerator.AddParameterString("name", drinkArticleGroup.Name, false);
                sqlCommandGenerator.AddParameterInt32("number", drinkArticleGroup.Number, false);
                // Convert.ToInt32 stores the flag as 1 for true and 0 for false, the form that
                // loading reads back.
                sqlCommandGenerator.AddParameterInt32("deleteable", Convert.ToInt32(drinkArticleGroup.Deleteable), false);
                retVal = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return retVal;
        }

        /// <summary>
        /// The database assigns the id; it is copied onto the group only when the insert does not
        /// return -1.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int retVal = -1; // no success
            DrinkArticleGroup drinkArticleGroup = (DrinkArticleGroup)smartProduct;

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                connectionCommand.CommandText = @"INSERT INTO DrinkArticleGroups (type, name, number, deleteable) VALUES " +
                                                                           "(:type, :name, :number, :deleteable)";

                connectionCommand.Parameters.Add("type", System.Data.DbType.Int32).Value = drinkArticleGroup.Type;
                connectionCommand.Parameters.Add("name", System.Data.DbType.String).Value = drinkArticleGroup.Name;
                connectionCommand.Parameters.Add("number", System.Data.DbType.Int32).Value = drinkArticleGroup.Number;
                // The bool is bound directly under DbType.Int32, while UpdateData converts it with
                // Convert.ToInt32 first.
                connectionCommand.Parameters.Add("deleteable", System.Data.DbType.Int32).Value = drinkArticleGroup.Deleteable;

                retVal = connectionCommand.ExecuteNonQuery();
                if (retVal != -1)
                {
                    drinkArticleGroup.Id = GetIndexOfRow(DbId.CONFIG_GLOBAL, smartProduct.ModuleNr, "DrinkArticleGroups", "id");
                }
            }
            return retVal;
        }

        /// <summary>
        /// Deletes by drinkArticleGroup.Id rather than by a DBKey, so the group must carry the id
        /// it got on load or insert; 0 rows affected means no such id existed.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int retVal = -1; // no success
            DrinkArticleGroup drinkArticleGroup = (DrinkArticleGroup)smartProduct;

            using (SQLiteCommand connectionCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                connectionCommand.CommandText = "DELETE FROM DrinkArticleGroups WHERE id=:id";

                connectionCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = drinkArticleGroup.Id;

                retVal = connectionCommand.ExecuteNonQuery();
            }
            return retVal;
        }
    }
}
