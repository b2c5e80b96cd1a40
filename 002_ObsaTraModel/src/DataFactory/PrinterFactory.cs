/*
 * Persists Printer objects in the Printers table of each module's CONFIG_MODULE database. Reading
 * fills Id, Type and Description, then attaches a device-interface stub built from the row's
 * interface columns by InterfaceColumns. Update and insert let InterfaceColumns add those same
 * interface columns, so reading and writing share one interface mapping. Inserts read the
 * generated id back, and deletes select the row by the printer's Id.
 */
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory {
    public class PrinterFactory : SmartFactory {
        /// <summary>
        /// Sets the table name and the select text the base SmartFactory uses for loading.
        /// </summary>
        public PrinterFactory() {
            sqlTableName = "Printers";
            sqlSelectText = $"SELECT * FROM {sqlTableName}";
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader reader) {
            var printer = new Printer(moduleNr) {
                Id = GetInt32FieldValue(reader, "ID"),
                Type = GetInt32FieldValue(reader, "TYPE"),
                Description = GetStringFieldValue(reader, "DESCRIPTION"),
                };
            // InterfaceColumns.Read pulls the interface columns from the current row.
            // NewDeviceInterfaceStub then turns them into the object handed to SetInterface.
            printer.SetInterface(InterfaceColumns.Read(this, reader).NewDeviceInterfaceStub(moduleNr));

            return printer;
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey) {
            var result = -1;
            using (var cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                var printer = (Printer)smartProduct;
                var columnGen = new SqlCommandGenerator(cmd, sqlTableName);
                // The row is selected by dbKey.Key1, while Type and Description are set columns.
                columnGen.AddParameterInt32("id", dbKey.Key1.KeyInt32, usedAsWhere: true); 
                columnGen.AddParameterInt32("type", printer.Type); 
                columnGen.AddParameterString("description", printer.Description);
                // The interface columns are appended through the same helper used by AddData, so
                // any change to the interface columns must be made in InterfaceColumns.
                InterfaceColumns.For(printer.Interface).AddTo(columnGen);
                result = columnGen.GetUpdateCommand().ExecuteNonQuery();
            }

            return result;
        }

        internal override int AddData(SmartProduct smartProduct) {
            var result = -1;
            var printer = (Printer)smartProduct;
            using (var cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                // interfaceType and interfaceId have no explicit Parameters.Add here. They must be
                // supplied by the InterfaceColumns.AddTo call below, under exactly these names.
                cmd.CommandText = $"INSERT INTO {sqlTableName} (interfaceType, interfaceId, type, description) VALUES (:interfaceType, :interfaceId, :type, :description)";

                InterfaceColumns.For(printer.Interface).AddTo(cmd);
                cmd.Parameters.Add("type", System.Data.DbType.Int32).Value = printer.Type;
                cmd.Parameters.Add("description", System.Data.DbType.String).Value = (printer).Description;

                result = cmd.ExecuteNonQuery();
                // After a successful insert, the database-assigned id is read back into
                // printer.Id, which DeleteData later relies on.
                if (result != -1) {
                    string columnID = "id";
                    printer.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, columnID);
                }
            }

            return result;
        }

        internal override int DeleteData(SmartProduct smartProduct) {
            var result = -1;
            var printer = (Printer)smartProduct;
            using (var cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                // Deletion uses the object's own Id rather than a DBKey, so an object whose Id was
                // never set cannot match its row.
                cmd.CommandText = $"DELETE FROM {sqlTableName} WHERE id=:id";
                cmd.Parameters.Add("id", System.Data.DbType.Int32).Value = printer.Id;

                result = cmd.ExecuteNonQuery();
            }

            return result;
        }
    }
}
