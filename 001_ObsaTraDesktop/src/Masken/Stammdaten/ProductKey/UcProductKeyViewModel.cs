/*
 * Maintains product keys in a single mask. LoadData takes a key, keeps one clone for comparison
 * and hands a second clone to Helper for editing. DisplayData then picks the editor view model for
 * the key type and refreshes the header and footer. Takt is polled from outside: it pulls editor
 * input into Helper and re-validates the header whenever the assembly's hash changes. Outside
 * single-edit mode a UcKeyTreeViewModel drives selection through its KeySelected and
 * CanNodeSelected events. Saving, replacing, deleting and duplicating raise KeyChanged and
 * KeyChangedForecast, and unsaved edits are settled through a yes/no/cancel dialog before exit,
 * new entry or duplication.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using ObsaTra.Desktop.Masken.Auswahl;

using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Tools;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    //==================================================
    /// <summary>
    /// Produkt-Key-Pflege: Kopfleiste, Key-Typ-Wahl, wechselbarer Editor-Bereich,
    /// Speichern/Neu/Löschen/Duplizieren.
    /// </summary>
    public partial class UcProductKeyViewModel : ViewModels.ViewModelBase
    {
        //==================================================
        private readonly KeyCtl keyCtl;
        /// <summary>
        /// Used only by DuplizierenAsync, to offer the article list and the count of unknown or
        /// unassigned articles.
        /// </summary>
        private readonly DrinkArticleCtl drinkArticleCtl;
        /// <summary>
        /// Fixed in the constructor. When true there is no tree, Save and Save-and-New stay hidden,
        /// and Duplicate and New are never offered.
        /// </summary>
        private readonly bool singleEditMode;
        /// <summary>
        /// Computed once in the constructor. It needs tree mode, a login level allowed to create
        /// key series, and a starting key whose DB key is empty.
        /// </summary>
        private readonly bool saveAndNewErlaubt;

        /// <summary>
        /// Clone of the loaded key, used as the reference for sequence-number resolution and as the
        /// first gate in DataChanged. It is null before any load and after NeuAsync, so DataChanged
        /// reports false for an unsaved new key. After each save, SendMessagesForXYZ replaces it
        /// with a fresh clone from the reservoir.
        /// </summary>
        private Key? smartProductCompare;
        /// <summary>
        /// Last non-null key passed to LoadData. Selecting a CAN node reloads it to drop edits, and
        /// ExitAsync returns the tree to it from a new entry.
        /// </summary>
        private Key? lastSelectedKey;
        /// <summary>
        /// Set only after keyCtl.Delete succeeds, so DataChanged stays quiet for the removed key.
        /// Every LoadData with a key resets it.
        /// </summary>
        private bool dataDeleted;
        /// <summary>
        /// Assembly built straight from the key passed to LoadData, while Helper works on an
        /// assembly built from a clone. CheckDataChanged compares the two with Equals.
        /// </summary>
        private KeyComponentsAssembly? keyComponentsAssemblyLoaded;
        /// <summary>
        /// Hash of Helper's assembly at the last header refresh. Takt compares against it to skip
        /// re-validation when nothing changed.
        /// </summary>
        private int lastValidatedAssemblyHash;
        /// <summary>
        /// True only while KopfAktualisieren syncs the Gewaehlt flags, so the PropertyChanged
        /// handlers wired in the constructor do not start a type change.
        /// </summary>
        private bool typWahlLaeuft;
        /// <summary>
        /// CAN node picked in the tree. ShowCanNodeInfo(false) clears it, and NeuAsync prefers it
        /// over the current key's own node.
        /// </summary>
        private CanNode? selectedCanNode;

        // Baum-Bereich (Key-Vor-/Rückwärts + CAN-Auswahl)
        [ObservableProperty]
        private bool _canNodeHinweis;

        /// <summary>
        /// Navigation shows only when a tree exists. UpdateKeyNavigation and the CAN-node handler
        /// set it.
        /// </summary>
        [ObservableProperty]
        private bool _navSichtbar;

        /// <summary>
        /// Display number of the current key. It is empty on a CAN node or when the number cannot
        /// be produced yet.
        /// </summary>
        [ObservableProperty]
        private string _lblKeyNumber = string.Empty;

        /// <summary>
        /// Together with NextAktiv, this mirrors Baum.HasNeighbourKey in each direction and is
        /// false without a tree.
        /// </summary>
        [ObservableProperty]
        private bool _prevAktiv;

        [ObservableProperty]
        private bool _nextAktiv;

        // true, solange ein CAN-Knoten statt eines Keys gewählt ist
        [ObservableProperty]
        private bool _keineTaste;

        // Key-Typ-Wahl im Kopf
        [ObservableProperty]
        private bool _typWahlSichtbar;

        /// <summary>
        /// True in new-entry mode or while a type change on an existing key is unlocked.
        /// DisplayData and SetOnChangeTypeOnExistingKey keep it in sync.
        /// </summary>
        [ObservableProperty]
        private bool _typWahlAktiv;

        /// <summary>
        /// Mirrors Helper.OnChangeTypeOnExistingKey. It is set only through
        /// SetOnChangeTypeOnExistingKey.
        /// </summary>
        [ObservableProperty]
        private bool _typWechselFrei;

        /// <summary>
        /// Header text. For a key it holds the type (when the selector is hidden), the article, an
        /// optional amount and the key number. For a CAN node it holds the node text and key count.
        /// </summary>
        [ObservableProperty]
        private string _lblInfo = string.Empty;

        /// <summary>
        /// Active module number, always padded to two digits, so module 3 shows as "03".
        /// </summary>
        [ObservableProperty]
        private string _lblActModuleNr = string.Empty;

        /// <summary>
        /// Resource name of the status icon picked by SetHeaderInfos, or null while a CAN node is
        /// selected.
        /// </summary>
        [ObservableProperty]
        private string? _statusBild;

        [ObservableProperty]
        private string? _statusTooltip;

        // Wechselt mit dem Key-Typ
        [ObservableProperty]
        private ProductKeyEditorBasis? _editor;

        /// <summary>
        /// Type for which the current Editor was created. DisplayData keeps the editor when the
        /// type is unchanged and builds a new one otherwise.
        /// </summary>
        private KeyTypeEnum? editorTyp;

        // Fußleiste
        [ObservableProperty]
        private bool _saveSichtbar = true;

        /// <summary>
        /// All footer flags below are set together by SetProductKeyFooter. The CAN-node handler
        /// overrides New, Duplicate and Delete.
        /// </summary>
        [ObservableProperty]
        private bool _saveAndNewSichtbar;

        [ObservableProperty]
        private bool _saveAndExitSichtbar;

        [ObservableProperty]
        private bool _duplicateSichtbar;

        [ObservableProperty]
        private bool _deleteSichtbar = true;

        [ObservableProperty]
        private bool _newSichtbar;

        /// <summary>
        /// Mirrors newEntryMode from the last footer update and is cleared on CAN-node selection.
        /// TestZustand marks it as "(grün)".
        /// </summary>
        [ObservableProperty]
        private bool _neuanlageModus;

        /// <summary>
        /// Raised with REBUILD after a new entry, UPDATE or the sequence-change result after an
        /// edit, and DELETE after a deletion or a key replacement.
        /// </summary>
        public event EventHandler<KeyChangedEventArgs>? KeyChanged;
        /// <summary>
        /// Raised after every save. It carries the reservoir key when its type differs from
        /// keyCtl's forecast type for the current key, and null otherwise.
        /// </summary>
        public event EventHandler<KeyChangedEventArgs>? KeyChangedForecast;
        //==================================================
        /// <summary>
        /// Vom Host gesetzt: schließt die Maske mit dem Ergebnis.
        /// </summary>
        public Action<bool>? Schliessen { get; set; }
        /// <summary>
        /// true wenn ein neuer Key angelegt oder vorhandener geändert/gelöscht wurde.
        /// </summary>
        public bool Ergebnis { get; private set; }
        /// <summary>
        /// Key-Baum links; in der Einzelpflege nicht vorhanden.
        /// </summary>
        public UcKeyTreeViewModel? Baum { get; }
        /// <summary>
        /// Follows whether the constructor built a tree, which happens only outside single-edit
        /// mode.
        /// </summary>
        public bool BaumSichtbar => Baum != null;
        /// <summary>
        /// Höhe des Kopfbands: mit Typ-Wahl zweizeilig.
        /// </summary>
        public double KopfHoehe => TypWahlSichtbar ? 80 : 40;
        /// <summary>
        /// Button captions and tooltips below are read straight from the text resources on each
        /// access.
        /// </summary>
        public string TxtSave => Ausgabetexte.Save;
        public string TxtSaveAndExit => Ausgabetexte.SaveAndExit;
        public string TxtSaveAndNew => Ausgabetexte.SaveAndNew;
        public string TxtDuplicate => Ausgabetexte.DuplicateKey;
        public string TxtNew => Ausgabetexte.MN_mniFileNewConfig;
        public string TxtDelete => Ausgabetexte.Delete;
        public string TxtExit => Ausgabetexte.Exit;
        public string Titel => Ausgabetexte.ProductKeys;
        // Navigation
        public string LblCanNodeHint => Ausgabetexte.SelectKeyOrCreateNew;
        public string TipPrevious => Ausgabetexte.PreviousKey;
        public string TipNext => Ausgabetexte.NextKey;
        public string TipKeyNumber => Ausgabetexte.KeySequence;
        // Editor-Bereich
        public ProductKeyHelper Helper { get; } = new ProductKeyHelper();
        /// <summary>
        /// Handed to the tree constructor, so the tree and this mask share one filter object.
        /// </summary>
        public KeyFilter KeyFilter { get; } = new KeyFilter();
        /// <summary>
        /// 7 Standardtypen mit fester Breite - damit Text + Radiopunkt hineinpassen.
        /// </summary>
        public List<TypWahl> Typen { get; } = new List<TypWahl>
        {
            new TypWahl(KeyTypeEnum.TAP, 110),          // Zapfanlage
            new TypWahl(KeyTypeEnum.CONTAINER, 136),    // Behälter
            new TypWahl(KeyTypeEnum.TAPPOOL, 131),      // Zapfanlagenpool
            new TypWahl(KeyTypeEnum.MODULE, 126),       // Modul
            new TypWahl(KeyTypeEnum.NAVIGATION, 116),   // Navigationstaste
            new TypWahl(KeyTypeEnum.VNC_CASH, 134), // VNC-Kasse
            new TypWahl(KeyTypeEnum.SELF_INFO, 127),     // Selbstinformation über Guthaben und Zapfanlage
        };
        //==================================================
        public UcProductKeyViewModel(Key myKey, bool mySingleEditMode)
        {
            // Both controllers come from the same data loader and are fixed for the lifetime of
            // the mask.
            keyCtl = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl(null);
            drinkArticleCtl = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl();
            singleEditMode = mySingleEditMode;
            // Checks the starting key only. Later selections do not recompute Save-and-New
            // availability.
            saveAndNewErlaubt = !singleEditMode && MuxTaltanorUser.MayCreateKeySeries(ObsaTraConfig.Instance.GetLoginLevel()) && myKey.DBKeyIsEmpty();

            // Neuer Key ohne festen Typ wird vorbelegt
            if (myKey.Id == int.MinValue)
            {
                // Only keys that are not yet stored and have no real type are initialized, using
                // their own sequence number. Stored keys and typed new keys are left as they are.
                if (myKey.Type == KeyTypeEnum.NEW_EMPTY || myKey.Type == KeyTypeEnum.INVALID)
                {
                    InitDataManager.Instance.InitKey(myKey, myKey.SequenceNumber);
                }
            }

            // Gives Helper an assembly right away. LoadData below replaces it with one built from
            // a clone of the same key.
            Helper.SetKeyComponentsAssembly(new KeyComponentsAssembly(myKey));
            // The lambda reads Editor when the event fires, so it always reaches the editor in
            // place at that moment, even after a type switch has replaced it.
            Helper.ApplyStateToView += _ => Editor?.ApplyStateToView();
            foreach (TypWahl typ in Typen)
            {
                // Each radio button reacts only when it becomes selected and no programmatic sync
                // is running. The async lambda is not awaited by whoever raised PropertyChanged.
                typ.PropertyChanged += async (s, e) =>
                {
                    if (e.PropertyName == nameof(TypWahl.Gewaehlt) && ((TypWahl)s!).Gewaehlt && !typWahlLaeuft)
                    {
                        await OnKeyTypeSelectedAsync(((TypWahl)s).Typ);
                    }
                };
            }

            // LoadData already updates the footer through DisplayData. That update runs before the
            // tree exists, so navigation stays hidden until the tree block below.
            LoadData(myKey);
            SetProductKeyFooter(Helper.NewEntryMode);

            // Die Einzelpflege kommt ohne Key-Baum aus.
            if (!singleEditMode)
            {
                // The key getter lets the tree read whichever key Helper holds when it asks. The
                // two delegates let the tree check for unsaved edits and save through this view
                // model.
                Baum = new UcKeyTreeViewModel(
                    KeyFilter,
                    () => Helper.KeyComponentsAssembly.Key)
                {
                    DatenGeaendert = DataChanged,
                    Speichern = SaveDataAsync
                };
                // Tree selections come back through these handlers, as do the Zurueck and Vor
                // buttons, which only ask the tree to move.
                Baum.KeySelected += OnTreeKeySelected;
                Baum.CanNodeSelected += OnTreeCanNodeSelected;
                // Filled with the starting key and its module, so the tree opens at that key.
                Baum.FillKeyTree(myKey, myKey.ModuleNr, false);
                // Needed here because the navigation update inside LoadData ran while Baum was
                // still null and left the navigation hidden and inactive.
                UpdateKeyNavigation();
            }
        }
        //=================================================
        /// <summary>
        /// Ein Key wird im Baum gewählt: Hinweis aus, Key laden.
        /// </summary>
        private void OnTreeKeySelected(Key? myKey)
        {
            // A null selection leaves the current key and editor untouched.
            if (myKey == null)
            {
                return;
            }
            // Hides the CAN hint and clears selectedCanNode before the key is shown.
            ShowCanNodeInfo(false);
            LoadData(myKey);
            // Runs right after LoadData, comparing the freshly cloned working copy with the loaded
            // assembly. The dialog is started without awaiting it because the handler is
            // synchronous.
            if (CheckDataChanged(keyComponentsAssemblyLoaded!))
            {
                _ = Dialog.ZeigeAsync(Ausgabetexte.DataChanged, "", DialogKnoepfe.Ok);
            }
        }
        /// <summary>
        /// Ein CAN-Knoten wird gewählt: Hinweis an, Kopf- und Fußleiste für die Neuanlage.
        /// </summary>
        private void OnTreeCanNodeSelected(CanNode canNode, string nodeText, int keyCount)
        {
            // changing a node enforces a data check
            if (lastSelectedKey != null && DataChanged())
            {
                // Reloading discards unsaved edits to the last key without asking, so a node
                // change never carries changes over.
                LoadData(lastSelectedKey);
            }
            ShowCanNodeInfo(true);
            selectedCanNode = canNode;
            // Example: node text "Node 2" with 4 keys gives the CAN-node label, the node text, a
            // dash and the formatted key count. The exact wording comes from the text resources.
            LblInfo = Ausgabetexte.CanNode + ": " + nodeText + " – " + string.Format(Ausgabetexte.KeysOnCanNode, keyCount);
            StatusBild = null;
            TypWahlSichtbar = false;
            OnPropertyChanged(nameof(KopfHoehe));
            NewSichtbar = true;
            DuplicateSichtbar = false;
            NeuanlageModus = false;
            DeleteSichtbar = true;
            NavSichtbar = true;
            LblKeyNumber = string.Empty;
            // Baum is not null here because only the tree raises this event.
            PrevAktiv = Baum!.HasNeighbourKey(false);
            NextAktiv = Baum!.HasNeighbourKey(true);
        }
        //==================================================
        //==================================================
        /// <summary>
        /// CAN-Knoten-Hinweis ein-/ausblenden.
        /// </summary>
        private void ShowCanNodeInfo(bool show)
        {
            if (!show)
            {
                // Only hiding clears the node. Showing keeps the node set by the caller
                // afterwards.
                selectedCanNode = null;
            }
            CanNodeHinweis = show;
            KeineTaste = show;
        }
        private void UpdateKeyNavigation()
        {
            bool baum = Baum != null;
            NavSichtbar = baum;
            string number = string.Empty;
            try
            {
                // Any exception while building the number leaves the label empty instead of
                // failing the update.
                number = Helper.KeyComponentsAssembly?.Key?.GetDisplayKeyNumberString() ?? string.Empty;
            }
            catch (Exception)
            {
                // bei neuen Keys ist die Nummer noch nicht vorhanden
            }
            LblKeyNumber = number;
            // Both buttons are inactive without a tree. Otherwise the tree decides whether a
            // neighbour exists in each direction.
            PrevAktiv = baum && Baum!.HasNeighbourKey(false);
            NextAktiv = baum && Baum!.HasNeighbourKey(true);
        }
        //=============================================
        //=================================================
        /// <summary>
        /// Vorgänger-Key im Baum.
        /// </summary>
        [RelayCommand]
        public void Zurueck()
        {
            // The tree selects the neighbour and reports it through KeySelected, which loads it
            // into this mask.
            Baum?.SelectNeighbourKey(false);
        }
        [RelayCommand]
        public void Vor()
        {
            Baum?.SelectNeighbourKey(true);
        }
        /// <summary>
        /// Maske geöffnet: bei einer Neuanlage wird der Artikel gewählt.
        /// </summary>
        public async Task GeoeffnetAsync()
        {
            // keyComponentsAssemblyLoaded was set by the constructor's LoadData, so this compares
            // the opening state with Helper's copy.
            if (CheckDataChanged(keyComponentsAssemblyLoaded!))
            {
                await Dialog.ZeigeAsync(Ausgabetexte.DataChanged, "", DialogKnoepfe.Ok);
            }

            // Only a new entry asks for an article. The editor and header are refreshed only if
            // one was chosen.
            if (Helper.NewEntryMode && await Helper.SelectArticleAsync())
            {
                Editor?.SetData(Helper);
                KopfAktualisieren();
            }
        }
        //==================================================
        private void LoadData(Key? myKey)
        {
            // A null key clears the compare state but leaves Helper, the editor and the header as
            // they were.
            if (myKey == null)
            {
                smartProductCompare = null;
                lastSelectedKey = null;
                return;
            }

            // The loaded assembly and the Helper assembly are built from different objects, so
            // edits in Helper do not touch the compare base.
            keyComponentsAssemblyLoaded = new KeyComponentsAssembly(myKey);
            lastSelectedKey = myKey;
            dataDeleted = false;
            // The compare clone is taken before Helper gets its own clone, so later sequence
            // resolution sees the key as it was loaded.
            smartProductCompare = Key.Clone(myKey);
            Helper.SetKeyComponentsAssembly(new KeyComponentsAssembly(Key.Clone(myKey)));
            // Each load locks the type change on existing keys again.
            SetOnChangeTypeOnExistingKey(false);
            DisplayData();
        }
        //==================================================
        /// <summary>
        /// Wechselt den aktiven Editor-Bereich und
        /// aktualisiert die Kopfleiste.
        /// </summary>
        private void DisplayData()
        {
            KeyTypeEnum kt = Helper.KeyComponentsAssembly.Key.Type;
            // Same type keeps the editor and refills it, while any type change builds a new editor
            // and resets editorTyp.
            if (Editor != null && editorTyp == kt)
            {
                // gleicher Typ: nur die Daten neu einsetzen
                Editor.SetData(Helper);
            }
            else
            {
                Editor = CreateEditor(kt);
                editorTyp = kt;
            }
            KopfAktualisieren();
            // Set after the header refresh: the selector is usable only for new entries or
            // unlocked existing keys.
            TypWahlAktiv = Helper.NewEntryMode || Helper.OnChangeTypeOnExistingKey;
            SetProductKeyFooter(Helper.NewEntryMode);
        }
        //==================================================
        private ProductKeyEditorBasis CreateEditor(KeyTypeEnum type)
        {
            // Seven types are offered in the selector, but POURER, DEVICE and PIECES keys also get
            // their own editors. Every other type falls back to the generic editor.
            switch (type)
            {
                case KeyTypeEnum.NAVIGATION:
                    return new UcProductKeyNavigationViewModel(Helper);
                case KeyTypeEnum.TAP:
                    return new UcProductKeyTapViewModel(Helper);
                case KeyTypeEnum.TAPPOOL:
                    return new UcProductKeyTapPoolViewModel(Helper);
                case KeyTypeEnum.MODULE:
                    return new UcProductKeyModuleViewModel(Helper);
                case KeyTypeEnum.VNC_CASH:
                    return new UcProductKeyVncCashViewModel(Helper);
                case KeyTypeEnum.SELF_INFO:
                    return new UcProductKeySelfInfoViewModel(Helper);
                case KeyTypeEnum.POURER:
                    return new UcProductKeyPourerViewModel(Helper);
                case KeyTypeEnum.DEVICE:
                    return new UcProductKeyDeviceViewModel(Helper);
                case KeyTypeEnum.PIECES:
                    return new UcProductKeyPiecesViewModel(Helper);
                case KeyTypeEnum.CONTAINER:
                    return new UcProductKeyContainerViewModel(Helper);
                default:
                    return new UcProductKeyFallbackViewModel(Helper);
            }
        }
        //==================================================
        /// <summary>
        /// Kopfleiste: Typ-Wahl, Bezeichnung, Modul, Status.
        /// </summary>
        private void KopfAktualisieren()
        {
            KeyComponentsAssembly kca = Helper.KeyComponentsAssembly;
            KeyTypeEnum kt = kca.Key.Type;

            // The guard keeps the PropertyChanged handlers from treating this sync as a user
            // choice.
            typWahlLaeuft = true;
            foreach (TypWahl typ in Typen)
            {
                typ.Gewaehlt = typ.Typ == kt;
            }
            typWahlLaeuft = false;

            // Visibility depends on new-entry mode and the key type. KopfHoehe is raised alongside
            // because it follows this flag.
            TypWahlSichtbar = MuxKey.IsKeyTypeSelectable(Helper.NewEntryMode, kt);
            OnPropertyChanged(nameof(KopfHoehe));

            // The type name is shown in the text only when the selector that would show it is
            // hidden.
            string titel = TypWahlSichtbar ? "" : Util.EnumTranslate(kt) + ", ";
            string drinkArticle = string.Empty;
            DrinkArticle? article = kca.Key.DrinkArticle;
            if (article != null)
            {
                int amount = kca.GetAmount();
                drinkArticle = article.Name;
                if (MuxKey.ShouldShowAmountInHeader(kt, amount))
                {
                    // The amount is divided by 1000 and shown with two decimals, so 500 becomes
                    // "0.50 L". The decimal separator follows the current culture.
                    drinkArticle += " (" + (Convert.ToDouble(amount) / 1000d).ToString("0.00") + " L)";
                }
            }
            // The key number is appended after a fixed run of spaces, behind the type and article
            // parts.
            LblInfo = titel + drinkArticle + "       Key: " + kca.Key.GetKeyNumberString();
            LblActModuleNr = kca.ActModuleNr.ToString("D2");

            // Validation runs on every header refresh, and its result sets the status icon and
            // tooltip.
            SetHeaderInfos(kca.Validate(Helper.NewEntryMode), kca.Key);
            // Stores the hash only after validation, so Takt re-validates only when the assembly
            // later hashes differently.
            lastValidatedAssemblyHash = kca.GetHashCode();
        }
        //==================================================
        private void SetHeaderInfos(TaltanorMessageContainer errors, Key key)
        {
            string texttip;
            // Only the most severe level is shown, in the order error, warning, info, otherwise
            // OK. The tooltip always starts with "Key: " and the key Id.
            if (errors.HasError())
            {
                texttip = "Key: " + key.Id + " | " + errors.GetMessageErrorWarning(false, 5);
                StatusBild = "Error_On_32px";
                StatusTooltip = texttip;
            }
            else if (errors.HasWarning())
            {
                texttip = "Key: " + key.Id + " | " + errors.GetMessageErrorWarning(false, 5);
                StatusBild = "Warning_On_32px";
                StatusTooltip = texttip;
            }
            else if (errors.HasInfo())
            {
                texttip = "Key: " + key.Id + " | " + errors.GetMessageInfo();
                StatusBild = "Info_On_32px";
                StatusTooltip = texttip;
            }
            else
            {
                texttip = "Key: " + key.Id;
                StatusBild = "Ok_On_32px";
                StatusTooltip = texttip;
            }
        }
        //==================================================
        /// <summary>
        /// Taktgeber: Editor-Eingaben durchreichen,
        /// Kopfleiste bei geändertem Stand auffrischen.
        /// </summary>
        public void Takt()
        {
            // Called repeatedly from outside. The editor pushes its form input into Helper's
            // assembly first, and the hash check then decides whether the header is rebuilt.
            Editor?.CheckFormComponendTracker();
            KeyComponentsAssembly? kca = Helper.KeyComponentsAssembly;
            if (kca?.Key != null && kca.GetHashCode() != lastValidatedAssemblyHash)
            {
                KopfAktualisieren();
            }
        }
        //==================================================
        private async Task OnKeyTypeSelectedAsync(KeyTypeEnum type)
        {
            // Helper changes the key type first. DisplayData then builds the matching editor,
            // since the type differs from editorTyp.
            await Helper.ChangeTypeAsync(type);
            DisplayData();
        }
        /// <summary>
        /// Typ-Wechsel-Knopf am bestehenden Key.
        /// </summary>
        public void TypWechselUmschalten()
        {
            // Toggles the unlock and keeps TypWechselFrei and TypWahlAktiv in step with it.
            SetOnChangeTypeOnExistingKey(!Helper.OnChangeTypeOnExistingKey);
        }
        private void SetOnChangeTypeOnExistingKey(bool value)
        {
            Helper.OnChangeTypeOnExistingKey = value;
            TypWechselFrei = value;
            TypWahlAktiv = value || Helper.NewEntryMode;
        }
        //==================================================
        private void SetProductKeyFooter(bool newEntryMode)
        {
            Key key = Helper.KeyComponentsAssembly.Key;
            // Tree mode shows Save, Save-and-Exit and, if allowed, Save-and-New. Single-edit mode
            // shows only Save-and-Exit. Delete hides for new entries in both.
            if (!singleEditMode)
            {
                SaveAndNewSichtbar = saveAndNewErlaubt;
                SaveSichtbar = true;
                SaveAndExitSichtbar = true;
                DeleteSichtbar = !newEntryMode;
            }
            else
            {
                SaveSichtbar = false;
                SaveAndNewSichtbar = false;
                SaveAndExitSichtbar = true;
                DeleteSichtbar = !newEntryMode;
            }

            // Duplizieren nur außerhalb von Neuanlage und Einzelpflege und nur für
            // Typen, die MuxKey dafür zulässt.
            DuplicateSichtbar = !newEntryMode && !singleEditMode && MuxKey.SupportsDuplicate(key.Type);

            // New needs a CAN node on the current key to create the next key on.
            NewSichtbar = !newEntryMode && !singleEditMode && key.CanNode != null;
            NeuanlageModus = newEntryMode;
            // Navigation is refreshed with every footer update, so it follows loads, saves and new
            // entries.
            UpdateKeyNavigation();
        }
        //==================================================
        [RelayCommand]
        private Task SpeichernAsync()
        {
            return SaveDataAsync();
        }
        //==================================================
        public async Task<bool> SaveDataAsync()
        {
            // The amount from the assembly is written to the key before the editor saves its part.
            KeyComponentsAssembly kca = Helper.KeyComponentsAssembly;
            kca.Key.Amount = kca.GetAmount();
            kca.Key.ResetDebitPermanentIfUnsupported();
            // Expects an editor to exist, which DisplayData ensures once any key has been shown. A
            // false result stops the save with an error dialog.
            if (!Editor!.SaveData())
            {
                await Dialog.ZeigeAsync(Ausgabetexte.RecipeInvalidNotSaved, Ausgabetexte.Error, DialogKnoepfe.Ok);
                return false;
            }
            bool saveOk = false;
            bool sequenceChgError = false;
            TaltanorMessage? sequenceChgMessage = null;
            // Errors, or a declined warning, end here with saveOk false and no dialog beyond the
            // one from validation.
            if (await DataValidAsync())
            {
                // An assembly that replaces another key takes the separate type-change path, which
                // asks for confirmation.
                if (kca.ReplacedKey != null)
                {
                    return await SaveDataChangeTypeOnExistingKeyAsync();
                }

                // Compares the edited key with the loaded clone to handle a changed sequence
                // number. The result may carry the event arguments sent later.
                SequenceChangeResult seqResult = keyCtl.ResolveSequenceNumberChange(kca.Key, smartProductCompare!);
                KeyChangedEventArgs? keyChangedEventArgs = seqResult.KeyChanged;
                sequenceChgError = seqResult.Failed;
                sequenceChgMessage = seqResult.Message;
                // After a swap, LoadData replaces Helper's assembly, so the save below works on
                // the reloaded assembly, not on kca.
                if (seqResult.Outcome == SequenceChangeOutcome.SWAPPED)
                {
                    LoadData(kca.Key);
                }

                if (!sequenceChgError)
                {
                    // The mode is captured before saving, so the messages reflect whether the key
                    // was new when the save started.
                    bool newEntry = Helper.NewEntryMode;
                    saveOk = Helper.KeyComponentsAssembly.SaveData();
                    SendMessagesForXYZ(Helper.KeyComponentsAssembly.Key, newEntry, keyChangedEventArgs);
                }
            }
            
            // The resolution's own error text is preferred, and a generic not-swapped text is used
            // when it has none.
            if (sequenceChgError)
            {
                await Dialog.ZeigeAsync(sequenceChgMessage?.HasError() == true
                    ? sequenceChgMessage.MessageText : V2Texte.MK_PositionNichtGetauscht,
                    Ausgabetexte.Error, DialogKnoepfe.Ok);
            }
          
            // A successful save reloads the saved key as the new compare base and refills the tree
            // at its module.
            if (saveOk)
            {
                Key reloaded = Helper.KeyComponentsAssembly.Key;
                LoadData(reloaded);
                Baum?.FillKeyTree(reloaded, reloaded.ModuleNr, false);
            }
            return saveOk;
        }
        //==================================================
        private async Task<bool> DataValidAsync()
        {
            KeyComponentsAssembly kca = Helper.KeyComponentsAssembly;
            // The header is updated from this validation before any dialog, so the status matches
            // what the user is told.
            TaltanorMessageContainer taltanorMsgContainer = kca.Validate(Helper.NewEntryMode);
            SetHeaderInfos(taltanorMsgContainer, kca.Key);
            if (taltanorMsgContainer.HasError())
            {
                await Dialog.ZeigeAsync(taltanorMsgContainer.GetMessageErrorWarning(false, 5), Ausgabetexte.Error_Data, DialogKnoepfe.Ok);
            }
            else if (taltanorMsgContainer.HasWarning())
            {
                // With warnings only, the user decides. Anything but Yes cancels the save.
                DialogErgebnis erg = await Dialog.ZeigeAsync(taltanorMsgContainer.GetMessageErrorWarning(false, 5) + Environment.NewLine + Environment.NewLine +
                    Ausgabetexte.SaveDataYesNoCancel, Ausgabetexte.Question, DialogKnoepfe.JaNein);
                if (erg != DialogErgebnis.Ja)
                {
                    return false;
                }
            }
            // Reached after an error dialog or a confirmed warning: errors give false, everything
            // else gives true.
            return !taltanorMsgContainer.HasError();
        }
        //==================================================
        /// <summary>
        /// Der bestehende Key bekommt einen neuen Typ: nach Rückfrage wird der
        /// alte Key durch den neuen ersetzt.
        /// </summary>
        private async Task<bool> SaveDataChangeTypeOnExistingKeyAsync()
        {
            KeyComponentsAssembly kca = Helper.KeyComponentsAssembly;
            // Only called from SaveDataAsync after that check.
            Key oldKey = kca.ReplacedKey!; // Precondition: caller checked kca.ReplacedKey != null

            var frage = await Dialog.ZeigeAsync(
                string.Format(V2Texte.MK_TastentypAendern,
                              Util.EnumTranslate(oldKey.Type),
                              Util.EnumTranslate(kca.Key.Type)) +
                Environment.NewLine + Environment.NewLine + V2Texte.MK_TasteWirdErsetzt,
                Ausgabetexte.Question, DialogKnoepfe.JaNein);
            // Declining reloads the old key from the database and locks the type change again, so
            // the edited new type is dropped.
            if (frage != DialogErgebnis.Ja)
            {
                LoadData(keyCtl.GetKey(oldKey.DBKey)); // frischer Stand aus der DB
                SetOnChangeTypeOnExistingKey(false);
                return false;
            }

            // A failed save leaves everything unchanged. Any other outcome counts as saved, even
            // if the old key could not be removed.
            KeyReplaceOutcome replaced = kca.ReplaceKey();
            // SAVE_FAILED returns false without unlocking the type selection, so the user can go on
            // from the same state.
            if (replaced == KeyReplaceOutcome.SAVE_FAILED)
            {
                return false;
            }
            SetOnChangeTypeOnExistingKey(false);
            // Only a full replacement reports the old key as deleted. Otherwise the user is told
            // to remove the old key by hand.
            if (replaced == KeyReplaceOutcome.REPLACED)
            {
                KeyChanged?.Invoke(this, new KeyChangedEventArgs("Delete ProductKey", Key.Clone(oldKey), null, "DELETE"));
            }
            else
            {
                await Dialog.ZeigeAsync(V2Texte.MK_AlteTasteNichtGeloescht + Environment.NewLine +
                                  V2Texte.MK_AlteTasteVonHand, Ausgabetexte.Error, DialogKnoepfe.Ok);
            }

            // The new key is reported as a new entry, so listeners get REBUILD. It is then
            // reloaded and the tree refilled.
            SendMessagesForXYZ(kca.Key, true, null);
            LoadData(kca.Key);
            Baum?.FillKeyTree(kca.Key, kca.Key.ModuleNr, false);
            return true;
        }
        //==================================================
        private void SendMessagesForXYZ(Key key, bool newEntryMode, KeyChangedEventArgs? keyChangedEventArgs)
        {
            // New entries send the key itself. Edits send the sequence-change arguments if any,
            // and otherwise a clone with UPDATE.
            if (newEntryMode)
            {
                KeyChanged?.Invoke(this, new KeyChangedEventArgs("UpdateProductKeyList after SaveKeyData", key, null, "REBUILD"));
            }
            else
            {
                KeyChanged?.Invoke(this, keyChangedEventArgs ?? new KeyChangedEventArgs("UpdateProductKeyList", Key.Clone(key), null, "UPDATE"));
            }

            // The compare base becomes the reservoir's copy of the saved key, so DataChanged
            // measures against the stored state.
            smartProductCompare = Key.Clone(keyCtl.GetReservoir().GetSmartProduct(key.DBKey!, true));
            // The footer is refreshed with the mode passed in, which for new entries still counts
            // as new-entry mode.
            SetProductKeyFooter(newEntryMode);

            Key? forecastClone = keyCtl.GetReservoir().GetSmartProduct(key.DBKey!, true);
            // The forecast event is given a key only when the stored type differs from keyCtl's
            // forecast type for this key and module.
            bool ereignis = forecastClone != null && forecastClone.Type != keyCtl.ForecastCloneKeyType(Helper.KeyComponentsAssembly.Key, key.ModuleNr);
            KeyChangedForecast?.Invoke(this, new KeyChangedEventArgs("UpdateProductKeyList", ereignis ? forecastClone : null, null, string.Empty));
        }

        //==================================================
        [RelayCommand]
        private async Task SpeichernUndExitAsync()
        {
            if (await SaveDataAsync())
            {
                // Ergebnis is set only after a successful save, before ExitAsync may close the
                // mask.
                Ergebnis = true;
                await ExitAsync();
            }
        }
        [RelayCommand]
        private async Task SpeichernUndNeuAsync()
        {
            if (await SaveDataAsync())
            {
                // A new key is started only after a successful save.
                await NeuAsync();
            }
        }
        //==================================================
        /// <summary>
        /// Maske verlassen. Ungespeicherte Änderungen werden zuerst geklärt.
        /// Aus einer Neuanlage springt der Baum auf den zuletzt gewählten Key zurück.
        /// </summary>
        [RelayCommand]
        public async Task ExitAsync()
        {
            // Ungespeichertes zuerst klären, danach aus einer Neuanlage auf die
            // zuletzt gewählte Key-Position zurückspringen.
            bool abort = DataChanged();
            // Yes saves and goes on only if the save succeeds, No discards, and Cancel stops the
            // exit.
            if (abort)
            {
                abort = !await SaveDataOrDiscardAsync();
            }
            if (abort)
            {
                return;
            }

            // Leaving a new entry in tree mode selects the last key instead of closing, and closes
            // only if that node cannot be found.
            if (Helper.NewEntryMode && Baum != null)
            {
                BaumKnoten? knoten = Baum.GetTreeNode(lastSelectedKey);
                if (knoten?.Key != null)
                {
                    Baum.SelectTreeNode(knoten);
                    return;
                }
            }

            // The host closes the mask with Ergebnis, which stays false unless a save-and-exit or
            // a close after deletion set it.
            Schliessen?.Invoke(Ergebnis);
        }
        //==================================================
        /// <summary>
        /// Darf die Maske geschlossen werden? Ungespeicherte Änderungen werden
        /// vorher geklärt.
        /// </summary>
        public async Task<bool> DarfSchliessenAsync()
        {
            // No changes allows closing at once. Otherwise the yes/no/cancel dialog decides.
            bool close = !DataChanged();
            if (!close)
            {
                close = await SaveDataOrDiscardAsync();
            }
            return close;
        }
        private async Task<bool> SaveDataOrDiscardAsync()
        {
            // Yes returns the save result, No returns true so the edits are dropped, and Cancel
            // returns false.
            DialogErgebnis frage = await Dialog.ZeigeAsync(Ausgabetexte.SaveDataYesNoCancel, Ausgabetexte.DataChanged, DialogKnoepfe.JaNeinAbbrechen);
            if (frage == DialogErgebnis.Ja)
            {
                return await SaveDataAsync();
            }
            return frage == DialogErgebnis.Nein;
        }
        //==================================================
        /// <summary>
        /// Neuanlage am gewählten CAN-Knoten mit dem gewählten Typ.
        /// </summary>
        [RelayCommand]
        public async Task NeuAsync()
        {
            bool abort = DataChanged();
            if (abort)
            {
                abort = !await SaveDataOrDiscardAsync();
            }
            if (abort)
            {
                return;
            }

            // The selected CAN node wins. Otherwise the current key's node is used, and without
            // either nothing is created.
            CanNode? canNode = selectedCanNode ?? Helper.KeyComponentsAssembly.Key.CanNode;
            // The tree is refilled at the current key and module before the node check, even when
            // no key is created.
            Baum?.FillKeyTree(Helper.KeyComponentsAssembly.Key, Helper.KeyComponentsAssembly.ActModuleNr, false);
            if (canNode == null)
            {
                return;
            }

            ShowCanNodeInfo(false);
            // The new key gets the type of the currently selected radio button, or INVALID when
            // none is selected.
            KeyComponentsAssembly? kca = await CrtNewKeyComponentsAssemblyAsync(int.MinValue, canNode,
                Typen.FirstOrDefault(t => t.Gewaehlt)?.Typ ?? KeyTypeEnum.INVALID);
            if (kca == null)
            {
                return;
            }
            Helper.SetKeyComponentsAssembly(kca);
            // With no compare base, DataChanged reports false for this new key until it is saved
            // and reloaded.
            smartProductCompare = null;
            DisplayData();

            if (Helper.NewEntryMode && await Helper.SelectArticleAsync())
            {
                Editor?.SetData(Helper);
                KopfAktualisieren();
            }
        }
        //==================================================
        private async Task<KeyComponentsAssembly?> CrtNewKeyComponentsAssemblyAsync(
            int sequenceNumber, CanNode canNode, KeyTypeEnum keyTypeEnum)
        {
            Key key = keyCtl.CreateNewKey(sequenceNumber, canNode, keyTypeEnum);
            // Initialization gets -1 here, unlike the constructor, which passes the key's own
            // sequence number.
            InitDataManager.Instance.InitKey(key, -1);
            // If the new key would exceed the maximum sequence, the user is told, ExitAsync runs,
            // and null makes NeuAsync stop.
            if (keyCtl.ExceedsMaxSequence(key))
            {
                await Dialog.ZeigeAsync(Ausgabetexte.KeySequence + " " + Ausgabetexte.MaxCreditSizeReached,
                    Ausgabetexte.Error, DialogKnoepfe.Ok);
                await ExitAsync();
                return null;
            }
            return new KeyComponentsAssembly(key);
        }
        //==================================================
        /// <summary>
        /// Key löschen; danach wird der nächste Knoten im Baum gewählt.
        /// </summary>
        //==================================================
        [RelayCommand]
        private async Task LoeschenAsync()
        {
            Key? key = Helper.KeyComponentsAssembly.Key;
            // Keys that are not stored yet, and the state with a CAN node selected, are ignored
            // without a message.
            if (key == null || key.Id == int.MinValue || CanNodeHinweis)
            {
                return;
            }

            if (await FormUtils.AskDeleteAsync(Ausgabetexte.Article, keyCtl, key))
            {
                // The DELETE event is raised only after a successful delete. dataDeleted is set
                // then as well, which silences DataChanged.
                if (!keyCtl.Delete(key, null))
                {
                    return;
                }
                dataDeleted = true;

                KeyChanged?.Invoke(this, new KeyChangedEventArgs("Delete ProductKey", Key.Clone(key), null, "DELETE"));

                // Without a tree, or when the key has no node, the mask closes with a positive
                // result.
                BaumKnoten? myKnoten = Baum?.GetTreeNode(key);
                if (Baum == null || myKnoten == null)
                {
                    Ergebnis = true;
                    Schliessen?.Invoke(true);
                    return;
                }
                // The next node is taken before removal so the selection can move on. If none
                // exists, nothing is selected.
                BaumKnoten? nextNode = Baum.GetNextTreeNode(myKnoten);
                Baum.RemoveTreeNode(myKnoten);
                if (nextNode != null)
                {
                    Baum.SelectTreeNode(nextNode);
                }
            }
        }
        //==================================================
        /// <summary>
        /// Key duplizieren: Artikel und neue SequenceNumber werden nachgefragt,
        /// bei Tap/TapPool/Container-Typen auch die Menge.
        /// </summary>
        //=================================================
        [RelayCommand]
        private async Task DuplizierenAsync()
        {
            bool abort = DataChanged();
            if (abort)
            {
                abort = !await SaveDataOrDiscardAsync();
            }
            if (abort)
            {
                return;
            }

            // The duplicate gets fresh Id and RowID values, so it is saved as new rows. Its
            // sequence number is reset and then forecast again.
            Key actKey = Key.Clone(Helper.KeyComponentsAssembly.Key);
            KeyComponentsAssembly dup = new KeyComponentsAssembly(actKey);
            dup.Key.SequenceNumber = int.MinValue;
            new InitializerKey().ForecastSequenceNr(dup.Key);
            dup.Key.Id = int.MinValue;
            foreach (DedicatedArticle da in dup.DedicateArtTapPools)
            {
                da.RowID = int.MinValue;
            }
            foreach (DedicatedArticle da in dup.DedicateArtFollowLoans)
            {
                da.RowID = int.MinValue;
            }

            // Die vorgeschlagene Keynummer kommt vom Initializer und ist im Dialog änderbar.
            string sequenceNumberStr;
            // Each round asks for an article, for tap-like types an amount, and a sequence number,
            // then validates as a new entry. Cancelling at any step ends the whole duplication.
            while (true)
            {
                // A forecast sequence number beyond the maximum ends the duplication with an
                // error.
                if (keyCtl.ExceedsMaxSequence(dup.Key.SequenceNumber, actKey))
                {
                    await Dialog.ZeigeAsync(Ausgabetexte.KeySequence + " " + Ausgabetexte.MaxCreditSizeReached,
                        Ausgabetexte.Error, DialogKnoepfe.Ok);
                    return;
                }

                DrinkArticle? article = await FrmSelectArticle.AuswaehlenAsync(Ausgabetexte.DrinkArticle,
                    drinkArticleCtl.GetDrinkArticles(), null,
                    SelectArtikelFormParmFactory.ProductKey(drinkArticleCtl.GetDrinkArticlesUnknownOrNotAssigned().Count));
                if (article == null)
                {
                    return;
                }
                dup.Key.SetDrinkArticle(article);

                KeyTypeEnum dupTyp = dup.Key.Type;
                if (dupTyp == KeyTypeEnum.TAPPOOL || dupTyp == KeyTypeEnum.TAP || dupTyp == KeyTypeEnum.CONTAINER)
                {
                    // Tap/TapPool/Container-Duplikat: die Menge der Zapfung wird nachgefragt
                    string amount = dup.GetAmount().ToString();
                    // An amount read from the lowercased article name replaces the proposal, and 0
                    // means none was found.
                    int guessedAmount = article.Name == null ? 0 : new GuessQuantityFromCharacters().GetQuantity(article.Name.ToLower());
                    if (guessedAmount != 0)
                    {
                        amount = guessedAmount.ToString();
                    }
                    amount = await Dialog.EingabeAsync(Ausgabetexte.Amount, dup.Key.Description, amount, false);
                    // An empty cancel or non-numeric text ends the duplication.
                    if (amount == null || !int.TryParse(amount, out int neueMenge))
                    {
                        return; // abgebrochen
                    }
                    dup.SetAmount(neueMenge);
                }

                sequenceNumberStr = await Dialog.EingabeAsync(Ausgabetexte.KeySequence, dup.Key.Description, dup.Key.SequenceNumber.ToString(), false);
                if (sequenceNumberStr == null || !int.TryParse(sequenceNumberStr, out int neueSequenceNr))
                {
                    return; // abgebrochen
                }
                dup.Key.SequenceNumber = neueSequenceNr;

                // Only errors repeat the loop. Warnings are accepted and shown nowhere.
                TaltanorMessageContainer fehler = dup.Validate(true);
                if (!fehler.HasError())
                {
                    break;
                }
                await Dialog.ZeigeAsync(fehler.GetMessageErrorWarning(true, 5), "", DialogKnoepfe.Ok);
            }

            // A failed save ends the duplication without a message.
            if (!dup.SaveData())
            {
                return;
            }
            // Reported as a new entry, so listeners get REBUILD.
            SendMessagesForXYZ(dup.Key, true, null);

            // With a tree, refilling it at the duplicate leaves the selection to the tree. Without
            // one, the stored copy is loaded directly, or the duplicate itself if the reservoir
            // has none.
            if (Baum != null)
            {
                Baum.FillKeyTree(dup.Key, dup.Key.ModuleNr, false);
            }
            else
            {
                LoadData(keyCtl.GetReservoir().GetSmartProduct(dup.Key.DBKey!, true) ?? dup.Key);
            }
        }
        //==================================================
        private bool CheckDataChanged(KeyComponentsAssembly loaded)
        {
            // A null loaded assembly or key counts as unchanged. Otherwise Equals on the assembly
            // decides.
            return loaded?.Key != null && !Helper.KeyComponentsAssembly.Equals(loaded);
        }
        /// <summary>
        /// Vergleich mit dem geladenen Stand; nach gespeichertem
        /// Löschen gilt nichts mehr als geändert.
        /// </summary>
        //=================================================
        public bool DataChanged()
        {
            // Checked in order: no compare base, no key, or a completed delete each mean unchanged
            // before the assemblies are compared.
            if (smartProductCompare == null)
            {
                return false;
            }
            if (Helper.KeyComponentsAssembly.Key == null)
            {
                return false;
            }
            if (dataDeleted)
            {
                return false;
            }
            return CheckDataChanged(keyComponentsAssemblyLoaded!);
        }
        //==================================================
        /// <summary>
        /// Reproduzierbarer Zustand für Tests.
        /// </summary>
        public string TestZustand()
        {
            // Builds one line of current state, for example listing only the visible footer
            // buttons such as "Save,SaveExit,Dup,Del". It calls DataChanged, so it reads the same
            // change state the dialogs use.
            return $"Text '{Helper.KeyComponentsAssembly.Key.Description}' Ziel {Helper.KeyComponentsAssembly.Key.NavigationTargetPage} | Nr {Helper.KeyComponentsAssembly.Key.SequenceNumber}/Feld {Editor?.NmSequenceNumber} Typ {Helper.KeyComponentsAssembly.Key.Type} | Titel '{LblInfo}' Status {StatusBild} Modul {LblActModuleNr} | Typwahl {(TypWahlSichtbar ? "sichtbar" : "aus")}{(TypWahlAktiv ? " aktiv" : "")} | Editor {Editor?.GetType().Name} | geändert {DataChanged()} | Fuß: {string.Join(",", new[] { ("Save", SaveSichtbar), ("SaveExit", SaveAndExitSichtbar), ("SaveNew", SaveAndNewSichtbar), ("Dup", DuplicateSichtbar), ("Neu", NewSichtbar), ("Del", DeleteSichtbar) }.Where(x => x.Item2).Select(x => x.Item1))}{(NeuanlageModus ? " (grün)" : "")}{(NavSichtbar ? $" | Nav '{LblKeyNumber}' {(PrevAktiv ? "<" : "-")}{(NextAktiv ? ">" : "-")}" : "")}{(CanNodeHinweis ? " | CAN-Hinweis" : "")}{(Baum != null ? " | Baum: " + Baum.TestBaum() : "")}";
        }
    }
}
