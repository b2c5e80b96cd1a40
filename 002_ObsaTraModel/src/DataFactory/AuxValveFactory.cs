/*
 * Stores pairs of valve ids, one controlling and one auxiliary, in the AuxValves table, using
 * SQLite's implicit rowid as each pair's identity. The rowid is selected explicitly for reading,
 * taken from LastInsertRowId after an insert, and used to locate the row for update and delete.
 */
namespace ObsaTra.Model.DataFactory
{
    using ObsaTra.Model.Data;
    using System;
    using System.Data.SQLite;

    /// <summary>
    /// For all aux. valves (aka 'Hilfsventil') that are mapped to a control valve in the configuration is this factory responsible.
    /// </summary>
    public class AuxValveFactory : SmartFactory
    {
        public AuxValveFactory()
        {
            sqlTableName = "AuxValves";
            // SELECT * does not return the implicit rowid, so it is named first to let
            // NewSmartProduct read it.
            sqlSelectText = $"SELECT rowid,* FROM {sqlTableName}";
        }

        protected override SmartProduct NewSmartProduct(Int16 moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            var auxValve = new AuxValve(moduleNr) { RowID = GetInt32FieldValue(sQLiteDataReader, "ROWID") };

            // Both valves are constructed from keys only, each built with CreateDbKeyNullable from
            // the row's id and the module number.
            auxValve.SetControllingValve(new Valve(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CONTROLLINGVALVEID"))));
            auxValve.SetAuxiliaryValve(new Valve(DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "AUXILIARYVALVEID"))));

            return auxValve;
        }

        /// <summary>
        /// The rowid to update comes from dbKey.Key1.KeyInt32, not from auxValve.RowID as in
        /// DeleteData. The caller must therefore pass a key that matches the object's row.
        /// </summary>
        internal override Int32 UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            Int32 smartProductsModified = -1;
            AuxValve auxValve = (AuxValve)smartProduct;

            using (var command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // The table name is written literally here and in the other statements, so
                // changing sqlTableName alone does not redirect them.
                SqlCommandGenerator gen = new SqlCommandGenerator(command, "AuxValves", false);
                gen.AddParameterInt32("rowid", dbKey.Key1.KeyInt32, true);
                gen.AddParameterInt32("controllingValveId", auxValve.ControllingValve.Id, false);
                gen.AddParameterInt32("auxiliaryValveId", auxValve.AuxiliaryValve.Id, false);
                smartProductsModified = gen.GetUpdateCommand().ExecuteNonQuery();
            }

            return smartProductsModified;
        }

        internal override Int32 AddData(SmartProduct smartProduct)
        {
            Int32 smartProductsAdded = -1;
            AuxValve auxValve = (AuxValve)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sqlCommand.CommandText = "INSERT INTO AuxValves (controllingValveId, auxiliaryValveId) VALUES (:controllingValveId, :auxiliaryValveId)";
                sqlCommand.Parameters.Add("controllingValveId", System.Data.DbType.Int32).Value = auxValve.ControllingValve.Id;
                sqlCommand.Parameters.Add("auxiliaryValveId", System.Data.DbType.Int32).Value = auxValve.AuxiliaryValve.Id;

                smartProductsAdded = sqlCommand.ExecuteNonQuery();

                if(smartProductsAdded != -1)
                {
                    // LastInsertRowId is kept per connection. It yields this row's rowid only if
                    // GetConnection returns the connection the command ran on and nothing else
                    // inserted on it in between.
                    auxValve.RowID = (int)GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr).LastInsertRowId;
                }
            }

            return smartProductsAdded;
        }

        internal override Int32 DeleteData(SmartProduct smartProduct)
        {
            Int32 smartProductsDeleted = -1;
            AuxValve auxValve = (AuxValve)smartProduct;

            using (SQLiteCommand sqlCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sqlCommand.CommandText = "DELETE FROM AuxValves WHERE rowid=:rowid";
                sqlCommand.Parameters.Add("rowid", System.Data.DbType.Int32).Value = auxValve.RowID;

                smartProductsDeleted = sqlCommand.ExecuteNonQuery();
            }

            return smartProductsDeleted;
        }
    }
}
