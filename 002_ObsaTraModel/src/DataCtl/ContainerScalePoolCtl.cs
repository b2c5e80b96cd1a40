/*
 * Keeps container scale pools, each billed through a drink article and possibly tied to a billable
 * key. After loading, SetDrinkArticle and SetKey replace placeholder references with reservoir
 * instances. A new pool is built by CreateNew with a placeholder id and a fresh pool article.
 * Insert with a group flag may create a drink article group, stores the article, then stores the
 * pool. Deleting a pool first detaches every scale using it, and the two-argument Delete can also
 * remove the keys assigned to the pool.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Reservoir;
using System.Collections.Generic;

namespace ObsaTra.Model.DataCtl
{


    public class ContainerScalePoolCtl : SmartProductCtl
    {


        public ContainerScalePoolCtl(ContainerScalePoolFactory smartFactory, ContainerScalePoolReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal ContainerScalePoolReservoir GetReservoir()
        {
            return smartReservoir as ContainerScalePoolReservoir;
        }

        /// <summary>
        /// The null check runs after the lookup, so pools that never had an article and pools whose
        /// article wasn't found are both logged.
        /// </summary>
        internal void SetDrinkArticle(DrinkArticleReservoir drinkArticleReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Data.ContainerScalePool containerScalePool in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (containerScalePool.DrinkArticle != null)
                    {
                        containerScalePool.SetDrinkArticle(drinkArticleReservoir.GetSmartProduct(containerScalePool.DrinkArticle.DBKey));
                    }
                    if (containerScalePool.DrinkArticle == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "ContainerScalePoolCtl.SetDrinkArticle: DrinkArticle konnte nicht geladen werden.", containerScalePool);
                    }
                }
            }
        }


        /// <summary>
        /// Unlike SetDrinkArticle, a failed key lookup keeps the existing placeholder, because
        /// SetBillableKey is only called with a key that was found. The log text is made by putting
        /// the billable key label into the missing-thing template.
        /// </summary>
        internal void SetKey(KeyReservoir keyReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Data.ContainerScalePool containerScalePool in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (containerScalePool.BillableKey != null)
                    {
                        Data.Key key = keyReservoir.GetSmartProduct(containerScalePool.BillableKey.DBKey);
                        if (key == null)
                        {
                            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "ContainerScalePoolCtl.SetKey: " + Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.BillableKey), containerScalePool);
                        }
                        else
                        {
                            containerScalePool.SetBillableKey(key);
                        }
                    }
                }
            }
        }


        /// <summary>Liefert Objekt an Hand seines Schlüssels</summary>
        /// <param name="dBKey">Schlüssel des Datenbankobjektes</param>
        /// <returns>Das Objekt, null wenn Schlüssel nicht existiert</returns>
        internal Data.ContainerScalePool GetContainerScalePool(DBKey dBKey)
        {
            return GetReservoir().GetSmartProduct(dBKey);
        }


        /// <summary>Liefert den verwendeten Container</summary>
        internal List<Data.ContainerScalePool> GetContainerScalePools(short moduleNr, Data.DrinkArticle drinkArticle)
        {
            // The moduleNr argument is the module searched, not the article's own module.
            if (drinkArticle == null) { return new List<Data.ContainerScalePool>(); }
            return GetReservoir().GetSmartProducts(moduleNr).FindAll(delegate (Data.ContainerScalePool x) {
                return x.DrinkArticle != null && x.DrinkArticle.DBKey.Equals(drinkArticle.DBKey);
            });
        }

        /// <summary>Liefert den verwendeten Container</summary>
        internal List<Data.ContainerScalePool> GetContainerScalePools(Data.Key billableKey)
        {
            if (billableKey == null) { return new List<Data.ContainerScalePool>(); }
            return GetReservoir().GetSmartProducts(billableKey.ModuleNr).FindAll(delegate (Data.ContainerScalePool x) {
                return x.BillableKey != null && x.BillableKey.DBKey.Equals(billableKey.DBKey);
            });
        }


        /// <summary>Liefert den verwendeten Container</summary>
        internal List<Data.ContainerScalePool> GetContainerScalePools(Data.DedicatedArticle dedicatedArticle)
        {
            // Pools are matched against the DBKey of the dedicated article's DrinkArticle. That
            // DrinkArticle is read inside the filter for every pool that has an article, so it
            // must be set.
            if (dedicatedArticle == null) { return new List<Data.ContainerScalePool>(); }
            return GetReservoir().GetSmartProducts(dedicatedArticle.ModuleNr).FindAll(delegate (Data.ContainerScalePool x) {
                return x.DrinkArticle != null && x.DrinkArticle.DBKey.Equals(dedicatedArticle.DrinkArticle.DBKey);
            });
        }

        /// <summary>Liefert alle Container</summary>
        internal List<Data.ContainerScalePool> GetContainerScalePools(short moduleNr)
        {
            // Pools without a drink article are left out.
            return GetReservoir().GetSmartProducts(moduleNr).FindAll(delegate (Data.ContainerScalePool x) {
                return x.DrinkArticle != null;
            });
        }

        /// <summary>
        /// Erzeugt einen neuen Container
        /// </summary>
        internal Data.ContainerScalePool CreateNew(short moduleNr)
        {
            // int.MinValue is the id before the pool is stored; FirstInit then applies the initial
            // defaults, and a new pool article is attached.
            Data.ContainerScalePool result = new Data.ContainerScalePool(moduleNr, int.MinValue);
            new InitContainerScalePool().FirstInit(result);
            result.SetDrinkArticle(CreateNewPoolArticle());
            return result;
        }


        /// <summary>
        /// Erzeugt einen neuen Pool-Artikel mit den Default-Werten.
        /// Identifizierende Werte wie Nr sind entsprechend ungültig, dienen aber dem Speichern.
        /// Der VKG wird passsend ermittelt.
        /// </summary>
        internal Data.DrinkArticle CreateNewPoolArticle()
        {
            Data.DrinkArticle drinkArticle = new Data.DrinkArticle();
            drinkArticle.Name = "new ContainerScalePool";
            drinkArticle.SetType(DrinkArticleTypeEnum.SCALE_CONTAINER);
            drinkArticle.Plu = int.MinValue;
            drinkArticle.GroupId_obsolete = int.MinValue;
            // The group forecast runs last, on an article whose name, type and placeholder numbers
            // are already set.
            GetDataLoader().GetDrinkArticleCtl().ForecastDrinkArticleGroup(drinkArticle);

            return drinkArticle;
        }


        /// <summary>Speichert Pool-Objekt und Artikel in der Datenbank</summary>
        /// <param name="containerScalePool">Das Pool-Objekt mit seinem Artikel</param>
        /// <param name="createBeverageGroup">Gruppe wird erzeugt und im Artikel vermerkt</param>
        internal bool Insert(Data.ContainerScalePool containerScalePool, bool createBeverageGroup)
        {
            // kein Artikel für den Pool -> keine Chance ihn abzurechnen (möchte man im Bedarfsfall das Gewicht haben, muss ein DummyArtikel bereitgestellt werden (die Anwendugn wird schon ziemlich über den Poolartikel stolpern)
            if (containerScalePool == null || containerScalePool.DrinkArticle == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Es wurde versucht einen ContainerScalePool ohne Artikel anzulegen.", containerScalePool);
                return false;
            }
            else
            {
                // groupCreated starts true, so a database without group support doesn't count as a
                // failure; each later step combines its result into it.
                bool groupCreated = true;
                //Dem Drinkartikel wird eine Getränkegruppe zugewiesen
                if (createBeverageGroup)
                {
                    DrinkArticleGroupsCtl drinkArticleGroupsCtl = GetDataLoader().GetDrinkArticleGroupsCtl();
                    if (drinkArticleGroupsCtl == null)
                    {
                        LogWriter.Instance.Log(MessageType.WARNING, "ContainerScalePoolCtl.Insert: keine Getränkegruppe angelegt, die DB-Version kennt keine Gruppen.", containerScalePool);
                    }
                    else
                    {
                        // The group is named from the pool description and attached to the article
                        // even if inserting the group fails.
                        Data.DrinkArticleGroup drinkArticleGroup = drinkArticleGroupsCtl.CrtNextGroup(DrinkArticleGroupTypeEnum.POOL, containerScalePool.Description);
                        groupCreated = drinkArticleGroupsCtl.Insert(drinkArticleGroup);
                        containerScalePool.DrinkArticle.DrinkArticleGroup = drinkArticleGroup;
                    }
                }
                // The article insert is on the left of &&, so it runs even after a failed group
                // insert, and the pool insert on the next line also runs regardless. Example:
                // group insert false, article true, pool true gives false overall, with the
                // article and pool stored.
                groupCreated = GetDataLoader().GetDrinkArticleCtl().Insert(containerScalePool.DrinkArticle) && groupCreated;
                return Insert(containerScalePool) && groupCreated;
            }
        }


        internal void PersistDrinkArticleChange(ContainerScalePool containerScalePool, DrinkArticle oldDrinkArticle)
        {
            if (containerScalePool == null)
            {
                return;
            }

            // Moves the module's dedicated articles from the old drink article to the pool's
            // current one; a null pool does nothing.
            GetDataLoader().GetDedicatedArticleCtl().MigrateToNewDrinkArticle(containerScalePool.ModuleNr, oldDrinkArticle, containerScalePool.DrinkArticle);
        }


        /// <summary>Löscht Pool-Objekt und eventuell zugehörige Schlüssel in der Datenbank (aber nicht den Artikel)</summary>
        internal bool Delete(Data.ContainerScalePool containerScalePool, bool deleteAssignedKeys)
        {
            bool result = true;
            if (deleteAssignedKeys)
            {
                KeyCtl keyCtl = GetDataLoader().GetKeyCtl(null);
                // ToArray copies the keys first so they can be deleted while looping. Each key
                // delete runs even after an earlier one fails, and the pool itself is deleted
                // whatever the key results are.
                foreach (Data.Key key in keyCtl.GetKeys(containerScalePool).ToArray())
                {
                    result = keyCtl.Delete(key) && result;
                }
            }
            return Delete(containerScalePool) && result;
        }


        /// <summary>Löscht einen Satzt</summary>
        /// <param name="smartProduct">Das Inhaltsobjekt mit sämtlichen Allgemeinen Parametern wie z.b. Bezeichnung. Inhaltsobjekt =   ContainerScalePool</param>
        /// <returns>true, wenn erfolgreich, sonst false</returns>
        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen ContainerScalePool ", smartProduct);
            Data.ContainerScalePool containerScalePool = (Data.ContainerScalePool)smartProduct;

            // Every scale referencing the pool is handled first. Without preReporting, the scale's
            // pool is set to null and the scale is updated. With preReporting, only a line of the
            // form "UPDATE <scale>: <pool id> --> null" is queued, and the scale is left
            // unchanged.
            foreach (Data.Scale scale in GetDataLoader().GetScaleCtl().GetScales(containerScalePool))
            {
                if (preReporting == null)
                {
                    scale.SetContainerScalePool(null);
                    GetDataLoader().GetScaleCtl().Update(scale, scale.DBKey);
                }
                else
                {
                    preReporting.Add($"UPDATE {scale.GetTechnicalDescription()}: {scale.ContainerScalePool.Id} --> null");
                }
            }
            // If the base delete fails, false is returned, but scales already detached stay
            // detached.
            if (base.Delete(containerScalePool, preReporting) == false) { return false; }

            return true;
        }


    }
}
