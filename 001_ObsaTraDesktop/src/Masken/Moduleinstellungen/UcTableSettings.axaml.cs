/*
 * A view model for editing one module's table settings: the table-obligatory flag, the table
 * offset, the clearing seconds, an optional maximum place number and a grid of allowed table
 * ranges. LoadData clones the stored module and DisplayData copies its values into the bound
 * properties. FillDataGrid builds one BereichZeile per cloned range, plus a trailing empty row for
 * entering a new range. UpdateData parses the text fields back into the clone, and DataChanged
 * compares the clone and the range list with the stored data. SaveData validates the edits,
 * persists the module and the ranges, then reloads. Deleted ranges wait in itemsToDelete until
 * that save.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Validater;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{

    public partial class UcTableSettingsViewModel : MaskeViewModel
    {
        public string LblTableObligatory { get { return Ausgabetexte.TableObligatory; } }
        public string LblTableOffset { get { return Ausgabetexte.TableOffset; } }
        public string LblPlaceNumberMax { get { return Ausgabetexte.PlaceNumberMax; } }
        public string LblPlaceNumberActive { get { return Ausgabetexte.PlaceNumberActive; } }
        public string LblTableClearingSeconds { get { return Ausgabetexte.TableClearingSeconds; } }
        public string LblAllowedTableRanges { get { return Ausgabetexte.AllowedTableRanges; } }
        public string HdrStart { get { return Ausgabetexte.Start; } }
        public string HdrEnd { get { return Ausgabetexte.End; } }
        public string TextApplyToModuls { get { return Ausgabetexte.ApplyToModuls; } }
        public string TextDelete { get { return Ausgabetexte.Delete; } }

        private readonly ModuleCtl moduleCtl;
        private Module cloneModule;
        private readonly List<AllowedTableRange> cloneAllowedTableRanges = new List<AllowedTableRange>();
        private readonly List<AllowedTableRange> itemsToDelete = new List<AllowedTableRange>();
        /// <summary>
        /// Bounds read from system parameters; BereichGeaendert checks each entered start or end
        /// value against them.
        /// </summary>
        private readonly ObsaTra.Model.Range AllowedTableRanges = SysParams.GetRange<ObsaTra.Model.Range>("AllowedTableRanges");
        private readonly RangeValue TableOffset = new RangeValue(SysParams.GetRange<ObsaTra.Model.Range>("TableOffset"));
        private readonly RangeValue TableClearingSeconds = new RangeValue(SysParams.GetRange<ObsaTra.Model.Range>("TableClearingSeconds"));
        private readonly RangeValue PlaceNumber = new RangeValue(SysParams.GetRange<ObsaTra.Model.Range>("PlaceNumber"), int.MinValue, int.MinValue);
        /// <summary>
        /// Set by DataChanged and read by the lblAllowedTableRanges tracker; LoadData resets it.
        /// </summary>
        private bool gridChanged;
        public ObservableCollection<BereichZeile> Bereiche { get; } = new ObservableCollection<BereichZeile>();
        [ObservableProperty] private bool _chkTableObligatory;
        [ObservableProperty] private string _nmTableOffset;
        [ObservableProperty] private string _nmTableClearingSeconds;
        [ObservableProperty] private bool _chkbxPlaceNumberActive;
        [ObservableProperty] private string _nmPlaceNumberMax;
        [ObservableProperty] private bool _btnApplyToModulsEnabled = true;
        [ObservableProperty] private bool _btnApplyToModulsSichtbar;
        [ObservableProperty] private BereichZeile _gewaehlterBereich = null!;

        public UcTableSettingsViewModel()
        {
            moduleCtl = GetDataLoader().GetModuleCtl();

            // Each tracker pairs a label key with a predicate comparing the clone to the stored
            // module. The predicates dereference cloneModule, so they only work after LoadData has
            // run.
            FeldVerfolgen("lblTableObligatory", () => cloneModule.TableObligatory != Original().TableObligatory);
            FeldVerfolgen("lblAllowedTableRanges", () => gridChanged);
            // Compares only whether a place number is active, not its value. For example, 5
            // against 7 counts as unchanged here, while lblPlaceNumberMax flags it.
            FeldVerfolgen("lblPlaceNumberActive", () => MuxModule.IsPlaceNumberActive(cloneModule.PlaceNumberMax) != MuxModule.IsPlaceNumberActive(Original().PlaceNumberMax));
            FeldVerfolgen("lblTableOffset", () => cloneModule.TableOffset != Original().TableOffset);
            FeldVerfolgen("lblTableClearingSeconds", () => cloneModule.TableClearingSeconds != Original().TableClearingSeconds);
            FeldVerfolgen("lblPlaceNumberMax", () => cloneModule.PlaceNumberMax != Original().PlaceNumberMax);

        }
        /// <summary>
        /// Fetched from the reservoir on every call, so comparisons always use the stored state and
        /// never the clone.
        /// </summary>
        private Module Original()
        {
            return moduleCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);
        }

        #region Datenladen
        protected override SmartProduct LoadData()
        {
            // Edits go to a clone, so the stored module stays untouched until SaveData.
            cloneModule = Module.Clone(Original());

            TableOffset.Value = cloneModule.TableOffset;
            TableClearingSeconds.Value = cloneModule.TableClearingSeconds;
            gridChanged = false;
            itemsToDelete.Clear();

            return cloneModule;
        }

        protected override void DisplayData()
        {
            ChkTableObligatory = cloneModule.TableObligatory;
            NmTableOffset = TableOffset.ToString();
            NmTableClearingSeconds = TableClearingSeconds.ToString();
            var aktiv = MuxModule.IsPlaceNumberActive(cloneModule.PlaceNumberMax);
            // An inactive module shows 9 as a default. For example, PlaceNumberMax int.MinValue
            // gives aktiv false and a field showing 9, so ticking the checkbox starts with a
            // usable value.
            PlaceNumber.Value = aktiv ? cloneModule.PlaceNumberMax : 9;
            NmPlaceNumberMax = PlaceNumber.ToString();
            ChkbxPlaceNumberActive = aktiv;
            FillDataGrid();
            BtnApplyToModulsSichtbar = cloneModule.HardwareIsSSA21();
        }


        /// <summary>
        /// Ranges for the current module are cloned, so grid edits stay local. The null row at the
        /// end is the input row for a new range.
        /// </summary>
        private void FillDataGrid()
        {
            cloneAllowedTableRanges.Clear();
            Bereiche.Clear();
            var list = GetDataLoader().GetAllowedTableRangeCtl().GetReservoir().GetSmartProducts(GetActModuleNr());
            foreach (var original in list)
            {
                var clone = AllowedTableRange.Clone(original);
                cloneAllowedTableRanges.Add(clone);
                Bereiche.Add(new BereichZeile(this, clone));
            }
            Bereiche.Add(new BereichZeile(this, null));
        }
        #endregion

        #region Bereichsverwaltung
        /// <summary>
        /// Called once the empty row receives its first valid number. Its new range joins the clone
        /// list, and a fresh empty row is appended so one input row stays at the bottom.
        /// </summary>
        internal void BereichAngelegt(BereichZeile zeile)
        {
            cloneAllowedTableRanges.Add(zeile.Bereich);
            Bereiche.Add(new BereichZeile(this, null));
        }
        /// <summary>
        /// Refreshes the change state first. An out-of-range value is reported in a dialog that is
        /// not awaited, but it stays in the range already set.
        /// </summary>
        internal void BereichGeaendert(int wert)
        {
            DataChangedPruefen();
            if (AllowedTableRanges.NotInRange(wert))
            {
                Dialog.ZeigeAsync(Ausgabetexte.ZahlZwischen_Und_Eingeben
                .Replace("{0}", AllowedTableRanges.Min.ToString())
                .Replace("{1}", AllowedTableRanges.Max.ToString()), "", DialogKnoepfe.Ok);
            }
        }


        /// <summary>
        /// The empty row, null, or a read-only mask is ignored. A removed range is queued in
        /// itemsToDelete so SaveAll can delete it from storage.
        /// </summary>
        public void BereichLoeschen(BereichZeile zeile)
        {
            if (zeile == null || zeile.IstNeuzeile || Editierbar == false) return;
            itemsToDelete.Add(zeile.Bereich);
            cloneAllowedTableRanges.Remove(zeile.Bereich);
            Bereiche.Remove(zeile);
            DataChangedPruefen();
        }

        #endregion

        /// <summary>
        /// Null passes through; otherwise only digit characters are kept, e.g. "-12a3" becomes
        /// "123".
        /// </summary>
        private static string NurZiffern(string s)
        {
            return s == null ? s : new string([.. s.Where(char.IsDigit)]);
        }

        /// <summary>
        /// Text fields pass through the RangeValue objects. The place number field is only read
        /// while the checkbox is ticked; otherwise int.MinValue marks it inactive.
        /// </summary>
        protected override void UpdateData()
        {
            if (cloneModule == null) return;
            cloneModule.TableOffset = TableOffset.SetValue(NmTableOffset);
            cloneModule.TableClearingSeconds = TableClearingSeconds.SetValue(NmTableClearingSeconds);
            cloneModule.TableObligatory = ChkTableObligatory;
            if (ChkbxPlaceNumberActive)
            {
                PlaceNumber.SetValue(NmPlaceNumberMax);
                cloneModule.PlaceNumberMax = PlaceNumber.Value;
            }
            else
            {
                cloneModule.PlaceNumberMax = int.MinValue;
            }
        }

        /// <summary>
        /// UpdateData runs first so the clone reflects the current field text before the
        /// comparison.
        /// </summary>
        public override bool DataChanged()
        {
            if (cloneModule == null) return false;
            UpdateData();
            var changed = cloneModule.Equals(Original()) == false;
            var items = GetDataLoader().GetAllowedTableRangeCtl().GetReservoir().GetSmartProducts(GetActModuleNr());
            // The count check short-circuits, so indexing into cloneAllowedTableRanges only
            // happens when both lists are the same length. Pairs are compared by position, so
            // reordered ranges also count as a change. Example: 2 stored ranges against 3 edited
            // gives true without comparing pairs.
            gridChanged = items.Count != cloneAllowedTableRanges.Count ||
                     items.Where((g, i) => !g.Equals(cloneAllowedTableRanges[i])).Any();

            changed = changed || gridChanged;
            // Applying to other modules is only offered while nothing is unsaved.
            BtnApplyToModulsEnabled = !changed;
            return changed;
        }


        /// <summary>
        /// The current module number is passed together with the ranges before validation. Results
        /// go to the header info and to control highlighting.
        /// </summary>
        protected override bool DataValid()
        {
            GetDataLoader().GetAllowedTableRangeCtl().EnsureModuleNr(cloneAllowedTableRanges, GetActModuleNr());
            var result = new AllowedTableRangeValidator().Validate(cloneAllowedTableRanges, cloneModule);
            SetHeaderInfo(result, cloneModule);
            HighlightInvalidControls(result);
            return true;
        }


        /// <summary>
        /// After persisting, the clone is reloaded from storage and redisplayed, which also clears
        /// itemsToDelete and gridChanged. The result is true only if both the module update and the
        /// range save succeed.
        /// </summary>
        public override bool SaveData()
        {
            UpdateData();
            if (ChkbxPlaceNumberActive == false)
            {
                cloneModule.PlaceNumberMax = int.MinValue;
            }
            bool ok = false;
            if (DataValid())
            {

                bool done1 = moduleCtl.Update(cloneModule, FormConnector.DBKey);
                bool done2 = GetDataLoader().GetAllowedTableRangeCtl().SaveAll(cloneAllowedTableRanges, itemsToDelete, GetActModuleNr());
                SetEditable(LoadData());
                DisplayData();
                DataValid();
                ok = done1 && done2;
            }
            return ok;
        }

        /// <summary>
        /// Copying to other modules is offered only when more than one module exists, and it runs
        /// only on a Yes answer.
        /// </summary>
        protected override async Task NachSpeichernAsync()
        {
            var ok = DataLoaderFactory.Instance.GetModuls().Count > 1;
            if (ok)
            {
                ok = await Dialog.ZeigeAsync(Ausgabetexte.AskApplyToOtherModuls, Ausgabetexte.Question, DialogKnoepfe.JaNein) == DialogErgebnis.Ja;
            }
            if (ok)
            {
                await BtnApplyToModulsAsync();
            }
        }
        public Task BtnApplyToModulsAsync()
        {
            var vater = FormConnector?.FormConnectorEnum;
            return  FrmDuplicate.ZeigeAsync(vater);
        }
        /// <summary>
        /// Test helper listing the rows: the empty row shows as "*-" and a range from 1 to 5 as
        /// "1-5".
        /// </summary>
        public string TestBereiche()
        {
            return string.Join(" | ", Bereiche.Select(b => b.Marker + b.Start + "-" + b.End));
        }

        public void TestBereich(int zeile, string start, string ende)
        {
            Bereiche[zeile].Start = start;
            Bereiche[zeile].End = ende;
        }
        public void TestBereichLoeschen(int zeile)
        {
            BereichLoeschen(Bereiche[zeile]);
        }

        /// <summary>
        /// Stripping non-digits sets the property again. That re-enters this handler with the clean
        /// text, which equals itself, so the recursion stops.
        /// </summary>
        partial void OnNmTableOffsetChanged(string value)
        {
            string zahlenWert = NurZiffern(value);
            if (zahlenWert != value)
            {
                NmTableOffset = zahlenWert;
            }
        }

        partial void OnNmTableClearingSecondsChanged(string value)
        {
            string zahlenWert = NurZiffern(value);
            if (zahlenWert != value)
            {
                NmTableClearingSeconds = zahlenWert;
            }
        }
        /// <summary>
        /// Keeps the clone's PlaceNumberMax in step at once, so the lblPlaceNumberActive tracker
        /// sees the toggle without waiting for UpdateData.
        /// </summary>
        partial void OnChkbxPlaceNumberActiveChanged(bool value)
        {
            if (cloneModule != null)
            {
                cloneModule.PlaceNumberMax = value ? PlaceNumber.Value : int.MinValue;
            }
        }
        partial void OnNmPlaceNumberMaxChanged(string value)
        {
            string zahlenWert = NurZiffern(value);
            if (zahlenWert != value)
            {
                NmPlaceNumberMax = zahlenWert;
            }
        }
    }

    /// <summary>
    /// One grid row: either a range from the clone list, or the empty input row with a null
    /// Bereich.
    /// </summary>
    public class BereichZeile : ObservableObject
    {
        private readonly UcTableSettingsViewModel maske;

        public AllowedTableRange Bereich { get; private set; }

        public BereichZeile(UcTableSettingsViewModel maske, AllowedTableRange bereich)
        {
            this.maske = maske;
            Bereich = bereich;
        }

        public bool IstNeuzeile => Bereich == null;

        public string Marker => IstNeuzeile ? "*" : "";

        public string Start
        {
            // The empty row shows null for both columns.
            get => Bereich?.Start.ToString();
            set => Setzen(value, (b, v) => b.Start = v);
        }

        public string End
        {
            get => Bereich?.End.ToString();
            set => Setzen(value, (b, v) => b.End = v);
        }

        /// <summary>
        /// Text that does not parse changes nothing; raising a change for all properties makes the
        /// view re-read and show the stored value again. In the empty row, the first valid number
        /// creates a range with Start 0 and End 1 and registers it, then applies the entered value.
        /// Typing 7 into Start therefore gives the range 7-1.
        /// </summary>
        private void Setzen(string text, System.Action<AllowedTableRange, int> setzen)
        {
            if (!int.TryParse(text, out int wert))
            {
                OnPropertyChanged(string.Empty);
                return;
            }

            if (Bereich == null)
            {
                Bereich = new AllowedTableRange(short.MinValue) { Start = 0, End = 1 };
                maske.BereichAngelegt(this);
            }

            setzen(Bereich, wert);
            OnPropertyChanged(string.Empty);  // alle neu abfragen

            // The view model is told after the range has been updated, so its change check already
            // sees the new value.
            maske.BereichGeaendert(wert);
        }
    }


}
