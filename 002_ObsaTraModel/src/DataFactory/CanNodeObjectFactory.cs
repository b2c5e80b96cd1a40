/*
 * Maps rows of the CanNodeObjects table to CanNodeObject instances and writes them back to the
 * CONFIG_MODULE database of each object's module number. Rows have no single id column: canNodeId,
 * objectIndex and subIndex together identify a row, and every update and delete matches on these
 * three. One UpdateData overload keeps the key and rewrites the other columns, while the other
 * moves a row to a new key. Null arguments make the write methods return -1 without touching the
 * database.
 */
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
	public class CanNodeObjectFactory : SmartFactory
	{
		public CanNodeObjectFactory()
		{
			// sqlTableName is set before sqlSelectText is built from it, and all SQL in this class
			// uses sqlTableName, so changing the table name here changes every statement.
			this.sqlTableName = "CanNodeObjects";
			this.sqlSelectText = "SELECT * FROM " + this.sqlTableName;
		}

	 protected override SmartProduct NewSmartProduct(short moduleNr , SQLiteDataReader sQLiteDataReader)
	    {
		// Reads one row at the reader's current position; moduleNr comes from the caller, not from
		// a column.
		return new CanNodeObject(moduleNr)
			{
				CanNodeId = GetInt32FieldValue(sQLiteDataReader, "CANNODEID"),
				ObjectIndex = GetInt32FieldValue(sQLiteDataReader, "OBJECTINDEX"),
				SubIndex = GetInt32FieldValue(sQLiteDataReader, "SUBINDEX"),
				Value = GetInt32FieldValue(sQLiteDataReader, "VALUE"),
				Length = GetInt32FieldValue(sQLiteDataReader, "LENGTH"),
				Comment = GetStringFieldValue(sQLiteDataReader, "COMMENT")
			};
	}


		//===============================================================================================
		//Db - Conection
		//===============================================================================================


		internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
		{
			int result = -1;
			CanNodeObject canNodeObject = (CanNodeObject) smartProduct;
			using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
				// Because the three key columns only select the row, this overload cannot change
				// them; changing canNodeId, objectIndex or subIndex needs the two-object overload
				// below.
				SqlCommandGenerator sqlCommandCreater = new SqlCommandGenerator(command, sqlTableName, false);
				sqlCommandCreater.AddParameterInt32("canNodeId", canNodeObject.CanNodeId, true); //CanNodeId == Key
				sqlCommandCreater.AddParameterInt32("objectIndex", canNodeObject.ObjectIndex, true); //ObjectIndex == Key
				sqlCommandCreater.AddParameterInt32("subIndex", canNodeObject.SubIndex, true); //SubIndex == Key
				sqlCommandCreater.AddParameterInt32("value", canNodeObject.Value, false);
				sqlCommandCreater.AddParameterInt32("length", canNodeObject.Length, false);
				sqlCommandCreater.AddParameterString("comment", canNodeObject.Comment, false);
				result = sqlCommandCreater.GetUpdateCommand().ExecuteNonQuery();
			}
			return result;
		}

		/// <summary>
		/// Each key column is added twice, once flagged as key with the old value and once as a
		/// field with the new value. For example, old (5, 100, 1) and new (5, 100, 2) with value 7
		/// turn row 5/100/1 into 5/100/2 holding value 7, plus the new length and comment.
		/// </summary>
		internal  int UpdateData(CanNodeObject oldCanNodeObject, CanNodeObject newCanNodeObject)
		{
			if (oldCanNodeObject == null || newCanNodeObject == null)
			{
				return -1;
			}
			int result = -1;
			// The connection is chosen from the old object's ModuleNr; the new object's ModuleNr
			// is not used.
			using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, oldCanNodeObject.ModuleNr)))
			{
				SqlCommandGenerator sqlCommandCreater = new SqlCommandGenerator(command, sqlTableName, false);
				//old key values
				sqlCommandCreater.AddParameterInt32("canNodeId", oldCanNodeObject.CanNodeId, true); //CanNodeId == Key
				sqlCommandCreater.AddParameterInt32("objectIndex", oldCanNodeObject.ObjectIndex, true); //ObjectIndex == Key
				sqlCommandCreater.AddParameterInt32("subIndex", oldCanNodeObject.SubIndex, true); //SubIndex == Key
				//new field values
				sqlCommandCreater.AddParameterInt32("canNodeId", newCanNodeObject.CanNodeId, false);
				sqlCommandCreater.AddParameterInt32("objectIndex", newCanNodeObject.ObjectIndex, false);
				sqlCommandCreater.AddParameterInt32("subIndex", newCanNodeObject.SubIndex, false);
				sqlCommandCreater.AddParameterInt32("value", newCanNodeObject.Value, false);
				sqlCommandCreater.AddParameterInt32("length", newCanNodeObject.Length, false);
				sqlCommandCreater.AddParameterString("comment", newCanNodeObject.Comment, false);
				result = sqlCommandCreater.GetUpdateCommand().ExecuteNonQuery();
			}

			return result;
		}


		/// <summary>
		/// Inserts a row with all six columns given explicitly; unlike CanNode, nothing is read
		/// back after the insert, and the returned value is the row count.
		/// </summary>
		internal override int AddData(SmartProduct smartProduct)
		{
			if (smartProduct == null)
			{
				return -1;
			}
			int number = -1;
			CanNodeObject canNodeObject = (CanNodeObject) smartProduct;
			using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
				command.CommandText = "INSERT INTO " + sqlTableName + " (canNodeId, objectIndex, subIndex, value, length, comment) VALUES(:canNodeId, :objectIndex, :subIndex, :value, :length, :comment)";
				command.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = canNodeObject.CanNodeId;
				command.Parameters.Add("objectIndex", System.Data.DbType.Int32).Value = canNodeObject.ObjectIndex;
				command.Parameters.Add("subIndex", System.Data.DbType.Int32).Value = canNodeObject.SubIndex;
				command.Parameters.Add("value", System.Data.DbType.Int32).Value = canNodeObject.Value;
				command.Parameters.Add("length", System.Data.DbType.Int32).Value = canNodeObject.Length;
				command.Parameters.Add("comment", System.Data.DbType.String).Value = canNodeObject.Comment;
				number = command.ExecuteNonQuery();
			}
			return number;
		}

		/// <summary>
		/// Deletes the row matching all three key columns and returns the number of rows removed,
		/// which is 0 when none matched.
		/// </summary>
		internal override int DeleteData(SmartProduct smartProduct)
		{
			if (smartProduct == null)
			{
				return -1;
			}
			int number = -1;
			CanNodeObject canNodeObject = (CanNodeObject) smartProduct;
			using (SQLiteCommand command = new SQLiteCommand(base.GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
				command.CommandText = "DELETE FROM " + this.sqlTableName + " WHERE canNodeId=:canNodeId AND objectIndex=:objectIndex AND subIndex=:subIndex";
				command.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = canNodeObject.CanNodeId;
				command.Parameters.Add("objectIndex", System.Data.DbType.Int32).Value = canNodeObject.ObjectIndex;
				command.Parameters.Add("subIndex", System.Data.DbType.Int32).Value = canNodeObject.SubIndex;
				number = command.ExecuteNonQuery();
			}
			return number;
		}
	}
}
