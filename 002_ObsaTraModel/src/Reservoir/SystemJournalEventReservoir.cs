/*
 * Read-only store for SystemJournalEvent entries, all kept under module number 0, which the
 * constructor registers. Entries come in through the base class's Add and are read back as a typed
 * list or found by DBKey, scanning the whole list. Update only writes a serious-error log, so it
 * leaves stored events unchanged.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Reservoir {
	[System.Serializable]
	public class SystemJournalEventReservoir : SmartReservoir {

		public SystemJournalEventReservoir() {
			System.Collections.Generic.List<System.Int16> list = new System.Collections.Generic.List<System.Int16>() { (System.Int16)0 };
			InitDictionary(list);
		}
		/// <summary>
		/// Ersetze ein vorhandenes Produkt mit anderen Inhalt 
		/// </summary>
		/// <param name="smartProduct"></param>
		/// <param name="dbKey"></param>
		internal override void Update(SmartProduct smartProduct, DBKey dbKey) {
			LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SystemJournalEvent cant be changed by this programm");
		}

		public System.Collections.Generic.List<SystemJournalEvent> GetSmartProducts() {
			System.Collections.Generic.List<SystemJournalEvent> retList = new System.Collections.Generic.List<SystemJournalEvent>();
			retList.AddRange(GetSmartProducts<SystemJournalEvent>(false));
			return retList;
		}
		public SystemJournalEvent GetSmartProduct(DBKey dBKey, bool logError = true) {
			if (DBUtilities.IsNullOrEmpty(dBKey)) {
				return null;
			}

			// Scans a fresh copy built by GetSmartProducts on each call, so a lookup costs a pass
			// over every stored event.
			foreach (SystemJournalEvent systemJournalEvent in GetSmartProducts()) {
				if (systemJournalEvent.DBKey.Equals(dBKey)) {
					return systemJournalEvent;
				}
			}
			if (logError) {
				LogWriter.Instance.Log(MessageType.ERROR, "SystemJournalEvent mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
				System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
				LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
			}
			return null;
		}
	}
}
