/*
 * Keeps TapPool products grouped by module number, with the set of modules fixed at construction.
 * The typed list for a module is a copy built by the base class, and a lookup by DBKey scans only
 * that key's module list. Update overwrites the stored pool in place and then sets its billable
 * key, lock display lock and drink article from the incoming pool.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;

namespace ObsaTra.Model.Reservoir {
	[System.Serializable]
	public class TapPoolReservoir : SmartReservoir {

		public TapPoolReservoir(List<System.Int16> modules) {
			InitDictionary(modules);
		}

		public List<TapPool> GetSmartProducts(System.Int16 moduleNr) {
			List<TapPool> retList = new List<TapPool>();
			// Returns a new list on each call, so adding to or removing from it leaves the stored
			// module list unchanged.
			retList.AddRange(GetSmartProducts<TapPool>(moduleNr));
			return retList;
		}

		public TapPool GetSmartProduct(DBKey dBKey, bool logError = true) {
			if (DBUtilities.IsNullOrEmpty(dBKey)) {
				return null;
			}

			foreach (SmartProduct prod in myListDictionary[dBKey.ModuleNr]) {
				if (prod.DBKey.Equals(dBKey)) {
					return prod as TapPool;
				}
			}
			if (logError) {
				LogWriter.Instance.Log(MessageType.ERROR, "TapPool mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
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
				TapPool data = GetSmartProduct(dbKey, true);
				TapPool update = smartProduct as TapPool;
				data.Update(update);
				data.SetBillableKey(update.BillableKey);
				data.SetLockDisplayLock(update.LockDisplayLock);
				data.SetDrinkArticle(update.DrinkArticle);

				// DeleteMeFlag is copied after the setters, so the stored pool takes the incoming
				// pool's deletion mark.
				data.DeleteMeFlag = ((TapPool)smartProduct).DeleteMeFlag;
				if (testNachUpdate) {
					Util.TestNachUpdate(data, smartProduct);
				}
			}
		}
	}
}
