/*
 * Maps the Users table of the global configuration database to User objects and back, including
 * the billingGroup column. Unlike the module factories, every write uses the CONFIG_GLOBAL
 * connection without a module number. Ids are supplied by the caller on insert, not generated.
 * Schema variants derive from this class and override the mapping and write methods. They inherit
 * whatever they leave out, such as DeleteData.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    // ReSharper disable once UnusedType.Global
    public class UserFactory : SmartFactory
    {
        public UserFactory()
        {
            // Only sqlSelectText is set here; the derived schema variants assign the same query
            // again in their own constructors.
            sqlSelectText = "SELECT * FROM Users";
        }

        protected override SmartProduct? NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // Each scalar column maps directly to a property; DELETABLE is kept as an Int32, not
            // converted to a boolean.
            var drinkArticle = new User
            {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                CustomName = GetStringFieldValue(sQLiteDataReader, "CUSTOMNAME"),
                Team = GetInt32FieldValue(sQLiteDataReader, "TEAM"),
                Deletable = GetInt32FieldValue(sQLiteDataReader, "DELETABLE"),
                BillingGroup = GetInt32FieldValue(sQLiteDataReader, "BILLINGGROUP")
            };
            // The user group is attached as a UserGroup built from USERGROUPID alone, so only its
            // id is known at this point.
            drinkArticle.SetUserGroup(new UserGroup(GetInt32FieldValue(sQLiteDataReader, "USERGROUPID")));
            return drinkArticle;
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            DbCommand dbCommand;

            int rowCount = -1;
            var smartObject = (User)smartProduct;

            // Users live in the global configuration database, so no module number is passed to
            // GetConnection.
            using (var sqLiteConnection = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
            {
                var sqlCommandGenerator = new SqlCommandGenerator(sqLiteConnection, "Users", false);

                // The row is located by the id held in dbKey, while the next line also writes the
                // object's own Id as a column value, so an update can carry a user to a different
                // id.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);

                sqlCommandGenerator.AddParameterInt32("id", smartObject.Id);
                sqlCommandGenerator.AddParameterString("customName", smartObject.CustomName);
                sqlCommandGenerator.AddParameterInt32("userGroupId", smartObject.UserGroup.Id);
                sqlCommandGenerator.AddParameterInt32("team", smartObject.Team);
                sqlCommandGenerator.AddParameterInt32("deletable", smartObject.Deletable);
                sqlCommandGenerator.AddParameterInt32("billingGroup", smartObject.BillingGroup);

                dbCommand = sqlCommandGenerator.GetUpdateCommand();
                rowCount = dbCommand.ExecuteNonQuery();
            }

            return rowCount;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int rowCount = -1;
            var smartObject = (User)smartProduct;

            using (var sqLiteCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // id is written explicitly, so the caller must have chosen a unique Id before
                // calling AddData; there is no read-back of a generated key.
                sqLiteCommand.CommandText =
                        "INSERT INTO Users (id, customName, userGroupId, team, deletable, billingGroup) VALUES (:id, :customName, :userGroupId, :team, :deletable, :billingGroup)";
                sqLiteCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = smartObject.Id;
                // CustomName is bound as a String parameter; the other five values are Int32.
                sqLiteCommand.Parameters.Add("customName", System.Data.DbType.String).Value = smartObject.CustomName;
                sqLiteCommand.Parameters.Add("userGroupId", System.Data.DbType.Int32).Value = smartObject.UserGroup.Id;
                sqLiteCommand.Parameters.Add("team", System.Data.DbType.Int32).Value = smartObject.Team;
                sqLiteCommand.Parameters.Add("deletable", System.Data.DbType.Int32).Value = smartObject.Deletable;
                sqLiteCommand.Parameters.Add("billingGroup", System.Data.DbType.Int32).Value = smartObject.BillingGroup;

                rowCount = sqLiteCommand.ExecuteNonQuery();
            }
            return rowCount;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int rowCount = -1;
            var smartObject = (User)smartProduct;

            using (var sqLiteCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // Deleting by Id removes every Users row with that id; if none matches, 0 is
                // returned.
                sqLiteCommand.CommandText =
                        "DELETE FROM Users WHERE id=:id";
                sqLiteCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = smartObject.Id;

                rowCount = sqLiteCommand.ExecuteNonQuery();
            }
            return rowCount;
        }
    }
}
