/*
 * Reads and writes the CanDomains table of the global configuration database, where each row pairs
 * a module id with a bus domain number. Besides the row mappings for SmartFactory, it offers two
 * lookups. One finds the modules that share a domain with a given module, keeping only those whose
 * module database file exists in the temp folder. The other returns the module id of every row.
 * Each statement runs on its own command over GetConnection(DbId.CONFIG_GLOBAL).
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace ObsaTra.Model.DataFactory
{
    public class CanDomainFactory : SmartFactory
    {
        public CanDomainFactory()
        {
            // The statement stored here selects every row with no filter.
            sqlSelectText = "SELECT * FROM CanDomains";
        }

        /// <summary>
        /// Returns a List with all moduleIds of modules which are in the same canbus-domain as the given module
        /// and whose module database file exists in the temp folder.
        /// </summary>
        public List<int> GetModulesOfModule(int moduleId)
        {
            List<int> retVal = new List<int>();
            // Stays -1 when no row has the given moduleId, in which case the second query searches
            // for busDomain -1. When several rows match, the last one read wins.
            int canDomain = -1;
            short foundModuleId = -1;
            using (System.Data.SQLite.SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                sQLiteCommand.CommandText = "SELECT * FROM CanDomains WHERE moduleId=:moduleId";
                sQLiteCommand.Parameters.Add("moduleId", System.Data.DbType.Int32).Value = moduleId;
                SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader();
                while (sQLiteDataReader.Read())
                {
                    canDomain = GetInt32FieldValue(sQLiteDataReader, "BUSDOMAIN");
                }
            }
            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                // Every module in that domain comes back, the given module included. For example,
                // if modules 3, 5 and 8 are in domain 2 and 5 is asked for, the result holds
                // whichever of 3, 5 and 8 have an existing file.
                sQLiteCommand.CommandText = "SELECT * FROM CanDomains WHERE busDomain=:busDomain";
                sQLiteCommand.Parameters.Add("busDomain", System.Data.DbType.Int32).Value = canDomain;
                SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader();
                while (sQLiteDataReader.Read())
                {
                    foundModuleId = GetInt16FieldValue(sQLiteDataReader, "MODULEID");
                    // The path is the temp folder from DataLoaderFactory.Instance combined with
                    // the file name that GetModulSQLiteName derives from the found id. The short
                    // id is widened to int when it is added.
                    if (File.Exists(Path.Combine(DataLoaderFactory.Instance.GetTempFolder(), DataLoaderFactory.Instance.GetModulSQLiteName(foundModuleId))))
                    {
                        retVal.Add(foundModuleId);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns a List with all moduleIds of all configured domains
        /// </summary>
        public List<int> GetModulesOfDomains()
        {
            List<int> retVal = new List<int>();
            using (System.Data.SQLite.SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                sQLiteCommand.CommandText = "SELECT * FROM CanDomains";
                SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader();
                while (sQLiteDataReader.Read())
                {
                    // Adds one entry per row, so a module id that appears in several rows appears
                    // several times. MODULEID is read as Int32 here but as Int16 in the other
                    // methods.
                    retVal.Add(GetInt32FieldValue(sQLiteDataReader, "MODULEID"));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Maps the reader's current row to a CanDomain; the reader must already be on a row.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            return new CanDomain
            {
                ModuleId = GetInt16FieldValue(sQLiteDataReader, "MODULEID"),
                BusDomain = GetInt32FieldValue(sQLiteDataReader, "BUSDOMAIN"),
            };
        }

        /// <summary>
        /// The moduleId value comes from dbKey.Key1.KeyInt32 and is the one parameter flagged true.
        /// Only busDomain is taken from the object; canDomain.ModuleId is not read.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int rowsAffected = -1;
            CanDomain canDomain = (CanDomain)smartProduct;

            using (System.Data.SQLite.SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                SqlCommandGenerator sqlCommandGenerator = new SqlCommandGenerator(sQLiteCommand, "CanDomains", false);

                sqlCommandGenerator.AddParameterInt32("moduleId", dbKey.Key1.KeyInt32, true);
                sqlCommandGenerator.AddParameterInt32("busDomain", canDomain.BusDomain, false);
                rowsAffected = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return rowsAffected;
        }

        /// <summary>
        /// Inserts one row from the object's ModuleId and BusDomain and returns 1 on success.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            int rowsAffected = -1;
            CanDomain canDomain = (CanDomain)smartProduct;

            using (System.Data.SQLite.SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                sQLiteCommand.CommandText = "INSERT INTO CanDomains (moduleId, busDomain) VALUES (:moduleId, :busDomain)";
                sQLiteCommand.Parameters.Add("moduleId", System.Data.DbType.Int32).Value = canDomain.ModuleId;
                sQLiteCommand.Parameters.Add("busDomain", System.Data.DbType.Int32).Value = canDomain.BusDomain;
                rowsAffected = sQLiteCommand.ExecuteNonQuery();
            }
            return rowsAffected;
        }

        /// <summary>
        /// Matches on ModuleId alone, so every row with that module id is removed whatever its
        /// BusDomain. Returns the number removed, which is 0 when none matched.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            int rowsAffected = -1;
            CanDomain canDomain = (CanDomain)smartProduct;

            using (System.Data.SQLite.SQLiteCommand sQLiteCommand = new SQLiteCommand(GetConnection(DbId.CONFIG_GLOBAL)))
            {
                sQLiteCommand.CommandText = "DELETE FROM CanDomains WHERE moduleId=:moduleId";
                sQLiteCommand.Parameters.Add("moduleId", System.Data.DbType.Int32).Value = canDomain.ModuleId;
                rowsAffected = sQLiteCommand.ExecuteNonQuery();
            }
            return rowsAffected;
        }
    }
}
