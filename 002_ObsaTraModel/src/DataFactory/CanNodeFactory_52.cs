/*
 * Turns rows of the CanNodes table into CanNode objects and writes CanNode objects back to that
 * table in the CONFIG_MODULE database of the product's module number. NewSmartProduct reads one
 * row at a time. UpdateData rewrites all columns of the row whose id comes from the DBKey,
 * UpdateDoNotToutch rewrites only the doNotTouch flag, and AddData inserts a new row and then
 * stores the database's row index as the node's Id. Each write opens its own command on the
 * module's connection and returns the row count from ExecuteNonQuery.
 */
using System.Data.SQLite;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
	public class CanNodeFactory_52 : CanNodeFactory
	{
		private readonly int actBusDomain = 0;

		public CanNodeFactory_52()
		{
			// The active bus domain is fetched once, when the factory is built, and kept for the
			// lifetime of this instance.
			actBusDomain = DataLoaderFactory.Instance.GetActivBusDomain();
		}


	 /// <summary>
	 /// Builds one CanNode from the reader's current row; the column names read here must match the
	 /// CanNodes schema.
	 /// </summary>
	 protected override SmartProduct NewSmartProduct(short moduleNr , SQLiteDataReader sQLiteDataReader)
	 {
			CanNode canNode = new CanNode(moduleNr)
			{
				ModuleNr = moduleNr,
				Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
				BusId = GetInt32FieldValue(sQLiteDataReader, "BUSID"),
				Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION"),
				Type = (CanNodeTypeEnum) GetInt32FieldValue(sQLiteDataReader, "TYPE"),
				State0 = GetInt64FieldValue(sQLiteDataReader, "STATE0"),
				State1 = GetInt64FieldValue(sQLiteDataReader, "STATE1"),
				UpdateIntervalMs = GetInt32FieldValue(sQLiteDataReader, "UPDATEINTERVALMS"),
				AutoCleaning = GetBooleanFieldValue(sQLiteDataReader, "AUTOCLEANING"),
				CanManualTerminated = GetBooleanFieldValue(sQLiteDataReader, "CANMANUALTERMINATED"),
				DoNotTouch = GetBooleanFieldValue(sQLiteDataReader, "DONOTTOUCH"),
				NodeInactive = GetBooleanFieldValue(sQLiteDataReader, "NODEINACTIVE"),
			};
			canNode.SetProductCode(GetInt64FieldValue(sQLiteDataReader, "PRODUCTCODE"));
			canNode.SetSerialNumber(GetInt64FieldValue(sQLiteDataReader, "SERIALNUMBER"));
			canNode.SetRevisionNumber(GetInt32FieldValue(sQLiteDataReader, "REVISIONNUMBER"));
			// A LockDisplayLock is always created, even for rows stored without a lock: a node
			// saved with a null lock is written as lockType 0 and lockIndex 0, and reading that
			// row back gives a non-null lock with type 0 and index 0.
			canNode.LockDisplayLock = new LockDisplayLock(moduleNr , (LockTypeEnum) GetInt32FieldValue(sQLiteDataReader, "LOCKTYPE"), GetInt32FieldValue(sQLiteDataReader, "LOCKINDEX"));
			return canNode;
	}


		//===============================================================================================
		//Db - Conection
		//===============================================================================================
		internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
		{
			int result = -1;
			CanNode myCanNode = (CanNode) smartProduct;
			// The command is bound to the CONFIG_MODULE connection for the product's module and is
			// disposed after the update; the cast above throws if the product is not a CanNode.
			using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
				result = this.UpdateData(dbKey, myCanNode, command);
			}

			return result;
		}

	/// <summary>
	/// Fills in the update for one CanNode row and runs it; the result is the number of rows
	/// changed, so 0 means no row had the given id.
	/// </summary>
	private int UpdateData(DBKey dbKey, CanNode myCanNode, SQLiteCommand command)
		{
			SqlCommandGenerator sqlCommandCreater = new SqlCommandGenerator(command, "CanNodes", false);
			// The id flagged as key selects the row and comes from dbKey rather than myCanNode.Id,
			// so the caller decides which row is overwritten.
			sqlCommandCreater.AddParameterInt32("id", dbKey.Key1.KeyInt32, true); 
			
			sqlCommandCreater.AddParameterInt32("busId", myCanNode.BusId, false); 
			sqlCommandCreater.AddParameterInt64("productCode", myCanNode.ProductCode.LongValue, false);
			// Serial number and revision number are written only when DoNotTouch is true; with
			// DoNotTouch false those two columns keep their stored values, while productCode is
			// written in both cases.
			if (myCanNode.DoNotTouch)
			{
				sqlCommandCreater.AddParameterInt64("productCode", myCanNode.ProductCode.LongValue, false);
				sqlCommandCreater.AddParameterInt64("serialNumber", myCanNode.SerialNumber.LongValue, false);
				sqlCommandCreater.AddParameterInt64("revisionNumber", myCanNode.RevisionNumber.LongValue, false);
			}
			sqlCommandCreater.AddParameterString("description", myCanNode.Description, false); 
			sqlCommandCreater.AddParameterInt32("type", (int) myCanNode.Type, false); 			
			sqlCommandCreater.AddParameterInt64("state0", myCanNode.State0, false);
			sqlCommandCreater.AddParameterInt64("state1", myCanNode.State1, false);
			sqlCommandCreater.AddParameterInt32("updateIntervalMs", myCanNode.UpdateIntervalMs, false); 
			sqlCommandCreater.AddParameterBoolean("autoCleaning", myCanNode.AutoCleaning, false);
			// A missing lock is stored as index 0 and type 0, the same values AddData uses.
			if (myCanNode.LockDisplayLock == null)
			{
				sqlCommandCreater.AddParameterInt32("lockIndex", 0, false);
				sqlCommandCreater.AddParameterInt32("lockType", 0, false);
			}
			else if (myCanNode.LockDisplayLock != null)
			{
				sqlCommandCreater.AddParameterInt32("lockIndex", myCanNode.LockDisplayLock.Index, false);
				sqlCommandCreater.AddParameterInt32("lockType", (int) myCanNode.LockDisplayLock.Type, false);
			}

			sqlCommandCreater.AddParameterBoolean("canManualTerminated", myCanNode.CanManualTerminated, false);
			sqlCommandCreater.AddParameterBoolean("doNotTouch", myCanNode.DoNotTouch, false);
			sqlCommandCreater.AddParameterBoolean("nodeInactive", myCanNode.NodeInactive, false);
			return sqlCommandCreater.GetUpdateCommand().ExecuteNonQuery();
		}

		
		/// <summary>
		/// Changes only the doNotTouch column of the row with id dbKey.Key1; every other column of
		/// that row is left as it is.
		/// </summary>
		internal override int UpdateDoNotToutch(DBKey dbKey, ObsaTra.Model.Data.CanNode myCanNode)
		{
			int result;
			using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, myCanNode.ModuleNr)))
			{
				SqlCommandGenerator sqlCommandCreater = new SqlCommandGenerator(command, "CanNodes", false);
				sqlCommandCreater.AddParameterInt32("id", dbKey.Key1.KeyInt32, true); 			
				sqlCommandCreater.AddParameterBoolean("doNotTouch", myCanNode.DoNotTouch, false);
				result = sqlCommandCreater.GetUpdateCommand().ExecuteNonQuery();
			}
			return result;
		}

		/// <summary>
		/// Inserts the node as a new row; the id column is not in the column list, so its value
		/// comes from the database and is read back afterwards.
		/// </summary>
		internal override int AddData(SmartProduct smartProduct)
		{
			int number = -1;
			CanNode myCanNode = (CanNode) smartProduct;
			using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
				// Values are bound by name through the colon-prefixed placeholders, so the order
				// of the Parameters.Add calls below does not need to match the column order.
				command.CommandText = @"INSERT INTO CanNodes (busId, productCode, serialNumber, revisionNumber, description, type, state0, state1, updateIntervalMs, autoCleaning, lockType, lockIndex, canManualTerminated, doNotTouch, nodeInactive) VALUES (:busId, :productCode, :serialNumber, :revisionNumber, :description, :type, :state0, :state1, :updateIntervalMs, :autoCleaning, :lockType, :lockIndex, :canManualTerminated, :doNotTouch, :nodeInactive)";
				command.Parameters.Add("busId", System.Data.DbType.Int32).Value = myCanNode.BusId;
				command.Parameters.Add("productCode", System.Data.DbType.Int64).Value = myCanNode.ProductCode.LongValue;
				command.Parameters.Add("serialNumber", System.Data.DbType.Int64).Value = myCanNode.SerialNumber.LongValue;
				command.Parameters.Add("revisionNumber", System.Data.DbType.Int32).Value = myCanNode.RevisionNumber.LongValue;
				command.Parameters.Add("description", System.Data.DbType.String).Value = myCanNode.Description;
				command.Parameters.Add("type", System.Data.DbType.Int32).Value = myCanNode.Type;							
				command.Parameters.Add("state0", System.Data.DbType.Int64).Value = myCanNode.State0;
				command.Parameters.Add("state1", System.Data.DbType.Int64).Value = myCanNode.State1;
				command.Parameters.Add("updateIntervalMs", System.Data.DbType.Int32).Value = myCanNode.UpdateIntervalMs;
				command.Parameters.Add("autoCleaning", System.Data.DbType.Boolean).Value = myCanNode.AutoCleaning;
				command.Parameters.Add("canManualTerminated", System.Data.DbType.Boolean).Value = myCanNode.CanManualTerminated;
				command.Parameters.Add("doNotTouch", System.Data.DbType.Boolean).Value = myCanNode.DoNotTouch;
				command.Parameters.Add("nodeInactive", System.Data.DbType.Boolean).Value = myCanNode.NodeInactive;
				if (myCanNode.LockDisplayLock == null)
				{
					command.Parameters.Add("lockIndex", System.Data.DbType.Int32).Value = 0;
					command.Parameters.Add("lockType", System.Data.DbType.Int32).Value = 0;
				}
				else if (myCanNode.LockDisplayLock != null)
				{
					command.Parameters.Add("lockIndex", System.Data.DbType.Int32).Value = myCanNode.LockDisplayLock.Index;
					command.Parameters.Add("lockType", System.Data.DbType.Int32).Value = myCanNode.LockDisplayLock.Type;
				}
				number = command.ExecuteNonQuery();
				// ModuleNr and Id are refreshed only when ExecuteNonQuery did not report -1; Id is
				// taken from GetIndexOfRow on the module's CanNodes table and its id column.
				if (number != -1)
				{
					///fill the newly created Id with the value from DB
					myCanNode.ModuleNr = smartProduct.ModuleNr;
					myCanNode.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "CanNodes", "id");
				}
			}
			return number;
		}
	}
}
