/*
 * User mapping for a Users table without a billingGroup column. It reads and writes the same
 * columns as UserFactory minus billingGroup, and keeps BillingGroup at 0 on every loaded user.
 * DeleteData is not overridden, so deletes still go through UserFactory by id on the global
 * database.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    // ReSharper disable once UnusedType.Global
    public class UserFactory_51 : UserFactory
    {
        public UserFactory_51()
        {
            // The base UserFactory constructor runs first and sets the same query, so this
            // assignment leaves sqlSelectText unchanged.
            sqlSelectText = "SELECT * FROM Users";
        }

        /// <summary>
        /// Reading BILLINGGROUP through GetInt32FieldValue is avoided entirely because the column
        /// is absent in this schema.
        /// </summary>
        protected override SmartProduct? NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            var drinkArticle = new User
            {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                CustomName = GetStringFieldValue(sQLiteDataReader, "CUSTOMNAME"),
                Team = GetInt32FieldValue(sQLiteDataReader, "TEAM"),
                Deletable = GetInt32FieldValue(sQLiteDataReader, "DELETABLE")
            };
            drinkArticle.SetUserGroup(new UserGroup(GetInt32FieldValue(sQLiteDataReader, "USERGROUPID")));
            drinkArticle.BillingGroup = 0; // default value, because BillingGroup is not part of the database V51
            return drinkArticle;
        }

        /// <summary>
        /// Same update path as UserFactory, except billingGroup is never sent, so a BillingGroup
        /// changed in memory is not stored.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int rowCount = -1;
            var smartObject = (User)smartProduct;

            using (var sqLiteConnection = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
            {
                var sqlCommandGenerator = new SqlCommandGenerator(sqLiteConnection, "Users", false);

                // The row is still located by the key from dbKey, and the object's Id is also sent
                // as a column value below.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);

                sqlCommandGenerator.AddParameterInt32("id", smartObject.Id);
                sqlCommandGenerator.AddParameterString("customName", smartObject.CustomName);
                sqlCommandGenerator.AddParameterInt32("userGroupId", smartObject.UserGroup.Id);
                sqlCommandGenerator.AddParameterInt32("team", smartObject.Team);
                sqlCommandGenerator.AddParameterInt32("deletable", smartObject.Deletable);

                DbCommand dbCommand = sqlCommandGenerator.GetUpdateCommand();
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
                // Five columns are inserted, and the caller-chosen Id must already be unique
                // because nothing is read back afterwards.
                sqLiteCommand.CommandText =
                        "INSERT INTO Users (id, customName, userGroupId, team, deletable) VALUES (:id, :customName, :userGroupId, :team, :deletable)";
                sqLiteCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = smartObject.Id;
                sqLiteCommand.Parameters.Add("customName", System.Data.DbType.String).Value = smartObject.CustomName;
                sqLiteCommand.Parameters.Add("userGroupId", System.Data.DbType.Int32).Value = smartObject.UserGroup.Id;
                sqLiteCommand.Parameters.Add("team", System.Data.DbType.Int32).Value = smartObject.Team;
                sqLiteCommand.Parameters.Add("deletable", System.Data.DbType.Int32).Value = smartObject.Deletable;

                rowCount = sqLiteCommand.ExecuteNonQuery();
            }
            return rowCount;
        }
    }
}
