/*
 * Loads the system journal Log table, sorted by eventTime, into SystemJournalLog objects whose
 * filled fields depend on the schema's major version. The two version flags are fixed when the
 * factory is constructed. NewSmartProduct consults them for every row to decide which
 * version-specific columns it asks the reader for. The write overrides issue no command and return
 * -1.
 */
using ObsaTra.DataManager;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class SystemJournalLogFactory : SmartFactory
    {
        /// <summary>
        /// Both flags come from DataLoaderFactory's major version once, when the instance is
        /// created, and stay fixed for the lifetime of this factory.
        /// </summary>
        private readonly bool ge48 = (DataLoaderFactory.Instance.GetMajorVersion() >= 48);
        private readonly bool ge63 = (DataLoaderFactory.Instance.GetMajorVersion() >= 63);

        public SystemJournalLogFactory() : base()
        {
            this.sqlSelectText = "SELECT * FROM Log ORDER BY eventTime";
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            Data.SystemJournalLog systemJournalLog = new Data.SystemJournalLog();
            systemJournalLog.Id = GetInt32FieldValue(sQLiteDataReader, "ID");
            systemJournalLog.ModuleId = GetInt32FieldValue(sQLiteDataReader, "MODULEID");
            systemJournalLog.EventId = GetInt32FieldValue(sQLiteDataReader, "EVENTID");
            systemJournalLog.EventGroupId = GetInt32FieldValue(sQLiteDataReader, "EVENTGROUPID");
            systemJournalLog.EventTime = GetInt32FieldValue(sQLiteDataReader, "EVENTTIME");
            systemJournalLog.EventValue1 = GetStringFieldValue(sQLiteDataReader, "EVENTVALUE1");
            systemJournalLog.EventValue2 = GetStringFieldValue(sQLiteDataReader, "EVENTVALUE2");
            systemJournalLog.EventValue3 = GetStringFieldValue(sQLiteDataReader, "EVENTVALUE3");
            // The three checks pick columns per version: at 40 only the email columns are read, at
            // 50 the email columns and EVENTACTIVE, and at 63 or above EVENTACTIVE plus the five
            // entity columns but no email columns.
            if (!this.ge63)
            {
                systemJournalLog.EmailFinished = GetBooleanFieldValue(sQLiteDataReader, "EMAILFINISHED");
                systemJournalLog.LastEmailSent = GetInt32FieldValue(sQLiteDataReader, "LASTEMAILSENT");
            }
            if (this.ge48)
            {
                systemJournalLog.EventActive = GetInt32FieldValue(sQLiteDataReader, "EVENTACTIVE");
            }
            if (this.ge63)
            {
                systemJournalLog.EntityType = GetInt32FieldValue(sQLiteDataReader, "ENTITYTYPE");
                systemJournalLog.EntityDomain = GetInt32FieldValue(sQLiteDataReader, "ENTITYDOMAIN");
                systemJournalLog.EntityNode = GetInt32FieldValue(sQLiteDataReader, "ENTITYNODE");
                systemJournalLog.EntityNumber = GetInt32FieldValue(sQLiteDataReader, "ENTITYNUMBER");
                systemJournalLog.EntityName = GetStringFieldValue(sQLiteDataReader, "ENTITYNAME");
            }

            return systemJournalLog;
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            // Like the other two write overrides, it touches no database and returns -1.
            return -1;
        }

        internal override int AddData(SmartProduct smartProduct)
        {
           return -1;
        }

        internal override int DeleteData(SmartProduct smartProduct)
        {
            return -1;
        }
    }
}
