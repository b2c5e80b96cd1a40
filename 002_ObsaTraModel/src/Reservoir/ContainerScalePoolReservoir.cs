/*
 * Holds ContainerScalePool entries per module number with typed lookup and merge-on-update.
 * GetSmartProduct scans one module's list for an equal DBKey. Update reaches the resident pool
 * that way and merges the incoming one into it.
 */
using ObsaTra.Model.Data;

using System;

namespace ObsaTra.Model.Reservoir
{
	[System.Serializable()]
	public class ContainerScalePoolReservoir : SmartReservoir
	{
		public ContainerScalePoolReservoir(System.Collections.Generic.List<Int16> modules)
		{
			InitDictionary(modules);
		}

		public System.Collections.Generic.List<Data.ContainerScalePool> GetSmartProducts(Int16 moduleNr)
		{
			// Copies the base's typed result into a fresh list that belongs to the caller.
			System.Collections.Generic.List<Data.ContainerScalePool> liste = new System.Collections.Generic.List<Data.ContainerScalePool>();
			liste.AddRange(this.GetSmartProducts<Data.ContainerScalePool>(moduleNr));
			return liste;
		}
		public Data.ContainerScalePool GetSmartProduct(DBKey dBKey, bool logError = true)
		{
			if(DBUtilities.IsNullOrEmpty(dBKey))
			{ 
				return null;
			}
			// The first item with an equal key wins; `as` returns null if it is not a
			// ContainerScalePool.
			foreach (var item in myListDictionary[dBKey.ModuleNr])
			{
				if (item.DBKey.Equals(dBKey))
				{
					return item as Data.ContainerScalePool;
				}
			}
			if(logError)
			{
				LogWriter.Instance.Log(MessageType.ERROR, "ContainerScalePool mit dem Key " + dBKey + " konnte nicht eingelesen werden!");
				var stackTrace = new System.Diagnostics.StackTrace();

                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
			return null;
		}

		override internal void Update(SmartProduct smartProduct, DBKey dbKey)
		{
			if (smartProduct != null)
			{
				Data.ContainerScalePool containerScalePool = this.GetSmartProduct(dbKey);
				Data.ContainerScalePool smartProduct_Converted = (Data.ContainerScalePool)smartProduct;
				containerScalePool.Update(smartProduct_Converted);
				// The billable key and drink article links are set from the incoming pool after
				// Update, followed by the delete flag.
				containerScalePool.SetBillableKey(smartProduct_Converted.BillableKey);
				containerScalePool.SetDrinkArticle(smartProduct_Converted.DrinkArticle);
				containerScalePool.DeleteMeFlag = smartProduct_Converted.DeleteMeFlag;
				// The test hook runs only when the testNachUpdate flag is set, after all fields
				// have been copied.
				if (this.testNachUpdate)
				{
					Util.TestNachUpdate(containerScalePool, smartProduct);
				}
			}
		}

	}
}
