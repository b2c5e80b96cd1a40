/*
 * Maps rows of the Locks table in a module's CONFIG_MODULE database to Lock objects and back, and
 * addresses each row by SQLite's rowid. NewSmartProduct builds a Lock from one reader row and also
 * fetches its default user as a separate product. UpdateData, AddData and DeleteData each open a
 * command on the module's connection and write one row. AddData copies the new rowid into the
 * Lock, and DeleteData matches on that rowid.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using System.Data;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
	public class LockFactory : SmartFactory
	{

		public LockFactory()
		{
			sqlTableName = "Locks";
			// SQLite's SELECT * leaves out the implicit rowid, so it is named explicitly for
			// NewSmartProduct to read as ROWID.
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
			// The default user comes from DBUtilities.CreateSmartProduct, given a DBKey of this
			// module and DEFAULTUSERID, and is attached after the initializer.
			@lock.SetDefaultUser((User)DBUtilities.CreateSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "DEFAULTUSERID")), typeof(User)));
			return @lock;
		}

		internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
		{
			int result = -1;
			Lock @lock = (Lock)smartProduct;
			using (SQLiteCommand sQLiteCommand = new(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
				SqlCommandGenerator sqlCommandGenerator = new(sQLiteCommand, "Locks", false);
				// The row is matched on dbKey.Key1, the only parameter flagged true, and not on
				// @lock.RowID.
				sqlCommandGenerator.AddParameterInt32("rowid", dbKey.Key1.KeyInt32, true);
				sqlCommandGenerator.AddParameterInt32("type", (int)@lock.Type, false);
				sqlCommandGenerator.AddParameterInt32("lockIndex", @lock.LockIndex, false);
				// A Lock without a default user writes a null defaultUserId instead of
				// dereferencing DefaultUser.
				if (@lock.DefaultUser == null)
				{
					sqlCommandGenerator.AddParameterInt32("defaultUserId", null, false);
				}
				else
				{
					sqlCommandGenerator.AddParameterInt32("defaultUserId", @lock.DefaultUser.Id, false);
				}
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
			using (SQLiteCommand sQLiteCommand = new(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
				// rowid is left out of the insert so SQLite assigns it, and each :name placeholder
				// is bound by a parameter of the same name below.
				sQLiteCommand.CommandText = "INSERT INTO Locks (type, lockIndex, defaultUserId, lockGroup, announceToIp, showInverted) VALUES (:type, :lockIndex, :defaultUserId, :lockGroup, :announceToIp, :showInverted)";
				_ = sQLiteCommand.Parameters.Add("type", DbType.Int32).Value = @lock.Type;
				_ = sQLiteCommand.Parameters.Add("lockIndex", DbType.Int32).Value = @lock.LockIndex;

				if (@lock.DefaultUser == null)
				{
					_ = sQLiteCommand.Parameters.Add("defaultUserId", DbType.Int32).Value = null;
				}
				else
				{
					_ = sQLiteCommand.Parameters.Add("defaultUserId", DbType.Int32).Value = @lock.DefaultUser.Id;
				}
				_ = sQLiteCommand.Parameters.Add("lockGroup", DbType.Int32).Value = DBUtilities.GetIntOrNull(@lock.LockGroup);
				_ = sQLiteCommand.Parameters.Add("announceToIp", DbType.String).Value = @lock.AnnounceToIp;
				_ = sQLiteCommand.Parameters.Add("showInverted", DbType.Boolean).Value = @lock.ShowInverted;

				result = sQLiteCommand.ExecuteNonQuery();
				// On success the connection's LastInsertRowId is stored as the Lock's RowID.
				if (result != -1)
				{
					@lock.RowID = (int)GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr).LastInsertRowId;
				}
			}
			return result;
		}

		internal override int DeleteData(SmartProduct smartProduct)
		{
			int result = -1;
			Lock @lock = (Lock)smartProduct;
			using (SQLiteCommand sQLiteCommand = new(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
				sQLiteCommand.CommandText = "DELETE FROM Locks WHERE rowid=:rowid";
				_ = sQLiteCommand.Parameters.Add("rowid", DbType.Int32).Value = @lock.RowID;
				result = sQLiteCommand.ExecuteNonQuery();
			}
			return result;
		}

		/// <summary>
		/// Finds each LOCKINDEX that occurs in exactly two Locks rows, then deletes the rows with
		/// that index whose type is LOCK_TYPE_RELATED_CAN_DISPLAY. An index present three times is
		/// skipped, because the count must equal 2. Only the row count of the last delete is
		/// returned, or -1 if no index qualified. For example, indexes 4 and 9 each twice, with one
		/// such row each, returns 1.
		/// </summary>
		public int DeleteDoubleEntry_RELATED_CAN_DISPLAY()
		{
			int result = -1;
			using (SQLiteCommand sQLiteCommandFindDoubleEntries = new(GetConnection(DbId.CONFIG_MODULE, DataLoaderFactory.Instance.GetActiveModuleNr())))
			{
				sQLiteCommandFindDoubleEntries.CommandText = "select LOCKINDEX from (select LOCKINDEX, count(LOCKINDEX) as c from Locks group By LOCKINDEX) where c = 2";
				SQLiteDataReader sQLiteDataReaderFindDoubleEntries = sQLiteCommandFindDoubleEntries.ExecuteReader();
				while (sQLiteDataReaderFindDoubleEntries.Read())
				{
					int lockIndex = DBUtilities.GetInt32FieldValue(sQLiteDataReaderFindDoubleEntries, 0);
					// An index that reads back as int.MinValue from GetInt32FieldValue is skipped.
					if (lockIndex != int.MinValue)
					{
						using (SQLiteCommand sQLiteCommand = new(GetConnection(DbId.CONFIG_MODULE, DataLoaderFactory.Instance.GetActiveModuleNr())))
						{
							sQLiteCommand.CommandText = "DELETE FROM Locks WHERE lockIndex=:lockIndex and type=:type";
							_ = sQLiteCommand.Parameters.Add("lockIndex", DbType.Int32).Value = lockIndex;
							_ = sQLiteCommand.Parameters.Add("type", DbType.Int32).Value = LockTypeEnum.LOCK_TYPE_RELATED_CAN_DISPLAY;
							result = sQLiteCommand.ExecuteNonQuery();
						}
					}
				}
			}
			return result;
		}

	}
}
