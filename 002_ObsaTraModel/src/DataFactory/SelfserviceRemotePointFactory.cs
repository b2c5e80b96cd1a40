/*
 * Loads and saves self-service remote points, each stored as an integer type plus a parameter
 * string. Every command gets its connection from the virtual GetRemotePointConnection, which here
 * opens the configuration database of the product's module; a subclass can override that one
 * method to move all three commands to another database. NewSmartProduct tags each object with the
 * module it was read for and lets ChangeServiceType apply the type and parameters together.
 * AddData reads the generated id back from the same module database.
 */
using System;
using System.Data.SQLite;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory;

public class SelfserviceRemotePointFactory : SmartFactory
{
    public SelfserviceRemotePointFactory()
    {
        sqlTableName = "SelfserviceRemotePoints";
        sqlSelectText = "SELECT * FROM SelfserviceRemotePoints";
    }

    /// <summary>
    /// Update, add and delete all call this method, so overriding it changes where every write
    /// goes, and the inherited DeleteData follows it too.
    /// </summary>
    protected virtual SQLiteConnection GetRemotePointConnection(short modulNr)
    {
        return GetConnection(DbId.CONFIG_MODULE, modulNr);
    }

    protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
    {
        SelfserviceRemotePoint selfserviceRemotePoint = new SelfserviceRemotePoint(moduleNr)
        {
            Id = GetInt32FieldValue(sQLiteDataReader, "ID")
        };
        // The stored integer is cast straight to the enum, so a value with no matching member is
        // kept as a number, not rejected.
        SelfserviceRemotePointEnum serviceTyp = (SelfserviceRemotePointEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE");
        selfserviceRemotePoint.ChangeServiceType(serviceTyp, GetStringFieldValue(sQLiteDataReader, "PARAMETERS"));
        return selfserviceRemotePoint;
    }

    internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
    {
        int result = -1;
        SelfserviceRemotePoint selfserviceRemotePoint = (SelfserviceRemotePoint)smartProduct;
        using (SQLiteCommand value = new SQLiteCommand(GetRemotePointConnection(smartProduct.ModuleNr)))
        {
            SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(value, "SelfserviceRemotePoints", false);
            sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, usedAsWhere: true);
            // The type is written as its integer value, matching the cast used on read.
            sqlCommandGenerator.AddParameterInt32("type", (int)selfserviceRemotePoint.ServiceType, usedAsWhere: false);
            sqlCommandGenerator.AddParameterString("parameters", selfserviceRemotePoint.GetParameter(), usedAsWhere: false);
            result = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
        }
        return result;
    }

    internal override int AddData(SmartProduct smartProduct)
    {
        int result = -1;
        SelfserviceRemotePoint selfserviceRemotePoint = (SelfserviceRemotePoint)smartProduct;
        using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetRemotePointConnection(smartProduct.ModuleNr)))
        {
            sQLiteCommand.CommandText = "INSERT INTO SelfserviceRemotePoints (type, parameters) VALUES (:type, :parameters)";
            // Here the enum value itself is assigned to an Int32 parameter, while UpdateData casts
            // it to int first.
            sQLiteCommand.Parameters.Add("type", System.Data.DbType.Int32).Value = selfserviceRemotePoint.ServiceType;
            sQLiteCommand.Parameters.Add("parameters", System.Data.DbType.String).Value = selfserviceRemotePoint.GetParameter();
            result = sQLiteCommand.ExecuteNonQuery();
            if (result != -1)
            {
                // The new id is looked up in the module database for the product's ModuleNr, the
                // same one the insert used.
                selfserviceRemotePoint.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "SelfserviceRemotePoints", "id");
            }
        }
        return result;
    }

    internal override int DeleteData(SmartProduct smartProduct)
    {
        int result = -1;
        SelfserviceRemotePoint selfserviceRemotePoint = (SelfserviceRemotePoint)smartProduct;
        using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetRemotePointConnection(smartProduct.ModuleNr)))
        {
            sQLiteCommand.CommandText = "DELETE FROM SelfserviceRemotePoints WHERE id=:id";
            sQLiteCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = selfserviceRemotePoint.Id;
            result = sQLiteCommand.ExecuteNonQuery();
        }
        return result;
    }
}
