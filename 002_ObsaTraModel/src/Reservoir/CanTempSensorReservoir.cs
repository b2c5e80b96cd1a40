/*
 * Holds CanTempSensor entries per module number, with typed lookup, merge-on-update and a bus
 * search; the class is marked obsolete in favour of CanSensor. GetSmartProduct scans one module's
 * list for an equal DBKey. Update merges the incoming sensor into the entry found that way and
 * copies its delete flag.
 */
using System;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Reservoir
{
	[System.Serializable()]
	[Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
	public class CanTempSensorReservoir : SmartReservoir
	{
		public CanTempSensorReservoir(System.Collections.Generic.List<Int16> modules)
		{
			InitDictionary(modules);
		}

		public System.Collections.Generic.List<Data.CanTempSensor> GetSmartProducts(Int16 moduleNr)
		{
			System.Collections.Generic.List<Data.CanTempSensor> liste = new System.Collections.Generic.List<Data.CanTempSensor>();
			liste.AddRange(this.GetSmartProducts<Data.CanTempSensor>(moduleNr));
			return liste;
		}
		public Data.CanTempSensor GetSmartProduct(DBKey dBKey, bool logError = true)
		{
			if(DBUtilities.IsNullOrEmpty(dBKey))
			{ 
				return null;
			}
			// Only the list for dBKey.ModuleNr is searched, and the first equal key wins; `as`
			// yields null if that item is of another type.
			foreach (var item in myListDictionary[dBKey.ModuleNr])
			{
				if (item.DBKey.Equals(dBKey))
				{
					return item as Data.CanTempSensor;
				}
			}
			// With logError false a miss is silent; otherwise the key and a stack trace of the
			// caller are logged as errors.
			if(logError)
			{
				LogWriter.Instance.Log(MessageType.ERROR, "CanTempSensor mit dem Key " + dBKey + " konnte nicht eingelesen werden!");
				var stackTrace = new System.Diagnostics.StackTrace();

                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
			return null;
		}

		override internal void Update(SmartProduct smartProduct, DBKey dbKey)
		{
			if (smartProduct != null)
			{
				Data.CanTempSensor canTempSensor = this.GetSmartProduct(dbKey);
				Data.CanTempSensor smartProduct_Converted = (Data.CanTempSensor)smartProduct;
				canTempSensor.Update(smartProduct_Converted, true);
				canTempSensor.DeleteMeFlag = smartProduct_Converted.DeleteMeFlag;
				if (this.testNachUpdate)
				{
					Util.TestNachUpdate(canTempSensor, smartProduct);
				}
			}
		}

        /// <summary>
        /// This filter checks that a CanNode is set, where CanSensorReservoir checks HasBusAddress,
        /// and then matches BusId and Number. No match gives an empty list.
        /// </summary>
        internal System.Collections.Generic.List<Data.CanTempSensor> GetTempSensorByBus(Int16 moduleNr, Int32 busId, Int32 number)
        {
			System.Collections.Generic.List<Data.CanTempSensor> liste = new System.Collections.Generic.List<Data.CanTempSensor>();
			var tempSensorsForModule = GetSmartProducts(moduleNr);
			foreach (var item in tempSensorsForModule)
			{
				if (item.CanNode != null && item.BusId==busId && item.Number==number) {
					liste.Add(item);
				}
			}

			return liste;
		}
    }
}
