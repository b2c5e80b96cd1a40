/*
 * Stores CanFailureInputs per module number and offers typed lookup, merge-on-update and a search
 * by bus address. GetSmartProduct scans the module's list for an equal DBKey. Update relies on it
 * to find the resident entry and merges the incoming product into it. GetFailureInputByBus filters
 * the module's typed list.
 */
using ObsaTra.Model.Data;

using System;

namespace ObsaTra.Model.Reservoir
{
	[System.Serializable()]
	public class CanFailureInputReservoir : SmartReservoir
	{

		public CanFailureInputReservoir(System.Collections.Generic.List<Int16> modules)
		{
			InitDictionary(modules);
		}

		public System.Collections.Generic.List<Data.CanFailureInputs> GetSmartProducts(Int16 moduleNr)
		{
			System.Collections.Generic.List<Data.CanFailureInputs> liste = new System.Collections.Generic.List<Data.CanFailureInputs>();
			liste.AddRange(this.GetSmartProducts<Data.CanFailureInputs>(moduleNr));
			return liste;
		}
		public Data.CanFailureInputs GetSmartProduct(DBKey dBKey, bool logError = true)
		{
			if (DBUtilities.IsNullOrEmpty(dBKey))
			{
				return null;
			}
			foreach (var item in myListDictionary[dBKey.ModuleNr])
			{
				if (item.DBKey.Equals(dBKey))
				{
					return item as Data.CanFailureInputs;
				}
			}
			// On a miss with logError true, the key and the current stack trace are written as two
			// ERROR entries. It then returns null, as an empty key does.
			if (logError)
			{
				LogWriter.Instance.Log(MessageType.ERROR, "CanFailureInput mit dem Key " + dBKey + " konnte nicht eingelesen werden!");
				var stackTrace = new System.Diagnostics.StackTrace();

				LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
			}
			return null;
		}

		override internal void Update(SmartProduct smartProduct, DBKey dbKey)
		{
			if (smartProduct != null)
			{
				Data.CanFailureInputs canFailureInput = this.GetSmartProduct(dbKey);
				Data.CanFailureInputs smartProduct_Converted = (Data.CanFailureInputs)smartProduct;
				canFailureInput.Update(smartProduct_Converted, true);
				canFailureInput.DeleteMeFlag = smartProduct_Converted.DeleteMeFlag;
				if (this.testNachUpdate)
				{
					Util.TestNachUpdate(canFailureInput, smartProduct);
				}
			}
		}

		/// <summary>
		/// Returns every input of the module that has a bus address and whose BusId and Number both
		/// match. For example, busId 2 and number 7 keep only inputs on bus 2 at number 7; no match
		/// gives an empty list.
		/// </summary>
		internal System.Collections.Generic.List<Data.CanFailureInputs> GetFailureInputByBus(Int16 moduleNr, Int32 busId, Int32 number)
		{
			System.Collections.Generic.List<Data.CanFailureInputs> liste = new System.Collections.Generic.List<Data.CanFailureInputs>();
			var failureInputsForModule = GetSmartProducts(moduleNr);

			foreach (var item in failureInputsForModule)
			{
				if (item.HasBusAddress && item.BusId == busId && item.Number == number) {
					liste.Add(item);
				}
			}

			return liste;
		}



	}
}
