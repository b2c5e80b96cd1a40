/*
 * Classifies empty indicators by number and type.
 */
namespace ObsaTra.Model.Mux
{
  #region USING

  using ObsaTra.Model.Data;

  #endregion

  internal static class MuxEmptyIndicator
  {
    /// <summary>
    /// Requires a number above 20 and a bus address, while IsFwLineNumber already accepts 20
    /// itself. Example: 20 is an FW line number but not a barrel switch line.
    /// </summary>
    internal static bool IsBarrelSwitchLine(EmptyIndicator emptyIndicator) =>
      emptyIndicator.HasBusAddress && emptyIndicator.Number > 20;

    internal static bool IsFwLineNumber(int number) => number >= 20;

    /// <summary>
    /// Andere Leerladermeldungen besitzen keinen Modus bzw. Zustand.
    /// </summary>
    internal static bool SupportsModeAndState(EmptyIndicatorType type)
    {
      // Types not named here throw NotSupportedException.
      switch (type)
      {
        case EmptyIndicatorType.STANDARD:
          return true;
        case EmptyIndicatorType.FWLINE:
        case EmptyIndicatorType.INPUT:
          return false;
        default:
          throw new System.NotSupportedException(type.ToString());
      }
    }
  }
}
