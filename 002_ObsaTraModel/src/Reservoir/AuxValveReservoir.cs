/*
 * Holds AuxValve records by module number within SmartReservoir and supports listing per module,
 * lookup by key and in-place update. Besides the general values and the delete flag, Update also
 * carries over the incoming valve's AuxiliaryValve and ControllingValve through their setters.
 */
using ObsaTra.Model.Data;
using System.Diagnostics;


namespace ObsaTra.Model.Reservoir
{
    [Serializable()]
    public class AuxValveReservoir : SmartReservoir
    {

        public AuxValveReservoir(List<short> modules)
        {
            base.InitDictionary(modules);
        }


        public List<AuxValve> GetSmartProducts(short moduleNr)
        {

            List<AuxValve> result = new List<AuxValve>();
            result.AddRange(base.GetSmartProducts<AuxValve>(moduleNr));
            return result;
        }

        public AuxValve? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }
            // The linear scan runs over the stored list of the key's module and stops at the first
            // item whose DBKey equals the given key.
            foreach (SmartProduct item in base.myListDictionary[((short)dBKey.ModuleNr)])
            {
                if (item.DBKey.Equals(dBKey))
                {
                    return (item as AuxValve);
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "AuxValve mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct != null)
            {

                AuxValve original = GetSmartProduct(dbKey, true);

                AuxValve other = smartProduct as AuxValve;

                original.Update(other);
                // The two linked valves are set explicitly after the general Update, so their
                // final values come from the incoming valve.
                original.SetAuxiliaryValve(other.AuxiliaryValve);
                original.SetControllingValve(other.ControllingValve);
                original.DeleteMeFlag = other.DeleteMeFlag;

                if (testNachUpdate)
                {
                    Util.TestNachUpdate(original, smartProduct);
                }
            }
        }
    }
}
