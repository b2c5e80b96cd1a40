/*
 * Assembles and saves RCD articles, which have no reservoir or factory of their own. An article is
 * built from a POURER drink article together with its keys, dedicated-article entries and pouring
 * transponders, all read through other controllers. Update writes an edited article back in passes
 * over keys, main dedicated entries holding the portioning time, transponders and follow credits,
 * while Delete removes the keys and then the drink article. Insert is refused. The sequence-number
 * helpers check pourer keys on a module together with unsaved keys of the article being edited.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    public class RcdArticleCtl : SmartProductCtl
    {
        /// <summary>
        /// Key types handed to KeyCtl when GetNextSequenceNumber looks for a free number.
        /// </summary>
        private static readonly KeyTypeEnum[] PourerKeyTypes = new KeyTypeEnum[] { KeyTypeEnum.POURER };

        /// <summary>
        /// Both are null because every read and write here goes through other controllers.
        /// </summary>
        public RcdArticleCtl()
        {
            SetReservoir(null);
            SetFactory(null);
        }

        #region Special

        /// <summary>
        /// Builds one article per drink article of type POURER, each read for the given module;
        /// with no such drink articles the list is empty.
        /// </summary>
        public List<RcdArticle> LoadRcdArticles(short moduleNr)
        {
            List<RcdArticle> rcdArticles = new List<RcdArticle>();
            List<DrinkArticle> drinkArticles = GetDataLoader().GetDrinkArticleCtl().GetDrinkArticles(new DrinkArticleTypeEnum[] { DrinkArticleTypeEnum.POURER });
            foreach (DrinkArticle drinkArticle in drinkArticles)
            {
                rcdArticles.Add(CreateRcdArticle(moduleNr, drinkArticle.DBKey));
            }
            return rcdArticles;
        }

        /// <summary>
        /// Passes no key, so the result holds a placeholder drink article.
        /// </summary>
        public RcdArticle CreateRcdArticle(short moduleNr)
        {
            return CreateRcdArticle(moduleNr, null);
        }
        public RcdArticle CreateRcdArticle(short moduleNr, DBKey dbKeyDrinkArtikle)
        {
            // Getraenkeartikel
            DrinkArticle drinkArticle = new DrinkArticle();
            // A missing key, or a key not found in the drink-article reservoir, gives a
            // placeholder with Id and Plu set to int.MinValue. Otherwise the stored article is
            // copied with DrinkArticle.Clone and edits act on that copy.
            if (dbKeyDrinkArtikle == null || GetDataLoader().GetDrinkArticleCtl().GetReservoir().GetSmartProduct(dbKeyDrinkArtikle) == null)
            {
                drinkArticle.Id = int.MinValue;
                drinkArticle.SetType(DrinkArticleTypeEnum.POURER);
                drinkArticle.Name = "New " + Ausgabetexte.RCDProduct;
                drinkArticle.Plu = int.MinValue;
            }
            else
            {
                drinkArticle = DrinkArticle.Clone(GetDataLoader().GetDrinkArticleCtl().GetReservoir().GetSmartProduct(dbKeyDrinkArtikle));
            }

            // RcdArtikel
            RcdArticle rcdArticle = new RcdArticle(drinkArticle);
            // Keys and transponders are read for the drink article once it is set on the
            // RcdArticle, placeholders included.
            ReadProductKey(moduleNr, rcdArticle);
            ReadPouringTransponder(rcdArticle);

            return rcdArticle;
        }

        /// <summary>
        /// Reverses the layout that Update writes. Among the key's dedicated articles, an entry
        /// with non-zero Amount is the main entry (if there are several, the last one wins). Each
        /// entry with Amount 0 becomes a follow credit flagged as new.
        /// </summary>
        public RcdProductKey CreateRcdProductKey(Key key)
        {
            DedicatedArticle dedicatedArticleCleaningPackage = null;
            List<FollowCredit> followCredits = new List<FollowCredit>();
            foreach (DedicatedArticle dedicatedArticle in GetDataLoader().GetDedicatedArticleCtl().GetDedicatedArticles(key))
            {
                if (dedicatedArticle.Amount != 0)
                {
                    dedicatedArticleCleaningPackage = dedicatedArticle;
                }
                else
                {
                    FollowCredit followCredit = new FollowCredit();
                    followCredit.DrinkArticle = dedicatedArticle.DrinkArticle;
                    followCredit.Pieces = dedicatedArticle.Pieces;
                    followCredit.IsNew = true;
                    followCredit.DeleteMeFlag = false;
                    followCredits.Add(followCredit);
                }
            }
            // Without a main entry, a serious error is logged along with a suggested delete
            // statement and the key's config-module connection string. The key still gets an empty
            // DedicatedArticle for its module, so callers always receive an object.
            if (dedicatedArticleCleaningPackage == null)
            {
                LogWriter.Instance.LogErrorAndSolution(MessageType.ERROR_SERIOUS, "für den Key " + key.Description + " auf Module " + key.ModuleNr + " konnte kein RCD Artikel aus der Tabelle DedicatedArticle gelesen werden.", "DELETE FROM Keys WHERE Id = " + key.Id, DataManager.DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl(null).GetFactory().GetConnectionString(key.ModuleNr, DbId.CONFIG_MODULE));
                return new RcdProductKey(key, new DedicatedArticle(key.ModuleNr), followCredits);
            }
            return new RcdProductKey(key, dedicatedArticleCleaningPackage, followCredits);
        }
        #endregion

        #region Read

        /// <summary>
        /// Adds the Id of each pouring transponder whose drink article has the same DBKey as the
        /// RCD's drink article.
        /// </summary>
        private void ReadPouringTransponder(RcdArticle rcdArticle)
        {
            foreach (PouringTransponder pouringTransonderX in GetDataLoader().GetPouringTransponderCtl().GetReservoir().GetSmartProducts().Where(x => x.DrinkArticle != null && rcdArticle.DrinkArticle.DBKey.Equals(x.DrinkArticle.DBKey)))
            {
                if (pouringTransonderX != null)
                {
                    rcdArticle.AddTransponderCodes(pouringTransonderX.Id);
                }
            }
        }

        /// <summary>
        /// For each dedicated article of the module and drink article that has a key, builds a
        /// product key with that entry's Amount as portioning time. The key's dedicated articles,
        /// filtered by ValidArticleTypes, are added as follow credits. Entries without a key are
        /// skipped.
        /// </summary>
        private void ReadProductKey(short moduleNr, RcdArticle rcdArticle)
        {
            List<DedicatedArticle> dedicatedArticleListCleaningPackage = GetDataLoader().GetDedicatedArticleCtl().GetDedicatedArticles(moduleNr, rcdArticle.DrinkArticle, GetDataLoader().GetDedicatedArticleCtl().GetReservoir());
            foreach (DedicatedArticle dedicatedArticle in dedicatedArticleListCleaningPackage)
            {
                if (dedicatedArticle.Key == null)
                    continue;
                RcdProductKey rcdProductKey = new RcdProductKey(dedicatedArticle.Key);
                rcdProductKey.SetPortioningTime(dedicatedArticle.Amount);

                List<DedicatedArticle> dedicatedArticleList = GetDataLoader().GetDedicatedArticleCtl().GetDedicatedArticles(dedicatedArticle.Key, ValidArticleTypes());
                foreach (DedicatedArticle dedicatedArticleKey in dedicatedArticleList)
                {
                    rcdProductKey.AddFollowCredit(dedicatedArticleKey.DrinkArticle, dedicatedArticleKey.Pieces);
                }

                rcdArticle.AddRctProductKey(rcdProductKey);
            }
        }

        /// <summary>
        /// POURER is not in this list, so it is kept out of the type filter used when reading
        /// follow credits.
        /// </summary>
        private List<DrinkArticleTypeEnum> ValidArticleTypes()
        {
            return new List<DrinkArticleTypeEnum> { DrinkArticleTypeEnum.KNOWN, DrinkArticleTypeEnum.UNKNOWN, DrinkArticleTypeEnum.NOT_ASSIGNED };
        }


        #endregion

        #region get, is


        /// <summary>
        /// Alternates between KeyCtl, which is asked for a free pourer number with the candidate
        /// passed along, and the article's own non-deleted keys, which may hold numbers not yet
        /// saved. For example, KeyCtl returns 3 but an unsaved key uses 3, so the candidate becomes
        /// 4 and is passed in the next round. With a null article the first answer is returned.
        /// After 1000 rounds the last incremented candidate is returned unchecked.
        /// </summary>
        internal int GetNextSequenceNumber(RcdArticle rcdArticle, short moduleNr)
        {
            KeyCtl keyCtl = GetDataLoader().GetKeyCtl(null);
            int candidate = 1;
            for (int i = 0; i < 1000; i++)
            {
                candidate = keyCtl.GetNextAvailableSequenceNumber(moduleNr, null, PourerKeyTypes, candidate);
                bool isInUseInRcd = rcdArticle != null && rcdArticle.RctProductKeys.Any(x => !x.DeleteMeFlag && x.SequenceNumber == candidate);
                if (!isInUseInRcd)
                    return candidate;
                candidate++;
            }
            return candidate;
        }

        /// <summary>
        /// Null arguments count as no collision. A number is in use if another non-deleted key of
        /// the same article has it, or if a stored POURER key on the module with bus id 0 and a
        /// different Id has it. The key's own stored record is excluded by its Id.
        /// </summary>
        internal bool IsSequenceNumberInUse(RcdArticle rcdArticle, RcdProductKey rcdProductKey, short moduleNr)
        {
            if (rcdArticle == null || rcdProductKey == null)
                return false;

            // Kollision innerhalb des RCD selbst (anderer Zapfkey mit gleicher Nummer)
            if (rcdArticle.RctProductKeys.Any(x => x != rcdProductKey && !x.DeleteMeFlag && x.SequenceNumber == rcdProductKey.SequenceNumber))
                return true;

            // Kollision mit bestehenden Keys auf diesem Modul (andere Getraenkeartikel)
            return GetDataLoader().GetKeyCtl(null).GetReservoir().GetSmartProducts(moduleNr)
                .Any(x => x.Type == KeyTypeEnum.POURER && x.GetBusId() == 0 && x.Id != rcdProductKey.Id && x.SequenceNumber == rcdProductKey.SequenceNumber);
        }

        #endregion

        /// <summary>
        /// Writes an RCD article; a non-null dbKey throws NotSupportedException. The drink article
        /// is altered first and its Id copied to the RCD article, and four passes follow. Once past
        /// the checks the method returns true, whatever the individual alter and delete calls
        /// return.
        /// </summary>
        public bool Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (dbKey != null) { throw new NotSupportedException("Bei Update RcdArtikel wird der dbKey nicht verwendet!"); }
            DedicatedArticleCtl dedicatedArticleCtl = GetDataLoader().GetDedicatedArticleCtl();
            DrinkArticleCtl drinkArticleCtl = GetDataLoader().GetDrinkArticleCtl();
            KeyCtl keyCtl = GetDataLoader().GetKeyCtl(null);

            if (smartProduct == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Es wurde versucht ein Update in die DB zu schreiben, ohne ein Daten zu übergeben.");
                return false;
            }

            RcdArticle rcdArticle = smartProduct as RcdArticle;
            if (rcdArticle == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, " Es wurde versucht etwas zu löschen was kein RcdArtikel ist! ", smartProduct);
                return false;
            }
            // The same drink article object is then attached to the main dedicated articles and
            // transponders below.
            drinkArticleCtl.Alter(rcdArticle.DrinkArticle);
            rcdArticle.Id = rcdArticle.DrinkArticle.Id;
            foreach (RcdProductKey rcdProductKey in rcdArticle.RctProductKeys)
            {
                // Deleted keys that were never saved (IsNew) need no database work. Saved ones are
                // deleted, and the type and use of the key's drink article are recomputed for its
                // module.
                if (rcdProductKey.DeleteMeFlag)
                {
                    if (!rcdProductKey.IsNew)
                    {
                        keyCtl.Delete(rcdProductKey.Key);
                        drinkArticleCtl.UpdateArticleTypeAndUse(rcdProductKey.Key.ModuleNr, rcdProductKey.Key.DrinkArticle);
                    }
                    continue;
                }
                if (rcdProductKey.Key != null && rcdProductKey.DrinkArticle != null)
                {
                    if (rcdProductKey.DrinkArticle != null)
                    {
                        drinkArticleCtl.Alter(rcdProductKey.Key.DrinkArticle);
                    }


                    // A sequence number of 0 or int.MinValue counts as unset and is replaced by
                    // the next free POURER number on the key's module before the key is saved.
                    if (rcdProductKey.Key.SequenceNumber == 0 || rcdProductKey.Key.SequenceNumber == int.MinValue)
                    {
                        KeyTypeEnum[] keyTypes = new KeyTypeEnum[] { KeyTypeEnum.POURER };
                        rcdProductKey.Key.SequenceNumber = keyCtl.GetNextAvailableSequenceNumber(rcdProductKey.Key.ModuleNr, null, keyTypes);
                    }
                    rcdProductKey.Description = "";
                    keyCtl.Alter(rcdProductKey.Key);
                }
            }

            // Second pass: one main dedicated article per key links the RCD drink article to the
            // key with Pieces 1 and Amount set to the portioning time, reusing the stored entry
            // when one is found. It is written only when the key's Id is not int.MinValue. For a
            // deleted key, the stored entry is removed instead.
            foreach (RcdProductKey rcdProductKey in rcdArticle.RctProductKeys)
            {
                DedicatedArticle dedicatedArticle = dedicatedArticleCtl.GetDedicatedArticle(rcdProductKey.Key, rcdArticle.DrinkArticle);
                dedicatedArticle = dedicatedArticle ?? new DedicatedArticle(rcdProductKey.ModuleNr);

                dedicatedArticle.SetDrinkArticle(rcdArticle.DrinkArticle);
                dedicatedArticle.SetKey(rcdProductKey.Key);
                dedicatedArticle.Pieces = 1;
                dedicatedArticle.Amount = Convert.ToInt32(rcdProductKey.GetPortioningTime());

                if (rcdProductKey.DeleteMeFlag)
                {
                    if (!rcdProductKey.IsNew && dedicatedArticleCtl.GetDedicatedArticle(dedicatedArticle.Key, dedicatedArticle.DrinkArticle) != null)
                    {
                        dedicatedArticleCtl.Delete(dedicatedArticle);
                    }
                    continue;
                }
                if (dedicatedArticle.Key != null && dedicatedArticle.Key.Id != int.MinValue && dedicatedArticle.DrinkArticle != null)
                {
                    dedicatedArticleCtl.Alter(dedicatedArticle);
                }
            }

            // Each transponder code is written through Alter as a PouringTransponder whose Id is
            // the code and which is bound to the RCD drink article.
            foreach (string transponderCode in rcdArticle.TransponderCodes)
            {
                PouringTransponder pouringTransponder = new PouringTransponder();
                pouringTransponder.SetDrinkArticle(rcdArticle.DrinkArticle);
                pouringTransponder.Id = transponderCode;
                GetDataLoader().GetPouringTransponderCtl().Alter(pouringTransponder);
            }

            // Fourth pass: a follow credit's entry is deleted when the credit or its key is
            // flagged and the key was saved before. Otherwise the entry is created or updated with
            // Amount 0, which is how CreateRcdProductKey tells follow credits apart from the main
            // entry.
            foreach (RcdProductKey rcdProductKey in rcdArticle.RctProductKeys)
            {
                foreach (FollowCredit followCredit in rcdProductKey.FollowCredits)
                {
                    if (followCredit.DeleteMeFlag || rcdProductKey.DeleteMeFlag)
                    {
                        if (!rcdProductKey.IsNew)
                        {
                            DedicatedArticle dedicatedArticle = dedicatedArticleCtl.GetDedicatedArticle(rcdProductKey.Key, followCredit.DrinkArticle);
                            if (dedicatedArticle != null)
                            {
                                dedicatedArticleCtl.Delete(dedicatedArticle);
                            }
                        }
                        continue;

                    }
                    if (rcdProductKey.Key != null && followCredit.DrinkArticle != null)
                    {
                        DedicatedArticle dedicatedArticle = dedicatedArticleCtl.GetDedicatedArticle(rcdProductKey.Key, followCredit.DrinkArticle);
                        dedicatedArticle = dedicatedArticle ?? new DedicatedArticle(rcdProductKey.ModuleNr);

                        dedicatedArticle.SetDrinkArticle(followCredit.DrinkArticle);
                        dedicatedArticle.SetKey(rcdProductKey.Key);
                        dedicatedArticle.Pieces = followCredit.Pieces;
                        dedicatedArticle.Amount = 0;

                        drinkArticleCtl.Alter(dedicatedArticle.DrinkArticle);
                        dedicatedArticleCtl.Alter(dedicatedArticle);
                    }

                }

            }
            return true;
        }


        /// <summary>
        /// Deletes every key of the article and then the drink article, and returns only the result
        /// of that last delete. When a preReporting queue is given, it is passed to each delete and
        /// the refresh of the drink article's type and use is skipped.
        /// </summary>
        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start Delete ", smartProduct);
            DrinkArticleCtl drinkArticleCtl = GetDataLoader().GetDrinkArticleCtl();
            KeyCtl keyCtl = GetDataLoader().GetKeyCtl(null);

            RcdArticle rcdArticle = smartProduct as RcdArticle;
            if (rcdArticle == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, " Es wurde versucht etwas zu löschen was kein RcdArtikel ist! ", smartProduct);
                return false;
            }

            foreach (RcdProductKey rcdProductKey in rcdArticle.RctProductKeys)
            {
                keyCtl.Delete(rcdProductKey.Key, preReporting);
                if (preReporting == null) drinkArticleCtl.UpdateArticleTypeAndUse(rcdProductKey.Key.ModuleNr, rcdProductKey.Key.DrinkArticle);
            }
            return drinkArticleCtl.Delete(rcdArticle.DrinkArticle, preReporting);
        }

        /// <summary>
        /// Collects the display index of each pouring device on the module that has a
        /// LockDisplayLock. When there is none, the list is [0], so callers always get at least one
        /// bus id.
        /// </summary>
        internal List<int> GetRcdBusIds(short moduleNr)
        {
            List<int> busIds = new List<int>();
            foreach (PouringDevice pouringDevice in GetDataLoader().GetPouringDeviceCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                if (pouringDevice.Device != null && pouringDevice.Device.LockDisplayLock != null)
                {
                    busIds.Add((int)pouringDevice.Device.LockDisplayLock.GetDisplayIndex());
                }
            }
            if (busIds.Count == 0)
            {
                busIds.Add(0);
            }
            return busIds;
        }

        /// <summary>
        /// Always throws; RCD articles are written only through Update.
        /// </summary>
        internal override bool Insert(SmartProduct smartProduct)
        {
            throw new NotSupportedException("Insert RcdArtikel wird nicht unterstützt. Nur Update!");
        }
    }
}
