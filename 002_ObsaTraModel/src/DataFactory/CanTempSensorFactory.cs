using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Factory für die bisherige Tabelle <c>CanTempSensors</c>.
    /// <para>
    /// VERALTET: <c>CanTempSensor</c> wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0
    /// durch <c>CanSensor</c> ersetzt. Ab DB 63 liefern <c>GetCanTempSensorCtl()</c> und
    /// <c>CrtCanTempSensorFactory()</c> <c>null</c>.
    /// </para>
    /// </summary>
    [Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
    public class CanTempSensorFactory : SmartFactory
    {
        #region Konstruktoren...

        /// <summary>
        /// Konstruktor der Factory Klasse <c>CanTempSensorFactory</c>.
        /// </summary>
        public CanTempSensorFactory()
        {
            sqlTableName = "CanTempSensors";
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        #endregion


        #region Overrides...

        /// <summary>
        /// Fabrikmethode, die eine neue SmartProduct Instanz erzeugt.
        /// 
        /// Die Methode wird mit einem SQLiteCommand Reader aufgerufen, der die Daten enthält.
        /// </summary>
        /// <param name="moduleNr">Die ModuleKennung (BoardNr).</param>
        /// <param name="sQLiteDataReader">Der SQLite Reader mit den Daten.</param>
        /// <returns>Die neue Instanz, <c>null</c> oder <c>Exception</c> im Falle eines Fehlers.</returns>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // The ID from the reader goes into the constructor, not the initializer. All other
            // columns are copied one to one, so a renamed column must be changed here and in both
            // write paths.
            CanTempSensor mySmartItem = new CanTempSensor(moduleNr, GetInt32FieldValue(sQLiteDataReader, "ID"))
            { // ModuleNr wird auch in SmartObject gesetzt, hier aber ausdrücklich, da mehrere Varianten des Konstruktors vorhanden sind.
                ModuleNr = moduleNr,
                Number = GetInt32FieldValue(sQLiteDataReader, "NUMBER"),
                Text = GetStringFieldValue(sQLiteDataReader, "TEXT"),
                DisplayIds = GetStringFieldValue(sQLiteDataReader, "DISPLAYIDS"),
                RepeatIntervalSeconds = GetInt32FieldValue(sQLiteDataReader, "REPEATINTERVALSECONDS"),
                OffsetDegrees = GetDoubleFieldValue(sQLiteDataReader, "OFFSETDEGREES"),
                Factor = GetDoubleFieldValue(sQLiteDataReader, "FACTOR"),
                LimitWarnDegrees = GetDoubleFieldValue(sQLiteDataReader, "LIMITWARNDEGREES"),
                LimitErrorDegrees = GetDoubleFieldValue(sQLiteDataReader, "LIMITERRORDEGREES"),
            };

            // CAN Node wird über die CANNODEID zugewiesen.
            mySmartItem.SetCanNode(new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CANNODEID"))));

            return mySmartItem;
        }

        /// <summary>
        /// Aktualisierung in der SQLite.
        /// </summary>
        /// <param name="dbKey">Der DBKey.</param>
        /// <param name="myCanTempSensors">Der CAN Temperatur Sensor.</param>
        /// <param name="command">Das SQLite Kommando.</param>
        /// <returns>Die Anzahl der geschriebenen Zeilen, <c>-1</c> im Falle eines Fehlers.</returns>
        private int UpdateData(DBKey dbKey, CanTempSensor myCanTempSensors, SQLiteCommand command)
        {
            // The generator builds the UPDATE from the parameters added below. Only those flagged
            // true select the row, and all others become assigned columns.
            SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, sqlTableName, false);

            sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true); // Key in WHERE Clause.

            // A sensor without a node writes null into canNodeId. The row then keeps no node
            // reference, and the update still succeeds instead of dereferencing a missing node.
            if (myCanTempSensors.CanNode != null)
            {
                sqlCommandGenerator.AddParameterInt32("canNodeId", myCanTempSensors.CanNode.Id);
            }
            else
            {
                sqlCommandGenerator.AddParameterInt32("canNodeId", null);
            }

            sqlCommandGenerator.AddParameterInt32("number", myCanTempSensors.Number);
            sqlCommandGenerator.AddParameterString("text", myCanTempSensors.Text);
            sqlCommandGenerator.AddParameterString("displayIds", myCanTempSensors.DisplayIds);
            sqlCommandGenerator.AddParameterInt32("repeatIntervalSeconds", myCanTempSensors.RepeatIntervalSeconds);
            sqlCommandGenerator.AddParameterDouble("offsetDegrees", myCanTempSensors.OffsetDegrees);
            sqlCommandGenerator.AddParameterDouble("factor", myCanTempSensors.Factor);
            sqlCommandGenerator.AddParameterDouble("limitWarnDegrees", myCanTempSensors.LimitWarnDegrees);
            sqlCommandGenerator.AddParameterDouble("limitErrorDegrees", myCanTempSensors.LimitErrorDegrees);

            // This is the number of rows changed. It is zero when no row carries the id from
            // dbKey.
            return sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
        }

        /// <summary>
        /// Aktualisierung in der SQLite.
        /// </summary>
        /// <param name="smartProduct">Das Produkt, Instanz SmartProduct.</param>
        /// <returns>Die Anzahl der geschriebenen Zeilen, <c>-1</c> im Falle eines Fehlers.</returns>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int result = -1;

            CanTempSensor myCanTempSensors = (CanTempSensor)smartProduct;
            // Only the command is disposed here. The connection comes from GetConnection per
            // module and is not closed by this method.
            SQLiteConnection sqliteConnection = GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr);
            using (SQLiteCommand command = new SQLiteCommand(sqliteConnection))
            {
                // The row to change is chosen by dbKey, not by the sensor's own Id. Both must
                // refer to the same record.
                result = UpdateData(dbKey, myCanTempSensors, command);
            }

            return result;
        }

        /// <summary>
        /// Einfügen des Datensatzes bzw. der Zeile.
        /// </summary>
        /// <param name="smartProduct">Das Produkt, Instanz SmartProduct.</param>
        /// <returns>Die Anzahl der geschriebenen Zeilen, <c>-1</c> im Falle eines Fehlers.</returns>
        internal override int AddData(SmartProduct smartProduct)
        {
            var result = -1;

            CanTempSensor myCanTempSensor = (CanTempSensor)smartProduct;

            SQLiteConnection sqliteConnection = GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr);
            using (SQLiteCommand command = new SQLiteCommand(sqliteConnection))
            {
                // The id column is left out so that SQLite assigns the primary key. The value is
                // read back after a successful insert.
                command.CommandText = "INSERT INTO CanTempSensors (" +
"canNodeId, number, text, displayIds, repeatIntervalSeconds, offsetDegrees, factor, limitWarnDegrees, limitErrorDegrees) VALUES (" +
":canNodeId, :number, :text, :displayIds, :repeatIntervalSeconds, :offsetDegrees, :factor, :limitWarnDegrees, :limitErrorDegrees)";

                command.Parameters.Add("canNodeId", DbType.Int32).Value = myCanTempSensor.CanNode != null ? (object)myCanTempSensor.CanNode.Id : DBNull.Value;
                command.Parameters.Add("number", DbType.Int32).Value = myCanTempSensor.Number;
                command.Parameters.Add("text", DbType.String).Value = myCanTempSensor.Text;
                command.Parameters.Add("displayIds", DbType.String).Value = myCanTempSensor.DisplayIds;
                command.Parameters.Add("repeatIntervalSeconds", DbType.Int32).Value = myCanTempSensor.RepeatIntervalSeconds;
                command.Parameters.Add("offsetDegrees", DbType.Double).Value = myCanTempSensor.OffsetDegrees;
                command.Parameters.Add("factor", DbType.Double).Value = myCanTempSensor.Factor;
                command.Parameters.Add("limitWarnDegrees", DbType.Double).Value = myCanTempSensor.LimitWarnDegrees;
                command.Parameters.Add("limitErrorDegrees", DbType.Double).Value = myCanTempSensor.LimitErrorDegrees;

                result = command.ExecuteNonQuery();
                // The Id is read back only when the insert reported a row count. The object keeps
                // its previous Id otherwise.
                if (result != -1)
                { // Die ID ist der Primärschlüssel in der SQLite DB und besteht an dieser Stelle bereits.
                    myCanTempSensor.ModuleNr = smartProduct.ModuleNr;
                    myCanTempSensor.Id = GetIndexOfRow(DbId.CONFIG_MODULE, myCanTempSensor.ModuleNr, "CanTempSensors", "id");
                }
            }

            return result;
        }

        /// <summary>
        /// Löschen des Datensatzes bzw. der Zeile.
        /// </summary>
        /// <param name="smartProduct">Das Produkt, Instanz SmartProduct.</param>
        /// <returns>Anzahl der betroffenen Datensätze. Im Falle eines Fehlers, wird <c>-1</c> zurückgeliefert.</returns>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int result = -1;

            CanTempSensor myCanTempSensor = (CanTempSensor)smartProduct;
            SQLiteConnection sqliteConnection = GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr);
            using (SQLiteCommand command = new SQLiteCommand(sqliteConnection))
            {
                // The row is chosen by the object's Id. An object that was never inserted or read
                // back therefore deletes nothing.
                command.CommandText = "DELETE FROM " + sqlTableName + " WHERE id=:id";
                command.Parameters.Add("id", DbType.Int32).Value = myCanTempSensor.Id;
                result = command.ExecuteNonQuery();
            }

            return result;
        }

        #endregion
    }
}
