/*
 * Keeps SystemJournalLog entries in one list under module 0, the only module registered.
 * GetSmartProducts returns a typed copy of that list, and GetSmartProduct walks the copy for the
 * first entry whose DBKey equals the given key, returning null and, when logError is set, logging
 * the key and a stack trace if none matches. Update changes nothing and logs a serious error.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Reservoir {
	[System.Serializable]
	public class SystemJournalLogReservoir : SmartReservoir {

		public SystemJournalLogReservoir() {
			System.Collections.Generic.List<System.Int16> list = new System.Collections.Generic.List<System.Int16>() { (System.Int16)0 };
			InitDictionary(list);
		}
		/// <summary>
		/// Ersetze ein vorhandenes Produkt mit anderen Inhalt 
		/// </summary>
		/// <param name="smartProduct"></param>
		/// <param name="dbKey"></param>
		internal override void Update(SmartProduct smartProduct, DBKey dbKey) {
			LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SystemJournalLog cant be changed by this programm");
		}

		public System.Collections.Generic.List<SystemJournalLog> GetSmartProducts() {
			System.Collections.Generic.List<SystemJournalLog> retList = new System.Collections.Generic.List<SystemJournalLog>();
			retList.AddRange(GetSmartProducts<SystemJournalLog>(false));
			return retList;
		}
		public SystemJournalLog GetSmartProduct(DBKey dBKey, bool logError = true) {
			// A null or empty key returns null at once, without a log entry.
			if (DBUtilities.IsNullOrEmpty(dBKey)) {
				return null;
			}

			foreach (SystemJournalLog systemJournalLog in GetSmartProducts()) {
				if (systemJournalLog.DBKey.Equals(dBKey)) {
					return systemJournalLog;
				}
			}
			if (logError) {
				LogWriter.Instance.Log(MessageType.ERROR, "SystemJournalLog mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
				System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
				LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
			}
			return null;
		}
	}
}
