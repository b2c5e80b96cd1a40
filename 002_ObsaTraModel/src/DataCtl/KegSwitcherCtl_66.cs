/*
 * Hands a KegSwitcherFactory_66 and the reservoir to the base constructor, which stores both
 * before any other call.
 */
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    /// <summary>
    /// Adds no members, so every lookup, creation and threshold method comes unchanged from
    /// KegSwitcherCtl.
    /// </summary>
    public class KegSwitcherCtl_66 : KegSwitcherCtl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="smartFactory"></param>
        /// <param name="smartReservoir"></param>
        public KegSwitcherCtl_66(KegSwitcherFactory_66 smartFactory, KegSwitcherReservoir smartReservoir) : base(smartFactory, smartReservoir)
        {
        }
    }
}
