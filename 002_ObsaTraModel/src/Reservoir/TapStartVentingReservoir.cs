/*
 * Stores TapStartVenting products per module number, with modules registered from the list passed
 * to the constructor. Update finds the stored object by DBKey, overwrites its content in place and
 * sets its empty indicator, venting valve and water flushing valve from the incoming object, then
 * runs the post-update test while testNachUpdate is set. GetSmartProduct looks only in the list of
 * the key's module and returns null on a null or empty key.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;

namespace ObsaTra.Model.Reservoir {
	[System.Serializable]
	public class TapStartVentingReservoir : SmartReservoir {

		public TapStartVentingReservoir(List<System.Int16> modules) {
			InitDictionary(modules);
		}
		/// <summary>
		/// Ersetze ein vorhandenes Produkt mit anderen Inhalt 
		/// </summary>
		/// <param name="smartProduct"></param>
		/// <param name="dbKey"></param>
		internal override void Update(SmartProduct smartProduct, DBKey dbKey) {
			if (smartProduct != null) {
				TapStartVenting data = GetSmartProduct(dbKey, true);
				TapStartVenting update = smartProduct as TapStartVenting;
				data.Update(update);
				data.SetEmptyIndicator(update.EmptyIndicator);
				data.SetVentingValve(update.VentingValve);
				data.SetWaterFlushingValve(update.WaterFlushingValve);
				data.DeleteMeFlag = ((TapStartVenting)smartProduct).DeleteMeFlag;
				if (testNachUpdate) {
					Util.TestNachUpdate(data, smartProduct);
				}
			}
		}

		public List<TapStartVenting> GetSmartProducts(System.Int16 moduleNr) {
			List<TapStartVenting> retList = new List<TapStartVenting>();
			retList.AddRange(GetSmartProducts<TapStartVenting>(moduleNr));
			return retList;
		}

		public TapStartVenting GetSmartProduct(DBKey dBKey, bool logError = true) {
			if (DBUtilities.IsNullOrEmpty(dBKey)) {
				return null;
			}

			// Only the key's own module list is searched, so a key whose ModuleNr is not
			// registered makes the dictionary indexer throw.
			foreach (SmartProduct prod in myListDictionary[dBKey.ModuleNr]) {
				if (prod.DBKey.Equals(dBKey)) {
					return prod as TapStartVenting;
				}
			}
			if (logError) {
				LogWriter.Instance.Log(MessageType.ERROR, "TapStartVenting mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
				System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
				LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
			}
			return null;
		}
	}
}
