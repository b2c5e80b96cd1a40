/*
 * Counts the CAN bus terminations of a system and warns when MuxCanTermination.ShouldWarn rejects
 * the totals. Validate takes the domain path when the domain manager uses a domain for the module,
 * and the single-module path otherwise. Both paths add modules with CanTermination set and CAN
 * nodes whose circuit board reports a termination state. They keep a total of terminations, a
 * total of known states and a text that lists every terminated place. The counters and the text
 * are passed by ref through CountModule and CountCanNode, so one set of totals spans all modules
 * and nodes.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.Validater
{
    internal class CanTerminationValidater : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            TaltanorMessageContainer TaltanorMessageContainer = new TaltanorMessageContainer(Name);

            if (DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().UseDomain(moduleNr))
                ValidateDomain(moduleNr, TaltanorMessageContainer);
            else
                ValidateNoDomain(moduleNr, TaltanorMessageContainer);

            return TaltanorMessageContainer;
        }

        private void ValidateDomain(Int16 moduleNr, TaltanorMessageContainer taltanorMessageContainer)
        {
            // When no CAN domain exists at all, nothing is checked, even though the module uses a
            // domain.
            if (DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl().GetReservoir().GetSmartProducts().Count() == 0)
                return;

            int countTermination = 0,
                countKnow = 0;
            string info = "";

            foreach (Int16 nr in GetDataLoader().GetDomainManager().GetActDomainModuleNumbers(moduleNr))
            {
                Module domainModule = GetDataLoader().GetModuleCtl().GetModule(nr);

                if (domainModule == null)
                {
                    // An unknown module number stops the whole check: the serious error is added
                    // and no termination warning is produced.
                    taltanorMessageContainer.Add(MessageType.ERROR_SERIOUS, "CanTerminationValidater.ValidateDomain(): Ein Module mit der Nummer " + nr + " gibt es nicht");
                    return;
                }

                CountModule(domainModule, $"Modul " + domainModule.ModuleNr, ref countTermination, ref countKnow, ref info);
            }

            foreach (CanNode CanNode in DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().GetDomainCanNodes(moduleNr, true))
            {
                // Nodes marked DoNotTouch add nothing to either count.
                if (CanNode.DoNotTouch == false)   //Diese Boards werden NIE automatisch Terminiert                
                    CountCanNode(CanNode, $"CAN " + CanNode.Description + " (Modul " + CanNode.ModuleNr + ")", ref countTermination, ref countKnow, ref info);
            }

            if (MuxCanTermination.ShouldWarn(countTermination, countKnow))
            {
                taltanorMessageContainer.Add(MessageType.WARNING, $"Das System (Domäne) sollte 2 mal Terminiert sein. Die Anzahl der Terminierungen beträgt aber {countTermination}");
                if (!string.IsNullOrEmpty(info))
                    taltanorMessageContainer.Add(MessageType.WARNING, info.ToString());
            }
        }

        private void ValidateNoDomain(Int16 moduleNr, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl().GetReservoir().GetSmartProducts(moduleNr).Count() == 0)
                return;

            int countTermination = 0,
                countKnow = 0;
            string info = "";

            // The module may be null here, in which case CountModule adds nothing. Unlike the
            // domain path, DoNotTouch nodes are not skipped below.
            CountModule(GetDataLoader().GetModuleCtl().GetModule(moduleNr), "Modul " + moduleNr, ref countTermination, ref countKnow, ref info);

            foreach (CanNode CanNode in DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                CountCanNode(CanNode, "CAN " + CanNode.Description, ref countTermination, ref countKnow, ref info);
            }

            if (MuxCanTermination.ShouldWarn(countTermination, countKnow))
            {
                taltanorMessageContainer.Add(MessageType.WARNING, $"Das System sollte 2 mal Terminiert sein. Die Anzahl der Terminierungen beträgt aber {countTermination}");
                if (!string.IsNullOrEmpty(info))
                    taltanorMessageContainer.Add(MessageType.WARNING, info.ToString());
            }
        }

        private static void CountModule(Module module, string label, ref int countTermination, ref int countKnown, ref string info)
        {
            if (module != null && module.CanTermination)
            {
                // Each terminated place appends "label | ", so two hits give text such as "Modul 3
                // | CAN X | " with a trailing separator.
                info += label + " | ";
                countTermination++;
                countKnown++;
            }
        }

        private void CountCanNode(CanNode CanNode, string label, ref int countTermination, ref int countKnown, ref string info)
        {
            CanTerminationState canTerminationState = GetDataLoader().GetCircuitBoardCtl().GetTerminationState(CanNode);

            // Only NOT_TERMINATED and TERMINATED are known states; any other state counts toward
            // neither total, so countKnown can stay below the number of nodes. A terminated module
            // always counts as known.
            switch (canTerminationState)
            {
                case CanTerminationState.NOT_TERMINATED:
                    countKnown++;
                    break;
                case CanTerminationState.TERMINATED:
                    info += label + " | ";
                    countTermination++;
                    countKnown++;
                    break;
                default:
                    break;
            }
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // Reruns the whole-module check for the product's module number, cast to Int16, and
            // appends its messages; the product itself is not inspected in any other way.
            taltanorMessageContainer.Messages.AddRange(Validate((Int16)smartProduct.ModuleNr).Messages);
        }
    }
}
