
/*
 * Checks the self-service points of a module for a consistent set of linked devices and reports
 * each problem as an error in a message container. The module-wide Validate takes every point of
 * that module from the point controller's reservoir and passes it to the per-product Validate,
 * which writes into the same container. If no controller is loaded, the container comes back
 * empty. The checks do not stop at the first failure, so one point can yield several messages.
 */
namespace ObsaTra.Model.Validater
{
    internal class SelfservicePointValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);
            if (GetDataLoader().GetSelfservicePointCtl() != null)
            {
                foreach (Data.SelfservicePoint item in GetDataLoader().GetSelfservicePointCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    Validate(item, taltanorMessageContainer);
                }
            }
            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // A null product is skipped silently and adds no message.
            if (smartProduct == null)
                return;
            if (!(smartProduct is Data.SelfservicePoint selfservicePoint))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", nameof(Data.SelfservicePoint)));
                return;
            }

            // The lock check and the remote-point check are independent, so a point lacking both
            // gets two errors.
            if (selfservicePoint.LockDisplayLock == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.Lock));
            }
            if (selfservicePoint.SelfserviceRemotePoint == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.FormConnectorEnum_SELFSERVICE_REMOTE_POINT));
            }

            // A scanner is required only when a remote point is set and its service type is
            // neither a ZVT terminal nor MDB. With no remote point, the error above already covers
            // it and the scanner is not looked at.
            if (selfservicePoint.SelfserviceRemotePoint != null && !Mux.MuxSelfServiceRemotePoint.IsZvtTerminal(selfservicePoint.SelfserviceRemotePoint.ServiceType) && selfservicePoint.SelfserviceRemotePoint.ServiceType != SelfserviceRemotePointEnum.MDB)
            {
                if (!Mux.MuxSelfservicePoint.IsBridge(selfservicePoint.PointType))
                {
                    // An Id of -1 counts as no scanner chosen, the same as null.
                    if(selfservicePoint.Scanner == null || selfservicePoint.Scanner.Id == -1)
                    {
                        taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.Scanner));
                    }
                    else
                    {
                        // Each entry among the code-capture controller's used scanners with the
                        // same Id adds its own error, so two matching entries give two messages.
                        foreach (Data.Scanner scanner in GetDataLoader().GetCodeCapDeviceCtl().GetUsedScanner())
                        {
                            if (scanner.Id.Equals(selfservicePoint.Scanner.Id))
                            {
                                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), selfservicePoint.Scanner.DisplayMember + " " + Ausgabetexte.IsAlreadyUsed + " " + Ausgabetexte.FormConnectorEnum_CODE_CAP);
                            }
                        }
                    }
                }
            }
            // Only service types that can be assigned to a service point restrict the point type;
            // for all other service types any point type passes.
            if (selfservicePoint.SelfserviceRemotePoint != null
                && Mux.MuxSelfServiceRemotePoint.IsAssignableToServicePoint(selfservicePoint.SelfserviceRemotePoint.ServiceType)
                && !Mux.MuxSelfServiceRemotePoint.IsPointTypeAllowed(selfservicePoint.SelfserviceRemotePoint.ServiceType, selfservicePoint.PointType))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.PointTypeNotAllowedForRemotePoint.Replace("{0}", Util.EnumTranslate(selfservicePoint.PointType)).Replace("{1}", Util.EnumTranslate(selfservicePoint.SelfserviceRemotePoint.ServiceType)));
            }
            if (Mux.MuxSelfservicePoint.IsUniposBranchcodeRelevant(selfservicePoint.PointType))
            {
                // The branch code is read back from the stored Parameters. An empty or
                // whitespace-only value counts as missing.
                var selfservicePointParameter = Data.SelfservicePointParameter.LoadParameter(selfservicePoint.Parameters);
                if(string.IsNullOrWhiteSpace(selfservicePointParameter.UniposBranchcode))
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingThing_i.Replace("{0}", "UniPOS Branchcode"), "");
                }
            }
        }
    }
}
