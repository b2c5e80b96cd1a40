/*
 * Checks the pouring devices of a module by handing each one's device to DeviceValidator and
 * merging its findings into the module's container.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Validater
{
    internal class PouringDeviceValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {

            var container = new TaltanorMessageContainer(Name);
            foreach (var pouringDevice in GetDataLoader().GetPouringDeviceCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(pouringDevice, container);
            }

            return container;
        }


        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            var pouringDevice = smartProduct as PouringDevice;
            // A wrong product type or a missing device each add one error and end the check for
            // that product.
            if (pouringDevice == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", nameof(PouringDevice)));
                return;
            }
            if (pouringDevice.Device == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.DrinkArticleTypeEnum_POURER + " " + Ausgabetexte.No + " Device");
                return;
            }
            // A new DeviceValidator is created for each call, and only its messages are copied
            // into the caller's container.
            taltanorMessageContainer.Messages.AddRange(new DeviceValidator().Validate(pouringDevice.Device).Messages);
        }

    }
}
