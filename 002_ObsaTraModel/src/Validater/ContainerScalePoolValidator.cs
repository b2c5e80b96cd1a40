/*
 * Validates container scale pools, one module at a time or one pool at a time. When the data's
 * major version is 49 or higher, the minute settings must increase from settle time to debit
 * conversion to minus-credit deletion. Only INFO messages are raised for this. Six values are then
 * checked against named ranges through ValidateRangeValue. A billable key, if one is set, must
 * still exist in the key controller.
 */
using System;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Validater;

internal class ContainerScalePoolValidator : TaltanorValidator
{
    internal override TaltanorMessageContainer Validate(short moduleNr)
    {
        var taltanorMessageContainer = new TaltanorMessageContainer(Name);
        var activeSmartProduct = GetDataLoader().GetContainerScalePoolCtl();
        var containerScalePools = activeSmartProduct.GetReservoir().GetSmartProducts(moduleNr);

        foreach (var containerScalePool in containerScalePools)
        {
            Validate(containerScalePool, taltanorMessageContainer);
        }

        return taltanorMessageContainer;
    }

    internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
    {
        if (!(smartProduct is ContainerScalePool))
        {
            taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}",
                    "ContainerScalePool"));
            return;
        }

        var containerScalePool = smartProduct as ContainerScalePool;

        // The ordering checks run only when GetMajorVersion() is 49 or higher. The range checks
        // below run for every version.
        if (DataLoaderFactory.Instance.GetMajorVersion()>=49)
        {
            // The comparison is strict, so equal values raise INFO. For example, debit conversion
            // 30 with settle 30 is reported, and 31 with 30 is not.
            if (containerScalePool.PoolDebitConversionMinutes<=containerScalePool.PoolSettleMinutes)
            {
                taltanorMessageContainer.Add(MessageType.INFO, Ausgabetexte.PoolDebitConversion + " ("+containerScalePool.PoolDebitConversionMinutes+") " + Ausgabetexte.HastToBeGreaterAs + " " +
                                                          Ausgabetexte.PoolSettleTime +" ("+containerScalePool.PoolSettleMinutes+")");
            }

            // This is checked only when IsPoolActive reports that the minus-credit deletion value
            // is active. Then that value must be strictly greater than the debit conversion
            // minutes.
            if (Mux.MuxMinusCreditDelete.IsPoolActive(containerScalePool.MinusCreditDeleteMinutes) && containerScalePool.MinusCreditDeleteMinutes <= containerScalePool.PoolDebitConversionMinutes)
            {
                taltanorMessageContainer.Add(MessageType.INFO, Ausgabetexte.DebitExpiryTime + " ("+containerScalePool.MinusCreditDeleteMinutes+") " + Ausgabetexte.HastToBeGreaterAs + " " +
                                                          Ausgabetexte.PoolDebitConversion+" ("+containerScalePool.PoolDebitConversionMinutes + ")");
            }
        }

        // Each result of ValidateRangeValue is added to the container. The last three range names
        // carry the _ScaleOpenCargo suffix, so those ranges are looked up by that name.
        taltanorMessageContainer.Add(ValidateRangeValue("OverToleranceMl", containerScalePool.OverToleranceMl));
        taltanorMessageContainer.Add(ValidateRangeValue("OverToleranceMaxMl", containerScalePool.OverToleranceMaxMl));
        taltanorMessageContainer.Add(ValidateRangeValue("OverToleranceRangePercent", containerScalePool.OverToleranceRangePercent));
        taltanorMessageContainer.Add(ValidateRangeValue("MinusCreditDeleteMinutes_ScaleOpenCargo", containerScalePool.MinusCreditDeleteMinutes));
        taltanorMessageContainer.Add(ValidateRangeValue("PoolDebitConversionMinutes_ScaleOpenCargo", containerScalePool.PoolDebitConversionMinutes));
        taltanorMessageContainer.Add(ValidateRangeValue("PoolSettleMinutes_ScaleOpenCargo", containerScalePool.PoolSettleMinutes));

        // A null BillableKey passes. A key whose DBKey is not found by KeyCtl is reported as
        // missing.
        if (containerScalePool.BillableKey!=null && DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl().GetKey(containerScalePool.BillableKey.DBKey)==null)
        {
            taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.BillableKey));
        }
    }
}
