/*
 * Persists MaxCleaner settings as rows of the MaxCleaners table in a module's CONFIG_MODULE
 * database, keyed by an id column rather than by rowid. NewSmartProduct turns one reader row into
 * a MaxCleaner with a CanNode reference and twelve integer settings. UpdateData and AddData write
 * that same set of columns back, and DeleteData removes a row by id. A new MaxCleaner gets its id
 * from the database only when AddData succeeds, and that id is what the other writes match on.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using System;
using System.Data;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
	public class MaxCleanerFactory : SmartFactory
	{
		public MaxCleanerFactory()
		{
			sqlTableName = "MaxCleaners";
			// The select text is built from sqlTableName, so both change together. No rowid is
			// selected, because rows are keyed by id.
			sqlSelectText = "SELECT * FROM " + sqlTableName;
		}

		protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
		{
			// The id is passed to the constructor, not set as a property afterwards.
			MaxCleaner maxcleaner = new(moduleNr, GetInt32FieldValue(sQLiteDataReader, "id"));
			// The CanNode is built from the module number and a key made from canNodeId by
			// DBUtilities.CreateDbKeyNullable, and no CanNode row is read in this method.
			maxcleaner.SetCanNode(new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "canNodeId"))));
			maxcleaner.WaterSafetyTimeMinutes = GetInt32FieldValue(sQLiteDataReader, "waterSafetyTimeMinutes");
			maxcleaner.SodaSafetyTimeMinutes = GetInt32FieldValue(sQLiteDataReader, "sodaSafetyTimeMinutes");
			maxcleaner.LyeSafetyTimeMinutes = GetInt32FieldValue(sQLiteDataReader, "lyeSafetyTimeMinutes");
			maxcleaner.Co2SurgeSafetyTimeMinutes = GetInt32FieldValue(sQLiteDataReader, "co2SurgeSafetyTimeMinutes");
			maxcleaner.Co2SurgeValveActiveTimeSeconds10 = GetInt32FieldValue(sQLiteDataReader, "co2SurgeValveActiveTimeSeconds10");
			maxcleaner.Co2SurgeValvePauseIntervalSeconds10 = GetInt32FieldValue(sQLiteDataReader, "co2SurgeValvePauseIntervalSeconds10");
			maxcleaner.RinseActiveTimeSeconds = GetInt32FieldValue(sQLiteDataReader, "rinseActiveTimeSeconds");
			maxcleaner.RinseImpulses = GetInt32FieldValue(sQLiteDataReader, "rinseImpulses");
			maxcleaner.RinsePauseIntervalMinutes = GetInt32FieldValue(sQLiteDataReader, "rinsePauseIntervalMinutes");
			maxcleaner.FillContainerImpulses = GetInt32FieldValue(sQLiteDataReader, "fillContainerImpulses");
			maxcleaner.Co2SurgeCleaningFunction = GetInt32FieldValue(sQLiteDataReader, "co2SurgeCleaningFunction");
			maxcleaner.LyeCleaningFunction = GetInt32FieldValue(sQLiteDataReader, "lyeCleaningFunction");
			return maxcleaner;
		}

		internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
		{
			int result = -1;
			MaxCleaner maxcleaner = (MaxCleaner)smartProduct;
			using (SQLiteCommand sQLiteCommand = new(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
				SqlCommandGenerator sqlCommandGenerator = new(sQLiteCommand, sqlTableName, false);
				// The WHERE key is maxcleaner.Id, and the dbKey argument is never read in this
				// method, so the object's own id decides which row changes.
				sqlCommandGenerator.AddParameterInt32("id", maxcleaner.Id, true);
				// The CanNode key goes through DBUtilities.GetIntOrNullKey1 here and in AddData,
				// so both paths store canNodeId the same way.
				sqlCommandGenerator.AddParameterInt32("canNodeId", DBUtilities.GetIntOrNullKey1(maxcleaner.CanNode), false);
				sqlCommandGenerator.AddParameterInt32("waterSafetyTimeMinutes", maxcleaner.WaterSafetyTimeMinutes, false);
				sqlCommandGenerator.AddParameterInt32("sodaSafetyTimeMinutes", maxcleaner.SodaSafetyTimeMinutes, false);
				sqlCommandGenerator.AddParameterInt32("lyeSafetyTimeMinutes", maxcleaner.LyeSafetyTimeMinutes, false);
				sqlCommandGenerator.AddParameterInt32("co2SurgeSafetyTimeMinutes", maxcleaner.Co2SurgeSafetyTimeMinutes, false);
				sqlCommandGenerator.AddParameterInt32("co2SurgeValveActiveTimeSeconds10", maxcleaner.Co2SurgeValveActiveTimeSeconds10, false);
				sqlCommandGenerator.AddParameterInt32("co2SurgeValvePauseIntervalSeconds10", maxcleaner.Co2SurgeValvePauseIntervalSeconds10, false);
				sqlCommandGenerator.AddParameterInt32("rinseActiveTimeSeconds", maxcleaner.RinseActiveTimeSeconds, false);
				sqlCommandGenerator.AddParameterInt32("rinseImpulses", maxcleaner.RinseImpulses, false);
				sqlCommandGenerator.AddParameterInt32("rinsePauseIntervalMinutes", maxcleaner.RinsePauseIntervalMinutes, false);
				sqlCommandGenerator.AddParameterInt32("fillContainerImpulses", maxcleaner.FillContainerImpulses, false);
				sqlCommandGenerator.AddParameterInt32("co2SurgeCleaningFunction", maxcleaner.Co2SurgeCleaningFunction, false);
				sqlCommandGenerator.AddParameterInt32("lyeCleaningFunction", maxcleaner.LyeCleaningFunction, false);
				// Returns the number of rows ExecuteNonQuery reports as changed, for example 0
				// when no row has that id.
				result = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
			}
			return result;
		}

		internal override int AddData(SmartProduct smartProduct)
		{
			int result = -1;
			MaxCleaner maxcleaner = (MaxCleaner)smartProduct;
			using (SQLiteCommand sQLiteCommand = new(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
				// id is absent from the column list so the database assigns it. Each of the
				// thirteen columns needs a matching :name placeholder and a parameter of the same
				// name added below.
				sQLiteCommand.CommandText = "INSERT INTO " + sqlTableName + " (" +
					"canNodeId, " +
					"waterSafetyTimeMinutes, " +
					"sodaSafetyTimeMinutes, " +
					"lyeSafetyTimeMinutes, " +
					"co2SurgeSafetyTimeMinutes, " +
					"co2SurgeValveActiveTimeSeconds10, " +
					"co2SurgeValvePauseIntervalSeconds10, " +
					"rinseActiveTimeSeconds, " +
					"rinseImpulses, " +
					"rinsePauseIntervalMinutes, " +
					"fillContainerImpulses, " +
					"co2SurgeCleaningFunction, " +
					"lyeCleaningFunction" +
					") VALUES (" +
					":canNodeId, " +
					":waterSafetyTimeMinutes, " +
					":sodaSafetyTimeMinutes, " +
					":lyeSafetyTimeMinutes, " +
					":co2SurgeSafetyTimeMinutes, " +
					":co2SurgeValveActiveTimeSeconds10, " +
					":co2SurgeValvePauseIntervalSeconds10, " +
					":rinseActiveTimeSeconds, " +
					":rinseImpulses, " +
					":rinsePauseIntervalMinutes, " +
					":fillContainerImpulses, " +
					":co2SurgeCleaningFunction, " +
					":lyeCleaningFunction" +
					")";
				// Only canNodeId goes through a helper. The twelve settings are bound as their
				// plain integer values, the same as UpdateData writes them.
				_ = sQLiteCommand.Parameters.Add("canNodeId", DbType.Int32).Value = DBUtilities.GetIntOrNullKey1(maxcleaner.CanNode);
				_ = sQLiteCommand.Parameters.Add("waterSafetyTimeMinutes", DbType.Int32).Value = maxcleaner.WaterSafetyTimeMinutes;
				_ = sQLiteCommand.Parameters.Add("sodaSafetyTimeMinutes", DbType.Int32).Value = maxcleaner.SodaSafetyTimeMinutes;
				_ = sQLiteCommand.Parameters.Add("lyeSafetyTimeMinutes", DbType.Int32).Value = maxcleaner.LyeSafetyTimeMinutes;
				_ = sQLiteCommand.Parameters.Add("co2SurgeSafetyTimeMinutes", DbType.Int32).Value = maxcleaner.Co2SurgeSafetyTimeMinutes;
				_ = sQLiteCommand.Parameters.Add("co2SurgeValveActiveTimeSeconds10", DbType.Int32).Value = maxcleaner.Co2SurgeValveActiveTimeSeconds10;
				_ = sQLiteCommand.Parameters.Add("co2SurgeValvePauseIntervalSeconds10", DbType.Int32).Value = maxcleaner.Co2SurgeValvePauseIntervalSeconds10;
				_ = sQLiteCommand.Parameters.Add("rinseActiveTimeSeconds", DbType.Int32).Value = maxcleaner.RinseActiveTimeSeconds;
				_ = sQLiteCommand.Parameters.Add("rinseImpulses", DbType.Int32).Value = maxcleaner.RinseImpulses;
				_ = sQLiteCommand.Parameters.Add("rinsePauseIntervalMinutes", DbType.Int32).Value = maxcleaner.RinsePauseIntervalMinutes;
				_ = sQLiteCommand.Parameters.Add("fillContainerImpulses", DbType.Int32).Value = maxcleaner.FillContainerImpulses;
				_ = sQLiteCommand.Parameters.Add("co2SurgeCleaningFunction", DbType.Int32).Value = maxcleaner.Co2SurgeCleaningFunction;
				_ = sQLiteCommand.Parameters.Add("lyeCleaningFunction", DbType.Int32).Value = maxcleaner.LyeCleaningFunction;
				result = sQLiteCommand.ExecuteNonQuery();
				// After the insert, the new id is read back with GetIndexOfRow on this table's id
				// column and stored in the MaxCleaner, which UpdateData and DeleteData then rely
				// on.
				if (result != -1)
				{
					maxcleaner.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
				}
			}
			return result;
		}

		internal override int DeleteData(SmartProduct smartProduct)
		{
			int result = -1;
			MaxCleaner maxcleaner = (MaxCleaner)smartProduct;
			using (SQLiteCommand sQLiteCommand = new(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
				// The table name is concatenated from sqlTableName, while the id value itself is
				// bound as a parameter.
				sQLiteCommand.CommandText = "DELETE FROM " + sqlTableName + " WHERE id=:id";
				_ = sQLiteCommand.Parameters.Add("id", DbType.Int32).Value = maxcleaner.Id;
				// Returns the affected row count, which is 0 when no row had that id.
				result = sQLiteCommand.ExecuteNonQuery();
			}
			return result;
		}
	}
}
