/*
 * View model for a form that edits one stored user group: its enabled and disabled times, three
 * lock-group flags and a list of happy-hour rows. LoadData fetches a working clone and a separate
 * comparison copy of the group, plus the group's stored happy hours. DisplayData copies these
 * values into the bound properties. UpdateData copies the edited values back into the clone.
 * DataChanged compares the clone with the comparison copy, or checks a happy-hour flag that any
 * row edit sets. SaveData validates, writes the group, syncs the happy hours, then reloads
 * everything through ResetData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcUserGroupViewModel : MaskeViewModel
    {
        private readonly UserGroupCtl userGroupCtl;
        private readonly LockGroupCtl? lockGroupCtl;
        private readonly HappyHourCtl? happyHourCtl;

        /// <summary>
        /// Working copy edited by the form; trackerStart is a snapshot taken in DisplayData for the
        /// per-field change markers, and SmartProductCompare is a second fetch that stays unedited
        /// so DataChanged can compare against it.
        /// </summary>
        private UserGroup? cloneUserGroup;
        private UserGroup? trackerStart;
        private UserGroup? SmartProductCompare;

        /// <summary>
        /// Happy hours as loaded from storage for this group; SaveData passes them as the previous
        /// state next to the rows built from HappyHourZeilen.
        /// </summary>
        private readonly List<HappyHour> happyHours = new();
        public ObservableCollection<HappyHourZeile> HappyHourZeilen { get; } = new();
        /// <summary>
        /// Set by any row add, delete or edit through HappyHourGeaendert, and cleared only in
        /// LoadData.
        /// </summary>
        private bool happyHourChanged;

        public UcUserGroupViewModel()
        {
            userGroupCtl = GetDataLoader().GetUserGroupCtl();
            lockGroupCtl = GetDataLoader().GetLockGroupCtl();
            happyHourCtl = GetDataLoader().GetHappyHourCtl();

            // Each tracker compares the current working copy with the snapshot from DisplayData,
            // so a field counts as changed only relative to the last display.
            FeldVerfolgen("lblTimeEnabled", "dtpkTimeEnabled", () => cloneUserGroup.TimeEnabled != trackerStart.TimeEnabled);
            FeldVerfolgen("lblTimeDisabled", "dtpkTimeDisabled", () => cloneUserGroup.TimeDisabled != trackerStart.TimeDisabled);
            FeldVerfolgen("lblLockGroup1", "chkbxLockGroup1", () => cloneUserGroup.LockGroup1 != trackerStart.LockGroup1);
            FeldVerfolgen("lblLockGroup2", "chkbxLockGroup2", () => cloneUserGroup.LockGroup2 != trackerStart.LockGroup2);
            FeldVerfolgen("lblLockGroup3", "chkbxLockGroup3", () => cloneUserGroup.LockGroup3 != trackerStart.LockGroup3);
            // Happy hours have no field-level comparison; the row-edit flag alone marks the list
            // as changed.
            FeldVerfolgen("lblHappyHour", "lblHappyHour", () => happyHourChanged);
        }

        public override void ResetData()
        {
            // Order matters: LoadData creates the clone, DisplayData reads it, and DataValid then
            // reports errors for the displayed state.
            SetEditable(LoadData());
            DisplayData();
            DataValid();
        }

        protected override SmartProduct? LoadData()
        {
            cloneUserGroup = UserGroup.Clone(userGroupCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));
            SmartProductCompare = userGroupCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);
            HappyHourZeilen.Clear();
            happyHours.Clear();
            if (happyHourCtl != null && cloneUserGroup != null)
            {
                // Keeps only entries whose UserGroup Id matches this group; entries without a
                // UserGroup are skipped.
                happyHours.AddRange(happyHourCtl.GetReservoir().GetSmartProducts().Where(x => x.UserGroup != null && x.UserGroup.Id == cloneUserGroup.Id));
                foreach (var hh in happyHours)
                {
                    HappyHourZeilen.Add(new HappyHourZeile(this, hh.PriceGroup,
                        ObsaTra.Model.Util.SecondsToTimeStamp(hh.TimeStart)));
                }
            }
            // The row constructor does not call HappyHourGeaendert, but the flag is still cleared
            // here so a reload discards earlier row edits.
            happyHourChanged = false;
            OnPropertyChanged(nameof(HappyHourText));
            return cloneUserGroup;
        }

        protected override void DisplayData()
        {
            // The snapshot is taken before the null check, so trackerStart becomes null when there
            // is no group.
            trackerStart = cloneUserGroup == null ? null : UserGroup.Clone(cloneUserGroup);
            if (cloneUserGroup == null)
            {
                return;
            }

            // While _anzeigen is true, the checkbox change hooks do not enable the apply-to-all
            // buttons, so loading values does not look like a user edit.
            _anzeigen = true;
            // Stored seconds are shown as hours, minutes and seconds, e.g. 3600 becomes
            // "01:00:00".
            DtpkTimeEnabled = TimeSpan.FromSeconds(cloneUserGroup.TimeEnabled).ToString(@"hh\:mm\:ss");
            DtpkTimeDisabled = TimeSpan.FromSeconds(cloneUserGroup.TimeDisabled).ToString(@"hh\:mm\:ss");
            LblUserGroup = cloneUserGroup.DisplayMember;

            if (lockGroupCtl != null)
            {
                ChkbxLockGroup1 = cloneUserGroup.LockGroup1;
                ChkbxLockGroup2 = cloneUserGroup.LockGroup2;
                ChkbxLockGroup3 = cloneUserGroup.LockGroup3;
                BtnSetUserLockGroup1Enabled = BtnSetUserLockGroup2Enabled = BtnSetUserLockGroup3Enabled = false;
            }

            // Times are editable only when this group appears in the list returned by
            // GetUserGroup(true).
            TimeEditable = userGroupCtl.GetUserGroup(true).Contains(cloneUserGroup);
            _anzeigen = false;
        }

        public bool LockGroupVisible => lockGroupCtl != null;
        public bool HappyHourVisible => happyHourCtl != null;

        public string LblTimeEnabled => Ausgabetexte.FreeFrom;
        public string LblTimeDisabled => Ausgabetexte.LockedAfter;
        public string LblLockGroup1 => Ausgabetexte.Assignment;
        public string LblLockGroup2 => Ausgabetexte.Partner + " 1";
        public string LblLockGroup3 => Ausgabetexte.Partner + " 2";
        public string BtnForAllText => $"  {Ausgabetexte.ForAllUserGroups}";
        public string BtnAddEntryText => Ausgabetexte.Add;
        public string LblHappyHour => Ausgabetexte.PriceGroup;
        public string TxtDelete => Ausgabetexte.Delete;
        /// <summary>
        /// Summary of the rows, e.g. rows (2, "17:00") and (0, "09:30") give "2@17:00, 0@09:30".
        /// </summary>
        public string HappyHourText => string.Join(", ",
            HappyHourZeilen.Select(z => $"{z.PriceGroupIndex}@{z.Zeit}"));

        /// <summary>
        /// Index 0 is the not-assigned entry and indexes 1 to 4 are "1" to "4", so a row's
        /// PriceGroupIndex doubles as its position in this list.
        /// </summary>
        internal static List<string> PriceGroupItems { get; } =
        [
            Ausgabetexte.NotAssigned,
            .. Enumerable.Range(1, 4).Select(i => i.ToString()),
        ];

        public void HappyHourLoeschen(int zeile)
        {
            // An index out of range is ignored, and the change flag is left as it was.
            if (zeile < 0 || zeile >= HappyHourZeilen.Count)
            {
                return;
            }
            HappyHourZeilen.RemoveAt(zeile);
            HappyHourGeaendert();
        }

        /// <summary>
        /// There is no bounds check here, so an invalid index throws from the collection indexer;
        /// the row setters raise the change flag only when a value differs.
        /// </summary>
        public void HappyHourSetzen(int zeile, int priceGroup, string zeit)
        {
            HappyHourZeilen[zeile].PriceGroupIndex = priceGroup;
            HappyHourZeilen[zeile].Zeit = zeit;
        }

        public void BtnAddEntry()
        {
            HappyHourZeilen.Add(new HappyHourZeile(this, 0, ObsaTra.Model.Util.SecondsToTimeStamp(0)));
            HappyHourGeaendert();
        }

        public async Task SetLockGroupAsync(int lockGrpIndex)
        {
            if (cloneUserGroup == null)
            {
                return;
            }
            // Copies the checkbox states into the clone first, so the lock group applied to all
            // groups is the one currently shown.
            UpdateData();
            var lockGroup = cloneUserGroup.GetLockGroup(lockGrpIndex);
            // Fills {0} with the lock group index and {1} with its value; only a Yes answer
            // applies it, and No or Cancel change nothing.
            if (await Dialog.ZeigeAsync(
                    Ausgabetexte.UseLockGroupForAllUserGroups.Replace("{0}", lockGrpIndex.ToString())
                        .Replace("{1}", Convert.ToString(lockGroup)), "Warning",
                    DialogKnoepfe.JaNeinAbbrechen) == DialogErgebnis.Ja)
            {
                userGroupCtl.ApplyLockGroupToAll(lockGrpIndex, lockGroup);
                // After applying, the matching button is disabled until the user toggles that
                // checkbox again.
                switch (lockGrpIndex)
                {
                    case 1:
                        BtnSetUserLockGroup1Enabled = false;
                        break;
                    case 2:
                        BtnSetUserLockGroup2Enabled = false;
                        break;
                    case 3:
                        BtnSetUserLockGroup3Enabled = false;
                        break;
                }
            }
        }

        internal void HappyHourGeaendert()
        {
            happyHourChanged = true;
            OnPropertyChanged(nameof(HappyHourText));
            DataChangedPruefen();
        }

        /// <summary>
        /// Accepts H:MM or HH:MM with hours 0 to 23, e.g. "7:05" and "23:59"; rejects "24:00",
        /// "7:5", "07:05:00" and null.
        /// </summary>
        internal static bool IsValidTime(string input)
            => input != null && Regex.IsMatch(input, @"^([01]?[0-9]|2[0-3]):[0-5][0-9]$");

        private List<HappyHour> GetHappyHourList()
            => HappyHourZeilen.Select(z =>
            {
                // Builds new HappyHour objects from the rows; times are converted back to seconds
                // with TimeStampToSeconds.
                var hh = new HappyHour { PriceGroup = z.PriceGroupIndex, TimeStart = ObsaTra.Model.Util.TimeStampToSeconds(z.Zeit) };
                hh.SetUserGroup(cloneUserGroup);
                return hh;
            }).ToList();

        private static int Sekunden(string text, int alt)
        {
            // Null is treated as empty and the text is trimmed; "01:30:00" gives 5400, while
            // unparsable text returns the previous value.
            return TimeSpan.TryParse((text ?? "").Trim(), out var ts) ? (int)ts.TotalSeconds : alt;
        }

        protected override void UpdateData()
        {
            if (cloneUserGroup == null)
            {
                return;
            }
            // Unparsable time text leaves the stored seconds unchanged instead of producing a
            // validation error.
            cloneUserGroup.TimeEnabled = Sekunden(DtpkTimeEnabled, cloneUserGroup.TimeEnabled);
            cloneUserGroup.TimeDisabled = Sekunden(DtpkTimeDisabled, cloneUserGroup.TimeDisabled);
            // Lock flags are copied back only under the same condition that DisplayData uses to
            // show them.
            if (lockGroupCtl != null)
            {
                cloneUserGroup.LockGroup1 = ChkbxLockGroup1;
                cloneUserGroup.LockGroup2 = ChkbxLockGroup2;
                cloneUserGroup.LockGroup3 = ChkbxLockGroup3;
            }
        }

        public override bool DataChanged()
        {
            // Without a key or a loaded group, the form never reports unsaved changes.
            if (FormConnector?.DBKey == null || cloneUserGroup == null)
            {
                return false;
            }
            // This updates the clone as a side effect, so checking for changes also applies the
            // pending edits.
            UpdateData();
            return !cloneUserGroup.Equals(SmartProductCompare) || happyHourChanged;
        }

        protected override bool DataValid()
        {
            if (cloneUserGroup == null)
            {
                return true;
            }

            var valid = DataValid(cloneUserGroup, false, false);
            if (happyHourCtl != null)
            {
                // Produces one error message however many rows have an invalid time.
                if (HappyHourZeilen.Any(z => !IsValidTime(z.Zeit)))
                {
                    TaltanorMessageContainer.Add(MessageType.ERROR, cloneUserGroup.GetTechnicalDescription(),
                        Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.Time), "");
                    SetHeaderInfo(TaltanorMessageContainer, cloneUserGroup);
                    valid = false;
                }
            }
            return valid;
        }

        public override bool SaveData()
        {
            // Applies the edits before validating, so the checked values are the ones that will be
            // saved.
            UpdateData();
            if (!DataValid())
            {
                return false;
            }

            var erg = userGroupCtl.Alter(cloneUserGroup, cloneUserGroup.DBKey);
            if (happyHourCtl != null && happyHourChanged)
            {
                // Compound & evaluates both sides, so the happy-hour sync runs even when Alter
                // returned false, and the result is true only if both succeed.
                erg &= happyHourCtl.SyncForUserGroup(GetHappyHourList(), happyHours);
            }
            // Passes a fresh fetch to the form connector, and ResetData then rebuilds the clone,
            // the rows and the change flag from storage.
            FormConnector.Update(userGroupCtl.GetReservoir().GetSmartProduct(cloneUserGroup.DBKey, true));
            ResetData();
            return erg;
        }

        /// <summary>
        /// True only during DisplayData, where it suppresses the checkbox hooks.
        /// </summary>
        private bool _anzeigen;

        /// <summary>
        /// Each field gets a generated public property, such as LblUserGroup, and a partial
        /// On…Changed hook.
        /// </summary>
        [ObservableProperty] private string _lblUserGroup = null!;
        [ObservableProperty] private string _dtpkTimeEnabled = null!;
        [ObservableProperty] private string _dtpkTimeDisabled = null!;
        [ObservableProperty] private bool _timeEditable;
        [ObservableProperty] private bool _chkbxLockGroup1;
        [ObservableProperty] private bool _chkbxLockGroup2;
        [ObservableProperty] private bool _chkbxLockGroup3;
        [ObservableProperty] private bool _btnSetUserLockGroup1Enabled;
        [ObservableProperty] private bool _btnSetUserLockGroup2Enabled;
        [ObservableProperty] private bool _btnSetUserLockGroup3Enabled;

        partial void OnChkbxLockGroup1Changed(bool value)
        {
            // A checkbox toggled by the user enables its apply-to-all button; a toggle made during
            // display does not.
            if (!_anzeigen) BtnSetUserLockGroup1Enabled = true;
        }

        partial void OnChkbxLockGroup2Changed(bool value)
        {
            if (!_anzeigen) BtnSetUserLockGroup2Enabled = true;
        }

        partial void OnChkbxLockGroup3Changed(bool value)
        {
            if (!_anzeigen) BtnSetUserLockGroup3Enabled = true;
        }
    }

    /// <summary>
    /// Eine Zeile der Happy-Hour-Liste: Preisgruppe + Uhrzeit.
    /// </summary>
    public class HappyHourZeile : ObservableObject
    {
        /// <summary>
        /// Back reference used to report every edit of this row to the view model.
        /// </summary>
        private readonly UcUserGroupViewModel _vm;
        private int _priceGroupIndex;
        private string _zeit;

        public HappyHourZeile(UcUserGroupViewModel vm, int priceGroup, string zeit)
        {
            _vm = vm;
            _priceGroupIndex = priceGroup;
            _zeit = zeit;
        }

        public int PriceGroupIndex
        {
            get => _priceGroupIndex;
            set
            {
                // SetProperty returns false when the value is the same, so setting an equal price
                // group does not mark the list as changed.
                if (SetProperty(ref _priceGroupIndex, value))
                {
                    _vm.HappyHourGeaendert();
                }
            }
        }

        public string Zeit
        {
            get => _zeit;
            set
            {
                if (SetProperty(ref _zeit, value))
                {
                    // Ungueltig depends on Zeit, so its change is raised as well for anything
                    // bound to it.
                    OnPropertyChanged(nameof(Ungueltig));
                    _vm.HappyHourGeaendert();
                }
            }
        }

        /// <summary>
        /// Gives each row the shared static list of price-group choices.
        /// </summary>
        public List<string> PriceGroupItems => UcUserGroupViewModel.PriceGroupItems;
        public bool Ungueltig => !UcUserGroupViewModel.IsValidTime(_zeit);
    }
}
