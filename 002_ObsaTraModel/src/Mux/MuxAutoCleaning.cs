
/*
 * Rules for automatic cleaning: which flush mediums a lye type allows, whether the lye container
 * fields apply, which module does the cleaning, and two litre sums for line volume and lye demand.
 * Every member is a stateless static helper, so callers may use them in any order.
 */
namespace ObsaTra.Model.Mux
{
    static class MuxAutoCleaning
    {
        /// <summary>
        /// A null lye type returns all three mediums, a manual lye tank allows only LYE_TANK, and
        /// any other type allows WATER and SODA. Each call builds a new list, so a caller may
        /// change the result without affecting later calls.
        /// </summary>
        internal static List<CleaningMediumEnum> GetValidFlushMediums(LyeTypeEnum? lyeType)
        {
            if (lyeType == null)
            {
                return new List<CleaningMediumEnum>{ CleaningMediumEnum.WATER, CleaningMediumEnum.SODA, CleaningMediumEnum.LYE_TANK };
            }

            if (lyeType == LyeTypeEnum.MANUAL_LYE_TANK)
            {
                return new List<CleaningMediumEnum>{ CleaningMediumEnum.LYE_TANK };
            }

            return new List<CleaningMediumEnum>{ CleaningMediumEnum.WATER, CleaningMediumEnum.SODA };
        }

        /// <summary>
        /// The lye type here is non-nullable, so the all-mediums branch for null is never reached
        /// from this method. Example: MANUAL_LYE_TANK with WATER gives false.
        /// </summary>
        internal static bool IsValidFlushMedium(LyeTypeEnum lyeType, CleaningMediumEnum flushMedium)
        {
            return GetValidFlushMediums(lyeType).Contains(flushMedium);
        }

        internal static bool LyeContainerFieldsEnabled(LyeTypeEnum lyeType)
        {
            return lyeType == LyeTypeEnum.MANUAL_LYE_TANK;
        }

        /// <summary>
        /// A non-zero master id wins; otherwise the one module with a cleaner is used. Example: id
        /// 0 with {5} gives AUTO and 5, while id 0 with {3, 7} gives AMBIGUOUS and 0.
        /// </summary>
        internal static CleaningModuleResolutionEnum ResolveCleaningModule(
            int cleaningMasterModuleId,
            System.Collections.Generic.IReadOnlyCollection<short> modulesWithCleaner,
            out short cleaningModuleNr)
        {
            if (cleaningMasterModuleId != 0)
            {
                // The int id is narrowed to short for the out value.
                cleaningModuleNr = (short)cleaningMasterModuleId;
                return CleaningModuleResolutionEnum.EXPLICIT;
            }

            // Set before the checks so that every non-explicit failure reports module 0.
            cleaningModuleNr = 0;
            if (modulesWithCleaner == null || modulesWithCleaner.Count == 0)
            {
                return CleaningModuleResolutionEnum.NO_CLEANER;
            }

            if (modulesWithCleaner.Count > 1)
            {
                return CleaningModuleResolutionEnum.AMBIGUOUS;
            }

            cleaningModuleNr = modulesWithCleaner.First();
            return CleaningModuleResolutionEnum.AUTO;
        }

        /// <summary>
        /// Example: 12.5 l in the line plus 3 l of inflow gives 15.5 l.
        /// </summary>
        internal static double GetTotalLineVolumeLiter(double sumVolumeLiter, double inflowRateLiter)
        {
            return sumVolumeLiter + inflowRateLiter;
        }

        internal static double GetMinLyeDemandLiter(double sumMaxLyeAmountLiter, double inflowRateLiter)
        {
            return sumMaxLyeAmountLiter + inflowRateLiter;
        }
    }
}
