/*
 * Holds one stored image with its type, owning module, global product id and cloud timestamp,
 * keyed by an Id that the setter also writes into the inherited _dBKey. Update copies every field
 * except Id, and Clone builds on it. Equals and GetHashCode compare and hash the same six values.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class SmartImage : SmartProduct, IEquatable<SmartImage>, IEquatable<DBKey>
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
                // Keeps the base DBKey in step with Id, which Equals(DBKey) relies on.
                _dBKey.Key1.KeyInt32 = value;
            }
        }

        public ImageType Type { get; set; }
        public short OwnerModuleNr { get; set; }
        public int GlobalProdId { get; set; }
        /// <summary>
        /// Outside Update, SetCloudTS is the only way to change it.
        /// </summary>
        public int CloudTS { get; private set; }
        public string Image { get; set; }

        public SmartImage(int id)
        {
            Id = id;
        }

        public SmartImage(DBKey dBKey)
        {
            Id = dBKey.Key1.KeyInt32;
        }

        public SmartImage() { }

        public override bool Equals(object obj)
        {
            return Equals(obj as SmartImage);
        }

        public bool Equals(SmartImage other)
        {
            // CloudTS and the Image string take part, so two instances with the same Id but
            // different timestamps are not equal.
            return other is not null
                && Id.Equals(other.Id)
                && Type.Equals(other.Type)
                && OwnerModuleNr.Equals(other.OwnerModuleNr)
                && GlobalProdId.Equals(other.GlobalProdId)
                && CloudTS.Equals(other.CloudTS)
                && Image == other.Image;
        }

        public bool Equals(DBKey other)
        {
            // Compares only the inherited DBKey with the given key, ignoring image contents.
            return other != null && DBKey.Equals(other);
        }

        public override int GetHashCode()
        {
            int hashCode = 1540187194;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + OwnerModuleNr.GetHashCode();
            hashCode = hashCode * -1521134295 + GlobalProdId.GetHashCode();
            hashCode = hashCode * -1521134295 + CloudTS.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Image);
            return hashCode;
        }

        /// <summary>
        /// Id is left alone; Clone sets it through the constructor before calling this.
        /// </summary>
        internal void Update(SmartImage smartImage)
        {
            Type = smartImage.Type;
            OwnerModuleNr = smartImage.OwnerModuleNr;
            GlobalProdId = smartImage.GlobalProdId;
            CloudTS = smartImage.CloudTS;
            Image = smartImage.Image;
        }

        public static SmartImage Clone(SmartImage item)
        {
            if (item == null) return null;
            SmartImage newSmartImage = new(item.Id);
            newSmartImage.Update(item);
            return newSmartImage;
        }

        internal void SetCloudTS(int cloudTS)
        {
            CloudTS = cloudTS;
        }

        internal bool IsShared()
        {
            // Owner module 0 counts as shared; any other number does not.
            return OwnerModuleNr == 0;
        }

        internal bool IsSystemImage()
        {
            // Relies on the enum order: every ImageType value above PRODUCT_IMAGE counts as a system image.
            return Type > ImageType.PRODUCT_IMAGE;
        }

        internal static string GetTypeName(ImageType type)
        {
            // Four types map to translated texts; any other type, including PRODUCT_IMAGE, falls
            // back to its enum name.
            return type switch
            {
                ImageType.BACKGROUND_IMAGE => Ausgabetexte.BackgroundImage,
                ImageType.SCREENSAVER_LOGO => Ausgabetexte.ScreenSaverLogo,
                ImageType.HEADER_LOGO => Ausgabetexte.HeaderLogo,
                ImageType.SELF_SERVICE_LOGIN => Ausgabetexte.SelfServiceLoginImage,
                _ => type.ToString(),
            };
        }

        internal override DBKey GetSortKey()
        {
            // Sorts by Id alone under a constant first key element of 0.
            return new DBKey(0, Id);
        }

        internal override string GetTopInfo()
        {
            return Id.ToString();
        }

        internal override string GetMiddleInfo()
        {
            return "";
        }
    }
}
