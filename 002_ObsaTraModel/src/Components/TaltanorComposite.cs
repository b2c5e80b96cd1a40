/*
 * Groups the modules that form one composite and tracks whether the composite's configuration or
 * device-side data has changed since the last sync. The composite reads its Version from the
 * shared TaltanorNetworkModule, using the addresses of its MASTER module, or of an ALONE module if
 * there is no MASTER. Change detection works on "id:hash" strings: id 0 is kept in
 * HashValueMaster, and every other id is kept on the module with that ModuleId. CheckHasValesEqual
 * compares an incoming list against this baseline and, on a mismatch, raises ObsatraChanged.
 * SetSyncron clears both change flags, and after an upload it opens a one-minute window in which
 * incoming hashes become the new baseline instead of being compared.
 */
using System;
using System.Collections.Generic;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;
using Renci.SshNet;
using ObsaTra.DataManager;

namespace ObsaTra.Model.Components
{
    /// <summary>
    /// Serializable, so the modules and the reference to the network module are serialized along
    /// with the flags and hashes.
    /// </summary>
    [Serializable]
    public class TaltanorComposite
    {
        /// <summary>
        /// Shared registry of discovered modules, kept as given by the constructor; it is read for
        /// version lookup and online checks, never modified here.
        /// </summary>
        private readonly TaltanorNetworkModule networkSSAs;

        /// <summary>
        /// When true, the next comparison first stores the incoming hashes as the baseline, so they
        /// compare equal. SetHashValues clears it.
        /// </summary>
        public bool RefreshHashValues { get; set; }
        public String Version { get; set; }
        public bool ObsatraChanged { get; private set; }
        public DateTime ConfigChangedDate { get; private set; }
        public DateTime ObsatraChangedDate { get; private set; }
        /// <summary>
        /// Until this time, IsHasValesEqual forces RefreshHashValues on, so incoming hashes are
        /// adopted rather than reported as a change.
        /// </summary>
        public DateTime ObsatraChangedDelayDate { get; private set; }

        public bool ConfigChanged { get; private set; }
        public bool ConfigSaved { get; set; }  
      
        /// <summary>
        /// Hash of the id 0 entry. While it is empty, any id 0 entry compares as unequal.
        /// </summary>
        private String HashValueMaster { get; set; }

        /// <summary>
        /// GetModules returns this list itself, not a copy, so callers share it with AddModule and
        /// Clear.
        /// </summary>
        private List<TaltanorModule> Modules { get; set; }


        public TaltanorComposite(TaltanorNetworkModule networkTaltanorModule)
        {            
           Modules       = new List<TaltanorModule>();
           networkSSAs   = networkTaltanorModule;
           HashValueMaster         = "";
           // Placeholder shown until InitIpAddress or IsOnline finds a matching network module.
           Version       = "??.?.?";
           // Starts true, so the first hash list received becomes the baseline and is not reported
           // as a change.
           RefreshHashValues = true;
        }


        internal void AddModule(TaltanorModule taltanorModule)
        {
            Modules.Add(taltanorModule);
        }

        public List<TaltanorModule> GetModules()
        {
            return Modules;
        }

        internal void Clear()
        {
            Modules.Clear();
        }

        /// <summary>
        /// Collects up to three addresses from the MASTER module, or else from ALONE modules, and
        /// copies Version from the first network module that holds any of them. Only non-empty
        /// fields overwrite the collected values, so with two ALONE modules an IpAddress2 set on
        /// the first survives when the second has none. The scan stops at the first MASTER. If no
        /// network module matches, Version keeps its previous value.
        /// </summary>
        public void InitIpAddress()
        {           
            String networkIPAddress  = String.Empty;
            String networkIPAddress2 = String.Empty;
            String networkIPAddress3 = String.Empty;
            foreach (TaltanorModule module in Modules)
            {
                if (module.NetworkState == TaltanorCompositeNetworkState.ALONE)
                {
                    if (!String.IsNullOrEmpty(module.IpAddress))
                    {
                        networkIPAddress = module.IpAddress;
                    }
                    if (!String.IsNullOrEmpty(module.IpAddress2))
                    {
                        networkIPAddress2 = module.IpAddress2;
                    }
                    if (!String.IsNullOrEmpty(module.IpAddress3))
                    {
                        networkIPAddress3 = module.IpAddress3;
                    }
                }
                if (module.NetworkState == TaltanorCompositeNetworkState.MASTER)
                {
                    if (!String.IsNullOrEmpty(module.IpAddress))
                    {
                        networkIPAddress = module.IpAddress;
                    }
                    if (!String.IsNullOrEmpty(module.IpAddress2))
                    {
                        networkIPAddress2 = module.IpAddress2;
                    }
                    if (!String.IsNullOrEmpty(module.IpAddress3))
                    {
                        networkIPAddress3 = module.IpAddress3;
                    }
                    break;
                }
            }

            // GetModules returns a copy sorted by address, so when several network modules match,
            // the one with the lowest address wins.
            List<TaltanorModule> networkTaltanorModules = networkSSAs.GetModules();
            foreach (TaltanorModule module in networkTaltanorModules)
            {
                // Empty strings are skipped here, so a network module with an empty address field
                // cannot match a composite module that had no address set.
                if (!String.IsNullOrEmpty(networkIPAddress) && (networkIPAddress.Equals(module.IpAddress) || networkIPAddress.Equals(module.IpAddress2) || networkIPAddress.Equals(module.IpAddress3)))
                {
                    Version = module.Version;
                    return;
                }
                if (!String.IsNullOrEmpty(networkIPAddress2) && (networkIPAddress2.Equals(module.IpAddress) || networkIPAddress2.Equals(module.IpAddress2) || networkIPAddress2.Equals(module.IpAddress3)))
                {
                    Version = module.Version;
                    return;
                }
                if (!String.IsNullOrEmpty(networkIPAddress3) && (networkIPAddress3.Equals(module.IpAddress) || networkIPAddress3.Equals(module.IpAddress2) || networkIPAddress3.Equals(module.IpAddress3)))
                {
                    Version = module.Version;
                    return;
                }
            }
        }

        /// <summary>
        /// Same selection rule as InitIpAddress: the first MASTER wins, otherwise the last ALONE
        /// module in list order, otherwise null.
        /// </summary>
        internal TaltanorModule GetMasterOrAloneModule()
        {
            TaltanorModule configurationMasterOrAlone = null; 
            foreach (TaltanorModule taltanorModule  in Modules)
            {
                if (taltanorModule.NetworkState == TaltanorCompositeNetworkState.ALONE)
                {
                    configurationMasterOrAlone = taltanorModule;
                }
                if (taltanorModule.NetworkState == TaltanorCompositeNetworkState.MASTER)
                {
                    configurationMasterOrAlone = taltanorModule;
                    break;
                }
            }
            return configurationMasterOrAlone;
        }

        /// <summary>
        /// Null addresses become empty so Equals can be called on them. An empty address then
        /// matches only module fields that hold an empty string, not null ones. Returns the first
        /// module in list order that matches any of the three addresses.
        /// </summary>
        private TaltanorModule SearchModule(List<TaltanorModule> actModules, String Ip1, String Ip2, String Ip3)
        {
            if (Ip1 == null)
            {
                Ip1 = String.Empty;
            }
            if (Ip2 == null)
            {
                Ip2 = String.Empty;
            }
            if (Ip3 == null)
            {
                Ip3 = String.Empty;
            }

            foreach (TaltanorModule actModule in actModules)
            {
                if (Ip1.Equals(actModule.IpAddress) || Ip1.Equals(actModule.IpAddress2) || Ip1.Equals(actModule.IpAddress3))
                {
                    return actModule;
                }
                if (Ip2.Equals(actModule.IpAddress) || Ip2.Equals(actModule.IpAddress2) || Ip2.Equals(actModule.IpAddress3))
                {
                    return actModule;
                }
                if (Ip3.Equals(actModule.IpAddress) || Ip3.Equals(actModule.IpAddress2) || Ip3.Equals(actModule.IpAddress3))
                {
                    return actModule;
                }
            }
            return null;            
        }

        /// <summary>
        /// Returns the first module with this id, or null.
        /// </summary>
        private TaltanorModule SearchModule(List<TaltanorModule> actModules, Int16 modulNr)
        {           
            foreach (TaltanorModule actModule in actModules)
            {
                if (modulNr.Equals(actModule.ModuleId))
                {
                    return actModule;
                }
            }

            return null;
        }

        /// <summary>
        /// Looks the address up by each network module's preferred address. Version is updated from
        /// any module found, even when that module is not ONLINE.
        /// </summary>
        internal Boolean IsOnline(String ipAddress)
        {
            TaltanorModule networkModule = networkSSAs.GetModuleByIp(ipAddress);
            if (networkModule != null)
            {                                          
                Version = networkModule.Version;                
                return (MuxTaltanorModule.GetNetworkState(networkModule) == TaltanorModuleNetworkState.ONLINE);
            }
            return false;
        }

        /// <summary>
        /// After a download no delay window is set, so the next hash list is adopted once and later
        /// lists are compared.
        /// </summary>
        internal void MarkSyncedAfterDownload()
        {
            SetSyncron(DateTime.Now, false);
        }

        /// <summary>
        /// After an upload the delay window is one minute, during which device hashes are taken as
        /// the new baseline.
        /// </summary>
        internal void MarkSyncedAfterUpload()
        {
            SetSyncron(DateTime.Now, true);
        }

        /// <summary>
        /// Clears both change flags and stamps both dates. Setting RefreshHashValues makes the next
        /// hash list the baseline. For example, when called at time T with setDelay true, every
        /// comparison before T plus one minute adopts the incoming hashes.
        /// </summary>
        internal void SetSyncron(DateTime dateTime, Boolean setDelay = false)
        {
            RefreshHashValues             = true;
            ObsatraChanged            = false;
            ObsatraChangedDate        = dateTime;
            ConfigChanged                 = false;
            ConfigChangedDate             = dateTime;            
            if (setDelay)
            {
                ObsatraChangedDelayDate = dateTime.AddMinutes(1);
            }
            else
            {
                ObsatraChangedDelayDate = dateTime;
            }
        }

        /// <summary>
        /// On a mismatch, it marks the data as changed with the current time and stores the new
        /// hashes, so the same list compares equal next time. ObsatraChanged stays true until
        /// SetSyncron or SetObsatraChanged clears it.
        /// </summary>
        public void CheckHasValesEqual(List<string> hashValues)
        {           
            if (!IsHasValesEqual(hashValues))
            {
                SetObsatraChanged(true, DateTime.Now);
                SetHashValues(hashValues);
            }
        }

        /// <summary>
        /// Example: with the baseline "0:aa" and "3:bb", the input "0:aa" and "3:cc" returns false
        /// at module 3. An entry with an unknown id, or for a module with no stored hash, is
        /// skipped. A non-numeric id makes Convert.ToInt32 throw FormatException.
        /// </summary>
        private bool IsHasValesEqual(List<string> hashValues)
        {            
            // Inside the post-upload window the incoming list is adopted first, so the loop below
            // compares it with itself and finds no change, unless an entry is malformed.
            if (ObsatraChangedDelayDate > DateTime.Now)
            {
                RefreshHashValues = true;
            }
                       
            if (RefreshHashValues)
            {
                SetHashValues(hashValues);
            }

            foreach (string hashValueModul in hashValues)
            {
                // "3:bb" splits into two parts. An entry with no colon or with extra colons, such
                // as "3:b:c", counts as a mismatch.
                string[] hash = hashValueModul.Split(':');
                if (hash.Length != 2)
                {
                    return false;
                }

                Int32 moduleId = Convert.ToInt32(hash[0]);
                String hashValue = hash[1];

                if (moduleId.Equals(0))
                {                    
                    if (String.IsNullOrEmpty(HashValueMaster))
                    {
                        return false;
                    }
                    if (!HashValueMaster.Equals(hashValue))
                    {
                        return false;
                    }                   
                    continue;
                }

                TaltanorModule taltanorModule =  GetTaltanorModule(moduleId);
                if (taltanorModule == null)
                {
                    continue;
                }
                
                if (taltanorModule.HashValueModul == null)
                {
                    continue;
                }

                if (!taltanorModule.HashValueModul.Equals(hashValue))
                {                   
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Stops at the first entry that does not split into exactly two parts, leaving later
        /// entries unapplied, and still clears RefreshHashValues. Hashes for ids with no matching
        /// module are dropped.
        /// </summary>
        internal void SetHashValues(List<string> hashValues)
        {                    
            foreach (string hashValueModul in hashValues)
            {
                string[] hash = hashValueModul.Split(':');
                if (hash.Length != 2)
                {
                    break;
                }

                Int32 moduleId = Convert.ToInt32(hash[0]);
                String hashValue = hash[1];

                if (moduleId.Equals(0))
                {                    
                    HashValueMaster = hashValue;
                    continue;
                }

                TaltanorModule taltanorModule = GetTaltanorModule(moduleId);

                if (taltanorModule != null)
                {
                    taltanorModule.HashValueModul = hashValue;
                }                          
            }
            RefreshHashValues = false;
        }

        /// <summary>
        /// The int id is compared with each module's Int16 ModuleId. Returns the first match, or
        /// null.
        /// </summary>
        public TaltanorModule GetTaltanorModule(Int32 moduleId)
        {           
            foreach (TaltanorModule taltanorModule in Modules)
            {
                if (taltanorModule.ModuleId == moduleId)
                {
                    return taltanorModule;
                }
            }
            return null;
        }

        /// <summary>
        /// Raising the flag clears ConfigSaved and, if a data loader exists, sets its
        /// ConfigurationHashPCChanged. Passing false only updates the flag and date and leaves
        /// ConfigSaved as it is.
        /// </summary>
        internal void SetConfigChanged(Boolean configChanged, DateTime configChangedDate)
        {
            ConfigChanged       = configChanged;
            ConfigChangedDate   = configChangedDate;
            if (ConfigChanged)
            {
                ConfigSaved = false;
                DataLoader dataloader = DataLoaderFactory.Instance.GetDataLoader();
                if (dataloader != null)
                {
                    dataloader.ConfigurationHashPCChanged = true;
                } 
            }
            return;
        }

        /// <summary>
        /// Sets only the flag and its date; the stored hashes and the delay window are untouched.
        /// </summary>
        internal void SetObsatraChanged(Boolean obsatraChanged, DateTime obsatraChangedDate)
        {
            ObsatraChanged     = obsatraChanged;
            ObsatraChangedDate = obsatraChangedDate;
        }
    }
}
