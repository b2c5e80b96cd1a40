/*
 * A view model holding the editable and display state of an empty-indicator form, grouped into
 * title, module and CAN node, share, type, mode and status sections. Each [ObservableProperty]
 * field makes the CommunityToolkit source generator create a public property with change
 * notification (for example, lblName becomes LblName). The class holds no logic of its own and
 * only stores values.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.CoreLogic;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcEmptyIndicatorViewModel : ObservableObject
    {
        // =====================
        // TLP / Mode Titel
        // =====================
        [ObservableProperty] private bool tlpGlobalVisible;
        [ObservableProperty] private string lblName;
        [ObservableProperty] private bool edtNameEnabled;
        [ObservableProperty] private string edtName;
        /// <summary>
        /// An int, so it starts at 0 until set.
        /// </summary>
        [ObservableProperty] private int edtNameMaxLength;
        [ObservableProperty] private bool cmdSetDefaultTextVisible;

        // =====================
        // Modul + CAN
        // =====================
        [ObservableProperty] private string lblModulNumbers;
        [ObservableProperty] private bool pnlModulNumbersVisible;

        [ObservableProperty] private string lblEmptyIndicatorCanNode;
        [ObservableProperty] private bool canNodeEnabled;

        /// <summary>
        /// This and the other collections are plain auto-properties: swapping in a new collection
        /// instance raises no PropertyChanged, and only adds or removes inside an existing
        /// ObservableCollection notify the view.
        /// </summary>
        public ObservableCollection<CircuitBoard> CanNodes { get; set; }

        /// <summary>
        /// The selected board is stored separately from CanNodes, and nothing here checks that it
        /// is an item of that collection.
        /// </summary>
        [ObservableProperty] private CircuitBoard drpEmptyIndicatorCanNode;

        public ObservableCollection<SelectorItem> CanNodeNumbers { get; set; }

        /// <summary>
        /// Like DrpShare, DrpType and DrpMode, this selection starts as null until something sets
        /// it.
        /// </summary>
        [ObservableProperty] private SelectorItem drpEmptyIndicatorCanNodeNumber;

        [ObservableProperty] private bool cmdNewCanTeilnehmerEnabled;

        // =====================
        // Anteil / Verbraucher
        // =====================
        [ObservableProperty] private string lblShare;
        [ObservableProperty] private bool shareVisible;

        [ObservableProperty] private bool drpShareVisible;

        public ObservableCollection<SelectorItem> ShareItems { get; set; }

        [ObservableProperty] private SelectorItem drpShare;

        [ObservableProperty] private string lblShareInfo;
        [ObservableProperty] private string lblShareModuleNr;

        [ObservableProperty] private bool subscribeFieldsVisible;
        /// <summary>
        /// This value, the bus id and the number are kept as raw strings, and none of them is
        /// parsed or validated in this class.
        /// </summary>
        [ObservableProperty] private string edtShareModuleNr;

        [ObservableProperty] private string lblShareBus;
        [ObservableProperty] private string edtShareBusId;

        [ObservableProperty] private string lblShareNumber;
        [ObservableProperty] private string edtShareNumber;

        // =====================
        // Typ
        // =====================
        [ObservableProperty] private string lblType;
        [ObservableProperty] private bool typeModeVisible;
        [ObservableProperty] private bool drpTypeEnabled;
        public ObservableCollection<SelectorItem> TypeItems { get; set; }

        [ObservableProperty] private SelectorItem drpType;

        // =====================
        // Modus
        // =====================
        [ObservableProperty] private string lblMode;
        [ObservableProperty] private bool modeAndStateEnabled;
        public ObservableCollection<SelectorItem> ModeItems { get; set; }

        [ObservableProperty] private SelectorItem drpMode;

        [ObservableProperty] private string lblMinAmountMl;
        [ObservableProperty] private bool nmMinAmountMlEnabled;
        /// <summary>
        /// Stored as a string, so no numeric range or format is enforced here.
        /// </summary>
        [ObservableProperty] private string nmMinAmountMl;
        [ObservableProperty] private string lblMinAmountMlInfo;

        // =====================
        // Status
        // =====================
        [ObservableProperty] private string lblState;
        /// <summary>
        /// A bool, so it starts as false until set.
        /// </summary>
        [ObservableProperty] private bool chkbxState;
        [ObservableProperty] private string lblValve;
    }
}
