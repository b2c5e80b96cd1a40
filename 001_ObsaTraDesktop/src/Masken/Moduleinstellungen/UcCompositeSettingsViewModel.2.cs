/*
 * Holds the reactive state of a composite settings panel. It has checkboxes for the CAN node
 * cleaner, the pool-cleaning default and CAN termination, plus a hardware-platform choice. It also
 * has label pairs for version, serial number, device id and mode, and a module-info grid. Property
 * initializers run first and fill captions from localized or master-data text. The constructor
 * then copies label field pairs into lblPlattform and builds the platform list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model;
using ObsaTra.Model.Components;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public partial class UcCompositeSettingsViewModel : ViewModelBase
    {
        public UcCompositeSettingsViewModel()
        {
            // Copies every pair returned by GetLabelFeldMarkenMitWerten into lblPlattform, with
            // key and value unchanged, before the platform list is built.
            foreach (var item in this.GetLabelFeldMarkenMitWerten())
            {
                lblPlattform.Add(item.Key, item.Value);
            }

            // PlattformItems stays null until this line, because it has no initializer. It then
            // holds exactly two entries, 1.0 first and then 1.2, each text looked up under its
            // plattform- key.
            PlattformItems = new List<string>()
            {
                TaltanorMasterData.GetText($"plattform-SmartLock-1.0"),
                TaltanorMasterData.GetText($"plattform-SmartLock-1.2")
            };
        }

        #region Properties

        [Reactive]
        public string LblCanNodeEnablesCleaner { get; set; } = Localize(nameof(LblCanNodeEnablesCleaner));

        [Reactive]
        public bool ChkBxCanNodeEnablesCleaner { get; set; }

        [Reactive]
        public string LblPoolCleaningDefaultEnabled { get; set; } = Localize(nameof(LblPoolCleaningDefaultEnabled));

        [Reactive]
        public bool PoolCleaningSichtbar {  get; set; }

        [Reactive]
        public bool ChkBxPoolCleaningDefaultEnabled { get; set; }

        [Reactive]
        public string LblCanTermination { get; set; } = Localize(nameof(LblCanTermination));

        [Reactive]
        public bool ChkbxCanTermination { get; set; }

        [Reactive]
        public string LblHwPlattform { get; set; } = Localize(nameof(LblHwPlattform));

        [Reactive]
        public List<string> PlattformItems { get; set; }

        [Reactive]
        public int DrpHwPlattform { get; set; }

        /// <summary>
        /// Each info caption appends a colon to its master-data text. The matching Value property
        /// holds the text for its own value key, without a colon.
        /// </summary>
        [Reactive]
        public string LblVersion { get; set; } = TaltanorMasterData.GetText("txtVersion") + ":";

        /// <summary>
        /// versionInfo is read once, when the instance is built, so a later change to it does not
        /// reach this property unless the property is set again.
        /// </summary>
        [Reactive]
        public string LblVersionValue { get; set; } = versionInfo;

        [Reactive]
        public string LblSerialNumber { get; set; } = TaltanorMasterData.GetText("txtSerialNumber") + ":";

        [Reactive]
        public string LblSerialNumberValue { get; set; } = TaltanorMasterData.GetText("txtSerialNumberValue");

        [Reactive]
        public string LblWebAppDeviceId { get; set; } = TaltanorMasterData.GetText("txtDeviceGuid") + ":";

        [Reactive]
        public string LblWebAppDeviceIdValue { get; set; } = TaltanorMasterData.GetText("txtGuidValue");

        [Reactive]
        public string LblVidioMode { get; set; } = TaltanorMasterData.GetText("txtVidioMode") + ":";

        [Reactive]
        public string LblVidioModeValue { get; set; } = TaltanorMasterData.GetText("txtVidioModeValue");

        /// <summary>
        /// The ObservableCollection lets a bound grid react when rows are added or removed. It
        /// starts with one TaltanorModuleInfo whose fields are all filled from master-data text
        /// keys, and its yes/no fields all use txtYesNo.
        /// </summary>
        [Reactive]
        public ObservableCollection<TaltanorModuleInfo> ModulInfos { get; set; } = new ObservableCollection<TaltanorModuleInfo>
            {
                new TaltanorModuleInfo()
                {
                    Mode = TaltanorMasterData.GetText("txtVidioModeValue"),
                    SerialNumber = TaltanorMasterData.GetText("txtSerialNumberValue"),
                    DHCPActive = TaltanorMasterData.GetText("txtYesNo"),
                    ExterneIpActive = TaltanorMasterData.GetText("txtYesNo"),
                    ExtterneIP = TaltanorMasterData.GetText("txtIPAdressValue"),
                    ExterneNetmask = TaltanorMasterData.GetText("txtNetmaskValue"),
                    Gateway = TaltanorMasterData.GetText("txtNetmaskValue"),
                    IpAddress = TaltanorMasterData.GetText("txtIPAdressValue"),
                    ModuleId = TaltanorMasterData.GetText("txtMasterId"),
                    ConfigMaster = TaltanorMasterData.GetText("txtYesNo"),
                    DataMaster = TaltanorMasterData.GetText("txtYesNo"),
                    Terminiert = TaltanorMasterData.GetText("txtYesNo"),


                }
            };
        #endregion Properties
    }
}
