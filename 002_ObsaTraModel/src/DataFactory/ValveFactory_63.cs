/*
 * Reads and writes valves in a module configuration database for schema version 63, extending
 * ValveFactory_48 and inheriting its table name and delete behaviour. NewSmartProduct fills a
 * Valve from the row and links a CAN node and an optional mix partner as objects that carry only
 * their keys. It then calls LoadAutomaticRevert for the pump-only automatic reverse object.
 * UpdateData and AddData send the same set of columns through SqlCommandGenerator on the
 * CONFIG_MODULE connection for the product's module number, and AddData then reads back the new
 * id.
 */
using ObsaTra.DataManager;
using System;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class ValveFactory_63 : ValveFactory_48
    {
        public ValveFactory_63() : base() { }

        /// <summary>
        /// Most numeric columns here are read with an explicit default of 0 and NAME with
        /// string.Empty, while ID, NUMBER, TYPE, CANNODEID, MIXPARTNER, MIXRATIO and LEVERTOKEYNUM
        /// use the overload without a default.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            Data.Valve tmpObject = new Data.Valve(moduleNr);

            tmpObject.ModuleNr = moduleNr;
            tmpObject.Id = GetInt32FieldValue(sQLiteDataReader, "ID");
            tmpObject.Number = GetInt32FieldValue(sQLiteDataReader, "NUMBER");
            tmpObject.Name = GetStringFieldValue(sQLiteDataReader, "NAME", string.Empty);
            tmpObject.Type = (ValveTypeEnum)GetInt32FieldValue(sQLiteDataReader, "TYPE");
            tmpObject.FlowTimePerLiterMs = GetInt32FieldValue(sQLiteDataReader, "FLOWTIMEPERLITERMS", 0);
            tmpObject.FlowTimePerLiterMsAt25_Obsolte = GetInt32FieldValue(sQLiteDataReader, "FLOWTIMEPERLITERMSAT25", 0);
            tmpObject.FlowTimePerLiterMsAt50_Obsolte = GetInt32FieldValue(sQLiteDataReader, "FLOWTIMEPERLITERMSAT50", 0);
            tmpObject.FlowTimePerLiterMsAt75__Obsolte = GetInt32FieldValue(sQLiteDataReader, "FLOWTIMEPERLITERMSAT75", 0);
            tmpObject.FlowTimePerLiterMsAt100__Obsolte = GetInt32FieldValue(sQLiteDataReader, "FLOWTIMEPERLITERMSAT100", 0);
            tmpObject.DefaultPowerPercent = GetInt32FieldValue(sQLiteDataReader, "DEFAULTPOWERPERCENT", 0);
            tmpObject.RefreshIntervalSeconds = GetInt32FieldValue(sQLiteDataReader, "REFRESHINTERVALSECONDS", 0);
            tmpObject.OpenTimeMs = GetInt32FieldValue(sQLiteDataReader, "OPENTIMEMS", 0);
            tmpObject.Mode = GetInt32FieldValue(sQLiteDataReader, "MODE", 0);
            tmpObject.TimeoutSeconds = GetInt32FieldValue(sQLiteDataReader, "TIMEOUTSECONDS", 0);
            tmpObject.PumpMinPowerPercent = GetInt32FieldValue(sQLiteDataReader, "PUMPMINPOWERPERCENT", 0);

            // CanNode OjectKeys
            tmpObject.SetCanNode(new Data.CanNode(moduleNr, DBUtilities.CreateDbKeyNullable(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CANNODEID"))));

            // MixPartner OjectKeys
            int mixpartner = GetInt32FieldValue(sQLiteDataReader, "MIXPARTNER");

            // MIXPARTNER is compared with int.MinValue, the value treated as no partner, which
            // clears the partner with null. Any other id yields a Valve holding only the module
            // number and that id, not a fully loaded valve.
            if (mixpartner != int.MinValue)
            {
                tmpObject.SetMixPartner(new Data.Valve(moduleNr, mixpartner));
            }
            else
            {
                tmpObject.SetMixPartner(null);
            }
            // MIXRATIO is read as a double and written back through AddParameterDouble in both
            // write methods.
            tmpObject.MixRatio = GetDoubleFieldValue(sQLiteDataReader, "MIXRATIO");
            tmpObject.LeverToKeyNum = GetInt32FieldValue(sQLiteDataReader, "LEVERTOKEYNUM");            
            // This call runs last because it reads Type, CanNode and Number, all set above; moving
            // it earlier would look up the automatic reverse with incomplete data.
            LoadAutomaticRevert(tmpObject);
            return tmpObject;
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            var returnCode = -1;
            Data.Valve tmpObject = (Data.Valve)smartProduct;

            using (SQLiteCommand sQLCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sQLCommand, this.sqlTableName, false);
                // The row is chosen by dbKey.Key1, the only parameter flagged true; all other
                // columns are written from the product, each time in full.
                sqlCommandGenerator.AddParameterInt32("id", dbKey.Key1.KeyInt32, true);
                // A valve without a CAN node or mix partner writes null into canNodeId or
                // mixpartner; otherwise only the linked object's Id is stored.
                if (tmpObject.CanNode != null) { sqlCommandGenerator.AddParameterInt32("canNodeId", tmpObject.CanNode.Id); } else { sqlCommandGenerator.AddParameterInt32("canNodeId", null); }
                sqlCommandGenerator.AddParameterInt32("number", tmpObject.Number);
                sqlCommandGenerator.AddParameterString("name", tmpObject.Name);
                sqlCommandGenerator.AddParameterInt32("type", (int)tmpObject.Type);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMs", tmpObject.FlowTimePerLiterMs);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt25", tmpObject.FlowTimePerLiterMsAt25_Obsolte);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt50", tmpObject.FlowTimePerLiterMsAt50_Obsolte);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt75", tmpObject.FlowTimePerLiterMsAt75__Obsolte);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt100", tmpObject.FlowTimePerLiterMsAt100__Obsolte);
                sqlCommandGenerator.AddParameterInt32("defaultPowerPercent", tmpObject.DefaultPowerPercent);
                sqlCommandGenerator.AddParameterInt32("refreshIntervalSeconds", tmpObject.RefreshIntervalSeconds);
                sqlCommandGenerator.AddParameterInt32("openTimeMs", tmpObject.OpenTimeMs);
                sqlCommandGenerator.AddParameterInt32("mode", tmpObject.Mode);
                sqlCommandGenerator.AddParameterInt32("timeoutSeconds", tmpObject.TimeoutSeconds);
                sqlCommandGenerator.AddParameterInt32("pumpMinPowerPercent", tmpObject.PumpMinPowerPercent);
                if (tmpObject.MixPartner != null) { sqlCommandGenerator.AddParameterInt32("mixpartner", tmpObject.MixPartner.Id); } else { sqlCommandGenerator.AddParameterInt32("mixpartner", null); }
                sqlCommandGenerator.AddParameterDouble("mixratio", tmpObject.MixRatio);
                sqlCommandGenerator.AddParameterInt32("leverToKeyNum", tmpObject.LeverToKeyNum);

                returnCode = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }

            return returnCode;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            var returnCode = -1;
            Data.Valve tmpObject = (Data.Valve)smartProduct;

            using (SQLiteCommand sQLCommand = new SQLiteCommand(this.GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Unlike UpdateData, no id parameter is added and the generator is created with
                // true, so the statement comes from GetInsertCommand and the new id is read back
                // after execution.
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sQLCommand, this.sqlTableName, true);
                // As in UpdateData, a valve without a CAN node is written with a null canNodeId.
                sqlCommandGenerator.AddParameterInt32("canNodeId", tmpObject.CanNode?.Id);
                // Apart from id, the parameters and their order match UpdateData, so a column
                // added to one method also needs adding to the other.
                sqlCommandGenerator.AddParameterInt32("number", tmpObject.Number);
                sqlCommandGenerator.AddParameterString("name", tmpObject.Name);
                sqlCommandGenerator.AddParameterInt32("type", (int)tmpObject.Type);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMs", tmpObject.FlowTimePerLiterMs);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt25", tmpObject.FlowTimePerLiterMsAt25_Obsolte);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt50", tmpObject.FlowTimePerLiterMsAt50_Obsolte);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt75", tmpObject.FlowTimePerLiterMsAt75__Obsolte);
                sqlCommandGenerator.AddParameterInt32("flowTimePerLiterMsAt100", tmpObject.FlowTimePerLiterMsAt100__Obsolte);
                sqlCommandGenerator.AddParameterInt32("defaultPowerPercent", tmpObject.DefaultPowerPercent);
                sqlCommandGenerator.AddParameterInt32("refreshIntervalSeconds", tmpObject.RefreshIntervalSeconds);
                sqlCommandGenerator.AddParameterInt32("openTimeMs", tmpObject.OpenTimeMs);
                sqlCommandGenerator.AddParameterInt32("mode", tmpObject.Mode);
                sqlCommandGenerator.AddParameterInt32("timeoutSeconds", tmpObject.TimeoutSeconds);
                sqlCommandGenerator.AddParameterInt32("pumpMinPowerPercent", tmpObject.PumpMinPowerPercent);
                if (tmpObject.MixPartner != null) { sqlCommandGenerator.AddParameterInt32("mixpartner", tmpObject.MixPartner.Id); } else { sqlCommandGenerator.AddParameterInt32("mixpartner", null); }
                sqlCommandGenerator.AddParameterDouble("mixratio", tmpObject.MixRatio);
                sqlCommandGenerator.AddParameterInt32("leverToKeyNum", tmpObject.LeverToKeyNum);

                returnCode = sqlCommandGenerator.GetInsertCommand().ExecuteNonQuery();

                // After a reported count other than -1, the product receives the id that
                // GetIndexOfRow returns for the id column of the module's table, so the caller's
                // object carries its new key.
                if (returnCode != -1)
                {
                    tmpObject.ModuleNr = smartProduct.ModuleNr;
                    tmpObject.Id = this.GetIndexOfRow(DbId.CONFIG_MODULE, smartProduct.ModuleNr, this.sqlTableName, "id"); // Last inserted id
                }
            }

            return returnCode;
        }

        private void LoadAutomaticRevert(Data.Valve myValve)
        {
            // Only PUMP valves get an automatic reverse object, fetched from the CAN node object
            // controller with ObjectIndexEnum.AUTOMATIC_REVERSE and the valve's number; every
            // other type is set to null explicitly.
            if (myValve.Type == ValveTypeEnum.PUMP)
            {
                // The CanNode passed in is the key-only node built in NewSmartProduct from
                // CANNODEID, not a fully loaded node.
                myValve.AutomaticReverse = DataLoaderFactory.Instance.GetDataLoader().GetCanNodeObjectCtl().GetCanNodeObject(myValve.CanNode, ObjectIndexEnum.AUTOMATIC_REVERSE, myValve.Number, true, "", "");
            }
            else
            {
                myValve.AutomaticReverse = null;
            }
        }
    }
}
