/*
 * Builds the key table: one row per key with its number, type, article, amount and price,
 * dispensed drinks and partial amounts, follow loans, start-stop code and release code, plus
 * sub-rows for each mix step. Row building pulls the key's tap key, follow loans, tap pools and
 * mix sequences from the data loader. The drink and amount cells come from one of three helpers,
 * chosen by key type, which fill four ref values together. Cells with several entries put one
 * entry per line.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export
{
    public class KeyExport : SmartProductExport
    {
        public KeyExport(List<ObsaTra.Model.Data.Key> argSmartProducts)
        {
            foreach (var key in argSmartProducts)
            {
                // Piece and device keys get no row.
                if (key.Type != KeyTypeEnum.PIECES && key.Type != KeyTypeEnum.DEVICE)
                {
                    this.smartProducts.Add(key);
                }
            }
            this.name = Ausgabetexte.FormConnectorEnum_PRODUCT_KEY_LIST;
            // count is the size of the list passed in, including the keys left out above.
            this.count = argSmartProducts.Count;
        }

        internal override string[] GetHeader()
        {
            return new string[] {
                Ausgabetexte.Nr,
                Ausgabetexte.Typ,
                "AS",
                Ausgabetexte.Article,
                "PLU",
                Ausgabetexte.Amount + " / " + Ausgabetexte.Price,
                "Getränkeausgabe",
                "Teilmenge",
                Ausgabetexte.FollowLoans,
                Ausgabetexte.Start,
                "E.",
            };
        }

        internal override float[] GetHeaderWidths()
        {
            // Eleven relative widths, one per header column.
            return new float[] { 1, 2.5f, 1, 3, 1, 2, 4, 1.5f, 2.5f, 1.5f, 1 };
        }

        internal override string[] GetExportData(SmartProduct smartProduct)
        {
            var actKey = smartProduct as ObsaTra.Model.Data.Key;
            // The tap key is looked up by the key's database key; only the start-stop column uses
            // it.
            ObsaTra.Model.Data.TapKey tapKey = this.GetDataLoader().GetTapKeyCtl().GetReservoir().GetSmartProduct(actKey.DBKey);
            // Without a drink article, the article cell shows "?" and the PLU cell stays empty.
            string rezeptart = "?";
            string plu = "";
            var drinkArticle = actKey.DrinkArticle;
            if (drinkArticle != null)
            {
                rezeptart = drinkArticle.Name;
                plu = SmartProductExport.GetString(drinkArticle.Plu);
            }
            
            string getrArt = "";
            string getrMen = "";
            int getAmount = 0;
            int getPrice = 0;
            List<DedicatedArticle> dedicatedArticles = new List<DedicatedArticle>();
            string followLoans = "";
            // Follow-loan names go one per line. An entry without an article replaces everything
            // collected so far with an error text, and later named entries are appended below it:
            // names A, a missing one, then B give the error text, a newline and B. Only entries
            // with an article are passed on to the helpers.
            foreach (DedicatedArticle followLoan in this.GetDataLoader().GetDedicatedArticleCtl().GetFollowLoans(actKey))
            {
                if (followLoan.DrinkArticle != null)
                {
                    dedicatedArticles.Add(followLoan);
                    if (string.IsNullOrEmpty(followLoans))
                    {
                        followLoans = followLoan.DrinkArticle.Name;
                    }
                    else
                    {
                        followLoans += Environment.NewLine + followLoan.DrinkArticle.Name;
                    }
                }
                else
                {
                    followLoans = "Error DedicatedArticle";
                }
            }
            // The ref values start as empty text and zero. Tap keys take their drinks from mix
            // steps, tap-pool keys from the key's tap pools, and every other type from its own
            // article or description.
            switch (actKey.Type)
            {
                case KeyTypeEnum.TAP:
                    this.SetTAPArtikelMenge(actKey, dedicatedArticles, ref getrArt, ref getrMen, ref getAmount, ref getPrice);
                    break;
                case KeyTypeEnum.TAPPOOL:
                    this.SetPoolArtikelMenge(actKey, this.GetDataLoader().GetDedicatedArticleCtl().GetTapPools(actKey), ref getrArt, ref getrMen, ref getAmount, ref getPrice);
                    break;
                default:
                    this.SetArtikelMenge(actKey, dedicatedArticles, ref getrArt, ref getrMen, ref getAmount, ref getPrice);
                    break;
            }
            string seqStr = "0";
            // The number cell is the parent id, or 0 when the parent id is not positive, then a
            // dash and the sequence number.
            if (actKey.ParentId > 0)
            {
                seqStr = SmartProductExport.GetString(actKey.ParentId);
            }
            string priceStr = "";
            // A zero price leaves only the amount, such as 300 followed by " ml"; otherwise two
            // spaces and the cent value formatted as currency follow.
            if (getPrice != 0)
            {
                priceStr = "  " + Util.CentToCurrencyString((int)getPrice, true);
            }
            return new string[] {
                    seqStr + "-" + SmartProductExport.GetString(actKey.SequenceNumber),
                    GetTypeKnz(actKey.Type),
                    SmartProductExport.GetString((int)actKey.CreditAutomode),
                    rezeptart,
                    plu,
                    SmartProductExport.GetString(getAmount) + " ml" + priceStr,
                    getrArt,
                    getrMen,
                    followLoans,
                    GetStartStopKnz(actKey, tapKey),
                    GetTastenfreigabeKnz(actKey.Restrictions),
            };
        }
        /// <summary>
        /// Returns null when the key has no mix sequences. Otherwise it returns one sub-row per
        /// step, with the step's display text in the article column and its millilitre amount in
        /// the amount column. The other nine cells hold a single space so that the row still has
        /// eleven cells.
        /// </summary>
        internal override List<string[]>? GetExportSubData(SmartProduct smartProduct)
        {
            List<string[]>? exportData = null;
            var actKey = smartProduct as Key;
            var mixSequences = this.GetDataLoader().GetMixSequenceCtl().GetMixSequence(actKey);
            if (mixSequences.Count != 0)
            {
                 exportData = new();
                foreach (var seq in mixSequences)
                {
                    exportData.Add(new string[] {
                    " ",
                    " ",
                    " ",
                    seq.DisplayMember,
                    " ",
                    seq.StepAmountMl.ToString()+" ml",
                    " ",
                    " ",
                    " ",
                    " ",
                    " "});
                }
            }
            return exportData;
        }

        private void SetArtikelMenge(Key actKey, List<DedicatedArticle> dedicatedArticles, ref string getrArt, ref string getrMen, ref int getAmount, ref int getPrice)
        {
            // The article name takes precedence over the key's description. The amount and price
            // come from the key, and the partial amount stays empty.
            if (actKey.DrinkArticle != null)
            {
                getrArt = actKey.DrinkArticle.Name;
            }
            else
            {
                getrArt = actKey.Description;
            }
            getrMen = "";
            getAmount = actKey.Amount;
            getPrice = actKey.GetPrice();
        }
        private void SetTAPArtikelMenge(Key actKey, List<DedicatedArticle> dedicatedArticles, ref string getrArt, ref string getrMen, ref int getAmount, ref int getPrice)
        {
            var mixSequences = this.GetDataLoader().GetMixSequenceCtl().GetMixSequence(actKey);
            // The recipe is built from the same steps; GetAmount uses it together with the key's
            // amount and the follow-loan articles.
            MixRecipe recipe = new MixRecipe(mixSequences);
            foreach (MixSequence seq in mixSequences)
            {
                // Pause steps are skipped. The first real step puts the computed total amount in
                // the quantity cell, while later steps add their own output text, one line each.
                if (seq.Type != MixSequenceTypeEnum.PAUSE)
                {
                    if (string.IsNullOrEmpty(getrArt))
                    {
                        getrArt = seq.DisplayMember;
                        getrMen = this.GetDataLoader().GetMixSequenceCtl().GetAmount(actKey, recipe, dedicatedArticles, actKey.Amount).ToString();
                    }
                    else
                    {
                        getrArt += Environment.NewLine + seq.DisplayMember;
                        getrMen += Environment.NewLine + seq.DisplayMemberOutput;
                    }
                }
            }
            // The amount cell uses the same computed total rather than the key's stored amount.
            getAmount = this.GetDataLoader().GetMixSequenceCtl().GetAmount(actKey, recipe, dedicatedArticles, actKey.Amount);
            getPrice = actKey.GetPrice();
        }

        private void SetPoolArtikelMenge(Key actKey, List<DedicatedArticle> dedicatedArticles, ref string getrArt, ref string getrMen, ref int getAmount, ref int getPrice)
        {
            // Here the list holds the key's tap pools. Entries without an article are skipped; the
            // others add the article's display text and the entry's amount as matching lines.
            foreach (var ded in dedicatedArticles)
            {
                if (ded.DrinkArticle != null)
                {
                    if (string.IsNullOrEmpty(getrArt))
                    {
                        getrArt = ded.DrinkArticle.DisplayMember;
                        getrMen = ded.Amount.ToString();
                    }
                    else
                    {
                        getrArt += Environment.NewLine + ded.DrinkArticle.DisplayMember;
                        getrMen += Environment.NewLine + ded.Amount.ToString();
                    }
                }
            }
            getAmount = actKey.Amount;
            getPrice = actKey.GetPrice();
        }

        private string GetStartStopKnz(Key actKey, ObsaTra.Model.Data.TapKey tapKey)
        {
            string startStopKnz;
            // Only tap keys get a code: other types show a single space, and a tap key with no
            // stored tap key shows "Error".
            if (actKey.Type == KeyTypeEnum.TAP)
            {
                if (tapKey != null)
                {
                    if (tapKey.StartStopBehaviour == StartStopBehaviourEnum.EXTERNAL)
                    {
                        startStopKnz = "ED";
                    }
                    else
                    {
                        // Three behaviours map to fixed short codes; any other behaviour is shown
                        // by its translated name.
                        switch(tapKey.StartStopBehaviour)
                        {
                            case StartStopBehaviourEnum.START_INSTANTLY_WITH_INFO:
                                startStopKnz = "ZM+ST";
                                break; 
                            case StartStopBehaviourEnum.START_INSTANTLY_STOP_PAUSE:
                                startStopKnz = "SNU";
                                break; 
                            case StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT:
                                startStopKnz = "SZR";
                                break;
                            default:
                                startStopKnz = Util.EnumTranslate(tapKey.StartStopBehaviour);
                                break;
                        }
                    }
                }
                else
                {
                    startStopKnz = "Error";
                }
            }
            else
            {
                startStopKnz = " ";
            }
            return startStopKnz;
        }

        private string GetTastenfreigabeKnz(TastenfreigabeEnum tastenfreigabeEnum)
        {
            // Release settings map to A, D or ST, and anything else to "?".
            switch (tastenfreigabeEnum)
            {
                case TastenfreigabeEnum.ALWAYS:
                    return "A";
                case TastenfreigabeEnum.DEBITLOCK:
                    return "D";
                case TastenfreigabeEnum.STANDARD:
                    return "ST";
                default:
                    return "?";
            }
        }

        private string GetTypeKnz(KeyTypeEnum keyTypeEnum)
        {
            // Device keys show a fixed text; all other types show their translated enum name.
            if (keyTypeEnum == KeyTypeEnum.DEVICE)
            {
                return Ausgabetexte.Device;
            }
            return Util.EnumTranslate(keyTypeEnum);
        }
    }
}
