/*
 * Turns a list of product keys into a ten-column table. Each row shows the product and portioning
 * names, PLU, amount, price, short text, portioning time, auto mode, follow credits and a
 * restriction code. The constructor copies the keys and sets the title and count. The header and
 * width arrays must stay in the same order and length as the row array returned for each key.
 */
using ObsaTra.Model.Components;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Export
{
    public class RcdProductsExport : SmartProductExport
    {
        public RcdProductsExport(List<RcdProductKey> argSmartProducts)
        {
            foreach (RcdProductKey productKey in argSmartProducts)
            {
                smartProducts.Add(productKey);
            }
            name = Ausgabetexte.FormConnectorEnum_RCS_PRODUCT;
            count = argSmartProducts.Count;
        }

        internal override string[] GetHeader()
        {
            return new string[]
            {
                Ausgabetexte.ProductName,
                Ausgabetexte.Portionen,
                Ausgabetexte.Plu,
                Ausgabetexte.Size,
                Ausgabetexte.Price,
                Ausgabetexte.AdditionalText,
                "PZ " +Ausgabetexte.Seconds,
                "AS",
                Ausgabetexte.Folgekredite,
                "E."
            };
        }

        internal override float[] GetHeaderWidths()
        {
            // One width per header column, ten in total, in header order.
            return new float[] { 3, 3, 1, 1, 1, 2, 2, 1, 3, 1 };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            RcdProductKey productKey = smartProduct as RcdProductKey;

            // Joins the drink article names of all follow credits with line breaks; a key without
            // follow credits leaves the column empty.
            string strFolgeKredite = "";
            foreach (FollowCredit followCredit in productKey.FollowCredits)
            {
                if (string.IsNullOrEmpty(strFolgeKredite))
                {
                    strFolgeKredite = followCredit.DrinkArticle.Name;
                }
                else
                {
                    strFolgeKredite = strFolgeKredite + Environment.NewLine + followCredit.DrinkArticle.Name;
                }
            }

            return new string[] {
                productKey.GetPortioningArticle().Name, productKey.DrinkArticle_Name, 
                GetString(productKey.DrinkArticle_Plu), GetString(productKey.Amount), 
                productKey.Price, productKey.DrinkArticle_ShortName, GetString(productKey.GetPortioningTime()), 
                GetString(productKey.Automode), strFolgeKredite, GetRestictions((TastenfreigabeEnum)productKey.Restrictions)
            };
        }

        /// <summary>
        /// Maps the three known release modes to short codes; any other value prints its enum name,
        /// or its number if it has no name.
        /// </summary>
        private string GetRestictions(TastenfreigabeEnum tastenfreigabeEnum)
        {
            switch (tastenfreigabeEnum)
            {
                case TastenfreigabeEnum.STANDARD: return "ST";
                case TastenfreigabeEnum.ALWAYS: return "A";
                case TastenfreigabeEnum.DEBITLOCK: return "D";
                default: return tastenfreigabeEnum.ToString();
            }
        }
    }
}
