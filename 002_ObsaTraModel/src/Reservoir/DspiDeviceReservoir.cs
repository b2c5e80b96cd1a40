using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{
    /// <summary>
    /// Store of DspiDevice entries, one list per module.
    /// </summary>
    [Serializable]
    public class DspiDeviceReservoir : SmartReservoir
    {
        public DspiDeviceReservoir(List<short> modules)
        {
            InitDictionary(modules);
        }

        /// <summary>
        /// Returns a List of <see cref="DspiDevice"/> of a Module or an empty List if <param name="moduleNr"/> doesn't exists
        /// </summary>
        public List<DspiDevice> GetSmartProducts(short moduleNr)
        {
            List<DspiDevice> dspiDevices = new List<DspiDevice>();
            dspiDevices.AddRange(base.GetSmartProducts<DspiDevice>(moduleNr));

            return dspiDevices;
        }

        /// <summary>
        /// Returns a SmartProduct of a Module or null if <param name="dBKey"/> doesn't exists
        /// </summary>
        /// <param name="dBKey">The key-object that identifies the SmartProduct in the List-Dictionary</param>
        public DspiDevice GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }

            // Throws if the module number was not registered in the constructor.
            List<SmartProduct> dspiDeviceList = myListDictionary[dBKey.ModuleNr];
            foreach (SmartProduct sp in dspiDeviceList)
            {
                if (sp.DBKey.Equals(dBKey))
                {
                    // Returns null if the matching entry is not a DspiDevice.
                    return sp as DspiDevice;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "DspiDevice mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        /// <summary>
        /// Overwrites the stored entry in place; a null source is ignored.
        /// </summary>
        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (null == smartProduct)
            {
                return;
            }
            // Throws if no entry has this key, because the result is not null-checked.
            DspiDevice target = GetSmartProduct(dbKey);
            DspiDevice source = smartProduct as DspiDevice;

            target.Update(source);

            // The delete flag is copied after the general update.
            target.DeleteMeFlag = source.DeleteMeFlag;

            if (testNachUpdate)
            {
                Util.TestNachUpdate(target, smartProduct);
            }

        }
    }
}
