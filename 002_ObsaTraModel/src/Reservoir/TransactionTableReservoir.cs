/*
 * Read-only store for TransactionTable entries, kept under module 0, which the constructor
 * registers as the only module. Entries are read as a typed copy of that list or found by DBKey
 * with a linear scan; a miss returns null, logging the key and a stack trace when logError is set.
 * Update writes a serious-error log and leaves stored entries unchanged.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Reservoir {
	[System.Serializable]
	public class TransactionTableReservoir : SmartReservoir {

		public TransactionTableReservoir() {
			System.Collections.Generic.List<System.Int16> list = new System.Collections.Generic.List<System.Int16>() { (System.Int16)0 };
			InitDictionary(list);
		}
		/// <summary>
		/// Ersetze ein vorhandenes Produkt mit anderen Inhalt 
		/// </summary>
		/// <param name="smartProduct"></param>
		/// <param name="dbKey"></param>
		internal override void Update(SmartProduct smartProduct, DBKey dbKey) {
			LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "TransactionTable cant be changed by this programm");
		}

		public System.Collections.Generic.List<TransactionTable> GetSmartProducts() {
			System.Collections.Generic.List<TransactionTable> retList = new System.Collections.Generic.List<TransactionTable>();
			// With only module 0 registered, the base collector's warning for other module numbers
			// does not fire.
			retList.AddRange(GetSmartProducts<TransactionTable>(false));
			return retList;
		}
		public TransactionTable GetSmartProduct(DBKey dBKey, bool logError = true) {
			if (DBUtilities.IsNullOrEmpty(dBKey)) {
				return null;
			}

			foreach (TransactionTable systemJournalLog in GetSmartProducts()) {
				if (systemJournalLog.DBKey.Equals(dBKey)) {
					return systemJournalLog;
				}
			}
			if (logError) {
				LogWriter.Instance.Log(MessageType.ERROR, "TransactionTable mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
				System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
				LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
			}
			return null;
		}
	}
}
