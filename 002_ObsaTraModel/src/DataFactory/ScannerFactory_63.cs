/*
 * Extends ScannerFactory with the parameters column of the Scanners table. Loading passes that
 * column's string to SetParameters, and updating and inserting write ScannerParameter.ToJson()
 * into it. The constructor, table name and DeleteData are inherited from ScannerFactory.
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
	public class ScannerFactory_63 : ScannerFactory
	{

		/// <summary>
		/// Repeats the ScannerFactory mapping instead of calling base, then adds the parameters
		/// column. SetParameters runs before the interface is attached.
		/// </summary>
		protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
		{
			Scanner newScanner = new Scanner(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ID"))
			{
				ModuleNr = moduleNr,
				Type = (ScannerTypeEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE"),
				Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION")
			};

			// The raw string is passed without a fallback argument, so what an empty or null
			// column produces depends on SetParameters.
			newScanner.SetParameters(GetStringFieldValue(sQLiteDataReader, "PARAMETERS"));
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
				// ScannerParameter is dereferenced without a null check, so the Scanner must carry
				// parameters before it is written; the same holds in AddData.
				newCommand.AddParameterString("parameters", myScanner.ScannerParameter.ToJson());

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

                // Same insert as ScannerFactory with parameters appended; interfaceType and
                // interfaceId are again bound by InterfaceColumns.AddTo.
                myDbCommand.CommandText = "INSERT INTO Scanners (interfaceType, interfaceId, type, description, parameters)";
                myDbCommand.CommandText += " VALUES (:interfaceType, :interfaceId, :type, :description, :parameters)";

                InterfaceColumns.For(myScanner.Interface).AddTo(myDbCommand);
                myDbCommand.Parameters.Add("type", DbType.Int32).Value = myScanner.Type;
                myDbCommand.Parameters.Add("description", DbType.String).Value = myScanner.Description;
                myDbCommand.Parameters.Add("parameters", DbType.String).Value = myScanner.ScannerParameter.ToJson();

                retlng = myDbCommand.ExecuteNonQuery();
                // As in ScannerFactory, only Id is read back after the insert.
                if (retlng != -1)
                {
                    myScanner.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "Scanners", "id");
                }

            }

            return retlng;
        }

    }
}
