/*
 * Edits one tilting station record in a form. LoadData builds a working copy, either new or cloned
 * from the reservoir, plus a second snapshot of it; DisplayData pushes the copy into the bound
 * properties; UpdateData pulls them back before DataChanged compares against the snapshot or
 * SaveData inserts or updates through the controller. The two valve dropdowns are kept exclusive
 * of each other: changing one selection rebuilds the other list without that valve, and two flags
 * stop the change handlers from reacting to their own rebuilds. A placeholder valve stands for "no
 * descent valve" on screen and becomes null just before saving. LoadData must run before
 * DisplayData, which reads the lists and the working copy that LoadData fills.
 */
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.InitData;
using CommunityToolkit.Mvvm.ComponentModel;
using Range = ObsaTra.Model.Range;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
	public partial class UcTiltingStationViewModel : MaskeViewModel
	{
		private readonly TiltingStationCtl tiltingStationCtl;
		/// <summary>
		/// Working copy that the form edits; UpdateData writes the bound properties into it, and it
		/// is null when nothing is loaded or after a save or delete.
		/// </summary>
		private TiltingStation? cloneTiltingStation;
		/// <summary>
		/// Snapshot taken in LoadData after normalization; DataChanged and the FeldVerfolgen
		/// predicates compare the working copy against it.
		/// </summary>
		private TiltingStation? SmartProductCompare;
		/// <summary>
		/// Placeholder entry placed first in DescentValves for "no descent valve"; it is compared
		/// by reference in SaveData, so this one instance must be the one selected and stored.
		/// </summary>
		private readonly Valve NoDescentValve;
		/// <summary>
		/// True while a valve collection is being cleared and refilled, so selection changes raised
		/// by the rebuild are ignored by the change handlers.
		/// </summary>
		private bool fillingLists;
		/// <summary>
		/// True while one dropdown's selection is set in code, so its change handler does not
		/// rebuild the other list in turn.
		/// </summary>
		private bool syncingLists;

		#region Maskenfelder
		[ObservableProperty]
		private string _edtDescription = null!;
		public int EdtDescriptionMaxLength => DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;

		[ObservableProperty]
		private string _nmStartDelayMs = null!;

		[ObservableProperty]
		private string _nmDeactivationPercent = null!;

		[ObservableProperty]
		private Valve _drpValve = null!;

		[ObservableProperty]
		private Valve _drpDescentValve = null!;

		[ObservableProperty]
		private SelectorItem? _drpState;

		[ObservableProperty]
		private bool _tlpGlobalVisible;
		#endregion Maskenfelder

		#region Labels
		public string LblDescription => Ausgabetexte.Description;
		public string LblValve => Ausgabetexte.Valve;
		public string LblDescentValve => Ausgabetexte.DescentValve;
		public string LblStartDelayMsInfo => StartDelayMs.GetNumericRangeText(Ausgabetexte.msek);
		public string LblDeactivationPercentInfo => DeactivationPercent.GetNumericRangeText(Ausgabetexte.PercentMe);
		public string LblState => Ausgabetexte.State;
		public string LblDeactivationPercent => Ausgabetexte.Deactivation;
		public string LblStartDelayMs => Ausgabetexte.StartDelay;
		#endregion

		public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

		// Ranges
		private readonly RangeValue StartDelayMs = new RangeValue(SysParams.GetRange<Range>("TiltingStation.StartDelayMs"));
		private readonly RangeValue DeactivationPercent = new RangeValue(SysParams.GetRange<Range>("TiltingStation.DeactivationPercent"));

		// Collections for ComboBoxes / DataGrid
		public System.Collections.ObjectModel.ObservableCollection<Valve> Valves { get; } = new System.Collections.ObjectModel.ObservableCollection<Valve>();
		public System.Collections.ObjectModel.ObservableCollection<Valve> DescentValves { get; } = new System.Collections.ObjectModel.ObservableCollection<Valve>();
		public System.Collections.ObjectModel.ObservableCollection<SelectorItem> States { get; } = new System.Collections.ObjectModel.ObservableCollection<SelectorItem>();

		// The DescentValve field is only shown from major version 65 on
		public bool DescentValveVisible { get; } = DataLoaderFactory.Instance.GetMajorVersion() >= 65;

		public UcTiltingStationViewModel()
		{
			tiltingStationCtl = GetDataLoader().GetTiltingStationCtl();
			// Built once per view model, so the reference checks in SaveData and
			// SetDrpDescentValve work for the whole lifetime of the form.
			NoDescentValve = new Valve(DataLoaderFactory.Instance.GetActiveModuleNr()) { Name = Ausgabetexte.NotAssigned };

			FeldVerfolgen("lblDescription", "edtDescription", () => cloneTiltingStation?.Description != SmartProductCompare?.Description);
			FeldVerfolgen("lblValve", "drpValve", () => Util.ToTechStringOrEmpty(cloneTiltingStation?.Valve) != Util.ToTechStringOrEmpty(SmartProductCompare?.Valve));
			FeldVerfolgen("lblDescentValve", "drpDescentValve", () => Util.ToTechStringOrEmpty(cloneTiltingStation?.DescentValve) != Util.ToTechStringOrEmpty(SmartProductCompare?.DescentValve));
		}

		// New entry
		protected override Task AddNewEntryAsync()
		{
			// Only the flag is set here; the base mode switch follows in SetButtons after the data
			// is loaded.
			SetNewEditMode(true);
			// Prepare view
			SetEditable(LoadData());
			DisplayData();
			SetButtons();
			return Task.CompletedTask;
		}

		public override void SetNewEditMode(bool state)
		{
			NeuAnlageModus = state;
		}

		private void SetButtons()
		{
			// The override of SetNewEditMode only stores the flag, so the base version is called
			// here explicitly.
			if(NeuAnlageModus)
				base.SetNewEditMode(true);

			SetButtonFooter(cloneTiltingStation != null, NeuAnlageModus);
		}

		public override bool SaveData()
		{
			bool ok = false;
			// Pulls the current field values into the working copy before validating.
			UpdateData();
			if(DataValid())
			{
				// 'no DescentValve' (placeholder) is stored as NULL
				if(cloneTiltingStation!.DescentValve == NoDescentValve)
					cloneTiltingStation.DescentValve = null;

				// Check if new
				if(NeuAnlageModus && tiltingStationCtl.Insert(cloneTiltingStation))
				{
					TiltingStation? activProduct = tiltingStationCtl.GetReservoir().GetSmartProduct(cloneTiltingStation.DBKey, true);
					cloneTiltingStation = null;
					NeuAnlageModus = false;

					// New mask in list
					Menue?.NeueKachel(activProduct);
					ok = true;
				}
				else if(NeuAnlageModus)
				{
					// A failed insert keeps the new entry on screen.
					return false;
				}
				else
				{
					// The connector, the list refresh and ResetData below run whatever Update
					// returned; only ok carries the result.
					if(tiltingStationCtl.Update(cloneTiltingStation, cloneTiltingStation.DBKey))
					{
						ok = true;
					}

					// Update internal structure
					FormConnector!.Update(tiltingStationCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true));

					// Refresh in list of masks
					Menue?.SortierenUndAnzeigen();
				}
				// Reached after a successful insert or after any update, but not after a failed
				// insert, which returned above.
				ResetData();
			}
			return ok;
		}

		public override void ResetData()
		{
			base.ResetData();
			SetButtons();
		}

		protected override void UpdateData()
		{
			if(cloneTiltingStation == null)
				return;

			cloneTiltingStation.Description = Text(EdtDescription, cloneTiltingStation.Description);
			cloneTiltingStation.StartDelayMs = StartDelayMs.SetValue(NmStartDelayMs);
			cloneTiltingStation.DeactivationPercent = DeactivationPercent.SetValue(NmDeactivationPercent);
			cloneTiltingStation.Valve = DrpValve;
			cloneTiltingStation.DescentValve = DrpDescentValve;
			// A null selection keeps the stored State; otherwise the list index is stored, which
			// matches the order FillDrpState uses.
			cloneTiltingStation.State = (DrpState == null ? cloneTiltingStation.State : States.IndexOf(DrpState));
		}

		public override bool DataChanged()
		{
			// Reports no change when there is no connector, when an existing entry has no key, or
			// when nothing is loaded.
			if(FormConnector == null || (FormConnector.DBKey == null && !NeuAnlageModus) || cloneTiltingStation == null)
				return false;

			UpdateData();
			// The snapshot already holds the placeholder instead of null, so an untouched empty
			// descent valve does not count as a change.
			return cloneTiltingStation.Equals(SmartProductCompare) == false;
		}

		protected override SmartProduct? LoadData()
		{
			if(NeuAnlageModus)
			{
				cloneTiltingStation = new TiltingStation(GetActModuleNr());
				// Gives the new station its default values before the snapshot is taken below.
				InitDataManager.Instance.InitSmartProduct(cloneTiltingStation);
			}
			else
			{
				// Database key can not be empty (list must contain entries)
				if(FormConnector!.DBKeyIsEmpty())
				{
					SetVisible(false);
					cloneTiltingStation = null!;
					return null;
				}

				cloneTiltingStation = TiltingStation.Clone(tiltingStationCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true))!;
			}

			if(cloneTiltingStation == null)
				return null;

			// Normalize: a placeholder (empty) valve counts as 'no DescentValve'
			if(cloneTiltingStation.DescentValve == null || cloneTiltingStation.DescentValve.DBKeyIsEmpty())
				cloneTiltingStation.DescentValve = NoDescentValve;

			// Taken after the placeholder swap so that the working copy and the snapshot start out
			// equal.
			SmartProductCompare = TiltingStation.Clone(cloneTiltingStation);

			// Initialize ranges
			StartDelayMs.Value = cloneTiltingStation.StartDelayMs;
			DeactivationPercent.Value = cloneTiltingStation.DeactivationPercent;

			// Prepare ComboBoxes
			Valve? descentValve = cloneTiltingStation.DescentValve;
			// True only when the descent valve is a real valve with the same key as the main
			// valve; then neither list excludes anything, so both stored selections can still be
			// found. Example: valve A and descent valve B give Valves without B and DescentValves
			// without A, while A and A give both lists unfiltered.
			bool hasRealDescentValve = IsRealValve(descentValve) && DBUtilities.DBKeyEquals(cloneTiltingStation.Valve!, descentValve!);
			FillDrpValve(hasRealDescentValve ? null : descentValve);
			FillDrpDescentValve(hasRealDescentValve ? null : cloneTiltingStation.Valve);
			FillDrpState();
			SetHeaderInfos(cloneTiltingStation);

			HighlightInvalidControls(TaltanorMessageContainer);

			return cloneTiltingStation;
		}

		protected override void DisplayData()
		{
			if(cloneTiltingStation == null)
				return;

			SetVisible(true);

			EdtDescription = cloneTiltingStation.Description;
			NmStartDelayMs = StartDelayMs.ToString();
			NmDeactivationPercent = DeactivationPercent.ToString();

			// Setting both selections here must not fire the cross-list rebuild in the change
			// handlers.
			syncingLists = true;
			try
			{
				DrpValve = Valves.FirstOrDefault(v => v == cloneTiltingStation.Valve)
					?? Valves.FirstOrDefault(v => v.Equals(cloneTiltingStation.Valve))!;
				// If the stored valve is not in the list, the first entry is preselected so the
				// dropdown is not left empty.
				if(DrpValve == null && Valves.Count > 0)
					DrpValve = Valves[0];
				SetDrpDescentValve(cloneTiltingStation.DescentValve);
			}
			finally
			{
				syncingLists = false;
			}
			// An index outside the list leaves DrpState null, and UpdateData then keeps the stored
			// State.
			DrpState = (cloneTiltingStation.State >= 0 && cloneTiltingStation.State < States.Count ? States[cloneTiltingStation.State] : null);

			// Validation messages are only built for entries that already exist.
			if(!NeuAnlageModus)
			{
				var taltanorMessageContainer = new TaltanorMessageContainer(nameof(TiltingStation));
				FormConnector!.TaltanorValidator?.Validate(cloneTiltingStation, taltanorMessageContainer);
				SetHeaderInfo(taltanorMessageContainer, cloneTiltingStation);
			}
		}

		private void SetVisible(bool visible)
		{
			TlpGlobalVisible = visible;
			SetButtonFooter(cloneTiltingStation != null, NeuAnlageModus);
		}

		// Delete mask
		protected override async Task DeleteDataAsync()
		{
			if(cloneTiltingStation == null)
				return;

			if(await FormUtils.AskDeleteAsync(Ausgabetexte.TiltingStation, tiltingStationCtl, cloneTiltingStation) == true)
			{
				// Delete from database
				if(tiltingStationCtl.Delete(cloneTiltingStation!) == true)
				{
					cloneTiltingStation = null!;
					// The form is hidden when there is no tile list or the tile could not be
					// removed, so the deleted record is not left on screen.
					if(Menue is null || Menue.EntferneKachel(FormConnector!) == false)
						SetVisible(false);
					DatenGespeichertMelden();
				}
			}
		}

		// Keep both valve lists exclusive of each other
		partial void OnDrpValveChanged(Valve value)
		{
			// Ignores the null selection that clearing a bound list can raise, as well as changes
			// made during a rebuild or sync.
			if(value is null || fillingLists || syncingLists)
				return;

			syncingLists = true;
			try
			{
				// The old descent selection is kept and restored after the rebuild; if it was the
				// valve just chosen here, it is no longer in the list and SetDrpDescentValve falls
				// back to the placeholder.
				Valve selectedDescentValve = DrpDescentValve;
				FillDrpDescentValve(value);
				SetDrpDescentValve(selectedDescentValve);
			}
			finally
			{
				syncingLists = false;
			}
		}

		partial void OnDrpDescentValveChanged(Valve value)
		{
			if(value is null || fillingLists || syncingLists)
				return;

			syncingLists = true;
			try
			{
				// Unlike the descent side there is no fallback: if the kept valve was excluded,
				// DrpValve becomes null.
				Valve selectedValve = DrpValve;
				FillDrpValve(value);
				SetDrpValve(selectedValve);
			}
			finally
			{
				syncingLists = false;
			}
		}

		// ComboBox fillings
		private void FillDrpValve(Valve? exclude)
		{
			fillingLists = true;
			try
			{
				Valves.Clear();
				foreach(var v in GetSelectableValves(exclude))
					Valves.Add(v);
			}
			finally
			{
				fillingLists = false;
			}
		}

		private void FillDrpDescentValve(Valve? exclude)
		{
			fillingLists = true;
			try
			{
				DescentValves.Clear();
				// The placeholder always comes first, before the real valves.
				DescentValves.Add(NoDescentValve);
				foreach(var v in GetSelectableValves(exclude))
					DescentValves.Add(v);
			}
			finally
			{
				fillingLists = false;
			}
		}

		private List<Valve> GetSelectableValves(Valve? exclude)
		{
			// Valves offered for this station, minus any entry with the same key as the excluded
			// one; a null or keyless exclude filters nothing.
			List<Valve> result = tiltingStationCtl.GetValvesAvailableToUse(cloneTiltingStation);
			if(IsRealValve(exclude))
			{
				DBKey excludeKey = exclude!.DBKey!;
				result.RemoveAll(x => x.DBKey!.Equals(excludeKey));
			}
			return result;
		}

		private static bool IsRealValve(Valve? valve)
		{
			return valve != null && valve.DBKeyIsEmpty() == false;
		}

		// Look up the entry which is 'equal' (same database key) to the given valve
		private Valve? FindeIn(IEnumerable<Valve> liste, Valve? valve)
		{
			if(valve == null)
				return null;

			// Reference match first; the Equals pass finds the entry when the list holds a
			// different instance of the same valve.
			return liste.FirstOrDefault(v => v == valve)
				?? liste.FirstOrDefault(v => v.Equals(valve));
		}

		private void SetDrpValve(Valve? valve)
		{
			DrpValve = FindeIn(Valves, valve)!;
		}

		private void SetDrpDescentValve(Valve? valve)
		{
			// Falls back to the placeholder, so the descent dropdown never ends up empty.
			DrpDescentValve = FindeIn(DescentValves, valve) ?? NoDescentValve;
		}

		// Entries of the State enum; their index is stored as State
		private void FillDrpState()
		{
			var selector = new Selector(typeof(State));
			States.Clear();
			// The order of these entries fixes the index that UpdateData stores as State.
			foreach(var iEnumItem in selector.GetSelectors())
				States.Add(iEnumItem);
		}

		// Check data
		protected override bool DataValid()
		{
			// Nothing loaded counts as valid.
			return cloneTiltingStation == null || DataValid(cloneTiltingStation, false, false);
		}

		// Add new valve
		public async Task CmdAddValveAsync()
		{
			if(cloneTiltingStation == null)
				return;

			// Show input form for new valve
			Valve? valve = InitDataManager.Instance.InitNextValve(cloneTiltingStation.ModuleNr, ValveTypeEnum.ACTUATOR, EdtDescription);
			var popVal = await AskNewValveAsync(valve);
			if(popVal != null)
			{
				// Add as selected element
				cloneTiltingStation.Valve = popVal;
				FillDrpValve(DrpDescentValve);
				// Selecting the new valve fires OnDrpValveChanged, which rebuilds DescentValves
				// without it and keeps the descent selection.
				SetDrpValve(popVal);
			}
		}

		// Add new 'DescentValve' (optional)
		public async Task CmdAddDescentValveAsync()
		{
			if(cloneTiltingStation == null)
				return;

			// Show input form for new valve
			Valve? valve = InitDataManager.Instance.InitNextValve(cloneTiltingStation.ModuleNr, ValveTypeEnum.ACTUATOR, EdtDescription);
			var popVal = await AskNewValveAsync(valve);
			if(popVal != null)
			{
				// Add as selected element
				cloneTiltingStation.DescentValve = popVal;
				FillDrpDescentValve(DrpValve);
				// Selecting it fires OnDrpDescentValveChanged, which rebuilds Valves without it.
				SetDrpDescentValve(popVal);
			}
		}

		// Open input form for new valve and return the new entry from the database
		private async Task<Valve?> AskNewValveAsync(Valve? valve)
		{
			UcValvesViewModel ucValve = new(valve, true);
			if(await TaltanorPopupFenster.ZeigeAsync(ucValve, Ausgabetexte.Valve) == true && ucValve.PopupErgebnis != null)
			{
				// Refresh from database
				return GetDataLoader().GetValveCtl().GetReservoir().GetSmartProduct(ucValve.PopupErgebnis.DBKey, true);
			}
			return null;
		}
	}
}
