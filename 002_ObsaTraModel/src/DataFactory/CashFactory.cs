using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Factory für <see cref="Cash"/> (Tabelle <c>Cashes</c>).
    /// <para>
    /// Die Factory liest/schreibt die Interface-Spalten (<c>interfaceType</c>, <c>interfaceId</c>)
    /// über <see cref="InterfaceColumns"/> und bietet wie üblich Insert/Update/Delete an.
    /// </para>
    /// </summary>
    public class CashFactory : SmartFactory
    {
        #region Konstruktoren...

        /// <summary>
        /// Konstruktor der Factory Klasse <c>CashFactory</c>.
        /// </summary>
        public CashFactory()
        {
            sqlTableName = "Cashes";
            sqlSelectText = "SELECT * FROM Cashes";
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
            Cash mySmartItem = new Cash(moduleNr)
            {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
            };

            // The stored integer is cast to the enum without a range check. A value with no named
            // member is kept as is.
            var protocol = (CashEntryProtocolEnum)GetInt32FieldValue(sQLiteDataReader, "PROTOCOL");
            // The interface columns are read once, and both a serial and a network stub are always
            // set from them. Neither setter is skipped based on the stored type.
            InterfaceColumns ifColumns = InterfaceColumns.Read(this, sQLiteDataReader);
            mySmartItem.SetSerialInterface(ifColumns.NewSerialInterfaceStub(moduleNr));
            mySmartItem.SetNetworkInterface(ifColumns.NewNetworkInterfaceStub(moduleNr));

            mySmartItem.Description = GetStringFieldValue(sQLiteDataReader, "DESCRIPTION");
            mySmartItem.Protocol = protocol;
            mySmartItem.Flags = GetInt32FieldValue(sQLiteDataReader, "FLAGS");
            mySmartItem.TimeoutMs = GetInt32FieldValue(sQLiteDataReader, "TIMEOUTMS");
            mySmartItem.Mode = GetInt32FieldValue(sQLiteDataReader, "MODE");
            mySmartItem.ForwardBon = GetBooleanFieldValue(sQLiteDataReader, "FORWARDBON");
            mySmartItem.PrintTicket = GetBooleanFieldValue(sQLiteDataReader, "PRINTTICKET");

            return mySmartItem;
        }

        /// <summary>
        /// Aktualisierung in der SQLite.
        /// </summary>
        /// <param name="smartProduct">Das Produkt, im Falle von <see cref="Cash"/> eine Instanz von <see cref="Cash"/>.</param>
        /// <returns>Anzahl der betroffenen Datensätze. Im Falle eines Fehlers, wird <c>-1</c> zurückgeliefert.</returns>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int result = -1;

            Cash myCash = (Cash)smartProduct;
            SQLiteConnection sqliteConnection = GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr);
            using (SQLiteCommand command = new SQLiteCommand(sqliteConnection))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, "Cashes", false);

                // Key in WHERE Clause.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);

                // Interface-Referenz.
                InterfaceColumns.ForCash(myCash).AddTo(sqlCommandGenerator);

                sqlCommandGenerator.AddParameterString("description", myCash.Description);
                // The protocol is stored as its integer value, which is the same form that
                // NewSmartProduct casts back.
                sqlCommandGenerator.AddParameterInt32("protocol", (int)myCash.Protocol);
                sqlCommandGenerator.AddParameterInt32("flags", myCash.Flags);
                sqlCommandGenerator.AddParameterInt32("timeoutMs", myCash.TimeoutMs);
                sqlCommandGenerator.AddParameterInt32("mode", myCash.Mode);
                sqlCommandGenerator.AddParameterBoolean("forwardBon", myCash.ForwardBon);
                sqlCommandGenerator.AddParameterBoolean("printTicket", myCash.PrintTicket);

                result = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return result;
        }

        /// <summary>
        /// Einfügen des Datensatzes bzw. der Zeile.
        /// </summary>
        /// <param name="smartProduct">Das Produkt, im Falle von <see cref="Cash"/> eine Instanz von <see cref="Cash"/>.</param>
        /// <returns>Anzahl der betroffenen Datensätze. Im Falle eines Fehlers, wird <c>-1</c> zurückgeliefert.</returns>
        internal override int AddData(SmartProduct smartProduct)
        {
            var result = -1;

            Cash myCash = (Cash)smartProduct;
            SQLiteConnection sqliteConnection = GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr);
            using (SQLiteCommand command = new SQLiteCommand(sqliteConnection))
            {
                // The values for interfaceType and interfaceId are not added here but by
                // InterfaceColumns.AddTo below. The placeholder names must stay identical to the
                // ones it adds.
                command.CommandText = "INSERT INTO Cashes (" +
"interfaceType, interfaceId, description, protocol, flags, timeoutMs, mode, forwardBon, printTicket) VALUES (:interfaceType, :interfaceId, :description, :protocol, :flags, :timeoutMs, :mode, :forwardBon, :printTicket)";

                InterfaceColumns.ForCash(myCash).AddTo(command);
                command.Parameters.Add("description", DbType.String).Value = myCash.Description;
                // The enum is bound with DbType.Int32, so the column holds the number and not the
                // member name.
                command.Parameters.Add("protocol", DbType.Int32).Value = myCash.Protocol;
                command.Parameters.Add("flags", DbType.Int32).Value = myCash.Flags;
                command.Parameters.Add("timeoutMs", DbType.Int32).Value = myCash.TimeoutMs;
                command.Parameters.Add("mode", DbType.Int32).Value = myCash.Mode;
                command.Parameters.Add("forwardBon", DbType.Boolean).Value = myCash.ForwardBon;
                command.Parameters.Add("printTicket", DbType.Boolean).Value = myCash.PrintTicket;

                result = command.ExecuteNonQuery();
                if (result != -1)
                { // Die ID ist der Primärschlüssel in der SQLite DB und besteht an dieser Stelle bereits.
                    // The new Id is taken from the table after the insert, because the statement
                    // gives no id and SQLite assigns it.
                    myCash.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, "Cashes", "id");
                }
            }

            return result;
        }

        /// <summary>
        /// Löschen des Datensatzes bzw. der Zeile.
        /// </summary>
        /// <param name="smartProduct">Das Produkt, im Falle von <see cref="Cash"/> eine Instanz von <see cref="Cash"/>.</param>
        /// <returns>Anzahl der betroffenen Datensätze. Im Falle eines Fehlers, wird <c>-1</c> zurückgeliefert.</returns>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int result = -1;

            Cash myCash = (Cash)smartProduct;
            SQLiteConnection sqliteConnection = GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr);
            using (SQLiteCommand command = new SQLiteCommand(sqliteConnection))
            {
                // The row is deleted by the Cash Id alone. Ticket printer links that refer to this
                // cash are not touched here.
                command.CommandText = "DELETE FROM Cashes WHERE id=:id";
                command.Parameters.Add("id", DbType.Int32).Value = myCash.Id;
                result = command.ExecuteNonQuery();
            }

            return result;
        }
        #endregion
    }
}
