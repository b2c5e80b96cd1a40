/*
 * Maps rows of the HappyHours table in the global configuration database to HappyHour objects and
 * writes them back. The select reads SQLite's implicit rowid next to every column, so
 * NewSmartProduct can give each object its RowID; UpdateData and DeleteData then find the row by
 * that value. UpdateData takes the row to change from the DBKey, while DeleteData uses the RowID
 * stored on the object, which AddData sets after an insert.
 */
using System;
using System.Data.SQLite;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory;

public class HappyHourFactory : SmartFactory
{
    public HappyHourFactory()
    {
        sqlTableName = "HappyHours";
        // The rowid is selected by name because "*" alone does not return it, and RowID is read
        // from the ROWID field below.
        sqlSelectText = "SELECT rowid, * FROM HappyHours";
    }

    protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
    {
        HappyHour happyHour = new HappyHour
        {
            RowID = GetInt32FieldValue(sQLiteDataReader, "ROWID"),
            PriceGroup = GetInt32FieldValue(sQLiteDataReader, "PRICEGROUP"),
            TimeStart = GetInt32FieldValue(sQLiteDataReader, "TIMESTART")
        };
        // Only the id is read from the row; a new UserGroup is built around it rather than being
        // looked up.
        UserGroup userGroup = new UserGroup(GetInt32FieldValue(sQLiteDataReader, "USERGROUPID"));
        happyHour.SetUserGroup(userGroup);
        return happyHour;
    }

    internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
    {
        int result = -1;
        HappyHour happyHour = (HappyHour)smartProduct;
        using (SQLiteCommand value = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
        {
            SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(value, sqlTableName, false);
            sqlCommandGenerator.AddParameterInt32("rowid", dbKey.Key1.KeyInt32, usedAsWhere: true);
            // A missing user group is written as a null parameter, so an update clears userGroupId
            // instead of failing.
            if (happyHour.UserGroup == null)
            {
                sqlCommandGenerator.AddParameterInt32("userGroupId", null, usedAsWhere: false);
            }
            else
            {
                sqlCommandGenerator.AddParameterInt32("userGroupId", happyHour.UserGroup.Id, usedAsWhere: false);
            }
            sqlCommandGenerator.AddParameterInt32("priceGroup", happyHour.PriceGroup, usedAsWhere: false);
            sqlCommandGenerator.AddParameterInt32("timeStart", happyHour.TimeStart, usedAsWhere: false);
            result = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
        }
        return result;
    }

    internal override int AddData(SmartProduct smartProduct)
    {
        int result = -1;
        HappyHour happyHour = (HappyHour)smartProduct;
        using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
        {
            // rowid is left out of the insert; SQLite assigns it, and it is read back below.
            sQLiteCommand.CommandText = "INSERT INTO HappyHours (userGroupId, priceGroup, timeStart) VALUES (:userGroupId, :priceGroup, :timeStart)";
            sQLiteCommand.Parameters.Add("userGroupId", System.Data.DbType.Int32).Value = happyHour.UserGroup.Id;
            sQLiteCommand.Parameters.Add("priceGroup", System.Data.DbType.Int32).Value = happyHour.PriceGroup;
            sQLiteCommand.Parameters.Add("timeStart", System.Data.DbType.Int32).Value = happyHour.TimeStart;
            result = sQLiteCommand.ExecuteNonQuery();
            if (result != -1)
            {
                // LastInsertRowId is a 64-bit value on the shared connection and is cast to int
                // here; it is read only when the result is not -1.
                happyHour.RowID = (int)GetConnection(DbId.CONFIG_GLOBAL).LastInsertRowId;
            }
        }
        return result;
    }

    internal override int DeleteData(SmartProduct smartProduct)
    {
        int result = -1;
        HappyHour happyHour = (HappyHour)smartProduct;
        using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
        {
            sQLiteCommand.CommandText = "DELETE FROM " + sqlTableName + " WHERE rowid=:rowid";
            sQLiteCommand.Parameters.Add("rowid", System.Data.DbType.Int32).Value = happyHour.RowID;
            result = sQLiteCommand.ExecuteNonQuery();
        }
        return result;
    }
}
