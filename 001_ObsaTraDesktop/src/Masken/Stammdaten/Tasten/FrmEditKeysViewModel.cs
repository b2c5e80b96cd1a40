/*
 * Backs a bulk-edit mask for product keys: it takes a key list and a filter, keeps only keys with
 * a non-empty DBKey, and proposes, for each of the fourteen edit rows, the value most common among
 * those keys. The three filter sub-view-models all work on the same KeyFilter instance. Any change
 * they raise rebuilds the key list and the count label, but it does not recompute the proposals.
 * SaveDataAsync clones every key and applies only the rows the user ticked, under per-type and
 * per-device rules. It validates the results, splits them into active-module and other-module
 * lists, asks for confirmation with a delta text, then writes through the ctl classes or the
 * domain manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObsaTra.DataManager;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Tools;
using ObsaTra.Model.Validater;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.ViewModels;

namespace ObsaTra.Desktop.Masken.Stammdaten.Tasten
{
    public partial class FrmEditKeysViewModel : ViewModelBase
    {
        /// <summary>
        /// Fetched once in the constructor. Besides writing, they supply the stored values that
        /// SaveDataAsync and ConfirmChangesAsync compare against.
        /// </summary>
        private readonly KeyCtl keyCtl;
        private readonly TapKeyCtl tapKeyCtl;

        /// <summary>
        /// Working set of keys. It is replaced by LoadData on every filter change and never holds a
        /// key whose DBKey is empty.
        /// </summary>
        private List<Key> keys;
        /// <summary>
        /// Tap keys for the current keys. They are read only when proposing the StartStopBehaviour
        /// row.
        /// </summary>
        private List<TapKey> tapKeys;

        [ObservableProperty] private string _lblCountKeys;
        /// <summary>
        /// Pause in milliseconds, labelled with LblDebitPermanentMs. On save it goes to
        /// DebitPermPauseMs only for keys whose DebitPermanent row applies; null is saved as 0.
        /// </summary>
        [ObservableProperty] private decimal? _nmDebitPermanent;
        /// <summary>
        /// Shows the pause field. It is driven both by SettComponendData and by the DebitPermanent
        /// selection handler in the constructor.
        /// </summary>
        [ObservableProperty] private bool _nmDebitPermanentSichtbar;
        [ObservableProperty] private bool _weitereFilterSichtbar;

        /// <summary>
        /// Set from keyFilter.Clone() and passed as the same instance to all three filter view
        /// models, so UcKeyFilterChanged reads their current settings from it.
        /// </summary>
        public KeyFilter KeyFilter { get; }
        public UcKeyFilterCanNodeViewModel FilterCanNode { get; }
        public UcKeyFilterTypeViewModel FilterTyp { get; }
        public UcKeyFilterAdditionalViewModel FilterAdditional { get; }

        public EditZeile StartStopBehaviour { get; }
        public EditZeile Restrictions { get; }
        public EditZeile KreditPermanent { get; }
        public EditZeile StaffAllowed { get; }
        public EditZeile BreakfastAllowed { get; }
        public EditZeile BreakfastMode { get; }
        public EditZeile DebitPermanent { get; }
        public EditZeile UserDisallowed { get; }
        public EditZeile ManagerDisallowed { get; }
        public EditZeile CleaningDisallowed { get; }
        public EditZeile PredrawWaiterDisallowed { get; }
        public EditZeile DebitWaiterDisallowed { get; }
        public EditZeile SelfServiceDefaultDisallowed { get; }
        public EditZeile SelfServiceNotDefaultDisallowed { get; }

        /// <summary>
        /// All fourteen rows in display order. SettComponendData uses it to clear every Checked
        /// flag, and the Test methods use it to look rows up by Name.
        /// </summary>
        public IReadOnlyList<EditZeile> Zeilen { get; }

        public string Titel              => Ausgabetexte.ProductKeys;
        public string LblDebitPermanentMs => Ausgabetexte.msek;
        public string TxtApplyData       => Ausgabetexte.ApplyData;
        public string TxtExit            => Ausgabetexte.Exit;
        /// <summary>
        /// Computed, so a change notification for it is raised by hand in
        /// OnWeitereFilterSichtbarChanged.
        /// </summary>
        public string BtnAdditionalFilterText => WeitereFilterSichtbar ? Ausgabetexte.AdditionalFilterOff : Ausgabetexte.AdditionalFilterOn;
        /// <summary>
        /// Follows the current working set, so it changes after each filter change.
        /// </summary>
        public int AnzahlTasten          => keys.Count;

        public FrmEditKeysViewModel(List<Key> argKeys, KeyFilter keyFilter)
        {
            keyCtl    = GetDataLoader().GetKeyCtl();
            tapKeyCtl = GetDataLoader().GetTapKeyCtl();

            // Type and node filters are initialised from the incoming keys before LoadData runs;
            // the keys passed in are the same list.
            KeyFilter = keyFilter.Clone();
            KeyFilter.InitKeyFilterTypeAndNode(argKeys);
            LoadData(argKeys);
            

            // These info texts name which key types a row concerns; the Disallowed rows use the
            // main-module variant.
            string alleTasten   = Ausgabetexte.All + " " + Ausgabetexte.ProductKeys;
            string zentraleZeit = alleTasten + " " + Ausgabetexte.Mainmodule;

            // The major version decides which credit automode and debit permanent values are
            // offered in the two selectors below.
            int major = DataLoaderFactory.Instance.GetMajorVersion();

            StartStopBehaviour              = new EditZeile("StartStopBehaviour", Ausgabetexte.StartStopBehaviour, Util.EnumTranslate(KeyTypeEnum.TAP), 2, new SelectorStartStopBehaviour().GetSelectors().ToList());
            Restrictions                    = new EditZeile("Restrictions", Ausgabetexte.Restrictions, alleTasten, 3, new Selector(typeof(TastenfreigabeEnum)).GetSelectors().ToList());
            KreditPermanent                 = new EditZeile("KreditPermanent", Ausgabetexte.CreditAutomode,
                Util.EnumTranslate(KeyTypeEnum.MODULE) + ", " + Util.EnumTranslate(KeyTypeEnum.TAPPOOL) +
                Environment.NewLine + Util.EnumTranslate(KeyTypeEnum.TAP) + ", " + Util.EnumTranslate(KeyTypeEnum.POURER) +
                Environment.NewLine + Util.EnumTranslate(KeyTypeEnum.DEVICE), 4,
                MuxKey.GetAvailableCreditAutomodeValues(major).Select(v => new SelectorItem(Util.EnumTranslate(v), (int)v)).ToList());
            StaffAllowed                    = JaNein("StaffAllowed", Ausgabetexte.StaffAllowed, alleTasten, 5);
            BreakfastAllowed                = JaNein("BreakfastAllowed", Ausgabetexte.BreakfastAllowed, alleTasten, 6);
            BreakfastMode                   = JaNein("BreakfastMode", Ausgabetexte.BreakfastMode, alleTasten, 7);
            DebitPermanent                  = new EditZeile("DebitPermanent", Ausgabetexte.DebitPermanent,
                Util.EnumTranslate(KeyTypeEnum.TAPPOOL) + Environment.NewLine + Util.EnumTranslate(KeyTypeEnum.TAP), 8,
                MuxKey.GetAvailableDebitPermanentValues(major).Select(v => new SelectorItem(Util.EnumTranslate(v), (int)v)).ToList());
            UserDisallowed                  = JaNein("UserDisallowed", Ausgabetexte.UserDisallowed, zentraleZeit, 11);
            ManagerDisallowed               = JaNein("ManagerDisallowed", Ausgabetexte.ManagerDisallowed, zentraleZeit, 12);
            CleaningDisallowed              = JaNein("CleaningDisallowed", Ausgabetexte.CleaningDisallowed, zentraleZeit, 13);
            PredrawWaiterDisallowed         = JaNein("PredrawWaiterDisallowed", Ausgabetexte.PredrawWaiterDisallowed, zentraleZeit, 14);
            DebitWaiterDisallowed           = JaNein("DebitWaiterDisallowed", Ausgabetexte.DebitWaiterDisallowed, zentraleZeit, 15);
            SelfServiceDefaultDisallowed    = JaNein("SelfServiceDefaultDisallowed", Ausgabetexte.SelfServiceDefaultDisallowed, zentraleZeit, 16);
            SelfServiceNotDefaultDisallowed = JaNein("SelfServiceNotDefaultDisallowed", Ausgabetexte.SelfServiceNotDefaultDisallowed, zentraleZeit, 17);

            // SettComponendData iterates this array, so it must be built before that call.
            Zeilen = new[]
            {
                StartStopBehaviour, Restrictions, KreditPermanent, StaffAllowed, BreakfastAllowed, BreakfastMode, DebitPermanent,
                UserDisallowed, ManagerDisallowed, CleaningDisallowed, PredrawWaiterDisallowed, DebitWaiterDisallowed,
                SelfServiceDefaultDisallowed, SelfServiceNotDefaultDisallowed,
            };

            // Keeps the pause field in step with the user's choice. Only a row value of 0 hides
            // it, and the fallback passed to Wert is int.MinValue, which is not 0.
            DebitPermanent.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(EditZeile.Gewaehlt))
                    NmDebitPermanentSichtbar = DebitPermanent.Wert(int.MinValue) != 0;
            };

            // The proposals read keys and tapKeys, so LoadData above must already have run.
            SettComponendData();
            DisplayData();

            // The CAN node filter offers the product-key CAN nodes of each module's main module in
            // the composite.
            var mainModules = DataLoaderFactory.Instance.TaltanorComposite.GetModules()
                .Select(m => GetDataLoader().GetCanNodeCtl().GetMainModule(m.ModuleId)).ToList();

            FilterCanNode = new UcKeyFilterCanNodeViewModel(KeyFilter, false);
            FilterCanNode.SetCanNodes(GetDataLoader().GetCanNodeCtl().GetCanNodesForProductKeys(mainModules));
            FilterTyp = new UcKeyFilterTypeViewModel(KeyFilter, false);
            FilterAdditional = new UcKeyFilterAdditionalViewModel(KeyFilter, false);

            // All three filters share one handler, so any change in any of them reloads the key
            // list.
            FilterCanNode.FilterGeaendert += (_, _) => UcKeyFilterChanged();
            FilterTyp.FilterGeaendert     += (_, _) => UcKeyFilterChanged();
            FilterAdditional.FilterGeaendert += (_, _) => UcKeyFilterChanged();
            // Opens the additional filter panel straight away when attribute filters were already
            // active on the filter passed in.
            WeitereFilterSichtbar = KeyFilter.AttributeFilters.IsActive;
        }

        private static DataLoader GetDataLoader() => DataLoaderFactory.Instance.GetDataLoader();

        /// <summary>
        /// Yes (id 1) sits at index 0 and No (id 0) at index 1; JaNeinVorschlag picks by these
        /// indexes.
        /// </summary>
        private static EditZeile JaNein(string name, string text, string info, int zeile)
            => new(name, text, info, zeile, new List<SelectorItem> { new(Ausgabetexte.Yes, 1), new(Ausgabetexte.No, 0) });

        private void LoadData(List<Key> argKeys)
        {
            // Keys without a database key are dropped here, so they are never counted, proposed or
            // saved.
            keys = argKeys.Where(x => !x.DBKey.IsEmpty).ToList();
            tapKeys = tapKeyCtl.GetTapKeys(keys);
        }

        /// <summary>
        /// Puts the key count into the "{0}" placeholder of the translated text.
        /// </summary>
        private void DisplayData() => LblCountKeys = Ausgabetexte.XKeysSelected.Replace("{0}", keys.Count.ToString());

        /// <summary>
        /// Rebuilds the key list from storage. For each CAN node in the filter it takes every key
        /// whose type is in FilterType and for which IsVisible returns true. It then reloads and
        /// recounts, but the row proposals keep the values computed in the constructor.
        /// </summary>
        private void UcKeyFilterChanged()
        {
            var keyList = new List<Key>();
            foreach (var can in KeyFilter.FilterCanNode)
                foreach (var knoten in keyCtl.GetKeys(can))
                    if (KeyFilter.FilterType.Contains(knoten.Type) && KeyFilter.IsVisible(knoten))
                        keyList.Add(knoten);

            LoadData(keyList);
            DisplayData();
        }

        private void SettComponendData()
        {
            // The majority over 0, 1 and 2 wins; a tie or an empty list yields 2. For example,
            // counts of 3, 3 and 0 give 2.
            StartStopBehaviour.Waehle(Haeufigster(tapKeys.Select(t => (int)MuxKey.NormalizeStartStopBehaviour(t.StartStopBehaviour)), 0, 1, 2));
            Restrictions.Waehle(Haeufigster(keys.Select(k => (int)k.Restrictions), 0, 1, 2));
            KreditPermanent.Waehle(Haeufigster(keys.Select(k => (int)k.CreditAutomode), 0, 1, 2));
            JaNeinVorschlag(StaffAllowed, k => k.StaffAllowed);
            JaNeinVorschlag(BreakfastAllowed, k => k.BreakfastAllowed);
            JaNeinVorschlag(BreakfastMode, k => k.BreakfastMode);

            // After this loop the field holds the pause of the last key in the list. With no keys
            // it keeps its previous value, which starts as null.
            foreach (var abc in keys)
                NmDebitPermanent = abc.DebitPermPauseMs;
            // 999 never occurs in the values, so its count is always 0. Only a strict majority of
            // false gives 0, while a tie or an empty list returns 999, which counts as set. For
            // example, 2 true and 2 false selects 2 here.
            if (Haeufigster(keys.Select(k => k.PermanentDebitAllowed ? 1 : 0), 0, 1, 999) != 0)
                DebitPermanent.Waehle(2);
            else if (Haeufigster(keys.Select(k => k.PermanentDebitActive ? 1 : 0), 0, 1, 999) != 0)
                DebitPermanent.Waehle(1);
            else
                DebitPermanent.Waehle(0);

            // Hidden when nothing is selected or when the selected id is 0.
            NmDebitPermanentSichtbar = DebitPermanent.Gewaehlt != null && DebitPermanent.Gewaehlt.Id != 0;

            JaNeinVorschlag(UserDisallowed, k => k.UserDisallowed);
            JaNeinVorschlag(PredrawWaiterDisallowed, k => k.PredrawWaiterDisallowed);
            JaNeinVorschlag(CleaningDisallowed, k => k.CleaningDisallowed);
            JaNeinVorschlag(ManagerDisallowed, k => k.ManagerDisallowed);
            JaNeinVorschlag(DebitWaiterDisallowed, k => k.DebitWaiterDisallowed);
            JaNeinVorschlag(SelfServiceDefaultDisallowed, k => k.SelfServiceDefaultDisallowed);
            JaNeinVorschlag(SelfServiceNotDefaultDisallowed, k => k.SelfServiceNotDefaultDisallowed);

            // No row starts ticked, so a save applies only the rows the user ticks afterwards.
            foreach (var zeile in Zeilen)
                zeile.Checked = false;
        }

        /// <summary>
        /// Selects Yes when true is the strict majority, or on a tie or an empty list; this follows
        /// from the 999 sentinel in Haeufigster.
        /// </summary>
        private void JaNeinVorschlag(EditZeile zeile, Func<Key, bool> wert)
        {
            var jaGewaehlt = Haeufigster(keys.Select(k => wert(k) ? 1 : 0), 0, 1, 999) != 0;
            zeile.Gewaehlt = zeile.Auswahl[jaGewaehlt ? 0 : 1];
        }

        /// <summary>
        /// Counts how often each of the three values appears; values outside them are ignored. A
        /// value wins only with a count strictly above both others, and otherwise valC is returned.
        /// For example, values 1, 1 and 0 with (0, 1, 2) give a=1, b=2, c=0, so the result is 1.
        /// </summary>
        private static int Haeufigster(IEnumerable<int> werte, int valA, int valB, int valC)
        {
            int a = 0, b = 0, c = 0;
            foreach (var x in werte)
            {
                if (x == valA) a++;
                if (x == valB) b++;
                if (x == valC) c++;
            }
            if (a > b && a > c) return valA;
            if (b > c && b > a) return valB;
            return valC;
        }

        public void WeitereFilterUmschalten()
        {
            WeitereFilterSichtbar = !WeitereFilterSichtbar;
            // BtnAdditionalFilterText wird über OnWeitereFilterSichtbarChanged aktualisiert
        }

        /// <summary>
        /// Generated hook for the WeitereFilterSichtbar property, used so the button text binding
        /// refreshes.
        /// </summary>
        partial void OnWeitereFilterSichtbarChanged(bool value) => OnPropertyChanged(nameof(BtnAdditionalFilterText));

        /// <summary>
        /// Returns false only when the user rejects the confirmation. Both a confirmed save and the
        /// "nothing changed" case, which returns null from ConfirmChangesAsync, give true.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SaveDataAsync()
        {
            // Keys whose ModuleNr equals the active module are written locally; all others go
            // through the domain manager.
            var m = DataLoaderFactory.Instance.GetActModule().ModuleNr;
            var tapKeysDomain  = new List<TapKey>();
            var keysDomain     = new List<Key>();
            var tapKeysActModule = new List<TapKey>();
            var keysActModule    = new List<Key>();

            foreach (var oldKey in keys)
            {
                // Edits are made on a clone, so the working set keeps its loaded values even if
                // the save is cancelled.
                var k = Key.Clone(oldKey);

                // The stored tap key is cloned and edited. When none exists, the start/stop change
                // is skipped for this key.
                if (MuxKey.SupportsStartStop(k.Type) && StartStopBehaviour.Checked)
                {
                    var tapKey = TapKey.Clone(tapKeyCtl.GetTapKey(k));
                    if (tapKey != null)
                    {
                        // Wert gets the current behaviour as its fallback. The chosen behaviour is
                        // then resolved against whether the tap key has a start key.
                        var behaviour = (StartStopBehaviourEnum)StartStopBehaviour.Wert((int)tapKey.StartStopBehaviour);
                        tapKey.StartStopBehaviour = MuxKey.ResolveStartStopBehaviour(behaviour, tapKey.StartKey != null);

                        if (new TapKeyValidator().IsValid(tapKey))
                            (tapKey.Key.ModuleNr == m ? tapKeysActModule : tapKeysDomain).Add(tapKey);
                    }
                }

                if (Restrictions.Checked)
                {
                    // For device keys, restrictions are applied only when the device mode supports
                    // them, or when no device is found. All other types always take the value.
                    if (k.Type == KeyTypeEnum.DEVICE)
                    {
                        var device = GetDataLoader().GetDeviceCtl().GetDevice(k);
                        if (device != null && MuxDevice.SupportsKeyRestrictions(device.Mode))
                            k.Restrictions = (TastenfreigabeEnum)Restrictions.Wert((int)k.Restrictions);
                    }
                    else k.Restrictions = (TastenfreigabeEnum)Restrictions.Wert((int)k.Restrictions);
                }

                if (MuxKey.SupportsCreditAutomode(k.Type) && KreditPermanent.Checked)
                {
                    k.CreditAutomode = (CreditAutomodeEnum)KreditPermanent.Wert((int)k.CreditAutomode);
                }
                // This block does not check KreditPermanent.Checked. For device keys on a keyless
                // device, the credit automode is therefore set from the current selection on every
                // save.
                if (k.Type == KeyTypeEnum.DEVICE)
                {
                    var device = GetDataLoader().GetDeviceCtl().GetDevice(k);
                    if (device != null && MuxDevice.IsKeylessMode(device.Mode))
                        k.CreditAutomode = (CreditAutomodeEnum)KreditPermanent.Wert((int)k.CreditAutomode);
                }

                // Yes/No rows write IstJa only when ticked. Otherwise the cloned key keeps its
                // stored flag.
                if (StaffAllowed.Checked)            k.StaffAllowed            = StaffAllowed.IstJa;
                if (BreakfastAllowed.Checked)        k.BreakfastAllowed        = BreakfastAllowed.IstJa;
                if (BreakfastMode.Checked)           k.BreakfastMode           = BreakfastMode.IstJa;

                // Only types that support debit permanent take the mode and the pause. The reset
                // call below runs for every key, ticked or not.
                if (DebitPermanent.Checked && MuxKey.SupportsDebitPermanent(k.Type))
                {
                    k.DebitPermanent = (DebitPermanentEnum)DebitPermanent.Wert((int)k.DebitPermanent);
                    k.DebitPermPauseMs = Convert.ToInt32(NmDebitPermanent ?? 0);
                }
                k.ResetDebitPermanentIfUnsupported();

                // The Disallowed flags apply only to keys on a main-module CAN node. Every other
                // key, including one with no CAN node, has all seven flags forced to false whether
                // or not the rows are ticked.
                if (k.CanNode != null && k.CanNode.IsMainModule())
                {
                    if (UserDisallowed.Checked)                    k.UserDisallowed = UserDisallowed.IstJa;
                    if (PredrawWaiterDisallowed.Checked)            k.PredrawWaiterDisallowed = PredrawWaiterDisallowed.IstJa;
                    if (CleaningDisallowed.Checked)                 k.CleaningDisallowed = CleaningDisallowed.IstJa;
                    if (ManagerDisallowed.Checked)                  k.ManagerDisallowed = ManagerDisallowed.IstJa;
                    if (DebitWaiterDisallowed.Checked)              k.DebitWaiterDisallowed = DebitWaiterDisallowed.IstJa;
                    if (SelfServiceDefaultDisallowed.Checked)        k.SelfServiceDefaultDisallowed = SelfServiceDefaultDisallowed.IstJa;
                    if (SelfServiceNotDefaultDisallowed.Checked)     k.SelfServiceNotDefaultDisallowed = SelfServiceNotDefaultDisallowed.IstJa;
                }
                else
                {
                    k.UserDisallowed = false; k.PredrawWaiterDisallowed = false; k.CleaningDisallowed = false;
                    k.ManagerDisallowed = false; k.DebitWaiterDisallowed = false;
                    k.SelfServiceDefaultDisallowed = false; k.SelfServiceNotDefaultDisallowed = false;
                }

                // A key that fails validation is left out of both lists and also out of the
                // confirmation text.
                if (new KeyValidator().IsValid(k))
                    (k.ModuleNr == m ? keysActModule : keysDomain).Add(k);
            }

            var result = await ConfirmChangesAsync(tapKeysActModule, keysActModule, tapKeysDomain, keysDomain);
            if (result == true)
            {
                // Tap keys are written only when they differ from the stored one. Plain keys are
                // always updated, even when unchanged.
                foreach (var tapKey in tapKeysActModule)
                    if (!tapKeyCtl.GetTapKey(tapKey.Key).Equals(tapKey))
                        tapKeyCtl.Update(tapKey, tapKey.DBKey);
                foreach (var key in keysActModule)
                    keyCtl.Update(key, key.DBKey);

                // Other-module changes are passed on as whole lists, and this runs even when both
                // lists are empty.
                GetDataLoader().GetDomainManager().UpdateDomainTapKeys(tapKeysDomain);
                GetDataLoader().GetDomainManager().UpdateDomainKeys(keysDomain);
            }
            return result != false;
        }

        /// <summary>
        /// Builds one delta line per changed tap key or key and tracks active-module and domain
        /// changes separately. It returns the user's answer, or null after showing a "no data
        /// changed" dialog.
        /// </summary>
        private async System.Threading.Tasks.Task<bool?> ConfirmChangesAsync(List<TapKey> tapKeysActModule, List<Key> keysActModule,
            List<TapKey> tapKeysDomain, List<Key> keysDomain)
        {
            var deltaStrings = new StringBuilder();
            var modActModule = false;
            var modDomain = false;

            foreach (var t in tapKeysActModule) modActModule |= Merke(deltaStrings, t.Key, DBUtilities.DeltaString(tapKeyCtl.GetTapKey(t.Key), t));
            foreach (var k in keysActModule) modActModule |= Merke(deltaStrings, k, DBUtilities.DeltaString(keyCtl.GetKey(k.DBKey), k));
            foreach (var t in tapKeysDomain) modDomain |= Merke(deltaStrings, t.Key, DBUtilities.DeltaString(tapKeyCtl.GetTapKey(t.Key), t));
            foreach (var k in keysDomain) modDomain |= Merke(deltaStrings, k, DBUtilities.DeltaString(keyCtl.GetKey(k.DBKey), k));

            if (modActModule || modDomain)
            {
                // The count in the question covers the plain key lists of both groups, not the tap
                // keys.
                var question = Ausgabetexte.Count + " " + Ausgabetexte.ProductKeys + " " + (keysActModule.Count + keysDomain.Count) + ".        " + Ausgabetexte.SaveDataYesNoCancel;
                var info = "";
                if (modDomain)
                {
                    // When any domain change exists, the info text lists each distinct module
                    // number that appears in any of the four lists, the active module included.
                    var modules = tapKeysActModule.Select(t => t.Key.ModuleNr).Concat(keysActModule.Select(k => k.ModuleNr))
                        .Concat(tapKeysDomain.Select(t => t.Key.ModuleNr)).Concat(keysDomain.Select(k => k.ModuleNr)).Distinct();
                    info = Ausgabetexte.DataWillBeChangeOfModules.Replace("{0}", string.Join(", ", modules));
                }

                return await ConfirmationForm.BestaetigenAsync(question, info, deltaStrings.ToString());
            }
            await Dialog.ZeigeAsync(V2Texte.MK_KeineDatenGeaendert, "", DialogKnoepfe.Ok);
            return null;
        }

        /// <summary>
        /// Appends a line of the form "Key &lt;ModuleNr&gt;,&lt;Id&gt; : &lt;delta&gt;" and reports
        /// whether the delta was non-empty, which feeds the modification flags.
        /// </summary>
        private static bool Merke(StringBuilder sb, Key key, string deltaString)
        {
            if (string.IsNullOrEmpty(deltaString)) return false;
            sb.Append("Key ").Append(key.ModuleNr + "," + key.Id).Append(" : ").AppendLine(deltaString);
            return true;
        }

        /// <summary>Kurzer Zustandsstring der Maske.</summary>
        public string TestZustand()
        {
            // Produces one line such as "<count label> | Restrictions[x]=<text>, ... | Pause 500
            // (aus) | Weitere False". Here "(aus)" marks a hidden pause field.
            return LblCountKeys + " | " + string.Join(", ", Zeilen.Select(z => z.Name + (z.Checked ? "[x]" : "[ ]") + "=" + z.Gewaehlt?.Text))
                + " | Pause " + NmDebitPermanent + (NmDebitPermanentSichtbar ? "" : " (aus)")
                + " | Weitere " + WeitereFilterSichtbar;
        }

        /// <summary>Setzt das Häkchen einer Zeile (name); text waehlt die Auswahl der Zeile.</summary>
        public string TestSetze(string name, bool an, string text)
        {
            // Unknown row names are reported with the list of valid names instead of throwing.
            var zeile = Zeilen.FirstOrDefault(x => x.Name == name);
            if (zeile == null) return "Zeile unbekannt, gültig: " + string.Join(", ", Zeilen.Select(x => x.Name));
            // An empty text only sets the tick and leaves the selection unchanged. A text that
            // matches no choice in the row is rejected before anything changes.
            var auswahl = string.IsNullOrEmpty(text) ? null : zeile.Auswahl.FirstOrDefault(s => s.Text == text);
            if (!string.IsNullOrEmpty(text) && auswahl == null) return "Wert unbekannt, gültig: " + string.Join(", ", zeile.Auswahl.Select(s => s.Text));
            zeile.Checked = an;
            if (auswahl != null) zeile.Gewaehlt = auswahl;
            return "ok";
        }
    }
}
