/*
 * Stores TiltingStation products per module number, with modules fixed by the list given to the
 * constructor. Update fetches the stored station by DBKey, overwrites it in place through its
 * Update method and takes over DeleteMeFlag, so existing references see the change. Lookups search
 * only the key's module list and log the key and a stack trace on a miss when logError is true.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;

namespace ObsaTra.Model.Reservoir {
	[System.Serializable]
	public class TiltingStationReservoir : SmartReservoir {

		public TiltingStationReservoir(List<System.Int16> modules) {
			InitDictionary(modules);
		}
		/// <summary>
		/// Ersetze ein vorhandenes Produkt mit anderen Inhalt 
		/// </summary>
		/// <param name="smartProduct"></param>
		/// <param name="dbKey"></param>
		internal override void Update(SmartProduct smartProduct, DBKey dbKey) {
			if (smartProduct != null) {
				TiltingStation data = GetSmartProduct(dbKey);
				TiltingStation update = smartProduct as TiltingStation;
				data.Update(smartProduct as TiltingStation);
				data.DeleteMeFlag = ((TiltingStation)smartProduct).DeleteMeFlag;
				if (testNachUpdate) {
					Util.TestNachUpdate(data, smartProduct);
				}
			}
		}

		public List<TiltingStation> GetSmartProducts(System.Int16 moduleNr) {
			// The base method returns an empty list for a module number that was never registered,
			// so this returns an empty list too.
			List<TiltingStation> retList = new List<TiltingStation>();
			retList.AddRange(GetSmartProducts<TiltingStation>(moduleNr));
			return retList;
		}

		public TiltingStation GetSmartProduct(DBKey dBKey, bool logError = true) {
			if (DBUtilities.IsNullOrEmpty(dBKey)) {
				return null;
			}

			foreach (SmartProduct prod in myListDictionary[dBKey.ModuleNr]) {
				if (prod.DBKey.Equals(dBKey)) {
					return prod as TiltingStation;
				}
			}
			if (logError) {
				LogWriter.Instance.Log(MessageType.ERROR, "TiltingStations mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
				System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
				LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
			}
			return null;
		}
	}
}
