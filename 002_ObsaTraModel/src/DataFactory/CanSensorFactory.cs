/*
 * Maps rows of the CanSensors table in a module's configuration database to CanSensor objects and
 * back again. The base SmartFactory drives reading. The constructor supplies the table name and
 * SELECT text, and NewSmartProduct builds one sensor from each reader row, together with its CAN
 * node reference and its share settings. AddData, UpdateData and DeleteData each run an
 * SQLiteCommand on the connection GetConnection returns for DbId.CONFIG_MODULE and the sensor's
 * module number, so every write goes to that module's database. Share state passes through
 * ShareCodec in both directions, and subscriber sensors are stored with no CAN node id and no
 * number.
 */
using System.Data.SQLite;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// The only fields this class sets are the inherited sqlTableName and sqlSelectText; all
    /// per-call data lives in the reader or in the command objects.
    /// </summary>
    public class CanSensorFactory : SmartFactory
    {
        public CanSensorFactory() : base()
        {
            // DeleteData and the SqlCommandGenerator in UpdateData take the table name from this
            // field, but AddData spells "CanSensors" out itself, so renaming the table means
            // changing both places.
            sqlTableName = "CanSensors";
            // Selects every column of every row; the columns are then read by name in
            // NewSmartProduct, so their order in the table does not matter.
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        /// <summary>
        /// Create a new SmartProduct-object from the current position of the reader. SQLiteDataReader.Read()
        /// should be performed before calling this method.
        /// </summary>
        /// <param name="sqliteDataReader">SQLite-reader object containing a row of dataField</param>
        /// <returns>SmartProduct containing the current row in the SQLite-reader</returns>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sqliteDataReader)
        {
            // The module number goes both to the constructor and to the ModuleNr initializer, and
            // the row's ID column becomes the sensor's id within that module.
            CanSensor mySensor = new CanSensor(moduleNr, GetInt32FieldValue(sqliteDataReader, "ID"))
            {
                ModuleNr = moduleNr,
                                
            };
            
            // The CANNODEID value is wrapped by DBUtilities.CreateDbKeyNullable together with the
            // module number, and the result is handed to a new CanNode, so the node is built from
            // the key alone.
            mySensor.SetCanNode(new CanNode(moduleNr, 
                DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sqliteDataReader, "CANNODEID"))));
            mySensor.Number = GetInt32FieldValue(sqliteDataReader, "NUMBER");
            // The ! only silences the nullable warning and changes nothing at run time; Info, by
            // contrast, passes string.Empty as an explicit fallback.
            mySensor.Text = GetStringFieldValue(sqliteDataReader, "TEXT")!;
            mySensor.Info = GetStringFieldValue(sqliteDataReader, "INFO", string.Empty);
            // A C# enum cast does not check the value, so a stored TYPE of 7 becomes
            // (SensorTypeEnum)7 even if no member has that value.
            mySensor.SensorTypeEnum = (SensorTypeEnum)GetInt32FieldValue(sqliteDataReader, "TYPE");
            mySensor.DisplayIds = GetStringFieldValue(sqliteDataReader, "DISPLAYIDS");
            mySensor.RepeatIntervalSeconds = GetInt32FieldValue(sqliteDataReader, "REPEATINTERVALSECONDS");
            mySensor.OffsetUnits = GetDoubleFieldValue(sqliteDataReader, "OFFSETUNITS");
            mySensor.Factor = GetDoubleFieldValue(sqliteDataReader, "FACTOR");
            mySensor.LimitWarnHigher = GetDoubleFieldValue(sqliteDataReader, "LIMITWARNHIGHER");
            mySensor.LimitWarnLower = GetDoubleFieldValue(sqliteDataReader, "LIMITWARNLOWER");
            mySensor.LimitErrorHigher = GetDoubleFieldValue(sqliteDataReader, "LIMITERRORHIGHER");
            mySensor.LimitErrorLower = GetDoubleFieldValue(sqliteDataReader, "LIMITERRORLOWER");
            // ShareCodec.Apply writes the settings encoded in the SHARE text onto the sensor;
            // AddData and UpdateData encode them again with ShareCodec.ToDbString, so the two
            // directions must stay matched.
            ShareCodec.Apply(mySensor, GetStringFieldValue(sqliteDataReader, "SHARE"));
            mySensor.Unit = GetStringFieldValue(sqliteDataReader, "UNIT");
            mySensor.Format = GetInt32FieldValue(sqliteDataReader, "FORMAT");
            // Four calibration pairs follow, each an integer raw value read with
            // GetInt32FieldValue and a physical value read as a double.
            mySensor.CalPoint1Raw = GetInt32FieldValue(sqliteDataReader, "CALPOINT1RAW");
            mySensor.CalPoint1Phys = GetDoubleFieldValue(sqliteDataReader, "CALPOINT1PHYS");
            mySensor.CalPoint2Raw = GetInt32FieldValue(sqliteDataReader, "CALPOINT2RAW");
            mySensor.CalPoint2Phys = GetDoubleFieldValue(sqliteDataReader, "CALPOINT2PHYS");
            mySensor.CalPoint3Raw = GetInt32FieldValue(sqliteDataReader, "CALPOINT3RAW");
            mySensor.CalPoint3Phys = GetDoubleFieldValue(sqliteDataReader, "CALPOINT3PHYS");
            mySensor.CalPoint4Raw = GetInt32FieldValue(sqliteDataReader, "CALPOINT4RAW");
            mySensor.CalPoint4Phys = GetDoubleFieldValue(sqliteDataReader, "CALPOINT4PHYS");
            mySensor.LimitWarnDelaySeconds = GetInt32FieldValue(sqliteDataReader, "LIMITWARNDELAYSECONDS");
            mySensor.LimitErrorDelaySeconds = GetInt32FieldValue(sqliteDataReader, "LIMITERRORDELAYSECONDS");
            mySensor.Hysteresis = GetDoubleFieldValue(sqliteDataReader, "HYSTERESIS");
            return mySensor;
        }

        /// <summary>
        /// Builds and runs an UPDATE for one row through SqlCommandGenerator, which is given
        /// sqlTableName. The row is chosen by dbKey.Key1.KeyInt32 rather than by the sensor's Id
        /// property, so the key passed in by the caller decides which row changes. The result is
        /// the count that ExecuteNonQuery returns.
        /// </summary>
        private int UpdateData(DBKey dbKey, CanSensor myCanSensors, SQLiteCommand command)
        {
            SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, sqlTableName, false);
            // id is the only parameter added with the third argument set to true; every value
            // column passes false.
            sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
            // Subscriber sensors keep no CAN node and no number in the table. Both columns are
            // written as NULL, just as AddData does for a new subscriber.
            if (myCanSensors.IsSubscriber) {
                sqlCommandGenerator.AddParameterInt32("canNodeId", null, false);
                sqlCommandGenerator.AddParameterInt32("number", null, false);
            } else { 
                // A non-subscriber without a node also stores NULL for canNodeId, while its number
                // is still written.
                if (myCanSensors.CanNode != null) {
                    sqlCommandGenerator.AddParameterInt32("canNodeId", myCanSensors.CanNode.Id, false);
                } else {
                    sqlCommandGenerator.AddParameterInt32("canNodeId", null, false);
                }
                sqlCommandGenerator.AddParameterInt32("number", myCanSensors.Number, false);
            }
            sqlCommandGenerator.AddParameterInt32("type", (int)myCanSensors.SensorTypeEnum, false);
            sqlCommandGenerator.AddParameterString("text", myCanSensors.Text, false);
            sqlCommandGenerator.AddParameterString("info", myCanSensors.Info, false);
            sqlCommandGenerator.AddParameterString("displayIds", myCanSensors.DisplayIds, false);
            sqlCommandGenerator.AddParameterInt32("repeatIntervalSeconds", myCanSensors.RepeatIntervalSeconds, false);
            sqlCommandGenerator.AddParameterDouble("offsetUnits", myCanSensors.OffsetUnits, false);
            sqlCommandGenerator.AddParameterDouble("factor", myCanSensors.Factor, false);
            sqlCommandGenerator.AddParameterDouble("LimitWarnLower", myCanSensors.LimitWarnLower, false);
            sqlCommandGenerator.AddParameterDouble("limitWarnHigher", myCanSensors.LimitWarnHigher, false);
            sqlCommandGenerator.AddParameterDouble("LimitErrorLower", myCanSensors.LimitErrorLower, false);
            sqlCommandGenerator.AddParameterDouble("limitErrorHigher", myCanSensors.LimitErrorHigher, false);
            sqlCommandGenerator.AddParameterString("displayIds", myCanSensors.DisplayIds, false);
            // The share settings are encoded into a single string with the same codec that
            // NewSmartProduct uses to decode them.
            sqlCommandGenerator.AddParameterString("share", ShareCodec.ToDbString(myCanSensors), false);
            sqlCommandGenerator.AddParameterInt32("type", (int)myCanSensors.SensorTypeEnum, false);
            sqlCommandGenerator.AddParameterInt32("format", myCanSensors.Format, false);
            sqlCommandGenerator.AddParameterString("unit", myCanSensors.Unit, false);
            sqlCommandGenerator.AddParameterInt32("calPoint1Raw", myCanSensors.CalPoint1Raw, false);
            sqlCommandGenerator.AddParameterDouble("calPoint1Phys", myCanSensors.CalPoint1Phys, false);
            sqlCommandGenerator.AddParameterInt32("calPoint2Raw", myCanSensors.CalPoint2Raw, false);
            sqlCommandGenerator.AddParameterDouble("calPoint2Phys", myCanSensors.CalPoint2Phys, false);
            sqlCommandGenerator.AddParameterInt32("calPoint3Raw", myCanSensors.CalPoint3Raw, false);
            sqlCommandGenerator.AddParameterDouble("calPoint3Phys", myCanSensors.CalPoint3Phys, false);
            sqlCommandGenerator.AddParameterInt32("calPoint4Raw", myCanSensors.CalPoint4Raw, false);
            sqlCommandGenerator.AddParameterDouble("calPoint4Phys", myCanSensors.CalPoint4Phys, false);
            sqlCommandGenerator.AddParameterDouble("offsetUnits", myCanSensors.OffsetUnits, false);
            sqlCommandGenerator.AddParameterDouble("factor", myCanSensors.Factor, false);
            sqlCommandGenerator.AddParameterDouble("LimitWarnLower", myCanSensors.LimitWarnLower, false);
            sqlCommandGenerator.AddParameterDouble("limitWarnHigher", myCanSensors.LimitWarnHigher, false);
            sqlCommandGenerator.AddParameterInt32("limitWarnDelaySeconds", myCanSensors.LimitWarnDelaySeconds, false);
            sqlCommandGenerator.AddParameterDouble("LimitErrorLower", myCanSensors.LimitErrorLower, false);
            sqlCommandGenerator.AddParameterDouble("limitErrorHigher", myCanSensors.LimitErrorHigher, false);
            sqlCommandGenerator.AddParameterInt32("limitErrorDelaySeconds", myCanSensors.LimitErrorDelaySeconds, false);
            sqlCommandGenerator.AddParameterInt32("limitErrorDelaySeconds", myCanSensors.LimitErrorDelaySeconds, false);
            sqlCommandGenerator.AddParameterDouble("hysteresis", myCanSensors.Hysteresis, false);
            // The command built from the parameters added above runs exactly once, and its row
            // count is the method's result.
            return sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
        }
        /// <summary>
        /// Casts the product to CanSensor, which throws InvalidCastException for any other
        /// SmartProduct type. It then runs the private overload on a command bound to the product's
        /// module database.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int ret = -1;
            CanSensor myCanSensors = (CanSensor)smartProduct;
            // Only the command is disposed by this using block; the connection comes from
            // GetConnection and is not closed here.
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                ret = UpdateData(dbKey, myCanSensors, command);
            }
            return ret;
        }

        /// <summary>
        /// Inserts the sensor as a new row and then stores the database id on the object. Any Id
        /// already set is not part of the column list and is overwritten once the insert returns a
        /// count other than -1.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int ret = -1;
            CanSensor myCanSensors = (CanSensor)smartProduct;
            using (SQLiteCommand cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, myCanSensors.ModuleNr)))
            {
                // The SQL names its placeholders with a colon prefix, and the parameters are added
                // without it and bound by name. That is why the Add calls below need not follow
                // the column order; info, for example, is added after unit.
                cmd.CommandText = "INSERT INTO CanSensors " +
                    " (canNodeId, number, text, info, displayIds, repeatIntervalSeconds, share, " +
                    "type, format, unit, calPoint1Raw, calPoint1Phys, calPoint2Raw, calPoint2Phys, " +
                    "calPoint3Raw, calPoint3Phys, calPoint4Raw, calPoint4Phys, " +
                    "offsetUnits, factor, limitWarnLower, limitWarnHigher, limitWarnDelaySeconds, " +
                    "limitErrorLower, limitErrorHigher, limitErrorDelaySeconds, hysteresis) " +
                    "VALUES(:canNodeId, :number, :text, :info, :displayIds, :repeatIntervalSeconds, :share, " +
                    ":type, :format, :unit, :calPoint1Raw, :calPoint1Phys, :calPoint2Raw, :calPoint2Phys, " +
                    ":calPoint3Raw, :calPoint3Phys, :calPoint4Raw, :calPoint4Phys, " +
                    ":offsetUnits, :factor, :limitWarnLower, :limitWarnHigher, :limitWarnDelaySeconds, " +
                    ":limitErrorLower, :limitErrorHigher, :limitErrorDelaySeconds, :hysteresis)";
                if (myCanSensors.IsSubscriber)
                {
                    // A null Value stores NULL in both columns, so a subscriber row carries no
                    // node and no number.
                    cmd.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = null;
                    cmd.Parameters.Add("number", System.Data.DbType.Int32).Value = null;
                }
                else
                {
                    // The null-conditional operator yields null when there is no CanNode, so
                    // canNodeId is then stored as NULL while number is still written.
                    cmd.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = myCanSensors.CanNode?.Id;
                    cmd.Parameters.Add("number", System.Data.DbType.Int32).Value = myCanSensors.Number;
                }
                cmd.Parameters.Add("text", System.Data.DbType.String).Value = myCanSensors.Text;
                cmd.Parameters.Add("displayIds", System.Data.DbType.String).Value = myCanSensors.DisplayIds;
                cmd.Parameters.Add("repeatIntervalSeconds", System.Data.DbType.Int32).Value = myCanSensors.RepeatIntervalSeconds;
                cmd.Parameters.Add("share", System.Data.DbType.String).Value = ShareCodec.ToDbString(myCanSensors);
                cmd.Parameters.Add("type", System.Data.DbType.Int32).Value = (int)myCanSensors.SensorTypeEnum;
                cmd.Parameters.Add("format", System.Data.DbType.Int32).Value = myCanSensors.Format;
                cmd.Parameters.Add("unit", System.Data.DbType.String).Value = myCanSensors.Unit;
                cmd.Parameters.Add("info", System.Data.DbType.String).Value = myCanSensors.Info;
                cmd.Parameters.Add("calPoint1Raw", System.Data.DbType.Int32).Value = myCanSensors.CalPoint1Raw;
                cmd.Parameters.Add("calPoint1Phys", System.Data.DbType.Double).Value = myCanSensors.CalPoint1Phys;
                cmd.Parameters.Add("calPoint2Raw", System.Data.DbType.Int32).Value = myCanSensors.CalPoint2Raw;
                cmd.Parameters.Add("calPoint2Phys", System.Data.DbType.Double).Value = myCanSensors.CalPoint2Phys;
                cmd.Parameters.Add("calPoint3Raw", System.Data.DbType.Int32).Value = myCanSensors.CalPoint3Raw;
                cmd.Parameters.Add("calPoint3Phys", System.Data.DbType.Double).Value = myCanSensors.CalPoint3Phys;
                cmd.Parameters.Add("calPoint4Raw", System.Data.DbType.Int32).Value = myCanSensors.CalPoint4Raw;
                cmd.Parameters.Add("calPoint4Phys", System.Data.DbType.Double).Value = myCanSensors.CalPoint4Phys;
                cmd.Parameters.Add("offsetUnits", System.Data.DbType.Double).Value = myCanSensors.OffsetUnits;
                cmd.Parameters.Add("factor", System.Data.DbType.Double).Value = myCanSensors.Factor;
                // Only the four limit values pass through DBUtilities.GetDoubleOrNull here; all
                // the other doubles are bound directly.
                cmd.Parameters.Add("limitWarnLower", System.Data.DbType.Double).Value = DBUtilities.GetDoubleOrNull(myCanSensors.LimitWarnLower);
                cmd.Parameters.Add("limitWarnHigher", System.Data.DbType.Double).Value = DBUtilities.GetDoubleOrNull(myCanSensors.LimitWarnHigher);
                cmd.Parameters.Add("limitWarnDelaySeconds", System.Data.DbType.Int32).Value = myCanSensors.LimitWarnDelaySeconds;
                cmd.Parameters.Add("limitErrorLower", System.Data.DbType.Double).Value = DBUtilities.GetDoubleOrNull(myCanSensors.LimitErrorLower);
                cmd.Parameters.Add("limitErrorHigher", System.Data.DbType.Double).Value = DBUtilities.GetDoubleOrNull(myCanSensors.LimitErrorHigher);
                cmd.Parameters.Add("limitErrorDelaySeconds", System.Data.DbType.Int32).Value = myCanSensors.LimitErrorDelaySeconds;
                cmd.Parameters.Add("hysteresis", System.Data.DbType.Double).Value = myCanSensors.Hysteresis;
                // ExecuteNonQuery returns the number of rows inserted, which is 1 for this
                // single-row statement.
                ret = cmd.ExecuteNonQuery();
                if (ret != -1)
                {
                    // Set for the moment the key of the latest row
                    myCanSensors.ModuleNr = myCanSensors.ModuleNr;
                    // The new id is read back in a separate call to GetIndexOfRow, using the id
                    // column of CanSensors in the same module database, rather than being returned
                    // by the INSERT itself.
                    myCanSensors.Id = GetIndexOfRow(DbId.CONFIG_MODULE, myCanSensors.ModuleNr, "CanSensors", "id");
                }
            }
            return ret;
        }

        /// <summary>
        /// Deletes by the sensor's Id property, unlike UpdateData, which takes its row from a
        /// DBKey. The result is the number of deleted rows, which is 0 when no row has that id.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int ret = -1;
            CanSensor myCanSensors = (CanSensor)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // The table name comes from sqlTableName and the id is bound as a parameter, so
                // only the one matching row is targeted.
                command.CommandText = "DELETE FROM " + sqlTableName + " WHERE id=:id";
                command.Parameters.Add("id", System.Data.DbType.Int32).Value = myCanSensors.Id;
                ret = command.ExecuteNonQuery();
            }
            return ret;
        }
    }
}
