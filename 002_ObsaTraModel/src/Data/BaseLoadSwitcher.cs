/*
 * Holds the settings of a base load switcher that sits on a bus node in a module. Both working
 * constructors fill in default settings and create a fresh ModuleDomainState marked for multi use.
 * Clone gives the copy its own clones of the bus node and the domain state. It then calls Update
 * with incCanNode false, which copies only the settings. Update with incCanNode true also takes
 * the other's bus node and Number. Equality and hashing cover module, id, bus node key, Number and
 * every setting, and items sort by bus id and then id.
 */
using System;
using ObsaTra.Model.Domain;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class
        BaseLoadSwitcher : SmartCanAddress, IEquatable<BaseLoadSwitcher>
    {
        private int _id;

        /// <summary>
        /// The setter also writes the id into the first element of the inherited database key.
        /// </summary>
        public int Id { get { return _id; } set { _id = value; _dBKey.Key1.KeyInt32 = value; } }

        public int BaseLoadNumber { get; set; }
        
        public int MaxAllowedActive { get; set; }

        public int PressureSensorSwitchingThreshold { get; set; } 

        public int WaitFirstSwitchingSeconds { get; set; }  

        public int WaitFurtherSwitchingSeconds { get; set; }  
        
        public int EmergencySetPressurePercent { get; set; }
        
        public int DrainTimeSeconds10 { get; set; }

        [System.Obsolete("Nur für JSON-Deserialisierung verwenden")]
        public BaseLoadSwitcher()
        {
        }

        /// <summary>
        /// This path sets no bus node, so the description reports a missing node and the sort key
        /// stays unset until one is set.
        /// </summary>
        public BaseLoadSwitcher(short moduleNr, int id)
        {
            this.ModuleNr = moduleNr;
            this.Id = id;
            this.InitDefaults();
            this.SetModuleDomainState(new ModuleDomainState(this.ModuleNr));
            this.GetModuleDomainState().SetUsabilityMulti();
        }
        /// <summary>
        /// Takes the module number from the node, and the id stays at Int32.MinValue.
        /// </summary>
        public BaseLoadSwitcher(CanNode canNode)
        {
            this.ModuleNr = canNode.ModuleNr;
            this.Id = Int32.MinValue;
            this.SetCanNode(canNode);
            this.InitDefaults();
            this.SetModuleDomainState(new ModuleDomainState(this.ModuleNr));
            this.GetModuleDomainState().SetUsabilityMulti();
        }

        /// <summary>
        /// Starting values: base load 1, at most 5 active, threshold 0, waits of 5 and 60 seconds,
        /// emergency pressure 75 percent, drain time setting 10.
        /// </summary>
        private void InitDefaults()
        {
            BaseLoadNumber = 1;
            MaxAllowedActive = 5;
            PressureSensorSwitchingThreshold = 0;
            WaitFirstSwitchingSeconds = 5;
            WaitFurtherSwitchingSeconds = 60;
            EmergencySetPressurePercent = 75;
            DrainTimeSeconds10 = 10;
        }

        /// <summary>
        /// The bus node and domain state are cloned. Update then copies only the settings, so the
        /// clone keeps its own bus node.
        /// </summary>
        public static BaseLoadSwitcher Clone(BaseLoadSwitcher item)
        {
            if (item is null) return null;
            // The constructor creates a fresh domain state, which is replaced with a clone of the
            // source's two lines further on.
            BaseLoadSwitcher result = new BaseLoadSwitcher(item.ModuleNr, item.Id);
            result.SetCanNode(ObsaTra.Model.Data.CanNode.Clone(item.CanNode));
            result.SetModuleDomainState(ObsaTra.Model.Domain.ModuleDomainState.Clone(item.GetModuleDomainState()));
            // Number is copied here because Update with incCanNode false skips it.
            result.Number = item.Number;
            result.Update(item, false);
            return result;
        }

     

        public override bool Equals(object obj)
        {
            return Equals(obj as BaseLoadSwitcher);
        }

        public bool Equals(BaseLoadSwitcher other)
        {
            return other != null &&
                   ModuleNr == other.ModuleNr &&
                   Id == other.Id &&
                   DBUtilities.DBKeyEquals(CanNode, other.CanNode) &&
                   Number == other.Number &&
                   BaseLoadNumber == other.BaseLoadNumber &&
                   MaxAllowedActive == other.MaxAllowedActive &&
                   PressureSensorSwitchingThreshold == other.PressureSensorSwitchingThreshold &&
                   WaitFirstSwitchingSeconds == other.WaitFirstSwitchingSeconds &&
                   WaitFurtherSwitchingSeconds == other.WaitFurtherSwitchingSeconds &&
                   EmergencySetPressurePercent == other.EmergencySetPressurePercent &&
                   DrainTimeSeconds10 == other.DrainTimeSeconds10;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = -1521134295 * -1521134295 + ModuleNr.GetHashCode();
                hashCode = hashCode * -1521134295 + Id.GetHashCode();
                hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(CanNode);
                hashCode = hashCode * -1521134295 + Number.GetHashCode();
                hashCode = hashCode * -1521134295 + BaseLoadNumber.GetHashCode();
                hashCode = hashCode * -1521134295 + MaxAllowedActive.GetHashCode();
                hashCode = hashCode * -1521134295 + PressureSensorSwitchingThreshold.GetHashCode();
                hashCode = hashCode * -1521134295 + WaitFirstSwitchingSeconds.GetHashCode();
                hashCode = hashCode * -1521134295 + WaitFurtherSwitchingSeconds.GetHashCode();
                hashCode = hashCode * -1521134295 + EmergencySetPressurePercent.GetHashCode();
                hashCode = hashCode * -1521134295 + DrainTimeSeconds10.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// With incCanNode true the other's bus node is passed to SetCanNode and Number is copied;
        /// otherwise both stay as they are. Id and ModuleNr are never copied.
        /// </summary>
        internal void Update(BaseLoadSwitcher other, bool incCanNode)
        {
            if (incCanNode)
            {
                this.SetCanNode(other.CanNode);
                this.Number = other.Number;
            }
            this.BaseLoadNumber = other.BaseLoadNumber;
            this.MaxAllowedActive = other.MaxAllowedActive;
            this.PressureSensorSwitchingThreshold = other.PressureSensorSwitchingThreshold;
            this.WaitFirstSwitchingSeconds = other.WaitFirstSwitchingSeconds;
            this.WaitFurtherSwitchingSeconds = other.WaitFurtherSwitchingSeconds;
            this.EmergencySetPressurePercent = other.EmergencySetPressurePercent;
            this.DrainTimeSeconds10 = other.DrainTimeSeconds10;
        }

        internal override string GetTechnicalDescription()
        {
            if (this.CanNode != null)
            {
                return $"BaseLoadSwitcher ID {this.Id} CanNode {this.BusId}";
            }
            else
            {
                return $"BaseLoadSwitcher ID: {this.Id} -->  with missing CanNode";
            }
        }

        /// <summary>
        /// With a bus node the key is bus id, then id. Without one, an unset DBKey is returned.
        /// </summary>
        internal override DBKey GetSortKey()
        {
            DBKey tmp = new DBKey();
            if (this.CanNode != null)
            {
                tmp.SetKey1(new KeyElement(this.BusId));
                tmp.SetKey2(new KeyElement(this.Id));
            }
            return tmp;
        }
    }
}
