/*
 * Rules on drink article types and PLU numbers: which types a user may switch to, which types are
 * skipped or estimated during module-usage matching, when a PLU counts as assigned, and how PLU
 * conflicts are checked and weighted. All members decide from their arguments alone.
 */
namespace ObsaTra.Model.Mux
{
  #region USING

  using System.Collections.Generic;

  #endregion

  internal static class MuxDrinkArticle
  {
    #region ÜBERSETZUNG

    /// <summary>
    /// KNOWN, and every other type without its own case, is locked to itself. IGNORED and
    /// NOT_ASSIGNED can be swapped with each other. UNKNOWN may stay or change to either of them,
    /// but since neither of their lists contains UNKNOWN, it cannot be selected again afterwards.
    /// </summary>
    internal static List<DrinkArticleTypeEnum> GetSelectableTypes(DrinkArticleTypeEnum currentType)
    {
      switch (currentType)
      {
        case DrinkArticleTypeEnum.IGNORED:
        case DrinkArticleTypeEnum.NOT_ASSIGNED:
          return new List<DrinkArticleTypeEnum> { DrinkArticleTypeEnum.IGNORED, DrinkArticleTypeEnum.NOT_ASSIGNED };

        case DrinkArticleTypeEnum.UNKNOWN:
          return new List<DrinkArticleTypeEnum>
                   {
                     DrinkArticleTypeEnum.UNKNOWN, DrinkArticleTypeEnum.NOT_ASSIGNED, DrinkArticleTypeEnum.IGNORED
                   };

        default:
          return new List<DrinkArticleTypeEnum> { currentType };
      }
    }

    #endregion

    #region MODULE_USAGE (Abgleich)

    /// <summary>
    /// Excluded = unbemerkt bleiben
    /// </summary>
    internal static bool IsExcludedFromModuleUsage(DrinkArticleTypeEnum type) =>
      type == DrinkArticleTypeEnum.INVALID
      || type == DrinkArticleTypeEnum.TAP_POOL
      || type == DrinkArticleTypeEnum.POURER
      || type == DrinkArticleTypeEnum.SCALE_CONTAINER
      || type == DrinkArticleTypeEnum.CODECAP
      || type == DrinkArticleTypeEnum.ERROR
      || type == DrinkArticleTypeEnum.COUNT
      || type == DrinkArticleTypeEnum.MIXDRINK;

    /// <summary>
    /// Only module usage decides the type: true gives KNOWN and false gives NOT_ASSIGNED. UNKNOWN
    /// and IGNORED are never produced here.
    /// </summary>
    internal static DrinkArticleTypeEnum GetEstimatedType(bool usedInAnyModule)
    {
      return usedInAnyModule
               ? DrinkArticleTypeEnum.KNOWN
               : DrinkArticleTypeEnum.NOT_ASSIGNED;
    }

    #endregion

    #region PLU

    /// <summary>
    /// 0 bzw. int.MinValue bedeuten "keine PLU zugewiesen"
    /// </summary>
    internal static bool IsPluAssigned(int plu) => plu != 0 && plu != int.MinValue;

    /// <summary>
    /// UNKNOWN und NOT_ASSIGNED sind mit Kollision erlaubt
    /// </summary>
    internal static bool IsPluOwnerRelevant(DrinkArticleTypeEnum ownerType) =>
      ownerType != DrinkArticleTypeEnum.UNKNOWN && ownerType != DrinkArticleTypeEnum.NOT_ASSIGNED;

    /// <summary>
    /// A per-config false disables the check only when mayDisablePerConfig is set. A null or true
    /// setting leaves the decision to singleHttpCash, which disables it. Example: (false, false,
    /// true) gives false, and (false, null, true) gives true.
    /// </summary>
    internal static bool IsPluMaxCheckActive(bool singleHttpCash, bool? perConfigSetting, bool mayDisablePerConfig)
    {
      if (mayDisablePerConfig && perConfigSetting == false)
        return false;

      return !singleHttpCash;
    }

    /// <summary>
    /// Liefert den Schweregrad eines PLU-Konflikts.
    /// </summary>
    internal static MessageType GetPluConflictSeverity(DrinkArticleTypeEnum ownType) =>
      ownType == DrinkArticleTypeEnum.KNOWN ? MessageType.ERROR : MessageType.WARNING;

    #endregion
  }
}
