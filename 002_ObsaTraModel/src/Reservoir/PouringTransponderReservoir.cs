/*
 * Holds PouringTransponder records in one list under module 0 of SmartReservoir. GetSmartProducts
 * copies all of them into a new typed list, and GetSmartProduct searches that copy by key. Update
 * uses the lookup to locate the stored transponder and copies the incoming one's values, drink
 * article and delete flag into it, keeping the stored instance.
 */
using ObsaTra.Model.Data;
using System.Diagnostics;


namespace ObsaTra.Model.Reservoir
{
    [Serializable()]
    public class PouringTransponderReservoir : SmartReservoir
    {

        public PouringTransponderReservoir() : base()
        {
            List<short> m = new List<short>();
            m.Add(0);
            base.InitDictionary(m);
        }

        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct != null)
            {

                PouringTransponder original = GetSmartProduct(dbKey, true);

                PouringTransponder other = smartProduct as PouringTransponder;

                original.Update(other);
                // The drink article is set through its setter after the general Update, so the
                // stored transponder ends with the incoming transponder's DrinkArticle.
                original.SetDrinkArticle(other.DrinkArticle);
                original.DeleteMeFlag = other.DeleteMeFlag;

                if (testNachUpdate)
                {
                    Util.TestNachUpdate(original, smartProduct);
                }
            }
        }

        public List<PouringTransponder> GetSmartProducts()
        {
            List<PouringTransponder> result = new List<PouringTransponder>();
            result.AddRange(base.GetSmartProducts<PouringTransponder>(false));
            return result;
        }

        public PouringTransponder? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }
            foreach (PouringTransponder item in GetSmartProducts())
            {
                if (item.DBKey.Equals(dBKey))
                {
                    return item;
                }
            }

            if (logError)
            {
                // When logError is false, a miss returns null without any log entry.
                LogWriter.Instance.Log(MessageType.ERROR, "PouringTransponder mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

    }
}
