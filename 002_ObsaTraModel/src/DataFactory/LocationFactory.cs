/*
 * Maps rows of the Locations table in the global configuration database to Location objects, with
 * description used as the row key. No sqlTableName is set, so each command names the table
 * directly. UpdateData finds the row by the string in the DBKey and rewrites the six address
 * fields. Because description is never in its SET list, changing a location's description means
 * deleting and re-adding it. DeleteData matches on the object's current Description, so it removes
 * the row only while that text still equals the stored key.
 */
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory;

public class LocationFactory : SmartFactory
{
    public LocationFactory()
    {
        sqlSelectText = "SELECT * FROM Locations";
    }

    protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
    {
        // Every field is read as a string, including ZIP, so leading zeros and letters in postal
        // codes are kept as stored.
        return new Location
        {
            Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION"),
            Name = GetStringFieldValue(sQLiteDataReader, "NAME"),
            Name2 = GetStringFieldValue(sQLiteDataReader, "NAME2"),
            Address = GetStringFieldValue(sQLiteDataReader, "ADDRESS"),
            Zip = GetStringFieldValue(sQLiteDataReader, "ZIP"),
            City = GetStringFieldValue(sQLiteDataReader, "CITY"),
            Country = GetStringFieldValue(sQLiteDataReader, "COUNTRY")
        };
    }

    internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
    {
        int result = -1;
        Location location = (Location)smartProduct;
        using (SQLiteCommand value = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
        {
            SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(value, "Locations", false);
            // The WHERE value comes from the DBKey, not from location.Description, so the caller
            // chooses which row is changed even if the object's description differs.
            sqlCommandGenerator.AddParameterString("description", dbKey.Key1.KeyString, usedAsWhere: true);
            sqlCommandGenerator.AddParameterString("name", location.Name, usedAsWhere: false);
            sqlCommandGenerator.AddParameterString("name2", location.Name2, usedAsWhere: false);
            sqlCommandGenerator.AddParameterString("address", location.Address, usedAsWhere: false);
            sqlCommandGenerator.AddParameterString("zip", location.Zip, usedAsWhere: false);
            sqlCommandGenerator.AddParameterString("city", location.City, usedAsWhere: false);
            sqlCommandGenerator.AddParameterString("country", location.Country, usedAsWhere: false);
            result = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
        }
        return result;
    }

    internal override int AddData(SmartProduct smartProduct)
    {
        int result = -1;
        Location location = (Location)smartProduct;
        using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
        {
            // All seven columns are given by the caller; nothing is generated by the database, so
            // no key is read back after the insert.
            sQLiteCommand.CommandText = "INSERT INTO Locations (description, name, name2, address, zip, city, country) VALUES (:description, :name, :name2, :address, :zip, :city, :country)";
            sQLiteCommand.Parameters.Add("description", System.Data.DbType.String).Value = location.Description;
            sQLiteCommand.Parameters.Add("name", System.Data.DbType.String).Value = location.Name;
            sQLiteCommand.Parameters.Add("name2", System.Data.DbType.String).Value = location.Name2;
            sQLiteCommand.Parameters.Add("address", System.Data.DbType.String).Value = location.Address;
            sQLiteCommand.Parameters.Add("zip", System.Data.DbType.String).Value = location.Zip;
            sQLiteCommand.Parameters.Add("city", System.Data.DbType.String).Value = location.City;
            sQLiteCommand.Parameters.Add("country", System.Data.DbType.String).Value = location.Country;
            result = sQLiteCommand.ExecuteNonQuery();
        }
        return result;
    }

    internal override int DeleteData(SmartProduct smartProduct)
    {
        int result = -1;
        Location location = (Location)smartProduct;
        using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
        {
            // If another row has the same description, this statement deletes it as well, since
            // the match is on description alone.
            sQLiteCommand.CommandText = "DELETE FROM Locations WHERE description=:description";
            sQLiteCommand.Parameters.Add("description", System.Data.DbType.String).Value = location.Description;
            result = sQLiteCommand.ExecuteNonQuery();
        }
        return result;
    }
}
