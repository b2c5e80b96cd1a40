/*
 * Describes one dispenser slot within a dispenser template: its valve, mix partner, flow counter
 * template, empty indicator and tap layout, each referenced by an integer id or an enum. The
 * read-only Description properties turn those ids and enums into display text. They do this either
 * through Util.EnumTranslate or by looking up the referenced object in global controllers on every
 * read, and they fall back to "--" or an empty string when there is nothing to show. Equality,
 * hashing, Clone and UpdateData all cover the same stored fields and leave out the computed
 * descriptions.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System;
using System.Runtime.CompilerServices;

namespace ObsaTra.Model.Template
{
    public class TemplateDispencerData : SmartProduct, IEquatable<TemplateDispencerData>
    {
        private int _id;
        public int Id 
        {
            get { return _id; }
            // As in TemplateDispencer, the setter mirrors Id into the inherited database key.
            set { _id = value; _dBKey.Key1.KeyInt32 = value; } 
        }
        public string Description { get; set; }
        public int TemplateDispencerId { get; set; }
        public int ValveId { get; set; }
        public ValveTypeEnum ValveTypeEnum { get; set; }
        public string ValveTypeDescription 
        { 
            get { return Util.EnumTranslate(ValveTypeEnum); } 
        }
        public int ValveMixPartnerId { get; set; }
        public string ValveMixPartnerDescription 
        {
            get { return GetValveMixPartnerDescription(); } 
        }
        internal string GetValveMixPartnerDescription()
        {
            // Looks the partner up in the shared reservoir, using a key made of a zero first part
            // and the partner id. This lookup runs on every read of ValveMixPartnerDescription.
            TemplateDispencerData? templateDispencerData = ObsaTraConfig.Instance.TemplateDispencerDataCtl.GetReservoir().GetSmartProduct(new DBKey((short)0, ValveMixPartnerId), false);
            // An unknown partner id yields an empty string, unlike the "--" fallback used by the
            // other description properties.
            return templateDispencerData is null ? string.Empty : templateDispencerData.Description;
        }
        public int FlowCounterId { get; set; }
        public int FlowCounterTemplateID { get; set; }
        public string FlowCounterTemplateDescription 
        {
            get { return GetTemplateDescription(); } 
        }
        public int EmptyIndicatorId { get; set; }
        public EmptyIndicatorType EmptyIndicatorType { get; set; }

        public string EmptyIndicatorTypeDescription
        {
            get { return GetEmptyIndicatorTypeDescription(); }
        }
        private string GetEmptyIndicatorTypeDescription()
        {
            // While EmptyIndicatorId is still at its int.MinValue default, the text is "--"
            // instead of the type name, even though the type itself defaults to STANDARD.
            if (EmptyIndicatorId == int.MinValue)
            {
                return "--";
            }
            return Util.EnumTranslate(EmptyIndicatorType);
        }


        public EmptyIndicatorMode EmptyIndicatorMode { get; set; }
        public string EmptyIndicatorModeDescription
        {
            get { return GetEmptyIndicatorModeDescription(); }
        }
        private string GetEmptyIndicatorModeDescription()
        {
            // Same rule as for the type: without an indicator id, the mode text is "--".
            if (EmptyIndicatorId == int.MinValue)
            {
                return "--";
            }
            return Util.EnumTranslate(EmptyIndicatorMode);
        }

        public int TapPoolId { get; set; }
        public TapLayoutTypeEnum TapLayoutTypeEnum { get; set; }
        public string TapLayoutTypeEnumDescription
        {
            get { return Util.EnumTranslate(TapLayoutTypeEnum); }
        }
        
        public TemplateDispencerData()
        {
            // The parameterless constructor sets every reference id to int.MinValue except
            // FlowCounterTemplateID, which starts at -1. The empty-indicator descriptions rely on
            // EmptyIndicatorId's default to show "--".
            Id = int.MinValue;
            Description = string.Empty;

            ValveId = int.MinValue;
            ValveTypeEnum = ValveTypeEnum.UNKNOWN;
            ValveMixPartnerId = int.MinValue;

            FlowCounterId = int.MinValue;
            FlowCounterTemplateID = -1;

            EmptyIndicatorId = int.MinValue;
            EmptyIndicatorType = EmptyIndicatorType.STANDARD;
            EmptyIndicatorMode = EmptyIndicatorMode.STANDARD;
            
            TapPoolId = int.MinValue;
            TapLayoutTypeEnum = TapLayoutTypeEnum.INVALD;
        }

        private string GetTemplateDescription()
        {
            // Resolves the template through the data loader on each read. If no template is
            // returned for this id, the text is "--".
            FlowCounterTemplate? flowCounterTemplate = DataLoaderFactory.Instance.GetDataLoader().GetFlowCounterTemplateCtl().GetTemplate(FlowCounterTemplateID);
            if( flowCounterTemplate is not null )
            {
                return flowCounterTemplate.Name;
            }
            else
            {
                return "--";
            }
        }

        /// <summary>
        /// Only sets Id. Every other property keeps its CLR default (a null Description, zero ids
        /// and zero-valued enums) until UpdateData fills it, as Clone does.
        /// </summary>
        public TemplateDispencerData(int id)
        {
            Id = id;            
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TemplateDispencerData);
        }

        public bool Equals(TemplateDispencerData other)
        {
            // Compares the stored fields only. The computed Description properties also depend on
            // global lookups and are not part of equality.
            return other != null &&
                   Id == other.Id &&
                   TemplateDispencerId == other.TemplateDispencerId &&
                   Description == other.Description &&
                   ValveId == other.ValveId &&
                   ValveTypeEnum == other.ValveTypeEnum &&
                   ValveMixPartnerId == other.ValveMixPartnerId &&
                   FlowCounterId == other.FlowCounterId &&
                   FlowCounterTemplateID == other.FlowCounterTemplateID &&
                   EmptyIndicatorId == other.EmptyIndicatorId &&
                   EmptyIndicatorType == other.EmptyIndicatorType &&
                   EmptyIndicatorMode == other.EmptyIndicatorMode &&
                   TapPoolId == other.TapPoolId &&
                   TapLayoutTypeEnum == other.TapLayoutTypeEnum;
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hash = 413689893;
                // Covers the same fields as Equals, with _id and Id both mixed in, so objects that
                // compare equal also hash equally.
                hash = hash * -1524813994 + _id.GetHashCode();
                hash = hash * -1524813994 + Id.GetHashCode();
                hash = hash * -1521344294 + (Description?.GetHashCode() ?? 0);
                hash = hash * -1524813994 + TemplateDispencerId.GetHashCode();
                hash = hash * -1524813994 + ValveId.GetHashCode();
                hash = hash * -1524813994 + ValveTypeEnum.GetHashCode();
                hash = hash * -1524813994 + ValveMixPartnerId.GetHashCode();
                hash = hash * -1524813994 + FlowCounterId.GetHashCode();
                hash = hash * -1524813994 + FlowCounterTemplateID.GetHashCode();
                hash = hash * -1524813994 + EmptyIndicatorId.GetHashCode();
                hash = hash * -1524813994 + EmptyIndicatorType.GetHashCode();
                hash = hash * -1524813994 + EmptyIndicatorMode.GetHashCode();
                hash = hash * -1524813994 + TapPoolId.GetHashCode();
                hash = hash * -1524813994 + TapLayoutTypeEnum.GetHashCode();
                return hash;
            }
        }

        public static TemplateDispencerData Clone(TemplateDispencerData item)
        {
            if (item == null)
            {
                return null;
            }
            else
            {
                // Same pattern as TemplateDispencer.Clone: the id constructor sets Id and the key,
                // and UpdateData copies the rest.
                TemplateDispencerData newItem = new TemplateDispencerData(item.Id);
                newItem.UpdateData(item);
                return newItem;
            }
        }

        /// <summary>
        /// Copies every field that Equals compares except Id, so the target keeps its own identity
        /// and database key.
        /// </summary>
        internal void UpdateData(TemplateDispencerData templateDispencerData)
        {            
            TemplateDispencerId = templateDispencerData.TemplateDispencerId;
            Description = templateDispencerData.Description;

            ValveId = templateDispencerData.ValveId;
            ValveTypeEnum = templateDispencerData.ValveTypeEnum;
            ValveMixPartnerId = templateDispencerData.ValveMixPartnerId;

            FlowCounterId = templateDispencerData.FlowCounterId;
            FlowCounterTemplateID = templateDispencerData.FlowCounterTemplateID;

            EmptyIndicatorId = templateDispencerData.EmptyIndicatorId;
            EmptyIndicatorType = templateDispencerData.EmptyIndicatorType;
            EmptyIndicatorMode = templateDispencerData.EmptyIndicatorMode;

            TapPoolId = templateDispencerData.TapPoolId;
            TapLayoutTypeEnum = templateDispencerData.TapLayoutTypeEnum;
        }
    }
}
