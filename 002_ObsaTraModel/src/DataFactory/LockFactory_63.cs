/*
 * Reads and writes Locks rows like LockFactory but leaves out the defaultUserId column entirely.
 * Reading, updating and inserting are overridden to drop that column. DeleteData and
 * DeleteDoubleEntry_RELATED_CAN_DISPLAY are inherited unchanged, so deletes still go by rowid.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using System.Data;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
	public class LockFactory_63 : LockFactory
	{
		public LockFactory_63()
		{
			// The base constructor has already set these same two values, and they are assigned
			// again here.
			sqlTableName = "Locks";
			sqlSelectText = "SELECT rowid, * FROM Locks";
		}

		protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
		{
			Lock @lock = new(moduleNr)
			{
				ModuleNr = moduleNr,
				RowID = GetInt32FieldValue(sQLiteDataReader, "ROWID"),
				Type = (LockTypeEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE"),
				LockIndex = GetInt32FieldValue(sQLiteDataReader, "LOCKINDEX"),
				LockGroup = GetInt32FieldValue(sQLiteDataReader, "LOCKGROUP"),
				AnnounceToIp = GetStringFieldValue(sQLiteDataReader, "ANNOUNCETOIP"),
				ShowInverted = GetBooleanFieldValue(sQLiteDataReader, "SHOWINVERTED"),
			};
			// No default user is looked up or set here, unlike in the base class.
			return @lock;
		}

		internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
		{
			int result = -1;
			Lock @lock = (Lock)smartProduct;
			using (SQLiteCommand sQLiteCommand = new(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
				SqlCommandGenerator sqlCommandGenerator = new(sQLiteCommand, "Locks", false);
				// As in the base, the row is matched on dbKey.Key1, but defaultUserId is not among
				// the parameters this update writes.
				sqlCommandGenerator.AddParameterInt32("rowid", dbKey.Key1.KeyInt32, true);
				sqlCommandGenerator.AddParameterInt32("type", (int)@lock.Type, false);
				sqlCommandGenerator.AddParameterInt32("lockIndex", @lock.LockIndex, false);
				sqlCommandGenerator.AddParameterInt32("lockGroup", @lock.LockGroup, false);
				sqlCommandGenerator.AddParameterString("announceToIp", @lock.AnnounceToIp, false);
				sqlCommandGenerator.AddParameterBoolean("showInverted", @lock.ShowInverted, false);
				result = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
			}
			return result;
		}

		internal override int AddData(SmartProduct smartProduct)
		{
			int result = -1;
			Lock @lock = (Lock)smartProduct;
			using (SQLiteCommand sqLiteCommand = new(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
				// Inserted rows get no defaultUserId. SQLite assigns the rowid, and on success it
				// is copied into the Lock, so inherited deletes can find the row.
				sqLiteCommand.CommandText = "INSERT INTO Locks (type, lockIndex, lockGroup, announceToIp, showInverted) VALUES (:type, :lockIndex, :lockGroup, :announceToIp, :showInverted)";
				_ = sqLiteCommand.Parameters.Add("type", DbType.Int32).Value = @lock.Type;
				_ = sqLiteCommand.Parameters.Add("lockIndex", DbType.Int32).Value = @lock.LockIndex;
				_ = sqLiteCommand.Parameters.Add("lockGroup", DbType.Int32).Value = DBUtilities.GetIntOrNull(@lock.LockGroup);
				_ = sqLiteCommand.Parameters.Add("announceToIp", DbType.String).Value = @lock.AnnounceToIp;
				_ = sqLiteCommand.Parameters.Add("showInverted", DbType.Boolean).Value = @lock.ShowInverted;

				result = sqLiteCommand.ExecuteNonQuery();
				if (result != -1)
				{
					@lock.RowID = (int)GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr).LastInsertRowId;
				}
			}
			return result;
		}
	}
}
