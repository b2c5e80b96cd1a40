/*
 * Shows a location's name, extra text, street, postcode, city and country as settings and value
 * pairs under a two-column header. The table is set to 70 percent width, and count is set to
 * int.MinValue instead of a list size.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export
{
    public class LocationSettingsExport : SmartProductExport
    {
        public LocationSettingsExport(List<ObsaTra.Model.Data.Location> argSmartProducts)
        {
            foreach (var location in argSmartProducts)
            {
                this.smartProducts.Add(location);
            }
            this.name = Ausgabetexte.FormConnectorEnum_LOCATION_SETTINGS;
            this.count = int.MinValue;
            this.SetWidthPercentage(70);
        }

        internal override string[] GetHeader()
        {
            return new string[] { "Einstellungen", "Wert" };
        }

        internal override float[] GetHeaderWidths()
        {
            return new float[] { 1, 2 };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            var actLocation = smartProduct as ObsaTra.Model.Data.Location;
            // Six label and value pairs follow one another, which is twelve cells against the two
            // header columns. The values are the location's text fields as stored.
            return new string[]{
                Ausgabetexte.Name,
                actLocation.Name,
                Ausgabetexte.AdditionalText,
                actLocation.Name2,
                Ausgabetexte.StrasseNummer,
                actLocation.Address,
                Ausgabetexte.Zip,
                actLocation.Zip,
                Ausgabetexte.City,
                actLocation.City,
                Ausgabetexte.Country,
                actLocation.Country,
            };
        }
    }
}
