/*
 * Maps rows of the Eventbeschreibungen table to SystemJournalEvent objects and offers no way to
 * change that table. The select text set in the constructor supplies the rows, and NewSmartProduct
 * copies the id, both names and the four text blocks from the current reader row; the three write
 * overrides return -1 without issuing any command.
 */
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class SystemJournalEventFactory : SmartFactory
    {
        public SystemJournalEventFactory() : base()
        {
            this.sqlSelectText = "SELECT * FROM Eventbeschreibungen";
        }

        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            return new Data.SystemJournalEvent
            {
                Id = GetInt32FieldValue(sQLiteDataReader, "ID"),
                InterneBezeichnung = GetStringFieldValue(sQLiteDataReader, "INTERNEBEZEICHNUNG"),
                BezeichnungInApp = GetStringFieldValue(sQLiteDataReader, "BEZEICHNUNGINAPP"),
                TextBaustein0 = GetStringFieldValue(sQLiteDataReader, "TEXTBAUSTEIN0"),
                TextBaustein1 = GetStringFieldValue(sQLiteDataReader, "TEXTBAUSTEIN1"),
                TextBaustein2 = GetStringFieldValue(sQLiteDataReader, "TEXTBAUSTEIN2"),
                TextBaustein3 = GetStringFieldValue(sQLiteDataReader, "TEXTBAUSTEIN3"),
            };
        }

        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            // -1 is the value the write methods in these factories start from and keep when
            // nothing was written.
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
