/*
 * Holds the bindable state of a scales form: label texts, entered values, visibility flags, and
 * option lists with their selected entries for mode, CAN board, circuit board number, container
 * scale pool and scale door. The values are auto-properties with fixed defaults.
 */
using System.Collections.ObjectModel;
using System.Data.SQLite;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using Svg.Skia;
using Avalonia.Media.Imaging;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcScalesViewModel(Waage waage, WaageDoor waageDoorSelected)
{
	public bool TlpGlobalVisible { get; set; } = true;
	public int Reiter { get; set; } = 0;
	/// <summary>
	/// Label texts have private setters, so only this class can replace them.
	/// </summary>
	public string TabScales { get; private set; } = "Scales";
	public string LblName { get; private set; } = "Name";
	public int EdtNameMaxLength { get; private set; } = 20;
	/// <summary>
	/// EdtName and EdtInfo start null until set.
	/// </summary>
	public string EdtName { get; set; }
	public string LblInfo { get; private set; } = "Info";
	/// <summary>
	/// The info field and the container pool area (OpenCargoVisible) both start hidden.
	/// </summary>
	public bool InfoVisible { get; set; } = false;
	public string EdtInfo { get; set; }
	public string LblMode { get; private set; } = "Mode";
	/// <summary>
	/// Option lists start as empty collections, not null, while their Drp selections stay null
	/// until assigned.
	/// </summary>
	public ObservableCollection<SelectorItem> ModeItems { get; private set; } = [];
	public SelectorItem DrpMode { get; set; }
	public string LblCanMember { get; private set; } = "CAN board";
	public ObservableCollection<CircuitBoard> CanMembers { get; private set; } = [];
	public CircuitBoard DrpCanMember { get; set; }
	public ObservableCollection<SelectorItem> NumberItems { get; private set; } = [];
	public SelectorItem DrpCircuitBoardNo { get; set; }
	public string LblContainerScalePool { get; private set; } = "Container scale pool";
	public bool OpenCargoVisible { get; set; } = false;
	public ObservableCollection<ContainerScalePool> ContainerScalePools { get; private set; } = [];
	public ContainerScalePool DrpContainerScalePool { get; set; }
	public string LblScaleDoor { get; private set; } = "Scale door";
	public ObservableCollection<ScaleDoor> ScaleDoors { get; private set; } = [];
	public ScaleDoor DrpScaleDoor { get; set; }
	public string LblActive { get; private set; } = "Active";
	public bool ChkbxActive { get; set; } = true;
	public string LblParams { get; private set; } = "Weighing parameter";
	/// <summary>
	/// Unlike the other labels, this text has a public setter.
	/// </summary>
	public string LblRelevanceThresholdDigits { get; set; } = "Digits";
}
