/*
 * Edits a single self-service point: a working copy is loaded or created, shown in the form,
 * written back from the form on each UpdateData call, and then saved or deleted through the
 * controller. LoadData must run before DisplayData, because it sets the working copy, the stored
 * baseline, the parameter data and the start values that change tracking compares against. The
 * point-type and remote-point dropdowns limit each other, and their change handlers refill the
 * other list. The fillingLists and syncingLists flags stop those handlers, and UpdateData, from
 * acting on temporary selections while lists are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Tools;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen
{
    public partial class UcSelfservicePointViewModel : MaskeViewModel
    {
        /// <summary>
        /// Controller for self-service points; it supplies the reservoir, parameter loading and
        /// storing, Alter, Delete and the noScanner value.
        /// </summary>
        private readonly SelfservicePointCtl ctl;

        /// <summary>
        /// Working copy the form edits; null when no record is shown, after a new entry is saved
        /// and after a delete, and most methods return early in that case.
        /// </summary>
        private SelfservicePoint clone;
        /// <summary>
        /// Stored record used as the baseline for DataChanged and for which list entries stay
        /// selectable; null in new-entry mode.
        /// </summary>
        private SelfservicePoint compare;

        /// <summary>
        /// True while a dropdown list is rebuilt; change handlers and UpdateData ignore events
        /// then. Callers save and restore the old value, so nested fills keep the outer state.
        /// </summary>
        private bool fillingLists;
        /// <summary>
        /// True while one dropdown handler adjusts the other; it keeps the point-type handler from
        /// re-entering its new-entry block and keeps UpdateData from writing half-updated
        /// selections.
        /// </summary>
        private bool syncingLists;

        /// <summary>
        /// Reason SaveData refused to save; NachSpeichernAsync shows it once and clears it.
        /// </summary>
        private string meldungNachSpeichern;

        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        public string LblScanner => Ausgabetexte.Scanner;
        public string LblSelfserviceRemotePoint => Ausgabetexte.FormConnectorEnum_SELFSERVICE_REMOTE_POINT;
        public string LblAgeRestriction => Ausgabetexte.AgeRestriction;
        public string LblCategoryA => Ausgabetexte.CategoryCheckA;
        public string LblCategoryB => Ausgabetexte.CategoryCheckB;
        public string LblCategoryC => Ausgabetexte.CategoryCheckC;
        public string LblInactiveTimeoutSeconds => Ausgabetexte.SelfServiceTimeoutSeconds;
        public string LblInitialButtonPage => Ausgabetexte.InitialButtonPage;
        public string LblPointType => Ausgabetexte.PointType;
        public string LblUniposBranchcode => Ausgabetexte.UniposBranchcode;
        public string LblZvtMinimumAge => Ausgabetexte.MinimumAge;

        /// <summary>
        /// Range of the initial button page input; InitInputParams clamps loaded values into the
        /// same 0..20 range.
        /// </summary>
        public decimal InitialButtonPageMin => 0;

        public decimal InitialButtonPageMax => 20;

        /// <summary>
        /// Items come from the ServicePointType enum, and each item's Id is the int value of its
        /// member, which the casts below rely on.
        /// </summary>
        private readonly Selector selPointType = new Selector(typeof(ServicePointType));

        [ObservableProperty] private List<SelectorItem> _pointTypeItems = new List<SelectorItem>();
        [ObservableProperty] private List<SelfserviceRemotePoint> _remoteItems = new List<SelfserviceRemotePoint>();
        [ObservableProperty] private List<Scanner> _scannerItems = new List<Scanner>();

        [ObservableProperty] private bool _tlpGlobalVisible = true;
        [ObservableProperty] private SelectorItem _drpPointType;
        [ObservableProperty] private SelfserviceRemotePoint _drpSelfserviceRemotePoint;
        [ObservableProperty] private bool _drpSelfserviceRemotePointEnabled = true;
        [ObservableProperty] private Scanner _drpScanner;
        [ObservableProperty] private bool _chkAgeRestriction;
        [ObservableProperty] private bool _chkCategoryA;
        [ObservableProperty] private bool _chkCategoryB;
        [ObservableProperty] private bool _chkCategoryC;
        /// <summary>
        /// Numeric inputs are held as strings; UpdateParams parses them with fallbacks of 30 and 0.
        /// </summary>
        [ObservableProperty] private string _nmInactiveTimeoutSeconds;
        [ObservableProperty] private string _nmZvtMinimumAge;
        [ObservableProperty] private string _edtUniposBranchcode;
        /// <summary>
        /// Nullable decimal for the numeric input; it is cast to int when compared and when written
        /// back, and null counts as 0.
        /// </summary>
        [ObservableProperty] private decimal? _nmInitialButtonPage;
        [ObservableProperty] private bool _scannerSichtbar;
        [ObservableProperty] private bool _ageSichtbar;
        [ObservableProperty] private bool _categorySichtbar;
        [ObservableProperty] private bool _uniposSichtbar;
        [ObservableProperty] private bool _zvtSichtbar;

        /// <summary>
        /// Each FeldVerfolgen call pairs a label and a control with a predicate that compares the
        /// current value against the start value captured in TrackerStart; the predicates read
        /// clone and those start fields.
        /// </summary>
        public UcSelfservicePointViewModel() : base()
        {
            ctl = GetDataLoader().GetSelfservicePointCtl();
            FeldVerfolgen("lblSelfserviceRemotePoint", "drpSelfserviceRemotePoint",
                () => Util.ToTechStringOrEmpty(clone.SelfserviceRemotePoint) != startRemote);
            FeldVerfolgen("lblScanner", "drpScanner", () => Util.ToTechStringOrEmpty(clone.Scanner) != startScanner);
            FeldVerfolgen("lblPointType", "drpPointType", () => (int)clone.PointType != startPointType);
            FeldVerfolgen("lblAgeRestriction", "chkAgeRestriction", () => ChkAgeRestriction.ToString() != startAge);
            FeldVerfolgen("lblCategoryA", "chkCategoryA", () => ChkCategoryA.ToString() != startCatA);
            FeldVerfolgen("lblCategoryB", "chkCategoryB", () => ChkCategoryB.ToString() != startCatB);
            FeldVerfolgen("lblCategoryC", "chkCategoryC", () => ChkCategoryC.ToString() != startCatC);
            FeldVerfolgen("lblInactiveTimeoutSeconds", "nmInactiveTimeoutSeconds",
                () => (NmInactiveTimeoutSeconds ?? "") != startTimeout);
            FeldVerfolgen("lblZvtMinimumAge", "nmZvtMinimumAge", () => (NmZvtMinimumAge ?? "") != startZvt);
            FeldVerfolgen("lblUniposBranchcode", "edtUniposBranchcode", () => (EdtUniposBranchcode ?? "") != startUnipos);
            // The page is compared as an int string, so an empty input equals a start value of
            // "0".
            FeldVerfolgen("lblInitialButtonPage", "nmInitialButtonPage",
                () => ((int)(NmInitialButtonPage ?? 0)).ToString() != startPage);
        }

        /// <summary>
        /// Parameters parsed from the working copy; ctl.LoadParams replaces them on load and on a
        /// remote point change, UpdateParams writes the form into them, and ctl.UpdateParameters
        /// writes them back into clone.
        /// </summary>
        private SelfservicePointParameter paramData = new SelfservicePointParameter();
        /// <summary>
        /// Unknown parameter names last warned about, so reloading the same record does not repeat
        /// the warning; it starts empty, so an empty name list never warns.
        /// </summary>
        private string reportedUnknownParameters = string.Empty;

        /// <summary>
        /// Module number under which remote points are kept, derived from the major version and the
        /// active module; used to list remote points and to re-key a popup result.
        /// </summary>
        private short OwnerModuleNrRemotePoint()
        {
            return SelfserviceRemotePointCtl.GetOwnerModuleNr(
                DataLoaderFactory.Instance.GetMajorVersion(),
                GetActModuleNr());
        }

        /// <summary>
        /// The footer buttons depend on whether a working copy exists.
        /// </summary>
        public override void SetNewEditMode(bool newEntryMode)
        {
            base.SetNewEditMode(newEntryMode);
            SetButtonFooter(clone != null, newEntryMode);
        }

        /// <summary>
        /// The mode is switched first, so LoadData creates a fresh point for the active module
        /// instead of reading FormConnector.DBKey.
        /// </summary>
        protected override Task AddNewEntryAsync()
        {
            SetNewEditMode(true);
            TlpGlobalVisible = true;
            SetEditable(LoadData());
            DisplayData();
            return Task.CompletedTask;
        }

        private void SetMyComponentVisible(bool visible)
        {
            TlpGlobalVisible = visible;
            SetButtonFooter(visible, NeuAnlageModus);
        }

        /// <summary>
        /// Returns the working copy, or null after hiding the form when in edit mode there is no
        /// key or no stored record.
        /// </summary>
        protected override SmartProduct LoadData()
        {
            if (NeuAnlageModus)
            {
                clone = new SelfservicePoint(GetActModuleNr());
            }
            else
            {
                if (FormConnector.DBKeyIsEmpty())
                {
                    clone = null;
                    SetMyComponentVisible(false);
                    return null;
                }

                // The form edits the object returned by Clone, while compare below is fetched from
                // the reservoir separately, and DataChanged compares the two.
                clone = SelfservicePoint.Clone(ctl.GetReservoir().GetSmartProduct(FormConnector.DBKey));
                if (clone == null)
                {
                    SetMyComponentVisible(false);
                    return null;
                }
            }

            TlpGlobalVisible = true;

            paramData = ctl.LoadParams(clone);
            ReportUnknownParameters();
            // Input fields and their visibility are only set when a remote point exists, because
            // the visible fields depend on its service type.
            if (clone.SelfserviceRemotePoint != null)
                InitInputParams(paramData, clone.SelfserviceRemotePoint.ServiceType);

            SetButtonFooter(true, NeuAnlageModus);

            compare = NeuAnlageModus ? null : ctl.GetReservoir().GetSmartProduct(FormConnector.DBKey);

            SetHeaderInfos(clone);
            HighlightInvalidControls(TaltanorMessageContainer);
            // Runs before any user edit, so the start values reflect the stored parameters.
            TrackerStart();
            UpdateScannerVisibility();

            return clone;
        }

        private string startRemote;
        private string startScanner;
        private int startPointType;
        private string startAge;
        private string startCatA;
        private string startCatB;
        private string startCatC;
        private string startTimeout;
        private string startZvt;
        private string startUnipos;
        private string startPage;

        private void TrackerStart()
        {
            // Start values are kept as strings, and absent parameters become "".
            startRemote = Util.ToTechStringOrEmpty(clone.SelfserviceRemotePoint);
            startScanner = Util.ToTechStringOrEmpty(clone.Scanner);
            startPointType = (int)clone.PointType;

            var p = SelfservicePointParameter.LoadParameter(clone.Parameters);
            startAge = p.AgeRestriction?.ToString() ?? "";
            startCatA = p.CategoryA?.ToString() ?? "";
            startCatB = p.CategoryB?.ToString() ?? "";
            startCatC = p.CategoryC?.ToString() ?? "";
            startTimeout = p.InactiveTimeoutSeconds?.ToString() ?? "";
            startZvt = p.ZvtMinimumAge?.ToString() ?? "";
            startUnipos = p.UniposBranchcode ?? "";
            startPage = p.InitialButtonPage?.ToString() ?? "";
        }

        /// <summary>
        /// FillPointType must run before SetCmbxPointType, which looks up the selection in
        /// PointTypeItems; in new-entry mode no point type is preselected, so the user must choose
        /// one.
        /// </summary>
        protected override void DisplayData()
        {
            if (clone == null) return;

            SetParamNotVisible();
            FillScanners(clone.ModuleNr);
            FillSelfserviceRemotePoint();
            FillPointType();
            SetCmbxPointType(NeuAnlageModus ? null : clone.PointType);
            UpdateRemotePointEnabled();

            // Validation messages for the header are only built for existing records.
            if (!NeuAnlageModus && FormConnector != null)
            {
                var container = new TaltanorMessageContainer("Selfservice");
                FormConnector.TaltanorValidator?.Validate(clone, container);
                SetHeaderInfo(container, clone);
            }
        }

        /// <summary>
        /// Warns only when the set of unknown names differs from the last report: loading the same
        /// record with unknown name x twice warns once, and a record with none resets the memory
        /// silently.
        /// </summary>
        private void ReportUnknownParameters()
        {
            string names = JsonUnknownParameters.GetNames(paramData.UnknownParameters);
            if (names == reportedUnknownParameters) return;
            reportedUnknownParameters = names;

            if (names.Length > 0)
                LogWriter.Instance.LogUserNotification(MessageType.WARNING,
                    JsonUnknownParameters.GetMessage(Util.EnumTranslate(FormConnectorEnum.SELFSERVICE_POINT), names));
        }

        private LockDisplayLock GetSelectedLock()
        {
            return new LockDisplayLock(GetDataLoader().GetLockCtl().GetMainLock(GetActModuleNr()));
        }

        private SelfservicePoint GetStoredSelfservicePoint()
        {
            return NeuAnlageModus ? null : compare;
        }

        /// <summary>
        /// Lists remote points of the owner module that can be assigned to a service point; in
        /// new-entry mode a point type must also be chosen and allowed for the remote's service
        /// type, so with no type the list is empty. The stored remote point is kept even if it no
        /// longer qualifies, so an existing record still shows its value.
        /// </summary>
        private void FillSelfserviceRemotePoint()
        {
            bool oldFilling = fillingLists;
            fillingLists = true;

            var stored = GetStoredSelfservicePoint()?.SelfserviceRemotePoint;
            var selectedPointType = NeuAnlageModus ? GetSelectedPointTypeOrNull() : null;
            var list = new List<SelfserviceRemotePoint>();
            foreach (var i in GetDataLoader().GetSelfserviceRemotePointCtl().GetReservoir()
                         .GetSmartProducts(OwnerModuleNrRemotePoint()))
            {
                bool assignable = MuxSelfServiceRemotePoint.IsAssignableToServicePoint(i.ServiceType);
                if (NeuAnlageModus)
                    assignable = assignable && selectedPointType.HasValue
                                            && MuxSelfServiceRemotePoint.IsPointTypeAllowed(i.ServiceType, selectedPointType.Value);

                if (!assignable)
                {
                    if (!i.DBKey.Equals(stored?.DBKey)) continue;
                }

                list.Add(i);
            }

            RemoteItems = list;
            // Cleared while fillingLists is set, so the change handler ignores the temporary null.
            DrpSelfserviceRemotePoint = null;

            fillingLists = oldFilling;

            // The real selection is set after the flag is restored, so it reaches
            // OnDrpSelfserviceRemotePointChanged; it is matched by DBKey and stays null when the
            // clone's remote point is not in the list.
            var soll = GetDataLoader().GetSelfserviceRemotePointCtl().GetReservoir()
                .GetSmartProduct(clone?.SelfserviceRemotePoint?.DBKey);
            DrpSelfserviceRemotePoint = soll == null
                ? null
                : RemoteItems.FirstOrDefault(x => x.DBKey.Equals(soll.DBKey));
        }

        /// <summary>
        /// In new-entry mode the remote dropdown stays disabled until a point type is chosen,
        /// matching the empty list in that state.
        /// </summary>
        private void UpdateRemotePointEnabled()
        {
            DrpSelfserviceRemotePointEnabled = !NeuAnlageModus || DrpPointType != null;
        }

        /// <summary>
        /// True only when the working copy still has both its stored remote point and its stored
        /// point type; the remote handler then keeps the type even if the combination is no longer
        /// allowed.
        /// </summary>
        private bool IsStoredRemotePointAndPointType()
        {
            var orig = GetStoredSelfservicePoint();
            var o = orig?.SelfserviceRemotePoint;
            var n = clone?.SelfserviceRemotePoint;

            return orig != null
                   && o != null
                   && n != null
                   && orig.PointType == clone.PointType
                   && o.DBKey.Equals(n.DBKey);
        }

        /// <summary>
        /// With a remote point set, only point types allowed for its service type are offered, but
        /// the stored type is always kept; without one, all types are offered. If the filter leaves
        /// nothing, the remote's default type is added. The selection is reset, so callers follow
        /// with SetCmbxPointType.
        /// </summary>
        private void FillPointType()
        {
            bool oldFilling = fillingLists;
            fillingLists = true;

            var remote = clone?.SelfserviceRemotePoint;
            var stored = GetStoredSelfservicePoint()?.PointType;
            var list = selPointType.GetSelectors().Where(i =>
            {
                if (remote != null && !(stored.HasValue && i.Id == (int)stored.Value))
                    return MuxSelfServiceRemotePoint.IsPointTypeAllowed(
                        remote.ServiceType,
                        (ServicePointType)i.Id);

                return true;
            }).ToList();

            if (list.Count == 0 && remote != null)
                list.Add(selPointType.GetSelectorItem((int)MuxSelfServiceRemotePoint
                    .GetDefaultPointType(remote.ServiceType)));

            PointTypeItems = list;
            DrpPointType = null;

            fillingLists = oldFilling;
        }

        /// <summary>
        /// Fallback chain: the requested type, else the remote's default type, else the first item;
        /// null clears the selection. For example, a requested type that was filtered out yields
        /// the remote's default type.
        /// </summary>
        private void SetCmbxPointType(ServicePointType? pointTypeOrNull)
        {
            if (!pointTypeOrNull.HasValue)
            {
                DrpPointType = null;
                return;
            }

            var typeItem = PointTypeItems.FirstOrDefault(x => x.Id == (int)pointTypeOrNull.Value);
            if (typeItem == null && clone?.SelfserviceRemotePoint != null)
                typeItem = PointTypeItems.FirstOrDefault(x =>
                    x.Id == (int)MuxSelfServiceRemotePoint.GetDefaultPointType(
                        clone.SelfserviceRemotePoint.ServiceType));

            DrpPointType = typeItem ?? PointTypeItems.FirstOrDefault();
        }

        /// <summary>
        /// Falls back to clone.PointType when nothing is selected; the OrNull variant below is used
        /// where having no choice matters, namely new-entry filtering and the popup.
        /// </summary>
        private ServicePointType GetSelectedPointType()
        {
            return DrpPointType == null ? clone.PointType : (ServicePointType)DrpPointType.Id;
        }

        private ServicePointType? GetSelectedPointTypeOrNull()
        {
            return DrpPointType == null ? null : (ServicePointType)DrpPointType.Id;
        }

        private bool IsBridge()
        {
            return clone != null && MuxSelfservicePoint.IsBridge(GetSelectedPointType());
        }

        private bool IsZvt()
        {
            return clone?.SelfserviceRemotePoint != null
                   && MuxSelfServiceRemotePoint.IsZvtTerminal(clone.SelfserviceRemotePoint.ServiceType);
        }

        /// <summary>
        /// The scanner is shown only if the remote point supports one and the selected type is not
        /// a bridge.
        /// </summary>
        private void UpdateScannerVisibility()
        {
            bool supports = clone != null && MuxSelfServiceRemotePoint.SupportScanner(clone.SelfserviceRemotePoint);
            ScannerSichtbar = supports && !IsBridge();
        }

        /// <summary>
        /// Opens the remote-point popup preset with the chosen point type. On confirm, the result
        /// is re-keyed to the owner module and fetched from the reservoir; in new-entry mode with
        /// no type yet, that remote's default type is selected, which refills the list through the
        /// point-type handler. The list is refilled afterwards in either case, so a new entry
        /// appears.
        /// </summary>
        [RelayCommand]
        public async Task AddRemoteServicePointAsync()
        {
            if (clone == null) return;

            var popup = UcSelfserviceRemotePointViewModel.NeuPopup(GetSelectedPointTypeOrNull());
            if (!await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.FormConnectorEnum_SELFSERVICE_REMOTE_POINT))
                return;

            if (popup.PopupErgebnis is SelfserviceRemotePoint popupRp)
            {
                var key = DBKey.Clone(popupRp.DBKey);
                key.ModuleNr = OwnerModuleNrRemotePoint();
                var fresh = GetDataLoader().GetSelfserviceRemotePointCtl().GetReservoir().GetSmartProduct(key);

                if (NeuAnlageModus && fresh != null && DrpPointType == null)
                    SetCmbxPointType(MuxSelfServiceRemotePoint.GetDefaultPointType(fresh.ServiceType));

                clone.SetSelfserviceRemotePoint(fresh);
            }

            FillSelfserviceRemotePoint();
            DataChangedPruefen();
        }

        /// <summary>
        /// Scanners of the given module; the selection is matched by DBKey, and a missing or empty
        /// key selects nothing.
        /// </summary>
        private void FillScanners(short moduleNr)
        {
            ScannerItems = GetDataLoader().GetScannerCtl().GetReservoir().GetSmartProducts(moduleNr).ToList();
            var sel = clone?.Scanner;
            DrpScanner = sel == null || DBUtilities.IsNullOrEmpty(sel.DBKey)
                ? null
                : ScannerItems.FirstOrDefault(x => x.DBKey != null && x.DBKey.Equals(sel.DBKey));
        }

        /// <summary>
        /// Returns ctl.noScanner instead of null when nothing is chosen, the type is a bridge or
        /// the remote lacks scanner support, so UpdateData clears the scanner in those cases.
        /// </summary>
        private Scanner GetSelectedScanner()
        {
            if (DrpScanner == null || IsBridge()
               || !MuxSelfServiceRemotePoint.SupportScanner(clone.SelfserviceRemotePoint))
            {
                return ctl.noScanner;
            }

            return DrpScanner;
        }

        [RelayCommand]
        public async Task AddScannerAsync()
        {
            if (clone == null) return;

            // Pending edits are written into clone first, because FillScanners below rebuilds the
            // selection from clone.Scanner.
            UpdateData();
            var popup = UcScannerViewModel.NeuPopup();
            if (await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.Scanner))
            {
                if (popup.PopupErgebnis is Scanner popupScanner)
                    clone.SetScanner(GetDataLoader().GetScannerCtl().GetReservoir()
                        .GetSmartProduct(popupScanner.DBKey));

                FillScanners(clone.ModuleNr);
                DataChangedPruefen();
            }
        }

        /// <summary>
        /// Skipped during list rebuilds so temporary null selections are not written. Parameters
        /// are updated first, then the references and the point type, and ctl.UpdateParameters
        /// stores paramData in clone; the lock is always the main lock of the active module.
        /// </summary>
        protected override void UpdateData()
        {
            if ((clone == null) || fillingLists || syncingLists) return;

            UpdateParams(paramData);
            clone.SetLockDisplayLock(GetSelectedLock());
            clone.SetScanner(GetSelectedScanner());
            clone.SetSelfserviceRemotePoint(DrpSelfserviceRemotePoint);
            clone.PointType = GetSelectedPointType();
            ctl.UpdateParameters(clone, paramData);
        }

        public override bool DataChanged()
        {
            // With no connector or no working copy, or in edit mode without a key, nothing counts
            // as changed; otherwise the form is written into clone before comparing with the
            // stored record.
            if (FormConnector == null || clone == null || (FormConnector.DBKey == null && !NeuAnlageModus))
                return false;

            UpdateData();

            return !clone.Equals(compare);
        }

        protected override bool DataValid()
        {
            return clone == null || DataValid(clone);
        }

        /// <summary>
        /// New entries need a chosen point type, otherwise saving stops and the message is shown
        /// afterwards. After Alter succeeds, the stored record is re-read: a new entry clears the
        /// copy, leaves new-entry mode and adds a tile; an edit passes the record to the connector
        /// and resets.
        /// </summary>
        public override bool SaveData()
        {
            meldungNachSpeichern = null;
            if (clone == null) return false;

            if (NeuAnlageModus && DrpPointType == null)
            {
                meldungNachSpeichern = Ausgabetexte.PleaseSelect + ": " + Ausgabetexte.PointType;
                return false;
            }

            UpdateData();
            if (!DataValid()) return false;

            ctl.UpdateParameters(clone, paramData);
            bool success = ctl.Alter(clone, clone.DBKey);
            if (!success) return false;

            var stored = ctl.GetReservoir().GetSmartProduct(clone.DBKey);

            if (NeuAnlageModus)
            {
                clone = null;
                SetNewEditMode(false);
                Menue?.NeueKachel(stored);
            }
            else
            {
                FormConnector.Update(stored);
                ResetData();
            }

            return success;
        }

        protected override async Task NachSpeichernAsync()
        {
            if (meldungNachSpeichern != null)
            {
                string meldung = meldungNachSpeichern;
                meldungNachSpeichern = null;
                await Dialog.ZeigeAsync(meldung, Ausgabetexte.Warning, DialogKnoepfe.Ok);
            }
        }

        protected override async Task DeleteDataAsync()
        {
            // Nothing happens without a connector, with a zero connector enum or with no working
            // copy.
            if (FormConnector == null || FormConnector.FormConnectorEnum == 0 || clone == null) return;

            if (await FormUtils.AskDeleteAsync(Ausgabetexte.Device, ctl, clone))
            {
                if (ctl.Delete(clone))
                {
                    clone = null;
                    // The form is hidden when there is no menu or the tile could not be removed.
                    if (Menue == null || !Menue.EntferneKachel(FormConnector))
                        SetMyComponentVisible(false);
                    DatenGespeichertMelden();
                }
            }
        }

        /// <summary>
        /// Defaults apply for absent parameters: timeout 30, page 0, minimum age 0. The page is
        /// clamped, so 25 becomes 20 and -3 becomes 0. Branch code visibility follows
        /// clone.PointType, while age and category visibility follow the remote's service type.
        /// </summary>
        private void InitInputParams(SelfservicePointParameter p, SelfserviceRemotePointEnum remoteType)
        {
            SetParamNotVisible();

            ChkAgeRestriction = p.AgeRestriction ?? false;
            ChkCategoryA = p.CategoryA ?? false;
            ChkCategoryB = p.CategoryB ?? false;
            ChkCategoryC = p.CategoryC ?? false;
            NmInactiveTimeoutSeconds = (p.InactiveTimeoutSeconds ?? 30).ToString();
            int page = p.InitialButtonPage ?? 0;
            NmInitialButtonPage = Math.Clamp(page, 0, 20);
            EdtUniposBranchcode = p.UniposBranchcode ?? string.Empty;
            UniposSichtbar = MuxSelfservicePoint.IsUniposBranchcodeRelevant(clone.PointType);
            NmZvtMinimumAge = (p.ZvtMinimumAge ?? 0).ToString();

            AgeSichtbar = MuxSelfServiceRemotePoint.SupportAgeRestriction(remoteType);
            CategorySichtbar = MuxSelfServiceRemotePoint.SupportHotelCategory(remoteType);
        }

        /// <summary>
        /// Leaves the scanner and ZVT visibility untouched; their own updates set them.
        /// </summary>
        private void SetParamNotVisible()
        {
            AgeSichtbar = false;
            CategorySichtbar = false;
            UniposSichtbar = false;
        }

        /// <summary>
        /// Only parameters present in the loaded data are overwritten, so parameters absent for
        /// this remote type stay absent. Unparsable text falls back to the default, so a timeout of
        /// "abc" becomes 30. The branch code is always written: the input when relevant for the
        /// selected type, otherwise null.
        /// </summary>
        private void UpdateParams(SelfservicePointParameter p)
        {
            if (p.AgeRestriction != null) p.AgeRestriction = ChkAgeRestriction;
            if (p.CategoryA != null) p.CategoryA = ChkCategoryA;
            if (p.CategoryB != null) p.CategoryB = ChkCategoryB;
            if (p.CategoryC != null) p.CategoryC = ChkCategoryC;
            if (p.InactiveTimeoutSeconds != null)
                p.InactiveTimeoutSeconds = Util.ToInt16OrDefault(NmInactiveTimeoutSeconds, 30);
            if (p.InitialButtonPage != null) p.InitialButtonPage = (int)(NmInitialButtonPage ?? 0);
            if (p.ZvtMinimumAge != null)
                p.ZvtMinimumAge = Util.ToInt16OrDefault(NmZvtMinimumAge, 0);
            p.UniposBranchcode =
                MuxSelfservicePoint.IsUniposBranchcodeRelevant(GetSelectedPointType())
                    ? EdtUniposBranchcode ?? string.Empty
                    : null;
        }

        /// <summary>
        /// Text summary of both dropdowns with their lists, the visible optional fields and the
        /// editable state; hidden sections are left out.
        /// </summary>
        public string TestZustand()
        {
            return $"Typ '{DrpPointType?.Text}' [{string.Join(", ", PointTypeItems.Select(x => x.Text))}]" +
                   $" Remote '{DrpSelfserviceRemotePoint?.DisplayMember}' [{string.Join(", ", RemoteItems.Select(x => x.DisplayMember))}]{(DrpSelfserviceRemotePointEnabled ? "" : " gesperrt")}" +
                   $"{(ScannerSichtbar ? $" Scanner '{DrpScanner?.DisplayMember}' [{ScannerItems.Count}]" : "")}" +
                   $"{(AgeSichtbar ? $" Alter {ChkAgeRestriction}" : "")}" +
                   $"{(CategorySichtbar ? $" Kat {ChkCategoryA}/{ChkCategoryB}/{ChkCategoryC}" : "")}" +
                   $" Inaktiv {NmInactiveTimeoutSeconds}{(ZvtSichtbar ? " Mindestalter " + NmZvtMinimumAge : "")}{(UniposSichtbar ? " Branchcode '" + EdtUniposBranchcode + "'" : "")}" +
                   $" Start-Seite {NmInitialButtonPage} editierbar {Editierbar}";
        }

        /// <summary>
        /// Ignored during fills. In new-entry mode the point type drives the remote list: it is
        /// refilled, enabled and given its first entry when nothing is selected. That selection
        /// triggers the remote handler, which refills the point types, and syncingLists keeps this
        /// block from running again inside it.
        /// </summary>
        partial void OnDrpPointTypeChanged(SelectorItem value)
        {
            if (fillingLists) return;

            if (clone != null) clone.PointType = GetSelectedPointType();

            if (NeuAnlageModus && clone != null && !syncingLists)
            {
                syncingLists = true;
                try
                {
                    FillSelfserviceRemotePoint();
                    UpdateRemotePointEnabled();
                    if (DrpSelfserviceRemotePoint == null && RemoteItems.Count > 0)
                        DrpSelfserviceRemotePoint = RemoteItems[0];
                }
                finally
                {
                    syncingLists = false;
                }
            }

            // Runs on every accepted change, so enabled state and visibility follow the latest
            // type even outside new-entry mode.
            UpdateRemotePointEnabled();
            UpdateScannerVisibility();
            UniposSichtbar = IsBridge();
            ZvtSichtbar = IsZvt();
        }

        /// <summary>
        /// Null is ignored, so clearing the selection during a refill keeps clone's remote point.
        /// The point types are refilled for the new service type, and the current type is kept when
        /// it is the stored pairing or is allowed; otherwise the default type is selected.
        /// </summary>
        partial void OnDrpSelfserviceRemotePointChanged(SelfserviceRemotePoint value)
        {
            if (fillingLists || clone == null || value == null) return;

            clone.SetSelfserviceRemotePoint(value);
            // Saved and restored rather than reset, because this handler may run inside the sync
            // block of OnDrpPointTypeChanged.
            var saved = syncingLists;
            syncingLists = true;
            try
            {
                FillPointType();
                var remoteType = clone.SelfserviceRemotePoint.ServiceType;
                bool keepCurrent = IsStoredRemotePointAndPointType()
                                   || MuxSelfServiceRemotePoint.IsPointTypeAllowed(remoteType, clone.PointType);
                SetCmbxPointType(keepCurrent ? clone.PointType : MuxSelfServiceRemotePoint.GetDefaultPointType(remoteType));
            }
            finally
            {
                syncingLists = saved;
            }

            UpdateScannerVisibility();
            // Parameters are reloaded for the new remote point and the inputs reinitialised,
            // because the relevant fields depend on its service type.
            paramData = ctl.LoadParams(clone);
            InitInputParams(paramData, clone.SelfserviceRemotePoint.ServiceType);
            ZvtSichtbar = IsZvt();
        }
    }
}
