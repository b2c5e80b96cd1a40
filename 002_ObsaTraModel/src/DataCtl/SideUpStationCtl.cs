/*
 * Manages side-up stations per module and answers whether a CAN number is already taken by one of
 * their valves or empty indicators. For each station, UseCanNumber checks five valve index fields
 * and four empty indicator index fields. Each index is resolved by DBKey in the same module
 * through the valve or empty indicator controller, and the result's Number is compared with the
 * requested number.
 */
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using ObsaTra.Model.Data;
using ObsaTra.Model.Validater;

namespace ObsaTra.Model.DataCtl
{
    public class SideUpStationCtl : SmartProductCtl
    {
        public SideUpStationCtl(SideUpStationFactory smartFactory, SideUpStationReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal SideUpStationReservoir GetReservoir()
        {
            return smartReservoir as SideUpStationReservoir;
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen SideUpStationCtl ", smartProduct);
            SideUpStation smartSideUpStation = (SideUpStation)smartProduct;
            return base.Delete(smartSideUpStation, preReporting);
        }

        internal bool UseCanNumber(short moduleNr, int number)
        {
            bool istIrgendwo = false;
            foreach (SideUpStation smartKS in GetReservoir().GetSmartProducts(moduleNr))
            {
                // Once a match is found, the leading istIrgendwo makes || short-circuit, so later
                // stations trigger no further lookups, although the loop still runs to its end. A
                // module without stations gives false.
                istIrgendwo = istIrgendwo
                    || CheckValveNumber(moduleNr, smartKS.ValveIndexS1, number)
                    || CheckValveNumber(moduleNr, smartKS.ValveIndexV1, number)
                    || CheckValveNumber(moduleNr, smartKS.ValveIndexV2, number)
                    || CheckValveNumber(moduleNr, smartKS.ValveIndexV3, number)
                    || CheckValveNumber(moduleNr, smartKS.ValveIndexV4, number)
                    || CheckEmptyIndicatorNumber(moduleNr, smartKS.EmptyIndexS1, number)
                    || CheckEmptyIndicatorNumber(moduleNr, smartKS.EmptyIndexS2, number)
                    || CheckEmptyIndicatorNumber(moduleNr, smartKS.EmptyIndexS3, number)
                    || CheckEmptyIndicatorNumber(moduleNr, smartKS.EmptyIndexS4, number);
            }
            return istIrgendwo;
        }


        private bool CheckValveNumber(short moduleNr, int valveId, int number)
        {
            // An index without a matching valve yields false rather than an error; the same holds
            // for empty indicators below.
            Valve valve = GetDataLoader().GetValveCtl().GetValve(new DBKey(moduleNr, valveId));
            return valve != null && valve.Number == number;
        }

        private bool CheckEmptyIndicatorNumber(short moduleNr, int emptyIndicatorId, int number)
        {
            EmptyIndicator emptyIndicator = GetDataLoader().GetEmptyIndicatorCtl().GetEmptyIndicator(new DBKey(moduleNr, emptyIndicatorId));
            return emptyIndicator != null && emptyIndicator.Number == number;
        }
    }
}
