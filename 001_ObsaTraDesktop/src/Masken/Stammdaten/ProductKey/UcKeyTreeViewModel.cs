/*
 * Builds a two-level tree for the active main module: each CAN node returned for product keys
 * becomes a root, and its filtered keys become its children. Selection goes through the bound
 * Ausgewaehlt property. A user change first passes the unsaved-data check (DatenGeaendert, a save
 * dialog, Speichern) and is then reported through KeySelected or CanNodeSelected. Programmatic
 * marking uses the programmatisch flag to skip that path. Changes to the filter popups, the search
 * text or the quality state rebuild the tree with FillKeyTree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Stammdaten.ProductKey;
using ObsaTra.Desktop.Masken.Stammdaten.Tasten;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Tools;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    /// <summary>
    /// Ein Knoten im Baum aus CAN-Teilnehmer und den Tasten am Bus.
    /// </summary>
    public partial class BaumKnoten : ObservableObject
    {
        public string Text { get; init; }
        public string Bild { get; init; }
        public Key? Key { get; init; }
        public CanNode? CanNode { get; init; }
        /// <summary>
        /// Null for CAN root nodes and set to the owning CAN node for key nodes; RemoveTreeNode
        /// relies on this to pick the collection to remove from.
        /// </summary>
        public BaumKnoten? Eltern { get; init; }
        public ObservableCollection<BaumKnoten> Kinder { get; } = new();

        [ObservableProperty]
        private bool _offen = true;
    }

    /// <summary>
    /// ViewModel des Tastenbaums mit Filtern, Qualitätsschalter und Tastensuche.
    /// </summary>
    public partial class UcKeyTreeViewModel : ViewModelBase
    {
        readonly CanNodeCtl canNodeCtl;
        readonly CircuitBoardCtl circuitBoardCtl;
        readonly KeyCtl keyCtl;
        /// <summary>
        /// Callback that Qualitaet queries so that a rebuild keeps the key currently shown in the
        /// form.
        /// </summary>
        readonly Func<Key?> aktuelleTaste;

        /// <summary>Meldung eines neu gewählten Schalters.</summary>
        public event Action<Key>? KeySelected;

        /// <summary>Meldung eines gewählten CAN-Teilnehmers.</summary>
        public event Action<CanNode, string, int>? CanNodeSelected;

        /// <summary>Ob das angezeigte Formular ungespeicherte Daten hält.</summary>
        public Func<bool>? DatenGeaendert { get; set; }

        /// <summary>Speichert das Formular; liefert ob der Wechsel fortgesetzt werden darf.</summary>
        public Func<Task<bool>>? Speichern { get; set; }

        public KeyFilter KeyFilter { get; }
        public UcKeyFilterCanNodeViewModel FilterCanNode { get; }
        public UcKeyFilterTypeViewModel FilterTyp { get; }
        public ObservableCollection<BaumKnoten> Knoten { get; } = new();
        /// <summary>
        /// Holds one entry per ShowTreeNodeState value, each with its translated text and the image
        /// from QualitaetsBild.
        /// </summary>
        public List<QualitaetsWahl> QualitaetsEintraege { get; } =
        [
            .. Enum.GetValues<ShowTreeNodeState>()
                .Select(s => new QualitaetsWahl(s, Util.EnumTranslate(s), QualitaetsBild(s)))
        ];

        [ObservableProperty]
        private BaumKnoten? _ausgewaehlt;

        [ObservableProperty]
        private bool _filterModuleOffen;

        [ObservableProperty]
        private bool _filterTypOffen;

        [ObservableProperty]
        private string _tbFilterKeys = string.Empty;

        [ObservableProperty]
        private string _qualitaetsBildAktuell = "All_On_16px";

        public string BtnFilterModuleText => Ausgabetexte.CanAddress;

        /// <summary>
        /// This is computed from TbFilterKeys, so OnTbFilterKeysChanged raises PropertyChanged for
        /// it by hand.
        /// </summary>
        public string SuchBild => !string.IsNullOrEmpty(TbFilterKeys)
            ? "Search_Cancel_16px" : "Search_16px";

        /// <summary>
        /// This and FilterTypBild are not notified automatically; FilterGeaendert raises their
        /// change events after each rebuild.
        /// </summary>
        public string FilterModuleBild => KeyFilter.IsFilterCanNodeOn()
            ? "Filter_On_16px" : "Filter_Off_16px";

        public string FilterTypBild => KeyFilter.IsFilterTypeOn()
            ? "Filter_On_16px" : "Filter_Off_16px";

        /// <summary>Zuletzt gemeldeter Knoten.</summary>
        BaumKnoten? auswahl;

        /// <summary>Unterdrückt Meldungen bei programmatischer Markierung.</summary>
        bool programmatisch;

        public UcKeyTreeViewModel(KeyFilter keyFilter, Func<Key?> aktuelleTaste)
        {
            // Each controller is fetched once here and reused for every later rebuild.
            canNodeCtl = DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl();
            circuitBoardCtl = DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl();
            keyCtl = DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl(null);
            KeyFilter = keyFilter;
            this.aktuelleTaste = aktuelleTaste;

            FilterCanNode = new UcKeyFilterCanNodeViewModel(KeyFilter, true);
            // The CAN-node filter list is filled from the module that is active at construction
            // time.
            FilterCanNode.SetCanNodes(canNodeCtl.GetCanNodesForProductKeys([canNodeCtl.GetMainModule(ActModuleNr)]));
            FilterTyp = new UcKeyFilterTypeViewModel(KeyFilter, true);

            // Any change in either filter popup rebuilds the tree, and a close request from a
            // popup only collapses that popup.
            FilterCanNode.FilterGeaendert += (_, _) => FilterGeaendert();
            FilterTyp.FilterGeaendert += (_, _) => FilterGeaendert();
            FilterCanNode.SchliessenGewuenscht += (_, _) => FilterModuleOffen = false;
            FilterTyp.SchliessenGewuenscht += (_, _) => FilterTypOffen = false;

            QualitaetsBildAktuell = QualitaetsBild(KeyFilter.ShowState);
        }

        /// <summary>
        /// This is read anew on every access, so rebuilds follow a change of the active module.
        /// </summary>
        static short ActModuleNr => DataLoaderFactory.Instance.GetActiveModuleNr();

        /// <summary>
        /// Any state without its own case falls back to the all-states image.
        /// </summary>
        static string QualitaetsBild(ShowTreeNodeState s) => s switch
        {
            ShowTreeNodeState.INFO => "Info_On_16px",
            ShowTreeNodeState.WARING => "Warning_On_16px",
            ShowTreeNodeState.ERROR => "Error_On_16px",
            _ => "All_On_16px",
        };

        /// <summary>
        /// Baut den Baum neu auf und markiert den übergebenen Schalter (wieKlick: über Ausgewaehlt
        /// wie ein Klick, sonst programmatisch mit Meldung).
        /// </summary>
        public void FillKeyTree(Key? actKey, short actModuleNr, bool wieKlick = false)
        {
            // The old nodes are cleared before rebuilding, so any BaumKnoten held from before no
            // longer belongs to Knoten.
            Knoten.Clear();
            BaumKnoten? ausgewaehlt = null;

            foreach (CanNode canNode in canNodeCtl.GetCanNodesForProductKeys([canNodeCtl.GetMainModule(actModuleNr)]))
            {
                BaumKnoten canKnoten = new()
                {
                    Text = canNode.IsMainModule() ? Ausgabetexte.Mainmodule : canNode.DisplayMember,
                    Bild = "CanParticipant_16px",
                    CanNode = canNode,
                };

                // Keys of the valid mux types plus the add-on keys of this CAN node are gathered
                // first and only then filtered, so the filter applies to both sets.
                List<Key> keys = keyCtl.GetKeys(canNode.ModuleNr, canNode, MuxKey.GetValidKeyTypeEnums());
                keys.AddRange(keyCtl.GetAdonKeys(canNode, false));
                foreach (Key key in KeyFilter.GetFilterdKeys(keys))
                {
                    BaumKnoten keyKnoten = new()
                    {
                        Text = key.DrinkArticle != null ? key.DrinkArticle.DisplayMember : V2Texte.MK_KeinArtikel,
                        Bild = MuxKeyTypeIcon.GetIconName(key.Type, key.Restrictions, KeyTypeIconSize.Px16) ?? "Circuitboard_On_16px",
                        Key = key,
                        Eltern = canKnoten,
                    };
                    canKnoten.Kinder.Add(keyKnoten);
                    // The first pass selects a key node by Key.Equals; the DBKey pass further down
                    // can still override this choice.
                    if (actKey != null && key.Equals(actKey))
                    {
                        ausgewaehlt = keyKnoten;
                    }
                }

                // While a filter is active, a CAN node whose keys are all filtered out is omitted;
                // with no filter active, it stays as an empty root.
                if (!KeyFilter.IsActive() || canKnoten.Kinder.Count != 0)
                {
                    Knoten.Add(canKnoten);
                }

                CircuitBoard? board = circuitBoardCtl.GetCircuitBoard(canNode, false);
                // Only vend interfaces or nodes whose board has keys take part in the default
                // selection. With no key given, the first child becomes both actKey and the
                // selection, so later nodes only match by its DBKey. Example: keys A and B under
                // the first qualifying node give A; a later qualifying node that holds a key with
                // A's DBKey replaces that choice.
                if (canNode.Type == CanNodeTypeEnum.VENDINTERFACE || (board != null && board.KeyQuantity != 0))
                {
                    if (actKey == null && canKnoten.Kinder.Count != 0)
                    {
                        actKey = canKnoten.Kinder[0].Key;
                        ausgewaehlt = canKnoten.Kinder[0];
                    }
                    else if (actKey != null)
                    {
                        ausgewaehlt = canKnoten.Kinder.FirstOrDefault(k => k.Key!.DBKey.Equals(actKey.DBKey)) ?? ausgewaehlt;
                    }
                }
            }

            // With wieKlick, setting Ausgewaehlt runs OnAusgewaehltChanged and so the unsaved-data
            // check. A null result leaves Ausgewaehlt unchanged. The other path reports directly,
            // without that check.
            if (wieKlick)
            {
                if (ausgewaehlt != null)
                {
                    Ausgewaehlt = ausgewaehlt;
                }
            }
            else
            {
                SelectTreeNode(ausgewaehlt);
            }
        }

        /// <summary>
        /// Gives the display order: each CAN node followed directly by its keys. The neighbour and
        /// next-node searches index into this flat list.
        /// </summary>
        IEnumerable<BaumKnoten> AlleKnoten() => Knoten.SelectMany(k => new[] { k }.Concat(k.Kinder));

        /// <summary>
        /// Returns the last reported or silently marked node, which can differ from Ausgewaehlt
        /// while a switch is still waiting for the dialog.
        /// </summary>
        public BaumKnoten? GetTreeNode() => auswahl;

        /// <summary>
        /// Matches by Id, unlike FillKeyTree, which matches by Equals and DBKey.
        /// </summary>
        public BaumKnoten? GetTreeNode(Key? key) =>
            key == null ? null : AlleKnoten().FirstOrDefault(k => k.Key != null && k.Key.Id == key.Id);

        /// <summary>
        /// Markiert einen Knoten programmatisch und meldet ihn.
        /// </summary>
        public void SelectTreeNode(BaumKnoten? knoten)
        {
            // The flag makes OnAusgewaehltChanged return early, so the node is reported exactly
            // once, here. A null node clears the marking, reports nothing and leaves auswahl as it
            // was.
            programmatisch = true;
            Ausgewaehlt = knoten;
            programmatisch = false;
            if (knoten != null)
            {
                AuswahlMelden(knoten);
            }
        }

        /// <summary>
        /// Markiert einen Knoten ohne Meldung (Rückkehr auf den alten Schalter bei Abbruch).
        /// </summary>
        public void MarkiereOhneMeldung(BaumKnoten knoten)
        {
            programmatisch = true;
            Ausgewaehlt = knoten;
            // auswahl is also updated, so a later property change to this same node is ignored by
            // OnAusgewaehltChanged.
            auswahl = knoten;
            programmatisch = false;
        }

        partial void OnAusgewaehltChanged(BaumKnoten? value)
        {
            // Programmatic changes, clearing, and reselecting the node already reported start no
            // switch.
            if (programmatisch || value == null || value == auswahl)
            {
                return;
            }
            // The task is discarded, so the property setter returns before any dialog is answered.
            _ = WechselAsync(value);
        }

        async Task WechselAsync(BaumKnoten ziel)
        {
            if (DatenGeaendert?.Invoke() == true)
            {
                if (!await DarfWechselnAsync())
                {
                    // On cancel, the previously reported key is looked up again in the current
                    // tree, falling back to the old node instance, and marked without any report.
                    MarkiereOhneMeldung(GetTreeNode(auswahl?.Key) ?? auswahl!);
                    return;
                }
                // The target is resolved again against the current Knoten, key nodes by Id and CAN
                // nodes by reference, in case the tree was rebuilt while the dialog was open.
                BaumKnoten? knoten = ziel.Key != null
                    ? GetTreeNode(ziel.Key)
                    : Knoten.FirstOrDefault(k => k.CanNode == ziel.CanNode);
                ziel = knoten ?? ziel;
                MarkiereOhneMeldung(ziel);
            }
            AuswahlMelden(ziel);
        }

        /// <summary>Speichert die Daten oder verwirft sie; false = Wechsel abgebrochen.</summary>
        async Task<bool> DarfWechselnAsync()
        {
            // Checked again here because the form state may have changed since the caller checked
            // it.
            if (DatenGeaendert?.Invoke() != true)
            {
                return true;
            }
            DialogErgebnis antwort = await Dialog.ZeigeAsync(
                Ausgabetexte.SaveDataYesNoCancel, Ausgabetexte.DataChanged, DialogKnoepfe.JaNeinAbbrechen);
            // No discards the changes and allows the switch. Yes allows it only when Speichern is
            // set and returns true. Cancel or any other answer blocks it.
            bool darf = antwort == DialogErgebnis.Nein;
            if (!darf)
            {
                darf = antwort == DialogErgebnis.Ja && Speichern != null && await Speichern();
            }
            return darf;
        }

        /// <summary>
        /// auswahl is set before the events fire, so handlers that call GetTreeNode() already see
        /// the new node.
        /// </summary>
        void AuswahlMelden(BaumKnoten knoten)
        {
            auswahl = knoten;
            // Key nodes are built without a CanNode, so this test tells a CAN root from a key
            // node. A root reports its text and child count.
            if (knoten.CanNode != null)
            {
                CanNodeSelected?.Invoke(knoten.CanNode, knoten.Text, knoten.Kinder.Count);
            }
            else
            {
                KeySelected?.Invoke(knoten.Key!);
            }
        }

        /// <summary>
        /// Nächster/vorheriger Schalter im Baum; bei Erfolg Auswahlwechsel wie ein Klick
        /// (inklusive Meldung und Dirty-Prüfung des Formulars).
        /// </summary>
        public bool SelectNeighbourKey(bool forward)
        {
            // Setting Ausgewaehlt goes through OnAusgewaehltChanged, so the unsaved-data dialog
            // applies. The method returns true even if that dialog later cancels the switch.
            BaumKnoten? ziel = GetNeighbourKeyNode(auswahl, forward);
            if (ziel == null)
            {
                return false;
            }
            Ausgewaehlt = ziel;
            return true;
        }

        public bool HasNeighbourKey(bool forward) => GetNeighbourKeyNode(auswahl, forward) != null;

        BaumKnoten? GetNeighbourKeyNode(BaumKnoten? start, bool forward)
        {
            // CAN nodes are skipped in both directions. Example: in [C1, K1, K2, C2, K3], forward
            // from K2 skips C2 and gives K3, and backward from K3 gives K2. A null start or one
            // not in the tree gives index -1 and returns null.
            List<BaumKnoten> alle = [.. AlleKnoten()];
            int idx = alle.IndexOf(start!);
            if (idx < 0)
            {
                return null;
            }
            idx += forward ? 1 : -1;
            while (idx >= 0 && idx < alle.Count)
            {
                if (alle[idx].Key != null)
                {
                    return alle[idx];
                }
                idx += forward ? 1 : -1;
            }
            return null;
        }

        /// <summary>Nächster Baumknoten in der Anzeige-Reihenfolge (CAN-Knoten oder Schalter).</summary>
        public BaumKnoten? GetNextTreeNode(BaumKnoten knoten)
        {
            // Unlike the key search, this includes CAN nodes; the last node, or one not in the
            // tree, yields null.
            List<BaumKnoten> alle = [.. AlleKnoten()];
            int idx = alle.IndexOf(knoten);
            return idx < 0 || idx + 1 >= alle.Count ? null : alle[idx + 1];
        }

        public void RemoveTreeNode(BaumKnoten? knoten)
        {
            // A key node is removed from its parent's Kinder and a root from Knoten. A null
            // argument does nothing, and neither auswahl nor Ausgewaehlt is changed.
            if (knoten?.Eltern != null)
            {
                knoten.Eltern.Kinder.Remove(knoten);
            }
            else if (knoten != null)
            {
                Knoten.Remove(knoten);
            }
        }

        /// <summary>Baum nach Filteränderung neu aufbauen.</summary>
        void FilterGeaendert()
        {
            // Rebuilding with no key makes the first key of a qualifying node the selection,
            // applied like a click.
            FillKeyTree(null, ActModuleNr, true);
            OnPropertyChanged(nameof(FilterModuleBild));
            OnPropertyChanged(nameof(FilterTypBild));
        }

        partial void OnTbFilterKeysChanged(string value)
        {
            // A null value is treated as empty, and the text is passed lower-cased.
            KeyFilter.SetFilterText((value ?? string.Empty).ToLower());
            OnPropertyChanged(nameof(SuchBild));
            FillKeyTree(null, ActModuleNr, true);
        }

        /// <summary>
        /// The generated setter only runs OnTbFilterKeysChanged when the text actually changes, so
        /// clearing an already empty search does not rebuild.
        /// </summary>
        [RelayCommand]
        void SucheLeeren() => TbFilterKeys = string.Empty;

        [RelayCommand]
        void Qualitaet(ShowTreeNodeState zustand)
        {
            // The current key from the callback is kept, and the tree is rebuilt in that key's
            // module, or in the active module when there is no key.
            QualitaetsBildAktuell = QualitaetsBild(zustand);
            KeyFilter.SetShowState(zustand);
            Key? actKey = aktuelleTaste();
            FillKeyTree(actKey, actKey?.ModuleNr ?? ActModuleNr, true);
        }

        [RelayCommand]
        void FilterModule()
        {
            // Opening one filter popup always closes the other, so at most one is open at a time.
            FilterTypOffen = false;
            FilterModuleOffen = !FilterModuleOffen;
        }

        [RelayCommand]
        void FilterTypUmschalten()
        {
            FilterModuleOffen = false;
            FilterTypOffen = !FilterTypOffen;
        }

        [RelayCommand]
        async Task FilterEditAsync()
        {
            // Passes the keys currently shown in the tree, run through the filter once more, to
            // the edit form together with the filter.
            await FrmEditKeys.BearbeitenAsync(KeyFilter.GetFilterdKeys(
                [.. AlleKnoten().Where(k => k.Key != null).Select(k => k.Key!)]), KeyFilter);
        }

        /// <summary>
        /// Example output for two roots with 2 and 0 keys: "A (2) ; B (0) | Auswahl 'K1'", or "-"
        /// when nothing has been reported.
        /// </summary>
        public string TestBaum() =>
            string.Join(" ; ", Knoten.Select(k => k.Text + " (" + k.Kinder.Count + ")"))
            + " | Auswahl '" + (auswahl?.Text ?? "-") + "'";
    }

    /// <summary>
    /// Eintrag der Qualitätsansicht mit Bild.
    /// </summary>
    public record QualitaetsWahl(ShowTreeNodeState Zustand, string Text, string Bild);
}
