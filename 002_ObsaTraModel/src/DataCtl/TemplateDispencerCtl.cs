/*
 * Manages dispenser templates and keeps their entries in TemplateDispencerDataCtl consistent on
 * deletion. Delete logs the start, deletes every entry whose TemplateDispencerId matches the
 * template's Id, and then deletes the template itself, passing the report queue on throughout.
 */
namespace ObsaTra.Model.DataCtl
{
    using ObsaTra.Model.DataFactory;
    using ObsaTra.Model.Reservoir;
    using ObsaTra.Model.Template;
    using System.Linq;

    public class TemplateDispencerCtl : TaltanorSystemCtl
    {
        public TemplateDispencerCtl(TemplateDispencerFactory smartFactory, TemplateDispencerReservoir smartReservoir) : base()
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal TemplateDispencerReservoir GetReservoir()
        {
            return this.smartReservoir as TemplateDispencerReservoir;
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return this.AlterByIndex(smartProduct);
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen TemplateDispencer ", smartProduct);
            TemplateDispencer templateDispencer = (TemplateDispencer)smartProduct;

            // ToArray collects the matching entries before the loop, so the deletes inside it do
            // not run while the reservoir's collection is still being enumerated.
            foreach (TemplateDispencerData templateDispencerData in ObsaTraConfig.Instance.TemplateDispencerDataCtl.GetReservoir().GetSmartProducts().Where(x => x.TemplateDispencerId.Equals(templateDispencer.Id)).ToArray())
            {
                ObsaTraConfig.Instance.TemplateDispencerDataCtl.Delete(templateDispencerData, preReporting);
            }

            return base.Delete(templateDispencer, preReporting);
        }
    }
}
