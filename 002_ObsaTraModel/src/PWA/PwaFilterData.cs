/*
 * Builds a searchable table from a tree of operators, their locations and those locations'
 * devices. PwaFilter keeps the tree passed to SetOperators. One of SetOperatorOn, SetLocationOn or
 * SetDeviceOn then picks the row level, sets the eleven column headers and flattens the tree into
 * PwaFilterData rows. GetFilterdData keeps the rows that match the selected operator and location
 * and a case-insensitive text search. SetOperators must come before any SetXOn call, and a SetXOn
 * call must come before GetFilterdData, because the row list is null until it is built; the filter
 * setters take effect at the next GetFilterdData.
 */
namespace ObsaTra.Model.PWA
{
    /// <summary>
    /// One table row: eleven text columns whose meaning depends on the level PwaFilter builds, plus
    /// links back to the source objects that operator and location filtering compare against.
    /// </summary>
    public class PwaFilterData
    {
        /// <summary>
        /// Each column matches, by number, the header of the same number in PwaFilter.
        /// </summary>
        public string? Data01 { get; set; }
        public string? Data02 { get; set; }
        public string? Data03 { get; set; }
        public string? Data04 { get; set; }
        public string? Data05 { get; set; }
        public string? Data06 { get; set; }
        public string? Data07 { get; set; }
        public string? Data08 { get; set; }
        public string? Data09 { get; set; }
        public string? Data10 { get; set; }
        public string? Data11 { get; set; }

        /// <summary>
        /// The operator is always set; which of location and device are also set tells the row's
        /// level.
        /// </summary>
        public PwaOperator PwaOperator { get; set; }
        public PwaLocation? PwaLocation { get; set; }
        public PwaDevice? PwaDevice { get; set; }

        /// <summary>
        /// Operator-level row: location and device stay null, so any location filter excludes it.
        /// </summary>
        public PwaFilterData(PwaOperator pwaOperator)
        {
            this.PwaOperator = pwaOperator;
            this.PwaLocation = null;
            this.PwaDevice = null;
        }

        public PwaFilterData(PwaOperator pwaOperator, PwaLocation pwaLocation)
        {
            this.PwaOperator = pwaOperator;
            this.PwaLocation = pwaLocation;
            this.PwaDevice = null;
        }

        /// <summary>
        /// A device-level row keeps its operator and location, so the operator and location filters
        /// still apply to it.
        /// </summary>
        public PwaFilterData(PwaOperator pwaOperator, PwaLocation? pwaLocation, PwaDevice? pwaDevice)
        {
            this.PwaOperator = pwaOperator;
            this.PwaLocation = pwaLocation;
            this.PwaDevice = pwaDevice;
        }

    }


    /// <summary>
    /// Holds the source tree, the current level flags, the built rows and the filter criteria.
    /// Headers and rows change together in the SetXOn methods.
    /// </summary>
    public class PwaFilter
    {
        /// <summary>
        /// The SetXOn methods set exactly one of the three level flags. CrtFilterData checks each
        /// flag on its own, so rows of several levels would mix if more than one were true.
        /// </summary>
        internal bool Operator { get; private set; }
        internal bool Location { get; private set; }
        private bool Device { get; set; }

        /// <summary>
        /// Set by reference in SetOperators and read by CrtFilterData; it is null until then.
        /// </summary>
        private List<PwaOperator> SourceData;
        /// <summary>
        /// Search text, "" by default, which matches every row.
        /// </summary>
        private string FilterText { get; set; }

        /// <summary>
        /// Rows built by CrtFilterData. The list is null until a SetXOn call and is replaced whole
        /// on each call.
        /// </summary>
        private List<PwaFilterData> FilterData;

        /// <summary>
        /// A null selection means no restriction; otherwise GetFilterdData compares it with Equals.
        /// </summary>
        internal PwaOperator? FilterOperator { get; private set; }
        internal PwaLocation? FilterLocation { get; private set; }

        internal bool PwaFilterOnlyOnline { get; set; }

        internal string? DataHeader01 { get; private set; }
        internal string? DataHeader02 { get; private set; }
        internal string? DataHeader03 { get; private set; }
        internal string? DataHeader04 { get; private set; }
        internal string? DataHeader05 { get; private set; }
        internal string? DataHeader06 { get; private set; }
        internal string? DataHeader07 { get; private set; }
        internal string? DataHeader08 { get; private set; }
        internal string? DataHeader09 { get; private set; }
        internal string? DataHeader10 { get; private set; }
        internal string? DataHeader11 { get; private set; }

        public PwaFilter(bool pwaFilterOnlyOnline)
        {
            this.FilterText = "";
            this.SourceData = null;
            this.FilterData = null;
            this.PwaFilterOnlyOnline = pwaFilterOnlyOnline;
        }

        /// <summary>
        /// False when no operator list was set or when it is empty; null entries still count toward
        /// the total.
        /// </summary>
        public bool HasData()
        {
            return (SourceData != null && SourceData.Count() > 0);
        }


        /// <summary>
        /// Rebuilds all rows from SourceData at the current level. It skips null operators,
        /// locations and devices, and operators or locations that have no child list. Example: in
        /// location mode, an operator with two locations, one of them null, gives one row.
        /// </summary>
        private void CrtFilterData()
        {
            FilterData = new List<PwaFilterData>();

            foreach (PwaOperator pwaOperator in SourceData)
            {
                if (pwaOperator != null)
                {
                    if (Operator)
                    {
                        PwaFilterData pwaFilterData = new PwaFilterData(pwaOperator);
                        pwaFilterData.Data01 = pwaOperator.Name;
                        pwaFilterData.Data02 = pwaOperator.Street;
                        pwaFilterData.Data03 = pwaOperator.Postalcode;
                        pwaFilterData.Data04 = pwaOperator.City;
                        pwaFilterData.Data05 = pwaOperator.CountryIso2;
                        pwaFilterData.Data06 = pwaOperator.ContactEMail;
                        pwaFilterData.Data07 = pwaOperator.ContactPhone;
                        pwaFilterData.Data08 = pwaOperator.Description;
                        pwaFilterData.Data09 = "";
                        pwaFilterData.Data10 = "";
                        pwaFilterData.Data11 = "";
                        FilterData.Add(pwaFilterData);
                    }

                    // Location rows carry their operator, so filtering by operator also works in
                    // this mode.
                    if (Location)
                    {
                        if (pwaOperator.Locations != null)
                        {
                            foreach (PwaLocation pwaLocation in pwaOperator.Locations)
                            {
                                if (pwaLocation != null)
                                {
                                    PwaFilterData pwaFilterData = new PwaFilterData(pwaOperator, pwaLocation);
                                    pwaFilterData.Data01 = pwaLocation.Name;
                                    pwaFilterData.Data02 = pwaLocation.Street;
                                    pwaFilterData.Data03 = pwaLocation.Postalcode;
                                    pwaFilterData.Data04 = pwaLocation.City;
                                    pwaFilterData.Data05 = pwaLocation.CountryIso2;
                                    pwaFilterData.Data06 = pwaLocation.ContactEMail;
                                    pwaFilterData.Data07 = pwaLocation.ContactPhone;
                                    pwaFilterData.Data08 = pwaLocation.Description;
                                    pwaFilterData.Data09 = "";
                                    pwaFilterData.Data10 = "";
                                    pwaFilterData.Data11 = "";
                                    FilterData.Add(pwaFilterData);
                                }
                            }
                        }
                    }

                    // As in the location branch, null locations inside the list are skipped
                    // here.
                    if (Device && pwaOperator.Locations != null)
                    {
                        PwaFilterData? pwaFilterData;
                        foreach (PwaLocation pwaLocation in pwaOperator.Locations)
                        {
                            if (pwaLocation != null && pwaLocation.Devices != null)
                            {
                                foreach (PwaDevice pwaDevice in pwaLocation.Devices)
                                {
                                    if (pwaDevice != null)
                                    {
                                        // Device rows repeat their location's name and address in
                                        // columns 6 to 9, so the text search finds devices by
                                        // location too.
                                        pwaFilterData = new PwaFilterData(pwaOperator, pwaLocation, pwaDevice);
                                        // Data01 is null when the device has no id, and ConcatData
                                        // then adds nothing for that column.
                                        pwaFilterData.Data01 = pwaDevice.Id?.ToString();
                                        pwaFilterData.Data02 = pwaDevice.HwPlattform;
                                        pwaFilterData.Data03 = pwaDevice.GetSoftwareVersion();
                                        pwaFilterData.Data04 = pwaDevice.SerialNumber.ToString();
                                        pwaFilterData.Data05 = pwaDevice.Name;
                                        pwaFilterData.Data06 = pwaLocation.Name;
                                        pwaFilterData.Data07 = pwaLocation.Street;
                                        pwaFilterData.Data08 = pwaLocation.Postalcode;
                                        pwaFilterData.Data09 = pwaLocation.City;
                                        pwaFilterData.Data10 = pwaDevice.IsOnline().ToString();

                                        pwaFilterData.Data11 = GetInterconnectionType(pwaDevice.InterconnectionType);

                                        FilterData.Add(pwaFilterData);
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null and -1 give "", 1 to 4 give "A", "CD", "D" and "C", and any other value gives "?".
        /// </summary>
        private string GetInterconnectionType(int? interconnectionType)
        {
            if (interconnectionType == null || interconnectionType == -1)
            {
                return "";
            }

            if (interconnectionType == 1)
            {
                return "A";
            }

            if (interconnectionType == 2)
            {
                return "CD";
            }

            if (interconnectionType == 3)
            {
                return "D";
            }

            if (interconnectionType == 4)
            {
                return "C";
            }

            return "?";

        }

        /// <summary>
        /// Stores the list by reference without rebuilding the rows, so a SetXOn call is needed
        /// afterwards to show the new data.
        /// </summary>
        public void SetOperators(List<PwaOperator> pwaOperators)
        {
            this.SourceData = pwaOperators;
        }

        /// <summary>
        /// Joins the eleven columns with no separator and lowercases the result, so a search can
        /// match across a column boundary: Data01 "Ab" and Data02 "cd" match "bc". Null columns add
        /// nothing.
        /// </summary>
        private string ConcatData(PwaFilterData data)
        {
            return $"{data.Data01}{data.Data02}{data.Data03}{data.Data04}{data.Data05}{data.Data06}{data.Data07}{data.Data08}{data.Data09}{data.Data10}{data.Data11}".ToLower();
        }

        /// <summary>
        /// Keeps the rows whose operator and location equal the selected ones, or all rows when a
        /// selection is null, then applies the text search. PwaOperator and PwaLocation define no
        /// Equals override, so a match needs the same object from the tree. Example: with a
        /// location selected, every operator-level row, whose location is null, is dropped.
        /// </summary>
        internal List<PwaFilterData> GetFilterdData()
        {
            List<PwaFilterData> ret = new List<PwaFilterData>();

            foreach (PwaFilterData filterData in FilterData)
            {
                if ((FilterOperator == null || FilterOperator.Equals(filterData.PwaOperator)) &&
                    (FilterLocation == null || FilterLocation.Equals(filterData.PwaLocation)))
                {
                    // Both sides are lowercased with the current culture before Contains compares
                    // them.
                    if (FilterText.Length == 0 || ConcatData(filterData).Contains(this.FilterText.ToLower()))
                    {
                        ret.Add(filterData);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Operator mode shows name, address, country, contact and description in columns 1 to 8
        /// and leaves columns 9 to 11 empty.
        /// </summary>
        internal void SetOperatorOn()
        {
            Operator = true;
            Location = false;
            Device = false;
            DataHeader01 = Ausgabetexte.Name;
            DataHeader02 = Ausgabetexte.Street;
            DataHeader03 = Ausgabetexte.Postalcode;
            DataHeader04 = Ausgabetexte.City;
            DataHeader05 = Ausgabetexte.Land;
            DataHeader06 = Ausgabetexte.EMailAdress;
            DataHeader07 = Ausgabetexte.PhoneNumber;
            DataHeader08 = Ausgabetexte.Description;
            DataHeader09 = "";
            DataHeader10 = "";
            DataHeader11 = "";
            CrtFilterData();
        }

        /// <summary>
        /// Location rows fill the same columns as operator rows, so this mode uses the same
        /// headers.
        /// </summary>
        internal void SetLocationOn()
        {
            Operator = false;
            Location = true;
            Device = false;
            DataHeader01 = Ausgabetexte.Name;
            DataHeader02 = Ausgabetexte.Street;
            DataHeader03 = Ausgabetexte.Postalcode;
            DataHeader04 = Ausgabetexte.City;
            DataHeader05 = Ausgabetexte.Land;
            DataHeader06 = Ausgabetexte.EMailAdress;
            DataHeader07 = Ausgabetexte.PhoneNumber;
            DataHeader08 = Ausgabetexte.Description;
            DataHeader09 = "";
            DataHeader10 = "";
            DataHeader11 = "";
            CrtFilterData();
        }

        /// <summary>
        /// These headers follow the column order of the device branch in CrtFilterData.
        /// </summary>
        internal void SetDeviceOn()
        {
            Operator = false;
            Location = false;
            Device = true;
            DataHeader01 = Ausgabetexte.API_Device + " ID";
            DataHeader02 = Ausgabetexte.HwPlattform;
            DataHeader03 = Ausgabetexte.Version;
            DataHeader04 = Ausgabetexte.SerialNumber;
            DataHeader05 = Ausgabetexte.Name;
            DataHeader06 = Ausgabetexte.API_Location;
            DataHeader07 = Ausgabetexte.Street;
            DataHeader08 = Ausgabetexte.Postalcode;
            DataHeader09 = Ausgabetexte.City;
            DataHeader10 = Ausgabetexte.Online;
            DataHeader11 = Ausgabetexte.Typ;

            CrtFilterData();
        }

        /// <summary>
        /// Replaces both selections together without rebuilding the rows; GetFilterdData applies
        /// them on its next call.
        /// </summary>
        internal void SetFilter(PwaOperator pwaOperator, PwaLocation pwaLocation)
        {
            this.FilterOperator = pwaOperator;
            this.FilterLocation = pwaLocation;
        }

        /// <summary>
        /// The text is stored as given and is lowercased only when compared.
        /// </summary>
        internal void SetFilter(string txtFilter)
        {
            this.FilterText = txtFilter;
        }

    }
}
