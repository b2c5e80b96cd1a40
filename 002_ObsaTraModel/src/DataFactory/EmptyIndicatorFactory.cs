/*
 * Maps EmptyIndicators rows to EmptyIndicator objects with a name, number, state and CAN node. It
 * is also the base for EmptyIndicatorFactory_63, which reuses its constructor and DeleteData.
 * NewSmartProduct fills the plain columns and attaches a CanNode made from a key built on
 * CANNODEID. UpdateData opens a command on the module's CONFIG_MODULE connection and hands it to a
 * private helper that fills the update generator. AddData inserts directly and reads the new id
 * back with GetIndexOfRow, and DeleteData removes by id.
 */
using ObsaTra.Model.Data;
using System.Data;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class EmptyIndicatorFactory : SmartFactory
    {
        public EmptyIndicatorFactory()
            : base()
        {
            sqlTableName = "EmptyIndicators";
            // The key is the explicit ID column, so no rowid is selected.
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            EmptyIndicator myEmptyIndicator = new EmptyIndicator(moduleNr);
            myEmptyIndicator.ModuleNr = moduleNr;
            myEmptyIndicator.ModuleNr = moduleNr;
            // Below, the CanNode receives only the module number and a key that
            // CreateDbKeyNullable builds from the CANNODEID column.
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
            return myEmptyIndicator;
        }

        #region SmartSqlProcesser

        /// <summary>
        /// Fills the generator from the indicator, taking the id from dbKey. Because this helper is
        /// private, EmptyIndicatorFactory_63 calls its own helper of the same shape and never this
        /// one.
        /// </summary>
        private int UpdateData(DBKey dbKey, EmptyIndicator myEmptyIndicator, SQLiteCommand command) {
            SqlCommandGenerator sqlCmd = new SqlCommandGenerator(command, sqlTableName, false);
            sqlCmd.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
            sqlCmd.AddParameterString("name", myEmptyIndicator.Name, false);
            sqlCmd.AddParameterInt32("canNodeId", myEmptyIndicator.CanNode.Id, false);
            sqlCmd.AddParameterInt32("number", myEmptyIndicator.Number, false);
            sqlCmd.AddParameterInt32("state", myEmptyIndicator.State, false);
            return sqlCmd.GetUpdateCommand().ExecuteNonQuery();
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int result = -1;

            EmptyIndicator myEmptyIndicator = (EmptyIndicator)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // The helper executes the command, and the using block disposes of it once the
                // helper returns.
                result = UpdateData(dbKey, myEmptyIndicator, command);
            }
            return result;
        }
        internal override int AddData(SmartProduct smartProduct)
        {
            int result = -1;

            EmptyIndicator myEmptyIndicator = (EmptyIndicator)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "INSERT INTO EmptyIndicators " +
                            "(name, canNodeId, number, state) VALUES " +
                            "(:name, :canNodeId, :number, :state)";
                command.Parameters.Add("name", DbType.String).Value = myEmptyIndicator.Name;
                // CanNode must be set here, because its Id is read without a null check.
                command.Parameters.Add("canNodeId", DbType.Int32).Value = myEmptyIndicator.CanNode.Id;
                command.Parameters.Add("number", DbType.Int32).Value = myEmptyIndicator.Number;
                command.Parameters.Add("state", DbType.Int32).Value = myEmptyIndicator.State;

                result = command.ExecuteNonQuery();
                if (result != -1)
                {
                    myEmptyIndicator.ModuleNr = smartProduct.ModuleNr;
                    // ModuleNr is set again from the same product, then the new id is fetched from
                    // the id column through GetIndexOfRow.
                    myEmptyIndicator.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
                }
            }
            return result;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int result = -1;

            EmptyIndicator myEmptyIndicator = (EmptyIndicator)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Deletes by the indicator's Id. EmptyIndicatorFactory_63 does not override this
                // method, so its rows are removed here too.
                command.CommandText = "DELETE FROM " + sqlTableName + " WHERE id=:id";
                command.Parameters.Add("id", DbType.Int32).Value = myEmptyIndicator.Id;

                result = command.ExecuteNonQuery();
            }
            return result;
        }
        #endregion
    }
}
