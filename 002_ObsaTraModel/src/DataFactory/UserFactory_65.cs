/*
 * User mapping for a Users table that has a priceGroup column but no billingGroup column. It
 * mirrors UserFactory_51, and additionally reads, updates and inserts PriceGroup, while
 * BillingGroup stays fixed at 0 on every loaded user. DeleteData is inherited from UserFactory, so
 * deletion still removes by id through the global configuration database.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    // ReSharper disable once UnusedType.Global
    public class UserFactory_65 : UserFactory
    {
        public UserFactory_65()
        {
            // Repeats the query the base UserFactory constructor has already set.
            sqlSelectText = "SELECT * FROM Users";
        }

        protected override SmartProduct? NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // The initializer fills the four columns shared with earlier schemas; PRICEGROUP is
            // read afterwards.
            var drinkArticle = new User
            {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                CustomName = GetStringFieldValue(sQLiteDataReader, "CUSTOMNAME"),
                Team = GetInt32FieldValue(sQLiteDataReader, "TEAM"),
                Deletable = GetInt32FieldValue(sQLiteDataReader, "DELETABLE")
            };
            drinkArticle.SetUserGroup(new UserGroup(GetInt32FieldValue(sQLiteDataReader, "USERGROUPID")));
            drinkArticle.BillingGroup = 0; // default value, because BillingGroup is not part of the database V51
            // PRICEGROUP is read as an Int32, and BillingGroup is set to 0 just before it, so
            // loaded users never carry a billing group here.
            drinkArticle.PriceGroup = GetInt32FieldValue(sQLiteDataReader, "PRICEGROUP");
            return drinkArticle;
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int rowCount = -1;
            var smartObject = (User)smartProduct;

            // Users are in the global database, so the connection is chosen without a module
            // number.
            using (var sqLiteConnection = new SQLiteCommand(this.GetConnection(DbId.CONFIG_GLOBAL)))
            {
                var sqlCommandGenerator = new SqlCommandGenerator(sqLiteConnection, "Users", false);

                // The key value from dbKey selects the row, while the object's Id is also written
                // back as a column.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);

                sqlCommandGenerator.AddParameterInt32("id", smartObject.Id);
                sqlCommandGenerator.AddParameterString("customName", smartObject.CustomName);
                sqlCommandGenerator.AddParameterInt32("userGroupId", smartObject.UserGroup.Id);
                sqlCommandGenerator.AddParameterInt32("team", smartObject.Team);
                sqlCommandGenerator.AddParameterInt32("deletable", smartObject.Deletable);
                // priceGroup is the one value this update adds over UserFactory_51; billingGroup
                // is still not written.
                sqlCommandGenerator.AddParameterInt32("priceGroup", smartObject.PriceGroup);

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
                // The column list places priceGroup before deletable while the parameters are
                // added in the other order; binding is by name, so the order of the Add calls has
                // no effect.
                sqLiteCommand.CommandText =
                        "INSERT INTO Users (id, customName, userGroupId, team, priceGroup, deletable) VALUES (:id, :customName, :userGroupId, :team, :priceGroup, :deletable)";
                sqLiteCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = smartObject.Id;
                sqLiteCommand.Parameters.Add("customName", System.Data.DbType.String).Value = smartObject.CustomName;
                sqLiteCommand.Parameters.Add("userGroupId", System.Data.DbType.Int32).Value = smartObject.UserGroup.Id;
                sqLiteCommand.Parameters.Add("team", System.Data.DbType.Int32).Value = smartObject.Team;
                sqLiteCommand.Parameters.Add("deletable", System.Data.DbType.Int32).Value = smartObject.Deletable;
                sqLiteCommand.Parameters.Add("priceGroup", System.Data.DbType.Int32).Value = smartObject.PriceGroup;

                rowCount = sqLiteCommand.ExecuteNonQuery();
            }
            return rowCount;
        }
    }
}
