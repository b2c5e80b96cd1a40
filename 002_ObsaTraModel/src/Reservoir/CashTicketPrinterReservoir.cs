/*
 * Holds CashTicketPrinter entries per module number with typed lookup and merge-on-update.
 * GetSmartProduct scans one module's list for an equal DBKey. Update uses it to reach the resident
 * entry, merges the incoming printer into it and then relinks the related objects.
 */
using ObsaTra.Model.Data;

using System;

namespace ObsaTra.Model.Reservoir
{
	[System.Serializable()]
	public class CashTicketPrinterReservoir : SmartReservoir
	{
		public CashTicketPrinterReservoir(System.Collections.Generic.List<Int16> modules)
		{
			InitDictionary(modules);
		}

		public System.Collections.Generic.List<Data.CashTicketPrinter> GetSmartProducts(Int16 moduleNr)
		{
			System.Collections.Generic.List<Data.CashTicketPrinter> liste = new System.Collections.Generic.List<Data.CashTicketPrinter>();
			liste.AddRange(this.GetSmartProducts<Data.CashTicketPrinter>(moduleNr));
			return liste;
		}
		public Data.CashTicketPrinter GetSmartProduct(DBKey dBKey, bool logError = true)
		{
			// An empty key returns null at once, with no error log.
			if(DBUtilities.IsNullOrEmpty(dBKey))
			{ 
				return null;
			}
			foreach (var item in myListDictionary[dBKey.ModuleNr])
			{
				if (item.DBKey.Equals(dBKey))
				{
					return item as Data.CashTicketPrinter;
				}
			}
			if(logError)
			{
				LogWriter.Instance.Log(MessageType.ERROR, "CashTicketPrinter mit dem Key " + dBKey + " konnte nicht eingelesen werden!");
				var stackTrace = new System.Diagnostics.StackTrace();

                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
			return null;
		}

		override internal void Update(SmartProduct smartProduct, DBKey dbKey)
		{
			if (smartProduct != null)
			{
				// If no entry exists under dbKey, the lookup logs an error and returns null.
				Data.CashTicketPrinter cashTicketPrinter = this.GetSmartProduct(dbKey);
				Data.CashTicketPrinter smartProduct_Converted = (Data.CashTicketPrinter)smartProduct;
				cashTicketPrinter.Update(smartProduct_Converted);
				// The Cash and Printer links are set from the incoming product after Update,
				// followed by the delete flag.
				cashTicketPrinter.SetCash(smartProduct_Converted.Cash);
				cashTicketPrinter.SetPrinter(smartProduct_Converted.Printer);
				cashTicketPrinter.DeleteMeFlag = smartProduct_Converted.DeleteMeFlag;
				if (this.testNachUpdate)
				{
					Util.TestNachUpdate(cashTicketPrinter, smartProduct);
				}
			}
		}
	}
}
