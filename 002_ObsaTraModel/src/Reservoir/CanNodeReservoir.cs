/*
 * Holds CanNode entries per module number and offers typed lookup, a display/non-display split and
 * a lookup with fallback. Every single lookup goes through GetSmartProduct(DBKey, bool), which
 * scans the module's list for an equal key. Update uses it to find the resident node before
 * merging the incoming one.
 */
using ObsaTra.Model.Data;

using System;
using System.Linq;

namespace ObsaTra.Model.Reservoir
{
	[System.Serializable()]
	public class CanNodeReservoir : SmartReservoir
	{
		public CanNodeReservoir(System.Collections.Generic.List<Int16> modules)
		{
			InitDictionary(modules);
		}

		override internal void Update(SmartProduct smartProduct, DBKey dbKey)
		{
			if (smartProduct != null)
			{
				Data.CanNode canNode = this.GetSmartProduct(dbKey);
				Data.CanNode smartProduct_Converted = (Data.CanNode)smartProduct;
				canNode.Update(smartProduct_Converted, true);
				// LockDisplayLock and DeleteMeFlag are copied after Update, so the resident node
				// takes them from the incoming one.
				canNode.LockDisplayLock = smartProduct_Converted.LockDisplayLock;
				canNode.DeleteMeFlag = smartProduct_Converted.DeleteMeFlag;
				if (this.testNachUpdate)
				{
					Util.TestNachUpdate(canNode, smartProduct);
				}
			}
		}

		public System.Collections.Generic.List<Data.CanNode> GetSmartProducts(Int16 moduleNr)
		{
			System.Collections.Generic.List<Data.CanNode> liste = new System.Collections.Generic.List<Data.CanNode>();
			liste.AddRange(this.GetSmartProducts<Data.CanNode>(moduleNr));
			return liste;
		}

		/// <summary>
		/// true keeps only nodes of type DISPLAY_MODULE and false keeps all others, so the two
		/// calls together return every node of the module.
		/// </summary>
		public System.Collections.Generic.List<Data.CanNode> GetSmartProducts(Int16 moduleNr, bool displays)
		{
			if (displays)
			{
				return GetSmartProducts(moduleNr).Where(x => x.Type == CanNodeTypeEnum.DISPLAY_MODULE).ToList();
			}
			else
			{
				return GetSmartProducts(moduleNr).Where(x => x.Type != CanNodeTypeEnum.DISPLAY_MODULE).ToList();
			}
		}

		public Data.CanNode GetSmartProduct(DBKey dBKey, bool logError = true)
		{
			// Only Key1 is checked for emptiness here, and a module missing from the dictionary
			// returns null without logging. dBKey itself must not be null, since Key1 is read
			// directly.
			if (dBKey.Key1.IsEmpty || !myListDictionary.ContainsKey(dBKey.ModuleNr))
			{ 
				return null;
			}
			foreach (var item in myListDictionary[dBKey.ModuleNr])
			{
				if (item.DBKey.Equals(dBKey))
				{
					return item as Data.CanNode;
				}
			}
			if (logError)
			{
				LogWriter.Instance.Log(MessageType.ERROR, "CanNode mit dem Key " + dBKey + " konnte nicht eingelesen werden!");
                var stackTrace = new System.Diagnostics.StackTrace();

                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
			return null;
		}
        /// <summary>
        /// A miss still logs an error, because the lookup runs with logError true, before fallback
        /// is returned.
        /// </summary>
        public Data.CanNode GetSmartProduct(DBKey dBKey, Data.CanNode fallback)
        {
            CanNode canNode = GetSmartProduct(dBKey);
            if (canNode != null)
            {
                return canNode;
			}
			else
			{
                return fallback;
            }
        }
    }
}
