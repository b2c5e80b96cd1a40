/*
 * Reads and writes named settings held as string entries in a KeyValueStoreReservoir, with a
 * KeyValueStoreFactory behind it. Each getter builds a DBKey from a fixed name, sometimes with a
 * module number inserted, and returns a fallback when no entry exists. The fallback differs by
 * method: a placeholder string, Ausgabetexte.Unknown, a computed default, 0 or null. Each setter
 * reuses the existing entry or creates a new KeyValueStore under the same name, sets its Value and
 * persists it through Alter, which this class sends to AlterByIndex. The constructor must have set
 * the reservoir before any getter runs, because GetReservoir reads it back from the base class.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System;
using System.Security.Cryptography;
using ObsaTra.Model.PWA;

namespace ObsaTra.Model.DataCtl
{
    public class KeyValueStoreCtl : SmartProductCtl
    {
        /// <summary>
        /// Both serial-number getters return this when no entry exists for the requested module.
        /// </summary>
        internal const String UnknownSerialNumber = "????";

        public KeyValueStoreCtl(KeyValueStoreFactory smartFactory, KeyValueStoreReservoir smartReservoir)
            : base()
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        /// <summary>
        /// The cast uses "as", so a reservoir of another type yields null instead of throwing.
        /// </summary>
        internal KeyValueStoreReservoir GetReservoir()
        {
            return smartReservoir as KeyValueStoreReservoir;
        }
		
		/// <summary>
		/// A value written by SetVersionMajor comes back readable: major 7 is stored as "7.x.x" and
		/// returned as "7.0.0". A missing entry gives "?.?.?.?".
		/// </summary>
		internal String GetVersion()
        {
            KeyValueStore keyValueStore = GetReservoir().GetSmartProduct(new DBKey("obsaTraVersion"), true);
            if(keyValueStore != null)
                return keyValueStore.Value.Replace("x.x", "0.0");
            else
                return "?.?.?.?";
        }

        /// <summary>
        /// Both out values are filled before the comparison, so callers get the two major numbers
        /// even when they match. Both strings go through the same DBUtilities.GetSystemVersion
        /// call.
        /// </summary>
        internal bool HasVersionMismatch(string deviceVersion, out int dbMajor, out int deviceMajor)
        {
            dbMajor = DBUtilities.GetSystemVersion(GetVersion());
            deviceMajor = DBUtilities.GetSystemVersion(deviceVersion);
            return (dbMajor != deviceMajor);
        }

        /// <summary>
        /// Updates an existing "obsaTraVersion" entry only and returns false if there is none. The
        /// whole stored version is replaced, so any minor parts are lost.
        /// </summary>
        internal bool SetVersionMajor(int major)
        {
            KeyValueStore version = GetReservoir().GetSmartProduct(new DBKey("obsaTraVersion"), true);
            if (version == null) 
                return false;

            version.Value = major + ".x.x";

            Alter(version); //change on db
            return true;
        }

        internal String GetSerialNumber(short modulNr)
        {
            // The key comes from the template, so module 3 gives "SSA:3:serial".
            KeyValueStore serialNumber = GetReservoir().GetSmartProduct(new DBKey("SSA:??:serial".Replace("??", modulNr.ToString())), false);
            if (serialNumber != null)
            {
                return serialNumber.Value;
            }
            else
                return UnknownSerialNumber;
        }

        internal String GetSerialNumberMaster()
        {
            // Same template as GetSerialNumber, with "master" in place of a module number:
            // "SSA:master:serial".
            KeyValueStore serialNumber = GetReservoir().GetSmartProduct(new DBKey("SSA:??:serial".Replace("??", "master")), false);
            if (serialNumber != null)
            {
                return serialNumber.Value;
            }
            else
                return UnknownSerialNumber;
        }

        internal String GetEpromValue(Int16 moduleNr, String epromKey)
        {
            // Module 2 with key "k" gives "Eeprom:2:k". A missing entry returns
            // Ausgabetexte.Unknown, not UnknownSerialNumber.
            KeyValueStore getEpromValue = GetReservoir().GetSmartProduct(new DBKey("Eeprom:" + moduleNr + ":" + epromKey), true);
            if (getEpromValue != null)
            {
                return getEpromValue.Value;
            }

            return Ausgabetexte.Unknown;
        }

        /// <summary>
        /// Reading has a side effect. With no "RC-Version" entry, a default is written through
        /// SetRcVersion, so later calls take the parse branch. The default is 54 when the data
        /// loader reports major version 52 and 0 otherwise.
        /// </summary>
        internal int GetRcVersion()
        {
            KeyValueStore keyValueStore = GetReservoir().GetSmartProduct(new DBKey("RC-Version"), false);
            if (keyValueStore == null)
            {
                if (ObsaTra.DataManager.DataLoaderFactory.Instance.GetDataLoader().GetMajorVersion() == 52)
                {
                    SetRcVersion(54);
                    return 54;
                }
                else
                {
                    SetRcVersion(0);
                    return 0;
                }
            }
            else
            {
                // A non-numeric value is logged and reported as 0 but left in place, so the error
                // is logged again on every call.
                try
                {
                    return Convert.ToInt32(keyValueStore.Value);
                }
                catch (Exception)
                {
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "KeyValueStoreCtl.GetRcVersion(): " + keyValueStore.Value + " kann nicht in ein Integer umgewandelt werden.");
                    return 0;
                }
            }
        }

        /// <summary>
        /// Persists the RC version as a decimal string, either on the existing entry or on a new
        /// one named "RC-Version".
        /// </summary>
        private void SetRcVersion(int rcVersion)
        {
            KeyValueStore keyValueStore = GetReservoir().GetSmartProduct(new DBKey("RC-Version"), false);
            if (keyValueStore != null)
            {
                keyValueStore.Value = rcVersion.ToString();
            }
            else
            {
                keyValueStore = new KeyValueStore("RC-Version");
                keyValueStore.Value = rcVersion.ToString();
            }
            this.Alter(keyValueStore);//send data to db and reiniziate dataloader
        }

		internal void SetCompositeIp(String ipAddress)
        {
        }

        /// <summary>
        /// Uses the same update-or-create pattern as SetRcVersion, under the key
        /// "taltanorSettings_DbState".
        /// </summary>
        internal void SetTaltanorDBSate(int state)
        {
            KeyValueStore keyValueStore = GetReservoir().GetSmartProduct(new DBKey("taltanorSettings_DbState"), false);
            if (keyValueStore != null)
            {
                keyValueStore.Value = state.ToString();
            }
            else
            {
                keyValueStore = new KeyValueStore("taltanorSettings_DbState");
                keyValueStore.Value = state.ToString();
            }
            this.Alter(keyValueStore);//send data to db and reiniziate dataloader
        }

        /// <summary>
        /// Returns 0 both for a missing entry and for an unparsable one. Unlike GetRcVersion, it
        /// writes no default.
        /// </summary>
        internal int GetTaltanorDBSate()
        {
            try
            {
                KeyValueStore keyValueStore = GetReservoir().GetSmartProduct(new DBKey("taltanorSettings_DbState"), false);
                if (keyValueStore != null)
                    return Convert.ToInt32(keyValueStore.Value);

            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, e.Message);
            }
            return 0;
        }

		internal String GetSsaWebApp()
        {
			KeyValueStore ssaWebAppValue = GetReservoir().GetSmartProduct(new DBKey("ssa_web_app"), false);
			if (ssaWebAppValue != null)
				return ssaWebAppValue.Value;
			// The PwaUtils fallback is returned without being stored, so it is recomputed on every
			// call until SetSsaWebApp writes an entry.
			return PwaUtils.GetPwaId("");
        }

        internal void SetSsaWebApp(String ssaWebApp)
        {
			KeyValueStore ssaWebAppValue = GetReservoir().GetSmartProduct(new DBKey("ssa_web_app"), false);
			if (ssaWebAppValue != null)
            {
				ssaWebAppValue.Value = ssaWebApp;
            }
            else
            {
				ssaWebAppValue = new KeyValueStore("ssa_web_app");
				ssaWebAppValue.Value = ssaWebApp;
            }
			Alter(ssaWebAppValue);//send data to db and reiniziate dataloader
        }

		/// <summary>
		/// Returns null when "SSA:&lt;module&gt;:device-id" is missing, so callers have to check
		/// for null.
		/// </summary>
		internal String GetWebAppDeviceId(Int16 moduleNr)
        {
			//PWADeviceId
            KeyValueStore webAppDeviceId = GetReservoir().GetSmartProduct(new DBKey("SSA:" + moduleNr + ":device-id"), false);
			if (webAppDeviceId != null)
                return webAppDeviceId.Value;
            return null;
        }

        // Standard Pur Functions -----------------------------------------------------------------
        internal override bool Alter(SmartProduct smartProduct)
        {
            // Every write in this class, including the setters above, goes through AlterByIndex.
            return AlterByIndex(smartProduct);
        }

        /// <summary>
        /// Like GetWebAppDeviceId, returns null when the "SSA:&lt;module&gt;:videoMode" entry is
        /// absent.
        /// </summary>
        internal String GetVidioMode(Int16 moduleNr)
        {
            KeyValueStore videoMode = GetReservoir().GetSmartProduct(new DBKey("SSA:"+moduleNr+":videoMode"), false);
            if (videoMode != null)
                return videoMode.Value;
            return null;
        }
		
		/// <summary>
		/// Logs a warning and then hands removal to the factory; this method itself does not change
		/// the reservoir.
		/// </summary>
		internal void RemoveModule(DataManager.ObsaTraModule obsaTraModule)
        {
            LogWriter.Instance.Log(MessageType.WARNING, "Das Modul mit der Nummer " + obsaTraModule.Number + " wird aus KeyValueStore entfernt!");
            (smartFactory as KeyValueStoreFactory).RemoveModule(obsaTraModule);
        }
    }
}
