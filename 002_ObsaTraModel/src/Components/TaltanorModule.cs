/*
 * Describes one device found on the network: its addresses, id, version, role, master ids, last
 * known hash and attached slaves. Its fields are filled by name through SetParameter, which also
 * derives NetworkState from ConnectionMode. Members marked JsonProperty have private setters but
 * are still written by ToJson and can be read by Newtonsoft.Json. GetIpAddress chooses the
 * preferred address that identity checks, display text, sorting and lookups in
 * TaltanorNetworkModule all use. TaltanorModuleInfo turns a module into display strings, where the
 * MinValue sentinels for unset ids show as empty.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using ObsaTra.Model.Data;
using Newtonsoft.Json;
using System.ComponentModel;


namespace ObsaTra.Model.Components
{
    /// <summary>
    /// Int16.MinValue for ModuleId and Int32.MinValue for ConfigMaster and DataMaster mean that no
    /// value has been received.
    /// </summary>
    [Serializable]
	public class TaltanorModule : IEquatable<TaltanorModule>
    {        
        /// <summary>
        /// Used as the key by AddChild and as the first criterion in TaltanorNetworkModule lookups.
        /// </summary>
        public string MacAddress { get; set; }
        /// <summary>
        /// Also overwritten by SetParameter("IF0Address").
        /// </summary>
        public string IpAddress { get; set; }
        /// <summary>
        /// Set only through SetParameter("IF0Address"), together with IpAddress.
        /// </summary>
        [JsonProperty]
        public string IF0Address { get; private set; }

        public string IpAddress2 { get; set; }
        public string IpAddress3 { get; set; }
       
        /// <summary>
        /// Null until SetIpValidated is called. When set, it takes priority in GetIpAddress,
        /// DisplayMember and ToString.
        /// </summary>
        [JsonProperty]
        public string IpAddressValidated { get; private set; }
        public string SubMask { get; set; }
        
        /// <summary>
        /// Int16.MinValue means unset. TaltanorModuleInfo shows id 0 as "Lokal".
        /// </summary>
        [JsonProperty]
        public Int16 ModuleId { get; private set; }
       
        /// <summary>
        /// Set through SetVersion, which rewrites the raw version text.
        /// </summary>
        [JsonProperty]
        public string Version { get; private set; }
       
        /// <summary>
        /// Raw text received from the device; SetParameter maps it onto NetworkState.
        /// </summary>
        [JsonProperty]
        public string ConnectionMode { get; private set; }
        /// <summary>
        /// Starts as UNKNOWN. TaltanorNetworkModule.AddModule turns any value other than MASTER or
        /// SLAVE into ALONE.
        /// </summary>
        public TaltanorCompositeNetworkState NetworkState { get; set; }
        /// <summary>
        /// Compared with ModuleId in GetSystemInfo and with master ids in
        /// BuildMasterSlaveHierarchy.
        /// </summary>
        public Int32 ConfigMaster { get; set; }
        public Int32 DataMaster { get; set; }
        public string ModuleName { get; set; }
        /// <summary>
        /// Baseline hash written by TaltanorComposite.SetHashValues. While it is null, the module
        /// is skipped when hashes are compared.
        /// </summary>
        public String HashValueModul { get; set; }

        public string Gateway { get; set; }
        public Boolean ExtIPAcive { get; set; }
        public Boolean IntIPAcive { get; set; }
        public Boolean DHCP { get; set; }
        public String DNS0 { get; set; }
        public String DNS1 { get; set; }
        public String UpdatedAt { get; set; }
        public Boolean AnswerUDP { get; set; }
        public Boolean AnswerTCP { get; set; }
        public Boolean ShowJournal { get; set; }
                          

        /// <summary>
        /// Slaves attached by AddChild, with at most one entry per MacAddress.
        /// </summary>
        public List<TaltanorModule> Childs { get; set; }

        public string DisplayMember
        {
            get
            {
                return (IpAddressValidated != null) ? IpAddressValidated + " " + ModuleName + " [" + Version + "]" : IpAddress + " " + ModuleName + " [" + Version + "]";
            }
        }

        [JsonProperty]
        public string IF1Netmask { get; private set; }

        [JsonProperty]
        public string IF1Address { get; private set; }

        /// <summary>
        /// Includes every public property and the JsonProperty members, and nests Childs
        /// recursively.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// All three constructors set the same defaults, differing only in ModuleId or IpAddress.
        /// Keep them in step when adding fields.
        /// </summary>
        public TaltanorModule()
        {
            IpAddress          = null;
            IpAddress2         = null;
            IpAddress3         = null;
            IpAddressValidated = null;
            ModuleId           = Int16.MinValue;
            NetworkState       = TaltanorCompositeNetworkState.UNKNOWN;
            ConfigMaster       = Int32.MinValue;
            DataMaster         = Int32.MinValue;
            AnswerUDP          = false;
            AnswerTCP          = false;
            ShowJournal        = true;
            Childs             = new List<TaltanorModule>();
        }
        

        /// <summary>
        /// Used when the id is known before any address has been reported.
        /// </summary>
        public TaltanorModule(Int16 moduleId)
        {
            IpAddress          = null;
            IpAddress2         = null;
            IpAddress3         = null;
            IpAddressValidated = null;
            ModuleId           = moduleId;
            NetworkState       = TaltanorCompositeNetworkState.UNKNOWN;
            ConfigMaster       = Int32.MinValue;
            DataMaster         = Int32.MinValue;
            AnswerUDP          = false;
            AnswerTCP          = false;
            ShowJournal        = true;
            Childs             = new List<TaltanorModule>();
        }

        /// <summary>
        /// Used when a device is first known only by its address.
        /// </summary>
        public TaltanorModule(string ipAddress)
        {
            IpAddress  = ipAddress;
            IpAddress2 = null;
            IpAddress3 = null;
            IpAddressValidated = null;
            ModuleId = Int16.MinValue;
            NetworkState   = TaltanorCompositeNetworkState.UNKNOWN;
            ConfigMaster   = Int32.MinValue;
            DataMaster     = Int32.MinValue;
            AnswerUDP      = false;
            AnswerTCP      = false;
            ShowJournal    = true;
            Childs         = new List<TaltanorModule>();
        }             

        /// <summary>
        /// For a MASTER, ConfigMaster is checked before DataMaster. So ModuleId 2 with ConfigMaster
        /// 2 and DataMaster 2 yields "ConfigMaster". UNKNOWN yields "Module".
        /// </summary>
        public String GetSystemInfo()
        {
            String systemInfo = "Module";
            if (NetworkState == TaltanorCompositeNetworkState.ALONE)
            {
                systemInfo = "Standalone";
            }
            if (NetworkState == TaltanorCompositeNetworkState.MASTER)
            {
                if (ConfigMaster == ModuleId)
                {
                    systemInfo = "ConfigMaster";
                }
                else if (DataMaster == ModuleId)
                {
                    systemInfo = "DataMaster";
                }
                else
                {
                    systemInfo = "Master";
                }
            }
            if (NetworkState == TaltanorCompositeNetworkState.SLAVE)
            {
                systemInfo = "Slave";
            }
            return systemInfo;
        }

        public String GetIpAddress()
        {
            if (IpAddressValidated != null)
            {
                return IpAddressValidated;
            }

            if (IpAddress != string.Empty)
            {                
                return IpAddress;
            }

            if (IpAddress2 != string.Empty)
            {
                return IpAddress2;
            }

            if (IpAddress3 !=string.Empty )
            {
                return IpAddress3;
            }
            return string.Empty; 
        }

        /// <summary>
        /// The log compares against the preferred address before the assignment. The value is
        /// stored even when it is null or empty, and a null value makes GetIpAddress fall back to
        /// the raw addresses again.
        /// </summary>
        public void SetIpValidated(String ip)
        {
            if (!String.IsNullOrEmpty(ip))
            {
                if (!ip.Equals(this.GetIpAddress()))
                {
                    LogWriter.Instance.Log(MessageType.INFO, "Das Module hat sich zuerst mit der IP " + this.GetIpAddress() + " gemeldet! Validiert wurde aber die IP:" + ip);
                }
            }

            IpAddressValidated = ip;
        }

        /// <summary>
        /// Uses the same two branches as DisplayMember but lists all three raw addresses.
        /// </summary>
        public override string ToString()
        {
            return (IpAddressValidated != null) ? "IpAddressValidated: " + IpAddressValidated + " " + ModuleName + " [" + Version + ", IP:" + IpAddress + ", IP2:" + IpAddress2 + ", IP3: + " + IpAddress3 + "]" : "IpAddressValidated:  unknown  " + ModuleName + " [" + Version + ", IP:" + IpAddress + ", IP2:" + IpAddress2 + ", IP3: + " + IpAddress3 + "]";
        }

        /// <summary>
        /// Maps NetworkState to localized text; UNKNOWN and any other state give the unknown-mode
        /// text.
        /// </summary>
        public String GetConnectionMode()
        {
            if (NetworkState == TaltanorCompositeNetworkState.ALONE)
            {
                return Ausgabetexte.StandAlone;
            }
            if (NetworkState == TaltanorCompositeNetworkState.MASTER)
            {
                return Ausgabetexte.Master;
            }
            if (NetworkState == TaltanorCompositeNetworkState.SLAVE)
            {
                return Ausgabetexte.Slave;
            }
            return Ausgabetexte.InterconnectionModeUnknown;
        }

        /// <summary>
        /// Names are matched by exact, case-sensitive comparison. "DynIpAddress" and "IpUpload" are
        /// accepted but ignored, which keeps them out of the unknown-property warning. Boolean
        /// values go through Convert.ToBoolean, and any text it rejects sets the flag to false.
        /// </summary>
        internal void SetParameter(String property, String value)
        {
            if (property.Equals("DynIpAddress"))
            {                
            }
            else if (property.Equals("IF0Netmask"))
            {                
                SubMask = value;
            }            
            else if (property.Equals("IF1Netmask"))
            {              
                IF1Netmask = value;
            }
            else if (property.Equals("IF0Gateway"))
            {
                Gateway = value;
            }
            else if (property.Equals("IF0Enabled"))
            {
                try
                {
                    ExtIPAcive = Convert.ToBoolean(value);
                }
                catch (Exception)
                {
                    ExtIPAcive = false;
                }
            }
            else if (property.Equals("IF1Enabled"))
            {
                try
                {
                    IntIPAcive = Convert.ToBoolean(value);
                    
                }
                catch (Exception)
                {
                    IntIPAcive = false;
                }
            }
            else if (property.Equals("IF0Address"))
            {
                // The configured external interface address also becomes the primary IpAddress
                // used by lookups.
                IpAddress = value;
                IF0Address = value;
            }
            else if (property.Equals("IF1Address"))
            {
                IF1Address = value;
            }
            else if (property.Equals("DhcpEnabled"))
            {
                try
                {
                    DHCP = Convert.ToBoolean(value);
                }
                catch (Exception)
                {
                    DHCP = false;
                }
            }           
            else if (property.Equals("DataMaster"))
            {                
                // Int32.MinValue is passed as the fallback, the same unset sentinel the
                // constructors use.
                DataMaster = Util.ToIntOrDefault(value, Int32.MinValue);
            }
            else if (property.Equals("DNS1"))
            {                
                DNS1 = value;
            }
            else if (property.Equals("DNS0"))
            {                
                DNS0 = value;
            }
            else if (property.Equals("UpdatedAt"))
            {               
                UpdatedAt = value;
            }
            else if (property.Equals("ConnectionMode"))
            {                
                // Only "Master", "Slave" and "Standalone" in exact case set a role. Anything else
                // sets UNKNOWN and logs a warning.
                ConnectionMode = value;
                if (ConnectionMode.Equals("Master"))
                {
                    NetworkState = TaltanorCompositeNetworkState.MASTER;
                }
                else if (ConnectionMode.Equals("Slave"))
                {
                    NetworkState = TaltanorCompositeNetworkState.SLAVE;
                }
                else if (ConnectionMode.Equals("Standalone"))
                {
                    NetworkState = TaltanorCompositeNetworkState.ALONE;
                }
                else
                {
                    NetworkState = TaltanorCompositeNetworkState.UNKNOWN;
                    LogWriter.Instance.Log(MessageType.WARNING, "ConnectionMode has to be in [Master, Slave, Standalone] " + property + " " + value );
                }               
            }
            else if (property.Equals("ConfigMaster"))
            {                
                ConfigMaster = Util.ToIntOrDefault(value, Int32.MinValue);
            }           
            else if (property.Equals("IpUpload"))
            {              
            }
            else
            {
                // Unrecognized names only produce a warning; no field changes.
                LogWriter.Instance.Log(MessageType.WARNING, "Unknown Property in TaltanorComposite " + property + " " + value);
            }
        }

        /// <summary>
        /// An existing child with the same MacAddress is removed first, so repeated hierarchy
        /// builds do not duplicate entries. The replacement is appended at the end of the list.
        /// </summary>
        internal void AddChild(TaltanorModule taltanorModule)
        {
            TaltanorModule search = Childs.Find(item => item.MacAddress.Equals(taltanorModule.MacAddress));
            if (search != null)
            {
               Childs.Remove(search);
            }            
            Childs.Add(taltanorModule);
        }
        
        /// <summary>
        /// Identity here means the same preferred address from GetIpAddress, not the same MAC.
        /// </summary>
        public Boolean HasSameIdentity(TaltanorModule other)
        {
            return other != null && HasSameIdentity(other.GetIpAddress());
        }

        /// <summary>
        /// False when this module's preferred address is null.
        /// </summary>
        public Boolean HasSameIdentity(String ipAddress)
        {
            return this.GetIpAddress() != null && this.GetIpAddress().Equals(ipAddress);
        }

        /// <summary>
        /// IntIPAcive, ShowJournal, IF0Address, IF1Address and IF1Netmask are not compared. Childs
        /// is compared with the default comparer for List, which checks reference identity.
        /// DisplayMember is derived from fields already compared.
        /// </summary>
        public bool Equals(TaltanorModule module)
        {
            return module != null &&
                    MacAddress == module.MacAddress &&
                    IpAddress == module.IpAddress &&                    
                    IpAddress2 == module.IpAddress2 &&
                    IpAddress3 == module.IpAddress3 &&
                    IpAddressValidated == module.IpAddressValidated &&
                    SubMask == module.SubMask &&
                    ModuleId == module.ModuleId &&
                    Version == module.Version &&
                    ConnectionMode == module.ConnectionMode &&
                    NetworkState == module.NetworkState &&
                    ConfigMaster == module.ConfigMaster &&
                    DataMaster == module.DataMaster &&
                    ModuleName == module.ModuleName &&
                    HashValueModul == module.HashValueModul &&
                    Gateway == module.Gateway &&
                    ExtIPAcive == module.ExtIPAcive &&
                    DHCP == module.DHCP &&
                    DNS0 == module.DNS0 &&
                    DNS1 == module.DNS1 &&
                    UpdatedAt == module.UpdatedAt &&
                    AnswerUDP == module.AnswerUDP &&
                    AnswerTCP == module.AnswerTCP &&
                    EqualityComparer<List<TaltanorModule>>.Default.Equals(Childs, module.Childs) &&
                    DisplayMember == module.DisplayMember;
        }



        /// <summary>
        /// Example: "2.1.0Testversion" becomes "2.1.0 RC".
        /// </summary>
        public void SetVersion(string version)
        {
            String buildNr = version.Replace("Testversion", " RC");

            Version = buildNr;
        }

        public void SetModuleId(short modulId)
        {
            ModuleId = modulId;
        }

        /// <summary>
        /// A value that is not a TaltanorModule becomes null and compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as TaltanorModule);
        }

        /// <summary>
        /// Combines the same fields as Equals, so equal modules get equal hashes. The
        /// multiplications overflow and wrap in C#'s default unchecked context. Because every field
        /// is mutable, changing a module that is already in a hash-based collection changes its
        /// hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -1926218516;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(MacAddress);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(IpAddress);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(IpAddress2);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(IpAddress3);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(IpAddressValidated);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SubMask);
            hashCode = hashCode * -1521134295 + ModuleId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Version);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ConnectionMode);
            hashCode = hashCode * -1521134295 + NetworkState.GetHashCode();
            hashCode = hashCode * -1521134295 + ConfigMaster.GetHashCode();
            hashCode = hashCode * -1521134295 + DataMaster.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ModuleName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(HashValueModul);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Gateway);
            hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(ExtIPAcive);            
            hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(DHCP);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DNS0);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DNS1);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(UpdatedAt);
            hashCode = hashCode * -1521134295 + AnswerUDP.GetHashCode();
            hashCode = hashCode * -1521134295 + AnswerTCP.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<List<TaltanorModule>>.Default.GetHashCode(Childs);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DisplayMember);
            return hashCode;
        }       
    }

    /// <summary>
    /// Read-only snapshot of one module as display strings. The DisplayName attributes provide
    /// column or row labels to components that read DisplayNameAttribute.
    /// </summary>
    public class TaltanorModuleInfo
    {                   

        public String IpAddress { get; private set; }
        public String ModuleId { get; private set; }
        public String Mode { get; private set; }
        public String ConfigMaster { get; private set; }
        public String DataMaster { get; private set; }
        [DisplayName("Serialnumber")]
        public String SerialNumber { get; private set; }
        [DisplayName("CAN Termination")]
        public String Terminiert { get; private set; }
        [DisplayName("DHCP Active")]
        public String DHCPActive { get; private set; }
        [DisplayName("Gateway")]
        public String Gateway { get; private set; }
        [DisplayName("Ext. IP Active")]
        public String ExterneIpActive { get; private set; }
        [DisplayName("Ext. IP")]
        public String ExtterneIP { get; private set; }
        [DisplayName("Ext. Netmask")]
        public String ExterneNetmask { get; private set; }
        [DisplayName("Int. IP Activ")]
        public String InterneIpActiv { get; private set; }
        [DisplayName("Int. IP")]
        public String InterneIp { get; private set; }
        [DisplayName("Int. Netmask")]
        public String InterneNetmask { get; private set; }

        /// <summary>
        /// Built once from a module plus a serial number supplied by the caller. Later changes to
        /// the module are not reflected.
        /// </summary>
        public TaltanorModuleInfo(TaltanorModule taltanorModule, String serialNumber)
        {
            SetModuleId(taltanorModule);

            IpAddress        = taltanorModule.IpAddress;
            Mode             = taltanorModule.ConnectionMode;

            SetConfigMaster(taltanorModule);
            SetDataMaster(taltanorModule);
            SetTerminate(taltanorModule);
            SetDhcpActive(taltanorModule);
            SetExtIpActive(taltanorModule); ;
            ExtterneIP       = taltanorModule.IF0Address;
            Gateway          = taltanorModule.Gateway;
            ExterneNetmask   = taltanorModule.SubMask;
            // InterneIpActiv holds the address only for the moment; SetIntIpActive below replaces
            // it with Yes or No, so it has to run after this line.
            InterneIpActiv   = InterneIp = taltanorModule.IF1Address;
            InterneNetmask   = taltanorModule.IF1Netmask;
            SetIntIpActive(taltanorModule);
            SerialNumber     = serialNumber;
        }

        private void SetDhcpActive(TaltanorModule taltanorModule)
        {
            DHCPActive = (taltanorModule.DHCP) ? Ausgabetexte.Yes : Ausgabetexte.No;
        }
        private void SetExtIpActive(TaltanorModule taltanorModule)
        {
            ExterneIpActive = (taltanorModule.ExtIPAcive) ? Ausgabetexte.Yes : Ausgabetexte.No;
        }
        private void SetIntIpActive(TaltanorModule taltanorModule)
        {
            InterneIpActiv = (taltanorModule.IntIPAcive) ? Ausgabetexte.Yes : Ausgabetexte.No;
        }

        /// <summary>
        /// Reads CanTermination from the module stored in the data loader under the same ModuleId,
        /// and shows "?" when no stored module exists.
        /// </summary>
        private void SetTerminate(TaltanorModule taltanorModule)
        {
            Model.Data.Module taltanorModulStored = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetModuleCtl().GetModule(taltanorModule.ModuleId);
            if (taltanorModulStored != null)
            {
                Terminiert = (taltanorModulStored.CanTermination) ? Ausgabetexte.Yes : Ausgabetexte.No;
            }
            else
            {
                Terminiert = "?";
            }
        }

        /// <summary>
        /// Int32.MinValue marks an unset master and is shown as an empty string.
        /// </summary>
        private void SetDataMaster(TaltanorModule taltanorModule)
        {
            if (taltanorModule.DataMaster != Int32.MinValue)
            {
                DataMaster = taltanorModule.DataMaster.ToString();
            }
            else
            {
                DataMaster = "";
            }
        }

        /// <summary>
        /// Same sentinel rule as SetDataMaster.
        /// </summary>
        private void SetConfigMaster( TaltanorModule taltanorModule)
        {
            if (taltanorModule.ConfigMaster != Int32.MinValue)
            {
                ConfigMaster = taltanorModule.ConfigMaster.ToString();
            }
            else
            {
                ConfigMaster = "";
            }
        }

        /// <summary>
        /// Example: Int16.MinValue gives "", 0 gives "Lokal", and 5 gives "5".
        /// </summary>
        private void SetModuleId(TaltanorModule taltanorModule)
        {           
            if (taltanorModule.ModuleId == Int16.MinValue)
            {
                ModuleId = "";
            }
            else if (taltanorModule.ModuleId == 0)
            {
                ModuleId = "Lokal";
            }
            else
            {
                ModuleId = taltanorModule.ModuleId.ToString();
            }
        }
    }
}
