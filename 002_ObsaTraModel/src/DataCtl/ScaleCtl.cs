using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    /// <summary>
    /// Controller for weighing units; keeps their links to bus nodes, enclosures, pools and keys
    /// consistent with the reservoir, and removes the unit's key when the unit is deleted.
    /// </summary>
    public class ScaleCtl : SmartProductCtl
    {
        public ScaleCtl(ScaleFactory smartFactory, ScaleReservoir smartReservoir)
        {
            // The reservoir is set before the factory; GetReservoir relies on the stored reservoir
            // being a ScaleReservoir, otherwise it returns null.
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal ScaleReservoir GetReservoir()
        {
            return smartReservoir as ScaleReservoir;
        }

        /// <summary>
        /// ACHTUNG: Diese sollte nicht viel verwendet werden da dazu evtl sehr viele Datenbankzugriffe notwendig sind.
        /// Stattdessen sollten die jeweiligen Teilmodelle tiefer geladen werden (sollte gemache sein). 
        /// </summary>
        /// <param name="canNodeReservoir"></param>
        internal void SetCanNodes(CanNodeReservoir canNodeReservoir)
        {
            // Visits every unit of every module, so the cost grows with the total unit count, not
            // with one module.
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Scale Product in GetReservoir().GetSmartProducts(moduleNr))
                {
                    /// Test Ob zugeordneter CanNode bekannt. Falls (noch) nicht kann er nachgeladen werden.
                    if (Product.CanNode != null)
                    {
                        // The existing reference is passed as the fallback, so the unit keeps its
                        // current node when the reservoir does not resolve the key.
                        Product.SetCanNode(canNodeReservoir.GetSmartProduct(Product.CanNode.DBKey, Product.CanNode));
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "ScaleCtl.SetCanNodes: CanNode konnte nicht geladen werden", Product);
                    }
                }
            }
        }

        /// <summary>
        /// ACHTUNG: Diese sollte nicht viel verwendet werden da dazu evtl sehr viele Datenbankzugriffe notwendig sind.
        /// Stattdessen sollten die jeweiligen Teilmodelle tiefer geladen werden (sollte gemache sein). 
        /// </summary>
        /// <param name="scaleDoorReservoir"></param>
        internal void SetScaleDoor(ScaleDoorReservoir scaleDoorReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Scale smartproduct in GetReservoir().GetSmartProducts(moduleNr))
                {
                    /// Test Ob zugeordneter ScaleDoor bekannt. Falls (noch) nicht kann er nachgeladen werden.
                    if (smartproduct.ScaleDoor != null)
                    {
                        // Replaces the placeholder enclosure, which only carries a key, with the
                        // instance held by the enclosure reservoir.
                        smartproduct.SetScaleDoor(scaleDoorReservoir.GetSmartProduct(smartproduct.ScaleDoor.DBKey, true));
                    }

                    /// Testet, ob ein ScaleDoor mit der passenden ID geladen werden kann
                    /// Falls nicht, ist Wert auf NULL zu setzen !!!
                    /// Es traten nämlich Testsituationen auf, in denen die IDs in den SmartProducts nicht passten (-> function abort).
                    /// Da bei Abort noch nicht alle SmartProducts Factories auf gemeinsamen Stand (die ganze Timing-Prozedur), konnte
                    /// die ZuweisungsMethode noch nicht aufgerufen werden.
                    /// -> Test für diese Situation einbauen.
                    if (smartproduct.ScaleDoor == null)
                    {
                        // A missing enclosure counts as a serious error only in the active module;
                        // units of other modules are only warned about, because their enclosures
                        // are not resolved here.
                        if (smartproduct.ModuleNr == DataLoaderFactory.Instance.GetActModule().ModuleNr)
                        {
                            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "ScaleCtl.SetScaleDoor: ScaleDoor konnte nicht geladen werden", smartproduct);
                        }
                        else
                        {
                            LogWriter.Instance.Log(MessageType.WARNING, "ScaleCtl.SetScaleDoor: ScaleDoor aus nicht aktuellem Modul wird (momentan) nicht gesetzt", smartproduct);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Although a Scale is always assigned to a container scale pool, 
        /// this method seems to be necessary as the creation of the scale pool and the assignment of a scale to the scale pool 
        /// are two operations that are not correlated.
        /// Both operations are performed asynchronously therefore, 
        /// it is hard to keep track which element has been inserted and updated already.
        /// To avoid crashes, we set the reference to null if no scale pool has been found.
        /// </summary>
        /// <param name="containerScalePoolReservoir"></param>
        internal void SetContainerScalePoolReservoir(ContainerScalePoolReservoir containerScalePoolReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Scale smartproduct in GetReservoir().GetSmartProducts(moduleNr))
                {
                    // A null pool or an empty key clears the reference, so later lookups never
                    // follow a key that cannot be resolved.
                    if (smartproduct.ContainerScalePool == null || smartproduct.ContainerScalePool.DBKey.IsEmpty)
                    {
                        smartproduct.SetContainerScalePool(null);
                    }
                    else
                    {
                        // If the pool is not in the reservoir yet, the result of the lookup is
                        // stored as it is, and the reference may end up null.
                        smartproduct.SetContainerScalePool(containerScalePoolReservoir.GetSmartProduct(smartproduct.ContainerScalePool.DBKey, true));
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list containing the scales whose reference to the given scale pool is equal
        /// to the given scale pool
        /// </summary>
        /// <param name="containerScalePool"></param>
        /// <returns></returns>
        internal List<Scale> GetScales(ContainerScalePool containerScalePool)
        {
            if (containerScalePool == null)
            {
                return new List<Scale>();
            }
            else
            {
                // Only the pool's own module is searched, so units in other modules are never
                // returned even when their keys match.
                return GetReservoir().GetSmartProducts(containerScalePool.ModuleNr).FindAll(x => x.ContainerScalePool != null && x.ContainerScalePool.DBKey.Equals(containerScalePool.DBKey));
            }
        }

        /// <summary>
        /// Returns a list containing the scales in the module of the given cannode
        /// whose reference to cannode is equal
        /// to the given cannode
        /// </summary>
        /// <param name="canNode"></param>
        /// <returns></returns>
        internal List<Scale> GetScales(CanNode canNode)
        {
            if (canNode == null)
            {
                return new List<Scale>();
            }
            return GetReservoir().GetSmartProducts(canNode.ModuleNr).FindAll(x => x.CanNode != null && x.CanNode.DBKey.Equals(canNode.DBKey));
        }

        /// <summary>
        /// The bus only exists within a module. Combining the busid number with the module number is enough.
        /// </summary>
        /// <param name="moduleNr"></param>
        /// <param name="busId"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        internal Scale GetScaleByBus(short moduleNr, int busId, int number)
        {
            // A unit without a bus node is never matched, even if its bus id and number fit.
            return GetReservoir().GetSmartProducts(moduleNr).Find(x => x.CanNode != null && x.BusId == busId && x.Number == number && x.ModuleNr == moduleNr);
        }

        /// <summary>
        /// The scaledoor may be null
        /// </summary>
        /// <param name="scaleDoor"></param>
        /// <returns></returns>
        internal List<Scale> GetScales(ScaleDoor scaleDoor)
        {
            if (scaleDoor == null)
            {
                return new List<Scale>();
            }
            return GetReservoir().GetSmartProducts(scaleDoor.ModuleNr).FindAll(x => x.ScaleDoor != null && x.ScaleDoor.DBKey.Equals(scaleDoor.DBKey));
        }

        /// <summary>
        /// Deletes the unit's key first, so no key remains that points to a deleted unit.
        /// </summary>
        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen Scale ", smartProduct);
            Scale scale = (Scale)smartProduct;
            /// Falls ein Schlüssel exitiert wird dieser jetzt gelöscht
            if (MuxScale.UsesKey(scale.Mode))
            {
                // Only modes for which MuxScale.UsesKey is true can own a key; for other modes the
                // key lookup is skipped.
                Key key = GetDataLoader().GetKeyCtl(null).GetKey(scale);
                if (key != null) GetDataLoader().GetKeyCtl(null).Delete(key, preReporting);
            }
            return base.Delete(scale, preReporting);
        }

        internal Scale GetScale(Key key)
        {
            // Only piece and container keys belong to a unit; any other key type returns null
            // without a search.
            if (key.Type != KeyTypeEnum.PIECES && key.Type != KeyTypeEnum.CONTAINER)
            {
                return null;
            }
            else
            {
                Scale scale = null;
                // The loop does not stop at the first hit, so with duplicate ids the last matching
                // unit in the module wins.
                foreach (Scale sc in GetReservoir().GetSmartProducts(key.ModuleNr))
                {
                    if (sc.Id == key.ParentId)
                    {
                        scale = sc;
                    }
                }
                return scale;
            }
        }

        /// <summary>
        /// The canNode may contain the databse id 0 (NullCanNode).
        /// Then all scales are relevant whose scaleDoor has a Lock with index = 0.
        /// </summary>
        /// <param name="canNode"></param>
        /// <returns></returns>
        internal List<Key> GetKeys(CanNode canNode)
        {
            List<Key> keys = new List<Key>();
            // canNode is dereferenced here, so the null branch below is never reached; callers
            // must pass a node, which may be the id-0 node.
            foreach (Scale scale in GetReservoir().GetSmartProducts(canNode.ModuleNr))
            {
                if (scale.ScaleDoor != null && scale.ScaleDoor.LockDisplayLock != null && MuxScale.UsesKey(scale.Mode))
                {
                    // Only units whose enclosure lock is a display lock or the main lock can
                    // contribute a key.
                    if (scale.ScaleDoor.LockDisplayLock.IsDisplayLock() || scale.ScaleDoor.LockDisplayLock.IsMainLock())
                    {
                        Key key = null;
                        if (canNode == null)
                        {
                            if (scale.ScaleDoor.LockDisplayLock.IsMainLock())
                            {
                                key = GetDataLoader().GetKeyCtl(null).GetKey(scale);
                            }
                        }
                        else
                        {
                            // A lock belongs to a node when the lock index equals the node's bus
                            // id; for example a lock with index 3 matches the node on bus 3.
                            if (scale.ScaleDoor.LockDisplayLock.Index == canNode.BusId)
                            {
                                key = GetDataLoader().GetKeyCtl(null).GetKey(scale);
                            }
                        }

                        /// Add only, if a key is found
                        if (key != null)
                        {
                            keys.Add(key);
                        }
                    }
                }
            }
            return keys;
        }

        /// <summary>
        /// Calculates the g content at which the amount of digits per unit goes to zero by pessimistically assuming that the 
        /// scales without a small lower limit are full. To which relevanzschwelle the conversion factor corresponds is calculated from
        /// the list of the scales to which the given scale is assigned to the scale pool.
        /// </summary>
        /// <param name="cloneScale"></param>
        /// <returns></returns>
        internal float GetRelevanzschwelle(Scale cloneScale)
        {
            // int.MaxValue marks that no key amount was found, so the method can tell "no keys"
            // apart from a real minimum.
            int minimumDataCarrierLimit = int.MaxValue;
            if (cloneScale.ContainerScalePool != null)  
            {
                foreach (Key otherKey in GetDataLoader().GetKeyCtl(null).GetKeys(cloneScale.ContainerScalePool))
                {
                    if (otherKey.Amount < minimumDataCarrierLimit)
                    {
                        minimumDataCarrierLimit = otherKey.Amount;
                    }
                }
            }
            // A minimum of 0 or no keys at all means no threshold applies, signalled by -1.
            if (minimumDataCarrierLimit == 0 || minimumDataCarrierLimit == int.MaxValue)
            {
                /// No relevanzschwelle defined
                return -1;
            }
            else
            {
                // Example: 2500 digits per content unit and a smallest key amount of 400 give 2.5
                // × 200 = 500.
                float conversionFactor = Convert.ToSingle( cloneScale.DigitsPerContentUnit) /1000;
                float relevanzSchwelle = minimumDataCarrierLimit / 2f;
                return conversionFactor * relevanzSchwelle;
            }
           
        }

        /// <summary>
        /// Persists the current state of the key and scale. 
        /// Currently, a general cargo key is used to check if a general cargo is permitted.        
        /// </summary>
        /// <param name="cloneKey"></param>
        /// <param name="oldKey"></param>
        /// <param name="additionalArticleRows"></param>
        /// <returns></returns>
        internal bool SaveGeneralCargoKey(Key cloneKey, Key oldKey, IEnumerable<GridAdditionalValidArticle> additionalArticleRows)
        {
            // Saves a piece-goods key: it is inserted when new, deleted when its article was
            // removed and updated otherwise, and then the extra allowed articles are brought in
            // line with the grid rows.
            KeyCtl keyCtl = GetDataLoader().GetKeyCtl(null);
            DrinkArticleCtl drinkArticleCtl = GetDataLoader().GetDrinkArticleCtl();
            AdditionalValidArticleCtl additionalValidArticleCtl = GetDataLoader().GetAdditionalValidArticleCtl();
            bool result = false;

            // int.MinValue marks a key that has not been stored yet; it is inserted only once a
            // stored drink article (id not int.MinValue) is assigned.
            if (cloneKey.Id == int.MinValue)
            { 
                if (cloneKey.DrinkArticle != null && cloneKey.DrinkArticle.Id != int.MinValue)
                {
                    result = keyCtl.Insert(cloneKey);
                    drinkArticleCtl.UpdateArticleTypeAndUse(cloneKey.ModuleNr, cloneKey.DrinkArticle);
                }
            }
            else
            { 
                if (cloneKey.DrinkArticle == null)
                {
                    // Removing the drink article from a stored key deletes the key; the stored
                    // instance is taken from the reservoir, not the clone.
                    result = keyCtl.Delete(keyCtl.GetReservoir().GetSmartProduct(cloneKey.DBKey, true));
                }
                else
                {
                    result = keyCtl.Update(cloneKey, cloneKey.DBKey);
                    drinkArticleCtl.UpdateArticleTypeAndUse(cloneKey.ModuleNr, cloneKey.DrinkArticle);
                    /// Update drink article of old restricted drink article if specified
                    if (oldKey.DrinkArticle != null && !cloneKey.DrinkArticle.DBKey.Equals(oldKey.DrinkArticle.DBKey))
                    {
                        drinkArticleCtl.UpdateArticleTypeAndUse(oldKey.ModuleNr, oldKey.DrinkArticle);
                    }
                }
            }

            /// Update Additional Valid Articles
            if (cloneKey.DrinkArticle != null)
            {
                List<GridAdditionalValidArticle> realAdditionalValidArticles = additionalArticleRows.ToList();
                // The stored list is copied before deletions, so the list being looped over is not
                // changed during the loop.
                foreach (AdditionalValidArticle additionalArticle in additionalValidArticleCtl.GetAdditionalValidArticles(cloneKey).ToList())
                {
                    // Stored extra articles that have no row in the grid any more are deleted.
                    if (realAdditionalValidArticles.Count(x => x.DrinkArticle.Equals(additionalArticle.DrinkArticle)) == 0)
                    {
                       additionalValidArticleCtl.Delete(additionalArticle);
                    }
                }

                foreach (var additionalValidArticleItem in realAdditionalValidArticles)
                {
                    // Every row is bound to the saved key before it is written, so new rows point
                    // to the key inserted above.
                    additionalValidArticleItem.GetAdditionalArticle().SetKey(cloneKey);
                        
                    if (additionalValidArticleItem.GetAdditionalArticle().RowID == int.MinValue)
                    {
                        /// Additional Valid Article vermissen creation Date in Db. WEnn noch nciht im Modul in Db gespeichert (noch keine Abgabe von dem ARtikel) gibt es sonst einen Fehler beim Insert.. 
                        Key keyOfValidArticle = additionalValidArticleItem.GetAdditionalArticle().Key;
                        DrinkArticle drinkArticleOfValidArtivle = additionalValidArticleItem.GetAdditionalArticle().DrinkArticle;
                        
                        // A new row is written only if no entry for the same key and article
                        // exists yet, which prevents duplicates.
                        AdditionalValidArticle existingAdditionalArticle = additionalValidArticleCtl.GetAdditionalValidArticle(keyOfValidArticle, drinkArticleOfValidArtivle);
                        if (existingAdditionalArticle == null)
                        {
                            additionalValidArticleCtl.Alter(additionalValidArticleItem.GetAdditionalArticle(), additionalValidArticleItem.GetAdditionalArticle().DBKey);
                        }    
                    }
                    else
                    {
                        additionalValidArticleCtl.Alter(additionalValidArticleItem.GetAdditionalArticle(), additionalValidArticleItem.GetAdditionalArticle().DBKey);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets or creates the general cargo key for a given clone of a scale.
        /// "Lade" does not save the general cargo key right away, as we cannot know if the respective button is clicked.
        /// Therefore, we nee the assignment between key and scale to be cached to get access to the respective fields (e.g. TimeEnabled).
        /// </summary>
        /// <param name="cloneScale"></param>
        /// <returns></returns>
        internal Key GetOrCreateGeneralCargoKey(Scale cloneScale)
        {
            // Works on a clone, so changes in the dialog do not reach the stored key until it is
            // saved.
            Key cloneKey = Key.Clone(GetDataLoader().GetKeyCtl(null).GetKey(cloneScale));
            /// There is no general cargo key yet
            if (cloneKey == null)
            {
                /// Pre-populate the pseudo general cargo key with the default values
                cloneKey = new Key(cloneScale.ModuleNr, int.MinValue);
                cloneKey.Type = KeyTypeEnum.PIECES;
                // The default window covers the whole day.
                cloneKey.TimeEnabled = "00:00:00";
                cloneKey.TimeDisabled = "23:59:59";
                cloneKey.CreditAutomode = CreditAutomodeEnum.ACTIVE;
                /// Assign the piece count to 1 to get a key that is recognized as general cargo key later. It would normally
                /// be 0 until we assigned a drink article. A value of 0 is not allowed in this case the visibility of the respective button
                /// would be assigned to "False"  by default. 
                cloneKey.Pieces = 1;
                cloneKey.SetScale(cloneScale);
            }
            return cloneKey;
        }

        /// <summary>
        /// ACHTUNG: Diese sollte nicht viel verwendet werden da dazu evtl sehr viele Datenbankzugriffe notwendig sind.
        /// Stattdessen sollten die jeweiligen Teilmodelle tiefer geladen werden (sollte gemache sein). 
        /// </summary>
        internal void SetKey()
        {
            // Looks up the key of every unit in every module, one lookup per unit.
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Scale Product in GetReservoir().GetSmartProducts(moduleNr))
                {
                    // the DataLoader may be null if the Login ist not done so far
                    Product.SetKey(GetDataLoader().GetKeyCtl(null).GetKey(Product));
                }
            }
        }



    }
}
