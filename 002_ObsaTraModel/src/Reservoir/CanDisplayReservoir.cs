/*
 * Holds CanDisplay entries grouped by module number in the base's myListDictionary and gives typed
 * access to them. A lookup scans one module's list for an equal DBKey. Update finds the resident
 * entry by key and merges an incoming product into it, so the entry must already be present.
 */
using ObsaTra.Model.Data;

using System;

namespace ObsaTra.Model.Reservoir
{
	[System.Serializable()]
	public class CanDisplayReservoir : SmartReservoir
	{
		public CanDisplayReservoir(System.Collections.Generic.List<Int16> modules)
		{
			InitDictionary(modules);
		}

		override internal void Update(SmartProduct smartProduct, DBKey dbKey)
		{
			if (smartProduct != null)
			{
				Data.CanDisplay canDisplay = this.GetSmartProduct(dbKey);
				Data.CanDisplay smartProduct_Converted = (Data.CanDisplay)smartProduct;
				canDisplay.Update(smartProduct_Converted);
				
				// The CAN node link and the delete flag are copied separately after Update, so the
				// resident display takes them from the incoming one.
				canDisplay.SetCanNode(smartProduct_Converted.CanNode);
				canDisplay.DeleteMeFlag = smartProduct_Converted.DeleteMeFlag;
				if (this.testNachUpdate)
				{
					Util.TestNachUpdate(canDisplay, smartProduct);
				}
			}
		}

		public System.Collections.Generic.List<Data.CanDisplay> GetSmartProducts(Int16 moduleNr)
		{
			System.Collections.Generic.List<Data.CanDisplay> liste = new System.Collections.Generic.List<Data.CanDisplay>();
			liste.AddRange(this.GetSmartProducts<Data.CanDisplay>(moduleNr));
			return liste;
		}
		public Data.CanDisplay GetSmartProduct(DBKey dBKey, bool logError = true)
		{
			if(DBUtilities.IsNullOrEmpty(dBKey))
			{ 
				return null;
			}
			// The first item with an equal key wins; `as` yields null if it is not a CanDisplay.
			foreach (var item in myListDictionary[dBKey.ModuleNr])
			{
				if (item.DBKey.Equals(dBKey))
				{
					return item as Data.CanDisplay;
				}
			}
			if(logError)
			{
				LogWriter.Instance.Log(MessageType.ERROR, "CanDisplay mit dem Key " + dBKey + " konnte nicht eingelesen werden!");
				var stackTrace = new System.Diagnostics.StackTrace();

                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
			return null;
		}
	}
}
