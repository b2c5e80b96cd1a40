/*
 * Stores CanSensor entries per module number with typed lookup, merge-on-update and a search by
 * bus address. GetSmartProduct scans one module's list for an equal DBKey. Update merges an
 * incoming sensor into the entry found that way, and GetTempSensorByBus filters the module's typed
 * list.
 */
using ObsaTra.Model.Data;

using System;

namespace ObsaTra.Model.Reservoir
{
	[System.Serializable()]
	public class CanSensorReservoir : SmartReservoir
	{
		public CanSensorReservoir(System.Collections.Generic.List<Int16> modules)
		{
			InitDictionary(modules);
		}

		public System.Collections.Generic.List<Data.CanSensor> GetSmartProducts(Int16 moduleNr)
		{
			System.Collections.Generic.List<Data.CanSensor> liste = new System.Collections.Generic.List<Data.CanSensor>();
			liste.AddRange(this.GetSmartProducts<Data.CanSensor>(moduleNr));
			return liste;
		}
		public Data.CanSensor GetSmartProduct(DBKey dBKey, bool logError = true)
		{
			// An empty key returns null silently, without the error log below.
			if (DBUtilities.IsNullOrEmpty(dBKey))
			{
				return null;
			}
			foreach (var item in myListDictionary[dBKey.ModuleNr])
			{
				if (item.DBKey.Equals(dBKey))
				{
					return item as Data.CanSensor;
				}
			}
			if (logError)
			{
				LogWriter.Instance.Log(MessageType.ERROR, "CanSensor mit dem Key " + dBKey + " konnte nicht eingelesen werden!");
				var stackTrace = new System.Diagnostics.StackTrace();

				LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
			}
			return null;
		}

		override internal void Update(SmartProduct smartProduct, DBKey dbKey)
		{
			if (smartProduct != null)
			{
				// The sensor must already be held under dbKey; otherwise the lookup logs an error
				// and returns null.
				Data.CanSensor canSensor = this.GetSmartProduct(dbKey);
				Data.CanSensor smartProduct_Converted = (Data.CanSensor)smartProduct;
				canSensor.Update(smartProduct_Converted, true);
				canSensor.DeleteMeFlag = smartProduct_Converted.DeleteMeFlag;
				if (this.testNachUpdate)
				{
					Util.TestNachUpdate(canSensor, smartProduct);
				}
			}
		}

        /// <summary>
        /// Keeps sensors that have a bus address and match both busId and number. Several matches
        /// are all returned; none gives an empty list.
        /// </summary>
        internal System.Collections.Generic.List<Data.CanSensor> GetTempSensorByBus(Int16 moduleNr, Int32 busId, Int32 number)
        {
			System.Collections.Generic.List<Data.CanSensor> liste = new System.Collections.Generic.List<Data.CanSensor>();
			var tempSensorsForModule = GetSmartProducts(moduleNr);

			foreach (var item in tempSensorsForModule)
			{
				if (item.HasBusAddress && item.BusId == busId && item.Number == number)
				{
					liste.Add(item);
				}
			}

			return liste;
		}
    }
}
