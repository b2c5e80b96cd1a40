/*
 * Stores the settings of one cleaning unit attached at a CAN node, together with a FlowCounter
 * reference, and keeps Id equal to the node's id. It can be created from the GUI with a bare node
 * id and multi usability, or from a discovered CanNode with single usability; both create a fresh
 * ModuleDomainState for the module. Update copies all settings and, on request, the CanNode and
 * Number. Clone combines a cloned CanNode and a cloned domain state with Update. Equals and
 * GetHashCode cover the same fields, with CanNode and FlowCounter compared and hashed through
 * DBUtilities.
 */
using System;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class AutoCleanerConfig : SmartCanAddress, IEquatable<AutoCleanerConfig>
    {
        private int _id;
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                // Mirrors Id into the inherited key, so the DBKey follows the CAN node id.
                _dBKey.Key1.KeyInt32 = value;
            }
        }
        public FlowCounter FlowCounter { get; private set; }
        public LyeTypeEnum LyeType { get; set; }
        public int MaxWaterFlowMlPerSec { get; set; }
        public int MaxSodaFlowMlPerSec { get; set; }
        public int MaxLyeFlowMlPerSec { get; set; }
        public int LyeContainerVolumeMl { get; set; }
        public int SupplyAmountMl { get; set; }
        public int AquastopAmountWaterL { get; set; }
        public int AquastopAmountSodaL { get; set; }
        public int InflowRateL10 { get; set; }

        //for json only
        [Obsolete("Nur für JSON-Deserialisierung verwenden")]
        public AutoCleanerConfig() { }

        //edit at gui
        public AutoCleanerConfig(short moduleNr, int canNodeId)
        {
            ModuleNr = moduleNr;
            // No node is attached here; CanNode stays unset until SetCanNode, so GetTopInfo falls
            // back to showing the id.
            Id = canNodeId;
            SetModuleDomainState(new ObsaTra.Model.Domain.ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilityMulti();
        }

        //addByCanBus
        public AutoCleanerConfig(CanNode canNode)
        {
            ModuleNr = canNode.ModuleNr;
            // Id is taken from the node inside the SetCanNode override, but only if the base call
            // accepts the node.
            SetCanNode(canNode);
            SetModuleDomainState(new ObsaTra.Model.Domain.ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilitySingle();
        }

        internal override bool SetCanNode(CanNode canNode)
        {
            // When the base rejects the node, Id keeps its previous value and false is passed back
            // to the caller.
            if (base.SetCanNode(canNode))
            {
                Id = canNode.Id;
                return true;
            }
            return false;
        }

        internal void SetFlowCounter(FlowCounter flowCounter)
        {
            FlowCounter = flowCounter;
        }

        public static AutoCleanerConfig Clone(AutoCleanerConfig item)
        {
            if (item == null) return null;
            // The GUI constructor gives the copy the source Id and a new multi-usability state,
            // which the cloned domain state then replaces.
            AutoCleanerConfig newSchankstelle = new AutoCleanerConfig(item.ModuleNr, item.Id);
            // SetCanNode on the copy sets Id again from the cloned node if the base accepts it.
            newSchankstelle.SetCanNode(CanNode.Clone(item.CanNode));
            newSchankstelle.SetModuleDomainState(Domain.ModuleDomainState.Clone(item.GetModuleDomainState()));
            newSchankstelle.Number = item.Number;
            // incCanNode is false, so the cloned node is kept; FlowCounter stays a shared reference.
            newSchankstelle.Update(item, false);
            return newSchankstelle;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AutoCleanerConfig);
        }

        public bool Equals(AutoCleanerConfig other)
        {
            // ModuleNr and Id are checked first; CanNode and FlowCounter are compared through
            // DBUtilities.DBKeyEquals, and every numeric setting must also match.
            return other != null && ModuleNr == other.ModuleNr && Id == other.Id &&
                    DBUtilities.DBKeyEquals(CanNode, other.CanNode) && 
                    DBUtilities.DBKeyEquals(FlowCounter, other.FlowCounter) &&
                    Number == other.Number && 
                    LyeType == other.LyeType && MaxWaterFlowMlPerSec == other.MaxWaterFlowMlPerSec &&
                    MaxSodaFlowMlPerSec == other.MaxSodaFlowMlPerSec && 
                    MaxLyeFlowMlPerSec == other.MaxLyeFlowMlPerSec &&
                    LyeContainerVolumeMl == other.LyeContainerVolumeMl &&
                    SupplyAmountMl == other.SupplyAmountMl && 
                    AquastopAmountWaterL == other.AquastopAmountWaterL &&
                    AquastopAmountSodaL == other.AquastopAmountSodaL &&
                    InflowRateL10 == other.InflowRateL10;
        }

        public override int GetHashCode()
        {
            // Hashes the same fields that Equals compares, in the same order, with the DBUtilities
            // key hashes for CanNode and FlowCounter; the arithmetic wraps in the default
            // unchecked context.
            int hashCode = -1521134295;
            hashCode = hashCode * -1521134295 + ModuleNr.GetHashCode();
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(CanNode);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(FlowCounter);
            hashCode = hashCode * -1521134295 + Number.GetHashCode();
            hashCode = hashCode * -1521134295 + LyeType.GetHashCode();
            hashCode = hashCode * -1521134295 + MaxWaterFlowMlPerSec.GetHashCode();
            hashCode = hashCode * -1521134295 + MaxSodaFlowMlPerSec.GetHashCode();
            hashCode = hashCode * -1521134295 + MaxLyeFlowMlPerSec.GetHashCode();
            hashCode = hashCode * -1521134295 + LyeContainerVolumeMl.GetHashCode();
            hashCode = hashCode * -1521134295 + SupplyAmountMl.GetHashCode();
            hashCode = hashCode * -1521134295 + AquastopAmountWaterL.GetHashCode();
            hashCode = hashCode * -1521134295 + AquastopAmountSodaL.GetHashCode();
            hashCode = hashCode * -1521134295 + InflowRateL10.GetHashCode();
            return hashCode;
        }

        internal void Update(AutoCleanerConfig other, bool incCanNode)
        {
            // With incCanNode true, SetCanNode can also change Id to the other node's id; with
            // false, the node, Id and Number are left as they are.
            if (incCanNode)
            {
                SetCanNode(other.CanNode);
                Number = other.Number;
            }
            // FlowCounter is assigned by reference, so both objects then point at the same
            // counter.
            FlowCounter = other.FlowCounter;
            LyeType = other.LyeType;
            MaxWaterFlowMlPerSec = other.MaxWaterFlowMlPerSec;
            MaxSodaFlowMlPerSec = other.MaxSodaFlowMlPerSec;
            MaxLyeFlowMlPerSec = other.MaxLyeFlowMlPerSec;
            LyeContainerVolumeMl = other.LyeContainerVolumeMl;
            SupplyAmountMl = other.SupplyAmountMl;
            AquastopAmountWaterL = other.AquastopAmountWaterL;
            AquastopAmountSodaL = other.AquastopAmountSodaL;
            InflowRateL10 = other.InflowRateL10;
        }

        internal override string GetTechnicalDescription()
        {
            if (CanNode is not null)
                return $"AutoCleanerConfig CanNode {BusId}";
            // Without a CanNode there is no BusId to show, so the node id is reported instead.
            return $"AutoCleanerConfig canNodeId {Id} -->  with missing CanNode";
        }

        internal override string GetTopInfo()
        {
            if (CanNode is null) return $"CanNode {Id}";
            return CanNode.DisplayMember;
        }

        internal override string GetMiddleInfo()
        {
            return string.Empty;
        }

        internal override string GetButtonInfo()
        {
            return string.Empty;
        }

        internal override DBKey GetSortKey()
        {
            DBKey key = new();
            // With no CanNode the key stays as new DBKey() left it, so all configs lacking a node
            // get the same sort key.
            if (CanNode != null)
            {
                key.SetKey1(new KeyElement(BusId));
            }
            return key;
        }
    }
}
