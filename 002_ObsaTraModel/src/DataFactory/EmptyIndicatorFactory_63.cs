/*
 * Extends EmptyIndicatorFactory to the EmptyIndicators schema that adds the share, type, mode and
 * minAmountMl columns. It keeps the base constructor's table name and select text, and the base
 * DeleteData. Reading decodes the SHARE string into the indicator with ShareCodec.Apply, and
 * writing encodes it again with ShareCodec.ToDbString, so these two calls must stay inverse to
 * each other. Both UpdateData and AddData branch on IsSubscriber: a subscriber is stored with null
 * canNodeId and number, and any other indicator with its CanNode id and number.
 */
using ObsaTra.Model.Data;
using System.Data;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class EmptyIndicatorFactory_63 : EmptyIndicatorFactory
    {
        /// <summary>
        /// Repeats the base mapping instead of calling it, then reads the extra columns, so any
        /// change to the common columns has to be made in both classes.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            EmptyIndicator myEmptyIndicator = new EmptyIndicator(moduleNr);
            myEmptyIndicator.ModuleNr = moduleNr;
            myEmptyIndicator.ModuleNr = moduleNr;
            myEmptyIndicator.Id = GetInt32FieldValue(sQLiteDataReader, "ID");
            myEmptyIndicator.Name = GetStringFieldValue(sQLiteDataReader, "NAME");
            myEmptyIndicator.Number = GetInt32FieldValue(sQLiteDataReader, "NUMBER");
            myEmptyIndicator.State = GetInt32FieldValue(sQLiteDataReader, "STATE");

            // Technische Abhängigkeit
            myEmptyIndicator.SetCanNode(new CanNode(
                    moduleNr,
                    DBUtilities.CreateDbKeyNullable(
                                    moduleNr,
                                    GetInt32FieldValue(sQLiteDataReader, "CANNODEID")
                                    )));
            // ShareCodec.Apply receives the raw SHARE text along with the indicator, whose plain
            // fields and CanNode are already set at this point.
            ShareCodec.Apply(myEmptyIndicator, GetStringFieldValue(sQLiteDataReader, "SHARE"));
            // TYPE and MODE are cast from int without range checks, so an unknown stored value
            // still yields an enum value.
            myEmptyIndicator.Type = (EmptyIndicatorType)GetInt32FieldValue(sQLiteDataReader, "TYPE");
            myEmptyIndicator.Mode = (EmptyIndicatorMode)GetInt32FieldValue(sQLiteDataReader, "MODE");
            myEmptyIndicator.MinAmountMl = GetInt32FieldValue(sQLiteDataReader, "MINAMOUNTML");
            return myEmptyIndicator;
        }
        #region SmartSqlProcesser


        /// <summary>
        /// Works like the base override, but it calls this class's private helper, because the base
        /// helper is private and not reachable from here.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int result = -1;

            EmptyIndicator myEmptyIndicator = (EmptyIndicator)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                result = UpdateData(dbKey, myEmptyIndicator, command);
            }
            return result;
        }

        /// <summary>
        /// For a subscriber, canNodeId and number are passed as null and CanNode is never
        /// dereferenced, so it may be null. Any other indicator needs a CanNode.
        /// </summary>
        private int UpdateData(DBKey dbKey, EmptyIndicator myEmptyIndicator, SQLiteCommand command) {
            SqlCommandGenerator sqlCmd = new SqlCommandGenerator(command, sqlTableName, false);

            sqlCmd.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
            sqlCmd.AddParameterString("name", myEmptyIndicator.Name, false);
            sqlCmd.AddParameterInt32("state", myEmptyIndicator.State, false);
            sqlCmd.AddParameterInt32("type", (int)myEmptyIndicator.Type, false);
            sqlCmd.AddParameterInt32("mode", (int)myEmptyIndicator.Mode, false);
            sqlCmd.AddParameterInt32("minAmountMl", myEmptyIndicator.MinAmountMl, false);
            sqlCmd.AddParameterString("share", ShareCodec.ToDbString(myEmptyIndicator), false);

            if (myEmptyIndicator.IsSubscriber)
            {
                sqlCmd.AddParameterInt32("canNodeId", null, false);
                sqlCmd.AddParameterInt32("number", null, false);
            }
            else
            {
                sqlCmd.AddParameterInt32("canNodeId", myEmptyIndicator.CanNode.Id, false);
                sqlCmd.AddParameterInt32("number", myEmptyIndicator.Number, false);
            }
            return sqlCmd.GetUpdateCommand().ExecuteNonQuery();
        }
        internal override int AddData(SmartProduct smartProduct)
        {
            int result = -1;

            EmptyIndicator myEmptyIndicator = (EmptyIndicator)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // All eight placeholders are bound below. The values that canNodeId and number
                // receive depend on IsSubscriber, as in UpdateData.
                command.CommandText = "INSERT INTO EmptyIndicators " +
                            "(name, canNodeId, number, state, share, type, mode, minAmountMl ) VALUES " +
                            "(:name, :canNodeId, :number, :state, :share, :type, :mode, :minAmountMl)";
                command.Parameters.Add("name", DbType.String).Value = myEmptyIndicator.Name;
                command.Parameters.Add("state", DbType.Int32).Value = myEmptyIndicator.State;
                command.Parameters.Add("type", DbType.Int32).Value = myEmptyIndicator.Type;
                command.Parameters.Add("mode", DbType.Int32).Value = myEmptyIndicator.Mode;
                command.Parameters.Add("minAmountMl", DbType.Int32).Value = myEmptyIndicator.MinAmountMl;
                command.Parameters.Add("share", DbType.String).Value = ShareCodec.ToDbString(myEmptyIndicator);

                if (myEmptyIndicator.IsSubscriber)
                {
                    command.Parameters.Add("canNodeId", DbType.Int32).Value = null;
                    command.Parameters.Add("number", DbType.Int32).Value = null;
                }
                else
                {
                    command.Parameters.Add("canNodeId", DbType.Int32).Value = myEmptyIndicator.CanNode.Id;
                    command.Parameters.Add("number", DbType.Int32).Value = myEmptyIndicator.Number;
                }
                result = command.ExecuteNonQuery();
                if (result != -1)
                {
                    myEmptyIndicator.ModuleNr = smartProduct.ModuleNr;
                    // The new id is read back with GetIndexOfRow, using the table name that the
                    // base constructor set.
                    myEmptyIndicator.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
                }
            }
            return result;
        }
        #endregion
    }
}
