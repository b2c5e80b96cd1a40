/*
 * Builds and manages the tile list shown for one menu tree node. The constructor picks the sort
 * options and, for article nodes, a module filter list; then Fuellen collects all tiles into _alle
 * through ButtonMenueInhalt and the node. SortierenUndAnzeigen is the one step that turns _alle
 * into the bound Sichtbare collection by sorting and applying the hidden flag, the search text and
 * the module filter. Search, sort and filter changes and most tile additions and removals end by
 * calling it. Selection goes through AuswaehlenAsync, which asks DarfWechselnAsync before leaving
 * an active tile, keeps the Ctrl/Shift multi-selection in _markiert and raises AuswahlGeaendert.
 * Adding and deleting tiles update both _alle and the node's children before refreshing and
 * picking a successor by DB key.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Menue
{
    /// <summary>
    /// Hält die Kacheln eines Knotens und steuert Anzeigen, Suchtext und Sortierung.
    /// Die Kacheln werden einmal gesammelt; Typ-Filter, Suche, Sortierung und
    /// Produktdatenfilter laufen danach ohne neue Aufbereitung.
    /// </summary>
    public partial class ButtonMenue : ObservableObject
    {
        /// <summary>
        /// Node whose tiles this menu shows. The constructor marks it as showing a button menu and
        /// links it back through Menue, and Fuellen collects its children.
        /// </summary>
        public MenueKnoten BaumKnoten { get; }
  
        /// <summary> Menügruppe Modulfilter </summary>
        public bool ZeigeDomaenenSchalter => UnterstuetztDomaene(BaumKnoten);
 
         /// <summary> Menügruppe Auswahl </summary>
        public bool ZeigeModulFilterSchalter => IstArtikelMenue(BaumKnoten.FormConnectorEnum);

        /// <summary>
        /// Every collected tile, including ones with Anzeigen false. Only SortierenUndAnzeigen
        /// clears and refills Sichtbare from this list.
        /// </summary>
        readonly List<ButtonKachel> _alle = new();
        /// <summary>
        /// Drink articles of the active module, filled once in the constructor and only for article
        /// connector kinds. With ModulFilterAn set, only tiles whose product is in this list stay
        /// visible, so on other nodes the filter would hide every tile.
        /// </summary>
        readonly List<SmartProduct> _modulFilterListe = new();
        public ObservableCollection<ButtonKachel> Sichtbare { get; } = new();

        [ObservableProperty] private string _suchText = string.Empty;
        
        /// <summary>
        /// Sort orders offered for this node; NaechsteSortierung cycles only through members of
        /// this array. The initial one-entry array holds the enum's default value, and the
        /// constructor replaces it for some node kinds.
        /// </summary>
        public TaltanorButtonOrder[] Sortierungen { get; private set; } = new TaltanorButtonOrder[1];
        /// <summary>
        /// Backing field for the generated Sortierung property. The constructor writes the field
        /// directly, which skips OnSortierungChanged and so avoids a refresh before Fuellen has
        /// run.
        /// </summary>
        [ObservableProperty] private TaltanorButtonOrder _sortierung;
        [ObservableProperty] private bool _modulFilterAn;
 
        /// <summary>
        /// Currently selected tile; AuswaehlenAsync keeps it in step with each tile's IstAktiv
        /// flag.
        /// </summary>
        [ObservableProperty] private ButtonKachel _aktiveKachel;

        /// <summary>
        /// Raised at the end of a successful AuswaehlenAsync, after IstAktiv and AktiveKachel are
        /// already updated.
        /// </summary>
        public event Action<ButtonKachel> AuswahlGeaendert;

        /// <summary>
        /// Abschaltbare Rückfrage beim Auswahlwechsel (vor einem Speicherort-Wechsel).
        /// Die konkrete Frage setzt der Desktop-Shell.
        /// </summary>
        public Func<Task<bool>> DarfWechselnAsync { get; set; }
                = () => Task.FromResult(true);

        /// <summary>
        /// Read from ObsaTraConfig.Instance on every access, so the value is not held by this menu;
        /// DomaeneUmschalten raises its change notification after toggling.
        /// </summary>
        public bool DomaeneAn => ObsaTraConfig.Instance.GetShowElementsOfDomain();

        /// <summary>
        /// The sort button only appears when a non-default order is offered.
        /// </summary>
        public bool ZeigeSortierSchalter => Sortierungen.Contains(TaltanorButtonOrder.DESCRIPTION)
                                            || Sortierungen.Contains(TaltanorButtonOrder.NUMBER);
        
        /// <summary>
        /// The icon switches to the cancel icon as soon as any search text is entered.
        /// </summary>
        public string SuchBild => string.IsNullOrEmpty(SuchText) ? "Search_16px" : "Search_Cancel_16px";
        public string DomaenenBild => DomaeneAn ? "ShowAll_16px" : "ShowOnlyModule_16px";
        public string DomaenenTooltip
            => DomaeneAn ? Ausgabetexte.ShowOnlyModule : Ausgabetexte.ShowAllOfDomain;
        public string ModulFilterBild => ModulFilterAn ? "ShowOnlyModule_16px" : "ShowAll_16px";
        public string ModulFilterTooltip
            => ModulFilterAn ? Ausgabetexte.ShowAllArticles : Ausgabetexte.FilterModule;

        /// <summary>
        /// Shows the order now in use, while SortierTooltip describes the order a click would
        /// switch to.
        /// </summary>
        public string SortierBild => Sortierung switch
        {
            TaltanorButtonOrder.DESCRIPTION => "OrderByDescription_16px",
            TaltanorButtonOrder.NUMBER => "OrderByNumber_16px",
            _ => "OrderByDefault_16px"
        };
        /// <summary>
        /// Uses NaechsteSortierung, so the text names the target of the next click; article menus
        /// label the number order as PLU.
        /// </summary>
        public string SortierTooltip => NaechsteSortierung() switch
        {
            TaltanorButtonOrder.DESCRIPTION => Ausgabetexte.OrderByDescription,
            TaltanorButtonOrder.NUMBER => IstArtikelMenue(BaumKnoten.FormConnectorEnum)
                ? Ausgabetexte.OrderByPlu
                : Ausgabetexte.OrderByNumber,
            _ => Ausgabetexte.OrderByDefault
        };

        /// <summary>
        /// Counts visible tiles only; SortierenUndAnzeigen raises its change notification after
        /// each rebuild.
        /// </summary>
        public string AnzahlText => Ausgabetexte.Count + " " + Sichtbare.Count;

        readonly ShowTreeNodeState _showTreeNodeState;

        public ButtonMenue(MenueKnoten baumKnoten, ShowTreeNodeState showTreeNodeState)
        {
            BaumKnoten = baumKnoten;
            // The connector kind sets the filter list and sort options before Fuellen runs,
            // because the SortierenUndAnzeigen call inside Fuellen already uses Sortierung and
            // Sortierungen.
            switch (baumKnoten.FormConnectorEnum)
            {
                case FormConnectorEnum.ARTICLE_TABLE:
                case FormConnectorEnum.DRINK_ARTICLE:
                case FormConnectorEnum.ARTICLE_KNOWN:
                case FormConnectorEnum.ARTICLE_ALL:
                case FormConnectorEnum.ARTICLE_UNKNOWN:
                case FormConnectorEnum.ARTICLE_IGNORED:
                    // Candidates are smart products in use whose drink article is set and whose
                    // ModuleId equals the active module number. The DrinkArticle is what gets
                    // stored, and SortierenUndAnzeigen compares each tile's Produkt against it.
                    int moduleNr = DataLoaderFactory.Instance.GetActiveModuleNr();
                    foreach (var drinkArticleInUse in DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticlesInUseCtl(false)
                                 .GetReservoir().GetSmartProducts()
                                 .Where(x => x.DrinkArticle != null && x.ModuleId.Equals(moduleNr))
                                 .ToList())
                    {
                        _modulFilterListe.Add(drinkArticleInUse.DrinkArticle);
                    }
                    // The article table and the drink articles still get the module filter list but keep the
                    // default sort and a one-entry Sortierungen array.
                    if (baumKnoten.FormConnectorEnum != FormConnectorEnum.ARTICLE_TABLE
                        && baumKnoten.FormConnectorEnum != FormConnectorEnum.DRINK_ARTICLE)
                    {
                        // The remaining article kinds start sorted by number and toggle between
                        // number and description.
                        _sortierung = TaltanorButtonOrder.NUMBER;
                        Sortierungen = new[] { TaltanorButtonOrder.NUMBER, TaltanorButtonOrder.DESCRIPTION };
                    }
                    break;
                case FormConnectorEnum.USER:
                case FormConnectorEnum.USER_GROUPS:
                case FormConnectorEnum.KEY_CODES:
                case FormConnectorEnum.MAIL_ACCOUNT:
                case FormConnectorEnum.MAIL_RECIPIENT:
                case FormConnectorEnum.DEVICES:
                case FormConnectorEnum.CASHES:
                case FormConnectorEnum.PRINTER:
                case FormConnectorEnum.SCANNER:
                case FormConnectorEnum.CODE_CAP:
                case FormConnectorEnum.TAPPOOL:
                    // These kinds can toggle between DB-key order and description; Sortierung
                    // keeps its initial value.
                    Sortierungen = new[] { TaltanorButtonOrder.DEFAULT, TaltanorButtonOrder.DESCRIPTION };
                    break;
            }
            // The node is marked and back-linked before Fuellen; the empty placeholder in Fuellen
            // copies these same settings.
            baumKnoten.ShowButtonMenue = true;
            baumKnoten.Menue = this;
            _showTreeNodeState = showTreeNodeState;
            Fuellen();
        }

        /// <summary>
        /// Returns true only for the listed connector kinds and false for every other kind,
        /// ARTICLE_TABLE included.
        /// </summary>
        public static bool Benoetigt(FormConnectorEnum fce)
        {
            switch (fce)
            {
                case FormConnectorEnum.DEVICES:
                case FormConnectorEnum.DEVICES_KEY:
                case FormConnectorEnum.CASHES:
                case FormConnectorEnum.PRINTER:
                case FormConnectorEnum.PORTIONING:
                case FormConnectorEnum.SCANNER:
                case FormConnectorEnum.CODE_CAP:
                case FormConnectorEnum.CODE_CAP_KEY:
                case FormConnectorEnum.RCS_PRODUCT:
                case FormConnectorEnum.SELFSERVICE_REMOTE_POINT:
                case FormConnectorEnum.SELFSERVICE_POINT:
                case FormConnectorEnum.CAN_NODE_NO_DISPLAY:
                case FormConnectorEnum.CAN_NODE_ONLY_DISPLAY:
                case FormConnectorEnum.CAN_NODE_TEMP_SENSOR:
                case FormConnectorEnum.CAN_NODE_FAILURE_SENSOR:
                case FormConnectorEnum.CAN_NODE_SENSOR:
                case FormConnectorEnum.BEVERAGE_LINES:
                case FormConnectorEnum.FLOW_COUNTER:
                case FormConnectorEnum.VALVES_AND_TAPS:
                case FormConnectorEnum.EMPTY_INDICATOR:
                case FormConnectorEnum.AUTOCLEANING_CONFIG:
                case FormConnectorEnum.AUTOCLEANING_PROGRAM:
                case FormConnectorEnum.TILTING_STATION:
                case FormConnectorEnum.PRESSURE_CONTROLLER:
                case FormConnectorEnum.TAP_START_VENTING:
                case FormConnectorEnum.SIDE_UP_STATION:
                case FormConnectorEnum.SCALES:
                case FormConnectorEnum.SCALE_DOORS:
                case FormConnectorEnum.SCALE_DOOR_SENSORS:
                case FormConnectorEnum.GENERAL_CARGO:
                case FormConnectorEnum.OPEN_CARGO:
                case FormConnectorEnum.MAIL_ACCOUNT:
                case FormConnectorEnum.MAIL_RECIPIENT:
                case FormConnectorEnum.USER:
                case FormConnectorEnum.USER_GROUPS:
                case FormConnectorEnum.DRINK_ARTICLE:
                case FormConnectorEnum.ARTICLE_KNOWN:
                case FormConnectorEnum.ARTICLE_UNKNOWN:
                case FormConnectorEnum.ARTICLE_IGNORED:
                case FormConnectorEnum.ARTICLE_ALL:
                case FormConnectorEnum.DRINK_ARTICLE_BEVERAGE_GROUP:
                case FormConnectorEnum.DRINK_ARTICLE_GROUP_PRODUCT:
                case FormConnectorEnum.TAPPOOL:
                case FormConnectorEnum.PRODUCT_KEY_LIST:
                case FormConnectorEnum.WAITER_LOCKS:
                case FormConnectorEnum.LOCK_GROUP:
                case FormConnectorEnum.GLOBAL_LOCKS:
                case FormConnectorEnum.CAN_DOMAIN_NAME:
                case FormConnectorEnum.ULTRALIGHT_TEMPLATE_EDITOR:
                    return true;
                default: return false;
            }
        }

        /// <summary>
        /// False for global-data nodes and for beverage group, drink article and CAN domain name
        /// nodes. This hides the domain switch and makes Fuellen collect only the active module.
        /// </summary>
        public static bool UnterstuetztDomaene(MenueKnoten k) =>
            !k.GlobalData
            && k.FormConnectorEnum != FormConnectorEnum.DRINK_ARTICLE_BEVERAGE_GROUP
            && k.FormConnectorEnum != FormConnectorEnum.DRINK_ARTICLE
            && k.FormConnectorEnum != FormConnectorEnum.CAN_DOMAIN_NAME;

        /// <summary>
        /// Only the four ARTICLE_* list kinds count. ARTICLE_TABLE and DRINK_ARTICLE do not, so
        /// they get the module filter list but no filter switch.
        /// </summary>
        public static bool IstArtikelMenue(FormConnectorEnum fce)
            => fce is FormConnectorEnum.ARTICLE_IGNORED
                   or FormConnectorEnum.ARTICLE_UNKNOWN
                   or FormConnectorEnum.ARTICLE_KNOWN
                   or FormConnectorEnum.ARTICLE_ALL;

        /// <summary>
        /// Rebuilds _alle from scratch: resets the node's button children, validates the node, adds
        /// global tiles, then module tiles, adds a placeholder if the list is empty, and refreshes
        /// the view. All tile objects are new afterwards, so references held from before no longer
        /// belong to _alle.
        /// </summary>
        void Fuellen()
        {
            _alle.Clear();
            BaumKnoten.ResetButtonMenue();

            // Validation runs in bulk mode for the whole collection. The finally block ends bulk
            // mode even when a fill step throws, and both calls are skipped when the node has no
            // validator.
            BaumKnoten.TaltanorValidator?.BeginBulk();
            try
            {
                BaumKnoten.ValidateTreeNode();

                bool domaene = ObsaTraConfig.Instance.GetShowElementsOfDomain();
                // Global tiles are added first and module tiles after them; the final order comes
                // only from the sort.
                ButtonMenueInhalt.FillGlobalData(this, BaumKnoten, _showTreeNodeState);

                short aktiverModul = DataLoaderFactory.Instance.GetActiveModuleNr();
                // With the domain setting on and a supporting node, each module number of the
                // active domain is filled in turn. Otherwise only the active module is filled,
                // even when the setting is on.
                if (domaene && UnterstuetztDomaene(BaumKnoten))
                {
                    foreach (short _module in DataLoaderFactory.Instance.GetDataLoader()
                                 .GetDomainManager().GetActDomainModuleNumbers(aktiverModul, true))
                    {
                        ButtonMenueInhalt.FillModuleData(this, BaumKnoten, _module,
                            _showTreeNodeState, domaene);
                    }
                }
                else
                    ButtonMenueInhalt.FillModuleData(this, BaumKnoten, aktiverModul,
                        _showTreeNodeState, domaene);
            }
            finally
            {
                BaumKnoten.TaltanorValidator?.EndBulk();
            }

            // With no tile at all, a placeholder child with the same connector kind, controller
            // and validator is added so the menu still has one tile. Because its product is null,
            // it is hidden whenever its DB key is empty.
            if (_alle.Count == 0)
            {
                var leerZettel = new MenueKnoten(BaumKnoten.FormConnectorEnum, null)
                {
                    MySmartProductCtl = BaumKnoten.MySmartProductCtl,
                    TaltanorValidator = BaumKnoten.TaltanorValidator,
                    ShowButtonMenue = true,
                    Menue = this
                };
                leerZettel.SetParent(BaumKnoten);
                AddTaltanorButton(leerZettel, null);
            }

            // Messages are collected only after all tiles exist, and then the visible list is
            // built.
            BaumKnoten.SammleKachelMeldungen();
            SortierenUndAnzeigen();
        }

        /// <summary>
        /// Adds to _alle only, so callers must run SortierenUndAnzeigen for the tile to show up. A
        /// tile whose node has an empty DB key is hidden unless its product is a SmartCanAddress.
        /// </summary>
        internal ButtonKachel AddTaltanorButton(MenueKnoten knoten, SmartProduct smartProduct)
        {
            var kachel = new ButtonKachel(knoten);
            if (smartProduct is not SmartCanAddress && knoten.DBKeyIsEmpty()) kachel.Anzeigen = false;
            _alle.Add(kachel);
            return kachel;
        }

        /// <summary> Sortierung, Suchfilter, Typ-Filter und Zaehler aktualisieren. </summary>
        public void SortierenUndAnzeigen()
        {
            // DEFAULT orders by SortDbKey, and the other orders delegate to the product
            // comparison. A tile without a product compares equal to any tile.
            _alle.Sort((x, y) => Sortierung == TaltanorButtonOrder.DEFAULT
                ? x.SortDbKey.CompareTo(y.SortDbKey)
                : x.Produkt == null || y.Produkt == null
                    ? 0
                    : x.Produkt.CompareTo(y.Produkt, Sortierung));
            // Search is a case-insensitive substring match on the tile text; an empty or null
            // search keeps every tile that is shown.
            string suche = (SuchText ?? string.Empty).ToLower();
            Sichtbare.Clear();
            foreach (var k in _alle)
                if (k.Anzeigen && (suche.Length <= 0 || k.Text.ToLower().Contains(suche)))
                    if (!ModulFilterAn || (k.Produkt != null && _modulFilterListe.Contains(k.Produkt)))
                        Sichtbare.Add(k);
            // Marked tiles that dropped out of the view are unmarked, so GetSelected never returns
            // a hidden tile. The ToList copy is needed because _markiert changes inside the loop.
            foreach (var k in _markiert.Where(k => !Sichtbare.Contains(k)).ToList())
            {
                k.IstMarkiert = false;
                _markiert.Remove(k);
            }
            OnPropertyChanged(nameof(AnzahlText));
        }

        /// <summary>
        /// Cycles DEFAULT, DESCRIPTION, NUMBER onward from the current order and returns the first
        /// one offered. Example: with {NUMBER, DESCRIPTION} offered and NUMBER current, start is 2,
        /// index 0 DEFAULT is skipped, and index 1 DESCRIPTION is returned; from DESCRIPTION,
        /// NUMBER comes next.
        /// </summary>
        public TaltanorButtonOrder NaechsteSortierung()
        {
            var ordnungen = new[]
            {
                TaltanorButtonOrder.DEFAULT, TaltanorButtonOrder.DESCRIPTION, TaltanorButtonOrder.NUMBER
            };
            int start = System.Array.IndexOf(ordnungen, Sortierung);
            // Running up to Length wraps back to the current order, so with a single offered order
            // that order is returned. If the current order is not in the array, IndexOf gives -1
            // and all three are checked, starting from DEFAULT.
            for (int i = 1; i <= ordnungen.Length; i++)
            {
                var kandidat = ordnungen[(start + i) % ordnungen.Length];
                if (Sortierungen.Contains(kandidat)) return kandidat;
            }
            // Reached only when none of the three orders is offered.
            return TaltanorButtonOrder.DEFAULT;
        }

        /// <summary>
        /// Goes through the generated setter, so OnSortierungChanged re-sorts and updates the icon
        /// and tooltip.
        /// </summary>
        public void SortierungWeiterschalten() => Sortierung = NaechsteSortierung();

        /// <summary>
        /// Domäne-Schalter (Menügruppe Modulfilter): bezieht die Elemente aller
        /// Module der Domäne ein bzw. zeigt nur die des aktiven Moduls. Die
        /// Sammlung erfolgt neu; der Auswahlcursor bleibt beim bisherigen Element.
        /// </summary>
        public void DomaeneUmschalten()
        {
            // The key is kept rather than the tile, because Fuellen replaces all tile objects.
            var bisher = AktiveKachel?.DbKey;
            ObsaTraConfig.Instance.SetShowElementsOfDomain(
                !ObsaTraConfig.Instance.GetShowElementsOfDomain());
            OnPropertyChanged(nameof(DomaeneAn));
            OnPropertyChanged(nameof(DomaenenBild));
            OnPropertyChanged(nameof(DomaenenTooltip));
            Fuellen();
            var ziel = bisher != null
                ? Sichtbare.FirstOrDefault(k => bisher.Equals(k.DbKey))
                : null;
            // Prefers the rebuilt tile with the old key, else the first visible tile. The old
            // active tile is still set, so DarfWechselnAsync is asked and may refuse; the call is
            // not awaited.
            _ = AuswaehlenAsync(ziel ?? Sichtbare.FirstOrDefault());
        }

        public async Task<bool> AuswaehlenAsync(ButtonKachel kachel, bool ohneRueckfrage = false,
            bool strg = false, bool umschalt = false)
        {
            // Returns false without any change for a null tile or for the already active tile,
            // even on a Ctrl-click.
            if (kachel == null || kachel == AktiveKachel) return false;
            // Confirmation is asked only when leaving an existing selection and only when not
            // suppressed; a refusal leaves everything unchanged.
            if (!ohneRueckfrage && AktiveKachel != null && !await DarfWechselnAsync()) return false;
            if (!(strg ^ umschalt))                               // ohne Strg bzw. Umschalt: Mehrfachauswahl aufheben
            {
                ClearMultiselect();
            }
            // Shift alone extends a range and Ctrl alone toggles the clicked tile. A plain click
            // has just cleared the marks and then marks only the clicked tile.
            if(MehrfachErlaubt) AddMultiselect(kachel, umschalt && !strg);
            // IstAktiv is reset on all collected tiles, hidden ones included, so only the new tile
            // carries it.
            foreach (var k in _alle) k.IstAktiv = k == kachel;
            AktiveKachel = kachel;
            AuswahlGeaendert?.Invoke(kachel);
            return true;
        }
        public bool MehrfachErlaubt { get; private set; }
        /// <summary>
        /// Only switches multi-selection on. If nothing is marked yet, the active tile becomes the
        /// first mark, so GetSelected still returns it.
        /// </summary>
        public void SetSupportMultiselect()
        {
            MehrfachErlaubt = true;
            if (_markiert.Count == 0 && AktiveKachel != null)
            {
                 AktiveKachel.IstMarkiert = true;
                _markiert.Add(AktiveKachel);
            }
        }

        /// <summary>
        /// Marked tiles in the order they were marked; after SortierenUndAnzeigen it holds only
        /// visible tiles.
        /// </summary>
        readonly List<ButtonKachel> _markiert = new();

        public List<ButtonKachel> GetSelected()
        {
            // Always returns a new list: the marks when multi-selection is on and any exist,
            // otherwise the active tile alone, or an empty list when no tile is active.
            if (!MehrfachErlaubt || _markiert.Count == 0)
                return AktiveKachel == null ? new List<ButtonKachel>() : new List<ButtonKachel> { AktiveKachel };
            return new List<ButtonKachel>(_markiert);
        }

        public void ClearMultiselect()
        {
            // Marks are only ever added while multi-selection is allowed, so without it there is
            // nothing to clear.
            if (!MehrfachErlaubt) return;
            foreach (var k in _markiert) k.IstMarkiert = false;
            _markiert.Clear();
        }

        void AddMultiselect(ButtonKachel kachel, bool bereich)
        {
            if (bereich)                                        // Umschalt-Klick: zusammenhängender Bereich
            {
                // The anchor is the first visible tile that is marked or clicked, and the edge is
                // the last one, so the range spans all earlier marks plus the click. Example: with
                // A to E visible, B and D marked, and a click on E, B through E become marked, C
                // included.
                ButtonKachel anker = null, rand = null;
                foreach (var k in Sichtbare)
                {
                    if (anker == null && (k.IstMarkiert || k == kachel)) anker = k;
                    if (k.IstMarkiert || k == kachel) rand = k;
                }

                // All marks, hidden tiles included, are cleared before the contiguous range is
                // marked.
                foreach (var k in _alle) k.IstMarkiert = false;
                _markiert.Clear();
                bool innen = false;
                foreach (var k in Sichtbare)
                {
                    // The edge tile is marked before innen is reset, so both ends are inclusive;
                    // when anchor and edge are the same tile, only that tile is marked.
                    if (k == anker) innen = true;
                    k.IstMarkiert = innen;
                    if (innen) _markiert.Add(k);
                    if (k == rand) innen = false;
                }

                return;
            }

            // A Ctrl-click toggles only the clicked tile.
            if (kachel.IstMarkiert) { kachel.IstMarkiert = false; _markiert.Remove(kachel); }
            else { kachel.IstMarkiert = true; _markiert.Add(kachel); }
        }

        #region LOESCHEN KACHEL

        /// <summary>Kachel ohne Neuwahl entfernen (Mehrfachlöschen, wenn die aktive bleibt).</summary>
        public void KachelEntfernen(ButtonKachel kachel)
        {
            // Tiles not in _alle are ignored. The view is not refreshed here; after a batch of
            // removals, NachMehrfachLoeschen rebuilds it.
            if (kachel == null || !_alle.Remove(kachel)) return;
            _markiert.Remove(kachel);
            BaumKnoten.EntferneButtonKind(kachel.Knoten);
            if (AktiveKachel == kachel) AktiveKachel = null;
        }

        /// <summary> Mehrfachlöschen zu Ende: bleibt die aktive Kachel stehen, genügt Neuaufbau. </summary>
        public bool NachMehrfachLoeschen(MenueKnoten aktiverKnoten, DBKey alterKey)
        {
            // The active tile survived the batch, so only the view is rebuilt and the selection
            // stays.
            if (AktiveKachel != null && _alle.Contains(AktiveKachel))
            {
                SortierenUndAnzeigen();
                return true;
            }
            return NaechsteWaehlen(aktiverKnoten, alterKey);
        }

        /// <summary> Anzeige aktualisieren und das erste Element nach alterKey als aktiv setzen. </summary>
        public bool NaechsteWaehlen(MenueKnoten aktiverKnoten, DBKey alterKey)
        {
            SortierenUndAnzeigen();
            ButtonKachel neu = null;
            // Walks the tiles in display order and stops at the first whose DB key compares above
            // alterKey; with no such tile, or no alterKey, the last visible tile is taken.
            // Example: visible keys 3, 5, 8 after deleting 6 give 8; after deleting 9, 8 is taken
            // as the last tile.
            foreach (var k in Sichtbare)
            {
                neu = k;
                if (alterKey != null && k.DbKey != null && k.DbKey.CompareTo(alterKey) >= 1) break;
            }
            // No visible tile is left, so the given node's key is reset to a new DBKey and nothing
            // is selected.
            if (neu == null)
            {
                if (aktiverKnoten != null) aktiverKnoten.DBKey = new DBKey();
                return false;
            }
            _ = AuswaehlenAsync(neu, ohneRueckfrage: true);
            return true;
        }

        #endregion

        #region KACHELN

        public ButtonKachel NeueKachel(SmartProduct smartProduct)
        {
            if (smartProduct == null) return null;
            // A child node for the product is created under BaumKnoten before the tile wraps it.
            MenueKnoten knoten = MenueKnoten.ErzeugeButtonKind(BaumKnoten, smartProduct);
            var k = AddTaltanorButton(knoten, smartProduct);
            BaumKnoten.SammleKachelMeldungen();                  // Liste/Menue verlaesslich aktuell
            SortierenUndAnzeigen();
            _ = AuswaehlenAsync(k, ohneRueckfrage: true);        // Neuanlage ist selbstverschuldet, keine Rueckfrage
            return k;
        }

        /// <summary>Kachel ohne Neuwahl ergaenzen (Zutat in einer Rezeptur-Vorschlagsliste).</summary>
        public ButtonKachel KachelHinzufuegen(SmartProduct smartProduct)
        {
            if (smartProduct == null) return null;
            // Same steps as NeueKachel, except that the current selection stays unchanged.
            var k = AddTaltanorButton(MenueKnoten.ErzeugeButtonKind(BaumKnoten, smartProduct), smartProduct);
            BaumKnoten.SammleKachelMeldungen();
            SortierenUndAnzeigen();
            return k;
        }

        /// <summary> Nach dem Löschen: bei Leerobjekt das nächste Element nach alterKey als aktiv. </summary>
        public bool EntferneKachel(MenueKnoten knoten)
        {
            // Looks the tile up by node identity; an unknown node returns false without changes.
            var kachel = _alle.FirstOrDefault(k => k.Knoten == knoten);
            if (kachel == null) return false;
            var alterKey = kachel.DbKey;
            _alle.Remove(kachel);
            BaumKnoten.EntferneButtonKind(knoten);
            // Cleared even when another tile was active, so the successor found below always
            // becomes the new selection if any tile is visible.
            AktiveKachel = null;
            SortierenUndAnzeigen();
            ButtonKachel neu = null;
            // Same successor rule as NaechsteWaehlen, using the removed tile's own key; with no
            // visible tile left, the removed node's key is reset.
            foreach (var k in Sichtbare)
            {
                neu = k;
                if (alterKey != null && k.DbKey != null && k.DbKey.CompareTo(alterKey) >= 1) break;
            }
            if (neu == null) { knoten.DBKey = new DBKey(); return false; }
            _ = AuswaehlenAsync(neu, ohneRueckfrage: true);
            return true;
        }

        #endregion

        /// <summary>
        /// Kachel per Produkt-Schlüssel finden (für die Markierung aktiver
        /// Verbindungen im Artikel-Modus). Nur die gerade gesammelten
        /// Kacheln – kein Produktzugriff.
        /// </summary>
        public ButtonKachel FindeKachel(DBKey dbKey) =>
            dbKey == null ? null : _alle.FirstOrDefault(k => dbKey.Equals(k.DbKey));

        /// <summary> Alle aktuell gesammelten Kacheln – nur für Meldungssammlung/Tests. </summary>
        public IReadOnlyList<ButtonKachel> AlleKacheln => _alle;

        /// <summary>
        /// The generated hooks run only when the value actually changes; each one refreshes the
        /// dependent icon and tooltip bindings and rebuilds the view.
        /// </summary>
        partial void OnSuchTextChanged(string value)
        {
            OnPropertyChanged(nameof(SuchBild));
            SortierenUndAnzeigen();
        }
        partial void OnSortierungChanged(TaltanorButtonOrder value)
        {
            OnPropertyChanged(nameof(SortierBild));
            OnPropertyChanged(nameof(SortierTooltip));
            SortierenUndAnzeigen();
        }
        partial void OnModulFilterAnChanged(bool value)
        {
            OnPropertyChanged(nameof(ModulFilterBild));
            OnPropertyChanged(nameof(ModulFilterTooltip));
            SortierenUndAnzeigen();
        }

   }
}
