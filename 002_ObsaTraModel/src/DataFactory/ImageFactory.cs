/*
 * Loads and saves image rows for one module, using that module's image database chosen from the
 * product's ModuleNr. A single TYPE column holds both the image type and the owning module number:
 * ImageTypeCode.Encode packs them on write, and DecodeType and DecodeModuleNr unpack them on read.
 * AddData stamps a missing cloud timestamp before inserting and then reads the new id back, so the
 * object can later be deleted by Id or updated by the key it now carries.
 */
using System;
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory;

public class ImageFactory : SmartFactory
{
    public ImageFactory()
    {
        sqlTableName = "Images";
        sqlSelectText = "SELECT * FROM " + sqlTableName;
    }

    protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
    {
        SmartImage smartImage = new SmartImage
        {
            Id = GetInt32FieldValue(sQLiteDataReader, "ID")
        };
        // The same encoded integer is decoded twice, once for the type and once for the owner
        // module, so both fields always come from the same column value.
        int eTyp = GetInt32FieldValue(sQLiteDataReader, "TYPE");
        smartImage.Type = ImageTypeCode.DecodeType(eTyp);
        smartImage.OwnerModuleNr = ImageTypeCode.DecodeModuleNr(eTyp);
        smartImage.GlobalProdId = GetInt32FieldValue(sQLiteDataReader, "GLOBALPRODID");
        smartImage.SetCloudTS(GetInt32FieldValue(sQLiteDataReader, "CLOUDTS"));
        smartImage.Image = GetStringFieldValue(sQLiteDataReader, "IMAGE");
        return smartImage;
    }

    internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
    {
        int result = -1;
        SmartImage smartImage = (SmartImage)smartProduct;
        using (SQLiteCommand value = new SQLiteCommand(GetConnection(DbId.CONFIG_IMAGES, smartProduct.ModuleNr)))
        {
            SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(value, sqlTableName, false);
            sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, usedAsWhere: true);
            // Type and OwnerModuleNr are packed again with the same encoder that NewSmartProduct
            // decodes.
            sqlCommandGenerator.AddParameterInt32("type", ImageTypeCode.Encode(smartImage.Type, smartImage.OwnerModuleNr), usedAsWhere: false);
            sqlCommandGenerator.AddParameterInt32("globalProdId", smartImage.GlobalProdId, usedAsWhere: false);
            sqlCommandGenerator.AddParameterInt32("cloudTS", smartImage.CloudTS, usedAsWhere: false);
            sqlCommandGenerator.AddParameterString("image", smartImage.Image, usedAsWhere: false);
            result = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
        }
        return result;
    }

    internal override int AddData(SmartProduct smartProduct)
    {
        int result = -1;
        SmartImage smartImage = (SmartImage)smartProduct;
        // Any CloudTS below 1 (0 or negative) is treated as unset and replaced with the current
        // time in Unix seconds before the insert, so a stored row always has a positive value
        // unless that conversion gives one.
        if (smartImage.CloudTS < 1)
        {
            smartImage.SetCloudTS(Convert.ToInt32(DBUtilities.ToUnixTimeUTC(DateTime.Now)));
        }
        using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_IMAGES, smartProduct.ModuleNr)))
        {
            sQLiteCommand.CommandText = "INSERT INTO " + sqlTableName + " (type, globalProdId, cloudTS, image) VALUES (:type, :globalProdId, :cloudTS, :image)";
            sQLiteCommand.Parameters.Add("type", System.Data.DbType.Int32).Value = ImageTypeCode.Encode(smartImage.Type, smartImage.OwnerModuleNr);
            sQLiteCommand.Parameters.Add("globalProdId", System.Data.DbType.Int32).Value = smartImage.GlobalProdId;
            sQLiteCommand.Parameters.Add("cloudTS", System.Data.DbType.Int32).Value = smartImage.CloudTS;
            sQLiteCommand.Parameters.Add("image", System.Data.DbType.String).Value = smartImage.Image;
            result = sQLiteCommand.ExecuteNonQuery();
            if (result != -1)
            {
                // The new id is fetched with GetIndexOfRow from the same module's image database
                // and table, and only when the insert did not return -1.
                smartImage.Id = GetIndexOfRow(DbId.CONFIG_IMAGES, smartProduct.ModuleNr, sqlTableName, "id");
            }
        }
        return result;
    }

    internal override int DeleteData(SmartProduct smartProduct)
    {
        int result = -1;
        SmartImage smartImage = (SmartImage)smartProduct;
        using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_IMAGES, smartProduct.ModuleNr)))
        {
            sQLiteCommand.CommandText = "DELETE FROM " + sqlTableName + " WHERE id=:id";
            sQLiteCommand.Parameters.Add("id", System.Data.DbType.Int32).Value = smartImage.Id;
            result = sQLiteCommand.ExecuteNonQuery();
        }
        return result;
    }
}
