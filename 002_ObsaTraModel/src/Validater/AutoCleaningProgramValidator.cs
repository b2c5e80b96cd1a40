/*
 * Validates the global auto-cleaning programs against the module that performs the cleaning. For
 * each program, the per-item check first resolves the cleaning module. It uses the program's
 * master module id and the list of modules that have a cleaner config. Then it checks the flush
 * medium against that cleaner's lye type. Finally it compares the program's total tapline lye
 * demand with the cleaner's container volume. Every finding is a warning tagged with one of the
 * field-name constants.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Tools;

namespace ObsaTra.Model.Validater;

class AutoCleaningProgramValidator : TaltanorValidator
{
    /// <summary>
    /// Control names passed with messages so the UI can mark the offending field.
    /// </summary>
    internal const string FieldCleaningMasterModuleId = "drpCleaningMasterModuleId";
    internal const string FieldFlushMedium = "drpFlushMedium";
    internal const string FieldMaxLyeAmount = "lblMaximaleLaugenmenge";

    /// <summary>
    /// Programs are not tied to a module, so module-based filtering does not apply.
    /// </summary>
    internal override bool IsModuleData => false;

    internal override TaltanorMessageContainer Validate()
    {
        var taltanorMessageContainer = new TaltanorMessageContainer(Name);

        foreach (AutoCleaningProgram autoCleaningProgram in GetDataLoader().GetAutoCleaningProgramCtl().GetReservoir().GetSmartProducts())
            Validate(autoCleaningProgram, taltanorMessageContainer);

        return taltanorMessageContainer;
    }

    /// <summary>
    /// The module number is ignored; every program is validated.
    /// </summary>
    internal override TaltanorMessageContainer Validate(Int16 moduleNr)
    {
        return Validate();
    }

    internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
    {
        if (smartProduct is not AutoCleaningProgram autoCleaningProgram)
        {
            taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "AutoCleaningProgram"));
            return;
        }

        AutoCleaningProgramTaplinesCtl taplinesCtl = GetDataLoader().GetAutoCleaningProgramTaplinesCtl();
        AutoCleanerConfigCtl autoCleanerConfigCtl = GetDataLoader().GetAutoCleanerConfigCtl();
        // Without either controller, nothing further can be checked, so the method returns without
        // a message.
        if (taplinesCtl == null || autoCleanerConfigCtl == null)
        {
            return;
        }

        List<Int16> eligible = autoCleanerConfigCtl.GetModuleNumbersWithConfig();
        // The resolution decides the branch. Only the default case uses cleanerModuleNr.
        var resolution = MuxAutoCleaning.ResolveCleaningModule(autoCleaningProgram.CleaningMasterModuleId, eligible, out Int16 cleanerModuleNr);
        switch (resolution)
        {
            case CleaningModuleResolutionEnum.NO_CLEANER:
                taltanorMessageContainer.Add(MessageType.WARNING, autoCleaningProgram.GetTechnicalDescription(), Ausgabetexte.NoModuleWithCleaner, FieldCleaningMasterModuleId);
                return;
            case CleaningModuleResolutionEnum.AMBIGUOUS:
                // The message lists every eligible module number, for example "2, 5", so the user
                // can choose one as master.
                taltanorMessageContainer.Add(MessageType.WARNING, autoCleaningProgram.GetTechnicalDescription(),
                    Ausgabetexte.CleaningModuleAmbiguous.Replace("{0}", string.Join(", ", eligible)), FieldCleaningMasterModuleId);
                return;
            default:
                AutoCleanerConfig cleanerConfig = autoCleanerConfigCtl.GetAutoCleanerConfig(cleanerModuleNr);
                // The resolved module can lack a config, and everything below needs it.
                if (cleanerConfig == null)
                {
                    taltanorMessageContainer.Add(MessageType.WARNING, autoCleaningProgram.GetTechnicalDescription(),
                        Ausgabetexte.CleaningModuleWithoutCleaner.Replace("{0}", cleanerModuleNr.ToString()), FieldCleaningMasterModuleId);
                    return;
                }

                // An invalid flush medium is reported, but the volume check still runs.
                if (!MuxAutoCleaning.IsValidFlushMedium(cleanerConfig.LyeType, autoCleaningProgram.FlushMedium))
                {
                    taltanorMessageContainer.Add(MessageType.WARNING, autoCleaningProgram.GetTechnicalDescription(),
                        Ausgabetexte.FlushMediumNotValidForCleaner.Replace("{0}", Util.EnumTranslate(autoCleaningProgram.FlushMedium)).Replace("{1}", cleanerModuleNr.ToString()), FieldFlushMedium);
                }

                // Gathers the program's taplines from every module in the tapline reservoir, not
                // only the cleaner module.
                var taplines = taplinesCtl.GetReservoir().GetModuleNumbers().SelectMany(moduleNr => taplinesCtl.GetByProgram(moduleNr, autoCleaningProgram.Id)).ToList();
                double containerVolumeLiter = UnitConversion.MlToLiters(cleanerConfig.LyeContainerVolumeMl);
                double minimumDemandLiter = taplinesCtl.GetTotalVolumeLiter(taplines);
                // Both sides are in liters and printed with two decimals. For example, a demand of
                // 6.2 against a 5-liter container shows as "6.20" and "5.00".
                if (minimumDemandLiter > containerVolumeLiter)
                {
                    taltanorMessageContainer.Add(MessageType.WARNING, autoCleaningProgram.GetTechnicalDescription(),
                        Ausgabetexte.MinLyeDemandExceedsContainer.Replace("{0}", minimumDemandLiter.ToString("0.00")).Replace("{1}", containerVolumeLiter.ToString("0.00")), FieldMaxLyeAmount);
                }
                break;
        }
    }
}
