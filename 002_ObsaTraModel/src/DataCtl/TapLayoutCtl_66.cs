using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    /// <summary>
    /// Adds nothing to TapLayoutCtl; it only ties the base controller to a TapLayoutFactory_66 and
    /// the given TapLayoutReservoir.
    /// </summary>
    public class TapLayoutCtl_66 : TapLayoutCtl
    {
        /// <summary>
        /// Konstruktor für die TapLayoutCtl_66 Klasse.
        /// </summary>
        /// <param name="smartFactory">Die SmartFactory, die verwendet wird, um interne Zustände zu konfigurieren.</param>
        ///  <param name="smartReservoir">Das TapLayoutReservoir, das die TapLayouts enthält.</param>
        public TapLayoutCtl_66(TapLayoutFactory_66 smartFactory, TapLayoutReservoir smartReservoir) : base(smartFactory, smartReservoir) { }
    }
}
