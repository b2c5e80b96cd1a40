/*
 * Edits one location's name and address in a form view model. LoadData clones the stored location
 * for the connector's key, or builds a default one when none exists, and keeps a second copy as
 * the baseline for per-field change tracking. DisplayData fills the observable edit fields from
 * the clone. Every edit-field change runs Merken, which sets a dirty flag except while initial
 * values are being displayed. SaveData copies the edit fields back into the clone, then inserts or
 * updates it and resets the form.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcLocationSettingsViewModel : MaskeViewModel
    {
        #region Ausgabefelder

        /// <summary>
        /// Labels are read-only and come straight from Ausgabetexte.
        /// </summary>
        public string LblName
        {
            get
            {
                return Ausgabetexte.Name;
            }
        }

        public string LblName2
        {
            get
            {
                return Ausgabetexte.Zusatz;
            }
        }

        public string LblAddress
        {
            get
            {
                return Ausgabetexte.StrasseNummer;
            }
        }

        public string LblZip
        {
            get
            {
                return Ausgabetexte.Postalcode;
            }
        }

        public string LblCity
        {
            get
            {
                return Ausgabetexte.Ort;
            }
        }

        public string LblCountry
        {
            get
            {
                return Ausgabetexte.Land;
            }
        }

        #endregion

        #region Eingabefelder
        /// <summary>
        /// The generated properties call their OnEdt...Changed hooks at the bottom of the class, so
        /// every edit reaches Merken.
        /// </summary>
        [ObservableProperty]
        private string _edtName;
        [ObservableProperty]
        private string _edtName2;
        [ObservableProperty]
        private string _edtAddress;
        [ObservableProperty]
        private string _edtZip;
        [ObservableProperty]
        private string _edtCity;
        [ObservableProperty]
        private string _edtCountry;
        #endregion

        private readonly LocationCtl locationCtl;
        /// <summary>
        /// cloneLocation is the copy being edited and saved; trackerStart stays as loaded and is
        /// used only by the tracking predicates.
        /// </summary>
        private Location cloneLocation;
        private Location trackerStart;
        private bool newEntry;
        private bool initData;
        private bool dataIsChanged; 

        public UcLocationSettingsViewModel()
        {
            locationCtl = GetDataLoader().GetLocationCtl();

            // Each predicate maps null to empty, so a null edit field and a stored empty string
            // count as unchanged. The predicates read trackerStart, so they must not run before
            // LoadData has set it.
            FeldVerfolgen("lblName", "edtName", () => (EdtName ?? "") != (trackerStart.Name ?? ""));
            FeldVerfolgen("lblName2", "edtName2", () => (EdtName2 ?? "") != (trackerStart.Name2 ?? ""));
            FeldVerfolgen("lblAddress", "edtAddress", () => (EdtAddress ?? "") != (trackerStart.Address ?? ""));
            FeldVerfolgen("lblZip", "edtZip", () => (EdtZip ?? "") != (trackerStart.Zip ?? ""));
            FeldVerfolgen("lblCity", "edtCity", () => (EdtCity ?? "") != (trackerStart.City ?? ""));
            FeldVerfolgen("lblCountry", "edtCountry", () => (EdtCountry ?? "") != (trackerStart.Country ?? ""));
        }

        protected override SmartProduct LoadData()
        {
            initData = true;
            dataIsChanged = false;
            // A null clone marks the entry as new, which then gets a default Location and is
            // inserted on save.
            cloneLocation = Location.Clone(locationCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, false)); 
            newEntry = cloneLocation == null; 
            if (newEntry)
            {
                cloneLocation = new Location("default");
            }
            // Clone im Startzustand erzeugen
            trackerStart = Location.Clone(cloneLocation);
            return null; 
        }

        protected override void DisplayData()
        {
            EdtName = cloneLocation.Name;
            EdtName2 = cloneLocation.Name2;
            EdtAddress = cloneLocation.Address;
            EdtZip = cloneLocation.Zip;
            EdtCity = cloneLocation.City;
            EdtCountry = cloneLocation.Country;
            // initData is cleared only after all six assignments, so their change hooks do not
            // count as user edits.
            initData = false; 
        }

        private void Merken()
        {
            // While loading, field changes leave dataIsChanged false.
            if (!initData)
            {
                dataIsChanged = true;
            }

        }

        protected override void UpdateData()
        {
            // UpdateData has nothing to write back until LoadData has set a clone.
            if (cloneLocation == null)
            {
                return; 
            }

            cloneLocation.Name = Text(EdtName, cloneLocation.Name);
            cloneLocation.Name2 = Text(EdtName2, cloneLocation.Name2);
            cloneLocation.Address = Text(EdtAddress, cloneLocation.Address);
            cloneLocation.Zip = Text(EdtZip, cloneLocation.Zip);
            cloneLocation.City = Text(EdtCity, cloneLocation.City);
            cloneLocation.Country = Text(EdtCountry, cloneLocation.Country);
        }

        public override bool DataChanged()
        {
            // Without a FormConnector no change is reported. Otherwise the clone is synced, but
            // the answer comes only from the dirty flag.
            if (FormConnector == null)
            {
                return false; 
            }
            UpdateData();
            return dataIsChanged; 
        }

        public override bool SaveData()
        {
            UpdateData();
            // The value of newEntry set in LoadData decides between Insert and Update, and Update
            // uses the clone's own DBKey.
            bool result = newEntry ? locationCtl.Insert(cloneLocation) : locationCtl.Update(cloneLocation, cloneLocation.DBKey);
            // ResetData runs whether the write succeeded or not, and the write result is returned
            // afterwards.
            ResetData();
            return result; 
        }

        /// <summary>
        /// Every field hook only forwards to Merken, and the new value is not used.
        /// </summary>
        partial void OnEdtNameChanged(string value)
        {
            Merken();
        }

        partial void OnEdtName2Changed(string value)
        {
            Merken();
        }

        partial void OnEdtAddressChanged(string value)
        {
            Merken();
        }

        partial void OnEdtZipChanged(string value)
        {
            Merken();
        }

        partial void OnEdtCityChanged(string value)
        {
            Merken();
        }

        partial void OnEdtCountryChanged(string value)
        {
            Merken();
        }
    }
}
