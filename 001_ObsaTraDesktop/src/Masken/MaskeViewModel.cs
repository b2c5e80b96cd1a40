/*
 * Base view model for an edit form: it holds the UI-bound state flags, drives loading, display,
 * validation and saving through abstract and virtual hooks, and exposes commands for save, cancel,
 * new, delete, duplicate, template and special actions. Starten (or StartenAlsPopup) links the
 * form to a menu node, then ResetData loads, displays and validates the data, and
 * DataChangedPruefen refreshes the change flag. Validation results in TaltanorMessageContainer
 * fill _ungueltigeFelder, and together with the DatenGeaendert flag and the callbacks in
 * _feldVergleiche they decide the marker that Marke shows for each tracked field. When a menu has
 * more than one tile selected, the form is locked to bulk deletion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model;
using System.Threading.Tasks;
using ObsaTra.DataManager;
using ObsaTra.Model.Mux;

namespace ObsaTra.Desktop.Masken
{
    public abstract partial class MaskeViewModel : ViewModelBase
    {
        [ObservableProperty] private bool _editierbar = true;
        [ObservableProperty] private bool _neuAnlageModus = false;
        [ObservableProperty] private bool _datenGeaendert = false;
        [ObservableProperty] private bool _neuSichtbar = false;
        [ObservableProperty] private bool _loeschenSichtbar = false;
        [ObservableProperty] private bool _speichernSichtbar = true;
        [ObservableProperty] private bool _abbrechenSichtbar = true;
		[ObservableProperty] private string _anzahlText;
        [ObservableProperty] private bool _duplikatSichtbar = false;
        /// <summary>
        /// The template icon is derived from this mode, so a change also raises a change
        /// notification for VorlageBild.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(VorlageBild))] private VorlagenModus _vorlageModus;
        [ObservableProperty] private bool _vorlageSichtbar = false;
        [ObservableProperty] private bool _spezialSichtbar = false;
        /// <summary>
        /// LoeschenErlaubt is computed from this flag and MehrfachGesperrt, so changing either one
        /// refreshes it.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(LoeschenErlaubt))] private bool _fremdesModul = false;
        [ObservableProperty, NotifyPropertyChangedFor(nameof(LoeschenErlaubt))] private bool _mehrfachGesperrt = false;

        /// <summary>
        /// Maps a label name to an optional control name and a callback that reports whether the
        /// field differs from its loaded value. Registering the same label again replaces the
        /// earlier entry.
        /// </summary>
        private readonly Dictionary<string, (string Control, Func<bool> Geaendert)> _feldVergleiche = [];
        /// <summary>
        /// Field names that carried an ERROR message at the last HighlightInvalidControls call. The
        /// set is cleared on every call.
        /// </summary>
        private readonly HashSet<string> _ungueltigeFelder = [];

        /// <summary>
        /// Receives one marker per tracked label: 2 for invalid, 1 for changed, 0 for neither.
        /// </summary>
        public FeldMarken Marke { get; } = new FeldMarken();

        /// <summary>
        /// Only assigned when SetFormConnector gets a non-null node. A null call leaves the
        /// previous value in place.
        /// </summary>
        public MenueKnoten FormConnector { get; private set; }
        public string WikiPage { get; private set; }
        /// <summary>
        /// Created on first use with an empty name by SetHeaderInfos or DataValid, and reused after
        /// that.
        /// </summary>
        protected TaltanorMessageContainer TaltanorMessageContainer { get; set; }
        
        public event EventHandler DatenGespeichert;
        public event Action<TaltanorMessageContainer, SmartProduct> KopfInfo;
        public event EventHandler NeustartNoetig;

        protected void NeustartAnfordern() =>
            NeustartNoetig?.Invoke(this, EventArgs.Empty);

        public bool PopupMode { get; protected set; } = false;

        /// <summary>
        /// Called with true when a popup ends with a result (PopupBeenden) and with false when it
        /// is cancelled or closed.
        /// </summary>
        public Action<bool> PopupSchliessen { get; set; }

        public SmartProduct PopupErgebnis { get; protected set; }

        public MenueKnoten PopupKnoten { get; protected set; }

        public virtual (int Breite, int Hoehe) PopupGroesse => (0, 0);

        public virtual string PopupKopfText => null;

        public virtual bool PopupAbbrechenSichtbar => true;

        public virtual bool PopupMitKopfUndFuss => true;

        public ShowTreeNodeState Qualitaetsfilter { get; set; }

        public virtual bool KopfSichtbar => true;
        public virtual FussArt Fuss => FussArt.SpeichernAbbrechen;
        public bool FussSichtbar => Fuss != FussArt.Keine;
        public virtual string LoeschenText => Ausgabetexte.Delete;

        /// <summary>
        /// The create icon is shown only for Aufzeichnen. Both Aus and Abspielen show the apply
        /// icon.
        /// </summary>
        public string VorlageBild => VorlageModus == VorlagenModus.Aufzeichnen ? 
                                        "CreateTemplate_On_32px" :
                                        "ApplyTemplate_On_32px";

        /// <summary>
        /// The result goes to SetEditable. A null result leaves editability as it was.
        /// </summary>
        protected abstract SmartProduct LoadData();

        protected abstract void UpdateData();

        public abstract bool SaveData();

        protected void SetTemplateMode(VorlagenModus modus, bool sichtbar)
        {
            VorlageSichtbar = sichtbar;
            VorlageModus = modus;
        }

        [RelayCommand] 
        private Task Vorlage() => VorlageKlickAsync();

#pragma warning disable S1172
        protected virtual Task VorlageKlickAsync() => Task.CompletedTask;
#pragma warning restore S1172

        public virtual string SpezialText => null;
        public virtual string SpezialBild => null;

        [RelayCommand]
        private Task Spezial() => SpezialKlickAsync();

#pragma warning disable S1172
        protected virtual Task SpezialKlickAsync() => Task.CompletedTask;
#pragma warning restore S1172



        protected DataLoader GetDataLoader() =>
          DataLoaderFactory.Instance.GetDataLoader();

        protected short GetActModuleNr() =>
            DataLoaderFactory.Instance.GetActiveModuleNr();

        /// <summary>
        /// Links the form to its menu node and sets editability from the node's key.
        /// </summary>
        public void SetFormConnector(MenueKnoten formConnector)
        {
            // Without a node, the form becomes read-only but is not flagged as belonging to a
            // foreign module.
            if (formConnector == null)
            {
                Editierbar = false;
                FremdesModul = false;
                return;
            }

            FormConnector = formConnector;
            WikiPage = formConnector.WikiPage;
            if (FormConnector.DBKey != null)
                SetEditable(FormConnector.DBKey.ModuleNr);
            else
            {
                // A node without a key gets a fresh DBKey, which changes the shared node object,
                // and the form stays editable.
                FormConnector.DBKey = new DBKey();
                Editierbar = true;
                FremdesModul = false;
            }
        }

        protected void SetEditable(SmartProduct smartProduct)
        {
            if (smartProduct != null)
                SetEditable(smartProduct.ModuleNr);
        }

        protected void SetEditable(bool editierbar)
        {
            Editierbar = editierbar;
            FremdesModul = false;
        }

        /// <summary>
        /// Editability depends on whether the record's module can be edited from the active module.
        /// Whatever is not editable is treated as foreign.
        /// </summary>
        private void SetEditable(short moduleNr)
        {
            Editierbar = MuxModule.IsEditableInModule(moduleNr, DataLoaderFactory.Instance.GetActiveModuleNr());
            FremdesModul = !Editierbar;
        }

        /// <summary>
        /// Deletion is blocked for foreign-module records, but an active multiselect lock allows it
        /// again. Example: FremdesModul true and MehrfachGesperrt false gives false, while
        /// MehrfachGesperrt true gives true.
        /// </summary>
        public bool LoeschenErlaubt => !FremdesModul || MehrfachGesperrt;

        protected virtual void DisplayData()
        {
        }

        /// <summary>
        /// A subclass that does not override this always reports changes, so cancelling and closing
        /// always ask before discarding.
        /// </summary>
        public virtual bool DataChanged() => true;

        protected virtual bool DataValid() => true;

        public virtual void SetNewEditMode(bool newEntryMode)
        {
            // Entering new-entry mode clears the header by raising KopfInfo with null for both
            // container and product.
            NeuAnlageModus = newEntryMode;
            if (newEntryMode)
                KopfInfo?.Invoke(null, null);
        }

        /// <summary>
        /// Sets footer buttons for three cases. An existing record shows Save and Cancel, plus New
        /// and Delete outside new-entry mode. A new entry without a record shows only Save and
        /// Cancel. With neither, only New is shown.
        /// </summary>
        protected void SetButtonFooter(bool exists, bool newEntryMode)
        {
            if (exists)
            {
                NeuSichtbar = !newEntryMode;
                SpeichernSichtbar = true;
                AbbrechenSichtbar = true;
                LoeschenSichtbar = !newEntryMode;
            }
            else if (newEntryMode)
            {
                SpeichernSichtbar = true;
                AbbrechenSichtbar = true;
                NeuSichtbar = false;
                LoeschenSichtbar = false;
            }
            else
            {
                NeuSichtbar = true;
                AbbrechenSichtbar = false;
                LoeschenSichtbar = false;
                SpeichernSichtbar =  false;
            }
        }

        protected void SetHeaderInfos(SmartProduct smartProduct) 
        {
            TaltanorMessageContainer ??= new TaltanorMessageContainer("");
            KopfInfo?.Invoke(TaltanorMessageContainer, smartProduct);
        }

        protected void SetHeaderInfo(TaltanorMessageContainer container, SmartProduct smartProduct)
            => KopfInfo?.Invoke(container, smartProduct);

        /// <summary>
        /// Rebuilds the invalid-field set from ERROR messages that name a field and then refreshes
        /// the markers. A null or error-free container clears every invalid marker.
        /// </summary>
        protected void HighlightInvalidControls(TaltanorMessageContainer container)
        {
            _ungueltigeFelder.Clear();

            if (container != null && container.HasError())
            {
                foreach (var message in container.Messages)
                {
                    if (message.MessageType == MessageType.ERROR && !string.IsNullOrEmpty(message.MessageField))
                        _ungueltigeFelder.Add(message.MessageField);
                }
            }

            AktualisiereFeldMarken();
        }

        /// <summary>
        /// Picks the text to display: a non-null field value wins. For null, new-entry mode gives
        /// an empty string and edit mode keeps the previous text. Example: Text(null, "Alt") gives
        /// "" in new-entry mode and "Alt" otherwise.
        /// </summary>
        protected string Text(string feld, string bisher)
        {
            if (feld == null)
                return NeuAnlageModus ? "" : bisher;

            return feld;
        }

        protected ButtonMenue Menue => FormConnector?.Menue;

        /// <summary>
        /// Leaves new-entry mode first, then loads and sets editability, displays and validates.
        /// The parameterless DataValid result is ignored here. Multiselect state is applied last.
        /// </summary>
        public virtual void ResetData()
        {
            SetNewEditMode(false);
            SetEditable(LoadData());
            DisplayData();
            DataValid();
            ApplyMultiselectState();
        }

        /// <summary>
        /// Multiselect support is switched on in the menu before the first reset, and only when the
        /// subclass allows it.
        /// </summary>
        public void Starten(MenueKnoten formConnector)
        {
            SetFormConnector(formConnector);

            if (Menue != null && MehrfachauswahlErlaubt)
                Menue.SetSupportMultiselect();

            ResetData();
            DataChangedPruefen();
        }

        /// <summary>
        /// Unlike Starten, this skips leaving new-entry mode, the validation step and the
        /// multiselect handling.
        /// </summary>
        public void StartenAlsPopup(MenueKnoten formConnector)
        {
            PopupMode = true;
            SetFormConnector(formConnector);
            SetEditable(LoadData());
            DisplayData();
            DataChangedPruefen();
        }

        protected void PopupBeenden(SmartProduct ergebnis)
        {
            PopupErgebnis = ergebnis;
            PopupSchliessen?.Invoke(true);
        }

        /// <summary>
        /// Clears earlier messages unless keepPriorMessages is set, but only when a validator
        /// exists. It runs the validator, then always updates the header and field highlighting.
        /// The result is true when the container holds no error.
        /// </summary>
        protected bool DataValid(SmartProduct smartProduct, bool keepPriorMessages = false, bool zeigeFehler = false)
        {
            TaltanorMessageContainer ??= new TaltanorMessageContainer("");

            if (FormConnector?.TaltanorValidator != null)
            {
                if (!keepPriorMessages)
                    TaltanorMessageContainer.Clear();
                FormConnector.TaltanorValidator.Validate(smartProduct, TaltanorMessageContainer);
            }

            KopfInfo?.Invoke(TaltanorMessageContainer, smartProduct);
            HighlightInvalidControls(TaltanorMessageContainer);

            // The error dialog only appears when zeigeFehler is set and there are errors. Its
            // caption puts the product's type name in place of {0}.
            if (zeigeFehler && TaltanorMessageContainer.HasError())
                Dialog.ZeigeAsync(TaltanorMessageContainer.GetMessageErrorWarning(false),
                           Ausgabetexte.InvalidThing.Replace("{0}", smartProduct?.GetType().ToString()),
                           DialogKnoepfe.Ok);
            return !TaltanorMessageContainer.HasError();
        }

        /// <summary>
        /// Refuses to save while the multiselect lock is active. DatenGespeichert fires only after
        /// a successful save, but the change flag and markers are refreshed either way.
        /// </summary>
        public bool SaveDataAndNotify()
        {
            if (MehrfachGesperrt)
                return false;

            bool ok = SaveData();
            if (ok)
                DatenGespeichert?.Invoke(this, EventArgs.Empty);
            DataChangedPruefen();
            return ok;
        }

        /// <summary>Takt, in dem die Fenster <see cref="DataChangedPruefen"/> aufrufen.</summary>
        public const int DataChangedIntervallMs = 500;

        public void DataChangedPruefen()
        {
            // Without a menu node the form never counts as changed, whatever DataChanged says.
            bool geaendert = FormConnector != null && DataChanged();
            DatenGeaendert = geaendert;
            AktualisiereFeldMarken();
        }

        [RelayCommand] private Task Speichern() => SpeichernAsync();
        
        /// <summary>
        /// NachSpeichernAsync runs even when the save failed or was refused. The returned value is
        /// the save outcome.
        /// </summary>
        public async Task<bool> SpeichernAsync()
        {
            await VorSpeichernAsync();
            var gespeichert = SaveDataAndNotify();
            await NachSpeichernAsync();
            return gespeichert;
        }

        protected void DatenGespeichertMelden() =>
            DatenGespeichert?.Invoke(this, EventArgs.Empty);

#pragma warning disable S1172
        protected virtual Task VorSpeichernAsync() => Task.CompletedTask;
#pragma warning restore

#pragma warning disable S1172
        protected virtual Task NachSpeichernAsync() => Task.CompletedTask;
#pragma warning restore

        [RelayCommand]
        private async Task Abbrechen()
        {
            // Changed data needs confirmation. Any answer other than Ja keeps the form as it is.
            if (DataChanged())
            {
                var frage = await Dialog.ZeigeAsync(Ausgabetexte.DatenAenderungenVerwerfen, Ausgabetexte.Warning, DialogKnoepfe.JaNein);
                if (frage != DialogErgebnis.Ja)
                    return;

                // In popup mode, a confirmed cancel closes the popup with false and skips
                // reloading.
                if (PopupMode && PopupSchliessen != null)
                {
                    PopupSchliessen(false);
                    return;
                }
            }
            ResetData();
            DataChangedPruefen();
        }

        /// <summary>
        /// After a new entry is added, the change flag is refreshed and focus moves to the field
        /// set for new entries, if one is configured.
        /// </summary>
        [RelayCommand] private async Task Neu() { await AddNewEntryAsync(); DataChangedPruefen(); var fokus = NeuFokus; if (fokus != null) SetFirstFocused(fokus); }

        /// <summary>
        /// Type name without the "ViewModel" suffix, used as the key for focus lookup. Example:
        /// "KundeViewModel" gives "Kunde". A name without the suffix is returned unchanged.
        /// </summary>
        protected string TaltanorName
        {
            get
            {
                if (!GetType().Name.EndsWith("ViewModel"))
                    return GetType().Name;
                string name = GetType().Name;
                return name[..^"ViewModel".Length];
            }
        }

        public virtual string ErsterFokus => Tastatur.FokusBeimAnzeigen(TaltanorName);
        public virtual string NeuFokus => Tastatur.FokusBeiNeuanlage(TaltanorName);

        public event Action<string> FokusAnfordern;

        /// <summary>
        /// With no name given, it falls back to ErsterFokus. Nothing is raised when both are null.
        /// </summary>
        protected void SetFirstFocused(string name = null)
        {
            name ??= ErsterFokus;
            if (name != null)
                FokusAnfordern?.Invoke(name);
        }

        protected virtual bool MehrfachauswahlErlaubt => false;

        public event Action<string> KopfZusatz; 
        
        protected void SetKopfZusatz(string zusatz) => 
            KopfZusatz?.Invoke(zusatz);

        /// <summary>
        /// Counts as active only with more than one selected tile. A single selection is normal
        /// editing.
        /// </summary>
        protected bool IsMultiselectActive() =>
            Menue != null && Menue.GetSelected().Count > 1;

        /// <summary>
        /// Selected tiles whose product is of type T. The result is an empty list when there is no
        /// menu.
        /// </summary>
        protected List<ButtonKachel> GetMultiselectButtons<T>() where T : SmartProduct =>
            Menue?.GetSelected().Where(k => k.Produkt is T).ToList() ?? [];

        protected virtual void ApplyMultiselectState() 
        {
        }

        /// <summary>
        /// With more than one tile selected, it locks the form and shows the count in the header
        /// addition and as an info message. It hides every footer action except Delete, which stays
        /// visible only if anyDeletable. Otherwise an existing lock is released and the header
        /// addition cleared. Only the lock flag and header addition are reset here.
        /// </summary>
        protected void ApplyMultiselectLock(bool anyDeletable)
        {
            int anzahl = Menue?.GetSelected().Count ?? 0;

            if (anzahl > 1)
            {
                MehrfachGesperrt = true;

                string zusatz = string.Format(Ausgabetexte.EntriesSelected, anzahl);
                KopfZusatz?.Invoke(zusatz);

                var kopfHinweis = new TaltanorMessageContainer("Multiselect");
                kopfHinweis.Add(MessageType.INFO, zusatz + " - " + Ausgabetexte.MultiSelectionOnlyDelete);
                KopfInfo?.Invoke(kopfHinweis, null);

                SpeichernSichtbar = false;
                AbbrechenSichtbar = false;
                NeuSichtbar = false;
                DuplikatSichtbar = false;
                SpezialSichtbar = false;
                LoeschenSichtbar = anyDeletable;
            }
            else if (MehrfachGesperrt)
            {
                MehrfachGesperrt = false;
                KopfZusatz?.Invoke(null);
            }
        }

        /// <summary>
        /// One candidate for bulk deletion. It is deletable exactly when BlockedReason is null.
        /// </summary>
        protected sealed class MultiselectDeleteEntry
        {
            public ButtonKachel Kachel { get; }
            public SmartProductCtl Ctl { get; }
            public SmartProduct SmartProduct { get; }
            public string BlockedReason { get; }
            public bool IsDeletable => BlockedReason == null;

            public MultiselectDeleteEntry(ButtonKachel kachel, SmartProductCtl ctl, SmartProduct smartProduct,
                                          string blockedReason = null)
            {
                Kachel = kachel;
                Ctl = ctl;
                SmartProduct = smartProduct;
                BlockedReason = blockedReason;
            }
        }

        /// <summary>
        /// Splits entries into deletable and blocked ones. If none can be deleted, it shows the
        /// blocked reasons and returns null. Otherwise it asks for confirmation and deletes each
        /// entry, removing the tiles that succeed. It returns the deleted entries, or null if the
        /// user does not answer Ja.
        /// </summary>
        protected async Task<List<MultiselectDeleteEntry>> DeleteMultiselectAsync(string caption, List<MultiselectDeleteEntry> entries)
        {
            var deletable = entries.Where(x => x.IsDeletable).ToList();
            var blocked = entries.Where(x => !x.IsDeletable)
                .Select(x => GetMultiselectEntryText(x) + ": " + x.BlockedReason)
                .ToList();

            if (deletable.Count == 0)
            {
                await FormUtils.ShowInfoAsync(Ausgabetexte.MultiselectNothingDeletable + Environment.NewLine + GetLimitedLines(blocked));
                return null;
            }

            var queue = new ReportQueue();
            queue.Add(Ausgabetexte.AskDelete);
            queue.Add("");
            // In this first pass Delete gets a ReportQueue, and the queue's text becomes the
            // confirmation question.
            foreach (var entry in deletable)
                entry.Ctl.Delete(entry.SmartProduct, queue);

            string frage = queue.GetReportString(35);
            if (blocked.Count != 0)
                frage += Environment.NewLine + Environment.NewLine + Ausgabetexte.MultiselectNotDeletable + Environment.NewLine + GetLimitedLines(blocked);

            if (await Dialog.ZeigeAsync(frage, caption, DialogKnoepfe.JaNeinAbbrechen)
                != DialogErgebnis.Ja)
                return null;

            var deleted = new List<MultiselectDeleteEntry>();
            var fehler = new List<string>();
            foreach (var entry in deletable)
            {
                // In the second pass Delete gets null, and its boolean result decides whether the
                // entry counts as deleted.
                if (entry.Ctl.Delete(entry.SmartProduct, null))
                {
                    deleted.Add(entry);
                    Menue?.KachelEntfernen(entry.Kachel);
                }
                else
                {
                    fehler.Add(GetMultiselectEntryText(entry));
                }
            }

            // The selection is cleared after the loop, whether or not some deletions failed.
            Menue?.ClearMultiselect();

            if (fehler.Count != 0)
            {
                // Reports how many of the attempted deletions failed, for example 2 of 5, followed
                // by the failed entries.
                await Dialog.ZeigeAsync(
                    string.Format(Ausgabetexte.DeleteEntriesFailed, fehler.Count, deletable.Count)
                    + Environment.NewLine + GetLimitedLines(fehler),
                    Ausgabetexte.Error,
                    DialogKnoepfe.Ok);
            }
            
            // Listeners are told about a change only if at least one entry was actually deleted.
            if (deleted.Count != 0)
                DatenGespeichertMelden();

            return deleted;
        }
        
        /// <summary>
        /// Lets the menu pick what to show after a bulk delete. It returns false when there is no
        /// menu or the menu declines.
        /// </summary>
        protected bool SelectAfterMultiselectDelete(DBKey alterKey)
        {
            if (Menue == null)
                return false;

            // Checked before the menu changes its tiles. The form is reloaded only if its active
            // tile was still in the list beforehand.
            bool maskeWarAktiv = Menue.AktiveKachel != null && Menue.AlleKacheln.Contains(Menue.AktiveKachel);
            if (!Menue.NachMehrfachLoeschen(FormConnector, alterKey))
                return false;

            if (maskeWarAktiv)
                ResetData();

            return true;
        }

        private static string GetMultiselectEntryText(MultiselectDeleteEntry entry)
        {
            // The tile's product is preferred over the entry's own product. Blank info parts are
            // left out of the joined text.
            var smartProduct = entry.Kachel?.Produkt ?? entry.SmartProduct;
            return string.Join(" ", new[] { smartProduct.GetTopInfo(), smartProduct.GetMiddleInfo(), smartProduct.GetButtonInfo() }
                .Where(x => !string.IsNullOrWhiteSpace(x)));
        }

        /// <summary>
        /// Joins at most 10 lines. Example: with 13 lines, the first 10 are shown, followed by the
        /// "and more" text with 3 in place of {0}.
        /// </summary>
        private static string GetLimitedLines(List<string> lines)
        {
            var text = string.Join(Environment.NewLine, lines.Take(10));
            if (lines.Count > 10)
                text += Environment.NewLine + Ausgabetexte.AndMoreEntrys.Replace("{0}", (lines.Count - 10).ToString());
            return text;
        }

        public async Task BeendenAsync()
        {
            // Unsaved changes
            bool schliessen = DataChanged();
            // From here on, schliessen means "stay open": it stays true only when data changed and
            // the user did not answer Ja.
            if (schliessen)
                schliessen = await Dialog.ZeigeAsync(Ausgabetexte.DatenAenderungenVerwerfen, Ausgabetexte.Warning, DialogKnoepfe.JaNein) != DialogErgebnis.Ja;

            if (schliessen)
                return;

            // Reached when nothing changed or discarding was confirmed. The popup is closed with
            // false.
            PopupSchliessen?.Invoke(false);
        }

        [RelayCommand]
        private async Task Loeschen()
        {
            // The command has no effect on a foreign-module record unless the multiselect lock is
            // active.
            if (!LoeschenErlaubt)
                return;
            await DeleteDataAsync();
            DataChangedPruefen();
        }

        [RelayCommand]
        private async Task Duplikat()
        {
            await DuplicateAsync();
            DataChangedPruefen();
        }

        protected virtual Task AddNewEntryAsync() => Task.CompletedTask;

        protected virtual Task DeleteDataAsync() => Task.CompletedTask;

        protected virtual Task DuplicateAsync() => Task.CompletedTask;

        /// <summary>
        /// Returns true when the caller should abort its action. There is nothing to ask when the
        /// data loader is closed, no node is linked, the multiselect lock is active or nothing
        /// changed.
        /// </summary>
        public async Task<bool> AbbruchWegenUngespeicherterDatenAsync()
        {
            if (DataLoaderFactory.Instance.IsClosed() ||
                FormConnector == null ||
                MehrfachGesperrt ||
                !DataChanged())
                return false;

            var antwort = await Dialog.ZeigeAsync(Ausgabetexte.SaveDataYesNoCancel, Ausgabetexte.DataChanged, DialogKnoepfe.JaNeinAbbrechen);

            // Ja saves, and the caller aborts only if the save fails. Nein discards by reloading
            // and lets the caller go on. Any other answer aborts.
            if (antwort == DialogErgebnis.Ja) return !await SpeichernAsync();
            if (antwort == DialogErgebnis.Nein)
            {
                ResetData();
                return false;
            }
            return true;
        }

        protected void FeldVerfolgen(string labelName, Func<bool> geaendert)
            => FeldVerfolgen(labelName, null, geaendert);

        /// <summary>
        /// The control name lets an error reported on the control mark the label as invalid too.
        /// </summary>
        protected void FeldVerfolgen(string labelName, string controlName, Func<bool> geaendert)
            => _feldVergleiche[labelName] = (controlName, geaendert);

        /// <summary>
        /// Invalid wins over changed. A field only counts as changed while the whole form reports
        /// changes. Example: a changed field with an error gets 2, and a changed, valid field gets
        /// 1 only when DatenGeaendert is true.
        /// </summary>
        private void AktualisiereFeldMarken()
        {
            foreach (var (labelName, (controlName, geaendert)) in _feldVergleiche)
            {
                bool invalid = _ungueltigeFelder.Contains(labelName) ||
                               (controlName != null && _ungueltigeFelder.Contains(controlName));

                int markierung = invalid ? 2
                               : (DatenGeaendert && SafeVergleich(geaendert)) ? 1
                               : 0;
                Marke.Setze(labelName, markierung);
            }
        }

        /// <summary>
        /// A callback that throws counts as unchanged, so one faulty comparison cannot stop the
        /// marker refresh.
        /// </summary>
        private static bool SafeVergleich(Func<bool> f) { try { return f(); } catch { return false; } }

        /// <summary>
        /// Template mode. Aufzeichnen selects the create-template icon, and every other value
        /// selects the apply-template icon.
        /// </summary>
        public enum VorlagenModus
        {
            Aus = 0,
            Aufzeichnen = 1,
            Abspielen = 2,
        }
    }
}
