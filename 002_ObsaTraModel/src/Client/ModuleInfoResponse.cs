using Newtonsoft.Json;
using ObsaTra.Model.Components;

namespace ObsaTra.Model.Client
{
    /// <summary>
    /// Answer of a scanned device to the module info request. Properties the device does
    /// not report stay null and leave the module untouched.
    /// </summary>
    internal class ModuleInfoResponse
    {
        /// <summary>
        /// Missing JSON members leave these properties null; ApplyTo skips every null or blank
        /// value, so an absent member never clears what the module already carries.
        /// </summary>
        [JsonProperty("Version")]
        public string Version { get; set; }

        [JsonProperty("MAC")]
        public string Mac { get; set; }

        [JsonProperty("ModuleID")]
        public int? ModuleId { get; set; }

        [JsonProperty("ModuleName")]
        public string ModuleName { get; set; }

        [JsonProperty("InterconnectionStatus")]
        public int? InterconnectionStatus { get; set; }

        [JsonProperty("ConfigMaster")]
        public int? ConfigMaster { get; set; }

        [JsonProperty("Datamaster")]
        public int? DataMaster { get; set; }

        /// <summary>
        /// Deserializes a module info body. Nothing parseable yields null. A body without a
        /// plausible version is treated as nothing as well, so arbitrary JSON answered by a
        /// device never counts as identification.
        /// </summary>
        internal static ModuleInfoResponse Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            ModuleInfoResponse moduleInfo;
            try
            {
                moduleInfo = JsonConvert.DeserializeObject<ModuleInfoResponse>(json);
            }
            catch (JsonException)
            {
                return null;
            }

            if (moduleInfo == null || !IsPlausibleVersion(moduleInfo.Version))
            {
                return null;
            }

            return moduleInfo;
        }

        /// <summary>
        /// The id fits into the 16 bit space of the device software; out of range values are
        /// treated as absent instead of overflowing.
        /// </summary>
        internal short GetModuleId()
        {
            // Range check before the cast: a reported 70000 would otherwise wrap to 4464 instead
            // of being dropped.
            if (ModuleId.HasValue && ModuleId.Value >= short.MinValue && ModuleId.Value <= short.MaxValue)
            {
                return (short)ModuleId.Value;
            }

            // short.MinValue doubles as "no id", so a device reporting exactly -32768 is treated
            // as having no id.
            return short.MinValue;
        }

        /// <summary>
        /// Treats the reported values as authoritative and overwrites what the module carried
        /// before. Only values that are actually reported take effect.
        /// </summary>
        internal void ApplyTo(TaltanorModule taltanorModule)
        {
            if (!string.IsNullOrWhiteSpace(Mac))
            {
                taltanorModule.MacAddress = Mac.Trim();
            }

            if (!string.IsNullOrWhiteSpace(ModuleName))
            {
                taltanorModule.ModuleName = ModuleName.Trim();
            }

            // Compares against the "no id" marker from GetModuleId, so an absent or out of range
            // id keeps the previous one.
            if (GetModuleId() != short.MinValue)
            {
                taltanorModule.SetModuleId(GetModuleId());
            }

            // The interconnection status is taken as reported by the device itself.
            if (InterconnectionStatus != null)
            {
                // The integer is cast without a range check; a value with no matching enum member
                // is still stored.
                taltanorModule.NetworkState = (TaltanorCompositeNetworkState)InterconnectionStatus.Value;
            }

            if (ConfigMaster != null)
            {
                taltanorModule.ConfigMaster = ConfigMaster.Value;
            }

            if (DataMaster != null)
            {
                taltanorModule.DataMaster = DataMaster.Value;
            }
        }

        /// <summary>
        /// The version must start with a digit and contain a dot. Bodies without something
        /// that looks like that are rejected, which keeps arbitrary JSON from an unrelated
        /// host from being taken for a module.
        /// </summary>
        internal static bool IsPlausibleVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return false;
            }

            string trimmed = version.Trim();

            // The length bound of 60 comes before indexing, and the whitespace check above
            // guarantees trimmed[0] exists. "1.2" passes, "v1.2" and "12" do not.
            return trimmed.Length <= 60
                && char.IsDigit(trimmed[0])
                && trimmed.Contains(".");
        }
    }
}
