/*
 * Stores self-service remote points in the global configuration database instead of a per-module
 * database, and adds a description column. GetRemotePointConnection always returns the global
 * connection with module 0 and ignores the module number, so the inherited DeleteData and the
 * overridden update and insert all go to that one database. Objects are still created with the
 * moduleNr given by the caller, but the stored row holds no module number.
 */
using System.Data.SQLite;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory;

public class SelfserviceRemotePointFactory_62 : SelfserviceRemotePointFactory
{
    protected override SQLiteConnection GetRemotePointConnection(short modulNr)
    {
        return GetConnection(DbId.CONFIG_GLOBAL, 0);
    }

    protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
    {
        // Description is read here in addition to the base fields; the table and select text are
        // inherited from the base constructor.
        SelfserviceRemotePoint selfserviceRemotePoint = new SelfserviceRemotePoint(moduleNr)
        {
            Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
            Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION")
        };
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
            sqlCommandGenerator.AddParameterInt32("type", (int)selfserviceRemotePoint.ServiceType, usedAsWhere: false);
            sqlCommandGenerator.AddParameterString("parameters", selfserviceRemotePoint.GetParameter(), usedAsWhere: false);
            // Description is written here as well, so updates through this class keep it in step
            // with the object.
            sqlCommandGenerator.AddParameterString("description", selfserviceRemotePoint.Description, usedAsWhere: false);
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
            sQLiteCommand.CommandText = "INSERT INTO SelfserviceRemotePoints (type, parameters, description) VALUES (:type, :parameters, :description)";
            sQLiteCommand.Parameters.Add("type", System.Data.DbType.Int32).Value = selfserviceRemotePoint.ServiceType;
            sQLiteCommand.Parameters.Add("parameters", System.Data.DbType.String).Value = selfserviceRemotePoint.GetParameter();
            sQLiteCommand.Parameters.Add("description", System.Data.DbType.String).Value = selfserviceRemotePoint.Description;
            result = sQLiteCommand.ExecuteNonQuery();
            if (result != -1)
            {
                // The id is read back from the global database with module 0, the same place the
                // insert went through GetRemotePointConnection.
                selfserviceRemotePoint.Id = GetIndexOfRow(DbId.CONFIG_GLOBAL, 0, "SelfserviceRemotePoints", "id");
            }
        }
        return result;
    }
}
