/*
 * Maps rows of the LockGroups table in the global configuration database to LockGroup objects,
 * keyed by the integer lockGroupId. The id is supplied by the caller on insert rather than
 * generated, so AddData reads nothing back. UpdateData finds the row by the id in the DBKey and
 * rewrites only the name and description. DeleteData uses the id held by the object.
 */
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory;

public class LockGroupFactory : SmartFactory
{
    public LockGroupFactory()
    {
        sqlSelectText = "SELECT * FROM LockGroups";
    }

    protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
    {
        return new LockGroup
        {
            LockGroupId = GetInt32FieldValue(sQLiteDataReader, "LOCKGROUPID"),
            Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION"),
            Name = GetStringFieldValue(sQLiteDataReader, "NAME")
        };
    }

    internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
    {
        int result = -1;
        LockGroup lockGroup = (LockGroup)smartProduct;
        using (SQLiteCommand value = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
        {
            SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(value, "LockGroups", false);
            // lockGroupId is used only in the WHERE clause, so an update never changes a group's
            // id; moving a group to another id means deleting and re-adding it.
            sqlCommandGenerator.AddParameterInt32("lockGroupId", dbKey.Key1.KeyInt32, usedAsWhere: true);
            sqlCommandGenerator.AddParameterString("name", lockGroup.Name, usedAsWhere: false);
            sqlCommandGenerator.AddParameterString("description", lockGroup.Description, usedAsWhere: false);
            result = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
        }
        return result;
    }

    internal override int AddData(SmartProduct smartProduct)
    {
        int result = -1;
        LockGroup lockGroup = (LockGroup)smartProduct;
        using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
        {
            // The caller must choose a lockGroupId that is not already in use, since this insert
            // passes it explicitly.
            sQLiteCommand.CommandText = "INSERT INTO LockGroups (lockGroupId, name, description) VALUES (:lockGroupId, :name, :description)";
            sQLiteCommand.Parameters.Add("lockGroupId", System.Data.DbType.Int32).Value = lockGroup.LockGroupId;
            sQLiteCommand.Parameters.Add("name", System.Data.DbType.String).Value = lockGroup.Name;
            sQLiteCommand.Parameters.Add("description", System.Data.DbType.String).Value = lockGroup.Description;
            result = sQLiteCommand.ExecuteNonQuery();
        }
        return result;
    }

    internal override int DeleteData(SmartProduct smartProduct)
    {
        int result = -1;
        LockGroup lockGroup = (LockGroup)smartProduct;
        using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
        {
            sQLiteCommand.CommandText = "DELETE FROM LockGroups WHERE lockGroupId=:lockGroupId";
            sQLiteCommand.Parameters.Add("lockGroupId", System.Data.DbType.Int32).Value = lockGroup.LockGroupId;
            result = sQLiteCommand.ExecuteNonQuery();
        }
        return result;
    }
}
