/*
 * Maps each screen key of FormConnectorEnum to a delegate that builds a fresh view model for the
 * matching mask. The table is a static dictionary filled once when the class is first used;
 * nothing here changes it afterwards. Several keys share one view model type: the five article
 * keys all yield UcArticleViewModel, and the two CAN node keys both yield UcCanNodeViewModel, so
 * the type alone does not show which key a model came from. Entries use indexer syntax, so a
 * repeated key silently replaces the earlier delegate instead of throwing. IstUebertragen, Erzeuge
 * and Anzahl only read the table.
 */
using System;
using System.Collections.Generic;
using ObsaTra.Desktop.Masken.GeraeteUndKassen;
using ObsaTra.Desktop.Masken.Moduleinstellungen;
using ObsaTra.Desktop.Masken.Stammdaten;
using ObsaTra.Desktop.Masken.Stammdaten.Scales;
using ObsaTra.Desktop.Masken.SystemComponents;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Model;

namespace ObsaTra.Desktop.Masken
{
    /// <summary>
    /// Übersetzt jedes <c>FormConnectorEnum</c> in das ViewModel der zugehörigen Maske.
    /// </summary>
    public static class MaskenFabrik
    {
        /// <summary>Zuordnung FormConnectorEnum → Erzeugung des Masken-ViewModels.</summary>
        private static readonly Dictionary<FormConnectorEnum, Func<MaskeViewModel>> Masken = new()
        {
            // Moduleinstellungen
            [FormConnectorEnum.BON_PRINT] = () => new UcBonPrintViewModel(),

            // Systemkomponenten (allgemein) und Systemkomponenten (CAN-Bus)
            [FormConnectorEnum.FLOW_COUNTER]                  = () => new UcFlowCounterViewModel(),
            [FormConnectorEnum.TILTING_STATION]                = () => new UcTiltingStationViewModel(),
            [FormConnectorEnum.TAP_START_VENTING]        = () => new UcTapStartVentingViewModel(),
            [FormConnectorEnum.SCALE_DOORS]         = () => new UcScaleDoorViewModel(),
            [FormConnectorEnum.EMPTY_INDICATOR]             = () => new UcEmptyIndicatorViewModel(),
            [FormConnectorEnum.VALVES_AND_TAPS]                    = () => new UcValvesViewModel(),
            [FormConnectorEnum.BEVERAGE_LINES]            = () => new UcBeverageLinesViewModel(),
            [FormConnectorEnum.CAN_NODE_SENSOR]                 = () => new UcCanSensorViewModel(),
            [FormConnectorEnum.CAN_NODE_FAILURE_SENSOR]          = () => new UcCanFailureInputViewModel(),
            [FormConnectorEnum.CAN_NODE_TEMP_SENSOR] = () => new UcCanNodeTempSensorViewModel(),
            [FormConnectorEnum.PRESSURE_CONTROLLER]                = () => new UcPressureControllerViewModel(),
            [FormConnectorEnum.SCALES]                     = () => new UcScalesViewModel(),
            [FormConnectorEnum.SIDE_UP_STATION]         = () => new UcSideUpStationViewModel(),
            [FormConnectorEnum.AUTOCLEANING_CONFIG]          = () => new UcAutoCleanerConfigViewModel(),
            [FormConnectorEnum.AUTOCLEANING_PROGRAM]         = () => new UcAutoCleaningProgramViewModel(),
            [FormConnectorEnum.CAN_DOMAIN_ENTITYS]      = () => new UcDomainCanNodeEntitysViewModel(),

            // Stammdaten
            [FormConnectorEnum.USER_SETTINGS]        = () => new UcUserSettingsViewModel(),
            [FormConnectorEnum.TIME_LIMITS]           = () => new UcGlobalSettingsCreditViewModel(),
            [FormConnectorEnum.ACCOUNTING_PERIODS]            = () => new UcAccountingPeriodsViewModel(),
            [FormConnectorEnum.BILLING_SETTINGS]         = () => new UcBillingSettingsViewModel(),
            [FormConnectorEnum.LOCATION_SETTINGS]             = () => new UcLocationSettingsViewModel(),
            [FormConnectorEnum.CURRENCY]  = () => new UcCurrencyViewModel(),
            [FormConnectorEnum.MAIL_ACCOUNT]                 = () => new UcMailAccountsViewModel(),
            [FormConnectorEnum.MAIL_RECIPIENT]             = () => new UcMailRecipientViewModel(),
            [FormConnectorEnum.KEY_CODES]       = () => new UcKeyCodesViewModel(),
            [FormConnectorEnum.USER]         = () => new UcUserViewModel(),
            [FormConnectorEnum.USER_GROUPS]          = () => new UcUserGroupViewModel(),
            [FormConnectorEnum.DRINK_ARTICLE]          = () => new UcArticleViewModel(),
            [FormConnectorEnum.ARTICLE_KNOWN] = () => new UcArticleViewModel(),
            [FormConnectorEnum.ARTICLE_UNKNOWN] = () => new UcArticleViewModel(),
            [FormConnectorEnum.ARTICLE_IGNORED]    = () => new UcArticleViewModel(),
            [FormConnectorEnum.ARTICLE_ALL]          = () => new UcArticleViewModel(),
            [FormConnectorEnum.ARTICLE_TABLE]              = () => new UcArticleTableViewModel(),
            [FormConnectorEnum.ARTICLE_IMAGE_GALERY]             = () => new UcArticleImagesViewModel(),
            [FormConnectorEnum.RCS_PRODUCT]             = () => new UcRcdProductViewModel(),
            [FormConnectorEnum.CODE_CAP_KEY] = () => new UcCodeCapKeyViewModel(),

            // Moduleinstellungen
            [FormConnectorEnum.LOCK_GROUP]                  = () => new UcLockGroupViewModel(),
            [FormConnectorEnum.GLOBAL_LOCKS]      = () => new UcGlobalLocksViewModel(),
            [FormConnectorEnum.ILLUMINATION] = () => new UcIlluminationViewModel(),
            [FormConnectorEnum.KEY_BEHAVIOR]                = () => new UcKeyBehaviorViewModel(),
            [FormConnectorEnum.COMPOSITE_SETTINGS]               = () => new UcCompositeSettingsViewModel(),
            [FormConnectorEnum.CAN_DOMAIN_NAME]        = () => new UcCanDomainNameViewModel(),
            [FormConnectorEnum.MODULE_DOMAIN_RELATION] = () => new UcModuleDomainRelationViewModel(),
            [FormConnectorEnum.WAITER_LOCKS]                 = () => new UcWaiterLockButtonViewModel(),
            [FormConnectorEnum.TABLE_SETTINGS]         = () => new UcTableSettingsViewModel(),
            [FormConnectorEnum.DISPLAY_SETTINGS]     = () => new UcDisplaySettingsViewModel(),
            [FormConnectorEnum.SYSTEM_IMAGES]               = () => new UcSystemImagesViewModel(),
            [FormConnectorEnum.BASIC_SETTINGS]    = () => new UcBasicSettingsViewModel(),
            [FormConnectorEnum.ULTRALIGHT_TEMPLATE_EDITOR]           = () => new UcUltralightEditorViewModel(),

            // Geräte und Kassen
            [FormConnectorEnum.PRINTER]       = () => new UcPrinterViewModel(),
            [FormConnectorEnum.SCANNER] = () => new UcScannerViewModel(),
            [FormConnectorEnum.SELFSERVICE_REMOTE_POINT]           = () => new UcSelfserviceRemotePointViewModel(),
            [FormConnectorEnum.SELFSERVICE_POINT]                = () => new UcSelfservicePointViewModel(),
            [FormConnectorEnum.CODE_CAP]            = () => new UcCodeCapViewModel(),
            [FormConnectorEnum.PORTIONING]       = () => new UcPouringDeviceViewModel(),
            [FormConnectorEnum.DEVICES]                    = () => new UcDeviceViewModel(),
            [FormConnectorEnum.DEVICES_KEY]            = () => new UcDeviceKeysViewModel(),
            [FormConnectorEnum.CASHES]             = () => new UcCashesViewModel(),

            // Stammdaten
            [FormConnectorEnum.PRODUCT_KEY_LIST]            = () => new UcProductKeyListViewModel(),
            [FormConnectorEnum.TAPPOOL]                   = () => new UcTapPoolViewModel(),
            [FormConnectorEnum.DRINK_ARTICLE_BEVERAGE_GROUP]    = () => new UcDrinkArticleGroupViewModel(),
            [FormConnectorEnum.DRINK_ARTICLE_GROUP_PRODUCT] = () => new UcDrinkArticleGroupViewModel(),
            [FormConnectorEnum.GENERAL_CARGO]             = () => new UcScaleGeneralCargoViewModel(),
            [FormConnectorEnum.OPEN_CARGO]            = () => new UcScaleOpenCargoViewModel(),

            // Systemkomponenten
            [FormConnectorEnum.SCALE_DOOR_SENSORS]           = () => new UcScaleDoorSensorViewModel(),
            [FormConnectorEnum.CAN_NODE_NO_DISPLAY]              = () => new UcCanNodeViewModel(),
            [FormConnectorEnum.CAN_NODE_ONLY_DISPLAY]     = () => new UcCanNodeViewModel(),
        };

        /// <summary>True, wenn für den Screen eine Maskenansicht besteht.</summary>
        public static bool IstUebertragen(FormConnectorEnum fce) => Masken.ContainsKey(fce);

        /// <summary>
        /// Runs the stored delegate on every call, so each call returns a new instance and nothing
        /// is cached; two calls with DRINK_ARTICLE give two separate UcArticleViewModel objects. A
        /// key without an entry returns null, in exactly the cases where IstUebertragen returns
        /// false, so callers either check that first or handle null. Any exception thrown by a view
        /// model constructor passes straight through to the caller.
        /// </summary>
        public static MaskeViewModel? Erzeuge(FormConnectorEnum fce)
            => Masken.TryGetValue(fce, out var fabrik) ? fabrik() : null;

        /// <summary>
        /// Counts dictionary entries, that is distinct keys, not distinct view model types. Because
        /// several keys share a type (the five article keys, the two drink article group keys, the
        /// two CAN node keys), the number of different view model classes is lower than this value.
        /// </summary>
        public static int Anzahl => Masken.Count;
    }
}
