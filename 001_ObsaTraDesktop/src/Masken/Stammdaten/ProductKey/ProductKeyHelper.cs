/*
 * Holds the editing state for one key assembly in a product key editor and supplies the lists,
 * selections and derived values a view binds to. SetKeyComponentsAssembly must run first: it
 * stores the assembly, derives new-entry mode from the key id, loads panel data for the key's CAN
 * node and copies the tilting and debit values into the range holders. Later edits such as a type
 * change, an article choice, a CAN node or a sequence number go through the assembly and the
 * controllers fetched at construction. CAN node and sequence changes raise ApplyStateToView with a
 * control name so the view can refresh that control.
 */
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Tools;
using ObsaTra.Model.UltraLight;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObsaTra.Desktop.Masken.Auswahl;
using Avalonia.Media.Imaging;
using Range = ObsaTra.Model.Range;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    public class ProductKeyHelper
    {
        /// <summary>
        /// Set only through SetKeyComponentsAssembly; most instance members dereference it, so they
        /// need a prior call with a non-null assembly.
        /// </summary>
        public KeyComponentsAssembly KeyComponentsAssembly { get; private set; }

        private readonly DataLoader dataLoader;
        private readonly KeyCtl keyCtl;
        private readonly CanNodeCtl canNodeCtl;
        private readonly CircuitBoardCtl circuitBoardCtl;
        private readonly DrinkArticleCtl drinkArticleCtl;
        private readonly UltraLightCtl ultraLightCtl = new();
        /// <summary>
        /// Cached per CAN node: RefreshPanelData reloads it only when the key's node differs, and
        /// it stays null until a key with a CanNode is set, which GetPageNumber handles with a
        /// fallback.
        /// </summary>
        private UltraLightPanelData panelData;

        /// <summary>
        /// True when the key id is int.MinValue, the same marker SequenceWarnung uses to treat a
        /// key as new.
        /// </summary>
        public bool NewEntryMode { get; private set; }
        public bool ShowAllAvailableTapPools { get; set; } = false;
        public bool ShowAllAvailableTapLayouts { get; set; } = false;
        /// <summary>
        /// Lets ChangeTypeAsync act on a key that is not new; without it, type changes happen only
        /// in new-entry mode.
        /// </summary>
        public bool OnChangeTypeOnExistingKey { get; set; } = false;

        /// <summary>
        /// Ranges come from SysParams once at construction; SetKeyComponentsAssembly overwrites the
        /// current values for each assembly.
        /// </summary>
        public RangeValue DeactivationMl = new(SysParams.GetRange<Range>("TiltingKey.DeactivationMl"));
        public RangeValue DebitPermanent = new(SysParams.GetRange<Range>("DebitPermanent"));
        public RangeValue DescentTimeMs = new(SysParams.GetRange<Range>("TiltingKey.DescentTimeMs"));
        public RangeValue DescentPauseMs = new(SysParams.GetRange<Range>("TiltingKey.DescentPauseMs"));

        /// <summary>
        /// Receives a control name, such as "drpBusId" or "nmSequenceNumber", through Melden.
        /// </summary>
        public event Action<string> ApplyStateToView;

        public ProductKeyHelper()
        {
            // The controllers are fetched once here and reused for every later lookup.
            dataLoader = DataLoaderFactory.Instance.GetDataLoader();
            keyCtl = dataLoader.GetKeyCtl();
            canNodeCtl = dataLoader.GetCanNodeCtl();
            circuitBoardCtl = dataLoader.GetCircuitBoardCtl();
            drinkArticleCtl = dataLoader.GetDrinkArticleCtl();
        }

        public void Melden(string grund)
        {
            ApplyStateToView?.Invoke(grund);
        }

        public void SetKeyComponentsAssembly(KeyComponentsAssembly keyComponentsAssembly)
        {
            // A null assembly is ignored and the previous state is kept.
            if (keyComponentsAssembly == null)
                return;

            KeyComponentsAssembly = keyComponentsAssembly;
            NewEntryMode = keyComponentsAssembly.Key.Id == int.MinValue;
            // Runs after the property is set, because RefreshPanelData reads
            // KeyComponentsAssembly.Key.CanNode.
            RefreshPanelData();

            if (keyComponentsAssembly.TiltingKey != null)
            {
                DeactivationMl.SetValue(keyComponentsAssembly.TiltingKey.DeactivationMl);
                DescentTimeMs.SetValue(keyComponentsAssembly.TiltingKey.DescentTimeMs);
                DescentPauseMs.SetValue(keyComponentsAssembly.TiltingKey.DescentPauseMs);
            }
            else
            {
                // Without a tilting key, DeactivationMl gets int.MinValue and both descent times
                // get zero.
                DeactivationMl.SetValue(int.MinValue);
                DescentTimeMs.SetValue(0);
                DescentPauseMs.SetValue(0);
            }

            DebitPermanent.SetValue(keyComponentsAssembly.Key.DebitPermPauseMs);
        }

        public async Task ChangeTypeAsync(KeyTypeEnum keyTypeEnum)
        {
            if (NewEntryMode || OnChangeTypeOnExistingKey)
            {
                KeyComponentsAssembly replacement = KeyComponentsAssembly.ChangeType(keyTypeEnum);
                // The warning only informs: the replacement is still applied after the dialog
                // closes. When neither mode flag is set, the method does nothing.
                await WarnIfExceedsMaxSequenceAsync(replacement.Key);
                SetKeyComponentsAssembly(replacement);
            }
        }

        private async Task WarnIfExceedsMaxSequenceAsync(Key newKey)
        {
            if (keyCtl.ExceedsMaxSequence(newKey))
            {
                await Dialog.ZeigeAsync(Ausgabetexte.KeySequence + " " + Ausgabetexte.MaxCreditSizeReached, Ausgabetexte.Error, DialogKnoepfe.Ok);
            }
        }

        public async Task<bool> EditArticleAsync()
        {
            // The null-conditional makes a missing key and a missing article both return false
            // without opening the dialog.
            DrinkArticle artikel = KeyComponentsAssembly.Key?.DrinkArticle;
            if (artikel == null)
                return false;

            if (await TaltanorPopupFenster.ZeigeAsync(new UcArticleViewModel(artikel), Ausgabetexte.Display))
            {
                // After confirmation, the article is updated from the reservoir entry with the
                // same DBKey so the in-memory object matches the stored one.
                artikel.Update(drinkArticleCtl.GetReservoir().GetSmartProduct(artikel.DBKey));
                return true;
            }
            return false;
        }

        public async Task<bool> SelectArticleAsync()
        {
            // All drink articles are offered; the parameter factory gets the count of articles
            // that are unknown or not assigned.
            DrinkArticle selection = await FrmSelectArticle.AuswaehlenAsync(
                Ausgabetexte.DrinkArticle,
                drinkArticleCtl.GetDrinkArticles(),
                null,
                SelectArtikelFormParmFactory.ProductKey(drinkArticleCtl.GetDrinkArticlesUnknownOrNotAssigned().Count));

            if (selection == null)
                return false;

            KeyComponentsAssembly.Key.SetDrinkArticle(selection);
            return true;
        }

        /// <summary>
        /// Waehlt im Artikeldialog einen Folgekredit und haengt ihn an die Key-Baugruppe; false bei
        /// Abbruch oder wenn der Artikel dort schon Folgekredit ist.
        /// </summary>
        public async Task<bool> AddFollowLoanViaDialogAsync(KeyComponentsAssembly kca)
        {
            DrinkArticle selection = await FrmSelectArticle.AuswaehlenAsync(
                Ausgabetexte.FollowLoans,
                drinkArticleCtl.GetDrinkArticles(),
                null,
                SelectArtikelFormParmFactory.FollowLoans());

            // Short-circuit: AddFollowLoan runs only when a selection was made, and its result
            // decides the return value.
            return selection != null && kca.AddFollowLoan(selection);
        }

        public bool ShowDrinkArticleImage()
        {
            return KeyComponentsAssembly.UsesArticleImage();
        }

        public Bitmap ArtikelBild()
        {
            // Unlike EditArticleAsync, this reads Key without a null check, so Key must be set.
            DrinkArticle artikel = KeyComponentsAssembly.Key.DrinkArticle;
            if (!ShowDrinkArticleImage() || artikel == null)
                return null;

            return ArtikelBilder.Laden(drinkArticleCtl, artikel);
        }

        public string GetAdditionalParamsChangedInfo()
        {
            // Returns Standard only when every flag checked in AdditionalSettingsNotOnStandard is
            // false.
            if (!AdditionalSettingsNotOnStandard())
                return Ausgabetexte.Standard;
            return Ausgabetexte.Chaged;
        }

        private bool AdditionalSettingsNotOnStandard()
        {
            Key psm = KeyComponentsAssembly.Key;

            // Checks VariableAmountAllowed in addition to the ten flags that
            // GetAdditionalSettingsValue encodes.
            return psm.TimeLimitationActive
                   || psm.BreakfastMode
                   || psm.DuplicateToCredit
                   || psm.UserDisallowed
                   || psm.ManagerDisallowed
                   || psm.CleaningDisallowed
                   || psm.DebitWaiterDisallowed
                   || psm.PredrawWaiterDisallowed
                   || psm.SelfServiceDefaultDisallowed
                   || psm.SelfServiceNotDefaultDisallowed
                   || psm.VariableAmountAllowed;
        }

        /// <summary>
        /// Builds a bit mask where each flag adds a distinct power of two; for example
        /// BreakfastMode plus ManagerDisallowed gives 2 + 16 = 18, and all ten flags give 1023.
        /// </summary>
        public int GetAdditionalSettingsValue()
        {
            Key psm = KeyComponentsAssembly.Key;
            int settings = 0;

            if (psm.TimeLimitationActive)
                settings += 1;
            if (psm.BreakfastMode)
                settings += 2;
            if (psm.DuplicateToCredit)
                settings += 4;
            if (psm.UserDisallowed)
                settings += 8;
            if (psm.ManagerDisallowed)
                settings += 16;
            if (psm.CleaningDisallowed)
                settings += 32;
            if (psm.DebitWaiterDisallowed)
                settings += 64;
            if (psm.PredrawWaiterDisallowed)
                settings += 128;
            if (psm.SelfServiceDefaultDisallowed)
                settings += 256;
            if (psm.SelfServiceNotDefaultDisallowed)
                settings += 512;

            return settings;
        }

        public List<SelectorItem> CreditAutomodeListe()
        {
            // Offered values depend on the data loader's major version; each item carries the
            // translated text and the enum's int value as Id.
            return MuxKey.GetAvailableCreditAutomodeValues(dataLoader.GetMajorVersion())
                .Select(v => new SelectorItem(Util.EnumTranslate(v), (int)v))
                .ToList();
        }

        public static List<SelectorItem> RestrictionsListe()
        {
            return new Selector(typeof(TastenfreigabeEnum)).GetSelectors().ToList();
        }

        public List<SelectorItem> StartStopBehaviourListe()
        {
            // The choices depend on both the key and the assembly's start key.
            var selector = new SelectorStartStopBehaviour(KeyComponentsAssembly.Key, KeyComponentsAssembly.GetStartKey());
            return selector.GetSelectors().ToList();
        }

        public static SelectorItem StartStopBehaviourWahl(List<SelectorItem> liste, StartStopBehaviourEnum wert)
        {
            // Items are matched by Id, which holds the enum's int value.
            SelectorItem gefunden = liste.FirstOrDefault(s => s.Id == (int)wert);
            if (gefunden == null)
            {
                // If the requested behaviour is not offered, fall back to the other of the two:
                // EXTERNAL falls back to INTERNAL, any other value to
                // EXTERNAL. Returns null if neither is in the list.
                StartStopBehaviourEnum ersatz = wert == StartStopBehaviourEnum.EXTERNAL ? StartStopBehaviourEnum.INTERNAL : StartStopBehaviourEnum.EXTERNAL;
                gefunden = liste.FirstOrDefault(s => s.Id == (int)ersatz);
            }
            return gefunden;
        }

        public List<SelectorItem> StartKeyListe(short moduleNr)
        {
            // The main module entry with Id -1 always comes first, ahead of any start keys.
            List<SelectorItem> liste = new()
            {
                new SelectorItem(Ausgabetexte.Mainmodule, -1)
            };

            // Only START keys of the given module are listed, ordered by bus id.
            foreach (Key key in keyCtl.GetReservoir().GetSmartProducts(moduleNr).Where(x => x.Type == KeyTypeEnum.START).OrderBy(x => x.GetBusId()))
            {
                // Display nodes are labelled with the bus id only; others append "-00" and the
                // sequence number, so bus 5 with sequence 3 ends in "5-003".
                string text = key.CanNode.IsDisplay()
                    ? V2Texte.MK_Displaymodul + " " + key.GetBusId()
                    : V2Texte.MK_CanAdrKurz + " " + key.GetBusId() + "-00" + key.SequenceNumber;

                liste.Add(new SelectorItem(text, key.Id, key));
            }

            return liste;
        }

        public List<SelectorItem> DebitPermanentListe()
        {
            // Takes the major version from DataLoaderFactory.Instance rather than from the stored
            // data loader.
            return MuxKey.GetAvailableDebitPermanentValues(DataLoaderFactory.Instance.GetMajorVersion())
                .Select(v => new SelectorItem(Util.EnumTranslate(v), (int)v))
                .ToList();
        }

        public static List<KeyColor> FarbListe(int busId)
        {
            KeyColorCtl keyColorCtl = new KeyColorCtl();
            // Ultralight colors are used only when the active module uses Ultralight and busId is
            // 0; every other case gets the 2800 colors.
            return DataLoaderFactory.Instance.GetActModule().UseUltralight() && busId == 0 ? keyColorCtl.GetColorsUltralight() : keyColorCtl.GetColors2800();
        }

        public static KeyColor FarbWahl(List<KeyColor> liste, int color)
        {
            if (liste.Count == 0)
                return null;

            // The color is used as a list index: int.MinValue, negative or out-of-range values
            // fall back to the first entry, so 7 in a five-color list yields liste[0]. An empty
            // list yields null.
            if (color == int.MinValue || color < 0 || color >= liste.Count)
                return liste[0];

            return liste[color];
        }

        public List<SelectorItem> ModulListe(short moduleNr)
        {
            // Order of the list: the main module, then display modules, then other nodes whose
            // circuit board has keys.
            var may = canNodeCtl.GetMainModule(moduleNr);
            var liste = new List<SelectorItem> { new(may.Description, may.BusId, may) };

            foreach (var n in canNodeCtl.GetReservoir().GetSmartProducts(moduleNr).Where(x => x.Type == CanNodeTypeEnum.DISPLAY_MODULE))
                liste.Add(new(ModulText(n), n.BusId, n));

            foreach (var n in canNodeCtl.GetReservoir().GetSmartProducts(moduleNr).Where(x => x.Type != CanNodeTypeEnum.DISPLAY_MODULE))
            {
                var board = circuitBoardCtl.GetCircuitBoard(n, true);
                // Nodes without a board, or whose board has a KeyQuantity of zero, are left out.
                if (board != null && board.KeyQuantity != 0)
                    liste.Add(new(ModulText(n), n.BusId, n));
            }

            return liste;
        }

        private static string ModulText(CanNode n)
        {
            // Produces "bus id - description", with " - " and the lock display member appended
            // only when LockDisplayLock is set.
            return n.BusId + " - " + n.Description + (n.LockDisplayLock != null ? " - " + n.LockDisplayLock.DisplayMember : "");
        }

        public static List<int> PreisgruppenListe()
        {
            // Major version 65 or higher offers price groups 1 to 4; lower versions offer only 0.
            return DataLoaderFactory.Instance.GetMajorVersion() >= 65 ? new List<int> { 1, 2, 3, 4 } : new List<int> { 0 };
        }

        public int GetPageNumber(int sequenceNumber)
        {
            // With panel data, the page comes from its first pages and default page; without it,
            // sequence 1 maps to page 1 and any other sequence to -1.
            if (panelData != null)
                return UltralightTools.GetPageNumber(sequenceNumber, panelData.FirstPages, panelData.DefaultPage);

            return sequenceNumber == 1 ? 1 : -1;
        }

        private void RefreshPanelData()
        {
            var node = KeyComponentsAssembly.Key.CanNode;
            // Reloads only when the node changed; a null node keeps the previous panel data.
            if (node != null && (panelData == null || !node.Equals(panelData.CanNode)))
            {
                panelData = ultraLightCtl.GetPanelData(node, true);
            }
        }

        public void SetCanNode(CanNode canNode)
        {
            // The result of MoveToCanNode gates both the refresh and the notification, so a null
            // node or a refused move changes nothing in the view.
            if (canNode != null && KeyComponentsAssembly.MoveToCanNode(canNode))
            {
                RefreshPanelData();
                Melden("drpBusId");
            }
        }

        public void SetSequenceNumber(int nummer)
        {
            // The number is not checked against GetMaxSequence here.
            KeyComponentsAssembly.Key.SequenceNumber = nummer;
            Melden("nmSequenceNumber");
        }

        public int GetMaxSequence()
        {
            return keyCtl.GetMaxSequence(KeyComponentsAssembly.Key);
        }

        public (string Icon, string Text) SequenceWarnung()
        {
            Key key = KeyComponentsAssembly.Key;
            bool remindToObserveSequence = false;
            // Looks up a key that already holds the same module, bus id and sequence number within
            // the sequence scope of this key's type.
            Key vorhanden = keyCtl.GetKey(key.ModuleNr, key.GetBusId(), key.SequenceNumber, MuxKey.GetSequenceScope(key.Type), ref remindToObserveSequence);

            // For a new key, a collision is an error unless the assembly replaces the occupying
            // key; for an existing key, a collision with another id is info that the keys will be
            // swapped. No conflict returns (null, null).
            if (key.Id == int.MinValue)
            {
                if (vorhanden != null && !KeyComponentsAssembly.IsReplacedKey(vorhanden))
                {
                    return ("Error_On_16px", Ausgabetexte.SequenceAlreadyUsed);
                }
            }
            else if (vorhanden != null && vorhanden.Id != key.Id)
            {
                return ("Info_On_16px", Ausgabetexte.SequenceAlreadyUsed + " --> " + Ausgabetexte.SwapKeys);
            }

            return (null, null);
        }

        public string ZusatztextVorschlag()
        {
            Key key = KeyComponentsAssembly.Key;
            // A new key with an article proposes the article's description; otherwise the key's
            // own description is proposed.
            return NewEntryMode && key.DrinkArticle != null ? key.DrinkArticle.Description : key.Description;
        }
    }
}
