/*
 * Holds the outcome of a sequence change, together with a message and key-changed event data, and
 * sorts the outcomes into failure or not.
 */
using ObsaTra.Model.Data;


namespace ObsaTra.Model.DataCtl
{
    class SequenceChangeResult
    {
        internal SequenceChangeOutcome Outcome
        {
            get; set;
        }
        internal TaltanorMessage Message
        {
            get; set;
        }
        internal KeyChangedEventArgs KeyChanged
        {
            get; set;
        }
        internal bool Failed
        {
            get
            {
                // Exactly four outcomes count as failed; every other outcome makes Failed false.
                return Outcome == SequenceChangeOutcome.SWAP_FAILED
                    || Outcome == SequenceChangeOutcome.MOVE_FAILED
                    || Outcome == SequenceChangeOutcome.TARGET_OUT_OF_RANGE
                    || Outcome == SequenceChangeOutcome.LOOKUP_FAILED;
            }
        }
    }
}
