/*
 * Validates drink articles: their type, PLU value, duplicate PLUs, name, and the PLU ranges that
 * articles reserve. The data needed to compare articles is gathered once into a ValidationContext
 * and handed to the private Validate overload. That data is the reservoir list, the reserved PLU
 * ranges, the articles grouped by PLU and whether the PLU maximum check is on. Between BeginBulk
 * and EndBulk, one context is built and reused by the public entry points; otherwise each call
 * builds its own. The list overload builds its context from the articles passed in and returns
 * those whose check added no new error text.
 */
using ObsaTra.Model.Mux;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.Validater
{
    internal class DrinkArticleValidator : TaltanorValidator
    {
        /// <summary>
        /// Article types loaded in Validate(). The parameterless constructor uses KNOWN, UNKNOWN
        /// and NOT_ASSIGNED, so IGNORED articles are not loaded there.
        /// </summary>
        private readonly DrinkArticleTypeEnum[] drinkArticleTypeEnumFilter;
        private ValidationContext bulkContext;
        /// <summary>
        /// Nesting depth of BeginBulk calls. bulkContext is only non-null while this is above zero.
        /// </summary>
        private int bulkDepth;
        internal override Boolean IsModuleData { get => false; }

        public DrinkArticleValidator()
        {
            this.drinkArticleTypeEnumFilter = new[] { DrinkArticleTypeEnum.KNOWN, DrinkArticleTypeEnum.UNKNOWN, DrinkArticleTypeEnum.NOT_ASSIGNED };
        }

        public DrinkArticleValidator(DrinkArticleTypeEnum[] drinkArticleTypeEnum)
        {
            this.drinkArticleTypeEnumFilter = drinkArticleTypeEnum;
        }

        internal override TaltanorMessageContainer Validate()
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);
            List<Data.DrinkArticle> drinkArticles = new List<Data.DrinkArticle>();

            foreach (DrinkArticleTypeEnum drinkArticleTypeEnum in drinkArticleTypeEnumFilter)
            {
                drinkArticles.AddRange(GetDataLoader().GetDrinkArticleCtl().GetReservoir().GetSmartProducts(drinkArticleTypeEnum));
            }

            ValidationContext context = bulkContext ?? CreateContext();

            foreach (var drinkArticle in drinkArticles)
            {
                Validate(drinkArticle, taltanorMessageContainer, context);
            }

            return taltanorMessageContainer;
        }

        /// <summary>
        /// The module number is not used; the whole filtered selection is validated instead.
        /// </summary>
        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Für DrinkArticleValidator gibt es keine Validierung auf Modulebene. Es wird Validate() aufgerufen.");
            return Validate();
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            Validate(smartProduct, taltanorMessageContainer, bulkContext ?? CreateContext());
        }

        internal override void BeginBulk()
        {
            // Only the outermost BeginBulk builds the context; nested calls just raise the depth.
            // For example, Begin, Begin, End keeps the context until the second End.
            if (bulkDepth++ == 0)
            {
                bulkContext = CreateContext();
            }
        }

        internal override void EndBulk()
        {
            // An EndBulk at depth zero does nothing, so the depth never goes below zero.
            if (bulkDepth > 0 && --bulkDepth == 0)
            {
                bulkContext = null;
            }
        }

        private ValidationContext CreateContext(List<Data.DrinkArticle> pluArticles = null)
        {
            List<Data.DrinkArticle> reservoirArticles = GetDrinkArticles();
            // Without a list, the PLU ranges and PLU owners are computed from the reservoir
            // articles.
            pluArticles ??= reservoirArticles;

            List<Data.Cash> cashes = GetDataLoader().GetCasheCtl().GetSmartReservoir().GetSmartProducts<Data.Cash>(false);
            // True only for exactly one cash that uses the HTTP protocol. IsPluMaxCheckActive
            // combines this flag with the configured setting and with whether the login level may
            // disable the check.
            Boolean isSingleHttpCash = cashes.Count == 1 && cashes[0].Protocol == CashEntryProtocolEnum.HTTP;

            // GroupBy puts articles that share a PLU into one list, so duplicate PLUs do not make
            // ToDictionary throw. ValidatePlu later looks up its candidates by PLU in this map.
            ValidationContext context = new ValidationContext()
            {
                ReservoirArticles = reservoirArticles,
                PluRanges = GetDataLoader().GetDrinkArticleCtl().GetPluRanges(pluArticles),
                PluOwners = pluArticles.GroupBy(x => x.Plu).ToDictionary(g => g.Key, g => g.ToList()),
                CheckCashPluMax = MuxDrinkArticle.IsPluMaxCheckActive(
                    isSingleHttpCash,
                    ObsaTraConfig.Instance.GetPluMaxCheck(),
                    MuxTaltanorUser.MayDisablePluMaxCheck(ObsaTraConfig.Instance.GetLoginLevel()))
            };
            return context;
        }

        internal void ValidateRange(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // Inside a bulk, the context's reservoir list is reused; otherwise the articles are
            // fetched for this call.
            ValidateRange(smartProduct, taltanorMessageContainer, bulkContext?.ReservoirArticles ?? GetDrinkArticles());
        }

        private void ValidateRange(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer, List<Data.DrinkArticle> reservoirArticles)
        {
            if (smartProduct is not Data.DrinkArticle)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "DrinkArticle"));
                return;
            }
            Data.DrinkArticle drinkArticle = smartProduct as Data.DrinkArticle;

            foreach (Data.DrinkArticle otherDrinkArticle in reservoirArticles)
            {
                // Another article is in the range when its PLU lies between this PLU and PLU plus
                // PluRange, both ends included. For example, PLU 100 with PluRange 5 warns once
                // for each other article with a PLU from 100 to 105.
                if (!otherDrinkArticle.Equals(drinkArticle) && otherDrinkArticle.Plu >= drinkArticle.Plu && otherDrinkArticle.Plu <= drinkArticle.Plu + drinkArticle.PluRange)
                {
                    taltanorMessageContainer.Add(MessageType.WARNING, drinkArticle.GetTechnicalDescription(), "In dem PLU Bereich von " + drinkArticle.Plu.ToString() + " bis " + (drinkArticle.Plu + drinkArticle.PluRange + 1) + " ist bereits der Artikel " + otherDrinkArticle.Name + " mit der PLU " + otherDrinkArticle.Plu + " enthalten.");
                }
            }
        }

        internal List<Data.DrinkArticle> Validate(List<Data.DrinkArticle> drinkArticles, TaltanorMessageContainer taltanorMessageContainer)
        {
            List<Data.DrinkArticle> invalids = new List<Data.DrinkArticle>();

            ValidationContext context = CreateContext(drinkArticles);

            var messageTypes = new[] { MessageType.ERROR_SERIOUS, MessageType.ERROR };
            // The error text is captured first, so a change after each Validate call shows whether
            // that article added an ERROR or ERROR_SERIOUS message.
            string before = taltanorMessageContainer.GetMessageString(messageTypes, false, int.MaxValue);

            foreach (Data.DrinkArticle drinkArticle in drinkArticles)
            {
                Validate(drinkArticle, taltanorMessageContainer, context);

                // invalids receives the articles whose check left the error text unchanged. When
                // the text did change, the new text becomes the baseline for the next article.
                if (before.Equals(taltanorMessageContainer.GetMessageString(messageTypes, false, int.MaxValue)))
                {
                    invalids.Add(drinkArticle);
                }
                else
                {
                    before = taltanorMessageContainer.GetMessageString(messageTypes, false, int.MaxValue);
                }
            }

            return invalids;
        }

        private void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer, ValidationContext context)
        {
            // nicht Bestandteil von HandleDuplicatesLv
            if (smartProduct is not Data.DrinkArticle)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "DrinkArticle"));
                return;
            }
            Data.DrinkArticle drinkArticle = smartProduct as Data.DrinkArticle;

            // IGNORED articles get no messages at all, not even from the PLU checks.
            if(drinkArticle.Type == DrinkArticleTypeEnum.IGNORED)
            {
                return;
            }

            if (drinkArticle.Type == DrinkArticleTypeEnum.NOT_ASSIGNED)
            {
                taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), Ausgabetexte.PleaseCheckArticleTypeNotAssigned);
            }

            ValidatePlu(drinkArticle, taltanorMessageContainer, context);

            // A PLU of zero or below is a warning for KNOWN articles and only an info for the
            // other types.
            if (drinkArticle.IsDrinkArticle() && drinkArticle.Plu <= 0)
            {
                if (drinkArticle.Type == DrinkArticleTypeEnum.KNOWN)
                {
                    taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(), Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.Plu));
                }
                else
                {
                    taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.Plu));
                }
            }

            // A PLU above 9999 is warned about only for KNOWN articles, and only while the
            // context's PLU maximum check is active.
            if (context.CheckCashPluMax && drinkArticle.Type == DrinkArticleTypeEnum.KNOWN && drinkArticle.Plu > 9999)
            {
                taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(), Ausgabetexte.PluMaxWarning);
            }

            if(string.IsNullOrEmpty(drinkArticle.Name))
            {
                taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoXYZ.Replace("{0}",Ausgabetexte.Name));
            }

            // Only an article that reserves a range itself is checked for other articles inside
            // that range.
            if (drinkArticle.PluRange != 0)
            {
                ValidateRange(drinkArticle, taltanorMessageContainer, context.ReservoirArticles);
            }
            // Each reserved range that contains this PLU adds its own error, so a PLU inside two
            // ranges gets two messages.
            foreach (Tuple<int, int> pluRange in context.PluRanges)
            {
                if (drinkArticle.Plu >= pluRange.Item1 && drinkArticle.Plu <= pluRange.Item2)
                {
                    // The range owner is looked up at one below the range start, so a range
                    // starting at 101 is attributed to the article with PLU 100. If no article has
                    // that PLU, a placeholder with an error name is shown instead.
                    Data.DrinkArticle reservationOwner = GetDataLoader().GetDrinkArticleCtl().GetArticleByPlu(pluRange.Item1 - 1) ?? new Data.DrinkArticle() { Name = Ausgabetexte.ErrorInDbFound };
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), "Der Artikel " + reservationOwner.GetTechnicalDescription() + " reserviert einen PLU Bereich von " + pluRange.Item1.ToString() + " bis " + pluRange.Item2.ToString() + "." + Environment.NewLine + "Die PLU " + drinkArticle.Plu.ToString() + " liegt in diesem Bereich!");
                }
            }
        }

        private void ValidatePlu(Data.DrinkArticle drinkArticle, TaltanorMessageContainer taltanorMessageContainer, ValidationContext context)
        {
            // GetPluConflict is only called when the PLU appears in the context's owner map, with
            // the articles grouped under that PLU as candidates. Any non-null result gives one
            // warning.
            if (context.PluOwners.TryGetValue(drinkArticle.Plu, out List<Data.DrinkArticle> conflictCandidates)
                && GetDataLoader().GetDrinkArticleCtl().GetPluConflict(drinkArticle, drinkArticle.Plu, false, conflictCandidates) != null)
            {
                taltanorMessageContainer.Add(MessageType.WARNING, drinkArticle.GetTechnicalDescription(), Ausgabetexte.Error_Plu_AlreadyExist);
            }
        }

        public List<Data.DrinkArticle> GetDrinkArticles()
        {
            return GetDataLoader().GetDrinkArticleCtl().GetDrinkArticles();
        }

        /// <summary>
        /// Data shared by every article check within one validation pass; CreateContext fills all
        /// of its fields.
        /// </summary>
        private class ValidationContext
        {
            internal List<Data.DrinkArticle> ReservoirArticles = null!;
            internal List<Tuple<int, int>> PluRanges = null!;
            internal Dictionary<int, List<Data.DrinkArticle>> PluOwners = null!;
            internal Boolean CheckCashPluMax;
        }
    }
}
