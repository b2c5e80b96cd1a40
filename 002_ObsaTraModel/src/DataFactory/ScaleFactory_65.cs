/*
 * Maps rows of each module's Scales table to Scale objects and writes Scale objects back, on top
 * of ScaleFactory_46. NewSmartProduct reads one reader row into a Scale whose CanNode, ScaleDoor
 * and ContainerScalePool are built from their id columns only. AddData inserts a new row and then
 * reads the new id back onto the Scale. The internal UpdateData opens a command on the module's
 * config connection and hands it to the private UpdateData, which registers every column with
 * SqlCommandGenerator. Both write paths read CanNode.Id without a null check, so a Scale needs a
 * CanNode before it is stored.
 */
#region Using directives

using System;
using System.Data;
using System.Data.SQLite;
using ObsaTra.Model;
using ObsaTra.Model.Data;

#endregion

namespace ObsaTra.Model.DataFactory
{
	public class ScaleFactory_65 : ScaleFactory_46
	{
		#region scale factory for version RwMP3b60
		public ScaleFactory_65()
		{ }

		/// <summary>
		/// Reads the current reader row into a Scale, so the caller must already have positioned
		/// the reader. moduleNr is passed to the constructor and also assigned to ModuleNr in the
		/// initializer. Mode is cast straight from the stored integer, so a value outside
		/// ScaleModeEnum becomes an unnamed enum value rather than an error.
		/// </summary>
		protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
		{
			Scale newScale = new Scale(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ID"))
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
			// Related objects are created from their id columns alone, so the returned Scale holds
			// a CanNode, ScaleDoor and ContainerScalePool with a module number and id and nothing
			// else read here. The CanNode id goes through DBUtilities.CreateDbKeyNullable, while
			// the door and pool ids are passed as plain integers.
			newScale.SetCanNode(new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CANNODEID"))));
			newScale.SetScaleDoor(new ScaleDoor(moduleNr, GetInt32FieldValue(sQLiteDataReader, "DOORID")));
			newScale.SetContainerScalePool(new ContainerScalePool(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CONTAINERSCALEPOOLID")));
			newScale.Active = GetInt32FieldValue(sQLiteDataReader, "ACTIVE");
			newScale.Capacity = GetInt32FieldValue(sQLiteDataReader, "CAPACITY");
			// Info is the only string here read with string.Empty as the fallback argument; Name
			// is read without one.
			newScale.Info = GetStringFieldValue(sQLiteDataReader, "INFO", string.Empty);
			return newScale;
		}


		/// <summary>
		/// Builds and runs the UPDATE for one Scale on the given command and returns the row count
		/// from ExecuteNonQuery. Because it is private, it is reached only through the internal
		/// UpdateData below, so a subclass that adds columns must override that method as well.
		/// </summary>
		private int UpdateData(DBKey dbKey, Scale myScale, SQLiteCommand command)
		{
			SqlCommandGenerator newCommand = new SqlCommandGenerator(command, this.sqlTableName); // sqlTableName = "Scales"

			// id is the only parameter given the extra true argument, which sets it apart from the
			// column values that follow; its value comes from dbKey, not from myScale.Id.
			newCommand.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
			newCommand.AddParameterInt32("canNodeId", myScale.CanNode.Id);
			newCommand.AddParameterInt32("number", myScale.Number);
			newCommand.AddParameterString("name", myScale.Name);
			newCommand.AddParameterInt32("mode", (int)myScale.Mode);

			// Door and pool are optional. When one is absent, its parameter is still registered,
			// through the AddParameterInt32 overload that takes no value.
			if (myScale.ScaleDoor != null)
				newCommand.AddParameterInt32("doorId", myScale.ScaleDoor.Id);
			else
				newCommand.AddParameterInt32("doorId");

			if (myScale.ContainerScalePool != null)
				newCommand.AddParameterInt32("containerScalePoolId", myScale.ContainerScalePool.Id);
			else
				newCommand.AddParameterInt32("containerScalePoolId");

			newCommand.AddParameterInt32("relevanceTimeoutSeconds", myScale.RelevanceTimeoutSeconds);
			newCommand.AddParameterInt32("relevanceThresholdDigits", myScale.RelevanceThresholdDigits);
			newCommand.AddParameterInt32("validityThresholdDigits", myScale.ValidityThresholdDigits);
			newCommand.AddParameterInt32("driftThresholdDigits", myScale.DriftThresholdDigits);
			newCommand.AddParameterInt32("driftLimitMl", myScale.DriftLimitMl);
			newCommand.AddParameterInt32("adjustedTaraDigits", myScale.AdjustedTaraDigits);
			newCommand.AddParameterInt32("adjustedGrossDigits", myScale.AdjustedGrossDigits);
			newCommand.AddParameterInt32("adjustedContentUnits", myScale.AdjustedContentUnits);
			newCommand.AddParameterInt32("digitsPerContentUnit", myScale.DigitsPerContentUnit);
			newCommand.AddParameterInt32("active", myScale.Active);
			newCommand.AddParameterInt32("capacity", myScale.Capacity);
			newCommand.AddParameterString("info", myScale.Info);

			// The command is taken from the generator only after every parameter is registered,
			// and it is executed at once.
			var dbCommand = newCommand.GetUpdateCommand();
			return dbCommand.ExecuteNonQuery();
		}


		/// <summary>
		/// Casts to Scale, so any other SmartProduct throws InvalidCastException. The command runs
		/// on the config connection of the product's own module and is disposed when the using
		/// block ends. The -1 start value is always replaced by the result unless an exception
		/// leaves the method.
		/// </summary>
		internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int retlng = -1;

            Scale myScale = (Scale)smartProduct;

            using (var myDbCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
				retlng = UpdateData(dbKey, myScale, myDbCommand);
			}
			return retlng;
		}


		/// <summary>
		/// Inserts one Scale row into the module's config database. id is not among the inserted
		/// columns and is read back after the insert.
		/// </summary>
		internal override int AddData(SmartProduct smartProduct)
        {
            int retlng = -1;

            Scale myScale = (Scale)smartProduct;

            using (var myDbCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Each :name placeholder must match a parameter name bound below, and the column
                // list and the VALUES list must stay in the same order.
                myDbCommand.CommandText = "INSERT INTO " + this.sqlTableName + " (canNodeId, number, name, mode, doorId, containerScalePoolId, relevanceTimeoutSeconds, relevanceThresholdDigits, validityThresholdDigits, driftThresholdDigits, driftLimitMl, adjustedTaraDigits, adjustedGrossDigits, adjustedContentUnits, digitsPerContentUnit, active, capacity, info)";
                myDbCommand.CommandText += " VALUES (:canNodeId, :number, :name, :mode, :doorId, :containerScalePoolId, :relevanceTimeoutSeconds, :relevanceThresholdDigits, :validityThresholdDigits, :driftThresholdDigits, :driftLimitMl, :adjustedTaraDigits, :adjustedGrossDigits, :adjustedContentUnits, :digitsPerContentUnit, :active, :capacity, :info)";

                myDbCommand.Parameters.Add("canNodeId", DbType.Int32).Value = myScale.CanNode.Id;
                myDbCommand.Parameters.Add("number", DbType.Int32).Value = myScale.Number;
                myDbCommand.Parameters.Add("name", DbType.String).Value = myScale.Name;
                // Mode is bound as the enum value under DbType.Int32, whereas UpdateData casts it
                // to int first.
                myDbCommand.Parameters.Add("mode", DbType.Int32).Value = myScale.Mode;
                // A Scale without a door is stored with a null door id, as in the update path.
                if (myScale.ScaleDoor != null)
                {
                    myDbCommand.Parameters.Add("doorId", DbType.Int32).Value = myScale.ScaleDoor.Id;
                }
                else
                {
                    myDbCommand.Parameters.Add("doorId", DbType.Int32).Value = null;
                }
                if (myScale.ContainerScalePool != null)
                {
                    myDbCommand.Parameters.Add("containerScalePoolId", DbType.Int32).Value = myScale.ContainerScalePool.Id;
                }
                else
                {
                    myDbCommand.Parameters.Add("containerScalePoolId", DbType.Int32).Value = null;
                }
                myDbCommand.Parameters.Add("relevanceTimeoutSeconds", DbType.Int32).Value = myScale.RelevanceTimeoutSeconds;
                myDbCommand.Parameters.Add("relevanceThresholdDigits", DbType.Int32).Value = myScale.RelevanceThresholdDigits;
                myDbCommand.Parameters.Add("validityThresholdDigits", DbType.Int32).Value = myScale.ValidityThresholdDigits;
                myDbCommand.Parameters.Add("driftThresholdDigits", DbType.Int32).Value = myScale.DriftThresholdDigits;
                myDbCommand.Parameters.Add("driftLimitMl", DbType.Int32).Value = myScale.DriftLimitMl;
                // The three adjusted values go through DBUtilities.GetIntOrNull before binding,
                // unlike the other integer columns.
                myDbCommand.Parameters.Add("adjustedTaraDigits", DbType.Int32).Value = DBUtilities.GetIntOrNull(myScale.AdjustedTaraDigits);
                myDbCommand.Parameters.Add("adjustedGrossDigits", DbType.Int32).Value = DBUtilities.GetIntOrNull(myScale.AdjustedGrossDigits);
                myDbCommand.Parameters.Add("adjustedContentUnits", DbType.Int32).Value = DBUtilities.GetIntOrNull(myScale.AdjustedContentUnits);
                myDbCommand.Parameters.Add("digitsPerContentUnit", DbType.Int32).Value = myScale.DigitsPerContentUnit;
                myDbCommand.Parameters.Add("active", DbType.Int32).Value = myScale.Active;
                myDbCommand.Parameters.Add("capacity", DbType.Int32).Value = myScale.Capacity;
                myDbCommand.Parameters.Add("info", DbType.String).Value = myScale.Info;

                retlng = myDbCommand.ExecuteNonQuery();
                // After a write that did not report -1, the passed Scale gets the module number
                // and an Id taken from GetIndexOfRow on the Scales table's id column.
                if (retlng != -1)
                {
                    myScale.ModuleNr = smartProduct.ModuleNr;
                    myScale.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "Scales", "id");
                }
            }

            return retlng;
        }
        #endregion
    }
}
