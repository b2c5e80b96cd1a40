/*
 * Holds five independent yes/no switches, each an auto-property that stays false until a caller
 * sets it.
 */
namespace ObsaTra.Model.Mux
{
    internal class CashFlags
    {
        internal bool CancellationWithMessage { get; set; }
        internal bool Plu3Digits { get; set; }
        internal bool LoansWithNumberSending { get; set; }
        internal bool WaiterNumber3Digits { get; set; }
        internal bool Checksum { get; set; }
    }
}
