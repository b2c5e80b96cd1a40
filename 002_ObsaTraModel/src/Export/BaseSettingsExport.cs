/*
 * Exports a module's basic settings as label/value pairs in a two-column table. The pairs are the
 * language name, module name, module number and translated working mode. The language name is
 * resolved through a SelectorLanguage lookup on the module's language value.
 */
using System.Collections.Generic;
using ObsaTra.Model.Data;
using ObsaTra.DataManager;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Components;

namespace ObsaTra.Model.Export
{
    public class BaseSettingsExport : SmartProductExport
    {
        public BaseSettingsExport(List<Module> argSmartProducts)
        {
            foreach (Module module in argSmartProducts)
            {
                smartProducts.Add(module);
            }
            name = Ausgabetexte.FormConnectorEnum_BASIC_SETTINGS;
            count = int.MinValue;
        }

        internal override string[] GetHeader()
        {
            return new string[] { "Einstellungen", "Wert" };
        }

        internal override float[] GetHeaderWidths()
        {
            return new float[] { 1, 2 };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            Module moduleItem = smartProduct as Module;

            // "?" stays as the language name when the selector has no item for the module's
            // language, so a missing entry never leaves a null cell.
            string languageName = "?";
            SelectorLanguage selectorLanguage = new SelectorLanguage();
            SelectorItem selectorItem = selectorLanguage.GetSelectorItem(moduleItem.Language);
            if (selectorItem != null)
            {
                languageName = selectorItem.Text;
            }

            // Four label/value pairs give eight cells, which the two-column header lays out as
            // four rows.
            return new string[] { Ausgabetexte.Language, languageName,
                                  Ausgabetexte.ModuleName, moduleItem.Name,
                                  Ausgabetexte.Nr, GetString(moduleItem.ModuleNr),
                                  Ausgabetexte.WorkingMode, Util.EnumTranslate(moduleItem.WorkingMode) };
        }
    }
}
