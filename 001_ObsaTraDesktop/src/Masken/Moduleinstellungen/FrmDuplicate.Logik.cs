/*
 * Backs a dialog that copies chosen groups of settings from the active unit to other units. The
 * constructor lists every other unit as a checked target and preselects the setting groups that
 * fit the calling screen. UnterschiedeSuchen can instead set each group's checkbox by comparing
 * the active unit with all others. UebertragenAsync validates the selection, asks for confirmation
 * and loads the source once. It then writes each checked group to each checked target that has a
 * stored record and closes the dialog. The checkbox flags are the shared state read by the
 * comparison, summary text, validation and copy steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using ObsaTra.DataManager;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.UltraLight;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    /// <summary>
    /// Duplizieren (1 Modul → Ziele): Datenauswahl, Unterscheidungsanzeige und Übertragung.
    /// </summary>
    public partial class FrmDuplicateViewModel : ViewModelBase
    {
        /// <summary>
        /// Each of these generated flags picks one settings group. The same flag drives the
        /// preselection, the difference search, the summary text, the validation and the copy, so a
        /// new group has to be handled in all of them.
        /// </summary>
        [ObservableProperty]
        private bool _chkbxWorkingMode;

        [ObservableProperty]
        private bool _chkUserTimeSetting;

        [ObservableProperty]
        private bool _chkbxKeyBehavior;

        [ObservableProperty]
        private bool _chkBeepEnabled;

        /// <summary>
        /// Parent flag for the four layout parts below. The parts are only listed or copied while
        /// this flag is set, and changing it toggles LayoutOptionenSichtbar through
        /// OnChkbxUltraLightLayoutChanged.
        /// </summary>
        [ObservableProperty]
        private bool _chkbxUltraLightLayout;

        /// <summary>
        /// Selects the key page template together with the explicit key pages. The pool part below
        /// likewise carries three values, and the credit and pourer parts carry one each.
        /// </summary>
        [ObservableProperty]
        private bool _chkbxUltraLightLayoutKeyPage;

        [ObservableProperty]
        private bool _chkbxUltraLightLayoutPoolPage;

        [ObservableProperty]
        private bool _chkbxUltraLightLayoutCreditPage;

        [ObservableProperty]
        private bool _chkbxUltraLightLayoutPourerPage;

        [ObservableProperty]
        private bool _chkbxDisplaySettings;

        [ObservableProperty]
        private bool _chkbxTableObligatory;

        [ObservableProperty]
        private bool _chkbxBonPrint;

        [ObservableProperty]
        private bool _chkbxIllumination;

        [ObservableProperty]
        private bool _chkbxCanNodeEnablesCleaner;

        /// <summary>
        /// Controls whether the layout part options are visible. It follows the parent layout flag
        /// through the change hook and is also set directly at the end of UnterschiedeSuchen.
        /// </summary>
        [ObservableProperty]
        private bool _layoutOptionenSichtbar;

        /// <summary>
        /// Shared by TxtUltraLightLayout and the summary text, so both show the same label.
        /// </summary>
        private static string TxtLayout
        {
            get { return V2Texte.MK_LayoutDerTasten; }
        }

        public string Titel
        {
            get { return Ausgabetexte.ApplyToModuls; }
        }

        public string LblHeaderText
        {
            // Built on every read: the current active unit number replaces "{0}" in the header
            // text.
            get { return V2Texte.MK_DuplikatKopf.Replace("{0}", DataLoaderFactory.Instance.GetActiveModuleNr().ToString()); }
        }

        public string LblModule
        {
            get { return V2Texte.MK_DuplikatWelcheModule; }
        }

        public string TxtUltraLightLayout
        {
            get { return TxtLayout; }
        }

        public string TxtTableObligatory
        {
            get { return Ausgabetexte.FormConnectorEnum_TABLE_SETTINGS; }
        }

        public string TxtWorkingMode
        {
            get { return Ausgabetexte.WorkingMode; }
        }

        public string TxtKeyBehavior
        {
            get { return Ausgabetexte.KeyBehavior; }
        }

        public string TxtBonPrint
        {
            get { return Ausgabetexte.FormConnectorEnum_BON_PRINT; }
        }

        public string TxtDisplaySettings
        {
            get { return Ausgabetexte.FormConnectorEnum_DISPLAY_SETTINGS; }
        }

        public string TxtIllumination
        {
            get { return Ausgabetexte.FormConnectorEnum_ILLUMINATION; }
        }

        public string TxtCanNodeEnablesCleaner
        {
            // The "CAN " prefix is joined to the composite settings text, and this combined label
            // also appears in the confirmation summary.
            get { return "CAN " + Ausgabetexte.FormConnectorEnum_COMPOSITE_SETTINGS; }
        }

        public string TxtApplyToModuls
        {
            get { return Ausgabetexte.ApplyToModuls; }
        }

        public string TxtSearchDifferences
        {
            get { return Ausgabetexte.SearchDifferences; }
        }

        public string TxtBeepEnabled
        {
            get { return Ausgabetexte.BeepEnabled; }
        }

        public string TxtUserTimeSetting
        {
            get { return Ausgabetexte.DefaultUser; }
        }

        public string TxtKeyPage
        {
            get { return Ausgabetexte.KeysPageTemplate; }
        }

        public string TxtPoolPage
        {
            get { return Ausgabetexte.PoolPageTemplate; }
        }

        public string TxtCreditPage
        {
            get { return Ausgabetexte.CreditsPageTemplate; }
        }

        public string TxtPourerPage
        {
            get { return Ausgabetexte.PourerPageTemplate; }
        }

        public string TxtCancel
        {
            get { return Ausgabetexte.Cancel; }
        }

        /// <summary>
        /// Wird nach erfolgreicher Übertragung aufgerufen, um die Maske zu schließen.
        /// </summary>
        public Action Schliessen { get; set; }

        /// <summary>
        /// Both helpers ask the factory again on each access instead of caching, so every use sees
        /// the loader and active unit number current at that moment.
        /// </summary>
        private static DataLoader Dl
        {
            get { return DataLoaderFactory.Instance.GetDataLoader(); }
        }

        private static short ActModuleNr
        {
            get { return DataLoaderFactory.Instance.GetActiveModuleNr(); }
        }

        /// <summary>
        /// Zielmodule (aktives Modul ausgeschlossen).
        /// </summary>
        public ObservableCollection<DuplikatModul> Module { get; } =
            new ObservableCollection<DuplikatModul>();

        /// <summary>
        /// Fills the target list before preselecting. calledBy may be null, which leaves every
        /// settings flag false.
        /// </summary>
        public FrmDuplicateViewModel(FormConnectorEnum? calledBy)
        {
            foreach (ObsaTraModule modul in DataLoaderFactory.Instance.GetModuls())
            {
                if (modul.Number != ActModuleNr)
                {
                    // Every target starts checked, so the target summary shows the "all" form
                    // until the user unchecks one.
                    Module.Add(new DuplikatModul { Modul = modul, Checked = true });
                }
            }
            // Preselection runs after the list is filled and only ever sets flags to true.
            SettChklCalledBy(calledBy);
        }

        /// <summary>
        /// Vorauswahl der Datenblöcke je nach aufrufender Maske.
        /// </summary>
        private void SettChklCalledBy(FormConnectorEnum? calledBy)
        {
            // The switch has no default branch, so null and unlisted values preselect no group.
            switch (calledBy)
            {
                // Basic settings is the only caller that preselects three separate groups at once.
                case FormConnectorEnum.BASIC_SETTINGS:
                    ChkbxWorkingMode = true;
                    ChkBeepEnabled = true;
                    ChkUserTimeSetting = true;
                    break;
                case FormConnectorEnum.KEY_BEHAVIOR:
                    ChkbxKeyBehavior = true;
                    break;
                case FormConnectorEnum.TABLE_SETTINGS:
                    ChkbxTableObligatory = true;
                    break;
                case FormConnectorEnum.BON_PRINT:
                    ChkbxBonPrint = true;
                    break;
                case FormConnectorEnum.DISPLAY_SETTINGS:
                    ChkbxDisplaySettings = true;
                    break;
                case FormConnectorEnum.ILLUMINATION:
                    ChkbxIllumination = true;
                    break;
                case FormConnectorEnum.COMPOSITE_SETTINGS:
                    ChkbxCanNodeEnablesCleaner = true;
                    break;
                // Setting the parent layout flag here also makes the part options visible through
                // the change hook. All four parts are preselected as well, which also passes the
                // part check in DataValidAsync.
                case FormConnectorEnum.ULTRALIGHT_TEMPLATE_EDITOR:
                    ChkbxUltraLightLayout = true;
                    ChkbxUltraLightLayoutKeyPage = true;
                    ChkbxUltraLightLayoutPoolPage = true;
                    ChkbxUltraLightLayoutCreditPage = true;
                    ChkbxUltraLightLayoutPourerPage = true;
                    break;
            }
        }

        partial void OnChkbxUltraLightLayoutChanged(bool value)
        {
            // The generated setter only calls this hook when the value actually changes.
            LayoutOptionenSichtbar = value;
        }

        /* ---------------- Unterscheidungserkennung ---------------- */

        /// <summary>
        /// Markiert je Datenblock, ob sich irgendein anderes Modul vom aktiven unterscheidet (OR).
        /// </summary>
        public void UnterschiedeSuchen()
        {
            // The active unit is read once and compared with every other stored unit. With no
            // other units, each Any below yields false and every flag is cleared.
            Module aktiv = Dl.GetModuleCtl().GetModule(ActModuleNr);
            // GetOtherModules loads the stored unit records, while the constructor's list holds
            // the unit descriptors used as targets.
            List<Module> andere = GetOtherModules();

            /* Grundeinstellungen inkl. Haupt-Sperre und deren Default User. */
            ChkbxWorkingMode = andere.Any(o => DiffersWorkingMode(aktiv, o));

            // Each assignment overwrites the user's earlier choice, so groups without differences
            // are unchecked, not just left alone. Any stops at the first unit that differs.
            ChkbxKeyBehavior = andere.Any(o => DiffersKeyBehavior(aktiv, o));

            ChkbxTableObligatory = andere.Any(o => DiffersTableSettings(aktiv, o));

            // Bon print is compared on the stored flags field, while the copy step passes
            // ModuleBonPrint to SetModuleBonPrint.
            ChkbxBonPrint = andere.Any(o => aktiv._ModuleBonPrintFlags != o._ModuleBonPrintFlags);

            ChkbxDisplaySettings = andere.Any(o => DiffersDisplaySettings(aktiv, o));

            ChkbxIllumination = andere.Any(o => DiffersIllumination(aktiv, o));

            ChkbxCanNodeEnablesCleaner = andere.Any(o => DiffersCompositeSettings(aktiv, o));

            ChkBeepEnabled = andere.Any(o => aktiv.BeepEnabled != o.BeepEnabled);

            /* Benutzereinstellungen */
            ChkUserTimeSetting = andere.Any(o => DiffersDefaultUsers(aktiv, o));

            /* UltraLight-Layout: bei Abweichung Einzelteile und Oberhaken setzen. */
            UltraLightLayout aktLayout = DeserializeLayout(aktiv);
            // Each other unit's layout is parsed once here and reused for all four part
            // comparisons. Empty or unreadable layouts become null.
            List<UltraLightLayout> andereLayouts = andere.Select(DeserializeLayout).ToList();
            // The key and pool parts are compared as an object array, so all their values count
            // together. For example, equal templates with different explicit page lists still mark
            // the key part.
            ChkbxUltraLightLayoutKeyPage = andereLayouts.Any(o =>
                DiffersLayoutPart(aktLayout, o, l => new object[] { l.KeysPageTemplate, l.ExplicitKeysPages }));
            ChkbxUltraLightLayoutPoolPage = andereLayouts.Any(o =>
                DiffersLayoutPart(aktLayout, o, l => new object[] { l.PoolPageTemplate, l.PoolPageAdditional, l.ExplicitPoolPages }));
            ChkbxUltraLightLayoutCreditPage = andereLayouts.Any(o =>
                DiffersLayoutPart(aktLayout, o, l => l.CreditsPageTemplate));
            ChkbxUltraLightLayoutPourerPage = andereLayouts.Any(o =>
                DiffersLayoutPart(aktLayout, o, l => l.PourerPageTemplate));
            // The parent is derived from the parts rather than compared on its own, so a
            // difference only in theme, version or EasyToRead does not check it.
            ChkbxUltraLightLayout = ChkbxUltraLightLayoutKeyPage
                || ChkbxUltraLightLayoutPoolPage
                || ChkbxUltraLightLayoutCreditPage
                || ChkbxUltraLightLayoutPourerPage;
            // Also set directly, because the change hook does not fire when the parent flag
            // already held this value.
            LayoutOptionenSichtbar = ChkbxUltraLightLayout;
        }

        /// <summary>
        /// Andere Module (aktives Modul ausgeschlossen).
        /// </summary>
        private static List<Module> GetOtherModules()
        {
            // Units without a stored record are skipped here, so the difference search never sees
            // a null. The copy step skips them in the same way.
            List<Module> module = new List<Module>();
            ModuleCtl moduleCtl = Dl.GetModuleCtl();
            foreach (ObsaTraModule modul in DataLoaderFactory.Instance.GetModuls())
            {
                // The active unit is left out, matching the target list built in the constructor.
                if (modul.Number == ActModuleNr)
                {
                    continue;
                }
                Module m = moduleCtl.GetModule(modul.Number);
                if (m != null)
                {
                    module.Add(m);
                }
            }
            return module;
        }

        /// <summary>
        /// Betriebsmodus: Grundeinstellungen oder Haupt-Sperre oder deren Default User abweichend.
        /// </summary>
        private static bool DiffersWorkingMode(Module act, Module other)
        {
            // Either a difference reported by DiffersBasicSettings or a different default user on
            // the main lock marks the working mode group. This matches the copy step, which also
            // writes the main lock's default user under this flag.
            return act.DiffersBasicSettings(other) || DiffersMainLockDefaultUser(act, other);
        }

        /// <summary>
        /// Haupt-Sperre und deren Default User vergleichen.
        /// </summary>
        private static bool DiffersMainLockDefaultUser(Module act, Module other)
        {
            LockCtl lockCtl = Dl.GetLockCtl();
            Lock actMain = lockCtl.GetMainLock(act.ModuleNr);
            Lock otherMain = lockCtl.GetMainLock(other.ModuleNr);
            // When a main lock is missing, the comparison falls back to presence: both missing
            // counts as equal, one missing as different.
            if (actMain == null || otherMain == null)
            {
                return actMain != otherMain;
            }
            // Only the default user attached to each main lock is compared, by DB key through
            // DBUtilities.DBKeyEquals.
            return !DBUtilities.DBKeyEquals(
                lockCtl.GetDefaultUser(actMain),
                lockCtl.GetDefaultUser(otherMain));
        }

        /// <summary>
        /// Tastenverhalten: PreDraw, Zapfknopf-Modus, Zapfstart-Modus, MDB-Vorkasse.
        /// </summary>
        private static bool DiffersKeyBehavior(Module act, Module other)
        {
            // PreDraw is also written by the working mode copy, so either flag carries it to the
            // targets.
            return act.PreDraw != other.PreDraw
                || act.PourButtonMode != other.PourButtonMode
                || act.TapStartMode != other.TapStartMode
                || act.MdbAdvancePayment != other.MdbAdvancePayment;
        }

        /// <summary>
        /// Tischeinstellungen: Flags sowie Tischoffset, Aufräumzeit, Max. Tischnr. und Bereiche.
        /// </summary>
        private static bool DiffersTableSettings(Module act, Module other)
        {
            // The range comparison is last in the chain, so it is skipped as soon as one of the
            // four fields already differs.
            return act.TableObligatory != other.TableObligatory
                || act.TableOffset != other.TableOffset
                || act.TableClearingSeconds != other.TableClearingSeconds
                || act.PlaceNumberMax != other.PlaceNumberMax
                || DiffersAllowedTableRanges(act.ModuleNr, other.ModuleNr);
        }

        /// <summary>
        /// Tischbereiche je Modul, sortiert nach Start + End, paarweise vergleichen.
        /// </summary>
        private static bool DiffersAllowedTableRanges(short actNr, short otherNr)
        {
            AllowedTableRangeCtl ctl = Dl.GetAllowedTableRangeCtl();
            // Without a range controller the ranges count as equal, and only the four fields
            // decide.
            if (ctl == null)
            {
                return false;
            }
            // Sorting by Start, then End makes the comparison ignore storage order. For example,
            // (10–20, 1–5) and (1–5, 10–20) are equal after sorting.
            List<AllowedTableRange> act = ctl.GetReservoir().GetSmartProducts(actNr)
                .OrderBy(r => r.Start).ThenBy(r => r.End).ToList();
            List<AllowedTableRange> other = ctl.GetReservoir().GetSmartProducts(otherNr)
                .OrderBy(r => r.Start).ThenBy(r => r.End).ToList();
            // The count check runs first, so other[i] is only indexed when both lists have the
            // same length. Any pair with a different Start or End then marks a difference.
            return act.Count != other.Count
                || act.Where((r, i) => r.Start != other[i].Start || r.End != other[i].End).Any();
        }

        /// <summary>
        /// Anzeige: Timeouts und Bestätigungsfenster.
        /// </summary>
        private static bool DiffersDisplaySettings(Module act, Module other)
        {
            // Ten display and timeout values are compared, the same ten that the display copy step
            // writes.
            return act.ConfirmationWindowTimeoutSeconds != other.ConfirmationWindowTimeoutSeconds
                || act.PostingExternalKeysDisabled != other.PostingExternalKeysDisabled
                || act.ScreenSaverTimeoutMinutes != other.ScreenSaverTimeoutMinutes
                || act.ScreenOffTimeoutMinutes != other.ScreenOffTimeoutMinutes
                || act.EmptyMessageRepeatIntervalSeconds != other.EmptyMessageRepeatIntervalSeconds
                || act.EmptyMessageTimeoutSeconds != other.EmptyMessageTimeoutSeconds
                || act.SelfServiceTimeoutSeconds != other.SelfServiceTimeoutSeconds
                || act.SelfServiceConfirmationTimeoutSeconds != other.SelfServiceConfirmationTimeoutSeconds
                || act.SelfServiceLoginTimeoutSeconds != other.SelfServiceLoginTimeoutSeconds
                || act.SelfServiceLogoutTimeoutSeconds != other.SelfServiceLogoutTimeoutSeconds;
        }

        /// <summary>
        /// Beleuchtung: Prozentwerte.
        /// </summary>
        private static bool DiffersIllumination(Module act, Module other)
        {
            // The same three percentages are written by the illumination copy step.
            return act.IlluminationHighPercent != other.IlluminationHighPercent
                || act.IlluminationLowPercent != other.IlluminationLowPercent
                || act.IlluminationPowersavePercent != other.IlluminationPowersavePercent;
        }

        /// <summary>
        /// CAN-Knoten und Poolreinigung.
        /// </summary>
        private static bool DiffersCompositeSettings(Module act, Module other)
        {
            // CAN termination and the pool cleaning default are compared in the same group as the
            // cleaner flag and copied together with it.
            return act.CanNodeEnablesCleaner != other.CanNodeEnablesCleaner
                || act.CanTermination != other.CanTermination
                || act.PoolCleaningDefaultEnabled != other.PoolCleaningDefaultEnabled;
        }

        /// <summary>
        /// Default User je Modul: gleiche Menge mit gleichem Typ + LockIndex + TimeEnabled + User.
        /// </summary>
        private static bool DiffersDefaultUsers(Module act, Module other)
        {
            DefaultUserCtl ctl = Dl.GetDefaultUserCtl();
            // Without a default user controller no difference is reported, and the copy step also
            // skips this group then.
            if (ctl == null)
            {
                return false;
            }
            List<DefaultUser> actUsers = ctl.GetReservoir().GetSmartProducts(act.ModuleNr);
            // The other unit's list is copied because matched entries are removed from it below,
            // which must not change the reservoir's own list.
            List<DefaultUser> otherUsers = new List<DefaultUser>(ctl.GetReservoir().GetSmartProducts(other.ModuleNr));
            // Different counts already mean a difference. Equal counts plus a one-to-one match for
            // every entry mean both units hold the same entries.
            if (actUsers.Count != otherUsers.Count)
            {
                return true;
            }
            foreach (DefaultUser u in actUsers)
            {
                // Matching uses type, lock index, time flag and user key; no other values of a
                // default user take part.
                DefaultUser match = otherUsers.FirstOrDefault(r =>
                    r.Type == u.Type
                    && r.LockIndex == u.LockIndex
                    && r.TimeEnabled == u.TimeEnabled
                    && DBUtilities.DBKeyEquals(r.User, u.User));
                if (match == null)
                {
                    return true;
                }
                // Removing each match stops one entry of the other unit from satisfying two equal
                // entries of the active unit. For example, two identical active entries against
                // one identical and one different entry fail on the second.
                otherUsers.Remove(match);
            }
            return false;
        }

        /// <summary>
        /// UltraLight-Layout deserialisieren; null bei leerem oder ungültigem Layout.
        /// </summary>
        private static UltraLightLayout DeserializeLayout(Module module)
        {
            // Null or empty text means no layout and needs no parsing.
            if (string.IsNullOrEmpty(module.MainViewLayout))
            {
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject<UltraLightLayout>(module.MainViewLayout);
            }
            catch (Exception ex)
            {
                // A layout that cannot be parsed is logged with its unit number and then treated
                // like a missing one, so the search and copy steps carry on.
                LogWriter.Instance.Log(MessageType.ERROR,
                    "MainViewLayout von Modul " + module.ModuleNr + " nicht lesbar: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Layout-Einzelteil abweichend (null zählt als "nichts vorhanden" gegen "vorhanden").
        /// </summary>
        private static bool DiffersLayoutPart(UltraLightLayout act, UltraLightLayout other,
                                              Func<UltraLightLayout, object> part)
        {
            // Two missing layouts count as equal and one missing as different. This is settled
            // before part is called, so part never receives null.
            if (act == null && other == null)
            {
                return false;
            }
            if (act == null || other == null)
            {
                return true;
            }
            // The selected values are compared through their JSON text, so lists and arrays
            // compare by content. For example, ["A",[1,2]] and ["A",[1,3]] differ.
            return JsonConvert.SerializeObject(part(act)) != JsonConvert.SerializeObject(part(other));
        }

        /* ---------------- Ausgabe ---------------- */

        /// <summary>
        /// Gewählte Datenblöcke als Textzeilen für den Bestätigungsdialog.
        /// </summary>
        private string GetSelectedDataInfo()
        {
            string zeilenEnde = Environment.NewLine;
            // Starts empty; an empty result is what DataValidAsync reads as no group selected.
            string info = "";
            if (ChkbxTableObligatory)
            {
                info += TxtTableObligatory + zeilenEnde;
            }
            if (ChkbxUltraLightLayout)
            {
                // The layout line lists the checked parts in parentheses. With credit and pool
                // checked, it builds "(credits, pool, " and the trims below turn that into
                // "(credits, pool)".
                info += TxtLayout + " (";
                if (ChkbxUltraLightLayoutCreditPage)
                {
                    info += Ausgabetexte.CreditsPageTemplate + ", ";
                }
                if (ChkbxUltraLightLayoutKeyPage)
                {
                    info += Ausgabetexte.KeysPageTemplate + ", ";
                }
                if (ChkbxUltraLightLayoutPoolPage)
                {
                    info += Ausgabetexte.PoolPageTemplate + ", ";
                }
                if (ChkbxUltraLightLayoutPourerPage)
                {
                    info += Ausgabetexte.PourerPageTemplate + ", ";
                }
                // With no part checked this yields the label followed by "()". That text is not
                // empty, so DataValidAsync needs its own part check.
                info = info.TrimEnd(' ').TrimEnd(',') + ")" + zeilenEnde;
            }
            if (ChkbxWorkingMode)
            {
                info += TxtWorkingMode + zeilenEnde;
            }
            if (ChkbxKeyBehavior)
            {
                info += TxtKeyBehavior + zeilenEnde;
            }
            if (ChkbxBonPrint)
            {
                info += TxtBonPrint + zeilenEnde;
            }
            if (ChkbxDisplaySettings)
            {
                info += TxtDisplaySettings + zeilenEnde;
            }
            if (ChkbxIllumination)
            {
                info += TxtIllumination + zeilenEnde;
            }
            if (ChkbxCanNodeEnablesCleaner)
            {
                info += TxtCanNodeEnablesCleaner + zeilenEnde;
            }
            if (ChkBeepEnabled)
            {
                info += TxtBeepEnabled + zeilenEnde;
            }
            if (ChkUserTimeSetting)
            {
                info += TxtUserTimeSetting + zeilenEnde;
            }
            // Lines follow this fixed order, not the order of the checkboxes, and each ends with a
            // line break.
            return info;
        }

        /// <summary>
        /// Gewählte Ziele als "Modul: 1, 3, 4" oder "Modul: Alle".
        /// </summary>
        private string GetSelectedModulInfo()
        {
            // Returns empty when no target is checked, which DataValidAsync treats as an invalid
            // selection.
            List<DuplikatModul> gewaehlt = Module.Where(m => m.Checked).ToList();
            if (gewaehlt.Count == 0)
            {
                return "";
            }
            // When every listed target is checked, the numbers are replaced by the "all" text.
            // With targets 2, 3 and 5 and only 3 unchecked, the result lists "2, 5".
            if (gewaehlt.Count == Module.Count)
            {
                return Ausgabetexte.Modul + ": " + Ausgabetexte.All;
            }
            return Ausgabetexte.Modul + ": " + string.Join(", ", gewaehlt.Select(m => m.Modul.Number.ToString()));
        }

        /// <summary>
        /// Gültigkeitsprüfung vor dem Übertragen. Bei Fehler Dialog anzeigen.
        /// </summary>
        private async Task<bool> DataValidAsync()
        {
            // An empty group list or an empty target list blocks the transfer with the same
            // message.
            if (string.IsNullOrEmpty(GetSelectedDataInfo()) || string.IsNullOrEmpty(GetSelectedModulInfo()))
            {
                await Dialog.ZeigeAsync(Ausgabetexte.NoDataSelected, "", DialogKnoepfe.Ok);
                return false;
            }
            // Checked separately because the summary text is never empty once the layout parent is
            // set, even with no part checked.
            if (ChkbxUltraLightLayout
                && !ChkbxUltraLightLayoutCreditPage
                && !ChkbxUltraLightLayoutKeyPage
                && !ChkbxUltraLightLayoutPoolPage
                && !ChkbxUltraLightLayoutPourerPage)
            {
                /* Layout gewählt, aber kein Einzelteil. */
                await Dialog.ZeigeAsync(
                    Ausgabetexte.UltraLightEditor + " " + Ausgabetexte.NoDataSelected,
                    "",
                    DialogKnoepfe.Ok);
                return false;
            }
            return true;
        }

        /* ---------------- Übertragung ---------------- */

        /// <summary>
        /// Gewählte Datenblöcke des aktiven Moduls auf die gewählten Zielmodule übertragen.
        /// </summary>
        public async Task<bool> UebertragenAsync()
        {
            /* Gültigkeit der Auswahl */
            if (!await DataValidAsync())
            {
                // An invalid selection returns false without asking, and the dialog stays open.
                return false;
            }

            /* Datenblöcke und Ziele in die Bestätigung aufnehmen. */
            if (await Dialog.ZeigeAsync(
                    Ausgabetexte.AskApplyToModuls
                        .Replace("{0}", Environment.NewLine + GetSelectedDataInfo() + Environment.NewLine)
                        .Replace("{1}", GetSelectedModulInfo()),
                    Ausgabetexte.ApplyToModuls,
                    DialogKnoepfe.OkAbbrechen) == DialogErgebnis.Abbrechen)
            {
                // Cancelling the confirmation writes nothing and also returns false.
                return false;
            }

            ModuleCtl moduleCtl = Dl.GetModuleCtl();
            LockCtl lockCtl = Dl.GetLockCtl();

            /* Quelle einmal laden. */
            Module aktModule = moduleCtl.GetModule(ActModuleNr);
            // The source main lock is looked up once as the onboard lock with index 0. Its default
            // user is read before any target is changed.
            Lock aktMainLock = lockCtl.GetReservoir().GetSmartProduct(aktModule.ModuleNr, LockTypeEnum.LOCK_TYPE_ONBOARD, 0, true);
            List<AllowedTableRange> aktTableRanges = Dl.GetAllowedTableRangeCtl().GetReservoir().GetSmartProducts(aktModule.ModuleNr);
            User aktDefaultUser = lockCtl.GetDefaultUser(aktMainLock);
            DefaultUserCtl defaultUserCtl = Dl.GetDefaultUserCtl();
            /* Default Users der Quelle als Kopien. */
            List<DefaultUser> aktDefaultUsers = new List<DefaultUser>();
            if (defaultUserCtl != null)
            {
                // The source default users are cloned once before the loop, so every target
                // receives the same prepared set.
                aktDefaultUsers.AddRange(defaultUserCtl.GetReservoir().GetSmartProducts(aktModule.ModuleNr)
                    .Select(DefaultUser.Clone));
            }

            // Only checked targets are processed. Within each target, each block runs only when
            // its flag is set, always in this fixed order.
            foreach (ObsaTraModule ziel in Module.Where(m => m.Checked).Select(m => m.Modul))
            {
                // A target without a stored record gets nothing at all, not even the range and
                // default user blocks.
                if (!moduleCtl.GetReservoir().GetSmartProducts(ziel.Number).Any())
                {
                    continue;
                }
                if (ChkbxWorkingMode)
                {
                    // The target is fetched again for every block rather than once per unit, so
                    // each block starts from the reservoir's current object after the previous
                    // Update. [0] is safe because targets without a stored record are skipped.
                    Module targetModule = moduleCtl.GetReservoir().GetSmartProducts(ziel.Number)[0];
                    /* Grundeinstellungen: Sprache, Betriebsmodus, PreDraw, Zeitzone. */
                    targetModule.Language = aktModule.Language;
                    targetModule.WorkingMode = aktModule.WorkingMode;
                    targetModule.PreDraw = aktModule.PreDraw;
                    targetModule.Timezone = aktModule.Timezone;
                    // The unit record is written before the main lock's default user is changed.
                    moduleCtl.Update(targetModule, targetModule.DBKey);
                    /* Haupt-Sperre des Ziels und deren Default User. */
                    Lock targetMainLock = lockCtl.GetReservoir().GetSmartProduct(ziel.Number, LockTypeEnum.LOCK_TYPE_ONBOARD, 0, true);
                    // The target's main lock is found the same way as the source's and receives
                    // the source's default user through SetAndUpdateDefaultUser.
                    lockCtl.SetAndUpdateDefaultUser(aktDefaultUser, targetMainLock);
                }
                if (ChkBeepEnabled)
                {
                    Module targetModule = moduleCtl.GetReservoir().GetSmartProducts(ziel.Number)[0];
                    targetModule.BeepEnabled = aktModule.BeepEnabled;
                    moduleCtl.Update(targetModule, targetModule.DBKey);
                }
                if (ChkbxKeyBehavior)
                {
                    Module targetModule = moduleCtl.GetReservoir().GetSmartProducts(ziel.Number)[0];
                    // Key behavior writes PreDraw again; with both flags set it is the same source
                    // value.
                    targetModule.PreDraw = aktModule.PreDraw;
                    targetModule.PourButtonMode = aktModule.PourButtonMode;
                    targetModule.TapStartMode = aktModule.TapStartMode;
                    targetModule.MdbAdvancePayment = aktModule.MdbAdvancePayment;
                    moduleCtl.Update(targetModule, targetModule.DBKey);
                }
                if (ChkbxUltraLightLayout)
                {
                    // Parsed again for each target. When the source layout is empty or unreadable,
                    // no target layout is touched.
                    UltraLightLayout aktLayout = DeserializeLayout(aktModule);
                    if (aktLayout != null)
                    {
                        Module targetModule = moduleCtl.GetReservoir().GetSmartProducts(ziel.Number)[0];
                        /* Ziel-Layout behält vorhandene Einzelteile; nur gehakte je Modul übernehmen. */
                        UltraLightLayout targetLayout = DeserializeLayout(targetModule) ?? new UltraLightLayout();
                        // Each checked part overwrites the matching target values. Unchecked parts
                        // keep what the target had, or stay empty when the target's layout was
                        // missing or unreadable.
                        if (ChkbxUltraLightLayoutCreditPage)
                        {
                            targetLayout.CreditsPageTemplate = aktLayout.CreditsPageTemplate;
                        }
                        if (ChkbxUltraLightLayoutKeyPage)
                        {
                            targetLayout.KeysPageTemplate = aktLayout.KeysPageTemplate;
                            targetLayout.ExplicitKeysPages = aktLayout.ExplicitKeysPages;
                        }
                        if (ChkbxUltraLightLayoutPoolPage)
                        {
                            targetLayout.PoolPageTemplate = aktLayout.PoolPageTemplate;
                            targetLayout.PoolPageAdditional = aktLayout.PoolPageAdditional;
                            targetLayout.ExplicitPoolPages = aktLayout.ExplicitPoolPages;
                        }
                        if (ChkbxUltraLightLayoutPourerPage)
                        {
                            targetLayout.PourerPageTemplate = aktLayout.PourerPageTemplate;
                        }
                        // EasyToRead, Theme and Version are taken from the source on every layout
                        // copy, whichever parts are checked.
                        targetLayout.EasyToRead = aktLayout.EasyToRead;
                        targetLayout.Theme = aktLayout.Theme;
                        targetLayout.Version = aktLayout.Version;
                        // The merged layout is stored back as JSON text in MainViewLayout.
                        targetModule.MainViewLayout = JsonConvert.SerializeObject(targetLayout);
                        moduleCtl.Update(targetModule, targetModule.DBKey);
                    }
                }
                if (ChkbxTableObligatory)
                {
                    Module targetModule = moduleCtl.GetReservoir().GetSmartProducts(ziel.Number)[0];
                    /* Flags, Tischoffset, Aufräumzeit, Max. Tischnr. und Bereiche. */
                    targetModule.TableObligatory = aktModule.TableObligatory;
                    targetModule.TableOffset = aktModule.TableOffset;
                    targetModule.TableClearingSeconds = aktModule.TableClearingSeconds;
                    targetModule.PlaceNumberMax = aktModule.PlaceNumberMax;
                    // The unit fields are saved before the range rows are replaced.
                    moduleCtl.Update(targetModule, targetModule.DBKey);

                    AllowedTableRangeCtl targetTableCtl = Dl.GetAllowedTableRangeCtl();
                    /* Ziel-Bereiche: erst löschen, dann die des aktiven Moduls. */
                    foreach (AllowedTableRange alt in targetTableCtl.GetReservoir().GetSmartProducts(ziel.Number).ToArray())
                    {
                        // Every old range of the target is deleted before any insert. The
                        // deletions walk an array copy, so they do not alter the sequence being
                        // iterated.
                        targetTableCtl.Delete(alt, null);
                    }
                    // The source ranges were read before the loop. Each one is cloned and given
                    // the target number, so the source rows stay unchanged.
                    foreach (AllowedTableRange alt in aktTableRanges)
                    {
                        AllowedTableRange targetRange = AllowedTableRange.Clone(alt);
                        targetRange.ModuleNr = ziel.Number;
                        targetTableCtl.Insert(targetRange);
                    }
                }
                if (ChkbxBonPrint)
                {
                    Module targetModule = moduleCtl.GetReservoir().GetSmartProducts(ziel.Number)[0];
                    // SetModuleBonPrint takes the source's bon print value as a whole instead of
                    // field by field.
                    targetModule.SetModuleBonPrint(aktModule.ModuleBonPrint);
                    moduleCtl.Update(targetModule, targetModule.DBKey);
                }
                if (ChkbxDisplaySettings)
                {
                    Module targetModule = moduleCtl.GetReservoir().GetSmartProducts(ziel.Number)[0];
                    targetModule.ConfirmationWindowTimeoutSeconds = aktModule.ConfirmationWindowTimeoutSeconds;
                    targetModule.PostingExternalKeysDisabled = aktModule.PostingExternalKeysDisabled;
                    targetModule.ScreenSaverTimeoutMinutes = aktModule.ScreenSaverTimeoutMinutes;
                    targetModule.ScreenOffTimeoutMinutes = aktModule.ScreenOffTimeoutMinutes;
                    targetModule.EmptyMessageRepeatIntervalSeconds = aktModule.EmptyMessageRepeatIntervalSeconds;
                    targetModule.EmptyMessageTimeoutSeconds = aktModule.EmptyMessageTimeoutSeconds;
                    targetModule.SelfServiceTimeoutSeconds = aktModule.SelfServiceTimeoutSeconds;
                    targetModule.SelfServiceConfirmationTimeoutSeconds = aktModule.SelfServiceConfirmationTimeoutSeconds;
                    targetModule.SelfServiceLoginTimeoutSeconds = aktModule.SelfServiceLoginTimeoutSeconds;
                    targetModule.SelfServiceLogoutTimeoutSeconds = aktModule.SelfServiceLogoutTimeoutSeconds;
                    moduleCtl.Update(targetModule, targetModule.DBKey);
                }
                if (ChkbxIllumination)
                {
                    Module targetModule = moduleCtl.GetReservoir().GetSmartProducts(ziel.Number)[0];
                    targetModule.IlluminationHighPercent = aktModule.IlluminationHighPercent;
                    targetModule.IlluminationLowPercent = aktModule.IlluminationLowPercent;
                    targetModule.IlluminationPowersavePercent = aktModule.IlluminationPowersavePercent;
                    moduleCtl.Update(targetModule, targetModule.DBKey);
                }
                if (ChkbxCanNodeEnablesCleaner)
                {
                    Module targetModule = moduleCtl.GetReservoir().GetSmartProducts(ziel.Number)[0];
                    targetModule.CanNodeEnablesCleaner = aktModule.CanNodeEnablesCleaner;
                    targetModule.CanTermination = aktModule.CanTermination;
                    targetModule.PoolCleaningDefaultEnabled = aktModule.PoolCleaningDefaultEnabled;
                    moduleCtl.Update(targetModule, targetModule.DBKey);
                }
                // Runs only with a default user controller, matching the comparison, which reports
                // no difference without one.
                if (ChkUserTimeSetting && defaultUserCtl != null)
                {
                    /* Ziel-Default Users: erst löschen, dann die des aktiven Moduls. */
                    foreach (DefaultUser du in defaultUserCtl.GetReservoir().GetSmartProducts(ziel.Number).ToArray())
                    {
                        // All target default users are deleted before the source set is inserted,
                        // so the target ends with exactly the source's entries. The loop walks an
                        // array snapshot.
                        defaultUserCtl.Delete(du, null);
                    }
                    foreach (DefaultUser du in aktDefaultUsers)
                    {
                        // Cloning again for each target keeps the inserted objects separate from
                        // the prepared list and from other targets' rows.
                        DefaultUser targetDu = DefaultUser.Clone(du);
                        targetDu.ModuleNr = ziel.Number;
                        defaultUserCtl.Insert(targetDu);
                    }
                }
            }
            // The done message reuses the target summary, so it names the same units as the
            // confirmation did.
            await Dialog.ZeigeAsync(Ausgabetexte.ApplyToModulsDone.Replace("{0}", GetSelectedModulInfo()), "", DialogKnoepfe.Ok);
            /* Nach erfolgreicher Übertragung schließen. */
            Schliessen?.Invoke();
            // Reached only after every checked target was processed, and after the close action
            // was called if one is set.
            return true;
        }

        /// <summary>Kompakte Zustandsspur: gehakte Checkboxen + Modul-Checks.</summary>
        public string TestZustand()
        {
            // Lists the names of the checked flags in a fixed order, then each target number
            // marked + for checked or - for unchecked. For example: "Haken [Beep, Table] Module
            // [2+, 3-]".
            return "Haken [" + string.Join(", ", new[] {
                new { Name = "WorkingMode", Checked = ChkbxWorkingMode },
                new { Name = "UserTime", Checked = ChkUserTimeSetting },
                new { Name = "KeyBehavior", Checked = ChkbxKeyBehavior },
                new { Name = "Beep", Checked = ChkBeepEnabled },
                new { Name = "Layout", Checked = ChkbxUltraLightLayout },
                new { Name = "Key", Checked = ChkbxUltraLightLayoutKeyPage },
                new { Name = "Pool", Checked = ChkbxUltraLightLayoutPoolPage },
                new { Name = "Credit", Checked = ChkbxUltraLightLayoutCreditPage },
                new { Name = "Pourer", Checked = ChkbxUltraLightLayoutPourerPage },
                new { Name = "Display", Checked = ChkbxDisplaySettings },
                new { Name = "Table", Checked = ChkbxTableObligatory },
                new { Name = "BonPrint", Checked = ChkbxBonPrint },
                new { Name = "Illumination", Checked = ChkbxIllumination },
                new { Name = "Composite", Checked = ChkbxCanNodeEnablesCleaner },
            }.Where(x => x.Checked).Select(x => x.Name)) + "] Module [" +
                   string.Join(", ", Module.Select(m => m.Modul.Number + (m.Checked ? "+" : "-"))) + "]";
        }
    }
}
