using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Eine Cash Ticket Printer Factory übernimmt die Funktion (Factory Methode),
    /// um die Objekte der Klasse <c>CashTicketPrinter</c> zu erzeugen.
    /// </summary>
    public class CashTicketPrinterFactory : SmartFactory
    {
        #region Konstruktoren...

        /// <summary>
        /// Konstruktor der Factory Klasse <c>CashTicketPrinterFactory</c>.
        /// </summary>
        public CashTicketPrinterFactory()
        {
            sqlTableName = "CashTicketPrinters";
            sqlSelectText = "SELECT * FROM CashTicketPrinters";
        }

        #endregion


        #region Overrides...


        /// <summary>
        /// Fabrikmethode, die eine neue SmartProduct Instanz erzeugt.
        /// </summary>
        /// <param name="moduleNr">Die ModuleKennung (BoardNr).</param>
        /// <param name="sQLiteDataReader">Der SQLite Reader mit den Daten.</param>
        /// <returns>Die neue Instanz, <c>null</c> oder <c>Exception</c> im Falle eines Fehlers.</returns>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            var cashTicketPrinter = new CashTicketPrinter(moduleNr);
            // The cash and the printer are resolved from the loaded reservoirs of the data loader.
            // Those controllers must therefore be loaded before this table is read, and the ids in
            // the row must exist there under the same module.
            cashTicketPrinter.SetCash(DataLoaderFactory.Instance.GetDataLoader().GetCasheCtl().GetReservoir().GetSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CASHID")), true));
            // CashIp is a stored string taken as is. It is part of the row's identity together
            // with both ids.
            cashTicketPrinter.CashIp = GetStringFieldValue(sQLiteDataReader, "CASHIP");
            cashTicketPrinter.SetPrinter(DataLoaderFactory.Instance.GetDataLoader().GetPrinterCtl().GetReservoir().GetSmartProduct(new DBKey(moduleNr, GetInt32FieldValue(sQLiteDataReader, "PRINTERID")), true));

            return cashTicketPrinter;
        }

        /// <summary>
        /// Aktualisierung in der SQLite.
        /// </summary>
        /// <param name="smartProduct">Das Produkt, im Falle von <c>CashTicketPrinter</c> eine Instanz von <c>CashTicketPrinter</c>.</param>
        /// <returns>Anzahl der betroffenen Datensätze. Im Falle eines Fehlers, wird <c>-1</c> zurückgeliefert.</returns>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int result = -1;

            CashTicketPrinter myCashTicketPrinter = (CashTicketPrinter)smartProduct;
            SQLiteConnection sqliteConnection = GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr);
            using (SQLiteCommand command = new SQLiteCommand(sqliteConnection))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, "CashTicketPrinters", false);

                // All three columns are flagged as key, because the table has no id of its own. A
                // row is identified only by the combination of cashId, cashIp and printerId.
                sqlCommandGenerator.AddParameterInt32("cashId", dbKey.Key1.KeyInt32, true); // Key in WHERE Clause.
                sqlCommandGenerator.AddParameterString("cashIp", dbKey.Key2.KeyString, true);
                sqlCommandGenerator.AddParameterInt32("printerId", dbKey.Key3.KeyInt32, true);

                result = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return result;
        }

        /// <summary>
        /// Einfügen des Datensatzes bzw. der Zeile.
        /// </summary>
        /// <param name="smartProduct">Das Produkt, im Falle von <c>CashTicketPrinter</c> eine Instanz von <c>CashTicketPrinter</c>.</param>
        /// <returns>Anzahl der betroffenen Datensätze. Im Falle eines Fehlers, wird <c>-1</c> zurückgeliefert.</returns>
        internal override int AddData(SmartProduct smartProduct)
        {
            var result = -1;

            CashTicketPrinter myCashTicketPrinter = (CashTicketPrinter)smartProduct;
            SQLiteConnection sqliteConnection = GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr);
            using (SQLiteCommand command = new SQLiteCommand(sqliteConnection))
            {
                // No id is read back after the insert, since the row is addressed only through its
                // three values.
                command.CommandText = "INSERT INTO CashTicketPrinters (cashId, cashIp, printerId) VALUES (:cashId, :cashIp, :printerId)";

                command.Parameters.Add("cashId", DbType.Int32).Value = myCashTicketPrinter.Cash.Id;
                command.Parameters.Add("cashIp", DbType.String).Value = myCashTicketPrinter.CashIp;
                command.Parameters.Add("printerId", DbType.Int32).Value = myCashTicketPrinter.Printer.Id;

                result = command.ExecuteNonQuery();
            }

            return result;
        }

        /// <summary>
        /// Löschen des Datensatzes bzw. der Zeile.
        /// </summary>
        /// <param name="smartProduct">Das Produkt, im Falle von <c>CashTicketPrinter</c> eine Instanz von <c>CashTicketPrinter</c>.</param>
        /// <returns>Anzahl der betroffenen Datensätze. Im Falle eines Fehlers, wird <c>-1</c> zurückgeliefert.</returns>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int result = -1;

            CashTicketPrinter myCashTicketPrinter = (CashTicketPrinter)smartProduct;
            SQLiteConnection sqliteConnection = GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr);
            using (SQLiteCommand command = new SQLiteCommand(sqliteConnection))
            {
                // All three values must match for a row to be deleted. A row that differs in any
                // one of them stays in place.
                command.CommandText = "DELETE FROM CashTicketPrinters WHERE cashId=:cashId AND cashIp=:cashIp AND printerId=:printerId";
                command.Parameters.Add("cashId", DbType.Int32).Value = myCashTicketPrinter.Cash.Id;
                command.Parameters.Add("cashIp", DbType.String).Value = myCashTicketPrinter.CashIp;
                command.Parameters.Add("printerId", DbType.Int32).Value = myCashTicketPrinter.Printer.Id;
                result = command.ExecuteNonQuery();
            }

            return result;
        }
        #endregion
    }
}
