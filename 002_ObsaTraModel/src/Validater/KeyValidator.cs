/*
 * Checks keys for configuration problems and collects the findings as error, warning and info
 * messages in a TaltanorMessageContainer. The module-wide Validate passes every stored key of a
 * module to the per-product Validate. That method loads the key's mix sequences, dedicated
 * articles and tap key record and hands them to the central six-argument Validate. A
 * KeyComponentsAssembly reaches the same central check with its own parts. The central check
 * applies field rules, merges the messages of TapKeyValidator, DedicatedArticleValidator,
 * MixSequenceValidator and MaxCanKeyValidator, and ends with a recursive search for follow-credit
 * cycles.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.Validater
{
    internal class KeyValidator : TaltanorValidator
    {
        /// <summary>
        /// Validates all stored keys of moduleNr first, then runs the CAN key limit check on the
        /// nodes returned for the collected main modules. When the module uses a domain, the main
        /// module of every module number in the domain is gathered and sorted ascending by ModuleNr
        /// before being passed on. For example, modules 3, 1, 2 are handed over as 1, 2, 3.
        /// Otherwise only the module's own main module is used.
        /// </summary>
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new(base.Name);
            var smartProducts = GetDataLoader().GetKeyCtl().GetReservoir().GetSmartProducts(moduleNr);
            foreach (Key item in smartProducts)
            {
                Validate(item, taltanorMessageContainer);
            }
            List<CanNode> list = [];
            if (GetDataLoader().GetDomainManager().UseDomain(moduleNr))
            {
                foreach (short moduleNumber in GetDataLoader().GetModuleCtl().GetReservoirDomain().GetModuleNumbers())
                {
                    list.Add(GetDataLoader().GetCanNodeCtl().GetMainModule(moduleNumber));
                }
                list.Sort((CanNode emp1, CanNode emp2) => emp1.ModuleNr.CompareTo(emp2.ModuleNr));
            }
            else
            {
                list.Add(GetDataLoader().GetCanNodeCtl().GetMainModule(moduleNr));
            }
            // One MaxCanKeyValidator per node; its messages are merged into the result without
            // deduplication. Only the stored keys count here, no key arrives.
            foreach (CanNode item2 in GetDataLoader().GetCanNodeCtl().GetCanNodesForProductKeys(list))
            {
                MaxCanKeyValidator maxCanKeyValidator = new();
                TaltanorMessageContainer taltanorMessageContainer2 = maxCanKeyValidator.Validate(item2, 0);
                taltanorMessageContainer.Messages.AddRange(taltanorMessageContainer2.Messages);
            }
            return taltanorMessageContainer;
        }

        /// <summary>
        /// Entry point for one stored product. A product that is not a Key yields a type error
        /// naming the product and "Key", and nothing else is checked. For a key, the related data
        /// is read from the stores. The selected scale container is passed as null, so the
        /// container rule further down relies only on the stored scale container.
        /// </summary>
        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (smartProduct is not Key key)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "Key"));
                return;
            }
            List<MixSequence> mixSequence = GetDataLoader().GetMixSequenceCtl().GetMixSequence(key);
            List<DedicatedArticle> dedicatedArticles = GetDataLoader().GetDedicatedArticleCtl().GetDedicatedArticles(key);
            // A miss is not logged: only tap keys have a tap key record.
            TapKey tapKey = GetDataLoader().GetTapKeyCtl().GetReservoir().GetSmartProduct(key.DBKey, false);
            Validate(smartProduct as Key, taltanorMessageContainer, mixSequence, dedicatedArticles, null, tapKey);
        }

        /// <summary>
        /// Entry point for a key held in a KeyComponentsAssembly. Mix sequences, dedicated
        /// articles, scale container and tap key are taken from the assembly, not from the stores,
        /// and the findings come back in a fresh container.
        /// </summary>
        internal TaltanorMessageContainer Validate(KeyComponentsAssembly keyComponentsAssembly)
        {
            TaltanorMessageContainer taltanorMessageContainer = new(base.Name);
            Validate(keyComponentsAssembly.Key, taltanorMessageContainer, keyComponentsAssembly.GetMixSequences(), keyComponentsAssembly.GetDedicatedArticle(), keyComponentsAssembly.GetScaleContainerArticle(), keyComponentsAssembly.GetTapKey());
            return taltanorMessageContainer;
        }

        /// <summary>
        /// Central check. Each rule adds its message and moves on. Validation ends early only for a
        /// null key, a start key, or a VNC cash key, whose later rules are replaced by the
        /// connection check.
        /// </summary>
        internal void Validate(Key key, TaltanorMessageContainer taltanorMessageContainer, List<MixSequence> mixSequences, List<DedicatedArticle> dedicateArts, DrinkArticle selectedScaleContainer, TapKey tapKey)
        {
            CircuitBoardCtl circuitBoardCtl = GetDataLoader().GetCircuitBoardCtl();
            _ = GetDataLoader().GetDedicatedArticleCtl();
            TapPoolCtl tapPoolCtl = GetDataLoader().GetTapPoolCtl();
            LockDisplayLockCtl lockDisplayLockCtl = GetDataLoader().GetLockDisplayLockCtl();
            SideUpStationCtl sideUpStationCtl = GetDataLoader().GetSideUpStationCtl();
            // The type error uses "null" as the product name and "lblTest" as a further argument,
            // and nothing else is checked.
            if (key == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, "Key", Ausgabetexte.WrongSmartProductType.Replace("{0}", "null").Replace("{1}", "Key"), "lblTest");
                return;
            }
            // A bus id that cannot be resolved is reported but does not stop validation. It is
            // logged before the start-key return, so start keys report it too.
            if (!key.TryResolveBusId(out var value, out var errorMessage))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, key.GetTechnicalDescription(), Ausgabetexte.ErrorMessageWithParam.Replace("{0}", errorMessage));
            }
            KeyCtl keyCtl = GetDataLoader().GetKeyCtl();
            // Start keys skip every rule after the bus id check.
            if (keyCtl.IsStartKey(key))
            {
                return;
            }
            // Types that need an ordered time window must have one; a missing window names the
            // free-from and locked-after fields. A sequence collision with another key of the same
            // module is only a warning for pourers and an error for every other type.
            if (MuxKey.RequiresOrderedTimeWindow(key.Type))
            {
                if (!key.HasOrderedTimeWindow())
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, key.GetTechnicalDescription(), Ausgabetexte.ErrorMessageWithParam.Replace("{0}", Ausgabetexte.FreeFrom + " " + Ausgabetexte.LockedAfter));
                }
                var smartProducts = keyCtl.GetReservoir().GetSmartProducts(key.ModuleNr);
                if (keyCtl.HasSequenceCollision(key, smartProducts))
                {
                    if (key.Type == KeyTypeEnum.POURER)
                    {
                        taltanorMessageContainer.Add(MessageType.WARNING, key.GetTechnicalDescription(), Ausgabetexte.ErrorMessageWithParam.Replace("{0}", Ausgabetexte.Keynumber));
                    }
                    else
                    {
                        taltanorMessageContainer.Add(MessageType.ERROR, key.GetTechnicalDescription(), Ausgabetexte.ErrorMessageWithParam.Replace("{0}", Ausgabetexte.Keynumber));
                    }
                }
            }

            // VNC cash keys get only the connection check. A connection that
            // GetVncConnection(false) cannot provide is an error and ends validation. Otherwise an
            // invalid IP and a port of zero or less are each errors; for example, port 0 reports
            // "Port:0". The return afterwards skips all article, amount and board rules.
            if (key.Type == KeyTypeEnum.VNC_CASH)
            {
                KeyVncConnection vncConnection = key.GetVncConnection(false);
                if (vncConnection == null)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, "VNC Connecteion Key kann aus: " + key.Description + " nicht erstellt werden!");
                    return;
                }
                if (!Util.IsValidIp(vncConnection.IP))
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.InvalidThing.Replace("{0}", "IP Adresse:" + vncConnection.IP));
                }
                if (vncConnection.Port <= 0)
                {
                    string invalidThing = Ausgabetexte.InvalidThing;
                    string text = "{0}";
                    int port = vncConnection.Port;
                    taltanorMessageContainer.Add(MessageType.ERROR, invalidThing.Replace(text, "Port:" + port));
                }
                return;
            }
            // A missing drink article is an error, but the remaining rules still run.
            if (key.DrinkArticle == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, key.GetTechnicalDescription(), Ausgabetexte.NoXYZ.Replace("{0}", Ausgabetexte.DrinkArticle));
            }
            if (key.Type == KeyTypeEnum.INVALID)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, key.GetTechnicalDescription(), Ausgabetexte.InvalidThing.Replace("{0}", ""));
            }
            // An overlong description only yields info, and pourer keys are exempt. For example,
            // with a limit of 20, a 25-character description is reported along with the limit.
            if (key.Type != KeyTypeEnum.POURER && key.Description != null && key.Description.Length > DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength)
            {
                taltanorMessageContainer.Add(MessageType.INFO, key.GetTechnicalDescription(), Ausgabetexte.MaxCharLength.Replace("{0}", key.Description).Replace("{1}", DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength.ToString()));
            }
            // Counts dedicated articles that belong to this key by DBKey, are not flagged for
            // deletion and are dedicated. A tap pool key with at least one such article warns only
            // when CreditAutomode is not 0. The container rule below gives info regardless of
            // credit mode.
            if (key.Type == KeyTypeEnum.TAPPOOL && dedicateArts.Where((DedicatedArticle x) => x.Key != null && x.Key.DBKey.Equals(key.DBKey) && !x.DeleteMeFlag && x.IsDedicated).Count() != 0 && key.CreditAutomode != 0)
            {
                taltanorMessageContainer.Add(MessageType.WARNING, key.GetTechnicalDescription(), Ausgabetexte.FollowloanAtPoolNotRecommended);
            }
            if (key.Type == KeyTypeEnum.CONTAINER && dedicateArts.Where((DedicatedArticle x) => x.Key != null && x.Key.DBKey.Equals(key.DBKey) && !x.DeleteMeFlag && x.IsDedicated).Count() != 0)
            {
                taltanorMessageContainer.Add(MessageType.INFO, key.GetTechnicalDescription(), Ausgabetexte.FollowloanAtContainerNotRecommended);
            }
            // A sequence number above GetMaxSequence is an error while the key's Id is
            // int.MinValue, and only a warning for any other Id.
            if (key.SequenceNumber > keyCtl.GetMaxSequence(key))
            {
                if (key.Id == int.MinValue)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, key.GetTechnicalDescription(), "Key --> Sequencenumber " + Ausgabetexte.greater + " " + keyCtl.GetMaxSequence(key));
                }
                else
                {
                    taltanorMessageContainer.Add(MessageType.WARNING, key.GetTechnicalDescription(), "Key --> Sequencenumber " + Ausgabetexte.greater + " " + keyCtl.GetMaxSequence(key));
                }
            }
            // Tap key rules come from TapKeyValidator, whose messages are appended unchanged.
            if (tapKey != null)
            {
                TapKeyValidator tapKeyValidator = new();
                TaltanorMessageContainer taltanorMessageContainer3 = tapKeyValidator.Validate(tapKey);
                taltanorMessageContainer.Messages.AddRange(taltanorMessageContainer3.Messages);
            }
            // Only for active modules and types for which MuxKey.NeedsAmound holds. The mix
            // sequences are built into a MixRecipe whose own messages are merged, and an amount of
            // 0 from GetAmount (given key.Amount) is an error.
            if (DataLoaderFactory.Instance.IsActiveModule(key.ModuleNr) && MuxKey.NeedsAmound(key.Type))
            {
                MixRecipe mixRecipe = new(mixSequences);
                taltanorMessageContainer.Add(mixRecipe.TaltanorMsgContainer, true);
                if (GetDataLoader().GetMixSequenceCtl().GetAmount(key, mixRecipe, dedicateArts, key.Amount) == 0)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, key.GetTechnicalDescription(), Ausgabetexte.NoAmount);
                }
            }
            // Exceeding MaxKeyValue is only a warning. For example, with a maximum of 1000, an
            // amount of 1200 warns "1200 ist größer als der Maximalwert 1000".
            if (key.Amount > DataLoaderFactory.Instance.TaltanorBasicSettings.MaxKeyValue)
            {
                taltanorMessageContainer.Add(MessageType.WARNING, key.GetTechnicalDescription(), key.Amount + " ist größer als der Maximalwert " + DataLoaderFactory.Instance.TaltanorBasicSettings.MaxKeyValue);
            }

            // Tap keys with active permanent debit and a start-stop behaviour that is neither 0
            // nor EXTERNAL get a warning recommending INTERNAL.
            if (key.Type == KeyTypeEnum.TAP && tapKey != null && key.PermanentDebitActive && tapKey.StartStopBehaviour != 0 && tapKey.StartStopBehaviour != StartStopBehaviourEnum.EXTERNAL)
            {
                taltanorMessageContainer.Add(MessageType.WARNING, key.GetTechnicalDescription(), "Bei Dauerportion sollte das Start-Stop Verhalten der Starttaste " + Util.EnumTranslate(StartStopBehaviourEnum.INTERNAL) + " sein.");
            }
            // Either permanent debit flag requires a type that MuxKey.SupportsDebitPermanent
            // accepts.
            if (key.PermanentDebitActive || key.PermanentDebitAllowed)
            {
                if (!MuxKey.SupportsDebitPermanent(key.Type))
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, key.GetTechnicalDescription(), Ausgabetexte.DebitPermanentNotSupported);
                }
            }
            // With either flag set, DebitPermPauseMs must lie in the "DebitPermanent" range from
            // SysParams. RangeValue reports a value outside it as an error.
            if (key.PermanentDebitActive || key.PermanentDebitAllowed)
            {
                RangeValue rangeValue = new(SysParams.GetRange<Range>("DebitPermanent"), key.DebitPermPauseMs);
                rangeValue.Validate(taltanorMessageContainer, MessageType.ERROR);
            }
            // A container key whose Id is not int.MinValue needs a scale container, either stored
            // or passed in. Having neither is an error.
            if (key.Type == KeyTypeEnum.CONTAINER && key.Id != int.MinValue && GetDataLoader().GetDedicatedArticleCtl().GetScaleContainer(key) == null && selectedScaleContainer == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, key.GetTechnicalDescription(), Ausgabetexte.NoXYZ.Replace("{0}", Util.EnumTranslate(KeyTypeEnum.CONTAINER)));
            }
            // A key with ALWAYS restriction that allows permanent debit gets a confirmation-style
            // warning.
            if (key.Restrictions == TastenfreigabeEnum.ALWAYS)
            {
                if (key.PermanentDebitActive || key.PermanentDebitAllowed)
                {
                    taltanorMessageContainer.Add(MessageType.WARNING, key.GetTechnicalDescription(), "Soll diese Gratistaste tatsächlich als Dauerportion möglich sein?");
                }
            }
            // circuitBoard stays null unless the key has a ParentId, is not a device,
            // touch-and-pour or pieces key, and has no CanNode or one that is not a main module.
            // While it stays null, the tap pool lock comparison and the blocked-number check below
            // are skipped.
            CircuitBoard circuitBoard = null;
            if (key.ParentId != int.MinValue && key.Type != KeyTypeEnum.DEVICE && key.Type != KeyTypeEnum.TOUCH_AND_POUR && key.Type != KeyTypeEnum.PIECES && (key.CanNode == null || !key.CanNode.IsMainModule()))
            {
                // The board is looked up by module number and ParentId. A missing board, or a
                // board without a CanNode, is an error that includes the key's JSON or the board.
                circuitBoard = circuitBoardCtl.GetCircuitBoardByBusID(key.ModuleNr, key.ParentId);
                if (circuitBoard == null)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, key.GetTechnicalDescription(), "Kein CircuitBoard für Key? " + key.ToJson());
                }
                if (circuitBoard != null && circuitBoard.CanNode == null)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, key.GetTechnicalDescription(), "Kein CanNode für circuitBoard? " + circuitBoard.ToString());
                }
            }
            // num2 counts the dedicated, non-deleted articles of this key. Every non-deleted
            // article, dedicated or not, is also checked by DedicatedArticleValidator.
            int num2 = 0;
            foreach (DedicatedArticle item in dedicateArts.Where((DedicatedArticle x) => x.Key != null && x.Key.DBKey.Equals(key.DBKey)))
            {
                if (!item.DeleteMeFlag)
                {
                    if (item.IsDedicated)
                    {
                        num2++;
                    }
                    DedicatedArticleValidator dedicatedArticleValidator = new();
                    TaltanorMessageContainer taltanorMessageContainer4 = dedicatedArticleValidator.Validate(item);
                    taltanorMessageContainer.Messages.AddRange(taltanorMessageContainer4.Messages);
                }
            }
            // Example: with MaxFollowLoansCount 3, four dedicated articles raise the warning.
            if (num2 > DataLoaderFactory.Instance.TaltanorBasicSettings.MaxFollowLoansCount)
            {
                taltanorMessageContainer.Add(MessageType.WARNING, key.GetTechnicalDescription(), " Die Anzahl der Folgekredite überschreitet den Maximalwert von " + DataLoaderFactory.Instance.TaltanorBasicSettings.MaxFollowLoansCount);
            }
            if (mixSequences.Count > 0)
            {
                MixSequenceValidator mixSequenceValidator = new();
                mixSequenceValidator.Validate(taltanorMessageContainer, mixSequences);
            }
            // Tap pool keys only. For each non-deleted article of this key, the module's tap pool
            // for that article's drink is looked up and compared with the key's board.
            foreach (DedicatedArticle item2 in dedicateArts.Where((DedicatedArticle x) => x.Key != null && x.Key.DBKey.Equals(key.DBKey)))
            {
                if (item2.DeleteMeFlag || key.Type != KeyTypeEnum.TAPPOOL)
                {
                    continue;
                }
                TapPool tapPool = tapPoolCtl.GetTapPool(key.ModuleNr, item2.DrinkArticle);
                if (tapPool != null)
                {
                    // With a board and a pool lock, info is given when the lock number of the
                    // board's node differs from the pool's. If the pool lock is not a lock kind
                    // and its Index differs from the node's BusId, a matching lock number gives
                    // info about another display, and a different one gives a warning.
                    if (circuitBoard != null && tapPool.LockDisplayLock != null)
                    {
                        if (circuitBoard != null && circuitBoard.CanNode != null && tapPool != null)
                        {
                            int boardLock = lockDisplayLockCtl.GetLockNumber(circuitBoard.CanNode.LockDisplayLock);
                            if (!boardLock.Equals(lockDisplayLockCtl.GetLockNumber(tapPool.LockDisplayLock)))
                            {
                                taltanorMessageContainer.Add(MessageType.INFO, Ausgabetexte.BewareAssignment + " Modul S:" + lockDisplayLockCtl.GetLockNumber(circuitBoard.CanNode.LockDisplayLock) + " TapPool S:" + lockDisplayLockCtl.GetLockNumber(tapPool.LockDisplayLock));
                            }
                        }
                        if (!tapPool.LockDisplayLock.IsLock() && circuitBoard.CanNode != null && circuitBoard.CanNode.BusId != tapPool.LockDisplayLock.Index)
                        {
                            if (lockDisplayLockCtl.GetLockNumber(circuitBoard.CanNode.LockDisplayLock).Equals(lockDisplayLockCtl.GetLockNumber(tapPool.LockDisplayLock)))
                            {
                                taltanorMessageContainer.Add(MessageType.INFO, key.GetTechnicalDescription(), "Der Zapfpool " + tapPool.DisplayMember + " ist einem anderem Display zugeordnet.");
                            }
                            else
                            {
                                taltanorMessageContainer.Add(MessageType.WARNING, key.GetTechnicalDescription(), Ausgabetexte.TapPool + " " + tapPool.DisplayMember + " " + Ausgabetexte.BewareAssignment);
                            }
                        }
                    }
                    else if (tapPool.LockDisplayLock == null || !tapPool.LockDisplayLock.IsLock())
                    {
                        taltanorMessageContainer.Add(MessageType.INFO, key.GetTechnicalDescription(), "Der Zapfpool " + tapPool.DisplayMember + " muss dem Hauptschloss oder einem Nebenschloss zugeordnet sein.");
                    }
                    // Example: a pool minimum of 100 ml and an article amount of 80 gives an
                    // error.
                    if (tapPool.MinAmountMl > item2.Amount)
                    {
                        taltanorMessageContainer.Add(MessageType.ERROR, key.GetTechnicalDescription(), item2.DisplayMember + " " + Ausgabetexte.MinAmountMl + " " + tapPool.MinAmountMl);
                    }
                }
            }
            // On the four multi-board types, the key's sequence number may already be held by
            // another device. The check is skipped when the module has side-up stations and
            // UseCanNumber accepts this sequence number.
            if (circuitBoard != null)
            {
                if (circuitBoard.CircuitBoardEnum == CircuitBoardEnum.MULTI_KOMBI_0202 || circuitBoard.CircuitBoardEnum == CircuitBoardEnum.MULTI_KOMBI_1212 || circuitBoard.CircuitBoardEnum == CircuitBoardEnum.MULTI_KOMBI_1280 || circuitBoard.CircuitBoardEnum == CircuitBoardEnum.BARREL_SWITCHER_MULTI_1081)
                {
                    bool flag = false;
                    if (sideUpStationCtl != null && sideUpStationCtl.GetReservoir().GetSmartProducts(key.ModuleNr).Count > 0 && sideUpStationCtl.UseCanNumber(key.ModuleNr, key.SequenceNumber))
                    {
                        flag = true;
                    }
                    if (!flag)
                    {
                        // The board is fetched again by module and ParentId. An address built from
                        // the module, CanNode and sequence number asks the board which numbers
                        // other devices block.
                        circuitBoard = circuitBoardCtl.GetCircuitBoardByBusID(key.ModuleNr, key.ParentId);
                        SmartCanAddress smartCanAddress = new(key.ModuleNr);
                        smartCanAddress.SetCanNode(key.CanNode);
                        smartCanAddress.Number = key.SequenceNumber;
                        if (circuitBoard.GetBlockedCanNodeNumbersByOtherDevice(smartCanAddress).Contains(key.SequenceNumber))
                        {
                            // For a blocked number, the valve, flow counter and empty indicator at
                            // the same bus id and number are looked up. Each one found adds its
                            // own error, such as "5.3" with the valve type. If none is found,
                            // nothing is reported.
                            string text = "";
                            List<Valve> smartProducts2 = DataLoaderFactory.Instance.GetDataLoader().GetValveCtl().GetReservoir().GetSmartProducts(key.ModuleNr);
                            Valve valveByBus = DataLoaderFactory.Instance.GetDataLoader().GetValveCtl().GetValveByBus(smartProducts2, key.GetBusId(), key.SequenceNumber);
                            FlowCounter flowCounterByBus = DataLoaderFactory.Instance.GetDataLoader().GetFlowCounterCtl().GetFlowCounterByBus(key.ModuleNr, key.GetBusId(), key.SequenceNumber);
                            EmptyIndicator emptyIndicatorByBus = DataLoaderFactory.Instance.GetDataLoader().GetEmptyIndicatorCtl().GetEmptyIndicatorByBus(key.ModuleNr, key.GetBusId(), key.SequenceNumber);
                            if (valveByBus != null)
                            {
                                text = Util.EnumTranslate(valveByBus.Type);
                                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.KeyIsBlocked.Replace("{0}", key.GetBusId() + "." + key.SequenceNumber).Replace("{1}", text));
                            }
                            if (flowCounterByBus != null)
                            {
                                text = Ausgabetexte.FlowCounter;
                                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.KeyIsBlocked.Replace("{0}", key.GetBusId() + "." + key.SequenceNumber).Replace("{1}", text));
                            }
                            if (emptyIndicatorByBus != null)
                            {
                                text = Ausgabetexte.EmptyIndicator;
                                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.KeyIsBlocked.Replace("{0}", key.GetBusId() + "." + key.SequenceNumber).Replace("{1}", text));
                            }
                        }
                    }
                }
            }
            // For codecap, device and pourer keys whose Id is int.MinValue, the CAN key limit of
            // the key's node is checked.
            if (key.Id == int.MinValue && (key.Type == KeyTypeEnum.CODECAP || key.Type == KeyTypeEnum.DEVICE || key.Type == KeyTypeEnum.POURER))
            {
                MaxCanKeyValidator maxCanKeyValidator = new();
                TaltanorMessageContainer taltanorMessageContainer5 = maxCanKeyValidator.Validate(key.CanNode);
                taltanorMessageContainer.Messages.AddRange(taltanorMessageContainer5.Messages);
            }
            // The cycle search starts with an empty list of visited keys.
            CheckCircle(key, dedicateArts, [], taltanorMessageContainer);
        }

        /// <summary>
        /// A sequence number counts as used when GetKey returns a key, or when GetKey sets
        /// matchingSequence through the ref argument without returning one.
        /// </summary>
        internal bool SequenceAlreadyUsed(short moduleNr, int actSequenceNr, KeyTypeEnum[] keyTypeEnums, int busId)
        {
            bool matchingSequence = false;
            return GetDataLoader().GetKeyCtl().GetKey(moduleNr, busId, actSequenceNr, keyTypeEnums, ref matchingSequence) != null | matchingSequence;
        }

        /// <summary>
        /// Follows follow credits only for keys with CreditAutomode IMMEDIATELY; other keys return
        /// an empty list. For each non-deleted dedicated article of the key, every key of that
        /// drink article in the module is followed. An article without keys is added to the
        /// returned list. usedKeys is shared by all recursive calls.
        /// </summary>
        private List<DrinkArticle> CheckCircle(Key key, List<DedicatedArticle> dedicateArts, List<Key> usedKeys, TaltanorMessageContainer taltanorMessageContainer)
        {
            List<DrinkArticle> list = [];
            List<string> list2 = [];
            if (key.CreditAutomode != CreditAutomodeEnum.IMMEDIATELY)
            {
                return list;
            }
            foreach (DedicatedArticle dedicateArt in dedicateArts)
            {
                if (dedicateArt.DeleteMeFlag || dedicateArt.Key == null || !dedicateArt.Key.DBKey.Equals(key.DBKey))
                {
                    continue;
                }
                list2.Add(dedicateArt.Key.Description);
                List<Key> keys = GetDataLoader().GetKeyCtl().GetKeys(dedicateArt.Key.ModuleNr, dedicateArt.DrinkArticle);
                if (keys.Count <= 0)
                {
                    list.Add(dedicateArt.DrinkArticle);
                    continue;
                }
                using List<Key>.Enumerator enumerator2 = keys.GetEnumerator();
                while (enumerator2.MoveNext())
                {
                    Key nextKey = enumerator2.Current;
                    usedKeys.Add(nextKey);
                    list2.Add(nextKey.Description);
                    // Once a key appears 20 times in usedKeys, a cycle error is reported and that
                    // branch stops recursing, which bounds the depth. Example: key A dedicated to
                    // drink X, which key A itself sells, is revisited until its 20th entry. The
                    // error names the drink article, or the technical description when there is
                    // none.
                    if (usedKeys.Where((Key x) => x.DBKey.Equals(nextKey.DBKey)).Count() >= 20)
                    {
                        if (nextKey.DrinkArticle != null)
                        {
                            taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.CircleLockError.Replace("{0}", nextKey.DrinkArticle.DisplayMember));
                        }
                        else
                        {
                            taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.CircleLockError.Replace("{0}", nextKey.GetTechnicalDescription()));
                        }
                    }
                    else if (nextKey.DBKey.Equals(key.DBKey))
                    {
                        list.AddRange(CheckCircle(key, GetDataLoader().GetDedicatedArticleCtl().GetDedicatedArticles(key), usedKeys, taltanorMessageContainer));
                    }
                    else
                    {
                        list.AddRange(CheckCircle(nextKey, GetDataLoader().GetDedicatedArticleCtl().GetDedicatedArticles(nextKey), usedKeys, taltanorMessageContainer));
                    }
                }
            }
            return list;
        }
    }
}
