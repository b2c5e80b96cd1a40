/*
 * Models a scale door with a description, a work mode, an active flag and three linked parts: a
 * lock display lock, a valve and a door sensor. Clone copies the plain settings through Update and
 * then clones each linked part. Equals compares the parts by DB key, while EqualsDeep uses the
 * parts' own equality. The sort key follows the valve's module, bus and number, with the
 * description as the third key part.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Components;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class ScaleDoor : SmartProduct, IEquatable<ScaleDoor>
    {
        int _id;
        public int Id
        {
            get { return _id; }
            // Setting Id also writes Key1 of the DB key.
            set { _id = value; _dBKey.Key1.KeyInt32 = value; }
        }

        
        public string Description { get; set; }

        public LockDisplayLock LockDisplayLock { get; private set; }
        public Valve Valve { get; private set; }

        public ScaleDoorSensor ScaleDoorSensor { get; private set; }

        public ScaleDoorWorkModeEnum Mode { get; set; }

        /// <summary>
        /// After construction, only SetActive and Update change IsActive.
        /// </summary>
        public bool IsActive { get; private set; }

        [JsonIgnore]
        public string DisplayMember
        {
            get
            {
                if(LockDisplayLock != null)
                    return Description + " " + LockDisplayLock.DisplayMember;

                // Without a linked lock, the description is followed by a fixed placeholder text.
                return Description + " Schloss ??????";

            }
        }
        [JsonIgnore]
        public string DisplayMemberType
        {
            get
            {
                if (ScaleDoorSensor != null)
                    return ScaleDoorSensor.DisplayMember;

                return "";
            }
        }
        /// <summary>
        /// IsActive starts true here. Its setter is private and has no [JsonProperty], so Json.NET
        /// by default leaves this value in place.
        /// </summary>
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public ScaleDoor()
        {
            IsActive = true;
        }

        /// <summary>
        /// IsActive keeps the bool default false in this and the next constructor until SetActive
        /// or Update sets it.
        /// </summary>
        public ScaleDoor(short moduleNr)
        {
            base.ModuleNr = moduleNr;
        }

        public ScaleDoor(short moduleNr, int id)
        {
            base.ModuleNr = moduleNr;
            Id = id;
        }

		public static ScaleDoor Clone(ScaleDoor item)
		{
			if (item == null)
				return null;

			// Update copies the description, mode and active flag. The three linked parts are then
			// cloned one by one rather than shared.
			ScaleDoor retOut = new ScaleDoor(item.ModuleNr, item.Id);
            retOut.Update(item);
			retOut.Id = item.Id;
			retOut.Valve = Valve.Clone(item.Valve);
			retOut.ScaleDoorSensor = ScaleDoorSensor.Clone(item.ScaleDoorSensor);
			retOut.LockDisplayLock = LockDisplayLock.Clone(item.LockDisplayLock);
			return retOut;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ScaleDoor);
		}

		public bool Equals(ScaleDoor other)
		{
			return other != null &&
				   Id == other.Id &&
				   Description == other.Description &&
				   DBUtilities.DBKeyEquals(LockDisplayLock, other.LockDisplayLock) &&
				   DBUtilities.DBKeyEquals(Valve, other.Valve) &&
				   DBUtilities.DBKeyEquals(ScaleDoorSensor, other.ScaleDoorSensor) &&
				   IsActive == other.IsActive &&
				   Mode == other.Mode;
		}

        /// <summary>
        /// EqualityComparer&lt;T&gt;.Default handles nulls and calls each part's own Equals. A
        /// change inside a linked part therefore counts here, but not in Equals, which only looks
        /// at DB keys.
        /// </summary>
        public bool EqualsDeep(ScaleDoor other)
        {
            return other != null &&
                   Id == other.Id &&
                   Description == other.Description &&
                   EqualityComparer<LockDisplayLock>.Default.Equals(LockDisplayLock, other.LockDisplayLock) &&
                   EqualityComparer<Valve>.Default.Equals(Valve, other.Valve) &&
                   EqualityComparer<ScaleDoorSensor>.Default.Equals(ScaleDoorSensor, other.ScaleDoorSensor) &&
                   IsActive == other.IsActive &&
                   Mode == other.Mode;
        }

        public override int GetHashCode()
		{
			int hashCode = -993321212;
			hashCode = hashCode * -1521134295 + Id.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
			hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(LockDisplayLock);
			hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(Valve);
			hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(ScaleDoorSensor);
			hashCode = hashCode * -1521134295 + IsActive.GetHashCode();
			hashCode = hashCode * -1521134295 + Mode.GetHashCode();
			return hashCode;
		}

		internal void Update(ScaleDoor scaleDoors)
		{
			Description = scaleDoors.Description;
            Mode = scaleDoors.Mode;
            IsActive = scaleDoors.IsActive;

        }

        internal void SetActive(bool isActive)
        {
            IsActive = isActive;
        }

        internal void SetLockDisplayLock(LockDisplayLock lockDisplayLock)
        {
            LockDisplayLock = lockDisplayLock;
        }

        internal void SetValve(Valve valve)
        {
            Valve = valve;
        }

        internal void SetScaleDoorSensor(ScaleDoorSensor scaleDoorSensor)
        {
            if(scaleDoorSensor != null)
                ScaleDoorSensor = scaleDoorSensor;

			// This final assignment runs in every case, so passing null clears the sensor.
			ScaleDoorSensor = scaleDoorSensor;
        }

        internal override string GetTechnicalDescription()
        {
            return "ScaleDoor (" + Id + ") " + Description;
        }
        internal override string GetTopInfo()
        {
            return DisplayMember;
        }
        /// <summary>
        /// A valve on a CAN node at module 1, bus 2, number 3 with description "Nord" gives (1, 2,
        /// 3, "Nord"). Without such a valve, the door's own ModuleNr with 0, 0 is used.
        /// </summary>
        internal override DBKey GetSortKey()
        {
            DBKey retOut = Valve != null && Valve.CanNode != null ? new DBKey(Valve.ModuleNr, Valve.BusId, Valve.Number) :
                new DBKey(ModuleNr, 0, 0);
            retOut.Key3.KeyString = Description;
            return retOut;
        }

		/// <summary>
		/// The door becomes the root, and the sensor, valve and lock trees are added as children in
		/// that order.
		/// </summary>
		internal static ConstructionDependencies CrtConstructionDependencies(ScaleDoor scaleDoor)
		{
            ConstructionDependencies consDepends
                = new ConstructionDependencies(scaleDoor);
            consDepends.AddChild(ScaleDoorSensor.CrtConstructionDependencies(scaleDoor.ScaleDoorSensor));
            consDepends.AddChild(Valve.CrtConstructionDependencies(scaleDoor.Valve));
            consDepends.AddChild(LockDisplayLock.CrtConstructionDependencies(scaleDoor.LockDisplayLock));
            return consDepends;
		}
	}
}
