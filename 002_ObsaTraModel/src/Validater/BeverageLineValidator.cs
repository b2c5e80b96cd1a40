/*
 * Validates beverage lines, each built from one tap layout and its attached valve, flow counter,
 * empty indicator and tap pool. Validate(moduleNr) gathers tap layouts from every module number
 * the domain manager reports as active for the given module, wraps each one in a BeverageLine, and
 * validates it. The per-item check hands each part to one of the sub-validators held in the
 * fields. Valve and flow counter results first go into a new container stored on the component,
 * then get merged into the caller's container.
 */
using ObsaTra.Model.Components;

namespace ObsaTra.Model.Validater
{
    class BeverageLineValidator : TaltanorValidator
    {
        /// <summary>
        /// The sub-validators are created once in the constructor and reused for every line.
        /// </summary>
        private readonly TapLayoutValidator tapLayoutValidator;

        private readonly ValveValidator valveValidator;

        private readonly FlowCounterValidator flowCounterValidator;

        private readonly EmptyIndicatorValidator emptyIndicatorValidator;

        private readonly TapPoolValidator tapPoolValidator;

        public BeverageLineValidator()
        {
            this.tapLayoutValidator = new TapLayoutValidator();
            this.valveValidator = new ValveValidator();
            this.flowCounterValidator = new FlowCounterValidator();
            this.emptyIndicatorValidator = new EmptyIndicatorValidator();
            this.tapPoolValidator = new TapPoolValidator();
        }

        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);
            // Includes every active module number of the domain, so one call can cover tap layouts
            // beyond moduleNr itself.
            var activUploadModuleNrs = GetDataLoader().GetDomainManager().GetActDomainModuleNumbers(moduleNr);
            foreach (var activModuleNr in activUploadModuleNrs)
            {
                var tapLayouts = GetDataLoader().GetTapLayoutCtl().GetReservoir().GetSmartProducts(activModuleNr);
                foreach (var tapLayout in tapLayouts)
                {
                    var beverageLine = new BeverageLine(tapLayout);
                    Validate(beverageLine, taltanorMessageContainer);
                }
            }

            return taltanorMessageContainer;

        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (!(smartProduct is BeverageLine beverageLine))
            {
                taltanorMessageContainer.Add(
                    MessageType.ERROR,
                    smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "BeverageLine"),
                    ""
                );
                return;
            }
            if (beverageLine != null)
            {
                // The tap layout is always checked. The parts below are checked only if the line
                // has them.
                tapLayoutValidator.Validate(beverageLine.TapLayout, taltanorMessageContainer);
                if (beverageLine.Valve != null)
                {
                    // Each validation replaces the valve's stored container, so it keeps only this
                    // run's messages.
                    beverageLine.Valve.TaltanorMessageContainer = new TaltanorMessageContainer("Beverage Line");
                    valveValidator.Validate(beverageLine.Valve, beverageLine.Valve.TaltanorMessageContainer);
                    taltanorMessageContainer.Add(beverageLine.Valve.TaltanorMessageContainer, true);
                }
                if (beverageLine.FlowCounter != null)
                {
                    // The auto-cleaner exclusivity check writes directly into the caller's
                    // container. It runs before the flow counter gets its own fresh container, so
                    // its result does not end up on the component.
                    flowCounterValidator.ValidateAutoCleanerExclusive(beverageLine.FlowCounter, true, taltanorMessageContainer);
                    beverageLine.FlowCounter.TaltanorMessageContainer = new TaltanorMessageContainer("Beverage Line");
                    flowCounterValidator.Validate(beverageLine.FlowCounter, beverageLine.FlowCounter.TaltanorMessageContainer);
                    taltanorMessageContainer.Add(beverageLine.FlowCounter.TaltanorMessageContainer, true);
                }
                if (beverageLine.EmptyIndicator != null)
                {
                    // Empty indicator and tap pool findings go straight into the caller's
                    // container and are not stored on the components.
                    emptyIndicatorValidator.Validate(beverageLine.EmptyIndicator, taltanorMessageContainer);
                }
                if (beverageLine.TapPool != null)
                {
                    tapPoolValidator.Validate(beverageLine.TapPool, taltanorMessageContainer);
                }
            }
        }
    }
}
