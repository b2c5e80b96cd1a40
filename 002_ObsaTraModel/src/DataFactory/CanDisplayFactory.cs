/*
 * Stores CanDisplay settings, one row per CAN node in CanDisplays, keyed by canNodeId. Reading
 * builds the display around a CanNode holding that id. Every write uses CanNode.Id as the key, and
 * after an insert the display's DBKey is set to the same id.
 */
using ObsaTra.Model.Data;
using System;
using System.Data.SQLite;
namespace ObsaTra.Model.DataFactory
{
    public class CanDisplayFactory : SmartFactory
    {
        public CanDisplayFactory()
        {
            sqlTableName = "CanDisplays";
            sqlSelectText = "SELECT * FROM " + sqlTableName;
        }

        /// <summary>
        /// DEFAULTTEXTS is coalesced to String.Empty, so a NULL column gives the loaded display an
        /// empty text rather than null.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            return new CanDisplay(new CanNode(moduleNr, GetInt32FieldValue(sQLiteDataReader, "CANNODEID")))
            {
                ModuleNr = moduleNr,
                DefaultTexts = GetStringFieldValue(sQLiteDataReader, "DEFAULTTEXTS") ?? String.Empty,
                KeyMode = GetInt32FieldValue(sQLiteDataReader, "KEYMODE")
            };
        }

        /// <summary>
        /// The dbKey argument is not used. The row is found through canDisplay.CanNode.Id, which is
        /// flagged true, and only defaultTexts and keyMode are rewritten.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int ret = -1;

            CanDisplay canDisplay = (CanDisplay)smartProduct;

            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sQLiteCommand, "CanDisplays");
                sqlCommandGenerator.AddParameterInt32("canNodeId", canDisplay.CanNode.Id, true);
                sqlCommandGenerator.AddParameterString("defaultTexts", canDisplay.DefaultTexts);
                sqlCommandGenerator.AddParameterInt32("keyMode", canDisplay.KeyMode);

                ret = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return ret;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
            int ret = -1;

            CanDisplay canDisplay = (CanDisplay)smartProduct;


            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                sQLiteCommand.CommandText = "INSERT INTO CanDisplays (canNodeId, defaultTexts, keyMode) VALUES (:canNodeId, :defaultTexts, :keyMode)";
                sQLiteCommand.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = canDisplay.CanNode.Id;
                sQLiteCommand.Parameters.Add("defaultTexts", System.Data.DbType.String).Value = canDisplay.DefaultTexts;
                sQLiteCommand.Parameters.Add("keyMode", System.Data.DbType.Int32).Value = canDisplay.KeyMode;


                ret = sQLiteCommand.ExecuteNonQuery();
                // The key is the CAN node id supplied with the object, not one generated by the
                // database. It is therefore copied into DBKey.Key1 instead of being fetched with
                // GetIndexOfRow.
                if(ret != -1)
                {
                    canDisplay.DBKey.Key1.KeyInt32 = canDisplay.CanNode.Id;
                }
            }
            return ret;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            int ret = -1;
            CanDisplay canDisplay = (CanDisplay)smartProduct;
            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // Deleting by canNodeId removes the one display row belonging to that CAN node.
                sQLiteCommand.CommandText = "DELETE FROM CanDisplays WHERE canNodeId=:canNodeId";
                sQLiteCommand.Parameters.Add("canNodeId", System.Data.DbType.Int32).Value = canDisplay.CanNode.Id;
                ret = sQLiteCommand.ExecuteNonQuery();
            }
            return ret;
        }
    }
}
