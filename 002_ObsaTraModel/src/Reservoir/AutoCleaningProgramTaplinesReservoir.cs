/*
 * Keeps AutoCleaningProgramTaplines records in the per-module lists of SmartReservoir.
 * GetSmartProducts copies one module's records into a new typed list, and GetSmartProduct finds
 * one by key. Update finds the stored record through GetSmartProduct and copies the incoming
 * record's values and delete flag into it, so the stored instance itself stays in place.
 */
using ObsaTra.Model.Data;
using System.Diagnostics;


namespace ObsaTra.Model.Reservoir
{
    [Serializable()]
    public class AutoCleaningProgramTaplinesReservoir : SmartReservoir
    {

        public AutoCleaningProgramTaplinesReservoir(List<short> modules)
        {
            base.InitDictionary(modules);
        }


        public List<AutoCleaningProgramTaplines> GetSmartProducts(short moduleNr)
        {

            List<AutoCleaningProgramTaplines> result = new List<AutoCleaningProgramTaplines>();
            result.AddRange(base.GetSmartProducts<AutoCleaningProgramTaplines>(moduleNr));
            return result;
        }

        public AutoCleaningProgramTaplines? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                // A key that DBUtilities.IsNullOrEmpty rejects returns null at once, without
                // scanning or logging.
                return null;
            }
            foreach (SmartProduct item in base.myListDictionary[((short)dBKey.ModuleNr)])
            {
                if (item.DBKey.Equals(dBKey))
                {
                    return (item as AutoCleaningProgramTaplines);
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "AutoCleaningProgramTaplines mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct != null)
            {

                AutoCleaningProgramTaplines original = GetSmartProduct(dbKey, true);

                AutoCleaningProgramTaplines other = smartProduct as AutoCleaningProgramTaplines;

                // The delete flag is set after the general Update call, so the incoming record's
                // flag is the one that remains.
                original.Update(other);
                original.DeleteMeFlag = other.DeleteMeFlag;

                if (testNachUpdate)
                {
                    Util.TestNachUpdate(original, smartProduct);
                }
            }
        }
    }
}
