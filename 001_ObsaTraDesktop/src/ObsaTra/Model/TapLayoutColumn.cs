/*
 * Numbers the values a tap-layout slot can show. TapLayoutPresets uses None to fill empty slots
 * and to overwrite repeated ones.
 */
namespace ObsaTra.Model;

public enum TapLayoutColumn
{
    /// <summary>
    /// Zero, so this is also the default value of an unset TapLayoutColumn.
    /// </summary>
    None = 0,
    Ausgabe = 1,
    Art = 2,
    Name = 3,
    BierId = 4,
    BierMarke = 5,
    BierNr = 6,
    BierName = 7,
    BierTyp = 8,
    BierTemp = 9,
    BierBrix = 10,
    MischJeStoffMl = 11,
    Bierfluss = 12,
    IstKohlensaeure = 13,
    SollKohlensaeure = 14,
    Druck = 15,
    BrixText = 16,
    Alk = 17,
    Volkonz = 18,
    IstTemp = 19,
    SollTemp = 20,
    IstHuelle = 21,
    SollHuelle = 22,
    Mengezaehler = 23,
    Mengedisplay = 24,
    Mengeablauf = 25,
    Mengedifferenz = 26,
    HausMenge = 27,
    Spritzer = 28,
    RestMenge = 29,
    KegsGesamtvolumen = 30,
    KegsLeervolumen = 31,
    KegsFullFlag = 32,
    /// <summary>
    /// Numbered after KegsFullFlag, so the enum's numeric order differs from the preset lists,
    /// where Mischz follows Bierfluss.
    /// </summary>
    Mischz = 33,
    Kennung = 99
}
