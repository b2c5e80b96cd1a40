/*
 * Keeps a registry of discovered modules, with every access to the list made under myLock.
 * AddModule rejects a module that shares a MAC or any address with one already registered, and
 * normalizes its role. GetModules hands out a sorted copy, and BuildMasterSlaveHierarchy uses that
 * copy to attach slaves to their masters. Lookups by MAC or by preferred address return the shared
 * module objects, not copies.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Linq;

namespace ObsaTra.Model.Components
{
	public class TaltanorNetworkModule
    {
        /// <summary>
        /// Read or changed only while myLock is held. Copies handed out still reference the same
        /// module objects.
        /// </summary>
        private readonly List<TaltanorModule> myObsaTras;
        /// <summary>
        /// Monitor locks are re-entrant, which lets AddModule call SearchModule while holding this
        /// lock.
        /// </summary>
        private readonly object myLock = new object();

        public Boolean StillSearching { get;  internal set; }
            
        public TaltanorNetworkModule()
        {
            myObsaTras			= new List<TaltanorModule>();
        }

        /// <summary>
        /// A null module is ignored. A module that answered UDP but has no MAC is logged and still
        /// added. If a match already exists, the new module is discarded and the existing entry
        /// keeps its data. A role other than MASTER or SLAVE becomes ALONE.
        /// </summary>
        public void AddModule(TaltanorModule module)
        {
            if (module == null)
            {
                return;
            }

            if (module.AnswerUDP && string.IsNullOrEmpty(module.MacAddress))
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Im Netztwerk gibt es Geräte ohne MAC Adresse?. Das kann nicht sein!" );
            }
            
            lock (myLock)
            {
                TaltanorModule found = this.SearchModule(module);          
                if (found != null)
                {               
                    return;
                }

                if (module.NetworkState != TaltanorCompositeNetworkState.MASTER && module.NetworkState != TaltanorCompositeNetworkState.SLAVE)
                {
                    module.NetworkState = TaltanorCompositeNetworkState.ALONE;
                }

                myObsaTras.Add(module);
            }
        }                   

        /// <summary>
        /// For each registered item, the MAC is checked first, then each of the module's four
        /// address fields against the item's four. Null fields are skipped, while an empty string
        /// can match another empty string. Returns the first matching item in list order.
        /// </summary>
        public TaltanorModule SearchModule(TaltanorModule module)
        {
            lock (myLock)
            {
                foreach (TaltanorModule item in myObsaTras)
                {
                    if (module.MacAddress != null && item.MacAddress != null && module.MacAddress.Equals(item.MacAddress))
                    {
                        return item;
                    }

                    if (module.IpAddress != null)
                    {
                        if (module.IpAddress.Equals(item.IpAddress) || module.IpAddress.Equals(item.IpAddress2) || module.IpAddress.Equals(item.IpAddress3) || module.IpAddress.Equals(item.IpAddressValidated))
                        {
                            return item;
                        }
                    }
                    if (module.IpAddress2 != null)
                    {
                        if (module.IpAddress2.Equals(item.IpAddress) || module.IpAddress2.Equals(item.IpAddress2) || module.IpAddress2.Equals(item.IpAddress3) || module.IpAddress2.Equals(item.IpAddressValidated))
                        {
                            return item;
                        }
                    }

                    if (module.IpAddress3 != null)
                    {
                        if (module.IpAddress3.Equals(item.IpAddress) || module.IpAddress3.Equals(item.IpAddress2) || module.IpAddress3.Equals(item.IpAddress3) || module.IpAddress3.Equals(item.IpAddressValidated))
                        {
                            return item;
                        }
                    }

                    if (module.IpAddressValidated != null)
                    {
                        if (module.IpAddressValidated.Equals(item.IpAddress) || module.IpAddressValidated.Equals(item.IpAddress2) || module.IpAddressValidated.Equals(item.IpAddress3) || module.IpAddressValidated.Equals(item.IpAddressValidated))
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matches by MAC only. Null entries in the list are logged and skipped.
        /// </summary>
        public TaltanorModule GetModuleByMacAddress(TaltanorModule module)
        {
            if (string.IsNullOrEmpty(module.MacAddress))
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Im Netztwerk gibt es Geräte ohne MAC Adresse?. Das kann nicht sein!");
                return null;
            }

            lock (myLock)
            {
                foreach (TaltanorModule item in myObsaTras)
                {
                    if (item == null)
                    {
                        LogWriter.Instance.Log(MessageType.INFO, "GetModuleByMacAddress(TaltanorModule module) --> item == null");
                        continue;
                    }
                
                    if (module.MacAddress != null && item.MacAddress != null && module.MacAddress.Equals(item.MacAddress))
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        public void ClearModule()
        {
            lock (myLock)
            {
                myObsaTras.Clear();
            }
        }

        /// <summary>
        /// If the snapshot is empty, it is retaken up to three more times with no pause in between.
        /// After three retakes the loop sees attemps equal to max and returns the unsorted, empty
        /// copy. Otherwise sorting is tried until attemps reaches 3, and the exception is rethrown
        /// on the last try. Example: empty on the first read and filled on the second gives attemps
        /// 1, so two sort tries remain.
        /// </summary>
        public List<TaltanorModule> GetModules()
        {
            int max    = 3;
            int attemps = 0;
            List<TaltanorModule> copy;
            lock (myLock)
            {
                copy = new List<TaltanorModule>(myObsaTras);
            }
            while(copy.Count == 0)
            {
                lock (myLock)
                {
                    copy = new List<TaltanorModule>(myObsaTras);
                }
                attemps++;
                if (attemps >= max)
                {
                    break;
                }
            }
            while (attemps < max)
            {               
                try
                {
                    copy.Sort(CompareByIpAddress);                
                    return copy;
                }
                catch (Exception)
                {
                    attemps++;
                    if (attemps >= max)
                    {
                        throw;                        
                    }
                }     
                
            }
            return copy;
        }

        public static int CompareByIpAddress(TaltanorModule x, TaltanorModule y)
        {
            string sx = x.GetIpAddress();
            string sy = y.GetIpAddress();

            bool isSxNullOrWhite = string.IsNullOrWhiteSpace(sx);
            bool isSyNullOrWhite = string.IsNullOrWhiteSpace(sy);

            if (isSxNullOrWhite && isSyNullOrWhite)
                return 0;
            if (isSxNullOrWhite)
                return 1;
            if (isSyNullOrWhite)
                return -1;

            bool isIpX = IPAddress.TryParse(sx, out var ipX);
            bool isIpY = IPAddress.TryParse(sy, out var ipY);

            if (!isIpX && !isIpY)
                return string.CompareOrdinal(sx, sy);
            if (!isIpX)
                return 1;
            if (!isIpY)
                return -1;

            byte[] xBytes = ipX.GetAddressBytes();
            byte[] yBytes = ipY.GetAddressBytes();

            if (xBytes.Length != yBytes.Length)
                return xBytes.Length.CompareTo(yBytes.Length);

            for (int i = 0; i < xBytes.Length; i++)
            {
                int cmp = xBytes[i].CompareTo(yBytes[i]);
                if (cmp != 0)
                    return cmp;
            }

            return 0;
        }

        /// <summary>
        /// Attaches every SLAVE whose ConfigMaster or DataMaster equals a MASTER's ModuleId, so one
        /// slave can sit under two masters. Childs is not cleared first. AddChild's MAC replacement
        /// prevents duplicates, but a slave that no longer points to this master stays in the list.
        /// The children are modified outside the lock, on objects shared with the registry.
        /// </summary>
        public void BuildMasterSlaveHierarchy()
        {
            List<TaltanorModule> taltanorModules = GetModules();

            foreach (TaltanorModule taltanorModuleMaster in taltanorModules.Where(x => x.NetworkState == TaltanorCompositeNetworkState.MASTER))
            {
                foreach (TaltanorModule taltanorModuleSlave in taltanorModules.Where(x => x.NetworkState == TaltanorCompositeNetworkState.SLAVE))
                {
                    if (!taltanorModuleSlave.ConfigMaster.Equals(taltanorModuleMaster.ModuleId) && !taltanorModuleSlave.DataMaster.Equals(taltanorModuleMaster.ModuleId))
                    {
                        continue;
                    }

                    taltanorModuleMaster.AddChild(taltanorModuleSlave);
                }
            }
        }
      
        /// <summary>
        /// Compares only each module's preferred address from GetIpAddress. So a module with a
        /// validated address is not found by its raw IpAddress when the two differ. Null or empty
        /// input returns null.
        /// </summary>
        public TaltanorModule GetModuleByIp(String ip)
        {
            if (String.IsNullOrEmpty(ip))
            {
                return null;
            }
           
            lock (myLock)
            {
                foreach (TaltanorModule module in myObsaTras)
                {
                    if (ip.Equals(module.GetIpAddress()))
                    {
                       return module;
                    }
                }
            }

            return null;
        }
    }    
}
