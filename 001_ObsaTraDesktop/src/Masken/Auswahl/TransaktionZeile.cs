/*
 * One grid row of the transaction table, with TimeCreated preformatted as display text.
 */
namespace ObsaTra.Desktop.Masken.Auswahl;

public sealed record TransaktionZeile(
    int Line,
    int CreditID,
    int CashPLU,
    int KeyUsed,
    string TimeCreated,
    int ProductID,
    string ArticleName,
    int WorkingMode
);
