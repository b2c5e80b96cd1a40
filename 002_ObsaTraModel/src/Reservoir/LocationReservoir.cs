/*
 * Keeps Location records in one list registered under module 0 of SmartReservoir. Listing, lookup
 * by key and in-place update work as in the other single-list reservoirs: the lookup scans a new
 * copy of all records, and Update writes the incoming values into the record found.
 */
using ObsaTra.Model.Data;
using System.Diagnostics;


namespace ObsaTra.Model.Reservoir
{
    [Serializable()]
    public class LocationReservoir : SmartReservoir
    {

        public LocationReservoir() : base()
        {
            List<short> m = new List<short>();
            m.Add(0);
            base.InitDictionary(m);
        }

        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct != null)
            {

                Location original = GetSmartProduct(dbKey, true);

                Location other = smartProduct as Location;

                original.Update(other);
                original.DeleteMeFlag = other.DeleteMeFlag;

                if (testNachUpdate)
                {
                    Util.TestNachUpdate(original, smartProduct);
                }
            }
        }

        public List<Location> GetSmartProducts()
        {
            List<Location> result = new List<Location>();
            // The argument false goes to the base GetSmartProducts<Location>; the overload taking
            // a module number is not used here.
            result.AddRange(base.GetSmartProducts<Location>(false));
            return result;
        }

        public Location? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }
            foreach (Location item in GetSmartProducts())
            {
                if (item.DBKey.Equals(dBKey))
                {
                    // Returns the stored instance itself, so changes made by the caller affect the
                    // reservoir's record.
                    return item;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "Location mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }
    }
}
