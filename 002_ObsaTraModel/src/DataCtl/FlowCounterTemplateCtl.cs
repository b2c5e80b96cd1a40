/*
 * Looks up flow counter templates by id, or picks the default one by its name.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    public class FlowCounterTemplateCtl : SmartProductCtl
    {
        public FlowCounterTemplateCtl(FlowCounterTemplateFactory smartFactory, FlowCounterTemplateReservoir smartReservoir)
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal FlowCounterTemplateReservoir GetReservoir()
        {
            return this.smartReservoir as FlowCounterTemplateReservoir;
        }

        /// <summary>
        /// A linear search that returns the first template with the id, or null.
        /// </summary>
        public FlowCounterTemplate GetTemplate(int id)
        {
            foreach(FlowCounterTemplate temp in this.GetReservoir().GetSmartProducts())
            {
                if(temp.Id == id)
                {
                    return temp;
                }
            }
            return null;
        }

        /// <summary>
        /// A template counts as default when its lower-cased name contains "sonstiger". The loop
        /// does not stop early, so with several matches the last one in reservoir order is
        /// returned, and null when none matches.
        /// </summary>
        public FlowCounterTemplate GetDefaultTemplate()
        {
            FlowCounterTemplate defaultTemplate = null;
            foreach(FlowCounterTemplate temp in this.GetReservoir().GetSmartProducts())
            {
                if(temp.Name.ToLower().Contains("sonstiger"))
                {
                    defaultTemplate = temp;
                }
            }
            return defaultTemplate;
        }
    }
}
