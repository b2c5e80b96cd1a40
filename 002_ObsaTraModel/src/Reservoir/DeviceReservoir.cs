using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObsaTra.Model.Reservoir
{

    /// <summary>
    /// Store of devices, one list per module.
    /// </summary>
    [Serializable]
    public class DeviceReservoir : SmartReservoir
    {
        public DeviceReservoir(List<short> modules)
        {
            InitDictionary(modules);
        }

        /// <summary>
        /// Returns a SmartProduct of a Module or null if <param name="dBKey"/> doesn't exists
        /// </summary>
        /// <param name="dBKey">The key-object that identifies the SmartProduct in the List-Dictionary</param>
        public Device GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }
            // Throws if the module number was not registered in the constructor.
            List<SmartProduct> deviceList = myListDictionary[dBKey.ModuleNr];
            foreach (SmartProduct sp in deviceList)
            {
                if (sp.DBKey.Equals(dBKey))
                {
                    // Returns null if the matching entry is not a Device.
                    return sp as Device;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "Device mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        /// <summary>
        /// Returns a List of <see cref="Device"/> of a Module or an empty List if <param name="moduleNr"/> doesn't exists
        /// </summary>
        public List<Device> GetSmartProducts(short moduleNr)
        {
            List<Device> devices = new List<Device>();
            devices.AddRange(base.GetSmartProducts<Device>(moduleNr));

            return devices;
        }

        /// <summary>
        /// Copies the new data onto the stored device so that existing references stay valid.
        /// </summary>
        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (null == smartProduct)
            {
                return;
            }
            // Throws if no device has this key, because the result is not null-checked.
            Device target = GetSmartProduct(dbKey);
            Device source = smartProduct as Device;

            target.Update(source);

            // The lock display lock and serial interface links are copied separately from the
            // general update.
            target.SetLockDisplayLock(source.LockDisplayLock);

            target.SetSerialInterface(source.SerialInterface);

            target.DeleteMeFlag = source.DeleteMeFlag;

            if (testNachUpdate)
            {
                Util.TestNachUpdate(target, smartProduct);
            }

        }
    }
}
