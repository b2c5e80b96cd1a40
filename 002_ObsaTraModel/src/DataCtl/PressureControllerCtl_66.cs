/*
 * Extends pressure controller handling to paired controllers, meaning those whose Type
 * MuxPressureController.IsPaired accepts. GetPairPartner finds the partner in the same module.
 * InsertPair and UpdatePair copy the pair parameters from the stand-by controller to the operation
 * controller and then store both. Delete removes the partner first through the base delete and
 * then the requested controller. SetEmptyIndicator resolves only the tap indicator, so the keg
 * reference is neither resolved nor checked.
 */
using System;
using System.Linq;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Data;
using ObsaTra.Model.Reservoir;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.DataCtl
{
    public class PressureControllerCtl_66 : PressureControllerCtl
    {
        public PressureControllerCtl_66(PressureControllerFactory_66 smartFactory, PressureControllerReservoir smartReservoir)
                        : base(smartFactory, smartReservoir)
        {
            
        }

        internal override void SetEmptyIndicator(EmptyIndicatorReservoir emptyIndicatorReservoir)
        {

            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (PressureController pressureController in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (pressureController.EmptyIndicatorTap != null)
                    {
                        pressureController.SetEmptyIndicatorTap(
                                emptyIndicatorReservoir.GetSmartProduct(pressureController.EmptyIndicatorTap.DBKey, true));
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "PressureControllerCtl_66.SetEmptyIndicator: "
                                                + "EmptyIndicator konnte nicht geladen werden", pressureController);
                    }
                }
            }
        }



        internal override PressureController GetPairPartner(PressureController item)
        {
            if (item == null || !MuxPressureController.IsPaired(item.Type))
            {
                return null;
            }

            // Takes the first controller in the module that MuxPressureController.IsPairPartner
            // matches; if there is none the result is null.
            return GetReservoir().GetSmartProducts(item.ModuleNr)
                                 .FirstOrDefault(candidate => MuxPressureController.IsPairPartner(item, candidate));
        }

        internal override bool InsertPair(PressureController standBy, PressureController operation)
        {
            standBy.CopyPairParametersTo(operation);
            // The non-short-circuit & runs the second Insert even when the first fails, and the
            // result is true only if both succeed.
            return Insert(standBy) & Insert(operation);
        }

        internal override bool UpdatePair(PressureController standBy, PressureController operation)
        {
            standBy.CopyPairParametersTo(operation);
            // Same as InsertPair: both updates always run, each under its own DBKey.
            return Update(standBy, standBy.DBKey) & Update(operation, operation.DBKey);
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            PressureController pressureController = smartProduct as PressureController;
            if (pressureController != null && MuxPressureController.IsPaired(pressureController.Type))
            {
                PressureController pairPartner = GetPairPartner(pressureController);
                if (pairPartner != null)
                {
                    // The partner goes through base.Delete rather than this override, so deleting
                    // it does not search for a partner again; its result does not affect the
                    // return value.
                    base.Delete(pairPartner, preReporting);
                }
            }

            return base.Delete(smartProduct, preReporting);
        }
    }
}
