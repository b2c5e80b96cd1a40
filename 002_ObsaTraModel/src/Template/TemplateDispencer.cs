/*
 * Holds one dispenser template record (a type, two descriptions and an image) on top of
 * SmartProduct, and keeps the inherited database key in step with Id. Equals and GetHashCode cover
 * Id and all four data values. Clone builds a copy by constructing with the Id and then pulling
 * the other values in through UpdateData.
 */
using System;

namespace ObsaTra.Model.Template
{
    public class TemplateDispencer : SmartProduct, IEquatable<TemplateDispencer>
    {
        private int _id;
        public int Id 
        {
            get { return _id; }
            // Assigning Id through this setter also writes the value into the inherited _dBKey, so
            // the database key stays equal to Id.
            set { _id = value; _dBKey.Key1.KeyInt32 = value; }
        }
        public string Type { get; set; }
        public string Description { get; set; }
        public string Description2 { get; set; }
        public string Image { get; set; }

        public TemplateDispencer()
        {
            // The parameterless constructor goes through the Id setter as well, so the key also
            // starts at int.MinValue.
            Id = int.MinValue;
        }
        public TemplateDispencer(int id)
        {
            Id = id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TemplateDispencer);
        }

        public bool Equals(TemplateDispencer other)
        {
            // Strings are compared with ordinal ==, so two nulls count as equal and a null never
            // equals an empty string.
            return other != null &&
                   Id == other.Id &&
                   Type == other.Type &&
                   Description == other.Description &&
                   Description2 == other.Description2 &&
                   Image == other.Image;
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hash = 513689895;
                // _id and Id hold the same value, so it is mixed in twice. Only values that Equals
                // also compares go into the hash, so equal objects hash equally. All of them are
                // settable, so changing one after the object is placed in a hash set or dictionary
                // moves it to another bucket.
                hash = hash * -1521344294 + _id.GetHashCode();
                hash = hash * -1521344294 + Id.GetHashCode();
                hash = hash * -1521344294 + (Type?.GetHashCode() ?? 0);
                hash = hash * -1521344294 + (Description?.GetHashCode() ?? 0);
                hash = hash * -1521344294 + (Description2?.GetHashCode() ?? 0);
                hash = hash * -1521344294 + (Image?.GetHashCode() ?? 0);
                return hash;
            }
        }

        public static TemplateDispencer Clone(TemplateDispencer item)
        {
            if (item == null)
            {
                return null;
            }
            else
            {
                // Constructing with item.Id sets both Id and the key, and UpdateData copies the
                // rest, so the clone Equals the source.
                TemplateDispencer newItem = new TemplateDispencer(item.Id);
                newItem.UpdateData(item);
                return newItem;
            }
        }
        /// <summary>
        /// Copies everything except Id, so an existing object takes over another's content but
        /// keeps its own identity and key.
        /// </summary>
        internal void UpdateData(TemplateDispencer templateDispencer)
        {
            Type = templateDispencer.Type;
            Description = templateDispencer.Description;
            Description2 = templateDispencer.Description2;
            Image = templateDispencer.Image;
        }
    }
}
