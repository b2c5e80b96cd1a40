/*
 * Holds Cash entries per module number with typed lookup and merge-on-update. Update finds the
 * resident entry through GetSmartProduct and merges the incoming one into it, so the entry has to
 * be present already.
 */
using ObsaTra.Model.Data;

using System;

namespace ObsaTra.Model.Reservoir
{
	[System.Serializable()]
	public class CashReservoir : SmartReservoir
	{
		public CashReservoir(System.Collections.Generic.List<Int16> modules)
		{
			InitDictionary(modules);
		}

		public System.Collections.Generic.List<Data.Cash> GetSmartProducts(Int16 moduleNr)
		{
			// Copies the base's typed result into a new list owned by the caller.
			System.Collections.Generic.List<Data.Cash> liste = new System.Collections.Generic.List<Data.Cash>();
			liste.AddRange(this.GetSmartProducts<Data.Cash>(moduleNr));
			return liste;
		}
		public Data.Cash GetSmartProduct(DBKey dBKey, bool logError = true)
		{
			if(DBUtilities.IsNullOrEmpty(dBKey))
			{ 
				return null;
			}
			foreach (var item in myListDictionary[dBKey.ModuleNr])
			{
				if (item.DBKey.Equals(dBKey))
				{
					return item as Data.Cash;
				}
			}
			// A miss logs the key and a stack trace only when logError is true.
			if(logError)
			{
				LogWriter.Instance.Log(MessageType.ERROR, "Cash mit dem Key " + dBKey + " konnte nicht eingelesen werden!");
				var stackTrace = new System.Diagnostics.StackTrace();

                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
			return null;
		}

		override internal void Update(SmartProduct smartProduct, DBKey dbKey)
		{
			if (smartProduct != null)
			{
				Data.Cash cash = this.GetSmartProduct(dbKey);
				Data.Cash smartProduct_Converted = (Data.Cash)smartProduct;
				cash.Update(smartProduct_Converted);
				// The network and serial interface links are set after Update, so the resident
				// cash follows the incoming product's links as well as its delete flag.
				cash.SetNetworkInterface(smartProduct_Converted.NetworkInterface);
				cash.SetSerialInterface(smartProduct_Converted.SerialInterface);
				cash.DeleteMeFlag = smartProduct_Converted.DeleteMeFlag;
				if (this.testNachUpdate)
				{
					Util.TestNachUpdate(cash, smartProduct);
				}
			}
		}
	}
}
