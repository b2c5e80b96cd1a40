/*
 * Holds CodeCapDevice entries per module number with typed lookup and merge-on-update.
 * GetSmartProduct scans one module's list for an equal DBKey. Update reaches the resident device
 * that way, merges the incoming one and then relinks its related objects.
 */
using ObsaTra.Model.Data;

using System;

namespace ObsaTra.Model.Reservoir
{
	[System.Serializable()]
	public class CodeCapDeviceReservoir : SmartReservoir
	{
		public CodeCapDeviceReservoir(System.Collections.Generic.List<Int16> modules)
		{
			InitDictionary(modules);
		}

		public System.Collections.Generic.List<Data.CodeCapDevice> GetSmartProducts(Int16 moduleNr)
		{
			System.Collections.Generic.List<Data.CodeCapDevice> liste = new System.Collections.Generic.List<Data.CodeCapDevice>();
			liste.AddRange(this.GetSmartProducts<Data.CodeCapDevice>(moduleNr));
			return liste;
		}
		public Data.CodeCapDevice GetSmartProduct(DBKey dBKey, bool logError = true)
		{
			if(DBUtilities.IsNullOrEmpty(dBKey))
			{ 
				return null;
			}
			foreach (var item in myListDictionary[dBKey.ModuleNr])
			{
				if (item.DBKey.Equals(dBKey))
				{
					return item as Data.CodeCapDevice;
				}
			}
			// A miss is written to the log only when logError is true, together with a stack trace
			// of the caller.
			if(logError)
			{
				LogWriter.Instance.Log(MessageType.ERROR, "CodeCapDevice mit dem Key " + dBKey + " konnte nicht eingelesen werden!");
				var stackTrace = new System.Diagnostics.StackTrace();

                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
			return null;
		}

		override internal void Update(SmartProduct smartProduct, DBKey dbKey)
		{
			if (smartProduct != null)
			{
				// The device must already be held under dbKey; a miss logs the key and yields
				// null.
				Data.CodeCapDevice codeCapDevice = this.GetSmartProduct(dbKey);
				Data.CodeCapDevice smartProduct_Converted = (Data.CodeCapDevice)smartProduct;
				codeCapDevice.Update(smartProduct_Converted);
				// The lock display lock, scanner and valve links are set from the incoming device
				// after Update, and then the delete flag.
				codeCapDevice.SetLockDisplayLock(smartProduct_Converted.LockDisplayLock);
				codeCapDevice.SetScanner(smartProduct_Converted.Scanner);
				codeCapDevice.SetValve(smartProduct_Converted.Valve);
				codeCapDevice.DeleteMeFlag = smartProduct_Converted.DeleteMeFlag;
				if (this.testNachUpdate)
				{
					Util.TestNachUpdate(codeCapDevice, smartProduct);
				}
			}
		}
	}
}
