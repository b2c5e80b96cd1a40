/*
 * Maps rows of the ScaleDoorUsers table, which pairs a scale door id with a user id, to
 * ScaleDoorUser objects. It writes them back with insert, update and delete commands on the
 * CONFIG_MODULE connection of the object's module. Rows are identified by SQLite's rowid rather
 * than an id column. The select therefore names rowid explicitly, and each object keeps it in
 * RowID for later updates and deletes.
 */
using System.Data;
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory;

/// <summary>
/// Factorie zum Verwalten von ScaleDoorUser-Verbindungen.
/// </summary>
public class ScaleDoorUserFactory : SmartFactory
{
    public ScaleDoorUserFactory()
    {
        sqlTableName = "ScaleDoorUsers";
        // A plain * does not return SQLite's implicit rowid, so it is listed first to make the
        // ROWID field readable in NewSmartProduct.
        sqlSelectText = "SELECT rowid, * FROM ScaleDoorUsers";
    }

    protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
    {
        ScaleDoorUser scaleDoorUser = new(moduleNr)
        {
            RowID = GetInt32FieldValue(sQLiteDataReader, "ROWID")
        };
        // User and ScaleDoor are built from their ids alone; none of their other fields are loaded
        // here.
        scaleDoorUser.SetUser(new User(GetInt32FieldValue(sQLiteDataReader, "USERID")));
        scaleDoorUser.SetScaleDoor(new ScaleDoor(moduleNr, GetInt32FieldValue(sQLiteDataReader, "SCALEDOORID")));
        return scaleDoorUser;
    }

    internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
    {
        int rowsAffected = -1;
        ScaleDoorUser scaleDoorUser = (ScaleDoorUser)smartProduct;
        using (var command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
        {
            SqlCommandGenerator gen = new SqlCommandGenerator(command, "ScaleDoorUsers");
            // The row is addressed by the rowid taken from dbKey, the only parameter flagged true;
            // door and user ids are the values written.
            gen.AddParameterInt32("rowid", dbKey.Key1.KeyInt32    , true);
            gen.AddParameterInt32("scaleDoorId", scaleDoorUser.ScaleDoor.Id, false);
            gen.AddParameterInt32("userId", scaleDoorUser.User.Id, false);
            rowsAffected = gen.GetUpdateCommand().ExecuteNonQuery();
        }
        return rowsAffected;
    }

    internal override int AddData(SmartProduct smartProduct)
    {
        int rowsAffected = -1;
        ScaleDoorUser scaleDoorUser = (ScaleDoorUser)smartProduct;
        using (var command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
        {
            command.CommandText =
                "INSERT INTO ScaleDoorUsers (scaleDoorId, userId) VALUES (:scaleDoorId, :userId)";
            command.Parameters.Add("scaleDoorId", DbType.Int32).Value = scaleDoorUser.ScaleDoor.Id;
            command.Parameters.Add("userId", DbType.Int32).Value = scaleDoorUser.User.Id;
            rowsAffected = command.ExecuteNonQuery();
            if (rowsAffected != -1) 
            {
                // The new rowid is read from a second GetConnection call, so it matches this
                // insert only if that call returns the connection that ran it.
                scaleDoorUser.RowID = (int)GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr).LastInsertRowId;
            }
        }
        return rowsAffected;
    }

    internal override int DeleteData(SmartProduct smartProduct)
    {
        int rowsAffected = -1;
        ScaleDoorUser scaleDoorUser = (ScaleDoorUser)smartProduct;
        using (var command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
        {
            command.CommandText = $"DELETE FROM ScaleDoorUsers WHERE rowid=:rowid";
            command.Parameters.Add("rowid", DbType.Int32).Value = scaleDoorUser.RowID;
            rowsAffected = command.ExecuteNonQuery();
        }
        return rowsAffected;
    }
}
