using System;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// A template step of the tap layout kind; it adds nothing to TaltanorTemplateData.
    /// </summary>
    [Serializable()]
    public class TaltanorTemplateDataTapLayout : TaltanorTemplateData
    {
        #region Konstruktor

        public TaltanorTemplateDataTapLayout() : base()
        {
        }

        #endregion Konstruktor
    }
}
