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
            [FormConnectorEnum.Bonierung] = () => new UcBonPrintViewModel(),

            // Systemkomponenten (allgemein) und Systemkomponenten (CAN-Bus)
            [FormConnectorEnum.FlowMenge]                  = () => new UcFlowCounterViewModel(),
            [FormConnectorEnum.Kippstation]                = () => new UcTiltingStationViewModel(),
            [FormConnectorEnum.Zapfstartentlueften]        = () => new UcTapStartVentingViewModel(),
            [FormConnectorEnum.Gewichtstuersensor]         = () => new UcScaleDoorViewModel(),
            [FormConnectorEnum.Leergutanzeige]             = () => new UcEmptyIndicatorViewModel(),
            [FormConnectorEnum.Ventile]                    = () => new UcValvesViewModel(),
            [FormConnectorEnum.Getraenkezeilen]            = () => new UcBeverageLinesViewModel(),
            [FormConnectorEnum.Pulssensor]                 = () => new UcCanSensorViewModel(),
            [FormConnectorEnum.CanAusfalleingang]          = () => new UcCanFailureInputViewModel(),
            [FormConnectorEnum.CanGeraetetemperatursensor] = () => new UcCanNodeTempSensorViewModel(),
            [FormConnectorEnum.Druckregler]                = () => new UcPressureControllerViewModel(),
            [FormConnectorEnum.Waagen]                     = () => new UcScalesViewModel(),
            [FormConnectorEnum.Frischeraumstation]         = () => new UcSideUpStationViewModel(),
            [FormConnectorEnum.Reinigungsautomat]          = () => new UcAutoCleanerConfigViewModel(),
            [FormConnectorEnum.Reinigungsprogramm]         = () => new UcAutoCleaningProgramViewModel(),
            [FormConnectorEnum.DomaenenCanTeilnehmer]      = () => new UcDomainCanNodeEntitysViewModel(),

            // Stammdaten
            [FormConnectorEnum.Systemeinstellungen]        = () => new UcUserSettingsViewModel(),
            [FormConnectorEnum.Waehrungsrechner]           = () => new UcGlobalSettingsCreditViewModel(),
            [FormConnectorEnum.Wirtschaftsjahr]            = () => new UcAccountingPeriodsViewModel(),
            [FormConnectorEnum.Zahlungsabwicklung]         = () => new UcBillingSettingsViewModel(),
            [FormConnectorEnum.Stammdatensync]             = () => new UcLocationSettingsViewModel(),
            [FormConnectorEnum.DatumUhrzeitEinstellungen]  = () => new UcCurrencyViewModel(),
            [FormConnectorEnum.Mailkonten]                 = () => new UcMailAccountsViewModel(),
            [FormConnectorEnum.Mailempfaenger]             = () => new UcMailRecipientViewModel(),
            [FormConnectorEnum.Codetastenverwaltung]       = () => new UcKeyCodesViewModel(),
            [FormConnectorEnum.Benutzerverwaltung]         = () => new UcUserViewModel(),
            [FormConnectorEnum.Gruppenverwaltung]          = () => new UcUserGroupViewModel(),
            [FormConnectorEnum.Artikelverwaltung]          = () => new UcArticleViewModel(),
            [FormConnectorEnum.Verkaufsstellenartikelverwaltung] = () => new UcArticleViewModel(),
            [FormConnectorEnum.Einkaufsstellenartikelverwaltung] = () => new UcArticleViewModel(),
            [FormConnectorEnum.Kassenartikelverwaltung]    = () => new UcArticleViewModel(),
            [FormConnectorEnum.Artikelstammdaten]          = () => new UcArticleViewModel(),
            [FormConnectorEnum.Artikelimport]              = () => new UcArticleTableViewModel(),
            [FormConnectorEnum.ImagesOnDemand]             = () => new UcArticleImagesViewModel(),
            [FormConnectorEnum.ProductKeymode]             = () => new UcRcdProductViewModel(),
            [FormConnectorEnum.CodekappenroutekeyZuordnung] = () => new UcCodeCapKeyViewModel(),

            // Moduleinstellungen
            [FormConnectorEnum.LockGroup]                  = () => new UcLockGroupViewModel(),
            [FormConnectorEnum.LockControlViewGlobal]      = () => new UcGlobalLocksViewModel(),
            [FormConnectorEnum.LichtsteuerungsEinstellungen] = () => new UcIlluminationViewModel(),
            [FormConnectorEnum.Keybehavior]                = () => new UcKeyBehaviorViewModel(),
            [FormConnectorEnum.Groupsetting]               = () => new UcCompositeSettingsViewModel(),
            [FormConnectorEnum.DomainsArticleGroup]        = () => new UcCanDomainNameViewModel(),
            [FormConnectorEnum.DomainArticleGroupRelation] = () => new UcModuleDomainRelationViewModel(),
            [FormConnectorEnum.Servicekey]                 = () => new UcWaiterLockButtonViewModel(),
            [FormConnectorEnum.Tischeinstellungen]         = () => new UcTableSettingsViewModel(),
            [FormConnectorEnum.LCDSchirmEinstellungen]     = () => new UcDisplaySettingsViewModel(),
            [FormConnectorEnum.Systembilder]               = () => new UcSystemImagesViewModel(),
            [FormConnectorEnum.Allgemeineeinstellungen]    = () => new UcBasicSettingsViewModel(),
            [FormConnectorEnum.Ultralighteditor]           = () => new UcUltralightEditorViewModel(),

            // Geräte und Kassen
            [FormConnectorEnum.Druckereinstellungen]       = () => new UcPrinterViewModel(),
            [FormConnectorEnum.Barcodescannereinstellungen] = () => new UcScannerViewModel(),
            [FormConnectorEnum.Selfservicepoint]           = () => new UcSelfserviceRemotePointViewModel(),
            [FormConnectorEnum.Selfservice]                = () => new UcSelfservicePointViewModel(),
            [FormConnectorEnum.Codekappenleser]            = () => new UcCodeCapViewModel(),
            [FormConnectorEnum.GeraetConnectorfield]       = () => new UcPouringDeviceViewModel(),
            [FormConnectorEnum.Geraete]                    = () => new UcDeviceViewModel(),
            [FormConnectorEnum.Geraetebelegung]            = () => new UcDeviceKeysViewModel(),
            [FormConnectorEnum.Verkaufstellen]             = () => new UcCashesViewModel(),

            // Stammdaten
            [FormConnectorEnum.ProduktKeyListe]            = () => new UcProductKeyListViewModel(),
            [FormConnectorEnum.Zapfpool]                   = () => new UcTapPoolViewModel(),
            [FormConnectorEnum.Getraenkeartikelgruppen]    = () => new UcDrinkArticleGroupViewModel(),
            [FormConnectorEnum.GetraenkeartikelgruppenZuordnung] = () => new UcDrinkArticleGroupViewModel(),
            [FormConnectorEnum.WaageStueckgut]             = () => new UcScaleGeneralCargoViewModel(),
            [FormConnectorEnum.WaageOffeneWare]            = () => new UcScaleOpenCargoViewModel(),

            // Systemkomponenten
            [FormConnectorEnum.Waagentuersensor]           = () => new UcScaleDoorSensorViewModel(),
            [FormConnectorEnum.CanTeilnehmer]              = () => new UcCanNodeViewModel(),
            [FormConnectorEnum.CanTeilnehmerErweitert]     = () => new UcCanNodeViewModel(),
        };

        /// <summary>True, wenn für den Screen eine Maskenansicht besteht.</summary>
        public static bool IstUebertragen(FormConnectorEnum fce) => Masken.ContainsKey(fce);

        /// <summary>
        /// Every call runs the stored factory, so each call returns a fresh view model. Several
        /// keys, such as the article, drink group and CAN node screens, share one view model type
        /// but still get separate instances. Returns null when no mask is registered for the value.
        /// </summary>
        public static MaskeViewModel? Erzeuge(FormConnectorEnum fce)
            => Masken.TryGetValue(fce, out var fabrik) ? fabrik() : null;

        /// <summary>
        /// Counts registered enum values, not distinct view model types. Because several keys map
        /// to the same type, this is larger than the number of mask classes.
        /// </summary>
        public static int Anzahl => Masken.Count;
    }
}
