/*
 * Stores TapLayout products in per-module lists registered from the constructor argument.
 * GetSmartProduct searches the key's module list for an equal DBKey and, unlike most sibling
 * reservoirs, logs only the message without a stack trace when nothing matches. Update overwrites
 * the stored layout in place and then passes the empty indicator, flow counter, tap pool and valve
 * of the incoming layout to their setters.
 */
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Reservoir {
	[System.Serializable]
	public class TapLayoutReservoir : SmartReservoir {

		public TapLayoutReservoir(List<System.Int16> modules) {
			InitDictionary(modules);
		}

		public List<TapLayout> GetSmartProducts(System.Int16 moduleNr) {
			List<TapLayout> retList = new List<TapLayout>();
			retList.AddRange(GetSmartProducts<TapLayout>(moduleNr));
			return retList;
		}

		public TapLayout GetSmartProduct(DBKey dBKey, bool logError = true) {
			if (DBUtilities.IsNullOrEmpty(dBKey)) {
				return null;
			}

			foreach (SmartProduct prod in myListDictionary[dBKey.ModuleNr]) {
				if (prod.DBKey.Equals(dBKey)) {
					return prod as TapLayout;
				}
			}
			if (logError) {
				LogWriter.Instance.Log(MessageType.ERROR, "TapLayout mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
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
				// The stored instance keeps its identity, so any object holding a reference to it
				// sees the new values.
				TapLayout data = GetSmartProduct(dbKey, true);
				TapLayout update = smartProduct as TapLayout;
				data.Update(update);
				data.SetEmptyIndicator(update.EmptyIndicator);
				data.SetFlowCounter(update.FlowCounter);
				data.SetTapPool(update.TapPool);
				data.SetValve(update.Valve);
				data.DeleteMeFlag = ((TapLayout)smartProduct).DeleteMeFlag;
				if (testNachUpdate) {
					Util.TestNachUpdate(data, smartProduct);
				}
			}
		}
	}
}
