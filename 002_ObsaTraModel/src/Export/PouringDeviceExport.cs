/*
 * Describes how a list of pouring devices is exported as a table: eleven column titles with
 * matching width weights, and one row of values per device. Each row combines the device's own
 * settings with three portion recipes. These are looked up by the device's module number together
 * with 20, 40 and 100, and they fill the "PV 20ml", "PV 40ml" and "PV 100ml" columns.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;

namespace ObsaTra.Model.Export {
    public class PouringDeviceExport : SmartProductExport {

        /// <summary>
        /// The devices are copied into smartProducts, the list the renderer walks to build data
        /// rows, and count is the number passed in.
        /// </summary>
        public PouringDeviceExport(List<PouringDevice> argSmartProducts) {
            foreach (PouringDevice smartProduct in argSmartProducts) {
                this.smartProducts.Add(smartProduct);
            }
            name = Ausgabetexte.FormConnectorEnum_PORTIONING;
            count = argSmartProducts.Count;
        }

        internal override string[] GetHeader() {
            return [Ausgabetexte.Description,
            Ausgabetexte.Schnittstelle,
            Ausgabetexte.Protokocol,
            "Schl.",
            "St-V.",
            "PP",
            "Bel.",
            "Zw-St-ko",
            "PV 20ml",
            "PV 40ml",
            "PV 100ml"];
        }
        /// <summary>
        /// One weight per header, so the renderer sizes the columns in proportion to these numbers
        /// instead of splitting the width equally.
        /// </summary>
        internal override float[] GetHeaderWidths() {
            return [4.0f,
            4.0f,
            4.0f,
            3.0f,
            2.0f,
            2.0f,
            2.0f,
            2.0f,
            2.0f,
            2.0f,
            2.0f];
        }
        internal override string[] GetExportData(SmartProduct smartProduct) {
            PouringDevice? pouringDevice = smartProduct as PouringDevice;
            // Each lookup keys the pouring defaults by the module number and one of 20, 40 or 100,
            // and the three results fill the last three columns.
            PouringDefault smallPourngRecipe = GetDataLoader().GetPouringDefaultsCtl().GetReservoir().GetSmartProduct(new DBKey(smartProduct.ModuleNr, 20), true)!;
            PouringDefault mediumPourngRecipe = GetDataLoader().GetPouringDefaultsCtl().GetReservoir().GetSmartProduct(new DBKey(smartProduct.ModuleNr, 40), true)!;
            PouringDefault largePourngRecipe = GetDataLoader().GetPouringDefaultsCtl().GetReservoir().GetSmartProduct(new DBKey(smartProduct.ModuleNr, 100), true)!;
            string deviceString = "";
            // A missing device or serial interface leaves the interface column empty, and the lock
            // column below follows the same rule.
            if (pouringDevice!.Device != null && pouringDevice.Device.SerialInterface != null) {
                deviceString = pouringDevice.Device.SerialInterface.GetDescription();
            }

            string lockString = "";
            if (pouringDevice.Device != null && pouringDevice.Device.LockDisplayLock != null) {
                lockString = pouringDevice.Device.LockDisplayLock.DisplayMember;
            }
            if (pouringDevice.Device != null) {
                return [pouringDevice.Device.Description,
                deviceString,
                Util.EnumTranslate(pouringDevice.Device.Protocol),
                lockString,
                GetString(pouringDevice.StartDelayMs),
                GetString(pouringDevice.PauseMs),
                GetString(pouringDevice.Aeration),
                GetString(pouringDevice.HeelCorrectionMs),
                GetString(smallPourngRecipe.Milliseconds),
                GetString(mediumPourngRecipe.Milliseconds),
                GetString(largePourngRecipe.Milliseconds)];
            }
            // Without a device, the row is "Error" followed by ten empty strings. That is still
            // eleven values, so it fills exactly one table row.
            return ["Error", "", "", "", "", "", "", "", "", "", ""];
        }
    }
}
