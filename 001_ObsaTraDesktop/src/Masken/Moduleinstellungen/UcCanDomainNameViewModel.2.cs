/*
 * Holds the bindable state of a CAN domain name form: a global visibility flag, an optional
 * numeric id, name and description fields, and their labels, each localized under its own property
 * name.
 */
using ObsaTra.Desktop.ViewModels;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public partial class UcCanDomainNameViewModel : MaskeViewModel
    {

        #region Properties

        [Reactive]
        public bool TlpGlobalVisible { get; set; }

        [Reactive]
        public string LblId { get; set; } = Localize(nameof(LblId));

        /// <summary>
        /// A nullable decimal, so the id field can hold no value at all rather than zero.
        /// </summary>
        [Reactive]
        public decimal? NmCanDomainNameId { get; set; }

        [Reactive]
        public string LblName { get; set; } = Localize(nameof(LblName));

        [Reactive]
        public string EdtName { get; set; } 

        [Reactive]
        public string LblDescription { get; set; } = Localize(nameof(LblDescription));

        [Reactive]
        public string EdtDescription { get; set; }


        #endregion Properties
    }
}
