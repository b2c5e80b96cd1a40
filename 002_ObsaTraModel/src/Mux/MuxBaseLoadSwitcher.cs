
/*
 * Turns two DIP switch banks into a compressor count and into a switching time looked up in
 * SysParams.
 */
namespace ObsaTra.Model.Mux
{
    static class MuxBaseLoadSwitcher
    {
        internal static int GetCompressorCount(bool sw1Dip1, bool sw1Dip2)
        {
            // DIP 2 of switch 1 is checked first, so both DIPs on gives 4.
            if (sw1Dip2) { return 4; }
            if (sw1Dip1) { return 3; }
            return 2;
        }

        internal static int GetSwitchingTimeMinutes(bool sw2Dip1, bool sw2Dip2)
        {
            // DIP 1 is bit 0 and DIP 2 is bit 1, giving indexes 0 to 3, so the table needs four
            // entries. Example: only DIP 2 on reads index 2.
            int index = (sw2Dip1 ? 1 : 0) + (sw2Dip2 ? 2 : 0);
            return SysParams.BaseLoadSwitchingTimesMinutes[index];
        }
    }
}
