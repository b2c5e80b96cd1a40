/*
 * Keeps CanNodeObject entries per module number. They can be found by a full DBKey or by the node,
 * object index and sub-index they are keyed on. Update fetches the resident entry by key, merges
 * the incoming object into it and then copies the delete flag.
 */
using ObsaTra.Model.Data;

using System;

namespace ObsaTra.Model.Reservoir
{
	[System.Serializable()]
	public class CanNodeObjectReservoir : SmartReservoir
	{
		public CanNodeObjectReservoir(System.Collections.Generic.List<Int16> modules)
		{
			InitDictionary(modules);
		}

		override internal void Update(SmartProduct smartProduct, DBKey dbKey)
		{
			if (smartProduct != null)
			{
				// The entry for dbKey must already exist; a miss logs an error and yields null.
				Data.CanNodeObject canNodeObject = this.GetSmartProduct(dbKey);
				Data.CanNodeObject smartProduct_Converted = (Data.CanNodeObject)smartProduct;
				canNodeObject.Update(smartProduct_Converted);
				canNodeObject.DeleteMeFlag = smartProduct_Converted.DeleteMeFlag;
				if (this.testNachUpdate)
				{
					Util.TestNachUpdate(canNodeObject, smartProduct);
				}
			}
		}

		public System.Collections.Generic.List<Data.CanNodeObject> GetSmartProducts(Int16 moduleNr)
		{
			System.Collections.Generic.List<Data.CanNodeObject> liste = new System.Collections.Generic.List<Data.CanNodeObject>();
			liste.AddRange(this.GetSmartProducts<Data.CanNodeObject>(moduleNr));
			return liste;
		}


		/// <summary>
		/// Builds the key from the node: ModuleNr from canNode, Key1 from canNode.Id, Key2 from the
		/// enum's integer value and Key3 from subIndex. So node Id 4 with sub-index 1 looks up
		/// (module, 4, index, 1). canNode must not be null.
		/// </summary>
		public Data.CanNodeObject GetSmartProduct(ObjectIndexEnum objectIndex, Data.CanNode canNode, int subIndex, bool logError = true)
		{
			DBKey key = new DBKey();
			key.ModuleNr = canNode.ModuleNr;
			key.Key1.KeyInt32 = canNode.Id;
			key.Key2.KeyInt32 = (int)objectIndex;
			key.Key3.KeyInt32 = subIndex;
			return this.GetSmartProduct(key, logError);
			
		}
		public Data.CanNodeObject GetSmartProduct(DBKey dBKey, bool logError = true)
		{
			if (DBUtilities.IsNullOrEmpty(dBKey))
			{
				return null;
			}
			foreach (var item in myListDictionary[dBKey.ModuleNr])
			{
				if (item.DBKey.Equals(dBKey))
				{
					return item as Data.CanNodeObject;
				}
			}
			if (logError)
			{
				LogWriter.Instance.Log(MessageType.ERROR, "CanNodeObject mit dem Key " + dBKey + " konnte nicht eingelesen werden!");
				var stackTrace = new System.Diagnostics.StackTrace();

				LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
			}
			return null;
		}
	}
}
