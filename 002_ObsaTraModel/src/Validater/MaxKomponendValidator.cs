/*
 * Enforces per-module upper limits on component counts. Validate(short) runs eight independent
 * checks into one shared container: CAN nodes, connected printers, flow counters, empty
 * indicators, valves, scales, scale doors and tap pools. Each check reads a count from its control
 * and compares it with the matching SysParams maximum. When the count is exceeded, it fills the
 * MaxCountReached text with the count, the component label and the limit, and adds one ERROR.
 */
using ObsaTra.DataManager;
namespace ObsaTra.Model.Validater
{

    internal class MaxKomponendValidator : TaltanorValidator
    {
        /// <summary>
        /// The constructor sets PrintKey and a fixed Name, so the container created in Validate
        /// carries that name and not one of its own.
        /// </summary>
        public MaxKomponendValidator()
        {
            PrintKey = true;
            Name = "TaltanorValidator";
        }

        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var result = new TaltanorMessageContainer(Name);
            // One data loader is fetched here and handed to every check, so all eight counts come
            // from the same source.
            var dataLoader = DataLoaderFactory.Instance.GetDataLoader();

            ValidateCanNode(moduleNr, result, dataLoader);
            ValidatePrinter(moduleNr, result, dataLoader);
            ValidateFlowCount(moduleNr, result, dataLoader);
            ValidateEmptyIndicator(moduleNr, result, dataLoader);
            ValidateValve(moduleNr, result, dataLoader);
            ValidateScale(moduleNr, result, dataLoader);
            ValidateScaleDoor(moduleNr, result, dataLoader);
            ValidateTapPool(moduleNr, result, dataLoader);

            return result;
        }

        internal void ValidateTapPool(short moduleNr, TaltanorMessageContainer result, DataLoader dataLoader)
        {
            // The test is >, so a count equal to the limit passes. With a limit of 8, nine tap
            // pools give one error showing count 9 and limit 8. The count is queried a second time
            // to build the message.
            if (dataLoader.GetTapPoolCtl().Count(moduleNr) > SysParams.MaxTapPools)
                result.Add(MessageType.ERROR, Ausgabetexte.MaxCountReached.Replace("{0}", dataLoader.GetTapPoolCtl().Count(moduleNr).ToString()).Replace("{1}", Ausgabetexte.TapPool).Replace("{2}", SysParams.MaxTapPools.ToString()));
        }
        internal void ValidateScaleDoor(short moduleNr, TaltanorMessageContainer result, DataLoader dataLoader)
        {
            if (dataLoader.GetScaleDoorCtl().Count(moduleNr) > SysParams.MaxScaleDoors)
                result.Add(MessageType.ERROR, Ausgabetexte.MaxCountReached.Replace("{0}", dataLoader.GetScaleDoorCtl().Count(moduleNr).ToString()).Replace("{1}", Ausgabetexte.ScaleDoor).Replace("{2}", SysParams.MaxScaleDoors.ToString()));
        }

        internal void ValidateScale(short moduleNr, TaltanorMessageContainer result, DataLoader dataLoader)
        {
            if (dataLoader.GetScaleCtl().Count(moduleNr) > SysParams.MaxScales)
                result.Add(MessageType.ERROR, Ausgabetexte.MaxCountReached.Replace("{0}", dataLoader.GetScaleCtl().Count(moduleNr).ToString()).Replace("{1}", Ausgabetexte.Scales).Replace("{2}", SysParams.MaxScales.ToString()));
        }

        internal void ValidateValve(short moduleNr, TaltanorMessageContainer result, DataLoader dataLoader)
        {
            if (dataLoader.GetValveCtl().Count(moduleNr) > SysParams.MaxValves)
                result.Add(MessageType.ERROR, Ausgabetexte.MaxCountReached.Replace("{0}", dataLoader.GetValveCtl().Count(moduleNr).ToString()).Replace("{1}", Ausgabetexte.Valve).Replace("{2}", SysParams.MaxValves.ToString()));
        }

        internal void ValidateEmptyIndicator(short moduleNr, TaltanorMessageContainer result, DataLoader dataLoader)
        {
            if (dataLoader.GetEmptyIndicatorCtl().Count(moduleNr) > SysParams.MaxEmptyIndicator)
                result.Add(MessageType.ERROR, Ausgabetexte.MaxCountReached.Replace("{0}", dataLoader.GetEmptyIndicatorCtl().Count(moduleNr).ToString()).Replace("{1}", Ausgabetexte.EmptyIndicator).Replace("{2}", SysParams.MaxEmptyIndicator.ToString()));
        }

        internal void ValidateFlowCount(short moduleNr, TaltanorMessageContainer result, DataLoader dataLoader)
        {
            if (dataLoader.GetFlowCounterCtl().Count(moduleNr) > SysParams.MaxFlowCounter)
                result.Add(MessageType.ERROR, Ausgabetexte.MaxCountReached.Replace("{0}", dataLoader.GetFlowCounterCtl().Count(moduleNr).ToString()).Replace("{1}", Ausgabetexte.FlowCounter).Replace("{2}", SysParams.MaxFlowCounter.ToString()));
        }

        internal void ValidatePrinter(short moduleNr, TaltanorMessageContainer result, DataLoader dataLoader)
        {
            // Only printers that the printer control counts as connected are compared with the
            // limit; other printers do not count.
            if (dataLoader.GetPrinterCtl().CountConnectedPrinter(moduleNr) > SysParams.MaxPrinterConnected)
                result.Add(MessageType.ERROR, Ausgabetexte.MaxCountReached.Replace("{0}", dataLoader.GetPrinterCtl().CountConnectedPrinter(moduleNr).ToString()).Replace("{1}", Ausgabetexte.Printer).Replace("{2}", SysParams.MaxPrinterConnected.ToString()));
        }

        internal void ValidateCanNode(short moduleNr, TaltanorMessageContainer result, DataLoader dataLoader)
        {
            // Same scheme as the other checks: {0} receives the counted nodes, {1} the component
            // label and {2} the limit.
            if (dataLoader.GetCanNodeCtl().Count(moduleNr) > SysParams.MaxCanNodes)
                result.Add(MessageType.ERROR, Ausgabetexte.MaxCountReached.Replace("{0}", dataLoader.GetCanNodeCtl().Count(moduleNr).ToString()).Replace("{1}", Ausgabetexte.CanNode).Replace("{2}", SysParams.MaxCanNodes.ToString()));
        }

        /// <summary>
        /// Single products are not checked here; the limits apply only per module.
        /// </summary>
        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer = null)
        {

        }

    }

}
