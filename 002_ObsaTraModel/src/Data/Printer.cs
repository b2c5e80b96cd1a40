/*
 * Stores a printer's Id, type number, description and device interface, and the Id setter also
 * writes Key1 of the DB key. Interface starts as DeviceInterface.None(), and SetInterface swaps
 * null for None(), so Equals and GetHashCode call it without a null check.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Domain;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class Printer : SmartProduct, IEquatable<Printer>
	{
		int _id;
		public int Id
		{
			get { return _id; }
			set { _id = value; _dBKey.Key1.KeyInt32 = value; }
		}

        /// <summary>
        /// [JsonProperty] lets Json.NET fill Interface even though its setter is private.
        /// </summary>
        [JsonProperty]
        public DeviceInterface Interface { get; private set; } = DeviceInterface.None();
        public int Type { get; set; }
        public string Description { get; set; }
        
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public Printer() { }
		public Printer(short moduleNr)
		{
			base.ModuleNr = moduleNr;
		}
		
		public static Printer Clone(Printer item)
		{
			if (item == null)
				return null;

			Printer retOut = new Printer(item.ModuleNr);
			retOut.Update(item);
			// Update does not copy Id, so it is set separately, and the Id setter also updates the
			// copy's DB key.
			retOut.Id = item.Id;
			return retOut;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as Printer);
		}

		public bool Equals(Printer other)
		{
			return other != null &&
				   Id == other.Id &&
				   Type == other.Type &&
				   Description == other.Description &&
                   Interface.Equals(other.Interface);
		}
        public override int GetHashCode()
        {
            int hashCode = 858127038;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            hashCode = hashCode * -1521134295 + Interface.GetHashCode();
            return hashCode;
        }

        internal void Update(Printer printer)
		{
			Type = printer.Type;
			Description = printer.Description;
            // The interface is passed through DeviceInterface.Clone rather than assigned by
            // reference.
            Interface = DeviceInterface.Clone(printer.Interface);
        }
        internal override string GetTechnicalDescription()
        {
            return "Printer " + Id + " " + Description;
        }
        internal override string GetTopInfo()
        {
            return Description;
        }


        internal void SetInterface(DeviceInterface deviceInterface)
        {
            Interface = deviceInterface == null ? DeviceInterface.None() : deviceInterface;
        }
    }
}
