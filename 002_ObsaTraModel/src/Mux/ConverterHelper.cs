namespace ObsaTra.Model
{
    /// <summary>
    /// Value sets that the multiplexer converts into the settings a device reads (MuxCash and
    /// MuxCircuitBoard import it statically).
    /// </summary>
    internal static class ConverterHelper
    {
        /// <summary>
        /// Modes of the receipt (bon) parser of a cash register. They are stored as their integer
        /// text in the BonParserCash rows, with the numbering the cash mask shows (see
        /// BonParserCancellationModeEnum, BonParserArticleSeparatorModeEnum and
        /// BonParserCashesArtikelLinesEnum).
        /// </summary>
        internal static class BonParser
        {
            internal enum CancellationModeEnum
            {
                /// <summary>No cancellation mark in the receipt head: cancelled lines carry a minus sign.</summary>
                UNKNOWN = 0,
            }

            internal enum ArticleSeparatorModeEnum
            {
                /// <summary>Articles are separated by the separator text.</summary>
                SEPARATOR = 2,
                /// <summary>Articles are split per table, waiter and slot.</summary>
                TABLE_WAITER_SLOT = 3,
            }

            internal enum ArticleLinesEnum
            {
                TWO = 2,
                THREE = 3,
            }
        }
    }
}
