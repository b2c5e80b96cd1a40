/*
 * Maps rows of the CanNodes table in a module's configuration database to CanNode objects and
 * back. The select sorts by bus id, so products come in bus order. Each row sets plain properties
 * directly, sets product code, serial and revision numbers through setters, and builds a
 * LockDisplayLock from the lock type and index. Updates match on a key passed in, inserts write
 * the new id back to the node, and two deletes remove rows either by id or by bus id. Every
 * command runs on the CONFIG_MODULE connection of the node's module and returns the affected row
 * count.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory {
    public class CanNodeFactory : SmartFactory {
        /// <summary>
        /// Rows come sorted by BUSID, so anything built from this load sees the nodes in ascending
        /// bus id order.
        /// </summary>
        public CanNodeFactory() {
            sqlTableName = "CanNodes";
            sqlSelectText = "SELECT * FROM " + sqlTableName + "  ORDER BY BUSID";
        }

        /// <summary>
        /// DoNotTouch and NodeInactive are not read from the row and start false for every loaded
        /// node.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader) {
            CanNode myCanNode = new CanNode(moduleNr) {
                ModuleNr = moduleNr,
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                BusId = GetInt32FieldValue(sQLiteDataReader, "BUSID"),
                Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION"),
                Type = (CanNodeTypeEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE"),
                State0 = GetInt64FieldValue(sQLiteDataReader, "STATE0"),
                State1 = GetInt64FieldValue(sQLiteDataReader, "STATE1"),
                UpdateIntervalMs = GetInt32FieldValue(sQLiteDataReader, "UPDATEINTERVALMS"),
                AutoCleaning = GetBooleanFieldValue(sQLiteDataReader, "AUTOCLEANING"),
                CanManualTerminated = GetBooleanFieldValue(sQLiteDataReader, "CANMANUALTERMINATED"),
                DoNotTouch = false,
                NodeInactive = false
            };
            myCanNode.SetProductCode(GetInt64FieldValue(sQLiteDataReader, "PRODUCTCODE"));
            myCanNode.SetSerialNumber(GetInt64FieldValue(sQLiteDataReader, "SERIALNUMBER"));
            myCanNode.SetRevisionNumber(GetInt64FieldValue(sQLiteDataReader, "REVISIONNUMBER"));
            // A lock object is built for every row, even when LOCKTYPE and LOCKINDEX are both 0,
            // the values written for a node without a lock.
            myCanNode.LockDisplayLock = new LockDisplayLock(moduleNr, (LockTypeEnum)GetInt32FieldValue(sQLiteDataReader, "LOCKTYPE"), GetInt32FieldValue(sQLiteDataReader, "LOCKINDEX"));

            return myCanNode;
        }

        /// <summary>
        /// Writes the node back to the row whose id is dbKey.Key1. serialNumber and revisionNumber
        /// are not part of this update, so only AddData stores them, while productCode is rewritten
        /// each time.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey) {
            int countLinesAffected = -1;
            CanNode myCanNode = (CanNode)smartProduct;
            using (SQLiteCommand sqlCmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
#pragma warning disable CS8602
                SqlCommandGenerator generator = new SqlCommandGenerator(sqlCmd, "CanNodes", false);
                generator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                generator.AddParameterInt32("busId", myCanNode.BusId, false);
                generator.AddParameterInt64("productCode", myCanNode.ProductCode.LongValue, false);
                generator.AddParameterString("description", myCanNode.Description, false);
                generator.AddParameterInt32("type", (int)myCanNode.Type, false);
                generator.AddParameterInt64("state0", myCanNode.State0, false);
                generator.AddParameterInt64("state1", myCanNode.State1, false);
                generator.AddParameterInt32("updateIntervalMs", myCanNode.UpdateIntervalMs, false);
                generator.AddParameterBoolean("autoCleaning", myCanNode.AutoCleaning, false);
                // A missing lock is stored as index 0 and type 0. Loading that row gives a
                // LockDisplayLock built from type 0 and index 0, not null, so a null lock does not
                // survive a save and reload.
                if (myCanNode.LockDisplayLock == null) {
                    generator.AddParameterInt32("lockIndex", 0, false);
                    generator.AddParameterInt32("lockType", 0, false);
                } else if (myCanNode.LockDisplayLock != null) {
                    generator.AddParameterInt32("lockIndex", myCanNode.LockDisplayLock.Index, false);
                    generator.AddParameterInt32("lockType", (int)myCanNode.LockDisplayLock.Type, false);
                }
                generator.AddParameterBoolean("canManualTerminated", myCanNode.CanManualTerminated, false);
                countLinesAffected = generator.GetUpdateCommand().ExecuteNonQuery();

#pragma warning restore CS8602
            }
            return countLinesAffected;
        }

        /// <summary>
        /// Does nothing and reports 0 affected rows; because it is virtual, a derived factory can
        /// replace it.
        /// </summary>
        internal virtual int UpdateDoNotToutch(DBKey dbKey, CanNode myCanNode) {
            return 0;
        }

        /// <summary>
        /// Inserts all thirteen columns, serial and revision numbers included. If the count is not
        /// -1, it puts the new id, taken from GetIndexOfRow on the id column, onto the node.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct) {
            int countLinesAffected = -1;
            CanNode myCanNode = (CanNode)smartProduct;
            using (SQLiteCommand sqlCmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
#pragma warning disable CS8602
                sqlCmd.CommandText = "INSERT INTO CanNodes (busId, productCode, serialNumber, revisionNumber, description, type, state0, state1, updateIntervalMs, autoCleaning, lockType, lockIndex, canManualTerminated) VALUES (:busId, :productCode, :serialNumber, :revisionNumber, :description, :type, :state0, :state1, :updateIntervalMs, :autoCleaning, :lockType, :lockIndex, :canManualTerminated)";
                sqlCmd.Parameters.Add("busId", System.Data.DbType.Int32).Value = myCanNode.BusId;
                sqlCmd.Parameters.Add("productCode", System.Data.DbType.Int64).Value = myCanNode.ProductCode.LongValue;
                sqlCmd.Parameters.Add("serialNumber", System.Data.DbType.Int64).Value = myCanNode.SerialNumber.LongValue;
                sqlCmd.Parameters.Add("revisionNumber", System.Data.DbType.Int32).Value = myCanNode.RevisionNumber.LongValue;
                sqlCmd.Parameters.Add("description", System.Data.DbType.String).Value = myCanNode.Description;
                sqlCmd.Parameters.Add("type", System.Data.DbType.Int32).Value = myCanNode.Type;
                sqlCmd.Parameters.Add("state0", System.Data.DbType.Int64).Value = myCanNode.State0;
                sqlCmd.Parameters.Add("state1", System.Data.DbType.Int64).Value = myCanNode.State1;
                sqlCmd.Parameters.Add("updateIntervalMs", System.Data.DbType.Int32).Value = myCanNode.UpdateIntervalMs;
                sqlCmd.Parameters.Add("autoCleaning", System.Data.DbType.Boolean).Value = myCanNode.AutoCleaning;
                sqlCmd.Parameters.Add("canManualTerminated", System.Data.DbType.Boolean).Value = myCanNode.CanManualTerminated;

                // Same rule for a missing lock as in UpdateData: index and type are both stored as
                // 0.
                if (myCanNode.LockDisplayLock == null) {
                    sqlCmd.Parameters.Add("lockIndex", System.Data.DbType.Int32).Value = 0;
                    sqlCmd.Parameters.Add("lockType", System.Data.DbType.Int32).Value = 0;
                } else if (myCanNode.LockDisplayLock != null) {
                    sqlCmd.Parameters.Add("lockIndex", System.Data.DbType.Int32).Value = myCanNode.LockDisplayLock.Index;
                    sqlCmd.Parameters.Add("lockType", System.Data.DbType.Int32).Value = myCanNode.LockDisplayLock.Type;
                }
                countLinesAffected = sqlCmd.ExecuteNonQuery();
                if (countLinesAffected != -1) {
                    myCanNode.ModuleNr = smartProduct.ModuleNr;
                    myCanNode.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "CanNodes", "id");
                }
#pragma warning restore CS8602
            }
            return countLinesAffected;
        }

        /// <summary>
        /// Deletes by the node's own Id, unlike UpdateData, which takes the key from dbKey; returns
        /// 0 if no row has that id.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct) {
            int countLinesAffected = -1;
            CanNode myCanNode = (CanNode)smartProduct;
            using (SQLiteCommand sqlCmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                sqlCmd.CommandText = "DELETE FROM CanNodes WHERE id=:id";
                sqlCmd.Parameters.Add("id", System.Data.DbType.Int32).Value = myCanNode.Id;
                countLinesAffected = sqlCmd.ExecuteNonQuery();
            }
            return countLinesAffected;
        }

        /// <summary>
        /// Deletes by bus id, so every row with the node's BusId is removed whatever its id; if bus
        /// ids repeat, the returned count can exceed one.
        /// </summary>
        internal int DeleteCanNodeByBusId(SmartProduct smartProduct) {
            int countLinesAffected = -1;
            CanNode myCanNode = (CanNode)smartProduct;
            using (SQLiteCommand sqlCmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                sqlCmd.CommandText = "DELETE FROM CanNodes WHERE busId=:busId";
                sqlCmd.Parameters.Add("busId", System.Data.DbType.Int32).Value = myCanNode.BusId;
                countLinesAffected = sqlCmd.ExecuteNonQuery();
            }
            return countLinesAffected;
        }
    }
}
