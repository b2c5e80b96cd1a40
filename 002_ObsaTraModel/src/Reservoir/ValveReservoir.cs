/*
 * Holds Valve products per module number, with modules registered from the constructor's list.
 * Besides the per-module list and DBKey lookup, it filters a module's valves by valve type or by
 * bus id and number, considering only valves with a CAN node set. Update overwrites the stored
 * valve in place and then sets its CAN node from the incoming valve.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;

namespace ObsaTra.Model.Reservoir {
	[System.Serializable]
	public class ValveReservoir : SmartReservoir {

		public ValveReservoir(List<System.Int16> modules) {
			InitDictionary(modules);
		}

		public List<Valve> GetSmartProducts(System.Int16 moduleNr) {
			List<Valve> retList = new List<Valve>();
			retList.AddRange(GetSmartProducts<Valve>(moduleNr));
			return retList;
		}

		public Valve GetSmartProduct(DBKey dBKey, bool logError = true) {
			if (DBUtilities.IsNullOrEmpty(dBKey)) {
				return null;
			}

			foreach (SmartProduct prod in myListDictionary[dBKey.ModuleNr]) {
				if (prod.DBKey.Equals(dBKey)) {
					return prod as Valve;
				}
			}
			if (logError) {
				LogWriter.Instance.Log(MessageType.ERROR, "Valve mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
				System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
				LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
			}
			return null;
		}

		public List<Valve> GetSmartProductsOfType(System.Int16 moduleNr, ValveTypeEnum valveTypeEnum) {
			return GetSmartProducts(moduleNr).FindAll(x => x.Type == valveTypeEnum);
		}

		internal List<Valve> GetValvesByBus(System.Int16 moduleNr, int busId, int number) {
			List<Valve> list = new List<Valve>();
			foreach (Valve item in GetSmartProducts(moduleNr)) {
				// Valves without a CanNode are skipped even when BusId and Number match. Example:
				// with valves (bus 1, number 4, node set) and (bus 1, number 4, no node), a call
				// with busId 1 and number 4 returns only the first.
				if (item.CanNode != null && item.BusId == busId && item.Number == number) {
					list.Add(item);
				}
			}
			return list;
		}

		internal Valve GetValveByModulAndBus(System.Int16 moduleNr, int busId, int number) {
			// Returns the first match in module list order, or null when none matches.
			foreach (Valve item in GetSmartProducts(moduleNr)) {
				if (item.ModuleNr == moduleNr && item.CanNode != null && item.BusId == busId && item.Number == number) {
					return item;
				}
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
				Valve data = GetSmartProduct(dbKey);
				Valve update = smartProduct as Valve;
				data.Update(update);
				data.SetCanNode(update.CanNode);
				data.DeleteMeFlag = ((Valve)smartProduct).DeleteMeFlag;
				if (testNachUpdate) {
					Util.TestNachUpdate(data, smartProduct);
				}
			}
		}
	}
}
