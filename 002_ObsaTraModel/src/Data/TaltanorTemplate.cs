using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// A named template (for example a pump profile) with an owner and an image; its steps live in
    /// TaltanorTemplateData.
    /// </summary>
    [Serializable()]
    public class TaltanorTemplate : SmartProduct, IEquatable<TaltanorTemplate>
    {
        #region Felder

        private int _id;

        #endregion Felder

        #region Eigenschaften

        /// <summary>
        /// Die Id - Kein Primärschlüssel
        /// </summary>
        public int Id
        {
            get { return _id; }

            // Writing Id also writes DBKey.Key1.
            set { _id = value; _dBKey.Key1.KeyInt32 = value; }
        }

        /// <summary>
        /// Templatetyp
        /// zB Pumpenprofil
        /// </summary>
        public TemplateType Type { get; set; }

        /// <summary>
        /// Der Eigentümer des Templates.
        /// </summary>
        public TemplateOwner Owner { get; set; }

        /// <summary>
        /// Der Bezeichner des Templates.
        /// Der Anwender erkennt hier, was hierein gespeichert ist.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Glas-, Flaschenicon, Weinbild ... was der Admin der App will.
        /// </summary>
        public string Image { get; set; }

        #endregion Eigenschaften

        #region Konstruktor

        public TaltanorTemplate() : base()
        {
            Id = int.MinValue;
        }

        public TaltanorTemplate(int id)
        {
            Id = id;
        }

        #endregion Konstruktor

        #region Methoden

        public override bool Equals(object obj)
        {
            return Equals(obj as TaltanorTemplate);
        }

        /// <summary>
        /// Compares Id, Type, Owner, Description and Image, the same fields that are hashed.
        /// </summary>
        public bool Equals(TaltanorTemplate other)
        {
            return other != null
                   && Id == other.Id
                   && EqualityComparer<TemplateType>.Default.Equals(Type, other.Type)
                   && EqualityComparer<TemplateOwner>.Default.Equals(Owner, other.Owner)
                   && Description == other.Description
                   && Image == other.Image;
        }

        public override int GetHashCode()
        {
            var hashCode = 511598095;
            hashCode = hashCode * -1521134295 + _id.GetHashCode();
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + Owner.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Image);
            return hashCode;
        }

        /// <summary>
        /// Erzeugt eine Kopie des übergebenen Templates.
        /// </summary>
        /// <param name="item">TaltanorTemplates</param>
        /// <returns>null: wenn item null ist</returns>
        public static TaltanorTemplate Clone(TaltanorTemplate item)
        {
            if (item == null)
                return null;

            // Id goes in through the constructor because UpdateData copies only content.
            TaltanorTemplate clone = new TaltanorTemplate(item.Id);
            clone.UpdateData(item);

            return clone;
        }
        #endregion Methoden

        #region Updatemethoden
        internal void UpdateData(TaltanorTemplate taltanorTemplates)
        {
            Description = taltanorTemplates.Description;
            Image = taltanorTemplates.Image;
            Type = taltanorTemplates.Type;
            Owner = taltanorTemplates.Owner;
        }

        #endregion Updatemethoden
    }
}
