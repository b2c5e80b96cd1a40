/*
 * Holds the settings of one module: language and time zone, working and credit modes, screen and
 * self-service timeouts, illumination levels, empty-message and table handling, hardware platform,
 * main view layout and ModuleBonPrint. The number passed to the constructor becomes both ModuleNr
 * and the first database key part. Clone copies the settings through Update and then clones
 * ModuleBonPrint, which Update leaves out. The feature checks combine HwPlattform and
 * MainViewLayout with version numbers read from DataLoaderFactory. FirstTimeInitModule fills
 * defaults for a new module and can copy a few values from a template.
 */
using ObsaTra.Model.Components;
using System.Collections.Generic;
using System;
using ObsaTra.DataManager;

namespace ObsaTra.Model.Data
{
    [Serializable()]
    public class Module : SmartProduct, IEquatable<Module>
    {
        public string Name { get; set; }

        /// <summary>
        /// Language is one of the four basic settings that DiffersBasicSettings checks; the others
        /// are WorkingMode, PreDraw and Timezone.
        /// </summary>
        public string Language { get; set; }

        public string Timezone { get; set; }

        public int ConfirmationWindowTimeoutSeconds { get; set; }

        public int ScreenSaverTimeoutMinutes { get; set; }


        public WorkingModeEnum WorkingMode { get; set; }
        public int CreditMode { get; set; }

        public bool PreDraw { get; set; }

        public bool CanTermination { get; set; }

        public bool PostingExternalKeysDisabled { get; set; }

        public int MdbAdvancePayment { get; set; }

        public string RemoteLicenseKey { get; set; }

        public int SelfServiceTimeoutSeconds { get; set; }
        public int SelfServiceConfirmationTimeoutSeconds { get; set; }

        public int SelfServiceLoginTimeoutSeconds { get; set; }

        public int SelfServiceLogoutTimeoutSeconds { get; set; }



        public bool CanNodeEnablesCleaner { get; set; }



        public int PourButtonMode { get; set; }

        public int TapStartMode { get; set; }


        public int IlluminationHighPercent { get; set; }

        /// <summary>
        /// Anschaltwert für gedimmte Beleuchtung
        /// </summary>
        public int IlluminationLowPercent { get; set; }

        /// <summary>
        /// Sparmodus
        /// Die Differenz muss positiv sein zwischen illuminationLowPercent und illuminationPowersavePercent
        /// </summary>
        public int IlluminationPowersavePercent { get; set; }

        public int EmptyMessageTimeoutSeconds { get; set; }

        public int EmptyMessageDisplays { get; set; }

        public int EmptyMessageRepeatIntervalSeconds { get; set; }


        public bool TableObligatory { get; set; }

        /// <summary>
        /// Starts as true here, and FirstTimeInitModule sets it to true again.
        /// </summary>
        public bool PoolCleaningDefaultEnabled { get; set; } = true;

        public int PlaceNumberMax { get; set; }

        public int TableClearingSeconds { get; set; }

        public int TableReleaseMinutes { get; set; }


        /// <summary>
        /// Diese Tabelle liegt auf dem RC nix auf dem LC!
        /// </summary>
        public int TableOffset { get; set; }


        /// <summary>
        /// Flag value kept alongside ModuleBonPrint. SetModuleBonPrint sets both together, Update
        /// copies only this value, and Equals and GetHashCode include both.
        /// </summary>
        public int _ModuleBonPrintFlags { get; set; }


        /// <summary>
        /// Only SetModuleBonPrint and Clone assign this property; Update leaves it unchanged.
        /// </summary>
        public ModuleBonPrint ModuleBonPrint { get; private set; }


        /// <summary>
        /// Auto-Update für Kassensysteme
        /// 0 = kein Auto-Update (Standard empfohlen)
        /// 1 = automatisches Update (aktuell noch nicht verfügbar)
        /// </summary>
        public int AutoUpdate { get; set; }


        /// <summary>
        /// eigene URS-Seite am Modul/Kassensystem - ohne Absenken des Sicherheitslevels in RC verfügbar
        /// </summary>
        public string PwaUrl { get; set; }


        /// <summary>
        /// Aktuell für jede HW-Platform auf "21"
        /// </summary>
        public int HwPlattform { get; set; }

        public string MainViewLayout { get; set; }

        public bool BeepEnabled { get; set; }

        /// <summary>
        /// Starts at "0", the same value FirstTimeInitModule sets.
        /// </summary>
        public string DisplayMode { get; set; } = "0";



        /// <summary>
        /// Automatisches Ausschalten des Bildschirms
        /// </summary>
        public int ScreenOffTimeoutMinutes { get; set; }


        /// <summary>
        /// Laden vom PLC, Parameterlose Konstuktor darf nicht gelöscht werden
        /// </summary>
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public Module()
        {
            // Sets ModuleNr to -32768, the lowest short value, before the loaded values arrive.
            // Unlike the other constructor, it does not set the database key.
            ModuleNr = -32768;
        }

        public Module(short modulNr)
        {
            // The module number serves both as the first database key part and as ModuleNr.
            _dBKey.Key1.KeyInt32 = modulNr;
            ModuleNr = modulNr;
        }

        /// <summary>
        /// Returns null for null input. Update copies every setting, including
        /// _ModuleBonPrintFlags, but not ModuleBonPrint. That object is therefore cloned separately
        /// afterwards, so the copy does not share it with the original.
        /// </summary>
        public static Module Clone(Module item)
        {
            if (item == null) { return null; }
            var clone = new Module(item.ModuleNr);
            clone.Update(item);
            clone.ModuleBonPrint = ModuleBonPrint.Clone(item.ModuleBonPrint);
            //Zur Leermeldung nur ein Modul müsste module 0 und 1 gelesen werden
            if (clone.ModuleNr == 0) { clone.ModuleNr = 0; }               
            return clone;
        }


        /// <summary>
        /// Returns true when other is null or when any of Language, WorkingMode, PreDraw or
        /// Timezone differs; all other settings are ignored here. Strings compare by value, so two
        /// null time zones count as equal.
        /// </summary>
        public bool DiffersBasicSettings(Module other)
        {
            return (other == null ||
                Language != other.Language ||
                WorkingMode != other.WorkingMode ||
                PreDraw != other.PreDraw ||
                Timezone != other.Timezone
                );

        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Module);
        }

        /// <summary>
        /// Compares every setting that Update copies, plus ModuleBonPrint through its own Equals.
        /// ModuleNr and the database key are not compared, so two different modules with the same
        /// settings are equal.
        /// </summary>
        public bool Equals(Module other)
        {
            return other != null &&
                   _ModuleBonPrintFlags == other._ModuleBonPrintFlags &&
                   Name == other.Name &&
                   Language == other.Language &&
                   Timezone == other.Timezone &&
                   ConfirmationWindowTimeoutSeconds == other.ConfirmationWindowTimeoutSeconds &&
                   ScreenSaverTimeoutMinutes == other.ScreenSaverTimeoutMinutes &&
                   WorkingMode == other.WorkingMode &&
                   CreditMode == other.CreditMode &&
                   PreDraw == other.PreDraw &&
                   CanTermination == other.CanTermination &&
                   PostingExternalKeysDisabled == other.PostingExternalKeysDisabled &&
                   MdbAdvancePayment == other.MdbAdvancePayment &&
                   RemoteLicenseKey == other.RemoteLicenseKey &&
                   SelfServiceTimeoutSeconds == other.SelfServiceTimeoutSeconds &&
                   SelfServiceConfirmationTimeoutSeconds == other.SelfServiceConfirmationTimeoutSeconds &&
                   SelfServiceLoginTimeoutSeconds == other.SelfServiceLoginTimeoutSeconds &&
                   SelfServiceLogoutTimeoutSeconds == other.SelfServiceLogoutTimeoutSeconds &&
                   CanNodeEnablesCleaner == other.CanNodeEnablesCleaner &&
                   PourButtonMode == other.PourButtonMode &&
                   TapStartMode == other.TapStartMode &&
                   IlluminationHighPercent == other.IlluminationHighPercent &&
                   IlluminationLowPercent == other.IlluminationLowPercent &&
                   IlluminationPowersavePercent == other.IlluminationPowersavePercent &&
                   EmptyMessageTimeoutSeconds == other.EmptyMessageTimeoutSeconds &&
                   EmptyMessageDisplays == other.EmptyMessageDisplays &&
                   EmptyMessageRepeatIntervalSeconds == other.EmptyMessageRepeatIntervalSeconds &&
                   TableObligatory == other.TableObligatory &&
                   PlaceNumberMax == other.PlaceNumberMax &&
                   TableClearingSeconds == other.TableClearingSeconds &&
                   TableReleaseMinutes == other.TableReleaseMinutes &&
                   TableOffset == other.TableOffset &&
                   AutoUpdate == other.AutoUpdate &&
                   PwaUrl == other.PwaUrl &&
                   HwPlattform == other.HwPlattform &&
                   MainViewLayout == other.MainViewLayout &&
                   BeepEnabled == other.BeepEnabled &&
                   ScreenOffTimeoutMinutes == other.ScreenOffTimeoutMinutes &&
                   PoolCleaningDefaultEnabled == other.PoolCleaningDefaultEnabled &&
                   DisplayMode == other.DisplayMode &&
                   EqualityComparer<ModuleBonPrint>.Default.Equals(ModuleBonPrint, other.ModuleBonPrint);
        }


        /// <summary>
        /// Hashes the same members as Equals. EqualityComparer&lt;string&gt;.Default returns a
        /// fixed hash for null, so a null Name, PwaUrl or other string does not throw here.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 420002698;
            hashCode = hashCode * -1521134295 + _ModuleBonPrintFlags.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Language);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Timezone);
            hashCode = hashCode * -1521134295 + ConfirmationWindowTimeoutSeconds.GetHashCode();
            hashCode = hashCode * -1521134295 + ScreenSaverTimeoutMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + WorkingMode.GetHashCode();
            hashCode = hashCode * -1521134295 + CreditMode.GetHashCode();
            hashCode = hashCode * -1521134295 + PreDraw.GetHashCode();
            hashCode = hashCode * -1521134295 + CanTermination.GetHashCode();
            hashCode = hashCode * -1521134295 + PostingExternalKeysDisabled.GetHashCode();
            hashCode = hashCode * -1521134295 + MdbAdvancePayment.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(RemoteLicenseKey);
            hashCode = hashCode * -1521134295 + SelfServiceTimeoutSeconds.GetHashCode();
            hashCode = hashCode * -1521134295 + SelfServiceConfirmationTimeoutSeconds.GetHashCode();
            hashCode = hashCode * -1521134295 + SelfServiceLoginTimeoutSeconds.GetHashCode();
            hashCode = hashCode * -1521134295 + SelfServiceLogoutTimeoutSeconds.GetHashCode();
            hashCode = hashCode * -1521134295 + CanNodeEnablesCleaner.GetHashCode();
            hashCode = hashCode * -1521134295 + PourButtonMode.GetHashCode();
            hashCode = hashCode * -1521134295 + TapStartMode.GetHashCode();
            hashCode = hashCode * -1521134295 + IlluminationHighPercent.GetHashCode();
            hashCode = hashCode * -1521134295 + IlluminationLowPercent.GetHashCode();
            hashCode = hashCode * -1521134295 + IlluminationPowersavePercent.GetHashCode();
            hashCode = hashCode * -1521134295 + EmptyMessageTimeoutSeconds.GetHashCode();
            hashCode = hashCode * -1521134295 + EmptyMessageDisplays.GetHashCode();
            hashCode = hashCode * -1521134295 + EmptyMessageRepeatIntervalSeconds.GetHashCode();
            hashCode = hashCode * -1521134295 + TableObligatory.GetHashCode();
            hashCode = hashCode * -1521134295 + PlaceNumberMax.GetHashCode();
            hashCode = hashCode * -1521134295 + TableClearingSeconds.GetHashCode();
            hashCode = hashCode * -1521134295 + TableReleaseMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + TableOffset.GetHashCode();
            hashCode = hashCode * -1521134295 + AutoUpdate.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(PwaUrl);
            hashCode = hashCode * -1521134295 + HwPlattform.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(MainViewLayout);
            hashCode = hashCode * -1521134295 + BeepEnabled.GetHashCode();
            hashCode = hashCode * -1521134295 + ScreenOffTimeoutMinutes.GetHashCode();
            hashCode = hashCode * -1521134295 + PoolCleaningDefaultEnabled.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DisplayMode);
            hashCode = hashCode * -1521134295 + EqualityComparer<ModuleBonPrint>.Default.GetHashCode(ModuleBonPrint);
            return hashCode;
        }

        /// <summary>
        /// Copies each setting from module except ModuleNr, the database key and ModuleBonPrint.
        /// Callers that also need that object use SetModuleBonPrint or Clone.
        /// </summary>
        internal void Update(Module module)
        {
            Name = module.Name;
            Language = module.Language;
            Timezone = module.Timezone;
            ConfirmationWindowTimeoutSeconds = module.ConfirmationWindowTimeoutSeconds;
            ScreenSaverTimeoutMinutes = module.ScreenSaverTimeoutMinutes;
            WorkingMode = module.WorkingMode;
            CreditMode = module.CreditMode;
            PreDraw = module.PreDraw;
            CanTermination = module.CanTermination;
            PostingExternalKeysDisabled = module.PostingExternalKeysDisabled;
            MdbAdvancePayment = module.MdbAdvancePayment;
            RemoteLicenseKey = module.RemoteLicenseKey;
            SelfServiceTimeoutSeconds = module.SelfServiceTimeoutSeconds;
            SelfServiceConfirmationTimeoutSeconds = module.SelfServiceConfirmationTimeoutSeconds;
            SelfServiceLoginTimeoutSeconds = module.SelfServiceLoginTimeoutSeconds;
            SelfServiceLogoutTimeoutSeconds = module.SelfServiceLogoutTimeoutSeconds;
            CanNodeEnablesCleaner = module.CanNodeEnablesCleaner;
            PourButtonMode = module.PourButtonMode;
            TapStartMode = module.TapStartMode;
            IlluminationHighPercent = module.IlluminationHighPercent;
            IlluminationLowPercent = module.IlluminationLowPercent;
            IlluminationPowersavePercent = module.IlluminationPowersavePercent;
            EmptyMessageTimeoutSeconds = module.EmptyMessageTimeoutSeconds;
            EmptyMessageDisplays = module.EmptyMessageDisplays;
            EmptyMessageRepeatIntervalSeconds = module.EmptyMessageRepeatIntervalSeconds;
            TableObligatory = module.TableObligatory;
            PlaceNumberMax = module.PlaceNumberMax;
            TableClearingSeconds = module.TableClearingSeconds;
            TableReleaseMinutes = module.TableReleaseMinutes;
            TableOffset = module.TableOffset;
            AutoUpdate = module.AutoUpdate;
            PwaUrl = module.PwaUrl;
            HwPlattform = module.HwPlattform;
            MainViewLayout = module.MainViewLayout;
            BeepEnabled = module.BeepEnabled;
            ScreenOffTimeoutMinutes = module.ScreenOffTimeoutMinutes;
            PoolCleaningDefaultEnabled = module.PoolCleaningDefaultEnabled;
            DisplayMode = module.DisplayMode;
            _ModuleBonPrintFlags = module._ModuleBonPrintFlags;
        }

        //frueher in UpdatePrice
        internal void SetModuleBonPrint(ModuleBonPrint moduleBonPrint)
        {
            // The object and its flags are set together so that _ModuleBonPrintFlags always
            // matches ModuleBonPrint. A null argument leaves the property null and then throws on
            // the GetBonPrintFlags call.
            ModuleBonPrint = moduleBonPrint;
            _ModuleBonPrintFlags = moduleBonPrint.GetBonPrintFlags();
        }

        internal bool HardwareIsSSA21()
        {
            // Checks only for the HwPlattform value 21. FirstTimeInitModule changes HwPlattform
            // only when a template is given.
            return HwPlattform == 21;
        }

        internal bool SupportsQT5()
        {
            // The decision goes by major version. At 60 or higher the result is always true. From
            // 52 to 59 it is true only when the RC version from the key-value store is at least
            // 54, so major 55 with RC version 53 gives false. Below 52 the result is false.
            // GetMajorVersion may be called twice.
            if (DataLoaderFactory.Instance.GetMajorVersion() >= 60)
            {
                return true; //neue Updatestrategie über 2024,  Version 0.6 jetzt QtSchank 5
            }
            else if (DataLoaderFactory.Instance.GetMajorVersion() >= 52)
            {
                if (DataLoaderFactory.Instance.GetDataLoader().GetKeyValueStoreCtl().GetRcVersion() < 54)//SCVersion "5.2.0"
                {
                    return false;
                }                
                return true;
            }
            else
            {
                return false;
            }
        }

        internal bool SupportsUltralight()
        {
            // Requires the platform or version check plus a non-null MainViewLayout. An empty
            // layout string still counts as supported here, unlike in UseUltralight.
            return (HardwareIsSSA21() || SupportsQT5()) && MainViewLayout != null;
        }

        internal bool UseUltralight()
        {
            // Stricter than SupportsUltralight because the layout must also be non-empty. An empty
            // MainViewLayout gives true there but false here.
            return (HardwareIsSSA21() || SupportsQT5()) && !String.IsNullOrEmpty(MainViewLayout);
        }



        /// <summary>
        /// Applies defaults in a fixed order. Base values come first. A template, if given, then
        /// overrides HwPlattform, WorkingMode, PreDraw and Name. The self-service timeouts are set
        /// last, so they always take the default values. Settings not named here keep whatever
        /// value they already had.
        /// </summary>
        internal void FirstTimeInitModule(Module moduleTemplate = null)
        {
            Language = "de";
            Timezone = "Europe/Berlin";
            Name = "";
            WorkingMode = WorkingModeEnum.UNRESTRICTED;
            PourButtonMode = 2;
            TapStartMode = 1;
            PwaUrl = "https://pilot.tapserver.example/ords/tenant/app/";
            AutoUpdate = 0;
            CanTermination = false;
            PoolCleaningDefaultEnabled = true;
            DisplayMode = "0"; //normal Landscape WXGA-R 1280x800 as Default
            ScreenOffTimeoutMinutes = 30;
            EmptyMessageRepeatIntervalSeconds = 0;

            if (moduleTemplate != null) {
                HwPlattform = moduleTemplate.HwPlattform;
                WorkingMode = moduleTemplate.WorkingMode;
                PreDraw = moduleTemplate.PreDraw;
                Name = moduleTemplate.Name;
                 
            }
            SelfServiceTimeoutSeconds = 15;
            SelfServiceConfirmationTimeoutSeconds = 0;
            SelfServiceLoginTimeoutSeconds = 0;
            SelfServiceLogoutTimeoutSeconds = 0;
        }
    }

}
