/*
 * Checks a module's general settings. Validate(short) runs the per-product check on every module
 * the reservoir holds for that number. The per-product check merges the bon-format result from
 * CashValidator and notes an over-long name. It flags debit draws that are off in debit-capable
 * working modes, requires a time zone when cloud synchronisation is on, and checks that the main
 * lock's default user is available in the user groups.
 */
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;
using ObsaTra.DataManager;

namespace ObsaTra.Model.Validater
{
    internal class ModuleValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            TaltanorMessageContainer container = new TaltanorMessageContainer(Name);

            foreach (var module in GetDataLoader().GetModuleCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(module, container);
            }

            return container;
        }


        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            Module module = smartProduct as Module;
            // A product of another type gets one error naming both types and no further checks.
            if (module == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", nameof(Module)));
                return;
            }

            TaltanorMessageContainer wrongBon = new CashValidator().ValidateBonFormatWithKreditMode(module);
            taltanorMessageContainer.Messages.AddRange(wrongBon.Messages);

            // A name longer than the configured maximum is reported only as INFO, not as an error.
            if (module.Name.Length > DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength)
            {
                taltanorMessageContainer.Add(MessageType.INFO, "Die Länge von " + module.Name + " überschreitet " + DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength + " Zeichen.");
            }

            // UNRESTRICTED without PreDraw gets this INFO and can also get the WARNING below.
            if (module.WorkingMode == WorkingModeEnum.UNRESTRICTED && !module.PreDraw)
            {
                taltanorMessageContainer.Add(MessageType.INFO, "Wenn der Betriebsmodus auf <Kredit- und Debitmodus> gestellt ist, sollte Debitbezüge ein sein.");
            }

            if (module.WorkingMode == WorkingModeEnum.EASY_CONTROLLING || module.WorkingMode == WorkingModeEnum.DEBIT_ONLY || module.WorkingMode == WorkingModeEnum.UNRESTRICTED)
            {
                if (module.PreDraw == false)
                {
                    MuxKey.GetValidKeyTypeEnums();
                    // No module number is passed, so the warning depends only on whether this key
                    // reservoir query returns any key at all.
                    var keySmartReservoir = GetDataLoader().GetKeyCtl().GetSmartReservoir().GetSmartProducts<Data.Key>(false);
                    if (keySmartReservoir.Count > 0)
                    {
                        taltanorMessageContainer.Add(MessageType.WARNING, "Debitbezüge müssen auch erlaubt sein, und dürfen nicht gesperrt sein");
                    }
                }
            }

            // Any cloud mode other than CLOUD_SYNC_MODE_OFF needs a time zone; the error is added
            // with "lblTimeZone" as its last argument.
            if (string.IsNullOrEmpty(module.Timezone) && GetDataLoader().GetGlobalSettingsCtl().GetGetGlobalSettings(true).CloudSynchronisation != CloudSynchronisationEnum.CLOUD_SYNC_MODE_OFF)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, "", "Für die Cloud-Synchronisation ist die Auswahl einer Zeitzone notwendig", "lblTimeZone");
            }

            //5.1 Modul muss Standardbenutzer in der Gruppe in Gruppenbeziehung haben
            Data.Lock lockValid = GetDataLoader().GetLockCtl().GetMainLock(module.ModuleNr);

            // If the module has no main lock, the default-user check is skipped.
            if (lockValid != null)
            {
                var user = GetDataLoader().GetLockCtl().GetDefaultUser(lockValid);
                if (!GetDataLoader().GetUserGroupCtl().IsAvailableForLock(user))
                {
                    taltanorMessageContainer.Add(MessageType.WARNING, module.GetTechnicalDescription(), Ausgabetexte.Error_Data + ": " + Ausgabetexte.DefaultUser, "lblDefaultUser");
                }
            }




        }
    }
}
