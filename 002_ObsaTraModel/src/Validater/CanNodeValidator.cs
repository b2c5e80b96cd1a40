/*
 * Checks CAN nodes of a module and the CAN addresses of valves, flow counters and empty
 * indicators, and writes its findings into a TaltanorMessageContainer. Validate(moduleNr) creates
 * one container named after the validator, passes each CanNode of the module to the per-product
 * Validate, and returns the container. The per-product check accepts a CanNode or a CircuitBoard
 * that carries one, tests bus id, description and product code, and then hands the node to a
 * DomainValidator. ValidateSmartCanAddress is a separate entry point that looks for another item
 * with the same number on the same CAN node, using the domain manager's lists.
 */
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Validater
{
    internal class CanNodeValidator : TaltanorValidator
    {
        /// <summary>
        /// One DomainValidator is created with the instance and reused for every node this
        /// validator checks.
        /// </summary>
        private readonly DomainValidator domainValidator = new();

        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            TaltanorMessageContainer TaltanorMessageContainer = new TaltanorMessageContainer(Name);

            foreach (CanNode CanNode in GetDataLoader().GetCanNodeCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(CanNode, TaltanorMessageContainer);
            }

            return TaltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // A CanNode is used as it is and a CircuitBoard is unwrapped to its CanNode; anything
            // else, or a CircuitBoard whose CanNode is null, adds one ERROR and skips all further
            // checks.
            CanNode cn = smartProduct as CanNode;
            if (cn == null)
            {
                CircuitBoard cb = smartProduct as CircuitBoard;
                if (cb != null)
                {
                    cn = cb.CanNode;
                }
                if (cn == null)
                {
                    // {0} receives the product's technical description and {1} the expected type
                    // name.
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "CanNode"));
                    return;
                }
            }

            // Both 0 and Int32.MinValue count as no CAN address entered.
            if (cn.BusId == 0 || cn.BusId == Int32.MinValue)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingInput.Replace("{0}", Ausgabetexte.CanAddress));
            // The text is trimmed first, so null, empty and whitespace-only descriptions all count
            // as missing.
            if (string.IsNullOrEmpty(cn.Description?.Trim()))
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingInput.Replace("{0}", Ausgabetexte.Description));
            // The product code is padded to eight characters with leading zeros before the
            // compare, so a code of 3030303 becomes "03030303" and matches; a match adds only an
            // INFO, not an error.
            if (cn.ProductCode.ToString().PadLeft(8, '0').CompareTo("03030303") == 0)
                taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), $"CAN-Teilnehmer {cn.DisplayMember}: Bitte Firmware prüfen");

            // This runs after the local checks, so the domain findings follow them in the
            // container.
            domainValidator.ValidateCanNode(cn, taltanorMessageContainer);
        }

        internal void ValidateSmartCanAddress(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // A null product adds no message.
            if (smartProduct == null)
                return;


            if (smartProduct is Valve)
            {
                Valve valve = (Valve)smartProduct;
                // An item with an empty DBKey has not been stored yet, so any item on the same CAN
                // node with the same number is a clash.
                if (valve.DBKeyIsEmpty())
                {
                    if (GetDataLoader().GetDomainManager().GetDomainValves(valve.CanNode).FirstOrDefault(X => X.Number == valve.Number) != null)
                        taltanorMessageContainer.Add(MessageType.ERROR, "Es gibt bereits ein Ventil für den Bus:" + valve.GetBusDescription());
                }
                else
                {
                    // For a stored valve the saved copy is loaded by DBKey; the duplicate search
                    // runs only when the saved CAN address differs from the edited one, and it
                    // ignores matches in the valve's own module.
                    Valve vorValve = GetDataLoader().GetValveCtl().GetValve(valve.DBKey);

                    if (vorValve != null && !vorValve.EqaulCanAddress(valve))
                        if (GetDataLoader().GetDomainManager().GetDomainValves(valve.CanNode).FirstOrDefault(X => (X.Number == valve.Number) && (!X.ModuleNr.Equals(valve.ModuleNr))) != null)
                            taltanorMessageContainer.Add(MessageType.ERROR, "Es gibt bereits ein Ventil für den Bus:" + valve.GetBusDescription());
                }
            }

            if (smartProduct is FlowCounter)
            {
                FlowCounter flowCounter = (FlowCounter)smartProduct;
                // Same rule as for valves: an unsaved counter clashes with any counter of the same
                // number on the node, a saved one only when its address changed and the match lies
                // in another module.
                if (flowCounter.DBKeyIsEmpty())
                {
                    if (GetDataLoader().GetDomainManager().GetDomainFlowCounters(flowCounter.CanNode).FirstOrDefault(X => X.Number == flowCounter.Number) != null)
                        taltanorMessageContainer.Add(MessageType.ERROR, "Es gibt bereits einen FlowCounter für den Bus:" + flowCounter.GetBusDescription());
                }
                else
                {
                    FlowCounter vorflowCounter = GetDataLoader().GetFlowCounterCtl().GetFlowCounter(flowCounter.DBKey);
                    if (vorflowCounter != null && !vorflowCounter.EqaulCanAddress(flowCounter))
                        if (GetDataLoader().GetDomainManager().GetDomainFlowCounters(flowCounter.CanNode).FirstOrDefault(X => (X.Number == flowCounter.Number) && (!X.ModuleNr.Equals(flowCounter.ModuleNr))) != null)
                            taltanorMessageContainer.Add(MessageType.ERROR, "Es gibt bereits einen FlowCounter für den Bus:" + flowCounter.GetBusDescription());
                }
            }

            if (smartProduct is EmptyIndicator)
            {
                EmptyIndicator emptyIndicator = (EmptyIndicator)smartProduct;

                // Subscriber empty indicators are skipped entirely; only non-subscribers are
                // compared, and only against other non-subscribers.
                if (emptyIndicator.IsSubscriber == false)
                {
                    if (emptyIndicator.DBKeyIsEmpty())
                    {
                        // This lookup is narrowed by both the CanNode and the BusId of the
                        // indicator.
                        if (GetDataLoader().GetDomainManager().GetDomainEmptyIndicators(emptyIndicator.CanNode, emptyIndicator.BusId, true).FirstOrDefault(X => X.Number == emptyIndicator.Number && X.IsSubscriber == false) != null)
                        {
                            taltanorMessageContainer.Add(MessageType.ERROR, "Es gibt bereits einen Leermelder für den Bus:" + emptyIndicator.GetBusDescription());
                            return;
                        }
                    }
                    else
                    {
                        EmptyIndicator vorEmptyIndicator = GetDataLoader().GetEmptyIndicatorCtl().GetEmptyIndicator(emptyIndicator.DBKey);

                        if (vorEmptyIndicator != null && !vorEmptyIndicator.EqaulCanAddress(emptyIndicator))
                            if (GetDataLoader().GetDomainManager().GetDomainEmptyIndicators(emptyIndicator.CanNode, emptyIndicator.BusId, true).FirstOrDefault(X => ((X.Number == emptyIndicator.Number) && (!X.ModuleNr.Equals(emptyIndicator.ModuleNr))) && X.IsSubscriber == false) != null)
                            {
                                taltanorMessageContainer.Add(MessageType.ERROR, "Es gibt bereits einen Leermelder für den Bus:" + emptyIndicator.GetBusDescription());
                                return;
                            }
                    }
                }

            }



        }

    }
}
