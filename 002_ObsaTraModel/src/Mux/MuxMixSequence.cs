using System.Collections.Generic;

namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// Field visibility per mix step type (button selection).
    /// </summary>
    internal sealed class MixSequenceDetailFields
    {
        /// <summary>Main product content group.</summary>
        internal bool ShowMainProductFields { get; set; }

        /// <summary>Pause group.</summary>
        internal bool ShowPause { get; set; }

        /// <summary>Type dropdown (main product, admixture or with main product).</summary>
        internal bool ShowType { get; set; }

        /// <summary>Step amount (main product or with main product).</summary>
        internal bool ShowStepAmount { get; set; }

        /// <summary>Pump power, only when the leading valve is a pump.</summary>
        internal bool ShowPumpPower { get; set; }

        /// <summary>Pulsing amount: hidden for pump valves and for manual additions.</summary>
        internal bool ShowPulsingAmount { get; set; }

        /// <summary>Addition block: hidden for with main product or without an additional sequence.</summary>
        internal bool ShowAddition { get; set; }
    }

    /// <summary>
    /// Pure data rules for the mix sequence dialog.
    /// </summary>
    internal static class MuxMixSequence
    {
        internal static bool IsAdmixture(MixSequenceTypeEnum type)
        {
            return type == MixSequenceTypeEnum.ADMIXTURE_LIMITED
                || type == MixSequenceTypeEnum.ADMIXTURE_NOT_LIMITED;
        }

        internal static bool IsMainProductOrPause(MixSequenceTypeEnum type)
        {
            return type == MixSequenceTypeEnum.MAIN_PRODUCT
                || type == MixSequenceTypeEnum.PAUSE;
        }

        internal static bool IsAdmixtureOrWithMainProduct(MixSequenceTypeEnum type)
        {
            return IsAdmixture(type) || type == MixSequenceTypeEnum.WITH_MAIN_PRODUCT;
        }

        /// <summary>
        /// A main layout keeps WITH_MAIN_PRODUCT if it is already set; all other step types become
        /// MAIN_PRODUCT, and unlisted layouts map to PAUSE.
        /// </summary>
        internal static MixSequenceTypeEnum GetTypeFromTapLayoutType(TapLayoutTypeEnum tapLayoutType, MixSequenceTypeEnum currentType)
        {
            switch (tapLayoutType)
            {
                case TapLayoutTypeEnum.MIX_MAIN_INGEDIENT:
                case TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT:
                    return currentType == MixSequenceTypeEnum.WITH_MAIN_PRODUCT
                        ? MixSequenceTypeEnum.WITH_MAIN_PRODUCT
                        : MixSequenceTypeEnum.MAIN_PRODUCT;
                case TapLayoutTypeEnum.MIX_ADDITION_DOSED:
                    return MixSequenceTypeEnum.ADMIXTURE_LIMITED;
                case TapLayoutTypeEnum.MIX_ADDITION_MANUAL:
                    return MixSequenceTypeEnum.ADMIXTURE_NOT_LIMITED;
                default:
                    return MixSequenceTypeEnum.PAUSE;
            }
        }

        /// <summary>
        /// Without a tap layout every step type is selectable; otherwise the choice depends on the current type.
        /// </summary>
        internal static List<MixSequenceTypeEnum> GetSelectableTypes(
            MixSequenceTypeEnum currentType, bool hasTapLayout, bool hasAdmixture, bool hasPrevStep)
        {
            if (!hasTapLayout)
            {
                return new List<MixSequenceTypeEnum>
                {
                    MixSequenceTypeEnum.MAIN_PRODUCT,
                    MixSequenceTypeEnum.ADMIXTURE_LIMITED,
                    MixSequenceTypeEnum.WITH_MAIN_PRODUCT,
                    MixSequenceTypeEnum.PAUSE,
                    MixSequenceTypeEnum.ADMIXTURE_NOT_LIMITED
                };
            }

            List<MixSequenceTypeEnum> result = new List<MixSequenceTypeEnum>();
            // A pause step can only stay a pause, and every non-pause step can always switch back
            // to MAIN_PRODUCT.
            switch (currentType)
            {
                case MixSequenceTypeEnum.MAIN_PRODUCT:
                    result.Add(MixSequenceTypeEnum.MAIN_PRODUCT);
                    // With main product only makes sense as an additional main product step.
                    if (!hasAdmixture && hasPrevStep)
                    {
                        result.Add(MixSequenceTypeEnum.WITH_MAIN_PRODUCT);
                    }
                    break;
                case MixSequenceTypeEnum.ADMIXTURE_LIMITED:
                    result.Add(MixSequenceTypeEnum.MAIN_PRODUCT);
                    result.Add(MixSequenceTypeEnum.ADMIXTURE_LIMITED);
                    break;
                case MixSequenceTypeEnum.ADMIXTURE_NOT_LIMITED:
                    result.Add(MixSequenceTypeEnum.MAIN_PRODUCT);
                    result.Add(MixSequenceTypeEnum.ADMIXTURE_NOT_LIMITED);
                    break;
                case MixSequenceTypeEnum.WITH_MAIN_PRODUCT:
                    result.Add(MixSequenceTypeEnum.MAIN_PRODUCT);
                    result.Add(MixSequenceTypeEnum.WITH_MAIN_PRODUCT);
                    break;
                case MixSequenceTypeEnum.PAUSE:
                    result.Add(MixSequenceTypeEnum.PAUSE);
                    break;
            }
            return result;
        }

        /// <summary>
        /// A taplayout category is only selectable when it is reachable from the sequence type.
        /// An addition category stays selectable for a main product when it is the current placement.
        /// </summary>
        internal static bool IsTapLayoutSelectable(
            MixSequenceTypeEnum type, TapLayoutTypeEnum tapLayoutType, bool isCurrentTapLayout)
        {
            // Main and with-main-product steps accept any main category.
            if (type == MixSequenceTypeEnum.MAIN_PRODUCT || type == MixSequenceTypeEnum.WITH_MAIN_PRODUCT)
            {
                if (MuxTaplayout.IsMainCategory(tapLayoutType))
                {
                    return true;
                }
            }
            if (IsAdmixtureTapLayoutSelectable(type, tapLayoutType))
            {
                return true;
            }
            // Keeps the existing addition placement of a main product step selectable so the
            // current value can still be shown.
            return type == MixSequenceTypeEnum.MAIN_PRODUCT
                && MuxTaplayout.IsAdditionCategory(tapLayoutType) && isCurrentTapLayout;
        }

        internal static bool IsAdmixtureTapLayoutSelectable(MixSequenceTypeEnum type, TapLayoutTypeEnum tapLayoutType)
        {
            return (type == MixSequenceTypeEnum.ADMIXTURE_LIMITED && tapLayoutType == TapLayoutTypeEnum.MIX_ADDITION_DOSED)
                || (type == MixSequenceTypeEnum.ADMIXTURE_NOT_LIMITED && tapLayoutType == TapLayoutTypeEnum.MIX_ADDITION_MANUAL);
        }

        internal static MixSequenceDetailFields GetDetailFields(
            MixSequenceTypeEnum buttonType,
            bool hasLeadingSequence,
            ValveTypeEnum? leadingValveType,
            bool hasAdditionalSequence,
            ValveTypeEnum? admixtureValveType,
            bool addonIsManualAddition)
        {
            // The pump check for the pulsing amount uses the admixture valve, while pump power
            // below depends on the leading valve.
            bool isPumpValve = admixtureValveType == ValveTypeEnum.PUMP;
            // With main product never shows the addition block, even when an additional sequence
            // exists.
            bool showAddition = buttonType != MixSequenceTypeEnum.WITH_MAIN_PRODUCT && hasAdditionalSequence;
            return new MixSequenceDetailFields
            {
                ShowMainProductFields = buttonType == MixSequenceTypeEnum.MAIN_PRODUCT,
                ShowPause = buttonType == MixSequenceTypeEnum.PAUSE,
                ShowType = buttonType == MixSequenceTypeEnum.MAIN_PRODUCT || IsAdmixtureOrWithMainProduct(buttonType),
                ShowStepAmount = buttonType == MixSequenceTypeEnum.MAIN_PRODUCT || buttonType == MixSequenceTypeEnum.WITH_MAIN_PRODUCT,
                ShowPumpPower = hasLeadingSequence && leadingValveType == ValveTypeEnum.PUMP,
                ShowAddition = showAddition,
                ShowPulsingAmount = showAddition && !isPumpValve && !addonIsManualAddition,
            };
        }
    }
}
