/*
 * A menu tree node whose text, image key and tooltip are observable properties for binding. Each
 * node links to a parent, to tree children, to button children created from SmartProducts, and
 * optionally to brothers. Validation results are kept in a message container, and that container
 * decides the status image and tooltip. Update revalidates the node and its brothers, then makes
 * the parent rebuild its messages from its button children and revalidates the other tree children
 * of that parent. The constructor that takes a validator validates the node at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Validater;
using ObsaTra.Model.Mux;

namespace ObsaTra.Desktop.Menue
{
    public partial class MenueKnoten : ObservableObject
    {
        [ObservableProperty] private string _text;

        /// <summary>
        /// Both ZeigeGefaerbt and ZeigeBild are computed from this key, so changing it must also
        /// raise their change notifications.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeGefaerbt), nameof(ZeigeBild))]
        private string _bildSchluessel;

        [ObservableProperty] private string? _tooltip;
        /// <summary>
        /// IstLetzter and IstErsteWurzel are written only by LageSetzen.
        /// </summary>
        [ObservableProperty] private bool _istAufgeklappt = true;
        [ObservableProperty] private bool _istLetzter = false;
        [ObservableProperty] private bool _istErsteWurzel = false;

        public FormConnectorEnum FormConnectorEnum { get; }
        public DBKey DBKey { get; set; }
        public string WikiPage { get; set; }
        public bool GlobalData { get; }
        public string MyImageKey { get; }
        public string RibbonImageKey { get; }
        private MenueKnoten _parent;
        private TaltanorMessageContainer _messages;
        public bool ShowButtonMenue { get; set; }
        public SmartProductCtl MySmartProductCtl { get; set; }
        public TaltanorValidator TaltanorValidator { get; set; }
        public MenuCategoryEnum Kategorie { get; }
        public bool IstKategorieWurzel { get; }
        /// <summary>
        /// True only while a category root still shows its own tree icon; an error or warning icon
        /// switches it off.
        /// </summary>
        public bool ZeigeGefaerbt => IstKategorieWurzel && BildSchluessel == MyImageKey;

        public bool ZeigeBild => !ZeigeGefaerbt;

        /// <summary>
        /// Counts only SichtbareKinder; TreeChilds and ButtonChilds do not affect this value.
        /// </summary>
        public bool HatKinder => SichtbareKinder.Count > 0;

        /// <summary>
        /// Marks the last sibling, and the first one only when wurzel is set. For three siblings,
        /// index 2 gets IstLetzter; with wurzel true, index 0 also gets IstErsteWurzel.
        /// </summary>
        public static void LageSetzen(IList<MenueKnoten> geschwister, bool wurzel)
        {
            for (int i = 0; i < geschwister.Count; i++)
            {
                geschwister[i].IstLetzter = i == geschwister.Count - 1;
                geschwister[i].IstErsteWurzel = wurzel && i == 0;
            }
        }

        public ObservableCollection<MenueKnoten> SichtbareKinder { get; } = new ObservableCollection<MenueKnoten>();
        public List<MenueKnoten> TreeChilds { get; } = new List<MenueKnoten>();
        public List<MenueKnoten> ButtonChilds { get; } = new List<MenueKnoten>();

        public MenueKnoten(FormConnectorEnum fce, DBKey dbKey)
        {
            // Runs on every add, remove, move or reset. It refreshes HatKinder and recomputes
            // positions with wurzel false, so children never get IstErsteWurzel from here.
            SichtbareKinder.CollectionChanged += (_, _) =>
            {
                OnPropertyChanged(nameof(HatKinder));
                LageSetzen(SichtbareKinder, false);
            };
            DBKey = dbKey;
            FormConnectorEnum = fce;
            // UNKNOWN shows the raw enum name; every other value uses its translated text.
            _text = fce == FormConnectorEnum.UNKNOWN ? nameof(FormConnectorEnum.UNKNOWN) : fce.EnumTranslate();
            _messages = new TaltanorMessageContainer(fce.ToString());
            MyImageKey = MuxTreeIcon.GetTreeIconName(fce);
            RibbonImageKey = MuxTreeIcon.GetRibbonIconName(fce);
            Kategorie = MuxMenuCategory.GetCategory(fce);
            IstKategorieWurzel = MuxMenuCategory.IsCategoryRoot(fce);
            // The node starts on its tree icon, so a category root starts with ZeigeGefaerbt true.
            _bildSchluessel = MyImageKey;
            WikiPage = MuxFormConnector.GetWikiPage(fce);
            // The major version is read once here; the flag does not follow later version changes.
            GlobalData = MuxFormConnector.IsGlobalSetting(fce, DataLoaderFactory.Instance.GetMajorVersion());
        }


        public MenueKnoten(FormConnectorEnum fce, DBKey dbKey, SmartProductCtl ctl) : this(fce, dbKey)
        {
            MySmartProductCtl = ctl;
        }

        public MenueKnoten(FormConnectorEnum fce, DBKey dbKey, string text, SmartProductCtl? ctl = null) : this(fce,
            dbKey)
        {
            // A null or empty text keeps the translated default set by the base constructor.
            if (!string.IsNullOrEmpty(text))
                _text = text;
            MySmartProductCtl = ctl;
        }

        public MenueKnoten(FormConnectorEnum fce, DBKey dbKey, TaltanorValidator validator, SmartProductCtl? ctl = null) :
            this(fce, dbKey)
        {
            MySmartProductCtl = ctl;
            TaltanorValidator = validator;
            if (TaltanorValidator != null)
            {
                // The module number comes from the DBKey, or from the active module when there is
                // no DBKey. The validation result replaces the empty container made by the base
                // constructor.
                short mNr = dbKey?.ModuleNr ?? DataLoaderFactory.Instance.GetActiveModuleNr();
                TaltanorValidator.FilterFormConnectorEnum = fce;
                _messages = TaltanorValidator.Validate(mNr);
                AktualisiereStatusBild();
            }
        }

        public MenueKnoten? GetParent() => _parent;

        public string GetTreeNodeText()
        {
            // A node with no parent and no tree children shows the NotAssigned text instead of its
            // own.
            return _parent != null || TreeChilds.Count > 0 ? Text : Ausgabetexte.NotAssigned;
        }

        internal void SetParent(MenueKnoten parent)
        {
            _parent = parent;
        }

        internal void AddTreeChild(MenueKnoten child)
        {
            TreeChilds.Add(child);
        }

        /// <summary>
        /// Created on the first AddBrother call; while it is null, Update has no brothers to
        /// notify.
        /// </summary>
        private List<MenueKnoten> _brothers;

        internal void AddBrother(MenueKnoten other)
        {
            (_brothers ??= new List<MenueKnoten>()).Add(other);
        }

        public TaltanorMessageContainer GetMessageContainer() => _messages;


        #region === ButtonMenue ===

        public SmartProduct? ButtonProdukt { get; private set; }
        public event Action<MenueKnoten> ButtonGeaendert;
        public bool IstButtonKind => ButtonProdukt != null;
        public ButtonMenue Menue { get; internal set; }

        internal void ResetButtonMenue()
        {
            ButtonChilds.Clear();
        }

        internal static MenueKnoten ErzeugeButtonKind(MenueKnoten parent,SmartProduct smartProduct)
        {
            // The text comes from the product's GetTopInfo; an empty value falls back to the
            // translated default. Setting ButtonProdukt makes IstButtonKind true. The child shares
            // the parent's controller, validator and Menue.
            MenueKnoten neu = new MenueKnoten(parent.FormConnectorEnum, smartProduct.DBKey, smartProduct.GetTopInfo())
            {
                MySmartProductCtl = parent.MySmartProductCtl, ShowButtonMenue = true,
                TaltanorValidator = parent.TaltanorValidator, ButtonProdukt = smartProduct, Menue = parent.Menue
            };
            neu.SetParent(parent);
            // A fresh container holds only this product's messages. Without a validator it stays
            // empty, so the status image remains the normal icon.
            neu._messages = new TaltanorMessageContainer("");
            neu.TaltanorValidator?.Validate(smartProduct,neu._messages);
            neu.AktualisiereStatusBild();
            // Registering the child in ButtonChilds is what lets the parent's CollectMessagesDown
            // include it. The child is not added to SichtbareKinder.
            parent.ButtonChilds.Add( neu);

            return neu;
        }

        internal void EntferneButtonKind(MenueKnoten kind)
        {
            ButtonChilds.Remove(kind);
            // Rebuilds this node's messages from the remaining button children, so the removed
            // child's errors drop out.
            this.CollectMessagesDown();
        }

        internal void SammleKachelMeldungen()
        {
            this.CollectMessagesDown();
        }


        private SmartProduct? _smartProductPreset;
        /// <summary>
        /// Stores the preset on this node and on every ancestor up to the root.
        /// </summary>
        internal void SetSmartProductPreset(SmartProduct smartProduct)
        {
            _smartProductPreset = smartProduct;
            _parent?.SetSmartProductPreset(smartProduct);
        }

        internal SmartProduct? GetSmartProductPreset()
        {
            // Reads only from the root, so the value last set anywhere in the chain wins.
            return _parent == null ? _smartProductPreset:_parent.GetSmartProductPreset();
        }
        #endregion

        public bool DBKeyIsEmpty()
        {
            return DBKey == null || DBKey.IsEmpty;
        }


        private short GetModuleNr()
        {
            return DBKey?.ModuleNr ?? DataLoaderFactory.Instance.GetActiveModuleNr();
        }

        public void Update(SmartProduct? smartProduct)
        {
            Update(smartProduct,true);
        }

        /// <summary>
        /// Validiert den Knoten neu und stößt auch die Brüder an.
        /// Der Button nimmt seine Daten als "smartProduct" entgegen.
        /// Gleichzeitig muss der Baum in den anderen Zweigen mit angepasst werden.
        /// </summary>
        /// <param name="smartProduct"></param>
        private void Update(SmartProduct? smartProduct, bool callBrother)
        {
            // Without a validator or a container nothing happens, and ButtonGeaendert is not
            // raised either.
            if (TaltanorValidator == null || _messages == null)
                return;
            _messages.Clear();
            Validate(smartProduct, _messages);
            if (smartProduct != null)
            {
                // A null product keeps the previous ButtonProdukt.
                ButtonProdukt = smartProduct;
            }
            ButtonGeaendert?.Invoke(this);
            // Brothers are updated with callBrother false. This keeps brothers that list each
            // other from calling each other endlessly.
            if (callBrother&&_brothers != null)
                foreach (var bro in _brothers)
                    bro.Update(null,false);
            AktualisiereStatusBild();
            if (_parent != null)
            {
                // The parent drops its own validation results and collects its button children's
                // messages. The other tree children are then revalidated against the active
                // module.
                _parent.CollectMessagesDown();
                foreach (var child in _parent.TreeChilds)
                {
                    if (child != this)
                        child.ValidateTreeNode();
                }
            }
        }

        internal void Validate(SmartProduct? smartProduct, TaltanorMessageContainer container)
        {
            if (TaltanorValidator == null)
                return;
            // With no product, the module-wide result is merged into this node's own container,
            // not into the container argument.
            if (smartProduct == null)
                this._messages.Add(TaltanorValidator.Validate(GetModuleNr()),true);
            else
                TaltanorValidator.Validate(smartProduct, container);
        }

        internal void ValidateTreeNode()
        {
            if (TaltanorValidator != null)
            {
                _messages.Clear();
                // Uses the active module number, not the one from the DBKey, and replaces the
                // container with the new result.
                _messages = TaltanorValidator.Validate(DataLoaderFactory.Instance.GetActiveModuleNr());
                AktualisiereStatusBild();
            }
        }

        /// <summary>
        /// Only button children are collected; the messages of tree children are not included here.
        /// </summary>
        private void CollectMessagesDown()
        {
            if (_messages == null) return;
            // Zuerst alle aufsammeln...
            _messages.Clear();
            foreach (var kind in ButtonChilds)
            {
                _messages.Add(kind._messages,true);
            }
            AktualisiereStatusBild();
        }

        private void AktualisiereStatusBild()
        {
            // An error takes priority over a warning. With neither, the tree icon returns and the
            // tooltip is cleared.
            if (_messages != null && _messages.HasError())
            {
                BildSchluessel = "Error_On_32px";
                Tooltip = _messages.GetMessageErrorWarning(false, 5);
            }
            else if (_messages != null && _messages.HasWarning())
            {
                BildSchluessel = "Warning_On_32px";
                Tooltip = _messages.GetMessageErrorWarning(false, 5);
            }
            else
            {
                BildSchluessel = MyImageKey;
                Tooltip = null;
            }
        }
        #region === Messages ===

        /// <summary>
        /// HAt das Projekt Fehler oder Warnungen oder beides?
        /// </summary>
        /// <returns></returns>
        public bool HasErrorOrWarning()
        {
            return _messages.HasErrorOrWarning();
        }

        /// <summary>
        /// Hat das Projekt Infos
        /// </summary>
        /// <returns></returns>
        public bool HasInfo(bool incChilds = false) => incChilds ? HasStateRecursive(ShowTreeNodeState.INFO) : _messages.HasInfo();

        /// <summary>
        /// Hat das Projekt mindestens 'eine' Warnung?
        /// </summary>
        /// <returns></returns>
        public bool HasWarning(bool incChilds = false) => incChilds ? HasStateRecursive(ShowTreeNodeState.WARING) : _messages.HasWarning();

        /// <summary>
        /// Hat das Projekt mindestens 'einen' Fehler?
        /// </summary>
        /// <returns></returns>
        public bool HasError(bool incChilds = false) => incChilds ? HasStateRecursive(ShowTreeNodeState.ERROR) : _messages.HasError();

        /// <summary>
        /// Depth first: the first tree child, at any depth, that has the state returns true before
        /// this node is checked. Button children are not searched.
        /// </summary>
        public bool HasStateRecursive(ShowTreeNodeState state)
        {
            foreach(MenueKnoten node in TreeChilds) 
                if(node.HasStateRecursive(state))
                    return true;

            switch (state)
            {
                case ShowTreeNodeState.INFO:
                    return _messages.HasInfo();
                case ShowTreeNodeState.WARING:
                    return _messages.HasWarning();
                case ShowTreeNodeState.ERROR:
                    return _messages.HasError();
            }
            return true;
        }

        #endregion
        public string Baumpfad
        {
            get
            {
                // The path stops below a ROOT parent. For ROOT > A > B the result is "A\B". A node
                // without a parent returns only its own text.
                if (_parent == null || _parent.FormConnectorEnum == FormConnectorEnum.ROOT)
                    return Text;
                return _parent.Baumpfad + "\\" + Text;
            }
        }
        
        #region === override ===

        public override string ToString()
        {
            // Adds a marker when DBKey is null, to make such nodes stand out in debug output.
            return Text + (DBKey == null ? " DbKey == Null" : "");
        }

        #endregion
    }
}
