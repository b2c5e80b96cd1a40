/*
 * Reads and writes MixSequence rows of the MixSequences table in a module's CONFIG_MODULE
 * database, keyed by an id column. NewSmartProduct fills a MixSequence from one row and attaches a
 * TapLayout and a Key built from their ids alone. UpdateData and AddData write those two ids plus
 * the sequence settings back, and DeleteData removes a row by id. AddData lets the database assign
 * id and reads it back with GetIndexOfRow into the MixSequence.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using System;
using System.Data;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
	public class MixSequenceFactory : SmartFactory
	{
		public MixSequenceFactory()
		{
			sqlTableName = "MixSequences";
			sqlSelectText = "SELECT * FROM MixSequences";
		}

		protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
		{
			MixSequence mixsequence = new(moduleNr)
			{
				Id = (int)GetInt32FieldValue(sQLiteDataReader, "ID")
			};
			mixsequence.SetSequenceNumber(GetInt32FieldValue(sQLiteDataReader, "SEQUENCENUMBER"));
			mixsequence.SetMixSequenceType((MixSequenceTypeEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE"));
			mixsequence.StepAmountMl = GetInt32FieldValue(sQLiteDataReader, "STEPAMOUNTML");
			mixsequence.RinseAmountMl = GetInt32FieldValue(sQLiteDataReader, "RINSEAMOUNTML");
			mixsequence.AdditionRatio = GetDoubleFieldValue(sQLiteDataReader, "ADDITIONRATIO");
			mixsequence.ValvePulsingAmountMl = GetInt32FieldValue(sQLiteDataReader, "VALVEPULSINGAMOUNTML");
			mixsequence.PumpPowerPercent = GetInt32FieldValue(sQLiteDataReader, "PUMPPOWERPERCENT");
			mixsequence.PauseMs = GetInt32FieldValue(sQLiteDataReader, "PAUSEMS");
			mixsequence.FoamIntervalMs = GetInt32FieldValue(sQLiteDataReader, "FOAMINTERVALMS");
			// TapLayout and Key are created only from keys built from TAPLAYOUTID and KEYID, the
			// same columns the writes fill from TapLayout.Id and Key.Id.
			mixsequence.SetTapLayout(new TapLayout(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "TAPLAYOUTID"))));
			mixsequence.SetKey(new Key(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "KEYID"))));
			return mixsequence;
		}

		internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
		{
			int result = -1;
			MixSequence mixsequence = (MixSequence)smartProduct;
			using (SQLiteCommand sQLiteCommand = new(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
				SqlCommandGenerator sqlCommandGenerator = new(sQLiteCommand, "MixSequences", false);
				// The row is matched on dbKey.Key1 rather than on mixsequence.Id.
				sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
				// TapLayout and Key must be set, because their Id is read directly. Every column
				// here is written as its plain value, without the GetIntOrNull or GetDoubleOrNull
				// mapping that AddData uses.
				sqlCommandGenerator.AddParameterInt32("tapLayoutId", mixsequence.TapLayout.Id, false);
				sqlCommandGenerator.AddParameterInt32("keyId", mixsequence.Key.Id, false);
				sqlCommandGenerator.AddParameterInt32("sequenceNumber", mixsequence.SequenceNumber, false);
				sqlCommandGenerator.AddParameterInt32("type", (int)mixsequence.Type, false);
				sqlCommandGenerator.AddParameterInt32("stepAmountMl", mixsequence.StepAmountMl, false);
				sqlCommandGenerator.AddParameterInt32("rinseAmountMl", mixsequence.RinseAmountMl, false);
				sqlCommandGenerator.AddParameterDouble("additionRatio", mixsequence.AdditionRatio, false);
				sqlCommandGenerator.AddParameterInt32("valvePulsingAmountMl", mixsequence.ValvePulsingAmountMl, false);
				sqlCommandGenerator.AddParameterInt32("pumpPowerPercent", mixsequence.PumpPowerPercent, false);
				sqlCommandGenerator.AddParameterInt32("pauseMs", mixsequence.PauseMs, false);
				sqlCommandGenerator.AddParameterInt32("foamIntervalMs", mixsequence.FoamIntervalMs, false);
				result = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
			}
			return result;
		}

		internal override int AddData(SmartProduct smartProduct)
		{
			int result = -1;
			MixSequence mixsequence = (MixSequence)smartProduct;
			using (SQLiteCommand sQLiteCommand = new(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
				// id is left to the database to assign, and every :name placeholder must match a
				// parameter name added below.
				sQLiteCommand.CommandText = "INSERT INTO MixSequences (tapLayoutId, keyId, sequenceNumber, type, stepAmountMl, rinseAmountMl, additionRatio, valvePulsingAmountMl, pumpPowerPercent, pauseMs, foamIntervalMs) VALUES (:tapLayoutId, :keyId, :sequenceNumber, :type, :stepAmountMl, :rinseAmountMl, :additionRatio, :valvePulsingAmountMl, :pumpPowerPercent, :pauseMs, :foamIntervalMs)";
				// tapLayoutId, keyId, sequenceNumber and type are bound directly, with type given
				// as the enum value on an Int32 parameter. The step settings pass through
				// DBUtilities.GetIntOrNull, or GetDoubleOrNull for additionRatio.
				_ = sQLiteCommand.Parameters.Add("tapLayoutId", DbType.Int32).Value = mixsequence.TapLayout.Id;
				_ = sQLiteCommand.Parameters.Add("keyId", DbType.Int32).Value = mixsequence.Key.Id;
				_ = sQLiteCommand.Parameters.Add("sequenceNumber", DbType.Int32).Value = mixsequence.SequenceNumber;
				_ = sQLiteCommand.Parameters.Add("type", DbType.Int32).Value = mixsequence.Type;
				_ = sQLiteCommand.Parameters.Add("stepAmountMl", DbType.Int32).Value = DBUtilities.GetIntOrNull(mixsequence.StepAmountMl);
				_ = sQLiteCommand.Parameters.Add("rinseAmountMl", DbType.Int32).Value = DBUtilities.GetIntOrNull(mixsequence.RinseAmountMl);
				_ = sQLiteCommand.Parameters.Add("additionRatio", DbType.Double).Value = DBUtilities.GetDoubleOrNull(mixsequence.AdditionRatio);
				_ = sQLiteCommand.Parameters.Add("valvePulsingAmountMl", DbType.Int32).Value = DBUtilities.GetIntOrNull(mixsequence.ValvePulsingAmountMl);
				_ = sQLiteCommand.Parameters.Add("pumpPowerPercent", DbType.Int32).Value = DBUtilities.GetIntOrNull(mixsequence.PumpPowerPercent);
				_ = sQLiteCommand.Parameters.Add("pauseMs", DbType.Int32).Value = DBUtilities.GetIntOrNull(mixsequence.PauseMs);
				_ = sQLiteCommand.Parameters.Add("foamIntervalMs", DbType.Int32).Value = DBUtilities.GetIntOrNull(mixsequence.FoamIntervalMs);
				result = sQLiteCommand.ExecuteNonQuery();
				// On success the id the database assigned is fetched with GetIndexOfRow for
				// MixSequences.id and stored in the object, so later deletes address this row.
				if (result != -1)
				{
					mixsequence.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "MixSequences", "id");
				}
			}
			return result;
		}

		internal override int DeleteData(SmartProduct smartProduct)
		{
			int result = -1;
			MixSequence mixsequence = (MixSequence)smartProduct;
			using (SQLiteCommand sQLiteCommand = new(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
				// Deletes by mixsequence.Id and returns the affected row count, which is 0 when no
				// row has that id.
				sQLiteCommand.CommandText = "DELETE FROM MixSequences WHERE id=:id";
				_ = sQLiteCommand.Parameters.Add("id", DbType.Int32).Value = mixsequence.Id;
				result = sQLiteCommand.ExecuteNonQuery();
			}
			return result;
		}
	}
}
