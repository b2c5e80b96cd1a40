/*
 * Bundles one product key with its recipe, fixed article assignments, tap key, pourer, scale
 * container and tilting data into a single editable unit, and writes it back to the database. The
 * constructor needs a non-null key: Init first fetches the data controllers, then
 * CreateAssemblyData loads the stored parts for that key, passing most of them through Clone.
 * Callers change the bundle through the setters, check it with Validate, which collects messages
 * in a container, and then call SaveData, which writes the key before its dependent records.
 * ChangeType builds a replacement bundle that remembers the saved key it replaces, and ReplaceKey
 * saves the new key and then deletes that old one. Equals, GetHashCode and GetDifferences compare
 * two bundles field by field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Tools;
using ObsaTra.Model.Validater;

namespace ObsaTra.Model.Components
{
    /**
     * Diese Klasse stellt einen Produktschlüssel mit seinen Zutaten (Softdrinkartikel, Mischrezeptur, Dosiermenge)
     * sowie seinen Zuweisungen (evtl. fest zugewiesene Artikel) dar. Sie ist verantwortlich für die Änderung der
     * Daten und ihre Validierung vor dem Speichern in der Datenbank. 
     */
    public class KeyComponentsAssembly : IEquatable<KeyComponentsAssembly>
    {
        /// <summary>
        /// Gathers the messages from every AddMixSequence call over the lifetime of the bundle;
        /// GetRecipieMessage hands out this same container, and nothing in this class clears it.
        /// </summary>
        private TaltanorMessageContainer MixRecipeMessage;
        // DataCtls
        private MixSequenceCtl mixSequenceCtl;
        /// <summary>
        /// Used for key lookups by database key and by sequence number, for the start key search,
        /// and for inserting, updating and deleting the key itself.
        /// </summary>
        private KeyCtl keyCtl;
        private DedicatedArticleCtl dedicatedArticleCtl;
        private TapKeyCtl tapKeyCtl;
        private TapLayoutCtl tapLayoutCtl;
        private DrinkArticleCtl drinkArticleCtl;
        private RcdArticleCtl rcdArticleCtl;
        private TapPoolCtl tapPoolCtl;

        /// <summary>
        /// Init must run first, because CreateAssemblyData reads the controllers and fills the
        /// AdditionalValidArticles list that Init creates. ActModuleNr is taken from the key before
        /// loading, because the reservoir queries filter by module. A null key throws an
        /// ArgumentException.
        /// </summary>
        internal KeyComponentsAssembly(Key key)
        {
            Init();
            Key = key ?? throw new ArgumentException("Parameter Key null is not allowed", nameof(key));
            ActModuleNr = key.ModuleNr;
            CreateAssemblyData();
        }
        /// <summary>
        /// Every controller comes from the data loader of the factory singleton; keyCtl and
        /// tapPoolCtl are requested with a null argument.
        /// </summary>
        private void Init()
        {
            
            mixSequenceCtl = DataLoaderFactory.Instance.GetDataLoader().GetMixSequenceCtl();
            keyCtl = DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl(null);
            dedicatedArticleCtl = DataLoaderFactory.Instance.GetDataLoader().GetDedicatedArticleCtl();
            tapKeyCtl = DataLoaderFactory.Instance.GetDataLoader().GetTapKeyCtl();
            tapLayoutCtl = DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl();
            drinkArticleCtl = DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl();
            rcdArticleCtl = DataLoaderFactory.Instance.GetDataLoader().GetRcdArticleCtl();
            tapPoolCtl = DataLoaderFactory.Instance.GetDataLoader().GetTapPoolCtl(null);
            MixRecipeMessage = new TaltanorMessageContainer("MixRecipeMessage");
            AdditionalValidArticles = new List<AdditionalValidArticle>();
        }

        /// <summary>
        /// Set once from the key in the constructor and used to scope the reservoir queries; later
        /// changes to Key.ModuleNr do not update it.
        /// </summary>
        internal short ActModuleNr { get; private set; }

        internal Key Key { get; private set; }

        internal MixRecipe MixRecipe { get; private set; }

        /// <summary>
        /// Entries marked with DeleteMeFlag stay in this list until saving; the amount sums and the
        /// availability checks skip them.
        /// </summary>
        internal List<DedicatedArticle> DedicateArtTapPools { get; private set; }

        /// <summary>
        /// Fixed follow-up assignments of the key (the deposit articles added by AddFollowLoan);
        /// SaveFollowLoans replaces this list with freshly loaded entries.
        /// </summary>
        internal List<DedicatedArticle> DedicateArtFollowLoans { get; private set; }

        internal List<AdditionalValidArticle> AdditionalValidArticles { get; private set; }

        internal TapKey TapKey { get; private set; }

        internal RcdProductKey RcdProductKey { get; private set; }

        internal DedicatedArticle ScaleContainer { get; private set; }

        internal TiltingKey TiltingKey { get; private set; }

        /// <summary>
        /// Set only through the object initializer in ChangeType; it takes no part in Equals or
        /// GetHashCode.
        /// </summary>
        internal Key ReplacedKey { get; private set; }

        /// <summary>
        /// Every component field except ReplacedKey must match; the three lists are compared with
        /// Util.ListEquals, the other fields with Equals.
        /// </summary>
        public bool Equals(KeyComponentsAssembly other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            
            return ActModuleNr == other.ActModuleNr && 
                   Equals(Key, other.Key) && 
                   Equals(MixRecipe, other.MixRecipe) &&
                   Util.ListEquals(DedicateArtTapPools, other.DedicateArtTapPools) &&
                   Util.ListEquals(DedicateArtFollowLoans, other.DedicateArtFollowLoans) &&
                   Util.ListEquals(AdditionalValidArticles, other.AdditionalValidArticles) &&
                   Equals(TapKey, other.TapKey) &&
                   Equals(RcdProductKey, other.RcdProductKey) &&
                   Equals(ScaleContainer, other.ScaleContainer) &&
                   Equals(TiltingKey, other.TiltingKey);
        }

        public override bool Equals(object obj) => Equals(obj as KeyComponentsAssembly);

        /// <summary>
        /// Combines the same fields as Equals, with the lists folded by CombineList, so that
        /// bundles which compare equal also get the same hash.
        /// </summary>
        public override int GetHashCode() => HashCodeHelper.Combine(
            ActModuleNr,
            Key,
            MixRecipe,
            HashCodeHelper.CombineList(DedicateArtTapPools),
            HashCodeHelper.CombineList(DedicateArtFollowLoans),
            HashCodeHelper.CombineList(AdditionalValidArticles),
            TapKey,
            RcdProductKey,
            ScaleContainer,
            TiltingKey);

        /// <summary>
        /// Writes one line per field that differs and joins the lines with the newline of the
        /// environment; if nothing differs it returns "No differences". A differing MixRecipe or
        /// TapKey also adds lines with the full ToString output, to make the mismatch easier to
        /// see.
        /// </summary>
        public string GetDifferences(KeyComponentsAssembly other)
        {
            if (other == null)
                return "Other instance is null";
            
            var diffs = new List<string>();
            
            if (ActModuleNr != other.ActModuleNr)
                diffs.Add($"ActModuleNr: {ActModuleNr} != {other.ActModuleNr}");
            
            if (!Equals(Key, other.Key))
                diffs.Add($"Key: {Key} != {other.Key}");
            
            if (!Equals(MixRecipe, other.MixRecipe))
            {
                diffs.Add($"MixRecipe: {MixRecipe} != {other.MixRecipe}");
                diffs.Add(MixRecipe.ToString());
                diffs.Add(other.ToString());
            }
            
            CompareLists(DedicateArtTapPools, other.DedicateArtTapPools, "DedicateArtTapPools", diffs);
            CompareLists(DedicateArtFollowLoans, other.DedicateArtFollowLoans, "DedicateArtFollowLoans", diffs);
            CompareLists(AdditionalValidArticles, other.AdditionalValidArticles, "AdditionalValidArticles", diffs);
            if (!Equals(TapKey, other.TapKey))
            {
                diffs.Add($"TapKey: {TapKey} != {other.TapKey}");
                diffs.Add(TapKey.ToString());
                diffs.Add(other.TapKey.ToString());
            }
            if (!Equals(RcdProductKey, other.RcdProductKey))
                diffs.Add($"RcdProductKey: {RcdProductKey} != {other.RcdProductKey}");
            
            if (!Equals(ScaleContainer, other.ScaleContainer))
                diffs.Add($"ScaleContainer: {ScaleContainer} != {other.ScaleContainer}");
            
            if (!Equals(TiltingKey, other.TiltingKey))
                diffs.Add($"TiltingKey: {TiltingKey} != {other.TiltingKey}");

            return diffs.Count == 0 ? "No differences" : string.Join(Environment.NewLine, diffs);
        }

        /// <summary>
        /// Two references to the same list, including two nulls, add nothing. If only one side is
        /// null, the line shows the count of the other. Different counts give a single count line
        /// without checking the elements; equal counts are compared position by position, so [a, b]
        /// against [a, c] adds "name[1]: b != c".
        /// </summary>
        private void CompareLists<T>(IList<T> list1, IList<T> list2, string name, List<string> diffs)
        {
            if (ReferenceEquals(list1, list2))
                return;
            
            if (list1 == null && list2 != null)
            {
                diffs.Add($"{name}: null != List[{list2.Count}]");
                return;
            }
            
            if (list1 != null && list2 == null)
            {
                diffs.Add($"{name}: List[{list1.Count}] != null");
                return;
            }
            
            // Both lists are non-null from here on, since every null case has already returned.
            if (list1.Count != list2.Count)
            {
                diffs.Add($"{name}.Count: {list1.Count} != {list2.Count}");
                return;
            }

            for (int i = 0; i < list1.Count; i++)
            {
                if (!Equals(list1[i], list2[i]))
                    diffs.Add($"{name}[{i}]: {list1[i]} != {list2[i]}");
            }
        }

        /// <summary>
        /// Flattens the recipe into one list, in the order of its steps, with each step's sequences
        /// in the order that GetSequences returns them.
        /// </summary>
        internal List<MixSequence> GetMixSequences()
        {
            List<MixSequence> result = new List<MixSequence>();
            foreach (MixRecipeStep step in MixRecipe.GetSteps())
            {
                result.AddRange(step.GetSequences());
            }

            return result;
        }

        /// <summary>
        /// Returns a new list holding the same tap pool entry objects, including the ones marked
        /// for deletion, so changes to an entry still affect the bundle.
        /// </summary>
        internal List<DedicatedArticle> GetDedicatedArticle()
        {
            List<DedicatedArticle> assignments = new List<DedicatedArticle>();
            foreach (DedicatedArticle a in DedicateArtTapPools)
            {
                assignments.Add(a);
            }

            return assignments;
        }

        internal DrinkArticle GetScaleContainerArticle()
        {
            if (ScaleContainer != null)
            {
                return ScaleContainer.DrinkArticle;
            }

            return null;
        }

        /// <summary>
        /// An existing scale container only gets the new article; otherwise a new one is built for
        /// moduleNr, bound to Key, with one piece. moduleNr is used only in that second case.
        /// </summary>
        internal void SetScaleContainerArticle(short moduleNr, DrinkArticle drinkArticle)
        {
            if (ScaleContainer != null)
            {
                ScaleContainer.SetDrinkArticle(drinkArticle);
            }
            else
            {
                ScaleContainer = new DedicatedArticle(moduleNr);
                ScaleContainer.SetDrinkArticle(drinkArticle);
                ScaleContainer.SetKey(Key);
                ScaleContainer.Pieces = 1;
            }
        }

        /**
         * Creates Mixrecipe, DedicatedArticles (Followloans, Tappools, Container) and TapKey, GetMixSequenceeCtl
         */
        private void CreateAssemblyData()
        {
            // Only sequences of this module whose key equals Key are taken, and each one passes
            // through MixSequence.Clone before it forms the recipe, so edits work on these objects
            // until SaveMixSequence writes them.
            List<MixSequence> mixSequences = new List<MixSequence>();
            foreach (MixSequence ms in mixSequenceCtl.GetReservoir().GetSmartProducts(ActModuleNr))
            {
                if (ms.Key.Equals(Key))
                {
                    mixSequences.Add(MixSequence.Clone(ms));
                }
            }

            MixRecipe = new MixRecipe(mixSequences);

            // The follow loans and tap pools are rebound to this Key instance after loading, so
            // all entries point at the same Key object that the bundle edits and later inserts.
            SetFollowLoans(dedicatedArticleCtl.CloneList(dedicatedArticleCtl.GetFollowLoans(Key)));
            DedicateArtTapPools = new List<DedicatedArticle>();
            foreach (DedicatedArticle da in dedicatedArticleCtl.GetTapPools(Key))
            {
                DedicateArtTapPools.Add(DedicatedArticle.Clone(da));
            }

            SetKey(DedicateArtTapPools, Key);

            // The stored tap key is looked up by database key; if the result of the clone is null,
            // CreateNewTapKey builds one with a start key and default start/stop behaviour.
            TapKey = TapKey.Clone(tapKeyCtl.GetReservoir().GetSmartProduct(Key.DBKey, false));
            if (TapKey == null)
            {
                TapKey = CreateNewTapKey();
            }
            else
            {
                TapKey.SetKey(Key);
            }


            // Only a POURER key gets an RcdProductKey and only a CONTAINER key gets a scale
            // container; for other types both stay null, and Validate, SaveRcd and
            // GetScaleContainerArticle depend on that null.
            if (Key.Type == KeyTypeEnum.POURER)
            {
                RcdProductKey = rcdArticleCtl.CreateRcdProductKey(Key);
            }
            else
            {
                RcdProductKey = null;
            }

            if (Key.Type == KeyTypeEnum.CONTAINER)
                ScaleContainer = dedicatedArticleCtl.GetScaleContainer(Key);
            else ScaleContainer = null;

            // The list object from Init is kept and refilled; entries without a key are left out.
            AdditionalValidArticles.Clear();
            foreach (AdditionalValidArticle add in DataLoaderFactory.Instance.GetDataLoader().GetAdditionalValidArticleCtl().GetAdditionalValidArticles(Key))
            {
                if (add.Key != null)
                {
                    AdditionalValidArticles.Add(AdditionalValidArticle.Clone(add));
                }
            }

            // The tilting key is loaded only when the data loader provides a tilting controller;
            // otherwise the property keeps its value, which is null for a bundle built by the
            // constructor.
            if (DataLoaderFactory.Instance.GetDataLoader().GetTiltingKeyCtl() != null)
            {
                TiltingKey = TiltingKey.Clone(DataLoaderFactory.Instance.GetDataLoader().GetTiltingKeyCtl().GetTiltingKey(Key));
            }
        }

        /// <summary>
        /// Replaces the recipe contents through ResetData while keeping the same MixRecipe object.
        /// </summary>
        internal void SetNewMixSequencesData(List<MixSequence> mixSequences)
        {
            MixRecipe.ResetData(mixSequences);
        }

        /// <summary>
        /// Used both when loading and after saving, so the follow-up entries are always bound to
        /// the current Key.
        /// </summary>
        private void SetFollowLoans(List<DedicatedArticle> dedicatedArticles)
        {
            DedicateArtFollowLoans = dedicatedArticles;
            SetKey(DedicateArtFollowLoans, Key);
        }

        /**
         * Hier wird die bereits bestehende Taste auf einen anderen Can gesetzt(umziehen).
         * Der Startkey ist dann nicht mehr aktuell und es werden deswegen die Buttons für Start/Stop
         * nochmals initialize. Die Datensätze in der DB werden dabei aber nicht verändert.
         * Auch können KeysOnly dann auf CanNode null gesetzt werden, wenn bei umziehen eine BusId ausgewählt wurde.
         */
        internal void SetCanNode(CanNode canNode)
        {
            // The sequence number argument is int.MinValue; the start key is then searched again
            // on the bus of the new node.
            Key.SetCanNode(canNode, int.MinValue);
            SetStartKey(TapKey, canNode);
        }
        /// <summary>
        /// Returns false for a null node, with the key left unchanged. The node is set before the
        /// same-Id check, so moving to the node the key already has also returns false but leaves
        /// the key on that node. Only a real move resets SequenceNumber to int.MinValue, lets
        /// InitializerKey forecast a new one and looks up the start key for the new bus.
        /// </summary>
        internal bool MoveToCanNode(CanNode canNode)
        {
            if (canNode == null) return false;

            CanNode oldCanNode = Key.CanNode;
            Key.SetCanNode(canNode, int.MinValue);
            if (oldCanNode != null && oldCanNode.Id == canNode.Id) return false;

            // keyboardNr wird im Key-init gesetzt
            Key.SequenceNumber = int.MinValue;
            // es muss die Nummer geholt werden, die intern für den Keyboard gerechnet wird
            new InitializerKey().ForecastSequenceNr(Key);
            SetStartKey(TapKey, canNode);

            return true;
        }
        /// <summary>
        /// Sets the TapKey property before the other calls, because SetStartStopBehaviour and
        /// GetStartKey inside PresetStartStopBehaviour read it; the start key must be set first,
        /// since the behaviour depends on it.
        /// </summary>
        private TapKey CreateNewTapKey()
        {
            TapKey = new TapKey(Key.ModuleNr);
            TapKey.SetKey(Key);
            SetStartKey(TapKey, Key.CanNode);
            PresetStartStopBehaviour();
            return TapKey;
        }

        /// <summary>
        /// A missing node, or a BusId of int.MinValue or -1, means there is no bus, and the start
        /// key is cleared. Otherwise the START key of this module on the same bus whose sequence
        /// number equals the configured start key sequence is taken; if none matches, Find returns
        /// null and the start key is cleared as well.
        /// </summary>
        private void SetStartKey (TapKey tapKey, CanNode startNode)
        {
            if (startNode == null || startNode.BusId == int.MinValue || startNode.BusId == -1) 
                tapKey.SetStartKey(null);
            else
            {
                tapKey.SetStartKey(keyCtl.GetReservoir().GetSmartProducts(ActModuleNr).Find(
                    x => x.GetBusId() == startNode.BusId && 
                    x.Type == KeyTypeEnum.START && 
                    x.SequenceNumber == DataLoaderFactory.Instance.TaltanorBasicSettings.StartKeySequnce));
            }
            
            
        }

        /// <summary>
        /// Sets the given key directly, without the bus lookup of the private overload.
        /// </summary>
        internal void SetStartKey(Key key)
        {
            TapKey.SetStartKey(key);
        }

        internal Key GetStartKey()
        {
            return TapKey.StartKey;
        }

        internal TapKey GetTapKey()
        {
            return TapKey;
        }

        /// <summary>
        /// Chooses the default from the key type and whether a start key exists. A TAP key on a
        /// circuit board always gets START_INSTANTLY_STOP_PAUSE; other TAP, TAPPOOL and CONTAINER
        /// keys get INTERNAL without a start key and EXTERNAL with one; a MODULE key without a
        /// start key gets START_INSTANDLY_STOP_ABORT. Any other type keeps its current behaviour.
        /// </summary>
        private void PresetStartStopBehaviour()
        {
            if (Key.Type == KeyTypeEnum.TAP)
            {
                if (Key.CanNode != null && Key.CanNode.IsCircuitBoard())
                {
                    SetStartStopBehaviour(StartStopBehaviourEnum.START_INSTANTLY_STOP_PAUSE);
                }
                else if (GetStartKey() == null)
                {
                    SetStartStopBehaviour(StartStopBehaviourEnum.INTERNAL);
                }
                else
                {
                    SetStartStopBehaviour(StartStopBehaviourEnum.EXTERNAL);
                }
            }
            else if (Key.Type == KeyTypeEnum.TAPPOOL)
            {
                if (GetStartKey() == null)
                {
                    SetStartStopBehaviour(StartStopBehaviourEnum.INTERNAL);
                }
                else
                {
                    SetStartStopBehaviour(StartStopBehaviourEnum.EXTERNAL);
                }
            }
            else if (Key.Type == KeyTypeEnum.MODULE)
            {
                if (GetStartKey() == null)
                {
                    SetStartStopBehaviour(StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT);
                }
                else
                {
                    SetStartStopBehaviour(StartStopBehaviourEnum.EXTERNAL);
                }
            }
            else if (Key.Type == KeyTypeEnum.CONTAINER)
            {
                if (GetStartKey() == null)
                {
                    SetStartStopBehaviour(StartStopBehaviourEnum.INTERNAL);
                }
                else
                {
                    SetStartStopBehaviour(StartStopBehaviourEnum.EXTERNAL);
                }
            }
        }

        /// <summary>
        /// Checks the stored behaviour against the values allowed for the type. A TAP key on a
        /// circuit board allows two values, a TAP key without a start key four and one with a start
        /// key three; TAPPOOL and CONTAINER allow only the value the preset would choose. MODULE
        /// and all other types always pass.
        /// </summary>
        internal bool IsValidStartStop()
        {
            StartStopBehaviourEnum b = GetTapKey().StartStopBehaviour;
            if (Key.Type == KeyTypeEnum.TAP)
            {
                if (Key.CanNode != null && Key.CanNode.IsCircuitBoard())
                {
                    return b == StartStopBehaviourEnum.START_INSTANTLY_STOP_PAUSE || b == StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT;
                }
                else if (GetStartKey() == null)
                {
                    return b == StartStopBehaviourEnum.INTERNAL || b == StartStopBehaviourEnum.START_INSTANTLY_STOP_PAUSE || b == StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT || b == StartStopBehaviourEnum.START_INSTANTLY_WITH_INFO;
                }
                else
                {
                    return b == StartStopBehaviourEnum.EXTERNAL || b == StartStopBehaviourEnum.START_INSTANTLY_STOP_PAUSE || b == StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT;
                }
            }
            else if (Key.Type == KeyTypeEnum.TAPPOOL || Key.Type == KeyTypeEnum.CONTAINER)
            {
                if (GetStartKey() == null)
                {
                    return b == StartStopBehaviourEnum.INTERNAL;
                }
                else
                {
                    return b == StartStopBehaviourEnum.EXTERNAL;
                }
            }
            //Module
            return true;
        }

        /**
         * Wenn neuer BusId für KeyboardModul-Taste gewählt wird, kann der umgezogene Key nicht nur auf den
         * Keyboard umgezogen sein sondern könnte auf ein anderes Modul stecken.
         * 
         * Vorsichtsmaßnahme
         *  - Neuer Keyboard aber alte Key.Id vorhanden (evtl. durch Druck auf "umziehen" in der Produktansicht)
         *  - alter Keyboard und neuer Keyboard ungleich
         */
        internal bool IsModuleChanged(Key actKey, int newBusId)
        {
            // A null key counts as changed. A key that is not found in the database counts as
            // unchanged; otherwise the bus stored in the database is compared with the new bus.
            if (actKey == null)
            {
                return true;
            }
            Key keyFromDB = keyCtl.GetKey(actKey.DBKey);
            if (keyFromDB != null && (keyFromDB.GetBusId() != newBusId))
            {
                return true;
            }

            return false;
        }

        internal StartStopBehaviourEnum GetStartStopBehaviour()
        {
            return TapKey.StartStopBehaviour;
        }

        /// <summary>
        /// An unsaved key (Id int.MinValue) is always reset to the preset, which overwrites any
        /// value chosen before; a saved key is reset only when validateData is set and its
        /// behaviour fails IsValidStartStop.
        /// </summary>
        internal StartStopBehaviourEnum GetStartStopBehaviour(bool validateData)
        {
            if (Key.Id == int.MinValue)
            {
                PresetStartStopBehaviour();
            }
            else
            {
                if (validateData && !IsValidStartStop())
                {
                    PresetStartStopBehaviour();
                }
            }

            return TapKey.StartStopBehaviour;
        }

        /// <summary>
        /// Creates the tilting key on first use, bound to Key and its module, and then only swaps
        /// the station.
        /// </summary>
        internal void SetTiltingStation(TiltingStation tiltingStation)
        {
            if(TiltingKey == null)
            {
                TiltingKey = new TiltingKey(Key.ModuleNr, Key);
            }
            TiltingKey.TiltingStation = tiltingStation;
        }

        internal void SetStartStopBehaviour(StartStopBehaviourEnum startStopBehaviourEnum)
        {
            TapKey.StartStopBehaviour = startStopBehaviourEnum;
        }

        internal bool UsesArticleImage()
        {
            return keyCtl.UsesArticleImage(Key);
        }

        /// <summary>
        /// In new-entry mode the sequence number must not exceed the maximum and must be free
        /// within the scope given by MuxKey; a key found there that is the replaced key does not
        /// count. When editing, a move to another bus is checked for a key of the same type at the
        /// same sequence on the new bus.
        /// </summary>
        internal TaltanorMessageContainer Validate(bool newEntryMode)
        {
            TaltanorMessageContainer mc = new TaltanorMessageContainer("Product Key");
            // Stays false for a new key that replaces a key on the same module and bus, since it
            // takes over an existing position; otherwise new keys, and edited keys moved to
            // another bus, get the CAN node check below.
            bool foundSequenceConflict = newEntryMode && !ReplacesKeyOnSameDisplay();
            if (newEntryMode)
            {
                if (Key.SequenceNumber > keyCtl.GetMaxSequence(Key))
                {
                    mc.Add(MessageType.ERROR, Ausgabetexte.KeySequence + " " + Ausgabetexte.MaxCreditSizeReached);
                }

                bool moreThenOneValue = false;
                Key keyLoadedFromSequence = keyCtl.GetKey(
                    Key.ModuleNr,
                    Key.GetBusId(),
                    Key.SequenceNumber,
                    MuxKey.GetSequenceScope(Key.Type),
                    ref moreThenOneValue);
                if (moreThenOneValue)
                {
                    mc.Add(MessageType.ERROR, "Interner Fehler: Unter dieser Sequencenummer gibt es bereits mehrere Tasten!");
                    // Several keys at one sequence number end validation right away, so none of
                    // the later validators add messages.
                    return mc;
                }

                if (keyLoadedFromSequence != null && !IsReplacedKey(keyLoadedFromSequence))
                {
                    mc.Add(MessageType.ERROR, Ausgabetexte.KeySequence + " " + Ausgabetexte.AlreadyUsed);
                    // A taken sequence number also ends validation early, with only the messages
                    // collected so far.
                    return mc;
                }
            }
            else
            {
                Key key = keyCtl.GetKey(Key.DBKey);
                if (IsModuleChanged(key, Key.GetBusId()))
                {
                    foundSequenceConflict = true;
                    var arrayOfKeysTypes = new KeyTypeEnum[] { Key.Type };
                    bool moreThenOneValue = false;
                    if (keyCtl.GetKey(Key.ModuleNr, Key.GetBusId(), Key.SequenceNumber, arrayOfKeysTypes, ref moreThenOneValue) != null)
                    {
                        mc.Add(MessageType.ERROR, Ausgabetexte.Error_Data);
                    }
                }
            }

            if (foundSequenceConflict && Key.CanNode != null)
            {
                MaxCanKeyValidator maxCanKeyValidator = new MaxCanKeyValidator();
                mc.Messages.AddRange(maxCanKeyValidator.Validate(Key.CanNode).Messages);
            }

            // Tap pool and follow-up entries go to KeyValidator together, including entries marked
            // for deletion.
            List<DedicatedArticle> dedicatedArticles = new List<DedicatedArticle>();
            dedicatedArticles.AddRange(DedicateArtTapPools);
            dedicatedArticles.AddRange(DedicateArtFollowLoans);
            new KeyValidator().Validate(Key, mc, MixRecipe.GetFlatMixSequence(), dedicatedArticles, GetScaleContainerArticle(), GetTapKey());

            // A container key whose scale container has no article is reported as a data error, in
            // addition to the KeyValidator messages.
            if (Key.Type == KeyTypeEnum.CONTAINER && ScaleContainer != null && ScaleContainer.DrinkArticle == null)
            {
                mc.Add(MessageType.ERROR, Ausgabetexte.Error_Data);
            }
            
            if (RcdProductKey != null)
                new RcdProductKeyValidater().Validate(RcdProductKey);
            
            if (TiltingKey != null)
                new TiltingKeyValidator().Validate(TiltingKey, MixRecipe, mc);

            return mc;
        }


        /// <summary>
        /// Speichern des geänderten Produktschlüssels
        /// </summary>
        internal bool SaveData()
        {
            // Setze die Farbe zurück, wenn keine abgebildet werden kann, die Taste
            // aber eine definiert hatte
            keyCtl.ResetColorSchemeIfImagePage(Key);
            Key.ResetDebitPermanentIfUnsupported();

            // The key is written before its dependent records. After an insert both article lists
            // are bound to Key again, so they carry whatever the insert stored on it. The return
            // value reports only the insert or update of the key; the later save steps do not
            // change it.
            bool result;
            if (Key.Id == int.MinValue)
            {
                result = keyCtl.Insert(Key);
                SetKey(DedicateArtTapPools, Key);
                SetKey(DedicateArtFollowLoans, Key);
            }
            else
            {
                result = keyCtl.Update(Key, Key.DBKey);
            }

            // For key types that are not Adon types, the tap key is saved, the key is read back by
            // database key, and the controller's tap key for it is bound to that fresh instance.
            if (!keyCtl.IsAdonType(Key))
            {
                TapKey.SetKey(Key);
                tapKeyCtl.Alter(TapKey);
                Key key = keyCtl.GetKey(TapKey.Key.DBKey);
                tapKeyCtl.GetTapKey(key).SetKey(key);
            }

            // These steps run in a fixed order on every save; each one decides for itself whether
            // it has anything to write.
            SaveScaleContainer();
            SaveDataTapPool();
            SaveMixSequence();
            SaveDrinkArticle();
            SaveFollowLoans();
            SaveAdditionalArticles();
            SaveRcd();
            SaveTiltingKey();

            return result;
        }

        /// <summary>
        /// Starts from the stored scale container, or from a new one if there is none, and applies
        /// the current article, the amount of the key and one piece. Returns null for any type
        /// other than CONTAINER.
        /// </summary>
        private DedicatedArticle GetSelectedScaleContainer()
        {
            if (Key.Type == KeyTypeEnum.CONTAINER)
            {
                DedicatedArticle result = DedicatedArticle.Clone(dedicatedArticleCtl.GetScaleContainer(Key));
                if (result == null)
                {
                    result = new DedicatedArticle(Key.ModuleNr);
                }
                result.SetDrinkArticle(GetScaleContainerArticle());
                result.Amount = Key.Amount;
                result.SetKey(Key);
                result.Pieces = 1;
                return result;
            }
            return null;
        }

        private void SaveTiltingKey()
        {
            if (TiltingKey != null)
            {
                TiltingKeyCtl tiltingKeyCtl = DataLoaderFactory.Instance.GetDataLoader().GetTiltingKeyCtl();
                TiltingStationCtl tamperCtl = DataLoaderFactory.Instance.GetDataLoader().GetTiltingStationCtl();
                tiltingKeyCtl.Alter(TiltingKey);
                tamperCtl.Alter(TiltingKey.TiltingStation);
            }
        }

        /// <summary>
        /// For containers the ScaleContainer property is replaced by the rebuilt object before it
        /// is written.
        /// </summary>
        private void SaveScaleContainer()
        {
            if (Key.Type == KeyTypeEnum.CONTAINER)
            {
                ScaleContainer = GetSelectedScaleContainer();
                dedicatedArticleCtl.Alter(ScaleContainer, ScaleContainer.DBKey);
            }
        }

        /// <summary>
        /// Sorting by DeleteMeFlag in descending order puts true before false, so entries marked
        /// for deletion are passed to Alter before the active ones.
        /// </summary>
        private void SaveDataTapPool()
        {
            foreach (DedicatedArticle d in DedicateArtTapPools.OrderByDescending(x => x.DeleteMeFlag))
            {
                dedicatedArticleCtl.Alter(d);
            }
        }

        /// <summary>
        /// The default amount is written only when the article has none (zero). The value from
        /// GetAmount goes to the article held by the key and to its reservoir instance, and only
        /// the reservoir instance is sent to Update. For example, a TAPPOOL key with active pool
        /// entries of 200 and 100 stores 300.
        /// </summary>
        private void SaveDrinkArticle()
        {

            if (Key.DrinkArticle != null && Key.DrinkArticle.DefaultAmount == 0)
            {
                // Gespeichert wird immer die Zutatmenge des ersten pfand- und gutscheinfreien Mischfolge-Schritts, in
                // anderen Fällen die Gesamtmenge.
                Key.DrinkArticle.DefaultAmount = GetAmount();

                DrinkArticle da = drinkArticleCtl.GetReservoir().GetSmartProduct(Key.DrinkArticle.DBKey, true);
                da.DefaultAmount = GetAmount();
                drinkArticleCtl.Update(da, da.DBKey);
            }

            if (Key.DrinkArticle != null)
            {
                drinkArticleCtl.UpdateArticleTypeAndUse(ActModuleNr, Key.DrinkArticle);
            }
        }

        /// <summary>
        /// A marked entry that has a RowID is deleted; any other entry is written with Alter only
        /// when both its drink article and its key have an Id.
        /// </summary>
        private void SaveAdditionalArticles()
        {
            AdditionalValidArticleCtl additionalValidArticleCtl = DataLoaderFactory.Instance.GetDataLoader().GetAdditionalValidArticleCtl();
            foreach (AdditionalValidArticle article in AdditionalValidArticles)
            {
                if (article.DeleteMeFlag && article.RowID != int.MinValue)
                {
                    additionalValidArticleCtl.Delete(article, null);
                }
                else if (article.DrinkArticle.Id != int.MinValue && article.Key.Id != int.MinValue)
                {
                    additionalValidArticleCtl.Alter(article);
                }
            }
        }

        /// <summary>
        /// Entries marked for deletion are left out; the order of the list is kept.
        /// </summary>
        internal List<DrinkArticle> GetFollowLoanDrinkArticles()
        {
            return DedicateArtFollowLoans.Where(x => !x.DeleteMeFlag)
                            .Select(x => x.DrinkArticle)
                            .ToList();
        }

        /// <summary>
        /// Fügt einem Key ein Pfand hinzu.
        /// 
        /// Falls der Artikel bereits einer Follow-Up-Assignment existiert,
        /// dann wird dieser nicht hinzugefügt.
        /// 
        /// wird in den Follow-Up-Art-Assignemnts gesucht. Diese werden zu
        /// schlüsseln fest zugewiesen.
        /// </summary>
        /// <param name="drinkArticle">drinkArticle Der Artikel, der hinzugefügt werden soll.</param>
        /// <returns>true, wenn der Artikel noch in keinem der Follow-Up vorhanden ist
        /// und somit hinzugefügt wurde.</returns>
        internal bool AddFollowLoan(DrinkArticle drinkArticle)
        {
            // A null article adds nothing and returns false.
            if (drinkArticle == null)
            {
                return false;
            }

            DedicatedArticle da = new DedicatedArticle(ActModuleNr);
            da.SetDrinkArticle(drinkArticle);
            da.SetKey(Key);
            da.Amount = 0;
            da.Pieces = 1;

            // A duplicate is an active entry with the same key Id and article Id; an entry marked
            // for deletion does not block, so an article that was removed can be added again as a
            // new entry.
            if (DedicateArtFollowLoans.Exists(x =>
                x.Key.Id == da.Key.Id &&
                x.DrinkArticle.Id == da.DrinkArticle.Id &&
                !x.DeleteMeFlag))
            {
                return false;
            }


            DedicateArtFollowLoans.Add(da);
            return true;
        }

        /// <summary>
        /// Every entry, old or new, is deleted first, and only the entries not marked for deletion
        /// are inserted again; afterwards the list is reloaded from the controller and rebound to
        /// Key, so the marked entries disappear from the bundle.
        /// </summary>
        internal void SaveFollowLoans()
        {
            // delete old assignments
            foreach (DedicatedArticle da in DedicateArtFollowLoans)
            {
                dedicatedArticleCtl.Delete(da, null);
            }

            // save "new" assignments
            foreach (DedicatedArticle da in DedicateArtFollowLoans)
            {
                if (da.DeleteMeFlag) continue;
                dedicatedArticleCtl.Insert(da);
            }

            SetFollowLoans(dedicatedArticleCtl.CloneList(dedicatedArticleCtl.GetFollowLoans(Key)));
        }

        private void SaveRcd()
        {
            // Only a POURER key with a portioning article is handled, and only an existing
            // dedicated article for that key and article is updated; if none exists, nothing is
            // written. Its amount is set to the portioning time.
            if (RcdProductKey != null && Key.Type == KeyTypeEnum.POURER)
            {
                if (RcdProductKey.GetPortioningArticle() == null)
                    return;
                RcdArticle portioningDa = rcdArticleCtl.CreateRcdArticle(ActModuleNr, RcdProductKey.GetPortioningArticle().DBKey);
                DedicatedArticle da = dedicatedArticleCtl.GetDedicatedArticle(RcdProductKey.Key, portioningDa.DrinkArticle);

                if (da != null)
                {
                    da.Amount = RcdProductKey.GetPortioningTime();
                    da.SetDrinkArticle(RcdProductKey.GetPortioningArticle());
                    da.Pieces = 1;
                    dedicatedArticleCtl.Update(da, da.DBKey);
                }
            }
        }

        private void SaveMixSequence()
        {
            // After CleanUp the sequences are renumbered when any number is negative or appears
            // twice: numbers 1, 1, 2 give two distinct values for three sequences, so they are
            // renumbered.
            this.MixRecipe.CleanUp();
            List<MixSequence> msAoL = MixRecipe.GetSequencesInStepOrder();

            // Falls negative oder doppelte Seq-Nr. existiert, dann renummerieren
            if (msAoL.Any(x => x.SequenceNumber < 0) ||
                msAoL.Select(x => x.SequenceNumber).Distinct().Count() != msAoL.Count)
            {
                MixRecipe.RenumberSequences(msAoL);
            }

            // All stored sequences of this key in the module are deleted before the recipe is
            // inserted again, so sequences removed in the editor do not remain in the database.
            List<MixSequence> msDB = mixSequenceCtl.CloneList(mixSequenceCtl.GetReservoir().GetSmartProducts(ActModuleNr).Where(x => Key.DBKey.Equals(x.Key.DBKey)).ToList());

            foreach (MixSequence toDelete in msDB)
            {
                mixSequenceCtl.Delete(toDelete, null);
            }

            // Each step inserts its main product, then its admixtures, then the add-ons of the
            // main product and finally its pause, so the insert order follows the step order.
            foreach (MixRecipeStep step in MixRecipe.GetSteps())
            {
                if (step.GetMainProduct() != null)
                {
                    MixSequence seq = step.GetMainProduct();
                    mixSequenceCtl.FixDomainTapLayout(seq);
                    // Before the insert, the key and tap layout of each sequence are replaced by
                    // the reservoir instances with the same database key; for the main product
                    // FixDomainTapLayout runs before that replacement.
                    seq.SetKey(keyCtl.GetReservoir().GetSmartProduct(Key.DBKey, true));
                    seq.SetTapLayout(tapLayoutCtl.GetReservoir().GetSmartProduct(seq.TapLayout.DBKey, true));
                    mixSequenceCtl.Insert(seq);
                }

                if (step.GetAdmixture() != null)
                {
                    foreach (MixSequence seq in step.GetAdmixture())
                    {
                        seq.SetKey(keyCtl.GetReservoir().GetSmartProduct(Key.DBKey, true));
                        mixSequenceCtl.Insert(seq);
                    }
                }

                foreach (MixSequence seq in step.GetMainProductAdons())
                {
                    seq.SetKey(keyCtl.GetReservoir().GetSmartProduct(Key.DBKey, true));
                    seq.SetTapLayout(tapLayoutCtl.GetReservoir().GetSmartProduct(seq.TapLayout.DBKey, true));
                    mixSequenceCtl.Insert(seq);
                }

                if (step.GetPause() != null)
                {
                    MixSequence seq = step.GetPause();
                    seq.SetKey(keyCtl.GetReservoir().GetSmartProduct(Key.DBKey, true));
                    mixSequenceCtl.Insert(seq);
                }
            }

            // Finally the controller receives the tap layout reservoir.
            mixSequenceCtl.SetTapLayout(tapLayoutCtl.GetReservoir());
        }

        internal TaltanorMessageContainer GetRecipieMessage()
        {
            return MixRecipeMessage;
        }
        internal void AddMixSequence(Key key, TapLayout tapLayout, int stepAmount, bool addMixtureAsMain)
        {
            // The new sequence is created by the recipe and added with the step amount; any
            // messages from adding it collect in MixRecipeMessage.
            MixSequence ms = MixRecipe.CrtNewMixSequence(key, tapLayout, stepAmount, addMixtureAsMain);

            MixRecipe.Add(ms, stepAmount, true, MixRecipeMessage);
        }

        internal bool ConvertPoolKeyToTapKey(TapLayout manualTapLine, int amountMl)
        {
            // Only a TAPPOOL key with a manual line of type MIX_MAIN_TAP_INGREDIENT can be
            // converted; anything else is logged and returns false with the bundle unchanged.
            if (Key.Type != KeyTypeEnum.TAPPOOL || manualTapLine?.Type != TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "#5663: Pooltaste kann nicht umgebaut werden: ", Key);
                return false;
            }

            // The type changes first, so GetAmount and the preset below already take the TAP
            // paths; every tap pool entry is marked for deletion, the manual line becomes the main
            // sequence, and the key amount is taken from the recipe.
            Key.Type = KeyTypeEnum.TAP;

            foreach (DedicatedArticle da in DedicateArtTapPools)
            {
                da.DeleteMeFlag = true;
            }

            AddMixSequence(Key, manualTapLine, amountMl, false);
            Key.Amount = GetAmount();
            PresetStartStopBehaviour();
            return true;
        }

        private void SetKey(List<DedicatedArticle> dedicatedArticles, Key key)
        {
            foreach (DedicatedArticle da in dedicatedArticles)
            {
                da.SetKey(key);
            }
        }

        /// <summary>
        /// TAP keys take the recipe total. TAPPOOL and MODULE keys add up the entries not marked
        /// for deletion whose article type is TAP_POOL: entries of 200 (TAP_POOL), 100 (TAP_POOL,
        /// marked) and 50 (other type) give 200. All other types return Key.Amount.
        /// </summary>
        public int GetAmount()
        {
            if (Key.Type == KeyTypeEnum.TAP)
            {
                return MixRecipe.GetAmount();
            }
            else if (Key.Type == KeyTypeEnum.TAPPOOL || Key.Type == KeyTypeEnum.MODULE)
            {
                int ret = 0;

                DedicateArtTapPools.Where(de => de.DrinkArticle != null &&
                (de.DrinkArticle.Type == DrinkArticleTypeEnum.TAP_POOL) && !de.DeleteMeFlag).ToList().ForEach(d => ret += d.Amount);

                return ret;
            }

            return Key.Amount;
        }

        /// <summary>
        /// The result never goes below zero: a forecast of 500 and an amount of 300 give 200, while
        /// an amount of 600 gives 0.
        /// </summary>
        internal int GetRemainingForecastAmount()
        {
            return Math.Max(GetForecastAmountFromArticleName() - GetAmount(), 0);
        }

        private int GetForecastAmountFromArticleName()
        {
            // A missing article or name gives a forecast of 0; otherwise the lowercased name is
            // passed to GuessQuantityFromCharacters.
            if (Key.DrinkArticle == null || Key.DrinkArticle.Name == null)
            {
                return 0;
            }
            var guess = new GuessQuantityFromCharacters();
            return guess.GetQuantity(Key.DrinkArticle.Name.ToLower());
        }

        /// <summary>
        /// Distributes the amount according to the type, then sets Key.Amount from GetAmount, so
        /// for TAP, TAPPOOL and MODULE keys it holds the total after rounding, not the requested
        /// value.
        /// </summary>
        public void SetAmount(int amount)
        {
            if (Key.Type == KeyTypeEnum.TAP)
            {
                MixRecipe.RedistributeAmount(amount);
            }
            else if (Key.Type == KeyTypeEnum.TAPPOOL || Key.Type == KeyTypeEnum.MODULE)
            {
                RedistributeAmountDedicated(amount);
            }
            else
            {
                Key.Amount = amount;
            }

            Key.Amount = GetAmount();
        }

        /// <summary>
        /// Scales each entry that has an article by newAmount divided by the old total; with
        /// entries 200 and 100 and a new amount of 450, they become 300 and 150. Convert.ToInt32
        /// rounds to the nearest integer, with ties to even. An old total of zero leaves every
        /// entry unchanged.
        /// </summary>
        internal void RedistributeAmountDedicated(int newAmount)
        {
            int oldAmount = GetAmount();
            if (oldAmount == 0)
            {
                return;
            }
            foreach (DedicatedArticle da in DedicateArtTapPools)
            {
                if (da.DrinkArticle != null)
                {
                    da.Amount = Convert.ToInt32(Convert.ToDouble(newAmount) * Convert.ToDouble(da.Amount) / Convert.ToDouble(oldAmount));
                }
            }
        }

        /// <summary>
        /// A pool without an article is ignored; the new entry uses the module of the pool, is
        /// bound to Key and has one piece.
        /// </summary>
        internal void AddTapPool(TapPool tapPool, int amount)
        {
            if (tapPool.DrinkArticle != null)
            {
                DedicatedArticle da = new DedicatedArticle(tapPool.ModuleNr);
                da.SetDrinkArticle(tapPool.DrinkArticle);
                da.SetKey(Key);
                da.Amount = amount;
                da.Pieces = 1;
                DedicateArtTapPools.Add(da);
            }
        }

        /// <summary>
        /// A pool counts as used when an active entry has an article with the same Id; a null pool,
        /// or a pool without an article, is never used.
        /// </summary>
        internal bool UsesTapPool(TapPool tapPool)
        {
            return tapPool?.DrinkArticle != null && DedicateArtTapPools.Any(x => !x.DeleteMeFlag && (x.DrinkArticle != null && x.DrinkArticle.Id == tapPool.DrinkArticle.Id));
        }

        /// <summary>
        /// With allLocks set, every pool of the module is considered; otherwise only the pools for
        /// the current lock. Pools without an article, or already used by this key, are left out.
        /// </summary>
        internal List<TapPool> GetAvailableTapPools(
            bool allLocks = false)
        {
            List<TapPool> availableTapPool = (
                allLocks ? 
                tapPoolCtl.GetReservoir().GetSmartProducts(ActModuleNr) : 
                tapPoolCtl.GetTapPools(GetActLock()))
                .Where(x => x.DrinkArticle != null && !UsesTapPool(x))
                .ToList();

            return availableTapPool;
        }

        /// <summary>
        /// The lock is built from the module and the bus of the key.
        /// </summary>
        internal LockDisplayLock GetActLock()
        {
            return DataLoaderFactory.Instance.GetDataLoader().GetLockDisplayLockCtl().CreateLockDisplayLock(ActModuleNr, Key.GetBusId());
        }

        internal void SetSequenceNumber(int sequenceNumber)
        {
            Key.SequenceNumber = sequenceNumber;
        }

        /// <summary>
        /// Builds a new bundle for a key of the new type at the same sequence and CAN node, with
        /// default settings and the drink article of the old key. A saved old key becomes
        /// ReplacedKey; for an unsaved one the current ReplacedKey is passed on, so after saved A
        /// changes to B and then to C, C still replaces A.
        /// </summary>
        internal KeyComponentsAssembly ChangeType(KeyTypeEnum keyTypeEnum)
        {
            // Erstelle die neue Taste (Df, PA, TP etc.)
            Key newKey = keyCtl.CreateNewKey(Key.SequenceNumber, Key.CanNode, keyTypeEnum);
            // Hol die Defaulteinstellungen dafür
            InitDataManager.Instance.InitKey(newKey, -1);

            // Setze die LFD.Nr. wenn ein Wert in dieser vorhanden ist
            if (Key.SequenceNumber != int.MinValue && Key.SequenceNumber != -1)
            {
                newKey.SequenceNumber = Key.SequenceNumber;
            }

            newKey.SetDrinkArticle(Key.DrinkArticle);

            // In einer noch nicht gespeicherten Taste merken wir uns den alten Type.
            return new KeyComponentsAssembly(newKey)
            {
                ReplacedKey = Key.Id != int.MinValue ? Key : ReplacedKey
            };
        }

        internal bool IsReplacedKey(Key key)
        {
            // Keys are matched by database key, not by reference; a null key or no replaced key
            // gives false.
            return ReplacedKey != null && key != null && key.DBKey.Equals(ReplacedKey.DBKey);
        }

        private bool ReplacesKeyOnSameDisplay()
        {
            // True only when the replaced key sits on the same module and bus, which is the case
            // in which Validate skips the CAN node check for new keys.
            return ReplacedKey != null
                && ReplacedKey.ModuleNr == Key.ModuleNr
                && ReplacedKey.GetBusId() == Key.GetBusId();
        }

        /// <summary>
        /// Speichert die neue Taste und löscht danach die unter <see cref="ReplacedKey"/> gemerkte
        /// alte Taste des ursprünglichen Produkts.
        /// </summary>
        internal KeyReplaceOutcome ReplaceKey()
        {
            // Only an unsaved key may replace, and the replaced key must have a database key. The
            // new key is saved first and the old one deleted only after that; a failed save
            // deletes nothing, while a failed delete leaves both keys stored and tells the user
            // so.
            if (Key.Id != int.MinValue)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "ReplaceKey: Der Ersatz muss eine noch ungespeicherte Taste sein.", Key);
                return KeyReplaceOutcome.SAVE_FAILED;
            }

            if (ReplacedKey == null || ReplacedKey.DBKeyIsEmpty())
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "ReplaceKey: Dieser Zusammenbau ersetzt keine gespeicherte Taste.", Key);
                return KeyReplaceOutcome.SAVE_FAILED;
            }

            if (!SaveData())
            {
                return KeyReplaceOutcome.SAVE_FAILED;
            }

            if (!keyCtl.Delete(ReplacedKey, null))
            {
                LogWriter.Instance.LogUserNotification(MessageType.ERROR, "Typwechsel: Die neue Taste "
                    + Key.GetTechnicalDescription() + " wurde gespeichert, die alte Taste "
                    + ReplacedKey.GetTechnicalDescription() + " konnte nicht gelöscht werden.");
                return KeyReplaceOutcome.DELETE_FAILED;
            }

            return KeyReplaceOutcome.REPLACED;
        }
    }
}
