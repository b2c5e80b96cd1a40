/*
 * Validates that each CAN display of a module still has a CAN node. The per-item check takes
 * either a CanDisplay or a CircuitBoard carrying one. Any other product, or a board without a
 * display, gets a wrong-type error.
 */
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Validater;

class CanDisplayValidator : TaltanorValidator
{
    internal override TaltanorMessageContainer Validate(Int16 moduleNr)
    {
        var canDisplayCtl = GetDataLoader().GetCanDisplayCtl();
        var taltanorMessageContainer = new TaltanorMessageContainer(Name);
        var canDisplays = canDisplayCtl.GetReservoir().GetSmartProducts(moduleNr);
        foreach (var canDisplay in canDisplays)
        {
            Validate(canDisplay, taltanorMessageContainer);
        }

        return taltanorMessageContainer;
    }

    internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
    {
        CanDisplay canDisplay = smartProduct as CanDisplay;
        if (canDisplay == null)
        {
            // A circuit board is accepted by validating the display it carries.
            if (smartProduct is CircuitBoard circuitBoard)
            {
                canDisplay = circuitBoard.CanDisplay;
            }
            if (canDisplay == null)
            {
                taltanorMessageContainer.Add(
                    MessageType.ERROR,
                    smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "CanDisplay"),
                    ""
                );
                return;
            }
        }
        if (canDisplay.CanNode == null)
        {
            // A missing node is reported at BASIC level, not as an error.
            taltanorMessageContainer.Add(MessageType.BASIC, smartProduct.GetTechnicalDescription(), $": {Ausgabetexte.CanNodeRemoved}");
        }
    }
}
