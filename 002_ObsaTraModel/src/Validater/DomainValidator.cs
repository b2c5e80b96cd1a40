/*
 * Checks the flow counters and CAN nodes of a module that uses a domain for consistency across the
 * modules the domain manager groups with it. Validate(moduleNr) returns an empty container unless
 * the module uses a domain. Otherwise it flags each domain flow counter that has no CAN node and
 * passes every counter to ValidateFlowCounter, which looks for counters in other modules with the
 * same CAN address. ValidateCanNode is called separately for one node and counts how many nodes on
 * its bus are not marked DoNotTouch. Every finding is written into the caller's message container.
 */
using System;
using System.Linq;
using ObsaTra.Model.Components;

namespace ObsaTra.Model.Validater
{
    internal class DomainValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);

            // Modules without a domain produce no messages, so this early return gives back a
            // container holding only the validator's name.
            if (!GetDataLoader().GetDomainManager().UseDomain(moduleNr))
            {
                return taltanorMessageContainer;
            }

            foreach (Data.FlowCounter flowCounter in GetDataLoader().GetDomainManager().GetDomainFlowCounters(moduleNr, true))
            {
                // A counter without a CAN node gets this serious error here. ValidateFlowCounter
                // then returns at once for it, so it gets no second message.
                if (flowCounter.CanNode == null) 
                {
                    taltanorMessageContainer.Add(MessageType.ERROR_SERIOUS,"DomainValidator.ValidateFlowCounter: In der Domäne gibt es FC ohne CanNodes!");
                }
                ValidateFlowCounter(flowCounter, taltanorMessageContainer);
            }

            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (smartProduct is not Data.EmailAccount)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "EmailAccount"));
                return;
            }
        }

        internal void ValidateFlowCounter(Data.FlowCounter flowCounter, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (flowCounter.CanNode == null)
            {
                return;
            }

            // Duplicate CAN addresses are checked only for counters whose module domain state is
            // single-module. One error is added for each counter in another module with an equal
            // CAN address.
            if (flowCounter.GetModuleDomainState().IsSingleModule)
            {
                foreach (Data.FlowCounter flowCounterOther in GetDataLoader().GetDomainManager().GetDomainFlowCounters(flowCounter.ModuleNr, true))
                {
                    if (flowCounterOther.ModuleNr != flowCounter.ModuleNr && flowCounterOther.EqaulCanAddress(flowCounter) && flowCounter.GetModuleDomainState().IsSingleModule)
                    {
                        taltanorMessageContainer.Add(MessageType.ERROR, flowCounter.GetTechnicalDescription(), "Den gibt es in der DOM mehrmals. Das dürfte nicht sein!");
                    }
                }
            }
        }

        internal void ValidateCanNode(Data.CanNode canNode, TaltanorMessageContainer taltanorMessageContainer)
        {
            // Returns without a message for a null node, an unsaved node (Id int.MinValue) or a
            // module without a domain.
            if (canNode == null || canNode.Id == int.MinValue || !GetDataLoader().GetDomainManager().UseDomain(canNode.ModuleNr))
            {
                return;
            }

            int doNotTouchCount = 0;

            // doNotTouchCount counts the nodes on the same bus whose DoNotTouch is false. Any
            // count other than exactly one, for example 0 or 2, is reported together with that
            // count.
            foreach (Data.CanNode canNodeDom in GetDataLoader().GetDomainManager().GetDomainCanNodes(canNode.ModuleNr, true).Where(x => { return x.BusId.Equals(canNode.BusId); }))
            {
                if (!canNodeDom.DoNotTouch)
                {
                    doNotTouchCount++;
                }
            }

            if (doNotTouchCount != 1)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, canNode.GetTechnicalDescription(), Ausgabetexte.CanNodeDoNotTouchInvalid.Replace("{0}", doNotTouchCount.ToString()));
            }
        }
    }
}
