/*
 * Picks which module leads a display element.
 */
namespace ObsaTra.Model.Mux
{
  #region USING

  using System;
  using System.Collections.Generic;
  using System.Linq;

  #endregion

  internal static class MuxDomainDisplay
  {
    /// <summary>
    /// A null or empty list gives ownModuleNr, otherwise actModuleNr if it is listed, otherwise the
    /// minimum. Example: {5,3,8} with act 4 gives 3.
    /// </summary>
    internal static short GetLeadModuleNr(List<short> modulesOfElement, short actModuleNr, short ownModuleNr)
    {
      if (modulesOfElement == null || modulesOfElement.Count == 0)
        return ownModuleNr;

      if (modulesOfElement.Contains(actModuleNr))
        return actModuleNr;

      return modulesOfElement.Min();
    }
  }
}
