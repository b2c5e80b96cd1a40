/*
 * Keeps SmartImage products in a single list under module number 0, the only module this reservoir
 * registers. Reads go through the base class's cross-module collector, optionally filtered by
 * image type, and DBKey lookups scan that full list. Update finds the stored image by key and
 * overwrites its content in place, keeping the same object.
 */
using ObsaTra.Model.Data;
using System.Linq;

namespace ObsaTra.Model.Reservoir {
	[System.Serializable]
	public class SmartImageReservoir : SmartReservoir {
		public SmartImageReservoir() {
			// Module 0 must exist before Add is called, because Add files each product under its
			// own ModuleNr; an image carrying any other number has no list here.
			System.Collections.Generic.List<System.Int16> list = new System.Collections.Generic.List<System.Int16>() { 0 };
			InitDictionary(list);
		}

		/// <summary>
		/// Ersetze ein vorhandenes Produkt mit anderen Inhalt 
		/// </summary>
		/// <param name="smartProduct"></param>
		/// <param name="dbKey"></param>
		internal override void Update(SmartProduct smartProduct, DBKey dbKey) {
			if (smartProduct != null) {
				SmartImage data = GetSmartProduct(dbKey);
				SmartImage update = smartProduct as SmartImage;
				data.Update(update);
				data.DeleteMeFlag = ((SmartImage)smartProduct).DeleteMeFlag;
				if (testNachUpdate) {
					Util.TestNachUpdate(data, smartProduct);
				}
			}
		}

		public System.Collections.Generic.List<SmartImage> GetSmartProducts(ImageType imageType) {
			System.Collections.Generic.List<SmartImage> retList = new System.Collections.Generic.List<SmartImage>();
			// With only module 0 registered, the base method's log for other module numbers does
			// not fire.
			retList.AddRange(GetSmartProducts<SmartImage>(false).Where(x => x.Type == imageType));
			return retList;
		}
		public System.Collections.Generic.List<SmartImage> GetSmartProducts() {
			System.Collections.Generic.List<SmartImage> retList = new System.Collections.Generic.List<SmartImage>();
			retList.AddRange(GetSmartProducts<SmartImage>(false));
			return retList;
		}

		public SmartImage GetSmartProduct(DBKey dBKey, bool logError = true) {
			if (DBUtilities.IsNullOrEmpty(dBKey)) {
				return null;
			}

			foreach (SmartImage image in GetSmartProducts()) {
				if (image.DBKey.Equals(dBKey)) {
					return image;
				}
			}
			if (logError) {
				LogWriter.Instance.Log(MessageType.ERROR, "smartImageReservoir mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
				System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
				LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
			}
			return null;
		}
	}
}
