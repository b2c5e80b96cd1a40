/*
 * Holds one step of a template as a JSON string plus a TemplateDataType, keyed by the pair Id and
 * Step. The two setters write those values into Key1 and Key2 of the inherited DB key, so every
 * assignment, including the ones in the constructors, keeps the key in line with them. Clone
 * rebuilds a step through the (id, step) constructor and copies the payload, while UpdateData
 * copies only the payload and leaves both key parts alone. Equals and GetHashCode cover the same
 * four values, so equal steps hash equal.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [Serializable()]
    public class TaltanorTemplateData : SmartProduct, IEquatable<TaltanorTemplateData>
    {
        #region Felder

        private int _id;
        private int _step;

        #endregion Felder

        #region Eigenschaften

        /// <summary>
        /// Die Id - Kein Primärschlüssel
        /// </summary>
        public int Id
        {
            get { return _id; }

            // Writing through this setter is what sets Key1; assigning _id directly would leave
            // the DB key out of date.
            set { _id = value; _dBKey.Key1.KeyInt32 = value; }
        }

        /// <summary>
        /// Step - Kein Primärschlüssel
        /// </summary>
        public int Step
        {
            get { return _step; }

            // Step is the second key part, stored in Key2, so Id and Step together identify a
            // step, e.g. Id 4 with Steps 1, 2 and 3.
            set { _step = value; _dBKey.Key2.KeyInt32 = value; }
        }

        /// <summary>
        /// Data im Json-Format
        /// </summary>
        public string JsonStr { get; set; }

        /// <summary>
        /// Typ, siehe TemplateDataType,
        /// </summary>
        public TemplateDataType TemplateType { get; set; }

        #endregion Eigenschaften

        #region Konstruktor

        /// <summary>
        /// Sentinels: int.MinValue marks Id and Step as not yet assigned, UNKNOWN marks the type,
        /// and "?" marks the payload.
        /// </summary>
        public TaltanorTemplateData() : base()
        {
            Id = int.MinValue;
            Step = int.MinValue;
            TemplateType = TemplateDataType.UNKNOWN;
            JsonStr = "?";
        }

        /// <summary>
        /// Only the key is set here; JsonStr stays null and TemplateType keeps the enum's default
        /// unless the caller assigns them, as Clone does.
        /// </summary>
        public TaltanorTemplateData(int id, int step)
        {
            Id = id;
            Step = step;
        }

        #endregion Konstruktor

        #region Methoden

        public override bool Equals(object obj)
        {
            return Equals(obj as TaltanorTemplateData);
        }

        public override string ToString()
        {
            // Yields e.g. "Step 3 " followed by the text Util.EnumTranslate gives for the type.
            return "Step " + Step.ToString() + " " + Util.EnumTranslate(TemplateType);
        }
        
        public bool Equals(TaltanorTemplateData other)
        {
            return other != null
                   && Id == other.Id
                   && Step == other.Step
                   && JsonStr == other.JsonStr
                   && TemplateType == other.TemplateType;
        }

        public override int GetHashCode()
        {
            var hashCode = 1735437283;
            // _id and Id, like _step and Step, hold the same value, so each is mixed in twice;
            // every hashed value is also compared in Equals.
            hashCode = hashCode * -1521134295 + _id.GetHashCode();
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + _step.GetHashCode();
            hashCode = hashCode * -1521134295 + Step.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(JsonStr);
            hashCode = hashCode * -1521134295 + TemplateType.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Erzeugt eine Kopie der übergebenen Templatedaten.
        /// </summary>
        /// <param name="item">TaltanorTemplateData</param>
        /// <returns>null: wenn item null ist</returns>
        public static TaltanorTemplateData Clone(TaltanorTemplateData item)
        {
            if (item == null)
                return null;

            return new TaltanorTemplateData(item.Id, item.Step)
            {
                JsonStr = item.JsonStr,
                TemplateType = item.TemplateType,
            };
        }
        #endregion Methoden

        #region Updatemethoden

        /// <summary>
        /// Updatet diese Templatedaten auf die übergebenen, darf aber keine Schlüssel updaten.
        /// </summary>
        /// <param name="TaltanorTemplateDatas">Templatedaten, die die neuen Daten enthalten</param>
        internal void UpdateData(TaltanorTemplateData TaltanorTemplateDatas)
        {
            // Id and Step are not assigned here, so both DB key parts stay as they are.
            JsonStr = TaltanorTemplateDatas.JsonStr;
            TemplateType = TaltanorTemplateDatas.TemplateType;
        }
        #endregion Updatemethoden
    }
}
