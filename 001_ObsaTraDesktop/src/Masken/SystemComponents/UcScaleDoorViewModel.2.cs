/*
 * Holds display state for one scale door: fixed captions, option lists with a chosen entry, a user
 * list with visibility and enable flags, and scale rows with headers.
 */
using System.Collections.ObjectModel;
using System.Data.SQLite;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Desktop.Masken;
using ObsaTra.Model.Components;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public class UcScaleDoorViewModel(Waage waage, WaageDoor waageDoorSelected) : UcBaseViewModel
{
	/// <summary>
	/// Each Lbl, Items and Drp trio pairs a fixed caption, a list that starts empty, and the chosen
	/// entry.
	/// </summary>
	public string LblValve { get; private set; } = "Valve Id";
	public ObservableCollection<SelectorItem> ValveItems { get; private set; } = [];
	public SelectorItem DrpValve { get; set; }
	public string LblSensor { get; private set; } = "Sensor type";
	public ObservableCollection<SelectorItem> SensorItems { get; private set; } = [];
	public SelectorItem DrpSensor { get; set; }
	public string LblWorkMode { get; private set; } = "Operating mode";
	public ObservableCollection<SelectorItem> WorkModes { get; private set; } = [];
	public SelectorItem DrpWorkMode { get; set; }
	public string LblUser { get; private set; } = "Users";
	/// <summary>
	/// Users start hidden and disabled; only UserEnabled can be set from outside.
	/// </summary>
	public bool UserVisible { get; private set; } = false;
	public bool UserEnabled { get; set; } = false;
	public ObservableCollection<ScaleDoorUser> UserItems { get; private set; } = [];
	public ScaleDoorUser LstbxUser { get; set; }
	public ObservableCollection<WaagenZeile> Scales { get; private set; } = [];
	/// <summary>
	/// Three fixed header texts, matching the three WaagenZeile fields in order.
	/// </summary>
	public string HdrCanNode { get; private set; } = "Slot";
	public string HdrName { get; private set; } = "Name";
	public string HdrOperatingMode { get; private set; } = "Operating mode";
}
