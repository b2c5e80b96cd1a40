/*
 * Manages tap templates, each owning an ordered list of step records kept by
 * TaltanorTemplateDataCtl under the template's Id. CreateWithFirstStep inserts a template and then
 * its step 0. Delete removes or reports the template's steps before the template itself.
 */
namespace ObsaTra.Model.DataCtl
{
    using ObsaTra.Model.Data;
    using ObsaTra.Model.DataFactory;
    using ObsaTra.Model.Reservoir;
    using System.Linq;

    public class TaltanorTemplateCtl : TaltanorSystemCtl
    {
        public TaltanorTemplateCtl(TaltanorTemplateFactory smartFactory, TaltanorTemplateReservoir smartReservoir) : base()
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal TaltanorTemplateReservoir GetReservoir()
        {
            return this.smartReservoir as TaltanorTemplateReservoir;
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return this.AlterByIndex(smartProduct);
        }

        internal bool CreateWithFirstStep(TaltanorTemplate taltanorTemplate, TaltanorTemplateData firstStep)
        {
            // The template is inserted first and the step then takes its Id. A failed template
            // insert stops before any step is written, while a failed step insert leaves the
            // template in place and returns false.
            if (!this.Insert(taltanorTemplate))
            {
                return false;
            }

            firstStep.Id       = taltanorTemplate.Id;
            firstStep.Step     = 0;  /* signifies first step in DB */
            return ObsaTraConfig.Instance.TaltanorTemplateDataCtl.Insert(firstStep);
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            TaltanorTemplate taltanorTemplate = smartProduct as TaltanorTemplate;

            TaltanorTemplateDataCtl templateDataCtl = ObsaTraConfig.Instance.TaltanorTemplateDataCtl;

            foreach (TaltanorTemplateData taltanorTemplateData in templateDataCtl.GetTemplateDataSteps(taltanorTemplate).ToArray())
            {
                // Without a report queue the steps are really deleted. With one they are only
                // listed as DELETE lines, and the queue is passed on to the template's own delete.
                if (preReporting == null)
                {
                    templateDataCtl.Delete(taltanorTemplateData, preReporting);
                }
                else
                {
                    preReporting.Add("DELETE " + taltanorTemplateData.GetTechnicalDescription());
                }
            }

            return base.Delete(taltanorTemplate, preReporting);
        }
    }
}
