/*
 * Exports scales, sorted by their sort key, as an eleven-column table. Each row gathers data from
 * the scale itself, its door and lock, and the key assigned to it. GetExportData looks up that key
 * through the data loader for each row. The row values must stay in the same order as GetHeader
 * and GetHeaderWidths.
 */
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using System.Linq;

namespace ObsaTra.Model.Export
{
    public class ScaleExport : SmartProductExport
    {
        public ScaleExport(System.Collections.Generic.List<Scale> argSmartProducts)
        {
            foreach (Scale scale in argSmartProducts.OrderBy((Scale x) => x.GetSortKey()))
            {
                smartProducts.Add(scale);
            }
            name = Ausgabetexte.FormConnectorEnum_SCALES;
            count = argSmartProducts.Count;
        }

        internal override string[] GetHeader()
        {
            return new string[]
            {
                Ausgabetexte.Nr,
                Ausgabetexte.Typ,
                Ausgabetexte.Description,
                Ausgabetexte.Dors,
                Ausgabetexte.Display,
                Ausgabetexte.Assignment,
                Ausgabetexte.Plu,
                Ausgabetexte.Price,
                Ausgabetexte.Digits,
                Ausgabetexte.Details,
                Ausgabetexte.Active
            };
        }

        internal override float[] GetHeaderWidths()
        {
            return new float[] { 0.8f, 2.7f, 3F, 3F, 2F, 3F, 1F, 1F, 1F, 3.5f, 1F };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            Scale scale = smartProduct as Scale;
            // The number reads "bus.number", for example "3.2" for bus 3, scale 2, and is left
            // empty when the scale has no can node.
            string nr = "";
            if (scale.CanNode != null)
            {
                nr = scale.BusId.ToString() + "." + scale.Number.ToString();
            }

            string doorText = "";
            string lockText = "";

            // The lock comes from the scale's door, so a scale without a door has empty door and
            // lock cells.
            if (scale.ScaleDoor != null)
            {
                doorText = scale.ScaleDoor.Description;
                if (scale.ScaleDoor.LockDisplayLock != null)
                {
                    lockText = scale.ScaleDoor.LockDisplayLock.DisplayMember;
                }
            }

            Key key = GetDataLoader().GetKeyCtl().GetKey(scale);

            string keyText = "";
            string plu = "";
            string price = "";
            // An open-cargo scale with a container pool shows the pool description and leaves PLU
            // and price empty. Otherwise, the assigned key's drink article gives name, PLU and
            // price. With neither, all three cells stay empty.
            if (scale.Mode == ScaleModeEnum.OPEN_CARGO && scale.ContainerScalePool != null)
            {
                keyText = scale.ContainerScalePool.Description;
            } 
            else if (key != null && key.DrinkArticle != null)
            {
                keyText = key.DrinkArticle.Name;
                plu = GetString(key.DrinkArticle.Plu);
                // The price comes from the key, not the article, and is formatted as a currency
                // string from a cent value.
                price = Util.CentToCurrencyString(key.GetPrice(), true);
            }

            // Any non-zero Active value counts as active.
            string active = GetString(scale.Active != 0);
            return new string[]
            {
               nr,
               Util.EnumTranslate(scale.Mode),
               scale.Name, 
               doorText,
               lockText,
               keyText,
               plu,
               price,
               GetString(scale.DigitsPerContentUnit),
               "S" + GetString(scale.RelevanceThresholdDigits)
               + " / I" + GetString(scale.RelevanceTimeoutSeconds)
               + " / G" + GetString(scale.ValidityThresholdDigits)
               + " / D" + GetString(scale.DriftThresholdDigits)
               + " / W" + GetString(scale.DriftLimitMl)
               + " / C" + GetString(scale.Capacity),
               active
            };
        }
    }
}
