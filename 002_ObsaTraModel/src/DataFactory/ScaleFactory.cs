/*
 * Maps rows of the Scales table to Scale objects and writes them back with update, insert and
 * delete commands on the CONFIG_MODULE connection of the scale's module. Reading fills the numeric
 * scale settings directly and attaches CanNode, ScaleDoor and ContainerScalePool objects built
 * only from their ids. Rows are keyed by the id column. Updates take the key from the passed
 * DBKey, deletes take it from Scale.Id, and inserts read the new id back into the object.
 * ScaleFactory_46 reuses the table name and select set in this constructor.
 */
using System.Data;
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory;

public class ScaleFactory : SmartFactory
{
    public ScaleFactory()
    {
        sqlTableName = "Scales";
        // The select is concatenated from the table name once, here, so assigning sqlTableName
        // later does not change it.
        sqlSelectText = "SELECT * FROM " + sqlTableName;
    }

    protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
    {
        // MODE is cast to ScaleModeEnum without a range check, so a stored number that matches no
        // enum member still yields a Scale carrying that raw value.
        Scale scale = new Scale(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ID"))
        {
            Number = GetInt32FieldValue(sQLiteDataReader, "NUMBER"),
            Name = GetStringFieldValue(sQLiteDataReader, "NAME"),
            Mode = (ScaleModeEnum)GetInt32FieldValue(sQLiteDataReader, "MODE"),
            RelevanceTimeoutSeconds = GetInt32FieldValue(sQLiteDataReader, "RELEVANCETIMEOUTSECONDS"),
            RelevanceThresholdDigits = GetInt32FieldValue(sQLiteDataReader, "RELEVANCETHRESHOLDDIGITS"),
            ValidityThresholdDigits = GetInt32FieldValue(sQLiteDataReader, "VALIDITYTHRESHOLDDIGITS"),
            DriftThresholdDigits = GetInt32FieldValue(sQLiteDataReader, "DRIFTTHRESHOLDDIGITS"),
            DriftLimitMl = GetInt32FieldValue(sQLiteDataReader, "DRIFTLIMITML"),
            AdjustedTaraDigits = GetInt32FieldValue(sQLiteDataReader, "ADJUSTEDTARADIGITS"),
            AdjustedGrossDigits = GetInt32FieldValue(sQLiteDataReader, "ADJUSTEDGROSSDIGITS"),
            AdjustedContentUnits = GetInt32FieldValue(sQLiteDataReader, "ADJUSTEDCONTENTUNITS"),
            DigitsPerContentUnit = GetInt32FieldValue(sQLiteDataReader, "DIGITSPERCONTENTUNIT")
        };
        // Only the CAN node id goes through DBUtilities.CreateDbKeyNullable; door and pool ids are
        // passed to their constructors as plain integers.
        scale.SetCanNode(new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CANNODEID"))));
        scale.SetScaleDoor(new ScaleDoor(moduleNr, GetInt32FieldValue(sQLiteDataReader, "DOORID")));
        scale.SetContainerScalePool(new ContainerScalePool(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CONTAINERSCALEPOOLID")));
        return scale;
    }

    internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
    {
        int rowsAffected = -1;
        Scale scale = (Scale)smartProduct;
        using (var command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
        {
            SqlCommandGenerator gen = new SqlCommandGenerator(command, sqlTableName);
            // The row to change is chosen by the id in dbKey, flagged true, not by scale.Id; all
            // other parameters are the columns written.
            gen.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
            // CanNode is dereferenced without a null check, so the scale must have one; door and
            // pool may be null and are then written as NULL.
            gen.AddParameterInt32("canNodeId", scale.CanNode.Id, false);
            gen.AddParameterInt32("number", scale.Number, false);
            gen.AddParameterString("name", scale.Name, false);
            gen.AddParameterInt32("mode", (int)scale.Mode, false);
            if (scale.ScaleDoor != null)
            {
                gen.AddParameterInt32("doorId", scale.ScaleDoor.Id, false);
            }
            else
            {
                gen.AddParameterInt32("doorId", null, false);
            }
            if (scale.ContainerScalePool != null)
            {
                gen.AddParameterInt32("containerScalePoolId", scale.ContainerScalePool.Id, false);
            }
            else
            {
                gen.AddParameterInt32("containerScalePoolId", null, false);
            }
            gen.AddParameterInt32("relevanceTimeoutSeconds", scale.RelevanceTimeoutSeconds, false);
            gen.AddParameterInt32("relevanceThresholdDigits", scale.RelevanceThresholdDigits, false);
            gen.AddParameterInt32("validityThresholdDigits", scale.ValidityThresholdDigits, false);
            gen.AddParameterInt32("driftThresholdDigits", scale.DriftThresholdDigits, false);
            gen.AddParameterInt32("driftLimitMl", scale.DriftLimitMl, false);
            // The three adjusted values are passed as they are here, whereas AddData sends them
            // through DBUtilities.GetIntOrNull first.
            gen.AddParameterInt32("adjustedTaraDigits", scale.AdjustedTaraDigits, false);
            gen.AddParameterInt32("adjustedGrossDigits", scale.AdjustedGrossDigits, false);
            gen.AddParameterInt32("adjustedContentUnits", scale.AdjustedContentUnits, false);
            gen.AddParameterInt32("digitsPerContentUnit", scale.DigitsPerContentUnit, false);
            rowsAffected = gen.GetUpdateCommand().ExecuteNonQuery();
        }
        return rowsAffected;
    }

    internal override int AddData(SmartProduct smartProduct)
    {
        int rowsAffected = -1;
        Scale scale = (Scale)smartProduct;
        // rowsAffected stays -1 only if ExecuteNonQuery reports -1; an exception from the command
        // propagates and skips the id lookup.
        using (var command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
        {
            // Column list and placeholder list must keep the same order and count, and each :name
            // must match a parameter added by name below.
            command.CommandText =
            "INSERT INTO " + sqlTableName + " (canNodeId, number, name, mode, doorId, containerScalePoolId, " +
                                   "relevanceTimeoutSeconds, relevanceThresholdDigits, validityThresholdDigits, " +
                                   "driftThresholdDigits, driftLimitMl, " +
                                   "adjustedTaraDigits, adjustedGrossDigits, adjustedContentUnits, " +
                                   "digitsPerContentUnit) VALUES " +
                                   "(:canNodeId, :number, :name, :mode, :doorId, :containerScalePoolId, " +
                                   ":relevanceTimeoutSeconds, :relevanceThresholdDigits, :validityThresholdDigits, " +
                                   ":driftThresholdDigits, :driftLimitMl, " +
                                   ":adjustedTaraDigits, :adjustedGrossDigits, :adjustedContentUnits, " +
                                   ":digitsPerContentUnit)";
            command.Parameters.Add("canNodeId", DbType.Int32).Value = scale.CanNode.Id;
            command.Parameters.Add("number", DbType.Int32).Value = scale.Number;
            command.Parameters.Add("name", DbType.String).Value = scale.Name;
            // Mode is bound as the enum value itself, whereas UpdateData casts it to int first.
            command.Parameters.Add("mode", DbType.Int32).Value = scale.Mode;
            // Like the update, a missing ScaleDoor is written as NULL.
            command.Parameters.Add("doorId", DbType.Int32).Value = scale.ScaleDoor?.Id;
            if (scale.ContainerScalePool != null)
            {
                command.Parameters.Add("containerScalePoolId", DbType.Int32).Value = scale.ContainerScalePool.Id;
            }
            else
            {
                // A null Value binds as SQL NULL, so a scale without a pool is stored with no pool
                // id.
                command.Parameters.Add("containerScalePoolId", DbType.Int32).Value = null;
            }

            command.Parameters.Add("relevanceTimeoutSeconds", DbType.Int32).Value = scale.RelevanceTimeoutSeconds;
            command.Parameters.Add("relevanceThresholdDigits", DbType.Int32).Value = scale.RelevanceThresholdDigits;
            command.Parameters.Add("validityThresholdDigits", DbType.Int32).Value = scale.ValidityThresholdDigits;
            command.Parameters.Add("driftThresholdDigits", DbType.Int32).Value = scale.DriftThresholdDigits;
            command.Parameters.Add("driftLimitMl", DbType.Int32).Value = scale.DriftLimitMl;
            command.Parameters.Add("adjustedTaraDigits", DbType.Int32).Value = DBUtilities.GetIntOrNull(scale.AdjustedTaraDigits);
            command.Parameters.Add("adjustedGrossDigits", DbType.Int32).Value = DBUtilities.GetIntOrNull(scale.AdjustedGrossDigits);
            command.Parameters.Add("adjustedContentUnits", DbType.Int32).Value = DBUtilities.GetIntOrNull(scale.AdjustedContentUnits);
            command.Parameters.Add("digitsPerContentUnit", DbType.Int32).Value = scale.DigitsPerContentUnit;

            rowsAffected = command.ExecuteNonQuery();
            // The new id is fetched with GetIndexOfRow on the id column, not from LastInsertRowId
            // as in the door-user factory.
            if (rowsAffected != -1)
            {
                scale.ModuleNr = smartProduct.ModuleNr;
                scale.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
            }
        }
        return rowsAffected;
    }

    internal override int DeleteData(SmartProduct smartProduct)
    {
        int rowsAffected = -1;
        Scale scale = (Scale)smartProduct;
        using (var command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
        {
            // Deletion uses scale.Id, so it hits the intended row only after the object was read
            // from the table or given its id by AddData.
            command.CommandText = "DELETE FROM " + sqlTableName + " WHERE id=:id";
            command.Parameters.Add("id", DbType.Int32).Value = scale.Id;
            rowsAffected = command.ExecuteNonQuery();
        }
        return rowsAffected;
    }
}
