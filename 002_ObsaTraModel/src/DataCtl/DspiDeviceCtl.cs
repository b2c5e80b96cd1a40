using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    /// <summary>
    /// SmartProductCtl wird über Factory und Reservoir konstruiert.
    /// 
    /// Factory hat behavior und Reservoir hat die Daten verantwortung.
    /// Das ist aufgeteilt wie in dem "Entity-Boundary Objects" Modell.
    /// Das Reservoir stellt die Daten Exklusiv und Schützt die Daten vor "Clients"
    /// Dabei wird mit Referenzen aufeinander aufgebaut und Sperren wann immer nötig.
    /// Hier einmal der Lebenszyklus umrissen:
    /// Factory:    1. Laden von DB
    /// Reservoir:  2. Referenzen zuordnen
    /// Factory:    3. Abgleich alter und neuer Daten: Insert, Update, Delete.
    /// </summary>
    public class DspiDeviceCtl : SmartProductCtl
    {
        public DspiDeviceCtl(DspiDeviceFactory smartFactory, DspiDeviceReservoir smartReservoir)
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal DspiDeviceReservoir GetReservoir()
        {
            return this.smartReservoir as DspiDeviceReservoir;
        }

        /// <summary>
        /// The extra settings are stored under the device's own DBKey; a clone is passed to the
        /// lookup.
        /// </summary>
        internal DspiDevice GetDspiDevice(Device devive)
        {
            DBKey dBKey = DBKey.Clone(devive.DBKey);
            return GetReservoir().GetSmartProduct(dBKey, false);
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen DspiDevice ", smartProduct);
            DspiDevice dspiDevice = (DspiDevice)smartProduct;
            return base.Delete(dspiDevice, preReporting);
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return AlterByIndex(smartProduct);
        }

        /// <summary>
        /// Same pattern as the other reference passes: a failed lookup nulls the device, which is
        /// then logged as serious.
        /// </summary>
        internal void SetDevice(DeviceReservoir deviceReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (DspiDevice dspiDevice in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (dspiDevice.Device != null)
                    {
                        dspiDevice.SetDevice(deviceReservoir
                            .GetSmartProduct(dspiDevice.Device.DBKey, true));
                    }

                    if (dspiDevice.Device == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SetDevice: Devive konnte nicht geladen werden", dspiDevice);
                    }
                }
            }
        }
    }
}
