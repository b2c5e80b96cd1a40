/*
 * Lists the logical key actions. Members take implicit values 0 to 18 in declaration order, so
 * inserting one renumbers every member after it.
 */
namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Logische Tastenaktionen.
/// </summary>
public enum TastenAktion
{
    Neu,
    Speichern,
    Loeschen,
    Abbrechen,
    BaumFokus,
    Wiki,
    Aktualisieren,
    Uebernehmen,
    LeitungVentil,
    LeitungDurchflusszaehler,
    LeitungZapfpool,
    LeitungLeermelder,
    TasteSpeichernUndNeu,
    TasteBeenden,
    AssistentWeiter,
    AssistentZurueck,
    AntwortJa,
    AntwortNein,
    AntwortAbbrechen
}
