/*
 * Maps rows of each module's Scanners table to Scanner objects and writes them back.
 * InterfaceColumns handles the interface columns on every path. Its Read turns them into an
 * interface object when loading, and For(...).AddTo binds them into both the generated update and
 * the hand-written insert. Deletes go by the Scanner's Id alone.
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
	public class ScannerFactory : SmartFactory
	{
		#region scanner factory for version RwMP9c5

		public ScannerFactory()
		{
			// sqlTableName feeds SqlCommandGenerator in UpdateData; sqlSelectText is not read
			// anywhere in this class.
			this.sqlTableName = "Scanners";
			this.sqlSelectText = "SELECT * FROM Scanners";
		}

		protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
		{
			Scanner newScanner = new Scanner(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ID"))
			{
				ModuleNr = moduleNr,
				Type = (ScannerTypeEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE"),
				Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION")
			};

			// InterfaceColumns.Read takes the interface columns from the row, and
			// NewDeviceInterfaceStub turns them into the interface object for this module.
			newScanner.SetInterface(InterfaceColumns.Read(this, sQLiteDataReader).NewDeviceInterfaceStub(moduleNr));
			return newScanner;
		}


		internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
		{
			int retlng = -1;

			Scanner myScanner = (Scanner)smartProduct;
			
			using (var myDbCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
			{
                SqlCommandGenerator newCommand = new SqlCommandGenerator(myDbCommand, this.sqlTableName); // sqlTableName = "Scanners"

                newCommand.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
				newCommand.AddParameterInt32("type", (int)myScanner.Type);
				newCommand.AddParameterString("description", myScanner.Description);

				// Adds the interface columns to the same generator as type and description, before
				// the update command is taken from it.
				InterfaceColumns.For(myScanner.Interface).AddTo(newCommand);

				var command = newCommand.GetUpdateCommand();
				retlng = command.ExecuteNonQuery();
			}
			return retlng;
		}


		internal override int AddData(SmartProduct smartProduct)
        {
            int retlng = -1;

            Scanner myScanner = (Scanner)smartProduct;

            using (var myDbCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {

                // interfaceType and interfaceId get no Parameters.Add here. They are bound by
                // InterfaceColumns.AddTo below, so the names it uses must match these
                // placeholders.
                myDbCommand.CommandText = "INSERT INTO Scanners (interfaceType, interfaceId, type, description)";
                myDbCommand.CommandText += " VALUES (:interfaceType, :interfaceId, :type, :description)";

                InterfaceColumns.For(myScanner.Interface).AddTo(myDbCommand);
                myDbCommand.Parameters.Add("type", DbType.Int32).Value = myScanner.Type;
                myDbCommand.Parameters.Add("description", DbType.String).Value = myScanner.Description;

                retlng = myDbCommand.ExecuteNonQuery();
                // Unlike the Scale factories, only Id is refreshed after the insert; ModuleNr
                // stays as the caller set it.
                if (retlng != -1)
                {
                    myScanner.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "Scanners", "id");
                }

            }

            return retlng;
        }


        /// <summary>
        /// Removes the row whose id equals the Scanner's Id and returns the affected row count, so
        /// 0 means no row had that id.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int retlng = -1;

            Scanner myScanner = (Scanner)smartProduct;
            using (var myDbCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                myDbCommand.CommandText = "DELETE FROM Scanners WHERE id=:id";
                myDbCommand.Parameters.Add("id", DbType.Int32).Value = myScanner.Id;
                retlng = myDbCommand.ExecuteNonQuery();
            }
            return retlng;
        }
        #endregion
    }
}
