/*
 * Manages the numbered steps of tap templates, keyed by template Id and Step. AppendStep numbers a
 * new step after the highest existing one, and GetTemplateDataSteps returns a template's steps in
 * Step order. GetTemplateSubDataSteps splits a tap layout into the parts a step can hold.
 */
namespace ObsaTra.Model.DataCtl
{
    using ObsaTra.Model.Data;
    using ObsaTra.Model.DataFactory;
    using ObsaTra.Model.Reservoir;
    using System.Collections.Generic;
    using System.Linq;

    public class TaltanorTemplateDataCtl : TaltanorSystemCtl
    {
        public TaltanorTemplateDataCtl(TaltanorTemplateDataFactory smartFactory, TaltanorTemplateDataReservoir smartReservoir) : base()
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal TaltanorTemplateDataReservoir GetReservoir()
        {
            return this.smartReservoir as TaltanorTemplateDataReservoir;
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            TaltanorTemplateData templateData = smartProduct as TaltanorTemplateData;

            // int.MinValue marks an unset step, and it is stored as 0, the first step.
            if (templateData.Step == int.MinValue)
            {
                templateData.Step = 0;
            }


            return this.AlterByIndex(templateData);
        }

        internal int GetMaxStep(int id)
        {
            // DefaultIfEmpty(-1) makes a template without steps report -1, so AppendStep starts it
            // at 0. With steps 0, 1 and 2 the result is 2, and the next step is 3.
            return this.GetReservoir().GetSmartProducts().Where(x => x.Id.Equals(id)).Select(y => y.Step).DefaultIfEmpty(-1).Max();
        }

        internal bool AppendStep(TaltanorTemplate taltanorTemplate, TaltanorTemplateData step)
        {
            step.Id = taltanorTemplate.Id;
            step.Step = this.GetMaxStep(step.Id) + 1;
            return this.Insert(step);
        }

        internal List<TaltanorTemplateData> GetTemplateDataSteps(TaltanorTemplate taltanorTemplate)
        {
            return this.GetReservoir().GetSmartProducts().Where(x => x.Id.Equals(taltanorTemplate.Id)).OrderBy(y => y.Step).ToList();    
        }

        internal List<SmartProduct> GetTemplateSubDataSteps(SmartProduct smartProduct)
        {
            List<SmartProduct> result = new List<SmartProduct>();

            // A tap layout is split into its valve, flow counter, empty indicator and tap pool, in
            // that order. The first three have Number reset to int.MinValue on the passed objects
            // themselves.
            if (smartProduct is TapLayout)
            {
                TapLayout tapLayout = smartProduct as TapLayout;
                if (tapLayout.Valve != null)
                {
                    tapLayout.Valve.Number = int.MinValue;
                    result.Add(tapLayout.Valve);
                }
                if (tapLayout.FlowCounter != null)
                {
                    tapLayout.FlowCounter.Number = int.MinValue;
                    result.Add(tapLayout.FlowCounter);
                }
                if (tapLayout.EmptyIndicator != null)
                {
                    // An empty indicator is kept only alongside a flow counter. Otherwise it is
                    // detached from the layout and left out.
                    if (tapLayout.FlowCounter == null)
                    {
                        tapLayout.SetEmptyIndicator(null);
                    }
                    else
                    {
                        tapLayout.EmptyIndicator.Number = int.MinValue;
                        result.Add(tapLayout.EmptyIndicator);
                    }
                }
                if (tapLayout.TapPool != null)
                {
                    result.Add(tapLayout.TapPool);
                }

                return result;
            }
            
            // Any other product is returned alone as a one-item list.
            result.Add(smartProduct);
            return result;
        }

    }
}
