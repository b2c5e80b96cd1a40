/*
 * Keeps the tap pools of each module in a reservoir, links each pool to its drink article and
 * billable key after loading, and finds pools by drink article, dedicated article or lock display
 * lock. Writes go through Insert(TapPool, DrinkArticle) and UpdateWithDrinkArticle. Both save the
 * drink article through the drink article controller and the tap pool through the factory or the
 * base Update, then point the pool at the reservoir's drink article instance. Delete first removes
 * the tap layouts and keys tied to the pool. The generic Insert override throws, so callers must
 * use the overload that takes a drink article.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    public class TapPoolCtl : SmartProductCtl
    {
        /// <summary>
        /// Konstruktor für TapPoolCtl
        /// </summary>
        /// <param name="smartFactory">TapPoolFactory</param>
        /// <param name="smartReservoir">TapPoolReservoir</param>
        public TapPoolCtl(TapPoolFactory smartFactory, TapPoolReservoir smartReservoir) :
            base()
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        /// <summary>
        /// Returns null if the reservoir set in the constructor is not a TapPoolReservoir, and
        /// every other method here dereferences this result directly.
        /// </summary>
        internal TapPoolReservoir GetReservoir()
        {
            return smartReservoir as TapPoolReservoir;
        }
        
        /// <summary>
        /// Replaces each pool's drink article reference with the instance stored in the drink
        /// article reservoir under the same DBKey.
        /// </summary>
        internal void SetDrinkArticle(DrinkArticleReservoir drinkArticleReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (TapPool tapPool in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (tapPool.DrinkArticle != null)
                    {
                        tapPool.SetDrinkArticle(drinkArticleReservoir.GetSmartProduct(tapPool.DrinkArticle.DBKey, true));
                    }
                    // This check is not an else, so it runs after the lookup and also catches
                    // pools that had no drink article reference at all.
                    if (tapPool.DrinkArticle == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "TapPoolCtl.SetDrinkArticle: Daten konnte nicht geladen werden", tapPool);
                    }
                }
            }
        }

        /// <summary>
        /// Same resolution pattern as SetDrinkArticle, but a pool without a billable key is left as
        /// it is and nothing is logged.
        /// </summary>
        internal void SetBillableKey(KeyReservoir keyReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (TapPool tapPool in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (tapPool.BillableKey != null)
                    {
                        tapPool.SetBillableKey(keyReservoir.GetSmartProduct(tapPool.BillableKey.DBKey, true));
                    }
                }
            }
        }

        internal TapPool GetTapPool(DBKey dBKey)
        {
            // The true argument makes the reservoir log a miss, as the named logError argument
            // does in the other controllers.
            return GetReservoir().GetSmartProduct(dBKey, true);
        }
        /// <summary>
        /// Gibt den ersten Treffer :-/ zurück.
        /// </summary>
        /// <param name="moduleNr">Modul</param>
        /// <param name="drinkArticle">das Getränk, welches aktuell am TapPool montiert ist.</param>
        /// <returns>Einen TapPool oder ggf null</returns>
        internal TapPool GetTapPool(short moduleNr, DrinkArticle drinkArticle)
        {
            List<TapPool> tapPools = GetTapPools(moduleNr, drinkArticle);
            if (tapPools == null || tapPools.Count <= 0)
            {
                return null;
            }
            // Several pools in one module sharing an article is logged but tolerated. For example,
            // two pools in module 3 on the same article Id give three log entries, and the first
            // pool is still returned.
            if (tapPools.Count != 1)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Es gibt mehr als einen TapPool? für: DrinkArtikel:", drinkArticle);
                foreach (TapPool item in tapPools)
                {
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Es gibt mehr als einen TapPool? Item:", item);
                }
            }
            return tapPools[0];
        }

        /// <summary>
        /// Concatenates the matches of each dedicated article in that article's module and skips
        /// entries without an article or flagged for deletion. Two dedicated articles naming the
        /// same module and article add the same pool twice.
        /// </summary>
        internal List<TapPool> GetTapPools(List<DedicatedArticle> dedicatedArticles)
        {
            if (dedicatedArticles == null)
            {
                return new List<TapPool>();
            }
            List<TapPool> list = new List<TapPool>();
            foreach (DedicatedArticle dedicatedArticle in dedicatedArticles)
            {
                if (dedicatedArticle.DrinkArticle != null && !dedicatedArticle.DeleteMeFlag)
                {
                    list.AddRange(GetTapPools(dedicatedArticle.ModuleNr, dedicatedArticle.DrinkArticle));
                }
            }
            return list;
        }

        internal List<TapPool> GetTapPools(short moduleNr, DrinkArticle drinkArticle)
        {
            if (drinkArticle == null)
            {
                return new List<TapPool>();
            }
            // Matches on the drink article Id, not the DBKey, and only inside the given module.
            return GetReservoir().GetSmartProducts(moduleNr).FindAll((TapPool x) => x.DrinkArticle != null && x.DrinkArticle.Id.Equals(drinkArticle.Id));
        }

        internal List<TapPool> GetTapPools(LockDisplayLock lockDisplayLock)
        {
            List<TapPool> list = new List<TapPool>();
            if (lockDisplayLock == null)
            {
                return list;
            }
            foreach (TapPool smartProduct in GetReservoir().GetSmartProducts(lockDisplayLock.ModuleNr))
            {
                // Matches on Type and Index within the lock's module, whereas EntrysForDisplay
                // below matches on the lock's DBKey.
                if (smartProduct.LockDisplayLock != null && smartProduct.LockDisplayLock.Type == lockDisplayLock.Type && smartProduct.LockDisplayLock.Index == lockDisplayLock.Index)
                {
                    list.Add(smartProduct);
                }
            }
            return list;
        }

        internal bool EntrysForDisplay(LockDisplayLock argLock)
        {
            // argLock must not be null, because its ModuleNr is read before any check.
            return GetReservoir().GetSmartProducts(argLock.ModuleNr).Exists((TapPool x) => x.LockDisplayLock != null && x.LockDisplayLock.DBKey.Equals(argLock.DBKey));
        }

        /// <summary>
        /// Offers every TAP_POOL drink article that no other pool in the same module uses, and
        /// keeps the pool's own current article selectable. tapPool must not be null.
        /// </summary>
        internal List<DrinkArticle> GetAvailableArticlesForTapPool(TapPool tapPool)
        {
            List<DrinkArticle> list = new List<DrinkArticle>();
            foreach (DrinkArticle drinkArticle in GetDataLoader().GetDrinkArticleCtl().GetDrinkArticles(DrinkArticleTypeEnum.TAP_POOL))
            {
                TapPool tapPool2 = GetTapPool(tapPool.ModuleNr, drinkArticle);
                if (tapPool2 == null || tapPool2.DBKey.Equals(tapPool.DBKey))
                {
                    list.Add(drinkArticle);
                }
            }
            return list;
        }

        internal void PersistDrinkArticleChange(TapPool tapPool, DrinkArticle oldDrinkArticle)
        {
            if (tapPool == null)
            {
                return;
            }
            // Moves the dedicated articles of the pool's module from the old article to the pool's
            // current one.
            GetDataLoader().GetDedicatedArticleCtl().MigrateToNewDrinkArticle(tapPool.ModuleNr, oldDrinkArticle, tapPool.DrinkArticle);
        }

        internal bool UpdateWithDrinkArticle(TapPool tapPool, DrinkArticle groupPartner)
        {
            DrinkArticleCtl drinkArticleCtl = GetDataLoader().GetDrinkArticleCtl();
            // Reads the stored pool's article before anything is saved, so that the migration at
            // the end knows which article was replaced.
            DrinkArticle drinkArticle = GetTapPool(tapPool.DBKey)?.DrinkArticle;
            drinkArticleCtl.ForecastDrinkArticleGroup(tapPool.DrinkArticle);
            // tapPool.DrinkArticle must not be null here. If the article already exists, a clone
            // of the stored version takes the edited values, so the pool carries a copy rather
            // than the reservoir instance until it is saved.
            DrinkArticle smartProduct = drinkArticleCtl.GetReservoir().GetSmartProduct(tapPool.DrinkArticle.DBKey, true);
            if (smartProduct != null)
            {
                DrinkArticle drinkArticle2 = DrinkArticle.Clone(smartProduct);
                drinkArticle2.Update(tapPool.DrinkArticle);
                tapPool.SetDrinkArticle(drinkArticle2);
            }
            // The pool is saved before its article, and a failed pool update returns false before
            // any drink article is written.
            if (!Update(tapPool, tapPool.DBKey))
            {
                return false;
            }
            if (!tapPool.DrinkArticle.DeleteMeFlag)
            {
                drinkArticleCtl.Update(tapPool.DrinkArticle, tapPool.DrinkArticle.DBKey);
            }
            // After saving, the pool is pointed back at the reservoir's article instance, and then
            // the dedicated articles follow the change.
            AttachReservoirDrinkArticle(tapPool);
            PersistDrinkArticleChange(tapPool, drinkArticle);
            // The group partner is saved as a clone carrying the pool article's GroupId_obsolete.
            if (groupPartner != null)
            {
                DrinkArticle drinkArticle3 = DrinkArticle.Clone(drinkArticleCtl.GetReservoir().GetSmartProduct(groupPartner.DBKey, true));
                drinkArticle3.GroupId_obsolete = tapPool.DrinkArticle.GroupId_obsolete;
                drinkArticleCtl.Update(drinkArticle3, drinkArticle3.DBKey);
            }
            return true;
        }

        private void AttachReservoirDrinkArticle(TapPool tapPool)
        {
            if (tapPool?.DrinkArticle == null)
            {
                return;
            }
            // Looks up without logging. When the article is found, both the passed pool and the
            // reservoir's pool with the same DBKey end up holding that one instance. Otherwise
            // both stay unchanged.
            DrinkArticle reservoirDrinkArticle = GetDataLoader().GetDrinkArticleCtl().GetReservoir().GetSmartProduct(tapPool.DrinkArticle.DBKey, false);
            if (reservoirDrinkArticle != null)
            {
                tapPool.SetDrinkArticle(reservoirDrinkArticle);
                GetReservoir().GetSmartProduct(tapPool.DBKey, false)?.SetDrinkArticle(reservoirDrinkArticle);
            }
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen TapLayout ", smartProduct);
            TapPool tapPool = (TapPool)smartProduct;
            // Cascade order: first the tap layouts that reference this pool, then its keys, then
            // the pool. Only the result of the final base Delete is returned.
            foreach (TapLayout item in GetDataLoader().GetTapLayoutCtl().GetReservoir().GetSmartProducts(tapPool.ModuleNr)
                .Where((TapLayout x) => x.TapPool != null && x.TapPool.DBKey.Equals(tapPool.DBKey)))
            {
                GetDataLoader().GetTapLayoutCtl().Delete(item, preReporting);
            }
            foreach (Key key in GetDataLoader().GetKeyCtl().GetKeys(tapPool, GetDataLoader().GetDedicatedArticleCtl().GetReservoir()))
            {
                GetDataLoader().GetKeyCtl().Delete(key, preReporting);
            }
            return base.Delete(tapPool, preReporting);
        }

        /// <summary>
        /// Returns PoolMen minus and plus deltaPrz percent, clamped to MinAbs below and MaxAbs
        /// above. For example, 200 with 10 gives 180 and 220. Convert.ToInt32 rounds halves to
        /// even, so 25 with 10 percent gives a delta of 2, not 3.
        /// </summary>
        internal int[] GetMinMaxAmount(int PoolMen, int MinAbs, int MaxAbs, int deltaPrz)
        {
            int[] array = new int[2];
            double num = deltaPrz / 100.0;
            array[0] = PoolMen - Convert.ToInt32(PoolMen * num);
            array[1] = PoolMen + Convert.ToInt32(PoolMen * num);
            if (array[0] < MinAbs)
            {
                array[0] = MinAbs;
            }
            if (array[1] > MaxAbs)
            {
                array[1] = MaxAbs;
            }
            return array;
        }

        /// <summary>
        /// Erstellt ein TapPool zum vorhalten, als direkt utility methode, die das Model in Bearbeitung behandelt!
        /// </summary>
        /// <param name="moduleNr">Modul für das er benötigt wird</param>
        /// <param name="initHolzfass">Ist das ein Tap für gestufter Verkauf?</param>
        /// <param name="tapPoolPreset">Kann man Default Werte mitgeben, wird kopiert, ohne ID und Modul. Kann auch null sein! </param>
        internal TapPool CreateForecastTapPool(short moduleNr, bool initHolzfass, TapPool tapPoolPreset)
        {
            // int.MinValue as the Id marks an object that has not been stored yet; Insert checks
            // drink articles for the same value.
            TapPool newTappool = new TapPool(moduleNr, int.MinValue);
            new InitTapPool().FirstInit(newTappool);
            // These staged-sale settings override the FirstInit defaults, and the preset is then
            // ignored entirely.
            if (initHolzfass)
            { // Einstellungen für gestuften Verkauf
                newTappool.PreDrawAllowed = true;
                newTappool.SecurityStop = true;
                newTappool.UseGlobalSettings = false;
                newTappool.MinusCreditDeleteMinutes = 300;
            }
            if (tapPoolPreset != null && !initHolzfass)
            {
                // Update copies the preset over the whole pool, so the pool's own Id and module
                // number are saved first and written back afterwards.
                int id = newTappool.Id;
                short moduleNr2 = newTappool.ModuleNr;
                newTappool.Update(tapPoolPreset);
                newTappool.Id = id;
                newTappool.ModuleNr = moduleNr2;
            }
            // The pool always gets a new placeholder drink article, even when a preset was copied.
            CrtTapPoolDrinkArticle(newTappool);
            return newTappool;
        }

        /// <summary>
        /// Neuanlage für einen Tappool
        /// siehe auch: CreateForecastTapPool im Zweifel
        /// </summary>
        /// <param name="tapPool"></param>
        internal void CrtTapPoolDrinkArticle(TapPool tapPool)
        {
            DrinkArticle tapPoolDrinkArticle = new DrinkArticle
            {
                Plu = int.MinValue,
                GroupId_obsolete = 0,
                GlobalArticle = SysPlaceholder.NoGlobalArticle
            };
            tapPoolDrinkArticle.SetType(DrinkArticleTypeEnum.TAP_POOL);
            // The group is forecast before the article is attached to the pool.
            GetDataLoader().GetDrinkArticleCtl().ForecastDrinkArticleGroup(tapPoolDrinkArticle);
            tapPool.SetDrinkArticle(tapPoolDrinkArticle);
        }

        internal bool Insert(TapPool tapPool, DrinkArticle drinkArticle)
        {
            if (tapPool == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Es wurde versucht ein Insert in die DB zu schreiben, ohne ein Daten zu übergeben.");
                return false;
            }
            // The passed drink article always replaces whatever article the pool held.
            tapPool.SetDrinkArticle(drinkArticle);
            DrinkArticleCtl drinkArticleCtl = GetDataLoader().GetDrinkArticleCtl();
            // A new article is inserted first, then its group is forecast and it is updated so
            // that the group is stored as well. An existing article is saved as a clone of its
            // stored version with the edits applied.
            if (tapPool.DrinkArticle.Id == int.MinValue)
            {
                drinkArticleCtl.Insert(tapPool.DrinkArticle);
                drinkArticleCtl.ForecastDrinkArticleGroup(tapPool.DrinkArticle);
                drinkArticleCtl.Update(tapPool.DrinkArticle, tapPool.DrinkArticle.DBKey);
            }
            else
            {
                drinkArticleCtl.ForecastDrinkArticleGroup(tapPool.DrinkArticle);
                DrinkArticle smartProduct = drinkArticleCtl.GetReservoir().GetSmartProduct(tapPool.DrinkArticle.DBKey, true);
                if (smartProduct != null)
                {
                    DrinkArticle drinkArticle2 = DrinkArticle.Clone(smartProduct);
                    drinkArticle2.Update(tapPool.DrinkArticle);
                    drinkArticleCtl.Update(drinkArticle2, drinkArticle2.DBKey);
                }
            }
            LogWriter.Instance.Log(MessageType.BASIC, "Start Insert ", tapPool);
            // AddData must report at least one written row before the pool joins the reservoir and
            // the configuration is flagged as changed. On failure, drink article changes already
            // saved remain saved.
            if (smartFactory.AddData(tapPool) >= 1)
            {
                AddSmartProductToListe(tapPool);
                AttachReservoirDrinkArticle(tapPool);
                LogWriter.Instance.Log(MessageType.BASIC, "Insert in DB und Liste ist erfolgt", tapPool);
                ObsaTra.DataManager.DataLoaderFactory.Instance.TaltanorComposite.SetConfigChanged(true, DateTime.Now);
                return true;
            }
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, $"Für {tapPool.ToJson()} wurde kein Insert durchgeführt!");
            return false;
        }

        internal override bool Insert(SmartProduct smartProduct)
        {
            throw new NotImplementedException("TapPool Insert nicht erlaubt");
        }

        /// <summary>
        /// Rewrites the module number only on pools already filed under that same number.
        /// </summary>
        internal void SetModulNr(short moduleNr)
        {
            foreach (TapPool smartProduct in GetReservoir().GetSmartProducts(moduleNr))
            {
                smartProduct.ModuleNr = moduleNr;
            }
        }
    }
}
