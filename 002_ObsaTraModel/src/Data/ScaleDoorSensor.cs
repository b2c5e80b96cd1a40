/*
 * Models a sensor input on a CAN node that a scale door can use, identified by a database key
 * whose Key1 mirrors Id. Constructors set ModuleNr and Id, using short.MinValue and int.MinValue
 * when no value is known yet, and all but the parameterless one create a ModuleDomainState marked
 * for single usability. Clone builds an independent copy by cloning the CAN node and the domain
 * state, while Update copies values from another sensor in place, optionally including its CAN
 * node and number. Equals and GetHashCode identify a sensor by Id, the CAN node's key and Number.
 * EqualsDeep compares the CAN node by full equality instead. The info and sort-key overrides
 * supply the text and order used when the sensor is shown as a button.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Components;
using ObsaTra.Model.Domain;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class ScaleDoorSensor : SmartCanAddress, IEquatable<ScaleDoorSensor>
    {
        private int _id;
        /// <summary>
        /// Setting Id also writes the value into Key1 of the inherited database key, keeping key
        /// and Id equal.
        /// </summary>
        public int Id
        {
            get { return _id; }
            set { _id = value; _dBKey.Key1.KeyInt32 = value; }
        }

        public string Name { get; set; }

        [JsonIgnore]
        public string UsedByScaleDoor { get; set; }


        /// <summary>
        /// Example: with a CAN node whose BusId is 3 and Number 5 this yields " (3).5", and without
        /// a CAN node it yields " (?.)5", both with a leading space.
        /// </summary>
        [JsonIgnore]
        public string DisplayMember => CanNode != null
                    ? $" ({BusId}).{Number}"
                    : $" (?.){Number}";

        /// <summary>
        /// Used only for JSON; the MinValue values mark module and Id as not yet known, and neither
        /// a domain state nor a door assignment is set here.
        /// </summary>
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public ScaleDoorSensor()
        {
            ModuleNr = short.MinValue;
            Id = int.MinValue;
        }

        public ScaleDoorSensor(DBKey dBKey)
        {
            ModuleNr = (short)dBKey.ModuleNr;
            Id = dBKey.Key1.KeyInt32;
            UsedByScaleDoor = string.Empty;
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilitySingle();
        }

        /// <summary>
        /// Creates a sensor that has no stored Id yet, known only by its CAN node and input number;
        /// ModuleNr and Id stay at their MinValue markers.
        /// </summary>
        public ScaleDoorSensor(CanNode canNode, int number)
        {
            ModuleNr = short .MinValue;
            Id = int.MinValue;
            Number = number;
            Name = "";
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilitySingle();
            SetCanNode(canNode);
        }

        public ScaleDoorSensor(short moduleNr)
        {
            ModuleNr = moduleNr;
            Id = int.MinValue;
            UsedByScaleDoor = string.Empty;
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilitySingle();
        }

        public ScaleDoorSensor(short moduleNr, int id)
        {
            ModuleNr = moduleNr;
            Id = id;
            UsedByScaleDoor = string.Empty;
            SetModuleDomainState(new ModuleDomainState(ModuleNr));
            GetModuleDomainState().SetUsabilitySingle();
        }
        // clone
        public static ScaleDoorSensor? Clone(ScaleDoorSensor? item)
        {
            if (item == null) { return null; }
            // The constructor gives the copy a fresh domain state, which is replaced just below by
            // a clone of the source's state; the CAN node is cloned as well rather than shared.
            ScaleDoorSensor result = new ScaleDoorSensor(item.ModuleNr, item.Id) { Id = item.Id };
            result.SetCanNode(Data.CanNode.Clone(item.CanNode));
            result.SetModuleDomainState(ModuleDomainState.Clone(item.GetModuleDomainState()));
            result.Number = item.Number;
            result.UsedByScaleDoor = item.UsedByScaleDoor;
            result.Name = item.Name;
            // Update with incCanNode false copies only the door assignment and keeps the cloned
            // CAN node made just above.
            result.Update( item, false );
            return result;
        }
        public override bool Equals(object? obj) => Equals(obj as ScaleDoorSensor);

        /// <summary>
        /// CanNode is compared by database key through DBUtilities, so two different CanNode
        /// objects with the same key count as equal; GetHashCode uses the same three values.
        /// </summary>
        public bool Equals(ScaleDoorSensor? other)
        {
            return other != null &&
                   Id == other.Id &&
                   DBUtilities.DBKeyEquals(CanNode, other.CanNode) &&
                   Number == other.Number;
        }

        /// <summary>
        /// Stricter variant of Equals that compares CanNode with its own equality instead of only
        /// its key.
        /// </summary>
        public bool EqualsDeep(ScaleDoorSensor? other)
        {
            return other != null &&
                   Id == other.Id &&
                   EqualityComparer<CanNode?>.Default.Equals(CanNode, other.CanNode) &&
                   Number == other.Number;
        }

        public override int GetHashCode()
        {
            int hashCode = 713618227;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(CanNode);
            hashCode = hashCode * -1521134295 + Number.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// With incCanNode true, the source's CanNode object itself is passed to SetCanNode without
        /// cloning, and Number follows it; UsedByScaleDoor is copied in either case.
        /// </summary>
        internal void Update(ScaleDoorSensor scaleDoorSensor, bool incCanNode)
        {
            if (incCanNode)
            {
                SetCanNode(scaleDoorSensor.CanNode);
                Number = scaleDoorSensor.Number;
            }
            UsedByScaleDoor = scaleDoorSensor.UsedByScaleDoor;
        }

        internal override string GetTechnicalDescription()
        {
            // Example: a CAN node with BusId 3 and Number 5 gives the translated label followed by
            // "3.5"; without a CAN node the bus part is "?".
            return $"{Util.Translate("ScaleDoorSensor")}{GetCanNodeBusId()}.{Number}";
        }

        private string GetCanNodeBusId()
        {
            return CanNode == null ? "?" : $"{BusId}";
        }

        internal override string GetSortKey(TaltanorButtonOrder taltanorButtonOrder)
        {
            // The DESCRIPTION order sorts by Name; every other order uses the base sort key as
            // text.
            if (taltanorButtonOrder == TaltanorButtonOrder.DESCRIPTION)
            {
                return Name;
            }
            return GetSortKey().ToString();
        }


        internal override string GetTopInfo()
        {
            return DisplayMember;
        }

        internal override string GetMiddleInfo()
        {
            return "";
        }

        internal override string GetButtonInfo()
        {
            // Shows the door that uses this sensor, or an empty string when that value is null or
            // empty.
            return string.IsNullOrEmpty(UsedByScaleDoor)? "" : UsedByScaleDoor;
        }

        public static ConstructionDependencies CrtConstructionDependencies(ScaleDoorSensor cloneScaleDoorSensor)
        {
            return new ConstructionDependencies(cloneScaleDoorSensor);
        }

    }
}
