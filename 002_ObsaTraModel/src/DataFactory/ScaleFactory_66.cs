/*
 * Extends the Scale mapping of ScaleFactory_65 with the unit, format and scalingFactor columns.
 * NewSmartProduct reuses the base reader mapping and then reads the three extra columns. AddData
 * and both UpdateData methods are written out again in full with those columns added. The private
 * UpdateData has to be repeated because the base one is private and is called only by the base
 * internal UpdateData. Overriding the internal method here is what makes updates include the new
 * columns.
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
	/// <summary>
	/// Scale factory, the scale factory is a class containing files tot create
	/// and or manage the scales that are used in the system.
	/// </summary>
	public class ScaleFactory_66 : ScaleFactory_65
	{
		#region Create SmartScale Object
		/// <summary>
		/// Calls the base mapping first, which reads every ScaleFactory_65 column from the same
		/// row, then casts the result to Scale. The cast holds because the base method constructs a
		/// Scale.
		/// </summary>
		protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
		{
			Scale newScale = (Scale)base.NewSmartProduct(moduleNr, sQLiteDataReader);

			// Unit falls back to string.Empty, like Info; Format and ScalingFactor take no
			// fallback argument.
			newScale.Unit = GetStringFieldValue(sQLiteDataReader, "UNIT", string.Empty);
			newScale.Format = GetInt32FieldValue(sQLiteDataReader, "FORMAT");
			// ScalingFactor is the only floating-point column; it is read with GetDoubleFieldValue
			// and written with DbType.Double.
			newScale.ScalingFactor = GetDoubleFieldValue(sQLiteDataReader, "SCALINGFACTOR");

			return newScale;
		}
		#endregion
#region Update DB for SmartScale Object
        /// <summary>
        /// Same update as the ScaleFactory_65 version, plus unit, format and scalingFactor. It does
        /// not replace the base method with the same signature, which stays private to
        /// ScaleFactory_65; this one is reached only through the internal UpdateData below.
        /// </summary>
        private int UpdateData(DBKey dbKey, Scale myScale, SQLiteCommand command)
        {
            SqlCommandGenerator newCommand = new SqlCommandGenerator(command, this.sqlTableName); // sqlTableName = "Scales"

            // The key comes from dbKey.Key1 and carries the extra true argument; every other
            // parameter is a column value taken from myScale.
            newCommand.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
            newCommand.AddParameterInt32("canNodeId", myScale.CanNode.Id);
            newCommand.AddParameterInt32("number", myScale.Number);
            newCommand.AddParameterString("name", myScale.Name);
            newCommand.AddParameterInt32("mode", (int)myScale.Mode);

            // Door and pool are optional, and an absent one goes through the AddParameterInt32
            // overload without a value. CanNode above has no such check, so it must be set.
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
            // These are the three columns added in this class; like the rest, they are registered
            // before GetUpdateCommand is called.
            newCommand.AddParameterString("unit", myScale.Unit);
            newCommand.AddParameterInt32("format", myScale.Format);
            newCommand.AddParameterDouble("scalingFactor", myScale.ScalingFactor);

            var dbCommand = newCommand.GetUpdateCommand();
            return dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// This override must stay in this class. Without it, the inherited
        /// ScaleFactory_65.UpdateData would call its own private helper and leave out unit, format
        /// and scalingFactor. It casts to Scale, opens a command on the module's config connection
        /// and returns the affected row count.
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
        /// Inserts a full Scale row including the three newer columns. Like the base version, it
        /// leaves out id and reads it back afterwards.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
			int retlng = -1;

			Scale myScale = (Scale)smartProduct;

            using (var myDbCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{

				// The column list and the VALUES placeholders must keep the same order and the
				// same names as the parameters bound below. unit, format and scalingFactor are
				// appended at the end of both lists.
				myDbCommand.CommandText = "INSERT INTO " + this.sqlTableName + " (canNodeId, number, name, mode, doorId, containerScalePoolId, relevanceTimeoutSeconds, relevanceThresholdDigits, validityThresholdDigits, driftThresholdDigits, driftLimitMl, adjustedTaraDigits, adjustedGrossDigits, adjustedContentUnits, digitsPerContentUnit, active, capacity, info, unit, format, scalingFactor)";
				myDbCommand.CommandText += " VALUES (:canNodeId, :number, :name, :mode, :doorId, :containerScalePoolId, :relevanceTimeoutSeconds, :relevanceThresholdDigits, :validityThresholdDigits, :driftThresholdDigits, :driftLimitMl, :adjustedTaraDigits, :adjustedGrossDigits, :adjustedContentUnits, :digitsPerContentUnit, :active, :capacity, :info, :unit, :format, :scalingFactor)";

				myDbCommand.Parameters.Add("canNodeId", DbType.Int32).Value = myScale.CanNode.Id;
				myDbCommand.Parameters.Add("number", DbType.Int32).Value = myScale.Number;
				myDbCommand.Parameters.Add("name", DbType.String).Value = myScale.Name;
				myDbCommand.Parameters.Add("mode", DbType.Int32).Value = myScale.Mode;
				// A missing door is stored as null, as the update does.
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
                // Only these three adjusted values are wrapped in DBUtilities.GetIntOrNull before
                // binding.
                myDbCommand.Parameters.Add("adjustedTaraDigits", DbType.Int32).Value = DBUtilities.GetIntOrNull(myScale.AdjustedTaraDigits);
                myDbCommand.Parameters.Add("adjustedGrossDigits", DbType.Int32).Value = DBUtilities.GetIntOrNull(myScale.AdjustedGrossDigits);
                myDbCommand.Parameters.Add("adjustedContentUnits", DbType.Int32).Value = DBUtilities.GetIntOrNull(myScale.AdjustedContentUnits);
                myDbCommand.Parameters.Add("digitsPerContentUnit", DbType.Int32).Value = myScale.DigitsPerContentUnit;
				myDbCommand.Parameters.Add("active", DbType.Int32).Value = myScale.Active;
				myDbCommand.Parameters.Add("capacity", DbType.Int32).Value = myScale.Capacity;
				myDbCommand.Parameters.Add("info", DbType.String).Value = myScale.Info;
				myDbCommand.Parameters.Add("unit", DbType.String).Value = myScale.Unit;
				myDbCommand.Parameters.Add("format", DbType.Int32).Value = myScale.Format;
				myDbCommand.Parameters.Add("scalingFactor", DbType.Double).Value = myScale.ScalingFactor;

				retlng = myDbCommand.ExecuteNonQuery();
				// On any result other than -1, the object is given the module number and the Id
				// found by GetIndexOfRow on the Scales id column.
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
