/*
 * Manages the keys of each module: it finds them by display, device, scale, valve, tap pool or
 * article, builds the key lists for a display, assigns, moves and swaps position numbers, and
 * deletes a key together with its dependent records. Every lookup reads the shared KeyReservoir
 * for a module number, and every write goes through the inherited Update, Insert, Alter and
 * Delete. Position changes are first planned, then checked against the range 1..GetMaxSequence and
 * against keys that stay put, and only then written key by key, undoing the in-memory values when
 * a write fails. Display and bus filters rely on SetParent having linked each key to its CanNode,
 * Device or Scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.UltraLight;

namespace ObsaTra.Model.DataCtl
{
    public class KeyCtl : SmartProductCtl
    {
        #region Constructor
        /// <summary>
        /// The reservoir is stored before the factory. Both come from the base class and are used
        /// later as smartReservoir and smartFactory.
        /// </summary>
        public KeyCtl(DataFactory.KeyFactory smartFactory, Reservoir.KeyReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }
        #endregion

        #region Methods


        /// <summary>
        /// Liefert das KeyReservoir
        /// </summary>
        /// <returns></returns>
        internal Reservoir.KeyReservoir GetReservoir()
        {
            // The cast gives null when the base class holds a reservoir of another type. Every
            // lookup in this class goes through this method.
            return smartReservoir as Reservoir.KeyReservoir;
        }


        /// <summary>
        /// Only a Data.Key is stored. Any other type is logged and reported as false without
        /// touching the database.
        /// </summary>
        internal override Boolean Alter(SmartProduct smartProduct)
        {
            Boolean ret = false;
            Data.Key key = smartProduct as Data.Key;
            if (key != null)
            {
                ret = base.Alter(smartProduct);
                if (ret)
                {
                    // After a successful store, the article on the key is re-evaluated. Its type
                    // and use can change when a key starts or stops pointing to it.
                    DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl().UpdateArticleTypeAndUse(key.ModuleNr, key.DrinkArticle);
                }
            }
            else
            {
                LogWriter.Instance.Log(MessageType.ERROR, "KeyCtl.Alter wurde ohne key oder mit falschen Typ aufgerufen.", smartProduct);
            }
            return ret;
        }


        /// <summary>
        /// Erzeugt eine neue Gerätetaste für das Device
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        internal Data.Key CreateDeviceKey(Data.Device device)
        {
            // Int32.MinValue is the same id that SaveDeviceKey gives a key with a negative
            // temporary id before Alter stores it. The key therefore has no stored id yet.
            Data.Key key = new Data.Key(device.ModuleNr, Int32.MinValue);
            // The key type depends only on the device protocol. SetDevice is called before
            // FirstInit, so the initializer already sees the device link.
            key.Type = Mux.MuxKey.GetDefaultDeviceKeyType(device.Protocol);
            key.SetDevice(device);
            new InitData.InitializerKey().FirstInit(key);
            return key;
        }


        /// <summary>
        /// Erzeugt eine neue Taste mit der angegebenen Tastennummer und dem Tastentyp auf dem CanNode
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <param name="canNode"></param>
        /// <param name="keyTypeEnum"></param>
        /// <returns></returns>
        internal Data.Key CreateNewKey(int sequenceNumber, Data.CanNode canNode, KeyTypeEnum keyTypeEnum)
        {
            // Unlike CreateDeviceKey, this key gets no FirstInit. Callers such as
            // FillListWithEmptyKeys use it with NEW_EMPTY as a placeholder for an unused position.
            Data.Key key = new Data.Key(canNode.ModuleNr, Int32.MinValue)
            {
                SequenceNumber = sequenceNumber,
                Type = keyTypeEnum,
                // The first price group, as FirstInit sets it; NextInit keeps the new key's own group.
                PriceGroup = 1,
            };
            key.SetCanNode(canNode);
            // An empty description together with an empty DBKey makes IsEmpty treat the key as
            // empty.
            key.Description = "";
            return key;
        }

        internal Boolean IsEmpty(Data.Key key)
        {
            // A key counts as empty only when both its description and its database key are empty.
            // A stored key with no text is not empty.
            if(String.IsNullOrEmpty(key.Description) && key.DBKeyIsEmpty())
            {
                return true;
            }
            return false;
        }

        internal int GetMaxSequence(Data.Key key)
        {
            // The limit is taken from the key's current CanNode and Device. A key that is not yet
            // linked passes nulls on to the board lookup.
            return GetMaxSequence(key.CanNode, key.Device);
        }

        internal int GetMaxSequence(Data.CanNode canNode, Data.Device device)
        {
            // The circuit board is fetched with false as its second argument. MuxKey then decides
            // the highest allowed position from the board, the CanNode and the Device.
            return Mux.MuxKey.GetMaxSequence(DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(canNode, false), canNode, device);
        }

        internal Boolean HasSequenceCollision(Data.Key key, IEnumerable<Data.Key> candidates)
        {
            // A null key or a null candidate list never counts as a collision.
            if (key == null || candidates == null)
            {
                return false;
            }
            // A candidate collides when it is a different object, has the same ParentId, Type and
            // SequenceNumber, and is not a copy of the same stored key. Two clones that share Id 7
            // do not collide, but an unsaved key (Id Int32.MinValue) collides with any match,
            // including another unsaved one.
            return candidates.Any(x =>
                x != null
                && !ReferenceEquals(x, key)
                && (x.Id != key.Id || key.Id == Int32.MinValue)
                && x.ParentId == key.ParentId
                && x.Type == key.Type
                && x.SequenceNumber == key.SequenceNumber);
        }


        internal Boolean ExceedsMaxSequence(Data.Key key)
        {
            // Uses the key's own position, checked against the limit of its own place.
            return ExceedsMaxSequence(key.SequenceNumber, key);
        }


        internal Boolean ExceedsMaxSequence(int sequenceNumber, Data.Key keyForLimit)
        {
            // Only the upper bound is checked here; zero or negative numbers pass. For example,
            // with a limit of 16, 17 exceeds it and 16 does not.
            return sequenceNumber > GetMaxSequence(keyForLimit);
        }

        /// <summary>
        /// Liefert -1 außerhalb des aktiven Moduls, Int32.MinValue wenn noch eine Tastennummer frei ist, sonst null
        /// </summary>
        /// <param name="canNode"></param>
        /// <param name="activeModuleNr"></param>
        /// <returns></returns>
        internal int? GetNewButtonSequenceNumber(Data.CanNode canNode, short activeModuleNr)
        {
            // Outside the active module no search is made, and -1 is passed on as the next free
            // number.
            Boolean isActiveModule = (canNode.ModuleNr == activeModuleNr);
            int nextAvailableSequenceNumber = isActiveModule? this.GetNextAvailableSequenceNumber(canNode.ModuleNr, canNode, Mux.MuxKey.GetValidKeyTypeEnums()) : -1;
            // The limit is computed without a device, so it is the display's own range.
            return GetNewButtonSequenceNumber(isActiveModule, nextAvailableSequenceNumber, GetMaxSequence(canNode, null));
        }

        /// <summary>
        /// Worked cases: an inactive module gives -1. In the active module with next free 12 and
        /// limit 16 it gives Int32.MinValue, meaning a number is still free. With next free 17 and
        /// limit 16 it gives null.
        /// </summary>
        internal int? GetNewButtonSequenceNumber(Boolean isActiveModule, int nextAvailableSequenceNumber, int maxSequence)
        {
            if (!isActiveModule)
            {
                return -1;
            }

            // Equality still counts as free, because position maxSequence itself is allowed.
            if (nextAvailableSequenceNumber <= maxSequence)
            {
                return Int32.MinValue;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gibt die vorhandene Tastennummer oder die nächste nicht verwendete Nummer zurück.
        /// 
        /// Wenn defaultSequenceNumber !=-1 ist wird diese Nummer falls nicht verwendet auch zurückgegeben.
        /// Wenn keine Lücke gefunden wird gibt es eine neue Nummer aus dem ganzen Bereich.
        /// </summary>
        /// <param name="moduleNr">Modulkontext der Zählung</param>
        /// <param name="canNode"></param>
        /// <param name="validKeyTypeEnums"></param>
        /// <param name="defaultSequenceNumber">-1 = keine Wunschnummer</param>
        /// <returns>Nummer</returns>
        internal int GetNextAvailableSequenceNumber(short moduleNr, Data.CanNode canNode, KeyTypeEnum[] validKeyTypeEnums, int defaultSequenceNumber = -1)
        {
            // products illegal zu verändern während der Schleife, deshalb erst 
            // die result set wie momentan noch vorhanden in eine lokale Liste 
            // kopieren 
            List<Data.Key> keys = this.GetReservoir().GetSmartProducts(moduleNr)
                .Where(x => ((canNode == null ? x.GetBusId() == 0 : x.GetBusId() == canNode.BusId) && validKeyTypeEnums.Contains(x.Type)))
                .OrderBy(o => o.SequenceNumber).ToList();

            // A wished-for number is returned straight away when no counted key uses it. With used
            // numbers 1, 2, 4 and a wish of 5, the result is 5.
            if (defaultSequenceNumber != -1 && keys.All(x => x.SequenceNumber != defaultSequenceNumber))
            {
                return defaultSequenceNumber;
            }

            // Without a wish the search starts at 1. With a taken wish it starts at the wish
            // itself, so used numbers 1, 2, 4 and a wish of 2 give 3, and no wish also gives 3.
            int tryNext = (defaultSequenceNumber == -1) ? 1 : defaultSequenceNumber;

            // Only numbers below 1000 are tried. The board limit is not applied here;
            // GetNewButtonSequenceNumber compares the result with it.
            for (int i = tryNext; i < 1000; i++)
            {

                if (keys.All(x => x.SequenceNumber != i))
                {
                    return i;
                }
            }

            // Ohne Wunschnummer wurde der ganze Bereich schon durchsucht, mit Wunschnummer wird ab 1 neu gesucht
            return (defaultSequenceNumber == -1) ? 1 : GetNextAvailableSequenceNumber(moduleNr, canNode, validKeyTypeEnums);
        }

        /// <summary>
        /// Liefert zu einem Clone des Keys (neuen Tastern in der Tastenliste) den key Typen der Taste zurück
        /// Was wann neuer Typ?
        /// 1. bei der ersten Taste zunächst MODULE
        /// 2. beim Übergang Taste in den Container:
        ///   Container wenn es schon Container gibt im Modul
        ///   Tapppool: wenn es keinen Container gibt aber bereits eine Tap
        ///   Tap: wenn weder Container noch Tap aber Tapppool vorhanden
        ///   Container : Wenn weder Tap noch Container noch Tapppool vorhanden
        ///   
        ///   
        /// Liefert im Konfiguartionspanle vorher (kein Clone bekannt):
        /// falsches Ergebnis wenn die falsche Ansicht (Taste Containern) gewählt wurde
        /// daher die bekannte letzte Backup Taste im InitializderData als Grundlage genommen
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        internal KeyTypeEnum ForecastCloneKeyType(Data.Key key, short moduleNr)
        {
            // The answer comes from the last inserted key only when it sits under the same
            // ParentId. Otherwise a chain of checks on the board and the module decides.
            KeyTypeEnum retVal;
            Data.CanNode cn = key.CanNode;
            Data.Key lastInserted = InitData.InitDataManager.Instance.LastInsertKey;
            // LastInsertKey is shared state in InitDataManager, so the forecast depends on what
            // was inserted last anywhere.
            if (lastInserted == null || lastInserted.ParentId != key.ParentId)
            {
                CircuitBoard cb = DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(key.CanNode, true);
                // Any board that is not a display module forecasts TAP before any key or pool is
                // looked at. A null board falls through to the key checks.
                if (cb!=null && cb.CanNode.Type != CanNodeTypeEnum.DISPLAY_MODULE)
                {
                    retVal = KeyTypeEnum.TAP;
                }
                else if (this.ContainsKeys(moduleNr, cn, KeyTypeEnum.TAPPOOL))
                {
                    retVal = KeyTypeEnum.TAPPOOL;
                }
                else if (this.ContainsKeys(moduleNr, cn, KeyTypeEnum.TAP))
                {
                    retVal = KeyTypeEnum.TAP;
                }
                else if (this.ContainsKeys(moduleNr, cn, KeyTypeEnum.CONTAINER))
                {
                    retVal = KeyTypeEnum.CONTAINER;
                }
                else if (DataLoaderFactory.Instance.GetDataLoader().GetTapPoolCtl(null).GetReservoir().GetSmartProducts(moduleNr).Count() != 0)
                {
                    retVal = KeyTypeEnum.TAPPOOL;
                }
                else if (DataLoaderFactory.Instance.GetDataLoader().GetValveCtl().GetReservoir().GetSmartProducts(moduleNr).Count() != 0)
                {
                    retVal = KeyTypeEnum.TAP;
                }
                else
                {
                    retVal = KeyTypeEnum.MODULE;
                }
            }
            else
            {
                retVal = lastInserted.Type;
                // A start key is never forecast again. A START type from the last insert becomes
                // TAP.
                if (retVal == KeyTypeEnum.START)
                {
                    //Hier Empfehlung Neue Taste für CloneKey
                    return KeyTypeEnum.TAP;
                }
            }
            return retVal;
        }



        /// <summary>
        /// Belegt die aktuelle Taste mit dem Artikel
        /// </summary>
        internal void SetDrinkArticle(Reservoir.KeyReservoir keyReservoir, Reservoir.DrinkArticleReservoir drinkArticleReservoir)
        {
            // Walks every module present in the key reservoir.
            foreach (short nr in keyReservoir.GetModuleNumbers())
            {
                foreach (Data.Key item in keyReservoir.GetSmartProducts(nr))
                {

                    // Beim Init wird für die Starttaste ein Null Artikel gesetzt der nicht mit SetDrinkArticle belegt werden darf. 
                    if (item.Type != KeyTypeEnum.START)
                    {
                        SetDrinkArticle(drinkArticleReservoir, item);
                    }
                }
            }
        }


        /// <summary>
        /// Belegt alle Schlüsselwerte
        /// </summary>
        internal void SetParent(CanNodeCtl canNodeCtl, Reservoir.CanNodeReservoir canNodeReservoir, Reservoir.DeviceReservoir deviceReservoir, Reservoir.ScaleReservoir scaleReservoir, Reservoir.KeyReservoir keyReservoir)
        {
            foreach (short nr in keyReservoir.GetModuleNumbers())
            {
                // The main module is looked up once per module. Keys whose CanNode cannot be found
                // fall back to it.
                Data.CanNode canNodeMainModule = canNodeCtl.GetMainModule(nr);
                foreach (Data.Key item in keyReservoir.GetSmartProducts(nr))
                {
                    if (!SetParent(canNodeReservoir, deviceReservoir, scaleReservoir, canNodeMainModule, item))
                    {
                        // A key that cannot be linked stays in the reservoir. The log gets a
                        // suggested DELETE statement and the config connection string of the key's
                        // module.
                        LogWriter.Instance.LogErrorAndSolution(MessageType.ERROR_SERIOUS, "Taste sollte gelöscht werden, da es sich um eine Datenleiche handelt", "DELETE FROM Keys WHERE Id=" + item.Id.ToString(), smartFactory.GetConnectionString(item.ModuleNr, DbId.CONFIG_MODULE));
                    }
                }
            }
        }


        /// <summary>
        /// Belegt einen item
        /// </summary>
        /// <param name="item"></param>
        internal void SetDrinkArticle(Reservoir.DrinkArticleReservoir drinkArticleReservoir, Data.Key item)
        {

            // Beim Init wird für die Starttaste ein Null Artikel gesetzt der nicht mit SetDrinkArticle belegt werden darf. 
            if (item.Type == KeyTypeEnum.START && item.DrinkArticle!=null && item.DrinkArticle.Id == 0)
            {
                item.SetDrinkArticle(null);
            }
            else
            {
                if (item.DrinkArticle != null)
                {
                    // The article attached at load time is swapped for the reservoir instance with
                    // the same DBKey, so all keys share one article object. The reservoir is
                    // called with true as its second argument.
                    item.SetDrinkArticle(drinkArticleReservoir.GetSmartProduct(item.DrinkArticle.DBKey, true));
                }
                else
                {
                    // A key without any article stays unchanged and is only logged.
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SetDrinkArticle: Im Key ist kein Artikel gesetz worden", item);
                }
            }
        }


        /// <summary>
        /// Belegt einen item
        /// </summary>
        /// <param name="item"></param>
        private Boolean SetParent(Reservoir.CanNodeReservoir canNodeReservoir, Reservoir.DeviceReservoir deviceReservoir, Reservoir.ScaleReservoir scaleReservoir, Data.CanNode canNodeMainModule, Data.Key item)
        {
            // Returns false only for keys that could not be linked or have an unsupported type.
            // The caller uses that result to report orphaned records.
            Boolean success = true;
            switch (item.Type)
            {
                case KeyTypeEnum.DEVICE:
                case KeyTypeEnum.TOUCH_AND_POUR:
                    // Device keys store the device id in ParentId, and the device is looked up in
                    // the key's own module.
                    Data.Device device = deviceReservoir.GetSmartProduct(new DBKey(item.ModuleNr, item.ParentId), true);
                    if (device == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Es wurde kein Device für den Key gefunden. " + item.ToJson());
                        success = false;
                    }
                    else
                    {
                        item.SetDevice(device);
                    }
                    break;

                case KeyTypeEnum.PIECES:
                    // Piece keys store the scale id in ParentId, in the same way as device keys.
                    Data.Scale scale = scaleReservoir.GetSmartProduct(new DBKey(item.ModuleNr, item.ParentId), true);
                    if (scale == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Es wurde keine Scale für den Key gefunden. " + item.ToJson());
                        success = false;
                    }
                    else
                    {
                        item.SetScale(scale);
                    }
                    break;

                case KeyTypeEnum.MODULE:
                case KeyTypeEnum.TAPPOOL:
                case KeyTypeEnum.TAP:
                case KeyTypeEnum.START:
                case KeyTypeEnum.CONTAINER:
                case KeyTypeEnum.NAVIGATION:
                case KeyTypeEnum.VNC_CASH:
                case KeyTypeEnum.SELF_INFO:
                    // Display-type keys store the bus id in ParentId. When no CanNode on that bus
                    // exists, including the Int32.MinValue ParentId used for main-module keys, the
                    // key is attached to the main module.
                    Data.CanNode canNode = canNodeReservoir.GetSmartProducts(item.ModuleNr).Find(x => x.BusId.Equals(item.ParentId));
                    if (canNode == null)
                    {
                        item.SetCanNode(canNodeMainModule);
                    }
                    else
                    {
                        item.SetCanNode(canNode);
                    }
                    break;
                case KeyTypeEnum.CREDIT_VIEW:
                    // CREDIT_VIEW keys are reported as failed, so SetParent logs them for
                    // deletion.
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Einen Key für CREDIT_VIEW wird nicht mehr unterstützt. " + item.ToJson());
                    success = false;
                    break;
                // POURER and CODECAP keys are left without a CanNode, Device or Scale link and
                // still count as success.
                case KeyTypeEnum.POURER:
                case KeyTypeEnum.CODECAP:
                    //Hier kein SetCanNode oder SetDevice
                    break;
                // Any type not listed, INVALID and NEW_EMPTY included, fails and is logged.
                default:
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "KeyCtl.SetParent() kennt den Tastentyp nicht und knn kein CAN-Node setzen." + item.ToJson());
                    success = false;
                    break;
            }
            return success;
        }

        /// <summary>
        /// Liefert die Keys im aktuellen CircuitBoard
        /// </summary>
        /// <param name="canNode"></param>
        /// <returns></returns>
        internal List<Data.Key> GetKeys(Data.CanNode canNode)
        {
            // Matches on the key's bus id only, so every key type on that bus is returned, ordered
            // by position.
            return GetReservoir().GetSmartProducts(canNode.ModuleNr)
                .FindAll(x => x.GetBusId() == canNode.BusId)
                .OrderBy(x => x.SequenceNumber).ToList();
        }

        /// <summary>
        /// Liefert die Schlüssel gefilterten Tastan (Circuitboardlist)
        /// </summary>
        /// <returns></returns>
        internal List<Data.Key> GetKeys(short moduleNr, Data.CanNode canNode, KeyTypeEnum[] keyTypes)
        {
            // A null canNode selects the keys with no parent place (ParentId Int32.MinValue) in
            // the whole module.
            if(canNode == null)
            {
                return GetReservoir().GetSmartProducts(moduleNr)
                    .FindAll(x => ((x.ParentId == Int32.MinValue) && keyTypes.Contains<KeyTypeEnum>((x.Type))))
                    .OrderBy(x => x.SequenceNumber).ToList();
            }
            // Main-module keys are matched by ParentId Int32.MinValue rather than by bus id, and
            // also by module number.
            if (canNode.IsMainModule())
            {
                return GetReservoir().GetSmartProducts(moduleNr)
                    .FindAll(x => ((x.ParentId == Int32.MinValue) && (x.ModuleNr == canNode.ModuleNr) && keyTypes.Contains<KeyTypeEnum>((x.Type))))
                    .OrderBy(x => x.SequenceNumber).ToList();
            }
            else
            {
                // Other displays are matched by the bus id of the key's place and by module
                // number. Results are always ordered by position, which the block search in
                // MoveKeysUpOrDown needs.
                return GetReservoir().GetSmartProducts(moduleNr)
                    .FindAll(x => ((x.GetBusId() == canNode.BusId) && (x.ModuleNr == canNode.ModuleNr) && keyTypes.Contains<KeyTypeEnum>((x.Type))))
                    .OrderBy(x => x.SequenceNumber).ToList();
            }
        }

        /// <summary>
        /// Liefert, ob es im Modul bzw. auf dem CanNode Tasten des angegebenen Typs gibt
        /// </summary>
        /// <param name="moduleNr"></param>
        /// <returns></returns>
        internal bool ContainsKeys(short moduleNr, Data.CanNode canNode, KeyTypeEnum keyTypes)
        {
            // Same three-way filter as GetKeys with a type list, but for one type, and it stops at
            // the first match.
            if (canNode == null)
            {
                return GetReservoir().GetSmartProducts(moduleNr)
                    .Find(x => ((x.ParentId == Int32.MinValue) && (x.Type == keyTypes))) != null;
            }
            if (canNode.IsMainModule())
            {
                return GetReservoir().GetSmartProducts(moduleNr)
                    .Find(x => ((x.ParentId == Int32.MinValue) && (x.ModuleNr == canNode.ModuleNr) && (x.Type == keyTypes))) != null;
            }
            else
            {
                return GetReservoir().GetSmartProducts(moduleNr)
                    .Find(x => ((x.GetBusId() == canNode.BusId) && (x.ModuleNr == canNode.ModuleNr) && (x.Type == keyTypes))) != null;
            }
        }


        /// <summary>
        /// Füllt eine Key Liste mit leeren Schlüsseln auf, auch um die Stimmigkeit bei der Anzeige zu erhöhen
        /// </summary>
        internal List<Data.Key> FillListWithEmptyKeys(List<Data.Key> keys, Data.CanNode canNode, int buttonsPerPage)
        {
            // Positions beyond the board limit are never shown. Keys above it are left out of the
            // filled list.
            int maxSequence = this.GetMaxSequence(canNode, null);
            int sequnceNumber = 0;
            if (keys.Count() != 0)
            {
                // With keys at 2 and 5 and a limit of 16, the list runs 1..5. An empty input
                // starts at 0, so the list is empty before padding.
                sequnceNumber = Math.Min(keys.Max(x => x.SequenceNumber), maxSequence);
            }

            List<Data.Key> keyList = new List<Data.Key>();
            for (int i = 1; i <= sequnceNumber; i++)
            {
                // Free positions get NEW_EMPTY placeholders that are not stored. Keys at zero or
                // negative positions are dropped, and for a duplicated position only the first key
                // is used.
                Data.Key key = keys.Find(X => X.SequenceNumber == i) ?? CreateNewKey(i, canNode, KeyTypeEnum.NEW_EMPTY);
                keyList.Add(key);
            }

            // Normalerweise fährt der MUX Tasten bei Teilbelegung mit leeren Tasten auf volle Seiten auf.
            if (canNode.ModuleNr == DataManager.DataLoaderFactory.Instance.GetActiveModuleNr())
            {
                // Only the active module pads up to a full page and never past the limit. With
                // five entries and 8 buttons per page, positions 6, 7 and 8 are added; a limit of
                // 6 stops after 6.
                while (keyList.Count % buttonsPerPage != 0 && (sequnceNumber < maxSequence))
                {
                    sequnceNumber++;
                    keyList.Add(CreateNewKey(sequnceNumber, canNode, KeyTypeEnum.NEW_EMPTY));
                }
            }
            return keyList;
        }

        /// <summary>
        /// Liefert zu einem Display die sortierte Key Liste
        /// </summary>
        /// <param name="canNode"></param>
        /// <param name="buttonsPerPage"></param>
        /// <returns></returns>
        internal List<Data.Key> GetKeysForDisplay(Data.CanNode canNode, int buttonsPerPage, bool incAdons)
        {
            // Valid and invalid keys are merged so that invalid ones keep their place.
            // FillListWithEmptyKeys looks keys up by position, so the merge order does not matter.
            List<Data.Key> keysForDisplay = GetKeys(canNode.ModuleNr, canNode, Mux.MuxKey.GetValidKeyTypeEnums());
            keysForDisplay.AddRange(GetInvalidKeys(canNode.ModuleNr, canNode));
            // Padding happens before sorting, so the 4-and-4 pairing in SortForMainModuleDisplay
            // always works on full pages in the active module.
            keysForDisplay = FillListWithEmptyKeys(keysForDisplay, canNode, buttonsPerPage);
            List<Data.Key> sortedKeys = SortForMainModuleDisplay(canNode, keysForDisplay);
            if (incAdons)
            {
                // Add-on keys are appended after sorting, so they are never paired and always
                // follow the display keys.
                sortedKeys.AddRange(GetAdonKeys(canNode, true));
            }
            return sortedKeys;
        }


        internal List<Data.Key> GetAdonKeys(Data.CanNode canNode, Boolean includeCodeCapKeys)
        {
            DataManager.DataLoader dl = GetDataLoader();
            List<Data.Key> adonKeyList = new List<Data.Key>();
            // Device, scale and optional code-cap keys come from their own controllers, each for
            // the given CanNode.
            adonKeyList.AddRange(dl.GetDeviceCtl().GetKeys(canNode));
            adonKeyList.AddRange(dl.GetScaleCtl().GetKeys(canNode));
            if (includeCodeCapKeys) adonKeyList.AddRange(dl.GetCodeCapKeyCtl().GetKeys(canNode));
            // The pourer keys of the whole module are added only when this CanNode's bus is one of
            // the module's RCD bus ids.
            if (dl.GetRcdArticleCtl().GetRcdBusIds(canNode.ModuleNr).Contains(canNode.BusId))
            {
                adonKeyList.AddRange(GetKeysRcd(canNode.ModuleNr));
            }

            return adonKeyList;
        }


        /// <summary>
        /// Sortiert die Tasten im Hauptmodul in Achterblöcken paarweise (links/rechts)
        /// </summary>
        /// <param name="canNode"></param>
        /// <param name="keys"></param>
        private List<Data.Key> SortForMainModuleDisplay(Data.CanNode canNode, List<Data.Key> keys)
        {
            // UltraLight modules and other displays keep list order. A copy is returned so that
            // callers can change the list without touching the input.
            if (DataLoaderFactory.Instance.GetActModule().UseUltralight() || !canNode.IsMainModule())
            {
                //Kopie zurück geben
                return new List<Data.Key>(keys);
            }
            else
            {
                List<Data.Key> sorted = new List<Data.Key>();
                // Each block of 8 is interleaved as 0,4,1,5,2,6,3,7. A shorter last block skips
                // missing partners, so 10 keys give 0,4,1,5,2,6,3,7,8,9.
                for (int i = 0; i < keys.Count; i = i + 8)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        int left = i + j;
                        int right = (i + j) + 4;
                        if (left < keys.Count)
                        {
                            sorted.Add(keys[left]);
                        }

                        if (right < keys.Count)
                        {
                            sorted.Add(keys[right]);
                        }
                    }
                }
                return sorted;
            }
        }

        /// <summary>
        /// Liefert alle Dedicated Keys zuerstellenden Container (Pool)
        /// </summary>
        /// <param name="containerScalePool"></param>
        /// <returns></returns>
        internal List<Data.Key> GetKeys(Data.ContainerScalePool containerScalePool)
        {
            List<Data.Key> ret = new List<Data.Key>();

            // A null pool or a pool without an article gives an empty list.
            if (containerScalePool != null)
            {
                if (containerScalePool.DrinkArticle != null)
                {
                    DedicatedArticleCtl dedicatedArticleCtl = DataLoaderFactory.Instance.GetDataLoader().GetDedicatedArticleCtl();
                    // The dedicated articles of the pool's article are read from the controller's
                    // own reservoir. Entries without a key are skipped.
                    List<Data.DedicatedArticle> dedicatedArticles = dedicatedArticleCtl.GetDedicatedArticles(containerScalePool.ModuleNr, containerScalePool.DrinkArticle, dedicatedArticleCtl.GetReservoir());
                    foreach (Data.DedicatedArticle item in dedicatedArticles)
                    {
                        if (item != null && item.Key != null)
                        {
                            ret.Add(item.Key);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Liefert alle auf einen Artikel verlinkten Keys
        /// </summary>
        /// <returns></returns>
        internal List<Data.Key> GetKeys(short moduleNr, Data.DrinkArticle drinkArticle)
        {
            if (drinkArticle == null)
            {
                return new List<Data.Key>();
            }
            else
            {
                // Matching compares article DBKeys, not object references. Keys whose article is
                // null are skipped.
                return GetReservoir().GetSmartProducts(moduleNr).FindAll(x => ((x.DrinkArticle != null) && (x.DrinkArticle.DBKey.Equals(drinkArticle.DBKey)))).OrderBy(x => x.SequenceNumber).ToList();
            }
        }

        /// <summary>
        /// Alle Keys zu einem TapPool
        /// </summary>
        /// <param name="argTapPool"></param>
        /// <returns></returns>
        internal List<Data.Key> GetKeys(Data.TapPool argTapPool, Reservoir.DedicatedArticleReservoir dedicatedArticleReservoir)
        {
            if (argTapPool == null)
            {
                return new List<Data.Key>();
            }
            else
            {
                List<Data.Key> ret = new List<Data.Key>();

                DedicatedArticleCtl dedicatedArticleCtl = DataLoaderFactory.Instance.GetDataLoader().GetDedicatedArticleCtl();
                // Unlike the container overload, the caller picks the dedicated-article reservoir.
                // The tap pool's article is passed on even when it is null.
                List<Data.DedicatedArticle> dedicatedArticles = dedicatedArticleCtl.GetDedicatedArticles(argTapPool.ModuleNr, argTapPool.DrinkArticle, dedicatedArticleReservoir);
                foreach (Data.DedicatedArticle item in dedicatedArticles)
                {
                    if (item != null && item.Key != null)
                    {
                        ret.Add(item.Key);
                    }
                }

                return ret;
            }
        }


        internal List<Data.Key> GetKeys(Data.Device argDevice)
        {
            if (argDevice == null)
            {
                return new List<Data.Key>();
            }
            else
            {
                List<Data.Key> ret = new List<Data.Key>();

                // Goes through all keys of the device's module in position order and keeps those
                // whose ParentId is the device id.
                foreach (Data.Key key in GetReservoir().GetSmartProducts(argDevice.ModuleNr).OrderBy(x => x.SequenceNumber))
                {
                    // Device and touch-and-pour keys and pourer keys are collected by the same
                    // rule. A key matches at most one of the two tests, so it is never added
                    // twice.
                    if (key.ParentId == argDevice.Id && (key.Type == KeyTypeEnum.DEVICE || key.Type == KeyTypeEnum.TOUCH_AND_POUR))
                    {
                        ret.Add(key);
                    }
                    if (key.ParentId == argDevice.Id && key.Type == KeyTypeEnum.POURER)
                    {
                        ret.Add(key);
                    }
                }
                return ret;
            }
        }


        internal List<Data.Key> GetKeysRcd(short moduleNr)
        {
            List<Data.Key> ret = new List<Data.Key>();
            // Every pourer key in the module is returned, whatever its ParentId.
            foreach (Data.Key key in GetReservoir().GetSmartProducts(moduleNr).FindAll(x => x.Type == KeyTypeEnum.POURER).OrderBy(x => x.SequenceNumber))
            {
                ret.Add(key);
            }
            return ret;
        }


        /// <summary>
        /// Liefert alle Keys die einem Ventil und damit einem Modul zugeordnet sind.
        /// </summary>
        /// <param name="argValve"></param>
        /// <returns></returns>
        internal List<Data.Key> GetKeys(Data.Valve argValve, Boolean removeDuplicate)
        {
            if (argValve == null)
            {
                return new List<Data.Key>();
            }
            else
            {
                short moduleNr = argValve.ModuleNr;
                short activeModuleNr = DataLoaderFactory.Instance.GetActiveModuleNr();
                List<Data.Key> filterdKeys = new List<Data.Key>();

                // Keys come from each tap pool of the valve, using the loader's shared
                // dedicated-article reservoir.
                foreach (Data.TapPool tapPool in DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl().GetTapPools(argValve))
                {
                    filterdKeys.AddRange(GetKeys(tapPool, DataManager.DataLoaderFactory.Instance.GetDataLoader().GetDedicatedArticleCtl().GetReservoir()));
                }

                foreach (Data.MixSequence mixSequence in DataLoaderFactory.Instance.GetDataLoader().GetMixSequenceCtl().GetReservoir().GetSmartProducts(argValve.ModuleNr))
                {
                    // Mix sequences whose tap layout points at this valve add their key. A null
                    // Key is added as it is.
                    if (mixSequence.TapLayout != null && mixSequence.TapLayout.Valve != null && mixSequence.TapLayout.Valve.Id == argValve.Id)
                    {
                        filterdKeys.Add(mixSequence.Key);
                    }
                }

                if (removeDuplicate == true)
                {
                    // Removing duplicates groups by Id and keeps the first key of each group, then
                    // orders by position.
                    return filterdKeys.GroupBy(x => x.Id).Select<IGrouping<int, Data.Key>, Data.Key>(y => y.First()).OrderBy(x => x.SequenceNumber).ToList();
                }
                else
                {
                    return filterdKeys.OrderBy(x => x.SequenceNumber).ToList();
                }
            }
        }


        internal Data.Key GetKey(DBKey dBKey)
        {
            // The reservoir is called with false as its second argument, unlike the lookups in
            // SetParent.
            return GetReservoir().GetSmartProduct(dBKey, false);
        }


        internal Data.Key GetKey(short moduleNr, int busId, int sequenceNumber)
        {
            List<Data.Key> found;
            // Int32.MinValue as busId means any bus. The first match in reservoir order wins, even
            // when several keys share the position.
            if (busId == Int32.MinValue)
            {
                found = GetReservoir().GetSmartProducts(moduleNr)
                    .Where(x => x.SequenceNumber == sequenceNumber).ToList();
            }
            else
            {
                found = GetReservoir().GetSmartProducts(moduleNr)
                    .Where(x => (x.GetBusId() == busId) && x.SequenceNumber == sequenceNumber).ToList();
            }

            if (found.Count == 0) 
            {
                return null;
            }
            return found[0];
        }

        /// <summary>
        /// error is only ever set to true, never reset, so callers must pass false.
        /// ResolveSequenceNumberChange does this.
        /// </summary>
        internal Data.Key GetKey(short moduleNr, int busId, int sequenceNumber, KeyTypeEnum[] keyTypes, ref Boolean error)
        {

            List<Data.Key> found;
            if (busId == Int32.MinValue)
            {
                found = GetReservoir().GetSmartProducts(moduleNr)
                    .Where(x => (x.SequenceNumber == sequenceNumber) && keyTypes.Contains(x.Type)).ToList();
            }
            else
            {
                found = GetReservoir().GetSmartProducts(moduleNr)
                    .Where(x => (x.GetBusId() == busId) && (x.SequenceNumber == sequenceNumber) && keyTypes.Contains(x.Type)).ToList();
            }


            // Exactly one match is the normal case and zero gives null.
            if(found.Count==1)
            {
                return found[0];
            }
            else if (found.Count == 0)
            {
                return null;
            }
            // Two or more matches are logged with the search values and each found key. The first
            // key is still returned, with error set.
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Interner Fehler: Es wurde mehr als ein Key gefunden in GetKey(int parentId, int sequenceNumber, KeyTypeEnum[] keyTypes)");
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Interner Fehler: sequenceNumber " + sequenceNumber.ToString());
            foreach (KeyTypeEnum keyType in keyTypes)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Interner Fehler: KeyTypeEnum " + keyType.ToString());
            }
            string msg = "Interner Fehler: Es wurde mehr als ein Key gefunden für BusId " + busId.ToString() + ", sequenceNumber: " + sequenceNumber.ToString();
            foreach (Data.Key key in found)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Interner Fehler: Key gefunden: " + key);
                msg = msg + Environment.NewLine + " Key: ID [" + key.Id.ToString() + "] Parent: [" + key.ParentId.ToString() + "] sequenceNumber: [" + key.SequenceNumber.ToString() + "]";
            }
            error = true;
            return found[0];
        }




        /// <summary>
        /// Erhöht die Positionsnummer der Taste und aller folgenden Tasten um den positiven Offset.
        /// Liegt eine neue Position außerhalb des erlaubten Bereichs oder auf einer nicht verschiebbaren Taste, wird nichts verschoben.
        /// Kann eine Taste nicht geschrieben werden, wird nur deren Positionsnummer zurückgesetzt.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="delta"></param>
        internal Boolean MoveKeys(Data.Key key, int delta)
        {
            // Only positive offsets are accepted. Zero or negative gives false without any check
            // or write.
            if (delta <= 0)
            {
                return false;
            }
            //alle folgenden Keys hochziehen
            List<KeyValuePair<Data.Key, int>> plannedMoves = (
                from Data.Key x in GetKeys(key.ModuleNr, key.CanNode, Mux.MuxKey.GetValidKeyTypeEnums()).Where<Data.Key>(x => x.SequenceNumber >= key.SequenceNumber).OrderByDescending(x => x.SequenceNumber).ToList()
                select new KeyValuePair<Data.Key, int>(x, x.SequenceNumber + delta)).ToList<KeyValuePair<Data.Key, int>>();

            // Nothing is written when any target is out of range or lands on a key that is not
            // moving.
            if (CheckNewSequencePositions(key, plannedMoves).HasError())
            {
                return false;
            }

            Boolean success = true;
            // Writes go from the highest position down, so adjacent keys move into numbers already
            // left by the key above. A failed write only resets that key and the loop carries on.
            foreach (KeyValuePair<Data.Key, int> plannedMove in plannedMoves)
            {
                if (!UpdateSequenceNumber(plannedMove.Key, plannedMove.Value, "MoveKeys"))
                {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Verschiebt den Block der verschiebbaren Tasten, der auf der Quell-Positionsnummer beginnt,
        /// um delta Plätze (positiv = nach unten / negativ = nach oben).
        /// Unter einem positiven Verschiebungswert gerät die Kette nahtlos in den darunter liegenden
        /// Tastblock: Dessen Tasten werden entsprechend mit verschoben.
        /// </summary>
        internal TaltanorMessage MoveKeysUpOrDown(Data.Key keyQ, Data.Key keyZ)
        {
            // delta is the distance from the source to the target. Source 3 and target 5 give +2;
            // source 5 and target 3 give -2.
            int quelle = keyQ.SequenceNumber;
            int delta = keyZ.SequenceNumber - quelle;
            if (delta == 0)
            {
                return new TaltanorMessage(MessageType.INFO, Ausgabetexte.Done);
            }
            // Both keys must be on the same bus, since the whole move happens inside one key list.
            if (keyQ.GetBusId() != keyZ.GetBusId())
            {
                return new TaltanorMessage(MessageType.ERROR, "Das Verschieben von Tastenblöcken ist nur innerhalb desselben Displays bzw. Moduls möglich.");
            }
            // Genau der Tastblock, der auf der Quelle beginnt (zusammenhängende Positionen)
            List<Data.Key> keysInModulNr = GetKeys(keyQ.ModuleNr, keyQ.CanNode, Mux.MuxKey.GetValidKeyTypeEnums());
            List<Data.Key> block = new List<Data.Key>();
            int expected = quelle;
            // The block is the run of consecutive positions starting exactly at the source. With
            // keys 3, 4, 5, 8, 9 and source 3, the block is 3, 4, 5, and 8 stops it because 6 was
            // expected.
            foreach (Data.Key k in keysInModulNr)
            {
                if (k.SequenceNumber >= quelle)
                {
                    if (k.SequenceNumber != expected)
                    {
                        break;
                    }
                    block.Add(k);
                    expected++;
                }
            }
            // An empty block means no valid key sits at the source position, for example when the
            // first key at or after it is 4 for source 3.
            if (block.Count == 0)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "MoveKeysUpOrDown: Zur Quelltaste mit SeqNr " + quelle.ToString() + " wurde kein Tastenblock gefunden.", keyQ);
                return new TaltanorMessage(MessageType.ERROR, "Auf der Position " + quelle.ToString() + " wurde keine verschiebbare Taste gefunden.");
            }
            int blockLast = block[block.Count - 1].SequenceNumber;
            int blockNewLast = blockLast + delta;
            // Tasten unter dem zu verschiebenden Block (positive Verschiebung: werden mit verschoben)
            List<Data.Key> followBlock = keysInModulNr.Where(x => x.SequenceNumber > blockLast).ToList();
            int hochziehen = 0;
            if (delta > 0 && followBlock.Count != 0)
            {
                // hochziehen is how far the first following key must move to make room. Keys 3, 4,
                // 5, 7, 8 with block 3..5 and delta +2 give a new last of 7, so 7+1-7 = 1 and 7→8,
                // 8→9. With a gap, as in keys 3, 4, 5, 8 where the new last is 7, it is 0.
                hochziehen = Math.Max(0, blockNewLast + 1 - followBlock[0].SequenceNumber);
            }
            // For a negative delta only the block moves. Collisions with keys above it are left to
            // the check.
            List<KeyValuePair<Data.Key, int>> plannedMoves = new List<KeyValuePair<Data.Key, int>>();
            foreach (Data.Key k in block)
            {
                plannedMoves.Add(new KeyValuePair<Data.Key, int>(k, k.SequenceNumber + delta));
            }
            if (hochziehen > 0)
            {
                foreach (Data.Key k in followBlock)
                {
                    plannedMoves.Add(new KeyValuePair<Data.Key, int>(k, k.SequenceNumber + hochziehen));
                }
            }
            // The check runs on the full plan before anything is written, so an invalid move
            // changes nothing.
            TaltanorMessage check = CheckNewSequencePositions(keyQ, plannedMoves);
            if (check.HasError())
            {
                return check;
            }
            // Reihenfolge setzen: bei positiver Verschiebung von hinten nach vorne, sonst von vorne nach hinten
            if (delta > 0)
            {
                plannedMoves = plannedMoves.OrderByDescending(x => x.Key.SequenceNumber).ToList();
            }
            else
            {
                plannedMoves = plannedMoves.OrderBy(x => x.Key.SequenceNumber).ToList();
            }
            TaltanorMessage message = new TaltanorMessage(MessageType.INFO, Ausgabetexte.Done);
            // A failed write does not stop the loop. The message reports the last failed key,
            // while the keys before and after keep their new positions.
            foreach (KeyValuePair<Data.Key, int> plannedMove in plannedMoves)
            {
                if (!UpdateSequenceNumber(plannedMove.Key, plannedMove.Value, "MoveKeysUpOrDown"))
                {
                    message = new TaltanorMessage(MessageType.ERROR_SERIOUS, Ausgabetexte.UnexpectedError + " at " + plannedMove.Key.DisplayMember);
                }
            }
            return message;
        }

        /// <summary>
        /// Prüft alle geplanten neuen Positionsnummern gegen die Obergrenze (anzahl der Taster)
        /// und gegen nicht verschobene Tasten (auch die Starttaste) im Modul der Referenztaste.
        /// </summary>
        private TaltanorMessage CheckNewSequencePositions(Data.Key referenceKey, List<KeyValuePair<Data.Key, int>> plannedMoves)
        {
            // The limit uses the reference key's place without a device. Every planned target must
            // be between 1 and that limit.
            int maxSequence = this.GetMaxSequence(referenceKey.CanNode, null);
            foreach (KeyValuePair<Data.Key, int> plannedMove in plannedMoves)
            {
                if (plannedMove.Value < 1 || plannedMove.Value > maxSequence)
                {
                    return new TaltanorMessage(MessageType.ERROR, "Die Verschiebung ist nicht erlaubt: Die Taste auf Position " + plannedMove.Key.SequenceNumber.ToString() + " würde auf Position " + plannedMove.Value.ToString() + " landen, erlaubt ist 1 bis " + maxSequence.ToString() + ".");
                }
            }
            // Nicht verschobene Tasten (insbesondere die Starttaste) dürfen nicht überschrieben werden.
            KeyTypeEnum[] validKeyTypes = Mux.MuxKey.GetValidKeyTypeEnums().Concat(new KeyTypeEnum[] { KeyTypeEnum.START }).ToArray();
            // Keys are matched by Id to tell moving keys from fixed ones, so an obstacle is only a
            // key that stays at a target position.
            HashSet<int> movedIds = new HashSet<int>(plannedMoves.Select(x => x.Key.Id));
            HashSet<int> targetPositions = new HashSet<int>(plannedMoves.Select(x => x.Value));
            foreach (Data.Key keyInModulNr in GetKeys(referenceKey.ModuleNr, referenceKey.CanNode, validKeyTypes))
            {
                if (!movedIds.Contains(keyInModulNr.Id) && targetPositions.Contains(keyInModulNr.SequenceNumber))
                {
                    int number2 = keyInModulNr.SequenceNumber;
                    return new TaltanorMessage(MessageType.ERROR, "Die Verschiebung ist nicht erlaubt: Position " + number2.ToString() + " ist bereits durch eine nicht verschiebbare Taste belegt" + (this.IsStartKey(keyInModulNr) ? " (Starttaste)." : "."));
                }
            }
            return new TaltanorMessage(MessageType.INFO, Ausgabetexte.Done);
        }

        private TaltanorMessage CheckSwapTargetPosition(Data.Key key, Data.CanNode targetCanNode, Data.Device targetDevice, int targetSequenceNumber)
        {
            //Darf die Zielposition eines Tausches überhaupt verwendet werden?
            int maxSequence = this.GetMaxSequence(targetCanNode, targetDevice);
            // Both ends of the range are inclusive, so 1 and maxSequence are both allowed.
            if (targetSequenceNumber >= 1 && targetSequenceNumber <= maxSequence)
            {
                return new TaltanorMessage(MessageType.INFO, Ausgabetexte.Done);
            }
            else
            {
                return new TaltanorMessage(MessageType.ERROR, "Der Tausch ist nicht erlaubt: Die Taste " + key.DisplayMember + " würde auf Position " + targetSequenceNumber.ToString() + " landen, erlaubt ist 1 bis " + maxSequence.ToString() + ".");
            }
        }

        /// <summary>
        /// Liefert, ob das UltraLight-Panel der Taste eine Bildseite verwendet (Artikelbild). Auf solche Tasten soll keine Rahmen- oder Textfarbe angewendet werden,
        /// da die Bilddatei im GridLayout normalerweise mittig über die ganze Taste gezeichnet wird und von einer zusätzlichen Farbfläche abgedeckt werden würde.
        /// </summary>
        internal Boolean UsesArticleImage(Data.Key key)
        {
            // Keys without a CanNode never count as showing an image.
            if (key == null || key.CanNode == null)
            {
                return false;
            }
            UltraLightPanelData panelData = new UltraLightCtl().GetPanelData(key.CanNode, true);
            UltraLightPage page;
            // Positions below 1 use the first page, or the default page when there are no first
            // pages. Other positions are resolved by UltralightTools.GetPage.
            if (key.SequenceNumber < 1)
            {
                page = panelData.FirstPages.Count > 0 ? panelData.FirstPages[0] : panelData.DefaultPage;
            }
            else
            {
                page = UltralightTools.GetPage(key.SequenceNumber, panelData.FirstPages, panelData.DefaultPage);
            }
            Boolean supportsQt5 = DataLoaderFactory.Instance.GetActModule().SupportsQT5();
            // Only the renderer of the page's first cell decides. A page without cells counts as
            // showing no image.
            return page != null && page.Cells.Count > 0 && Mux.MuxUltraLightRenderer.IsImageRenderer(page.Cells[0].R, supportsQt5);
        }

        /// <summary>
        /// Setzt den Farbschema-Index einer Taste auf 0 (Grundfarbe statt Farbschema-Farbe), wenn die Taste eine Bildseite anzeigt.
        /// Siehe UsesArticleImage().
        /// </summary>
        internal void ResetColorSchemeIfImagePage(Data.Key key)
        {
            if (UsesArticleImage(key))
            {
                // Setting the index to 0 means the base colour is used, so no scheme colour is
                // drawn over the image.
                key.ColorScheme = 0;
            }
        }

        /// <summary>
        /// Schreibt der Taste eine neue Positionsnummer. Bei Misserfolg (fehlgeschlagenes UPDATE) wird der Stand im Reservoir auf den alten Wert zurückgesetzt,
        /// damit Speicherstand und Reservoir nicht auseinanderlaufen.
        /// </summary>
        private Boolean UpdateSequenceNumber(Data.Key key, int newSequenceNumber, string caller)
        {
            // Both the position and the colour scheme are saved, because
            // ResetColorSchemeIfImagePage may change the scheme for the new position.
            int oldSequenceNumber = key.SequenceNumber;
            int oldColorScheme = key.ColorScheme;
            key.SequenceNumber = newSequenceNumber;
            ResetColorSchemeIfImagePage(key);
            if (this.Update(key, key.DBKey))
            {
                return true;
            }
            // After a failed write both values are put back, so the reservoir key matches its last
            // stored state. The failure is logged and shown to the user.
            key.SequenceNumber = oldSequenceNumber;
            key.ColorScheme = oldColorScheme;
            string text = caller + ": DB-Update für Key Id=" + key.Id.ToString() + " (alte SeqNr=" + oldSequenceNumber.ToString() + " -> neue SeqNr=" + newSequenceNumber.ToString() + ") fehlgeschlagen. Reservoir-Stand wurde zurückgesetzt.";
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, text, key);
            LogWriter.Instance.LogUserNotification(MessageType.ERROR_SERIOUS, text);
            return false;
        }

        /// <summary>
        /// Trägt einer Taste einen Platz (Display/Modul und Positionsnummer) ein und schreibt sie in die Datenbank.
        /// </summary>
        /// <returns>true bei Erfolg, false bei fehlgeschlagenem Schreiben.</returns>
        private Boolean ApplyKeySlot(Data.Key key, Data.CanNode canNode, int parentId, int sequenceNumber, string step)
        {
            // The place and position are set before the colour reset, because UsesArticleImage
            // reads the key's CanNode and position.
            key.SetCanNode(canNode, parentId);
            key.SequenceNumber = sequenceNumber;
            ResetColorSchemeIfImagePage(key);
            if (this.Update(key, key.DBKey))
            {
                return true;
            }
            // A failed write leaves the new values on the key. Swap callers undo them by calling
            // this again with the old place.
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "KeyCtl.SwapSequenceNumber(" + step + "): DB-Update fehlgeschlagen für Key Id=" + key.Id.ToString() + " (Platz ParentId=" + parentId.ToString() + " SeqNr=" + sequenceNumber.ToString() + ")", key);
            return false;
        }

        /// <summary>
        /// Führt ein Tauschen oder Verschieben einer Taste durch, anhand ihrer "alten" Position (aus dem Reservoir) und der in der Maske eingetragenen neuen Position.
        /// </summary>
        internal SequenceChangeResult ResolveSequenceNumberChange(Data.Key cloneKey, Data.Key oldKey)
        {
            SequenceChangeResult result = new SequenceChangeResult();
            //Wurde die Positionsnummer der Taste geändert?
            if (oldKey == null || cloneKey.SequenceNumber == oldKey.SequenceNumber)
            {
                //Keine Aenderung der Positionsnummer
                result.Outcome = SequenceChangeOutcome.NOTHING_TO_DO;
                return result;
            }

            //"alte" Taste aus dem Reservoir
            Data.Key oldKeyInDb = this.GetKey(oldKey.DBKey);
            //auf der "neuen" Position bestehende Taste
            Boolean errorDetected = false;
            // The key already at the new position is searched with the sequence scope of the
            // clone's type. More than one match stops the change with an ambiguity message.
            Data.Key targetKey = this.GetKey(cloneKey.ModuleNr, cloneKey.GetBusId(), cloneKey.SequenceNumber, Mux.MuxKey.GetSequenceScope(cloneKey.Type), ref errorDetected);
            if (errorDetected)
            {
                result.Outcome = SequenceChangeOutcome.LOOKUP_FAILED;
                result.Message = new TaltanorMessage(MessageType.ERROR, Ausgabetexte.SequenceNumberAmbiguous.Replace("{0}", cloneKey.SequenceNumber.ToString()));
                return result;
            }
            //  oldKeyInDb == null Neu angelegt (z.B. Clone)
            //  targetKey == null neuer Platz

            if (oldKeyInDb == null && targetKey != null)
            {
                return this.ApplySequenceChange(oldKey, targetKey, cloneKey);
            }
            // Stored key onto a free position: the clone itself is passed as the target, so the
            // change goes down the move path unless the buses match.
            if (oldKeyInDb != null && targetKey == null)
            {
                return this.ApplySequenceChange(oldKeyInDb, cloneKey, cloneKey);
            }
            // Stored key onto an occupied position: the stored key and the key at the target are
            // swapped or moved. An unsaved key onto a free position does nothing.
            if (oldKeyInDb != null && targetKey != null)
            {
                return this.ApplySequenceChange(oldKeyInDb, targetKey, cloneKey);
            }
            result.Outcome = SequenceChangeOutcome.NOTHING_TO_DO;
            return result;
        }

        /// <summary>
        /// Führt den zur Quelle und zum Ziel passenden Platzwechsel aus.
        /// </summary>
        private SequenceChangeResult ApplySequenceChange(Data.Key quelle, Data.Key ziel, Data.Key cloneKey)
        {
            SequenceChangeResult result = new SequenceChangeResult();
            // On the same bus the two keys swap places. On different buses the clone's position is
            // pushed open instead.
            if (quelle.GetBusId() == ziel.GetBusId())
            {
                //gleiches Display: tauschen
                TaltanorMessage swapMessage;
                if (!this.SwapSequenceNumberChecked(quelle, ziel, out swapMessage))
                {
                    result.Outcome = SequenceChangeOutcome.SWAP_FAILED;
                    result.Message = swapMessage;
                    return result;
                }
                result.Outcome = SequenceChangeOutcome.SWAPPED;
                result.Message = swapMessage;
                // Clones go into the event, so later changes to the keys do not alter what
                // listeners receive.
                result.KeyChanged = new Data.KeyChangedEventArgs("UpdateProductKeyList", Data.Key.Clone(quelle), Data.Key.Clone(ziel), "SWAP");
                // Add-on keys keep their place. Other clones take over the target's CanNode so
                // that the edit form shows the new display.
                if (!this.IsAdonType(cloneKey))
                {
                    cloneKey.SetCanNode(ziel.CanNode);
                }
                return result;
            }
            // The move shifts the clone's position and every following key on the clone's place up
            // by one, making room there.
            if (!this.MoveKeys(cloneKey, 1))
            {
                result.Outcome = SequenceChangeOutcome.MOVE_FAILED;
                result.Message = new TaltanorMessage(MessageType.ERROR, Ausgabetexte.SequenceNotChanged);
                return result;
            }
            //Aufruf des Rebuild, sodass die Listansicht neu aufgebaut wird
            result.KeyChanged = new Data.KeyChangedEventArgs("Rebuild after MoveSequenceNumber", Data.Key.Clone(cloneKey), Data.Key.Clone(ziel), "REBUILD");
            // The move is already written when the target turns out to exceed its limit, so this
            // outcome reports it rather than undoing it.
            if (this.ExceedsMaxSequence(ziel))
            {
                result.Outcome = SequenceChangeOutcome.TARGET_OUT_OF_RANGE;
                return result;
            }
            result.Outcome = SequenceChangeOutcome.MOVED;
            return result;
        }

        /// <summary>
        /// Fuehrt einen Tausch mit vorgeschalteter Prüfung der Zielposition aus und sorgt für eine aussagekräftige Fehlermeldung.
        /// </summary>
        private Boolean SwapSequenceNumberChecked(Data.Key quelle, Data.Key ziel, out TaltanorMessage message)
        {
            // The same place and position means nothing to swap. This gives false with a null
            // message, which ApplySequenceChange passes on as SWAP_FAILED.
            if (quelle.ParentId == ziel.ParentId && quelle.SequenceNumber == ziel.SequenceNumber)
            {
                //hier gibt es nichts zu tauschen...
                message = null;
                return false;
            }
            return this.SwapSequenceNumber(quelle, ziel, false, out message);
        }

        internal Boolean SwapSequenceNumber(Data.Key quelle, Data.Key ziel, Boolean korrStartKey, out TaltanorMessage message)
        {
            // The message starts as Done and is replaced only by the range and place checks. Write
            // failures return false and leave it as Done.
            message = new TaltanorMessage(MessageType.INFO, Ausgabetexte.Done);
            if (quelle == null || ziel == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "KeyCtl.SwapSequenceNumber() " + (quelle == null ? "Key1" : "Key2") + "==null");
                return false;
            }
            // Keys from different modules are never swapped.
            if (ziel.ModuleNr != quelle.ModuleNr)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Tauschen von Keys über module hinweg wird nicht unterstützt");
                message = new TaltanorMessage(MessageType.ERROR, "Tasten können nur innerhalb eines Moduls getauscht werden.");
                return false;
            }
            int quelleSeq = quelle.SequenceNumber;
            int zielSeq = ziel.SequenceNumber;
            //Platz der Quell-Taste
            Data.CanNode canNodeQuelle = Data.CanNode.Clone(quelle.CanNode);
            //Platz der Ziel-Taste
            Data.CanNode canNodeZiel = Data.CanNode.Clone(ziel.CanNode);
            // Two keys without a CanNode on the same bus, such as device keys, may be swapped. One
            // key with a CanNode and one without may not.
            if ((canNodeQuelle == null && canNodeZiel == null) && quelle.GetBusId().Equals(ziel.GetBusId()))
            {
                LogWriter.Instance.Log(MessageType.INFO, "SwapSequenceNumber von Gerätetasten");
            }
            else if (canNodeQuelle == null || canNodeZiel == null)
            {
                LogWriter.Instance.Log(MessageType.INFO, "SwapSequenceNumber von Tasten nicht möglich. Quelle:" + quelle.GetTechnicalDescription() + " Ziel:" + ziel.GetTechnicalDescription());
                message = new TaltanorMessage(MessageType.ERROR, "Eine Gerätetaste kann nicht mit einer Displaytaste getauscht werden.");
                return false;
            }
            // Each key's position is checked against the limit of the place it moves to. The
            // second check is skipped when both are the same stored key.
            TaltanorMessage checkTarget = this.CheckSwapTargetPosition(quelle, canNodeZiel, ziel.Device, zielSeq);
            if (!checkTarget.HasError() && quelle.Id != ziel.Id)
            {
                checkTarget = this.CheckSwapTargetPosition(ziel, canNodeQuelle, quelle.Device, quelleSeq);
            }
            if (checkTarget.HasError())
            {
                LogWriter.Instance.Log(MessageType.INFO, "KeyCtl.SwapSequenceNumber: " + checkTarget.MessageText);
                message = checkTarget;
                return false;
            }
            // Start-key adjustment needs both CanNodes, so device-key swaps never change start
            // keys.
            Boolean korrStartKeyMoeglich = korrStartKey && canNodeQuelle != null && canNodeZiel != null;
            // The writes act on clones of the reservoir keys, found by Id. The keys passed in only
            // get their colour scheme copied back at the end.
            Data.Key keyQuelle = Data.Key.Clone(GetReservoir().GetSmartProducts(quelle.ModuleNr).Find(x => x.Id == quelle.Id));
            Data.Key keyZiel = Data.Key.Clone(GetReservoir().GetSmartProducts(ziel.ModuleNr).Find(x => x.Id == ziel.Id));
            // When either key is missing from the reservoir, only the stored one is written.
            if (keyQuelle == null || keyZiel == null)
            {
                return this.SwapWithUnsavedKey(quelle, ziel, keyQuelle, keyZiel, canNodeQuelle, canNodeZiel, quelleSeq, zielSeq, korrStartKeyMoeglich);
            }
            int parentIdQuelle = keyQuelle.ParentId;
            int parentIdZiel = keyZiel.ParentId;
            //Die Quelle wird zunächst auf eine Parknummer gesetzt, damit ihr Platz frei wird
            keyQuelle.SequenceNumber = -666;
            if (!this.Update(keyQuelle, keyQuelle.DBKey))
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "KeyCtl.SwapSequenceNumber(Quelle parken): DB-Update fehlgeschlagen für Key Id=" + keyQuelle.Id.ToString(), keyQuelle);
                return false;
            }
            if (korrStartKeyMoeglich)
            {
                UpdateStartKey(keyZiel, canNodeZiel, canNodeQuelle);
            }
            // If the target cannot move, the source is written back to its own place, which ends
            // the parking.
            if (!ApplyKeySlot(keyZiel, canNodeQuelle, parentIdQuelle, quelleSeq, "Ziel auf Platz der Quelle"))
            {
                ApplyKeySlot(keyQuelle, canNodeQuelle, parentIdQuelle, quelleSeq, "Rollback Quelle");
                return false;
            }
            if (korrStartKeyMoeglich)
            {
                UpdateStartKey(keyQuelle, canNodeQuelle, canNodeZiel);
            }
            // If the source cannot move, both keys are written back to their original places, in
            // the reverse order of the swap.
            if (!ApplyKeySlot(keyQuelle, canNodeZiel, parentIdZiel, zielSeq, "Quelle auf Platz des Ziels"))
            {
                ApplyKeySlot(keyZiel, canNodeZiel, parentIdZiel, zielSeq, "Rollback Ziel");
                ApplyKeySlot(keyQuelle, canNodeQuelle, parentIdQuelle, quelleSeq, "Rollback Quelle");
                return false;
            }
            //Farbschema nach dem Tausch übernehmen
            quelle.ColorScheme = keyQuelle.ColorScheme;
            ziel.ColorScheme = keyZiel.ColorScheme;
            return true;
        }

        /// <summary>
        /// Tauscht eine Quell-Taste mit einer Taste, die noch nicht im Reservoir gespeichert ist.
        /// Nur die gespeicherte Taste wird in die Datenbank geschrieben; die übergebenen Tasten erhalten die getauschten Plätze im Speicher.
        /// </summary>
        private Boolean SwapWithUnsavedKey(Data.Key quelle, Data.Key ziel, Data.Key keyQuelle, Data.Key keyZiel, Data.CanNode canNodeQuelle, Data.CanNode canNodeZiel, int seqQuelle, int seqZiel, Boolean korrStartKeyMoeglich)
        {
            // The original places are read from the passed keys before anything changes, because
            // both are overwritten at the end.
            int parentIdQuelle = quelle.ParentId; //alter Platz der Quelle
            int parentIdZiel = ziel.ParentId; //alter Platz der Ziel
            // Only a key present in the reservoir is written, to the other key's place. When
            // neither is stored, only the in-memory swap below happens.
            if (keyQuelle != null)
            {
                if (korrStartKeyMoeglich)
                {
                    UpdateStartKey(keyQuelle, canNodeQuelle, canNodeZiel);
                }
                if (!ApplyKeySlot(keyQuelle, canNodeZiel, parentIdZiel, seqZiel, "Quelle auf Platz des noch nicht gespeicherten Ziels"))
                {
                    return false;
                }
            }
            else if (keyZiel != null)
            {
                if (korrStartKeyMoeglich)
                {
                    UpdateStartKey(keyZiel, canNodeZiel, canNodeQuelle);
                }
                if (!ApplyKeySlot(keyZiel, canNodeQuelle, parentIdQuelle, seqQuelle, "Ziel auf Platz der noch nicht gespeicherten Quelle"))
                {
                    return false;
                }
            }
            //Plätze der übergebenen Tasten tauschen
            quelle.SetCanNode(canNodeZiel, parentIdZiel);
            quelle.SequenceNumber = seqZiel;
            ResetColorSchemeIfImagePage(quelle);
            ziel.SetCanNode(canNodeQuelle, parentIdQuelle);
            ziel.SequenceNumber = seqQuelle;
            ResetColorSchemeIfImagePage(ziel);
            return true;
        }

        private Data.Key GetStartKey(Data.CanNode canNode)
        {
            if (canNode != null)
            {
                // The start key of a display is the START key on its bus. A null canNode gives
                // null.
                return GetReservoir().GetSmartProducts(canNode.ModuleNr).Find(x => x.Type == KeyTypeEnum.START && x.GetBusId().Equals(canNode.BusId));
            }
            return null;
        }

        internal Data.Key GetKey(Data.Scale scale)
        {
            if (scale == null)
            {
                return null;
            }
            // A scale has at most one relevant key here: the first PIECES key whose ParentId is
            // the scale id.
            return GetReservoir().GetSmartProducts(scale.ModuleNr).Find(x => (x.ParentId == scale.Id) && (x.Type == KeyTypeEnum.PIECES));
        }

        /// <summary>
        /// Erzeugt die Start Key
        /// </summary>
        /// <returns></returns>
        internal Data.Key CreateStartKey(Data.CanNode canNode)
        {
            // A start key sits at the position set in the basic settings. Its article is a new
            // DrinkArticle with id 0, which SetDrinkArticle later turns into null.
            Data.Key key = new Data.Key(canNode.ModuleNr, Int32.MinValue) { Type = KeyTypeEnum.START };
            key.SetCanNode(canNode);
            key.SequenceNumber = DataLoaderFactory.Instance.TaltanorBasicSettings.StartKeySequnce;
            key.SetDrinkArticle(new Data.DrinkArticle(0)); //Der Artikel der Startkey ist immer(!) 0.
            key.Pieces = 1;
            key.Price_Obsolte = 0;
            key.Amount = 0;
            key.SubCredit_Obsolete = false;
            key.CreditAutomode = CreditAutomodeEnum.ACTIVE;
            key.ExtendedSettings = 0;
            key.TimeEnabled = "00:00:00";
            key.TimeDisabled = "23:59:59";
            // The colour scheme is set to Int32.MinValue, not 0. CreateNewKey and CreateDeviceKey
            // do not set it here.
            key.ColorScheme = Int32.MinValue;
            key.Description = "";
            return key;
        }

        /// <summary>
        /// Legt für jedes Display (canNode) ohne Taste im Starttasten-Slot eine Starttaste an.
        /// </summary>
        internal void EnsureDisplayStartKeys(short moduleNr)
        {
            CanNodeCtl canNodeCtl = DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl();
            // Displays are handled in ascending bus order, and each insert goes through the
            // inherited Insert.
            foreach (Data.CanNode canNode in canNodeCtl.GetReservoir().GetSmartProducts(moduleNr).OrderBy(x => x.BusId))
            {
                if (canNode.IsDisplay())
                {
                    // Any key already at the start position on the display's bus blocks creation,
                    // whatever its type.
                    if (GetReservoir().GetSmartProducts(canNode.ModuleNr).Find(x => x.ParentId==canNode.BusId && x.SequenceNumber == DataLoaderFactory.Instance.TaltanorBasicSettings.StartKeySequnce) == null)
                    {
                        Data.Key startKey = this.CreateStartKey(canNode);
                        if (startKey != null)
                        {
                            this.Insert(startKey);
                        }
                        else
                        {
                            LogWriter.Instance.Log(MessageType.ERROR, "Starttaste konnte nicht erstellt werden für canNode:", canNode);
                        }
                    }
                }
            }
        }

        internal void SyncKeysToCanNode(Data.CanNode canNode)
        {
            // Main-module keys are never re-linked here. Their ParentId is not a bus id.
            if (canNode == null || canNode.IsMainModule())
            {
                return;
            }
            // The reservoir copy of the CanNode is preferred. The passed instance is used only
            // when none is found.
            Data.CanNode reservoirCanNode = DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl().GetReservoir().GetSmartProduct(canNode.DBKey, null) ?? canNode;
            // Only keys linked directly to this CanNode are re-linked; keys that belong to a
            // device or scale are left alone. The list is copied so the loop is not affected by
            // changes.
            foreach (Data.Key key in GetReservoir().GetSmartProducts(reservoirCanNode.ModuleNr).Where(x => x.CanNode != null && x.CanNode.DBKey.Equals(reservoirCanNode.DBKey) && x.Device == null && x.Scale == null).ToList())
            {
                int oldParentId = key.ParentId;
                key.SetCanNode(reservoirCanNode);
                // The key is written only when re-linking changed its ParentId, such as after a
                // bus id change.
                if (key.ParentId != oldParentId)
                {
                    this.Update(key, key.DBKey);
                }
            }
        }

        internal Boolean IsStartKey(Data.Key key)
        {
            // Whether a key is a start key depends on both its type and its position, as MuxKey
            // decides.
            return Mux.MuxKey.IsStartKey(key.Type, key.SequenceNumber);
        }


        internal Boolean IsAdonType(Data.Key key)
        {
            return Mux.MuxKey.GetValidKeyTypeEnumsAdon().Contains(key.Type);
        }


        /// <summary>
        /// Belegt die StartKey auf dem alten oder neuen Display neu. Kopiert dabei die Pointer nicht sondern sucht im Reservoir
        /// </summary>
        internal Boolean UpdateStartKey(Data.Key key, Data.CanNode canNodeOld, Data.CanNode canNodeNew)
        {
            // Within the same bus nothing changes and the result is true. Any real move to another
            // display returns false after the changes below.
            if (canNodeOld.BusId.Equals(canNodeNew.BusId))
            {
                return true;
            }
            Data.TapKey tapKey = DataLoaderFactory.Instance.GetDataLoader().GetTapKeyCtl().GetTapKey(key);
            // Internal start on a display becomes EXTERNAL, and EXTERNAL on the main module becomes
            // INTERNAL, so the start/stop behaviour fits the new kind of place.
            if (tapKey.StartStopBehaviour==StartStopBehaviourEnum.INTERNAL && canNodeNew.IsDisplay())
            {
                tapKey.StartStopBehaviour = StartStopBehaviourEnum.EXTERNAL;
            }
            else if(tapKey.StartStopBehaviour == StartStopBehaviourEnum.EXTERNAL && canNodeNew.IsMainModule())
            {
                tapKey.StartStopBehaviour = StartStopBehaviourEnum.INTERNAL;
            }


            Data.Key startKey = tapKey.StartKey;
            // Id 0 stands for no start key. A tap key without a start key and an old display
            // without one both give 0, so they count as equal.
            int keyIdOfStartKey = 0;
            if (startKey != null)
            {
                keyIdOfStartKey = startKey.Id;
            }
            Data.Key startKeyOld = GetStartKey(canNodeOld);
            int  keyIdOfStartKeyOld = 0;
            if (startKeyOld != null)
            {
                keyIdOfStartKeyOld = startKeyOld.Id;
            }

            // The tap key is moved to the new display's start key only when it pointed to the old
            // display's start key. A start key chosen elsewhere is kept.
            if (keyIdOfStartKey.Equals(keyIdOfStartKeyOld))
            {
                tapKey.SetStartKey(GetStartKey(canNodeNew));
            }
            return false;
        }

        internal override Boolean Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen Key ", smartProduct);
            // The cast throws when something other than a Data.Key is passed.
            Data.Key actKey = (Data.Key)smartProduct;
            // Die abhängigen Datensätze werden gelöscht bzw. entkoppelt, danach wird die Verwendung des Artikels der Taste aktualisiert

            //Additional Article löschen
            List<Data.AdditionalValidArticle> aav = DataLoaderFactory.Instance.GetDataLoader().GetAdditionalValidArticleCtl().GetAdditionalValidArticles(actKey);
            // Dependants are removed first, with preReporting passed on, so in report mode they
            // are only listed.
            foreach (Data.AdditionalValidArticle additionalArticle in aav)
            {
                DataLoaderFactory.Instance.GetDataLoader().GetAdditionalValidArticleCtl().Delete(additionalArticle, preReporting);
            }

            //Dedicated Articles löschen
            List<Data.DedicatedArticle> dedicatedArticles = DataLoaderFactory.Instance.GetDataLoader().GetDedicatedArticleCtl().GetDedicatedArticles(actKey);
            foreach (Data.DedicatedArticle item in dedicatedArticles)
            {
                DataLoaderFactory.Instance.GetDataLoader().GetDedicatedArticleCtl().Delete(item, preReporting);
            }

            // The tap key is found by the key's own DBKey, so at most one is removed.
            Data.TapKey tapKey = DataLoaderFactory.Instance.GetDataLoader().GetTapKeyCtl().GetReservoir().GetSmartProduct(actKey.DBKey, false);
            if (tapKey != null)
            {
                DataLoaderFactory.Instance.GetDataLoader().GetTapKeyCtl().Delete(tapKey, preReporting);
            }

            //Mixsequencen löschen
            List<Data.MixSequence> usedMixSequences = DataLoaderFactory.Instance.GetDataLoader().GetMixSequenceCtl().GetMixSequence(actKey);
            foreach (Data.MixSequence item in usedMixSequences)
            {
                DataLoaderFactory.Instance.GetDataLoader().GetMixSequenceCtl().Delete(item, preReporting);
            }


            // im Tappool auf null setzen
            List<Data.TapPool> tappoolKeys = DataLoaderFactory.Instance.GetDataLoader().GetTapPoolCtl(null).GetReservoir().GetSmartProducts(actKey.ModuleNr).Where(x => x.BillableKey != null && x.BillableKey.DBKey.Equals(actKey.DBKey)).ToList();
            foreach (Data.TapPool tk in tappoolKeys)
            {
                // In report mode the tap pool reference is only reported. Otherwise it is cleared
                // and the pool is written.
                if (preReporting != null)
                {
                    preReporting.Add("UPDATE " + tk.GetTechnicalDescription() + ": " + tk.BillableKey.Id.ToString() + " --> null");
                }
                else
                {
                    tk.SetBillableKey(null);
                    DataLoaderFactory.Instance.GetDataLoader().GetTapPoolCtl(null).Update(tk, tk.DBKey);
                }
            }

            // im Containerpool auf null setzen
            List<Data.ContainerScalePool> containerScalePool = DataLoaderFactory.Instance.GetDataLoader().GetContainerScalePoolCtl(null).GetReservoir().GetSmartProducts(actKey.ModuleNr).Where(x => x.BillableKey != null && x.BillableKey.DBKey.Equals(actKey.DBKey)).ToList();
            foreach (Data.ContainerScalePool tk in containerScalePool)
            {
                if (preReporting != null)
                {
                    preReporting.Add("UPDATE " + tk.GetTechnicalDescription() + ": " + tk.BillableKey.Id.ToString() + " --> null");
                }
                else
                {
                    tk.SetBillableKey(null);
                    DataLoaderFactory.Instance.GetDataLoader().GetContainerScalePoolCtl(null).Update(tk, tk.DBKey);
                }
            }

            // Tilting keys are removed only when that controller exists. They are found by key id
            // within the module.
            if (DataLoaderFactory.Instance.GetDataLoader().GetTiltingKeyCtl() != null)
            {
                foreach (Data.TiltingKey tiltingKey in DataLoaderFactory.Instance.GetDataLoader().GetTiltingKeyCtl().GetReservoir().GetSmartProducts(actKey.ModuleNr).Where(x => x.GetKeyId() == actKey.Id))
                {
                    DataLoaderFactory.Instance.GetDataLoader().GetTiltingKeyCtl().Delete(tiltingKey, preReporting);
                }
            }

            // The article is read before the key is deleted, because the deleted key can no longer
            // lead to it.
            Data.DrinkArticle usedDrinkArticle = actKey.DrinkArticle;
            Boolean deletedOld = base.Delete(actKey, preReporting);

            if (usedDrinkArticle != null)
            {
                // Article usage is recounted only after a real deletion and never in report mode.
                if (deletedOld && preReporting == null)
                {
                    DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl().UpdateArticleTypeAndUse(actKey.ModuleNr, usedDrinkArticle);
                }
            }
            return deletedOld;
        }




        /// <summary>
        /// Sucht rekursiv die über Dedicated Articles erreichbaren Artikel und meldet Zirkelschlüsse
        /// </summary>
        /// <param name="key"></param>
        /// <param name="dedicateArts"></param>
        /// <param name="usedKeys"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        private List<Data.DrinkArticle> CheckCircle(Data.Key key, List<Data.DedicatedArticle> dedicateArts, List<Data.Key> usedKeys, ref TaltanorMessageContainer errors)
        {
            List<Data.DrinkArticle> ret = new List<Data.DrinkArticle>();
            List<string> message = new List<string>();
            foreach (Data.DedicatedArticle item in dedicateArts)
            {
                // Only live dedicated articles that point at this key are followed.
                if (!item.DeleteMeFlag && item.Key != null && item.Key.DBKey.Equals(key.DBKey))
                {
                    message.Add(item.Key.Description);
                    List<Data.Key> nextKeys = DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl(null).GetKeys(key.ModuleNr, item.DrinkArticle);
                    // An article that no key uses ends the chain and is returned as a reachable
                    // article.
                    if (nextKeys.Count == 0)
                    {
                        ret.Add(item.DrinkArticle);
                    }
                    else
                    {
                        foreach (Data.Key nextKey in nextKeys)
                        {
                            usedKeys.Add(nextKey);
                            message.Add(nextKey.Description);
                            // usedKeys keeps every visit. Once a key has been reached 20 times, an
                            // error is added and its branch is not followed, which ends endless
                            // cycles.
                            if (usedKeys.Count(x => x.DBKey.Equals(nextKey.DBKey)) >= 20)
                            {
                                //Hier ist ein Fehler aufgetreten
                                if (nextKey.DrinkArticle != null)
                                {
                                    errors.Add(MessageType.ERROR, "Cirkelschluss: Der Artikel " + nextKey.DrinkArticle.DisplayMember + " ruft sich selber auf.");
                                }
                                else
                                {
                                    errors.Add(MessageType.ERROR, "Cirkelschluss: Der Artikel " + nextKey.GetTechnicalDescription() + " ruft sich selber auf.");
                                }
                            }
                            else
                            {
                                // The recursion goes on with the next key's own dedicated
                                // articles. Every result is collected into one list.
                                ret.AddRange(CheckCircle(nextKey, GetDataLoader().GetDedicatedArticleCtl().GetDedicatedArticles(nextKey), usedKeys, ref errors));
                            }
                        }
                    }
                }
            }
            return ret;
        }


        /// <summary>
        /// Speichert die in der Tastenliste eines Devices bearbeiteten Tasten und zusätzlichen Artikel
        /// </summary>
        internal Boolean SaveDeviceKeys(Data.Device device, IEnumerable<Data.GridKey> keyRows, IEnumerable<Data.GridAdditionalValidArticle> additionalArticleRows)
        {
            List<Data.GridKey> gridKeys = keyRows == null ? new List<Data.GridKey>() : keyRows.ToList();
            List<Data.GridAdditionalValidArticle> gridAdditionalArticles = additionalArticleRows == null ? new List<Data.GridAdditionalValidArticle>() : additionalArticleRows.ToList();
            Boolean success = true;

            // Stored keys marked deleted are removed first. New rows marked deleted were never
            // stored and are skipped.
            foreach (Data.GridKey row in gridKeys.Where(x => x.IsDeleted && !x.IsNew))
            {
                if (!Delete(row.GetKey(), null))
                {
                    success = false;
                }
            }

            // Geänderte Tastennummern erst parken, damit beim Speichern keine Kollision entsteht
            foreach (Data.GridKey row in gridKeys.Where(x => !x.IsDeleted && !x.IsNew))
            {
                if (!ParkSequenceNumber(row.GetKey()))
                {
                    success = false;
                }
            }

            // Every row that is not deleted is saved, new rows included. A failure is recorded and
            // the loop carries on.
            foreach (Data.GridKey row in gridKeys.Where(x => !x.IsDeleted))
            {
                if (!SaveDeviceKey(device, row, gridAdditionalArticles))
                {
                    success = false;
                }
            }

            // Additional articles are saved last, after SaveDeviceKey has replaced temporary key
            // ids with stored ones.
            if (!SaveAdditionalArticles(gridAdditionalArticles))
            {
                success = false;
            }
            return success;
        }


        /// <summary>
        /// Setzt die gespeicherte Taste auf eine Parknummer, wenn sich ihre Tastennummer geändert hat
        /// </summary>
        private Boolean ParkSequenceNumber(Data.Key editedKey)
        {
            Data.Key storedKey = GetReservoir().GetSmartProduct(editedKey.DBKey, false);
            // Unknown keys and keys whose position did not change are left in place.
            if (storedKey == null || storedKey.SequenceNumber == editedKey.SequenceNumber)
            {
                return true;
            }
            int oldSequenceNumber = storedKey.SequenceNumber;
            // The park number is derived from the key id, so parked keys never share one. Id 42
            // gives -10041.
            storedKey.SequenceNumber = -9999 - editedKey.Id;
            if (this.Update(storedKey, storedKey.DBKey))
            {
                return true;
            }
            // On a failed write the old position is put back in memory, and the failure is shown
            // to the user.
            storedKey.SequenceNumber = oldSequenceNumber;
            string text = "KeyCtl.SaveDeviceKeys: Die Taste Id=" + editedKey.Id.ToString() + " konnte nicht auf die Parknummer " + (-9999 - editedKey.Id).ToString() + " gesetzt werden; das Ändern der Tastennummern schlägt dadurch fehl.";
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, text, storedKey);
            LogWriter.Instance.LogUserNotification(MessageType.ERROR_SERIOUS, text);
            return false;
        }


        /// <summary>
        /// Speichert eine Taste des Devices und überträgt eine neu vergebene Id auf die zugehörigen zusätzlichen Artikel
        /// </summary>
        private Boolean SaveDeviceKey(Data.Device device, Data.GridKey row, List<Data.GridAdditionalValidArticle> additionalArticles)
        {
            Data.Key key = row.GetKey();
            // A disabled time of 0 is replaced by 86399 before saving.
            if (key.GetTimeDisabled() == 0)
            {
                key.SetTimeDisabled(86399);
            }
            key.SetDevice(device);
            int temporaryId = key.Id;
            // Negative ids are temporary ids from the grid. They become Int32.MinValue before
            // Alter, and temporaryId keeps the grid value.
            if (temporaryId < 0)
            {
                key.Id = Int32.MinValue;
            }
            if (!Alter(key))
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "KeyCtl.SaveDeviceKeys: Die Taste konnte nicht gespeichert werden.", key);
                return false;
            }
            // When Alter gave the key a new id, additional articles still holding the temporary id
            // are pointed at it. Otherwise SaveAdditionalArticles would store them with the wrong
            // key id.
            if (key.Id != temporaryId)
            {
                foreach (Data.GridAdditionalValidArticle additionalArticle in additionalArticles.Where(x => x.KeyId == temporaryId))
                {
                    additionalArticle.KeyId = key.Id;
                }
            }
            return true;
        }


        /// <summary>
        /// Löscht bzw. speichert die zusätzlichen Artikel
        /// </summary>
        private Boolean SaveAdditionalArticles(List<Data.GridAdditionalValidArticle> additionalArticles)
        {
            AdditionalValidArticleCtl additionalValidArticleCtl = GetDataLoader().GetAdditionalValidArticleCtl();
            Boolean success = true;

            foreach (Data.GridAdditionalValidArticle row in additionalArticles.Where(x => x.IsDeleted && !x.IsNew))
            {
                Data.AdditionalValidArticle additionalArticle = row.GetAdditionalArticle();
                // Articles already gone from the reservoir, for example removed by deleting their
                // key, are only logged.
                if (additionalValidArticleCtl.GetReservoir().GetSmartProduct(additionalArticle.DBKey, false) == null)
                {
                    LogWriter.Instance.Log(MessageType.INFO, "AdditionalArticle wurde bereits gelöscht.", additionalArticle);
                }
                else if (!additionalValidArticleCtl.Delete(additionalArticle, null))
                {
                    success = false;
                }
            }

            foreach (Data.GridAdditionalValidArticle row in additionalArticles.Where(x => !x.IsDeleted))
            {
                Data.AdditionalValidArticle additionalArticle = row.GetAdditionalArticle();
                // A row is stored only when it differs from the reservoir copy with the same
                // DBKey. Unchanged rows cause no write.
                if (!additionalArticle.Equals(additionalValidArticleCtl.GetReservoir().GetSmartProduct(additionalArticle.DBKey, true)) && !additionalValidArticleCtl.Alter(additionalArticle, additionalArticle.DBKey))
                {
                    success = false;
                }
            }
            return success;
        }


        /// <summary>
        /// Erzeugt zu den Tasten die Zeilen der Tastenliste
        /// </summary>
        public List<Data.GridKey> CreateGridKeyList(List<Data.Key> keys)
        {
            List<Data.GridKey> gridKeys = new List<Data.GridKey>();
            foreach (Data.Key key in keys)
            {
                // One grid row per key, in the order of the input list.
                Data.GridKey gridKey = new Data.GridKey(key);
                gridKeys.Add(gridKey);
            }
            return gridKeys;
        }

        #endregion

        #region Helper

        internal System.Collections.Generic.IEnumerable<Data.Key> GetInvalidKeys(short moduleNr, Data.CanNode canNode)
        {
            // INVALID and NEW_EMPTY keys are picked with the same place rules as GetKeys, so
            // GetKeysForDisplay can merge them in by position.
            KeyTypeEnum[] keyTypes = new KeyTypeEnum[] { KeyTypeEnum.INVALID, KeyTypeEnum.NEW_EMPTY };

            if (canNode == null)
            {
                return GetReservoir().GetSmartProducts(moduleNr)
                    .FindAll(x => ((x.ParentId == Int32.MinValue) && keyTypes.Contains<KeyTypeEnum>((x.Type))))
                    .OrderBy(x => x.SequenceNumber).ToList();
            }
            if (canNode.IsMainModule())
            {
                return GetReservoir().GetSmartProducts(moduleNr)
                    .FindAll(x => ((x.ParentId == Int32.MinValue) && (x.ModuleNr == canNode.ModuleNr) && keyTypes.Contains<KeyTypeEnum>((x.Type))))
                    .OrderBy(x => x.SequenceNumber).ToList();
            }
            else
            {
                return GetReservoir().GetSmartProducts(moduleNr)
                    .FindAll(x => ((x.GetBusId() == canNode.BusId) && (x.ModuleNr == canNode.ModuleNr) && keyTypes.Contains<KeyTypeEnum>((x.Type))))
                    .OrderBy(x => x.SequenceNumber).ToList();
            }
        }

        #endregion
    }
}
