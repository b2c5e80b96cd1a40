/*
 * Holds SideUpStation products grouped by module number, using the module lists of SmartReservoir
 * set up from the numbers passed to the constructor. Lookups by DBKey search only the list of the
 * key's own module. Update finds the stored instance that way and overwrites its content in place.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;

namespace ObsaTra.Model.Reservoir {
	[System.Serializable]
	public class SideUpStationReservoir : SmartReservoir {

		public SideUpStationReservoir(List<System.Int16> modules) {
			InitDictionary(modules);
		}

		/// <summary>
		/// Ersetze ein vorhandenes Produkt mit anderen Inhalt 
		/// </summary>
		/// <param name="smartProduct"></param>
		/// <param name="dbKey"></param>
		internal override void Update(SmartProduct smartProduct, DBKey dbKey) {
			if (smartProduct != null) {
				// The stored instance is changed in place, so references to it held elsewhere see
				// the new content; the key's module must be registered or the dictionary indexer
				// throws.
				SideUpStation data = GetSmartProduct(dbKey, true);
				SideUpStation update = smartProduct as SideUpStation;
				data.Update(update);
				data.DeleteMeFlag = ((SideUpStation)smartProduct).DeleteMeFlag;
				if (testNachUpdate) {
					Util.TestNachUpdate(data, smartProduct);
				}
			}
		}

		public List<SideUpStation> GetSmartProducts(System.Int16 moduleNr) {
			List<SideUpStation> retList = new List<SideUpStation>();
			retList.AddRange(GetSmartProducts<SideUpStation>(moduleNr));
			return retList;
		}

		public SideUpStation GetSmartProduct(DBKey dBKey, bool logError = true) {
			if (DBUtilities.IsNullOrEmpty(dBKey)) {
				return null;
			}

			foreach (SmartProduct prod in myListDictionary[dBKey.ModuleNr]) {
				if (prod.DBKey.Equals(dBKey)) {
					return prod as SideUpStation;
				}
			}
			if (logError) {
				LogWriter.Instance.Log(MessageType.ERROR, "SideUpStation mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
				System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
				LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
			}
			return null;
		}
	}
}
