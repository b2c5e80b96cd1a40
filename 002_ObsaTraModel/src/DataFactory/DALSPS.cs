/*
 * Maps rows of a module's configuration SQLite database to smart products and back, with one
 * factory per table: empty indicators, flow counters and cash terminal records. Each factory's
 * NewSmartProduct builds an object from the current reader row. Its UpdateData, AddData and, where
 * present, DeleteData open a command on the CONFIG_MODULE connection for the product's ModuleNr,
 * run one parameterized statement and return ExecuteNonQuery's row count. Updates go through
 * SqlCommandGenerator with the key taken from the passed DBKey; inserts bind their parameters by
 * hand and, for tables with an id column, copy the new row index back onto the product.
 * InterfaceColumns translates between an interfaceType/interfaceId column pair and serial, network
 * or parameterless interface objects.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Overrides the row mapping and write methods of EmptyIndicatorFactory_63 so that they cover
    /// the type, mode, minimum amount, signaling valve and share columns as well.
    /// </summary>
    public class EmptyIndicatorFactory_65 : EmptyIndicatorFactory_63
    {
        /// <summary>
        /// Builds an EmptyIndicator from the current reader row. The CanNode is created from the
        /// CANNODEID value through CreateDbKeyNullable, and only its key is set here. The SHARE
        /// text goes to ShareCodec.Apply, the counterpart of ShareCodec.ToDbString used when
        /// writing.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {

            EmptyIndicator emptyIndicator = new EmptyIndicator(moduleNr);
            emptyIndicator.ModuleNr = moduleNr;

            emptyIndicator.ModuleNr = moduleNr;
            emptyIndicator.Id = GetInt32FieldValue(sQLiteDataReader, "Id");
            emptyIndicator.Name = GetStringFieldValue(sQLiteDataReader, "Name");
            emptyIndicator.Number = GetInt32FieldValue(sQLiteDataReader, "Number");
            emptyIndicator.State = GetInt32FieldValue(sQLiteDataReader, "State");

            emptyIndicator.SetCanNode(new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CanNodeId"))));

            ShareCodec.Apply(emptyIndicator, GetStringFieldValue(sQLiteDataReader, "SHARE"));

            // Type and Mode are cast straight from the stored integers, so a value with no
            // matching enum member is kept as a bare number rather than rejected.
            emptyIndicator.Type = (EmptyIndicatorType)GetInt32FieldValue(sQLiteDataReader, "Type");
            emptyIndicator.Mode = (EmptyIndicatorMode)GetInt32FieldValue(sQLiteDataReader, "Mode");
            emptyIndicator.MinAmountMl = GetInt32FieldValue(sQLiteDataReader, "MinAmountMl");
            // signalingValveId goes through GetSignalValve, so the marker values -1 and
            // int.MinValue become the NoSignalOutput placeholder instead of a Valve with that id.
            emptyIndicator.SetSignalingValve(GetSignalValve(moduleNr, GetInt32FieldValue(sQLiteDataReader, "signalingValveId")));

            return emptyIndicator;
        }

        /// <summary>
        /// Opens a command on the module's CONFIG_MODULE connection and hands it to the private
        /// overload; the using block disposes the command once the update has run.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int replyChar = -1;
            EmptyIndicator myEmptyIndicator = (EmptyIndicator)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                replyChar = UpdateData(dbKey, myEmptyIndicator, command);
            }
            return replyChar;


        }
        private int UpdateData(DBKey dbKey, EmptyIndicator myEmptyIndicator, SQLiteCommand command)
        {

            // id takes its value from dbKey.Key1 rather than from myEmptyIndicator.Id, and it is
            // the only parameter passed with the flag set to true.
            SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, sqlTableName, false);
            sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
            sqlCommandGenerator.AddParameterString("name", myEmptyIndicator.Name, false);
            sqlCommandGenerator.AddParameterInt32("state", myEmptyIndicator.State, false);
            sqlCommandGenerator.AddParameterInt32("type", (int)myEmptyIndicator.Type, false);
            sqlCommandGenerator.AddParameterInt32("mode", (int)myEmptyIndicator.Mode, false);
            sqlCommandGenerator.AddParameterInt32("minAmountMl", myEmptyIndicator.MinAmountMl, false);
            // A missing valve and the NoSignalOutput placeholder are both written as null through
            // GetIntOrNullValveKey1.
            sqlCommandGenerator.AddParameterInt32("signalingValveId", GetIntOrNullValveKey1(myEmptyIndicator.SignalingValve), false);
            sqlCommandGenerator.AddParameterString("share", ShareCodec.ToDbString(myEmptyIndicator), false);
            // For a subscriber, the canNodeId and number columns are written as null, so its row
            // stores no node or number of its own.
            if (myEmptyIndicator.IsSubscriber)
            {
                sqlCommandGenerator.AddParameterInt32("canNodeId", null, false);
                sqlCommandGenerator.AddParameterInt32("number", null, false);
            }
            else
            {
                // For a non-subscriber, CanNode must be set, since its Id is read here.
                sqlCommandGenerator.AddParameterInt32("canNodeId", myEmptyIndicator.CanNode.Id, false);
                sqlCommandGenerator.AddParameterInt32("number", myEmptyIndicator.Number, false);
            }
            return sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts a new empty indicator row with the same column set and subscriber rule as the
        /// update. Exceptions from ExecuteNonQuery pass on to the caller.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int result = -1;
            EmptyIndicator myEmptyIndicator = (EmptyIndicator)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Parameters are bound by name with the colon prefix, so the order of the Add
                // calls below need not follow the column list.
                command.CommandText = "INSERT INTO EmptyIndicators (name, canNodeId, number, state, share, type, mode, minAmountMl, signalingValveId) VALUES (:name, :canNodeId, :number, :state, :share, :type, :mode, :minAmountMl, :signalingValveId)";

                DbParameter name = command.Parameters.Add("name", DbType.String);
                name.Value = myEmptyIndicator.Name;

                DbParameter state = command.Parameters.Add("state", DbType.Int32);
                state.Value = myEmptyIndicator.State;

                DbParameter type = command.Parameters.Add("type", DbType.Int32);
                type.Value = myEmptyIndicator.Type;

                DbParameter mode = command.Parameters.Add("mode", DbType.Int32);
                mode.Value = myEmptyIndicator.Mode;

                DbParameter minAmountMl = command.Parameters.Add("minAmountMl", DbType.Int32);
                minAmountMl.Value = myEmptyIndicator.MinAmountMl;

                DbParameter signalingValveId = command.Parameters.Add("signalingValveId", DbType.Int32);
                signalingValveId.Value = GetIntOrNullValveKey1(myEmptyIndicator.SignalingValve);

                DbParameter share = command.Parameters.Add("share", DbType.String);
                share.Value = ShareCodec.ToDbString(myEmptyIndicator);

                // Same subscriber rule as UpdateData: no node id and no number are stored for a
                // subscriber.
                if (myEmptyIndicator.IsSubscriber)
                {
                    DbParameter canNodeId = command.Parameters.Add("canNodeId", DbType.Int32);
                    canNodeId.Value = null;
                    DbParameter number = command.Parameters.Add("number", DbType.Int32);
                    number.Value = null;
                }
                else
                {
                    DbParameter canNodeId = command.Parameters.Add("canNodeId", DbType.Int32);
                    canNodeId.Value = myEmptyIndicator.CanNode.Id;
                    DbParameter number = command.Parameters.Add("number", DbType.Int32);
                    number.Value = myEmptyIndicator.Number;
                }
                result = command.ExecuteNonQuery();

                // On a successful insert, the product receives the module number and the row index
                // that GetIndexOfRow reads from the id column of sqlTableName, so the in-memory
                // object matches the stored row.
                if (result != -1)
                {
                    myEmptyIndicator.ModuleNr = smartProduct.ModuleNr;
                    myEmptyIndicator.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
                }
            }

            return result;
        }
        /// <summary>
        /// Maps the signaling valve to the integer stored in signalingValveId. No valve and the
        /// NoSignalOutput placeholder both give null; any other valve gives its Id. Example: a
        /// Valve with Id 7 gives 7.
        /// </summary>
        private int? GetIntOrNullValveKey1(Valve valve)
        {
            if (valve == null || valve.Equals(SysPlaceholder.NoSignalOutput))
                return null;

            return valve.Id;
        }


        /// <summary>
        /// Reverse of GetIntOrNullValveKey1 for reading. -1 and int.MinValue are both treated as no
        /// valve and map to the placeholder object; any other id gives a new Valve for this module
        /// that carries just that id. Example: 12 gives Valve(moduleNr, 12).
        /// </summary>
        private Valve GetSignalValve(short moduleNr, int valveId)
        {
            if (valveId == -1 || valveId == int.MinValue)
            {
                return SysPlaceholder.NoSignalOutput;
            }
            return new Valve(moduleNr, valveId);
        }


    }

    /// <summary>
    /// Maps rows of the FlowCounters table, which are keyed by an id column, to FlowCounter objects
    /// and back.
    /// </summary>
    public class FlowCounterFactory : SmartFactory
    {
        /// <summary>
        /// The table name is reused by AddData, DeleteData, the update generator and GetIndexOfRow,
        /// so it must match the table named in sqlSelectText.
        /// </summary>
        public FlowCounterFactory()
        {
            sqlTableName = "FlowCounters";
            sqlSelectText = "SELECT * FROM FlowCounters";
        }

        /// <summary>
        /// Fills the scalar fields from the reader in an object initializer. It then links a
        /// CanNode built from CANNODEID and a FlowCounterTemplate that carries only the TEMPLATEID
        /// value; neither linked object is loaded further here.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            FlowCounter flowCounter = new(moduleNr)
            {
                ModuleNr = moduleNr,
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                Name = GetStringFieldValue(sQLiteDataReader, "NAME"),
                Number = GetInt32FieldValue(sQLiteDataReader, "NUMBER"),
                State = GetInt32FieldValue(sQLiteDataReader, "STATE"),
                ImpulsesPerLiter = GetInt32FieldValue(sQLiteDataReader, "IMPULSESPERLITER"),
                StopCorrectionImpulses = GetInt32FieldValue(sQLiteDataReader, "STOPCORRECTIONIMPULSES"),
                ThresholdLowImpPerSec = GetInt32FieldValue(sQLiteDataReader, "THRESHOLDLOWIMPPERSEC"),
            };
            flowCounter.SetCanNode(new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CANNODEID"))));
            flowCounter.FlowCounterTemplate = new FlowCounterTemplate(GetInt32FieldValue(sQLiteDataReader, "TEMPLATEID"));

            return flowCounter;
        }
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int result = -1;
            FlowCounter myFlowCounter = (FlowCounter)smartProduct;

            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                result = UpdateData(dbKey, myFlowCounter, command);
            }
            return result;


        }

        /// <summary>
        /// Every column except id is written as a value. id comes from dbKey.Key1 and is the only
        /// parameter flagged true. The template and CanNode ids are read from the linked objects,
        /// so both objects must be set before an update.
        /// </summary>
        private int UpdateData(DBKey dbKey, FlowCounter flowCounter, SQLiteCommand command)
        {
            SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, sqlTableName, false);
            sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
            sqlCommandGenerator.AddParameterString("name", flowCounter.Name, false);
            sqlCommandGenerator.AddParameterInt32("templateId", flowCounter.FlowCounterTemplate.Id, false);
            sqlCommandGenerator.AddParameterInt32("canNodeId", flowCounter.CanNode.Id, false);
            sqlCommandGenerator.AddParameterInt32("number", flowCounter.Number, false);
            sqlCommandGenerator.AddParameterInt32("state", flowCounter.State, false);
            sqlCommandGenerator.AddParameterInt32("impulsesPerLiter", flowCounter.ImpulsesPerLiter, false);
            sqlCommandGenerator.AddParameterInt32("stopCorrectionImpulses", flowCounter.StopCorrectionImpulses, false);
            sqlCommandGenerator.AddParameterInt32("thresholdLowImpPerSec", flowCounter.ThresholdLowImpPerSec, false);
            return sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts a flow counter row. When the insert returns something other than -1, it copies
        /// the module number and GetIndexOfRow's index onto the product.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int result = -1;
            FlowCounter myFlowCounter = (FlowCounter)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "INSERT INTO " + sqlTableName + " (name, templateId, canNodeId, number, state, impulsesPerLiter, stopCorrectionImpulses, thresholdLowImpPerSec) VALUES (:name, :templateId, :canNodeId, :number, :state, :impulsesPerLiter, :stopCorrectionImpulses, :thresholdLowImpPerSec)";
                DbParameter name = command.Parameters.Add("name", DbType.String);
                name.Value = myFlowCounter.Name;


                DbParameter templateId = command.Parameters.Add("templateId", DbType.Int32);
                templateId.Value = myFlowCounter.FlowCounterTemplate.Id;
                DbParameter canNodeId = command.Parameters.Add("canNodeId", DbType.Int32);
                canNodeId.Value = myFlowCounter.CanNode.Id;
                DbParameter number = command.Parameters.Add("number", DbType.Int32);
                number.Value = myFlowCounter.Number;

                DbParameter state = command.Parameters.Add("state", DbType.Int32);
                state.Value = myFlowCounter.State;

                DbParameter impulsesPerLiter = command.Parameters.Add("impulsesPerLiter", DbType.Int32);
                impulsesPerLiter.Value = myFlowCounter.ImpulsesPerLiter;

                DbParameter stopCorrectionImpulses = command.Parameters.Add("stopCorrectionImpulses", DbType.Int32);
                stopCorrectionImpulses.Value = myFlowCounter.StopCorrectionImpulses;

                DbParameter thresholdLowImpPerSec = command.Parameters.Add("thresholdLowImpPerSec", DbType.Int32);
                thresholdLowImpPerSec.Value = myFlowCounter.ThresholdLowImpPerSec;


                // An exception here is logged twice, first its message and then its stack trace,
                // and is then swallowed. result stays -1, so the caller sees -1 and no Id is
                // assigned below.
                try
                {
                    result = command.ExecuteNonQuery();
                }
                catch (Exception x)
                {
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, x.Message);
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, x.StackTrace);

                }


                if (result != -1)
                {
                    myFlowCounter.ModuleNr = smartProduct.ModuleNr;
                    myFlowCounter.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
                }
            }
            return result;
        }
        /// <summary>
        /// Deletes the row whose id equals the product's Id and returns the number of rows deleted,
        /// 0 when no row matches.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int result = -1;
            FlowCounter myFlowCounter = (FlowCounter)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "DELETE FROM " + sqlTableName + " WHERE id=:id";
                DbParameter id = command.Parameters.Add("id", DbType.Int32);
                id.Value = myFlowCounter.Id;

                result = command.ExecuteNonQuery();
            }
            return result;
        }
    }

    #region CASH

    /// <summary>
    /// Maps InforCashes rows to InforCash objects; these rows are identified by cashId rather than
    /// by a generated id.
    /// </summary>
    public class InforCashFactory : SmartFactory
    {
        public InforCashFactory()
        {
            sqlTableName = "InforCashes";
            sqlSelectText = "SELECT * FROM InforCashes";
        }

        /// <summary>
        /// Only the four stored columns are read; no name, state or CanNode is set on the InforCash
        /// here.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            InforCash inforCash = new InforCash(moduleNr)
            {
                CashId = GetInt32FieldValue(sQLiteDataReader, "CASHID"),
                WaiterId = GetInt32FieldValue(sQLiteDataReader, "WAITERID"),
                DepartmentId = GetInt32FieldValue(sQLiteDataReader, "DEPARTMENTID"),
                InquiryTimeoutSeconds = GetInt32FieldValue(sQLiteDataReader, "INQUIRYTIMEOUTSECONDS")
            };

            return inforCash;
        }
        /// <summary>
        /// cashId is bound from dbKey.Key1 with the flag true, and myInforcash.CashId is not
        /// passed. Only waiterId, departmentId and inquiryTimeoutSeconds take their values from the
        /// product.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int replyChar = -1;
            InforCash myInforcash = (InforCash)smartProduct;

            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, "InforCashes", false);
                sqlCommandGenerator.AddParameterInt32("cashId", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("waiterId", myInforcash.WaiterId, false);
                sqlCommandGenerator.AddParameterInt32("departmentId", myInforcash.DepartmentId, false);
                sqlCommandGenerator.AddParameterInt32("inquiryTimeoutSeconds", myInforcash.InquiryTimeoutSeconds, false);
                replyChar = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return replyChar;


        }


        /// <summary>
        /// The caller supplies CashId, so, unlike the other inserts in this file, no row index is
        /// read back afterwards.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int result = -1;
            InforCash myInforcash = (InforCash)smartProduct;

            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "INSERT INTO InforCashes (cashId, waiterId, departmentId, inquiryTimeoutSeconds) VALUES (:cashId, :waiterId, :departmentId, :inquiryTimeoutSeconds)";

                DbParameter name = command.Parameters.Add("cashId", DbType.Int32);
                name.Value = myInforcash.CashId;

                DbParameter state = command.Parameters.Add("waiterId", DbType.Int32);
                state.Value = myInforcash.WaiterId;

                DbParameter type = command.Parameters.Add("departmentId", DbType.Int32);
                type.Value = myInforcash.DepartmentId;

                DbParameter minAmountMl = command.Parameters.Add("inquiryTimeoutSeconds", DbType.Int32);
                minAmountMl.Value = myInforcash.InquiryTimeoutSeconds;

                result = command.ExecuteNonQuery();
            }

            return result;
        }
        /// <summary>
        /// Deletes by the product's CashId and returns the number of rows removed.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int result = -1;
            InforCash myInforcash = (InforCash)smartProduct;
            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                command.CommandText = "DELETE FROM InforCashes WHERE cashId=:cashId";
                DbParameter cashId = command.Parameters.Add("cashId", DbType.Int32);
                cashId.Value = myInforcash.CashId;

                result = command.ExecuteNonQuery();
            }
            return result;
        }

    }
    #endregion


    /// <summary>
    /// Holds one interfaceType/interfaceId column pair for a row and converts it between the
    /// database and interface objects. An Id of int.MinValue marks a type that has no port or
    /// network id.
    /// </summary>
    internal sealed class InterfaceColumns
    {
        internal const string TypeColumn = "interfaceType";
        internal const string IdColumn = "interfaceId";

        internal InterfaceBaseTypeEnum Type { get; }
        internal int Id { get; }

        internal InterfaceColumns(InterfaceBaseTypeEnum type, int id)
        {
            Type = type;
            Id = id;
        }

        /// <summary>
        /// Builds a pair for a type with no id, using int.MinValue as the marker that
        /// AddTo(SQLiteCommand) turns into null.
        /// </summary>
        private static InterfaceColumns WithoutParameters(InterfaceBaseTypeEnum type)
        {
            return new InterfaceColumns(type, int.MinValue);
        }

        /// <summary>
        /// Reads both columns of the current row through the factory's field helpers; the result is
        /// a source for stubs, not a loaded interface.
        /// </summary>
        internal static InterfaceColumns Read(SmartFactory factory, SQLiteDataReader sQLiteDataReader)
        {
            return new InterfaceColumns(
                (InterfaceBaseTypeEnum)factory.GetInt32FieldValue(sQLiteDataReader, "INTERFACETYPE"),
                factory.GetInt32FieldValue(sQLiteDataReader, "INTERFACEID")
            );
        }

        /// <summary>
        /// Returns null when Type does not use a serial interface; otherwise returns a
        /// SerialInterface for the module with only its type and port set.
        /// </summary>
        internal SerialInterface NewSerialInterfaceStub(short moduleNr)
        {
            if (!Mux.MuxInterface.UsesSerialInterface(Type))
                return null;

            SerialInterface serialInterface = new(moduleNr);
            // The stored Id is the port in its database form (SerialInterface.Port) and is taken
            // as it is.
            serialInterface.InterfaceBaseType = Type;
            serialInterface.Port = Id;
            return serialInterface;
        }

        /// <summary>
        /// Returns null unless Type uses a network interface; the stored id becomes the
        /// NetworkInterface Id, and nothing else is filled in.
        /// </summary>
        internal NetworkInterface NewNetworkInterfaceStub(short moduleNr)
        {
            if (!Mux.MuxInterface.UsesNetworkInterface(Type))
                return null;

            return new NetworkInterface(moduleNr)
            {
                Id = Id
            };
        }

        /// <summary>
        /// Serial is tested before network, so a type for which both checks hold becomes a serial
        /// interface. Any other type yields a DeviceInterface without parameters that carries that
        /// type.
        /// </summary>
        internal DeviceInterface NewDeviceInterfaceStub(short moduleNr)
        {
            if (Mux.MuxInterface.UsesSerialInterface(Type))
            {
                return DeviceInterface.ForSerial(NewSerialInterfaceStub(moduleNr));
            }

            if (Mux.MuxInterface.UsesNetworkInterface(Type))
            {
                return DeviceInterface.ForNetwork(NewNetworkInterfaceStub(moduleNr));
            }

            return DeviceInterface.WithoutParameters(Type);
        }

        /// <summary>
        /// Adds both columns to an update as plain values, with Id passed as stored.
        /// </summary>
        internal void AddTo(SqlCommandGenerator sqlCommandGenerator)
        {
            sqlCommandGenerator.AddParameterInt32(TypeColumn, (int)Type, false);
            sqlCommandGenerator.AddParameterInt32(IdColumn, Id, false);
        }

        /// <summary>
        /// Binds both columns for an insert, turning the int.MinValue marker into a null
        /// interfaceId. Example: WithoutParameters(HTTP) binds the HTTP value and null.
        /// </summary>
        internal void AddTo(SQLiteCommand command)
        {
            DbParameter interfaceType = command.Parameters.Add(TypeColumn, DbType.Int32);
            interfaceType.Value = (int)Type;

            DbParameter interfaceId = command.Parameters.Add(IdColumn, DbType.Int32);
            interfaceId.Value = Id == int.MinValue ? null : Id;
        }

        /// <summary>
        /// A serial interface keeps its own type with the port as id. A network interface is always
        /// stored as NETWORK with its Id, whatever deviceInterface.Type holds. Anything else keeps
        /// its type with the int.MinValue marker.
        /// </summary>
        internal static InterfaceColumns For(DeviceInterface deviceInterface)
        {
            if (deviceInterface.IsSerial)
            {
                return new InterfaceColumns(deviceInterface.Type, deviceInterface.Serial.Port);
            }

            if (deviceInterface.IsNetwork)
            {
                return new InterfaceColumns(InterfaceBaseTypeEnum.NETWORK, deviceInterface.Network.Id);
            }

            return WithoutParameters(deviceInterface.Type);
        }

        /// <summary>
        /// Precedence is network, then serial, then protocol, so an attached network interface wins
        /// even when a serial one is attached too. Example: a cash whose network interface has
        /// DeleteMeFlag set and whose serial port is 3 yields its serial type with id 3. An HTTP
        /// cash with neither interface gives HTTP; any other cash gives NONE, both without an id.
        /// </summary>
        internal static InterfaceColumns ForCash(Cash cash)
        {
            if (IsAttached(cash.NetworkInterface))
            {
                return new InterfaceColumns(InterfaceBaseTypeEnum.NETWORK, cash.NetworkInterface.Id);
            }

            if (IsAttached(cash.SerialInterface))
            {
                return new InterfaceColumns(cash.SerialInterface.InterfaceBaseType, cash.SerialInterface.Port);
            }

            if (cash.Protocol == CashEntryProtocolEnum.HTTP)
            {
                return WithoutParameters(InterfaceBaseTypeEnum.HTTP);
            }

            return WithoutParameters(InterfaceBaseTypeEnum.NONE);
        }

        /// <summary>
        /// A device with an attached serial interface stores its type and port. Otherwise the
        /// MDBMASTER protocol is stored as MDB_SLAVE without an id, and anything else as NONE.
        /// </summary>
        internal static InterfaceColumns ForDevice(Device device)
        {
            if (IsAttached(device.SerialInterface))
            {
                return new InterfaceColumns(device.SerialInterface.InterfaceBaseType, device.SerialInterface.Port);
            }

            if (device.Protocol == DeviceProtocolEnum.MDBMASTER)
            {
                return WithoutParameters(InterfaceBaseTypeEnum.MDB_SLAVE);
            }

            return WithoutParameters(InterfaceBaseTypeEnum.NONE);
        }

        /// <summary>
        /// An interface counts as attached only if it exists and is not flagged for deletion, so a
        /// pending delete already drops it from the stored columns.
        /// </summary>
        private static bool IsAttached(SmartProduct smartInterface)
        {
            return smartInterface != null && !smartInterface.DeleteMeFlag;
        }
    }
}
