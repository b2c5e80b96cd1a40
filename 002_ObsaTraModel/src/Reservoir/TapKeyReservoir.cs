/*
 * Holds TapKey products per module number, with the modules fixed by the list given to the
 * constructor. Lookups by DBKey look only in the list of the key's module. Update copies the
 * incoming TapKey onto the stored one, also passing its Key and StartKey through their setters.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;

namespace ObsaTra.Model.Reservoir {
	[System.Serializable]
	public class TapKeyReservoir : SmartReservoir {

		public TapKeyReservoir(List<System.Int16> modules) {
			InitDictionary(modules);
		}

		public List<TapKey> GetSmartProducts(System.Int16 moduleNr) {
			List<TapKey> retList = new List<TapKey>();
			retList.AddRange(GetSmartProducts<TapKey>(moduleNr));
			return retList;
		}

		public TapKey GetSmartProduct(DBKey dBKey, bool logError = true) {
			if (DBUtilities.IsNullOrEmpty(dBKey)) {
				return null;
			}

			// dBKey.ModuleNr must be a registered module; an unknown number makes the dictionary
			// indexer throw rather than return null.
			foreach (SmartProduct prod in myListDictionary[dBKey.ModuleNr]) {
				if (prod.DBKey.Equals(dBKey)) {
					// If the matching entry is not a TapKey, the as cast gives null and nothing is
					// logged.
					return prod as TapKey;
				}
			}
			if (logError) {
				LogWriter.Instance.Log(MessageType.ERROR, "TapKey mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
				System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
				LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
			}
			return null;
		}
		/// <summary>
		/// Ersetze ein vorhandenes Produkt mit anderen Inhalt 
		/// </summary>
		/// <param name="smartProduct"></param>
		/// <param name="dbKey"></param>
		internal override void Update(SmartProduct smartProduct, DBKey dbKey) {
			if (smartProduct != null) {
				TapKey data = GetSmartProduct(dbKey);
				TapKey update = smartProduct as TapKey;
				data.Update(update);
				data.SetKey(update.Key);
				data.SetStartKey(update.StartKey);
				data.DeleteMeFlag = ((TapKey)smartProduct).DeleteMeFlag;
				if (testNachUpdate) {
					Util.TestNachUpdate(data, smartProduct);
				}
			}
		}
	}
}
