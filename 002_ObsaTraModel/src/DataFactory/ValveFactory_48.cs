/*
 * Reads and writes Valves rows whose table has two extra columns: MIXPARTNER, the id of another
 * valve, and MIXRATIO, a double. It inherits the table name, select text and DeleteData from
 * ValveFactory. It overrides reading, update and insert to carry the two extra values. Unlike the
 * base, its insert is built through SqlCommandGenerator.GetInsertCommand rather than a
 * hand-written INSERT. On a successful insert, the new id and the module number are set on the
 * valve.
 */
using ObsaTra.Model.Data;
using System;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory {
    public class ValveFactory_48 : ValveFactory {
        /// <summary>
        /// Nothing is set here; the base ValveFactory constructor has already set the table name
        /// and select text.
        /// </summary>
        public ValveFactory_48() {
        }

        /// <summary>
        /// Everything up to the CAN node matches ValveFactory. The mix partner and mix ratio are
        /// read after the initializer.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader) {
            var valve = new Valve(moduleNr) {
                ModuleNr = moduleNr,
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                Number = GetInt32FieldValue(sQLiteDataReader, "NUMBER"),
                Name = GetStringFieldValue(sQLiteDataReader, "NAME", string.Empty),
                Type = (ValveTypeEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE"),
                FlowTimePerLiterMs = GetInt32FieldValue(sQLiteDataReader, "FLOWTIMEPERLITERMS", 0),
                FlowTimePerLiterMsAt25_Obsolte = GetInt32FieldValue(sQLiteDataReader, "FLOWTIMEPERLITERMSAT25", 0),
                FlowTimePerLiterMsAt50_Obsolte = GetInt32FieldValue(sQLiteDataReader, "FLOWTIMEPERLITERMSAT50", 0),
                FlowTimePerLiterMsAt75__Obsolte = GetInt32FieldValue(sQLiteDataReader, "FLOWTIMEPERLITERMSAT75", 0),
                FlowTimePerLiterMsAt100__Obsolte = GetInt32FieldValue(sQLiteDataReader, "FLOWTIMEPERLITERMSAT100", 0),
                DefaultPowerPercent = GetInt32FieldValue(sQLiteDataReader, "DEFAULTPOWERPERCENT", 0),
                RefreshIntervalSeconds = GetInt32FieldValue(sQLiteDataReader, "REFRESHINTERVALSECONDS", 0),
                OpenTimeMs = GetInt32FieldValue(sQLiteDataReader, "OPENTIMEMS", 0),
                Mode = GetInt32FieldValue(sQLiteDataReader, "MODE", 0),
                TimeoutSeconds = GetInt32FieldValue(sQLiteDataReader, "TIMEOUTSECONDS", 0),
                PumpMinPowerPercent = GetInt32FieldValue(sQLiteDataReader, "PUMPMINPOWERPERCENT", 0),
            };
            valve.SetCanNode(new CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CANNODEID"))));  // can handle null value

            // MIXPARTNER is read with no fallback, and its result is compared below against
            // int.MinValue.
            int mixPartner = GetInt32FieldValue(sQLiteDataReader, "MIXPARTNER");

            // When the result is int.MinValue, the valve is given no mix partner. Any other value
            // becomes a Valve built from the module number and that id, so the partner is a
            // reference by id, not a loaded valve.
            if (mixPartner != int.MinValue)
            {
                valve.SetMixPartner(new Valve(moduleNr, mixPartner));  // can handle MinValue 
            }
            else
            {
                valve.SetMixPartner(null);
            }

            // MixRatio is taken from GetDoubleFieldValue as it is, with no fallback argument
            // given.
            valve.MixRatio = GetDoubleFieldValue(sQLiteDataReader, "MIXRATIO");


            return valve;
        }


        /// <summary>
        /// This is the base update plus mixpartner and mixratio. As in the base, the row is chosen
        /// by dbKey.Key1.KeyInt32 and not by valve.Id.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey) {
            int count = -1;

            Valve valve = (Valve)smartProduct;

            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, sqlTableName);
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);

                // CAN cart/node
                if (valve.CanNode != null) {
                    sqlCommandGenerator.AddParameterInt32("canNodeId", valve.CanNode.Id);
                } else {
                    sqlCommandGenerator.AddParameterInt32("canNodeId", null);
                }

                sqlCommandGenerator.AddParameterInt32("number", valve.Number);
                sqlCommandGenerator.AddParameterString("name", valve.Name);


                sqlCommandGenerator.AddParameterInt32("type", (int)valve.Type);

                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMs", valve.FlowTimePerLiterMs);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt25", valve.FlowTimePerLiterMsAt25_Obsolte);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt50", valve.FlowTimePerLiterMsAt50_Obsolte);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt75", valve.FlowTimePerLiterMsAt75__Obsolte);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt100", valve.FlowTimePerLiterMsAt100__Obsolte);
                sqlCommandGenerator.AddParameterInt32("defaultPowerPercent", valve.DefaultPowerPercent);
                sqlCommandGenerator.AddParameterInt32("refreshIntervalSeconds", valve.RefreshIntervalSeconds);
                sqlCommandGenerator.AddParameterInt32("openTimeMs", valve.OpenTimeMs);
                sqlCommandGenerator.AddParameterInt32("mode", valve.Mode);
                sqlCommandGenerator.AddParameterInt32("timeoutSeconds", valve.TimeoutSeconds);
                sqlCommandGenerator.AddParameterInt32("pumpMinPowerPercent", valve.PumpMinPowerPercent);

                // Only the partner's Id is stored. With no partner the column is set to NULL,
                // which the read path turns back into no partner when the reader yields
                // int.MinValue.
                if (valve.MixPartner != null) {
                    sqlCommandGenerator.AddParameterInt32("mixpartner", valve.MixPartner.Id);
                } else {
                    sqlCommandGenerator.AddParameterInt32("mixpartner", null);
                }

                // The ratio is always written, even when there is no mix partner.
                sqlCommandGenerator.AddParameterDouble("mixratio", valve.MixRatio);

                count = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();

            }
            return count;
        }


        /// <summary>
        /// Builds the insert with SqlCommandGenerator, created here with an extra true argument,
        /// and adds no id parameter. Every column gets the same value UpdateData would give it.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct) {
            int count = -1;

            Valve valve = (Valve)smartProduct;

            using (SQLiteCommand command = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr))) {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(command, sqlTableName, true);
                // As in UpdateData, a missing CanNode is written as NULL.
                sqlCommandGenerator.AddParameterInt32("canNodeId", valve.CanNode?.Id);
                sqlCommandGenerator.AddParameterInt32("number", valve.Number);
                sqlCommandGenerator.AddParameterString("name", valve.Name);
                sqlCommandGenerator.AddParameterInt32("type", (int)valve.Type);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMs", valve.FlowTimePerLiterMs);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt25", valve.FlowTimePerLiterMsAt25_Obsolte);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt50", valve.FlowTimePerLiterMsAt50_Obsolte);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt75", valve.FlowTimePerLiterMsAt75__Obsolte);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt100", valve.FlowTimePerLiterMsAt100__Obsolte);
                sqlCommandGenerator.AddParameterInt32("defaultPowerPercent", valve.DefaultPowerPercent);
                sqlCommandGenerator.AddParameterInt32("refreshIntervalSeconds", valve.RefreshIntervalSeconds);
                sqlCommandGenerator.AddParameterInt32("openTimeMs", valve.OpenTimeMs);
                sqlCommandGenerator.AddParameterInt32("mode", valve.Mode);
                sqlCommandGenerator.AddParameterInt32("timeoutSeconds", valve.TimeoutSeconds);
                sqlCommandGenerator.AddParameterInt32("pumpMinPowerPercent", valve.PumpMinPowerPercent);

                // The partner is handled as in UpdateData: its Id when one is set, and NULL
                // otherwise.
                if (valve.MixPartner != null) {
                    sqlCommandGenerator.AddParameterInt32("mixpartner", valve.MixPartner.Id);
                } else {
                    sqlCommandGenerator.AddParameterInt32("mixpartner", null);
                }
                sqlCommandGenerator.AddParameterDouble("mixratio", valve.MixRatio);

                // GetInsertCommand is used here, where UpdateData uses GetUpdateCommand, on the
                // same set of column parameters minus id.
                count = sqlCommandGenerator.GetInsertCommand().ExecuteNonQuery();

                // After the insert succeeds, the valve's ModuleNr is set to the module whose
                // database received the row, and its Id is read back. Both steps run only when
                // count is not -1.
                if (count != -1) {
                    valve.ModuleNr = smartProduct.ModuleNr;
                    valve.Id = GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, sqlTableName, "id");
                }
            }
            return count;
        }
    }
}
