/*
 * Shows the product keys of the current module's CAN nodes as one panel per node, and supports
 * filtering, zoom, drag-and-drop reordering and moving, and opening the key edit dialog. ResetData
 * loads a clone of the module, restores the static show-all state and calls CreateDisplays, which
 * rebuilds every panel and wires its tile events. The three filter sub-view-models share the
 * single KeyFilter instance and rerun FilterPanels whenever it changes. Key operations go through
 * keyCtl or a KeyComponentsAssembly and then rebuild the panels. The Test methods drive the same
 * paths by panel index and sequence number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.Masken.Stammdaten.ProductKey;
using ObsaTra.Desktop.Masken.Stammdaten.Tasten;
using System.Collections.ObjectModel;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Tools;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
#pragma warning disable CS1591
    public partial class UcProductKeyListViewModel : MaskeViewModel
    {
        // Hilfsklasse für das Laden der im Dialog "Tasten bearbeiten" benutzten Daten.
        public KeyFilter KeyFilter { get; } = new KeyFilter();

        // Die künftig angezeigte yKey-Liste wird nach jeder Änderung der Einstellungen neu erstellt.
        public ObservableCollection<UltraLightPanelAnsicht> Panels { get; } = new();

        /// <summary>
        /// Search text; every change is lowercased into KeyFilter by OnTbFilterKeysChanged, so
        /// filtering is case-insensitive.
        /// </summary>
        [ObservableProperty] private string tbFilterKeys = string.Empty;

        /// <summary>
        /// Static, so it is shared by all instances and outlives a single view. It is written only
        /// when the user toggles ChkShowAll, and ResetData reads it back.
        /// </summary>
        private static bool showAllModules; // Static-Member zur Erhaltung des Status bei Öffnen/Schließen der Ansicht
        [ObservableProperty] private bool chkShowAll;
        /// <summary>
        /// Set only while ResetData restores ChkShowAll, so the change handler neither stores the
        /// value again nor triggers a second rebuild before the one ResetData does itself.
        /// </summary>
        private bool _laden;

        /// <summary>
        /// Always normalised through PageZoomWert before it is stored; every change goes through
        /// ZoomSetzen, which rebuilds all panels.
        /// </summary>
        [ObservableProperty] private double zoom;
        private Module? cloneModule; // Kopie des geladenen Moduls
        private readonly CanNodeCtl canNodeCtl;
        private readonly KeyCtl keyCtl;
        private readonly bool useDomain;
        private readonly HwPlattformEnum hwPlattform;

        // Events die nicht über Bindings implementiert sind ...

        // ... zum Aufräumen vor Anzeige-Neuaufbau
        public event EventHandler? PanelsNeuAufgebaut;

        /// <summary>
        /// Open state of the three filter popups; the toggle commands close the other two before
        /// flipping their own.
        /// </summary>
        [ObservableProperty] private bool filterModuleOffen;
        [ObservableProperty] private bool filterTypOffen;
        [ObservableProperty] private bool filterAdditionalOffen;

        public override bool KopfSichtbar => false;
        public override FussArt Fuss => FussArt.Keine;

        public string ChkShowAllText => $"{Ausgabetexte.All} {Ausgabetexte.MN_mniModule}";
        public string BtnFilterAdditionalText => Ausgabetexte.AdditionalFilterOn;

        // Steuerung der Filter

        public UcKeyFilterCanNodeViewModel FilterCanNode { get; }
        public UcKeyFilterTypeViewModel FilterTyp { get; }
        public UcKeyFilterAdditionalViewModel FilterAdditional { get; }

        /// <summary>
        /// Computed from TbFilterKeys, so OnTbFilterKeysChanged raises its change notification by
        /// hand.
        /// </summary>
        public string SuchBild => string.IsNullOrEmpty(TbFilterKeys) ? "Search_16px" : "Search_Cancel_16px";

        /// <summary>
        /// These icons depend on KeyFilter state rather than on observable fields, so FilterPanels
        /// raises their notifications after every filter run.
        /// </summary>
        public string FilterModuleBild => KeyFilter.IsFilterCanNodeOn() ? "Filter_On_16px" : "Filter_Off_16px";

        public string FilterTypBild => KeyFilter.IsFilterTypeOn() ? "Filter_On_16px" : "Filter_Off_16px";

        public string FilterAdditionalBild => KeyFilter.AttributeFilters.IsActive ? "Filter_On_16px" : "Filter_Off_16px";


        #region Konstruktion und Datenlade-Logik

        /// <summary>
        /// Controllers and the module-specific domain and platform settings are read once for the
        /// current module number; the starting zoom comes from the saved per-platform config value.
        /// </summary>
        public UcProductKeyListViewModel()
        {
            canNodeCtl = GetDataLoader().GetCanNodeCtl();
            keyCtl = GetDataLoader().GetKeyCtl();
            useDomain = GetDataLoader().GetDomainManager().UseDomain(GetActModuleNr());
            hwPlattform = GetDataLoader().GetHwPlattform(GetActModuleNr());
            Zoom = new PageZoomWert(ObsaTraConfig.Instance.GetPageZoom(hwPlattform)).Zoom;

            // All three filters get the same KeyFilter, so a change in any of them affects the
            // state that FilterPanels applies to every panel.
            FilterCanNode = new UcKeyFilterCanNodeViewModel(KeyFilter, true);
            FilterTyp = new UcKeyFilterTypeViewModel(KeyFilter, true);
            FilterAdditional = new UcKeyFilterAdditionalViewModel(KeyFilter, true);

            FilterCanNode.FilterGeaendert += (_, _) => FilterPanels();
            FilterTyp.FilterGeaendert += (_, _) => FilterPanels();
            FilterAdditional.FilterGeaendert += (_, _) => FilterPanels();
            // A close request from a popup clears only its own open flag.
            FilterCanNode.SchliessenGewuenscht += (_, _) => FilterModuleOffen = false;
            FilterTyp.SchliessenGewuenscht += (_, _) => FilterTypOffen = false;
            FilterAdditional.SchliessenGewuenscht += (_, _) => FilterAdditionalOffen = false;
        }
        
        // Neuanzeige der Seite
        public override void ResetData()
        {
            // Order matters: the quality filter state goes into KeyFilter first, the data is
            // loaded, ChkShowAll is restored under the _laden guard, and the display is built
            // exactly once at the end.
            KeyFilter.SetShowState(Qualitaetsfilter);            
            SetEditable(LoadData());
            _laden = true;
            ChkShowAll = showAllModules;
            _laden = false;
            CreateDisplays();
        }

        // Daten werden grundsätzlich aus der Datenbank geladen
        protected override SmartProduct LoadData()
        {
            // The reservoir product for FormConnector.DBKey is cloned, and that clone is both
            // returned to SetEditable and kept in cloneModule.
            cloneModule = Module.Clone(GetDataLoader().GetModuleCtl().GetReservoir().GetSmartProduct(FormConnector.DBKey, true)); // Für Moduldaten-Anzeige und Änderungserkennung
            return cloneModule;
        }

        // Durchführung des Ladens: Abholen der Daten aus dem Reservoir (speziell für MaskeViewModel)
        protected override void UpdateData()
        {
            // Keine Änderungsmöglichkeiten auf diesem Tab erforderlich
        }

        // Verzicht auf Eingabedaten: Nur auf DO_FillData reagieren (speziell für MaskeViewModel)
        public override bool SaveData()
        {
            // The list has nothing to save, so saving always reports success.
            return true;
        }

        // Ob etwas geändert wurde
        public override bool DataChanged()
        {
            // No edits happen on this view, so it never reports changes.
            return false;
        }

        #endregion


        #region Aufbau der Anzeigeelemente und Interaktion

        /// <summary>
        /// During ResetData the guard returns early; otherwise the choice is kept in the static
        /// field and all panels are rebuilt with the new module list.
        /// </summary>
        partial void OnChkShowAllChanged(bool value)
        {
            if (_laden) return;
            showAllModules = value;
            CreateDisplays();
        }

        partial void OnTbFilterKeysChanged(string value)
        {
            // A null value is treated as an empty string before lowercasing.
            KeyFilter.SetFilterText((value ?? string.Empty).ToLower());
            FilterPanels();
            OnPropertyChanged(nameof(SuchBild));
        }

        /// <summary>
        /// Clearing the property fires OnTbFilterKeysChanged, which reapplies the filters and
        /// resets the icon.
        /// </summary>
        [RelayCommand]
        private void SucheLeeren()
        {
            TbFilterKeys = string.Empty;
        }

        /// <summary>
        /// Rebuilds the panels from scratch; zoom, the show-all flag and every key change all end
        /// here.
        /// </summary>
        private void CreateDisplays()
        {
            // Erforderliche Daten
            var canNodes = ChkShowAll && !useDomain
                ? canNodeCtl.CrtListAllMainModules()
                : canNodeCtl.CrtListMainModules(ChkShowAll, GetActModuleNr());
            // With show-all on and no domain, all main modules are listed; otherwise
            // CrtListMainModules decides using the flag and the current module number.
            var modList = canNodeCtl.GetCanNodesForProductKeys(canNodes);
            var fontSize = ObsaTraConfig.Instance.GetDsp2800FontSize();

            // Aufräumen 
            PanelsNeuAufgebaut?.Invoke(this, EventArgs.Empty); // Aufräumen am konsumierenden Element
            // The event fires before Clear, so the consumer can tidy up while it still holds the
            // old panels.
            Panels.Clear();

            // Anzeige-Neuaufbau
            foreach (var canNode in modList)
            {
                // Every panel gets the current Zoom and the configured font size, which is why a
                // zoom change needs a full rebuild.
                var panel = new UltraLightPanelAnsicht(canNode, Zoom, fontSize);

                // Standardreaktion wie beim DoubleTapped aller einzelnen Tasten
                foreach (var k in panel.AlleKacheln)
                    k.DoubleTapped += (s, _) => TasteBearbeitenAsync(((TastenKachel)s!).Darstellung.Key);

                // Bereich neben der letzten Taste: Neue Taste anzeigen
                panel.NeueTasteGewuenscht += (s, _) => NeueTasteAsync((UltraLightPanelAnsicht)s!);

                // alle relevanten Tasten ziehbar machen
                foreach (var k in panel.Kacheln.Where(k => MuxKey.GetValidKeyTypeEnums().Contains(k.Darstellung.Key.Type) ||
                                                      k.Darstellung.Key.Type == KeyTypeEnum.NEW_EMPTY))
                    k.TasteAbgelegt += (quelle, ziel, block) => KeySwapDragDropAsync(quelle, ziel.Darstellung.Key, block);

                // Taste auf ein freies, nicht von Tasten belegtes Feld ablegen
                panel.TasteAufPanel += (p, quelle) => KeyMoveDragDropAsync(quelle, p.CanNode);

                // Only tiles whose key type is among MuxKey's valid types, or NEW_EMPTY, accept
                // drops; all tiles open the edit dialog on double tap.
                Panels.Add(panel);
            }

            // Filtering runs after all panels exist, so the shared height is taken over the
            // complete set.
            FilterPanels();
            FilterCanNode.SetCanNodes(modList);
        }

        // Ausblenden nicht benötigter Panels zur vorherigen Auswahl
        private void FilterPanels()
        {
            // Filter anwenden
            foreach (var p in Panels) p.Filtern(KeyFilter);

            // Panelhöhen anpassen
            var size = Math.Max(40, Panels.Select(p => p.InhaltsHoehe).DefaultIfEmpty(0).Max());
            // Every panel gets the largest content height, with 40 as the minimum; contents of 120
            // and 80 give 120 for both, and no panels gives 40.
            foreach (var p in Panels) p.Height = size;

            // The count covers only non-empty keys shown in visible panels.
            AnzahlText = $"{Ausgabetexte.Count} {GetKeys(false, false).Count}";

            OnPropertyChanged(nameof(FilterModuleBild));
            OnPropertyChanged(nameof(FilterTypBild));
            OnPropertyChanged(nameof(FilterAdditionalBild));
        }

        /// <summary>
        /// With both flags false, hidden panels, hidden keys and empty places are skipped.
        /// </summary>
        private List<Key> GetKeys(bool incEmpty, bool incNotVisible)
        {
            return Panels.Where(p => incNotVisible || p.IsVisible).SelectMany(p => p.Keys(incEmpty, incNotVisible)).ToList();
        }

        #endregion


        #region Zoom und Filter

        /// <summary>
        /// Steps of 0.1; ZoomSetzen normalises the result and persists it.
        /// </summary>
        [RelayCommand]
        private void ZoomPlus()
        {
            ZoomSetzen(Zoom + 0.1, true);
        }

        [RelayCommand]
        private void ZoomMinus()
        {
            ZoomSetzen(Zoom - 0.1, true);
        }

        /// <summary>
        /// If normalisation leaves the value unchanged, for example when a step goes past a limit
        /// that PageZoomWert enforces, the method returns without rebuilding or saving. Only with
        /// speichern is the value written to the config for this hardware platform and saved.
        /// </summary>
        public void ZoomSetzen(double wert, bool speichern)
        {
            var neu = new PageZoomWert(wert).Zoom;
            if (neu == Zoom) return;

            Zoom = neu;
            CreateDisplays();

            if (!speichern) return;
            ObsaTraConfig.Instance.SetPageZoom(Zoom, hwPlattform);
            ObsaTraConfig.Instance.SaveConfig();
        }

        // Umschalten der geöffneten Filterungs-Anzeige zwischen den Möglichkeiten (immer nur eine offen)
        [RelayCommand]
        private void FilterModule()
        {
            // Closing the other two first means at most one popup ends up open after this command.
            FilterTypOffen = false;
            FilterAdditionalOffen = false;
            FilterModuleOffen = !FilterModuleOffen;
        }
        
        [RelayCommand]
        private void FilterTypUmschalten()
        {
            FilterModuleOffen = false;
            FilterAdditionalOffen = false;
            FilterTypOffen = !FilterTypOffen;
        }
        
        [RelayCommand]
        private void FilterAdditionalUmschalten()
        {
            FilterTypOffen = false;
            FilterModuleOffen = false;
            FilterAdditionalOffen = !FilterAdditionalOffen;
        }

        // Wird bei Anzeige des Edit-Dialogs aufgerufen, damit kontexttabellen-Auswahl nicht interferiert
        public void SetFilterVisible()
        {
            // Closes the module and type popups only.
            FilterModuleOffen = false;
            FilterTypOffen = false;
        }

        #endregion


        #region Tasteninteraktion

        [RelayCommand]
        private async Task EditAsync()
        {
            // The popups are closed before the dialog opens, so the two don't interfere.
            SetFilterVisible(); // sonst interferieren sich Dialog und Filter
            // The dialog receives the non-empty keys currently shown in visible panels along with
            // the shared filter; panels are rebuilt only when it returns true.
            if (await FrmEditKeys.BearbeitenAsync(GetKeys(false, false), KeyFilter)) CreateDisplays();
        }
        
               
        // die wirklich angezeigte Taste
        private Key? AngezeigteTaste(Key key)
        {
            // Finds the tile's own key instance by matching module number, Id, bus id of the CAN
            // node and sequence number; returns null when nothing matches.
            return Panels.SelectMany(p => p.Kacheln).Select(k => k.Darstellung.Key).FirstOrDefault(k =>
                k.ModuleNr == key.ModuleNr &&
                k.Id == key.Id &&
                k.CanNode?.BusId == key.CanNode?.BusId &&
                k.SequenceNumber == key.SequenceNumber);
        }

        // Drag & Drop auf das selbe Modul: Tausch der Reihenfolgenummern (mit. Löschung eventuell vorhandener !BLOCK-YKeys)
        public async Task KeySwapDragDropAsync(Key quelle, Key ziel, bool block)
        {
            // A block move shifts keys through MoveKeysUpOrDown, using the displayed instance when
            // one is found; otherwise the sequence numbers are swapped against a clone of the
            // target. Either way, the view is rebuilt afterwards.
            if (block)
            {
                var result = keyCtl.MoveKeysUpOrDown(AngezeigteTaste(quelle) ?? quelle, ziel);
                // Errors are shown in a dialog, but the rebuild after this still runs.
                if (result.HasError()) await Dialog.ZeigeAsync(result.MessageText, Ausgabetexte.Error);
            }
            else
                if (!keyCtl.SwapSequenceNumber(quelle, Key.Clone(ziel), true, out var message))
                    await Dialog.ZeigeAsync(message.HasError() ? message.MessageText : Ausgabetexte.SwapKeysFailed, Ausgabetexte.Error);

            // Aktuell angezeigtes NICHT aktualisieren, da es dann das falsche verschieben würde
            CreateDisplays();
        }

        // Drag & Drop zwischen Modulen
        public async Task KeyMoveDragDropAsync(Key keyQuelle, CanNode canNode)
        {
            // Reports a missing source key and stops before anything is built.
            if (keyQuelle == null)
            {
                await Dialog.ZeigeAsync(Ausgabetexte.DragDropErrorSource, Ausgabetexte.Error);
                return;
            }

            // The new key copies the source data, then gets the target node and int.MinValue as
            // its node-related value, Id and sequence number until real values are assigned below.
            var neuerKey = new Key(canNode.ModuleNr);
            neuerKey.Update(keyQuelle);
            neuerKey.SetCanNode(canNode, int.MinValue);
            neuerKey.Id = int.MinValue;
            neuerKey.SequenceNumber = int.MinValue;

            // The same bus id means the drop landed on the source's own node, so nothing happens
            // and no message is shown.
            if (keyQuelle.GetBusId().Equals(neuerKey.GetBusId())) return; // Verschiebung auf die selbe Position

            // Takes the next free sequence number on the target node; if that exceeds the maximum
            // for the key, an error is shown and nothing is saved.
            var nextSequence = keyCtl.GetNextAvailableSequenceNumber(neuerKey.ModuleNr, neuerKey.CanNode, MuxKey.GetValidKeyTypeEnums());
            if (keyCtl.ExceedsMaxSequence(nextSequence, neuerKey))
            {
                await Dialog.ZeigeAsync($"{Ausgabetexte.KeySequence} {Ausgabetexte.MaxCreditSizeReached}", Ausgabetexte.Error);
                return;
            }

            neuerKey.SequenceNumber = nextSequence;
            // The assembly is built from the source key and then moved to the target node and the
            // new sequence number, so validation checks the key at its new place.
            var keyCaller = new KeyComponentsAssembly(keyQuelle);
            keyCaller.SetCanNode(neuerKey.CanNode);
            keyCaller.SetSequenceNumber(neuerKey.SequenceNumber);
            var check = keyCaller.Validate(false);

            if (check.HasError()) // Check braucht Setzen der zusätzlichen Daten
            {
                await Dialog.ZeigeAsync(check.GetMessageErrorWarning(false, 5), Ausgabetexte.Error_Data);
                return;
            }

            // The view is rebuilt only after a successful save; a failed save shows a database
            // error.
            if (keyCaller.SaveData()) CreateDisplays();
            else await Dialog.ZeigeAsync(Ausgabetexte.ErrorInDbFound, Ausgabetexte.Error);
        }

        /// <summary>
        /// Event-handler-shaped wrappers; each starts its async counterpart without awaiting it.
        /// </summary>
        private void KeyDoubleClick(object? sender, Avalonia.Input.TappedEventArgs e)
        {
            TasteBearbeitenAsync(((TastenKachel)sender!).Darstellung.Key);
        }

        private void NeueTaste(object? sender, EventArgs e)
        {
            NeueTasteAsync((UltraLightPanelAnsicht)sender!);
        }

        private void KeySwapDragDrop(Key quelle, TastenKachel ziel, bool block)
        {
            KeySwapDragDropAsync(quelle, ziel.Darstellung.Key, block);
        }

        private void KeyMoveDragDrop(UltraLightPanelAnsicht p, Key quelle)
        {
            KeyMoveDragDropAsync(quelle, p.CanNode);
        }

        /// <summary>
        /// Finds the source (cloned) and target keys by sequence number in one panel, clears the
        /// remembered dialog text, then returns the last dialog text or "-". First throws if either
        /// number is absent.
        /// </summary>
        public async Task<string> TestZiehen(int panel, int seqQ, int seqZ, bool block)
        {
            var xkeys = Panels[panel].Kacheln.Select(k => k.Darstellung.Key).ToList();
            Dialog.MerkeText(null);
            await KeySwapDragDropAsync(Key.Clone(xkeys.First(k => k.SequenceNumber == seqQ)), xkeys.First(k => k.SequenceNumber == seqZ), block);
            return $"Meldung: {Dialog.LetzterText ?? "-"}";
        }

        /// <summary>
        /// Moves the key with sequence seqQ from panel panelQ onto the node of panel panelZ.
        /// </summary>
        public async Task TestAufPanel(int panelQ, int seqQ, int panelZ)
        {
            var xkeys = Panels[panelQ].Kacheln.Select(k => k.Darstellung.Key).ToList();
            await KeyMoveDragDropAsync(Key.Clone(xkeys.First(k => k.SequenceNumber == seqQ)), Panels[panelZ].CanNode);
        }

        // Öffnen des Taste-Bearbeiten-Dialogs. Bei angelegt werden und Änderung die Ansicht neu erstellt.
        // Nur einfache Datenänderungen werden direkt in diesen Listen angezeigt (Name, Info, evtl. noch ZNr)
        public async Task TasteBearbeitenAsync(Key? key)
        {
            // A null key opens nothing.
            if (key == null)
                return;

            // A key whose Id is int.MinValue is not yet saved, so the view is always rebuilt
            // afterwards; the first dialog callback can also request a rebuild.
            var neuAufbau = key.Id == int.MinValue;

            // The second callback sets the product preset from the event's source key.
            var angelegt = await FrmProductKey.OeffnenAsync(key,
                false,
                _ => neuAufbau = true,
                e => FormConnector?.SetSmartProductPreset(e.Quelle));

            if (neuAufbau)
                CreateDisplays();

            // After a key is created with a non-empty DBKey, it is reloaded from the database and
            // set as the preset.
            if (angelegt && !key.DBKeyIsEmpty())
                FormConnector?.SetSmartProductPreset(keyCtl.GetKey(key.DBKey));
        }

        // Starten des Erstellens einer neuen Taste
        private Task NeueTasteAsync(UltraLightPanelAnsicht panel)
        {
            // The key gets int.MinValue as its Id argument and type NEW_EMPTY on the panel's node,
            // so TasteBearbeitenAsync rebuilds the view after the dialog.
            var key = keyCtl.CreateNewKey(int.MinValue, panel.CanNode, KeyTypeEnum.NEW_EMPTY);
            InitDataManager.Instance.InitKey(key, -1);
            return TasteBearbeitenAsync(key);
        }

        /// <summary>
        /// Opens the key with the given sequence number in the given panel; First throws if the
        /// number is not there.
        /// </summary>
        public Task TestTasteOeffnen(int panel, int seq)
        {
            var k = Panels[panel].Kacheln.Select(k => k.Darstellung.Key).First(k => k.SequenceNumber == seq);
            return TasteBearbeitenAsync(k);
        }

        public Task TestNeueTaste(int panel)
        {
            return NeueTasteAsync(Panels[panel]);
        }

        #endregion


        #region Testfunktionen

        /// <summary>
        /// A one-line state summary with the count, the zoom in invariant culture (1.0, never 1,0),
        /// and per panel its visibility, visible and total pages, visible tiles and size.
        /// </summary>
        public string TestZustand()
        {
            return $"{AnzahlText} | Zoom {Zoom.ToString("0.0", CultureInfo.InvariantCulture)} | " +
                   $"{string.Join(" ; ", Panels.Select(p => $"{p.CanNode.DisplayMember}{(p.IsVisible ? "" : " (aus)")}: {p.Seiten.Count(s => s.IsVisible)}/{p.Seiten.Count} Seiten, {p.Kacheln.Count(k => k.IsVisible)} Tasten, {p.Width}x{p.Height}"))}" +
                   $"";
        }

        /// <summary>
        /// Summarises the module checkboxes, whether the type filter is on with checked and total
        /// entries, the additional filter state, and the three icon names.
        /// </summary>
        public string TestFilter()
        {
            return $"Module [{string.Join(", ", FilterCanNode.Eintraege.Select(h => (h.Checked ? "x " : "- ") + h.Text))}] an={FilterCanNode.IsFilterCanNodeOn()} | " +
                   $"Typen an={FilterTyp.IsFilterTypeOn()} ({FilterTyp.Eintraege.Count(h => h.Checked)}/{FilterTyp.Eintraege.Count}) | " +
                   $"Weitere an={KeyFilter.AttributeFilters.IsActive} | " +
                   $"Bilder {FilterModuleBild}/{FilterTypBild}/{FilterAdditionalBild}";
        }

        /// <summary>
        /// Checking an entry is expected to raise that filter's FilterGeaendert and so rerun
        /// FilterPanels.
        /// </summary>
        public void TestModulHaken(int index, bool an) => FilterCanNode.Eintraege[index].Checked = an;

        public void TestTypKeine() => FilterTyp.KeineCommand.Execute(null);

        public void TestTypAlle() => FilterTyp.AlleCommand.Execute(null);

        /// <summary>
        /// First throws if no entry has exactly this text.
        /// </summary>
        public void TestTypHaken(string text, bool an) => FilterTyp.Eintraege.First(h => h.Text == text).Checked = an;

        public string TestTypen() => string.Join(", ", FilterTyp.Eintraege.Select(h => h.Text));

        /// <summary>
        /// Delegates the named attribute setting to the additional filter and returns its result
        /// text.
        /// </summary>
        public string TestWeitere(string name, bool an, string text)
        {
            return FilterAdditional.TestSetze(name, an, text);
        }

        public void TestWeitereKeine() => FilterAdditional.KeineCommand.Execute(null);

        /// <summary>
        /// Runs the generated command for EditAsync, so the real dialog opens.
        /// </summary>
        public Task TestEditAsync()
        {
            return EditCommand.ExecuteAsync(null);
        }

        /// <summary>
        /// Lists the visible tiles of one panel as sequence number plus display text.
        /// </summary>
        public string TestTasten(int panel) => string.Join(", ", Panels[panel].Kacheln.Where(k => k.IsVisible).Select(k => $"#{k.Darstellung.Key.SequenceNumber} {k.Darstellung.Key.DisplayMember}"));

        #endregion
    }
}
