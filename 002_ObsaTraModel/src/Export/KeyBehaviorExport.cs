/*
 * Lists a module's key behaviour settings under a two-column settings-and-value header, with count
 * set to int.MinValue instead of a list size. Each row is built from label and value pairs placed
 * in sequence.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export
{
    public class KeyBehaviorExport : SmartProductExport
    {
        public KeyBehaviorExport(List<ObsaTra.Model.Data.Module> argSmartProducts)
        {
            foreach (var module in argSmartProducts)
            {
                this.smartProducts.Add(module);
            }
            this.name = Ausgabetexte.FormConnectorEnum_KEY_BEHAVIOR;
            this.count = int.MinValue;
        }

        internal override string[] GetHeader()
        {
            return new string[] {
                "Einstellungen",
                "Wert",
            };
        }

        internal override float[] GetHeaderWidths()
        {
            return new float[] { 1, 2 };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            // Five label and value pairs follow one another. The stored mode numbers are cast to
            // their enums for translation, and the MDB operating mode always shows the
            // single-session text, whatever the module holds.
            var actModule = smartProduct as ObsaTra.Model.Data.Module;
            return new string[] {
                Ausgabetexte.PreDrawAllowed,
                SmartProductExport.GetString(actModule.PreDraw),
                Ausgabetexte.PourButtonMode,
                Util.EnumTranslate((Enum)((PourButtonModeEnum)actModule.PourButtonMode)),
                Ausgabetexte.TapStartMode,
                Util.EnumTranslate((Enum)((TapStartModeEnum)actModule.TapStartMode)),
                Ausgabetexte.ProductReleaseForMDB,
                SmartProductExport.GetString(actModule.MdbAdvancePayment),
                Ausgabetexte.MDBBetriebsmodus,
                Ausgabetexte.MDBBetriebsmodusEnum_SINGLE_SESSION,
            };
        }
    }
}
