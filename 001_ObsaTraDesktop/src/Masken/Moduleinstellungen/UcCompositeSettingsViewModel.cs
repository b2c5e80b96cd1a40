using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    /// <summary>
    /// A ViewModel for the composite module settings.
    /// It includes logic for loading and updating specific data.
    /// </summary>
    public partial class UcCompositeSettingsViewModel : MaskeViewModel
    {
        #region ======================================================== Fields

        private readonly ModuleCtl moduleCtl;
        private readonly KeyValueStoreCtl keyValueStoreCtl;
        private Module? cloneModule;
        private bool fragenNachSpeichern;

        #endregion =================================================== Fields

        #region ======================================================== Properties (standard)
        /// <summary>
        /// Determines whether the pool cleaning settings are visible (version 66 and higher).
        /// </summary>
        public bool PoolCleaningSichtbar { get => GetDataLoader().GetMajorVersion() >= 66; }

        /// <summary>
        /// Property accessor for translations.
        /// </summary>
        public string LblCanNodeEnablesCleaner { get => Ausgabetexte.CanNodeEnablesCleaner; }

        /// <summary>
        /// Property accessor for translations.
        /// </summary>
        public string LblPoolCleaningDefaultEnabled { get => Ausgabetexte.PoolCleaningDefaultEnabled; }

        /// <summary>
        /// Property accessor for translations.
        /// </summary>
        public string LblCanTermination { get => Ausgabetexte.CanTermination; }

        /// <summary>
        /// Property accessor for translations.
        /// </summary>
        public string LblHwPlattform { get => Ausgabetexte.HwPlattform; }

        /// <summary>
        /// Property accessor for translations.
        /// </summary>
        public string LblVersion { get => Ausgabetexte.Version; }

        /// <summary>
        /// Property accessor for Version.
        /// </summary>
        public string LblVersionValue { get => DataLoaderFactory.Instance.GetVersion(false); }

        /// <summary>
        /// Property accessor for translations.
        /// </summary>
        public string LblSerialNumber { get => Ausgabetexte.SerialNumber + " " + Ausgabetexte.Master; }

        /// <summary>
        /// Property accessor for SerialNumberMaster.
        /// </summary>
        public string LblSerialNumberValue { get => keyValueStoreCtl.GetSerialNumberMaster().TrimStart('0'); }

        /// <summary>
        /// Property accessor for translations.
        /// </summary>
        public string LblWebAppDeviceId { get => Ausgabetexte.SsaWebApp + " " + Ausgabetexte.Device; }

        /// <summary>
        /// Property accessor for WebAppDeviceId.
        /// </summary>
        public string LblWebAppDeviceIdValue { get => cloneModule != null ? keyValueStoreCtl.GetWebAppDeviceId(cloneModule.ModuleNr) : null; }

        /// <summary>
        /// Property accessor for translations.
        /// </summary>
        public string LblVidioMode { get => Ausgabetexte.Display + " " + Ausgabetexte.Size; }

        /// <summary>
        /// Property accessor for Vidiomode.
        /// </summary>
        public string LblVidioModeValue { get => cloneModule != null ? keyValueStoreCtl.GetVidioMode(cloneModule.ModuleNr) : null; }

        /// <summary>
        /// dynamische Liste der Plattformen die unterstützt werden
        /// </summary>
        public List<string> PlattformItems { get; } = new List<string>();

        /// <summary>
        /// DropdownList liste der modules
        /// </summary>
        public ObservableCollection<TaltanorModuleInfo> ModulInfos { get; } = new ObservableCollection<TaltanorModuleInfo>();

        public string TextApplyToModuls { get => Ausgabetexte.ApplyToModuls; }

        #endregion =================================================== Properties (standard)

        #region ======================================================== ObservableProperties (standard)

        /// <summary>
        /// Boolean to indicate if cleaner can be stopped during idle status
        /// </summary>
        [ObservableProperty]
        private bool _chkBxCanNodeEnablesCleaner;

        /// <summary>
        /// Boolean to indicate, if cleaning of dispenseragent will be enabled by programm start
        /// </summary>
        [ObservableProperty]
        private bool _chkBxPoolCleaningDefaultEnabled;

        /// <summary>
        /// Bool to control if Cancel dispensing is allowed
        /// </summary>
        [ObservableProperty]
        private bool _chkbxCanTermination;

        /// <summary>
        /// Property to control DropDownList of HwPlattforms
        /// </summary>
        [ObservableProperty]
        private int _drpHwPlattform = -1;

        /// <summary>
        /// Enabled Status of button apply to moduls
        /// </summary>
        [ObservableProperty]
        private bool _btnApplyToModulsEnabled = true;

        #endregion =================================================== ObservableProperties (standard)

        #region ======================================================== Constructors

        /// <summary>
        /// Initialization of property fields.
        /// </summary>
        public UcCompositeSettingsViewModel()
        {
            // Both controllers are fetched once here; the serial number and module properties read
            // them on every binding refresh.
            moduleCtl = GetDataLoader().GetModuleCtl();
            keyValueStoreCtl = GetDataLoader().GetKeyValueStoreCtl();

            // Liste der Plattformen befüllen
            PlattformItems.Add("SSA16");

            // SSA 21 wird nur bei Version 5.2 und höher unterstützt.
            if (GetDataLoader().GetMajorVersion() >= 52)
            {
                PlattformItems.Add("SSA21");
            }

            // Each tracked field compares the clone with the freshly loaded original, so they may
            // only be evaluated after LoadData has set cloneModule.
            FeldVerfolgen("lblCanNodeEnablesCleaner", () => cloneModule!.CanNodeEnablesCleaner != Original()!.CanNodeEnablesCleaner);
            FeldVerfolgen("lblPoolCleaningDefaultEnabled", () => cloneModule!.PoolCleaningDefaultEnabled != Original()!.PoolCleaningDefaultEnabled);
            FeldVerfolgen("lblCanTermination", () => cloneModule!.CanTermination != Original()!.CanTermination);
            FeldVerfolgen("lblHwPlattform", () => cloneModule!.HwPlattform != Original()!.HwPlattform);
        }

        #endregion ==================================================== Constructors

        #region ======================================================== Methods

        /// <summary>
        /// This covers unifying the original load logic.
        /// </summary>
        private Module? Original()
        {
            return moduleCtl.GetReservoir().GetSmartProduct(FormConnector!.DBKey, true);
        }

        /// <summary>
        /// This covers unifying the clone load logic.
        /// </summary>
        protected override SmartProduct? LoadData()
        {
            // Edits happen on a copy so that Original() still returns the stored values;
            // DataChanged and the tracked fields compare the two.
            cloneModule = Module.Clone(Original());
            ChkBxCanNodeEnablesCleaner = cloneModule.CanNodeEnablesCleaner;
            ChkBxPoolCleaningDefaultEnabled = cloneModule.PoolCleaningDefaultEnabled;
            ChkbxCanTermination = cloneModule.CanTermination;
            // Maps the stored platform number to the dropdown index: 16 selects SSA16 (index 0),
            // 21 selects SSA21 (index 1), and any other value leaves the dropdown empty (-1).
            DrpHwPlattform = cloneModule.HwPlattform == 16 ? 0 : cloneModule.HwPlattform == 21 ? 1 : -1;
            ValidateData();


            ModulInfos.Clear();
            // Modules are listed in ModuleId order, with leading zeros trimmed from each serial
            // number, and the list is rebuilt on every load so reloads do not add duplicates.
            foreach (var mod in DataLoaderFactory.Instance.TaltanorComposite.GetModules().OrderBy(x => x.ModuleId))
            {
                ModulInfos.Add(new TaltanorModuleInfo(mod, keyValueStoreCtl.GetSerialNumber(mod.ModuleId).TrimStart('0')));
            }

            // These two values depend on cloneModule rather than on an observable property, so the
            // view is told explicitly to refresh them once the clone is in place.
            OnPropertyChanged(nameof(LblWebAppDeviceIdValue));
            OnPropertyChanged(nameof(LblVidioModeValue));

            return cloneModule;
        }

        /// <summary>
        /// Passes the cloned data to the form and updates the header information.
        /// </summary>
        private void ValidateData()
        {

            FormConnector!.Update(cloneModule);

            // The header is built from the clone so that it shows the values being edited rather
            // than the stored ones.
            SetHeaderInfo(FormConnector.GetMessageContainer(), cloneModule!); // Clone!
        }

        /// <summary>
        /// Here the data is updated from the input controls.
        /// </summary>
        protected override void UpdateData()
        {
            if (cloneModule == null) return;

            cloneModule.CanNodeEnablesCleaner = ChkBxCanNodeEnablesCleaner;
            cloneModule.PoolCleaningDefaultEnabled = ChkBxPoolCleaningDefaultEnabled;
            cloneModule.CanTermination = ChkbxCanTermination;
            // Hardwareplattform aktualisieren
            if (DrpHwPlattform == 0)
            {
                cloneModule.HwPlattform = 16;
            }

            if (DrpHwPlattform == 1)
            {
                cloneModule.HwPlattform = 21;
            }
        }

        /// <summary>
        /// Checks changes to cloned data and original data with an equals operation.
        /// </summary>
        public override bool DataChanged()
        {
            if (cloneModule == null) return false;

            UpdateData();
            // Equals on the original compares all module fields, not just the four shown on this
            // screen.
            var res = !Original()!.Equals(cloneModule);
            // Applying to other modules is only enabled when nothing is pending, since the copy
            // works from the saved state.
            BtnApplyToModulsEnabled = !res;
            return res;
        }

        /// <summary>
        /// Save cloned data to database.
        /// </summary>
        /// <returns></returns>
        public override bool SaveData()
        {
            UpdateData();

            var o = Original();

            // The follow-up question is only asked when a cleaner setting changed; a change to
            // CanTermination or the platform alone does not trigger it.
            fragenNachSpeichern = o != null &&
                (o.CanNodeEnablesCleaner != cloneModule!.CanNodeEnablesCleaner ||
                o.PoolCleaningDefaultEnabled != cloneModule.PoolCleaningDefaultEnabled);

            // The save result decides whether the question is asked; if the update fails, the flag
            // is cleared so nothing is offered for data that was not saved.
            var res = moduleCtl.UpdateHwPlattform(cloneModule);

            if (!res)
            {
                fragenNachSpeichern = false;
            }

            // The form is refreshed with the clone even after a failed save, so the edited values
            // stay on screen.
            ValidateData();

            return res;
        }

        protected override async Task NachSpeichernAsync()
        {
            // With one module or fewer there is nothing to copy to, so no question is shown.
            if (fragenNachSpeichern && DataLoaderFactory.Instance.GetModuls().Count > 1)
            {
                var res = await Dialog.ZeigeAsync(Ausgabetexte.AskApplyToOtherModuls, Ausgabetexte.Question,
                    DialogKnoepfe.JaNein) == DialogErgebnis.Ja;

                if (res)
                {
                    await BtnApplyToModulsAsync();
                }
            }

            // The flag is reset on every path so that a later save without cleaner changes does
            // not ask again.
            fragenNachSpeichern = false;
        }

        #endregion ==================================================== Methods

        public Task BtnApplyToModulsAsync()
        {
            // The duplication form is opened for the current form type; if FormConnector is null,
            // null is passed.
            return FrmDuplicate.ZeigeAsync(
                FormConnector?.FormConnectorEnum);
        }
    }
}
