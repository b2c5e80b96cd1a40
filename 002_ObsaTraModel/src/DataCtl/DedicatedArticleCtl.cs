/*
 * Keeps the links from dedicated articles to keys and drink articles, answers lookups on them, and
 * keeps drink article type and use in step with every change. After loading, SetKey and
 * SetDrinkArticle swap each placeholder reference for the shared instance from the key and drink
 * article reservoirs, and log a delete statement for rows whose target is missing. The queries
 * filter the per-module list by key and by drink article type. Insert, Update, Alter and Delete
 * each call TriggerArticleTypeAndUse after success, so the linked drink article is recomputed.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    /// <summary>
    /// SmartProductCtl wird über Factory und Reservoir konstruiert.
    /// 
    /// Factory hat behavior und Reservoir hat die Daten verantwortung.
    /// Das ist aufgeteilt wie in dem "Entity-Boundary Objects" Modell.
    /// Das Reservoir stellt die Daten Exklusiv und Schützt die Daten vor "Clients"
    /// Dabei wird mit Referenzen aufeinander aufgebaut und Sperren wann immer nötig.
    /// Hier einmal der Lebenszyklus umrissen:
    /// Factory:    1. Laden von DB
    /// Reservoir:  2. Referenzen zuordnen
    /// Factory:    3. Abgleich alter und neuer Daten: Insert, Update, Delete.
    /// </summary>
    public class DedicatedArticleCtl : SmartProductCtl
    {
        public DedicatedArticleCtl(DedicatedArticleFactory smartFactory, DedicatedArticleReservoir smartReservoir)
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        /// <summary>
        /// Because of the as cast this returns null if the base reservoir is of another type, and
        /// every query below dereferences the result directly.
        /// </summary>
        internal DedicatedArticleReservoir GetReservoir()
        {
            return this.smartReservoir as DedicatedArticleReservoir;
        }

        /// <summary>
        /// Rebinds keys for every module held by the given dedicated article reservoir, passing
        /// each module's own list to the overload below.
        /// </summary>
        internal void SetKey(DedicatedArticleReservoir dedicatedArticleReservoir, KeyReservoir keyReservoir)
        {
            foreach (short moduleNr in dedicatedArticleReservoir.GetModuleNumbers())
            {
                this.SetKey(keyReservoir, dedicatedArticleReservoir.GetSmartProducts(moduleNr));
            }
        }

        internal void SetKey(KeyReservoir keyReservoir, List<DedicatedArticle> dedicatedArticles)
        {
            foreach (DedicatedArticle dedicatedArticle in dedicatedArticles)
            {
                // Entries without a key are left as they are; only a key that is present is looked
                // up by its DBKey in the key reservoir.
                if (dedicatedArticle.Key != null)
                {
                    Key key = keyReservoir.GetSmartProduct(dedicatedArticle.Key.DBKey, true);
                    // When the key reservoir has no match, SetKey is not called, so the entry
                    // keeps its old key object, and a serious error is logged with a delete
                    // statement for the row and the connection string of that module's config
                    // database.
                    if (key != null)
                    {
                        dedicatedArticle.SetKey(key);
                    }
                    else
                    {
                        LogWriter.Instance.LogErrorAndSolution(
                            MessageType.ERROR_SERIOUS,
                            "Der Key " + dedicatedArticle.Key.GetTechnicalDescription() + " kann nicht geladen werden!",
                            "DELETE FROM DedicatedArticles WHERE rowid=" + dedicatedArticle.RowID.ToString(),
                            smartFactory.GetConnectionString(dedicatedArticle.ModuleNr, DbId.CONFIG_MODULE));
                    }
                }
            }
        }

        internal void SetDrinkArticle(DedicatedArticleReservoir dedicatedArticleReservoir, DrinkArticleReservoir drinkArticleReservoir)
        {
            foreach (short moduleNr in dedicatedArticleReservoir.GetModuleNumbers())
            {
                this.SetDrinkArticle(dedicatedArticleReservoir.GetSmartProducts(moduleNr), drinkArticleReservoir);
            }
        }

        internal void SetDrinkArticle(List<DedicatedArticle> dedicatedArticles, DrinkArticleReservoir drinkArticleReservoir)
        {
            foreach (DedicatedArticle dedicatedArticle in dedicatedArticles)
            {
                // The lookup result is passed to SetDrinkArticle unchecked; the check below judges
                // from the entry's state afterwards whether the link failed.
                if (dedicatedArticle.DrinkArticle != null)
                {
                    dedicatedArticle.SetDrinkArticle(drinkArticleReservoir.GetSmartProduct(dedicatedArticle.DrinkArticle.DBKey, true));
                }

                // This check also catches entries that had no drink article at all, so both a
                // missing reference and a failed lookup log a serious error with a delete
                // statement for the row.
                if (dedicatedArticle.DrinkArticle == null)
                {
                    LogWriter.Instance.LogErrorAndSolution(
                        MessageType.ERROR_SERIOUS,
                        "DedicatedArticleCtl.SetDrinkArticle: DrinkArticle konnte nicht geladen werden.",
                        "DELETE FROM DedicatedArticles WHERE rowid=" + dedicatedArticle.RowID.ToString(),
                        smartFactory.GetConnectionString(dedicatedArticle.ModuleNr, DbId.CONFIG_MODULE));
                }
            }
        }

        /// <summary>
        /// Entries in the key's module are matched by key Id, not DBKey, and are kept only when
        /// their drink article type is SCALE_CONTAINER.
        /// </summary>
        public DedicatedArticle GetScaleContainer(Key key)
        {
            if (key == null) return null;

            DedicatedArticle dedicatedArticle = null;
            List<DedicatedArticle> candidates = new List<DedicatedArticle>();
            foreach (DedicatedArticle dedicatedArticleInList in
                    GetReservoir().GetSmartProducts(key.ModuleNr)
                        .Where(x => x.Key != null && x.Key.Id == key.Id))
            {
                if (dedicatedArticleInList.DrinkArticle != null &&
                    dedicatedArticleInList.DrinkArticle.Type == DrinkArticleTypeEnum.SCALE_CONTAINER)
                {
                    candidates.Add(dedicatedArticleInList);
                }
            }

            // Only exactly one candidate is returned; none gives null, and two or more log an
            // error and also give null, e.g. two scale containers on key Id 5 yield null plus the
            // log line.
            if (candidates.Count == 1)
            {
                dedicatedArticle = candidates.First();
            }

            if (candidates.Count > 1)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "GetScaleContainer() sollte nur einen Eintrag finden!");
            }

            return dedicatedArticle;
        }

        /// <summary>
        /// Builds a new list that holds DedicatedArticle.Clone of each entry in input order; an
        /// empty input gives an empty list.
        /// </summary>
        public List<DedicatedArticle> CloneList(List<DedicatedArticle> dedicatedArticles)
        {
            List<DedicatedArticle> result = new();
            foreach (DedicatedArticle entry in dedicatedArticles)
            {
                result.Add(DedicatedArticle.Clone(entry));
            }

            return result;
        }

        /// <summary>
        /// Uses the same key match as GetScaleContainer (module and key Id), but returns every
        /// TAP_POOL entry in reservoir order, and an empty list when none match.
        /// </summary>
        public List<DedicatedArticle> GetTapPools(Key key)
        {
            List<DedicatedArticle> result = new List<DedicatedArticle>();
            foreach (DedicatedArticle dedicatedArticleInList in
                    GetReservoir().GetSmartProducts(key.ModuleNr)
                        .Where(x => x.Key != null && x.Key.Id == key.Id))
            {
                if (dedicatedArticleInList.DrinkArticle != null &&
                    dedicatedArticleInList.DrinkArticle.Type == DrinkArticleTypeEnum.TAP_POOL)
                {
                    result.Add(dedicatedArticleInList);
                }
            }

            return result;
        }

        /// <summary>
        /// Counts as a follow loan: any entry flagged IsDedicated, or an undedicated one whose
        /// drink article type is UNKNOWN or NOT_ASSIGNED; undedicated entries without a drink
        /// article are left out.
        /// </summary>
        public List<DedicatedArticle> GetFollowLoans(Key key)
        {
            List<DedicatedArticle> result = new List<DedicatedArticle>();
            foreach (DedicatedArticle dedicatedArticleInList in
                GetReservoir().GetSmartProducts(key.ModuleNr)
                    .Where(x => x.Key != null && x.Key.Id == key.Id))
            {
                if (dedicatedArticleInList.IsDedicated)
                {
                    result.Add(dedicatedArticleInList);
                }
                else
                {
                    if (dedicatedArticleInList.DrinkArticle != null)
                    {
                        if (dedicatedArticleInList.DrinkArticle.Type == DrinkArticleTypeEnum.UNKNOWN
                            || dedicatedArticleInList.DrinkArticle.Type == DrinkArticleTypeEnum.NOT_ASSIGNED)
                        {
                            result.Add(dedicatedArticleInList);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Applies the same rule as GetFollowLoans, so both agree for the same key.
        /// </summary>
        public bool HasFollowLoans(Key key)
        {
            // Returns at the first entry that GetFollowLoans would include, so no list is built.
            foreach (DedicatedArticle dedicatedArticleInList in
                GetReservoir().GetSmartProducts(key.ModuleNr)
                    .Where(x => x.Key != null && x.Key.Id == key.Id))
            {
                if (dedicatedArticleInList.IsDedicated)
                {
                    return true;
                }
                if (dedicatedArticleInList.DrinkArticle != null)
                {
                    if (dedicatedArticleInList.DrinkArticle.Type == DrinkArticleTypeEnum.UNKNOWN
                        || dedicatedArticleInList.DrinkArticle.Type == DrinkArticleTypeEnum.NOT_ASSIGNED)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Searches the reservoir passed in rather than GetReservoir and matches on drink article
        /// DBKey; a null drink article gives an empty list.
        /// </summary>
        internal List<DedicatedArticle> GetDedicatedArticles(short moduleNr, DrinkArticle drinkArticle,
            DedicatedArticleReservoir dedicatedArticleReservoir)
        {
            if (drinkArticle == null)
            {
                return new List<DedicatedArticle>();
            }
            return dedicatedArticleReservoir.GetSmartProducts(moduleNr).FindAll(x => x.DrinkArticle != null && x.DrinkArticle.DBKey.Equals(drinkArticle.DBKey));
        }

        /// <summary>
        /// Matches on the full key DBKey, whereas the scale container, tap pool and follow loan
        /// queries match only on key Id.
        /// </summary>
        internal List<DedicatedArticle> GetDedicatedArticles(Key key)
        {
            if (key == null)
            {
                return new List<DedicatedArticle>();
            }
            return GetReservoir().GetSmartProducts(key.ModuleNr).FindAll(x => x.Key != null && x.Key.DBKey.Equals(key.DBKey));
        }

        /// <summary>
        /// Moves every dedicated article that has a key from the old drink article to the new one
        /// and saves each of them.
        /// </summary>
        internal bool MigrateToNewDrinkArticle(short moduleNr, DrinkArticle oldDrinkArticle, DrinkArticle newDrinkArticle)
        {
            // Null on either side, or the same DBKey, means there is nothing to move, which counts
            // as success.
            if (oldDrinkArticle == null || newDrinkArticle == null)
            {
                return true;
            }

            if (oldDrinkArticle.DBKey.Equals(newDrinkArticle.DBKey))
            {
                return true;
            }

            bool result = true;
            // The list comes from FindAll, which is a separate list, so updating entries does not
            // disturb the loop; entries without a key are skipped.
            foreach (DedicatedArticle dedicatedArticle in GetDedicatedArticles(moduleNr, oldDrinkArticle, GetReservoir()))
            {
                if (dedicatedArticle != null && dedicatedArticle.Key != null)
                {
                    dedicatedArticle.SetDrinkArticle(newDrinkArticle);
                    // Results are ANDed, so one failed Update makes the whole call false while the
                    // remaining entries are still updated. Because SetDrinkArticle runs first, the
                    // trigger in Update recomputes the new drink article, not the old one.
                    result &= Update(dedicatedArticle, dedicatedArticle.DBKey);
                }
            }

            return result;
        }

        /// <summary>
        /// Needs both key Id and drink article Id to match in the key's module; returns the first
        /// hit, or null when nothing matches or either argument is null.
        /// </summary>
        internal DedicatedArticle GetDedicatedArticle(Key key, DrinkArticle drinkArticle)
        {
            if (key == null || drinkArticle == null)
            {
                return null;
            }

            return GetReservoir().GetSmartProducts(key.ModuleNr)
                .Find(x => x.Key != null && x.DrinkArticle != null && x.Key.Id == key.Id && x.DrinkArticle.Id == drinkArticle.Id);
        }

        /// <summary>
        /// Like GetDedicatedArticles(Key), but keeps only entries whose drink article type is in
        /// drinkArticleTypes; an empty type list gives an empty result.
        /// </summary>
        internal List<DedicatedArticle> GetDedicatedArticles(Key key, List<DrinkArticleTypeEnum> drinkArticleTypes)
        {
            if (key == null)
            {
                return new List<DedicatedArticle>();
            }
            return GetReservoir().GetSmartProducts(key.ModuleNr)
                .FindAll(x => x.Key != null && x.Key.DBKey.Equals(key.DBKey)
                        && x.DrinkArticle != null && drinkArticleTypes.Contains(x.DrinkArticle.Type));
        }

        /// <summary>
        /// After a successful insert the linked drink article's type and use are recomputed; a
        /// failed insert triggers nothing.
        /// </summary>
        internal override bool Insert(SmartProduct smartProduct)
        {
            bool result = base.Insert(smartProduct);
            if (result)
            {
                TriggerArticleTypeAndUse(smartProduct);
            }

            return result;
        }

        internal override bool Update(SmartProduct smartProduct, DBKey dbKey)
        {
            // Calls UpdateBase rather than base.Update, then recomputes the drink article on
            // success like the other write paths.
            bool result = base.UpdateBase(smartProduct, dbKey);
            if (result)
            {
                TriggerArticleTypeAndUse(smartProduct);
            }

            return result;
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            LogWriter.Instance.Log(MessageType.INFO, "Alter für DedicatedArticle:", smartProduct);
            // Writes through AlterByIndex and runs the same recalculation on success.
            bool result = this.AlterByIndex(smartProduct);
            if (result)
            {
                TriggerArticleTypeAndUse(smartProduct);
            }

            return result;
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen DedicatedArticle ", smartProduct);
            // The deleted object still carries its drink article, so the recalculation after
            // deletion can still reach it.
            bool result = base.Delete(smartProduct, preReporting);
            if (result)
            {
                TriggerArticleTypeAndUse(smartProduct);
            }

            return result;
        }

        /// <summary>
        /// Hands the entry's module number and drink article to
        /// DrinkArticleCtl.UpdateArticleTypeAndUse; entries without a drink article trigger
        /// nothing. The cast expects a DedicatedArticle.
        /// </summary>
        private void TriggerArticleTypeAndUse(SmartProduct smartProduct)
        {
            DrinkArticleCtl drinkArticleCtl = GetDataLoader().GetDrinkArticleCtl();
            DrinkArticle? drinkArticle = (smartProduct as ObsaTra.Model.Data.DedicatedArticle)!.DrinkArticle;
            if (drinkArticle != null)
            {
                drinkArticleCtl.UpdateArticleTypeAndUse(smartProduct.ModuleNr, drinkArticle);
            }
        }

        /// <summary>
        /// Baut die Anzeige-Liste für das Einschank-Test-Control.
        /// </summary>
        public List<GridDedicatedArticle> CreateGridDedicatedArticleList(List<DedicatedArticle> dedicatedArticles)
        {
            // Wraps each entry in a GridDedicatedArticle and keeps the input order.
            List<GridDedicatedArticle> result = new List<GridDedicatedArticle>();
            foreach (DedicatedArticle dedicatedArticle in dedicatedArticles)
            {
                GridDedicatedArticle next = new GridDedicatedArticle(dedicatedArticle);
                result.Add(next);
            }

            return result;
        }
    }
}
