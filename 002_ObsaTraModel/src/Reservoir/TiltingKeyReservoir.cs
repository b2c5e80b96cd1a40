/*
 * Holds TiltingKey products in lists keyed by module number, set up from the constructor's module
 * list. Reads return a per-module typed copy or find one product by DBKey within the key's module,
 * logging the key and a stack trace when logError is set and nothing matches. Update replaces the
 * stored key's content through its own Update method and copies DeleteMeFlag.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;

namespace ObsaTra.Model.Reservoir {
	[System.Serializable]
	public class TiltingKeyReservoir : SmartReservoir {

		public TiltingKeyReservoir(List<System.Int16> modules) {
			InitDictionary(modules);
		}
		/// <summary>
		/// Ersetze ein vorhandenes Produkt mit anderen Inhalt 
		/// </summary>
		/// <param name="smartProduct"></param>
		/// <param name="dbKey"></param>
		internal override void Update(SmartProduct smartProduct, DBKey dbKey) {
			if (smartProduct != null) {
				TiltingKey data = GetSmartProduct(dbKey, true);
				TiltingKey update = smartProduct as TiltingKey;
				data.Update(smartProduct as TiltingKey);
				data.DeleteMeFlag = ((TiltingKey)smartProduct).DeleteMeFlag;
				if (testNachUpdate) {
					Util.TestNachUpdate(data, smartProduct);
				}
			}
		}

		public List<TiltingKey> GetSmartProducts(System.Int16 moduleNr) {
			List<TiltingKey> retList = new List<TiltingKey>();
			retList.AddRange(GetSmartProducts<TiltingKey>(moduleNr));
			return retList;
		}

		public TiltingKey GetSmartProduct(DBKey dBKey, bool logError = true) {
			if (DBUtilities.IsNullOrEmpty(dBKey)) {
				return null;
			}

			// The first entry with an equal DBKey wins; if it is not a TiltingKey the result is
			// null with no log entry.
			foreach (SmartProduct prod in myListDictionary[dBKey.ModuleNr]) {
				if (prod.DBKey.Equals(dBKey)) {
					return prod as TiltingKey;
				}
			}
			if (logError) {
				LogWriter.Instance.Log(MessageType.ERROR, "TiltingKeys mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
				System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
				LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
			}
			return null;
		}
	}
}
