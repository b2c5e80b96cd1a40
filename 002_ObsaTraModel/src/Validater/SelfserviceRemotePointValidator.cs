/*
 * Checks remote self-service points for serial number consistency, and it can change and store
 * data while doing so. For each remote point whose parameters support a serial number, an empty
 * serial is filled from the serial-number master held in the key-value store. The filled record is
 * then stored through the controller's Alter and logged as a warning. When the serial is still
 * empty, or differs from the master, a warning goes into the container and the passwords in the
 * parameters are reset.
 */
using ObsaTra.DataManager;

namespace ObsaTra.Model.Validater
{
    internal class SelfserviceRemotePointValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);
            if (GetDataLoader().GetSelfserviceRemotePointCtl() != null)
            {
                foreach (Data.SelfserviceRemotePoint item in GetDataLoader().GetSelfserviceRemotePointCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    Validate(item, taltanorMessageContainer);
                }
            }
            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (!(smartProduct is Data.SelfserviceRemotePoint selfserviceRemotePoint))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", nameof(Data.SelfserviceRemotePoint)));
                return;
            }

            if (selfserviceRemotePoint.SelfserviceRemotePointParameter.SupportsSerialNumber())
            {
                // The master serial is read once and used both to fill a missing serial and as the
                // value the serial is compared with.
                var serialNumberMaster = DataLoaderFactory.Instance.GetDataLoader().GetKeyValueStoreCtl().GetSerialNumberMaster();
                var oldCopy = selfserviceRemotePoint.SelfserviceRemotePointParameter;
                if (string.IsNullOrEmpty(selfserviceRemotePoint.SelfserviceRemotePointParameter.Serial))
                {
                    selfserviceRemotePoint.SelfserviceRemotePointParameter.Serial = serialNumberMaster;
                    // The filled-in serial is written back through Alter before the comparison
                    // below runs.
                    DataLoaderFactory.Instance.GetDataLoader().GetSelfserviceRemotePointCtl().Alter(selfserviceRemotePoint, selfserviceRemotePoint.DBKey);
                    LogWriter.Instance.Log(MessageType.WARNING, "Fehlende Seriennummer wurde in die Parameter von selfserviceRemotePoint eingetragen!", selfserviceRemotePoint);
                }
                // A mismatch, or a serial that is still empty after the fill, gives a warning and
                // then resets the passwords held in these parameters.
                if (string.IsNullOrEmpty(selfserviceRemotePoint.SelfserviceRemotePointParameter.Serial) || !oldCopy.Serial.Equals(serialNumberMaster))
                {
                    taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(), Ausgabetexte.SerialNumberIsDifferent);
                    selfserviceRemotePoint.SelfserviceRemotePointParameter.ResetPasswords();
                }
            }
        }
    }
}
