/*
 * Manages the drink articles held in a DrinkArticleReservoir: it allocates and checks PLUs, groups
 * articles, assigns images, derives each article's type from where it is used, builds a
 * semicolon-separated export and cascades deletes. It reaches related data (keys, additional valid
 * articles, groups, images, usage records) through controllers from the data loader. Every call to
 * Update runs UpdateArticleTypeAndUse after the base update, so a stored change can also change
 * the article's type. The group methods change the passed articles in memory and return the
 * changed ones; they store nothing themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;
using ObsaTra.Model.Validater;

namespace ObsaTra.Model.DataCtl
{
    public class DrinkArticleCtl : SmartProductCtl
    {
        
        /// <summary>
        /// The reservoir and factory passed here are handed to the base class; every later lookup
        /// in this class goes through GetReservoir.
        /// </summary>
        public DrinkArticleCtl(DrinkArticleFactory smartFactory, DrinkArticleReservoir smartReservoir) : base()
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        #region internal functions

        /// <summary>
        /// Casts the base class's reservoir with "as", so it yields null if the base holds a
        /// reservoir of another type. The constructor always stores a DrinkArticleReservoir.
        /// </summary>
        internal DrinkArticleReservoir GetReservoir()
        {
            return smartReservoir as DrinkArticleReservoir;
        }

        /// <summary>
        /// Creates a blank DrinkArticle and lets InitDataManager set its initial values. The
        /// article is not added to the reservoir here.
        /// </summary>
        internal DrinkArticle InitNewSmartProduct()
        {
            DrinkArticle newDrinkArticle = new DrinkArticle();
            InitDataManager.Instance.InitSmartProduct(newDrinkArticle);
            return newDrinkArticle;
        }

        /// <summary>
        /// Finds a free PLU at or after lastPlu by walking over occupied blocks. An empty reservoir
        /// always yields 1.
        /// </summary>
        internal int GetNextPlu(int lastPlu)
        {
            if (GetReservoir().GetSmartProducts().Count == 0)
            {
                return 1;
            }
            // A lastPlu of 0 or int.MinValue means no previous PLU, so the search instead looks
            // for the first gap in the PLUs already used.
            if (lastPlu == 0 || lastPlu == int.MinValue)
            {
                return GetFirstMissingPlu();
            }
            int nextPlu = lastPlu;
            while (true)
            {
                DrinkArticle nextArticle = GetArticleByPlu(nextPlu);
                if (nextArticle == null) return nextPlu;
                // Jumps past the whole block this article occupies: with Plu 10 and PluRange 3,
                // PLUs 10 to 13 are taken and the next candidate is 14. A PluRange of int.MinValue
                // means no range and counts as zero here.
                nextPlu += (1 + (nextArticle.PluRange != int.MinValue ? nextArticle.PluRange : 0));
            }
        }

        /// <summary>
        /// Collects every occupied PLU, including the extra numbers of each range, then counts up
        /// from the smallest one. Example: an article at 5 with range 2 and one at 8 give
        /// {5,6,7,8}; the result is 9. The search starts at the smallest used PLU, not at 1, so a
        /// gap below it is never returned.
        /// </summary>
        private int GetFirstMissingPlu()
        {
            HashSet<int> plus = new HashSet<int>();
            foreach (var article in GetReservoir().GetSmartProducts())
            {
                // Only positive base PLUs are added, but the range numbers of an article are added
                // whenever it has a range.
                if(article.Plu > 0)
                    plus.Add(article.Plu);
                if (article.HasPluRange)
                {
                    for (int i = 1; i <= article.PluRange; i++)
                    {
                        plus.Add(article.Plu + i);
                    }
                }
            }
            // No positive PLU and no range at all leaves the set empty, and the first PLU becomes
            // 1.
            if (plus.Count == 0) return 1;
            int value = plus.Min();
            while (plus.Contains(value))
            {
                value++;
            }
            return value;
        }

        /// <summary>
        /// Builds CSV lines: a header row, then one row per article ordered by PLU. Only KNOWN,
        /// UNKNOWN and NOT_ASSIGNED articles are exported. Text fields go through
        /// Util.EscapeForExport and the type through Util.EnumTranslate.
        /// </summary>
        public List<string> GenerateExport()
        {
            List<string> csvExport = new();
            DrinkArticleGroupsCtl drinkArticleGroupsCtl = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleGroupsCtl();
            string separator = ";";

            // The header has eight columns and must stay in step with the eight values joined for
            // each article further down.
            csvExport.Add(string.Join(separator, "PLU", "Name", "Kurzbez. Zeile1", "Kurzbez. Zeile2",
                "Getränkegruppe (Id, Name)", "Warengruppe (Id, Name)", "Kassenartikel Name",
                "State"));
            foreach (DrinkArticle drinkArticle in GetReservoir().GetSmartProducts().OrderBy(x => x.Plu))
            {
                if (drinkArticle.Type != DrinkArticleTypeEnum.KNOWN &&
                    drinkArticle.Type != DrinkArticleTypeEnum.UNKNOWN &&
                    drinkArticle.Type != DrinkArticleTypeEnum.NOT_ASSIGNED) continue;
                string drinkArticleGroup = "";
                // An Id of -1 means no drink article group. The group is looked up by DBKey(0,
                // Id). If the groups controller is missing or the lookup finds nothing, the column
                // stays empty.
                if (drinkArticleGroupsCtl != null && drinkArticle.DrinkArticleGroup.Id != -1)
                {
                    DrinkArticleGroup group = drinkArticleGroupsCtl.GetReservoir().GetSmartProduct(
                        new DBKey(0, drinkArticle.DrinkArticleGroup.Id), logError: true);
                    if (group != null) drinkArticleGroup = group.Number + ", " + group.Name;
                }

                string productGroup = "";
                // The product group column is resolved against the same drink article groups
                // controller, again as "number, name", and stays empty when unset (int.MinValue)
                // or not found.
                if (drinkArticleGroupsCtl != null && drinkArticle.ProductGroupId__obsolete != int.MinValue)
                {
                    DrinkArticleGroup group = drinkArticleGroupsCtl.GetReservoir().GetSmartProduct(
                        new DBKey(0, drinkArticle.ProductGroupId__obsolete), logError: true);
                    if (group != null) productGroup = group.Number + ", " + group.Name;
                }

                csvExport.Add(string.Join(separator, drinkArticle.Plu, Util.EscapeForExport(drinkArticle.Name),
                    Util.EscapeForExport(drinkArticle.ShortName1), Util.EscapeForExport(drinkArticle.ShortName2),
                    drinkArticleGroup, productGroup, Util.EscapeForExport(drinkArticle.CashArticleName),
                    Util.EnumTranslate(drinkArticle.Type)));
            }

            return csvExport;
        }

        #endregion

        /// <summary>
        /// Filters by any of the given types. An article is added once for each matching entry, so
        /// repeating a type in the arguments repeats articles. Calling it with no arguments picks
        /// the parameterless overload below, not this one.
        /// </summary>
        public List<DrinkArticle> GetDrinkArticles(params DrinkArticleTypeEnum[] DrinkArticleTypeEnums)
        {
            List<DrinkArticle> drinkArticles = new();

            foreach (DrinkArticle drinkArticle in GetReservoir().GetSmartProducts())
            {
                foreach (var DrinkArticleTypeEnum in DrinkArticleTypeEnums)
                {
                    if (drinkArticle.Type == DrinkArticleTypeEnum)
                    {
                        drinkArticles.Add(drinkArticle);
                    }
                }
            }
            return drinkArticles;
        }

        /// <summary>
        /// Returns all DrinkArticles which are in a certain DrinkArticlegroup.
        /// </summary>
        /// <returns>List of all DrinkArticles of the group</returns>
        public List<DrinkArticle> GetDrinkArticlesByBeverageGroup(int beverageGroup)
        {
            // Matches on the group's Id, not on its Number.
            return GetReservoir().GetSmartProducts().Where(x => x.DrinkArticleGroup.Id == beverageGroup).ToList();
        }

        /// <summary>
        /// True, sobald ein Artikel ein eigenes, ungleich sys_undefined, Bild zugewiesen hat.
        /// GetImageBase64 liefert dann den Bildinhalt.
        /// </summary>
        public bool HasOwnImage(DrinkArticle drinkArticle)
        {
            // An ImageId of int.MinValue means no image. The method also returns false when no
            // image controller is available, so GetImageBase64 never calls a missing controller.
            return (drinkArticle != null && 
                    drinkArticle.ImageId != int.MinValue &&
                    GetDataLoader().GetSmartImageCtl() != null);
        }

        /// <summary>
        /// Liefert den Bildinhalt als Base64, falls der Artikel ein eigenes Bild hat, 
        /// sonst <see langword="null"/>.
        /// </summary>
        public string GetImageBase64(DrinkArticle drinkArticle)
        {
            if (!HasOwnImage(drinkArticle)) return null;
            return GetDataLoader().GetSmartImageCtl().GetImageBase64(drinkArticle.ImageId);
        }

        /// <summary>
        /// Calls the parameterless GetDrinkArticles, so these are all articles for which
        /// IsDrinkArticle is true, followed by all TAP_POOL articles. An article that is both
        /// appears twice.
        /// </summary>
        internal List<DrinkArticle> GetArticlesEligibleForImages()
        {
            List<DrinkArticle> drinkArticles = new();
            drinkArticles.AddRange(GetDrinkArticles());
            drinkArticles.AddRange(GetArticles(DrinkArticleTypeEnum.TAP_POOL));
            return drinkArticles;
        }

        internal List<DrinkArticle> GetArticlesWithoutImage()
        {
            return GetArticlesEligibleForImages().Where(article => !HasOwnImage(article)).ToList();
        }

        /// <summary>
        /// Goes through SetImageId, so the change is stored through Update and the article's type
        /// and use are recomputed afterwards.
        /// </summary>
        internal bool AssignImage(DrinkArticle drinkArticle, int imageId)
        {
            return SetImageId(drinkArticle, imageId);
        }

        /// <summary>
        /// Writing int.MinValue is how an image is removed; HasOwnImage treats that value as no
        /// image.
        /// </summary>
        internal bool UnassignImage(DrinkArticle drinkArticle)
        {
            return SetImageId(drinkArticle, int.MinValue);
        }

        /// <summary>
        /// Removes one image from every article that uses it. The matches are copied with ToList
        /// first, so updates made in the loop do not change the sequence being enumerated. The
        /// &amp;= keeps going after a failure and returns false if any single update failed.
        /// </summary>
        internal bool UnassignImage(int imageId)
        {
            bool allOk = true;
            foreach (var drinkArticle in GetReservoir().GetSmartProducts().Where(x => x.ImageId == imageId).ToList())
            {
                allOk &= UnassignImage(drinkArticle);
            }
            return allOk;
        }

        /// <summary>
        /// Works on the reservoir's own copy found by DBKey, not on the caller's object. If the id
        /// is unchanged it returns true without storing. Otherwise a clone gets the new id and is
        /// written through Update, so the stored article is not changed before the update runs.
        /// </summary>
        private bool SetImageId(DrinkArticle drinkArticle, int imageId)
        {
            if (drinkArticle == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SetImageId ohne Artikel aufgerufen.");
                return false;
            }

            DrinkArticle drinkArticleInReservoir = GetReservoir().GetSmartProduct(drinkArticle.DBKey, logError: false);
            if (drinkArticleInReservoir == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SetImageId: Artikel nicht im Reservoir gefunden.", drinkArticle);
                return false;
            }

            if (drinkArticleInReservoir.ImageId == imageId)
            {
                return true;
            }

            DrinkArticle updatedDrinkArticle = DrinkArticle.Clone(drinkArticleInReservoir);
            updatedDrinkArticle.ImageId = imageId;
            return Update(updatedDrinkArticle, updatedDrinkArticle.DBKey);
        }

        /// <summary>
        /// Reports whether another drink article already has exactly the same name. Equals here is
        /// case-sensitive. The article itself and an optional replacedArticle are excluded by Id,
        /// so an article that replaces another can take over its name. Non-drink articles and null
        /// names never collide.
        /// </summary>
        internal bool HasNameCollision(DrinkArticle drinkArticle, DrinkArticle replacedArticle = null)
        {
            if (drinkArticle == null || !drinkArticle.IsDrinkArticle() || drinkArticle.Name == null) return false;
            return GetReservoir().GetSmartProducts().Any(x => x.IsDrinkArticle() && 
                                                              x.Name != null &&
                                                              x.Id != drinkArticle.Id && 
                                                              (replacedArticle == null || x.Id != replacedArticle.Id) &&
                                                              x.Name.Equals(drinkArticle.Name));
        }


        /// <summary>
        /// Puts two articles into a new group. Each one is first taken out of its old group; a
        /// two-member group is dissolved completely, so its partner also appears in the result. The
        /// new id is one above the highest group id still in use after those removals, or 1 if
        /// there is none. Example: highest existing id 7 gives 8. The result lists each changed
        /// article once, and the caller has to store them.
        /// </summary>
        public List<DrinkArticle> CreateNewGroup(DrinkArticle drinkArticle1, DrinkArticle drinkArticle2)
        {
            List<DrinkArticle> drinkArticlesNew = new();

            if (drinkArticle1.GroupId_obsolete != int.MinValue)
            {
                //abgewandelte Rückgabe
                drinkArticlesNew.AddRange(RemoveFromGroup(drinkArticle1));
            }

            if (drinkArticle2.GroupId_obsolete != int.MinValue)
            {
                //abgewandelte Rückgabe
                drinkArticlesNew.AddRange(RemoveFromGroup(drinkArticle2));
            }


            int newGroupId = 0;
            IEnumerable<DrinkArticle> drinkArticlesGroups = GetReservoir().GetSmartProducts().Where(x => x.GroupId_obsolete != int.MinValue);
            if (drinkArticlesGroups.Count() != 0)
            {
                newGroupId = drinkArticlesGroups.Max(x => x.GroupId_obsolete);
            }
            drinkArticle1.GroupId_obsolete = newGroupId + 1;
            drinkArticle2.GroupId_obsolete = newGroupId + 1;
            // RemoveFromGroup may already have listed this article, so it is added only if it is
            // not there yet. This keeps the returned list free of duplicates.
            if(drinkArticlesNew.IndexOf(drinkArticle1) == -1)
                drinkArticlesNew.Add(drinkArticle1);
            if (drinkArticlesNew.IndexOf(drinkArticle2) == -1)
                drinkArticlesNew.Add(drinkArticle2);

            return drinkArticlesNew;
        }

        /// <summary>
        /// Adds a drinkArticle to an existing group.
        /// </summary>
        /// <returns>List of all changed DrinkArticles</returns>
        public List<DrinkArticle> AddToGroup(DrinkArticle drinkArticle, int groupId)
        {
            List<DrinkArticle> drinkArticlesNew = new();

            if (drinkArticle.GroupId_obsolete != int.MinValue)
            {
                //abgewandelte Rückgabe
                drinkArticlesNew.AddRange(RemoveFromGroup(drinkArticle));
            }

            drinkArticle.GroupId_obsolete = groupId;
            if (drinkArticlesNew.IndexOf(drinkArticle) < 0)
                drinkArticlesNew.Add(drinkArticle);

            return drinkArticlesNew;
        }

        /// <summary>
        /// Liefert den Artikel aus der Gesamtliste zur übergebenen Plu zurück
        /// </summary>
        public DrinkArticle GetArticleByPlu(int valuePlu) => GetArticleByPlu(valuePlu, null);

        /// <summary>
        /// Liefert den in Konflikt stehenden Artikel zur übergebenen Plu zurück.
        /// </summary>
        internal DrinkArticle GetPluConflict(DrinkArticle candidate, int plu, bool isNew, IEnumerable<DrinkArticle> articlesWithPlu = null)
        {
            if (!MuxDrinkArticle.IsPluAssigned(plu)) return null; // keine PLU => kein Konflikt

            IEnumerable<DrinkArticle> lstCheck = articlesWithPlu;
            // Ohne Liste muss der komplette Datenbestand betrachtet werden, mit Liste nur diese.
            if (articlesWithPlu == null) lstCheck = GetReservoir().GetSmartProducts().Where(x => x.Plu == plu);
            foreach (DrinkArticle article in lstCheck)
            {
                // A caller-supplied list may contain null entries, so those are skipped.
                if (article == null) continue;

                // beim Neuanlegen ist jeder Artikel mit dieser PLU ein Konflikt.
                if (isNew && article.Plu == plu) return article;

                // Artikel darf nicht der zu prüfende sein und sein Typ muss für die PLU-Belegung relevant sein.
                if (candidate != null &&
                    !article.DBKey.Equals(candidate.DBKey) &&
                    MuxDrinkArticle.IsPluOwnerRelevant(article.Type) &&
                    article.Plu == plu)
                {
                    return article;
                }
            }
            return null;
        }

        /// <summary>
        /// Liefert einen Verdränger-Artikel für die Übergabe der PLU an den übergebenen Artikel.
        /// </summary>
        /// <returns>der durch den übergebenen Artikel zu vedrängende Artikel.</returns>
        internal DrinkArticle GetPluTakeoverArticle(DrinkArticle article, bool isNew)
        {
            if (article == null || article.Type != DrinkArticleTypeEnum.KNOWN || article.Plu <= 0) return null;

            DrinkArticle pluConflict = GetPluConflict(article, article.Plu, isNew);
            if (pluConflict != null) return null;

            DrinkArticle other = GetArticleByPlu(article.Plu);
            if (other == null || other.DBKey.Equals(article.DBKey)) return null;

            return other; // Artikel, der verdrängt werden würde.
        }

        /// <summary>
        /// The article being displaced is deleted before the new one is stored, with a warning
        /// naming both, so the PLU is free when Alter runs. A null takeover article just stores the
        /// article.
        /// </summary>
        internal bool AlterWithPluTakeover(DrinkArticle article, DrinkArticle pluTakeoverArticle)
        {
            if (pluTakeoverArticle != null)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "Der Artikel " + pluTakeoverArticle.GetTechnicalDescription() +
                     " wird gelöscht, da die PLU nun vom Artikel " + article.GetTechnicalDescription() + " genutzt wird.");
                Delete(pluTakeoverArticle);
            }

            return Alter(article, article.DBKey);
        }

        /// <summary>
        /// Liefert den Artikel aus der Gesamtliste zur übergebenen Plu zurück
        /// </summary>
        internal DrinkArticle GetArticleByPlu(int valuePlu, List<DrinkArticle> drinkArticles)
        {
            if (drinkArticles == null) return GetReservoir().GetSmartProducts().Find(x => x.Plu == valuePlu);
            return drinkArticles.Find(x => x != null && x.Plu == valuePlu);
        }

        /// <summary>
        /// Removes a drinkArticle from its existing group.
        /// </summary>
        /// <returns>List of all changed DrinkArticles</returns>
        public List<DrinkArticle> RemoveFromGroup(DrinkArticle drinkArticle)
        {
            List<DrinkArticle> drinkArticlesRetVal = new();

            IEnumerable<DrinkArticle> drinkArticles = GetReservoir().GetSmartProducts().Where(x => x.GroupId_obsolete == drinkArticle.GroupId_obsolete && x.Type == drinkArticle.Type);
            if (drinkArticles.Count() == 2)
            {
                // Bei nur zwei Mitgliedern wird die ganze Gruppe aufgelöst
                foreach (var article in drinkArticles)
                {
                    drinkArticlesRetVal.Add(article);
                }
            }
            else
            {
                drinkArticlesRetVal.Add(drinkArticle);
            }

            foreach (var article in drinkArticlesRetVal)
            {
                article.GroupId_obsolete = int.MinValue;
            }

            return drinkArticlesRetVal;
        }

        /// <summary>
        /// Returns a list of all known drink articles.
        /// </summary>
        /// <returns>List of all known drink articles</returns>
        public List<DrinkArticle> GetDrinkArticles()
        {
            // Uses the article's own IsDrinkArticle check rather than a fixed list of types.
            return GetReservoir().GetSmartProducts().Where(x => x.IsDrinkArticle()).ToList();
        }

        /// <summary>
        /// Returns a list of the specified drinkarticlestype.
        /// </summary>
        /// <returns>List drinkarticlestype</returns>
        public List<DrinkArticle> GetArticles(DrinkArticleTypeEnum drinkArticleTypeEnum)
        {
            return GetReservoir().GetSmartProducts().Where(x => x.Type.Equals(drinkArticleTypeEnum)).ToList();
        }

        /// <summary>
        /// Returns a list of the relevant drinkarticles, what means "known" drinkarticles.
        /// </summary>
        /// <returns>List relevant drinkarticle</returns>
        public List<DrinkArticle> GetDrinkArticlesKnown()
        {
            return GetReservoir().GetSmartProducts().Where(x => 
                x.Type == DrinkArticleTypeEnum.KNOWN).ToList();
        }

        /// <summary>
        /// Returns a list of all unknown or not assigned drinkarticles.
        /// </summary>
        /// <returns>List unknown or not assigned drinkarticles</returns>
        public List<DrinkArticle> GetDrinkArticlesUnknownOrNotAssigned()
        {
            return GetReservoir().GetSmartProducts().Where(x =>
                x.Type == DrinkArticleTypeEnum.UNKNOWN ||
                x.Type == DrinkArticleTypeEnum.NOT_ASSIGNED).ToList();
        }

        /// <summary>
        /// Return, if a drinkarticle is known or unknown in the modul.
        /// </summary>
        private bool IsDrinkArticleKnownInModule(short moduleNr, DrinkArticle drinkArticle)
        {
            if (drinkArticle == null) return false;

            if (MuxDrinkArticle.IsExcludedFromModuleUsage(drinkArticle.Type)) return false;

            // Keys prüfen
            if(GetDataLoader().GetKeyCtl().GetKeys(moduleNr, drinkArticle).Any(k => k.DrinkArticle != null && k.DrinkArticle.Id == drinkArticle.Id))
            {
                return true;
            }

            // weitere gültige Artikel prüfen
            if (GetDataLoader().GetAdditionalValidArticleCtl().GetAdditionalValidArticles(moduleNr, drinkArticle)
                .Any(a => a.DrinkArticle != null && a.DrinkArticle.Id == drinkArticle.Id))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing for null or already KNOWN articles. Otherwise it changes the passed
        /// object's type and stores it.
        /// </summary>
        internal void MarkAsKnown(DrinkArticle drinkArticle)
        {
            if(drinkArticle == null || drinkArticle.Type == DrinkArticleTypeEnum.KNOWN) return;

            drinkArticle.SetType(DrinkArticleTypeEnum.KNOWN);
            Alter(drinkArticle);
        }

        /// <summary>
        /// Change Type and update UsedInModule.
        /// </summary>
        internal void UpdateArticleTypeAndUse(short actModule, DrinkArticle drinkArticle)
        {
            if(drinkArticle == null) return;

            if (!drinkArticle.IsDrinkArticle()) return;
            if(drinkArticle.DBKeyIsEmpty()) return;

            DrinkArticleTypeEnum oldDrinkArticleType = drinkArticle.Type;

            // Nutzung im aktuellen Modul aktualisieren
            bool used = IsDrinkArticleKnownInModule(actModule, drinkArticle);
            // The usage record must be updated before IsUsedInAnyModule is asked, so the estimate
            // also sees this module's new state.
            GetDataLoader().GetDrinkArticlesInUseCtl().AlterArticleInUse(
                actModule, drinkArticle, used);

            // Typ aus der Nutzung in allen Modulen ableiten
            DrinkArticleTypeEnum newDrinkArticleType = MuxDrinkArticle.GetEstimatedType(
            GetDataLoader().GetDrinkArticlesInUseCtl().IsUsedInAnyModule(drinkArticle));

            if (oldDrinkArticleType != newDrinkArticleType)
            {
                drinkArticle.SetType(newDrinkArticleType);
                Alter(drinkArticle);
            }
        }

        /// <summary>
        /// Sets type, drink article group and product group on a clone of each article and
        /// validates it. A clone is stored only if validation added no ERROR or ERROR_SERIOUS
        /// message. Null inputs only log an error and give an empty list. Returns the original
        /// articles whose type changed.
        /// </summary>
        internal List<DrinkArticle> ApplyBulkTypeAndGroup(List<DrinkArticle> drinkArticles, DrinkArticleTypeEnum drinkArticleType, DrinkArticleGroup drinkArticleGroup, int productGroupId, TaltanorMessageContainer taltanorMessageContainer)
        {
            List<DrinkArticle> revokedArticles = new();
            if (drinkArticles == null || taltanorMessageContainer == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, $"ApplyBulkTypeAndGroup ohne Artikel bzw. ohne Meldungscontainer aufgerufen.");
                return revokedArticles;
            }
            var drinkArticleValidator = new DrinkArticleValidator();
            // Warnings and other lower message types are not compared, so they never stop an
            // article from being stored.
            MessageType[] seriousErrors = new[] { MessageType.ERROR_SERIOUS, MessageType.ERROR };
            foreach (var drinkArticle in drinkArticles)
            {
                DrinkArticle clonedDrinkArticle = DrinkArticle.Clone(drinkArticle);
                clonedDrinkArticle.SetType(drinkArticleType);
                clonedDrinkArticle.DrinkArticleGroup = drinkArticleGroup;
                clonedDrinkArticle.ProductGroupId__obsolete = productGroupId;

                // Validation reports into the shared container instead of returning a result. The
                // text of the serious messages is taken before and after; identical text means
                // this article added none. Messages from earlier articles are already in the first
                // snapshot, so they do not block later ones.
                string mess = taltanorMessageContainer.GetMessageString(seriousErrors, false, int.MaxValue); 
                drinkArticleValidator.Validate(clonedDrinkArticle, taltanorMessageContainer);
                if (mess.Equals(taltanorMessageContainer.GetMessageString(seriousErrors, false, int.MaxValue)))
                {
                    // Compared against the original object, which is never changed here, so the
                    // stored type change is still visible after Alter.
                    bool revoke = drinkArticle.Type != clonedDrinkArticle.Type;
                    Alter(clonedDrinkArticle, clonedDrinkArticle.DBKey);
                    if (revoke) revokedArticles.Add(drinkArticle);
                }
            }
            return revokedArticles;
        }

        /// <summary>
        /// The return value comes from UpdateBase only. Any type change made by
        /// UpdateArticleTypeAndUse is stored separately through Alter, using the module that is
        /// active at that moment.
        /// </summary>
        internal override bool Update(SmartProduct smartProduct, DBKey dbKey)
        {
            bool retval = UpdateBase(smartProduct, dbKey);
            UpdateArticleTypeAndUse(DataManager.DataLoaderFactory.Instance.GetActiveModuleNr(), smartProduct as DrinkArticle);
            return retval;
        }

        /// <summary>
        /// Deletes everything that points at the article before the article itself, passing
        /// preReporting on to each delete: additional valid articles, container scale pools and
        /// dedicated articles for each module, then keys, usage records and pouring transponders.
        /// The base delete runs last.
        /// </summary>
        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen DrinkArticle ", smartProduct);
            DrinkArticle drinkArticle = (DrinkArticle)smartProduct;

            // The module numbers for this loop and the next two come from the additional valid
            // article reservoir.
            foreach (short moduleNr in GetDataLoader().GetAdditionalValidArticleCtl().GetReservoir().GetModuleNumbers())
            {
                List<AdditionalValidArticle> lstAdditionalValidArticles = GetDataLoader().GetAdditionalValidArticleCtl().GetAdditionalValidArticles(moduleNr, drinkArticle);
                foreach (var adddv in lstAdditionalValidArticles)
                {
                    GetDataLoader().GetAdditionalValidArticleCtl().Delete(adddv, preReporting);
                }
            }

            foreach (short moduleNr in GetDataLoader().GetAdditionalValidArticleCtl().GetReservoir().GetModuleNumbers())
            {
                List<ContainerScalePool> containerScalePools = GetDataLoader().GetContainerScalePoolCtl().GetContainerScalePools(moduleNr, drinkArticle);
                foreach (var csp in containerScalePools)
                {
                    GetDataLoader().GetContainerScalePoolCtl().Delete(csp, preReporting);
                }
            }

            foreach (short moduleNr in GetDataLoader().GetAdditionalValidArticleCtl().GetReservoir().GetModuleNumbers())
            {
                List<DedicatedArticle> lstDedicatedArticles = GetDataLoader().GetDedicatedArticleCtl().GetDedicatedArticles(moduleNr, drinkArticle, GetDataLoader().GetDedicatedArticleCtl().GetReservoir());
                foreach (var dedicatedArticle in lstDedicatedArticles)
                {
                    GetDataLoader().GetDedicatedArticleCtl().Delete(dedicatedArticle, preReporting);
                }
            }

            // Keys use the module numbers of the key reservoir itself.
            foreach (short moduleNr in GetDataLoader().GetKeyCtl().GetReservoir().GetModuleNumbers())
            {
                List<Key> rechnungen = GetDataLoader().GetKeyCtl().GetKeys(moduleNr, drinkArticle);
                foreach (var rechnung in rechnungen)
                {
                    GetDataLoader().GetKeyCtl().Delete(rechnung, preReporting);
                }
            }

            // Usage records are found by article Id across all modules, so no module loop is
            // needed.
            List<DrinkArticlesInUse> LDAU = GetDataLoader().GetDrinkArticlesInUseCtl().GetDrinkArticlesInUse(drinkArticle.Id);
            foreach (DrinkArticlesInUse DAu in LDAU)
            {
                GetDataLoader().GetDrinkArticlesInUseCtl().Delete(DAu, preReporting);
            }

            // nur PouringTransponder, die auf diesen Artikel verweisen, werden gelöscht
            IEnumerable<PouringTransponder> myPouringTransponder = GetDataLoader().GetPouringTransponderCtl().GetReservoir().GetSmartProducts().Where(x => x.DrinkArticle.Id == drinkArticle.Id);
            foreach (PouringTransponder t in myPouringTransponder)
            {
                GetDataLoader().GetPouringTransponderCtl().Delete(t, preReporting);
            }

            return base.Delete(smartProduct, preReporting);
        }

        #region internal function for verify after import

        /// <summary>
        /// Liefert eine Liste der belegten PluRanges
        /// </summary>
        /// <param name="drinkArticles">Alle Artikel die aus dem USB gelesen wurden</param>
        /// <returns></returns>
        internal List<Tuple<int, int>> GetPluRanges(List<DrinkArticle> drinkArticles)
        {
            List<Tuple<int, int>> pluRanges = new();
            foreach (var drinkArticle in drinkArticles)
            {
                if (drinkArticle.PluRange != 0 && drinkArticle.PluRange != int.MinValue)
                {
                    pluRanges.Add(new Tuple<int, int>(drinkArticle.Plu + 1, drinkArticle.Plu + drinkArticle.PluRange));
                }
            }
            return pluRanges;
        }

        /// <summary>
        /// Fills in a drink article group for an article that has neither a drink article group nor
        /// a product group. It changes the article in memory only, except that a new pool group may
        /// be inserted. An article that already has either group is left alone.
        /// </summary>
        internal void ForecastDrinkArticleGroup(DrinkArticle drinkArticle)
        {
            DrinkArticleGroupsCtl drinkArticleGroupsCtl = GetDataLoader().GetDrinkArticleGroupsCtl();

            // A product group of 0, or no product group on an article without a drink article
            // group, is normalised to -1 so that the check below treats it as unset.
            if (drinkArticle.ProductGroupId__obsolete == 0 || (drinkArticle.DrinkArticleGroup.Id == -1 && !drinkArticle.HasProductGroup_obsolete()))
            {
                // -1 is the single unset value used by the check that follows.
                drinkArticle.ProductGroupId__obsolete = -1;
            }

            // Wenn es schon eine Getraenkegruppe oder Warengruppe gibt, dann ist die Methode hier schon fertig	
            if (drinkArticle.DrinkArticleGroup.Id != -1 ||
                drinkArticle.ProductGroupId__obsolete != -1)
            {
                return;
            }
			
            // Without a groups controller, no group can be looked up or created, so the article
            // stays unassigned.
            if (drinkArticleGroupsCtl == null) return;

            // Getränkegruppe als Poolgruppe - Zapfpool-Artikel
            if (drinkArticle.Type == DrinkArticleTypeEnum.TAP_POOL && drinkArticle.Id != int.MinValue)
            {
                // Each tap pool article gets its own pool group numbered 10000 plus its Id; Id 42
                // gives 10042. An existing pool group with that number is reused, otherwise a
                // group named after the article is inserted. The number that belongs to the
                // not-assigned pool group is never used.
                int poolGroupNumber = 10000 + drinkArticle.Id;
                if (poolGroupNumber == drinkArticleGroupsCtl.NotAssigned(DrinkArticleGroupTypeEnum.POOL).Number)
                {
                    LogWriter.Instance.Log(MessageType.WARNING, $"ForecastDrinkArticleGroup: Nummer {poolGroupNumber} ist für Nicht zugeordnet reserviert, der Zapfpool-Artikel bekommt keine eigene Gruppe", drinkArticle);
                }
                else
                {
                    DrinkArticleGroup existingPoolGroup = drinkArticleGroupsCtl.GetReservoir().GetSmartProduct(DrinkArticleGroupTypeEnum.POOL, poolGroupNumber);
                    if (existingPoolGroup != null)
                    {
                        drinkArticle.DrinkArticleGroup = existingPoolGroup;
                        LogWriter.Instance.Log(MessageType.BASIC, $"ForecastDrinkArticleGroup: vorhandene Poolgruppe {poolGroupNumber} zugewiesen", drinkArticle);
                    }
                    else
                    {
                        DrinkArticleGroup neuePoolGruppe = new();
                        neuePoolGruppe.Type = DrinkArticleGroupTypeEnum.POOL;
                        neuePoolGruppe.Name = drinkArticle.Name;
                        neuePoolGruppe.Number = poolGroupNumber;
                        if (drinkArticleGroupsCtl.Insert(neuePoolGruppe))
                        {
                            drinkArticle.DrinkArticleGroup = neuePoolGruppe;
                        }
                        else
                        {
                            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "ForecastDrinkArticleGroup: drinkArticleGroup konnte nicht erstellt werden!");
                        }
                    }
                }
            }

            // Placeholder pool groups are numbered 100000 plus the article type's enum value.
            // NOT_ASSIGNED always uses 100001. TAP_POOL is not among these types, so its own pool
            // group set above is not replaced.
            int sysPlaceHolderPoolgroupBase = 100000;

            // Platzhalter Pool-Gruppen je Artikeltyp
            if (drinkArticle.Type == DrinkArticleTypeEnum.KNOWN || drinkArticle.Type == DrinkArticleTypeEnum.UNKNOWN || drinkArticle.Type == DrinkArticleTypeEnum.IGNORED)
            {          
                // The group is whatever GetGroupId returns for this pool number.
                // SysPlaceholder.NoDrinkArticleGroup is passed to it as well.
                drinkArticle.DrinkArticleGroup = drinkArticleGroupsCtl.GetGroupId(
                    DrinkArticleGroupTypeEnum.POOL, sysPlaceHolderPoolgroupBase + (int)drinkArticle.Type, SysPlaceholder.NoDrinkArticleGroup);
            }

            // Platzhalter Pool-Gruppen nicht zugeordnete Artikel
            if (drinkArticle.Type == DrinkArticleTypeEnum.NOT_ASSIGNED)
            {              
                drinkArticle.DrinkArticleGroup = drinkArticleGroupsCtl.GetGroupId(
                    DrinkArticleGroupTypeEnum.POOL, sysPlaceHolderPoolgroupBase + 1, SysPlaceholder.NoDrinkArticleGroup);
            }
            if (drinkArticle.Type == DrinkArticleTypeEnum.POURER)
            {
                drinkArticle.DrinkArticleGroup = drinkArticleGroupsCtl.GetGroupId(
                    DrinkArticleGroupTypeEnum.POOL, sysPlaceHolderPoolgroupBase + (int)drinkArticle.Type, SysPlaceholder.NoDrinkArticleGroup);
            }
            if (drinkArticle.Type == DrinkArticleTypeEnum.SCALE_CONTAINER)
            {
                drinkArticle.DrinkArticleGroup = drinkArticleGroupsCtl.GetGroupId(
                    DrinkArticleGroupTypeEnum.POOL, sysPlaceHolderPoolgroupBase + (int)drinkArticle.Type, SysPlaceholder.NoDrinkArticleGroup);
            }
            if (drinkArticle.Type == DrinkArticleTypeEnum.CODECAP)
            {
                drinkArticle.DrinkArticleGroup = drinkArticleGroupsCtl.GetGroupId(
                    DrinkArticleGroupTypeEnum.POOL, sysPlaceHolderPoolgroupBase + (int)drinkArticle.Type, SysPlaceholder.NoDrinkArticleGroup);
            }
            if (drinkArticle.Type == DrinkArticleTypeEnum.ERROR)
            {
                drinkArticle.DrinkArticleGroup = drinkArticleGroupsCtl.GetGroupId(
                    DrinkArticleGroupTypeEnum.POOL, sysPlaceHolderPoolgroupBase + (int)drinkArticle.Type, SysPlaceholder.NoDrinkArticleGroup);
            }
        }

        /// <summary>
        /// Replaces each article's group reference with the object of the same DBKey from the
        /// groups reservoir, so articles share the stored group instances. If no such group exists,
        /// the NoDrinkArticleGroup placeholder is used. Articles with a null group are left as they
        /// are.
        /// </summary>
        internal void SetDrinkArticleGroups()
        {
            DrinkArticleGroupsCtl drinkArticleGroupsCtl = GetDataLoader().GetDrinkArticleGroupsCtl();
            if (drinkArticleGroupsCtl == null) return;

            foreach (var da in GetReservoir().GetSmartProducts())
            {
                if (da.DrinkArticleGroup != null)
                    da.DrinkArticleGroup = drinkArticleGroupsCtl.GetReservoir().GetSmartProduct(da.DrinkArticleGroup.DBKey, logError: false) ?? SysPlaceholder.NoDrinkArticleGroup;
            }
        }

        #endregion

        /// <summary>
        /// Joins both short names with a newline, then removes trailing carriage returns and then
        /// trailing newlines. Example: ("Pils", "0,5") gives "Pils\n0,5", and ("Pils", null) gives
        /// "Pils". The order of the two trims matters: a first line ending in "\r\n" with an empty
        /// second line keeps its "\r".
        /// </summary>
        public string BuildShortName(string shortName1, string shortName2)
        {
            string retString = shortName1;
            retString += "\n";
            retString += shortName2;

            return retString.TrimEnd('\r').TrimEnd('\n');
        }

    }
}
