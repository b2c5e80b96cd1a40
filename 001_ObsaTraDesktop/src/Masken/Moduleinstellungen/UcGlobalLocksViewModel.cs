/*
 * Presents editable global lock entries as grid rows, where each row picks three lock groups from
 * one shared list of group options. LoadData fetches the editable locks for all known module
 * numbers into a working list and removes duplicate entries. When a domain controller exists, it
 * then builds the Gruppen options and one GlobalLockZeile per lock. A row reads its selection by
 * looking up the lock's group id in Gruppen and reports edits through ZellGeaendert, which marks
 * the data changed, reruns duplicate removal and refreshes every row. SaveData writes the working
 * list and leaves the changed flag set only when saving fails.
 */
#pragma warning disable CS1591
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{

    //---------------------------------------------------------------------------------------

    public record SchlossgruppeWahl(int Id, string Text);

    //---------------------------------------------------------------------------------------

    public class GlobalLockZeile : ObservableObject
    {
        /// <summary>
        /// The owning view model supplies the option lookup and receives change notifications, so
        /// each row is bound to it.
        /// </summary>
        private readonly UcGlobalLocksViewModel maske;

        public GlobalLock Lock { get; }

        public int Modul => Lock.ModuleId;

        public GlobalLockZeile(GlobalLock globalLock, UcGlobalLocksViewModel maske)
        {
            Lock = globalLock;
            this.maske = maske;
        }

        public SchlossgruppeWahl Gruppe1
        {
            // Returns the matching entry from Gruppen, or null when no option carries this group
            // id.
            get => maske.Wahl(Lock.LockGroup1);
            set => Setzen(v => Lock.LockGroup1 = v, value);
        }

        public SchlossgruppeWahl Gruppe2
        {
            get => maske.Wahl(Lock.LockGroup2);
            set => Setzen(v => Lock.LockGroup2 = v, value);
        }

        public SchlossgruppeWahl Gruppe3
        {
            get => maske.Wahl(Lock.LockGroup3);
            set => Setzen(v => Lock.LockGroup3 = v, value);
        }

        private void Setzen(Action<int> setzen, SchlossgruppeWahl wahl)
        {
            // A null selection, such as one from an id that Wahl did not find, is ignored: the
            // lock keeps its old group and no change is reported.
            if (wahl == null) return;
            setzen(wahl.Id);
            maske.ZellGeaendert();
        }

        /// <summary>
        /// Meldet allen Bindungen der Zeile, dass sich sämtliche Eigenschaften geändert haben.
        /// </summary>
        public void Neu()
        {
            OnPropertyChanged(string.Empty);
        }
    }

    //---------------------------------------------------------------------------------------

    public partial class UcGlobalLocksViewModel : MaskeViewModel
    {
        private readonly LockGroupCtl lockGroupCtl;
        private readonly GlobalLockCtl globalLockCtl;

        /// <summary>
        /// Set by duplicate removal during loading, by any cell edit and by a failed save; only a
        /// successful save clears it.
        /// </summary>
        private bool dataChanged = false;

        private List<GlobalLock> cloneGlobalLocks = new();

        public string LblGroupBox => Ausgabetexte.Lock;
        public string HdrModul => Ausgabetexte.Modul;
        public string HdrZuordnung => Ausgabetexte.Assignment;
        public string HdrPartner1 => Ausgabetexte.Partner + " 1";
        public string HdrPartner2 => Ausgabetexte.Partner + " 2";
        public string BtnAddGroup => Ausgabetexte.LockGroup;

        public ObservableCollection<GlobalLockZeile> Zeilen { get; } = new();
        public ObservableCollection<SchlossgruppeWahl> Gruppen { get; } = new();

        public override string PopupKopfText => FormConnector?.Text;

        public UcGlobalLocksViewModel()
        {
            lockGroupCtl = GetDataLoader().GetLockGroupCtl();
            globalLockCtl = GetDataLoader().GetGlobalLockCtl();
        }

        protected override SmartProduct LoadData()
        {
            // Without a controller the working list is empty, so the grid shows no rows.
            cloneGlobalLocks = globalLockCtl == null ? new List<GlobalLock>() :
                               globalLockCtl.GetEditableGlobalLocks(DataLoaderFactory.Instance.GetModuls().Select(x => x.Number));

            // If duplicates were removed while loading, the mask starts out changed, so the
            // cleaned list can be saved.
            dataChanged = globalLockCtl != null && globalLockCtl.RemoveDoubleEntrys(cloneGlobalLocks);

            if (GetDataLoader().GetCanDomainCtl() != null) FillGroupLocks();

            return null;
        }

        private void FillGroupLocks()
        {
            Gruppen.Clear();
            foreach (var dp in lockGroupCtl.GetReservoir().GetSmartProducts())
                Gruppen.Add(new SchlossgruppeWahl(dp.LockGroupId, dp.DisplayMember));
            // The last option uses int.MinValue as its id, so a lock whose group field holds
            // int.MinValue shows the not-assigned text.
            Gruppen.Add(new SchlossgruppeWahl(int.MinValue, Ausgabetexte.NotAssigned));

            Zeilen.Clear();
            // Rows wrap the same GlobalLock objects held in cloneGlobalLocks, so edits made
            // through rows change the list that SaveData writes.
            foreach (var gl in cloneGlobalLocks)
                Zeilen.Add(new GlobalLockZeile(gl, this));
        }

        /// <summary>Referenz der Gruppe mit der übergebenen ID aus Gruppen.</summary>
        public SchlossgruppeWahl Wahl(int id)
        {
            return Gruppen.FirstOrDefault(g => g.Id == id);
        }

        public void ZellGeaendert()
        {
            dataChanged = true;
            // Duplicate removal runs after every edit, and all rows, not just the edited one, are
            // refreshed afterwards.
            globalLockCtl.RemoveDoubleEntrys(cloneGlobalLocks);
            foreach (var z in Zeilen) z.Neu();
            DataChangedPruefen();
        }

        protected override void UpdateData() { }

        public override bool DataChanged()
        {
            return dataChanged;
        }

        public override bool SaveData()
        {
            var erfolg = globalLockCtl.SaveAll(cloneGlobalLocks);
            // Example: a failed save returns false and leaves dataChanged true, so the pending
            // edits are still reported.
            dataChanged = !erfolg;
            return erfolg;
        }

        [RelayCommand]
        private async Task SchlossgruppeNeuAsync()
        {
            if (await TaltanorPopupFenster.ZeigeAsync(UcLockGroupViewModel.NeuPopup(), Ausgabetexte.LockGroup))
            {
                // Rebuilds the options and rows only after the popup confirms, so a newly created
                // group becomes selectable.
                FillGroupLocks();
            }
        }

        public string TestZeilen()
        {
            // An unmatched group yields an empty segment, e.g. "5: A /  / " when only the first
            // group is found.
            return string.Join(" | ", Zeilen.Select(z => z.Modul + ": " +
                z.Gruppe1?.Text + " / " + z.Gruppe2?.Text + " / " + z.Gruppe3?.Text));
        }

        public void TestSetze(int zeile, int spalte, int gruppenId)
        {
            var wahl = Wahl(gruppenId);
            var z = Zeilen[zeile];
            // Columns 1 and 2 map to the first two groups, and any other column number sets
            // Gruppe3; an unknown id gives null, which Setzen ignores.
            if (spalte == 1) z.Gruppe1 = wahl;
            else if (spalte == 2) z.Gruppe2 = wahl;
            else z.Gruppe3 = wahl;
        }
    }
}
#pragma warning restore CS1591
