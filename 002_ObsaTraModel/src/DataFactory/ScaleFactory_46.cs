/*
 * Extends ScaleFactory for a Scales table that also holds active and capacity columns, and reads
 * and writes them alongside all the inherited scale settings. The base constructor supplies the
 * table name and the SELECT * query, so both extra columns reach the reader without changing the
 * select. Reading and inserting repeat the base logic with the two fields added. Updating is split
 * into a public override that owns the command and a private overload that fills and runs it.
 * Deletion is inherited unchanged, since it needs only the id.
 */
using System.Data;
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory;

public class ScaleFactory_46 : ScaleFactory
{
    /// <summary>
    /// Adds no settings of its own; sqlTableName and sqlSelectText come from the ScaleFactory
    /// constructor.
    /// </summary>
    public ScaleFactory_46() : base()
    {
    }

    protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
    {
        // The field mapping repeats ScaleFactory.NewSmartProduct, so a change to a shared column
        // has to be made in both readers.
        Scale scale = new Scale(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ID"))
        {
            ModuleNr = moduleNr,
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
        scale.SetCanNode(new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CANNODEID"))));
        scale.SetScaleDoor(new ScaleDoor(moduleNr, GetInt32FieldValue(sQLiteDataReader, "DOORID")));
        scale.SetContainerScalePool(new ContainerScalePool(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CONTAINERSCALEPOOLID")));
        // Active is read as an integer, like Capacity, and both update and insert write it back as
        // one.
        scale.Active = GetInt32FieldValue(sQLiteDataReader, "ACTIVE");
        scale.Capacity = GetInt32FieldValue(sQLiteDataReader, "CAPACITY");
        return scale;
    }

    /// <summary>
    /// Fills the generator with the key and every column, including active and capacity, and
    /// executes the update on the caller's command; the caller keeps ownership of the command and
    /// disposes it.
    /// </summary>
    private int UpdateData(DBKey dbKey, Scale myScale, SQLiteCommand command)
    {
        SqlCommandGenerator gen = new SqlCommandGenerator(command, sqlTableName);
        // The row is located by the id in dbKey, the only parameter flagged true.
        gen.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
        // CanNode must be set because it is read without a null check; a missing door or pool
        // becomes a NULL column.
        gen.AddParameterInt32("canNodeId", myScale.CanNode.Id, false);
        gen.AddParameterInt32("number", myScale.Number, false);
        gen.AddParameterString("name", myScale.Name, false);
        gen.AddParameterInt32("mode", (int)myScale.Mode, false);
        if (myScale.ScaleDoor != null)
        {
            gen.AddParameterInt32("doorId", myScale.ScaleDoor.Id, false);
        }
        else
        {
            gen.AddParameterInt32("doorId", null, false);
        }
        if (myScale.ContainerScalePool != null)
        {
            gen.AddParameterInt32("containerScalePoolId", myScale.ContainerScalePool.Id, false);
        }
        else
        {
            gen.AddParameterInt32("containerScalePoolId", null, false);
        }
        gen.AddParameterInt32("relevanceTimeoutSeconds", myScale.RelevanceTimeoutSeconds, false);
        gen.AddParameterInt32("relevanceThresholdDigits", myScale.RelevanceThresholdDigits, false);
        gen.AddParameterInt32("validityThresholdDigits", myScale.ValidityThresholdDigits, false);
        gen.AddParameterInt32("driftThresholdDigits", myScale.DriftThresholdDigits, false);
        gen.AddParameterInt32("driftLimitMl", myScale.DriftLimitMl, false);
        // Unlike AddData, the adjusted values go in unchanged rather than through
        // DBUtilities.GetIntOrNull.
        gen.AddParameterInt32("adjustedTaraDigits", myScale.AdjustedTaraDigits, false);
        gen.AddParameterInt32("adjustedGrossDigits", myScale.AdjustedGrossDigits, false);
        gen.AddParameterInt32("adjustedContentUnits", myScale.AdjustedContentUnits, false);
        gen.AddParameterInt32("digitsPerContentUnit", myScale.DigitsPerContentUnit, false);
        gen.AddParameterInt32("active", myScale.Active, false);
        gen.AddParameterInt32("capacity", myScale.Capacity, false);
        return gen.GetUpdateCommand().ExecuteNonQuery();
    }

    internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
    {
        int rowsAffected = -1;
        Scale scale = (Scale)smartProduct;
        using (var command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
        {
            // The using block disposes the command after the helper has executed it.
            rowsAffected = UpdateData(dbKey, scale, command);
        }
        return rowsAffected;
    }

    internal override int AddData(SmartProduct smartProduct)
    {
        int rowsAffected = -1;
        // smartProduct must be a Scale; otherwise this cast throws InvalidCastException before any
        // SQL runs.
        Scale scale = (Scale)smartProduct;
        using (var command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
        {
            // The column and placeholder lists must keep the same order and count as the
            // parameters bound by name below, and they now end with active and capacity.
            command.CommandText =
            "INSERT INTO " + sqlTableName + " (canNodeId, number, name, mode, doorId, containerScalePoolId, " +
                                   "relevanceTimeoutSeconds, relevanceThresholdDigits, validityThresholdDigits, " +
                                   "driftThresholdDigits, driftLimitMl, " +
                                   "adjustedTaraDigits, adjustedGrossDigits, adjustedContentUnits, " +
                                   "digitsPerContentUnit, active, capacity) VALUES " +
                                   "(:canNodeId, :number, :name, :mode, :doorId, :containerScalePoolId, " +
                                   ":relevanceTimeoutSeconds, :relevanceThresholdDigits, :validityThresholdDigits, " +
                                   ":driftThresholdDigits, :driftLimitMl, " +
                                   ":adjustedTaraDigits, :adjustedGrossDigits, :adjustedContentUnits, " +
                                   ":digitsPerContentUnit, :active, :capacity)";
            command.Parameters.Add("canNodeId", DbType.Int32).Value = scale.CanNode.Id;
            command.Parameters.Add("number", DbType.Int32).Value = scale.Number;
            command.Parameters.Add("name", DbType.String).Value = scale.Name;
            // Mode is bound as the enum value itself, while the update casts it to int.
            command.Parameters.Add("mode", DbType.Int32).Value = scale.Mode;
            // Like the update, the insert accepts a missing ScaleDoor and stores NULL for it.
            if (scale.ScaleDoor != null)
            {
                command.Parameters.Add("doorId", DbType.Int32).Value = scale.ScaleDoor.Id;
            }
            else
            {
                command.Parameters.Add("doorId", DbType.Int32).Value = null;
            }
            if (scale.ContainerScalePool != null)
            {
                command.Parameters.Add("containerScalePoolId", DbType.Int32).Value = scale.ContainerScalePool.Id;
            }
            else
            {
                // A null Value binds as SQL NULL and leaves the pool id empty.
                command.Parameters.Add("containerScalePoolId", DbType.Int32).Value = null;
            }

            command.Parameters.Add("relevanceTimeoutSeconds", DbType.Int32).Value = scale.RelevanceTimeoutSeconds;
            command.Parameters.Add("relevanceThresholdDigits", DbType.Int32).Value = scale.RelevanceThresholdDigits;
            command.Parameters.Add("validityThresholdDigits", DbType.Int32).Value = scale.ValidityThresholdDigits;
            command.Parameters.Add("driftThresholdDigits", DbType.Int32).Value = scale.DriftThresholdDigits;
            command.Parameters.Add("driftLimitMl", DbType.Int32).Value = scale.DriftLimitMl;
            // Only these three adjusted values pass through DBUtilities.GetIntOrNull before
            // binding.
            command.Parameters.Add("adjustedTaraDigits", DbType.Int32).Value = DBUtilities.GetIntOrNull(scale.AdjustedTaraDigits);
            command.Parameters.Add("adjustedGrossDigits", DbType.Int32).Value = DBUtilities.GetIntOrNull(scale.AdjustedGrossDigits);
            command.Parameters.Add("adjustedContentUnits", DbType.Int32).Value = DBUtilities.GetIntOrNull(scale.AdjustedContentUnits);
            command.Parameters.Add("digitsPerContentUnit", DbType.Int32).Value = scale.DigitsPerContentUnit;
            // active and capacity are bound as given, without the null conversion used for the
            // adjusted values.
            command.Parameters.Add("active", DbType.Int32).Value = scale.Active;
            command.Parameters.Add("capacity", DbType.Int32).Value = scale.Capacity;

            rowsAffected = command.ExecuteNonQuery();
            // The new id is looked up with the literal table name "Scales", which equals the
            // sqlTableName set by the base constructor.
            if (rowsAffected != -1)
            {
                scale.ModuleNr = smartProduct.ModuleNr;
                scale.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "Scales", "id");
            }
        }
        return rowsAffected;
    }
}
