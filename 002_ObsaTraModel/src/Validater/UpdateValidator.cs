/*
 * Decides whether a firmware update described by UpdateSsaData may be started. ValidateAsync is
 * the entry point. It requires a reachable device and a loaded active module, obtains the device's
 * module number, and demands that it equals the active module's. Only then does ValidateUpdate
 * check the platform, the file extension against the installed version, a minimum installed
 * version and the allowed version transitions. Every check returns after adding its error, so one
 * call adds at most one message. GetDialogFiler builds the file-dialog pattern from the installed
 * version and the hardware platform.
 */
using Newtonsoft.Json.Linq;

using ObsaTra.DataManager;
using ObsaTra.Model.Client;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.Tools;

namespace ObsaTra.Model.Validater
{
    internal class UpdateValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new(Name);
            // Module-wide validation is not supported here and always reports an error. Update
            // checks go through ValidateAsync.
            taltanorMessageContainer.Add(MessageType.ERROR, "Invalid UpdateValidator Call");
            return taltanorMessageContainer;
        }

        internal async Task ValidateAsync(UpdateSsaData updateSsaData, TaltanorMessageContainer taltanorMessageContainer)
        {
            // A null TaltanorModule is taken to mean the device was not found or is unreachable.
            if (updateSsaData.TaltanorModule == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, "Der obsatra ist offline oder nicht erreichbar");
                return;
            }
            //OBSATRA-12878 - Update auf verkehrtem Modul verhindern
            TaltanorModule activeModule = DataLoaderFactory.Instance.GetActiveModule();
            if (activeModule == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR,
                    "Es ist kein aktives Modul geladen. Bitte die Konfiguration erneut öffnen und das Firmwareupdate danach noch einmal starten.");
                return;
            }
            //OBSATRA-13177: Die Modulnummer wird bevorzugt aus dem SSA-Broadcast
            //gelesen, und nur wenn die fehlt, per Direktabfrage am Gerät nachgeholt.
            short deviceModuleId = await GetDeviceModuleId(updateSsaData);
            // short.MinValue marks an unknown module number, whether it came from the search
            // result or from the direct query.
            if (deviceModuleId == short.MinValue)
            {
                //Die Modulnummer ist auch am Gerät nicht ermittelbar -> fail-closed.
                taltanorMessageContainer.Add(MessageType.ERROR,
                    "Die Modulnummer des obsatra unter der IP " + updateSsaData.IPAddress + " konnte nicht ermittelt werden." + Environment.NewLine +
                    "Ohne sie lässt sich nicht prüfen, ob der Konfigurator auf dem richtigen Modul steht. Bitte die Gerätesuche wiederholen " +
                    "und das Firmwareupdate danach noch einmal starten.");
                return;
            }
            if (deviceModuleId != activeModule.ModuleId)
            {
                taltanorMessageContainer.Add(MessageType.ERROR,
                    "Wechseln sie vor dem Firmwareupdate auf die verwendete Modulnummer " + deviceModuleId);
                return;
            }

            // Reached only when the device's module number matches the active module.
            ValidateUpdate(updateSsaData, taltanorMessageContainer);
        }

        /// <summary>
        /// Die Modulnummer des Gerätes: bevorzugt die aus dem SSA-Broadcast. Ist sie dort nicht
        /// enthalten, wird sie direkt am Gerät abgefragt.
        /// </summary>
        private async Task<short> GetDeviceModuleId(UpdateSsaData updateSsaData)
        {
            // The device is queried over IPAddress only when the search result lacks a module
            // number.
            if (updateSsaData.TaltanorModule.ModuleId != short.MinValue)
            {
                return updateSsaData.TaltanorModule.ModuleId;
            }
            LogWriter.Instance.Log(MessageType.INFO, "UpdateValidator: Die Modulnummer des Gerätes unter " + updateSsaData.IPAddress +
                                   " ist aus der Gerätesuche nicht bekannt. Sie wird jetzt direkt am Gerät abgefragt.");
            return await ObsaTraClientProzessor.GetModuleId(updateSsaData.IPAddress);
        }

        internal void ValidateUpdate(UpdateSsaData updateSsaData, TaltanorMessageContainer taltanorMessageContainer)
        {
            // ssaVersion is the installed version, and zielVersion is the target parsed from the
            // update file name.
            SsaVersion ssaVersion = updateSsaData.SsaVersion;
            SsaVersion zielVersion = new SsaVersion();
            zielVersion.InitByUpdateFileName(updateSsaData.UpdateFile);

            //OBSATRA-14783: Update der Plattform und nur von / nach SSA21 oder SSA16
            if (updateSsaData.GetUpdatePlattform() != 0 && updateSsaData.GetUpdatePlattform() != updateSsaData.Module.HwPlattform)
            {
                taltanorMessageContainer.Add(MessageType.ERROR,
                    ("Es ist nur ein Update der Hardware SSA16 und SSA21 möglich und sie kann nicht geändert werden." +
                     Environment.NewLine +
                     "Update von " + updateSsaData.Module.HwPlattform +
                     " nach " + updateSsaData.GetUpdatePlattform() +
                     " nicht möglich"));
                return;
            }
            //OBSATRA-15714: ab Version 6.2.0 nur noch ssaxx.U.tar oder ssa21 files zulässig
            if (updateSsaData.UpdateFile.ToUpper().EndsWith(".SSA16U.TAR") || updateSsaData.UpdateFile.ToUpper().EndsWith(".SSA21U.TAR"))
            {
                if (ssaVersion.Major < 62)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, "Updatefile mit Endung SSAxxU.TAR wird erst ab Version 62 unterstützt.");
                    return;
                }
            }

            if (updateSsaData.UpdateFile.ToUpper().EndsWith(".SSA16U.TAR.GZ") || updateSsaData.UpdateFile.ToUpper().EndsWith(".SSA21U.TAR.GZ"))
            {
                if (ssaVersion.Major >= 62)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, "Updatefile mit Endung SSAxxU.TAR.GZ wird ab Version 62 nicht mehr unterstützt.");
                    return;
                }
            }

            //OBSATRA-13521 - Version 49 als Untergrenze für autom. Updates
            if (ssaVersion.Major < 49)
            {
                taltanorMessageContainer.Add(MessageType.ERROR,
                    "Ein Systemupdate über den Konfigurator ist erst ab Version 49.0.0 möglich. Bitte USB Stick verwenden.");
                return;
            }

            // The variants are ORed, so one match is enough. Together, 4 and 5 accept every target
            // with Variant 0 and Minor 0 at any major. Variants 1 and 3 accept a same-major target
            // with a non-zero Variant or Minor. Example: installed 61 with a target of major 62
            // and Minor 1 is rejected, while a full 62 target passes.
            bool updateIsPossible = false;

            //Variante 4: Update auf ein volles Update derselben oder einer neueren Release
            if (zielVersion.Major >= ssaVersion.Major && zielVersion.Variant == 0 && zielVersion.Minor == 0) updateIsPossible = true; //7-7 UND 6-7 UND 7-8

            //Variante 1: RC-zu-RC updates immer erlaubt : 7-7
            if (zielVersion.Major == ssaVersion.Major && zielVersion.Variant != 0) updateIsPossible = true;

            //Variante 3: von Full zu RC und FullMinor-Update
            if (zielVersion.Major == ssaVersion.Major && zielVersion.Minor != 0) updateIsPossible = true;

            //Variante 5, OBSATRA-13952: von beliegen Versionen reparieren
            if (zielVersion.Major <= ssaVersion.Major && zielVersion.Variant == 0 && zielVersion.Minor == 0) updateIsPossible = true;

            if (updateIsPossible == false)
            {
                taltanorMessageContainer.Add(MessageType.ERROR,
                    ("Update von " + updateSsaData.SsaVersion + " nach " + zielVersion + " nicht möglich."));
            }
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer? taltanorMessageContainer = null)
        {
            // A null container is tolerated and nothing is reported.
            taltanorMessageContainer?.Add(MessageType.ERROR, "Invalid UpdateValidator Call");
        }

        internal static string GetDialogFiler(UpdateSsaData updateSsaData)
        {
            // A null argument gives an empty filter.
            if (updateSsaData == null) return "";

            string hx2 = "*.hx2";

            //OBSATRA-14783: Bei SSA21 nur noch die SSA21 Updatefiles anbieten!
            string dialogFiler;
            // Patterns are joined by ';', and hx2 is always offered. Below 62, only the platform's
            // .tar.gz is listed. From 62, the platform's .tar and the all-platform *.U.tar are
            // listed. An unknown platform lists both SSA16 and SSA21 patterns.
            if (updateSsaData.SsaVersion.Major < 62)
            {
                switch (updateSsaData.Module.HwPlattform)
                {
                    case 16:
                        dialogFiler = "*.SSA16U.tar.gz;" + hx2;
                        break;
                    case 21:
                        dialogFiler = "*.SSA21U.tar.gz;" + hx2;
                        break;
                    default:
                        dialogFiler = "*.SSA16U.tar.gz;*.SSA21U.tar.gz;" + hx2;
                        break;
                }
            }
            else
            {
                switch (updateSsaData.Module.HwPlattform)
                {
                    case 16:
                        dialogFiler = "*.SSA16U.tar;*.U.tar;" + hx2;
                        break;
                    case 21:
                        dialogFiler = "*.SSA21U.tar;*.U.tar;" + hx2;
                        break;
                    default:
                        dialogFiler = "*.SSA16U.tar;*.SSA21U.tar;*.U.tar;" + hx2;
                        break;
                }
            }

            return dialogFiler;
        }
    }
}
